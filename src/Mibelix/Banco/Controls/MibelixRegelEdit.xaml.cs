/*
 * Edits one MibelixRegel in place: typing, the check box and both combos write straight into the
 * wrapped object, and callers read the result back through Regel. Titel sets the label and maps it
 * to a short code in RegelKurz. For "Betrag" it instead rebuilds the condition combo with three
 * comparisons, whose index becomes "BG", "B<" or "B>". With ShowRegelCombo on, cboRegel picks the
 * field ("T", "E" or "V"), and clicking lblDelete raises RegelDelete with the rule's LfdNr. Plausi
 * requires a checked rule to have at least two characters and leaves any message in PlausiText.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Interaction logic for MibelixRegelEdit.xaml
    /// </summary>
    public partial class MibelixRegelEdit : UserControl
    {
        /// <summary>
        /// Last validation message; GetPlausi sets it, and an empty string means the check passed.
        /// </summary>
        private string mPlausi = "";
        private MibelixRegel _regel;

        public MibelixRegelEdit()
        {
            InitializeComponent();
            _regel = new MibelixRegel();
            Init();
        }

        public MibelixRegelEdit(MibelixRegel regel)
        {
            InitializeComponent();
            _regel = regel;
            Init();
        }

        public bool Checked
        {
            get { return _regel.Checked; }
            set
            {
                _regel.Checked = value;
            }
        }

        public bool Plausi
        {
            get { return GetPlausi(); }
        }

        public string PlausiText
        {
            get { return mPlausi; }
        }

        public MibelixRegel Regel
        {
            get { return _regel; }
            set
            {
                _regel = value;
                // Only a rule with text fills the UI and is forced to checked; a rule with empty
                // text leaves txt and cbo as they were. Setting txt.Text also fires TextChanged,
                // which writes the text back and recomputes Checked.
                if (!string.IsNullOrEmpty(_regel.Text))
                {
                    this.txt.Text = _regel.Text;
                    cbo.SelectedIndex = _regel.cbo;
                    _regel.Checked = true;
                    chk.IsChecked = true;
                }
                if (_regel.IsZusatz)
                {
                    lblDelete.Visibility = Visibility.Visible;
                    cboRegel.Visibility = Visibility.Visible;
                    lblRegel.Visibility = Visibility.Hidden;
                    // Index 0 is selected first, so a Zusatz that matches no item's content still
                    // leaves the first entry selected.
                    cboRegel.SelectedIndex = 0;
                    foreach (System.Windows.Controls.ComboBoxItem item in cboRegel.Items)
                    {
                        if (item.Content.ToString() == _regel.Zusatz)
                        {
                            cboRegel.SelectedItem = item;
                            break;
                        }
                    }
                }
            }
        }

        public string Text
        {
            get { return _regel.Text; }
            set
            {
                _regel.Text = value;
                this.txt.Text = value;
            }
        }

        public string Titel
        {
            get { return lblRegel.Content.ToString(); }
            set
            {
                this.lblRegel.Content = value;
                // Labels not listed here leave RegelKurz unchanged. "Betrag" gets its code through
                // cbo_SelectionChanged instead.
                switch (value)
                {
                    case "Name":
                        _regel.RegelKurz = "E";
                        break;
                    case "Verwendungszweck":
                        _regel.RegelKurz = "V";
                        break;
                    case "Konto/IBAN":
                        _regel.RegelKurz = "K";
                        break;
                    case "Betrag":
                        LoadBetragCombo();
                        break;
                    case "BLZ/BIC":
                        _regel.RegelKurz = "C";
                        break;
                    case "Buchungstext":
                        _regel.RegelKurz = "T";
                        break;
                    case "Irgendwo":
                        _regel.RegelKurz = "A";
                        break;
                }
            }
        }

        public bool ShowRegelCombo
        {
            get { return lblDelete.Visibility == Visibility.Collapsed;  }
            set
            {
                lblRegel.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                lblDelete.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                cboRegel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public int SelectedBedingung
        {
            get { return cbo.SelectedIndex; }
            set { cbo.SelectedIndex = value; }
        }

        public int SelectedRegel
        {
            get { return cboRegel.SelectedIndex; }
            set { this.cboRegel.SelectedIndex = value; }
        }

        private void Init()
        {
            // Starts with the first condition selected.
            this.cbo.SelectedIndex = 0;
        }

        private void LoadBetragCombo()
        {
            // Replaces whatever items the combo held with the three amount comparisons.
            this.cbo.Items.Clear();

            ComboBoxItem cboItem = new ComboBoxItem();
            cboItem.Content = "ist genau";
            cboItem.TabIndex = 0;
            cbo.Items.Add(cboItem);
            cboItem = new ComboBoxItem();
            cboItem.Content = "ist kleiner";
            cboItem.TabIndex = 1;
            cbo.Items.Add(cboItem);
            cboItem = new ComboBoxItem();
            cboItem.Content = "ist größer";
            cboItem.TabIndex = 2;
            cbo.Items.Add(cboItem);

            // Clearing the list sets the index to -1. The direct call below then makes sure
            // RegelKurz is "BG" and _regel.cbo is 0 right after the reload, because Titel has
            // already set the label to "Betrag".
            cbo.SelectedIndex = 0;
            cbo_SelectionChanged(null, null);
        }

        private bool GetPlausi()
        {
            mPlausi = "";
            if (this.chk.IsChecked.Value)
            {
                // For a checked rule, "A" fails and "AB" passes. An unchecked rule always passes,
                // and any old message is cleared.
                if (this.txt.Text.Length < 2)
                {
                    switch (lblRegel.Content.ToString())
                    {
                        case "Konto/IBAN":
                            mPlausi = "Bitte geben Sie die Kontonummer / IBAN ein.";
                            break;
                        case "Betrag":
                            mPlausi = "Bitte geben Sie den Betrag ein.";
                            break;
                        case "BLZ/BIC":
                            mPlausi = "Bitte geben Sie  die BLZ / BIC ein.";
                            break;
                        default:
                            // Any other label gets the generic message, prefixed with the label
                            // text.
                            mPlausi = lblRegel.Content.ToString() + ": Bitte geben Sie als Bedingung mindestens 2 Buchstaben ein.";
                            break;
                    }
                }
            }
            return mPlausi.Length == 0;
        }

        #region Events

        /// <summary>
        /// The Row argument is the rule's LfdNr, so the listener can find which rule to remove.
        /// </summary>
        public delegate void RegelDeleteEventHandler(int Row);
        public event RegelDeleteEventHandler RegelDelete;

        private void chk_Click(object sender, RoutedEventArgs e)
        {
            this._regel.Checked = chk.IsChecked.Value;
        }

        private void lblDelete_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (RegelDelete != null)
                RegelDelete(_regel.LfdNr);
        }

        private void cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the amount combo maps an index to a code: 0 gives "BG", 1 gives "B<", and any
            // other value, including -1 while the list is cleared, gives "B>".
            if (lblRegel.Content.ToString() == "Betrag")
            {
                if (cbo.SelectedIndex == 0)
                    _regel.RegelKurz = "BG";
                else if (cbo.SelectedIndex == 1)
                    _regel.RegelKurz = "B<";
                else
                    _regel.RegelKurz = "B>";
            }
            // Stored so that the Regel setter can restore the same selection later.
            _regel.cbo = cbo.SelectedIndex;
        }

        private void cboRegel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           // An index of -1 or above 2 leaves RegelKurz unchanged.
           switch (cboRegel.SelectedIndex)
           {
                case 0:
                    _regel.RegelKurz = "T";
                    break;
                case 1:
                    _regel.RegelKurz = "E";
                    break;
                case 2:
                    _regel.RegelKurz = "V";
                    break;
           }
        }
        #endregion

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            // The check box follows whether the text has non-blank content; for example, "  "
            // unchecks the rule.
            _regel.Text = txt.Text;
            this.chk.IsChecked = _regel.Text.Trim().Length > 0;
            _regel.Checked = chk.IsChecked.Value;
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            // _regel.Text equals txt.Text through TextChanged. Assigning the formatted amount
            // fires TextChanged again, which stores the formatted value in the rule.
            if (lblRegel.Content.ToString() == "Betrag")
            {
                if (!string.IsNullOrEmpty(txt.Text))
                    this.txt.Text = MibelixProcs.FormatBetrag(_regel.Text);
            }
        }
    }
}
