/*
 * Barclays variant that only names the downloaded export file barclays.xlsx, leaving the route,
 * parsing and import to the base class.
 */
using Mibelix.Banco.Parser;
using Mibelix.Banco.ScrapingNeu;
using Mibelix.WebScraping;
using Mibelix.WebScraping.Web;
using System.Collections.Generic;
using System.Web;

namespace Mibelix.Banco.ScrapingNeu
{
    class Scrape_Barclay : ScrapeBaseClass
    {
        protected override void SetFileNames()
        {
            exportFile = "barclays.xlsx";
        }

        class SalesRoot
        {
            public List<List<string>> Sales { get; set; }
        }
    }
}
