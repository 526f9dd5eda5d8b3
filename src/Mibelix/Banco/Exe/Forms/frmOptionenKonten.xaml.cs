/*
 * Edits three display flags of the account list. The constructor loads them from
 * MibelixOption.Flag into checkboxes. OK writes all three back and sets Result true, and cancel
 * closes without changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Anzeige der Kontenliste im Hauptfenster (Flags AnzKontenIcon, AnzKontenSaldo, AnzKontenNeuLink).</summary>
    public partial class frmOptionenKonten : MibelixFormBase
    {
        public bool Result;

        public frmOptionenKonten()
        {
            InitializeComponent();
            chkIcon.IsChecked = MibelixOption.Flag.AnzKontenIcon;
            chkSaldo.IsChecked = MibelixOption.Flag.AnzKontenSaldo;
            chkNeuLink.IsChecked = MibelixOption.Flag.AnzKontenNeuLink;
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                // Comparing with true turns an unset checkbox state into false.
                MibelixOption.Flag.AnzKontenIcon = chkIcon.IsChecked == true;
                MibelixOption.Flag.AnzKontenSaldo = chkSaldo.IsChecked == true;
                MibelixOption.Flag.AnzKontenNeuLink = chkNeuLink.IsChecked == true;
                Result = true;
            }
            Close();
        }
    }
}
