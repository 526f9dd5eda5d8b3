/*
 * Runs one bank scraping session and collects the resulting transactions in Global.Umsaetze.
 * DoUmsaetze sets up paths and the date range, then opens ConnWin modally. The window's Loaded
 * event calls StartScrapingByForm, which sets the WebView environment, builds the scraper, lets
 * subclasses pick the export file and route, loads or downloads the control file, checks versions
 * and starts scraping. Scraper events report back: JSON rows go through ReadUmsFromJson,
 * downloaded files through ImportCSV, and ProcessCompleted closes the dialog, after which
 * DoUmsaetze returns IsSuccessful. Subclasses override SetFileNames, SetRoute, ReadUmsFromJson and
 * ImportCSV for each bank.
 */
using Mibelix.Banco.Import;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using System;
using Mibelix.WebScraping.ControlFile;
using Mibelix.WebScraping.Web;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using Mibelix.WebScraping;
using System.Windows.Forms;
using Newtonsoft.Json;
using Mibelix.Banco.ScrapingNeu.ScrapingService;
using System.IO;


namespace Mibelix.Banco.ScrapingNeu
{
    class ScrapeBaseClass
    {
        /// <summary>
        /// Created in InitMibelixWebView during the dialog's Loaded handler. It stays null if that
        /// handler never runs.
        /// </summary>
        protected MibelixWebScraper mibelixWebScraper = null;

        string logPath = "";
        string userDataPath = "";
        string exportPath = "";
        string controlPath = "";

        string xmlFile = "";

        /// <summary>
        /// Set by SetFileNames overrides and combined with exportPath in SetSettings to form the
        /// scraper's result file path.
        /// </summary>
        protected string exportFile = "";

        /// <summary>
        /// Set to true by any parsed result event, or by an import that yields at least one
        /// transaction. Nothing in DoUmsaetze resets it, so a later run on the same instance starts
        /// with the previous value.
        /// </summary>
        bool IsSuccessful = false;

        /// <summary>
        /// Filled by the ControlFileLoaded handler. A value of 0 means no usable control file
        /// version, which LoadControlFile treats as failure.
        /// </summary>
        int mControlFileVersion = 0;
        string mMinDLLVersion = "";

        /// <summary>
        /// Returns true when the run produced data. It blocks in ShowDialog until the dialog
        /// closes, and all scraping happens inside that modal loop. Any exception is recorded as a
        /// critical error and yields false.
        /// </summary>
        public bool DoUmsaetze(string dataPath, string text)
        {
            try
            {
                controlPath = dataPath;
                logPath = Path.Combine(dataPath, "WebViewLog.txt");
                userDataPath = Path.Combine(dataPath, "webview2\\");
                exportPath = Path.Combine(dataPath, "export\\");

                // The control file name depends on the bank code; for example, BLZ 12345678 gives
                // wv_12345678.xml, which is looked up in dataPath.
                xmlFile = "wv_" + Global.Zugang.BLZ + ".xml";

                if (string.IsNullOrEmpty(Global.VonDatum))
                {
                    // An empty start date defaults to 89 days before today, in dd.MM.yyyy format
                    // like the end date.
                    Global.VonDatum = DateTime.Now.AddDays(-89).ToString("dd.MM.yyyy");
                }

                if (string.IsNullOrEmpty(Global.BisDatum))
                {
                    Global.BisDatum = DateTime.Now.ToString("dd.MM.yyyy");
                }
                Log.Add("DoUmsaetze: Von Datum   " + Global.VonDatum);
                Log.Add("DoUmsaetze: Bis Datum   " + Global.BisDatum);

                // The list is replaced before each run, and the scraper event handlers add to it.
                Global.Umsaetze = new List<MibelixUmsatz>();

                // StartScrapingByForm is the start callback, so it runs on the UI thread when the
                // window loads.
                mfrm = new ConnWin(text, "Initialisieren", StartScrapingByForm);
                mfrm.ShowDialog();
                Log.Add("  Form closed");

                Log.Add("-------------------mibelixWebScraping-Log------------------");
                // This relies on StartScrapingByForm having created mibelixWebScraper while the
                // dialog was open. If it never ran, the exception is caught below and the method
                // returns false.
                Log.Add(mibelixWebScraper.GetLog());
                Log.Add("-------------------mibelixWebScraping-Log Ende------------------");

                mfrm = null;

                return IsSuccessful;
            }
            catch (Exception ex)
            {
                Global.Error.AddError("DoUmsaetze Error: " + ex.Message + "|" + ex.StackTrace, errCodes.Critical);
                return false;
            }

        }
        object mFrm;   // als object gehalten: die Klasse lädt ohne WPF (Tests unter Mono)
        /// <summary>
        /// Casts the object field back to ConnWin. It yields null before the dialog exists and
        /// after DoUmsaetze clears it.
        /// </summary>
        ConnWin mfrm { get { return (ConnWin)mFrm; } set { mFrm = value; } }


        /// <summary>
        /// A log path is passed only when Global.WriteLogFile is set. Handlers are attached here,
        /// before any control file is loaded, so ControlFileLoaded can fill the version fields that
        /// LoadControlFile checks.
        /// </summary>
        void InitMibelixWebView()
        {
            if (Global.WriteLogFile)
            {
                mibelixWebScraper = new MibelixWebScraper(logPath);
            }
            else
            {
                mibelixWebScraper = new MibelixWebScraper(null);
            }

            // Event handlers for events of the web scraper.
            mibelixWebScraper.ControlFileLoaded += MibelixWebScraper_ControlFileLoaded;
            mibelixWebScraper.NextControlPageLoaded += MibelixWebScraper_NextControlPageLoaded;
            mibelixWebScraper.ResultDataParsed += MibelixWebScraper_ResultDataParsed;
            mibelixWebScraper.DownloadCompleted += MibelixWebScraper_DownloadCompleted;
            mibelixWebScraper.ProcessCompleted += MibelixWebScraper_ProcessCompleted;

            mibelixWebScraper.Settings.IsWebViewReadOnly = false;
            mibelixWebScraper.Settings.ActionTimeout = 20000;
        }

        /// <summary>
        /// The user data path goes into WebViewEnvironment before the scraper is constructed in
        /// InitMibelixWebView.
        /// </summary>
        void SetWebViewEnvironment()
        {
            SetUserDataPath();
        }

        void SetUserDataPath()
        {
            WebViewEnvironment.UserDataPath = userDataPath;
        }

        /// <summary>
        /// Empty by default. Overrides set exportFile and may also change scraper settings, since
        /// the scraper already exists when this runs.
        /// </summary>
        protected virtual void SetFileNames()
        {

        }
        void SetProxyServer()
        {
            WebViewEnvironment.ProxyServerHost = "192.168.74.XX";
            WebViewEnvironment.ProxyServerPort = 3128;
            WebViewEnvironment.ProxyServerUsername = "name";
            WebViewEnvironment.ProxyServerPassword = "pass";
        }


        #region "Event handlers for events of the web scraper"

        /// <summary>
        /// The control file version becomes an integer through StringToInt, and the minimum DLL
        /// version is kept as text. LoadControlFile compares both after each load.
        /// </summary>
        private void MibelixWebScraper_ControlFileLoaded(object sender, ControlFileLoadedEventArgs e)
        {
            Log.Add("Control-File: Version = " + e.Version);
            Log.Add("Control-File: Min-Version = " + e.MinDllVersion);

            mControlFileVersion = MibelixProcs.StringToInt(e.Version);
            mMinDLLVersion = e.MinDllVersion;
        }

        /// <summary>
        /// Shows the step number in the dialog, and does nothing when no dialog is open.
        /// </summary>
        private void MibelixWebScraper_NextControlPageLoaded(object sender, NextControlPageLoadedEventArgs e)
        {
            if (mfrm != null)
            {
                mfrm.AppendText("Schritt: " + e.PageIndex);
            }
        }
        /// <summary>
        /// Any parsed result, whatever its type, counts as success. Balance data goes to
        /// Global.Saldo, and single result rows go to the overridable transaction parser.
        /// </summary>
        private void MibelixWebScraper_ResultDataParsed(object sender, ResultDataParsedEventArgs e)
        {
            Log.Add("MibelixWebScraper_ResultDataParsed");
            Log.Add("MibelixWebScraper_ResultDataParsed: " + e.ResultDataType);
            Log.Add(e.Data);

            IsSuccessful = true;

            if (e.ResultDataType == ResultDataType.AccountBalance)
            {
                Procs.GetSaldoFromNode(e.Data);
                Log.Add("ReadSaldo: Saldo = " + Global.Saldo.Wert);
            }
            else if (e.ResultDataType == ResultDataType.SingleResultRow)
            {
                ReadUmsFromJson(e.Data);
            }
        }



        /// <summary>
        /// The downloaded file is handed to ImportCSV, which subclasses may override.
        /// </summary>
        private void MibelixWebScraper_DownloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            mfrm.AppendText("DownloadCompleted: " + e.ResultFilePath);

            ImportCSV(e.ResultFilePath);
        }

        /// <summary>
        /// Closes the dialog whether or not the run succeeded, which ends ShowDialog in DoUmsaetze.
        /// The value returned to the caller comes from IsSuccessful, not from e.IsSuccess.
        /// </summary>
        private void MibelixWebScraper_ProcessCompleted(object sender, ProcessCompletedEventArgs e)
        {
            Log.Add("MibelixWebScraper_ProcessCompleted: " + e.IsSuccess.ToString());
            if (!e.IsSuccess)
            {
                Log.Add("MibelixWebScraper_ProcessCompleted: Error:" + e.Error.ToString());
            }


            if (mfrm != null)
            {
                mfrm.DoClose();
            }
        }


        #endregion "Event handlers for events of the web scraper"

        /// <summary>
        /// Order matters: the environment must be set before the scraper is created, the settings
        /// before the control file is loaded, and the data source values before DoScraping. A null
        /// or empty runtime version is taken to mean the WebView2 runtime is missing.
        /// </summary>
        void StartScrapingByForm()
        {
            SetWebViewEnvironment();
            InitMibelixWebView();
            if (mibelixWebScraper != null && mibelixWebScraper.WebView2RuntimeVersion != null && mibelixWebScraper.WebView2RuntimeVersion != "")
            {
                Log.Add("WebViewRuntimeVersion : " + mibelixWebScraper.WebView2RuntimeVersion);

                // Overrides may touch mibelixWebScraper.Settings, for example the LBB timeout, so
                // this call comes after InitMibelixWebView.
                SetFileNames();

                SetSettings();

                if (LoadControlFile())
                {
                    SetDataSourceValues();
                    StartScraping();
                }
                else
                {
                    // When the control file fails, the dialog closes without scraping.
                    // LoadControlFile has already written the reason to Global.Error.
                    if (mfrm != null)
                    {
                        mfrm.DoClose();
                    }
                }

            }
            else
            {
                Log.Add("Fehler: mibelixWebScraper = null: " + (mibelixWebScraper == null).ToString());
                if (mibelixWebScraper != null)
                {
                    Log.Add("      : WebViewRuntimeVersion : " + (mibelixWebScraper.WebView2RuntimeVersion == null).ToString());
                }
                System.Windows.Forms.MessageBox.Show("Die benötigte Komponente (Microsoft Edge Webview Runtime) ist noch nicht installiert.\r\nSobald diese installiert ist können Sie den Abruf neu versuchen.", "Screenscraping Abruf");
                Global.Error.AddError("Benötigte Komponente noch nicht installiert.", errCodes.Critical);
                mfrm.DoClose();
            }

        }

        /// <summary>
        /// The control file comes from controlPath and results go to exportPath plus exportFile;
        /// for example, Scrape_DKB writes to export\dkb.xlsx under dataPath.
        /// </summary>
        void SetSettings()
        {
            //  Settings for web scraping :

            string controlfilePath = Path.Combine(controlPath, xmlFile);
            string resultFilePath = Path.Combine(exportPath, exportFile);
            mibelixWebScraper.Settings.ControlFilePath = controlfilePath;
            mibelixWebScraper.Settings.ResultFilePath = resultFilePath;
            SetRoute();
            mibelixWebScraper.Settings.IsWebViewFormVisible = true;
            mibelixWebScraper.Settings.ExecutionDelay = 2500;
            if (Global.ExtendedLog)
            {
                mibelixWebScraper.SetExecutionMode(ExecutionMode.ConnectionMonitoring);
            }
        }

        /// <summary>
        /// Default route, which Scrape_ING overrides with "export".
        /// </summary>
        protected virtual void SetRoute()
        {
            mibelixWebScraper.Settings.ControlRoute = "default";
        }
        /// <summary>
        /// Hands the credentials, the date range and the account identifiers from Global to the
        /// scraper under the DataSourceKey names.
        /// </summary>
        void SetDataSourceValues()
        {
            mibelixWebScraper.SetDataSourceValue(DataSourceKey.Username.ToString(), Global.Zugang.Username);
            mibelixWebScraper.SetDataSourceValue(DataSourceKey.Password.ToString(), Global.Zugang.Password);
            mibelixWebScraper.SetDataSourceValue(DataSourceKey.Date1.ToString(), Global.VonDatum);
            mibelixWebScraper.SetDataSourceValue(DataSourceKey.Date2.ToString(), Global.BisDatum);
            mibelixWebScraper.SetDataSourceValue(DataSourceKey.AccountNumber.ToString(), Global.Zugang.AccountNr);
            mibelixWebScraper.SetDataSourceValue(DataSourceKey.Iban.ToString(), Global.Zugang.Iban);
        }


        const string API_KEY = "YOUR_API_KEY";

        /// <summary>
        /// Returns false when no control file could be loaded or the program's DLL is older than
        /// the control file requires. A missing file is downloaded first. The server version is
        /// then compared with the loaded one, and a newer file replaces the local copy and is
        /// loaded again. Server errors are only logged, so an existing local file still works
        /// without the service.
        /// </summary>
        bool LoadControlFile()
        {
            mfrm.AppendText("Steuerdatei laden");
            string controlFile = mibelixWebScraper.Settings.ControlFilePath;
            Log.Add(controlFile);

            ScrapingControlFile service = new ScrapingControlFile();

            if (!File.Exists(controlFile))
            {
                Log.Add("Steuerdatei existiert nicht");
                DownloadControlFile(service, controlFile);
            }

            Log.Add("Steuerdatei laden");
            mibelixWebScraper.LoadControlFile(controlFile);

            try
            {
                int actVersion = service.getActualControlFileVersion(API_KEY, ProgramType.eBanco, Global.Zugang.BLZ);
                Log.Add("Steuerdatei Version auf Server = " + actVersion);
                if (actVersion > mControlFileVersion)
                {
                    mfrm.AppendText("Steuerdatei veraltet");
                    Log.Add("Steuerdatei veraltet " + mControlFileVersion);
                    DownloadControlFile(service, controlFile);

                    Log.Add("Steuerdatei neu laden");
                    mfrm.AppendText("Steuerdatei neu laden");
                    mibelixWebScraper.LoadControlFile(controlFile);
                }
            }
            catch (Exception ex)
            {
                Log.Add("Fehler bei Version auf Server: " + ex.ToString());
            }

            // This check also covers a failed download, since a file that never arrived leaves no
            // file or a zero version.
            if (!System.IO.File.Exists(controlFile) || mControlFileVersion == 0)
            {
                Global.Error.Code = errCodes.Critical;
                Global.Error.Text = "Steuerdatei konnte nicht geladen werden.";
                Log.Add("Steuerdatei nicht vorhanden oder nicht geladen");
                return false;
            }
            // Dots are stripped before the conversion, so 2.1.5 becomes 215 and the versions are
            // compared as plain integers.
            int minVersion = MibelixProcs.StringToInt(mMinDLLVersion.Replace(".", ""));
            int dllVersion = MibelixProcs.StringToInt(Global.DllVersion.Replace(".", ""));
            Log.Add("minVersion = " + minVersion + " / dllVersion = " + dllVersion);
            if (minVersion > dllVersion)
            {
                Global.Error.Code = errCodes.ImportantMsg;
                string extraText = GetExtraInformation(service);
                // The message box appears only when the service returns no extra text. Otherwise
                // that text is left in Global.Error for the caller.
                if (string.IsNullOrEmpty(extraText))
                {
                    Global.Error.Text = "Sie benötigen ein Update für MIBELIX-BanCo auf Version " + mMinDLLVersion;
                    System.Windows.Forms.MessageBox.Show(Global.Error.Text + Environment.NewLine + "Bitte prüfen Sie, ob eine automatisches Update verfügbar ist oder prüfen Sie die aktuellen Hinweis auf der Homepage von MIBELIX-BanCo.", "Update nötig");
                }
                else
                {
                    Global.Error.Text = extraText;
                }                
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the file only when the server reports a version above 0. Any failure is logged,
        /// and the caller continues with whatever file exists.
        /// </summary>
        void DownloadControlFile(ScrapingControlFile service, string file)
        {
            try
            {
                mfrm.AppendText("Steuerdatei vom Server laden");
                Response response = service.getActualControlFile(API_KEY, ProgramType.eBanco, Global.Zugang.BLZ);
                if (response.Version > 0)
                {
                    File.WriteAllText(file, response.ControlFileContent);
                }
            }
            catch (Exception ex)
            {
                Log.Add("DownloadControlFile: " + ex.ToString());
            }

        }

        /// <summary>
        /// Returns the service's ExtraInformation for the fixed key "barclays", or an empty string
        /// on any exception.
        /// </summary>
        string GetExtraInformation(ScrapingControlFile service)
        {
            string text;
            try
            {
                Response response = service.getActualControlFile(API_KEY, ProgramType.eBanco, "barclays");
                text = response.ExtraInformation;
            }
            catch (Exception ex)
            {
                Log.Add("DownloadControlFile: " + ex.ToString());
                text = "";
            }
            return text;
        }

        string GetUpdateInformation(ScrapingControlFile service)
        {
            string text;
            try
            {
                Response response = service.getActualControlFile(API_KEY, ProgramType.eBanco, "barclays");
                text = response.ExtraInformation;
            }
            catch (Exception ex)
            {
                Log.Add("DownloadControlFile: " + ex.ToString());
                text = "";
            }
            return text;
        }

        void StartScraping()
        {
            mibelixWebScraper.DoScraping();
        }

        /// <summary>
        /// Default row layout: field 0 is the purpose text, field 1 is the amount, optionally
        /// followed by '/' and a second purpose line, and field 2 is the booking date. Rows with
        /// only two fields take the previous row's booking date, and the value date falls back to
        /// the booking date.
        /// </summary>
        protected virtual void ReadUmsFromJson(string json)
        {
            List<List<string>> items = JsonConvert.DeserializeObject<List<List<string>>>(json);

            if (items == null)
            {
                Log.Add("  JsonConvert = null");
                return;
            }

            string lastBuchung = "";

            foreach (List<string> item in items)
            {
                if (item.Count > 1)
                {
                    MibelixUmsatz umsatz = new MibelixUmsatz();

                    umsatz.VWZ.SetText(1, item[0]);

                    string amount = item[1];
                    if (amount.Contains("/"))
                    {
                        int pos = amount.IndexOf("/");
                        if (pos < amount.Length - 2)
                        {
                            umsatz.VWZ.SetText(2, MibelixProcs.Right(amount, amount.Length - pos - 1));
                        }
                        amount = MibelixProcs.Left(amount, pos);
                    }

                    Procs.GetAmount(amount, ref umsatz);

                    if (item.Count > 2)
                    {
                        Procs.GetBuchung(item[2], ref umsatz);
                        lastBuchung = umsatz.Buchungsdatum;
                    }
                    else
                    {
                        // Until a row with a date has appeared, lastBuchung is empty.
                        umsatz.Buchungsdatum = lastBuchung;
                    }
                    if (string.IsNullOrWhiteSpace(umsatz.Wertstellungsdatum))
                    {
                        umsatz.Wertstellungsdatum = umsatz.Buchungsdatum;
                    }

                    Global.Umsaetze.Add(umsatz);
                }
                else
                {
                    Log.Add("ReadUmsFromJson: item.Count = " + item.Count);
                    Log.Add("ReadUmsFromJson: item = " + item);
                }

            }
        }

        /// <summary>
        /// Builds frmImport from the downloaded file, and its SSC balance replaces the global
        /// balance when it is not empty. Success is set only when transactions were found. Errors
        /// are logged and leave IsSuccessful unchanged.
        /// </summary>
        protected virtual void ImportCSV(string importFile)
        {
            try
            {
                Log.Add("ImportCSV");
                Import.frmImport import = new Import.frmImport(importFile, "");

                if (!string.IsNullOrEmpty(import.SSCSaldo))
                {
                    Global.Saldo.Wert = import.SSCSaldo;
                }

                List<MibelixUmsatz> umsList = import.GetScreenscrapingUms();
                if (umsList == null)
                {
                    Log.Add("ImportCSV: umsList = null");
                    return;
                }

                Log.Add("ImportCSV: AnzUms = " + umsList.Count);

                foreach (MibelixUmsatz u in umsList)
                {
                    Log.Add("ImportCSV: " + u.Buchungsdatum + " " + u.Betrag.Wert);
                    Global.Umsaetze.Add(u);
                }
                if (umsList.Count > 0)
                {
                    IsSuccessful = true;
                }
            }
            catch (Exception ex)
            {
                Log.Add("ImportCSV: " + ex.ToString());
            }
        }

    }
}
