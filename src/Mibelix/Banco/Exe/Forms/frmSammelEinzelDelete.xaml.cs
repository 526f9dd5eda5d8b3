/*
 * Dialog that asks what to do with the marked single orders of a collective order, or with all of
 * them when a whole collective order is being deleted. It hands the choice back through Option and
 * SammelID. The constructor arguments pick one of three sets of radio-button texts in Init. Init
 * also fills the combo of existing collective orders and adds the OK and Cancel buttons to
 * tbUnten. tbUnten_Click maps the checked radio button to an option code and closes with
 * DialogResult true. The Checked handlers only show or hide the combo, and only after
 * Window_Loaded has set mLoaded.
 */
namespace Mibelix.Banco.Exe.Forms
{
    using Mibelix.Banco.Exe;
    using Mibelix.Banco.Option;
    using Mibelix.Banco.Serialize;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaktionslogik für frmSammelEinzelDelete.xaml
    /// </summary>
    public partial class frmSammelEinzelDelete : Window
    {
        /// <summary>
        /// Result code set on OK: 0 delete, 1 convert to single transfers or debits, 2 new
        /// collective order, 3 existing collective order, -1 when no button is checked.
        /// </summary>
        private int mOption = 0;
        private int mSammelID = 0;
        /// <summary>
        /// Non-zero only through the ID constructor, and switches Init to the texts for deleting a
        /// whole collective order.
        /// </summary>
        private int mDelSammelID = 0;
        /// <summary>
        /// True for credit transfers, false for direct debits; it chooses the wording of rbAuftrag
        /// and is passed to FillSammelCbo.
        /// </summary>
        private bool mbGutschrift = true;
        private bool mbMulti = false;
        /// <summary>
        /// Stays false until Window_Loaded, so Checked events raised while the XAML and Init set up
        /// the buttons leave the combo's visibility alone.
        /// </summary>
        private bool mLoaded = false;

        /// <summary>
        /// A call with no arguments binds to this overload rather than to the one with optional
        /// parameters, which gives the same defaults: credit, not multi.
        /// </summary>
        public frmSammelEinzelDelete()
        {
            this.InitializeComponent();
            Init();
        }

        public frmSammelEinzelDelete(bool bGutschrift = true, bool bMulti = false)
        {
            this.InitializeComponent();
            mbGutschrift = bGutschrift;
            mbMulti = bMulti;
            Init();
        }

        /// <summary>
        /// Delete mode for a whole collective order; the window is widened to 520 for the longer
        /// texts that Init sets.
        /// </summary>
        public frmSammelEinzelDelete(bool bGutschrift, int ID)
        {
            this.InitializeComponent();
            mbGutschrift = bGutschrift;
            mbMulti = false;
            mDelSammelID = ID;
            this.Title = "Sammelauftrag löschen";
            this.Width = 520;
            Init();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mLoaded = true;
        }

        private void Init()
        {
            this.Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.SemiTransparent);
            tbUnten.Background = this.Background;
            // Delete mode takes precedence over mbMulti, which this constructor also forces to
            // false. Creating a new collective order is not offered in this mode.
            if (mDelSammelID != 0)
            {
                rbdel.Content = "Alle Einzelaufträge des Sammelauftrags löschen";
                rbAuftrag.Content = mbGutschrift == true ? "Alle Einzelaufträge des Sammelauftrags in Einzelüberweisungen umwandeln" : "Alle Einzelaufträge des Sammelauftrags in Einzellastschriften umwandeln";
                rbNewSammel.Visibility = Visibility.Collapsed;
                rbSammel.Content = "Alle Einzelaufträge des Sammelauftrags einem vorhandenen Sammelauftrag hinzufügen";
            }
            else if (mbMulti)
            {
                // With mbMulti set the texts speak of one marked order, otherwise of several.
                rbdel.Content = "Markierten Einzelauftrag aus dem Sammelauftrag löschen";
                rbAuftrag.Content = mbGutschrift == true ? "Markierten Einzelauftrag in Einzelüberweisung umwandeln" : "Markierten Einzelauftrag in Einzellastschrift umwandeln";
                rbNewSammel.Content = "Markierten Einzelauftrag einem neuen Sammelauftrag hinzufügen";
                rbSammel.Content = "Markierten Einzelauftrag einem vorhandenen Sammelauftrag hinzufügen";
            }
            else
            {
                rbdel.Content = "Markierte Einzelaufträge aus dem Sammelauftrag löschen";
                rbAuftrag.Content = mbGutschrift == true ? "Markierte Einzelaufträge in Einzelüberweisungen umwandeln" : "Markierte Einzelaufträge in Einzellastschriften umwandeln";
                rbNewSammel.Content = "Markierte Einzelaufträge einem neuen Sammelauftrag hinzufügen";
                rbSammel.Content = "Markierte Einzelaufträge einem vorhandenen Sammelauftrag hinzufügen";
            }
            clsSammel.FillSammelCbo(cbSammel, mbGutschrift, mDelSammelID);
            // When no collective order is listed, rbSammel and the combo are disabled; otherwise
            // the first entry is preselected so option 3 starts with a selected item.
            if (cbSammel.Items.Count < 1)
            {
                rbSammel.IsEnabled = false;
                cbSammel.IsEnabled = false;
             }
            else cbSammel.SelectedIndex = 0;

            // The keys added here are the strings that tbUnten_Click switches on.
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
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

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // The buttons are tested in order and the first checked one wins;
                    // IsChecked.Value assumes each button reports true or false rather than null.
                    if (rbdel.IsChecked.Value)
                        mOption = 0;
                    else if (rbAuftrag.IsChecked.Value)
                        mOption = 1;
                    else if (rbNewSammel.IsChecked.Value)
                    {
                        mOption = 2;
                        // SammelID is set to -1 because option 2 refers to no existing collective
                        // order.
                        mSammelID = -1;
                    }
                    else if (rbSammel.IsChecked.Value)
                    {
                        mOption = 3;
                        ComboBoxItem c = (ComboBoxItem)cbSammel.SelectedItem;
                        // Tag is read as text; if it does not parse, TryParse sets mSammelID to 0.
                        // Example: Tag 42 gives SammelID 42.
                        Int32.TryParse(c.Tag.ToString(), out mSammelID);
                    }
                    else
                        mOption = -1;
                    // Setting DialogResult closes the modal window and makes ShowDialog return
                    // true.
                    this.DialogResult = true;
                    break;
                case "cancel":
                    // Closing without setting DialogResult makes ShowDialog return false, and
                    // Option and SammelID keep their previous values.
                    this.Close();
                    break;
            }
        }

        private void rbAuftrag_Checked(object sender, RoutedEventArgs e)
        {
            if (mLoaded == false) return;
            // The combo is only needed for rbSammel, so every other choice hides it; Hidden keeps
            // its space in the layout.
            cbSammel.Visibility = Visibility.Hidden;
        }

        private void rbSammel_Checked(object sender, RoutedEventArgs e)
        {
            if (mLoaded == false) return;
            cbSammel.Visibility = Visibility.Visible;
        }

        private void rbNewSammel_Checked(object sender, RoutedEventArgs e)
        {
            if (mLoaded == false) return;
            cbSammel.Visibility = Visibility.Hidden;
        }

        private void rbdel_Checked(object sender, RoutedEventArgs e)
        {
            if (mLoaded == false) return;
            cbSammel.Visibility = Visibility.Hidden;
        }
    }
}
