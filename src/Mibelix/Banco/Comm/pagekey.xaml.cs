/*
 * Wizard page where the user enters a code in txtGutschein, types or pastes a key split over four
 * text boxes, or picks rbPay, and Plausi checks the choice before the wizard moves on. For a code
 * or key, Plausi stores it on the shared UserDaten, sets the GardaRia mode and calls Send. It then
 * judges the outcome from the send result, the user state or the refreshed pay data. The
 * TextChanged and PreviewKeyDown handlers chain the four key boxes so focus flows across them
 * while typing, arrowing or deleting, and a Ctrl+V paste of a full key fills all four at once.
 * Typing into a field also checks its radio button.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaktionslogik für pageKey.xaml
    /// </summary>
    public partial class pageKey : MibelixWizardPage
    {
        public Wizard mWiz = null;
        private UserDaten mUser = null;
        /// <summary>
        /// Shared with the wizard; Plausi sets its Modus before each Send and reads Result
        /// afterwards.
        /// </summary>
        public GardaRia mComm = null;

        public pageKey(Wizard wiz, UserDaten user, GardaRia comm)
        {
            InitializeComponent();
            mWiz = wiz;
            mUser = user;
            mComm = comm;
        }

        public Grid GetGrid()
        {
            return grdMain;
        }

        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Returns false to keep the wizard on this page. Each branch matches one radio button, and
        /// a checked rbPay falls through to true without any send.
        /// </summary>
        public override bool Plausi()
        {
            if (rbGutschein.IsChecked == true)
            {
                string gutDat = txtGutschein.Text;
                // Codes shorter than 3 characters are rejected before any send.
                if (gutDat.Length < 3)
                {
                    MessageBox.Show("Bitte geben Sie einen gültigen Gutscheincode ein.", "Gutschein");
                    return false;
                }
                mUser.Gutschein = gutDat;
                // The price before the send is kept so that a change caused by the code can be
                // detected; the version's pay entry overrides KaufPreis when it exists.
                string sPreis = mUser.KaufPreis;
                clsPayVersion pay = mUser.PayData.GetPayByVersion(mUser.KaufVersion);
                if (pay != null)
                {
                    sPreis = pay.Preis;
                }
                mComm.Modus = gardaRiaModus.PayData;
                mComm.Send();
                // After a successful send the pay entry is looked up again, and a different price
                // is reported and copied into KaufPreis; an unchanged price is accepted without a
                // message.
                if (mComm.Result == gardaRiaResult.Success)
                {
                    mUser.PayData.GetPayByVersion(mUser.KaufVersion);
                    pay = mUser.PayData.GetPayByVersion(mUser.KaufVersion);
                    if (pay != null)
                    {
                        if (sPreis != pay.Preis)
                        {
                            MibelixOption.MsgBox("Gutschein-Code gültig."+Environment.NewLine+"Der Preis für die " + mUser.VersionName(mUser.KaufVersion)+Environment.NewLine+"beträgt damit "+Environment.NewLine+pay.Preis+" statt " + sPreis + " Euro.");
                            mUser.KaufPreis = pay.Preis;
                        }
                    }
                    return true;
                }
                return false;
            }
            else if (rbKey.IsChecked == true)
            {
                string key = GetSofortKey();
                // GetSofortKey always inserts three dashes, so 16 characters means the boxes hold
                // 13 characters, e.g. 3+4+3+3; with every box empty the key is just "---".
                if (key.Length < 16)
                {
                    MessageBox.Show("Bitte geben Sie einen gültigen Sofort-Freischalt-Key ein.", "Freischalt-Key");
                    return false;
                }
                mUser.SofortKey = key;
                // The state is captured first because success is judged by whether Send raised it:
                // a higher state skips ahead via ShowLastTabNext, otherwise the send result
                // decides.
                gardaRiaState oldState = mUser.State;
                mComm.Modus = gardaRiaModus.SendUserData;
                mComm.Send();
                if ((int)mUser.State > (int)oldState)
                {
                    mWiz.ShowLastTabNext();
                    return true;
                }
                if (mComm.Result == gardaRiaResult.Success) return true;
                return false;
            }
            else if (rbPay.IsChecked == false)
            {
                MessageBox.Show("Bitte wählen Sie eine Option", "Freischaltung");
                return false;
            }
            return true;
        }

        private void rbKey_Checked(object sender, RoutedEventArgs e)
        {
            spKey.Visibility = System.Windows.Visibility.Visible;
            spGutschein.Visibility = System.Windows.Visibility.Hidden;
        }

        private void rbPay_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                spKey.Visibility = System.Windows.Visibility.Hidden;
                spGutschein.Visibility = System.Windows.Visibility.Hidden;
            }
            catch
            {
            }
        }

        private void rbGutschein_Checked(object sender, RoutedEventArgs e)
        {
            spKey.Visibility = System.Windows.Visibility.Hidden;
            spGutschein.Visibility = System.Windows.Visibility.Visible;
        }

        private string GetSofortKey()
        {
            return txtKey1.Text + "-" + txtKey2.Text + "-" + txtKey3.Text + "-" + txtKey4.Text;
        }

        /// <summary>
        /// Accepts only a trimmed 16-character key and skips the characters at positions 3, 8 and
        /// 12, so "ABC-DEFG-HIJ-KLM" fills the boxes with ABC, DEFG, HIJ and KLM; any other length
        /// leaves the boxes untouched and returns false.
        /// </summary>
        private bool SetSofortKey(string key)
        {
            key = key.Trim();
            if (key.Length == 16)
            {
                txtKey1.Text = key.Substring(0, 3);
                txtKey2.Text = key.Substring(4, 4);
                txtKey3.Text = key.Substring(9, 3);
                txtKey4.Text = key.Substring(13, 3);
                return true;
            }
            return false;
        }

        private void txtKey1_TextChanged(object sender, TextChangedEventArgs e)
        {
            MoveNext(txtKey1, txtKey2);
            // Typing into the first box selects the key option.
            rbKey.IsChecked = true;
        }

        private void txtKey4_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveLeft(txtKey4, txtKey3, e);
        }

        private void txtKey2_TextChanged(object sender, TextChangedEventArgs e)
        {
            MoveNext(txtKey2, txtKey3);
        }

        private void txtKey2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the left Ctrl key is checked. Handled is set only when the clipboard held a
            // full key, so any other text is pasted normally into this box.
            if (e.Key == Key.V && System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (Clipboard.ContainsText())
                    if (SetSofortKey(Clipboard.GetText()))
                        e.Handled = true;
            }
            else
            {
                MoveLeft(txtKey2, txtKey1, e);
                MoveRight(txtKey2, txtKey3, e);
            }
        }

        private void txtKey3_TextChanged(object sender, TextChangedEventArgs e)
        {
            MoveNext(txtKey3, txtKey4);
        }

        private void txtKey3_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveLeft(txtKey3, txtKey2, e);
            MoveRight(txtKey3, txtKey4, e);
        }

        /// <summary>
        /// Focus moves only when the box is full and the caret sits at its end with nothing
        /// selected, so editing inside a full box does not jump away.
        /// </summary>
        private void MoveNext(TextBox from, TextBox to)
        {
            if (from.Text.Length == from.MaxLength)
            {
                if (from.SelectionLength == 0 && from.SelectionStart == from.MaxLength)
                {
                    to.Focus();
                }
            }
        }

        /// <summary>
        /// At the start of a box, Left or Backspace jumps to the end of the previous box; marking
        /// the event handled stops the key from also acting as an edit or caret move.
        /// </summary>
        private void MoveLeft(TextBox from, TextBox to, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Back)
            {
                if (from.SelectionStart == 0)
                {
                    to.Focus();
                    to.SelectionStart = to.Text.Length;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Mirror of MoveLeft: Right at the end of a box moves to the start of the next one.
        /// </summary>
        private void MoveRight(TextBox from, TextBox to, KeyEventArgs e)
        {
            if (e.Key == Key.Right)
            {
                if (from.SelectionStart == from.Text.Length)
                {
                    to.Focus();
                    to.SelectionStart = 0;
                    e.Handled = true;
                }
            }
        }

        private void txtGutschein_TextChanged(object sender, TextChangedEventArgs e)
        {
            rbGutschein.IsChecked = true;
        }

        private void txtKey1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Same paste handling as txtKey2; otherwise only rightward movement applies, as no box
            // lies to the left.
            if (e.Key == Key.V && System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (Clipboard.ContainsText())
                    if (SetSofortKey(Clipboard.GetText()))
                        e.Handled = true;
            }
            else
                MoveRight(txtKey1, txtKey2, e);
        }
    }
}
