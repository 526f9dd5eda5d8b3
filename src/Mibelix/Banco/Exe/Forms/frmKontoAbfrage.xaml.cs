/*
 * Closes the dialog, then starts the chosen retrievals for the active account.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Abruf für das aktive Konto aus der Kontenverwaltung: Saldo, Umsätze, Bestände.</summary>
    public partial class frmKontoAbfrage : MibelixFormBase
    {
        public frmKontoAbfrage()
        {
            InitializeComponent();
            tbUnten.Add("Abrufen", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            Close();
            if (key != "ok") return;
            // Transactions take precedence, and the balance is fetched only when transactions are
            // not checked. Standing orders are fetched independently of both.
            if (chkUmsaetze.IsChecked == true) frmBestandHolen.HoleUmsätze(false, 0);
            else if (chkSaldo.IsChecked == true) frmBestandHolen.HoleSaldo(false, 0);
            if (chkDauer.IsChecked == true) frmBestandHolen.HoleDATU();
        }
    }
}
