namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Typen der Einträge in der Tabelle Daten, die das Programm selbst schreibt.
    /// </summary>
    public static class clsTexte
    {
        public enum eTypText
        {
            BkMsg = 4,       // Bankmeldungen (KIM, Flag 0 = ungelesen)
            Einstell = 11,   // Pfad der Kontoauszüge (liest auch 027 clsResult.AuszugRootLesen)
            PruefEMail = 15  // E-Mail-Adresse der Registrierung (14 = Gläubiger-IDs)
        }
    }

    /// <summary>Typen in Daten für Depotdaten.</summary>
    public static class clsDaten
    {
        public enum DatenTyp
        {
            DepotSaldo = 21,
            ArchivText = 99     // Inhaltsangabe eines Archivs (001 Archives)
        }
    }

    /// <summary>Typ der Zusatzzeilen in UmsZusatz.</summary>
    public static class clsSplit
    {
        public enum splitTyp
        {
            Buchung = 1
        }
    }
}
