/*
 * Carries one MibelixRegel entry as settable properties: numeric keys, a type number, and two
 * strings, with no logic.
 */
namespace Mibelix.Banco.Parser
{
    public class MibelixRegel
    {
        public long ID { get; set; }
        public long Nr { get; set; }
        public long RegelID { get; set; }
        public long KontoID { get; set; }
        public int KatID { get; set; }
        public long Typ { get; set; }
        public string Regel { get; set; }
        public string Daten { get; set; }
    }

}
