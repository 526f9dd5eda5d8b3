namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Werte der Spalten EditStatus (Bits) in Umsätze und Typ in UmsZusatz.
    /// </summary>
    public static class mibelixUmsatz
    {
        public enum eEditStatus { HatSplittBuchungen = 2 }
        public enum eTyp { Splittbuchung = 1 }
    }

    /// <summary>
    /// Bits der Spalte Flags in Konten: FlagCheckLas gesetzt = unbekannte Lastschriften nicht prüfen.
    /// </summary>
    public enum mibelixKonto { FlagCheckLas = 8 }

    /// <summary>
    /// Spalte Typ in Regeln: Kategorie, Gegenbuchung (Umbuchung), Empfänger aus VWZ-Zeile, Farbe, Splitbuchung.
    /// </summary>
    public enum MibelixRegelTyp { entKat = 0, entUmb = 1, entEmpf = 2, entFarb = 3, entSplt = 4 }
}
