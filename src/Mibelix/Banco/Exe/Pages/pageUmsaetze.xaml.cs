/*
 * Code-behind for a WPF page that shows the bank transactions (Umsätze) of the active account in
 * grdUms and a preview of expected entries in grdUmsVor, with a toolbar, a search box, a period
 * selector and context menus. Toolbar keys and popup keys go through tbUnten_Click, PopupClick and
 * UmsVorPopupClick to private actions. Most actions load the selected row into a Db.RecordSet by
 * its ID, call helper classes such as clsUms, clsGVs or clsPages, and then redraw with zeigeDaten,
 * zeigeUmsVorschau or RefreshRow. mZeitraum and mVorZeitraum hold the chosen periods of the list
 * and the preview. mbLoaded holds back refreshes and option writes until MibelixPage_Loaded has
 * finished its setup. mbOfflineKto, set by zeigeDaten, changes how deleting and the Abruf button
 * behave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaction logic for pageUmsaetze.xaml
    /// </summary>
    public partial class pageUmsaetze : MibelixPageBase
    {
        // Klassenvariablen...
        private int mZeitraum;          // Row des Bereichs-Listenelementes
        /// <summary>
        /// Preview period, read from the UmsVorZeitraum setting on load and kept in 1..12 there.
        /// UmsVorZeigeTitel maps it to an index of cboUmsVorZeitraum, and the "vor:" popup keys and
        /// the combo change it and write it back to the setting.
        /// </summary>
        private int mVorZeitraum;          // Row des Bereichs-Listenelementes
        /// <summary>
        /// False while MibelixPage_Loaded runs and after Unloaded. While it is false, zeigeDaten,
        /// cboUmsVorZeitraum_SelectionChanged and chkUmsVorMonat_Click return at once, so that
        /// setup values are not written back to the options and the grid is not filled too early.
        /// </summary>
        private bool mbLoaded = false;   // Schutz vor SelectionChanged während Init
        /// <summary>
        /// Text of the last search applied by SucheText. zeigeDaten sets it back to "".
        /// imgSuche_MouseLeftButtonDown compares the box against it to choose between a new search
        /// and the filter dialog.
        /// </summary>
        private string mLastSuchText;
        /// <summary>
        /// Set in zeigeDaten from the active account's KontoTyp, and only when accounts exist, so
        /// otherwise it keeps its old value. It makes Loesche recompute the balance, makes Abruf
        /// open the offline booking page, and turns the Abruf button into Buchen.
        /// </summary>
        private bool mbOfflineKto = false;
        /// <summary>
        /// Set only by CheckIfShowUmsVor. zeigeUmsVorschau fills the preview grid only while this
        /// is true.
        /// </summary>
        private bool mbShowVorschau;

        /// <summary>
        /// Builds the page: the dock is set up with its panel and header, the icons are loaded, the
        /// preview panel is opened or closed, and the bottom toolbar gets buttons that depend on
        /// archive mode.
        /// </summary>
        public pageUmsaetze()
		{
			this.InitializeComponent();
            // Must come before CheckIfShowUmsVor, which looks up the "umsvorschau" and "ums" items
            // in this dock.
            this.dock.Init(this.spDock, this.spHeader);

            this.imgFilter.Source = Global.Images.IconByName("filter").Image;
            this.imgSuche.Source = Global.Images.IconByName("suchen").Image;
            this.imgSucheClear.Source = Global.Images.IconByName("close").Image;

            CheckIfShowUmsVor();

            //  Toolbar inits
            if (User.Archiv)
            {
                // The second argument is the key that tbUnten_Click switches on and that Button()
                // looks up later, and the third is the icon name that zeigeDaten swaps ("abruf" or
                // "neu_auftrag"). In archive mode the same "details" key is only labelled for
                // viewing.
                this.tbUnten.Add("_Details", "details", "edit", "Details anzeigen");
            }
            else
            {
                this.tbUnten.Add("_Ändern", "details", "edit", "Details anzeigen, Buchung ändern oder splitten");
            }
            this.tbUnten.Add("_Löschen", "delete", "delete", "Markierte Buchungen löschen");
            // Kategorien and Abruf exist only outside archive mode. zeigeDaten changes the "holen"
            // button only under the same condition, so that button is never looked up when it was
            // not added.
            if (!User.Archiv)
            {
                this.tbUnten.Add("_Kategorien", "kat", "kategorien", "Kategorien neu anlegen, bearbeiten, löschen (öffnet neues Fenster)");
                this.tbUnten.Add("A_bruf", "holen", "abruf", "Umsätze online abrufen (öffnet neues Fenster)");
            }
            this.tbUnten.Add("_Mehr", "zusatz", "zusatz", "Klicken Sie hier für weitere Funktionen...");
            // The grid gets the account list and the colour scheme here, before any Fill call uses
            // them.
            this.grdUms.Konten = User.Konten;
            this.grdUms.Farben = Option.MibelixOption.Farben;
        }

        // *********************************************************************************
        //  Events des UserControls
        // *********************************************************************************

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            // mbLoaded stays false during setup. Setting the preview combo index below raises
            // SelectionChanged, but the handler then returns at once and does not save the setting
            // or redraw.
            mbLoaded = false;
            // A stored preview period outside 1..12 falls back to 1, for example a stored 15 or 0
            // becomes 1.
            mVorZeitraum = MibelixProcs.StringToInt(Option.MibelixOption.Setting.UmsVorZeitraum);
            if (mVorZeitraum < 1 | mVorZeitraum > 12) mVorZeitraum = 1;
            UmsVorZeigeTitel();
            // Restores the "only this month" checkbox from the stored flag. The assignment does
            // not raise the checkbox's Click handler, so the flag is not written back.
            this.chkUmsVorMonat.IsChecked = Option.MibelixOption.GetFlag(Option.MibelixOption.mibelixFlags._38_UmsOffenMonat);

            // Refills the search history from the list shared in clsUms.LastSuche, in list order.
            // pAddSuchText appends new terms to the end of that list while putting them at the top
            // of the current combo.
            if (clsUms.LastSuche.Count > 0)
            {
                for (int i = 0; i < clsUms.LastSuche.Count; i++)
                {
                    this.cboSuche.Items.Add(clsUms.LastSuche[i]);
                }
            }
            // mbLoaded must be true before KontoChanged, so that the refresh that follows the
            // period selection is not suppressed.
            mbLoaded = true;
            KontoChanged();
        }

        /// <summary>
        /// Commits a pending cell edit in the grid before the page goes. It always returns true, so
        /// this page never blocks closing.
        /// </summary>
        public override bool PageClosing()
        {
            this.grdUms.FinishEditing();
            return true;
        }

        public override void RefreshLayout()
        {
            this.tbUnten.Background = this.Background;
        }

        /// <summary>
        /// Visibility of the preview panel is checked again before reloading, because options may
        /// have changed since the last load.
        /// </summary>
        public override void Aktualisiere()
        {
            CheckIfShowUmsVor();
            this.zeigeDaten();
        }

        /// <summary>
        /// Each account keeps its own period in UmsZeitraum. Switching accounts clears the search
        /// text and puts that period into the selector. With no active account nothing changes.
        /// </summary>
        public override void KontoChanged()
        {
            if (User.AktivKonto != null)
            {
                mZeitraum = User.AktivKonto.UmsZeitraum;
                this.cboSuche.Text = "";
                this.cboZeitraum.BereichNumber = mZeitraum;
            }
        }

        // *********************************************************************************
        //  Control Events
        // *********************************************************************************

        private void tbUnten_Click(string key)
        {
            // Keys are the second arguments given to tbUnten.Add in the constructor. Unknown keys
            // do nothing.
            switch (key)
            {
                case "details":
                    zeigeDetails();
                    break;
                case "kat":
                    clsForms.ShowKatWindow(0, false);
                    break;
                case "holen":
                    Abruf();
                    break;
                case "delete":
                    {
                        // The grid deletes the marked rows first. Loesche then recomputes the
                        // balance of an offline account and updates the buttons. For offline
                        // accounts the grid is refreshed once more so that it shows the recomputed
                        // values.
                        this.grdUms.Loesche();
                        Loesche();
                        if (mbOfflineKto) this.grdUms.Refresh();
                        break;
                    }
                case "zusatz":
                    {
                        // The grid builds its context menu, and the toolbar then shows that same
                        // menu from the "Mehr" button.
                        this.grdUms.ShowContextMenu();
                        this.tbUnten.SetContextMenu(this.grdUms.CtxMenu);
                        break;
                    }
            }
        }

        /// <summary>
        /// Bereich 99 is not a fixed period. It goes to Filter, which for 99 writes a text range
        /// into the selector instead of a number.
        /// </summary>
        private void cboZeitraum_SelectionChanged()
        {
            if (this.cboZeitraum.BereichNumber == 99)
            {
                Filter();
            }
            else
            {
                // A fixed period replaces any search. The grid reloads from cboZeitraum directly,
                // and the new period is then saved to the account by SetZeitraum only when it
                // differs.
                this.cboSuche.Text = "";
                this.zeigeDaten();
                mZeitraum = this.cboZeitraum.BereichNumber;
                SetZeitraum();
            }
        }

        /// <summary>
        /// Runs after the grid changes the read state of rows. It updates the counter of new
        /// transactions, the account list in the main window, the Konten page and the totals below
        /// the grid.
        /// </summary>
        private void grdUms_RefreshUnread()
        {
            clsAnzeige.ZeigeAnzahlNeueUmsätze();
            Global.MainWin.RefreshKonten(true);
            clsPages.Refresh(Option.MibelixOption.mibelixPages._31_pageKonten);
            ZeigeEinAusSaldo();
        }

        // Ereignisse:

        private void dock_MenuClick(string ItemKey, string MenuKey)
        {
            // "ums" is the transaction panel. Every other key is taken as the preview panel, which
            // has no options entry.
            if (ItemKey == "ums")
            {
                if (MenuKey == "tabanpassen") this.grdUms.ZeigeOptions();
                else if (MenuKey == "tabsuche") this.grdUms.SearchUms();
                else if (MenuKey == "opt")
                {
                    // The view is rebuilt only when ShowOptions returns true, because the options
                    // can turn the preview panel on or off.
                    if (Option.MibelixOption.ShowOptions("Umsätze"))
                    {
                        CheckIfShowUmsVor();
                        zeigeDaten();
                    }
                }
            }
            else
            {
                if (MenuKey == "tabanpassen") this.grdUmsVor.ZeigeOptions();
                else if (MenuKey == "tabsuche") this.grdUmsVor.Search();
            }
        }

        /// <summary>
        /// Only the "ums" panel menu gets the extra options entry. Its Tag "opt" matches the
        /// MenuKey handled in dock_MenuClick.
        /// </summary>
        private void dock_MenuOpen(string key, ref ContextMenu conMenu)
        {
            if (key == "ums")
            {
                conMenu.Items.Add(new Separator());
                MenuItem item = new MenuItem { Header = "Umsatz-Optionen", Tag = "opt" };
                conMenu.Items.Add(item);
            }
        }

        /// <summary>
        /// Runs a search with the combo's current text for the active account.
        /// </summary>
        private void cboSuche_Click()
        {
            SucheText(this.cboSuche.Text, User.AktivKontoId);
        }

        // *********************************************************************************
        //  Event Handlers
        // *********************************************************************************


        private void MibelixPageBase_Unloaded(object sender, RoutedEventArgs e)
        {
            mbLoaded = false;
        }

        /// <summary>
        /// A double click opens the same details dialog as the toolbar, which works only when
        /// exactly one row is selected.
        /// </summary>
        private void grdUms_GridDblClicked(int Row, int ID)
        {
            zeigeDetails();
        }

        // *********************************************************************************
        //  Public Functions
        // *********************************************************************************

        public bool sucheUmsatzSel(Db.RecordSet rs)
		{
            // The row data of a grid row is the Umsätze ID. With several rows marked, only the
            // first selected one is loaded. It returns true when a record was found, the record
            // set stays open, and callers close it.
            if (this.grdUms.SelectedRows.Count >= 1)
			{
				int vRowData = this.grdUms.SelectedRows[0];
				rs.Open("select * from Umsätze where ID = " + vRowData, User.Db);
				return !rs.EOF;
			}
			return false;
		}

		/// <summary>
		/// Loads one Umsätze record by ID into rs and returns false when no record matches.
		/// </summary>
		public bool sucheUmsatzById(Db.RecordSet rs, int ID)
		{
			
			rs.Open("select * from Umsätze where ID = " + ID, User.Db);
			return !rs.EOF;
		}

		// *********************************************************************************
		//  Sonstige Methoden
		// *********************************************************************************

        private void zeigeDaten()
        {
            // Skipped until MibelixPage_Loaded has finished and after Unloaded, see mbLoaded.
            if (!mbLoaded) return;


            KontoDaten aKonto = User.AktivKonto;
            bool bEnabled = true;

            // Without the UmsatzSehen right for the active account, the grid, preview and totals
            // are left as they are and only a message is shown.
            if (Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.UmsatzSehen, User.AktivKontoId))
            {
                if (User.Konten.Count > 0) mbOfflineKto = aKonto.KontoTyp == mibelixKontoTyp.Offline;

                if (aKonto != null)
                {
                    // bUmsLimitiert is true when research is licensed or the data is demo data,
                    // and the grid receives the negation. For example, with the function allowed,
                    // Fill is told false.
                    bool bUmsLimitiert = Option.MibelixOption.IsAllowed(Option.MibelixOption.mibelixFunctions.Umsatz_Recherchieren) || User.IsDemoDaten;
                    this.grdUms.Fill(User.AktivKontoId, this.cboZeitraum, User.Db, !bUmsLimitiert, User.Kategorien);
                    // Items[0] is the first dock panel, and its right title shows the account
                    // balance text.
                    this.dock.Items[0].TitleRight = User.SaldoString;
                }
                else
                {
                    {
                        // With no account, delete, details and Abruf are disabled, and bEnabled
                        // makes the Abruf button stay disabled further down.
                        this.dock.Items[0].Title = "Es sind keine Konten vorhanden";
                        this.tbUnten.EnableButton("delete", false);
                        this.tbUnten.EnableButton("details", false);
                        this.tbUnten.EnableButton("holen", false);
                        bEnabled = false;
                    }
                }
                // Preview and totals are redrawn in both branches. mLastSuchText is cleared
                // because Fill loads the list without a search, so the next click on the search
                // icon starts a new search.
                zeigeUmsVorschau();
                mLastSuchText = "";
                ZeigeEinAusSaldo(aKonto);
            }
            else
            {
                MessageBox.Show("Sie haben nicht das Recht, für dieses Konto Umsätze zu sehen. Bitte wählen Sie ein anderes Konto.", "Umsätze");
            }


            // Umbenennen von 'Abruf' auf 'Buchen' bei Offline-Konten
            if (!User.Archiv)
            {
                // For offline accounts the Abruf button becomes Buchen. Only the online branch
                // sets IsEnabled, so the offline branch keeps whatever enabled state the button
                // had.
                if (mbOfflineKto)
                {
                    this.tbUnten.Button("holen").Icon = "neu_auftrag";
                    this.tbUnten.Button("holen").Text = "_Buchen       ";
                }
                else
                {
                    this.tbUnten.Button("holen").Icon = "abruf";
                    this.tbUnten.Button("holen").Text = "A_bruf       ";
                    this.tbUnten.Button("holen").IsEnabled = !User.Archiv & bEnabled;
                }
            }
        }

        /// <summary>
        /// Opens the preview panel when the UmsShowOffen option is on and the function is licensed,
        /// and closes it otherwise. If the dock has no "umsvorschau" item, mbShowVorschau stays
        /// false and nothing is shown.
        /// </summary>
        private void CheckIfShowUmsVor()
        {
            mbShowVorschau = false;
            var vDockElement = this.dock.ItemByKey("umsvorschau");
            if (vDockElement != null)
            {
                if (Option.MibelixOption.Flag.UmsShowOffen && Option.MibelixOption.IsAllowed(Option.MibelixOption.mibelixFunctions.Umsatz___Offene_umsätze_anzeigen))
                {
                    mbShowVorschau = true;
                    if (vDockElement.State == DockState.Collapsed)
                    {
                        var umsElement = this.dock.ItemByKey("ums");
                        if (umsElement != null)
                        {
                            // A collapsed preview opens at half the height of the transaction
                            // panel, for example 200 when "ums" is 400 high. Without an "ums" item
                            // it keeps its old height.
                            vDockElement.ElementHeight = umsElement.ElementHeight / 2;
                        }
                        vDockElement.State = DockState.Expanded;
                    }
                }
                else
                {
                    if (vDockElement.State != DockState.Collapsed)
                    {
                        vDockElement.State = DockState.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the preview grid starting from the active account's balance, which is parsed from
        /// its text form. The income and expense values returned by GridFillUmsVor are not used
        /// here.
        /// </summary>
        private void zeigeUmsVorschau()
        {
            if (mbShowVorschau && User.AktivKonto != null)
            {
                double ein, aus;
                double endSaldo = MibelixProcs.BetragWert(User.AktivKonto.Saldo);
                clsGrid.GridFillUmsVor(this.grdUmsVor, ref endSaldo, out ein, out aus, false);
                UmsVorZeigeTitel();
            }
        }

        /// <summary>
        /// The shared pageUmsatzvorschau logic fills the preview context menu, and its return value
        /// decides whether the menu is used.
        /// </summary>
        private bool zeigePopupVor(MibelixContextMenu menu)
        {
            return pageUmsatzvorschau.zeigePopup(this.grdUmsVor, menu, true);
        }


        /// <summary>
        /// Dispatches keys from the transaction grid's context menu. ID carries the grid's IDs and
        /// is used only for "regel_ass". Keys with a prefix ("umb:", "plan") are handled in
        /// default, after the exact keys.
        /// </summary>
        public void PopupClick(string Key, List<int> ID)
        {
            switch (Key)
            {
                case "clipboard": this.Export(true);
                    break;
                case "Details": zeigeDetails();
                    break;
                case "dateizu": DateiZuordnen();
                    break;
                case "Drucken": this.Drucken();
                    break;
                case "Empf": EmpfUebernehmen();
                    break;
                case "export": this.Export(false);
                    break;
                case "farben": clsForms.ShowFarbenWindow();
                    break;
                // Fetches transactions online with the same call as Abruf uses for ordinary online
                // accounts.
                case "Holen": Forms.frmBestandHolen.HoleUmsätze(false, 0);
                    break;
                case "hkdsw": pLastschriftWiderspruch(false);
                    break;
                case "hklsw": pLastschriftWiderspruch(true);
                    break;
                case "Kategorien": clsForms.ShowKatWindow(0, false);
                    break;
                case "kostenstelle":
                    clsForms.ShowKostenWindow();
                    this.grdUms.FillKostenstellen();
                    break;
                case "Löschen": this.Loesche();
                    break;
                // Named argument: no planning, no edit, no Turnus, legitimation mode only.
                case "legitim": ZahlungErstellen(false, false, 0, bLegitim: true);
                    break;
                // "plan_edit" is matched exactly here, so it never reaches the "plan" prefix in
                // default.
                case "plan_edit": ZahlungErstellen(true, true);
                    break;
                case "saldo": ChangeSaldo();
                    break;
                case "sammelsplit": SammelSplit();
                    break;
                case "split": SplitEdit();
                    break;
                case "splitVorlage": SplitVorlage();
                    break;
                case "showumb": ShowUmbuchung();
                    break;
                // Reloads the accounts and refreshes the account list in the main window. The
                // transaction grid itself is not reloaded here.
                case "delumb": User.FillKonten();
                    Global.MainWin.RefreshKonten(true);
                    break;
                case "zahlung": ZahlungErstellen(false, true);
                    break;
                case "regel_ass":
                    // Only the first ID is passed to the rule dialog, and categories are redrawn
                    // only if the dialog reports a change.
                    if (ID.Count > 0)
                    {
                        if (RegelAss(ID[0])) this.grdUms.RefreshKategorien();
                    }
                    break;
                default:
                    // The text after "umb:" is the target account ID, for example "umb:17" books
                    // to account 17. Only the current row is redrawn afterwards.
                    if (Key.StartsWith("umb:"))
                    {
                        Umbuchung(MibelixProcs.StringToInt(Key.Substring(4)));
                        this.grdUms.RefreshRow();
                    }
                    else if (Key.StartsWith("plan")) ZahlungErstellen(true, false, MibelixProcs.StringToInt(Key.Substring(5)));
                    break;
            }
        }

        /// <summary>
        /// Dispatches the preview grid's context menu keys. Period changes ("vor:") and list
        /// deletion ("delListe") arrive as prefixed keys in default.
        /// </summary>
        public void UmsVorPopupClick(string Key)
        {
            switch (Key)
            {
                case "clipboard": Export(true);
                    break;
                case "Details": zeigeDetails();
                    break;
                case "vorDel": UmsVorLoesche();
                    break;
                case "vorDetails": UmsVorZeigeDetails();
                    break;
                case "vorEdit": UmsVorEdit();
                    break;
                case "vorExport": UmsVorExport();
                    break;
                case "vorDruck": UmsVorDrucken();
                    break;
                case "vorUms": UmsZuordnen();
                    break;
                case "vorNext": UmsVorNext();
                    break;
                case "vorZahlung": UmsVorZahlung();
                    break;
                default:
                    // "vor:3" sets the preview period to 3. Here 0..12 are accepted and saved,
                    // while MibelixPage_Loaded turns a saved 0 into 1 on the next load.
                    if (Key.StartsWith("vor:"))
                    {
                        mVorZeitraum = MibelixProcs.StringToInt(Key.Substring(4));
                        if (mVorZeitraum >= 0 && mVorZeitraum <= 12)
                        {
                            Option.MibelixOption.Setting.UmsVorZeitraum = mVorZeitraum.ToString();
                            // This path starts the preview from the grid's computed end balance,
                            // while zeigeUmsVorschau starts from the account's stored balance.
                            double endSaldo = this.grdUms.EndSaldo;
                            double ein, aus;
                            clsGrid.GridFillUmsVor(this.grdUmsVor, ref endSaldo, out ein, out aus, false);
                            // For a period of 0, UmsVorZeigeTitel sets index -1, which clears the
                            // combo selection.
                            UmsVorZeigeTitel();
                        }
                    }
                    else if (Key.StartsWith("delListe")) LoescheListe(MibelixProcs.StringToInt(Key.Substring(8)));
                    break;
            }
        }

        /// <summary>
        /// Works only with exactly one row selected, and marks it read first. ShowUmsDetails gets
        /// MoveDetails to step through the rows. When the dialog returns true the whole list is
        /// reloaded, otherwise only the current row is redrawn.
        /// </summary>
        private void zeigeDetails()
        {
            if (this.grdUms.SelectedRows.Count == 1)
            {
                int rowData = this.grdUms.SelectedRows[0];
                this.grdUms.SetRead(true);
                if (clsForms.ShowUmsDetails(MoveDetails, rowData, this.grdUms.Row, this.grdUms.Rows)) this.zeigeDaten();
                else this.grdUms.RefreshRow();
            }
        }

        /// <summary>
        /// Called by the details dialog to move to the previous or next row. It stops at the ends,
        /// so at row 0 "up" stays at 0. pos gets the new row index, and the return value is that
        /// row's data, the transaction ID.
        /// </summary>
        private int MoveDetails(bool up, out int pos)
        {
            this.grdUms.RefreshRow();
            if (up)
            {
                if (this.grdUms.Row > 0) this.grdUms.Row--;
            }
            else
            {
                if (this.grdUms.Row < this.grdUms.Rows - 1) this.grdUms.Row++;
            }
            pos = this.grdUms.Row;
            return this.grdUms.GetRowData(pos);
        }

        private void UmsVorZeigeDetails()
        {
            pageUmsatzvorschau.zeigeDetails(this.grdUmsVor);
        }

        /// <summary>
        /// Periods 1..6 map to indexes 0..5, and every period from 7 to 12 maps to index 6, for
        /// example 12 selects index 6.
        /// </summary>
        private void UmsVorZeigeTitel()
        {
            if (mVorZeitraum < 7)
            {
                this.cboUmsVorZeitraum.SelectedIndex = mVorZeitraum - 1;
            }
            else
            {
                this.cboUmsVorZeitraum.SelectedIndex = 6;
            }
        }

        /// <summary>
        /// A Bestand record with Typ below 32 opens the payment editor, and any higher Typ opens
        /// the planning editor for the same ID.
        /// </summary>
        private void EditBestand(int ID)
        {
            Db.RecordSet rs = new Db.RecordSet();
            if (clsDb.sucheBestand(ID, rs))
            {
                if (rs.GetLong("Typ") < 32) clsPages.ZahlungEdit(User.AktivKontoId, ID, 0);
                else clsPages.PlanungEdit(User.AktivKontoId, ID);
            }
        }

        private void ZeigeDetailsUmsOffen(int ID)
        {
            clsForms.ShowUmsOffenDetails(ID);
        }

        /// <summary>
        /// The print dialog starts with the current period. When it is cancelled (Result false),
        /// nothing is printed.
        /// </summary>
        public override void Drucken()
        {
            Grids.DruckOptionen Options = clsDruck.WähleDruckBereich(this.cboZeitraum.BereichNumber);
            if (!Options.Result) return;

            string[] aKopf = { "Umsätze" };
            string[] aZeitraum;
            // The header period comes from the dialog's own range when a custom range was chosen,
            // otherwise from the period selector.
            if (Options.Bereich == Grids.DruckBereich.Custom) aZeitraum = clsDruck.GetHeaderUms(Options.Zeitraum.Bereich);
            else aZeitraum = clsDruck.GetHeaderUms(this.cboZeitraum.Bereich);
            string[] aFusszeile = clsDruck.GetFooter();
            string[] aFarben = { };

            // Kontostand prints the account balance from the chosen start date and does not use
            // the grid.
            if (Options.Bereich == Grids.DruckBereich.Kontostand)
            {
                clsDruck.DruckKontoStand(User.AktivKontoId, Options.Von);
            }
            else
            {
                switch (Options.Darstellung)
                {
                    case Grids.DruckDarstellung.Uebersicht:
                        // Single-line overviews print the grid directly. Multi-line overviews call
                        // the grid's Druck only for Custom or Full ranges, and then PrintUmsList.
                        if (Options.Einzeilig) this.grdUms.Druck(Options, aZeitraum, aKopf, aFusszeile, aFarben);
                        else
                        {
                            if ((Options.Bereich == Grids.DruckBereich.Custom) || (Options.Bereich == Grids.DruckBereich.Full))
                                this.grdUms.Druck(Options, aZeitraum, aKopf, aFusszeile, aFarben);
                            clsDruck.PrintUmsList(this.grdUms, Options);
                        }
                        break;
                    case Grids.DruckDarstellung.Details:
                        if (Options.Bereich == Grids.DruckBereich.Custom)
                        {
                            // A custom detail print forces multi-line mode before the grid's Druck
                            // runs.
                            Options.Einzeilig = false;
                            this.grdUms.Druck(Options, aZeitraum, aKopf, aFusszeile, aFarben);
                        }
                        clsDruck.PrintUmsDetails(this.grdUms, Options);
                        break;
                    case Grids.DruckDarstellung.Kontoauszug:
                        // Account statements always print in multi-line mode.
                        Options.Einzeilig = false;
                        this.grdUms.Druck(Options, aZeitraum, aKopf, aFusszeile, aFarben);
                        clsDruck.PrintUmsKontoAuszug(this.grdUms, Options);
                        break;
                }
            }
        }

        private void UmsVorDrucken()
        {
            // The preview is printed in Online mode with the general header and not a period
            // header.
            Grids.DruckOptionen Options = clsDruck.WähleDruckBereich(Grids.DruckModus.Online);
            if (Options.Result)
            {
                string[] aKopf = { "Umsatzvorschau" };
                string[] aZeitraum = clsDruck.GetHeader();
                string[] aFarben = { };
                string[] aFusszeile = clsDruck.GetFooter();
                this.grdUmsVor.Druck(Options, aZeitraum, aKopf, aFusszeile, aFarben);
            }
        }

        // *********************************************************************************

        private void ZeigeEinAusSaldo()
        {
            // With no active account this does nothing, so the labels keep their previous values.
            KontoDaten kto = User.AktivKonto;
            if (kto != null)
            {
                ZeigeEinAusSaldo(kto);
            }
        }

        private void ZeigeEinAusSaldo(KontoDaten kto)
        {
            // Totals are shown only if the grid has income or expenses. The balance is added only
            // with the SaldoSehen right: credit accounts show the stored account balance, and all
            // others the grid's end balance. With both totals at 0, the labels show zero amounts
            // and an empty balance.
            if (this.grdUms.Einnahmen > 0 || this.grdUms.Ausgaben > 0)
            {
                string sSaldo = "";
                if (Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.SaldoSehen, kto.KontoID))
                {
                    if (kto.KontoTyp == mibelixKontoTyp.Kredit)
                        sSaldo = MibelixProcs.FormatBetragOut(kto.Saldo);
                    else
                    {
                        sSaldo = MibelixProcs.FormatBetragOut(this.grdUms.EndSaldo);
                    }
                }
                ZeigeEinAusSaldo(this.grdUms.Einnahmen, this.grdUms.Ausgaben, sSaldo);
            } else
            {
                ZeigeEinAusSaldo(0, 0, "");
                this.lblEndSaldo.Text = "";
            }
        }

        /// <summary>
        /// Formats income and expenses as amounts and shows the balance text as given.
        /// </summary>
        private void ZeigeEinAusSaldo(double Ein, double Aus, string Saldo)
        {
            lblEinnahmen.Text = MibelixProcs.FormatBetragOut(Ein);
            lblAusgaben.Text = MibelixProcs.FormatBetragOut(Aus);
            lblEndSaldo.Text = Saldo;
        }

        /// <summary>
        /// Called after rows were deleted. For offline accounts the balance is recomputed from the
        /// database and the accounts are reloaded, so the title shows the new balance. Delete and
        /// details stay enabled only if rows are still selected, and the Konten page is refreshed
        /// for the new balance.
        /// </summary>
        private void Loesche()
        {
            if (mbOfflineKto)
            {
                MibelixProcs.UmsBerechneSaldoAb(User.AktivKontoId, User.Db, "");
                User.FillKonten();
                this.dock.Items[0].TitleRight = User.SaldoString;
            }
            this.ZeigeEinAusSaldo();
            bool bSel = false;
            if (this.grdUms.Rows > 0 && this.grdUms.SelectedRows.Count > 0)
            {
                bSel = true;
            }
            this.tbUnten.Button("delete").IsEnabled = bSel;
            this.tbUnten.Button("details").IsEnabled = bSel;
            clsPages.Refresh(Option.MibelixOption.mibelixPages._31_pageKonten);
        }

        /// <summary>
        /// Asks once for all marked preview entries, for example with 3 marked: "Möchten Sie die 3
        /// markierten Einträge der Umsatz-Vorschau löschen?". Then it deletes each entry according
        /// to its type and counts the Bestand entries for which LoescheBestand returned true.
        /// </summary>
        private void UmsVorLoesche()
        {
            string s;
            int countPlan = 0;
            if (this.grdUmsVor.SelectedRows.Count > 0)
            {
                s = "Möchten Sie ";
                if (this.grdUmsVor.SelectedRows.Count == 1) s += "den markierten Eintrag";
                else s = s + "die " + this.grdUmsVor.SelectedRows.Count + " markierten Einträge";
                s += " der Umsatz-Vorschau löschen?";
                for (int i = 0; i < this.grdUmsVor.SelectedRows.Count; i++)
                {
                    int rowData = this.grdUmsVor.SelectedRows[i];
                    var UmsVor = (UmsVorData) this.grdUmsVor.GetRowDataAsObject(rowData);
                    // Only Bestand entries are checked. The first one found with Status 8 adds the
                    // warning about manual orders, and the loop stops there so the warning appears
                    // once.
                    if (UmsVor.Typ == UmsVorData.etyp.Bestand)
                    {
                        Db.RecordSet rs = new Db.RecordSet();
                        if (clsDb.sucheBestand(rowData, rs))
                        {
                            if (rs.GetLong("Status") == 8)
                            {
                                s = s + Environment.NewLine + "Achtung: Manuelle Aufträge werden komplett gelöscht!";
                                break;
                            }
                        }
                        rs.Close();
                        rs = null;
                    }
                }

                // The default button is No, so Enter does not delete.
                if (Option.MibelixOption.MsgBox(s, "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < this.grdUmsVor.SelectedRows.Count; i++)
                    {
                        int rowData = this.grdUmsVor.SelectedRows[i];
                        var UmsVor = (UmsVorData) this.grdUmsVor.GetRowDataAsObject(rowData);
                        switch (UmsVor.Typ)
                        {
                            case UmsVorData.etyp.Bestand:
                                if (LoescheBestand(UmsVor.ID)) countPlan++;
                                break;
                            case UmsVorData.etyp.Auftrag:
                                LoescheAuftrag(UmsVor.ID);
                                break;
                            case UmsVorData.etyp.Sent:
                            case UmsVorData.etyp.MT942:
                                LoescheOffenUms(UmsVor.ID);
                                break;
                        }
                    }
                    zeigeUmsVorschau();
                    // The counts come from LoescheBestand, and the messages say that deletion
                    // orders were placed in the order list.
                    if (countPlan == 1) Option.MibelixOption.MsgBox("Es wurde ein Auftrag zum Löschen in der Auftragsliste erzeugt.");
                    else if (countPlan > 1) Option.MibelixOption.MsgBox("Es wurden " + Convert.ToString(countPlan) + " Aufträge zum Löschen in der Auftragsliste erzeugt.");
                }
            }
        }

        /// <summary>
        /// Records with Status 8 or Typ 13 and above are deleted locally. All others go to
        /// clsGVs.LoescheOnlineBestand, whose result is returned, so UmsVorLoesche counts only
        /// those. Unknown IDs return false.
        /// </summary>
        private bool LoescheBestand(int ID)
        {
            bool bLoeschenZeigen = false;
            Db.RecordSet rs = new Db.RecordSet();
            if (clsDb.sucheBestand(ID, rs))
            {
                if (rs.GetLong("Status") == 8 || rs.GetLong("Typ") >= 13) rs.Delete(true);     // manueller Auftrag
                else bLoeschenZeigen = clsGVs.LoescheOnlineBestand(rs);
                rs.Close();
                rs = null;
            }
            return bLoeschenZeigen;
        }

        private void LoescheAuftrag(int ID)
        {
            // Removes an open order from Aufträge. Auftrag entries are not counted in
            // UmsVorLoesche.
            User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + ID);
        }

        private void LoescheOffenUms(int ID)
        {
            // Used for both Sent and MT942 preview entries, which are stored in OffeneUmsätze.
            User.Db.Execute("DELETE FROM OffeneUmsätze WHERE ID = " + ID);
        }

        /// <summary>
        /// The grid's filter dialog gets the search text and may change it. On confirmation the
        /// text, the totals and the selector are updated. BereichNumberNoEvents keeps
        /// cboZeitraum_SelectionChanged from starting another filter.
        /// </summary>
        private void Filter()
        {
            string SuchText = this.cboSuche.Text;
            if (this.grdUms.Filter(ref SuchText))
            {
                this.cboSuche.Text = SuchText;
                this.ZeigeEinAusSaldo();
                this.cboZeitraum.BereichNumberNoEvents = this.grdUms.BereichNummer;
                mZeitraum = this.grdUms.BereichNummer;
                // For 99 the selector shows the range as text and nothing is saved to the account.
                // Every other number is saved by SetZeitraum.
                if (this.grdUms.BereichNummer == 99)
                {
                    this.cboZeitraum.BereichNoEvents = this.grdUms.BereichAsString;
                }
                else
                {
                    this.SetZeitraum();
                }
            }

        }

        /// <summary>
        /// The rights check here passes an extra true. Apostrophes are removed, for example
        /// "O'Neil" becomes "ONeil". Items[1] is the second dock panel, whose title shows the
        /// search header.
        /// </summary>
        private void SucheText(string SuchText, int KontoID)
        {
            if (Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.UmsatzSehen, KontoID, true))
            {
                if (SuchText.Contains("'"))
                {
                    SuchText = SuchText.Replace("'", "");
                }
                this.grdUms.Suche = SuchText;
                this.dock.Items[1].Title = this.grdUms.SuchHeader;
                // Totals are shown first without a balance. The overload called after pAddSuchText
                // then writes them again with the balance when an active account exists.
                ZeigeEinAusSaldo(this.grdUms.Einnahmen, this.grdUms.Ausgaben, "");
                pAddSuchText();
                ZeigeEinAusSaldo();
                mLastSuchText = SuchText;
            }
        }

        public void AktualisiereMarkierung()
        {
            this.grdUms.RefreshRow();
        }

        /// <summary>
        /// Reads the first two characters of the chosen item's text as the number, for example a
        /// text starting with "12" gives 12. Only 1..12 is saved and redrawn.
        /// </summary>
        private void cboUmsVorZeitraum_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mbLoaded)
            {
                ComboBoxItem item = this.cboUmsVorZeitraum.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    mVorZeitraum = MibelixProcs.StringToInt(item.Content.ToString().Substring(0, 2));
                    if ((mVorZeitraum > 0) && (mVorZeitraum <= 12))
                    {
                        Option.MibelixOption.Setting.UmsVorZeitraum = mVorZeitraum.ToString();
                        zeigeUmsVorschau();
                    }
                }
            }
        }

        /// <summary>
        /// Saves the checkbox state as a flag and redraws the preview, but only after loading.
        /// </summary>
        private void chkUmsVorMonat_Click(object sender, RoutedEventArgs e)
        {
            if (mbLoaded)
            {
                Option.MibelixOption.SetFlag(Option.MibelixOption.mibelixFlags._38_UmsOffenMonat, this.chkUmsVorMonat.IsChecked.Value);
                this.zeigeUmsVorschau();
            }
        }

        /// <summary>
        /// Opens the Empfänger table before asking and closes it on both answers. For each selected
        /// ID it adds the count from ScanForEmpf and compares the total with the selection, for
        /// example 5 marked and 3 taken gives "nur 3".
        /// </summary>
        private void EmpfUebernehmen()
        {
            // Dialog erwartet die Benutzerbestätigung
            string s;
            int iTmp = 0;

            if (this.grdUms.SelectedRows.Count > 0)
            {
                if (this.grdUms.SelectedRows.Count == 1) s = "den einen"; else s = "die " + this.grdUms.SelectedRows.Count;
                Db.RecordSet rsE = new Db.RecordSet("SELECT * FROM Empfänger", User.Db);
                if (Option.MibelixOption.MsgBox("Möchten Sie " + s + " markierten Empfänger in die Empfängerliste übernehmen?",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    //  Benutzer möchte Empfänger übernehmen...
                    Db.RecordSet rsU = new Db.RecordSet();
                    for (int i = 0; i < this.grdUms.SelectedRows.Count; i++)
                    {
                        if (sucheUmsatzById(rsU, this.grdUms.SelectedRows[i]))
                        {
                            iTmp += clsDb.ScanForEmpf(rsU, rsE, false, false);
                            rsU.Close();
                        }
                    }
                    if (iTmp == this.grdUms.SelectedRows.Count) Option.MibelixOption.MsgBox("Es wurden alle markierten Empfänger übernommen");
                    else
                    {
                        if (iTmp == 0) s = "keine"; else s = "nur " + Convert.ToString(iTmp);
                        Option.MibelixOption.MsgBox("Es wurden " + s + " Empfänger übernommen." + Environment.NewLine + "Die nicht übernommenen Empfänger haben entweder keine Kontonummer/BLZ oder waren in der Empfängerliste bereits vorhanden.");
                    }
                }
                rsE.Close();
            }
        }


        /// <summary>
        /// Offline accounts go to the offline booking page and Bausparvertrag accounts get their
        /// own dialog. All others fetch online. The check on Konten.Count comes first because
        /// User.AktivKonto is read in the else branch.
        /// </summary>
        private void Abruf()
        {
            if (User.Konten.Count > 0)
            {
                if (mbOfflineKto) clsPages.NavigateToPage(Option.MibelixOption.mibelixPages._38_pageBestandOffline);
                else
                {
                    if (User.AktivKonto.KontoTyp == mibelixKontoTyp.Bausparvertrag)
                    {
                        var frm = new Forms.frmBausparAbruf();
                        frm.ShowDialog();
                    }
                    else
                    { 
                        // Automatischer Abruf vom Institut
                        Forms.frmBestandHolen.HoleUmsätze(false, 0);
                    }
                }
            }
            else Option.MibelixOption.MsgBox("Es sind keine Konten vorhanden");
        }

        /// <summary>
        /// Uses the first selected transaction. If UmsZahlungErstellen returns true the list is
        /// reloaded, otherwise the preview is redrawn unless in edit mode. The Konten page is
        /// refreshed whenever a record was found.
        /// </summary>
        private void ZahlungErstellen(bool bPlanung, bool bEdit, int Turnus = 0, bool bLegitim = false)
        {
            if (this.grdUms.SelectedRows.Count < 1) return;

            Db.RecordSet rs = new Db.RecordSet();
            if (sucheUmsatzSel(rs))
            {
                if (clsUms.UmsZahlungErstellen(rs, bPlanung, bEdit, Turnus, bLegitim)) zeigeDaten(); // Wurde eine Ausgabe erzeugt, Zeige alle Umsätze erneut 
                else if (!bEdit) zeigeUmsVorschau();                           // andernfalls nur Status neu anzeigen
                rs.Close();
                clsPages.Refresh(Option.MibelixOption.mibelixPages._31_pageKonten);    // Saldo anzeigen
            }
        }

        /// <summary>
        /// The text after "umb:" arrives as KontoID. The selected transaction is handed to
        /// DoUmbuchung, and a message appears when none is found.
        /// </summary>
        private void Umbuchung(int KontoID)
        {
            Db.RecordSet rs = new Db.RecordSet();
            if (sucheUmsatzSel(rs))
            {
                clsUms.DoUmbuchung(KontoID, rs, false, null);
                rs.Close();
            }
            else Option.MibelixOption.MsgBox("Umbuchung: Umsatz nicht gefunden");
        }

        private void Export(bool bClipboard)
        {
            string sZeilen = "";
            // Export is refused while the user state is einStatus or kein.
            if (Global.Comm.User.State == Comm.gardaRiaState.einStatus ||
                        Global.Comm.User.State == Comm.gardaRiaState.kein)
                Option.MibelixOption.MsgBox("Um Daten zu exportieren müssen Sie Ihre BanCo-Version zuerst freischalten!");
            else if (this.grdUms.SelectedRows.Count > 253)
                Option.MibelixOption.MsgBox("Sie können maximal 253 Umsätze gleichzeitig auf diese Weise exportieren. " +
                        "Diese Beschränkung kommt von der Datenbank und kann nicht umgangen werden." +
                        Environment.NewLine + "Sie haben " + this.grdUms.SelectedRows.Count + " Umsätze markiert.");
            else
            {
                // Export also needs the SaldoSehen right for the active account. Without it
                // nothing happens and no message is shown.
                bool bHatDabei = Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.SaldoSehen, User.AktivKontoId); // Recht für diese Aktion zugelassen?
                if (bHatDabei)
                {
                    if (this.grdUms.SelectedRows.Count > 0)
                    {
                        // Selected IDs are joined with a colon after each, for example "12:15:".
                        // With no selection the string stays empty.
                        for (int i = 0; i < this.grdUms.SelectedRows.Count; i++)
                            sZeilen += this.grdUms.SelectedRows[i] + ":";
                    }
                    var eParams = Mibelix.Banco.Export.eExportParams.Umsatz;
                    if (bClipboard) eParams = Mibelix.Banco.Export.eExportParams.ClipboardMarkierte;
                    var Exp = new Mibelix.Banco.Export.MibelixExport(eParams, User.Db, sZeilen, User.AktivKontoId);
                    // For the clipboard the export object is only created and no dialog is shown,
                    // while file export opens its dialog.
                    if (!bClipboard)
                    {
                        if (Global.Comm.User.EMail == "kunde@firma.example")
                        {
                            Exp.KategorieSplitten = true;
                        }
                        else
                        {
                            Exp.KategorieSplitten = false;
                        }
                        Exp.ShowDialog();
                    }
                }
            }
        }

        /// <summary>Objects to the selected debit: bLSW by HKLSW (the grid offers it for GV code 005), else by HKDSW.</summary>
        private void pLastschriftWiderspruch(bool bLSW)
        {
            try
            {
                Log.Add("Lastschrift-Widerspruch");
                Db.RecordSet rs = new Db.RecordSet();

                // When HKDSB is allowed, this run only offers to fetch the list of returnable
                // direct debits and does not object. The user has to start the objection again
                // afterwards.
                if (clsGVs.HbGVErlaubt("HKDSB", false, 0))
                {
                    Log.Add("Lastschrift-Widerspruch: Bestand");
                    if (Option.MibelixOption.MsgBox("Um einer Lastschrift zu widersprechen, muss zuerst der Bestand an rückgabefähigen Lastschriften online vom Institut geholt werden." +
                            Environment.NewLine + "Möchten Sie diesen Bestand nun abrufen?",
                            "Lastschrift widersprechen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        clsGVs.DoGV_HKDSB();
                    }
                }
                else if (Option.MibelixOption.MsgBox("Möchten Sie dieser Lastschrift online widersprechen, falls dies von Ihrem Institut unterstützt wird?",
                        "Lastschrift widersprechen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Log.Add("Lastschrift-Widerspruch: Suche Umsatz");
                    if (sucheUmsatzSel(rs))
                    {
                        // The objection is queued for the selected transaction, and its record set
                        // is closed after the order check.
                        if (bLSW) clsGVs.AddGV_HKLSW(rs);
                        else clsGVs.AddGV_HKDSW(rs);
                        Log.Add("Lastschrift-Widerspruch: Check neue Aufträge");
                        // The queued objection is only sent if CheckNeueAuftraege reports new
                        // orders.
                        if (clsGVs.CheckNeueAuftraege(false))
                        {
                            Log.Add("Lastschrift-Widerspruch: Auftrag Neu");
                            clsGVs.HbAuftragNeu();
                        }
                        rs.Close();
                    }
                    else
                    {
                        Option.MibelixOption.MsgBox("Umsatz nicht gefunden", "Lastschrift-Widerspruch");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error in the sequence is shown with its full text and does not reach the
                // caller.
                MessageBox.Show(ex.ToString(), "Lastschrift Widerspruch");
            }
        }


        /// <summary>
        /// Assigns the first marked preview entry to the first marked transaction. Open orders are
        /// refused with a message. The row and preview are redrawn after every confirmed attempt.
        /// </summary>
        private void UmsZuordnen()
        {
            if (this.grdUmsVor.SelectedRows.Count > 0)
            {
                string s = "Möchten Sie den markierten Eintrag in der Umsatz-Vorschau dem markierten Umsatz zuordnen?";
                if (Option.MibelixOption.MsgBox(s, "Zuordnen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    int rowData = this.grdUmsVor.SelectedRows[0];
                    var UmsVor = (UmsVorData) this.grdUmsVor.GetRowDataAsObject(rowData);
                    switch (UmsVor.Typ)
                    {
                        case UmsVorData.etyp.Bestand:
                            UmsZuordBestand(UmsVor.ID);
                            break;
                        case UmsVorData.etyp.Auftrag:
                            Option.MibelixOption.MsgBox("Umsätze können offenen Aufträgen nicht zugeordnet werden.");
                            break;
                        case UmsVorData.etyp.Sent:
                        case UmsVorData.etyp.MT942:
                            UmsZuordOffen(UmsVor.ID);
                            break;
                    }
                    this.grdUms.RefreshRow();
                    zeigeUmsVorschau();
                }
            }
        }

        /// <summary>
        /// Copies the category of the open entry when it is above 0, and its name only if the
        /// transaction has none, then deletes the open entry. A missing transaction leaves the
        /// entry in place.
        /// </summary>
        private void UmsZuordOffen(int ID)
        {
            Db.RecordSet rsO = new Db.RecordSet("SELECT * FROM OffeneUmsätze WHERE ID = " + ID, User.Db);
            if (rsO.State() == Db.SqlState.Open)
            {
                // An opened but empty result ends without a message.
                if (rsO.EOF == false)
                {
                    Db.RecordSet rsU = new Db.RecordSet();
                    if (sucheUmsatzSel(rsU))
                    {
                        if (rsO.GetLong("Kategorie") > 0) rsU.SetLong("Kategorie", rsO.GetLong("Kategorie"));
                        if (rsU.GetValue("Name") == "") rsU.SetValue("Name", rsO.GetValue("Name"));
                        rsU.Update();
                        rsO.Delete(true);
                        zeigeDaten();
                    }
                    else Option.MibelixOption.MsgBox("Umsatz nicht gefunden");
                }
            }
            else Option.MibelixOption.MsgBox("Offenen Umsatz nicht gefunden");
        }

        /// <summary>
        /// Assigns a Bestand entry to the selected transaction. For Typ 1, 2, 8, 9, 16 and 17 only
        /// the category is copied, and 9 and 17 also offer to delete the manual order. Other types
        /// also reset Flags 1 to 0 and then end a one-time order or move it to its next date.
        /// </summary>
        private void UmsZuordBestand(int ID)
        {
            Db.RecordSet rsB = new Db.RecordSet();
            if (clsDb.sucheBestand(ID, rsB))
            {
                Db.RecordSet rsU = new Db.RecordSet();
                if (sucheUmsatzSel(rsU))
                {
                    int Typ = rsB.GetLong("Typ");

                    switch (Typ)
                    {
                        case 1:
                        case 2:
                        case 8:
                        case 9:
                        case 16:
                        case 17:
                            // Die Kategorie übernehmen
                            if (rsB.GetLong("Kategorie") > 0)
                            {
                                rsU.SetLong("Kategorie", rsB.GetLong("Kategorie"));
                                rsU.Update();
                                this.zeigeDaten();
                            }
                            if (Typ == 17 || Typ == 9)
                            {
                                if (Option.MibelixOption.MsgBox("Möchten Sie den manuellen Auftrag löschen?") == MessageBoxResult.Yes)
                                {
                                    rsB.Delete(true);
                                    this.zeigeDaten();
                                }
                            }
                            break;
                        default:
                            if (rsB.GetLong("Kategorie") > 0)
                            {
                                if (rsU.GetLong("Flags") == 1) rsU.SetLong("Flags", 0);
                                rsU.SetLong("Kategorie", rsB.GetLong("Kategorie"));
                                rsU.Update();
                            }
                            // Turnus 0 removes the record. Any other value moves it to its next
                            // date.
                            if (rsB.GetLong("Turnus") == 0) // wird der Umsatz nur 1 x ausgeführt, ist der Auftrag nun beendet
                            {
                                rsB.Delete(true);
                                this.zeigeDaten();
                            }
                            else
                            {
                                clsUms.PlanNextTermin(rsB);
                            }
                            break;
                    }
                   rsB.Close();
                }
                else Option.MibelixOption.MsgBox("Umsatz nicht gefunden");
            }
            else Option.MibelixOption.MsgBox("Bestand nicht gefunden");
        }

        /// <summary>
        /// Moves each marked Bestand entry with Typ 32..41 to its next date. Other types are
        /// skipped, and the list is reloaded once after the loop.
        /// </summary>
        private void UmsVorNext()
        {
            if (this.grdUmsVor.SelectedRows.Count > 0)
            {
                for (int o = 0; o < this.grdUmsVor.SelectedRows.Count; o++)
                {
                    int rowData = this.grdUmsVor.SelectedRows[o];
                    var UmsVor = (UmsVorData) this.grdUmsVor.GetRowDataAsObject(rowData);
                    switch (UmsVor.Typ)
                    {
                        case UmsVorData.etyp.Bestand:
                            Db.RecordSet rs = new Db.RecordSet();
                            if (clsDb.sucheBestand(UmsVor.ID, rs))
                            {
                                if (rs.GetLong("Typ") >= 32 && rs.GetLong("Typ") <= 41) clsUms.PlanNextTermin(rs);
                                rs.Close();
                            }
                            break;
                    }
                }
                zeigeDaten();
            }
        }

        /// <summary>
        /// Works only with exactly one marked entry. Bestand entries open the payment or planning
        /// editor by Typ, and Auftrag entries open the payment editor with the ID as the third
        /// argument.
        /// </summary>
        private void UmsVorEdit()
        {
            if (this.grdUmsVor.SelectedRows.Count == 1)
            {
                int rowData = this.grdUmsVor.SelectedRows[0];
                var UmsVor = (UmsVorData) this.grdUmsVor.GetRowDataAsObject(rowData);
                switch (UmsVor.Typ)
                {
                    case UmsVorData.etyp.Bestand:
                        Db.RecordSet rs = new Db.RecordSet();
                        // Both the lookup and the edit call use the entry's ID as the Bestand
                        // ID.
                        if (clsDb.sucheBestand(UmsVor.ID, rs))
                        {
                            if (rs.GetLong("Typ") < 32) clsPages.ZahlungEdit(User.AktivKontoId, UmsVor.ID, 0);
                            else clsPages.PlanungEdit(User.AktivKontoId, UmsVor.ID);
                            rs.Close();
                        }
                        break;
                    case UmsVorData.etyp.Auftrag:
                        clsPages.ZahlungEdit(User.AktivKontoId, 0, UmsVor.ID);
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the split editor for the first selected transaction and redraws the row when it
        /// reports a change.
        /// </summary>
        private void SplitEdit()
        {
            Db.RecordSet rs = new Db.RecordSet();
            if (sucheUmsatzSel(rs))
            {
                if (clsUms.UmsSplitEdit(rs)) this.grdUms.RefreshRow();
                rs.Close();
            }
        }

        private void DateiZuordnen()
        {
            Db.RecordSet rs = new Db.RecordSet();
            if (sucheUmsatzSel(rs))
            {
                // The result is not used, and the grid is not redrawn afterwards.
                if (clsUms.UmsDateiZuordnen(rs))
                {
                }
                rs.Close();
            }
        }

        private void SplitVorlage()
        {
            Db.RecordSet rs = new Db.RecordSet();
            if (sucheUmsatzSel(rs))
            {
                // A new split rule may affect several rows, so a success reloads the whole list.
                if (clsUms.UmsSplitRegel(rs)) zeigeDaten();
                rs.Close();
            }
        }

        private void SammelSplit()
        {
            Db.RecordSet rs = new Db.RecordSet();
            if (sucheUmsatzSel(rs))
            {
                // The booking date is converted from its HBCI text form and the amount from its
                // text.
                if (clsSammel.SammelUmsSplitten(rs.GetLong("KontoID"),
                        rs.GetValue("BuchungsID"),
                        MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum")),
                        MibelixProcs.BetragWert(rs.GetValue("Betrag"))))
                {
                    // Sets bit 2 of EditStatus without touching the other bits, for example 1
                    // becomes 3 and 2 stays 2.
                    rs.SetLong("EditStatus", rs.GetLong("EditStatus") | 2);
                    rs.Update();
                    zeigeDaten();
                }
                rs.Close();
            }
        }

        /// <summary>
        /// Opens the linked counter-booking (UmbID) read from the selected transaction, with no
        /// move callback and a position of 0 of 1 rows. Transactions without a link do nothing.
        /// </summary>
        private void ShowUmbuchung()
        {
            Db.RecordSet rs = new Db.RecordSet();
            if (sucheUmsatzSel(rs))
            {
                if (rs.GetLong("UmbID") != 0)
                {
                    clsForms.ShowUmsDetails(null, rs.GetLong("UmbID"), 0, 1);
                    rs.Close();
                }
            }
        }

        /// <summary>
        /// Löscht einen Eintrag in der Bestandstabelle.
        /// </summary>
        /// <param name="ID">ID eines Datensatzes der Bestandstabelle.</param>
        private void LoescheListe(int ID)
        {
            if (Option.MibelixOption.MsgBox("Möchten Sie diesen Eintrag aus der Liste löschen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Deletes by ID after confirmation and reloads both lists.
                User.Db.Execute("DELETE FROM Bestand WHERE ID = " + ID);
                zeigeDaten();
            }
        }

        private void UmsVorExport()
        {
            this.grdUmsVor.ExportCSV(false);
        }

        /// <summary>
        /// Works only for a single marked Bestand entry. Its recipient, name, amount, reference and
        /// category go into a new payment for the active account.
        /// </summary>
        private void UmsVorZahlung()
        {
            if (this.grdUmsVor.SelectedRows.Count == 1)
            {
                string sEmptKto, sEmptBLZ, sName, sBetrag, sVwz;
                int rowData = this.grdUmsVor.SelectedRows[0];
                var UmsVor = (UmsVorData) this.grdUmsVor.GetRowDataAsObject(rowData);
                if (UmsVor.Typ != UmsVorData.etyp.Bestand) return;
                Db.RecordSet rs = new Db.RecordSet();
                if (clsDb.sucheBestand(UmsVor.ID, rs))
                {
                    sEmptKto = rs.GetValue("EmpfKonto");
                    sEmptBLZ = rs.GetValue("EmpfBLZ");
                    sName = rs.GetValue("Name");
                    sBetrag = rs.GetValue("Betrag");
                    sVwz = rs.GetValue("Vwz");
                    clsPages.ZahlungAusDaten(User.AktivKontoId, sEmptKto, sEmptBLZ, sName, sBetrag, sVwz, rs.GetLong("Kategorie"), false);
                    rs.Close();
                }
            }
        }


        /// <summary>
        /// Skips empty text and exact duplicates, where the compare is case-sensitive. A new term
        /// goes to the top of the combo and to the end of the shared history.
        /// </summary>
        private void pAddSuchText()
        {
            bool doAddItem = true;
            if (this.cboSuche.Text != "")
            {
                for (int i = 0; i < this.cboSuche.Items.Count; i++)
                {
                    if ((string)this.cboSuche.Items[i] == this.cboSuche.Text)
                    {
                        doAddItem = false;
                        break;
                    }
                }
                if (doAddItem)
                {
                    this.cboSuche.Items.Insert(0, this.cboSuche.Text);
                    clsUms.LastSuche.Add(this.cboSuche.Text);
                }
            }
        }

        private void ChangeSaldo()
        {
            // Changes the offline balance and refreshes the page when UmsOfflineSaldo reports a
            // change.
            if (clsUms.UmsOfflineSaldo(User.AktivKontoId, false)) this.Aktualisiere();
        }

        /// <summary>
        /// Opens the rule editor for the given transaction with the grid's AutoRegel. The return
        /// value tells the caller whether categories need a redraw.
        /// </summary>
        private bool RegelAss(int ID)
        {
            Forms.frmRegelEdit frm = new Forms.frmRegelEdit(0, ID);
            frm.AutoRegel = this.grdUms.AutoRegel;
            frm.ShowDialog();
            return frm.RefreshUmsaetze;
        }

        /// <summary>
        /// Writes the period to the active account in memory and to its database record, and only
        /// when it changed. For example, selecting the current period writes nothing.
        /// </summary>
        private void SetZeitraum()
        { 
            if (User.AktivKonto.UmsZeitraum != mZeitraum)
            {
                User.AktivKonto.UmsZeitraum = mZeitraum;
                Db.RecordSet rs = new Db.RecordSet();
                if (clsDb.SucheKontoByID(User.AktivKontoId, rs))
                {
                    rs.SetLong("UmsZeitraum", mZeitraum);
                    rs.Update();
                    rs.Close();
                }
            }
        }

        /// <summary>
        /// Clears the text and the grid's search and recalculates the totals. FinishEditing runs
        /// first so that a pending edit is committed before the list changes.
        /// </summary>
        private void imgSucheClear_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.cboSuche.Text != "")
            {
                this.cboSuche.Text = "";
            }
            this.grdUms.FinishEditing();
            this.grdUms.Suche = "";
            this.ZeigeEinAusSaldo();
        }

        private void imgSuche_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Empty or unchanged text opens the filter dialog. For example, after searching
            // "Miete", a second click filters instead of searching again.
            if (this.cboSuche.Text == "" || this.cboSuche.Text == this.mLastSuchText)
            {
                this.Filter();
            }
            else
            {
                this.SucheText(this.cboSuche.Text, User.AktivKontoId);
            }
        }

        private void imgFilter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Filter();
        }

        private void grdUms_PopupClicked(string key, List<int> ID)
        {
            this.PopupClick(key, ID);
        }

        private void grdUmsVor_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            // The menu is built by the shared preview logic and set on the grid only if that logic
            // reports success.
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            if (this.zeigePopupVor(menu))
            {
                this.grdUmsVor.CtxMenu = menu.GetContextMenu;
            }
        }

        private void grdUmsVor_PopupClick(string key)
        {
            this.UmsVorPopupClick(key);
        }

        private void grdUms_GridClicked(int Row, int ID)
        {
            // Delete is enabled after any click, and details only for exactly one selected row.
            this.tbUnten.Button("delete").IsEnabled = true;
            if (this.grdUms.SelectedRows.Count == 1)
            {
                this.tbUnten.Button("details").IsEnabled = true;
            }
            else
            {
                this.tbUnten.Button("details").IsEnabled = false;
            }
        }

        private void CboSuche_KeyDown(object sender, KeyEventArgs e)
        {
            // Return runs the search, stops further handling of the key, and selects all text in
            // the ComboBox's editable part so that the next typing replaces it.
            if (e.Key == Key.Return)
            {
                this.SucheText(this.cboSuche.Text, User.AktivKontoId);
                e.Handled = true;
                TextBox tb = (TextBox)this.cboSuche.Template.FindName("PART_EditableTextBox", this.cboSuche);
                if (tb != null)
                {
                    tb.SelectionStart = 0;
                    tb.SelectionLength = tb.Text.Length;
                }
            }
        }

        private void Dock_Change(string Key, string Changed)
        {
            // Hiding the preview panel turns the UmsShowOffen option off, so CheckIfShowUmsVor
            // keeps it closed on later refreshes.
            if (Key == "umsvorschau" && Changed == "hide")
            {
                Option.MibelixOption.Flag.UmsShowOffen = false;
            }
        }

    }
}
