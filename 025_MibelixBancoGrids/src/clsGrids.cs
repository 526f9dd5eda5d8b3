namespace Mibelix.Banco.Grids
{
    public enum DruckModus
    {
        AusrichtungUndBereich,
        NurAusrichtung,
        Sammel,
        StandardListe,
        Umsaetze,
        UmsatzDetails
    }

    /// <summary>
    /// Members are numbered from zero in order, so inserting one renumbers those after.
    /// </summary>
    public enum DruckBereich
    {
        Alle,
        Markierung,
        Bereich,
        Kontostand
    }

    public enum DruckDarstellung
    {
        Liste,
        Details,
        Auszug
    }
}
