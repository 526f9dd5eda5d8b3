using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Linq;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Xunit;

namespace Banco.Tests
{
    /// <summary>
    /// EBICS (040 MibelixNet) against the EBICS stand-in and its bank (stubs/Ebics, stubs/BankEngine/Bank.xml):
    /// the orders of one EBICS access go out through MibelixNet.Send and frmConnection (Windows Forms, Xvfb); the
    /// download is written by 037 into the user database, the transfer is booked at the bank; a key the bank did
    /// not get with INI/HIA is refused.
    /// 008's API (NetApi) refuses a bad licence key and then lists no accounts.
    /// 040/008 are reached by name: they are only in the build once the parts they use compile.
    /// </summary>
    [Collection("Comm")]   // sets MibelixOption.Paths
    public class EbicsTests
    {
        const int Status = 256;
        static readonly Assembly Lib = typeof(Connection).Assembly;

        public EbicsTests()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            // Paths as OptionTests set them under Mono (no WPF for reading the settings files).
            string ordner = Path.Combine(Path.GetTempPath(), "ebicstest_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(ordner);
            typeof(MibelixOption).GetField("mPaths", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null,
                new MibelixPaths { Root = ordner, AllUser = ordner, CurUser = ordner, FixData = ordner });
            MibelixOption.Serializer = new MibelixSerializer();
            MibelixOption.Serializer.CurUser = new CurrentUser();
        }

        static Type T(string name) => Lib.GetType(name) ?? throw new Xunit.Sdk.XunitException(name + " ist nicht im Build");

        /// <summary>A new key file (PIN "geheim") under the program folder; returns its full path.</summary>
        static string Schluessel(string datei)
        {
            string pfad = Path.GetFullPath(MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathBanCoRoot) + datei);
            T("Subsembly.EBICS.EbicsSecurityMediumFile").GetMethod("Create").Invoke(null, new object[] { pfad, "geheim", 2048 });
            return pfad;
        }

        /// <summary>User database with one EBICS access (key file with PIN, its key sent to the bank with INI and HIA as the
        /// set-up wizard sends it) at a copy of the stand-in bank, its Girokonto and one order.</summary>
        static Connection NeueDb(string bank, string kennung, Action<RecordSet> auftrag)
        {
            var db = DbTests.OpenConnection(DbTests.NeueDb());

            string datei = "ebics_" + Guid.NewGuid().ToString("N") + ".ses";
            dynamic kontakt = Activator.CreateInstance(T("Subsembly.EBICS.EbicsContact"));
            kontakt.HostURL = bank; kontakt.HostID = "10020030"; kontakt.UserID = "muster";
            dynamic medium = Activator.CreateInstance(T("Subsembly.EBICS.EbicsSecurityMediumFile"));
            medium.Select(Schluessel(datei)); medium.Authenticate("geheim");
            foreach (var art in new[] { "INI", "HIA" })
            {
                dynamic order = Activator.CreateInstance(T("Subsembly.EBICS.EbicsOrder"));
                order.OrderType = art;
                kontakt.Send(order, medium, (dynamic)Activator.CreateInstance(T("Subsembly.EBICS.EbicsTransport")));
            }

            var rs = new RecordSet("SELECT * FROM BankDaten WHERE ID = 0", db);
            rs.AddNew();
            rs.SetLong("ID", 1);
            rs.SetValue("BankName", "Stand-in Bank"); rs.SetValue("Benutzerkennung", "muster"); rs.SetValue("KundenID", "muster");
            rs.SetValue("Bankleitzahl", "10020030"); rs.SetValue("Kommunikationsadresse", bank);
            rs.SetLong("Sicherheitsmodus", (int)HbSecModus.EBICS); rs.SetLong("Sicherheitsmedium", 1); rs.SetValue("SicherheitsDatei", datei);
            rs.SetLong("HBCIVersion", 5); rs.SetLong("Port", 512); rs.SetLong("KeyLen", 131072); rs.SetLong("BankLand", 2); rs.SetValue("PIN", "geheim");
            rs.Update();
            rs = new RecordSet("SELECT * FROM Konten WHERE ID = 0", db);
            rs.AddNew();
            rs.SetLong("ID", 1); rs.SetLong("Nr", 1); rs.SetLong("BankID", 1); rs.SetLong("KontoTyp", 1);
            rs.SetValue("Kontonummer", "1234567890"); rs.SetValue("BLZ_Konto", "10020030"); rs.SetValue("IBAN", "DE54100200301234567890");
            rs.SetValue("BIC", "STDIDEB1XXX"); rs.SetValue("Name", "Max Muster"); rs.SetValue("Kontowährung", "EUR"); rs.SetValue("KontoName", "Girokonto");
            rs.Update();
            rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", db);
            rs.AddNew();
            rs.SetLong("ID", 1); rs.SetLong("KontoID", 1); rs.SetLong("Typ", Auftr.ciAuftrag); rs.SetLong("Status", Status); rs.SetValue("Kennung", kennung);
            auftrag(rs);
            rs.Update();
            return db;
        }

        /// <summary>Sends the open orders as the program does: MibelixNet.Send groups them by access and runs them in frmConnection.</summary>
        static bool Sende(Connection db)
        {
            dynamic net = Activator.CreateInstance(T("Mibelix.Banco.NetClient.MibelixNet"), db);
            // on the tests' UI thread: the worker's completion closes the window there, as on the program's
            Assert.True(UiThread.Run(() => (bool)net.Send(Status), out bool ok, out Exception fehler), "frmConnection still open");
            if (fehler != null) throw new TargetInvocationException(fehler);
            return ok;
        }

        [Fact]
        public void UmsatzabrufPerEbicsSchreibtDieBuchungenDerBankInDieDatenbank()
        {
            var db = NeueDb(SendTests.NeueBank(), "HKKAZ", rs => { rs.SetValue("DatumVon", "20250101"); rs.SetValue("DatumBis", ""); });
            Assert.True(Sende(db));
            var ums = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 1 ORDER BY Buchungsdatum", db);
            var betraege = new System.Collections.Generic.List<string>();
            for (; !ums.EOF; ums.MoveNext()) betraege.Add(ums.GetValue("Betrag"));
            Assert.Equal(new[] { "2450,00", "-850,00", "-64,37" }, betraege.Select(b => decimal.Parse(b).ToString("0.00")));
            var auftrag = new RecordSet("SELECT * FROM Aufträge WHERE ID = 1", db);
            Assert.Equal(4, auftrag.GetLong("Status"));
            Assert.Equal(Auftr.ciAltAuftrag, auftrag.GetLong("Typ"));
        }

        [Fact]
        public void UeberweisungPerEbicsWirdBeiDerBankGebucht() => OptionTests.ImWpf(UeberweisungGebucht);     // the send path's four-eyes check names WPF's MessageBox

        static void UeberweisungGebucht()
        {
            new EbicsTests();
            string bank = SendTests.NeueBank();
            var db = NeueDb(bank, "HKCSE", Ueberweisung);
            Assert.True(Sende(db));
            var konten = XDocument.Load(bank).Root.Elements("Konto").ToList();
            Assert.Contains(konten[0].Elements("Buchung"), b => (string)b.Attribute("Betrag") == "-12.50" && (string)b.Attribute("IBAN") == "DE27100200301234567891" && (string)b.Attribute("VWZ") == "Sparen");
            Assert.Contains(konten[1].Elements("Buchung"), b => (string)b.Attribute("Betrag") == "12.50" && (string)b.Attribute("IBAN") == "DE54100200301234567890");
            Assert.Equal(4, new RecordSet("SELECT * FROM Aufträge WHERE ID = 1", db).GetLong("Status"));
        }

        /// <summary>A real-time batch transfer (HKIPM) goes to the bank as an instant transfer (CIP, local instrument INST) and is booked.</summary>
        [Fact]
        public void EchtzeitSammelueberweisungPerEbicsWirdBeiDerBankGebucht() => OptionTests.ImWpf(EchtzeitSammelGebucht);

        static void EchtzeitSammelGebucht()
        {
            new EbicsTests();
            string bank = SendTests.NeueBank();
            var db = NeueDb(bank, "HKIPM", rs => { rs.SetLong("SammelID", 1); rs.SetValue("Betrag", "12,50"); rs.SetValue("Währung", "EUR"); });
            db.Execute("INSERT INTO Sammelaufträge (ID, KontoID, Kennung, Name, Betrag, Währung, Anzahl) VALUES (1, 1, 'HKIPM', 'Sofort', '12,50', 'EUR', 1)");
            db.Execute("INSERT INTO SammelEinzel (ID, SammelID, Konto_Empf, BLZ_Empf, Name, Betrag, Währung, Vwz) VALUES (1, 1, 'DE27100200301234567891', 'STDIDEB1XXX', 'Max Muster', '12,50', 'EUR', 'Sofort')");
            Assert.True(Sende(db));
            Assert.Contains(XDocument.Load(bank).Root.Elements("Konto").First().Elements("Buchung"), b => (string)b.Attribute("Betrag") == "-12.50" && (string)b.Attribute("VWZ") == "Sofort");
            Assert.Equal(4, new RecordSet("SELECT * FROM Aufträge WHERE ID = 1", db).GetLong("Status"));
        }

        static void Ueberweisung(RecordSet rs)
        {
            rs.SetValue("EmpfKonto", "DE27100200301234567891"); rs.SetValue("EmpfBLZ", "STDIDEB1XXX"); rs.SetValue("Name", "Max Muster");
            rs.SetValue("Betrag", "12,50"); rs.SetValue("Währung", "EUR"); rs.SetValue("Vwz", "Sparen"); rs.SetValue("AusfDatum", DateTime.Today.ToString("yyyyMMdd"));
        }

        [Fact]
        public void SchluesselDenDieBankNieBekamWirdAbgelehnt() => OptionTests.ImWpf(SchluesselAbgelehnt);

        static void SchluesselAbgelehnt()
        {
            new EbicsTests();
            string bank = SendTests.NeueBank();
            var db = NeueDb(bank, "HKCSE", Ueberweisung);
            // a new key file with the same PIN in place of the one sent with INI/HIA
            Schluessel(new RecordSet("SELECT * FROM BankDaten WHERE ID = 1", db).GetValue("SicherheitsDatei"));
            Assert.True(Sende(db));
            Assert.DoesNotContain(XDocument.Load(bank).Descendants("Buchung"), b => (string)b.Attribute("VWZ") == "Sparen");
            var auftrag = new RecordSet("SELECT * FROM Aufträge WHERE ID = 1", db);
            Assert.Equal(3, auftrag.GetLong("Status"));
            Assert.EndsWith("(091002)", auftrag.GetValue("ErrText"));
        }

        /// <summary>The EBICS set-up (040 MibelixNet.Einr with the wizard) run twice for the same user: the bank refuses the second
        /// key, the wizard shows its code and makes no access, and the key file the bank holds stays.</summary>
        [Fact]
        public void EinrichtungZweimal_ErsterZugangBleibt_ZweiteNenntDenGrund()
        {
            string bank = SendTests.NeueBank();
            var db = DbTests.OpenConnection(DbTests.NeueDb());
            var meldungen = new System.Collections.Generic.List<string>();
            bool Einrichten()
            {
                dynamic net = Activator.CreateInstance(T("Mibelix.Banco.NetClient.MibelixNet"), db);
                Assert.True(UiThread.Run(() =>
                {
                    // the user at the windows: fills in the wizard's fields, reads each message and closes it
                    var t = new System.Windows.Forms.Timer { Interval = 50 };
                    t.Tick += (o, e) =>
                    {
                        foreach (var f in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
                        {
                            var boxen = f.Controls.OfType<System.Windows.Forms.TextBox>().ToList();
                            if (boxen.Count == 7)
                                for (int i = 0; i < 7; i++) boxen[i].Text = new[] { "Stand-in", bank, "10020030", "muster", "muster", "geheim", "geheim" }[i];
                            else meldungen.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f));  // Mono's MessageBox
                            f.DialogResult = System.Windows.Forms.DialogResult.OK;
                        }
                    };
                    t.Start();
                    try { return (bool)net.Einr(); } finally { t.Stop(); }
                }, out bool ok, out Exception fehler), "window still open");
                if (fehler != null) throw new TargetInvocationException(fehler);
                return ok;
            }
            Assert.True(Einrichten());
            Assert.False(Einrichten());
            Assert.StartsWith("Die Einrichtung des Zugangs war erfolgreich", meldungen[0]);
            Assert.StartsWith("Die Bank hat den Schlüssel (INI) abgelehnt: 091002", meldungen[1]);
            // the key file holds the key the bank keeps (the one it accepts orders with)
            string datei = Path.Combine(MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathBanCoRoot), "muster_10020030.ses");
            string hash = (string)XElement.Load(datei).Attribute("Hash");
            Assert.Equal(new[] { hash, hash }, new[] { "INI", "HIA" }.Select(a => (string)XDocument.Load(bank).Root.Element("Benutzer").Attribute(a)));
        }

        [Fact]
        public void NetApiLehntFalschenSchluesselAbUndListetDannKeineKonten()
        {
            var api = FormatterServices.GetUninitializedObject(T("Mibelix.Banco.NetApi.MibelixApi"));
            var global = T("Mibelix.Banco.NetApi.Global");
            foreach (var f in new[] { "Error", "Konten", "Online", "Umsatz", "User" })
            {
                var feld = global.GetField(f);
                feld.SetValue(null, Activator.CreateInstance(feld.FieldType));
            }
            dynamic d = api;
            Assert.False(d.SetLicenseKey("8-0800-FFFF-Muster-000000000000"));
            Assert.Equal("KeyInvalid", d.Error.Code.ToString());
            Assert.False(d.Konten.Read());
            Assert.Equal(0, d.Konten.Count);
        }

        [Fact]
        public void NetApiLehntSchluesselEinerAnderenVersionBeimAnmeldenAb()
        {
            // RegVers as clsCheckSum.CheckKey leaves it for a key of version 0800 / 0700 (no key is made here)
            var regVers = T("Mibelix.Banco.NetApi.clsCheckSum").GetField("RegVers");
            dynamic user = Activator.CreateInstance(T("Mibelix.Banco.NetApi.clsUser"));
            var global = T("Mibelix.Banco.NetApi.Global").GetField("Error");
            global.SetValue(null, Activator.CreateInstance(global.FieldType));
            regVers.SetValue(null, "0800");
            Assert.True((bool)user.GetType().GetMethod("CheckVersion", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(user, null));
            regVers.SetValue(null, "0700");
            int id = 0; string name = "";
            // the refusal's message box is closed by a timer on the tests' UI thread
            Assert.True(UiThread.Run(() =>
            {
                using (var t = new System.Windows.Forms.Timer { Interval = 300, Enabled = true })
                {
                    t.Tick += (s, e) => { foreach (var f in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList()) f.Close(); };
                    return (bool)user.Login(ref id, ref name, "");
                }
            }, out bool ok, out Exception fehler), "message box still open");
            Assert.Null(fehler);
            Assert.False(ok);
            Assert.Equal("VersionInvalid", ((dynamic)global.GetValue(null)).Code.ToString());
        }
    }
}
