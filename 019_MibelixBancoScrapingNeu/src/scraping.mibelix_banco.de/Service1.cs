// Proxy of the older scraping service (SOAP, namespace http://services.vendor.example/); address: the
// setting BanCo.ini [Scraping] URL.
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using Mibelix.Banco.ScrapingNeu.ScrapingService;

namespace Mibelix.Banco.ScrapingNeu.scraping.mibelix_banco.de
{
    [WebServiceBinding(Name = "Service1Soap", Namespace = NS)]
    public class Service1 : SoapHttpClientProtocol
    {
        const string NS = "http://services.vendor.example/";

        public Service1()
        {
            string url = ScrapingControlFile.ServiceUrl("Service1.asmx", "");
            if (url != "") Url = url;
        }

        [SoapDocumentMethod(NS + "GetUnterstuetzteScrapingBanken", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string[] GetUnterstuetzteScrapingBanken()
        {
            return (string[])Invoke("GetUnterstuetzteScrapingBanken", new object[0])[0];
        }
    }
}
