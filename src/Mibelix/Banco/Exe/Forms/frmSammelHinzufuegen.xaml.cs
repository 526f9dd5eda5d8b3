/*
 * Dialog that lets the user choose between the current collective order, a new collective credit
 * transfer, a new collective direct debit and an existing collective order picked in a combo. The
 * parameterless constructor sets _Modus to 1. Init then shrinks the window to only the two choices
 * for a new credit transfer or direct debit. The Checked handlers write the choice into mOption as
 * it changes, and the combo handler keeps mSammelID on the selected entry. OK closes with
 * DialogResult true so the caller can read Option and SammelID.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmSammelHinzufuegen.xaml
    /// </summary>
    public partial class frmSammelHinzufuegen : MibelixFormBase
    {
        private bool mbGutschrift = true;
        /// <summary>
        /// Codes set by the Checked handlers: 0 current collective order, 1 new credit transfer, 2
        /// new direct debit, 3 existing collective order. The default 0 matches the current-order
        /// choice.
        /// </summary>
        private int mOption = 0;
        private int mSammelID = 0;
        /// <summary>
        /// When false, the current-order choice is disabled and the new credit transfer is checked
        /// instead.
        /// </summary>
        private bool _HasData = false;
        /// <summary>
        /// Set to 1 only by the parameterless constructor, which shows only the two choices for a
        /// new collective order; otherwise 0.
        /// </summary>
        private int _Modus = 0;

        public frmSammelHinzufuegen()
        {
            this.InitializeComponent();
            // _Modus is set before Init because Init reads it.
            _Modus = 1;
            Init();
        }

        public frmSammelHinzufuegen(bool bGutschrift, bool HasData)
        {
            this.InitializeComponent();
            mbGutschrift = bGutschrift;
            _HasData = HasData;
            Init();
        }

        public int Option
        {
            get
            {
                return this.mOption;
            }
            set
            {
                this.mOption = value;
            }
        }

        public int SammelID
        {
            get
            {
                return this.mSammelID;
            }
            set
            {
                this.mSammelID = value;
            }
        }

        private void Init()
        {
            this.Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.SemiTransparent);
            tbUnten.Background = this.Background;
            if (_Modus == 1)
            {
                head.Title = "Was möchten Sie anlegen?";
                rbSammelAktuel.Visibility = Visibility.Collapsed;
                rbSammel.Visibility = Visibility.Collapsed;
                cbSammel.Visibility = Visibility.Collapsed;
                rbNeuSU.Margin = new Thickness(0, 5, 0, 0);
                rbNeuSU.Content = "eine neue Sammelüberweisung";
                rbNeuSL.Content = "eine neue Sammellastschrift";
                rbNeuSU.IsChecked = true;
                // The panel and window are made smaller to fit the two remaining buttons.
                sp.Height = 50;
                this.Height = 170;
                this.Title = "Neuen Sammelauftrag anlegen";
            }
            else
            {
                // If cbSammel_SelectionChanged is attached to the combo, setting SelectedIndex
                // already stores the first entry's ID in mSammelID.
                clsSammel.FillSammelCbo(cbSammel, mbGutschrift, 0);
                if (cbSammel.Items.Count > 0)
                    cbSammel.SelectedIndex = 0;
                else
                {
                    cbSammel.IsEnabled = false;
                    rbSammel.IsEnabled = false;
                }

                if (!_HasData)
                {
                    rbSammelAktuel.IsEnabled = false;
                    // With rbSammelAktuel disabled, rbNeuSU is preselected so the checked choice
                    // is one that can be used.
                    rbNeuSU.IsChecked = true;
                }
            }
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // Only option 3 reads the combo. The cast unboxes Tag, so Tag must hold an
                    // Int32 object, while the selection handler parses Tag's text instead.
                    if (mOption == 3)
                    {
                        ComboBoxItem c = (ComboBoxItem)cbSammel.SelectedItem;
                        mSammelID = (Int32)c.Tag;
                    }
                    this.DialogResult = true;
                    break;
                case "cancel":
                    // Closing without setting DialogResult makes ShowDialog return false.
                    this.Close();
                    break;
            }
        }

        private void rbSammelAktuel_Checked(object sender, RoutedEventArgs e)
        {
            mOption = 0;
        }

        private void rbNeuSU_Checked(object sender, RoutedEventArgs e)
        {
            mOption = 1;
        }

        private void rbNeuSL_Checked(object sender, RoutedEventArgs e)
        {
            mOption = 2;
        }

        private void rbSammel_Checked(object sender, RoutedEventArgs e)
        {
            mOption = 3;
        }

        private void cbSammel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tag is parsed from its text, and a value that does not parse sets mSammelID to 0.
            ComboBoxItem c = cbSammel.SelectedItem as ComboBoxItem;
            Int32.TryParse(c.Tag.ToString(), out mSammelID);
        }
    }
}
