/*
 * Identifies the diagram a container represents, numbered 0 to 37 without gaps.
 * DataContainerAbschreibung passes Abschreibung (4) to its base constructor.
 */
namespace Mibelix.Banco.Charts.Enums
{
    public enum EnumDiagrammType
    {
        /// <summary>
        /// Members 0 to 9 share their numbers with the like-named EnumDataContainerValues members;
        /// from 10 on, equal numbers mean unrelated members.
        /// </summary>
        BruttoBelastung = 0,
        Nettobelastung = 1,
        Nettoeinkommen = 2,
        Steuervorteil = 3,
        Abschreibung = 4,
        Gesamtzinsen = 5,
        Gesamttilgung = 6,
        Gesamtausgaben = 7,
        Restschuld = 8,
        Objektwert = 9,
        BruttoBelastung2Nettobelastung = 10,
        Nettoeinkommen2Bruttobelastung = 11,
        Nettoeinkommen2Nettobelastung = 12,
        Nettoeinkommen2BruttoBelastung2Nettobelastung = 13,
        Gesamtbelastung2Zins2Tilgung = 14,
        Fremdmittel = 15,
        ModulBRiester2Zins2Tilgung = 16,
        ModulBRiester2Gesamtbelastung = 17,
        ModulBRiester2GesamtaufwandAltogether = 18,
        ModulBRestschuld = 19,
        ModulBAusgaben2Einnahmen = 20,
        ModulBRestschuld2Immowert = 21,
        ModulBVVObjektwerte2Nettoaufwand = 22,
        ModulBVVObjektwert2Ausgaben2Einnahmen = 23,
        ModulBVVBarwerte = 24,
        ModulBKMImmobilienwert2Kapitalvermoegen = 25,
        ModulBKMZuwachs = 26,
        ModulBIGImmobilienwert2Kapitalvermoegen = 27,
        ModulBIGZuwachs = 28,
        ModulBFinanzierungsbausteine = 29,
        Extern_ExtraData = 30,
        Intern_Test = 31,
        /// <summary>
        /// Numbers follow the order members were listed in, not their groups: ModulB members sit at
        /// 16 to 29 and again at 32, 35, 36 and 37.
        /// </summary>
        ModulBRiester2Zins2Tilgung2Gesamtbelastung = 32,
        FremdmittelRiester = 33,
        Banco = 34,
        ModulBRestschuldZibi = 35,
        ModulBVVNettobelastung = 36,
        ModulBRiesterLaufzeit = 37,
    }
}
