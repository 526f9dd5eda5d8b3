/*
 * Carries a category ID, a name and a list of doubles; it has no behaviour of its own.
 */
using System.Collections.Generic;

namespace Mibelix.Banco.Auswertung
{
    public class clsKatAusw
    {
          public int    ID      { get; set; }
          public string KatName { get; set; }

           public List<double> dSumme { get; set; }

          public clsKatAusw()
          {
          }


    }
}
