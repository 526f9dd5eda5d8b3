// Proxy of the scraping-script service (SOAP, namespace http://services.vendor.example/); address: the
// setting BanCo.ini [Scraping] URL.
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using Mibelix.Banco.ScrapingNeu.ScrapingService;

namespace Mibelix.Banco.Scraping.scraping.mibelix_banco.de
{
    /// <summary>
    /// Each method's SOAP action is NS plus the method name. The request and reply elements use NS
    /// too. So NS and the names in the attributes must match what the service expects, or calls
    /// fail.
    /// </summary>
    [WebServiceBinding(Name = "Service1Soap", Namespace = NS)]
    public class Service1 : SoapHttpClientProtocol
    {
        const string NS = "http://services.vendor.example/";

        /// <summary>
        /// The Url from the base class stays in place when the [Scraping] URL setting is empty,
        /// because ServiceUrl gets "" as its fallback. A setting of "base/" gives
        /// "base/Service1.asmx".
        /// </summary>
        public Service1()
        {
            string url = ScrapingControlFile.ServiceUrl("Service1.asmx", "");
            if (url != "") Url = url;
        }

        /// <summary>
        /// Invoke finds the method called methode on this class and uses its SoapDocumentMethod
        /// attribute. It sends args in the order given and blocks until the reply arrives. Element
        /// 0 of the result is the return value. A SOAP fault comes back as an exception.
        /// </summary>
        object Call(string methode, params object[] args) => Invoke(methode, args)[0];

        /// <summary>
        /// The boxed reply is unboxed to int. blz and chk go out as the request's first and second
        /// parameters.
        /// </summary>
        [SoapDocumentMethod(NS + "GetScriptVersion2", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int GetScriptVersion2(string blz, string chk) => (int)Call("GetScriptVersion2", blz, chk);

        [SoapDocumentMethod(NS + "GetScriptInfo", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetScriptInfo(string blz) => (string)Call("GetScriptInfo", blz);

        [SoapDocumentMethod(NS + "GetMinDLLVersion", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int GetMinDLLVersion(string blz) => (int)Call("GetMinDLLVersion", blz);

        /// <summary>
        /// The script text is returned as the service sends it. Callers pass it to Crypter.Decrypt,
        /// which accepts only plain XML or status words.
        /// </summary>
        [SoapDocumentMethod(NS + "GetScrapingScript", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetScrapingScript(string blz) => (string)Call("GetScrapingScript", blz);

        [SoapDocumentMethod(NS + "GetScrapingScript2", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetScrapingScript2(string blz, string chk) => (string)Call("GetScrapingScript2", blz, chk);

        /// <summary>
        /// The three strings map to the request parameters by position, so the order blz, gv, type
        /// must match the service.
        /// </summary>
        [SoapDocumentMethod(NS + "GetScrapingScriptAuftr", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetScrapingScriptAuftr(string blz, string gv, string type) => (string)Call("GetScrapingScriptAuftr", blz, gv, type);

        /// <summary>
        /// Sends a new script text for the bank code. The service's string reply is returned as it
        /// arrives.
        /// </summary>
        [SoapDocumentMethod(NS + "UpdateScrapingScript", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string UpdateScrapingScript(string blz, string value) => (string)Call("UpdateScrapingScript", blz, value);

        [SoapDocumentMethod(NS + "UpdateScriptInfo", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string UpdateScriptInfo(string blz, string value) => (string)Call("UpdateScriptInfo", blz, value);

        /// <summary>
        /// Takes no arguments, so Call sends an empty parameter array. The reply is cast to
        /// string[].
        /// </summary>
        [SoapDocumentMethod(NS + "GetUnterstuetzteScrapingBanken", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string[] GetUnterstuetzteScrapingBanken() => (string[])Call("GetUnterstuetzteScrapingBanken");
    }
}
