/*
 * Data holder for a single depot entry: security name, identifiers, quantity, prices, date and
 * time, currency, order number and kind. Every value is kept as an unparsed string.
 */
namespace Mibelix.Banco.Import
{
    public class Depot
    {
        #region Properties

        public string WPName { get; set; }
        public string WKN { get; set; }
        public string ISIN { get; set; }
        public string Boerse { get; set; }
        public string Anzahl { get; set; }
        public string Einheit { get; set; }
        public string KaufKurs { get; set; }
        public string Kurs { get; set; }
        public string Datum { get; set; }
        public string Uhrzeit { get; set; }
        public string DatumZeit { get; set; }
        public string Währung { get; set; }
        public string OrderNr { get; set; }
        public string Art { get; set; }
        #endregion
    }
}
