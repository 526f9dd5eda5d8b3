/*
 * Runs the start page, which puts an account list, two data panels that the user can switch, a
 * chart, a quick payment form and a list of hints into the dock container start. The Loaded
 * handler and Aktualisiere call zeigeDaten. When clsPages.RefreshUebersicht is set, zeigeDaten
 * rebuilds the page, or shows the archive view or the welcome view. When the flag is clear, it
 * only reacts to a change of the active account. Each panel's type is kept in mGrid and its
 * account in the StartKonto settings, which RefreshGrid reads back. Context menus encode actions
 * as "name:param" keys, and PopupClick dispatches them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

using System.Drawing;
using System.Drawing.Imaging;

using Mibelix.Banco;
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Charts;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.WpfControls;

using Mibelix.Banco.Export;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Charts.Controls;
using Mibelix.Banco.DockControls;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaktionslogik für pageUebersicht.xaml
    /// </summary>
    public partial class pageUebersicht : MibelixPageBase
    {
        /// <summary>
        /// Account id last handled by KontoChanged. While no full refresh is pending, zeigeDaten
        /// compares it with User.AktivKontoId to decide whether the panels must follow a new active
        /// account. It starts at -1, so the first comparison differs for any real id.
        /// </summary>
        private int mKontoID = -1;
        /// <summary>
        /// Stays false while the Loaded handler runs. KontoChanged passes it to SetzeKonto, so an
        /// account change during loading takes the default-account branch instead of the click
        /// branch.
        /// </summary>
        private bool mbLoaded;

        /// <summary>
        /// Indexed by panel number, so panels 1 and 2 index the array directly. zeigeGrid writes an
        /// entry, and the double-click, popup, save and menu handlers read it to learn what a panel
        /// currently shows.
        /// </summary>
        private int[] mGrid = new int[3];

        /// <summary>
        /// Last rendered chart, kept so that ImgAuswertung_SizeChanged can redraw it at a new size.
        /// It is null until GeneriereChart or the Grafik menu assigns it, and resizes before then
        /// do nothing.
        /// </summary>
        private UCBanco7Chart mChart = null;
        /// <summary>
        /// Holds the grid that MoveDetails steps through. The double-click handlers set it just
        /// before ShowUmsDetails and reset it to null once that call returns.
        /// </summary>
        private MibelixHierarchieGrid grdUmsDetails = null;

        /// <summary>
        /// Grid types as stored in StartGrid1/StartGrid2 and in mGrid. GRID_AUFT and GRID_UMSV use
        /// the flat MibelixDataGrid, and all other types use the MibelixHierarchieGrid (see
        /// GetGrid). Unknown values are shown as GRID_UMSA through the default branch of zeigeGrid.
        /// </summary>
        const int GRID_UMSA = 0;
        const int GRID_UMSN = 1;
        const int GRID_UMSV = 2;
        const int GRID_AUFT = 3;
        const int GRID_LAST = 4;
        /// <summary>
        /// GRID_UMSM is the only type that carries a month count. SetzeGrid asks for that count in
        /// a dialog and stores it in StartMonate1 or StartMonate2.
        /// </summary>
        const int GRID_UMSM = 5;

        /// <summary>
        /// InitializeComponent must come first, because the next steps use the named elements it
        /// creates. The dock container is bound to spDock, and the payment form gets the user's
        /// database, categories, accounts and images. The Log calls trace how far startup got.
        /// </summary>
        public pageUebersicht()
        {
            Log.Add("pageUebersicht: InitComponent");
            InitializeComponent();

            Log.Add("pageUebersicht: start.Init");
            start.Init(spDock);
            Log.Add("pageUebersicht: Zahl.Init");
            mibelixZahl.Init(User.Db, User.Kategorien, User.Konten, Global.Images);
        }

        public override void Aktualisiere()
        {
            // Setting the flag makes zeigeDaten do a full rebuild instead of only checking for an
            // account change.
            clsPages.RefreshUebersicht = true;
            zeigeDaten(true);
        }


        public void AktualisiereOhneChart()
        {
            // speziell für Update ohne Chart anzuzeigen
            clsPages.RefreshUebersicht = true;
            // Passing false gives the same full rebuild as Aktualisiere, except that zeigeChart is
            // skipped.
            zeigeDaten(false);
        }


        public override void RefreshLayout()
        {
            // The payment form does not follow the page background by itself, so it is copied
            // here. zeigeChart renders the chart again, but only if the Grafik element is visible
            // and the user holds the rights.
            mibelixZahl.Background = Background;
            grdKonten.SetColors();
            zeigeChart();

            grdKonten.Refresh();
            grdDaten1.Refresh();
            grdDaten2.Refresh();
        }

        public override void Drucken()
        {
            // Only the account list is printed. When opt.Result is false, nothing is printed.
            DruckOptionen opt = clsDruck.WähleDruckBereich(DruckModus.Alle);

            if (opt.Result)
            {
                string[] Len = { "Kontenliste" };
                string[] Header = clsDruck.GetHeaderNurTitel("Kontenliste");
                string[] Footer = clsDruck.GetFooter();
                // The Total array names the column passed to Druck as the total column.
                string[] Total = { "Saldo" };

                grdKonten.Druck(opt, Header, Len, Footer, Total);
            }
        }

        /// <summary>
        /// Saves the column layout of the two flat grids. Any exception is swallowed and true is
        /// returned in every case, so saving can never block the page from closing.
        /// </summary>
        public override bool PageClosing()
        {
            // gridsettings speichern
            try
            {
                grdDaten1.SaveColumns();
                grdDaten2.SaveColumns();
            }
            catch (Exception) { }

            return true;
        }

        /// <summary>
        /// The order of steps matters. The row is selected, then SetzeKonto (which takes the click
        /// branch once loading is done) writes the account into StartKonto1 and StartKonto2.
        /// RefreshGrid then reads those settings. Storing mKontoID last stops zeigeDaten from
        /// calling this method again for the same account.
        /// </summary>
        public override void KontoChanged()
        {
            grdKonten.SelectRowWithID(User.AktivKontoId);
            SetzeKonto(User.AktivKontoId, (mbLoaded)); // == nach klick auf konto
            RefreshGrid();
            mKontoID = User.AktivKontoId;
        }

        /// <summary>
        /// Dispatches the account grid's action keys. "konto" and "ums" select an account, and an
        /// ID of 0 or less means no single account. The "abruf" keys start fetches, and the
        /// remaining keys open other pages, forms or the CSV export.
        /// </summary>
        private void grdKonten_GridClicked(string Key, int ID)
        {
            if ((Key == "konto") || (Key == "ums"))
            {
                // The previous active account is captured before SetzeKonto, because SetzeKonto
                // makes ID the active account when ID is positive. A comparison made afterwards
                // would always match.
                int KontoID = User.AktivKontoId;

                SetzeKonto(ID, true); // == nach klick auf konto

                if (ID > 0)
                {
                    // Clicking the account that is already active only redraws the panels. A
                    // different account is announced through RaiseKontoChangedEvent instead.
                    if (KontoID == ID) RefreshGrid();
                    else RaiseKontoChangedEvent(ID);
                }
                else
                {
                    // An ID of 0 or less has already set both panel accounts to that value in
                    // SetzeKonto, so the panels only need to be redrawn.
                    RefreshGrid();
                }
            }
            else if (Key == "abruf")
            {
                if (ID > 0) clsGVs.AktualisiereKontoById(ID, true);
            }
            else if (Key == "abrufalle")
            {
                clsGVs.AlleAktualisieren(true, -1);
            }
            else if (Key == "abrufallemarkierte")
            {
                clsGVs.MarkierteKontenAktualisieren(true, -1);
            }
            else if (Key == "abrufgruppe")
            {
                clsGVs.AlleAktualisieren(false, ID);
            }
            else if (Key == "abrufgruppemarkierte")
            {
                clsGVs.MarkierteKontenAktualisieren(true, ID);
            }
            else if (Key == "verwalt")
            {
                clsPages.NavigateToPage(MibelixOption.mibelixPages.NeueVerwaltungKonten);
            }
            else if (Key == "export")
            {
                grdKonten.ExportCSV();
            }
            else if (Key == "abfrage")
            {
                clsForms.ShowKontoAbfrage(ID);
            }
            else if (Key == "umsanzeigen")
            {
                // Chooses the bookings page by account type: Spar and Tagesgeld go to pageUmsatz,
                // and Kredit goes to pageUmsatzkredit. Any other type, or a null AktivKonto after
                // SetzeAktivesKonto, reaches the fallback below. The return statements keep the
                // fallback from running after a specific page was opened.
                User.SetzeAktivesKonto(ID);

                if (User.AktivKonto != null)
                {
                    if ((User.AktivKonto.KontoTyp == mibelixKontoTyp.Spar) || (User.AktivKonto.KontoTyp == mibelixKontoTyp.Tagesgeld))
                    {
                        clsPages.NavigateToPage(MibelixOption.mibelixPages.pageUmsatz);
                        return;
                    }
                    else if (User.AktivKonto.KontoTyp == mibelixKontoTyp.Kredit)
                    {
                        clsPages.NavigateToPage(MibelixOption.mibelixPages.pageUmsatzkredit);
                        return;
                    }
                }
                clsPages.NavigateToPage(MibelixOption.mibelixPages.pageUmsatzakt); // fallback

            }
            else if (Key == "zahlung")
            {
                User.SetzeAktivesKonto(ID);
                clsPages.NavigateToPage(MibelixOption.mibelixPages.pageNeueZahlungNeu);
            }
            else if (Key == "Einz")
            {
                // "Einz" and "Ausz" open the same payment page with different modes, lladen and
                // ueberweisung.
                clsPages.NavigateToZahlPage(ID, MibelixZahlform.MibelixZahlModus.lladen);
            }
            else if (Key == "Ausz")
            {
                clsPages.NavigateToZahlPage(ID, MibelixZahlform.MibelixZahlModus.ueberweisung);
            }
        }

        private void grdKonten_GridDblClicked(string Key, int ID)
        {
            // Rows with an ID of 0 or less, such as a summary row, open nothing.
            if (ID > 0)
            {
                clsPages.NavitateToUms(ID);
            }
        }


        private void pageUebersicht_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Add("  pageUebersicht: Loaded Start");

            // Clearing the flag first means any KontoChanged call made during this handler takes
            // the default-account path in SetzeKonto.
            mbLoaded = false;

            mibelixZahl.Background = Background;

            Log.Add("  pageUebersicht: zeigeDaten");
            // Whether this rebuilds the page depends on clsPages.RefreshUebersicht. When the flag
            // is clear, only a changed active account is handled.
            zeigeDaten(true);

            // Called separately, because zeigeDaten shows the unlock status (through ZeigeStatus)
            // only on its full-rebuild path with accounts present.
            zeigeFreischaltung();

            mbLoaded = true;
            Log.Add("  pageUebersicht: Finished");
        }

        private void zeigeFreischaltung()
        {
            // The status text is always refreshed. Only the visibility of the link depends on the
            // licence state below.
            tbFreischalt.Text = Global.Comm.StatusText;

            // The unlock link is shown only while the licence state is below MIBELIX_FREISCHALT;
            // this relies on the order of the gardaRiaState values.
            if (Global.Comm.User.State < gardaRiaState.MIBELIX_FREISCHALT)
            {
                tbFreischaltLink.Visibility = Visibility.Visible;
            }
            else
            {
                tbFreischaltLink.Visibility = Visibility.Collapsed;
            }
        }

        private void grdDaten1_GridDblClicked(int Row, int ID)
        {

            // Details open only while panel 1 shows the GRID_UMSA type. For that type GetGrid
            // makes the hierarchical grid visible, which is why grdDatenHier1 is used for the
            // stepping below.
            if ((ID > 0) && (mGrid[1] == GRID_UMSA))
            {
                grdUmsDetails = grdDatenHier1;
                clsForms.ShowUmsDetails(new frmUmsDetails.DelegateMove(MoveDetails), ID, Row, grdUmsDetails.Rows);
                // Cleared after ShowUmsDetails returns, so that MoveDetails is tied to the grid
                // only during that call.
                grdUmsDetails = null;
            }
        }

        private void grdDaten2_GridDblClicked(int Row, int ID)
        {
            // Same as the panel 1 handler, but for panel 2 and its hierarchical grid
            // grdDatenHier2.
            if ((ID > 0) && (mGrid[2] == GRID_UMSA))
            {
                grdUmsDetails = grdDatenHier2;
                clsForms.ShowUmsDetails(new frmUmsDetails.DelegateMove(MoveDetails), ID, Row, grdUmsDetails.Rows);
                grdUmsDetails = null;
            }
        }


        /// <summary>
        /// Callback used by the details form to step to the previous or next booking. The row is
        /// clamped to 0..Rows-1: with Rows = 5 and Row = 4, a step down leaves Row at 4. pos
        /// receives the resulting row, and the booking id of that row is returned. grdUmsDetails
        /// must not be null when this runs.
        /// </summary>
        private int MoveDetails(bool up, out int pos)
        {
            int id;

            if (up)
            {
                if (grdUmsDetails.Row > 0) grdUmsDetails.Row--;
            }
            else
            {
                if (grdUmsDetails.Row < (grdUmsDetails.Rows - 1)) grdUmsDetails.Row++;
            }
            pos = grdUmsDetails.Row;
            id = grdUmsDetails.GetRowData(pos);
            return id;
        }

        private void lnkAnpassen_Click(object sender, RoutedEventArgs e)
        {
            // When Anpassen returns true, zeigeDaten runs. It rebuilds fully only if
            // clsPages.RefreshUebersicht is already set; otherwise it only checks for an account
            // change.
            if (start.Anpassen() == true)
            {
                zeigeDaten(true);
            }
        }

        private void lnkFreischalt_Click(object sender, RoutedEventArgs e)
        {
            clsComm.StartWizard();
        }

        /// <summary>
        /// Redraws only the panels whose dock elements are visible. Type, account and month count
        /// come from the settings, and the type is stored as a string that the string overload of
        /// zeigeGrid parses.
        /// </summary>
        private void RefreshGrid()
        {
            if (start.ElementSichtbar("Daten1"))
            {
                zeigeGrid("Daten1", MibelixOption.Setting.StartGrid1, 1, MibelixOption.Setting.StartKonto1, MibelixOption.Setting.StartMonate1);
            }
            if (start.ElementSichtbar("Daten2"))
            {
                zeigeGrid("Daten2", MibelixOption.Setting.StartGrid2, 2, MibelixOption.Setting.StartKonto2, MibelixOption.Setting.StartMonate2);
            }
        }


        private void zeigeKonten()
        {
            // Rebuilds the account grid from the current User.Konten items each time, so changes
            // to the accounts appear after this call.
            grdKonten.Initialise(User.Konten.Items, Global.Images, User.Db);
            grdKonten.Fill();
            // A StartKonto1 of 0 means the panels show all accounts, so row ID 0 is selected
            // instead of the active account.
            if (MibelixOption.Setting.StartKonto1 == 0) grdKonten.SelectRowWithID(0);
            else grdKonten.SelectRowWithID(User.AktivKontoId); // User.AktivKontoId == Konto aus letzter Sitzung 
        }

        private void zeigeGrid(string key, string typ, int GridNr, int KontoID, int Monate)
        {
            // A stored type that is not a known constant reaches the default branch of the int
            // overload and is shown as GRID_UMSA.
            int itype = MibelixProcs.StringToInt(typ);
            zeigeGrid(key, itype, GridNr, KontoID, Monate);
        }

        /// <summary>
        /// Fills panel GridNr with data of type typ and sets its dock title. KontoID 0 means all
        /// accounts. For any other KontoID the title names User.AktivKonto, not the account with
        /// the id KontoID, and the title suffix stays empty when there is no active account. The
        /// count outputs of the fill calls are not used here.
        /// </summary>
        private void zeigeGrid(string key, int typ, int GridNr, int KontoID, int Monate)
        {
            int anteil;
            int anteileSum;
            int anteilHaben;
            string txt;
            string target = "";

            if (KontoID == 0) target = " für alle Konten";
            else
            {
                if (User.AktivKonto != null) target = " des Kontos " + User.AktivKonto.KontoName;
            }

            // Recorded before filling, so the popup, double-click and save handlers see the new
            // type even if a fill call throws.
            mGrid[GridNr] = typ;

            switch (typ)
            {
                case GRID_UMSN: // Ungelesene
                    txt = "Ungelesene Umsätze" + target;
                    // GetGrid switches the panel to the control this type needs and returns it, so
                    // the cast matches the type chosen in GetGrid.
                    MibelixHierarchieGrid grdH = (MibelixHierarchieGrid)GetGrid(GridNr, typ);
                    clsGrid.GridFillUmsNeu(grdH, true, out anteil, out anteileSum, out anteilHaben, KontoID);
                    break;

                case GRID_UMSV: // UmsVor
                    txt = "Umsatzvorschau" + target;
                    MibelixDataGrid grdV = (MibelixDataGrid)GetGrid(GridNr, typ);

                    // The preview starts from the active account's balance, parsed by BetragWert.
                    // Without an active account, the flat grid is made visible but not filled.
                    if (User.AktivKonto != null)
                    {
                        double anfang = MibelixProcs.BetragWert(User.AktivKonto.Saldo);
                        double heute = 0;
                        double sumUms = 0;

                        clsGrid.GridFillUmsVor(grdV, ref anfang, out heute, out sumUms, true);
                    }

                    break;

                case GRID_AUFT: // Auftr
                    txt = "Offene Aufträge" + target;
                    RecordSet rd = new RecordSet();
                    MibelixDataGrid grdA = (MibelixDataGrid)GetGrid(GridNr, typ);
                    // The account id itself is not passed here; only whether it is 0 (all
                    // accounts) selects the true or false variant.
                    if (KontoID == 0) clsGrid.GridFillAuftrStartSeite(grdA, ref rd, true);
                    else clsGrid.GridFillAuftrStartSeite(grdA, ref rd, false);

                    break;

                case GRID_LAST: // last
                    txt = "Unbekannte Lastschriften" + target;
                    MibelixHierarchieGrid grdU = (MibelixHierarchieGrid)GetGrid(GridNr, typ);
                    clsGrid.GridFillLasWarn(grdU, false, out anteilHaben, KontoID, true);
                    break;

                case GRID_UMSM:
                    txt = "Umsätze der letzten " + Monate.ToString() + " Monate" + target;
                    MibelixHierarchieGrid grdM = (MibelixHierarchieGrid)GetGrid(GridNr, typ);
                    clsGrid.GridFillUmsMonate(grdM, Monate, KontoID);
                    break;

                default: // UmsAkt = 0
                    txt = "Aktuellste Umsätze" + target;
                    MibelixHierarchieGrid grdD = (MibelixHierarchieGrid)GetGrid(GridNr, typ);
                    clsGrid.GridFillUmsAkt(grdD, KontoID);
                    break;
            }
            Log.Add("  pageUebersicht: zeigeGrid: Nr=" + GridNr + " " + txt);

            DockControls.MibelixDockItem item = start.ItemByKey(key);
            // The title is only set when the dock item with this key exists.
            if (item != null) item.Title = txt;
        }

        /// <summary>
        /// Maps the payment form's buttons. "save" and "split" both save, with split passed as
        /// true, and "send" saves and then transmits.
        /// </summary>
        private void mibelixZahl_ButtonClick(string Key, int ID, string Reserve)
        {
            if (Key == "save") ZahlSave(false);
            else if (Key == "send") ZahlSend();
            else if (Key == "split") ZahlSave(true);
        }

        /// <summary>
        /// Keys have the form "name:param". For example "umsRead:42" gives key "umsRead" and p =
        /// 42. A key without a colon keeps p at 0. The default branch works on the unsplit Key with
        /// dash-prefixed forms such as "Abf-17".
        /// </summary>
        public void PopupClick(string Key)
        {
            int p = 0;
            string key = Key;

            // The check pos > 0 means a colon at the very first position is not treated as a
            // separator.
            int pos = Key.IndexOf(":");
            if (pos > 0)
            {
                p = MibelixProcs.StringToInt(Key.Substring(pos + 1));
                key = Key.Substring(0, pos);
            }

            switch (key)
            {
                case "aktual": Aktualisiere(); break;
                case "copybic": CopyBIC(p); break;
                case "copyiban": CopyIBAN(p); break;
                case "standard":
                    break;
                case "edit": ZeigeOptionen(); break;
                case "Konten": clsPages.NavigateToPage(MibelixOption.mibelixPages.NeueVerwaltungKonten); break;
                case "GridUmsAkt": SetzeGrid(GRID_UMSA, p); break;
                case "GridAuft": SetzeGrid(GRID_AUFT, p); break;
                case "GridUmsNeu": SetzeGrid(GRID_UMSN, p); break;
                case "GridLast": SetzeGrid(GRID_LAST, p); break;
                case "GridUmsVor": SetzeGrid(GRID_UMSV, p); break;
                case "GridUmsMon": SetzeGrid(GRID_UMSM, p); break;
                case "umsClipboard": UmsExport(true, p); break;
                case "umsDetails":
                    // Here p is the booking id taken from the menu key, and both position and row
                    // count are passed as 0.
                    clsForms.ShowUmsDetails(new frmUmsDetails.DelegateMove(MoveDetails), p, 0, 0);
                    break;
                case "umsRead":
                    clsUms.MarkAsRead(p);
                    // Each read-marking action redraws the panels, so that unread lists and
                    // markers update at once.
                    RefreshGrid();
                    break;
                case "umsReadKonto":
                    clsUms.KontoAllRead(p);
                    RefreshGrid();
                    break;
                case "umsReadAll":
                    clsUms.AllRead();
                    RefreshGrid();
                    break;
                case "umsZahl": UmsZahlung(p); break;
                // For this key, p is the panel number: 1 selects grdDaten1, and any other value
                // selects grdDaten2. Details are shown only when exactly one row is selected.
                case "umsVorDetails":
                    MibelixDataGrid target1 = null;
                    if (p == 1)
                    {
                        target1 = grdDaten1;
                    }
                    else
                    {
                        target1 = grdDaten2;
                    }
                    if (target1 != null)
                    {
                        if (target1.SelectedRows.Count == 1)
                        {
                            pageUmsatzvorschau.zeigeDetails(target1);
                        }
                    }
                    break;
                case "GridSend": clsSend.HbDoSend(false, false, true); break;
                case "Aufträge": clsPages.NavigateToPage(MibelixOption.mibelixPages.Auftraege); break;
                case "KontenAnpassen": break;
                case "Zahlung": if (MibelixOption.ShowOptions("Zahlung") == true) Aktualisiere(); break;
                case "export": break;

                default:
                    // Prefix keys carry the id after the prefix: Substring(4) fits "Abf-", "Ums-"
                    // and "Zahl" (all four characters long), and Substring(5) fits "Kurs-".
                    // "Zahlung" never gets here, because it has its own case above.
                    if (Key.StartsWith("Abf-")) clsForms.ShowKontoAbfrage(MibelixProcs.StringToInt(Key.Substring(4)));
                    else if (Key.StartsWith("Ums-")) clsPages.NavitateToUms(MibelixProcs.StringToInt(Key.Substring(4)));
                    else if (Key.StartsWith("Zahl"))
                    {
                        User.SetzeAktivesKonto(MibelixProcs.StringToInt(Key.Substring(4)));
                        clsPages.NavigateToPage(MibelixOption.mibelixPages.pageNeueZahlungNeu);
                    }
                    else if (Key.StartsWith("Einz")) clsPages.NavigateToPage(MibelixOption.mibelixPages.pageNeueZahlungNeu);
                    else if (Key.StartsWith("Ausz")) clsPages.NavigateToPage(MibelixOption.mibelixPages.pageNeueZahlungNeu);
                    else if (Key.StartsWith("Kurs-"))
                    {
                        if (frmUmrechnung.GetKurs(MibelixProcs.StringToInt(Key.Substring(5)), User.Konten) == true)
                        {
                            // The account grid is rebuilt only when GetKurs returns true.
                            zeigeKonten();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the context menu for panel Index. Actions that depend on the panel type come
        /// first, then an "Anzeigen" submenu that lists every other type. Each menu key carries
        /// either the selected row's id or the panel index, which PopupClick later splits off. An
        /// IDSelected of 0 means no row is selected, so the row-specific entries are left out.
        /// </summary>
        private void zeigePopupGrid(int IDSelected, int Index, MibelixContextMenu menu)
        {
            string key = "GridAnz"; // GridAnzeigen
            int iTyp = mGrid[Index];
            int kontoId = 0;

            if (Index == 0)
            {
                kontoId = MibelixOption.Setting.StartKonto1;
            }
            else
            {
                kontoId = MibelixOption.Setting.StartKonto2;
            }
            switch (iTyp)
            {
                case GRID_UMSA:
                    if (IDSelected > 0)
                    {
                        menu.AddMenu("Details anzeigen", "umsDetails:" + IDSelected);
                        menu.AddMenu("Zahlung erstellen", "umsZahl:" + IDSelected);
                        menu.AddMenu("Umsatz in Zwischenablage kopieren", "umsClipboard:" + IDSelected);
                        menu.AddSeparator();
                        menu.AddMenu("Umsatz als gelesen markieren", "umsRead:" + IDSelected);
                        menu.AddSeparator();
                        // A panel account of 0 or less stands for all accounts, so the bulk action
                        // then marks every account's bookings as read instead of one account's.
                        if (kontoId <= 0)
                            menu.AddMenu("Alle Umsätze aller Konten als gelesen markieren", "umsReadAll");
                        else
                            menu.AddMenu("Alle Umsätze des Kontos als gelesen markieren", "umsReadKonto:" + kontoId);
                        menu.AddSeparator();
                    }
                    break;

                case GRID_AUFT:
                    menu.AddMenu("Offene Aufträge senden", "GridSend");
                    menu.AddMenu("Aufträge bearbeiten", "Aufträge");
                    break;

                case GRID_UMSV:
                    if (IDSelected > 0)
                    {
                        menu.AddMenu("Details anzeigen", "umsVorDetails:" + Index);
                    }
                    break;
            }

            // The parent item's key "GridAnz" matches no case in PopupClick and none of its
            // prefixes, so clicking it does nothing.
            MenuItem mi1 = menu.AddMenu("Anzeigen", key);
            if (iTyp != GRID_UMSA) menu.AddMenu(mi1, "Aktuellste Umsätze", "GridUmsAkt:" + Index);
            if (iTyp != GRID_AUFT) menu.AddMenu(mi1, "Offene Aufträge", "GridAuft:" + Index);
            if (iTyp != GRID_UMSN) menu.AddMenu(mi1, "Ungelesene Umsätze", "GridUmsNeu:" + Index);
            if (iTyp != GRID_LAST) menu.AddMenu(mi1, "Unbekannte Lastschriften", "GridLast:" + Index);
            if (iTyp != GRID_UMSV) menu.AddMenu(mi1, "Umsatz-Vorschau", "GridUmsVor:" + Index);
            // The month view is always offered, even when it is already shown, so that a different
            // month count can be chosen.
            menu.AddMenu(mi1, "Umsätze der letzten x Monate ...", "GridUmsMon:" + Index);
        }


        /// <summary>
        /// Renders the default chart into the image. A chart control of type 0 is created and a
        /// frmAuswertung is built around it with "LoadStart". The chart is sized to the image and
        /// drawn as a bitmap, the bitmap becomes the image source, and the form is closed. Any
        /// exception is logged and the form closed. mChart may then keep the new control, which the
        /// next resize will draw.
        /// </summary>
        private void GeneriereChart()
        {
            frmAuswertung f = null;

            // beim ersten laden noch nicht vorhanden
            try
            {
                Log.Add("GeneriereChart: Start");

                // Width is the WPF layout property, which is NaN when no explicit width is set. In
                // that case no chart is drawn.
                if (Double.IsNaN(imgAuswertung.Width))
                {
                    Log.Add("GeneriereChart: Width = NaN");
                    return;
                }
                // Assigned before the form uses it, so mChart holds this control even if a later
                // step fails.
                mChart = new UCBanco7Chart();
                mChart.ChartTypeAsInt = 0; // BFCKATEGORIE;

                // hier muss das Control in der mitte gezeichnet werden ... Workaround
                f = new frmAuswertung(User.Db, "LoadStart", mChart, 0);


                Log.Add("GeneriereChart: Visible = " + imgAuswertung.IsVisible);
                Log.Add("GeneriereChart: Width = " + imgAuswertung.Width +" / Height = "+ imgAuswertung.Height);

                mChart.ChartWidth = (int)imgAuswertung.Width;
                mChart.ChartHeight = (int)imgAuswertung.Height;
                imgAuswertung.Source = clsChart.ConvertImageToWpfImage(mChart.getChartAsBitmap()).Source;
                f.Close();
            }
            catch (Exception ex)
            {
                Log.Add("GeneriereChart: Exception: " + ex.ToString());
                if (f != null)
                {
                    f.Close();
                }
            }
        }

        /// <summary>
        /// With RefreshUebersicht clear, only an account switch is handled. With it set, the
        /// archive view, the welcome view or the full start page is built, and the flag is cleared
        /// on all three paths. The full path fills the account list, the status, the payment form
        /// account and the panels, then the chart (when mitChart is true) and the hints.
        /// </summary>
        private void zeigeDaten(bool mitChart = true)
        {
            if (clsPages.RefreshUebersicht == false)
            {
                if (mKontoID != User.AktivKontoId)
                {
                    // KontoChanged also stores mKontoID, so this branch does nothing on the next
                    // call for the same account.
                    KontoChanged(); // stattdessen nur zeigeGrid
                }
            }
            else
            {
                if (User.Archiv)
                {
                    zeigeArchiv();
                }
                else if (User.Konten.Count == 0)
                {
                    Log.Add("  pageUebersicht: zeigeDaten: keine Konten");
                    // With no accounts, a row in BankDaten means an access exists but no account
                    // yet. If MoveFirst leaves EOF, the table is empty and the first-account
                    // variant of the welcome view is shown.
                    RecordSet rd = new RecordSet("SELECT * FROM BankDaten", User.Db);
                    rd.MoveFirst();
                    if (rd.EOF) zeigeStartLeer(false); else zeigeStartLeer(true);
                    rd.Close();
                }
                else
                {
                    start.Visibility = Visibility.Visible;
                    spLeer.Visibility = Visibility.Hidden;

                    Log.Add("  pageUebersicht: zeigeDaten: zeigeKonten");
                    zeigeKonten();

                    Log.Add("  pageUebersicht: zeigeDaten: zeigeStatus");
                    ZeigeStatus();

                    Log.Add("  pageUebersicht: zeigeDaten: SetzeKonto");
                    ZahlSetzeKonto(User.AktivKontoId); // == Konto auf Seite Neue Zahlung
                    // A StartKonto1 of 0 keeps the panels on all accounts; otherwise both panels
                    // follow the active account.
                    if (MibelixOption.Setting.StartKonto1 != 0)
                    {
                        SetzeGridKonto(User.AktivKontoId); /// == Konto auf Startseite
                    }

                    Log.Add("  pageUebersicht: zeigeDaten: Refresh");
                    RefreshGrid();

                    if (mitChart)
                    {
                        zeigeChart();
                    }

                    if (start.ElementSichtbar("Hinweise")) zeigeHinweise();

                }
                clsPages.RefreshUebersicht = false;
            }
        }

        /// <summary>
        /// Hides the dock area and the archive view and shows the welcome view. BankVorhanden picks
        /// the link set: with an existing access, the text and link for adding an account to it;
        /// without one, only the first-account link.
        /// </summary>
        private void zeigeStartLeer(bool BankVorhanden)
        {
            start.Visibility = Visibility.Hidden;
            spLeer.Visibility = Visibility.Visible;
            spArchiv.Visibility = Visibility.Hidden;

            hdrLeerTitel.Title = "Herzlich willkommen zu " + Global.ProgrammName;
            hdrLeerTitel.Background = MibelixOption.GetPageColor(MibelixOption.mibelixPages.Auswertungen);
            tbLeer.Text = "Mit " + Global.ProgrammName + " verwalten Sie Ihre Konten einfach, sicher und bequem.";

            if (BankVorhanden)
            {
                tbLeerZugang.Visibility = Visibility.Visible;
                tbLeerZugang.Text = "Sie haben bereits einen Online-Zugang eingerichtet. Zu diesem Zugang existiert aber noch kein Konto.";

                lblLeerZugang.Visibility = Visibility.Visible;
                lblLeerErstesKonto.Visibility = Visibility.Collapsed;

                lblLeerKonto.Visibility = Visibility.Visible;
            }
            else
            {
                tbLeerZugang.Visibility = Visibility.Collapsed;

                lblLeerZugang.Visibility = Visibility.Collapsed;
                lblLeerErstesKonto.Visibility = Visibility.Visible;

                lblLeerKonto.Visibility = Visibility.Collapsed;
            }
        }

        private void zeigeChart()
        {
            Log.Add("  pageUebersicht: zeigeDaten: zeigeChart");
            // Nothing happens while the Grafik element is hidden. Start_Change generates the chart
            // once that element is shown.
            if (start.ElementSichtbar("Grafik"))
            {
                // Both rights must hold for all accounts (HasRightAll). Without them only the
                // title of the Grafik element changes, and any earlier image stays.
                if ((MibelixOption.Rechte.HasRightAll(MibelixOption.mibelixRights.UmsatzAnzeigen))
                  && (MibelixOption.Rechte.HasRightAll(MibelixOption.mibelixRights.AnalyseNutzen)))
                {
                    GeneriereChart();
                }
                else
                {
                    start.ItemByKey("Grafik").Title = "Grafik: Sie besitzen nicht die nötigen Rechte";
                    Log.Add("  pageUebersicht: zeigeDaten: zeigeChart: Rechte für Grafik nicht vorhanden");
                }
            }
        }

        /// <summary>
        /// Keys have the form "name:id". A positive id becomes the active account before the key is
        /// dispatched. Without a colon, p is -1 and Substring(0) hands the whole key to
        /// StringToInt. Several cases deliberately do nothing.
        /// </summary>
        private void ItemClick(string Key)
        {
            int p = 0;
            string key = "";
            p = Key.IndexOf(":");

            if (p < 0) key = Key;
            else key = Key.Substring(0, p);

            p = MibelixProcs.StringToInt(Key.Substring(p + 1));
            if (p > 0) User.SetzeAktivesKonto(p);

            switch (key)
            {
                case "AlleSalden": clsGVs.AlleAktualisieren(true, -1); break;
                case "Archiv": break;
                case "DemoDaten":
                    User.StartDemoDaten(Global.MainWin.ribbon, false);
                    break;
                case "DemoEnde": break;
                case "Freischalt": Global.Comm.ShowWizard(false); break;
                case "Hilfe": break;
                case "KontoAbfrage": break;
                case "KontoDaten": ShowKontoDaten(p); break;
                case "NeuesKonto": clsHbSubs.NeuesKontoNeueBank(0); break;
                case "Support": Global.ZeigeSupport(); break;
                case "UmsätzeHolen": frmBestandHolen.HoleUmsätze(false, 0); break;

                case "edit": ZeigeOptionen(); break;
            }
        }

        private void ShowKontoDaten(int ID)
        {
            // The ID must belong to an existing account, because AktivKonto is dereferenced
            // directly for its type and bank.
            User.SetzeAktivesKonto(ID);
            frmKontoEdit f = new frmKontoEdit(true, false, User.AktivKonto.KontoTyp, false, ID, User.AktivKonto.BankID);
            f.ShowDialog();
        }

        /// <summary>
        /// Stores the panel's type as a string in StartGrid1 or StartGrid2 together with a month
        /// count, then redraws that panel. Only GRID_UMSM asks for a month count; all other types
        /// store 0. A dialog result of 0 cancels without changing anything. Index 1 means panel 1
        /// and any other value panel 2.
        /// </summary>
        private void SetzeGrid(int typ, int Index)
        {
            int Monate = 0;
            string typStr = typ.ToString();

            if (typ == GRID_UMSM)
            {
                frmUmsMonate f = new frmUmsMonate();
                f.Owner = Global.MainWin;
                f.ShowDialog();
                if (f.Monate == 0) return;
                Monate = f.Monate;
            }

            if (Index == 1)
            {
                MibelixOption.Setting.StartGrid1 = typStr;
                MibelixOption.Setting.StartMonate1 = Monate;
            }
            else
            {
                MibelixOption.Setting.StartGrid2 = typStr;
                MibelixOption.Setting.StartMonate2 = Monate;
            }

            // Grid neu zeigen
            if (Index == 1) zeigeGrid("Daten1", typ, 1, MibelixOption.Setting.StartKonto1, Monate);
            else zeigeGrid("Daten2", typ, 2, MibelixOption.Setting.StartKonto2, Monate);
        }

        /// <summary>
        /// Switches to the archive view and lists the text of every Daten row of type ArchivText,
        /// one per line. The text box is cleared only when the record set is open (State 1) and has
        /// rows, so otherwise the previous text remains.
        /// </summary>
        private void zeigeArchiv()
        {
            start.Visibility = Visibility.Hidden;
            spLeer.Visibility = Visibility.Hidden;
            spArchiv.Visibility = Visibility.Visible;

            tbArchivName.Text = User.ArchivPfad;

            RecordSet rd = new RecordSet("select * from Daten where Typ = " + (int)clsDaten.DatenTyp.ArchivText, User.Db);
            if ((rd.State() == 1) && !(rd.EOF))
            {
                rd.MoveFirst();

                tbArchivInhalt.Text = "";
                while (!rd.EOF)
                {
                    tbArchivInhalt.Text = tbArchivInhalt.Text + rd.GetValue("Daten") + Environment.NewLine;
                    rd.MoveNext();
                }
            }
            rd.Close();
            rd = null;
        }

        private void ZeigeOptionen()
        {
            MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.StatistikAuswertung);
        }

        /// <summary>
        /// Lets other code ask whether a dock element of this page is visible.
        /// </summary>
        public bool ElementSichtbar(string Key)
        {
            return start.ElementSichtbar(Key);
        }

        /// <summary>
        /// The click branch sets both panel accounts to KontoID. The other branch changes them only
        /// when StartKonto1 is positive and KontoID exists in User.Konten. For example, with
        /// StartKonto1 = 0 the panels stay on all accounts. A positive KontoID then becomes the
        /// active account and the payment form's account.
        /// </summary>
        public void SetzeKonto(int KontoID, bool bSetKontoByKlick)
        {
            if (bSetKontoByKlick)
            {
                SetzeGridKonto(KontoID);
            }
            else
            {
                int DefaultKonto;

                if (MibelixOption.Setting.StartKonto1 <= 0)
                {
                    DefaultKonto = -1;
                }
                else
                {
                    DefaultKonto = MibelixOption.Setting.StartKonto1;
                    if (User.Konten.ItemByID(KontoID) == null) DefaultKonto = -1;
                }

                if (DefaultKonto > 0)
                {
                    MibelixOption.Setting.StartKonto1 = KontoID;
                    MibelixOption.Setting.StartKonto2 = KontoID;    // auch 2. Grid umstellen
                }
            }

            if (KontoID > 0)
            {
                User.SetzeAktivesKonto(KontoID);
                ZahlSetzeKonto(KontoID);
            }
        }

        /// <summary>
        /// Both panels always share one account, and 0 means all accounts.
        /// </summary>
        private void SetzeGridKonto(int KontoID)
        {
            MibelixOption.Setting.StartKonto1 = KontoID;
            MibelixOption.Setting.StartKonto2 = KontoID;    // auch 2. Grid umstellen
        }

        private void zeigeZahl()
        {
            mibelixZahl.Init(User.Db, User.Kategorien, User.Konten, Global.Images);
            ZahlSetzeKonto(User.AktivKontoId);
        }

        /// <summary>
        /// Configures the payment form and its dock title for the account; an unknown ID changes
        /// nothing. Manual accounts switch the form to booking mode. Giro and Brokage accounts
        /// switch to transfer mode only when HbGVErlaubt allows "HKCCS". All other types, and a
        /// refused check, set GVErlaubt to false. Since GVErlaubt is first set to true, each branch
        /// that refuses has to clear it.
        /// </summary>
        private void ZahlSetzeKonto(int KontoID)
        {
            KontoDaten kd = User.Konten.ItemByID(KontoID);

            if (kd != null)
            {
                mibelixZahl.KontoId = KontoID;
                mibelixZahl.GVErlaubt = true;

                if (kd.KontoTyp == mibelixKontoTyp.Manuell)
                {
                    start.ItemByKey("Zahlung").Title = "Buchung für Offline-Konto " + kd.KontoName;
                    start.ItemByKey("Zahlung").Icon = Global.Images.KontoIconByName(kd.Icon).Image;
                    mibelixZahl.Modus = MibelixZahlform.MibelixZahlModus.buchung;
                }
                else if ((kd.KontoTyp == mibelixKontoTyp.Giro) ||
                         (kd.KontoTyp == mibelixKontoTyp.Brokage))
                {
                    bool bGVErlaubt = clsGVs.HbGVErlaubt("HKCCS", false, KontoID);
                    if (bGVErlaubt)
                    {
                        start.ItemByKey("Zahlung").Title = "Überweisung von Konto " + kd.KontoName;
                        start.ItemByKey("Zahlung").Icon = Global.Images.KontoIconByName(kd.Icon).Image;

                        mibelixZahl.Modus = MibelixZahlform.MibelixZahlModus.ueberweisung;
                    }
                    else
                    {
                        start.ItemByKey("Zahlung").Title = "Überweisung von diesem Konto nicht möglich";
                        start.ItemByKey("Zahlung").Icon = null;
                        mibelixZahl.GVErlaubt = false;
                    }
                }
                else
                {
                    start.ItemByKey("Zahlung").Title = "Überweisung für dieses Konto nicht möglich";
                    start.ItemByKey("Zahlung").Icon = null;
                    mibelixZahl.GVErlaubt = false;
                }


                // The balance appears in the right-hand title only with the AnalyseNutzen right
                // for this account. An empty Saldo string shows "kein Saldo verfügbar" instead.
                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.AnalyseNutzen, KontoID))
                {
                    if (kd.Saldo == "") start.ItemByKey("Zahlung").TitleRight = "kein Saldo verfügbar";
                    else start.ItemByKey("Zahlung").TitleRight = "Saldo " + kd.Saldo + " EUR";
                }
                else
                {
                    start.ItemByKey("Zahlung").TitleRight = "";
                }
            }
        }

        // Sendet alle unversendeten Aufträge auf dieser ErfassenSeite an die Bank
        private void ZahlSend()
        {
            // Stops before storing when there are no accounts or the HKCCS check fails.
            if (!ZahlCheckOk()) return;
            // The order is stored first, with true passed. The form is cleared and HbDoSend is
            // called only when CheckNeueAuftraege returns true.
            clsZahlung.ZahlNeuOnlineAuftrag(mibelixZahl, true); // mit newAuftrag
            if (clsGVs.CheckNeueAuftraege(false))
            {
                mibelixZahl.Clear(true);

                clsSend.HbDoSend(true, false, false);
            }
            // Runs whether or not sending happened, followed by redrawing the panels and the order
            // count.
            clsGVs.NeueAuftraegeOK(false);
            RefreshGrid();
            clsAnzeige.ZeigeAnzahlAufträge();
        }

        // Speichert die Daten in die Datenbank
        private void ZahlSave(bool bSplit)
        {
            // Booking mode writes an offline booking straight to the active account and
            // recalculates its balance, with an empty string as the last argument. Panel 1 is
            // redrawn when it shows GRID_UMSA or GRID_UMSM, and panel 2 only for GRID_UMSA. Both
            // are drawn as GRID_UMSA, which also stores that type in mGrid.
            if (mibelixZahl.Modus == MibelixZahlform.MibelixZahlModus.buchung)
            {
                clsZahlung.ZahlNeuOfflineBuchung(mibelixZahl, User.AktivKontoId, bSplit);

                MibelixProcs.UmsBerechneSaldoAb(User.AktivKontoId, User.Db, "");

                if (mGrid[1] == GRID_UMSA || mGrid[1] == GRID_UMSM)
                    zeigeGrid("Daten1", GRID_UMSA, 1, MibelixOption.Setting.StartKonto1, MibelixOption.Setting.StartMonate1);

                if (mGrid[2] == GRID_UMSA)
                    zeigeGrid("Daten2", GRID_UMSA, 2, MibelixOption.Setting.StartKonto2, MibelixOption.Setting.StartMonate2);


                // Konten neu messen
                User.FillKonten();
                // After the accounts are reloaded, the main window and the account grid are
                // refreshed so the new balance appears in both.
                Global.MainWin.RefreshKonten(true);
                zeigeKonten();

                mibelixZahl.Clear(true);

                // Statistik
                clsCounter.AddFuncCount("UBO");
            }
            else
            {
                if (!ZahlCheckOk())
                {
                    return;
                }

                // Outside booking mode the order is stored without sending (false), and the result
                // of CheckNeueAuftraege is not used.
                clsZahlung.ZahlNeuOnlineAuftrag(mibelixZahl, false);
                clsGVs.CheckNeueAuftraege(false);

                clsGVs.NeueAuftraegeOK(false);
                RefreshGrid();
                clsAnzeige.ZeigeAnzahlAufträge();

                mibelixZahl.Clear(true);

                // Statistik
                clsCounter.AddFuncCount("UBU");
            }
        }

        /// <summary>
        /// Returns false, with a message, when the user has no accounts. Otherwise IBAN and BIC are
        /// checked for the active account, and the HKCCS permission is checked with account id 0.
        /// Segment is a fixed non-empty value, so that check always runs.
        /// </summary>
        private bool ZahlCheckOk()
        {
            if (User.Konten.Count == 0)
            {
                MibelixOption.MsgBox("Es sind keine aktiven Konten vorhanden!");
                return false;
            }
            else
            {
                clsSepa.CheckAndGetIbanBic(User.AktivKontoId, true);

                string Segment = "HKCCS";
                if (Segment != "")
                {
                    if (!clsGVs.HbGVErlaubt(Segment, true, 0)) return false;
                }

                return true;
            }

        }

        /// <summary>
        /// Clears the form only after ZahlCheckChanged has approved.
        /// </summary>
        private void ZahlLeeren()
        {
            if (ZahlCheckChanged())
            {
                mibelixZahl.Clear(true);
            }
        }

        /// <summary>
        /// Returns true when the user changed nothing in the form or answered Yes to discarding the
        /// changes, and false when they answered No.
        /// </summary>
        private bool ZahlCheckChanged()
        {
            if (mibelixZahl.UserChanged)
            {
                if (MibelixOption.MsgBox("Die Daten im Formular wurden geändert. Falls Sie fortfahren, gehen diese Änderungen verloren." + Environment.NewLine + "Möchten Sie fortfahren?", "Daten geändert", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                    return true;
                else
                    return false;

            }
            else return true;
        }

        /// <summary>
        /// Returns the control for panel Index and makes only that control visible. GRID_AUFT and
        /// GRID_UMSV use the flat grid, and every other type the hierarchical one. Index 1 selects
        /// panel 1 and any other value panel 2. Menu handlers call it with the stored type, which
        /// reapplies the same visibility.
        /// </summary>
        private MibelixGridBase GetGrid(int Index, int typ)
        {
            if (Index == 1)
            {
                if (typ == GRID_AUFT || typ == GRID_UMSV)
                {
                    grdDaten1.Visibility = Visibility.Visible;
                    grdDatenHier1.Visibility = Visibility.Hidden;
                    return grdDaten1;
                }
                else
                {
                    grdDaten1.Visibility = Visibility.Hidden;
                    grdDatenHier1.Visibility = Visibility.Visible;
                    return grdDatenHier1;
                }
            }
            else
            {
                if (typ == GRID_AUFT || typ == GRID_UMSV)
                {
                    grdDaten2.Visibility = Visibility.Visible;
                    grdDatenHier2.Visibility = Visibility.Hidden;
                    return grdDaten2;
                }
                else
                {
                    grdDaten2.Visibility = Visibility.Hidden;
                    grdDatenHier2.Visibility = Visibility.Visible;
                    return grdDatenHier2;
                }

            }
        }

        private void UmsExport(bool bClipboard, int UmsID)
        {
            string toggle = "";
            string showExp = "";

            // The two unlicensed states refuse the export with a message and open nothing.
            if ((Global.Comm.User.State == gardaRiaState.MIBELIX_UNFREI) || (Global.Comm.User.State == gardaRiaState.MIBELIX_TESTUNFREI))
            {
                MibelixOption.MsgBox("Um Daten zu exportieren, müssen Sie Ihre BanCo-Version zuerst freischalten!");
            }
            else
            {
                // Both rights must hold for all accounts. The non-short-circuit & evaluates both
                // checks.
                bool ok = (MibelixOption.Rechte.HasRightAll(MibelixOption.mibelixRights.UmsatzAnzeigen) & MibelixOption.Rechte.HasRightAll(MibelixOption.mibelixRights.AnalyseNutzen));
                if (ok)
                {
                    if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SpalteAuswerten, false)) toggle = ((int)MibelixExport.MibelixExportParameter.spalteAuswerten).ToString();
                    if (bClipboard) toggle = toggle + '\0' + "clipboard";

                    // The booking id is passed to the export as a string.
                    showExp = UmsID.ToString();


                    eExportParams flags = eExportParams.spalteMehrfachauswahl;
                    // Clipboard export replaces the multi-selection flag with noMessageBox and
                    // shows no dialog. It looks the booking up in all accounts (0), as the grid
                    // may show another account's booking than the active one.
                    if (bClipboard) flags = eExportParams.noMessageBox;

                    MibelixExport f = new MibelixExport(flags, User.Db, showExp, bClipboard ? 0 : User.AktivKontoId);
                    if (!bClipboard) f.ShowDialog();
                }
            }
        }

        private void UmsZahlung(int ID)
        {
            // The booking is read by its integer id. A payment is created only when the record set
            // is open (State 1) and contains the row.
            string sql = "SELECT * FROM Umsätze WHERE ID = " + ID;
            RecordSet rd = new RecordSet(sql, User.Db);
            if (rd.State() == 1)
            {
                if (!rd.EOF) clsUms.UmsZahlungErstellen(rd, false, true, 0, false);
                rd.Close();
            }
        }

        /// <summary>
        /// Copies the IBAN of account ID to the clipboard; an unknown ID does nothing. CopyBIC
        /// below does the same with the BIC.
        /// </summary>
        private void CopyIBAN(int ID)
        {
            string iban;
            KontoDaten kd = User.Konten.ItemByID(ID);

            if (kd != null)
            {
                iban = kd.IBAN;
                MibelixProcs.SetClipboardText(iban);
            }
        }

        private void CopyBIC(int ID)
        {
            string bic;
            KontoDaten kd = User.Konten.ItemByID(ID);

            if (kd != null)
            {
                bic = kd.BIC;
                MibelixProcs.SetClipboardText(bic);
            }
        }

        private void ZeigeStatus()
        {
            tbStatus.Text = "Zuletzt online: " + User.LetzterAbrufDatum;
            zeigeFreischaltung();
        }

        /// <summary>
        /// Rebuilds the hint list. Accounts with the bit value 16 set in KontoFlags are skipped
        /// entirely. An online account supporting either of the two checked transactions gets a
        /// fetch hint when its booking date is missing or older than 14 days and the user may fetch
        /// bookings. Every skipped account is still checked against its limits.
        /// </summary>
        private void zeigeHinweise()
        {
            string txt;
            string key;

            lstHinweise.Items.Clear();

            int i;
            KontoDaten kd;
            double min, max;
            i = 1; // erstes bankkonto immer offline und nicht anzeigen
            while (i < User.Konten.Count)
            {
                kd = User.Konten.Items[i];
                if ((kd.KontoFlags & 16) == 0)
                {
                    if (kd.IsOnlineKonto)
                    {
                        // The non-short-circuit | calls GVErlaubt for both transactions.
                        if ((kd.GVErlaubt("HKKAZ")) | (kd.GVErlaubt("DKKKU")))
                        {
                            if (string.IsNullOrWhiteSpace(kd.UmsStand) || (MibelixProcs.ConvHbci2Date(kd.UmsStand) < DateTime.Today.AddDays(-14)))
                            {
                                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.UmsatzHolen, kd.KontoID))
                                {
                                    // With no booking date, the hint depends on the balance: an
                                    // empty Saldo means nothing was fetched yet, and a present one
                                    // means only bookings are missing.
                                    if (string.IsNullOrWhiteSpace(kd.UmsStand))
                                    {
                                        if (string.IsNullOrWhiteSpace(kd.Saldo))
                                        {
                                            // noch nichts geholt
                                            txt = "Für das Konto " + kd.KontoName + " haben Sie noch keine Daten geholt.";
                                            key = "KontoAbfrage:" + kd.KontoID;
                                        }
                                        else
                                        {
                                            // noch keine Umsätze geholt
                                            txt = "Für das Konto " + kd.KontoName + " haben Sie noch keine Umsätze geholt.";
                                            key = "UmsätzeHolen:" + kd.KontoID;
                                        }
                                    }
                                    else
                                    {
                                        // neue Umsätze holen
                                        txt = "Für das Konto " + kd.KontoName + " haben Sie zuletzt am " + MibelixProcs.ConvHbci2DateString(kd.UmsStand) + " die Umsätze geholt.";
                                        key = "UmsätzeHolen:" + kd.KontoID;
                                    }
                                    lstHinweise.Items.Add(txt);
                                }
                            }
                        }
                    }

                    // Limits überprüfen
                    min = MibelixProcs.BetragWert(kd.KontoMin);
                    max = MibelixProcs.BetragWert(kd.KontoMax);

                    // Limits are skipped only when both strings are blank. A limit entered
                    // explicitly, even "0", is still checked. For example, KontoMax "0" with a
                    // balance of 10 gives the "überschritten" warning.
                    if ((min == 0) && (max == 0) && string.IsNullOrWhiteSpace(kd.KontoMin) && string.IsNullOrWhiteSpace(kd.KontoMax))
                    {
                        // nichts zu machen
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(kd.KontoMin))
                        {
                            // Below the minimum warns: min 100 with a balance of 50 adds the
                            // "unterschritten" hint.
                            if (min > MibelixProcs.BetragWert(kd.Saldo))
                            {
                                txt = "Das Kontolimit für das Konto " + kd.KontoName + " wurde unterschritten!";
                                lstHinweise.Items.Add(txt);
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(kd.KontoMax))
                        {
                            if (max < MibelixProcs.BetragWert(kd.Saldo))
                            {
                                txt = "Das Kontolimit für das Konto " + kd.KontoName + " wurde überschritten!";
                                lstHinweise.Items.Add(txt);
                            }
                        }
                    }
                }
                i++;
            }

            // The two placeholder lines appear only when no account produced a hint.
            if (lstHinweise.Items.Count == 0)
            {
                lstHinweise.Items.Add("Keine aktuellen Hinweise.");
                lstHinweise.Items.Add("Sie können eigene Konto-Limits in der Kontenverwaltung einstellen.");
            }
        }

        /// <summary>
        /// The row id for the menu is the first selected row, or 0 when none is selected, so the
        /// row-specific entries are left out. The built menu replaces the grid's context menu each
        /// time it opens.
        /// </summary>
        private void grdDaten1_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            int ID = 0;

            if (grdDaten1.SelectedRows.Count > 0)
            {
                ID = grdDaten1.SelectedRows[0];
            }
            zeigePopupGrid(ID, 1, menu);
            grdDaten1.CtxMenu = menu.GetContextMenu;
        }

        private void grdDaten2_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            int ID = 0;

            if (grdDaten2.SelectedRows.Count > 0)
            {
                ID = grdDaten2.SelectedRows[0];
            }
            zeigePopupGrid(ID, 2, menu);
            grdDaten2.CtxMenu = menu.GetContextMenu;
        }

        private void lnkKonto_Click(object sender, RoutedEventArgs e)
        {
            clsHbSubs.NeuesKontoNeueBank(0);
        }

        private void lnkZugang_Click(object sender, RoutedEventArgs e)
        {
            clsPages.NavigateToPage(MibelixOption.mibelixPages.NeuerBankKontakt);
        }

        /// <summary>
        /// "refresh" works for every dock item and forces a full rebuild. For Daten1 and Daten2,
        /// "tabanpassen" and "tabsuche" act on the control GetGrid picks for the stored type. Any
        /// other key goes to PopupClick, which handles the "name:index" tags added in
        /// start_MenuOpen. "Grafik" opens the analysis dialog and takes its chart when Result is
        /// not empty.
        /// </summary>
        private void start_MenuClick(string ItemKey, string MenuKey)
        {
            if (MenuKey == "refresh")
            {
                clsPages.RefreshUebersicht = true;
                zeigeDaten(true);
            }
            else if (ItemKey == "Konten")
            {
                if (MenuKey == "tabanpassen")
                {
                    grdKonten.ZeigeOptions();
                }
                else if (MenuKey == "tabsuche")
                {
                    grdKonten.SearchKonten();
                }
                else if (MenuKey == "Gruppieren")
                {
                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SortKontenGruppe, true))
                    {
                        grdKonten.KontenGruppieren();
                    }
                }
                else if (MenuKey == "Sichtbar")
                {
                    grdKonten.SetSichtbareKonten();
                }
            }
            else if (ItemKey == "Daten1")
            {
                if (MenuKey == "tabanpassen")
                {
                    GetGrid(1, mGrid[1]).ZeigeOptions();
                }
                else if (MenuKey == "tabsuche")
                {
                    GetGrid(1, mGrid[1]).Search();
                }
                else PopupClick(MenuKey);
            }
            else if (ItemKey == "Daten2")
            {
                if (MenuKey == "tabanpassen")
                {
                    GetGrid(2, mGrid[2]).ZeigeOptions();
                }
                else if (MenuKey == "tabsuche")
                {
                    GetGrid(2, mGrid[2]).Search();
                }
                else PopupClick(MenuKey);
            }
            else if (ItemKey == "Grafik")
            {
                if (MenuKey == "Grafik")
                {
                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.StatistikAuswertung, true))
                    {
                        if ((MibelixOption.Rechte.HasRightAll(MibelixOption.mibelixRights.UmsatzAnzeigen))
                           && (MibelixOption.Rechte.HasRightAll(MibelixOption.mibelixRights.AnalyseNutzen)))
                        {
                            frmAuswertung f = new frmAuswertung(User.Db, "ChangeStart", 0);

                            f.ShowDialog();
                            if (f.Result != "")
                            {
                                mChart = f.GetChart();
                                // The new chart is sized from the image's Width and Height layout
                                // properties, not from ActualWidth and ActualHeight.
                                mChart.ChartWidth = (int)imgAuswertung.Width;
                                mChart.ChartHeight = (int)imgAuswertung.Height;
                                imgAuswertung.Source = clsChart.ConvertImageToWpfImage(mChart.getChartAsBitmap()).Source;
                            }
                            f = null;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Sie besitzen nicht die nötigen Rechte, um Auswertungen zu erstellen.", "Fehlende Rechte");
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Only appends to the menu it receives. For Daten1 and Daten2, Substring(5) takes the
        /// panel digit, so "Daten2" gives index 2. The tags follow the "name:index" form that
        /// start_MenuClick passes to PopupClick. The preview and month views are offered only when
        /// Umsatzvorschau is allowed.
        /// </summary>
        private void start_MenuOpen(string key, ref ContextMenu conMenu)
        {
            // wird angezeigt, OHNE das ein Menü gesetzt ist (Menu), das key des gedrückten Titels
            // grundsätzlich nur anfügen.

            if (key == "Daten1" || key == "Daten2")
            {
                int Index = MibelixProcs.StringToInt(key.Substring(5));

                conMenu.Items.Add(new Separator());
                MenuItem mi1 = new MenuItem() { Header = "Anzeigen" };
                conMenu.Items.Add(mi1);

                MenuItem mIn1 = new MenuItem() { Header = "Aktuellste Umsätze", Tag = "GridUmsAkt:" + Index };
                mi1.Items.Add(mIn1);
                mIn1 = new MenuItem() { Header = "Offene Aufträge", Tag = "GridAuft:" + Index };
                mi1.Items.Add(mIn1);
                mIn1 = new MenuItem() { Header = "Ungelesene Umsätze", Tag = "GridUmsNeu:" + Index };
                mi1.Items.Add(mIn1);
                mIn1 = new MenuItem() { Header = "Unbekannte Lastschriften", Tag = "GridLast:" + Index };
                mi1.Items.Add(mIn1);

                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Umsatzvorschau))
                {
                    mIn1 = new MenuItem() { Header = "Umsatz-Vorschau", Tag = "GridUmsVor:" + Index };
                    mi1.Items.Add(mIn1);

                    mIn1 = new MenuItem() { Header = "Umsätze der letzten x Monate ...", Tag = "GridUmsMon:" + Index };
                    mi1.Items.Add(mIn1);
                }
            }
            else if (key == "Grafik")
            {
                conMenu.Items.Add(new Separator());
                MenuItem mi1 = new MenuItem() { Header = "Grafik anpassen", Tag = "Grafik" };
                conMenu.Items.Add(mi1);
            }
            else if (key == "Konten")
            {
                conMenu.Items.Add(new Separator());

                MenuItem mi1 = new MenuItem() { Header = "Sichtbare Konten wählen", Tag = "Sichtbar" };
                conMenu.Items.Add(mi1);

                MenuItem mi2 = new MenuItem() { Header = "Konten gruppieren", Tag = "Gruppieren" };
                conMenu.Items.Add(mi2);

                conMenu.Items.Add(new Separator());
                conMenu.Items.Add(new MenuItem() { Header = "Anzeige aktualisieren", Tag = "refresh" });

            }
        }

        /// <summary>
        /// Same as grdDaten2_Popup, but for the hierarchical grid of panel 2 that the row-based
        /// types use.
        /// </summary>
        private void grdDatenHier2_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            int ID = 0;

            if (grdDatenHier2.SelectedRows.Count > 0)
            {
                ID = grdDatenHier2.SelectedRows[0];
            }
            zeigePopupGrid(ID, 2, menu);
            grdDatenHier2.CtxMenu = menu.GetContextMenu;
        }

        /// <summary>
        /// Same as grdDaten1_Popup, but for the hierarchical grid of panel 1.
        /// </summary>
        private void grdDatenHier1_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            int ID = 0;

            if (grdDatenHier1.SelectedRows.Count > 0)
            {
                ID = grdDatenHier1.SelectedRows[0];
            }
            zeigePopupGrid(ID, 1, menu);
            grdDatenHier1.CtxMenu = menu.GetContextMenu;
        }

        private void grdDaten_PopupClick(string key)
        {
            PopupClick(key);
        }

        private void ImgAuswertung_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The chart is drawn again at the actual size only after a chart exists and the image
            // is wider than 5 pixels, so a collapsed image is not rendered.
            if ((mChart != null) && (imgAuswertung.ActualWidth > 5))
            {
                mChart.ChartWidth = (int)imgAuswertung.ActualWidth;
                mChart.ChartHeight = (int)imgAuswertung.ActualHeight;
                imgAuswertung.Source = clsChart.ConvertImageToWpfImage(mChart.getChartAsBitmap()).Source;

                Log.Add("ImgAuswertung_SizeChanged: Visible = " +imgAuswertung.IsVisible );
                Log.Add("ImgAuswertung_SizeChanged: Width = "+ imgAuswertung.Width +" / Height = "+ imgAuswertung.Height);

            }
        }

        private void LnkArchivUms_Click(object sender, RoutedEventArgs e)
        {
            clsPages.NavigateToPage(MibelixOption.mibelixPages.pageUmsatzakt);
        }

        private void LnkArchivClose_Click(object sender, RoutedEventArgs e)
        {
            Global.MainWin.ArchivClose();
        }

        /// <summary>
        /// zeigeChart skips the chart while the Grafik element is hidden, so the chart is generated
        /// here once the element is shown.
        /// </summary>
        private void Start_Change(string Key, string Changed)
        {
            if (Key == "Grafik")
            {
                if (Changed == "show")
                {
                    GeneriereChart();
                }
            }
        }

        private void GrdDatenHier1_GridHotKey(string Key)
        {
            // The hotkey G marks the current row's booking as read without redrawing the panel.
            // GrdDatenHier2_GridHotKey does the same for panel 2.
            if (Key == "G")
            {
                int ID = grdDatenHier1.GetRowData(grdDatenHier1.Row);
                clsUms.MarkAsRead(ID);
            }
        }

        private void GrdDatenHier2_GridHotKey(string Key)
        {
            if (Key == "G")
            {
                int ID = grdDatenHier2.GetRowData(grdDatenHier2.Row);
                clsUms.MarkAsRead(ID);
            }
        }

        private void MibelixGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

    }

}
