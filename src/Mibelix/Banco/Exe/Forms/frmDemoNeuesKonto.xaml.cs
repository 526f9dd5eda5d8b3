using System;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>In der Demo: soll das neue Konto ein Demo-Konto sein (DemoDaten) oder ein echtes; Result = nicht abgebrochen.</summary>
    public partial class frmDemoNeuesKonto : MibelixFormBase
    {
        public bool Result;
        public bool DemoDaten;

        public frmDemoNeuesKonto()
        {
            InitializeComponent();
            tbUnten.Add("Weiter", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                Result = true;
                DemoDaten = optDemo.IsChecked == true;
            }
            Close();
        }
    }
}
