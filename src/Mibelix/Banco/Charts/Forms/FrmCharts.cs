/*
 * Shows one diagram at a time from a set of financing data containers: the user picks a diagram
 * type from the upper tab lists and a drawing style from the lower tab lists, and the chart is
 * refilled and restyled on each choice. Callers first hand over data with addDataContainer and
 * addDataContainerZusatzInfos; on Load, entries without data are pruned, and the overridden
 * ShowDialog drops the Zulagen tab when no container reports grants. Every redraw runs through
 * showData, which picks the axis format, fills series via FillHandler, sets the chart type via
 * ChartHelper and resizes. The public create…FromRemote methods drive the same showData path
 * without user interaction, after which saveChartToFile or saveChartToFileFromRemote renders the
 * chart to an image file. The shared state is _diaType, _chartStyle, _ID and the flag fields,
 * which every handler reads and writes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Controls;
using Mibelix.Banco.Charts.Enums;

namespace Mibelix.Banco.Charts.Forms {
  /// <summary>
  /// All selection and render state lives in instance fields, so one instance serves one data set:
  /// containers are added first, then the form is shown or driven through the remote methods.
  /// </summary>
  public class FrmCharts
    : Form {
    private TabControl    tabDia;
    private TabPage       tpDiaEinzel;
    private CtlFlow       ctlFlowDiaEinzel;
    private TabPage       tpDiaKombi;
    private TabPage       tpDiaFremd;
    private CtlFlow       ctlFlowDiaKombi;
    private CtlFlow       ctlFlowDiaFremd;
    private TabPage       tpStyleSaeule;
    private CtlFlow       ctlFlowStyleSaeule;
    private TabControl    tabChartStyle;
    private TabPage       tpStyleBalken;
    private TabPage       tpStyleLinie;
    private TabPage       tpStyleFlaeche;
    private CtlFlow       ctlFlowStyleBalken;
    private CtlFlow       ctlFlowStyleLinien;
    private CtlFlow       ctlFlowStyleFlaeche;
    /// <summary>
    /// Hosts the chart with AutoScroll on, so when handleScroll makes the chart bigger than the
    /// panel, scrollbars appear instead of the chart being squeezed.
    /// </summary>
    private FlowLayoutPanel flowPanel;
    private System.Windows.Forms.DataVisualization.Charting.Chart chart;
    private ToolTip toolie;
    private Button  cmdClose;
    private Button  cmdPrint;
    /// <summary>
    /// Hidden chart used only for printing; its PrintDocument gets the PrintPage handler in
    /// addEventHandler, and cmdPrint_Click passes it to ChartHelper.doPrint.
    /// </summary>
    private System.Windows.Forms.DataVisualization.Charting.Chart chartPrint;
    private TabPage tpVarianten;
    private CtlFlow ctlFlowDiaVarianten;
    private TabPage tpDiaRiester;
    private CtlFlow ctlFlowDiaRiester;
    private TabPage tpDiaKaufenMieten;
    private CtlFlow ctlFlowDiaKaufenMieten;
    private TabPage tpDiaImmoGeld;
    private CtlFlow ctlFlowDiaImmoGeld;
    private Panel pnlControls;
    private CheckBox chkPointLabels;
    private CheckBox chkFirstYear;
    private CheckBox chkBlackWhite;
    private Button   cmdFullScreen;
    private Panel    pnlDockTop;
    private Panel    pnlDockBottom;
    private Panel    pnlDockFill;
    private Button   cmdClipboard;

    private const string _EMPTY1        = "empty1";
    private const string _EMPTY2        = "empty2";
    /// <summary>
    /// Text given to every year marker label; chart_GetToolTipText recognises these labels by
    /// comparing against this exact string, so both places must stay in step.
    /// </summary>
    private const string _HITTESTVALUE  = "[info]";
    /// <summary>
    /// Currently selected diagram type; refreshSeries switches on it and most other methods branch
    /// on it or on its enum name prefix.
    /// </summary>
    private       EnumDiagrammType _diaType      = EnumDiagrammType.BruttoBelastung;
    /// <summary>
    /// Style chosen by the user; for ModulB types setDiatype4ModulB overrides it for the length of
    /// one showData call and showData restores it at the end.
    /// </summary>
    private       EnumChartStyles  _chartStyle   = EnumChartStyles.Saeule2D;
    private       Color            _colorAreaLines = Color.FromArgb(227, 216, 192);
    private       Color            _colorAxisLines = Color.FromArgb(125, 94, 31);
    private       Color            _colorAreaBackground = Color.FromArgb(247, 239, 224);
    /// <summary>
    /// Background used instead of _colorAreaBackground for the chart area, the legend and the
    /// printed info block when black and white mode is on.
    /// </summary>
    private       Color            _colorBWAreaBackground = Color.White;
    private       Color            _colorBWS1GradientFirst = Color.FromArgb(255, 255, 255);
    private       Color            _colorHitTest    = Color.Blue;
    /// <summary>
    /// Number of data points (series count times points per series) the chart may hold before
    /// handleScroll enlarges it; see handleScroll for a worked example.
    /// </summary>
    private const int              _SCROLL_THRESHOLD = 30;
    private Random _randomizer = new Random();
    /// <summary>
    /// Year marker labels built once from _dcZusatzInfos; they are re-added to the X axis after
    /// each refill because refreshSeries removes them first.
    /// </summary>
    private List<CustomLabel> _lstCustomLabels = new List<CustomLabel>();  // Zusatzinfos im Diagramm
    /// <summary>
    /// Chart size right after resizeChart fitted it to flowPanel; handleScroll starts from this
    /// size each time so repeated calls do not keep growing the chart.
    /// </summary>
    private Size                  _initialChartSize     = Size.Empty;
    private Pen                   _penBorder            = new Pen(Color.FromArgb(140, 116, 100));
    /// <summary>
    /// The four end-of-fixed-interest pens are kept as fields and chosen by getFittingPen; the 6 px
    /// variants are used when the chart was built through a remote call.
    /// </summary>
    private Pen                   _penEndeZibi          = new Pen(Color.Orange, 2);
    private Pen                   _penEndeZibiBw        = new Pen(Color.Black,  2);
    private Pen                   _penEndeZibiFromRemote   = new Pen(Color.Orange, 6);      // damit es im Ausdruck dann auch zu sehen ist
    private Pen                   _penEndeZibiBwFromRemote = new Pen(Color.Black, 6);       // damit es im Ausdruck dann auch zu sehen ist
    /// <summary>
    /// Width before the last resize, used by FrmCharts_SizeChanged to compute the scaling factor
    /// for the bottom buttons.
    /// </summary>
    private int                    _formerFormWidth      = 0;
    private bool                   _blackAndWhite        = false;
    /// <summary>
    /// All data containers handed in by callers, looked up by diagram type, or by type plus ID for
    /// the Fremdmittel kinds.
    /// </summary>
    private DataContainerCollection      _dcCollection     = new DataContainerCollection();
    /// <summary>
    /// Per-year extra information; it feeds both the on-screen year markers and the text block
    /// printed below the chart.
    /// </summary>
    private DataContainerZusatzinfos      _dcZusatzInfos   = null;
    private FillHandler                  _fillHdl          = new FillHandler();
    /// <summary>
    /// Identifies which Fremdmittel or FremdmittelRiester container to draw when several of the
    /// same type exist; it is set from the selected LabelItem or from the remote methods.
    /// </summary>
    private Guid          _ID = Guid.Empty;
    private bool                  _isEigennutzung       = false;
    /// <summary>
    /// These three flags mark diagrams of a module as unavailable: refreshCtlLabels marks their
    /// entries, and ctlFlowDia_selectionChanged shows a notice instead of drawing them.
    /// </summary>
    private bool                  _showNoModulB         = false;
    private bool                  _showNoModulV         = false;
    private bool                  _showNoModulZ         = false;
    private bool                  _withoutFirstYear     = false;
    private bool                  _withoutGradient      = false;
    private bool                  _showLabels           = true;
    /// <summary>
    /// Both flags are true only inside createBausteineAsClippingFromRemote; showData then drops the
    /// chart titles and FillHandler gets the clipping data.
    /// </summary>
    private bool _cameFromClipping                      = false;
    private bool _cameFromRemote                        = false;
    private Fremdmittelbausteine4Clipping _fbClipping   = null;
    private ChartHelper                  _hlp           = null;
    /// <summary>
    /// Legends parked by clearAndSaveLegends or createBausteineAsClippingFromRemote until
    /// restoreLegends adds them back.
    /// </summary>
    private Legend[]                     _legends       = null;
    /// <summary>
    /// Year and month of the fixed-interest end, read from the Zibi container in refreshSeries; a
    /// year of 0 keeps chart_PostPaint from drawing the marker line.
    /// </summary>
    private int                          _endeZibiJahr  = 0;
    private int                          _endeZibiMonat = 0;
    private string                       _currency      = null;
    private Button cmdTest;
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// InitializeComponent must run first, because init and everything it calls use the chart and
    /// the CtlFlow lists created there.
    /// </summary>
    public FrmCharts() {
      InitializeComponent();

      init();
    }

    #region Eigenschaften
    /// <summary>
    /// Switches which Kombi entries fillDiaKombi adds (ModulBRestschuld for owner occupancy,
    /// Restschuld-to-value and expenses-to-income otherwise); module marks are refreshed only when
    /// one of the ShowNoModul flags is already set.
    /// </summary>
    public bool Eigennutzung {
      get { return _isEigennutzung; }
      set {
        _isEigennutzung = value;
        fillDiaKombi();
        if (_showNoModulB || _showNoModulV || _showNoModulZ) {
          refreshCtlLabels();
        }
      }
    }

    /// <summary>
    /// Only setting the flag to true calls refreshCtlLabels; clearing it leaves marks already set
    /// in place. ShowNoModulZ and ShowNoModulV below follow the same pattern.
    /// </summary>
    public bool ShowNoModulB {
      get { return _showNoModulB; }
      set {
        _showNoModulB = value;
        if (_showNoModulB) {
          refreshCtlLabels();
        }
      }
    }

    public bool ShowNoModulZ {
      get { return _showNoModulZ; }
      set {
        _showNoModulZ = value;
        if (_showNoModulZ) {
          refreshCtlLabels();
        }
      }
    }

    public bool ShowNoModulV {
      get { return _showNoModulV; }
      set {
        _showNoModulV = value;
        if (_showNoModulV) {
          refreshCtlLabels();
        }
      }
    }

    /// <summary>
    /// Only stores the flag; it reaches FillHandler and the chart colours through initFromRemote or
    /// via chkBlackWhite, which FrmCharts_Load sets from this value.
    /// </summary>
    public bool OnlyBlackAndWhite {
      get { return _blackAndWhite; }
      set { _blackAndWhite = value; }
    }

    public bool ShowValuesInGraph {
      get { return _showLabels; }
      set { _showLabels = value; }
    }

    /// <summary>
    /// Read by FrmCharts_Load to set chkFirstYear and by initFromRemote to pass it to FillHandler.
    /// </summary>
    public bool WithoutFirstYear {
      get { return _withoutFirstYear; }
      set { _withoutFirstYear = value; }
    }

    /// <summary>
    /// When true, cmdPrint_Click shows a notice and does not print.
    /// </summary>
    public bool IsDemo {
      set;
      get;
    }

    /// <summary>
    /// Write-only; the value goes straight to FillHandler and is also kept for initFromRemote.
    /// </summary>
    public bool WithoutGradient {
      set {
        _withoutGradient = value;
        if (_fillHdl != null) {
          _fillHdl.withoutGradient = value;
        }
      }
    }

    /// <summary>
    /// Passes the currency code to FillHandler and sets the tooltip format on the series that exist
    /// at this moment; showData uses the same rule for the Y axis labels.
    /// </summary>
    public string Currency {
      get { return _currency; }
      set {
        _currency = value;
        if (_fillHdl != null) {
          _fillHdl.Currency = _currency;
          foreach (Series serie in chart.Series) {
            // Null, empty or EUR (in any case) uses the standard currency format "#VAL{C}"; any
            // other code such as "CHF" shows the value with two decimals followed by " CHF".
            if (!String.IsNullOrEmpty(_currency) && !_currency.ToUpper().Equals("EUR")) {
              serie.ToolTip = "#VAL{###,###,##0.00} " + _currency;
            }
            else {
              serie.ToolTip = "#VAL{C}";
            }
          }
        }
      }
    }
    #endregion

    #region Methoden
    #region Initialisierung
    /// <summary>
    /// ChartHelper needs the chart created by InitializeComponent; the selector lists are filled
    /// before initChart, and the PostPaint handler is attached last.
    /// </summary>
    private void init() {
      this.Icon   = Properties.Resources.pie_chart;
      _formerFormWidth = this.Width;

      addEventHandler();

      _hlp = new ChartHelper(chart);

      fillDiaEinzel();
      fillDiaFremdmittel();
      fillDiaRiester();
      fillDiaVarianten();
      fillDiaKaufenMieten();
      fillDiaImmoGeld();
      fillStyleSaule();
      fillStyleBalken();
      fillStyleLinien();
      fillStyleFlaeche();

      initChart();
      chart.PostPaint += new EventHandler<ChartPaintEventArgs>(chart_PostPaint);
    }

    /// <summary>
    /// Removes the designer's legend and puts in one built by ChartHelper, so the chart starts with
    /// exactly one legend.
    /// </summary>
    private void initChart() {
      chart.Legends.Clear();
      initChartAppearance();
      chart.Legends.Add(_hlp.initLegend("Legende"));
    }
    /// <summary>
    /// Each LabelItem binds a diagram type to a selector entry of fixed pixel width; AllAdded is
    /// called after the last Add. The other fillDia and fillStyle methods follow the same pattern.
    /// </summary>
    private void fillDiaEinzel() {
      const int cLABEL_WIDTH    = 100;
      CtlFlow ctl               = ctlFlowDiaEinzel;

      ctl.Add(new LabelItem(EnumDiagrammType.Nettobelastung, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumDiagrammType.BruttoBelastung, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumDiagrammType.Gesamtausgaben, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumDiagrammType.Gesamttilgung, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumDiagrammType.Gesamtzinsen, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumDiagrammType.Restschuld, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumDiagrammType.Objektwert, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumDiagrammType.Nettoeinkommen, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumDiagrammType.Abschreibung, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumDiagrammType.Steuervorteil, cLABEL_WIDTH, ctl));

      ctl.AllAdded();
    }

    /// <summary>
    /// Which ModulB entries are added depends on _isEigennutzung, so this list reflects the value
    /// of Eigennutzung at the time of the call.
    /// </summary>
    private void fillDiaKombi() {
      const int cLABEL_WIDTH    = 150;
      CtlFlow ctl               = ctlFlowDiaKombi;

      ctl.Add(new LabelItem(EnumDiagrammType.BruttoBelastung2Nettobelastung, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumDiagrammType.Gesamtbelastung2Zins2Tilgung, cLABEL_WIDTH, ctl));

      ctl.Add(new LabelItem(EnumDiagrammType.Nettoeinkommen2BruttoBelastung2Nettobelastung, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumDiagrammType.Nettoeinkommen2Nettobelastung, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumDiagrammType.Nettoeinkommen2Bruttobelastung, cLABEL_WIDTH, ctl));

      if (_isEigennutzung) {
        ctl.Add(new LabelItem(EnumDiagrammType.ModulBRestschuld, cLABEL_WIDTH, ctl));                // Modul B
        ctl.Add(new LabelItem(EnumDiagrammType.ModulBRestschuldZibi, cLABEL_WIDTH, ctl));            // Modul B
      }
      else {
        ctl.Add(new LabelItem(EnumDiagrammType.ModulBRestschuld2Immowert, cLABEL_WIDTH, ctl));       // Modul B
        ctl.Add(new LabelItem(EnumDiagrammType.ModulBRestschuldZibi, cLABEL_WIDTH, ctl));            // Modul B
        ctl.Add(new LabelItem(EnumDiagrammType.ModulBAusgaben2Einnahmen, cLABEL_WIDTH, ctl));        // Modul B für Mandanten
      }
      ctl.AllAdded();
    }

    /// <summary>
    /// Adds one entry per Fremdmittel container, labelled with dc.Fremdmittel and tagged with the
    /// container ID, so a selection can find this exact container again through _ID.
    /// </summary>
    private void fillDiaFremdmittel(DataContainerFremdmittel dc) {
      const int cLABEL_WIDTH = 250;
      CtlFlow ctl = ctlFlowDiaFremd;

      LabelItem li = new LabelItem(EnumDiagrammType.Fremdmittel, cLABEL_WIDTH, ctl, dc.Fremdmittel);
      li.ID = dc.ID;
      ctl.Add(li);
    }

    private void fillDiaFremdmittelRiester(DataContainerFremdmittelRiester dc) {
      const int cLABEL_WIDTH = 250;
      CtlFlow ctl = ctlFlowDiaRiester;

      LabelItem li = new LabelItem(EnumDiagrammType.FremdmittelRiester, cLABEL_WIDTH, ctl, dc.Fremdmittel);
      li.ID = dc.ID;
      ctl.Add(li);
    }

    private void fillDiaFremdmittel() {
      const int cLABEL_WIDTH = 150;
      CtlFlow ctl            = ctlFlowDiaFremd;

      ctl.Add(new LabelItem(EnumDiagrammType.ModulBFinanzierungsbausteine, cLABEL_WIDTH, ctl));     // Modul B
    }

    private void fillDiaRiester() {
      const int cLABEL_WIDTH = 150;
      CtlFlow ctl            = ctlFlowDiaRiester;

      ctl.Add(new LabelItem(EnumDiagrammType.ModulBRiester2Zins2Tilgung, cLABEL_WIDTH, ctl));            // Modul B
      ctl.Add(new LabelItem(EnumDiagrammType.ModulBRiester2Gesamtbelastung, cLABEL_WIDTH, ctl));         // Modul B
      ctl.Add(new LabelItem(EnumDiagrammType.ModulBRiester2GesamtaufwandAltogether, cLABEL_WIDTH, ctl)); // Modul B
      // This label is 50 px wider than the others in the list, at 200 px.
      ctl.Add(new LabelItem(EnumDiagrammType.ModulBRiester2Zins2Tilgung2Gesamtbelastung, cLABEL_WIDTH+50, ctl)); // Modul B
      ctl.Add(new LabelItem(EnumDiagrammType.ModulBRiesterLaufzeit, cLABEL_WIDTH, ctl));                 // Modul B
      ctl.AllAdded();
    }

    private void fillDiaVarianten() {
      const int cLABEL_WIDTH = 150;
      CtlFlow ctl            = ctlFlowDiaVarianten;

      ctl.Add(new LabelItem(EnumDiagrammType.ModulBVVObjektwerte2Nettoaufwand, cLABEL_WIDTH, ctl));  // Modul B
      ctl.Add(new LabelItem(EnumDiagrammType.ModulBVVBarwerte, cLABEL_WIDTH, ctl));                  // Modul B
      ctl.Add(new LabelItem(EnumDiagrammType.ModulBVVObjektwert2Ausgaben2Einnahmen, cLABEL_WIDTH, ctl)); // Modul B
      ctl.Add(new LabelItem(EnumDiagrammType.ModulBVVNettobelastung, cLABEL_WIDTH, ctl));            // Modul B
      ctl.AllAdded();
    }

    private void fillDiaKaufenMieten() {
      int cLABEL_WIDTH     = 150;
      CtlFlow ctl          = ctlFlowDiaKaufenMieten;

      ctl.Add(new LabelItem(EnumDiagrammType.ModulBKMImmobilienwert2Kapitalvermoegen, cLABEL_WIDTH, ctl)); // Modul B
      ctl.Add(new LabelItem(EnumDiagrammType.ModulBKMZuwachs, cLABEL_WIDTH, ctl));          // Modul B
      ctl.AllAdded();
    }

    private void fillDiaImmoGeld() {
      int cLABEL_WIDTH     = 150;
      CtlFlow ctl          = ctlFlowDiaImmoGeld;

      ctl.Add(new LabelItem(EnumDiagrammType.ModulBIGImmobilienwert2Kapitalvermoegen, cLABEL_WIDTH, ctl)); // Modul B
      ctl.Add(new LabelItem(EnumDiagrammType.ModulBIGZuwachs, cLABEL_WIDTH, ctl));          // Modul B
      ctl.AllAdded();
    }

    private void fillStyleSaule() {
      const int cLABEL_WIDTH = 100;
      CtlFlow ctl            = ctlFlowStyleSaeule;

      ctl.Add(new LabelItem(EnumChartStyles.Saeule2D, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Saeule2DGestapelt, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Saeule2DZylinder, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Saeule2DZylinderGestapelt, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Saeule3D, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Saeule3DGestapelt, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Saeule3DZylinder, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Saeule3DZylinderGestapelt, cLABEL_WIDTH, ctl));
      ctl.AllAdded();
    }

    private void fillStyleBalken() {
      const int cLABEL_WIDTH = 100;
      CtlFlow ctl            = ctlFlowStyleBalken;

      ctl.Add(new LabelItem(EnumChartStyles.Balken2D, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Balken2DGestapelt, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Balken2DZylinder, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Balken2DZylinderGestapelt, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Balken3D, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Balken3DGestapelt, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Balken3DZylinder, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Balken3DZylinderGestapelt, cLABEL_WIDTH, ctl));
      ctl.AllAdded();
    }

    private void fillStyleLinien() {
      const int cLABEL_WIDTH = 100;
      CtlFlow ctl            = ctlFlowStyleLinien;

      ctl.Add(new LabelItem(EnumChartStyles.Linie2D, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Linie2DWelle, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Linie2DTreppe, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Linie3D, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Linie3DWelle, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Linie3DTreppe, cLABEL_WIDTH, ctl));
      ctl.AllAdded();
    }

    private void fillStyleFlaeche() {
      const int cLABEL_WIDTH = 100;
      CtlFlow ctl            = ctlFlowStyleFlaeche;

      ctl.Add(new LabelItem(EnumChartStyles.Flaeche2D, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Flaeche2DGestapelt, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Flaeche2DWelle, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Flaeche3D, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Flaeche3DGestapelt, cLABEL_WIDTH, ctl));
      ctl.Add(new LabelItem(EnumChartStyles.Flaeche3DWelle, cLABEL_WIDTH, ctl));
      ctl.AllAdded();
    }

    /// <summary>
    /// Every diagram list shares one selection handler and every style list shares another; the
    /// handlers tell lists apart by the sender's parent.
    /// </summary>
    private void addEventHandler() {
      tabDia.SelectedIndexChanged += new EventHandler(tabDia_SelectedIndexChanged);
      ctlFlowDiaEinzel.selectionChanged   += new CtlFlow.SelectionChangedEventHandler(ctlFlowDia_selectionChanged);
      ctlFlowDiaKombi.selectionChanged    += new CtlFlow.SelectionChangedEventHandler(ctlFlowDia_selectionChanged);
      ctlFlowDiaFremd.selectionChanged    += new CtlFlow.SelectionChangedEventHandler(ctlFlowDia_selectionChanged);
      ctlFlowDiaVarianten.selectionChanged    += new CtlFlow.SelectionChangedEventHandler(ctlFlowDia_selectionChanged);
      ctlFlowDiaRiester.selectionChanged  += new CtlFlow.SelectionChangedEventHandler(ctlFlowDia_selectionChanged);
      ctlFlowDiaKaufenMieten.selectionChanged += new CtlFlow.SelectionChangedEventHandler(ctlFlowDia_selectionChanged);
      ctlFlowDiaImmoGeld.selectionChanged += new CtlFlow.SelectionChangedEventHandler(ctlFlowDia_selectionChanged);
      ctlFlowStyleSaeule.selectionChanged += new CtlFlow.SelectionChangedEventHandler(ctlFlowStyle_selectionChanged);
      ctlFlowStyleBalken.selectionChanged += new CtlFlow.SelectionChangedEventHandler(ctlFlowStyle_selectionChanged);
      ctlFlowStyleLinien.selectionChanged += new CtlFlow.SelectionChangedEventHandler(ctlFlowStyle_selectionChanged);
      ctlFlowStyleFlaeche.selectionChanged += new CtlFlow.SelectionChangedEventHandler(ctlFlowStyle_selectionChanged);
      chart.GetToolTipText   += new EventHandler<ToolTipEventArgs>(chart_GetToolTipText);

      // chartPrint gets its own PrintDocument so PrintDocument_PrintPage can add the
      // extra-information text under the printed chart.
      chartPrint.Printing.PrintDocument = new PrintDocument();
      chartPrint.Printing.PrintDocument.PrintPage += new PrintPageEventHandler(PrintDocument_PrintPage);
      this.SizeChanged       += new EventHandler(FrmCharts_SizeChanged);
    }
    #endregion


    /// <summary>
    /// Only ChartAreas[0] is styled; every other method also assumes the chart has exactly one
    /// chart area at index 0.
    /// </summary>
    private void initChartAppearance() {
      chart.ChartAreas[0].BackColor = _colorAreaBackground;
      chart.ChartAreas[0].AxisX.MajorGrid.Enabled = false;

      chart.ChartAreas[0].AxisY.LineColor         = _colorAxisLines;
      chart.ChartAreas[0].AxisX.LineColor         = _colorAxisLines;
      chart.ChartAreas[0].AxisY.MajorGrid.LineColor = _colorAreaLines;

      // One X step per category; the year markers from createZusatzInfo rely on this, since they
      // span year ±0.5.
      chart.ChartAreas[0].AxisX.Interval = 1;
      chart.ChartAreas[0].AxisY.LabelStyle.Format = "C0";
    }

    /// <summary>
    /// Returns the user's style through the ref parameter only for ModulB types; for all others it
    /// stays Nothing and showData then leaves _chartStyle alone.
    /// </summary>
    private void setDiatype4ModulB(ref EnumChartStyles _formerChartStyle) {
      // das _chartStyle ist von Wesen her "Nothing" und wird nur auf einen Wert gesetzt, wenn
      // wir über ModulB kommen. Das gewünschte _chartStyle wird über die formerChartStyle
      // zum Schluss wieder hergestellt. Damit es aber SaveChart nach Word auch als BMP machen
      // kann, muss auf jeden Fall ein gültiges _chartStyle vorhanden sein.
      if (_diaType.ToString().ToLower().StartsWith("modulb")) {
        _formerChartStyle = _chartStyle;
        switch (_diaType) {
          case EnumDiagrammType.ModulBRiester2GesamtaufwandAltogether:
          case EnumDiagrammType.ModulBFinanzierungsbausteine:
            _chartStyle = EnumChartStyles.TorteExplodierenderKreis;
            break;
          case EnumDiagrammType.ModulBRestschuld:
            _chartStyle   = EnumChartStyles.Linie2DWelle;
            break;
          case EnumDiagrammType.ModulBRiester2Zins2Tilgung:
          case EnumDiagrammType.ModulBRiester2Gesamtbelastung:
          case EnumDiagrammType.ModulBAusgaben2Einnahmen:
            _chartStyle   = EnumChartStyles.Saeule2DGestapelt;
            break;
          // This type keeps the current style, but its previous value is still saved above;
          // showData also skips setChartType for it.
          case EnumDiagrammType.ModulBRiester2Zins2Tilgung2Gesamtbelastung:
            break;
          case EnumDiagrammType.ModulBKMZuwachs:
          case EnumDiagrammType.ModulBIGZuwachs:
            _chartStyle   = EnumChartStyles.Flaeche2D;
            break;
          case EnumDiagrammType.ModulBVVNettobelastung:
            _chartStyle   = EnumChartStyles.Linie2D;
            break;
          case EnumDiagrammType.ModulBRiesterLaufzeit:
            _chartStyle   = EnumChartStyles.Flaeche2D;
            break;
          case EnumDiagrammType.ModulBRestschuldZibi:
            _chartStyle   = EnumChartStyles.Flaeche2D;
            break;
          default:
            _chartStyle   = EnumChartStyles.Saeule2D;
            break;
        }
      }
    }

    /// <summary>
    /// The legend is hidden only for the combined Riester expense chart; for every other type it is
    /// shown again.
    /// </summary>
    private void showLegend() {
      if (chart.Legends.Count > 0) {
        chart.Legends[0].Enabled   = (_diaType != EnumDiagrammType.ModulBRiester2GesamtaufwandAltogether);
      }
    }

    /// <summary>
    /// Rebuilds the chart for the current _diaType: style override, axis format, series fill, chart
    /// type, labels, legend, stacked-style visibility, special cases, then resize. Every user
    /// action that changes the data path ends here.
    /// </summary>
    private void showData() {
      EnumChartStyles formerChartStyle = EnumChartStyles.Nothing;
      setDiatype4ModulB(ref formerChartStyle);

      // Custom legend items from the previous diagram are cleared before the refill so they do not
      // pile up.
      resetLegendsCustomItems();
      bool isProzent = false;
      if (_diaType == EnumDiagrammType.ModulBKMZuwachs) {
        // Needs a Zuwachs container of this type in _dcCollection; the cast and DataType read fail
        // otherwise.
        isProzent   = ((DataContainerMBKMZuwachs)_dcCollection.get(_diaType)).DataType == EnumDataType.Percent;
      }
      else if (_diaType == EnumDiagrammType.ModulBIGZuwachs) {
        isProzent   = ((DataContainerMBIGZuwachs)_dcCollection.get(_diaType)).DataType == EnumDataType.Percent;
      }
      if ((_diaType == EnumDiagrammType.ModulBKMZuwachs || _diaType == EnumDiagrammType.ModulBIGZuwachs) && isProzent) {
        // Percent data gets a plain number with a literal % sign, e.g. 12 becomes "12 %", instead
        // of a currency.
        chart.ChartAreas[0].AxisY.LabelStyle.Format = "# '%'";
      }
      else {
        if (String.IsNullOrEmpty(Currency) || Currency.ToUpper().Equals("EUR")) {
          chart.ChartAreas[0].AxisY.LabelStyle.Format = "C0";
        }
        else {
          // For a code like "CHF" the axis shows e.g. "150.000 CHF" with no decimals, matching the
          // non-EUR tooltip rule in Currency.
          chart.ChartAreas[0].AxisY.LabelStyle.Format = "###,###,##0 '" + Currency + "'";
        }
      }

      refreshSeries();

      // The listed types are drawn as FillHandler set them, with 3D switched off; all others get
      // the chart type from _chartStyle via ChartHelper.
      if (_diaType != EnumDiagrammType.ModulBAusgaben2Einnahmen && _diaType != EnumDiagrammType.ModulBRestschuld2Immowert &&
          _diaType != EnumDiagrammType.ModulBKMImmobilienwert2Kapitalvermoegen && _diaType != EnumDiagrammType.ModulBIGImmobilienwert2Kapitalvermoegen &&
          _diaType != EnumDiagrammType.ModulBRiester2Zins2Tilgung2Gesamtbelastung && _diaType != EnumDiagrammType.ModulBRiesterLaufzeit &&
          _diaType != EnumDiagrammType.FremdmittelRiester && _diaType != EnumDiagrammType.Intern_Test
         ) {
        setChartType();
      }
      else {
        _hlp.set3D(false);
      }
      _hlp.refreshLabels(_showLabels);
      showLegend();
      checkStackedStyles();

      // This runs after setChartType, so the line and area types set here win over the chosen
      // style.
      if (_diaType == EnumDiagrammType.ModulBVVBarwerte) {
        // spezialhandling, da hier auch "Line" und "Area" drin sind: bier machen wir andere Darstellung
        foreach (Series serie in chart.Series) {
          if (serie.Name.StartsWith(FillHandler.NETTO_BARWERT)) {
            serie.ChartType     = SeriesChartType.Line;
            serie.BorderWidth   = 3;
          }
          else {
            serie.ChartType     = SeriesChartType.Area;
          }
        }
      }
      // Restores the user's style after a ModulB override, so the next normal diagram is drawn
      // with it.
      if (formerChartStyle != EnumChartStyles.Nothing) {
        _chartStyle = formerChartStyle;
      }
      // Both flags are true only during createBausteineAsClippingFromRemote, where the clipped
      // image must carry no title.
      if (_cameFromClipping && _cameFromRemote) {
        chart.Titles.Clear();
      }

      resizeChart();
    }

    /// <summary>
    /// The stacked style entries are useful only with two or more series, so with one series (or
    /// none) they are hidden in the column, bar and area lists.
    /// </summary>
    private void checkStackedStyles() {
      bool isStacked = chart.Series.Count > 1;

      ctlFlowStyleSaeule.getControl(EnumChartStyles.Saeule2DGestapelt).Visible        = isStacked;
      ctlFlowStyleSaeule.getControl(EnumChartStyles.Saeule2DZylinderGestapelt).Visible= isStacked;
      ctlFlowStyleSaeule.getControl(EnumChartStyles.Saeule3DGestapelt).Visible        = isStacked;
      ctlFlowStyleSaeule.getControl(EnumChartStyles.Saeule3DZylinderGestapelt).Visible= isStacked;

      ctlFlowStyleBalken.getControl(EnumChartStyles.Balken2DGestapelt).Visible        = isStacked;
      ctlFlowStyleBalken.getControl(EnumChartStyles.Balken2DZylinderGestapelt).Visible= isStacked;
      ctlFlowStyleBalken.getControl(EnumChartStyles.Balken3DGestapelt).Visible        = isStacked;
      ctlFlowStyleBalken.getControl(EnumChartStyles.Balken3DZylinderGestapelt).Visible= isStacked;

      ctlFlowStyleFlaeche.getControl(EnumChartStyles.Flaeche2DGestapelt).Visible      = isStacked;
      ctlFlowStyleFlaeche.getControl(EnumChartStyles.Flaeche3DGestapelt).Visible      = isStacked;
    }

    /// <summary>
    /// Adds the shared label objects to the given chart's X axis; removeAllZusatzInfos removes them
    /// again before each refill and before image export.
    /// </summary>
    private void addAllZusatzInfos(Chart myChart) {
      foreach (CustomLabel cl in _lstCustomLabels) {
        myChart.ChartAreas[0].AxisX.CustomLabels.Add(cl);
      }
    }

    /// <summary>
    /// Sorts the extra-information list in place, then appends one marker label per year; the
    /// labels list is not cleared here.
    /// </summary>
    private void initAllZusatzInfos() {
      if (_dcZusatzInfos != null) {
        _dcZusatzInfos.getList().Sort();
        for (int i = 0; i < _dcZusatzInfos.getList().Count; i++) {
          DataItemYearZusatzinfos item = _dcZusatzInfos.getList()[i];
          _lstCustomLabels.Add(createZusatzInfo(item.Year, item.getText(), chart));
        }
      }
    }
    /// <summary>
    /// For year 5 the label covers 4.5 to 5.5, exactly the category at X=5; the full text sits in
    /// Tag and is shown as a tooltip.
    /// </summary>
    private CustomLabel createZusatzInfo(int year, string value, Chart myChart) {
      CustomLabel cl = new CustomLabel();

      cl.Tag           = "Jahr " + year.ToString() + "\n\n" + value;
      cl.FromPosition  = year - 0.5;
      cl.ToPosition    = year + 0.5;
      // Row 1 is the second label row, below the regular X axis labels.
      cl.RowIndex      = 1;
      cl.Text          = _HITTESTVALUE;
      cl.ForeColor     = _colorHitTest;
      cl.LabelMark     = LabelMarkStyle.None;

      return cl;
    }

    /// <summary>
    /// Walks every tab of tabDia, treating each page control as a CtlFlow whose first child holds
    /// the LabelItems, and marks entries as unavailable by module flag.
    /// </summary>
    private void refreshCtlLabels() {
      foreach (TabPage tabPage in tabDia.TabPages) {
        foreach (CtlFlow ctl in tabPage.Controls) {
          foreach (LabelItem li in ctl.Controls[0].Controls) {
            if (_showNoModulB) {
              // With the B flag, every ModulB entry is marked, including the V and Z ones, so the
              // V and Z checks in the else branch only matter when B is off.
              if (((EnumDiagrammType)li.Tag).ToString().ToLower().StartsWith("modulb") || ctl.Name.Equals("ctlFlowDiaEigenVerm")) {
                li.setShowNoModul();
              }
            }
            else {
              if (_showNoModulV) {
                if (ctl.Name.Equals("ctlFlowDiaVarianten")) {
                  li.setShowNoModul();
                }
              }
              if (_showNoModulZ) {
                if (ctl.Name.Equals("ctlFlowDiaKaufenMieten") || ctl.Name.Equals("ctlFlowDiaImmoGeld")) {
                  li.setShowNoModul();
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Shows the wait cursor while ChartHelper applies the style, since restyling a large chart can
    /// take a moment.
    /// </summary>
    private void setChartType() {
      Cursor = Cursors.WaitCursor;
      _hlp.setChartType(_chartStyle, _diaType);
      Cursor = Cursors.Default;
    }

    /// <summary>
    /// Clears legends and year markers, then fills the chart from the container for _diaType. Types
    /// without a case here leave the chart unfilled.
    /// </summary>
    private void refreshSeries() {
      // Keeps only the first legend, so a second fill does not leave a duplicate legend from the
      // previous drawing.
      if (chart.Legends.Count > 1) {
        // Wurde bereits eine erste Zeichnung rein gemacht, ist auf jeden Fall
        // auch die Legende raus zu nehmen. Das Resultat wäre sonst doppelt.
        Legend legend = chart.Legends[0];
        chart.Legends.Clear();
        chart.Legends.Add(legend);
      }

      // Cases that skip addAllZusatzInfos (Bausteine, all VV types, RiesterAufwand, KM, IG,
      // VVNettobelastung, Intern_Test) show no year markers.
      _hlp.removeAllZusatzInfos(chart);
      #region switch (_diaType)
      switch (_diaType) {
        case EnumDiagrammType.BruttoBelastung:
          _fillHdl.fillAsBruttobelastung(chart, (DataContainerBruttobelastung)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.Nettobelastung:
          _fillHdl.fillAsNettobelastung(chart, (DataContainerNettobelastung)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.Nettoeinkommen:
          _fillHdl.fillAsNettoeinkommen(chart, (DataContainerNettoeinkommen)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.Steuervorteil:
          _fillHdl.fillAsSteuervorteil(chart, (DataContainerSteuervorteil)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.Abschreibung:
          _fillHdl.fillAsAbschreibung(chart, (DataContainerAbschreibung)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.Gesamtzinsen:
          _fillHdl.fillAsGesamtzinsen(chart, (DataContainerGesamtzinsen)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.Gesamttilgung:
          _fillHdl.fillAsGesamttilgung(chart, (DataContainerGesamttilgung)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.Gesamtausgaben:
          _fillHdl.fillAsGesamtausgaben(chart, (DataContainerGesamtausgaben)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.Restschuld:
          _fillHdl.fillAsRestschuld(chart, (DataContainerRestschuld)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.Objektwert:
          _fillHdl.fillAsObjektwert(chart, (DataContainerObjektwert)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.BruttoBelastung2Nettobelastung:
          _fillHdl.fillAsBruttoNetto(chart, (DataContainerBruttoNetto)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.Nettoeinkommen2Bruttobelastung:
          _fillHdl.fillAsNettoBrutto(chart, (DataContainerNettoBrutto)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.Nettoeinkommen2Nettobelastung:
          _fillHdl.fillAsNettoNetto(chart, (DataContainerNettoNetto)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.Nettoeinkommen2BruttoBelastung2Nettobelastung:
          _fillHdl.fillAsNettoBruttoNetto(chart, (DataContainerNettoBruttoNetto)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.Gesamtbelastung2Zins2Tilgung:
          _fillHdl.fillAsGesamtZinsTilgung(chart, (DataContainerGesamtZinsTilgung)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.ModulBFinanzierungsbausteine:
          // Only this fill receives the clipping flag and the clipping data set by
          // createBausteineAsClippingFromRemote.
          _fillHdl.fillAsMBBausteine(chart, (DataContainerMBBausteine)_dcCollection.get(_diaType), _cameFromClipping, _fbClipping);
          break;
        case EnumDiagrammType.Fremdmittel:
          // Several Fremdmittel containers can share this type; _ID picks the one belonging to the
          // selected entry.
          _fillHdl.fillAsFremdmittel(chart, (DataContainerFremdmittel)_dcCollection.get(_diaType, _ID));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.FremdmittelRiester:
          _fillHdl.fillAsFremdmittelRiester(chart, (DataContainerFremdmittelRiester)_dcCollection.get(_diaType, _ID));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.ModulBVVObjektwerte2Nettoaufwand:
          _fillHdl.fillAsMBVVObjektNetto(chart, (DataContainerMBVVObjektNetto)_dcCollection.get(_diaType));
          break;
        case EnumDiagrammType.ModulBVVBarwerte:
          _fillHdl.fillAsMBVVBarwerte(chart, (DataContainerMBVVBarwerte)_dcCollection.get(_diaType));
          break;
        case EnumDiagrammType.ModulBVVObjektwert2Ausgaben2Einnahmen:
          _fillHdl.fillAsMBVVObjektAusEin(chart, (DataContainerMBVVObjektAusEin)_dcCollection.get(_diaType));
          break;
        case EnumDiagrammType.ModulBRestschuld:
          _fillHdl.fillAsMBRestschuld(chart, (DataContainerMBRestschuld)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.ModulBRiester2Zins2Tilgung:
          _fillHdl.fillAsMBRiesterZinsTilgung(chart, (DataContainerMBRiesterZinsTilgung)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.ModulBRiester2Gesamtbelastung:
          _fillHdl.fillAsMBRiesterGesamt(chart, (DataContainerMBRiesterGesamt)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.ModulBRiester2GesamtaufwandAltogether:
          _fillHdl.fillAsMBRiesterAufwand(chart, (DataContainerMBRiesterAufwand)_dcCollection.get(_diaType));
          break;
        case EnumDiagrammType.ModulBRiester2Zins2Tilgung2Gesamtbelastung:
          _fillHdl.fillAsMBRiesterZinsTilgungGesamtbelastung(chart, (DataContainerMBRiesterZinsTilgungGesamtbelastung)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.ModulBRiesterLaufzeit:
          _fillHdl.fillAsMBRiesterLaufzeit(chart, (DataContainerMBRiesterLaufzeit)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.ModulBAusgaben2Einnahmen:
         _fillHdl.fillAsMBAusEin(chart, (DataContainerMBAusEin)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.ModulBRestschuld2Immowert:
          _fillHdl.fillAsMBRestschuldImmo(chart, (DataContainerMBRestschuldImmo)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.ModulBKMImmobilienwert2Kapitalvermoegen:
          _fillHdl.fillAsMBKMImmoKap(chart, (DataContainerMBKMImmoKap)_dcCollection.get(_diaType));
          break;
        case EnumDiagrammType.ModulBKMZuwachs:
          _fillHdl.fillAsMBKMZuwachs(chart, (DataContainerMBKMZuwachs)_dcCollection.get(_diaType));
          break;
        case EnumDiagrammType.ModulBIGImmobilienwert2Kapitalvermoegen:
          _fillHdl.fillAsMBIGImmoKap(chart, (DataContainerMBIGImmoKap)_dcCollection.get(_diaType));
          break;
        case EnumDiagrammType.ModulBIGZuwachs:
          _fillHdl.fillAsMBIGZuwachs(chart, (DataContainerMBIGZuwachs)_dcCollection.get(_diaType));
          break;
        case EnumDiagrammType.ModulBRestschuldZibi:
          // The end of the fixed-interest period is kept in fields so chart_PostPaint and the
          // full-screen view can draw the marker line.
          _endeZibiJahr     = ((DataContainerMBRestschuldZibi)_dcCollection.get(_diaType)).EndeZibiJahr;
          _endeZibiMonat    = ((DataContainerMBRestschuldZibi)_dcCollection.get(_diaType)).EndeZibiMonat;
          _fillHdl.fillAsRestschuldZibi(chart, (DataContainerMBRestschuldZibi)_dcCollection.get(_diaType));
          addAllZusatzInfos(chart);
          break;
        case EnumDiagrammType.ModulBVVNettobelastung:
          _fillHdl.fillAsMBVVNettobelastung(chart, (DataContainerMBVVNettobelastung)_dcCollection.get(_diaType));
          break;
        case EnumDiagrammType.Intern_Test:
          _fillHdl.fillAsInternTest(chart);
          break;
      }
      #endregion
    }

    private void resetXValues() {
      // die x-ValueMemberes sind per se leer, es sind die yWerte belegt... Hier werden die XWerte
      // anstatt leer mit " " initialisiert.
      foreach (Series serie in chart.Series) {
        foreach (DataPoint dp in serie.Points) {
          dp.SetValueXY(" ", dp.YValues[0]);
        }
      }
    }
    
    /// <summary>
    /// Grows the chart along one axis when it holds many points. Example: 3 series with 15 points
    /// give 45 points, 15 over the threshold, so a column chart gets 300 px wider and 20 px lower,
    /// which scrolls inside flowPanel.
    /// </summary>
    private void handleScroll() {
      const int cControlHeight = 20;
      // Starting from the fitted size keeps the result the same no matter how often this runs.
      chart.Size              = _initialChartSize;

      int encounteredSeries   = chart.Series.Count;

      // zeichnet alle Serien mit der selben AnzahlDatenPunkte, ermitteln wir diese Anzahl
      // eine gefundene Serie reicht also
      int maxPoints   = 0;
      // The largest point count of all series is used; with no series the product is 0 and the
      // size stays unchanged.
      foreach (Series serie in chart.Series) {
        maxPoints       = Math.Max(serie.Points.Count, maxPoints);
      }
      int encounteredPoints = encounteredSeries * maxPoints;
      if (encounteredPoints > _SCROLL_THRESHOLD) {
        encounteredPoints  -= _SCROLL_THRESHOLD;
        // Styles whose name starts with balken grow in height, all others in width.
        if (_chartStyle.ToString().ToLower().StartsWith("balken")) {
          chart.Height      += encounteredPoints * 20;
          chart.Width       -= cControlHeight;
        }
        else {
          chart.Width       += encounteredPoints * 20;
          chart.Height      -= cControlHeight;
        }
      }
      chart.Invalidate();
    }

    /// <summary>
    /// Same export as saveChartToFile with cameFromRemote true, which enables the large-font
    /// scaling step.
    /// </summary>
    public bool saveChartToFileFromRemote(string filename, int dpiX, int dpiY, int chartWidth, int chartHeigt, EnumImageFormats imgFormat, bool cameFromClipping = false) {
      return saveChartToFile(filename, dpiX, dpiY, chartWidth, chartHeigt, imgFormat, cameFromClipping, true);
    }

    /// <summary>
    /// Renders the current chart to an image file and returns true on success, false on a null
    /// bitmap or any exception. Width and height apply only when both are above 0 and clipping is
    /// off.
    /// </summary>
    public bool saveChartToFile(string filename, int dpiX, int dpiY, int chartWidth, int chartHeigt, EnumImageFormats imgFormat, bool cameFromClipping = false, bool cameFromRemote = false) {
      bool retValue = true;

      try {
        // Clipping-Beschreninung soll nur übernommen werden, wenn Größen > 0 gesetzt sind
        // Dann werden sie aber auch neu gesetzt, da wir von diesen Ausgangswerten ausgehen...
        if (!cameFromClipping) {
          if (chartWidth > 0 && chartHeigt > 0) {
            chart.Width  = chartWidth;
            chart.Height = chartHeigt;
          }
        }
        // PNG unless Bmp, Jpeg or Gif is asked for.
        ImageFormat format = ImageFormat.Png;
        switch (imgFormat) {
          case EnumImageFormats.Bmp:
            format = ImageFormat.Bmp;
            break;
          case EnumImageFormats.Jpeg:
            format = ImageFormat.Jpeg;
            break;
          case EnumImageFormats.Gif:
            format = ImageFormat.Gif;
            break;
        }
        if (cameFromRemote) {
          // Above 96 the chart is scaled by value/96: 120 gives a factor of 1.25, turning 800×400
          // into 1000×500.
          if (LargeFontsHandler.getSchriftgrad() > 96) {
            float faktor = LargeFontsHandler.getSchriftgrad();
            faktor /= 96f;
            chart.Width = (int)(faktor * chart.Width);
            chart.Height = (int)(faktor * chart.Height);
          }
        }
        // The bitmap is rendered at the given dpi; with clipping it is then cut to the square
        // middle part.
        Bitmap bmp = _hlp.createBitmap(chart, dpiX, dpiY);
        if (cameFromClipping) {
          bmp  = doClipping(bmp, dpiX, dpiY);
        }
        // A null bitmap writes no file and yields false; a non-null one is saved in the chosen
        // format and disposed.
        if (bmp != null) {
          bmp.Save(filename, format);
          bmp.Dispose();
        }
        else {
          retValue = false;
        }
      }
      catch (Exception ex) {
        // der Fehler wird angezeigt, aber nicht abgefangen.
        // Das PC-Programm soll von der Arbeit nicht abgehalten werden.
        // Die Info reicht hier im Log aus...
        retValue = false;
        // The exception goes to ErrorHandler and the method returns false instead of rethrowing,
        // so the calling program can carry on.
        new ErrorHandler(ex);
      }
      return retValue;
    }

    /// <summary>
    /// Cuts a centred square of side bmp.Height from the rendered chart and scales it into a new
    /// bitmap filled with the chart area colour. Example: a 900×500 bitmap gives source square
    /// (200,0,500,500).
    /// </summary>
    private Bitmap doClipping(Bitmap bmp, int dpiX, int dpiY) {
      // Both sides are dpi/100×300 px: at 100 dpi the target is 300×300, at 150 dpi 450×450.
      int _12cmAsPixelX    = (int)((dpiX/ 100f)*300);    // DpiX/DpiY gehen von 100%  aus, bei 150% wird um diesen
      int _6cmAsPixelY     = (int)((dpiY/ 100f)*300);    // Faktor von 150% d.h. 1/2 von 100% größer gerechnet
      Bitmap retValue      = new Bitmap(_12cmAsPixelX, _6cmAsPixelY);            // 12x6 cm
      int middle           = bmp.Width/ 2;
      Rectangle rect       = new Rectangle( middle-(bmp.Height/2), 0, bmp.Height, bmp.Height );

      using (SolidBrush brushBackground = new SolidBrush(chart.ChartAreas[0].BackColor)) {
        using (Graphics gr = Graphics.FromImage(retValue)) {
          // The background is filled first so any uncovered part matches the chart area colour.
          gr.FillRectangle(brushBackground, new Rectangle(0, 0, _12cmAsPixelX, _6cmAsPixelY));
          gr.DrawImage(bmp, new Rectangle(0, 0, _12cmAsPixelX, _6cmAsPixelY), rect, GraphicsUnit.Pixel);
        }
      }
      return retValue;
    }

    /// <summary>
    /// Builds a chart without user interaction: sets type and style, copies the flags to
    /// FillHandler, runs showData, then removes the year markers so the exported image has none.
    /// Call saveChartToFileFromRemote afterwards.
    /// </summary>
    public void createChartFromRemote(EnumDiagrammType diaType, EnumChartStyles chartStyle) {
      _diaType            = diaType;
      _chartStyle         = chartStyle;
      _cameFromRemote     = true;

      initFromRemote();

      showData();
      _hlp.removeAllZusatzInfos(chart);
    }
    /// <summary>
    /// fremdmittelPos picks a container by position; its ID goes into _ID so refreshSeries finds
    /// the same container by type and ID.
    /// </summary>
    public void createFremdmittelChartFromRemote(int fremdmittelPos) {
      _diaType            = EnumDiagrammType.Fremdmittel;
      _cameFromRemote     = true;

      initFromRemote();

      DataContainerFremdmittel dc = (DataContainerFremdmittel)_dcCollection.getFremdmittel(fremdmittelPos);
      _ID               = dc.ID;
      showData();
      _hlp.removeAllZusatzInfos(chart);
    }
    public void createFremdmittelRiesterChartFromRemote(int fremdmittelPos) {
      _diaType            = EnumDiagrammType.FremdmittelRiester;
      _cameFromRemote     = true;

      initFromRemote();

      DataContainerFremdmittelRiester dc = (DataContainerFremdmittelRiester)_dcCollection.getFremdmittelRiester(fremdmittelPos);
      _ID               = dc.ID;
      showData();
      _hlp.removeAllZusatzInfos(chart);
    }
    /// <summary>
    /// Copies references to the current legends into _legends; chart.Legends itself is left
    /// unchanged.
    /// </summary>
    public void clearAndSaveLegends() {
      _legends         = new Legend[chart.Legends.Count];
      chart.Legends.CopyTo(_legends, 0);
    }
    /// <summary>
    /// Appends every saved legend to chart.Legends and forgets the array, so a second call does
    /// nothing until legends are saved again.
    /// </summary>
    public void restoreLegends() {
      if (_legends == null) {
        return;
      }
      foreach (Legend leg in _legends) {
        chart.Legends.Add(leg);
      }
      _legends         = null;
    }
    /// <summary>
    /// Clears the custom items of the first legend only.
    /// </summary>
    private void resetLegendsCustomItems() {
      if (chart.Legends.Count > 0) {
        if (chart.Legends[0].CustomItems.Count > 0) {
          chart.Legends[0].CustomItems.Clear();
        }
      }
    }
    /// <summary>
    /// Draws the financing-blocks pie for a clipped export: the legends are saved first and removed
    /// at the end, and restoreLegends brings them back. Both flags are reset to false afterwards so
    /// interactive use behaves normally.
    /// </summary>
    public void createBausteineAsClippingFromRemote(Fremdmittelbausteine4Clipping fbClipping) {
      _legends                    = new Legend[chart.Legends.Count];
      chart.Legends.CopyTo(_legends, 0);
      _diaType                    = EnumDiagrammType.ModulBFinanzierungsbausteine;
      initFromRemote();
      _cameFromClipping           = true;
      _cameFromRemote             = true;

      _fbClipping                 = fbClipping;
      showData();
      _hlp.removeAllZusatzInfos(chart);
      chart.Legends.Clear();
      _cameFromClipping           = false;
      _cameFromRemote             = false;
    }

    /// <summary>
    /// Applies the values of OnlyBlackAndWhite, WithoutFirstYear and WithoutGradient for remote
    /// calls, like chkBlackWhite_CheckedChanged does but without redrawing; set these properties
    /// before calling a remote method.
    /// </summary>
    private void initFromRemote() {
      _fillHdl.withoutFirstYear     = _withoutFirstYear;
      _fillHdl.withoutGradient      = _withoutGradient;
      _fillHdl.blackAndWhite        = _blackAndWhite;
      chart.ChartAreas[0].BackColor = _blackAndWhite ? _colorBWAreaBackground : _colorAreaBackground;
      if (chart.Legends.Count > 0) {
        chart.Legends[0].BackColor  = _blackAndWhite ? _colorBWAreaBackground : _colorAreaBackground;
      }
    }
    #region Debug
    private void debugOutAllPoints(Series s)
    {
      Console.WriteLine(s.Name);
      for (int i = 0; i < s.Points.Count; i++) {
        Console.WriteLine(s.Points[i]);
      }
    }
    #endregion Debug
    /// <summary>
    /// im Balkendiagramm werden die Werte sonst ans Ende gehängt und somit
    /// angezeigt, wenn man auf die Diagrammleiste an der Unterseite des
    /// Diagrammes geht. Ist sehr unschöne Seiteneffekt!
    /// </summary>
    private void removeEmpty() {
      // die draufgepatchten Werte wären sonst auch in der Säulengrafik eine 2. Legende - nicht schön!
      Series serie = chart.Series.FindByName(_EMPTY1);
      if (serie != null) {
        foreach (DataPoint point in serie.Points) {
          point.SetValueY(0);
        }
        serie.IsVisibleInLegend = false;
      }
      serie = chart.Series.FindByName(_EMPTY2);
      if (serie != null) {
        foreach (DataPoint point in serie.Points) {
          point.SetValueY(0);
        }
        serie.IsVisibleInLegend = false;
      }
    }
    /// <summary>
    /// Every container is stored; Fremdmittel and FremdmittelRiester containers also get their own
    /// selector entry, one per container.
    /// </summary>
    public void addDataContainer(DataContainerBase dc) {
      _dcCollection.add(dc);
      if (dc.type == EnumDiagrammType.Fremdmittel) {
        fillDiaFremdmittel((DataContainerFremdmittel)dc);
      }
      else if (dc.type == EnumDiagrammType.FremdmittelRiester) {
        fillDiaFremdmittelRiester((DataContainerFremdmittelRiester)dc);
      }
    }

    /// <summary>
    /// Builds the marker labels and puts them on the chart right away; showData re-adds them after
    /// each refill for the types that use them.
    /// </summary>
    public void addDataContainerZusatzInfos(DataContainerZusatzinfos dc) {
      _dcZusatzInfos        = dc;
      initAllZusatzInfos();
      addAllZusatzInfos(chart);
    }

    /// <summary>
    /// true, wenn es kein Diagramm zum Modul B ist.
    /// </summary>
    /// <returns></returns>
    private bool checkEnabled() {
      // ModulB types and FremdmittelRiester have their styles set elsewhere, so
      // ctlFlowDia_selectionChanged hides the style tabs for them.
      return !(_diaType.ToString().ToLower().StartsWith("modulb") || _diaType.ToString().ToLower().Equals("fremdmittelriester"));
    }

    /// <summary>
    /// nur für Riester kann das erste Jahr nicht ausgeblendet werden!
    /// </summary>
    /// <returns></returns>
    private bool checkFirstYear() {
      // Only the Riester types listed here return false, which hides chkFirstYear and leaves the
      // extra-information text out of the print.
      bool retValue         = true;

      switch (_diaType) {
        case EnumDiagrammType.ModulBRiester2Gesamtbelastung:
        case EnumDiagrammType.ModulBRiester2Zins2Tilgung:
        case EnumDiagrammType.ModulBRiesterLaufzeit:
        case EnumDiagrammType.ModulBRiester2Zins2Tilgung2Gesamtbelastung:
        case EnumDiagrammType.ModulBRiesterAltersvorsorge:
        case EnumDiagrammType.ModulBRiesterEigenheimDetails:
        case EnumDiagrammType.ModulBRiesterGrund:
        case EnumDiagrammType.ModulBRiesterZulage:
        case EnumDiagrammType.FremdmittelRiester:
          retValue          = false;
          break;
      }
      return retValue;
    }

    /// <summary>
    /// A LabelItem's parent's parent is its CtlFlow; every other diagram list is cleared so that
    /// only one entry is highlighted across all tabs.
    /// </summary>
    public void resetSelectionDia(object sender) {
      CtlFlow sendParent    = (CtlFlow)((LabelItem)sender).Parent.Parent;
      CtlFlow[] allCtls     = new CtlFlow[] {ctlFlowDiaEinzel,ctlFlowDiaKombi,ctlFlowDiaFremd,ctlFlowDiaVarianten,ctlFlowDiaRiester,ctlFlowDiaKaufenMieten, ctlFlowDiaImmoGeld};
      foreach (CtlFlow ctl in allCtls) {
        if (!ctl.Equals(sendParent)) {
          ctl.resetSelection();
        }
      }
    }

    /// <summary>
    /// Fits the chart to flowPanel minus the chart margins, records that as the base size, then
    /// lets handleScroll enlarge it if needed.
    /// </summary>
    private void resizeChart() {
      chart.Dock   = DockStyle.Top;
      chart.Width  = flowPanel.Width - chart.Margin.Horizontal;
      chart.Height = flowPanel.Height - chart.Margin.Vertical;

      _initialChartSize = chart.Size;
      handleScroll();
    }

    /// <summary>
    /// Removes selector entries whose type has no container. Which Kombi entries are checked
    /// depends on Eigennutzung and ShowNoModulB, because fillDiaKombi added different ones.
    /// </summary>
    private void showOnlyItemsWithData() {
      // Einzelauswertung
      EnumDiagrammType[] diagrammTypesEinzel = new EnumDiagrammType[] { EnumDiagrammType.BruttoBelastung, EnumDiagrammType.Nettobelastung, EnumDiagrammType.Nettoeinkommen, EnumDiagrammType.Steuervorteil,
                                                                        EnumDiagrammType.Abschreibung, EnumDiagrammType.Gesamtzinsen, EnumDiagrammType.Gesamttilgung, 
                                                                        EnumDiagrammType.Gesamtausgaben, EnumDiagrammType.Restschuld, EnumDiagrammType.Objektwert}; 
      foreach (EnumDiagrammType diaType in diagrammTypesEinzel) {
        if (!_dcCollection.Contains(diaType)) {
          ctlFlowDiaEinzel.removeControl(ctlFlowDiaEinzel.getControl(diaType));
        }
      }
      // Kombidiagramme
      if (!Eigennutzung) {
        // With ShowNoModulB set, ModulB Kombi entries other than Zibi are not pruned, so they stay
        // selectable and lead to the module notice.
        if (!ShowNoModulB) {
          EnumDiagrammType[] diagrammTypesKombi = new EnumDiagrammType[] { EnumDiagrammType.BruttoBelastung2Nettobelastung, EnumDiagrammType.Nettoeinkommen2Bruttobelastung,
                                                                           EnumDiagrammType.Nettoeinkommen2Nettobelastung, EnumDiagrammType.Nettoeinkommen2BruttoBelastung2Nettobelastung,
                                                                           EnumDiagrammType.Gesamtbelastung2Zins2Tilgung, EnumDiagrammType.ModulBRestschuld2Immowert,
                                                                           EnumDiagrammType.ModulBAusgaben2Einnahmen, EnumDiagrammType.ModulBRestschuldZibi }; 
          foreach (EnumDiagrammType diaType in diagrammTypesKombi) {
            if (!_dcCollection.Contains(diaType)) {
              ctlFlowDiaKombi.removeControl(ctlFlowDiaKombi.getControl(diaType));
            }
          }
        }
        else {
          EnumDiagrammType[] diagrammTypesKombi = new EnumDiagrammType[] { EnumDiagrammType.BruttoBelastung2Nettobelastung, EnumDiagrammType.Nettoeinkommen2Bruttobelastung,
                                                                           EnumDiagrammType.Nettoeinkommen2Nettobelastung, EnumDiagrammType.Nettoeinkommen2BruttoBelastung2Nettobelastung,
                                                                           EnumDiagrammType.Gesamtbelastung2Zins2Tilgung}; 
          foreach (EnumDiagrammType diaType in diagrammTypesKombi) {
            if (!_dcCollection.Contains(diaType)) {
              ctlFlowDiaKombi.removeControl(ctlFlowDiaKombi.getControl(diaType));
            }
          }
        }
      }
      else {
        if (!ShowNoModulB) {
          EnumDiagrammType[] diagrammTypesKombi = new EnumDiagrammType[] { EnumDiagrammType.BruttoBelastung2Nettobelastung, EnumDiagrammType.Nettoeinkommen2Bruttobelastung,
                                                                           EnumDiagrammType.Nettoeinkommen2Nettobelastung, EnumDiagrammType.Nettoeinkommen2BruttoBelastung2Nettobelastung,
                                                                           EnumDiagrammType.Gesamtbelastung2Zins2Tilgung, EnumDiagrammType.ModulBRestschuld,
                                                                           EnumDiagrammType.ModulBRestschuldZibi }; 
          foreach (EnumDiagrammType diaType in diagrammTypesKombi) {
            if (!_dcCollection.Contains(diaType)) {
              ctlFlowDiaKombi.removeControl(ctlFlowDiaKombi.getControl(diaType));
            }
          }
        }
        else {
          EnumDiagrammType[] diagrammTypesKombi = new EnumDiagrammType[] { EnumDiagrammType.BruttoBelastung2Nettobelastung, EnumDiagrammType.Nettoeinkommen2Bruttobelastung,
                                                                           EnumDiagrammType.Nettoeinkommen2Nettobelastung, EnumDiagrammType.Nettoeinkommen2BruttoBelastung2Nettobelastung,
                                                                           EnumDiagrammType.Gesamtbelastung2Zins2Tilgung, 
                                                                           EnumDiagrammType.ModulBRestschuldZibi }; 
          foreach (EnumDiagrammType diaType in diagrammTypesKombi) {
            if (!_dcCollection.Contains(diaType)) {
              ctlFlowDiaKombi.removeControl(ctlFlowDiaKombi.getControl(diaType));
            }
          }
        }
      }
      // Fremdmittel
      if (!ShowNoModulB) {
        EnumDiagrammType[] diagrammTypesFremdmittel  = new EnumDiagrammType[] { EnumDiagrammType.ModulBFinanzierungsbausteine };
        foreach (EnumDiagrammType diaType in diagrammTypesFremdmittel) {
          if (!_dcCollection.Contains(diaType)) {
            ctlFlowDiaFremd.removeControl(ctlFlowDiaFremd.getControl(diaType));
          }
        }
        // Varianten
        EnumDiagrammType[] diagrammTypesVarianten    = new EnumDiagrammType[] { EnumDiagrammType.ModulBVVBarwerte, EnumDiagrammType.ModulBVVObjektwert2Ausgaben2Einnahmen, 
                                                                        EnumDiagrammType.ModulBVVObjektwerte2Nettoaufwand}; 
        foreach (EnumDiagrammType diaType in diagrammTypesVarianten) {
          if (!_dcCollection.Contains(diaType)) {
            ctlFlowDiaVarianten.removeControl(ctlFlowDiaVarianten.getControl(diaType));
          }
        }
        // Zulagendiagramme
        EnumDiagrammType[] diagrammTypesRiester     = new EnumDiagrammType[] { EnumDiagrammType.ModulBRiester2Zins2Tilgung,
                                                                        EnumDiagrammType.ModulBRiester2Gesamtbelastung,
                                                                        EnumDiagrammType.ModulBRiester2GesamtaufwandAltogether,
                                                                        EnumDiagrammType.ModulBRiester2Zins2Tilgung2Gesamtbelastung,
                                                                        EnumDiagrammType.ModulBRiesterLaufzeit
                                                                      }; 
        foreach (EnumDiagrammType diaType in diagrammTypesRiester) {
          if (!_dcCollection.Contains(diaType)) {
            ctlFlowDiaRiester.removeControl(ctlFlowDiaRiester.getControl(diaType));
          }
        }
        // Wertentwicklung Immo / Fonds
        EnumDiagrammType[] diagrammWEImmoFonds       = new EnumDiagrammType[] { EnumDiagrammType.ModulBKMImmobilienwert2Kapitalvermoegen, EnumDiagrammType.ModulBKMZuwachs}; 
        foreach (EnumDiagrammType diaType in diagrammWEImmoFonds) {
          if (!_dcCollection.Contains(diaType)) {
            ctlFlowDiaKaufenMieten.removeControl(ctlFlowDiaKaufenMieten.getControl(diaType));
          }
        }
        // Wertentwicklung Immo / Geldanlage
        EnumDiagrammType[] diagrammWEImmoGeld       = new EnumDiagrammType[] { EnumDiagrammType.ModulBIGImmobilienwert2Kapitalvermoegen, EnumDiagrammType.ModulBIGZuwachs}; 
        foreach (EnumDiagrammType diaType in diagrammWEImmoGeld) {
          if (!_dcCollection.Contains(diaType)) {
            ctlFlowDiaImmoGeld.removeControl(ctlFlowDiaImmoGeld.getControl(diaType));
          }
        }
      }
    }

    /// <summary>
    /// Prefix tests on the lower-cased enum name; every V and Z type also starts with modulb, so
    /// isModulBItem is true for them as well.
    /// </summary>
    private bool isModulBItem(EnumDiagrammType diaType) {
      return diaType.ToString().ToLower().StartsWith("modulb");
    }
    private bool isModulVItem(EnumDiagrammType diaType) {
      return diaType.ToString().ToLower().StartsWith("modulbvv");
    }
    private bool isModulZItem(EnumDiagrammType diaType) {
      return (diaType.ToString().ToLower().StartsWith("modulbkm") || diaType.ToString().ToLower().StartsWith("modulbig"));
    }

    /// <summary>
    /// Keeps the Zulagen tab only if at least one Riester container says there are grants
    /// (HasRiester for the combined one); the checks stop at the first true.
    /// </summary>
    private void checkZulagen() {
      // Zulagenreiter i.A. in den Diagrammen immer vorhanden, es soll aber das komplette Tab entfernt werden, wenn es keine Zulagen gibt. Dies tun wir hier.
      bool tabIsNecessary = false;
      if (_dcCollection.Contains(EnumDiagrammType.ModulBRiester2Zins2Tilgung)) {
        tabIsNecessary      = ((DataContainerMBRiesterZinsTilgung)_dcCollection.get(EnumDiagrammType.ModulBRiester2Zins2Tilgung)).HasZulagen;
      }
      if (!tabIsNecessary) {
        if (_dcCollection.Contains(EnumDiagrammType.ModulBRiester2Gesamtbelastung)) {
          tabIsNecessary      = ((DataContainerMBRiesterGesamt)_dcCollection.get(EnumDiagrammType.ModulBRiester2Gesamtbelastung)).HasZulagen;
        }
      }
      if (!tabIsNecessary) {
        if (_dcCollection.Contains(EnumDiagrammType.ModulBRiester2GesamtaufwandAltogether)) {
          tabIsNecessary      = ((DataContainerMBRiesterAufwand)_dcCollection.get(EnumDiagrammType.ModulBRiester2GesamtaufwandAltogether)).HasZulagen;
        }
      }
      if (!tabIsNecessary) {
        if (_dcCollection.Contains(EnumDiagrammType.ModulBRiester2Zins2Tilgung2Gesamtbelastung)) {
          tabIsNecessary      = ((DataContainerMBRiesterZinsTilgungGesamtbelastung)_dcCollection.get(EnumDiagrammType.ModulBRiester2Zins2Tilgung2Gesamtbelastung)).HasRiester;
        }
      }
      if (!tabIsNecessary) {
        if (_dcCollection.Contains(EnumDiagrammType.ModulBRiesterLaufzeit)) {
          tabIsNecessary      = ((DataContainerMBRiesterLaufzeit)_dcCollection.get(EnumDiagrammType.ModulBRiesterLaufzeit)).HasZulagen;
        }
      }
      // Any FremdmittelRiester container with grants also keeps the tab.
      if (!tabIsNecessary) {
        foreach (DataContainerBase dc in _dcCollection) {
          if (dc.type == EnumDiagrammType.FremdmittelRiester) {
            if (((DataContainerFremdmittelRiester)dc).HasZulagen) {
              tabIsNecessary   = true;
              break;
            }
          }
        }
      }
      if (!tabIsNecessary) {
        tabDia.TabPages.Remove(tpDiaRiester);
      }
    }

    public void setAreaBackgroundColor(Color col) {
      chart.ChartAreas[0].BackColor = col;
    }
    public void setChartBackground(Color col) {
      chart.BackColor               = col;
    }
    #endregion Methoden

    #region Events
    #region EventHandler
    #region Button
    /// <summary>
    /// Handles a click in any diagram list. A type from a disabled module only shows a notice;
    /// otherwise the other lists are deselected, the chart is redrawn, and the style tabs and
    /// first-year box are shown or hidden for the new type.
    /// </summary>
    private void ctlFlowDia_selectionChanged(object sender) {
      _diaType           = ((LabelItem)sender).DiagrammType;
      _ID                = ((LabelItem)sender).ID;
      // B is checked first; since V and Z types are ModulB types too, the notice names V or Z as
      // an extra module when B is off.
      if (_showNoModulB && isModulBItem(_diaType)) {
        string addStuff   = "";
        if (isModulVItem(_diaType)) {
          addStuff        = " und dem Modul \"V - Variante\"";
        }
        else if (isModulZItem(_diaType)) {
          addStuff        = " und dem Modul \"Z - Zusätze\"";
        }
        string    msg     = "Sehr geehrter Kunde, \n";
        msg              += "diese Grafik kann nicht angezeigt werden, da diese nur in Verbindung mit dem MIBELIX-Optifi Modul \"B - Beratung\"" + addStuff + " zur Verfügung steht. ";
        msg              += "Zusätzlich kann diese Grafik in Verbindung mit Modul - B direkt im stark erweiterten Kundenausdruck ";
        msg              += "integriert werden.\n\n";
        msg              += "Für weitere Informationen zum Modul - B und ggf. eine kostenlose Demoversion wenden Sie sich bitte ";
        msg              += "unter 01234/5678-90 oder vertrieb@vertrieb-beispiel.example an den MIBELIX-Vertrieb.";
        MessageBox.Show(msg, "MIBELIX-Optifi Grafik", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      else if (_showNoModulV && isModulVItem(_diaType)) {
        string    msg     = "Sehr geehrter Kunde, \n";
        msg              += "diese Grafik kann nicht angezeigt werden, da diese nur in Verbindung mit dem MIBELIX-Optifi Modul \"V - Variante\" zur Verfügung steht. \n\n";
        msg              += "Für weitere Informationen zum Modul - B und ggf. eine kostenlose Demoversion wenden Sie sich bitte ";
        msg              += "unter 01234/5678-90 oder vertrieb@vertrieb-beispiel.example an den MIBELIX-Vertrieb.";
        MessageBox.Show(msg, "MIBELIX-Optifi Grafik", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      else if (_showNoModulZ && isModulZItem(_diaType)) {
        string    msg     = "Sehr geehrter Kunde, \n";
        msg              += "diese Grafik kann nicht angezeigt werden, da diese nur in Verbindung mit dem MIBELIX-Optifi Modul \"Z - Zusätze\" zur Verfügung steht. \n\n";
        msg              += "Für weitere Informationen zum Modul - B und ggf. eine kostenlose Demoversion wenden Sie sich bitte ";
        msg              += "unter 01234/5678-90 oder vertrieb@vertrieb-beispiel.example an den MIBELIX-Vertrieb.";
        MessageBox.Show(msg, "MIBELIX-Optifi Grafik", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      else {
        // The other lists are deselected before drawing so the highlighted entry matches the drawn
        // diagram.
        resetSelectionDia(sender);
        showData();

        tabChartStyle.Visible   = checkEnabled();
        chkFirstYear.Visible    = checkFirstYear();
      }
    }

    /// <summary>
    /// Deselects the lists on the other style tabs, then changes only the chart type and size; the
    /// series are not refilled.
    /// </summary>
    private void ctlFlowStyle_selectionChanged(object sender) {
      // Nicht verwendete können deselektiert werden
      foreach (TabPage tpStyle in tabChartStyle.TabPages) {
        foreach (CtlFlow ctl in tpStyle.Controls) {
          if (!((LabelItem)sender).Parent.Parent.Equals(ctl)) {
            ctl.resetSelection();
          }
        }
      }
      // Assumes the sender is a LabelItem whose grandparent is one of the style lists.
      _chartStyle = ((LabelItem)sender).StyleType;
      setChartType();
      resizeChart();
    }

    private void FrmCharts_Paint(object sender, PaintEventArgs e) {
    }
    #endregion Button

    #region anderes
    /// <summary>
    /// Prints chartPrint within the page margins and, for non-Riester types, a block of per-year
    /// extra text below it; the chart area shrinks by the text height plus 20 px.
    /// </summary>
    private void PrintDocument_PrintPage(object sender, PrintPageEventArgs e) {
      Rectangle mBounds     = e.MarginBounds;
      string    strText     = "";
      Size      sizeText    = Size.Empty;

      if (checkFirstYear()) {
        strText             = "Zusatzinformationen:";
        // Each year becomes a line like "[5] a : b", with its entries joined by " : "; with no
        // extra data only the heading is printed.
        for (int i = 0; _dcZusatzInfos != null && i < _dcZusatzInfos.getList().Count; i++) {
          DataItemYearZusatzinfos item = _dcZusatzInfos.getList()[i];
          strText             += "\n";
          strText     += "[" + item.Year.ToString() + "] ";
          for (int j = 0; j < item.getList().Count; j++) {
            strText   += (j == 0) ? item.getList()[j] : " : " + item.getList()[j];
          }
        }
        // Measures with the default printer's graphics at the margin width, so the wrapped text
        // height matches the printed output.
        Graphics g          = new PrinterSettings().CreateMeasurementGraphics();
        sizeText            = Size.Ceiling(g.MeasureString(strText, chartPrint.ChartAreas[0].Axes[0].LabelStyle.Font, mBounds.Width));
        g.Dispose();
        // Example: a 60 px text block leaves the chart 80 px shorter; the text then starts 10 px
        // below the chart, inside that 20 px gap.
        mBounds.Height      -= sizeText.Height;
        mBounds.Height      -= 20;                 // Abstand zum Diagramm
      }
      chartPrint.Printing.PrintPaint(e.Graphics, mBounds);

      if (checkFirstYear()) {
        StringFormat format       = new StringFormat();
        format.Alignment          = StringAlignment.Near;
      
        Rectangle rect            = new Rectangle(e.MarginBounds.Left, e.MarginBounds.Top + mBounds.Height + 10, mBounds.Width, sizeText.Height);
      
        Brush bgBrush             = new SolidBrush(_blackAndWhite ? _colorBWAreaBackground : _colorAreaBackground);
        e.Graphics.FillRectangle(bgBrush, rect);
        bgBrush.Dispose();

        e.Graphics.DrawString(strText, chartPrint.ChartAreas[0].Axes[0].LabelStyle.Font, Brushes.Black, rect, format);
      }
    }

    /// <summary>
    /// Shows the full extra text of a year marker when the mouse hits one, and hides the tooltip
    /// when nothing with a tag is hit.
    /// </summary>
    private void chart_GetToolTipText(object sender, ToolTipEventArgs e) {
      #region Tooltip ermitteln
      bool hasTag                       = false;
      string tagInfo                    = "";

      if (e.HitTestResult.Object != null) {
        if (e.HitTestResult.Object is CustomLabel) {
          CustomLabel cl                = (CustomLabel)e.HitTestResult.Object;
          if (cl.Text.Equals(_HITTESTVALUE)) {
            hasTag                      = true;
            tagInfo                     = (string)cl.Tag;
          }
        }
      }
      // A hit on an axis label image counts as tagged even if no CustomLabel is attached; tagInfo
      // then stays empty and the tooltip is neither shown nor hidden.
      if (e.HitTestResult.ChartElementType == ChartElementType.AxisLabelImage) {
        hasTag                          = true;
        if (e.HitTestResult.Object is CustomLabel) {
          CustomLabel cl                = (CustomLabel)e.HitTestResult.Object;
          tagInfo                       = (string)cl.Tag;
        }
      }
      #endregion Tooltip ermitteln
      if (hasTag) {
        if (!tagInfo.Equals("")) {
          toolie.Show(tagInfo, chart, e.X, e.Y);
        }
      }
      else {
        toolie.Hide(chart);
      }
    }

    /// <summary>
    /// Scales the four bottom buttons by the width ratio, then spreads the two middle buttons
    /// evenly between Close and Print, and refits the chart.
    /// </summary>
    private void FrmCharts_SizeChanged(object sender, EventArgs e) {
      double newFormWidth     = this.Width;
      // Example: from 800 to 1000 px the factor is 1.25, so a 170 px button becomes 212 px.
      double faktor           = newFormWidth / _formerFormWidth;
      cmdClose.Width          = (int)(cmdClose.Width * faktor);
      cmdPrint.Width          = (int)(cmdPrint.Width * faktor);
      cmdFullScreen.Width     = (int)(cmdFullScreen.Width * faktor);
      cmdClipboard.Width      = (int)(cmdClipboard.Width * faktor);

      _formerFormWidth        = this.Width;

      // This equals the gap between the right edge of Close and the left edge of Print. Example:
      // Close at 20 with width 170 and Print at 604 gives 414; minus two 170 px buttons leaves 74,
      // so 24 px per gap.
      int space               = pnlDockBottom.Width - cmdClose.Left - cmdClose.Width - (pnlDockBottom.Width - cmdPrint.Left); 
      space                   = (space - cmdFullScreen.Width - cmdClipboard.Width)/3;

      cmdFullScreen.Left      = cmdClose.Left + cmdClose.Width + space;
      cmdClipboard.Left       = cmdFullScreen.Left + cmdFullScreen.Width + space;
      resizeChart();
    }

    /// <summary>
    /// On a tab change, selects the first entry of that tab's list that is enabled and not flagged
    /// by isRed.
    /// </summary>
    private void tabDia_SelectedIndexChanged(object sender, EventArgs e) {
      CtlFlow ctl               = (CtlFlow)tabDia.SelectedTab.Controls[0];
      for (int i = 0; i < ctl.ItemCount; i++) {
        LabelItem li           = (LabelItem)ctl.getControl(i);
        if (li.Enabled && !li.isRed()) {
          ctl.selectLabelItem(li);
          break;
        }
      }
    }

    /// <summary>
    /// Draws the fixed-interest end line only for the Zibi diagram and only when the container gave
    /// a year above 0.
    /// </summary>
    private void chart_PostPaint(object sender, ChartPaintEventArgs e) {
      if ((_diaType == EnumDiagrammType.ModulBRestschuldZibi) && (_endeZibiJahr > 0) ) {
        _hlp.doPostPaint(_endeZibiJahr, _endeZibiMonat, e, getFittingPen());
      }
    }

    /// <summary>
    /// kommt der Aufruf von außen (createChartFromRemote), soll die Linie 6 breit sein,
    /// damit man im Ausdruck dann auch was davon sieht.
    /// </summary>
    /// <returns></returns>
    private Pen getFittingPen() {
      // Black and white mode picks the black pens; the remote case picks the wider pair.
      if (!_cameFromRemote) {
        return _blackAndWhite ? _penEndeZibiBw : _penEndeZibi;
      }
      else {
        return _blackAndWhite ? _penEndeZibiBwFromRemote : _penEndeZibiFromRemote;
      }
    }
    #endregion anderes
    #endregion EventHandler

    #region Formularevents
    /// <summary>
    /// Only the point labels change; the series are not refilled.
    /// </summary>
    private void chkPointLabels_CheckedChanged(object sender, EventArgs e) {
      _showLabels         = chkPointLabels.Checked;
      _hlp.refreshLabels(_showLabels);
    }

    /// <summary>
    /// Pruning must come before the default selection, otherwise an entry without data could be
    /// preselected. If neither list has entries, no diagram is selected.
    /// </summary>
    private void FrmCharts_Load(object sender, EventArgs e) {
      showOnlyItemsWithData();
      if (ctlFlowDiaEinzel.countItems() > 0) {
        ctlFlowDiaEinzel.SelectedControl  = ctlFlowDiaEinzel.getControl(0);
      }
      else if (ctlFlowDiaKombi.countItems() > 0) {
        // Index 1 is tpDiaKombi, the second page added to tabDia in InitializeComponent.
        tabDia.SelectedIndex              = 1;
        ctlFlowDiaKombi.SelectedControl   = ctlFlowDiaKombi.getControl(0);
      }
      ctlFlowStyleSaeule.SelectedControl  = ctlFlowStyleSaeule.getControl(0);

      // Setting Checked raises CheckedChanged only when the value actually changes, so a matching
      // value here causes no redraw.
      chkBlackWhite.Checked               = _blackAndWhite;

      chkPointLabels.Checked              = _showLabels;
      chkFirstYear.Checked                = _withoutFirstYear;

      resizeChart();
    }

    /// <summary>
    /// The flag goes to FillHandler before showData, because the refill reads it there.
    /// </summary>
    private void chkFirstYear_CheckedChanged(object sender, EventArgs e) {
      _withoutFirstYear               = chkFirstYear.Checked;
      _fillHdl.withoutFirstYear       = _withoutFirstYear;
      showData();
    }

    private void cmdPrint_Click(object sender, EventArgs e) {
      if (IsDemo) {
        string msg = "Ein Audruck ist in der Demoversion leider nicht möglich.\n";
        msg += "Bitte setzen Sie sich mit dem MIBELIX-Vertrieb (01234/5678-90) \n";
        msg += "in Verbindung und erwerben Sie die Vollversion.\n";
        MessageBox.Show(msg, "Demoversionsbeschränkung", MessageBoxButtons.OK, MessageBoxIcon.Information);
        return;
      }
      // The print page content comes from PrintDocument_PrintPage, which addEventHandler wired to
      // chartPrint's PrintDocument.
      _hlp.doPrint(chartPrint, _colorAxisLines, true, null);
    }

    /// <summary>
    /// Setting DialogResult closes the modal form.
    /// </summary>
    private void cmdClose_Click(object sender, EventArgs e) {
      DialogResult    = DialogResult.OK;
    }

    /// <summary>
    /// Updates FillHandler and the area and legend colours, then refills so the series are
    /// recoloured too.
    /// </summary>
    private void chkBlackWhite_CheckedChanged(object sender, EventArgs e) {
      _blackAndWhite                      = chkBlackWhite.Checked;
      _fillHdl.blackAndWhite              = _blackAndWhite;
      chart.ChartAreas[0].BackColor       = _blackAndWhite ? _colorBWAreaBackground : _colorAreaBackground;
      if (chart.Legends.Count > 0) {
        chart.Legends[0].BackColor        = _blackAndWhite ? _colorBWAreaBackground : _colorAreaBackground;
      }
      showData();
    }

    private void cmdFullScreen_Click(object sender, EventArgs e) {
      // Zusatzinfos entfernen
      bool hasCustomlabels                = chart.ChartAreas[0].AxisX.CustomLabels.Count > 0;
      // The year markers are taken off before serialising so the full-screen copy has none; they
      // are put back only if they were there before.
      _hlp.removeAllZusatzInfos(chart);

      // Serialisieren
      chart.Serializer.Content            = SerializationContents.All;
      
      System.IO.MemoryStream stream       = new System.IO.MemoryStream();
      // The whole chart state goes into the stream that FrmBigChart is built from.
      chart.Serializer.Save(stream);

      // Zusatzinfos wieder dran hängen
      if (hasCustomlabels) {
        addAllZusatzInfos(chart);
      }

      FrmBigChart frak            = new FrmBigChart(stream);
      frak.Text                   = this.Text + " / Vollbild";
      // The Zibi marker is drawn in PostPaint, not stored in the chart, so its data and pen are
      // passed separately.
      if (_diaType == EnumDiagrammType.ModulBRestschuldZibi) {
        frak.setExtraData(_endeZibiJahr, _endeZibiMonat, getFittingPen());
      }
      frak.ShowDialog();
      frak.Dispose();
      frak                        = null;
    }

    private void cmdClipboard_Click(object sender, EventArgs e) {
      // Zusatzinfos entfernen
      bool hasCustomlabels                = chart.ChartAreas[0].AxisX.CustomLabels.Count > 0;
      // The markers are removed for the image and re-added afterwards, as in cmdFullScreen_Click.
      _hlp.removeAllZusatzInfos(chart);

      chart.Serializer.Content            = SerializationContents.All;

      MemoryStream stream                 = new MemoryStream();
      // The chart is rendered as PNG into memory and turned into a Bitmap for the clipboard.
      chart.SaveImage(stream, ChartImageFormat.Png);
      Bitmap bmp                          = new Bitmap(stream);
      Clipboard.SetDataObject(bmp);

      // Zusatzinfos wieder dran hängen
      if (hasCustomlabels) {
        addAllZusatzInfos(chart);
      }
      MessageBox.Show("Die Grafik wurde erfolgreich in die Zwischenablage übertragen.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
    #endregion Formularevents

    /// <summary>
    /// Hides Form.ShowDialog with new, so checkZulagen runs only when the call goes through a
    /// FrmCharts reference.
    /// </summary>
    public new DialogResult ShowDialog() {
      checkZulagen();
      return base.ShowDialog();
    }

    private void cmdTest_Click(object sender, EventArgs e) {
      chart.Invalidate();
    }
    #endregion Events

    #region Designer
    /// <summary>
    /// components holds the tooltip; the base class disposes the controls.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the control tree: pnlDockTop with the diagram and style tabs, pnlDockFill with
    /// flowPanel and the option boxes, pnlDockBottom with the buttons and the hidden print chart.
    /// The page order in tabDia is Einzel, Kombi, Fremd, Riester, Varianten, KaufenMieten,
    /// ImmoGeld.
    /// </summary>
    private void InitializeComponent() {
      components                          = new System.ComponentModel.Container();
      ChartArea chartArea1                = new ChartArea();
      Legend legend1                      = new Legend();
      Series series1                      = new Series();
      ChartArea chartArea2                = new ChartArea();
      Legend legend2                      = new Legend();
      Series series2                      = new Series();
      tabDia                              = new TabControl();
      tpDiaEinzel                         = new TabPage();
      ctlFlowDiaEinzel                    = new CtlFlow();
      tpDiaKombi                          = new TabPage();
      ctlFlowDiaKombi                     = new CtlFlow();
      tpDiaFremd                          = new TabPage();
      ctlFlowDiaFremd                     = new CtlFlow();
      tpDiaRiester                        = new TabPage();
      ctlFlowDiaRiester                   = new CtlFlow();
      tpVarianten                         = new TabPage();
      ctlFlowDiaVarianten                 = new CtlFlow();
      tpDiaKaufenMieten                   = new TabPage();
      ctlFlowDiaKaufenMieten              = new CtlFlow();
      tpDiaImmoGeld                       = new TabPage();
      ctlFlowDiaImmoGeld                  = new CtlFlow();
      tpStyleSaeule                       = new TabPage();
      ctlFlowStyleSaeule                  = new CtlFlow();
      tabChartStyle                       = new TabControl();
      tpStyleBalken                       = new TabPage();
      ctlFlowStyleBalken                  = new CtlFlow();
      tpStyleLinie                        = new TabPage();
      ctlFlowStyleLinien                  = new CtlFlow();
      tpStyleFlaeche                      = new TabPage();
      ctlFlowStyleFlaeche                 = new CtlFlow();
      flowPanel                           = new FlowLayoutPanel();
      chart                               = new System.Windows.Forms.DataVisualization.Charting.Chart();
      toolie                              = new ToolTip(components);
      cmdClose                            = new Button();
      cmdPrint                            = new Button();
      chartPrint                          = new System.Windows.Forms.DataVisualization.Charting.Chart();
      pnlControls                         = new Panel();
      chkBlackWhite                       = new CheckBox();
      chkPointLabels                      = new CheckBox();
      chkFirstYear                        = new CheckBox();
      cmdFullScreen                       = new Button();
      pnlDockTop                          = new Panel();
      pnlDockBottom                       = new Panel();
      cmdTest                             = new Button();
      cmdClipboard                        = new Button();
      pnlDockFill                         = new Panel();
      tabDia.SuspendLayout();
      tpDiaEinzel.SuspendLayout();
      tpDiaKombi.SuspendLayout();
      tpDiaFremd.SuspendLayout();
      tpDiaRiester.SuspendLayout();
      tpVarianten.SuspendLayout();
      tpDiaKaufenMieten.SuspendLayout();
      tpDiaImmoGeld.SuspendLayout();
      tpStyleSaeule.SuspendLayout();
      tabChartStyle.SuspendLayout();
      tpStyleBalken.SuspendLayout();
      tpStyleLinie.SuspendLayout();
      tpStyleFlaeche.SuspendLayout();
      flowPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)chart).BeginInit();
      ((System.ComponentModel.ISupportInitialize)chartPrint).BeginInit();
      pnlControls.SuspendLayout();
      pnlDockTop.SuspendLayout();
      pnlDockBottom.SuspendLayout();
      pnlDockFill.SuspendLayout();
      this.SuspendLayout();
      // 
      // tabDia
      // 
      tabDia.Controls.Add(tpDiaEinzel);
      tabDia.Controls.Add(tpDiaKombi);
      tabDia.Controls.Add(tpDiaFremd);
      tabDia.Controls.Add(tpDiaRiester);
      tabDia.Controls.Add(tpVarianten);
      tabDia.Controls.Add(tpDiaKaufenMieten);
      tabDia.Controls.Add(tpDiaImmoGeld);
      tabDia.Dock                         = DockStyle.Top;
      tabDia.Location                     = new Point(10, 10);
      tabDia.Name                         = "tabDia";
      tabDia.Padding                      = new Point(6, 6);
      tabDia.SelectedIndex                = 0;
      tabDia.Size                         = new Size(774, 76);
      tabDia.TabIndex                     = 0;
      // 
      // tpDiaEinzel
      // 
      tpDiaEinzel.Controls.Add(ctlFlowDiaEinzel);
      tpDiaEinzel.Location                = new Point(4, 28);
      tpDiaEinzel.Name                    = "tpDiaEinzel";
      tpDiaEinzel.Padding                 = new Padding(3);
      tpDiaEinzel.Size                    = new Size(766, 44);
      tpDiaEinzel.TabIndex                = 0;
      tpDiaEinzel.Text                    = "Einzelauswertung";
      tpDiaEinzel.UseVisualStyleBackColor = true;
      // 
      // ctlFlowDiaEinzel
      // 
      ctlFlowDiaEinzel.Dock               = DockStyle.Fill;
      ctlFlowDiaEinzel.Location           = new Point(3, 3);
      ctlFlowDiaEinzel.Margin             = new Padding(0);
      ctlFlowDiaEinzel.Name               = "ctlFlowDiaEinzel";
      ctlFlowDiaEinzel.SelectedControl    = null;
      ctlFlowDiaEinzel.Size               = new Size(760, 38);
      ctlFlowDiaEinzel.TabIndex           = 0;
      // 
      // tpDiaKombi
      // 
      tpDiaKombi.Controls.Add(ctlFlowDiaKombi);
      tpDiaKombi.Location                 = new Point(4, 28);
      tpDiaKombi.Name                     = "tpDiaKombi";
      tpDiaKombi.Padding                  = new Padding(3);
      tpDiaKombi.Size                     = new Size(766, 44);
      tpDiaKombi.TabIndex                 = 1;
      tpDiaKombi.Text                     = "Kombinationen";
      tpDiaKombi.UseVisualStyleBackColor  = true;
      // 
      // ctlFlowDiaKombi
      // 
      ctlFlowDiaKombi.Dock                = DockStyle.Fill;
      ctlFlowDiaKombi.Location            = new Point(3, 3);
      ctlFlowDiaKombi.Margin              = new Padding(0);
      ctlFlowDiaKombi.Name                = "ctlFlowDiaKombi";
      ctlFlowDiaKombi.SelectedControl     = null;
      ctlFlowDiaKombi.Size                = new Size(760, 38);
      ctlFlowDiaKombi.TabIndex            = 1;
      // 
      // tpDiaFremd
      // 
      tpDiaFremd.Controls.Add(ctlFlowDiaFremd);
      tpDiaFremd.Location                 = new Point(4, 28);
      tpDiaFremd.Name                     = "tpDiaFremd";
      tpDiaFremd.Padding                  = new Padding(3);
      tpDiaFremd.Size                     = new Size(766, 44);
      tpDiaFremd.TabIndex                 = 2;
      tpDiaFremd.Text                     = "Fremdmittel";
      tpDiaFremd.UseVisualStyleBackColor  = true;
      // 
      // ctlFlowDiaFremd
      // 
      ctlFlowDiaFremd.Dock                = DockStyle.Fill;
      ctlFlowDiaFremd.Location            = new Point(3, 3);
      ctlFlowDiaFremd.Margin              = new Padding(0);
      ctlFlowDiaFremd.Name                = "ctlFlowDiaFremd";
      ctlFlowDiaFremd.SelectedControl     = null;
      ctlFlowDiaFremd.Size                = new Size(760, 38);
      ctlFlowDiaFremd.TabIndex            = 2;
      // 
      // tpDiaRiester
      // 
      tpDiaRiester.Controls.Add(ctlFlowDiaRiester);
      tpDiaRiester.Location               = new Point(4, 28);
      tpDiaRiester.Name                   = "tpDiaRiester";
      tpDiaRiester.Padding                = new Padding(3);
      tpDiaRiester.Size                   = new Size(766, 44);
      tpDiaRiester.TabIndex               = 4;
      tpDiaRiester.Text                   = "Zulagen";
      tpDiaRiester.UseVisualStyleBackColor = true;
      // 
      // ctlFlowDiaRiester
      // 
      ctlFlowDiaRiester.Dock              = DockStyle.Fill;
      ctlFlowDiaRiester.Location          = new Point(3, 3);
      ctlFlowDiaRiester.Margin            = new Padding(0);
      ctlFlowDiaRiester.Name              = "ctlFlowDiaRiester";
      ctlFlowDiaRiester.SelectedControl   = null;
      ctlFlowDiaRiester.Size              = new Size(760, 38);
      ctlFlowDiaRiester.TabIndex          = 1;
      // 
      // tpVarianten
      // 
      tpVarianten.Controls.Add(ctlFlowDiaVarianten);
      tpVarianten.Location                = new Point(4, 28);
      tpVarianten.Name                    = "tpVarianten";
      tpVarianten.Padding                 = new Padding(3);
      tpVarianten.Size                    = new Size(766, 44);
      tpVarianten.TabIndex                = 3;
      tpVarianten.Text                    = "Variantenvergleich";
      tpVarianten.UseVisualStyleBackColor = true;
      // 
      // ctlFlowDiaVarianten
      // 
      ctlFlowDiaVarianten.Dock            = DockStyle.Fill;
      ctlFlowDiaVarianten.Location        = new Point(3, 3);
      ctlFlowDiaVarianten.Margin          = new Padding(0);
      ctlFlowDiaVarianten.Name            = "ctlFlowDiaVarianten";
      ctlFlowDiaVarianten.SelectedControl = null;
      ctlFlowDiaVarianten.Size            = new Size(760, 38);
      ctlFlowDiaVarianten.TabIndex        = 0;
      // 
      // tpDiaKaufenMieten
      // 
      tpDiaKaufenMieten.Controls.Add(ctlFlowDiaKaufenMieten);
      tpDiaKaufenMieten.Location          = new Point(4, 28);
      tpDiaKaufenMieten.Name              = "tpDiaKaufenMieten";
      tpDiaKaufenMieten.Padding           = new Padding(3);
      tpDiaKaufenMieten.Size              = new Size(766, 44);
      tpDiaKaufenMieten.TabIndex          = 5;
      tpDiaKaufenMieten.Text              = "Kaufen / Mieten";
      tpDiaKaufenMieten.UseVisualStyleBackColor = true;
      // 
      // ctlFlowDiaKaufenMieten
      // 
      ctlFlowDiaKaufenMieten.Dock         = DockStyle.Fill;
      ctlFlowDiaKaufenMieten.Location     = new Point(3, 3);
      ctlFlowDiaKaufenMieten.Margin       = new Padding(0);
      ctlFlowDiaKaufenMieten.Name         = "ctlFlowDiaKaufenMieten";
      ctlFlowDiaKaufenMieten.SelectedControl = null;
      ctlFlowDiaKaufenMieten.Size         = new Size(760, 38);
      ctlFlowDiaKaufenMieten.TabIndex     = 2;
      // 
      // tpDiaImmoGeld
      // 
      tpDiaImmoGeld.Controls.Add(ctlFlowDiaImmoGeld);
      tpDiaImmoGeld.Location              = new Point(4, 28);
      tpDiaImmoGeld.Name                  = "tpDiaImmoGeld";
      tpDiaImmoGeld.Padding               = new Padding(3);
      tpDiaImmoGeld.Size                  = new Size(766, 44);
      tpDiaImmoGeld.TabIndex              = 6;
      tpDiaImmoGeld.Text                  = "Immobilien / Geldanlage";
      tpDiaImmoGeld.UseVisualStyleBackColor = true;
      // 
      // ctlFlowDiaImmoGeld
      // 
      ctlFlowDiaImmoGeld.Dock             = DockStyle.Fill;
      ctlFlowDiaImmoGeld.Location         = new Point(3, 3);
      ctlFlowDiaImmoGeld.Margin           = new Padding(0);
      ctlFlowDiaImmoGeld.Name             = "ctlFlowDiaImmoGeld";
      ctlFlowDiaImmoGeld.SelectedControl  = null;
      ctlFlowDiaImmoGeld.Size             = new Size(760, 38);
      ctlFlowDiaImmoGeld.TabIndex         = 3;
      // 
      // tpStyleSaeule
      // 
      tpStyleSaeule.Controls.Add(ctlFlowStyleSaeule);
      tpStyleSaeule.Location              = new Point(4, 28);
      tpStyleSaeule.Name                  = "tpStyleSaeule";
      tpStyleSaeule.Padding               = new Padding(3);
      tpStyleSaeule.Size                  = new Size(766, 44);
      tpStyleSaeule.TabIndex              = 0;
      tpStyleSaeule.Text                  = "Säule";
      tpStyleSaeule.UseVisualStyleBackColor = true;
      // 
      // ctlFlowStyleSaeule
      // 
      ctlFlowStyleSaeule.Dock             = DockStyle.Fill;
      ctlFlowStyleSaeule.Location         = new Point(3, 3);
      ctlFlowStyleSaeule.Margin           = new Padding(0);
      ctlFlowStyleSaeule.Name             = "ctlFlowStyleSaeule";
      ctlFlowStyleSaeule.SelectedControl  = null;
      ctlFlowStyleSaeule.Size             = new Size(760, 38);
      ctlFlowStyleSaeule.TabIndex         = 1;
      // 
      // tabChartStyle
      // 
      tabChartStyle.Controls.Add(tpStyleSaeule);
      tabChartStyle.Controls.Add(tpStyleBalken);
      tabChartStyle.Controls.Add(tpStyleLinie);
      tabChartStyle.Controls.Add(tpStyleFlaeche);
      tabChartStyle.Dock                  = DockStyle.Bottom;
      tabChartStyle.Location              = new Point(10, 94);
      tabChartStyle.Margin                = new Padding(3, 20, 3, 3);
      tabChartStyle.Name                  = "tabChartStyle";
      tabChartStyle.Padding               = new Point(6, 6);
      tabChartStyle.SelectedIndex         = 0;
      tabChartStyle.Size                  = new Size(774, 76);
      tabChartStyle.TabIndex              = 1;
      // 
      // tpStyleBalken
      // 
      tpStyleBalken.Controls.Add(ctlFlowStyleBalken);
      tpStyleBalken.Location              = new Point(4, 28);
      tpStyleBalken.Name                  = "tpStyleBalken";
      tpStyleBalken.Padding               = new Padding(3);
      tpStyleBalken.Size                  = new Size(766, 44);
      tpStyleBalken.TabIndex              = 1;
      tpStyleBalken.Text                  = "Balken";
      tpStyleBalken.UseVisualStyleBackColor = true;
      // 
      // ctlFlowStyleBalken
      // 
      ctlFlowStyleBalken.Dock             = DockStyle.Fill;
      ctlFlowStyleBalken.Location         = new Point(3, 3);
      ctlFlowStyleBalken.Margin           = new Padding(0);
      ctlFlowStyleBalken.Name             = "ctlFlowStyleBalken";
      ctlFlowStyleBalken.SelectedControl  = null;
      ctlFlowStyleBalken.Size             = new Size(760, 38);
      ctlFlowStyleBalken.TabIndex         = 0;
      // 
      // tpStyleLinie
      // 
      tpStyleLinie.Controls.Add(ctlFlowStyleLinien);
      tpStyleLinie.Location               = new Point(4, 28);
      tpStyleLinie.Name                   = "tpStyleLinie";
      tpStyleLinie.Padding                = new Padding(3);
      tpStyleLinie.Size                   = new Size(766, 44);
      tpStyleLinie.TabIndex               = 2;
      tpStyleLinie.Text                   = "Linie";
      tpStyleLinie.UseVisualStyleBackColor = true;
      // 
      // ctlFlowStyleLinien
      // 
      ctlFlowStyleLinien.Dock             = DockStyle.Fill;
      ctlFlowStyleLinien.Location         = new Point(3, 3);
      ctlFlowStyleLinien.Margin           = new Padding(0);
      ctlFlowStyleLinien.Name             = "ctlFlowStyleLinien";
      ctlFlowStyleLinien.SelectedControl  = null;
      ctlFlowStyleLinien.Size             = new Size(760, 38);
      ctlFlowStyleLinien.TabIndex         = 0;
      // 
      // tpStyleFlaeche
      // 
      tpStyleFlaeche.Controls.Add(ctlFlowStyleFlaeche);
      tpStyleFlaeche.Location             = new Point(4, 28);
      tpStyleFlaeche.Name                 = "tpStyleFlaeche";
      tpStyleFlaeche.Padding              = new Padding(3);
      tpStyleFlaeche.Size                 = new Size(766, 44);
      tpStyleFlaeche.TabIndex             = 3;
      tpStyleFlaeche.Text                 = "Fläche";
      tpStyleFlaeche.UseVisualStyleBackColor = true;
      // 
      // ctlFlowStyleFlaeche
      // 
      ctlFlowStyleFlaeche.Dock            = DockStyle.Fill;
      ctlFlowStyleFlaeche.Location        = new Point(3, 3);
      ctlFlowStyleFlaeche.Margin          = new Padding(0);
      ctlFlowStyleFlaeche.Name            = "ctlFlowStyleFlaeche";
      ctlFlowStyleFlaeche.SelectedControl = null;
      ctlFlowStyleFlaeche.Size            = new Size(760, 38);
      ctlFlowStyleFlaeche.TabIndex        = 0;
      // 
      // flowPanel
      // 
      flowPanel.AutoScroll                = true;
      flowPanel.BackColor                 = Color.White;
      flowPanel.Controls.Add(chart);
      flowPanel.Dock                      = DockStyle.Fill;
      flowPanel.Location                  = new Point(10, 5);
      flowPanel.Name                      = "flowPanel";
      flowPanel.Size                      = new Size(774, 318);
      flowPanel.TabIndex                  = 8;
      // 
      // chart
      // 
      chartArea1.Name                     = "ChartArea1";
      chart.ChartAreas.Add(chartArea1);
      legend1.Name                        = "Legend1";
      chart.Legends.Add(legend1);
      chart.Location                      = new Point(3, 3);
      chart.Name                          = "chart";
      series1.ChartArea                   = "ChartArea1";
      series1.Legend                      = "Legend1";
      series1.Name                        = "Series1";
      chart.Series.Add(series1);
      chart.Size                          = new Size(760, 315);
      chart.TabIndex                      = 9;
      chart.TabStop                       = false;
      chart.Text                          = "chart1";
      // 
      // toolie
      // 
      toolie.AutoPopDelay                 = 1000;
      toolie.InitialDelay                 = 500;
      toolie.ReshowDelay                  = 100;
      toolie.ToolTipIcon                  = ToolTipIcon.Info;
      // 
      // cmdClose
      // 
      cmdClose.Dock                       = DockStyle.Left;
      cmdClose.Location                   = new Point(20, 10);
      cmdClose.Name                       = "cmdClose";
      cmdClose.Size                       = new Size(170, 30);
      cmdClose.TabIndex                   = 5;
      cmdClose.Text                       = "Schließen";
      cmdClose.UseVisualStyleBackColor    = true;
      cmdClose.Click                     += new EventHandler(cmdClose_Click);
      // 
      // cmdPrint
      // 
      cmdPrint.Dock                       = DockStyle.Right;
      cmdPrint.Location                   = new Point(604, 10);
      cmdPrint.Name                       = "cmdPrint";
      cmdPrint.Size                       = new Size(170, 30);
      cmdPrint.TabIndex                   = 8;
      cmdPrint.Text                       = "Drucken";
      cmdPrint.UseVisualStyleBackColor    = true;
      cmdPrint.Click                     += new EventHandler(cmdPrint_Click);
      // 
      // chartPrint
      // 
      chartArea2.Name                     = "ChartArea1";
      chartPrint.ChartAreas.Add(chartArea2);
      legend2.Name                        = "Legend1";
      chartPrint.Legends.Add(legend2);
      chartPrint.Location                 = new Point(714, 0);
      chartPrint.Name                     = "chartPrint";
      series2.ChartArea                   = "ChartArea1";
      series2.Legend                      = "Legend1";
      series2.Name                        = "Series1";
      chartPrint.Series.Add(series2);
      chartPrint.Size                     = new Size(68, 42);
      chartPrint.TabIndex                 = 11;
      chartPrint.Text                     = "chart1";
      chartPrint.Visible                  = false;
      // 
      // pnlControls
      // 
      pnlControls.BackColor               = Color.White;
      pnlControls.Controls.Add(chkBlackWhite);
      pnlControls.Controls.Add(chkPointLabels);
      pnlControls.Controls.Add(chkFirstYear);
      pnlControls.Dock                    = DockStyle.Bottom;
      pnlControls.Location                = new Point(10, 323);
      pnlControls.Name                    = "pnlControls";
      pnlControls.Padding                 = new Padding(10, 0, 0, 0);
      pnlControls.Size                    = new Size(774, 26);
      pnlControls.TabIndex                = 18;
      pnlControls.TabStop                 = true;
      // 
      // chkBlackWhite
      // 
      chkBlackWhite.AutoSize              = true;
      chkBlackWhite.Dock                  = DockStyle.Left;
      chkBlackWhite.Location              = new Point(310, 0);
      chkBlackWhite.Name                  = "chkBlackWhite";
      chkBlackWhite.Padding               = new Padding(0, 0, 19, 0);
      chkBlackWhite.Size                  = new Size(155, 26);
      chkBlackWhite.TabIndex              = 4;
      chkBlackWhite.Text                  = "Schwarz/Weiss-Modus";
      chkBlackWhite.UseVisualStyleBackColor = true;
      chkBlackWhite.CheckedChanged       += new EventHandler(chkBlackWhite_CheckedChanged);
      // 
      // chkPointLabels
      // 
      chkPointLabels.AutoSize             = true;
      chkPointLabels.Checked              = true;
      chkPointLabels.CheckState           = CheckState.Checked;
      chkPointLabels.Dock                 = DockStyle.Left;
      chkPointLabels.Location             = new Point(148, 0);
      chkPointLabels.Name                 = "chkPointLabels";
      chkPointLabels.Padding              = new Padding(0, 0, 10, 0);
      chkPointLabels.Size                 = new Size(162, 26);
      chkPointLabels.TabIndex             = 3;
      chkPointLabels.Text                 = "Werte in Grafik einblenden";
      chkPointLabels.UseVisualStyleBackColor = true;
      chkPointLabels.CheckedChanged      += new EventHandler(chkPointLabels_CheckedChanged);
      // 
      // chkFirstYear
      // 
      chkFirstYear.AutoSize               = true;
      chkFirstYear.Dock                   = DockStyle.Left;
      chkFirstYear.Location               = new Point(10, 0);
      chkFirstYear.Name                   = "chkFirstYear";
      chkFirstYear.Padding                = new Padding(0, 0, 10, 0);
      chkFirstYear.Size                   = new Size(138, 26);
      chkFirstYear.TabIndex               = 2;
      chkFirstYear.Text                   = "1. Jahr ausblenden    ";
      chkFirstYear.UseVisualStyleBackColor = true;
      chkFirstYear.CheckedChanged        += new EventHandler(chkFirstYear_CheckedChanged);
      // 
      // cmdFullScreen
      // 
      cmdFullScreen.Location              = new Point(217, 10);
      cmdFullScreen.Margin                = new Padding(0);
      cmdFullScreen.Name                  = "cmdFullScreen";
      cmdFullScreen.Size                  = new Size(170, 30);
      cmdFullScreen.TabIndex              = 6;
      cmdFullScreen.Text                  = "Grafik als Vollbild";
      cmdFullScreen.UseVisualStyleBackColor = true;
      cmdFullScreen.Click                += new EventHandler(cmdFullScreen_Click);
      // 
      // pnlDockTop
      // 
      pnlDockTop.BackColor                = Color.WhiteSmoke;
      pnlDockTop.Controls.Add(tabChartStyle);
      pnlDockTop.Controls.Add(tabDia);
      pnlDockTop.Dock                     = DockStyle.Top;
      pnlDockTop.Location                 = new Point(0, 0);
      pnlDockTop.Name                     = "pnlDockTop";
      pnlDockTop.Padding                  = new Padding(10, 10, 10, 3);
      pnlDockTop.Size                     = new Size(794, 173);
      pnlDockTop.TabIndex                 = 21;
      pnlDockTop.TabStop                  = true;
      // 
      // pnlDockBottom
      // 
      pnlDockBottom.Controls.Add(cmdTest);
      pnlDockBottom.Controls.Add(cmdClipboard);
      pnlDockBottom.Controls.Add(cmdFullScreen);
      pnlDockBottom.Controls.Add(cmdClose);
      pnlDockBottom.Controls.Add(cmdPrint);
      pnlDockBottom.Controls.Add(chartPrint);
      pnlDockBottom.Dock                  = DockStyle.Bottom;
      pnlDockBottom.Location              = new Point(0, 522);
      pnlDockBottom.Name                  = "pnlDockBottom";
      pnlDockBottom.Padding               = new Padding(20, 10, 20, 10);
      pnlDockBottom.Size                  = new Size(794, 50);
      pnlDockBottom.TabIndex              = 22;
      pnlDockBottom.TabStop               = true;
      // 
      // cmdTest
      // 
      cmdTest.BackColor                   = Color.DarkRed;
      cmdTest.Location                    = new Point(193, 5);
      cmdTest.Name                        = "cmdTest";
      cmdTest.Size                        = new Size(24, 44);
      cmdTest.TabIndex                    = 12;
      cmdTest.Text                        = "T";
      cmdTest.UseVisualStyleBackColor     = false;
      cmdTest.Visible                     = false;
      cmdTest.Click                      += new EventHandler(cmdTest_Click);
      // 
      // cmdClipboard
      // 
      cmdClipboard.Location               = new Point(412, 10);
      cmdClipboard.Margin                 = new Padding(0);
      cmdClipboard.Name                   = "cmdClipboard";
      cmdClipboard.Size                   = new Size(170, 30);
      cmdClipboard.TabIndex               = 7;
      cmdClipboard.Text                   = "Grafik in Zwischenablage";
      cmdClipboard.UseVisualStyleBackColor = true;
      cmdClipboard.Click                 += new EventHandler(cmdClipboard_Click);
      // 
      // pnlDockFill
      // 
      pnlDockFill.Controls.Add(flowPanel);
      pnlDockFill.Controls.Add(pnlControls);
      pnlDockFill.Dock                    = DockStyle.Fill;
      pnlDockFill.Location                = new Point(0, 173);
      pnlDockFill.Name                    = "pnlDockFill";
      pnlDockFill.Padding                 = new Padding(10, 5, 10, 0);
      pnlDockFill.Size                    = new Size(794, 349);
      pnlDockFill.TabIndex                = 23;
      // 
      // FrmCharts
      // 
      this.AutoScaleDimensions            = new SizeF(6f, 13f);
      this.AutoScaleMode                  = AutoScaleMode.Font;
      this.BackColor                      = Color.WhiteSmoke;
      this.ClientSize                     = new Size(794, 572);
      this.Controls.Add(pnlDockFill);
      this.Controls.Add(pnlDockBottom);
      this.Controls.Add(pnlDockTop);
      this.MinimizeBox                    = false;
      this.MinimumSize                    = new Size(800, 600);
      this.Name                           = "FrmCharts";
      this.ShowInTaskbar                  = false;
      this.StartPosition                  = FormStartPosition.CenterParent;
      this.Text                           = "MIBELIX-Optifi Grafik";
      this.WindowState                    = FormWindowState.Maximized;
      this.Load                          += new EventHandler(FrmCharts_Load);
      tabDia.ResumeLayout(false);
      tpDiaEinzel.ResumeLayout(false);
      tpDiaKombi.ResumeLayout(false);
      tpDiaFremd.ResumeLayout(false);
      tpDiaRiester.ResumeLayout(false);
      tpVarianten.ResumeLayout(false);
      tpDiaKaufenMieten.ResumeLayout(false);
      tpDiaImmoGeld.ResumeLayout(false);
      tpStyleSaeule.ResumeLayout(false);
      tabChartStyle.ResumeLayout(false);
      tpStyleBalken.ResumeLayout(false);
      tpStyleLinie.ResumeLayout(false);
      tpStyleFlaeche.ResumeLayout(false);
      flowPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)chart).EndInit();
      ((System.ComponentModel.ISupportInitialize)chartPrint).EndInit();
      pnlControls.ResumeLayout(false);
      pnlControls.PerformLayout();
      pnlDockTop.ResumeLayout(false);
      pnlDockBottom.ResumeLayout(false);
      pnlDockFill.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion Designer
  }
}
