/*
 * Shows the bank accounts of the Konten table in an editable grid and handles the actions on them:
 * edit, delete, fetch, renumber, zero the balance, EBICS/HBCI administration, copy to clipboard
 * and a support report. zeigeDaten rebuilds the main grid: active accounts are listed first in Nr
 * order, then inactive ones (negative Nr). For each row it attaches a GridDaten object, and most
 * handlers later read that object instead of querying the database again. zeigeDetails fills a
 * second grid for the selected row and must run only after a row has been selected. The flags
 * mbLoaded and mbKontoClickByList stop the grid from reacting to selections and combo values that
 * the code itself sets, such as during the first fill or while following an account change made
 * elsewhere.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Tabs;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;
using Mibelix.Banco.Update;
using Mibelix.Banco.Exe.Tabs.KontoEdit;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Exe.Forms;
using System.Security.Cryptography;
using Mibelix.Banco.Charts;
using System.Net.NetworkInformation;
using ElleRa;
using System.Data;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Import;
using Mibelix.Banco.Print;
using Path = System.IO.Path;
using Elements = Mibelix.Banco.Hbci.Elements;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaction logic for pageKontenverwaltung.xaml
    /// </summary>
    public partial class pageKontenverwaltung : MibelixPageBase
    {
        /// <summary>
        /// Column indexes used by AddKonto with SetText and SetCBItems. COL_NUM holds the
        /// sort-number combo box, and grdDaten_CBSelectionChanged only reacts to changes in that
        /// column.
        /// </summary>
        private const int COL_NUM = 0;
        private const int COL_NAM = 1;
        private const int COL_KTO = 2;
        private const int COL_IBA = 3;
        private const int COL_BLZ = 4;
        private const int COL_BNK = 5;
        private const int COL_ART = 6;
        private const int COL_NOT = 7;
        private const int COL_SDO = 8;
        /// <summary>
        /// Text of the last combo entry. That entry has ID -1, which grdDaten_CBSelectionChanged
        /// passes on as the new Nr, so choosing it gives the account a negative Nr and moves it to
        /// the inactive block.
        /// </summary>
        private const string TXT_INAKTIV = "inaktiv";

        /// <summary>
        /// True when the last zeigeDaten found at least one account. It decides which toolbar
        /// buttons are enabled and whether grdDaten_GridClicked does anything.
        /// </summary>
        private bool mbDaten = false;
        /// <summary>
        /// False only while the Loaded handler fills the grid. grdDaten_CBSelectionChanged ignores
        /// combo changes while it is false, so the values placed by SetCBItems during the first
        /// fill are never written back or resorted.
        /// </summary>
        private bool mbLoaded = false;
        /// <summary>
        /// Checked in KontoChanged: while it is true, an external account change does not move the
        /// grid selection.
        /// </summary>
        private bool mbKontoClickByGrid = false;
        /// <summary>
        /// Set by KontoChanged while it moves the grid selection itself. grdDaten_GridClicked then
        /// returns early, so the programmatic selection is not pushed back to the main window's
        /// account list.
        /// </summary>
        private bool mbKontoClickByList = false;

        public pageKontenverwaltung()
        {
            InitializeComponent();
            // Ties the dock control to the spDock panel; Dock_MenuClick handles its menu clicks.
            dock.Init(spDock);

            // The second argument of each entry is the key that tbUnten_Click switches on.
            tbUnten.Add("_Neu", "neu", "neu_auftrag");
            tbUnten.Add("_Ändern", "edit");
            tbUnten.Add("A_bruf", "abruf");
            tbUnten.Add("_Löschen", "delete");
            // The "zusatz" entry opens a popup rather than a click. tbUnten_Popup builds it, and
            // tbUnten_PopupClick sends the chosen key to PopupClick.
            tbUnten.AddPopup("_Mehr", "zusatz");

        }

        #region Page events

        //===============================================================================
        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        //===============================================================================
        {
            // Keeps combo-change handling off during the first fill; it is switched on again only
            // after zeigeDaten returns.
            mbLoaded = false;
            zeigeDaten();
            mbLoaded = true;
        }

        private void tbUnten_Click(string key)
        {
            // Keys not listed here, such as the "zusatz" popup button, fall through and do
            // nothing.
            switch (key)
            {
                case "neu": Neu(); break;
                case "delete": Loeschen(); break;
                case "abruf": Abruf(); break;
                case "edit": EditKonto(); break;
            }
        }

        //===============================================================================
        public override bool PageClosing()
        //===============================================================================
        {
            // Closing this page is never blocked.
            return true;
        }

        //===============================================================================
        public override void Aktualisiere()
        //===============================================================================
        {
            // A refresh requested from outside rebuilds the whole grid from the database.
            zeigeDaten();
        }

        //===============================================================================
        public override void RefreshLayout()
        //===============================================================================
        {
        }

        //===============================================================================
        public override void Drucken()
        //===============================================================================
        {
            // Printing happens only if the user confirms the print-range dialog and the printing
            // of the account list is allowed. Otherwise the method returns silently.
            DruckOptionen opt = clsDruck.WähleDruckBereich(DruckModus.Spalte);

            if (opt.Result)
            {
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.drucken_Kontenübersicht))
                {
                    string[] Head = { "Kontenliste" };
                    string[] Titel = clsDruck.GetHeaderNurTitel("Kontenliste");
                    string[] Footer = clsDruck.GetFooter();
                    string[] Footer2 = null;
                    grdDaten.Druck(opt, Titel, Head, Footer, Footer2);
                }
            }
        }

        //===============================================================================
        public override void KontoChanged()
        //===============================================================================
        {
            // Called when the active account changes somewhere else. It moves the grid selection
            // to that account, or to row 0 when there is no active account (ID 0) or its ID is not
            // in the grid.
            if (!mbKontoClickByGrid)
            {
                mbKontoClickByList = true;
                if (User.AktivKontoId == 0)
                {
                    grdDaten.Row = 0;
                }
                else
                {
                    grdDaten.SelectRowWithID(User.AktivKontoId);
                    if (grdDaten.SelectedRows.Count < 1) grdDaten.Row = 0;
                }
                mbKontoClickByList = false;
            }
        }



        #endregion

        #region Hilfsfunktionen

        //===============================================================================
        private void zeigeDaten()
        //===============================================================================
        {
            // Rebuilds the main grid from scratch. The recordset is walked twice: the first pass
            // adds accounts with Nr >= 0 in ascending Nr, and the second pass, after MoveFirst,
            // appends those with a negative Nr. All rows share one combo list. With 3 accounts it
            // reads 1, 2, 3, inaktiv, with IDs 1, 2, 3 and -1.
            int Row;

            try
            {
                grdDaten.Init(MibelixGridBase.eModus.Kontenverwaltung);
                grdDaten.Clear();
                // Starts with one row; AddKonto grows the grid to Row + 1 for each account it
                // adds.
                grdDaten.Rows = 1;

                // ORDER BY Nr makes both passes below keep ascending Nr order within their block.
                RecordSet rsKonten = new RecordSet("SELECT * FROM Konten ORDER BY Nr", User.Db);
                if (rsKonten.EOF)
                {
                    // With no accounts the grid stays empty and the details grid is not touched.
                    // Only the button states below are updated.
                    mbDaten = false;
                }
                else
                {
                    mbDaten = true;
                    Row = 0;
                    // One slot per possible position plus one for "inaktiv". The loop fills
                    // indexes 0 to RecordCount-1 with numbers 1 to RecordCount, and the last slot
                    // gets the -1 entry.
                    CBItem[] cbItems = new CBItem[rsKonten.RecordCount + 1];
                    CBItem item;

                    for (int i = 1; i <= rsKonten.RecordCount; i++)
                    {
                        item = new CBItem(i, (i).ToString());
                        cbItems.SetValue(item, i - 1);
                    };
                    item = new CBItem(-1, TXT_INAKTIV);
                    cbItems.SetValue(item, cbItems.Length - 1);

                    while (!rsKonten.EOF)
                    {
                        // First pass: only accounts with Nr >= 0, which includes Nr 0.
                        if (rsKonten.GetLong("Nr") >= 0)
                            AddKonto(rsKonten, ref Row, cbItems);
                        rsKonten.MoveNext();
                    }

                    // Rewinds for the second pass over the same recordset.
                    rsKonten.MoveFirst();
                    while (!rsKonten.EOF)
                    {
                        // Inactive accounts come after all active ones, so they always appear at
                        // the bottom.
                        if (rsKonten.GetLong("Nr") < 0)
                            AddKonto(rsKonten, ref Row, cbItems);
                        rsKonten.MoveNext();
                    }
                    rsKonten.Close();

                    // Hands the rows built by AddKonto to the grid. The selection calls below need
                    // this to have happened.
                    grdDaten.SetItemSource();
                    if (User.AktivKontoId == 0)
                    {
                        grdDaten.Row = 0;
                    }
                    else
                    {
                        // If the active account's row is not found, the selection falls back to
                        // row 0. The next line then makes the account in that selected row the
                        // active one.
                        grdDaten.SelectRowWithID(User.AktivKontoId);
                        if (grdDaten.SelectedRows.Count < 1) grdDaten.Row = 0;

                        GridDaten kto = grdDaten.GetRowDataAsObject(grdDaten.SelectedRows[0]) as GridDaten;
                        if (kto != null) User.SetzeAktivesKonto(kto.KontoID);
                    }

                    // zeigeDetails reads SelectedRows[0], so it is called only here, after a
                    // selection has been made.
                    zeigeDetails();
                }

                // With an empty table only "_Neu" stays enabled.
                tbUnten.EnableButton("edit", mbDaten);
                tbUnten.EnableButton("delete", mbDaten);
                tbUnten.EnableButton("abruf", mbDaten);
                tbUnten.EnableButton("zusatz", mbDaten);
            }
            catch (Exception ex)
            {
                // The method name is the dialog caption. The grid keeps whatever rows were built
                // before the error.
                System.Windows.MessageBox.Show(ex.Message, "zeigeGridKonten");
            }
        }

        //===============================================================================
        private void AddKonto(RecordSet rsKonten, ref int Row, CBItem[] cbItems)
        //===============================================================================
        {
            // Appends one account at index Row: grows the grid by one row, fills the visible
            // columns and attaches a GridDaten object keyed by the account ID. Row is increased
            // only when all steps succeed, so after an exception the next account reuses the same
            // index.
            try
            {
                bool bOffline = false;
                RecordSet rsBank = new RecordSet();

                // Grows the grid before any SetText on this row.
                grdDaten.Rows = Row + 1;
                grdDaten.SetRowData(Row, rsKonten.GetLong("ID"));
                grdDaten.SetText(Row, COL_NAM, rsKonten.GetValue("KontoName"));
                grdDaten.SetText(Row, COL_BLZ, rsKonten.GetValue("BLZ_Konto"));
                grdDaten.SetText(Row, COL_KTO, rsKonten.GetValue("KontoNummer"));
                grdDaten.SetText(Row, COL_IBA, clsSepa.FormatIBAN(rsKonten.GetValue("IBAN")));
                // Turns the stored Nr into an index in cbItems. Nr 1 to Length-1 gives Nr-1, any
                // negative Nr gives the last index ("inaktiv"), and 0 or a Nr that is too large
                // gives index 0. With 3 accounts (Length 4): Nr 3 gives index 2, Nr -2 gives 3,
                // and Nr 4 or 0 gives 0, which shows as "1".
                int Nr = rsKonten.GetLong("Nr");
                if (Nr > 0 && Nr < cbItems.Length)
                    Nr -= 1;
                else if (Nr < 0)
                    Nr = cbItems.Length - 1;
                else
                    Nr = 0;
                grdDaten.SetCBItems(Row, COL_NUM, cbItems, Nr);

                // These four types are treated as offline. Offline decides what the bank column
                // shows, keeps the default security mode below, and hides the fetch action.
                mibelixKontoTyp kontoTyp = (mibelixKontoTyp)rsKonten.GetLong("KontoTyp");
                switch (kontoTyp)
                {
                    case mibelixKontoTyp.KTO_OFFLINE:
                    case mibelixKontoTyp.KTO_OFFDEPOT:
                    case mibelixKontoTyp.KTO_FOREIGN:
                    case mibelixKontoTyp.KTO_KREDITKARTE: bOffline = true; break;
                }
                // Bank column: the bank name if the bank record is found. Otherwise offline
                // accounts show KundenID, and so do PayPal accounts without a BankID. An online
                // account whose bank is missing, or a PayPal account with an unknown BankID,
                // leaves the column empty.
                int BankID = rsKonten.GetLong("BankID");
                if (BankID != 0)
                {
                    if (clsDb.SucheBankByID(BankID, rsBank))
                    {
                        grdDaten.SetText(Row, COL_BNK, rsBank.GetValue("BankName"));
                    }
                    else if (bOffline)
                    {
                        grdDaten.SetText(Row, COL_BNK, rsKonten.GetValue("KundenID"));
                    }
                }
                else
                if (bOffline)
                {
                    grdDaten.SetText(Row, COL_BNK, rsKonten.GetValue("KundenID"));
                }
                else if (kontoTyp == mibelixKontoTyp.KTO_PAYPAL)
                    grdDaten.SetText(Row, COL_BNK, rsKonten.GetValue("KundenID"));
                grdDaten.SetText(Row, COL_ART, rsKonten.GetValue("Kontoproduktbezeichnung"));
                grdDaten.SetText(Row, COL_NOT, rsKonten.GetValue("Notiz"));

                // The balance is shown, with the currency in front, only if the user has the
                // balance right for this account ID. Otherwise the column stays blank.
                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.r_KontenInfoSaldo, rsKonten.GetLong("ID")))
                    grdDaten.SetText(Row, COL_SDO, rsKonten.GetValue("KontoWährung") + " " +
                        MibelixProcs.FormatBetragOut(rsKonten.GetValue("Saldo")));

                // plus alle versteckte Spalten
                HbSecModus mode = HbSecModus.mode_300;
                // Offline accounts keep mode_300. All others take SicherheitsModus from rsBank,
                // the bank recordset passed to SucheBankByID above.
                if (!bOffline)
                    mode = (HbSecModus)rsBank.GetLong("SicherheitsModus");
                // This hidden row object is what the other handlers read for the bank ID, type,
                // mode and name. SscKonto is true only when OnlineKonto equals 99.
                GridDaten gd = new GridDaten { BankID = rsKonten.GetLong("BankID"),
                    KontoID = rsKonten.GetLong("ID"),
                    Offline = bOffline,
                    KontoTyp = kontoTyp,
                    Modus = mode,
                    KontoName = rsKonten.GetValue("KontoName"),
                    KontoNummer = rsKonten.GetValue("KontoNummer"),
                    SscKonto = (rsKonten.GetLong("OnlineKonto") == 99),
                };
                // The object is stored under the account ID, while SetRowData above links the grid
                // row to that same ID.
                grdDaten.SetRowDataAsObject(rsKonten.GetLong("ID"), gd);
                Row += 1;
            }
            catch (Exception ex)
            {
                // Shows the full exception text, not just the message as zeigeDaten does.
                System.Windows.MessageBox.Show(ex.ToString(), "AddKonto");
            }
        }

        //==============================================================
        private void grdDaten_GridClicked(int Row, int ID)
        //==============================================================
        {
            // Ignores the selection change that KontoChanged makes itself.
            if (mbKontoClickByList) return;

            if (mbDaten)
            {
                // Refreshes the details, then makes the clicked account the selected one in the
                // main window's list. Rows with KontoID 0 are not passed on.
                zeigeDetails();
                GridDaten kto = grdDaten.GetRowDataAsObject(ID) as GridDaten;
                if (kto != null)
                {
                    if (kto.KontoID != 0)
                    {
                        Global.MainWin.ktoListe.KontoID = kto.KontoID;
                    }
                }
            }
        }

        //==============================================================
        private void EditKonto()
        //==============================================================
        {
            // Only the first selected row is edited.
            if (grdDaten.SelectedRows.Count > 0)
            {
                int Row = grdDaten.SelectedRows[0];
                GridDaten kto = grdDaten.GetRowDataAsObject(Row) as GridDaten;
                if (kto != null)
                {
                    EditKonto(kto);
                }
            }
        }

        //==============================================================
        private void EditKonto(GridDaten kto)
        //==============================================================
        {
            // Bitwise test, so any account type whose value contains every KTO_ONLINE bit gets an
            // IBAN/BIC check before editing. SSC accounts skip it.
            if ((kto.KontoTyp & mibelixKontoTyp.KTO_ONLINE) == mibelixKontoTyp.KTO_ONLINE)
            {
                if (!kto.SscKonto)
                    clsSepa.CheckAndGetIbanBic(kto.KontoID, false);
            }
            // Online accounts, other than SSC and PayPal ones, need an existing bank record. If it
            // is missing, the user can pick an institution. Cancelling that choice returns without
            // opening the editor. Answering No opens the editor anyway, with BankID set to 0.
            if (!kto.Offline && !kto.SscKonto && kto.KontoTyp != mibelixKontoTyp.KTO_PAYPAL)
            {
                RecordSet rsBank = new RecordSet();
                if (clsDb.SucheBankByID(kto.BankID, rsBank))
                {
                    rsBank.Close();
                }
                else
                {
                    rsBank.Close();
                    if (MibelixOption.MsgBox("Dieses Konto ist keinem Institut (Zugang/Medium) zugeordnet!" + Environment.NewLine +
                        "Möchten Sie das Konto jetzt einem Zugang/Medium zuordnen?", "Fehler",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        clsZugangsDaten ZugangsDaten = new clsZugangsDaten();
                        ZugangsDaten.KontoID = kto.KontoID;
                        ZugangsDaten.BankID = kto.BankID;
                        // A result of 0 or below means no institution was chosen, so editing is
                        // abandoned.
                        int bankID = clsForms.InstitutWaehlen(ZugangsDaten);
                        if (bankID > 0)
                        {
                            kto.BankID = bankID;
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        MibelixOption.MsgBox("Sie können bei Bedarf nun den Konto-Typ auf 'Offline-Konto' ändern.");
                        kto.BankID = 0;
                    }
                }
                rsBank = null;
            }

            // The editor gets the account's mode flags and its (possibly updated) bank ID.
            // Everything after ShowDialog runs however the dialog was closed.
            frmKontoEdit frmkto = new frmKontoEdit(false, kto.Offline, kto.KontoTyp, kto.SscKonto, kto.KontoID, kto.BankID);
            frmkto.Zugang.KontoDaten = true;
            frmkto.Zugang.KontoDaten = true;
            frmkto.ShowPinTan = false;
            frmkto.ShowDialog();

            // If the sort number changed, the other accounts are shifted first. Then the account
            // cache, the main window list and this grid are reloaded, in that order, so each reads
            // the data updated before it.
            if (frmkto.SortChanged)
                KontenResort(kto.KontoID, frmkto.NewNr, frmkto.OldNr);
            User.FillKonten();
            Global.MainWin.RefreshKonten(true);
            zeigeDaten();

            // Selects the active account again after the rebuild. Row 0 is set first so that
            // something stays selected if the ID is not found.
            int akId = User.Konten.AktivKontoID;
            grdDaten.Row = 0;
            grdDaten.SelectRowWithID(akId);
        }

        //==============================================================
        private void GrdDaten_GridAfterEdit(int row, int col, string NewText)
        //==============================================================
        {
            // The edited text is saved as the account's KontoName, and the cache and main window
            // are refreshed. Rows without a positive ID are ignored.
            int ID = grdDaten.GetRowData(row);
            if (ID > 0)
            {
                RecordSet rsKonto = new RecordSet();
                if (clsDb.SucheKontoByID(ID, rsKonto))
                {
                    rsKonto.SetValue("KontoName", NewText);
                    rsKonto.Update();
                    User.FillKonten();
                    Global.MainWin.RefreshKonten(true);
                }
            }
        }

        //==============================================================
        public static void KontoLöschen(GridDaten konto, bool byInstitut = false)
        //==============================================================
        {
            // Deletes the account and every row keyed by its KontoID in the dependent tables. The
            // SammelEinzel rows are deleted before Sammelaufträge because their subquery finds
            // them through the Sammelaufträge rows that still hold this KontoID.
            string SQL;
            string tmp = konto.KontoID.ToString();

            User.Db.Execute("DELETE FROM Konten WHERE ID = " + tmp);
            SQL = "DELETE FROM [Umsätze] WHERE KontoID = " + tmp;
            User.Db.Execute(SQL);
            SQL = "DELETE FROM [UmsZusatz] WHERE KontoID = " + tmp;
            User.Db.Execute(SQL);
            SQL = "DELETE FROM [OffeneUmsätze] WHERE KontoID = " + tmp;
            User.Db.Execute(SQL);
            SQL = "DELETE FROM [Aufträge] WHERE KontoID = " + tmp;
            User.Db.Execute(SQL);
            SQL = "DELETE FROM [Bestand] WHERE KontoID = " + tmp;
            User.Db.Execute(SQL);
            SQL = "DELETE FROM [Depot] WHERE KontoID = " + tmp;
            User.Db.Execute(SQL);
            SQL = "DELETE FROM Auszüge WHERE KontoID = " + tmp;
            User.Db.Execute(SQL);
            SQL = "DELETE FROM Rechnungen WHERE KontoID = " + tmp;
            User.Db.Execute(SQL);
            SQL = "DELETE FROM Regeln WHERE KontoID = " + tmp;
            User.Db.Execute(SQL);
            SQL = "DELETE FROM SammelEinzel WHERE SammelID in (select ID from Sammelaufträge where KontoID = " + tmp + ")";
            User.Db.Execute(SQL);
            SQL = "DELETE FROM Sammelaufträge WHERE KontoID = " + tmp;
            User.Db.Execute(SQL);

            // When called for an institution (byInstitut true) or for an account without a bank,
            // the empty-bank check is skipped.
            if (!byInstitut & konto.BankID != 0)
                CheckBankLeer(konto.BankID);
        }

        //==============================================================
        private static void CheckBankLeer(int BankID)
        //==============================================================
        {
            // prüfen ob Bank keinem Konto mehr zugeordnet: evt. löschen
            RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE BankID = " + BankID.ToString(), User.Db);
            // Runs only when State() returns 1 and no account refers to the bank any more. After
            // the user confirms, the bank's Daten rows are deleted and then the bank record
            // itself.
            if (rs.State() == 1)
            {
                if (rs.EOF)
                {
                    RecordSet rsB = new RecordSet();
                    if (clsDb.SucheBankByID(BankID, rsB))
                    {
                        if (MibelixOption.MsgBox("Dem Institut " + rsB.GetValue("BankName") +
                            " sind keine Konten mehr zugeordnet. Möchten Sie dieses Institut ebenfalls löschen?",
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            User.Db.Execute("DELETE FROM Daten WHERE BankID = " + BankID.ToString());
                            rsB.Delete(true);
                        }
                    }
                }
            }
        }


        //===============================================================================
        public void PopupClick(string Key)
        //===============================================================================
        {
            // Common handler for the toolbar popup and the grid context menu. The keys match those
            // added in zeigePopup. Several cases act on the first selected row.
            switch (Key)
            {
                case "abruf": Abruf(); break;
                case "NeuKonto": Neu(); break;
                case "DelKonto": Loeschen(); break;
                case "ebics-sync": EbicsAdmin(EbicsAdm.Sync); break;
                case "ebics-keys": EbicsAdmin(EbicsAdm.Keys); break;
                case "ebics-keysync": EbicsAdmin(EbicsAdm.KeyResync); break;
                case "ebics-prot": EbicsAdmin(EbicsAdm.DLProt); break;
                case "ebicszusatz":
                    frmEbicsZusatz f = new frmEbicsZusatz();
                    f.ShowDialog();
                    break;
                case "copy": KontoCopy(); break;
                case "Edit": EditKonto(); break;
                case "Drucken": Drucken(); break;
                case "pinchange":
                    int Row1 = grdDaten.SelectedRows[0];
                    GridDaten gk1 = grdDaten.GetRowDataAsObject(Row1) as GridDaten;
                    if (gk1 != null)
                        clsHbciAdmin.HbciChangePIN(gk1.BankID, gk1.Modus);
                    break;
                case "sync": DoSync(); break;
                case "param":
                    int Row2 = grdDaten.SelectedRows[0];
                    GridDaten gk2 = grdDaten.GetRowDataAsObject(Row2) as GridDaten;
                    if (gk2 != null)
                        DoHBCIAdmin("Param", gk2.BankID, false);
                    break;
                case "SupportKonto": SupportKontoInfo(); break;
                case "bpd":
                    int Row4 = grdDaten.SelectedRows[0];
                    GridDaten gk3 = grdDaten.GetRowDataAsObject(Row4) as GridDaten;
                    if (gk3 != null)
                    {
                        // "bpd" runs the "Anon" admin step with messages on; "param" runs "Param"
                        // with messages off.
                        DoHBCIAdmin("Anon", gk3.BankID, true);
                    }
                    break;
                case "null": KontoNull(); break;

            }
        }

        //===============================================================================
        private void zeigeDetails()
        //===============================================================================
        {
            // Fills the two-column details grid from a fresh database read of the selected
            // account. Accounts that are not offline, PayPal or EBICS get 12 rows: 5 access rows,
            // currency and holder, then 5 limit and balance rows, which matches Rows 2 + 10.
            // Offline, PayPal and EBICS accounts get only the 2 shared rows.
            string tmp;
            bool bOffline, bPayPal, bEbics;
            RecordSet rsKonto = new RecordSet();
            // Row starts at -1 because each field increments it before writing, so the first field
            // lands in row 0.
            int Row = -1;

            int gridRow = grdDaten.SelectedRows[0];
            GridDaten kto = grdDaten.GetRowDataAsObject(gridRow) as GridDaten;

            if (kto != null && clsDb.SucheKontoByID(kto.KontoID, rsKonto))
            {
                tmp = "";
                tmp = rsKonto.GetValue("GVs");

                bOffline = kto.Offline;
                bPayPal = (kto.KontoTyp == mibelixKontoTyp.KTO_PAYPAL);
                bEbics = (kto.Modus == HbSecModus.mode_EBICS);

                // Re-initialises the grid on each call so no rows from the previous account are
                // left behind.
                grdDetails.Init(MibelixGridBase.eModus.Details);
                grdDetails.Rows = 2;
                if (!(bOffline | bPayPal | bEbics))
                {
                    grdDetails.Rows += 10;
                    Row++;
                    grdDetails.SetText(Row, 0, "IBAN");
                    grdDetails.SetText(Row, 1, clsSepa.FormatIBAN(rsKonto.GetValue("IBAN")));
                    Row++;
                    grdDetails.SetText(Row, 0, "BIC");
                    grdDetails.SetText(Row, 1, rsKonto.GetValue("BIC"));
                    Row++;
                    grdDetails.SetText(Row, 0, "Unter-Kontonummer");
                    grdDetails.SetText(Row, 1, rsKonto.GetValue("UnterKonto"));
                    Row++;
                    grdDetails.SetText(Row, 0, "Kunden-ID");
                    grdDetails.SetText(Row, 1, rsKonto.GetValue("KundenID"));
                    Row++;
                    grdDetails.SetText(Row, 0, "Bankleitzahl (Konto)");
                    grdDetails.SetText(Row, 1, rsKonto.GetValue("BLZ_Konto"));
                }
                Row++;
                grdDetails.SetText(Row, 0, "Konto-Währung");
                grdDetails.SetText(Row, 1, rsKonto.GetValue("KontoWährung"));
                Row++;
                grdDetails.SetText(Row, 0, "Konto-Inhaber");
                // Tabs inside the stored holder name are shown as spaces.
                grdDetails.SetText(Row, 1, rsKonto.GetValue("Name").Replace('\t', ' '));
                if (!(bOffline || bPayPal || bEbics))
                {
                    Row++;
                    grdDetails.SetText(Row, 0, "Konto-Limit");
                    grdDetails.SetText(Row, 1, rsKonto.GetValue("KontolimitWährung") + " " + rsKonto.GetValue("KontoLimitBetrag"));

                    tmp = "";
                    // The one-letter limit kind becomes a word. An unknown letter leaves it empty,
                    // giving just " (Tage: n)".
                    switch (rsKonto.GetValue("KontoLimitArt"))
                    {
                        case "E": tmp = "Einzelauftragslimit"; break;
                        case "T": tmp = "Tageslimit"; break;
                        case "W": tmp = "Wochenlimit"; break;
                        case "M": tmp = "Monatslimit"; break;
                        case "Z": tmp = "Zeitlimit"; break;
                    }
                    tmp = tmp + " (Tage: " + rsKonto.GetValue("KontoLimitTage") + ")";
                    Row++;
                    grdDetails.SetText(Row, 0, "Limit-Art / Tage");
                    grdDetails.SetText(Row, 1, tmp);
                    Row++;
                    grdDetails.SetText(Row, 0, "Saldo vorgemerkte Buchungen");
                    grdDetails.SetText(Row, 1, rsKonto.GetValue("SaldoVorgemerkt"));
                    Row++;
                    grdDetails.SetText(Row, 0, "Kreditlinie");
                    grdDetails.SetText(Row, 1, rsKonto.GetValue("Kreditlinie"));
                    Row++;
                    grdDetails.SetText(Row, 0, "Verfügbarer Betrag");
                    grdDetails.SetText(Row, 1, rsKonto.GetValue("BetragVerfügbar"));
                }
                grdDetails.SetItemSource();
                // Enables fetching only for accounts that are not offline, overriding the state
                // zeigeDaten set from mbDaten.
                tbUnten.EnableButton("abruf", !bOffline);
            }
        }

        //===============================================================================
        private void Abruf()
        //===============================================================================
        {
            // The fetch dialog opens only if the selected row has account data attached.
            int Row = grdDaten.SelectedRows[0];
            GridDaten kto = grdDaten.GetRowDataAsObject(Row) as GridDaten;
            if (kto != null)
            {
                frmKontoAbfrage frm = new frmKontoAbfrage();
                frm.ShowDialog();
            }
        }

        //===============================================================================
        private void Loeschen()
        //===============================================================================
        {
            // Each selected account is confirmed and deleted one by one. The page and grid are
            // refreshed once at the end, and only if at least one deletion was confirmed.
            bool bChange = false;

            if (grdDaten.SelectedRows.Count > 0)
            {
                for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
                {
                    int Row = grdDaten.SelectedRows[i];
                    GridDaten kto = grdDaten.GetRowDataAsObject(Row) as GridDaten;
                    if (kto != null)
                    {
                        bChange |= LoescheKonto(kto);
                    }
                }
                if (bChange)
                {
                    clsPages.Refresh(MibelixOption.mibelixPages.pageKontenverwaltung);
                    zeigeDaten();
                }
            }
        }

        //===============================================================================
        public static bool LoescheKonto(GridDaten kto)
        //===============================================================================
        {
            // Uses the account number in the prompt when the name is empty. Returns true only when
            // the user confirmed and the deletion ran, followed by the cache reload, the
            // base-account check and the display refresh.
            int ID = kto.KontoID;
            string tmp = kto.KontoName;
            if (tmp == "")
            {
                tmp = kto.KontoNummer;
            }
            if (MibelixOption.MsgBox("Möchten Sie das Konto " + tmp + " wirklich löschen?" +
                "\n\nACHTUNG: Es gehen dabei alle Umsätze und sonstigen Daten dieses Kontos verloren!",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                KontoLöschen(kto, false);
                User.FillKonten();
                CheckBasisKonto();
                clsAnzeige.AktualisiereAnzeige();

                return true;
            }
            return false;
        }

        //===============================================================================
        private void Neu()
        //===============================================================================
        {
            // A new account is started with the bank of the first selected row, or 0 when nothing
            // is selected.
            int bankID = 0;

            if (grdDaten.SelectedRows.Count > 0)
            {
                int Row = grdDaten.SelectedRows[0];
                GridDaten kto = grdDaten.GetRowDataAsObject(Row) as GridDaten;
                if (kto != null)
                {
                    bankID = kto.BankID;
                }
            }

            clsHbSubs.NeuesKontoNeueBank(bankID);
            // The grid is rebuilt only if this page is still the current page after the call.
            if (Global.CurrentPage.Title == Title)
            {
                zeigeDaten();
            }
        }



        //===============================================================================
        private void KontenResort(int ID, int NrNeu, int NrAlt)
        //===============================================================================
        {
            // Renumbers the other accounts so that the account with this ID can move from NrAlt to
            // NrNeu. The caller sets that account's own Nr. A value of -1 (inactive) is treated as
            // the position Count + 1. Moving from 2 to 5 shifts accounts 3 to 5 down to 2 to 4.
            // Moving from 5 to 2 shifts accounts 2 to 4 up to 3 to 5.
            int Nr;
            long von, bis;
            int Abst;

            if (NrAlt == -1) NrAlt = User.Konten.Count + 1;
            if (NrNeu == -1) NrNeu = User.Konten.Count + 1;

            // A new Nr of 0 or below, or an unchanged Nr, leaves every account as it is.
            if (NrNeu > 0 & NrNeu != NrAlt)
            {
                if (NrNeu > NrAlt)
                {
                    von = NrAlt + 1;
                    bis = NrNeu;
                    Abst = -1;
                }
                else
                {
                    von = NrNeu;
                    bis = NrAlt - 1;
                    Abst = 1;
                }

                RecordSet rsKonto = new RecordSet("SELECT * FROM Konten ORDER BY Nr", User.Db);
                while (!rsKonto.EOF)
                {
                    // The moved account is skipped so that its new Nr is not shifted again.
                    if (ID != rsKonto.GetLong("ID"))
                    {
                        Nr = rsKonto.GetLong("Nr");
                        if (Nr >= von && Nr <= bis)
                        {
                            Nr += Abst;
                            rsKonto.SetLong("Nr", Nr);
                        }
                    }
                    rsKonto.MoveNext();
                }
                rsKonto.Update();
                rsKonto.Close();
                // Reloads the account cache so it holds the new order.
                User.FillKonten();
            }
        }

        //===============================================================================
        private void DoSync()
        //===============================================================================
        {
            int Row = grdDaten.SelectedRows[0];
            GridDaten kto = grdDaten.GetRowDataAsObject(Row) as GridDaten;
            if (kto != null)
            {
                // PIN/TAN access is refreshed through the "Param" admin step without messages;
                // every other mode uses a full HBCI sync. The grid is rebuilt in both cases.
                if (kto.Modus == HbSecModus.mode_PINTAN)
                    clsHbciAdmin.HbciAdmin("Param", kto.BankID, false);
                else
                    clsHbciAdmin.HbciSync(kto.BankID);
                zeigeDaten();
            }
        }



        //===============================================================================
        private void DoHBCIAdmin(string Kennung, int BankID, bool bMsg = true)
        //===============================================================================
        {
            // The grid is rebuilt only when the admin step returns true.
            if (clsHbciAdmin.HbciAdmin(Kennung, BankID, bMsg))
            {
                zeigeDaten();
            }
        }

        //===============================================================================
        private void SupportKontoInfo()
        //===============================================================================
        {
            // Writes a support report for the selected account to SupportKontoInfo.txt in the
            // app-data folder, then opens it in Notepad. The report covers the account fields, the
            // bank access and, for online types, the allowed business transactions and bank
            // parameters.
            string[] GVs;
            string tmp = "";
            HbSecModus modus = HbSecModus.mode_300;
            HbMedium HbMedium = HbMedium.Datei;
            RecordSet rsKonto = new RecordSet();

            int Row = grdDaten.SelectedRows[0];
            GridDaten kto = grdDaten.GetRowDataAsObject(Row) as GridDaten;
            if (kto == null) return;

            KontoDaten konto = User.Konten.ItemByID(kto.KontoID);
            // User.Konten only resolves accounts it holds. Any account it cannot find gets the
            // "active accounts only" message.
            if ((object)konto == null)
            {
                MibelixOption.MsgBox("Diese Funktion ist nur für aktive Konten verfügbar");
                return;
            }
            // AuszugDatum, the fetch and account flags, and the media lines below come from the
            // record of User.AktivKontoId, not from the selected row.
            if (!clsDb.SucheKontoByID(User.AktivKontoId, rsKonto))
            {
                MibelixOption.MsgBox("Konto nicht gefunden");
                return;
            }

            // StreamWriter with only a path overwrites the file. The using block closes it before
            // Notepad opens it at the end.
            using (StreamWriter sw = new StreamWriter(Global.PathAppData + "SupportKontoInfo.txt"))
            {
                sw.WriteLine("Konto-Daten für Support");
                sw.WriteLine(Global.ProgrammName + " Version " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.Banco_Version));
                sw.WriteLine(Global.Comm.StatusText);
                sw.WriteLine();
                sw.WriteLine("Kontoname    : " + konto.KontoName);
                sw.WriteLine("Kontonummer  : " + konto.KontoNummer);
                if (konto.KontoTyp != mibelixKontoTyp.KTO_PAYPAL)
                    sw.WriteLine("Unterkontonr : " + konto.UnterKonto);
                sw.WriteLine("Kontowährung : " + konto.KontoWährung);
                sw.WriteLine("IBAN         : " + konto.IBAN);
                sw.WriteLine("BIC          : " + konto.BIC);
                sw.WriteLine("BLZ Konto    : " + konto.BLZ_Konto);
                sw.WriteLine("Bankname     : " + konto.BankName);
                sw.WriteLine("Inhaber      : " + konto.Inhaber);

                // Types not listed here, such as offline credit-card or foreign accounts, print
                // only the enum name with an empty description.
                switch (konto.KontoTyp)
                {
                    case mibelixKontoTyp.KTO_ONLINE: tmp = "Online-Konto"; break;
                    case mibelixKontoTyp.KTO_DEPOT: tmp = "Wertpapierdepot"; break;
                    case mibelixKontoTyp.KTO_OFFLINE: tmp = "Offline-Konto"; break;
                    case mibelixKontoTyp.KTO_PAYPAL: tmp = "PayPal-Konto"; break;
                    case mibelixKontoTyp.KTO_OFFDEPOT: tmp = "Offline-Wertpapierdepot"; break;
                    case mibelixKontoTyp.KTO_ONLINE_DEPOT: tmp = "Online- und Depot-Konto"; break;
                }

                sw.WriteLine("Kontotyp     : " + konto.KontoTyp.ToString() + " / " + tmp);
                sw.WriteLine("Icon         : " + konto.Icon);
                sw.WriteLine("HBCI-Version : " + konto.HBCIVersion);
                sw.WriteLine("Ums-Datum    : " + konto.UmsStand);
                sw.WriteLine("Auszugs-Datum: " + rsKonto.GetValue("AuszugDatum"));
                sw.WriteLine("Auszug-Turnus: " + rsKonto.GetLong("AuszugTurnus").ToString());
                sw.WriteLine("nächst.Auszug: " + rsKonto.GetValue("AuszugNext"));
                sw.WriteLine("Abruf-Flags:   " + rsKonto.GetLong("Abruf").ToString());
                sw.WriteLine("Konto-Flags:   " + rsKonto.GetLong("Flags").ToString());
                sw.WriteLine("KontoID      : " + konto.KontoID.ToString());
                sw.WriteLine("BankID       : " + konto.BankID.ToString());
                sw.WriteLine("Kunden-ID    : " + konto.KundenID);
                if (konto.KontoTyp != mibelixKontoTyp.KTO_PAYPAL)
                {
                    sw.WriteLine("Medien       : " + rsKonto.GetValue("Medien").Replace('\t'.ToString(), "|"));
                    sw.WriteLine("BenutzerMed  : " + rsKonto.GetValue("BenutzerMedien").Replace('\t'.ToString(), "|"));
                }
                sw.WriteLine();

                sw.WriteLine("______________________________________");
                if (kto.BankID > 0)
                {
                    RecordSet rsBank = new RecordSet();
                    if (clsDb.SucheBankByID(kto.BankID, rsBank))
                    {
                        modus = (HbSecModus)rsBank.GetLong("SicherheitsModus");
                        HbMedium = (HbMedium)rsBank.GetLong("Sicherheitsmedium");
                        // EBICS versions are derived from stored fields, each with its raw value
                        // in brackets. Port 512 gives X002, anything else X001. BankLand 2 gives
                        // A005, otherwise Port 4 gives A006, otherwise A004. KeyLen 131072 gives
                        // E002, anything else E001.
                        if (modus == HbSecModus.mode_EBICS)
                        {
                            sw.WriteLine("Modus        : EBICS");
                            if (HbMedium == HbMedium.Chip)
                                tmp = "Chipkarte";
                            else
                                tmp = "Datei: " + MibelixOption.GetFullPath(rsBank.GetValue("SicherheitsDatei"));
                            sw.WriteLine("Medium       : " + tmp);
                            sw.WriteLine("URL          : " + rsBank.GetValue("Kommunikationsadresse"));
                            sw.WriteLine("Partner-ID   : " + rsBank.GetValue("KundenID"));
                            sw.WriteLine("User-ID      : " + rsBank.GetValue("Benutzerkennung"));
                            sw.WriteLine("Host-ID      : " + rsBank.GetValue("Bankleitzahl"));
                            sw.WriteLine("ContactName  : " + rsBank.GetValue("MediumName"));
                            if (rsBank.GetLong("Port") == 512)
                                tmp = "X002";
                            else
                                tmp = "X001";
                            sw.WriteLine("Auth.Version : " + tmp + " (" + rsBank.GetLong("Port").ToString() + ")");
                            if (rsBank.GetLong("BankLand") == 2)
                                tmp = "A005";
                            else if (rsBank.GetLong("Port") == 4)
                                tmp = "A006";
                            else
                                tmp = "A004";
                            sw.WriteLine("Sign.Version : " + tmp + " (" + rsBank.GetLong("BankLand").ToString() + ")");
                            if (rsBank.GetLong("KeyLen") == 131072)
                                tmp = "E002";
                            else
                                tmp = "E001";
                            sw.WriteLine("Encr.Version : " + tmp + " (" + rsBank.GetLong("KeyLen").ToString() + ")");
                        }
                        else
                        {
                            sw.WriteLine("Benutzerkenn : " + rsBank.GetValue("Benutzerkennung"));
                            // Medium text: chip card first, then PIN mode, otherwise file. Only
                            // file access prints the file path and key length, where a stored
                            // KeyLen of 0 is printed as 768.
                            if (HbMedium == HbMedium.Chip)
                                tmp = "Chipkarte";
                            else if (modus == HbSecModus.mode_PIN)
                                tmp = "PIN";
                            else
                            {
                                tmp = "Datei";
                                sw.WriteLine("Datei        : " + MibelixOption.GetFullPath(rsBank.GetValue("SicherheitsDatei")));

                                if (rsBank.GetLong("KeyLen") == 0)
                                    sw.WriteLine("Schlüsselläng: 768 (0)");
                                else
                                    sw.WriteLine("Schlüssellänge:" + rsBank.GetLong("KeyLen").ToString());
                            }
                            sw.WriteLine("Medium       : " + tmp);
                            sw.WriteLine("Modus        : " + KontoEditZugang.MediumName(modus, HbMedium));
                            sw.WriteLine("URL          : " + rsBank.GetValue("Kommunikationsadresse"));
                            sw.WriteLine("UPD-Version  : " + rsBank.GetLong("UPDVersion").ToString());
                            sw.WriteLine("Kunden-ID    : " + rsBank.GetValue("KundenID"));
                            sw.WriteLine("TAN-Verfahren: " + rsBank.GetValue("TANVerfahren"));
                            sw.WriteLine("    erlaubt  : " + rsBank.GetValue("TANVerfErlaubt"));
                        }

                        // Only the length of the stored PIN is written, as asterisks.
                        sw.WriteLine("PIN-Vorgabe  : " + new string('*', rsBank.GetValue("PIN").Length));
                        sw.WriteLine("Bank-Flags   : " + rsBank.GetLong("Flags"));
                    }
                    else
                    {
                        sw.WriteLine(" FEHLER: Bank nicht gefunden!");
                    }
                }
                else
                {
                    sw.WriteLine(" keine Bank zugeordnet");
                }

                // The transaction and bank-parameter section is written only for these four online
                // or depot types.
                if ((konto.KontoTyp == mibelixKontoTyp.KTO_ONLINE) |
                    (konto.KontoTyp == mibelixKontoTyp.KTO_ONLINE_DEPOT) |
                    (konto.KontoTyp == mibelixKontoTyp.KTO_DEPOT) |
                    (konto.KontoTyp == mibelixKontoTyp.KTO_ONLINE_SONST))
                {
                    sw.WriteLine();
                    sw.WriteLine("______________________________________");
                    sw.WriteLine("Erlaubte Geschäftsvorfälle für dieses Konto:");
                    sw.WriteLine("  Nur diese erlaubt = " + konto.NurErlaubteGVs.ToString());
                    if (modus == HbSecModus.mode_EBICS)
                    {
                        // EBICS order types are stored joined by '+'. Each is printed with its
                        // description.
                        GVs = konto.EbicsOrders.Split('+');
                        for (int i = 0; i < GVs.Length; i++)
                        {
                            sw.WriteLine(GVs[i] + "  " + clsEbics.EbicsOrderText(GVs[i]));
                        }
                    }
                    else
                    {
                        GVs = konto.GVs.Split('+');
                        for (int i = 0; i < GVs.Length; i++)
                        {
                            // Entries shorter than 5 characters are skipped. The segment text is
                            // looked up by the first 5 characters of each entry.
                            if (GVs[i].Length > 4)
                                sw.WriteLine(GVs[i] + "  " + HbciSegmente.GetSegmentText(GVs[i].Substring(0, 5)));
                        }

                        sw.WriteLine();
                        sw.WriteLine("______________________________________");
                        sw.WriteLine("Bankparameter");
                        sw.WriteLine("BLZ Bank     : " + konto.BLZ_Bank);
                        MibelixBPD bpd = new MibelixBPD();
                        // Loads the bank parameters for the bank code and HBCI version from the
                        // app-data folder. If loading fails, an error line and bpd.BankName are
                        // written instead.
                        if (bpd.Load(konto.BLZ_Bank, konto.HBCIVersion, Global.PathAppData, true, false))
                        {
                            sw.WriteLine("BPD Bankname : " + bpd.BankName);
                            sw.WriteLine("unterstützte HBCI-Versionen: " + bpd.GetValue("HIBPA", Elements.HIBPA_2_1));
                            sw.WriteLine("Unterstütze Sicherheitsverfahren: " + bpd.SicherheitsVerfahren.VerfahrenString);
                            sw.WriteLine();

                            sw.WriteLine("Erlaubte Geschäftsvorfälle laut Bankparameter:");
                            sw.WriteLine();
                            for (int i = 0; i < bpd.GVs.GVs.Count; i++)
                            {
                                if (bpd.GVs.GVs[i].Kennung.Length > 4)
                                    sw.WriteLine(bpd.GVs.GVs[i].Kennung + "  " + bpd.GVs.GVs[i].Text);
                            }

                            sw.WriteLine();

                            if (bpd.GVs.IsAllowed("HKKAZ")) sw.WriteLine("Umsätze        : Tage gespeichert: " + bpd.GetValue("HIKAZS", Elements.Parameter, SubElements.Zeitraum));
                            if (bpd.GVs.IsAllowed("HKCDE")) sw.WriteLine("SEPA-Dauerauftr: Max Vorlaufzeit: " + bpd.GetValue("HICDES", Elements.Parameter, SubElements.MaximaleVorlaufzeit));
                            if (bpd.GVs.IsAllowed("HKDSE"))
                            {
                                sw.WriteLine("SEPA-EinzelLast: Min Vorlauf RCUR: " + bpd.GetValue("HIDSES", Elements.Parameter, SubElements.MinimaleVorlaufzeitOhneListeRCUR));
                                sw.WriteLine("               : Max Vorlauf RCUR: " + bpd.GetValue("HIDSES", Elements.Parameter, SubElements.MaximaleVorlaufzeitOhneListeRCUR));
                                sw.WriteLine("               : Min Vorlauf FRST: " + bpd.GetValue("HIDSES", Elements.Parameter, SubElements.MinimaleVorlaufzeitOhneListeFRST));
                                sw.WriteLine("               : Descriptor      : " + bpd.GetValue("HIDSES", Elements.Parameter, SubElements.DatumSignierteAuftragsdatenZulaessig));
                            }
                            if (bpd.GVs.IsAllowed("HKDME"))
                            {
                                sw.WriteLine("SEPA-SammelLast: Min Vorlauf RCUR : " + bpd.GetValue("HIDMES", Elements.Parameter, SubElements.MinimaleVorlaufzeitOhneListeRCUR));
                                sw.WriteLine("               : Max Vorlauf RCUR : " + bpd.GetValue("HIDMES", Elements.Parameter, SubElements.MaximaleVorlaufzeitOhneListeRCUR));
                                sw.WriteLine("               : Min Vorlauf FRST : " + bpd.GetValue("HIDMES", Elements.Parameter, SubElements.MinimaleVorlaufzeitOhneListeFRST));
                                sw.WriteLine("               : Max Vorlauf FRST : " + bpd.GetValue("HIDMES", Elements.Parameter, SubElements.MaximaleVorlaufzeitOhneListeRCUR));
                            }
                            if (bpd.GVs.IsAllowed("HKCCS")) sw.WriteLine("SEPA-Überweis  : Descriptor       : " + bpd.GetValue("HICCSS", Elements.Parameter, SubElements.DatumSignierteAuftragsdatenZulaessig));
                            if (bpd.GVs.IsAllowed("HKCUM")) sw.WriteLine("SEPA-Übertrag  : Descriptor       : " + bpd.GetValue("HICUMS", Elements.Parameter, SubElements.DatumSignierteAuftragsdatenZulaessig));
                            if (bpd.GVs.IsAllowed("HKDSC")) sw.WriteLine("               : Descriptor       : " + bpd.GetValue("HIDSCS", Elements.Parameter, SubElements.DatumSignierteAuftragsdatenZulaessig));
                            if (bpd.GVs.IsAllowed("HKDMC")) sw.WriteLine("               : Descriptor       : " + bpd.GetValue("HIDMCS", Elements.Parameter, SubElements.DatumSignierteAuftragsdatenZulaessig));
                            if (bpd.GVs.IsAllowed("HKIPZ")) sw.WriteLine("SEPA-InstantPay: Descriptor       : " + bpd.GetValue("HIIPZS", Elements.Parameter, SubElements.DatumSignierteAuftragsdatenZulaessig));

                            sw.WriteLine();
                            sw.WriteLine("______________________________________");
                            sw.WriteLine("TAN-Verfahren:");
                            sw.WriteLine("Einschritt zulässig: " + bpd.GetValue("HITANS", Elements.Parameter, SubElements.Einschritt));
                            tmp = bpd.GetValue("HITANS", Elements.Parameter, SubElements.Hashalgorithmus);
                            // Hash values 0 and 1 are given a name; any other value is printed as
                            // it is.
                            if (tmp == "0")
                                tmp = " 0 = kein";
                            else if (tmp == "1")
                                tmp = " 1 = RIPEMD-160";
                            sw.WriteLine("Hashwert-Verfahren: " + tmp);
                            if (bpd.TANVerfahren.Count == 0)
                                sw.WriteLine("kein 2-Schritt-Verfahren unterstützt");
                            else
                            {
                                for (int i = 0; i < bpd.TANVerfahren.Count; i++)
                                {
                                    sw.WriteLine(bpd.TANVerfahren[i].Verfahren + " " + bpd.TANVerfahren[i].Name);
                                    sw.WriteLine("  ZKA: " + bpd.TANVerfahren[i].ZKAVerfahren + " / Text: " + bpd.TANVerfahren[i].Text);
                                    sw.WriteLine("  TechID=" + bpd.TANVerfahren[i].TechID + " / TANBezErf=" + bpd.TANVerfahren[i].BezTANMediumErf.ToString() + " / Prozess: " + bpd.TANVerfahren[i].Prozess);
                                }
                            }

                            sw.WriteLine();
                            sw.WriteLine("______________________________________");
                            sw.WriteLine("Kontoauszug:");
                            if (bpd.GVs.IsAllowed("HKKAU")) sw.WriteLine("Übersicht (HKKAU): unterstützt");
                            else sw.WriteLine("Übersicht (HKKAU): nicht unterstützt");
                            if (bpd.GVs.IsAllowed("HKEKA"))
                            {
                                sw.WriteLine("Abruf (HKEKA): unterstützt");
                                tmp = bpd.GetValue("HIEKAS", Elements.Parameter, SubElements.EinreichungDatenformate);
                                sw.WriteLine("Formate:");
                                // The format codes are found with Contains on the raw value: "3"
                                // is listed as pdf, "1" as MT940, "2" as ISO.
                                if (tmp.Contains("3")) sw.WriteLine("3-pdf");
                                if (tmp.Contains("1")) sw.WriteLine("1-MT940");
                                if (tmp.Contains("2")) sw.WriteLine("2-ISO");
                            }
                            else sw.WriteLine("Abruf (HKEKA): nicht unterstützt");

                            sw.WriteLine();
                        }
                        else
                        {
                            sw.WriteLine();
                            sw.WriteLine("FEHLER beim Laden der BPD");
                            sw.WriteLine(bpd.BankName);
                        }
                    }
                }
            }
            // Opens the finished file, which the using block has already closed.
            Global.StartProgram("Notepad.exe", Global.PathAppData + "SupportKontoInfo.txt");
        }

        //===============================================================================
        private static void CheckBasisKonto()
        //===============================================================================
        {
            // Runs only for an imported user with a base account set. If no row in Konten has that
            // account number, or the table is empty, Global.Comm.BasisKonto is cleared.
            bool bFound=false;

            if (Global.Comm.User.State == gardaRiaState.imported &
                Global.Comm.User.BasisKonto != "")
            {
                RecordSet rsKonto = new RecordSet("SELECT * FROM Konten", User.Db);
                if (!rsKonto.EOF)
                {
                    rsKonto.MoveFirst();
                    while (!rsKonto.EOF)
                    {
                        if(rsKonto.GetValue("KontoNummer")== Global.Comm.User.BasisKonto)
                        {
                            bFound = true;
                            break;
                        }
                        rsKonto.MoveNext();
                    }
                    if(!bFound)
                    {
                        Global.Comm.BasisKonto = "";
                    }
                }
                else
                {
                    Global.Comm.BasisKonto = "";
                }
                rsKonto.Close();
            }
        }

        //===============================================================================
        private void KontoCopy()
        //===============================================================================
        {
            // Copies the active account from the user's cache, not the grid selection. Tabs in the
            // holder name are removed rather than replaced by spaces.
            KontoDaten kto = User.AktivKonto;
            if ((object)kto != null)
            {
                string Text = "Kontoname   : " + kto.KontoName + Environment.NewLine;
                Text += "Kontonummer : " + kto.KontoNummer + Environment.NewLine;
                Text += "Bankleitzahl: " + kto.BLZ_Konto + Environment.NewLine;
                Text += "IBAN        : " + kto.IBAN + Environment.NewLine;
                Text += "BIC         : " + kto.BIC + Environment.NewLine;
                Text += "Kontoinhaber: " + kto.Inhaber.Replace('\t'.ToString(), "") + Environment.NewLine;

                MibelixProcs.SetClipboardText(Text);
            }
        }

        //===============================================================================
        private void EbicsAdmin(EbicsAdm modus)
        //===============================================================================
        {
            // Runs the chosen EBICS admin action for the bank of the first selected row.
            int Row = grdDaten.SelectedRows[0];
            GridDaten kto = grdDaten.GetRowDataAsObject(Row) as GridDaten;
            if (kto != null)
            {
                clsEbics.EbicsAdmin(modus, kto.BankID);
            }
        }






        #endregion

        #region Event-Handling

        //===============================================================================
        private void grdDaten_GridDblClicked(int Row, int ID)
        //===============================================================================
        {
            // A double click opens the editor for the clicked account, looked up by its ID.
            GridDaten kto = grdDaten.GetRowDataAsObject(ID) as GridDaten;
            if (kto != null)
            {
                EditKonto(kto);
            }
        }

        //===============================================================================
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        //===============================================================================
        {
            // Builds the toolbar's "Mehr" menu for the first selected row. bMehr true leaves out
            // new, delete and edit, which the toolbar already offers.
            int Row = grdDaten.SelectedRows[0];
            GridDaten kto = grdDaten.GetRowDataAsObject(Row) as GridDaten;
            if (kto == null) return;

            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            zeigePopup(true, menu, kto);
        }

        //===============================================================================
        private void tbUnten_PopupClick(string key)
        //===============================================================================
        {
            PopupClick(key);
        }

        //===============================================================================
        private void grdDaten_CBSelectionChanged(int row, int col, int ID)
        //===============================================================================
        {
            // The combo's ID is the new Nr: 1 to N, or -1 for inactive. The row's account is
            // written first, then the others are shifted and the grid is rebuilt. Moving Nr 4 to 1
            // stores 1, and KontenResort then moves the accounts at 1 to 3 to 2 to 4.
            if (mbLoaded)
            {
                if (col == COL_NUM)
                {
                    int ID0 = grdDaten.GetRowData(row);
                    int NrNeu = ID;
                    RecordSet rsKonto = new RecordSet();
                    if (clsDb.SucheKontoByID(ID0, rsKonto))
                    {
                        int NrAlt = rsKonto.GetLong("Nr");
                        if (NrAlt != NrNeu)
                        {
                            rsKonto.SetLong("Nr", NrNeu);
                            rsKonto.Update();
                            KontenResort(ID0, NrNeu, NrAlt);
                            zeigeDaten();
                        }
                        rsKonto.Close();
                    }
                }
            }
        }

        //===============================================================================
        private void zeigePopup(bool bMehr, MibelixContextMenu menu, GridDaten kto)
        //===============================================================================
        {
            // Builds the account menu. The grid version (bMehr false) adds new, delete and edit.
            // Fetching is offered for online accounts only. PayPal and SSC accounts get no EBICS
            // or HBCI items. EBICS accounts that need a sync get only the key-sync item. Zero
            // balance, copy, support report and print are always added.
            if (!bMehr)
            {
                menu.AddMenu("Neues Konto", "NeuKonto");
                menu.AddMenu("Konto löschen", "DelKonto", true);
                menu.AddMenu("Ändern", "Edit", true);
                menu.AddSeparator();
            }

            if (!kto.Offline)
            {
                menu.AddMenu("Abruf (Konto-Abfrage)", "abruf");
                menu.AddSeparator();
            }

            if (kto.KontoTyp != mibelixKontoTyp.KTO_PAYPAL & !kto.SscKonto)
            {
                if (kto.Modus == HbSecModus.mode_EBICS)
                {
                    menu.AddMenu("EBICS-Zusatzfunktionen", "ebicszusatz");
                    menu.AddSeparator();
                    if (kto.NeedSync)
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
                    }
                }
                else
                {
                    menu.AddMenu("Synchronisierung", "sync");
                    menu.AddSeparator();

                    menu.AddMenu("Online-Zugang aktualisieren", "param");
                    menu.AddSeparator();

                    menu.AddMenu("Bankparameter abrufen", "bpd");
                    menu.AddSeparator();
                }
            }

            menu.AddMenu("Konto-Saldo auf 0,00 setzen", "null");
            menu.AddSeparator();

            menu.AddMenu("Konto-Daten in Zwischenablage kopieren", "copy");
            menu.AddSeparator();

            menu.AddMenu("Konto-Infos für Support", "SupportKonto");
            menu.AddSeparator();

            menu.AddMenu("Drucken", "Drucken");

            // Both callers end with the toolbar's context menu set to this menu; grdDaten_Popup
            // also assigns it to the grid.
            tbUnten.SetContextMenu(menu.GetContextMenu);
        }

        //===============================================================================
        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        //===============================================================================
        {
            // Without a selected row no context menu is built.
            if (grdDaten.SelectedRows.Count > 0)
            {
                int Row = grdDaten.SelectedRows[0];
                GridDaten kto = grdDaten.GetRowDataAsObject(Row) as GridDaten;
                if (kto == null) return;

                MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
                zeigePopup(false, menu, kto);
                grdDaten.CtxMenu = menu.GetContextMenu;
            }
        }

        //===============================================================================
        private void grdDaten_PopupClick(string key)
        //===============================================================================
        {
            PopupClick(key);
        }

        /// <summary>
        /// After a confirmation that defaults to No, writes the text "0,00" as the account's
        /// balance, then reloads the cache and the grid.
        /// </summary>
        private void KontoNull()
        //===============================================================================
        {
            if (grdDaten.SelectedRows.Count > 0)
            {
                int Row = grdDaten.SelectedRows[0];
                GridDaten kto = grdDaten.GetRowDataAsObject(Row) as GridDaten;
                if (kto != null)
                {
                    if (MibelixOption.MsgBox("Möchten Sie den Saldo des Kontos " + kto.KontoName + " auf 0,00 setzen?", "Saldo",
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        RecordSet rsKonto = new RecordSet();
                        if (clsDb.SucheKontoByID(kto.KontoID, rsKonto))
                        {
                            rsKonto.SetValue("Saldo", "0,00");
                            rsKonto.Update();
                            rsKonto.Close();
                            User.FillKonten();
                            zeigeDaten();
                        }
                        rsKonto = null;
                    }
                }
            }
        }

        //===============================================================================
        private void Dock_MenuClick(string ItemKey, string MenuKey)
        //===============================================================================
        {
            // Only the "konten" dock item is handled: "tabanpassen" opens the grid's column
            // options and "tabsuche" opens its search.
            if (ItemKey == "konten")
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
        #endregion
    }
}
