/*
 * Modal confirmation whose outcome the caller reads from the public fields after the window has
 * closed. Result stays Cancel unless the user clicks Umstellen, and MakeBackup is set from the
 * checkbox only in that case.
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
    /// <summary>Bestätigt die Umstellung einer SQL-Server-Datenbank; auf Wunsch mit vorheriger Sicherung.</summary>
    public partial class frmSqlConvert : MibelixFormBase
    {
        /// <summary>
        /// Starts as Cancel, so closing the window by any other means counts as a refusal.
        /// </summary>
        public MessageBoxResult Result = MessageBoxResult.Cancel;
        public bool MakeBackup;

        public frmSqlConvert()
        {
            InitializeComponent();
            tbUnten.Add("Umstellen", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                Result = MessageBoxResult.OK;
                MakeBackup = chkBackup.IsChecked == true;
            }
            Close();
        }
    }
}
