/*
 * DKB variant of the scraper, which sets the result file to dkb.xlsx and parses JSON result rows
 * in a five-field layout. Value date, booking date, purpose text, amount and currency are each
 * taken from a fixed position rather than inferred from neighbouring rows.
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
    class Scrape_DKB : ScrapeBaseClass
    {
        protected override void SetFileNames()
        {
            exportFile = "dkb.xlsx";
        }

        /// <summary>
        /// Each row is expected to hold five fields, indexed as in the comment below. A row with
        /// fewer fields is logged and skipped.
        /// </summary>
        protected override void ReadUmsFromJson(string json)
        {
            List<List<string>> items = JsonConvert.DeserializeObject<List<List<string>>>(json);

            if (items == null)
            {
                Log.Add("  JsonConvert = null");
                return;
            }

            foreach (List<string> item in items)
            {   // 0 = Valuta, 1 = Buchungsdatum, 2 = Verwendungszweck, 3 = Betrag, 4 = Waehrung
                if (item.Count > 4)
                {
                    MibelixUmsatz umsatz = new MibelixUmsatz();
                    umsatz.VWZ.SetText(1, item[2]);

                    string amount = item[3];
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
                    // Unlike the base parser, the value date comes from the row itself rather than
                    // being copied from the booking date.
                    Procs.GetBuchung(item[1], ref umsatz);
                    Procs.GetWertstellung(item[0], ref umsatz);
                    // The currency text from field 4 is used verbatim and overwrites any currency
                    // GetAmount may have set.
                    umsatz.Betrag.Waehrung = item[4];

                    Global.Umsaetze.Add(umsatz);
                }
                else
                {
                    Log.Add("ReadUmsFromJson: item.Count = " + item.Count);
                    Log.Add("ReadUmsFromJson: item = " + item);
                }

            }
        }
    }
}
