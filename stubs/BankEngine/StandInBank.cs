// Stand-in for the bank behind the banking engine EvviDex.MibelixHbci (see MibelixHbci.cs): its users, accounts,
// balances and bookings live in an XML file (Bank.xml). It answers balance and statement fetches from the file
// (MT940/MT942 text for the project's parser) and books transfers into it after checking the TAN. The EBICS and PayPal
// stand-ins (stubs/Ebics, stubs/PayPal) use the same bank.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace EvviDex.Bank
{
    internal class StandInBank
    {
        /// <summary>Business transactions the bank offers (BPD).</summary>
        internal const string GVs = "HKSAL;HKKAZ;HKCCS;HKCSE;HKCUM;HKTAN;HKIDN;HKVVB;HKSYN;HKTAB;HKPAE";
        static readonly string[] Ueberweisungen = { "HKCCS", "HKCSE", "HKCUM" };
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly string path;
        readonly XDocument doc;
        internal XElement Root => doc.Root;
        internal string BLZ => (string)Root.Attribute("BLZ");
        internal string BIC => (string)Root.Attribute("BIC") ?? "";
        internal string Name => (string)Root.Attribute("Name") ?? "";
        internal int BPDVersion => (int?)Root.Attribute("BPDVersion") ?? 1;
        internal int UPDVersion => (int?)Root.Attribute("UPDVersion") ?? 1;

        StandInBank(string p) { path = p; doc = XDocument.Load(p); }

        /// <summary>The bank at the address: an existing file there, else BankEngine/Bank.xml beside the library.</summary>
        internal static StandInBank Open(string address)
        {
            string p = address ?? "";
            if (p.StartsWith("file:")) p = new Uri(p).LocalPath;
            if (!File.Exists(p))
                p = Path.Combine(Path.GetDirectoryName(typeof(StandInBank).Assembly.Location) ?? "", "BankEngine", "Bank.xml");
            return File.Exists(p) ? new StandInBank(p) : null;
        }

        internal void Save() => doc.Save(path);

        internal XElement FindUser(string kennung) =>
            Root.Elements("Benutzer").FirstOrDefault(u => (string)u.Attribute("Kennung") == kennung && (string)u.Attribute("Gesperrt") != "1");

        internal IEnumerable<XElement> KontenVon(string kennung) => Root.Elements("Konto").Where(k => (string)k.Attribute("Benutzer") == kennung);

        XElement FindKonto(string user, string nummerOderIban) =>
            KontenVon(user).FirstOrDefault(k => nummerOderIban != "" && ((string)k.Attribute("Nummer") == nummerOderIban || (string)k.Attribute("IBAN") == nummerOderIban));

        static decimal Betrag(string s)
        {
            s = (s ?? "").Trim();
            if (s.Contains(",")) s = s.Replace(".", "").Replace(",", ".");
            return decimal.TryParse(s, NumberStyles.Number, Inv, out var d) ? d : 0m;
        }
        static string Fmt(decimal d) => Math.Abs(d).ToString("0.00", Inv).Replace('.', ',');

        internal static DateTime Datum(string s, DateTime dflt)
        {
            s = (s ?? "").Trim();
            return DateTime.TryParseExact(s, new[] { "yyyyMMdd", "dd.MM.yyyy", "yyyy-MM-dd" }, Inv, DateTimeStyles.None, out var d) ? d : dflt;
        }

        static IEnumerable<XElement> Buchungen(XElement konto) => konto.Elements("Buchung").OrderBy(b => (string)b.Attribute("Datum"));
        static DateTime BDatum(XElement b) => Datum((string)b.Attribute("Datum"), DateTime.MinValue);
        internal static decimal BBetrag(XElement b) => Betrag((string)b.Attribute("Betrag"));
        internal static decimal SaldoBis(XElement konto, DateTime bis) =>
            Betrag((string)konto.Attribute("Anfangssaldo")) + Buchungen(konto).Where(b => BDatum(b) <= bis).Sum(BBetrag);

        /// <summary>The bank parameters (BPD) as segments, one a line, as the program keeps them in &lt;BLZ&gt;_&lt;version&gt;.bpd.</summary>
        internal string BPD(int hbciVersion)
        {
            string kopf(string k, int nr, int v) => k + ":" + nr + ":" + v + ":4+1+1+0";
            var l = new List<string> {
                "HIBPA:2:3:4+" + BPDVersion + "+280:" + BLZ + "+" + Name + "+" + GVs.Split(';').Length + "+1+" + hbciVersion + "+0",
                kopf("HIPINS", 3, 1) + "+5:20:6:Benutzerkennung:Kunden-ID:HKSAL:N:HKKAZ:N:HKCCS:J:HKCSE:J:HKCUM:J:HKTAB:N:HKPAE:J",
                // one two-step method 920 (field layout as MibelixBPD reads HITANS version 6)
                kopf("HITANS", 4, 6) + "+J:N:0:920:2:chipTAN:6:1:Stand-in TAN-Generator:6:N:Startcode in den TAN-Generator eingeben:N:N:N:N:N:N:00:0:N:0:1:N",
                kopf("HISALS", 5, 7), kopf("HIKAZS", 6, 7) + "+365:J:N", kopf("HICCSS", 7, 1) + "+0", kopf("HICSES", 8, 1) + "+1:365",
                kopf("HICUMS", 9, 1) + "+0", kopf("HITABS", 10, 4) + "+N", kopf("HIPAES", 11, 1) };
            return string.Join("\r\n", l.Select(x => x + "'")) + "\r\n";
        }

        /// <summary>Answers one request; the result text goes into code/text like a bank's HIRMS.</summary>
        internal HbStatus Execute(MibelixHbci hb, DrateNia.clsRequestDaten r, out string code, out string text)
        {
            var d = r.Daten;
            var konto = FindKonto(hb.User.Benutzer, d.Konto.Nummer) ?? FindKonto(hb.User.Benutzer, d.Konto.IBAN);
            code = "9010"; text = "Geschäftsvorfall " + r.Kennung + " wird von der Bank nicht angeboten";
            if (!GVs.Split(';').Contains(r.Kennung)) return HbStatus.HbError;
            if (konto == null) { code = "9210"; text = "Konto " + d.Konto.Nummer + " ist dem Benutzer nicht zugeordnet"; return HbStatus.HbError; }
            DateTime heute = DateTime.Today;
            if (r.Kennung == "HKSAL")
            {
                decimal s = SaldoBis(konto, heute), vor = SaldoBis(konto, DateTime.MaxValue), linie = Betrag((string)konto.Attribute("Kreditlinie"));
                r.Antworten.Add(new DrateNia.clsSegment { Kennung = "HISAL" }
                    .Set("Konto", "Kontonummer", (string)konto.Attribute("Nummer"))
                    .Set("Saldo", "Shkennz", s < 0 ? "D" : "C").Set("Saldo", "Wert", Fmt(s))
                    .Set("Saldo", "Datum", heute.ToString("yyyyMMdd")).Set("Saldo", "Uhrzeit", DateTime.Now.ToString("HHmmss"))
                    .Set("SaldoVorgemerkt", "Shkennz", vor < 0 ? "D" : "C").Set("SaldoVorgemerkt", "Wert", Fmt(vor))
                    .Set("Kreditlinie", "Wert", linie == 0 ? "" : Fmt(linie)).Set("BetragVerfuegbar", "Wert", Fmt(s + linie)));
                code = "0020"; text = "Auftrag ausgeführt";
                return HbStatus.HbSuccess;
            }
            if (r.Kennung == "HKKAZ")
            {
                DateTime von = Datum(d.ErstmalsAusf, heute.AddDays(-90)), bis = Datum(d.LetztmalsAusf, heute);
                if (bis > heute) bis = heute;
                r.Daten2["MT940"] = MT940(konto, von, bis, false);
                r.Daten2["MT942"] = MT940(konto, bis.AddDays(1), DateTime.MaxValue, true);
                code = r.Daten2["MT940"] == "" ? "3010" : "0020";
                text = code == "3010" ? "Keine Umsätze im Zeitraum vorhanden" : "Auftrag ausgeführt";
                return code == "3010" ? HbStatus.HbWarning : HbStatus.HbSuccess;
            }
            if (Ueberweisungen.Contains(r.Kennung)) return Ueberweisung(hb, r, konto, out code, out text);
            code = "0020"; text = "Auftrag ausgeführt";
            return HbStatus.HbSuccess;
        }

        /// <summary>Start code shown in the TAN challenge (see MibelixHbci.cs for the rule).</summary>
        internal static int StartCode(decimal betrag, string empfKonto)
        {
            string ziffern = new string((empfKonto ?? "").Where(char.IsDigit).ToArray());
            long rest = ziffern.Length == 0 ? 0 : long.Parse(ziffern.Substring(Math.Max(0, ziffern.Length - 6)));
            return (int)(((long)Math.Round(Math.Abs(betrag) * 100) * 7 + rest) % 1000000);
        }

        HbStatus Ueberweisung(MibelixHbci hb, DrateNia.clsRequestDaten r, XElement konto, out string code, out string text)
        {
            var d = r.Daten;
            decimal betrag = Betrag(d.Betrag.Wert);
            string empf = d.GegenKonto.IBAN != "" ? d.GegenKonto.IBAN : d.GegenKonto.Nummer;
            if (betrag <= 0 || empf == "") { code = "9050"; text = "Betrag oder Empfängerkonto fehlt"; return HbStatus.HbError; }
            DateTime ausf = Datum(d.AusfDatum, DateTime.Today);
            if (ausf < DateTime.Today) ausf = DateTime.Today;
            decimal verfuegbar = SaldoBis(konto, DateTime.MaxValue) + Betrag((string)konto.Attribute("Kreditlinie"));
            if (betrag > verfuegbar) { code = "9340"; text = "Kontodeckung nicht ausreichend"; return HbStatus.HbError; }

            int start = StartCode(betrag, empf);
            if (string.IsNullOrEmpty(r.TAN))
                hb.Cb(5, "Überweisung " + Fmt(betrag) + " " + d.Betrag.Währung + " an " + empf + Environment.NewLine + "Startcode: " + start.ToString("000000"));
            int geheim = (int?)hb.Bank.FindUser(hb.User.Benutzer).Attribute("TanGeheimnis") ?? 0;
            string soll = ((start + geheim) % 1000000).ToString("000000");
            if (string.IsNullOrEmpty(r.TAN)) { code = "9942"; text = "Keine TAN eingegeben - Auftrag nicht ausgeführt"; return HbStatus.HbError; }
            if (r.TAN.Trim() != soll) { code = "9941"; text = "TAN ungültig - Auftrag nicht ausgeführt"; return HbStatus.HbError; }

            string name = d.GegenName.GetAll(), vwz = d.Vwz.GetAll();
            Buche(konto, new XElement("Buchung", new XAttribute("Datum", ausf.ToString("yyyyMMdd")), new XAttribute("Betrag", (-betrag).ToString("0.00", Inv)),
                new XAttribute("Name", name), new XAttribute("IBAN", empf), new XAttribute("BIC", d.GegenKonto.BLZ), new XAttribute("VWZ", vwz)), d.Name.GetAll());
            code = "0010"; text = "Auftrag entgegengenommen";
            return HbStatus.HbSuccess;
        }

        /// <summary>Books onto the account and, when the other account (IBAN or number) is one of this bank's, the counter-booking
        /// there, in the name given (else the account holder's).</summary>
        internal void Buche(XElement konto, XElement buchung, string name = null)
        {
            konto.Add(buchung);
            string gegen = (string)buchung.Attribute("IBAN");
            var ziel = Root.Elements("Konto").FirstOrDefault(k => (string)k.Attribute("IBAN") == gegen || (string)k.Attribute("Nummer") == gegen);
            if (ziel != null)
                ziel.Add(new XElement(buchung.Name, buchung.Attribute("Datum"), new XAttribute("Betrag", (-BBetrag(buchung)).ToString("0.00", Inv)),
                    new XAttribute("Name", name ?? (string)konto.Attribute("Inhaber") ?? ""), new XAttribute("IBAN", (string)konto.Attribute("IBAN") ?? ""), new XAttribute("BIC", BIC), buchung.Attribute("VWZ")));
        }

        /// <summary>MT940 (booked) or MT942 (pending) statement of the account's bookings from von to bis.</summary>
        internal string MT940(XElement konto, DateTime von, DateTime bis, bool vorgemerkt)
        {
            var liste = Buchungen(konto).Where(b => BDatum(b) >= von && BDatum(b) <= bis).ToList();
            if (liste.Count == 0) return "";
            string w = (string)konto.Attribute("Waehrung") ?? "EUR";
            decimal saldo = SaldoBis(konto, von.AddDays(-1));
            var sb = new StringBuilder();
            sb.Append(":20:STARTUMS\r\n:25:" + BLZ + "/" + (string)konto.Attribute("Nummer") + "\r\n:28C:1/1\r\n");
            if (vorgemerkt) sb.Append(":34F:" + w + "0,\r\n:13D:" + DateTime.Now.ToString("yyMMddHHmm") + "+0100\r\n");
            else sb.Append(":60F:" + (saldo < 0 ? "D" : "C") + von.AddDays(-1).ToString("yyMMdd") + w + Fmt(saldo) + "\r\n");
            foreach (var b in liste)
            {
                decimal bt = BBetrag(b);
                saldo += bt;
                DateTime dt = BDatum(b);
                sb.Append(":61:" + dt.ToString("yyMMdd") + dt.ToString("MMdd") + (bt < 0 ? "D" : "C") + Fmt(bt) + "NTRFNONREF\r\n");
                sb.Append(":86:" + (bt < 0 ? "116?00SEPA-UEBERWEISUNG" : "166?00SEPA-GUTSCHRIFT"));
                string vwz = "SVWZ+" + ((string)b.Attribute("VWZ") ?? "");
                for (int i = 0; i < 10 && i * 27 < vwz.Length; i++)
                    sb.Append("?2" + i + vwz.Substring(i * 27, Math.Min(27, vwz.Length - i * 27)));
                string name = (string)b.Attribute("Name") ?? "";
                sb.Append("?30" + ((string)b.Attribute("BIC") ?? "") + "?31" + ((string)b.Attribute("IBAN") ?? ""));
                sb.Append("?32" + (name.Length > 27 ? name.Substring(0, 27) + "?33" + name.Substring(27, Math.Min(27, name.Length - 27)) : name) + "\r\n");
            }
            if (!vorgemerkt) sb.Append(":62F:" + (saldo < 0 ? "D" : "C") + bis.ToString("yyMMdd") + w + Fmt(saldo) + "\r\n");
            sb.Append("-\r\n");
            return sb.ToString();
        }
    }
}
