/*
 * Asks for the number of months, 3, 6, 12 or 24, with 6 preselected. The caller reads Monate after
 * the dialog closes; 0 means cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Anzahl der Monate für die Übersicht "Umsätze je Monat"; 0 = abgebrochen.</summary>
    public partial class frmUmsMonate : MibelixFormBase
    {
        public int Monate;

        public frmUmsMonate()
        {
            InitializeComponent();
            foreach (int m in new[] { 3, 6, 12, 24 }) cboMonate.Items.Add(m);
            cboMonate.SelectedIndex = 1;
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            // The items are boxed ints, so the cast unboxes the selection. Any key other than ok
            // yields 0.
            Monate = key == "ok" ? (int)cboMonate.SelectedItem : 0;
            Close();
        }
    }
}
