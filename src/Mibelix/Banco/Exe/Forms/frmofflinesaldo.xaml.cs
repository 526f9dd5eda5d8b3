/*
 * Dialog that asks for an offline account's opening balance as text. The caller sets Saldo and
 * First before showing it. Loaded shows Saldo and, when First is set, a first-booking prompt. Ok
 * returns the typed text in Saldo, and cancel sets it to "".
 */
using System.Windows;

using Mibelix.Banco.Exe.Forms;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmOfflineSaldo: MibelixFormBase
    {
        public string Saldo;
        public bool First;

        public frmOfflineSaldo()
        {
            InitializeComponent();

            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // The text is passed on unparsed, so any input, including an empty one, is
                    // accepted here.
                    Saldo = txtSaldo.Text;
                    break;
                case "cancel":
                    Saldo = "";
                    break;
            }
            Close();
        }
        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            txtSaldo.Text = Saldo;
            if (First) tbTitel.Text = "Dies ist die erste Buchung auf diesem Offline-Konto. Bitte wählen Sie den Ausgangs-Saldo:";
        }
    }
}
