/*
 * Runs one statement fetch through MibelixScraper and copies the result into this object's own
 * lists. Send and SendDkb follow the same order: Init clears the static Log and the error,
 * configures the scraper and subscribes to its progress. CheckPIN fills in the password if it is
 * empty, a DoScraping method runs the scraper and maps rows and balance, and then any recorded
 * error is shown in a message box and the scraper's own log is appended. Progress reaches callers
 * through the Progress and ShowAction events, while SupportedKonten reads the bank list lazily,
 * once per instance.
 */
using Mibelix.Banco.Option;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace Mibelix.Banco.Scraping
{
    /// <summary>
    /// Facade over MibelixScraper: resets state, asks for the PIN, maps scraped transactions into
    /// Parser.MibelixUmsatz and turns scraper errors into user messages.
    /// </summary>
    public class MibelixBanco
    {
        /// <summary>
        /// Holds the outcome of the last Send, SendDkb or SupportedKonten read; Init resets Code to
        /// NotSet and Text to "".
        /// </summary>
        private clsError mError = new clsError();
        private clsSupportedKonten mKonten = new clsSupportedKonten();
        private clsSaldo mSaldo = new clsSaldo();
        /// <summary>
        /// Filled by DoScrapingUmsaetze and emptied by Init, so it holds only the rows of the
        /// latest run; Umsatz hands out this same list instance.
        /// </summary>
        private List<Parser.MibelixUmsatz> mUmsatz = new List<Parser.MibelixUmsatz>();
        /// <summary>
        /// Records whether SupportedKonten has already asked the scraper, so the bank list is
        /// parsed at most once per instance.
        /// </summary>
        private bool mbKontenRead = false;
        /// <summary>
        /// One scraper per instance; its Zugang holds the password that CheckPIN fills, and its
        /// progress event is subscribed in Init.
        /// </summary>
        private MibelixScraper mScrape = new MibelixScraper();

        public delegate void ShowActionDel(string text);
        /// <summary>
        /// Zeitweise eine Aktion anzeigen
        /// </summary>
        public event ShowActionDel ShowAction;

        /// <summary>
        /// Synchrone Fortschrittsanzeige
        /// </summary>
        public delegate void ProgressDel(int percent, string text);
        /// <summary>
        /// Fortschrittsanzeige
        /// </summary>
        public event ProgressDel Progress;

        /// <summary>
        /// PIN-Eingabe anfordern
        /// </summary>
        public delegate string GetPinDel(string text, string header);

        /// <summary>
        /// Öffnet ein PIN-Eingabefenster
        /// </summary>
        public event GetPinDel GetPin;

        public clsError Error
        {
            get { return mError; }
        }

        /// <summary>
        /// Liefert die gelesenen Konten;
        /// </summary>
        public clsSupportedKonten Konten
        {
            get { return mKonten; }
        }

        /// <summary>
        /// Liefert Saldo
        /// </summary>
        public clsSaldo Saldo
        {
            get { return mSaldo; }
        }

        /// <summary>
        /// Liefert die Umsätze der Sitzung
        /// </summary>
        public List<Parser.MibelixUmsatz> Umsatz
        {
            get { return mUmsatz; }
        }

        /// <summary>
        /// Liefert die Zugangsdaten zurück
        /// </summary>
        public MibelixZugang Zugang
        {
            get
            {
                return mScrape.Zugang;
            }
        }

        /// <summary>
        /// Liefert die vom Institut verfügbaren Sende-Konten
        /// </summary>
        public clsSupportedKonten SupportedKonten
        {
            get
            {
                if (!mbKontenRead)
                {
                    // ParseKonten appends to mKonten; it runs only here, behind the flag, so
                    // entries are not added twice.
                    mKonten.ParseKonten(mScrape.GetSupportedKonten());

                    // An empty result is treated as a read failure: the scraper's error code and
                    // text are copied into mError and shown in a message box.
                    if (mKonten.Count == 0)
                    {
                        mError.Code = (errCodes)mScrape.Error.Code;
                        mError.Text = mScrape.Error.Text;
                        MessageBox.Show("Fehler beim Lesen der Screenscraping-Konten:" + Environment.NewLine + mError.Text, "Screenscraping lese Konten");
                    }

                    // Set even when nothing was parsed, so later reads return the same empty list
                    // without asking the scraper again.
                    mbKontenRead = true;
                }

                return mKonten;
            }
        }

        /// <summary>
        /// Bricht den Sendevorgang ab.
        /// Im Moment nicht verfügbar.
        /// </summary>
        public void CancelSend()
        {
        }

        /// <summary>
        /// Liefert das vom Screenscraper geschriebene Log;
        /// </summary>
        public string GetLog
        {
            get
            {
                // Returns the shared static Log; Init clears it at the start of each Send or
                // SendDkb, so it holds the entries of the most recent run.
                return Log.GetLog();
            }
        }


        /// <summary>
        /// Holt die Umsätze des angegebenen Zeitraums über Screenscraping
        /// </summary>
        public bool Send(string DatumVon, string DatumBis)
        {
            bool ret = false;

            // Must run first: it clears the log and error, configures the scraper and subscribes
            // to its progress before anything is fetched.
            Init();

            // Without a PIN nothing is fetched and ret stays false; CheckPIN records UserAbort in
            // mError when the PIN dialog returns an empty string.
            if (CheckPIN())
            {
                Log.Add("  CheckPIN erfolgreich");



                ret = DoScrapingUmsaetze(DatumVon, DatumBis);

                // The message branch depends on mError.Code, not on ret. DoScrapingUmsaetze sets
                // Code only for an exception or a scraper code of 9000 or more, so a lower scraper
                // code arrives here with Code still NotSet, shows no message, and ret keeps the
                // false it returned.
                if (mError.Code == errCodes.NotSet)
                {
                    Log.Add("  DoScrapingUmsaetze erfolgreich");
                }
                else
                {
                    Log.Add("Fehler: " + mError.Text + " / " + mError.Code);
                    // Codes of 9500 and above are shown with the error text alone; below that, the
                    // choice depends on the length of the text.
                    if ((int)mError.Code >= 9500)
                    {
                        MibelixOption.MsgBox(mError.Text, Zugang.BankName);
                    }
                    else
                        if (mError.Text.Length < 20)
                    {
                        // Texts under 20 characters, for example a 12-character code text, get
                        // this paragraph about the bank website appended; longer texts are shown
                        // as an important notice, unchanged.
                        string zus = "Dieser Fehler trat beim Lesen der Internetseite der " +
                            Zugang.BankName + " auf. " +
                            "Eventuell ist dies ein temporäres Problem. Bitte prüfen Sie selbst über " +
                            "die Homepage der Bank, ob das Internetbanking erreichbar ist oder " +
                            "versuchen Sie es später nochmal. Sollte sich die Internetseite des Instituts geändert haben, werden wir " +
                            "Anpassungen vornehmen.";

                        MibelixOption.MsgBox("Beim Senden ist folgender Fehler aufgetreten: " + Environment.NewLine +
                            mError.Text + Environment.NewLine + Environment.NewLine +
                            zus, Zugang.BankName);
                    }
                    else
                    {
                        MibelixOption.MsgBox("Wichtiger Hinweis:" + Environment.NewLine + Environment.NewLine +
                            mError.Text, Zugang.BankName);
                    }
                    // Forces false whenever an error code was recorded, even if the scrape itself
                    // returned true.
                    ret = false;
                }
            }
            else
            {
                Log.Add("  CheckPIN: false");
            }

            // Two blank lines separate this object's entries from the scraper's own log, which is
            // appended as one timestamped entry.
            Log.AddSeparator();
            Log.AddSeparator();

            Log.Add(mScrape.GetLog());

            return ret;
        }


        private void Init()
        {
            // Clear also writes the two header blocks, so the version line below becomes the first
            // timestamped entry.
            Log.Clear();
            mError.Code = errCodes.NotSet;
            mError.Text = "";

            Log.Add("MelvoVel-Version = " + DllVersion());

            bool bELog = MibelixOption.Flag.SSCExtendedLog;
            Log.Add("  ExtendedLog = " + Convert.ToString(bELog));
            if (bELog)
            {
                // Answering No switches extended logging off both for this run and in the stored
                // option flag, so the question is not asked again until the flag is set once more.
                MessageBoxResult result = MibelixOption.MsgBox("Die erweiterte Protokollierung für Screencraping ist aktiviert." + Environment.NewLine + "Diese sollte nur so lange aktiviert sein, bis das Problem gelöst ist, da diese Protokolle viel Platz beanspruchen." + Environment.NewLine + Environment.NewLine + "Möchten Sie die erweiterte Protokollierung aktiviert lassen?", "Erweiterte Protokollierung", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No)
                {
                    bELog = false;
                    MibelixOption.Flag.SSCExtendedLog = false;
                }
            }

            // Set after the question so the scraper uses the possibly changed answer.
            mScrape.ExtendedLog = bELog;
            // Drops the rows of a previous call so Umsatz holds only this run's rows.
            mUmsatz.Clear();

            // Goes to the ShowAction event, not Progress, because this overload takes no
            // percentage.
            ShowProgress("Auftrag wird ausgeführt.");

            string pUms = MibelixOption.GetSetting(MibelixOption.mibelixSettings.SSCPathCC);
            string pDat = MibelixOption.GetSetting(MibelixOption.mibelixSettings.SSCPathDAT);

            // Paths are read from the stored settings on each call, so changed settings take
            // effect on the next run.
            mScrape.SetPaths(pUms, pDat);


            // Routes the scraper's progress to this object's Progress event; the DoScraping
            // methods remove the handler again after the scrape.
            mScrape.Progress += Ssc_Progress;

        }


        /// <summary>
        /// Leitet Fortschrittsanzeige weiter
        /// </summary>
        private void mScrape_Progress(int percent, string Text)
        {
            if (Progress != null)
            {
                Progress(percent, Text);
            }
        }

        /// <summary>
        /// Umsätze über Screen-Scraping holen
        /// </summary>
        public bool DoScrapingUmsaetze(string DatumVon, string DatumBis)
        {
            try
            {
                bool ret = false;

                // DoUmsaetze fetches and keeps the rows inside the scraper; they are then read
                // back one by one by index.
                if (mScrape.DoUmsaetze(DatumVon, DatumBis))
                {
                    Log.Add("ssc.DoUmsaetze erfolgreich");
                    Log.Add("ssc.GetUmsatzCount = " + mScrape.GetUmsatzCount());
                    // Each scraped row becomes one Parser.MibelixUmsatz; the count is read again
                    // on every loop pass.
                    if (mScrape.GetUmsatzCount() > 0)
                    {
                        for (int i = 0; i < mScrape.GetUmsatzCount(); i++)
                        {
                            // The scraper's MibelixUmsatz is a different type from
                            // Parser.MibelixUmsatz, so the fields are copied over one at a time.
                            MibelixUmsatz ssc_ums = mScrape.GetUmsatz(i);
                            Log.Add(i + ": " + ssc_ums.Empf + " " + ssc_ums.Betrag);

                            Parser.MibelixUmsatz u = new Parser.MibelixUmsatz();

                            u.Name.SetAll(ssc_ums.Empf);
                            u.Betrag.Wert = ssc_ums.Betrag;
                            u.Buchungsdatum = ssc_ums.Buchungsdatum;
                            //VWZ
                            u.VWZ.SetAll(ssc_ums.VWZ);
                            // A blank or whitespace value date falls back to the booking date, so
                            // every mapped row gets a Wertstellungsdatum.
                            if (string.IsNullOrWhiteSpace(ssc_ums.Wertstellungsdatum))
                            {
                                u.Wertstellungsdatum = ssc_ums.Buchungsdatum;
                            }
                            else
                            {
                                u.Wertstellungsdatum = ssc_ums.Wertstellungsdatum;
                            }
                            mUmsatz.Add(u);
                        }
                    }

                    // The balance is copied only after a successful scrape; on failure mSaldo
                    // keeps its earlier values.
                    mSaldo.Wert = mScrape.Saldo.Wert;
                    mSaldo.Datum = mScrape.Saldo.Datum;

                    ret = true;
                }
                else
                {
                    // Scraper codes of 9000 or more mark the run Critical; lower codes leave
                    // mError.Code as Init set it.
                    if (mScrape.Error.Code >= 9000)
                    {
                        mError.Code = errCodes.Critical;
                    }
                }

                // Removes the handler added in Init, so the next Init does not subscribe it a
                // second time.
                mScrape.Progress -= Ssc_Progress;

                // The scraper's error text is copied on success as well as on failure.
                mError.Text = mScrape.Error.Text;

                // Reports 100 percent through Progress whether or not the scrape succeeded.
                ShowProgress(100, "Auftrag wurde beendet.");

                return ret;
            }
            catch (Exception exp)
            {
                Log.Add("Fehler SSC_DoScrapingUmsaetze " + exp.Message);
                // An exception counts as Critical, with its message as the error text, and false
                // is returned.
                mError.Code = errCodes.Critical;
                mError.Text = exp.Message;
                return false;
            }
        }

        /// <summary>
        /// Umsätze mit Screen-Scraping holens (Online-Dkb)
        /// </summary>
        public bool DoScrapingUmsaetzeDkb()
        {
            try
            {
                bool ret = false;

                // Empty date strings are passed; this path copies no rows and no balance, only the
                // success flag and the error text.
                if (mScrape.DoUmsaetze("", ""))
                {
                    Log.Add("ssc.DoUmsaetze erfolgreich");

                    ret = true;
                }
                else
                {
                    // Unlike DoScrapingUmsaetze, every failed scrape is Critical, whatever the
                    // scraper's own code.
                    mError.Code = errCodes.Critical;
                }

                mScrape.Progress -= Ssc_Progress;

                mError.Text = mScrape.Error.Text;

                ShowProgress(100, "Auftrag wurde beendet.");

                return ret;
            }
            catch (Exception exp)
            {
                Log.Add("Fehler SSC_DoScrapingUmsaetze " + exp.Message);
                mError.Code = errCodes.Critical;
                mError.Text = exp.Message;
                return false;
            }
        }

        /// <summary>
        /// Umsätze über Screenscraping (Online-Dkb)
        /// </summary>
        public bool SendDkb()
        {
            bool ret = false;

            Init();

            if (CheckPIN())
            {
                Log.Add("  CheckPIN erfolgreich");



                // The Dkb scrape marks every failure Critical (value 0), which is below 9500, so
                // each failure shows a message chosen by the length of its text.
                ret = DoScrapingUmsaetzeDkb();

                if (mError.Code == errCodes.NotSet)
                {
                    Log.Add("  DoScrapingUmsaetze erfolgreich");
                }
                else
                {
                    Log.Add("Fehler: " + mError.Text + " / " + mError.Code);
                    if ((int)mError.Code >= 9500)
                    {
                        MibelixOption.MsgBox(mError.Text, Zugang.BankName);
                    }
                    else
                        if (mError.Text.Length < 20)
                    {
                        string zus = "Dieser Fehler trat beim Lesen der Internetseite der " + Zugang.BankName +
                            " auf. Eventuell ist dies ein temporäres Problem. Bitte prüfen Sie selbst über " +
                            "die Homepage der Bank, ob das Internetbanking erreichbar ist oder " +
                            "versuchen Sie es später nochmal. Sollte sich die Internetseite des Instituts geändert haben, werden wir " +
                            "Anpassungen vornehmen.";

                        MibelixOption.MsgBox("Beim Senden ist folgender Fehler aufgetreten: " + Environment.NewLine + 
                            mError.Text + Environment.NewLine + Environment.NewLine + 
                            zus, Zugang.BankName);
                    }
                    else
                    {
                        MibelixOption.MsgBox("Wichtiger Hinweis:" + Environment.NewLine + Environment.NewLine +
                            mError.Text, Zugang.BankName);
                    }
                    ret = false;
                }
            }
            else
            {
                Log.Add("  CheckPIN: false");
            }

            Log.AddSeparator();
            Log.AddSeparator();

            Log.Add(mScrape.GetLog());

            return ret;
        }

        private void Ssc_WorkIsDone()
        {
            Log.Add("WorkIsDone Event");
        }

        /// <summary>
        /// Handler added in Init; forwards the scraper's progress unchanged to callers through
        /// Progress.
        /// </summary>
        private void Ssc_Progress(int percent, string text)
        {
            ShowProgress(percent, text);
        }

        /// <summary>
        /// Raises ShowAction for a text without a percentage; the two-argument overload raises
        /// Progress instead.
        /// </summary>
        private void ShowProgress(string text)
        {
            if (ShowAction != null)
            {
                ShowAction(text);
            }
        }

        /// <summary>
        /// Zeige Fort-/Rücksschritt an
        /// </summary>
        private void ShowProgress(int percent, string text)
        {
            if (Progress != null)
            {
                Progress(percent, text);
            }
        }



        public bool CheckPIN()
        {
            // A password already stored on the scraper's Zugang is reused, and no dialog is shown.
            if (mScrape.Zugang.Password == "")
            {
                if (GetPin != null)
                {
                    // If several handlers are attached, only the last handler's return value is
                    // used, as with any multicast delegate.
                    mScrape.Zugang.Password = GetPin("Bitte geben Sie Ihre PIN ein:", "PIN/TAN über Screenscraping");
                    // An empty answer counts as a cancel: the error is recorded as UserAbort and
                    // nothing is fetched.
                    if (mScrape.Zugang.Password == "")
                    {
                        mError.Code = errCodes.UserAbort;
                        mError.Text = "Benutzerabbruch";
                        Log.Add("CheckPIN: Benutzerabbruch");
                        return false;
                    }
                    return true;
                }
                // Ohne Rückmeldefunktion
                return false;
            }

            return true;
        }


        private string DllVersion()
        {
            System.Reflection.Assembly ParserAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Reads the ProductVersion of the file behind the executing assembly; Init logs it as
            // the first entry.
            System.Diagnostics.FileVersionInfo FvInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(ParserAssembly.Location);

            // Versionsnummer des Parsers
            string version = FvInfo.ProductVersion;

            return version;
        }
    }


    public class clsError
    {
        /// <summary>
        /// Defaults to Critical (value 0) until Init sets it to NotSet.
        /// </summary>
        public errCodes Code;
        public string Text;
    }

    /// <summary>
    /// Einfaches Statuslog
    /// </summary>
    internal static class Log
    {
        public static string Titel;

        /// <summary>
        /// Static, so every MibelixBanco instance in the process writes into and clears this same
        /// log.
        /// </summary>
        private static StringBuilder mLog = new StringBuilder();
        /// <summary>
        /// Only Clear writes to mOut, which gets its header there; GetLog appends it after mLog.
        /// </summary>
        private static StringBuilder mOut = new StringBuilder();

        public static void Add(string text)
        {
            // Each entry is prefixed with DateTime.Now in the current culture's default format and
            // ends with a line break.
            mLog.Append(DateTime.Now.ToString() + ": " + text + Environment.NewLine);
        }

        public static void AddSeparator()
        {
            mLog.Append(Environment.NewLine);
        }

        public static void Clear()
        {
            mLog.Clear();
            mOut.Clear();

            // The header lines are written straight after clearing, so a cleared log is never
            // empty.
            mLog.Append("__________________________________________________" + Environment.NewLine);
            mLog.Append("_______________Internes Sende-Log_________________" + Environment.NewLine + Environment.NewLine);

            mOut.Append("__________________________________________________" + Environment.NewLine);
            mOut.Append("_______________Sendemeldungen_____________________" + Environment.NewLine + Environment.NewLine);
        }

        // The members of 014's Log, joined here (one Log in this namespace).
        public static void NewLine() { mLog.Append(Environment.NewLine); }
        public static void Separator() { mLog.Append("________________________________________________" + Environment.NewLine); }
        public static void Write(string message) { mLog.Append(DateTime.Now.ToString() + ": " + message + Environment.NewLine); }
        public static void Error(string message)
        {
            mLog.Append("_____ " + DateTime.Now.ToString() + " ERROR _______" + Environment.NewLine);
            mLog.Append(message + Environment.NewLine);
        }
        /// <summary>
        /// Pads the label to 20 characters so values line up, without cutting longer labels;
        /// "Konto" gets 15 spaces before its value.
        /// </summary>
        public static void WriteValue(string message, string Value) { mLog.Append(message.PadRight(20) + Value + Environment.NewLine); }
        /// <summary>
        /// Writes a header line, then the message, then two separator lines.
        /// </summary>
        public static void WriteLog(string header, string message)
        {
            mLog.Append("_____ " + DateTime.Now.ToString() + "  " + header + "_______" + Environment.NewLine);
            mLog.Append(message + Environment.NewLine);
            Separator();
            Separator();
        }
        public static void WriteLog(string message) { mLog.Append(DateTime.Now.ToString() + "  " + message + Environment.NewLine); }

        public static string GetLog()
        {
            // Returns mLog, then two blank lines, then mOut.
            return mLog.ToString() + Environment.NewLine + Environment.NewLine + mOut.ToString();
        }
    }

    /// <summary>
    /// Holds the balance exactly as the scraper gives it, with both value and date as strings.
    /// </summary>
    public class clsSaldo
    {
        public string Wert;
        public string Datum;
    }

    /// <summary>
    /// Liste der unterstützen Konten, mit denen man arbeiten kann
    /// </summary>
    public class clsSupportedKonten
    {
        /// <summary>
        /// Appends to the list and keeps any existing entries. Entries are separated by '|', and
        /// only pieces longer than 10 characters become a clsSscKonto, so an empty piece after a
        /// trailing '|' is skipped.
        /// </summary>
        public void ParseKonten(string sup)
        {

            string[] strSup = sup.Split('|');

            for (int i = 0; i < strSup.Length; i++)
            {
                if (strSup[i].Length > 10)
                {
                    clsSscKonto band = new clsSscKonto();

                    band.Add(strSup[i]);

                    mCol.Add(band);

                    band = null;
                }
            }
        }

        public int Count
        {
            get
            {
                return mCol.Count;
            }
        }

        public clsSscKonto Item(int Index)
        {
            // Throws ArgumentOutOfRangeException for an index outside 0..Count-1, as List indexing
            // does.
            return mCol[Index];
        }

        private List<clsSscKonto> mCol = new List<clsSscKonto>();
    }
}
