/*
 * Fills a Windows Forms chart with series built from many kinds of data container, with one public
 * fillAs method per chart type. Every fill method calls suspend before adding series: it pauses
 * series updates, copies the container's title and clears all existing series. It then creates
 * series through the shared SeriesHandler and lets the container add its own data points.
 * Per-chart settings such as stacking groups, first-year removal, zero padding or relabelled x
 * values come next, and resume rescales the axes and lets the chart redraw. The blackAndWhite and
 * withoutFirstYear flags are read during each fill, so they must be set before the call, while
 * Currency and withoutGradient are passed on to the series handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Mibelix.Banco.Charts.Classes
{
/// <summary>
/// Keeps one SeriesHandler for its whole lifetime, so the Currency and withoutGradient values
/// pushed to it stay set on that handler for every later fill call on this instance.
/// </summary>
public class FillHandler
{
    /// <summary>
    /// Passed to every createSerie call and read by getSeriesColorByIndex and the legend items in
    /// fillAsRestschuldZibi and fillAsMBRiesterAufwand. It must be set before a fill method runs; a
    /// chart filled earlier keeps the colors it was given then.
    /// </summary>
    public bool blackAndWhite { get; set; } = false;
    /// <summary>
    /// When true, each checkFirstYear call drops the first point of its series. Fills that never
    /// call checkFirstYear, such as fillAsMBBausteine, the variant fills and the owner and tenant
    /// comparisons, show every point regardless.
    /// </summary>
    public bool withoutFirstYear { get; set; } = false;
    /// <summary>
    /// Write-only: the value is not stored here but handed straight to the series handler, so
    /// nothing in this class can read it back.
    /// </summary>
    public bool withoutGradient
    {
        set
        {
            if (_seriesHdl != null)
                _seriesHdl.WithoutGradient = value;
        }
    }

    /// <summary>
    /// Backing field for Currency, so the getter can return the last value set even though the
    /// series handler receives its own copy.
    /// </summary>
    private string _currency = null;

    public string Currency
    {
        get { return _currency; }
        // Stores the value first, then forwards it to the series handler so series created by
        // later fill calls are made by a handler that holds the same currency.
        set
        {
            _currency = value;
            if (_seriesHdl != null)
                _seriesHdl.Currency = _currency;
        }
    }

    /// <summary>
    /// Source of every series in this class and of the fixed palette colors read by
    /// getSeriesColorByIndex and fillAsMBRiesterAufwand.
    /// </summary>
    SeriesHandler _seriesHdl = new SeriesHandler();

    /// <summary>
    /// Series display names. The chart's series collection keys series by name, so one chart must
    /// not get two series with the same text, and several fills look series up again by these names
    /// after adding them.
    /// </summary>
    private const string BRUTTOBELASTUNG = "Bruttobelastung";
    private const string NETTOBELASTUNG = "Nettobelastung";
    private const string NETTOEINKOMMEN = "Nettoeinkommen";
    private const string STEUERVORTEIL = "Steuervorteil";
    private const string ABSCHREIBUNG = "Abschreibung";
    private const string GESAMTZINSEN = "Gesamtzinsen";
    private const string GESAMTTILGUNG = "Gesamttilgung";
    private const string GESAMTAUSGABEN = "Gesamtausgaben";
    private const string RESTSCHULD = "Restschuld";
    private const string OBJEKTWERT = "Objektwert";
    private const string GESAMTBELASTUNG = "Gesamtbelastung";
    private const string ZINSEN = "Zinsen";
    private const string TILGUNG = "Tilgung";

    private const string ZINSEN_JAEHRLICH = "Zinsen jährlich";
    private const string TILGUNG_JAEHRLICH = "Tilgung jährlich";
    private const string TILGUNG_EIGENE_JAEHRLICH = "eigener Tilgungsanteil jährlich";
    private const string TILGUNG_RIESTER_JAEHRLICH = "Tilgungsanteil Wohnriester jährlich";

    private const string FINANZIERUNGSBAUSTEINE = "Finanzierungsbausteine";
    private const string OBJEKTWERT_AM_ENDE = "Objektwert am Ende der Finanzierung";
    private const string OBJEKTANTEIL_AM_ENDE = "bezahlter Objektanteil am Ende der Finanzierung";
    private const string RIESTER_GESAMT = "Gesamtbetrag Wohnriester-Förderung";
    private const string NETTOAUFWAND_GESAMT = "gesamter Nettoaufwand über alle Jahre";
    private const string EIGENKAPITAL_BARWERT = "Barwert Eigenkapital";
    private const string AUSGABEN_BARWERT = "Barwert Ausgaben";
    /// <summary>
    /// Unlike the other names this one is public and static, so it is readable from outside the
    /// class; fillAsMBVVBarwerte appends the variant number to it for every variant after the
    /// first.
    /// </summary>
    public static string NETTO_BARWERT = "Netto Barwert";
    private const string RESTSCHULD_BARWERT = "Barwert Restschuld";
    private const string EINNAHMEN_BARWERT = "Barwert Einnahmen";
    private const string ENTLASTUNGEN_BARWERT = "Barwert Entlastungen";
    /// <summary>
    /// Name for the helper series in fillAsMBVVObjektAusEin that is kept out of the legend.
    /// </summary>
    private const string EMPTY1 = "empty1";
    private const string EMPTY2 = "empty2";

    private const string BRUTTO_AUSGABEN = "Bruttoausgaben";
    private const string EINNAHMEN = "Einnahmen";
    private const string NETTO_AUSGABEN = "Nettoausgaben";
    private const string RIESTER = "Wohnriester-Förderung";
    private const string RIESTER_ZULAGE = "Wohnriester Zulage";
    private const string RIESTER_AUFWAND = "Wohnriester-Förderung";
    private const string RIESTER_LAUFZEIT_OHNE = "Restschuld des Darlehens ohne Zulagen";
    private const string RIESTER_LAUFZEIT_MIT = "Restschuld des Darlehen mit Zulagen";
    private const string MIETEINNAHMEN = "Mieteinnahmen";
    private const string STEUERNACHZAHLUNGEN = "Steuernachzahlungen";
    private const string IMMOBILIENWERT = "Immobilienwert";
    private const string KAPITALEINSATZ = "Kapitaleinsatz";
    private const string IMMOBILIENANTEIL = "Immobilienanteil";
    private const string KAPTIALVERMOEGEN = "Kapitalvermögen";
    private const string ZUWACHS_INSGESAMT_EIGENTUEMER = "Wertzuwachs insgesamt für Eigentümer";
    private const string ZUWACHS_INSGESAMT_MIETER = "Wertzuwachs insgesamt für Mieter";
    private const string ZUWACHS_INSGESAMT_ANLEGER = "Wertzuwachs insgesamt für Anleger";
    private const string ZUWACHS_JAEHRLICH_EIGENTUEMER = "Wertzuwachs jährlich für Eigentümer";
    private const string ZUWACHS_JAEHRLICH_MIETER = "Wertzuwachs jährlich für Mieter";
    private const string ZUWACHS_JAEHRLICH_ANLEGER = "Wertzuwachs jährlich für Anleger";

    #region Punkt 1 "DataContainerBruttobelastung"

    /// <summary>
    /// Single red series of gross burden values. It gets no zero padding, and with withoutFirstYear
    /// set its first point is removed after it has been added to the chart.
    /// </summary>
    public void fillAsBruttobelastung(Chart chart, DataContainerBruttobelastung dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(BRUTTOBELASTUNG, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Bruttobelastung);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        resume(chart);
    }

    #endregion

    #region Punkt 2 "DataContainerNettobelastung"

    /// <summary>
    /// Single blue series. Padding in blowUpDataPoints only happens when the chart holds more than
    /// one series, so this series keeps its own x range.
    /// </summary>
    public void fillAsNettobelastung(Chart chart, DataContainerNettobelastung dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(NETTOBELASTUNG, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Nettobelastung);
        chart.Series.Add(s);
        blowUpDataPoints(chart);
        checkFirstYear(s, withoutFirstYear);
        resume(chart);
    }

    #endregion

    #region Punkt 3 "DataContainerNettoeinkommen"

    /// <summary>
    /// Single green series of net income values; the order of steps is the same as in
    /// fillAsNettobelastung.
    /// </summary>
    public void fillAsNettoeinkommen(Chart chart, DataContainerNettoeinkommen dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(NETTOEINKOMMEN, Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Nettoeinkommen);
        chart.Series.Add(s);
        blowUpDataPoints(chart);
        checkFirstYear(s, withoutFirstYear);
        resume(chart);
    }

    #endregion

    #region Punkt 4 "DataContainerSteuervorteil"

    /// <summary>
    /// Single green series of tax advantage values, built in the same order as the other
    /// single-series fills that call blowUpDataPoints.
    /// </summary>
    public void fillAsSteuervorteil(Chart chart, DataContainerSteuervorteil dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(STEUERVORTEIL, Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Steuervorteil);
        chart.Series.Add(s);
        blowUpDataPoints(chart);
        checkFirstYear(s, withoutFirstYear);
        resume(chart);
    }

    #endregion

    #region Punkt 5 "DataContainerAbschreibung"

    /// <summary>
    /// Single orange series of depreciation values.
    /// </summary>
    public void fillAsAbschreibung(Chart chart, DataContainerAbschreibung dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(ABSCHREIBUNG, Enums.EnumSeriesColors.Orange, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Abschreibung);
        chart.Series.Add(s);
        blowUpDataPoints(chart);
        checkFirstYear(s, withoutFirstYear);
        resume(chart);
    }

    #endregion

    #region Punkt 6 "DataContainerGesamtzinsen"

    /// <summary>
    /// Plots the container's Zinsen values under the Gesamtzinsen display name.
    /// </summary>
    public void fillAsGesamtzinsen(Chart chart, DataContainerGesamtzinsen dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(GESAMTZINSEN, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Zinsen);
        chart.Series.Add(s);
        blowUpDataPoints(chart);
        checkFirstYear(s, withoutFirstYear);
        resume(chart);
    }

    #endregion

    #region Punkt 7 "DataContainerGesamttilgung"

    /// <summary>
    /// Plots the container's Tilgung values under the Gesamttilgung name, without the zero padding
    /// step.
    /// </summary>
    public void fillAsGesamttilgung(Chart chart, DataContainerGesamttilgung dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(GESAMTTILGUNG, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Tilgung);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        resume(chart);
    }

    #endregion

    #region Punkt 8 "DataContainerGesamtausgaben"

    /// <summary>
    /// Single red series of total expense values, without zero padding.
    /// </summary>
    public void fillAsGesamtausgaben(Chart chart, DataContainerGesamtausgaben dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(GESAMTAUSGABEN, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Gesamtausgaben);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        resume(chart);
    }

    #endregion

    #region Punkt 9 "DataContainerRestschuld"

    /// <summary>
    /// Single blue series of remaining debt values.
    /// </summary>
    public void fillAsRestschuld(Chart chart, DataContainerRestschuld dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(RESTSCHULD, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Restschuld);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        resume(chart);
    }

    #endregion

    #region Punkt 10 "DataContainerRestschuld"

    /// <summary>
    /// Same remaining-debt series as fillAsRestschuld but green, with a rebuilt legend added
    /// afterwards.
    /// </summary>
    public void fillAsRestschuldZibi(Chart chart, DataContainerMBRestschuldZibi dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(RESTSCHULD, Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Restschuld);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        // All legends are removed and one new legend named Legende from ChartHelper is added, so
        // Legends[0] below is always that new legend.
        chart.Legends.Clear();
        chart.Legends.Add(new ChartHelper(chart).initLegend("Legende"));
        // Adds a custom legend entry for the end of the fixed-rate period: orange in color mode,
        // black in black-and-white mode.
        if (!blackAndWhite)
            chart.Legends[0].CustomItems.Add(new LegendItem() { Color = Color.Orange, Name = "Ende der Sollzinsbindung", BorderColor = Color.Orange });
        else
            chart.Legends[0].CustomItems.Add(new LegendItem() { Color = Color.Black, Name = "Ende der Sollzinsbindung", BorderColor = Color.Black });
        resume(chart);
    }

    #endregion

    #region Punkt 11 "DataContainerObjektwert"

    public void fillAsObjektwert(Chart chart, DataContainerObjektwert dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(OBJEKTWERT, Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Objektwert);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        resume(chart);
    }

    #endregion

    #region Punkt 12 "DataContainerBruttoNetto" BruttoNetto

    /// <summary>
    /// Gross and net burden as two series. Both lose their first point before blowUpDataPoints
    /// runs, so the padding works on the shortened ranges. For example, with gross on 2020 to 2040
    /// and net on 2022 to 2040, checkFirstYear leaves 2021 to 2040 and 2023 to 2040, and net is
    /// then padded with zero points for 2021 and 2022.
    /// </summary>
    public void fillAsBruttoNetto(Chart chart, DataContainerBruttoNetto dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(BRUTTOBELASTUNG, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Bruttobelastung);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(NETTOBELASTUNG, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Nettobelastung);
        chart.Series.Add(s);

        checkFirstYear(s, withoutFirstYear);
        blowUpDataPoints(chart);
        resume(chart);
    }

    #endregion

    #region Punkt 12 "DataContainerNettoBrutto" NettoBrutto

    /// <summary>
    /// Net income and gross burden as two series, first-year removal before padding, as in
    /// fillAsBruttoNetto.
    /// </summary>
    public void fillAsNettoBrutto(Chart chart, DataContainerNettoBrutto dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(NETTOEINKOMMEN, Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Nettoeinkommen);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(BRUTTOBELASTUNG, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Bruttobelastung);
        chart.Series.Add(s);

        checkFirstYear(s, withoutFirstYear);
        blowUpDataPoints(chart);
        resume(chart);
    }

    #endregion

    #region Punkt 12 "DataContainerNettoNetto" NettoNetto

    /// <summary>
    /// Net income and net burden as two series, built in the same order as fillAsBruttoNetto.
    /// </summary>
    public void fillAsNettoNetto(Chart chart, DataContainerNettoNetto dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(NETTOEINKOMMEN, Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Nettoeinkommen);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(NETTOBELASTUNG, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Nettobelastung);
        chart.Series.Add(s);

        checkFirstYear(s, withoutFirstYear);
        blowUpDataPoints(chart);
        resume(chart);
    }

    #endregion

    #region Punkt 12 "DataContainerNettoBruttoNetto" NettoBruttoNetto

    /// <summary>
    /// Three series (net income, gross burden, net burden). Each is trimmed as it is added, and all
    /// three are padded to the common x range at the end.
    /// </summary>
    public void fillAsNettoBruttoNetto(Chart chart, DataContainerNettoBruttoNetto dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(NETTOEINKOMMEN, Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Nettoeinkommen);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(BRUTTOBELASTUNG, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Bruttobelastung);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(NETTOBELASTUNG, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Nettobelastung);
        chart.Series.Add(s);

        checkFirstYear(s, withoutFirstYear);
        blowUpDataPoints(chart);
        resume(chart);
    }

    #endregion

    #region Punkt 13 "DataContainerGesamtZinsTilgung"

    /// <summary>
    /// Total burden, interest and repayment as three plain series padded to one common x range.
    /// </summary>
    public void fillAsGesamtZinsTilgung(Chart chart, DataContainerGesamtZinsTilgung dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(GESAMTBELASTUNG, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Gesamtbelastung);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(ZINSEN, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Zinsen);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(TILGUNG, Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Tilgung);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        blowUpDataPoints(chart);
        resume(chart);
    }

    #endregion

    #region Punkt M1 "MBBausteine"

    /// <summary>
    /// Builds one series with a point per financing component, binding labels and values directly
    /// instead of going through the container's addDataPoints2Series. When cameFromClipping is
    /// true, fbClipping must not be null: it receives one entry per component, and the points get
    /// empty x values and labels.
    /// </summary>
    public void fillAsMBBausteine(Chart chart, DataContainerMBBausteine dc, bool cameFromClipping = false, Fremdmittelbausteine4Clipping fbClipping = null)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(FINANZIERUNGSBAUSTEINE, Enums.EnumSeriesColors.Orange, blackAndWhite);
        // Gradient fill is switched off for this series only, whatever withoutGradient was set to.
        s.BackGradientStyle = GradientStyle.None;
        List<string> xValues = new List<string>();
        List<double> yValues = new List<double>();

        for (int i = 0; i < dc.getList().Count; i++)
        {
            DataItemPiece di = dc.getList()[i];
            // In clipping mode the component name goes into the fbClipping entry, and the chart
            // point gets an empty x value.
            if (cameFromClipping)
            {
                xValues.Add("");
                fbClipping.add(new Fremdmittelbaustein4Clipping { Bezeichung = di.Text, Value = di.Value });
            }
            else
            {
                xValues.Add(di.Text);
            }
            yValues.Add(di.Value);
        }
        // DataBindXY creates one point per list item in list order, so Points[i] in the next loop
        // belongs to item i of dc.getList().
        s.Points.DataBindXY(xValues.ToArray(), yValues.ToArray());

        for (int i = 0; i < dc.getList().Count; i++)
        {
            DataItemPiece di = dc.getList()[i];
            DataPoint dp = s.Points[i];
            dp.Label = cameFromClipping ? "" : di.Text;
            // Colors come from the palette by position: the first component is orange, the second
            // green, the third red, and so on.
            dp.Color = getSeriesColorByIndex(i);

            // Writes the point's color to fbClipping.getList()[i], which assumes entry i is the
            // one added for item i in the first loop; that holds when fbClipping's list was empty
            // before this call.
            if (cameFromClipping)
                fbClipping.getList()[i].ColorRGB = dp.Color;

            // The Exploded custom property makes the chart offset this point's slice in pie-type
            // charts.
            if (di.Exploded)
                dp.CustomProperties = "Exploded = true";
        }
        chart.Series.Add(s);
        resume(chart);
    }

    #endregion

    #region Punkt M3 "DataContainerFremdmittel"

    /// <summary>
    /// Yearly repayment and yearly interest as two series, trimmed and then padded to a common x
    /// range.
    /// </summary>
    public void fillAsFremdmittel(Chart chart, DataContainerFremdmittel dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(TILGUNG_JAEHRLICH, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Tilgung);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(ZINSEN_JAEHRLICH, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Zinsen);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        blowUpDataPoints(chart);
        resume(chart);
    }

    #endregion

    #region Punkt M4 "DataContainerFremdmittelRiester"

    /// <summary>
    /// Three stacked columns per x value: own repayment and allowance share the stack group Group1,
    /// so they sit on top of each other, while interest is stacked alone as Group2 in a column
    /// beside them.
    /// </summary>
    public void fillAsFremdmittelRiester(Chart chart, DataContainerFremdmittelRiester dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(TILGUNG_EIGENE_JAEHRLICH, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Tilgung);
        s.ChartType = SeriesChartType.StackedColumn;
        s["StackedGroupName"] = "Group1";
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        // The allowance series name comes from the container's composeZulagenChartLegende, so it
        // can differ between containers.
        s = _seriesHdl.createSerie(dc.composeZulagenChartLegende(), Enums.EnumSeriesColors.Orange, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Zulagen);
        s.ChartType = SeriesChartType.StackedColumn;
        s["StackedGroupName"] = "Group1";
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(ZINSEN_JAEHRLICH, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Zinsen);
        s.ChartType = SeriesChartType.StackedColumn;
        s["StackedGroupName"] = "Group2";
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        blowUpDataPoints(chart);
        resume(chart);
    }

    #endregion

    #region Punkt M5 "MBVVObjektNetto"

    /// <summary>
    /// One series per value kind (object value, paid share, optional allowances, total net cost),
    /// with one point per variant. The x values are then replaced by variant labels.
    /// </summary>
    public void fillAsMBVVObjektNetto(Chart chart, DataContainerMBVVObjektNetto dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(OBJEKTWERT_AM_ENDE, Enums.EnumSeriesColors.Purple, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Objektwert);
        chart.Series.Add(s);

        s = _seriesHdl.createSerie(OBJEKTANTEIL_AM_ENDE, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Objektanteil);
        chart.Series.Add(s);

        // The allowance series is added only when the container reports allowances, so the chart
        // has three or four series.
        if (dc.HasZulagen)
        {
            s = _seriesHdl.createSerie(dc.composeZulagenChartLegende(), Enums.EnumSeriesColors.Green, blackAndWhite);
            dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Zulagen);
            chart.Series.Add(s);
        }

        s = _seriesHdl.createSerie(NETTOAUFWAND_GESAMT, Enums.EnumSeriesColors.Orange, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Nettoaufwand);
        chart.Series.Add(s);

        List<string> varianten = new List<string>();
        // Iterating the container itself yields its variants, one legend line each, in the form
        // "Variante n = text".
        foreach (DataItemVariante div in dc)
            varianten.Add("Variante " + div.Number.ToString() + " = " + div.Text);

        // onlyLegend is false, so every point's x value is overwritten with "Variante 1",
        // "Variante 2", … by position before the legend is built.
        switch2Varianten(chart, varianten.ToArray(), false);
        resume(chart);
    }

    #endregion

    #region Punkt M6 "MBVVBarwerte"

    /// <summary>
    /// Adds a group of present-value series for each variant. The series for optional parts
    /// (equity, remaining debt, income, relief) appear only when the container reports them;
    /// expenses and the net value line are always added.
    /// </summary>
    public void fillAsMBVVBarwerte(Chart chart, DataContainerMBVVBarwerte dc)
    {
        suspend(chart, dc);
        for (int i = 0; i < dc.getList().Count; i++)
        {
            // The name suffix keeps series names unique across variants: variant 0 uses the bare
            // names, variant 1 appends "1", variant 2 appends "2".
            string text = i == 0 ? "" : i.ToString();
            Series serie = null;

            if (dc.hasEigenkapital())
            {
                serie = _seriesHdl.createSerie(EIGENKAPITAL_BARWERT + text, Enums.EnumSeriesColors.Orange, blackAndWhite);
                dc.addDataPoints2Series(serie, Enums.EnumDataContainerValues.Eigenkapital, i);
                // PointWidth 1.0 with the Area type makes each area series fill its whole x slot.
                serie.CustomProperties = "PointWidth = 1.0";
                serie.ChartType = SeriesChartType.Area;
                serie.BorderWidth = 1;
                chart.Series.Add(serie);
            }

            serie = _seriesHdl.createSerie(AUSGABEN_BARWERT + text, Enums.EnumSeriesColors.Red, blackAndWhite);
            dc.addDataPoints2Series(serie, Enums.EnumDataContainerValues.Ausgaben, i);
            serie.CustomProperties = "PointWidth = 1.0";
            serie.ChartType = SeriesChartType.Area;
            serie.BorderWidth = 1;
            chart.Series.Add(serie);

            if (dc.hasRestschuld())
            {
                serie = _seriesHdl.createSerie(RESTSCHULD_BARWERT + text, Enums.EnumSeriesColors.Purple, blackAndWhite);
                dc.addDataPoints2Series(serie, Enums.EnumDataContainerValues.Restschuld, i);
                serie.CustomProperties = "PointWidth = 1.0";
                serie.ChartType = SeriesChartType.Area;
                serie.BorderWidth = 1;
                chart.Series.Add(serie);
            }

            if (dc.hasEinnahmen())
            {
                serie = _seriesHdl.createSerie(EINNAHMEN_BARWERT + text, Enums.EnumSeriesColors.Green, blackAndWhite);
                dc.addDataPoints2Series(serie, Enums.EnumDataContainerValues.Einnahmen, i);
                serie.CustomProperties = "PointWidth = 1.0";
                serie.ChartType = SeriesChartType.Area;
                serie.BorderWidth = 1;
                chart.Series.Add(serie);
            }

            if (dc.hasEntlastungen())
            {
                serie = _seriesHdl.createSerie(ENTLASTUNGEN_BARWERT + text, Enums.EnumSeriesColors.Gray, blackAndWhite);
                dc.addDataPoints2Series(serie, Enums.EnumDataContainerValues.Entlastungen, i);
                serie.CustomProperties = "PointWidth = 1.0";
                serie.ChartType = SeriesChartType.Area;
                serie.BorderWidth = 1;
                chart.Series.Add(serie);
            }

            // The net value is drawn as a thicker line rather than an area, so it stays visible
            // over the stacked areas.
            serie = _seriesHdl.createSerie(NETTO_BARWERT + text, Enums.EnumSeriesColors.Blue, blackAndWhite);
            dc.addDataPoints2Series(serie, Enums.EnumDataContainerValues.Nettobarwert, i);
            serie.CustomProperties = "PointWidth = 1.0";
            serie.ChartType = SeriesChartType.Line;
            serie.BorderWidth = 3;
            // Inserted at position 1 instead of appended. Position 1 always exists because the
            // expense series was added just before. With two variants and only expenses: after
            // variant 0 the order is Ausgaben, Netto; after variant 1 it is Ausgaben, Netto1,
            // Netto, Ausgaben1.
            chart.Series.Insert(1, serie);
        }

        List<string> varianten = new List<string>();
        foreach (DataItemVariante div in dc)
            varianten.Add("Variante " + div.Number.ToString() + " = " + div.Text);

        // onlyLegend is true, so the points keep their x values from the container and only the
        // variant legend is added.
        switch2Varianten(chart, varianten.ToArray(), true);
        resume(chart);

    }

    #endregion

    #region Punkt M7 "MBVVObjektAusEin"

    /// <summary>
    /// Paid share, gross expenses, income and net expenses per variant, plus a hidden helper
    /// series. All x values are then replaced by variant labels.
    /// </summary>
    public void fillAsMBVVObjektAusEin(Chart chart, DataContainerMBVVObjektAusEin dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(OBJEKTANTEIL_AM_ENDE, Enums.EnumSeriesColors.Orange, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Objektanteil);
        chart.Series.Add(s);

        s = _seriesHdl.createSerie(BRUTTO_AUSGABEN, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Bruttoausgaben);
        chart.Series.Add(s);

        s = _seriesHdl.createSerie(EINNAHMEN, Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Einnahmen);
        chart.Series.Add(s);

        s = _seriesHdl.createSerie(NETTO_AUSGABEN, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Nettoausgaben);
        chart.Series.Add(s);

        s = _seriesHdl.createSerie(EMPTY2, Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Empty);
        // The helper series stays out of the legend but still counts as a series when
        // switch2Varianten relabels points.
        s.IsVisibleInLegend = false;
        chart.Series.Add(s);

        List<string> varianten = new List<string>();
        foreach (DataItemVariante div in dc)
            varianten.Add("Variante " + div.Number.ToString() + " = " + div.Text);

        switch2Varianten(chart, varianten.ToArray(), false);
        resume(chart);
    }

    #endregion

    #region Punkt M8 "MBVVNettobelastung"

    /// <summary>
    /// One series per variant, named "Variante 1", "Variante 2", …, each colored by its position
    /// through getSeriesColorByIndex. Each is filled from its own list item.
    /// </summary>
    public void fillAsMBVVNettobelastung(Chart chart, DataContainerMBVVNettobelastung dc)
    {
        suspend(chart, dc);
        for (int i = 0; i < dc.getList().Count; i++)
        {
            // Series numbering starts at 1, while the loop index starts at 0.
            string text = (i + 1).ToString();
            Series serie = null;

            serie = _seriesHdl.createSerie("Variante " + text, getSeriesColorByIndex(i), blackAndWhite);
            dc.addDataPoints2Series(serie, Enums.EnumDataContainerValues.Nettobelastung, dc.getList()[i]);
            chart.Series.Add(serie);
        }

        List<string> varianten = new List<string>();
        foreach (DataItemVarianteWithYears div in dc.getList())
            varianten.Add("Variante " + div.Number.ToString() + " = " + div.Text);

        // The x values from the container are kept; only the bottom legend with the variant names
        // is added.
        switch2Varianten(chart, varianten.ToArray(), true);
        resume(chart);
    }

    #endregion

    #region Punkt M9 "DataContainerMBRestschuld"

    /// <summary>
    /// Single red series of remaining debt values.
    /// </summary>
    public void fillAsMBRestschuld(Chart chart, DataContainerMBRestschuld dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(RESTSCHULD, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Restschuld);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        resume(chart);
    }

    #endregion

    #region Punkt M10 "MBRiesterZinsTilgung"

    /// <summary>
    /// Interest, repayment and allowances as three plain series, trimmed and then padded to one x
    /// range.
    /// </summary>
    public void fillAsMBRiesterZinsTilgung(Chart chart, DataContainerMBRiesterZinsTilgung dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(ZINSEN, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Zinsen);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(TILGUNG, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Tilgung);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(dc.composeZulagenChartLegende(), Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Zulagen);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        blowUpDataPoints(chart);
        resume(chart);
    }

    #endregion

    #region Punkt M11 "MBRiesterZinsTilgungGesamtbelastung"

    /// <summary>
    /// Four stacked column series in three groups: own repayment and allowance stack together in
    /// Group3, interest stands alone in Group2 and total burden alone in Group1.
    /// </summary>
    public void fillAsMBRiesterZinsTilgungGesamtbelastung(Chart chart, DataContainerMBRiesterZinsTilgungGesamtbelastung dc)
    {
        suspend(chart, dc);
        // Runs after suspend, so the container's composed title replaces the chartTitle that
        // suspend may have set.
        setTitle(chart, dc.composeChartTitle());

        var s = _seriesHdl.createSerie(TILGUNG_EIGENE_JAEHRLICH, Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Tilgung);
        s.ChartType = SeriesChartType.StackedColumn;
        s["StackedGroupName"] = "Group3";
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(dc.composeZulagenChartLegende(), Enums.EnumSeriesColors.Orange, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Zulagen);
        s.ChartType = SeriesChartType.StackedColumn;
        s["StackedGroupName"] = "Group3";
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(ZINSEN, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Zinsen);
        s.ChartType = SeriesChartType.StackedColumn;
        s["StackedGroupName"] = "Group2";
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(GESAMTBELASTUNG, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Gesamtbelastung);
        s.ChartType = SeriesChartType.StackedColumn;
        s["StackedGroupName"] = "Group1";
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        blowUpDataPoints(chart);
        resume(chart);
    }

    #endregion

    #region Punkt M12 "MBRiesterGesamt"

    /// <summary>
    /// Total burden and allowances as two series, trimmed and then padded to one x range.
    /// </summary>
    public void fillAsMBRiesterGesamt(Chart chart, DataContainerMBRiesterGesamt dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(GESAMTBELASTUNG, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Gesamtbelastung);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(dc.composeZulagenChartLegende(), Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Zulagen);
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        blowUpDataPoints(chart);
        resume(chart);
    }
    #endregion

    #region Punkt M13 "DataContainerMBRiesterAufwand"

    /// <summary>
    /// Builds one series with a point per item, labelled with its text and share of the total.
    /// </summary>
    public void fillAsMBRiesterAufwand(Chart chart, DataContainerMBRiesterAufwand dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(dc.composeZulagenChartLegende(), Enums.EnumSeriesColors.Green, blackAndWhite);
        s.BackGradientStyle = GradientStyle.None;
        List<string> xValues = new List<string>();
        List<double> yValues = new List<double>();
        // Sum of all item values, used as the denominator for the percentage labels.
        double sum = 0;

        for (int i = 0; i < dc.getList().Count; i++)
            sum += dc.getList()[i].Value;

        for (int i = 0; i < dc.getList().Count; i++)
        {
            DataItemPiece di = dc.getList()[i];
            xValues.Add(di.Text);
            yValues.Add(di.Value);
        }
        s.Points.DataBindXY(xValues.ToArray(), yValues.ToArray());

        for (int i = 0; i < dc.getList().Count; i++)
        {
            DataItemPiece di = dc.getList()[i];
            DataPoint dp = s.Points[i];

            // Share in percent, rounded to two decimals. Values 300 and 700 give a sum of 1000, so
            // the first label reads "… (30%)" and the second "… (70%)". A sum of zero or below
            // yields 0% instead of a division.
            double pc = sum > 0 ? Math.Round((di.Value * 100) / sum, 2) : 0;
            // pc.ToString uses the current culture, so the decimal separator in the label follows
            // the system settings.
            dp.Label = di.Text + " (" + pc.ToString() + "%)";
            dp.Color = getSeriesColorByIndex(i);

            // The color that ends up on the point is set here: green for the first item and blue
            // for every other item, or their black-and-white versions.
            if (!blackAndWhite)
                dp.Color = i == 0 ? _seriesHdl._colorGreen : _seriesHdl._colorBlue;
            else dp.Color = i == 0 ? _seriesHdl._colorGreenBW : _seriesHdl._colorBlueBW;

            if (di.Exploded)
                dp.CustomProperties = "Exploded = true";
        }

        chart.Series.Add(s);
        resume(chart);
    }

    #endregion

    #region Punkt M14 "DataContainerMBRiesterLaufzeit"

    /// <summary>
    /// Remaining debt without and with allowances as two area series, trimmed and then padded to
    /// one x range.
    /// </summary>
    public void fillAsMBRiesterLaufzeit(Chart chart, DataContainerMBRiesterLaufzeit dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(RIESTER_LAUFZEIT_OHNE, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.RestschuldOhneZulagen);
        s.ChartType = SeriesChartType.Area;
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        // The series name is RIESTER_LAUFZEIT_MIT joined directly to the container's allowance
        // legend text.
        s = _seriesHdl.createSerie(RIESTER_LAUFZEIT_MIT + dc.composeZulagenChartLegende(), Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.RestschuldMitZulagen);
        s.ChartType = SeriesChartType.Area;
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        blowUpDataPoints(chart);
        resume(chart);
    }

    #endregion

    #region Punkt M15 "MBAusEin"

    /// <summary>
    /// Four stacked column series: gross expenses and tax payments stack in Group1, rental income
    /// and tax advantage stack in Group2, giving two columns per year.
    /// </summary>
    public void fillAsMBAusEin(Chart chart, DataContainerMBAusEin dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(BRUTTO_AUSGABEN, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Bruttoausgaben);
        s.ChartType = SeriesChartType.StackedColumn;
        s["StackedGroupName"] = "Group1";
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(STEUERNACHZAHLUNGEN, Enums.EnumSeriesColors.Orange, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Steuernachzahlung);
        s.ChartType = SeriesChartType.StackedColumn;
        s["StackedGroupName"] = "Group1";
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(MIETEINNAHMEN, Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Mieteinnahmen);
        s.ChartType = SeriesChartType.StackedColumn;
        s["StackedGroupName"] = "Group2";
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(STEUERVORTEIL, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Steuervorteil);
        s.ChartType = SeriesChartType.StackedColumn;
        s["StackedGroupName"] = "Group2";
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        blowUpDataPoints(chart);
        resume(chart);
    }

    #endregion

    #region Punkt M16 "MBRestschuldImmo"

    /// <summary>
    /// Remaining debt as a smoothed area and property value as a 3-pixel line. No padding is
    /// applied, so each series keeps its own x range.
    /// </summary>
    public void fillAsMBRestschuldImmo(Chart chart, DataContainerMBRestschuldImmo dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(RESTSCHULD, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Restschuld);
        s.ChartType = SeriesChartType.SplineArea;
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(IMMOBILIENWERT, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Immobilienwert);
        s.ChartType = SeriesChartType.Line;
        s.BorderWidth = 3;
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        resume(chart);
    }

    #endregion

    #region Punkt M17 "MBKMImmoKap"

    /// <summary>
    /// Builds the owner/tenant comparison: tenant capital, optional allowance, owner's paid share
    /// and invested capital. It then blanks all x values and labels one point of each side.
    /// </summary>
    public void fillAsMBKMImmoKap(Chart chart, DataContainerMBKMImmoKap dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie("Kapitalvermögen des Mieters", Enums.EnumSeriesColors.Yellow, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Kapitalvermoegen);
        chart.Series.Add(s);

        // The allowance series is added only when the container has an allowance piece with a
        // nonzero value.
        if (dc.getZulagenPiece() != null && dc.getZulagenPiece().Value != 0.0)
        {
            s = _seriesHdl.createSerie(dc.composeZulagenChartLegende(), Enums.EnumSeriesColors.Green, blackAndWhite);
            dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Zulagen);
            chart.Series.Add(s);
        }

        s = _seriesHdl.createSerie("bezahlter Immobilienanteil des Eigentümers", Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Immobilienanteil);
        chart.Series.Add(s);

        s = _seriesHdl.createSerie("Kapitaleinsatz für Eigentümer und Mieter", Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Kapitaleinsatz);
        chart.Series.Add(s);

        // Every point's x value becomes a single space, so only the two labels set below show on
        // the axis.
        resetXValues(chart);

        // FindByName returns null when no series carries this name, for example when the allowance
        // series was skipped above; the check avoids labelling in that case.
        s = chart.Series.FindByName("Wohnriester Zulage des Eigentümers");
        if (s != null)
            s.Points[0].SetValueXY("Eigentümer", s.Points[0].YValues[0]);
        // No null check here because this series is always added at the start of the method; its
        // first point must exist.
        s = chart.Series.FindByName("Kapitalvermögen des Mieters");
        s.Points[0].SetValueXY("Mieter", s.Points[0].YValues[0]);
        resume(chart);
    }

    #endregion

    #region Punkt M18 "MBKMZuwachs"

    /// <summary>
    /// Total and yearly value growth for owner and tenant as four series. All x values are then
    /// blanked, and the second point of each total series is labelled.
    /// </summary>
    public void fillAsMBKMZuwachs(Chart chart, DataContainerMBKMZuwachs dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(ZUWACHS_INSGESAMT_EIGENTUEMER, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.ZuwachsInsgesamtEigentuemer);
        chart.Series.Add(s);

        s = _seriesHdl.createSerie(ZUWACHS_JAEHRLICH_EIGENTUEMER, Enums.EnumSeriesColors.Orange, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.ZuwachsJaehrlichEigentuemer);
        chart.Series.Add(s);

        s = _seriesHdl.createSerie(ZUWACHS_INSGESAMT_MIETER, Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.ZuwachsInsgesamtMieterAnleger);
        chart.Series.Add(s);

        s = _seriesHdl.createSerie(ZUWACHS_JAEHRLICH_MIETER, Enums.EnumSeriesColors.Gray, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.ZuwachsJaehrlichMieterAnleger);
        chart.Series.Add(s);

        // Blanking first means only the two labels set below show on the axis.
        resetXValues(chart);

        // Points[1] is used, so each total series needs at least two points.
        s = chart.Series.FindByName(ZUWACHS_INSGESAMT_EIGENTUEMER);
        s.Points[1].SetValueXY("Eigentümer", s.Points[1].YValues[0]);
        s = chart.Series.FindByName(ZUWACHS_INSGESAMT_MIETER);
        s.Points[1].SetValueXY("Mieter", s.Points[1].YValues[0]);
        resume(chart);
    }

    #endregion

    # region Punkt M23 "MBIGImmoKap"

    /// <summary>
    /// Same layout as fillAsMBKMImmoKap, with the investor in place of the tenant.
    /// </summary>
    public void fillAsMBIGImmoKap(Chart chart, DataContainerMBIGImmoKap dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie("Kapitalvermögen des Anlegers", Enums.EnumSeriesColors.Yellow, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Kapitalvermoegen);
        chart.Series.Add(s);

        if (dc.getZulagenPiece() != null && dc.getZulagenPiece().Value != 0.0)
        {
            s = _seriesHdl.createSerie(dc.composeZulagenChartLegende(), Enums.EnumSeriesColors.Green, blackAndWhite);
            dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Zulagen);
            chart.Series.Add(s);
        }

        s = _seriesHdl.createSerie("bezahlter Immobilienanteil des Eigentümers", Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Immobilienanteil);
        chart.Series.Add(s);

        s = _seriesHdl.createSerie("Kapitaleinsatz für Eigentümer und Anleger", Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Kapitaleinsatz);
        chart.Series.Add(s);

        resetXValues(chart);

        // Labelled only if a series of this exact name exists, as in fillAsMBKMImmoKap.
        s = chart.Series.FindByName("Wohnriester Zulage des Eigentümers");
        if (s != null)
            s.Points[0].SetValueXY("Eigentümer", s.Points[0].YValues[0]);
        s = chart.Series.FindByName("Kapitalvermögen des Anlegers");
        s.Points[0].SetValueXY("Anleger", s.Points[0].YValues[0]);
        resume(chart);
    }

    #endregion

    #region Punkt M24 "MBIGZuwachs"

    /// <summary>
    /// Same layout as fillAsMBKMZuwachs, with the investor in place of the tenant; the second point
    /// of each total series gets its label.
    /// </summary>
    public void fillAsMBIGZuwachs(Chart chart, DataContainerMBIGZuwachs dc)
    {
        suspend(chart, dc);
        var s = _seriesHdl.createSerie(ZUWACHS_INSGESAMT_EIGENTUEMER, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.ZuwachsInsgesamtEigentuemer);
        chart.Series.Add(s);

        s = _seriesHdl.createSerie(ZUWACHS_JAEHRLICH_EIGENTUEMER, Enums.EnumSeriesColors.Orange, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.ZuwachsJaehrlichEigentuemer);
        chart.Series.Add(s);

        s = _seriesHdl.createSerie(ZUWACHS_INSGESAMT_ANLEGER, Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.ZuwachsInsgesamtMieterAnleger);
        chart.Series.Add(s);

        s = _seriesHdl.createSerie(ZUWACHS_JAEHRLICH_ANLEGER, Enums.EnumSeriesColors.Gray, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.ZuwachsJaehrlichMieterAnleger);
        chart.Series.Add(s);

        resetXValues(chart);

        s = chart.Series.FindByName(ZUWACHS_INSGESAMT_EIGENTUEMER);
        s.Points[1].SetValueXY("Eigentümer", s.Points[1].YValues[0]);
        s = chart.Series.FindByName(ZUWACHS_INSGESAMT_ANLEGER);
        s.Points[1].SetValueXY("Anleger", s.Points[1].YValues[0]);
        resume(chart);
    }
    #endregion

    #region Punkt G1 "InternTest"

    /// <summary>
    /// Builds its own container filled by createRandom and titled "Testdaten", then draws total
    /// burden and interest stacked in Group1 and repayment alone in Group2.
    /// </summary>
    public void fillAsInternTest(Chart chart)
    {
        DataContainerGesamtZinsTilgung dc = new DataContainerGesamtZinsTilgung { chartTitle = "Testdaten" };
        dc.createRandom(2000, 4);
        // suspend runs after the container exists, so its title "Testdaten" is put on the chart.
        suspend(chart, dc);

        var s = _seriesHdl.createSerie(GESAMTBELASTUNG, Enums.EnumSeriesColors.Red, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Gesamtbelastung);
        s.ChartType = SeriesChartType.StackedColumn;
        s["StackedGroupName"] = "Group1";
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(ZINSEN, Enums.EnumSeriesColors.Blue, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Zinsen);
        s.ChartType = SeriesChartType.StackedColumn;
        s["StackedGroupName"] = "Group1";
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);

        s = _seriesHdl.createSerie(TILGUNG, Enums.EnumSeriesColors.Green, blackAndWhite);
        dc.addDataPoints2Series(s, Enums.EnumDataContainerValues.Tilgung);
        s.ChartType = SeriesChartType.StackedColumn;
        s["StackedGroupName"] = "Group2";
        chart.Series.Add(s);
        checkFirstYear(s, withoutFirstYear);
        blowUpDataPoints(chart);
        resume(chart);
    }

    #endregion

    #region Punkt H6 "DataContainerBanco"

    /// <summary>
    /// Adds one series per entry in dc.Serias, in list order, using the entry's own color or else
    /// the next automatic palette color.
    /// </summary>
    public void fillAsBanco(Chart chart, DataContainerBanco dc)
    {
        // Each null argument is reported in a message box with a German text.
        if (chart == null)
            MessageBox.Show("Das Chart ist null");
        if (dc == null)
            MessageBox.Show("Der DataContainerBanco ist null");

        suspend(chart, dc);
        int i = 0;
        foreach (DataItemBancoSeria dibs in dc.Serias)
        {
            Series s = null;
            // Color.Empty marks an entry without its own color; only those entries take an
            // automatic color.
            if (dibs.Color.Equals(Color.Empty))
            {
                // The automatic index cycles through 0 to 6. Nine uncolored series get 0, 1, 2, 3,
                // 4, 5, 6, 0, 1; entries with their own color do not advance it.
                if (i > 6) i = 0;
                s = _seriesHdl.createSerie(dibs.SeriaName, (Enums.EnumSeriesColors)i, blackAndWhite);
                i++;
            }
            else
                s = _seriesHdl.createSerie(dibs.SeriaName, dibs.Color, blackAndWhite);
            dc.addDataPoints2Series(s, dibs);
            chart.Series.Add(s);
        }

        blowUpDataPointsBanco(chart);
        resume(chart);
    }

    #endregion

    #region Blow up y-value

    /// <summary>
    /// Pads every series with zero-valued points so all series cover the same whole-number x range.
    /// Runs only when the chart holds at least two series, and each series needs at least one point
    /// because Points[0] and the last point are read.
    /// </summary>
    private void blowUpDataPoints(Chart chart)
    {
        if (chart.Series.Count > 1)
        {
            int minX = int.MaxValue;
            int maxX = int.MinValue;

            // Find the range of the x-axis (min, max) from all series
            foreach (Series s in chart.Series)
            {
                // Assumes each series' points are in ascending x order, so the first point holds
                // its lowest x and the last point its highest. The casts to int drop any fraction.
                minX = (int)Math.Min(s.Points[0].XValue, minX);
                maxX = (int)Math.Max(s.Points[s.Points.Count - 1].XValue, maxX);
            }

            // Blow up the other series and add additional point if needed
            foreach (Series s in chart.Series)
            {
                // The series' own range is read before any padding point is added to it, so the
                // points added below do not change it.
                int mini = (int)s.Points[0].XValue;
                int maxi = (int)s.Points[s.Points.Count - 1].XValue;

                if (minX < mini)
                {
                    // Adds a zero point for each whole x from the common minimum up to one below
                    // the series' first x. The points go to the end of the collection, after the
                    // existing ones. With minX 2020 and mini 2022 it adds 2020 and 2021.
                    for (int i = minX; i < mini; i++)
                    {
                        DataPoint newDP = new DataPoint(i, 0);
                        // The axis label is set to the number, so padded x positions show the year
                        // like the data points do.
                        newDP.AxisLabel = i.ToString();
                        s.Points.Add(newDP);
                    }
                }
                if (maxX > maxi)
                {
                    // This loop starts after maxi, the series' own last x, and includes maxX.
                    // With maxi 2030 and maxX 2032 it appends 2031 and 2032.
                    for (int i = maxi + 1; i <= maxX; i++)
                    {
                        DataPoint newDP = new DataPoint(i, 0);
                        newDP.AxisLabel = i.ToString();
                        s.Points.Add(newDP);
                    }
                }
            }
        }
    }

    private void blowUpDataPointsBanco(Chart chart)
    {

    }

    #endregion

    #region Functions for suspending, resuming the chart update and setting the new title

    /// <summary>
    /// Starts every fill: pauses series updates, sets the title when the container has one, and
    /// removes all series, so each fill replaces the chart's earlier content instead of adding to
    /// it.
    /// </summary>
    private void suspend(Chart chart, DataContainerBase dc)
    {
        if (chart != null)
        {
            // Must stay paired with ResumeUpdates in resume, which each fill method calls at its
            // end.
            if (chart.Series != null)
                chart.Series.SuspendUpdates();
            if (dc != null)
            {
                // A container without a title leaves the chart's current titles in place.
                if (dc.chartTitle != null)
                    setTitle(chart, dc.chartTitle);
            }
            if (chart != null)
                chart.Series.Clear();
        }
    }

    /// <summary>
    /// Recalculates the first chart area's axis scale for the new points before updates resume. The
    /// chart needs at least one chart area.
    /// </summary>
    private void resume(Chart chart)
    {
        chart.ChartAreas[0].RecalculateAxesScale();
        chart.Series.ResumeUpdates();
    }

    /// <summary>
    /// Clears all existing titles and adds one title with the shared Arial 12 font, so a chart
    /// never carries more than the last title set here.
    /// </summary>
    public void setTitle(Chart chart, string title)
    {
        chart.Titles.Clear();
        Title t = new Title(title);
        t.Font = _fntChartTitle;
        chart.Titles.Add(t);
    }

    /// <summary>
    /// One font instance is shared by every title this handler creates.
    /// </summary>
    protected Font _fntChartTitle = new Font("Arial", 12);

    #endregion

    #region Check first year will be seen

    /// <summary>
    /// Removes the first point only when the flag is set and the series is not empty; an empty
    /// series is left unchanged.
    /// </summary>
    private void checkFirstYear(Series s, bool withoutFirstYear)
    {
        if (withoutFirstYear)
        {
            if (s.Points.Count > 0)
                s.Points.RemoveAt(0);
        }
    }

    #endregion

    /// <summary>
    /// Maps a position to a color: 0 to 6 give orange, green, red, blue, purple, gray and yellow,
    /// or their black-and-white versions. The index must not be negative.
    /// </summary>
    private Color getSeriesColorByIndex(int index)
    {
        Color c = Color.White;
        switch (index)
        {
            case 0: c = blackAndWhite ? _seriesHdl._colorOrangeBW : _seriesHdl._colorOrange; break;
            case 1: c = blackAndWhite ? _seriesHdl._colorGreenBW : _seriesHdl._colorGreen; break;
            case 2: c = blackAndWhite ? _seriesHdl._colorRedBW : _seriesHdl._colorRed; break;
            case 3: c = blackAndWhite ? _seriesHdl._colorBlueBW : _seriesHdl._colorBlue; break;
            case 4: c = blackAndWhite ? _seriesHdl._colorPurpleBW : _seriesHdl._colorPurple; break;
            case 5: c = blackAndWhite ? _seriesHdl._colorGrayBW : _seriesHdl._colorGray; break;
            case 6: c = blackAndWhite ? _seriesHdl._colorYellowBW : _seriesHdl._colorYellow; break;
            // From 7 on, the index minus 7 selects an add-on color. Any result past the array's
            // end falls back to entry 0 rather than wrapping: with three add-on colors, indices 7,
            // 8 and 9 use entries 0, 1 and 2, and 10 and 11 both use entry 0.
            default:
                int i = index - 7;
                if (i > _seriesHdl._colorAddOn.Length - 1)
                    i = 0;
                // The black-and-white array is read at the same position, which is bounded only by
                // the length of the color array.
                c = blackAndWhite ? _seriesHdl._colorAddOnBW[i] : _seriesHdl._colorAddOn[i];
                break;
        }
        return c;
    }

    /// <summary>
    /// Optionally renames the x values of every point, then adds a legend docked at the bottom with
    /// one text entry per description.
    /// </summary>
    private void switch2Varianten(Chart chart, string[] bezeichnungen, bool onlyLegend)
    {
        if (!onlyLegend)
        {
            foreach (Series s in chart.Series)
            {
                // Numbering restarts at 1 for each series, so point n of every series gets
                // "Variante n" and the series line up by variant.
                int i = 1;
                foreach (DataPoint dp in s.Points)
                {
                    dp.SetValueXY("Variante " + i.ToString(), dp.YValues[0]);
                    i++;
                }
            }
        }
        // This legend's name is fixed, so a legend with that name left by an earlier call is
        // removed before the new one is added.
        Legend old = chart.Legends.FindByName("Bezeichnungen:");
        if (old != null)
            chart.Legends.Remove(old);
        Legend l = new Legend("Bezeichnungen:");
        l.Docking = Docking.Bottom;
        foreach (string b in bezeichnungen)
        {
            LegendItem li = new LegendItem();
            li.Name = b;
            li.BorderWidth = 0;
            // Entry markers take the legend's background color and no border, so only the entry
            // text stands out.
            li.Color = l.BackColor;
            l.CustomItems.Add(li);
        }
        chart.Legends.Add(l);
    }

    /// <summary>
    /// Blanks every point's x value while keeping its first y value, so fills can then label only
    /// chosen points.
    /// </summary>
    private void resetXValues(Chart chart)
    {
        // Set all x-values to " "
        foreach (Series s in chart.Series)
        {
            foreach (DataPoint dp in s.Points)
            {
                dp.SetValueXY(" ", dp.YValues[0]);
            }
        }
    }
}
}
