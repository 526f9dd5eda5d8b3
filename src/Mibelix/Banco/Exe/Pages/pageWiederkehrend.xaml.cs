/*
 * Shows the stored recurring payments (Zahlungen joined with their Empfänger) as credit transfers
 * or direct debits, lets the user edit one in a payment form, and lists the collective orders it
 * has already gone into. The type, status and group combo boxes set bGutschrift, mFilter, mMandat
 * and mError, and then call ZeigeDaten, which builds one SQL query and fills grdDaten row by row
 * through ZeigeZahlungZeile. Clicking a single row stores its grdMultiPayDaten in mData, which
 * FillZahlForm, ShowHistory, Change and UpdateRow all read. Selecting several rows shows a count
 * and sum instead. The toolbar and the context menus send their keys to methods that rewrite
 * Zahlungen.Flags, delete rows, start a collective order, import or change many payments, and each
 * of them reloads the list afterwards.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows;
using Mibelix.Banco.Option;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Sammellauf;
using Mibelix.Banco.Import;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.WpfControls;
using System.Windows.Media.TextFormatting;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaction logic for pageWiederkehrend.xaml
    /// </summary>
    public partial class pageWiederkehrend : MibelixPageBase
    {
        /// <summary>
        /// Caption of the group combo column in grdDaten. It is also the Zahlungen field that
        /// grdDaten_CBSelectionChanged writes the chosen group ID into.
        /// </summary>
        public const string COL_GRP = "Gruppe";

        /// <summary>
        /// Captions of the grdDaten columns. COL_NAM, COL_LST and COL_TRN are also read directly as
        /// recordset field names, so changing one of these strings also changes which database
        /// field is read or written.
        /// </summary>
        public const string COL_NAM = "Name";
        public const string COL_BLZ = "BIC";
        public const string COL_KTO = "IBAN";
        public const string COL_BET = "Betrag";
        public const string COL_LNR = "LfdNr";
        public const string COL_NXT = "Nächste";
        public const string COL_LST = "Letztmals";
        public const string COL_TRN = "Turnus";
        public const string COL_VWZ = "VWZ";
        public const string COL_MND = "Mandatsreferenz";

        /// <summary>
        /// Captions of the grdDetails history columns. Drucken sums COL_D_BET and COL_D_MWST when
        /// it prints the history.
        /// </summary>
        public const string COL_D_DAT = "Datum";
        /// <summary>
        /// These have the same text as COL_BLZ and COL_KTO. ShowHistory fills grdDetails through
        /// COL_BLZ and COL_KTO, which only reaches these columns while the strings stay equal.
        /// </summary>
        public const string COL_D_BLZ = "BIC";
        public const string COL_D_KTO = "IBAN";
        public const string COL_D_VWZ = "Verwendungszweck";
        public const string COL_D_BET = "Betrag (Brutto)";
        public const string COL_D_MWST = "Mwst";
        public const string COL_D_GL = "Gut-Last";
        public const string COL_D_AUS = "Ausführung";

        /// <summary>
        /// Texts of the search button. SUCHE_WEITER is shown after a hit, and the next click then
        /// resumes at mStartRowSuche.
        /// </summary>
        public const string SUCHE_SUCH = "Suchen";
        public const string SUCHE_WEITER = "weitersuchen";

        /// <summary>
        /// Columns checked when "allen Feldern" is chosen, which leaves mSuchColumn empty. A hit in
        /// any of them counts as a hit for the row.
        /// </summary>
        string[] sColumns = { COL_NAM, COL_BLZ, COL_KTO, COL_BET, COL_LNR, COL_VWZ, COL_MND };

        /// <summary>
        /// Set to true only at the end of the constructor. While InitializeComponent and Init set
        /// combo selections, the handlers run, but ZeigeDaten returns at once, so nothing is
        /// queried before the page is built.
        /// </summary>
        bool mbLoaded = false;
        /// <summary>
        /// True when the last load produced at least one row. grdDaten_GridClicked and
        /// grdDaten_GridLoaded do nothing while it is false.
        /// </summary>
        bool mbDaten = false;
        /// <summary>
        /// SQL fragment that cboZahlungen_SelectionChanged sets. ZeigeDaten appends it after the
        /// type and group conditions.
        /// </summary>
        string mFilter = "";
        /// <summary>
        /// Set for cboZahlungen index 5. ZeigeDaten then hands the load to
        /// ZeigeFehlerhafteZahlungen.
        /// </summary>
        bool mError = false;
        
        /// <summary>
        /// Set for cboZahlungen index 4. ZeigeDaten then keeps only the rows whose mandate
        /// reference is missing.
        /// </summary>
        bool mMandat = false;

        /// <summary>
        /// True for cboTyp index 0. It picks the Zahlungen.Typ value in the queries, the form type,
        /// and the collective order type in Sammellauf and MassenChange.
        /// </summary>
        bool bGutschrift = true; // Gutschrift / Lastschrift

        /// <summary>
        /// Grid row where the next search click starts. It is reset to 0 after a miss or when the
        /// search box loses focus.
        /// </summary>
        int mStartRowSuche;

        /// <summary>
        /// Column searched by cmdSuche_Click. An empty string means every column in sColumns.
        /// </summary>
        string mSuchColumn = "";
        /// <summary>
        /// Index of cboFeld. It is also stored in the user settings, so Init can restore it.
        /// </summary>
        int mMultiPaySuche = 0;

        /// <summary>
        /// True only after FillZahlForm has found the payment in the database. AskChange uses it to
        /// offer updating that payment instead of creating a new one.
        /// </summary>
        bool mEdit = false;
        /// <summary>
        /// Turnus as loaded by FillZahlForm. Change compares it with the form to decide whether
        /// NextTermin has to be rewritten.
        /// </summary>
        int mTurnus = 0;
        /// <summary>
        /// Execution date as loaded into the form. Change compares it with the current form value
        /// to decide whether NextTermin is recalculated.
        /// </summary>
        string mErstmals = "";

        /// <summary>
        /// Row object of the payment that was clicked or selected first. Its ID is the key for
        /// FillZahlForm, ShowHistory, Change and UpdateRow.
        /// </summary>
        grdMultiPayDaten mData = new grdMultiPayDaten();
        /// <summary>
        /// Tells which grid was used last. Drucken prints grdDetails when it is true and grdDaten
        /// otherwise.
        /// </summary>
        bool bHistorie = false;

        /// <summary>
        /// True while a Shift key is held in the search box. The key handlers at the end of the
        /// class keep it up to date.
        /// </summary>
        bool bShift = false;

        /// <summary>
        /// mbLoaded becomes true only after Init. Selection changes made during setup therefore
        /// trigger no query, and the first load happens in MibelixPage_Loaded.
        /// </summary>
        public pageWiederkehrend()
        {
            InitializeComponent();
            dock.Init(spDock, spHeader);
            dock.MenuClick += MenuClick;
            Init();
            mbLoaded = true;
        }

        /// <summary>
        /// Only the "ums"/"tabelle" combination has an effect here: it opens the column options of
        /// the main grid.
        /// </summary>
        private void MenuClick(string Key, string Changed)
        {
            if (Key == "ums")
            {
                if (Changed == "tabelle")
                {
                    grdDaten.ZeigeOptions();
                }
            }
        }

        /// <summary>
        /// First data load, once the page is shown and mbLoaded is already true.
        /// </summary>
        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            ZeigeDaten();
        }

        public override void Aktualisiere()
        {
            
        }

        /// <summary>
        /// Returns without printing when the user cancels the range dialog. Otherwise bHistorie
        /// decides which grid is printed.
        /// </summary>
        public override void Drucken()
        {
            DruckOptionen op = clsDruck.WähleDruckBereich(DruckModus.Wiederkehrend);

            if (!op.Result) return;

            if (bHistorie)
            {
                // The second header line is the current title of the details pane, such as
                // "Bereits geleistete Zahlungen für ..." as set by ShowHistory.
                string[] sHeader = new string[] { "Wiederkehrende Zahlungen", dock.ItemByKey("details").Title };
                string[] sLogo = clsDruck.GetHeader();
                string[] sFooter = clsDruck.GetFooter();
                string[] sSums = new string[] { COL_D_BET, COL_D_MWST };
                grdDetails.Druck(op, sLogo, sHeader, sFooter, sSums);
            }
            else
            {
                // The main list gets only the text of the selected cboTyp entry as its header.
                ComboBoxItem cboTypItem = cboTyp.SelectedItem as ComboBoxItem;
                string[] sHeader = new string[] { cboTypItem.Content.ToString() };
                string[] sLogo = clsDruck.GetHeader();
                string[] sFooter = clsDruck.GetFooter();
                grdDaten.Druck(op, sLogo, sHeader, sFooter);
            }
        }
        public override void KontoChanged()
        {
            
        }
        /// <summary>
        /// Stores whether the direct debit entry (index 1) is selected, so that Init can reopen the
        /// page with the same type. It always allows the page to close.
        /// </summary>
        public override bool PageClosing()
        {
            MibelixOption.Serializer.CurUser.Option.Flag.WiederkehrendLast = cboTyp.SelectedIndex == 1;
            return true;
        }
        public override void RefreshLayout()
        {
            
        }
       
        /// <summary>
        /// Each grid gets its mode first. FillSucheCbo runs before cboTyp.SelectedIndex is set,
        /// because cboTyp_SelectionChanged may add or remove the Mandatsreferenz entry in cboFeld.
        /// Because that entry only exists for direct debits, restoring index 7 into cboFeld only
        /// finds an item when the restored type is direct debit. mibelixZahl is initialised last,
        /// with the user's database, categories, accounts and images.
        /// </summary>
        private void Init()
        {
            grdDaten.Init(MibelixGridBase.eModus.MultiPay);
            grdDetails.Init(MibelixGridBase.eModus.MultiPay_Historie);
            grdSumme.Init(MibelixGridBase.eModus.MultiPay_Summe);

            FillToolBar();
            clsSammel.FillGruppenCombo(cboArt, true);
            FillSucheCbo();
            cboTyp.SelectedIndex = MibelixOption.Serializer.CurUser.Option.Flag.WiederkehrendLast ? 1 : 0;
            mMultiPaySuche = MibelixOption.Serializer.CurUser.Option.Setting.MultiPaySuche;
            cboFeld.SelectedIndex = mMultiPaySuche;

            mibelixZahl.Init(User.Db, User.Kategorien, User.Konten, Global.Images);
        }
        /// <summary>
        /// The keys "delete", "sammellauf" and "gruppen" are handled by tbUnten_Click. "zusatz" is
        /// a popup whose menu is built by ShowPopup with bGrid set to false.
        /// </summary>
        private void FillToolBar()
        {
            tbUnten.Add("_Löschen", "delete");
            tbUnten.Add("A_uftrag erstellen", "sammellauf", "senden");
            tbUnten.Add("_Gruppen", "gruppen", "kategorien");
            tbUnten.AddPopup("_Mehr...", "zusatz");
        }
        /// <summary>
        /// cboFeld_SelectionChanged maps these items by index, not by text: 0 means all fields, 1
        /// Name, 2 BIC, 3 IBAN, 4 Betrag, 5 LfdNr, 6 VWZ. Index 7 is the Mandatsreferenz item that
        /// cboTyp_SelectionChanged appends for direct debits, so a new item must keep this order.
        /// </summary>
        private void FillSucheCbo()
        {
            cboFeld.Items.Clear();
            cboFeld.Items.Add("allen Feldern");
            cboFeld.Items.Add(COL_NAM);
            cboFeld.Items.Add("BIC");
            cboFeld.Items.Add("IBAN");
            cboFeld.Items.Add(COL_BET);
            cboFeld.Items.Add(COL_LNR);
            cboFeld.Items.Add(COL_D_VWZ);
        }

        /// <summary>
        /// The item key "daten" targets the payment grid. Every other dock item targets the history
        /// grid.
        /// </summary>
        private void dock_MenuClick(string ItemKey, string MenuKey)
        {
            if (MenuKey == "tabanpassen")
            {
                if (ItemKey == "daten")
                    grdDaten.ZeigeOptions();
                else
                    grdDetails.ZeigeOptions();
            }
            else if (MenuKey == "tabsuche")
            {
                if (ItemKey == "daten")
                    grdDaten.Search();
                else
                    grdDetails.Search();
            }
            
        }
        /// <summary>
        /// "clear" resets the form. "save" goes through AskChange, which decides between updating
        /// and inserting.
        /// </summary>
        private void mibelixZahl_ButtonClick(string Key, int ID, string Reserve)
        {
            switch (Key)
            {
                case "clear":
                    Leeren();
                    break;
                case "save":
                    AskChange();
                    break;
            }
        }
        /// <summary>
        /// Resets the form, its title, edit mode, the history grid and the selection. Setting Row
        /// to -1 means a following save through AskChange inserts a new payment.
        /// </summary>
        private void Leeren()
        {
            mibelixZahl.Clear(true);
            ComboBoxItem cboTypItem = cboTyp.SelectedItem as ComboBoxItem;
            dock.ItemByKey("zahl").Title = cboTypItem.Content.ToString();
            mEdit = false;
            grdDetails.Clear();
            grdDaten.Row = -1;
        }
         
        /// <summary>
        /// Builds the list query by appending conditions to the join. For example, a direct debit
        /// view, group ID 3 and cboZahlungen index 2 give "... ON Z.EmpfID = E.ID and Z.Typ =
        /// &lt;Lastschrift&gt; and z.Gruppe = 3 and Z.Flags = &lt;Historie&gt; order by
        /// Z.NextTermin, Z.Nr". Rows are sorted by next due date, then by number.
        /// </summary>
        private void ZeigeDaten()
        {
            if (!mbLoaded) return;

            mbDaten = false;
            grdDaten.ShowCB(false);
            grdDetails.Clear();
            // The error view uses its own loader, which has no mandate filtering.
            if(mError)
            {
                ZeigeFehlerhafteZahlungen();
                return;
            }
            try
            {
                // The wait cursor is set back to the default both after a normal load and in the
                // catch block.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                grdDaten.Clear();
                bool bInsure = false;
                string[] sTemp = new string[0];

                int Row = 0;

                string Sql = "SELECT * FROM Empfänger E INNER JOIN Zahlungen Z ON Z.EmpfID = E.ID ";
                Sql += bGutschrift ? "and Z.Typ = " + (int)MibelixDbInfo.eDtType.Gutschrift : "and Z.Typ = " + (int)MibelixDbInfo.eDtType.Lastschrift;
                // Index 0 of cboArt applies no group filter. Any other item restricts the list to
                // its group ID.
                if (cboArt.SelectedIndex > 0)
                {
                    cboMultiPayGruppe cc = cboArt.SelectedItem as cboMultiPayGruppe;
                    Sql += " and z.Gruppe = " + cc.ID;
                }

                Sql += mFilter;
                Sql += " order by Z.NextTermin, Z.Nr";

                using (RecordSet rs = new RecordSet(Sql, User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        bInsure = false;
                        // MandatsRef is split at tabs, and only the first part counts as the
                        // reference. For example, an empty field or "\tX" gives an empty first
                        // part, so the row is marked as missing a mandate.
                        if (mMandat)
                        {
                            if (string.IsNullOrEmpty(rs.GetValue("MandatsRef")))
                                bInsure = true;
                            else
                            {
                                sTemp = rs.GetValue("MandatsRef").Split('\t');
                                bInsure = sTemp[0] == "";
                            }
                        }
                        // Without mMandat every row is shown; with it, only the rows marked as
                        // missing. Row only advances for rows that are shown, so the grid stays
                        // contiguous.
                        if(!mMandat || (mMandat & bInsure))
                        {
                            // The grid grows by one row before that row is filled.
                            grdDaten.Rows = Row + 1;
                            ZeigeZahlungZeile(rs, Row);
                            Row++;
                        }
                        
                        rs.MoveNext();
                    }
                    // Binds the grid once, after all rows are set.
                    grdDaten.SetItemSource();
                    // When rows were found, the delete action is enabled, and Leeren clears the
                    // form and the selection. With an empty result the delete action is disabled
                    // and the details title goes back to "Historie".
                    if (Row > 0)
                    {
                        mbDaten = true;
                        tbUnten.Button("delete").IsEnabled = true;
                        Leeren();
                    }
                    else
                    {
                        tbUnten.Button("delete").IsEnabled = false;
                        dock.ItemByKey("details").Title = "Historie";
                        mEdit = false;
                    } 
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "MultiPay: ZeigeDaten");
            }

           
        }
        /// <summary>
        /// Runs the same query as ZeigeDaten, without any mandate check, and shows every row. When
        /// rows are found it only clears the payment form, instead of calling Leeren, so the grid
        /// selection and the details title are left alone.
        /// </summary>
        private void ZeigeFehlerhafteZahlungen()
        {
            grdDaten.Clear();
            int Row = 0;

            Row = 0;
            string Sql = "SELECT * FROM Empfänger E INNER JOIN Zahlungen Z ON Z.EmpfID = E.ID ";
            Sql += bGutschrift ? "and Z.Typ = " + (int)MibelixDbInfo.eDtType.Gutschrift : "and Z.Typ = " + (int)MibelixDbInfo.eDtType.Lastschrift;

            if (cboArt.SelectedIndex > 0)
            {
                cboMultiPayGruppe cc = cboArt.SelectedItem as cboMultiPayGruppe;
                Sql += " and z.Gruppe = " + cc.ID;
            }

            Sql += mFilter;
            Sql += " order by Z.NextTermin, Z.Nr";

            using (RecordSet rs = new RecordSet(Sql, User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    grdDaten.Rows = Row + 1;
                    ZeigeZahlungZeile(rs, Row);
                    Row++;
                    rs.MoveNext();
                }
                grdDaten.SetItemSource();

                

                mbLoaded = true;
                if (Row > 0)
                {
                    mbDaten = true;
                    tbUnten.Button("delete").IsEnabled = true;
                    mibelixZahl.Clear(true);
                }
                else
                {
                    tbUnten.Button("delete").IsEnabled = false;
                    dock.ItemByKey("details").Title = "Historie";
                    mEdit = false;
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }
        /// <summary>
        /// Writes one recordset row into grid row Row. The names ending in "1" (Gruppe1, Betrag1,
        /// VWZ1, ID1) read the payment's values from the joined recordset, as opposed to the
        /// recipient's. This is why FillZahlForm can query Z.ID with the ID stored here.
        /// </summary>
        private void ZeigeZahlungZeile(RecordSet rs, int Row)
        {
            int idx = 0;
            string[] sTemp = new string[0];

            long lGruppe = rs.GetLong("Gruppe1");

            // Looks for the cboArt entry whose ID matches the payment's group and uses that
            // entry's Nr as the index into clsSammel.mcbItems. Without a match the index stays 0.
            foreach (cboMultiPayGruppe item in cboArt.Items)
            {
                if (item.ID == lGruppe)
                {
                    idx = item.Nr;
                    break;
                }
            }
            grdDaten.SetCBItems(Row, COL_GRP, clsSammel.mcbItems, idx);
            
            grdDaten.SetText(Row, COL_NAM, rs.GetValue(COL_NAM)); 
            grdDaten.SetText(Row, COL_BLZ, rs.GetValue("Bankleitzahl"));
            grdDaten.SetText(Row, COL_KTO, rs.GetValue("KontoNummer"));

            // Only the first tab-separated part of MandatsRef is shown. An empty field leaves the
            // cell unset.
            if(!string.IsNullOrEmpty(rs.GetValue("MandatsRef")))
            {
                sTemp =  rs.GetValue("MandatsRef").Split('\t');
                grdDaten.SetText(Row, COL_MND, sTemp[0]);
            }

            grdDaten.SetText(Row, COL_BET, rs.GetValue("Betrag1"));
            grdDaten.SetText(Row, COL_LNR, rs.GetValue("Nr"));
            grdDaten.SetText(Row, COL_NXT, rs.GetValue("NextTermin"));
            // Letztmals is only written when it is not empty.
            if (rs.GetValue(COL_LST) != "")
                grdDaten.SetText(Row, COL_LST, rs.GetValue(COL_LST));
            grdDaten.SetText(Row, COL_TRN, rs.GetValue(COL_TRN));
            grdDaten.SetText(Row, COL_VWZ, rs.GetValue("VWZ1"));

            // The row object keeps the payment ID, the recipient ID and the first execution date.
            // GridClicked, MassenChange and the move methods read it back later.
            grdMultiPayDaten g = new grdMultiPayDaten();
            g.ID = rs.GetLong("ID1");
            g.EmpfID = rs.GetLong("EmpfID");
            g.Erstmals = MibelixProcs.ConvHbci2Date(rs.GetValue("Erstmals"));
         
            // Delete, EndgueltigEntfernen and the move methods use the values they get from
            // grdDaten.SelectedRows directly as Zahlungen IDs.
            grdDaten.SetRowData(Row, g.ID);
            // GetRowNumber reads this number back in grdDaten_GridClicked, to find the row data
            // for the row that was clicked.
            grdDaten.SetRowNumber(Row, Row);
            grdDaten.SetRowDataAsObject(Row, g);
        }
        /// <summary>
        /// "zusatz" does nothing here, because its menu comes from tbUnten_Popup.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "delete":
                    Delete();
                    break;
                case "sammellauf":
                    Sammellauf();
                    break;
                case "gruppen":
                    Gruppen();
                    break;
                case "zusatz":
                    break;
            }
        }
        /// <summary>
        /// The toolbar menu is built without the grid-only entries "Auftrag erstellen" and "Gruppen
        /// verwalten".
        /// </summary>
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopup(key, clickEvent, false);
        }
        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopup(key, clickEvent);
        }
        /// <summary>
        /// Marks the history grid as active, so that "print_h", which leads to Drucken, prints
        /// grdDetails.
        /// </summary>
        private void grdDetails_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            bHistorie = true;
            MibelixContextMenu cx = new MibelixContextMenu(clickEvent);

            cx.AddMenu("Tabelle als csv exportieren", "csv_h");
            cx.AddSeparator();
            cx.AddMenu("Drucken", "print_h");
            
            grdDetails.CtxMenu = cx.GetContextMenu;
        }
        /// <summary>
        /// Resets bHistorie, so that "print" prints the payment list. The entries depend on
        /// cboZahlungen. Index 3 (deleted) offers permanent removal, restoring, and moving to the
        /// history. Every other index offers moving to the deleted payments, plus restoring at
        /// index 2 (history) or moving to the history at index 0 (current). Most entries are
        /// enabled only while the delete button is enabled, that is, while the list has rows.
        /// </summary>
        private void ShowPopup(string key, MibelixContextMenu.PopupClickEvent clickEvent, bool bGrid = true)
        {
            bHistorie = false;

            MibelixContextMenu cx = new MibelixContextMenu(clickEvent);
            bool bEnabled = tbUnten.Button("delete").IsEnabled;
            if(cboZahlungen.SelectedIndex == 3)
            {
                cx.AddMenu("Löschen", "delete", bEnabled);
                cx.AddMenu("Zahlung zu aktuelle Zahlungen verschieben", "Verschieben", bEnabled);
                cx.AddMenu("Zahlung zu Historie verschieben", "HistVerschieben", bEnabled);
            }
            else
            {
                cx.AddMenu("Zu gelöschte Zahlungen verschieben", "löschen", bEnabled);

                if (cboZahlungen.SelectedIndex == 2)
                    cx.AddMenu("Zahlung zu aktuellen Zahlungen verschieben", "Verschieben", bEnabled);

                else if (cboZahlungen.SelectedIndex == 0)
                    cx.AddMenu("Zahlung zu Historie verschieben", "HistVerschieben", bEnabled);
            }

            if (bGrid)
                cx.AddMenu("Auftrag erstellen", "Sammellauf");
            
            cx.AddSeparator();
            cx.AddMenu("Wiederkehrende Zahlungen importieren", "SammelImport");
            cx.AddSeparator();

            cx.AddMenu("Massenänderungen", "Massen", bEnabled);
            cx.AddSeparator();
            cx.AddMenu("Zahlungen bereinigen", "Bereinigen", bEnabled);
           
            
            if(bGrid)
            {
                cx.AddSeparator();
                cx.AddMenu("Gruppen verwalten", "Gruppen");
            }

            cx.AddSeparator();
            cx.AddMenu("Tabelle als csv exportieren", "csv");
            cx.AddSeparator();
            cx.AddMenu("Drucken", "print", bEnabled);
            if (bGrid)
                grdDaten.CtxMenu = cx.GetContextMenu;
            else
                tbUnten.SetContextMenu(cx.GetContextMenu);
        }

        private void AddMandatsrefItems(MibelixContextMenu cxm, System.Windows.Controls.MenuItem mi, bool bAllowed)
        {
            cxm.AddMenu(COL_LNR, "MR_LfdNr");  
            cxm.AddMenu("BLZ", "MR_BLZ");
            cxm.AddMenu(COL_NAM, "MR_Name");
            
        }

        /// <summary>
        /// "delete" removes the rows permanently, through EndgueltigEntfernen. "löschen" only sets
        /// Flags to Gelöscht, through Delete, which is also what the toolbar's "delete" key does.
        /// "print" and "print_h" both call Drucken, and bHistorie, set while the menu was built,
        /// picks the grid.
        /// </summary>
        private void PopupClick(string key)
        {
            switch (key)
            {
                case "delete":
                    EndgueltigEntfernen();
                    break;
                case "löschen":
                    Delete();
                    break;
                case "Verschieben":
                    ZahlungVerschieben();
                    break;
                case "HistVerschieben":
                    ZahlungZuHistorieVerschieben();
                    break;
                case "Sammellauf":
                    Sammellauf();
                    break;
                case "SammelImport":
                    Import();
                    break;
                case "Massen":
                    MassenChange();
                    break;
                case "Gruppen":
                    Gruppen();
                    break;
                case "Bereinigen":
                    BereinigeZahlungen();
                    break;
                case "csv":
                    grdDaten.ExportCSV(false);
                    break;
                case "print":
                    Drucken();
                    break;
                case "csv_h":
                    grdDetails.ExportCSV(false);
                    break;
                case "print_h":
                    Drucken();
                    break;
            }
        }
        private void grdDaten_PopupClick(string key)
        {
            PopupClick(key);
        }
        
        /// <summary>
        /// Index 0 means credit transfer. The Mandatsreferenz search item is appended for direct
        /// debits and removed for credit transfers, because only direct debits carry a mandate. The
        /// form type follows, and the list is reloaded only after construction.
        /// </summary>
        private void cboTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bGutschrift = cboTyp.SelectedIndex == 0;

            ComboBoxItem cboTypItem = cboTyp.SelectedItem as ComboBoxItem;

            dock.ItemByKey("zahl").Title = cboTypItem.Content.ToString();
            if (bGutschrift)
                cboFeld.Items.Remove(COL_MND);
            else
                cboFeld.Items.Add(COL_MND);

            mibelixZahl.Typ = bGutschrift ? MibelixZahlform.MibelixZahlTyp.Gutschrift : MibelixZahlform.MibelixZahlTyp.Lastschrift;

            if(mbLoaded)
            {
                ZeigeDaten();
            }
        }
        /// <summary>
        /// Both mode flags are cleared first, so only the chosen mode is active. Index 0 shows
        /// current payments (neither deleted nor history), 1 all, 2 history, 3 deleted, 4 current
        /// payments without a mandate reference, and 5 current payments through
        /// ZeigeFehlerhafteZahlungen.
        /// </summary>
        private void cboZahlungen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mMandat = false;
            mError = false;
            switch (cboZahlungen.SelectedIndex)
            {
                case 0:
                    mFilter = " and Z.Flags <> " + (int)MibelixDbInfo.MultiPayFlags.Gelöscht + " and Z.Flags <> " + (int)MibelixDbInfo.MultiPayFlags.Historie;
                    break;
                case 1:
                    mFilter = "";
                    break;
                case 2:
                    mFilter = " and Z.Flags = " + (int)MibelixDbInfo.MultiPayFlags.Historie;
                    break;
                case 3:
                    mFilter = " and Z.Flags = " + (int)MibelixDbInfo.MultiPayFlags.Gelöscht;
                    break;
                case 4:
                    mFilter = " and Z.Flags <> " + (int)MibelixDbInfo.MultiPayFlags.Gelöscht + " and Z.Flags <> " + (int)MibelixDbInfo.MultiPayFlags.Historie;
                    mMandat = true;
                    break;
                case 5:
                    mFilter = " and Z.Flags <> " + (int)MibelixDbInfo.MultiPayFlags.Gelöscht + " and Z.Flags <> " + (int)MibelixDbInfo.MultiPayFlags.Historie;
                    mError = true;
                    break;
            }
            ZeigeDaten();
        }
        /// <summary>
        /// A group change reloads the list with the new group condition.
        /// </summary>
        private void cboArt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ZeigeDaten();
           
        }

        /// <summary>
        /// Runs only when the last load found rows. It passes the IBAN, BIC, mandate, amount and
        /// VWZ captions and the type flag to clsSammel.PruefeEinzelAuftraege.
        /// </summary>
        private void grdDaten_GridLoaded()
        {
            if(mbDaten) clsSammel.PruefeEinzelAuftraege(grdDaten, COL_KTO, COL_BLZ, COL_MND, COL_BET, COL_VWZ, bGutschrift, false, false, false);
        }

        /// <summary>
        /// cmdSuche_Click also calls this, with ID 0. With several rows selected the form is
        /// disabled, edit mode is cleared and the sum panel is shown. With one row the row number
        /// leads to mData, the title gets the LfdNr, and the form and the history are loaded from
        /// the database.
        /// </summary>
        private void grdDaten_GridClicked(int Row, int ID)
        {
            if (!mbDaten) return;

            bHistorie = false;

            if (grdDaten.SelectedRows.Count > 1)
            {
                mibelixZahl.Clear(false);
                mibelixZahl.IsEnabled = false;
                ShowSums();
                mEdit = false;
            }
            else
            {
                grdSumme.Visibility = Visibility.Collapsed;
                grdDetails.Visibility = Visibility.Visible;

                ComboBoxItem cboTypItem = cboTyp.SelectedItem as ComboBoxItem;
                dock.ItemByKey("zahl").Title = cboTypItem.Content.ToString() + "  LfdNr: " + grdDaten.GetText(grdDaten.GetRowNumber(Row), COL_LNR);
                mData = grdDaten.GetRowDataAsObject(grdDaten.GetRowNumber(Row)) as grdMultiPayDaten;

                FillZahlForm(Row);
                ShowHistory(Row);
            }
           
        }

        /// <summary>
        /// The count is the number of selected rows, and the sum adds only the amount cells that
        /// parse as a double. For example, three selected rows with 10, 5 and one unparseable
        /// amount show count 3 and sum 15.
        /// </summary>
        private void ShowSums()
        {
            grdSumme.Visibility = Visibility.Visible;
            grdDetails.Visibility = Visibility.Collapsed;

            
            double dSum = 0;
            double dEL = 0;
            int rows = grdDaten.SelectedRows.Count;
            int col = grdDaten.GetColumnFromItems(COL_BET);

            System.Collections.IList rowList = grdDaten.Grid.SelectedItems;

            foreach (System.Data.DataRowView dataRowView in rowList)
            {
                if (double.TryParse(dataRowView.Row.ItemArray[col].ToString(), out dEL))
                    dSum += dEL;
            }
            grdSumme.Rows = 1;
            grdSumme.SetText(0, 0, rows.ToString());
            grdSumme.SetText(0, 1, dSum.ToString());
            grdSumme.SetItemSource();
        }

        /// <summary>
        /// Loads the payment again from the database by mData.ID instead of using the grid texts,
        /// and records mTurnus and mErstmals for Change. mEdit becomes true only when the record is
        /// found. Any exception is ignored, which leaves the form as far as it got.
        /// </summary>
        private void FillZahlForm(int Row)
        {
            try
            {
                mibelixZahl.IsEnabled = true;
                mibelixZahl.Clear(false);
                string Erstmals = "";
                using (RecordSet rs = new RecordSet("SELECT * FROM Empfänger E INNER JOIN Zahlungen Z ON Z.EmpfID = E.ID and Z.ID = " + mData.ID, User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        mibelixZahl.EmpfID = mData.EmpfID;
                        mibelixZahl.EmpfName = rs.GetValue(COL_NAM);
                        mibelixZahl.EmpfBLZ = rs.GetValue("Bankleitzahl");
                        mibelixZahl.EmpfKontoNr = rs.GetValue("KontoNummer");
                        mibelixZahl.Betrag = rs.GetValue("Betrag1");
                        mibelixZahl.Währung = rs.GetValue("Währung");
                        mibelixZahl.Vwz = rs.GetValue("Vwz1");
                        mibelixZahl.Kategorie = rs.GetLong("Kategorie");
                        mibelixZahl.EndToEndId = rs.GetValue("EndToEndId");
                        mibelixZahl.MandatsRef = rs.GetValue("MandatsRef");
                        mibelixZahl.TextSchl = rs.GetValue("TextSchl");
                        mibelixZahl.Turnus = rs.GetLong(COL_TRN);
                        mTurnus = mibelixZahl.Turnus;
                        Erstmals = rs.GetValue("Erstmals");
                        // An 8-character Erstmals is passed through unchanged. Any other form goes
                        // through ConvDateString2Hbci. This covers both the raw form value that
                        // Save stores and the converted value that Change stores.
                        if (Erstmals.Length == 8)
                            mibelixZahl.AusfDatum = rs.GetValue("Erstmals");
                        else
                            mibelixZahl.AusfDatum = MibelixProcs.ConvDateString2Hbci(rs.GetValue("Erstmals"));
                        mErstmals = mibelixZahl.AusfDatum;
                        mibelixZahl.EndDatum = rs.GetValue(COL_LST);
                        mEdit = true;
                    }
                    else
                    {
                        // Fallback when the payment row is gone: amount, purpose and dates come
                        // from the grid row. mEdit stays false, so saving creates a new payment.
                        MessageBox.Show("ACHTUNG: Die Zahlungsdaten konnnten nicht gefunden werden\r\nDas Zahlungsformular wird mit den Daten aus der Tabelle ergänzt. Bitte überprüfen Sie diese", "Zahlung laden");
                        mibelixZahl.EmpfID = 0;
                        mibelixZahl.Betrag = grdDaten.GetText(Row, COL_BET);
                        mibelixZahl.Vwz = grdDaten.GetText(Row, COL_VWZ);
                        rs.GetValue("Vwz1");
                        mibelixZahl.Kategorie = rs.GetLong("Kategorie");
                        mibelixZahl.EndToEndId = rs.GetValue("EndToEndId");
                        mibelixZahl.MandatsRef = rs.GetValue("MandatsRef");
                        mibelixZahl.TextSchl = rs.GetValue("TextSchl");
                        mibelixZahl.AusfDatum = MibelixProcs.ConvHbci2DateString(grdDaten.GetText(Row, COL_NXT));
                        mibelixZahl.EndDatum = grdDaten.GetText(Row, COL_LST);
                    }
                }
            }
            catch { }
           
        }
        /// <summary>
        /// Lists the collective order entries that contain this payment, where the order status is
        /// 1 or Gelöscht. The VAT is worked out of the gross amount. For example, a rate of 19
        /// gives dMwst 1.19, so 119 gross shows 119 - 100 = 19 VAT.
        /// </summary>
        private void ShowHistory(int GridRow)
        {
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                string SQL = "SELECT * FROM SammelAufträge S INNER JOIN SammelEinzel E ON E.SammelID = S.ID and E.ZahlID = " + mData.ID + " and (S.Status = 1 or S.Status = " + (int)MibelixDbInfo.SammelAuftragstatus.Gelöscht + ")";
                int Row = 0;
                double dBetrag = 0;
                string EL = "";
                string Name = "";
                grdDetails.Clear();
                using (RecordSet rs = new RecordSet(SQL, User.Db))
                {
                    double dMwst = MibelixProcs.BetragWert(MibelixOption.Serializer.AllUsers.Setting.MwSt) / 100 + 1;
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        grdDetails.Rows = Row + 1;
                        Name = rs.GetValue("Name1");
                        grdDetails.SetText(Row, COL_D_DAT, rs.GetValue(COL_D_DAT));
                        grdDetails.SetText(Row, COL_KTO, rs.GetValue("Konto_Empf"));
                        grdDetails.SetText(Row, COL_BLZ, rs.GetValue("BLZ_Empf"));
                        grdDetails.SetText(Row, COL_D_VWZ, rs.GetValue(COL_VWZ));
                        dBetrag = MibelixProcs.BetragWert(rs.GetValue("Betrag1"));
                        grdDetails.SetText(Row, COL_D_BET, rs.GetValue("Betrag1"));
                        grdDetails.SetText(Row, COL_D_MWST, (dBetrag - (dBetrag / dMwst)).ToString());
                        EL = rs.GetValue("Kennung");
                        // The identifiers HKSUB, HKCCS and HKCSE are shown as Gutschrift, and any
                        // other identifier as Lastschrift.
                        if (EL == "HKSUB" || EL == "HKCCS" || EL == "HKCSE")
                            grdDetails.SetText(Row, COL_D_GL, "Gutschrift");
                        else
                            grdDetails.SetText(Row, COL_D_GL, "Lastschrift");
                        // Orders with status Gelöscht are labelled DTAUS, all others Online.
                        if (rs.GetLong("Status") == (int)MibelixDbInfo.SammelAuftragstatus.Gelöscht)
                            grdDetails.SetText(Row, COL_D_AUS, "DTAUS");
                        else
                            grdDetails.SetText(Row, COL_D_AUS, "Online");
                        grdDetails.SetRowData(Row, rs.GetLong("ID1"));
                        Row++;
                        rs.MoveNext();
                    }
                    grdDetails.SetItemSource();
                    // With no entries the title uses the name from the payment grid. Otherwise it
                    // uses Name1 from the last row read.
                    if (Row == 0)
                    {
                        dock.ItemByKey("details").Title = "Es wurde keine geleistete Zahlungen für " + grdDaten.GetText(GridRow, COL_NAM) + " gefunden.";
                    }
                    else
                    {
                        dock.ItemByKey("details").Title = "Bereits geleistete Zahlungen für " + Name;
                    }
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "MultiPay: ShowHistory");
            }
           
        }

        /// <summary>
        /// Saves the newly chosen group ID to the payment's Gruppe field. It then sets the combo
        /// items again, with the index of the cboArt entry whose ID matches, and index 0 when none
        /// does.
        /// </summary>
        private void grdDaten_CBSelectionChanged(int row, int col, int ID)
        {
            int ZahlID = grdDaten.GetRowData(row);
            grdMultiPayDaten g = grdDaten.GetRowDataAsObject(ZahlID) as grdMultiPayDaten;

            using (RecordSet rs = new RecordSet("select * from Zahlungen where ID = " + ZahlID, User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    rs.SetLong(COL_GRP, ID);
                    rs.Update();
                    int idx = 0;
                    foreach (cboMultiPayGruppe item in cboArt.Items)
                    {
                        if (item.ID == ID)
                        {
                            idx = item.Nr;
                            break;
                        }
                    }
                    grdDaten.SetCBItems(row, COL_GRP, clsSammel.mcbItems, idx);
                }
            }
        }

        /// <summary>
        /// Stores the index in the user settings at once. An index outside 0 to 7 leaves
        /// mSuchColumn as it was.
        /// </summary>
        private void cboFeld_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mMultiPaySuche = cboFeld.SelectedIndex;
            MibelixOption.Serializer.CurUser.Option.Setting.MultiPaySuche = mMultiPaySuche;
            switch (mMultiPaySuche)
            {
                case 0:
                    mSuchColumn = "";
                    break;
                case 1:
                    mSuchColumn = COL_NAM;
                    break;
                case 2:
                    mSuchColumn = COL_BLZ;
                    break;
                case 3:
                    mSuchColumn = COL_KTO;
                    break;
                case 4:
                    mSuchColumn = COL_BET;
                    break;
                case 5:
                    mSuchColumn = COL_LNR;
                    break;
                case 6:
                    mSuchColumn = COL_VWZ;
                    break;
                case 7:
                    mSuchColumn = COL_MND;
                    break;
            }
        }
        /// <summary>
        /// A search runs from mStartRowSuche to the end of the grid, comparing upper-case text with
        /// IndexOf. For example, with 10 rows and a hit at row 4, the button shows "weitersuchen"
        /// and the next search starts at 5. If nothing more is found the start goes back to 0, so
        /// the next click starts again from the top.
        /// </summary>
        private void cmdSuche_Click(object sender, RoutedEventArgs e)
        {
             string Search = txtSuchText.Text.Trim().ToUpper();

            // Führt zu Absturz da GetText mit In QUOTE vergleicht
            Search = Search.Replace("'", "");

            bool bFound = false;
            int row = 0;

            if (Search == "")
            {
                MessageBox.Show("Bitte geben Sie einen Suchtext ein.", SUCHE_SUCH);
            }
            else
            {
                row = mStartRowSuche;
                for (; row < grdDaten.Rows; row++)
                {
                    if (mSuchColumn == "")
                    {
                        for (int col = 0; col < sColumns.Length; col++)
                        {
                            if (grdDaten.GetText(row, sColumns[col]).ToUpper().IndexOf(Search) > -1)
                            {
                                bFound = true;
                                break;
                            }
                        }
                        if (bFound)
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (grdDaten.GetText(row, mSuchColumn).ToUpper().IndexOf(Search) > -1)
                        {
                            bFound = true;
                            break;
                        }
                    }
                }
                // Ein zweites mal um beim Abbruch der Suche das nichtgefunden TXT vom
                // Suchbutton wieder auf "suche" zu setzen                   
                if (bFound)
                {
                    // A hit selects the row and loads it as if it had been clicked.
                    cmdSuche.Content = SUCHE_WEITER;
                    mStartRowSuche = row + 1;
                    grdDaten.Row = row;
                    grdDaten_GridClicked(row, 0);
                }
                else
                {
                    cmdSuche.Content = SUCHE_SUCH;
                    mStartRowSuche = 0;
                    MessageBox.Show("'" + Search + "' kann nicht gefunden werden.", SUCHE_SUCH);
                }
            }
        }
        /// <summary>
        /// Leaving the search box ends a "weitersuchen" series, so the next search starts at the
        /// first row again.
        /// </summary>
        private void txtSuchText_LostFocus(object sender, RoutedEventArgs e)
        {
            cmdSuche.Content = SUCHE_SUCH;
            mStartRowSuche = 0;
        }
        
        /// <summary>
        /// Reloads the list only when the import form reports Result 1.
        /// </summary>
        private void Import()
        {
            Import.frmImport i = new Import.frmImport(User.Db, "multipay");
            if (i.Result == 1)
                ZeigeDaten();
        }
        /// <summary>
        /// Moves the selected payments to the deleted list by setting Flags to Gelöscht, after
        /// asking the user. With no selection it returns without asking. Leeren also runs after the
        /// reload, because ZeigeDaten only calls Leeren when it found rows.
        /// </summary>
        private void Delete()
        {
            string MBTitel = "Zahlung löschen";
            try
            {
                int SelectedRows = grdDaten.SelectedRows.Count;
                string MBText = "";

                switch (SelectedRows)
                {
                    case 0:
                        return;
                    case 1:
                        MBText = "Möchten Sie die markierte Zahlung wirklich zu den gelöschte Zahlungen verschieben?";
                        break;
                    default:
                        MBText = "Möchten Sie diese " + SelectedRows + " Zahlungen wirklich zu den gelöschte Zahlungen verschieben?";
                        MBTitel = "Zahlungen löschen";
                        break;
                }

                if (MessageBox.Show(MBText, MBTitel, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    foreach (int Row in grdDaten.SelectedRows)
                    {
                        User.Db.Execute("Update Zahlungen set Flags = " + (int)MibelixDbInfo.MultiPayFlags.Gelöscht + " where ID = " + Row);
                    }
                    ZeigeDaten();
                    Leeren();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, MBTitel);
            }
        }
        /// <summary>
        /// Removes the selected Zahlungen rows permanently. Only the context menu of the deleted
        /// view reaches this, through the key "delete".
        /// </summary>
        private void EndgueltigEntfernen()
        {
            string MBTitel = "Zahlung endgültig löschen";
            try
            {
                int SelectedRows = grdDaten.SelectedRows.Count;
                string MBText = "";

                switch (SelectedRows)
                {
                    case 0:
                        return;
                    case 1:
                        MBText = "Möchten Sie die markierte Zahlung wirklich endgültig entfernen?";
                        break;
                    default:
                        MBText = "Möchten Sie diese " + SelectedRows + " Zahlungen wirklich endgültig entfernen?";
                        MBTitel = "Zahlungen endgültig löschen";
                        break;
                }

                if (MessageBox.Show(MBText, MBTitel, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    foreach (int Row in grdDaten.SelectedRows)
                    {
                        User.Db.Execute("Delete from Zahlungen where ID = " + Row);
                    }
                    ZeigeDaten();
                    Leeren();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, MBTitel);
            }
        }
        /// <summary>
        /// Sets Flags back to 0 for each selected ID, after asking the user. Like the other move
        /// methods it reloads the list and resets the form afterwards.
        /// </summary>
        private void ZahlungVerschieben()
        {
            string MBTitel = "Zahlung verschieben";
            try
            {
                int SelectedRows = grdDaten.SelectedRows.Count;
                string MBText = "";

                switch (SelectedRows)
                {
                    case 0:
                        return;
                    case 1:
                        MBText = "Möchten Sie die markierte Zahlung wirklich zu den aktuellen Zahlungen verschieben?";
                        break;
                    default:
                        MBText = "Möchten Sie diese " + SelectedRows + " Zahlungen wirklich zu den aktuellen Zahlungen verschieben?";
                        MBTitel = "Zahlungen verschieben";
                        break;
                }

                if (MessageBox.Show(MBText, MBTitel, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    foreach (int Row in grdDaten.SelectedRows)
                    {
                        User.Db.Execute("Update Zahlungen set Flags = 0 where ID = " + Row);
                    }
                    ZeigeDaten();
                    Leeren();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, MBTitel);
            }
        }
        /// <summary>
        /// Sets Flags to Historie for each selected ID, after asking the user.
        /// </summary>
        private void ZahlungZuHistorieVerschieben()
        {
            string MBTitel = "Zahlung zu Historie Verschieben";
            try
            {
                int SelectedRows = grdDaten.SelectedRows.Count;
                string MBText = "";

                switch (SelectedRows)
                {
                    case 0:
                        return;
                    case 1:
                        MBText = "Möchten Sie die markierte Zahlung wirklich zu der Historie verschieben?";
                        break;
                    default:
                        MBText = "Möchten Sie diese " + SelectedRows + " Zahlungen wirklich zu der Historie verschieben?";
                        MBTitel = "Zahlungen zu Historie Verschieben";
                        break;
                }

                if (MessageBox.Show(MBText, MBTitel, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    foreach (int Row in grdDaten.SelectedRows)
                    {
                        User.Db.Execute("Update Zahlungen set Flags = " + (int)MibelixDbInfo.MultiPayFlags.Historie + " where ID = " + Row);
                    }
                    ZeigeDaten();
                    Leeren();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, MBTitel);
            }
        }
        /// <summary>
        /// Starts a collective order run for the current type. A "Mandat" result switches the view
        /// to current payments, and that selection change reloads the list. A SaveXML result writes
        /// the XML file and reloads. Otherwise the order can be added to the order list, whose
        /// counter is then refreshed, and opened in the collective order page.
        /// </summary>
        private void Sammellauf()
        {
            int Type = bGutschrift ? (int)MibelixDbInfo.Sammeltyp.Gutschrift : (int)MibelixDbInfo.Sammeltyp.Lastschrift;
            frmSammellauf Sammellauf = new frmSammellauf(User.Db, Type, 2, 0, "", 0);
            Sammellauf.ShowDialog();
            if (Sammellauf.Result == "OK")
            {
                if (Sammellauf.Mandat)
                    cboZahlungen.SelectedIndex = 0;
                else if (Sammellauf.SaveXML)
                {
                    clsSammel.WriteXML(Sammellauf.SammelID, bGutschrift, Sammellauf.XMLName);
                    ZeigeDaten();
                }
                else
                {
                    if (Sammellauf.ToAuftrag)
                    {
                        using (RecordSet rs = new RecordSet("SELECT * FROM SammelAufträge WHERE Id = " + Sammellauf.SammelID, User.Db))
                        {
                            clsSammel.AuftragEinfügen(rs, 5);
                            clsAnzeige.ZeigeAnzahlAufträge();
                        }
                    }

                    if (Sammellauf.SammelVerwaltung)
                        pageSammelauftraege.SammelEdit(Sammellauf.KontoID, Sammellauf.SammelID, cboTyp.SelectedIndex);
                }
            }
        }
        /// <summary>
        /// Opens the group management dialog modally.
        /// </summary>
        private void Gruppen()
        {
            frmGruppen f = new frmGruppen();
            f.ShowDialog();
        }
        /// <summary>
        /// mData comes from the first selected row. S1 and S2 hold the payment IDs and recipient
        /// IDs of the selected rows, and A1 and A2 hold the same for every grid row. A recipient
        /// with several payments therefore appears several times in S2 and A2. The list is reloaded
        /// only when the dialog returns true.
        /// </summary>
        private void MassenChange()
        {
            try
            {
                if (grdDaten.SelectedRows.Count < 1) return;
                int Type = bGutschrift ? (int)MibelixDbInfo.Sammeltyp.Gutschrift : (int)MibelixDbInfo.Sammeltyp.Lastschrift;

                mData = grdDaten.GetRowDataAsObject(grdDaten.SelectedRowNumbers[0]) as grdMultiPayDaten;
                List<int> S1 = new List<int>();// Selektierte Zahlungen
                List<int> A1 = new List<int>(); // Gesamte Zahlungen
                List<int> S2 = new List<int>();// Selektierte Empfänger
                List<int> A2 = new List<int>(); // Gesamte Empfänger

                foreach (int Row in grdDaten.SelectedRowNumbers)
                {
                    grdMultiPayDaten g = grdDaten.GetRowDataAsObject(Row) as grdMultiPayDaten;
                    S1.Add(g.ID);
                    S2.Add(g.EmpfID);
                }

                for (int Row = 0; Row < grdDaten.Rows; Row++)
                {
                    grdMultiPayDaten g = grdDaten.GetRowDataAsObject(Row) as grdMultiPayDaten;
                    A1.Add(g.ID);
                    A2.Add(g.EmpfID);
                }

                frmSammelMassen f = new frmSammelMassen(Type, mData.ID, mData.Erstmals, S1, A1, S2, A2);
                f.ShowDialog();

                if(f.DialogResult.Value)
                {
                    ZeigeDaten();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Wiederkehrende Zahlungen: Massenänderungen");
            }
        }
        /// <summary>
        /// Works on every Zahlungen row that is neither history nor deleted, across both types and
        /// all groups, not only the rows shown. One-off dated payments move to the history once
        /// NextTermin is past. Other payments move once Letztmals is past, except when it converts
        /// to DateTime.MinValue. Aktuell includes the current time of day, so a converted date
        /// without a time that falls on today already counts as past.
        /// </summary>
        private void BereinigeZahlungen()
        {
            try
            {
                DateTime Termin = DateTime.Now;
                DateTime Aktuell = DateTime.Now;
                int Entfernt = 0;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                using (RecordSet rs = new RecordSet("Select * from Zahlungen where Flags <> " + (int)MibelixDbInfo.MultiPayFlags.Historie + " and Flags <> " + (int)MibelixDbInfo.MultiPayFlags.Gelöscht, User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        if (rs.GetLong(COL_TRN) == (int)MibelixDbInfo.TurnusTyp.EinmaligZeitlichBestimmt)
                        {
                            Termin = MibelixProcs.ConvHbci2Date(rs.GetValue("NextTermin"));
                            if (Termin < Aktuell)
                            {
                                rs.SetLong("Flags", (int)MibelixDbInfo.MultiPayFlags.Historie);
                                rs.Update();
                                Entfernt++;
                            }
                        }
                        else
                        {
                            Termin = MibelixProcs.ConvHbci2Date(rs.GetValue(COL_LST));
                            if (Termin < Aktuell && Termin != DateTime.MinValue)
                            {
                                rs.SetLong("Flags", (int)MibelixDbInfo.MultiPayFlags.Historie);
                                rs.Update();
                                Entfernt++;
                            }
                        }
                        rs.MoveNext();
                    }
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    if (Entfernt > 0)
                    {
                        // The list is reloaded only when at least one row was moved.
                        MessageBox.Show("Es wurde " + Entfernt + " Einträge zu die Historie verschoben.", "Zahlungen bereinigen");
                        ZeigeDaten();
                    }
                    else
                        MessageBox.Show("Es wurde keine 'alte' Einträge gefunden.", "Zahlungen bereinigen");
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Zahlungen bereinigen");
            }
        }

        /// <summary>
        /// "Yes" updates the loaded payment and "No" stores the form as a new payment. Outside edit
        /// mode a new payment is always created. After either path mEdit is false.
        /// </summary>
        private void AskChange()
        {
            if (mEdit)
            {
                if (MessageBox.Show("Möchten Sie diese Zahlung ändern?\r\nFalls Sie 'Nein' wählen wird eine neue Zahlung angelegt", "Zahlung speichern", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    Change();
                else
                    Save();
            }
            else
                Save();

            mEdit = false;
        }
        /// <summary>
        /// The new ID is the highest ID plus one, and it is also used as Nr. NextTermin is worked
        /// out from the execution date: the date is converted to a DateTime, GetNextTermin applies
        /// the turnus relative to now, and the result is stored again as an HBCI string.
        /// </summary>
        private void Save()
        {
            try
            {
                int EmpfID = mibelixZahl.EmpfID;
                int ID = clsDb.FindLastID("Zahlungen") + 1;
                using (RecordSet rs = new RecordSet("Select * from Zahlungen", User.Db))
                {
                    rs.AddNew();
                    rs.SetLong("ID", ID);
                    rs.SetLong("Nr", ID);
                    rs.SetLong("EmpfID", EmpfID);
                    rs.SetLong("KontoID", 0);
                    rs.SetLong("Typ", bGutschrift ? (int)MibelixDbInfo.eDtType.Gutschrift : (int)MibelixDbInfo.eDtType.Lastschrift);
                    rs.SetValue(COL_BET, mibelixZahl.Betrag);
                    rs.SetValue("Währung", mibelixZahl.Währung);
                    rs.SetValue("Vwz", mibelixZahl.Vwz);
                    rs.SetValue("TextSchl", mibelixZahl.TextSchl);
                    rs.SetValue("Erstmals", mibelixZahl.AusfDatum);
                    rs.SetValue(COL_LST, mibelixZahl.EndDatum);
                    rs.SetLong(COL_TRN, mibelixZahl.Turnus);

                    rs.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(clsSammel.GetNextTermin(MibelixProcs.ConvHbci2Date(MibelixProcs.ConvDateString2Hbci(mibelixZahl.AusfDatum)), mibelixZahl.Turnus, DateTime.Now)));
                    
                    rs.SetLong("Kategorie", mibelixZahl.Kategorie);
                    rs.SetValue("EndToEndId", mibelixZahl.EndToEndId);
                    rs.Update();
                }
                // User.DataChanged is set before the full reload.
                User.DataChanged = true;
                ZeigeDaten();
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Zahlung speichern");
            }
        }
        /// <summary>
        /// Updates the Zahlungen row of mData.ID from the form. If the turnus changed to anything
        /// other than the one-off dated type, NextTermin becomes the execution date itself. For the
        /// one-off type it is always recalculated. If the turnus is unchanged, it is recalculated
        /// only when the execution date differs from mErstmals, and otherwise it keeps its stored
        /// value.
        /// </summary>
        private void Change()
        {
            try
            {
                int EmpfID = mibelixZahl.EmpfID;

                int ID = grdDaten.GetRowData(grdDaten.Row);

                using (RecordSet rs = new RecordSet("Select * from Zahlungen where ID = " + mData.ID, User.Db))
                {
                    rs.SetLong("EmpfID", EmpfID);
                    rs.SetLong("KontoID", 0);
                    rs.SetLong("Typ", bGutschrift ? (int)MibelixDbInfo.eDtType.Gutschrift : (int)MibelixDbInfo.eDtType.Lastschrift);
                    rs.SetValue(COL_BET, mibelixZahl.Betrag);
                    rs.SetValue("Währung", mibelixZahl.Währung);
                    rs.SetValue("Vwz", mibelixZahl.Vwz);
                    rs.SetValue("TextSchl", mibelixZahl.TextSchl);
                    rs.SetValue("Erstmals", MibelixProcs.ConvDateString2Hbci(mibelixZahl.AusfDatum));
                    rs.SetValue(COL_LST, MibelixProcs.ConvDateString2Hbci(mibelixZahl.EndDatum));
                    rs.SetLong(COL_TRN, mibelixZahl.Turnus);

                    if (mTurnus != mibelixZahl.Turnus && mibelixZahl.Turnus != (int)MibelixDbInfo.TurnusTyp.EinmaligZeitlichBestimmt)
                    {
                        rs.SetValue("NextTermin", MibelixProcs.ConvDateString2Hbci(mibelixZahl.AusfDatum));
                    }
                    else if (mibelixZahl.Turnus == (int)MibelixDbInfo.TurnusTyp.EinmaligZeitlichBestimmt)
                    {
                        rs.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(clsSammel.GetNextTermin(MibelixProcs.ConvHbci2Date(MibelixProcs.ConvDateString2Hbci(mibelixZahl.AusfDatum)), mibelixZahl.Turnus, DateTime.Now)));
                    }
                    else if (mErstmals != mibelixZahl.AusfDatum)
                        rs.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(clsSammel.GetNextTermin(MibelixProcs.ConvHbci2Date(MibelixProcs.ConvDateString2Hbci(mibelixZahl.AusfDatum)), mibelixZahl.Turnus, DateTime.Now)));

                    rs.SetLong("Kategorie", mibelixZahl.Kategorie);
                    rs.SetValue("EndToEndId", mibelixZahl.EndToEndId);

                    rs.Update();
                }
                User.DataChanged = true;
                // Only the current grid row is redrawn, not the whole list.
                UpdateRow();
            }
            catch(Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Zahlung bearbeiten");
            }
        }

        /// <summary>
        /// Reads the joined row of mData.ID again and redraws it at grdDaten.Row. If the payment no
        /// longer exists, nothing changes.
        /// </summary>
        private void UpdateRow()
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM Empfänger E INNER JOIN Zahlungen Z ON Z.EmpfID = E.ID and Z.ID = " + mData.ID, User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    ZeigeZahlungZeile(rs, grdDaten.Row);
                }
            }
        }

        /// <summary>
        /// A click in the history grid makes Drucken print the history.
        /// </summary>
        private void grdDetails_GridClicked(int Row, int ID)
        {
            bHistorie = true;
        }

        private void txtSuchText_KeyDown(object sender, KeyEventArgs e)
        {
            // Oem2 mit Shift ergibt ^
            if (e.Key == Key.Oem2 && bShift)
                e.Handled = true;
            // bShift is set on the Shift key-down itself. The check above only takes effect on
            // later key presses.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                bShift = true;
            }
        }
        /// <summary>
        /// Releasing either Shift key clears the flag, so Oem2 is accepted again.
        /// </summary>
        private void txtSuchText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                bShift = false;
            }
        }

    }
}
