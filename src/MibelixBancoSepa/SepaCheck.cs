using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mibelix.Banco.Sepa
{
    /// <summary>
    /// Prüfungen und Umrechnungen für SEPA: IBAN (Prüfziffer nach ISO 13616, Modulo 97), BIC,
    /// Gläubiger-ID, deutsche IBAN aus BLZ und Kontonummer und zurück, SEPA-Vorlauf in
    /// TARGET-Geschäftstagen. Der Grund der letzten fehlgeschlagenen Prüfung steht in ErrorText.
    /// Eine BIC wird nur geprüft, nicht aus der BLZ ermittelt (dazu gibt es hier kein Bankverzeichnis).
    /// </summary>
    public static class SepaCheck
    {
        public static string ErrorText { get; private set; } = "";

        public static string GetErrorText() { return ErrorText; }

        private static bool Fehler(string sText)
        {
            ErrorText = sText;
            return false;
        }

        public static bool IsNumeric(string s)
        {
            return !string.IsNullOrEmpty(s) && s.All(char.IsDigit);
        }

        /// <summary>
        /// Rest modulo 97 der Ziffernfolge, in der Buchstaben als 10 (A) bis 35 (Z) stehen.
        /// </summary>
        private static int Mod97(string s)
        {
            int r = 0;
            foreach (char c in s)
                foreach (char z in char.IsLetter(c) ? (c - 'A' + 10).ToString() : c.ToString()) r = (r * 10 + z - '0') % 97;
            return r;
        }

        public static bool IsIBAN(string sIBAN)
        {
            string s = (sIBAN ?? "").Replace(" ", "").ToUpper();
            if (!Regex.IsMatch(s, "^[A-Z]{2}[0-9]{2}[A-Z0-9]{11,30}$")) return Fehler("Die IBAN hat kein gültiges Format.");
            if (s.StartsWith("DE") && s.Length != 22) return Fehler("Eine deutsche IBAN hat 22 Stellen.");
            if (Mod97(s.Substring(4) + s.Substring(0, 4)) != 1) return Fehler("Die Prüfziffer der IBAN ist falsch.");
            return true;
        }

        public static bool IsBIC(string sBIC)
        {
            if (Regex.IsMatch((sBIC ?? "").Trim().ToUpper(), "^[A-Z]{6}[A-Z0-9]{2}([A-Z0-9]{3})?$")) return true;
            return Fehler("Die BIC hat kein gültiges Format.");
        }

        /// <summary>
        /// BIC im Format prüfen (Großschreibung); ihr Land muss zum Land der IBAN passen.
        /// </summary>
        public static bool CheckBIC(ref string sBIC, string sIBAN)
        {
            sBIC = (sBIC ?? "").Trim().ToUpper();
            if (!IsBIC(sBIC)) return false;
            string s = (sIBAN ?? "").Replace(" ", "").ToUpper();
            if (Regex.IsMatch(s, "^[A-Z]{2}") && sBIC.Substring(4, 2) != s.Substring(0, 2))
                return Fehler("Die BIC gehört nicht zum Land der IBAN.");
            return true;
        }

        /// <summary>
        /// IBAN prüfen und, falls angegeben, die BIC dazu.
        /// </summary>
        public static bool CheckIBANBIC(string sIBAN, ref string sBIC)
        {
            if (!IsIBAN(sIBAN)) return false;
            return string.IsNullOrEmpty(sBIC) || CheckBIC(ref sBIC, sIBAN);
        }

        /// <summary>
        /// IBAN in Vierergruppen (bKompakt: ohne Leerzeichen).
        /// </summary>
        public static string FormatIBAN(string sIBAN, bool bKompakt)
        {
            string s = (sIBAN ?? "").Replace(" ", "").ToUpper();
            if (bKompakt) return s;
            return Regex.Replace(s, ".{4}(?!$)", "$0 ");
        }

        /// <summary>
        /// Gläubiger-ID: Land, 2 Prüfziffern, 3 Zeichen Geschäftsbereich (nicht geprüft), nationale Kennung.
        /// </summary>
        public static bool CheckGlaubigerID(string ID)
        {
            string s = (ID ?? "").Replace(" ", "").ToUpper();
            if (!Regex.IsMatch(s, "^[A-Z]{2}[0-9]{2}[A-Z0-9]{3}[A-Z0-9]{1,28}$")) return Fehler("Die Gläubiger-ID hat kein gültiges Format.");
            if (s.StartsWith("DE") && s.Length != 18) return Fehler("Eine deutsche Gläubiger-ID hat 18 Stellen.");
            if (Mod97(s.Substring(7) + s.Substring(0, 4)) != 1) return Fehler("Die Prüfziffer der Gläubiger-ID ist falsch.");
            return true;
        }

        /// <summary>
        /// Deutsche IBAN aus BLZ (8 Ziffern) und Kontonummer (bis 10 Ziffern); sonst bleiben IBAN und BIC unverändert.
        /// </summary>
        public static void GetIBANandBICFromKonto(string BLZ, string Konto, ref string IBAN, ref string BIC)
        {
            BLZ = (BLZ ?? "").Replace(" ", "");
            Konto = (Konto ?? "").Replace(" ", "");
            if (BLZ.Length != 8 || !IsNumeric(BLZ) || !IsNumeric(Konto) || Konto.Length > 10) return;
            string bban = BLZ + Konto.PadLeft(10, '0');
            IBAN = "DE" + (98 - Mod97(bban + "DE00")).ToString("00") + bban;
        }

        /// <summary>
        /// Macht aus Kontonummer und BLZ die IBAN; eine IBAN bleibt, wie sie ist.
        /// </summary>
        public static void GetIBANandBIC(ref string sKontoOrIBAN, ref string sBLZorBIC)
        {
            if (IsNumeric((sKontoOrIBAN ?? "").Replace(" ", "")))
                GetIBANandBICFromKonto(sBLZorBIC, sKontoOrIBAN, ref sKontoOrIBAN, ref sBLZorBIC);
        }

        /// <summary>
        /// BLZ und Kontonummer (10 Stellen) aus einer deutschen IBAN.
        /// </summary>
        public static bool GetKontoNrFromIBAN(string sIBAN, ref string sKtoNr, ref string sBLZ)
        {
            string s = (sIBAN ?? "").Replace(" ", "").ToUpper();
            if (s.Length != 22 || !s.StartsWith("DE") || !IsNumeric(s.Substring(2))) return Fehler("Keine deutsche IBAN.");
            sBLZ = s.Substring(4, 8);
            sKtoNr = s.Substring(12, 10);
            return true;
        }

        /// <summary>
        /// Datum nach iVorlauf TARGET-Geschäftstagen (ohne Wochenende, Neujahr, Karfreitag,
        /// Ostermontag, 1. Mai, 25. und 26. Dezember) als TT.MM.JJJJ.
        /// </summary>
        public static string SEPAVorlaufDatum(DateTime Datum, long iVorlauf)
        {
            DateTime d = Datum.Date;
            for (long i = 0; i < iVorlauf; i++)
            {
                do d = d.AddDays(1); while (!IsTargetTag(d));
            }
            return d.ToString("dd.MM.yyyy");
        }

        private static bool IsTargetTag(DateTime d)
        {
            if (d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday) return false;
            if ((d.Month == 1 && d.Day == 1) || (d.Month == 5 && d.Day == 1) || (d.Month == 12 && (d.Day == 25 || d.Day == 26))) return false;
            // Ostersonntag nach Gauß (gregorianisch)
            int y = d.Year, a = y % 19, b = y / 100, c = y % 100, dd = b / 4, e = b % 4, f = (b + 8) / 25, g = (b - f + 1) / 3;
            int h = (19 * a + b - dd - g + 15) % 30, i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7, m = (a + 11 * h + 22 * l) / 451;
            DateTime ostern = new DateTime(y, (h + l - 7 * m + 114) / 31, (h + l - 7 * m + 114) % 31 + 1);
            return d != ostern.AddDays(-2) && d != ostern.AddDays(1);
        }
    }
}
