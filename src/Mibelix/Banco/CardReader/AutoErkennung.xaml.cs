/*
 * Wizard page that detects card readers for the chosen protocol, lists each working reader/driver
 * combination in grdReaders and saves the row the user marks as standard. StartAutoErkennung calls
 * DoAutoErkennung, which clears Global.glReader and the grid and then branches. The CT-API path
 * loads and tests every ct*.dll in the system directories. The PC/SC path probes only the reader
 * named in Global.gReader. Both paths add a clsLeser row to the grid and a MibelixCardReader to
 * Global.glReader in the same order, and Plausi relies on this to map the marked row back to a
 * reader. If CT-API finds nothing, the page switches the wizard to a manual page and sets bManuel,
 * so Plausi accepts without a selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;
using Mibelix.Banco.Chipcard;

namespace Mibelix.Banco.CardReader
{
    public partial class AutoErkennung : MibelixWizardPage
    {
        /// <summary>
        /// Mirrors the Canceled state of the progress window. Once it is true, the CT-API loop
        /// breaks at every remaining driver file, so no further drivers are tried.
        /// </summary>
        private bool mCancel = false;
        /// <summary>
        /// Set when CT-API detection found no reader and the manual page was added, so Plausi then
        /// accepts without a marked standard reader. Reset to false whenever a CT-API driver is
        /// added to the list.
        /// </summary>
        private bool bManuel;
        /// <summary>
        /// Progress window of the running scan. It is null when no window is open, and SetProgress
        /// and CloseProgress check for that.
        /// </summary>
        MibelixProgress prg;
        /// <summary>
        /// Manufacturer names that GetHersteller checks in array order. The first one contained in
        /// a reader name wins.
        /// </summary>
        private string[] Hersteller =
        {
            "Reiner",
            "Kobil",
            "Cherry",
            "Omnikey",
            "SCM Microsystems"
        };

      
        public AutoErkennung()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return this.grd;
        }

        /// <summary>
        /// When the reader was chosen on the protocol page, shows its name and blanks the info
        /// text. Loads the stored timeouts and sets Global.bAuto, which StartAutoErkennung clears
        /// again after detection.
        /// </summary>
        public override bool OnLoad()
        {
            if (Global.bFromProtokoll)
            {
                lblReader.Content = "Kartenleser: " + Global.gReader;
                lblInfo.Content = "";
            }

            txtT1.Text = Global.gTime1;
            txtT2.Text = Global.gTime2;
            Global.bAuto = true;
            return true;
        }


        /// <summary>
        /// Accepts the page. In manual mode it only resets bFromProtokoll. Otherwise it needs a
        /// grid row flagged isStandard, stores the timeouts, persists that row via WriteSerializer
        /// and returns that call's result.
        /// </summary>
        public override bool Plausi()
        {
            bool bChecked=false;
            int iIndex=0;

            if (this.bManuel == true)
            {
                Global.bFromProtokoll = false;
                return true;
            }

            if (grdReaders.Items == null)
                return false;
            
            // Finds the first row flagged standard and selects it. iIndex ends as that row's
            // position and also indexes Global.glReader, which works only because both lists are
            // filled in the same order. Example: rows A and B with B marked gives iIndex 1 and
            // glReader[1].
            foreach(clsLeser leser in grdReaders.Items)
            {
                if (leser.isStandard == true)
                {
                    bChecked = true;
                    grdReaders.SelectedIndex = iIndex;
                    break;
                }
                iIndex++;
            }

            if (!bChecked)
            {
                MessageBox.Show("Bitte markieren Sie Ihren gewünschten Standardleser und klicken Sie auf 'Fertig stellen'");
                return false;
            }

            Global.gTime1 = txtT1.Text;
            Global.gTime2 = txtT2.Text;
            clsLeser aktLeser = (clsLeser)grdReaders.Items[grdReaders.SelectedIndex];
            Global.gAktReader = Global.glReader[iIndex];
            bool bRet = Global.WriteSerializer(aktLeser);

            // Rotate is turned on only when more than one reader is present and Global.bHBCI and
            // Global.bPINTAN are not both set. In every other case it stays false.
            Global.gfrm.wiz.Rotate = false;
            if (Global.gReaders.Count() > 1)
            {
                if (!Global.bHBCI || !Global.bPINTAN)
                {
                    Global.gfrm.wiz.Rotate = true;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Runs detection and, on success, shows the next-step hint. PC/SC or a single row gets the
        /// driver-selection text, otherwise the user is asked to mark a standard reader. bAuto is
        /// cleared whether detection succeeded or not.
        /// </summary>
        public void StartAutoErkennung()
        {
            if (this.DoAutoErkennung() == true)
            {
                if (Global.gProtokoll == Global.eProtokoll.pcsc || grdReaders.Items.Count == 1)
                {
                    lblInfo.Content = "Wählen Sie den gewünschten Gerätetreiber aus der Liste aus." + Environment.NewLine +
                    "Aktivieren Sie 'Sichere PIN' wenn Sie die Eingabe über die Kartenleser-Tastatur wünschen." +
                    Environment.NewLine + "Klicken Sie auf 'Fertig stellen' um die Kartenleser-Einrichtung zu speichern.";
                }
                else
                    lblInfo.Content = "Bitte markieren Sie Ihren gewünschten Standardleser und klicken Sie auf"
                        + Environment.NewLine + "'Fertig stellen'";
            }
            Global.bAuto = false;
        }

        public bool DoAutoErkennung()
        {
            // The old list is emptied before a fresh one replaces it, so any holder of the
            // previous reference also sees it empty. The grid is cleared too, so rows and readers
            // start aligned at index zero.
            Global.glReader.Clear();
            Global.glReader = new List<MibelixCardReader>();
            grdReaders.Items.Clear();
            if (Global.gProtokoll == Global.eProtokoll.ctapi)
                return this.DoAutoErkennungCTAPI();
            else
                return this.DoAutoErkennungPCSC();
        }

        /// <summary>
        /// Makes two passes over the ct*.dll files in the system directory and the x86 system
        /// directory. The first pass only counts drivers that load, which gives maxDrivers for the
        /// percentage. The second loads each driver again, tests it and records working readers.
        /// </summary>
        private bool DoAutoErkennungCTAPI()
        {
            string path;
            string sTreiber = "";
            int j;

            try
            {
                grdReaders.Columns[1].Visibility = System.Windows.Visibility.Visible;
                lblTest.Visibility = System.Windows.Visibility.Visible;

                string dirPath = "";
                clsLeser aktLeser = null;

                NewProgress("Kartenleser für BanCo einrichten", "", false);
                Global.WriteLog("AutoErkennung-CTAPI", "Start", "");
                Global.gAktReader = new MibelixCardReader();

                // maxDrivers counts the drivers that loaded in the first pass. curDrivers numbers
                // the loadable drivers in the second pass and starts at 1, so the last one reports
                // 100.
                int maxDrivers = 0;
                int curDrivers = 1;

                for (j = 0; j < 2; j++)
                {
                    if (j < 1)
                        dirPath = Environment.SystemDirectory;
                    else
                        dirPath = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);

                    var files = Directory.GetFiles(@dirPath, @"ct*.dll", SearchOption.TopDirectoryOnly);

                    foreach (var file in files)
                    {
                        if (Alfctapi.LoadCTAPITreiber(file))
                        {
                            maxDrivers++;
                            Alfctapi.FreeCTAPITreiber();
                        }
                    }
                }

                for (j = 0; j < 2; j++)
                {
                    if (j < 1)
                        dirPath = Environment.SystemDirectory;
                    else
                        dirPath = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);

                    var files = Directory.GetFiles(@dirPath, @"ct*.dll", SearchOption.TopDirectoryOnly);

                    foreach (var file in files)
                    {
                        if (mCancel)
                        {
                            break;
                        }


                        Global.WriteLog("AutoErkennung-CTAPI - 1", "Treiber", file);
                        Global.gAktReader = new MibelixCardReader();

                        path = file;
                        sTreiber = path;
                        if (Alfctapi.LoadCTAPITreiber(path))
                        {
                            // Integer percentage of loadable drivers handled so far. With
                            // maxDrivers 4, the calls report 25, 50, 75 and 100; curDrivers is
                            // incremented after the multiplication.
                            SetProgress((curDrivers++ * 100) / maxDrivers, path);
                            // Picks up a cancel request from the progress window, which takes
                            // effect at the next file.
                            mCancel = prg.Canceled;
                            lblTest.Content = "Prüfe '" + path + "'";
                            Global.WriteLog("AutoErkennung-CTAPI", "Treiber", path);
                            // After a passing test, the row takes its reader name from
                            // Global.gReader, and the connect below uses the same name.
                            if (Global.TestCTAPIReader())
                            {
                                mCancel = prg.Canceled;
                                Global.WriteLog("AutoErkennung-CTAPI", "Treiber", "Test OK");
                                aktLeser = new clsLeser();
                                aktLeser.Reader = Global.gReader;
                                aktLeser.Driver = path;
                                aktLeser.Port = "1";
                                aktLeser.Hersteller = GetHersteller(aktLeser.Reader);
                                // A reader that passes the driver test but cannot be connected is
                                // skipped. Its driver is freed, the reader is disposed, and
                                // continue bypasses the shared release code below.
                                Global.gAktReader.iCard.Connect(Global.gReader, SHARE.SHARED, PROTOCOL.Tx);
                                if (!Global.gAktReader.IsConnected())
                                {
                                    Global.WriteLog("AutoErkennung-CT-API", "IsConnected", "False");
                                    Alfctapi.FreeCTAPITreiber();
                                    Global.gAktReader.Dispose();
                                    continue;
                                }
                                // Capabilities are read while connected. IsHBCI is always true for
                                // CT-API rows, whereas on the PC/SC path it follows IsSecoder.
                                aktLeser.isSecurePIN = Global.gAktReader.HasSPE();
                                aktLeser.IsSecoder = Global.gAktReader.IsSecoder();
                                aktLeser.IsHBCI = true;
                                aktLeser.IsChipTAN = Global.gAktReader.IsChipTAN();
                                Global.gAktReader.Disconnect();
                                // The grid row and the reader are appended together so their
                                // indexes stay equal for Plausi.
                                grdReaders.Items.Add(aktLeser);
                                Global.glReader.Add(Global.gAktReader);
                                Global.WriteLog("AutoErkennung-CTAPI", "Driver added", path);
                                this.bManuel = false;
                            }
                            // Every loaded driver that reaches this point is released, and the
                            // current reader is disconnected and disposed, whether or not its test
                            // passed.
                            Global.WriteLog("AutoErkennung-CTAPI", "Treiber", "Release");
                            Alfctapi.FreeCTAPITreiber();
                            Global.gAktReader.Disconnect();
                            Global.gAktReader.Dispose();
                        }
                    }
                }

                CloseProgress();

                lblTest.Visibility = System.Windows.Visibility.Hidden;

                // No working combination was found. The page renames the next button of page 2,
                // adds the manual page, sets bManuel so Plausi accepts, and advances the wizard
                // automatically.
                if (grdReaders.Items.Count < 1)
                {
                    Global.gfrm.wiz.ChangeNextName(2, "Weiter >>");
                    Global.gfrm.wiz.AddPage("Manuel", Global.gfrm.m, "Fertig stellen");
                    bManuel = true;
                    Global.WriteLog("AutoErkennung-CT-API", "keine passende Treiber-Chipkartenleser-Kombination", "");
                    this.lblInfo.Content = "Es wurde keine passende Treiber-Chipkartenleser-Kombination gefunden";
                    MessageBox.Show("Die automatische Erkennung konnte keine passende Treiber-Chipkartenleser-Kombination finden. \r\nBitte versuchen Sie den Kartenleser manuell einzurichten.", "AutoErkennung");
                    Global.bAuto = false;
                    Global.gfrm.wiz.WeiterClick();
                }
                else
                {
                    // Pre-marks the row whose driver matches the stored Global.gDriver.
                    this.lblInfo.Content = "Folgende Kartenlesertreiber wurde auf dem Rechner gefunden.";
                    this.CheckStandard();
                }
            }
            catch (System.Exception ex)
            {
                // Any exception ends the whole scan. The message caption is the last driver file
                // tried, or empty if none was tried.
                CloseProgress();
                Global.WriteLog("AutoErkennung-CT-API", "Catch", ex.Message);
                MessageBox.Show(ex.Message, sTreiber);
                lblTest.Visibility = System.Windows.Visibility.Hidden;
                return false;
            }
            return true;
        }

        private bool DoAutoErkennungPCSC()
        {
            try
            {
                Global.WriteLog("AutoErkennung-PC/SC", "Start", "");

                // Probes only the reader picked on the protocol page. The using block disposes
                // gAktReader when it ends, after the reader has been added to glReader.
                using (Global.gAktReader = new MibelixCardReader())
                {
                    Global.gAktReader.iCard.Connect(Global.gReader, SHARE.SHARED, PROTOCOL.Tx);
                    if (!Global.gAktReader.IsConnected())
                    {
                        Global.WriteLog("AutoErkennung-PC/SC", "IsConnected", "False");
                        MessageBox.Show("Verbindung zur Chipkarte konnte nicht hergestellt werden", "Erkennung PC/SC");
                        return false;
                    }
                    clsLeser aktLeser = new clsLeser();
                    aktLeser.Reader = Global.gReader;
                    aktLeser.IsSecoder = Global.gAktReader.IsSecoder();
                    // IsHBCI follows the Secoder result, and secure PIN is only queried for such
                    // readers; for other readers it is not set here.
                    aktLeser.IsHBCI = aktLeser.IsSecoder;
                    if (aktLeser.IsHBCI == true)
                    {
                        aktLeser.isSecurePIN = Global.gAktReader.HasSPE();
                    }
                    // PC/SC has no driver file, so the reader name doubles as Driver. The single
                    // row is marked standard, so Plausi succeeds without a click.
                    aktLeser.Driver = Global.gReader;
                    aktLeser.isStandard = true;
                    aktLeser.Port = "1";
                    aktLeser.IsChipTAN = Global.gAktReader.IsChipTAN();
                    aktLeser.Hersteller = GetHersteller(aktLeser.Reader);
                    grdReaders.Items.Add(aktLeser);
                    Global.glReader.Add(Global.gAktReader);
                }

                Global.WriteLog("AutoErkennung: PC/SC", "Reader added", Global.gReader);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
                Global.WriteLog("AutoErkennung-PC/SC", "Catch", ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Case-insensitive substring match against Hersteller in array order. For example, a name
        /// like 'xyz cherry abc' gives 'Cherry'. Returns an empty string when no name matches.
        /// </summary>
        private string GetHersteller(string sReader)
        {
            string sRetVal = "";

            foreach (string hersteller in this.Hersteller)
            {
                if (sReader.ToUpper().IndexOf(hersteller.ToUpper()) > -1)
                    return hersteller;
            }

            return sRetVal;
        }

        /// <summary>
        /// Reacts to the clicked column's display position. Column 0 makes the selected row the
        /// only standard reader, and the last three columns toggle secure PIN, HBCI and chipTAN, so
        /// the column order in the XAML must match. Any exception, such as no current column or no
        /// selected row, is swallowed.
        /// </summary>
        private void grdReaders_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid grd = (DataGrid)sender;
                if (grd.CurrentColumn.DisplayIndex == 0) //Standard-Flag gedrückt
                {
                    foreach (clsLeser aktLeser in grdReaders.Items)
                    {
                        aktLeser.isStandard = false;
                    }

                    clsLeser leser = (clsLeser)grdReaders.Items[grdReaders.SelectedIndex];
                    leser.isStandard = true;

                }
                else if (grd.CurrentColumn.DisplayIndex == grd.Columns.Count - 1) //chipTAN-Flag gedrückt
                {
                    clsLeser leser = (clsLeser)grdReaders.Items[grdReaders.SelectedIndex];
                    leser.IsChipTAN = !leser.IsChipTAN;
                }
                else if (grd.CurrentColumn.DisplayIndex == grd.Columns.Count - 2) //IsHBCI-Flag gedrückt
                {
                    clsLeser leser = (clsLeser)grdReaders.Items[grdReaders.SelectedIndex];
                    leser.IsHBCI = !leser.IsHBCI;
                }
                else if (grd.CurrentColumn.DisplayIndex == grd.Columns.Count - 3) //IsSecurePIN-Flag gedrückt
                {
                    clsLeser leser = (clsLeser)grdReaders.Items[grdReaders.SelectedIndex];
                    leser.isSecurePIN = !leser.isSecurePIN;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Edits both timeouts in a dialog and copies them back to Global whenever DialogResult has
        /// a value. The text boxes are not updated here.
        /// </summary>
        private void btnTimeout_Click(object sender, RoutedEventArgs e)
        {
            Timeout dlg = new Timeout(Global.gTime1, Global.gTime2);
            dlg.ShowDialog();
            if (dlg.DialogResult.HasValue)
            {
                Global.gTime1 = dlg.Time1;
                Global.gTime2 = dlg.Time2;
            }
        }

        /// <summary>
        /// Marks at most one row: the first whose Driver equals Global.gDriver, and none if nothing
        /// matches.
        /// </summary>
        private void CheckStandard()
        {
            foreach (clsLeser leser in grdReaders.Items)
            {
                if (leser.Driver == Global.gDriver)
                {
                    leser.isStandard = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Accepts the WPF Key values for the top-row digits D0 to D9 (34 to 43), the keypad digits
        /// NumPad0 to NumPad9 (74 to 83) and Back (2).
        /// </summary>
        private bool ValidateNumber(int key)
        {
            if ((key >= 34 && key <= 43) || (key >= 74 && key <= 83) || key == 2)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks whether appending the typed digit to the current text stays within max. Back (key
        /// below 3) always passes. Other keys become their digit by subtracting the D0 or NumPad0
        /// base. Example: text '5' and key D3 (37) give digit 3, and '53' parses to 53, which is
        /// within 60. Text too long for an Int16 fails the parse and is rejected.
        /// </summary>
        private bool CheckMax(string sIN, int key, int max)
        {
            short val = 0;

            if (key < 3)
                return true;

            if (key < 44)
                key -= 34;
            else if (key < 84)
                key -= 74;
            else
                return false; 

            if (Int16.TryParse(sIN + key, out val))
                return (val <= max);
            else
                return false;
        }

        /// <summary>
        /// Only keys accepted by ValidateNumber are checked; for those, Handled blocks a digit that
        /// would push the value above 60. Other keys are not blocked here.
        /// </summary>
        private void txtT1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool ret = ValidateNumber((int)e.Key);

            if (ret == true)
                e.Handled = !CheckMax(this.txtT1.Text, (int)e.Key, 60);
        }

        /// <summary>
        /// Same filtering as txtT1 with a limit of 15. For example, text '2' followed by 0 would
        /// give 20, so the key is blocked.
        /// </summary>
        private void txtT2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool ret = ValidateNumber((int)e.Key);

            if (ret == true)
                e.Handled = !CheckMax(this.txtT2.Text, (int)e.Key, 15);
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string sText = "MIBELIX-BanCo 8 unterstützt den Secoder-Standard für Chipkartenlesegeräte, sofern das Kreditinstitut und Ihr Chipkartenlesegerät dieses Format ebenfalls unterstützen. " +
                           "Der Secoder-Standard wurde vom deutschen Zentralen Kreditausschuss (ZKA) entwickelt. Er zeichnet sich durch besondere Sicherheitsmerkmale aus: eine eingebaute Firewall, " +
                           "die die Karte und die Geheimzahl des Nutzers schützt und ein Display, das die Transaktionsdaten (Zahlungsempfänger und Betrag) zur Kontrolle anzeigt. Das Secoder-Verfahren " +
                           "muss von der jeweiligen Bank sowie der Homebanking-Software aktiv unterstützt werden. Außerdem ist die Eingabe der PIN auf dem Lesegerät zwingend. Da der Secoder-Standard zwingend " +
                           "Tastatur und Display vorsieht, entsprechen derartige Kartenleser immer auch mindestens der Sicherheitsklasse 3.";

            MessageBox.Show(sText, "Secoder");
        }

        private void imgHBCI_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string sText = "MIBELIX-BanCo kann gleichzeitig zwei Kartenlesergeräte unterstützen, einen Kartenleser für das HBCI-Verfahren mit Chipkarte und einen für das chipTAN-USB Verfahren.\r\n\r\n " +
                           "Aktivieren Sie diese Option falls Sie den gewählten Kartenleser für das HBCI-Verfahren mit Chipkarte verwenden möchten.\r\n\r\n" + 
                           "Falls die Option „ChipTAN-USB“ bei der automatischen Erkennung aktiviert wurde, " +
                           "bedeutet dies, dass dieser Kartenleser auch für das chipTAN-USB Verfahren verwendet werden kann.";

            MessageBox.Show(sText, "HBCI Kartenleser");
        }

        private void imgChipTAN_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string sText = "MIBELIX-BanCo kann gleichzeitig zwei Kartenlesergeräte unterstützen, einen Kartenleser für das HBCI-Verfahren mit Chipkarte und einen für das chipTAN-USB Verfahren.\r\n\r\n" +
                           "Aktivieren Sie diese Option falls Sie den gewählten Kartenleser für das chipTAN-USB Verfahren verwenden möchten.\r\n\r\n" + 
                           "Falls die Option „HBCI“ bei der automatischen Erkennung aktiviert wurde, " +
                           "bedeutet dies, dass dieser Kartenleser auch für das HBCI-Verfahren mit Chipkarte verwendet werden kann.";

            MessageBox.Show(sText, "chipTAN-USB Kartenleser");
        }

        /// <summary>
        /// erzeugt ein neues Progress-Fenster
        /// </summary>
        /// <param name="sTitel">
        /// Tietelzeile des Fensters
        /// </param>
        /// <param name="sText">
        /// Fenstertext
        /// </param>
        /// <param name="bCancel">
        /// evtl. Cancel-Button einblenden
        /// </param>
        public void NewProgress(string sTitel, string sText, bool bCancel)
        {
            // mCancel starts from the new window's Canceled state.
            this.prg = new MibelixProgress(sTitel, sText, bCancel);
            this.prg.MinWidth = 400;
            this.mCancel = this.prg.Canceled;
            this.prg.Show();
        }

        /// <summary>
        /// schliesst ein evtl. geöffnetes Progress-Fenster
        /// </summary>
        public void CloseProgress()
        {
            // Does nothing when no window is open. Clearing prg afterwards makes a second call, as
            // in the catch block, do nothing.
            if (this.prg == null)
                return;

            this.prg.Close();
            this.prg = null;
        }

        /// <summary>
        /// zeigt den Fortschritt im Progress-Fenster an.
        /// </summary>
        public void SetProgress(double iPcnt, string Text="")
        {
            // Ignored when no progress window is open. Text replaces the window text on every call
            // and defaults to empty.
            if (this.prg == null)
                return;

            this.prg.Progress = iPcnt;
            this.prg.Text = Text;
        }
    }
}
