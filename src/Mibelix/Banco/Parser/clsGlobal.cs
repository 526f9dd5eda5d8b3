using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Fortschrittsmeldung der Parser an den Aufrufer (Status, Prozent, Text).
    /// </summary>
    public delegate void CallbackDelegate(int Status, double percent, string text);

    /// <summary>
    /// Gemeinsame Hilfen der Parser: XML lesen/schreiben, SEPA-Zeichensatz, Zahlen- und Datumsformate.
    /// </summary>
    public static class clsGlobal
    {
        /// <summary>
        /// Laufende Nummer für Nachrichten-IDs, damit zwei Dateien derselben Sekunde verschieden heißen.
        /// </summary>
        public static int SEPAMessageSequence = 0;

        private const string SEPA_ZEICHEN = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789/-?:().,'+ ";
        private const string SEPA_ZEICHEN_DE = "ÄÖÜäöüß&*$%";

        /// <summary>
        /// Verschachtelte Elemente: alle Namen außer dem letzten Argument, das der Inhalt ist.
        /// CreateElement(ns, "Id", "IBAN", "DE…") ergibt &lt;Id&gt;&lt;IBAN&gt;DE…&lt;/IBAN&gt;&lt;/Id&gt;.
        /// </summary>
        public static XElement CreateElement(XNamespace ns, params string[] s)
        {
            XElement inner = new XElement(ns + s[s.Length - 2], s[s.Length - 1] ?? "");
            for (int i = s.Length - 3; i >= 0; i--) inner = new XElement(ns + s[i], inner);
            return inner;
        }

        /// <summary>
        /// Folgt dem Pfad über die jeweils erste Unterebene dieses Namens (ohne Namespace); null, wenn ein Teil fehlt.
        /// </summary>
        private static XElement Find(XElement e, string[] path, int n)
        {
            for (int i = 0; i < n && e != null; i++)
                e = e.Descendants().FirstOrDefault(p => p.Name.LocalName == path[i]);
            return e;
        }

        public static string GetInnerText(XElement e, params string[] path)
        {
            XElement x = Find(e, path, path.Length);
            return x == null ? "" : x.Value;
        }

        public static bool HasNodes(XElement e, params string[] path)
        {
            return Find(e, path, path.Length) != null;
        }

        /// <summary>
        /// Alle Zeilen des letzten Pfadteils (z.B. mehrere Ustrd) mit Tab getrennt.
        /// </summary>
        public static string GetInnerVWZ(XElement e, params string[] path)
        {
            XElement x = Find(e, path, path.Length - 1);
            if (x == null) return "";
            return string.Join("\t", x.Descendants().Where(p => p.Name.LocalName == path[path.Length - 1]).Select(p => p.Value.Trim()));
        }

        /// <summary>
        /// Text, der als UTF-8 gesendet, aber als Latin-1 gelesen wurde ("MÃ¼ller"), wird richtig dekodiert.
        /// </summary>
        public static string DecodeText(string s)
        {
            if (string.IsNullOrEmpty(s) || s.IndexOf('Ã') < 0 || s.Any(c => c > 255)) return s;
            return Encoding.UTF8.GetString(Encoding.GetEncoding(28591).GetBytes(s));
        }

        /// <summary>
        /// Banken setzen "NOTPROVIDED", wenn kein Name übermittelt wurde.
        /// </summary>
        public static string CheckName(string sName)
        {
            sName = (sName ?? "").Trim();
            return sName.ToUpper() == "NOTPROVIDED" ? "" : sName;
        }

        /// <summary>
        /// Zerlegt einen SEPA-Verwendungszweck mit Kennungen (EREF+, MREF+, CRED+, SVWZ+ …):
        /// fehlende Referenzen des Umsatzes werden daraus gefüllt, der VWZ behält nur den SVWZ-Text
        /// und die übrigen Kennungen stehen in SEPADaten.
        /// </summary>
        public static void CheckSEPAVWZ(MibelixUmsatz ums)
        {
            string s = ums.VWZ.GetAll("");
            MatchCollection m = Regex.Matches(s, @"(EREF|KREF|MREF|CRED|DEBT|ABWA|ABWE|COAM|OAMT|SVWZ)\+|(SVWZ):");
            if (m.Count == 0) return;
            StringBuilder daten = new StringBuilder();
            string svwz = null;
            for (int i = 0; i < m.Count; i++)
            {
                int start = m[i].Index + m[i].Length;
                int end = i + 1 < m.Count ? m[i + 1].Index : s.Length;
                string key = m[i].Groups[1].Success ? m[i].Groups[1].Value : "SVWZ", val = s.Substring(start, end - start).Trim();
                if (key == "SVWZ") { svwz = val; continue; }
                if (key == "EREF" && string.IsNullOrEmpty(ums.EndToEndID)) ums.EndToEndID = val;
                else if (key == "MREF" && string.IsNullOrEmpty(ums.MandatsRef)) ums.MandatsRef = val;
                else if (key == "CRED" && string.IsNullOrEmpty(ums.GlaubigerID)) ums.GlaubigerID = val;
                daten.Append(key + "+" + val + "\t");
            }
            ums.SEPADaten = daten.ToString().TrimEnd('\t');
            if (svwz != null) ums.VWZ = new MibelixHbciText(svwz);
        }

        public static string RemoveWhitespace(string sXML)
        {
            return Regex.Replace(sXML, @">\s+<", "><");
        }

        /// <summary>
        /// Text im SEPA-Zeichensatz, auf iMax Zeichen gekürzt. Ohne bUmlaute werden Umlaute
        /// umschrieben (ä = ae); nicht erlaubte Zeichen entfallen.
        /// </summary>
        public static string GetSEPACoding(string sText, bool bUmlaute, int iMax)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in sText ?? "")
            {
                if (SEPA_ZEICHEN.IndexOf(c) >= 0 || (bUmlaute && SEPA_ZEICHEN_DE.IndexOf(c) >= 0)) sb.Append(c);
                else if ("ÄÖÜäöü".IndexOf(c) >= 0) sb.Append("AOUaou"["ÄÖÜäöü".IndexOf(c)]).Append('e');
                else if (c == 'ß') sb.Append("ss");
                else if (c == '&') sb.Append('+');
            }
            string s = sb.ToString();
            return s.Length > iMax ? s.Substring(0, iMax) : s;
        }

        /// <summary>
        /// True, wenn Text nur SEPA-Zeichen enthält; sonst steht in sCleared der Text ohne die
        /// ungültigen Zeichen und in sChars die Liste dieser Zeichen, jedes mit ", " dahinter.
        /// Platzhalter (@DATUMK@ …) sind erlaubt, wenn PlatzhalterErlaubt gesetzt ist.
        /// </summary>
        public static bool CheckSepaString(ref string Text, ref string sCleared, ref string sChars, bool PlatzhalterErlaubt)
        {
            StringBuilder sb = new StringBuilder();
            sChars = "";
            foreach (char c in Text ?? "")
            {
                if (SEPA_ZEICHEN.IndexOf(c) >= 0 || SEPA_ZEICHEN_DE.IndexOf(c) >= 0 || (PlatzhalterErlaubt && c == '@')) sb.Append(c);
                else if (sChars.IndexOf(c + ", ") < 0) sChars += c + ", ";
            }
            sCleared = sb.ToString();
            return sChars == "";
        }

        public static bool isAlpha(string s)
        {
            return !string.IsNullOrEmpty(s) && s.All(char.IsLetter);
        }

        public static string GetSEPADate(DateTime d) { return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }

        public static string GetSEPATime(DateTime d) { return d.ToString("HH:mm:ss", CultureInfo.InvariantCulture); }

        /// <summary>
        /// HBCI-Datum JJJJMMTT als TT.MM.JJJJ.
        /// </summary>
        public static string HBCI2Date(string sHbci)
        {
            return sHbci != null && sHbci.Length == 8 ? sHbci.Substring(6, 2) + "." + sHbci.Substring(4, 2) + "." + sHbci.Substring(0, 4) : sHbci;
        }

        /// <summary>
        /// Datum (HBCI JJJJMMTT oder Datumstext) im Format sFormat aus YYYY, MM, DD.
        /// </summary>
        public static string FormatDateOut(string sDatum, string sFormat)
        {
            DateTime d;
            if (sDatum.Length == 8 && sDatum.All(char.IsDigit)) d = DateTime.ParseExact(sDatum, "yyyyMMdd", CultureInfo.InvariantCulture);
            else d = DateTime.Parse(sDatum);
            return sFormat.Replace("YYYY", d.ToString("yyyy")).Replace("MM", d.ToString("MM")).Replace("DD", d.ToString("dd"));
        }

        /// <summary>
        /// Betrag ("1.234,5", "1234.5") mit iStellen Nachkommastellen und Komma, ohne Tausenderpunkt.
        /// </summary>
        public static string FormatOut(string sBetrag, int iStellen)
        {
            string s = (sBetrag ?? "").Trim();
            s = s.IndexOf(',') >= 0 ? s.Replace(".", "").Replace(',', '.') : s;
            double d = s == "" ? 0 : double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
            return d.ToString("F" + iStellen, CultureInfo.InvariantCulture).Replace('.', ',');
        }
    }
}
