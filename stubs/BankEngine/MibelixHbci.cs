// Stand-in for the banking engine EvviDex.MibelixHbci (a COM component that is not in the repo) together
// with the bank it talks to. Only the members the send path (027) and the setup wizard (009) call are here.
// The bank is a small one of its own, kept in an XML file (see Bank.xml beside this file): users with PIN and
// TAN secret, accounts with opening balance and bookings, standing orders, payment files and depots. Fetches
// (balances, transactions, monthly statements, standing orders, payment files, depot holdings) are answered from what
// the file holds (MT940 for the project's parser 037, depot holdings as 037 MibelixDepot); orders are booked into the
// file, so a later fetch shows them. Which file: the bank access's Kommunikationsadresse (BankDaten) when it names an
// existing file, else BankEngine/Bank.xml next to the library.
// PIN: asked through the program's callback (Art 40) when the bank access holds none; checked against the file, with the
// chip-card medium on the card in the reader (stubs/CardReader), which must hold a record of the user and bank code.
// TAN: through the callback of the user's TAN method (920 two-step: Art 5 with a start code in the text; 921 chipTAN
// optical: Art 10 with an HHD 1.3 challenge; 922 chipTAN USB: Art 15 with the same challenge). The start code =
// (amount in cent * 7 + the last six digits of the other account) mod 1000000; the right TAN = (start code + the
// user's TanGeheimnis) mod 1000000, six digits. A wrong TAN refuses the order (code 9941) and nothing is booked.
// A chip-card access is asked no TAN: the card signs its orders once its PIN is verified.
// Business transactions the stand-in bank does not offer are refused like a bank does (code 9010).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace EvviDex
{
    public class MibelixHbci
    {
        public event __MibelixHbci_CallbackEventHandler Callback;
        public HbUser User = new HbUser();
        public HbFehler Fehler = new HbFehler();
        public HbParameter Parameter = new HbParameter();
        public HbSaldo Saldo;
        public HbUmsatz Umsatz;
        public HbAuftrag Auftrag;
        public HbDepot Depot;
        public HbBestand Bestand;
        public HbZahlVerkehr ZahlVerkehr;
        public HbAuszug Auszug;
        public HbCard Card;
        public MibelixHbParse Parser = new MibelixHbParse();
        public List<string> Meldungen = new List<string>();
        public HbRequests Request;
        internal readonly List<DrateNia.clsRequestDaten> Reqs = new List<DrateNia.clsRequestDaten>();
        internal Bank.StandInBank Bank;
        int sendNr;
        readonly StringBuilder log = new StringBuilder();

        public MibelixHbci()
        {
            Saldo = new HbSaldo(this); Umsatz = new HbUmsatz(this); Auftrag = new HbAuftrag(this);
            Depot = new HbDepot(this); Bestand = new HbBestand(this); ZahlVerkehr = new HbZahlVerkehr(this);
            Auszug = new HbAuszug(this); Request = new HbRequests(this);
            Card = new HbCard(this);
        }

        internal void Cb(int art, ref int iVal, ref string text)
        {
            if (art == 2 || art == 3 || art == 4 || art == 1) log.AppendLine(text);
            Callback?.Invoke(ref art, ref iVal, ref text);
        }
        internal void Cb(int art, string text) { int i = 0; Cb(art, ref i, ref text); }
        internal void Progress(int p) { string t = ""; Cb(2, ref p, ref t); }

        internal int AddRequest(int id, string kennung, RenneDor.clsAuftragsDaten daten, eAuftragTyp typ = eAuftragTyp.aufTrans)
        {
            var r = new DrateNia.clsRequestDaten { RequestId = id, Kennung = kennung, Daten = daten ?? new RenneDor.clsAuftragsDaten(), Auftrag = typ };
            r.Daten.Kennung = kennung;
            Reqs.Add(r);
            return Reqs.Count;
        }

        internal int Refuse(int code, string text) { Fehler.Set(code, text); return 0; }

        /// <summary>Opens the dialog: finds the bank and checks the user, asking for the PIN when none is held.</summary>
        public bool Init(bool bSend = true)
        {
            Fehler.Set(0, "");
            Bank = global::EvviDex.Bank.StandInBank.Open(User.IPAddress);
            if (Bank == null) { Fehler.Set(900, "Keine Verbindung zum Bankrechner " + User.IPAddress); return false; }
            if (Bank.BLZ != User.BLZOnline) { Fehler.Set(9210, "Bankleitzahl " + User.BLZOnline + " unbekannt"); return false; }
            Progress(10);
            // the bank sends its parameters with the dialog start; they are kept in <BLZ>_<version>.bpd
            if (User.PathAppData != "" && Directory.Exists(User.PathAppData))
                File.WriteAllText(Path.Combine(User.PathAppData, Bank.BLZ + "_" + User.HbciVersion + ".bpd"), Bank.BPD(User.HbciVersion), Encoding.GetEncoding(28591));
            if (!bSend) return true;
            return CheckUser();
        }

        bool CheckUser()
        {
            var u = Bank.FindUser(User.Benutzer);
            if (u == null) { Fehler.Set(9931, "Benutzerkennung unbekannt"); return false; }
            if (string.IsNullOrEmpty(User.PIN))
            {
                int ok = 0; string pin = "";
                Cb(40, ref ok, ref pin);
                if (ok != 1) { Fehler.Set(9800, "Dialog abgebrochen"); return false; }
                User.PIN = pin;
            }
            // the chip card (DDV) holds the PIN: it is verified on the card, not at the bank
            if (User.Medium == HbMedium.HB_CHIP ? !Card.Anmelden(User.PIN) : User.PIN != (string)u.Attribute("PIN"))
            { User.PIN = ""; if (Fehler.Code == 0) Fehler.Set(9931, "PIN ungültig"); return false; }
            if (string.IsNullOrEmpty(User.KundenId)) User.KundenId = (string)u.Attribute("KundenID") ?? User.Benutzer;
            Parameter.Load(this, u);
            return true;
        }

        public int RequestCount() => Reqs.Count;
        public int RequestSendNr() => sendNr;
        public int AutoAufträge() => Reqs.Count(r => r.RequestId < 0 && r.RequestId != -99);
        public bool ResultRequestID(int ReqNr) => ReqNr >= 1 && ReqNr <= Reqs.Count && Reqs[ReqNr - 1].Status != HbStatus.HbUnsend;
        public void CancelSend() { Fehler.Set(9800, "Dialog abgebrochen"); }
        public string GetLog() => log.ToString();

        /// <summary>Sends all requests in one dialog; each is answered or refused by the bank.</summary>
        public bool Send()
        {
            Fehler.Set(0, "");
            if (Bank == null && !Init(true)) return false;
            bool allOk = true;
            for (sendNr = 1; sendNr <= Reqs.Count; sendNr++)
            {
                var r = Reqs[sendNr - 1];
                Cb(4, HbciText(r.Kennung));
                string code, text;
                r.Status = Bank.Execute(this, r, out code, out text);
                global::EvviDex.Bank.StandInBank.AuftragsId(r);
                r.Rueckmeldung = code + " " + text;
                log.AppendLine(r.Kennung + ": " + r.Rueckmeldung);
                if (r.Status == HbStatus.HbError) { allOk = false; Fehler.Set(int.Parse(code), text); }
                Progress(10 + 90 * sendNr / Reqs.Count);
            }
            sendNr = Reqs.Count;
            Bank.Save();
            return allOk;
        }

        static string HbciText(string k) => "Auftrag " + k + " senden";

        /// <summary>Synchronisation (new customer system ID) or, with Modus -10, the lock of the user's access.</summary>
        public bool Sync(int Modus)
        {
            if (!Init(true)) return false;
            var u = Bank.FindUser(User.Benutzer);
            if (Modus == -10) { u.SetAttributeValue("Gesperrt", "1"); Bank.Save(); return true; }
            u.SetAttributeValue("SystemID", Guid.NewGuid().ToString("N").Substring(0, 20));
            Bank.Save();
            return true;
        }

        /// <summary>Administrative dialogs: parameters (BPD/UPD), sync, TAN media, PIN change; others are not offered.</summary>
        public bool SendAdmin(HbSendeModus Modus, ref RenneDor.clsAuftragsDaten Daten, bool bAlways = false) => SendAdmin(Modus, Daten, bAlways);
        public bool SendAdmin(HbSendeModus Modus, RenneDor.clsAuftragsDaten Daten, bool bAlways)
        {
            switch (Modus)
            {
                case HbSendeModus.HbSMParam:
                    if (!Init(true)) return false;
                    Parameter.UPDChanged = Parameter.BPDChanged = true;
                    return true;
                case HbSendeModus.HbSMSync:
                    return Sync(0);
                case HbSendeModus.HbSMAnonym:   // anonymous dialog: the bank sends only its parameters
                    return Init(false);
                case HbSendeModus.HbSMTAB:
                    if (!Init(true)) return false;
                    int n = AddRequest(0, "HKTAB", Daten, eAuftragTyp.aufAdmin);
                    Reqs[n - 1].Status = HbStatus.HbSuccess;
                    Reqs[n - 1].Antworten.Add(new DrateNia.clsSegment { Kennung = "HITAB" }
                        .Set("TANMediumListe", "TANMediumKlasse:1", "G").Set("TANMediumListe", "Status:1", "1")
                        .Set("TANMediumListe", "Kartennummer:1", User.Benutzer).Set("TANMediumListe", "TANMediumBez:1", "Stand-in TAN-Generator"));
                    return true;
                case HbSendeModus.HbSMChangePIN:
                    if (!Init(true)) return false;
                    int ok = 0; string neu = "";
                    Cb(40, ref ok, ref neu);
                    if (ok != 1 || neu == "") return Refuse(9800, "PIN-Änderung abgebrochen") > 0;
                    Bank.FindUser(User.Benutzer).SetAttributeValue("PIN", neu);
                    Bank.Save(); User.PIN = neu;
                    return true;
                default:
                    return Refuse(9010, "Geschäftsvorfall " + Modus + " wird von der Bank nicht angeboten") > 0;
            }
        }

        public bool Profilwechsel(int NeuesProfil, int Flags, ref string Result) { Result = ""; return Refuse(9010, "Profilwechsel wird von der Bank nicht angeboten") > 0; }
        public bool PrintIniBrief(bool bShow) => Refuse(9010, "Ini-Brief gibt es nur bei Schlüsseldateien") > 0;
        public bool GetKey(bool bNeu, bool bSig, ref string KeyNr, ref string KeyVer, ref string KeyVerBez, ref string Hash) => Refuse(9010, "Keine Bankschlüssel beim PIN/TAN-Verfahren") > 0;
        public mibelixDiskFormat DiskFormat(ref string Datei) => mibelixDiskFormat.HbDFormatUnknown;
        public bool ConvertDisk(ref string FileNameOld, ref string FileNameNeu) => Refuse(9010, "Schlüsseldateien werden nicht unterstützt") > 0;
    }

    public class HbUser
    {
        public string BLZOnline = "", BankName = "", Konten = "", PIN = "", LogFileName = "", Benutzer = "", KundenId = "",
            IPAddress = "", DiskFileName = "", PathAppData = "", TANVerfahren = "", TANVerfErlaubt = "", TANMediumBez = "", BPD = "";
        public int Port, HbciVersion, BPDVersion, UPDVersion, Flags, KeyLen, TANProzess = 2;
        public HbMedium Medium;
        public HbSecModus SecModus;
        public bool LetPin, XActive, XDoRememberPIN;
        public void SetDaten() { }
    }

    public class HbFehler
    {
        public int Code;
        public string Text = "";
        internal void Set(int code, string text) { Code = code; Text = code == 0 ? "" : code + ": " + text; }
        public void Show(string Titel = "")
        {
            if (Code != 0) System.Windows.Forms.MessageBox.Show(Text, Titel == "" ? "HBCI" : Titel);
        }
    }

    public class EinKonto
    {
        public string Nummer = "", BLZ = "", Währung = "EUR", UnterKonto = "", IBAN = "", BIC = "", Name1 = "", Name2 = "",
            KundenId = "", GVs = "", Produktbezeichnung = "";
        public int KontoID;
    }

    public class HbKontoListe
    {
        internal List<EinKonto> Items = new List<EinKonto>();
        public int Count => Items.Count;
        public EinKonto this[int i] => Items[i - 1];
    }

    public class HbParameter
    {
        public bool UPDChanged, BPDChanged, NurErlaubteGVs;
        public HbKontoListe Konto = new HbKontoListe();
        DrateNia.clsBPD bpd = new DrateNia.clsBPD("");
        public DrateNia.clsBPD BPD() => bpd;

        internal void Load(MibelixHbci hb, XElement user)
        {
            Konto.Items.Clear();
            foreach (var k in hb.Bank.KontenVon(hb.User.Benutzer))
                Konto.Items.Add(new EinKonto
                {
                    Nummer = (string)k.Attribute("Nummer"), BLZ = hb.Bank.BLZ, Währung = (string)k.Attribute("Waehrung") ?? "EUR",
                    IBAN = (string)k.Attribute("IBAN") ?? "", BIC = hb.Bank.BIC, Name1 = (string)k.Attribute("Inhaber") ?? "",
                    KundenId = hb.User.KundenId, GVs = Bank.StandInBank.GVsVon(k), Produktbezeichnung = (string)k.Attribute("Name") ?? ""
                });
            NurErlaubteGVs = true;      // the UPD list each account's transactions; those not listed are barred
            bpd = new DrateNia.clsBPD(hb.Bank.Name);
            if (hb.User.BPDVersion != hb.Bank.BPDVersion) { BPDChanged = true; hb.User.BPDVersion = hb.Bank.BPDVersion; }
            if (hb.User.UPDVersion != hb.Bank.UPDVersion) { UPDChanged = true; hb.User.UPDVersion = hb.Bank.UPDVersion; }
            if (hb.User.TANVerfahren == "") hb.User.TANVerfahren = "920";
            hb.User.TANVerfErlaubt = string.Join(":", Bank.StandInBank.TanVerfahren.Select(v => v.Verfahren));
        }
    }

    /// <summary>Base of the order-type groups: each SetX registers one request.</summary>
    public class HbTeil
    {
        internal readonly MibelixHbci Hb;
        internal HbTeil(MibelixHbci hb) { Hb = hb; }
        internal int Abfrage(int id, string kennung, string konto, string blz, string iban, string von = "", string bis = "")
        {
            var d = new RenneDor.clsAuftragsDaten();
            d.Konto.Nummer = konto ?? ""; d.Konto.BLZ = blz ?? ""; d.Konto.IBAN = iban ?? "";
            d.ErstmalsAusf = von ?? ""; d.LetztmalsAusf = bis ?? "";
            return Hb.AddRequest(id, kennung, d);
        }
        internal int NichtAngeboten(string kennung) => Hb.Refuse(9010, "Geschäftsvorfall " + kennung + " wird von der Bank nicht angeboten");
        /// <summary>Loads the answer entries of type T of request ReqNr into liste; true when the bank carried it out.</summary>
        internal bool Ergebnis<T>(int ReqNr, List<T> liste)
        {
            liste.Clear();
            if (ReqNr < 1 || ReqNr > Hb.Reqs.Count) return false;
            liste.AddRange(Hb.Reqs[ReqNr - 1].Liste.OfType<T>());
            return Hb.Reqs[ReqNr - 1].Status == HbStatus.HbSuccess || Hb.Reqs[ReqNr - 1].Status == HbStatus.HbWarning;
        }
    }

    public class HbSaldo : HbTeil
    {
        internal HbSaldo(MibelixHbci hb) : base(hb) { }
        public int SetItSEPA(int ID, string KontoNr, string BLZ, string Währung, string IBAN, string BIC, string UKonto)
            => Abfrage(ID, "HKSAL", KontoNr, BLZ, IBAN);
        public int SetKKS(int ID, string KontoNr, string BLZ, string UKonto, string KartenNr, string KartenUKonto) => NichtAngeboten("DKKKS");
    }

    public class HbUmsatz : HbTeil
    {
        internal HbUmsatz(MibelixHbci hb) : base(hb) { }
        string buffer = "";
        internal List<RenneDor.clsUmsatzDaten> Liste = new List<RenneDor.clsUmsatzDaten>();
        public int SetItSEPA(int ID, string KontoNr, string BLZ, string Währung, string IBAN, string BIC, string UKonto, bool bCamt, string DatumVon, string DatumBis)
            => Abfrage(ID, bCamt ? "HKCAZ" : "HKKAZ", KontoNr, BLZ, IBAN, DatumVon, DatumBis);
        public int SetIt(int ID, string KontoNr, string BLZ, string Währung, string UKonto, bool bAlle, string DatumVon, string DatumBis)
            => Abfrage(ID, "HKKAZ", KontoNr, BLZ, "", DatumVon, DatumBis);
        public int SetKKU(int ID, string KontoNr, string BLZ, string UKonto, string KartenNr, string KartenUKonto, string DatumVon, string DatumBis) => NichtAngeboten("DKKKU");
        public int SetBUM(int ID, string KontoNr, int Typ, string DatumVon, string DatumBis) => NichtAngeboten("DKBUM");
        public string MT940() => buffer;
        public int Count => Liste.Count;
        public RenneDor.clsUmsatzDaten this[int i] => i >= 1 && i <= Liste.Count ? Liste[i - 1] : null;
        public bool Result(int ReqNr) => Lade(ReqNr, "MT940");
        public bool Result942(int ReqNr) => Lade(ReqNr, "MT942");
        public bool ResultCamt(int ReqNr, bool bGebucht) => Lade(ReqNr, bGebucht ? "CAMT" : "CAMTV");
        public bool ResultKKU(int ReqNr) => Lade(ReqNr, "");
        public bool ResultBUM(int ReqNr) => Lade(ReqNr, "");
        bool Lade(int ReqNr, string art)
        {
            buffer = ""; Liste.Clear();
            if (ReqNr < 1 || ReqNr > Hb.Reqs.Count) return false;
            var r = Hb.Reqs[ReqNr - 1];
            if (art != "" && r.Daten2.TryGetValue(art, out var s)) buffer = s;
            Liste.AddRange(r.Umsaetze);
            return r.Status == HbStatus.HbSuccess || r.Status == HbStatus.HbWarning;
        }
    }

    public class HbAuftrag : HbTeil
    {
        internal HbAuftrag(MibelixHbci hb) : base(hb) { Sammel = new Sammel(hb); }
        public RenneDor.clsAuftragsDaten Daten = new RenneDor.clsAuftragsDaten();
        public Sammel Sammel;
        /// <summary>Registers the order in Daten under the given ID and starts a fresh buffer.</summary>
        public int SetIt(int ID, string Kennung)
        {
            if (!Bank.StandInBank.Bietet(Kennung)) return NichtAngeboten(Kennung);
            int n = Hb.AddRequest(ID, Kennung, Daten);
            Daten = new RenneDor.clsAuftragsDaten();
            return n;
        }
    }

    public class Sammel : HbTeil
    {
        internal Sammel(MibelixHbci hb) : base(hb) { }
        public RenneDor.clsAuftragsDaten Auftrag = new RenneDor.clsAuftragsDaten();
        internal List<RenneDor.clsAuftragsDaten> Posten = new List<RenneDor.clsAuftragsDaten>();
        public int Count => Posten.Count;
        public void Clear() { Posten.Clear(); Auftrag = new RenneDor.clsAuftragsDaten(); }
        /// <summary>Takes over the item the program filled into Hb.Auftrag.Daten (payee, amount, purpose, mandate).</summary>
        public void Add(ref string Kennung)
        {
            var d = Hb.Auftrag.Daten;
            var p = new RenneDor.clsAuftragsDaten { Kennung = Kennung, MandatsRef = d.MandatsRef, EndToEndId = d.EndToEndId };
            p.GegenKonto.Nummer = d.GegenKonto.Nummer; p.GegenKonto.BLZ = d.GegenKonto.BLZ; p.GegenKonto.IBAN = d.GegenKonto.IBAN; p.GegenKonto.BIC = d.GegenKonto.BIC;
            p.Betrag.Wert = d.Betrag.Wert; p.Betrag.Währung = d.Betrag.Währung;
            p.GegenName[1] = d.GegenName.GetAll(); p.Vwz[1] = d.Vwz.GetAll();
            Posten.Add(p);
        }
        /// <summary>Registers the batch: the header in Auftrag (account, sum, date) with its items; starts fresh buffers.</summary>
        public int SetIt(int ID, ref string Kennung)
        {
            if (!Bank.StandInBank.Bietet(Kennung)) return NichtAngeboten(Kennung);
            int n = Hb.AddRequest(ID, Kennung, Auftrag);
            Hb.Reqs[n - 1].Liste.AddRange(Posten);
            Clear();
            Hb.Auftrag.Daten = new RenneDor.clsAuftragsDaten();
            return n;
        }
        public int SendDirekt(int ID, ref string Kennung, ref string PainDescriptor, ref string Xml) => NichtAngeboten(Kennung);
    }

    public class HbDepot : HbTeil
    {
        internal HbDepot(MibelixHbci hb) : base(hb) { }
        public RenneDor.clsAuftragsDaten Daten = new RenneDor.clsAuftragsDaten();
        public string AuftragsID = "", Ordernummer = "";
        public int Status, Count;
        public int SetWPD(int ID, string KontoNr, string BLZ, string UKonto) => Abfrage(ID, "HKWPD", KontoNr, BLZ, "");
        /// <summary>A securities order (MT502) for the depot account in Daten; GegenKonto is the settlement account.</summary>
        public int SetWPO(int ID, string MT502) => Auftrag(ID, "HKWPO", "MT502", MT502);
        /// <summary>Prices of the security with the WKN or ISIN (all without one), its master data (SetWSD; Art 1 ISIN, 2 WKN), the securities
        /// whose name holds the text (SetWPR).</summary>
        public int SetWPK(int ID, string WKN) => Auftrag(ID, "HKWPK", "WP", WKN);
        public int SetWPR(int ID, string SuchText) => Auftrag(ID, "HKWPR", "WP", SuchText);
        public int SetWPS(int ID) => NichtAngeboten("HKWPS");
        public int SetWSD(int ID, int Art, string WKN) => Auftrag(ID, "HKWSD", "WP", WKN);
        int Auftrag(int ID, string kennung, string feld, string wert)
        {
            int n = Hb.AddRequest(ID, kennung, Daten);
            Hb.Reqs[n - 1].Daten2[feld] = wert ?? "";
            Daten = new RenneDor.clsAuftragsDaten();
            return n;
        }
        public int SetOAN(int ID) => NichtAngeboten("HKOAN");
        public int SetWSO(int ID) => NichtAngeboten("HKWSO");
        /// <summary>The holdings of the answer go to Parser.Depot (037 MibelixDepot), their number to Count.</summary>
        public bool ResultWPD(int ReqNr)
        {
            var l = new List<Mibelix.Banco.Parser.MibelixDepot>();
            bool ok = Ergebnis(ReqNr, l);
            Hb.Parser.Depot.Depot = l.FirstOrDefault() ?? new Mibelix.Banco.Parser.MibelixDepot();
            Count = Hb.Parser.Depot.Depot.Count;
            return ok;
        }
        /// <summary>The bank's order identification and number of an order carried out; Status 6 = executed.</summary>
        public bool ResultWPO(int ReqNr)
        {
            bool ok = Ergebnis(ReqNr, new List<object>());
            if (ok) { AuftragsID = Hb.Reqs[ReqNr - 1].Daten.AuftragsId; Ordernummer = Hb.Reqs[ReqNr - 1].Daten.RefNr; Status = 6; }
            return ok;
        }
    }

    public class HbBestand : HbTeil
    {
        internal HbBestand(MibelixHbci hb) : base(hb) { }
        internal List<RenneDor.clsAuftragsDaten> Liste = new List<RenneDor.clsAuftragsDaten>();
        public int Count => Liste.Count;
        public RenneDor.clsAuftragsDaten this[int i] => Liste[i - 1];
        /// <summary>Standing orders (HKCDB), held scheduled orders (HKCSB, HKDBS) and batches (HKCMB, HKBMB, HKDMB); Konto is "number:BLZ" or empty.</summary>
        public int SetGVSEPABestand(string Kennung, int ID, bool bAlle, string IBAN, string BIC, string Konto) =>
            Bank.StandInBank.Bietet(Kennung) ? Abfrage(ID, Kennung, (Konto ?? "").Split(':')[0], "", IBAN) : NichtAngeboten(Kennung);
        public int SetGVSammelBestand(int ID, bool bTerminiert, string KontoNr, string BLZ, string UKonto) => NichtAngeboten(bTerminiert ? "HKSLB" : "HKTSB");
        public bool ResultSEPABestand(int ReqNr) => Ergebnis(ReqNr, Liste);
        public bool ResultSammelBestand(int ReqNr) => Ergebnis(ReqNr, Liste);
    }

    public class clsZVDaten
    {
        public string AuftragsID = "", AusfDatum = "", AusfDatumNeu = "", DateiID = "", Einreichername = "", ErstellDatum = "", Hashwert = "", ZusatzInfo = "";
        public int AnzahlSaetze, DateiFormat;
        public RenneDor.clsKonto Konto = new RenneDor.clsKonto();
        public bool Gutschrift;
        public RenneDor.clsBetrag Betragssumme = new RenneDor.clsBetrag();
    }

    public class HbZahlVerkehr : HbTeil
    {
        internal HbZahlVerkehr(MibelixHbci hb) : base(hb) { }
        public clsZVDaten Datei = new clsZVDaten();
        readonly List<clsZVDaten> liste = new List<clsZVDaten>();
        public int Count => liste.Count;
        public clsZVDaten this[int i] => liste[i - 1];
        public int GetBestand(int ID, string KontoNr, string BLZ, ref string UKonto, string IBAN, string BIC) => Abfrage(ID, "HKBAZ", KontoNr, BLZ, IBAN);
        public int Freigabe(int ID) => DateiAuftrag(ID, "HKZDF");
        public int Loeschen(int ID) => DateiAuftrag(ID, "HKZDL");
        public bool ResultBestand(int ReqNr) => Ergebnis(ReqNr, liste);
        /// <summary>Release or deletion of the payment file in Datei (its account, order ID, sum and new execution date).</summary>
        int DateiAuftrag(int ID, string kennung)
        {
            var d = new RenneDor.clsAuftragsDaten { Konto = Datei.Konto, Betrag = Datei.Betragssumme, AuftragsId = Datei.AuftragsID, AusfDatum = Datei.AusfDatumNeu };
            Datei = new clsZVDaten();
            return Hb.AddRequest(ID, kennung, d);
        }
    }

    public class HbAuszug : HbTeil
    {
        internal HbAuszug(MibelixHbci hb) : base(hb) { }
        public RenneDor.clsKonto Konto = new RenneDor.clsKonto();
        public int SetKAU(int ID) => Abfrage(ID, "HKKAU", Konto.Nummer, Konto.BLZ, Konto.IBAN);
        /// <summary>The statement with the number AusfTag of the year AusfDatum; "0" and "" ask for the next one.</summary>
        public int SetEKA(int ID, string AusfTag, string AusfDatum) => Auszug(ID, "HKEKA", AusfTag, AusfDatum);
        /// <summary>The statement as PDF; AusfTag and AusfDatum as with SetEKA.</summary>
        public int SetEKP(int ID, string AusfTag, string AusfDatum) => Auszug(ID, "HKEKP", AusfTag, AusfDatum);
        int Auszug(int ID, string kennung, string AusfTag, string AusfDatum)
        {
            int n = Abfrage(ID, kennung, Konto.Nummer, Konto.BLZ, Konto.IBAN);
            Hb.Reqs[n - 1].Daten.AusfTag = AusfTag ?? "";
            Hb.Reqs[n - 1].Daten.AusfDatum = AusfDatum ?? "";
            return n;
        }
    }

    /// <summary>The HBCI chip card in the card reader (stubs/CardReader), reached through 031's reader access: the reader set
    /// up in the program, else the one attached. The bank-user records (EF_BNK) are read without the PIN.</summary>
    public class HbCard
    {
        readonly Mibelix.Banco.Chipcard.MibelixCardReader mLeser = new Mibelix.Banco.Chipcard.MibelixCardReader();
        readonly MibelixHbci Hb;
        internal HbCard(MibelixHbci hb) { Hb = hb; }
        public bool Installed() { var ser = Mibelix.Banco.Option.MibelixOption.Serializer; return mLeser.IsInstalled(ref ser, false); }
        public void CloseCT() => mLeser.Disconnect();
        /// <summary>-1: no card in the reader (Fehler holds the reader's error), 0: no HBCI card, 5: HBCI chip card (DDV).</summary>
        public new int GetType()
        {
            string leser = Mibelix.Banco.Option.MibelixOption.Serializer.AllUsers.Reader.StandardReader.Reader;
            mLeser.iCard.Connect(string.IsNullOrEmpty(leser) ? mLeser.iCard.ListReaders().FirstOrDefault() : leser, Mibelix.Banco.Chipcard.SHARE.SHARED, Mibelix.Banco.Chipcard.PROTOCOL.Tx);
            if (!mLeser.IsConnected()) { Hb.Fehler.Set(2001, mLeser.GetError()); return -1; }
            return mLeser.Chipcard.GetCardVersion() == Mibelix.Banco.Chipcard.eVersion.Unbekannt ? 0 : 5;
        }
        /// <summary>Record Nr, or null past the last; an empty record has no bank code.</summary>
        Mibelix.Banco.Chipcard.MibelixUser Satz(int Nr)
        {
            var u = new Mibelix.Banco.Chipcard.MibelixUser { UserInd = Nr };
            if (!mLeser.IsConnected() || !mLeser.Chipcard.GetUser(ref u)) return null;
            if (u.BLZ == "20202020") u.BLZ = "";
            return u;
        }
        public int GetUserCount()
        {
            int n = 0;
            for (int i = 1; Satz(i) is Mibelix.Banco.Chipcard.MibelixUser u; i++) if (u.BLZ != "") n++;
            return n;
        }
        /// <summary>The record's fields in the places the wizard (009 zeigeChipUser) takes them from: Name = user ID, Benutzer =
        /// bank code, BankName = address, Url = bank name; the card holds no card number (Blz) and no customer ID (CardNr).</summary>
        public bool GetUser_neu(int Nr, ref string Benutzer, ref string Url, ref string Name, ref string BankName, ref string Blz, ref string CardNr)
        {
            var u = Satz(Nr);
            if (u == null) return false;
            Name = u.Benutzerkennung; Benutzer = u.BLZ; BankName = u.IPAdresse; Url = u.BankName; Blz = ""; CardNr = "";
            return true;
        }
        /// <summary>The chip-card medium at the dialog start: an HBCI card with a record of the access's user and bank code,
        /// and the PIN verified on it (a wrong one counts down its retry counter); else false with the card's error in Fehler.</summary>
        internal bool Anmelden(string pin)
        {
            int typ = GetType();
            mLeser.Session.pin = pin;
            // 031 verifies the PIN and counts the records up to the first empty one: its 9999 (none before it) is no error,
            // the user's record is looked for in all records, as the wizard lists them
            bool ok = typ == 5 && (mLeser.Chipcard.GetUserCount() > 0 || Mibelix.Banco.Chipcard.MibelixError.GetErrorCode() == 9999);
            if (typ == 0) Hb.Fehler.Set(2000, "Dies ist keine HBCI-Chipkarte");
            else if (typ == 5 && !ok) Hb.Fehler.Set(Mibelix.Banco.Chipcard.MibelixError.GetErrorCode(), Mibelix.Banco.Chipcard.MibelixError.GetErrortext());
            for (int i = 1; ok && Satz(i) is Mibelix.Banco.Chipcard.MibelixUser u; i++) if (u.Benutzerkennung == Hb.User.Benutzer && u.BLZ == Hb.User.BLZOnline) { CloseCT(); return true; }
            if (ok) Hb.Fehler.Set(2006, "Der Benutzer " + Hb.User.Benutzer + " der Bank " + Hb.User.BLZOnline + " steht nicht auf der Chipkarte.");
            CloseCT();
            return false;
        }
        public int ValidateBankKey(string Benutzer, string KeyNr, string KeyVer, string Hash) => 0;
    }

    public class MibelixHbParse
    {
        public ParserDepot Depot = new ParserDepot();
        public RenneDor.clsUmsatzDaten Umsatz = new RenneDor.clsUmsatzDaten();
        /// <summary>Purpose text as it goes to the bank: line breaks become blanks.</summary>
        public string AutoText(string s) => (s ?? "").Replace("\r", "").Replace('\n', ' ');
        public string AutoText(ref string s) => AutoText(s);
        public string GetLog() => "";
    }

    /// <summary>Depot answers, written by the project's parser 037: the holdings of the last HKWPD and a securities order (MT502).</summary>
    public class ParserDepot
    {
        internal Mibelix.Banco.Parser.MibelixDepot Depot = new Mibelix.Banco.Parser.MibelixDepot();
        public int WriteToDatabase(int KontoID, object Db) => Depot.WriteToDatabase(KontoID, (Mibelix.Banco.Db.Connection)Db);
        public bool WriteOrderToDatabase(int KontoID, string Waehrung, ref int ID, bool edit, string MT502, object Db) =>
            new Mibelix.Banco.Parser.MibelixDepot().WriteOrderToDatabase(KontoID, Waehrung, ref ID, edit, MT502, (Mibelix.Banco.Db.Connection)Db);
    }

    public class HbRequests
    {
        readonly MibelixHbci hb;
        internal HbRequests(MibelixHbci h) { hb = h; }
        /// <summary>Request i. Once the dialog's orders are sent, the request read is the engine's current order: its data, with the bank's
        /// order identification, are Auftrag.Daten, where the evaluation (027 clsResult.ResultBestand) reads them.</summary>
        public DrateNia.clsRequestDaten this[int i]
        {
            get
            {
                var r = hb.Reqs[i - 1];
                if (hb.RequestSendNr() == hb.Reqs.Count) hb.Auftrag.Daten = r.Daten;
                return r;
            }
        }
    }
}

namespace DrateNia
{
    public class clsRequestDaten
    {
        public int RequestId;
        public EvviDex.HbStatus Status;
        public EvviDex.eAuftragTyp Auftrag;
        public string Kennung = "", Rueckmeldung = "";
        internal RenneDor.clsAuftragsDaten Daten;
        internal List<clsSegment> Antworten = new List<clsSegment>();
        internal Dictionary<string, string> Daten2 = new Dictionary<string, string>();
        internal List<RenneDor.clsUmsatzDaten> Umsaetze = new List<RenneDor.clsUmsatzDaten>();
        /// <summary>Answer entries: standing orders, payment files, depot holdings.</summary>
        internal readonly List<object> Liste = new List<object>();
        public string TAN { get => Daten.TAN; set => Daten.TAN = value; }
        public int AntwortCount => Antworten.Count;
        public clsSegment get_Antwort(int i) => Antworten[i - 1];
        public clsSegment get_Antwort(ref int i) => Antworten[i - 1];
        public RenneDor.clsAuftragsDaten get_AuftragDaten() => Daten;
    }

    /// <summary>An answer segment: element / sub-element values by name.</summary>
    public class clsSegment
    {
        public string Kennung = "";
        internal Dictionary<string, string> Werte = new Dictionary<string, string>();
        internal clsSegment Set(string el, string sub, string wert) { Werte[el + ":" + sub] = wert ?? ""; return this; }
        /// <summary>Value of a repeated element (ElementNr, 1-based) and sub-element.</summary>
        public string get_ValueMulti(string ElementName, string SubElementName, int ElementNr, int SubElementNr)
            => Werte.TryGetValue(ElementName + ":" + SubElementName + ":" + ElementNr, out var v) ? v : "";
        public string get_ValueBinary(string ElementName, string SubElementName = "") => get_Value(ElementName, SubElementName);
        public string get_Value(string ElementName, string SubElementName = "")
            => Werte.TryGetValue(ElementName + ":" + (SubElementName ?? ""), out var v) ? v : "";
    }

    public class clsTANVerfahren
    {
        public string Verfahren = "920", Text = "Bitte geben Sie die TAN ein, die Ihr TAN-Generator zum Startcode anzeigt.", TechID = "chipTAN", Name = "Stand-in TAN-Generator";
        public int TANMaxLen = 6, AnzAktTANMedien = 1, Prozess = 2;
        public bool BezTANMediumErf;
    }

    /// <summary>Bank parameters of the stand-in bank: its business transactions and its TAN methods.</summary>
    public class clsBPD
    {
        readonly string name;
        static clsTANVerfahren[] Verf => EvviDex.Bank.StandInBank.TanVerfahren;
        internal clsBPD(string bankName) { name = bankName; }
        public string GetValue(enBPDValues Value, string BLZ = "", int HBCIVersion = 0, string Kennung = null)
        {
            switch (Value)
            {
                case enBPDValues.mibelixBPDGVs: return EvviDex.Bank.StandInBank.GVs;
                case enBPDValues.mibelixBPDBankName: return name;
                case enBPDValues.mibelixBPDUmsTageGesp: return "365";
                case enBPDValues.mibelixBPDTANMaxLen: return "6";
                default: return "";
            }
        }
        public bool GVAllowed(string GV) => EvviDex.Bank.StandInBank.Bietet(GV);
        public int TANVerfahrenCount() => Verf.Length;
        public clsTANVerfahren TANVerfahren(int Index) => Index >= 1 && Index <= Verf.Length ? Verf[Index - 1] : null;
        public clsTANVerfahren TANVerfByNumber(string Number) => Verf.FirstOrDefault(v => v.Verfahren == Number);
    }
}

namespace RenneDor
{
    public class clsBetrag
    {
        public string Wert = "", Währung = "EUR", Datum = "";
        public string Waehrung { get => Währung; set => Währung = value; }
        public void set_Wert(string w) => Wert = w ?? "";
        public void set_Währung(string w) => Währung = string.IsNullOrEmpty(w) ? "EUR" : w;
        public string get_Wert() => Wert;
        public string get_Währung() => Währung;
        public string get_Datum() => Datum;
    }

    /// <summary>Numbered text lines (names, purpose); index 0 and 1 both address the first line.</summary>
    public class colText
    {
        readonly List<string> z = new List<string>();
        int Idx(int i) => Math.Max(0, i - 1);
        [System.Runtime.CompilerServices.IndexerName("Zeile")]
        public string this[int i]
        {
            get => Idx(i) < z.Count ? z[Idx(i)] : "";
            set { while (z.Count <= Idx(i)) z.Add(""); z[Idx(i)] = value ?? ""; }
        }
        public void set_Item(int i, string s) => this[i] = s;
        public string get_Item(ref int i) => this[i];
        public string GetAll(char sep = ' ') => string.Join(sep.ToString(), z.Where(s => s != ""));
    }

    public class clsKonto
    {
        public string Nummer = "", BLZ = "", IBAN = "", BIC = "", UnterKonto = "", KontoName = "", Land = "", Währung = "EUR";
    }

    public class clsAuftragsDaten
    {
        public string Kennung = "", TAN = "", TextSchlStr = "", AusfDatum = "", AusfTag = "", Turnus = "", ZeitEinheit = "",
            ErstmalsAusf = "", LetztmalsAusf = "", EndToEndId = "", MandatsRef = "", SequenceTyp = "", PurposeCode = "",
            RefNr = "", AuftragsId = "", GläubigerID = "", DtOfSgntr = "", TANMediumBez = "", MandatsDatum = "", BuchungsDatum = "";
        public int TextSchl;
        public bool Sammel, Aenderbar = true, Loeschbar = true;
        public clsKonto Konto = new clsKonto(), GegenKonto = new clsKonto();
        public clsBetrag Betrag = new clsBetrag();
        public colText Name = new colText(), GegenName = new colText(), Vwz = new colText();
    }

    public class clsUmsatzDaten : clsAuftragsDaten
    {
        public clsBetrag SchlussSaldo = new clsBetrag();
        public colText VWZ => Vwz;
    }
}
