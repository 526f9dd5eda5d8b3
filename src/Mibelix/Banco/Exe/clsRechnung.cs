/*
 * Loads invoices (Rechnungen) joined with their payment records into a hierarchical grid, where
 * each account gets a bold header row followed by its invoice rows. The same class builds the
 * selection context menu, whose item tags are the REC_ZEIT keys that DoMarkierung uses to check
 * rows by discount (Skonto) date or due date. ShowSums then walks the grid to write per-account
 * totals of the checked rows into the header texts. ZeigeDaten and ShowSums rely on the same
 * pairing: one sMerged entry per header row, in grid order. The remaining methods work on the
 * database directly: they recompute balances of accounts with KontoTyp 32 from open invoices, move
 * a recurring invoice to its next due date, and count due or overdue invoices for a reminder
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;



using Mibelix.Banco;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Export;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Import;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Exe.Forms;


namespace Mibelix.Banco.Exe
{
    public static class clsRechnung
    {
        /// <summary>
        /// Column keys for the grid. COL_BET, COL_WAH, COL_NTZ and COL_SKD are also passed to
        /// GetValue as database field names, so renaming them changes which field is read as well
        /// as the header.
        /// </summary>
        public const string COL_AKT = "+";
        public const string COL_DAT = "Fällig am";
        public const string COL_EMP = "Empfänger";
        public const string COL_BLZ = "BIC";
        public const string COL_KTO = "IBAN";
        public const string COL_VWZ = "Verwendungszweck";
        public const string COL_NTZ = "Notiz";
        public const string COL_BET = "Betrag";
        public const string COL_WAH = "Währung";
        public const string COL_ADT = "Auftragsdatum";
        public const string COL_SKO = "Skonto %";
        public const string COL_SKD = "Skontodatum";

        /// <summary>
        /// Selection keys stored in the context menu item tags and interpreted by DoMarkierung.
        /// Discount keys run from REC_ZEIT_SKONTO to REC_ZEIT_SKONTO7, and the day offset of each
        /// is its distance from REC_ZEIT_SKONTOH. The branch test in DoMarkierung depends on all of
        /// them being below REC_ZEIT_FAELLIG.
        /// </summary>
        public const int REC_ZEIT_ALLE = 1;
        public const int REC_ZEIT_KEINE = 2;
        public const int REC_ZEIT_SKONTO = 3;
        public const int REC_ZEIT_SKONTOH = 4;
        public const int REC_ZEIT_SKONTO1 = 5;
        public const int REC_ZEIT_SKONTO2 = 6;
        public const int REC_ZEIT_SKONTO3 = 7;
        public const int REC_ZEIT_SKONTO4 = 8;
        public const int REC_ZEIT_SKONTO5 = 9;
        public const int REC_ZEIT_SKONTO6 = 10;
        public const int REC_ZEIT_SKONTO7 = 11;

        /// <summary>
        /// Due-date keys mirror the discount keys: the day offset of each is its distance from
        /// REC_ZEIT_FAELLIGH, so REC_ZEIT_FAELLIG3 (16) gives 3 days.
        /// </summary>
        public const int REC_ZEIT_FAELLIG = 12;
        public const int REC_ZEIT_FAELLIGH = 13;
        public const int REC_ZEIT_FAELLIG1 = 14;
        public const int REC_ZEIT_FAELLIG2 = 15;
        public const int REC_ZEIT_FAELLIG3 = 16;
        public const int REC_ZEIT_FAELLIG4 = 17;
        public const int REC_ZEIT_FAELLIG5 = 18;
        public const int REC_ZEIT_FAELLIG6 = 19;
        public const int REC_ZEIT_FAELLIG7 = 20;




        /// <summary>
        /// Selects invoices without a discount. Because 30 is above REC_ZEIT_FAELLIG, DoMarkierung
        /// sends this key through the due-date branch, so it only examines rows that have a due
        /// date, and it ignores the date range.
        /// </summary>
        public const int REC_ZEIT_SKONTO_NULL = 30;



        /// <summary>
        /// Builds a query that joins each listed invoice to its recipient and its payment record.
        /// The list must not be empty: an empty list leaves sIDs empty, and the Substring call with
        /// length -1 then throws.
        /// </summary>
        public static string GetSQL(List<int> RechnungIDs)
        {
            string sIDs = "";
            string SQL;
            foreach (int i in RechnungIDs)
            {
                // Every ID is followed by a comma, so [3, 7] becomes "3,7,". The next step removes
                // the trailing comma to give "3,7".
                sIDs = sIDs + (i.ToString()) + ",";
            }
            sIDs = sIDs.Substring(0, sIDs.Length - 1);
            SQL = "select * from Rechnungen, Empfänger, Zahlungen where Rechnungen.EmpfID = Empfänger.ID and Rechnungen.ZahlID = Zahlungen.ID and Rechnungen.ID in (" + sIDs + ")";
            return SQL;
        }

        public static bool bFirstLoad = true;
        /// <summary>
        /// Rebuilds the grid from the database. Whenever the account changes, a header row at
        /// outline level 0 is inserted, and each invoice is added below it at level 1. The method
        /// returns true if at least one invoice row was added. The built SQL is handed back through
        /// the SQL parameter. RechnungIDs is replaced with a new list, but dSumme and sMerged are
        /// only appended to, so the caller has to pass them in empty to keep them aligned with the
        /// header rows.
        /// </summary>
        public static bool ZeigeDaten(MibelixHierarchieGrid grd, int FillKontoID, int status, SolidColorBrush scb, ref string SQL, ref List<int> RechnungIDs, ref List<double> dSumme, ref List<string> sMerged)
        {
            grd.Clear();
            int R = 0;
            int LastKontoID = -1;
            int EmpfID = 0;
            string MergedText = "";
            string SkontoDatum = "";
            clsRechnungGridDO RechnungDO = new clsRechnungGridDO();
            bool IsRechnung = false;
            RechnungIDs = new List<int>();

            try
            {
                // SQL
                if (FillKontoID != 0)
                {
                    // For a single account, the result only needs ordering by discount date and
                    // due date, because every row belongs to that one header.
                    SQL = "SELECT * FROM Rechnungen R INNER JOIN Zahlungen Z ON R.ZahlID = Z.ID";                // Kopierte Rechnungen nicht anzeigen
                    // A status of 0 selects only invoices with Status 0. Any other value selects
                    // Status 1.
                    SQL += (status == 0 ? " WHERE R.Status = 0" : " WHERE R.Status = 1");                         // nur Aufträge oder !nur Aufträge !!
                    SQL += " AND R.KontoID = " + FillKontoID;
                    SQL += " order by R.sKontoDatum, R.Faellig";
                }
                else
                {
                    // For all accounts, the Konten join allows sorting by account name, and
                    // KontoID as the next sort key keeps each account's invoices together even
                    // when two accounts share a name. The header logic below needs this grouping,
                    // because it starts a new header on every change of KontoID.
                    SQL = "SELECT * FROM Rechnungen R INNER JOIN Zahlungen Z ON R.ZahlID = Z.ID ";                // Kopierte Rechnungen nicht anzeigen
                    SQL += "INNER JOIN Konten K ON R.KontoID = K.ID ";
                    SQL += (status == 0 ? " WHERE R.Status = 0" : " WHERE R.Status = 1"); // nur Aufträge oder !nur Aufträge !!
                    SQL += " order by K.KontoName, R.KontoID , R.sKontoDatum, R.Faellig";
                }



                // The recipient table is loaded once and filtered per invoice row. This avoids a
                // query for each row.
                using (RecordSet rsE = new RecordSet("Select * from Empfänger", User.Db))
                {
                    using (RecordSet rsF = new RecordSet(SQL, User.Db))
                    {
                        rsF.MoveFirst();
                        MibelixHbciText AHT = new MibelixHbciText();

                        while (!rsF.EOF)
                        {
                            // Despite its name, EmpfID holds the invoice's account ID here. It is
                            // used for the rights check and for grouping.
                            EmpfID = rsF.GetLong("KontoID");
                            // An invoice is shown only if the user holds both rights for its
                            // account. Otherwise the row is skipped without creating a header.
                            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ViewPaymentOptions, EmpfID) &&
                                MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ShowTools, EmpfID))
                            {
                                if (rsF.GetLong("ID") > 0)
                                {
                                    IsRechnung = true;
                                    // A header row is created only when the account changes.
                                    // Together with the query ordering, this gives one header per
                                    // account block.
                                    if (LastKontoID != EmpfID)
                                    {
                                        LastKontoID = EmpfID;
                                        grd.Rows = R + 1;
                                        // Header text fallbacks: account ID 0 shows "keine
                                        // Zuordnung". An existing account shows its name, or its
                                        // number if the name is empty. A missing account, or one
                                        // with neither name nor number, shows "Rechnungskonto
                                        // nicht vorhanden".
                                        if (LastKontoID == 0)
                                            MergedText = "keine Zuordnung";
                                        else
                                        {
                                            if (User.Konten.ItemByID(LastKontoID) != null)
                                            {
                                                MergedText = User.Konten.ItemByID(LastKontoID).KontoName;
                                                if (MergedText == "")
                                                    MergedText = User.Konten.ItemByID(LastKontoID).KontoNummer;
                                                if (MergedText == "")
                                                    MergedText = "Rechnungskonto nicht vorhanden";
                                            }
                                            else
                                                MergedText = "Rechnungskonto nicht vorhanden";
                                        }
                                        grd.MergeRow(R, MergedText);
                                        grd.SetOutlineLevel(R, 0);
                                        grd.SetBold(R, true, false);
                                        grd.SetRowBackgroundColor(0, scb, false, false);
                                        // One sum slot and one header text are appended per header
                                        // row. ShowSums later pairs sMerged entries with header
                                        // rows by position, counting from the end.
                                        dSumme.Add(0.0);
                                        sMerged.Add(MergedText);
                                        R++;
                                    }

                                    grd.Rows = R + 1;
                                    grd.SetBool(R, COL_AKT, false);
                                    grd.SetText(R, COL_DAT, rsF.GetValue("Faellig"));
                                    // The cursor is rewound before filtering, so that each invoice
                                    // looks up its own recipient by EmpfID. Name, BIC and IBAN are
                                    // taken from that recipient record.
                                    rsE.MoveFirst();
                                    rsE.Filter("ID = " + rsF.GetValue("EmpfID"));
                                    grd.SetText(R, COL_EMP, rsE.GetValue("Name"));
                                    grd.SetText(R, COL_BLZ, rsE.GetValue("Bankleitzahl"));
                                    grd.SetText(R, COL_KTO, rsE.GetValue("KontoNummer"));
                                    grd.SetText(R, COL_VWZ, rsF.GetValue("Vwz"));
                                    grd.SetText(R, COL_BET, rsF.GetValue(COL_BET).Trim());
                                    grd.SetText(R, COL_WAH, rsF.GetValue(COL_WAH));
                                    grd.SetText(R, COL_ADT, rsF.GetValue("Auftragdatum"));
                                    // SKontodatum nur anzeigen, wenn auch ein Skonto existiert.
                                    SkontoDatum = rsF.GetValue("Skonto");
                                    // The discount percentage is always written. The discount date
                                    // is written only when the percentage parses to a nonzero
                                    // amount, so invoices without a discount have an empty
                                    // COL_SKD. ShowSums and DoMarkierung both depend on that empty
                                    // date.
                                    if (MibelixProcs.BetragWert(SkontoDatum) != 0)
                                    {
                                        grd.SetText(R, COL_SKO, rsF.GetValue("Skonto"));
                                        grd.SetText(R, COL_SKD, rsF.GetValue(COL_SKD));
                                    }
                                    else
                                        grd.SetText(R, COL_SKO, rsF.GetValue("Skonto"));

                                    grd.SetText(R, COL_NTZ, rsF.GetValue(COL_NTZ));
                                    grd.SetOutlineLevel(R, 1);
                                    // A fresh data object is created for each row, so rows do not
                                    // share one instance. The row data integer is set to the
                                    // invoice ID, which is how DoMarkierung tells invoice rows
                                    // apart from rows whose row data is negative.
                                    RechnungDO = new clsRechnungGridDO();
                                    RechnungDO.ID = rsF.GetLong("ID");
                                    RechnungDO.KontoID = LastKontoID;
                                    RechnungDO.ZahlID = rsF.GetLong("ZahlID");
                                    RechnungDO.ID = rsF.GetLong("ID");
                                    RechnungDO.Faellig = rsF.GetValue("Faellig");
                                    grd.SetRowDataAsObject(R, RechnungDO);
                                    grd.SetRowData(R, RechnungDO.ID);
                                    RechnungIDs.Add(RechnungDO.ID);
                                    R++;
                                }
                            }
                            rsF.MoveNext();
                        }
                    }
                    // Expansion and the item source are applied only after all rows exist.
                    grd.Expanded = true;
                    grd.SetItemSource(false);
                }

            }
            catch (Exception ex)
            {
                // On any error the rows built so far stay in the grid, and the return value shows
                // whether an invoice row was reached before the failure.
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Rechnungen: ZeigeGrid");
            }
            return IsRechnung;
        }

        /// <summary>
        /// Replaces the button's context menu with: "alle", "keine", a discount submenu and a
        /// due-date submenu. Every leaf item's Tag holds a REC_ZEIT key, and all leaf items share
        /// the given click handler. The menu opens through GetSimplePlacement at the button's
        /// top-left corner. The combo box itself gets the single entry "keine", which is selected.
        /// </summary>
        public static void SetContextMenu(MibelixComboBox btn, System.Windows.RoutedEventHandler MenuClickHandler)
        {
            MenuItem MenuItem;
            btn.ContextMenu = new ContextMenu();
            btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.CustomPopupPlacementCallback = new System.Windows.Controls.Primitives.CustomPopupPlacementCallback(SimplePlacementCallback.Invoke);

            MenuItem = new MenuItem();
            MenuItem.Header = "alle";
            MenuItem.Tag = REC_ZEIT_ALLE;
            MenuItem.Click += MenuClickHandler.Invoke;
            btn.ContextMenu.Items.Add(MenuItem);
            MenuItem = new MenuItem();
            MenuItem.Header = "keine";
            MenuItem.Tag = REC_ZEIT_KEINE;
            MenuItem.Click += MenuClickHandler.Invoke;
            btn.ContextMenu.Items.Add(MenuItem);
            btn.ContextMenu.Items.Add(sKonto(MenuClickHandler));
            btn.ContextMenu.Items.Add(Faellig(MenuClickHandler));

            // Combo Items
            btn.Items.Add("keine");
            btn.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds the "Skonto fällig" submenu. arrSkonto and arrInt are parallel arrays, so label i
        /// is paired with key i: "keine" with REC_ZEIT_SKONTO_NULL, "überfällig" with
        /// REC_ZEIT_SKONTO, and so on up to "in 7 Tagen" with REC_ZEIT_SKONTO7. Both arrays have 10
        /// entries.
        /// </summary>
        private static MenuItem sKonto(System.Windows.RoutedEventHandler MenuClickHandler)
        {
            MenuItem MenuItem;
            MenuItem = new MenuItem();
            MenuItem.Header = "Skonto fällig";

            string[] arrSkonto = { "keine", "überfällig", "heute", "in 1 Tag", "in 2 Tagen", "in 3 Tagen", "in 4 Tagen", "in 5 Tagen", "in 6 Tagen", "in 7 Tagen" };
            int[] arrInt = { REC_ZEIT_SKONTO_NULL, REC_ZEIT_SKONTO, REC_ZEIT_SKONTOH, REC_ZEIT_SKONTO1,
                            REC_ZEIT_SKONTO2, REC_ZEIT_SKONTO3, REC_ZEIT_SKONTO4, REC_ZEIT_SKONTO5, REC_ZEIT_SKONTO6, REC_ZEIT_SKONTO7};
            int i = 0;
            try
            {
                foreach (string s in arrSkonto)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = s;
                    mi.Tag = arrInt[i++];
                    mi.Click += MenuClickHandler.Invoke;
                    MenuItem.Items.Add(mi);
                }
            }
            catch { }
            return MenuItem;
        }
        /// <summary>
        /// Builds the "Fälligkeit" submenu the same way, using 9 label/key pairs from "überfällig"
        /// (REC_ZEIT_FAELLIG) up to "in 7 Tagen" (REC_ZEIT_FAELLIG7). Unlike the discount menu, it
        /// has no "keine" entry.
        /// </summary>
        private static MenuItem Faellig(System.Windows.RoutedEventHandler MenuClickHandler)
        {
            MenuItem MenuItem;
            MenuItem = new MenuItem();
            MenuItem.Header = "Fälligkeit";

            string[] arrSkonto = { "überfällig", "heute", "in 1 Tag", "in 2 Tagen", "in 3 Tagen", "in 4 Tagen", "in 5 Tagen", "in 6 Tagen", "in 7 Tagen" };
            int[] arrInt = { REC_ZEIT_FAELLIG, REC_ZEIT_FAELLIGH, REC_ZEIT_FAELLIG1, REC_ZEIT_FAELLIG2, REC_ZEIT_FAELLIG3, REC_ZEIT_FAELLIG4
                            ,REC_ZEIT_FAELLIG5,REC_ZEIT_FAELLIG6,REC_ZEIT_FAELLIG7};
            int i = 0;
            try
            {
                foreach (string s in arrSkonto)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = s;
                    mi.Tag = arrInt[i++];
                    mi.Click += MenuClickHandler.Invoke;
                    MenuItem.Items.Add(mi);
                }
            }
            catch { }
            return MenuItem;
        }

        /// <summary>
        /// Wraps GetSimplePlacement as the callback delegate that SetContextMenu assigns to the
        /// menu.
        /// </summary>
        private static System.Windows.Controls.Primitives.CustomPopupPlacementCallback SimplePlacementCallback
        {
            get { return GetSimplePlacement; }
        }

        /// <summary>
        /// Returns a single placement at offset (0,0) from the target's top-left corner, with
        /// PrimaryAxis None, so WPF has no alternative to fall back to.
        /// </summary>
        private static System.Windows.Controls.Primitives.CustomPopupPlacement[] GetSimplePlacement(Size popupSize, Size targetSize, Point offset)
        {
            try
            {
                var ttpi = new System.Windows.Controls.Primitives.CustomPopupPlacement[1];
                ttpi[0] = new System.Windows.Controls.Primitives.CustomPopupPlacement();
                ttpi[0].Point = new System.Windows.Point(0, 0);
                ttpi[0].PrimaryAxis = System.Windows.Controls.Primitives.PopupPrimaryAxis.None;
                return ttpi;
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Rechnungen - Init");
                return null;
            }
        }


        /// <summary>
        /// Applies a menu selection to the grid's checkboxes. "alle" and "keine" check or uncheck
        /// every row. Any other key first unchecks everything, then builds a date window and
        /// selects the rows whose discount date or due date falls inside it.
        /// </summary>
        public static void DoMarkierung(int Key, MibelixHierarchieGrid grdDaten)
        {
            DateTime datStart = DateTime.Today;
            DateTime datEnd = DateTime.Now;
            DateTime datAct = DateTime.Now;
            int iPlus = 0;
            string Spalte = "";
            List<int> RowList = new List<int>();

            // Alle
            if (Key == REC_ZEIT_ALLE)
            {
                grdDaten.ToggleCheckbox(true);
            }
            // Keine
            else if (Key == REC_ZEIT_KEINE)
            {
                grdDaten.ToggleCheckbox(false);
            }
            else
            {
                grdDaten.ToggleCheckbox(false);
                #region Maskierung
                if (Key < REC_ZEIT_FAELLIG)
                {
                    // Skonto
                    if (Key == REC_ZEIT_SKONTO)
                    {
                        // The overdue window starts 1000 days back and ends one day before now, so
                        // it covers dates up to yesterday. Anything older than 1000 days is not
                        // selected.
                        datStart = datStart.AddDays(-1000);
                        iPlus = -1;
                    }
                    else
                        iPlus = System.Math.Abs(REC_ZEIT_SKONTOH - Key);
                    Spalte = COL_SKD;
                }
                else
                {
                    // Fällig
                    if (Key == REC_ZEIT_FAELLIG)
                    {
                        datStart = datStart.AddDays(-1000);
                        iPlus = -1;
                    }
                    else
                        iPlus = System.Math.Abs(REC_ZEIT_FAELLIGH - Key);
                    Spalte = COL_DAT;
                }
                datEnd = DateTime.Now.AddDays(iPlus);

                #endregion
                // Rows with an empty date in the chosen column are never selected. For discount
                // keys, this excludes invoices without a discount, because ZeigeDaten leaves their
                // COL_SKD empty.
                for (int i = 0; i < grdDaten.Rows; i++)
                {
                    if (grdDaten.GetRowData(i) < 0) continue;
                    if (grdDaten.GetText(i, Spalte) != "")
                    {
                        datAct = MibelixProcs.ConvHbci2Date(grdDaten.GetText(i, Spalte));
                        // kein Skonto anzeigen
                        if (Key == REC_ZEIT_SKONTO_NULL)
                        {
                            // For the "keine" discount key, a row qualifies when its percentage
                            // column is empty or exactly "0". A value formatted as "0,00" does not
                            // match.
                            if (grdDaten.GetText(i, COL_SKO) == "" ||
                                grdDaten.GetText(i, COL_SKO) == "0")
                                RowList.Add(i);
                        }
                        else
                        {
                            // datStart starts at midnight and datEnd carries the current time of
                            // day, so a date parsed without time that equals the start day still
                            // falls within the range.
                            if (datAct >= datStart && datAct <= datEnd)
                                RowList.Add(i);
                        }
                    }
                }
                // Nothing is selected when no rows match, so every checkbox stays cleared from the
                // earlier toggle.
                if (RowList.Count > 0)
                    grdDaten.SelectRows(RowList);
            }
        }

        /// <summary>
        /// Writes a total for each account into its header row and returns the number of checked
        /// rows. The grid is walked from the last row upwards, so every invoice is added before its
        /// own header row is reached. sMerged is consumed from the end, which requires exactly one
        /// entry per header row, in grid order. _Summe receives the total of all account sums.
        /// </summary>
        public static int ShowSums(MibelixHierarchieGrid grdDaten, ref List<string> sMerged, ref double _Summe)
        {
            double dSumme2 = 0.0;
            double dSumme3 = 0.0;
            double dSumme4 = 0.0;
            int i = sMerged.Count - 1;
            string wae = "";
            string text = "";
            List<int> Items = grdDaten.CheckedRowNumbers;

            int heute = 0;
            int.TryParse(MibelixProcs.TodayHbci(), out heute);
            int intskontodat = 0;
            double dblAlterBetrag = 0;
            double dblNeuerBetrag = 0;
            double dblWert = 0;
            double dblSkonto = 0;
            _Summe = 0.0;
            // run from bottom to top
            for (int x = grdDaten.Rows - 1; x > -1; x--)
            {
                // rows with level 0 are merged rows
                if (grdDaten.GetOutlineLevel(x, true) < 1)
                {

                    // An account with no checked invoices, or whose checked amounts add up to 0,
                    // keeps its plain name. Otherwise the header reads like "Name (98,00 EUR abzg.
                    // Skonto 2,00 EUR)", and the discount part is left out when no discount was
                    // applied.
                    if (dSumme2 == 0)
                        text = sMerged[i];
                    else
                    {
                        text = dSumme2 == 0 ? sMerged[i] : sMerged[i] + " (" + MibelixProcs.FormatBetragOut(dSumme2) + " " + wae;
                        if (dSumme4 != 0)
                            text = text + " abzg. Skonto " + MibelixProcs.FormatBetragOut(dSumme4) + " " + wae;
                        text += ")";
                    }

                    grdDaten.UpdateMergeText(x, text);
                    i--;
                    _Summe = _Summe + dSumme2;
                    // The per-account sums are reset at each header, so the next block up starts
                    // from zero. wae is not reset and keeps the currency of the last checked row
                    // visited.
                    dSumme2 = 0;
                    dSumme4 = 0;
                }
                // ok, we got a rechnung, let's count
                else
                {
                    if (Items.IndexOf(x) > -1)
                    {
                        // The discount date is compared to today as integers. An empty or
                        // unparsable date leaves intskontodat at 0, which is below today, so the
                        // full amount is counted.
                        int.TryParse(grdDaten.GetText(x, COL_SKD), out intskontodat);
                        if (intskontodat < heute)
                        {
                            // Skonto ist überfällig, rechne voll
                            dSumme2 += MibelixProcs.BetragWert(grdDaten.GetText(x, COL_BET));
                        }
                        else
                        {
                            // sonst rechne Skontoabzug
                            dblAlterBetrag = MibelixProcs.BetragWert(grdDaten.GetText(x, COL_BET));
                            dblSkonto = MibelixProcs.BetragWert(grdDaten.GetText(x, COL_SKO));
                            // dblNeuerBetrag works out to the discount amount (A * s / 100), and
                            // dblWert is the amount still payable. For example, Betrag 100 with
                            // Skonto 2 gives NeuerBetrag = 100 - 100*98/100 = 2 and Wert = 98.
                            // Then 98 is added to dSumme2, and 100 - 98 = 2 is added to dSumme4.
                            dblNeuerBetrag = dblAlterBetrag - dblAlterBetrag * (100 - dblSkonto) / 100;
                            dblWert = dblAlterBetrag - dblNeuerBetrag;
                            dSumme2 += dblWert;
                            dSumme3 += dblNeuerBetrag;
                            dSumme4 += dblAlterBetrag - dblWert;
                        }

                        wae = grdDaten.GetText(x, COL_WAH);
                    }
                }
            }
            return Items.Count;
        }

        /// <summary>
        /// Recomputes the balance of every account with KontoTyp 32 from the open invoices (Status
        /// 0). A direct debit (Typ 1) subtracts its amount, a transfer (Typ 2) adds it, and other
        /// types are ignored. For example, an account with a debit of 50 and a transfer of 20 gets
        /// -30. All type-32 balances are first set to "0,00" with today's date, then the computed
        /// sums are written. Afterwards the account cache and the Verrechnung page are refreshed.
        /// The ID argument only acts as a guard: values below 1 return at once.
        /// </summary>
        public static void VerechnungKontoSaldoAktualisieren(int ID)
        {
            if (ID < 1) return;
            try
            {
                List<int> AcctIDs = new List<int>();
                List<double> Blub = new List<double>();
                double bla = 0;
                int acct = -1;
                using (RecordSet rsF = new RecordSet("SELECT * FROM Rechnungen R INNER JOIN Zahlungen Z ON R.ZahlID = Z.ID WHERE R.Status = 0 order by R.KontoID", User.Db))
                {
                    rsF.MoveFirst();
                    while (!rsF.EOF)
                    {
                        // Ordering by KontoID makes each account's rows contiguous. On every
                        // account change, the finished sum of the previous account is pushed,
                        // which keeps Blub[i] aligned with AcctIDs[i].
                        if (acct != rsF.GetLong("KontoID"))
                        {
                            if (acct > -1)
                            {
                                Blub.Add(bla);
                                bla = 0;
                            }
                            acct = rsF.GetLong("KontoID");
                            AcctIDs.Add(acct);
                        }
                        switch (rsF.GetLong("Typ"))
                        {
                            // Lastschrift
                            case 1:
                                bla = bla - MibelixProcs.BetragWert(rsF.GetValue(COL_BET));
                                break;
                            // Überweisung
                            case 2:
                                bla = bla + MibelixProcs.BetragWert(rsF.GetValue(COL_BET));
                                break;
                        }
                        rsF.MoveNext();
                    }
                }
                // The last account's sum is pushed after the loop. When no rows were read, both
                // lists are empty and nothing is added.
                if (AcctIDs.Count != Blub.Count)
                    Blub.Add(bla);
                using (RecordSet rsW = new RecordSet("select * from Konten where KontoTyp = 32", User.Db))
                {
                    rsW.MoveFirst();
                    while (!rsW.EOF)
                    {
                        rsW.SetValue("Saldo", "0,00");
                        rsW.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
                        rsW.MoveNext();
                    }
                    rsW.Update();

                    // Only accounts in the type-32 query are matched, so sums for invoice accounts
                    // of other types are computed but not written.
                    for (int i = 0; i < AcctIDs.Count; i++)
                    {
                        rsW.MoveFirst();
                        while (!rsW.EOF)
                        {
                            if (rsW.GetLong("ID") == AcctIDs[i])
                            {
                                rsW.SetValue("Saldo", MibelixProcs.Betrag2String(Blub[i]));
                                break;
                            }
                            rsW.MoveNext();
                        }
                    }
                    rsW.Update();
                    User.FillKonten();
                    clsPages.Refresh(MibelixOption.mibelixPages.Verrechnung);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "VerechnungKontoSaldoAktualisieren");
            }

        }

        /// <summary>
        /// Returns the IDs of all accounts with KontoTyp 32, or an empty list when there are none.
        /// </summary>
        public static List<int> AnzahlVerechnungsKonten()
        {
            List<int> List1 = new List<int>();
            using (RecordSet rsW = new RecordSet("select ID from Konten where KontoTyp = 32", User.Db))
            {
                rsW.MoveFirst();
                while (!rsW.EOF)
                {
                    List1.Add(rsW.GetLong("ID"));
                    rsW.MoveNext();
                }

            }
            return List1;
        }

        /// <summary>
        /// Advances a recurring invoice (Turnus not 0) to its next term. The method writes the new
        /// due date to the invoice and the payment's NextTermin, and shifts the discount date by
        /// the same distance. It returns true after writing. Non-recurring invoices, missing IDs, a
        /// term past Letztmals, or no computable term all return false.
        /// </summary>
        public static bool UpdateRechnung(int ID)
        {
            int iPlus = int.MinValue;
            bool bRet = false;

            try
            {
                string SQL = "select * from Rechnungen, Zahlungen where Rechnungen.ZahlID = Zahlungen.ID and " +
                             "  Rechnungen.ID = " + ID;
                RecordSet rs1 = new RecordSet(SQL, User.Db);
                rs1.MoveFirst();
                if (!rs1.EOF)
                {
                    int iTurnus = rs1.GetLong("Turnus");
                    if (iTurnus != 0)
                    {
                        System.DateTime datNextTermin = MibelixProcs.ConvHbci2Date(rs1.GetValue("NextTermin"));
                        System.DateTime datErstmals = MibelixProcs.ConvHbci2Date(rs1.GetValue("Erstmals"));
                        // An empty Letztmals means no end date, so MaxValue stands for an
                        // unbounded series.
                        System.DateTime datLetztmals = System.DateTime.MaxValue;
                        if (!string.IsNullOrEmpty(rs1.GetValue("Letztmals")))
                            datLetztmals = MibelixProcs.ConvHbci2Date(rs1.GetValue("Letztmals"));
                        System.DateTime datTarget = clsSammel.GetNextTermin(datErstmals, iTurnus, datNextTermin);
                        // clsSammel.bDateOK is a shared flag that is read right after the
                        // GetNextTermin call.
                        if (clsSammel.bDateOK)
                        {
                            // Endtermin überschritten
                            if (datTarget > datLetztmals && rs1.GetValue("Letztmals") != "")
                            {
                                rs1.Close();
                                return false;
                            }


                            // If the computed term is not after the current NextTermin, the search
                            // is repeated from the day after it, so the due date always moves
                            // forward.
                            if (datTarget <= datNextTermin)
                                datTarget = clsSammel.GetNextTermin2(datErstmals, datNextTermin.AddDays(1), datLetztmals, iTurnus);
                            if (datTarget != System.DateTime.MinValue)
                            {
                                System.DateTime datSkontoDatum = MibelixProcs.ConvHbci2Date(rs1.GetValue("SkontoDatum"));
                                int iZahlID = rs1.GetLong("ZahlID");
                                // The discount date keeps its distance to the due date. For
                                // example, an old due date with a discount date 10 days later
                                // gives iPlus = 10, and the new discount date becomes datTarget
                                // plus 10 days. If there is no discount date, iPlus keeps its
                                // int.MinValue sentinel and SkontoDatum is not written.
                                if (rs1.GetValue("SkontoDatum") != "")
                                {
                                    // Differenz zwischen alter Fälligkeit und altem Skontodatum
                                    iPlus = clsBudget.DateDiff("d", MibelixProcs.ConvHbci2Date(rs1.GetValue("Faellig")), datSkontoDatum);
                                    // neues Datum für Skontotermin berechnen
                                    datSkontoDatum = datTarget.AddDays(iPlus);
                                }
                                rs1.Close();
                                // The same record set is reopened on the single tables so that
                                // Rechnungen and Zahlungen can each be updated separately. The
                                // payment ID was read before closing the join.
                                rs1.Open("select * from Rechnungen where ID = " + ID, User.Db);
                                rs1.MoveFirst();
                                if (!rs1.EOF)
                                {
                                    if (iPlus != int.MinValue)
                                        rs1.SetValue("SkontoDatum", MibelixProcs.ConvDate2Hbci(datSkontoDatum));
                                    rs1.SetValue("Faellig", MibelixProcs.ConvDate2Hbci(datTarget));
                                    rs1.Update();
                                }
                                rs1.Close();
                                rs1.Open("select * from Zahlungen where ID = " + iZahlID, User.Db);
                                rs1.MoveFirst();
                                if (!rs1.EOF)
                                {
                                    rs1.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(datTarget));
                                    rs1.Update();
                                }
                                // Ende
                                bRet = true;
                            }
                        }
                    }
                }
                else
                    bRet = false;
                rs1.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Update Rechnung");
                return true;
            }
            return bRet;
        }

        /// <summary>
        /// Counts open invoices that are due today or overdue, by discount date and by due date,
        /// for accounts where the user holds both rights. If any were counted, it shows a dialog
        /// with the counts and returns the dialog's result. Otherwise it returns false.
        /// </summary>
        public static bool CheckFaelligeRechnungen()
        {
            bool ret = false;
            int iKtosID = 0;
            try
            {
                int iBareFooted = 1;
                clsFaelligeRechung FR = new clsFaelligeRechung();
                // Dates are compared as integers. With today as T, FaelligDate is T+1 and
                // UeberFaelligDate is T-1, so "fällig" means a value strictly between them
                // (exactly T), "überfällig" means at most T-1, and "not yet due" means at least
                // T+1.
                int FaelligDate = MibelixProcs.StringToInt(MibelixProcs.TodayHbci()) + iBareFooted;
                int UeberFaelligDate = MibelixProcs.StringToInt(MibelixProcs.TodayHbci()) - 1;

                int iSKontoInbOut = 0;
                int iZahlInOut = 0;
                Log.Add("CheckFaelligeRechnungen: Datum fällig = " + FaelligDate + ": Datum überfällig = " + UeberFaelligDate);
                string SQL = "SELECT * FROM Rechnungen ";                // Kopierte Rechnungen nicht anzeigen
                SQL += "WHERE Status = 0 ";                         // nur Aufträge oder !nur Aufträge !!
                using (RecordSet rs = new RecordSet(SQL, User.Db))
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        iKtosID = rs.GetLong("KontoID");
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ViewPaymentOptions, iKtosID) &&
                        MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ShowTools, iKtosID))
                        {
                            iSKontoInbOut = MibelixProcs.StringToInt(rs.GetValue("SkontoDatum"));
                            iZahlInOut = MibelixProcs.StringToInt(rs.GetValue("Faellig"));


                            // An invoice whose account is missing is logged with an empty
                            // account name.
                            Log.Add("CheckFaelligeRechnungen: sKontodatum = " + iSKontoInbOut + ": Fälligkeit = " + iZahlInOut + ": Konto = " + (User.Konten.ItemByID(iKtosID) != null ? User.Konten.ItemByID(iKtosID).KontoName : ""));

                            // Skonto vorhanden ?
                            if (MibelixProcs.BetragWert(rs.GetValue("Skonto")) != 0)
                            {
                                // The discount cases are tested in order and the first match wins.
                                // For example, with T = 100, discount date 100 and due date 105,
                                // case 1 counts a due discount. With discount date 99 and due date
                                // 100, cases 1 to 3 fail and case 4 counts the invoice as due.
                                if (iSKontoInbOut < FaelligDate && iSKontoInbOut > UeberFaelligDate && iZahlInOut >= FaelligDate)
                                {
                                    FR.SKonto_F++;
                                    ret = true;
                                    Log.Add("CheckFaelligeRechnungen: 1: Skonto fällig, Rechnung nicht fällig ");
                                }
                                else if (iSKontoInbOut < FaelligDate && iSKontoInbOut > UeberFaelligDate && iZahlInOut < FaelligDate && iZahlInOut > UeberFaelligDate)
                                {
                                    FR.SKonto_F++;
                                    ret = true;
                                    Log.Add("CheckFaelligeRechnungen: 2: Skonto fällig, Rechnung fällig ");
                                }
                                else if (iSKontoInbOut <= UeberFaelligDate && iZahlInOut >= FaelligDate)
                                {
                                    FR.SKonto_UF++;
                                    ret = true;
                                    Log.Add("CheckFaelligeRechnungen: 3: Skonto überfällig, Rechnung nicht fällig");
                                }
                                else if (iZahlInOut < FaelligDate && iZahlInOut > UeberFaelligDate)
                                {
                                    FR.Rechnung_F++;
                                    ret = true;
                                    Log.Add("CheckFaelligeRechnungen: 4: Skonto überfällig, Rechnung fällig ");
                                }
                                else if (iZahlInOut <= UeberFaelligDate)
                                {
                                    FR.Rechnung_UF++;
                                    ret = true;
                                    Log.Add("CheckFaelligeRechnungen: 5: Skonto überfällig, Rechnung überfällig ");
                                }
                                else
                                    Log.Add("CheckFaelligeRechnungen: mit Skonto : keine Fälligkeit ");
                            }
                            else
                            {
                                // Without a discount, only the due date decides: it counts as due
                                // today, as overdue, or not at all.
                                if (iZahlInOut < FaelligDate && iZahlInOut > UeberFaelligDate)
                                {
                                    FR.Rechnung_F++;
                                    ret = true;
                                    Log.Add("CheckFaelligeRechnungen: 6: Rechnung fällig, kein Skonto");
                                }
                                else if (iZahlInOut <= UeberFaelligDate)
                                {
                                    FR.Rechnung_UF++;
                                    ret = true;
                                    Log.Add("CheckFaelligeRechnungen: 7: Rechnung überfällig, kein Skonto ");
                                }
                                else
                                    Log.Add("CheckFaelligeRechnungen: ohne Skonto : keine Fälligkeit ");
                            }
                        }
                        rs.MoveNext();
                    }
                }
                if (ret)
                {
                    Log.Add("CheckFaelligeRechnungen: Zeige Meldungen");
                    frmRechnungFaellig ff = new frmRechnungFaellig(FR);
                    ff.ShowDialog();
                    ret = (bool)ff.DialogResult;
                }
            }
            catch (Exception ex)
            {
                Log.Add("CheckFaelligeRechnungen: \r\n" + ex.ToString());
                MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "CheckFälligeRechnungen");
            }
            return ret;
        }

    }
    /// <summary>
    /// Combo box item for a payment group. ToString returns Gruppe so that the list shows the group
    /// name, while ID and Nr stay available on the selected item.
    /// </summary>
    public class cboMultiPayGruppe
    {
        public string Gruppe { get; set; }
        public int ID { get; set; }
        public int Nr { get; set; }
        public override string ToString()
        {
            return Gruppe;
        }
    }
    public class clsRowData
    {
        public int ID { get; set; }
        public int Row { get; set; }
        public string Data { get;  set; }
    }

    /// <summary>
    /// Holds the key fields of a payment so that two payments can be checked for duplicates. The
    /// amount is converted to a number with BetragWert when the object is constructed.
    /// </summary>
    public class SammelVergleich
    {
        public SammelVergleich()
        { }
        public SammelVergleich(int iID, string sIBAN, string sBIC, string sBetrag, string sVWZ, string sName, string sMandat="")
        {
            ID = iID;
            IBAN = sIBAN;
            BIC = sBIC;
            Betrag = MibelixProcs.BetragWert(sBetrag);
            VWZ = sVWZ;
            Mandat = sMandat;
            Name = sName;
        }

        /// <summary>
        /// Two payments match when IBAN, BIC, parsed amount and purpose text are all equal. ID,
        /// Name and Mandat are ignored, so the same transfer to one payee matches even with
        /// different IDs. The amounts are compared as doubles with ==, so they must be exactly
        /// equal.
        /// </summary>
        public bool Compare(SammelVergleich sv)
        {
            if (sv.IBAN == IBAN &&
                sv.BIC == BIC &&
                sv.Betrag == Betrag &&
                sv.VWZ == VWZ) return true; else return false;
        }
        public int ID { get; set; }
        public string IBAN { get; set; }
        public string BIC { get; set; }
        public double Betrag { get; set; }
        public string VWZ { get; set; }
        public string Mandat { get; set; }
        public string Name { get; set; }
    }



}
