using Mibelix.Banco.Procs;

namespace Mibelix.Banco.NetClient
{
    /// <summary>Aufträge.Typ: zu senden (Ausgang) oder gesendet</summary>
    public enum AuftragTyp { atOutbox = Auftr.ciAuftrag, atOldBox = Auftr.ciAltAuftrag }

    /// <summary>Status eines Auftrags (Aufträge) bzw. Sammelauftrags (0 = neu, noch nicht gesendet)</summary>
    public enum AuftragStatus { Setup = 0, Fehlerhaft = 3, Erstellt = 4 }

    /// <summary>Vorgemerkte (noch nicht gebuchte) Umsätze in OffeneUmsätze</summary>
    public static class clsUngebuchte
    {
        public const int Typ = 1;
        public enum Status { TempUmsatz = 0 }
    }

    /// <summary>Typen der Tabelle Daten</summary>
    public static class Daten
    {
        public enum DatenTypen { EKAPath = 11 }
    }
}
