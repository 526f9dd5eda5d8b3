/*
 * Drives an import wizard window whose state lives almost entirely in static Global fields.
 * InitialiseImport picks a mode from the option string. Init then registers the window, loads
 * accounts, categories and the creditor ID from Global.gDB, and builds the page sequence through
 * SetImport. The page helpers later trim and rebuild the pages after a given one. Window_Closed
 * resets the mode flags and the window reference but leaves the result and log text in place.
 * InitializeComponent has to run before Init, because Init uses wiz, and Global.gDB has to be set
 * before Init, which reads from it.
 */
using System;

using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Procs;
using Mibelix.Banco.WpfControls;
using System.Windows.Documents;
using System.Windows.Controls;

using This = Mibelix.Banco.Import.frmImport;
using System.Collections.Generic;
using System.Windows;

namespace Mibelix.Banco.Import
{
    public partial class frmImport : Window
    {
        /// <summary>
        /// Seitennummern: nach Info (= Vorschau der Zahlungen, Seite 4) folgen Optionen und Info
        /// </summary>
        public enum Pages { Start, Format, Konto, Datei, Info }

        #region Variablen
        /// <summary>
        /// The page controls are created when the field is initialised, so they exist before
        /// InitializeComponent. InitialiseImport relies on this when it sets s.rbZahlungen before
        /// the window is built. The same instances are re-added each time the pages are rebuilt.
        /// </summary>
        public Start s = new Start();
        public Konto k = new Konto();
        public Format f = new Format();
        public Felder fe = new Felder();
        public Datei d = new Datei();
        public Info i = new Info();
        public Option o = new Option();
        public Vorschau v = new Vorschau();
        #endregion

        #region InitialiseImport

        /// <summary>
        /// Returns the shared Global.gUms list itself and appends its count to the result text.
        /// </summary>
        public List<MibelixUmsatz> GetScreenscrapingUms()
        {
            Global.gsResult = Global.gsResult + Environment.NewLine + "Global.gUms " + Global.gUms.Count;

            return Global.gUms;
        }

        /// <summary>
        /// Write-only. It goes through Global.gfrmImport, so it needs Init to have run first, or
        /// that reference is null.
        /// </summary>
        public bool DepotOrderbuchImport
        {
            set
            {
                Global.gbDepotorderbuchImport = value;
                Global.gfrmImport.s.rbDepotUms.Visibility = Global.gbDepotorderbuchImport ? Visibility.Visible : Visibility.Collapsed;
                Global.gfrmImport.s.imgDepotUms.Visibility = Global.gbDepotorderbuchImport ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// These read global state that Window_Closed does not reset, so callers can still read the
        /// results after the window has closed.
        /// </summary>
        public int Result { get { return Global.gResult; } }
        public string ResultString { get { return Global.gsResult; } }
        public string Protokoll { get { return Global.gsLog; } }

        /// <summary>
        /// Both mode flags are cleared first, so a flag left over from an earlier run cannot carry
        /// into this one.
        /// </summary>
        private void InitialiseImport(Connection db, string sOption)
        {
            Global.gbMultiPay = false;
            Global.gbOPOS = false;
            // In multipay mode the payment type is fixed before the window is built. After Init
            // the wizard is advanced with WeiterClick, with page 0 and button 0 disabled.
            if (sOption == "multipay")
            {
                Global.gbMultiPay = true;
                s.rbZahlungen.IsChecked = true;
                Global.gImport = Global.eImport.Zahlung;
                InitializeComponent();
                Global.gDB = db;
                Init();
                wiz.Enable(0, false);
                wiz.WeiterClick();
                wiz.EnableButton(0, false);
                wiz.BackImage = new Uri("https://www.vendor.example/produkte/business/");
                o.SetMultipay();
            }
            else if (sOption == "opos")
            {
                Global.gbOPOS = true;
                s.rbOPOS.IsChecked = true;
                k.rbAutoKonto.Visibility = System.Windows.Visibility.Hidden;
                Global.gImport = Global.eImport.OPOS;
                InitializeComponent();
                Global.gDB = db;
                Init();
                wiz.Enable(0, false);
                wiz.WeiterClick();
                wiz.EnableButton(0, false);
            }
            else if (sOption.IndexOf("tan") > -1)
            {
                // The option must look like "tan:<id>". For "tan:17", x is 3 and gBankID is "17".
                // For "xtan:17", x is 4 and nothing is imported. An empty id is skipped as well.
                int x = sOption.IndexOf(":");
                if (x == 3)
                {
                    Global.gBankID = sOption.Substring(x + 1);

                    if (Global.gBankID != "")
                    {
                        Global.gDB = db;
                        Global.gImport = Global.eImport.TAN;
                        SetPaths();
                        Import.ImportTAN();
                    }
                }
                // Window_Closed is called directly, so the page controls are closed and the
                // globals reset in every case before the window closes.
                this.Window_Closed(null, null);
                this.Close();
            }
            else
            {
                // Default mode: the full wizard, starting on the Start page.
                InitializeComponent();
                Global.gDB = db;
                Init();
            }
        }
        #endregion

        #region Init
        private void Init()
        {
            this.Owner = wiz.Owner;
            Global.gfrmImport = this;
            // Convert.ToInt16 throws if the stored account setting is not numeric or is outside
            // the Int16 range.
            Global.gKontoID = Convert.ToInt16(MibelixOption.GetSetting(MibelixOption.mibelixSettings.myKONTOID));

            // Both brushes are overridden, so a selected row keeps the wizard's marked-row colour
            // even when the grid loses focus.
            this.Resources[SystemColors.HighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            this.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            SetGridLayout(fe.grdBanCo);
            SetGridLayout(fe.grdIn);
            SetGridLayout(fe.grdZuord);
            SetGridLayout(v.grdVorschau);

            // Screenscraping runs without an interactive wizard, so it skips the event wiring,
            // page building and data loading, and sets only paths and format.
            if (Global.gImport != Global.eImport.Screenscraping)
            { 
                wiz.BtnCloseClicked += OnWizardCloseClick;
                wiz.BtnFinishClicked += OnWizardFinishClick;
                wiz.BtnBackClicked += OnWizardBackClick;
                wiz.AddPage("Start", s);
                // These load from Global.gDB, which every caller sets before Init.
                Global.gKonten = new MibelixKonten();
                Global.gKonten.Fill(Global.gDB);
                Global.gOptions = new Global.ShowImportOptions();
                Global.gKat = new MibelixKategorien(Global.gDB);
                Global.gKatParser = new MibelixKategorie();

                Global.gGlaeubigerID = new clsGlaeubigerID();
                Global.gGlaeubigerID.Load(Global.gDB);

                // The first flag is the preferred path setting. The second is the fallback that
                // SetImportPath reads when the first is empty.
                Global.gBancoPathFlag = MibelixOption.mibelixSettings.myPfadZSC;
                Global.gBancoPathFlag_old = MibelixOption.mibelixSettings.myPfadImEx;

                // Konto
                k.FillKontoGrid(false);
                // With no accounts, transaction and payment imports are disabled and the import
                // switches to recipients, whose pages include no Konto page.
                if (k.cboKonto.Items.Count < 1)
                {
                    s.rbUms.IsEnabled = false;
                    s.rbZahlungen.IsEnabled = false;
                    s.rbEmpf.IsChecked = true;
                    Global.gImport = Global.eImport.Empfänger;
                }
                s.rbOPOS.IsEnabled = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.zOPOS, false);
    
                s.rbDepot.IsEnabled = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.zMibelixFinanzen, false);
                d.chkXMLDurch.IsEnabled = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.zOPOS, false);
                // Order matters here. SetImportPath falls back on gsPathAppData, which SetPaths
                // fills, and SetImport calls d.SetInput after d.Filename has been set.
                Global.gFormat = Global.eFormat.CSV;
                SetPaths();
                SetImportPath();
                SetImport();

                Global.SetLookAndFeel();
            }
            else
            {
                SetPaths();
                Global.gFormat = Global.eFormat.CSV;
            }
        }

        /// <summary>
        /// Gives each grid the wizard's colours and row height, and the same selection-brush
        /// override the window uses.
        /// </summary>
        private void SetGridLayout(System.Windows.Controls.DataGrid grd)
        {
            grd.DataContext = wiz.GridColors;
            wiz.SetGridColors(grd);
            grd.RowHeight = wiz.RowHeight();

            grd.Resources[SystemColors.HighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
            grd.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = wiz.GridColors.ZeileMarkiert;
        }

        /// <summary>
        /// Shows the full exception text and marks it handled, so the dispatcher does not pass it
        /// on.
        /// </summary>
        void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            String errorMessage = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(errorMessage, "Import-Assistent", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }
        #endregion

        #region Wizard
        void OnWizardBackClick(object sender, EventArgs e)
        {
            // Keeps button 0 disabled when returning to the Format page in multipay or OPOS mode.
            // This matches the state InitialiseImport set after skipping the Start page.
            if (Global.gbMultiPay || Global.gbOPOS)
            {
                if (wiz.GetPage() == f)
                {
                    wiz.EnableButton(0, false);
                }
            }
        }

        void OnWizardCloseClick(object sender, EventArgs e)
        {
            Close();
        }

        void OnWizardFinishClick(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        /// <summary>
        /// Only the window reference, the mode flags and the signature are reset. Result,
        /// ResultString and Protokoll stay readable.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            s.Close();  // Menü
            k.Close();  // Konto
            f.Close();  // Format
            fe.Close(); // Felder
            d.Close();  // Datei
            i.Close();  // Info
            o.Close();  // Optionen
            v.Close();  // Vorschau

            Global.gfrmImport = null;

            Global.gbMultiPay = false;
            Global.gbOPOS = false;

            Global.gSignatur = "";
        }

        private void SetPaths()
        {
            Global.gsPathFixData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.myDatenFix);
            Global.gsPathAppData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.myAppDaten);
            Global.gsPathRoot = MibelixOption.GetSetting(MibelixOption.mibelixSettings.myPathRoot);
            Global.gVerlauf1 = "C8B406";
            Global.gVerlauf2 = "8000FF";
        }

        /// <summary>
        /// Fallback chain for the path, where null and empty both count as missing: the setting
        /// named by gBancoPathFlag, then the older path setting, then the app-data path. The filter
        /// strings use the file dialog's description|pattern pairs.
        /// </summary>
        public void SetImportPath()
        {
            Global.gsPathImEx = MibelixOption.GetSetting(Global.gBancoPathFlag);
            if (Global.gsPathImEx == "" || Global.gsPathImEx == null) Global.gsPathImEx = MibelixOption.GetSetting(Global.gBancoPathFlag_old);
            if (Global.gsPathImEx == "" || Global.gsPathImEx == null) Global.gsPathImEx = Global.gsPathAppData;

            switch (Global.gBancoPathFlag)
            {
                case MibelixOption.mibelixSettings.myPfadZSC:   // CSV
                    Global.gFilter = "kommagetrennte Werte (*.csv)|*.csv|Alle Dateien (*.*)|*.*";
                    Global.gDefaultExtension = ".csv";
                    Global.gDateiname = Global.gsPathImEx;
                    break;
                case MibelixOption.mibelixSettings.myPfadZSE:   // SWIFT
                    Global.gFilter = "SWIFT MT 940 (*.sta)|*.sta|SWI Dateien (*.swi)|*.swi|Alle Dateien (*.*)|*.*";
                    Global.gDefaultExtension = ".sta";
                    Global.gDateiname = Global.gsPathImEx;
                    break;
                case MibelixOption.mibelixSettings.myPfadZSD:   // QIF
                    Global.gFilter = "QIF Dateien (*.qif)|*.qif|Alle Dateien (*.*)|*.*";
                    Global.gDefaultExtension = ".qif";
                    if (Global.gDaten == Global.eDaten.dKAT) Global.gDateiname = Global.gsPathImEx; else Global.gDateiname = Global.gsPathImEx;
                    break;
                case MibelixOption.mibelixSettings.myPfadZSO:   // OFX
                    Global.gFilter = "OFX Dateien (*.ofx)|*.ofx|Alle Dateien (*.*)|*.*";
                    Global.gDefaultExtension = ".ofx";
                    Global.gDateiname = Global.gsPathImEx;
                    break;
                case MibelixOption.mibelixSettings.myPfadZSX:   // XML
                case MibelixOption.mibelixSettings.myPfadZSB:   // GLOB BAK
                    Global.gFilter = "XML Format (*.xml)|*.xml|Alle Dateien (*.*)|*.*";
                    Global.gDefaultExtension = ".xml";
                    Global.gDateiname = Global.gsPathImEx;
                    break;
                case MibelixOption.mibelixSettings.myPfadZSV:   // VR OLBG-Verbund
                case MibelixOption.mibelixSettings.myPfadZSZ:   // DTA
                    Global.gFilter = "DTA-Datei (*.dta)|*.dta|Alle Dateien (*.*)|*.*";
                    Global.gDefaultExtension = ".dta";
                    Global.gDateiname = Global.gsPathImEx;
                    break;
                // Screen scraping and cache set nothing, so d.Filename receives whatever
                // gDateiname already held.
                case MibelixOption.mibelixSettings.myPfadZSR:   // Screen Scraping
                    break;
                case MibelixOption.mibelixSettings.myPfadZSM:   // CACHE
                    break;
            }
            d.Filename = Global.gDateiname;
        }

        public void SetImport()
        {
            // Everything but the Start page is dropped, so switching the import type rebuilds the
            // sequence from scratch. The page that commits the import gets the "_Übernehmen"
            // button text, and Info gets "_Neuer Import". The underscore marks the access key.
            wiz.RemoveAllButFirstPage();

            switch (Global.gImport)
            {
                case Global.eImport.Umsätze:
                    wiz.AddPage("Format", f);
                    wiz.AddPage("Konto", k);
                    wiz.AddPage("Datei", d);
                    wiz.AddPage("Vorschau", v);
                    wiz.AddPage("Optionen", o, "_Übernehmen");
                    wiz.AddPage("Info", i, "_Neuer Import");
                    f.ShowFormats();
                    k.CheckOption();
                    k.FillKontoGrid(false);
                    Global.gDaten = Global.eDaten.dUMS;
                    break;
                case Global.eImport.Empfänger:
                    wiz.AddPage("Format", f);
                    wiz.AddPage("Datei", d);
                    wiz.AddPage("Vorschau", v, "_Übernehmen");
                    wiz.AddPage("Info", i, "_Neuer Import");
                    f.ShowFormats();
                    Global.gDaten = Global.eDaten.dEMP;
                    break;
                case Global.eImport.Mandat:
                    wiz.AddPage("Format", f);
                    wiz.AddPage("Datei", d);
                    wiz.AddPage("Vorschau", v, "_Übernehmen");
                    wiz.AddPage("Info", i, "_Neuer Import");
                    f.ShowFormats();
                    Global.gDaten = Global.eDaten.dMAN;
                    break;
                case Global.eImport.Kategorien:
                    wiz.AddPage("Format", f);
                    wiz.AddPage("Datei", d);
                    wiz.AddPage("Vorschau", v, "_Übernehmen");
                    wiz.AddPage("Info", i, "_Neuer Import");
                    f.ShowFormats();
                    Global.gDaten = Global.eDaten.dKAT;
                    break;
                case Global.eImport.Zahlung:
                    wiz.AddPage("Format", f);
                    // Multipay skips the Konto page.
                    if (!Global.gbMultiPay) wiz.AddPage("Konto", k);
                    wiz.AddPage("Datei", d);
                    wiz.AddPage("Vorschau", v);
                    wiz.AddPage("Optionen", o, "_Übernehmen");
                    wiz.AddPage("Info", i, "_Neuer Import");
                    f.ShowFormats();
                    k.FillKontoGrid(false);
                    Global.gDaten = Global.eDaten.dZSS;
                    break;
                case Global.eImport.OPOS:
                    wiz.AddPage("Format", f);
                    wiz.AddPage("Konto", k);
                    wiz.AddPage("Datei", d);
                    wiz.AddPage("Vorschau", v);
                    // In OPOS mode no Info page is added, so the wizard ends on Vorschau.
                    if (!Global.gbOPOS) wiz.AddPage("Info", i, "_Neuer Import");
                    f.ShowFormats();
                    k.FillKontoGrid(false);
                    Global.gDaten = Global.eDaten.dOPS;
                    break;
                case Global.eImport.Depot:
                    wiz.AddPage("Format", f);
                    wiz.AddPage("Konto", k);
                    wiz.AddPage("Datei", d);
                    wiz.AddPage("Vorschau", v);
                    wiz.AddPage("Info", i, "_Neuer Import");
                    f.ShowFormats();
                    k.FillKontoGrid(true);
                    Global.gDaten = Global.eDaten.dDEP;
                    break;
                case Global.eImport.DepotUms:
                    wiz.AddPage("Format", f);
                    wiz.AddPage("Konto", k);
                    wiz.AddPage("Datei", d);
                    wiz.AddPage("Vorschau", v);
                    wiz.AddPage("Info", i, "_Neuer Import");
                    f.ShowFormats();
                    k.FillKontoGrid(true);
                    Global.gDaten = Global.eDaten.dDUM;
                    break;
            }
            // d.SetInput runs after gDaten has been set for the chosen type. A type without a case
            // here, such as Screenscraping or TAN, adds no pages.
            d.SetInput();
        }

        /// <summary>
        /// Rebuilds the tail after the page at index iPage. Optionen is added only when bAdd is
        /// true, and Info is always appended last.
        /// </summary>
        public void AddRemovePage(int iPage, bool bAdd)
        {
            wiz.RemoveAllPagesAfter(iPage);
            if (bAdd) wiz.AddPage("Optionen", o, "_Übernehmen");
            wiz.AddPage("Info", i, "_Neuer Import");
        }

        /// <summary>
        /// Rebuilds everything after Datei. With bInsert true the order is Datei, Felder, Vorschau,
        /// Optionen, Info. With false, Felder is left out.
        /// </summary>
        public void InsertField(bool bInsert)
        {
            wiz.RemoveAllPagesAfter("Datei");
            if (bInsert)
            {
                wiz.AddPage("Felder", fe);
                wiz.AddPage("Vorschau", v);
                wiz.AddPage("Optionen", o, "_Übernehmen");
            }
            else
            {
                wiz.AddPage("Vorschau", v);
                wiz.AddPage("Optionen", o, "_Übernehmen");
            }
            wiz.AddPage("Info", i, "_Neuer Import");
        }

        /// <summary>
        /// Same result as InsertOption(true). It goes through Global.gfrmImport.wiz, which is this
        /// window's wiz once Init has run.
        /// </summary>
        public void AddOption()
        {
            Global.gfrmImport.wiz.RemoveAllPagesAfter("Vorschau");
            wiz.AddPage("Optionen", o, "_Übernehmen");
            wiz.AddPage("Info", i, "_Neuer Import");
        }

        public void RemovePage(string sPage)
        {
            wiz.RemovePage(sPage);
        }

        /// <summary>
        /// With false, only recipient, category and mandate imports lose Optionen; the other types
        /// keep their pages as they are.
        /// </summary>
        public void InsertOption(bool bInsert)
        {
            if (bInsert)
            {
                wiz.RemoveAllPagesAfter("Vorschau");
                wiz.AddPage("Optionen", o, "_Übernehmen");
                wiz.AddPage("Info", i, "_Neuer Import");
            }
            else
            {
                if (Global.gImport == Global.eImport.Empfänger || Global.gImport == Global.eImport.Kategorien || Global.gImport == Global.eImport.Mandat) wiz.RemovePage("Optionen");
            }
        }

        /// <summary>
        /// Without a progress display this does nothing. Each call appends Text to gsResult, so a
        /// call with the default text adds an empty line. Any exception from the progress control
        /// is swallowed, so the import continues.
        /// </summary>
        public void SetProgress(double iPcnt, string Text = "")
        {
            try
            {
                if (Global.prg == null) return;
                Global.prg.Progress = iPcnt;
                Global.prg.Text = Text;
                Global.gsResult = Global.gsResult + Environment.NewLine + Text;
                
            }
            catch 
            { }
        }
    }
}
