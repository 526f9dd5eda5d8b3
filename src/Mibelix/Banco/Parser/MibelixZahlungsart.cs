/*
 * Groups seven independent string properties of one Zahlungsart entry; each stays null until
 * assigned, and nothing validates or links them.
 */
namespace Mibelix.Banco.Parser
{
    public class MibelixZahlungsart
    {
        public string Ordervermerk { get; set; }
        public string Weisungsschluessel1 { get; set; }
        public string Weisungsschluessel2 { get; set; }
        public string Weisungsschluessel3 { get; set; }
        public string Weisungsschluessel4 { get; set; }
        public string Zusatz  { get; set; }
        public string Kennzeichnung  { get; set; }
    }

}
