/*
 * Wizard page for the payment step. OnLoad fills the account list from the database if login
 * succeeds, and fills the payment control with the recipient, reference text and amount from the
 * user's pay data. Plausi requires a selected account and stores its ID in Global.KaufKontoID for
 * later steps.
 */
using Mibelix.Banco.Procs;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaction logic for pageZahlung.xaml
    /// </summary>
    public partial class pageZahlung : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        UserDaten mUser = null;

        public pageZahlung(UserDaten user)
        {
            InitializeComponent();
            mUser = user;
        }
        public Grid GetGrid()
        {
            return grd;
        }

        public override bool Plausi()
        {
            if (cboKonto.SelectedIndex < 0)
            {
                MessageBox.Show("Bitte wählen Sie ein Konto.", "Freischaltung");
                return false;
            }
            else
            {
                KontoDaten kd = cboKonto.SelectedItem as KontoDaten;
                // A selected item that is not KontoDaten rejects the page without showing a
                // message.
                if (kd != null)
                {
                    Global.KaufKontoID = kd.KontoID;
                    return true;
                }
                else return false;
            }

        }
        public override bool OnLoad()
        {
            // If login fails, the list stays empty, so Plausi keeps showing the account prompt.
            if (Database.Login())
            {
                MibelixKonten konten = new MibelixKonten(Database.Db);
                konten.Anzeige(cboKonto);
                // The selection is cleared so the user has to pick an account actively.
                cboKonto.SelectedIndex = -1;
            }

            mibelixZahl.EmpfBLZ = mUser.PayData.BIC;
            mibelixZahl.EmpfKontoNr = mUser.PayData.IBAN;
            mibelixZahl.EmpfName = mUser.PayData.Name;
            // The reference text joins VWZ and the user's e-mail with a tab.
            mibelixZahl.Vwz = mUser.PayData.VWZ + "\t" + mUser.EMail;
            mibelixZahl.Betrag = mUser.KaufPreis;


            return true;
        }
        public Wizard Wiz { get; set; }

       
    }
}
