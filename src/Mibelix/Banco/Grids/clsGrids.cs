/*
 * Defines three print enums: a print mode, a print range and a print layout. Each has a few base
 * members numbered from 0, followed by aliases that reuse those values, so several names compare
 * equal and turning a value back into a name may give any of its aliases.
 */
namespace Mibelix.Banco.Grids
{
    public enum DruckModus
    {
        AusrichtungUndBereich,
        NurAusrichtung,
        Sammel,
        StandardListe,
        Umsaetze,
        UmsatzDetails,
        Kontostand,
        Kontenblatt,
        AuftraegeUndZahlungen,
        /// <summary>
        /// From here on the members are aliases: Umsatz equals UmsatzDetails (5), so a switch
        /// cannot have separate cases for the two names.
        /// </summary>
        Liste = StandardListe,
        Umsatz = UmsatzDetails,
        Online = Umsaetze,
        Sammelauftrag = Sammel,
        Sammelauftraege_Einzelauftraege = Sammel,
        DruckBereit = AuftraegeUndZahlungen,
        Original = NurAusrichtung,
        /// <summary>
        /// Ten aliases share AusrichtungUndBereich (0), which is also the value of a DruckModus
        /// that was never assigned.
        /// </summary>
        Alle = AusrichtungUndBereich,
        Automat = AusrichtungUndBereich,
        Buchungstag = AusrichtungUndBereich,
        MibelixGrid = AusrichtungUndBereich,
        ModusDataGrid = AusrichtungUndBereich,
        Spalte = AusrichtungUndBereich,
        Wiederkehrend = AusrichtungUndBereich,
        nurSelektierteZeilen = AusrichtungUndBereich,
        mibelixDepot = AusrichtungUndBereich,
        mibelixDepotKauf = AusrichtungUndBereich
    }

    public enum DruckBereich
    {
        Alle,
        Markierung,
        Bereich,
        Kontostand,
        /// <summary>
        /// Base values are Alle 0, Markierung 1, Bereich 2 and Kontostand 3, and every alias below
        /// maps onto one of them.
        /// </summary>
        Full = Alle,
        DruckAlles = Alle,
        Markiert = Markierung,
        Selected = Markierung,
        DruckMarkierung = Markierung,
        Custom = Bereich,
        DruckZeitraum = Bereich,
        DruckKontostand = Kontostand
    }

    public enum DruckDarstellung
    {
        Liste,
        Details,
        Auszug,
        /// <summary>
        /// Liste is 0, Details 1 and Auszug 2, and each alias below reuses one of these.
        /// </summary>
        Listendarstellung = Liste,
        Uebersicht = Liste,
        mibelixDruckTabelle = Liste,
        Einzelbuchungen = Details,
        Einzeln = Details,
        Einzelnachweise = Details,
        Kontoauszug = Auszug
    }
}
