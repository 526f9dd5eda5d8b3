/*
 * Shows a confirmation dialog that asks the user to describe a problem and give a reply e-mail
 * address before the marked logs are sent. The two constructors differ only in whether a known
 * address is filled in, and WriteLabels adjusts the hint texts and focus to match. btnSend_Click
 * checks the description and the address, stores the address in Email and sets DialogResult to
 * true. After that the caller reads Email and LogText.
 */
using Mibelix.Banco.Option;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmSend.xaml
    /// </summary>
    public partial class frmSend : MibelixFormBase
    {
        #region fields
        /// <summary>
        /// Starts as the address passed in, or empty, and is replaced by the entered text once the
        /// send checks pass.
        /// </summary>
        string _eMail = "";
        #endregion

        #region constructors
        public frmSend()
        {
            InitializeComponent();
            this.Background = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.DetailUG);
            WriteLabels();
        }

        public frmSend(string eMail)
        {
            InitializeComponent();
            this.Background = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.DetailUG);
            _eMail = eMail;
            WriteLabels();
        }
        #endregion
        #region properties
        public string Email
        {
            get { return _eMail; }
        }

        /// <summary>
        /// Removes every ':', '+' and '@' from the description; for example "Fehler: a+b@c" becomes
        /// "Fehler abc".
        /// </summary>
        public string LogText
        {
            get
            {
                string s = txtInfo.Text;
                s = s.Replace(":", "");
                s = s.Replace("+", "");
                s = s.Replace("@", "");
                return (s);
            }
        }
        #endregion
        #region private methods
        private void WriteLabels()
        {
            lblInfo.Text = "Möchten Sie die markierten Protokolle an die MIBELIX AG senden?\r\nBitte schicken Sie uns nur dann Protokolle "+
                "wenn Sie dazu vom MIBELIX-BanCo Support aufgefordert werden. Bitte beschreiben Sie das Problem kurz im unteren Feld "+
                "(maximal 255 Zeichen).";
            // Without a known address the cursor goes to the empty address box; otherwise the box
            // is filled in and an extra hint explains that the address can be changed.
            if (String.IsNullOrEmpty(_eMail))
            {
                lblInfo2.Text = "Damit wir Ihnen per E-Mail antworten können, geben Sie bitte Ihre E-Mail-Adresse ein.";
                txtEmail.Focus();
            }
            else
            {
                lblInfo2.Text = "Antworten erhalten Sie an folgende E-Mail-Adresse:";
                txtEmail.Text = _eMail;
                lblInfo3.Text = "Sie können diese E-Mail-Adresse bei Bedarf ändern";
            }
        }
        #endregion

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(txtInfo.Text))
            {
                MessageBox.Show("Bitte geben Sie die Fehlerbeschreibung ein","Protokoll an MIBELIX AG senden");
            }
            else if (String.IsNullOrEmpty(txtEmail.Text))
            {
                MessageBox.Show("Bitte geben Sie die E-Mail - Adresse ein.","Protokoll an MIBELIX AG senden");
            }
            else if (txtEmail.Text.IndexOf("@")<0||txtEmail.Text.IndexOf(".")<0||txtEmail.Text.Length<6)
            {
                MessageBox.Show("Bitte geben Sie eine gültige E-Mail - Adresse ein.","Protokoll an MIBELIX AG senden");
            }
            else 
            {
                _eMail = txtEmail.Text;
                // In WPF, setting DialogResult on a window opened with ShowDialog closes it and
                // returns true to the caller.
                this.DialogResult = true;
            }
        }
    }
}
