/*
 * A WPF window that lists batch orders (Sammelaufträge) from the database, shows the single orders
 * of the chosen batch in a detail grid, and lets the user copy, delete, print or export batches,
 * or take single orders over into the batch held in clsSammel.gAktSammelID. The constructor fixes
 * the mode, and Init builds the toolbar for that mode. Changes to the account or type box call
 * ZeigeDaten, which takes its query from GetSQL, fills grdDaten and loads the first batch's single
 * orders into grdDetails. Clicks on either grid set bSammelTable, which decides whether printing
 * and the toolbar popup work on batches or on single orders. mSammelID and the static clsSammel
 * fields are state shared across these steps.
 */
namespace Mibelix.Banco.Exe.Forms
{
    using Mibelix.Banco.Controls;
    using Mibelix.Banco.DockControls;
    using Mibelix.Banco.Db;
    using Mibelix.Banco.Exe.Pages;
    using Mibelix.Banco.Grids;
    using Mibelix.Banco.Option;
    using Mibelix.Banco.Procs;
    using Mibelix.Banco.Serialize;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Global = Mibelix.Banco.Exe.Global;

    /// <summary>
    /// Interaktionslogik für frmSammelSent.xaml
    /// </summary>
    public partial class frmSammelSent : MibelixFormBase
    {
        /// <summary>
        /// Result of the last ZeigeDaten query, kept so DruckSammel can hand it to the clsSammel
        /// print routines.
        /// </summary>
        private RecordSet rsSammel;
        /// <summary>
        /// Picks the toolbar buttons, the query branch in GetSQL and what "Übernehmen" does in
        /// CopyEinzel.
        /// </summary>
        private clsSammel.eSammelSentModus mModus = clsSammel.eSammelSentModus.Nothing;
        /// <summary>
        /// Taken from Global.CurrentPage by every constructor except the ID one, so it stays null
        /// there; CopyEinzel checks it before refreshing the page.
        /// </summary>
        private pageSammelauftraege pg = null;
        /// <summary>
        /// The batch whose single orders are shown; set from grid clicks and reloads, and briefly
        /// reused by CopyEinzel as the argument for UpdateSammelGrid.
        /// </summary>
        private int mSammelID = 0;
        /// <summary>
        /// Picks cboTyp index 0 when true and 1 when false in Open and Sent modes, and is passed to
        /// ZeigeEinzelDaten in ZeigeDaten.
        /// </summary>
        private bool bGutschrift = true;
        /// <summary>
        /// True after a click in the batch grid, false after a click in the detail grid; Drucken
        /// and tbUnten_Popup branch on it.
        /// </summary>
        private bool bSammelTable = true;
        /// <summary>
        /// Search text with single quotes stripped, shared by FilterRS and SelectFoundRows.
        /// </summary>
        private string mSearchText = "";
        /// <summary>
        /// Set only by the Open-mode constructor; Init then shows the dock header panel.
        /// </summary>
        private bool bSHowDockHeader = false;
        /// <summary>
        /// Set after copies and takeovers and exposed through Changed, so the caller can tell
        /// whether data was altered.
        /// </summary>
        private bool bChanged = false;
        /// <summary>
        /// Tracks whether a Shift key is down in the search box, kept by the KeyDown and KeyUp
        /// handlers.
        /// </summary>
        private bool bShift = false;
        /// <summary>
        /// Makes the next GetSQL call query only mSammelID; GetSQL clears it, so later loads use
        /// the normal filters.
        /// </summary>
        private bool bFirstShow = false;

        #region Constructor
        /// <summary>
        /// Leaves the mode at Nothing, the management view of sent batches.
        /// </summary>
        public frmSammelSent()
        {
            InitializeComponent();
            pg = (pageSammelauftraege)Global.CurrentPage;
            Init();
        }

        /// <summary>
        /// The caller picks the mode; bGut chooses the type preset for Open and Sent.
        /// </summary>
        public frmSammelSent(clsSammel.eSammelSentModus modus, bool bGut = true)
        {
            InitializeComponent();
            mModus = modus;
            bGutschrift = bGut;
            pg = (pageSammelauftraege)Global.CurrentPage;
            Init();
        }

        /// <summary>
        /// Opens in Open mode with the dock header visible.
        /// </summary>
        public frmSammelSent(bool bGut = true)
        {
            InitializeComponent();
            mModus = clsSammel.eSammelSentModus.Open;
            bGutschrift = bGut;
            bSHowDockHeader = true;
            pg = (pageSammelauftraege)Global.CurrentPage;
            Init();
        }

        /// <summary>
        /// Shows one sent batch by its ID in Auftrag mode; bFirstShow makes the first query return
        /// just that batch.
        /// </summary>
        public frmSammelSent(int ID)
        {
            InitializeComponent();
            mModus = clsSammel.eSammelSentModus.Auftrag;
            mSammelID = ID;
            bFirstShow = true;
            Init();
        }
        #endregion

        #region Properties
        public bool Changed
        {
            get { return bChanged; }
        }
        #endregion

        /// <summary>
        /// Must run after InitializeComponent, because it reads and configures the named controls.
        /// </summary>
        private void Init()
        {
            this.Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.RahmenUmrandung);
            tbUnten.Background = this.Background;

            // With a header the dock control gets both panels; otherwise the header panel is
            // collapsed.
            if (bSHowDockHeader)
                sammel.Init(spDock, spHeader);
            else
            {
                sammel.Init(spDock);
                spHeader.Visibility = Visibility.Collapsed;
            }
            sammel.MenuClick += this.MenuClick;

            // Fills the account box; index 0 of it means no account filter in GetSQL.
            User.Konten.Anzeige(cboKonto, true);
            switch (mModus)
            {
                // The management view gets copy, print and delete but no "ok" button, so taking
                // single orders over is not offered here.
                case clsSammel.eSammelSentModus.Nothing:
                    tbUnten.Add("als Vorlage verwenden", "copy", "zusatz");
                    tbUnten.Add("Drucken", "druck", "druck", "Markierte Sammelaufträge Drucken");
                    tbUnten.Add("Löschen", "delete", "delete", "Markierte Sammelaufträge entfernen");
                    this.Title = "Gesendete Sammelaufträge verwalten";
                    cboKonto.SelectedIndex = 0;
                    break;
                case clsSammel.eSammelSentModus.Open:
                case clsSammel.eSammelSentModus.Sent:
                    tbUnten.Add("Übernehmen", "ok", "ok", "Markierte Aufräge zu Sammelauftrag hinzufügen");
                    tbUnten.Add("als Vorlage verwenden", "copy", "zusatz");
                    tbUnten.Add("Drucken", "druck", "druck", "Markierte Sammelaufträge Drucken");
                    tbUnten.Add("Löschen", "delete", "delete", "Markierte Sammelaufträge entfernen");
                    if (mModus == clsSammel.eSammelSentModus.Sent)
                        this.Title = "Einzelaufträge aus gesendeten Sammelaufträgen übernehmen";
                    else
                        this.Title = "Einzelaufträge aus offenen Sammelaufträgen übernehmen";

                    cboKonto.SelectedIndex = 0;
                    // Presets the order type from bGutschrift and then hides the box, so the user
                    // cannot switch types in these modes.
                    cboTyp.SelectedIndex = (bGutschrift ? 0 : 1);
                    cboTyp.Visibility = Visibility.Hidden;
                    break;
                case clsSammel.eSammelSentModus.Auftrag:
                    tbUnten.Add("Drucken", "druck", "druck", "Markierte Sammelaufträge Drucken");
                    this.Title = "Gesendete Sammelauftrag anzeigen";
                    cboKonto.SelectedIndex = 0;
                    // Auftrag mode hides the search area and pulls the dock control up 120 pixels
                    // with a negative top margin to fill the gap.
                    grdSuche.Visibility = Visibility.Collapsed;
                    sammel.Margin = new Thickness(0, -120, 0, 0);
                    break;

            }
            // The "Mehr..." popup and the close button are added in every mode.
            tbUnten.AddPopup("_Mehr...", "zusatz", "Klicken Sie hier für weitere Funktionen ...");
            tbUnten.Add("Schließen", "cancel");
        }


        /// <summary>
        /// Handles "tabelle" clicks from the dock control by opening the column options of the
        /// batch or detail grid; the header key does nothing.
        /// </summary>
        private void MenuClick(String Key, String Changed)
        {
            if (Key == "header" && Changed == "tabelle")
            {
            }
            else if (Key == "sammel" && Changed == "tabelle")
            {
                grdDaten.ZeigeOptions();
            }
            else if (Key == "einzel" && Changed == "tabelle")
            {
                grdDetails.ZeigeOptions();
            }
        }

        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ZeigeDaten();
        }

        private void cboTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ZeigeDaten();
        }

        /// <summary>
        /// A batch-grid click makes batch level the target of printing and popups, and ignores rows
        /// whose ID is 0.
        /// </summary>
        private void grdDaten_GridClicked(int Row, int ID)
        {
            bSammelTable = true;
            grdDetails.CollapseOptions();
            if (ID == 0) return;
            mSammelID = ID;
            // With several batches selected, their details are shown together; with one, its
            // single orders are loaded and either all selected or, while search text is present,
            // only the matching ones.
            if (grdDaten.SelectedRows.Count > 1)
                clsSammel.ZeigeSammelDetails(grdDaten, grdDetails, false, cboTyp.SelectedIndex);
            else
            {
                clsSammel.ZeigeEinzelDaten(grdDetails, ID, true);
                if (String.IsNullOrEmpty(txtSuche.Text.Trim()))
                    grdDetails.SelectAll();
                else
                    SelectFoundRows();

                EnableButtons(grdDetails.Rows > 0);
            }
        }

        /// <summary>
        /// Grows grdDaten one row per record and stores each batch ID as row data. It then selects
        /// row 0, makes its ID mSammelID and loads that batch's single orders. Any exception is
        /// swallowed, which leaves the grids as they were filled so far.
        /// </summary>
        private void ZeigeDaten()
        {
            try
            {
                grdDaten.Init(MibelixGridBase.eModus.SammelSent);
                String strSql = GetSQL();
                rsSammel = new RecordSet(strSql, User.Db);
                rsSammel.MoveFirst();
                int i = 0;
                while (!rsSammel.EOF)
                {
                    grdDaten.Rows = i + 1;
                    grdDaten.SetText(i, "Sende-Datum", rsSammel.GetValue("Datum"));
                    grdDaten.SetText(i, "Name", rsSammel.GetValue("Name"));
                    grdDaten.SetText(i, "Aufträge", rsSammel.GetLong("Anzahl").ToString());
                    grdDaten.SetText(i, "Betrag", rsSammel.GetValue("Betrag"));
                    // The execution date falls back to the send date when AusfDatum is empty.
                    if (String.IsNullOrEmpty(rsSammel.GetValue("AusfDatum")))
                        grdDaten.SetText(i, "Ausführungs-Datum", rsSammel.GetValue("Datum"));
                    else
                        grdDaten.SetText(i, "Ausführungs-Datum", rsSammel.GetValue("AusfDatum"));
                    grdDaten.SetText(i, "Turnus", rsSammel.GetLong("Turnus").ToString());
                    grdDaten.SetText(i, "Gläubiger-ID", rsSammel.GetValue("GläubigerID"));
                    grdDaten.SetText(i, "Sequenz", rsSammel.GetValue("Sequenz"));
                    grdDaten.SetRowData(i, rsSammel.GetLong("ID"));
                    i++;
                    rsSammel.MoveNext();
                }
                grdDaten.SetItemSource(false);
                grdDaten.Row = 0;
                int rid = grdDaten.GetRowData(0);
                mSammelID = rid;
                clsSammel.ZeigeEinzelDaten(grdDetails, rid, bGutschrift);

                // The mandate reference column is shown only for type index 1 and hidden for index
                // 0.
                Visibility vis = cboTyp.SelectedIndex == 0 ? Visibility.Hidden : Visibility.Visible;
                grdDetails.SetColumnVisibility("Mandatsreferenz", vis);

                // Outside the management view, all single orders start selected so "Übernehmen"
                // takes the whole batch by default.
                if (mModus != clsSammel.eSammelSentModus.Nothing)
                    grdDetails.SelectAll();
            }
            catch { }
        }

        /// <summary>
        /// Builds the batch query from the type, account and mode. Example: Open mode, type index
        /// 1, account with KontoID 3 and current batch 12 gives the second Kennung group, then "and
        /// KontoID = 3 and Status = 0 and ID &lt;&gt; 12", then the Typ clause.
        /// </summary>
        private String GetSQL()
        {
            String sql = "Select * from Sammelaufträge where ";
            // First call after the ID constructor: return only that batch and clear the flag.
            if (bFirstShow)
            {
                bFirstShow = false;
                sql += "ID = " + mSammelID;
                return sql;
            }
            // Index 0 and index 1 each select a fixed group of Kennung codes; any other index,
            // such as -1 before a selection, adds no type condition.
            switch (cboTyp.SelectedIndex)
            {
                case 0:
                    sql += "(Kennung = 'HKSUB' OR Kennung = 'HKTSE' OR Kennung = 'HKCME' OR Kennung = 'HKCCM' OR Kennung = 'HKIPM') ";
                    break;
                case 1:
                    sql += "(Kennung = 'HKSLA' OR Kennung = 'HKSLE' OR Kennung = 'HKDME' OR Kennung = 'HKBME' OR Kennung = 'HKDMC') ";
                    break;
                default:
                    break;
            }


            // Adds the joining "and" only when a Kennung clause was written; the account clause
            // carries its own trailing "and".
            sql += (sql.IndexOf("Kennung") > 0 ? "and " : "");
            if (cboKonto.SelectedIndex > 0)
            {
                KontoDaten konto = cboKonto.SelectedItem as KontoDaten;
                if (konto != null)
                    sql += " KontoID = " + konto.KontoID + " and ";
            }

            // Open lists batches with status 0 except the current target batch, Auftrag lists the
            // one batch, and Sent and Nothing list status 1 or 4.
            if (mModus == clsSammel.eSammelSentModus.Open)
                sql += " Status = 0 and ID <> " + clsSammel.gAktSammelID;
            else if (mModus == clsSammel.eSammelSentModus.Auftrag)
                sql += "  ID = " + mSammelID;
            else sql += " (Status = 1 or Status = 4)";

            sql += " and (Typ = 0 or Typ = 1  or Typ = 16) ";
            if (mModus == clsSammel.eSammelSentModus.Open)
            {
                // Under the four-eyes rule, Open mode lists only batches whose signature contains
                // this user's "UserBuch~" marker or is empty; single quotes in the user name are
                // doubled before being placed in the SQL literal.
                if (User.Is4AugenPrinzip)
                {
                    string Ex = "UserBuch~" + User.UserName;
                    sql += " and (Signatur like '%" + Ex.Replace("'", "''") + "%' or Signatur = '')";
                }
            }
            return sql;
        }

        /// <summary>
        /// Reads the current page again instead of using the field, and forwards the ID to its
        /// UpdateEinzel when the page is present.
        /// </summary>
        private void UpdateEinzel(int ID)
        {
            pageSammelauftraege pg = (pageSammelauftraege)Global.CurrentPage;
            if (pg != null)
            {
                pg.UpdateEinzel(ID);
            }
        }

        /// <summary>
        /// The "zusatz" key opens the popup through tbUnten_Popup, so a click on it does nothing
        /// here.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "copy":
                    Copy();
                    break;
                case "druck":
                    Drucken();
                    break;
                case "delete":
                    Delete();
                    break;
                case "cancel":
                    Close();
                    break;
                case "ok":
                    CopyEinzel();
                    break;
                case "zusatz":
                    break;
            }
        }

        /// <summary>
        /// Copies each selected batch through clsSammel.CopySammel and counts the copies that
        /// return a positive value. The page is refreshed only if at least one succeeded.
        /// </summary>
        private void Copy()
        {
            List<int> lstRows = grdDaten.SelectedRows;
            if (lstRows.Count == 0) return;
            int i = 0;
            foreach (int nKey in lstRows)
            {
                if (clsSammel.CopySammel(nKey, "", "") > 0) i++;
            }
            bChanged = true;
            if (i > 0)
                Global.CurrentPage.Aktualisiere();
            // The message switches between singular and plural on the count of successful copies.
            String strText = (i == 1 ? "Der Sammelauftrag wurde kopiert und zu den offenen Sammelaufträgen hinzugefügt" : i.ToString() + " Sammelaufträge wurde kopiert und zu den offenen Sammelaufträgen hinzugefügt");
            MessageBox.Show(strText, "Sammelauftrag kopieren");
        }

        /// <summary>
        /// Takes the selected single orders over into the current target batch,
        /// clsSammel.gAktSammelID. Open mode moves them by rewriting their SammelID; Sent mode
        /// copies them and leaves the sent batch unchanged. Each affected row is removed from the
        /// detail grid.
        /// </summary>
        private void CopyEinzel()
        {
            try
            {
                // Under the four-eyes rule, the target batch must be editable by this user,
                // otherwise nothing happens.
                if (User.Is4AugenPrinzip)
                {
                    if (!clsSammel.CanUserEdit(clsSammel.gAktSammelID))
                        return;
                }
                // This local flag records whether any selected row was found; the field of the
                // same name is set at the end anyway.
                bool bChanged = false;
                List<int> lstRows = grdDetails.SelectedRows;
                if (lstRows.Count < 1) return;

                // The source batches are all selected batch rows plus mSammelID, since the details
                // may come from a combined view of several batches.
                List<int> lstQuellen = new List<int>(grdDaten.SelectedRows);
                if (!lstQuellen.Contains(mSammelID)) lstQuellen.Add(mSammelID);
                List<string> lstPar = new List<string>();
                // One database parameter placeholder per source batch ID, so the IN list gets its
                // values as parameters.
                for (int i = 0; i < lstQuellen.Count; i++) lstPar.Add(User.Db.Par(i));
                RecordSet rs = new RecordSet("Select * from SammelEinzel where SammelID in (" + String.Join(",", lstPar) + ")", User.Db, lstQuellen.ConvertAll(q => (object)q).ToArray());
                rs.MoveFirst();
                if (rs.EOF) return;

                foreach (int nKey in lstRows)
                {
                    // Each lookup starts from the first record, because the selection order need
                    // not follow the record order.
                    rs.MoveFirst();
                    rs.Find("ID", nKey.ToString());
                    if (!rs.EOF)
                    {
                        bChanged = true;
                        if (mModus == clsSammel.eSammelSentModus.Open)
                        {
                            rs.SetLong("SammelID", clsSammel.gAktSammelID);
                            grdDetails.RemoveRowWithID(nKey);
                        }
                        else if (mModus == clsSammel.eSammelSentModus.Sent)
                        {
                            MoveEinzelSent(rs);
                            grdDetails.RemoveRowWithID(nKey);
                        }
                        rs.MoveNext();
                    }
                }
                // A single Update writes all SammelID changes of the Open mode; in Sent mode the
                // copies are already saved by MoveEinzelSent.
                rs.Update();
                if (bChanged)
                {
                    // After a move in Open mode, every source batch gets its totals recalculated
                    // and its grid row refreshed. mSammelID is borrowed as the argument for
                    // UpdateSammelGrid and restored afterwards.
                    if (mModus == clsSammel.eSammelSentModus.Open)
                    {
                        int nAltSammelID = mSammelID;
                        foreach (int nQuelle in lstQuellen)
                        {
                            mSammelID = nQuelle;
                            clsSammel.UpdateSammelDetails(mSammelID);
                            UpdateSammelGrid();
                        }
                        mSammelID = nAltSammelID;
                    }
                    // The target batch totals are recalculated and the page refreshed in both
                    // modes.
                    clsSammel.UpdateSammelDetails(clsSammel.gAktSammelID);
                    if (pg != null) pg.UpdateSammel();
                }
                EnableButtons(grdDetails.Rows > 0);
                this.bChanged = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Eine Fehler ist aufgetreten:\r\n" + ex.Message, "CopyEinzel");
            }

        }

        /// <summary>
        /// Refreshes the count and amount of the batch mSammelID in grdDaten from the database, and
        /// removes its row when the batch no longer exists.
        /// </summary>
        private void UpdateSammelGrid()
        {
            grdDaten.SelectRowWithID(mSammelID);
            int row = grdDaten.Row;
            using (RecordSet rsTemp = new RecordSet("Select * from SammelAufträge where ID = " + mSammelID.ToString(), User.Db))
            {
                rsTemp.MoveFirst();
                if (!rsTemp.EOF)
                {
                    grdDaten.SetText(row, "Aufträge", rsTemp.GetLong("Anzahl").ToString());
                    grdDaten.SetText(row, "Betrag", rsTemp.GetValue("Betrag").ToString());
                    grdDaten.SetItemSource(false);
                }
                else
                {
                    grdDaten.RemoveRowWithID(mSammelID);
                    grdDaten.SetItemSource(false);
                }
            }
        }

        /// <summary>
        /// Adds a copy of the current record of rs to the target batch. The new ID is the table's
        /// highest ID plus one, for example 41 when 40 is the highest. rs itself is not changed.
        /// </summary>
        private void MoveEinzelSent(RecordSet rs)
        {
            RecordSet rsTemp = new RecordSet("select * from SammelEinzel where SammelID =" + clsSammel.gAktSammelID.ToString(), User.Db);
            int nNewID = User.Db.GetMax("ID", "SammelEinzel") + 1;

            rsTemp.AddNew();
            rsTemp.SetLong("ID", nNewID);
            rsTemp.SetValue("Konto_Empf", rs.GetValue("Konto_Empf"));
            rsTemp.SetLong("SammelID", clsSammel.gAktSammelID);
            rsTemp.SetValue("Kennung", rs.GetValue("Kennung"));
            rsTemp.SetValue("BLZ_Empf", rs.GetValue("BLZ_Empf"));
            rsTemp.SetValue("Name", rs.GetValue("Name"));
            rsTemp.SetValue("Betrag", rs.GetValue("Betrag"));
            rsTemp.SetValue("Währung", rs.GetValue("Währung"));
            rsTemp.SetValue("TextSchl", rs.GetValue("TextSchl"));
            rsTemp.SetLong("Kategorie", rs.GetLong("Kategorie"));
            rsTemp.SetValue("EndToEndId", rs.GetValue("EndToEndId"));
            rsTemp.SetValue("MandatsRef", rs.GetValue("MandatsRef"));
            rsTemp.SetValue("Vwz", rs.GetValue("Vwz"));
            rsTemp.Update();
        }

        /// <summary>
        /// Deletes each selected batch together with its single orders after a yes/no prompt. The
        /// list is reloaded whether or not the user confirmed.
        /// </summary>
        private void Delete()
        {
            List<int> rows = grdDaten.SelectedRows;
            if (rows.Count == 0) return;


            String Text = (rows.Count == 1 ?
                "Möchten Sie den markierten Sammelauftrag wirklich löschen?" :
                "Möchten Sie diese " + rows.Count.ToString() + " Sammelaufträge wirklich löschen ? ");

            if (MessageBox.Show(Text, "Sammelauftrag löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                foreach (int nOrderKey in rows)
                {
                    User.Db.Execute("DELETE FROM Sammelaufträge WHERE ID=" + nOrderKey.ToString());
                    User.Db.Execute("DELETE FROM SammelEinzel WHERE SammelID=" + nOrderKey.ToString());
                }
            }
            ZeigeDaten();
        }


        /// <summary>
        /// Selecting more than one batch always forces batch-level printing, even after a
        /// detail-grid click. The DruckAuftrag permission and a confirmed print dialog are needed
        /// before anything is printed.
        /// </summary>
        private void Drucken()
        {
            if (grdDaten.SelectedRows.Count > 1)
                bSammelTable = true;
            if(!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DruckAuftrag)) return;
            DruckOptionen opt = clsDruck.WähleDruckBereich(DruckModus.Sammelauftrag);
            if (!opt.Result) return;
            if (!bSammelTable)
                DruckEinzel(opt);
            else
                DruckSammel(opt);
        }

        /// <summary>
        /// "Alle" takes the batch IDs of all grid rows, otherwise only the selected ones. The
        /// single layout prints through the detail grid, and the list layout through the batch grid
        /// with a flag for type index 0.
        /// </summary>
        private void DruckSammel(DruckOptionen opt)
        {
            List<int> lstRows = new List<int>();
            if (opt.Bereich == DruckBereich.Alle)
            {
                for (int i = 0; i < grdDaten.Rows; i++)
                {
                    lstRows.Add(grdDaten.GetRowData(i));
                }
            }
            else
                lstRows = grdDaten.SelectedRows;

            if (opt.Darstellung == DruckDarstellung.Einzeln)
                clsSammel.DruckSammel(grdDetails, opt, rsSammel, lstRows);
            else clsSammel.DruckSammelListe(grdDaten, opt, rsSammel, lstRows, cboTyp.SelectedIndex == 0);
            // Resets the static clsSammel flags after printing so later print calls start from
            // false.
            clsSammel.bFromSent = false;
            clsSammel.bGutschrift = false;
        }

        private void DruckEinzel(DruckOptionen opt)
        {
            // For single-order printing, the current batch row becomes clsSammel.gAktSammelID
            // while printing.
            int nAktSammelID = clsSammel.gAktSammelID;
            clsSammel.gAktSammelID = grdDaten.GetRowData(grdDaten.Row);
            List<int> lstRows = new List<int>();
            if (opt.Bereich == DruckBereich.Alle)
            {
                for (int i = 0; i < grdDetails.Rows; i++)
                {
                    lstRows.Add(grdDetails.GetRowData(i));
                }
            }
            else
                lstRows = grdDetails.SelectedRows;

            // For single-order printing, the transfer flag follows cboTyp index 0.
            clsSammel.bGutschrift = cboTyp.SelectedIndex == 0;
            // finally puts the previous target batch ID back even when printing throws.
            try
            {
                clsSammel.DruckEinzel(grdDetails, opt, lstRows);
            }
            finally
            {
                clsSammel.gAktSammelID = nAktSammelID;
            }
        }

        /// <summary>
        /// Needs the same DruckAuftrag permission as printing, and exports the selected batches
        /// only when at least one is selected.
        /// </summary>
        private void ScreibeXML()
        {
            if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DruckAuftrag)) return;
            List<int> lstRows = grdDaten.SelectedRows;
            if (lstRows.Count > 0)
            {
                clsSammel.ExportXML(lstRows, true);
            }
        }

        private void DruckBegleitzettel()
        {
            List<int> lstRows = grdDaten.SelectedRows;
            clsSammel.DruckBegleitzettel(lstRows);
        }

        /// <summary>
        /// Prints payment slips for the selected batches against the user's active account;
        /// failures are reported in a message box.
        /// </summary>
        private void DruckZahlungsBeleg()
        {
            try
            {
                if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DruckAuftrag)) return;
                List<int> lstRows = grdDaten.SelectedRows;
                clsSammel.SammelZahlungsbelegDruck(grdDetails, lstRows, User.AktivKontoId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "DruckZahlungsBeleg");
            }
        }

        private void DruckZahlungsBelegSingle()
        {
            try
            {
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "DruckZahlungsBelegSingle");
            }
        }


        /// <summary>
        /// Each button is switched inside its own try, so an exception for one key, such as a
        /// button this mode did not add, does not stop the others. "zusatz" is added in every mode.
        /// </summary>
        private void EnableButtons(bool bEnable)
        {
            try
            {
                tbUnten.EnableButton("copy", bEnable);

            }
            catch { }
            try
            {
                tbUnten.EnableButton("druck", bEnable);

            }
            catch { }
            try
            {
                tbUnten.EnableButton("delete", bEnable);

            }
            catch { }
            try
            {
                tbUnten.EnableButton("ok", bEnable);

            }
            catch { }
            tbUnten.EnableButton("zusatz", bEnable);
        }

        /// <summary>
        /// Single quotes are removed from the search text, the same text FilterRS and
        /// SelectFoundRows use. Empty text reloads the unfiltered list.
        /// </summary>
        private void btnSuche_Click(object sender, RoutedEventArgs e)
        {
            mSearchText = txtSuche.Text.Trim();
            mSearchText = mSearchText.Replace("'", "");
            if (String.IsNullOrEmpty(mSearchText))
            {
                ZeigeDaten();
            }
            else
            {
                // Fills the batch grid only with batches that contain at least one matching single
                // order, adds the account and type columns, loads the first batch's details and
                // selects the matching rows.
                RecordSet rs = FilterRS();
                grdDaten.Init(MibelixGridBase.eModus.SammelSent);
                rs.MoveFirst();
                int i = 0;
                while (!rs.EOF)
                {
                    grdDaten.Rows = i + 1;
                    grdDaten.SetText(i, "Konto", rs.GetLong("KontoID").ToString());
                    grdDaten.SetText(i, "Typ", rs.GetValue("Kennung"));
                    grdDaten.SetText(i, "Name", rs.GetValue("Name"));
                    grdDaten.SetText(i, "Aufträge", rs.GetLong("Anzahl").ToString());
                    grdDaten.SetText(i, "Betrag", rs.GetValue("Betrag"));
                    if (String.IsNullOrEmpty(rs.GetValue("AusfDatum")))
                        grdDaten.SetText(i, "Ausführungs-Datum", rs.GetValue("Datum"));
                    else
                        grdDaten.SetText(i, "Ausführungs-Datum", rs.GetValue("AusfDatum"));
                    grdDaten.SetText(i, "Turnus", rs.GetLong("Turnus").ToString());
                    grdDaten.SetText(i, "Gläubiger-ID", rs.GetValue("GläubigerID"));
                    grdDaten.SetText(i, "Sequenz", rs.GetValue("Sequenz"));
                    grdDaten.SetText(i, "Sende-Datum", rs.GetValue("Datum"));
                    grdDaten.SetRowData(i, rs.GetLong("ID"));
                    i++;
                    rs.MoveNext();
                }
                grdDaten.SetItemSource(false);
                grdDaten.Row = 0;
                int rid = grdDaten.GetRowData(0);
                clsSammel.ZeigeEinzelDaten(grdDetails, rid, true);
                SelectFoundRows();
            }
        }

        /// <summary>
        /// Collects the indexes of detail rows whose listed columns match the search, using the
        /// field chosen in cboSuche and the whole-word and case options, and selects those rows.
        /// </summary>
        private void SelectFoundRows()
        {
            List<int> lstRows = new List<int>();
            clsSammelSuche fdSammel = new clsSammelSuche();
            fdSammel.FindText = mSearchText;
            fdSammel.Index = cboSuche.SelectedIndex;
            fdSammel.ExactText = chkGanz.IsChecked.Value;
            fdSammel.CaseSensitive = chkCase.IsChecked.Value;
            for (int i = 0; i < grdDetails.Rows; i++)
            {
                if (fdSammel.FindInGrid(grdDetails, i, "Name", "IBAN", "BIC", "Verwendungszweck", "Betrag", "Notizen"))
                {
                    lstRows.Add(i);
                }
            }
            grdDetails.SelectRows(lstRows);           
        }

        /// <summary>
        /// Runs the normal GetSQL query and scans each batch's single orders until one matches.
        /// When the scan reaches the end (N == M), the batch ID is listed for removal. Example: IDs
        /// 5 and 7 without matches append "and ID not in (5,7)" and query again.
        /// </summary>
        private RecordSet FilterRS()
        {
            int N = 0, M = 0, nSammelID = 0;
            List<int> lstRemove = new List<int>();
            clsSammelSuche fdSammel = new clsSammelSuche();
            String sql = GetSQL();
            RecordSet rsTemp = new RecordSet(sql, User.Db);
            rsTemp.MoveFirst();
            fdSammel.FindText = mSearchText;
            fdSammel.Index = cboSuche.SelectedIndex;
            fdSammel.ExactText = chkGanz.IsChecked.Value;
            fdSammel.CaseSensitive = chkCase.IsChecked.Value;
            while (!rsTemp.EOF)
            {
                N = 0;
                nSammelID = rsTemp.GetLong("ID");
                RecordSet rsSammel = new RecordSet("Select * from Sammeleinzel where SammelID = " + nSammelID, User.Db);
                rsSammel.MoveFirst();
                M = rsSammel.RecordCount;
                while (N < M)
                {
                    if (fdSammel.FindInRecordSet(rsSammel))
                    {
                        break;
                    }
                    rsSammel.MoveNext();
                    N++;
                }
                if (N == M)
                    lstRemove.Add(nSammelID);
                rsTemp.MoveNext();
            }
            if (lstRemove.Count > 0)
            {
                String strIDs = "(";
                foreach (int nID in lstRemove)
                {
                    strIDs += nID + ",";
                }
                // Drops the trailing comma before closing the bracket.
                strIDs = strIDs.Substring(0, strIDs.Length - 1) + ")";
                sql = sql + " and ID not in " + strIDs;
                rsTemp.Close();
                rsTemp = new RecordSet(sql, User.Db);
            }
            return rsTemp;
        }

         /// <summary>
         /// Batch level shows the batch menu; detail level shows the single-order menu only while
         /// exactly one batch is selected.
         /// </summary>
         private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            if (bSammelTable)
                ShowPopupSammel(key, clickEvent, false);
            else
                if(grdDaten.SelectedRows.Count == 1)
                ShowPopupEinzel(key, clickEvent, false);
        }

        /// <summary>
        /// A click in the detail grid makes single orders the target of printing and the toolbar
        /// popup.
        /// </summary>
        private void grdDetails_GridClicked(int Row, int ID)
        {
            bSammelTable = false;
        }

        /// <summary>
        /// Builds the batch menu, whose keys go to PopupClick. bGrid attaches it to the batch grid,
        /// otherwise to the toolbar.
        /// </summary>
        private void ShowPopupSammel(string key, MibelixContextMenu.PopupClickEvent clickEvent, bool bGrid = true)
        {
            MibelixContextMenu ctm = new MibelixContextMenu(clickEvent);
            ctm.AddMenu("SEPA(XML)-Datei erstellen", "xml");
            ctm.AddSeparator();
            ctm.AddMenu("Begleitzettel drucken", "zettel");
            ctm.AddSeparator();
            ctm.AddMenu("Zahlungsbelege drucken", "beleg");
            ctm.AddSeparator();
            ctm.AddMenu("Tabelle als csv exportieren", "csv");
            ctm.AddSeparator();
            ctm.AddMenu("Markierte Sammelaufträge entfernen", "delete");
            ctm.AddSeparator();
            ctm.AddMenu("Drucken", "print");
            if (bGrid)
                grdDaten.CtxMenu = ctm.GetContextMenu;
            else
                tbUnten.SetContextMenu(ctm.GetContextMenu);
        }

        private void ShowPopupEinzel(string key, MibelixContextMenu.PopupClickEvent clickEvent, bool bGrid = true)
        {
            MibelixContextMenu ctm = new MibelixContextMenu(clickEvent);
            ctm.AddMenu("Einzelaufträge als csv exportieren", "csv_e");
            ctm.AddSeparator();
            ctm.AddMenu("Einzelaufträge drucken", "print_e");
            if (bGrid)
                grdDetails.CtxMenu = ctm.GetContextMenu;
            else
                tbUnten.SetContextMenu(ctm.GetContextMenu);
        }

        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopupSammel(key, clickEvent, true);
        }

        /// <summary>
        /// Dispatches menu keys from both menus. "print_e" and "print" both call Drucken, which
        /// picks its target from bSammelTable.
        /// </summary>
        private void  PopupClick(string key)
        {
            switch (key)
            {
                case "xml":
                    ScreibeXML();
                    break;
                case "zettel":
                    DruckBegleitzettel();
                    break;
                case "beleg":
                     DruckZahlungsBeleg();
                    break;
                case "csv":
                    grdDaten.ExportCSV(false);
                    break;
                case "print":
                    Drucken();
                    break;
                case "delete":
                    Delete();
                    break;
                case "beleg_e":
                    DruckZahlungsBelegSingle();
                    break;
                case "csv_e":
                    grdDetails.ExportCSV(false);
                    break;
                case "print_e":
                    Drucken();
                    break;
            }
        }

        private void grdDetails_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            if (grdDaten.SelectedRows.Count == 1)
                ShowPopupEinzel(key, clickEvent, true);
        }

        /// <summary>
        /// Index 0 switches to taking orders from open batches, any other index to sent ones; the
        /// title follows and the list is reloaded.
        /// </summary>
        private void cboFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboFilter.SelectedIndex == 0)
            {
                mModus = clsSammel.eSammelSentModus.Open;
                this.Title = "Einzelaufträge aus offenen Sammelaufträgen übernehmen";
            }
            else
            {
                mModus = clsSammel.eSammelSentModus.Sent;
                this.Title = "Einzelaufträge aus gesendeten Sammelaufträgen übernehmen";
            }
            ZeigeDaten();
        }

        /// <summary>
        /// Routes column setup and grid search requests from the dock menu to the batch grid for
        /// "sammel" and to the detail grid otherwise.
        /// </summary>
        private void sammel_MenuClick(string ItemKey, string MenuKey)
        {
            if (MenuKey == "tabanpassen")
            {
                if (ItemKey == "sammel")
                {
                    grdDaten.ZeigeOptions();
                }
                else
                {
                    grdDetails.ZeigeOptions();
                }
            }
            else if (MenuKey == "tabsuche")
            {
                if (ItemKey == "sammel")
                {
                    grdDaten.Search();
                }
                else
                {
                    grdDetails.Search();
                }
            }
        }

        private void txtSuche_KeyDown(object sender, KeyEventArgs e)
        {
            // Marks Oem2 as handled while Shift is down, so that key combination does not reach
            // the search box. Shift is tracked across KeyDown and KeyUp.
            if (e.Key == Key.Oem2 && bShift) e.Handled = true;
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                bShift = true;
            }

        }

        private void txtSuche_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                bShift = false;
            }
        }
    }
}
