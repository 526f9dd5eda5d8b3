/*
 * Asks whether a changed report is overwritten or saved as a new one. On OK it stores the choice
 * in Option and sets DialogResult.
 */
using System;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Fragt, ob eine geänderte Auswertung überschrieben (Option 0) oder neu gespeichert (Option 1) wird.</summary>
    public partial class frmAuswSave : MibelixFormBase
    {
        /// <summary>
        /// Option is 0 by default, so after Cancel it still reads 0 (overwrite); only DialogResult
        /// tells OK and Cancel apart.
        /// </summary>
        public int Option;

        public frmAuswSave()
        {
            InitializeComponent();
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                // Any state of the overwrite option other than checked, null included, means save
                // as new (1).
                Option = optUeberschreiben.IsChecked == true ? 0 : 1;
                DialogResult = true;
            }
            Close();
        }
    }
}
