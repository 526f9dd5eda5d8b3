/*
 * This tab of the account edit dialog holds the stored-PIN box and a button that changes the PIN
 * of the medium for the access's bank ID and security mode. The hint text is refreshed on every
 * change to the box.
 */
using System.Windows;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Exe.Tabs.KontoEdit
{
    /// <summary>
    /// Seite "PIN" von frmKontoEdit: die gespeicherte PIN (frmKontoEdit liest und schreibt pwdPin) und
    /// bei Chipkarte/Schlüsseldatei das Ändern der PIN des Mediums.
    /// </summary>
    public partial class KontoEditPin : MibelixWizardPage
    {
        public clsZugangsDaten Zugang;

        public KontoEditPin(clsZugangsDaten zugang)
        {
            InitializeComponent();
            Zugang = zugang;
        }

        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }

        public void zeigePin()
        {
            // An empty box means no PIN is stored, so the hint says the PIN is asked for on each
            // send.
            lblHinweis.Text = pwdPin.Password == "" ? "Die PIN wird nicht gespeichert und bei jedem Senden abgefragt." : "Die PIN ist gespeichert.";
        }

        private void pwdPin_PasswordChanged(object sender, RoutedEventArgs e)
        {
            zeigePin();
        }

        private void cmdPin_Click(object sender, RoutedEventArgs e)
        {
            // Uses the BankID and Modus of the access data handed to the constructor.
            clsHbciAdmin.HbciChangePIN(Zugang.BankID, Zugang.Modus);
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            return true;
        }
    }
}
