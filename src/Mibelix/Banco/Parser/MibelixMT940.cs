/*
 * Parses MT940 statement text, and through MibelixMT942 MT942 pending items, into MibelixUmsatz
 * objects. Parse first folds the lines into tag/value fields, then cuts them into statements
 * starting at each :20: and hands each one to ParseAuszug. ParseAuszug collects account, balances
 * and bookings and, outside pending mode, gives each booking its running balance. Statements are
 * all-or-nothing: any exception inside one is logged and that statement adds no bookings. Every
 * constructor runs the whole parse, so the results are fixed once the object exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Liest Kontoauszüge im Format SWIFT MT940 (wie von HBCI/EBICS geliefert) in MibelixUmsatz.
    /// Gelesen werden :20: (Beginn eines Auszugs), :25: Konto, :28C: Auszug/Blatt, :60F:/:60M:
    /// Anfangssaldo, :61: Umsatz, :86: Mehrzweckfeld mit ?-Unterfeldern, :62F:/:62M: Schlusssaldo
    /// und :64: verfügbarer Saldo. Jeder Umsatz erhält den laufenden Saldo vor und nach der Buchung.
    /// Ein Auszug ohne lesbaren Anfangs- oder Schlusssaldo oder mit einer unlesbaren :61:-Zeile wird
    /// ganz verworfen (Protokoll), die übrigen Auszüge werden übernommen.
    /// </summary>
    public class MibelixMT940
    {
        /// <summary>
        /// Bookings of every accepted statement across the whole input, in input order.
        /// </summary>
        private List<MibelixUmsatz> m_Umsaetze = new List<MibelixUmsatz>();
        private string mKontoNummer = "";
        /// <summary>
        /// Set only through the protected constructor, which MibelixMT942 uses; it drops the
        /// balance requirement and the running balances.
        /// </summary>
        private bool mVormerk = false;

        /// <summary>
        /// AnfangsSaldo is replaced only while its Wert is still empty, so it keeps the first
        /// accepted statement's opening balance. SchlussSaldo takes the last statement's closing
        /// balance. In pending mode none of the three are set.
        /// </summary>
        public MibelixSaldo AnfangsSaldo { get; private set; } = new MibelixSaldo();
        public MibelixSaldo SchlussSaldo { get; private set; } = new MibelixSaldo();
        public MibelixSaldo VerfuegbarerSaldo { get; private set; } = new MibelixSaldo();

        public MibelixMT940(string sMT940)
        {
            Parse(sMT940 ?? "");
        }

        /// <summary>
        /// Nur Auszüge, deren :25: die Kontonummer enthält.
        /// </summary>
        public MibelixMT940(string sMT940, string KontoNummer)
        {
            // Leading zeros are stripped and the match is a substring test on the raw :25: text,
            // so "0012345" becomes "12345" and accepts "10020030/12345".
            mKontoNummer = (KontoNummer ?? "").Trim().TrimStart('0');
            Parse(sMT940 ?? "");
        }

        /// <summary>
        /// bVormerk: Vormerkposten (MT942) ohne Salden; die Umsätze gelten als noch nicht verbucht.
        /// </summary>
        protected MibelixMT940(string sMT940, bool bVormerk)
        {
            mVormerk = bVormerk;
            Parse(sMT940 ?? "");
        }

        /// <summary>
        /// Returns the internal list itself, not a copy.
        /// </summary>
        public List<MibelixUmsatz> Umsaetze { get { return m_Umsaetze; } }

        public int Count { get { return m_Umsaetze.Count; } }

        /// <summary>
        /// Zerlegt den Text in Felder (":xx:" am Zeilenanfang); Folgezeilen gehören zum Feld davor.
        /// </summary>
        private void Parse(string sMT940)
        {
            // Ordered tag/value pairs; a list is used rather than a dictionary because tags such
            // as 61 and 86 repeat.
            List<KeyValuePair<string, string>> felder = new List<KeyValuePair<string, string>>();
            foreach (string zeile in sMT940.Replace("\r", "").Split('\n'))
            {
                // A tag is two digits plus an optional capital letter, so ":60F:C230131EUR100,00"
                // yields key "60F" and value "C230131EUR100,00".
                Match m = Regex.Match(zeile, @"^:(\d\d[A-Z]?):(.*)$");
                if (m.Success) felder.Add(new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value));
                else if (zeile == "-" || zeile.StartsWith("-}") || felder.Count == 0) continue;
                else felder[felder.Count - 1] = new KeyValuePair<string, string>(felder[felder.Count - 1].Key,
                    felder[felder.Count - 1].Value + (felder[felder.Count - 1].Key == "61" ? "\n" : "") + zeile);
            }
            // Fields before the first :20: are skipped, and each statement runs from one :20: up
            // to the next.
            int i = 0;
            while (i < felder.Count)
            {
                if (felder[i].Key != "20") { i++; continue; }
                int ende = i + 1;
                while (ende < felder.Count && felder[ende].Key != "20") ende++;
                // The catch is per statement, so one bad statement is logged and the remaining
                // statements are still read.
                try
                {
                    ParseAuszug(felder.GetRange(i, ende - i));
                }
                catch (Exception e)
                {
                    Logger.WriteLog("MT940: Auszug " + felder[i].Value + " verworfen: " + e.Message);
                }
                i = ende;
            }
        }

        /// <summary>
        /// Fields are read in one pass; a repeated balance tag overwrites the earlier one, and
        /// nothing reaches m_Umsaetze until every check has passed.
        /// </summary>
        private void ParseAuszug(List<KeyValuePair<string, string>> felder)
        {
            MibelixKonto konto = new MibelixKonto();
            MibelixSaldo anfang = null, schluss = null, verfuegbar = null;
            List<MibelixUmsatz> liste = new List<MibelixUmsatz>();
            MibelixUmsatz ums = null;
            string sAuszug = "";
            string sKto = "";

            foreach (KeyValuePair<string, string> f in felder)
            {
                switch (f.Key)
                {
                    // "10020030/1234567890" gives BLZ 10020030 and Nummer 1234567890; text
                    // starting with two letters and two digits is taken as an IBAN (cut to 34
                    // characters); anything else is an account number.
                    case "25":
                        sKto = f.Value.Trim();
                        string[] k = sKto.Split('/');
                        if (k.Length > 1) { konto.BLZ = k[0]; konto.Nummer = k[1]; }
                        else if (Regex.IsMatch(sKto, "^[A-Z]{2}[0-9]{2}")) konto.IBAN = sKto.Length > 34 ? sKto.Substring(0, 34) : sKto;
                        else konto.Nummer = sKto;
                        break;
                    case "28C":
                        sAuszug = f.Value.Trim();
                        break;
                    case "60F":
                    case "60M":
                        anfang = GetSaldo(f.Value);
                        break;
                    case "61":
                        // Remembering the latest booking lets the following :86: fill in its
                        // details.
                        ums = GetUmsatz(f.Value);
                        liste.Add(ums);
                        break;
                    case "86":
                        // ein :86: nach dem Schlusssaldo gehört zum Auszug, nicht zum letzten Umsatz
                        if (ums != null && schluss == null) SetMehrzweckfeld(ums, f.Value);
                        break;
                    case "62F":
                    case "62M":
                        schluss = GetSaldo(f.Value);
                        break;
                    case "64":
                        verfuegbar = GetSaldo(f.Value);
                        break;
                }
            }
            // Checked before the account filter, so a statement for another account that lacks
            // balances is still logged as discarded.
            if (!mVormerk && (anfang == null || schluss == null)) throw new FormatException("Anfangs- oder Schlusssaldo fehlt");
            if (mKontoNummer != "" && sKto.IndexOf(mKontoNummer) < 0) return;
            if (mVormerk)
            {
                // All pending items share the one konto object and get no balances or statement
                // number.
                foreach (MibelixUmsatz u in liste) { u.Konto = konto; u.Vorgemerkt = true; }
                m_Umsaetze.AddRange(liste);
                return;
            }

            // "12/3" gives AuszugNr "12", Auszug 12 and Seite 3; a non-numeric part leaves Auszug
            // 0 and Seite unset.
            string[] nr = sAuszug.Split('/');
            // Running balance: with an opening balance of 100,00 and bookings of -30,50 and 10,00,
            // the first booking gets 100 → 69,5 and the second 69,5 → 79,5. Rounding to cents
            // after each step keeps the sum from drifting.
            double saldo = Wert(anfang.Wert);
            foreach (MibelixUmsatz u in liste)
            {
                u.Konto = konto;
                // The currency comes from the opening balance; the currency letter in :61: is not
                // used.
                konto.Waehrung = anfang.Waehrung;
                u.Betrag.Waehrung = anfang.Waehrung;
                u.AuszugNr = nr[0];
                int.TryParse(nr[0], out int iAuszug);
                u.Auszug = iAuszug;
                if (nr.Length > 1 && int.TryParse(nr[1], out int iSeite)) u.Seite = iSeite;
                u.AnfangsSaldo = new MibelixSaldo { Wert = clsGlobal.FormatOut(saldo.ToString(CultureInfo.InvariantCulture), 2), Waehrung = anfang.Waehrung, Datum = u.Buchungsdatum };
                saldo = Math.Round(saldo + Wert(u.Betrag.Wert), 2);
                u.SchlussSaldo = new MibelixSaldo { Wert = clsGlobal.FormatOut(saldo.ToString(CultureInfo.InvariantCulture), 2), Waehrung = anfang.Waehrung, Datum = u.Buchungsdatum };
            }
            if (AnfangsSaldo.Wert == "") AnfangsSaldo = anfang;
            SchlussSaldo = schluss;
            if (verfuegbar != null) VerfuegbarerSaldo = verfuegbar;
            m_Umsaetze.AddRange(liste);
        }

        /// <summary>
        /// Accepts comma or dot as the decimal mark; unparsable text throws, which discards the
        /// whole statement.
        /// </summary>
        private static double Wert(string s)
        {
            return double.Parse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Saldo "C230131EUR1234,56": Soll/Haben, Datum JJMMTT, Währung, Betrag (Soll negativ).
        /// </summary>
        private static MibelixSaldo GetSaldo(string s)
        {
            // "C230131EUR1234,56" gives Kennung C, Datum "20230131", Waehrung EUR and a positive
            // Wert; D adds a minus sign. Two-digit years are always read as 20xx.
            Match m = Regex.Match(s.Trim(), @"^([CD])(\d{6})([A-Z]{3})(\d+,\d*)$");
            if (!m.Success) throw new FormatException("Saldo " + s);
            return new MibelixSaldo
            {
                Kennung = m.Groups[1].Value,
                Datum = "20" + m.Groups[2].Value,
                Waehrung = m.Groups[3].Value,
                Wert = (m.Groups[1].Value == "D" ? "-" : "") + clsGlobal.FormatOut(m.Groups[4].Value, 2)
            };
        }

        /// <summary>
        /// :61: Valuta JJMMTT, Buchungsdatum MMTT (optional), C/D/RC/RD, Kennbuchstabe der Währung
        /// (optional), Betrag, Buchungsschlüssel (N + 3 Zeichen), Kundenreferenz, //Bankreferenz.
        /// </summary>
        private static MibelixUmsatz GetUmsatz(string s)
        {
            string[] zeilen = s.Split('\n');
            // "2301310131D12,50NTRFNONREF//B123" gives valuta 230131, booking date 0131, D, amount
            // 12,50, key NTRF, Ref "NONREF" and BankRef "B123"; the lazy reference group stops at
            // the first "//".
            Match m = Regex.Match(zeilen[0], @"^(\d{6})(\d{4})?(R?[CD])([A-Z])?(\d+,\d*)([NF][A-Z0-9]{3})(.*?)(?://(.*))?$");
            if (!m.Success) throw new FormatException(":61: " + zeilen[0]);
            MibelixUmsatz ums = new MibelixUmsatz();
            // Only the first line is matched; later lines of the :61: field, kept apart by the
            // newline added in Parse, are ignored.
            DateTime valuta = DateTime.ParseExact("20" + m.Groups[1].Value, "yyyyMMdd", CultureInfo.InvariantCulture);
            ums.Wertstellungsdatum = valuta.ToString("yyyyMMdd");
            ums.Buchungsdatum = ums.Wertstellungsdatum;
            // The booking date has no year, so it takes the value year and shifts it at the turn
            // of the year: valuta 231229 with booking 0102 gives 20240102, and valuta 240102 with
            // booking 1231 gives 20231231.
            if (m.Groups[2].Success)
            {
                int jahr = valuta.Year, monat = int.Parse(m.Groups[2].Value.Substring(0, 2));
                if (monat == 12 && valuta.Month == 1) jahr--;
                else if (monat == 1 && valuta.Month == 12) jahr++;
                ums.Buchungsdatum = DateTime.ParseExact(jahr + m.Groups[2].Value, "yyyyMMdd", CultureInfo.InvariantCulture).ToString("yyyyMMdd");
            }
            string cd = m.Groups[3].Value;
            ums.Betrag.Kennung = cd;
            // D and RC give a negative amount, C and RD a positive one.
            ums.Betrag.Wert = (cd == "D" || cd == "RC" ? "-" : "") + clsGlobal.FormatOut(m.Groups[5].Value, 2);
            ums.Buchungskey = m.Groups[6].Value;
            ums.Ref = m.Groups[7].Value.Trim();
            ums.BankRef = m.Groups[8].Success ? m.Groups[8].Value.Trim() : "";
            return ums;
        }

        /// <summary>
        /// :86: "GVC?00Buchungstext?10Primanota?20…?29 und ?60…?63 Verwendungszweck?30 BLZ/BIC?31
        /// Konto/IBAN?32?33 Name?34 Textschlüsselergänzung". Ohne ?-Struktur wird der Text zum Verwendungszweck.
        /// </summary>
        private static void SetMehrzweckfeld(MibelixUmsatz ums, string s)
        {
            // Structured text needs three digits followed by '?' at index 3; anything else, e.g. a
            // plain sentence, is trimmed and becomes one purpose line.
            if (s.Length < 4 || s[3] != '?' || !Regex.IsMatch(s, @"^\d{3}"))
            {
                ums.VWZ.Add(s.Trim());
                return;
            }
            ums.GVCode = s.Substring(0, 3);
            string sep = s.Substring(3, 1);
            // "166?00SEPA-GUTSCHRIFT?20Miete" gives GVCode 166, Buchungstext "SEPA-GUTSCHRIFT" and
            // purpose line "Miete".
            foreach (string teil in s.Substring(4).Split(sep[0]))
            {
                // Parts shorter than two characters have no code and are skipped.
                if (teil.Length < 2) continue;
                string wert = teil.Substring(2);
                switch (teil.Substring(0, 2))
                {
                    case "00": ums.Buchungstext = wert; break;
                    case "10": ums.Primanota = wert; break;
                    case "30":
                        // A value starting with six letters is taken as a BIC, anything else as a
                        // BLZ.
                        if (Regex.IsMatch(wert, "^[A-Z]{6}")) ums.GegenKonto.BIC = wert; else ums.GegenKonto.BLZ = wert;
                        break;
                    case "31":
                        if (Regex.IsMatch(wert, "^[A-Z]{2}[0-9]{2}")) ums.GegenKonto.IBAN = wert; else ums.GegenKonto.Nummer = wert;
                        break;
                    case "32":
                    case "33":
                        if (wert != "") ums.Name.Add(wert);
                        break;
                    default:
                        // A code that does not parse counts as 0 and is ignored; codes 20–29 and
                        // 60–63 add purpose lines in the order they appear, and other codes are
                        // dropped.
                        int.TryParse(teil.Substring(0, 2), out int nr);
                        if ((nr >= 20 && nr <= 29) || (nr >= 60 && nr <= 63)) ums.VWZ.Add(wert);
                        break;
                }
            }
            // Runs only for structured text, since the unstructured path returns earlier.
            clsGlobal.CheckSEPAVWZ(ums);
        }
    }

    /// <summary>
    /// Vormerkposten im Format MT942 (:13D:, :34F:, :61:, :86:, :90C:/:90D:), ohne Salden.
    /// </summary>
    public class MibelixMT942 : MibelixMT940
    {
        /// <summary>
        /// Passing true switches the base parser to pending mode, so no balances are required or
        /// computed.
        /// </summary>
        public MibelixMT942(string sMT942) : base(sMT942, true) { }
    }
}
