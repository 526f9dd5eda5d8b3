/*
 * Holds four rows, each a fresh list of six empty strings, so indices 0 to 5 can be read right
 * after construction without null checks.
 */
using System.Collections.Generic;

namespace Mibelix.Banco.Parser
{
    internal class clsB70
    {
        public List<string> Zeile1 { get; set; }
        public List<string> Zeile2 { get; set; }
        public List<string> Zeile3 { get; set; }
        public List<string> Zeile4 { get; set; }

        public clsB70()
        {
            Zeile1 = SetWithEmptyValues();
            Zeile2 = SetWithEmptyValues();
            Zeile3 = SetWithEmptyValues();
            Zeile4 = SetWithEmptyValues();
        }

        /// <summary>
        /// Called once per row, so no two rows share a list.
        /// </summary>
        List<string> SetWithEmptyValues()
        {
            List<string> _list = new List<string>();

            for (int i = 0; i < 6; i++)
            {
                _list.Add("");
            }

            return _list;
        }
    }
}
