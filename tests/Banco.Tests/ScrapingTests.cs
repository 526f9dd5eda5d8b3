using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using MibelixSaldo = Mibelix.Banco.ScrapingNeu.MibelixSaldo;
using Mibelix.Banco.ScrapingNeu;
using Mibelix.Banco.ScrapingNeu.ScrapingService;
using Mibelix.Banco.Stubs;
using Mibelix.WebScraping;
using Mibelix.WebScraping.ControlFile;
using Xunit;

namespace Banco.Tests
{
    /// <summary>
    /// The one thread on which the tests open Windows Forms windows (014 frmBrowser, 040 frmConnection): under Mono a modal
    /// window on a second thread that uses Windows Forms never closes.
    /// </summary>
    static class UiThread
    {
        static readonly System.Collections.Concurrent.BlockingCollection<Action> Auftraege = new System.Collections.Concurrent.BlockingCollection<Action>();

        static UiThread()
        {
            new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
                foreach (Action a in Auftraege.GetConsumingEnumerable()) a();
            }) { IsBackground = true }.Start();
        }

        /// <summary>Runs f there; false when it has not returned within 30 s (its window is still open).</summary>
        public static bool Run<T>(Func<T> f, out T ergebnis, out Exception fehler)
        {
            T e = default(T);
            Exception x = null;
            var fertig = new ManualResetEventSlim();
            Auftraege.Add(() => { try { e = f(); } catch (Exception ex) { x = ex; } fertig.Set(); });
            bool ok = fertig.Wait(30000);
            ergebnis = e;
            fehler = x;
            return ok;
        }
    }

    /// <summary>
    /// The 019 DKB job against the stand-in bank site and control-file service (stubs/BankSite), down to the user's database.
    /// Under Mono the path 027 clsSsc.SSCSendNeu → MibelixBanco.Send → Scrape_DKB.DoUmsaetze → SSCResultNeu cannot be compiled:
    /// SSCSendNeu and MibelixBanco.pDoUmsaetze name MessageBox, MibelixBanco.Send/Init and SSCResultNeu MibelixOption.MsgBox
    /// (MessageBoxResult), ScrapeBaseClass.DoUmsaetze/StartScrapingByForm/LoadControlFile and the page/download/completed
    /// handlers its window ConnWin. So the test sets 019's Global as MibelixBanco.InitScraping and clsSsc do, runs Scrape_DKB through
    /// StartScrapingByForm's steps (its own scraper wiring, settings, data source values, result handler → ReadUmsFromJson) and
    /// hands Global.Umsaetze and the balance to 037 MibelixWriteToDB as SSCResultNeu does.
    /// </summary>
    [Collection("Comm")]   // sets MibelixOption.Paths
    public class ScrapingTests
    {
        const string Karte = "4748123412345678";
        const BindingFlags Alle = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly Banco = typeof(MibelixSaldo).Assembly;
        static readonly Type Global = Banco.GetType("Mibelix.Banco.ScrapingNeu.Global");

        class Lauf
        {
            public ProcessCompletedEventArgs Ende;
            public string Version, Log;
            public List<MibelixUmsatz> Umsaetze;
            public MibelixSaldo Saldo;
        }

        static string Einrichten(BankSite site)
        {
            string ordner = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(ordner);
            // Paths and settings as OptionTests set them under Mono (no WPF for reading the settings files).
            typeof(MibelixOption).GetField("mPaths", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null,
                new MibelixPaths { Root = ordner, AllUser = ordner, CurUser = ordner, FixData = ordner });
            MibelixOption.Serializer = new Mibelix.Banco.Serialize.MibelixSerializer();
            MibelixOption.WriteIni("Scraping", "URL", site.Url);
            return ordner;
        }

        static Lauf Abruf(BankSite site, string pin)
        {
            string ordner = Einrichten(site);

            // clsSsc.SSCSendNeu (Zugang), MibelixBanco.InitScraping (dates, balance) and ScrapeBaseClass.DoUmsaetze (paths, list)
            Global.GetField("Zugang").SetValue(null, new MibelixZugang { Username = "mustermann", Password = pin, BLZ = "12030000", AccountNr = Karte, Iban = "" });
            Global.GetField("VonDatum").SetValue(null, "01.11.2026");
            Global.GetField("BisDatum").SetValue(null, "30.11.2026");
            var lauf = new Lauf { Saldo = new MibelixSaldo { Wert = "0,00" }, Umsaetze = new List<MibelixUmsatz>() };
            Global.GetField("Saldo").SetValue(null, lauf.Saldo);
            Global.GetProperty("Umsaetze").SetValue(null, lauf.Umsaetze);
            object dkb = Activator.CreateInstance(Banco.GetType("Mibelix.Banco.ScrapingNeu.Scrape_DKB"), true);
            Type basis = dkb.GetType().BaseType;
            basis.GetField("controlPath", Alle).SetValue(dkb, ordner);
            basis.GetField("exportPath", Alle).SetValue(dkb, ordner + "export");
            basis.GetField("xmlFile", Alle).SetValue(dkb, "wv_12030000.xml");
            Action<string> schritt = name => basis.GetMethod(name, Alle).Invoke(dkb, null);

            // StartScrapingByForm
            schritt("SetWebViewEnvironment");
            schritt("InitMibelixWebView");
            var scraper = (MibelixWebScraper)basis.GetField("mibelixWebScraper", Alle).GetValue(dkb);
            foreach (var ev in new[] { "NextControlPageLoaded", "DownloadCompleted", "ProcessCompleted" })     // they name ConnWin
            {
                EventInfo e = typeof(MibelixWebScraper).GetEvent(ev);
                e.RemoveEventHandler(scraper, Delegate.CreateDelegate(e.EventHandlerType, dkb, basis.GetMethod("MibelixWebScraper_" + ev, Alle)));
            }
            var fertig = new ManualResetEventSlim();
            scraper.ControlFileLoaded += (s, e) => lauf.Version = e.Version;
            scraper.ProcessCompleted += (s, e) => { lauf.Ende = e; fertig.Set(); };
            schritt("SetFileNames");
            schritt("SetSettings");
            scraper.Settings.ExecutionDelay = 0;        // the wait is for a real browser's page
            // LoadControlFile: download through 019's proxy when missing, then load
            File.WriteAllText(scraper.Settings.ControlFilePath, new ScrapingControlFile().getActualControlFile("", ProgramType.eBanco, "12030000").ControlFileContent);
            scraper.LoadControlFile(scraper.Settings.ControlFilePath);
            schritt("SetDataSourceValues");
            schritt("StartScraping");
            Assert.True(fertig.Wait(30000), scraper.GetLog());
            lauf.Log = scraper.GetLog();
            return lauf;
        }

        static BankSite Bank()
        {
            var site = new BankSite("mustermann", "12345", Karte);
            site.Buchungen.Add(new[] { "02.11.2026", "03.11.2026", "REWE Markt Berlin", "-45,20" });
            site.Buchungen.Add(new[] { "14.11.2026", "15.11.2026", "Gutschrift Ausgleich", "500,00" });
            site.Buchungen.Add(new[] { "20.10.2026", "21.10.2026", "Vormonat", "-9,99" });
            return site;
        }

        [Fact]
        public void TheDkbJobWritesBalanceAndTheBookingsOfTheDateRangeIntoUmsaetze()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            using (var site = Bank())
            {
                var lauf = Abruf(site, "12345");
                Assert.True(lauf.Ende.IsSuccess, lauf.Log);
                Assert.Equal(BankSite.CONTROLFILE_VERSION.ToString(), lauf.Version);
                Assert.Contains("GET /banking/logout", site.Anfragen);
                Assert.Equal("1234,56", lauf.Saldo.Wert);
                Assert.Equal(2, lauf.Umsaetze.Count);

                // SSCResultNeu: MibelixWriteToDB.WriteSSCToDatabase(KontoID, ssc.Umsaetze, Global.Db, …, Saldo)
                Connection db = DbTests.OpenConnection(DbTests.NeueDb());
                RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = 0", db);
                rs.AddNew();
                rs.SetLong("ID", 1);
                rs.SetValue("Kontonummer", Karte);
                rs.SetValue("BLZ_Konto", "12030000");
                rs.Update();
                Assert.True(MibelixWriteToDB.WriteSSCToDatabase(1, lauf.Umsaetze, db, (st, p, t) => { }, lauf.Saldo.Wert));

                rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 1 ORDER BY Buchungsdatum", db);
                Assert.Equal(2, rs.RecordCount);
                Assert.Equal("-45,20", rs.GetValue("Betrag"));
                Assert.Contains("REWE Markt Berlin", rs.GetValue("Vwz"));
                Assert.Equal("20261103", rs.GetValue("Buchungsdatum"));
                Assert.Equal("20261102", rs.GetValue("Wertstellungsdatum"));
                Assert.True(rs.Find("Betrag", "500,00"));
                Assert.Equal("1234,56", rs.GetValue("SaldoNach"));
                db.Close();
            }
        }

        /// <summary>
        /// 014's older DKB path (027 clsSsc.SendDKB → MibelixBanco.SendDkb → MibelixScraper.DoUmsaetze). DoUmsaetze and LoadXml
        /// name the WPF MessageBox, so the steps are read from the stand-in's htmlnodes script as LoadXml reads them and the
        /// script counts as loaded; pDoUmsaetzeBrowser then drives frmBrowser and 014's Scrape_DKB over the WebBrowser
        /// stand-in (WinForms: needs an X display, Xvfb in CI).
        /// </summary>
        [Fact]
        public void TheOlderDkbPathReadsBalanceAndBookingsOfTheDateRangeIntoTheAccount()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            using (var site = Bank())
            {
                Einrichten(site);
                var scraper = new Mibelix.Banco.Scraping.MibelixScraper();
                scraper.Zugang = new Mibelix.Banco.Scraping.MibelixZugang { Username = "mustermann", Password = "12345", BLZ = "12030000", AccountNr = Karte };
                scraper.Zugang.AddAccount(Karte, 1, 7, "20261101", "20261130");

                var skript = new XmlDocument();
                skript.LoadXml(site.Skript());
                var schritte = (List<object>)Banco.GetType("Mibelix.Banco.Scraping.Global").GetField("formElements").GetValue(null);
                schritte.Clear();
                foreach (XmlNode knoten in skript.DocumentElement.ChildNodes)
                {
                    schritte.Add(knoten.Attributes.Cast<XmlAttribute>().ToDictionary(a => a.Name, a => a.Value));
                }
                scraper._RootUrl = skript.DocumentElement.GetAttribute("url");
                typeof(Mibelix.Banco.Scraping.MibelixScraper).GetProperty("_reloadedFromCloud", Alle).SetValue(scraper, true);

                Assert.True(UiThread.Run(() => scraper.pDoUmsaetzeBrowser("20261101", "20261130"), out bool ok, out Exception fehler),
                    "frmBrowser still open: " + string.Join(", ", site.Anfragen));
                Assert.True(ok, fehler + scraper.Error.Text + scraper.GetLog());
                Assert.Contains("GET /banking/logout", site.Anfragen);
                var konto = scraper.Zugang.AccountList[0];
                Assert.Equal("1234,56", konto.Saldo.Wert);
                Assert.Equal(new[] { "20261103 -45,20 REWE Markt Berlin", "20261115 500,00 Gutschrift Ausgleich" },
                    konto.Umsaetze.Select(u => u.Buchungsdatum + " " + u.Betrag + " " + u.VWZ));
            }
        }

        /// <summary>
        /// 019 Scrape_LBB reads the rows [Buchungsdatum, Betrag, Text, Status]; a row without status is a booking too, and
        /// the rows after it are read as well.
        /// </summary>
        [Fact]
        public void LbbRowWithoutStatusIsReadWithTheRowsAfterIt()
        {
            var umsaetze = new List<MibelixUmsatz>();
            Global.GetProperty("Umsaetze").SetValue(null, umsaetze);
            object lbb = Activator.CreateInstance(Banco.GetType("Mibelix.Banco.ScrapingNeu.Scrape_LBB"), true);
            lbb.GetType().GetMethod("ReadUmsFromJson", Alle).Invoke(lbb, new object[] {
                "[[\"03.11.2026\",\"-45,20\",\"REWE Markt Berlin\"],[\"15.11.2026\",\"500,00\",\"Ausgleich\",\"gebucht\"]]" });
            Assert.Equal(new[] { "20261103 -45,20", "20261115 500,00" }, umsaetze.Select(u => u.Buchungsdatum + " " + u.Betrag.Wert));
        }

        [Fact]
        public void AWrongPinLeavesTheLoginPageAndEndsTheRunWithPageNotRecognized()
        {
            using (var site = Bank())
            {
                var lauf = Abruf(site, "99999");
                Assert.False(lauf.Ende.IsSuccess);
                Assert.Equal(ProcessError.PageNotRecognized, lauf.Ende.Error);
                Assert.Empty(lauf.Umsaetze);
                Assert.DoesNotContain("GET /banking/umsaetze", site.Anfragen);
            }
        }

        /// <summary>The balance as the job's parser reads it from the page (033 HtmlParser, called by MibelixWebScraper.ParseResult):
        /// a credit balance stays positive although "verbraucht" stands elsewhere on the page; an amount after "verbraucht" that
        /// already carries its minus keeps it once.</summary>
        [Fact]
        public void TheBalanceIsNegativeOnlyWhenItIsTheAmountAfterVerbraucht()
        {
            Type parser = Banco.GetType("Mibelix.WebScraping.Scraping.HtmlParser");
            Func<string, string> saldo = html => (string)Newtonsoft.Json.Linq.JArray.Parse(((HtmlResult)parser.GetMethod("ParseResult", new[] { typeof(string), typeof(ResultDataType) })
                .Invoke(Activator.CreateInstance(parser, true), new object[] { html, ResultDataType.Balance })).Data)[0];
            Assert.Equal("1.234,56 EUR", saldo("<div>Saldo: <span>1.234,56 EUR</span></div><p>Ihr Verfügungsrahmen ist noch nicht verbraucht.</p>"));
            Assert.Equal("-50,00 EUR", saldo("<div>Kreditkarte: verbraucht -50,00 EUR</div>"));
        }
    }
}
