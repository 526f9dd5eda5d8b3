/*
 * Plain data holders for an account identification, an amount with currency and date, and a
 * name-and-address block; all fields are strings that start as null.
 */
using System.Windows.Forms;

namespace Mibelix.Banco.NetApi
{
  public class MibelixKonto
  {
    public string BLZ;
    public string Land;
    public string Waehrung;
    public string Nummer;
    public string UnterKonto;
    public string IBAN;
    public string BIC;
  }

  public class Betrag
  {
    public string Waehrung;
    public string Wert;
    public string Datum;
  }

  public class Adresse
  {
    public string Name;
    public string Strasse;
    public string Ort;
    public string Land;
  }

}
