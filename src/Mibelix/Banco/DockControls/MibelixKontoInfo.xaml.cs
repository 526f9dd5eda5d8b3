/*
 * Shows one account as a card with a name, an optional balance and an optional icon. It turns
 * context-menu choices into a single MenuClick event that carries a string key and the account's
 * KontoId. Property setters push display state straight into named XAML elements, so several
 * getters read back from those elements rather than from fields. The selected look comes from the
 * color table in MibelixOption.Serializer. IBAN and KontoId are plain public fields that the host
 * fills in, and the menu handlers read them at click time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixKontoInfo.xaml
    /// </summary>
    public partial class MibelixKontoInfo : UserControl
    {
        /// <summary>
        /// Handlers receive the menu key ("Kontenverwaltung", "ReadKonto" or "ReadAll") together
        /// with the KontoId current at click time.
        /// </summary>
        public delegate void DelMenuClick(string key, int kontoId);
        public event DelMenuClick MenuClick;

        /// <summary>
        /// Registered with a default of false; the code-behind only exposes it through the IsActive
        /// wrapper.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(
                "IsActive",
                typeof(bool),
                typeof(MibelixKontoInfo),
                new FrameworkPropertyMetadata(false)
                );

        private bool mIsSelected = false;
        private string mSaldo = "";
        private string mStand = "";
        private bool mIsEnabled = true;

        public string IBAN;
        public int KontoId;

        public MibelixKontoInfo()
        {
            InitializeComponent();
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        /// <summary>
        /// Declared with new, so it hides rather than overrides Control.Foreground: only
        /// assignments through a MibelixKontoInfo reference run this setter and recolor tbName and
        /// tbSaldo. The enabled flag is read at assignment time, so IsEnabled must be set before
        /// Foreground for the gray to apply.
        /// </summary>
        new public Brush Foreground
        {
            get { return base.Foreground; }
            set {
                base.Foreground = value;
                if (mIsEnabled)
                {
                    tbName.Foreground = value;
                    tbSaldo.Foreground = value;
                }
                else
                {
                    tbName.Foreground = Brushes.LightGray;
                    tbSaldo.Foreground = Brushes.LightGray;
                }
            }
        }


        public bool IsBold
        {
            get { return tbName.FontWeight == FontWeights.Bold; }
            set
            {
                if (value)
                    tbName.FontWeight = FontWeights.Bold;
                else
                    tbName.FontWeight = FontWeights.Normal;
            }
        }

        /// <summary>
        /// Also hides the inherited member. It only stores the flag, which the Foreground setter
        /// consults on its next assignment.
        /// </summary>
        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set
            {
                mIsEnabled = value;
            }
        }

        public ImageSource Icon
        {
            get { return imgIcon.Source; }
            set
            {
                imgIcon.Source = value;
                // A null image collapses the icon, so it takes no layout space instead of leaving
                // an empty slot.
                if (value == null)
                {
                    this.imgIcon.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.imgIcon.Visibility = Visibility.Visible;
                }
            }
        }

        public string KontoName
        {
            get { return tbName.Text; }
            set { tbName.Text = value; }
        }

        public string Saldo
        {
            get { return mSaldo; }
            set {
                mSaldo = value;
                tbSaldo.Text = value;
                // A null or empty balance gives rowSaldo zero width, so the name gets the whole
                // card; any text restores a one-star share.
                if(string.IsNullOrEmpty(value))
                {
                    rowSaldo.Width = new GridLength(0);
                }
                else
                {
                    rowSaldo.Width = new GridLength(1, GridUnitType.Star);
                }
            }
        }

        public string Stand
        {
            get { return mStand; }
            set { mStand = value; }
        }

        public bool Selected
        {
            get { return mIsSelected; }
            set
            {
                // Selected cards use the Action color and others the AccoumtCard color, both
                // looked up from the option color table on each assignment.
                if (value)
                {
                    bdMain.Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Action);
                }
                else
                {
                    bdMain.Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.AccoumtCard);
                }
                mIsSelected = value;
            }
        }

        private void mnuIban_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is copied when no IBAN has been assigned.
            if (!string.IsNullOrEmpty(IBAN))
            {
                Banco.Procs.MibelixProcs.SetClipboardText(IBAN);
            }
        }

        private void mnuVerwaltung_Click(object sender, RoutedEventArgs e)
        {
            // Each menu handler checks for subscribers first; with none, the click is dropped.
            if (MenuClick != null)
            {
                MenuClick("Kontenverwaltung", KontoId);
            }
        }

        private void grdMain_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // For entries without a positive KontoId, the IBAN entry is collapsed before the menu
            // shows.
            if(KontoId <= 0)
            {
                mnuIban.Visibility = Visibility.Collapsed;
            }
        }

        private void mnuReadKonto_Click(object sender, RoutedEventArgs e)
        {
            if (MenuClick != null)
            {
                MenuClick("ReadKonto", KontoId);
            }
        }

        private void mnuReadAll_Click(object sender, RoutedEventArgs e)
        {
            if (MenuClick != null)
            {
                MenuClick("ReadAll", KontoId);
            }
        }
    }
}
