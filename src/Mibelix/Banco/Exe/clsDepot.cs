/*
 * Formats, prints and maintains the securities holdings (Depot table) of an account, and
 * translates the short codes stored with holdings and orders into display text and back.
 * DruckDetails drives printing: it resets the shared static total mBetrag, then
 * TableAddCellDetails adds one table row per grid row and sums the Saldo of non-detail rows, and
 * DruckAnschlussDetails appends that total as the last row, so these three must run in this order
 * within one print. RechneDifferenz and BetragWertDepot turn stored text amounts into numbers for
 * value and gain calculations. The order, balance and rename methods read and write Depot,
 * DepotOrder, Aufträge and Konten rows through RecordSet. The remaining methods filter key presses
 * for code and amount text boxes.
 */
using System;
using Mibelix.Banco.Option;
using System.Collections.Generic;
using System.Data;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Input;
using Mibelix.Banco.Print;
using System.Windows.Controls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Print.Drawing;
using Mibelix.Banco.Print.Objects;
using Mibelix.Banco.Print.Classes;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Backup;
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Sammellauf;
using System.Windows.Threading;
using System.Linq;
using Mibelix.Banco.Comm;
using System.CodeDom;
using Mibelix.Banco.Charts;
using System.Xaml;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Holds only static members, so the running print total in mBetrag is one value shared by
    /// every caller.
    /// </summary>
    public static class clsDepot
    {
        #region Depot    

        /// <summary>
        /// These names serve both as grid column names read with GetText and as Depot field names
        /// read with GetValue (Anzahl, Kurspreis, Saldo), so renaming one breaks both lookups.
        /// </summary>
        public const string DEP_COL_ANZ = "Anzahl";
        public const string DEP_COL_STK = "STK";
        public const string DEP_COL_NAM = "Name";
        public const string DEP_COL_WKN = "WKN";
        public const string DEP_COL_DAT = "Kursdatum";
        public const string DEP_COL_PRS = "Kurspreis";
        public const string DEP_COL_WAH = "Währung";
        public const string DEP_COL_SDO = "Saldo";
        public const string DEP_COL_ISN = "ISIN";
        public const string DEP_COL_DFB = "Differenz absolut";
        public const string DEP_COL_DFP = "Differenz in %";
        public const string DEP_COL_GEW = "Gewählt";

        /// <summary>
        /// Display texts for order validity codes. GetGueltigkeitAsString and GetGueltigkeitAsCode
        /// use these same constants as results and as case labels, so editing a text keeps both
        /// directions in step. G_STR_FIKI is also used by the special-condition mapping.
        /// </summary>
        public  const string G_STR_GDAY = "Tagesultimo";
        public  const string G_STR_GTMO = "Monatsultimo";
        public  const string G_STR_GTCA = "gültig bis Ausführung bzw. Stornierung";
        public  const string G_STR_GTHD = "gültig bis Ende";
        public  const string G_STR_OPEN = "Handel zum Eröffnungskurs";
        public  const string G_STR_CLOS = "Handel zum Schlusskurs";
        public  const string G_STR_FIKI = "sofortige Ausführung als Ganzes";
        public  const string G_STR_IOCA = "sofortige Ausführung auch in Teilen";

        public const string   KEINE_KURS = "keine Kurse vorhanden";

        public const string   WENIG_DATEN = "-99999999";

        /// <summary>
        /// Values turned into text by GetStatusAsText; anything outside 0 to 11 yields an empty
        /// string there.
        /// </summary>
        public const int   DEPOT_STATUS_NICHT_VER = 0; //Nicht verfügbar
        public const int   DEPOT_STATUS_VORGEMERKT = 1; // Auftrag zur Ausführung vorgemerkt
        public const int   DEPOT_STATUS_ANGENOMMEN = 2; // Auftrag zur Ausführung angenommen
        public const int   DEPOT_STATUS_ABGELEHNT = 3; // Auftrag abgelehnt
        public const int   DEPOT_STATUS_AENDERN_VORGEMERKT = 4; // Änderung vorgemerkt
        public const int   DEPOT_STATUS_STREICHUNG_VORGEMERKT = 5; //Streichung vorgemerkt
        public const int   DEPOT_STATUS_AUSGEFUEHRT = 6; // Order ausgeführt
        public const int  DEPOT_STATUS_TEILAUSGEFUEHRT = 7; // Order teilausgeführt
        public const int  DEPOT_STATUS_ABGERECHNET = 8; // Order ist abgerechnet
        public const int  DEPOT_STATUS_K_GESTRICHEN = 9; // Order gemäß Kundenwunsch gestrichen
        public const int  DEPOT_STATUS_U_GESTRICHEN = 10; // Order gemäß Usancen gestrichen
        public const int  DEPOT_STATUS_ABGELAUFEN = 11; // Order abgelaufen


        //CHART
        private static double    mBetrag = 0;

        /// <summary>
        /// Display names of chart styles; the array has 18 entries, the same count as iChartTypes
        /// below.
        /// </summary>
        public static string[] sChartTypes = { "Säule", "Säule-Zylinder", "3D-Säule", 
                                                     "Säule-3D-Zylinder", "Balken", "Balken-Zylinder", 
                                                     "3D-Balken", "Balken-3D-Zylinder", "Linie", "Linie-Welle",
                                                     "Treppe","3D-Linie", "Linie-3D-Welle", "3D-Treppe", 
                                                     "Fläche", "Fläche-Welle", "3D-Fläche", "Fläche-3D-Welle"};

        public static int[] iChartTypes = {  0,4,2,6,8,12,10,14,16,17,18,19,20,21,22,24,25,27};

        //UPDATE
        public static bool UpdateDepotbestand = false;

       /// <summary>
       /// Builds a print preview of the active account's holdings from what the grid shows. The
       /// Depot rows are used only for fields the grid lacks: exchange, qualifier, security type,
       /// purchase price and price currency. opt.Querformat chooses landscape and the column
       /// widths, and opt.Bereich chooses between selected rows and all rows.
       /// </summary>
       public static void DruckDetails(DruckOptionen opt, MibelixDataGrid grd)
        {
            Mibelix.Banco.Print.Print prt;
            PrintDirector dir;

            // PrintInit supplies the printer and the director that the block, header, footer and
            // preview below all use.
            clsDruck.PrintInit(out prt, out dir);
            Block blk = dir.NewBlock("Tabelle", "1");
            Table tb = new Table();
            dir.Landscape = opt.Querformat;
            // The total is a static field accumulated by TableAddCellDetails; resetting it here
            // keeps a previous print's sum out of this one.
            mBetrag = 0;

            clsDruck.PrintHeaderKonto(dir, "Ausgabe Wertpapiere", User.AktivKontoId);

            //// Druck Fusszeile
            clsDruck.PrintFooter(dir, "MIBELIX-BanCo 8", "");

            // Replaces the empty Table created above with the one the director creates, which is
            // the instance later added to the block.
            tb = dir.CreateTable(1);
            tb.AutoRowHeight = true;

            // Kept open for the whole loop because TableAddCellDetails searches it again for every
            // grid row.
            using (RecordSet rs = new RecordSet("Select * from Depot where KontoID = " + User.AktivKontoId, User.Db))
            {
                // The Saldo heading uses KursWaehrung from the row the recordset is positioned on
                // when opened, so one currency labels the whole column even if holdings differ.
                InitColumns(grd, ref tb, opt.Querformat, rs.GetValue("KursWaehrung"));

                blk.AddHeader(1, "Depotaufstellung", "");

                // In Markiert mode only the rows in SelectedRowNumbers are printed, in the order
                // that list returns them; otherwise every grid row from 0 to Rows - 1 is printed.
                if (opt.Bereich == DruckBereich.Markiert)
                {
                    IList<int> arrows = grd.SelectedRowNumbers;
                    foreach (int arow in arrows)
                    {
                        TableAddCellDetails(grd, ref tb, arow, rs);
                    }
                }
                else
                {
                    for (int i = 0; i < grd.Rows; i++)
                    {
                        TableAddCellDetails(grd, ref tb, i, rs);
                    }
                }
            }
            // Must follow the row loop, since the total row reads mBetrag as summed by it.
            DruckAnschlussDetails(ref tb);
            blk.AddTable(tb);
            prt.ShowPreview(dir);
        }

        /// <summary>
        /// Adds the six print columns. The second argument of each Add is the header, and its line
        /// breaks match the lines TableAddCellDetails stacks in the same column: five in WKN, three
        /// in Kursdatum and three in Kaufpreis.
        /// </summary>
        private static void InitColumns(MibelixDataGrid grid, ref Table tb, bool Landscape, string Waehrung)
        {
            

            // Portrait pages get two thirds of the landscape widths; for example the Name column
            // is 1180 wide in landscape and (int)(1180 * 0.666…) = 786 in portrait.
            double f = Landscape ? 1.0 : 0.6666666666666666;

            tb.Columns.Add(DEP_COL_ANZ, DEP_COL_ANZ, (int)(180 * f), eHorizontalAlignment.Links);
            tb.Columns.Add(DEP_COL_NAM, DEP_COL_NAM, (int)(1180 * f), eHorizontalAlignment.Links);
            tb.Columns.Add(DEP_COL_WKN, "WKN\r\nISIN\r\nBörse\r\nQualifier\r\nArt", (int)(340 * f), eHorizontalAlignment.Links);
            tb.Columns.Add(DEP_COL_DAT, "Kursdatum\r\nKurspreis\r\nWährung", (int)(270 * f), eHorizontalAlignment.Links);
            tb.Columns.Add("Kaufpreis", "Kaufpreis\r\nDiff. Abs\r\nDiff. %", (int)(390 * f), eHorizontalAlignment.Links);
            // The header carries the currency passed in, so all Saldo values are labelled with
            // that one currency.
            tb.Columns.Add(DEP_COL_SDO, "Saldo in " + Waehrung, (int)(340 * f), eHorizontalAlignment.Rechts);
        }

        /// <summary>
        /// Adds exactly one table row for the given grid row, even when no Depot row matches. In
        /// that case the row stays empty and nothing is added to the total.
        /// </summary>
        public static void TableAddCellDetails(MibelixDataGrid grd, ref Table tb, int row, RecordSet rs)
        {
            TableRow trow = tb.Rows.Add();

            // The grid stores the Depot ID as row data; negative values mark detail rows, which
            // are printed but left out of the total.
            int ID = grd.GetRowData(row);
            bool bIsDetail = (ID < 0);
            string sWKN = "";
            string sDiffA = "";
            string sDiffP = "";
            // MoveFirst before Find makes each lookup search from the start, wherever the previous
            // row left the cursor.
            rs.MoveFirst();

            rs.Find("ID", ID.ToString());
            if (!rs.EOF)
            {

                // Quantity and unit share the first cell on two lines.
                trow[0].Text = grd.GetText(row, DEP_COL_ANZ) + "\r\n" + grd.GetText(row, DEP_COL_STK);
                trow[1].Text = grd.GetText(row, DEP_COL_NAM);

                // Builds five lines in the order of the column header: WKN, ISIN, exchange name,
                // qualifier text and security type text. Unknown qualifiers give an empty line;
                // unknown exchanges and types show their code.
                sWKN = grd.GetText(row, DEP_COL_WKN);
                sWKN += "\r\n" + grd.GetText(row, DEP_COL_ISN);
                sWKN += "\r\n" + clsDepot.GetBoerseBezeichnung(rs.GetValue("KursBoerse"));
                sWKN += "\r\n" + clsDepot.GetQualifierAsText(rs.GetValue("Qualifier"));
                sWKN += "\r\n" + clsDepot.GetWertpapierArtAsText(rs.GetValue("WPArt"));

                trow[2].Text = sWKN;

                // The grid date is in HBCI form and is converted for display; price and price
                // currency follow on lines two and three.
                trow[3].Text = MibelixProcs.ConvHbci2DateString(grd.GetText(row, DEP_COL_DAT)) + "\r\n" +
                               MibelixProcs.FormatBetragOut(grd.GetText(row, DEP_COL_PRS), 3) + "\r\n" +
                               rs.GetValue("KursWaehrung");

                sDiffA = grd.GetText(row, DEP_COL_DFB);
                sDiffP = grd.GetText(row, DEP_COL_DFP);

                // A zero absolute difference hides both difference lines.
                if (MibelixProcs.BetragWert(sDiffA) != 0)
                {
                    // Without a purchase price the first line stays empty, so the two difference
                    // values still line up with the header lines Diff. Abs and Diff. %.
                    if(String.IsNullOrEmpty(rs.GetValue("Kaufpreis")))
                        trow[4].Text = "\r\n" + MibelixProcs.FormatBetragOut(sDiffA, 3) + "\r\n" + MibelixProcs.FormatBetragOut(sDiffP, 3) + "%";
                    else
                    trow[4].Text = MibelixProcs.FormatBetragOut(rs.GetValue("Kaufpreis"), 3) + " " + rs.GetValue("KursWaehrung") + "\r\n" + MibelixProcs.FormatBetragOut(sDiffA, 3) + "\r\n" + MibelixProcs.FormatBetragOut(sDiffP, 3) + "%";

                }
                else
                {
                    // With no difference, only the purchase price with its currency is shown, or
                    // nothing when none is stored.
                    if (String.IsNullOrEmpty(rs.GetValue("Kaufpreis")))
                        trow[4].Text = "";
                    else
                        trow[4].Text = MibelixProcs.FormatBetragOut(rs.GetValue("Kaufpreis"), 3) + " " + rs.GetValue("KursWaehrung");
                }

                trow[5].Text = MibelixProcs.FormatBetragOut(grd.GetText(row, DEP_COL_SDO));
                // Example: rows with Saldo 1000 and 250 plus a detail row with ID -3 and Saldo 100
                // give a total of 1250.
                if (!bIsDetail)mBetrag += MibelixProcs.BetragWert(grd.GetText(row, DEP_COL_SDO));
            }
        }

        /// <summary>
        /// Appends the closing row: four empty cells, the bold label Gesamtsumme and the bold sum
        /// collected in mBetrag.
        /// </summary>
        private static void DruckAnschlussDetails(ref Table tb)
        {
            TableRow trow = tb.Rows.Add();


            trow[0].Text = "";
            trow[1].Text = "";
            trow[2].Text = "";
            trow[3].Text = "";
            trow[4].Font = eFont.Bold;
            trow[4].Text = "Gesamtsumme";
            trow[5].Text = MibelixProcs.FormatBetragOut(mBetrag, 3);
            trow[5].Font = eFont.Bold;
        }

        /// <summary>
        /// Computes a holding's purchase value into mSaldo and compares it with the stored current
        /// Saldo. DiffAbs is the absolute difference, DiffPcnt the absolute percentage and
        /// vorZeichen the direction. Returns false only when an exception occurs, after zeroing the
        /// outputs.
        /// </summary>
        public static bool RechneDifferenz(RecordSet rs, ref double DiffAbs, ref double DiffPcnt, ref double mSaldo, ref string vorZeichen, ref double mSaldoXchg)
        {
            try
            {
                double mDiffAbs = 0, mDiffPcnt = 0;

                double s2 = 0;
                double mStk;

                double mKpr = MibelixProcs.BetragWert(rs.GetValue("Kaufpreis"));
                string skpr = rs.GetValue("Kaufpreis");
                string waeh = rs.GetValue("KursWaehrung");
                // The calculation runs only when a purchase price exists or the holding is quoted
                // in percent. Otherwise both differences become 0, and mSaldo, vorZeichen and
                // mSaldoXchg keep the values the caller passed in.
                if (!String.IsNullOrEmpty(skpr) || waeh == "%")
                {

                    mDiffAbs = 0;
                    mDiffPcnt = 0;

                    // For percent quotes the quantity itself is the purchase value; otherwise it
                    // is quantity times purchase price, e.g. 10 × 50 = 500.
                    if (waeh == "%")
                        mSaldo = clsDepot.BetragWertDepot(rs.GetValue(clsDepot.DEP_COL_ANZ));
                    else
                    {
                        mStk = clsDepot.BetragWertDepot(rs.GetValue(clsDepot.DEP_COL_ANZ));
                        mSaldo = mStk * mKpr;
                    }
                    // mSaldoXchg keeps the value in the price currency, before any exchange rate
                    // is applied to mSaldo.
                    mSaldoXchg = mSaldo;

                    // Converts only when both exchange currencies are filled and the first differs
                    // from the price currency; a zero rate leaves mSaldo unchanged. Example: 500
                    // at rate 1.25 gives mSaldo 400, while mSaldoXchg stays 500.
                    if (!String.IsNullOrEmpty(rs.GetValue("xchgWaehrung1")) && !String.IsNullOrEmpty(rs.GetValue("xchgWaehrung2")))
                    {


                        if (rs.GetValue("xchgWaehrung1") != waeh)
                        {
                            double dXchgKrs = clsDepot.BetragWertDepot(rs.GetValue("xchgKurs"));
                            if (dXchgKrs != 0)
                                mSaldo = mSaldo / dXchgKrs;
                        }


                    }

                    // A zero purchase value, such as Kaufpreis "0" as written by SetNewDepotEntry,
                    // returns early with zero differences and an empty sign.
                    if (mSaldo == 0)
                    {
                        DiffAbs = 0;
                        DiffPcnt = 0;
                        mSaldo = 0;
                        vorZeichen = "";
                        return true;
                    }
                    // Example: purchase value 500 and Saldo 550 give DiffAbs 50, DiffPcnt |100 −
                    // 110| = 10 and sign "+"; Saldo 450 gives 50, 10 and "-".
                    s2 = clsDepot.BetragWertDepot(rs.GetValue(clsDepot.DEP_COL_SDO));
                    mDiffAbs = Math.Abs(s2 - mSaldo);
                    // Infinite differences from overflowing inputs are reported as 0.
                    if (double.IsPositiveInfinity(mDiffAbs) || double.IsNegativeInfinity(mDiffAbs))
                        mDiffAbs = 0;
                    // DiffPcnt measures the stored Saldo relative to the purchase value; 400
                    // against 500 gives |100 − 80| = 20.
                    mDiffPcnt = mSaldo != 0 ? Math.Abs(100 - ((s2 / mSaldo) * 100)) : 0;

                    // The sign carries the direction because DiffAbs and DiffPcnt are both
                    // absolute: "+" when Saldo exceeds the purchase value, "-" when below, empty
                    // when equal.
                    if (mSaldo < s2)
                        vorZeichen = "+";
                    else if (mSaldo == s2)
                        vorZeichen = "";
                    else
                        vorZeichen = "-";
                }
                else
                {
                    DiffAbs = 0;
                    DiffPcnt = 0;
                }

                DiffAbs = mDiffAbs;
                DiffPcnt = mDiffPcnt;

                return true;
            }
            catch
            {
                // The catch zeroes the outputs except mSaldoXchg, which keeps any value already
                // assigned before the exception.
                DiffAbs = 0;
                DiffPcnt = 0;
                mSaldo = 0;
                vorZeichen = "";
                return false;
            }

        }

        /// <summary>
        /// Parses a stored amount. Text containing an uppercase "E" is read as exponent notation
        /// with invariant culture, so "1.5E+3" gives 1500 with '.' as decimal point. Everything
        /// else goes through MibelixProcs.BetragWert. A null argument throws at IndexOf.
        /// </summary>
        public static double BetragWertDepot(string sBetrag)
        {
            double mBetrag = 0;

            if (sBetrag.IndexOf("E") > -1)
                mBetrag = Convert.ToDouble(sBetrag, System.Globalization.CultureInfo.InvariantCulture);
            else
                mBetrag = MibelixProcs.BetragWert(sBetrag);

            return mBetrag;

        }

        /// <summary>
        /// Formats an amount for storage in Depot and Konten fields; len is passed unchanged to
        /// FormatBetragOut.
        /// </summary>
        public static string CBetrag2StrDepot(double dBetrag, int len)
        {
            return MibelixProcs.FormatBetragOut(dBetrag, len);
        }

        /// <summary>
        /// Translates four numeric security type codes into names. Any other value, including an
        /// empty one, is returned unchanged, so the print still shows it.
        /// </summary>
        public static string GetWertpapierArtAsText(string art)
        {
            switch (art)
            {
                case "152": return "Bundesschatzbrief";
                case "153": return "Finanzierungsschätz";
                case "111": return "Pfandbrief";
                case "812": return "Aktie";
                default: return art;
            }
        }

        /// <summary>
        /// Returns the exchange codes offered for selection, split from one semicolon-separated
        /// text. Each continuation ends with ';', so codes from consecutive lines stay separate,
        /// and the last piece has none, so no empty element appears. THEO and VEND have names in
        /// GetBoerseBezeichnung but are not in this list.
        /// </summary>
        public static string[] SetBoerse()
        {
            string res = "XAMS;XASE;XASX;XATH;XBAR;XBER;XBIL;XBKK;XBOS;XBRN;XBRE;XBRU;XBUD;XCAG;TGAT;";
            res += "XCEC;XCHI;XCSE;XDUB;XDUS;XESR;XETR;XEUN;XFKA;XFMN;XFRA;XHAM;XHAN;XHEL;";
            res += "XHKF;XHKG;XISM;XIST;XJKZ;XJSE;XKLS;XKOR;XLIL;XLIS;XLON;XLUX;XLYO;XMAC;";
            res += "XMAD;XMAT;XMIL;XMON;XMOO;XMUN;MUND;XNAN;XNQL;XNYS;XNZE;XOME;XOSE;XOSL;XOTC;";
            res += "XPAR;XPBT;XPHL;XPHO;XPSE;XSAP;XSES;XSHE;XSHG;XSSI;XSSE;XSZO;XSTU;XSWX;";
            res += "XTFN;XTKS;XTSE;XVAL;XVIE;XWAR;XWBO;OTCO;FREE";

            return res.Split(';');

        }

        /// <summary>
        /// Maps an exchange code to its display name; unknown codes are returned unchanged, and a
        /// few codes map to themselves.
        /// </summary>
        public static string GetBoerseBezeichnung(string boerse)
        {
            switch (boerse)
            {
                // TGAT and XGAT both give "Tradegate", and XISE and XLON both give "London Stock
                // Exchange", so converting back with GetBoerse yields TGAT and XLON for those
                // names.
                case "TGAT": return "Tradegate";
                case "XAMS": return "Euronext Amsterdam";
                case "XASE": return "American Stock Exchange";
                case "XASX": return "ASX Operations PTY Limited";
                case "XATH": return "Athens Stock Exchange";
                case "XBAR": return "Barcelona Stock Exchange";
                case "XBER": return "Berlin";
                case "XBIL": return "Bolsa de Valores de Bilbao";
                case "XBKK": return "Stock Exchange of Thailand";
                case "XBOS": return "Boston Stock Exchange";
                case "XBRN": return "Berne Stock Exchange";
                case "XBRE": return "Bremen";
                case "XBRU": return "Euronext Brussles";
                case "XBUD": return "Budapest Stock Exchange";
                case "XCAG": return "XCAG";
                case "XCEC": return "Commodities Exchange Center";
                case "XCHI": return "Chicago Stock Exchange, INC.";
                case "XCSE": return "Copenhagen Stock Exchange";
                case "XDUB": return "Irish Stock Exchange";
                case "XDUS": return "Düsseldorf";
                case "XESR": return "XESR";
                case "XETR": return "XETRA";
                case "XEUN": return "XEUN";
                case "XFKA": return "Fukuoka Stock Exchange";
                case "XFMN": return "Societe du Nouveau Marche";
                case "XFRA": return "Frankfurt";
                case "XGAT": return "Tradegate";
                case "XHAM": return "Hamburg";
                case "XHAN": return "Hannover";
                case "XHEL": return "The Helsinki Stock Exchange";
                case "XHKF": return "Hong Kong Futures Exchange LTD";
                case "XHKG": return "Hong Kong Stock Exchange LTD";
                case "XISM": return "Zürich Börse";
                case "XISE": return "London Stock Exchange";
                case "XIST": return "Istanbul Stock Exchange";
                case "XJKZ": return "Jakarta Stock Exchange";
                case "XJSE": return "Johannesburg Securities Exchange";
                case "XKLS": return "Kuala Lumpur Stock Exchange";
                case "XKOR": return "Korea Stock Exchange";
                case "XLIL": return "XLIL";
                case "XLIS": return "Euronext Lisboa";
                case "XLON": return "London Stock Exchange";
                case "XLUX": return "Luxembourg Stock Exchange";
                case "XLYO": return "Lyon Börse";
                case "XMAC": return "Mid America Commodity Exchange";
                case "XMAD": return "Bolsa de Madrid";
                case "XMAT": return "Euronext Paris - MATIF";
                case "XMIL": return "Borsa Italiana S.P.A.";
                case "XMON": return "Euronext Paris - MONEP";
                case "XMOO": return "Montreal Exchange";
                case "XMUN": return "München";
                case "MUND": return "Gettex";
                case "XNAN": return "Nantes Börse";
                case "XNQL": return "NQLX (NASDAQ LIFFE)";
                case "XNYS": return "New York Stock Exchange";
                case "XNZE": return "New Zealand Stock Exchange";
                case "XOME": return "OM Stockholm Exchange";
                case "XOSE": return "Osaka Securities Exchange";
                case "XOSL": return "Oslo Borsd";
                case "XOTC": return "OTC Bulletin Board";
                case "XPAR": return "Euronext Paris S.A.";
                case "XPBT": return "Philapelphia Board of Trade";
                case "XPHL": return "Philapelphia Stock Exchange";
                case "XPHO": return "Philapelphia Options Exchange";
                case "XPSE": return "Pacific Stock Exchange INC.";
                case "XSAP": return "Sapporo Stock Exchange";
                case "XSES": return "Singapore Exchange";
                case "XSHE": return "Shenzhen Stock Exchange";
                case "XSHG": return "Shanghai Stock Exchange";
                case "XSSI": return "XSSI";
                case "XSSE": return "XSSE";
                case "XSZO": return "XSZO";
                case "XSTU": return "Stuttgart";
                case "XSWX": return "Swiss Exchange";
                case "XTFN": return "Tradepoint Financial Networks PLC";
                case "XTKS": return "Tokyo Stock Exchange";
                case "XTSE": return "Toronto Stock Exchange";
                case "XVAL": return "Bolsa de Valencia";
                case "XVIE": return "Wiener Wertpapierbörse";
                case "XWAR": return "Warsaw Stock Exchange";
                case "XWBO": return "Wiener Börse AG";
                case "OTCO": return "Außerbörslich";
                case "FREE": return "Börsenplatz vom ausführenden Institut bestimmt (im Heimatmarkt)";
                case "THEO": return "Theoretischer Wert";
                case "VEND": return "Verkäufer";


                default: return boerse;
            }
        }

        /// <summary>
        /// Reverse of GetBoerseBezeichnung, matching exact names only.
        /// </summary>
        public static string GetBoerse(string Bezeichnung)
        {
            switch (Bezeichnung)
            {
                case "Tradegate": return "TGAT";
                case "Euronext Amsterdam": return "XAMS";
                case "American Stock Exchange": return "XASE";
                case "ASX Operations PTY Limited": return "XASX";
                case "Athens Stock Exchange": return "XATH";
                case "Barcelona Stock Exchange": return "XBAR";
                case "Berlin": return "XBER";
                case "Bolsa de Valores de Bilbao": return "XBIL";
                case "Stock Exchange of Thailand": return "XBKK";
                case "Boston Stock Exchange": return "XBOS";
                case "Berne Stock Exchange": return "XBRN";
                case "Bremen": return "XBRE";
                case "Euronext Brussles": return "XBRU";
                case "Budapest Stock Exchange": return "XBUD";
                case "XCAG": return "XCAG";
                case "Commodities Exchange Center": return "XCEC";
                case "Chicago Stock Exchange, INC.": return "XCHI";
                case "Copenhagen Stock Exchange": return "XCSE";
                case "Irish Stock Exchange": return "XDUB";
                case "Düsseldorf": return "XDUS";
                case "XESR": return "XESR";
                case "XETRA": return "XETR";
                case "XEUN": return "XEUN";
                case "Fukuoka Stock Exchange": return "XFKA";
                case "Societe du Nouveau Marche": return "XFMN";
                case "Frankfurt": return "XFRA";
                case "Hamburg": return "XHAM";
                case "Hannover": return "XHAN";
                case "The Helsinki Stock Exchange": return "XHEL";
                case "Hong Kong Futures Exchange LTD": return "XHKF";
                case "Hong Kong Stock Exchange LTD": return "XHKG";
                case "Zürich Börse": return "XISM";
                case "Istanbul Stock Exchange": return "XIST";
                case "Jakarta Stock Exchange": return "XJKZ";
                case "Johannesburg Securities Exchange": return "XJSE";
                case "Kuala Lumpur Stock Exchange": return "XKLS";
                case "Korea Stock Exchange": return "XKOR";
                case "XLIL": return "XLIL";
                case "Euronext Lisboa": return "XLIS";
                case "London Stock Exchange": return "XLON";
                case "Luxembourg Stock Exchange": return "XLUX";
                case "Lyon Börse": return "XLYO";
                case "Mid America Commodity Exchange": return "XMAC";
                case "Bolsa de Madrid": return "XMAD";
                case "Euronext Paris - MATIF": return "XMAT";
                case "Borsa Italiana S.P.A.": return "XMIL";
                case "Euronext Paris - MONEP": return "XMON";
                case "Montreal Exchange": return "XMOO";
                case "München": return "XMUN";
                case "Gettex": return "MUND";
                case "Nantes Börse": return "XNAN";
                case "NQLX (NASDAQ LIFFE)": return "XNQL";
                case "New York Stock Exchange": return "XNYS";
                case "New Zealand Stock Exchange": return "XNZE";
                case "OM Stockholm Exchange": return "XOME";
                case "Osaka Securities Exchange": return "XOSE";
                case "Oslo Borsd": return "XOSL";
                case "OTC Bulletin Board": return "XOTC";
                case "Euronext Paris S.A.": return "XPAR";
                case "Philapelphia Board of Trade": return "XPBT";
                case "Philapelphia Stock Exchange": return "XPHL";
                case "Philapelphia Options Exchange": return "XPHO";
                case "Pacific Stock Exchange INC.": return "XPSE";
                case "Sapporo Stock Exchange": return "XSAP";
                case "Singapore Exchange": return "XSES";
                case "Shenzhen Stock Exchange": return "XSHE";
                case "Shanghai Stock Exchange": return "XSHG";
                case "XSSI": return "XSSI";
                case "XSSE": return "XSSE";
                case "XSZO": return "XSZO";
                case "Stuttgart": return "XSTU";
                case "Swiss Exchange": return "XSWX";
                case "Tradepoint Financial Networks PLC": return "XTFN";
                case "Tokyo Stock Exchange": return "XTKS";
                case "Toronto Stock Exchange": return "XTSE";
                case "Bolsa de Valencia": return "XVAL";
                case "Wiener Wertpapierbörse": return "XVIE";
                case "Warsaw Stock Exchange": return "XWAR";
                case "Wiener Börse AG": return "XWBO";
                case "Außerbörslich": return "OTCO";
                case "Börsenplatz vom ausführenden Institut bestimmt (im Heimatmarkt)": return "FREE";
                case "Theoretischer Wert": return "THEO";
                case "Verkäufer": return "VEND";
                // Unknown names are cut to their first four characters, e.g. "ABCDEF" becomes
                // "ABCD"; names of four characters or fewer pass through.
                default: return Bezeichnung.Length > 4 ? Bezeichnung.Substring(0,4) : Bezeichnung;
            }
        }

        /// <summary>
        /// Maps a special order condition code to text; unknown codes give an empty string rather
        /// than the code.
        /// </summary>
        public static string GetSonderbedingungen(string sonder)
        {
            switch (sonder)
            {
                case "ALNO": return "Auftrag als ganzes ausführen";
                case "CARE": return "Interessewahren";
                case "ICEB": return "Stückweise Kauf bzw. Verkauf";
                case "XBST": return "Best order";
                case "NOHE": return "Kassa (Not held)";
                // FIKI reuses the validity text, so that display string maps back to FIKI in both
                // GetSonderbedingungenAsCode and GetGueltigkeitAsCode.
                case "FIKI": return G_STR_FIKI;
                default: return "";
            }
        }

        /// <summary>
        /// Reverse of GetSonderbedingungen; texts must match exactly, otherwise the result is
        /// empty.
        /// </summary>
        public static string GetSonderbedingungenAsCode(string sonder)
        {
            switch (sonder)
            {
                case "Auftrag als ganzes ausführen": return "ALNO";
                case "Interessewahren": return "CARE";
                case "Stückweise Kauf bzw. Verkauf": return "ICEB";
                case "Best order": return "XBST";
                case "Kassa (Not held)": return "NOHE";
                case G_STR_FIKI: return "FIKI";
                default: return "";
            }
        }

        /// <summary>
        /// Maps a validity code to its text; unknown codes give an empty string.
        /// </summary>
        public static string GetGueltigkeitAsString(string guelt)
        {
            switch (guelt)
            {
                case "GDAY": return G_STR_GDAY;
                case "GTMO": return G_STR_GTMO;
                case "GTCA": return G_STR_GTCA;
                case "GTHD": return G_STR_GTHD;
                case "OPEN": return G_STR_OPEN;
                case "CLOS": return G_STR_CLOS;
                case "FIKI": return G_STR_FIKI;
                case "IOCA": return G_STR_IOCA;
                default: return "";
            }
        }

        /// <summary>
        /// Reverse of GetGueltigkeitAsString, matching the exact constant texts.
        /// </summary>
        public static string GetGueltigkeitAsCode(string guelt)
        {
            switch (guelt)
            {
                case G_STR_GDAY: return "GDAY";
                case G_STR_GTMO: return "GTMO";
                case G_STR_GTCA: return "GTCA";
                case G_STR_GTHD: return "GTHD";
                case G_STR_OPEN: return "OPEN";
                case G_STR_CLOS: return "CLOS";
                case G_STR_FIKI: return "FIKI";
                case G_STR_IOCA: return "IOCA";
                default: return "";
            }
        }

        /// <summary>
        /// Maps a holding qualifier code to German text; unknown or empty codes give an empty
        /// string, which prints as a blank line in the WKN column.
        /// </summary>
        public static string GetQualifierAsText(string Qualifier)
        {
            switch (Qualifier)
            {
                case "BLOK": return "Blockiert";
                case "BORR": return "Geliehen";
                case "COLI": return "Sicherheit in";
                case "COLO": return "Sicherheit aus";
                case "LOAN": return "Ausgeliehen";
                case "NOMI": return "In Namen eines Treuhändlers";
                case "PECA": return "Schwebende Corporate Action";
                case "PEND": return "Schwebende Lieferung";
                case "PENR": return "Schwebende Eingang";
                case "REGO": return "Herausgegeben zur Registrierung";
                case "RSTR": return "Eingeschränkt";
                case "SPOS": return "Außerbörsliche Position";
                case "TAVI": return "Insgesamt verfügbar";
                case "TRAN": return "In Übertragung";
                default: return "";

            }
        }

        public static string GetStatusAsText(int status)
        {
            switch (status)
            {
                case DEPOT_STATUS_NICHT_VER: return "Nicht verfügbar"; //Nicht verfügbar
                case DEPOT_STATUS_VORGEMERKT: return "Auftrag zur Ausführung vorgemerkt"; // Auftrag zur Ausführung vorgemerkt
                case DEPOT_STATUS_ANGENOMMEN: return "Auftrag zur Ausführung angenommen"; // Auftrag zur Ausführung angenommen
                case DEPOT_STATUS_ABGELEHNT: return "Auftrag abgelehnt"; // Auftrag abgelehnt
                case DEPOT_STATUS_AENDERN_VORGEMERKT: return "Orderänderung vorgemerkt"; // Änderung vorgemerkt
                case DEPOT_STATUS_STREICHUNG_VORGEMERKT: return "Orderstreichung vorgemerkt"; //Streichung vorgemerkt
                case DEPOT_STATUS_AUSGEFUEHRT: return "Order ausgeführt"; // Order ausgeführt
                case DEPOT_STATUS_TEILAUSGEFUEHRT: return "Order teilausgeführt"; // Order teilausgeführt
                case DEPOT_STATUS_ABGERECHNET: return "Order abgerechnet"; // Order ist abgerechnet
                case DEPOT_STATUS_K_GESTRICHEN: return "Order gemäß Kundenwunsch gestrichen"; // Order gemäß Kundenwunsch gestrichen
                case DEPOT_STATUS_U_GESTRICHEN: return "Order gemäß Usancen gestrichen"; // Order gemäß Usancen gestrichen
                case DEPOT_STATUS_ABGELAUFEN: return "Order abgelaufen"; // Order abgelaufen
                default: return "";
            }
        }


        /// <summary>
        /// "0" and "1" become availability texts; any other code is returned as is.
        /// </summary>
        public static string GetCodeAsText(string Code)
        {
            switch (Code)
            {
                case "0": return "Nicht verfügbar (gesperrt)";
                case "1": return "Verfügbar (nicht gesperrt)";
                default: return Code;
            }
        }

        /// <summary>
        /// Saves a securities order as an Aufträge row with Kennung HKWPO. With Edit the row with
        /// the given ID is overwritten; otherwise a new row gets the highest existing ID plus one.
        /// The full order text goes into Memo. If any step throws, the error is shown and false is
        /// returned.
        /// </summary>
        public static bool HKWPO(string mt502, bool Edit, int ID, Parser.MibelixMT502 Order)
        {
            // When adding, the query for ID 0 serves only to open the table; the new row itself
            // comes from AddNew.
            string sqlOrder = Edit ? "select * from Aufträge where ID = " + ID.ToString() : "select * from Aufträge where ID = 0";
            string res = "";

            try
            {
                using (RecordSet rs = new RecordSet(sqlOrder, User.Db))
                {
                    if (!Edit)
                    {
                        rs.AddNew();
                        rs.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                    }
                    rs.SetLong("status", 5);
                    rs.SetLong("Typ", 0); //Online
                    rs.SetLong("KontoID", User.AktivKontoId);
                    rs.SetValue("Memo", mt502);
                    rs.SetValue("Kennung", "HKWPO");
                    // Betrag takes the order quantity. Währung shows whether it counts units
                    // ("Stk" for AnzahlTyp UNIT) or a money amount ("EUR" for any other type).
                    rs.SetValue("Betrag", Order.Anzahl);
                    rs.SetValue("EmpfKonto", Order.Geldzahlung.Nummer);
                    rs.SetValue("EmpfBLZ", Order.Geldzahlung.BLZ);
                    rs.SetValue("Vwz", Order.Geldzahlung.Unterkonto);
                    if (Order.AnzahlTyp == "UNIT")
                        rs.SetValue("Währung", "Stk");
                    else
                        rs.SetValue("Währung", "EUR");

                    // Name shows the WKN, or the ISIN when the WKN is empty, followed by " : " and
                    // the security name when one is given; a WKN w and name n give "w : n".
                    if (Order.WKN != "")
                        res = Order.WKN;
                    else
                        res = Order.ISIN;

                    if (Order.WPName != "")
                        res = res + " : " + Order.WPName;

                    rs.SetValue("Name", res);
                    rs.SetValue("BankLand", "");
                    rs.SetValue("Datum", MibelixProcs.TodayHbci());
                    rs.SetValue("Zeit", MibelixProcs.NowHbci());

                    rs.Update();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Order Speichern");
                return false;
            }

            return true;

        }

        /// <summary>
        /// Creates a new Aufträge row with Kennung HKWPS from the Depotorder row with the given ID;
        /// nothing is written when that row does not exist. OrderID goes to Memo and AuftragsID to
        /// Vwz. Exceptions are not caught here and reach the caller.
        /// </summary>
        public static void HKWPSAuftragErstellen(int ID)
        {
            using (RecordSet rsDep = new RecordSet("select * from Depotorder where ID = " + ID.ToString(), User.Db))
            {
                rsDep.MoveFirst();
                if (!rsDep.EOF)
                {
                    using (RecordSet rs = new RecordSet("select * from Aufträge where ID = 0", User.Db))
                    {
                        rs.AddNew();
                        rs.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                        rs.SetLong("status", 5);
                        rs.SetLong("KontoID", User.AktivKontoId);
                        rs.SetValue("Memo", rsDep.GetValue("OrderID"));
                        rs.SetValue("Kennung", "HKWPS");
                        rs.SetValue("Betrag", rsDep.GetValue("menge"));
                        rs.SetValue("Vwz", rsDep.GetValue("AuftragsID"));
                        // Unlike HKWPO, a non-UNIT quantity is marked "%" here, not "EUR".
                        if (rsDep.GetValue("Waehrung") == "UNIT")
                            rs.SetValue("Währung", "Stk");
                        else
                            rs.SetValue("Währung", "%");
                        // Joined with ":" and no spaces, unlike the " : " used by HKWPO.
                        rs.SetValue("Name", rsDep.GetValue("wkn") + ":" + rsDep.GetValue("wpname"));
                        rs.SetValue("BankLand", "");
                        rs.SetValue("Datum", MibelixProcs.TodayHbci());
                        rs.SetValue("Zeit", MibelixProcs.NowHbci());

                        rs.Update();
                    }
                }

            }
        }

        /// <summary>
        /// Recomputes an account's Depot balance from its holdings and stores it in the Konten row
        /// with date and time, and in the in-memory account list, then refreshes the Depot page. A
        /// KontoID of 0, the default, means the active account.
        /// </summary>
        public static void AktualisiereDepotKontoSaldo(int KontoID =0)
        {
            double dsaldo = 0;

            if (KontoID == 0)
                KontoID = User.AktivKontoId;

            // Example: holdings with Saldo 1000 and 250,50 plus a Typ 1 row of 100 give 1250,50.
            using (RecordSet rsDepot = new RecordSet("select * from Depot where KontoID = " + KontoID, User.Db))
            {
                rsDepot.MoveFirst();
                while (!rsDepot.EOF)
                {
                    // Only Typ 0 rows are holdings; a sub-balance (Typ 1) is part of its holding's value.
                    if (rsDepot.GetLong("Typ") == 0)
                        dsaldo = dsaldo + BetragWertDepot(rsDepot.GetValue(clsDepot.DEP_COL_SDO));
                    rsDepot.MoveNext();
                }
            }

            using (RecordSet rsKonten = new RecordSet("select * from Konten where ID = " + KontoID, User.Db))
            {
                rsKonten.MoveFirst();
                // If the Konten row does not exist, only the database write is skipped; the
                // in-memory update below still runs.
                if (!rsKonten.EOF)
                {
                    // The stored value and the in-memory Saldo below are produced by different
                    // FormatBetragOut calls, one with 3 and one without.
                    rsKonten.SetValue(clsDepot.DEP_COL_SDO, CBetrag2StrDepot(dsaldo, 3));
                    rsKonten.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
                    rsKonten.SetValue("SaldoZeit", MibelixProcs.NowHbci());
                    rsKonten.Update();
                }
            }

            // The in-memory account object of the recalculated KontoID is updated as well.
            User.Konten.ItemByID(KontoID).Saldo = MibelixProcs.FormatBetragOut(dsaldo);
            User.Konten.ItemByID(KontoID).SaldoStand = MibelixProcs.ConvHbci2DateString(MibelixProcs.TodayHbci());
            User.Konten.ItemByID(KontoID).SaldoZeit = (MibelixProcs.ConvHbci2Time(MibelixProcs.NowHbci())).ToString("HH:mm");

            clsPages.Refresh(MibelixOption.mibelixPages.p_Depot);

        }

        /// <summary>
        /// Undoes the effect of a removed order (DepotOrder id) on the holding delID. A removed
        /// purchase lowers the quantity by anz and the balance by menge; a removed sale raises
        /// both. Holding and order are compared by WKN when wkn is given, otherwise by ISIN.
        /// </summary>
        public static void AktualisiereOfflineDepotNachEntfern(int delID, string wkn, string isin, int id, double menge, double anz)
        {
            string wknIsin = wkn == "" ? isin : wkn;
            string wknIsinTemp = "";
            bool bWKN = wkn == "" ? false : true;

            double mOldstk = 0;
            double mNewStk = 0;
            double mOldSdo = 0;
            double mOldSdot = 0;
            bool bKauf = false;
            double mKurs = 0;
            double mKPR = 0;
            double mKPRTemp = 0;

            using (RecordSet rsOrder = new RecordSet("Select * from DepotOrder where ID = " + id, User.Db))
            {
                rsOrder.MoveFirst();
                if (!rsOrder.EOF)
                {
                    bKauf = rsOrder.GetBool("Kauf");
                    using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + delID, User.Db))
                    {
                        rs.MoveFirst();
                        if (!rs.EOF)
                        {
                            wknIsinTemp = bWKN? rs.GetValue("wkn") : rs.GetValue("isin");

                            // Only a holding whose code matches is changed. If the order, the
                            // holding or the match is missing, mNewStk stays 0 and the code below
                            // still reaches the delete prompt.
                            if (wknIsinTemp == wknIsin)
                            {
                                // The old quantity is read from the holding.
                                mOldstk = BetragWertDepot(rs.GetValue(clsDepot.DEP_COL_ANZ));

                                // For EUR holdings the stored Saldo is the starting balance; for
                                // other currencies it is recomputed as quantity times current
                                // price.
                                if (rs.GetValue("Waehrung") == "EUR")
                                    mOldSdo = BetragWertDepot(rs.GetValue(clsDepot.DEP_COL_SDO));
                                else
                                    mOldSdo = mOldstk * BetragWertDepot(rs.GetValue(clsDepot.DEP_COL_PRS));

                                if (rsOrder.GetBool("Kauf"))
                                {
                                    mNewStk = mOldstk - anz;

                                    if (rs.GetValue("Waehrung") == "EUR")
                                        mOldSdot = mOldSdo - menge;
                                    else
                                    {
                                        // For non-EUR holdings, removing a purchase that empties
                                        // the position sets the balance to 0 instead of
                                        // subtracting.
                                        if (mNewStk == 0)
                                            mOldSdot = 0;
                                        else
                                            mOldSdot = mOldSdo - menge;
                                    }

                                }
                                else
                                {
                                    // Removing a sale adds its units back to the holding.
                                    mNewStk = mOldstk + anz;

                                    if (rs.GetValue("Waehrung") == "EUR")
                                        mOldSdot = mOldSdo + menge;
                                    else
                                        mOldSdot += BetragWertDepot(rs.GetValue(clsDepot.DEP_COL_SDO)) + menge;
                                }
                            }
                        }
                    }
                }

                // At zero or negative quantity the user decides: Yes deletes the Depot row, No
                // returns without writing anything.
                if (mNewStk <= 0)
                {
                    if (MessageBox.Show("Damit ist der Bestand für '" + wknIsinTemp + "' auf NULL. Möchten Sie der Bestand auch löschen?", "Löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        User.Db.Execute("DELETE FROM Depot WHERE ID=" + delID);
                    else
                        return;
                }
                else
                {
                    using (RecordSet rs = new RecordSet("Select * from Depot where ID = " + delID, User.Db))
                    {
                        rs.MoveFirst();
                        if (!rs.EOF)
                        {
                            // Re-reading the quantity gives the pre-change value needed by the
                            // purchase-price formula below.
                            mOldstk = clsDepot.BetragWertDepot(rs.GetValue(clsDepot.DEP_COL_ANZ));
                            rs.SetValue(clsDepot.DEP_COL_ANZ, CBetrag2StrDepot(mNewStk, 3));
                            rs.SetValue(clsDepot.DEP_COL_SDO, CBetrag2StrDepot(mOldSdot, 3));
                            // Percent-quoted holdings get their price recalculated from the new
                            // balance, e.g. balance 980 over quantity 1000 gives 98.
                            if (rs.GetValue("Waehrung") == "%")
                                rs.SetValue(clsDepot.DEP_COL_PRS, CBetrag2StrDepot(mOldSdot / mNewStk * 100, 3));

                            // Removes the deleted lot from the average purchase price. Example: 30
                            // units at 20 (600 in total), minus a lot of 10 bought for 150 (price
                            // 15), gives (600 − 150) / 20 = 22.5.
                            if ((bKauf) && (rs.GetValue("Waehrung") != "%"))
                            {
                                mKurs = menge / anz;
                                mKPR = BetragWertDepot(rs.GetValue("Kaufpreis"));

                                // mNewStk is reused as the lot quantity; the new total was already
                                // written above.
                                mNewStk = anz;
                                mKPRTemp = ((mKPR * mOldstk) - (mKurs * mNewStk)) / (mOldstk - mNewStk);
                                rs.SetValue("Kaufpreis", CBetrag2StrDepot(mKPRTemp, 3));

                            }

                            rs.Update();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Updates one holding from the last quote held by cls when that quote's date is later than
        /// the stored KursDatum. cls must hold at least one quote, since the index used is
        /// KursCount - 1.
        /// </summary>
        public static void UpdateKurswertDieseAktie(int ID, clsAktie cls)
        {
            double r1 = 0;
            double r2 = 0;
            int d = 0;
            string tempD = "";

            using (RecordSet rs = new RecordSet("SELECT * FROM Depot where ID = " + ID, User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    d = rs.GetLong("KursDatum");
                    tempD = cls.Kurs(cls.KursCount - 1).Datum;
                    // Dates are compared as integers; a non-numeric quote date makes
                    // Convert.ToInt32 throw to the caller.
                    if (Convert.ToInt32(tempD) > d)
                    {
                        // The quote's '.' is replaced by ',' before storing and parsing, so the
                        // stored price uses ',' as decimal separator.
                        rs.SetValue("kurspreis", cls.Kurs(cls.KursCount - 1).Kurs.Replace(".", ","));
                        rs.SetValue("KursDatum", cls.Kurs(cls.KursCount - 1).Datum);
                        r1 = MibelixProcs.BetragWert(rs.GetValue(DEP_COL_ANZ));
                        r2 = r1 * BetragWertDepot(cls.Kurs(cls.KursCount - 1).Kurs.Replace(".", ","));
                        // Percent quotes are per 100, e.g. quantity 5000 at 101.5 gives 507500 /
                        // 100 = 5075.
                        if (rs.GetValue("KursWaehrung") == "%")
                            r2 = r2 / 100;
                        rs.SetValue(DEP_COL_SDO, CBetrag2StrDepot(r2, 3));
                        rs.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Renames a security in DepotOrder. The query has no filter, so rows of all accounts are
        /// scanned, and only exact matches of the old name change.
        /// </summary>
        public static void UpdateDepotOrderBezeichnung(string name_old, string name_new)
        {
            using (RecordSet rs = new RecordSet("select* from DepotOrder", User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    if (rs.GetValue("wpName") == name_old)
                    {
                        rs.SetValue("wpName", name_new);
                    }
                    rs.MoveNext();
                }
                rs.Update();
            }
        }

        /// <summary>
        /// Same pattern as UpdateDepotOrderBezeichnung, applied to the wkn column.
        /// </summary>
        public static void UpdateDepotOrderWKN(string wkn_old, string wkn_new)
        {
            using (RecordSet rs = new RecordSet("select* from DepotOrder", User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    if (rs.GetValue("wkn") == wkn_old)
                    {
                        rs.SetValue("wkn", wkn_new);
                    }
                    rs.MoveNext();
                }
                rs.Update();
            }
        }

        /// <summary>
        /// Same pattern as UpdateDepotOrderBezeichnung, applied to the isin column.
        /// </summary>
        public static void UpdateDepotOrderISIN(string isin_old, string isin_new)
        {
            using (RecordSet rs = new RecordSet("select* from DepotOrder", User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    if (rs.GetValue("isin") == isin_old)
                    {
                        rs.SetValue("isin", isin_new);
                    }
                    rs.MoveNext();
                }
                rs.Update();
            }
        }



        /// <summary>
        /// Adds an empty holding (Typ 0, Nr 1, next free ID) for the account. Quantity, balance and
        /// prices are "0", both currencies come from the account currency, and the exchange rate is
        /// a neutral EUR/EUR 1. Errors are shown in a message box and not passed on.
        /// </summary>
        public static void SetNewDepotEntry(string WKN, string ISIN, string Name, int KontoID)
        {
            try
            {
                using (RecordSet rs = new RecordSet("Select * from Depot", User.Db))
                {
                    rs.AddNew();
                    rs.SetLong("Typ", 0);
                    rs.SetLong("Nr", 1);
                    rs.SetLong("ID", clsDb.FindLastID("Depot") + 1);
                    rs.SetLong("KontoID", KontoID);
                    rs.SetValue(clsDepot.DEP_COL_ANZ, "0");
                    rs.SetValue(clsDepot.DEP_COL_SDO, "0");
                    rs.SetValue("Waehrung", User.Konten.ItemByID(KontoID).KontoWährung);
                    rs.SetValue("kurspreis", "0");
                    // With Kaufpreis "0", RechneDifferenz yields a zero purchase value and reports
                    // no difference until a real price is stored.
                    rs.SetValue("Kaufpreis", "0");
                    rs.SetValue("wkn", WKN);
                    rs.SetValue("isin", ISIN);
                    rs.SetValue("wpName", Name);
                    rs.SetValue("KursWaehrung", User.Konten.ItemByID(KontoID).KontoWährung);
                    rs.SetValue("KursZeit", "0");
                    rs.SetValue("KursBoerse", "0");
                    rs.SetValue("WPArt", "");
                    rs.SetValue("Kaufdatum", MibelixProcs.NowHbci());
                    rs.SetValue("KursDatum", MibelixProcs.NowHbci());
                    rs.SetLong("Code", 0);
                    rs.SetValue("Qualifier", "");
                    rs.SetValue("xchgWaehrung1", "EUR");
                    rs.SetValue("xchgWaehrung2", "EUR");
                    // A rate of 1 leaves mSaldo unchanged in RechneDifferenz, even when the price
                    // currency differs from EUR.
                    rs.SetValue("xchgKurs", "1");



                    rs.Update();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "SetNewDepotEntry");
            }
        }

        #region INPUT

        /// <summary>
        /// Returns true when the key should be swallowed (handled), false to let it through. Back,
        /// Tab and Delete always pass. Other keys are blocked when len exceeds MaxLen, or when the
        /// key is neither a digit nor a letter A–Z.
        /// </summary>
        public static bool CheckIsHandled(int len, int MaxLen, Key key)
        {
            
            if ((key != Key.Back) && (key != Key.Tab) && (key != Key.Delete))
            {
                // len equal to MaxLen still passes, e.g. MaxLen 6 with len 6 is accepted.
                if (len > MaxLen)
                {
                    return true;
                }
                else if (!IsNumberKey(key))
                {
                    if (!IsAlphaKey(key))
                        return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Relies on the Key values D0–D9 and NumPad0–NumPad9 each forming a contiguous range.
        /// </summary>
        public static bool IsNumberKey(Key inKey)
        {
            if ((inKey < Key.D0 || inKey > Key.D9) && (inKey < Key.NumPad0 || inKey > Key.NumPad9))
            {
                return false;
   
            }
            return true;
        }

        /// <summary>
        /// Accepts A to Z and the editing keys Back, Tab and Delete; lower and upper case letters
        /// share the same Key values.
        /// </summary>
        public static bool IsAlphaKey(Key inKey)
        {
            if ((inKey == Key.Back) || (inKey == Key.Tab) || (inKey == Key.Delete)) return true;

            else if ((inKey < Key.A || inKey > Key.Z))
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Returns true when the key may be typed into an amount box, the opposite sense of
        /// CheckIsHandled. Digits, the editing keys and a first comma are allowed.
        /// </summary>
        public static bool IsBetragKey(Key inKey, MibelixTextBox tb)
        {
            if (IsNumberKey(inKey))
            {
                // ils is the text length once the selection is replaced. A digit is refused when
                // the comma sits four places before that end, meaning three digits already follow
                // it: "1,234" has ils 5 and the comma at 1, so another digit is refused.
                int ils = tb.Text.Length - tb.SelectedText.Length;
                // Without a comma IndexOf gives -1, which equals ils - 4 when ils is 3. The ils !=
                // 3 check keeps a three-digit number like "123" open for more digits.
                if (tb.Text.IndexOf(",") == ils - 4 && ils != 3)
                    return false;
                else
                    return true;
            }
            else if (inKey == Key.Back || inKey == Key.Tab || inKey == Key.Delete)
            {
                return true;
            }
            else
            {
                // Comma and numeric-pad decimal keys are accepted only while the text has no
                // comma; any other key is refused.
                if (inKey == Key.OemComma || inKey == Key.Decimal)
                {
                    if (tb.Text.IndexOf(",") < 0)
                        return true;
                }
                return false;
            }
        }
        #endregion
    }

    #endregion
}
