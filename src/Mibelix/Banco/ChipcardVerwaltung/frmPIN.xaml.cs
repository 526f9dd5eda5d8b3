/*
 * Modal dialog that collects a PIN typed into a password box or tapped on a pin pad; PIN is set
 * only when OK closes it with DialogResult true, so after a cancel it stays empty.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media.Animation;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Controls;
using Mibelix.Banco.WpfControls;


namespace Mibelix.Banco.ChipcardVerwaltung
{
    public partial class frmPIN : Window
    {
        #region "Properties"

        string mPin = "";
        public string PIN
        {
            get { return mPin; }
        }
        #endregion

        #region "Constructors"

        public frmPIN()
        {
            InitializeComponent();

             pbPassword.Focus();
        }

        /// <summary>
        /// Text is shown in the card label above the entry field.
        /// </summary>
        public frmPIN(string Text)
        {
            InitializeComponent();
            pbPassword.SetFocus();
            lblCard.Content = Text;
        }
        #endregion

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            mPin = pbPassword.Password;
            DialogResult = true;
        }

        private void pp_Click(object sender, MibelixPinPad.mibelixKeyPressEventArgs e)
        {
            // Each pad key is appended to the box's current text, so pad taps and keyboard input
            // build one value.
            pbPassword.Password += e.Key;
        }
    }
}
