/*
 * Hosts the update wizard. The constructor points the shared log at Update.log in the temp folder,
 * creates the three pages and one clsUpdate that they all share, registers the pages with wiz, and
 * then initialises them. Initialising Start immediately begins downloading the update info, and
 * the later pages read what that download produced. Both close paths clear the references held
 * here and ask wiz to close its pages.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Update
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set to true by the Download and Start pages just before they close this window, after
        /// launching an installer or the upgrade wizard.
        /// </summary>
        public bool UpdateStarted = false;
        Start tabStart;
        Daten tabDaten;
        Download tabDownload;
        clsUpdate mUpdate = null;

        public MainWindow(string blz)
        {
            try
            {
                this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;


                InitializeComponent();
                Subs.PathLog = MibelixOption.GetSetting(MibelixOption.mibelixSettings.TempVerzeichnis);
                // When no temp folder is set, PathLog stays empty and every Subs logging call
                // silently does nothing for the rest of the run.
                if (string.IsNullOrEmpty(Subs.PathLog))
                {
                    MessageBox.Show("Pfad für Update-Log ungültig");
                }
                else
                {
                    // The temp setting is used as a directory prefix with no separator added, so
                    // it must end in one for the log to land inside that folder.
                    Subs.PathLog += "Update.log";
                }

                // StartLog overwrites any log from an earlier run; every later entry is appended
                // to it.
                Subs.StartLog("Update gestartet");

                Title = (MibelixOption.GetSetting(MibelixOption.mibelixSettings.AktuellesProgramm) + " Update-Assistent");

                tabStart = new Start();
                tabDaten = new Daten();
                tabDownload = new Download();
                mUpdate = new clsUpdate();

                mUpdate.CommBlz = blz;

                Subs.DoLog("AddPages");
                // Pages are added before Init because Start.Init starts the ini download, and its
                // completion handler may remove every page but the first from wiz.
                wiz.AddPage("Willkommen", tabStart, "");
                wiz.AddPage("Details", tabDaten, "");
                wiz.AddPage("Download", tabDownload, "");

                tabStart.Init(this, mUpdate);
                tabDaten.Init(mUpdate);
                tabDownload.Init(this, mUpdate);
                Subs.DoLog("MainWindow loaded");
            }
            catch(Exception er)
            {
                MessageBox.Show(er.ToString(), "SolroTix_MainWindow");
            }

        }

        private void wiz_BtnCloseClicked(object sender, System.EventArgs e)
        {
            CloseAll();
            Close();
        }

        private void wiz_BtnForwardClicked(object sender, System.EventArgs e)
        {
        }

        private void CloseAll()
        {
            Subs.DoLog("CloseAll");
            mUpdate = null;
            wiz.CloseAllPages();
            tabStart = null;
            tabDaten = null;
            tabDownload = null;
        }

        /// <summary>
        /// Also covers closes not made through the close button, such as Download or Start calling
        /// Close after launching something.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CloseAll();
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string message = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(message, "Fehler beim Update", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception as handled keeps the wizard running after the message, instead
            // of letting WPF end the application.
            e.Handled = true;

        }
    }
}
