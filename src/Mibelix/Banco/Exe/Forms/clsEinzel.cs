using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Stand der Felder eines Einzelauftrags beim Laden; Check meldet, ob das Formular noch gleich ist.
    /// Nach Clear gilt ein geleertes Formular als unverändert.
    /// </summary>
    public class clsEinzel
    {
        private string[] mWerte;

        public clsEinzel(MibelixZahlform z)
        {
            mWerte = Werte(z);
        }

        private static string[] Werte(MibelixZahlform z)
        {
            return new[] { z.EmpfName, z.EmpfKontoNr, z.EmpfBLZ, z.Betrag, z.Vwz, z.Kategorie.ToString(), z.EndToEndId, z.MandatsRef, z.Notiz };
        }

        public bool Check(MibelixZahlform z)
        {
            string[] neu = Werte(z);
            for (int i = 0; i < neu.Length; i++)
                if ((neu[i] ?? "") != (mWerte[i] ?? "")) return false;
            return true;
        }

        public void Clear()
        {
            mWerte = new[] { "", "", "", "", "", "0", "", "", "" };
        }
    }
}
