/*
 * Builds chart data from the evaluation table held in Global.gAusw and passes it to a
 * UCBanco7Chart control. ZeigeChart first works out a row and column window from the table's
 * shape, the mode and the variant flags, and stores it in four static fields. The display methods
 * then read that window, so ZeigeChart must run before them. ZeigeChartVergleich draws one series
 * with a point per row for a single column, while the Verlauf methods draw one series per
 * qualifying row across the column window and then pick an x-axis label interval from its width.
 * Row 0 holds column headers and column 0 holds row labels, which become axis labels and series
 * names.
 */
using System;
using System.Deployment.Internal;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using System.Windows.Controls;

using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Controls;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// All members are static, so the window fields are shared by every chart drawn in the process;
    /// a display method called without ZeigeChart uses the window left by the previous call.
    /// </summary>
    public static class Chart
    {

        /// <summary>
        /// First table row to plot. Unlike the other three fields it is not reset in ChangeStart
        /// mode, so it carries over from the previous call.
        /// </summary>
        private static int mChartRow;
        /// <summary>
        /// Exclusive upper row bound; every row loop runs while the row index is below it.
        /// </summary>
        private static int mChartRowEnd;
        /// <summary>
        /// First data column; the value 1 skips the label column 0.
        /// </summary>
        private static int mChartCol;
        /// <summary>
        /// Exclusive column bound: row 0's cell count minus cData.mSumHoriz, so trailing horizontal
        /// sum columns are left out. With 14 cells and mSumHoriz 1 the chart covers columns 1 to
        /// 12.
        /// </summary>
        private static int mChartColEnd;

        /// <summary>
        /// Chart erstellen
        /// </summary>
        /// <param name="ausw"></param>
        /// <param name="bKomplett"></param>
        /// <param name="bStart"></param>
        /// <param name="gridCol"></param>
        /// <param name="iChartTyp"></param>
        public static void ZeigeChart(AuswData ausw, bool bKomplett, bool bStart, int gridCol, int iChartTyp, bool bVergleich, clsChartIntervals c, UCBanco7Chart mChart)
        {
            // Stores the evaluation globally; the overload below and every display method read
            // Global.gAusw rather than a parameter.
            Global.gAusw = ausw;
            ZeigeChart(bKomplett, bStart, gridCol, iChartTyp, bVergleich, c, mChart);
        }

        public static void ZeigeChart(bool bKomplett, bool bStart, int gridCol, int iChartTyp, bool bVergleich, clsChartIntervals c, UCBanco7Chart mChart)
        {
            // In ChangeStart mode only the column start and both end bounds are recomputed, and
            // mChartRow keeps its last value. Every branch reads Rows[0], so the table needs at
            // least one row.
            if (Global.gModus == Global.eModus.ChangeStart)
            {
                mChartCol = 1;
                mChartRowEnd = Global.gAusw.cData.Rows.Count;
                mChartColEnd = Global.gAusw.cData.Rows[0].Count - Global.gAusw.cData.mSumHoriz;

            }
            else
            {
                // For a start call or a totals-only evaluation the window begins at the last row,
                // e.g. 12 rows give mChartRow 11, so only the final row is plotted unless the
                // variant switch below changes it.
                if (bStart || (Global.gAusw.NurSumme))
                {
                    mChartRow = 1;
                    mChartCol = 1;
                    mChartRowEnd = Global.gAusw.cData.Rows.Count;
                    mChartColEnd = Global.gAusw.cData.Rows[0].Count - Global.gAusw.cData.mSumHoriz;
                    mChartRow = mChartRowEnd - 1;
                }
                else
                {
                    // Otherwise all rows from 1 upward are plotted, which skips header row 0.
                    mChartRow = 1;
                    mChartCol = 1;
                    mChartRowEnd = Global.gAusw.cData.Rows.Count;
                    mChartColEnd = Global.gAusw.cData.Rows[0].Count - Global.gAusw.cData.mSumHoriz;
                }
            }
            // Totals-only output has to show the Saldo/Summe rows, so the flag that hides them is
            // cleared first; with both set, the EinAus filter would drop every row.
            if ((Global.gAusw.NurSumme) && (Global.gAusw.NoSaldo))
                Global.gAusw.NoSaldo = false;
            // The variant adjusts the start and end rows chosen above.
            switch (Global.gAusw.Variante)
            {
                case Global.eVariante.Kontostand:
                    if (Global.gAusw.NurSumme)
                        mChartRow = mChartRowEnd - 1;
                    break;
                case Global.eVariante.Ein:
                    if (Global.gAusw.NurSumme)
                        mChartRow = mChartRowEnd - 1;
                    break;
                case Global.eVariante.Aus:
                    if (Global.gAusw.NurSumme)
                        mChartRow = mChartRowEnd - 1;
                    break;
                // For income/expense with totals only, the last three rows are plotted: with 20
                // rows mChartRow becomes 17 and rows 17 to 19 are drawn. Without totals-only the
                // window starts at row 1.
                case Global.eVariante.EinAus:
                    if ((Global.gAusw.NurSumme) && (Global.gAusw.NoSaldo))
                    {
                        mChartRow = mChartRowEnd - 3;
                        mChartRowEnd -= 1;
                    }
                    else if (Global.gAusw.NurSumme)
                        mChartRow = mChartRowEnd - 3;
                    else
                        mChartRow = 1;
                    break;
                // The category comparison leaves out the last row by moving the exclusive end in
                // by one.
                case Global.eVariante.KategorieVergleich:
                    mChartRowEnd -= 1;
                    break;
                // Any other variant starts at row 1, overriding the start row set above.
                default:
                    mChartRow = 1;
                    break;
            }
            if (Global.gAusw.Waehrung != "") Global.gAusw.Waehrung = "EUR";
            // With the window fixed, the comparison draws one column across rows, and the course
            // view draws the whole window.
            if (bVergleich == true)
                ZeigeChartVergleich(c, mChart);
            else
                ZeigeChartVerlauf(mChart);
            // The currency symbol is set after the data has been passed to the control.
            mChart.Currency = "€";
        }

        /// <summary>
        /// Draws a single series with one point per row, using the value in column c.Index, or
        /// column 0 when c is null. Each point gets the row's own color, sits at x = row index and
        /// is labelled with the row text. Zero values are never added, and negative values are
        /// drawn as their magnitude.
        /// </summary>
        public static void ZeigeChartVergleich(clsChartIntervals c, UCBanco7Chart mChart)
        {

            try
            {
                // Only the end bound is logged because this loop starts at row 0, not at
                // mChartRow.
                Global.WriteProtokoll("ZeigeChartVergleich: bis " + mChartRowEnd.ToString());
                DataContainerBanco mChartContainer = new DataContainerBanco();
                DataItemBancoSeria mDataItem = new DataItemBancoSeria();
                var i = 0;
                if (c != null) i = c.Index;
                Color color;
                color = Color.FromArgb(255, 0, 0);
                // The series is named after the header cell of the chosen column and colored red,
                // while each point added below carries its own color.
                mDataItem = mChartContainer.createDataSeria(Global.gAusw.Data(0, i), color.ToArgb());

                int iRowKey = 0;
                int iRowData = 0;
                int iColor = 0;
                double dValue = 0;
                for (int iRow = 0; iRow < mChartRowEnd; iRow++)
                {
                    // Rows at or past cData.Count are skipped even when they are below
                    // mChartRowEnd.
                    if (iRow < Global.gAusw.cData.Count)
                    {

                        iRowData = Global.gAusw.cData.Rows[iRow].RowData;
                        iRowKey = Global.gAusw.cData.Rows[iRow].RowKey;


                        // With main categories only, subtotal rows keyed -5 are plotted with the
                        // "Gesamt " prefix removed from their label. Other rows must be top-level
                        // and have a non-negative key.
                        if (Global.gAusw.NurHauptKat)
                        {
                            if (iRowKey == -5) //Gesamt-Zwischensaldo
                            {
                                iColor = clsAuswColor.GetSeriaColor(iRow, 0);
                                dValue = Math.Abs(Global.gAusw.Value(iRow, i));
                                if (dValue != 0)
                                    mDataItem.addDataPointWithColor((double)iRow, dValue, Global.gAusw.Data(iRow, 0).Replace("Gesamt ", ""), iColor);
                            }
                            else
                            {
                                if (Global.gAusw.cData.Rows[iRow].Outlinelevel > 0 || iRowKey < 0) continue;
                                if (iRowKey > -1)
                                {
                                    iColor = clsAuswColor.GetSeriaColor(iRow, 0);
                                    dValue = Math.Abs(Global.gAusw.Value(iRow, i));
                                    if (dValue != 0)
                                    {
                                        // HauptKatSumme plots each top-level row's own total.
                                        if (Global.gAusw.HauptKatSumme)
                                        {
                                            if (Global.gAusw.cData.Rows[iRow].Outlinelevel == 0)
                                            {
                                                iColor = clsAuswColor.GetSeriaColor(iRow, 0);
                                                dValue = Math.Abs(Global.gAusw.Value(iRow, i));
                                                if (dValue != 0)
                                                {
                                                    mDataItem.addDataPointWithColor((double)iRow, dValue, Global.gAusw.Data(iRow, 0), iColor);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Otherwise a top-level row is left out when the next
                                            // row is indented, that is, when sub rows follow it.
                                            if (Global.gAusw.cData.Rows[iRow + 1].Outlinelevel > 0) continue;
                                            mDataItem.addDataPointWithColor((double)iRow, dValue, Global.gAusw.Data(iRow, 0), iColor);
                                        }
                                    }
                                }


                            }
                        }
                        else
                        {
                            // Without the main-category filter, every row with a non-negative key
                            // and a non-zero value becomes a point.
                            if (iRowKey > -1)
                            {
                                iColor = clsAuswColor.GetSeriaColor(iRow, 0);
                                dValue = Math.Abs(Global.gAusw.Value(iRow, i));
                                if (dValue != 0)
                                    mDataItem.addDataPointWithColor((double)iRow, dValue, Global.gAusw.Data(iRow, 0), iColor);
                            }
                        }

                    }

                }

                // The series is added only after all its points, then the container is handed to
                // the chart, and the numeric chart type is set afterwards.
                mChartContainer.addDataSeria(mDataItem);
                mChart.showData(mChartContainer);
                mChart.ChartTypeAsInt = 28;
            }
            catch (Exception ex)
            {
                // Any exception is reported in a message box titled with the method name and is
                // not rethrown; showData is skipped if the failure happens before it.
                MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.Message, "ZeigeChartVergleich");
            }

        }


        /// <summary>
        /// Dispatches by variant: income/expense and category comparison have their own filters,
        /// and every other variant is handled inline with one series per qualifying row.
        /// </summary>
        public static void ZeigeChartVerlauf(UCBanco7Chart mChart)
        {
            if (Global.gAusw.Variante == Global.eVariante.EinAus)
            {
                Global.WriteProtokoll("ZeigeChartVerlaufEinAus: von " + mChartRow.ToString() + ", " + mChartCol.ToString() + " bis " + mChartRowEnd.ToString() + ", " + mChartColEnd.ToString());
                ZeigeChartVerlaufEinAus(mChart);
            }
            else
            if (Global.gAusw.Variante == Global.eVariante.KategorieVergleich)
            {
                Global.WriteProtokoll("ZeigeChartVerlaufKat: von " + mChartRow.ToString() + ", " + mChartCol.ToString() + " bis " + mChartRowEnd.ToString() + ", " + mChartColEnd.ToString());
                ZeigeChartVerlaufKat(mChart);
            }
            else
            {
                try
                {
                    Global.WriteProtokoll("ZeigeChartVerlauf: von " + mChartRow.ToString() + ", " + mChartCol.ToString() + " bis " + mChartRowEnd.ToString() + ", " + mChartColEnd.ToString());
                    DataContainerBanco mChartContainer = new DataContainerBanco();
                    DataItemBancoSeria mDataItem = new DataItemBancoSeria();
                    var sData = "";
                    var iRowKey = 0;
                    int iColor = 0;
                    // Rows come from the stored window; the iRow > -1 guard skips negative start
                    // rows.
                    for (int iRow = mChartRow; iRow < mChartRowEnd; iRow++)
                    {
                        if (iRow > -1)
                        {
                            // The label is trimmed, so padded total rows still match the names
                            // tested below.
                            sData = Global.gAusw.Data(iRow, 0).Trim();
                            iRowKey = Global.gAusw.cData.Rows[iRow].RowKey;
                            if (sData != "")
                            {
                                Global.WriteProtokoll("ZeigeChartVerlauf: Row " + iRow.ToString() + ", RowKey " + iRowKey.ToString() + ", sData " + sData);
                                // Rows with a non-negative key are categories; rows keyed -4 are
                                // plotted only when their label is one of the four total names.
                                if (iRowKey > -1 || (iRowKey == -4 && (sData == "Summe" || sData == "Saldo" || sData == "Einnahmen" || sData == "Ausgaben")))
                                {
                                    iColor = clsAuswColor.GetSeriaColor(iRow, 0);
                                    mDataItem = mChartContainer.createDataSeria(sData, iColor);
                                    // One point per window column, with x as the column index and
                                    // the header text from row 0 as its label.
                                    for (int iCol = mChartCol; iCol < mChartColEnd; iCol++)
                                    {
                                        // Account balances and Saldo rows keep their sign. Other
                                        // rows are drawn as absolute amounts rounded to two
                                        // decimals, so -12.346 becomes 12.35.
                                        if (Global.gAusw.Variante == Global.eVariante.Kontostand || Global.gAusw.Variante == Global.eVariante.KategorieVergleich)
                                            mDataItem.addDataPoint(iCol, Global.gAusw.Value(iRow, iCol), Global.gAusw.Data(0, iCol));
                                        else if (Global.gAusw.Data(iRow, 0).Trim() == "Saldo")
                                            mDataItem.addDataPoint(iCol, Global.gAusw.Value(iRow, iCol), Global.gAusw.Data(0, iCol));
                                        else
                                            mDataItem.addDataPoint(iCol, Math.Round(Math.Abs(Global.gAusw.Value(iRow, iCol)), 2), Global.gAusw.Data(0, iCol));
                                    }
                                    mChartContainer.addDataSeria(mDataItem);
                                    Global.WriteProtokoll("ZeigeChartVerlauf: addDataSeria Zeile = " + iRow.ToString());
                                }
                            }
                        }
                    }
                    // All series are handed to the chart in one call after the loop.
                    mChart.showData(mChartContainer);

                    // The label interval grows with the window width: 240 columns give 240/25 = 9,
                    // and 150 give 150/20 = 7 by integer division. Widths from 51 to 100 give 2,
                    // and 30 to 50 give 1. Below 30 every column is labelled and the custom label
                    // is cleared.
                    var iVisibleCol = mChartColEnd - mChartCol;
                    if (iVisibleCol < 30)
                    {
                        mChart.AxisXInterval = 1;
                        mChart.AxisXCustomLabel = "";
                    }
                    else if (iVisibleCol > 200)
                        mChart.AxisXInterval = (int)(iVisibleCol / 25);
                    else if (iVisibleCol > 100)
                        mChart.AxisXInterval = (int)(iVisibleCol / 20);
                    else if (iVisibleCol > 50)
                        mChart.AxisXInterval = 2;
                    else
                        mChart.AxisXInterval = 1;
                    // Only this path stores the control in Global.gChart.
                    Global.gChart = mChart;

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.Message, "ZeigeChartVerlauf");
                }
            }
        }
        /// <summary>
        /// Income/expense course: one series per row that passes three filters, with values drawn
        /// unrounded.
        /// </summary>
        public static void ZeigeChartVerlaufEinAus(UCBanco7Chart mChart)
        {
            try
            {
                DataContainerBanco mChartContainer = new DataContainerBanco();
                DataItemBancoSeria mDataItem = new DataItemBancoSeria();
                var sData = "";
                var iRowKey = 0;
                int iColor = 0;

                Global.WriteProtokoll("ZeigeChartVerlaufEinAus: von " + mChartRow.ToString() + ", " + mChartCol.ToString() + " bis " + mChartRowEnd.ToString() + ", " + mChartColEnd.ToString());
                for (int iRow = mChartRow; iRow < mChartRowEnd; iRow++)
                {
                    if (iRow > -1)
                    {
                        // The label is not trimmed here, so the Saldo/Summe tests need the exact
                        // text.
                        sData = Global.gAusw.Data(iRow, 0);
                        iRowKey = Global.gAusw.cData.Rows[iRow].RowKey;
                        if (sData != "")
                        {
                            Global.WriteProtokoll("ZeigeChartVerlaufEinAus: Row " + iRow.ToString() + ", RowKey " + iRowKey.ToString() + ", sData " + sData);
                            // NoSaldo hides total rows, NurSumme keeps only total rows, and
                            // HauptKatSumme drops indented or negative-key rows; a row must pass
                            // every filter whose flag is set.
                            if (Global.gAusw.NoSaldo == true && (sData == "Saldo" || sData == "Summe")) continue;
                            if (Global.gAusw.NurSumme == true)
                            {
                                if ((sData != "Saldo" && sData != "Summe")) continue;
                            }

                            if (Global.gAusw.HauptKatSumme == true)
                            {
                                if ((Global.gAusw.cData.Rows[iRow].Outlinelevel > 0 || iRowKey < 0)) continue;
                            }
                            iColor = clsAuswColor.GetSeriaColor(iRow, 0);
                            mDataItem = mChartContainer.createDataSeria(sData, iColor);

                            for (int iCol = mChartCol; iCol < mChartColEnd; iCol++)
                            {
                                // Same sign rule as the general course view, but without rounding
                                // to two decimals.
                                if (Global.gAusw.Variante == Global.eVariante.Kontostand || Global.gAusw.Variante == Global.eVariante.KategorieVergleich)
                                    mDataItem.addDataPoint(iCol, Global.gAusw.Value(iRow, iCol), Global.gAusw.Data(0, iCol));
                                else if (Global.gAusw.Data(iRow, 0).Trim() == "Saldo")
                                    mDataItem.addDataPoint(iCol, Global.gAusw.Value(iRow, iCol), Global.gAusw.Data(0, iCol));
                                else
                                    mDataItem.addDataPoint(iCol, Math.Abs(Global.gAusw.Value(iRow, iCol)), Global.gAusw.Data(0, iCol));
                            }
                            mChartContainer.addDataSeria(mDataItem);
                            Global.WriteProtokoll("ZeigeChartVerlauf: addDataSeria Zeile = " + iRow.ToString());
                        }
                    }
                }

                mChart.showData(mChartContainer);

                // Same width-based label interval as in ZeigeChartVerlauf.
                var iVisibleCol = mChartColEnd - mChartCol;
                if (iVisibleCol < 30)
                {
                    mChart.AxisXInterval = 1;
                    mChart.AxisXCustomLabel = "";
                }
                else if (iVisibleCol > 200)
                    mChart.AxisXInterval = (int)(iVisibleCol / 25);
                else if (iVisibleCol > 100)
                    mChart.AxisXInterval = (int)(iVisibleCol / 20);
                else if (iVisibleCol > 50)
                    mChart.AxisXInterval = 2;
                else
                    mChart.AxisXInterval = 1;

            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.Message, "ZeigeChartVerlauf");
            }
        }
        /// <summary>
        /// Category comparison course. With main categories only, each -5 subtotal row becomes a
        /// series, and a top-level row is drawn itself only when its block has no such subtotal.
        /// </summary>
        public static void ZeigeChartVerlaufKat(UCBanco7Chart mChart)
        {
            try
            {
                DataContainerBanco mChartContainer = new DataContainerBanco();
                DataItemBancoSeria mDataItem = new DataItemBancoSeria();
                var sData = "";
                var iRowKey = 0;
                var iRowKeyLast = 0;
                int iColor = 0;
                Global.WriteProtokoll("ZeigeChartVerlaufKat: von " + mChartRow.ToString() + ", " + mChartCol.ToString() + " bis " + mChartRowEnd.ToString() + ", " + mChartColEnd.ToString());
                for (int iRow = mChartRow; iRow < mChartRowEnd; iRow++)
                {
                    if (iRow > -1)
                    {
                        sData = Global.gAusw.Data(iRow, 0);
                        iRowKey = Global.gAusw.cData.Rows[iRow].RowData;
                        if (iRow > 0) iRowKeyLast = Global.gAusw.cData.Rows[iRow - 1].RowData;
                        // RowKey drives the filters below, while the series name comes from column
                        // 0.
                        iRowKey = Global.gAusw.cData.Rows[iRow].RowKey;
                        if (sData != "")
                        {
                            if (Global.gAusw.NurHauptKat)
                            {
                                if (iRowKey == -5) //Gesamt-Zwischensaldo
                                {
                                    iColor = clsAuswColor.GetSeriaColor(iRow, 0);
                                    mDataItem = mChartContainer.createDataSeria(sData, iColor);
                                    for (int iCol = mChartCol; iCol < mChartColEnd; iCol++)
                                    {
                                        if (Global.gAusw.Variante == Global.eVariante.Kontostand || Global.gAusw.Variante == Global.eVariante.KategorieVergleich)
                                            mDataItem.addDataPoint(iCol, Global.gAusw.Value(iRow, iCol), Global.gAusw.Data(0, iCol));
                                        else if (Global.gAusw.Data(iRow, 0).Trim() == "Saldo")
                                            mDataItem.addDataPoint(iCol, Global.gAusw.Value(iRow, iCol), Global.gAusw.Data(0, iCol));
                                        else
                                            mDataItem.addDataPoint(iCol, Math.Abs(Global.gAusw.Value(iRow, iCol)), Global.gAusw.Data(0, iCol));
                                    }
                                    mChartContainer.addDataSeria(mDataItem);
                                }
                                else
                                {
                                    // Indented and negative-key rows are skipped, and
                                    // HasZwischensaldo checks the rows after this one for a
                                    // subtotal.
                                    if ((Global.gAusw.cData.Rows[iRow].Outlinelevel > 0 || iRowKey < 0)) continue;
                                    if (HasZwischensaldo(iRow + 1)) continue;
                                    iColor = clsAuswColor.GetSeriaColor(iRow, 0);
                                    mDataItem = mChartContainer.createDataSeria(sData, iColor);
                                    for (int iCol = mChartCol; iCol < mChartColEnd; iCol++)
                                    {
                                        if (Global.gAusw.Variante == Global.eVariante.Kontostand || Global.gAusw.Variante == Global.eVariante.KategorieVergleich)
                                            mDataItem.addDataPoint(iCol, Global.gAusw.Value(iRow, iCol), Global.gAusw.Data(0, iCol));
                                        else if (Global.gAusw.Data(iRow, 0).Trim() == "Saldo")
                                            mDataItem.addDataPoint(iCol, Global.gAusw.Value(iRow, iCol), Global.gAusw.Data(0, iCol));
                                        else
                                            mDataItem.addDataPoint(iCol, Math.Abs(Global.gAusw.Value(iRow, iCol)), Global.gAusw.Data(0, iCol));
                                    }
                                    mChartContainer.addDataSeria(mDataItem);
                                }
                            }
                            else
                            {
                                // Without the main-category filter, every row with a non-negative
                                // key becomes a series.
                                if (iRowKey > -1)
                                {
                                    if (Global.gAusw.NurHauptKat && (Global.gAusw.cData.Rows[iRow].Outlinelevel > 0 || iRowKey < 0)) continue;
                                    iColor = clsAuswColor.GetSeriaColor(iRow, 0);
                                    mDataItem = mChartContainer.createDataSeria(sData, iColor);
                                    for (int iCol = mChartCol; iCol < mChartColEnd; iCol++)
                                    {
                                        if (Global.gAusw.Variante == Global.eVariante.Kontostand || Global.gAusw.Variante == Global.eVariante.KategorieVergleich)
                                            mDataItem.addDataPoint(iCol, Global.gAusw.Value(iRow, iCol), Global.gAusw.Data(0, iCol));
                                        else if (Global.gAusw.Data(iRow, 0).Trim() == "Saldo")
                                            mDataItem.addDataPoint(iCol, Global.gAusw.Value(iRow, iCol), Global.gAusw.Data(0, iCol));
                                        else
                                            mDataItem.addDataPoint(iCol, Math.Abs(Global.gAusw.Value(iRow, iCol)), Global.gAusw.Data(0, iCol));
                                    }
                                    mChartContainer.addDataSeria(mDataItem);
                                }
                            }

                        }
                    }
                }
                mChart.showData(mChartContainer);

                // Same width-based label interval as in ZeigeChartVerlauf.
                var iVisibleCol = mChartColEnd - mChartCol;
                if (iVisibleCol < 30)
                {
                    mChart.AxisXInterval = 1;
                    mChart.AxisXCustomLabel = "";
                }
                else if (iVisibleCol > 200)
                    mChart.AxisXInterval = (int)(iVisibleCol / 25);
                else if (iVisibleCol > 100)
                    mChart.AxisXInterval = (int)(iVisibleCol / 20);
                else if (iVisibleCol > 50)
                    mChart.AxisXInterval = 2;
                else
                    mChart.AxisXInterval = 1;

            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.Message, "ZeigeChartVerlauf");
            }
        }
        /// <summary>
        /// Scans down from row within the window and reports whether a -5 subtotal row comes before
        /// the next top-level row. The key is tested before the level, so a -5 row at level 0 still
        /// counts. Reaching mChartRowEnd, or any exception, yields false. Example: a category at
        /// row 4 with sub rows 5 and 6 and a -5 row at 7 gives true for HasZwischensaldo(5).
        /// </summary>
        private static bool HasZwischensaldo(int row)
        {
            int iRowKey = 0;
            try
            {
                for (int iRow = row; iRow < mChartRowEnd; iRow++)
                {
                    iRowKey = Global.gAusw.cData.Rows[iRow].RowKey;
                    if (iRowKey == -5) return true;
                    if (Global.gAusw.cData.Rows[iRow].Outlinelevel == 0) return false;
                }

            }
            catch { };
            return false;
        }
        /// <summary>
        /// Maps a category id to its income flag: 0 gives null, a known category gives its Einnahme
        /// value, an unknown negative id gives false, and an unknown positive id gives null.
        /// </summary>
        private static bool? IsEinnahme(int KatID)
        {
            if (KatID == 0) return null;
            KategorieDaten mDr = Global.mKat.ItemById(KatID);
            if (mDr != null) return mDr.Einnahme;
            if (KatID < 0) return false;
            return null;
        }
        /// <summary>
        /// Converts a GDI+ bitmap into a WPF Image control by encoding it as BMP in memory, and
        /// throws ArgumentNullException for null.
        /// </summary>
        public static System.Windows.Controls.Image ConvertImageToWpfImage(System.Drawing.Bitmap dImg)
        {
            if (dImg is null)
                throw new ArgumentNullException("dImg ", "Bitmap darf nicht null sein.");

            using (var ms = new System.IO.MemoryStream())
            {
                dImg.Save(ms, ImageFormat.Bmp);
                System.Windows.Media.Imaging.BitmapImage bmpImage = new System.Windows.Media.Imaging.BitmapImage();
                bmpImage.BeginInit();
                // BitmapImage gets its own stream over a copy of the bytes, so it does not rely on
                // ms, which the using block disposes on return.
                bmpImage.StreamSource = new System.IO.MemoryStream(ms.ToArray());
                bmpImage.EndInit();

                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                image.Source = bmpImage;
                return image;
            }
        }
    }
}
