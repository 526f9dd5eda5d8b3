using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// One cell of the evaluation table. Amount cells (IsBetrag) keep the value in Betrag and its stored text
    /// form ("1234,50") in Data; other cells keep their text in Data. SQL/SQLZusatz/Filter select the bookings
    /// behind the cell for the detail view.
    /// </summary>
    public class AuswDataCell
    {
        public int Column { get; set; }
        public string Data { get; set; } = "";
        public double Betrag { get; set; }
        public bool IsBetrag { get; set; }
        public bool Fett { get; set; }
        public string SQL { get; set; } = "";
        public string SQLZusatz { get; set; }
        public string Filter { get; set; } = "";
        public int RowData { get; set; }

        public AuswDataCell() { }

        public AuswDataCell(int iCol, string sData, double dBetrag, bool bBetrag, string sSQL)
            : this(iCol, sData, dBetrag, bBetrag, false, sSQL) { }

        public AuswDataCell(int iCol, string sData, double dBetrag, bool bBetrag, bool bFett, string sSQL = "", int iRowData = 0)
        {
            Column = iCol;
            Betrag = bBetrag ? dBetrag : 0;
            IsBetrag = bBetrag;
            Data = bBetrag ? MibelixProcs.Betrag2String(dBetrag) : sData ?? "";
            Fett = bFett;
            SQL = sSQL ?? "";
            RowData = iRowData;
        }
    }

    /// <summary>
    /// One row: cell 0 is the label, then one cell per period, then the horizontal sum columns. RowKey below 0
    /// marks sum, balance and empty rows (Global.ROWKEY_*); RowData holds the account or category ID.
    /// </summary>
    public class AuswDataRow
    {
        public List<AuswDataCell> Cells = new List<AuswDataCell>();
        public int RowKey { get; set; }
        public int RowData { get; set; }
        public int ParentID { get; set; }
        public int Outlinelevel { get; set; }
        public int AuswahlID { get; set; }
        public bool Fett { get; set; }

        public void Add(AuswDataCell cell) { Cells.Add(cell); }
        public int Count { get { return Cells.Count; } }
        public AuswDataCell Data(int iCol) { return Cells[iCol]; }

        /// <summary>Sum of the amount cells from column 1 up to (not including) iEnd.</summary>
        internal double Summe(int iEnd)
        {
            double d = 0;
            for (int i = 1; i < iEnd && i < Cells.Count; i++)
                if (Cells[i].IsBetrag) d += Cells[i].Betrag;
            return Math.Round(d, 2);
        }
    }

    /// <summary>
    /// Result table of an evaluation. Row 0 is the header with the period names; sums are added as rows
    /// (SummeVertical, Zwischensumme) and as columns at the right (SummeHorizontal, AverageHorizontal,
    /// BerechneProzentSatz*), counted in mSumHoriz.
    /// </summary>
    public class AuswDataTable
    {
        public List<AuswDataRow> Rows = new List<AuswDataRow>();
        /// <summary>Number of sum/percent/mean columns added at the right.</summary>
        public int mSumHoriz = 0;
        /// <summary>Number of sum rows added by SummeVertical/SummeVerticalDetail.</summary>
        int mSumVert = 0;

        public int Count { get { return Rows.Count; } }
        public int Columns { get { return Rows.Count > 0 ? Rows[0].Count : 0; } }
        public int SumColumns { get { return mSumHoriz; } }
        public int SumHoriz() { return mSumHoriz; }
        public int SumVert() { return mSumVert; }
        public AuswDataRow Data(int iRow) { return Rows[iRow]; }
        public void Add(AuswDataRow row) { Rows.Add(row); }
        public void Insert(int iRow, AuswDataRow row) { Rows.Insert(iRow, row); }

        public void AddEmptyRow()
        {
            AuswDataRow row = new AuswDataRow();
            row.RowKey = Global.ROWKEY_EMPTY;
            for (int i = 0; i < Columns; i++) row.Add(new AuswDataCell(i, " ", 0, false, false));
            Rows.Add(row);
        }

        /// <summary>
        /// Adds a sum row over the rows from iVon on (at iZeile, -1 = at the end). bOhneSummen leaves out rows
        /// with a negative RowKey (sum, subtotal and empty rows); bSumme names the row "Summe", else "Saldo".
        /// iRowKey 0 gives ROWKEY_SUMME or ROWKEY_SALDO.
        /// </summary>
        public void SummeVertical(int iZeile, bool bOhneSummen, int iVon, bool bSumme, bool bFett, int iRowKey)
        {
            AddSummenZeile(iZeile, bOhneSummen, iVon, bSumme, bFett, iRowKey, 1);
        }

        /// <summary>Same as SummeVertical for the booking lists, whose only amount is in the last column.</summary>
        public void SummeVerticalDetail(int iZeile, bool bOhneSummen, int iVon, bool bSumme, bool bFett, int iRowKey)
        {
            AddSummenZeile(iZeile, bOhneSummen, iVon, bSumme, bFett, iRowKey, Columns - 1);
        }

        void AddSummenZeile(int iZeile, bool bOhneSummen, int iVon, bool bSumme, bool bFett, int iRowKey, int iErste)
        {
            int iCols = Columns;
            double[] d = new double[iCols];
            bool[] b = new bool[iCols];
            for (int r = Math.Max(iVon, 1); r < Rows.Count; r++)
            {
                if (bOhneSummen && Rows[r].RowKey < 0) continue;
                for (int c = iErste; c < iCols && c < Rows[r].Count; c++)
                    if (Rows[r].Cells[c].IsBetrag) { d[c] += Rows[r].Cells[c].Betrag; b[c] = true; }
            }
            AuswDataRow row = new AuswDataRow();
            row.RowKey = iRowKey != 0 ? iRowKey : (bSumme ? Global.ROWKEY_SUMME : Global.ROWKEY_SALDO);
            row.Fett = bFett;
            row.Add(new AuswDataCell(0, bSumme ? Global.COL_SUMME : Global.COL_SALDO, 0, false, bFett));
            for (int c = 1; c < iCols; c++)
                row.Add(b[c] || c == iCols - 1 ? new AuswDataCell(c, "", Math.Round(d[c], 2), true, bFett) : new AuswDataCell(c, " ", 0, false, bFett));
            if (iZeile < 0 || iZeile >= Rows.Count) Rows.Add(row); else Rows.Insert(iZeile, row);
            mSumVert++;
        }

        /// <summary>Adds the column "Summe": per row the sum of its period cells.</summary>
        public void SummeHorizontal()
        {
            int iEnd = Columns - mSumHoriz;
            AddSpalte(Global.COL_SUMME, row => row.Summe(iEnd), null);
        }

        /// <summary>Adds the column "Durchschnitt": per row the mean over the period columns.</summary>
        public void AverageHorizontal()
        {
            int iPerioden = Columns - mSumHoriz - 1;
            AddSpalte(Global.COL_MEAN, row => iPerioden > 0 ? row.Summe(iPerioden + 1) / iPerioden : 0, null);
        }

        /// <summary>
        /// Adds "% Summe": each row's sum as share of the sum of all category rows of the same sign
        /// (income or expenses).
        /// </summary>
        public void BerechneProzentSatzSumme()
        {
            int iSum = SummenSpalte();
            if (iSum < 0) return;
            double dEin = 0, dAus = 0;
            foreach (AuswDataRow row in Rows.Skip(1).Where(r => r.RowKey >= 0 && r.Count > iSum))
                if (row.Cells[iSum].Betrag > 0) dEin += row.Cells[iSum].Betrag; else dAus += row.Cells[iSum].Betrag;
            AddSpalte(Global.COL_PCNTSUMME, row => Prozent(row.Cells[iSum].Betrag, row.Cells[iSum].Betrag > 0 ? dEin : dAus),
                row => row.RowKey < 0);
        }

        /// <summary>Adds "% OberKat.": each sub-category's sum as share of its parent category's sum.</summary>
        public void BerechneProzentSatzParent()
        {
            int iSum = SummenSpalte();
            if (iSum < 0) return;
            AddSpalte(Global.COL_PCNTKAT, row =>
            {
                AuswDataRow par = Rows.FirstOrDefault(r => r.RowKey >= 0 && r.RowData == row.ParentID && r != Rows[0]);
                double dPar = par == null ? 0 : ZwischenWert(par, iSum);
                return Prozent(row.Cells[iSum].Betrag, dPar);
            }, row => row.RowKey < 0 || row.Outlinelevel < 1);
        }

        /// <summary>Inserts a subtotal row "Gesamt &lt;name&gt;" (ROWKEY_ZWISCH_SALDO) after every category that has sub-categories.</summary>
        public void Zwischensumme() { AddZwischensummen(false); }

        /// <summary>Like Zwischensumme, for main categories (outline level 0) only.</summary>
        public void ZwischensummeHauptKat() { AddZwischensummen(true); }

        void AddZwischensummen(bool bNurHaupt)
        {
            for (int r = Rows.Count - 1; r > 0; r--)
            {
                AuswDataRow par = Rows[r];
                if (par.RowKey < 0 || (bNurHaupt && par.Outlinelevel > 0)) continue;
                int iEnd = r + 1;
                while (iEnd < Rows.Count && Rows[iEnd].RowKey >= 0 && Rows[iEnd].Outlinelevel > par.Outlinelevel) iEnd++;
                if (iEnd == r + 1) continue;
                AuswDataRow sum = new AuswDataRow();
                sum.RowKey = Global.ROWKEY_ZWISCH_SALDO;
                sum.RowData = par.RowData;
                sum.Outlinelevel = par.Outlinelevel;
                sum.Add(new AuswDataCell(0, "Gesamt " + par.Cells[0].Data.Trim(), 0, false, true));
                for (int c = 1; c < Columns; c++)
                {
                    double d = 0;
                    for (int k = r; k < iEnd; k++)
                        if (Rows[k].RowKey >= 0 && c < Rows[k].Count && Rows[k].Cells[c].IsBetrag) d += Rows[k].Cells[c].Betrag;
                    sum.Add(new AuswDataCell(c, "", Math.Round(d, 2), true, true));
                }
                Rows.Insert(iEnd, sum);
            }
        }

        /// <summary>Brings every row to the width of the header row, so each row has a cell in every column.</summary>
        public void CheckRows()
        {
            foreach (AuswDataRow row in Rows)
                while (row.Count < Columns) row.Add(new AuswDataCell(row.Count, " ", 0, false, false));
        }

        /// <summary>The table from row iStart on as DataTable; the column names are the header texts.</summary>
        public DataTable GetData(int iStart)
        {
            DataTable dt = new DataTable();
            if (Rows.Count == 0) return dt;
            foreach (AuswDataCell cell in Rows[0].Cells)
            {
                string s = cell.Data.Trim();
                if (s == "") s = " ";
                while (dt.Columns.Contains(s)) s += " ";
                dt.Columns.Add(s, typeof(string));
            }
            for (int r = iStart; r < Rows.Count; r++)
            {
                DataRow dr = dt.NewRow();
                for (int c = 0; c < dt.Columns.Count && c < Rows[r].Count; c++) dr[c] = Rows[r].Cells[c].Data;
                dt.Rows.Add(dr);
            }
            return dt;
        }

        int SummenSpalte()
        {
            return Rows.Count == 0 ? -1 : Rows[0].Cells.FindIndex(c => c.Data == Global.COL_SUMME);
        }

        double ZwischenWert(AuswDataRow par, int iSum)
        {
            int i = Rows.IndexOf(par);
            AuswDataRow zw = Rows.Skip(i + 1).FirstOrDefault(r => r.RowKey == Global.ROWKEY_ZWISCH_SALDO && r.RowData == par.RowData);
            return (zw ?? par).Cells[iSum].Betrag;
        }

        static double Prozent(double d, double dGesamt)
        {
            return dGesamt == 0 ? 0 : Math.Round(d / dGesamt * 100, 2);
        }

        void AddSpalte(string sName, Func<AuswDataRow, double> wert, Func<AuswDataRow, bool> leer)
        {
            int iCol = Columns;
            Rows[0].Add(new AuswDataCell(iCol, sName, 0, false, true));
            for (int r = 1; r < Rows.Count; r++)
            {
                AuswDataRow row = Rows[r];
                while (row.Count < iCol) row.Add(new AuswDataCell(row.Count, " ", 0, false, false));
                if (row.RowKey == Global.ROWKEY_EMPTY || (leer != null && leer(row)))
                    row.Add(new AuswDataCell(iCol, " ", 0, false, false));
                else
                    row.Add(new AuswDataCell(iCol, "", wert(row), true, row.Fett));
            }
            mSumHoriz++;
        }
    }
}
