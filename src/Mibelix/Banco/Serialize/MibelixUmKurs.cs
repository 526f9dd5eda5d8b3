/*
 * Pairs a rate with a currency name; MibelixUmKurse collects such pairs in a list that starts
 * empty.
 */
using System.Collections.Generic;

namespace Mibelix.Banco.Serialize
{

    public class MibelixUmKurs
    {
        #region Properties
        public double Kurs { get; set; }
        public string Währung { get; set; }
        #endregion

    }
    public class MibelixUmKurse
    {
        #region Members
        public List<MibelixUmKurs> Kurs = new List<MibelixUmKurs>();
        #endregion

    }
}
