/*
 * LBB variant that names the result file adac.xlsx, raises the action timeout, and parses JSON
 * rows as booking date, amount, text and an optional status. Rows whose status is "vorgemerkt" are
 * flagged as pending but are still added to Global.Umsaetze.
 */
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.ScrapingNeu;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mibelix.Banco.ScrapingNeu
{
    class Scrape_LBB : ScrapeBaseClass
    {
        protected override void SetFileNames()
        {
            exportFile = "adac.xlsx";
            // This raises the 20000 ms default to 30000 for this bank. It only works because
            // SetFileNames runs after InitMibelixWebView.
            mibelixWebScraper.Settings.ActionTimeout = 30000;
        }

        /// <summary>
        /// Unlike the base parser, any exception during parsing is caught and logged, so rows added
        /// before the failure stay in Global.Umsaetze.
        /// </summary>
        protected override void ReadUmsFromJson(string json)
        {

            try
            {
                List<List<string>> items = JsonConvert.DeserializeObject<List<List<string>>>(json);

                if (items == null)
                {
                    Log.Add("  JsonConvert = null");
                    return;
                }
                Log.Add("ReadUmsFromJson: mySales.Count = " + items.Count);

                foreach (List<string> item in items)
                {
                    Log.Add("ReadUmsFromJson: item.Count = " + item.Count);

                    // A row with three fields has no status.
                    if (item.Count > 2)
                    {
                        MibelixUmsatz umsatz = new MibelixUmsatz();


                        // The booking date comes first in this layout, and this method sets no
                        // value date.
                        Procs.GetBuchung(item[0], ref umsatz);
                        string betrag = item[1];
                        if (betrag.Contains("/"))
                        {
                            int pos = betrag.IndexOf("/");
                            if (pos < betrag.Length - 2)
                            {
                                // VWZ.Add appends lines, so the text after the slash comes before
                                // the description line.
                                umsatz.VWZ.Add(MibelixProcs.Right(betrag, betrag.Length - pos - 1));
                            }
                            betrag = MibelixProcs.Left(betrag, pos);
                        }
                        Procs.GetAmount(betrag, ref umsatz);
                        // Three-field rows get an empty status, so the description line then ends
                        // with a tab.
                        string status = item.Count > 3 ? item[3] : "";
                        umsatz.VWZ.Add(item[2] + "\t" + status);

                        // The comparison ignores case. Pending rows still go into the list, and
                        // only the Vorgemerkt flag marks them.
                        if (status.ToLower() == "vorgemerkt")
                        {
                            umsatz.Vorgemerkt = true;
                            Log.Add("ReadUmsFromJson: Vorgemerkter Umsatz nicht übernehmen: " + umsatz.Buchungsdatum + " " + umsatz.Betrag.Wert);
                        }
                        else
                        {
                            umsatz.Vorgemerkt = false;
                        }

                        Global.Umsaetze.Add(umsatz);
                    }
                    else
                    {
                        Log.Add("ReadUmsFromJson: item = " + item);
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Add("ReadUmsFromJson: " + ex.ToString());
            }
        }
    }
}
