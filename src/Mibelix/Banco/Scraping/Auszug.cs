/*
 * Carries one bank statement's year, number and file path as text, plus Param for any extra value.
 */
namespace Mibelix.Banco.Scraping
{
    public class Auszug
    {
        public string AuszugsJahr { get; set; }
        public string AuszugsNummer { get; set; }
        public string AuszugsPfad { get; set; }
        public string Param { get; set; }       //kann für alles verwendet werden
    }
}
