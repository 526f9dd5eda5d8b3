using System.Windows;

namespace Mibelix.Banco.WpfControls
{
    public static class Global
    {
        /// <summary>Besitzer der Dialoge (das Hauptfenster).</summary>
        public static Window Owner;
        /// <summary>Weisungsschlüssel 1 bis 4 der Auslandszahlung (Index 0 ungenutzt), gesetzt in frmWeisungen.</summary>
        public static string[] AuslandWeisung = { "", "", "", "", "" };
        public static string AuslandZusatz = "";
    }
}
