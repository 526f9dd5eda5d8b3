namespace Mibelix.Banco.Exe
{
    /// <summary>Werte der Tabellen Zahlungen und Sammelaufträge für wiederkehrende Zahlungen (MultiPay).</summary>
    public static class MibelixDbInfo
    {
        /// <summary>Zahlungen.Typ einer wiederkehrenden Zahlung.</summary>
        public enum eDtType { Gutschrift = 1, Lastschrift = 2 }

        /// <summary>Zahlungen.Flags (wie clsSammel.FLAG_MP_OLD/FLAG_MP_DEL).</summary>
        public enum MultiPayFlags { Historie = 2, Gelöscht = 3 }

        /// <summary>Art des Sammelauftrags für den Sammellauf (frmSammellauf).</summary>
        public enum Sammeltyp { Gutschrift = 1, Lastschrift = 2 }

        /// <summary>Sammelaufträge.Status eines gesendeten und danach gelöschten Auftrags (0 offen, 1 gesendet).</summary>
        public enum SammelAuftragstatus { Gelöscht = 4 }

        /// <summary>Zahlungen.Turnus einer einmaligen Zahlung zu einem Termin.</summary>
        public enum TurnusTyp { EinmaligZeitlichBestimmt = 0 }
    }

    /// <summary>Satzarten in UmsZusatz.</summary>
    public static class MibelixBooker
    {
        public enum MibelixSatzTyp { mibelixSplitBuchung = 1 }
    }
}
