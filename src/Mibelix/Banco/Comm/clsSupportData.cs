namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Daten einer Support-Übermittlung (AKSPT: Datei, AKLOG: Sendeprotokoll).
    /// </summary>
    public class clsSupportData
    {
        public string Datum = "";
        public string Zeit = "";
        public string Text = "";
        public string DateiName = "";
        public string Inhalt = "";
    }
}
