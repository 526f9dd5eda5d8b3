// Stand-in for the bank behind the banking engine EvviDex.MibelixHbci (see MibelixHbci.cs): its users, accounts,
// balances, bookings, standing orders, held scheduled orders and batches, payment files awaiting release and securities depots live in an XML file
// (Bank.xml). It answers fetches from the file (MT940/MT942 text for the project's parser, monthly statements,
// standing orders, payment files, depot holdings) and books orders into it after checking the TAN. The EBICS and
// PayPal stand-ins (stubs/Ebics, stubs/PayPal) use the same bank.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Mibelix.Banco.Parser;

namespace EvviDex.Bank
{
    internal class StandInBank
    {
        /// <summary>Business transactions the bank offers (BPD).</summary>
        internal const string GVs = "HKSAL;HKKAZ;HKCCS;HKCSE;HKCUM;HKIPZ;HKDSE;HKAUB;HKAUP;HKCDE;HKCDN;HKCDL;HKCDB;HKEKA;HKKAU;HKBAZ;HKZDF;HKZDL;HKWPD;HKWPO;HKTAN;HKIDN;HKVVB;HKSYN;HKTAB;HKPAE;HKCAZ;HKEKP;HKKDM;HKPPD;HKUMB;HKWPK;HKWPR;HKWSD"
            + ";HKBSE;HKDSC;HKCSB;HKCSA;HKCSL;HKDBS;HKDSA;HKDSL;HKDSW;HKLSW;HKCCM;HKCME;HKIPM;HKDME;HKBME;HKDMC;HKCMB;HKBMB;HKDMB;HKCML;HKBML;HKDML";
        /// <summary>Whether the bank offers the business transaction.</summary>
        internal static bool Bietet(string kennung) => GVs.Split(';').Contains(kennung);
        /// <summary>Payments, booked once (the direct debit HKDSE as a credit).</summary>
        static readonly string[] Zahlungen = { "HKCCS", "HKCSE", "HKCUM", "HKIPZ", "HKDSE", "HKAUB", "HKAUP", "HKUMB", "HKBSE", "HKDSC" };
        /// <summary>Direct debits, single and batch, booked as credits.</summary>
        static readonly string[] Lastschriften = { "HKDSE", "HKBSE", "HKDSC", "HKDME", "HKBME", "HKDMC" };
        /// <summary>Changes and deletions of held orders, objections to a direct debit; batch orders.</summary>
        static readonly string[] Aenderungen = { "HKCSA", "HKCSL", "HKDSA", "HKDSL", "HKDSW", "HKLSW", "HKCML", "HKBML", "HKDML" }, Sammler = { "HKCCM", "HKCME", "HKIPM", "HKDME", "HKBME", "HKDMC" };
        /// <summary>Orders that need a TAN.</summary>
        static readonly string[] MitTan = Zahlungen.Concat(new[] { "HKCDE", "HKCDN", "HKCDL", "HKZDF", "HKZDL", "HKWPO", "HKKDM", "HKPPD" }).Concat(Aenderungen).Concat(Sammler).ToArray();
        /// <summary>The securities transactions: a depot account (Art="Depot") has these, the other accounts all the others.</summary>
        static readonly string[] DepotGVs = { "HKWPD", "HKWPO", "HKWPK", "HKWPR", "HKWSD" };
        /// <summary>The exchanges the bank takes orders at (HIWPOS, ';' as 036 pageDepotKauf splits them).</summary>
        const string Handelsplaetze = "XETR;XFRA;XSTU;TGAT";
        /// <summary>The TAN methods: two-step with a start code (920), chipTAN optical (921) and chipTAN USB (922).</summary>
        internal static readonly DrateNia.clsTANVerfahren[] TanVerfahren = {
            new DrateNia.clsTANVerfahren(),
            new DrateNia.clsTANVerfahren { Verfahren = "921", TechID = "HHD1.3.0OPT", Name = "chipTAN optisch", Text = "Bitte halten Sie Ihren TAN-Generator an die Grafik und geben Sie die angezeigte TAN ein." },
            new DrateNia.clsTANVerfahren { Verfahren = "922", TechID = "HHD1.3.0USB", Name = "chipTAN USB", Text = "Bitte stecken Sie Ihre Karte in den chipTAN-USB-Leser und geben Sie die TAN ein." } };
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly string path;
        readonly XDocument doc;
        internal XElement Root => doc.Root;
        internal string BLZ => (string)Root.Attribute("BLZ");
        internal string BIC => (string)Root.Attribute("BIC") ?? "";
        internal string Name => (string)Root.Attribute("Name") ?? "";
        internal int BPDVersion => (int?)Root.Attribute("BPDVersion") ?? 1;
        internal int UPDVersion => (int?)Root.Attribute("UPDVersion") ?? 1;

        StandInBank(string p) { path = p; doc = XDocument.Load(p); Faellige(); }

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
        static List<XElement> Buchungen(XElement konto, DateTime von, DateTime bis) => Buchungen(konto).Where(b => BDatum(b) >= von && BDatum(b) <= bis).ToList();
        /// <summary>The account's currency, EUR when it names none.</summary>
        static string Waehrung(XElement konto) => A(konto, "Waehrung") == "" ? "EUR" : A(konto, "Waehrung");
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
                kopf("HIPINS", 3, 1) + "+5:20:6:Benutzerkennung:Kunden-ID:" + string.Join(":", GVs.Split(';').Except(new[] { "HKTAN", "HKIDN", "HKVVB", "HKSYN" })
                    .Select(g => g + ":" + (MitTan.Contains(g) || g == "HKPAE" ? "J" : "N"))),
                // the TAN methods (field layout as MibelixBPD reads HITANS version 6)
                kopf("HITANS", 4, 6) + "+J:N:0:" + string.Join(":", TanVerfahren.Select(v => v.Verfahren + ":2:" + v.TechID + ":6:1:" + v.Name + ":6:N:" + v.Text + ":N:N:N:N:N:N:00:0:N:0:1:N")) };
            // the parameter segments of the business transactions: kennung:version[+parameters]
            string[] gv = { "HISALS:7", "HIKAZS:7+365:J:N", "HICCSS:1+0", "HICSES:1+1:365", "HICUMS:1+0", "HITABS:4+N", "HIPAES:1", "HIIPZS:1+0",
                "HIDSES:1+1:30", "HIAUBS:1", "HIAUPS:1", "HICDES:1+1:360", "HICDNS:1+1:360", "HICDLS:1", "HICDBS:1+N", "HIEKAS:3+1", "HIKAUS:1",
                "HIBAZS:1", "HIZDFS:1", "HIZDLS:1", "HIWPDS:5", "HIWPOS:3+GDAY?:GTMO?:GTCA?:GTHD:ALNO?:CARE?:ICEB?:XBST:" + Handelsplaetze,
                "HICAZS:1+365:J:N", "HIEKPS:1", "HIKDMS:1", "HIPPDS:1", "HIUMBS:1", "HIWPKS:1", "HIWPRS:1", "HIWSDS:1", "HIDSWS:1", "HILSWS:1" };
            for (int i = 0; i < gv.Length; i++)
            {
                string[] t = gv[i].Split(new[] { '+' }, 2);
                l.Add(kopf(t[0].Substring(0, 6), 5 + i, int.Parse(t[0].Substring(7))) + (t.Length > 1 ? "+" + t[1] : ""));
            }
            return string.Join("\r\n", l.Select(x => x + "'")) + "\r\n";
        }

        /// <summary>Answers one request; the result text goes into code/text like a bank's HIRMS.</summary>
        internal HbStatus Execute(MibelixHbci hb, DrateNia.clsRequestDaten r, out string code, out string text)
        {
            var d = r.Daten;
            var konto = FindKonto(hb.User.Benutzer, d.Konto.Nummer) ?? FindKonto(hb.User.Benutzer, d.Konto.IBAN);
            code = "9010"; text = "Geschäftsvorfall " + r.Kennung + " wird von der Bank nicht angeboten";
            if (!Bietet(r.Kennung)) return HbStatus.HbError;
            if (r.Kennung == "HKWPK" || r.Kennung == "HKWPR" || r.Kennung == "HKWSD") return Wertpapierinfo(r, out code, out text);
            if (konto == null) { code = "9210"; text = "Konto " + d.Konto.Nummer + " ist dem Benutzer nicht zugeordnet"; return HbStatus.HbError; }
            if (!GVsVon(konto).Split(';').Contains(r.Kennung)) { text = "Geschäftsvorfall " + r.Kennung + " ist für Konto " + A(konto, "Nummer") + " nicht zugelassen"; return HbStatus.HbError; }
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
            if (r.Kennung == "HKKAZ" || r.Kennung == "HKCAZ")
            {
                DateTime von = Datum(d.ErstmalsAusf, heute.AddDays(-90)), bis = Datum(d.LetztmalsAusf, heute);
                if (bis > heute) bis = heute;
                bool camt = r.Kennung == "HKCAZ";   // camt.052: booked under CAMT, pending under CAMTV
                r.Daten2[camt ? "CAMT" : "MT940"] = camt ? Camt052(konto, von, bis, false) : MT940(konto, von, bis, false);
                r.Daten2[camt ? "CAMTV" : "MT942"] = camt ? Camt052(konto, bis.AddDays(1), DateTime.MaxValue, true) : MT940(konto, bis.AddDays(1), DateTime.MaxValue, true);
                code = r.Daten2[camt ? "CAMT" : "MT940"] == "" ? "3010" : "0020";
                text = code == "3010" ? "Keine Umsätze im Zeitraum vorhanden" : "Auftrag ausgeführt";
                return code == "3010" ? HbStatus.HbWarning : HbStatus.HbSuccess;
            }
            code = "0020"; text = "Auftrag ausgeführt";
            switch (r.Kennung)
            {
                case "HKCDB": r.Liste.AddRange(konto.Elements("Dauerauftrag").Select(DaDaten)); break;
                case "HKBAZ": r.Liste.AddRange(konto.Elements("Datei").Select(f => ZvDaten(f, konto))); break;
                case "HKWPD": r.Liste.Add(Depot(konto)); break;
                case "HKEKA":
                case "HKEKP":
                case "HKKAU": return Auszug(r, konto, out code, out text);
                case "HKKDM": return Nachricht(hb, r, konto, out code, out text);
                case "HKPPD": return Prepaid(hb, r, konto, out code, out text);
                case "HKCDE":
                case "HKCDN":
                case "HKCDL": return Dauerauftrag(hb, r, konto, out code, out text);
                case "HKZDF":
                case "HKZDL": return Zahlungsdatei(hb, r, konto, out code, out text);
                case "HKWPO": return Wertpapierorder(hb, r, konto, out code, out text);
                case "HKCSB": case "HKDBS": case "HKCMB": case "HKBMB": case "HKDMB": r.Liste.AddRange(Gehaltene(konto, r.Kennung)); break;
                case "HKCSA": case "HKCSL": case "HKDSA": case "HKDSL": case "HKCML": case "HKBML": case "HKDML": return Terminiert(hb, r, konto, out code, out text);
                case "HKDSW": case "HKLSW": return Widerspruch(hb, r, konto, out code, out text);
                case "HKCCM": case "HKCME": case "HKIPM": case "HKDME": case "HKBME": case "HKDMC": return Sammelauftrag(hb, r, konto, out code, out text);
                default: if (Zahlungen.Contains(r.Kennung)) return Zahlung(hb, r, konto, out code, out text); break;
            }
            return HbStatus.HbSuccess;
        }

        /// <summary>Start code shown in the TAN challenge (see MibelixHbci.cs for the rule).</summary>
        internal static int StartCode(decimal betrag, string empfKonto)
        {
            string ziffern = new string((empfKonto ?? "").Where(char.IsDigit).ToArray());
            long rest = ziffern.Length == 0 ? 0 : long.Parse(ziffern.Substring(Math.Max(0, ziffern.Length - 6)));
            return (int)(((long)Math.Round(Math.Abs(betrag) * 100) * 7 + rest) % 1000000);
        }

        /// <summary>
        /// Asks for the TAN through the callback of the user's TAN method: two-step (5) with the start code in the text,
        /// chipTAN optical (10: text, NUL, HHD 1.3 challenge) or chipTAN USB (15: the HHD challenge). The challenge holds
        /// the start code, the last ten digits of the other account and the amount, each after its two-digit length, the
        /// whole after the length of the rest. For each method the right TAN is (start code + TanGeheimnis) mod 1000000.
        /// </summary>
        bool TanRichtig(MibelixHbci hb, DrateNia.clsRequestDaten r, decimal betrag, string empf, out string code, out string text)
        {
            code = "0010"; text = "Auftrag entgegengenommen";
            // a chip-card access signs its orders with the card, whose PIN was verified at the dialog start: no TAN
            if (hb.User.Medium == HbMedium.HB_CHIP) return true;
            string start = StartCode(betrag, empf).ToString("000000");
            if (string.IsNullOrEmpty(r.TAN))
            {
                string ziffern = new string(empf.Where(char.IsDigit).ToArray());
                string hhd = string.Concat(new[] { start, ziffern.Substring(Math.Max(0, ziffern.Length - 10)), Fmt(betrag) }.Select(t => t.Length.ToString("00") + t));
                hhd = hhd.Length.ToString("00") + hhd;
                string info = r.Kennung + " " + Fmt(betrag) + " " + r.Daten.Betrag.Währung + " an " + empf;
                string techId = (TanVerfahren.FirstOrDefault(v => hb.User.TANVerfahren.StartsWith(v.Verfahren)) ?? TanVerfahren[0]).TechID;
                if (techId.EndsWith("OPT")) hb.Cb(10, info + "\0" + hhd);
                else if (techId.EndsWith("USB")) hb.Cb(15, hhd);
                else hb.Cb(5, info + Environment.NewLine + "Startcode: " + start);
            }
            int geheim = (int?)FindUser(hb.User.Benutzer).Attribute("TanGeheimnis") ?? 0;
            if (string.IsNullOrEmpty(r.TAN)) { code = "9942"; text = "Keine TAN eingegeben - Auftrag nicht ausgeführt"; return false; }
            if (r.TAN.Trim() != ((int.Parse(start) + geheim) % 1000000).ToString("000000")) { code = "9941"; text = "TAN ungültig - Auftrag nicht ausgeführt"; return false; }
            return true;
        }

        static string A(XElement x, string name) => (string)x?.Attribute(name) ?? "";
        static string Empf(RenneDor.clsKonto k) => k.IBAN != "" ? k.IBAN : k.Nummer;
        static string Bic(RenneDor.clsKonto k) => k.BIC != "" ? k.BIC : k.BLZ;
        static decimal Verfuegbar(XElement konto) => SaldoBis(konto, DateTime.MaxValue) + Betrag(A(konto, "Kreditlinie"));
        static string NeueID() => Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
        static XElement Buchung(DateTime datum, decimal betrag, string name, string iban, string bic, string vwz) =>
            new XElement("Buchung", new XAttribute("Datum", datum.ToString("yyyyMMdd")), new XAttribute("Betrag", betrag.ToString("0.00", Inv)),
                new XAttribute("Name", name ?? ""), new XAttribute("IBAN", iban ?? ""), new XAttribute("BIC", bic ?? ""), new XAttribute("VWZ", vwz ?? ""));

        /// <summary>A payment, booked on its execution date (not before today) after the TAN: a direct debit (HKDSE, HKBSE, HKDSC) as a credit,
        /// the others as debits within the balance and credit line; another currency at the bank's rate (Kurs: units per EUR). A scheduled
        /// transfer (HKCSE) or a direct debit with a later date is held until then.</summary>
        HbStatus Zahlung(MibelixHbci hb, DrateNia.clsRequestDaten r, XElement konto, out string code, out string text)
        {
            var d = r.Daten;
            decimal betrag = Betrag(d.Betrag.Wert);
            string empf = Empf(d.GegenKonto), w = d.Betrag.Währung;
            decimal kurs = w == "" || w == Waehrung(konto) ? 1m
                : Betrag(A(Root.Elements("Kurs").FirstOrDefault(k => A(k, "Waehrung") == w), "ProEUR"));
            if (betrag <= 0 || empf == "" || kurs == 0) { code = "9050"; text = "Betrag, Währung oder Empfängerkonto fehlt"; return HbStatus.HbError; }
            decimal gebucht = Math.Round(betrag / kurs, 2) * (Lastschriften.Contains(r.Kennung) ? 1 : -1);
            if (-gebucht > Verfuegbar(konto)) { code = "9340"; text = "Kontodeckung nicht ausreichend"; return HbStatus.HbError; }
            if (!TanRichtig(hb, r, betrag, empf, out code, out text)) return HbStatus.HbError;
            DateTime ausf = Datum(d.AusfDatum, DateTime.Today);
            if (ausf > DateTime.Today && (r.Kennung == "HKCSE" || Lastschriften.Contains(r.Kennung))) { Halte(konto, r, ausf, new[] { d }); return HbStatus.HbSuccess; }
            Buche(konto, Buchung(ausf < DateTime.Today ? DateTime.Today : ausf, gebucht, d.GegenName.GetAll(), empf, Bic(d.GegenKonto), d.Vwz.GetAll()), d.Name.GetAll());
            return HbStatus.HbSuccess;
        }

        /// <summary>The held orders (Termin) that a listing, change or deletion concerns.</summary>
        static string[] Arten(string kennung) => kennung.StartsWith("HKCS") ? new[] { "HKCSE" } : kennung.StartsWith("HKCM") ? new[] { "HKCME" }
            : kennung.StartsWith("HKBM") ? new[] { "HKBME" } : kennung.StartsWith("HKDM") ? new[] { "HKDME", "HKDMC" } : new[] { "HKDSE", "HKBSE", "HKDSC" };

        /// <summary>Holds a scheduled order until its date (Termin: kind, the bank's AuftragsID, submission day, date and its items);
        /// the order's data get the bank's ID.</summary>
        XElement Halte(XElement konto, DrateNia.clsRequestDaten r, DateTime ausf, IEnumerable<RenneDor.clsAuftragsDaten> posten)
        {
            var t = new XElement("Termin", new XAttribute("Kennung", r.Kennung), new XAttribute("AuftragsID", NeueID()), new XAttribute("Erstellt", DateTime.Today.ToString("yyyyMMdd")));
            Setze(t, ausf, posten);
            konto.Add(t);
            r.Daten.AuftragsId = A(t, "AuftragsID");
            return t;
        }

        static void Setze(XElement t, DateTime ausf, IEnumerable<RenneDor.clsAuftragsDaten> posten)
        {
            t.SetAttributeValue("AusfDatum", ausf.ToString("yyyyMMdd"));
            t.Elements("Posten").Remove();
            foreach (var p in posten)
                t.Add(new XElement("Posten", new XAttribute("Name", p.GegenName.GetAll()), new XAttribute("IBAN", Empf(p.GegenKonto)), new XAttribute("BIC", Bic(p.GegenKonto)),
                    new XAttribute("Betrag", Betrag(p.Betrag.Wert).ToString("0.00", Inv)), new XAttribute("VWZ", p.Vwz.GetAll()), new XAttribute("MandatsRef", p.MandatsRef)));
        }

        /// <summary>Books a held order's items on the date (direct debits as credits) and drops it.</summary>
        void Ausfuehren(XElement konto, XElement t, DateTime datum)
        {
            foreach (var p in t.Elements("Posten"))
                Buche(konto, Buchung(datum, Lastschriften.Contains(A(t, "Kennung")) ? BBetrag(p) : -BBetrag(p), A(p, "Name"), A(p, "IBAN"), A(p, "BIC"), A(p, "VWZ")));
            t.Remove();
        }

        /// <summary>Carries out the held orders whose date has come, as the bank does on that day.</summary>
        void Faellige()
        {
            foreach (var t in Root.Elements("Konto").Elements("Termin").Where(x => Datum(A(x, "AusfDatum"), DateTime.MaxValue) <= DateTime.Today).ToList())
                Ausfuehren(t.Parent, t, Datum(A(t, "AusfDatum"), DateTime.Today));
        }

        /// <summary>The held orders of the kinds a listing asks for, as the engine hands them to the program: HKCSB, HKDBS single orders
        /// with their payee (as HICDB); HKCMB, HKBMB, HKDMB batches with submission day (ErstmalsAusf), number of items (Turnus) and sum.</summary>
        IEnumerable<RenneDor.clsAuftragsDaten> Gehaltene(XElement konto, string kennung) =>
            konto.Elements("Termin").Where(t => Arten(kennung).Contains(A(t, "Kennung"))).Select(t =>
            {
                var p = t.Elements("Posten").ToList();
                var a = Sammler.Contains(A(t, "Kennung")) ? new RenneDor.clsAuftragsDaten { Turnus = p.Count.ToString(), ErstmalsAusf = A(t, "Erstellt") } : DaDaten(p[0]);
                a.Kennung = A(t, "Kennung"); a.AuftragsId = A(t, "AuftragsID"); a.AusfDatum = A(t, "AusfDatum"); a.MandatsRef = A(p[0], "MandatsRef");
                a.Betrag.Wert = Fmt(p.Sum(BBetrag));
                return a;
            });

        /// <summary>Changes (HKCSA, HKDSA: date and data) or deletes (HKCSL, HKDSL, HKCML, HKBML, HKDML) the held order with the order's
        /// AuftragsId after the TAN; a change to a date that has come is carried out at once.</summary>
        HbStatus Terminiert(MibelixHbci hb, DrateNia.clsRequestDaten r, XElement konto, out string code, out string text)
        {
            var d = r.Daten;
            var t = konto.Elements("Termin").FirstOrDefault(x => A(x, "AuftragsID") == d.AuftragsId && Arten(r.Kennung).Contains(A(x, "Kennung")));
            bool aendern = r.Kennung.EndsWith("A");
            code = "9120"; text = "Terminierter Auftrag " + d.AuftragsId + " ist nicht vorhanden";
            if (t == null) return HbStatus.HbError;
            if (aendern && (Betrag(d.Betrag.Wert) <= 0 || Empf(d.GegenKonto) == "")) { code = "9050"; text = "Betrag oder Empfängerkonto fehlt"; return HbStatus.HbError; }
            if (!TanRichtig(hb, r, aendern ? Betrag(d.Betrag.Wert) : t.Elements("Posten").Sum(BBetrag), aendern ? Empf(d.GegenKonto) : A(konto, "Nummer"), out code, out text))
                return HbStatus.HbError;
            if (!aendern) { t.Remove(); return HbStatus.HbSuccess; }
            DateTime ausf = Datum(d.AusfDatum, DateTime.Today);
            Setze(t, ausf, new[] { d });
            if (ausf <= DateTime.Today) Ausfuehren(konto, t, DateTime.Today);
            return HbStatus.HbSuccess;
        }

        /// <summary>A batch order (Posten of the request): HKCCM and HKIPM at once, HKCME and the direct-debit batches HKDME, HKBME,
        /// HKDMC on their date (held until then); after the TAN for the sum each item is booked, transfers within the balance and credit line.</summary>
        HbStatus Sammelauftrag(MibelixHbci hb, DrateNia.clsRequestDaten r, XElement konto, out string code, out string text)
        {
            var posten = r.Liste.OfType<RenneDor.clsAuftragsDaten>().ToList();
            decimal summe = posten.Sum(p => Betrag(p.Betrag.Wert));
            code = "9050"; text = "Sammelauftrag ohne Posten, Betrag oder Empfängerkonto";
            if (posten.Count == 0 || posten.Any(p => Betrag(p.Betrag.Wert) <= 0 || Empf(p.GegenKonto) == "")) return HbStatus.HbError;
            if (!Lastschriften.Contains(r.Kennung) && summe > Verfuegbar(konto)) { code = "9340"; text = "Kontodeckung nicht ausreichend"; return HbStatus.HbError; }
            if (!TanRichtig(hb, r, summe, A(konto, "Nummer"), out code, out text)) return HbStatus.HbError;
            DateTime ausf = Datum(r.Daten.AusfDatum, DateTime.Today);
            var t = Halte(konto, r, ausf, posten);
            if (ausf <= DateTime.Today) Ausfuehren(konto, t, DateTime.Today);
            return HbStatus.HbSuccess;
        }

        /// <summary>An objection to a direct debit booked on the account (HKDSW with its booking day, amount and creditor's account, as
        /// FillHKDSW sends them; HKLSW the same, the account in GegenKonto.Nummer as FillHKLSW sends it): after the TAN the amount is
        /// booked back and the debit marked (Widerspruch).</summary>
        HbStatus Widerspruch(MibelixHbci hb, DrateNia.clsRequestDaten r, XElement konto, out string code, out string text)
        {
            var d = r.Daten;
            var b = konto.Elements("Buchung").FirstOrDefault(x => A(x, "Art") == "Lastschrift" && A(x, "Widerspruch") == "" && BBetrag(x) == -Betrag(d.Betrag.Wert)
                && A(x, "IBAN") == Empf(d.GegenKonto) && (d.AusfDatum == "" || Datum(d.AusfDatum, DateTime.MinValue) == BDatum(x)));
            code = "9120"; text = "Keine rückgabefähige Lastschrift über " + d.Betrag.Wert + " vorhanden";
            if (b == null || !TanRichtig(hb, r, -BBetrag(b), A(b, "IBAN"), out code, out text)) return HbStatus.HbError;
            b.SetAttributeValue("Widerspruch", "J");
            Buche(konto, Buchung(DateTime.Today, -BBetrag(b), A(b, "Name"), A(b, "IBAN"), A(b, "BIC"), "Rückbuchung Lastschrift-Widerspruch " + A(b, "VWZ")));
            return HbStatus.HbSuccess;
        }

        /// <summary>The standing orders the bank holds for the account (Dauerauftrag): HKCDE sets one up, HKCDN changes and HKCDL
        /// deletes the one with the order's AuftragsId.</summary>
        HbStatus Dauerauftrag(MibelixHbci hb, DrateNia.clsRequestDaten r, XElement konto, out string code, out string text)
        {
            var d = r.Daten;
            var da = r.Kennung == "HKCDE" ? new XElement("Dauerauftrag", new XAttribute("AuftragsID", NeueID()))
                : konto.Elements("Dauerauftrag").FirstOrDefault(x => A(x, "AuftragsID") == d.AuftragsId);
            decimal betrag = Betrag(d.Betrag.Wert);
            string empf = Empf(d.GegenKonto);
            code = "9050"; text = "Betrag, Empfängerkonto oder erste Ausführung fehlt";
            if (da == null) { code = "9120"; text = "Dauerauftrag " + d.AuftragsId + " ist nicht vorhanden"; return HbStatus.HbError; }
            if (r.Kennung != "HKCDL" && (betrag <= 0 || empf == "" || d.ErstmalsAusf == "")) return HbStatus.HbError;
            if (!TanRichtig(hb, r, betrag, empf, out code, out text)) return HbStatus.HbError;
            if (r.Kennung == "HKCDL") { da.Remove(); return HbStatus.HbSuccess; }
            if (da.Parent == null) konto.Add(da);
            foreach (var (n, v) in new[] { ("Name", d.GegenName.GetAll()), ("IBAN", empf), ("BIC", Bic(d.GegenKonto)), ("Betrag", betrag.ToString("0.00", Inv)),
                ("VWZ", d.Vwz.GetAll()), ("Erstmals", d.ErstmalsAusf), ("Letztmals", d.LetztmalsAusf), ("ZeitEinheit", d.ZeitEinheit), ("Turnus", d.Turnus), ("AusfTag", d.AusfTag) })
                da.SetAttributeValue(n, v);
            d.AuftragsId = A(da, "AuftragsID");
            return HbStatus.HbSuccess;
        }

        /// <summary>A standing order as the engine hands it to the program (HICDB); the payee's name is in Name and GegenName.</summary>
        static RenneDor.clsAuftragsDaten DaDaten(XElement da)
        {
            var a = new RenneDor.clsAuftragsDaten { Kennung = "HKCDB", AuftragsId = A(da, "AuftragsID"), ErstmalsAusf = A(da, "Erstmals"), LetztmalsAusf = A(da, "Letztmals"),
                ZeitEinheit = A(da, "ZeitEinheit"), Turnus = A(da, "Turnus"), AusfTag = A(da, "AusfTag") };
            a.GegenKonto.IBAN = A(da, "IBAN"); a.GegenKonto.BIC = A(da, "BIC");
            a.Name[1] = a.GegenName[1] = A(da, "Name");
            a.Vwz[1] = A(da, "VWZ");
            a.Betrag.Wert = Fmt(BBetrag(da));
            return a;
        }

        /// <summary>A payment file awaiting release (Datei with its Posten) as HKBAZ lists it.</summary>
        EvviDex.clsZVDaten ZvDaten(XElement f, XElement konto)
        {
            var z = new EvviDex.clsZVDaten { AuftragsID = A(f, "AuftragsID"), AusfDatum = A(f, "AusfDatum"), DateiID = A(f, "DateiID"), Einreichername = A(f, "Einreichername"),
                ErstellDatum = A(f, "ErstellDatum"), Hashwert = A(f, "Hashwert"), AnzahlSaetze = f.Elements("Posten").Count(), DateiFormat = (int?)f.Attribute("Format") ?? 0,
                Gutschrift = A(f, "Gutschrift") == "J" };
            z.Konto.Nummer = A(konto, "Nummer"); z.Konto.IBAN = A(konto, "IBAN"); z.Konto.BLZ = BLZ;
            z.Betragssumme.Wert = Fmt(f.Elements("Posten").Sum(BBetrag));
            return z;
        }

        /// <summary>HKZDF releases the payment file with the order's AuftragsId: its items are booked on the new execution date
        /// (else the file's, not before today), a credit-transfer file (Gutschrift) as debits, a direct-debit file as credits.
        /// HKZDL deletes it.</summary>
        HbStatus Zahlungsdatei(MibelixHbci hb, DrateNia.clsRequestDaten r, XElement konto, out string code, out string text)
        {
            var f = konto.Elements("Datei").FirstOrDefault(x => A(x, "AuftragsID") == r.Daten.AuftragsId);
            code = "9120"; text = "Zahlungsverkehrsdatei " + r.Daten.AuftragsId + " ist nicht vorhanden";
            if (f == null || !TanRichtig(hb, r, f.Elements("Posten").Sum(BBetrag), A(konto, "Nummer"), out code, out text)) return HbStatus.HbError;
            DateTime ausf = Datum(r.Daten.AusfDatum, Datum(A(f, "AusfDatum"), DateTime.Today));
            if (r.Kennung == "HKZDF")
                foreach (var p in f.Elements("Posten"))
                    Buche(konto, Buchung(ausf < DateTime.Today ? DateTime.Today : ausf, A(f, "Gutschrift") == "J" ? -BBetrag(p) : BBetrag(p), A(p, "Name"), A(p, "IBAN"),
                        A(p, "BIC"), A(p, "VWZ")), A(f, "Einreichername"));
            f.Remove();
            return HbStatus.HbSuccess;
        }

        XElement Wertpapier(string isin, string wkn) =>
            Root.Elements("Wertpapier").FirstOrDefault(x => (isin != "" && A(x, "ISIN") == isin) || (wkn != "" && A(x, "WKN") == wkn));

        /// <summary>The holdings of a depot account (Bestand) valued at the bank's prices (Wertpapier), as 037 MibelixDepot takes them.</summary>
        MibelixDepot Depot(XElement konto)
        {
            var dep = new MibelixDepot { Waehrung = A(konto, "Waehrung"), SaldoDatum = DateTime.Today.ToString("yyyyMMdd"), SaldoZeit = DateTime.Now.ToString("HHmmss") };
            decimal summe = 0;
            foreach (var b in konto.Elements("Bestand"))
            {
                var wp = Wertpapier(A(b, "ISIN"), "");
                decimal anzahl = Betrag(A(b, "Anzahl")), kurs = Betrag(A(wp, "Kurs"));
                summe += anzahl * kurs;
                dep.Add(new MibelixDepotdaten { ISIN = A(wp, "ISIN"), WKN = A(wp, "WKN"), WPName = A(wp, "Name"), Anzahl = (int)anzahl, AnzahlTyp = "UNIT",
                    strAnzahl = anzahl.ToString("0.###", Inv).Replace('.', ','), Saldo = Fmt(anzahl * kurs), Waehrung = A(wp, "Waehrung"),
                    Kurs = new MibelixKurs { Preis = Fmt(kurs), Waehrung = A(wp, "Waehrung"), Boerse = A(wp, "Boerse"), Datum = dep.SaldoDatum, Zeit = dep.SaldoZeit },
                    Depotbestand = new MibelixDepotbestand { Waehrung = A(wp, "Waehrung"), Wertpapierart = A(wp, "Art"), Kaufdatum = A(b, "KaufDatum"),
                        Kaufpreis = Fmt(Betrag(A(b, "KaufPreis"))), Faelligdatum = "" } });
            }
            dep.Saldo = Fmt(summe);
            return dep;
        }

        /// <summary>A securities order (HKWPO, MT502 as 037 writes it): bought or sold at once at the bank's price, the holding changed
        /// and the amount booked on the settlement account (the order's money account, else the depot's Verrechnungskonto).</summary>
        HbStatus Wertpapierorder(MibelixHbci hb, DrateNia.clsRequestDaten r, XElement konto, out string code, out string text)
        {
            string mt = r.Daten2.TryGetValue("MT502", out var s) ? s : "";
            bool kauf = mt.Contains(":22H::BUSE//BUYI");
            var id = Regex.Match(mt, @":35B:(?:ISIN (\w+)|/DE/(\w+))");
            var wp = Wertpapier(id.Groups[1].Value, id.Groups[2].Value);
            var bestand = konto.Elements("Bestand").FirstOrDefault(b => A(b, "ISIN") == A(wp, "ISIN"));
            decimal anzahl = Betrag(Regex.Match(mt, @":36B::ORDR//\w*/([\d,]+)").Groups[1].Value), betrag = Math.Round(anzahl * Betrag(A(wp, "Kurs")), 2);
            decimal neu = Betrag(A(bestand, "Anzahl")) + (kauf ? anzahl : -anzahl);
            var geld = FindKonto(hb.User.Benutzer, r.Daten.GegenKonto.Nummer) ?? FindKonto(hb.User.Benutzer, A(konto, "Verrechnungskonto"));
            if (wp == null || anzahl <= 0 || geld == null) { code = "9050"; text = "Wertpapier, Stückzahl oder Verrechnungskonto fehlt"; return HbStatus.HbError; }
            string platz = Regex.Match(mt, @"/EXCH/(\w+)").Groups[1].Value;
            if (platz != "" && platz != "FREE" && !Handelsplaetze.Split(';').Contains(platz)) { code = "9050"; text = "Handelsplatz " + platz + " wird nicht angeboten"; return HbStatus.HbError; }
            if (neu < 0 || (kauf && betrag > Verfuegbar(geld))) { code = "9340"; text = kauf ? "Kontodeckung nicht ausreichend" : "Depotbestand nicht ausreichend"; return HbStatus.HbError; }
            if (!TanRichtig(hb, r, betrag, A(wp, "ISIN"), out code, out text)) return HbStatus.HbError;
            if (bestand == null)
                konto.Add(bestand = new XElement("Bestand", new XAttribute("ISIN", A(wp, "ISIN")), new XAttribute("KaufPreis", A(wp, "Kurs")), new XAttribute("KaufDatum", DateTime.Today.ToString("yyyyMMdd"))));
            if (neu == 0) bestand.Remove(); else bestand.SetAttributeValue("Anzahl", neu.ToString(Inv));
            Buche(geld, Buchung(DateTime.Today, kauf ? -betrag : betrag, Name, "", "", (kauf ? "Wertpapierkauf " : "Wertpapierverkauf ") + anzahl.ToString("0.###", Inv) + " " + A(wp, "Name")));
            r.Daten.AuftragsId = r.Daten.RefNr = NeueID();
            return HbStatus.HbSuccess;
        }

        /// <summary>The account's statements: one for each past month with bookings, numbered by the month.</summary>
        static List<DateTime> Auszuege(XElement konto)
        {
            DateTime monat = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            return Buchungen(konto).Select(BDatum).Where(x => x < monat).Select(x => new DateTime(x.Year, x.Month, 1)).Distinct().OrderBy(x => x).ToList();
        }

        /// <summary>HKKAU lists the statements (HIKAU); HKEKA delivers one as MT940 (HIEKA), HKEKP as PDF (HIEKP, format 3, the file in
        /// Base64 as the program keeps PDF statements): the one with the order's number (AusfTag) and year (AusfDatum), without them the
        /// next one not yet picked up. The bank notes the last one picked up.</summary>
        HbStatus Auszug(DrateNia.clsRequestDaten r, XElement konto, out string code, out string text)
        {
            var liste = Auszuege(konto);
            DateTime abgeholt = Datum(A(konto, "AuszugAbgeholt"), DateTime.MinValue);
            code = "0020"; text = "Auftrag ausgeführt";
            if (r.Kennung == "HKKAU")
            {
                foreach (var m in liste)
                    r.Antworten.Add(new DrateNia.clsSegment { Kennung = "HIKAU" }.Set("Kontoauszugsnummer", "", m.Month.ToString()).Set("Jahr", "", m.Year.ToString())
                        .Set("Erstellungsdatum", "", m.AddMonths(1).ToString("yyyyMMdd")).Set("Format", "", "1").Set("Abgeholt", "", m <= abgeholt ? "J" : "N"));
                return HbStatus.HbSuccess;
            }
            int.TryParse(r.Daten.AusfTag, out int nr);
            DateTime a = nr > 0 ? liste.FirstOrDefault(m => m.Month == nr && m.Year.ToString() == r.Daten.AusfDatum) : liste.FirstOrDefault(m => m > abgeholt);
            if (a == default(DateTime)) { code = "3010"; text = "Kein Kontoauszug vorhanden"; return HbStatus.HbWarning; }
            DateTime bis = a.AddMonths(1).AddDays(-1);
            bool pdf = r.Kennung == "HKEKP";
            r.Antworten.Add(new DrateNia.clsSegment { Kennung = pdf ? "HIEKP" : "HIEKA" }.Set("Format", "", pdf ? "3" : "1").Set("Zeitraum", "Von", a.ToString("yyyyMMdd"))
                .Set("Zeitraum", "Bis", bis.ToString("yyyyMMdd")).Set("Kontoauszug", "", pdf ? AuszugPdf(konto, a, bis) : MT940(konto, a, bis, false)).Set("Jahr", "", a.Year.ToString())
                .Set("Kontoauszugsnummer", "", a.Month.ToString()).Set("Erstellungsdatum", "", bis.AddDays(1).ToString("yyyyMMdd")));
            if (a > abgeholt) konto.SetAttributeValue("AuszugAbgeholt", a.ToString("yyyyMMdd"));
            return HbStatus.HbSuccess;
        }

        /// <summary>Books onto the account and, when the other account (IBAN or number) is one of this bank's, the counter-booking
        /// there, in the name given (else the account holder's).</summary>
        internal void Buche(XElement konto, XElement buchung, string name = null)
        {
            konto.Add(buchung);
            string gegen = (string)buchung.Attribute("IBAN");
            var ziel = Root.Elements("Konto").FirstOrDefault(k => gegen != "" && ((string)k.Attribute("IBAN") == gegen || (string)k.Attribute("Nummer") == gegen));
            if (ziel != null)
                ziel.Add(new XElement(buchung.Name, buchung.Attribute("Datum"), new XAttribute("Betrag", (-BBetrag(buchung)).ToString("0.00", Inv)),
                    new XAttribute("Name", name ?? (string)konto.Attribute("Inhaber") ?? ""), new XAttribute("IBAN", (string)konto.Attribute("IBAN") ?? ""), new XAttribute("BIC", BIC), buchung.Attribute("VWZ")));
        }

        /// <summary>MT940 (booked) or MT942 (pending) statement of the account's bookings from von to bis.</summary>
        internal string MT940(XElement konto, DateTime von, DateTime bis, bool vorgemerkt)
        {
            var liste = Buchungen(konto, von, bis);
            if (liste.Count == 0) return "";
            string w = Waehrung(konto);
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
                string[] c = Code(b);
                sb.Append(":61:" + dt.ToString("yyMMdd") + dt.ToString("MMdd") + (bt < 0 ? "D" : "C") + Fmt(bt) + c[0] + "NONREF\r\n");
                sb.Append(":86:" + c[1] + "?00" + c[2]);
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

        /// <summary>A booking's key, GV code and text: a direct debit (Art="Lastschrift") as a SEPA direct debit (105), other debits as
        /// transfers (116), credits 166.</summary>
        static string[] Code(XElement b) => A(b, "Art") == "Lastschrift" ? new[] { "NDDT", "105", "SEPA-BASISLASTSCHRIFT" }
            : BBetrag(b) < 0 ? new[] { "NTRF", "116", "SEPA-UEBERWEISUNG" } : new[] { "NTRF", "166", "SEPA-GUTSCHRIFT" };

        /// <summary>The business transactions of the account (its UPD): a depot account (Art="Depot") the securities ones, the others the rest.</summary>
        internal static string GVsVon(XElement konto) => string.Join(";", GVs.Split(';').Where(g => DepotGVs.Contains(g) == (A(konto, "Art") == "Depot")));

        /// <summary>The bank's order identification: every order carried out that needs a TAN gets one, unless it names one already
        /// (a held order changed or deleted, a payment file); the engine hands it to the program with the order's data.</summary>
        internal static void AuftragsId(DrateNia.clsRequestDaten r)
        {
            if (r.Status == HbStatus.HbSuccess && MitTan.Contains(r.Kennung) && r.Daten.AuftragsId == "") r.Daten.AuftragsId = NeueID();
        }

        /// <summary>camt.052 report (booked with opening and closing balance, or pending: Sts PDNG) of the account's bookings from von to
        /// bis, in the form 037 MibelixCAMT reads: one Ntry a booking, the other party under RltdPties/RltdAgts, the purpose in Ustrd.</summary>
        internal string Camt052(XElement konto, DateTime von, DateTime bis, bool vorgemerkt)
        {
            var liste = Buchungen(konto, von, bis);
            if (liste.Count == 0) return "";
            XNamespace ns = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.02";
            string w = Waehrung(konto);
            XElement E(string name, params object[] inhalt) => new XElement(ns + name, inhalt);
            XElement[] Amt(decimal b) => new[] { E("Amt", new XAttribute("Ccy", w), Math.Abs(b).ToString("0.00", Inv)), E("CdtDbtInd", b < 0 ? "DBIT" : "CRDT") };
            XElement Bal(string cd, decimal b, DateTime dt) => E("Bal", E("Tp", E("CdOrPrtry", E("Cd", cd))), Amt(b), E("Dt", E("Dt", dt.ToString("yyyy-MM-dd"))));
            var rpt = E("Rpt", E("Id", NeueID()), E("CreDtTm", DateTime.Now.ToString("s")),
                E("Acct", E("Id", E("IBAN", A(konto, "IBAN"))), E("Ccy", w), E("Svcr", E("FinInstnId", E("BIC", BIC)))));
            decimal anfang = SaldoBis(konto, von.AddDays(-1));
            if (!vorgemerkt) rpt.Add(Bal("PRCD", anfang, von.AddDays(-1)), Bal("CLBD", anfang + liste.Sum(BBetrag), bis));
            foreach (var b in liste)
            {
                decimal bt = BBetrag(b);
                string p = bt < 0 ? "Cdtr" : "Dbtr";
                string[] c = Code(b);
                rpt.Add(E("Ntry", Amt(bt), E("Sts", vorgemerkt ? "PDNG" : "BOOK"), E("BookgDt", E("Dt", BDatum(b).ToString("yyyy-MM-dd"))),
                    E("ValDt", E("Dt", BDatum(b).ToString("yyyy-MM-dd"))), E("BkTxCd", E("Prtry", E("Cd", c[0] + "+" + c[1]), E("Issr", "ZKA"))),
                    E("NtryDtls", E("TxDtls", E("RltdPties", E(p, E("Nm", A(b, "Name"))), E(p + "Acct", E("Id", E("IBAN", A(b, "IBAN"))))),
                        E("RltdAgts", E(p + "Agt", E("FinInstnId", E("BIC", A(b, "BIC"))))), E("RmtInf", E("Ustrd", A(b, "VWZ"))))),
                    E("AddtlNtryInf", c[2])));
            }
            return E("Document", E("BkToCstmrAcctRpt", E("GrpHdr", E("MsgId", NeueID()), E("CreDtTm", DateTime.Now.ToString("s"))), rpt)).ToString();
        }

        /// <summary>The statement from von to bis as the plainest PDF of its lines (account, balances, one line a booking), in Base64.</summary>
        string AuszugPdf(XElement konto, DateTime von, DateTime bis)
        {
            string w = Waehrung(konto);
            string Saldo(decimal s) => (s < 0 ? "-" : "") + Fmt(s) + " " + w;
            var z = new List<string> { Name + " - Kontoauszug " + von.Month + "/" + von.Year, "Konto " + A(konto, "Nummer") + "  IBAN " + A(konto, "IBAN") + "  " + A(konto, "Inhaber"),
                "Zeitraum " + von.ToString("dd.MM.yyyy") + " - " + bis.ToString("dd.MM.yyyy"), "", "Alter Saldo " + Saldo(SaldoBis(konto, von.AddDays(-1))), "" };
            z.AddRange(Buchungen(konto, von, bis).Select(b => BDatum(b).ToString("dd.MM.yyyy") + " " + ((BBetrag(b) < 0 ? "-" : "+") + Fmt(BBetrag(b))).PadLeft(12) + "  " + A(b, "Name") + "  " + A(b, "VWZ")));
            z.AddRange(new[] { "", "Neuer Saldo " + Saldo(SaldoBis(konto, bis)) });
            return Convert.ToBase64String(Pdf(z));
        }

        /// <summary>A PDF 1.4 file of the text lines: Courier 10 pt, 60 lines a page, Latin-1 text (WinAnsiEncoding).</summary>
        static byte[] Pdf(List<string> zeilen)
        {
            var obj = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "", "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>" };
            var seiten = new List<string>();
            for (int i = 0; i < zeilen.Count; i += 60)
            {
                string inhalt = "BT /F1 10 Tf 12 TL 40 812 Td" + string.Concat(zeilen.Skip(i).Take(60).Select(t => " (" + t.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '")) + " ET";
                obj.Add("<< /Length " + inhalt.Length + " >>\nstream\n" + inhalt + "\nendstream");
                obj.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + obj.Count + " 0 R >>");
                seiten.Add(obj.Count + " 0 R");
            }
            obj[1] = "<< /Type /Pages /Kids [" + string.Join(" ", seiten) + "] /Count " + seiten.Count + " >>";
            var sb = new StringBuilder("%PDF-1.4\n");
            var xref = new StringBuilder("xref\n0 " + (obj.Count + 1) + "\n0000000000 65535 f \n");
            for (int i = 0; i < obj.Count; i++)
            {
                xref.Append(sb.Length.ToString("0000000000") + " 00000 n \n");
                sb.Append(i + 1 + " 0 obj\n" + obj[i] + "\nendobj\n");
            }
            int start = sb.Length;
            sb.Append(xref).Append("trailer\n<< /Size " + (obj.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + start + "\n%%EOF\n");
            return Encoding.GetEncoding(28591).GetBytes(sb.ToString());
        }

        /// <summary>HKKDM: a message to the bank (subject in Name, text in Vwz) is kept with the account (Nachricht) after the TAN.</summary>
        HbStatus Nachricht(MibelixHbci hb, DrateNia.clsRequestDaten r, XElement konto, out string code, out string text)
        {
            if (!TanRichtig(hb, r, 0, A(konto, "Nummer"), out code, out text)) return HbStatus.HbError;
            konto.Add(new XElement("Nachricht", new XAttribute("Datum", DateTime.Now.ToString("yyyyMMddHHmmss")), new XAttribute("Betreff", r.Daten.Name[1]), new XAttribute("Text", r.Daten.Vwz[1])));
            return HbStatus.HbSuccess;
        }

        /// <summary>HKPPD: a prepaid top-up of the mobile number (GegenKonto.Nummer) at the provider (GegenKonto.BLZ, its number), booked
        /// today within the balance and credit line after the TAN.</summary>
        HbStatus Prepaid(MibelixHbci hb, DrateNia.clsRequestDaten r, XElement konto, out string code, out string text)
        {
            decimal betrag = Betrag(r.Daten.Betrag.Wert);
            string nr = r.Daten.GegenKonto.Nummer;
            code = "9050"; text = "Betrag oder Rufnummer fehlt";
            if (betrag <= 0 || nr == "") return HbStatus.HbError;
            if (betrag > Verfuegbar(konto)) { code = "9340"; text = "Kontodeckung nicht ausreichend"; return HbStatus.HbError; }
            if (!TanRichtig(hb, r, betrag, nr, out code, out text)) return HbStatus.HbError;
            Buche(konto, Buchung(DateTime.Today, -betrag, "Prepaid-Aufladung Anbieter " + r.Daten.GegenKonto.BLZ, "", "", "Aufladung Rufnummer " + nr));
            return HbStatus.HbSuccess;
        }

        /// <summary>Securities information from the bank's list (Wertpapier), with the elements 027 clsResult reads: HKWPK the price of the
        /// one with the WKN/ISIN asked for (all without one), HKWSD its master data, HKWPR those whose name holds the text.</summary>
        HbStatus Wertpapierinfo(DrateNia.clsRequestDaten r, out string code, out string text)
        {
            string such = r.Daten2.TryGetValue("WP", out var s) ? s.Trim() : "";
            var liste = Root.Elements("Wertpapier").Where(w => r.Kennung == "HKWPR" ? A(w, "Name").IndexOf(such, StringComparison.OrdinalIgnoreCase) >= 0
                : such == "" || A(w, "ISIN") == such || A(w, "WKN") == such).ToList();
            foreach (var w in liste)
                r.Antworten.Add(new DrateNia.clsSegment { Kennung = "HI" + r.Kennung.Substring(2) }.Set("WPBezeichnung", "", A(w, "Name")).Set("WPReferenz", "", A(w, "ISIN"))
                    .Set("Boersenplatz", "", A(w, "Boerse")).Set("Letzterkurs", "Kurs", Fmt(Betrag(A(w, "Kurs")))).Set("Letzterkurs", "Waehrung", A(w, "Waehrung"))
                    .Set("WPArttext", "", A(w, "Art")).Set("Weitereinfo", "", "WKN " + A(w, "WKN") + ", ISIN " + A(w, "ISIN") + ", " + A(w, "Waehrung") + ", " + A(w, "Boerse")));
            code = liste.Count == 0 ? "3010" : "0020"; text = liste.Count == 0 ? "Kein Wertpapier gefunden" : "Auftrag ausgeführt";
            return liste.Count == 0 ? HbStatus.HbWarning : HbStatus.HbSuccess;
        }
    }
}
