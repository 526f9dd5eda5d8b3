/*
 * A WPF window that runs a multi-page evaluation wizard, and also serves as a non-visual entry
 * point that loads, computes, saves or recolours an evaluation and closes again. Nearly all
 * working state lives in static members of Global (gAusw, gChart, gDB, gKonten, gModus, bOK,
 * gResult), so each constructor first sets that state and then calls Init or DoAuswertung. The
 * instance itself only keeps the stored evaluation ID and the six page objects. Init needs the
 * pages from InitialiseTabItems and the wizard control created by InitializeComponent. Callers
 * read the outcome through Result, which returns Global.gResult. Window_Closed releases the pages
 * and open record sets and clears Global.gfrmAusw.
 */
using Mibelix.Banco.Charts.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Interaction logic for Auswertung.xaml
    /// </summary>
    public partial class frmAuswertung : Window, IDisposable
    {
        /// <summary>
        /// ID of a stored evaluation, 0 by default. DoAuswertung copies it into Global.gAusw.ID,
        /// and in "Load" mode it is passed to clsLoad.LoadAuswertung, so it must be set before
        /// DoAuswertung runs.
        /// </summary>
        int mAuswID = 0;

        /// <summary>
        /// Wizard pages, created by InitialiseTabItems and null until then. Init fills them,
        /// SetAuswertung adds them to the wizard, and Window_Closed closes them.
        /// </summary>
        public Auswahl a;
        public Konto k;
        public Optionen o;
        public Variante v;
        public Vorschau vo;
        public Zeitraum z;

        //*************************************************
        public frmAuswertung()
        {
            // Must run before Init, because Init uses wiz, the wizard control created here.
            InitializeComponent();
            //* 17.06.2021
            Global.gbLoad = true;
            // Replaces any earlier evaluation. SetParameters writes its defaults into this new
            // object, so it has to come after the assignment.
            Global.gAusw = new AuswData();
            Global.gChart = new UCBanco7Chart();
            Global.gChart.ChartTypeAsInt = 0;
            SetParameters();
            // Init checks Global.gModus and Global.bOK as earlier code left them, so leftover
            // Change or ChangeStart state decides whether fields are restored from gAusw or set to
            // defaults.
            Init(true);
        }

        //*************************************************
        public frmAuswertung(AuswData ausw, bool bStart, string Name)
        {
            // No pages are created here. The passed evaluation is stored directly without showing
            // the wizard.
            InitializeComponent();
            Global.gAusw = ausw;
            if (!String.IsNullOrEmpty(Name))
                Global.gAusw.Name = Name;
            // bStart picks ChangeStart, otherwise Change. The mode is set before
            // Global.SaveAuswertung(false) is called on the evaluation held in Global.gAusw.
            Global.gModus = bStart ? Global.eModus.ChangeStart : Global.eModus.Change;
            Global.gResult = "";
            Global.SaveAuswertung(false);
        }

        //*************************************************
        public frmAuswertung(Connection db)
        {
            // InitializeComponent is not called here because DoAuswertung calls it as its first
            // step.
            Global.gChart = new UCBanco7Chart();
            Global.gChart.ChartTypeAsInt = 0;
            //* 17.06.2021
            Global.gbLoad = true;
            Global.gResult = "";
            // An empty sParam makes DoAuswertung take the plain Init() path, which opens the
            // wizard with default values.
            DoAuswertung(db, "", Global.gChart);
        }

        //*************************************************
        public frmAuswertung(Connection db, MibelixKonten konten)
        {
            Global.gChart = new UCBanco7Chart();
            Global.gChart.ChartTypeAsInt = 0;
            Global.gKonten = konten;
            //* 17.06.2021
            Global.gbLoad = true;
            Global.gResult = "";
            DoAuswertung(db, "", Global.gChart);
        }

        //*************************************************
        public frmAuswertung(Connection db, string sParam, int ID)
        {
            //* 17.06.2021
            Global.gbLoad = true;
            Global.gChart = new UCBanco7Chart();
            Global.gChart.ChartTypeAsInt = 0;
            // Set before DoAuswertung so that the ID reaches Global.gAusw.ID and the "Load"
            // branch.
            mAuswID = ID;
            Global.gResult = "";
            DoAuswertung(db, sParam, Global.gChart);
        }

        //*************************************************
        public frmAuswertung(Connection db, string sParam, UCBanco7Chart mChart, int ID)
        {
            //* 17.06.2021
            Global.gbLoad = true;
            // Runs before DoAuswertung calls InitializeComponent, so wiz is still null here and
            // Owner is not copied. If sParam is "" or a parameter string, Init() later creates the
            // pages a second time.
            InitialiseTabItems();
            mAuswID = ID;
            Global.gResult = "";
            DoAuswertung(db, sParam, mChart);
        }

        //*************************************************
        public frmAuswertung(Connection db, string sParam, UCBanco7Chart mChart, int ID, MibelixKonten konten)
        {
            //* 17.06.2021
            Global.gbLoad = true;
            InitialiseTabItems();
            mAuswID = ID;
            Global.gKonten = konten;
            Global.gResult = "";
            DoAuswertung(db, sParam, mChart);
        }

        //*************************************************
        public frmAuswertung(AuswData ausw, Connection db)
        {
            //* 17.06.2021
            Global.gbLoad = false;
            // Starts from an empty result, so closing without Finish reports "".
            Global.gResult = "";
            InitializeComponent();
            // Pages are created here, which is why the Init(false) call below does not create them
            // again.
            InitialiseTabItems();
            Global.gAusw = ausw;
            Global.gDB = db;
            Global.gChart = new UCBanco7Chart();
            Global.gChart.ChartTypeAsInt = 0;
            // The wizard preview chart is drawn without a gradient, as in DoAuswertung's load and
            // change branches.
            Global.gChart.WithoutGradient = true;
            // Change mode together with bOK = true makes Init restore variant, name, dates,
            // options, accounts and selections from the passed evaluation instead of using
            // defaults.
            Global.gModus = Global.eModus.Change;
            Global.bOK = true;
            //* 17.06.2021
            Global.gbLoad = true;
            Init(false);
        }

        //*************************************************
        public frmAuswertung(string data, bool bBudget, Connection db, MibelixKonten konten)
        {
            //* 17.06.2021
            Global.gbLoad = true;
            Global.gDB = db;
            Global.gAusw = new AuswData();
            Global.gKonten = konten;
            // Applies defaults to the fresh AuswData before the string data is loaded into it.
            SetParameters();
            Global.gbBudget = true;
            Global.sCurUserPath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.csUserSettings) + "BanCo.log";
            // Result is "1" when loading the serialized data succeeds and "0" otherwise. The
            // window closes again without being shown.
            Global.gResult = (clsLoad.LoadAuswertung(data) ? "1" : "0");
            Close();
        }

        // für Farben
        //*************************************************
        public frmAuswertung(string farbe)
        {
            Global.gResult = "";
            // Only the exact string "Farbe" opens the colour dialog. Any other value leaves the
            // result "" and just closes.
            if (farbe == "Farbe")
            {
                InitializeComponent();
                // Registered globally before the dialog is built, because the dialog's wizard is
                // read back through Global.gfrmAusw.
                Global.gfrmAusw = this;
                // Farb dialog starten
                Farbe dlg = new Farbe
                {
                    SetWizard = Global.gfrmAusw.wiz
                };
                // ShowDialog returns a nullable bool, so a false or null result both count as
                // cancel and leave the result "".
                if (dlg.ShowDialog() == true)
                {
                    // Colours are reloaded from Global.gDB as it was set earlier. This constructor
                    // does not set the connection itself.
                    Mibelix.Banco.Option.MibelixOption.Farben.LeseFarben(Global.gDB);
                    Global.gResult = "OK";
                }
            }
            Close();
        }

        //*************************************************
        public frmAuswertung(AuswData data, UCBanco7Chart mChart)
        {
            //* 17.06.2021
            Global.gbLoad = true;
            Global.gAusw = data;
            Global.gChart = mChart;
            SetParameters();
            // Computes the evaluation without any wizard UI. The chart is drawn and the result set
            // to "OK" only if the computation succeeds.
            if (Berechnung.DoAuswertung())
            {
                // The second argument is true only when the current mode is Start.
                Chart.ZeigeChart(true, Global.gModus == Global.eModus.Start, 1, 0, false, null, Global.gChart);
                Global.gResult = "OK";
            }
            else
                Global.gResult = "";
        }

        //*************************************************
        public frmAuswertung(AuswData data, UCBanco7Chart mChart, Connection Db)
        {
            //* 17.06.2021
            Global.gbLoad = true;
            Global.gAusw = data;
            Global.gChart = mChart;
            Global.gDB = Db;
            // Unlike the two-argument constructor, this one also sets the connection and
            // explicitly turns budget mode off before computing.
            Global.gbBudget = false;
            SetParameters();
            if (Berechnung.DoAuswertung())
            {
                Chart.ZeigeChart(true, Global.gModus == Global.eModus.Start, 1, 0, false, null, Global.gChart);
                Global.gResult = "OK";
            }
            else
                Global.gResult = "";
        }

        //*************************************************
        /// <summary>
        /// Freigabe aller freigebbaren Ressourcen, die von diesem Objekt verwendet werden.
        /// </summary>
        public void Dispose()
        {
            // Holds no unmanaged resources of its own. It only forces a full collection and waits
            // for pending finalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        //*************************************************
        public bool Budget
        {
            // Reads and writes the static flag directly, so the value is shared with every other
            // user of Global.gbBudget.
            get { return Global.gbBudget; }
            set { Global.gbBudget = value; }
        }

        //*************************************************
        void DoAuswertung(Connection db, string sParam, UCBanco7Chart mChart)
        {
            //* Vor dem Dispatcher
            InitializeComponent();

            // Clears any earlier cancel request before a new run.
            Global.Cancel = false;
            Global.gDB = db;
            // Each call starts from a new evaluation with the stored ID, and accounts are dropped
            // so that Init reloads them from db.
            Global.gAusw = new AuswData();
            Global.gKonten = null;
            Global.gAusw.ID = mAuswID;
            Global.gbBudget = false;
            SetParameters();
            Global.sCurUserPath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.csUserSettings) + "BanCo.log";
            // A null chart is replaced by a new default chart so that later branches always have a
            // chart to configure.
            if (mChart != null)
                Global.gChart = mChart;
            else
            {
                Global.gChart = new UCBanco7Chart();
                Global.gChart.ChartTypeAsInt = 0;
            }

            // sParam selects the mode: "LoadStart", "ChangeStart", "Load", "" for a new wizard, or
            // any other text treated as a serialized parameter set.
            if (sParam == "LoadStart")
            {
                // The start evaluation is drawn into the chart that was passed in.
                Global.gChart = mChart;
                Global.gChart.WithoutGradient = true;
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.alfspZugrMandant, false))
                    Mibelix.Banco.Option.MibelixOption.Farben.LeseFarben(Global.gDB);
                // Busy stays true only while the start evaluation is being shown, and the outcome
                // is written to the log.
                Global.Busy = true;
                bool bOk = StartAuswertung.ShowStartAuswertung(Global.gChart);
                Global.Busy = false;
                Global.WriteProtokoll("StartAuswertung Laden: " + ((bOk == true) ? "erfolgreich" : "nicht erfolgreich"));
            }
            else if (sParam == "ChangeStart")
            {
                Global.gChart.ChartTypeAsInt = 0;
                Global.gChart.WithoutGradient = true;
                // After the start evaluation is prepared for editing, accounts are cleared again
                // so that Init refills them before the wizard opens.
                StartAuswertung.ChangeStartAuswertung();
                Global.gKonten = null;
                Init(true);
                // Init sets Global.gfrmAusw to this window, so vo is available here.
                Global.gfrmAusw.vo.GetLookAndFeel();
            }
            else if (sParam == "Load")
            {
                Global.gChart = mChart;
                Global.gChart.WithoutGradient = true;
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.alfspZugrMandant, false))
                    Mibelix.Banco.Option.MibelixOption.Farben.LeseFarben(Global.gDB);
                // Load mode loads the stored evaluation with mAuswID into the chart without
                // opening the wizard.
                Global.gModus = Global.eModus.Load;
                clsLoad.LoadAuswertung(mAuswID, Global.gChart);
            }
            else if (sParam == "")
                Init();
            else
            {
                Global.gChart.ChartTypeAsInt = 0;
                Global.gChart.WithoutGradient = true;
                // The parameter string fills Global.gAusw. Change mode and bOK = true then make
                // Init restore the wizard fields from it.
                Global.FillParameters(sParam);
                Global.gModus = Global.eModus.Change;
                Global.bOK = true;
                Init();
            }
        }

        // Data Objekt wird in Automatisch gesetzt.
        public System.Data.DataTable Data
        {
            // Table 1 of the current evaluation's data.
            get { return Global.gAusw.cData.GetData(1); }
        }

        //*************************************************
        public AuswData AuswertungData
        {
            get { return Global.gAusw; }
            set { Global.gAusw = value; }
        }

        //*************************************************
        public string AuswData
        {
            // Returns the global string Global.gAuswData, not the AuswData object held in
            // Global.gAusw.
            get { return Global.gAuswData; }
        }

        //*************************************************
        public string Result
        {
            get { return Global.gResult; }
        }

        //*************************************************
        public string Titel
        {
            get { return Global.gAusw.Titel; }
        }

        //*************************************************
        public AuswData Auswertung
        {
            get { return Global.gAusw; }
        }

        //*************************************************
        public AuswDataTable DataTbl
        {
            get { return Global.gAusw.cData; }
        }

        //*************************************************
        public UCBanco7Chart GetChart()
        {
            return Global.gChart;
        }

        //*************************************************
        void InitialiseTabItems()
        {
            // gbLoad is false while the pages are constructed and set back to true afterwards.
            Global.gbLoad = false;
            a = new Auswahl();
            k = new Konto();
            o = new Optionen();
            v = new Variante();
            vo = new Vorschau();
            z = new Zeitraum();
            // With row virtualization off, the preview grid creates all its rows instead of only
            // the visible ones.
            vo.grdAusw.RowVirtualization = false;
            Global.gbLoad = true;
            // The owner is copied only when the wizard control already exists, that is, after
            // InitializeComponent.
            if (wiz != null)
                Owner = wiz.Owner;
        }

        //*************************************************
        void Init(bool InitItems = true)
        {
            // Passing false reuses pages that were created earlier. Every later line needs a, k,
            // o, v, vo and z to be non-null.
            if (InitItems)
                InitialiseTabItems();
            // Selected grid rows use the wizard's highlight colour whether or not the grid has
            // focus.
            Resources[SystemColors.HighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            Resources[SystemColors.InactiveSelectionHighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            k.grdKonten.DataContext = wiz.GridColors;
            wiz.SetGridColors(k.grdKonten);
            k.grdKonten.RowHeight = wiz.RowHeight();
            k.grdKonten.CanUserResizeColumns = false;
            vo.SetChart();
            a.FillKostenstelle();
            // Handlers are added on each Init call, so finishing or closing always returns through
            // OnWizardFinishClick or OnWizardCloseClick.
            wiz.BtnCloseClicked += OnWizardCloseClick;
            wiz.BtnFinishClicked += OnWizardFinishClick;
            Global.gbBudget = false;
            Global.gfrmAusw = this;
            // A fresh record set for turnovers. Window_Closed closes it if it is still open.
            Global.rsUms = new RecordSet();
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.alfspZugrMandant, false))
                MibelixOption.Farben.LeseFarben(Global.gDB);
            // Only the variant page is added here. SetAuswertung adds the remaining pages once a
            // variant is known.
            wiz.AddPage("Variante", v);
            // Accounts handed in by a caller are reused. Otherwise they are loaded from
            // Global.gDB.
            if (Global.gKonten == null)
            {
                Global.gKonten = new MibelixKonten();
                Global.gKonten.Fill(Global.gDB);
            }
            k.FillKontoGrid();
            // When editing, both date pickers start browsing at the first date known for the
            // evaluation's account. Otherwise the account is reset to -1 and browsing starts
            // today.
            if (Global.gModus == Global.eModus.ChangeStart || Global.gModus == Global.eModus.Change)
            {
                z.dtVon.DisplayDateStart = Global.GetFirstDateForKonto(Global.gAusw.KontoID);
                z.dtBis.DisplayDateStart = z.dtVon.DisplayDateStart;
            }
            else
            {
                Global.gAusw.KontoID = -1;
                z.dtVon.DisplayDate = DateTime.Now;
                z.dtBis.DisplayDate = z.dtVon.DisplayDate;
            }
            // Both minimum dates are taken from the from-picker's display date.
            Global.gMinDateVon = z.dtVon.DisplayDate;
            Global.gMinDateBis = z.dtVon.DisplayDate;
            o.chkNotiz.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.alflUmsNotiz);
            a.chkUnterkat.IsChecked = MibelixOption.Serializer.CurUser.Option.Flag.AuswParentKat;

            // Values are restored only when both bOK is set and the mode is a change mode. Any
            // other case falls back to defaults and Normal mode.
            if (Global.bOK && (Global.gModus == Global.eModus.ChangeStart || Global.gModus == Global.eModus.Change))
            {
                v.SelectVariante(Global.gAusw.Variante);
                vo.txtAuswName.Text = Global.gAusw.Name != null ? Global.gAusw.Name : "";
                z.dtBis.DisplayDate = Global.gAusw.dBis;
                z.dtBis.SelectedDate = Global.gAusw.dBis;
                z.dtVon.DisplayDate = Global.gAusw.dVon;
                z.dtVon.SelectedDate = Global.gAusw.dVon;
                z.SetDarstellung();
                o.SetOptions();
                k.SetKonten();
                // Saved selections are restored only for category- or payee-based variants, and
                // only when the matching ID list exists.
                switch (Global.gAusw.Variante)
                {
                    case Global.eVariante.KategorieVergleich:
                    case Global.eVariante.KategorieUmsätze:
                    case Global.eVariante.KategorieEmpfänger:
                        if (Global.gAusw.AuswahlIDs != null)
                            a.SetAuswahl();
                        break;
                    case Global.eVariante.EmpfängerVergleich:
                    case Global.eVariante.EmpfängerUmsätze:
                    case Global.eVariante.EmpfängerKategorie:
                        if (Global.gAusw.AuswahlEmpf != null)
                            a.SetEmpfAuswahl();
                        break;
                }
                Global.SetChartLookAndFeel();
            }
            else
            {
                // Default path: the evaluation takes its dates from the range control, starts as
                // the EinAus variant, and both pickers show today.
                Global.gModus = Global.eModus.Normal;
                Global.gAusw.dVon = z.ctlBereich.DatumVonAsDate;
                Global.gAusw.dBis = z.ctlBereich.DatumBisAsDate;
                v.SetVariante(Global.eVariante.EinAus);
                z.rbMonth.IsChecked = true;
                z.dtBis.DisplayDate = DateTime.Now;
                z.dtBis.SelectedDate = DateTime.Now;
                z.dtVon.DisplayDate = DateTime.Now;
                z.dtVon.SelectedDate = DateTime.Now;
                z.rbBereich.IsChecked = true;
            }
            // The mode text is appended to the title, so calling Init again on the same window
            // appends it again.
            Title += GetModusAsString();
        }

        //*************************************************
        string GetModusAsString()
        {
            // Load and any unlisted mode add nothing to the title.
            switch (Global.gModus)
            {
                case Global.eModus.Normal:
                    return "";
                case Global.eModus.Start:
                    return ": Start";
                case Global.eModus.Change:
                    return ": Ändern";
                case Global.eModus.ChangeStart:
                    return ": Start anpassen";
                case Global.eModus.Auswahl:
                    return ": Auswahl";
                default:
                    return "";
            }
        }

        // Standardwerte für die AuswDataTable setzen.
        //*************************************************
        void SetParameters()
        {
            // The only default set is that zero values are not shown.
            Global.gAusw.NullAnzeigen = false;
        }

        //*************************************************
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Shows the full exception text. Setting Handled keeps the dispatcher from treating
            // the exception as unhandled.
            string Msg = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();

            MessageBox.Show(Msg, "Auswertung-Assistent", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        //*************************************************
        public void DoClose()
        {
            // Drops the global chart and evaluation and runs the close cleanup directly, without
            // closing the window itself.
            Global.gChart = null;
            Global.gAusw = null;
            Window_Closed(null, null);
        }

        //*************************************************
        void OnWizardCloseClick(object sender, EventArgs e)
        {
            // Cancel leaves an empty result, which callers read through Result.
            Global.gResult = "";
            Close();
        }

        //*************************************************
        void OnWizardFinishClick(object sender, EventArgs e)
        {
            Global.gResult = "OK";
            // The settings are serialized before Close, because Window_Closed resets the mode to
            // Normal.
            Global.gAusw.Einstellung = Global.GetDataFromParameters(true);
            Close();
        }

        //*************************************************
        public void SetAuswertung()
        {
            // Keeps only the first page (the variant page) and rebuilds the rest to match the
            // chosen variant.
            wiz.RemoveAllButFirstPage();
            switch (Global.gAusw.Variante)
            {
                // These five variants skip the selection page. All others get it, and its grid is
                // filled.
                case Global.eVariante.Kontostand:
                case Global.eVariante.Umsätze:
                case Global.eVariante.Auswahl:
                case Global.eVariante.EinAus:
                case Global.eVariante.UmsatzkategorieVergleich:
                    wiz.AddPage("Konto", k);
                    wiz.AddPage("Zeitraum", z);
                    wiz.AddPage("Optionen", o);
                    wiz.AddPage("Vorschau", vo);
                    break;
                default:
                    wiz.AddPage("Konto", k);
                    wiz.AddPage("Auswahl", a);
                    wiz.AddPage("Zeitraum", z);
                    wiz.AddPage("Optionen", o);
                    wiz.AddPage("Vorschau", vo);
                    a.FillGrid();
                    break;
            }
            SetOptions();
        }

        //*************************************************
        void SetOptions()
        {
            // EinAus leaves the checkbox visibility as it is. Returning instead of breaking has
            // the same effect here because nothing follows the switch.
            switch (Global.gAusw.Variante)
            {
                case Global.eVariante.EinAus:
                    break;
                case Global.eVariante.Kontostand:
                    o.chkUmbuch.Visibility = Visibility.Visible;
                    o.chkEinzelKto.Visibility = Visibility.Collapsed;
                    o.chkNotiz.Visibility = Visibility.Visible;
                    break;
                case Global.eVariante.Auswahl:
                case Global.eVariante.UmsatzkategorieVergleich:
                    o.chkUmbuch.Visibility = Visibility.Visible;
                    o.chkEinzelKto.Visibility = Visibility.Visible;
                    o.chkNotiz.Visibility = Visibility.Visible;
                    return;
                default:
                    o.chkUmbuch.Visibility = Visibility.Collapsed;
                    o.chkEinzelKto.Visibility = Visibility.Collapsed;
                    o.chkNotiz.Visibility = Visibility.Visible;
                    break;
            }
        }

        //*************************************************
        private void Window_Closed(object sender, EventArgs e)
        {
            // Any exception while closing the pages is swallowed, and the first one skips the
            // remaining closes.
            try
            {
                a.Close();
                k.Close();
                o.Close();
                v.Close();
                vo.Close();
                z.Close();
            }
            catch
            {
            }
            // The mode is reset so that the next wizard does not start in Change or Start mode.
            Global.gModus = Global.eModus.Normal;
            // A record set is closed only when it exists and reports a state greater than zero.
            if (Global.rsUms != null && Global.rsUms.State() > 0)
                Global.rsUms.Close();
            if (Global.rsZus != null && Global.rsZus.State() > 0)
                Global.rsZus.Close();
            // Clears the global reference set by Init, so code using Global.gfrmAusw no longer
            // reaches this window.
            Global.gfrmAusw = null;
        }
    }
}
