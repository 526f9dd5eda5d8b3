using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Zugangsdaten eines Kontos, die frmKontoEdit an seine Wizard-Seiten und frmKontoMedien weitergibt.
    /// Medien: die BankDaten-IDs der Medien des Kontos, mit Tab getrennt.
    /// </summary>
    public class clsZugangsDaten
    {
        public int BankID;
        public int KontoID;
        public bool KontoDaten;
        public bool SscKonto;
        public mibelixKontoTyp KontoTyp;
        public string Medien = "";
        public HbMedium Medium;
        public HbSecModus Modus;
        public HbSecModus ModusNeu;
        public int KeyLenNeu;
    }
}
