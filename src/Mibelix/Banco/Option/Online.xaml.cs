/*
 * Edits online-banking and logging options on a wizard page. ShowOptions rebuilds optOnl from
 * flags and moves the query-start panel, the proxy button and the log expander out of grd into
 * that list. It also loads the combo boxes, the log file path and the chipcard-log flag, and
 * SaveOptions writes them back. mLogFile is set by ShowOptions and used by SaveOptions and by the
 * view and delete buttons, so it falls back to LOG in the current user's folder. The PIN-pad flag
 * is copied from the reader setting on load and back on save.
 */
using System;
using System.Windows;
using Mibelix.Banco.Wizard;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;

namespace Mibelix.Banco.Option {
    /// <summary>
    /// Interaktionslogik für Online.xaml
    /// </summary>
    public partial class Online : MibelixWizardPage {
        /// <summary>
        /// File name appended to the current user's path when no log path is stored.
        /// </summary>
        private const String LOG = "MibelixBanCoProtokoll.txt";

        public Online(Boolean Expert) {
            InitializeComponent();
            mExpert = Expert;
            ShowOptions();
        }

        private Boolean mExpert = false;
        /// <summary>
        /// Log file path shared by SaveOptions and the view and delete handlers.
        /// </summary>
        private String mLogFile = "";

        public Boolean Expert {
            set {
                mExpert = value;
                ShowOptions();
            }
        }
        public Grid GetGrid() {
            return grd;
        }

        public override Boolean OnLoad() {
            return true;
        }

        public override Boolean Plausi() {
            return true;
        }

        public void SaveOptions() {
            optOnl.Save();
            // Reads the day count from the first two characters of the item text, e.g. a text
            // starting "7 " gives 7. If they are not a number, int.Parse throws and 0 is stored.
            String t = cboLogDauer.Text.Substring(0, 2).Trim();
            int i = 0;
            try {
                i = int.Parse(t);
            }
            catch {
            }
            MibelixOption.SetSetting(MibelixOption.mibelixSettings.LogZeitraum, i.ToString());

            String s = "";
            // Index 0 stores "0" and any other index stores "1". ShowOptions reads both "" and "0"
            // back as index 0.
            if(cboUmsAbfrage.SelectedIndex == 0) s = "0";
            else s = "1";
            MibelixOption.SetSetting(MibelixOption.mibelixSettings.UmsAbfrageAb, s);

            optEbics.Save();
            optLogfile.Save();
            optNetLog.Save();
            optParser.Save();
            optSscBrowser.Save();
            optSscErweitert.Save();
            optSscDKBUseNew.Save();
            optSscUseIng.Save();

            // The path is stored only while logging is checked. The empty string stored otherwise
            // is what ShowOptions reads as logging off.
            if(optLogfile.IsChecked.Value) {
                MibelixOption.Setting.PathLogfile = mLogFile;
            }
            else {
                MibelixOption.Setting.PathLogfile = "";
            }
            MibelixOption.SettAllUser.Setting.ChipcardLog = (Boolean)optChipcard.IsChecked;
            // PinPad-Eingabe setzen
            MibelixOption.Serializer.AllUsers.Reader.StandardReader.UseSPE = MibelixOption.Flag.UsePinPad;
        }

        private void ShowOptions() {
            optOnl.Clear();
            // Copies the reader's PIN-pad setting into the flag before the option list is built;
            // SaveOptions copies it back.
            MibelixOption.Flag.UsePinPad = MibelixOption.Serializer.AllUsers.Reader.StandardReader.UseSPE;
            optOnl.AddHeader("Online-Anzeigen");
            AddOption(MibelixOption.mibelixFlags.OnlShowConnWin, "Sendefenster während Sende-Vorgang bei Abruf-Aufträgen anzeigen");
            AddOption(MibelixOption.mibelixFlags.SendAskReq, "Zusammenfassung der Aufträge und verwendete Zugänge/Medien anzeigen", true);
            AddOption(MibelixOption.mibelixFlags.ShowInsertMedium, "Aufforderung anzeigen, das Medium einzulegen");

            optOnl.AddHeader("Online-Einstellungen");
            AddOption(MibelixOption.mibelixFlags.OnlAbrufSofortSnd, "Abruf-Aufträge immer sofort versenden");
            AddOption(MibelixOption.mibelixFlags.SendAutoSdo, "Saldo beim Senden von Aufträgen jedesmal automatisch aktualisieren", true);
            AddOption(MibelixOption.mibelixFlags.SendAutoUms, "Umsätze beim Senden von Aufträgen jedesmal automatisch aktualisieren", true);
            AddOption(MibelixOption.mibelixFlags.OnlAbrufMaxTage, "Bei Umsatz Aktualisierung maximal 85 Tage abrufen, damit keine TAN nötig ist", false);
            AddOption(MibelixOption.mibelixFlags.UsePinPad, "PIN-Eingabe über Kartenleser-Tastatur, falls vorhanden", true);
            AddOption(MibelixOption.mibelixFlags.OnlWarnCapsLock, "Bei PIN-/TAN-Eingabe warnen, wenn Feststelltaste aktiviert ist", true);
            String s = MibelixOption.GetSetting(MibelixOption.mibelixSettings.UmsAbfrageAb);
            if (s == "" || s == "0") cboUmsAbfrage.SelectedIndex = 0;
            else cboUmsAbfrage.SelectedIndex = 1;

            String t = MibelixOption.GetSetting(MibelixOption.mibelixSettings.LogZeitraum);
            // Maps stored days to indexes: 0→0, 7→1, 30→3, 60→4, 90→5, and anything else → 2.
            // SaveOptions parses the item text rather than the index, so every item text must
            // begin with its day count.
            if (t == "0") cboLogDauer.SelectedIndex = 0; 
            else if (t == "7") cboLogDauer.SelectedIndex = 1;
            else if (t == "30") cboLogDauer.SelectedIndex = 3;
            else if (t == "60") cboLogDauer.SelectedIndex = 4;
            else if (t == "90") cboLogDauer.SelectedIndex = 5;
            else cboLogDauer.SelectedIndex = 2;
            // spUmsAbfrage is taken out of grd before joining the option list because a WPF
            // element can have only one parent panel.
            grd.Children.Remove(spUmsAbfrage);
            optOnl.AddContainer(spUmsAbfrage);
            spUmsAbfrage.Margin = new Thickness(0, 10, 0, 0);

            // The proxy button joins the option list only in expert mode; otherwise it is
            // collapsed.
            if(mExpert) {
                btnProxy.Visibility = Visibility.Visible;
                grd.Children.Remove(btnProxy);
                optOnl.AddContainer(btnProxy);
                btnProxy.Margin = new Thickness(2, 10, 0, 0);
            } else {
                btnProxy.Visibility = Visibility.Collapsed;
            }

            grd.Children.Remove(expLog);
            optOnl.AddContainer(expLog);
            expLog.Margin = new Thickness(-2, 10, 0, 0);

            mLogFile = MibelixOption.Setting.PathLogfile;
            // With no stored path the checkbox is cleared, but mLogFile still gets the default
            // path so the view and delete buttons target that file.
            if(String.IsNullOrWhiteSpace(mLogFile)) {
                optLogfile.IsChecked = false;
                mLogFile = MibelixOption.Paths.CurUser+LOG;
            }
            else {
                optLogfile.IsChecked = true;
            }

            optChipcard.IsChecked = MibelixOption.SettAllUser.Setting.ChipcardLog;
        }
        private void AddOption(MibelixOption.mibelixFlags flag, String Text, Boolean OnlyExpert) {
            if(!OnlyExpert || mExpert) {
                OptionControl x = new OptionControl(flag, Text);
                optOnl.Add(x);
            }
        }
        private void AddOption(MibelixOption.mibelixFlags flag, String Text) {
            AddOption(flag, Text, false);
        }

        private void cmdChipcard_Click(object sender, RoutedEventArgs ev) {
            try {
                // The chipcard log lives in the app-data path and opens in Notepad only if it
                // exists.
                String fn = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAppData)+"chipcard.log";
                if(File.Exists(fn)) Process.Start("notepad.exe", fn);
                else System.Windows.MessageBox.Show("Es existiert kein Chipkarten-Protokoll");
            }
            catch(Exception e) {
                // Errors, including a failure to start Notepad, are shown in a message box rather
                // than propagated.
                System.Windows.MessageBox.Show(e.Message);
            }
        }
        private void cmdLogfile_Click(object sender, RoutedEventArgs ev) {
            try {
                if(File.Exists(mLogFile)) Process.Start("notepad.exe", mLogFile);
                else System.Windows.MessageBox.Show("Es existiert keine Protokoll-Datei", "Protokoll");
            }
            catch(Exception e) {
                System.Windows.MessageBox.Show(e.Message, "Protokoll anzeigen");
            }
        }
        private void cmdNetLog_Click(object sender, System.Windows.RoutedEventArgs e) {
            try {
                // The network log is read from the all-users path, unlike the per-user protocol
                // file.
                String fn = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAllUser)+"MibelixNet.log";
                if(File.Exists(fn)) Process.Start("notepad.exe", fn);
                else System.Windows.MessageBox.Show("Es existiert keine Protokoll-Datei", "Protokoll");
            }
            catch(Exception ex) {
                System.Windows.MessageBox.Show(ex.Message, "Protokoll anzeigen");
            }
        }

        private void BtnProxy_Click(object sender, RoutedEventArgs e) {
            frmProxy frm = new frmProxy();
            frm.ShowDialog();
        }

        private void CmdLogfileDelete_Click(object sender, RoutedEventArgs e) {
            try {
                // Deletes the file at mLogFile; any I/O error is reported by the catch below.
                if(File.Exists(mLogFile)) {
                    File.Delete(mLogFile);
                    System.Windows.MessageBox.Show("Protokoll-Datei wurde gelöscht", "Löschen");
                }
                else System.Windows.MessageBox.Show("Es existiert keine Protokoll-Datei", "Protokoll");
            }
            catch(Exception ex) {
                System.Windows.MessageBox.Show(ex.Message, "Protokoll löschen");
            }
        }
    }
}
