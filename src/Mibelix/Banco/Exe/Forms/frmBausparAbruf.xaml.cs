/*
 * Starts a building-savings retrieval for the active account. OK closes the dialog first, then
 * either fetches the overview and shows frmKontoBauspar only when that fetch returns true, or
 * fetches transactions through frmBestandHolen.HoleUmsätze.
 */
using System;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Abruf für einen Bausparvertrag: die Übersicht (DKBKU, sofort) oder die Umsätze (als Auftrag).</summary>
    public partial class frmBausparAbruf : MibelixFormBase
    {
        public frmBausparAbruf()
        {
            InitializeComponent();
            tbUnten.Add("Abrufen", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                // The dialog is closed before either retrieval starts, so both branches run after
                // it is gone.
                Close();
                if (optUebersicht.IsChecked == true)
                {
                    if (clsGVs.BausparHoleUebersicht(User.AktivKontoId, User.AktivKonto.BankID)) new frmKontoBauspar().ShowDialog();
                }
                else
                    frmBestandHolen.HoleUmsätze(false, 0);
                return;
            }
            Close();
        }
    }
}
