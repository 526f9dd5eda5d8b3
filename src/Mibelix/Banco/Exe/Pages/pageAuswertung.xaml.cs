/*
 * Runs the evaluation page: the first tab of tcAusw lists saved evaluations from the Daten table
 * in grdGespAusw, and each further tab shows one open evaluation in a MibelixAuswPage, paired with
 * a button at the same position in the spTB strip. The open evaluations live in the static
 * clsAuswertung.gListAusw, where list index equals tab index minus one, and clsAuswertung.gAktAusw
 * holds the active tab index, so every add or remove must keep buttons, tabs and list aligned.
 * Toolbar keys and context-menu keys are routed through tbUnten_Click and PopupClick into
 * creating, editing, saving, closing and forwarding methods, most of which act on the page in the
 * active tab. Saved records keep their settings as a NUL-separated string plus a Typ value that
 * marks a standard or a start evaluation. Saving, renaming, deleting and converting rewrite those
 * records and then rebuild the grid through ZeigeGespAuswertungen.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Charts.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaktionslogik für pageAuswertung.xaml
    /// </summary>
    public partial class pageAuswertung : MibelixPageBase
    {
        /// <summary>Daten.Typ der Auswertungen (wie 030 Global.eTyp)</summary>
        enum DataArt { GespAuswertung = 1, StartAuswertung = 2 }
        /// <summary>
        /// Chart taken from the most recent frmAuswertung; AddAuswertungToTabControl hands it to
        /// the new MibelixAuswPage, so it must be set before a tab is created.
        /// </summary>
        private UCBanco7Chart mChart = null;
        /// <summary>
        /// Background of the unselected evaluation buttons, captured in Init from btnGespAusw and
        /// reused by SetButtonColor and new buttons.
        /// </summary>
        private Brush brushSB;
        /// <summary>
        /// Settings of the evaluation in the active tab; null after Clear and before the first
        /// evaluation is opened, which EditAuswertung() checks for.
        /// </summary>
        private AuswData mAktAuswData = null;

        /// <summary>
        /// Grid row of the caption row shown above start evaluations, or -1 when none was written;
        /// DetailsGridLoaded shades this row.
        /// </summary>
        private int mStartAuswertungRow = -1;
        /// <summary>
        /// Toggled by each link click, so after a handled click the next call only resets the flag
        /// instead of acting.
        /// </summary>
        private bool mbLinkClicked = false;
        /// <summary>
        /// True only while DeleteAuswertung runs its save prompt, so SaveAuswertung does not rename
        /// a button that is about to be removed.
        /// </summary>
        private bool mbDelete = false;

        /// <summary>
        /// Name of the active evaluation before the last in-place edit, so SaveLoadedAuswertung can
        /// still find the stored record after a rename; cleared once used.
        /// </summary>
        private string mName = "";

        //--- Konstruktor
        public pageAuswertung()
        {
            // The evaluation state in clsAuswertung is static and outlives this page, so setup and
            // event wiring run only when no evaluations are open; otherwise the page just
            // reselects the tab that was active.
            InitializeComponent();
            if (clsAuswertung.gListAusw.Count == 0)
            {
                Init();
                Global.pageAusw = this;
            }
            else
            {
                tcAusw.SelectedIndex = clsAuswertung.gAktAusw;
            }
        }

        #region überschriebene Methoden
        /// <summary>
        /// Öffentliche Prozedur, die beim Wechsel der Seiten aufgerufen wird, wenn ein neuer MibelixUser erstellt wurde
        /// </summary>
        public override void Aktualisiere()
        {
            // Each open evaluation page keeps its own database reference, which must follow the
            // current user after a user switch.
            foreach (TabItem ti in tcAusw.Items)
            {
                MibelixAuswPage ap = ti.Content as MibelixAuswPage;
                if (ap != null) ap.DB = User.Db;
            }
        }

        public override void Drucken()
        {
            // Tab 0 prints the saved-evaluation grid with a fixed heading; other tabs print the
            // active page either as an image or, after the user picks a print range, as a table
            // with footer.
            if (tcAusw.SelectedIndex == 0)
            {
                DruckOptionen opt = clsDruck.WähleDruckBereich();
                if (!opt.Result) return;
                string[] footer = clsDruck.GetFooter();
                grdGespAusw.Druck(opt, new string[] { "Gespeicherte Auswertungen" }, null, footer);
            }
            else
            {
                TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
                MibelixAuswPage ap = (MibelixAuswPage)ti.Content;

                if (ap.IsImage()) ap.DruckImage();
                else
                {
                    DruckOptionen opt = clsDruck.WähleDruckBereich();
                    if (!opt.Result) return;
                    ap.Drucken(opt, clsDruck.GetFooter());
                }
            }
        }


        public override void KontoChanged()
        {

        }

        /// <summary>
        /// Always allows the page to close; open evaluations are kept in the static state, not
        /// discarded here.
        /// </summary>
        public override bool PageClosing()
        {
            return true;
        }

        public override void RefreshLayout()
        {
            tbUnten.Background = base.Background;
            grdGespAusw.Refresh();
            // Starts at 1 because tab 0 holds the grid, not an MibelixAuswPage.
            for (int i = 1; i < tcAusw.Items.Count; i++)
            {
                TabItem ti = (TabItem)tcAusw.Items[i];
                MibelixAuswPage ap = (MibelixAuswPage)ti.Content;
                ap.Refresh();
            }
        }
        #endregion

        #region öffentliche Methoden
        /// <summary>
        /// Resets all evaluation state: clears the static list, removes the evaluation buttons
        /// while keeping the first and last child of spTB, removes every tab except the grid tab
        /// and reloads the grid; any exception is swallowed.
        /// </summary>
        public void Clear()
        {
            try
            {
                clsAuswertung.gListAusw = new List<AuswData>();
                clsAuswertung.gAktAusw = 0;
                // Only children between the first and the last are evaluation buttons; with at
                // most two children there is nothing to remove.
                if (spTB.Children.Count > 2)
                {
                    for (int i = spTB.Children.Count - 2; i > 0; i--)
                    {
                        spTB.Children.RemoveAt(i);
                    }
                }

                // -1 marks that no evaluation tab is active, unlike 0, which is the grid tab.
                clsAuswertung.gAktAusw = -1;
                mAktAuswData = null;
                clsAuswertung.gListAusw.Clear();
                for (int i = tcAusw.Items.Count - 1; i > 0; i--)
                {
                    tcAusw.Items.RemoveAt(i);
                }

                ZeigeGespAuswertungen();
            }
            catch
            {
            }

        }


        /// <summary>
        /// One-time setup: saves the unselected button brush, resets the static name lists, wires
        /// the grid events, builds the bottom toolbar with Save disabled because the grid tab has
        /// nothing to save, then fills the grid.
        /// </summary>
        public void Init()
        {
            brushSB = btnGespAusw.Background;
            clsAuswertung.gAusCol = new List<string>();
            clsAuswertung.gAusName = new List<string>();
            clsAuswertung.gGeladeneAusw = new List<string>();

            grdGespAusw.GridLoaded += new MibelixDataGrid.GridLoadedEventHandler(DetailsGridLoaded);
            grdGespAusw.LinkClicked += new MibelixDataGrid.GridLinkClickEventHandler(grdGespAusw_LinkClicked);
            grdGespAusw.GridAfterEdit += new MibelixDataGrid.GridAfterEditEventHandler(grdAfterEdit);

            FillToolBar();
            tbUnten.Button("save").IsEnabled = false;
            ZeigeGespAuswertungen();
        }

        /// <summary>
        /// Grid rows carry the record ID as row data (negative for start evaluations); a row data
        /// of 0 disables Change and Delete.
        /// </summary>
        private void grdGespAusw_GridClicked(int Row, int ID)
        {
            bool bEnabled = (Math.Abs(ID) > 0);

            tbUnten.Button("change").IsEnabled = bEnabled;
            tbUnten.Button("delete").IsEnabled = bEnabled;
        }

        /// <summary>
        /// Only positive IDs, that is standard saved evaluations, are opened by double-click; start
        /// evaluations carry negative IDs and are ignored here.
        /// </summary>
        void grdGespAusw_GridDblClicked(int Row, int ID)
        {
            if (ID > 0) LoadAuswertung(ID);
        }

        void grdGespAusw_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopup(key, clickEvent);
        }

        void grdGespAusw_LinkClicked(int row, int col, int ID, string action)
        {
            if (mbLinkClicked) mbLinkClicked = false;
            else
            {
                mbLinkClicked = true;
                // Link actions match the link texts; the ID sign only marks the record type, so
                // the absolute value is the database ID.
                switch (action)
                {
                    case "Öffnen":
                        LoadAuswertung(Math.Abs(ID));
                        break;
                    case "Ändern":
                        EditAuswertung(Math.Abs(ID));
                        break;
                }
            }
        }

        /// <summary>
        /// Name der gespeicherten Auswertung umbenennen
        /// </summary>
        void grdAfterEdit(int row, int col, string sNewName)
        {
            // Row data is the record ID, negative for start evaluations, hence the absolute value.
            int id = Math.Abs(grdGespAusw.GetRowData(row));

            using (RecordSet rs = new RecordSet("Select * from Daten where ID = " + id.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    string s = rs.GetValue("Daten");
                    if (!string.IsNullOrEmpty(s))
                    {
                        // The name is the first NUL-separated field; only it is replaced and the
                        // other fields are written back unchanged, while an empty or missing Daten
                        // value leaves the record untouched.
                        string[] sa = s.Split('\0');
                        sa[0] = sNewName;
                        rs.SetValue("Daten", String.Join("\0", sa));
                        rs.Update();
                    }
                }
            }
        }
        #endregion

        #region CTX-Procs

        /// <summary>
        /// Shared click handler for the grid button and every evaluation button; the button's Tag
        /// holds its position, and a call with a null sender, as from DeleteAuswertung, leaves
        /// index at 0 and shows the grid tab.
        /// </summary>
        private void btnGespAusw_Click(object sender, RoutedEventArgs e)
        {
            short index = 0;

            MibelixButton btn = (MibelixButton)sender;
            // Tag may be an int from AddAuswertungToToolBar or a string from RetagButtons; both
            // parse through ToString, e.g. Tag 2 gives index 2.
            if (btn != null) short.TryParse(btn.Tag.ToString(), out index);
            if (index < 1)
            {
                tcAusw.SelectedIndex = 0;
                header.Title = "Gespeicherte Auswertungen";
                tbUnten.Button("delete").Text = "Löschen";
                tbUnten.Button("save").IsEnabled = false;
                // Datengrid-Schaltflächen aktualisieren
                grdGespAusw_GridClicked(grdGespAusw.Row, grdGespAusw.GetRowData(grdGespAusw.Row));
            }
            else
            {
                // Tab position and list position differ by one because tab 0 holds the grid: index
                // 2 selects tab 2 and gListAusw[1].
                clsAuswertung.gAktAusw = index;
                tcAusw.SelectedIndex = index;
                header.Title = ((MibelixButton)spTB.Children[index]).ToolTip.ToString();
                mAktAuswData = clsAuswertung.gListAusw[clsAuswertung.gAktAusw - 1];
                tbUnten.Button("delete").Text = "Schließen";
                tbUnten.Button("save").IsEnabled = true;
                tbUnten.Button("change").IsEnabled = true;
                tbUnten.Button("delete").IsEnabled = true;
            }
            // Index 0 matches no evaluation button, so returning to the grid leaves all of them
            // unselected.
            SetButtonColor(index);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Neu();
        }
        #endregion

        #region Events aufbereiten
        /// <summary>
        /// Keys come from FillToolBar; "change" on the grid tab edits the stored record of the
        /// current row, otherwise the open evaluation in the active tab.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "neu":
                    Neu();
                    break;
                case "change":
                    if (tcAusw.SelectedIndex == 0)
                    {
                        int ID = Math.Abs(grdGespAusw.GetRowData(grdGespAusw.Row));
                        EditAuswertung(ID);
                    }
                    else EditAuswertung();
                    break;
                case "save":
                    Save();
                    break;
                case "delete":
                    Delete();
                    break;
                case "zusatz":
                    break;
            }
        }

        /// <summary>
        /// Builds one of two context menus: with bGesp the menu for the saved-evaluation grid,
        /// otherwise the menu for an open evaluation; bGrid decides whether it is attached to the
        /// grid or page, or to the bottom toolbar.
        /// </summary>
        private void ShowPopup(string key, MibelixContextMenu.PopupClickEvent clickEvent, bool bGrid = true, bool bGesp = true, bool Details = false)
        {
            MenuItem mi;
            MibelixContextMenu cm = new MibelixContextMenu(clickEvent);
            // With bGesp false the name check has no text to inspect and allows conversion.
            bool bCanStart = CanBeStartAuswertung(bGesp);

            if (bGesp)
            {
                bool bMultipleSel = (grdGespAusw.SelectedRows.Count > 1);
                cm.AddMenu("Öffnen", "load", !bMultipleSel);
                cm.AddMenu("Löschen", "delete");
                cm.AddMenu("Umbenennen", "rename", !bMultipleSel);
                // Conversion to a start evaluation is offered only for a standard record (positive
                // ID) whose name passes CanBeStartAuswertung; otherwise the menu offers conversion
                // back to a standard evaluation.
                if ((grdGespAusw.GetRowData(grdGespAusw.Row) > 0) & bCanStart) cm.AddMenu("In Startauswertung umwandeln", "saveStart", !bMultipleSel);
                else cm.AddMenu("In Standardauswertung umwandeln", "saveStandard", !bMultipleSel);
                if (bGrid) grdGespAusw.CtxMenu = cm.GetContextMenu;
                else tbUnten.SetContextMenu(cm.GetContextMenu);
            }
            else
            {

                cm.AddMenu("Neue Auswertung", "new");
                if (clsAuswertung.gListAusw.Count > 0) cm.AddMenu("Auswertung speichern", "save");
                if (bCanStart) cm.AddMenu("Als Startauswertung speichern", "saveStart");
                if (tcAusw.SelectedIndex == 0) cm.AddMenu("Auswertung laden", "load2");
                // The close submenu lists every evaluation button; key "close_2" refers to the
                // button and tab at position 2, which PopupClick passes to DeleteAuswertung.
                if (spTB.Children.Count > 2)
                {
                    cm.AddSeparator();
                    mi = cm.AddMenu("Auswertung schließen", "close");

                    for (int i = 1; i < spTB.Children.Count - 1; i++)
                    {
                        MibelixButton btn = (MibelixButton)spTB.Children[i];
                        cm.AddMenu(mi, btn.Content.ToString(), "close_" + i.ToString());
                    }
                }

                cm.AddSeparator();

                if (Details)
                {
                    cm.AddMenu("Umsatz-Details", "details");
                    cm.AddSeparator();
                    cm.AddMenu("Umsatz verschieben", "verschieben");
                    cm.AddSeparator();
                }
                else if (!bGesp)
                {
                    // Without explicit Details, the transaction detail and move entries appear
                    // only for these three variants; this reads mAktAuswData, which must be set in
                    // this branch.
                    if ((mAktAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.Bilanz) || (mAktAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.EinAusgaben) || (mAktAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.EinAusMehrKonten))
                    {
                        cm.AddMenu("Umsatz-Details", "details");
                        cm.AddSeparator();
                        cm.AddMenu("Umsatz verschieben", "verschieben");
                        cm.AddSeparator();
                    }
                }
                cm.AddMenu("Tabelle als csv exportieren", "csv");
                cm.AddSeparator();
                // Colour assignment is offered only when the option permits changing displayed
                // figures.
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DargestellteZahlenVeraendern, false))
                {
                    cm.AddMenu("Grafikfarbe zuordnen", "farbe");
                    cm.AddSeparator();
                }
                cm.AddMenu("Drucken", "druck");
                if (bGrid)
                {
                    // The menu is handed to the page in the active tab, so gAktAusw must point at
                    // an evaluation tab here.
                    TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
                    MibelixAuswPage ap = (MibelixAuswPage)ti.Content;
                    bool b = ap.IsImage();
                    ap.ShowPopup(cm.GetContextMenu);
                }
                else tbUnten.SetContextMenu(cm.GetContextMenu);
            }
        }

        /// <summary>
        /// Receives keys from menus built by ShowPopup and from the evaluation pages' own
        /// PopupClick event.
        /// </summary>
        private void PopupClick(string key)
        {
            switch (key)
            {
                case "load":
                    LoadAuswertung(Math.Abs(grdGespAusw.GetRowData(grdGespAusw.Row)));
                    break;
                case "delete":
                    Delete();
                    break;
                case "rename":
                    Rename();
                    break;
                // Save(false) passes bStart true, turning the selected record into a start
                // evaluation; "saveStandard" does the reverse.
                case "saveStart":
                    Save(false);
                    break;
                case "saveStandard":
                    Save(true);
                    break;
                case "new":
                    Neu();
                    break;
                case "save":
                    Save();
                    break;
                case "load2":
                    Reload();
                    break;
                case "druck":
                    Drucken();
                    break;
                case "csv":
                    ExportCSV();
                    break;
                case "farbe":
                    ShowColors();
                    break;
                case "details":
                    ShowUmsDetails();
                    break;
                case "verschieben":
                    Verschieben();
                    break;
                default:
                    // Close keys carry the tab position after a six-character prefix: "close_3"
                    // parses to 3 and closes the evaluation in tab 3; a non-numeric suffix is
                    // ignored.
                    if (key.IndexOf("close_") > -1)
                    {
                        int i = 0;
                        if (int.TryParse(key.Substring(6), out i))
                        {
                            DeleteAuswertung(i);
                        }
                    }
                    break;
            }
        }

        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            // From the toolbar, the grid menu is shown only while the grid tab is selected, and
            // the menu is attached to the toolbar.
            ShowPopup(key, clickEvent, false, (tcAusw.SelectedIndex == 0), false);
        }
        #endregion

        private void DetailsGridLoaded()
        {
            // Shades the caption row above the start evaluations after each grid load, because
            // rebuilding the grid would drop the colour.
            if (mStartAuswertungRow > -1) grdGespAusw.SetRowBackgroundColor(mStartAuswertungRow, Brushes.LightGray);
        }

        #region Methoden
        /// <summary>
        /// The keys given here are the ones tbUnten_Click and tbUnten.Button look up.
        /// </summary>
        private void FillToolBar()
        {
            tbUnten.Add("_Neu", "neu", "neu_auftrag");
            tbUnten.Add("_Ändern", "change", "Edit");
            tbUnten.Add("_Speichern", "save", "speichern");
            tbUnten.Add("_Löschen", "delete");
            tbUnten.AddPopup("_Mehr...", "zusatz");
        }

        /// <summary>
        /// Rebuilds the grid from every Daten record of either evaluation type, ordered by Typ then
        /// Titel, so standard evaluations come first and start evaluations follow; failures leave
        /// the grid as far as it got.
        /// </summary>
        private void ZeigeGespAuswertungen()
        {
            try
            {
                int i = 0;
                string s = "", su = "";
                string[] saCols;
                string[] sasu;
                bool bFirst = true;
                bool bStart = false;

                grdGespAusw.Init(MibelixDataGrid.eModus.Ausw_Gespeichert);
                string sql = "SELECT * FROM Daten WHERE Typ = " + ((int)(DataArt.GespAuswertung)).ToString() + " or Typ = " + ((int)(DataArt.StartAuswertung)).ToString() + " order by Typ, Titel";
                using (RecordSet rs = new RecordSet(sql, User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        s = rs.GetValue("Daten");
                        su = s.ToUpper();
                        if (!string.IsNullOrEmpty(s))
                        {
                            saCols = s.Split('\0');
                            sasu = su.Split('\0');
                            // Records with eleven or more fields are shown; shorter or empty ones
                            // are skipped because fields up to index 10 are read.
                            if (saCols.Length > 10)
                            {
                                if (bFirst)
                                {
                                    grdGespAusw.Rows = i + 1;
                                    // Before a start-evaluation record, a blank row (marker "1")
                                    // and a caption row (marker "2") are written, and the caption
                                    // row is remembered for shading; the flags tested here gate
                                    // that insertion.
                                    if ((rs.GetLong("Typ") == (int)DataArt.StartAuswertung) && (!bStart))
                                    {
                                        grdGespAusw.SetText(i, 0, "");
                                        grdGespAusw.SetText(i, 7, "1");
                                        ++i;
                                        grdGespAusw.Rows = i + 1;
                                        grdGespAusw.SetText(i, 0, "Grafik auf der Übersichtsseite");
                                        grdGespAusw.SetText(i, 7, "2");
                                        mStartAuswertungRow = i;
                                        ++i;
                                        grdGespAusw.Rows = i + 1;
                                    }
                                }

                                // Field mapping: 0 is the name, 10 the account, 2 the variant, 3
                                // the summary, and 9, 4 and 5 the period; clsAuswertung turns them
                                // into display text.
                                grdGespAusw.SetText(i, 0, saCols[0]);
                                grdGespAusw.SetText(i, 1, "öffnen");
                                grdGespAusw.SetText(i, 2, "ändern");
                                grdGespAusw.SetText(i, 3, clsAuswertung.GetKonto(saCols[10]));
                                grdGespAusw.SetText(i, 4, clsAuswertung.GetVariant(saCols[2]));
                                grdGespAusw.SetText(i, 5, clsAuswertung.GetZusammenfassung(saCols[3]));
                                grdGespAusw.SetText(i, 6, clsAuswertung.GetZeitraum(saCols[9], saCols[4], saCols[5]));
                                // Column 7 holds a row-type marker, "3" for start and "0" for
                                // standard, and the row data sign repeats it: record ID 12 of a
                                // start evaluation is stored as -12.
                                if (rs.GetLong("Typ") == (int)DataArt.StartAuswertung)
                                {
                                    grdGespAusw.SetText(i, 7, "3");
                                    grdGespAusw.SetRowData(i, -rs.GetLong("ID"));
                                }
                                else
                                {
                                    grdGespAusw.SetText(i, 7, "0");
                                    grdGespAusw.SetRowData(i, rs.GetLong("ID"));
                                }
                                ++i;
                            }
                        }
                        rs.MoveNext();
                    }
                }
                grdGespAusw.SetItemSource(false);
                // Damit das Grid anzeigt, dass es mindestens 1 Row gibt für die Datengrid-Schaltflächen, ruft man SetRow aus
                grdGespAusw.Row = 0;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the evaluation dialog; only result "OK" adds a tab. The form is closed afterwards,
        /// and any exception is swallowed.
        /// </summary>
        private void Neu()
        {
            try
            {
                frmAuswertung frm = new frmAuswertung(User.Db, User.Konten);
                frm.ShowDialog();

                string sResult = frm.Result;
                if (sResult == "OK")
                {
                    AddAuswertung(frm);
                    tbUnten.Button("delete").Text = "Schließen";
                }
                frm.Close();
            }
            catch { }
        }

        /// <summary>
        /// The list may already hold an identical evaluation, so the active data is re-read from
        /// the list at the returned position instead of kept from the form.
        /// </summary>
        private void AddAuswertung(frmAuswertung ausw)
        {
            mChart = ausw.GetChart();
            mAktAuswData = ausw.AuswertungData;
            if (string.IsNullOrEmpty(mAktAuswData.VariantenString)) mAktAuswData.VariantenString = ausw.AuswertungData.VariantenString;

            clsAuswertung.gAktAusw = AddAuswertungToList(ausw);

            mAktAuswData = clsAuswertung.gListAusw[clsAuswertung.gAktAusw - 1];

            tcAusw.SelectedIndex = clsAuswertung.gAktAusw;
            header.Title = ausw.AuswertungData.VariantenString;
            tbUnten.Button("save").IsEnabled = true;
        }

        /// <summary>
        /// Returns the tab position of the evaluation: an open one with equal VariantenString and
        /// AuswahlIDs is reused without a new tab; otherwise the data is appended and a button and
        /// tab are created at count plus one.
        /// </summary>
        private int AddAuswertungToList(frmAuswertung ausw)
        {
            int i = 0;
            foreach (AuswData ad in clsAuswertung.gListAusw)
            {
                i++;
                if (ad.VariantenString == ausw.AuswertungData.VariantenString)
                {
                    if (ad.AuswahlIDs == ausw.AuswertungData.AuswahlIDs)
                    {
                        header.Title = ((MibelixButton)spTB.Children[i]).ToolTip.ToString();
                        return i;
                    }
                }
            }
            i++;
            // An empty name becomes a numbered default: with two evaluations open, the new one is
            // "Neue Auswertung 3" at position 3.
            if (string.IsNullOrEmpty(ausw.AuswertungData.Name.Trim())) ausw.AuswertungData.Name = "Neue Auswertung " + i.ToString();
            clsAuswertung.gListAusw.Add(ausw.AuswertungData);

            AddAuswertungToToolBar(ausw, i);
            return i;
        }

        /// <summary>
        /// The button shows the name and the variant text as tooltip; Tag holds its position for
        /// btnGespAusw_Click.
        /// </summary>
        private void AddAuswertungToToolBar(frmAuswertung ausw, int Index)
        {
            MibelixButton btn = new MibelixButton();
            btn.Content = ausw.AuswertungData.Name;
            btn.ToolTip = ausw.AuswertungData.VariantenString;
            btn.Margin = new Thickness(1, 0, 0, 0);
            btn.BorderThickness = new Thickness(0, 0, 0, 0);
            btn.Height = 25;
            btn.Width = 160;
            btn.Tag = Index;
            btn.Style = (Style)FindResource("AuswertungSelectedStyle");
            btn.Click += new RoutedEventHandler(btnGespAusw_Click);
            btn.BorderBrush = brushSB;

            // Inserting at Index places the button before the last child: with children grid, A, B
            // and last, Index 3 lands between B and the last child.
            spTB.Children.Insert(Index, btn);
            ResizeButtons();

            // The tab is inserted at the same position as the button, which keeps the
            // button-tab-list alignment the other methods rely on.
            AddAuswertungToTabControl(ausw, Index);
            SetButtonColor(Index);
        }

        private void AddAuswertungToTabControl(frmAuswertung ausw, int Index)
        {
            TabItem ti = new TabItem();
            MibelixAuswPage ap = new MibelixAuswPage(mChart, ausw.Data, ausw.AuswertungData, Index, User.Konten, User.Kategorien);
            ap.DB = User.Db;
            // The handler looks up the tab's current position when the event fires rather than
            // using the index given at creation, so it stays right after earlier tabs are closed.
            ap.AuswertungChanged += (idx, tip) => AuswertungChanged(tcAusw.Items.IndexOf(ti), tip);
            ap.ShowUmsDetails += new MibelixAuswPage.ShowUmsDetailsEventHandler(ShowUmsDetails);
            ap.Popup += new MibelixAuswPage.PopupDel(ShowAuswertungPopup);
            ap.PopupClick += new MibelixAuswPage.PopupClickEvent(PopupClick);

            ti.Content = ap;

            tcAusw.Items.Insert(Index, ti);
        }

        /// <summary>
        /// Marks the button at position tag with a white background and border and resets all other
        /// evaluation buttons to brushSB.
        /// </summary>
        private void SetButtonColor(int tag)
        {

            for (int i = 1; i < spTB.Children.Count - 1; i++)
            {
                MibelixButton btn = spTB.Children[i] as MibelixButton;
                if (btn != null)
                {
                    if (i == tag)
                    {
                        btn.Background = System.Windows.Media.Brushes.White;
                        btn.BorderThickness = new Thickness(1);
                    }
                    else
                    {
                        btn.Background = brushSB;
                        btn.BorderThickness = new Thickness(0);
                    }
                }
            }
        }

        /// <summary>
        /// Spreads the header width, less 190, over the current tab count (grid tab included) and
        /// only ever narrows buttons: width 990 with 6 tabs gives 800/6, about 133, below 160, so
        /// buttons shrink; with 4 tabs, 200 leaves them unchanged.
        /// </summary>
        private void ResizeButtons()
        {
            double dW = 0;
            int i = 0;
            int iItems = tcAusw.Items.Count;
            // Alle Schaltflächen auf neue Größe setzen
            dW = (header.ActualWidth - 190) / iItems;
            if (dW < 160)
            {
                for (i = 1; i < spTB.Children.Count - 1; i++)
                {
                    MibelixButton btn = spTB.Children[i] as MibelixButton;
                    btn.Width = dW;
                }
            }
        }

        /// <summary>
        /// Index is the tab's current position, which is also the button's current position.
        /// </summary>
        private void AuswertungChanged(int Index, string ToolTip)
        {
            // Button and tab positions are kept equal, so the tab position indexes spTB directly.
            Button btn = (Button)spTB.Children[Index];
            btn.ToolTip = ToolTip;
        }

        /// <summary>
        /// Forwards moving transactions to the page in the active tab; gAktAusw must point at an
        /// evaluation tab.
        /// </summary>
        private void Verschieben()
        {
            TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
            MibelixAuswPage ap = (MibelixAuswPage)ti.Content;
            ap.VerschiebenUms();
        }

        /// <summary>
        /// Reads the current row, its ID and the row count from the active page and opens the
        /// detail view for them.
        /// </summary>
        private void ShowUmsDetails()
        {
            TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
            MibelixAuswPage ap = (MibelixAuswPage)ti.Content;

            int row = ap.Row;
            int ID = ap.ID;
            int rows = ap.Rows;
            ShowUmsDetails(row, rows, ID);
        }

        private void ShowUmsDetails(int Row, int Rows, int ID)
        {
            // MoveDetails is passed as callback so the detail view can step through rows of the
            // active page.
            clsForms.ShowUmsDetails(MoveDetails, ID, Row, Rows);
        }

        void ShowAuswertungPopup(MibelixContextMenu.PopupClickEvent clickEvent, bool Details)
        {
            ShowPopup("", clickEvent, true, false, Details);
        }

        /// <summary>
        /// Asks the active page to select the next or previous row; pos receives the new row and
        /// the return value is the row count.
        /// </summary>
        private int MoveDetails(bool up, out int pos)
        {
            int rows = 0;
            int row = 0;

            TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
            MibelixAuswPage ap = (MibelixAuswPage)ti.Content;
            ap.SelectUms(up, ref row, ref rows);
            pos = row;
            return rows;
        }
        #endregion

        /// <summary>
        /// Starts in-place editing of the name cell; grdAfterEdit then writes the new name into the
        /// record.
        /// </summary>
        private void Rename()
        {
            grdGespAusw.BeginEdit(grdGespAusw.Row, 0);
        }

        /// <summary>
        /// On the grid tab this deletes stored records; on an evaluation tab it closes the open
        /// evaluation.
        /// </summary>
        private void Delete()
        {
            if (tcAusw.SelectedIndex == 0) DeleteGespAuswertung();
            else DeleteAuswertung();
        }

        /// <summary>
        /// Every selected row data is a record ID, negative for start evaluations, so the absolute
        /// value is deleted; the grid is rebuilt afterwards.
        /// </summary>
        private void DeleteGespAuswertung()
        {
            var lstIDs = grdGespAusw.SelectedRows;
            if (lstIDs.Count < 1) return;

            int row = grdGespAusw.Row;
            string sMessage = grdGespAusw.GetText(row, 0);
            if (MessageBox.Show("Möchten Sie die Auswertung mit Name '" + sMessage + "' wirklich löschen?", "Gespeicherte Auswertung löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // Every selected row is deleted, while the confirmation shows the name of the
                // current row.
                for (int i = 0; i < lstIDs.Count; i++)
                {
                    int id = Math.Abs(lstIDs[i]);
                    User.Db.Execute("Delete from Daten where ID = " + id.ToString());
                }
                ZeigeGespAuswertungen();
            }
        }

        /// <summary>
        /// ID is a tab position, as from a "close_n" key; 0 means the selected tab. Positions start
        /// at 1, so the list entry is at position minus one.
        /// </summary>
        private void DeleteAuswertung(int ID = 0)
        {
            // Index des Buttons: in Methode bestimmen
            int iIndex = tcAusw.SelectedIndex;
            if (ID > 0) iIndex = ID;
            bool bDelete = false;

            mAktAuswData = clsAuswertung.gListAusw[iIndex - 1];
            // Unsaved changes prompt for saving; Yes closes only if the save succeeds, No closes
            // anyway. Loaded, unchanged evaluations close without asking.
            if (mAktAuswData.IsDirty)
            {
                mbDelete = true;
                // Nachfrage: Änderungen speichern
                if (MessageBox.Show("Ihre Änderungen gehen verloren. Möchten Sie die Auswertung zunächst speichern?", "Auswertung löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    bDelete = Save();
                else bDelete = true;
            }
            else if (mAktAuswData.IsLoaded) bDelete = true;
            else if (tbUnten.Button("delete").Text != "Schließen")
            {
                MibelixButton b = spTB.Children[iIndex] as MibelixButton;
                string sContent = b.Content.ToString();

                if (MessageBox.Show("Möchten Sie die Auswertung '" + sContent + "' wirklich löschen?",
                    "Auswertung löschen",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes) bDelete = true;
            }
            else if (tbUnten.Button("delete").Text == "Schließen") bDelete = true;

            mbDelete = false;
            if (bDelete)
            {
                // Button, list entry and tab are removed at matching positions, keeping all three
                // aligned.
                spTB.Children.RemoveAt(iIndex);
                clsAuswertung.gListAusw.RemoveAt(iIndex - 1);
                tcAusw.Items.RemoveAt(iIndex);
                // If other evaluations remain, the first one becomes active and tags are
                // renumbered; otherwise the page returns to the grid tab and the button text
                // reverts to "Löschen".
                if (tcAusw.Items.Count > 1)
                {
                    clsAuswertung.gAktAusw = 1;
                    mAktAuswData = clsAuswertung.gListAusw[0];
                    tcAusw.SelectedIndex = 1;
                    RetagButtons();
                }
                else
                {
                    btnGespAusw_Click(null, null);
                    tbUnten.Button("delete").Text = "Löschen";
                    header.Title = "";
                }
            }
        }

        /// <summary>
        /// Renumbers Tag on every child but the last to its position: after closing tab 2 of 3, the
        /// former third button gets tag "2", so its click selects the right tab.
        /// </summary>
        private void RetagButtons()
        {
            for (int i = 0; i < spTB.Children.Count - 1; i++)
            {
                MibelixButton btn = (MibelixButton)spTB.Children[i];
                btn.Tag = i.ToString();
            }
        }

        /// <summary>
        /// Reloads the evaluation in the active tab; gAktAusw must point at an evaluation tab.
        /// </summary>
        private void Reload()
        {
            TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
            MibelixAuswPage ap = (MibelixAuswPage)ti.Content;
            ap.ReloadAuswertung();
        }

        /// <summary>
        /// Exports the grid on tab 0, otherwise the table of the active evaluation.
        /// </summary>
        private void ExportCSV()
        {
            if (tcAusw.SelectedIndex == 0) grdGespAusw.ExportCSV(false);
            else
            {
                TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
                MibelixAuswPage ap = (MibelixAuswPage)ti.Content;
                ap.ExportCSV();
            }
        }

        /// <summary>
        /// Opens colour assignment for the active evaluation; gAktAusw must point at an evaluation
        /// tab.
        /// </summary>
        private void ShowColors()
        {
            TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
            MibelixAuswPage ap = (MibelixAuswPage)ti.Content;
            ap.ShowColors();
        }

        /// <summary>
        /// bStandard is inverted into a start flag. On the grid tab, existing start records are
        /// first set back to standard, then the selected record gets the requested type; on an
        /// evaluation tab, loaded and new evaluations take different paths.
        /// </summary>
        private bool Save(bool bStandard = true)
        {
            if (tcAusw.SelectedIndex == 0)
            {
                ChangeStartAuswertungFlag();
                SaveStartAuswertung(!bStandard);
                return true;
            }
            else
            {
                if (mAktAuswData.IsLoaded)
                {
                    return SaveLoadedAuswertung(!bStandard);
                }
                else
                {
                    // Returns false for a new evaluation when the save was cancelled.
                    // Only a successful save clears IsDirty.
                    bool bSaved = SaveNewAuswertung(!bStandard);
                    if (bSaved) mAktAuswData.IsDirty = false;
                    return bSaved;
                }
            }
        }

        /// <summary>
        /// Returns false when the text contains "Kategorien", "Buchungen", "Empfänger" or
        /// "Umsätze": a grid row named "Umsätze je Monat" cannot become a start evaluation.
        /// </summary>
        private bool CanBeStartAuswertung(bool bGesp)
        {
            string s = "";
            if (bGesp)
            {
                int row = grdGespAusw.Row;
                s = grdGespAusw.GetText(row, 0);
            }
            else
            {

            }
            if (s.IndexOf("Kategorien") > -1) return false;
            else if (s.IndexOf("Buchungen") > -1) return false;
            else if (s.IndexOf("Empfänger") > -1) return false;
            else if (s.IndexOf("Umsätze") > -1) return false;

            return true;
        }

        /// <summary>
        /// Sets Typ of the selected row's record to start (2) or standard (1) and rebuilds the
        /// grid; a row without ID changes nothing.
        /// </summary>
        private void SaveStartAuswertung(bool bStart)
        {
            int ID = Math.Abs(grdGespAusw.GetRowData(grdGespAusw.Row));
            if (ID > 0)
            {
                using (RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE ID = " + ID.ToString(), User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        if (bStart) rs.SetLong("Typ", (int)DataArt.StartAuswertung);
                        else rs.SetLong("Typ", (int)DataArt.GespAuswertung);
                        rs.Update();
                    }
                    ZeigeGespAuswertungen();
                }
            }
        }

        /// <summary>
        /// Finds the record by current name; if neither that nor the stored ID gives a record, it
        /// tries the name from before the last edit.
        /// </summary>
        private bool SaveLoadedAuswertung(bool bStart)
        {
            int iID = AuswertungExists(mAktAuswData.Name, bStart, false);
            if ((iID < 1) && (mAktAuswData.ID < 1))
            {
                if (!string.IsNullOrEmpty(mName)) iID = AuswertungExists(mName, bStart, false);
                if (iID < 0)
                {
                    MessageBox.Show("Konnte die gespeicherte Auswertung nicht ermitteln", "Auswertung speichern");
                    return false;
                }
            }
            mName = "";
            if (mAktAuswData.ID < 1) mAktAuswData.ID = iID;

            frmAuswSave frm = new frmAuswSave();
            frm.ShowDialog();
            // The dialog result must be true to continue. Option 0
            // means overwrite under the current name.
            if (frm.DialogResult != true) return false;
            else
            {
                bool bOverwrite = (frm.Option == 0);
                string sName = "";
                if (bOverwrite) sName = mAktAuswData.Name;
                else
                {
                    // Save-as: the user names a copy; an empty name cancels.
                    sName = GetAuswertungName(ref bOverwrite);
                    if (string.IsNullOrEmpty(sName)) return false;
                }
                return SaveAuswertung(bStart, sName);
            }
        }

        /// <summary>
        /// A new evaluation saved as start is written under its current name, checking for an
        /// existing start record of that name; a standard save asks for a name, and an empty answer
        /// cancels.
        /// </summary>
        private bool SaveNewAuswertung(bool bStart)
        {
            bool bOverwrite = false;
            string sName = mAktAuswData.Name;
            if (!mAktAuswData.IsLoaded)
            {
                if (bStart)
                {
                    int iID = AuswertungExists(mAktAuswData.Name, true, true);
                    bOverwrite = (iID > 0);
                }
                else
                {
                    sName = GetAuswertungName(ref bOverwrite);
                    if (string.IsNullOrEmpty(sName)) return false;
                }
            }
            return SaveAuswertung(bStart, sName);
        }

        /// <summary>
        /// Resets every record of type start to standard before a new start evaluation is set in
        /// SaveStartAuswertung.
        /// </summary>
        private void ChangeStartAuswertungFlag()
        {
            using (RecordSet rs = new RecordSet("select * from Daten where Typ = " + (int)DataArt.StartAuswertung, User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    rs.SetLong("Typ", (int)DataArt.GespAuswertung);
                    rs.MoveNext();
                }
                rs.Update();
            }
        }

        /// <summary>
        /// The form is constructed with the data, type and name but never shown; only its Result
        /// after construction is read, and "OK" counts as saved.
        /// </summary>
        private bool SaveAuswertung(bool bStart, string sName)
        {
            frmAuswertung frm = new frmAuswertung(mAktAuswData, bStart, sName);
            bool b = frm.Result == "OK";
            frm.Close();

            if (b)
            {
                ZeigeGespAuswertungen();
                // While DeleteAuswertung closes this evaluation, the button is left alone because
                // it is removed right after.
                if (!mbDelete)
                {
                    ((MibelixButton)spTB.Children[clsAuswertung.gAktAusw]).Content = sName;
                    mAktAuswData.IsDirty = false;
                }
            }
            return b;
        }

        /// <summary>
        /// Asks for a name with the current name as default; an empty answer returns "". An
        /// existing name must be confirmed for overwrite, and the found ID, or 0 for a new name, is
        /// stored in mAktAuswData.ID.
        /// </summary>
        private string GetAuswertungName(ref bool bOverwrite)
        {
            string sName = MibelixOption.InputBox("Auswertung speichern", "Wie möchten Sie diese Auswertung nennen?", mAktAuswData.Name);
            if (string.IsNullOrEmpty(sName)) return "";
            else
            {
                int iID = AuswertungExists(sName, false, false);
                if (iID > 0)
                {
                    if (MessageBox.Show("Eine Auswertung mit dem Namen " + sName + " existiert bereits.\r\nMöchten Sie diese überschreiben ? ",
                        "Auswertung speichern", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return "";
                }
                bOverwrite = true;
                mAktAuswData.ID = iID;
                return sName;
            }
        }

        /// <summary>
        /// Returns the ID of the first record titled sName, or 0 when none exists; single quotes
        /// are doubled for SQL, so "Konto's" becomes "Konto''s". bCheckStart restricts the match to
        /// the type chosen by bStart.
        /// </summary>
        private int AuswertungExists(string sName, bool bStart, bool bCheckStart)
        {
            StringBuilder sb = new StringBuilder("Select * from Daten where Titel = '" + (sName ?? "").Replace("'", "''") + "'");
            int id = 0;
            if (bCheckStart)
            {
                if (bStart) sb.Append(" and Typ = " + (int)DataArt.StartAuswertung);
                else sb.Append(" and Typ = " + (int)DataArt.GespAuswertung);
            }
            using (RecordSet rs = new RecordSet(sb.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF) id = rs.GetLong("ID");
            }
            return id;
        }

        /// <summary>
        /// The "Load" form loads the stored record without a dialog; on success the evaluation is
        /// marked loaded and unchanged before it is added, otherwise, if verbose, a no-transactions
        /// message is shown.
        /// </summary>
        private void LoadAuswertung(int ID, bool verbose = true)
        {
            try
            {
                frmAuswertung frm = new frmAuswertung(User.Db, "Load", ID);
                string sResult = frm.Result;

                if (sResult == "OK")
                {
                    frm.AuswertungData.IsDirty = false;
                    frm.AuswertungData.IsLoaded = true;
                    // Aus wirklich geladen
                    AddAuswertung(frm);
                    tbUnten.Button("delete").Text = "Schließen";
                }
                else if (verbose) System.Windows.Forms.MessageBox.Show("In diesem Zeitraum gibt es keine Umsätze!", "Lade Auswertung");
                frm.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "LoadAuswertung");
            }
        }

        /// <summary>
        /// Opens the stored settings string of record ID in the dialog; on OK the grid name cell is
        /// updated and the evaluation is opened as a loaded, unchanged tab.
        /// </summary>
        private void EditAuswertung(int ID)
        {
            try
            {
                // Aktuelle Auswertungsdaten holen
                using (RecordSet rs = new RecordSet("Select * from daten where ID = " + ID, User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        string s = rs.GetValue("Daten");
                        frmAuswertung frm = new frmAuswertung(User.Db, s, ID);
                        frm.ShowDialog();

                        string sResult = frm.Result;

                        if (sResult == "OK")
                        {
                            frm.AuswertungData.IsDirty = false;
                            frm.AuswertungData.IsLoaded = true;
                            grdGespAusw.SetText(grdGespAusw.Row, 0, frm.AuswertungData.Name);
                            AddAuswertung(frm);
                            tbUnten.Button("delete").Text = "Schließen";
                            frm.DoClose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "ChangeAuswertung");
            }
        }

        /// <summary>
        /// Edits the active open evaluation in place: the old name is kept in mName, and on OK the
        /// data is marked dirty, the page is updated with the new chart and data, and the button
        /// shows the new name.
        /// </summary>
        private void EditAuswertung()
        {
            if (mAktAuswData == null) return;
            mName = mAktAuswData.Name;
            frmAuswertung frm = new frmAuswertung(mAktAuswData, User.Db);
            frm.ShowDialog();
            string sResult = frm.Result;

            if (sResult == "OK")
            {
                frm.AuswertungData.IsDirty = true;
                mAktAuswData = frm.AuswertungData;

                mChart = frm.GetChart();
                TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
                MibelixAuswPage ap = (MibelixAuswPage)ti.Content;
                ap.UpdateAuswertung(mAktAuswData, frm.GetChart(), frm.Data);
                frm.Close();
                ((MibelixButton)spTB.Children[clsAuswertung.gAktAusw]).Content = mAktAuswData.Name;
            }
        }

        private void MibelixPageBase_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void MibelixPageBase_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
