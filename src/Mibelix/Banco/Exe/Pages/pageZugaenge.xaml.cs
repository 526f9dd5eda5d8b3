/*
 * Lists the bank access entries (table BankDaten) and their accounts (table Konten) as a two-level
 * grid, with a detail table for the access entry that is picked. It also routes toolbar and
 * context-menu commands for these entries. zeigeDaten rebuilds the grid from the database. Each
 * access row is followed by its accounts or by a hint row, and every row carries a GridDaten
 * object that is keyed by the positive BankID for access rows and by negated IDs for the other
 * rows. The click, toolbar and popup handlers read that object for the selected row and pass its
 * BankID, KontoID or security mode to edit dialogs, EBICS/HBCI administration calls or the delete
 * routine. Several of them then call zeigeDaten to rebuild the grid. mbDaten is set during each
 * rebuild and enables or disables the edit, delete and "more" buttons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Mibelix;
using Mibelix.Banco;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Exe.Tabs;
using Mibelix.Banco.Grids;

namespace Mibelix.Banco.Exe.Pages
{
    public partial class pageZugaenge : MibelixPageBase
    {
        /// <summary>
        /// Column indices in grdDaten. Access rows fill the medium, bank and BLZ columns. Account
        /// rows fill the name, account number and product columns. COL_B_NAM also holds the EBICS
        /// sync hint and the "no accounts" hint.
        /// </summary>
        private const int COL_B_MED = 0;
        private const int COL_B_BNK = 1;
        private const int COL_B_BLZ = 2;
        private const int COL_B_NAM = 3;
        private const int COL_B_KTO = 4;
        private const int COL_B_ART = 5;

        /// <summary>
        /// True when the last rebuild found at least one BankDaten record. Only zeigeDaten sets it,
        /// and it drives which toolbar buttons are enabled.
        /// </summary>
        private bool mbDaten = false;

        public pageZugaenge()
        {
            InitializeComponent();

            dock.Init(spDock);
            // The keys passed here are the values that tbUnten_Click receives. "neu" is never
            // disabled, so a first access entry can be created even when the list is empty.
            tbUnten.Add("_Neu", "neu", "neu_auftrag");
            tbUnten.Add("_Ändern", "edit");
            tbUnten.Add("_Löschen", "delete");
            // This popup key is enabled and disabled together with edit and delete in zeigeDaten.
            tbUnten.AddPopup("_Mehr", "zusatz");
        }

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            zeigeDaten();
        }

        /// <summary>
        /// Printing, account changes and layout refresh do nothing on this page.
        /// </summary>
        public override void Drucken()
        {
        }

        public override void KontoChanged()
        {
        }

        public override void RefreshLayout()
        {
        }

        /// <summary>
        /// Always returns true, so this page never stops itself from being closed.
        /// </summary>
        public override bool PageClosing()
        {
            return true;
        }

        /// <summary>
        /// An external refresh request simply rebuilds the grid from the database.
        /// </summary>
        public override void Aktualisiere()
        {
            zeigeDaten();
        }

        #region Toolbar

        private void tbUnten_Click(string key)
        {
            // Only the three plain buttons arrive here; any other key is ignored.
            switch (key)
            {
                case "neu":
                    Neu();
                    break;
                case "delete":
                    LoescheBank();
                    break;
                case "edit":
                    Edit();
                    break;
            }
        }
        #endregion

        private void zeigeDaten()
        {
            try
            {
                // The grid is re-initialised and emptied on every call, so the grid contents are
                // always rebuilt completely from BankDaten and Konten.
                grdDaten.Init(MibelixGridBase.eModus.Zugänge_Medien);
                // The old row index is saved before clearing, so the cursor can be restored after
                // the rebuild.
                int selRow = grdDaten.Row;
                grdDaten.Clear();
                grdDaten.Rows = 0;

                RecordSet rs = new RecordSet("SELECT * FROM BankDaten", User.Db);
                // With no access records the grid stays empty and mbDaten becomes false, so the
                // edit, delete and more buttons are disabled below.
                if (rs.EOF == true)
                {
                    mbDaten = false;
                    grdDaten.SetItemSource(false);
                }
                else
                {
                    mbDaten = true;

                    // Row is the next free grid index. AddBank and AddKonto take it by ref and
                    // advance it by one for each row they write.
                    int Row = 0;          // Datagrid wird befüllt
                    while (rs.EOF == false)
                    {
                        AddBank(rs, ref Row);
                        int anzahlKonten = 0;
                        // The accounts of each access entry are written straight after its row, so
                        // in grid order every bank is followed by its own accounts. LoescheBank
                        // relies on this order.
                        RecordSet rsKonten = new RecordSet("SELECT * FROM Konten WHERE BankID = " + rs.GetLong("ID").ToString(), User.Db);
                        if (rsKonten.EOF == false)
                        {
                            while (!rsKonten.EOF)
                            {
                                // The security mode comes from the parent access record, because
                                // account rows need it for their own popup menu.
                                AddKonto(rsKonten, (HbSecModus)rs.GetLong("SicherheitsModus"), ref Row);
                                anzahlKonten++;
                                rsKonten.MoveNext();
                            }
                        }
                        rsKonten.Close();

                        // Hinweiszeile, wenn dem Zugang keine Konten zugeordnet sind
                        if (anzahlKonten == 0)
                        {
                            grdDaten.Rows = Row + 1;
                            GridDaten daten = new GridDaten();
                            // The hint row gets the negated BankID as its key and as its BankID,
                            // and KontoID stays 0. Example: for bank 7 the hint row is stored
                            // under key -7.
                            daten.BankID = -rs.GetLong("ID");
                            grdDaten.SetRowDataAsObject(daten.BankID, daten);
                            grdDaten.SetText(Row, COL_B_NAM, "keine Konten vorhanden oder aktuell aktiv zugeordnet");
                            grdDaten.SetOutlineLevel(Row, 1);
                            Row++;
                        }
                        rs.MoveNext();
                    }
                    grdDaten.SetItemSource(false);

                    // Restores the previous cursor row if it still exists, otherwise moves to row
                    // 0. Example: row 5 was selected, and after a delete only 4 rows remain, so
                    // the cursor goes to row 0.
                    if (selRow < 0 || selRow >= grdDaten.Rows)
                    {
                        grdDaten.Row = 0;
                    }
                    else
                    {
                        grdDaten.Row = selRow;
                    }

                    if (grdDaten.SelectedRows.Count > 0)
                    {
                        // The first selected key is passed on as a BankID, so the detail table
                        // follows the selection after each rebuild.
                        zeigeDetails(grdDaten.SelectedRows[0]);
                    }
                }
                tbUnten.EnableButton("edit", mbDaten);
                tbUnten.EnableButton("delete", mbDaten);
                tbUnten.EnableButton("zusatz", mbDaten);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "zeigeGridBanken");
            }
        }

        private void AddBank(RecordSet rs, ref int Row)
        {
            try
            {
                // The grid is grown one row at a time before the cells are written. Row is
                // advanced only at the end, so after an exception the same index is reused for the
                // next row.
                grdDaten.Rows = Row + 1;

                grdDaten.SetRowData(Row, rs.GetLong("ID"));
                grdDaten.SetText(Row, COL_B_MED, rs.GetValue("MediumName"));
                grdDaten.SetText(Row, COL_B_BNK, rs.GetValue("BankName"));

                // ist der Medienname leer?
                if (grdDaten.GetText(Row, COL_B_MED) == "") grdDaten.SetText(Row, COL_B_MED, rs.GetValue("BankName"));

                grdDaten.SetText(Row, COL_B_BLZ, rs.GetValue("Bankleitzahl"));
                grdDaten.SetOutlineLevel(Row, 0);

                GridDaten daten = new GridDaten();
                daten.BankID = rs.GetLong("ID");
                daten.Modus = (HbSecModus)rs.GetLong("SicherheitsModus");
                switch (daten.Modus)
                {
                    case HbSecModus.EbicsModus:
                        // An EBICS entry whose BankKey1 is still empty is flagged with NeedSync.
                        // In that case zeigePopup offers only the key synchronisation, and the
                        // name column shows the hint.
                        if (rs.GetValue("BankKey1") == "") // Bankzertifikat noch nicht synchronisiert?
                        {
                            grdDaten.SetText(Row, COL_B_NAM, "Zugang nach Freischaltung durch Institut synchronisieren");
                            daten.NeedSync = true;
                        }
                        break;
                    case HbSecModus.NotSet:
                        break;
                    default:
                        break;
                }
                // The object is stored under the positive BankID. That is the same key SetRowData
                // put on this row, so the selection lookups find it.
                grdDaten.SetRowDataAsObject(daten.BankID, daten);

                Row++;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "AddMedium");
            }
        }

        /// <summary>
        /// Account rows use the negated KontoID as their row key, so they do not clash with bank
        /// rows keyed by the positive BankID. BankID is kept so that details and deletion can refer
        /// back to the owning access entry; modus is that entry's security mode, read by the caller.
        /// </summary>
        private void AddKonto(RecordSet rsKonten, HbSecModus modus, ref int Row)
        {
            try
            {
                grdDaten.Rows = Row + 1;

                int KontoID = rsKonten.GetLong("ID");   // diese Daten werden später für die relevante Zeile gebraucht
                int BankID = rsKonten.GetLong("BankID");

                grdDaten.SetText(Row, COL_B_NAM, rsKonten.GetValue("KontoName"));
                grdDaten.SetText(Row, COL_B_KTO, rsKonten.GetValue("KontoNummer"));
                grdDaten.SetText(Row, COL_B_ART, rsKonten.GetValue("Kontoproduktbezeichnung"));
                grdDaten.SetOutlineLevel(Row, 1);

                GridDaten daten = new GridDaten();
                daten.KontoID = KontoID;
                daten.BankID = BankID;
                daten.KontoTyp = (mibelixKontoTyp)rsKonten.GetLong("KontoTyp");
                daten.Modus = modus;
                grdDaten.SetRowData(Row, -KontoID);
                grdDaten.SetRowDataAsObject(-KontoID, daten);

                Row++;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "AddKonto");
            }
        }

        /// <summary>
        /// The row object is looked up by the row key. Both access and account rows carry the
        /// owning BankID, so clicking an account shows the details of its access entry.
        /// </summary>
        private void grdDaten_GridClicked(int Row, int ID)
        {
            if (grdDaten.GetRowDataAsObject(ID) is GridDaten daten)
            {
                zeigeDetails(daten.BankID);
            }
        }

        private void Edit()
        {
            // Works on the first selected key only; a multi-selection edits just one entry.
            if (grdDaten.SelectedRows.Count == 0)
            {
                MessageBox.Show("Bitte markieren Sie einen Eintrag", "Ändern");
            }
            else
            {
                int nRow = grdDaten.SelectedRows[0];
                if (grdDaten.GetRowDataAsObject(nRow) is GridDaten daten)
                {
                    Edit(daten);
                }
            }
        }

        /// <summary>
        /// The form is opened without the account-data and PIN/TAN sections. The grid is rebuilt
        /// after the dialog closes, whatever the user did in it.
        /// </summary>
        private void Edit(GridDaten medium)
        {
            frmKontoEdit Konto = new frmKontoEdit(true, medium.Offline, medium.KontoTyp, medium.SscKonto, medium.KontoID, medium.BankID);
            Konto.Zugang.KontoDaten = false;
            Konto.ShowPinTan = false;
            Konto.ShowDialog();
            zeigeDaten();
        }

        #region Popup
        private void tbUnten_Popup(string key, Mibelix.Banco.Procs.MibelixContextMenu.PopupClickEvent clickEvent)
        {
            // The toolbar "more" menu is built from the first selected row, if there is one. With
            // no selection, daten stays null and only the support entry is added.
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            GridDaten daten = null;
            if (grdDaten.SelectedRows.Count > 0)
            {
                int nRow = grdDaten.SelectedRows[0];
                daten = grdDaten.GetRowDataAsObject(nRow) as GridDaten;
            }
            zeigePopup(true, menu, daten);
            tbUnten.SetContextMenu(menu.GetContextMenu);
        }

        /// <summary>
        /// With bMehr set, the new, delete and edit entries are left out, because the toolbar
        /// already has these buttons. The grid context menu passes false and gets them. All entries
        /// after that depend on the row's security mode and NeedSync flag.
        /// </summary>
        private void zeigePopup(bool bMehr, MibelixContextMenu menu, GridDaten bank)
        {
            if (bMehr == false)
            {
                menu.AddMenu("Neuer Zugang", "neu");
                if (bank != null)
                {
                    menu.AddMenu("Löschen", "delete");
                    menu.AddMenu("Ändern", "edit");
                }
                menu.AddSeparator();
            }
            if (bank != null)
            {
                if (bank.Modus == HbSecModus.EbicsModus)
                {
                    menu.AddMenu("EBICS-Zusatzfunktionen", "ebicszusatz");
                    menu.AddSeparator();
                    // As long as the bank keys are missing, key synchronisation is the only EBICS
                    // action on offer. After that, update, bank keys, protocol and sync are all
                    // offered.
                    if (bank.NeedSync == true)
                    {
                        menu.AddMenu("Online-Zugang nach Freischaltung durch Institut synchronisieren", "ebics-keysync");
                        menu.AddSeparator();
                    }
                    else
                    {
                        menu.AddMenu("Online-Zugang aktualisieren", "ebics-sync");
                        menu.AddSeparator();
                        menu.AddMenu("Bankschlüssel aktualisieren", "ebics-keys");
                        menu.AddSeparator();
                        menu.AddMenu("Protokoll abrufen", "ebics-prot");
                        menu.AddSeparator();
                        menu.AddMenu("Online-Zugang synchronisieren", "ebics-keysync");
                        menu.AddSeparator();
                    }
                }
                else
                {
                    // Non-EBICS entries get the generic sync and parameter update, which
                    // PopupClick maps to DoSync and DoHBCIAdmin.
                    menu.AddMenu("Synchronisierung", "sync");
                    menu.AddSeparator();
                    menu.AddMenu("Online-Zugang aktualisieren", "param");
                }
            }
            // The support export is added in every case, even without a selected row, because it
            // covers all access entries.
            menu.AddMenu("Institut-Infos für Support", "SupportBank");
            tbUnten.SetContextMenu(menu.GetContextMenu);
        }

        private void tbUnten_PopupClick(string key)
        {
            PopupClick(key);
        }
        #endregion Popup

        private void EbicsAdmin(EbicsAdm modus)
        {
            // Reads the first selected key without checking the count, so a row must be selected.
            // The EBICS entries that lead here are only added to the menu when a row object
            // existed.
            GridDaten bank = grdDaten.GetRowDataAsObject(grdDaten.SelectedRows[0]) as GridDaten;
            if (bank != null) clsEbics.EbicsAdmin(modus, bank.BankID);
        }

        private void DoSync()
        {
            GridDaten bank = grdDaten.GetRowDataAsObject(grdDaten.SelectedRows[0]) as GridDaten;
            if (bank != null)
            {
                // PIN/TAN entries are refreshed through the HBCI parameter call with messages
                // turned off. All other modes go through HbciSync. The grid is rebuilt in both
                // cases.
                if (bank.Modus == HbSecModus.PinTan)
                    clsHbciAdmin.HbciAdmin("Param", bank.BankID, false);
                else
                    clsHbciAdmin.HbciSync(bank.BankID);
                zeigeDaten();
            }
        }



        /// <summary>
        /// The selected row key itself is passed as the second argument. Only positive keys, which
        /// are access rows, pass the check; account rows and hint rows have negative keys.
        /// </summary>
        private void DoHBCIAdmin(string Kennung, bool bMsg = true)
        {
            int nRow = grdDaten.SelectedRows[0];

            if (nRow > 0)
                if (clsHbciAdmin.HbciAdmin(Kennung, nRow, bMsg)) zeigeDaten();
        }

        private void HbciChangePIN()
        {
            // As in DoHBCIAdmin, only access rows with positive keys reach the PIN change, which
            // uses the row's BankID and security mode.
            int nRow = grdDaten.SelectedRows[0];

            if (nRow > 0)
            {
                if (grdDaten.GetRowDataAsObject(nRow) is GridDaten bank)
                {
                    clsHbciAdmin.HbciChangePIN(bank.BankID, bank.Modus);
                }
            }
        }

        private void SupportInstitutInfo()
        {
            // The file path is fixed under the app data folder. StreamWriter with a path
            // overwrites an existing file, so each export replaces the last one.
            using (StreamWriter tw = new StreamWriter(Global.PathAppData + "SupportInstitutInfo.txt"))
            {
                tw.WriteLine("Institut-Daten für Support");
                tw.WriteLine();
                tw.WriteLine(Global.ProgrammName + " Version " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.Key20));
                tw.WriteLine(Global.Comm.StatusText);
                tw.WriteLine();
                // One block is written for each access entry, followed by its accounts numbered
                // from 1. The PIN column is not written.
                RecordSet Bankdaten = new RecordSet("SELECT * FROM BankDaten", User.Db);
                while (Bankdaten.EOF == false)
                {
                    int BankID = Bankdaten.GetLong("ID");
                    tw.WriteLine();
                    tw.WriteLine("------------------------------------");
                    tw.WriteLine("Institut     : " + Bankdaten.GetValue("BankName"));
                    tw.WriteLine("Medium Name  : " + Bankdaten.GetValue("MediumName"));
                    tw.WriteLine("BLZ          : " + Bankdaten.GetValue("Bankleitzahl"));
                    tw.WriteLine("Benutzer     : " + Bankdaten.GetValue("Benutzerkennung"));
                    tw.WriteLine("KundenID     : " + Bankdaten.GetValue("KundenID"));
                    tw.WriteLine("BankID       : " + BankID.ToString());

                    HbSecModus modus = (HbSecModus)Bankdaten.GetLong("SicherheitsModus");
                    HbMedium medium = (HbMedium)Bankdaten.GetLong("Sicherheitsmedium");
                    tw.WriteLine("Modus        : " + KontoEditZugang.MediumName(modus, medium));
                    tw.WriteLine();

                    tw.WriteLine("zugeordnete Konten:");
                    RecordSet Konten = new RecordSet("SELECT * FROM Konten WHERE BankID = " + Bankdaten.GetLong("ID"), User.Db);
                    int i = 0;
                    while (Konten.EOF == false)
                    {
                        i++;
                        tw.WriteLine(i);
                        tw.WriteLine("  KontoID      : " + Konten.GetLong("ID").ToString());
                        tw.WriteLine("  Kontoname    : " + Konten.GetValue("KontoName"));
                        tw.WriteLine("  Kontonummer  : " + Konten.GetValue("KontoNummer"));
                        tw.WriteLine("  KundenID     : " + Konten.GetValue("KundenID"));
                        tw.WriteLine("  Sort         : " + Konten.GetLong("Nr").ToString());
                        Konten.MoveNext();
                    }
                    Konten.Close();
                    Bankdaten.MoveNext();
                }
            }
            // Notepad is started only after the using block has closed the writer, so the file is
            // complete on disk when it opens.
            Global.StartProgram("Notepad.exe", Global.PathAppData + "SupportInstitutInfo.txt");
        }

        private void Neu()
        {
            // With a selection, the row's account becomes the active account and the new account
            // is tied to that row's BankID. For an access row KontoID is 0. With no selection, 0
            // is passed to start with a new bank.
            if (grdDaten.SelectedRows.Count > 0)
            {
                int nRow = grdDaten.SelectedRows[0];
                if (grdDaten.GetRowDataAsObject(nRow) is GridDaten daten)
                {
                    User.SetzeAktivesKonto(daten.KontoID);
                    clsHbSubs.NeuesKontoNeueBank(daten.BankID);
                    // The grid is reloaded only if the current page still has this page's title
                    // after the creation flow.
                    if (Global.CurrentPage.Title == Title) zeigeDaten();
                }
            }
            else
            {
                clsHbSubs.NeuesKontoNeueBank(0);
                if (Global.CurrentPage.Title == Title) zeigeDaten();
            }
        }

        private void LoescheBank()
        {
            List<GridDaten> Konten = new List<GridDaten>();

            if (grdDaten.SelectedRows.Count == 0)
            {
                MessageBox.Show("Bitte markieren Sie einen Eintrag", "Löschen");
            }
            else
            {
                // SelectedRows returns the row key used for the object lookup. SelectedRowNumbers
                // returns the grid index, which is needed for GetText and for scanning the rows
                // below.
                int grid_id = grdDaten.SelectedRows[0], row = grdDaten.SelectedRowNumbers[0];
                if (grdDaten.GetRowDataAsObject(grid_id) is GridDaten gd)
                {
                    // Account rows have a KontoID other than 0 and are handed to the account
                    // page's delete routine. Rows with KontoID 0 are treated as access entries.
                    if (gd.KontoID != 0)            // ein einzelnes Konto wird gewählt
                    {
                        pageKontenverwaltung.LoescheKonto(gd);
                    }
                    else
                    {
                        if (MibelixOption.MsgBox("Möchten Sie den Zugang / das Medium \"" + grdDaten.GetText(row, COL_B_MED) + "\" " +
                                                 "für Institut " + grdDaten.GetText(row, COL_B_BNK) + " wirklich löschen?",
                                                 "Zugang löschen?", MessageBoxButton.YesNo,
                                                 MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            int BankID = gd.BankID;

                            // Rows in Daten and the BankDaten record are deleted as soon as the
                            // first question is answered Yes. This happens before the accounts are
                            // collected or the second question is asked.
                            User.Db.Execute("DELETE FROM Daten WHERE BankID = " + BankID.ToString());
                            User.Db.Execute("DELETE FROM BankDaten WHERE ID = " + BankID.ToString());

                            // Collects the rows directly below the access row that share its
                            // BankID. The scan stops at the first row that does not match, which
                            // relies on the grouping built by zeigeDaten. Example: bank row 3 with
                            // accounts in rows 4 and 5, and the next bank in row 6, gives two
                            // accounts.
                            for (int i = row + 1; i < grdDaten.Rows; i++)
                            {
                                int tempRowData = grdDaten.GetRowData(i);
                                if (grdDaten.GetRowDataAsObject(tempRowData) is GridDaten childDaten
                                    && childDaten.BankID == gd.BankID)
                                {
                                    Konten.Add(childDaten);
                                }
                                else break;
                            }
                            if (Konten.Count > 0)
                            {
                                // The accounts are deleted only if the second question is answered
                                // Yes. Otherwise they stay in Konten, while their access record is
                                // already gone.
                                if (MibelixOption.MsgBox("Möchten Sie die " + Konten.Count + " zugeordneten Konten auch löschen?\n\n" +
                                                     "Es gehen dabei auch alle Daten (Umsätze, Aufträge ...) dieser Konten verloren!",
                                                     "Zugang löschen",
                                                     MessageBoxButton.YesNo,
                                                     MessageBoxImage.Question,
                                                     MessageBoxResult.No) == MessageBoxResult.Yes)
                                {
                                    foreach (GridDaten konto in Konten)
                                    {
                                        if (konto != null)
                                        {
                                            pageKontenverwaltung.KontoLöschen(konto, true);
                                        }
                                    }
                                }
                                Konten.Clear();
                            }

                            // The account list, this grid and the main display are refreshed in
                            // this order after a delete.
                            User.FillKonten();
                            zeigeDaten();
                            clsAnzeige.AktualisiereAnzeige();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared handler for toolbar popup and grid context-menu keys. Unknown keys are ignored.
        /// </summary>
        public void PopupClick(string Key)
        {
            switch (Key)
            {
                case "neu":
                    Neu();
                    break;
                case "delete":
                    LoescheBank();
                    break;
                case "ebics-sync":
                    EbicsAdmin(EbicsAdm.Query_Bankkeys_Sync);
                    break;
                case "ebics-keys":
                    EbicsAdmin(EbicsAdm.Query_Bankkeys);
                    break;
                case "ebics-keysync":
                    EbicsAdmin(EbicsAdm.Query_Bankkeys_Sync4);
                    break;
                case "ebics-prot":
                    EbicsAdmin(EbicsAdm.GetProtokol);
                    break;
                // Opens the EBICS extra dialog without passing the selected entry.
                case "ebicszusatz":
                    frmEbicsZusatz ectEbicsZusatz = new frmEbicsZusatz();
                    ectEbicsZusatz.ShowDialog();
                    break;
                case "edit":
                    Edit();
                    break;
                case "pinchange":
                    HbciChangePIN();
                    break;
                case "sync":
                    DoSync();
                    break;
                case "param":
                    DoHBCIAdmin("Param", false);
                    break;
                case "SupportBank":
                    SupportInstitutInfo();
                    break;
            }
        }

        /// <summary>
        /// Detailinformationen in die Tabelle (grdDetails) einsetzen
        /// </summary>
        /// <param name="BankID">Primärschlüssel der BankDaten</param>
        private void zeigeDetails(int BankID)
        {
            // Reads the access record and fills the two-column detail table with label and value
            // pairs. If SucheBankByID returns false, grdDetails is left unchanged.
            HbMedium medium;                    // Art des Zugangsmittels
            HbSecModus modus;                   // Art des Sicherheitsverfahren
            int i = 0;
            RecordSet rsBank = new RecordSet();

            if (clsDb.SucheBankByID(BankID, rsBank) == true)
            {
                grdDetails.Init(MibelixDataGrid.eModus.Details);
                // Ten rows are reserved, and the first seven are filled below.
                grdDetails.Rows = 10;
                medium = (HbMedium)rsBank.GetLong("Sicherheitsmedium");
                modus = (HbSecModus)rsBank.GetLong("SicherheitsModus");
                grdDetails.SetText(i, 0, "PIN gespeichert");
                // Only whether a PIN is stored is shown, as ja or nein; the PIN value itself is
                // not displayed.
                if (rsBank.GetValue("PIN") != "")
                {
                    grdDetails.SetText(i, 1, "ja");
                }
                else
                {
                    grdDetails.SetText(i, 1, "nein");
                }
                i++;
                grdDetails.SetText(i, 0, "URL / IP-Adresse");
                grdDetails.SetText(i, 1, rsBank.GetValue("Kommunikationsadresse"));
                i++;
                grdDetails.SetText(i, 0, "Kunden-ID");
                grdDetails.SetText(i, 1, rsBank.GetValue("KundenID"));
                i++;
                grdDetails.SetText(i, 0, "Online-Verfahren");
                grdDetails.SetText(i, 1, KontoEditZugang.MediumName(modus, medium));
                i++;
                grdDetails.SetText(i, 0, "Benutzerkennung");
                grdDetails.SetText(i, 1, rsBank.GetValue("Benutzerkennung"));
                i++;
                grdDetails.SetText(i, 0, "Online-BLZ");
                grdDetails.SetText(i, 1, rsBank.GetValue("Bankleitzahl"));
                i++;
                grdDetails.SetText(i, 0, "HBCI-Version");
                string hbciversion = rsBank.GetLong("HBCIVersion").ToString();
                // The stored number is shown with a dot after its first digit. Example: 300
                // becomes "3.00" and 220 becomes "2.20". A one-digit value leaves the value cell
                // empty.
                if (hbciversion.Length > 1) grdDetails.SetText(i, 1, hbciversion.Substring(0, 1) + "." + hbciversion.Substring(1));

                grdDetails.SetItemSource(false);
            }
        }

        /// <summary>
        /// Double-click edits the row under the pointer, found by its key, rather than the first
        /// selected row.
        /// </summary>
        private void grdDaten_GridDblClicked(int Row, int ID)
        {
            if (grdDaten.GetRowDataAsObject(ID) is GridDaten daten)
            {
                Edit(daten);
            }
        }

        /// <summary>
        /// The context menu is built only when a selected row has a row object. Otherwise the grid
        /// keeps whatever menu it had before.
        /// </summary>
        private void grdDaten_Popup(string key, Mibelix.Banco.Procs.MibelixContextMenu.PopupClickEvent clickEvent)
        {
            if (grdDaten.SelectedRows.Count > 0)
            {
                int grid_id = grdDaten.SelectedRows[0];
                if (grdDaten.GetRowDataAsObject(grid_id) is GridDaten daten)
                {
                    MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
                    zeigePopup(false, menu, daten);
                    grdDaten.CtxMenu = menu.GetContextMenu;
                }
            }
        }

        private void grdDaten_PopupClick(string key)
        {
            PopupClick(key);
        }

        /// <summary>
        /// Only the dock item "zugaenge" is handled here. Its two menu keys open the grid's column
        /// options or its search.
        /// </summary>
        private void Dock_MenuClick(string ItemKey, string MenuKey)
        {
            if (ItemKey == "zugaenge")
            {
                if (MenuKey == "tabanpassen")
                {
                    grdDaten.ZeigeOptions();
                }
                else if (MenuKey == "tabsuche")
                {
                    grdDaten.Search();
                }
            }
        }
    }
}
