using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Mibelix.Banco.Option;
using Mibelix.Banco.ScrapingNeu;
using Mibelix.Banco.ScrapingNeu.ScrapingService;
using Mibelix.Banco.Stubs;
using Mibelix.WebScraping;
using Mibelix.WebScraping.ControlFile;
using Newtonsoft.Json;
using Xunit;

namespace Banco.Tests
{
    /// <summary>
    /// The 019 DKB job against the stand-in bank site and control-file service (stubs/BankSite): control file from the
    /// service through 019's proxy, run by the Mibelix.WebScraping library with the data source values 019 sets.
    /// Scrape_DKB itself cannot be created under Mono (ScrapeBaseClass holds its WPF window ConnWin), nor can 027's
    /// writer run, so the test checks the scraper's result rows as the library hands them to Scrape_DKB
    /// (ResultDataParsed) and the balance through 019's Procs into Global.Saldo (MelvoVel.Saldo).
    /// </summary>
    public class ScrapingTests
    {
        const string Karte = "4748123412345678";

        class Lauf
        {
            public ProcessCompletedEventArgs Ende;
            public string Version, Log;
            public readonly List<ResultDataParsedEventArgs> Ergebnisse = new List<ResultDataParsedEventArgs>();
        }

        static Lauf Abruf(BankSite site, string pin)
        {
            string ordner = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(ordner);
            // Paths and settings as OptionTests set them under Mono (no WPF for reading the settings files).
            typeof(MibelixOption).GetField("mPaths", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null,
                new MibelixPaths { Root = ordner, AllUser = ordner, CurUser = ordner, FixData = ordner });
            MibelixOption.Serializer = new Mibelix.Banco.Serialize.RalleTor();
            MibelixOption.WriteIni("Scraping", "URL", site.Url);


            // ScrapeBaseClass: LoadControlFile (download), SetDataSourceValues, DoScraping
            string steuerdatei = ordner + "wv_12030000.xml";
            File.WriteAllText(steuerdatei, new ScrapingControlFile().getActualControlFile("", ProgramType.eBanco, "12030000").ControlFileContent);
            var lauf = new Lauf();
            var fertig = new ManualResetEventSlim();
            var scraper = new MibelixWebScraper(null);
            scraper.SetExecutionMode(ExecutionMode.Debug);
            scraper.ControlFileLoaded += (s, e) => lauf.Version = e.Version;
            scraper.ResultDataParsed += (s, e) => lauf.Ergebnisse.Add(e);
            scraper.ProcessCompleted += (s, e) => { lauf.Ende = e; fertig.Set(); };
            scraper.LoadControlFile(steuerdatei);
            scraper.SetDataSourceValue(DataSourceKey.Username.ToString(), "mustermann");
            scraper.SetDataSourceValue(DataSourceKey.Password.ToString(), pin);
            scraper.SetDataSourceValue(DataSourceKey.Date1.ToString(), "01.11.2026");
            scraper.SetDataSourceValue(DataSourceKey.Date2.ToString(), "30.11.2026");
            scraper.SetDataSourceValue(DataSourceKey.AccountNumber.ToString(), Karte);
            scraper.DoScraping();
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
        public void TheDkbJobReadsBalanceAndTheBookingsOfTheDateRangeFromTheBankSite()
        {
            using (var site = Bank())
            {
                var lauf = Abruf(site, "12345");
                Assert.True(lauf.Ende.IsSuccess, lauf.Log);
                Assert.Equal(BankSite.CONTROLFILE_VERSION.ToString(), lauf.Version);

                Assert.Equal(ResultDataType.AccountBalance, lauf.Ergebnisse[0].ResultDataType);
                // Scrape_DKB's handler: Procs.GetSaldoFromNode into Global.Saldo (MelvoVel.Saldo)
                Type global = typeof(MibelixSaldo).Assembly.GetType("Mibelix.Banco.ScrapingNeu.Global");
                var saldo = new MibelixSaldo();
                global.GetField("Saldo").SetValue(null, saldo);
                global.Assembly.GetType("Mibelix.Banco.ScrapingNeu.Procs").GetMethod("GetSaldoFromNode").Invoke(null, new object[] { lauf.Ergebnisse[0].Data });
                Assert.Equal("1234,56", saldo.Wert);

                // Scrape_DKB's row: 0 = Valuta, 1 = Buchungsdatum, 2 = Verwendungszweck, 3 = Betrag, 4 = Waehrung
                Assert.Equal(ResultDataType.SingleResultRow, lauf.Ergebnisse[1].ResultDataType);
                var rows = JsonConvert.DeserializeObject<List<List<string>>>(lauf.Ergebnisse[1].Data);
                Assert.Equal(new[] { "02.11.2026", "03.11.2026", "REWE Markt Berlin", "-45,20", "EUR" }, rows[0]);
                Assert.Equal(new[] { "14.11.2026", "15.11.2026", "Gutschrift Ausgleich", "500,00", "EUR" }, rows[1]);
                Assert.Equal(2, rows.Count);
                Assert.Contains("GET /banking/logout", site.Anfragen);
            }
        }

        [Fact]
        public void AWrongPinLeavesTheLoginPageAndEndsTheRunWithPageNotRecognized()
        {
            using (var site = Bank())
            {
                var lauf = Abruf(site, "99999");
                Assert.False(lauf.Ende.IsSuccess);
                Assert.Equal(ProcessError.PageNotRecognized, lauf.Ende.Error);
                Assert.Empty(lauf.Ergebnisse);
                Assert.DoesNotContain("GET /banking/umsaetze", site.Anfragen);
            }
        }
    }
}
