namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Typ der Einträge in Bestand, die BanCo selbst verwaltet (Status 8 = manuell, Typ ab 32 = Planung).
    /// </summary>
    public enum mibelixBsTyp
    {
        btypManSingleCredit = 8,
        btypSingleCredit = 9,
        btypManSingleDebit = 12,
        btypSingleDebit = 13,
        btypManSepaDebit = 14,
        btypSepaDebit = 15,
        btypEuLaendCredit = 18,
        btypEuLaendDebit = 19,
        btypSammelCredit = 20,
        btypSammelDebit = 21,
        btypPlanSepaCredit = 40,
        btypPlanSepaDebit = 48
    }

    /// <summary>
    /// Bestand-Typen der Bankaufträge (wie 027 sie schreibt: 6 SEPA-Dauerauftrag, 4 SEPA-Terminüberweisung)
    /// und Empfänger-Typ 10 (Auslandsempfänger). Konstanten, da sie mit GetLong verglichen werden.
    /// </summary>
    public static class mibelixDBestandAuftrag
    {
        public const int ubauftrag = 4;
        public const int suebauftrag = 6;
        public const int ausueber = 10;
        public const int sepadc = 16;
        public const int sepalastschrift = 17;
    }

    /// <summary>Status in Umsätze: neu beim letzten Senden geholt bzw. schon gesehen.</summary>
    public enum mibelixUmsatzStatus
    {
        OldSendUms = 0,
        NewSendUms = 1
    }

    /// <summary>Typ in Daten für die Zeit des letzten Abrufs je Konto.</summary>
    public enum mibelixDaten
    {
        LetzterAbruf = 12
    }

    /// <summary>Status der Sammelaufträge (0 = neu, noch nicht gesendet).</summary>
    public enum mibelixAuftragStatus
    {
        NichtGesendet = 0
    }

    /// <summary>Status eines Umsatzes, den BanCo selbst gebucht hat.</summary>
    public enum mibelixBuchungsStatus
    {
        Offline = 8
    }

    /// <summary>Bestand-Typ der geplanten Eingänge.</summary>
    public enum mibelixBestandsTyp
    {
        Income = 32
    }
}
