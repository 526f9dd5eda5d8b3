/*
 * Holds one part of a split booking as plain settable properties, carrying its amount both as text
 * and as a double, with a selection flag.
 */
namespace Mibelix.Banco.Grids
{
   public class MibelixSplitBuchung
   {
      public int ID { get; set; }
      public int Kategorie { get; set; }
      public string KatName { get; set; }
      public string Name { get; set; }
      public string VWZ { get; set; }
      public string Betrag { get; set; }
      public double BetragAsDouble { get; set; }
      public string Notiz { get; set; }
      public bool IsSelected { get; set; }
   }
}
