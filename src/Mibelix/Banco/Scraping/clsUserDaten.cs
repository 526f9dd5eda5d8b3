namespace Mibelix.Banco.Scraping
{
    public class clsUserDaten
    {
        public string URL;
        public string BankName = "";
        public string Benutzer = "";
        public string BLZOnline = "";
        public string LogFileName = "";
        public string SubAccountNr = "";
        public string AccountNr = "";
        public string Branch = "";
        public string Passwort = "";
        public string KontoNr = "";
        public string KontoName = "";
        /// <summary>
        /// A new MibelixZugang is created for each instance; the string fields start as "", but URL
        /// starts as null.
        /// </summary>
        public MibelixZugang Zugang = new MibelixZugang();

    }
}
