/*
 * Holds shared static state for evaluations and turns the string codes stored with an evaluation
 * into German display texts for accounts, variant, period and grouping. Every lookup is a pure
 * mapping except GetKonto, which resolves account IDs through User.Konten. Unknown codes give an
 * empty string, or a from-to text for the period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Option;
using System.Windows;

namespace Mibelix.Banco.Exe
{
    public static class clsAuswertung
    {
        #region property
        public static int gAnzahlAuswertungen = 0;
        public static List<AuswData> gListAusw = new List<AuswData>(); 
        /// <summary>
        /// gAusCol, gAusName and gGeladeneAusw have no initializer and are null until assigned;
        /// gListAusw starts as an empty list.
        /// </summary>
        public static List<string> gAusCol;
        public static List<string> gAusName;
        public static int gAktAusw = 0;
        public static List<string> gGeladeneAusw;
        public const string KEINE_GESP_AUSW = "Keine gespeichete Auswertungen vorhanden";
        public const string START_AUSW_TEXT = "Grafik auf der Übersichtsseite";
        public const string INFO_VORTEXT = "Auswertung: ";
        public const string INFO_NEU_AUSW = "Neue Auswertung ";
        #endregion

        #region Informations-Methoden
        /// <summary>
        /// Builds a comma-separated list of account names from a ';'-separated list of account IDs,
        /// where "-1" stands for all accounts. Tokens that are not numbers, or whose lookup throws,
        /// are copied unchanged. Example: "3;x" gives the name of account 3 followed by ", x"; an
        /// empty string gives an empty result.
        /// </summary>
        public static string GetKonto(string sKonten)
        {
            StringBuilder sb = new StringBuilder();

            if (sKonten == "-1")
                return "alle";

            string[] Konten = sKonten.Split(';');
            int ID = 0;
            for (int i = 0; i < Konten.Length; i++)
            {
                try
                {
                    if (int.TryParse(Konten[i], out ID))
                        sb.Append(User.Konten.ItemByID(ID).KontoName);
                    else
                        sb.Append(Konten[i]);
                }
                catch
                {
                    sb.Append(Konten[i]);
                }
                // The separator goes only between items, so the result has no trailing comma.
                if (i < Konten.Length - 1)
                    sb.Append(", ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Maps the stored variant code to its caption; codes without a case, such as "6", return
        /// an empty string.
        /// </summary>
        public static string GetVariant(string sVariant)
        {
            switch (sVariant)
            {
                case "0":
                    return "Gesamt-Einnahmen / Ausgaben";
                case "1":
                    return "Konto-Stand-Entwicklung";
                case "2":
                    return "Auswertung nach Kategorien";
                case "3":
                    return "Buchungen im Detail - Kategorien";
                case "4":
                    return "Auswertung nach Empfänger / Zahlungspfl.";
                case "5":
                    return "Buchungen im Detail - Empfänger";
                case "7":
                    return "Umsätze";
                case "10":
                    return "Gesamt Einnahmen";
                case "11":
                    return "Gesamt Ausgaben";
            }

            return "";
        }

        /// <summary>
        /// Maps period codes 0 to 11 to fixed captions. Any other code is treated as a custom range
        /// built from von and bis; for example, code "12" with A and B gives "von A bis B".
        /// </summary>
        public static string GetZeitraum(string arr, string von, string bis)
        {
            switch (arr)
            {
                case "0":
                    return "aktuelles Kalenderjahr";
                case "1":
                    return "letztes Kalenderjahr";
                case "2":
                    return "aktueller Monat";
                case "3":
                    return "letzter Monat";
                case "4":
                    return "letzte 30 Tage";
                case "5":
                    return "aktuelles Quartal";
                case "6":
                    return "letztes Quartal";
                case "7":
                    return "letzte 3 Monate";
                case "8":
                    return "letzte 6 Monate";
                case "9":
                    return "letzte 9 Monate";
                case "10":
                    return "letzte 12 Monate";
                case "11":
                    return "alle";
            }
            return ("von " + von + " bis " + bis);
        }

        /// <summary>
        /// Maps the grouping code to a comparison caption; codes other than 1, 3, 12, 52 and 365
        /// return an empty string.
        /// </summary>
        public static string GetZusammenfassung(string Zeit)
        {
            switch (Zeit)
            {
                case "1":
                    return "Monatsvergleich";
                case "3":
                    return "Quartalsvergleich";
                case "12":
                    return "Jahresvergleich";
                case "52":
                    return "Wochenvergleich";
                case "365":
                    return "Tagesvergleich";
            }

            return ("");
        }
        #endregion
        
    }
}
