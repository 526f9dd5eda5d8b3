/*
 * Matches FindText against fields of the single orders in a collective order. The rows can be grid
 * rows, read through caller-named columns, or database records, read through the fixed FelderDb
 * field list. The Index, ExactText and CaseSensitive settings choose which fields are searched and
 * how text matches. Both lookups share Passt for the comparison.
 */
using System;
using System.Text.RegularExpressions;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Suche in den Einzelaufträgen eines Sammelauftrags. Index wählt das Feld (1 = erstes Feld der Liste),
    /// 0 oder -1 sucht in allen Feldern.
    /// </summary>
    public class clsSammelSuche
    {
        /// <summary>
        /// Index counts from 1 into this array for records, so Index 5 searches only "Betrag". For
        /// grids, Index counts into the Spalten passed in, so both lists must be in the same order
        /// for one Index to mean the same field.
        /// </summary>
        private static readonly string[] FelderDb = { "Name", "Konto_Empf", "BLZ_Empf", "Vwz", "Betrag", "Zusatz" };

        public string FindText = "";
        public int Index = -1;
        public bool ExactText;
        public bool CaseSensitive;

        public bool FindInGrid(MibelixDataGrid grd, int Row, params string[] Spalten)
        {
            for (int i = 0; i < Spalten.Length; i++)
                if ((Index <= 0 || Index == i + 1) && Passt(grd.GetText(Row, Spalten[i]))) return true;
            return false;
        }

        public bool FindInRecordSet(RecordSet rs)
        {
            for (int i = 0; i < FelderDb.Length; i++)
                if ((Index <= 0 || Index == i + 1) && Passt(rs.GetValue(FelderDb[i]))) return true;
            return false;
        }

        private bool Passt(string Wert)
        {
            // An empty field or an empty search text never matches.
            if (string.IsNullOrEmpty(Wert) || string.IsNullOrEmpty(FindText)) return false;
            if (ExactText)
                return Regex.IsMatch(Wert, @"\b" + Regex.Escape(FindText) + @"\b", CaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
            // Without ExactText, any substring matches, so "Miete" also finds "Mieter".
            return Wert.IndexOf(FindText, CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
