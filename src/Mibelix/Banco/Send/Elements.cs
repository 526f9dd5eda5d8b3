/*
 * Collects text constants as public static string fields of one static class, in two groups marked
 * by the EL_ and SE_ prefixes. Each field holds a fixed text that callers can use in place of
 * repeating the literal. The class has no methods, only these values.
 */
namespace Mibelix.Banco.Send
{
    static class Elements
    {
        /// <summary>
        /// These are plain static fields, neither const nor readonly, whose values come from these
        /// initializers. A field name often shortens its text, so go by the string and not by the
        /// name.
        /// </summary>
        public static string EL_Aenderbar = "Aenderbar";
        public static string EL_AnzahlVerbrauchterTANsProListe = "AnzahlVerbrauchterTANsProListe";
        public static string EL_Aufsetzpunkt = "Aufsetzpunkt";
        /// <summary>
        /// Name and value differ here: EL_Auftragsid holds the full word Auftragsidentifikation.
        /// EL_KontoverbKunde and EL_Zustandskennz likewise hold longer texts than their names show.
        /// </summary>
        public static string EL_Auftragsid = "Auftragsidentifikation";
        public static string EL_Betrag = "Betrag";
        public static string EL_BetragVerfuegbar = "BetragVerfuegbar";
        public static string EL_Boersenplatz = "Boersenplatz";
        public static string EL_Buchungszeitpunkt = "Buchungszeitpunkt";
        public static string EL_Depot = "Depot";
        public static string EL_Erstellungsdatum = "Erstellungsdatum";
        public static string EL_Jahreshoch = "Jahreshoch";
        public static string EL_Kassakurs = "Kassakurs";
        public static string EL_Konto = "Konto";
        public static string EL_KontoverbKunde = "KontoverbindungKunde";
        public static string EL_Kreditlinie = "Kreditlinie";
        public static string EL_Letzterkurs = "Letzterkurs";
        public static string EL_NameAuftraggeberEins = "NameAuftraggeberEins";
        public static string EL_Nummer = "Nummer";
        public static string EL_Order = "Order";
        public static string EL_Ordernummer = "Ordernummer";
        public static string EL_Primanota = "Primanota";
        public static string EL_Providermerkmale = "Providermerkmale";
        public static string EL_Saldo = "Saldo";
        public static string EL_SaldoVorgemerkt = "SaldoVorgemerkt";
        public static string EL_Status = "Status";
        public static string EL_TANEinsatzoption = "TANEinsatzoption";
        public static string EL_TANInformation = "TANInformation";
        public static string EL_TANMediumListe = "TANMediumListe";
        public static string EL_TANListennummer = "TANListennummer";
        public static string EL_Verwendungszweck = "Verwendungszweck";
        public static string EL_Weitereinfo = "Weitereinfo";
        public static string EL_Widerrufen = "Widerrufen";
        public static string EL_WPBezeichnung = "WPBezeichnung";
        public static string EL_WPArt = "WPArt";
        public static string EL_WPArttext = "WPArttext";
        public static string EL_WPReferenz = "WPReferenz";
        public static string EL_Zustandskennz = "Zustandskennzeichen";

        /// <summary>
        /// The SE_ group repeats some texts of the EL_ group, so comparing strings cannot tell
        /// which group a value came from.
        /// </summary>
        public static string SE_AnzahlFreieTANs = "AnzahlFreieTANs";
        public static string SE_Art = "Art";
        public static string SE_Betragswahl = "Betragswahl";
        public static string SE_BIC = "BIC";
        public static string SE_BLZ = "BLZ";
        /// <summary>
        /// Same text as EL_Boersenplatz. SE_Status below also equals EL_Status.
        /// </summary>
        public static string SE_Boersenplatz = "Boersenplatz";
        public static string SE_Code = "Code";
        public static string SE_Datum = "Datum";
        public static string SE_GueltigAb = "GueltigAb";
        public static string SE_GueltigBis = "GueltigBis";
        public static string SE_IBAN = "IBAN";
        /// <summary>
        /// The value is spelled Kartennummer with a lower-case n, unlike the field name, which
        /// matters for case-sensitive comparisons.
        /// </summary>
        public static string SE_KartenNummer = "Kartennummer";
        public static string SE_Kontonummer = "Kontonummer";
        public static string SE_Kurs = "Kurs";
        public static string SE_Ladebetraege = "Ladebetraege";
        public static string SE_Laenderkennz = "Laenderkennz";
        public static string SE_Maximal = "Maximal";
        public static string SE_Minimal = "Minimal";
        public static string SE_Name = "Name";
        public static string SE_Produktname = "Produktname";
        public static string SE_Provider = "Provider";
        public static string SE_Shkennz = "Shkennz";
        public static string SE_Status = "Status";
        /// <summary>
        /// Holds the same text as EL_TANListennummer, even though the name is shortened.
        /// </summary>
        public static string SE_TANListennr = "TANListennummer";
        public static string SE_TANMediumBez = "TANMediumBez";
        public static string SE_TANMediumKlasse = "TANMediumKlasse";
        public static string SE_Wert = "Wert";
        public static string SE_Waehrung = "Waehrung";
        public static string SE_Uhrzeit = "Uhrzeit";
        public static string SE_Unterkonto = "Unterkonto";
        public static string SE_Verbrauchskennzeichen = "Verbrauchskennzeichen";
        public static string SE_Zeile = "Zeile";
        public static string SE_Zeit = "Zeit";

    }
}
