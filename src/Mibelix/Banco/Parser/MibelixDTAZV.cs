/*
 * Builds and reads DTAZV fixed-width text. The data constructor writes one Q record, one T record
 * and one Z record from a MibelixDTAZVDaten. The string constructor reads the Q record and the
 * first T record back into a new one. Writing pads every value through Feld and Zeilen so each
 * record has exactly its fixed length, and reading picks the same offsets out again with trimming.
 * A read error is logged, optionally shown, and reported to the caller only by Data being null.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Auslandsauftrag als DTAZV-Datei (Datenträgeraustausch Auslandszahlungsverkehr der Bundesbank):
    /// Q-Satz (256 Zeichen, Auftraggeber), je Auftrag ein T-Satz (768 Zeichen), Z-Satz (256 Zeichen,
    /// Summe der Beträge und Anzahl der T-Sätze). Aus MibelixDTAZVDaten geschrieben und wieder gelesen.
    /// </summary>
    public class MibelixDTAZV
    {
        public MibelixDTAZVDaten Data { get; private set; }
        public string DTAZV { get; private set; } = "";

        public MibelixDTAZV(MibelixDTAZVDaten daten)
        {
            Data = daten;
            DTAZV = Erzeuge(daten);
        }

        /// <summary>
        /// Liest den ersten Auftrag einer DTAZV-Datei; bei einer fehlerhaften Datei ist Data null
        /// (mit bMeldung wird der Fehler angezeigt).
        /// </summary>
        public MibelixDTAZV(string sDTAZV, bool bMeldung)
        {
            // A null input is stored as empty text, which then fails the length check in Lies and
            // ends with Data null.
            DTAZV = sDTAZV ?? "";
            try
            {
                Data = Lies(DTAZV);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("DTAZV: " + ex.Message);
                if (bMeldung) MessageBox.Show("Die DTAZV-Daten sind fehlerhaft:\r\n" + ex.Message, "Parser: DTAZV");
                Data = null;
            }
        }

        /// <summary>
        /// Line breaks and tabs become spaces so a value cannot break the fixed layout; longer text
        /// is cut to len, and shorter text gets leading zeros for numbers or trailing spaces
        /// otherwise, e.g. BLZ "1234" with len 8 becomes "00001234".
        /// </summary>
        private static string Feld(string s, int len, bool bZahl = false)
        {
            s = (s ?? "").Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
            if (s.Length > len) s = s.Substring(0, len);
            return bZahl ? s.PadLeft(len, '0') : s.PadRight(len);
        }

        /// <summary>
        /// Splits text into n slots of 35 characters: with n = 2, an 80-character text fills slot
        /// one with characters 0–34 and slot two with 35–69, and the last 10 are dropped.
        /// </summary>
        private static string Zeilen(string s, int n)
        {
            StringBuilder sb = new StringBuilder();
            s = (s ?? "").Replace("\t", " ");
            for (int i = 0; i < n; i++) sb.Append(Feld(s.Length > i * 35 ? s.Substring(i * 35) : "", 35));
            return sb.ToString();
        }

        private static string Erzeuge(MibelixDTAZVDaten d)
        {
            string heute = DateTime.Today.ToString("yyMMdd"), ausf = d.AusfDatum.ToString("yyMMdd");
            string waehrung = string.IsNullOrEmpty(d.Konto.Waehrung) ? "EUR" : d.Konto.Waehrung;
            string betrag = clsGlobal.FormatOut(d.Betrag.Wert, 2);
            // The formatted amount is split at the comma, so "1234,56" gives "1234" and "56"; the
            // sign is dropped first.
            string[] b = betrag.TrimStart('-').Split(',');
            StringBuilder sb = new StringBuilder();

            // Q record: 5 + 8 + 10 + 4 × 35 + 6 + 2 + 6 + 1 + 2 + 8 + 68 = 256 characters.
            sb.Append("0256Q").Append(Feld(d.Konto.BLZ, 8, true)).Append(Feld(d.Konto.Nummer, 10, true));
            sb.Append(Feld(d.Auftraggeber.Name, 35)).Append(Feld(d.Auftraggeber.Strasse, 35)).Append(Feld(d.Auftraggeber.Ort, 35)).Append(Feld(d.Auftraggeber.Land, 35));
            sb.Append(heute).Append("01").Append(ausf).Append("N").Append("00").Append(Feld(d.Konto.BLZ, 8, true)).Append(Feld("", 68));

            // T record of 768 characters; Lies reads it at the same offsets counted from 256, e.g.
            // currency at 13 and execution date at 26.
            sb.Append("0768T").Append(Feld(d.Konto.BLZ, 8, true)).Append(Feld(waehrung, 3)).Append(Feld(d.Konto.Nummer, 10, true)).Append(ausf);
            sb.Append(Feld(d.Konto.BLZ, 8, true)).Append(Feld(waehrung, 3)).Append(Feld(d.Konto.Nummer, 10, true));
            sb.Append(Feld(d.GegenKonto.BIC, 11)).Append(Feld(d.GegenBank.Land, 3));
            sb.Append(Feld(d.GegenBank.Name, 35)).Append(Feld(d.GegenBank.Strasse, 35)).Append(Feld(d.GegenBank.Ort, 35)).Append(Feld("", 35));
            sb.Append(Feld(d.Empfaenger.Land, 3));
            sb.Append(Feld(d.Empfaenger.Name, 35)).Append(Feld(d.Empfaenger.Strasse, 35)).Append(Feld(d.Empfaenger.Ort, 35)).Append(Feld("", 35));
            sb.Append(Zeilen(d.ZahlungsartCls.Ordervermerk, 2));
            // The account field is "/" followed by the IBAN, or by the account number when no IBAN
            // is set; Lies strips the slash and tells the two apart by a leading letter.
            sb.Append(Feld("/" + (string.IsNullOrEmpty(d.GegenKonto.IBAN) ? d.GegenKonto.Nummer : d.GegenKonto.IBAN), 35));
            // The amount goes out as 14 zero-padded whole digits and 3 decimal digits, so 1234,56
            // becomes "00000000001234" and "560".
            sb.Append(Feld(d.Betrag.Waehrung, 3)).Append(Feld(b[0], 14, true)).Append(Feld(b[1] + "0", 3));
            sb.Append(Zeilen(d.VWZ.GetAll(""), 4));
            sb.Append(Feld(d.ZahlungsartCls.Weisungsschluessel1, 2, true)).Append(Feld(d.ZahlungsartCls.Weisungsschluessel2, 2, true));
            sb.Append(Feld(d.ZahlungsartCls.Weisungsschluessel3, 2, true)).Append(Feld(d.ZahlungsartCls.Weisungsschluessel4, 2, true));
            sb.Append(Feld(d.ZahlungsartCls.Zusatz, 25)).Append(Feld(d.Entgelt, 2, true)).Append(Feld(d.Zahlungsart, 2, true));
            sb.Append(Feld("", 27)).Append(Feld(d.Auftraggeber.Name, 35)).Append("0").Append(Feld("", 51)).Append("00");

            // Z record: the whole-number part of the amount in 15 digits, a record count of 1 and
            // 221 blanks, 256 characters in all.
            sb.Append("0256Z").Append(Feld(b[0], 15, true)).Append(Feld("1", 15, true)).Append(Feld("", 221));
            return sb.ToString();
        }

        private static MibelixDTAZVDaten Lies(string s)
        {
            // Requires at least 256 + 768 + 256 = 1280 characters with all three record markers in
            // place; only the first T record at offset 256 is read.
            if (s.Length < 1280 || s.Substring(0, 5) != "0256Q" || s.Substring(256, 5) != "0768T" || s.Substring(s.Length - 256, 5) != "0256Z")
                throw new FormatException("Q-, T- und Z-Satz erwartet");
            // Every field is trimmed, so padding spaces disappear while zero padding in text
            // fields such as the BLZ stays.
            Func<int, int, string> f = (pos, len) => s.Substring(pos, len).Trim();
            MibelixDTAZVDaten d = new MibelixDTAZVDaten();
            d.Konto.BLZ = f(5, 8);
            d.Konto.Nummer = f(13, 10);
            d.Auftraggeber.Name = f(23, 35);
            d.Auftraggeber.Strasse = f(58, 35);
            d.Auftraggeber.Ort = f(93, 35);
            d.Auftraggeber.Land = f(128, 35);
            const int t = 256;
            d.Konto.Waehrung = f(t + 13, 3);
            // A blank date keeps the default of today; a malformed one throws, which leaves Data
            // null.
            if (f(t + 26, 6) != "") d.AusfDatum = DateTime.ParseExact(f(t + 26, 6), "yyMMdd", CultureInfo.InvariantCulture);
            d.GegenKonto.BIC = f(t + 53, 11);
            d.GegenBank.Land = f(t + 64, 3);
            d.GegenBank.Name = f(t + 67, 35);
            d.GegenBank.Strasse = f(t + 102, 35);
            d.GegenBank.Ort = f(t + 137, 35);
            d.Empfaenger.Land = f(t + 207, 3);
            d.Empfaenger.Name = f(t + 210, 35);
            d.Empfaenger.Strasse = f(t + 245, 35);
            d.Empfaenger.Ort = f(t + 280, 35);
            // Both 35-character slots are joined before trimming, so text that Zeilen split across
            // them is put back together.
            d.ZahlungsartCls.Ordervermerk = (s.Substring(t + 350, 35) + s.Substring(t + 385, 35)).Trim();
            string konto = f(t + 420, 35).TrimStart('/');
            if (konto.Length > 0 && char.IsLetter(konto[0])) d.GegenKonto.IBAN = konto; else d.GegenKonto.Nummer = konto;
            d.Betrag.Waehrung = f(t + 455, 3);
            // Rebuilds the amount from the whole digits and the first two decimals:
            // "00000000001234" and "560" give "1234,56".
            d.Betrag.Wert = long.Parse(f(t + 458, 14)).ToString() + "," + f(t + 472, 3).Substring(0, 2);
            // Only nonblank purpose slots become lines, so up to four lines come back.
            for (int i = 0; i < 4; i++) if (f(t + 475 + i * 35, 35) != "") d.VWZ.Add(f(t + 475 + i * 35, 35));
            d.ZahlungsartCls.Weisungsschluessel1 = f(t + 615, 2);
            d.ZahlungsartCls.Weisungsschluessel2 = f(t + 617, 2);
            d.ZahlungsartCls.Weisungsschluessel3 = f(t + 619, 2);
            d.ZahlungsartCls.Weisungsschluessel4 = f(t + 621, 2);
            d.ZahlungsartCls.Zusatz = f(t + 623, 25);
            d.Entgelt = f(t + 648, 2);
            d.Zahlungsart = f(t + 650, 2);
            return d;
        }
    }
}
