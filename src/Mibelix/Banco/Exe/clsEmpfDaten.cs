/*
 * A plain data holder with public fields and an empty constructor, so every field starts at its
 * default value and it has no behaviour of its own.
 */
namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Klasse für Empfängerdaten
    /// </summary>
    public class clsEmpfDaten
    {
        public int Anzahl;
        public bool Changed;
        public int ID;
        public bool Neu;
        public string Konto;
        public string BLZ;
        public string Name;
        public string Betrag;
        public string Vwz;
        public string Währung;

        public clsEmpfDaten()
        {

        }
    }
}
