/*
 * Keys for the values held in a data item, numbered 0 to 34 without gaps.
 * DataContainerAbschreibung stores its generated figures under Abschreibung (4), and piece-based
 * containers take one of these keys in createPiece.
 */
namespace Mibelix.Banco.Charts.Enums
{
    /// <summary>
    /// Describe the different values of the data container
    /// </summary>
    public enum EnumDataContainerValues
    {
        Bruttobelastung = 0,
        Nettobelastung = 1,
        Nettoeinkommen = 2,
        Steuervorteil = 3,
        Abschreibung = 4,
        Zinsen = 5,
        Tilgung = 6,
        Gesamtausgaben = 7,
        Restschuld = 8,
        Objektwert = 9,
        Gesamtbelastung = 10,
        Objektanteil = 11,
        Nettoaufwand = 12,
        Riester = 13,
        Nettobarwert = 14,
        Eigenkapital = 15,
        Ausgaben = 16,
        Einnahmen = 17,
        Entlastungen = 18,
        Bruttoausgaben = 19,
        Nettoausgaben = 20,
        /// <summary>
        /// Empty sits at 21 in the middle of the range, so a new member must take 35 rather than
        /// shift it.
        /// </summary>
        Empty = 21,
        Steuernachzahlung = 22,
        Mieteinnahmen = 23,
        Immobilienwert = 24,
        Kapitaleinsatz = 25,
        Kapitalvermoegen = 26,
        Immobilienanteil = 27,
        ZuwachsInsgesamtEigentuemer = 28,
        ZuwachsInsgesamtMieterAnleger = 29,
        ZuwachsJaehrlichEigentuemer = 30,
        ZuwachsJaehrlichMieterAnleger = 31,
        RestschuldMitZulagen = 32,
        RestschuldOhneZulagen = 33,
        Zulagen = 34
    }
}
