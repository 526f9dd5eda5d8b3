namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Eingaben eines Zahlformulars, das ohne Speichern verlassen wurde; das nächste leere Formular übernimmt sie.
    /// </summary>
    public static class clsOffeneZahlung
    {
        public static bool SaveByUnload = true;
        public static string Betrag = "";
        public static string Name = "";
        public static string Vwz = "";
        public static string Konto = "";
        public static string BLZ = "";
        public static int KatID;
        public static string MandatsRef = "";

        public static void Clear()
        {
            Betrag = Name = Vwz = Konto = BLZ = MandatsRef = "";
            KatID = 0;
        }
    }
}
