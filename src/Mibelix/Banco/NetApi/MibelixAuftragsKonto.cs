/*
 * Carries the identifying data of an ordering account as plain settable properties, with no logic.
 */
namespace Mibelix.Banco.NetApi
{
    public class MibelixAuftragsKonto
    {
        public int ID { get; set; }
        public string Nummer { get; set; }
        public string BLZ { get; set; }
        public string IBAN { get; set; }
        public string BIC { get; set; }
        public string Waehrung { get; set; }
        public string Unterkonto { get; set; }
    }
}
