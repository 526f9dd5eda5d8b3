/*
 * Builds a vertical side menu of MibelixMenuItem controls in spMenu and forwards each item's click
 * through Click. RefreshMenu rebuilds it from scratch. It applies the menu colours, clears the
 * panel, adds entries through AddMenu according to permissions, display flags and Archiv mode,
 * then resizes and re-applies the current Page. Setting Archiv or PreviewLayout triggers a
 * rebuild. DoResize splits the height evenly among the entries and picks a font size from the
 * width; it runs on every rebuild and every size change. Page and NextPage keep mPage in step with
 * which item is marked selected.
 */
using System;
using System.Windows;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.DockControls {
    public partial class MibelixMainMenu {
        /// <summary>
        /// Carries the key and page passed up by the clicked item; AddMenu wires each item's Click
        /// to Menu_Click.
        /// </summary>
        public delegate void ClickDel(string key, MibelixOption.mibelixPages page);
        public event ClickDel Click;
        /// <summary>
        /// Starts as NULL, so the rebuild in the constructor selects no top-level entry by page
        /// match.
        /// </summary>
        private MibelixOption.mibelixPages mPage = MibelixOption.mibelixPages.NULL;
        //--------------------------------------------------------
        private const int MIN_SIZE = 35;
        private int mFontSize = 16;
        private bool mArchiv = false;
        //--------------------------------------------------------
        private bool mPreviewLayout = false;
        //========================================================
        public MibelixMainMenu() {
            // A failure while building is shown in a message box instead of thrown, so the control
            // is still created.
            try {
                InitializeComponent();
                RefreshMenu();
            }
            catch (Exception Exc) {
                MessageBox.Show(Exc.Message, "Konstruktor");
            }
        }
        //--------------------------------------------------------
        private void Menu_Click(string key, MibelixOption.mibelixPages page) {
            if (Click != null) 
                Click.Invoke(key, page);
        }
        //========================================================
        ~MibelixMainMenu() { }
        //--------------------------------------------------------
        public bool Archiv {
            get { return mArchiv; }
            set {
                // When true, the rebuild leaves out Zahlung, Planung, Depot, Zusatz and
                // Nachrichten.
                mArchiv = value;
                RefreshMenu();
            }
        }
        //--------------------------------------------------------
        public bool PreviewLayout {
            get { return mPreviewLayout; }
            set {
                mPreviewLayout = value;
                // The loop below runs after RefreshMenu, so it overrides the selection that Page =
                // mPage made during the rebuild.
                RefreshMenu();
                // Nur für Design-Toggle
                foreach (MibelixMenuItem item in spMenu.Children) {
                    item.IsSelected = true;
                }
            }
        }
        //--------------------------------------------------------
        public MibelixMenuItem MenuItem(MibelixOption.mibelixPages page) {
            // Searches only top-level items; sub-item pages are not found, and null is returned
            // when nothing matches.
            foreach (MibelixMenuItem menu in spMenu.Children) {
                if (menu.Page == page) {
                    return menu;
                }
            }
            return null;
        }
        //--------------------------------------------------------
        public void NextPage() {
            // Selects the item after the selected one. With A, B, C and B selected, B is cleared,
            // C is selected and mPage becomes C. If C was selected, the loop ends with NextPage
            // still true and wraps to item 0. If nothing was selected, Ok stays false and the Page
            // setter selects Deskboard. Click is not raised.
            bool NextPage = false;
            bool Ok = false;
            foreach (MibelixMenuItem menu in spMenu.Children) {
                if (menu.IsSelected) {
                    NextPage = true;
                    menu.IsSelected = false;
                }
                else if (NextPage) {
                    menu.IsSelected = true;
                    mPage = menu.Page;
                    NextPage = false;
                    Ok = true;
                }
            }
            if (NextPage) {
                // NextPage can only be true if some item exists, so index 0 is present here.
                MibelixMenuItem menu = spMenu.Children[0] as MibelixMenuItem;
                if (menu != null) {
                    menu.IsSelected = true;
                    mPage = menu.Page;
                    Ok = true;
                }
            }
            if (!Ok) {
                Page = MibelixOption.mibelixPages.aMain_Deskboard;
            }
        }
        //--------------------------------------------------------
        public MibelixOption.mibelixPages Page {
            get { return mPage; }
            // An item whose page matches is selected. Items with sub-items are never deselected
            // directly here; they go to CheckSelectSubItem instead, and only childless items are
            // cleared.
            set {
                mPage = value;
                foreach (MibelixMenuItem menu in spMenu.Children) {
                    if (menu.Page == value) {
                        menu.IsSelected = true;
                    }
                    else if (menu.Children.Count > 0) {
                        menu.CheckSelectSubItem(value);
                    }
                    else {
                        if (menu.IsSelected) menu.IsSelected = false;
                    }
                }
            }
        }
        //--------------------------------------------------------
        private int FontSize {
            get { return mFontSize; }
            // Private; every assignment pushes the size to all top-level items through
            // SetFontSize.
            set {
                mFontSize = value;
                SetFontSize();
            }
        }
        //--------------------------------------------------------
        public void RefreshMenu() {
            this.Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.cMenuBack);
            this.Foreground = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.cMenuFore);

            // Clearing drops the old items with their selection state; Page = mPage at the end
            // re-applies it to the new ones.
            spMenu.Children.Clear();
            
            AddMenu("mnuUebersicht", MibelixOption.mibelixPages.aMain_Deskboard);
            AddMenu("mnuUmsaetze", MibelixOption.mibelixPages.aMain_Buchungen);
            if (!mArchiv) {
                AddMenu("mnuZahlung", MibelixOption.mibelixPages.aMain_Zahlung);
            }

            // Optional entries need both the permission and the matching display flag.
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.sMisc_CollectiveBook) && MibelixOption.Flag.AnzPageSammel)
                AddMenu("mnuSammel", MibelixOption.mibelixPages.aMain_Sammel);

            //Zahlungs-Verkehr
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.sMisc_PaymentTransactions) && MibelixOption.Flag.AnzPageZahlVerkehr)
                AddMenu("mnuZahlungsverkehr", MibelixOption.mibelixPages.aMain_ZahlungsverkehrDetails);
            // Shown in every mode and without a permission check.
            AddMenu("mnuAuftr", MibelixOption.mibelixPages.aMain_Order);
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.sPortfolio) && MibelixOption.Flag.AnzPagePlanung && !mArchiv ) AddMenu("mnuPlanung", MibelixOption.mibelixPages.aMain_Planung);
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.sDepot_Details) && MibelixOption.Flag.AnzPageDepot && !mArchiv) AddMenu("mnuDepot", MibelixOption.mibelixPages.aMain_Depot);

            if (MibelixOption.Flag.AnzPageZusatz && !mArchiv)
                AddMenu("mnuZusatz", MibelixOption.mibelixPages.aMain_Zusatzdaten);

            if (!mArchiv) {
               AddMenu("mnuNachrichten", MibelixOption.mibelixPages.aMain_Dokumente);
            }

            // Before the first layout pass ActualHeight and ActualWidth are 0. Items then get the
            // 2-unit minimum and font size 8 until SizeChanged calls DoResize with real sizes.
            DoResize(this.ActualHeight, this.ActualWidth);
            Page = mPage;
        }
        //========================================================
        private void AddMenu(string name, MibelixOption.mibelixPages page) {
            // Each item gets its title from GetPageTitle and reports clicks to Menu_Click. Some
            // pages then receive fixed sub-items, several behind their own permission.
            MibelixMenuItem item = new MibelixMenuItem();
            item.Name = name;
            item.Page = page;
            item.Text = MibelixOption.GetPageTitle(page);
            item.MyBackground = System.Windows.Media.Brushes.Black;
            item.Click += Menu_Click;

            spMenu.Children.Add(item);

            // Without sTransactions_Changing the Umsätze entry gets no sub-items at all.
            if (page == MibelixOption.mibelixPages.aMain_Buchungen) {
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.sTransactions_Changing)) {
                    item.AddSubItem(MibelixOption.mibelixPages.aUms_Kontobewegung);
                    item.AddSubItem(MibelixOption.mibelixPages.aUms_Kontobeweg2);
                    item.AddSubItem(MibelixOption.mibelixPages.aMain_Export);
                    item.AddSubItem(MibelixOption.mibelixPages.aMain_Auswertung);
                }
            }

            else if (page == MibelixOption.mibelixPages.aMain_ZahlungsverkehrDetails) {
                item.AddSubItem(MibelixOption.mibelixPages.aMain_ZahlungsverkehrEingang);
                item.AddSubItem(MibelixOption.mibelixPages.aMain_ZahlungsverkehrAusgang);
                item.AddSubItem(MibelixOption.mibelixPages.aMain_ZahlungsverkehrBack);
            }

            else if (page == MibelixOption.mibelixPages.aMain_Order) {
                item.AddSubItem(MibelixOption.mibelixPages.aOrder_Order);
                item.AddSubItem(MibelixOption.mibelixPages.aOrder_AddOrder);
            }
             else if (page == MibelixOption.mibelixPages.aMain_Depot) {
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.sDepot_ChangeFields)) {
                    item.AddSubItem(MibelixOption.mibelixPages.aDepot_Deposit);
                    item.AddSubItem(MibelixOption.mibelixPages.aDepot_Depotposition);
                    item.AddSubItem(MibelixOption.mibelixPages.aDepot_DepotChange);
                    item.AddSubItem(MibelixOption.mibelixPages.aDepot_Information);
                }

            }
             else if (page == MibelixOption.mibelixPages.aMain_Planung) {
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.sPortfolio_Structure)) {
                    item.AddSubItem(MibelixOption.mibelixPages.aPlan_Prozent);
                    item.AddSubItem(MibelixOption.mibelixPages.aPlan_Plan);
                    item.AddSubItem(MibelixOption.mibelixPages.aPlan_Abgleich);
                }

            }
            else if (page == MibelixOption.mibelixPages.aMain_Zusatzdaten) {
                // Container and Addon are always added; LeAK and Querverweis each need their own
                // permission.
                item.AddSubItem(MibelixOption.mibelixPages.aMut_Container);
                item.AddSubItem(MibelixOption.mibelixPages.aMain_Addon);
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.sLeAK_Structure)) {
                    item.AddSubItem(MibelixOption.mibelixPages.aMut_LeAK);
                }
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.sPortfolio_Cross)) {
                    item.AddSubItem(MibelixOption.mibelixPages.aMut_Querverweis);
                }
            }
            else if( page == MibelixOption.mibelixPages.aMain_Dokumente ) {
                item.Clear();
                if( MibelixOption.IsAllowed( MibelixOption.mibelixFunctions.sClientsRTF ) ) {
                    item.AddSubItem( MibelixOption.mibelixPages.aDok_Meldungen );
                }
                item.AddSubItem( MibelixOption.mibelixPages.aDok_Dokuments );
                item.AddSubItem( MibelixOption.mibelixPages.aMain_Banners );
            }
        }

        private void SetSubText(MibelixMenuItem item, MibelixOption.mibelixPages page) {
            switch (page) {
                case MibelixOption.mibelixPages.aMain_Auswertung:
                    break;
            }
        }
        //========================================================
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Passes the new size, because ActualHeight and ActualWidth may not yet reflect it
            // inside this handler.
            DoResize(e.NewSize.Height, e.NewSize.Width);
        }
        //--------------------------------------------------------
        private void SetFontSize() { 
            // Aktuell ist über das ganze Menü die Fontgröße gleich
            foreach (MibelixMenuItem item in spMenu.Children) {
                item.FontSize = mFontSize;
            }
        }
        //--------------------------------------------------------
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {

        }
        //--------------------------------------------------------
        private void DoResize(double height, double newWidth) {
            // Splits the height evenly: 400 high with 8 items gives 50 each. Pos is the running
            // offset, including each item's vertical margins, divided by ActualHeight. With zero
            // margins the second item gets 50/400 = 0.125.
            int count = spMenu.Children.Count;
            double itemheight = (height - 0) / count - 0;
            if (itemheight < 2) itemheight = 2;
            double pos = 0;
            foreach (MibelixMenuItem item in spMenu.Children) {
                item.Height = itemheight;
                item.Pos = pos/this.ActualHeight;
                pos = pos + itemheight + item.Margin.Top + item.Margin.Bottom;
            }

            // Schriftgröße anpassen
            int sizeOffset = 100;
            // Width steps: below 100 gives 8, below 120 gives 10, below 140 gives 12, below 160
            // gives 14. At 160 or more the size is raised to 16 only if it is lower; otherwise
            // SetFontSize is not called.
            if (newWidth < sizeOffset) {         // Sehr klein
                FontSize = 8;
            }
            else if (newWidth < sizeOffset + 20) {        // klein
                FontSize = 10;
            }
            else if (newWidth < sizeOffset + 40) {        // mittel
                FontSize = 12;
            }
            else if (newWidth < sizeOffset + 60) {        // mittel
                FontSize = 14;
            } else if (FontSize < 16) {   // groß
                FontSize = 16;
            }
        }
   }
}
