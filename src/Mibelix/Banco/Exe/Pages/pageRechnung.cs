/*
 * Lists invoices for the active account, or for all accounts, in a grid, and lets the user create,
 * edit, delete, copy, send, re-status and reassign them. ZeigeDaten hands the grid and the cboShow
 * index to clsRechnung.ZeigeDaten, which fills the grid and replaces the SQL text, the ID list and
 * the sum lists through ref parameters. Toolbar keys and context-menu keys lead to methods that
 * write to the Rechnungen table through User.Db. After a change, the page reloads the grid and
 * ShowSums recomputes _Summe, the button states and the info label; the marking and the
 * clearing-account balances are refreshed as well. mLoaded holds back the combo box handlers until
 * Init has finished, and _iRechSelected, which EnableButtons sets, decides which context-menu
 * entries are enabled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mibelix.Banco.Db;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Mibelix.Banco.Exe.Pages {
    /// <summary>
    /// Page für Rechnungen.
    /// </summary>
    public partial class pageRechnung : MibelixPageBase {

        #region member globals

        /// <summary>
        /// Brush looked up from the grid's resources and passed to clsRechnung.ZeigeDaten on every
        /// load; the as cast leaves it null when the resource is not a SolidColorBrush.
        /// </summary>
        SolidColorBrush scb;
        /// <summary>
        /// Both selection-changed handlers do nothing while this is false, so they cannot reload
        /// before the grid and combo boxes are set up.
        /// </summary>
        bool mLoaded = false;
        /// <summary>
        /// IDs of clearing accounts read once in Init; its count goes to every
        /// VerechnungKontoSaldoAktualisieren call, and the reassign submenu is offered only when it
        /// is non-empty.
        /// </summary>
        private List<int> _VerechKonten = new List<int>();
        /// <summary>
        /// Selected-row count captured by the last EnableButtons call; ShowPopup uses it to enable
        /// the status, copy and reassign entries.
        /// </summary>
        private int _iRechSelected = 0;
        /// <summary>
        /// Result of the last clsRechnung.ZeigeDaten call; it enables the csv export, print and
        /// reassign menu entries.
        /// </summary>
        private bool mDatenDa = false;
        /// <summary>
        /// -1 makes Change use the first selected row; grdDaten_GridDblClicked sets the
        /// double-clicked ID only for the length of one Change call.
        /// </summary>
        private int mDoubleClickID = -1;
        /// <summary>
        /// Marking key picked from the btn menu; -1 means none yet, and DoMarkierung ignores any
        /// negative key.
        /// </summary>
        private int mFilterKey = -1;
        /// <summary>
        /// Query text filled by clsRechnung.ZeigeDaten and passed, together with RechnungIDs, to
        /// the edit dialog.
        /// </summary>
        private string mSQL = "";
        /// <summary>
        /// Replaced by a new list on every ZeigeDaten, so a caller that kept an earlier RechIDs
        /// reference still holds the old list.
        /// </summary>
        private List<int> RechnungIDs = new List<int>();
        private List<string> sMerged = new List<string>();
        private List<double> dSumme = new List<double>();
        /// <summary>
        /// Total computed by clsRechnung.ShowSums; zero makes the info label show the account
        /// balance instead of the invoice total.
        /// </summary>
        private double _Summe = 0;
        /// <summary>
        /// Cleared by SelectEinzel so that grid click and header events raised during a
        /// programmatic selection skip ShowSums.
        /// </summary>
        private bool _UpdateSums = true;
        /// <summary>
        /// Mirrors the user's RechSkontoInVwz option flag and sets the state of the Skonto checkbox
        /// in the context menu.
        /// </summary>
        private bool mSkonto = false;
        /// <summary>
        /// When set, the Loaded event loads the data again.
        /// </summary>
        private bool mFill = false;
        #endregion member globals

        #region constructors
        /// <summary>
        /// Init runs here, so the data can already be loaded before the page's Loaded event.
        /// </summary>
        public pageRechnung() {
            InitializeComponent();
            Init();
        }
        /// <summary>
        /// mFill is assigned after Init, so it has no effect on the load that Init does and only
        /// adds the reload in MibelixPage_Loaded.
        /// </summary>
        public pageRechnung(bool bFill) {
            InitializeComponent();
            Init();
            mFill = bFill;
        }
        #endregion constructors

        #region public
        /// <summary>
        /// Liste der angezeigten Rechnungen
        /// </summary>
        public List<int> RechIDs {
            get { return RechnungIDs; }
        }
        /// <summary>
        /// Daten neu anzeigen
        /// </summary>
        public override void Aktualisiere() {
            // Selected IDs are captured before ZeigeDaten rebuilds the grid and are reselected by
            // ID afterwards, so a refresh keeps the user's selection.
            List<int> l = grdDaten.SelectedRows;
            ZeigeDaten();
            if (l.Count > 0)
                grdDaten.SelectRowsWithID(l);
        }
        /// <summary>
        /// Drucken
        /// </summary>
        public override void Drucken() {
            // The user picks the print range first; cancelling ends the method without printing.
            DruckOptionen opt = clsDruck.WähleDruckBereich(DruckModus.Liste);
            if (!opt.Result)
                return;

            string[] danach = new string[1] { "Fällige Rechnungen" }; // *** eines der untenstehenden Felder sortieren;
            string[] sHeader = clsDruck.GetHeader();
            string[] sFooter = clsDruck.GetFooter();
            // Column whose values are summed in the printout.
            string[] sSum = new string[1] { "Betrag" };
            grdDaten.Druck(opt, sHeader, danach, sFooter, sSum);
        }

        public override void KontoChanged() {
            // An account change always ends with either all accounts or a collection or zero
            // account shown. For example, with single account 5 active, AlleKonten is switched on
            // and ZeigeDaten loads with KontoID 0.
            if (User.AlleKonten || User.AktivKonto.KontoTyp == mibelixKontoTyp.SammelAlle || User.AktivKontoId == 0) {
                ZeigeDaten();
                return;
            }

            User.AlleKonten = true;
            ZeigeDaten();
        }
        //die Seite wird geschlossen
        public override bool PageClosing() {
            // Closing is never vetoed by this page.
            return true;
        }
        //die Seite soll umgebrochen werden.
        public override void RefreshLayout() {
        }
        public void AddRechnung(int ID) {
            try {
            } catch {
            }
        }
        public void SelectEinzel(int ID) {
            // Any GridClicked or header event fired by the selection below then skips ShowSums;
            // the flag is restored right after.
            _UpdateSums = false;
            grdDaten.SelectRowWithID(ID);
            _UpdateSums = true;
        }
        #endregion public

        #region private
        private void Init() {
            dock.Init(spDock, spHeader);
            dock.MenuClick += new MibelixDockBase.MenuClickEvent(MenuClick);
            User.Konten.Anzeige(cboKonto, false, mibelixKontoTyp.Offline, MibelixOption.mibelixRights.Ausführen);
            FillToolBar();
            clsRechnung.SetContextMenu(btn, MenuClickHandler);
            grdDaten.Init(MibelixGridBase.eModus.Rechnungen);
            grdDaten.SelectionMode = DataGridSelectionMode.Extended;
            grdDaten.SetColumnVisibility("Auftragsdatum", Visibility.Hidden);
            scb = grdDaten.TryFindResource("KontoGridHeaderBackgroundBrush") as SolidColorBrush;
            _VerechKonten = clsRechnung.AnzahlVerechnungsKonten();
            mSkonto = MibelixOption.Serializer.CurUser.Option.Flag.RechSkontoInVwz;
            // The static bFirstLoad flag skips the initial load for the first page built and is
            // then cleared, so every later page loads at once.
            if (!clsRechnung.bFirstLoad)
                ZeigeDaten();
            clsRechnung.bFirstLoad = false;
            // mLoaded must be true before the direct handler call below, which would otherwise
            // return early and leave the info label empty.
            mLoaded = true;
            cboKonto_SelectionChanged(null, null);
        }

        /// <summary>
        /// Einige Buttons in die ToolBar einfügen
        /// </summary>
        private void FillToolBar() {
            // The keys given here are the ones tbUnten_Click switches on; "zusatz" is a popup
            // whose menu tbUnten_Popup builds.
            tbUnten.Add("_Neu", "neu", "new");
            tbUnten.Add("_Ändern", "change", "edit");
            tbUnten.Add("_Löschen", "delete");
            tbUnten.Add("A_usführen", "send", "senden");
            tbUnten.AddPopup("_Mehr...", "zusatz");
        }
        private void MenuClick(string Key, string Changed) {
            // Only the key pair "ums"/"tabelle" is handled; every other dock menu click is ignored
            // here.
            if (Key == "ums" && Changed == "tabelle") {
                grdDaten.ZeigeOptions();
            }
        }
        private void MibelixPage_Loaded(object sender, RoutedEventArgs e) {
            mLoaded = true;
            if (mFill)
                ZeigeDaten();
        }
        /// <summary>
        /// Rechnungen aufbereiten und in der Grid anzeigen.
        /// </summary>
        private void ZeigeDaten() {

            // Fresh lists are created because clsRechnung.ZeigeDaten fills them through ref
            // parameters; the previous lists are dropped, not cleared.
            RechnungIDs = new List<int>();
            dSumme = new List<double>();
            sMerged = new List<string>();
            // 0 stands for all accounts; otherwise only the active account's invoices are loaded.
            int KontoID = User.AlleKonten ? 0 : User.AktivKontoId;
            // The cboShow index picks which invoices are listed; index 0 is the view in which
            // sending, editing and copying are allowed.
            mDatenDa = clsRechnung.ZeigeDaten(grdDaten, KontoID, cboShow.SelectedIndex, this.scb, ref mSQL, ref RechnungIDs, ref dSumme, ref sMerged);

        }
        /// <summary>
        /// Prüft die Buttons und klinkt sich in die Behandlung ein. Weiterleiten an die Funktion
        /// </summary>
        /// <param name="key"></param>
        private void tbUnten_Click(string key) {
            // "zusatz" has no action here because its entries come from the popup menu.
            switch (key) {
                case "send":
                    Senden();
                    break;

                case "neu":
                    New();
                    break;

                case "change":
                    Change();
                    break;

                case "delete":
                    Delete();
                    break;

                case "zusatz":
                    break;
            }
        }

        private void New() {
            // ID 0 opens the dialog for a new invoice; the grid and the clearing balances are
            // refreshed only if the dialog reports Reshow.
            Mibelix.Banco.Exe.Forms.frmRechnungNeu dlg = new Forms.frmRechnungNeu(mSQL, RechnungIDs, 0);
            dlg.ShowDialog();
            if (dlg.Reshow) {
                ZeigeDaten();
                clsRechnung.VerechnungKontoSaldoAktualisieren(_VerechKonten.Count);
            }
        }

        private void Change() {
            List<int> sel;
            sel = grdDaten.SelectedRows;

            // A double-clicked ID takes precedence; otherwise the first selected row is edited,
            // and with no selection nothing happens.
            int RechID = mDoubleClickID;
            if (mDoubleClickID < 0) {
                if (sel.Count < 1)
                    return;
                RechID = sel[0];
            }
            Mibelix.Banco.Exe.Forms.frmRechnungNeu dlg = new Forms.frmRechnungNeu(mSQL, RechnungIDs, RechID);
            dlg.ShowDialog();
            if (dlg.Reshow) {
                ZeigeDaten();
                clsRechnung.VerechnungKontoSaldoAktualisieren(_VerechKonten.Count);
            }
        }

        private void Delete() {
            List<int> sel = grdDaten.SelectedRows;
            if (sel.Count < 1)
                return;

            // The question names the count when more than one row is selected, for example "die 3
            // markierten Rechnungen".
            string Info = sel.Count > 1 ? "Möchten Sie die " + sel.Count + " markierten Rechnungen wirklich löschen?" : "Möchten Sie die markierte Rechnung wirklich löschen?";
            if (MessageBox.Show(Info, "Löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                foreach (int id in sel) {
                    // One DELETE per selected ID; the grid is reloaded only once after the loop.
                    User.Db.Execute("DELETE FROM Rechnungen WHERE ID=" + id.ToString());
                }
                ZeigeDaten();
                ShowSums();
                // Marking is reapplied with the fixed key 2, not with mFilterKey.
                DoMarkierung(2);
                clsRechnung.VerechnungKontoSaldoAktualisieren(_VerechKonten.Count);
            }
        }

        private void Senden() {
            List<int> sel = grdDaten.SelectedRows;
            if (sel.Count < 1)
                return;
            // The account chosen in cboKonto and the current _Summe are handed to the send dialog
            // as the default source account and total.
            KontoDaten t = cboKonto.SelectedItem as KontoDaten;
            Forms.frmRechnungSend dlg = new Forms.frmRechnungSend(t.KontoID, _Summe, sel);
            dlg.ShowDialog();
            if ((bool)dlg.DialogResult) {
                int Konto = dlg.KontoID;
                // Option 0: each invoice is first given to UpdateRechnung, and only when that
                // returns false is it marked sent directly, with status 1, the executing account
                // and today's date in HBCI format. Any other option only calls UpdateRechnung.
                if (dlg.Option == 0) {
                    foreach (int RechID in sel)
                        if (!clsRechnung.UpdateRechnung(RechID))
                            User.Db.Execute("UPDATE Rechnungen SET Status = 1, KontoIDAusf = " + Konto + ", AuftragDatum = '" + MibelixProcs.TodayHbci() + "' WHERE ID=" + RechID);
                }
                else {
                    foreach (int RechID in sel)
                        clsRechnung.UpdateRechnung(RechID);
                }
                ZeigeDaten();
                ShowSums();
                DoMarkierung(2);
                clsRechnung.VerechnungKontoSaldoAktualisieren(_VerechKonten.Count);
                // Also refreshes the displayed number of orders, since sending can create new
                // ones.
                clsAnzeige.ZeigeAnzahlAufträge();
            }
        }

        private void NeuKonto() {
            // Creates a new offline account of the collection type, used as an invoice account.
            clsHbSubs.NeuesOfflineKonto(mibelixKontoTyp.SammelAlle);
        }

        /// <summary>
        /// Status 0 moves invoices back to due and 1 marks them done, matching the "Status" and
        /// "Erledigt" menu keys. IDs of 0 or below are skipped, and a reload happens only if at
        /// least one row was updated.
        /// </summary>
        private void ChangeStatus(int status) {
            Boolean bChanged = false;
            List<int> sel = grdDaten.SelectedRows;
            foreach (int RechID in sel) {
                if (RechID > 0) {
                    User.Db.Execute("UPDATE Rechnungen SET Status = " + status + " WHERE ID=" + RechID);
                    bChanged = true;
                }
            }
            if (bChanged) {
                ZeigeDaten();
                ShowSums();
                DoMarkierung(mFilterKey);
                clsRechnung.VerechnungKontoSaldoAktualisieren(_VerechKonten.Count);
            }
        }

        private void Copy() {
            List<int> sel = grdDaten.SelectedRows;
            if (sel.Count < 1)
                return;
            // New IDs are computed once as last ID + 1 and advanced per copy. For example, with
            // last IDs 40 and 17 and two rows copied, the payments get 41 and 42 and the invoices
            // 18 and 19; a row that is not found does not advance them.
            int zahlID = (int)clsDb.FindLastID("Zahlungen") + 1;
            int rechID = (int)clsDb.FindLastID("Rechnungen") + 1;
            try {
                foreach (int RechID in sel) {
                    // The join returns the invoice together with its payment row, so both new
                    // records can be filled from one source row.
                    RecordSet rs = new RecordSet("SELECT * FROM Rechnungen R INNER JOIN Zahlungen Z ON R.ZahlID = Z.ID where R.ID = " + RechID, User.Db);
                    rs.MoveFirst();
                    if (!rs.EOF) {
                        // The payment row is inserted first so the new invoice can point to it
                        // through ZahlID.
                        using (RecordSet rsZ = new RecordSet("Select * from Zahlungen", User.Db)) {
                            rsZ.AddNew();
                            rsZ.SetLong("ID", zahlID);
                            rsZ.SetLong("Typ", rs.GetLong("Typ"));
                            rsZ.SetLong("EmpfID", rs.GetLong("EmpfID"));
                            rsZ.SetLong("KontoID", rs.GetLong("KontoID"));
                            rsZ.SetValue("Betrag", rs.GetValue("Betrag"));
                            rsZ.SetValue("Währung", rs.GetValue("Währung"));
                            rsZ.SetValue("Vwz", rs.GetValue("Vwz"));
                            rsZ.SetLong("Turnus", rs.GetLong("Turnus"));
                            rsZ.SetValue("Datum", rs.GetValue("Datum"));
                            rsZ.SetValue("Erstmals", rs.GetValue("Erstmals"));
                            rsZ.SetValue("NextTermin", rs.GetValue("NextTermin"));
                            rsZ.SetLong("Kategorie", rs.GetLong("Kategorie"));
                            rsZ.SetValue("TextSchl", rs.GetValue("TextSchl"));
                            rsZ.Update();
                        }
                        using (RecordSet rs2 = new RecordSet("select * from Rechnungen", User.Db)) {
                            rs2.AddNew();
                            rs2.SetLong("ID", rechID);
                            rs2.SetLong("Typ", rs.GetLong("Typ"));
                            rs2.SetLong("EmpfID", rs.GetLong("EmpfID"));
                            rs2.SetLong("KontoID", rs.GetLong("KontoID"));
                            rs2.SetLong("ZahlID", zahlID);
                            rs2.SetLong("Flags", rs.GetLong("Flags"));
                            rs2.SetValue("Skonto", rs.GetValue("Skonto"));
                            rs2.SetValue("SkontoDatum", rs.GetValue("SkontoDatum"));
                            rs2.SetValue("Faellig", rs.GetValue("Faellig"));
                            rs2.SetValue("Notiz", rs.GetValue("Notiz"));
                            // The status is copied unchanged, so a copy of a done invoice is also
                            // done.
                            rs2.SetLong("Status", rs.GetLong("Status"));
                            rs2.Update();
                        }
                        zahlID += 1;
                        rechID += 1;
                    }
                }
                // Aktualisiere reloads the grid while keeping the current selection.
                Aktualisiere();
                ShowSums();
            } catch { }
        }

        private void grdDaten_GridDblClicked(int Row, int ID) {
            // The ID is set only for this single Change call and reset to -1, so a later toolbar
            // Change goes back to using the selection.
            mDoubleClickID = ID;
            Change();
            mDoubleClickID = -1;
        }
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent) {
            // bGrid false attaches the built menu to the toolbar instead of the grid.
            ShowPopup(key, clickEvent, false);
        }
        /// <summary>
        /// The menu is rebuilt each time, and its entries depend on cboShow and _iRechSelected.
        /// Index 0 offers "erledigt" (status 1), copy and account reassignment; a higher index
        /// offers moving invoices back to due (status 0).
        /// </summary>
        private void ShowPopup(string key, MibelixContextMenu.PopupClickEvent clickEvent, bool bGrid = true) {
            MibelixContextMenu cxm;
            cxm = new MibelixContextMenu(clickEvent);

            cxm.AddMenu("Neu", "new");
            cxm.AddMenu("Ändern", "change");
            cxm.AddMenu("Löschen", "delete", tbUnten.Button("delete").IsEnabled);
            cxm.AddSeparator();
            if (cboShow.SelectedIndex > 0)
                cxm.AddMenu("Rechnung(en) zu fällige Rechnungen verschieben", "Status", _iRechSelected > 0);
            else
                cxm.AddMenu("Rechnung(en) als erledigt markieren", "Erledigt", _iRechSelected > 0);
            cxm.AddSeparator();
            if (_iRechSelected > 0 && cboShow.SelectedIndex < 1) {
                cxm.AddMenu("Rechnung(en) kopieren", "Copy");
                cxm.AddSeparator();
            }
            cxm.AddMenu("Neues Rechnungskonto anlegen", "kto_neu");

            if (cboShow.SelectedIndex == 0) {
                if (mDatenDa && _VerechKonten.Count > 0 && _iRechSelected > 0) {
                    // Account shared by all checked rows, or -1 when they differ or none are
                    // checked; AddKonten uses it to leave that account out of the list.
                    int KtoNr = IsMultiVerechKonto();
                    // The enable argument is always true here, because this code runs only when
                    // the index is 0.
                    MenuItem mi = cxm.AddMenu("Rechnungskonto ändern", "zuordtop", cboShow.SelectedIndex == 0);
                    AddKonten(cxm, mi, KtoNr);
                    cxm.AddSeparator();
                }
            }
            cxm.AddMenu("Rechnungskonten aktualisieren", "AktKonto");

            cxm.AddSeparator();
            cxm.AddMenu("Ausführen", "Ausfuehren", tbUnten.Button("send").IsEnabled);
            cxm.AddSeparator();
            cxm.AddMenu("Tabelle als csv exportieren", "csv", this.mDatenDa);
            cxm.AddSeparator();
            cxm.AddMenu("Drucken", "print", this.mDatenDa);
            cxm.AddSeparator();
            // The checkbox shows the current mSkonto value; clicking it sends the key "skonto".
            cxm.AddCheckBox("'Abzgl. Skonto' im Verwendungszweck hinzufügen", "skonto", mSkonto);
            if (bGrid)
                grdDaten.CtxMenu = cxm.GetContextMenu;
            else
                tbUnten.SetContextMenu(cxm.GetContextMenu);
        }
        /// <summary>
        /// Keys are the ones given in ShowPopup, plus the dynamic "zuord:&lt;id&gt;" keys built by
        /// AddKonten.
        /// </summary>
        private void PopupClick(string key) {
            switch (key) {
                case "new":
                    New();
                    break;

                case "delete":
                    Delete();
                    break;

                case "change":
                    Change();
                    break;

                case "Status":
                    ChangeStatus(0);
                    break;

                case "Erledigt":
                    ChangeStatus(1);
                    break;

                case "Copy":
                    Copy();
                    break;

                case "Ausfuehren":
                    Senden();
                    break;

                case "AktKonto":
                    clsRechnung.VerechnungKontoSaldoAktualisieren(_VerechKonten.Count);
                    break;

                case "kto_neu":
                    NeuKonto();
                    break;

                case "print":
                    Drucken();
                    break;

                case "csv":
                    grdDaten.ExportCSV(false);
                    break;

                case "skonto":
                    ToggleSkonto();
                    break;

                default:

                    // The length check ensures that at least one character follows the 6-character
                    // prefix. For example, "zuord:12" assigns account 12, "zuord:0" removes the
                    // assignment, and a non-numeric tail is ignored.
                    if (key.Length > 6) {
                        if (key.Substring(0, 6) == "zuord:") {
                            int KtoNr = 0;

                            if (int.TryParse(key.Substring(6), out KtoNr)) {
                                Zuordnen(KtoNr);
                                clsRechnung.VerechnungKontoSaldoAktualisieren(_VerechKonten.Count);
                                DoMarkierung(mFilterKey);
                            }
                        }
                    }
                    break;
            }
        }
        private void ToggleSkonto() {
            // The new value is written straight into the current user's option flag.
            mSkonto = !mSkonto;
            MibelixOption.Serializer.CurUser.Option.Flag.RechSkontoInVwz = mSkonto;
        }
        /// <summary>
        /// Liste aller Verrechnungskonten als Submenu mit dem Rechnungskonto-Menu verbinden
        /// </summary>
        /// <param name="cxm"></param>
        /// <param name="mi"></param>
        /// <param name="KtoNr"></param>
        private void AddKonten(MibelixContextMenu cxm, MenuItem mi, int KtoNr) {
            // "keine Zuordnung" is offered unless every checked row already has account 0; a mixed
            // selection (-1) gets it too.
            if (KtoNr != 0) {
                cxm.AddMenu(mi, "keine Zuordnung", "zuord:0");
                cxm.AddSeparator(mi);
            }

            KontoDaten t;
            for (int i = 0; i < _VerechKonten.Count; i++) {
                t = User.Konten.ItemByID(_VerechKonten[i]);
                if (t != null) {
                    // With a mixed selection, every clearing account is listed; otherwise the
                    // shared account is left out. For example, with KtoNr 7 and clearing accounts
                    // 5 and 7, only 5 is listed after "keine Zuordnung". IDs that User.Konten
                    // cannot resolve are skipped.
                    if (KtoNr < 0)
                        cxm.AddMenu(mi, t.KontoName, "zuord:" + t.KontoID);
                    else if (t.KontoID != KtoNr)
                        cxm.AddMenu(mi, t.KontoName, "zuord:" + t.KontoID);
                }
            }
        }
        /// <summary>
        /// Vernad mehrerer markierter Verrechnungskonten bestimmen. Voraussetzung auf derselben Seite
        /// </summary>
        /// <returns></returns>
        private int IsMultiVerechKonto() {
            // Only rows whose "+" column is checked count. The first such row sets KtoNr, and any
            // later checked row with a different KontoID returns -1 at once. For example, 3,3
            // gives 3 and 3,4 gives -1.
            int KtoNr = -1;

            for (int i = 0; i < grdDaten.Rows; i++) {
                // Check Row if selected!
                if (grdDaten.GetBool(i, "+")) {
                    clsRechnungGridDO y = grdDaten.GetRowDataAsObject(i) as clsRechnungGridDO;
                    if (y != null) {
                        if (KtoNr == -1) {
                            KtoNr = y.KontoID;
                            continue;
                        }
                        else {
                            if (y.KontoID != KtoNr) {
                                return -1;
                            }
                        }
                    }
                }
            }
            return KtoNr;
        }
        /// <summary>
        /// Applies to the selected rows, not the checked rows that IsMultiVerechKonto inspects; an
        /// ID of 0 clears the assignment.
        /// </summary>
        private void Zuordnen(int KtoID) {
            List<int> sel = grdDaten.SelectedRows;
            foreach (int RechID in sel) {
                User.Db.Execute("UPDATE Rechnungen set KontoID = " + KtoID + " WHERE ID=" + RechID);
            }
            ZeigeDaten();
        }
        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent) {
            ShowPopup(key, clickEvent);
        }
        private void cboShow_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (mLoaded) {
                // The order date column is shown only in views other than index 0.
                grdDaten.SetColumnVisibility("Auftragsdatum", cboShow.SelectedIndex == 0 ? Visibility.Hidden : Visibility.Visible);
                ZeigeDaten();
            }
        }
        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (!mLoaded)
                return;
            // Counts checked rows, which is what the total _Summe refers to, not selected rows.
            int Checked = grdDaten.CheckedRowNumbers.Count();
            string Info = "";
            KontoDaten kto = cboKonto.SelectedItem as KontoDaten;
            // With a non-zero total, the label shows the count, the total and the projected
            // balance Saldo - _Summe. For example, a balance of 1000 and a total of 250 show 750.
            // Without an account item, EUR is assumed; with a zero total, the balance and its date
            // and time are shown.
            if (_Summe != 0) {
                if (kto != null) {
                    double Saldo = MibelixProcs.BetragWert(kto.Saldo);
                    Info = Checked.ToString() + " Rechnung(en) mit Gesamtbetrag " + kto.KontoWährung + " " + MibelixProcs.FormatBetragOut(_Summe) + ". Kontostand nach Senden " + kto.KontoWährung + " " + MibelixProcs.FormatBetragOut(Saldo - _Summe);
                }
                else {
                    Info = Checked.ToString() + " Rechnung(en) mit Gesamtbetrag EUR " + MibelixProcs.FormatBetragOut(_Summe);
                }
            }
            else {
                if (kto != null)
                    Info = "Saldo vom " + MibelixProcs.ConvHbci2DateString(kto.SaldoStand) + " um " + MibelixProcs.ConvTime2String(kto.SaldoZeit) + " Uhr " + kto.KontoWährung + " " + MibelixProcs.FormatBetragOut(kto.Saldo);
            }
            lblDaten.Content = Info;
        }
        private void btn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // The combo box works as a menu button: its dropdown is closed and its context menu
            // opened instead; any exception is shown in a message box.
            try {
                btn.IsDropDownOpen = false;
                ((ComboBox)sender).ContextMenu.IsOpen = true;
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Bereich-Mouse Down");
            }
        }
        private void MenuClickHandler(object sender, RoutedEventArgs e) {
            try {
                btn.Items.Clear();
                MenuItem m3 = (MenuItem)sender;
                // The item's Tag becomes the marking key; a Tag that is not a number sets
                // mFilterKey to 0, since TryParse writes 0 when it fails.
                int.TryParse(m3.Tag.ToString(), out mFilterKey);

                // For a submenu item, the combo box shows "Parent: Child"; for a top-level item,
                // it shows the item's header alone.
                MenuItem m2 = m3.Parent as MenuItem;
                if (m2 != null) {
                    btn.Items.Add((object)(m2.Header.ToString() + ": " + m3.Header.ToString()));
                }
                else {
                    btn.Items.Add((object)((MenuItem)sender).Header.ToString());
                }
                btn.SelectedIndex = 0;
                DoMarkierung(mFilterKey);
            } catch { }
        }

        private void DoMarkierung(int Key) {
            // Negative keys mean no marking selected.
            if (Key < 0)
                return;
            // Marking is skipped while the grid's row height is below 5.
            if (grdDaten.RowHeight < 5.0)
                return;
            clsRechnung.DoMarkierung(Key, grdDaten);
            ShowSums();
        }

        private void ShowSums() {
            // _Summe is recomputed first because the buttons and the info label that follow depend
            // on it.
            clsRechnung.ShowSums(grdDaten, ref sMerged, ref _Summe);
            EnableButtons();
            cboKonto_SelectionChanged(null, null);
        }

        private void EnableButtons() {
            // Löschen, Ausführen, ändern
            _iRechSelected = this.grdDaten.SelectedRows.Count;
            bool bR = _iRechSelected > 0;
            bool bA = cboShow.SelectedIndex == 0;
            tbUnten.Button("send").IsEnabled = bR && bA;
            tbUnten.Button("delete").IsEnabled = bR;
            tbUnten.Button("change").IsEnabled = bR && bA;
        }

        // den menu im Hauptdock zu behandeln
        private void dock_MenuClick(string ItemKey, string MenuKey) {
            // Only the "tabanpassen" and "tabsuche" menu keys are handled.
            if (MenuKey == "tabanpassen")
                grdDaten.ZeigeOptions();
            else if (MenuKey == "tabsuche")
                grdDaten.Search();
        }

        private void grdDaten_GridBaseHeaderClicked(bool Checked) {
            // Checking or unchecking all rows in the header recomputes the sums unless
            // SelectEinzel is running.
            if (_UpdateSums)
                ShowSums();
        }

        private void grdDaten_GridClicked(int Row, int ID) {
            if (_UpdateSums)
                ShowSums();
        }

        private void grdDaten_GridLoaded() {
            // Buttons are set once the grid has rows, before any click has run ShowSums.
            EnableButtons();
        }
        #endregion private
    }

    /// <summary>
    /// Plain holder that pairs a record ID with a grid row index and a string value.
    /// </summary>
    public class clsRowData {
        public int ID {
            get; set;
        }
        public int Row {
            get; set;
        }
        public string Data {
            get; set;
        }
    }
}
