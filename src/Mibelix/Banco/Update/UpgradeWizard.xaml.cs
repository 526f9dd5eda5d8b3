/*
 * Modal window hosting the three-page upgrade wizard: start, details and download. The constructor
 * points the update log at AppData, creates the pages, adds them to the wizard control in that
 * order and calls each page's Init with the shared MibelixUpgrade. The download page also receives
 * this window so it can set UpgradeStarted and close it. Closing by button or by window drops the
 * page and upgrade references through CloseAll.
 */
using Mibelix.Banco.Wizard;
using System;
using System.Windows;

namespace Mibelix.Banco.Update
{
    /// <summary>
    /// Interaction logic for UpgradeWizard.xaml
    /// </summary>
    public partial class UpgradeWizard : Window
    {
        const string UPG_IMAGE_BACK = "https://downloads.example/images/UpgradeAssistentBack.jpg";

        private UpgradeStart tabStart;
        private UpgradeDaten tabDaten;
        private UpgradeDownload tabDownload;

        /// <summary>
        /// Read by MibelixUpgrade.StartWizard after the dialog closes; only the download page sets
        /// it.
        /// </summary>
        public bool UpgradeStarted = false;

        private MibelixUpgrade mUpgrade;

        public UpgradeWizard(MibelixUpgrade upg)
        {
            try
            {
                // Shows exceptions from this window's dispatcher as a message instead of ending
                // the process; the dispatcher belongs to the UI thread, so exceptions from other
                // windows on that thread arrive here too.
                this.Dispatcher.UnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);
                mUpgrade = upg;
                InitializeComponent();

                Subs.PathLog = Mibelix.Banco.Option.MibelixOption.GetSetting(Mibelix.Banco.Option.MibelixOption.mibelixSettings.AppData);
                // Without an AppData setting the log path stays empty; only a message is shown and
                // setup carries on.
                if (string.IsNullOrEmpty(Subs.PathLog))
                {
                    MessageBox.Show("Pfad für Update-Log ungültig");
                }
                else { Subs.PathLog = Subs.PathLog + "Update.log"; }

                Subs.StartLog("Update gestartet");
                tabStart = new UpgradeStart();
                tabDaten = new UpgradeDaten();
                tabDownload = new UpgradeDownload();

                // The background image is loaded from a fixed remote address.
                wiz.BackImage = new Uri(UPG_IMAGE_BACK);

                Subs.DoLog("AddPages");
                wiz.AddPage("Willkommen", tabStart, "");
                wiz.AddPage("Details", tabDaten, "");
                wiz.AddPage("Download", tabDownload, "");

                // The Init calls come after AddPage; UpgradeStart receives the wizard control, not
                // this window.
                tabStart.Init(wiz, mUpgrade);

                tabDaten.Init(mUpgrade);

                tabDownload.Init(this, mUpgrade);
                Subs.DoLog("MainWindow loaded");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "SolroTix_MainWindow");
            }
        }

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            CloseAll();
            // Close raises Window_Closing, so CloseAll runs a second time.
            this.Close();
        }

        private void wiz_BtnForwardClicked(object sender, EventArgs e)
        {

        }

        #region Subroutinen

        private void CloseAll()
        {
            Subs.DoLog("CloseAll");

            mUpgrade = null;
            wiz.CloseAllPages();

            tabStart = null;
            tabDaten = null;
            tabDownload = null;
        }

        #endregion

        // Executes when the user closes the main window
        // We want to make sure that the open tabs are closed
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CloseAll();
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string errorMessage = string.Format("Ein Fehler ist aufgetreten:\n{0}", e.Exception.ToString());
            MessageBox.Show(errorMessage, "Fehler beim Update", MessageBoxButton.OK, MessageBoxImage.Error);
            // Prevent default unhandled exception processing
            e.Handled = true;
        }
    }
}
