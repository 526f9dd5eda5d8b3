/*
 * Passes the reply of the asynchronous call for supported scraping institutes to a handler of this
 * delegate.
 */
namespace Mibelix.Banco.ScrapingNeu.SupportedInstitutesService
{
    public delegate void getSupportedScrapingInstitutsCompletedEventHandler(object sender, getSupportedScrapingInstitutsCompletedEventArgs e);

    public class getSupportedScrapingInstitutsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal getSupportedScrapingInstitutsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public ScrapingInstitut[] Result
        {
            get
            {
                // If the call failed or was cancelled, its error is rethrown here, before the cast
                // of the first reply element.
                this.RaiseExceptionIfNecessary();
                return (ScrapingInstitut[])this.results[0];
            }
        }
    }
}
