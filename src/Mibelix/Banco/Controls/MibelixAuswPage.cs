/*
 * Shows one evaluation as a WPF page. It shows either a table with a linked detail grid and a
 * rendered chart image, or, for booking-list variants, a single grid of bookings. The constructor
 * picks the path from IsUmsatzVariante and fills grdData or grdKats from the passed DataTable or
 * from mAuswData.cData. Clicking a table cell runs that cell's stored query and lists the matching
 * bookings in grdDetails, followed by a sum row. Toolbar changes are copied into mAuswData by
 * SetNewData and recomputed through frmAuswertung in RedoAuswertung, which rebuilds grids and
 * chart and raises AuswertungChanged. mbDoEvents is cleared while code sets controls, and print,
 * export, menus and row stepping go to the grid that _Details and the visibility flags mark as
 * current.
 */
using Mibelix.Banco.Charts.Controls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Auswertung;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Interaktionslogik für MibelixAuswPage.xaml
    /// </summary>
    public partial class MibelixAuswPage : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Connection used by every RecordSet query on this page; in this class only the DB setter
        /// assigns it.
        /// </summary>
        private Mibelix.Banco.Db.Connection mDB;
        /// <summary>
        /// Chart that draws the evaluation; it is replaced by UpdateAuswertung, by the Chart setter
        /// and by a successful non-booking recompute, and it reaches imgAuswertung only through
        /// ShowImage.
        /// </summary>
        private Mibelix.Banco.Charts.Controls.UCBanco7Chart mChart = null;
        /// <summary>
        /// Evaluation settings and computed cells; it stays null after the parameterless
        /// constructor, in which case ShowAuswertung returns at once. Row 0 of cData holds the
        /// column headers.
        /// </summary>
        private Mibelix.Banco.Auswertung.AuswData mAuswData = null;
        private Mibelix.Banco.Procs.MibelixKonten mKto;
        private Mibelix.Banco.Procs.MibelixKategorien mKategorien;
        /// <summary>
        /// Table for the table path; booking variants fill grdKats from mAuswData.cData instead.
        /// </summary>
        private System.Data.DataTable mDT = null;
        public object auswParent;
        /// <summary>
        /// Index handed to the constructor and passed back unchanged as the first argument of
        /// AuswertungChanged.
        /// </summary>
        private int mIndex = 0;
        /// <summary>
        /// Rows of grdDetails (the blank separator and the sum row) that DetailsGridLoaded
        /// recolors; the list is rebuilt on each detail click.
        /// </summary>
        List<int> lBoldRows = new List<int>(); 
        /// <summary>
        /// While false, the chart-type, legend, label, range, month and refresh handlers return at
        /// once; SetOptions and RedoAuswertung clear it while they set controls themselves.
        /// </summary>
        private bool mbDoEvents = true;
        /// <summary>
        /// Set by the constructor and set to true by UpdateAuswertung; when true, SelectUms steps
        /// through grdKats, and the month and refresh handlers skip restoring the chart mode.
        /// </summary>
        private bool _isUms = false;
        /// <summary>
        /// Variants count as booking lists when their enum name contains "Umsätze" or "Umsaetze" after
        /// the first character, so renaming an enum member changes which path it takes.
        /// </summary>
        private bool IsUmsatzVariante => mAuswData.Variante.ToString().Replace("ä", "ae").IndexOf("Umsaetze") > 0;
        /// <summary>
        /// Set in UserControl_Loaded; before layout, ActualWidth and ActualHeight are still zero,
        /// so ShowImage does nothing until then.
        /// </summary>
        private bool mbLoaded = false;
        /// <summary>
        /// True when the detail grid was last clicked or opened a menu; clicks on the data or
        /// category grids reset it. While it is true, print, export and context menus target
        /// grdDetails.
        /// </summary>
        private bool _Details = false;

        public delegate void AuswertungChangedEventHandler(int Index, string ToolTip);
        /// <summary>
        /// Row is the clicked row, Rows the number of rows carrying a positive row ID, and ID that
        /// row's row data.
        /// </summary>
        public delegate void ShowUmsDetailsEventHandler(int Row, int Rows, int ID);
        public delegate void PopupDel(Mibelix.Banco.Procs.MibelixContextMenu.PopupClickEvent clickEvent, bool Details);
        public delegate void PopupClickEvent(string key);

        /// <summary>
        /// Raised after a successful recompute with mIndex and the new VariantenString.
        /// </summary>
        public event AuswertungChangedEventHandler AuswertungChanged;
        public event ShowUmsDetailsEventHandler ShowUmsDetails;
        /// <summary>
        /// Raised on a right-click of the image or a grid; the bool tells whether the detail grid
        /// was the source.
        /// </summary>
        public event PopupDel Popup;
        /// <summary>
        /// Carries the key of a chosen menu entry from any grid or from the image menu.
        /// </summary>
        public event PopupClickEvent PopupClick;

        /// <summary>
        /// Creates its own chart and no evaluation data, so the ShowAuswertung call inside Init
        /// returns early and the grids stay empty until UpdateAuswertung.
        /// </summary>
        public MibelixAuswPage()
        {
            InitializeComponent();
            mChart = new UCBanco7Chart();
            FillChartTypes();
            Init();
        }

        /// <summary>
        /// mAuswData is assigned before the IsUmsatzVariante check because that check reads its
        /// Variante; the booking path leaves mDT and mIndex unset.
        /// </summary>
        public MibelixAuswPage(UCBanco7Chart Chart, DataTable dt, AuswData auswData, int Index, Mibelix.Banco.Procs.MibelixKonten Konten, Mibelix.Banco.Procs.MibelixKategorien Kategorien)
        {
            InitializeComponent();
            // Row virtualization is off, so containers exist for all rows and not only for those
            // in view.
            this.grdData.RowVirtualization = false;
            this.grdKats.RowVirtualization = false;
            mChart = Chart;
            mAuswData = auswData;
            mKto = Konten;
            mKategorien = Kategorien;
            // Recolors the separator and sum rows each time the detail grid finishes loading.
            this.grdDetails.GridLoaded += DetailsGridLoaded;
            // Only one of the two main grids is shown; Drucken, ExportCSV and ShowPopup later pick
            // their target by this visibility.
            if (IsUmsatzVariante)
                grdData.Visibility = System.Windows.Visibility.Hidden;
            else
                grdKats.Visibility = System.Windows.Visibility.Hidden;
            if (IsUmsatzVariante)
            {
                _isUms = true;
                // Booking path: this constructor does not run FillChartTypes or Init here, so
                // GridClicked is not attached by it.
                grdKats.GridDblClicked += KatsGridClicked;
                ShowAuswertungUms();
            }
            else
            {
                _isUms = false;
                mDT = dt;
                mIndex = Index;
                // Starts on the table view; the later ShowImage call only renders if the control
                // has already loaded.
                auswGrid_Checked("", true);
                FillChartTypes();
                Init();
                FillGrid(mDT);
                ShowImage();
            }
        }

        /// <summary>
        /// Shows the full exception text and marks the exception handled, so the dispatcher keeps
        /// running instead of ending the application.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var message = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(message, "MibelixAuswPage", MessageBoxButton.OK, MessageBoxImage.Error);

            e.Handled = true;
        }

        /// <summary>
        /// Lets the host tell whether the detail grid is the current target.
        /// </summary>
        public bool Details { get { return _Details; } }

        public Mibelix.Banco.Db.Connection DB
        {
            get { return mDB; }
            set { mDB = value; }
        }

        public Mibelix.Banco.Charts.Controls.UCBanco7Chart Chart
        {
            get { return mChart; }
            // Assigning a chart redraws the image at once, once the control has loaded.
            set
            {
                mChart = value;
                ShowImage();
            }
        }

        /// <summary>
        /// Applies the background color to the chart object and refreshes the grids and view
        /// buttons; the image itself changes only at the next ShowImage.
        /// </summary>
        public void Refresh()
        {
            SetChartBackground();
            grdData.Refresh();
            grdDetails.Refresh();
            auswGraph.Refresh();
            auswGrid.Refresh();
        }

        private void SetChartBackground()
        {
            // Parses the hex color in base 16 into the chart's RGB integer; without a serializer,
            // "FFFFFF" gives 16777215. A string that does not parse throws, the exception is
            // swallowed, and the chart keeps its previous color.
            try
            {
                string sColor = "FFFFFF";
                uint ivon16 = 0;
                MibelixSerializer icoser = MibelixOption.Serializer;
                if (icoser != null)
                {
                    sColor = icoser.Colors.Farben.GetColorAsHex(BanCoColors.eColors.eBackground);
                    ivon16 = Convert.ToUInt32(sColor, 16);
                }
                else
                {
                    ivon16 = Convert.ToUInt32(sColor, 16);
                }
                mChart.BackgroundColorAreaAsRgb = (int)ivon16;
            }
            catch { }
        }

        private void ShowImage()
        {
            // Sizes the chart to the control, with a height 60 less than the control's, renders it
            // to a bitmap and shows that bitmap as the image source.
            if (!mbLoaded) return;
            
            mChart.ChartWidth = (int)ActualWidth;
            mChart.ChartHeight = (int)ActualHeight - 60;
            imgAuswertung.Source = clsChart.ConvertImageToWpfImage(mChart.getChartAsBitmap()).Source;
        }

        public bool IsImage()
        {
            // True while the chart panel rather than the table panel is shown.
            return this.grdGraph.Visibility == System.Windows.Visibility.Visible;
        }

        public void DruckImage()
        {
            // Prints the chart straight from the chart object, regardless of which grid is
            // visible.
            mChart.printWithPreview();
        }

        public void Drucken(Mibelix.Banco.Grids.DruckOptionen opt, string[] Footer)
        {
            // The header is the detail title while the detail grid is current, otherwise the
            // evaluation title; the body holds variant text, accounts and date range.
            var Head = _Details ? new string[] { this.DetailsHeader.Title, "" } : new string[] { mAuswData.Titel, "" };
            // Account names are removed from the variant text because they get their own "Konten:"
            // line; for example, "Summen Giro" with Kontonamen "Giro" becomes "Summen ".
            var varianten = mAuswData.VariantenString.Replace(mAuswData.Kontonamen, "");
            var Body = new string[] { varianten, "Konten: " + mAuswData.Kontonamen, mAuswData.dVon.ToShortDateString() + " bis " + mAuswData.dBis.ToShortDateString() };
            // grdDetails is printed while _Details is set; otherwise grdData or grdKats is
            // printed, depending on which one is visible.
            if (grdData.Visibility == System.Windows.Visibility.Visible)
            {
                if (_Details)
                    grdDetails.Druck(opt, Body, Head, Footer);
                else
                    grdData.DruckAuswertung(opt, mAuswData, Body, Head, Footer);
            }
            else
            {
                if (_Details)
                    grdDetails.Druck(opt, Body, Head, Footer);
                else
                    grdKats.DruckAuswertung(opt, mAuswData, Body, Head, Footer);
            }
        }

        public void ExportCSV()
        {
            // grdKats is checked first, then grdData; when neither is visible, nothing is
            // exported.
            if (grdKats.Visibility == System.Windows.Visibility.Visible)
            {
                if (_Details)
                    grdDetails.ExportCSV(true);
                else
                    grdKats.ExportCSV(true);
            }
            else if (grdData.Visibility == System.Windows.Visibility.Visible)
            {
                if (_Details)
                    grdDetails.ExportCSV(true);
                else
                    grdData.ExportCSV(true);
            }
        }

        public void ShowColors()
        {
            // The color dialog's result is read right after construction; only "OK" redraws the
            // chart.
            var ausw = new Mibelix.Banco.Auswertung.frmAuswertung("Farbe");
            if (ausw.Result == "OK")
            {
                ReshowChart();
            }
        }

        /// <summary>
        /// Swaps in a recomputed evaluation from outside. The booking path rebuilds grdKats from
        /// cData and ignores dt, while the other path refreshes the toolbar and refills the table.
        /// </summary>
        public void UpdateAuswertung(AuswData ausw, UCBanco7Chart chart, DataTable dt)
        {
            mAuswData = ausw;
            grdData.AuswertungData = mAuswData;
            mChart = chart;
            mDT = dt;
            if (IsUmsatzVariante)
            {
                _isUms = true;
                ShowAuswertungUms();
            }
            else
            {
                ShowAuswertung(true);
                FillGrid(mDT);
            }
        }
        /// <summary>
        /// Reloads like the refresh button, but does not restore the Vergleich or Verlauf mode
        /// afterwards.
        /// </summary>
        public void ReloadAuswertung()
        {
            RedoAuswertung(true);
        }

        private void FillGrid(DataTable dt)
        {
            // Only eKabUmsaetze and eKatSubUmsaetze go to grdKats, and the flag passed to
            // grdKats.Init is true only for eKatSubUmsaetze.
            if (mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.eKabUmsaetze || mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.eKatSubUmsaetze)
            {
                grdKats.AuswertungData = mAuswData;
                grdKats.BackgroundColor = (SolidColorBrush)Grids.Global.grdCustom.Tabellenkopf;
                grdKats.SetItemContainerEvent(true);
                grdKats.Init(dt, mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.eKatSubUmsaetze);
            }
            else
            {
                grdData.AuswertungData = mAuswData;
                grdData.BackgroundColor = (SolidColorBrush)Grids.Global.grdCustom.Tabellenkopf;
                grdData.SetItemContainerEvent(true);
                grdData.Init(dt);
            }
        }

        private void Init()
        {
            // Hooks both grids to GridClicked and resets the chart type and back color before
            // ShowAuswertung; any exception is only shown in a message box.
            try
            {
                grdData.GridClicked += GridClicked;
                grdKats.GridClicked += GridClicked;
                mChart.ChartTypeAsInt = 0;
                mChart.BackColor = System.Drawing.Color.CadetBlue;
                this.grdData.RowVirtualization = false;
                this.grdKats.RowVirtualization = false;
                ShowAuswertung(true);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "BraneRel: Init()");
            }
        }

        /// <summary>
        /// The ID argument is replaced by the row's own data. Rows with row data below 1 are
        /// subtracted from the total, so the count sent covers only rows with an ID; for example,
        /// 10 rows with 3 zeros give 7.
        /// </summary>
        private void KatsGridClicked(int row, int ID)
        {
            if (ShowUmsDetails != null)
            {
                var rowdata = 0;
                ID = grdKats.GetRowData(row);
                for (int i = grdKats.Rows - 1; i > -1; i--)
                {
                    if (grdKats.GetRowData(i) < 1)
                        rowdata++;
                }
                ShowUmsDetails(row, grdKats.Rows - rowdata, ID);
            }
        }

        private void GridClicked(int row, int column)
        {
            AuswDataRow cRow = mAuswData.cData.Data(row + 1); // 0 = Tabellenkopf
            // Clicks on a row with a negative key, on label column 0 or on a sum column hide the
            // details; for example, Columns 14 and SumColumns 2 allow only columns 1 to 11.
            if (cRow.RowKey < 0 || column == 0 || column > (mAuswData.cData.Columns - mAuswData.cData.SumColumns - 1))
            {
                grdDetails.Visibility = System.Windows.Visibility.Hidden;
                DetailsHeader.Title = "Details: ";
                return;
            }
            // Each cell carries the query for its bookings, an optional second query and a filter.
            AuswDataCell oCell = cRow.Data(column);
            string sKlammer = oCell.SQL;
            string sZusKlammer = oCell.SQLZusatz;
            string sFilter = oCell.Filter;
            DetailsHeader.Title = "Details: " + mAuswData.cData.Data(row + 1).Data(0).Data + " - " + mAuswData.cData.Data(0).Data(column).Data;
            string sFelder = "ID, BuchungsID, KontoID, Betrag, Name, vwz, Notiz, AuswDatum, Kategorie, Buchungsdatum, SaldoVor, SaldoNach";
            lBoldRows = new List<int>();
            // The detail grid is reset before the empty-query check, so a cell without a query
            // leaves the grid cleared with its visibility unchanged.
            grdDetails.Init(MibelixGridBase.eModus.Auswertung_Details);

            if (string.IsNullOrEmpty(sKlammer))
                return;

            // The second query is merged only when it yields rows under the same filter.
            if (sZusKlammer != null)
            {
                RecordSet rs = new RecordSet(sZusKlammer, mDB);
                rs.MoveFirst();
                rs.Filter(sFilter);
                if (rs.RecordCount > 0)
                {
                    // ORDER BY and the space before it are cut off so that UNION can follow; when
                    // ORDER BY is missing, IndexOf gives -1, iPos becomes -2 and nothing is cut.
                    int iPos = sKlammer.IndexOf("ORDER BY") - 1;
                    if (iPos > 0)
                        sKlammer = sKlammer.Substring(0, iPos);
                    sKlammer = sKlammer + " UNION " + sZusKlammer;
                    // The "*" in both joined parts becomes the explicit field list.
                    sKlammer = sKlammer.Replace("*", sFelder);
                }
            }
            RecordSet rsData = new RecordSet(sKlammer, mDB);
            rsData.MoveFirst();
            rsData.Filter(sFilter);
            // Rows is sized to the filtered record count before the loop; two more rows are added
            // afterwards for the sum.
            grdDetails.Rows = rsData.RecordCount;
            int row0 = 0;
            double sum = 0;
            String s;
            bool noSaldo = false;
            int iID = 0;
            clsAuswRowData oAuswData = new clsAuswRowData();
            while (!rsData.EOF)
            {
                // A row with neither balance is mapped to its Umsätze ID through KontoID and
                // BuchungsID, and its own ID is kept as ZusID, which VerschiebenUms uses to reach
                // umsZusatz.
                noSaldo = string.IsNullOrEmpty(rsData.GetValue("SaldoNach")) && string.IsNullOrEmpty(rsData.GetValue("SaldoVor"));
                grdDetails.SetText(row0, 0, mKategorien.NameByID(rsData.GetLong("Kategorie")));
                grdDetails.SetText(row0, 1, mKto.ItemByID(rsData.GetLong("KontoID")).KontoName);
                grdDetails.SetText(row0, 2, rsData.GetValue("AuswDatum"));
                grdDetails.SetText(row0, 3, rsData.GetValue("Name").Replace('\t', ' '));
                grdDetails.SetText(row0, 4, rsData.GetValue("vwz").Replace('\t', ' '));
                grdDetails.SetText(row0, 5, rsData.GetValue("Notiz").Replace('\t', ' '));
                s = rsData.GetValue("Betrag");
                if (noSaldo)
                {
                    iID = GetUmsID(rsData.GetLong("KontoID"), rsData.GetValue("BuchungsID"));
                }
                else
                    iID = rsData.GetLong("ID");
                oAuswData = new clsAuswRowData(iID, rsData.GetValue("BuchungsID"));
                if (noSaldo)
                    oAuswData.ZusID = rsData.GetLong("ID");
                // Both the object and the integer ID are stored: SelectUms, Rows and the
                // double-click handler read the integer, and VerschiebenUms reads the object.
                grdDetails.SetRowDataAsObject(row0, oAuswData);
                grdDetails.SetRowData(row0, iID);
                // The sum adds the parsed amounts, while the cell shows the formatted original
                // text.
                sum = sum + MibelixProcs.BetragWert(s);
                grdDetails.SetText(row0, 6, MibelixProcs.FormatBetrag(s));
                rsData.MoveNext();
                row0++;
            }
            // With at least one booking, a blank row and then a "Summe" row with row data 0 are
            // added, both recorded in lBoldRows; for example, 3 bookings fill rows 0 to 2, row 3
            // stays blank, row 4 holds the sum and Rows becomes 5.
            if (row0 > 0)
            {
                grdDetails.Rows = grdDetails.Rows + 2;
                grdDetails.InsertEmptyRow();
                lBoldRows.Add(row0);
                row0++;
                grdDetails.SetText(row0, 0, "Summe");
                grdDetails.SetText(row0, 1, "");
                grdDetails.SetText(row0, 2, "");
                grdDetails.SetText(row0, 3, "");
                grdDetails.SetText(row0, 4, "");
                grdDetails.SetText(row0, 5, "");
                grdDetails.SetText(row0, 6, MibelixProcs.FormatBetragOut(sum));
                oAuswData = new clsAuswRowData(0, "Summe");
                grdDetails.SetRowDataAsObject(row0, oAuswData);
                grdDetails.SetRowData(row0, 0);
                lBoldRows.Add(row0);
            }
            grdDetails.SetItemSource();
            grdDetails.Visibility = System.Windows.Visibility.Visible;
        }

        private int GetUmsID(int KontoID, string BuchungsID)
        {
            // Returns the Umsätze ID for an account and a numeric booking ID, reading only the
            // first match; it returns 0 when BuchungsID is not a number or no row matches.
            int i = 0;
            long lBuchungsID;
            if (!long.TryParse(BuchungsID, out lBuchungsID))
                return i;
            using (RecordSet rs = new RecordSet("Select ID from Umsätze where KontoID = " + KontoID.ToString() + " and BuchungsID = " + lBuchungsID.ToString(), mDB))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                    i = rs.GetLong("ID");
            }
            return i;
        }

        private void DetailsGridLoaded()
        {
            // Paints the rows listed by the last detail fill in the page background color.
            foreach (int row in lBoldRows)
            {
                grdDetails.SetRowBackgroundColor(row, this.Background, true, false);        
            }
        }

        public void FillChartTypes()
        {
            // Each name is paired with the tag at the same index, so both arrays must keep equal
            // length; the tag is what ChartTypeAsInt receives and what GraphSettings field 2
            // stores. Items are appended, not replaced.
            string[] name = new string[] {
                                    "Säule", "Säule-Zylinder", "3D-Säule", "Säule-3D-Zylinder",
                                    "Balken", "Balken-Zylinder", "3D-Balken", "Balken-3D-Zylinder",
                                    "Linie", "Linie-Welle", "Treppe", "3D-Linie", "Linie-3D-Welle","3D-Treppe",
                                    "Fläche", "Fläche-Welle","3D-Fläche","Fläche-3D-Welle"};
            int[] tag = new int[]   {
                                    0, 4, 2, 6,
                                    8, 12, 10, 14,
                                    16, 17, 18, 19, 20, 21,
                                    22, 24, 25, 27};
            int i = 0;
            foreach (string s in name)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = s;
                item.Tag = tag[i++];
                cboChartTyp.Items.Add(item);
            }
            cboChartTyp.SelectedIndex = 0;
        }

        private void SetStyle()
        {
            // Gives column 0 of the detail grid gray cells with right and bottom borders only.
            Style style = new Style();
            style.TargetType = typeof(DataGridCell);
            style.Setters.Add(new Setter(DataGridCell.BackgroundProperty, Brushes.LightGray));
            style.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, Brushes.DarkGray));
            style.Setters.Add(new Setter(DataGridCell.BorderThicknessProperty, new Thickness(0, 0, 1, 1)));
            this.grdDetails.Column(0).CellStyle = style;
        }

        private void ShowAuswertung(bool bSet = true)
        {
            // Pushes mAuswData into the toolbar controls: range, month flag and Darstellung. With
            // bSet, chart settings and option visibility are also reapplied, and then the image is
            // redrawn.
            if (mAuswData == null) return;
            if (mDT != null) grdData.SetDataTable(mDT);
            this.bereich.Bereich = mAuswData.Bereich;
            // Explicit dates are added to the range control when BisString is "1", or when it
            // contains "bis" while Bereich is "Today".
            if (mAuswData.BisString == "1")
            {
                this.bereich.AddBereich(mAuswData.dVon, mAuswData.dBis);
            }
            else if (mAuswData.BisString.IndexOf("bis") > -1 && mAuswData.Bereich == "Today")
            {
                this.bereich.AddBereich(mAuswData.dVon, mAuswData.dBis);
            }
            chkMonth.IsChecked = mAuswData.AktMonth;

            // This is the inverse of the mapping in SetNewData; a value not listed here leaves the
            // combo selection as it was.
            switch (mAuswData.Darstellung)
            {
                case 365:
                    this.cboDarstellung.SelectedIndex = 0;
                    break;
                case 52:
                    this.cboDarstellung.SelectedIndex = 1;
                    break;
                case 1:
                    this.cboDarstellung.SelectedIndex = 2;
                    break;
                case 3:
                    this.cboDarstellung.SelectedIndex = 3;
                    break;
                case 12:
                    this.cboDarstellung.SelectedIndex = 4;
                    break;
            }
            if (bSet)
            {
                SetChartSettings();
                SetOptions();
            }
            ShowImage();
        }

        private void ShowAuswertungUms()
        {
            // Hides the graph button, detail grid, splitter and Darstellung combo, and sets rows 1
            // and 2 of grdGrid to zero height so grdKats gets the space; grdKats is filled from
            // cData table 1.
            auswGraph.Visibility = System.Windows.Visibility.Collapsed;
            auswGrid_Checked("", true);
            grdDetails.Visibility = System.Windows.Visibility.Collapsed;
            split.Visibility = System.Windows.Visibility.Collapsed;
            cboDarstellung.Visibility = System.Windows.Visibility.Collapsed;
            this.grdGrid.RowDefinitions[1].Height = new GridLength(0);
            this.grdGrid.RowDefinitions[2].Height = new GridLength(0);
            ShowAuswertung(true);
            grdKats.AuswertungData = mAuswData;
            grdKats.SetItemContainerEvent(true);
            grdKats.Init(mAuswData.cData.GetData(1), true);
        }

        private void SetChartSettings()
        {
            // Reads the semicolon list in GraphSettings: field 0 "0" selects Verlauf, other values
            // Vergleich; field 1 is a range index, field 2 a chart-type tag, field 3 "1" means
            // color, field 4 is the legend and field 5 the labels. At least six fields must be
            // present.
            short ID = -1;
            // These three booking variants return before any chart control is touched.
            if (mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.eKatUmsaetze ||
                  mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.eKatSubUmsaetze ||
                  mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.eKontenUmsaetze)
                return;
            string[] sSettings = mAuswData.GraphSettings.Split(new char[] { ';' });
            chkMonth.IsChecked = mAuswData.AktMonth;
            if (sSettings[0] == "0")
            {
                rbVerlauf.IsChecked = true;
                rbVerlauf_Click(null, null);
                ComboBoxItem item = (ComboBoxItem)cboChartTyp.SelectedItem;
                mChart.ChartTypeAsInt = (int)item.Tag;
            }
            else
            {
                if (sSettings[1] != "-1")
                {
                    ID = -1;
                    if (Int16.TryParse(sSettings[1], out ID))
                    {
                        if (cboChartBereich.SelectedIndex != ID)
                            cboChartBereich.SelectedIndex = 1;
                    }
                }
                rbVergleich.IsChecked = true;
                rbVergleich_Checked(null, null);
            }
            ID = -1;
            // The chart-type combo is matched on the tag text; for example, "8" selects "Balken".
            if (Int16.TryParse(sSettings[2], out ID))
            {
                foreach (ComboBoxItem item in cboChartTyp.Items)
                {
                    if (item.Tag.ToString() == sSettings[2])
                    {
                        cboChartTyp.SelectedItem = item;
                        break;
                    }
                }
            }
            // A "1" means color; any other value turns black and white on.
            mChart.BlackAndWhite = sSettings[3] == "1" ? false : true;
            chkLegende.IsChecked = sSettings[4] == "1";
            // Calling the click handlers applies the restored checkbox states to the chart, but
            // only while mbDoEvents is true, which is not the case during RedoAuswertung.
            chkLegende_Click(null, null);
            chkBeschriftung.IsChecked = sSettings[5] == "1";
            chkBeschriftung_Click(null, null);
            chkSumme.IsChecked = mAuswData.NurSumme;
        }

        private void SetOptions()
        {
            // Sets option visibility by variant with events suppressed. The four summary variants
            // allow only Verlauf, the two booking variants listed only hide the graph button, and
            // all others also set the shared Global.gAusw and fill the chart range list.
            mbDoEvents = false;
            switch (mAuswData.Variante)
            {
                case Mibelix.Banco.Auswertung.Global.eVariante.eEntwicklung:
                case Mibelix.Banco.Auswertung.Global.eVariante.eKontenSummen:
                case Mibelix.Banco.Auswertung.Global.eVariante.eKabSummen:
                case Mibelix.Banco.Auswertung.Global.eVariante.eKatSubSummen:
                    auswGraph.Visibility = System.Windows.Visibility.Visible;
                    chkHauptKat.Visibility = System.Windows.Visibility.Collapsed;
                    chkSumme.Visibility = System.Windows.Visibility.Visible;
                    chkSaldo.Visibility = mAuswData.Variante == Mibelix.Banco.Auswertung.Global.eVariante.eEntwicklung ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    rbVerlauf.IsEnabled = true;
                    rbVerlauf.IsChecked = true;
                    rbVergleich.IsEnabled = false;
                    // Reads the shared Global.gAusw, which this class sets only in the default
                    // branch below.
                    chkSumme.IsEnabled = Mibelix.Banco.Auswertung.Global.gAusw.EinzelKto || Mibelix.Banco.Auswertung.Global.gAusw.Variante == Mibelix.Banco.Auswertung.Global.eVariante.eKontenSummen;
                    chkPcnt.Visibility = System.Windows.Visibility.Collapsed;
                    bereich.Visibility = System.Windows.Visibility.Visible;
                    break;
                case Mibelix.Banco.Auswertung.Global.eVariante.eKatSubUmsaetze:
                case Mibelix.Banco.Auswertung.Global.eVariante.eKontenUmsaetze:
                    auswGraph.Visibility = System.Windows.Visibility.Hidden;
                    break;
                default:
                    Mibelix.Banco.Auswertung.Global.gAusw = mAuswData;
                    Mibelix.Banco.Auswertung.Global.FillChartBereich(cboChartBereich);
                    auswGraph.Visibility = System.Windows.Visibility.Visible;
                    bereich.Visibility = System.Windows.Visibility.Visible;
                    rbVerlauf.IsEnabled = true;
                    rbVergleich.IsEnabled = true;
                    chkSumme.IsEnabled = !Mibelix.Banco.Auswertung.Global.gAusw.EinzelKto;
                    chkHauptKat.Visibility = System.Windows.Visibility.Visible;
                    chkSumme.Visibility = System.Windows.Visibility.Collapsed;
                    chkSaldo.Visibility = System.Windows.Visibility.Collapsed;
                    chkHauptKat.IsChecked = mAuswData.NurHauptKat;
                    break;
            }
            mbDoEvents = true;
        }

        private void RedoAuswertung(bool bShowAuswertung = true)
        {
            // Copies toolbar state into mAuswData and recomputes through frmAuswertung. On "OK" it
            // clears IsDirty, rebuilds the view and raises AuswertungChanged; the form is closed
            // whatever the result. With bShowAuswertung false, the chart settings and options are
            // not reapplied.
            mbDoEvents = false;
            mAuswData.AktMonth = (bool)chkMonth.IsChecked;
            SetNewData();
            Mibelix.Banco.Auswertung.frmAuswertung ausw = new Mibelix.Banco.Auswertung.frmAuswertung(mAuswData, mChart, mDB);
            if (ausw.Result == "OK")
            {
                mAuswData.IsDirty = false;
                if (IsUmsatzVariante)
                {
                    ShowAuswertungUms();
                }
                else
                {
                    // The form supplies a new chart, data object and table, which replace the
                    // fields before the view is rebuilt.
                    mChart = ausw.GetChart();
                    mAuswData = ausw.AuswertungData;
                    mDT = ausw.Data;
                    ShowAuswertung(bShowAuswertung);
                    FillGrid(mDT);
                    grdDetails.Init(MibelixGridBase.eModus.Auswertung_Details);
                }
                if (AuswertungChanged != null)
                {
                    AuswertungChanged(mIndex, mAuswData.VariantenString);
                }
            }
            ausw.Close();
            mbDoEvents = true;
        }

        private void SetNewData()
        {
            // Writes range, dates, Darstellung and a fresh GraphSettings string from the current
            // controls and chart into mAuswData.
            bereich.CurrentMonth = mAuswData.AktMonth;
            mAuswData.Bereich = bereich.Bereich;
            mAuswData.dVon = bereich.DatumVonAsDate;
            mAuswData.dBis = bereich.DatumBisAsDate;
            // For "alle", the range spans the account's first to last booking date; a missing date
            // becomes DateTime.MinValue.
            if (bereich.Bereich == "alle")
            {
                mAuswData.dVon = GetFirstDateForKonto(mAuswData.KontoID);
                mAuswData.dBis = GetLastDateForKonto(mAuswData.KontoID);
            }
            switch (cboDarstellung.SelectedIndex)
            {
                case 0:
                    mAuswData.Darstellung = 365;
                    break;
                case 1:
                    mAuswData.Darstellung = 52;
                    break;
                case 2:
                    mAuswData.Darstellung = 1;
                    break;
                case 3:
                    mAuswData.Darstellung = 3;
                    break;
                case 4:
                    mAuswData.Darstellung = 12;
                    break;
            }
            // Fields 0 and 1 are always "0" and "1", so SetChartSettings restores these settings
            // in Verlauf mode, and field 7 is written before NurSumme is taken from chkSumme
            // below. For example, type 8 with color and legend, no labels, no sum and with balance
            // gives "0;1;8;1;1;0;0;0;0".
            string[] sSettings = new string[9];
            sSettings[0] = "0";
            sSettings[1] = "1";
            sSettings[2] = mChart.ChartTypeAsInt.ToString();
            sSettings[3] = mChart.BlackAndWhite ? "0" : "1";
            sSettings[4] = mChart.ShowLegend ? "1" : "0";
            sSettings[5] = mChart.ShowLabels ? "1" : "0";
            sSettings[6] = "0";
            sSettings[7] = mAuswData.NurSumme ? "1" : "0";
            sSettings[8] = mAuswData.NoSaldo ? "1" : "0";
            mAuswData.GraphSettings = string.Join(";", sSettings);

            mAuswData.NurSumme = (bool)chkSumme.IsChecked;
        }

        private void ReshowChart()
        {
            // Redraws from mAuswData with the selected chart type (0 without a selection) and,
            // only in Vergleich mode, with the selected interval.
            int ID = 0;
            clsChartIntervals chartIntevall;
            if (cboChartTyp.SelectedItem == null)
                ID = 0;
            else
            {
                ComboBoxItem item = (ComboBoxItem)cboChartTyp.SelectedItem;
                ID = (int)item.Tag;
            }
            if ((bool)rbVergleich.IsChecked)
                chartIntevall = (clsChartIntervals)cboChartBereich.SelectedItem;
            else
                chartIntevall = null;
            Mibelix.Banco.Auswertung.Chart.ZeigeChart(mAuswData, true, false, 1, ID, (bool)rbVergleich.IsChecked, chartIntevall, mChart);
            ShowImage();
        }

        private void auswGrid_Checked(string Key, bool Checked)
        {
            try
            {
                // Switches to the table panel and marks the buttons; errors are ignored.
                auswGrid.DoChecked(true);
                auswGraph.DoChecked(false);
                this.grdGrid.Visibility = System.Windows.Visibility.Visible;
                this.grdGraph.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }

        private void auswGraph_Checked(string Key, bool Checked)
        {
            try
            {
                // Switches to the chart panel; errors are ignored.
                auswGrid.DoChecked(false);
                auswGraph.DoChecked(true);
                if (grdGraph != null)
                {
                    this.grdGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.grdGraph.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception)
            {
            }
        }

        private void cboChartTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also called directly with null arguments to reapply the chosen type after other
            // chart changes.
            if (!mbDoEvents) return;
            ComboBoxItem item = (ComboBoxItem)cboChartTyp.SelectedItem;
            mChart.ChartTypeAsInt = (int)item.Tag; 
            ShowImage();
        }

        private void chkLegende_Click(object sender, RoutedEventArgs e)
        {
            if (!mbDoEvents) return;
            // Sets the label flag as well, so a direct call reapplies both flags.
            mChart.ShowLegend = (bool)chkLegende.IsChecked;
            mChart.ShowLabels = (bool)chkBeschriftung.IsChecked;
            ShowImage();
        }

        private void chkBeschriftung_Click(object sender, RoutedEventArgs e)
        {
            if (!mbDoEvents) return;
            mChart.ShowLabels = (bool)chkBeschriftung.IsChecked;
            ShowImage();
        }

        private void cboChartBereich_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Redraws the Vergleich chart for the chosen interval, then reapplies the legend and
            // label flags.
            if (!mbDoEvents) return;
            clsChartIntervals classAuswertung2;
            classAuswertung2 = (clsChartIntervals)cboChartBereich.SelectedItem;
            Mibelix.Banco.Auswertung.Chart.ZeigeChartVergleich(classAuswertung2, mChart);
            mChart.ShowLegend = (bool)chkLegende.IsChecked;
            mChart.ShowLabels = (bool)chkBeschriftung.IsChecked;
            ShowImage();
        }

        private void chkMonth_Click(object sender, RoutedEventArgs e)
        {
            if (!mbDoEvents) return;
            // The Vergleich state is read before reloading because SetChartSettings can switch the
            // radio buttons during the reload; it is restored afterwards unless this is a booking
            // page.
            bool vg = (bool)rbVergleich.IsChecked;
            RedoAuswertung(true);
            if (!_isUms)
                DoVergleichVerlauf(vg);
        }

        private void btnAktualisieren_Click(object sender, RoutedEventArgs e)
        {
            // Same sequence as the month checkbox: reload, then restore the chart mode.
            if (!mbDoEvents)
                return;
            var vg = (bool)rbVergleich.IsChecked;
            RedoAuswertung(true);
            if (!_isUms)
                DoVergleichVerlauf(vg);
        }

        private void DoVergleichVerlauf(bool bVergleich)
        {
            // Re-enters the chosen mode through its handler; Verlauf also needs the chart type
            // reapplied from the combo, and both end with legend, labels and a redraw.
            if (bVergleich)
            {
                rbVergleich.IsChecked = true;
                rbVergleich_Checked(null, null);
            }
            else
            {
                rbVerlauf.IsChecked = true;
                rbVerlauf_Click(null, null);
                ComboBoxItem item = (ComboBoxItem)cboChartTyp.SelectedItem;
                mChart.ChartTypeAsInt = (int)item.Tag;
            }
            mChart.ShowLegend = (bool)chkLegende.IsChecked;
            mChart.ShowLabels = (bool)chkBeschriftung.IsChecked;
            ShowImage();
        }

        private void chkSumme_Click(object sender, RoutedEventArgs e)
        {
            // Has no mbDoEvents check; Click is raised by user clicks, not by setting IsChecked in
            // code.
            mAuswData.NurSumme = (bool)chkSumme.IsChecked;
            ReshowChart();
        }

        private void chkPcnt_Click(object sender, RoutedEventArgs e)
        {
            // Toggles percent display, which is offered only in Vergleich mode, and redraws.
            mChart.ShowPercent = (bool)chkPcnt.IsChecked;
            mChart.ShowLabels = (bool)chkBeschriftung.IsChecked;
            ShowImage();
        }

        private void chkHauptKat_Click(object sender, RoutedEventArgs e)
        {
            // Changes the evaluation to main categories only and redraws from the data.
            mAuswData.NurHauptKat = (bool)chkHauptKat.IsChecked;
            mChart.ShowLabels = (bool)chkBeschriftung.IsChecked;
            mChart.ShowLabels = (bool)chkBeschriftung.IsChecked;
            ReshowChart();
        }

        private void chkSaldo_Click(object sender, RoutedEventArgs e)
        {
            // After redrawing, the chart type is reapplied from the combo.
            mAuswData.NoSaldo = (bool)chkSaldo.IsChecked;
            ReshowChart();
            cboChartTyp_SelectionChanged(null, null);
        }

        private void rbVerlauf_Click(object sender, RoutedEventArgs e)
        {
            // Called directly with null arguments from SetChartSettings and DoVergleichVerlauf; it
            // shows the type combo and hides the percent and range controls.
            chkPcnt.Visibility = System.Windows.Visibility.Collapsed;
            cboChartBereich.Visibility = System.Windows.Visibility.Collapsed;
            cboChartTyp.Visibility = System.Windows.Visibility.Visible;
            Mibelix.Banco.Auswertung.Chart.ZeigeChartVerlauf(mChart);
            cboChartTyp_SelectionChanged(null, null);
        }

        private void rbVergleich_Checked(object sender, RoutedEventArgs e)
        {
            // Shows the percent and range controls, draws the comparison for the selected interval
            // and reapplies the labels and legend through their handlers.
            chkPcnt.Visibility = System.Windows.Visibility.Visible;
            cboChartBereich.Visibility = System.Windows.Visibility.Visible;
            cboChartTyp.Visibility = System.Windows.Visibility.Collapsed;
            clsChartIntervals classAuswertung;
            classAuswertung = (clsChartIntervals)cboChartBereich.SelectedItem;
            Mibelix.Banco.Auswertung.Chart.ZeigeChartVergleich(classAuswertung, mChart);
            chkBeschriftung_Click(sender, e);
            chkLegende_Click(sender, e);
        }

        public void ShowPopup(ContextMenu ctx)
        {
            // Attaches the host's shared menu to the image while the chart is shown, otherwise to
            // the current grid.
            if (grdGraph.Visibility == System.Windows.Visibility.Visible)
            {
                // The menu is shared, so this page's Click handler is removed before it is added
                // again, and one click raises PopupClick only once.
                this.imgAuswertung.ContextMenu = ctx;
                for (int i = 0; i < imgAuswertung.ContextMenu.Items.Count; i++)
                {
                    try
                    {
                        // Entries that are not MenuItem, such as separators, give null here; the
                        // exception is caught, so those entries are skipped.
                        MenuItem ctxMenu = imgAuswertung.ContextMenu.Items[i] as MenuItem;
                        ctxMenu.Click -= new RoutedEventHandler(Popup_Clicked);
                        ctxMenu.Click += new RoutedEventHandler(Popup_Clicked);
                    }
                    catch { }
                }
            }
            else
            {
                if (_Details)
                    grdDetails.CtxMenu = ctx;
                else if (grdKats.Visibility == System.Windows.Visibility.Visible)
                    grdKats.CtxMenu = ctx;
                else
                    grdData.CtxMenu = ctx;
            }
        }

        public void VerschiebenUms()
        {
            // Moves a booking to a new evaluation date: it finds the selected row's ID, reads its
            // AuswDatum, lets frmAuswVerschieben pick a date and writes the date to Umsätze or
            // umsZusatz.
            int iUmsID = 0;
            string sBuchungID = "";
            int iKtoID = 0;
            string sAuswDatum = "";
            bool isZusatz = false;
            clsAuswRowData oAusw = new clsAuswRowData();
            switch (mAuswData.Variante)
            {
                case Mibelix.Banco.Auswertung.Global.eVariante.eKatSubUmsaetze:
                case Mibelix.Banco.Auswertung.Global.eVariante.eKontenUmsaetze:
                case Mibelix.Banco.Auswertung.Global.eVariante.eKatUmsaetze:
                    iUmsID = mAuswData.cData.Rows[grdKats.Row + 1].RowKey; // Row 0 = Tabellenkopf
                    break;
                default:
                    // Outside the booking variants, the selection comes from the detail grid,
                    // whose object carries ZusID for rows without balances.
                    iUmsID = grdDetails.GetRowData(grdDetails.Row);
                    oAusw = grdDetails.GetRowDataAsObject(grdDetails.Row) as clsAuswRowData;
                    break;
            }
            using (RecordSet recSet = new RecordSet("Select * from Umsätze where ID = " + iUmsID.ToString(), mDB))
            {
                recSet.MoveFirst();
                if (!recSet.EOF)
                {
                    sAuswDatum = recSet.GetValue("AuswDatum");
                    // When bit 2 of EditStatus is set, the umsZusatz entry named by ZusID takes
                    // precedence and becomes the row that is updated.
                    if ((recSet.GetLong("EditStatus") & 2) == 2)
                    {
                        sBuchungID = recSet.GetValue("BuchungsID");
                        iKtoID = recSet.GetLong("KontoID");
                        recSet.Close();
                        recSet.Open("Select * from umsZusatz where ID = " + oAusw.ZusID.ToString(), mDB);
                        recSet.MoveFirst();
                        if (!recSet.EOF)
                        {
                            isZusatz = true;
                            sAuswDatum = recSet.GetValue("AuswDatum");
                            iUmsID = recSet.GetLong("ID");
                        }
                    }
                }
                else
                {
                    // reine Zusatzdaten
                    recSet.Close();
                    // The same ID is tried in umsZusatz to read the date.
                    recSet.Open("Select * from umsZusatz where ID = " + iUmsID.ToString(), mDB);
                    recSet.MoveFirst();
                    if (!recSet.EOF)
                    {
                        sAuswDatum = recSet.GetValue("AuswDatum");
                    }
                }
                // An empty date means neither lookup found a row, and the move stops with a
                // message.
                if (sAuswDatum == "")
                {
                    MessageBox.Show("Konnte die Umsatz nicht ermitteln", "Umsatz verschieben");
                    return;
                }
            }

            var dlg = new frmAuswVerschieben(sAuswDatum);
            dlg.ShowDialog();
            // The chosen date is written to the table decided above; with Aktualisieren set, the
            // page then reloads without reapplying chart settings.
            if ((bool)dlg.DialogResult)
            {
                string sTabelle = isZusatz ? "UmsZusatz" : "Umsätze";
                using (RecordSet recSet = new RecordSet("Select * from " + sTabelle + " where ID = " + iUmsID.ToString(), mDB))
                {
                    recSet.MoveFirst();
                    if (!recSet.EOF)
                    {
                        recSet.SetValue("AuswDatum", dlg.AuswDatum);
                        recSet.Update();
                    }
                }
                if (dlg.Aktualisieren)
                {
                    RedoAuswertung(false);
                }
            }
        }

        public void SelectUms(bool up, ref int pos, ref int RowData)
        {
            // Moves the selection one entry up or down, skipping rows whose row data is not
            // positive, and returns the new row and its ID through pos and RowData; booking pages
            // delegate to SelectUmsKats.
            if (_isUms)
            {
                SelectUmsKats(up, ref pos, ref RowData);
            }
            else
            {
                var tmp = grdDetails.Row;
                if (up)
                {
                    if (grdDetails.Row > 0)
                    {
                        // When no positive row is found, tmp keeps counting down to 0 (or up to
                        // Rows - 1 below). For example, from a sum row 4 with row 3 blank and row
                        // 2 a booking, i=3 fails, i=2 matches and tmp becomes 2.
                        for (int i = grdDetails.Row - 1; i > -1; i--)
                        {
                            if (grdDetails.GetRowData(i) > 0)
                            {
                                tmp = i;
                                break;
                            }
                            else
                                tmp--;
                        }
                    }
                }
                else
                {
                    if (grdDetails.Row < grdDetails.Rows - 1)
                    {
                        for (int i = grdDetails.Row + 1; i < grdDetails.Rows; i++)
                        {
                            if (grdDetails.GetRowData(i) > 0)
                            {
                                tmp = i;
                                break;
                            }
                            else
                                tmp++;
                        }
                    }
                }
                grdDetails.Row = tmp;
                pos = grdDetails.Row;
                RowData = grdDetails.GetRowData(pos);
            }
        }

        public void SelectUmsKats(bool up, ref int pos, ref int RowData)
        {
            // Applies the same stepping rules to grdKats.
            var tmp = grdKats.Row;
            if (up)
            {
                if (grdKats.Row > 0)
                {
                    for (int i = grdKats.Row - 1; i > -1; i--)
                    {
                        if (grdKats.GetRowData(i) > 0)
                        {
                            tmp = i;
                            break;
                        }
                        else
                            tmp--;
                    }
                }
            }
            else
            {
                if (grdKats.Row < grdKats.Rows - 1)
                {
                    for (int i = grdKats.Row + 1; i < grdKats.Rows; i++)
                    {
                        if (grdKats.GetRowData(i) > 0)
                        {
                            tmp = i;
                            break;
                        }
                        else
                            tmp++;
                    }
                }
            }
            grdKats.Row = tmp;
            pos = grdKats.Row;
            RowData = grdKats.GetRowData(pos);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The first point at which the control has a real size, so the chart can be drawn now.
            mbLoaded = true;
            ShowImage();
        }

        private void grdDetails_GridDblClicked(int Row, int ID)
        {
            if (ShowUmsDetails != null)
            {
                var rowdata = 0;
                // Uses the passed ID unless it is below 1. The count sent includes only rows with
                // positive row data, so 3 bookings plus the blank and sum rows give 3.
                if (ID < 1)
                    ID = grdDetails.GetRowData(Row);
                for (int i = 0; i < grdDetails.Rows; i++)
                {
                    if (grdDetails.GetRowData(i) > 0)
                        rowdata++;
                }
                ShowUmsDetails(Row, rowdata, ID);
            }
        }

        public int Row
        {
            get
            {
                // The selected row of whichever grid holds bookings for this variant.
                if (IsUmsatzVariante)
                    return grdKats.Row;
                else
                    return grdDetails.Row;
            }
        }

        public int ID
        {
            get
            {
                if (IsUmsatzVariante)
                    return grdKats.GetRowData(grdKats.Row);
                else
                    return grdDetails.GetRowData(grdDetails.Row);
            }
        }

        public int Rows
        {
            get
            {
                // Counts only rows with positive row data, leaving out blank and sum rows.
                int iRet = 0;
                if (IsUmsatzVariante)
                {
                    for (int i = 0; i < grdKats.Rows; i++)
                    {
                        if (grdKats.GetRowData(i) > 0) iRet++;
                    }
                }
                else
                {
                    for (int i = 0; i < grdDetails.Rows; i++)
                    {
                        if (grdDetails.GetRowData(i) > 0) iRet++;
                    }
                }
                return iRet;
            }
        }

        private void grdKats_Popup(string key, Procs.MibelixContextMenu.PopupClickEvent clickEvent)
        {
            // Unlike grdData_Popup, this leaves _Details unchanged.
            PopupShow(clickEvent, false);
        }

        private void grdKats_PopupClick(string key)
        {
            PopupClicked(key);
        }

        private void grdData_Popup(string key, Procs.MibelixContextMenu.PopupClickEvent clickEvent)
        {
            _Details = false;
            PopupShow(clickEvent, false);
        }

        private void grdData_PopupClick(string key)
        {
            PopupClicked(key);
        }

        private void imgAuswertung_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Image menus are reported as not coming from the detail grid.
            PopupShow(null, false);
        }

        private void Popup_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem tmpMenu = sender as MenuItem;
            // The menu item's Tag is the key passed on.
            PopupClicked(tmpMenu.Tag.ToString());
        }

        private void PopupShow(Procs.MibelixContextMenu.PopupClickEvent clickEvent, bool Details = false)
        {
            if (Popup != null)
            {
                Popup(clickEvent, Details);
            }
        }

        private void PopupClicked(string key)
        {
            if (PopupClick != null)
            {
                PopupClick(key);
            }
        }

        /// <summary>
        /// Reads the earliest booking date through SQL.MakeMinString, whose result column is "MIN
        /// (Buchungsdatum)", converts it through ConvHbci2Date, and returns DateTime.MinValue when
        /// there is no row or value.
        /// </summary>
        private DateTime GetFirstDateForKonto(int iKontoID)
        {
            string sSql = SQL.MakeMinString(iKontoID);
            RecordSet recordSet = new RecordSet(sSql, mDB);
            recordSet.MoveFirst();
            if (!(recordSet.EOF))
            {
                if (recordSet.GetValue("MIN (Buchungsdatum)") != null)
                    return Convert.ToDateTime(MibelixProcs.ConvHbci2Date(recordSet.GetValue("MIN (Buchungsdatum)")));
            }
            return DateTime.MinValue;
        }

        private DateTime GetLastDateForKonto(int iKontoID)
        {
            // Counterpart for the latest booking date, read from the column "Buchungsdatum".
            string sSql = SQL.MakeMaxString(iKontoID);
            RecordSet recordSet = new RecordSet(sSql, mDB);
            recordSet.MoveFirst();
            if (!(recordSet.EOF))
            {
                if (recordSet.GetValue("Buchungsdatum") != null)
                    return Convert.ToDateTime(MibelixProcs.ConvHbci2Date(recordSet.GetValue("Buchungsdatum")));
            }
            return DateTime.MinValue;
        }

        private void bereich_SelectionChanged()
        {
            // Monat nur bei Bereichen mit Monaten (z.B.: letzte 12 Monate) oder aktuellem Jahr
            bool bMonat = bereich.Bereich.IndexOf("Monate") > 0 || 
                bereich.Bereich.IndexOf("aktuelles Kalenderjahr") > -1;
            // "Monate" must appear after the first character, while "aktuelles Kalenderjahr" may
            // appear anywhere; Hidden keeps the checkbox's space in the layout.
            chkMonth.Visibility = bMonat ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        private void grdDetails_Popup(string key, Procs.MibelixContextMenu.PopupClickEvent clickEvent)
        {
            // Detail-grid menus mark the detail grid as current before asking the host for the
            // menu.
            _Details = true;
            PopupShow(clickEvent, true);
        }

        private void grdDetails_PopupClick(string key)
        {
            PopupClicked(key);
        }

        private void grdDetails_GridClicked(int Row, int ID)
        {
            // These three click handlers only decide which grid print, export and menus use.
            _Details = true;
        }

        private void grdData_GridClicked(int Row, int ID)
        {
            _Details = false;
        }

        private void grdKats_GridClicked(int Row, int ID)
        {
            _Details = false;
        }
    }
}
