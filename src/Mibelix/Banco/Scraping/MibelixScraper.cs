/*
 * Downloads account transactions and the balance for a few bank codes by driving a browser, and
 * fetches, caches and loads the per-bank XML step script from the Service1 web service. DoUmsaetze
 * admits only the supported codes. InitBrowser then resets the shared Global state and loads the
 * script through ParseXmlFile and LoadXml, and pDoUmsaetzeBrowser opens a frmBrowser and hands it
 * to a bank-specific handler class. LoadXml turns each child of the script's htmlnodes root into
 * an attribute dictionary in Global.formElements. pDoScrapeDkb walks those dictionaries with the
 * schritt cursor, fills inputs, clicks, navigates and finally reads the balance and transaction
 * table into Global.Saldo and Global.Umsaetze. Results, errors and the failure flag live in
 * Global, and callers read them back through the properties after a run.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Scraping.scraping.mibelix_banco.de;
using Mibelix.Banco.Scraping.Classes;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.CodeDom;
using System.IO;
using System.Windows.Forms;
using System.Web.Services.Description;
using System.Globalization;
using System.Reflection;
using System.Net;
using System.Xml;
using System.Linq;
using System.Management;
using Newtonsoft.Json;


namespace Mibelix.Banco.Scraping
{
    /// <summary>
    /// Per-run cursors and page state are kept on the instance, while transactions, balance,
    /// credentials, errors and the failure flag are kept in Global and reached through the
    /// properties below.
    /// </summary>
    public class MibelixScraper
    {
        #region interne Variablen
        /// <summary>
        /// Browser form created by pDoUmsaetzeBrowser for each run, with web as its WebBrowser
        /// control; pDoScrapeDkb and the Dkb helpers read the current page through web, so they can
        /// only run once the form exists.
        /// </summary>
        frmBrowser mfrm;
        WebBrowser web;
        public bool SingleStepDebug = false;
        public bool ShowBrowser = false;
        bool IsDkbTanDialog = false;
        bool CancelTanDialog = false;
        System.Windows.Forms.Timer tmrBrowser = new Timer();
        /// <summary>
        /// Index of the next entry of Global.formElements to execute. pDoScrapeDkb advances it and
        /// keeps it across calls, so each page load resumes after the step that caused it;
        /// InitBrowser sets it back to 0.
        /// </summary>
        int schritt = 0;
        /// <summary>
        /// Id prefix learned by FindAccountDkb from the account select box; when an element is not
        /// found by its plain id, pDoScrapeDkb retries the lookup with this prefix in front.
        /// </summary>
        string startID = "";

        string originalAccountNr;
        String _textProgress = "";
        XmlNodeList _payments;
        bool _foundLoginSubmit = false;
        bool _found = false;
        bool foundSaldo = false;
        private bool firstParsedHtml = false;
		Boolean onlyBrowserAbruf = true;
		CultureInfo culture = new CultureInfo("de-DE");
		private const string SCRAPING_EMPF = "EMPFAENGER";
        private const string SCRAPING_BUCHUNG = "BUCHUNG";
        private const string SCRAPING_WERTSTELLUNG = "WERTSTELLUNG";
        private const string SCRAPING_REASON = "REASON";
        private const string SCRAPING_CURRENCYFREMD = "CURRENCYFREMD";
        private const string SCRAPING_AMOUNTFREMD = "AMOUNTFREMD";
        private const string SCRAPING_CHANGERATE = "CHANGERATE";

        private const string SCRAPING_AMOUNT = "AMOUNT";
        private const string SCRAPING_CURRENCY = "CURRENCY";
        private const string SCRAPING_SALDO = "SALDO";
        /// <summary>
        /// Set only in LoadXml when a web service call throws; ParseXmlFile then reports the
        /// connection message and skips its refetch, and ParseXMLAuszug reports the connection
        /// message too.
        /// </summary>
        private bool IsErrorVerbindungZumServer = false;
        #endregion
        #region Properties
        private string _XmlPath { get; set; }
        public string csvFile { get; set; }
        public string SubAccountNr { get; set; }
        public string CSVUmsaetze { get; set; }
        public string _RootUrl { get; set; }
        public string _LogFile { get; set; }
        private string _UserAgent { get; set; }
        private string _programPath { get; set; }
        private string _dataPath { get; set; }

        public bool doLog { get; set; }

        /// <summary>
        /// While true, InitBrowser and DoTestUmsaetze skip ParseXmlFile and reuse the script
        /// already held in Global; the finally blocks set it after one failed run and clear it
        /// after a second one.
        /// </summary>
        private Boolean _reloadedFromCloud { get; set; }
        public List<Auszug> Auszuege { get; set; }

        /// <summary>
        /// These properties store nothing on the instance; they forward to Global, so a value set
        /// here is seen by the handler classes and by any other scraper instance.
        /// </summary>
        public Boolean ExtendedLog
        {
            get { return Global.ExtendedLog; }
            set { Global.ExtendedLog = value; }
        }

        public List<MibelixUmsatz> Umsaetze
        {
            get { return Global.Umsaetze; }
            set { Global.Umsaetze = value; }
        }
        public MibelixZugang Zugang
        {
            get { return Global.Zugang; }
            set { Global.Zugang = value; }
        }
        public MibelixError Error
        {
            get { return Global.Error; }
        }
        public MibelixSaldo Saldo
        {
            get { return Global.Saldo; }
            set { Global.Saldo = value; }
        }
        #endregion
        #region Konstruktur
        /// <summary>
        /// Clears the log for a new session; an exception from the culture lookup or the log is
        /// swallowed, leaving the field initializer's culture in place.
        /// </summary>
        public MibelixScraper()
        {
            try
            {
                
                culture = CultureInfo.GetCultureInfo("de-DE");
                Log.Clear();
            }
            catch
            {
            }
        }
        #endregion
        #region DoProgress
        public delegate void ProgressDel(int percent, String text);
        public event ProgressDel Progress;
        /// <summary>
        /// Converts a step number into a percentage of Global.maxProgress with integer division and
        /// raises Progress. For example, step 3 of 8 gives 3 * 100 / 8 = 37; when maxProgress is 0
        /// the step number is passed on unchanged.
        /// </summary>
        private void DoProgress(int point, string text)
        {
            try
            {
                int per = point;
                if (Global.maxProgress > 0)
                {
                    per = ((point * 100) / Global.maxProgress);
                }
                _textProgress = text;
                if (Progress != null)
                    Progress(per, text);
            }
            catch (Exception pex)
            {
                Global.Error.AddError("Interner Fehler: " + pex.Message + "|" + pex.StackTrace, 9001);
            }
        }
        #endregion

        #region pSetPaths
        public void SetPaths(string programmPath, string dataPath)
        {
            try
            {
                _programPath = programmPath;
                _dataPath = dataPath;
            }catch(Exception pex)
            {
                Global.Error.AddError("Interner Fehler SetPaths: " + pex.Message + "|" + pex.StackTrace, 9001);
            }

        }
        #endregion

        #region pGetUmsatz
        /// <summary>
        /// Returns null when the shared list is null or empty; otherwise the index goes straight to
        /// the list, so an index outside 0..Count-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public MibelixUmsatz GetUmsatz(int index)
        {
            if (Global.Umsaetze != null)
            {
                if (Global.Umsaetze.Count > 0)
                {
                    return Global.Umsaetze[index];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        } // End Function GetUmsatz
        #endregion

        #region GetAuszug
        /// <summary>
        /// Same pattern as GetUmsatz but over the instance's Auszuege list: null when the list is
        /// missing or empty, otherwise the index is used directly.
        /// </summary>
        public Auszug GetAuszug(int index)
        {
            if (Auszuege != null)
            {
                if (Auszuege.Count > 0)
                {
                    return Auszuege[index];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        } // End Function GetAuszug
        #endregion

        #region pGetUmsatzCount
        /// <summary>
        /// Gives 0 instead of throwing when no transactions have been collected yet, which lets
        /// callers loop with GetUmsatz up to this count.
        /// </summary>
        public int GetUmsatzCount()
        {
            if (Global.Umsaetze != null)
            {
                return Global.Umsaetze.Count;
            }
            else
            {
                return 0;
            }
        }
        #endregion

        #region GetAuszugCount
        public int GetAuszugsCount()
        {
            if (Auszuege != null)
            {
                return Auszuege.Count;
            }
            else
            {
                return 0;
            }
        }
        #endregion

        #region pDoTestUmsaetze
        /// <summary>
        /// Prepares a run without a browser: it resets the balance to "0,00" dated today as
        /// yyyyMMdd, loads the script unless the previous run failed once, and writes the log
        /// header. The result is true exactly when Global.isFailed is false at the end.
        /// </summary>
        public Boolean DoTestUmsaetze(string testDatei)
        {
            IsErrorVerbindungZumServer=false;
            firstParsedHtml = false;
            try
            {
                Global.Saldo = new MibelixSaldo();
                Global.Saldo.Datum = DateTime.Now.ToString("yyyyMMdd");
                Global.Saldo.Wert = "0,00";
                foundSaldo = false;
                originalAccountNr = Zugang.AccountNr;
                // Logs a masked account number: the first three characters and then Length - 4
                // x's, so "ABCDEFG" is logged as "ABCxxx".
                if (originalAccountNr.Length > 4)
                    Log.WriteLog("OriginalAccountNr = " + originalAccountNr.Substring(0, 3) + new string('x', originalAccountNr.Length - 4));
                else
                    Log.WriteLog("OriginalAccountNr Len < 4");
                Global.Umsaetze = null;
                if (!_reloadedFromCloud)
                {
                    ParseXmlFile();
                }

                StartLog();
                if (!Global.isFailed)
                {                
                    Global.isFailed = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a null AccountNr, is recorded with code 99999 and marks
                // the run as failed.
                int lc_error = 99999;
                string info = "";
                Global.Error.AddError("DoTestUmsaetze() ErrorMessage: " + ex.Message + "|" + ex.StackTrace, lc_error);
                Global.isFailed = true;
            }
            finally
            {
                // After a first failure the flag is set so the next call reuses the loaded script
                // instead of calling ParseXmlFile again; a failure while the flag is already set
                // clears it, so the call after that loads the script anew.
                if (Global.isFailed)
                {
                    if (!_reloadedFromCloud)
                    {
                        _reloadedFromCloud = true;
                    }
                    else
                    {
                        _reloadedFromCloud = false;
                        Global.isFailed = true;
                    }
                }
            }

            if (Global.isFailed)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion

        #region pDoUmsatze
        /// <summary>
        /// Entry point for a date-range download. Only the six bank codes listed here reach
        /// pDoUmsaetzeBrowser; any other code logs a notice, shows a message box and returns false.
        /// </summary>
        public Boolean DoUmsaetze(string vonDatum, string bisDatum)
        {
            if ((Zugang.BLZ == "10011001") || (Zugang.BLZ == "12030000") || (Zugang.BLZ == "20130600")||(Zugang.BLZ=="90001001") || (Zugang.BLZ == "90001002") || (Zugang.BLZ == "90001003"))
            {
                return pDoUmsaetzeBrowser(vonDatum, bisDatum);
            }
            else
            {
                Log.Add("---------------------------");
                Log.Add("DoUmsaezte für BLZ " + Zugang.BLZ + " nicht unterstützt");
                Log.Add("---------------------------");
                System.Windows.MessageBox.Show("Der Abruf über Screenscraping für " + Zugang.BankName + " ist leider aktuell nicht mehr möglich.","Screenscraping für "+Zugang.BLZ);
                return false;
            }
        }

        /// <summary>
        /// Runs InitBrowser, creates the browser form and dispatches on Zugang.BLZ to one handler
        /// class, whose own return value becomes the result. When no handler matches, the result
        /// depends only on Global.isFailed.
        /// </summary>
        public Boolean pDoUmsaetzeBrowser(string vonDatum, string bisDatum)
        {
            Log.Write ("DoUmsatze with Browser");
            Global.isFailed = false;
            if (!InitBrowser(vonDatum, bisDatum))
                return false;
            try
            {
                if (!Global.isFailed)
                {                    
                    // These codes always get a visible browser window, whatever the option flag or
                    // the caller set.
                    if ((Zugang.BLZ == "20130600") ||(Zugang.BLZ=="50033300")|| (Zugang.BLZ == "90001002")|| (Zugang.BLZ == "90001003"))
                    {
                        ShowBrowser = true;
                    }
                    // The form is created with the script's root URL, which LoadXml set, so
                    // InitBrowser must have loaded the script before this point.
                    mfrm = new frmBrowser(_RootUrl, ShowBrowser, SingleStepDebug,Global.ExtendedLog);
                    web = mfrm.Browser;

                    // Returning from inside the try still runs the finally block below, so the
                    // reload flag is updated from Global.isFailed as the handler left it.
                    if (Zugang.BLZ == "12030000") //DKB
                    {
                        Scrape_DKB dkb = new Scrape_DKB();
                        dkb.Progress += new Scrape_DKB.ProgressDel(DoProgress);
                        return dkb.DoUmsaetzeDKB(mfrm);
                    }
                    if(Zugang.BLZ=="20130600")
                    {
                        Scrape_Barclay barclay = new Scrape_Barclay();
                        barclay.Progress += new Scrape_Barclay.ProgressDel(DoProgress);
                        return barclay.DoUmsaetzeBarclay(_dataPath);
                    }
                    // All three of these codes share one handler, which receives the same form as
                    // the other browser-based handler.
                    if ((Zugang.BLZ == "90001001") || (Zugang.BLZ == "90001002") || (Zugang.BLZ == "90001003"))
                    {
                        Scrape_Adac adac = new Scrape_Adac();
                        adac.Progress += new Scrape_Adac.ProgressDel(DoProgress);
                        return adac.pDoUmsaetzeAdac(mfrm);
                    }
                }
            }
            catch (Exception ex)
            {
                int lc_error = 9002;
                string info = "";
                Global.Error.AddError("DoUmsaetze Error: " + ex.Message + "|" + ex.StackTrace, lc_error);
                if (!String.IsNullOrEmpty(info))
                {
                    Global.Error.AddError(info, 9010);
                }
                else
                {
                    Global.Error.AddError("Auftrag fehlerhaft", 9010);
                }
                Global.isFailed = true;
            }
            finally
            {
                if (Global.isFailed)
                {
                    if (!_reloadedFromCloud)
                    {
                        _reloadedFromCloud = true;
                    }
                    else
                    {
                        _reloadedFromCloud = false;
                        Global.isFailed = true;
                    }
                }
            }
            // Reached when no handler matched the code, for example when this method is called
            // directly with a code outside the three handler branches; the run then counts as
            // successful unless something set the failure flag.
            if (Global.isFailed)
            {
                return false;
            }
            else
            {
                return true;
            }            
            
        } 
      
        #endregion
        /// <summary>
        /// Shared setup for browser runs. It settles the window visibility, stores the date range
        /// in HBCI and display form, resets the per-run cursors and balance, and loads the step
        /// script. It returns false when the script load or validation set Global.isFailed.
        /// </summary>
        private Boolean InitBrowser(string vonDatum, string bisDatum)
        {
            IsErrorVerbindungZumServer = false;
            firstParsedHtml = false;
            if (!ShowBrowser)
            {
                ShowBrowser = MibelixOption.GetFlag(MibelixOption.mibelixFlags.ShowBrowser);
            }
            Log.Write("DoUmsaetzeBrowser: ShowBrowser = " + ShowBrowser.ToString());

            Log.Write("DoUmsaetzeBrowser: SingleStep = " + SingleStepDebug.ToString());
            // Single-step debugging needs a visible window, so it overrides a false ShowBrowser
            // that came from the option flag.
            if (SingleStepDebug)
                ShowBrowser = true;
            try
            {


                Global.VonDatumHbci = vonDatum;
                Global.BisDatumHbci = bisDatum;
                Global.VonDatum = Global.ConvertHbciFormatToDate(vonDatum);
                Global.BisDatum = Global.ConvertHbciFormatToDate(bisDatum);
                // An open-ended range is closed at today's date in dd.MM.yyyy form; date
                // conversion errors are swallowed, so the dates logged below may be left unchanged
                // from an earlier run.
                if (String.IsNullOrEmpty(bisDatum) && !String.IsNullOrEmpty(vonDatum))
                {
                    Global.BisDatum = DateTime.Now.ToString("dd.MM.yyyy");
                }
            }
            catch
            {
            }

            Log.Write("Von Datum   " + Global.VonDatum);
            Log.Write("Bis Datum   " + Global.BisDatum);

            try
            {
                Global.Saldo = new MibelixSaldo();
                Global.Saldo.Datum = DateTime.Now.ToString("yyyyMMdd");
                Global.Saldo.Wert = "0,00";
                foundSaldo = false;
                startID = "";
                schritt = 0;
                IsDkbTanDialog = false;
                originalAccountNr = Zugang.AccountNr;
                // Masks with the first three characters plus Length - 4 x's; a four-character
                // number "ABCD" is logged as "ABC".
                if (originalAccountNr.Length > 3)
                    Log.WriteLog("OriginalAccountNr = " + originalAccountNr.Substring(0, 3) + new string('x', originalAccountNr.Length - 4));
                else
                    Log.WriteLog("OriginalAccountNr Len < 4");
                Global.Umsaetze = null;
                if (!_reloadedFromCloud)
                {
                    ParseXmlFile();                    
                }
                // Progress percentages in DoProgress are measured against the number of script
                // steps, so this must follow ParseXmlFile.
                Global.maxProgress = Global.formElements.Count;

                StartLog();
            }
            catch (Exception ex)
            {
                int lc_error = 9002;
                string info = "";
                Global.Error.AddError("DoUmsaetze Error: " + ex.Message + "|" + ex.StackTrace, lc_error);
                if (!String.IsNullOrEmpty(info))
                {
                    Global.Error.AddError(info, 9010);
                }
                else
                {
                    Global.Error.AddError("Auftrag fehlerhaft", 9010);
                }
                Global.isFailed = true;
            }
            finally
            {
                if (Global.isFailed)
                {
                    if (!_reloadedFromCloud)
                    {
                        _reloadedFromCloud = true;
                    }
                    else
                    {
                        _reloadedFromCloud = false;
                        Global.isFailed = true;
                    }
                }
            }
            if (Global.isFailed)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #region pDoUmsaetzeDKB_old
        /// <summary>
        /// Runs the step script modally in the browser form, with pDoScrapeDkb driving each step
        /// and pDocumentCompleteDkb watching page loads. The run reports success only when
        /// something clears Global.isFailed during the dialog, which ReadSaldoDkb does when it
        /// finds a balance.
        /// </summary>
        public Boolean pDoUmsaetzeDKB_old()
        {
            try
            {
                // Starts pessimistic: without a balance found on the page, the run ends as failed.
                Global.isFailed = true;
                startID = "";

                mfrm.DoScrape += new frmBrowser.DoScrapeDelegate(pDoScrapeDkb);
                mfrm.DocumentComplete += new frmBrowser.DocumentCompleteDelegate(pDocumentCompleteDkb);

                // ShowDialog blocks until the form closes; every step runs from the form's event
                // callbacks while this call waits.
                mfrm.ShowDialog();
                // Removing a new delegate instance works because delegates compare equal by target
                // and method, so this detaches the handler added above.
                mfrm.DoScrape -= new frmBrowser.DoScrapeDelegate(pDoScrapeDkb);
                mfrm.DocumentComplete -= new frmBrowser.DocumentCompleteDelegate(pDocumentCompleteDkb);

                mfrm = null;
            }
            catch (Exception ex)
            {
                int lc_error = 9002;
                string info = "";
                Global.Error.AddError("DoUmsaetze Error: " + ex.Message + "|" + ex.StackTrace, lc_error);
                if (!String.IsNullOrEmpty(info))
                {
                    Global.Error.AddError(info, 9010);
                }
                else
                {
                    Global.Error.AddError("Auftrag fehlerhaft", 9010);
                }
                Global.isFailed = true;
            }
            finally
            {
                if (Global.isFailed)
                {
                    if (!_reloadedFromCloud)
                    {
                        _reloadedFromCloud = true;
                    }
                    else
                    {
                        _reloadedFromCloud = false;
                        Global.isFailed = true;
                    }
                }
            }
            if (Global.isFailed)
            {
                return false;
            }
            else
            {
                return true;
            }           
        }

        /// <summary>
        /// Ends the TAN phase once a page whose URL contains "financialstatus" (compared in lower
        /// case) has loaded, clearing the flag passed in by reference from the form.
        /// </summary>
        void pDocumentCompleteDkb(string url, ref Boolean IsTanDialog)
        {
            if (IsTanDialog)
            {
                if (url.ToLower().Contains("financialstatus"))
                {
                    Log.Write("DocumentCompleted: TanDialog over");
                    IsTanDialog = false;
                }
            }
        }

        /// <summary>
        /// Executes script steps from the current schritt until one has to wait for the page.
        /// Navigating an anchor, starting TAN input or clicking a button returns, and the next call
        /// continues with the following step. In single-step mode, or once the TAN dialog is
        /// cancelled, it returns after every step.
        /// </summary>
        private void pDoScrapeDkb(bool last = false, bool back = false)
        {
            string value = "";
            string id = "";
            string name = "";
            string type = "";

            // Passing last = true steps back one entry, so the step that ran last is executed
            // again; for example, after a button at step 4 left schritt at 5, the call re-runs
            // step 4.
            if (last && schritt > 0)
                schritt--;
            while (schritt < Global.formElements.Count)
            {
                Log.NewLine();
                Log.Separator();
                Log.Write("DoScrape " + schritt + " von " + Global.formElements.Count + " Single = " + SingleStepDebug.ToString());
                int lc_actStep = schritt;
                schritt++;
                if(lc_actStep < Global.schrittListe.Count)
                {
                    mfrm.Schritt = "Schritt " + lc_actStep + " " + Global.schrittListe[lc_actStep];
                    Log.Write("DoScrape: Schritt " + lc_actStep + " " + Global.schrittListe[lc_actStep]);
                }
                // Each entry is a dictionary of the attributes of one script node, built by
                // LoadXml; the cast requires that formElements holds only such dictionaries.
                Dictionary<string, string> dicElements = (Dictionary<string, string>)Global.formElements[lc_actStep];
                _found = false;

                DoProgress(lc_actStep + 1,"Element: " + lc_actStep);

                // TryGetValue leaves a missing key as null, so a step without a type attribute
                // falls through to the default branch below.
                dicElements.TryGetValue("id", out id);
                dicElements.TryGetValue("name", out name);
                dicElements.TryGetValue("type", out type);
                dicElements.TryGetValue("value", out value);
                switch (type)
                {
                    // Returns without further steps, because the element for the next step only
                    // exists after the new page has loaded.
                    case "a": //Anchor
                        Log.Write("  Navigate to " + value);
                        web.Navigate(value);
                        return; //Weiter im Navigating
                    // A span step marks the result page: the balance and then the transaction
                    // table are read from the current document, appending to Global.Umsaetze.
                    case "span":
                        ReadSaldoDkb();
                        ParseUmsaetzeDkb();
                        break;
                    // Hands control to the form's TAN input; stepping resumes only when the form
                    // calls back.
                    case "tan_sca_dkb":
                        Log.Write("  Start TAN Input DKB");
                        mfrm.StartTANInput();
                        return;
                    case "select":
                        FindAccountDkb(name, id,value);
                        break;
                    default:

                        Log.Write("DoScrape: GetElementById: " + id);
                        HtmlElement el = web.Document.GetElementById(id);
                        // Select boxes on the page can prefix ids of related elements; the prefix
                        // found by FindAccountDkb is tried when the plain id does not match.
                        if (el == null && !String.IsNullOrEmpty(startID))
                        {
                            id = startID + id;
                            el = web.Document.GetElementById(id);
                        }
                        // A missing element switches both this class and the form into single-step
                        // mode, so the loop stops after this step and the user can inspect the
                        // page.
                        if (el == null)
                        {
                            MessageBox.Show("Auf der HTML-Seite wurde das Element " + id + " nicht gefunden.\nDas Browser-Fenster wird jetzt angezeigt, damit Sie dies prüfen können. Bitte schicken Sie ggf. dem Support davon einen Screenshot.");
                            SingleStepDebug = true;
                            mfrm.SingleStepDebug = true;
                        }
                        else
                        {
                            Log.Write("DoScrape: GetElementById: found " + id + " - Typ=" + type);
                            switch (type)
                            {
                                case "input":
                                    // For input steps the value attribute is a keyword naming what
                                    // to fill in, not the text itself; any other keyword leaves
                                    // the field untouched.
                                    switch (value)
                                    {
                                        case "username":
                                            el.SetAttribute("value", Zugang.Username);
                                            break;
                                        case "password":
                                            el.SetAttribute("value", Zugang.Password);
                                            break;
                                        case "vonDatum":
                                            el.SetAttribute("value", Global.VonDatum);
                                            break;
                                        case "bisDatum":
                                            el.SetAttribute("value", Global.BisDatum);
                                            break;
                                    }
                                    break;
                                // A click submits or changes the page, so the loop must stop and
                                // wait for the next callback.
                                case "button":
                                    el.InvokeMember("click");
                                    return;
                                case "radio":
                                    el.SetAttribute("checked", "checked");
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                }
                // Checked after every step that did not return early: a cancelled TAN dialog or
                // single-step mode ends the loop with schritt already pointing at the next step.
                if (CancelTanDialog) return;
                if (SingleStepDebug) return;
            }
        } //Ende pDoScrapeDkb

        /// <summary>
        /// Selects the configured account in the one select box carrying the given name and learns
        /// the id prefix used by that page. It does nothing when no box or more than one box has
        /// that name; when the account text is not among the options it shows a message and
        /// switches to single-step mode.
        /// </summary>
        private void FindAccountDkb(string name,string id, string value)
        {
            Log.Write("FindAccountDkb: " + name);

            HtmlElementCollection els = web.Document.GetElementsByTagName("select");
            Log.Write("select-Elemente: " + els.Count);
            HtmlElementCollection selectControl = els.GetElementsByName(name);
            Log.Write("select-Elemente mit Name = " + name + " : " + selectControl.Count);

            if (selectControl.Count == 1)
            {
                Log.Write("Ein select - Element gefunden");
                // The prefix is the part of the select's id before the script id, taken only when
                // the script id is found past the start. For example, a select id "form1:kto" with
                // script id "kto" gives pos 6 and startID "form1:".
                Int32 pos = selectControl[0].Id.IndexOf(id);
                if (pos > 0)
                {
                    startID = selectControl[0].Id.Substring(0, pos);
                    Log.Write("StartID = " + startID);
                }
                string findValue = Zugang.AccountNr;
                if (!String.IsNullOrEmpty(Zugang.AccountNr))
                {
                    // A 16-character number is matched in the masked form shown on the page:
                    // characters 4 to 11 are replaced by eight stars, so "ABCDEFGHIJKLMNOP" is
                    // searched as "ABCD********MNOP".
                    if (Zugang.AccountNr.Length == 16)
                    {
                        string newStar = "********";
                        findValue = findValue.Remove(4, 8);
                        findValue = findValue.Insert(4, newStar);
                    }
                }
                Log.Write(" to find = " + findValue);

                Log.Write("select: innerHtml =  " + selectControl[0].InnerHtml);
                //Accountnummer finden
                HtmlElementCollection dropdownItems = selectControl[0].Children;
                Boolean found = false;
                Log.Write("Dropdown Elemente : Items.Count = " + dropdownItems.Count);
                if (dropdownItems.Count > 0)
                {
                    Log.Write("  droptownItems[0].TagName = " + dropdownItems[0].TagName);
                    // Only the first child decides the layout: if it is an optgroup, each group's
                    // options are searched in turn, and the search stops at the first group with a
                    // match.
                    if (dropdownItems[0].TagName.ToLower()=="optgroup")
                    {
                        Log.Write("optgroup gefunden - Children verwenden");
                        foreach (HtmlElement dd in dropdownItems)
                        {
                            if (FindAccountInChildren(dd.Children, findValue))
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        found= FindAccountInChildren(dropdownItems, findValue);
                    }
                }
                Log.Write(" Account Found = " + found.ToString());
                // Both flags are set so that the form also stops after this step and the wrong
                // selection can be seen in the browser.
                if (!found)
                {
                    MessageBox.Show("Konto " + findValue + " in der Kontenauswahl nicht gefunden.\nBitte prüfen Sie die in MIBELIX-BanCo hinterlegte Kontonummer.","DKB Screenscraping");
                    mfrm.SingleStepDebug = true;
                    SingleStepDebug = true;
                }
            }
        } //End FindAccountDkb

        /// <summary>
        /// Selects the first option whose visible text contains accToFind as a substring and
        /// returns true; returns false when no option matches, leaving the selection as it was.
        /// </summary>
        private Boolean FindAccountInChildren(HtmlElementCollection dropdownItems, string accToFind)
        {
            Log.Write("FindAcctInChildren: Children.Count=" + dropdownItems.Count);
            foreach (HtmlElement dropdownItem in dropdownItems)
            {
                HtmlElement actElement = dropdownItem;
                string ddText = actElement.InnerText;
                Log.Write(" Dropdown InnerHtml = " + dropdownItem.InnerHtml);

                Log.Write(" Dropdown InnerText = " + ddText);
                if (ddText.Contains(accToFind))
                {
                    Log.Write(" found = " + actElement.InnerHtml);
                    actElement.SetAttribute("selected", "selected");
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Scans every div for the balance block and passes each matching span's text to
        /// Procs.GetSaldoFromNode. Finding a span also clears Global.isFailed, which is what lets
        /// the DKB run count as successful.
        /// </summary>
        private void ReadSaldoDkb()
        {
            Log.Write("ReadSaldo: start");
            HtmlElementCollection els = web.Document.GetElementsByTagName("div");
            Log.Write("ReadSaldo: div-Elemente: " + els.Count);   
            foreach (HtmlElement el in els)
            {
                // The class attribute must equal this string exactly, so the same classes in
                // another order or with one more class do not match.
                if (el.GetAttribute("className")== "clearfix module accountBalance")
                {
                    if (Global.ExtendedLog)
                    {
                        Log.Write("ReadSaldo: Element gefunden: " + el.OuterHtml);
                    }
                    HtmlElementCollection els2 = el.GetElementsByTagName("span");
                    foreach (HtmlElement el2 in els2)
                    {
                        Log.Write("ReadSaldo: InnerText: " + el2.InnerText);
                        string classString = el2.GetAttribute("className");
                        // Inside the block, the label span containing "Saldo vom" is skipped and
                        // only floatRight spans are taken as the amount.
                        if (!el2.InnerText.Contains("Saldo vom") && classString=="floatRight")
                        {
                            Log.Write("ReadSaldo: Saldo-Element found");
                            Procs.GetSaldoFromNode(el2.InnerText);
                            Global.isFailed = false;
                        }
                    }
                    Log.Write("ReadSaldo: Saldo = " + Global.Saldo.Wert);
                }
            }
        }

        /// <summary>
        /// Locates the transaction table, turns each row of its first tbody into one MibelixUmsatz
        /// by classifying cells by class or headers, and appends the rows that have both a booking
        /// date and an amount to Global.Umsaetze. Existing entries are kept, so repeated calls in
        /// one run add to the list.
        /// </summary>
        private void ParseUmsaetzeDkb()
        {
            List<MibelixUmsatz> umsaetze = new List<MibelixUmsatz>();
            MibelixUmsatz ums = new MibelixUmsatz();
            Log.Write("\nParseUms: start");
            // The table is found in three tries: by the id "umsatzTabelle", then as the first
            // table whose class contains "creditcardtransactionsTable", and finally as the only
            // table on the page; with several unmatched tables nothing is parsed.
            HtmlElement el = web.Document.GetElementById("umsatzTabelle");
            if (el == null)
            {
                Log.Write("ParseUms: FindByTag");
                HtmlElementCollection tables = web.Document.GetElementsByTagName("table");
                Log.Write("ParseUms: tables.count = " + tables.Count);
                foreach(HtmlElement t in tables)
                {
                    string classString = t.GetAttribute("className");
                    string id = t.GetAttribute("id");
                    Log.Write("class/id: " + classString +" / " + id);
                    if (classString.Contains("creditcardtransactionsTable"))
                    {
                        el = t;
                        break;
                    }
                }
                if (el == null)
                {
                    if (tables.Count == 1)
                    {
                        Log.Write("ParsUms: use single table");
                        el = tables[0];
                    }
                }
            }
            if(el!=null)
            { 
                Log.Write("ParseUms: umsatzTabelle gefunden");
                HtmlElementCollection hec = el.GetElementsByTagName("tbody");
                if (hec != null)
                {
                    if (hec.Count > 0)
                    {
                        Log.Write("ParseUms: body gefunden");
                        // Only the first tbody is read; rows in further tbody elements are
                        // ignored.
                        HtmlElementCollection trs = hec[0].GetElementsByTagName("tr");
                        Log.Write("ParseUms: Rows = " + trs.Count);
                        foreach(HtmlElement tr in trs)
                        {
                            HtmlElementCollection tds = tr.GetElementsByTagName("td");
                            Log.Write("ParseUms: Cols = " + tds.Count);
                            foreach(HtmlElement td in tds)
                            {
                                string classString = td.GetAttribute("className");
                                string headersString = td.GetAttribute("headers");
                                Log.Write("ParseUms: class = " + classString);
                                Log.Write("ParseUms: header= " + headersString);
                                Log.Write("ParseUms: InnerText = " + td.InnerText);
                                // A date cell may hold the value date in a leading span and then
                                // both dates as text; the span goes to GetWertstellung, the
                                // remaining text to GetBuchung.
                                if (classString.Contains("transactionDate") || headersString.Contains("disposalDate"))
                                {
                                    Log.Write("ParseUms: Buchung Children Count = " + td.Children.Count);
                                    if(td.Children.Count>0)
                                    {
                                        HtmlElement child = td.Children[0];
                                        Log.Write("ParseUms: Buchung Children " + child.TagName);
                                        if (child.TagName.ToLower() == "span")
                                        {
                                            Log.Write("ParseUms: Wertstell Inner = " + child.InnerText);
                                            Procs.GetWertstellung(child.InnerText, ref ums);
                                        }
                                    }
                                    // The text must be longer than ten characters, and the last
                                    // ten characters from five before the last dot are kept. For
                                    // example, "dd.mm.yyyydd.mm.yyyy" has its last dot at index
                                    // 15, so Substring(10, 10) yields the second date
                                    // "dd.mm.yyyy".
                                    string strBuchung = td.InnerText.Trim();
                                    if (strBuchung.Length > 10)
                                    {
                                        Log.Write("ParseUms: Buchung from " + strBuchung);
                                        Int32 i = strBuchung.LastIndexOf('.');
                                        Log.Write("ParseUms: Buchung i = " + i + " von " + strBuchung.Length);
                                        if(i>6 && i<strBuchung.Length-1)
                                        {
                                            strBuchung = strBuchung.Substring(i-5,strBuchung.Length-i+5);
                                            Log.Write("ParseUms: GetBuchung from " + strBuchung);
                                            Procs.GetBuchung(strBuchung,ref ums);
                                        }
                                    }
                                }
                                else if (classString.Contains("transactionText"))
                                {
                                    ums.VWZ = td.InnerText;
                                }
                                else if (headersString.Contains("amount"))
                                {
                                    Log.Write("Amount: InnerHtml: " + td.InnerHtml);
                                    string amount = td.InnerText;
                                    // Only the first line of the cell counts as the amount, so
                                    // "12,34\nEUR" is parsed as "12,34".
                                    if (amount.Contains("\n"))
                                    {
                                        Log.Write("Amount: Contains /n : " + amount.IndexOf("\n"));
                                        amount = amount.Substring(0, amount.IndexOf("\n"));
                                    }
                                    Procs.GetAmount(amount,ref ums);
                                }
                                else if(headersString.Contains("currency"))
                                {
                                    ums.Waehrung = td.InnerText;
                                }
                            }
                            // Every row is added here, even one with no recognized cell; rows
                            // without a date or amount are dropped only in the filter below. A
                            // fresh object is created so the next row does not overwrite this one.
                            umsaetze.Add(ums);
                            ums = null;
                            ums = new MibelixUmsatz();
                        }
                    }
                }
                Log.Write("ParseUms Count: " + umsaetze.Count);
                // Creates the shared list on the first parse of a run; InitBrowser sets it to
                // null, so each run starts empty.
                if (Global.Umsaetze == null)
                {
                    Global.Umsaetze = new List<MibelixUmsatz>();
                }
                if (Global.Umsaetze != null)
                {
                    foreach (MibelixUmsatz u in umsaetze)
                    {
                        Log.Write("Ums: " + u.Buchungsdatum + " " + u.Betrag+ " " + u.VWZ);
                        if (!string.IsNullOrEmpty(u.Betrag))
                        {
                            u.Betrag = Mibelix.Banco.Scraping.Procs.FilteredAmount(u.Betrag);
                        }
                        
                        // The amount is normalized with FilteredAmount first, so a row is kept
                        // only if the filtered amount is still non-empty.
                        if (!string.IsNullOrEmpty(u.Buchungsdatum)&& !string.IsNullOrEmpty(u.Betrag))
                        {
                            Global.Umsaetze.Add(u);
                        }
                    }
                }

            }
        } //Ende parseUmsadDkb

        #endregion

        /// <summary>
        /// Reorders a dd.MM.yyyy string into yyyyMMdd by fixed positions: characters 6 to 9, then 3
        /// and 4, then 0 and 1. The separators are not checked, and an input shorter than ten
        /// characters throws ArgumentOutOfRangeException.
        /// </summary>
        public static string Date2HBCI(string sDate)
        {
            string ret = sDate;
            ret = sDate.Substring(6, 4) + sDate.Substring(3, 2) + sDate.Substring(0, 2);
            return ret;
        }

        #region GetSupportedKonten
        /// <summary>
        /// Asks the web service for the supported banks and joins them with "|", so the entries A,
        /// B and C give "A|B|C". On any failure, including a null array, it records error 9010 and
        /// returns what was joined so far, which is "" when the call itself fails.
        /// </summary>
        public string GetSupportedKonten()
        {
            string ret = "";
            try
            {
                Service1 servi = new Service1();
                string[] temp = servi.GetUnterstuetzteScrapingBanken();
                Boolean first = true;
                foreach (string t in temp)
                {
                    if (first)
                    {
                        first = false;
                        ret += t;
                    }
                    else
                    {
                        ret += "|" + t;
                    }
                }
            }
            catch (Exception)
            {
                Global.Error.AddError("Es konnte keine Verbindung zum MIBELIX-BanCo Server hergestellt werden.", 9010);
            }
            return ret;
        }
        #endregion
        /// <summary>
        /// Decides whether the script for a business case exists: a non-empty local file named
        /// after gv and Zugang.BLZ answers true without asking the server; otherwise the server
        /// script is fetched and decrypted, and true means it was non-empty. Any exception gives
        /// false, and the fetched script is not written to disk here.
        /// </summary>
        public Boolean IsGVAllowed(string blz, string gv, string param)
        {
            Boolean ret = false;
            try
            {
                string filename = Path.Combine(_dataPath, gv + "_" + Zugang.BLZ + ".xml");
                if (File.Exists(filename))
                {
                    string file = File.ReadAllText(filename);
                    if (!String.IsNullOrEmpty(file))
                    {
                        ret= true;
                    }
                    else
                    {
                        ret= false;
                    }
                }
                else
                {
                    var servi = new Service1();

                    string xml = servi.GetScrapingScriptAuftr(blz, gv, GetBankType(blz).ToString());

                    if (!String.IsNullOrEmpty(xml))
                    {
                        xml = Crypter.Decrypt(xml, null);
                        if (!string.IsNullOrEmpty(xml))
                        {
                            ret= true;
                        }
                    }
                }
            }
            catch { }
            return ret;
        }
        #region pStartLog

        /// <summary>
        /// Writes a header for a new run to the log with the assembly's product version, the bank
        /// code, the root URL and masked credentials. Each masking step has its own empty catch, so
        /// a null or too-short value only leaves out that line.
        /// </summary>
        private void StartLog()
        {
            Log.NewLine();
            Log.NewLine();
            Log.Separator();
            Log.Add("_______________Neuer Dialog_____________________");
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            string version = fileVersionInfo.ProductVersion;
            Log.WriteValue("DLL-Version: ", version);
            Log.WriteValue("Modus", "Online/über Screenscraping");
            Log.WriteValue("BLZ", '"' + Zugang.BLZ + '"');
            Log.WriteValue("URL", '"' + _RootUrl + '"');
            string xUser = Zugang.Username;
            try
            {
                // Keeps the first Length - 5 characters and adds Length - 5 stars, so "abcdefgh"
                // becomes "abc***"; five or fewer characters become all stars.
                if (Zugang.Username.Length > 5)
                {
                    xUser = xUser.Substring(0, xUser.Length - 5) + new String('*', xUser.Length - 5);
                }
                else
                {
                    xUser = new string('*', xUser.Length);
                }
                Log.WriteValue("Username", '"' + xUser + '"');
            }
            catch {}
            string xAcc = Zugang.AccountNr;
            try
            {
                // Longer than eight characters: the first four, stars in between and the last
                // four, so "ABCDEFGHIJ" becomes "ABCD**GHIJ". Six to eight characters keep the
                // first four, so "ABCDEFG" becomes "ABCD***"; shorter ones are all stars.
                if (Zugang.AccountNr.Length > 8)
                {
                    xAcc = xAcc.Substring(0, 4) + new String('*', xAcc.Length - 8) + xAcc.Substring(xAcc.Length - 4);
                }
                else if (Zugang.AccountNr.Length > 5)
                {
                    xAcc = xAcc.Substring(0, 4) + new String('*', xAcc.Length - 4);
                }
                else
                {
                    xAcc = new string('*', xAcc.Length);
                }
                Log.WriteValue("Kontonummer", '"' + xAcc + '"');
            }
            catch {}
            string xSubAcc = Zugang.SubAccountNr;
            try
            {
                // Shows only the last four characters behind x's, so "ABCDEF" becomes "xxCDEF";
                // shorter values keep only the last character, so "ABC" becomes "xxC". An empty
                // value gives a negative count, throws, and the line is skipped.
                if (Zugang.SubAccountNr.Length > 4)
                {
                    xSubAcc = new String('x', xSubAcc.Length - 4) + xSubAcc.Substring(xSubAcc.Length - 4);
                }
                else
                {
                    xSubAcc = new string('x', xSubAcc.Length - 1) + xSubAcc.Substring(xSubAcc.Length - 1);
                }
                Log.WriteValue("Unterkontonummer", '"' + xSubAcc + '"');
            }
            catch { }
            Log.WriteValue("Branch", '"' + Zugang.Branch + '"');  
        }

        #endregion StartLog





        #region Hilfsfunktionen
        #region DownloadFile
        /// <summary>
        /// Downloads the URL to a new GUID-named PDF file in a fixed folder. Setting Proxy to null
        /// makes WebClient connect directly without the system proxy.
        /// </summary>
        private void DownloadFile(string urlPreise, string bankID, string bankname)
        {
            WebClient wc = new WebClient();
            string output = @"D:\Auszuege\" + Guid.NewGuid().ToString() + ".pdf";
            wc.Proxy = null;
            wc.DownloadFile(new Uri(urlPreise), output);
            wc.Dispose();
        }
        #endregion
        /// <summary>
        /// Splits on the two-character sequence ," and keeps the quotes around it, so the text
        /// "a","b" becomes the parts "a" and b".
        /// </summary>
        public List<string> Lines(string source)
        {
            return source.Split(new string[] { ",\"" }, StringSplitOptions.None).ToList();
        }
        #endregion

        public string GetLog()
        {
            return Log.GetLog();
        }

        /// <summary>
        /// Loads the main step script for Zugang.BLZ. A cached file in the data path is preferred;
        /// otherwise the script is fetched with the volume checksum, decrypted, written to disk and
        /// parsed from the string. A failed load is retried once from the server unless LoadXml
        /// reported a connection error.
        /// </summary>
        public void ParseXmlFile()
        {
            bool Retry = false;
            try
            {
                _XmlPath = Path.Combine(_dataPath, Zugang.BLZ + ".xml");

                if (!string.IsNullOrEmpty(_XmlPath))
                {
                    if (File.Exists(_XmlPath))
                    {
                        LoadXml(_XmlPath, true,"");
                    }
                    else
                    {
                        var servi = new Service1();

                        string xml = servi.GetScrapingScript2(Zugang.BLZ, GetCheckSum());

                        if (!string.IsNullOrEmpty(xml))
                        {
                            xml = Crypter.Decrypt(xml, null);
                            File.WriteAllText(_XmlPath, xml);
                            LoadXml(xml, false,"");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string lc_Message = "Es konnte keine Verbindung zum Server für die Updateprüfung der Steuerdatei hergestellt werden.";
                if (IsErrorVerbindungZumServer)
                {

                }
                else
                {
                    lc_Message = "Fehler beim Lesen der Steuerdatei." + Environment.NewLine + ex.ToString();
                    // Retry is local and starts false, so every failure that reaches this branch
                    // fetches once from the server and overwrites the cached file. An exception
                    // thrown during this refetch is not caught here and goes to the caller.
                    if (!Retry)
                    {
                        Retry = true;
                        var servi = new Service1();

                        string xml = servi.GetScrapingScript2(Zugang.BLZ, GetCheckSum());

                        if (!string.IsNullOrEmpty(xml))
                        {
                            Log.WriteLog("LoadXML: New XML loaded");
                            xml = Crypter.Decrypt(xml, null);
                            File.WriteAllText(_XmlPath, xml);
                            LoadXml(xml, false,"");
                            return;
                        }
                    }
                }
                // Reached when the connection flag was set or the server returned nothing; the
                // error is recorded with code 9003 and Global.isFailed is left as it was.
                Global.Error.AddError("Fehler ParseXmlFile: " + lc_Message, 9003);
            }
        }
        /// <summary>
        /// Returns the volume serial number of the drive holding the data path, which is sent with
        /// script requests. For "C:\data" the root "C:\" is cut to "C" and WMI is queried for
        /// device "C:". Any failure, such as a root without a drive letter, is logged and gives "".
        /// </summary>
        private string GetCheckSum()
        {
            try
            {
                String dr = Path.GetPathRoot(_dataPath);
                Log.WriteLog("GetCheckSum:  drive=" + dr);
                if (dr.EndsWith(":\\"))
                    dr = dr.Substring(0, 1);
                ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + dr + @":""");
                disk.Get();

                string VolumeSerialNumber = disk["VolumeSerialNumber"].ToString();
                Log.WriteLog("GetCheckSum:  serial=" + VolumeSerialNumber);
                return (VolumeSerialNumber);
            }
            catch (Exception ex)
            {
                Log.Write("------Error bei GetCheckSum: -----");
                Log.Write(ex.ToString());
                Log.Write("----------------------------------");
                return "";
            }
        }
        /// <summary>
        /// Loads the HKEKA script into the same Global step lists, using an HKEKA_ prefixed cache
        /// file and the business-case query with the bank type. It does not retry, and it
        /// overwrites _XmlPath, which LoadXml later uses when it saves an updated script.
        /// </summary>
        public void ParseXMLAuszug()
        {
            try
            {
                _XmlPath = Path.Combine(_dataPath, "HKEKA_" + Zugang.BLZ + ".xml");

                if (!string.IsNullOrEmpty(_XmlPath))
                {
                    if (File.Exists(_XmlPath))
                    {
                        LoadXml(_XmlPath, true,"HKEKA");
                    }
                    else
                    {
                        var servi = new Service1();

                        string xml = servi.GetScrapingScriptAuftr(Zugang.BLZ, "HKEKA", GetBankType(Zugang.BLZ).ToString());

                        if (!string.IsNullOrEmpty(xml))
                        {
                            xml = Crypter.Decrypt(xml, null);
                            File.WriteAllText(_XmlPath, xml);
                            LoadXml(xml, false,"HKEKA");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string lc_Message = "Es konnte keine Verbindung zum Server für die Updateprüfung der Steuerdatei hergestellt werden.";
                if (IsErrorVerbindungZumServer)
                {

                }
                else
                {
                    lc_Message = "Fehler beim Lesen der Steuerdatei." + Environment.NewLine + ex.ToString();
                }
                Global.Error.AddError("Fehler ParseXmlFile: " + lc_Message, 9003);
            }
        }
        #region LoadXML
        /// <summary>
        /// Parses a step script given as a file path or as XML text. It reads the root URL and
        /// options from the htmlnodes element, checks the script and DLL version against the server
        /// for the main script only, and rebuilds Global.formElements with one attribute dictionary
        /// per child element in document order.
        /// </summary>
        private void LoadXml(string xmlString, Boolean isPath, string auftr)
        {
            Log.WriteLog("LoadXML : " + xmlString);
            XmlDocument doc = new XmlDocument();
            if (isPath)
            {
                doc.Load(xmlString);
            }
            else
            {
                doc.LoadXml(xmlString);
            }
            XmlNodeList lc_nl = doc.SelectNodes("htmlnodes");
            // The steps are the children of the first htmlnodes element; a document whose root has
            // another name makes this index throw, which the callers record as a file error.
            XmlNodeList lc_cl = lc_nl[0].ChildNodes;

            XmlNode x = doc.SelectSingleNode("htmlnodes");
            // The url attribute is required; "@and@" in it stands for "&".
            _RootUrl = x.Attributes["url"].Value;
            _RootUrl = _RootUrl.Replace("@and@", "&");
            // Only business-case scripts have the bank code placed into the URL at "@blz@".
            if (!string.IsNullOrEmpty(auftr))
            {
                _RootUrl = _RootUrl.Replace("@blz@",Zugang.BLZ);
            }
            try
            {
                _UserAgent = x.Attributes["useragent"].Value;
            }
            catch (Exception)
            {
            }
            // A missing or non-numeric version attribute leaves 0, which is below any positive
            // server minimum and so triggers a download below.
            int xmlVersion = 0;
            try
            {
                xmlVersion = Convert.ToInt16(x.Attributes["version"].Value);
            }
            catch { }
            Log.WriteLog("LoadXML: XML-Version = " + xmlVersion.ToString());
            try
            {
                // Server checks run only for the main script, so calls with auftr, including the
                // recursive reload below, skip them.
                if (string.IsNullOrEmpty(auftr))
                {
                    var servi = new Service1();
                    Log.WriteLog("LoadXML:  GetScriptVersion");
                    int minVersion = servi.GetScriptVersion2(Zugang.BLZ, GetCheckSum());
                    string status = servi.GetScriptInfo(Zugang.BLZ);
                    Log.WriteLog("LoadXML:  ScriptStatus=" + status);
                    int minDLLVersion = servi.GetMinDLLVersion(Zugang.BLZ);
                    Log.WriteLog("LoadXML: VersionServer = " + minVersion.ToString());
                    Log.WriteLog("LoadXML: minDLLVersion = " + minDLLVersion.ToString());
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
                    string version = fileVersionInfo.FileVersion;
                    // The DLL's FileVersion loses its dots and its last digit, so four
                    // single-digit parts a.b.c.d become the number abc, which is compared with the
                    // server's minimum DLL version.
                    version = version.Replace(".", "");
                    version = version.Substring(0, version.Length - 1);
                    if (!string.IsNullOrEmpty(status))
                    {
                        status = Crypter.Decrypt(status, null);
                    }
                    Log.WriteLog("LoadXML: ScriptStatus  = " + status);
                    // An older local script is replaced: the new script is decrypted, written over
                    // the cached file at _XmlPath and parsed by a recursive call, and this call
                    // returns so the old document is not used.
                    if (xmlVersion < minVersion)
                    {
                        Log.Add("LoadXML: Version < Server");
                        //Neue XML runterladen
                        string xml = servi.GetScrapingScript2(Zugang.BLZ, GetCheckSum());
                        if (!string.IsNullOrEmpty(xml))
                        {
                            Log.WriteLog("LoadXML: New XML loaded");
                            xml = Crypter.Decrypt(xml, null);
                            File.WriteAllText(_XmlPath, xml);
                            LoadXml(xml, false, auftr);
                            return;
                        }
                    }
                    // A status other than "_STATUS_OK_" fails the run only when the DLL is also
                    // older than the server minimum; the decrypted status text becomes the error
                    // message with code 9500.
                    if (status != "_STATUS_OK_")
                    {
                        if (Convert.ToInt32(version) < minDLLVersion)
                        {
                            Global.isFailed = true;
                            Global.Error.AddError(status, 9500);
                            return;
                        }
                    }

                }
            }
            catch (Exception dex)
            {
                // A failure in any server call sets the connection flag and shows a message box,
                // but parsing continues with the local document, so a script can still be used
                // while the server is unreachable.
                IsErrorVerbindungZumServer = true;
                Log.WriteLog("Error", "Verbindungsfehler zum MIBELIX-Server: " + dex);
                System.Windows.MessageBox.Show("Verbindungsfehler zum MIBELIX-Server:" + Environment.NewLine + dex.Message, "Fehler beim Screenscraping");
            }

            // The step list is emptied so its indexes match the child order of this document;
            // schrittListe and parserElements get entries added without being emptied here.
            if (Global.formElements!=null)
            {
                Global.formElements.Clear(); 
            }
            foreach (XmlNode c in lc_cl)
            {
                Dictionary<string, string> lc_formElements = new Dictionary<string, string>();

                // Keeps each step's XML text by index, which pDoScrapeDkb shows in the form's step
                // label.
                Global.schrittListe.Add(c.OuterXml);
                if (c.Name == "parserelements")
                {
                    XmlNodeList lc_pl = c.ChildNodes;
                    Global.parserElements.Add(lc_pl);
                    lc_formElements.Add("title", "doParseCsv");
                }
                if (c.Name == "payment")
                {
                    XmlNodeList pml = c.ChildNodes;
                    _payments = pml;
                    lc_formElements.Add("title", "doPayment");
                }
                foreach (XmlAttribute a in c.Attributes)
                {
                    if (a != null)
                    {
                        string val = a.Value;
                        // Only href and postValues are decoded: "@and@" becomes "&" and "@hh@"
                        // becomes a double quote; other attributes are stored as written.
                        if ((a.Name == "href")||(a.Name=="postValues"))
                        {
                            if (!string.IsNullOrEmpty(val))
                            {
                                val = val.Replace("@and@", "&");
                                val = val.Replace("@hh@", "\"");
                            }
                        }
                        // Dictionary.Add throws on a duplicate key, so a parserelements or payment
                        // node that also carries a title attribute stops the load.
                        lc_formElements.Add(a.Name, val);
                    }
                }
                Global.formElements.Add(lc_formElements);
            }
        }
        #endregion
        #region GetBankType
        
        /// <summary>
        /// Classifies a bank code by its fourth character (index 3): 5 gives Sparkasse, 6 or 9 give
        /// Volksbank, and every other case, including the checked range below, gives Default. Only
        /// these three values are returned. Codes shorter than eight characters throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static Banktype GetBankType(string blz)
        {
            Banktype ret = Banktype.Default;

            Boolean found = false;
            //sparkasse
            if (!found)
            {
                if (!found)
                {
                    int iBLZ = 0;
                    // With a 2 as the fourth character, characters 6 and 7 are read as a number,
                    // and 70 to 90 mark the code as found; for example "10020075" gives 75. A
                    // found code skips the switch and stays Default, and non-digits there throw
                    // FormatException.
                    if (blz.Substring(3, 1) == "2")
                    {
                        iBLZ = Convert.ToInt32(blz.Substring(6, 2));
                        if (iBLZ >= 70 && iBLZ <= 90)
                        {
                            found = true;
                        }
                    }
                }
                if (!found)
                {
                    // An unmatched fourth character, such as "0", falls out of the switch with
                    // Default.
                    switch (blz.Substring(3, 1))
                    {
                        case "1":
                            break;
                        case "2":
                            break;
                        case "3":
                            break;
                        case "4":
                            break;
                        case "5":
                            ret = Banktype.Sparkasse;
                            break;
                        case "6":
                            ret = Banktype.Volksbank;
                            break;
                        case "9":
                            ret = Banktype.Volksbank;
                            break;
                        case "7":
                            break;
                        case "8":
                            break;
                    }
                }
            }
            return ret;
        }



        #endregion GetBankType
        /// <summary>
        /// Returns the decrypted current script for blz from the server, or "" when the server
        /// returns nothing or any call fails.
        /// </summary>
        public string GetSteuerdateiFromBlz(string blz)
        {
            string lc_out = "";
            try
            {
                var servi = new Service1();

                string lc_ret = servi.GetScrapingScript(blz);

                if (!string.IsNullOrEmpty(lc_ret))
                {
                    lc_ret = Crypter.Decrypt(lc_ret, null);
                    lc_out = lc_ret;
                }
            }
            catch { }
            return lc_out;
        }
        /// <summary>
        /// Returns the decrypted status text for blz, or "" on an empty reply or any error; LoadXml
        /// compares the same text with "_STATUS_OK_".
        /// </summary>
        public string GetScriptStatus(string blz)
        {
            string lc_out = "";
            try
            {
                var servi = new Service1();

                string lc_ret = servi.GetScriptInfo(blz);

                if (!string.IsNullOrEmpty(lc_ret))
                {
                    lc_ret = Crypter.Decrypt(lc_ret, null);
                    lc_out = lc_ret;
                }
            }
            catch { }
            return lc_out;
        }
        /// <summary>
        /// Sends a new script for blz to the server and returns its reply unchanged, or "" if the
        /// call throws.
        /// </summary>
        public string UpdateSteuerdatei(string blz, string value)
        {
            string lc_out = "";
            try
            {
                var servi = new Service1();

                lc_out = servi.UpdateScrapingScript(blz, value);
            }
            catch{}
                return lc_out;
        }
        /// <summary>
        /// Sends a new status message for blz to the server and returns its reply, or "" if the
        /// call throws.
        /// </summary>
        public string UpdateScriptNachricht(string blz, string value)
        {
            string lc_out = "";
            try
            {
                var servi = new Service1();

                lc_out = servi.UpdateScriptInfo(blz, value);
            }
            catch { }
                return lc_out;
        }
        /// <summary>
        /// Maps a German month name to its two-digit number, so "März" gives "03"; matching is
        /// exact and case-sensitive, and any other text gives "".
        /// </summary>
        public static string GetMonth(string month)
        {
            string ret = "";
            switch (month)
            {
                case "Januar":
                    ret = "01";
                    break;
                case "Februar":
                    ret = "02";
                    break;
                case "März":
                    ret = "03";
                    break;
                case "April":
                    ret = "04";
                    break;
                case "Mai":
                    ret = "05";
                    break;
                case "Juni":
                    ret = "06";
                    break;
                case "Juli":
                    ret = "07";
                    break;
                case "August":
                    ret = "08";
                    break;
                case "September":
                    ret = "09";
                    break;
                case "Oktober":
                    ret = "10";
                    break;
                case "November":
                    ret = "11";
                    break;
                case "Dezember":
                    ret = "12";
                    break;
                default:
                    break;
            }
            return ret;
        }
        /// <summary>
        /// Bank classes passed to the server as text when business-case scripts are requested, via
        /// ToString of the value returned by GetBankType.
        /// </summary>
        public enum Banktype
        {
            Sparkasse,
            Volksbank,
            PSD,
            Default
        }
       
    }
}
