/*
 * Shows the securities holdings of the active account in a main grid, with a one-row totals grid
 * placed under it and a details grid for the selected holding. ShowDepot reads the Depot rows for
 * the active account and fills grdDaten, with AddRow adding each Typ 0 row's purchase value to
 * mgesKaufPreis. It then passes the summed balance to ShowSums and selects the first row so that
 * ShowDetails fills grdDetails. Edits in either grid are written back to the Depot table, after
 * which the depot account balance is recalculated and the affected rows or the whole view are
 * redrawn; mbEdit keeps that redraw from reloading the details. Toolbar buttons and context-menu
 * keys lead to the same action methods, whose availability depends on bErlaubt and the account
 * type.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Pages
{
    public partial class pageDepot : MibelixPageBase
    {
        #region Members

        /// <summary>
        /// Set once InitDetailsGrid has initialised grdDetails and written its 16 row labels, so
        /// later ShowDetails calls skip that setup.
        /// </summary>
        private bool bDetailsInitialised = false;
        /// <summary>
        /// Result of the depot option check made in the constructor; it decides whether most
        /// toolbar buttons and menu entries are enabled.
        /// </summary>
        private bool bErlaubt = false;
        /// <summary>
        /// True only if the account combo box has items and, when the settings account was not
        /// among them, the first item has a positive KontoID; false disables all five toolbar
        /// buttons.
        /// </summary>
        private bool bKonten = false;
        private System.Windows.Media.Brush diffColorPlus;
        private System.Windows.Media.Brush diffColorMinus;
        /// <summary>
        /// Cell text captured by grdDaten_GridBeforeEdit; grdDaten_GridAfterEdit compares against
        /// it to skip unchanged edits, and passes it as the old WKN, ISIN or name to the order-book
        /// rename helpers.
        /// </summary>
        private string _mOldText = "";
        /// <summary>
        /// Text of the details cell before editing, captured by grdDetails_GridBeforeEdit and
        /// compared in grdDetails_GridAfterEdit.
        /// </summary>
        private string _mOldDetailsText = "";
        /// <summary>
        /// Depot ID of the record last loaded by ShowDetails; Order reads this record, so buy and
        /// sell act on the holding whose details were last shown.
        /// </summary>
        private int mID = 0;
        /// <summary>
        /// Sum of the purchase values (kPreis from clsDepot.RechneDifferenz) over all Typ 0 rows;
        /// ShowDepot resets it and AddRow adds to it, and ShowSums reads it, so it must be filled
        /// before ShowSums runs.
        /// </summary>
        private double mgesKaufPreis = 0;
        /// <summary>
        /// True only while grdDetails_GridAfterEdit reruns ShowDepot; it makes ShowDetails return
        /// at once and stops ShowDepot from reselecting row 0, so the details just edited stay on
        /// screen.
        /// </summary>
        private bool mbEdit = false;

        #endregion Members

        #region Constructor

        /// <summary>
        /// The permission check runs before InitializeComponent; the grids are initialised next,
        /// then the account list is loaded into cboKonto and the active account is made one of its
        /// items before ShowDepot runs for the first time.
        /// </summary>
        public pageDepot()
        {
            bErlaubt = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixDepot);
            InitializeComponent();

            depot.Init(spDock, spHeader);
            // FillToolBar has to run before the tbUnten.Button lookups further down, which find
            // the buttons it adds by their keys.
            this.FillToolBar();
            var convertFromString = new System.Windows.Media.BrushConverter();
            diffColorPlus = (System.Windows.Media.Brush)convertFromString.ConvertFromString("#FF9ACD32");
            diffColorMinus = System.Windows.Media.Brushes.Orange;
            grdDaten.Init(MibelixGridBase.eModus.Depot);
            // grdSumme uses the same Depot column layout as grdDaten but is made read-only,
            // headerless, disabled and without scrollbars, so it serves only as the totals row
            // positioned by grdDaten_GridSizeChanged.
            grdSumme.Init(MibelixGridBase.eModus.Depot);
            grdSumme.ScrollBarVisibility(false);
            grdSumme.IsReadOnly = true;
            grdSumme.ShowHeader = false;
            grdSumme.IsEnabled = false;
            grdDaten.Konten = User.Konten;
            // Fills cboKonto from the user's accounts, passing the depot and Sledo types combined
            // with | as the type argument; bKonten then records whether anything was listed.
            User.Konten.Anzeige(cboKonto, false, mibelixKontoTyp.mibelixDepot | mibelixKontoTyp.mibelixSledo);
            bKonten = (cboKonto.Items.Count > 0);
            if (bKonten == true)  //schaue ob das Konto aus Settings im KontoItemsource ist
            {
                bool kontoInItemsource = false;
                // Linear search by KontoID that stops at the first match.
                foreach (KontoDaten k in cboKonto.Items)
                {
                    if (k.KontoID == User.AktivKonto.KontoID)
                    {
                        kontoInItemsource = true;
                        break; //iteration beenden
                    }
                }
                //Falls Konto aus Settings nicht in der KontoItemsourve => assure ein Konto ist aktiv
                if (kontoInItemsource == false)
                {
                    // Falls back to the first listed account; a KontoID of 0 or less counts as no
                    // usable account and leaves bKonten false. A valid one becomes the active
                    // account, and the main window's account list is moved to the same ID.
                    KontoDaten k = cboKonto.Items[0] as KontoDaten;
                    bKonten = (k.KontoID > 0);
                    if (bKonten == true)
                    {
                        User.AktivKonto = k;
                        Global.MainWin.ktoListe.KontoID = k.KontoID;
                    }
                }
            }

            // ShowDepot below sets holen, delete and verkauf again whenever User.AktivKonto is not
            // null, so only kauf and zusatz are sure to stay disabled here.
            if (bKonten == false)
            {
                tbUnten.Button("holen").IsEnabled = false;
                tbUnten.Button("delete").IsEnabled = false;
                tbUnten.Button("kauf").IsEnabled = false;
                tbUnten.Button("verkauf").IsEnabled = false;
                tbUnten.Button("zusatz").IsEnabled = false;
            }
            else
            {
                // Selects the first combo entry whichever entry matched the active account.
                cboKonto.SelectedIndex = 0;
                grdDaten.AktivKontoTyp = User.AktivKonto.KontoTyp;
            }
            grdDaten.Modus = MibelixGridBase.eModus.Depot;
            ShowDepot();
            grdDetails.ShowHeader = false;
        }

        #endregion Constructor

        #region Methoden

        /// <summary>
        /// Refresh hook of the base page; reloads the grids, totals and details through ShowDepot.
        /// </summary>
        public override void Aktualisiere()
        {
            ShowDepot();
        }

        /// <summary>
        /// Asks for the print range and style and returns on cancel. The table style prints
        /// grdDaten with a header made of the title and the current lblDifferenz text, so it shows
        /// the result of the last ShowSums; any other style goes to clsDepot.DruckDetails.
        /// </summary>
        public override void Drucken()
        {
            DruckOptionen dOpt = clsDruck.WähleDruckBereich(DruckModus.mibelixDepot);
            if (dOpt.Result == false) return;
            string[] header = { "Depotaufstellung", lblDifferenz.Content.ToString() };
            string[] kopf = clsDruck.GetHeader();
            string[] footer = clsDruck.GetFooter();
            string[] footer1 = { "Saldo" };
            if (dOpt.Darstellung == DruckDarstellung.mibelixDruckTabelle)
            {
                grdDaten.Druck(dOpt, kopf, header, footer, footer1);
            }
            else
            {
                clsDepot.DruckDetails(dOpt, grdDaten);
            }
        }

        /// <summary>
        /// Called when the active account changes; copies the new account's type to the grid before
        /// reloading.
        /// </summary>
        public override void KontoChanged()
        {
            grdDaten.AktivKontoTyp = User.AktivKonto.KontoTyp;
            grdDaten.Modus = MibelixGridBase.eModus.Depot;
            ShowDepot();
        }

        /// <summary>
        /// Nothing on this page needs saving, so closing is always allowed.
        /// </summary>
        public override bool PageClosing()
        {
            return true;
        }

        /// <summary>
        /// Keeps the bottom toolbar on the page background and redraws both grids.
        /// </summary>
        public override void RefreshLayout()
        {
            tbUnten.Background = this.Background;
            grdDetails.Refresh();
            grdDaten.Refresh();
        }

        /// <summary>
        /// Registers the bottom buttons under the keys that tbUnten_Click switches on; the
        /// underscore marks the access key in each label. zusatz is a popup whose menu
        /// ShowPopup(true, ...) builds.
        /// </summary>
        private void FillToolBar()
        {
            tbUnten.Add("A_bruf", "holen", "abruf");
            tbUnten.Add("_Löschen", "delete");
            tbUnten.Add("_Kauf", "kauf", "orderkauf");
            tbUnten.Add("Verka_uf", "verkauf", "orderverkauf");
            tbUnten.AddPopup("_Mehr...", "zusatz");
        }

        /// <summary>
        /// Rebuilds grdDaten from the Depot table for the active account, ordered by Nr and then
        /// Typ. Typ 0 rows go through AddRow and add their Saldo to dGesSaldo; other rows are
        /// written with plain SetText and add to neither total. Example: two Typ 0 rows with Saldo
        /// 1000 and 500 plus one Typ 1 row end in ShowSums(1500).
        /// </summary>
        private void ShowDepot()
        {
            int iDatenRow = 0;
            double dSaldo = 0;
            double dGesSaldo = 0;
            mgesKaufPreis = 0;
            KontoDaten k = User.AktivKonto;
            if (k != null)
            {
                grdDaten.CanEditCell = true;
                // For depot accounts only the WKN column is listed as editable, in a
                // semicolon-delimited list.
                if (k.KontoTyp == mibelixKontoTyp.mibelixDepot)
                    grdDaten.SetEditableColumns(";WKN;");
                grdDaten.Clear();
                grdDaten.SetDepotLookAndFeel();
                RecordSet rsDepot = new RecordSet("Select * from Depot where KontoID = " + k.KontoID.ToString() + " ORDER BY Nr, Typ", User.Db);
                try
                {
                    rsDepot.MoveFirst();
                    while (!rsDepot.EOF)
                    {
                        // The row count grows by one before each record is written, so a slot
                        // exists at iDatenRow.
                        grdDaten.Rows = (iDatenRow + 1);
                        if (rsDepot.GetLong("Typ") == 0)
                        {
                            dSaldo = MibelixProcs.BetragWert(rsDepot.GetValue("Saldo"));
                            AddRow(iDatenRow, rsDepot);
                            dGesSaldo += dSaldo;
                            iDatenRow++;
                        }
                        else
                        {
                            // Rows other than Typ 0 show the active account's currency for
                            // percent-quoted entries and an empty price date; unlike AddRow, no
                            // Depot ID is stored as row data here.
                            grdDaten.SetText(iDatenRow, "Anzahl", rsDepot.GetValue("Anzahl"));
                            if (rsDepot.GetValue("KursWaehrung") == "%")
                                grdDaten.SetText(iDatenRow, "STK", User.Konten.ItemByID(User.AktivKontoId).KontoWährung);
                            else
                                grdDaten.SetText(iDatenRow, "STK", "STK");
                            grdDaten.SetText(iDatenRow, "Name", rsDepot.GetValue("WPName"));
                            grdDaten.SetText(iDatenRow, "WKN", rsDepot.GetValue("WKN"));
                            grdDaten.SetText(iDatenRow, "Kursdatum", "");
                            grdDaten.SetText(iDatenRow, "Kurspreis", rsDepot.GetValue("kurspreis"));
                            grdDaten.SetText(iDatenRow, "Währung", rsDepot.GetValue("KursWaehrung"));
                            grdDaten.SetText(iDatenRow, "Saldo", rsDepot.GetValue("Saldo"));
                            iDatenRow++;
                        }
                        rsDepot.MoveNext();
                    }
                    // Binds the filled rows to the grid once after the loop.
                    grdDaten.SetItemSource(false);
                }
                finally
                {
                    // The finally block disposes the record set even if reading a row throws.
                    rsDepot.Dispose();
                }
                // With at least one row, the totals are drawn and, unless a details edit is being
                // replayed, row 0 is selected and its details loaded.
                if (iDatenRow > 0)
                {
                    ShowSums(dGesSaldo);
                    if (mbEdit == false)
                    {
                        grdDaten.Row = 0;
                        // Calls the click handler directly so the details follow the selection;
                        // GetRowData(0) is the Depot ID that AddRow stored.
                        grdDaten_GridClicked(0, grdDaten.GetRowData(0));
                    }
                    // holen is enabled when bErlaubt holds and either the account is a depot or
                    // Sammel account for which clsGVs.HbGVErlaubt reports HKWPD as allowed, or it
                    // is a Sledo account, where the button is relabelled Ändern.
                    bool bDateAllowed = ((k.KontoTyp == mibelixKontoTyp.mibelixDepot || k.KontoTyp == mibelixKontoTyp.mibelixSammel) &&
                                         clsGVs.HbGVErlaubt("HKWPD", false, User.AktivKontoId) == true) || k.KontoTyp == mibelixKontoTyp.mibelixSledo;
                    tbUnten.Button("holen").IsEnabled = (bErlaubt && bDateAllowed);
                    tbUnten.Button("delete").IsEnabled = bErlaubt;
                    tbUnten.Button("verkauf").IsEnabled = bErlaubt;
                    grdSumme.Visibility = System.Windows.Visibility.Visible;
                    // Moves the totals row below the last data row.
                    grdDaten_GridSizeChanged();
                }
                else
                {
                    // With no rows, holen depends only on the account type and HKWPD check,
                    // without bErlaubt; delete and verkauf are disabled and the totals, labels and
                    // details are cleared.
                    bool bEnabled = ((k.KontoTyp == mibelixKontoTyp.mibelixDepot || k.KontoTyp == mibelixKontoTyp.mibelixSammel) &&
                                     clsGVs.HbGVErlaubt("HKWPD", false, User.AktivKontoId) == true);
                    tbUnten.Button("holen").IsEnabled = bEnabled;
                    tbUnten.Button("delete").IsEnabled = false;
                    tbUnten.Button("verkauf").IsEnabled = false;
                    grdSumme.Visibility = System.Windows.Visibility.Hidden;
                    lblGesKaufPreis.Content = "";
                    lblDifferenz.Content = "";
                    ClearDetails();
                }
                // Only the label changes: tbUnten_Click still sends holen to Abfrage, which for a
                // Sledo account starts editing the Name cell of the current row.
                if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.mibelixSledo)
                {
                    tbUnten.Button("holen").Text = "Ändern";
                }
                else
                {
                    tbUnten.Button("holen").Text = "A_bruf";
                }
            }
            else
            {
                // No active account: empty grid and details, with the toolbar left as it was.
                grdDaten.Rows = 0;
                ClearDetails();
            }
        }

        /// <summary>
        /// Writes one Typ 0 holding into row Row and stores its Depot ID as row data, which
        /// ShowDetails, Delete and the edit handlers read back. For percent-quoted holdings the STK
        /// column shows xchgWaehrung2 if set, otherwise xchgWaehrung1; for others it shows the
        /// literal STK. Anzahl is formatted with 3 decimals.
        /// </summary>
        private void AddRow(int Row, RecordSet rs)
        {
            double diff = 0.0;
            double diffP = 0;
            double kPreis = 0;
            string strDiff = "";

            grdDaten.SetDepotText(Row, "Anzahl", MibelixProcs.FormatBetragOut(rs.GetValue("Anzahl"), 3));
            if (rs.GetValue("KursWaehrung") == "%")
            {
                if (string.IsNullOrEmpty(rs.GetValue("xchgWaehrung2")))
                    grdDaten.SetDepotText(Row, "STK", rs.GetValue("xchgWaehrung1"));
                else
                    grdDaten.SetDepotText(Row, "STK", rs.GetValue("xchgWaehrung2"));
            }
            else
                grdDaten.SetDepotText(Row, "STK", "STK");
            grdDaten.SetDepotText(Row, "Name", rs.GetValue("WPName"));
            grdDaten.SetDepotText(Row, "WKN", rs.GetValue("WKN"));
            grdDaten.SetDepotText(Row, "Kursdatum", rs.GetValue("KursDatum"));
            grdDaten.SetDepotText(Row, "Kurspreis", rs.GetValue("kurspreis"));
            grdDaten.SetDepotText(Row, "Währung", rs.GetValue("KursWaehrung"));
            grdDaten.SetDepotText(Row, "Saldo", rs.GetValue("Saldo"));
            grdDaten.SetDepotText(Row, "ISIN", rs.GetValue("ISIN"));
            kPreis = 0;
            double dKaufkurs = 0;
            // RechneDifferenz fills diff, diffP, kPreis, strDiff and dKaufkurs by reference;
            // kPreis is added to mgesKaufPreis, so code that redraws every row has to reset that
            // total first, as ShowDepot does.
            clsDepot.RechneDifferenz(rs, ref diff, ref diffP, ref kPreis, ref strDiff, ref dKaufkurs);

            mgesKaufPreis += kPreis;
            // The sign from strDiff is put in front of the value rounded to 3 decimals in the
            // current culture's format, e.g. "+" with 12.34567 gives +12.346 or +12,346.
            grdDaten.SetDepotText(Row, "Differenz absolut", strDiff + Math.Round(diff, 3).ToString());
            grdDaten.SetDepotText(Row, "Differenz in %", strDiff + Math.Round(diffP, 3).ToString());
            grdDaten.SetRowData(Row, rs.GetLong("ID"));
        }

        /// <summary>
        /// Fills the single totals row and the two labels from gesSaldo and mgesKaufPreis. step
        /// records the current phase so the error message names where it failed, together with the
        /// input values.
        /// </summary>
        private void ShowSums(double gesSaldo)
        {
            double diff = 0.0;
            string strDiff = "";
            double diffP = 0;
            string step = "Start";
            try
            {
                gesSaldo = Math.Round(gesSaldo, 3);
                grdSumme.Visibility = System.Windows.Visibility.Visible;
                grdSumme.Clear();
                grdSumme.SetItemContainerEvent(true);
                grdSumme.Rows = 1;
                grdSumme.SetText(0, "Kurspreis", "XXXX");
                grdSumme.SetText(0, "Saldo", gesSaldo.ToString());
                step = "Berechne Differenz";
                // Cost minus balance; a positive result is a loss and gets "-". Example: cost 1000
                // and balance 1100 give -100, so "+" and 100, while diffP is |100 - 110| = 10,
                // shown as +100 and +10.
                diff = Math.Round(this.mgesKaufPreis - gesSaldo, 3);
                strDiff = (diff > 0) ? "-" : "+";
                diff = Math.Round(Math.Abs(diff), 3);
                // With mgesKaufPreis 0 the double division gives Infinity or NaN instead of
                // throwing, and that value is what gets shown.
                diffP = Math.Round(Math.Abs(100 - ((gesSaldo / this.mgesKaufPreis) * 100)), 3);
                step = "SetText";
                grdSumme.SetText(0, "Anzahl", "0");
                grdSumme.SetText(0, "Name", "Summe");
                // Replace turns a point decimal separator into a comma whatever the current
                // culture produced.
                grdSumme.SetText(0, "Differenz absolut", strDiff + diff.ToString().Replace(".", ","));
                grdSumme.SetText(0, "Differenz in %", strDiff + diffP.ToString().Replace(".", ","));
                grdSumme.SetBold(0, true, false);
                grdSumme.SetItemSource(false);
                step = "Set Anzeige Preis";
                // Both labels use CBetrag2StrDepot with 3 decimals followed by the active
                // account's currency.
                lblGesKaufPreis.Content = "Gesamt-Kaufpreis = " + clsDepot.CBetrag2StrDepot(this.mgesKaufPreis, 3) +
                                          " " + User.Konten.ItemByID(User.AktivKontoId).KontoWährung;
                string differ = "";
                // The <= makes equal cost and balance show "+", in line with strDiff, which is
                // also "+" when diff is 0.
                if (mgesKaufPreis <= gesSaldo)
                {
                    differ = "+";
                }
                else
                {
                    differ = "-";
                }
                step = "Set Anzeige Differenz";
                lblDifferenz.Content = "Differenz = " + differ + clsDepot.CBetrag2StrDepot(diff, 3) +
                                       " " + User.Konten.ItemByID(User.AktivKontoId).KontoWährung + " (" + differ + clsDepot.CBetrag2StrDepot(diffP, 3) + " %)";
            }
            catch (Exception ex)
            {
                // The exception is shown and not rethrown, so the totals row may stay half filled.
                System.Windows.MessageBox.Show("Ein Fehler ist aufgetreten: " + step + "\r\n" + gesSaldo.ToString() + ", " + mgesKaufPreis.ToString() + ", " + diff.ToString() + ", " + diffP + "\r\n" + ex.ToString(), "Zeige Depot Summe");
            }
        }

        /// <summary>
        /// Loads one Depot record by ID into column 1 of the 16-row details grid and titles the
        /// dock panel with WKN and name. Rows 7, 11 and 12 come from RechneDifferenz, and rows 11
        /// and 12 turn green when the purchase value kPreis is at most the Saldo and red otherwise.
        /// </summary>
        private void ShowDetails(int ID)
        {
            double diff = 0.0;
            double diffP = 0;
            double kPreis = 0;
            string strDiff = "";
            // falls editiert wurde, nicht aktualisieren           
            if (mbEdit) return;
            // mID is set before the query, so Order uses this ID even when no record is found.
            InitDetailsGrid();
            ClearDetails();
            mID = ID;
            using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + ID.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (rs.EOF == false)
                {
                    // sämtlime Details sezten
                    string wkn = rs.GetValue("WKN");
                    string wpName = rs.GetValue("WPName");
                    depot.ItemByKey("details").Title = "Details: " + wkn + " - " + wpName;
                    grdDetails.Rows = 16;
                    grdDetails.SetText(0, 1, rs.GetValue("isin"));
                    grdDetails.SetText(1, 1, clsDepot.GetWertpapierArtAsText(rs.GetValue("WPArt")));
                    grdDetails.SetText(2, 1, rs.GetValue("KursWaehrung"));
                    grdDetails.SetText(3, 1, MibelixProcs.ConvHbci2DateString(rs.GetValue("KursDatum")));
                    grdDetails.SetText(4, 1, MibelixProcs.ConvHbci2Time(rs.GetValue("KursZeit")).ToString());
                    grdDetails.SetText(5, 1, clsDepot.GetBoerseBezeichnung(rs.GetValue("KursBoerse")));
                    double res = clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis"));
                    // A purchase price of zero or less leaves the cell empty.
                    if (res > 0) grdDetails.SetText(6, 1, clsDepot.CBetrag2StrDepot(res, 3));
                    else grdDetails.SetText(6, 1, "");
                    // Row 6's label is rewritten on every call, so switching from a percent-quoted
                    // holding back to another one restores Kaufkurs.
                    if (rs.GetValue("KursWaehrung") == "%")
                        grdDetails.SetText(6, 0, "Zinssatz");
                    else grdDetails.SetText(6, 0, "Kaufkurs");
                    grdDetails.SetText(8, 1, rs.GetValue("xchgWaehrung1"));
                    // The exchange rate is shown only when both currencies are non-empty, as "A /
                    // B : rate".
                    if (!(rs.GetValue("xchgWaehrung1") == "" || rs.GetValue("xchgWaehrung2") == ""))
                    {
                        grdDetails.SetText(9, 1, rs.GetValue("xchgWaehrung1") + " / " + rs.GetValue("xchgWaehrung2") + " : " +
                                            clsDepot.CBetrag2StrDepot(clsDepot.BetragWertDepot(rs.GetValue("xchgKurs")), 3));
                    }
                    else grdDetails.SetText(9, 1, "");
                    if (string.IsNullOrEmpty(rs.GetValue("Kaufdatum")))
                        grdDetails.SetText(10, 1, "");
                    else
                    {
                        grdDetails.SetText(10, 1, MibelixProcs.ConvHbci2DateString(rs.GetValue("Kaufdatum")));
                    }
                    grdDetails.SetText(13, 1, rs.GetValue("Code"));
                    grdDetails.SetText(14, 1, clsDepot.GetQualifierAsText(rs.GetValue("Qualifier")));
                    grdDetails.SetText(15, 1, clsDepot.GetCodeAsText(rs.GetValue("Saldo_Code")));

                    double dKaufkurs = 0;

                    clsDepot.RechneDifferenz(rs, ref diff, ref diffP, ref kPreis, ref strDiff, ref dKaufkurs);

                    // Row 7, labelled Kaufwert, shows the dKaufkurs value returned by
                    // RechneDifferenz.
                    grdDetails.SetText(7, 1, clsDepot.CBetrag2StrDepot(dKaufkurs, 3));
                    grdDetails.SetText(11, 1, strDiff + clsDepot.CBetrag2StrDepot(diff, 3));
                    grdDetails.SetText(12, 1, strDiff + clsDepot.CBetrag2StrDepot(diffP, 3));

                    grdDetails.SetItemSource(false);
                    double gesSaldo = clsDepot.BetragWertDepot(rs.GetValue("Saldo"));
                    if (kPreis <= gesSaldo)
                    {
                        grdDetails.SetForegroundColor(11, 1, System.Windows.Media.Brushes.Green);
                        grdDetails.SetForegroundColor(12, 1, System.Windows.Media.Brushes.Green);
                    }
                    else
                    {
                        grdDetails.SetForegroundColor(11, 1, System.Windows.Media.Brushes.Red);
                        grdDetails.SetForegroundColor(12, 1, System.Windows.Media.Brushes.Red);
                    }
                }
                else
                {
                    // Appended to the "Details:" title set by ClearDetails.
                    depot.ItemByKey("details").Title += " - keine Details gefunden";
                }
            }
        }

        /// <summary>
        /// One-time setup: column 1 is made editable and column 0 gets the 16 labels whose row
        /// numbers ShowDetails, grdDetails_GridClicked and grdDetails_GridAfterEdit depend on.
        /// </summary>
        private void InitDetailsGrid()
        {
            if (bDetailsInitialised)
                return;
            grdDetails.Init(MibelixGridBase.eModus.DepotDetails);
            grdDetails.Column(1).IsReadOnly = false;
            grdDetails.IsReadOnly = false;
            bDetailsInitialised = true;
            grdDetails.Rows = 16;
            grdDetails.SetText(0, 0, "ISIN");
            grdDetails.SetText(1, 0, "Wertpapier Art");
            grdDetails.SetText(2, 0, "Kurs Währung");
            grdDetails.SetText(3, 0, "Kurs Datum");
            grdDetails.SetText(4, 0, "Kurs Zeit");
            grdDetails.SetText(5, 0, "Kurs Börse");
            grdDetails.SetText(6, 0, "Kaufkurs");
            grdDetails.SetText(7, 0, "Kaufwert");
            grdDetails.SetText(8, 0, "Kauf Währung");
            grdDetails.SetText(9, 0, "Wechselkurs");
            grdDetails.SetText(10, 0, "Kauf Datum");
            grdDetails.SetText(11, 0, "Differenz Betrag");
            grdDetails.SetText(12, 0, "Differenz %");
            grdDetails.SetText(13, 0, "Code");
            grdDetails.SetText(14, 0, "Qualifier");
            grdDetails.SetText(15, 0, "Saldo Code");
        }

        /// <summary>
        /// Always resets the title; column 1 is blanked only when grdDetails.Row, the current row
        /// index, is 16 or more.
        /// </summary>
        private void ClearDetails()
        {
            depot.ItemByKey("details").Title = "Details:";
            if (grdDetails.Row < 16) return;
            for (int r = 0; r < 16; r++)
            {
                grdDetails.SetText(r, 1, "");
            }
        }

        /// <summary>
        /// Builds the grid context menu (bMehr false) or the menu of the Mehr toolbar popup (bMehr
        /// true). Kaufen, Verkaufen and Ändern need exactly one selected row plus bErlaubt.
        /// Example: a Sledo account with rows and bMehr true gets only kurseholen, saldoaktuell,
        /// standorderbuch, wknisin, csv and druck.
        /// </summary>
        private void ShowPopup(bool bMehr, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu cmenu = new MibelixContextMenu(clickEvent);
            bool allowed = grdDaten.SelectedRows.Count == 1 && bErlaubt;
            bool row = false;
            // The depot counts as having data only when the first row's stored Depot ID is
            // positive.
            if (grdDaten.Rows > 0)
                row = (grdDaten.GetRowData(0) > 0);
            if (row == true)
            {
                if (bMehr == false)
                {
                    cmenu.AddMenu("Kaufen", "kaufen", allowed);
                    cmenu.AddMenu("Verkaufen", "verkaufen", allowed);
                    cmenu.AddSeparator();
                }
                cmenu.AddMenu("Aktien Kurswerte aktualisieren", "kurseholen", bErlaubt);
                if (bMehr == false)
                {
                    if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.mibelixSledo)
                        cmenu.AddMenu("Ändern", "edit", allowed);
                    else
                        cmenu.AddMenu("Abruf", "abruf", bErlaubt);
                    cmenu.AddMenu("Löschen", "delete", bErlaubt);
                    cmenu.AddSeparator();
                }
                if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.mibelixSledo)
                {
                    cmenu.AddMenu("Depotsaldo aktualisieren", "saldoaktuell", bErlaubt);
                    cmenu.AddSeparator();
                    cmenu.AddMenu("Depot von Orderbuch aktualisieren", "standorderbuch", bErlaubt);
                    cmenu.AddSeparator();
                }
                cmenu.AddMenu("ISIN und WKN in Zwischenablage kopieren", "wknisin", bErlaubt);
                cmenu.AddSeparator();
                cmenu.AddMenu("Tabelle als csv exportieren", "csv", bErlaubt);
                cmenu.AddSeparator();
                cmenu.AddMenu("Drucken", "druck", bErlaubt);
            }
            else
            {
                // For an empty depot only depot accounts get an unconditional Kaufen entry; every
                // other type returns before a menu is attached, so the previously attached menu
                // stays.
                if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.mibelixDepot)
                {
                    cmenu.AddMenu("Kaufen", "kaufen");
                }
                else
                {
                    return;
                }
                if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.mibelixSammel)
                {
                    cmenu.AddSeparator();
                    cmenu.AddMenu("Abruf", "abruf", bErlaubt);
                }
            }
            // Attaches the finished menu to the toolbar popup or to the grid.
            if (bMehr == true)
                tbUnten.SetContextMenu(cmenu.GetContextMenu);
            else
                grdDaten.CtxMenu = cmenu.GetContextMenu;
        }

        /// <summary>
        /// Runs the action for a key that ShowPopup added to a menu; keys not listed are ignored.
        /// </summary>
        private void PopupClick(string key)
        {
            switch (key)
            {
                case "kaufen":
                    Order(pageDepotKauf.mibelixKaufVerkauf.mibelixDepotKauf);
                    break;

                case "verkaufen":
                    Order(pageDepotKauf.mibelixKaufVerkauf.mibelixDepotVerkauf);
                    break;

                case "kurseholen":
                    KurswerteHolen();
                    break;

                case "edit":
                    Edit();
                    break;

                case "abruf":
                    Abfrage();
                    break;

                case "delete":
                    Delete();
                    break;

                case "saldoaktuell":
                    SaldoAktualisieren();
                    break;

                case "standorderbuch":
                    StandFromOrderbuch();
                    break;

                case "wknisin":
                    CopyToClipboard();
                    break;

                case "csv":
                    grdDaten.ExportCSV(false);
                    break;

                case "druck":
                    Drucken();
                    break;
            }
        }

        /// <summary>
        /// Needs the order option, checked with true as second argument. Reads record mID and
        /// builds DepotParams: percent-quoted holdings start with Saldo as quantity and no price,
        /// others with Anzahl and kurspreis. A failed double.TryParse leaves dVal at 0. The new
        /// pageDepotKauf gets this page through SetPage before navigation.
        /// </summary>
        private void Order(pageDepotKauf.mibelixKaufVerkauf bKauf)
        {
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixOrderDepot, true) == false)
                return;
            using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + mID.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (rs.EOF == false)
                {
                    double dVal = 0;
                    DepotParams dpParam = new DepotParams();
                    dpParam.WKN = rs.GetValue("WKN");
                    dpParam.ISIN = rs.GetValue("isin");
                    dpParam.Bez = rs.GetValue("");
                    dpParam.Waehrung = rs.GetValue("KursWaehrung");
                    dpParam.FromAufstellung = true;
                    if (dpParam.Waehrung == "%")
                    {
                        double.TryParse(rs.GetValue("Saldo"), out dVal);
                        dpParam.StartMenge = dVal;
                    }
                    else
                    {
                        double.TryParse(rs.GetValue("Anzahl"), out dVal);
                        dpParam.StartMenge = dVal;
                        double.TryParse(rs.GetValue("kurspreis"), out dVal);
                        dpParam.StartPreis = dVal;
                    }
                    dpParam.EditModus = false;
                    pageDepotKauf page = new pageDepotKauf(bKauf, dpParam);
                    page.SetPage(this);
                    Global.MainWin.NavigateToPage(page);
                }
            }
        }

        private void Abfrage()
        {
            // Depot and Sammel accounts send a holdings request; for other account types this starts
            // editing the name of the current row.
            if (User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.mibelixDepot ||
                User.Konten.ItemByID(User.AktivKontoId).KontoTyp == mibelixKontoTyp.mibelixSammel)
            {
                // The holdings request is queued only with bErlaubt; when
                // clsGVs.CheckNeueAuftraege reports new jobs, clsGVs.HbAuftragNeu is called.
                if (bErlaubt == true)
                {
                    clsGVs.AddDepotAbfrage(User.AktivKontoId, false);
                    if (clsGVs.CheckNeueAuftraege())
                        clsGVs.HbAuftragNeu();
                }
            }
            else
            {
                grdDaten.BeginEdit(grdDaten.Row, "Name");
            }
        }

        private void Edit()
        {
            // Starts editing column 0 of the current row; this is the Ändern menu entry for Sledo
            // accounts.
            grdDaten.BeginEdit(grdDaten.Row, 0);
        }

        /// <summary>
        /// Asks for confirmation with the number of selected entries, then deletes each Depot ID in
        /// SelectedRows from last to first. ShowDepot has to run before SaldoAktualisieren(false),
        /// because that method sums the Saldo column of the reloaded grid, which no longer holds
        /// the deleted rows.
        /// </summary>
        private void Delete()
        {
            int iAntwort = grdDaten.SelectedRows.Count;
            string sAntwort = "";
            if (iAntwort > 1)
                sAntwort = "Möchten Sie diese " + iAntwort.ToString() + " Einträge wirklich löschen?";
            else
                sAntwort = "Möchten Sie diesen Eintrag wirklich löschen?";
            if (MessageBox.Show(sAntwort, "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                for (int i = iAntwort - 1; i > -1; i--)
                {
                    User.Db.Execute("Delete from Depot where ID = " + grdDaten.SelectedRows[i].ToString());
                }
                if (grdDaten.Rows < 1) tbUnten.EnableButton("delete", false);
                ShowDepot();
                SaldoAktualisieren(false);
                User.FillKonten();
            }
        }

        /// <summary>
        /// Puts WKN, ISIN and name of every grid row into Global.Comm.Aktien and fetches new prices
        /// through clsComm.CommGetNewWPK. On success the list is reloaded from the database and
        /// each grid row is updated from the first entry matching WKN, ISIN or name; one match is
        /// enough, so a row with a different WKN but the same ISIN is still updated.
        /// </summary>
        private void KurswerteHolen()
        {
            Global.Comm.Aktien.Clear();
            for (int i = 0; i < grdDaten.Rows; i++)
            {
                Global.Comm.Aktien.Add(grdDaten.GetText(i, "WKN"), grdDaten.GetText(i, "ISIN"), grdDaten.GetText(i, "Name"));
            }
            if (Global.Comm.Aktien.Count > 0)
            {
                if (clsComm.CommGetNewWPK())
                {
                    Global.Comm.Aktien.Clear();
                    Global.Comm.Aktien.ReadDB();
                    string sWKN = "";
                    string sISIN = "";
                    string sName = "";
                    int imax = Global.Comm.Aktien.Count;
                    if (imax > 0)
                    {
                        for (int i = 0; i < grdDaten.Rows; i++) //Rows aus Depotaufstellung
                        {
                            sWKN = grdDaten.GetText(i, "WKN");
                            sISIN = grdDaten.GetText(i, "ISIN");
                            sName = grdDaten.GetText(i, "Name");
                            for (int j = 0; j < imax; j++) //Rows aus Watchlist
                            {
                                if ((sWKN == Global.Comm.Aktien.Item(j).WKN) || (sISIN == Global.Comm.Aktien.Item(j).ISIN) || (sName == Global.Comm.Aktien.Item(j).Name))
                                {
                                    clsDepot.UpdateKurswertDieseAktie(grdDaten.GetRowData(i), Global.Comm.Aktien.Item(j));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // The depot account balance, account list and grid are refreshed whether or not the
            // fetch succeeded.
            clsDepot.AktualisiereDepotKontoSaldo(0);
            User.FillKonten();
            ShowDepot();
        }

        /// <summary>
        /// Sums the Saldo text of every grid row, Typ 0 or not, and writes it to the active
        /// account's Konten record with today's date and time, then refreshes the Konto page. bShow
        /// false skips reloading accounts and depot, as Delete does that itself.
        /// </summary>
        private void SaldoAktualisieren(bool bShow = true)
        {
            double gesSaldo = 0;
            for (int i = 0; i < grdDaten.Rows; i++)
            {
                gesSaldo += clsDepot.BetragWertDepot(grdDaten.GetText(i, "Saldo"));
            }
            using (RecordSet rs = new RecordSet("Select * from Konten where ID = " + User.AktivKontoId.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (rs.EOF == false)
                {
                    rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(gesSaldo, 3));
                    rs.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
                    rs.SetValue("SaldoZeit", MibelixProcs.NowHbci());
                    rs.Update();
                    clsPages.Refresh(MibelixOption.mibelixPages.mibelixKonto);
                }
                if (bShow == true)
                {
                    User.FillKonten();
                    ShowDepot();
                }
            }
        }

        /// <summary>
        /// Rebuilds quantity and average purchase price of the selected holding from the active
        /// account's DepotOrder rows that match its WKN or ISIN; empty WKN or ISIN never match.
        /// Buys add and sells subtract; for unit % the price sums Kaufpreis itself, otherwise Menge
        /// times Kaufpreis. Example: buy 10 at 50, buy 10 at 70, sell 5 at 80 give wert 15, preis
        /// 800, Kaufpreis 53.333.
        /// </summary>
        private void StandFromOrderbuch()
        {
            bool bok = false;
            double wert = 0;
            double preis = 0;
            using (RecordSet rs = new RecordSet("SELECT * FROM DepotOrder where [KontoID] = " + User.AktivKontoId.ToString(), User.Db))
            {
                rs.MoveFirst();
                // The same message appears when the account has no orders at all and, further
                // down, when none of them matches.
                if (rs.EOF == true)
                {
                    MessageBox.Show("Es wurde keine Einträge in den Orderbuch für diese Wertpapier gefunden", "Depot von Orderbuch aktualisieren");
                    return;
                }
                string sWKN = grdDaten.GetText(grdDaten.Row, "WKN");
                string sISIN = grdDaten.GetText(grdDaten.Row, "ISIN");
                while (!rs.EOF)
                {
                    if (((rs.GetValue("WKN") == sWKN) && (!string.IsNullOrEmpty(sWKN)))
                        || ((rs.GetValue("ISIN") == sISIN) && (!string.IsNullOrEmpty(sISIN))))
                    {
                        bok = true;
                        if (rs.GetBool("Kauf"))
                        {
                            wert += clsDepot.BetragWertDepot(rs.GetValue("Menge"));
                            if (rs.GetValue("Einheit") == "%")
                                preis += clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis"));
                            else
                                preis += (clsDepot.BetragWertDepot(rs.GetValue("Menge")) * clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis")));
                        }
                        else
                        {
                            wert -= clsDepot.BetragWertDepot(rs.GetValue("Menge"));
                            if (rs.GetValue("Einheit") == "%")
                                preis -= clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis"));
                            else
                                preis -= (clsDepot.BetragWertDepot(rs.GetValue("Menge")) * clsDepot.BetragWertDepot(rs.GetValue("Kaufpreis")));
                        }
                    }
                    rs.MoveNext();
                }
            }
            if (bok)
            {
                using (RecordSet rs = new RecordSet("SELECT * FROM Depot where [ID] = " + grdDaten.GetRowData(grdDaten.Row), User.Db))
                {
                    rs.MoveFirst();
                    if (rs.EOF == false)
                    {
                        string skurs = grdDaten.GetText(grdDaten.Row, "Kurspreis");
                        rs.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(wert, 3));
                        // When wert is 0 the purchase price is stored as 0 and the division is
                        // skipped.
                        rs.SetValue("Kaufpreis", clsDepot.CBetrag2StrDepot(wert != 0 ? preis / wert : 0, 3));
                        // Saldo is quantity times the grid's Kurspreis, divided by 100 when
                        // Waehrung is "%".
                        if (rs.GetValue("Waehrung") == "%")
                            rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(wert * clsDepot.BetragWertDepot(skurs) / 100, 3));
                        else
                            rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot(wert * clsDepot.BetragWertDepot(skurs), 3));
                        rs.Update();
                        clsDepot.AktualisiereDepotKontoSaldo(0);
                        User.FillKonten();
                        ShowDepot();
                    }
                }
            }
            else
            {
                MessageBox.Show("Es wurde keine Einträge in den Orderbuch für diese Wertpapier gefunden", "Depot von Orderbuch aktualisieren");
            }
        }

        /// <summary>
        /// Builds three lines plus a blank line for each selected row; with no selection an empty
        /// string is copied.
        /// </summary>
        private void CopyToClipboard()
        {
            string stemp = "";
            foreach (int i in grdDaten.SelectedRowNumbers)
            {
                stemp += "ISIN: " + grdDaten.GetText(i, "ISIN") + "\r\n";
                stemp += "WKN: " + grdDaten.GetText(i, "WKN") + "\r\n";
                stemp += "Bezeichnung: " + grdDaten.GetText(i, "Name") + "\r\n\r\n";
            }
            MibelixProcs.SetClipboardText(stemp);
        }

        /// <summary>
        /// Builds a fresh grid menu each time the grid asks for one.
        /// </summary>
        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopup(false, clickEvent);
        }

        /// <summary>
        /// ID is the Depot ID stored as row data by AddRow.
        /// </summary>
        private void grdDaten_GridClicked(int Row, int ID)
        {
            ShowDetails(ID);
        }

        private void grdDaten_GridDblClicked(int Row, int ID)
        {
        }

        /// <summary>
        /// Offset of the totals grid is rows times row height plus 26, scaled by the dpi factor.
        /// Example: 10 rows of 20 at dpi 1.25 give (200 + 26) * 1.25 = 282.5.
        /// </summary>
        private void grdDaten_GridSizeChanged()
        {
            double height = (grdDaten.Rows * grdDaten.RowHeight) * Mibelix.Banco.Grids.Global.dpi + (26 * Mibelix.Banco.Grids.Global.dpi);
            grdSumme.Margin = new Thickness(0, height, 0, 0);
        }

        /// <summary>
        /// The Mehr popup gets the toolbar variant of the menu.
        /// </summary>
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ShowPopup(true, clickEvent);
        }

        /// <summary>
        /// zusatz does nothing on click because its entries come from the popup.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "holen":
                    Abfrage();
                    break;

                case "delete":
                    Delete();
                    break;

                case "kauf":
                    Order(pageDepotKauf.mibelixKaufVerkauf.mibelixDepotKauf);
                    break;

                case "verkauf":
                    Order(pageDepotKauf.mibelixKaufVerkauf.mibelixDepotVerkauf);
                    break;

                case "zusatz":
                    break;
            }
        }

        /// <summary>
        /// Keeps each totals column as wide as the matching data column.
        /// </summary>
        private void grdDaten_ColumnWidthChanged(int col)
        {
            double width = grdDaten.ColumnWidth(col);
            grdSumme.SetColumnWidth(col, width);
        }

        /// <summary>
        /// Applies the new column order to the totals grid so both stay aligned.
        /// </summary>
        private void grdDaten_ColumnReordered(int col, System.Collections.Generic.List<Serialize.GridColumn> lCs)
        {
            grdSumme.ReorderColumns(lCs);
        }

        /// <summary>
        /// Writes an edited grdDaten cell back to its Depot record, chosen by the column header
        /// text. Kurspreis and Anzahl recompute Saldo as Anzahl times Kurspreis, divided by 100
        /// when Waehrung is "%"; example: Anzahl 12 at Kurspreis 25.5 gives 306. After Update a
        /// changed record recalculates the depot account balance and is redrawn through AddRow.
        /// </summary>
        private void grdDaten_GridAfterEdit(int row, int col, string NewText)
        {
            // dadurch wird das zweite mal GridAftreEdit nicht gerufen
            if (_mOldText == NewText) return;
            int id = grdDaten.GetRowDataForRowNumber(row);
            using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + id, User.Db))
            {
                bool bupdate = false;
                bool bKurswert = false;
                double res = 0;
                rs.MoveFirst();
                if (rs.EOF == false)
                {
                    switch (grdDaten.Column(col).Header.ToString())
                    {
                        case "Kurspreis":
                            {
                                // falls der alte Wert gleich dem neuen Wert gleich, dann alles passt
                                if (MibelixProcs.BetragWert(_mOldText) == MibelixProcs.BetragWert(NewText))
                                    return;
                                res = clsDepot.BetragWertDepot(NewText);
                                double dRow = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
                                rs.SetValue("Kurspreis", clsDepot.CBetrag2StrDepot(res, 3));
                                if (rs.GetValue("Waehrung") == "%")
                                    rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot((dRow * res) / 100, 3));
                                else
                                    rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot((dRow * res), 3));
                                rs.SetValue("KursDatum", MibelixProcs.ConvDate2Hbci(DateTime.Now));
                                bupdate = true;
                                bKurswert = true;
                            }
                            break;

                        case "Kursdatum":
                            {
                                // The old cell text is compared with the new text after conversion
                                // by ConvDateString2Hbci.
                                if (_mOldText == MibelixProcs.ConvDateString2Hbci(NewText))
                                    return;
                                DateTime newDate;
                                // DateTime.TryParse uses the current culture; on failure the
                                // message appears and bupdate stays false.
                                if (DateTime.TryParse(NewText, out newDate))
                                {
                                    rs.SetValue("KursDatum", MibelixProcs.ConvDate2Hbci(newDate));
                                    bupdate = true;
                                }
                                else MessageBox.Show("Konnte das Kursdatum nicht ermitteln. Das Datum wird in Format 'TT.MM.JJJJ' erwartet.\r\nBitte versuchen Sie es erneut.", "Kursdatum ändern");
                            }
                            break;

                        case "Anzahl":
                            {
                                if (MibelixProcs.BetragWert(_mOldText) == MibelixProcs.BetragWert(NewText))
                                    return;
                                res = clsDepot.BetragWertDepot(rs.GetValue("Kurspreis"));
                                // Anzahl is stored as the edited text, while Saldo is formatted
                                // with 3 decimals.
                                rs.SetValue("Anzahl", NewText);
                                if (rs.GetValue("Waehrung") == "%")
                                    rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot((clsDepot.BetragWertDepot(NewText) * res) / 100, 3));
                                else
                                    rs.SetValue("Saldo", clsDepot.CBetrag2StrDepot((clsDepot.BetragWertDepot(NewText) * res), 3));
                                bupdate = true;
                                bKurswert = true;
                            }
                            break;

                        case "WKN":
                            {
                                // falls 6 Stellen, WKN neu einsetzen
                                if (NewText.Length == 6)
                                {
                                    rs.SetValue("wkn", NewText);
                                    clsDepot.UpdateDepotOrderWKN(_mOldText, NewText);
                                    bupdate = true;
                                }
                                else
                                {
                                    MessageBox.Show("Die WKN muss 6-stellig numerisch sein.", "Ändern");
                                    return;
                                }
                            }
                            break;

                        case "Name":
                            {
                                rs.SetValue("wpName", NewText);
                                clsDepot.UpdateDepotOrderBezeichnung(_mOldText, NewText);
                                bupdate = true;
                            }
                            break;

                        case "ISIN":
                            {
                                // falls 12 Stellen, ISIN neu einsetzen
                                if (NewText.Length == 12)
                                {
                                    rs.SetValue("isin", NewText);
                                    clsDepot.UpdateDepotOrderISIN(_mOldText, NewText);
                                    bupdate = true;
                                }
                                else
                                {
                                    MessageBox.Show("Der ISIN muss 12-stellig alphanumerisch sein.", "Ändern");
                                    return;
                                }
                            }
                            break;

                        default:
                            break;
                    }
                    // Update runs for every matched record, including unhandled headers and an
                    // unparsable date.
                    rs.Update();
                    if (bupdate == true)
                    {
                        clsDepot.AktualisiereDepotKontoSaldo(0);
                        // AddRow adds this row's kPreis to mgesKaufPreis again; the bKurswert
                        // branch below resets and recomputes that total before ShowSums.
                        AddRow(row, rs);
                        if (bKurswert == true)
                        {
                            double diff = 0.0;
                            double diffP = 0;
                            double kPreis = 0;
                            string strDiff = "";
                            double dKaufkurs = 0;
                            double gesSaldo = 0;
                            double saldo = 0;

                            // Recomputes both totals over all Typ 0 rows with the same rule as
                            // ShowDepot; only kPreis and Saldo from each row are summed.
                            using (RecordSet rs1 = new RecordSet("Select * from Depot where KontoID = " + User.AktivKontoId.ToString() +
                                                                 " ORDER BY Nr, Typ", User.Db))
                            {
                                rs1.MoveFirst();
                                mgesKaufPreis = 0;
                                while (!rs1.EOF)
                                {
                                    if (rs1.GetLong("Typ") == 0)
                                    {
                                        saldo = MibelixProcs.BetragWert(rs1.GetValue("Saldo"));
                                        clsDepot.RechneDifferenz(rs1, ref diff, ref diffP, ref kPreis, ref strDiff, ref dKaufkurs);
                                        mgesKaufPreis += kPreis;
                                        gesSaldo += saldo;
                                    }
                                    rs1.MoveNext();
                                }
                                ShowSums(gesSaldo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the cell text before editing so the after-edit handler can detect no-change edits
        /// and rename order-book entries.
        /// </summary>
        private void grdDaten_GridBeforeEdit(int row, int col, string OldText)
        {
            _mOldText = OldText;
        }

        /// <summary>
        /// Rows 0, 1, 5, 6, 7 and 10 make column 1 editable and start editing at once; any other
        /// row locks the whole column.
        /// </summary>
        private void grdDetails_GridClicked(int Row, int ID)
        {
            switch (Row)
            {
                case 0:     // ISIN
                case 1:     // Wertpapiertyp
                case 5:     // Börse
                case 6:     // Kaufpreis
                case 7:     // Kaufwert
                case 10:    // Kaufdatum
                    grdDetails.Column(1).IsReadOnly = false;
                    grdDetails.BeginEdit(Row, 1);
                    break;

                default:
                    // falls nich editiert werden kann
                    grdDetails.Column(1).IsReadOnly = true;
                    break;
            }
        }

        private void grdDetails_GridBeforeEdit(int row, int col, string OldText)
        {
            _mOldDetailsText = OldText;
        }

        /// <summary>
        /// Writes an edited details row back to the Depot record of grdDaten's current row. WPArt
        /// and KursBoerse are cut to 50 characters. Rows 6 and 7 convert between unit price and
        /// total using Anzahl: with Anzahl 20, entering Kaufwert 1000 stores Kaufpreis 50, and
        /// entering Kaufkurs 50 shows Kaufwert 1000. For "%" holdings wert is simply Anzahl.
        /// </summary>
        private void grdDetails_GridAfterEdit(int row, int col, string NewText)
        {
            // dadurch wird das zweite mal GridAftreEdit nicht gerufen
            if (_mOldDetailsText == NewText) return;
            int iRow = grdDaten.Row;
            int id = grdDaten.GetRowDataForRowNumber(iRow);
            using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + id.ToString(), User.Db))
            {
                switch (row)
                {
                    case 0:
                        // ISIN
                        rs.SetValue("ISIN", NewText);
                        break;

                    case 1:
                        // WPArt
                        if (NewText.Length > 50) NewText = NewText.Substring(0, 50);
                        rs.SetValue("WPArt", NewText);
                        break;

                    case 5:
                        // Kursboerse
                        if (NewText.Length > 50) NewText = NewText.Substring(0, 50);
                        rs.SetValue("KursBoerse", NewText);
                        break;

                    case 6:
                    case 7:
                        // Kaufpeis / Kaufwert
                        double dInput = clsDepot.BetragWertDepot(NewText);
                        double menge = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
                        double wert = 0;
                        string skaufpreis = rs.GetValue("Kaufpreis");
                        string sWaehrung = rs.GetValue("KursWaehrung");
                        if (sWaehrung == "%")
                            wert = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
                        else
                        {
                            menge = clsDepot.BetragWertDepot(rs.GetValue("Anzahl"));
                            if (row == 6) // Kaufpreis
                                wert = menge * dInput;
                            else // Kaufwert
                                wert = dInput / menge;
                        }
                        if (row == 6)
                        {   // Kaufpreis
                            rs.SetValue("Kaufpreis", NewText);
                            grdDetails.SetText(6, 1, clsDepot.CBetrag2StrDepot(dInput, 3));
                            grdDetails.SetText(7, 1, clsDepot.CBetrag2StrDepot(wert, 3));
                        }
                        else
                        {
                            // Kaufwert
                            rs.SetValue("Kaufpreis", clsDepot.CBetrag2StrDepot(wert, 3));
                            grdDetails.SetText(6, 1, clsDepot.CBetrag2StrDepot(wert, 3));
                            grdDetails.SetText(7, 1, clsDepot.CBetrag2StrDepot(dInput, 3));
                        }
                        break;

                    case 10:
                        // KaufDatum
                        DateTime newDate;
                        if (DateTime.TryParse(NewText, out newDate))
                        {
                            rs.SetValue("Kaufdatum", MibelixProcs.ConvDate2Hbci(newDate));
                        }
                        else MessageBox.Show("Konnte das Kaufdatum nicht ermitteln. Das Datum wird in Format 'TT.MM.JJJJ' erwartet.\r\nBitte versuchen Sie es erneut.", "Kaufdatum ändern");
                        break;

                    // Rows that are not editable return without saving.
                    default:
                        return;
                }
                rs.Update();
                // An ISIN edit (row 0) skips the balance recalculation.
                if (row > 0)
                    clsDepot.AktualisiereDepotKontoSaldo(0);
                // mbEdit brackets ShowDepot so it neither reselects row 0 nor reloads the details,
                // keeping the values just written to grdDetails; the edited row is then reselected
                // by its ID.
                mbEdit = true;
                ShowDepot();
                mbEdit = false;
                grdDaten.SelectRowWithID(id);
            }
        }

        #endregion Methoden

        /// <summary>
        /// Dock menu keys: tabanpassen opens the column options and tabsuche the search; other keys
        /// are ignored.
        /// </summary>
        private void depot_MenuClick(string ItemKey, string MenuKey)
        {
            if (MenuKey == "tabanpassen")
                grdDaten.ZeigeOptions();
            else if (MenuKey == "tabsuche")
                grdDaten.Search();
        }

        private void grdDaten_GridBaseColumnsChanged()
        {
            // Shows the same set of columns in the totals grid as in the data grid.
            grdSumme.ShowColumns(grdDaten.ColumnList);
        }

        private void grdSumme_GridLoaded()
        {
            // TryFindResource and the as cast both give null when the brush is missing or of
            // another type, and that null is passed on.
            var brush = grdSumme.TryFindResource("KontoGridHeaderBackgroundBrush") as System.Windows.Media.SolidColorBrush;
            grdSumme.SetRowBackgroundColor(0, brush, false, false);
        }

        /// <summary>
        /// Scrolls the outer viewer by the raw wheel delta and marks the event handled so inner
        /// controls don't scroll as well. Example: one notch down gives Delta -120, which moves the
        /// offset down by 120.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scv = (ScrollViewer)sender;
            scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
            e.Handled = true;
        }
    }
}
