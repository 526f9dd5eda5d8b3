using Mibelix.Banco.Controls;

namespace Mibelix.Banco.Grids
{
    /// <summary>Die im Druckdialog (frmDruckBereich) gewählten Einstellungen eines Ausdrucks.</summary>
    public class DruckOptionen
    {
        /// <summary>true, wenn der Dialog mit Drucken bestätigt wurde.</summary>
        public bool Result;
        public bool Querformat;
        public DruckBereich Bereich = DruckBereich.Alle;
        public DruckDarstellung Darstellung = DruckDarstellung.Liste;
        public bool Einzeilig;
        public bool Saldo;
        /// <summary>Der gewählte Zeitraum bei Bereich = Bereich.</summary>
        public MibelixBereich Zeitraum;
        /// <summary>Stichtag (HBCI-Datum) bei Bereich = Kontostand.</summary>
        public string Von = "";
    }
}
