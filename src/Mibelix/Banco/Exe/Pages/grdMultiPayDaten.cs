using System;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>Zeilendaten der Liste wiederkehrender Zahlungen (Zahlungen.ID, Empfänger, erste Ausführung, Fehlermarke).</summary>
    public class grdMultiPayDaten
    {
        public int ID;
        public int EmpfID;
        public DateTime Erstmals;
        public bool Error;
    }
}
