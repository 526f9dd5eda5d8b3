/*
 * Drives a screen-scraping run for one bank access and reports back through events. Send resets
 * the log and the shared error via Init, and makes sure a PIN is known through CheckPIN and the
 * GetPin event. pDoUmsaetze then prepares the date range and balance in Global and hands off to
 * the scraper class chosen by Zugang.BLZ. Results come back through the static Global fields
 * exposed by the Saldo, Umsaetze and Error properties, and Global.Error.Code decides whether Send
 * reports success. SupportedKonten loads the list of scrapable banks once per instance, asking a
 * newer web service first and an older one as fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;

namespace Mibelix.Banco.ScrapingNeu
{
    // Kapselt das Webscraping für das Mibelix-Banco Programm

    public partial class MibelixBanco
    {
        private const string API_KEY = "YOUR-API-KEY";

        // Events
        public delegate void ShowActionDel(string text);
        /// <summary>
        /// Raised with a status text; Init uses it to announce that the job has started.
        /// </summary>
        public event ShowActionDel ShowAction;

        public delegate void ProgressDel(int percent, string text);
        /// <summary>
        /// Raised with a percentage and a text; DoScrapingUmsaetze sends 100 when the run ends
        /// without an exception.
        /// </summary>
        public event ProgressDel Progress;

        public delegate string GetPinDel(string text, string header);
        /// <summary>
        /// The handler must return the PIN the user typed; CheckPIN treats an empty string as a
        /// cancel.
        /// </summary>
        public event GetPinDel GetPin;


        // properties
        public bool ExtendedLog { get; set; } = false;
        /// <summary>
        /// Both switches are copied into Global at the start of Send. If ExtendedLog is true, Init
        /// skips the stored option and the question to the user.
        /// </summary>
        public bool WriteLogFile { get; set; } = false;

        /// <summary>
        /// These properties hand out the shared static objects in Global, so every MibelixBanco
        /// instance sees the same error, balance, transactions and access data.
        /// </summary>
        public MibelixError Error { get { return Global.Error; } }
        public clsSupportedKonten Konten { get { return mKonten; } }
        public MibelixSaldo Saldo { get { return Global.Saldo; } }
        public List<Parser.MibelixUmsatz> Umsaetze { get { return Global.Umsaetze; } }
        public MibelixZugang Zugang { get { return Global.Zugang; } }

        clsSupportedKonten mKonten = new clsSupportedKonten();
        /// <summary>
        /// Set after the first read of SupportedKonten whether or not that read succeeded, so later
        /// reads return the cached list without calling a service again.
        /// </summary>
        bool mbKontenRead = false;

        // public functions
        public clsSupportedKonten SupportedKonten
        {
            get
            {
                if (mbKontenRead == false)
                {
                    // The newer service is asked first. GetSupportedKontenNeu clears mKonten
                    // before filling it, so the fallback parse below starts from an empty list.
                    if (GetSupportedKontenNeu() == true)
                    {
                        mbKontenRead = true;
                    }
                    else
                    {
                        // Fallback: the older service returns one string of entries joined by "|",
                        // which ParseKonten splits into clsSscKonto objects.
                        mKonten.ParseKonten(GetSupportedKonten());
                        if (mKonten.Count == 0)
                        {
                            // This message appears only when both attempts leave the list empty;
                            // it shows the text of the last error set by either service call.
                            MessageBox.Show("Fehler beim Lesen der Screenscraping-Konten:" + System.Environment.NewLine + Global.Error.Text, "Screenscraping lese Konten");
                        }

                        mbKontenRead = true;
                    }
                }
                return mKonten;
            }
        }

        public void CancelSend()
        {
        }
        public string GetLog { get { return Log.GetLog(); } }


        /// <summary>
        /// Returns true only when scraping succeeded and no error code was set, because
        /// Global.Error.Code overrides the scraper's own result. The dates are expected in yyyyMMdd
        /// form, since InitScraping passes them to ConvertHbciFormatToDate.
        /// </summary>
        public bool Send(string DatumVon, string DatumBis)
        {
            bool bErg = false;

            // Copied before Init, because Init reads Global.ExtendedLog to decide whether to ask
            // about the stored option.
            Global.WriteLogFile = WriteLogFile;
            Global.ExtendedLog = ExtendedLog;


            Init();

            // Wenn PIN nicht bekannt: Eingabefenster anzeigen
            if (CheckPIN())
            {
                Log.Add("  CheckPIN erfolgreich");
                // Umsätze lesen
                bErg = DoScrapingUmsaetze(DatumVon, DatumBis);

                // A scraper can report success and still set an error, so the error code is
                // checked rather than bErg.
                if (Global.Error.Code == errCodes.NotSet)
                {
                    Log.Add("  DoScrapingUmsaetze erfolgreich");
                }
                else
                {
                    Log.Add("Fehler: " + Global.Error.Text + " / " + Global.Error.Code);
                    // Critical errors are shown as they are. Other texts shorter than 20
                    // characters get an added note about the bank's website, so a 15-character
                    // text gets that note. Longer texts, such as one of 80 characters, are shown
                    // under the "Wichtiger Hinweis" heading.
                    if (Global.Error.Code == errCodes.Critical)
                    {
                        Option.MibelixOption.MsgBox(Global.Error.Text, Zugang.BankName);
                    }
                    else
                    if (Global.Error.Text.Length < 20)
                    {
                        string bankContactInfo = "Dieser Fehler trat beim Lesen der Internetseite der " + Zugang.BankName + " auf. Eventuell ist dies ein temporäres Problem. " +
                            "Bitte prüfen Sie selbst über die Homepage der Bank, ob das Internetbanking erreichbar ist oder versuchen Sie es später nochmal. " +
                            "Sollte sich die Internetseite des Instituts geändert haben, werden wir Anpassungen vornehmen.";
                        Option.MibelixOption.MsgBox("Beim Senden ist folgender Fehler aufgetreten: " + Environment.NewLine +
                            Global.Error.Text + Environment.NewLine + Environment.NewLine + bankContactInfo, Zugang.BankName);
                    }
                    else
                    {
                        Option.MibelixOption.MsgBox("Wichtiger Hinweis:" + System.Environment.NewLine + System.Environment.NewLine +
                            Global.Error.Text, Zugang.BankName);
                    }

                    // Any error that was set turns the result into failure, even if
                    // DoScrapingUmsaetze returned true.
                    bErg = false;
                }
            }
            else
            {
                Log.Add("  CheckPIN: false");
            }

            Log.AddSeparator();
            return bErg;
        }
        void Init()
        {
            // Clears the log and the error left from a previous call; both are static and shared
            // across instances.
            Log.Clear();
            Global.Error.Code = errCodes.NotSet;
            Global.Error.Text = "";
            Log.Add("MelvoVel-Version = " + Global.DllVersion);

            // When the caller did not force extended logging, the stored option decides, and the
            // user is asked whether to keep it on. Answering No also clears the stored flag, so
            // the question is not repeated next time.
            if (Global.ExtendedLog == false)
            {
                bool erweitertesLog = Option.MibelixOption.Flag.SSCExtendedLog;
                Log.Add("  ExtendedLog = " + Convert.ToString(erweitertesLog));
                if (erweitertesLog)
                {
                    if (Option.MibelixOption.MsgBox("Die erweiterte Protokollierung für Screencraping ist aktiviert." + Environment.NewLine + "Diese sollte nur so lange aktiviert sein, bis das Problem gelöst ist, da diese Protokolle viel Platz beanspruchen." +
                        Environment.NewLine + Environment.NewLine + "Möchten Sie die erweiterte Protokollierung aktiviert lassen?",
                        "Erweiterte Protokollierung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        erweitertesLog = false;
                        Option.MibelixOption.Flag.SSCExtendedLog = false;
                    }
                }

                Global.ExtendedLog = erweitertesLog;
            }


            // Starts a fresh empty list so no transactions from an earlier run remain;
            // InitScraping later sets this to null again before the scraper runs.
            Global.Umsaetze = new List<Parser.MibelixUmsatz>();

            ShowProgress("Auftrag wird ausgeführt.");

        }
        /// <summary>
        /// Forwards a progress report to the Progress event; the null-conditional call does nothing
        /// when no handler is attached.
        /// </summary>
        private void mScrape_Progress(int percent, string Text)
        {
            Progress?.Invoke(percent, Text);
        }

        // Jetzt die Umsätze einlesen
        private bool DoScrapingUmsaetze(string DatumVon, string DatumBis)
        {
            // Any exception from the scraper is turned into a Critical error here, so Send always
            // gets a boolean back.
            try
            {
                bool bErg = false;
                // Umsätze von der Kontoumsatzseite lesen

                if (pDoUmsaetze(DatumVon, DatumBis))
                {
                    Log.Add("ssc.DoUmsaetze erfolgreich");
                    // Global.Umsaetze is null after InitScraping. A scraper that returns true must
                    // therefore have assigned a list, otherwise this read throws and ends up as a
                    // Critical error.
                    long cnt = Global.Umsaetze.Count;
                    Log.Add("ssc.GetUmsatzCount = " + cnt);

                    // Umsätze übergeben
                    bErg = true;
                }

                // Reached only when no exception occurred, whatever pDoUmsaetze returned.
                ShowProgress(100, "Auftrag wurde beendet.");
                return bErg;
            }
            catch (Exception e)
            {
                Log.Add("Fehler SSC_DoScrapingUmsaetze " + e.Message);
                Global.Error.Code = errCodes.Critical;
                Global.Error.Text = e.Message;
            }

            return false;
        }

        private void DoScrapeWebView()
        {
        }
        private void Ssc_WorkIsDone()
        {
            Log.Add("WorkIsDone Event");
        }
        private void Ssc_Progress(int percent, string text)
        {
            ShowProgress(percent, text);
        }

        private void ShowProgress(string text)
        {
            if (ShowAction != null)
            {
                ShowAction(text);
            }
        }
        private void ShowProgress(int percent, string text)
        {
            if (Progress != null)
            {
                Progress(percent, text);
            }
        }
        /// <summary>
        /// Only the exact empty string counts as an unknown PIN. Any other value, including null,
        /// is taken as known and returns true without asking.
        /// </summary>
        public bool CheckPIN()
        {
            // Wenn noch nicht angegeben, PIN und User-Eingaben erwünschen
            if (Zugang.Password == "")
            {
                // Without a GetPin handler no PIN can be obtained, so the method returns false
                // without setting an error.
                if (GetPin != null)
                {
                    Zugang.Password = GetPin("Bitte geben Sie Ihre PIN ein:", "PIN/TAN über Screenscraping");
                    if (Zugang.Password == "")
                    {
                        // An empty reply is recorded as a user abort; Send then only logs it and
                        // returns false without showing a message.
                        Global.Error.Code = errCodes.UserAbort;
                        Global.Error.Text = "Benutzerabbruch";
                        Log.Add("CheckPIN: Benutzerabbruch");
                        return false;

                    }

                    return true;
                }
                return false;

            }
            return true;
        }

        /// <summary>
        /// Calls the older service and joins its entries with "|", the separator ParseKonten splits
        /// on. On any exception a NoConnection error is set, and whatever was joined so far is
        /// returned; that is the empty string when the call itself failed.
        /// </summary>
        private string GetSupportedKonten()
        {
            string supported = "";
            try
            {
                Mibelix.Banco.Scraping.scraping.mibelix_banco.de.Service1 mibelix = new Mibelix.Banco.Scraping.scraping.mibelix_banco.de.Service1();
                string[] strArray = mibelix.GetUnterstuetzteScrapingBanken();

                // bFirst keeps a "|" off the front, so three entries a, b and c become "a|b|c".
                bool bFirst = true;
                foreach (string s in strArray)
                {
                    if (bFirst)
                    {
                        bFirst = false;
                        supported += s;
                    }
                    else
                    {
                        supported = supported + "|" + s;
                    }
                }
            }
            catch (Exception)
            {
                Global.Error.AddError("Es konnte keine Verbindung zum MIBELIX-BanCo Server hergestellt werden.", errCodes.NoConnection);
            }

            return supported;
        }
        /// <summary>
        /// Fills mKonten from the newer service, building one clsSscKonto per institute. Each gets
        /// a "username" field, plus an "accountnr" field when the service gives a label for it.
        /// Returns true only when at least one institute arrived. An empty answer or an exception
        /// gives false, and the exception also sets a NoConnection error.
        /// </summary>
        private bool GetSupportedKontenNeu()
        {
            mKonten.Clear();

            try
            {

                SupportedInstitutesService.SupportedScrapingInstitutes siService = new SupportedInstitutesService.SupportedScrapingInstitutes();

                List<SupportedInstitutesService.ScrapingInstitut> resultat = siService.getSupportedScrapingInstituts("YOUR-SERVICE-KEY").ToList();

                foreach (SupportedInstitutesService.ScrapingInstitut siInstitut in resultat)
                {
                    clsSscKonto konto = new clsSscKonto();
                    konto.BankIcon = siInstitut.BankIcon;
                    konto.Bankname = siInstitut.Bankname;
                    konto.BLZ = siInstitut.BLZ;
                    konto.GVs = siInstitut.GVs;
                    konto.Kommentar = siInstitut.Kommentar;
                    // The label text from the service becomes the field's Name, paired with the
                    // fixed key "username".
                    konto.AddField("username", siInstitut.BezeichnungBenutzername);

                    if (!string.IsNullOrWhiteSpace( siInstitut.BezeichnungKonto))
                    {
                        konto.AddField("accountnr", siInstitut.BezeichnungKonto);
                    }

                    mKonten.Add(konto);
                    konto = null;
                }

                if (mKonten.Count > 0)
                {
                    return true;
                }


                return false;
            }
            catch (Exception e)
            {
                Log.Add("GetSupportedKontenNeu: " + e.ToString());
                Global.Error.AddError("Es konnte keine Verbindung zum MIBELIX-BanCo Server hergestellt werden.", errCodes.NoConnection);
            }
            return false;

        }
        // DoUmsaetze wird JETZT verwendet
        private bool pDoUmsaetze(string vonDatum, string bisDatum)
        {
            // Prepares Global via InitScraping, then picks a scraper by comparing Zugang.BLZ with
            // the constants in Global. Each scraper gets the stored flags setting and a caption
            // text.
            Log.Add("pDoUmsatze start");
            if (InitScraping(vonDatum, bisDatum) == false) return false;


            try
            {
                // FlagsInDB setzen

                string flags = MibelixOption.GetSetting(Option.MibelixOption.mibelixSettings.MibelixFlags);

                if (Zugang.BLZ == Global.BLZ_DKB)
                {
                    Scrape_DKB DKB = new Scrape_DKB();
                    return DKB.DoUmsaetze(flags, "DKB abrufen");
                }
                else if (Zugang.BLZ == Global.BLZ_BARCLAY)
                {

                    Scrape_Barclay barclay = new Scrape_Barclay();

                    return barclay.DoUmsaetze(flags, "Barclays abrufen");
                }
                else if (Zugang.BLZ == Global.BLZ_ADAC || Zugang.BLZ == Global.BLZ_AMAZON || Zugang.BLZ == Global.BLZ_LBB)
                {

                    Scrape_LBB lbb = new Scrape_LBB();
                    return lbb.DoUmsaetze(flags, "ADAC/Amazon/LBB abrufen");
                }
                else if (Zugang.BLZ == Global.BLZ_ING)
                {
                    Scrape_ING ing = new Scrape_ING();
                    return ing.DoUmsaetze(flags, "ING über Screenscraping abrufen");
                }
                else
                {
                    // An unknown bank code only shows a message box; no error code is set here.
                    MessageBox.Show("Screenscraping für die Bankleizahl " + Zugang.BLZ + " (" + Zugang.BankName +
                        ") ist nicht möglich.", "Screenscraping");
                    return false;
                }
            }
            catch (Exception e)
            {
                // The message, a "|" and the stack trace all go into the error text, which Send
                // shows to the user because the code is Critical.
                Global.Error.AddError("DoUmsaetze Error: " + e.Message + "|" + e.StackTrace, errCodes.Critical);
                return false;
            }
        }
        private bool InitScraping(string vonDatum, string bisDatum)
        {
            // This flag is only written to the log here.
            bool showBrowser = MibelixOption.GetFlag(Option.MibelixOption.mibelixFlags.ScrapingShowBrowser);
            Log.Add("InitScraping: ShowBrowser = " + showBrowser.ToString());


            try
            {
                // The raw yyyyMMdd strings stay in the Hbci fields, which
                // Procs.IsBuchungInZeitraum uses to filter bookings. The converted dd.MM.yyyy
                // strings are logged below.
                Global.VonDatumHbci = vonDatum;
                Global.BisDatumHbci = bisDatum;
                // HBCI ist von/bis ein String -> Date für scraping-Klasse
                Global.VonDatum =
                    Global.ConvertHbciFormatToDate(vonDatum);
                Global.BisDatum = Global.ConvertHbciFormatToDate(bisDatum);

                // 31.10.2015 Wenn das BisDatum leer ist: Tagesdatum
                if (string.IsNullOrEmpty(bisDatum) && !string.IsNullOrEmpty(vonDatum))
                {
                    Global.BisDatum = DateTime.Now.ToString("dd.MM.yyyy");
                }
            }
            catch
            {
            }

            Log.Add("Von Datum   " + Global.VonDatum);
            Log.Add("Bis Datum   " + Global.BisDatum);

            try
            {
                // Resets the balance to "0,00" dated today, so a scraper that never sets a balance
                // leaves this value. Umsaetze is set to null so that no list from an earlier run
                // survives.
                Global.Saldo = new MibelixSaldo();
                Global.Saldo.Datum = DateTime.Now.ToString("yyyyMMdd");
                Global.Saldo.Wert = "0,00";

                Global.Umsaetze = null;

                return true;
            }
            catch (Exception e)
            {
                Global.Error.AddError("DoUmsaetze Error: " + e.Message + "|" + e.StackTrace, errCodes.Critical);
                return false;
            }
        }

        // Testfunktion
        public void Test()
        {
            // Constructing the scraper is the whole test: success is reported when the constructor
            // returns, and the exception text is shown otherwise.
            try
            {
                var test = new Scrape_Barclay();
                MessageBox.Show("Test erfolgreich", "Test");
            }
            catch (Exception e )
            {
                MessageBox.Show(e.ToString(), "Test");
            }
        }
        void DoProgress(int point, string text)
        {
        }

    }

    /// <summary>
    /// Plain container for login and account data. Every string except URL starts empty, and it
    /// carries its own MibelixZugang rather than the shared Global.Zugang.
    /// </summary>
    public class clsUserDaten
    {
        public string URL;
        public string BankName = "";
        public string Benutzer = "";
        public string BLZOnline = "";
        public string LogFileName = "";
        public string SubAccountNr = "";
        public string AccountNr = "";
        public string Branch = "";
        public string Passwort = "";
        public string KontoNr = "";
        public string KontoName = "";
        public MibelixZugang Zugang = new MibelixZugang();
    }

}
