/*
 * Drives a screen scrape of bank pages inside a browser form. DoUmsaetzeDKB hooks two frmBrowser
 * events, shows the form modally and unhooks them once it closes. Each DoScrape event runs
 * pDoScrapeDkb, which walks the step list in Global.formElements from the shared counter schritt:
 * it fills inputs, clicks, navigates, starts TAN entry or picks an account, and pauses whenever it
 * must wait for a page. A "span" step reads the balance and transaction table into the current
 * account and moves on to the next account, looping back to the steps after the last navigation
 * until no accounts remain.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Mibelix.Banco.Scraping
{
    /// <summary>
    /// Screen-Scraping von DKB-Seiten
    /// </summary>
	class Scrape_DKB
	{
		/// <summary>
		/// Prefix taken from the account dropdown's id in FindAccountDkb; it is prepended to ids
		/// that pDoScrapeDkb cannot find as given.
		/// </summary>
		private string startID = "";
		private frmBrowser mfrm;
		private WebBrowser web;
		private bool KeepAlive;
        /// <summary>
        /// Raised through DoProgress with the one-based step number.
        /// </summary>
        public event ProgressDel Progress;
        public delegate void ProgressDel(int percent, string text);

        /// <summary>
        /// Index of the next step to run; it is kept between DoScrape events so each event resumes
        /// where the previous one paused.
        /// </summary>
        int schritt = 0;
        /// <summary>
        /// Step to jump back to for the next account: the step right after the last "a" navigation.
        /// </summary>
        int SchrittAb = 0;
        /// <summary>
        /// Step at which the loop wraps to SchrittAb; 999 keeps it from wrapping.
        /// </summary>
        int SchrittBis=999;

        /// <summary>
        /// Umsaetze aus dem CDCII - Browser holen
        /// </summary>
        /// <param name="frm"></param>
        /// <returns></returns>
        public bool DoUmsaetzeDKB(frmBrowser frm)
		{

			try
			{
				mfrm = frm;
				web = frm.Browser;
				// Starts as failed so the method returns false unless ReadSaldoDkb finds a balance
				// element while the dialog is open.
				Global.isFailed = true;
				startID = "";

				this.KeepAlive = false;

				// The handlers must be attached before ShowDialog, because it blocks until the
				// form closes and all scraping happens in these events meanwhile.
				mfrm.DoScrape += new frmBrowser.DoScrapeDelegate(this.pDoScrapeDkb);
				mfrm.DocumentComplete += new frmBrowser.DocumentCompleteDelegate(this.pDocumentCompleteDkb);

				mfrm.ShowDialog();

				// Removing with new delegate instances works because delegates compare equal by
				// target and method.
				mfrm.DoScrape -= new frmBrowser.DoScrapeDelegate(this.pDoScrapeDkb);
				mfrm.DocumentComplete -= new frmBrowser.DocumentCompleteDelegate(this.pDocumentCompleteDkb);

				mfrm = null;
				web = null;

			}
			catch (Exception exc)
			{
				// Any exception logs its message and stack trace under 9002 plus a generic 9010
				// entry, and forces a false result.
				int errorCode = 9002;
				string errortext = "";
				Global.Error.AddError("DoUmsaetze Error: " + exc.Message + "|" + exc.StackTrace, errorCode, 0);
				if (!String.IsNullOrEmpty(errortext))
				{
					Global.Error.AddError(errortext, 9010);
				}
				else
				{
					Global.Error.AddError("Auftrag fehlerhaft", 9010);
				}
				Global.isFailed = true;
			}
			finally
			{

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
		/// Step geladen
		/// </summary>
		private void pDocumentCompleteDkb(string url, ref bool IsTanDialog)
		{
			// Clears the caller's TAN-dialog flag once a loaded URL contains "financialstatus",
			// compared in lower case; other pages leave it set.
			if (IsTanDialog)
			{
				if (url.ToLower().Contains("financialstatus"))
				{
					Log.Write("DocumentCompleted: TanDialog over");
					IsTanDialog = false;
				}
			}
		}

		private void pDoScrapeDkb(bool last = false, bool back = false)
		{
			string value;
			string id;
			string name;
			string type;

			// Repeating the last step steps the counter back by one: with schritt at 5, step 4
			// runs again.
			if (last && schritt>0)		// letzten Schritt wiederholen
				schritt --;


            while (schritt < Global.formElements.Count)
            {

                Log.NewLine();
                Log.Separator();
                Log.Write("DoScrape " + schritt + " von " + Global.formElements.Count + " Single = " + mfrm.SingleStepDebug);
			
				// The step is taken before the counter moves on, so after a break schritt already
				// points at the step the next DoScrape must run.
				int step = schritt;
				schritt++;

                if (step < Global.schrittListe.Count)
                {
                    mfrm.Schritt = "Schritt " + step + " " + Global.schrittListe[step];
                    Log.Write("DoScrape: Schritt " + step + " " + Global.schrittListe[step]);
                }

				// Each element maps the keys id, name, type and value; a missing key leaves its
				// variable null.
				Dictionary<string, string> iElement = (Dictionary<string, string>)Global.formElements[step];

                DoProgress(step + 1, "Element: " + step);

                iElement.TryGetValue("id", out id);
                iElement.TryGetValue("name", out name);
				iElement.TryGetValue("type", out type);
                iElement.TryGetValue("value", out value);


				// A link step navigates and stops the loop; the following steps run on the next
				// DoScrape, once the page has loaded.
				if (type == "a")
				{				//Link auf Unterseite
					Log.Write("  Navigate to " + value);
					web.Navigate(value);

					SchrittAb = schritt;		//Ab hier nach einer Navigation ausführen

					break;
				}

				// Example: a navigation at step 3 sets SchrittAb to 4 and a span at step 7 sets
				// SchrittBis to 8, so schritt 8 wraps back to 4 and steps 4 to 7 repeat for the
				// next account.
				if (type == "span")
				{				//Umsätze
					ReadSaldoDkb();
					ParseUmsaetzeDkb();

					SchrittBis = schritt;

					Log.Separator();
					Log.Write("Next Account");

					Global.Zugang.NextAccount();
					Log.Write("  AccountEOF = " + Global.Zugang.AccountEOF);
					if(!Global.Zugang.AccountEOF)
						Log.Write("  Account = " + Global.Zugang.CurrentAccount.AccountNr);
				}
				else if (type == "tan_sca_dkb")
				{			//TAN eingeben
					Log.Write("  Start TAN Input DKB");
					mfrm.StartTANInput();

					break;
				}
				else if (type == "select")
				{			//Dropdown - Konto wählen
					FindAccountDkb(name, id, value);
				}
				else
				{
					// Any other type is looked up by id, first as given and then with startID in
					// front.
					Log.Write("DoScrape: GetElementById: " + id);
					HtmlElement el = web.Document.GetElementById(id);
					if (el == null)
					{				//ID nicht gefunden, evtl. mit startID
						if (!String.IsNullOrEmpty(this.startID))
						{
							id = this.startID + id;
							el = web.Document.GetElementById(id);
						}
					}

					// A missing element shows a message and switches on single-step mode, which
					// ends the loop at the check below.
					if (el == null)
					{
						MessageBox.Show("Auf der HTML-Seite wurde das Element " + id + " nicht gefunden.\nDas Browser-Fenster wird jetzt angezeigt, damit Sie dies prüfen können. Bitte schicken Sie ggf. dem Support davon einen Screenshot.");
						mfrm.SingleStepDebug = true;
					}
					else
					{
						Log.Write("DoScrape: GetElementById: found " + id + " - Typ=" + type);
						switch (type)
						{            //Nur der Reihe nach ausfüllen
							// The step's value names what to fill: the credentials or the current
							// account's date range. Any other value writes nothing.
							case "input":            //username, passwort
								switch (value)
								{
									case "username":
										el.SetAttribute("value", Global.Zugang.Username);
										break;
									case "password":
										el.SetAttribute("value", Global.Zugang.Password);
										break;
									case "vonDatum":
										el.SetAttribute("value", Global.Zugang.CurrentAccount.VonDatumString);
									   break;
									case "bisDatum":
										el.SetAttribute("value", Global.Zugang.CurrentAccount.BisDatumString);
										break;
							}
							break;

						// A click returns at once, skipping the wrap check; the page it loads is
						// handled by the next event.
						case "button":           //send button
							el.InvokeMember("click");
							return;
						case "radio":            //click
							el.SetAttribute("checked", "checked");
							break;
						}

					}
				}

				// Single-step debugging or a cancelled TAN dialog stops after every step.
				if (mfrm.CancelTanDialog) return;
				if (mfrm.SingleStepDebug) return;
				// With no accounts left, wrapping is disabled so the loop runs on past the span
				// step to the end of the list.
				if (Global.Zugang.AccountEOF)
				{
					SchrittBis = 999;
				}
				if (schritt >= SchrittBis)
					schritt = SchrittAb;

			}
		}

		/// <summary>
		/// in der Dropdownliste der Konten das richtige markieren
		/// </summary>
		/// <param name="name"></param>
		/// <param name="id"></param>
		/// <param name="value"></param>
		private void FindAccountDkb(string name, string id, string value)
		{
			Log.Write("FindAccountDkb: " + name);
			HtmlElementCollection sel = web.Document.GetElementsByTagName("select");
			Log.Write("select-Elemente: " + sel.Count);
			HtmlElementCollection selItems = sel.GetElementsByName(name);
			Log.Write("select-Elemente mit Name = " + name + " : " + selItems.Count);
			// Acts only when exactly one select carries the name; with none or several, nothing is
			// selected and no message is shown.
			if (selItems.Count == 1)
			{
				Log.Write("Ein select - Element gefunden");

				// x > 0 means the step id sits behind a prefix, e.g. element id "abc:konto" and id
				// "konto" give x = 4 and startID "abc:"; 0 or -1 leave startID unchanged.
				int x = selItems[0].Id.IndexOf(id);
				if (x > 0)
				{
					this.startID = selItems[0].Id.Substring(0, x);
					Log.Write("StartID = " + this.startID);
				}

				String kontostr = "";
                kontostr = Global.Zugang.CurrentAccount.AccountNr;
                if (!string.IsNullOrEmpty(Global.Zugang.CurrentAccount.AccountNr))
				{
					// A 16-character number has its middle eight characters masked:
					// "1234567890123456" becomes "1234********3456", so it matches the masked text
					// in the dropdown.
					if (Global.Zugang.AccountNr.Length == 16)		//DKB-Kreditkarte
					{
						string s = "********";
						kontostr = kontostr.Remove(4, 8);
						kontostr = kontostr.Insert(4, s);
					}
				}

				Log.Write(" to find = " + kontostr);
				Log.Write("select: innerHtml =  " + selItems[0].InnerHtml);

				HtmlElementCollection dropdownItems = selItems[0].Children;
				bool AccountFound = false;
				Log.Write("Dropdown Elemente : Items.Count = " + dropdownItems.Count);
				if (dropdownItems.Count > 0)
				{
					Log.Write("  droptownItems[0].TagName = " + dropdownItems[0].TagName);
					// If the first child is an optgroup, every group's options are searched,
					// stopping at the first group with a match.
					if (dropdownItems[0].TagName.ToLower() == "optgroup")
					{		// optgroup - Elemente
						Log.Write("optgroup gefunden - Children verwenden");
						foreach (HtmlElement g in dropdownItems)
						{
							if (this.FindAccountInChildren(g.Children, kontostr))
							{
								AccountFound = true;
								break;
							}
						}
					}
					else
					{
						AccountFound = this.FindAccountInChildren(dropdownItems, kontostr);
					}
				}
				Log.Write(" Account Found = " + AccountFound.ToString());

				// A missing account shows a message and switches on single-step mode so the user
				// can check the page.
				if (!AccountFound)
				{
					MessageBox.Show("Konto " + kontostr + " in der Kontenauswahl nicht gefunden.\nBitte prüfen Sie die in MIBELIX-BanCo hinterlegte Kontonummer.", "DKB Screenscraping");
					mfrm.SingleStepDebug = true;
				}
			}
		}

		/// <summary>
		/// innerhalb einer Dropdown-Liste das richtige Element auswählen
		/// </summary>
		/// <param name="dropdownItems"></param>
		/// <param name="accToFind"></param>
		/// <returns></returns>
		private bool FindAccountInChildren(HtmlElementCollection dropdownItems, string accToFind)
		{
			Log.Write("FindAcctInChildren: Children.Count="+dropdownItems.Count);
			// Selects the first option whose visible text contains the search string; it is a
			// substring match, not an exact one.
			foreach (HtmlElement h in dropdownItems)
			{
				string s = h.InnerText;
				Log.Write(" Dropdown InnerHtml = " + h.InnerHtml);
				Log.Write(" Dropdown InnerText = " + s);
				if (s.Contains(accToFind)) 
				{	
					Log.Write(" found = " + h.InnerHtml);
					h.SetAttribute("selected", "selected");
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Saldo lesen
		/// </summary>
		private void ReadSaldoDkb()
		{
			Log.Write("ReadSaldo: start");

			HtmlElementCollection  divs = web.Document.GetElementsByTagName("div");
			Log.Write("ReadSaldo: div-Elemente: " + divs.Count);
			foreach (HtmlElement de in divs)
			{
				// The div's class must equal this string exactly; extra or reordered classes do
				// not match.
				if (de.GetAttribute("className") == "clearfix module accountBalance")
				{
					if (Global.ExtendedLog)
					{
						Log.Write("ReadSaldo: Element gefunden: " + de.OuterHtml);
					}
					HtmlElementCollection els = de.GetElementsByTagName("span");
					foreach (HtmlElement e in els)
					{
						Log.Write("ReadSaldo: InnerText: " + e.InnerText);
						string c = e.GetAttribute("className");
						// Only floatRight spans without "Saldo vom" are treated as balance text;
						// each one found is parsed and clears the failed flag.
						if ((!e.InnerText.Contains("Saldo vom")) && c == "floatRight")
						{
							Log.Write("ReadSaldo: Saldo-Element found");
							Procs.GetSaldoFromNode(e.InnerText);
							Global.isFailed = false;
						}
					}
					Log.Write("ReadSaldo: Saldo = " + Global.Saldo.Wert);

					// Copies the parsed balance into the current account once per matching div.
					Global.Zugang.CurrentAccount.Saldo.Wert =  Global.Saldo.Wert;
				}
			}
		}

		/// <summary>
		/// Umsaetze lesen
		/// </summary>
		private void ParseUmsaetzeDkb()
		{
			List<MibelixUmsatz> ums = new List<MibelixUmsatz>();

			MibelixUmsatz u = new MibelixUmsatz();
			Log.Write("\nParseUms: start");

			// The table is found by id first, then by a class containing
			// creditcardtransactionsTable, and last by being the only table on the page.
			HtmlElement ht = web.Document.GetElementById("umsatzTabelle");
			if (ht == null)
			{
				Log.Write("ParseUms: FindByTag");
				HtmlElementCollection tables = web.Document.GetElementsByTagName("table");
				Log.Write("ParseUms: tables.count = " + tables.Count);
				foreach (HtmlElement el in tables)
				{
					string c = el.GetAttribute("className");
					string i = el.GetAttribute("id");
					Log.Write("class/id: " + c + " / " + i);
					if (c.Contains("creditcardtransactionsTable"))
					{
						ht = el;
						break;
					}
				}

				if (ht == null && tables.Count == 1)
				{
					Log.Write("ParsUms: use single table");
					ht = tables[0];
				}
			}

			if (ht != null)
			{
				Log.Write("ParseUms: umsatzTabelle gefunden");
				HtmlElementCollection body = ht.GetElementsByTagName("tbody");
				if (body != null && body.Count > 0)
				{
					Log.Write("ParseUms: body gefunden");
					// Only rows of the first tbody are read.
					HtmlElementCollection tr = body[0].GetElementsByTagName("tr");
					Log.Write("ParseUms: Rows = " + tr.Count);

					foreach (HtmlElement x in tr)
					{
						HtmlElementCollection cell = x.GetElementsByTagName("td");
						Log.Write("ParseUms: Cols = " + cell.Count);

						foreach (HtmlElement xy in cell)
						{
							string attr1 = xy.GetAttribute("className");
							string attr2 = xy.GetAttribute("headers");
							Log.Write("ParseUms: class = " + attr1);
							Log.Write("ParseUms: header= " + attr2);
							Log.Write("ParseUms: InnerText = " + xy.InnerText);
							// A leading span inside the date cell carries the value date; the
							// cell's full text carries the booking date.
							if (attr1.Contains("transactionDate") || attr2.Contains("disposalDate"))
							{		//datum
								Log.Write("ParseUms: Buchung Children Count = " + xy.Children.Count);
								if (xy.Children.Count > 0)
								{
									HtmlElement e = xy.Children[0];
									Log.Write("ParseUms: Buchung Children " + e.TagName);
									if (e.TagName.ToLower() == "span")
									{
										Log.Write("ParseUms: Wertstell Inner = " + e.InnerText);
										Procs.GetWertstellung(e.InnerText, ref u);
									}
								}

								string datum = xy.InnerText.Trim();
								// Keeps the text from five characters before the last dot to the
								// end: for 21 characters with the last dot at 16, Substring(11,
								// 10) gives the final ten characters. pos > 6 keeps the start
								// index at 2 or more.
								if (datum.Length > 10)
								{
									Log.Write("ParseUms: Buchung from " + datum);
									int pos = datum.LastIndexOf('.');
									Log.Write("ParseUms: Buchung i = " + pos + " von " + datum.Length);
									if (pos > 6 && pos < datum.Length - 1)
									{
										datum = datum.Substring(pos - 5, datum.Length - pos + 5);
										Log.Write("ParseUms: GetBuchung from " + datum);
										Procs.GetBuchung(datum, ref u);
									}
								}
							}
							else if (attr1.Contains("transactionText"))
							{		//Zweck
								u.VWZ = xy.InnerText;
							}
							else if (attr2.Contains("amount"))
							{		// Betrag
								Log.Write("Amount: InnerHtml: " + xy.InnerHtml);
								string x3 = xy.InnerText;
								// Only the text before the first line break is passed on as the
								// amount.
								if (x3.Contains("\n"))
								{
									Log.Write("Amount: Contains /n : " + x3.IndexOf("\n"));
									x3 = x3.Substring(0, x3.IndexOf("\n"));

								}
								Procs.GetAmount(x3, ref u);
							}
							else if (attr2.Contains("currency"))
							{
								u.Waehrung = xy.InnerText;
							}
						}
						// Every row is added, even if no cell matched; rows without a booking date
						// or amount are dropped further down.
						ums.Add(u);
						u = null;
						// A fresh object per row keeps rows already added from being overwritten.
						u = new MibelixUmsatz();
					}
				}
				Log.Write("ParseUms Count: " + ums.Count);

				// The shared list is created on first use and collects transactions from all
				// accounts.
				if (Global.Umsaetze == null)
				{
					Global.Umsaetze = new List<MibelixUmsatz>();
				}

				//alle Umsaetze in Liste einfügen (für Zwischenspeicherung)
				//und in Umsatzliste des Kontos
				if (Global.Umsaetze != null)
				{
					foreach (MibelixUmsatz uu in ums)
					{
						Log.Write("Ums: " + uu.Buchungsdatum + " " + uu.Betrag + " " + uu.VWZ);
						// The amount is filtered before the check, so it is the filtered value
						// that must be non-empty.
						if (!string.IsNullOrEmpty(uu.Betrag))
						{
							uu.Betrag = Procs.FilteredAmount(uu.Betrag);
						}

						if (!string.IsNullOrEmpty(uu.Buchungsdatum) && !string.IsNullOrEmpty(uu.Betrag))
						{
							Global.Umsaetze.Add(uu);
							Global.Zugang.CurrentAccount.Umsaetze.Add(uu);
						}
					}
				}
			}
		}

		private void DoProgress(int point, string text)
		{
			// The event is raised only when it has subscribers.
			if (Progress != null)
				Progress(point, text);
		}

    }
}
