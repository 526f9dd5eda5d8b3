/*
 * Plain container of public, freely writable fields with no logic, so nothing here checks or links
 * the IDs, flags and names it holds.
 */
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Pages
{
    public class GridDaten
    {
        public int BankID;
        public int KontoID;
        public bool Offline;
        public mibelixKontoTyp KontoTyp;
        public HbSecModus Modus;
        public bool SscKonto;
        public bool NeedSync;
        public string KontoName;
        public string KontoNummer;
    }
}
