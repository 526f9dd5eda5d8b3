/*
 * Provides an IBAN entry control that splits input into a four-character prefix box and, depending
 * on whether that prefix starts with "DE", either the txtBLZ and txtKonto pair or the single
 * txtIbanAusland box. The private IsInland property swaps which boxes are visible and carries
 * their text across. Typing, focus loss, paste and context-menu actions all feed into SetIBAN,
 * CheckIBAN and MakeIBAN. CheckIBAN recolours the boxes via ShowOk or ShowError. MakeIBAN can
 * build a full IBAN from the two inland boxes. The mbNoCheck flag suppresses validation while
 * SetIBAN writes the boxes, and the public events report a chosen txtBLZ entry, a computed BIC, or
 * Return in txtKonto.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Sepa;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using static Mibelix.Banco.Grids.Global;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Mibelix.Banco.WpfControls
{
    public partial class MibelixIBAN : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Tracks which layout is shown; the IsInland setter compares against it so the visibility
        /// and text carry-over run only on a real change.
        /// </summary>
        private bool mIsInland = true;
        private bool mNurAusland = false;

        /// <summary>
        /// Raised by SetIBAN so the TextChanged handlers it triggers skip CheckIBAN;
        /// txtKonto_TextChanged clears it again.
        /// </summary>
        private bool mbNoCheck = false;

        private Entry mBLZSel = new Entry();
        public delegate void EntrySelectedEventHandler(object sender, Entry e);
        public event EntrySelectedEventHandler BLZSelected;
        public event EntrySelectedEventHandler IBANSelected;
        public delegate void MoveNextEventHandler();
        public event MoveNextEventHandler MoveNext;

        public MibelixIBAN()
        {
            InitializeComponent();

            txtBLZ.EntrySelected += txtBLZ_EntrySelected;
        }

        private void Paste(object sender, ExecutedRoutedEventArgs e)
        {
            if (Clipboard.ContainsText())
                Text = Clipboard.GetText();
        }

        private void txtBLZ_EntrySelected(object sender, Entry e, ref bool FocusHandled)
        {
            if (BLZSelected != null)
                BLZSelected(this, e);
        }

        public Mibelix.Banco.Db.Connection DataSourceBLZ
        {
            get { return txtBLZ.DataSource; }
            set { txtBLZ.DataSource = value; }
        }

        public bool Lastschrift
        {
            get { return txtIBAN.Lastschrift; }
            set
            {
                txtIBAN.Lastschrift = value;
                txtBLZ.Lastschrift = value;
                txtKonto.Lastschrift = value;
            }

        }

        /// <summary>
        /// Setting this to true while the inland layout is shown switches to the single
        /// txtIbanAusland box. Setting it back to false first restores the inland layout.
        /// </summary>
        public bool NurAusland
        {
            get { return mNurAusland; }
            set
            {
                if (mNurAusland == true && value == false)
                    IsInland = true;
                mNurAusland = value;
                if (mIsInland == true && mNurAusland == true)
                    IsInland = false;
            }
        }

        public void SetFocus()
        {
            txtIBAN.SetFocus();
        }


        /// <summary>
        /// The getter concatenates the visible boxes and upper-cases the result, so "de89" +
        /// "37040044" + "0532013000" reads as one 22-character string. The setter parses through
        /// SetIBAN.
        /// </summary>
        public string Text
        {
            get
            {
                if (IsInland)
                {
                    return (txtIBAN.Text + txtBLZ.Text + txtKonto.Text).ToUpper();
                }
                else
                {
                    return (txtIBAN.Text + txtIbanAusland.Text).ToUpper();
                }
            }
            set
            {
                SetIBAN(value);
            }
        }

        /// <summary>
        /// Switching to inland splits the combined text: with 18 characters in txtIbanAusland, the
        /// first 8 go to txtBLZ and the remaining 10 to txtKonto. Text of 8 characters or fewer is
        /// not carried over. Switching away joins txtBLZ and txtKonto into txtIbanAusland.
        /// </summary>
        private bool IsInland
        {
            get { return mIsInland; }
            set
            {
                if (value != mIsInland)
                {
                    mIsInland = value;
                    if (value == true)
                    {
                        txtBLZ.Visibility = System.Windows.Visibility.Visible;
                        txtKonto.Visibility = System.Windows.Visibility.Visible;
                        txtIbanAusland.Visibility = Visibility.Hidden;
                        if (txtIbanAusland.Text.Length > 8)
                        {
                            txtKonto.Text = txtIbanAusland.Text.Substring(8);
                            txtBLZ.Text = txtIbanAusland.Text.Substring(0, 8);
                        }
                        txtBLZ.AutoComplete = eAutoCompleteModus.BLZ;
                    }
                    else
                    {
                        txtIbanAusland.Visibility = System.Windows.Visibility.Visible;
                        txtBLZ.Visibility = System.Windows.Visibility.Hidden;
                        txtKonto.Visibility = System.Windows.Visibility.Hidden;
                        txtIbanAusland.Text = txtBLZ.Text + txtKonto.Text;
                        // Clamps the box to 50..400; e.g. ActualWidth 300 with a 60-wide prefix
                        // box gives 230.
                        double dWidth = this.ActualWidth - txtIBAN.Width - 10;
                        if (dWidth < 50) dWidth = 50; else if (dWidth > 400) dWidth = 400;
                        txtIbanAusland.Width = dWidth;
                        if (mNurAusland)
                            txtIbanAusland.Titel = " oder nur Kontonummer";
                        else
                            txtIbanAusland.Titel = "Bankleitzahl/Kontonummer";
                    }
                }
            }
        }

        /// <summary>
        /// Spaces are removed first. Input that passes SepaCheck.IsIBAN is split at fixed offsets:
        /// for a 22-character DE IBAN, characters 0-3 go to txtIBAN, 4-11 to txtBLZ and 12-21 to
        /// txtKonto. Any other country puts everything after the prefix into txtIbanAusland.
        /// Non-IBAN input is kept only in NurAusland mode, otherwise the boxes are left as they
        /// were.
        /// </summary>
        private void SetIBAN(string iban)
        {
            mbNoCheck = true;
            if (string.IsNullOrWhiteSpace(iban))
            {
                txtIBAN.Text = "";
                txtBLZ.Text = "";
                txtKonto.Text = "";
                txtIbanAusland.Text = "";
            }
            else
            {
                iban = iban.Replace(" ", "");
                if (SepaCheck.IsIBAN(iban))
                {
                    txtIBAN.Text = iban.Substring(0, 4);
                    if (iban.StartsWith("DE"))
                    {
                        IsInland = true;
                        if (iban.Length > 4)
                            txtBLZ.Text = iban.Substring(4, 8);
                        else
                            txtBLZ.Text = "";
                        if (iban.Length > 12)
                            txtKonto.Text = iban.Substring(12, 10);
                        else
                            txtKonto.Text = "";
                    }
                    else
                    {
                        IsInland = false;
                        txtIbanAusland.Text = iban.Substring(4);
                    }
                }
                else if (mNurAusland)
                {
                    txtIbanAusland.Text = iban;
                }
            }
            mbNoCheck = false;
        }

        /// <summary>
        /// From two characters on, the prefix picks the layout. At exactly four characters the
        /// value is validated, and focus jumps to the next box only when the caret sits at the end
        /// with nothing selected, so editing inside the prefix does not move focus. At exactly two
        /// characters the hint popup is reopened. With zero or one character, the layout falls back
        /// to inland unless NurAusland is set.
        /// </summary>
        private void txtIBAN_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtIBAN.Text.Length > 1)
            {
                if (txtIBAN.Text.StartsWith("DE"))
                    IsInland = true;
                else
                    IsInland = false;
                if (txtIBAN.Text.Length == 4)
                {
                    CheckIBAN();
                    if (txtIBAN.SelectionLength == 0 && txtIBAN.SelectionStart == 4)
                    {
                        if (IsInland)
                            txtBLZ.SetFocus();
                        else
                            txtIbanAusland.SetFocus();
                    }
                }
                if (txtIBAN.Text.Length < 3)
                {
                    popHinweis.IsOpen = true;
                }
            }
            else
            {
                IsInland = !NurAusland;
            }
        }

        /// <summary>
        /// Auto-advances to txtKonto once 8 characters are typed with the caret at the end, then
        /// validates in every case.
        /// </summary>
        private void txtBLZ_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsInland)
            {
                if (txtBLZ.Text.Length == 8)
                {
                    if (txtBLZ.SelectionLength == 0 && txtBLZ.SelectionStart == 8)
                    {
                        txtKonto.SetFocus();
                    }
                }
            }
            CheckIBAN();
        }

        private void txtKonto_TextChanged(object sender, TextChangedEventArgs e)
        {
            mbNoCheck = false;
            CheckIBAN();
        }

        /// <summary>
        /// The error popup is closed before the mbNoCheck test, so even suppressed calls hide a
        /// stale error. Validation waits until the parts are long enough to be worth checking: a
        /// 4-character prefix plus 8 in txtBLZ and at least 9 in txtKonto inland, or at least 11 in
        /// txtIbanAusland otherwise. Shorter input leaves the colours as they are.
        /// </summary>
        private void CheckIBAN()
        {
            string strIBAN = Text;
            string strBIC = "";
            popUp.IsOpen = false;
            if (mbNoCheck) return;

            if (IsInland)
            {
                if (!(txtIBAN.Text.Length >= 4 && txtBLZ.Text.Length >= 8) || txtKonto.Text.Length < 9)
                    return;
                if (SepaCheck.CheckIBANBIC(strIBAN, ref strBIC))
                    ShowOk();
                else
                {
                    ShowError();
                }
            }
            else
            {
                if (txtIBAN.Text.Length < 4 || txtIbanAusland.Text.Length < 11)
                    return;
                if (SepaCheck.CheckIBANBIC(strIBAN, ref strBIC))
                    ShowOk();
                else
                {
                    ShowError();
                }
            }
        }

        /// <summary>
        /// Marks every box red and shows both the error label and the popup. ShowOk only resets the
        /// colours.
        /// </summary>
        private void ShowError()
        {
            txtIBAN.Foreground = Brushes.Red;
            txtBLZ.Foreground = Brushes.Red;
            txtKonto.Foreground = Brushes.Red;
            txtIbanAusland.Foreground = Brushes.Red;
            lblError.Visibility = Visibility.Visible;
            popUp.IsOpen = true;
        }
        private void ShowOk()
        {
            txtIBAN.Foreground = Brushes.Black;
            txtBLZ.Foreground = Brushes.Black;
            txtKonto.Foreground = Brushes.Black;
            txtIbanAusland.Foreground = Brushes.Black;
        }

        private void txtKonto_LostFocus(object sender, RoutedEventArgs e)
        {
            MakeIBAN();
        }

        /// <summary>
        /// Runs only on the inland layout when txtBLZ holds 8 characters, the prefix is not exactly
        /// 4 characters and txtKonto has more than 2. A non-empty result is written back through
        /// Text, which re-splits it via SetIBAN, and its BIC is reported in a fresh Entry through
        /// IBANSelected. An empty result shows the error state.
        /// </summary>
        private void MakeIBAN()
        {
            if (IsInland)
            {
                if (txtBLZ.Text.Length == 8 && txtIBAN.Text.Length != 4)
                {
                    if (txtKonto.Text.Length > 2)
                    {
                        string strBIC = "";
                        string strIBAN = "";
                        Banco.Sepa.SepaCheck.GetIBANandBICFromKonto(txtBLZ.Text, txtKonto.Text, ref strIBAN, ref strBIC);
                        if (!string.IsNullOrEmpty(strIBAN))
                        {
                            Text = strIBAN;
                            Entry ent = new Entry();
                            ent.BIC = strBIC;

                            if (IBANSelected != null) IBANSelected(this, ent);
                        }
                        else
                        {
                            ShowError();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Left or Backspace at caret position 0 moves to the end of txtBLZ and swallows the key,
        /// so Backspace does not act on the new box. Return raises MoveNext without marking the key
        /// handled.
        /// </summary>
        private void txtKonto_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Back)
            {
                if (txtKonto.SelectionStart == 0)
                {
                    txtBLZ.SetFocus();
                    txtBLZ.SelectionStart = txtBLZ.Text.Length;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return)
            {
                if (MoveNext != null) MoveNext();
            }
        }

        /// <summary>
        /// Arrow keys and Backspace at either edge step to the neighbouring box, placing the caret
        /// at the adjoining end.
        /// </summary>
        private void txtBLZ_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                if (txtBLZ.SelectionStart == 0)
                {
                    txtIBAN.SetFocus();
                    txtIBAN.SelectionStart = txtIBAN.Text.Length;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Right)
            {
                if (txtBLZ.SelectionStart == txtBLZ.Text.Length)
                {
                    txtKonto.SetFocus();
                    txtKonto.SelectionStart = 0;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Back)
            {
                if (txtBLZ.SelectionStart == 0)
                {
                    txtIBAN.SetFocus();
                    txtIBAN.SelectionStart = txtIBAN.Text.Length;
                    e.Handled = true;

                }
            }
            else if (e.Key == Key.Return)
            {
                if (mIsInland == true)
                {
                    txtKonto.SetFocus();
                }
            }
        }

        private void txtIBAN_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right)
            {
                if (txtIBAN.SelectionStart == txtIBAN.Text.Length)
                {
                    txtBLZ.SetFocus();
                    txtBLZ.SelectionStart = 0;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.V && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (Clipboard.ContainsText())
                {
                    string strText = Clipboard.GetText();
                    if (CheckIbanClipboard(strText))
                    {
                        Text = strText;
                    }
                    e.Handled = true;
                }
            }
        }

        private void txtBLZ_LostFocus(object sender, RoutedEventArgs e)
        {
            txtBLZ.Text = txtBLZ.Text.ToUpper();
            MakeIBAN();
        }

        /// <summary>
        /// Turning StaysOpen off before closing lets the hint popup opened in txtIBAN_GotFocus
        /// actually close.
        /// </summary>
        private void txtIBAN_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                popHinweis.StaysOpen = false;
                popHinweis.IsOpen = false;
                txtIBAN.Text = txtIBAN.Text.ToUpper();
                MakeIBAN();
            }
            catch { }
        }

        private void mnuCopy_Click(object sender, RoutedEventArgs e)
        {
            MibelixProcs.SetClipboardText(Text);
        }

        private void mnuPaste_Click(object sender, RoutedEventArgs e)
        {
            if (Clipboard.ContainsText())
            {
                string strText = Clipboard.GetText();
                if (CheckIbanClipboard(strText))
                {
                    Text = strText;
                }
            }
        }

        private void mnuBLZCopy_Click(object sender, RoutedEventArgs e)
        {
            MibelixProcs.SetClipboardText(txtBLZ.Text);
        }

        private void mnuBLZPaste_Click(object sender, RoutedEventArgs e)
        {
            if (Clipboard.ContainsText())
                txtBLZ.Text = Clipboard.GetText();
        }

        private void mnuKtoCopy_Click(object sender, RoutedEventArgs e)
        {
            MibelixProcs.SetClipboardText(txtKonto.Text);
        }

        private void mnuKtoPaste_Click(object sender, RoutedEventArgs e)
        {
            if (Clipboard.ContainsText())
                txtKonto.Text = Clipboard.GetText();
        }

        private void txtIBAN_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    txtIBAN.ContextMenu.IsOpen = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// The hint stays open (StaysOpen) until txtIBAN_LostFocus closes it. Outside NurAusland
        /// mode it is shown only while the prefix is empty or exactly "DE".
        /// </summary>
        private void txtIBAN_GotFocus(object sender, RoutedEventArgs e)
        {
            if (mNurAusland)
            {
                lblHinweis.Text = "Bitte geben Sie eine IBAN ein. Falls Sie nur eine Kontonummer haben, " +
                                    "geben Sie diese bitte im zweiten Feld ein und lassen Sie das Feld 'IBAN' leer.";
                popHinweis.StaysOpen = true;
                popHinweis.IsOpen = true;
            }
            else if (txtIBAN.Text == "" || txtIBAN.Text == "DE")
            {
                lblHinweis.Text = "Bitte geben Sie eine IBAN ein. Bei deutschen Konten können Sie auch nur Bankleitzahl und Kontonummer " +
                                    "in den entsprechenden Feldern eingeben und die IBAN wird automatisch berechnet. Über das Kontextmenü " +
                                    "(rechte Maustaste) können Sie die IBAN kopieren oder einfügen.";
                popHinweis.StaysOpen = true;
                popHinweis.IsOpen = true;
            }

        }

        /// <summary>
        /// Below a width of 25 times the txtBLZ font size (300 at size 12), the grid is fixed to
        /// the control height minus 5 or 3. Otherwise NaN returns it to automatic height.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width < txtBLZ.FontSize * 25)
            {
                if (e.NewSize.Height > 30)
                    grdMain.Height = e.NewSize.Height - 5;
                else if (e.NewSize.Height > 10)
                    grdMain.Height = e.NewSize.Height - 3;
            }
            else
            {
                grdMain.Height = Double.NaN;
            }
            double dWidth = e.NewSize.Width - txtIBAN.Width - 10;
            // Control width 500 with a 60-wide prefix gives 430, reduced to 380. Width 800 gives
            // 730, capped at 550. Width 100 gives 30, raised to 50.
            if (dWidth < 50) dWidth = 50; else if (dWidth > 600) dWidth = 550; else if (dWidth > 400) dWidth -= 50;
            txtIbanAusland.Width = dWidth;
        }

        private void txtIbanAusland_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                if (txtIbanAusland.SelectionStart == 0)
                {
                    txtIBAN.SetFocus();
                    txtIBAN.SelectionStart = txtIBAN.Text.Length;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Back)
            {
                if (txtIbanAusland.SelectionStart == 0)
                {
                    txtIBAN.SetFocus();
                    txtIBAN.SelectionStart = txtIBAN.Text.Length;
                    e.Handled = true;
                }
            }
        }

        private void txtIbanAusland_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckIBAN();
        }

        /// <summary>
        /// Used by both paste paths. A DE-prefixed string whose length is not 22 gets a specific
        /// length message. All other failures, including a 22-character DE string, get the generic
        /// message.
        /// </summary>
        private bool CheckIbanClipboard(string iban)
        {
            iban = iban.Replace(" ", "");
            if (SepaCheck.IsIBAN(iban))
            {
                return true;
            }
            else
            {
                if (iban.StartsWith("DE"))
                {
                    if (iban.Length != 22)
                    {
                        MessageBox.Show("Die IBAN hat nicht die korrekte Länge!", "IBAN ungültig");
                        return false;
                    }
                }
                MessageBox.Show("In der Zwischenablage wurde keine gültige IBAN gefunden.", "IBAN ungültig");
                return false;
            }
        }
    }
}
