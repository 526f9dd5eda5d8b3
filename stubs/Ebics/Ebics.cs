// Stand-in for the EBICS library Subsembly.EBICS (commercial, not available): contact, security medium (key file
// with PIN), orders, transaction and transport, with only the members 040 MibelixNet calls. The "server" is the
// stand-in bank of the banking-engine stand-in (stubs/BankEngine, StandInBank/Bank.xml) at the contact's HostURL:
// downloads (STA/VMK MT940/MT942, HKD accounts; the bank offers no C53) return its bookings, uploads (CCT/CDD/CD1/CDB pain
// XML; CIP only with INST) are booked there. HostID = bank code, UserID = bank user. Nothing is encrypted or signed: the bank keeps the
// hash of the key a user sent with INI and HIA (attributes INI/HIA of the user in the bank file, taken once) and
// refuses every other order whose key is not that one (091002).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using EvviDex.Bank;

namespace Subsembly.EBICS
{
    /// <summary>
    /// A caller must Select and then Authenticate a key file before calling GetSecurityOperations,
    /// which throws otherwise; Authenticate checks the PIN by its SHA-256. EbicsContact.Send passes
    /// those operations to an EbicsTransaction. Execute checks, in order, the bank and its bank
    /// code, then the user and key. For INI/HIA it records the key via EbicsBank.Schluessel; for
    /// any other order it compares the key and lets EbicsBank.Execute answer by order type. The
    /// business code is set only when the technical code is 000000, and the pair maps to None,
    /// Warning or Error. Pain collects every transaction first and books none if any payment block
    /// or amount fails its check.
    /// </summary>
    public enum EbicsVersion { V23 = 3, V24 = 4, V25 = 5, V30 = 6 }
    public enum EbicsSecurityCode { X001, X002, E001, E002, A004, A005, A006 }
    public enum EbicsSecurityMediumType { File = 1, Card = 2 }
    public enum EbicsErrorClass { None = 0, Warning = 1, Error = 2 }

    public static class EbicsVersionConverter
    {
        public static string ToString(EbicsVersion v) => v == EbicsVersion.V23 ? "H002" : v == EbicsVersion.V24 ? "H003" : v == EbicsVersion.V25 ? "H004" : "H005";
        public static string GetEbicsNamespace(EbicsVersion v) => v >= EbicsVersion.V30 ? "urn:org:ebics:H005" : "urn:org:ebics:" + ToString(v);
    }

    public class EbicsTrace { }

    /// <summary>Bytes of an order; text is UTF-8, the stored contact is Base64.</summary>
    public class EbicsDataBuffer
    {
        public byte[] Bytes { get; }
        public EbicsDataBuffer(byte[] b) { Bytes = b ?? new byte[0]; }
        public EbicsDataBuffer(string base64) : this(Convert.FromBase64String(base64)) { }
        internal static EbicsDataBuffer Text(string s) => new EbicsDataBuffer(Encoding.UTF8.GetBytes(s ?? ""));
        public int Length => Bytes.Length;
        public byte this[int i] => Bytes[i];
        public string ToBase64() => Convert.ToBase64String(Bytes);
        public Stream OpenRead() => new MemoryStream(Bytes, false);
        public string ToHex() => BitConverter.ToString(Bytes).Replace("-", "");
        public override string ToString() => Encoding.UTF8.GetString(Bytes);
    }

    public static class EbicsUtil
    {
        public static XmlDocument DataToXml(EbicsDataBuffer d) { var x = new XmlDocument(); x.LoadXml(d.ToString()); return x; }
    }

    public class EbicsPubKeyInfo
    {
        public int ModulusBitLength { get; set; } = 2048;
        public string Hash { get; set; } = "";
        public void Save(Stream s, EbicsVersion v) { var b = Encoding.ASCII.GetBytes(ModulusBitLength + ";" + Hash); s.Write(b, 0, b.Length); }
        public void Load(Stream s, EbicsVersion v)
        {
            var t = new StreamReader(s, Encoding.ASCII).ReadToEnd().Split(';');
            ModulusBitLength = int.Parse(t[0]); Hash = t.Length > 1 ? t[1] : "";
        }
    }

    public class EbicsContact
    {
        public string ContactName { get; set; } = "";
        public string UserID { get; set; } = "";
        public string HostID { get; set; } = "";
        public string PartnerID { get; set; } = "";
        public string HostURL { get; set; } = "";
        public EbicsSecurityMediumType SecurityMediumType { get; set; } = EbicsSecurityMediumType.File;
        public string SecurityMediumID { get; set; } = "";
        public string SecurityMediumClassName { get; set; } = "";
        public EbicsVersion Version { get; set; } = EbicsVersion.V25;
        public EbicsSecurityCode AuthenticationVersion { get; set; } = EbicsSecurityCode.X002;
        public EbicsSecurityCode SignatureVersion { get; set; } = EbicsSecurityCode.A005;
        public EbicsSecurityCode EncryptionVersion { get; set; } = EbicsSecurityCode.E002;
        public EbicsPubKeyInfo BankAuthenticationPubKey { get; set; }
        public EbicsPubKeyInfo BankEncryptionPubKey { get; set; }
        public EbicsPubKeyInfo UserSignaturePubKey { get; private set; }

        XElement ToXml() => new XElement("Contact", new XAttribute("Name", ContactName), new XAttribute("UserID", UserID), new XAttribute("HostID", HostID),
            new XAttribute("PartnerID", PartnerID), new XAttribute("HostURL", HostURL), new XAttribute("Medium", (int)SecurityMediumType),
            new XAttribute("MediumID", SecurityMediumID), new XAttribute("Version", (int)Version), new XAttribute("Auth", AuthenticationVersion),
            new XAttribute("Sign", SignatureVersion), new XAttribute("Encr", EncryptionVersion),
            new XAttribute("BankKeys", BankAuthenticationPubKey == null ? "" : BankAuthenticationPubKey.ModulusBitLength + ";" + BankEncryptionPubKey?.ModulusBitLength));
        void FromXml(XElement x)
        {
            ContactName = (string)x.Attribute("Name"); UserID = (string)x.Attribute("UserID"); HostID = (string)x.Attribute("HostID");
            PartnerID = (string)x.Attribute("PartnerID"); HostURL = (string)x.Attribute("HostURL");
            SecurityMediumType = (EbicsSecurityMediumType)(int)x.Attribute("Medium"); SecurityMediumID = (string)x.Attribute("MediumID");
            Version = (EbicsVersion)(int)x.Attribute("Version");
            AuthenticationVersion = (EbicsSecurityCode)Enum.Parse(typeof(EbicsSecurityCode), (string)x.Attribute("Auth"));
            SignatureVersion = (EbicsSecurityCode)Enum.Parse(typeof(EbicsSecurityCode), (string)x.Attribute("Sign"));
            EncryptionVersion = (EbicsSecurityCode)Enum.Parse(typeof(EbicsSecurityCode), (string)x.Attribute("Encr"));
            var k = ((string)x.Attribute("BankKeys") ?? "").Split(';');
            if (k.Length == 2) { BankAuthenticationPubKey = new EbicsPubKeyInfo { ModulusBitLength = int.Parse(k[0]) }; BankEncryptionPubKey = new EbicsPubKeyInfo { ModulusBitLength = int.Parse(k[1]) }; }
        }
        public void Save(string file, EbicsVersion v) => ToXml().Save(file);
        public void Load(string file, EbicsVersion v) => FromXml(XElement.Load(file));
        public EbicsDataBuffer ToBuffer(EbicsVersion v) => EbicsDataBuffer.Text(ToXml().ToString());
        public void FromBuffer(EbicsDataBuffer b, EbicsVersion v) => FromXml(XElement.Parse(b.ToString()));

        public IEbicsSecurityMedium CreateSecurityMedium() =>
            SecurityMediumType == EbicsSecurityMediumType.File ? (SecurityMediumClassName.EndsWith("SMB") ? new EbicsSecurityMediumFileSMB() : new EbicsSecurityMediumFile()) : (IEbicsSecurityMedium)new Win32.EbicsSecurityMediumCard();
        internal IEbicsSecurityMedium Adopted { get; private set; }
        public void AdoptSecurityMedium(IEbicsSecurityMedium m) { Adopted = m; UserSignaturePubKey = (m as EbicsSecurityMediumFile)?.PubKey; }

        public EbicsErrorClass Send(EbicsOrder order, IEbicsSecurityMedium medium, EbicsTransport transport) =>
            new EbicsTransaction(this, order, medium.GetSecurityOperations(this)).Execute(transport);

        public EbicsOrderHPB DownloadBankKeys(IEbicsSecurityMedium medium, EbicsTransport transport)
        {
            var o = new EbicsOrderHPB();
            Send(o, medium, transport);
            return o;
        }
    }

    public interface IEbicsSecurityOperations { EbicsContact Contact { get; } }

    public interface IEbicsSecurityMedium
    {
        bool Select(string id);
        bool Authenticate(string pin);
        void Release();
        int LastError { get; }
        IEbicsSecurityOperations GetSecurityOperations(EbicsContact contact);
    }

    /// <summary>Key file: XML with the key length and the SHA-256 of the PIN that protects it.</summary>
    public class EbicsSecurityMediumFile : IEbicsSecurityMedium, IEbicsSecurityOperations
    {
        XElement mKey;
        bool mOffen;
        public int LastError { get; private set; }
        public EbicsContact Contact { get; private set; }
        internal EbicsPubKeyInfo PubKey => mOffen ? new EbicsPubKeyInfo { ModulusBitLength = (int)mKey.Attribute("Bits"), Hash = (string)mKey.Attribute("Hash") } : null;
        protected virtual string Element => "EbicsSchluessel";

        internal static string PinHash(string pin) => Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(pin ?? "")));

        /// <summary>Makes a new key file protected by the PIN (used by the setup wizard).</summary>
        public static void Create(string file, string pin, int bits)
        {
            var h = Convert.ToBase64String(SHA256.Create().ComputeHash(Guid.NewGuid().ToByteArray()));
            new XElement("EbicsSchluessel", new XAttribute("Bits", bits), new XAttribute("Hash", h), new XAttribute("Pin", PinHash(pin))).Save(file);
        }

        public bool Select(string id)
        {
            try { mKey = XElement.Load(id); if (mKey.Name == Element) return true; }
            catch (Exception) { }
            mKey = null; LastError = 1; return false;
        }
        public bool Authenticate(string pin)
        {
            mOffen = mKey != null && (string)mKey.Attribute("Pin") == PinHash(pin);
            if (!mOffen) LastError = 2;
            return mOffen;
        }
        public void Release() { mKey = null; mOffen = false; }
        public IEbicsSecurityOperations GetSecurityOperations(EbicsContact contact)
        {
            if (!mOffen) throw new InvalidOperationException("Sicherheitsmedium nicht geöffnet");
            Contact = contact; return this;
        }
    }

    /// <summary>Key file of the other (.key) format.</summary>
    public class EbicsSecurityMediumFileSMB : EbicsSecurityMediumFile { protected override string Element => "EbicsSchluesselSMB"; }


    public static class EbicsSecurityMediumError
    {
        public static string GetErrorText(EbicsSecurityMediumType t, string id, int err) =>
            err == 1 ? "Datei kann nicht gelesen werden: " + id : err == 2 ? "PIN falsch" : err == 3 ? "Keine Chipkarte gefunden" : "Fehler " + err;
    }

    public class EbicsReturnCode
    {
        static readonly Dictionary<string, string[]> Codes = new Dictionary<string, string[]> {
            { "000000", new[] { "EBICS_OK", "OK" } },
            { "011000", new[] { "EBICS_DOWNLOAD_POSTPROCESS_DONE", "Positive Quittung erhalten" } },
            { "061001", new[] { "EBICS_AUTHENTICATION_FAILED", "Authentifikation fehlgeschlagen" } },
            { "091002", new[] { "EBICS_INVALID_USER_OR_USER_STATE", "Teilnehmer unbekannt oder Teilnehmerzustand unzulässig" } },
            { "091005", new[] { "EBICS_INVALID_ORDER_TYPE", "Auftragsart unbekannt" } },
            { "090003", new[] { "EBICS_AUTHORISATION_ORDER_TYPE_FAILED", "Teilnehmer nicht berechtigt" } },
            { "090004", new[] { "EBICS_INVALID_ORDER_DATA_FORMAT", "Auftragsdaten fehlerhaft" } },
            { "090005", new[] { "EBICS_NO_DOWNLOAD_DATA_AVAILABLE", "Keine Download-Daten verfügbar" } },
            { "091116", new[] { "EBICS_ACCOUNT_AUTHORISATION_FAILED", "Kontoberechtigung fehlgeschlagen" } },
            { "091117", new[] { "EBICS_AMOUNT_CHECK_FAILED", "Betragsprüfung fehlgeschlagen" } },
            { "091104", new[] { "EBICS_ORDERID_UNKNOWN", "Auftragsnummer unbekannt" } },
            { "061002", new[] { "EBICS_INVALID_REQUEST", "Anfrage ungültig" } } };
        public string ReturnCode { get; }
        public string ReportText { get; }
        public EbicsReturnCode(string code) { ReturnCode = code; ReportText = GetReportText(GetSymbolicName(code, true), true); }
        public bool OK => ReturnCode == "000000";
        public bool Success => ReturnCode.StartsWith("0") && ReturnCode[1] != '6' && ReturnCode[1] != '9';
        public static string GetSymbolicName(string code, bool business) => Codes.TryGetValue(code ?? "", out var c) ? c[0] : "";
        public static string GetReportText(string symbol, bool business) => Codes.Values.Where(c => c[0] == symbol).Select(c => c[1]).FirstOrDefault() ?? "";
        public override string ToString() => ReturnCode + " " + ReportText;
    }

    public class EbicsDateRange { public DateTime DateRangeStart { get; set; } public DateTime DateRangeEnd { get; set; } }
    public class EbicsOrderParams { }
    public class EbicsStandardOrderParams : EbicsOrderParams { public EbicsDateRange DateRange { get; set; } }
    public class EbicsHVPickOrderParams : EbicsOrderParams
    {
        public EbicsHVPickOrderParams(string name) { }
        public string OrderID { get; set; }
        public string OrderType { get; set; }
    }

    public class EbicsOrderDetails
    {
        public string OrderID { get; set; } = "";
        public string OrderType { get; set; } = "";
        public EbicsOriginatorInfo OriginatorInfo { get; set; } = new EbicsOriginatorInfo();
        public DateTime ScheduledDate { get; set; }
        public string SigningInfo { get; set; } = "";
        public decimal TotalAmount { get; set; }
        public int TotalOrders { get; set; }
        public override string ToString() => OrderType + " " + OrderID;
    }

    /// <summary>Who submitted an order waiting for signatures, and when.</summary>
    public class EbicsOriginatorInfo
    {
        public string Name { get; set; } = "";
        public DateTime Timestamp { get; set; }
    }

    public class EbicsOrderCamtDocument { public string FileName { get; set; } public byte[] FileData { get; set; } }
    public class EbicsProtocolEntry
    {
        public DateTime TimeStamp { get; set; }
        public string OrderText { get; set; } = "";
        public string ResultText { get; set; } = "";
        public string ActionText { get; set; } = "";
        public string DisplayFile { get; set; } = "";
    }

    public class EbicsOrder
    {
        public string OrderType { get; set; } = "";
        public string OrderAttribute { get; set; } = "DZHNN";
        public bool Upload { get; set; }
        public EbicsOrderParams OrderParams { get; set; }
        public EbicsDataBuffer OrderData { get; set; } = new EbicsDataBuffer(new byte[0]);
        public string TransactionTraceText { get; internal set; } = "";
        public EbicsReturnCode TechnicalReturnCode { get; internal set; }
        public EbicsReturnCode BusinessReturnCode { get; internal set; }
        public bool Success => TechnicalReturnCode != null && TechnicalReturnCode.Success && (BusinessReturnCode == null || BusinessReturnCode.Success);
        protected EbicsOrder(string typ, bool upload) { OrderType = typ; Upload = upload; }
        public EbicsOrder() { }
        internal void Download(string data) => OrderData = EbicsDataBuffer.Text(data);
        public void SetOrderParams(EbicsContact c, EbicsOrderDetails d) => OrderParams = new EbicsHVPickOrderParams(OrderType + "OrderParams") { OrderID = d.OrderID, OrderType = d.OrderType };
    }
    public class EbicsOrderSTA : EbicsOrder { public EbicsOrderSTA() : base("STA", false) { } }
    public class EbicsOrderVMK : EbicsOrder { public EbicsOrderVMK() : base("VMK", false) { } }
    public class EbicsOrderC53 : EbicsOrder
    {
        public EbicsOrderC53() : base("C53", false) { }
        public List<EbicsOrderCamtDocument> CamtDocuments { get; } = new List<EbicsOrderCamtDocument>();
    }
    public class EbicsOrderPTK : EbicsOrder
    {
        public EbicsOrderPTK(DateTime von, DateTime bis) : base("PTK", false) { OrderParams = new EbicsStandardOrderParams { DateRange = new EbicsDateRange { DateRangeStart = von, DateRangeEnd = bis } }; }
        public List<EbicsProtocolEntry> ProtocolEntries { get; } = new List<EbicsProtocolEntry>();
    }
    public class EbicsOrderAZV : EbicsOrder { public EbicsOrderAZV(byte[] dtazv) : base("AZV", true) { OrderData = new EbicsDataBuffer(dtazv); } }
    public class EbicsOrderHPB : EbicsOrder
    {
        public EbicsOrderHPB() : base("HPB", false) { }
        public EbicsPubKeyInfo AuthenticationPubKeyInfo { get; internal set; }
        public EbicsPubKeyInfo EncryptionPubKeyInfo { get; internal set; }
    }
    public class EbicsOrderHVE : EbicsOrder { public EbicsOrderHVE() : base("HVE", true) { } }
    public class EbicsOrderHVS : EbicsOrder { public EbicsOrderHVS() : base("HVS", true) { } }
    public class EbicsOrderHVU : EbicsOrder
    {
        public EbicsOrderHVU() : base("HVU", false) { }
        public EbicsOrderDetails[] ResponseOrderDetails { get; internal set; } = new EbicsOrderDetails[0];
        public void ProcessResponseOrderData(EbicsVersion v) => ResponseOrderDetails = EbicsBank.OrderDetails(OrderData);
    }
    public class EbicsOrderHVZ : EbicsOrder
    {
        public EbicsOrderHVZ() : base("HVZ", false) { }
        public EbicsOrderDetails[] ResponseOrderDetails { get; internal set; } = new EbicsOrderDetails[0];
        public void ProcessResponseOrderData(EbicsVersion v) => ResponseOrderDetails = EbicsBank.OrderDetails(OrderData);
    }

    /// <summary>Transport to the host at the contact's HostURL (here: the stand-in bank).</summary>
    public class EbicsTransport { }

    /// <summary>One order exchange: checks user and key (INI/HIA hand the key over), then lets the stand-in bank answer the order.</summary>
    public class EbicsTransaction
    {
        readonly EbicsContact mContact;
        readonly EbicsOrder mOrder;
        readonly IEbicsSecurityOperations mOps;
        public string Product { get; set; } = "";
        public string ProductInstituteID { get; set; } = "";
        public string TraceText { get; private set; } = "";

        public EbicsTransaction(EbicsContact contact, EbicsOrder order, IEbicsSecurityOperations ops) { mContact = contact; mOrder = order; mOps = ops; }

        public EbicsErrorClass Execute(EbicsTransport transport)
        {
            string tech = "000000", bus = "000000";
            var bank = StandInBank.Open(mContact.HostURL);
            var user = bank?.FindUser(mContact.UserID);
            string key = (mOps as EbicsSecurityMediumFile)?.PubKey?.Hash;
            if (bank == null || bank.BLZ != mContact.HostID) tech = "061002";
            else if (user == null || key == null) tech = "091002";
            else if (mOrder.OrderType == "INI" || mOrder.OrderType == "HIA") tech = EbicsBank.Schluessel(bank, user, mOrder.OrderType, key);
            else if ((string)user.Attribute("INI") != key || (string)user.Attribute("HIA") != key) tech = "091002";
            else bus = EbicsBank.Execute(bank, mContact, mOrder);
            mOrder.TechnicalReturnCode = new EbicsReturnCode(tech);
            mOrder.BusinessReturnCode = tech == "000000" ? new EbicsReturnCode(bus) : null;
            TraceText = mOrder.TransactionTraceText = mOrder.OrderType + " " + mContact.HostURL + " " + tech + "/" + bus;
            return !mOrder.TechnicalReturnCode.Success ? EbicsErrorClass.Error : mOrder.BusinessReturnCode.Success ? EbicsErrorClass.None : EbicsErrorClass.Warning;
        }
    }

    /// <summary>The order types the stand-in bank answers by EBICS.</summary>
    static class EbicsBank
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>HVU/HVZ answer: one OrderDetails element per order waiting for signatures.</summary>
        internal static EbicsOrderDetails[] OrderDetails(EbicsDataBuffer d) => d.Length == 0 ? new EbicsOrderDetails[0] :
            XElement.Parse(d.ToString()).Descendants().Where(x => x.Name.LocalName == "OrderDetails").Select(x => new EbicsOrderDetails {
                OrderID = (string)x.Attribute("OrderID"), OrderType = (string)x.Attribute("OrderType"), OriginatorInfo = new EbicsOriginatorInfo { Name = (string)x.Attribute("Originator") ?? "", Timestamp = (DateTime?)x.Attribute("Timestamp") ?? DateTime.MinValue } }).ToArray();

        /// <summary>INI/HIA: the bank keeps the hash of the user's key; a user who already sent it is refused.</summary>
        internal static string Schluessel(StandInBank bank, XElement user, string art, string key)
        {
            if (user.Attribute(art) != null) return "091002";
            user.SetAttributeValue(art, key);
            bank.Save();
            return "000000";
        }

        internal static string Execute(StandInBank bank, EbicsContact contact, EbicsOrder o)
        {
            string user = contact.UserID;
            var range = (o.OrderParams as EbicsStandardOrderParams)?.DateRange;
            DateTime von = range?.DateRangeStart ?? DateTime.Today.AddDays(-30), bis = range?.DateRangeEnd ?? DateTime.Today;
            var konten = bank.KontenVon(user).ToList();
            switch (o.OrderType)
            {
                case "STA":
                case "VMK":
                    bool vmk = o.OrderType == "VMK";
                    string mt = string.Concat(konten.Select(k => bank.MT940(k, vmk ? DateTime.Today.AddDays(1) : von, vmk ? DateTime.MaxValue : (bis > DateTime.Today ? DateTime.Today : bis), vmk)));
                    if (mt == "") return "090005";
                    o.Download(mt);
                    return "000000";
                case "HKD":
                    XNamespace ns = EbicsVersionConverter.GetEbicsNamespace(contact.Version);
                    o.Download(new XElement(ns + "HKDResponseOrderData", new XElement(ns + "PartnerInfo",
                        new XElement(ns + "AddressInfo", new XElement(ns + "Name", (string)konten.FirstOrDefault()?.Attribute("Inhaber") ?? "")),
                        konten.Select(k => new XElement(ns + "AccountInfo", new XAttribute("ID", (string)k.Attribute("Nummer")), new XAttribute("Currency", (string)k.Attribute("Waehrung") ?? "EUR"),
                            new XElement(ns + "AccountNumber", new XAttribute("international", "true"), (string)k.Attribute("IBAN")),
                            new XElement(ns + "AccountNumber", new XAttribute("international", "false"), (string)k.Attribute("Nummer")),
                            new XElement(ns + "NationalAccountNumber", new XAttribute("format", "other"), (string)k.Attribute("Nummer")),
                            new XElement(ns + "BankCode", new XAttribute("international", "false"), bank.BLZ),
                            new XElement(ns + "BankCode", new XAttribute("international", "true"), bank.BIC),
                            new XElement(ns + "AccountHolder", (string)k.Attribute("Inhaber")))))).ToString());
                    return "000000";
                case "HPB":
                    var hpb = (EbicsOrderHPB)o;
                    hpb.AuthenticationPubKeyInfo = new EbicsPubKeyInfo { ModulusBitLength = 2048, Hash = bank.BLZ + "X002" };
                    hpb.EncryptionPubKeyInfo = new EbicsPubKeyInfo { ModulusBitLength = 2048, Hash = bank.BLZ + "E002" };
                    return "000000";
                case "HCS":
                    return "000000";   // longer user keys (UpgradeKeys): the key's hash the bank keeps stays the same
                case "HVU":
                case "HVZ":
                case "PTK":
                    return "090005";   // no orders waiting for signatures, no protocol kept
                case "HVE":
                case "HVS":
                    return "091104";
                case "CIP":
                    if (!o.OrderData.ToString().Contains(">INST<")) return "090004";
                    return Pain(bank, konten, o.OrderData.ToString(), true);
                case "CCT":
                case "CDD":
                case "CD1":
                case "CDB":
                    return Pain(bank, konten, o.OrderData.ToString(), o.OrderType == "CCT");
            }
            return "091005";
        }

        /// <summary>Books a pain.001 (transfer) or pain.008 (direct debit) file: every transaction on the debtor's/creditor's account.</summary>
        static string Pain(StandInBank bank, List<XElement> konten, string xml, bool ueberweisung)
        {
            XElement doc;
            try { doc = XElement.Parse(xml); } catch (XmlException) { return "090004"; }
            IEnumerable<XElement> E(XElement x, string n) => x.Descendants().Where(d => d.Name.LocalName == n);
            string V(XElement x, params string[] pfad) { foreach (var n in pfad) { x = x?.Elements().FirstOrDefault(d => d.Name.LocalName == n); } return x?.Value ?? ""; }
            var buchungen = new List<Tuple<XElement, XElement>>();
            foreach (var pmt in E(doc, "PmtInf"))
            {
                string eigen = ueberweisung ? V(pmt, "DbtrAcct", "Id", "IBAN") : V(pmt, "CdtrAcct", "Id", "IBAN");
                var konto = konten.FirstOrDefault(k => (string)k.Attribute("IBAN") == eigen);
                if (konto == null) return "091116";
                string datum = ueberweisung ? V(pmt, "ReqdExctnDt") : V(pmt, "ReqdColltnDt");
                if (datum == "") datum = V(pmt, "ReqdExctnDt", "Dt");
                DateTime d = StandInBank.Datum(datum, DateTime.Today);
                if (d < DateTime.Today) d = DateTime.Today;
                foreach (var tx in E(pmt, ueberweisung ? "CdtTrfTxInf" : "DrctDbtTxInf"))
                {
                    if (!decimal.TryParse(V(tx, "Amt", "InstdAmt"), NumberStyles.Number, Inv, out var betrag) || betrag <= 0) return "091117";
                    string gegen = ueberweisung ? "Cdtr" : "Dbtr";
                    buchungen.Add(Tuple.Create(konto, new XElement("Buchung", new XAttribute("Datum", d.ToString("yyyyMMdd")),
                        new XAttribute("Betrag", (ueberweisung ? -betrag : betrag).ToString("0.00", Inv)), new XAttribute("Name", V(tx, gegen, "Nm")),
                        new XAttribute("IBAN", V(tx, gegen + "Acct", "Id", "IBAN")), new XAttribute("BIC", V(tx, gegen + "Agt", "FinInstnId", "BIC") + V(tx, gegen + "Agt", "FinInstnId", "BICFI")),
                        new XAttribute("VWZ", V(tx, "RmtInf", "Ustrd")))));
                }
            }
            if (buchungen.Count == 0) return "090004";
            foreach (var b in buchungen) bank.Buche(b.Item1, b.Item2);
            bank.Save();
            return "000000";
        }
    }
}

namespace Subsembly.EBICS
{
    /// <summary>HTTPS transport of the library; here the same as the stand-in transport.</summary>
    public class EbicsTransportWin32 : EbicsTransport { }
}

namespace Subsembly.EBICS.Win32
{
    /// <summary>Chip card: there is no card reader here, so no card can be selected.</summary>
    public class EbicsSecurityMediumCard : IEbicsSecurityMedium
    {
        public int LastError => 3;
        public bool Select(string id) => false;
        public bool Authenticate(string pin) => false;
        public void Release() { }
        public IEbicsSecurityOperations GetSecurityOperations(EbicsContact contact) => throw new InvalidOperationException("Keine Chipkarte");
    }
}
