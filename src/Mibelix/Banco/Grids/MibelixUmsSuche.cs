using System;

namespace Mibelix.Banco.Grids
{
    /// <summary>Die Suchbedingungen des Umsatzfilters (frmUmsFilter), nach denen die Umsatztabelle liest.</summary>
    public class MibelixUmsSuche
    {
        public string Text = "";
        /// <summary>0: Text enthalten, sonst nicht enthalten.</summary>
        public int notText;
        public string AndSuche = "";
        /// <summary>Index der durchsuchten Felder in der Auswahl.</summary>
        public int Felder;
        /// <summary>0 alle Konten, sonst KontoID.</summary>
        public int Konto;
        /// <summary>0 alle, -2 ohne, -10 mehrere, sonst die Kategorie-ID.</summary>
        public int Kategorie;
        public string Markierung = "";
        public int Flag = -1;
        public int Betrag;
        public int Steuer;
        public bool NurUngelesen;
        /// <summary>0 Zeitraum (MibelixBereich), 1 Monat, 2 Tag, 3 von-bis.</summary>
        public int optBereich;
        public string Bereich = "";
        public int BereichNummer = 99;
        public DateTime Von = DateTime.Today;
        public DateTime Bis = DateTime.Today;
    }

    /// <summary>Eine Kostenstelle (Tabelle Kostenstellen) in der Auswahl der Umsatztabelle.</summary>
    public class MibelixKostenstelle
    {
        public int ID;
        public int Nr;
        public string Name = "";
        public int Parent;
        public int Flag;
        public bool Einnahmen;
        public override string ToString() { return Name; }
    }
}
