/*
 * Prompts for a PIN. The constructor stores the bank id, title and medium and loads the background
 * image from a setting. Window_Loaded warns about Caps Lock and fills the labels from the bank
 * found by id. Digits come from typing or the on-screen pad. OK or Enter sets Result and copies
 * the password into PIN before closing, while Cancel closes with Result false and PIN unset, so
 * callers read both fields after the window closes.
 */
using System.Windows;
using System.Windows.Input;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Option;
using Mibelix.Banco.WpfControls;
using System;
using System.Windows.Media.Imaging;

namespace Mibelix.Banco.Send
{
    public partial class frmPIN : Window
    {
        int mBankID;
        string mTitel;
        string mMedium;

        /// <summary>
        /// This stays false unless OK() runs, which lets callers tell a confirmed entry from a
        /// cancel.
        /// </summary>
        public bool Result;
        public string PIN;

        public frmPIN(int bankId, string titel, string medium)
        {
            InitializeComponent();
            Owner = Global.Owner;

            this.mBankID = bankId;
            this.mTitel = titel;
            this.mMedium = medium;

            BitmapImage logo = new BitmapImage();
            logo.BeginInit();
            // The setting must hold an absolute URI, otherwise the Uri constructor throws and the
            // window is not created.
            logo.UriSource = new Uri(MibelixOption.GetSetting(MibelixOption.mibelixSettings.Setting29));
            logo.EndInit();

            imgBack.Source = logo;
            imgBack.Stretch = System.Windows.Media.Stretch.Fill;
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CheckCapsLock();

            if (!string.IsNullOrEmpty(mTitel)) tbTitel.Text = mTitel;
            tbMedium.Text = mMedium;

            tbKonto.Text = "";

            // An id of zero means no bank. In that case, or when ItemByid finds nothing, the
            // account field stays empty.
            if (mBankID != 0)
            {
                clsBank BankItem = Global.BankSend.ItemByid(mBankID);
                if (BankItem != null)
                {
                    tbInstitut.Text = BankItem.BankName;
                    tbKonto.Text = BankItem.KontoListe;
                }
            }

            txtPIN.SetFocus();
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            OK();
        }

        private void OK()
        {
            Result = true;
            PIN = txtPIN.Password;
            Close();
        }

        private void CheckCapsLock()
        {
            if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.ShowCapsLockWarningVoi))
            {
               // CAPS-Lock-Status nur beobachten aber keinesfalls setzen
                if (Keyboard.IsKeyToggled(Key.CapsLock))
                {
                    string msg = "Die Feststelltaste ist aktiviert." + System.Environment.NewLine + System.Environment.NewLine +
                        "Sie sollten die Feststelltaste deaktivieren, bevor Sie die PIN / das Passwort eingeben.";
                    MibelixOption.MsgBox(msg, "Feststelltaste ist aktiviert", MessageBoxButton.OK, MessageBoxImage.Warning, MibelixOption.mibelixFlags.ShowCapsLockWarningVoi);
                }
            }
        }



        private void pinpad_Click(object sender, MibelixPinPad.mibelixKeyPressEventArgs e)
        {
            //Errechnet einen neuen Wert für Password und setzt diesen
            string s = txtPIN.Password;
            s = s + e.Key;

            txtPIN.Password = s;

            // Puts the selection start after the appended key so that later input continues at the
            // end.
            txtPIN.SelectionStart = txtPIN.Password.Length;
            txtPIN.SetFocus();

        }

        private void txtPIN_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marks the Enter key as handled so the event does not route further once OK
                // closes the window.
                e.Handled = true;
                OK();
            }
        }


    }
}
