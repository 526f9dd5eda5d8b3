/*
 * First wizard page of the import. Each radio button stores its import kind in Global.gImport and,
 * once Global.gfrmImport exists, calls its SetImport. The kind chosen here is what
 * Format.ShowFormats, Konto.OnLoad and Konto.CheckOption read from Global.gImport. Each info image
 * opens a fixed message box describing the sources and accepted file types for one kind, without
 * changing any state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Import;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Interaction logic for Start.xaml
    /// </summary>
    public partial class Start : MibelixWizardPage
    {
        public Start()
        {
            this.InitializeComponent();
        }

        public System.Windows.Controls.Grid GetGrid()
        {
            return this.grd;
        }

        /// <summary>
        /// Nothing to load or check; this page never blocks the wizard.
        /// </summary>
        public override Boolean OnLoad()
        {
            return true;
        }

        public override Boolean Plausi()
        {
            return true;
        }

        /// <summary>
        /// gImport is written before the null check, so the kind is recorded even when a Checked
        /// event fires before gfrmImport is set. SetImport runs only once the form exists.
        /// </summary>
        private void rbUms_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.Umsätze;
            if (Global.gfrmImport != null)
                Global.gfrmImport.SetImport();
        }

        /// <summary>
        /// Empfänger leads Format to offer CSV only, with the other buttons hidden.
        /// </summary>
        private void rbEmpf_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.Empfänger;
            if (Global.gfrmImport != null)
                Global.gfrmImport.SetImport();
        }

        /// <summary>
        /// Mandat gets the same CSV-only set as Empfänger.
        /// </summary>
        private void rbMandat_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.Mandat;
            if (Global.gfrmImport != null)
                Global.gfrmImport.SetImport();
        }

        /// <summary>
        /// For Zahlung, Konto.OnLoad skips preselecting rbKonto. Format offers XML besides CSV, and
        /// Konto.CheckOption offers automatic account detection for DTAUS or XML.
        /// </summary>
        private void rbZahlungen_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.Zahlung;
            if (Global.gfrmImport != null)
                Global.gfrmImport.SetImport();
        }

        /// <summary>
        /// Kategorien keeps QIF and grdQIFDatum available in Format besides CSV.
        /// </summary>
        private void rbKat_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.Kategorien;
            if (Global.gfrmImport != null)
                Global.gfrmImport.SetImport();
        }

        /// <summary>
        /// OPOS limits Format to CSV, with every other button collapsed.
        /// </summary>
        private void rbOPOS_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.OPOS;
            if (Global.gfrmImport != null)
                Global.gfrmImport.SetImport();
        }

        /// <summary>
        /// Depot and DepotUms take the same branch in Format.ShowFormats: CSV only.
        /// </summary>
        private void rbDepot_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.Depot;
            if (Global.gfrmImport != null)
                Global.gfrmImport.SetImport();
        }

        private void rbDepotUms_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.gImport = Global.eImport.DepotUms;
            if (Global.gfrmImport != null)
                Global.gfrmImport.SetImport();
        }

        /// <summary>
        /// Shows help for the Umsätze kind with only an OK button, and the result is ignored. The
        /// text is fixed and not read from Format.ShowFormats, so both need editing together when
        /// the offered formats change.
        /// </summary>
        private void imgUms_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("Umsätze sind importierbar aus einem MIBELIX-BanCo Umsatz-Export, aus einer anderen Homebankingsoftware oder aus einer Tabellenkalkulation (Microsoft Excel, Open Office, wenn das korrekte Format vorliegt)." + Environment.NewLine + Environment.NewLine + "Angeboten werden die Formate: *.csv (getrennt mit Semikolon, Komma oder Tabulator), *.qif (Quicken), *.sta (SWIFT MT940) oder *.xml.", "Umsätze importieren", MessageBoxButton.OK);
        }

        /// <summary>
        /// Each image has its own handler with its own title and text. None of them touches Global,
        /// so clicking an image does not select its kind.
        /// </summary>
        private void imgEmpf_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("Empfänger/Zahlungspflichtige sind importierbar aus einem MIBELIX-BanCo Empfänger-Export, aus einer anderen Homebankingsoftware oder aus einer Tabellenkalkulation (Microsoft Excel, Open Office, wenn das korrekte Format vorliegt)." + Environment.NewLine + Environment.NewLine + "Angeboten wird das Format *.csv (getrennt mit Semikolon, Komma oder Tabulator). ", "Empfänger/Zahlungspflichtige importieren", MessageBoxButton.OK);
        }

        private void imgMandat_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("Über „Mandatsreferenz vorhandener Empfänger“ importieren Sie Mandatsreferenzen in bereits in MIBELIX-BanCo bestehende Empfängerdaten. Die Zuordnung kann nur dann korrekt erfolgen, wenn in der Importdatei der Empfängername wie in MIBELIX-BanCo angegeben ist." + Environment.NewLine + Environment.NewLine + "Angeboten wird das Format *.csv (getrennt mit Semikolon, Komma oder Tabulator). ", "Mandatsreferenzen importieren", MessageBoxButton.OK);
        }

        private void imgZahl_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("Über „Zahlungen“ importieren Sie Zahlungsdaten aus Buchhaltungsprogrammen oder aus einer  Tabellenkalkulation (Microsoft Excel, Open Office, wenn das korrekte Format vorliegt)." + Environment.NewLine + Environment.NewLine + "Angeboten werden die Formate *.xml und *.csv (getrennt mit Semikolon, Komma oder Tabulator).", "Zahlungen importieren", MessageBoxButton.OK);
        }

        private void imgKat_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("Umsatz-Kategorien importieren Sie aus einem MIBELIX-BanCo Kategorie-Export für den Austausch von einem MIBELIX-BanCo Benutzer zu einem anderen, aus einer anderen Homebankingsoftware oder aus einer Tabellenkalkulation (Microsoft Excel, Open Office, wenn das korrekte Format vorliegt)." + Environment.NewLine + Environment.NewLine + "Angeboten werden die Formate *.qif und *.csv (getrennt mit Semikolon, Komma oder Tabulator).", "Umsatz-Kategorien importieren", MessageBoxButton.OK);
        }

        private void imgOPOS_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("Über „Offene Posten“ importieren Sie in der Business-Version „Geplante Zahlungen“ aus Buchhaltungsprogrammen oder aus einer  Tabellenkalkulation (Microsoft Excel, Open Office, wenn das korrekte Format vorliegt)." + Environment.NewLine + Environment.NewLine + "Angeboten wird das Format *.csv (getrennt mit Semikolon, Komma oder Tabulator). ", "Offene Posten importieren", MessageBoxButton.OK);
        }

        private void imgDepot_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("Depotbestände sind importierbar aus einer Tabellenkalkulation (Microsoft Excel, Open Office, wenn das korrekte Format vorliegt)." + Environment.NewLine + Environment.NewLine + "Angeboten wird das Format *.csv (getrennt mit Semikolon, Komma oder Tabulator). ", "Depotbestände importieren", MessageBoxButton.OK);
        }

        /// <summary>
        /// Same pattern for DepotUms, whose text lists only CSV, matching the single branch Depot
        /// and DepotUms share in ShowFormats.
        /// </summary>
        private void imgDepotUms_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show("Depotumsätze sind importierbar aus einer Tabellenkalkulation (Microsoft Excel, Open Office, wenn das korrekte Format vorliegt)." + Environment.NewLine + Environment.NewLine + "Angeboten wird das Format *.csv (getrennt mit Semikolon, Komma oder Tabulator). ", "Depotumsätze importieren", MessageBoxButton.OK);
        }
    }
}
