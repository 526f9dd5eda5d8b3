using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using EvviDex;
using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.OpticTan;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Xunit;

namespace Banco.Tests
{
    /// <summary>
    /// The send path against the banking engine with its bank (stand-in, stubs/BankEngine), down to the user's database.
    /// 027's Global loads under Mono, but most of its writers cannot be compiled there: Log.Out/Status/SetTextLastRow use
    /// Global.frmConn (a WPF window); HbAntwortAuswerten, ResultKAZ, ResultSAL, clsSendHbci.HbGVAuftrag and
    /// clsDb.SetAuftragAsSent name MessageBox or MibelixOption.MsgBox (returns MessageBoxResult). So the tests drive the
    /// engine as clsSendHbci does, hand the fetched statement to 037 MibelixWriteToDB exactly as clsResult.ResultKAZ does,
    /// and a refused order is marked by 027's own clsResult.RequestAntwortAuswerten.
    /// The TAN is entered as 027 clsTAN does it: on the callback of the TAN method (5 two-step, 10 optical, 15 chipTAN USB)
    /// into the request being sent, computed from the start code in the text or in the HHD challenge (read as frmTAN reads it).
    /// </summary>
    [Collection("Comm")]   // sets MibelixOption.Paths
    public class SendTests
    {
        const string Blz = "10020030", Konto = "1234567890", Tagesgeld = "1234567891", Depot = "1234567892", Empf = "DE27100200301234567891", Iban = "DE54100200301234567890";
        static readonly Type GlobalT = typeof(Connection).Assembly.GetType("Mibelix.Banco.Send.Global");
        static readonly Type ResultT = typeof(Connection).Assembly.GetType("Mibelix.Banco.Send.clsResult");

        /// <summary>The last TAN callback (Art) and the flicker code 011 computes for its HHD challenge.</summary>
        int art;
        string flicker;
        /// <summary>chipTAN USB: the TAN comes from the stand-in reader, as frmTAN.ShowChipTanUsb takes it.</summary>
        bool usbLeser;
        /// <summary>The access's medium: 2 HB_NONE (PIN/TAN), 0 HB_CHIP as 009's ReadChipcard sets it.</summary>
        int medium = 2;

        public SendTests()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            MibelixOption.Serializer = new MibelixSerializer();
            MibelixOption.Serializer.CurUser = new CurrentUser();
        }

        MibelixHbci Engine(string bank, int tanDazu, string verfahren = "920")
        {
            var hb = new MibelixHbci();
            hb.User.BLZOnline = Blz; hb.User.Benutzer = "muster"; hb.User.PIN = "12345"; hb.User.IPAddress = bank; hb.User.HbciVersion = 300;
            hb.User.TANVerfahren = verfahren;
            typeof(HbUser).GetField("Medium").SetValue(hb.User, medium);      // as the program sets the access's medium (an embedded interop enum)
            hb.Callback += (ref int a, ref int iVal, ref string text) =>
            {
                if (a == 15 && usbLeser) { hb.Request[hb.RequestSendNr()].TAN = new Mibelix.Banco.Chipcard.MibelixChipTANUSB(text).TAN; return; }
                if (a != 5 && a != 10 && a != 15) return;
                art = a;
                string start = Regex.Match(text, @"Startcode: (\d{6})").Groups[1].Value;
                if (a != 5)
                {
                    // as frmTAN.SplitChallengeHHD (HHD 1.3): the length of the rest, then start code and data elements, each after its length
                    string hhd = a == 10 ? text.Split('\0')[1] : text;
                    var teile = new List<string>();
                    for (int pos = 2; pos < hhd.Length; pos += 2 + teile.Last().Length)
                        teile.Add(hhd.Substring(pos + 2, int.Parse(hhd.Substring(pos, 2))));
                    start = teile[0];
                    flicker = FlickerCode.Berechne("13", teile[0], teile[1], teile[2], "");
                }
                hb.Request[hb.RequestSendNr()].TAN = ((int.Parse(start) + tanDazu) % 1000000).ToString("000000");
            };
            return hb;
        }

        internal static string NeueBank()
        {
            string datei = Path.GetTempFileName();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BankEngine", "Bank.xml"), datei, true);     // also in ImWpf (shadow copy)
            return datei;
        }

        /// <summary>The user's database (HbLeer.new) with the bank's account as Konto 1.</summary>
        static Connection NeueDb(string konto = Konto)
        {
            Connection db = DbTests.OpenConnection(DbTests.NeueDb());
            RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = 0", db);
            rs.AddNew();
            rs.SetLong("ID", 1);
            rs.SetValue("Kontonummer", konto);
            rs.SetValue("BLZ_Konto", Blz);
            rs.Update();
            return db;
        }

        /// <summary>"Konten abrufen" for Konto 1 (HKSAL + HKKAZ); the statement goes into the database as ResultKAZ writes it.
        /// Returns the balance the bank answered.</summary>
        string Abruf(string bank, Connection db, string konto = Konto)
        {
            var hb = Engine(bank, 0);
            int s = hb.Saldo.SetItSEPA(-1, konto, Blz, "EUR", "", "", "");
            int u = hb.Umsatz.SetItSEPA(-1, konto, Blz, "EUR", "", "", "", false, "20250101", "");
            Assert.True(hb.Send(), hb.Fehler.Text);
            hb.Umsatz.Result(u);
            Assert.True(MibelixWriteToDB.WriteToDatabase(1, hb.Umsatz.MT940(), false, db, (st, p, t) => { }));
            return hb.Request[s].get_Antwort(1).get_Value("Saldo", "Wert");
        }

        /// <summary>Sends one order of the queue (Aufträge ID 1, as pageZahlung writes it) the way clsSendHbci.HbGVAuftrag fills the
        /// engine's buffer (mehr: what it adds for the kind); n is its request number.</summary>
        MibelixHbci Sende(string bank, int tanDazu, string kennung, Action<RenneDor.clsAuftragsDaten> mehr, out int n, string verfahren = "920")
        {
            var hb = Engine(bank, tanDazu, verfahren);
            Assert.True(hb.Init(true), hb.Fehler.Text);
            var d = hb.Auftrag.Daten;
            d.Kennung = kennung;
            d.Name.set_Item(1, "Max Muster");
            d.Konto.Nummer = Konto; d.Konto.BLZ = Blz;
            d.GegenKonto.Nummer = Empf; d.GegenKonto.BLZ = "STDIDEB1XXX";
            d.Betrag.set_Wert("12,50"); d.Betrag.set_Währung("EUR");
            d.GegenName.set_Item(0, "Erika Muster"); d.Vwz.set_Item(0, "Geschenk");
            mehr?.Invoke(d);
            n = hb.Auftrag.SetIt(1, kennung);
            Assert.True(n > 0, hb.Fehler.Text);
            hb.Send();
            return hb;
        }

        /// <summary>Evaluates request n as HbAntwortAuswerten does, through 027's clsResult.RequestAntwortAuswerten.</summary>
        static void Auswerten(MibelixHbci hb, Connection db, int n)
        {
            GlobalT.GetField("Hb").SetValue(null, hb);
            GlobalT.GetField("Db").SetValue(null, db);
            RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE Typ = 0", db);
            ResultT.GetMethod("RequestAntwortAuswerten", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { n, rs });
            rs.Update();                                       // as HbAntwortAuswerten saves the rows after the loop
        }

        static RecordSet Umsaetze(Connection db) => new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 1 ORDER BY BuchungsID", db);
        static string Saldo(Connection db) => new RecordSet("SELECT * FROM Konten WHERE ID = 1", db).GetValue("Saldo");

        /// <summary>After a send 027 clsDb.WriteLogToDb keeps the log for the days that 012's page Online stores (unset: 14).</summary>
        [Fact]
        public void SendLogKeepsTheDaysOfTheOptionsPage()
        {
            Connection db = NeueDb();
            GlobalT.GetField("Db").SetValue(null, db);
            Action schreibe = () => GlobalT.Assembly.GetType("Mibelix.Banco.Send.clsDb").GetMethod("WriteLogToDb").Invoke(null, null);
            Func<string> log = () => (string)GlobalT.Assembly.GetType("Mibelix.Banco.Send.Log").GetMethod("GetLog").Invoke(null, null);
            schreibe();
            Assert.Contains("Tage = 14", log());
            MibelixOption.SetSetting(MibelixOption.mibelixSettings.LogZeitraum, "7");          // as Online.SaveOptions stores "7 Tage"
            schreibe();
            Assert.Contains("Tage = 7", log());
#if !DEBUG
            Assert.Equal(2, new RecordSet("SELECT * FROM Daten WHERE Typ = 3", db).RecordCount);    // written only in a build without DEBUG
#endif
        }

        [Fact]
        public void FetchWritesTheBanksBookingsAndBalanceIntoTheDatabase()
        {
            Connection db = NeueDb();
            Assert.Equal("3035,63", Abruf(NeueBank(), db));
            RecordSet rs = Umsaetze(db);
            Assert.Equal(3, rs.RecordCount);
            Assert.True(rs.Find("Betrag", "-850,00"));
            Assert.Contains("Wohnbau", rs.GetValue("Name"));
            Assert.Equal("3035,63", Saldo(db));
        }

        /// <summary>An HKKAZ fetch from an old date with no end date: clsSendHbci.CheckDatumVon (names MessageBox, so run in ImWpf) takes
        /// the open end as today, so it shows no box and moves the start up to the bank's limit (HIKAZS: 365 days); the bank answers
        /// from there to today, the transfer booked today included.</summary>
        [Fact]
        public void FetchFromAnOldDateWithNoEndDateStartsAtTheBanksLimit() => OptionTests.ImWpf(FetchOhneEnde);

        static void FetchOhneEnde()
        {
            var t = new SendTests();
            string bank = NeueBank();
            t.Sende(bank, 271828, "HKCCS", null, out int n);
            var hb = t.Engine(bank, 0);
            GlobalT.GetField("Hb").SetValue(null, hb);
            object[] a = { "20000101", "" };
            GlobalT.Assembly.GetType("Mibelix.Banco.Send.clsSendHbci").GetMethod("CheckDatumVon", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, a);
            DateTime grenze = DateTime.Today.AddDays(-365);
            Assert.Equal(grenze.ToString("yyyyMMdd"), a[0]);
            int u = hb.Umsatz.SetItSEPA(-1, Konto, Blz, "EUR", "", "", "", false, (string)a[0], "");     // as FillRequests for HKKAZ
            Assert.True(hb.Send(), hb.Fehler.Text);
            hb.Umsatz.Result(u);
            Assert.Matches(":60F:[CD]" + grenze.AddDays(-1).ToString("yyMMdd"), hb.Umsatz.MT940());
            Assert.Contains(new MibelixMT940(hb.Umsatz.MT940()).Umsaetze, x => x.Betrag.Wert == "-12,50");
        }

        [Fact]
        public void TransferWithTheRightTanIsBookedAndShowsInTheNextFetch()
        {
            string bank = NeueBank();
            Connection db = NeueDb();
            Abruf(bank, db);
            Assert.StartsWith("0010", Sende(bank, 271828, "HKCCS", null, out int n).Request[n].Rueckmeldung);
            Assert.Equal("3023,13", Abruf(bank, db));
            RecordSet rs = Umsaetze(db);
            Assert.Equal(4, rs.RecordCount);
            Assert.True(rs.Find("Betrag", "-12,50"));
            Assert.Equal("Erika Muster", rs.GetValue("Name"));
            Assert.Equal("3023,13", Saldo(db));
        }

        [Fact]
        public void QueuedTransferWithAWrongTanIsRefusedStaysQueuedAndIsNotBooked()
        {
            string bank = NeueBank();
            Connection db = NeueDb();
            RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", db);
            rs.AddNew();
            rs.SetLong("ID", 1); rs.SetLong("KontoID", 1); rs.SetLong("Typ", 0); rs.SetValue("Kennung", "HKCCS");
            rs.SetValue("EmpfKonto", Empf); rs.SetValue("EmpfBLZ", "STDIDEB1XXX"); rs.SetValue("Name", "Erika Muster");
            rs.SetValue("Betrag", "12,50"); rs.SetValue("Währung", "EUR"); rs.SetValue("Vwz", "Geschenk");
            rs.Update();

            Auswerten(Sende(bank, 1, "HKCCS", null, out int n), db, n);
            RecordSet auftrag = new RecordSet("SELECT * FROM Aufträge WHERE ID = 1", db);
            Assert.Equal(0, auftrag.GetLong("Typ"));
            Assert.Equal(1, auftrag.GetLong("Flags") & 1);
            Assert.StartsWith("9941", auftrag.GetValue("ErrText"));

            Abruf(bank, db);
            Assert.Equal(3, Umsaetze(db).RecordCount);
            Assert.Equal("3035,63", Saldo(db));
        }

        /// <summary>The first initialisation and every later send run 027 clsParams.HbCheckParamUpdate after the dialog: it keeps
        /// the bank's parameters with the access (BankDaten.BPDVersion, GVs). Its last step, the TAN-method check, names
        /// MibelixOption.MsgBox (WPF) and so stops under Mono with a TypeLoadException.</summary>
        [Fact]
        public void ParameterUpdateAfterTheDialogKeepsTheBanksParametersWithTheAccess()
        {
            Connection db = ParameterUpdate(out _);
            RecordSet rs = new RecordSet("SELECT * FROM BankDaten WHERE ID = 1", db);
            Assert.Equal(4, rs.GetLong("BPDVersion"));
            Assert.Contains("HKCCS", rs.GetValue("GVs"));
        }

        /// <summary>A new user database with bank access 1, the engine's dialog (Sync) and then clsParams.HbCheckParamUpdate without the account list.</summary>
        Connection ParameterUpdate(out MibelixHbci hb)
        {
            Connection db = DbTests.OpenConnection(DbTests.NeueDb());
            hb = Engine(NeueBank(), 0);
            Assert.True(hb.Sync(0), hb.Fehler.Text);
            db.Execute("INSERT INTO BankDaten (ID, Bankleitzahl) VALUES (1, @p0)", Blz);
            GlobalT.GetField("Hb").SetValue(null, hb);
            GlobalT.GetField("Db").SetValue(null, db);
            GlobalT.GetField("HbciAddMedium").SetValue(null, true);     // no account list: its dialog is WPF
            try
            {
                typeof(Connection).Assembly.GetType("Mibelix.Banco.Send.clsParams").GetMethod("HbCheckParamUpdate").Invoke(null, new object[] { 1, true });
            }
            catch (TargetInvocationException ex) when (ex.InnerException is TypeLoadException) { }
            finally { GlobalT.GetField("HbciAddMedium").SetValue(null, false); }
            return db;
        }

        /// <summary>The other payment forms of pageZahlung, filled as HbGVAuftrag fills each: a wrong TAN refuses them and
        /// books nothing, the right one books them (a direct debit as a credit, another currency at the bank's rate).</summary>
        [Theory]
        [InlineData("HKIPZ", "EUR", "-12,50")]
        [InlineData("HKDSE", "EUR", "12,50")]
        [InlineData("HKAUB", "USD", "-11,57")]
        [InlineData("HKAUP", "EUR", "-12,50")]
        [InlineData("HKUMB", "EUR", "-12,50")]
        public void PaymentFormsAreBookedWithTheRightTanAndRefusedWithAWrongOne(string kennung, string waehrung, string gebucht)
        {
            string bank = NeueBank();
            Connection db = NeueDb();
            Action<RenneDor.clsAuftragsDaten> fuelle = d =>
            {
                d.Betrag.set_Währung(waehrung);
                if (kennung == "HKDSE") { d.AusfDatum = DateTime.Today.ToString("yyyyMMdd"); d.MandatsRef = "M-2025-1"; d.GläubigerID = "DE98ZZZ09999999999"; }
                if (kennung.StartsWith("HKAU")) { d.AuftragsId = kennung == "HKAUB" ? "DTAZV" : "pain.001.001.09"; d.GegenKonto.Land = "US"; }
            };
            Assert.StartsWith("9941", Sende(bank, 1, kennung, fuelle, out int n).Request[n].Rueckmeldung);
            Assert.Equal("3035,63", Abruf(bank, db));
            Assert.StartsWith("0010", Sende(bank, 271828, kennung, fuelle, out n).Request[n].Rueckmeldung);
            Abruf(bank, db);
            RecordSet rs = Umsaetze(db);
            Assert.Equal(4, rs.RecordCount);
            Assert.True(rs.Find("Betrag", gebucht));
        }

        /// <summary>Chooses the TAN callback by the bank access's TAN method; for chipTAN the HHD challenge gives the flicker code
        /// of start code, account and amount. The TAN is checked the same way for each.</summary>
        [Theory]
        [InlineData("920", 5)]
        [InlineData("921", 10)]
        [InlineData("922", 15)]
        public void EachTanMethodGetsItsChallengeAndTheSameTanCheck(string verfahren, int erwartet)
        {
            string bank = NeueBank();
            Assert.StartsWith("9941", Sende(bank, 1, "HKCCS", null, out int n, verfahren).Request[n].Rueckmeldung);
            Assert.Equal(erwartet, art);
            Assert.StartsWith("0010", Sende(bank, 271828, "HKCCS", null, out n, verfahren).Request[n].Rueckmeldung);
            Assert.Equal(erwartet == 5 ? null : "11035766410512345678911531322C35309D", flicker);
        }

        /// <summary>chipTAN USB: the card in the reader gives the TAN to the challenge; a card with another secret than the bank
        /// user's gives one the bank refuses.</summary>
        [Fact]
        public void ChipTanUsbReaderGivesTheTanOfItsCard()
        {
            string bank = NeueBank(), karte = Path.Combine(Path.GetDirectoryName(typeof(MibelixHbci).Assembly.Location), "CardReader", "Karte.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(karte));
            usbLeser = true;
            new System.Xml.Linq.XElement("Karte", new System.Xml.Linq.XAttribute("TanGeheimnis", 4711)).Save(karte);
            Assert.StartsWith("9941", Sende(bank, 0, "HKCCS", null, out int n, "922").Request[n].Rueckmeldung);
            new System.Xml.Linq.XElement("Karte", new System.Xml.Linq.XAttribute("TanGeheimnis", 271828)).Save(karte);
            Assert.StartsWith("0010", Sende(bank, 0, "HKCCS", null, out n, "922").Request[n].Rueckmeldung);
            Assert.Single(System.Xml.Linq.XDocument.Load(bank).Descendants("Buchung"), b => (string)b.Attribute("Betrag") == "-12.50");
        }

        /// <summary>A new card in the stand-in reader with records of these users of the bank, written as 004 writes them, and
        /// the access's medium the chip card.</summary>
        Mibelix.Banco.Chipcard.MibelixCardReader ChipKarte(params string[] benutzer)
        {
            File.Delete(Path.Combine(Path.GetDirectoryName(typeof(MibelixHbci).Assembly.Location), "CardReader", "Karte.xml"));
            var reader = new Mibelix.Banco.Chipcard.MibelixCardReader();
            reader.iCard.Connect(reader.iCard.ListReaders()[0], Mibelix.Banco.Chipcard.SHARE.SHARED, Mibelix.Banco.Chipcard.PROTOCOL.Tx);
            reader.Session.pin = "12345";
            foreach (string b in benutzer)
                Assert.Equal(0, reader.Chipcard.CreateUser(new Mibelix.Banco.Chipcard.MibelixUser { Benutzerkennung = b, BankName = "Stand-in Bank", BLZ = Blz, Land = "280" }));
            medium = 0;
            return reader;
        }

        /// <summary>A chip-card access: with a wrong PIN the dialog does not open (clsSendHbci.Send then fills and sends nothing);
        /// with the card's PIN the card signs the transfer, no TAN is asked, and the bank books it.</summary>
        [Fact]
        public void ChipCardTransferIsBookedAfterTheCardsPinWithNoTan()
        {
            string bank = NeueBank();
            ChipKarte("muster");
            var hb = Engine(bank, 0);
            hb.User.PIN = "54321";
            Assert.False(hb.Init(true));
            Assert.StartsWith("2002", hb.Fehler.Text);
            Assert.StartsWith("0010", Sende(bank, 1, "HKCCS", null, out int n).Request[n].Rueckmeldung);
            Assert.Equal(0, art);
            Assert.Single(XDocument.Load(bank).Descendants("Buchung"), b => (string)b.Attribute("Betrag") == "-12.50");
        }

        /// <summary>004 deleted record 1 of the card while the user stands in record 2: the engine finds the user's record, so the
        /// first initialisation and a fetch go through.</summary>
        [Fact]
        public void ChipCardUserInTheSecondRecordSetsUpAndFetches()
        {
            string bank = NeueBank();
            Assert.Equal(0, ChipKarte("andere", "muster").Chipcard.DeleteUser(new Mibelix.Banco.Chipcard.MibelixUser { UserInd = 1 }));
            var hb = Engine(bank, 0);
            Assert.True(hb.Sync(0), hb.Fehler.Text);
            Assert.Equal("3035,63", Abruf(bank, NeueDb()));
        }

        [Fact]
        public void StandingOrderIsHeldByTheBankFetchedChangedAndDeleted()
        {
            string bank = NeueBank();
            Connection db = NeueDb();
            Action<RenneDor.clsAuftragsDaten> da = d => { d.ErstmalsAusf = "20270101"; d.ZeitEinheit = "M"; d.Turnus = "1"; d.AusfTag = "1"; };
            RecordSet Bestand()
            {
                var hb = Engine(bank, 0);
                int b = hb.Bestand.SetGVSEPABestand("HKCDB", -1, false, "", "", Konto + ":" + Blz);
                Assert.True(hb.Send(), hb.Fehler.Text);
                Auswerten(hb, db, b);
                return new RecordSet("SELECT * FROM Bestand WHERE KontoID = 1 AND Kennung = 'HICDB'", db);
            }
            Assert.StartsWith("9941", Sende(bank, 1, "HKCDE", da, out int n).Request[n].Rueckmeldung);
            Assert.Equal(1, Bestand().RecordCount);
            Assert.StartsWith("0010", Sende(bank, 271828, "HKCDE", da, out n).Request[n].Rueckmeldung);
            RecordSet rs = Bestand();
            Assert.Equal(2, rs.RecordCount);
            Assert.True(rs.Find("Name", "Erika Muster"));
            Assert.Equal(new[] { "12,50", Empf, "20270101", "M", "Geschenk" }, new[] { "Betrag", "EmpfKonto", "Erstmals", "ZeitEinheit", "VWZ" }.Select(rs.GetValue));
            string id = rs.GetValue("AuftragsID");

            // the change (HKCDN with the held order's AuftragsID, as pageZahlung writes it) and the deletion (HKCDL, as AddGV_HKCDL copies it)
            Sende(bank, 271828, "HKCDN", d => { da(d); d.AuftragsId = id; d.Betrag.set_Wert("20,00"); }, out n);
            rs = Bestand();
            Assert.True(rs.Find("AuftragsID", id));
            Assert.Equal("20,00", rs.GetValue("Betrag"));
            Assert.StartsWith("0010", Sende(bank, 271828, "HKCDL", d => d.AuftragsId = id, out n).Request[n].Rueckmeldung);
            rs = Bestand();
            Assert.Equal(1, rs.RecordCount);
            Assert.False(rs.Find("AuftragsID", id));
            Assert.StartsWith("9120", Sende(bank, 271828, "HKCDL", d => d.AuftragsId = id, out n).Request[n].Rueckmeldung);
            Assert.Equal("3035,63", Abruf(bank, db));
        }

        /// <summary>A batch order of two items, filled as clsSammel.HbGVSammelauftrag fills the engine: each item into Hb.Auftrag.Daten and
        /// Sammel.Add, then the header (account, sum, count, date) and Sammel.SetIt.</summary>
        MibelixHbci SendeSammel(string bank, int tanDazu, string kennung, string ausfDatum, out int n)
        {
            var hb = Engine(bank, tanDazu);
            Assert.True(hb.Init(true), hb.Fehler.Text);
            foreach (var (iban, betrag) in new[] { (Empf, "12,50"), ("DE02120300000000202051", "7,50") })
            {
                var d = hb.Auftrag.Daten;
                d.Name[1] = "Max Muster"; d.Konto.Nummer = Konto; d.Konto.BLZ = Blz; d.Kennung = kennung;
                d.GegenKonto.Nummer = iban; d.GegenKonto.BLZ = "STDIDEB1XXX"; d.Betrag.Wert = betrag; d.GegenName[1] = "Erika Muster"; d.Vwz[0] = "Rechnung";
                hb.Auftrag.Sammel.Add(ref kennung);
            }
            var h = hb.Auftrag.Sammel.Auftrag;
            h.Konto.Nummer = Konto; h.Konto.BLZ = Blz; h.Betrag.Wert = "20,00"; h.Turnus = "2"; h.Kennung = kennung; h.AusfDatum = ausfDatum; h.Sammel = true;
            n = hb.Auftrag.Sammel.SetIt(1, ref kennung);
            Assert.True(n > 0, hb.Fehler.Text);
            hb.Send();
            return hb;
        }

        /// <summary>Batch orders of pagesammelauftraege: HKCCM is booked item by item with the right TAN, not at all with a wrong one;
        /// HKDME with a later date is held, listed by HKDMB into Sammelaufträge (where FrmSammelBestand reads them) and deleted by
        /// HKDML (filled as HbGVAuftrag fills it from the row SammelBestandLoeschen writes), which FillRequests follows with HKDMB.</summary>
        [Fact]
        public void BatchOrdersAreBookedOrHeldListedAndDeleted()
        {
            string bank = NeueBank();
            Connection db = NeueDb();
            Assert.StartsWith("9941", SendeSammel(bank, 1, "HKCCM", "", out int n).Request[n].Rueckmeldung);
            Assert.Equal("3035,63", Abruf(bank, db));
            Assert.StartsWith("0010", SendeSammel(bank, 271828, "HKCCM", "", out n).Request[n].Rueckmeldung);
            Assert.Equal("3015,63", Abruf(bank, db));
            Assert.True(Umsaetze(db).Find("Betrag", "-7,50"));

            Assert.StartsWith("0010", SendeSammel(bank, 271828, "HKDME", "20270105", out n).Request[n].Rueckmeldung);
            RecordSet Gehalten(string auftragsId)
            {
                var hb = Engine(bank, 271828);
                Assert.True(hb.Init(true), hb.Fehler.Text);
                if (auftragsId != null)
                {
                    var d = hb.Auftrag.Daten;
                    d.Konto.Nummer = Konto; d.Konto.BLZ = Blz; d.AuftragsId = auftragsId; d.Betrag.Wert = "20,00"; d.Turnus = "2";
                    hb.Auftrag.SetIt(1, "HKDML");
                }
                int b = hb.Bestand.SetGVSEPABestand("HKDMB", -1, true, Iban, "", "");
                Assert.True(hb.Send(), hb.Fehler.Text);
                Auswerten(hb, db, b);
                return new RecordSet("SELECT * FROM Sammelaufträge WHERE KontoID = 1 AND Typ = " + (int)mibelixKontoTyp.atMaster, db);
            }
            RecordSet rs = Gehalten(null);
            Assert.Equal(new[] { "HIDMB", "2", "20,00", "20270105" }, new[] { "Kennung", "Anzahl", "Betrag", "AusfDatum" }.Select(rs.GetValue));
            Assert.Equal(0, Gehalten(rs.GetValue("AuftragsID")).RecordCount);
            Assert.Equal("3015,63", Abruf(bank, db));
        }

        /// <summary>Scheduled orders of pageZahlung (filled as HbGVAuftrag does): HKCSE with a later date is held, listed by HKCSB into
        /// Bestand, changed by HKCSA and booked when its date has come; a B2B direct debit (HKBSE) is held like HKDSE, listed by HKDBS
        /// and deleted by HKDSL.</summary>
        [Fact]
        public void ScheduledOrdersAreHeldListedChangedAndBookedOnTheirDate()
        {
            string bank = NeueBank();
            Connection db = NeueDb();
            RecordSet Bestand(string kennung, string antwort)
            {
                var hb = Engine(bank, 0);
                int b = hb.Bestand.SetGVSEPABestand(kennung, -1, false, Iban, "", kennung == "HKCSB" ? Konto + ":" + Blz : "");
                Assert.True(hb.Send(), hb.Fehler.Text);
                Auswerten(hb, db, b);
                return new RecordSet("SELECT * FROM Bestand WHERE KontoID = 1 AND Kennung = @p0", db, antwort);
            }
            Assert.StartsWith("0010", Sende(bank, 271828, "HKCSE", d => d.AusfDatum = "20270101", out int n).Request[n].Rueckmeldung);
            RecordSet rs = Bestand("HKCSB", "HICSB");
            Assert.Equal(new[] { "12,50", Empf, "Erika Muster", "20270101" }, new[] { "Betrag", "EmpfKonto", "Name", "AusfDatum" }.Select(rs.GetValue));
            string id = rs.GetValue("AuftragsID");
            Sende(bank, 271828, "HKCSA", d => { d.AuftragsId = id; d.AusfDatum = "20270202"; d.Betrag.set_Wert("20,00"); }, out n);
            rs = Bestand("HKCSB", "HICSB");
            Assert.Equal(new[] { id, "20,00", "20270202" }, new[] { "AuftragsID", "Betrag", "AusfDatum" }.Select(rs.GetValue));
            Assert.Equal("3035,63", Abruf(bank, db));
            File.WriteAllText(bank, File.ReadAllText(bank).Replace("20270202", DateTime.Today.ToString("yyyyMMdd")));    // its date has come
            Assert.Equal("3015,63", Abruf(bank, db));
            Assert.Equal(0, Bestand("HKCSB", "HICSB").RecordCount);

            Sende(bank, 271828, "HKBSE", d => { d.AusfDatum = "20270101"; d.MandatsRef = "M-2025-1"; }, out n);
            id = Bestand("HKDBS", "HIDBS").GetValue("AuftragsID");
            Assert.StartsWith("0010", Sende(bank, 271828, "HKDSL", d => d.AuftragsId = id, out n).Request[n].Rueckmeldung);
            Assert.Equal(0, Bestand("HKDBS", "HIDBS").RecordCount);
        }

        /// <summary>"Lastschrift online widersprechen" in the bookings grid: the bank's direct debit is fetched with GV code 105, for which the
        /// grid offers HKDSW; for 005 (a pre-SEPA debit, as an older fetch kept it) it offers HKLSW, each when the bank's parameters (written
        /// at the dialog, loaded as the grid loads them) list it. pageUmsaetze.PopupClick queues the order by clsGVs.AddGV_HKDSW/AddGV_HKLSW
        /// and FillRequests hands it to FillHKDSW/FillHKLSW; both name WPF, so the row is written here as AddGV writes it and the Fill is
        /// called here. The bank books the debit back.</summary>
        [Theory]
        [InlineData("105", "HKDSW")]
        [InlineData("005", "HKLSW")]
        public void DebitObjectionFromTheGridIsSentAndBookedBack(string gvCode, string kennung)
        {
            string bank = NeueBank(), dir = Path.Combine(Path.GetTempPath(), "bpd" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            typeof(MibelixOption).GetField("mPaths", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new MibelixPaths { CurUser = dir });
            Connection db = NeueDb();
            Abruf(bank, db);
            RecordSet rs = Umsaetze(db);
            Assert.True(rs.Find("Betrag", "-64,37"));
            Assert.Equal("105", rs.GetValue("GVCode"));
            db.Execute("UPDATE Umsätze SET GVCode = @p0 WHERE ID = @p1", gvCode, rs.GetLong("ID"));      // the booking the grid shows the menu on
            db.Execute("INSERT INTO Aufträge (ID, KontoID, Typ, Status, Kennung, AusfDatum, Betrag, Währung, EmpfKonto, EmpfBLZ, Name, Memo) " +
                "SELECT 1, KontoID, 0, 5, @p0, Buchungsdatum, substr(Betrag, 2), Währung, KontoNummer, BLZ_Konto, Name, Primanota FROM Umsätze WHERE ID = @p1", kennung, rs.GetLong("ID"));
            db.Execute("UPDATE Konten SET Nr = 1");

            Directory.CreateDirectory(dir);
            var hb = Engine(bank, 271828);
            hb.User.PathAppData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PfadAppData);     // as Global.InitHb
            Assert.True(hb.Init(true), hb.Fehler.Text);
            var bpd = new MibelixBPD();     // loaded as IsOfflineKonto loads the grid's Global.BPD (that class holds WPF fields)
            Assert.True(bpd.Load(Blz, 300, MibelixOption.GetSetting(MibelixOption.mibelixSettings.localhbci), true, false) && bpd.GVs.IsAllowed(kennung));
            GlobalT.GetField("Hb").SetValue(null, hb);
            GlobalT.GetField("Konten").SetValue(null, new MibelixKonten(db));
            int n = (int)GlobalT.Assembly.GetType("Mibelix.Banco.Send.clsSendHbci").GetMethod("Fill" + kennung, BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { 0, 1, new RecordSet("SELECT * FROM Aufträge WHERE Typ = 0 AND Status = 5", db) });
            hb.Send();
            Assert.StartsWith("0010", hb.Request[n].Rueckmeldung);
            Assert.Equal("3100,00", Abruf(bank, db));
            Assert.True(Umsaetze(db).Find("Betrag", "64,37"));
        }

        /// <summary>"Kontoauszug holen" (HKEKA with the list HKKAU, as FillRequests queues them), then the listed one by its number.</summary>
        [Fact]
        public void StatementsAreListedAndFetchedIntoTheDatabase()
        {
            string bank = NeueBank();
            Connection db = NeueDb(Tagesgeld);
            MibelixHbci Hole(string nr, string jahr, out int eka, out int kau)
            {
                var hb = Engine(bank, 0);
                hb.Auszug.Konto.Nummer = Tagesgeld; hb.Auszug.Konto.BLZ = Blz;
                eka = hb.Auszug.SetEKA(-1, nr, jahr);
                kau = nr == "0" ? hb.Auszug.SetKAU(-1) : 0;
                Assert.True(hb.Send(), hb.Fehler.Text);
                Auswerten(hb, db, eka);
                if (kau > 0) Auswerten(hb, db, kau);
                return hb;
            }
            Hole("0", "", out int e, out int k);
            RecordSet rs = new RecordSet("SELECT * FROM Auszüge WHERE KontoID = 1 ORDER BY Jahr, AuszugsNummer", db);
            Assert.Equal(2, rs.RecordCount);
            Assert.Equal(new[] { "2025", "1", "1", "1" }, new[] { "Jahr", "AuszugsNummer", "InDb", "Format" }.Select(rs.GetValue));
            var mt940 = new MibelixMT940(rs.GetValue("Auszug"));
            Assert.Equal("3,12", mt940.Umsaetze.Single().Betrag.Wert);
            rs.MoveNext();
            Assert.Equal("2", rs.GetValue("AuszugsNummer"));
            Assert.Equal("", rs.GetValue("AuszugName"));        // listed, not yet fetched

            Hole("2", "2025", out e, out k);
            rs = new RecordSet("SELECT * FROM Auszüge WHERE KontoID = 1 AND AuszugsNummer = 2", db);
            Assert.Equal("2,85", new MibelixMT940(rs.GetValue("Auszug")).Umsaetze.Single().Betrag.Wert);
            Assert.StartsWith("3010", Hole("0", "", out e, out k).Request[e].Rueckmeldung);
            Assert.Equal(2, new RecordSet("SELECT * FROM Auszüge", db).RecordCount);
        }

        /// <summary>The payment files awaiting release (HKBAZ, as ResultBAZ reads them); one released (HKZDF, the file's data as
        /// SetZahlDatei fills them) is booked, one deleted (HKZDL) is gone.</summary>
        [Fact]
        public void PaymentFilesAreListedReleasedAndDeleted()
        {
            string bank = NeueBank();
            Connection db = NeueDb();
            string uk = "";
            var hb = Engine(bank, 0);
            int n = hb.ZahlVerkehr.GetBestand(-1, Konto, Blz, ref uk, "", "");
            Assert.True(hb.Send(), hb.Fehler.Text);
            Assert.True(hb.ZahlVerkehr.ResultBestand(n));
            Assert.Equal(2, hb.ZahlVerkehr.Count);
            clsZVDaten gut = hb.ZahlVerkehr[1], last = hb.ZahlVerkehr[2];
            Assert.Equal(new object[] { true, 2, "609,90" }, new object[] { gut.Gutschrift, gut.AnzahlSaetze, gut.Betragssumme.get_Wert() });

            hb = Engine(bank, 271828);
            Assert.True(hb.Init(true), hb.Fehler.Text);
            foreach (var z in new[] { gut, last })
            {
                hb.ZahlVerkehr.Datei.Konto.Nummer = Konto; hb.ZahlVerkehr.Datei.Konto.BLZ = Blz;
                hb.ZahlVerkehr.Datei.AuftragsID = z.AuftragsID; hb.ZahlVerkehr.Datei.Betragssumme.set_Wert(z.Betragssumme.get_Wert());
                if (z == gut) hb.ZahlVerkehr.Freigabe(1); else hb.ZahlVerkehr.Loeschen(2);
            }
            Assert.True(hb.Send(), hb.Fehler.Text);
            Assert.Equal("2425,73", Abruf(bank, db));
            Assert.True(Umsaetze(db).Find("Betrag", "-420,00"));

            hb = Engine(bank, 0);
            n = hb.ZahlVerkehr.GetBestand(-1, Konto, Blz, ref uk, "", "");
            hb.Send();
            Assert.True(hb.ZahlVerkehr.ResultBestand(n));
            Assert.Equal(0, hb.ZahlVerkehr.Count);
        }

        /// <summary>A purchase "Billigst" with no exchange and a sale "Limit" 190,00 at the second of the bank's exchanges (XFRA, read from HIWPOS as the page reads it), with the values pageDepotKauf's FillMT502Data
        /// gives (the page cannot load under Mono) and the MT502 of 037, queued by 036 clsDepot.HKWPO, are the rows 027's send query finds;
        /// filled as FillRequests does they are booked, 027 clsResult.RequestAntwortAuswerten (ResultWPO) writes their order-book rows;
        /// then the holdings of HKWPD as ResultWPD writes them and the settlement account.</summary>
        [Fact]
        public void DepotOrderIsBookedAndTheHoldingsAreFetched() => OptionTests.ImWpf(DepotOrder);     // HKWPO and SetAuftragAsSent name WPF's MessageBox

        static void DepotOrder()
        {
            var t = new SendTests();
            string bank = NeueBank();
            Connection db = NeueDb(Depot);
            Type user = typeof(Mibelix.Banco.Exe.clsDepot).Assembly.GetType("Mibelix.Banco.Exe.User");
            user.GetField("Db").SetValue(null, db);
            user.GetField("AktivKontoId").SetValue(null, 1);
            string dir = Path.Combine(Path.GetTempPath(), "bpd" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var hb = t.Engine(bank, 271828);
            hb.User.PathAppData = dir;     // as Global.InitHb; pageDepotKauf loads the BPD from there (Global.PathAppData)
            Assert.True(hb.Init(true), hb.Fehler.Text);
            var bpd = new MibelixBPD();     // read as FillBoerseCombo, FillGueltigkeitCombo and FillSonderCombo read it
            Assert.True(bpd.Load(Blz, 300, dir, false, false));
            string[] mboerse = bpd.GetValue("HIWPOS", Elements.DepotAuftragsparameter, SubElements.Handelsplätze).Split(';');
            Assert.Equal(new[] { "XETRA", "Frankfurt", "Stuttgart", "Tradegate" }, mboerse.Select(Mibelix.Banco.Exe.clsDepot.GetBoerseBezeichnung));
            Assert.Equal(new[] { "GDAY", "GTMO", "GTCA", "GTHD" }, bpd.GetValue("HIWPOS", Elements.DepotAuftragsparameter, SubElements.Limittypen).Split(':'));
            Assert.Equal(new[] { "ALNO", "CARE", "ICEB", "XBST" }, bpd.GetValue("HIWPOS", Elements.DepotAuftragsparameter, SubElements.Sonderbedingungen).Split(':'));
            foreach (var (kauf, isin, wkn, name, anzahl, boerse, limit) in new[] {
                (true, "IE00B4L5Y983", "A0RPWH", "iShares Core MSCI World UCITS ETF", "10", "FREE", ""), (false, "DE0007164600", "716460", "SAP SE", "5", mboerse[1], "190,00") })
            {
                var order = new MibelixMT502 { Buy = kauf, ISIN = isin, WKN = wkn, WPName = name, Anzahl = anzahl, AnzahlTyp = "UNIT", Kaufpreis = "", Boerse = boerse,
                    LimitArt = "MAKT", KursArt = "AUCT", SonderBed = "", LimitGuelt = "", LimitDatum = "", Fon = "" };
                if (limit != "") { order.LimitArt = "LMTO"; order.LimitPreis.Wert = limit; order.LimitPreis.Datum = "LIMI"; order.LimitPreis.Waehrung = "EUR"; }
                order.DepotKonto.Nummer = Depot; order.DepotKonto.BLZ = Blz;
                order.Geldzahlung.Nummer = Konto; order.Geldzahlung.BLZ = Blz;
                Assert.True(Mibelix.Banco.Exe.clsDepot.HKWPO(order.GenerateMT502(3), false, 0, order));     // the layout of the bank's HIWPOS version
            }
            var n = new List<int>();
            for (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE Typ = 0 And Status = 5", db); !rs.EOF; rs.MoveNext())
            {
                hb.Depot.Daten.Konto.Nummer = Depot; hb.Depot.Daten.Konto.BLZ = Blz;
                hb.Depot.Daten.GegenKonto.Nummer = rs.GetValue("EmpfKonto"); hb.Depot.Daten.GegenKonto.BLZ = rs.GetValue("EmpfBLZ");
                n.Add(hb.Depot.SetWPO(rs.GetLong("ID"), rs.GetValue("Memo")));
            }
            Assert.Equal(2, n.Count);
            Assert.True(hb.Send(), hb.Fehler.Text);
            n.ForEach(i => Auswerten(hb, db, i));
            RecordSet rsOrder = new RecordSet("SELECT * FROM DepotOrder WHERE KontoID = 1 ORDER BY ID", db);
            string heute = MibelixProcs.TodayHbci();
            string Orderbuch() => string.Join("|", new[] { "Kauf", "ISIN", "WKN", "WPName", "LimitArt", "LimitMenge", "Boerse", "Datum", "Status" }.Select(rsOrder.GetValue));
            Assert.Equal("1|IE00B4L5Y983|||MAKT||FREE|" + heute + "|6", Orderbuch());
            rsOrder.MoveNext();
            Assert.Equal("0|DE0007164600|||LMTO|190,00|XFRA|" + heute + "|6", Orderbuch());

            hb = t.Engine(bank, 0);
            int wpd = hb.Depot.SetWPD(-1, Depot, Blz, "");
            Assert.True(hb.Send(), hb.Fehler.Text);
            Assert.True(hb.Depot.ResultWPD(wpd));
            Assert.Equal(2, hb.Depot.Count);
            hb.Parser.Depot.WriteToDatabase(1, db);
            RecordSet rsDepot = new RecordSet("SELECT * FROM Depot WHERE KontoID = 1 ORDER BY ISIN", db);
            Assert.Equal(new[] { "5", "SAP SE", "235,50", "1177,50" }, new[] { "Anzahl", "WPName", "KursPreis", "Saldo" }.Select(rsDepot.GetValue));
            rsDepot.MoveNext();
            Assert.Equal(new[] { "10", "982,00" }, new[] { "Anzahl", "Saldo" }.Select(rsDepot.GetValue));
            Assert.Equal("3231,13", t.Abruf(bank, NeueDb()));
        }

        /// <summary>The holdings of HKWPD, as ResultWPD writes them, set the balance of the depot account (Konten, KontoTyp 4) and leave the holding's own.</summary>
        [Fact]
        public void FetchedHoldingsSetTheDepotAccountsBalance()
        {
            Connection db = NeueDb(Depot);
            db.Execute("UPDATE Konten SET KontoTyp = 4 WHERE ID = 1");
            var hb = Engine(NeueBank(), 0);
            int wpd = hb.Depot.SetWPD(-1, Depot, Blz, "");
            Assert.True(hb.Send(), hb.Fehler.Text);
            Assert.True(hb.Depot.ResultWPD(wpd));
            hb.Parser.Depot.WriteToDatabase(1, db);
            Assert.Equal(new[] { "2355,00", MibelixProcs.TodayHbci(), "EUR" }, new[] { "Saldo", "SaldoDatum", "KontoWährung" }.Select(new RecordSet("SELECT * FROM Konten WHERE ID = 1", db).GetValue));
            Assert.Equal("2355,00", new RecordSet("SELECT * FROM Depot WHERE KontoID = 1", db).GetValue("Saldo"));
        }

        /// <summary>A holding with two sub-balances, as a bank's MT535 gives them, fetched twice: the holding's row (Typ 0) and one row
        /// per sub-balance (Typ 1) under it, with their own amounts.</summary>
        [Fact]
        public void SubBalancesOfAHoldingGetTheirOwnRows()
        {
            Connection db = NeueDb(Depot);
            var dep = new MibelixDepot { Saldo = "2355,00", Waehrung = "EUR" };
            var sap = new MibelixDepotdaten { WKN = "716460", ISIN = "DE0007164600", WPName = "SAP SE", strAnzahl = "10", Saldo = "2355,00", Waehrung = "EUR" };
            sap.Add(new MibelixUntersaldo { Qualifier = "AVAI", Anzahl = "6", Betrag = "1413,00", Waehrung = "EUR" });
            sap.Add(new MibelixUntersaldo { Qualifier = "NAVL", Anzahl = "4", Betrag = "942,00", Waehrung = "EUR" });
            dep.Add(sap);
            dep.WriteToDatabase(1, db);
            dep.WriteToDatabase(1, db);
            var rs = new RecordSet("SELECT * FROM Depot WHERE KontoID = 1 ORDER BY Nr, Typ", db);
            var zeilen = new List<string>();
            for (; !rs.EOF; rs.MoveNext()) zeilen.Add(string.Join("|", new[] { "Typ", "WKN", "Qualifier", "Anzahl", "Saldo" }.Select(rs.GetValue)));
            Assert.Equal(new[] { "0|716460|AVAI|10|2355,00", "1|716460|AVAI|6|1413,00", "1|716460|NAVL|4|942,00" }, zeilen);
        }

        /// <summary>The statement as PDF (HKEKP, as AddGV_AuszugAbruf queues it when PDF is chosen) goes into Auszüge as ResultEKA writes it;
        /// the bookings as camt.052 (HKCAZ, which FillRequests prefers when offered) are written as ResultCAZ does, a future one pending.</summary>
        [Fact]
        public void PdfStatementAndCamtBookingsLandInTheDatabase()
        {
            string bank = NeueBank();
            Connection db = NeueDb();
            Sende(bank, 271828, "HKCCS", d => d.AusfDatum = DateTime.Today.AddDays(3).ToString("yyyyMMdd"), out int n);
            var hb = Engine(bank, 0);
            hb.Auszug.Konto.Nummer = Konto; hb.Auszug.Konto.BLZ = Blz;
            int ekp = hb.Auszug.SetEKP(-1, "0", "");
            int caz = hb.Umsatz.SetItSEPA(-1, Konto, Blz, "EUR", "", "", "", true, "20250101", "");
            Assert.True(hb.Send(), hb.Fehler.Text);
            Auswerten(hb, db, ekp);
            RecordSet rs = new RecordSet("SELECT * FROM Auszüge WHERE KontoID = 1", db);
            Assert.Equal(new[] { "2025", "1", "3", "Auszug_2025_1.pdf" }, new[] { "Jahr", "AuszugsNummer", "Format", "AuszugName" }.Select(rs.GetValue));
            string pdf = Encoding.GetEncoding(28591).GetString(Convert.FromBase64String(rs.GetValue("Auszug")));
            Assert.StartsWith("%PDF-1.4", pdf);
            Assert.Contains("-850,00  Wohnbau eG  Miete Januar", pdf);

            hb.Umsatz.ResultCamt(caz, true);
            Assert.True(MibelixWriteToDB.WriteToDatabase(1, hb.Umsatz.MT940(), true, db, (st, p, t) => { }));
            rs = Umsaetze(db);
            Assert.Equal(3, rs.RecordCount);
            Assert.True(rs.Find("Betrag", "-850,00"));
            Assert.Equal(new[] { "Wohnbau eG", "DE12500105170648489890", "Miete Januar" }, new[] { "Name", "KontoNummer", "Vwz" }.Select(rs.GetValue));
            Assert.Equal("105", rs.Find("Betrag", "-64,37") ? rs.GetValue("GVCode") : "");     // the direct debit
            Assert.Equal("3035,63", Saldo(db));
            hb.Umsatz.ResultCamt(caz, false);
            Assert.Equal("-12,50", new MibelixCAMT(hb.Umsatz.MT940()).Umsaetze.Single().Betrag.Wert);
        }

        /// <summary>"Handy aufladen" (HKPPD, filled as FillHKPPD) and "Nachricht an die Bank" (HKKDM, as FillHKKDM): a wrong TAN refuses them,
        /// the right one books the top-up and keeps the message at the bank.</summary>
        [Fact]
        public void PrepaidTopUpIsBookedAndTheMessageKeptAtTheBank()
        {
            string bank = NeueBank();
            Action<RenneDor.clsAuftragsDaten> handy = d => { d.GegenKonto.Nummer = "01701234567"; d.GegenKonto.BLZ = "2"; d.Betrag.set_Wert("15,00"); };
            Action<RenneDor.clsAuftragsDaten> nachricht = d => { d.Name.set_Item(1, "Adresse"); d.Vwz.set_Item(1, "Neue Anschrift: Weg 1"); d.GegenKonto.Nummer = ""; };
            foreach (var (kennung, fuelle) in new[] { ("HKPPD", handy), ("HKKDM", nachricht) })
            {
                Assert.StartsWith("9941", Sende(bank, 1, kennung, fuelle, out int n).Request[n].Rueckmeldung);
                Assert.StartsWith("0010", Sende(bank, 271828, kennung, fuelle, out n).Request[n].Rueckmeldung);
            }
            Connection db = NeueDb();
            Assert.Equal("3020,63", Abruf(bank, db));
            Assert.True(Umsaetze(db).Find("Betrag", "-15,00"));
            Assert.Equal("Neue Anschrift: Weg 1", (string)XDocument.Load(bank).Descendants("Nachricht").Single().Attribute("Text"));
        }

        /// <summary>The queries of pageDepotKauf's menu (master data HKWSD, search HKWPR, prices HKWPK), queued as Abfrage_Stamm, Abfrage and
        /// Abfrage_Kurs write them (the page cannot load under Mono), are the rows 027 clsSendHbci.FillRequests sends, filled as it does; the
        /// answers carry the elements 027 clsResult.ResultWSD, ResultWPR and ResultWPK show (they name MibelixOption.MsgBox, WPF).</summary>
        [Fact]
        public void DepotPageQueriesAreSentAndAnswered()
        {
            Connection db = NeueDb(Depot);
            db.Execute("INSERT INTO Aufträge (ID, Status, Typ, KontoID, Memo, Turnus, Kennung) VALUES (1, 5, 0, 1, 'IE00B4L5Y983', 1, 'HKWSD')");
            db.Execute("INSERT INTO Aufträge (ID, Status, Typ, KontoID, Memo, Kennung) VALUES (2, 5, 0, 1, 'msci', 'HKWPR')");
            db.Execute("INSERT INTO Aufträge (ID, Status, Typ, KontoID, Memo, Turnus, Kennung) VALUES (3, 5, 0, 1, '716460', 2, 'HKWPK')");
            var hb = Engine(NeueBank(), 0);
            var n = new Dictionary<string, int>();
            for (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE Typ = 0 And Status = 5", db); !rs.EOF; rs.MoveNext())
            {
                string k = rs.GetValue("Kennung"), memo = rs.GetValue("Memo");
                hb.Depot.Daten.Konto.Nummer = Depot; hb.Depot.Daten.Konto.BLZ = Blz;
                hb.Depot.Daten.Turnus = rs.GetLong("Turnus").ToString();
                n[k] = k == "HKWSD" ? hb.Depot.SetWSD(rs.GetLong("ID"), rs.GetLong("Turnus"), memo) : k == "HKWPR" ? hb.Depot.SetWPR(rs.GetLong("ID"), memo) : hb.Depot.SetWPK(rs.GetLong("ID"), memo);
            }
            Assert.Equal(3, n.Count);
            Assert.True(hb.Send(), hb.Fehler.Text);
            DrateNia.clsSegment stamm = hb.Request[n["HKWSD"]].get_Antwort(1), such = hb.Request[n["HKWPR"]].get_Antwort(1), kurs = hb.Request[n["HKWPK"]].get_Antwort(1);
            Assert.Equal(new[] { "iShares Core MSCI World UCITS ETF", "Fonds" }, new[] { stamm.get_Value("WPBezeichnung"), stamm.get_Value("WPArttext") });
            Assert.Equal(new[] { "iShares Core MSCI World UCITS ETF", "IE00B4L5Y983" }, new[] { such.get_Value("WPBezeichnung"), such.get_Value("WPReferenz") });
            Assert.Equal(new[] { "SAP SE", "XETR", "235,50" }, new[] { kurs.get_Value("WPBezeichnung"), kurs.get_Value("Boersenplatz"), kurs.get_Value("Letzterkurs", "Kurs") });
        }

        /// <summary>A new access takes the accounts of the bank's parameters and files each by its transactions (027 clsParams.HbNeueUPD,
        /// which names MibelixOption.MsgBox (WPF) and cannot load under Mono: its rule is applied here): the depot (HKWPD without HKKAZ/HKCAZ)
        /// as KontoTyp 4, giro and savings accounts as 1. A depot transaction is refused for a giro account.</summary>
        [Fact]
        public void NewAccessFilesGiroAndDepotAccountsAsTheirOwnTypes()
        {
            var hb = Engine(NeueBank(), 0);
            Assert.True(hb.Sync(0), hb.Fehler.Text);
            string Typ(EinKonto k) => !k.GVs.Contains("HKWPD") ? "1" : k.GVs.Contains("HKKAZ") || k.GVs.Contains("HKCAZ") ? "5" : "4";
            Assert.Equal(new[] { "1", "1", "4" }, Enumerable.Range(1, hb.Parameter.Konto.Count).Select(i => Typ(hb.Parameter.Konto[i])));
            Assert.Contains("HKWPO", hb.Parameter.Konto[3].GVs);
            Assert.Contains("HKCCS", hb.Parameter.Konto[1].GVs);
            int n = hb.Depot.SetWPD(-1, Konto, Blz, "");
            hb.Send();
            Assert.StartsWith("9010", hb.Request[n].Rueckmeldung);
        }

        /// <summary>After a new access each account offers only its own transactions: 027 clsParams.HbNeueUPD stores each account's list
        /// and the engine's NurErlaubteGVs with it (its steps here: it cannot load under Mono), HbCheckParamUpdate the bank's list, and
        /// MibelixKonten keeps the account's list instead of the bank's.</summary>
        [Fact]
        public void NewAccessOffersEachAccountOnlyItsOwnTransactions()
        {
            Connection db = ParameterUpdate(out MibelixHbci hb);
            RecordSet rs = new RecordSet("SELECT * FROM Konten", db);
            for (int i = 1; i <= hb.Parameter.Konto.Count; i++)
            {
                rs.AddNew();
                rs.SetLong("ID", i); rs.SetLong("Nr", i); rs.SetLong("BankID", 1); rs.SetValue("KontoNummer", hb.Parameter.Konto[i].Nummer);
                rs.SetValue("GVs", hb.Parameter.Konto[i].GVs);
                rs.SetBool("NurErlaubteGVs", hb.Parameter.NurErlaubteGVs);
            }
            rs.Update();
            var konten = new MibelixKonten(db);
            string[] wp = { "HKWPD", "HKWPO", "HKWPK", "HKWPR", "HKWSD" };
            Assert.Equal(wp, konten.ItemByID(3).GVs.Split(';'));
            Assert.True(konten.ItemByID(1).GVErlaubt("HKCCS"));
            Assert.DoesNotContain(wp, konten.ItemByID(1).GVErlaubt);
        }

        /// <summary>The bank's order identification reaches Bestand: a scheduled transfer (HKCSE), a direct debit (HKDSE) and a standing order
        /// (HKCDE), each evaluated by 027 clsResult.ResultBestand after the evaluation read its request, get it; a change (HKCDN) keeps it.</summary>
        [Fact]
        public void HeldOrdersKeepTheBanksOrderIdInBestand()
        {
            string bank = NeueBank();
            Connection db = NeueDb();
            Action<RenneDor.clsAuftragsDaten> termin = d => { d.AusfDatum = d.ErstmalsAusf = "20270101"; d.ZeitEinheit = "M"; d.Turnus = "1"; d.AusfTag = "1"; };
            RecordSet Bestand(string kennung, Action<RenneDor.clsAuftragsDaten> mehr)
            {
                db.Execute("DELETE FROM Aufträge");
                db.Execute("INSERT INTO Aufträge (ID, KontoID, Typ, Kennung, BestandID, AusfDatum, DatumVon, ZeitEinheit, Turnus) VALUES (1, 1, 0, @p0, 3, '20270101', '20270101', 'M', 1)", kennung);
                var hb = Sende(bank, 271828, kennung, mehr, out int n);
                GlobalT.GetField("Hb").SetValue(null, hb);
                GlobalT.GetField("Db").SetValue(null, db);
                Assert.StartsWith("0010", hb.Request[n].Rueckmeldung);
                ResultT.GetMethod("ResultBestand", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { kennung, new RecordSet("SELECT * FROM Aufträge WHERE ID = 1", db) });
                return new RecordSet("SELECT * FROM Bestand ORDER BY ID DESC", db);
            }
            Assert.NotEqual("", Bestand("HKCSE", termin).GetValue("AuftragsID"));
            Assert.NotEqual("", Bestand("HKDSE", termin).GetValue("AuftragsID"));
            string id = Bestand("HKCDE", termin).GetValue("AuftragsID");
            Assert.Equal(id, (string)XDocument.Load(bank).Descendants("Dauerauftrag").Last().Attribute("AuftragsID"));
            RecordSet rs = Bestand("HKCDN", d => { termin(d); d.AuftragsId = id; });
            Assert.Equal(new[] { "3", "2", id }, new[] { "ID", "Status", "AuftragsID" }.Select(rs.GetValue));
        }

        [Fact]
        public void BankParametersOfTheDialogAreReadByMibelixBPD()
        {
            string dir = Path.Combine(Path.GetTempPath(), "bpd" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var hb = Engine(NeueBank(), 0);
            hb.User.PathAppData = dir;
            Assert.True(hb.Init(false), hb.Fehler.Text);
            var bpd = new MibelixBPD();
            Assert.True(bpd.Load(Blz, 300, dir, true, false));
            Assert.Equal("Stand-in Bank", bpd.BankName);
            Assert.Equal(new[] { "920", "921", "922" }, bpd.TANVerfahren.Select(v => v.Verfahren));
            Assert.Equal("HHD1.3.0OPT", bpd.TANVerfByNumber("921").TechID);
            Assert.Equal(6, bpd.TANVerfahren[0].TANMaxLen);
            Assert.True(bpd.GVs.IsAllowed("HKCCS") && bpd.GVs.IsAllowed("HKWPO"));
            Assert.Equal("Kunden-ID", bpd.GetValue("HIPINS", Elements.HIPINS, SubElements.HIPINSv1KBN));
        }
    }
}
