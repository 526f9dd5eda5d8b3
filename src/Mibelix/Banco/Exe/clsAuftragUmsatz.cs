namespace Mibelix.Banco.Exe
{
    /// <summary>Typ- und Statuswerte der Aufträge und Sammelaufträge.</summary>
    public static class clsAuftrag
    {
        /// <summary>Aufträge.Typ 0 = noch zu senden; Sammelaufträge.Typ 10 = bei der Bank geführter Bestand (FrmSammelBestand).</summary>
        public enum eAuftragsTyp { Auftrag = 0, BKK_Auftrag = 10 }

        /// <summary>Sammelaufträge.Status 0 = offen.</summary>
        public enum eStatusArt { Unerledigt = 0 }
    }

    /// <summary>Statuswerte der Umsätze.</summary>
    public static class clsUmsatz
    {
        /// <summary>Umsätze.LeseStatus: 1 = neu (ungelesen), 0 = gelesen.</summary>
        public enum eAnzeigeStatus { Gelesen = 0 }

        /// <summary>Umsätze.Status-Bit für einen bearbeiteten, noch nicht freigegebenen Umsatz.</summary>
        public enum eEditStatus { NotFreigegeben = 16 }
    }
}
