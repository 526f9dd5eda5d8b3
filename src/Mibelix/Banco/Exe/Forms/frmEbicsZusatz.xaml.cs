/*
 * Offers three EBICS administration calls for the bank of the active account. Each button calls
 * clsEbics.EbicsAdmin directly, and the dialog stays open until closed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Weitere EBICS-Verwaltungsfunktionen für den Zugang des aktiven Kontos.</summary>
    public partial class frmEbicsZusatz : MibelixFormBase
    {
        public frmEbicsZusatz()
        {
            InitializeComponent();
            tbUnten.Add("Schließen", "cancel");
        }

        private void cmd_Click(object sender, RoutedEventArgs e)
        {
            // Without an active account, bank ID 0 is passed.
            int bankID = User.AktivKonto == null ? 0 : User.AktivKonto.BankID;
            // Any button other than the protocol and bank-key buttons runs the signature-file
            // action.
            if (sender == cmdProtokoll) clsEbics.EbicsAdmin(Send.EbicsAdm.GetProtokoll, bankID);
            else if (sender == cmdBankKeys) clsEbics.EbicsAdmin(Send.EbicsAdm.Query_Bankkeys, bankID);
            else clsEbics.EbicsAdmin(Send.EbicsAdm.SigFile, bankID);
        }

        private void tbUnten_Click(string key)
        {
            Close();
        }
    }
}
