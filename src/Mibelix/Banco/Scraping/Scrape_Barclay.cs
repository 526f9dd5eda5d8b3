/*
 * Fetches the balance and transactions of a card account through an embedded WebView2 scraper that
 * follows an XML control file. DoUmsaetzeBarclay sets the paths, marks the run as failed and shows
 * a modal ConnWin dialog, which calls DoScraping_Barclaycard. That method builds the scraper,
 * wires its events, supplies the credentials and the Global date range, and starts it. Results
 * arrive through ResultDataParsed: a balance record clears Global.isFailed, and a file-only record
 * is parsed into Global.Umsaetze. ProcessCompleted closes the dialog, after which
 * DoUmsaetzeBarclay copies the scraper's log into Log and reports success from Global.isFailed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Mibelix.Banco.Procs;
using Mibelix.WebScraping;
using Mibelix.WebScraping.Web;
using ControlFile = Mibelix.WebScraping.ControlFile;
using ConnWin = Mibelix.Banco.ScrapingNeu.ConnWin;
using Newtonsoft.Json;


namespace Mibelix.Banco.Scraping
{
    class Scrape_Barclay
    {
        private MibelixWebScraper mibelixWebScraper = null;
        private object mFrm;   // als object gehalten: die Klasse lädt ohne WPF (Tests unter Mono)
        private ConnWin mfrm { get { return (ConnWin)mFrm; } set { mFrm = value; } }
        /// <summary>
        /// These three paths stay empty until DoUmsaetzeBarclay derives them from dataPath; with an
        /// empty exportPath, Path.Combine yields just "barclays.xlsx".
        /// </summary>
        string logPath = "";
        string userDataPath = "";
        string exportPath = "";
        public event ProgressDel Progress;
        public delegate void ProgressDel(int percent, string text);

        /// <summary>
        /// Returns true only when a balance record was parsed during the dialog and no exception
        /// reached the catch below.
        /// </summary>
        public bool DoUmsaetzeBarclay(string dataPath)
        {
            try
            {
                // For dataPath "C:\data" this gives "C:\data\log\log.txt". userDataPath keeps its
                // trailing backslash, which SetUserDataPath requires.
                logPath = Path.Combine(dataPath, "log\\log.txt");
                userDataPath = Path.Combine(dataPath, "webview2\\");
                exportPath = Path.Combine(dataPath, "export\\");

                // Starts out as failed; only a parsed balance result sets the flag to false, so a
                // run that ends without one reports failure.
                Global.isFailed = true;

                if (string.IsNullOrEmpty(Global.BisDatum))
                {
                    Global.BisDatum = DateTime.Now.ToString("dd.MM.yyyy");
                }

                Log.Write("DoUmsaetzeBarclay: Von Datum   " + Global.VonDatum);
                Log.Write("DoUmsaetzeBarclay: Bis Datum   " + Global.BisDatum);
                // ConnWin receives DoScraping_Barclaycard as its work callback. ShowDialog blocks
                // until DoClose is called from ProcessCompleted or from the missing-runtime
                // branch.
                mfrm = new ConnWin("Barclays abrufen", "Initialisieren", DoScraping_Barclaycard);
                mfrm.ShowDialog();

                Log.Write("  Form closed");

                Log.Add("-------------------mibelixWebScraping-Log------------------");
                Log.Add(mibelixWebScraper.GetLog());
                Log.Add("-------------------mibelixWebScraping-Log Ende------------------");
                // Later NextControlPageLoaded and ProcessCompleted events check for null and skip
                // their dialog updates.
                mfrm = null;

            }
            catch (Exception ex)
            {
                // Both AddError calls write into Global.Error, and the second overwrites the
                // first, so GetLastErrorCode afterwards reports 9010 while the log keeps both
                // entries.
                int errCode = 9002;
                string svhFile = "";
                Global.Error.AddError("DoUmsaetze Error: " + ex.Message + "|" + ex.StackTrace, errCode, 0);
                if (!string.IsNullOrEmpty(svhFile))
                    Global.Error.AddError(svhFile, 9010);
                else Global.Error.AddError("Auftrag fehlerhaft", 9010);
                Global.isFailed = true;
            }

            if (Global.isFailed)
                return false;
            else return true;
        }

        /// <summary>
        /// Describes a JSON object whose Sales member is a list of string rows.
        /// </summary>
        private class SalesRoot
        {
            public List<List<string>> Sales { get; set; }
        }


        /// <summary>
        /// Creates a fresh scraper for each run and subscribes all handlers. Every handler calls
        /// WriteTestLog, so this instance must exist before any event fires.
        /// </summary>
        private void InitMibelixWebView()
        {

            mibelixWebScraper = new MibelixWebScraper(null);
            mibelixWebScraper.ControlFileLoaded += MibelixWebScraper_ControlFileLoaded;
            mibelixWebScraper.NextControlPageLoaded += MibelixWebScraper_NextControlPageLoaded;
            mibelixWebScraper.ResultDataParsed += MibelixWebScraper_ResultDataParsed;
            mibelixWebScraper.DownloadCompleted += MibelixWebScraper_DownloadCompleted;
            mibelixWebScraper.ProcessCompleted += MibelixWebScraper_ProcessCompleted;

        }


        private void SetWebViewEnvironment()
        {
            SetUserDataPath();
        }
        private void SetUserDataPath() //!!end with \
        {
            WebViewEnvironment.UserDataPath = userDataPath;
        }

        private void SetProxyServer()
        {
            WebViewEnvironment.ProxyServerHost = "192.168.74.XX";
            WebViewEnvironment.ProxyServerPort = 3128;
            WebViewEnvironment.ProxyServerUsername = "name";
            WebViewEnvironment.ProxyServerPassword = "pass";
            
        }

        private void MibelixWebScraper_ControlFileLoaded(object sender, ControlFileLoadedEventArgs e)
        {
            WriteTestLog("MibelixWebScraper_ControlFileLoaded");
            mfrm.AppendText("ControlFileLoaded");
        }

        private void MibelixWebScraper_NextControlPageLoaded(object sender, NextControlPageLoadedEventArgs e)
        {
            WriteTestLog("MibelixWebScraper_NextControlPageLoaded: " + e.PageId);
            if (mfrm != null) 
            {
                mfrm.AppendText("Schritt: " + e.PageIndex);
            }
        }

        private void MibelixWebScraper_ResultDataParsed(object sender, ResultDataParsedEventArgs e)
        {
            WriteTestLog("MibelixWebScraper_ResultDataParsed: " + e.ResultDataType + ": " + e.Data);
            // A ConsoleAndFile result is handled as the balance and a FileOnly result as the
            // transaction JSON; other result types are only logged.
            if (e.ResultDataType == ControlFile.ResultDataType.ConsoleAndFile)
            {
                // Global.Saldo.Wert is read right after this call and logged as the balance.
                Procs.GetSaldoFromNode(e.Data);
                Global.isFailed = false;
                Log.Write("ReadSaldo: Saldo = " + Global.Saldo.Wert);
            }
            else if (e.ResultDataType == ControlFile.ResultDataType.FileOnly)
            {
                ReadUmsFromJson(e.Data);
            }

        }

        /// <summary>
        /// Expects a JSON array of string arrays; each row supplies purpose text at index 0, amount
        /// text at 1 and booking text at 2.
        /// </summary>
        private void ReadUmsFromJson(string json)
        {
            List<List<string>> x = JsonConvert.DeserializeObject<List<List<string>>>(json);
            // Replaces the list on every call, so a second FileOnly result discards the first.
            // Null JSON leaves the list empty.
            Global.Umsaetze = new List<MibelixUmsatz>();

            if (x == null)
            {
                Log.Add("  JsonConvert = null");
            }
            else
            {
                foreach (var l in x)
                {
                    // Rows with fewer than three entries are skipped.
                    if (l.Count > 2)
                    {
                        MibelixUmsatz umsatz = new MibelixUmsatz();
                        umsatz.VWZ = l[0];

                        var betr = l[1];
                        if (betr.Contains("/"))
                        {
                            int p = betr.IndexOf("/");
                            // Text after the slash moves to the purpose only if at least two
                            // characters follow it. For "12,34/ABC", p=5 and length 9, so 5 < 7
                            // holds and Right gets 3; the amount becomes "12,34". For "5,00/X", 4
                            // < 4 fails, so the "X" is dropped and only "5,00" is kept.
                            if (p < betr.Length - 2)
                            {
                                umsatz.VWZ = umsatz.VWZ + "\t" + MibelixProcs.Right(betr, betr.Length - p - 1);
                            }
                            betr = MibelixProcs.Left(betr, p);
                        }

                        // Both helpers receive the record by ref to fill the amount and booking
                        // fields from the given text.
                        Procs.GetAmount(betr, ref umsatz);
                        Procs.GetBuchung(l[2], ref umsatz);

                        Global.Umsaetze.Add(umsatz);
                    }
                }
            }
        }

        private void MibelixWebScraper_DownloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            WriteTestLog("MibelixWebScraper_DownloadCompleted: " + e.ResultFilePath);
            mfrm.AppendText("DownloadCompleted: " + e.ResultFilePath);
        }

        private void MibelixWebScraper_ProcessCompleted(object sender, ProcessCompletedEventArgs e)
        {
            string Text = "MibelixWebScraper_ProcessCompleted: " + e.IsSuccess.ToString();
            // The error text is appended only for a failed run.
            if (e.IsSuccess != true)
            {
                Text = Text + ": " + e.Error.ToString();
            }
            WriteTestLog(Text);
            // Closing the dialog returns control to ShowDialog in DoUmsaetzeBarclay.
            mfrm?.DoClose();
        }


        private void btnStart_Click(object sender, EventArgs e)
        {
            DoScraping_Barclaycard();
        }

        private void DoScraping_Barclaycard()
        {
            SetWebViewEnvironment();
            InitMibelixWebView();
            // A non-empty WebView2RuntimeVersion is taken to mean the runtime is installed;
            // otherwise the user is told and the dialog closes.
            if (mibelixWebScraper != null && mibelixWebScraper.WebView2RuntimeVersion != null && mibelixWebScraper.WebView2RuntimeVersion != "")
            {
                Log.Add("WebViewRuntimeVersion : " + mibelixWebScraper.WebView2RuntimeVersion);
                // Settings and data source values must all be set before StartScraping runs the
                // control file.
                SetSettings_Barclaycard();
                SetDataSourceValues_Barclaycard();

                TestWebScraperLog();
                StartScraping();
            }
            else
            {
                Log.Add("Fehler: mibelixWebScraper = null: " + (mibelixWebScraper == null).ToString());
                if (mibelixWebScraper != null)
                {
                    Log.Add("      : WebViewRuntimeVersion : " + (mibelixWebScraper.WebView2RuntimeVersion == null).ToString());
                }

                MessageBox.Show("Die benötigte Komponente (Microsoft Edge Webview Runtime) ist noch nicht installiert." + Environment.NewLine +
                    "Sobald diese installiert ist können Sie den Abruf neu versuchen.", "Barclays Abruf");
                // Global.isFailed is still true here, so DoUmsaetzeBarclay returns false with code
                // 8000 recorded.
                Global.Error.AddError("Benötigte Komponente noch nicht installiert.", 8000);
                mfrm.DoClose();
            }
        }

        private void SetSettings_Barclaycard()
        {
            // The control file is read from the executable's folder, and the result file goes to
            // the export folder.
            string controlFilePath = Path.Combine(Application.StartupPath, "barclays.xml");
            string resultFilePath = Path.Combine(exportPath, "barclays.xlsx");
            mibelixWebScraper.Settings.ControlFilePath = controlFilePath;
            mibelixWebScraper.Settings.ResultFilePath = resultFilePath;
            mibelixWebScraper.Settings.ControlRoute = "default";
            mibelixWebScraper.Settings.IsWebViewFormVisible = true;
            mibelixWebScraper.Settings.ExecutionDelay = 2500;

            // Debug execution mode is switched on only when Global.ExtendedLog is set.
            if (Global.ExtendedLog)
                mibelixWebScraper.SetExecutionMode(ExecutionMode.Debug);
        }

        private void SetDataSourceValues_Barclaycard()
        {
            // Keys are the DataSourceKey member names as strings.
            mibelixWebScraper.SetDataSourceValue(DataSourceKey.Username.ToString(), Global.Zugang.Username);
            mibelixWebScraper.SetDataSourceValue(DataSourceKey.Password.ToString(), Global.Zugang.Password);

            mibelixWebScraper.SetDataSourceValue(DataSourceKey.FromDate.ToString(), Global.VonDatum);
            mibelixWebScraper.SetDataSourceValue(DataSourceKey.ToDate.ToString(), Global.BisDatum);
        }


        private void StartScraping()
        {
            mibelixWebScraper.DoScraping();
        }

        private void TestWebScraperLog()
        {
            // Writes a marker entry into the scraper's log before the run starts.
            mibelixWebScraper.WriteLog("TestForm ");

            var webScLog = mibelixWebScraper.GetLog();
        }

        /// <summary>
        /// Writes to both the scraper log and Log. Requires mibelixWebScraper to exist.
        /// </summary>
        private void WriteTestLog(string str)
        {
            mibelixWebScraper.WriteLog(str);
            Log.Add(str);
        }

    }
}
