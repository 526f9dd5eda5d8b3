/*
 * Runs one scraping pass from a control file deserialized by LoadControlFile; without a loaded
 * file the run ends at once with ControlFileNotLoaded. DoScraping starts Run on a background
 * thread. Run walks the pages of the route named in Settings.ControlRoute in order, checks each
 * page's identifier, raises NextControlPageLoaded and hands every control to DoActions, which
 * turns its actions into page scripts, result parsing or a download. The first error stops the
 * run, and Complete reports it through ProcessCompleted. Every step logs through WriteLog, which
 * keeps a locked in-memory copy and can also append to a file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Mibelix.WebScraping.App;
using Mibelix.WebScraping.ControlFile;
using Mibelix.WebScraping.Scraping;
using Mibelix.WebScraping.Web;
using Newtonsoft.Json.Linq;

namespace Mibelix.WebScraping
{
    /// <summary>
    /// Runs a control file against a bank's web site: for each page of the chosen route it waits for the
    /// page, fills and clicks its controls through the page scripts (ScriptManager) and hands result
    /// tables/balances (HtmlParser) and downloads on through its events.
    /// </summary>
    public class MibelixWebScraper
    {
        /// <summary>
        /// ControlFileLoaded fires on the thread that calls LoadControlFile; the other four fire on
        /// the background thread started by DoScraping, so handlers that touch a UI must switch
        /// threads themselves.
        /// </summary>
        public event EventHandler<ControlFileLoadedEventArgs> ControlFileLoaded;
        public event EventHandler<NextControlPageLoadedEventArgs> NextControlPageLoaded;
        public event EventHandler<ResultDataParsedEventArgs> ResultDataParsed;
        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        public event EventHandler<ProcessCompletedEventArgs> ProcessCompleted;

        /// <summary>
        /// Settings are read at each use during the run, not copied when it starts.
        /// </summary>
        public ScraperSettings Settings { get; } = new ScraperSettings();

        readonly string _logPath;
        /// <summary>
        /// _log is both the in-memory log and the lock object shared by WriteLog and GetLog.
        /// </summary>
        readonly StringBuilder _log = new StringBuilder();
        readonly WebViewStandIn _webView = new WebViewStandIn();
        /// <summary>
        /// Any mode other than Normal adds actions, scripts and, on an unrecognized page, its HTML
        /// to the log.
        /// </summary>
        ExecutionMode _mode = ExecutionMode.Normal;
        /// <summary>
        /// Null until LoadControlFile succeeds, and reset to null when a load fails.
        /// </summary>
        ControlFileData _controlFile;

        /// <param name="logPath">log file; null: log in memory only</param>
        public MibelixWebScraper(string logPath)
        {
            _logPath = logPath;
            // AppGlobal is static, so each new scraper replaces the data source values that
            // earlier instances set.
            AppGlobal.DataSourceValues = new DataSourceValues();
        }

        public string WebView2RuntimeVersion => WebViewStandIn.RuntimeVersion;

        public void SetExecutionMode(ExecutionMode mode) => _mode = mode;

        /// <summary>
        /// A null value is stored as an empty string.
        /// </summary>
        public void SetDataSourceValue(string key, string value) => AppGlobal.DataSourceValues.Add(key, value ?? "");

        public void LoadControlFile(string path)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    // A missing file or invalid XML throws here and is caught below.
                    _controlFile = (ControlFileData)new XmlSerializer(typeof(ControlFileData)).Deserialize(stream);
                }
                WriteLog("LoadControlFile: " + path + " Version " + _controlFile.Version);
                ControlFileLoaded?.Invoke(this, new ControlFileLoadedEventArgs { Version = _controlFile.Version, MinDllVersion = _controlFile.MinDllVersion });
            }
            catch (Exception ex)
            {
                // A failed load also drops any control file loaded earlier.
                _controlFile = null;
                WriteLog("LoadControlFile: " + ex.Message);
            }
        }

        /// <summary>Starts the run in the background; ProcessCompleted tells its end.</summary>
        public void DoScraping()
        {
            // Complete runs on the same thread right after Run returns, so ProcessCompleted fires
            // once for each call.
            new Thread(() => Complete(Run())) { IsBackground = true }.Start();
        }

        ProcessError Run()
        {
            try
            {
                if (_controlFile == null) return ProcessError.ControlFileNotLoaded;
                // Route names are compared case-sensitively; if names repeat, the first route
                // wins.
                var route = _controlFile.Routes.FirstOrDefault(r => r.Name == Settings.ControlRoute);
                if (route == null) return ProcessError.RouteNotFound;

                for (int i = 0; i < route.Pages.Count; i++)
                {
                    // The position is written back into the loaded route entry.
                    route.Pages[i].PageIndex = i;
                    var page = _controlFile.Pages.FirstOrDefault(p => p.Id == route.Pages[i].Id);
                    if (page == null) return ProcessError.PageNotRecognized;
                    // An empty Url keeps the page reached through the previous page's actions,
                    // such as a click.
                    if (page.Url != "" && !_webView.Navigate(page.Url)) return ProcessError.NavigationFailed;
                    // The pause applies only between pages, never before the first; ExecutionDelay
                    // defaults to 0.
                    if (i > 0) Thread.Sleep(Settings.ExecutionDelay);
                    // The stand-in engine has loaded the page completely, so a missing identifier will not come later.
                    if (page.Identifier != "" && !_webView.Exists(page.Identifier))
                    {
                        WriteLog("Seite nicht erkannt: " + page.Id + " (" + _webView.Source + ")");
                        if (_mode != ExecutionMode.Normal) WriteLog(_webView.Html);
                        return ProcessError.PageNotRecognized;
                    }
                    WriteLog("Seite " + i + ": " + page.Id);
                    NextControlPageLoaded?.Invoke(this, new NextControlPageLoadedEventArgs { PageId = page.Id, PageIndex = i });

                    foreach (var control in page.Controls)
                    {
                        // The first control that fails ends the whole run with its error.
                        var error = DoActions(control);
                        if (error != ProcessError.None) return error;
                    }
                }
                return ProcessError.None;
            }
            catch (Exception ex)
            {
                // ex.ToString() also logs the stack trace.
                WriteLog("DoScraping: " + ex);
                return ProcessError.Exception;
            }
        }

        ProcessError DoActions(ControlElement control)
        {
            // Built once and used for every action of this control.
            string xpath = control.GetXPath();
            foreach (var action in control.Actions)
            {
                if (_mode != ExecutionMode.Normal) WriteLog("  " + action.TypeAsString + " " + xpath);
                // Navigate and Download take their URL from action.Value rather than from an
                // element, so they skip the element check; an empty xpath skips it as well.
                if (xpath != "" && action.Type != ActionType.Navigate && action.Type != ActionType.Download && !_webView.Exists(xpath))
                {
                    WriteLog("Element nicht gefunden: " + xpath);
                    return ProcessError.ElementNotFound;
                }
                switch (action.Type)
                {
                    case ActionType.Navigate:
                        if (!_webView.Navigate(action.Value)) return ProcessError.NavigationFailed;
                        break;
                    case ActionType.Input:
                        Execute(ScriptManager.GetScript_SetInputValue(xpath, action.PropertyName, action.Value));
                        break;
                    case ActionType.Checkbox:
                        Execute(ScriptManager.GetScript_SetCheckBoxValue(xpath, action.PropertyName, action.ValueAsBoolean));
                        break;
                    case ActionType.Select:
                        Execute(ScriptManager.GetScript_SetSelectValue(xpath, action.PropertyName, action.Value, action.Pattern));
                        break;
                    case ActionType.Click:
                        Execute(ScriptManager.GetScript_SetClick(xpath));
                        break;
                    case ActionType.Link:
                        Execute(ScriptManager.GetScript_NavigateFromLinkUrl(xpath));
                        break;
                    case ActionType.Empty:
                        Execute(ScriptManager.GetScript_SetEmptyAction());
                        break;
                    case ActionType.Result:
                        // With no xpath, the whole page HTML is parsed; otherwise only the
                        // element's outer HTML is parsed.
                        ParseResult(action.DataType, xpath == "" ? _webView.Html : _webView.GetOuterHtml(xpath));
                        break;
                    case ActionType.Download:
                        Directory.CreateDirectory(Path.GetDirectoryName(Settings.ResultFilePath));
                        // The same ResultFilePath is used for each download, so a later download
                        // in the run overwrites an earlier one.
                        if (!_webView.Download(action.Value, Settings.ResultFilePath)) return ProcessError.NavigationFailed;
                        DownloadCompleted?.Invoke(this, new DownloadCompletedEventArgs { ResultFilePath = Settings.ResultFilePath });
                        break;
                }
                // Checked after every action, so a failure the web view records during a script
                // ends the run as NavigationFailed even though the action itself returned
                // normally.
                if (_webView.LastError != "")
                {
                    WriteLog("Seite konnte nicht geladen werden: " + _webView.LastError);
                    return ProcessError.NavigationFailed;
                }
            }
            return ProcessError.None;
        }

        void Execute(string script)
        {
            if (_mode != ExecutionMode.Normal) WriteLog("    " + script);
            _webView.ExecuteScript(script);
        }

        /// <summary>A balance is handed on as its amount text, booking rows as a JSON array of rows.</summary>
        void ParseResult(ResultDataType dataType, string html)
        {
            // Balance, AccountBalance and ConsoleAndFile are all parsed as balances; every other
            // type is parsed as booking rows (Sales).
            bool balance = dataType == ResultDataType.Balance || dataType == ResultDataType.AccountBalance || dataType == ResultDataType.ConsoleAndFile;
            HtmlResult result = new HtmlParser().ParseResult(html, balance ? ResultDataType.Balance : ResultDataType.Sales);
            string data = result.Data;
            if (balance)
            {
                // Balance data must be a JSON array; only its first element goes on. For example,
                // ["1.234,56"] yields 1.234,56, and [] yields "". An empty or non-JSON string
                // throws, and Run reports that as Exception.
                var ja = JArray.Parse(data);
                data = ja.Count > 0 ? ja[0].ToString() : "";
            }
            WriteLog("Ergebnis " + dataType + ": " + data);
            ResultDataParsed?.Invoke(this, new ResultDataParsedEventArgs { ResultDataType = dataType, Data = data });
        }

        void Complete(ProcessError error)
        {
            WriteLog("ProcessCompleted: " + error);
            // IsSuccess is true only for ProcessError.None.
            ProcessCompleted?.Invoke(this, new ProcessCompletedEventArgs { IsSuccess = error == ProcessError.None, Error = error });
        }

        public void WriteLog(string text)
        {
            // The timestamp uses the current culture's date format.
            string line = DateTime.Now.ToString() + ": " + text + Environment.NewLine;
            lock (_log)
            {
                _log.Append(line);
                if (!string.IsNullOrEmpty(_logPath))
                {
                    // IO errors on the file are ignored so the run goes on; the line still stays
                    // in memory.
                    try { File.AppendAllText(_logPath, line); } catch (IOException) { }
                }
            }
        }

        public string GetLog()
        {
            // Returns a copy taken under the lock, so callers get a consistent snapshot while the
            // run is still writing.
            lock (_log) return _log.ToString();
        }
    }
}
