/*
 * Declares segment identifiers as string constants whose values equal their names, and maps a part
 * of them to German display texts. GVErlaubt.Text calls GetSegmentText to label the entries of a
 * GVListe. Any identifier without a case gets a generic label built from the identifier itself.
 */
namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Every member is a compile-time constant, which the switch in GetSegmentText needs for its
    /// case labels. Turning one into a static readonly field would stop that switch from compiling.
    /// </summary>
    public static class HbciSegmente
    {

        // Segmentkennungen
        #region Segmentkennungen
        public const string HNHBK = "HNHBK";
        /// <summary>
        /// Global.RemoveUms places its end marker by searching the same text as a literal, so
        /// changing this constant does not move that search.
        /// </summary>
        public const string HNHBS = "HNHBS";
        public const string HNSHA = "HNSHA";
        public const string HNVSD = "HNVSD";
        public const string HNVSK = "HNVSK";
        public const string HKEND = "HKEND";
        public const string HKIDN = "HKIDN";
        public const string HKSYN = "HKSYN";
        public const string HIISA = "HIISA";
        public const string HIRMG = "HIRMG";
        public const string HIRMS = "HIRMS";
        public const string HISYN = "HISYN";
        public const string HIBPA = "HIBPA";
        public const string HIUPA = "HIUPA";
        public const string HIUPD = "HIUPD";
        public const string HKVVB = "HKVVB";
        public const string HKISA = "HKISA";
        public const string HKSAK = "HKSAK";
        public const string HKSSP = "HKSSP";
        public const string HKAZS = "HKAZS";
        public const string HKVIS = "HKVIS";
        public const string DKPAE = "DKPAE";
        public const string DKPSA = "DKPSA";
        public const string DKPSP = "DKPSP";
        public const string DKTLA = "DKTLA";
        public const string DKTLF = "DKTLF";
        public const string DKTSP = "DKTSP";
        public const string HKPAE = "HKPAE";
        public const string HKPSP = "HKPSP";
        public const string HKPSA = "HKPSA";
        public const string HKTAB = "HKTAB";
        public const string HKTAN = "HKTAN";
        public const string HKTAZ = "HKTAZ";
        public const string HKTLA = "HKTLA";
        public const string HKTLF = "HKTLF";
        public const string HKTSP = "HKTSP";
        public const string HKTSY = "HKTSY";
        public const string HITAN = "HITAN";
        public const string DKBKD = "DKBKD";
        public const string DKBKU = "DKBKU";
        public const string DKBUM = "DKBUM";
        public const string DKKAU = "DKKAU";
        public const string DKKKA = "DKKKA";
        public const string DKKKS = "DKKKS";
        public const string DKKKU = "DKKKU";
        public const string DKURK = "DKURK";
        public const string DKBAZ = "DKBAZ";
        public const string DKZDF = "DKZDF";
        public const string DKZDL = "DKZDL";
        public const string HKAOM = "HKAOM";
        public const string HKAUB = "HKAUB";
        public const string HKAUP = "HKAUP";
        public const string HKAZV = "HKAZV";
        public const string HKBAZ = "HKBAZ";
        public const string HKBMB = "HKBMB";
        public const string HKBME = "HKBME";
        public const string HKBML = "HKBML";
        public const string HKBSE = "HKBSE";
        public const string HKBSL = "HKBSL";
        public const string HKCAZ = "HKCAZ";
        public const string HKCCM = "HKCCM";
        public const string HKCCS = "HKCCS";
        public const string HKCDB = "HKCDB";
        public const string HKCDE = "HKCDE";
        public const string HKCDL = "HKCDL";
        public const string HKCDN = "HKCDN";
        public const string HKCME = "HKCME";
        public const string HKCMB = "HKCMB";
        public const string HKCML = "HKCML";
        public const string HKCSA = "HKCSA";
        public const string HKCSB = "HKCSB";
        public const string HKCSE = "HKCSE";
        public const string HKCSL = "HKCSL";
        public const string HKCUB = "HKCUB";
        public const string HKCUM = "HKCUM";
        public const string HKCVB = "HKCVB";
        public const string HKDAB = "HKDAB";
        public const string HKDAE = "HKDAE";
        public const string HKDAL = "HKDAL";
        public const string HKDAN = "HKDAN";
        public const string HKDBS = "HKDBS";
        public const string HKDDE = "HKDDE";
        public const string HKDDN = "HKDDN";
        public const string HKDDB = "HKDDB";
        public const string HKDDL = "HKDDL";
        public const string HKDMB = "HKDMB";
        public const string HKDMC = "HKDMC";
        public const string HKDME = "HKDME";
        public const string HKDML = "HKDML";
        public const string HKDSA = "HKDSA";
        public const string HKDSB = "HKDSB";
        public const string HKDSC = "HKDSC";
        public const string HKDSE = "HKDSE";
        public const string HKDSL = "HKDSL";
        public const string HKDSW = "HKDSW";
        public const string HKEKA = "HKEKA";
        public const string HKEKB = "HKEKB";
        public const string HKEKP = "HKEKP";
        public const string HKIPM = "HKIPM";
        public const string HKIPZ = "HKIPZ";
        public const string HKKAN = "HKKAN";
        public const string HKKAU = "HKKAU";
        public const string HKKAZ = "HKKAZ";
        public const string HKKDM = "HKKDM";
        public const string HKKIF = "HKKIF";
        public const string HKLAS = "HKLAS";
        public const string HKLSW = "HKLSW";
        public const string HKLWB = "HKLWB";
        public const string HKOAN = "HKOAN";
        public const string HKPPD = "HKPPD";
        public const string HKPRO = "HKPRO";
        public const string HKQTG = "HKQTG";
        public const string HKSAL = "HKSAL";
        public const string HKSLA = "HKSLA";
        public const string HKSLB = "HKSLB";
        public const string HKSLE = "HKSLE";
        public const string HKSLL = "HKSLL";
        public const string HKSPA = "HKSPA";
        public const string HKSTP = "HKSTP";
        public const string HKSUB = "HKSUB";
        public const string HKTSB = "HKTSB";
        public const string HKTSE = "HKTSE";
        public const string HKTSL = "HKTSL";
        public const string HKTUA = "HKTUA";
        public const string HKTUB = "HKTUB";
        public const string HKTUE = "HKTUE";
        public const string HKTUL = "HKTUL";
        public const string HKUEB = "HKUEB";
        public const string HKUMB = "HKUMB";
        public const string HKWPD = "HKWPD";
        public const string HKWPK = "HKWPK";
        public const string HKWPO = "HKWPO";
        public const string HKWPR = "HKWPR";
        public const string HKWPS = "HKWPS";
        public const string HKWSD = "HKWSD";
        public const string HKWSO = "HKWSO";
        public const string HKZDF = "HKZDF";
        public const string HKZDL = "HKZDL";
        /// <summary>
        /// Global.RemoveUms starts its marked blocks at the literals "DIBUM", "HIKAZ" and "HISAL".
        /// Only the first two have constants here.
        /// </summary>
        public const string DIBUM = "DIBUM";
        public const string DIKKU = "DIKKU";
        public const string HICAZ = "HICAZ";
        public const string HIKAZ = "HIKAZ";
        public const string HISPA = "HISPA";
        /// <summary>
        /// Several six-character identifiers begin with a five-character one: HITANS with HITAN,
        /// HIKAZS with HIKAZ, HICAZS with HICAZ, HISPAS with HISPA. A prefix or IndexOf search for
        /// the shorter value also finds the longer one.
        /// </summary>
        public const string HITANS = "HITANS";
        public const string HICCSS = "HICCSS";
        public const string HICCMS = "HICCMS";
        public const string HIPPDS = "HIPPDS";
        public const string HIWPOS = "HIWPOS";
        public const string HICAZS = "HICAZS";
        public const string HISPAS = "HISPAS";
        public const string HIPINS = "HIPINS";
        public const string HISHV = "HISHV";
        public const string HIKAZS = "HIKAZS";
        public const string HIDMES = "HIDMES";
        public const string HIDSCS = "HIDSCS";
        public const string HIDMCS = "HIDMCS";
        public const string HIEKAS = "HIEKAS";
        public const string HIDSBS = "HIDSBS";
        public const string HIDSES = "HIDSES";
        public const string HIIPZS = "HIIPZS";
        public const string HICDES = "HICDES";
        public const string HICUMS = "HICUMS";
        /// <summary>
        /// Only three characters, and a prefix of HISYN, HISHV, HISPA and HISPAS, so a substring
        /// search for it also matches those.
        /// </summary>
        public const string HIS = "HIS";
        #endregion

        /// <summary>
        /// Matches Kennung exactly and case-sensitively against the case labels; "hkkaz" falls
        /// through to the default text. The case values must stay distinct, since C# rejects
        /// duplicate case labels.
        /// </summary>
        public static string GetSegmentText(string Kennung)
        {
            switch (Kennung)
            {
                // Each DK identifier here returns the same text as the HK identifier with the same
                // last three letters (PAE, PSA, PSP, BAZ, ZDF, ZDL). A text therefore cannot be
                // mapped back to a single identifier.
                case DKPAE:
                    return "PIN online ändern";
                case DKPSA:
                    return "PIN-Sperre aufheben";
                case DKPSP:
                    return "PIN sperren";
                case HKPAE:
                    return "PIN online ändern";
                case HKPSA:
                    return "PIN-Sperre aufheben";
                case HKPSP:
                    return "PIN sperren";
                case HKTAB:
                    return "TAN-Medien abrufen";
                case HKTLA:
                    return "TAN-Liste anfordern";
                case HKTLF:
                    return "TAN-Liste freischalten";
                case HKTSP:
                    return "TAN-Liste sperren";
                case HKTSY:
                    return "TAN-Generator synchronisieren";
                case DKBKD:
                    return "Detailansicht Bausparkonto anfordern";
                case DKBKU:
                    return "Übersicht Bausparkonten anfordern";
                case DKBUM:
                    return "Umsätze Bausparvertrag anfordern";
                case DKKAU:
                    return "Kreditkartenabrechnungsübersicht anfordern";
                case DKKKA:
                    return "Kreditkartenabrechnung anfordern";
                case DKKKS:
                    return "Kreditkartensaldo anfordern";
                case DKKKU:
                    return "Kreditkartenumsätze anfordern";
                case DKBAZ:
                    return "Bestandsabfrage Zahlungsverkehrsdateien";
                case DKZDF:
                    return "Zahlungsverkehrsdatei freigeben";
                case DKZDL:
                    return "Zahlungsverkehrsdatei löschen";
                case HKAOM:
                    return "EU-Überweisung";
                case HKAUB:
                    return "Auslandsüberweisung";
                case HKAUP:
                    return "Auslandsüberweisung SEPA";
                case HKBAZ:
                    return "Bestandsabfrage Zahlungsverkehrsdateien";
                case HKBMB:
                    return "Bestand SEPA-Firmensammellastschriften abrufen";
                case HKBME:
                    return "SEPA-Firmen-Sammellastschrift";
                case HKBML:
                    return "SEPA-Firmen-Sammellastschrift löschen";
                case HKBSE:
                    return "SEPA-Firmen-Einzellastschrift";
                case HKBSL:
                    return "SEPA-Firmen-Einzellastschrift löschen";
                // HKCAZ has a text, but HICAZ and HICAZS have no case and get the fallback.
                case HKCAZ:
                    return "Kontoumsätze abrufen CAMT";
                case HKCSA:
                    return "SEPA-Terminüberweisung ändern";
                case HKCCM:
                    return "SEPA-Sammelüberweisung";
                case HKCCS:
                    return "SEPA-Überweisung";
                case HKCSB:
                    return "SEPA-Terminüberweisungs-Bestand abrufen";
                case HKCSE:
                    return "SEPA-Terminüberweisung einrichten";
                case HKCSL:
                    return "SEPA-Terminüberweisung löschen";
                case HKCDB:
                    return "SEPA Dauerauftrag Bestandsabfrage";
                case HKCDE:
                    return "SEPA-Dauerauftrag einrichten";
                case HKCDL:
                    return "SEPA Dauerauftrag löschen";
                case HKCDN:
                    return "SEPA-Dauerauftrag ändern";
                case HKCMB:
                    return "Bestand terminierter SEPA-Sammelüberweisungen abrufen";
                case HKCME:
                    return "Terminierte SEPA-Sammelüberweisung";
                case HKCML:
                    return "Terminierte SEPA-Sammelüberweisung löschen";
                case HKCUB:
                    // "(noch nicht unterstützt)" is plain text inside the returned string. No
                    // separate value carries it, and GVListe.IsAllowed treats such identifiers
                    // like any other.
                    return "SEPA Bestand Empfängerkonten anfordern (noch nicht unterstützt)";
                case HKCUM:
                    return "SEPA-Überweisung auf ein Empfängerkonto (SEPA-Übertrag)";
                case HKCVB:
                    return "Bestand vorbereiteter SEPA-Überweisungen anzeigen (noch nicht unterstützt)";
                case HKDAB:
                    return "Dauerauftragsbestand abrufen";
                case HKDAE:
                    return "Dauerauftrag einrichten";
                case HKDAL:
                    return "Dauerauftrag löschen";
                case HKDAN:
                    return "Dauerauftrag ändern";
                case HKDBS:
                    return "SEPA-Terminlastschrift-Bestand abrufen";
                case HKDDE:
                    return "SEPA-Dauereinzellastschrift einrichten (noch nicht unterstützt)";
                case HKDDN:
                    return "SEPA-Dauereinzellastschrift ändern (noch nicht unterstützt)";
                case HKDDB:
                    return "SEPA-Dauereinzellastschriftbestand anfordern (noch nicht unterstützt)";
                case HKDDL:
                    return "SEPA-Dauereinzellastschrift löschen (noch nicht unterstützt)";
                case HKDSB:
                    return "Bestand rückgabefähiger SEPA-Lastschriften";
                case HKDSW:
                    return "SEPA-Lastschrift-Widerspruch";
                case HKDMB:
                    return "Bestand SEPA-Sammellastschriften abrufen";
                case HKDMC:
                    return "SEPA-COR1-Sammellastschrift";
                case HKDME:
                    return "SEPA-Basis-Sammellastschrift";
                case HKDML:
                    return "SEPA-Basis-Sammellastschrift löschen";
                case HKDSA:
                    return "SEPA-Basis-Lastschrift ändern";
                case HKDSC:
                    return "SEPA-COR1-Einzellastschrift";
                case HKDSE:
                    return "SEPA-Basis-Lastschrift einreichen";
                case HKDSL:
                    return "SEPA-Basis-Lastschrift löschen";
                // HKEKB, declared next to HKEKA and HKEKP, has no case and gets the fallback text.
                case HKEKA:
                    return "Kontoauszug abholen";
                case HKEKP:
                    return "pdf-Kontoauszug abholen";
                case HKIPM:
                    return "Echtzeit-Sammelüberweisung";
                case HKIPZ:
                    return "Echtzeitüberweisung";
                case HKKAN:
                    return "Neue Kontoumsätze holen";
                case HKKAU:
                    return "Übersicht Kontoauszüge abrufen";
                case HKKAZ:
                    return "Kontoumsätze abrufen";
                case HKKDM:
                    return "Kundenmeldung";
                case HKKIF:
                    return "Konto-Informationen abrufen";
                case HKLAS:
                    return "Einzel-Lastschrift";
                case HKLSW:
                    return "Lastschrift-Widerspruch";
                case HKOAN:
                    return "Orderanzeige anfordern";
                case HKPPD:
                    return "Handy-Karte aufladen";
                case HKPRO:
                    return "Statusprotokoll holen";
                case HKQTG:
                    return "Quittung senden";
                case HKSAL:
                    return "Saldo holen";
                // HKSLA and HKSLE have texts while HKSLB and HKSLL do not. Likewise HKTSE has one
                // while HKTSB and HKTSL fall back.
                case HKSLA:
                    return "Sammel-Lastschrift";
                case HKSLE:
                    return "Terminierte Sammel-Lastschrift";
                case HKSPA:
                    return "SEPA-Kontoverbindung anfordern";
                // Of the identifiers declared at the top with HNHBK, only HKSSP has a case. HKEND,
                // HKIDN, HKSYN, HKVVB, HKISA, HKSAK, HKAZS and HKVIS fall back.
                case HKSSP:
                    return "Schlüsselsperrung";
                case HKSTP:
                    return "Euro-STP-Überweisung";
                case HKSUB:
                    return "Sammel-Überweisung";
                // HKTAN returns only "TAN"; HITAN and HITANS have no case of their own.
                case HKTAN:
                    return "TAN";
                case HKTSE:
                    return "Terminierte Sammel-Überweisung";
                case HKTUA:
                    return "Termin-Überweisung ändern";
                case HKTUB:
                    return "Bestand an Termin-Überweisungen abrufen";
                case HKTUE:
                    return "Termin-Überweisung einrichten";
                case HKTUL:
                    return "Termin-Überweisung löschen";
                case HKUEB:
                    return "Einzel-Überweisung";
                case HKUMB:
                    return "Umbuchung";
                case HKWPD:
                    return "Wertpapier-Depotaufstellung abrufen";
                case HKWPK:
                    return "Wertpapier-Kursabfrage";
                case HKWPO:
                    return "Wertpapierorder";
                case HKWPR:
                    return "Wertpaper-Referenznummern abrufen";
                case HKWPS:
                    return "Orderstreichung";
                case HKWSD:
                    return "Wertpapier-Stammdaten anfordern";
                case HKWSO:
                    return "Orderstatus anfordern";
                case HKZDF:
                    return "Zahlungsverkehrsdatei freigeben";
                case HKZDL:
                    return "Zahlungsverkehrsdatei löschen";

            }
            // Default for any identifier without a case. For example, HKIDN gives "Auftrag:
            // HKIDN", and every HI identifier also ends here. A null Kennung matches no case and
            // gives "Auftrag: ".
            return("Auftrag: " + Kennung);
        }
    }
}
