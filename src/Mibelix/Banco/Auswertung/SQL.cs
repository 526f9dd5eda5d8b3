using System;
using System.Linq;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Selects of the evaluations. They are kept as text in the cells (detail view, saved evaluations), so the
    /// values (account IDs, dates yyyyMMdd, cost centre) are written into the text; all of them are numbers.
    /// An account ID above 0 selects that account, otherwise the accounts of Global.gAusw.Konten.
    /// </summary>
    public static class SQL
    {
        public const string ORDER = " ORDER BY AuswDatum, BuchungsID";

        public static string MakeSelectString(int iKontoID, DateTime dVon, DateTime dBis)
        {
            return "SELECT * FROM Umsätze WHERE " + Where(iKontoID, dVon, dBis) + ORDER;
        }

        /// <summary>Split parts (UmsZusatz Typ 0) of the bookings in the range.</summary>
        public static string MakeSelectStringZusatz(int iKontoID, DateTime dVon, DateTime dBis)
        {
            return "SELECT * FROM UmsZusatz WHERE Typ = 0 AND " + Where(iKontoID, dVon, dBis) + ORDER;
        }

        /// <summary>Leaves out internal transfers (category -2 "Umbuchung").</summary>
        public static string MakeSelectString_Umbuchung(string sSQL)
        {
            int i = sSQL.IndexOf(" ORDER BY", StringComparison.OrdinalIgnoreCase);
            return i < 0 ? sSQL + " AND Kategorie <> -2" : sSQL.Substring(0, i) + " AND Kategorie <> -2" + sSQL.Substring(i);
        }

        /// <summary>First booking date; read back as column "MIN (Buchungsdatum)".</summary>
        public static string MakeMinString(int iKontoID)
        {
            return "SELECT MIN (Buchungsdatum) FROM Umsätze" + (iKontoID > 0 ? " WHERE KontoID = " + iKontoID : "");
        }

        /// <summary>Last booking date; read back as column "Buchungsdatum".</summary>
        public static string MakeMaxString(int iKontoID)
        {
            return "SELECT MAX(Buchungsdatum) AS Buchungsdatum FROM Umsätze" + (iKontoID > 0 ? " WHERE KontoID = " + iKontoID : "");
        }

        static string Where(int iKontoID, DateTime dVon, DateTime dBis)
        {
            string s = "AuswDatum >= '" + MibelixProcs.ConvDate2Hbci(dVon) + "' AND AuswDatum <= '" + MibelixProcs.ConvDate2Hbci(dBis) + "'";
            if (iKontoID > 0)
                s += " AND KontoID = " + iKontoID;
            else if (Global.gAusw != null && Global.gAusw.Konten.Count > 0)
                s += " AND KontoID IN (" + string.Join(",", Global.gAusw.Konten.Select(k => k.KontoID)) + ")";
            if (Global.gAusw != null && Global.gAusw.Kostenstelle > 0)
                s += " AND Kostenstelle = " + Global.gAusw.Kostenstelle;
            return s;
        }
    }
}
