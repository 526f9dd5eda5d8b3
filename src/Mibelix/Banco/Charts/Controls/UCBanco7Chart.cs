using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Enums;
using Microsoft.VisualBasic;

namespace Mibelix.Banco.Charts.Controls
{
    // Sets this ClassInterface to "None" so that c++ application can use early Binding on AxLib. 
    [ClassInterface(ClassInterfaceType.None)]

    // A class must select one interface to be its default interface by applying a DefaultInterface attribute.
    // The default interface will be exposed as the corresponding type library's default interface. If the 
    // ClassInterface for the class is not set to ClassInterfaceType .none and a default interface has been explicitly 
    // specified, then the default interface will be the system-generated class interface. If the class interface 
    // has been initialized to ClassInterfaceType.none then the default interface is determined by the following 
    // rules: If one interface is specified, it will be the default. 
    // If more than one interfaces are specified, the first listed gets default. 
    // If no interface is specified, the first derived implemented interface will be the default interface in the type library. 
    // If the class explicitly implements no interface, then the first implicitly implemented interface will be the default interface in the type library.
    // If the class uses ClassInterfaceType.AutoDual, the class interface becomes the default interface. This interface is not visible in the class's metadata.


    // Generates the Guid for this Class. Explicitly giving the Guid using this Attribute, 
    // allows us to change the functionalities of the class without changing the Guid. 
    // If we don't give Guid explicitly then Guid changes for every build. This would also mean that any code 
    // that uses this will also have to be rebuilt in some cases.
    [Guid("1637CB9A-1D98-4B62-B734-5A482B576534")]
    [ProgId("BancoChart.MyUC7")]

    // An interface that will hold the Events that the COM client can Handle. The members of this interface will be exposed 
    // as COM events. The members of the specified interface type will be exposed as the source interface in the Interface 
    // Definition Language (IDL)
    [ComSourceInterfaces(typeof(__UCBanco7Chart))]

    [ComClass(UCBanco7Chart.ClassId, UCBanco7Chart.InterfaceId, UCBanco7Chart.EventsId)]

    // class must inherit the base class UserControl, since I am implementing UserControl.
    public class UCBanco7Chart : UserControl, _UCBanco7Chart
    {
        #region COM registration

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComRegisterFunction]
        private static void Register(Type t)
        {
            // Called by COM registration (for example regasm) with this control's type.
            ComRegistration.RegisterControl(t);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComUnregisterFunction]
        private static void Unregister(Type t)
        {
            ComRegistration.UnregisterControl(t);
        }

        #endregion COM registration

        #region public properties

        public int BackgroundColorAreaAsRgb
        {
            get
            {
                // OLE colors are 0x00BBGGRR. Red gives 255, and blue gives 0xFF0000 = 16711680.
                return ColorTranslator.ToOle(_colorAreaBackground);
            }
            set
            {
                // FromOle(255) gives red. Values outside 0x00BBGGRR are read by ColorTranslator's
                // OLE rules.
                _colorAreaBackground = ColorTranslator.FromOle(value);

                chart.ChartAreas[0].BackColor = _colorAreaBackground;
                foreach (var aLegend in chart.Legends)
                {
                    aLegend.BackColor = _colorAreaBackground;
                }
            }
        }

        public int ColorAreaLinesAsRgb
        {
            get
            {
                return ColorTranslator.ToOle(_colorAreaLines);
            }
            set
            {
                _colorAreaLines = ColorTranslator.FromOle(value);
                chart.ChartAreas[0].AxisY.MajorGrid.LineColor = _colorAreaLines;

                foreach (var aLegend in chart.Legends)
                {
                    aLegend.BorderColor = _colorAreaLines;
                }
            }
        }

        public int ColorAxisLinesAsRgb
        {
            get
            {
                return ColorTranslator.ToOle(_colorAxisLines);
            }
            set
            {
                _colorAxisLines = ColorTranslator.FromOle(value);

                chart.ChartAreas[0].AxisY.LineColor = _colorAxisLines;
                chart.ChartAreas[0].AxisX.LineColor = _colorAxisLines;
            }
        }

        #region ChartStyle

        public int ChartTypeAsInt
        {
            get
            {
                return (int)_chartStyle;
            }
            set
            {
                // The cast accepts any int, including one with no EnumChartStyles member.
                var tmpPrevStyle = _chartStyle;
                _chartStyle = (EnumChartStyles)value;

                if (_chartStyle == EnumChartStyles.TorteExplodierenderKreis)
                {
                    if (chart.Series.Count > 1)
                    {
                        MessageBox.Show("Beim gewähltem Chartstyle darf nur eine DataSeria übergeben werden.");
                        _chartStyle = tmpPrevStyle;
                        return;
                    }

                    // wenn die YAchse mit nPercentPerBar gefuellt wird, muessen wir
                    // auch hier die GradientenArt fuellen. Sonst gibt es keinen Pie-Chart
                    if (chart.Series.Count > 0)
                    {
                        foreach (var aSeria in chart.Series)
                        {
                            aSeria.BackGradientStyle = GradientStyle.None;
                        }
                    }

                    // Redraws with the last data so the pie labels, percent texts and grey fills
                    // from showData are applied to the new style.
                    if (_lastDc != null)
                    {
                        showData(_lastDc);          // dabei wird automatisch auch setChartType aufgerufen
                    }

                }
                else
                {
                    // Non-pie styles get a left-right gradient unless WithoutGradient is set.
                    foreach (var aSeria in chart.Series)
                    {
                        if (!WithoutGradient)
                        {
                            aSeria.BackGradientStyle = GradientStyle.LeftRight;
                        }
                        else
                        {
                            aSeria.BackGradientStyle = GradientStyle.None;
                        }
                    }
                }
                // Reached on every path except the early return above.
                _hlp.setChartType(_chartStyle, EnumDiagrammType.Banco);             // Special for BancoChart

            }
        }

        #endregion ChartStyle

        #region ShowLegend

        public bool ShowLegend
        {
            get
            {
                return _showLegend;
            }
            set
            {
                _showLegend = value;

                if (_showLegend)
                {
                    // The same _legend instance is added again, so it keeps its settings. Clear
                    // below removes every legend, not only this one.
                    if (chart.Legends.Count == 0)
                    {
                        chart.Legends.Add(_legend);
                    }
                }
                else
                {
                    chart.Legends.Clear();
                }
            }
        }

        #endregion ShowLegend

        #region ShowLabels

        public bool ShowLabels
        {
            get
            {
                return _showLabels;
            }
            set
            {
                _showLabels = value;

                // refreshLabels runs before the pie redraw, and showData runs it again afterwards.
                _hlp.refreshLabels(_showLabels);

                // only for Pie-Chart
                if (_chartStyle == EnumChartStyles.TorteExplodierenderKreis)
                {
                    if (_lastDc != null)
                    {
                        showData(_lastDc);          // dabei wird automatisch auch setChartType aufgerufen
                        _hlp.setChartType(_chartStyle, EnumDiagrammType.Banco);     // Special for bancoChart

                        if (chart.Series.Count > 0)
                        {
                            // PieLabelStyle is written after setChartType, so it is the last value
                            // set on the series.
                            chart.Series[0]["PieLabelStyle"] = _showLabels ? "Outside" : "Disabled";
                        }
                    }
                }
                // Applies only to non-pie styles. Pie labels come from showData.
                doFormatDataPointLabelsAsCurrency();


            }
        }

        #endregion ShowLabels

        #region ShowPercent

        public bool ShowPercent
        {
            get
            {
                return _showPercent;
            }
            set
            {
                _showPercent = value;

                if (_chartStyle == EnumChartStyles.TorteExplodierenderKreis)
                {
                    // Only the pie style redraws here. For the other styles the tooltip change
                    // waits for the next showData.
                    if (_lastDc != null)
                    {
                        showData(_lastDc);          // dabei wird automatisch auch setChartType aufgerufen
                        _hlp.setChartType(_chartStyle, EnumDiagrammType.Banco);     // Special for bancoChart
                    }
                }
            }
        }

        #endregion ShowPercent

        #region BlackAndWhite

        public bool BlackAndWhite
        {
            get
            {
                return _blackAndWhite;
            }
            set
            {
                _blackAndWhite = value;

                // FillHandler reads this flag on the next fill, so the redraw below is needed for
                // series colors to change.
                _fHdl.blackAndWhite = _blackAndWhite;

                // Black-and-white swaps only what is displayed. The _color fields are kept, so
                // switching back restores the configured colors.
                chart.ChartAreas[0].BackColor = _blackAndWhite ? _colorBWAreaBackground : _colorAreaBackground;
                chart.ChartAreas[0].AxisY.MajorGrid.LineColor = _blackAndWhite ? Color.Black : _colorAreaLines;

                foreach (var aLegend in chart.Legends)
                {
                    aLegend.BorderColor = _blackAndWhite ? Color.Black : _colorAreaLines;
                }

                chart.ChartAreas[0].AxisY.LineColor = _blackAndWhite ? Color.Black : _colorAxisLines;
                chart.ChartAreas[0].AxisX.LineColor = _blackAndWhite ? Color.Black : _colorAxisLines;

                if (chart.Legends.Count > 0)
                {
                    chart.Legends[0].BackColor = _blackAndWhite ? _colorBWAreaBackground : _colorAreaBackground;
                }

                // Without stored data the series keep their current fills until the next showData.
                if (_lastDc != null)
                {
                    showData(_lastDc); // dabei wird setChartType schon automatisch gesetzt
                    _hlp.setChartType(_chartStyle, EnumDiagrammType.Banco);     // Special for bancoChart
                }

            }
        }

        #endregion BlackAndWhite

        #region Currency

        public string Currency
        {
            get
            {
                return _currency;
            }
            set
            {
                _currency = value;
                if (_fHdl != null)
                {
                    _fHdl.Currency = _currency;

                    foreach (var aSeria in chart.Series)
                    {
                        // The EUR test ignores case. Null, empty or "EUR" uses "#VAL{C}", the
                        // current culture's currency format. "usd" with 1234.5 shows "1,234.50
                        // usd" under a culture with comma grouping and a point decimal.
                        if (!string.IsNullOrEmpty(_currency) && !_currency.ToUpper().Equals("EUR"))
                        {
                            aSeria.ToolTip = "#VAL{###,###,##0.00} " + _currency;
                        }
                        else
                        {
                            aSeria.ToolTip = "#VAL{C}";
                        }
                    }

                }

                // refresh the Property _axisYFormat to trigger the right format for the Y Axis with/without maxima
                if (_axisYFormat == EnumAxisYFormat.Currency)
                {
                    // Assigning the property again rewrites the Y axis format with the new
                    // currency.
                    this.AxisYFormat = EnumAxisYFormat.Currency;
                }

            }
        }

        #endregion Currency

        #region AxisYFormat

        public EnumAxisYFormat AxisYFormat
        {
            get
            {
                return _axisYFormat;
            }
            set
            {
                _axisYFormat = value;

                // LabelStyle has an additional property called Format that allows to change the apperance  
                // of the axis numbers.
                // C0... change a decimal to a money string

                chart.ChartAreas[0].AxisY.LabelStyle.Format = _axisYFormat == EnumAxisYFormat.Currency ? "C0" : "P";

                // handle other currency as Euro. Only by YAxisFormat="Currency" (Default)
                if (_axisYFormat == EnumAxisYFormat.Currency)
                {
                    if (!string.IsNullOrEmpty(Currency) && !_currency.ToUpper().Equals("EUR"))
                    {
                        // With currency "CHF", the value 1500 is labeled "1,500.00 CHF" under a
                        // culture with comma grouping and a point decimal. "C0" would have used
                        // the culture's own currency symbol.
                        chart.ChartAreas[0].AxisY.LabelStyle.Format = "{0:###,###,##0.00} " + _currency;
                    }
                }
            }
        }

        #endregion AxisYFormat

        #region AxisXInterval

        public int AxisXInterval
        {
            get
            {
                return _axisXInterval;
            }
            set
            {
                _axisXInterval = value;
                // An interval of 1 labels every category.
                chart.ChartAreas[0].AxisX.LabelStyle.Interval = _axisXInterval;
            }
        }

        #endregion AxisXInterval

        #region AxisXCustomLabel

        public string AxisXCustomLabel
        {
            get
            {
                return _axisXCustomLabel;
            }
            set
            {
                _axisXCustomLabel = value;

                // The title and the tick labels exclude each other. An empty value shows the tick
                // labels, and any text hides them and shows the text as the title.
                if (string.IsNullOrEmpty(_axisXCustomLabel))
                {
                    chart.ChartAreas[0].AxisX.Title = "";
                    chart.ChartAreas[0].AxisX.LabelStyle.Enabled = true;
                }
                else
                {
                    chart.ChartAreas[0].AxisX.Title = _axisXCustomLabel;
                    chart.ChartAreas[0].AxisX.LabelStyle.Enabled = false;
                }
            }
        }

        #endregion AxisXCustomLabel


        public string ChartTitle4Print { get; set; } = null;
        public string PrintPreviewIconFromFile { get; set; } = null;


        #region ChartWidth

        public int ChartWidth
        {
            get
            {
                return chart.Width;
            }
            set
            {
                // While this flag is true, flowPanel_Resize keeps the chart's size and does not
                // refit it to the panel, so the value set here stays if a panel resize fires
                // during the assignment.
                _cameFromSetChartWidth = true;
                chart.Width = value;
                _cameFromSetChartWidth = false;
            }
        }

        #endregion ChartWidth

        #region ChartHeight

        public int ChartHeight
        {
            get
            {
                return chart.Height;
            }
            set
            {
                // Uses the same flag as ChartWidth, because flowPanel_Resize checks only this one
                // flag.
                _cameFromSetChartWidth = true;
                chart.Height = value;
                _cameFromSetChartWidth = false;
            }
        }

        #endregion ChartHeight

        #region WithoutGradient

        public bool WithoutGradient
        {
            get
            {
                return _withoutGradient;
            }
            set
            {
                _withoutGradient = value;

                if (_fHdl != null)
                {
                    // The value is only stored. It takes effect on the next showData or
                    // ChartTypeAsInt assignment.
                    _fHdl.withoutGradient = _withoutGradient;
                }
            }
        }

        #endregion WithoutGradient

        #endregion public properties

        #region public methods

        #region fill tests for diagramm JUST FOR TEST

        public void addTestData()
        {
            try
            {
                _fHdl.fillAsInternTest(chart);
            }
            catch (Exception ex)
            {
                new ErrorHandler(ex);
            }
        }

        #endregion fill tests for diagramm


        #region getAvailableChartTypes

        public string[] getAvailableChartTypes()
        {
            // GetNames and GetValues are both sorted by value, so index i refers to the same
            // member in both. The int[] cast requires an int-based enum.
            var diagrammNamen = Enum.GetNames(typeof(EnumChartStyles));
            var diagrammTypen = (int[])Enum.GetValues(typeof(EnumChartStyles));
            var tmpNamen = new List<string>();

            for (var i = 0; i < diagrammNamen.Length; i++)
            {
                // skip Pie and Point... as Pie isn't important and Point isn't done yet
                if (diagrammTypen[i] == 23 || diagrammTypen[i] == 26)
                {
                    // The values 23 and 26 are left out of the list.
                    continue;
                }

                // Each entry is "<name>|<int value>", so a COM caller can split on '|'.
                tmpNamen.Add(diagrammNamen[i] + "|" + diagrammTypen[i].ToString());
            }
            return tmpNamen.ToArray();
        }

        #endregion getAvailableChartTypes

        #region showData

        public void showData(DataContainerBanco dc)
        {
            try
            {
                // If fillAsBanco throws, _lastDc keeps the previous container and the error goes
                // to ErrorHandler, not to the COM caller.
                _fHdl.fillAsBanco(chart, dc);

                // nochmal anpassen 
                if (_chartStyle == EnumChartStyles.TorteExplodierenderKreis)
                {
                    foreach (var aSeria in chart.Series)
                    {
                        aSeria.BackGradientStyle = GradientStyle.None;

                        // PieCharts dont have 3D-Gradients
                        if (_blackAndWhite)
                        {
                            // set Color for every datapoint inside Series to LightGray
                            foreach (DataPoint aDataPoint in aSeria.Points)
                            {
                                aDataPoint.Color = Color.LightGray;
                            }
                        }

                        // color the labels (rounded percent values inside the Pie-Chart)
                        if (_showPercent)
                        {
                            double tmpSum = 0;
                            foreach (var dataPoint in aSeria.Points)
                            {
                                tmpSum = tmpSum + dataPoint.YValues[0];
                            }
                            foreach (var dataPoint in aSeria.Points)
                            {
                                // A sum of zero or less gives 0 instead of dividing by it. Values
                                // 1 and 2 give "(33.33%)" and "(66.67%)". The number is printed in
                                // the current culture.
                                var tmpPercentBerechnung = (tmpSum > 0 ? Math.Round(dataPoint.YValues[0] * 100 / tmpSum, 2) : 0);
                                dataPoint.Label = dataPoint.AxisLabel + " (" + tmpPercentBerechnung.ToString() +"%)";
                            }
                        }
                        else
                        {
                            foreach (var dataPoint in aSeria.Points)
                            {
                                dataPoint.Label = dataPoint.AxisLabel;
                            }
                        }


                        // Only the first series gets PieLabelStyle, since ChartTypeAsInt rejects
                        // the pie style when there is more than one series.
                        if (chart.Series.Count > 0)
                        {
                            chart.Series[0]["PieLabelStyle"] = _showLabels ? "Outside" : "Disabled";
                        }
                    }
                }

                if (_showPercent)
                {
                    foreach (var aSeria in chart.Series)
                    {
                        // "P" multiplies by 100, so a value of 0.25 shows as 25.00 %. This
                        // overrides the currency tooltip set by Currency.
                        aSeria.ToolTip = "#VAL{P}";
                    }
                }

                // must be placed here because after fillAsBanco showLabels will be overwritten!
                _hlp.refreshLabels(_showLabels);
                doFormatDataPointLabelsAsCurrency();


                // we need lastDataContainer Object because last one will be lost at user clicking the BW-checkbox.
                // reason: maybe user has followed some other values in cell that already shifted to source cells and wants to emphasize another values in cell.
                _lastDc = dc;
            }
            catch (Exception ex)
            {
                new ErrorHandler(ex);
            }
        }

        #endregion showData


        #region save chart to file

        public bool saveToFile(string filename, EnumImageFormats imgFormat)
        {
            // Files are written at 300 DPI in both directions.
            return saveToFileWithDPI(filename, imgFormat, 300, 300);
        }

        public bool saveToFileWithDPI(string filename, EnumImageFormats imgFormat, int dpiX, int dpiY)
        {
            var retVal = true;
            try
            {
                // Any format not listed, PNG included, is saved as PNG.
                var tmpFormat = System.Drawing.Imaging.ImageFormat.Png;
                switch (imgFormat)
                {
                    case EnumImageFormats.Bmp:
                        tmpFormat = System.Drawing.Imaging.ImageFormat.Bmp;
                        break;
                    case EnumImageFormats.Jpeg:
                        tmpFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                        break;
                    case EnumImageFormats.Gif:
                        tmpFormat = System.Drawing.Imaging.ImageFormat.Gif;
                        break;
                    default:
                        tmpFormat = System.Drawing.Imaging.ImageFormat.Png;
                        break;
                }

                var tmpBitmap = _hlp.createBitmap(chart, dpiX, dpiY);
                // A null bitmap from _hlp makes the result false without throwing.
                if (tmpBitmap != null)
                {
                    tmpBitmap.Save(filename, tmpFormat);
                    tmpBitmap.Dispose();
                }
                else
                {
                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                new ErrorHandler(ex);
            }
            return retVal;
        }

        #endregion save chart to file

        #region save to clipboard

        public void saveToClipboard()
        {
            try
            {
                Clipboard.SetDataObject(createBitmap());
            }
            catch (Exception ex)
            {
                new ErrorHandler(ex);
            }
        }

        #endregion save to clipboard

        #region print

        public void printDirect()
        {
            try
            {
                // Printing uses the hidden chartPrint control, not the visible chart. false means
                // no preview.
                _hlp.doPrint(chartPrint, _colorAxisLines, false, this.ChartTitle4Print);
            }
            catch (Exception ex)
            {
                new ErrorHandler(ex);
            }
        }

        #endregion print

        #region printPreview and print

        public void printWithPreview()
        {
            try
            {
                // A missing file makes ExtractAssociatedIcon throw. The catch then hands the error
                // to ErrorHandler and nothing is printed.
                if (!string.IsNullOrEmpty(PrintPreviewIconFromFile))
                {
                    _hlp.PrintPreviewIcon = Icon.ExtractAssociatedIcon(PrintPreviewIconFromFile);
                }
                else
                {
                    _hlp.PrintPreviewIcon = Mibelix.Banco.Charts.Properties.Resources.BanCo8;
                }

                _hlp.doPrint(chartPrint, _colorAxisLines, true, this.ChartTitle4Print);

            }
            catch (Exception ex)
            {
                new ErrorHandler(ex);
            }
        }

        #endregion printPreview


        #region methods for creating image

        /// <summary>
        /// Each call renders a new bitmap, and the caller owns it and disposes it.
        /// </summary>
        public System.Drawing.Image getChartAsImage()
        {
            return createBitmap();    // tmpBitmap als Image in Memory anzeigen
        }


        public System.Drawing.Bitmap getChartAsBitmap()
        {
            return createBitmap();    // tmpBitmap als Image in Memory anzeigen
        }



        private System.Drawing.Bitmap createBitmap()
        {
            Bitmap tmpBitmap = null;
            try
            {
                chart.Serializer.Content = SerializationContents.All;
                var tmpStream = new System.IO.MemoryStream();
                // The image has the chart's current on-screen pixel size, unlike
                // saveToFileWithDPI, which takes its DPI from the caller.
                chart.SaveImage(tmpStream, ChartImageFormat.Png);

                // Bitmap(Stream) needs its stream to stay open for as long as the bitmap is used,
                // which is why tmpStream is not disposed here.
                tmpBitmap = new System.Drawing.Bitmap(tmpStream);

            }
            catch (Exception ex)
            {
                new ErrorHandler(ex);
            }
            // Null when rendering failed. The error has already gone to ErrorHandler.
            return tmpBitmap;
        }

        #endregion method for creating image


        #endregion public methods

        /// <summary>
        /// ClassId must match the Guid attribute on the class. Changing any of these IDs breaks
        /// clients that already registered against them.
        /// </summary>
        public const string ClassId = "1637CB9A-1D98-4B62-B734-5A482B576534";
        public const string InterfaceId = "C716C90A-35DD-41BC-BEE9-9818FC283668";
        public const string EventsId = "67746101-D89D-48E0-8CA9-307E11F27724";

        private Chart chart;
        private Chart chartPrint;
        private FlowLayoutPanel flowPanel;
        private IContainer components = null;

        private Color _colorAreaBackground = Color.FromArgb(247, 239, 224);
        private Color _colorBWAreaBackground = Color.White;
        private Color _colorAreaLines = Color.FromArgb(227, 216, 192);
        private Color _colorAxisLines = Color.FromArgb(125, 94, 31);

        private EnumChartStyles _chartStyle = EnumChartStyles.Balken2D;

        private ChartHelper _hlp = null;
        private bool _showLegend = true;
        private bool _showLabels = true;
        private bool _showPercent = false;
        private bool _blackAndWhite = false;
        private bool _withoutGradient = false;
        private Legend _legend = null;

        private EnumAxisYFormat _axisYFormat = EnumAxisYFormat.Currency;
        private int _axisXInterval = 1;
        private string _axisXCustomLabel = null;

        private FillHandler _fHdl = new FillHandler();
        private DataContainerBanco _lastDc = null;
        private bool _cameFromSetChartWidth = false;
        private string _currency = null;


        #region public constructor

        public UCBanco7Chart()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
            LostFocus += this.UCBancoChartNew_LostFocus;
            ControlAdded += this.UCBancoChartNew_ControlAdded;

            // init runs after InitializeComponent, because it uses chart, chartPrint and
            // flowPanel.
            this.OnCreateControl();
            init();
        }
        #endregion public constructor

        #region handle focus

        // To handle the focus we use the help "HandleActiveX" in "ActiveXControlHelpers.cs" 
        // This solves the many problems related to focus with ActiveX control in VSTO.

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            // WM_SETFOCUS raises Enter so that the host sees the control become active.
            if (m.Msg == (int)Mibelix.Banco.Charts.Classes.ActiveXControlHelpers.WindowsMessage.WM_SETFOCUS)
            {
                this.OnEnter(EventArgs.Empty);
            }
            else if (m.Msg == (int)Mibelix.Banco.Charts.Classes.ActiveXControlHelpers.WindowsMessage.WM_PARENTNOTIFY &&
                (m.WParam.ToInt32() == (int)Mibelix.Banco.Charts.Classes.ActiveXControlHelpers.WindowsMessage.WM_LBUTTONDOWN ||
                m.WParam.ToInt32() == (int)Mibelix.Banco.Charts.Classes.ActiveXControlHelpers.WindowsMessage.WM_RBUTTONDOWN))
            {
                // A mouse click on a child control raises Enter only if focus is not already
                // inside this control.
                if (!this.ContainsFocus)
                    this.OnEnter(EventArgs.Empty);
            }
            else if (m.Msg == (int)Mibelix.Banco.Charts.Classes.ActiveXControlHelpers.WindowsMessage.WM_DESTROY)
            {
                // Some control containers don't seem to dispose this control when it's hosted
                // as an ActiveX control. This additional code ensures that we always release
                // unmanaged resources.
                if (!this.IsDisposed && !this.Disposing)
                    Dispose();
            }

            // Every message, including WM_DESTROY after Dispose, still goes to the base handler.
            base.WndProc(ref m);
        }

        private void UCBancoChartNew_LostFocus(object sender, EventArgs e)
        {
            Mibelix.Banco.Charts.Classes.ActiveXControlHelpers.HandleFocus(this);
        }


        private void UCBancoChartNew_ControlAdded(object sender, ControlEventArgs e)
        {
            Mibelix.Banco.Charts.Classes.ActiveXControlHelpers.WireUpHandlers(e.Control, new EventHandler(ValidationHandler));
        }

        // This handles the last child leaving focus situation.
        // We're telling the container, hey, we are leaving.
        //
        // This is wired to all subcontrols via WireUpHandlers.  I could have done this
        // to all subcontrols in WndProc, but I thought it would be more performant this way.
        //
        internal void ValidationHandler(object sender, EventArgs e)
        {
            // Focus moving between this control's own children is not a leave.
            if (this.ContainsFocus)
                return;

            // This will cause OnLeave to be called on the ActiveX control,
            // which in turn will cause the Container to get focus
            OnLeave(e);

            // Only do validation if CausesValidation is set to true
            if (this.CausesValidation)
            {
                System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs();

                // fire the Validating event on the subcontrol 
                OnValidating(args);

                // Only fire Validated event if validating succeeded
                if (args.Cancel && null != this.ActiveControl)
                    this.ActiveControl.Focus();
                else
                {
                    OnValidated(e);
                }
            }
        }

        #endregion handle focus


        #region UserControl1_Resize

        private void flowPanel_Resize(object sender, EventArgs e)
        {
            if (!_cameFromSetChartWidth)
            {
                // load chart into scrollable flowPanel
                chart.Width = flowPanel.Width - chart.Margin.Horizontal;
                // The chart is fitted inside the panel minus its margins, and 30 more in height.
                // With the 626x400 panel and a 3-pixel margin on each side this gives 620 wide and
                // 400 - 6 - 30 = 364 high.
                chart.Height = flowPanel.Height- chart.Margin.Vertical - 30;
            }

            // refresh the currency format in onMouseOver.
            foreach (var aSeria in chart.Series)
            {
                // Tooltips are rebuilt on every resize. Percent wins over currency, and only a
                // non-EUR currency replaces the "C" format.
                if (!_showPercent)
                {
                    aSeria.ToolTip = "#VAL{C}";
                    if (!string.IsNullOrEmpty(Currency) && !_currency.ToUpper().Equals("EUR"))
                    {
                        aSeria.ToolTip = "#VAL{###,###,##0.00} " + _currency;
                    }
                }
                else
                {
                    aSeria.ToolTip = "#VAL{P}";
                }

            }
        }

        #endregion UserControl1_Resize


        #region UserControl1_Disposed

        protected override void Dispose(Boolean disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion UserControl1_Disposed


        #region helper methods

        private void init()
        {
            // _hlp must exist before initChart, which calls _hlp.initLegend.
            _hlp = new ChartHelper(chart);

            initChart();
            addEventHandler();

            // load chart into scrollable flowPanel
            chart.Width = flowPanel.Width;
            chart.Height = flowPanel.Height;
            chart.Invalidate();
        }

        private void initChart()
        {
            try
            {
                // The designer's legend is removed first, so only the legend from _hlp is left.
                chart.Legends.Clear();

                initChartAppearance();

                // The new legend has to be named "Legend1", because the designer series refers to
                // a legend by that name.
                _legend = _hlp.initLegend("Legend1");
                chart.Legends.Add(_legend);

                var tmpCustomProps = "";

                // Values in chart are Currency. 
                // could be changed by _typeOfYAxis procedure
                foreach (var aSeria in chart.Series)
                {
                    // Every series starts as a Column chart, and the chosen style is applied later
                    // through setChartType.
                    aSeria.ChartType = SeriesChartType.Column;
                    aSeria.BorderWidth = 1;  // barWidth.. 0 no Border, 1 small, >1 larger
                    aSeria.CustomProperties = tmpCustomProps;
                }

            }
            catch (Exception ex)
            {
                new ErrorHandler(ex);
            }
        }

        private void initChartAppearance()
        {
            chart.ChartAreas[0].BackColor = _colorAreaBackground;

            chart.ChartAreas[0].AxisX.MajorGrid.Enabled = false;

            chart.ChartAreas[0].AxisY.LineColor = _colorAxisLines;
            chart.ChartAreas[0].AxisX.LineColor = _colorAxisLines;

            chart.ChartAreas[0].AxisY.MajorGrid.LineColor = _colorAreaLines;

            chart.ChartAreas[0].AxisY.LabelStyle.Format = _axisYFormat == EnumAxisYFormat.Currency ? "C0" : "P";

            // handle other currency as Euro. Only by YAxisFormat="Currency" (Default)
            if (_axisYFormat == EnumAxisYFormat.Currency)
            {
                if (!string.IsNullOrEmpty(Currency) && !_currency.ToUpper().Equals("EUR"))
                {
                    chart.ChartAreas[0].AxisY.LabelStyle.Format = "{0:###,###,##0.00} " + _currency;
                }
            }
            
            chart.ChartAreas[0].AxisX.LabelStyle.Interval = _axisXInterval;

            // possibility to sets customized values as xAxis label
            if (string.IsNullOrEmpty(_axisXCustomLabel))
            {
                // Set chart X-Axis value type
                chart.ChartAreas[0].AxisX.Title = "";
                chart.ChartAreas[0].AxisX.LabelStyle.Enabled = true;
            }
            else
            {
                // Set chart X-Axis value type
                chart.ChartAreas[0].AxisX.Title = _axisXCustomLabel;
                chart.ChartAreas[0].AxisX.LabelStyle.Enabled = false;
            }
        }

        private void addEventHandler()
        {
            // A fresh PrintDocument is attached to chartPrint, and its pages are drawn by
            // PrintDocument_PrintPage.
            chartPrint.Printing.PrintDocument = new System.Drawing.Printing.PrintDocument();
            chartPrint.Printing.PrintDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.PrintDocument_PrintPage);
        }

        /// <summary>
        /// format datapointLabelsAsCurrency
        /// </summary>
        private void doFormatDataPointLabelsAsCurrency()
        {
            // pieChart isn't euro currency, so we need another behavior for them
            if (_chartStyle != EnumChartStyles.TorteExplodierenderKreis)
            {
                foreach (var aSeria in chart.Series)
                {
                    foreach (DataPoint aDataPoint in aSeria.Points)
                    {
                        // 1234.5 becomes "1,234.50" under a culture with comma grouping and a
                        // point decimal. When labels are off the label is empty, not removed.
                        aDataPoint.Label = _showLabels ? string.Format("{0:###,###,##0.00}", aDataPoint.YValues[0]) : "";
                    }
                }
            }
        }

        private void PrintDocument_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // The chart is drawn inside the page margins, not across the whole page.
            Rectangle printBounds = e.MarginBounds;
            chartPrint.Printing.PrintPaint(e.Graphics, printBounds);
        }

        #endregion Helper methods

        #region Component Designer generated code

        private void InitializeComponent()
        {
            ChartArea chartArea1 = new ChartArea();
            Legend legend1 = new Legend();
            Series series1 = new Series();
            ChartArea chartArea2 = new ChartArea();
            Legend legend2 = new Legend();
            Series series2 = new Series();
            this.chart = new Chart();
            this.chartPrint = new Chart();
            this.flowPanel = new FlowLayoutPanel();
            ((ISupportInitialize)(this.chart)).BeginInit();
            ((ISupportInitialize)(this.chartPrint)).BeginInit();
            this.flowPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // chart
            // 
            chartArea1.Name = "ChartArea1";
            this.chart.ChartAreas.Add(chartArea1);
            legend1.Name = "Legend1";
            this.chart.Legends.Add(legend1);
            this.chart.Location = new Point(3, 3);
            this.chart.Name = "chart";
            series1.ChartArea = "ChartArea1";
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            this.chart.Series.Add(series1);
            this.chart.Size = new Size(620, 394);
            this.chart.TabIndex = 11;
            this.chart.TabStop = false;
            this.chart.Text = "chart1";
            // 
            // chartPrint
            // 
            chartArea2.Name = "ChartArea1";
            this.chartPrint.ChartAreas.Add(chartArea2);
            legend2.Name = "Legend1";
            this.chartPrint.Legends.Add(legend2);
            this.chartPrint.Location = new Point(275, 181);
            this.chartPrint.Name = "chartPrint";
            series2.ChartArea = "ChartArea1";
            series2.Legend = "Legend1";
            series2.Name = "Series1";
            this.chartPrint.Series.Add(series2);
            this.chartPrint.Size = new Size(77, 39);
            this.chartPrint.TabIndex = 13;
            this.chartPrint.Text = "chart1";
            this.chartPrint.Visible = false;
            // 
            // flowPanel
            // 
            this.flowPanel.AutoScroll = true;
            this.flowPanel.BackColor = Color.White;
            this.flowPanel.Controls.Add(this.chart);
            this.flowPanel.Dock = DockStyle.Fill;
            this.flowPanel.Location = new Point(0, 0);
            this.flowPanel.Name = "flowPanel";
            this.flowPanel.Size = new Size(626, 400);
            this.flowPanel.TabIndex = 14;
            this.flowPanel.Resize += new EventHandler(this.flowPanel_Resize);
            // 
            // UCBancoChartNew
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this.flowPanel);
            this.Controls.Add(this.chartPrint);
            this.Name = "UCBancoChartNew";
            this.Size = new Size(626, 400);
            ((ISupportInitialize)(this.chart)).EndInit();
            ((ISupportInitialize)(this.chartPrint)).EndInit();
            this.flowPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion Component Designer generated code
    }

}
