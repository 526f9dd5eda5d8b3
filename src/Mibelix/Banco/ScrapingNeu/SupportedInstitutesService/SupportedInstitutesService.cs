#pragma warning disable 1591

namespace Mibelix.Banco.ScrapingNeu.SupportedInstitutesService {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SupportedScrapingInstitutesSoap", Namespace="http://services.vendor.example/")]
    public class SupportedScrapingInstitutes : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback getSupportedScrapingInstitutsOperationCompleted;
        private bool useDefaultCredentialsSetExplicitly;
        
        public SupportedScrapingInstitutes() {
            this.Url = ScrapingService.ScrapingControlFile.ServiceUrl("SupportedScrapingInstitutes.asmx", "https://services.vendor.example/banco_scraping_institutes/SupportedScrapingInstitutes.asmx");
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event getSupportedScrapingInstitutsCompletedEventHandler getSupportedScrapingInstitutsCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://services.vendor.example/getSupportedScrapingInstituts", RequestNamespace="http://services.vendor.example/", ResponseNamespace="http://services.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ScrapingInstitut[] getSupportedScrapingInstituts(string api_key) {
            object[] results = this.Invoke("getSupportedScrapingInstituts", new object[] {
                        api_key});
            return ((ScrapingInstitut[])(results[0]));
        }
        public void getSupportedScrapingInstitutsAsync(string api_key) {
            this.getSupportedScrapingInstitutsAsync(api_key, null);
        }

        public void getSupportedScrapingInstitutsAsync(string api_key, object userState) {
            if ((this.getSupportedScrapingInstitutsOperationCompleted == null)) {
                this.getSupportedScrapingInstitutsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSupportedScrapingInstitutsOperationCompleted);
            }
            this.InvokeAsync("getSupportedScrapingInstituts", new object[] {
                        api_key}, this.getSupportedScrapingInstitutsOperationCompleted, userState);
        }
        
        private void OngetSupportedScrapingInstitutsOperationCompleted(object arg) {
            if ((this.getSupportedScrapingInstitutsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSupportedScrapingInstitutsCompleted(this, new getSupportedScrapingInstitutsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.vendor.example/")]
    public class ScrapingInstitut {
        
        private string bLZField;
        
        private string banknameField;
        
        private string gVsField;
        
        private string kommentarField;
        
        private string bankIconField;
        
        private string bezeichnungBenutzernameField;
        
        private string bezeichnungKontoField;
        
        private string bezeichnungFeld1Field;
        
        private string bezeichnungFeld2Field;
        
        public string BLZ {
            get {
                return this.bLZField;
            }
            set {
                this.bLZField = value;
            }
        }
        
        public string Bankname {
            get {
                return this.banknameField;
            }
            set {
                this.banknameField = value;
            }
        }
        
        public string GVs {
            get {
                return this.gVsField;
            }
            set {
                this.gVsField = value;
            }
        }
        
        public string Kommentar {
            get {
                return this.kommentarField;
            }
            set {
                this.kommentarField = value;
            }
        }
        
        public string BankIcon {
            get {
                return this.bankIconField;
            }
            set {
                this.bankIconField = value;
            }
        }
        
        public string BezeichnungBenutzername {
            get {
                return this.bezeichnungBenutzernameField;
            }
            set {
                this.bezeichnungBenutzernameField = value;
            }
        }
        
        public string BezeichnungKonto {
            get {
                return this.bezeichnungKontoField;
            }
            set {
                this.bezeichnungKontoField = value;
            }
        }
        
        public string BezeichnungFeld1 {
            get {
                return this.bezeichnungFeld1Field;
            }
            set {
                this.bezeichnungFeld1Field = value;
            }
        }
        
        public string BezeichnungFeld2 {
            get {
                return this.bezeichnungFeld2Field;
            }
            set {
                this.bezeichnungFeld2Field = value;
            }
        }
    }
}

#pragma warning restore 1591
