/*
 * Lets the user pick the file format for an import and writes that choice into shared Global
 * state. ShowFormats reads Global.gImport and shows, hides or collapses the format radio buttons.
 * It never changes rbCSV's visibility and checks rbCSV in every case it handles. Each format's
 * Checked handler sets Global.gFormat and the path flags from MibelixOption.mibelixSettings, and
 * toggles grdQIFDatum. It then has the import form refresh its path and the d and k objects,
 * mostly through SetCommonOptions. rbQIFMM and rbQIFTT only flip Global.gbQIFFormat, which OnLoad
 * resyncs from rbQIFTT.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Import;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Import des Formats
    /// </summary>
    public partial class Format : MibelixWizardPage
    {
        public Format()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns the XAML-named grid grd so code outside the page can reach it.
        /// </summary>
        public System.Windows.Controls.Grid GetGrid()
        {
            return this.grd;
        }

        /// <summary>
        /// Copies rbQIFTT's state into Global.gbQIFFormat when the page loads, so the global
        /// matches the buttons even if neither QIF radio raised Checked since the last change.
        /// </summary>
        public override Boolean OnLoad()
        {
            Global.gbQIFFormat = this.rbQIFTT.IsChecked.Value;
            return true;
        }

        /// <summary>
        /// The page has nothing to check, so it never blocks the wizard.
        /// </summary>
        public override Boolean Plausi()
        {
            return true;
        }

        public void OnWizardBackClick()
        {
        }

        public void OnWizardForwardClick()
        {
        }

        /// <summary>
        /// Chooses which format buttons to offer for the import kind in Global.gImport. Hidden
        /// keeps a button's layout slot, while Collapsed also frees it. A gImport value with no
        /// case leaves every button as it was. Each case ends by checking rbCSV, which resets the
        /// format to CSV through rbCSV_Checked. If rbCSV was already checked, WPF raises no Checked
        /// event and that handler does not run again.
        /// </summary>
        public void ShowFormats()
        {
            switch (Global.gImport)
            {
                // Umsätze offers QIF with grdQIFDatum, MT940, OFX and CAMT alongside CSV; DTAUS,
                // DTAZV and XML are removed from the layout.
                case Global.eImport.Umsätze:
                    this.rbQIF.Visibility = Visibility.Visible;
                    this.grdQIFDatum.Visibility = Visibility.Visible;
                    this.rbMT940.Visibility = Visibility.Visible;
                    this.rbOFX.Visibility = Visibility.Visible;
                    this.rbDTAUS.Visibility = Visibility.Collapsed;
                    this.rbDTAZV.Visibility = Visibility.Collapsed;
                    this.rbXML.Visibility = Visibility.Collapsed;
                    this.rbCAMT.Visibility = Visibility.Visible;
                    this.rbCSV.IsChecked = true;
                    break;
                // Empfänger offers only CSV, with every other button hidden but keeping its place.
                case Global.eImport.Empfänger:
                    this.rbQIF.Visibility = Visibility.Hidden;
                    this.grdQIFDatum.Visibility = Visibility.Hidden;
                    this.rbMT940.Visibility = Visibility.Hidden;
                    this.rbOFX.Visibility = Visibility.Hidden;
                    this.rbDTAUS.Visibility = Visibility.Hidden;
                    this.rbDTAZV.Visibility = Visibility.Hidden;
                    this.rbXML.Visibility = Visibility.Hidden;
                    this.rbCAMT.Visibility = Visibility.Hidden;
                    this.rbCSV.IsChecked = true;
                    break;
                // Kategorien offers QIF besides CSV, so grdQIFDatum stays visible too.
                case Global.eImport.Kategorien:
                    this.rbQIF.Visibility = Visibility.Visible;
                    this.grdQIFDatum.Visibility = Visibility.Visible;
                    this.rbMT940.Visibility = Visibility.Hidden;
                    this.rbOFX.Visibility = Visibility.Hidden;
                    this.rbDTAUS.Visibility = Visibility.Hidden;
                    this.rbDTAZV.Visibility = Visibility.Hidden;
                    this.rbXML.Visibility = Visibility.Hidden;
                    this.rbCAMT.Visibility = Visibility.Hidden;
                    this.rbCSV.IsChecked = true;
                    break;
                // Mandat gets the same CSV-only, hidden-buttons set as Empfänger.
                case Global.eImport.Mandat:
                    this.rbQIF.Visibility = Visibility.Hidden;
                    this.grdQIFDatum.Visibility = Visibility.Hidden;
                    this.rbMT940.Visibility = Visibility.Hidden;
                    this.rbOFX.Visibility = Visibility.Hidden;
                    this.rbDTAUS.Visibility = Visibility.Hidden;
                    this.rbDTAZV.Visibility = Visibility.Hidden;
                    this.rbXML.Visibility = Visibility.Hidden;
                    this.rbCAMT.Visibility = Visibility.Hidden;
                    this.rbCSV.IsChecked = true;
                    break;
                // Zahlung offers only XML besides CSV.
                case Global.eImport.Zahlung:
                    this.rbQIF.Visibility = Visibility.Collapsed;
                    this.grdQIFDatum.Visibility = Visibility.Collapsed;
                    this.rbMT940.Visibility = Visibility.Collapsed;
                    this.rbOFX.Visibility = Visibility.Collapsed;
                    this.rbDTAUS.Visibility = Visibility.Collapsed;
                    this.rbDTAZV.Visibility = Visibility.Collapsed;
                    this.rbXML.Visibility = Visibility.Visible;
                    this.rbCAMT.Visibility = Visibility.Collapsed;
                    this.rbCSV.IsChecked = true;
                    break;
                case Global.eImport.OPOS:
                    this.rbQIF.Visibility = Visibility.Collapsed;
                    this.grdQIFDatum.Visibility = Visibility.Collapsed;
                    this.rbMT940.Visibility = Visibility.Collapsed;
                    this.rbOFX.Visibility = Visibility.Collapsed;
                    this.rbDTAUS.Visibility = Visibility.Collapsed;
                    this.rbDTAZV.Visibility = Visibility.Collapsed;
                    this.rbXML.Visibility = Visibility.Collapsed;
                    this.rbCAMT.Visibility = Visibility.Collapsed;
                    this.rbCSV.IsChecked = true;
                    break;
                // Depot and DepotUms share one branch: CSV only, every other button collapsed.
                case Global.eImport.Depot:
                case Global.eImport.DepotUms:
                    this.rbQIF.Visibility = Visibility.Collapsed;
                    this.grdQIFDatum.Visibility = Visibility.Collapsed;
                    this.rbMT940.Visibility = Visibility.Collapsed;
                    this.rbOFX.Visibility = Visibility.Collapsed;
                    this.rbDTAUS.Visibility = Visibility.Collapsed;
                    this.rbDTAZV.Visibility = Visibility.Collapsed;
                    this.rbXML.Visibility = Visibility.Collapsed;
                    this.rbCAMT.Visibility = Visibility.Collapsed;
                    this.rbCSV.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Returns early while Global.gfrmImport is null, so a Checked event raised before the
        /// import form exists changes no global state. Unlike the other format handlers, it also
        /// clears chkXMLDurch on d. Any exception in the body is caught and ignored, and steps
        /// already done keep their effect.
        /// </summary>
        private void rbCSV_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if ((Global.gfrmImport == null))
                    return;
                Global.gFormat = Global.eFormat.CSV;
                // Both path flags are set before SetCommonOptions, so anything those calls read
                // from Global already reflects CSV.
                Global.gBancoPathFlag = Mibelix.Banco.Option.MibelixOption.mibelixSettings.IMPORT_PATH_CSV;
                Global.gBancoPathFlag_old = Mibelix.Banco.Option.MibelixOption.mibelixSettings.ALT_IMPORT_PATH_CSV;
                grdQIFDatum.IsEnabled = false;
                Global.gfrmImport.d.chkXMLDurch.IsChecked = false;

                SetCommonOptions();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same sequence as CSV without the null guard or the chkXMLDurch reset: format, current
        /// and alternate path flags, disable grdQIFDatum, then SetCommonOptions.
        /// </summary>
        private void rbMT940_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gFormat = Global.eFormat.MT940;
            Global.gBancoPathFlag = Mibelix.Banco.Option.MibelixOption.mibelixSettings.IMPORT_PATH_MT940;
            Global.gBancoPathFlag_old = Mibelix.Banco.Option.MibelixOption.mibelixSettings.ALT_IMPORT_PATH_MT940;
            grdQIFDatum.IsEnabled = false;

            SetCommonOptions();
        }

        /// <summary>
        /// The only format handler that enables grdQIFDatum; every other one disables it.
        /// </summary>
        private void rbQIF_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gFormat = Global.eFormat.QIF;
            Global.gBancoPathFlag = Mibelix.Banco.Option.MibelixOption.mibelixSettings.IMPORT_PATH_QIF;
            Global.gBancoPathFlag_old = Mibelix.Banco.Option.MibelixOption.mibelixSettings.ALT_IMPORT_PATH_QIF;
            grdQIFDatum.IsEnabled = true;

            SetCommonOptions();
        }

        /// <summary>
        /// Sets gFormat to OFX for any import kind. Only Umsätze also gets the OFX path flag, an
        /// immediate SetImportPath and a disabled grdQIFDatum; other kinds keep their earlier flag
        /// and grid state. gBancoPathFlag_old is not touched.
        /// </summary>
        private void rbOFX_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gFormat = Global.eFormat.OFX;
            if (Global.gImport == Global.eImport.Umsätze)
            {
                Global.gBancoPathFlag = Mibelix.Banco.Option.MibelixOption.mibelixSettings.IMPORT_PATH_OFX;
                Global.gfrmImport.SetImportPath();
                grdQIFDatum.IsEnabled = false;
            }

            // These calls run directly instead of through SetCommonOptions, so an exception from
            // them is not caught in this handler.
            Global.gfrmImport.d.SetInput();
            Global.gfrmImport.k.CheckOption();
        }

        /// <summary>
        /// rbQIFMM and rbQIFTT only set Global.gbQIFFormat, to false and true respectively; they
        /// neither change gFormat nor call into the import form.
        /// </summary>
        private void rbQIFMM_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gbQIFFormat = false;
        }

        private void rbQIFTT_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gbQIFFormat = true;
        }

        /// <summary>
        /// CAMT follows the MT940 sequence with its own pair of path settings.
        /// </summary>
        private void rbCAMT_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gFormat = Global.eFormat.CAMT;
            Global.gBancoPathFlag = Mibelix.Banco.Option.MibelixOption.mibelixSettings.IMPORT_PATH_CAMT;
            Global.gBancoPathFlag_old = Mibelix.Banco.Option.MibelixOption.mibelixSettings.ALT_IMPORT_PATH_CAMT;
            grdQIFDatum.IsEnabled = false;

            SetCommonOptions();
        }

        /// <summary>
        /// DTAUS and DTAZV set only the current path flag; gBancoPathFlag_old keeps whatever the
        /// previous format left there.
        /// </summary>
        private void rbDTAUS_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gFormat = Global.eFormat.DTAUS;
            Global.gBancoPathFlag = Mibelix.Banco.Option.MibelixOption.mibelixSettings.IMPORT_PATH_DTAUS;
            grdQIFDatum.IsEnabled = false;

            SetCommonOptions();
        }

        private void rbDTAZV_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gFormat = Global.eFormat.DTAZV;
            Global.gBancoPathFlag = Mibelix.Banco.Option.MibelixOption.mibelixSettings.IMPORT_PATH_DTAZV;
            grdQIFDatum.IsEnabled = false;

            SetCommonOptions();
        }

        /// <summary>
        /// ShowFormats makes this button visible only for Zahlung, where Konto.CheckOption then
        /// offers automatic account detection for XML.
        /// </summary>
        private void rbXML_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gFormat = Global.eFormat.XML;
            Global.gBancoPathFlag = Mibelix.Banco.Option.MibelixOption.mibelixSettings.IMPORT_PATH_XML;
            Global.gBancoPathFlag_old = Mibelix.Banco.Option.MibelixOption.mibelixSettings.ALT_IMPORT_PATH_CAMT;
            grdQIFDatum.IsEnabled = false;

            SetCommonOptions();
        }

        /// <summary>
        /// Refreshes dependent state in a fixed order: first the import form's path, then
        /// d.SetInput, then k.CheckOption. If one call throws, the later ones are skipped and the
        /// exception is discarded, including the one raised when gfrmImport is null.
        /// </summary>
        private void SetCommonOptions()
        {
            try
            {
                Global.gfrmImport.SetImportPath();
                Global.gfrmImport.d.SetInput();
                Global.gfrmImport.k.CheckOption();
            }
            catch {
            }
        }
    }
}
