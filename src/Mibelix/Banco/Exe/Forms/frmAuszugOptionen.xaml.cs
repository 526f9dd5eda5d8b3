/*
 * Edits two statement option flags through checkboxes. The constructor copies the current
 * MibelixOption.Flag values into them. Only the OK key writes the checkbox states back and sets
 * Result; any other key closes without saving.
 */
using System;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Optionen der Kontoauszüge (Flags AuszgAbrufEKP, AuszgKundenInfos).</summary>
    public partial class frmAuszugOptionen : MibelixFormBase
    {
        public bool Result;

        public frmAuszugOptionen()
        {
            InitializeComponent();
            chkEKP.IsChecked = MibelixOption.Flag.AuszgAbrufEKP;
            chkKundenInfos.IsChecked = MibelixOption.Flag.AuszgKundenInfos;
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                // IsChecked is nullable, so comparing with true turns a null state into false.
                MibelixOption.Flag.AuszgAbrufEKP = chkEKP.IsChecked == true;
                MibelixOption.Flag.AuszgKundenInfos = chkKundenInfos.IsChecked == true;
                Result = true;
            }
            Close();
        }
    }
}
