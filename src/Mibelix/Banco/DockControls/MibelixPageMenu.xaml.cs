/*
 * Builds a vertical menu of MibelixMenuItem entries in spMenu whose set depends on the page and
 * the offline flag. AddItems rebuilds the list on load, on Refresh and whenever Offline is set,
 * but skips the work when page and offline state match the last build. Resize then fits item
 * height, scroll bar, two-line labels and font size to the control's current size, and it runs
 * again on every size change. Clicks are forwarded by key, and the clicked item stays highlighted
 * except on the BankIndex page.
 */
using System;
using System.Windows.Controls;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.DockControls
{
    public partial class MibelixPageMenu : System.Windows.Controls.UserControl
    {
        private const int MIN_SIZE = 35;

        public delegate void ClickDel(string key);
        public event ClickDel Click;

        /// <summary>
        /// mPage is the requested page, and mPageLoaded and mOfflineLoaded record what the current
        /// items were built for. mPageColor is passed to each new item's Page.
        /// </summary>
        private MibelixOption.mibelixPages mPage = MibelixOption.mibelixPages.UnDefined;
        private MibelixOption.mibelixPages mPageColor = MibelixOption.mibelixPages.UnDefined;
        private MibelixOption.mibelixPages mPageLoaded = MibelixOption.mibelixPages.UnDefined;
        private bool mOfflineLoaded = false;

        private bool mOffline = false;
        private string mSelected = "";

        private int mFontSize = 12;
        
        /// <summary>
        /// If the XAML fails to load, the error is shown in a message box instead of being thrown,
        /// and the control is left without its named parts.
        /// </summary>
        public MibelixPageMenu()
        {
            try
            {

                InitializeComponent();

            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show(exc.Message, "Konstruktor");
            }
        }

        /// <summary>
        /// Click is raised before the highlight changes, and on BankIndex no item is highlighted by
        /// a click.
        /// </summary>
        private void Menu_Click(string key, MibelixOption.mibelixPages page)
        {
            if (Click != null) Click(key);
            if (mPage != MibelixOption.mibelixPages.BankIndex) Selected = key;
        }

        /// <summary>
        /// Setting the page only stores it; the items change on the next AddItems, which runs on
        /// load, on Refresh or when Offline is set.
        /// </summary>
        public MibelixOption.mibelixPages Page
        {
            set
            {
                mPage = value;
            }
            get
            {
                return mPage;
            }
        }

        /// <summary>
        /// Affects only the first item with that key. A rebuild creates new items, so enabled
        /// states set here are lost.
        /// </summary>
        public void ItemEnabled(string key,bool isEnabled)
        {
            foreach (MibelixMenuItem itm in this.spMenu.Children)
            {
                if (itm.Key == key)
                {
                    itm.IsEnabled = isEnabled;
                    break;
                }
            }
        }

        /// <summary>
        /// Setting this rebuilds the menu; on BankTransfer it switches between the three offline
        /// entries and the online ones, and on BankIndex it changes nothing visible.
        /// </summary>
        public bool Offline
        {
            set
            {
                mOffline = value;
                AddItems();
            }
            get
            {
                return mOffline;
            }
        }

        public void Refresh()
        {
            this.Background = Mibelix.Banco.Option.MibelixOption.Serializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.lightGray);
            this.Foreground = Mibelix.Banco.Option.MibelixOption.Serializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.darkBlue);
            AddItems();
        }

        /// <summary>
        /// The key is stored even when no item matches, and AddItems does not reapply it to rebuilt
        /// items.
        /// </summary>
        public string Selected
        {
            set
            {
                foreach (MibelixMenuItem itm in this.spMenu.Children)
                {
                    if (itm.Key == value)
                    {
                        itm.IsSelected = true;
                    }
                    else if (itm.IsSelected)
                    {
                        itm.IsSelected = false;
                    }
                }
                mSelected = value;
            }
            get
            {
                return mSelected;
            }
        }
        /// <summary>
        /// Each set pushes the size to every current item, even when the value is unchanged.
        /// </summary>
        private int FontSize
        {
            get
            {
                return mFontSize;
            }
            set
            {
                mFontSize = value;
                SetFontSize();
            }
        }

        private void UserControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            Resize(e.NewSize.Height, e.NewSize.Width);
        }

        private void SetFontSize()
        {
            foreach (MibelixMenuItem itm in this.spMenu.Children)
            {
                itm.FontSize = mFontSize;
            }
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            AddItems();
        }

        private void AddItems()
        {
            // Both fields start as UnDefined and false, so a menu whose page is still UnDefined is
            // never built, and a second call with unchanged state keeps the existing items.
            if (mPage == mPageLoaded && mOffline == mOfflineLoaded) return;

            mPageLoaded = mPage;
            mOfflineLoaded = mOffline;

            spMenu.Children.Clear();

            // Any page other than BankTransfer or BankIndex leaves the menu empty.
            if (mPage == MibelixOption.mibelixPages.BankTransfer)
            {
                mPageColor = MibelixOption.mibelixPages.UnDefined;
                if (mOffline)
                {
                    AddItem("Auszahlung", "OffAus");
                    AddItem("Einzahlung", "OffEin");
                    AddItem("Umbuchung", "OffUmb");
                }
                else
                {
                    AddItem("Überweisung", "Ueb");

                    // Entries past the basic ones depend on MibelixOption.IsAllowed; the keys
                    // "TU", "Echt" and "Aus" are the ones Resize relabels.
                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DauerTerminEchtzeit)) AddItem("Echtzeitüberweisung", "Echt");
                    AddItem("Dauerauftrag", "DA");
                    AddItem("Terminüberweisung", "TU");
                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.BankTransferUmbuchung)) AddItem("Umbuchung", "Umb");
                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.BankZVS)) AddItem("Auslandsüberweisung", "Aus");
                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.BankLastschrift)) AddItem("Lastschrift", "Last");
                }

            }
            else if (mPage == MibelixOption.mibelixPages.BankIndex)
            {
                mPageColor = MibelixOption.mibelixPages.UnDefined;
                AddItem("Einzelaufträge", "Einzel");
                AddItem("Neue Zahlung", "ZahlungNeu");
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.BankFaelligeRechnung)) AddItem("Fällige Rechnungen", "Rechnung");
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.BankMultipay)) AddItem("Wiederkehrende Zahlungen", "MultiPay");
                AddItem("Terminaufträge", "Termin");
                AddItem("Sammelaufträge", "Sammel");
                AddItem("Datei importieren", "Import");

            }
            // Changing the items does not change the control's size, so the new items are fitted
            // here with the current size.
            Resize(this.ActualHeight, this.ActualWidth);

        }

        private void AddItem(string text, string key)
        {

            MibelixMenuItem itm = new MibelixMenuItem();
            itm.Text = text;
            itm.Key = key;
            itm.Page = mPageColor;
            itm.Click += new MibelixMenuItem.ClickDel(Menu_Click);
            spMenu.Children.Add(itm);
        }

        /// <summary>
        /// Height: 7 items at 400 give 397 / 7 - 2 ≈ 54.7, which lies inside 30..80, but at 200
        /// they give ≈ 26.1, raised to 30 with the scroll bar shown. With no items the division
        /// yields infinity, clamped to 80, and nothing is resized. BankIndex uses a floor of 44.
        /// </summary>
        private void Resize(double newHeight, double newWidth)
        {
            bool smallSize = false;
            bool bigSize = false;

            int cnt = spMenu.Children.Count;

            int min_size = 30;
            int max_size = 80;

            if (mPage == MibelixOption.mibelixPages.BankIndex) min_size = 44;

            double size = ((newHeight - 3) / cnt) - 2;

            if (size < min_size)
            {
                size = min_size;
                svScroller.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
            }
            else
            {
                svScroller.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
                if (size > max_size) size = max_size;

            }

            // Width threshold for the font steps below. BankTransfer: under 170 pixels, with items
            // taller than 40, labels wrap and the threshold falls to 50; under 170 with shorter
            // items they keep their last text. Other pages use 80 and wrap under 180, although
            // only BankTransfer has the wrapped keys.
            int MenuKurzSize = 100;
            if (mPage == MibelixOption.mibelixPages.BankTransfer)
            {
                if (newWidth < 170)
                {
                    if (size > 40)
                    {
                        smallSize = true;
                        MenuKurzSize -= 50;
                    }
                }
                else
                {
                    bigSize = true;
                }
            }
            else
            {
                MenuKurzSize = 80;
                if (newWidth < 180)
                {
                    smallSize = true;
                }
                else
                {
                    bigSize = true;
                }

            }

            foreach (MibelixMenuItem itm in spMenu.Children)
            {

                itm.Height = size;
                if (smallSize)
                {
                    if (itm.Key == "TU")
                    {
                        itm.Text = "Termin-" + Environment.NewLine + "überweisung";
                    }
                    else if (itm.Key == "Echt")
                    {
                        itm.Text = "Echtzeit-" + Environment.NewLine + "überweisung";
                    }
                    else if (itm.Key == "Aus")
                    {
                        itm.Text = "Auslands-" + Environment.NewLine + "überweisung";
                    }

                }
                else if (bigSize)
                {
                    if (itm.Key == "TU")
                    {
                        itm.Text = "Terminüberweisung";
                    }
                    else if (itm.Key == "Echt")
                    {
                        itm.Text = "Echtzeitüberweisung";
                    }
                    else if (itm.Key == "Aus")
                    {
                        itm.Text = "Auslandsüberweisung";
                    }

                }
            }

            // Steps of 20 pixels from the threshold: with 80, a width of 110 gives 12 and 150
            // gives 16. The last branch sets 16 only when the current size is below it, so an
            // unchanged 16 is not pushed to the items again.
            if (newWidth < MenuKurzSize)
            {
                FontSize = 8;
            }
            else if (newWidth < MenuKurzSize + 20)
            {
                FontSize = 10;
            }
            else if (newWidth < MenuKurzSize + 40)
            {
                FontSize = 12;
            }
            else if (newWidth < MenuKurzSize + 60)
            {
                FontSize = 14;
            }
            else if (FontSize < 16)
            {
                FontSize = 16;
            }
        }

    }
}
