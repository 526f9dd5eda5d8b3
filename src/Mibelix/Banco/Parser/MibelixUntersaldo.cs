/*
 * Holds one Untersaldo entry as six string properties plus an integer Code, with no logic beyond
 * the constructor.
 */
namespace Mibelix.Banco.Parser
{
    public class MibelixUntersaldo
    {
        public string Betrag { get; set; }
        public string Anzahl { get; set; }
        public string Waehrung { get; set; }
        public int Code { get; set; }
        public string Qualifier { get; set; }
        public string Depostelle { get; set; }
        public string Memo { get; set; }

        /// <summary>
        /// Sets Code to 0, which an int holds by default anyway; the strings stay null until
        /// assigned.
        /// </summary>
        public MibelixUntersaldo()
        {
            Code = 0;
        }
    }
}
