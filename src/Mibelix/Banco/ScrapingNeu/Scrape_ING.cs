/*
 * ING variant that names the result file ing.csv and selects the control route "export" instead of
 * "default". Parsing stays with the base class.
 */
using Mibelix.Banco.Parser;
using Mibelix.Banco.ScrapingNeu;
using Mibelix.WebScraping;
using Mibelix.WebScraping.Web;
using Newtonsoft.Json;

namespace Mibelix.Banco.ScrapingNeu
{
    class Scrape_ING : ScrapeBaseClass
    {
        protected override void SetFileNames()
        {
            exportFile = "ing.csv";
        }
        protected override void SetRoute()
        {
            mibelixWebScraper.Settings.ControlRoute = "export";
        }
    }
}
