using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms.DataVisualization.Charting;
using Mibelix.Banco.Charts.Enums;

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Base of all data containers: chart title, diagram type and the yearly values (DataItemYear) of the
    /// yearly diagrams, drawn one point per year (x and axis label = year) in year order.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class DataContainerBase
    {
        public string chartTitle;
        public EnumDiagrammType type;
        List<DataItemYear> _years = new List<DataItemYear>();

        public DataContainerBase(string title, EnumDiagrammType diagrammType)
        {
            chartTitle = title;
            type = diagrammType;
        }

        public void setChartTitle(string title) { chartTitle = title; }

        public DataItemYear createYear(int year) { return new DataItemYear { Year = year }; }

        public void addYear(DataItemYear year) { _years.Add(year); }

        public void addDataPoints2Series(Series s, EnumDataContainerValues valueType)
        {
            _years.Sort();
            foreach (DataItemYear y in _years)
                if (y.contains(valueType))
                    s.Points.Add(new DataPoint(y.Year, y.get(valueType)) { AxisLabel = y.Year.ToString() });
        }
    }

    /// <summary>
    /// A named series of the freely built Banco chart. ColorAsRgb is an ARGB value; int.MinValue means
    /// no colour of its own (the chart picks one).
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class DataItemBancoSeria
    {
        public class BancoDataPoint
        {
            public double xValue;
            public double yValue;
            public string AxisLabel;
            public Color Color = Color.Empty;
        }

        public string SeriaName { get; set; } = "";
        public int ColorAsRgb { get; set; } = int.MinValue;
        public Color Color { get { return ColorAsRgb == int.MinValue ? Color.Empty : Color.FromArgb(ColorAsRgb); } }
        public List<BancoDataPoint> DataPoints { get; } = new List<BancoDataPoint>();

        public void addDataPoint(double x, double y, string axisLabel)
        {
            DataPoints.Add(new BancoDataPoint { xValue = x, yValue = y, AxisLabel = axisLabel });
        }

        public void addDataPointWithColor(double x, double y, string axisLabel, int color)
        {
            DataPoints.Add(new BancoDataPoint { xValue = x, yValue = y, AxisLabel = axisLabel, Color = Color.FromArgb(color) });
        }
    }

    /// <summary>A caller-supplied extra item of DataContainerExtraData.</summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class DataItemExtra
    {
    }

    /// <summary>A numbered variant with its own yearly values.</summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class DataItemVarianteWithYears
    {
        List<DataItemYear> _years = new List<DataItemYear>();
        public int Number { get; set; }
        public string Text { get; set; } = "";
        public void addYear(DataItemYear year) { _years.Add(year); }
        public List<DataItemYear> getYears() { return _years; }
    }

    /// <summary>Yearly gross burden.</summary>
    public class DataContainerBruttobelastung : DataContainerBase
    {
        public DataContainerBruttobelastung() : base("Bruttobelastung", EnumDiagrammType.BruttoBelastung) { }
    }

    /// <summary>Yearly expenses and income of the module B property.</summary>
    public class DataContainerMBAusEin : DataContainerBase
    {
        public DataContainerMBAusEin() : base("Ausgaben und Einnahmen", EnumDiagrammType.ModulBAusgaben2Einnahmen) { }
    }

    /// <summary>Financing building blocks, one piece each.</summary>
    public class DataContainerMBBausteine : DataContainerBase
    {
        List<DataItemPiece> _lst = new List<DataItemPiece>();
        public DataContainerMBBausteine() : base("Finanzierungsbausteine", EnumDiagrammType.ModulBFinanzierungsbausteine) { }
        public List<DataItemPiece> getList() { return _lst; }
    }

    /// <summary>Property value against capital of the investor ("IG"), laid out like the tenant comparison ("KM").</summary>
    public class DataContainerMBIGImmoKap : DataContainerMBKMImmoKap
    {
        public DataContainerMBIGImmoKap()
        {
            type = EnumDiagrammType.ModulBIGImmobilienwert2Kapitalvermoegen;
        }
    }

    /// <summary>
    /// Growth of owner and tenant: each piece gives two columns, x 1 (owner) and x 2 (tenant/investor),
    /// its value in its own group and 0 in the other.
    /// </summary>
    public class DataContainerMBKMZuwachs : DataContainerBase
    {
        List<DataItemPiece> _lst = new List<DataItemPiece>();
        public DataContainerMBKMZuwachs() : base("Zuwachs", EnumDiagrammType.ModulBKMZuwachs) { }
        public List<DataItemPiece> getList() { return _lst; }

        public void addDataPoints2Series(Series s, EnumDataContainerValues valueType)
        {
            DataItemPiece p = _lst.Find(x => x.Text == valueType.ToString());
            double d = p == null ? 0 : p.Value;
            bool bEigentuemer = valueType == EnumDataContainerValues.ZuwachsInsgesamtEigentuemer || valueType == EnumDataContainerValues.ZuwachsJaehrlichEigentuemer;
            s.Points.Add(new DataPoint(1, bEigentuemer ? d : 0));
            s.Points.Add(new DataPoint(2, bEigentuemer ? 0 : d));
        }
    }

    public class DataContainerMBIGZuwachs : DataContainerMBKMZuwachs
    {
        public DataContainerMBIGZuwachs()
        {
            type = EnumDiagrammType.ModulBIGZuwachs;
        }
    }

    /// <summary>The financing blocks of a clipped chart with the colours they were drawn in.</summary>
    public class Fremdmittelbausteine4Clipping
    {
        List<Fremdmittelbaustein4Clipping> _lst = new List<Fremdmittelbaustein4Clipping>();
        public void add(Fremdmittelbaustein4Clipping f) { _lst.Add(f); }
        public List<Fremdmittelbaustein4Clipping> getList() { return _lst; }
    }

    public class Fremdmittelbaustein4Clipping
    {
        public string Bezeichung { get; set; }
        public double Value { get; set; }
        public Color ColorRGB { get; set; }
    }
}
