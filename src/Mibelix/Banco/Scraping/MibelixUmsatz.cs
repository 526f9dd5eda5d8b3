/*
 * Carries one transaction as plain strings: booking and value dates, counterparty, amount, purpose
 * text and currency.
 */
namespace Mibelix.Banco.Scraping
{
    public class MibelixUmsatz
    {
        public string Buchungsdatum { get; set; }  //wie in kum. Umsätzen
        public string Wertstellungsdatum { get; set; }
        public string Empf { get; set; }
        public string Betrag { get; set; }
        public string VWZ { get; set; }
        public string Waehrung { get; set; }
    }
}
