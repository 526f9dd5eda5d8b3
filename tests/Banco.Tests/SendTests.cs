using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using EvviDex;
using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.OpticTan;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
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
    public class SendTests
    {
        const string Blz = "10020030", Konto = "1234567890", Tagesgeld = "1234567891", Depot = "1234567892", Empf = "DE27100200301234567891";
        static readonly Type GlobalT = typeof(Connection).Assembly.GetType("Mibelix.Banco.Send.Global");
        static readonly Type ResultT = typeof(Connection).Assembly.GetType("Mibelix.Banco.Send.clsResult");

        /// <summary>The last TAN callback (Art) and the flicker code 011 computes for its HHD challenge.</summary>
        int art;
        string flicker;

        public SendTests()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            MibelixOption.Serializer = new RalleTor();
            MibelixOption.Serializer.CurUser = new CurrentUser();
        }

        MibelixHbci Engine(string bank, int tanDazu, string verfahren = "920")
        {
            var hb = new MibelixHbci();
            hb.User.BLZOnline = Blz; hb.User.Benutzer = "muster"; hb.User.PIN = "12345"; hb.User.IPAddress = bank; hb.User.HbciVersion = 300;
            hb.User.TANVerfahren = verfahren;
            hb.Callback += (ref int a, ref int iVal, ref string text) =>
            {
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
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(MibelixHbci).Assembly.Location), "BankEngine", "Bank.xml"), datei, true);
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
            Connection db = DbTests.OpenConnection(DbTests.NeueDb());
            db.Execute("INSERT INTO BankDaten (ID, Bankleitzahl) VALUES (1, @p0)", Blz);
            var hb = Engine(NeueBank(), 0);
            Assert.True(hb.Sync(0), hb.Fehler.Text);
            GlobalT.GetField("Hb").SetValue(null, hb);
            GlobalT.GetField("Db").SetValue(null, db);
            GlobalT.GetField("HbciAddMedium").SetValue(null, true);     // no account list: its dialog is WPF
            try
            {
                typeof(Connection).Assembly.GetType("Mibelix.Banco.Send.clsParams").GetMethod("HbCheckParamUpdate").Invoke(null, new object[] { 1, true });
            }
            catch (TargetInvocationException ex) when (ex.InnerException is TypeLoadException) { }
            finally { GlobalT.GetField("HbciAddMedium").SetValue(null, false); }
            RecordSet rs = new RecordSet("SELECT * FROM BankDaten WHERE ID = 1", db);
            Assert.Equal(3, rs.GetLong("BPDVersion"));
            Assert.Contains("HKCCS", rs.GetValue("GVs"));
        }

        /// <summary>The other payment forms of pageZahlung, filled as HbGVAuftrag fills each: a wrong TAN refuses them and
        /// books nothing, the right one books them (a direct debit as a credit, another currency at the bank's rate).</summary>
        [Theory]
        [InlineData("HKIPZ", "EUR", "-12,50")]
        [InlineData("HKDSE", "EUR", "12,50")]
        [InlineData("HKAUB", "USD", "-11,57")]
        [InlineData("HKAUP", "EUR", "-12,50")]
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

        /// <summary>A purchase of pageDepotKauf (MT502 of 037, queued by clsDepot.HKWPO, filled as FillRequests does) is booked:
        /// the order as ResultWPO writes it, the holdings of HKWPD as ResultWPD writes them, the price on the settlement account.</summary>
        [Fact]
        public void DepotOrderIsBookedAndTheHoldingsAreFetched()
        {
            string bank = NeueBank();
            Connection db = NeueDb(Depot);
            var order = new MibelixMT502 { Buy = true, ISIN = "DE0007164600", WKN = "716460", WPName = "SAP SE", Anzahl = "5", AnzahlTyp = "UNIT", Boerse = "XETR",
                LimitArt = "MAKT", KursArt = "", SonderBed = "", LimitGuelt = "", LimitDatum = "", Fon = "" };
            order.DepotKonto.Nummer = Depot; order.DepotKonto.BLZ = Blz;
            order.Geldzahlung.Nummer = Konto; order.Geldzahlung.BLZ = Blz;
            string mt502 = order.GenerateMT502(3);             // the layout of the bank's HIWPOS version
            var hb = Engine(bank, 271828);
            Assert.True(hb.Init(true), hb.Fehler.Text);
            hb.Depot.Daten.Konto.Nummer = Depot; hb.Depot.Daten.Konto.BLZ = Blz;
            hb.Depot.Daten.GegenKonto.Nummer = Konto; hb.Depot.Daten.GegenKonto.BLZ = Blz;
            int n = hb.Depot.SetWPO(1, mt502);
            Assert.True(hb.Send(), hb.Fehler.Text);
            GlobalT.GetField("Hb").SetValue(null, hb);
            GlobalT.GetField("Db").SetValue(null, db);
            ResultT.GetMethod("ResultWPO", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { n, 1, mt502 });
            RecordSet rs = new RecordSet("SELECT * FROM DepotOrder WHERE KontoID = 1", db);
            Assert.Equal(new[] { "DE0007164600", "6", "1" }, new[] { "ISIN", "Status", "Kauf" }.Select(rs.GetValue));
            Assert.NotEqual("", rs.GetValue("AuftragsID"));

            hb = Engine(bank, 0);
            n = hb.Depot.SetWPD(-1, Depot, Blz, "");
            Assert.True(hb.Send(), hb.Fehler.Text);
            Assert.True(hb.Depot.ResultWPD(n));
            Assert.Equal(1, hb.Depot.Count);
            hb.Parser.Depot.WriteToDatabase(1, db);
            rs = new RecordSet("SELECT * FROM Depot WHERE KontoID = 1", db);
            Assert.Equal(new[] { "15", "SAP SE", "235,50", "3532,50" }, new[] { "Anzahl", "WPName", "KursPreis", "Saldo" }.Select(rs.GetValue));
            Assert.Equal("1858,13", Abruf(bank, NeueDb()));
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
