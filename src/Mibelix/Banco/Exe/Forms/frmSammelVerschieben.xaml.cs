/*
 * Dialog that asks whether the marked single orders go into a new collective order or into an
 * existing one chosen in a combo. It returns the choice in Option, 0 for new and 1 for existing,
 * together with SammelID. Init fills the combo and disables it. The rbSammel and rbNewSammel
 * handlers enable or disable the combo and set mOption, but only after Window_Loaded has set
 * mLoaded. On OK with option 1, the ID is read from the selected combo item.
 */
using Mibelix.Banco.Exe;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmSammelEinzelVerschieben.xaml
    /// </summary>
    public partial class frmSammelEinzelVerschieben : Window
    {
        /// <summary>
        /// Heading text; when it is empty, Init uses a default question.
        /// </summary>
        private String mInfo = "";
        private bool mbGutschrift = true;
        private int mOption = 0;
        private int mSammelID = 0;
        /// <summary>
        /// Guards all three handlers, so events raised during InitializeComponent and Init leave
        /// mOption at 0, the combo disabled and mSammelID at 0.
        /// </summary>
        private bool mLoaded = false;

        public frmSammelEinzelVerschieben()
        {
            this.InitializeComponent();
            Init();
        }

        public frmSammelEinzelVerschieben(String sInfo, bool bGutschrift)
        {
            this.InitializeComponent();
            // Only this constructor sets the semi-transparent background; the parameterless one
            // keeps the default background.
            this.Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.SemiTransparent);
            tbUnten.Background = this.Background;
            mInfo = sInfo;
            mbGutschrift = bGutschrift;
            Init();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mLoaded = true;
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
            clsSammel.FillSammelCbo(cbSammel, mbGutschrift, 0);
            // The combo starts disabled and is enabled only by rbSammel_Checked.
            cbSammel.IsEnabled = false;
            // An empty list disables rbSammel, so option 1 cannot be chosen without an entry.
            if (cbSammel.Items.Count == 0)
                rbSammel.IsEnabled = false;
            else
                cbSammel.SelectedIndex = 0;
            if (mInfo != "")
                head.Title = mInfo;
            else
                head.Title = "Möchten Sie die markierte Einzelaufträge:";
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // The selection handler ignores the preselection made in Init, so the ID is
                    // read here. The cast requires Tag to hold an Int32 object.
                    if (mOption == 1)
                    {
                        ComboBoxItem c = (ComboBoxItem)cbSammel.SelectedItem;
                        mSammelID = (Int32)c.Tag;
                    }
                    this.DialogResult = true;
                    break;
                case "cancel":
                    this.Close();
                    break;
            }
        }

        private void rbSammel_Checked(object sender, RoutedEventArgs e)
        {
            if (mLoaded == false) return;
            mOption = 1;
            cbSammel.IsEnabled = true;
        }

        private void rbNewSammel_Checked(object sender, RoutedEventArgs e)
        {
            if (mLoaded == false) return;
            mOption = 0;
            cbSammel.IsEnabled = false;
        }

        private void cbSammel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mLoaded == false) return;
            ComboBoxItem c = cbSammel.SelectedItem as ComboBoxItem;
            // Later selections update mSammelID by parsing Tag's text, and a value that is not a
            // number gives 0.
            Int32.TryParse(c.Tag.ToString(), out mSammelID);
        }

    }
}
