namespace Mibelix.Banco.Auswertung
{
    /// <summary>A column of the table offered for the comparison chart: its header text and column index.</summary>
    public class clsChartIntervals
    {
        public string Interval { get; set; }
        public int Index { get; set; }
    }

    /// <summary>A chart type of the type box: its name and the UCBanco7Chart.ChartTypeAsInt value.</summary>
    public class clsChartType
    {
        public string Type { get; set; }
        public int ID { get; set; }
    }

    /// <summary>An account chosen for the evaluation.</summary>
    public class clsKonto
    {
        public int KontoID { get; set; }
        public string Kontoname { get; set; }
        public string Saldo { get; set; }
        public string Waehrung { get; set; } = "";
    }
}
