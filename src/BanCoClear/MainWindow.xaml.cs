/*
 * Lets the user remove a program's settings, access data and databases from two folders that are
 * read from MibelixOption when the window loads. Window_Loaded fills the two path fields, and it
 * closes the window when Banco8.dat is missing from the all-users folder. cmdOk_Click runs
 * DoClear, which chooses between deleting whole folders and deleting files by pattern, based on
 * three checkboxes. Every removal goes through DeleteFiles or DeleteDir, and both act only on
 * paths containing "BanCo". After a clear, a two-second timer closes the window, and a dispatcher
 * handler reports exceptions instead of ending the process.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Timers;
using Mibelix.Banco.Option;

namespace BanCoClear
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Both folder fields are set only in Window_Loaded and are read by DoClear, so a clear
        /// must not run before the window has loaded.
        /// </summary>
        private string msPathAppData;
        private string msPathAllUser;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled before anything else, so a second click cannot start another
            // clear while this one runs.
            cmdOk.IsEnabled = false;
            bool anySelected = chkDb.IsChecked.Value || chkEinstell.IsChecked.Value || chkZugang.IsChecked.Value;
            if (anySelected)
            {
                DoClear();
                Log("-----------------------------");
                Log("Bereinigen erfolgreich!");
                // A System.Timers.Timer is used, so Elapsed is raised on a pool thread rather than
                // the UI thread.
                Timer timer = new Timer(2000d);
                timer.Elapsed += Tmr_Elapsed;
                timer.Start();
            }
        }

        private void Tmr_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Close must run on the UI thread, so it is queued to the Dispatcher. The timer
            // restarts by default, so it is stopped first to keep it from firing every two
            // seconds.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Timer timer = sender as Timer;
                if (timer != null)
                    timer.Stop();
                Close();
            }));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exceptions raised later by click handlers, for example a failed File.Delete in
                // DoClear, reach OnDispatcherUnhandledException. In that case the success lines
                // are never logged.
                Dispatcher.UnhandledException += OnDispatcherUnhandledException;
                msPathAllUser = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAllUsers);
                msPathAppData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAppData);
                string programName = MibelixOption.GetSetting(MibelixOption.mibelixSettings.ProgramName);
                Title = "Daten und Einstellungen von " + programName + " löschen";
                if (string.IsNullOrEmpty(msPathAllUser))
                {
                    MibelixOption.MsgBox("Einstellungs-Pfad von " + programName + " nicht gefunden!" + Environment.NewLine + msPathAllUser, "BanCoClear");
                }
                // The path is joined without a separator, so the setting must already end in one
                // for this to name a file inside the folder.
                if (File.Exists(msPathAllUser + "Banco8.dat"))
                {
                    tbTitel.Text = "Möchten Sie auch die Einstellungen und Datenbanken von " + programName + " löschen?" + Environment.NewLine + "Dies funktioniert automatisch nur für den Windows-Administrator. Bitte löschen Sie bei Bedarf die Einstellungen von anderen Windows-Benutzer noch manuell.";
                }
                else
                {
                    MibelixOption.MsgBox("Einstellungen von " + programName + " nicht gefunden!" + Environment.NewLine + msPathAppData + Environment.NewLine + msPathAllUser, "BanCoClear");
                    Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler:\n" + ex.ToString(), "BanCoClear");
            }
        }

        private void Log(string Text)
        {
            txtOut.AppendText(Text + Environment.NewLine);
        }

        private void DoClear()
        {
            // The three values are combined with the non-short-circuit &, so all of them are read.
            // A checkbox whose IsChecked is null makes .Value throw.
            if (chkDb.IsChecked.Value & chkEinstell.IsChecked.Value & chkZugang.IsChecked.Value)
            {
                Log("Alle Daten löschen");
                DeleteDir(msPathAppData);
                DeleteDir(msPathAllUser);
            }
            else
            {
                // The category blocks are independent. With settings and access data checked but
                // databases unchecked, the first two blocks run and the databases are kept.
                if (chkEinstell.IsChecked.Value)
                {
                    Log("Einstellungen löschen");
                    DeleteFiles(msPathAppData, "*.ini");
                    DeleteFiles(msPathAllUser, "*.ini");
                    DeleteFiles(msPathAllUser, "AllUsers.au8");
                    DeleteFiles(msPathAllUser, "blz.ai8");
                    DeleteFiles(msPathAppData, "*.aop8");
                    DeleteFiles(msPathAllUser, "ctinst.log");
                    DeleteFiles(msPathAppData, "HbDatDemo.alfdb7");
                    Log("Info-Dateien löschen");
                    DeleteFiles(msPathAllUser, "MibelixCom.ai8");
                    DeleteDir(msPathAllUser + "Infos");
                    DeleteFiles(msPathAllUser, "Kurse.ai8");
                    Log("Logdateien löschen");
                    DeleteFiles(msPathAppData, "*.log");
                    DeleteFiles(msPathAppData, "*.txt");
                    Log("Unterverzeichnisse löschen");
                    DeleteDir(msPathAllUser + "Update");
                    DeleteDir(msPathAppData + "Support\\Zip");
                    DeleteDir(msPathAppData + "Support");
                    DeleteFiles(msPathAllUser, "Banco8.dat");
                    DeleteFiles(msPathAppData, "*.dt8");
                    DeleteFiles(msPathAppData, "*.au8");
                }
                if (chkZugang.IsChecked.Value)
                {
                    Log("Zugangsdaten löschen");
                    DeleteFiles(msPathAppData, "*.bpd");
                    DeleteFiles(msPathAppData, "*.kid");
                    DeleteFiles(msPathAppData, "*.sid");
                }
                if (chkDb.IsChecked.Value)
                {
                    Log("Datenbanken löschen");
                    DeleteFiles(msPathAppData, "*.alfdb8");
                    DeleteFiles(msPathAppData, "*.alfsql8");
                    DeleteFiles(msPathAppData, "*.udb");
                    DeleteFiles(msPathAppData, "*.dat");
                    DeleteFiles(msPathAppData, "*.old");
                    DeleteFiles(msPathAppData, "*.rep");
                    DeleteDir(msPathAppData + "Daten");
                }
            }
        }

        private void DeleteFiles(string path, string extension)
        {
            // The guard is a case-sensitive substring test. A path lacking "BanCo", or a folder
            // that does not exist, is skipped silently.
            if (path.Contains("BanCo") && Directory.Exists(path))
            {
                // Only the top folder is searched, and files in subfolders are left in place.
                string[] files = Directory.GetFiles(path, extension);
                foreach (string file in files)
                {
                    File.Delete(file);
                }
            }
        }

        private void DeleteDir(string path)
        {
            // The path is logged before the guard, so paths that are skipped still appear in the
            // output.
            Log("DeleteDir " + path);
            if (path.Contains("BanCo"))
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string message = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(message, "Fehler beim Reminder", MessageBoxButton.OK, MessageBoxImage.Hand);
            // Marking the exception handled keeps the application running after the message box.
            e.Handled = true;
        }
    }
}
