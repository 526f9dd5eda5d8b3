/*
 * Modal dialog for unblocking a PIN: the user enters the PUK and a new PIN twice. OK checks the
 * fields in order (PUK, new PIN, repeat) and shows a message and focuses the first one that fails.
 * Only when all are filled and both PINs match does it copy PIN and PUK out and close with
 * DialogResult true; otherwise both properties stay empty.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Controls;


namespace Mibelix.Banco.ChipcardVerwaltung
{
    public partial class frmPUK : Window
    {
        #region "Properties"


        private string mPIN = "";
        private string mPUK = "";
        public string PIN
        {
            get { return mPIN; }
        }

        public string PUK
        {
            get { return mPUK; }
        }
        #endregion

        #region "Constructors"

        public frmPUK()
        {
            InitializeComponent();
            pbPUK.SetFocus();
        }
 
        #endregion

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(pbPUK.Password))
            {
                MessageBox.Show("Bitte geben Sie das PUK ein!", "PIN entsperren");
                pbPUK.Focus();
            }
            else if (string.IsNullOrEmpty(pbPIN1.Password))
            {
                MessageBox.Show("Bitte geben Sie das PIN ein!", "PIN entsperren");
                pbPIN1.Focus();
            }
            else if (string.IsNullOrEmpty(pbPIN2.Password))
            {
                MessageBox.Show("Bitte geben Sie das PIN zur Kontrolle ein!", "PIN entsperren");
                pbPIN2.Focus();
            }
            else if (pbPIN1.Password != pbPIN2.Password)
            {
                MessageBox.Show("Die eingegebenen PINs waren nicht identisch!", "PIN entsperren");
                pbPIN2.Focus();
            }
            else
            {
                mPIN = pbPIN1.Password;
                mPUK = pbPUK.Password;
                DialogResult = true;
            }

        }

        /// <summary>
        /// Passes the PUK box's check state on to both PIN boxes so all three switch together.
        /// </summary>
        private void pbPUK_CheckBoxClicked(bool bChecked)
        {
            pbPIN1.IsChecked = bChecked;
            pbPIN2.IsChecked = bChecked;

        }
    }
}
