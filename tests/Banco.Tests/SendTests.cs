using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using EvviDex;
using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci;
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
    /// The TAN is entered as 027 clsTAN does it: on callback 5 into the request being sent, computed from the start code.
    /// </summary>
    public class SendTests
    {
        const string Blz = "10020030", Konto = "1234567890", Empf = "DE27100200301234567891";
        static readonly Type GlobalT = typeof(Connection).Assembly.GetType("Mibelix.Banco.Send.Global");

        public SendTests()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            MibelixOption.Serializer = new RalleTor();
            MibelixOption.Serializer.CurUser = new CurrentUser();
        }

        static MibelixHbci Engine(string bank, int tanDazu)
        {
            var hb = new MibelixHbci();
            hb.User.BLZOnline = Blz; hb.User.Benutzer = "muster"; hb.User.PIN = "12345"; hb.User.IPAddress = bank; hb.User.HbciVersion = 300;
            hb.Callback += (ref int art, ref int iVal, ref string text) =>
            {
                if (art != 5) return;
                int start = int.Parse(Regex.Match(text, @"Startcode: (\d{6})").Groups[1].Value);
                hb.Request[hb.RequestSendNr()].TAN = ((start + tanDazu) % 1000000).ToString("000000");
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
        static Connection NeueDb()
        {
            Connection db = DbTests.OpenConnection(DbTests.NeueDb());
            RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = 0", db);
            rs.AddNew();
            rs.SetLong("ID", 1);
            rs.SetValue("Kontonummer", Konto);
            rs.SetValue("BLZ_Konto", Blz);
            rs.Update();
            return db;
        }

        /// <summary>"Konten abrufen" for Konto 1 (HKSAL + HKKAZ); the statement goes into the database as ResultKAZ writes it.
        /// Returns the balance the bank answered.</summary>
        static string Abruf(string bank, Connection db)
        {
            var hb = Engine(bank, 0);
            int s = hb.Saldo.SetItSEPA(-1, Konto, Blz, "EUR", "", "", "");
            int u = hb.Umsatz.SetItSEPA(-1, Konto, Blz, "EUR", "", "", "", false, "20250101", "");
            Assert.True(hb.Send(), hb.Fehler.Text);
            hb.Umsatz.Result(u);
            Assert.True(MibelixWriteToDB.WriteToDatabase(1, hb.Umsatz.MT940(), false, db, (st, p, t) => { }));
            return hb.Request[s].get_Antwort(1).get_Value("Saldo", "Wert");
        }

        /// <summary>Sends the SEPA transfer queued as Aufträge ID 1 (as clsZahlung writes it) the way HbGVAuftrag fills it;
        /// n is its request number.</summary>
        static MibelixHbci Ueberweise(string bank, int tanDazu, out int n)
        {
            var hb = Engine(bank, tanDazu);
            Assert.True(hb.Init(true), hb.Fehler.Text);
            var d = hb.Auftrag.Daten;
            d.Konto.Nummer = Konto; d.Konto.BLZ = Blz;
            d.GegenKonto.Nummer = Empf; d.GegenKonto.BLZ = "STDIDEB1XXX";
            d.Betrag.set_Wert("12,50"); d.Betrag.set_Währung("EUR");
            d.GegenName.set_Item(0, "Erika Muster"); d.Vwz.set_Item(0, "Geschenk");
            n = hb.Auftrag.SetIt(1, "HKCCS");
            Assert.True(n > 0, hb.Fehler.Text);
            hb.Send();
            return hb;
        }

        static RecordSet Umsaetze(Connection db) => new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 1 ORDER BY BuchungsID", db);
        static string Saldo(Connection db) => new RecordSet("SELECT * FROM Konten WHERE ID = 1", db).GetValue("Saldo");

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
            Assert.StartsWith("0010", Ueberweise(bank, 271828, out int n).Request[n].Rueckmeldung);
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

            GlobalT.GetField("Hb").SetValue(null, Ueberweise(bank, 1, out int n));
            GlobalT.GetField("Db").SetValue(null, db);
            rs = new RecordSet("SELECT * FROM Aufträge WHERE Typ = 0", db);
            typeof(Connection).Assembly.GetType("Mibelix.Banco.Send.clsResult").GetMethod("RequestAntwortAuswerten", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { n, rs });
            rs.Update();                                       // as HbAntwortAuswerten saves the rows after the loop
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
            Assert.Equal("920", bpd.TANVerfahren.Single().Verfahren);
            Assert.Equal(6, bpd.TANVerfahren[0].TANMaxLen);
            Assert.True(bpd.GVs.IsAllowed("HKCCS"));
            Assert.Equal("Kunden-ID", bpd.GetValue("HIPINS", Elements.HIPINS, SubElements.HIPINSv1KBN));
        }
    }
}
