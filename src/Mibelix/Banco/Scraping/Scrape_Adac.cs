/*
 * Walks an embedded WebBrowser through the steps in Global.formElements: login, device activation,
 * balance and transactions. pDoUmsaetzeAdac hooks the browser form's events and the timer, then
 * blocks in ShowDialog; its result is the inverse of Global.isFailed, which ReadSaldo clears once
 * the balance is read. Each tick calls pScrapeAdac for the step at index schritt. A finished step
 * increments schritt and resets timerRetry to 30, while an unfinished one returns and is retried
 * on the next tick. Past the last step the form is closed. In single-step debug mode, the form's
 * DoScrape event runs the steps by hand instead.
 */
using Mibelix.Banco.Scraping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Mibelix.Banco.Scraping
{
    class Scrape_Adac
    {
        public delegate void ProgressDel(int percent, string text);
        public event ProgressDel Progress;

        frmBrowser mfrm;
        WebBrowser web;

        /// <summary>
        /// Ticks left for the current step; each tick lowers it by one before the step runs. At the
        /// 500 ms interval set in pDoScrapeAdac, the usual 30 gives about 15 seconds.
        /// </summary>
        int timerRetry = 0;
        /// <summary>
        /// Ticks the username step waits before typing, about 3 seconds at 500 ms; it is reset for
        /// each run.
        /// </summary>
        int retryUserName = 6;
        /// <summary>
        /// Set when a navigation URL contains "device-auth" and cleared once the balance widget
        /// appears; the tan_adac step reads it to detect device activation.
        /// </summary>
        bool IsAdacTANDialog = false;
        /// <summary>
        /// Limits the activation notice to one message box while the tan_adac step waits.
        /// </summary>
        bool WaitForTAN = false;
        /// <summary>
        /// Prefix tried in front of an element id when the plain id is not found; an empty prefix
        /// means there is no second lookup.
        /// </summary>
        string startID = "";
        /// <summary>
        /// Index of the current step into both Global.formElements and Global.schrittListe.
        /// </summary>
        int schritt = 0;


#region schritte durchlaufen

        //--------------------------- Umsätze --------------------------------
        public bool pDoUmsaetzeAdac(frmBrowser frm)
        {
            try
            {
                mfrm = frm;
                web = frm.Browser;
                // Failure is assumed until ReadSaldo succeeds, so a run that never reads a balance
                // returns false.
                Global.isFailed = true;
                startID = "";
                schritt = 0;
                retryUserName = 6;
                IsAdacTANDialog = false;
                WaitForTAN = false;

                if (string.IsNullOrEmpty(Global.BisDatum))
                {
                    // The upper date defaults to today in dd.MM.yyyy form.
                    Global.BisDatum = DateTime.Now.ToString("dd.MM.yyyy");
                }

                Log.Write("DoUmsaetzeAdac: Von Datum   " + Global.VonDatum);
                Log.Write("DoUmsaetzeAdac: Bis Datum   " + Global.BisDatum);

                // These handlers are removed again after the dialog closes, so the form does not
                // call into this object later.
                mfrm.DoScrape += pDoScrapeAdac;
                mfrm.DocumentComplete += pDocumentCompleteAdac;
                mfrm.Navigated        += pNavigatedAdac;
                tmrBrowser.Tick += TmrAdac_Tick;
                // Blocks until the form closes, either from TmrAdac_Tick after the last step or by
                // the user.
                mfrm.ShowDialog();
                // Stopping the timer keeps any further tick from running against a closed form.
                tmrBrowser.Stop();

                Log.Write("  Browser Form closed");
                mfrm.DoScrape -= pDoScrapeAdac;
                mfrm.DocumentComplete -= pDocumentCompleteAdac;
                mfrm.Navigated -= pNavigatedAdac;
                mfrm = null;
                web = null;
            }

            catch (Exception ex)
            {
                int errNr        = 9002;
                string text      = "";
                var    errorText = "DoUmsaetze Error: " + ex.Message + "|" + ex.StackTrace;
                // Both the exception detail (9002) and the generic "Auftrag fehlerhaft" (9010) are
                // recorded, since text stays empty here.
                Global.Error.AddError(errorText, errNr);

                if (!string.IsNullOrEmpty(text))
                {
                    Global.Error.AddError(text, 9010);
                }
                else
                {
                    Global.Error.AddError("Auftrag fehlerhaft", 9010);
                }

                Global.isFailed = true;
            }

            Log.Write("ADAC: WorkIsDone Failed = " + Global.isFailed.ToString());
            if (Global.isFailed)
            {
                return false;
            }
            else
                return true;
        }


        // erkennen, das Browser-Seitenwechsel beginnt
        void pNavigatedAdac(string url, ref bool IsTanDialog)
        {
            // IsTanDialog is the form's own flag, passed by ref. This handler only sets it, and it
            // also sets IsAdacTANDialog for the tan_adac step.
            if (!IsTanDialog)
            {
                if (url.ToLower().Contains("device-auth"))
                {
                    Log.Write("NavigatedAdac: TanDialog start");
                    IsTanDialog = true;
                    IsAdacTANDialog = true;
                }
            }
        }


        // erkennen, das Browser-Seitenwechsel beendet wurde
        void pDocumentCompleteAdac(string url, ref bool IsTanDialog)
        {
            if (!IsTanDialog)
            {
                if (url.ToLower().Contains("device-auth"))
                {
                    Log.Write("DocumentCompletedAdac: TanDialog start");
                    IsTanDialog = true;
                    IsAdacTANDialog = true;
                }
            }

            // The form's flag is cleared when a URL containing "financialstatus" loads, but
            // IsAdacTANDialog stays set until the tan_adac step sees the balance widget.
            if (IsTanDialog)
            {
                if (url.ToLower().Contains("financialstatus"))
                {
                    Log.Write("DocumentCompleted: TanDialog over");
                    IsTanDialog = false;
                }
            }
        }

        // bei Timer Elemente Fill-In und Submit
        void TmrAdac_Tick(object sender, EventArgs e)
        {
            try
            {
                if (tmrBrowser == null) return;

                // The timer is paused while a step runs because MessageBox.Show pumps messages,
                // which would otherwise let further ticks start steps inside it.
                tmrBrowser.Stop();
                // Past the last step, the form is closed and the timer stays stopped.
                if (schritt >= Global.formElements.Count)
                {
                    Log.Write("finished - Close Browser");
                    mfrm.Close();
                    return;
                }
                if (timerRetry > 0)
                {
                    Log.Write("  Timer-Retry: " + timerRetry);
                    // The decrement happens before the step runs, so a step that reads timerRetry
                    // sees the reduced count.
                    timerRetry--;
                }
                pScrapeAdac(out bool stopTimer);
                // Only an element that still cannot be found after its retries stops the timer;
                // every other outcome runs again on the next tick.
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

                // Any exception in a step halts automatic ticking and puts the form into
                // single-step debug, so the user drives further steps through DoScrape.
                mfrm.SingleStepDebug = true;
                if (mfrm != null)
                {
                    mfrm.SingleStepDebug = true;
                }
                tmrBrowser.Stop();
            }
        }

        //  DoScrape-Event Schritt starten
        void pDoScrapeAdac(bool last = false, bool back = false)
        {
            // In single-step mode the index moves first, never below 0 and never past the last
            // index, and the step then runs once directly. Moving forward through five steps stops
            // at index 4.
            if (mfrm.SingleStepDebug)
            {
                if (back)
                {
                    if (schritt > 0)
                    {
                        schritt--;
                    }
                }
                else
                {
                    if (!last && schritt < Global.formElements.Count - 1)
                    {               // don't count last scrape
                        schritt++;
                    }
                }
                // A step that succeeded on the last element has already moved schritt past it.
                if (schritt >= Global.formElements.Count) return;
                pScrapeAdac(out bool stopTimer);
                return;
            }
            if (!tmrBrowser.Enabled)
            {
                // Starts automatic stepping at 500 ms with a full retry count. A timer that is
                // already running is left alone, so repeated DoScrape events don't reset it.
                timerRetry = 30;
                tmrBrowser.Interval = 500;
                tmrBrowser.Start();
            }
        }

        // alle Form-Elemente Schritt für Schritt abarbeiten durch scrapen
        void pScrapeAdac(out bool stopTimer)
        {
            string value  = "";
            string id     = "";
            string name   = "";
            string type   = "";
            // Set only when an element lookup gives up; the tick handler then leaves the timer
            // stopped.
            stopTimer     = false;

            Log.NewLine();
            Log.Separator();
            Log.Write("DoScrape " + schritt + " von " + Global.formElements.Count + " Single = " + mfrm.SingleStepDebug);

            int i = schritt;
            // schrittListe may be shorter than formElements, so the label is shown only when one
            // exists.
            if (i < Global.schrittListe.Count)
            {
                mfrm.Schritt = "Schritt " + i + " " + Global.schrittListe[i];
                Log.Write("DoScrape: Schritt " + i + " " + Global.schrittListe[i]);
            }

            // Each entry must be a string dictionary. A missing key leaves its variable null, and
            // a null type matches no case below.
            Dictionary<string, string> item = (Dictionary<string, string>)Global.formElements[i];
            DoProgress(i + 1, "Element: " + i);

            item.TryGetValue("id", out id);
            item.TryGetValue("name", out name);
            item.TryGetValue("type", out type);
            item.TryGetValue("value", out value);

            // The step types in this switch need no element by id and return from here; any other
            // type falls through to the id lookup.
            switch (type)
            {
                case "a":
                    Log.Write("  Navigate to " + value);
                    // The step advances at once without waiting for the page; the following steps
                    // retry until their content is there.
                    web.Navigate(value);
                    schritt++;                              // weiter zum Element nach Successful Login
                    timerRetry = 30;
                    return;

                // A wait step lasts about four ticks. The tick lowers 30 to 29, this code sets it
                // to 3, the next ticks bring it to 2, 1 and 0, and at 0 the step advances.
                case "wait":
                    if (timerRetry > 20)
                    {
                        timerRetry = 3;     // kurze Wartezeiten wie scheme für Login-Button abkürzen
                    }
                    if (timerRetry > 0)
                    {
                        return;
                    }
                    else
                    {
                        schritt++;
                        timerRetry = 30;
                        return;
                    }

                case "button":
                    // Retries on every tick until a button with this text appears; timerRetry
                    // doesn't end this wait.
                    if (!Login(value))
                    {
                        return;             // wait - loginbutton not found yet
                    }
                    else
                    {
                        schritt++;                              // weiter zum Element nach Successful Login
                        timerRetry = 30;
                        return;
                    }

                case "filter":
                    // Advances without touching the page.
                    schritt++;
                    timerRetry = 30;
                    return;

                case "tan_adac":
                    Log.Write("  Check TAN Input Adac");
                    // The balance widget's presence shows that login and activation are done.
                    // Until it appears, the step waits with no retry limit.
                    var speedometers = web.Document.GetElementsByTagName("kkb-ux-speedometer");
                    if (speedometers.Count == 0)
                    {
                        Log.Write(" TAN nötig? ");
                        Log.Write(web.DocumentText);
                        // The notice is shown once, when the page text or the navigation flag
                        // shows device activation; later ticks just wait.
                        if ((web.DocumentText.Contains("neues Gerät freischalten") || IsAdacTANDialog) && !WaitForTAN)
                        {
                            Log.Write("  Text gefunden / TAN Dialog - neues Gerät freischalten nötig");
                            MessageBox.Show("Sie müssen den Zugriff einmalig als neues Gerät freischalten." + Environment.NewLine + "Bitte folgen Sie den Instruktionen im angezeigten Fenster.", "ADAC");
                            timerRetry = 50;
                            WaitForTAN = true;  // einmalige Info ausgeben und dann auf Bestätigung warten
                        }
                        return;
                    }
                    else
                    {
                        Log.Write("  speedometer gefunden");
                        IsAdacTANDialog = false;
                        WaitForTAN = false;
                        schritt++;
                        timerRetry = 30;
                        return;
                    }

                case "saldo":
                    // ReadSaldo is tried only while retries remain. Once they run out, the step
                    // advances without a balance and isFailed stays true.
                    if (timerRetry > 0)
                    {
                        if (!ReadSaldo())
                        {
                            Log.Write("  Element " + type + " nicht gefunden - warten Retry = " + timerRetry);
                            return;             // wait - saldo not yet loaded
                        }
                    }
                    schritt++;
                    timerRetry = 30;
                    return;

                case "umsätze":
                    // Stays on this step until the list or the empty view is found, or the
                    // retries run out.
                    if (!ParseUmsaetze() && timerRetry > 0)
                    {
                        Log.Write("  Element " + type + " nicht gefunden - warten Retry = " + timerRetry);
                        return;             // wait - Umsatzliste not yet loaded
                    }
                    // Reached when parsing succeeded or the retries ran out; a final ParseUmsaetze
                    // call still runs when timerRetry is 0.
                    schritt++;
                    timerRetry = 30;
                    return;

            }  // Switch Type


            // suchen 3 nach allen Elementen: nach ID, Name, Type
            Log.Write("DoScrape: GetElementById: " + id);
            // Looks up the element by id first, then by startID plus id.
            HtmlElement thisElement = web.Document.GetElementById(id);

            if (thisElement == null)
            {
                if (!string.IsNullOrEmpty(startID))
                {
                    id = startID + id;
                    thisElement = web.Document.GetElementById(id);
                }
            }
            if (thisElement == null)
            {
                // While retries remain, the step just waits. At 0 the user is told, the timer
                // stops and the form switches to single-step debug, with schritt left on this
                // step.
                if (timerRetry > 0)
                {
                    Log.Write("  Element " + id + " nicht gefunden - warten");
                    return;
                }
                else
                {
                    Log.Write("  Element " + id + " nicht gefunden.");
                }
                // aufgeben
                MessageBox.Show("Auf der HTML-Seite wurde das Element " + id + " nicht gefunden." + 
                  "\nDas Browser-Fenster wird jetzt angezeigt, damit Sie dies prüfen können. Bitte schicken Sie ggf. dem Support davon einen Screenshot.");
                stopTimer = true;
                mfrm.SingleStepDebug = true;
                mfrm.SingleStepDebug = true;
                return;
            }

            Log.Write("DoScrape: GetElementById: found " + id + " - Typ=" + type);
            switch (type)
            {
                case "input":
                    switch (value)
                    {
                        // The username step first waits retryUserName ticks, which also use up
                        // timerRetry. It then focuses the field and types through SendKeys, which
                        // goes to whichever control has focus.
                        case "username":
                            if (retryUserName > 0)
                            {
                                Log.Write("wait für UserName : " + retryUserName);
                                retryUserName--;
                                return;
                            }
                            thisElement.Focus();
                            thisElement.Focus();
                            Global.DoSendKeys(Global.Zugang.Username);
                            break;
                        case "password":
                            thisElement.Focus();
                            Global.DoSendKeys(Global.Zugang.Password);
                            break;
                        case "vonDatum":
                            // The start date is set only once the field is enabled; until then the
                            // step waits with no retry limit.
                            if (thisElement.Enabled)
                            {
                                thisElement.SetAttribute("value", Global.VonDatum);
                                Log.Write("VonDatum: " + Global.VonDatum);
                                Log.Write("Element: " + thisElement.OuterHtml);
                            }
                            else
                            {
                                Log.Write("not enabled - wait");
                                return;
                            }
                            break;
                        case "bisDatum":
                            // The dates are written into the value attribute instead of being
                            // typed.
                            thisElement.SetAttribute("value", Global.BisDatum);
                            Log.Write("BisDatum: " + Global.BisDatum);
                            Log.Write("Element: " + thisElement.OuterHtml);
                            break;
                    }
                    break;
                case "combobox":
                    Log.Write("Select combobox entry " + id);
                    SelectZeitraumCbo(thisElement);
                    break;

                default:
                    break;
            }

            // Found elements of any other type, and input values not listed above, also advance
            // here.
            schritt++;                              // weiter zum nächsten Element
            timerRetry = 30;
        }

#endregion

        // bei der Zwischenseiten (nach Login) nach neuem Login fahnden
        bool Login(string value)
        {
            // Clicks the first button whose inner text contains value; Contains is case-sensitive
            // and matches substrings. It returns false when no button matches, so the caller
            // waits.
            var buttons = web.Document.GetElementsByTagName("button");
            Log.Write("  Login-Buttons : Count = " + buttons.Count);
            foreach(HtmlElement el in buttons)
            {
                if (el.InnerText.Contains(value))
                {
                    if (Global.ExtendedLog)
                    {
                        Log.Write("  Login-Button found: " + el.OuterHtml);
                    }
                    el.InvokeMember("click");
                    return true;
                }
            }
            return false;
        }


        // bei der Zwischenseiten (nach Login) Clear-Button definieren
        bool ClearFilter(string value)
        {
            Log.Write("ClearFilterAdac");
            // Uses the same search and click as Login.
            var buttons = web.Document.GetElementsByTagName("button");
            Log.Write("  Buttons : Count = " + buttons.Count);
            foreach (HtmlElement el in buttons)
            {
                if (el.InnerText.Contains(value))
                {
                    if (Global.ExtendedLog)
                    {
                        Log.Write("  Login-Button found: " + el.OuterHtml);
                    }
                    el.InvokeMember("click");
                    return true;
                }
            }
            return false;
        }
        

        // Zeitraum-Felder Dropdown-Fill
        void SelectZeitraumCbo(HtmlElement elCbo)
        {


        }


        // Salto Node parsen nach Saldo
        bool ReadSaldo()
        {
            Log.Write("ReadSaldo: Start");
            // Only the first kkb-ux-speedometer element is read.
            var elementsSpeedo = web.Document.GetElementsByTagName("kkb-ux-speedometer");
            if (elementsSpeedo.Count == 1)
            {
                Log.Write("Speedometer gefunden, Count = 1");
            }
            if (elementsSpeedo.Count == 0)
            {
                return false;
            }

            var speedoElement = elementsSpeedo[0];
            if (Global.ExtendedLog)
            {
                Log.Write("ReadSaldo: " + speedoElement.OuterHtml);
            }
            HtmlElementCollection elements = speedoElement.GetElementsByTagName("div");
            Log.Write("ReadSaldo: Elemente gefunden: " + elements.Count);
            if (elements.Count == 0)
            {
                return false;
            }

            string toFind = "speedometerHoleTextContainer";
            // Classes are matched by prefix, so modifier classes after these names still match.
            toFind = "dialplate-wheel__content__small-number";
            string toFindLabel = "dialplate-wheel__content__explainer";
            bool   found = false;
            bool   foundSaldo = false;

            Log.Write("  toFind = " + toFind);

            string saldoVz = "";
            // The first div with the number class only sets found, and the second one is taken as
            // the balance. An explainer div between them reading "verbraucht" adds a minus, e.g.
            // numbers "500,00" and "123,45" with "verbraucht" between them give
            // GetSaldoFromNode("-123,45").
            foreach (HtmlElement node in elements)
            {
                var att = node.GetAttribute("className");
                Log.Write("  className = " + att);
                if (att.StartsWith(toFind))
                {
                    Log.Write("ReadSaldo: Element gefunden: " + node.OuterHtml);
                    if (found)
                    {
                        Log.Write("ReadSaldo: InnerText: " + node.InnerText);
                        Procs.GetSaldoFromNode(saldoVz + node.InnerText);
                        // Clearing isFailed here is what makes pDoUmsaetzeAdac report success.
                        Global.isFailed = false;
                        Log.Write("ReadSaldo: Saldo = " + Global.Saldo.Wert);
                        foundSaldo = true;
                        break;
                    }
                    found = true;
                    continue;
                }
                if (found)
                {
                    // suche jetzt nach davon guthaben oder verbraucht Vorzeichen
                    if (att.StartsWith(toFindLabel))
                    {
                        Log.Write("ReadSaldo: Explainer Element gefunden: " + node.OuterHtml);
                        Log.Write("ReadSaldo: Explainer InnerText: " + node.InnerText);
                        if (node.InnerText.Trim().ToLower() == "verbraucht")
                        {
                            Log.Write("ReadSaldo: Vorzeichen = -");
                            saldoVz = "-";
                        }
                        else if (node.InnerText.Trim().ToLower() == "davon guthaben")
                        {
                            Log.Write("ReadSaldo: Guthaben gefunden");
                        }
                    }
                }
            }
            if (foundSaldo)
            {
                Log.Write("ReadSaldo: Saldo gefunden : " + Global.Saldo.Wert);
                return true;
            }
            else
                return false;
        }


        // jetzt letztlich die Umsätze der HTML-Seite 
        bool ParseUmsaetze()
        {
            bool           SkipVorgemerkt = false;
            List<MibelixUmsatz> umsaetze = new List<MibelixUmsatz>();

            Log.Write("\nParseUms: start");

            // Each kkb-transaction-list is a group of rows whose first child holds the date label.
            var elntn = web.Document.GetElementsByTagName("kkb-transaction-list");
            Log.Write(" kkb-trans-list Count = " + elntn.Count);

            if (elntn.Count == 0)
            {
                var elnEmptyTrans = web.Document.GetElementsByTagName("kkb-empty-transactions-view");
                Log.Write(" kkb-empty Count = " + elnEmptyTrans.Count);

                // An empty-list view counts as success, so the step advances with no transactions.
                if (elnEmptyTrans.Count > 0)
                {
                    Log.Write(" Aktuell keine Umsätze vorhanden");
                    return true;
                }
            }
            foreach (HtmlElement kkbTransList in elntn)
            {
                HtmlElement divDate = kkbTransList.Children[0];
                Log.Write("Datum-Label: InnterText = " + divDate.InnerText);

                string sDatum = divDate.InnerText.Trim();

                // The relative labels "heute" and "gestern" are replaced by the date strings for
                // today and yesterday.
                if (sDatum.ToLower() == "heute")
                {
                    sDatum = Mibelix.Banco.Procs.MibelixProcs.ConvHbci2DateString(Mibelix.Banco.Procs.MibelixProcs.TodayHbci());
                    Log.Write("  Datum heute -> " + sDatum);
                }
                else if (sDatum.ToLower() == "gestern")
                {
                    sDatum = Mibelix.Banco.Procs.MibelixProcs.ConvHbci2DateString(Mibelix.Banco.Procs.MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-1)));
                    Log.Write("  Datum gestern -> " + sDatum);
                }
                // Only 10-character labels containing "20" are used, which fits a dd.MM.yyyy form.
                // Any other group is skipped together with all its rows.
                if (sDatum.Length == 10 && sDatum.Contains("20"))
                {
                    HtmlElementCollection elLiTags = kkbTransList.GetElementsByTagName("li");
                    Log.Write("  Transaction-Count für Datum " + sDatum + ":" + elLiTags.Count);

                    foreach (HtmlElement li in elLiTags)
                    {
                        GetUmsRow(li, umsaetze, sDatum, ref SkipVorgemerkt);
                    }
                }
                else
                {
                    Log.Write("  Datum " + sDatum + " übersprungen");
                }
            }            

            Log.Write("ParseUms Count: " + umsaetze.Count);

            // Umsätze in Import-UmsatzListe kopieren
            if (Global.Umsaetze == null)
            {
                // The list is created on first use; later calls append to what is already there.
                Global.Umsaetze = new List<MibelixUmsatz>();
            }

            if (Global.Umsaetze != null)
            {
                foreach (var ums in umsaetze)
                {
                    Log.Write("Ums: " + Global.ConvertHbciFormatToDate(ums.Buchungsdatum) + " " + ums.Betrag + " " + ums.VWZ);
                    if (!string.IsNullOrEmpty(ums.Betrag))
                    {
                        // Thousands dots and stray characters are removed, e.g. "-1.234,56"
                        // becomes "-1234,56".
                        ums.Betrag = Procs.FilteredAmount(ums.Betrag);
                    }

                    // Rows without a booking date or amount are dropped here, after they were
                    // already counted for the return value.
                    if (!string.IsNullOrEmpty(ums.Buchungsdatum) && !string.IsNullOrEmpty(ums.Betrag))
                    {
                        Global.Umsaetze.Add(ums);
                    }
                }
            } // Global.Umsaetze != null

            // True when any in-range row was parsed or a pending row was seen. A page whose rows
            // all fall outside the date range returns false, so the step retries until timerRetry
            // runs out.
            return (umsaetze.Count > 0 | SkipVorgemerkt);
        } // Parse Ums


        // holt alle Umsatz-Sätze im Node-<div>
        void GetUmsRow(HtmlElement umsRow, List<MibelixUmsatz> umsaetze, string Datum, ref bool SkipVorgemerkt)
        {
            // Set once any transaction field is found in the row; a row with none is ignored.
            bool inUms = false;
            MibelixUmsatz ums = new MibelixUmsatz();
            HtmlElementCollection divs = umsRow.GetElementsByTagName("div");
            foreach (HtmlElement div in divs)
            {
                var att = div.GetAttribute("className");
                // A pending row returns before it is added, discarding what was read so far. It
                // also sets SkipVorgemerkt, so the caller still counts the page as loaded.
                if (att.StartsWith("transaction-list__item__balance-info__state"))
                {
                    Log.Write("  Found Label " + att);
                    if (!string.IsNullOrEmpty(div.InnerText))
                    { 
                        if (div.InnerText.ToLower().Contains("vorgemerkt"))
                        {
                            Log.Write("  Vorgemerkter Umsatz - überspringen: " + div.InnerText);
                            SkipVorgemerkt = true;
                            return;
                        }
                    }
                }
                else if (att.StartsWith("transaction-list__item__details__name"))
                {
                    Log.Write("  Found VWZ " + att);
                    Log.Write("  description = " + div.InnerText);
                    // Text from every matching name div is appended.
                    ums.VWZ += div.InnerText;
                    Log.Write("  VWZ = " + ums.VWZ);
                    inUms = true;
                }
                else if (att == "list-item__content__subtext")
                {
                    Log.Write("  Found Name " + att);
                    if (div.Children.Count > 0)
                    {
                        var spanSubtext = div.Children[0];
                        Log.Write("  description = " + spanSubtext.InnerText);
                        ums.Empf = spanSubtext.InnerText;
                        Log.Write("  VWZ = " + ums.VWZ);
                        inUms = true;   
                    }
                }
                else if (att.StartsWith("transaction-list__item__balance") && att.Contains("amount"))
                {
                    Log.Write("  divBetrag.InnerText = " + div.InnerText);
                    // Bonus-point rows get a zero amount, and their text is appended to VWZ.
                    if (div.InnerText.Contains("Amazon Punkte"))
                    {
                        Log.Write("  Amazon-Punkte erkannt");
                        ums.VWZ += " " + div.InnerText;
                        ums.Betrag = "0,00";
                    }
                    else if (div.InnerText.ToLower().Contains("adac boni"))
                    {
                        Log.Write("  ADAC Boni erkannt");
                        ums.VWZ += " " + div.InnerText;
                        ums.Betrag = "0,00";
                    }
                    else
                        Procs.GetAmount(div.InnerText, ref ums);

                    Log.Write("  Betrag = " + ums.Betrag);
                    inUms = true;
                }
            } // div

            if (inUms)
            {
                Log.Write("  Found Ums - Add");
                // The booking date comes from the group's label, not from the row.
                Procs.GetBuchung(Datum, ref ums);
                // Rows outside the Global.VonDatumHbci to BisDatumHbci range are not added.
                if (Procs.IsBuchungInZeitraum(ums))
                {
                    umsaetze.Add(ums);
                }
                ums = null;
                ums = new MibelixUmsatz();
                Log.Write(" ");
            }
        }

        /// <summary>
        /// Passes the one-based step number in the percent argument.
        /// </summary>
        void DoProgress(int point, string text)
        {
            if (Progress != null)
            {
                Progress(point, text);
            }
        }

        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so steps can use the WebBrowser directly.
        /// </summary>
        Timer tmrBrowser = new Timer();
    }
}
