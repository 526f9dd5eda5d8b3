// Proxy of the control-file service (SOAP, namespace http://services.vendor.example/). Its address is
// the setting BanCo.ini [Scraping] URL (base address of the scraping services).
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.ScrapingNeu.ScrapingService
{
    /// <summary>
    /// The SOAP serializer writes this enum by member name, so renaming eBanco changes what the
    /// service receives.
    /// </summary>
    public enum ProgramType { eBanco }

    /// <summary>
    /// The reply is deserialized into these public settable properties. ControlFileContent is the
    /// control file text and Version its number.
    /// </summary>
    public class Response
    {
        public int Version { get; set; }
        public string ControlFileContent { get; set; }
        public string ExtraInformation { get; set; }
    }

    [WebServiceBinding(Name = "ScrapingControlFileSoap", Namespace = NS)]
    public class ScrapingControlFile : SoapHttpClientProtocol
    {
        const string NS = "http://services.vendor.example/";

        public ScrapingControlFile()
        {
            // If the URL setting is empty, ServiceUrl returns "", and the Url from the base class
            // is kept.
            string url = ServiceUrl("ScrapingControlFile.asmx", "");
            if (url != "") Url = url;
        }

        /// <summary>Address of a scraping service: the [Scraping] URL setting plus its name, else the given default.</summary>
        internal static string ServiceUrl(string service, string standard)
        {
            string url = MibelixOption.ReadIni("Scraping", "URL");
            // Trailing slashes are removed, so "base/" and "base" both give
            // "base/ScrapingControlFile.asmx". A missing or empty setting returns standard
            // unchanged.
            return string.IsNullOrEmpty(url) ? standard : url.TrimEnd('/') + "/" + service;
        }

        [SoapDocumentMethod(NS + "getActualControlFileVersion", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int getActualControlFileVersion(string api_key, ProgramType programType, string blz)
        {
            // api_key, programType and blz go out in this order as the request parameters. Element
            // 0 of the reply holds the version as an int.
            return (int)Invoke("getActualControlFileVersion", new object[] { api_key, programType, blz })[0];
        }

        [SoapDocumentMethod(NS + "getActualControlFile", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Response getActualControlFile(string api_key, ProgramType programType, string blz)
        {
            // The deserialized reply object is element 0 and is cast to Response.
            return (Response)Invoke("getActualControlFile", new object[] { api_key, programType, blz })[0];
        }
    }
}
