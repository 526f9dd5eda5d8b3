/*
 * Turns the contents of WPF DataGrids into tables of a PrintDirector document and shows them in a
 * print preview. Each public entry point copies its arguments into static fields, builds a
 * configured Print/PrintDirector pair through PrintInit, draws the page header and footer, fills
 * one block named "Tabelle" and calls ShowPreview. Any exception becomes a message box. Druck
 * handles general grids, DruckKonten and DruckKontenGruppiert handle account lists, DruckUms
 * handles transactions and DruckAuswertung handles evaluations. The column-layout methods scale
 * the grids' ActualWidth values so they add up to Q_WIDTH in landscape or H_WIDTH in portrait, and
 * some of them append per-column type flags to mColFlags, which GetDruckText reads to decide
 * whether a value is printed as a date. Every helper works on the shared static fields, so it only
 * gives correct output when called from inside an entry point after those fields were set, and two
 * prints running at once would overwrite each other's state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Linq;

using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Print;
using Mibelix.Banco.Print.Objects;
using Mibelix.Banco.Print.Drawing;

namespace Mibelix.Banco.Grids
{
	public static class MibelixDruck
	{
        /// <summary>
        /// Grid item indices to print when the print range is the marking. Druck, DruckUms and
        /// DruckAuswertung replace it with the caller's list, and the general selected-row printers
        /// pass each index straight to mGrid.Items and GetDruckText.
        /// </summary>
        private static List<int> mSelRows = new List<int>();
        /// <summary>
        /// Per-column type flags built while the general and transaction tables are laid out.
        /// Skipped or hidden columns get 0; printed columns get the GridColumn.Type of their
        /// configuration entry. GetDruckText formats a cell as a date when its flag is 1.
        /// </summary>
        private static List<int> mColFlags = new List<int>();
        /// <summary>
        /// Column configuration matched to grid headers by Name; it supplies the alignment code
        /// read by GetAlignment and the Type stored in mColFlags.
        /// </summary>
        private static List<GridColumn> mlColumns = new List<GridColumn>();
		/// <summary>
		/// Grid being printed; every entry point sets it before any layout or row helper runs, and
		/// those helpers read columns, widths and items from it.
		/// </summary>
		private static DataGrid mGrid;
		/// <summary>
		/// Data table behind the grid. It is read as a fallback when a cell's content cannot be
		/// taken from the grid. In DruckUms a null table means transactions are addressed by their
		/// position in mUmsaetze rather than by the grid items' RowNumber.
		/// </summary>
		private static DataTable mTable;
        /// <summary>
        /// Transaction list handed to DruckUms; PrintUmsRow and PrintUmsAnfangsssaldo index it
        /// directly with a row number.
        /// </summary>
        private static Umsaetze mUmsaetze;
        /// <summary>
        /// Number of rows the transaction printers walk: the transaction count when DruckUms gets
        /// no table, otherwise the grid's item count.
        /// </summary>
        private static int UmsCount = 0;
        private static bool _IsAuswertung = false;
        private static DruckOptionen _opt;
        /// <summary>
        /// Together with mLastGridWidth below, this holds the printed width of column 0 and the
        /// grid width of the first column band in an evaluation print. Each entry point resets both
        /// to 0, so the first InitColumnsAuswertung call sets them and later bands reuse them.
        /// </summary>
        private static double mFirstColWidth = 0;
        private static double mLastGridWidth = 0;
        /// <summary>
        /// Holds a column position, not a width. It is the printed index of the widest transaction
        /// column (the last printed column is never chosen), and it serves as the label cell for
        /// the opening balance and the income/expense rows.
        /// </summary>
        private static int mMaxColumnWidth = 0;
        /// <summary>
        /// True when the current user's options ask for negative amounts in red. Druck, DruckUms
        /// and DruckAuswertung read it fresh from the serializer's user options.
        /// </summary>
        private static bool mFarbig = false;
        private static Mibelix.Banco.Auswertung.Global.eVariante _Variante;
        private static Mibelix.Banco.Auswertung.AuswData _ausw;
        /// <summary>
        /// Font color applied to negative amounts, Soll and Gebühr cells and the expense totals.
        /// </summary>
        private static System.Drawing.Color COLOR_SALDO_ROT = System.Drawing.Color.Red;
        /// <summary>
        /// Grid columns ordered by DisplayIndex, so the print follows the column order the user
        /// sees. The general and transaction printers walk this list for layout and for row
        /// filling, which keeps printed cell positions in step with the table columns.
        /// </summary>
        private static List<DataGridColumn> _mSorted = null;
        private static Konten mKonten;

        /// <summary>
        /// When true, DruckUms walks the transactions from the last to the first and takes the
        /// opening balance from the last one.
        /// </summary>
        private static bool UmsAbsteigend = false;
        // Flags für Umsaetzedruck
        private static int SollColumn       = -1;
        /// <summary>
        /// Together with SollColumn above and BetragColumn below, this holds the printed position
        /// of that amount column, or -1 when it is not printed. PrintUmsRow uses -1 to decide
        /// whether Betrag values feed the totals, and PrintUmsSums uses the positions to place the
        /// totals.
        /// </summary>
        private static int HabenColumn      = -1;
        private static int BetragColumn     = -1;

        // Maße beim querformatdruck
        private static int Q_WIDTH = 2700;
        /// <summary>
        /// Each layout method scales the grid widths so that the printed columns add up to Q_WIDTH
        /// in landscape or H_WIDTH in portrait.
        /// </summary>
        private static int H_WIDTH = 1800;
        private static string[] UmsSumme = new string[] { "Soll", "Haben", "Betrag" };
        private static bool bLastRowSumme = false;

        /// <summary>
        /// These are minimum grid widths, before scaling, for the Buchung/Wert date columns and the
        /// amount columns in the transaction print. Narrower columns are widened to these values
        /// first, so dates and amounts keep room however small the grid shows them.
        /// </summary>
        private const Int32 DATE_MINWIDTH = 180;
        private const Int32 BETRAG_MINWIDTH = 180;
        /// <summary>
        /// General grid print. With opt.Bereich set to Markierung only the items in selRows are
        /// printed, otherwise every row of Table. Summe names the column headers whose values are
        /// totalled into a closing row. BlockHeader supplies the title pair for the table block.
        /// </summary>
        public static void Druck(DataGrid grid, DataTable Table, DruckOptionen opt, List<int> selRows, List<GridColumn> lColumns, 
            String [] BlockHeader, String [] Header, String [] Footer, String [] Summe)
		{
            // Created before the try so the catch block has a director to ask for log entries;
            // PrintInit replaces it with the configured one.
            PrintDirector pd = new PrintDirector();
// Fehler abfangen
			try
			{
                // The wait cursor stays for the whole build and is cleared both after the preview
                // returns and in the catch block.
                Mouse.OverrideCursor = Cursors.Wait;
// Zuerst alles initialisieren
                mFirstColWidth = 0;
                mLastGridWidth = 0;
                mGrid = grid;
				mTable = Table;
				mSelRows = selRows;
                mlColumns = lColumns;
                mColFlags = new List<int>();
                
                Mibelix.Banco.Print.Print p = new Mibelix.Banco.Print.Print();
                Mibelix.Banco.Print.Drawing.Table tb = new Mibelix.Banco.Print.Drawing.Table();
                // AddHeader reads two entries, so a missing BlockHeader becomes two empty strings
                // and a single title gets an empty second part. Header and Footer default to one
                // empty line, so the page header and footer are still drawn.
                if (BlockHeader == null) BlockHeader = new string[] { "", "" };
                if (BlockHeader.Length < 2) BlockHeader = new string[] { BlockHeader[0], "" };
                if (Header == null) Header = new string[] { "" };
                if (Footer == null) Footer = new string[] { "" };
                if (Summe == null) Summe = new string[] { };
                _opt = opt;                // Druckoptionen

				//Drucken:
                PrintInit(out p, out pd);            // Initialisieren
				// Logging is switched on for the director PrintInit returned, so a failure later
				// in the build can be reported with its LogEntries.
				pd.EnabelLog = true;

                // Orientation has to be set before the table is laid out, because InitColumns
                // reads pd.Landscape to choose between Q_WIDTH and H_WIDTH.
                pd.Landscape = opt.Querformat;
                if (Header.Length != 0)
                    PrintHeader(pd, Header);   // drucken
                if (Footer.Length != 0)
                    PrintFooter(pd, Footer);   // drucken

                Block bl = pd.NewBlock("Tabelle", "1");
                tb = pd.CreateTable(1);
                tb.AutoRowHeight = true;
// Gridspalten in sortierter Reihenfolge in Liste lesen
                _mSorted = mGrid.Columns.OrderBy(si => si.DisplayIndex).ToList();
                MibelixSerializer ser = MibelixOption.Serializer;
                // In this path only the transaction-preview selected-row printer reads the flag to
                // color negative Saldo and Betrag cells.
                mFarbig = ser.CurUser.Option.Flag.DruckBetrFarbig;
                // Only the marking range prints selected rows. The table created just above is
                // replaced by the one GetPrintTable returns, and that table is what gets added to
                // the block.
                tb = GetPrintTable(pd, opt.Bereich == DruckBereich.Markierung, Summe);             // Tabelle im Block erzeugen
// Header und Footer in die Tabelle einsetzen
                bl.AddHeader(1, BlockHeader[0], BlockHeader[1]);
                bl.AddTable(tb);
                // Opens the preview of the finished document.
                p.ShowPreview(pd);
                Mouse.OverrideCursor = null;

			}
            catch (Exception ex)
			{
                Mouse.OverrideCursor = null;
                // Without log entries only the exception text is shown. Otherwise the log is first
                // copied to the clipboard, so the user can pass it on together with the message.
                if (String.IsNullOrEmpty(pd.LogEntries))
                {
					MessageBox.Show("Ein Fehler ist aufgetreten!\r\n\r\n" + ex.ToString(), "QuasaNo:Druck");
				}
				else
				{
					Procs.MibelixProcs.SetClipboardText(pd.LogEntries);
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\nProtokoll:\r\nDas erweiterte Protokoll befindet sich in der Zwischenablage. Bitte dieses bei Bedarf dem Support zukommen lassen. \r\n\r\n" + ex.ToString(), "QuasaNo:Druck");
				}
			}
		}

        #region Properties
        public static bool IsAuswertung
        {
            get { return _IsAuswertung; }
            set { _IsAuswertung = value; }
        }

        /// <summary>
        /// Selects the evaluation layout for GetBreite, AddDruckTableRowAuswertung and
        /// InitColumnsAuswertung; DruckAuswertung overwrites it from the AuswData it receives.
        /// </summary>
        public static Mibelix.Banco.Auswertung.Global.eVariante Variante
        {
            get { return _Variante; }
            set { _Variante = value; }
        }

        /// <summary>
        /// Setter only; the entry points also overwrite mlColumns with their own argument.
        /// </summary>
        public static List<GridColumn> Columns
        {
            set { mlColumns = value; }
        }
        #endregion Properties


        #region Universelle Methoden
        /// <summary>
        /// Creates the Print object and a PrintDirector with document name, design file and output
        /// flags. Both out values are set to null first, so they are defined even before
        /// construction.
        /// </summary>
        private static void PrintInit(out Mibelix.Banco.Print.Print p, out PrintDirector pd)
        {
            p = null;
            pd = null;
// Hier den Defaultdruck einbauen
            try
            {
                // The setting names one of the numbered design files. StringToInt turns it into a
                // number for the range check, while the string itself goes into the path.
                String DefaultPrint = Option.MibelixOption.GetSetting(Option.MibelixOption.mibelixSettings.Default_Print);
                int ind = Procs.MibelixProcs.StringToInt(DefaultPrint);
                // Any number outside 1 to 7 falls back to design 1. For example, a setting of "3"
                // loads print3.xml, while "9" loads print1.xml.
                if (ind < 1 | ind > 7)
                    DefaultPrint = "1";

                p = new Mibelix.Banco.Print.Print();
                pd = new PrintDirector();
                pd.DocumentName = "MIBELIX-BanCo";
                //Designdatei:
                pd.DesignFilename = MibelixOption.GetSetting(MibelixOption.mibelixSettings.User_Settings) + "Print\\print" + DefaultPrint + ".xml";
                pd.IsPdfWithoutEncryption = true;
                pd.ShowTreeview = false;

            }
            catch (Exception ex)
            {
                // Wraps the failure in a new exception whose message is the original's full text,
                // so the entry point's catch can still show it.
                throw new System.Exception(ex.ToString());
            }
        }

        private static Table PrintCreateTable(PrintDirector pd)
        {
            return (pd.CreateTable(1));
        }

        /// <summary>
        /// Copies up to six header lines into the fixed six-slot array DrawHeader expects. Missing
        /// slots become empty strings and lines beyond six are dropped. The bUms argument does not
        /// change the result.
        /// </summary>
        private static void PrintHeader(PrintDirector pd, String[] sHeader, bool bUms=false)
        {
            Mibelix.Banco.Print.Drawing.Header header = pd.DefaultHeader;
			string[] hh = new string[6];
            hh[0] = (sHeader.Length > 0 ? sHeader[0] : "");
			hh[1] = (sHeader.Length > 1 ? sHeader[1] : "");
			hh[2] = (sHeader.Length > 2 ? sHeader[2] : "");
			hh[3] = (sHeader.Length > 3 ? sHeader[3] : "");
			hh[4] = (sHeader.Length > 4 ? sHeader[4] : "");
            hh[5] = (sHeader.Length >5 ? sHeader[5] : "");
            header.DrawHeader(ref hh, null);
        }

        /// <summary>
        /// Copies up to five footer lines into a six-slot array for DrawFooter; missing slots among
        /// the first five become empty strings, and the sixth slot stays null.
        /// </summary>
        private static void PrintFooter(PrintDirector pd, String[] sFooter)
        {
            Mibelix.Banco.Print.Drawing.Footer footer = pd.DefaultFooter;
			string[] hh = new string[6];
			hh[0] = (sFooter.Length > 0 ? sFooter[0] : "");
			hh[1] = (sFooter.Length > 1 ? sFooter[1] : "");
			hh[2] = (sFooter.Length > 2 ? sFooter[2] : "");
			hh[3] = (sFooter.Length > 3 ? sFooter[3] : "");
			hh[4] = (sFooter.Length > 4 ? sFooter[4] : "");
			footer.DrawFooter(ref hh, null);
        }
        #endregion ende Universelle Methoden

        #region Methoden für Druck von Grids/Dialogen
        ///<summary> Tabelle vom gesamten Dialog erzeugen, drucken und PrintTable zurückgeben</summary>
        private static Table GetPrintTable(PrintDirector pd, Boolean Selected, String [] sSumme)
        {
            // The transaction preview grid gets its own row printers. They differ from the general
            // ones by coloring negative Saldo and Betrag cells red when printing a selection.
            if (Global.gModus == MibelixGridBase.eModus.UmsVorschau)
            {
                return GetPrintTableUmsVorschau(pd, Selected, sSumme);
            }
            else
            {
                Table tb = pd.CreateTable(1);
                tb.AutoRowHeight = true;
                
                // Columns must be laid out before any row is written, because InitColumns fills
                // mColFlags, which GetDruckText consults for every cell.
                InitColumns(ref tb, pd.Landscape);
                if (Selected)
                    PrintSelectedRows(ref tb, sSumme);
                else
                    PrintAllRows(ref tb, sSumme);

                return tb;
            }
        }

        ///<summary> Tabelle der gesamten Umsätze erzeugen, drucken und PrintTable zurückgeben</summary>
        private static Table GetPrintTableUmsVorschau(PrintDirector pd, Boolean Selected, String[] sSumme)
        {
            // Same sequence as the general branch of GetPrintTable: lay out columns, then print
            // the selected rows or all rows.
            Table tb = pd.CreateTable(1);
            tb.AutoRowHeight = true;
                
            InitColumns(ref tb, pd.Landscape);
            if (Selected)
                PrintSelectedRowsUmsVorschau(ref tb, sSumme);
            else
                PrintAllRowsUmsVorschau(ref tb, sSumme);

            return tb;
        }

        ///<summary> Spaltenbreite der Tabelle initialisieren: Die Spaltenbreiteninformation des DGs
        /// auf die Tabelle übertragen.</summary>
        /// <param name="tb"> Einzufügender Block</param>
        /// <param name="Landscape"> True= Querformat</param>
		private static void InitColumns(ref Table tb, Boolean Landscape)
		{
            // Runs two passes over _mSorted. The first sums the widths of the printable columns to
            // get a scale factor. The second adds one table column per printable column and
            // records a flag for every grid column.
            TableColumn tc;
// Ermittlung des Divisor zum Ermitteln der spaltenbreite im Druck:
            Double dColSumme = 0;                // Summe der Spaltenbreiten 
            Double dLenFaktor = 0;               // Divisor
            // Total printed width that the scaled columns have to fill.
            int width = (Landscape ? Q_WIDTH : H_WIDTH); // Breite der Tabelle
            foreach (DataGridColumn dgc in _mSorted)
            {
                // Status, Legende and checkbox columns are never printed. Checkbox columns are
                // recognized by their type name, which DataGridColumn.ToString returns.
                if (dgc.Header.ToString() == "Status")
                    continue;
                if (dgc.Header.ToString() == "Legende")
                    continue;
                if (dgc.ToString().IndexOf("CheckBoxColumn") > -1)
                    continue;
                if (dgc.Visibility == Visibility.Visible)
                    dColSumme += dgc.ActualWidth;
            }
            // Example: landscape width 2700 and visible widths 100, 200 and 300 give a sum of 600
            // and a factor of 4.5, so the printed widths are 450, 900 and 1350.
            dLenFaktor = width / dColSumme;

            foreach (DataGridColumn dgc in _mSorted)
            {
                if (dgc.Header.ToString() == "Status")
                {
                    // A flag of 0 is still added for skipped columns, so the flag list advances
                    // with _mSorted.
                    mColFlags.Add(0);        // Statusflag nicht drucken
                    continue;
                }
                if (dgc.Header.ToString() == "Legende")
                {
                    mColFlags.Add(0);        // Statusflag nicht drucken
                    continue;
                }
                if (dgc.ToString().IndexOf("CheckBoxColumn") > -1)
                {
                    mColFlags.Add(0);        // Checkbox nicht drucken
                    continue;
                }
                if (dgc.Visibility == Visibility.Visible)
                {
                    String sHeader = dgc.Header.ToString();
// bei UserControls die Spaltenlänge ermittel.
                    if (sHeader.IndexOf("StackPanel") > 0)
                    {
                        sHeader = GetColumnHeader(dgc);
                        tc = tb.Columns.Add(sHeader, sHeader, (Int32)(dgc.ActualWidth * dLenFaktor), Mibelix.Banco.Print.eHorizontalAlignment.Left, Mibelix.Banco.Print.eVerticalAlignment.Center);
                    }
                    else
                        tc = tb.Columns.Add(sHeader, sHeader, (Int32)(dgc.ActualWidth * dLenFaktor), GetAlignment(dgc.Header.ToString()), Mibelix.Banco.Print.eVerticalAlignment.Center);
                    // A flag is added only when a configuration entry has the same Name. mColFlags
                    // stays aligned with _mSorted positions only while every visible printed
                    // column has such an entry.
                    foreach (GridColumn gr in mlColumns)
                    {
                        if (gr.Name == sHeader)
                        {
                            mColFlags.Add(gr.Type);
                            break;
                        }
                    }
                }
                else
                    mColFlags.Add(0);        // nicht sichtbare Columns nicht Drucken
            }                
		}

        /// <summary>
        /// Maps the configured alignment code: 1 is right, 2 is center, and any other value is
        /// left.
        /// </summary>
        private static Mibelix.Banco.Print.eHorizontalAlignment GetAlignment(int align)
        {
            switch (align)
            {
                case 2:
                    return Mibelix.Banco.Print.eHorizontalAlignment.Center;
                case 1:
                    return Mibelix.Banco.Print.eHorizontalAlignment.Right;
            }
            return Mibelix.Banco.Print.eHorizontalAlignment.Left;
        }


        /// <summary>
        /// Uses the first GridColumn whose Name equals the header text; columns without a
        /// configuration entry are left aligned.
        /// </summary>
        public static Mibelix.Banco.Print.eHorizontalAlignment GetAlignment(string Header)
        {
            foreach (GridColumn gc in mlColumns)
            {
                if (gc.Name == Header)
                {
                    return GetAlignment(gc.Align);                
                }
            }
            return Mibelix.Banco.Print.eHorizontalAlignment.Left;     
        }

///<summary> Schreibt die markierten Zeilen aus dem Grid in die Detailzeile der Tabelle.
            /// Bei bSelect= true, werden nur die selektierten drucken.
            /// Aktuell nur Markierung des ersten Grids !

            /// Grids:  Kategorien
            ///         BUDItems
            ///         Umsaetze
            ///         Konten
            ///         Buchungen
            ///         Skontoliste
            ///</summary>
            private static void PrintSelectedRows(ref Table tb, String [] sSumme)
        {
            // Fills one table row per index in mSelRows. The printable-column filters match
            // InitColumns, so cell k lands in table column k. When sSumme is not empty, it also
            // totals the named columns.
            Double[] dSumme;
            Boolean bSumme = sSumme.Length > 0;
            int ColPlus = 0;

            // The total array needs one slot per printed column. Without sums it stays at length 0
            // and is never indexed, because bSumme guards every access.
            if (bSumme)
            {
                foreach (DataGridColumn dgc in _mSorted)
                {
                    if (dgc.Header.ToString() == "Status")
                        continue;
                    if (dgc.Header.ToString() == "Legende")
                        continue;
                    if (dgc.ToString().IndexOf("CheckBoxColumn") > -1)
                        continue;
                    if (dgc.Visibility == Visibility.Visible)
                    {
                        ColPlus += 1;
                    }
                }
            }
            dSumme = new Double[ColPlus];       // Array erzeugen in der Größe der zu druckenden Columns.
            
            // Each entry is an index into mGrid.Items, and rows are printed in the list's order
            // rather than the grid's order.
            foreach (int i in mSelRows)
            {
                TableRow tbRow = tb.Rows.Add();
                int tbCol = 0;
                // tbCol and ColPlus advance together, so dSumme[k] totals printed column k, which
                // is the column PrintSums writes it to.
                ColPlus = 0;
                foreach (DataGridColumn dgc in _mSorted)
                {
                    if (dgc.Header.ToString() == "Status")
                        continue;
                    if (dgc.Header.ToString() == "Legende")
                        continue;
                    if (dgc.ToString().IndexOf("CheckBoxColumn") > -1)
                        continue;
                    if (dgc.Visibility == Visibility.Visible)
                    {
// Für jede Spalte den String ermitteln
// Im Grid sind die Spalten nicht immer sortiert, also rausfinden wo die Daten herkommen
                        String sTB = GetDruckText(i, tbCol, dgc);
                        tbRow[tbCol].Text = sTB;       // Zeile Eintragen
// Summe bilden, falls Summenspalte
                        if (bSumme)
                        {
                            foreach (String s in sSumme)
                            {
                                if (dgc.Header.ToString() == s)
                                {
                                    // The cell text is parsed directly with BetragWert. The
                                    // all-rows printer strips other characters first with
                                    // RemoveAlpha.
                                    dSumme[ColPlus] += Procs.MibelixProcs.BetragWert(sTB);
                                    break;
                                }
                            }
                        }
                        tbCol += 1;
                        ColPlus += 1;
                    }
                }
            }
            // The total rows are only added when sums were requested.
            if (bSumme)
                PrintSums(ref tb, sSumme, dSumme);
        }

        ///<summary> Schreibt alle Zeilen aus dem Grid in die Detailzeile der Tabelle.
        ///Grids:  Kategorien
        ///        BUDItems
        ///        Umsaetze
        ///        Konten
        ///        Buchungen
        ///        Skontoliste
        ///</summary>
        private static void PrintAllRows(ref Table tb, String [] sSumme)
        {
            // Walks every row of mTable by index and hands that index to GetDruckText, which reads
            // mGrid.Items at the same index. This expects the grid items to be in the same order
            // and number as the table rows.
            Double[] dSumme;

            Boolean bSumme = sSumme.Length > 0;
            int ColPlus = 0;

            if (bSumme)
            {
                foreach (DataGridColumn dgc in _mSorted)
                {
                    if (dgc.Header.ToString() == "Status")
                        continue;
                    if (dgc.Header.ToString() == "Legende")
                        continue;
                    if (dgc.ToString().IndexOf("CheckBoxColumn") > -1)
                        continue;
                    if (dgc.Visibility == Visibility.Visible)
                    {
                        ColPlus += 1;
                    }
                }
            }
            dSumme = new Double[ColPlus];       // Array erzeugen in der Größe der zu druckenden Columns.

            for (int i = 0; i < mTable.Rows.Count; i++)
            {
                TableRow tbRow = tb.Rows.Add();
                int tbCol = 0;
                ColPlus = 0;
                foreach (DataGridColumn dgc in _mSorted)
                {
                    if (dgc.Header.ToString() == "Status")
                        continue;
                    if (dgc.Header.ToString() == "Legende")
                        continue;
                    if (dgc.ToString().IndexOf("CheckBoxColumn") > -1)
                        continue;
                    if (dgc.Visibility == Visibility.Visible)
                    {
// Für jede Spalte den String ermitteln
// Im Grid sind die Spalten nicht immer sortiert, also rausfinden wo die Daten herkommen
                        String sTB = GetDruckText(i, tbCol, dgc);
                        tbRow[tbCol].Text = sTB;       // Zeile Eintragen
// Summe bilden, falls Summenspalte
                        if (bSumme)
                        {
                            foreach (String s in sSumme)
                            {
                                if (dgc.Header.ToString() == s)
                                {
                                    // Keeps only digits, separators and signs before parsing. For
                                    // example, "1.234,50 EUR" becomes "1.234,50".
                                    String s1 = RemoveAlpha(sTB);
                                    dSumme[ColPlus] += Procs.MibelixProcs.BetragWert(s1);
                                    break;
                                }
                            }
                        }
                        tbCol += 1;
                        ColPlus += 1;
                    }
                }
            }
            if (bSumme)
                PrintSums(ref tb, sSumme, dSumme);
        }
        ///<summary> Schreibt die markierten Zeilen aus dem Grid in die Detailzeile der Tabelle.
        /// Bei bSelect= true, werden nur die selektierten drucken.
        /// Aktuell nur Markierung des ersten Grids !
        /// Grid:   Umsaetze (Vorschau)</summary>
        private static void PrintSelectedRowsUmsVorschau(ref Table tb, String[] sSumme)
        {
            Double[] dSumme;
            Boolean bSumme = sSumme.Length > 0;
            int ColPlus = 0;

            if (bSumme)
            {
                // Like the other row printers, this count skips Status, Legende and checkbox
                // columns.
                foreach (DataGridColumn dgc in _mSorted)
                {
                    if (dgc.Header.ToString() == "Status")
                        continue;
                    if (dgc.Header.ToString() == "Legende")
                        continue;
                    if (dgc.ToString().IndexOf("CheckBoxColumn") > -1)
                        continue;
                    if (dgc.Visibility == Visibility.Visible)
                    {
                        ColPlus += 1;
                    }
                }
            }
            // Sized like the other row printers; the inner loop resets ColPlus per row so it
            // matches the table column index.
            dSumme = new Double[ColPlus];       // Array erzeugen in der Größe der zu druckenden Columns.            

            foreach (int i in mSelRows)
            {
                TableRow tbRow = tb.Rows.Add();
                int tbCol = 0;
                String sHeader="";
                ColPlus = 0;
                foreach (DataGridColumn dgc in _mSorted)
                {
                    if (dgc.Header.ToString() == "Status")
                        continue;
                    if (dgc.Header.ToString() == "Legende")
                        continue;
                    if (dgc.ToString().IndexOf("CheckBoxColumn") > -1)
                        continue;
                    if (dgc.Visibility == Visibility.Visible)
                    {
// Für jede Spalte den String ermitteln
// Im Grid sind die Spalten nicht immer sortiert, also rausfinden wo die Daten herkommen
                        String sTB = GetDruckText(i, tbCol, dgc);
                        tbRow[tbCol].Text = sTB;       // Zeile Eintragen
                        // Any minus sign in the text of a Saldo or Betrag cell turns it red. For
                        // example, "-12,50" is colored and "12,50" is not.
                        if (mFarbig)
                        {
                            sHeader = dgc.Header.ToString();
                            if (sHeader == "Saldo" || sHeader == "Betrag")
                            {
                                if (sTB.IndexOf("-") > -1)
                                    tbRow[tbCol].FontColor = COLOR_SALDO_ROT;
                            }
                        }

                        if (bSumme)
                        {
                            foreach (String s in sSumme)
                            {
                                if (dgc.Header.ToString() == s)
                                {
                                    dSumme[ColPlus] += Procs.MibelixProcs.BetragWert(sTB);
                                    break;
                                }
                            }
                        }
                        tbCol += 1;
                        ColPlus += 1;
                    }
                }
            }
            if (bSumme)
                PrintSums(ref tb, sSumme, dSumme);
        }
        ///<summary> Schreibt alle Zeilen aus dem Grid in die Detailzeile der Zielzeile.
        /// Grid:   Umsaetze (Vorschau)</summary>
        private static void PrintAllRowsUmsVorschau(ref Table tb, String[] sSumme)
        {
            Double[] dSumme;
            Boolean bSumme = sSumme.Length > 0;
            int ColPlus = 0;

            if (bSumme)
            {
                foreach (DataGridColumn dgc in _mSorted)
                {
                    if (dgc.Header.ToString() == "Status")
                        continue;
                    if (dgc.Header.ToString() == "Legende")
                        continue;
                    if (dgc.ToString().IndexOf("CheckBoxColumn") > -1)
                        continue;
                    if (dgc.Visibility == Visibility.Visible)
                    {
                        ColPlus += 1;
                    }
                }
            }
            dSumme = new Double[ColPlus];       // Array erzeugen in der Größe der zu druckenden Columns.

            // Prints every table row without coloring; only the selected-row variant applies the
            // red color.
            for (int i = 0; i < mTable.Rows.Count; i++)
            {
                TableRow tbRow = tb.Rows.Add();
                int tbCol = 0;
                ColPlus = 0;
                foreach (DataGridColumn dgc in _mSorted)
                {
                    if (dgc.Header.ToString() == "Status")
                        continue;
                    if (dgc.Header.ToString() == "Legende")
                        continue;
                    if (dgc.ToString().IndexOf("CheckBoxColumn") > -1)
                        continue;
                    if (dgc.Visibility == Visibility.Visible)
                    {
// Für jede Spalte den String ermitteln
// Im Grid sind die Spalten nicht immer sortiert, also rausfinden wo die Daten herkommen
                        String sTB = GetDruckText(i, tbCol, dgc);
                        tbRow[tbCol].Text = sTB;       // Zeile Eintragen
// Summe bilden, falls Summenspalte
                        if (bSumme)
                        {
                            foreach (String s in sSumme)
                            {
                                if (dgc.Header.ToString() == s)
                                {
                                    String s1 = RemoveAlpha(sTB);
                                    dSumme[ColPlus] += Procs.MibelixProcs.BetragWert(s1);
                                    break;
                                }
                            }
                        }
                        tbCol += 1;
                        ColPlus += 1;
                    }
                }
            }
            if (bSumme)
                PrintSums(ref tb, sSumme, dSumme);
        }        
        
        /// <summary>
        /// Appends an empty spacer row, then a total row with "Gesamtsumme" in column 0 and the
        /// formatted total in each other column.
        /// </summary>
        private static void PrintSums(ref Table tb, String[] sSumme, Double[] dSumme)
        {
            TableRow tbRow = tb.Rows.Add();
// Leerzeile
            tbRow = tb.Rows.Add();
            tbRow[0].Font = eFont.TableHeaderCell;
            tbRow[0].Text = "Gesamtsumme";
            int spp = -1;
            foreach (double ds in dSumme)
            {
                // Pre-increment makes spp the index of the current total. The total at index 0 is
                // skipped because that cell holds the label.
                if (++spp == 0)     // Skip Spalte 0
                    continue;
                // A total of exactly 0 leaves the cell empty. This covers columns not named in
                // sSumme and summed columns that net to zero. For example, totals {0, 12.5, 0}
                // print only the middle value.
                if (ds == 0)
                {
                    tbRow[spp].Text = "";
                    continue;
                }
                tbRow[spp].Font = eFont.TableHeaderCell;
                tbRow[spp].Text = Procs.MibelixProcs.FormatBetragOut(ds);
            }
        }
        #endregion Ende Methoden für Druck von Grids

		#region Methoden für Kontendruck
        ///<summary> Druckt die KontenÜbersicht mit Gruppierung</summary>
        ///<param name = "konten"> Zu druckende Kontenliste.</param>
        ///<param name = "lColumns"> Spaltenbreiten aus der Konfiguration</param>
        ///<param name = "BlockHeader"> String für den Funktionsheader [Titel, Datum]</param>
        ///<param name = "Header"> max. 5-zeiliger Header, Ergängzung</param>
        ///<param name = "Footer"> max. 5-zeiliger Footer</param>
        ///<param name = "Summe"> Zielspaltenüberschrift für Summe</param>
        public static void DruckKontenGruppiert(DataGrid grid, DruckOptionen opt, Konten konten, List<GridColumn> lColumns,
            String[] BlockHeader, String[] Header, String[] Footer, String[] Summe)
        {
            // Prints every account in konten in list order. Subtotal rows and the row named
            // "Gesamtsaldo" appear in bold, and no closing row is added.
            PrintDirector pd = new PrintDirector();
// Fehler abfangen
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
// Zuerst alles initialisieren
                mFirstColWidth = 0;
                mLastGridWidth = 0;
                mGrid = grid;
                mKonten = konten;
                mlColumns = lColumns;

                Mibelix.Banco.Print.Print p = new Mibelix.Banco.Print.Print();
                Mibelix.Banco.Print.Drawing.Table tb = new Mibelix.Banco.Print.Drawing.Table();
                if (BlockHeader == null) BlockHeader = new string[] { "", "" };
                if (BlockHeader.Length < 2) BlockHeader = new string[] { BlockHeader[0], "" };
                if (Header == null) Header = new string[] { "" };
                if (Footer == null) Footer = new string[] { "" };
                if (Summe == null) Summe = new string[] { };
                _opt = opt;                // Druckoptionen

                //Drucken:
                PrintInit(out p, out pd);            // Initialisieren
                pd.EnabelLog = true;

                pd.Landscape = opt.Querformat;
                if (Header.Length != 0)
                    PrintHeader(pd, Header, false);   // drucken
                if (Footer.Length != 0)
                    PrintFooter(pd, Footer);   // drucken

                Block bl = pd.NewBlock("Tabelle", "1");
                tb = pd.CreateTable(1);
                tb.AutoRowHeight = true;

                double Saldo = 0;
 
                // Tabelle erzeugen
                InitColumnsKonten(ref tb, pd.Landscape);
                // The four cells per row match the four columns InitColumnsKonten creates: name,
                // date, balance and currency.
                TableRow tbRow;
                foreach (clsKonto ko in mKonten)
                {
                    tbRow = tb.Rows.Add();
                    tbRow[0].Text = ko.Kontoname;
					// The account's Stand value is turned into a printable date with
					// ConvHbci2DateString; SaldoShow supplies the displayed balance.
					tbRow[1].Text = Procs.MibelixProcs.ConvHbci2DateString(ko.Stand);
					tbRow[2].Text = Procs.MibelixProcs.FormatBetragOut(ko.SaldoShow);
					tbRow[3].Text = ko.Währung;
                    Saldo += ko.Saldo;

 					// All four cells of subtotal and grand-total rows use the table header font.
 					if (ko.isZWSumme || ko.Kontoname== "Gesamtsaldo")
					{
 						for (int i = 0; i < 4; i++)			
 							tbRow[i].Font = eFont.TableHeaderCell;	
					}
               }

               bl.AddTable(tb);
                p.ShowPreview(pd);
                Mouse.OverrideCursor = null;

            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                if (String.IsNullOrEmpty(pd.LogEntries))
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\n\r\n" + ex.ToString(), "QuasaNo:DruckKonten");
                }
                else
                {
                    Procs.MibelixProcs.SetClipboardText(pd.LogEntries);
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\nProtokoll:\r\nDas erweiterte Protokoll befindet sich in der Zwischenablage. Bitte dieses bei Bedarf dem Support zukommen lassen. \r\n\r\n" + ex.ToString(), "QuasaNo:DruckKonten");
                }
            }
        }

        ///<summary> Druckt die Kontenübersicht mit Gruppierung</summary>
        ///<param name = "konten"> Zu druckende Kontenliste.</param>
        ///<param name = "lColumns"> Spaltenbreiten aus der Konfiguration</param>
        ///<param name = "BlockHeader"> String für den Funktionsheader [Titel, Datum]</param>
        ///<param name = "Header"> max. 5-zeiliger Header, Ergängzung</param>
        ///<param name = "Footer"> max. 5-zeiliger Footer</param>
        ///<param name = "Summe"> Zielspaltenüberschrift für Summe</param>
        public static void DruckKonten(DataGrid grid, DruckOptionen opt, Konten konten, List<GridColumn> lColumns,
            String[] BlockHeader, String[] Header, String[] Footer, String[] Summe)
        {
            // Prints only the accounts flagged isSumme and closes with a bold Gesamtsaldo row.
            PrintDirector pd = new PrintDirector();
// Fehler abfangen
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
// Zuerst alles initialisieren
                mFirstColWidth = 0;
                mLastGridWidth = 0;
                mGrid = grid;
                mKonten = konten;
                mlColumns = lColumns;

                Mibelix.Banco.Print.Print p = new Mibelix.Banco.Print.Print();
                Mibelix.Banco.Print.Drawing.Table tb = new Mibelix.Banco.Print.Drawing.Table();
                if (BlockHeader == null) BlockHeader = new string[] { "", "" };
                if (BlockHeader.Length < 2) BlockHeader = new string[] { BlockHeader[0], "" };
                if (Header == null) Header = new string[] { "" };
                if (Footer == null) Footer = new string[] { "" };
                if (Summe == null) Summe = new string[] { };
                _opt = opt;                // Druckoptionen

                //Drucken:
                PrintInit(out p, out pd);            // Initialisieren
                pd.EnabelLog = true;

                pd.Landscape = opt.Querformat;
                if (Header.Length != 0)
                    PrintHeader(pd, Header, false);   // drucken
                if (Footer.Length != 0)
                    PrintFooter(pd, Footer);   // drucken

                Block bl = pd.NewBlock("Tabelle", "1");
                tb = pd.CreateTable(1);
                tb.AutoRowHeight = true;
 
                double Saldo = 0;
 
                // Tabelle erzeugen
                InitColumnsKonten(ref tb, pd.Landscape);
                TableRow tbRow;
                foreach (clsKonto ko in mKonten)
                {
                    // Entries without isSumme are left out of both the table and the closing
                    // total.
                    if (!ko.isSumme)
                        continue;

                    tbRow = tb.Rows.Add();
					tbRow[0].Text = ko.Kontoname;
					tbRow[1].Text = Procs.MibelixProcs.ConvHbci2DateString(ko.Stand);
					tbRow[2].Text = Procs.MibelixProcs.FormatBetragOut(ko.SaldoShow);
					tbRow[3].Text = ko.Währung;
					Saldo += ko.Saldo;
               }

                // Summe bilden
               tbRow = tb.Rows.Add();
               // The closing total adds up each printed account's Saldo, not the SaldoShow value
               // shown in its row, and its currency is always the fixed text EUR.
               for (int i = 0; i < 4; i++)
					tbRow[i].Font = eFont.TableHeaderCell;
               tbRow[0].Text = "Gesamtsaldo:";
               tbRow[1].Text = "";
               tbRow[2].Text = Procs.MibelixProcs.FormatBetragOut(Saldo);
               tbRow[3].Text = "EUR";

                bl.AddTable(tb);
                p.ShowPreview(pd);
                Mouse.OverrideCursor = null;

            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                if (String.IsNullOrEmpty(pd.LogEntries))
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\n\r\n" + ex.ToString(), "QuasaNo:DruckKontenGruppiert");
                }
                else
                {
                    Procs.MibelixProcs.SetClipboardText(pd.LogEntries);
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\nProtokoll:\r\nDas erweiterte Protokoll befindet sich in der Zwischenablage. Bitte dieses bei Bedarf dem Support zukommen lassen. \r\n\r\n" + ex.ToString(), "QuasaNo:DruckKontenGruppiert");
                }
            }
        }

        /// <summary>
        /// Lays out grid columns 1 to 3 plus a fixed currency column; grid column 0 is not printed.
        /// This requires a grid with at least four columns.
        /// </summary>
        private static void InitColumnsKonten(ref Table tb, Boolean Landscape)
        {
            TableColumn tc;
// Ermittlung des Divisor zum Ermitteln der spaltenbreite im Druck:
            Double dColSumme = 50;                // Summe der Spaltenbreiten 
            Double dLenFaktor = 0;               // Divisor
            int width = (Landscape ? Q_WIDTH : H_WIDTH); // Breite der Tabelle

            for (int i = 1; i < 4; i++)
            {
                dColSumme += mGrid.Columns[i].ActualWidth;
            }

            dLenFaktor = width / dColSumme;
            DataGridColumn dgc;
            dgc = mGrid.Columns[1];
            tc = tb.Columns.Add(dgc.Header.ToString(), dgc.Header.ToString(), (Int32)(dgc.ActualWidth * dLenFaktor), Mibelix.Banco.Print.eHorizontalAlignment.Left, Mibelix.Banco.Print.eVerticalAlignment.Center);
            dgc = mGrid.Columns[2];
            // The date column is centered and the balance column is right aligned.
            tc = tb.Columns.Add(dgc.Header.ToString(), dgc.Header.ToString(), (Int32)(dgc.ActualWidth * dLenFaktor), Mibelix.Banco.Print.eHorizontalAlignment.Center, Mibelix.Banco.Print.eVerticalAlignment.Center);
            dgc = mGrid.Columns[3];
            tc = tb.Columns.Add(dgc.Header.ToString(), dgc.Header.ToString(), (Int32)(dgc.ActualWidth * dLenFaktor), Mibelix.Banco.Print.eHorizontalAlignment.Right, Mibelix.Banco.Print.eVerticalAlignment.Center);
			tc = tb.Columns.Add("", "", (Int32)(50 * dLenFaktor), Mibelix.Banco.Print.eHorizontalAlignment.Left, Mibelix.Banco.Print.eVerticalAlignment.Center );
        }
        #endregion Methoden für Kontendruck

        #region Methoden für Umsaetze
        ///<summary> Druckt die Dialogdaten des UmsatzGrids.
        ///<param name="grid"> Grids, aus dem die Texte zusammengestellt werden.</param>
        ///<param name="Table"> Datatable, aus dem das Grid gefüllt wurde.</param>
        ///<param name="opt"> Optionen für den Druck.</param>
        ///<param name="selRows"> Zu druckende Zeilen aus dem Grid.</param>
        ///<param name="lColumns"> Spaltenbreiten aus der Konfiguration</param>
        ///<param name="BlockHeader"> String für den Funktionsheader [Titel, Datum]</param>
        ///<param name="Header"> max. 5-zeiliger Header, Ergängzung</param>
        ///<param name="Footer"> max. 5-zeiliger Footer</param>
        ///<param name="Summe"> Zielspaltenüberschrift für Summe</param>
        public static void DruckUms(DataGrid grid, Umsaetze _umsaetze, DataTable Table, DruckOptionen opt, List<int> selRows, List<GridColumn> lColumns,
            String[] BlockHeader, String[] Header, String[] Footer, String[] Summe, Boolean bUmsAbsteigend)
        {
            // Transaction print. Rows come from mUmsaetze, mapped through the grid items when a
            // table is given. opt.Saldo decides whether the Saldo column and the opening balance
            // are printed. bUmsAbsteigend reverses the row order when all rows are printed.
            PrintDirector pd = new PrintDirector();
// Fehler abfangen
            try
            {
                UmsAbsteigend = bUmsAbsteigend;
                Mouse.OverrideCursor = Cursors.Wait;
// Zuerst alles initialisieren
                mFirstColWidth = 0;
                mLastGridWidth = 0;
                // Column positions from the previous transaction print are cleared, so -1 again
                // means "not printed" until GetUmsPrintTable finds them.
                SollColumn      = -1;
                HabenColumn     = -1;
                BetragColumn    = -1;

                mGrid = grid;
                mUmsaetze = _umsaetze;
                mSelRows = selRows;
                mlColumns = lColumns;
                mTable = Table;
                // Without a table the transactions are counted directly; with a table the grid's
                // item count is used, and each item's RowNumber is mapped later.
                if (mTable == null)
                    UmsCount = _umsaetze.Count;
                else
                    UmsCount = mGrid.Items.Count;

                Mibelix.Banco.Print.Print p = new Mibelix.Banco.Print.Print();
                Mibelix.Banco.Print.Drawing.Table tb = new Mibelix.Banco.Print.Drawing.Table();
                // Unlike the other entry points, empty arrays are normalized here too. An empty
                // BlockHeader becomes two empty strings and a single title gets an empty second
                // part.
                if (BlockHeader == null || BlockHeader.Length == 0) BlockHeader = new string[] { "", "" };
                if (BlockHeader.Length == 1) BlockHeader = new string[] { BlockHeader[0], "" };
                if (Header == null || Header.Length == 0) Header = new string[] { "" };
                if (Footer == null|| Footer.Length == 0) Footer = new string[] { "" };
                if (Summe == null || Summe.Length == 0) Summe = new string[] { };
                _opt = opt;                // Druckoptionen

                //Drucken:
                PrintInit(out p, out pd);            // Initialisieren
                pd.EnabelLog = true;

                pd.Landscape = opt.Querformat;
                if (Header.Length != 0)
                    PrintHeader(pd, Header);   // drucken
                if (Footer.Length != 0)
                    PrintFooter(pd, Footer);   // drucken

                MibelixSerializer ser = MibelixOption.Serializer;
                mFarbig = ser.CurUser.Option.Flag.DruckBetrFarbig;

                Block bl = pd.NewBlock("Tabelle", "1");
                tb = pd.CreateTable(1);
                if (!_opt.Einzeilig)
                    tb.AutoRowHeight = true;
    
// Gridspalten in sortierter Reihenfolge in Liste lesen
                _mSorted = mGrid.Columns.OrderBy(si => si.DisplayIndex).ToList();
                // opt.Saldo is passed as the switch for the Saldo column and the opening balance
                // row.
                tb = GetUmsPrintTable(pd, opt.Bereich == DruckBereich.Markierung, opt.Saldo);             // Tabelle im Block erzeugen

// Header und Footer in die Tabelle einsetzen
                bl.AddHeader(1, BlockHeader[0], BlockHeader[1]);
                bl.AddTable(tb);
                p.ShowPreview(pd);
                Mouse.OverrideCursor = null;

            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                if (String.IsNullOrEmpty(pd.LogEntries))
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\n\r\n" + ex.ToString(), "QuasaNo:DruckUms");
                }
                else
                {
                    Procs.MibelixProcs.SetClipboardText(pd.LogEntries);
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\nProtokoll:\r\nDas erweiterte Protokoll befindet sich in der Zwischenablage. Bitte dieses bei Bedarf dem Support zukommen lassen. \r\n\r\n" + ex.ToString(), "QuasaNo:DruckUms");
                }
            }
        }

        ///<summary> Tabelle erzeugen, drucken und PrintTable zurückgeben</summary>
        private static Table GetUmsPrintTable(PrintDirector pd, Boolean Selected, Boolean Saldo)
        {
            Table tb = pd.CreateTable(1);
                
            // Column layout comes first so mMaxColumnWidth is known before any label or sum row is
            // placed.
            InitUmsColumns(ref tb, pd.Landscape, Saldo);
// Sollte eine andere Reihenfolge der Spalten als default gewählt sein,
            // um drüberholen, welchen Spalten Soll und Betrag sind.
            int ColPlus = 0;
            // ColPlus counts every column, including hidden ones, so the positions found here are
            // _mSorted indices. PrintUmsRow replaces them with printed positions. The scan ensures
            // Soll and Haben are no longer -1 before the first row, so a Betrag column left of
            // them does not add to the totals as well.
            foreach (DataGridColumn dgc in _mSorted)
            {
                if (dgc.Visibility == Visibility.Visible)
                {
                    switch (dgc.Header.ToString())
                    {
                        case "Soll":
                            SollColumn      = ColPlus;
                            break;
                        case "Haben":
                            HabenColumn     = ColPlus;
                            break;
                        case "Betrag":
                            BetragColumn    = ColPlus;
                            break;
                    }
                }
                ColPlus += 1;
            }
            if (Selected)
                PrintSelectedUmsRows(ref tb, Saldo);
            else
                PrintAllUmsRows(ref tb, Saldo);

            return tb;
        }

        ///<summary> Spaltenbreite der Tabelle initialisieren: Die Spaltenbreiteninformation des DGs
        /// auf die Tabelle übertragen.</summary>
        /// <param name="tb"> Einzufügender Block</param>
        /// <param name="Landscape"> True= Querformat</param>
		private static void InitUmsColumns(ref Table tb, Boolean Landscape, Boolean Saldo)
        {
            // In the first pass, this collects the printable columns and widens narrow date and
            // amount columns. In the second pass, it adds the table columns with their scaled
            // widths and records the widest one.
            TableColumn tc;
// Ermittlung des Divisor zum Ermitteln der spaltenbreite im Druck:
            Double dWidthSumme = 0;              // Summe der Spaltenbreiten
            Double dColSumme = 0;                // Breite der aktuellen Spalte
            Double dLenFaktor = 0;               // Divisor
            Double dMaxColumnWidth = 0;          // Breite der breitesten Spalte um je nach Ausrichtung eine Zeile dort einzufügen
            String sHeader = "";
            Double ExtraWidth = 0;              // Verdrängte Breite (bei Versuch Datumsspalten etc zu verkleinern)
            int width = (Landscape ? Q_WIDTH : H_WIDTH); // Breite der Tabelle
            List<int> colnum = new List<int>();
            List<Double> colwidth = new List<Double>();

            foreach (DataGridColumn dgc in _mSorted)
            {
                if (dgc.Visibility == Visibility.Visible)
                {
                    sHeader = dgc.Header.ToString();
                    // These three exclusions must match PrintUmsRow's, or the cells would shift
                    // against the table columns.
                    if (!Saldo && sHeader == "Saldo")
                        continue;
// bei UserControls die Spaltenlänge ermittel.
                    if (sHeader.IndexOf("StackPanel") > 0)
                        continue;

// Spalte mit "" nicht drucken
                    if (sHeader.Length == 0)
                        continue;

                    dColSumme = dgc.ActualWidth;
                    // Widening adds to the sum, so every other column gets a smaller share of the
                    // page.
                    if (sHeader == "Buchung" || sHeader == "Wert")
                    {
// Wenn zu klein, mindest Breite feststellenund man so viel von Extra-Faktor wegnehmen
                        if (dColSumme < DATE_MINWIDTH)
                        {
                            ExtraWidth += (DATE_MINWIDTH - dColSumme);
                            dColSumme  = DATE_MINWIDTH;
                        }
                    }
                    else if (sHeader == "Betrag" || sHeader == "Saldo" || sHeader == "Haben" || sHeader == "Soll")
                    {
                        if (dColSumme < BETRAG_MINWIDTH)
                        {
                            ExtraWidth += (BETRAG_MINWIDTH - dColSumme);
                            dColSumme = BETRAG_MINWIDTH;
                        }
                    }
                    dWidthSumme += dColSumme;            //Aktuelle Summe der breiten, um dann nach Summe identisch aufzuteilen.
                    colnum.Add(dgc.DisplayIndex);   // Speichern, um Breitenarrays aufzubauen
                    colwidth.Add(dColSumme);
                }
            }

            // Example: portrait 1800 with Buchung 120 widened to 180, Name 400 and Betrag 140
            // widened to 180 gives a sum of 760 and a factor of about 2.37, so the printed widths
            // are about 426, 947 and 426.
            dLenFaktor = width / dWidthSumme;

            int ind = 0;
            foreach (DataGridColumn dgc in _mSorted)
            {
                if (dgc.Visibility == Visibility.Visible)
                {
                    sHeader = dgc.Header.ToString();
                    if (!Saldo && sHeader == "Saldo")
                    {
                        mColFlags.Add(0);        // nicht sichtbare Columns nicht Drucken
                        continue;
                    }
// bei UserControls die Spaltenlänge ermittel.
                    if (sHeader.IndexOf("StackPanel") > 0)
                    {
                        mColFlags.Add(0);        // nicht sichtbare Columns nicht Drucken
                        continue;
                    }

// Spalte mit "" nicht drucken
                    if (sHeader.Length == 0)
                    {
                        mColFlags.Add(0);        // nicht sichtbare Columns nicht Drucken
                        continue;
                    }

                    // The cast truncates the stored grid width before it is multiplied, and ind
                    // follows the order of the first pass.
                    dColSumme = (int)colwidth[ind] * dLenFaktor;

                    ind += 1;
                    // After incrementing, ind < Count is false for the last printed column, so the
                    // last column can never become the label column. Ties keep the earlier column.
                    if (dMaxColumnWidth < dColSumme && ind < colwidth.Count)
                    {
                        dMaxColumnWidth = dColSumme;
                        mMaxColumnWidth = ind - 1;      // Da Ind aktueller Wert ist, wird er erst am Ende inkrementiert
                    }

                    // Alignment comes from the column configuration, and the result is left
                    // aligned when no entry matches.
                    tc = tb.Columns.Add(dgc.Header.ToString(), dgc.Header.ToString(), (Int32)dColSumme, GetAlignment(dgc.Header.ToString()), Mibelix.Banco.Print.eVerticalAlignment.Center);
                    foreach (GridColumn gr in mlColumns)
                    {
                        if (gr.Name == dgc.Header.ToString())
                        {
                            // the column's Type, as InitColumns stores it: GetDruckText prints type 1 as a date
                            mColFlags.Add(gr.Type);
                            break;
                        }
                    }
                }
            }                
        }


        ///<summary> Schreibt die markierten Zeilen aus dem Grid in die Dettailzeile der Zielzeile.
        /// Nur für Umsaetze</summary>
        private static void PrintSelectedUmsRows(ref Table tb, Boolean Saldo)
        {
            // The grid items are cast to MibelixUmsatz; a selected row is looked up by its
            // IsSelected flag over all UmsCount items.
            Double[] dSumme = new Double[2];     // 0= Einnahmen, 1=Ausgaben; der Saldo kann errechnet werden und wird nicht gedruckt.

            // Selection printing uses the grid items' own IsSelected flags rather than mSelRows,
            // and it adds no opening balance row.
            MibelixUmsatz au;
            for (int i = 0; i < UmsCount; i++)
            {
                au = mGrid.Items[i] as MibelixUmsatz;
                if (!au.IsSelected)
                    continue;
// Zeile vom Grid übertragen
                TableRow tbRow = tb.Rows.Add();                
                // RowNumber maps the displayed item to its position in mUmsaetze, so the selection
                // prints in grid order.
                PrintUmsRow(ref tbRow, au.RowNumber, ref dSumme, Saldo);
            }
            PrintUmsSums(ref tb, dSumme);
        }

        ///<summary> Schreibt alle Zeilen aus dem Grid in die Dettailzeile der Zielzeile.
        /// Nur für Umsaetze</summary>
        private static void PrintAllUmsRows(ref Table tb, Boolean Saldo)
        {
            // Index 0 collects income and index 1 collects expenses. PrintUmsRow adds to both, and
            // PrintUmsSums prints them as absolute values.
            Double[] dSumme = new Double[2];     // 0= Einnahmen, 1=Ausgaben; der Saldo kann errechnet werden und wird nicht gedruckt.

            // The opening balance row is printed before the first transaction, so it leads the
            // table.
            if (Saldo)
                PrintUmsAnfangsssaldo(tb);
            if (UmsAbsteigend)
            {
                // Example: with UmsCount 3 the indices run 2, 1, 0.
                for (int i = UmsCount - 1; i > -1; i--)
                {
// Zeile vom Grid übertragen
                    TableRow tbRow = tb.Rows.Add();
                    // Without a table the loop index addresses mUmsaetze directly. Otherwise the
                    // grid item at that index supplies the RowNumber.
                    PrintUmsRow(ref tbRow, (mTable == null ? i : (mGrid.Items[i] as MibelixUmsatz).RowNumber), ref dSumme, Saldo);
                }
            }
            else
            {
                for (int i = 0; i < UmsCount; i++)
                {
// Zeile vom Grid übertragen
                    TableRow tbRow = tb.Rows.Add();
                    PrintUmsRow(ref tbRow, (mTable == null ? i : (mGrid.Items[i] as MibelixUmsatz).RowNumber), ref dSumme, Saldo);
                }
            }
            PrintUmsSums(ref tb, dSumme);
        }

        private static void PrintUmsAnfangsssaldo(Table tb)
        {
            // Takes the transaction at position 0, or the last one when descending, in mUmsaetze
            // order rather than grid order.
            int umspp = (UmsAbsteigend ? UmsCount - 1 : 0);
            MibelixUmsatz au = mUmsaetze[umspp] as MibelixUmsatz;
            TableRow tbRow = tb.Rows.Add();
            // The label goes into the widest column and the amount into the last table column. The
            // amount is the transaction's SaldoVor.
            tbRow[mMaxColumnWidth].Font = eFont.TableHeaderCell;
            tbRow[mMaxColumnWidth].Text = "Anfangssaldo";
            tbRow[tb.Columns.Count - 1].Font = eFont.TableHeaderCell;
            tbRow[tb.Columns.Count - 1].Text = Procs.MibelixProcs.FormatBetragOut(au.SaldoVor);
        }

        private static void PrintUmsRow(ref TableRow tbRow, int row, ref double[] dSumme, Boolean Saldo)
        {
            // ColPlus counts printed cells. The skips below match InitUmsColumns, so ColPlus
            // equals the table column index.
            int ColPlus = 0;
            MibelixUmsatz au = mUmsaetze[row] as MibelixUmsatz;


            // Headers not listed in the switch leave their cell empty but still advance ColPlus.
            foreach (DataGridColumn dgc in _mSorted)
            {
                if (dgc.Visibility== Visibility.Visible)
                {
// Bei UserControls nicht brucken
                    if (!Saldo && dgc.Header.ToString() == "Saldo")
                        continue;
                    if (dgc.Header.ToString().IndexOf("StackPanel") > 0)
                        continue;

// Spalte mit "" nicht drucken
                    if (dgc.Header.ToString().Length == 0)
                        continue;

                    switch (dgc.Header.ToString())
                    {
                        case "Buchung":
                            // Only the first eight characters are converted when the booking date
                            // is longer, so any trailing part is dropped from the printed date.
                            if (au.Buchungsdatum.Length > 8)
                                tbRow[ColPlus].Text = Procs.MibelixProcs.ConvHbci2DateString(au.Buchungsdatum.Substring(0, 8));
                            else
                                tbRow[ColPlus].Text = Procs.MibelixProcs.ConvHbci2DateString(au.Buchungsdatum);
                            break;
                        case "Wert":
                            tbRow[ColPlus].Text = Procs.MibelixProcs.ConvHbci2DateString(au.Wertstellungsdatum);
                            break;
                        case "Kategorie":
                            tbRow[ColPlus].Text = au.KatName;
                            break;
                        case "Name":
                            tbRow[ColPlus].Text = au.Name;
                            break;
                        case "Verwendungszweck":
                            tbRow[ColPlus].Text = au.Verwendungszweck;
                            break;
                        case "Notiz":
                            tbRow[ColPlus].Text = au.Notiz;
                            break;
                        case "Soll":
                            // With colored printing, Soll and Gebühr cells are always red,
                            // whatever their sign.
                            if (mFarbig)
                                tbRow[ColPlus].FontColor = COLOR_SALDO_ROT;
                            tbRow[ColPlus].Text = Procs.MibelixProcs.FormatBetragOut(au.Soll);
                            // A printed Soll column feeds the expense total and records its
                            // printed position, which switches off Betrag's contribution to
                            // expenses in later rows.
                            dSumme[1] += au.Soll;
                            SollColumn = ColPlus;
                            break;
                        case "Haben":
                            tbRow[ColPlus].Text = Procs.MibelixProcs.FormatBetragOut(au.Haben);
                            dSumme[0] += au.Haben;
                            HabenColumn = ColPlus;
                            break;
                        case "Gebühr":
                            if (mFarbig)
                                tbRow[ColPlus].FontColor = COLOR_SALDO_ROT;
                            tbRow[ColPlus].Text = Procs.MibelixProcs.FormatBetragOut(au.Gebuehr);
                            break;
                        case "Betrag":
                            tbRow[ColPlus].Text = Procs.MibelixProcs.FormatBetragOut(au.Betrag);
                            // Betrag adds to the totals only when no Soll or Haben column does.
                            // For example, Betrag -20 with SollColumn -1 adds -20 to expenses,
                            // which prints as 20. Betrag 0 counts as income.
                            if (au.Betrag < 0)
                            {
                                if (mFarbig)
                                    tbRow[ColPlus].FontColor = COLOR_SALDO_ROT;
                                if (SollColumn < 0)
                                    dSumme[1] += au.Betrag;
                            }
                            else
                                if(HabenColumn < 0)
                                    dSumme[0] += au.Betrag;
                            BetragColumn = ColPlus;
                            break;
                        case "Saldo":
                            // Unlike Soll, a Saldo cell is only red when the value is negative.
                            if (mFarbig && au.Saldo < 0)
                                tbRow[ColPlus].FontColor = COLOR_SALDO_ROT;
                            tbRow[ColPlus].Text = Procs.MibelixProcs.FormatBetragOut(au.Saldo);
                            break;
                        case "Währung":
                            tbRow[ColPlus].Text = au.Währung;
                            break;
                        case "Buchungstext":
                            tbRow[ColPlus].Text = au.Buchungstext;
                            break;
                        case "IBAN":
                            // The IBAN column prints the transaction's Kontonummer and the BIC
                            // column its BLZ_Konto.
                            tbRow[ColPlus].Text = au.Kontonummer;
                            break;
                        case "BIC":
                            tbRow[ColPlus].Text = au.BLZ_Konto;
                            break;
                        case "Primanota":
                            tbRow[ColPlus].Text = au.Primanota;
                            break;
                        case "EndToEndID":
                            tbRow[ColPlus].Text = au.EndToEndID;
                            break;
                    }
                    ColPlus += 1;
                }
            }
        }

        private static void PrintUmsSums(ref Table tb, double[] dSumme)
        {
            // The label normally goes into the widest column, but moves to column 0 when that
            // column holds one of the sum values.
            int Spp = mMaxColumnWidth;
            if (HabenColumn == mMaxColumnWidth || SollColumn == mMaxColumnWidth || BetragColumn == mMaxColumnWidth)  // Breiteste Spalte ist Summenspalte
                Spp = 0;
            // The first pass prints the Einnahmen row and the second the Ausgaben row; a zero
            // total skips its row entirely.
            for (int i = 0; i < 2; i++) // in Schleife 2 mal drucken
            {
                if (dSumme[i] == 0)
                    continue;
                TableRow tbr = tb.Rows.Add();
                tbr[Spp].Font = eFont.TableHeaderCell;
                tbr[Spp].Text = (i == 0 ? "Einnahmen" : "Ausgaben");
                for (int ii = 0; ii < tb.Columns.Count; ii++)
                {
                    if (ii == Spp)
                        continue;

                    // Soll shows only the expense total and is always red, even without colored
                    // printing. Haben shows only the income total. Betrag shows both, with
                    // expenses red only when colored.
                    if (ii == SollColumn && i== 1)      // Soll
                    {
                        tbr[ii].FontColor = COLOR_SALDO_ROT;       // Summe in Ausgabefarbe bei Soll
                        tbr[ii].Font = eFont.TableHeaderCell;
                        // Expense totals are negative sums, so Math.Abs prints them without a
                        // sign. For example, totals {150, -80} print 150 and 80.
                        tbr[ii].Text = Procs.MibelixProcs.FormatBetragOut(Math.Abs(dSumme[i]));
                    }
                    else if (ii == HabenColumn && i== 0)  // Haben
                    {
                        tbr[ii].Font = eFont.TableHeaderCell;
                        tbr[ii].Text = Procs.MibelixProcs.FormatBetragOut(Math.Abs(dSumme[i]));
                    }
                    else if (ii == BetragColumn)          // Betrag
                    {
                        if(i == 1 && mFarbig)
                            tbr[ii].FontColor = COLOR_SALDO_ROT;
                        tbr[ii].Font = eFont.TableHeaderCell;
                        tbr[ii].Text = Procs.MibelixProcs.FormatBetragOut(Math.Abs(dSumme[i]));
                    }
                        // alles andere leer.
                    else
                        tbr[ii].Text = "";
                }
            }
        }
        #endregion Ende Ums-Methoden

	    #region AuswertungenMethoden
        ///<summary> Druckt die gruppierten und Summenzeilen der Auswertungsgrids.
        ///<param name="grid"> Grids, aus dem die Texte zusammengestellt werden.</param>
        ///<param name="Table"> Datatable, aus dem das Grid gefüllt wurde.</param>
        ///<param name="opt"> Optionen für den Druck.</param>
        ///<param name="selRows"> Zu druckende Zeilen aus dem Grid.</param>
        ///<param name="lColumns"> Spaltenbreiten aus der Konfiguration</param>
        ///<param name="BlockHeader"> String für den Funktionsheader [Titel, Datum]</param>
        ///<param name="Header"> max. 5-zeiliger Header, Ergängzung</param>
        ///<param name="Footer"> max. 5-zeiliger Footer</param>
        ///<param name="Summe"> Zielspaltenüberschrift für Summe</param>
        public static void DruckAuswertung(DataGrid grid, Mibelix.Banco.Auswertung.AuswData ausw, DruckOptionen opt, List<int> selRows, List<GridColumn> lColumns,
            String[] BlockHeader, String[] Header, String[] Footer, String[] Summe)
        {
            // Evaluation print. The AuswData column count can exceed one page, so its columns are
            // printed in bands. Each band repeats column 0 followed by up to ColsPerPage-1 data
            // columns, and every band contains all data rows.
            PrintDirector pd = new PrintDirector();
// Fehler abfangen
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
// Zuerst alles initialisieren
                mFirstColWidth = 0;
                mLastGridWidth = 0;
                mGrid = grid;
                _ausw = ausw;
                mSelRows = selRows;
                mlColumns = lColumns;
                
                Mibelix.Banco.Print.Print p = new Mibelix.Banco.Print.Print();
                Mibelix.Banco.Print.Drawing.Table tb = new Mibelix.Banco.Print.Drawing.Table();
                if (BlockHeader == null) BlockHeader = new string[] { "", "" };
                if (BlockHeader.Length < 2) BlockHeader = new string[] { BlockHeader[0], "" };
                if (Header == null) Header = new string[] { "" };
                if (Footer == null) Footer = new string[] { "" };
                if (Summe == null) Summe = new string[] { };
                // The variant is stored before layout, because GetBreite, InitColumnsAuswertung
                // and AddDruckTableRowAuswertung all branch on it.
                Variante = ausw.Variante;
                mFarbig = MibelixOption.Serializer.CurUser.Option.Flag.DruckBetrFarbig;
                _opt = opt;                // Druckoptionen

				//Drucken:
                PrintInit(out p, out pd);            // Initialisieren
				pd.EnabelLog = true;

                pd.Landscape = opt.Querformat;
                if (Header.Length != 0)
                    PrintHeader(pd, Header);   // drucken
                if (Footer.Length != 0)
                    PrintFooter(pd, Footer);   // drucken

                Block bl = pd.NewBlock("Tabelle", "1");
                tb = pd.CreateTable(1);
                tb.AutoRowHeight = true;
    
                // Sollte mehr Ausgabe nötig sein, als auf eine Seite geht
                // Reserviert für druckseiten und spalten, früher wurden auch Zeile berücksichtigt.
                int RowsPerPage;
                int ColsPerPage;

// Spalten im Querformat anpassen:
                int maxcol = _ausw.cData.Columns;
                int c = 1;
                // Only the out values are used for the band layout: rows per page for the
                // page-break test and columns per page for the band width.
                int breite = GetBreite(out RowsPerPage, out ColsPerPage);
                bool bNewTable = true;
                bool bsonder = false;           // Für Sonderdruck, früher auch Zeilen, jetzt nur noch Spaltenweise.
                int actrow = 0;

                // Column 0 plus at least one data column per page, so c always advances.
                if (ColsPerPage < 2)
                    ColsPerPage = 2;
                // A band never claims more columns than exist.
                if (ColsPerPage > maxcol)
                    ColsPerPage = maxcol;

// Headerzeilen erzeugen

                InitColumnsAuswertung(ref tb, c, ColsPerPage);

                // Example: maxcol 10 and ColsPerPage 4 give bands starting at 1, 4 and 7, covering
                // columns 1-3, 4-6 and 7-9, and the loop stops when c reaches 10.
                while (c < maxcol)
                {
                    // Row r prints evaluation row r+1, so row 0 of the data is never printed as a
                    // row and the last one is.
                    for (int r = 0; r < _ausw.cData.Rows.Count - 1; r++)
                    {
                        // A new band starts at its first row; the first band uses the table laid
                        // out before the loop.
                        bNewTable = (r == 0 && c > 1);
// Zeilensprung vor Tabelle drucken
                        if (bsonder || bNewTable)
                        {
                            bl.AddTable(tb);
                            // The finished band's table goes into the block. A page break follows
                            // when the rows printed so far exceed the rows left on the page. For
                            // example, with 45 rows per page, 25 printed rows break (19 < 25)
                            // while 10 do not.
                            if (bsonder || (!bsonder && (RowsPerPage - actrow -1) < actrow))   // alten Block immer in den neuen Druck
                                bl.AddPageBreak();
                            else
                            {
                                tb = pd.CreateTable(1);
                                tb.AutoRowHeight = true;
// Für printing Spareingabe nach PrintRows
                                tb.Font = eFont.FooterAndHeader;
 
                                // When the next band fits on the same page, an empty one-column
                                // table of width 0 is added between the bands and the row count
                                // restarts.
                                TableColumn tc1 = tb.Columns.Add("", "", 0, Mibelix.Banco.Print.eHorizontalAlignment.Left, Mibelix.Banco.Print.eVerticalAlignment.Center);
                                bl.AddTable(tb);
                                actrow = 0;
                            }
                            tb = pd.CreateTable(1);
                            tb.AutoRowHeight = true;
// Für printing Spareingabe nach PrintRows
                            tb.Font = eFont.TableCell;

                            // Each band gets its own table whose columns are laid out for the band
                            // starting at c.
                            InitColumnsAuswertung(ref tb, c, ColsPerPage);
                        }

                        AddDruckTableRowAuswertung(ref tb, r, c, ColsPerPage);
                        actrow += 1;
                    }
                    c += ColsPerPage - 1;
                }
                // The last band's table is only added after the loop.
                bl.AddTable(tb);

                p.ShowPreview(pd);
                Mouse.OverrideCursor = null;

            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                if (String.IsNullOrEmpty(pd.LogEntries))
                {
					MessageBox.Show("Ein Fehler ist aufgetreten!\r\n\r\n" + ex.ToString(), "QuasaNo:DruckAuswertung");
				}
				else
				{
					Procs.MibelixProcs.SetClipboardText(pd.LogEntries);
                    MessageBox.Show("Ein Fehler ist aufgetreten!\r\nProtokoll:\r\nDas erweiterte Protokoll befindet sich in der Zwischenablage. Bitte dieses bei Bedarf dem Support zukommen lassen. \r\n\r\n" + ex.ToString(), "QuasaNo:DruckAuswertung");
				}
            }
        }

        private static void AddDruckTableRowAuswertung(ref Table tb, int Row, int ColStart, int ColsPerPage)
        {
            // Writes one evaluation row for the band starting at ColStart. Cell 0 holds the
            // indented label and cells 1 onwards hold the band's data columns. Rows with a
            // negative RowKey are bold throughout.
            String cMinus = "-------------------";
            TableRow tr = tb.Rows.Add();
            // The caller's row index is shifted by one, matching DruckAuswertung's loop bound.
            int ActLevel = _ausw.cData.Rows[Row+1].Outlinelevel;
// Kontenauswertung und Budgetauswertung Sondermodus:
            int Faktor = 0;             // Variable, die den Modus der Aufrufenden Auswertung kennzeichnet.
                                        // Für Spezielle Fälle, nachdem die Spalte aufgebaut wurde (EK/AK, Aufwand/Leistung)
                                        // werden nun mit Spaltenzählern pro Variante die Werte in die Tabelle 
                                        // geschrieben.

                                        // In der Kontenauswertung MUSS die 'Summe- Spalte die letzte sein.
                                        // In den anderen Auswertungen darf nur eine 'Summe'-Spalte
                                        // enthalten sein, welche die Letzte des druck ist.

            int Linecount = 0;        // Zählfeld, wenn alle Columns leer sind, wird es um 1 erhöht.
                                        // So können Zeilen im BT-Modus Summe= Ausgabe, ignoriert werden.
			if (ActLevel != 17 && ActLevel != 0)
                cMinus = "  ".PadLeft(ActLevel * 3, ' ') + "-- ";
            else
                cMinus = "";
            // Levels 0 and 17 get no prefix; other levels are indented by three spaces per level
            // before "-- ". For example, level 2 gives six spaces.
            tr[0].Text =  cMinus +  _ausw.Data(Row + 1, 0);

            if (_ausw.cData.Rows[Row + 1].RowKey < 0)
                tr[0].Font = eFont.TableHeaderCell;

            for (int c = ColStart; c < _ausw.cData.Columns; c++)
            {
                // The stop matches InitColumnsAuswertung, so a row never has more cells than its
                // band table has columns.
                if ((c - ColStart) >= ColsPerPage - 1)  // -1 wegen 1. Spalte bei jedem wieder anhängen.
                    return;
                if(_ausw.cData.Rows[Row + 1].RowKey < 0)
                    tr[(c - ColStart) + 1].Font = eFont.TableHeaderCell;

                switch (Variante)
                {
                    case Mibelix.Banco.Auswertung.Global.eVariante.Konten:
                    case Mibelix.Banco.Auswertung.Global.eVariante.Konten2:
                    case Mibelix.Banco.Auswertung.Global.eVariante.Budget:
                        // For these variants the grid column at Columns.Count - 2 is printed as a
                        // formatted amount, red when negative, while the others keep their raw
                        // text. In rows whose RowKey is -3, that cell stays empty.
                        if (c == mGrid.Columns.Count - 2)		// 2 Zeilen wenn "Summe"- druecken
                        {
                            if (_ausw.cData.Rows[Row + 1].RowKey == -3)
                                tr[(c - ColStart) + 1].Text = "";
                            else
                            {
                                tr[(c - ColStart) + 1].Text = Procs.MibelixProcs.FormatBetragOut(_ausw.Data(Row + 1, c));
                                if (mFarbig)
                                {
                                    if (Procs.MibelixProcs.BetragWert(_ausw.Data(Row + 1, c)) < 0)
                                        tr[(c - ColStart) + 1].FontColor = COLOR_SALDO_ROT;
                                }
                            }
                        }
                        else
                            tr[(c - ColStart) + 1].Text = _ausw.Data(Row + 1, c);
                        Faktor += 1;
                        if (String.IsNullOrEmpty(tr[(c - ColStart) + 1].Text.Trim()))
                            Linecount += 1;
                        break;
                        
                    default:
                        // Other variants format every data cell as an amount and color negative
                        // ones when colored printing is on.
                        tr[(c - ColStart) + 1].Text = Procs.MibelixProcs.FormatBetragOut(_ausw.Data(Row + 1, c));
                        if (mFarbig)
                        {
                            if (Procs.MibelixProcs.BetragWert(_ausw.Data(Row + 1, c)) < 0)
                                tr[(c - ColStart) + 1].FontColor = COLOR_SALDO_ROT;
                        }
                        break;

                }
            }
        }

        private static void InitColumnsAuswertung(ref Table tb, int ColStart, int ColsPerPage)
        {
            // Computes the band's column widths. The first band fixes the printed width of column
            // 0 and the band's grid width, and later bands scale by the same factor, so equal grid
            // widths print equally wide on every band.
            TableColumn tc;
// Ermittlung des Divisor zum Ermitteln der spaltenbreite im Druck:
            int ColCount = 1;                    // Anzuzeigende Spalten inkl. Spalte 0
            // Column 0 is repeated on every band, so its width is always part of the sum.
            Double dColSumme = mGrid.Columns[0].ActualWidth;                // Summe der Spaltenbreiten 
            Double width = (_opt.Querformat ? Q_WIDTH : H_WIDTH); // Breite der Tabelle
            Double dLenFaktor = 1;
            DataGridColumn dgc;

            // Sums the widths of up to ColsPerPage-1 grid columns from ColStart, the same columns
            // the second loop will add.
            for (int i = ColStart; i < mGrid.Columns.Count; i++)
            {
                if ((i - ColStart) >= ColsPerPage - 1)            // 2 Zeilen wenn "Summe"- druecken
                    break;
                dColSumme += mGrid.Columns[i].ActualWidth;
                ColCount += 1;
            }

            // Example (landscape): column 0 at 200 and three data columns at 100 give a sum of
            // 500. A full band keeps width 2700, so column 0 prints at 1080 and each data column
            // at 2700/500*100 = 540.
            if (mFirstColWidth == 0)
            {
                width *= ColCount / ColsPerPage;        // Auf der letzten Seite evtl weniger Spalten
                mFirstColWidth = mGrid.Columns[0].ActualWidth * width / dColSumme;
                mLastGridWidth = dColSumme;
            }
            else
            {
                // A shorter last band scales the page width by its grid width relative to the
                // first band. Continuing the example, a band with one data column has sum 300, so
                // width becomes 2700*300/500 = 1620 and the factor stays 5.4.
                if (ColCount < ColsPerPage)                 // letztes Grid
                    width *= dColSumme / mLastGridWidth;
                else                                        // Spaltenberechnung für Sonderdruck berichtigen, wenn mehrfacher Druck
                    width *= ColCount / ColsPerPage;
            }

// Initialisierung
            dgc = mGrid.Columns[0];
            String sHeader = GetColumnHeader(dgc);
            // Column 0 always uses the width fixed by the first band, whatever this band's factor
            // is.
            tc = tb.Columns.Add(sHeader, sHeader, (Int32)(mFirstColWidth), Mibelix.Banco.Print.eHorizontalAlignment.Left, Mibelix.Banco.Print.eVerticalAlignment.Center);

            dLenFaktor = width / dColSumme;

            for (int i = ColStart; i < mGrid.Columns.Count; i++)
			{
                if ((i - ColStart) >= ColsPerPage - 1)  // -1 wegen 1. Spalte bei jedem wieder anhängen.
                    return;

                dgc = mGrid.Columns[i];
                // Column für GridState abfangen:
				if (dgc.Header.ToString()== "RowData")
					continue;

                switch (Variante)
                {
                    case Mibelix.Banco.Auswertung.Global.eVariante.Konten:
                    case Mibelix.Banco.Auswertung.Global.eVariante.Konten2:
                    case Mibelix.Banco.Auswertung.Global.eVariante.Budget:
                        // For these variants the grid column at Columns.Count - 2 is right aligned
                        // like an amount and all others are left aligned; every other variant
                        // right aligns all data columns.
                        if (i == mGrid.Columns.Count - 2)  // -1 Summe Ausgehend von Backuptab
                            tc = tb.Columns.Add(dgc.Header.ToString(), dgc.Header.ToString(), (Int32)(dgc.ActualWidth * dLenFaktor), Mibelix.Banco.Print.eHorizontalAlignment.Right, Mibelix.Banco.Print.eVerticalAlignment.Center);
                        else
                            tc = tb.Columns.Add(dgc.Header.ToString(), dgc.Header.ToString(), (Int32)(dgc.ActualWidth * dLenFaktor), Mibelix.Banco.Print.eHorizontalAlignment.Left, Mibelix.Banco.Print.eVerticalAlignment.Center);
                        break;

                    default:
                        tc = tb.Columns.Add(dgc.Header.ToString(), dgc.Header.ToString(), (Int32)(dgc.ActualWidth * dLenFaktor), Mibelix.Banco.Print.eHorizontalAlignment.Right, Mibelix.Banco.Print.eVerticalAlignment.Center);
                        break;
                }
            }
        }
        #endregion AuswertungenMethoden

// Hilfsmethoden
        private static String GetColumnHeader(DataGridColumn dgc)
        {
            // A StackPanel header prints as its type name, so the caption is read from the panel's
            // second child when it is a TextBox, and is empty otherwise. Any other header is used
            // through ToString.
            if (dgc.Header.ToString().IndexOf("StackPanel") > 0)
            {
                StackPanel sp = dgc.Header as StackPanel;
                TextBox t = sp.Children[1] as TextBox;
                return t == null ? "" : t.Text;
            }
            else
                return dgc.Header.ToString();

        }

        private static int GetBreite(out int Rowspp, out int Colspp)
        {
            // Columns per page for the three account-type variants are 7 when the AWKontenEKAK
            // flag is set and 6 otherwise. Other variants count columns with GetColsPerPage. Rows
            // per page are 30 in landscape and 45 in portrait.
            int Breite = 0;
            if (Variante == Mibelix.Banco.Auswertung.Global.eVariante.Konten || Variante == Mibelix.Banco.Auswertung.Global.eVariante.Konten2 || Variante == Mibelix.Banco.Auswertung.Global.eVariante.Budget)
            {
                Colspp = (MibelixOption.GetFlag(MibelixOption.mibelixFlags.AWKontenEKAK) ? 7 : 6);     // Anzahl Columns pro Seite
                if (_opt.Querformat)
                {
                    Rowspp = 30;                                // Anzahl Rows pro Seite
                    Breite = 23 / (Colspp - 1);                 // Aufteilung Breite im Grid
                }
                else
                {
                    Rowspp = 45;                                // Anzahl Rows pro Seite
                    Breite = 14 / (Colspp - 1);                 // Aufteilung Breite im Grid
                }
            }
            else
            {
                Colspp = GetColsPerPage();
                if (_opt.Querformat)
                {
                    Rowspp = 30;                                // Anzahl Rows pro Seite
                    Breite = 23 / Colspp;                       // Aufteilung Breite im Grid
                }
                else
                {
                    Rowspp = 45;                                // Anzahl Rows pro Seite
                    Breite = 15 / Colspp;                       // Aufteilung Breite im Grid
                }
            }
            return Breite;
        }

        private static int GetColsPerPage()
        {
            // Counts grid columns in collection order until the visible widths add up to more than
            // 700 in landscape or 470 in portrait. The column crossing the limit is included, and
            // hidden columns count without adding width.
            Double dWidth = 0;
            int b = _opt.Querformat ? 10 : 7;                  // Max Spaltenbreite/1,5
            int ColCount = 0;                   // 1. Spalte --> 2. Queryformat höherer Faktor; 
            // Example (portrait): visible widths 300, 250 and 200 reach 550 at the second column,
            // so the result is 2. If the limit is never passed, the result is the full column
            // count.
            foreach (DataGridColumn dgc in mGrid.Columns)
            {
                ColCount += 1;
                if (dgc.Visibility == Visibility.Visible)
                {
                    dWidth += dgc.ActualWidth;
                    if (_opt.Querformat)
                    {
                        if (dWidth > 700)                   
                            break;
                    }
                    else
                    {
                        if (dWidth > 470)
                            break;
                    }
                }
            }
            if (ColCount == 0)      // Kein Grid nehmen, wo die letzten Columns nicht angezeigt werden
                ColCount = mGrid.Columns.Count;
            return ColCount;
        }


// Verschiedene Hilfsmethoden
        ///<summary> Ermittelt aus dem Grid die Werte bzw Texte der gewünschten Columns.
        ///<param name="row"> Zeilenwert im Originalgrid.</param>
        ///<param name="col"> Spaltenwert im Originalgrid.</param>
        ///<param name="dgc"> Spaltenobjekt des Originalgrids.</param></summary>
        private static String GetDruckText(int row, int col, DataGridColumn dgc)
        {
            // Content ermitteln. Bei TextBox Def null,darum separat.
            // ist UIElement sonst kein TextBlock.
            String rText = "";
            String cMinus = "-------------------";
            // GetCellContent gives null when the grid has not generated the cell, for example when
            // a row is scrolled out of view. The null branch reads the value from the bound item
            // or from mTable instead.
            FrameworkElement f1 = dgc.GetCellContent(mGrid.Items[row]);
// Spezialbehandlung für Controls
            Type ty = dgc.GetType();
            if(f1 == null)
            {
                // Without cell content the data column is looked up by header text, so the value
                // comes from the source column rather than the printed position.
                col = GetColumnFromItems(dgc.Header.ToString());
                // In Rechnungen mode the items are RowDef objects. Column 0 prints "gew." for
                // selected rows, and a merged row shows its MergedText in column 2.
                if (Global.gModus == MibelixGridBase.eModus.Rechnungen)
                {
                    RowDef rc = mGrid.Items[row] as RowDef;
                    if (col == 0)
                        rText = (rc.IsSelected ? "gew." : "");
                    else if (col == 2 && rc.IsMerged)   // Beschreibung im Header anzeigen
                        rText = rc.MergedText;
                    else
                        rText = mTable.Rows[row][col].ToString();
                }
                else
                {
					try
                    {                           
                        DataRowView dr = mGrid.Items[row] as DataRowView;
                        // This indexes mColFlags with the data column index, not the _mSorted
                        // position used in the TextBlock branch.
                        if (mColFlags[col] == 1)    // Datumsfeld
                            rText = Procs.MibelixProcs.ConvHbci2DateString(dr[col].ToString());
                        else
                            rText = dr[col].ToString();
                    }
					catch
					{
						// If reading the DataRowView fails, the same value is taken from mTable at
						// the same row and column.
						if (mColFlags[col] == 1)
							rText = Procs.MibelixProcs.ConvHbci2DateString(mTable.Rows[row][col].ToString());
						else
							rText = mTable.Rows[row][col].ToString();
					}
                }
            }
            else if (f1.GetType() == typeof(TextBlock))
            {
                TextBlock t1 = (TextBlock)f1;
                if (Global.gModus == MibelixGridBase.eModus.Rechnungen)
                {
                    RowDef r = mGrid.Items[row] as RowDef;
                    // Here the flag is looked up by the column's _mSorted position, which relies
                    // on InitColumns having added one flag per sorted column up to this one.
                    if (mColFlags[_mSorted.IndexOf(dgc)]== 1)
                        rText = Procs.MibelixProcs.ConvHbci2DateString(t1.Text);
                    else
                        rText = t1.Text;
                }
                else
                {
                    if (mColFlags[_mSorted.IndexOf(dgc)] == 1)
                        rText = Procs.MibelixProcs.ConvHbci2DateString(t1.Text);
                    else
                        rText = t1.Text;
                }
            }
            // Bildinformation fuer Status
            else if (dgc.Header.ToString() == "Status")
            {
                rText = "";
            }
            else if (dgc.Header.ToString() == "Sort")
            {
                // The stored value may be prefixed with a part ending in a colon; only the part
                // after the first colon is kept. When it parses as an integer it selects the text
                // from this row's item list, so "A:3" prints Items[3].
                CBColumnItems c = Global.CBItems[row];   
                DataRowView sort = (DataRowView)mGrid.Items[row];
                string[] s = sort.Row.ItemArray[col].ToString().Split(':');
                rText = (s.Length > 1 ? s[1] : sort.Row.ItemArray[col].ToString()) ; 
                Int32 si = 0;
                if (Int32.TryParse(rText, out si))
                {
                    rText = c.Items[si].ToString();
                }
            }
            else
            {
				try
				{
					// Here col is still the caller's printed-column position, so the RowDef's
					// Cells are read by that position.
					RowDef r = (RowDef)mGrid.Items[row];
					if (Global.gModus == MibelixGridBase.eModus.Rechnungen)
					{
						if (col == 0)
							rText = (r.IsSelected ? "gew." : "");
						else if (mColFlags[col] == 1)
							rText = Procs.MibelixProcs.ConvHbci2DateString(r.Cells[col].cell);
						else
							rText = r.Cells[col].cell;
					}
					else
					{
						rText = r.Cells[col].cell;
// Tiefenstufenanzeige:
						if (col == 0)
						{
							Int32 lvl = r.Level;
							// Column 0 gets the same level indentation as the evaluation rows:
							// none for levels 0 and 17, otherwise three spaces per level plus "--
							// ".
							if (lvl != 17 && lvl != 0)
								cMinus = "  ".PadLeft(lvl * 3, ' ') + "-- ";
							else
								cMinus = "";
							rText = cMinus + rText;
						}
					}
				}
				catch
				{
					// Any failure while reading the RowDef falls back to the table value at the
					// same row and column.
					rText = mTable.Rows[row][col].ToString();
				}

            }
            return rText;
        }


        private static String GetImageAsText(DataGridColumn dgc, int row, int col)
        {
            // Maps the code stored in the row's column to a text. Codes 0, 1, 3 and 5 get a name,
            // and every other code is returned unchanged.
            DataRowView db = (DataRowView)mGrid.Items[row];
            
            String sImage =  db.Row.ItemArray[col].ToString();;
            switch (sImage)
            {
                case "0":
                    sImage = "Freigegeben";
                    break;
                case "1":
                    sImage = "Gesperrt";
                    break;
                case "2":
                    break;
                case "3":
                    sImage = "SendFehler";
                    break;
                case "4":
                    break;
                case "5":
                    sImage = "SendOk";
                    break;
                case "8":
                    break;
                case "256":
                    break;
            }
            return sImage;
        }
        
        ///<summary> Entfernt alle überzähligen Zeichen aus dem Zahleninputstring.</summary>
        static private String RemoveAlpha(String sIn)
        {
            // Keeps digits, comma, period, plus and minus and drops every other character, so
            // "-12,00 €" becomes "-12,00". An input without any of them gives an empty string.
            String sOut = "";
            foreach (char c in sIn.ToCharArray())
            {
                switch (c)
                {
                    case ',':
                        break;
                    case '.':
                        break;
                    case '+':
                        break;
                    case '-':
                        break;
                    case '0':
                        break;
                    case '1':
                        break;
                    case '2':
                        break;
                    case '3':
                        break;
                    case '4':
                        break;
                    case '5':
                        break;
                    case '6':
                        break;
                    case '7':
                        break;
                    case '8':
                        break;
                    case '9':
                        break;
                    default:
                        continue;
                }
                sOut += c.ToString();
            }
            return sOut;
        }
        
		///<summary> Ermittelt aus der Items-Datatable die Spalte, die den
		/// für die Kontenauswertung angegebenen Header hat.
		/// Wird für Kontensummen benötigt.</summary>
        private static int GetColumnFromItems(String sCol)
        {
            // First searches the table columns by Caption and returns the first match's index. An
            // exception while reading the table, such as when mTable is null, is ignored and the
            // search moves on.
            int pp = 0;
            try
            {
                foreach (DataColumn dc in mTable.Columns)
                {
                    if (dc.Caption == sCol)
                    {
                        return pp;
                    }
                    pp += 1;
                }
            }
            catch { }
            // Next searches the grid columns by header text in collection order, not display
            // order.
            pp = 0;
            try
            {
                foreach (DataGridColumn dg in mGrid.Columns)
                {
                    if (dg.Header.ToString() == sCol)
                    {
                        return pp;
                    }
                    pp += 1;
                }
            }
			catch { }
            // -1 means neither the table nor the grid has a column with that caption.
            return -1;
        }
	}
}
