/*
 * Shows an evaluation's data in a grid and, for most evaluation variants, a chart built from
 * shared global state (Global.gAusw for the evaluation, Global.gChart for the chart). OnLoad fills
 * the grid, then SetOptions picks the visible chart controls for the variant, and StartZeigeChart
 * draws the chart either as a course over time (rbVerlauf) or as a comparison over a chosen range
 * (rbVergleich). The checkbox and combo-box handlers write straight into Global.gChart's display
 * properties or into the evaluation settings, and redraw where the data changes. Every handler
 * returns at once while Global.gbLoad is false, and the radio-button handlers also wait for mLoad,
 * which OnLoad sets only at its end.
 */
using System;
using System.Collections.Generic;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;


namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Interaction logic for Vorschau.xaml
    /// </summary>
    public partial class Vorschau : MibelixWizardPage
    {
        /// <summary>
        /// False while OnLoad runs, so rbVerlauf_Click and rbVergleich_Click do nothing then;
        /// SetOptions' call to rbVerlauf_Click during OnLoad is therefore a no-op.
        /// </summary>
        private bool mLoad = false;
        /// <summary>
        /// OnLoad clears this around SetOptions, so the range combo being refilled there does not
        /// redraw through cboBereich_SelectionChanged, and rbVerlauf_Click skips its drawing.
        /// </summary>
        private bool _ZeigeChart = true;
        public List<clsChartType> cTypes;
        /// <summary>
        /// Parallel to iChartTypes: FillChartTypes pairs the two arrays by position, so both must
        /// keep the same length (18 each); e.g. "Balken" at index 4 gets ID 8.
        /// </summary>
        private string[] sChartTypes = { "Säule", "Säule-Zylinder", "3D-Säule", "Säule-3D-Zylinder", 
                                         "Balken", "Balken-Zylinder", "3D-Balken", "Balken-3D-Zylinder",
                                         "Linie",  "Linie-Welle", "Treppe", 
                                         "3D-Linie",  "Linie-3D-Welle", "3D-Treppe",
                                         "Fläche", "Fläche-Welle", 
                                         "3D-Fläche", "Fläche-3D-Welle"};
        /// <summary>
        /// Loop bound is sChartTypes.Length, so a shorter array here would throw an
        /// IndexOutOfRangeException in FillChartTypes.
        /// </summary>
        private int[] iChartTypes = { 0, 4,  2, 6, 
                                      8, 12, 10, 14,
                                      16, 17, 18, 
                                      19, 20, 21, 
                                      22, 24, 
                                      25, 27 };
        
        public Vorschau()
        {
            InitializeComponent();
             // Seitenambieter Farben
            btnFarbe.IsEnabled = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Seitenbetreiber_Farben, false);
        }

        #region Public-Functions
        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }
        public override bool OnLoad()
        {
            mLoad = false;
            grdAusw.AuswertungData = Global.gAusw;
            // The flag is true only when "Umsätze" occurs after the start of the variant's name,
            // as in KategorieUmsätze or EmpfängerUmsätze, because IndexOf returns 0 for a match at
            // the very start.
            grdAusw.Init(Global.gAusw.cData.GetData(1),
                Global.gAusw.Variante.ToString().IndexOf("Umsätze") > 0);
            _ZeigeChart = false;
            SetOptions();
            _ZeigeChart = true;
            // SetOptions hides Grafik for the Umsätze variants, so those get only the grid and no
            // chart.
            if (Grafik.Visibility == System.Windows.Visibility.Visible)
            {
                // wizard umschalten auf vergleich oder verlauf
                if (Global.gAusw.Variante == Global.eVariante.KategorieVergleich || 
                    Global.gAusw.Variante == Global.eVariante.EmpfängerVergleich)
                    rbVergleich.IsChecked = true;
                // The radio button is set before drawing so StartZeigeChart reads comparison mode
                // for the two comparison variants.
                StartZeigeChart();
            }
            mLoad = true;
            return true;
        }

        /// <summary>
        /// Always reports success; in ChangeStart mode it first saves the evaluation.
        /// </summary>
        public override bool Plausi()
        {
            bool bReturn = true;
            if (Global.gModus == Global.eModus.ChangeStart)
            {
                Global.SaveAuswertung(true);
            }
            return bReturn;
        }

        #endregion

        #region Grafiken

        /// <summary>
        /// Chart type ID falls back to 0 when no type is selected. The range combo is refilled on
        /// every call, and its selection is passed only in comparison mode, with null in course
        /// mode.
        /// </summary>
        private void StartZeigeChart()
        {
            int iIndex = 0;
            if (cboTyp.SelectedIndex < 0) iIndex = 0;
            else
            {
                clsChartType cChartType = (clsChartType)cboTyp.SelectedItem;
                iIndex = cChartType.ID;
            }
            Global.FillChartBereich(cboBereich);
            clsChartIntervals cChart;
            if(rbVergleich.IsChecked.Value ) cChart = (clsChartIntervals)cboBereich.SelectedItem;
            else cChart = null;
            Chart.ZeigeChart(true, Global.gModus == Global.eModus.ChangeStart, 1, iIndex,
                rbVergleich.IsChecked.Value, cChart, Global.gChart);
            // Pushes the selected type into Global.gChart, but only in course mode, since the
            // handler returns when rbVergleich is checked.
            cboTyp_SelectionChanged(null, null);
            SetLookAndFeel();
        }

        private void SetOptions()
        {
            switch (Global.gAusw.Variante)
            { 
                case Global.eVariante.EinAus:
                case Global.eVariante.Kontostand:
                    Grafik.Visibility = System.Windows.Visibility.Visible;
                    // When starting or changing a start, the sum-only option is forced on in both
                    // the checkbox and the evaluation.
                    if (Global.gModus == Global.eModus.ChangeStart || Global.gModus == Global.eModus.Start)
                    {
                        chkNurSumme.Visibility = Global.gAusw.Variante == Global.eVariante.EinAus ?
                            System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                        chkNurSumme.IsChecked = true;
                        Global.gAusw.NurSumme = true;
                    }
                    else
                    {
                        // Otherwise the sum-only box shows for a single-account evaluation or the
                        // Kontostand variant.
                        chkNurSumme.Visibility = (Global.gAusw.EinzelKto || Global.gAusw.Variante == Global.eVariante.Kontostand) ?
                            System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    }
                    chkNoSaldo.Visibility = Global.gAusw.Variante == Global.eVariante.EinAus ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    rbVerlauf.Visibility = System.Windows.Visibility.Visible;
                    rbVerlauf.IsChecked = true;
                    rbVergleich.Visibility = System.Windows.Visibility.Collapsed;
                    chkPcnt.Visibility = System.Windows.Visibility.Collapsed;
                    cboTyp.Visibility = System.Windows.Visibility.Visible;
                    cboBereich.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case Global.eVariante.KategorieUmsätze:
                case Global.eVariante.EmpfängerUmsätze:
                    // Hidden, unlike Collapsed, keeps the panel's layout space in WPF.
                    Grafik.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case Global.eVariante.KategorieVergleich:
                case Global.eVariante.EmpfängerVergleich:
                // Covers the two comparison variants and any variant not listed above.
                default:
                    Global.FillChartBereich(cboBereich);
                    Grafik.Visibility = System.Windows.Visibility.Visible;
                    cboBereich.Visibility = System.Windows.Visibility.Visible;
                    rbVerlauf.Visibility = System.Windows.Visibility.Visible;
                    rbVergleich.Visibility = System.Windows.Visibility.Visible;
                    chkNurSumme.IsEnabled = !Global.gAusw.EinzelKto;
                    chkNurSumme.Visibility = System.Windows.Visibility.Collapsed;
                    chkNoSaldo.Visibility = System.Windows.Visibility.Collapsed;
                   // Comparison mode draws at once; course mode goes through rbVerlauf_Click,
                   // which returns early while mLoad is false.
                   if(  rbVergleich.IsChecked.Value ) StartZeigeChart();
                    else rbVerlauf_Click(null, null);
                    break;
            }

        }
        /// <summary>
        /// Hosts the shared chart on this page, matches its background to the grid and rebuilds the
        /// type list, which resets the selection to the first type.
        /// </summary>
        public void SetChart()
        {
            host.Child = Global.gChart;
            Global.SetChartBackground();
            host.Background = grd.Background;
            Global.gChart.WithoutGradient = true;
            tc.Background = grd.Background;
            FillChartTypes();
        }

        private void FillChartTypes()
        {
            cTypes = new List<clsChartType>();
            cTypes.Clear();
            cboTyp.Items.Clear();
            clsChartType cType;
            for (int i = 0; i < sChartTypes.Length; i++)
            {
                cType = new clsChartType();
                cType.Type = sChartTypes[i];
                cType.ID = iChartTypes[i];
                cTypes.Add(cType);
            }
            this.cboTyp.ItemsSource = cTypes;
            this.cboTyp.DisplayMemberPath = "Type";
            cboTyp.SelectedValuePath = "ID";
            // Selects "Säule" (ID 0); the resulting SelectionChanged reaches Global.gChart only
            // when gbLoad is set and course mode is active.
            cboTyp.SelectedIndex = 0;
        }

        /// <summary>
        /// Copies the checkbox states into Global.gChart; the reverse direction is GetLookAndFeel.
        /// </summary>
        private void SetLookAndFeel()
        {
            if (!Global.gbLoad) return;
            Global.gChart.BlackAndWhite = !chkFarbig.IsChecked.Value;
            Global.gChart.ShowLegend = chkLegende.IsChecked.Value;
            Global.gChart.ShowLabels = chkBesch.IsChecked.Value;
            Global.gChart.ShowPercent = chkPcnt.IsChecked.Value;
            // Percentages are shown together with labels, so turning percent on also ticks the
            // labels box.
            if(chkPcnt.IsChecked.Value) chkBesch.IsChecked = true;
        }

        /// <summary>
        /// Reads the chart's current settings back into the checkboxes and selects the combo item
        /// whose ID equals ChartTypeAsInt; if no ID matches, the selection stays unchanged.
        /// </summary>
        public void GetLookAndFeel()
        {
            chkFarbig.IsChecked = !Global.gChart.BlackAndWhite;
            chkLegende.IsChecked = Global.gChart.ShowLegend;
            chkBesch.IsChecked = Global.gChart.ShowLabels;
            chkPcnt.IsChecked = Global.gChart.ShowPercent;
            if (chkPcnt.IsChecked.Value) chkBesch.IsChecked = true;
            foreach (clsChartType cChartType in cboTyp.Items)
            {
                if (cChartType.ID == Global.gChart.ChartTypeAsInt)
                {
                    cboTyp.SelectedItem = cChartType;
                    break;
                }
            }
            cboTyp_SelectionChanged(null, null);
        }

        #endregion

        #region Event-Functions
        /// <summary>
        /// Sum-only changes the charted data, so the chart is rebuilt, not just restyled.
        /// </summary>
        private void chkNurSumme_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            Global.gAusw.NurSumme = chkNurSumme.IsChecked.Value;
            StartZeigeChart();
        }

        private void chkNoSaldo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            Global.gAusw.NoSaldo = chkNoSaldo.IsChecked.Value;
            StartZeigeChart();
        }

        /// <summary>
        /// Colours are re-read from the database and the chart redrawn only when the dialog closes
        /// with true; a null or false result leaves both unchanged.
        /// </summary>
        private void btnFarbe_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            Farbe dlg = new Farbe();
            dlg.SetWizard = Global.gfrmAusw.wiz;
            dlg.ShowDialog();
            if (dlg.DialogResult.HasValue && dlg.DialogResult.Value)
            {
                MibelixOption.Farben.LeseFarben(Global.gDB);
                StartZeigeChart();
            }
        }

        private void cboTyp_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!Global.gbLoad) return;
            // In comparison mode the type combo is hidden, so its selection is ignored.
            if (rbVergleich.IsChecked.Value) return;
            clsChartType cChartType = (clsChartType)this.cboTyp.SelectedItem;
            if (cChartType != null)
            {
                Global.gChart.ChartTypeAsInt = cChartType.ID;
            }
        }

        private void chkFarbig_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            Global.gChart.BlackAndWhite = !chkFarbig.IsChecked.Value;
            // Re-applies the labels setting after the colour change.
            chkBesch_Click(null, null);
        }

        private void chkLegende_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            Global.gChart.ShowLegend = chkLegende.IsChecked.Value;
            chkBesch_Click(null, null);
        }

        private void chkBesch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            Global.gChart.ShowLabels = chkBesch.IsChecked.Value;
        }

        private void chkPcnt_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            Global.gChart.ShowPercent = chkPcnt.IsChecked.Value;
            if (chkPcnt.IsChecked.Value) chkBesch.IsChecked = true;
            // Writes the labels state that may just have been ticked above into Global.gChart.
            chkBesch_Click(null, null);
        }

        private void rbVerlauf_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            if (!mLoad) return;
            chkPcnt.Visibility = System.Windows.Visibility.Collapsed;
            // Hidden keeps the space of the range combo, which course mode does not use.
            cboBereich.Visibility = System.Windows.Visibility.Hidden;
            cboTyp.Visibility = System.Windows.Visibility.Visible;
            cboTyp_SelectionChanged(null, null);
            if (_ZeigeChart) Chart.ZeigeChartVerlauf(Global.gChart);
        }

        private void rbVergleich_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Global.gbLoad) return;
            if (!mLoad) return;
            chkPcnt.Visibility = System.Windows.Visibility.Visible;
            cboBereich.Visibility = System.Windows.Visibility.Visible;
            cboTyp.Visibility = System.Windows.Visibility.Hidden;
            clsChartIntervals cChart = (clsChartIntervals)cboBereich.SelectedItem;
            // Draws the comparison for the currently selected range without refilling the range
            // combo.
            Chart.ZeigeChartVergleich(cChart, Global.gChart);
            chkBesch_Click(sender, e);
        }

        private void cboBereich_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!Global.gbLoad) return;
            // Skipped while OnLoad runs SetOptions, which refills this combo.
            if (!_ZeigeChart) return;
            clsChartIntervals cChart = (clsChartIntervals)cboBereich.SelectedItem;
            Chart.ZeigeChartVergleich(cChart, Global.gChart);
        }
        #endregion
    }
}
