/*
 * Plain property bag holding wkn, isin, name, an IsTemp flag and a KontoID, with no behaviour.
 */
namespace Mibelix.Banco.Exe.Forms
{
    public class clsNewDepot
    {
        public string wkn { get; set; }
        public string isin { get; set; }
        public string name { get; set; }
        public bool IsTemp { get; set; }
        public int KontoID { get; set; }   
    }
}
