/*
 * Carries one account balance as text: its amount and its date.
 */
namespace Mibelix.Banco.Scraping
{
    public class MibelixSaldo
    {
        public string Wert { get; set; }
        public string Datum { get; set; }
    }
}
