/*
 * Turns financing data into Windows Forms charts, then prints them or renders them to images.
 * ChartHelper wraps the Chart passed to its constructor and changes that chart's series types, 3D
 * setting, colours, labels and legend. It also copies that chart into a second chart for printing,
 * renders any chart to a bitmap and draws a vertical marker line while the chart paints. The
 * DataContainer classes below all derive from DataContainerBase, and each constructor fixes one
 * diagram type. Callers build items or years with the create methods and store them with the add
 * methods; most containers can also fill themselves with random demo data.
 */
namespace Mibelix.Banco.Charts.Classes
{
using World = Mibelix.Banco.Charts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using Mibelix.Banco.Charts.Enums;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using FormWorld = System.Windows.Forms;
/// <summary>
/// Every method except createBitmap and removeAllZusatzInfos works on the chart given to the public
/// constructor. The private parameterless constructor keeps the class from being built without a
/// chart.
/// </summary>
public class ChartHelper
{
    /// <summary>
    /// Icon set on the print preview window by the timer tick; when null, the window keeps its own
    /// icon.
    /// </summary>
    public Icon PrintPreviewIcon { get; set;}
    private ChartHelper()
    {
    }
    public ChartHelper(Chart chart)
    {
        _chart = chart;
    }
    private Chart _chart = null;
    /// <summary>
    /// Timer created by doPrint only for print preview. A new preview replaces the reference with a
    /// new timer.
    /// </summary>
    private Timer _tim = null;
    /// <summary>
    /// Maps one style to a chart type, a 3D flag, a custom property string and a line width, then
    /// gives all four to every series. Styles with no case keep the defaults: Column, 2D, width 1,
    /// no custom properties. CustomProperties is overwritten, not appended, so properties from an
    /// earlier style do not carry over.
    /// </summary>
    public void setChartType(EnumChartStyles chartStyle, EnumDiagrammType diaType)
    {
        String varPropertys = "";
        bool enable3D = false;
        int linewidth = 1;
        SeriesChartType type = SeriesChartType.Column;
        switch (chartStyle)
        {
            case EnumChartStyles.Saeule2D:
                type = SeriesChartType.Column;
                break;
            case EnumChartStyles.Saeule2DGestapelt:
                type = SeriesChartType.StackedColumn;
                break;
            case EnumChartStyles.Saeule2DZylinder:
                type = SeriesChartType.Column;
                varPropertys += "DrawingStyle=Cylinder";
                break;
            case EnumChartStyles.Saeule2DZylinderGestapelt:
            {
                type = SeriesChartType.StackedColumn;
                varPropertys += "DrawingStyle=Cylinder";
                break;
            }
            case EnumChartStyles.Saeule3D:
                type = SeriesChartType.Column;
                enable3D = true;
                break;
            case EnumChartStyles.Saeule3DGestapelt:
                type = SeriesChartType.StackedColumn;
                enable3D = true;
                break;
            case EnumChartStyles.Saeule3DZylinder:
                type = SeriesChartType.Column;
                varPropertys += "DrawingStyle=Cylinder";
                enable3D = true;
                break;
            case EnumChartStyles.Saeule3DZylinderGestapelt:
                type = SeriesChartType.StackedColumn;
                varPropertys += "DrawingStyle=Cylinder";
                enable3D = true;
                break;
            case EnumChartStyles.Balken2D:
                varPropertys += "DrawingStyle=Default";
                type = SeriesChartType.Bar;
                break;
            case EnumChartStyles.Balken2DGestapelt:
                type = SeriesChartType.StackedBar;
                break;
            case EnumChartStyles.Balken2DZylinder:
                type = SeriesChartType.Bar;
                varPropertys += "DrawingStyle=Cylinder";
                break;
            case EnumChartStyles.Balken2DZylinderGestapelt:
            {
                type = SeriesChartType.StackedBar;
                varPropertys += "DrawingStyle=Cylinder";
                break;
            }
            case EnumChartStyles.Balken3D:
                type = SeriesChartType.Bar;
                enable3D = true;
                break;
            case EnumChartStyles.Balken3DGestapelt:
                type = SeriesChartType.StackedBar;
                enable3D = true;
                break;
            case EnumChartStyles.Balken3DZylinder:
                type = SeriesChartType.Bar;
                varPropertys += "DrawingStyle=Cylinder";
                enable3D = true;
                break;
            case EnumChartStyles.Balken3DZylinderGestapelt:
                type = SeriesChartType.StackedBar;
                varPropertys += "DrawingStyle=Cylinder";
                enable3D = true;
                break;
            // 2D line styles draw two pixels wide. Linie2D for ModulBVVNettobelastung is widened
            // to 4, for example. The 3D line cases keep width 1.
            case EnumChartStyles.Linie2D:
                type = SeriesChartType.Line;
                linewidth = 2;
                if (diaType == EnumDiagrammType.ModulBVVNettobelastung)
                {
                    linewidth += 2;
                }
                break;
            case EnumChartStyles.Linie2DWelle:
                type = SeriesChartType.Spline;
                linewidth = 2;
                break;
            case EnumChartStyles.Linie2DTreppe:
                type = SeriesChartType.StepLine;
                linewidth = 2;
                break;
            case EnumChartStyles.Linie3D:
                type = SeriesChartType.Line;
                enable3D = true;
                break;
            case EnumChartStyles.Linie3DWelle:
                type = SeriesChartType.Spline;
                enable3D = true;
                break;
            case EnumChartStyles.Linie3DTreppe:
                type = SeriesChartType.StepLine;
                enable3D = true;
                break;
            case EnumChartStyles.Flaeche2D:
                type = SeriesChartType.Area;
                break;
            case EnumChartStyles.Flaeche2DGestapelt:
                type = SeriesChartType.StackedArea;
                break;
            case EnumChartStyles.Flaeche2DWelle:
                type = SeriesChartType.SplineArea;
                break;
            case EnumChartStyles.Flaeche3D:
                type = SeriesChartType.Area;
                enable3D = true;
                break;
            case EnumChartStyles.Flaeche3DGestapelt:
                type = SeriesChartType.StackedArea;
                enable3D = true;
                break;
            case EnumChartStyles.Flaeche3DWelle:
                type = SeriesChartType.SplineArea;
                enable3D = true;
                break;
            // Pie gets three comma-separated custom properties in a single string, the format the
            // Chart control's CustomProperties expects.
            case EnumChartStyles.TorteExplodierenderKreis:
                type = SeriesChartType.Pie;
                varPropertys += "PieLabelStyle=Outside";
                varPropertys += ", PieDrawingStyle=SoftEdge";
                varPropertys += ", PieLineColor=Black";
                break;
        }
        foreach (Series series in _chart.Series)
        {
            series.ChartType = type;
            series.BorderWidth = linewidth;
            series.CustomProperties = varPropertys;
        }
        // The 3D flag goes on every chart area. Colours are reset last, after the chart type is
        // set.
        this.set3D(enable3D);
        this.checkAlphaValue(chartStyle, diaType);
    }
    public void set3D(bool value)
    {
        foreach (ChartArea area in this._chart.ChartAreas)
        {
            area.Area3DStyle.Enable3D = value;
        }
    }

    /// <summary>
    /// Runs in two passes. First, every diagram type except ModulBVVBarwerte has its series colours
    /// rebuilt from RGB alone, which makes them fully opaque. This clears any transparency left by
    /// an earlier area style. Then the four non-stacked area styles set alpha to 100 out of 255, so
    /// overlapping areas stay visible. Stacked area styles are not in the list and stay opaque.
    /// </summary>
    private void checkAlphaValue(EnumChartStyles chartStyle, EnumDiagrammType diaType)
    {
        if (diaType != EnumDiagrammType.ModulBVVBarwerte)
        {
            foreach (Series s in this._chart.Series)
            {
                s.Color = Color.FromArgb(s.Color.R, s.Color.G, s.Color.B);
            }
        }
        switch (chartStyle)
        {
            case EnumChartStyles.Flaeche2D:
            case EnumChartStyles.Flaeche2DWelle:
            case EnumChartStyles.Flaeche3D:
            case EnumChartStyles.Flaeche3DWelle:
                foreach (Series s in this._chart.Series)
                {
                    s.Color = Color.FromArgb(100, s.Color.R, s.Color.G, s.Color.B);
                }
                break;
        }
    }

    // Legende anpassen
    public Legend initLegend(string name)
    {
        // Builds a table legend docked at the bottom, styled from the first chart area: its Y grid
        // line colour becomes the border and its back colour becomes the background. The chart
        // needs at least one chart area. The legend is returned, not added to the chart.
        Legend legend = new Legend(name);

        legend.BorderColor = _chart.ChartAreas[0].AxisY.MajorGrid.LineColor;
        legend.BackColor = _chart.ChartAreas[0].BackColor;
        legend.BorderWidth = 1;
        legend.BorderDashStyle = ChartDashStyle.Solid;
        legend.LegendStyle = LegendStyle.Table;
        legend.Docking = Docking.Bottom;
        legend.Alignment = StringAlignment.Center;

        return legend;
    }

    // Laberbeschriftung bzw. Wertanzeige ein oder ausschalten
    public void refreshLabels(bool showLabels)
    {

        foreach (Series series in _chart.Series)
        {
            // "#VALY" is the Chart control keyword that shows each point's Y value. An empty
            // string removes the labels.
            series.Label = showLabels ? "#VALY" : "";
        }
    }

    // erzeugt ein Bitmap anhand des Charts
    public Bitmap createBitmap(Chart chart, int dpiX, int dpiY)
    {
        Bitmap bmpImage = null;
        Graphics grapich = null;
        Graphics grapichBmp = null;

        try
        {
            grapich = chart.CreateGraphics();
            // Scales the on-screen size to the target DPI. For a 600-pixel-wide chart on a 96 DPI
            // screen with dpiX 300: 600*300 = 180000, divided by 96 gives 1875 pixels, truncated
            // by the cast. The height uses the same dpiX ratio.
            int w = (int)(chart.Width * dpiX / grapich.DpiX);
            int h = (int)(chart.Height * dpiX / grapich.DpiX);
            bmpImage = new Bitmap(@w, @h, PixelFormat.Format32bppArgb);

            bmpImage.SetResolution(dpiX, dpiY);
            grapichBmp = Graphics.FromImage(bmpImage);
            // PrintPaint draws the whole chart into the bitmap's graphics over the full bitmap
            // rectangle.
            chart.Printing.PrintPaint(grapichBmp, new Rectangle(0, 0, bmpImage.Width, bmpImage.Height));
        }
        catch (Exception e)
        {
            new ErrorHandler(e);
        }
        finally
        {

            // Both Graphics objects are disposed even after a failure; the bitmap itself belongs
            // to the caller.
            if (grapich != null)
            {
                grapich.Dispose();
            }
            if (grapichBmp != null)
            {
                grapichBmp.Dispose();
            }
        }
        return bmpImage;
    }

    /// <summary>
    /// Copies the wrapped chart into chartPrint by serializing all of its content through a memory
    /// stream, so the on-screen chart is left unchanged. The copy is then set up for a landscape
    /// page and printed, or shown in a preview. chartPrint must have at least one chart area after
    /// loading.
    /// </summary>
    public void doPrint(Chart chartPrint, Color colorAxisLine, bool showPrintPreview = false, string chartTitle4Print = null)
    {
        // hier ein Chart erstellen das der zu druckenden Seite auch entspricht

        this._chart.Serializer.Content = SerializationContents.All;

        MemoryStream stream = new MemoryStream();
        // The stream is rewound after saving; otherwise Load would start reading at the end and
        // find nothing.
        this._chart.Serializer.Save( stream);
        stream.Seek(0, SeekOrigin.Begin);

        chartPrint.Serializer.Load( stream);
        stream.Close();
        stream.Dispose();
        stream = null;


        // A non-empty print title replaces all titles loaded from the copy. With null or empty,
        // the copied titles stay.
        if (!string.IsNullOrEmpty(chartTitle4Print))
        {
            chartPrint.Titles.Clear();
            Title title = new Title(chartTitle4Print);
            title.Font = new Font("Arial", 12);
            chartPrint.Titles.Add(title);
        }

        // Removes the custom X axis labels of the first chart area from the copy only.
        removeAllZusatzInfos(chartPrint);
        chartPrint.Size = new Size(2970, 2100); // DIN A4 Querformat
        chartPrint.ChartAreas[0].AxisY.MajorGrid.LineColor = colorAxisLine;
        chartPrint.Printing.PrintDocument.DefaultPageSettings.Landscape = true;
        chartPrint.Printing.PrintDocument.DocumentName = "Banco Grafik";
        // Margins are in hundredths of an inch, so 50 is half an inch on each side.
        chartPrint.Printing.PrintDocument.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(50, 50, 50, 50);

        // Walks the resolutions offered by the wrapped chart's printer settings and applies any
        // match to the print copy's page settings. With several matches, the last one wins.
        foreach (PrinterResolution _reso in _chart.Printing.PrintDocument.PrinterSettings.PrinterResolutions)
        {
            if (_reso.Kind.ToString() == "HIGH")
            {
                chartPrint.Printing.PrintDocument.DefaultPageSettings.PrinterResolution = _reso;
            }
        }

        if (!showPrintPreview)
        {
            // Print(true) first shows the printer selection dialog.
            chartPrint.Printing.Print(true);
        }
        else
        {
            // PrintPreview opens a modal dialog and only returns when that dialog closes. The
            // timer is therefore started before the call, so its ticks can change the dialog while
            // it is open.
            _tim = new Timer();
            _tim.Interval = 500; // 1/2 Sekunde
            _tim.Tick += new EventHandler(_tim_Tick);
            _tim.Start();
            chartPrint.Printing.PrintPreview();
        }
    }

    /// <summary>
    /// Scans the open forms every half second for a print preview dialog. It sets that dialog's
    /// icon, maximizes it and sets its caption, then stops the timer. If no preview dialog is open
    /// yet, the timer keeps running and tries again on the next tick.
    /// </summary>
    private void _tim_Tick(object sender, EventArgs e)
    {
        foreach (FormWorld::Form form in Application.OpenForms)
        {
            if (form is FormWorld::PrintPreviewDialog)
            {
                if (PrintPreviewIcon != null)
                {
                    form.Icon = PrintPreviewIcon;
                }
                form.WindowState = FormWindowState.Maximized;
                form.Text = "MIBELIX BANCO - Seitenansicht";
                _tim.Stop();
            }
        }
    }

    /// <summary>
    /// Clears only the custom X axis labels of the first chart area. The chart must have at least
    /// one chart area.
    /// </summary>
    public void removeAllZusatzInfos(Chart myChart)
    {
        myChart.ChartAreas[0].AxisX.CustomLabels.Clear();
    }


    /// <summary>
    /// Draws a vertical line at a year-and-month position on the X axis, from the Y axis maximum
    /// down to Y = 0. It is meant to run during the chart's paint event. Any exception is swallowed
    /// and nothing is drawn. That includes no point with XValue equal to endeZibiJahr, which leaves
    /// singlePoint null, and a chart with no series.
    /// </summary>
    public  void doPostPaint(int endeZibiJahr, int endeZibiMonat, ChartPaintEventArgs e, Pen pen)
    {
        try
        {

            // Two points are needed, because the width of one year is taken as the X distance
            // between the first two points.
            if (this._chart.Series[0].Points.Count <= 1)
            {
                return;
            }

            //ID für ChartArea

            ChartArea CA = this._chart.ChartAreas[0];

            Graphics g = e.ChartGraphics.Graphics;

         
            DataPoint singlePoint = null;
            // Exact match on the X value: the year must be an X value of the first series.
            foreach (DataPoint dp in this._chart.Series[0].Points)
            {
                if (dp.XValue == endeZibiJahr)
                {
                    singlePoint = dp;
                    break;
                }
            }
            // GetPositionFromAxis returns a position relative to the chart, from 0 to 100, not
            // pixels. The later steps work in those units until GetAbsolutePoint converts them.
            var xValue = (float)e.ChartGraphics.GetPositionFromAxis(CA.Name, AxisName.X, singlePoint.XValue);
            var yValue = (float)e.ChartGraphics.GetPositionFromAxis(CA.Name, AxisName.Y, singlePoint.YValues[0]);

            // Breite eines Chart-Kästchens feststellen
            float chartKaestchenBreite = (float) e.ChartGraphics.GetPositionFromAxis(CA.Name, AxisName.X, this._chart.Series[0].Points[1].XValue);
            // This assumes evenly spaced yearly points: the first two points fix one year's width
            // for the whole axis.
            chartKaestchenBreite -= (float)e.ChartGraphics.GetPositionFromAxis(CA.Name, AxisName.X, this._chart.Series[0].Points[0].XValue);

            // One twelfth of a year's width per month. Example: points at 10 and 16 give a width
            // of 6, so 0.5 per month. With endeZibiMonat 4 the line moves 2 units right of the
            // year's position.
            float monatsAnteil = (float)chartKaestchenBreite / (float)12;

            // auf den Rechteckwert rechnen
            xValue += monatsAnteil * endeZibiMonat;

            // The top end sits at the Y axis maximum and the bottom end at value 0, so the line
            // spans the plot from 0 upward.
            PointF rectpos = new PointF(xValue, (float)e.ChartGraphics.GetPositionFromAxis(CA.Name, AxisName.Y, (float)this._chart.ChartAreas[0].AxisY.Maximum));
            PointF rectposBottom = new PointF(xValue, (float)e.ChartGraphics.GetPositionFromAxis(CA.Name, AxisName.Y, 0));

            // Converts relative positions to pixel coordinates, which Graphics.DrawLine expects.
            rectpos = e.ChartGraphics.GetAbsolutePoint(rectpos);
            rectposBottom = e.ChartGraphics.GetAbsolutePoint(rectposBottom);

            // obere und untere Linie
            g.DrawLine(pen, rectpos, rectposBottom);
        }
        catch (Exception )
        {
        }
    }

}
}
namespace Mibelix.Banco.Charts.Classes
{
using World = Mibelix.Banco.Charts;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Mibelix.Banco.Charts.Interfaces;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using DrawWorld = System.Drawing;
using Point = System.Drawing.Point;

/// <summary>
/// ClassInterfaceType.None generates no class interface for COM, so COM callers reach this class
/// only through IDataContainerBanco. The same attribute is used on each container below.
/// </summary>
[ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
public class DataContainerBanco : DataContainerBase, IDataContainerBanco
{
    
    /// <summary>
    /// Series in the order they were added. Serias returns this same list, so changes made by
    /// callers show up here.
    /// </summary>
    private List<DataItemBancoSeria> _lstSerias = new List<DataItemBancoSeria>();
    private String _chartTitle = "";

    public List<DataItemBancoSeria> Serias
    {
        get { return _lstSerias; }
    }

    public String ChartTitle
    {
        get
        {
            return _chartTitle;
        }
        set
        {
            _chartTitle = value;
            // The setter both stores the title and passes it to setChartTitle. The constructor
            // that takes a title gives it to the base class instead and leaves _chartTitle empty.
            this.setChartTitle(_chartTitle);
        }
    }

    public DataContainerBanco()
        : base("", World.Enums.EnumDiagrammType.Banco)
    {
    }

    public DataContainerBanco(string chartTitle)
        : base(chartTitle, World.Enums.EnumDiagrammType.Banco)
    {
    }

    /// <summary>
    /// Only builds the series; it is not stored until addDataSeria is called.
    /// </summary>
    public DataItemBancoSeria createDataSeria(string name, int color)
    {

        DataItemBancoSeria ds1 = new DataItemBancoSeria();
        ds1.SeriaName = name;
        ds1.ColorAsRgb = color;
        return ds1;
    }

    public DataItemBancoSeria createDataSeriaWithoutColor(string name)
    {

        DataItemBancoSeria ds1 = new DataItemBancoSeria();
        ds1.SeriaName = name;
        // Stores int.MinValue in place of a caller-given colour value.
        ds1.ColorAsRgb = int.MinValue;
        return ds1;
    }
        
    /// <summary>
    /// Keeps series names unique by appending spaces to the passed object's own name. Example: with
    /// "A" and "A " already stored, a new "A" becomes "A  ". The comparison is case-sensitive.
    /// </summary>
    public void addDataSeria(DataItemBancoSeria seria)
    {
        while (containsSeriaName(seria))
        {
            seria.SeriaName += " ";
        }
        _lstSerias.Add(seria);
    }
    
    /// <summary>
    /// Copies each stored point into the chart series as an X/Y point with its axis label. A point
    /// colour is set only when it is not Color.Empty, so points without one take the series colour.
    /// </summary>
    public void addDataPoints2Series(Series s, DataItemBancoSeria ds)
    {
        foreach (DataItemBancoSeria.BancoDataPoint bancodp in ds.DataPoints)
        {

            DataPoint d1 = new DataPoint(bancodp.xValue, bancodp.yValue);
            d1.AxisLabel = bancodp.AxisLabel;
            if (!bancodp.Color.Equals(DrawWorld.Color.Empty))
            {
                d1.Color = bancodp.Color;
            }

            s.Points.Add(d1);
        }
    }

    /// <summary>
    /// Ordinal, case-sensitive name comparison over the series already added.
    /// </summary>
    private bool containsSeriaName(DataItemBancoSeria seria)
    {
        foreach (DataItemBancoSeria ds in _lstSerias)
        {
            if (ds.SeriaName.Equals(seria.SeriaName))
            {
                return true;
            }
        }

        return false;
    }
}
}
namespace Mibelix.Banco.Charts.Classes
{
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

[ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
public class DataContainerExtraData : DataContainerBase, IDataContainerExtraData
{
    /// <summary>
    /// Items in the order added; getList hands out this list itself, not a copy.
    /// </summary>
    private List<DataItemExtra> _lst = new List<DataItemExtra>();

    public DataContainerExtraData()
        : base("ExtraData",EnumDiagrammType.Extern_ExtraData)
    {

    }

    public DataItemExtra createExtraData()
    {
        return new DataItemExtra();
    }

    public void addExtraData(DataItemExtra obj)
    {
        _lst.Add(obj);
    }

    public List<DataItemExtra> getList()
    {
        return _lst;
    }
}
}
namespace Mibelix.Banco.Charts.Classes
{
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

[ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
public class DataContainerFremdmittelRiester : DataContainerBase, IDataContainerFremdmittelRiester
{
    private string _fremdmittel = "";

    /// <summary>
    /// Setting Fremdmittel also makes it the chart title through setChartTitle.
    /// </summary>
    public string Fremdmittel {
        get { return _fremdmittel; }
        set {
            _fremdmittel = value;
            this.setChartTitle(_fremdmittel);
    } }

    public Guid ID { get; set; }

    /// <summary>
    /// Each instance gets a new Guid when it is built.
    /// </summary>
    public DataContainerFremdmittelRiester()
        : base("", EnumDiagrammType.FremdmittelRiester)
    {
        this.ID = Guid.NewGuid();
    }

    public bool HasRiester { get; set; }

    public bool HasBaukindergeld { get; set;}

    /// <summary>
    /// The suffix depends on the two flags. With both set, the result is "Zulagen jährlich
    /// (Wohnriester/Baukindergeld)", with two spaces because the base text ends in a space and the
    /// suffix starts with one. With neither set, only the base text is returned.
    /// </summary>
    public string composeZulagenChartLegende()
        {
            string headerText = "Zulagen jährlich ";
            if (HasRiester && HasBaukindergeld)
            {
                headerText += " (Wohnriester/Baukindergeld)";
            }
            else if (HasRiester)
            {
                headerText += " (Wohnriester)";
            }
            else if (HasBaukindergeld)
            {
                headerText += " (Baukindergeld)";
            }
            return headerText;
        }

    public bool HasZulagen {
        get { return (HasBaukindergeld || HasRiester); }
        // The setter does nothing; the value always follows the two flags.
        private set {} }

    /// <summary>
    /// Adds count years starting at startYear, each with random Zinsen, Tilgung and Zulagen values
    /// from 100 to 499999. Random.Next excludes the upper bound. Both flags are then set.
    /// </summary>
    public void createRandom(int startYear, int count)
    {
        Random zufall = new Random();
        for (int y = startYear; y < startYear + count; y++)
        {
            DataItemYear year = createYear(y);
            year.add(EnumDataContainerValues.Zinsen, zufall.Next(100, 500000));
            year.add(EnumDataContainerValues.Tilgung, zufall.Next(100, 500000));
            year.add(EnumDataContainerValues.Zulagen, zufall.Next(100, 500000));
            addYear(year);
        }
        this.HasBaukindergeld = true;
        this.HasRiester = true;
    }

    public String ChartTitel
    {
        // Reads and writes the base field directly, without the setChartTitle call that the
        // Fremdmittel setter makes.
        get { return base.chartTitle; }
        set { base.chartTitle = value; }
    }
}
}
namespace Mibelix.Banco.Charts.Classes
{
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

[ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
public class DataContainerMBRiesterLaufzeit : DataContainerBase, IDataContainerMBRiesterLaufzeit
{
    private String _darlehensBezeichnung = "";
    private const String CHART_TITLE = "Laufzeitverkürzung durch Zulagen";
    public DataContainerMBRiesterLaufzeit()
        : base(DataContainerMBRiesterLaufzeit.CHART_TITLE, EnumDiagrammType.ModulBRiesterLaufzeit)
    {
    }

    /// <summary>
    /// An empty or null loan name leaves the plain constant as the title. Otherwise the name is
    /// added in parentheses after three spaces, for example "Laufzeitverkürzung durch Zulagen
    /// (Darlehen A)".
    /// </summary>
    public String Darlehensbezeichnung
    {
        get { return _darlehensBezeichnung; }
        set { 
            _darlehensBezeichnung = value;
            if (String.IsNullOrEmpty(_darlehensBezeichnung))
            {
                base.chartTitle = CHART_TITLE;
            }
            else {
                base.chartTitle = CHART_TITLE + "   (" + _darlehensBezeichnung + ")";
            }
        }
    }

    public bool HasRiester { get; set; }

    public bool HasBaukindergeld { get; set;}

    /// <summary>
    /// Unlike the other containers, this legend text starts with a single space. It is just " "
    /// when neither flag is set.
    /// </summary>
    public string composeZulagenChartLegende()
    {
        string headerText = " ";
        if (HasRiester && HasBaukindergeld)
        {
            headerText += " (Wohnriester/Baukindergeld)";
        }
        else if (HasRiester)
        {
            headerText += " (Wohnriester)";
        }
        else if (HasBaukindergeld)
        {
            headerText += " (Baukindergeld)";
        }
        return headerText;
    }

    public bool HasZulagen {
        get { return (HasBaukindergeld || HasRiester); }
        private set {} }

    /// <summary>
    /// Makes a falling demo residual debt, one step per year, with the with-allowances value always
    /// one below the without value. Example: count 3 gives the pairs (2,3), (1,2), (0,1).
    /// </summary>
    public void createRandom(int startYear, int count)
    {
        int restschuld = count;
        for (int y = startYear; y < startYear + count; y++)
        {
            DataItemYear year = createYear(y);
            year.add(EnumDataContainerValues.RestschuldMitZulagen, restschuld - 1);
            year.add(EnumDataContainerValues.RestschuldOhneZulagen, restschuld);
            addYear(year);

            restschuld--;
        }
        // The demo shows Baukindergeld only, so HasZulagen is true and the legend reads "
        // (Baukindergeld)".
        this.HasBaukindergeld = true;
        this.HasRiester = false;
    }

    public String ChartTitel
    {
        get { return base.chartTitle; }
        set { base.chartTitle = value; }
    }
}
}
namespace Mibelix.Banco.Charts.Classes
{
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

[ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
public class DataContainerMBRiesterZinsTilgungGesamtbelastung : DataContainerBase, IDataContainerMBRiesterZinsTilgungGesamtbelastung
{
    public DataContainerMBRiesterZinsTilgungGesamtbelastung()
        : base("Jährliche Gesamtbelastung, Zins-/Tilgungsanteil", EnumDiagrammType.ModulBRiester2Zins2Tilgung2Gesamtbelastung)
    {
    }

    public bool HasRiester { get; set; }

    public bool HasBaukindergeld { get; set; }

    /// <summary>
    /// Adds "und Ihre Zulagen" when either flag is set; without flags the text keeps its trailing
    /// space.
    /// </summary>
    public String composeChartTitle()
    {
        string headerText = "Jährliche Gesamtbelastung, Zins-/Tilgungsanteil ";
        if (HasRiester || HasBaukindergeld)
        {
            headerText += "und Ihre Zulagen";
        }
        return headerText;
    }

    public string composeZulagenChartLegende()
    {
        string headerText = "Zulagen jährlich ";
        if (HasRiester && HasBaukindergeld)
        {
            headerText += " (Wohnriester/Baukindergeld)";
        }
        else if (HasRiester)
        {
            headerText += " (Wohnriester)";
        }
        else if (HasBaukindergeld)
        {
            headerText += " (Baukindergeld)";
        }
        return headerText;
    }

    /// <summary>
    /// Four random values from 100 to 499999 per year, independent of each other, so the demo
    /// Gesamtbelastung is not the sum of its parts.
    /// </summary>
    public void createRandom(int startYear, int count)
    {
        Random zufall = new Random();
        for (int y = startYear; y < startYear + count; y++)
        {
            DataItemYear year = createYear(y);
            year.add(EnumDataContainerValues.Zulagen, zufall.Next(100, 500000));
            year.add(EnumDataContainerValues.Zinsen, zufall.Next(100, 500000));
            year.add(EnumDataContainerValues.Tilgung, zufall.Next(100, 500000));
            year.add(EnumDataContainerValues.Gesamtbelastung, zufall.Next(100, 500000));
            addYear(year);
        }
        this.HasRiester = true;
        this.HasBaukindergeld = true;
    }

    public String ChartTitel
    {
        get { return base.chartTitle; }
        set { base.chartTitle = value; }
    }

}
}
namespace Mibelix.Banco.Charts.Classes
{
using Point = System.Drawing.Point;
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms.DataVisualization.Charting;

[ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
public class DataContainerMBVVNettobelastung : DataContainerBase, IDataContainerMBVVNettobelastung
{
    public DataContainerMBVVNettobelastung()
        : base("Nettobelastung", EnumDiagrammType.ModulBVVNettobelastung)
    {
    }

    /// <summary>
    /// Variants in the order added; getList returns this list itself.
    /// </summary>
    private List<DataItemVarianteWithYears> _lst = new List<DataItemVarianteWithYears>();

    public DataItemVarianteWithYears createVariante(int number, string text)
    {
        DataItemVarianteWithYears v = new DataItemVarianteWithYears();
        v.Number = number;
        v.Text = text;
        return v;
    }

    public void addVariante(DataItemVarianteWithYears dc)
    {
        _lst.Add(dc);
    }

    public List<DataItemVarianteWithYears> getList()
    {
        return _lst;
    }

    /// <summary>
    /// Builds a bare year with only Year set; values are added afterwards through add.
    /// </summary>
    public DataItemYear createYear(int year)
    {
        DataItemYear y = new DataItemYear();
        y.Year = year;
        return y;
    }

    /// <summary>
    /// Sorts the list that getYears returns, using DataItemYear's default ordering, then adds one
    /// point per entry. X is the year, Y is the value of the given type, and the label is the year
    /// as text. The sort changes the order held by the variant.
    /// </summary>
    public void addDataPoints2Series(Series s, EnumDataContainerValues type, DataItemVarianteWithYears item)
    {
        item.getYears().Sort();

        for (int pos = 0; pos < item.getYears().Count; pos++)
        {
            DataItemYear yValue = item.getYears()[pos];

            DataPoint d1 = new DataPoint(yValue.Year, yValue.get(type));
            d1.AxisLabel = yValue.Year.ToString();
            s.Points.Add(d1);
        }
    }

    /// <summary>
    /// Numbers the variants from 1 and names each one "Variantenbezeichnung n". Each variant gets
    /// count years of random Nettobelastung from 0 to 6999.
    /// </summary>
    public void createRandom(int startYear, int count, int countVarianten)
    {
        Random zufall = new Random();
        for (int varianten = 0; varianten < countVarianten; varianten++)
        {
            DataItemVarianteWithYears v = createVariante(varianten + 1, "Variantenbezeichnung " + (varianten + 1).ToString());
            for (int y = startYear; y < startYear + count; y++)
            {
                DataItemYear year = createYear(y);
                year.add(EnumDataContainerValues.Nettobelastung, zufall.Next(0, 7000));
                v.addYear(year);
            }
            addVariante(v);
        }
    }

    public String ChartTitel
    {
        get { return base.chartTitle; }
        set { base.chartTitle = value; }
    }

}
}
namespace Mibelix.Banco.Charts.Classes
{
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

[ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
public class DataContainerMBRestschuldZibi : DataContainerBase, IDataContainerMBRestschuldZibi
{
    public DataContainerMBRestschuldZibi() : base ("Entwicklung der Restschuld bis Darlehensende" , EnumDiagrammType.ModulBRestschuldZibi)
    {
    }

    /// <summary>
    /// Year and month of the end of the interest-fixing period. Both are plain settable values with
    /// no range check here.
    /// </summary>
    public int EndeZibiJahr { get; set; }

    public int EndeZibiMonat { get; set; }

    /// <summary>
    /// Adds count years, each with a random Restschuld from 100 to 19999.
    /// </summary>
    public void createRandom(int startYear, int count)
    {
        Random zufall = new Random();
        for (int y = startYear; y < startYear + count; y++)
        {
            DataItemYear year = createYear(y);
            year.add(EnumDataContainerValues.Restschuld, zufall.Next(100, 20000));
            addYear(year);
        }
    }

    public String ChartTitel
    {
        get { return base.chartTitle; }
        set { base.chartTitle = value; }
    }
}
}
