/*
 * Drives a browser form through a scripted list of steps to log in to a bank site, enter a date
 * range and read the account balance and transactions. DoUmsaetzeBarclay attaches handlers to the
 * form and a timer, then blocks in ShowDialog. The form raises DoScrape, which either starts the
 * timer or, in single-step mode, runs one step by hand. Each timer tick runs step schritt through
 * pScrapeBarclay, which advances only when the step is done and otherwise leaves it for the next
 * tick until timerRetry runs out. Results go into Global.Saldo and Global.Umsaetze, and
 * Global.isFailed carries the outcome back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.IO;

using IO = System.IO;                   // alias für Input - Output, damit "Path" nicht immer geschrieben werden muss

namespace Mibelix.Banco.Scraping
{
    /// <summary>
    /// Keeps all run state in fields, and DoUmsaetzeBarclay resets neither schritt nor startID, so
    /// a second run on the same instance starts from wherever the previous run left schritt.
    /// </summary>
    class Scrape_Barclay_old
    {

        private frmBrowser mfrm = null;
        private WebBrowser web = null;
        /// <summary>
        /// Ticks left for the current step: set to 30 when the timer starts or a step completes,
        /// lowered by one per tick while above zero, and never taken below zero.
        /// </summary>
        private int timerRetry = 0;
        private int retryUserName = 6;

        /// <summary>
        /// A WinForms Timer ticks on the UI thread, so a step never runs at the same time as the
        /// form's browser event handlers.
        /// </summary>
        private Timer tmrBrowser = new Timer();
        /// <summary>
        /// Prefix that is tried in front of an element id when the plain id is not found; while it
        /// is empty, no second lookup is made.
        /// </summary>
        private string startID = "";
        /// <summary>
        /// Index of the current step into both Global.formElements and Global.schrittListe.
        /// </summary>
        private int schritt = 0;

        /// <summary>
        /// Receives a 1-based step number and a short text for each step as it runs.
        /// </summary>
        public delegate void ProgressDel(int percent, string text);
        public event ProgressDel Progress;

        public Scrape_Barclay_old()
        {
        }

        /// <summary>
        /// Returns true only if something clears Global.isFailed during the run; in this class only
        /// ReadSaldoBarclay does that, so a run that reads transactions but no balance still
        /// returns false.
        /// </summary>
        public bool DoUmsaetzeBarclay(frmBrowser frm)
        {
            try
            {
                mfrm = frm;
                web = frm.Browser;

                // Failure is assumed from the start and is cleared only once a balance has been
                // read.
                Global.isFailed = true;

                // to-Datum setzen, falls nicht vorhanden
                if (String.IsNullOrEmpty(Global.BisDatum))
                {
                    // Uses the dd.MM.yyyy form with leading zeros, the same text that is later
                    // written into the bisDatum field.
                    Global.BisDatum = DateTime.Now.ToString("dd.MM.yyyy");

                }
                Log.Write("DoUmsaetzeBarclay: Von Datum   " + Global.VonDatum);
                Log.Write("DoUmsaetzeBarclay: Bis Datum   " + Global.BisDatum);

                // The handlers must be attached before ShowDialog, because that call blocks until
                // the form closes and the form raises DoScrape to start the run.
                mfrm.DoScrape += pDoScrapeBarclay;
                mfrm.DocumentComplete += pDocumentCompleteBarclay;
                tmrBrowser.Tick += TmrBarclay_Tick;

                // Returns only after the form closes, either when TmrBarclay_Tick runs past the
                // last step or when the user closes it.
                mfrm.ShowDialog();
                // Stops the timer so that no further tick reaches the step logic once mfrm and web
                // are cleared below.
                tmrBrowser.Stop();

                Log.Write("  Browser Form closed");
                mfrm.DoScrape -= pDoScrapeBarclay;

                mfrm.DocumentComplete -= pDocumentCompleteBarclay;
                mfrm = null;
                web = null;



            }
            catch (Exception ex)
            {
                // Any exception is logged with code 9002 together with its message and stack
                // trace; because info stays empty here, the 9010 entry is always the "Auftrag
                // fehlerhaft" text.
                int err = 9002; // Scraping Umsatzdaten returned error
                string info = "";

                Global.Error.AddError("DoUmsaetze Error: " + ex.Message + "|" + ex.StackTrace, err, 0);
                if (!string.IsNullOrEmpty(info))
                {
                    Global.Error.AddError(info, 9010);
                }
                else
                {
                    Global.Error.AddError("Auftrag fehlerhaft", 9010);
                }
                Global.isFailed = true;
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
        /// Called by the form after each page load. While the TAN dialog is open, a URL that
        /// contains "financialstatus" in any case ends the dialog, and the flag passed by ref tells
        /// the form so.
        /// </summary>
        private void pDocumentCompleteBarclay(string url, ref bool IsTanDialog)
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

        private void TmrBarclay_Tick(object sender, EventArgs e)
        {
            try
            {

                if (tmrBrowser == null) return;

                // Stopping first keeps further ticks out while a step runs, including while a
                // message box pumps messages; the timer is started again only after the step
                // returns.
                tmrBrowser.Stop();

                // For example, with 12 elements the last step has index 11; once it completes,
                // schritt becomes 12 and the next tick closes the form, which ends ShowDialog.
                if (schritt >= Global.formElements.Count)
                {
                    Log.Write("finished - Close Browser");
                    mfrm.Close();

                    return;
                }

                // The count is lowered before the step runs, so a step that starts at 30 sees 29
                // on its first tick.
                if (timerRetry > 0)
                {
                    Log.Write("  Timer-Retry: " + timerRetry);
                    timerRetry = timerRetry - 1;
                }

                bool stopTimer;
                pScrapeBarclay(out stopTimer);


                if (stopTimer)
                {
                    Log.Write("  Stop Timer");
                }
                else
                {
                    tmrBrowser.Start();
                }
            }
            catch (Exception)
            {
                mfrm.SingleStepDebug = true;

                if (mfrm != null) mfrm.SingleStepDebug = true;
                tmrBrowser.Stop();

            }
        }

        /// <summary>
        /// In single-step mode, schritt moves back one or forward one (unless last is set) and that
        /// step runs at once without the timer. Otherwise the timer is started if it is idle.
        /// </summary>
        private void pDoScrapeBarclay(bool last = false, bool back = false)
        {

            if (mfrm.SingleStepDebug)
            {
                if (back)
                {
                    schritt--;
                }
                else
                {
                    if (last == false)
                    {
                        schritt++;
                    }
                }
                bool stopTimer;
                pScrapeBarclay(out stopTimer);


            }
            else
            {

                if (tmrBrowser.Enabled == false)
                {
                    // 30 ticks of 500 ms give each step about 15 seconds before a missing element
                    // is reported.
                    timerRetry = 30;
                    tmrBrowser.Interval = 500;
                    tmrBrowser.Start();
                }
            }
        }

        /// <summary>
        /// Runs step schritt once. An early return leaves schritt unchanged, so the same step runs
        /// again on the next tick. stopTimer is set only when an element is still missing after the
        /// retries run out.
        /// </summary>
        private void pScrapeBarclay(out bool stopTimer)
        {
            string value = "";
            string id = "";
            string name = "";
            string type = "";

            stopTimer = false;

            Log.NewLine();
            Log.Separator();
            Log.Write("DoScrape " + schritt + " von " + Global.formElements.Count + " Single = " + mfrm.SingleStepDebug.ToString());

            // schrittListe may have fewer entries than formElements; the step label is shown only
            // when one exists.
            if (schritt < Global.schrittListe.Count)
            {
                mfrm.Schritt = "Schritt " + schritt + " " + Global.schrittListe.ElementAt(schritt);
                Log.Write("DoScrape: Schritt " + schritt + " " + Global.schrittListe.ElementAt(schritt));
            }

            // Each step is a dictionary with the keys id, name, type and value. A missing key
            // leaves its variable null, and a null type falls through to the element lookup.
            Dictionary<string, string> act = (Dictionary<string, string>)Global.formElements[schritt];

            DoProgress(schritt + 1, "Element: " + schritt);

            act.TryGetValue("id", out id);
            act.TryGetValue("name", out name);
            act.TryGetValue("type", out type);
            act.TryGetValue("value", out value);


            if (type == "a")
            {
                Log.Write("  Navigate to " + value);
                // Navigation is started and the step advances at once; the following steps wait
                // for the new page through their own retries.
                web.Navigate(value);
            }
            else if (type == "wait")
            {

                // Trace: the first tick lowers 30 to 29, and since that is above 20 the count
                // becomes 3 and the step returns. The next ticks lower it to 2, then 1, then 0; on
                // that fourth tick the step completes, about 2 seconds in all.
                if (timerRetry > 20)
                {
                    timerRetry = 3;
                }

                if (timerRetry > 0)
                {
                    return;
                }

            }
            else if (type == "tan_sca_barclay")
            {
                Log.Write("  Check TAN Input Barclay");
                // While the URL still contains "tan", the step returns without advancing. The
                // timer keeps running, so this check repeats on every tick until the URL changes.
                if (web.Url.ToString().Contains("tan"))
                {
                    Log.Write("  Start TAN Input Barclay");
                    mfrm.StartTANInput();
                    return;
                }
                else
                {
                    Log.Write("  no TAN Input Barclay");

                }


            }
            else
            {

                Log.Write("DoScrape: GetElementById: " + id);
                HtmlElement el = web.Document.GetElementById(id);


                // The second lookup uses the prefixed id, and that id is also the one named in
                // later log lines and the message box.
                if (el == null && !string.IsNullOrEmpty(startID))
                {
                    id = startID + id;
                    el = web.Document.GetElementById(id);
                }


                if (el == null)
                {

                    // While retries remain, a missing element is treated as a page that is still
                    // loading, and the same step runs again on the next tick.
                    if (timerRetry > 0)
                    {
                        Log.Write("  Element " + id + " nicht gefunden - warten");
                        return;

                    }
                    else
                    {
                        // Once the retries are used up, the timer stops and single-step mode
                        // starts. schritt is left unchanged, so the user can repeat or skip the
                        // step from the form.
                        Log.Write("  Element " + id + " nicht gefunden.");
                        MessageBox.Show("Auf der HTML-Seite wurde das Element " + id + " nicht gefunden.\nDas Browser-Fenster wird jetzt angezeigt, damit Sie dies prüfen können. Bitte schicken Sie ggf. dem Support davon einen Screenshot.");
                        stopTimer = true;
                        mfrm.SingleStepDebug = true;
                        mfrm.SingleStepDebug = true;
                        return;

                    }
                }
                else
                {
                    Log.Write("DoScrape: GetElementById: found " + id + " - Typ=" + type);

                }


                switch (type)
                {
                    case "input":

                        // value names the data to enter. Credentials are typed with SendKeys into
                        // the focused field rather than written to its value attribute, so
                        // focusing first is required.
                        switch (value)
                        {
                            case "username":

                                el.Focus();
                                Global.DoSendKeys(Global.Zugang.Username);


                                break;

                            case "password":

                                el.Focus();
                                Global.DoSendKeys(Global.Zugang.Password);


                                break;

                            case "vonDatum":
                                // A disabled date field makes the step return before it advances,
                                // so the next tick checks again.
                                if (el.Enabled)
                                {
                                    el.SetAttribute("value", Global.VonDatum);
                                    Log.Write("VonDatum: " + Global.VonDatum);
                                    Log.Write("Element: " + el.OuterHtml);
                                }
                                else
                                {
                                    Log.Write("not enabled - wait");
                                    return;
                                }
                                break;
                            case "bisDatum":

                                // The end date is written without checking whether the field is
                                // enabled.
                                el.SetAttribute("value", Global.BisDatum);
                                Log.Write("BisDatum: " + Global.BisDatum);
                                Log.Write("Element: " + el.OuterHtml);

                                break;


                        }
                        break;

                    case "button":

                        Log.Write("Button " + id + " click");

                        // The click is raised through the DOM, not by simulated mouse input.
                        el.InvokeMember("click");
                        break;

                    case "saldo":
                        // The balance is read only while retries remain. With the count at zero,
                        // the step advances without reading, and Global.isFailed keeps its value.
                        if (timerRetry > 0)
                        {
                            if (ReadSaldoBarclay(el) == false)
                            {
                                Log.Write("  Element " + type + " nicht gefunden - warten Retry = " + timerRetry);
                                return;
                            }
                        }
                        break;
                    case "umsätze":
                        // Same pattern as the balance step: while retries remain, a false result
                        // keeps this step for the next tick.
                        if (timerRetry > 0)
                        {
                            if (ParseUmsaetze() == false)
                            {
                                Log.Write("  Element " + type + " nicht gefunden - warten Retry = " + timerRetry);
                                return;
                            }
                        }


                        break;


                    case "combobox":
                        Log.Write("Select combobox entry " + id);

                        SelectZeitraumCboBarclay(el);

                        break;

                    // An unknown type does nothing and simply advances.
                    default:


                        break;




                }
            }

            // The step is done; the next step gets a fresh 30 ticks.
            schritt++;
            timerRetry = 30;

        }

        private void SelectZeitraumCboBarclay(HtmlElement elCbo)
        {
            
            int ctr = 0;
            bool found = false;
            HtmlElement elOpt = null;

        
        }

        private void FindAccountBarclay(string name, string id, string value)
        {

            Log.Write("FindAccountBarclay: " + name);
        }

        /// <summary>
        /// Returns false while the element has no children yet, which makes the step retry.
        /// Otherwise it passes the text of the first direct vc-label child to
        /// Procs.GetSaldoFromNode and marks the run as successful. It returns true whenever
        /// children exist, even if none of them is a vc-label.
        /// </summary>
        private bool ReadSaldoBarclay(HtmlElement el)
        {

            Log.Write("ReadSaldo: start");

            HtmlElementCollection ch = el.Children;
            Log.Write("ReadSaldo: Elemente: " + ch.Count);
            if (ch.Count == 0)
            {
                return false;
            }
            else
            {
                foreach (HtmlElement el2 in ch)
                {
                    Log.Write("  TagName = " + el2.TagName);

                    if (el2.TagName == "vc-label")
                    {
                        Log.Write("ReadSaldo: Element gefunden: " + el2.OuterHtml);
                        Log.Write("ReadSaldo: InnerText: " + el2.InnerText);

                        Procs.GetSaldoFromNode(el2.InnerText);

                        Global.isFailed = false;

                        Log.Write("ReadSaldo: Saldo = " + Global.Saldo.Wert);
                        break;

                    }

                }
                return true;
            }

        }

        // prüft ob Umsatzbereich vorhanden ist, read again, wenn noch nicht vollständig geladen.
        private bool ParseUmsaetze()
        {
            // true means the transaction step is finished: rows were parsed, only pending rows
            // exist, or the page reports that there are none.
            Log.Write("ParseUms: start");

            HtmlElement bookTable = web.Document.GetElementById("RecentTransactionList"); // Table  - Tabelle mit den Buchungen: grid grid-legacy
            HtmlElementCollection rows = null;
            if (bookTable == null)
            {
                Log.Write("ParseUms: keine gebuchten Umsätze gefunden: RecentTransactionList");
            }
            else
            {
                // Each vc-button-box under the table holds one transaction.
                rows = bookTable.GetElementsByTagName("vc-button-box");
            }

            if (rows == null || rows.Count == 0)
            {
                // prüfen, ob keine Umsätze vorhanden sind
                if (timerRetry < 20)
                {
                    Log.Write("   prüfen, ob keine Transaktionen");
                    HtmlElement el = web.Document.GetElementById("EmptyDataLabel");
                    if (el != null)
                    {
                        // The "no results" message is recognised either through its text attribute
                        // or through its German inner text.
                        if (el.GetAttribute("text") == "No results found")
                        {
                            Log.Write("   'No results found' - keine Transaktionen - Umsätze lesen beenden");
                            return true;
                        }
                        else if (el.InnerText.Contains("Leider keine Treffer"))
                        {
                            Log.Write("   'Leider keine Treffer' - keine Transaktionen - Umsätze lesen beenden");
                            return true;
                        }
                    }
                    else
                    {
                        // prüfen ob nur vorgemerkte Transaktionen
                        el = web.Document.GetElementById("PendingTransactionList"); //Pending Transactions (vorgemerkt)
                        // A page that holds only pending bookings finishes the step, and nothing
                        // is added.
                        if (el != null)
                        {
                            Log.Write("   Nur vorgemerkte Buchungen gefunden:");

                            Log.Write(el.InnerHtml);

                            return true;
                        }

                    }


                }



                // Returning false makes the caller retry on the next tick, which reads the page
                // again from the start.
                return false;
            }

            Log.Write("  ButtonBoxes-Count : " + rows.Count);

            bool pending = false;

            List<MibelixUmsatz> ums = new List<MibelixUmsatz>();

            // The row element sits three first-child levels below each button box; any level
            // without children skips that box without a log entry.
            foreach (HtmlElement ngGroup in rows)
            {

                if (ngGroup.Children.Count > 0)
                {
                    HtmlElement umsRow1 = ngGroup.Children[0];
                    if (umsRow1.Children.Count > 0)
                    {
                        HtmlElement umsRow2 = umsRow1.Children[0];

                        if (umsRow2.Children.Count > 0)
                        {
                            HtmlElement umsRow = umsRow2.Children[0];


                            Log.Write(" umsRow gefunden - OuterHtml = " + umsRow.OuterHtml);

                            var clsName = umsRow.GetAttribute("className");

                            // Pending rows are skipped, but they set the flag that lets the step
                            // finish even when every row is pending.
                            if (clsName.EndsWith("pending"))
                            {
                                Log.Write("  pending ums - skip: " + Environment.NewLine + umsRow.InnerHtml);
                                pending = true;
                                continue;
                            }

                            GetUmsRow(umsRow, ums);



                        }
                    }
                }
            }

            Log.Write("ParseUms Count: " + ums.Count);

            if (Global.Umsaetze == null)
            {
                Global.Umsaetze = new List<MibelixUmsatz>();
            }

            // betrag formatieren
            if (Global.Umsaetze != null)
            {
                foreach (MibelixUmsatz u in ums)
                {
                    Log.Write("Ums: " + u.Buchungsdatum + " " + u.Betrag + " " + u.VWZ);


                    // The amount is normalised by Procs.FilteredAmount, and entries that lack a
                    // booking date or an amount are dropped.
                    if (!string.IsNullOrEmpty(u.Betrag))
                    {
                        u.Betrag = Procs.FilteredAmount(u.Betrag);
                    }

                    if (!string.IsNullOrEmpty(u.Buchungsdatum) && !string.IsNullOrEmpty(u.Betrag))
                    {
                        Global.Umsaetze.Add(u);
                    }
                }
            }

            // The result depends on the number of rows parsed, not the number kept. For example, 3
            // parsed rows of which 1 has no date add 2 entries and return true. Entries are added
            // only on a call that returns true, so a retry never adds the same rows twice.
            return ums.Count > 0 | pending;

        }


        /// <summary>
        /// Fills one entry from the vc-label descendants of the row, chosen by class prefix. The
        /// entry is added only if a title or an amount was found; a date alone is not enough.
        /// </summary>
        private void GetUmsRow(HtmlElement umsRow, List<MibelixUmsatz> umsaetze)
        {

            bool found = false;
            bool isDebit = false;

            MibelixUmsatz ums = new MibelixUmsatz();

            HtmlElementCollection ch = umsRow.GetElementsByTagName("vc-label");

            foreach (HtmlElement cel2 in ch)
            {

                string celClass = cel2.GetAttribute("className");
                // The trailing space keeps this branch from matching "button-box__title-suffix",
                // which is handled in the next branch.
                if (celClass.StartsWith("button-box__title "))
                {
                    ums.VWZ = umsGetLabelInnerText(cel2);
                    Log.Write("  VWZ = " + ums.VWZ);

                    found = true;

                }
                else if (celClass.StartsWith("button-box__title-suffix"))
                {
                    Log.Write("  amount = " + cel2.InnerText);

                    // Procs.GetAmount writes the parsed amount into ums through the ref parameter.
                    Procs.GetAmount(umsGetLabelInnerText(cel2), ref ums);
                    if (!String.IsNullOrEmpty(ums.Betrag))
                    {
                        if (isDebit)
                        {
                            Log.Write("  debit");
                            ums.Betrag = "-" + ums.Betrag;
                        }
                    }

                    Log.Write("  Betrag = " + ums.Betrag);

                    found = true;

                }
                else if (celClass.StartsWith("button-box__subtitle"))
                {
                    Log.Write("  Datum = " + cel2.InnerText);

                    // Procs.GetBuchung writes the booking date into ums through the ref parameter.
                    Procs.GetBuchung(umsGetLabelInnerText(cel2), ref ums);

                }




            }

            if (found)
            {
                Log.Write("  Found Ums - Add");

                umsaetze.Add(ums);

                ums = null;
                ums = new MibelixUmsatz();
                Log.Write(" ");

            }



        }

        /// <summary>
        /// Returns the text of the first child only when that child is a label tag, in any case. In
        /// every other case it returns "", and the caller passes that on to its parsers.
        /// </summary>
        private string umsGetLabelInnerText(HtmlElement el)
        {
            if (el.Children.Count > 0)
            {
                HtmlElement ch1 = el.Children[0];
                if (ch1.TagName.ToLower() == "label")
                {
                    return ch1.InnerText;
                }


            }
            return "";
        }

        /// <summary>
        /// Looks for the first element of tag typ whose vb-id attribute equals id and whose first
        /// child is a link with text containing "Umsatz" (case-sensitive), and clicks that link. An
        /// element with a matching vb-id but no such link does not end the search.
        /// </summary>
        private bool NavigateToUmsBarclay(string typ, string id)
        {

            HtmlElementCollection links = web.Document.GetElementsByTagName(typ);
            Log.Write("NavigateToUms: typ.Count = " + links.Count);
            if (links.Count > 0)
            {
                foreach (HtmlElement link in links)
                {


                    if (link.GetAttribute("vb-id") == id)
                    {

                        Log.Write("NavigateToUms: link.OuterHtml = " + link.OuterHtml);

                        Log.Write("NavigateToUms: link.Children = " + link.Children.Count);
                        if (link.Children.Count > 0)
                        {

                            HtmlElement Child = link.Children[0];
                            Log.Write("NavigateToUms: child.OuterHtml = " + Child.OuterHtml);
                            Log.Write("NavigateToUms: child.Tag = " + Child.TagName);
                            Log.Write("NavigateToUms: child.title = " + Child.GetAttribute("title"));

                            if (Child.TagName.ToLower() == "a" && (Child.InnerText.Contains("Umsatz")))
                            {
                                Log.Write("Click on a Umsätze");

                                Child.InvokeMember("click");
                                return true;

                            }
                        }

                    }

                }
            }

            Log.Write("NavigateToUms: Link not found");
            return false;
        }

        /// <summary>
        /// Walks a fixed path down from the header element. At each level only the first element
        /// that matches is examined, and class names must match exactly, so an extra class on any
        /// level means no click happens. On failure the header markup is logged.
        /// </summary>
        private void DoLogoutBarclay(HtmlElement elHeader)
        {
            foreach (HtmlElement el in elHeader.Children)
            {

                if (el.TagName == "vb-header-panel")
                {
                    Log.Write("  DoLogout: header panel gefunden");

                    if (el.Children.Count > 0)
                    {
                        if (el.Children[0].GetAttribute("className") == "page-content header-top")
                        {
                            Log.Write("  DoLogout: header Top gefunden");
                            HtmlElement hTop = el.Children[0];


                            foreach (HtmlElement el2 in hTop.Children)
                            {


                                if (el2.GetAttribute("className") == "header-right")
                                {
                                    foreach (HtmlElement el3 in el2.Children)
                                    {
                                        if (el3.GetAttribute("className") == "header-buttons")
                                        {
                                            Log.Write("  DoLogout: headerButtons gefunden - Children = " + el3.Children.Count);

                                            if (el3.Children.Count > 0)
                                            {
                                                if (el3.Children[0].GetAttribute("className") == "btn btn-default")

                                                {
                                                    Log.Write("  DoLogout: btn-defaut gefunden - click");
                                                    HtmlElement el4 = el3.Children[0];
                                                    el4.InvokeMember("click");
                                                    return;

                                                }


                                            }
                                            break;
                                        }


                                    }

                                    break;
                                }
                            }


                        }

                    }

                    break;
                }
            }


            Log.Write("DoLogout: Button nicht gefunden.InnerHtml:");
            Log.Write(elHeader.InnerHtml);

        }

        private void DoProgress(int point, string text)
        {
            // With no subscriber attached, nothing is raised.
            Progress?.Invoke(point, text);
        }
    }
}
