/*
 * Runs one setup-wizard page that chooses and checks the security medium for a banking access: an
 * existing key file, a new key file or a chip card. OnLoad shows the group that matches
 * Global.Verfahren, and in profile mode it runs the profile-switch path instead. Plausi runs when
 * the page is left and checks the choice according to Global.Medium. For files, PruefeDatei
 * detects the format, converts older formats through ConvertDisk and reads the file; for chip
 * cards, ReadChipcard fills grdChipkarte on load and zeigeChipUser copies the chosen row into
 * Global. The methods share state through the static Global fields and the MibelixHbci object from
 * Global.Send.InitHb().
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using EvviDex;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Grids;
using Mibelix.Banco.ChipcardVerwaltung;
using HbMedium = Mibelix.Banco.Procs.HbMedium;
using HbSecModus = Mibelix.Banco.Procs.HbSecModus;

using Microsoft.Win32;

namespace Mibelix.Banco.Hbci.Einr
{
    public partial class Medium : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        /// <summary>
        /// Hosting wizard, used only by zeigeMediumProfil to jump to the "Fertig" or "Willkommen"
        /// page after a chip-card profile switch.
        /// </summary>
        private Mibelix.Banco.Wizard.MibelixWizard mWiz;

        public Medium(Mibelix.Banco.Wizard.MibelixWizard wiz)
        {
            InitializeComponent();
            mWiz = wiz;
        }

        /// <summary>
        /// Returns the page's root layout grid, grd, so the hosting wizard can place it.
        /// </summary>
        public Grid GetGrid()
        { return grd; }

        /// <summary>
        /// Branches on Global.Medium rather than on Global.Verfahren. A medium that is neither file
        /// nor chip card passes with true, and a false result keeps the wizard on this page.
        /// </summary>
        public override bool Plausi()
        {
            if (Global.Medium == HbMedium.Datei)
            { return PruefeDatei(); }
            else if (Global.Medium == HbMedium.Chipkarte)
            { return zeigeChipUser(); }
            return true;
        }

        /// <summary>
        /// Profile mode takes precedence over Global.Verfahren. If no branch matches, the group
        /// visibility stays as it was. The result of ReadChipcard is ignored, and OnLoad returns
        /// true in every case.
        /// </summary>
        public override bool OnLoad()
        {
            if (Global.Profil)
            { zeigeMediumProfil(); }
            else if (Global.Verfahren == Global.einrTyp.AlteDatei)
            {
                grpAlteDatei.Visibility = Visibility.Visible;
                grpNeueDatei.Visibility = Visibility.Hidden;
                grpChipkarte.Visibility = Visibility.Hidden;
            }
            else if (Global.Verfahren == Global.einrTyp.NeueDatei)
            {
                grpAlteDatei.Visibility = Visibility.Hidden;
                grpNeueDatei.Visibility = Visibility.Visible;
                grpChipkarte.Visibility = Visibility.Hidden;
            }
            else if (Global.Verfahren == Global.einrTyp.Chipkarte)
            {
                grpAlteDatei.Visibility = Visibility.Hidden;
                grpNeueDatei.Visibility = Visibility.Hidden;
                grpChipkarte.Visibility = Visibility.Visible;
                // The card is read at load time so that the grid already holds the card's entries
                // before the user presses 'Weiter' and Plausi calls zeigeChipUser.
                ReadChipcard();
            }
            return true;
        }

        /// <summary>
        /// Only sets the text box; the existence and writability of the file are checked later in
        /// PruefeDatei. Cancelling the dialog leaves the text unchanged.
        /// </summary>
        private void btnNeueDatei_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Bitte wählen Sie den Dateinamen für die neue Sicherheitsdatei";
            dlg.DefaultExt = ".key";
            dlg.Filter = "MIBELIX-BanCo Sicherheitsdatei (*.key)|*.key|Alle Dateien (*.*)|*.*";
            dlg.FileName = txtNeueDatei.Text;
            if (dlg.ShowDialog().Value == true)
            {
                txtNeueDatei.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Pre-fills the dialog with the current text, and a cancelled dialog keeps it. Whether the
        /// file exists and what its format is are checked only in PruefeDatei.
        /// </summary>
        private void btnAlteDatei_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Wählen Sie die vorhandene Sicherheitsdatei";
            dlg.DefaultExt = ".key";
            dlg.Filter = "MIBELIX-BanCo Sicherheitsdatei (*.key)|*.key|Alle Dateien (*.*)|*.*";
            dlg.FileName = txtAlteDatei.Text;
            if (dlg.ShowDialog().Value == true)
            {
                txtAlteDatei.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Validates the chosen key file and prepares Hb.User for it. A new file passes if it may
        /// be overwritten and its directory accepts a test write. An existing file must exist and
        /// have a known format; older formats are converted, the security mode is set from the
        /// format, and the file is read through MibelixSend.
        /// </summary>
        private bool PruefeDatei()
        {
            string PfadName = "";
            MibelixHbci Hb = Global.Send.InitHb();

            if (Global.Verfahren == Global.einrTyp.AlteDatei)
            {
                // Names shorter than three characters are rejected; "a.k", for example, passes
                // this check.
                if (txtAlteDatei.Text.Length < 3)
                {
                    MibelixOption.MsgBox("Bitte geben Sie einen Datei-Namen ein.");
                    txtAlteDatei.Focus();
                    return false;
                }
                Global.MediaFileName = txtAlteDatei.Text;
            }
            else if (Global.Verfahren == Global.einrTyp.NeueDatei)
            {
                if (txtNeueDatei.Text.Length < 3)
                {
                    MibelixOption.MsgBox("Bitte geben Sie einen Datei-Namen ein.");
                    txtNeueDatei.Focus();
                    return false;
                }
                Global.MediaFileName = txtNeueDatei.Text;
            }

            // Gives the directory for the write test. A bare file name yields an empty string, and
            // a root path yields null, which CheckCanWrite handles.
            PfadName = System.IO.Path.GetDirectoryName(Global.MediaFileName);

            Hb.User.DiskFileName = Global.MediaFileName;
            Hb.User.Medium = EvviDex.HbMedium.HB_DISK;

            // The PIN is emptied, so a PIN from an earlier run is not used for this file.
            Hb.User.PIN = "";

            // Answering No to the overwrite question only moves the focus back to the text box.
            // The method then falls through to return false, so the page stays open.
            if (Global.Verfahren == Global.einrTyp.NeueDatei)
            {
                if (File.Exists(Global.MediaFileName))
                {
                    if (MibelixOption.MsgBox("Diese Datei existiert bereits! - Soll sie überschrieben werden?", "Datei existiert", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        txtNeueDatei.Focus();
                    else
                    {
                        if (CheckCanWrite(PfadName))
                        { return true; }
                    }
                }
                else
                {
                    if (CheckCanWrite(PfadName))
                    { return true; }
                }
                return false;
            }
            else
            {
                // Any case other than a new file ends up here, including Global.Verfahren values
                // that matched neither name check; Global.MediaFileName then keeps its earlier
                // value.
                if (File.Exists(Global.MediaFileName))
                {
                    string DateiName = Global.MediaFileName;
                    // DiskFormat takes the name by reference. Global.Modus (the Procs enum) and
                    // Hb.User.SecModus (the EvviDex enum) are set as a pair. DataDesign and plain
                    // SIZ files are converted without changing either mode, and a format not
                    // listed here goes straight on to reading.
                    switch (Hb.DiskFormat(ref DateiName))
                    {
                        case mibelixDiskFormat.HbDFormatDataDesign:
                        case mibelixDiskFormat.HbDFormatSIZ:
                            // Passes the original name from the text box. On success ConvertDisk
                            // replaces that text and Global.MediaFileName with the converted file.
                            if (!ConvertDisk(txtAlteDatei.Text, Hb)) return false;
                            break;

                        case mibelixDiskFormat.HbDFormatSIZ_RDH_2:
                            if (!ConvertDisk(txtAlteDatei.Text, Hb)) return false;
                            Global.Modus = HbSecModus.HB_MODUS_RDH_2_2;
                            Hb.User.SecModus = EvviDex.HbSecModus.HB_RDH_2;
                            break;
                        case mibelixDiskFormat.HbDFormatMibelix:
                            Global.Modus = HbSecModus.HB_MODUS_RDH;
                            Hb.User.SecModus = EvviDex.HbSecModus.HB_RDH;
                            break;
                        case mibelixDiskFormat.HbDFormatMibelix_RDH_2:
                            Global.Modus = HbSecModus.HB_MODUS_RDH_2_2;
                            Hb.User.SecModus = EvviDex.HbSecModus.HB_RDH_2;
                            break;
                        case mibelixDiskFormat.HbDFormatMibelix_RDH_10:
                            Global.Modus = HbSecModus.HB_MODUS_RDH_10_2;
                            Hb.User.SecModus = EvviDex.HbSecModus.HB_RDH_10;
                            break;
                        case mibelixDiskFormat.HbDFormatMibelix_RAH_10:
                            Global.Modus = HbSecModus.HB_MODUS_RAH_10_2;
                            Hb.User.SecModus = EvviDex.HbSecModus.HB_RAH_10;
                            break;
                        case mibelixDiskFormat.HbDFormatSIZ_RDH_10:
                            if (!ConvertDisk(txtAlteDatei.Text, Hb)) return false;
                            Global.Modus = HbSecModus.HB_MODUS_RDH_10_2;
                            Hb.User.SecModus = EvviDex.HbSecModus.HB_RDH_10;
                            break;
                        // An unknown format stops the check with a warning and does not try to
                        // read the file.
                        case mibelixDiskFormat.HbDFormatUnknown:
                            MibelixOption.MsgBox("Die Datei hat kein bekanntes Format!", "Datei", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                    }

                    // A fresh MibelixSend reads the file. On success the server address, bank code
                    // and user are copied from Hb.User into Global for the later wizard pages.
                    Mibelix.Banco.Send.MibelixSend send = new Mibelix.Banco.Send.MibelixSend();
                    if (send.HbciReadDisk())
                    {
                        Global.URL = Hb.User.IPAddress;
                        Global.BLZ = Hb.User.BLZOnline;
                        Global.Benutzer = Hb.User.Benutzer;
                        return true;
                    }
                    else
                    {
                        // The message shows only the name of the call that failed and no reason.
                        MibelixOption.MsgBox("send.HbciReadDisk = false");
                        return false;
                    }
                }
                else
                {
                    MibelixOption.MsgBox("Die Datei existiert nicht!");
                    return false;
                }
            }
        }

        /// <summary>
        /// Proves that the directory is writable by writing a small probe file and deleting it
        /// again. Any exception, such as missing rights or a missing directory, is shown with the
        /// directory name and gives false.
        /// </summary>
        private bool CheckCanWrite(string Pfad)
        {
            try
            {
                // Turns a null directory into an empty string, because Path.Combine throws on
                // null.
                string TestDatei = Path.Combine(Pfad ?? "", "alfbancotest.txt");
                File.WriteAllText(TestDatei, "Dies ist ein Test");
                // If the probe file is missing after the write, the method returns false without
                // showing a message.
                if (File.Exists(TestDatei))
                {
                    File.Delete(TestDatei);
                    return true;
                }
            }
            catch (Exception ex)
            {
                MibelixOption.MsgBox("Beim Versuch, auf das Verzeichnis " + Pfad + " zu schreiben ist folgender Fehler aufgetreten:\n\n" + ex.Message, "Fehler");
            }
            return false;
        }

        /// <summary>
        /// Asks frmConvert for a target name and converts FileNameOld into it. A cancelled dialog
        /// returns false without a message. An existing target must be confirmed before it is
        /// overwritten.
        /// </summary>
        private bool ConvertDisk(string FileNameOld, MibelixHbci Hb)
        {
            bool rc = false;

            // LetPin is set before the conversion; the success message tells the user that the PIN
            // was kept.
            Hb.User.LetPin = true;

            frmConvert dlg = new frmConvert();
            dlg.ShowDialog();

            if (dlg.Result)
            {
                if (File.Exists(dlg.DateiName))
                {
                    if (MibelixOption.MsgBox("Diese Datei existiert bereits. Soll sie überschrieben werden?", "Datei existiert", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        return false;
                }

                string FileNameNeu = dlg.DateiName;
                // On success the converted file replaces the old one in the text box, in
                // Global.MediaFileName and in Hb.User.DiskFileName, so the read in PruefeDatei
                // uses the new file.
                rc = Hb.ConvertDisk(ref FileNameOld, ref FileNameNeu);
                if (rc)
                {
                    txtAlteDatei.Text = dlg.DateiName;
                    Global.MediaFileName = dlg.DateiName;
                    MibelixOption.MsgBox("Die Datei wurde erfolgreich konvertiert und wird jetzt zur Einrichtung verwendet. Die PIN wurde beibehalten.");
                    Hb.User.DiskFileName = Global.MediaFileName;
                }
                else
                {
                    // A failed conversion empties the PIN and shows the error held by Hb.
                    Hb.User.PIN = "";
                    Hb.Fehler.Show();
                }
                // Runs after both success and failure, as long as the dialog was confirmed.
                Global.URL = Hb.User.IPAddress;
                Global.KundenId = Hb.User.KundenId;
            }
            return rc;
        }

        /// <summary>
        /// Detects the card type, derives Global.Modus from it, writes the chip settings into
        /// Hb.User and loads the card's entries into the grid. CloseCT runs before GetType and
        /// again on each normal exit after that. The exception handler shows the message but
        /// neither closes the session nor hides the progress window.
        /// </summary>
        private bool ReadChipcard()
        {
            try
            {
                int rc = 0;
                string cmd = "";
                MibelixHbci Hb = Global.Send.InitHb();

                cmd = "Start";
                // Returns false without a message of its own when the card component is not
                // installed.
                if (!Hb.Card.Installed())
                { return false; }

                cmd = "InsertCard";
                if (MibelixOption.MsgBox("Stecken Sie Ihre HBCI-Chipkarte in den Kartenleser." + Environment.NewLine
                                   + "Stellen Sie sicher, dass der Kartenleser angeschlossen und der neueste Treiber für den Kartenleser installiert ist.", "HBCI-Chipkarte", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                { return false; }

                MibelixProgress prg = new MibelixProgress();
                prg.Show("Chipkarte lesen", "Bitte warten Sie. Die Chipkarte wird gelesen ...", true);

                Hb.Card.CloseCT();
                cmd = "GetType";
                prg.Progress = 10;
                // A negative result shows the error held by Hb, and 0 means an unknown card. A
                // positive value selects the mode in the switch below.
                rc = Hb.Card.GetType();
                prg.Progress = 20;
                if (rc < 0)
                {
                    Hb.Fehler.Show();
                    prg.Hide();
                    prg = null;
                    Hb.Card.CloseCT();
                    return false;
                }
                else if (rc == 0)
                {
                    MibelixOption.MsgBox("Dies ist keine bekannte HBCI-Chipkarte!");
                    prg.Hide();
                    prg = null;
                    Hb.Card.CloseCT();
                    return false;
                }

                prg.Text = "HBCI-Chipkarte gefunden";
                prg.Progress = 30;

                // Only types 5 and 6 get the transport-PIN question. Answering No closes the
                // session, constructs a frmChipcardVerwaltung in changePIN mode and returns false.
                if (rc == 5 | rc == 6)
                {
                    if (MibelixOption.MsgBox("Haben Sie die Transport-PIN Ihrer Chipkarte bereits geändert?" + Environment.NewLine + Environment.NewLine +
                                      "Ihre Chipkarte wird mit einer 5-stelligen Transport-PIN ausgeliefert, die Sie zuerst in eine 6- bis 8-stellige PIN ändern müssen.", "Transport-PIN", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        Hb.Card.CloseCT();
                        prg.Hide();
                        prg = null;
                        frmChipcardVerwaltung dlg = new frmChipcardVerwaltung(ePrgModus.changePIN);
                        return false;
                    }
                }

                // For example, rc 3 gives HB_MODUS_RDH and rc 9 gives HB_MODUS_RAH. A value above
                // 10 leaves Global.Modus unchanged from before.
                switch (rc)
                {
                    case 1:
                    case 2:
                        Global.Modus = HbSecModus.HB_MODUS_PINTAN;
                        break;
                    case 3:
                    case 4:
                        Global.Modus = HbSecModus.HB_MODUS_RDH;
                        break;
                    case 5:
                        Global.Modus = HbSecModus.HB_MODUS_RBA;
                        break;
                    case 6:
                        Global.Modus = HbSecModus.HB_MODUS_RDH_10;
                        break;
                    case 7:
                        Global.Modus = HbSecModus.HB_MODUS_RAH_6;
                        break;
                    case 8:
                        Global.Modus = HbSecModus.HB_MODUS_RAH_7;
                        break;
                    case 9:
                        Global.Modus = HbSecModus.HB_MODUS_RAH;
                        break;
                    case 10:
                        Global.Modus = HbSecModus.HB_MODUS_RAH_10;
                        break;
                }

                cmd = "SetDaten";
                Hb.User.PIN = "";
                Hb.User.Medium = EvviDex.HbMedium.HB_CHIP;
                // The cast carries the numeric value of Global.Modus over into the EvviDex enum,
                // so the two enums must keep matching numbers.
                Hb.User.SecModus = (EvviDex.HbSecModus)Global.Modus;
                Hb.User.Flags = 1;
                Hb.User.SetDaten();

                cmd = "GetUserCount";
                prg.Text = "HBCI-Chipkarte gefunden. Lese Anzahl Einträge";
                // With 0 entries, a frmChipcardVerwaltung in eingabeGeheim mode is constructed and
                // the method returns false. A negative count shows the error. A positive count
                // fills the grid and returns true, whatever ReadChipUser returns.
                int UserCount = Hb.Card.GetUserCount();
                prg.Progress = 40;
                prg.Text = "HBCI-Chipkarte gefunden. Anzahl Einträge: " + Convert.ToString(UserCount);
                cmd = "BankCount = " + Convert.ToString(UserCount);
                if (UserCount == 0)
                {
                    Hb.Card.CloseCT();
                    prg.Hide();
                    prg = null;
                    frmChipcardVerwaltung dlg = new frmChipcardVerwaltung(ePrgModus.eingabeGeheim);
                }
                else if (UserCount < 0)
                {
                    prg.Hide();
                    prg = null;
                    Hb.Fehler.Show();
                    Hb.Card.CloseCT();
                }
                else
                {
                    ReadChipUser(Hb, prg, UserCount);
                    // ReadChipUser setting its parameter to null does not change this local
                    // variable, so Hide runs here even when ReadChipUser has already hidden the
                    // window.
                    if (prg != null)
                    {
                        prg.Hide();
                        prg = null;
                    }
                    Hb.Card.CloseCT();
                    return true;
                }
                Hb.Card.CloseCT();
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ReadChipcard");
                return false;
            }
        }

        /// <summary>
        /// Probes the card's slots 1 to 7. Entries with a non-blank user go into consecutive grid
        /// rows, counted by ii. The loop ends after BankCount entries or at the first failed read,
        /// and any rows filled so far stay in the grid.
        /// </summary>
        private bool ReadChipUser(MibelixHbci Hb, MibelixProgress prg, int BankCount)
        {
            int ii = 0;
            string Name = "";
            try
            {
                // BankCount is always positive here, because ReadChipcard calls this method only
                // for a count above 0. Integer division gives 1→50, 3→16 and 7→7 progress points
                // for each successful slot read.
                int val = 50 / BankCount;
                grdChipkarte.Init(Mibelix.Banco.Grids.MibelixGridBase.eModus.ChipkartenBenutzerEinrichtung);
                grdChipkarte.Clear();
                grdChipkarte.Rows = BankCount;

                for (int i = 1; i <= 7; i++)
                {
                    prg.Text = "HBCI-Chipkarte gefunden. Lese User-Daten " + i;
                    string Benutzer = "";
                    string Url = "";
                    string BankName = "";
                    string Blz = "";
                    string CardNr = "";
                    // Name is declared outside the loop, so after the loop it holds the value from
                    // the last GetUser_neu call.
                    if (Hb.Card.GetUser_neu(i, ref Benutzer, ref Url, ref Name, ref BankName, ref Blz, ref CardNr))
                    {
                        // Trims the NUL padding from the card fields; Url and BankName are not
                        // trimmed.
                        Name = Name.Trim('\0');
                        Benutzer = Benutzer.Trim('\0');
                        Blz = Blz.Trim('\0');
                        CardNr = CardNr.Trim('\0');

                        if (Benutzer.Trim().Length > 0)
                        {
                            if (BankName.StartsWith("http://")) BankName = BankName.Substring(7);

                            // Column layout: 0 Name, 1 Benutzer, 2 Url, 3 BankName, 4 Blz, 5
                            // CardNr. zeigeChipUser reads the row back by these indices.
                            grdChipkarte.SetText(ii, 0, Name);
                            grdChipkarte.SetText(ii, 1, Benutzer);
                            grdChipkarte.SetText(ii, 2, Url);
                            grdChipkarte.SetText(ii, 3, BankName);
                            grdChipkarte.SetText(ii, 4, Blz);
                            grdChipkarte.SetText(ii, 5, CardNr);
                            ii += 1;
                            if (ii >= BankCount)
                            { break; }
                        }
                        // Counts every successful read, including empty slots; with BankCount 3
                        // and three slots read, progress rises from 40 to 88.
                        prg.Progress += val;
                    }
                    else
                    {
                        // The progress window is hidden before the error is shown. Only this
                        // method's copy of the reference is cleared.
                        prg.Hide();
                        prg = null;

                        Hb.Fehler.Show();
                        break;
                    }
                }
                grdChipkarte.SetItemSource(false);
                // A single expected entry with an empty Name closes the session, constructs a
                // frmChipcardVerwaltung in eingabeGeheim mode and returns false, even though the
                // grid is already filled.
                if (BankCount == 1 & Name == "")
                {
                    Hb.Card.CloseCT();
                    frmChipcardVerwaltung dlg = new frmChipcardVerwaltung(ePrgModus.eingabeGeheim);
                    return false;
                }
                // ii counts the rows actually filled: 1 gives the singular text and any other
                // count, including 0, gives the plural text.
                if (ii == 1)
                    tbChipTitel.Text = "Es ist ein Zugang auf der Chipkarte vorhanden. Klicken Sie 'Weiter', um diesen Zugang einzurichten";
                else
                    tbChipTitel.Text = "Es sind " + ii + " Zugänge auf der Chipkarte vorhanden. Wählen Sie einen Eintrag aus und klicken Sie 'Weiter', um diesen Zugang einzurichten";

                // Preselects the first row so that Plausi has a row to read even if the user never
                // clicks the grid.
                grdChipkarte.Row = 0;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ReadChipUser");
                return false;
            }
        }

        /// <summary>
        /// Copies the selected grid row into Global by column index: 0→Benutzer, 1→BLZ, 3→URL,
        /// 5→KundenId, 4→CardNr. An exception is shown, and the false result keeps the page open.
        /// </summary>
        private bool zeigeChipUser()
        {
            try
            {
                int i = grdChipkarte.Row;
                Global.Benutzer = grdChipkarte.GetText(i, 0);
                Global.BLZ = grdChipkarte.GetText(i, 1);
                Global.URL = grdChipkarte.GetText(i, 3);
                Global.KundenId = grdChipkarte.GetText(i, 5);
                Global.CardNr = grdChipkarte.GetText(i, 4);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "zeigeChipUser");
                return false;
            }
        }

        /// <summary>
        /// For a file medium, only the profile-switch group is shown, with text that depends on
        /// ChangeKeys and Modus. For a chip card, the new card is read, the user is asked for the
        /// old card and the switch is sent. The result is the "Fertig" page or, on cancel or
        /// failure to read the new card, "Willkommen"; a failed send leaves the wizard on this
        /// page.
        /// </summary>
        private void zeigeMediumProfil()
        {
            if (Global.OldMedium == HbMedium.Datei)
            {
                grpAlteDatei.Visibility = Visibility.Hidden;
                grpNeueDatei.Visibility = Visibility.Hidden;
                grpChipkarte.Visibility = Visibility.Hidden;
                grpProfilwechsel.Visibility = Visibility.Visible;
                if (Global.ChangeKeys & Global.Modus == HbSecModus.HB_MODUS_RDH)
                {
                    tbProfil.Text = "Bitte legen Sie nun ggf. Ihre Sicherheitsdatei ein und klicken Sie auf 'Weiter', um den Schlüssel zu ändern";
                }
                else if (Global.Profil | (Global.ChangeKeys & (Global.Modus == HbSecModus.HB_MODUS_RDH_2_2 | Global.Modus == HbSecModus.HB_MODUS_RDH_10_2 | Global.Modus == HbSecModus.HB_MODUS_RAH_10_2)))
                {
                    tbProfil.Text = "Bitte legen Sie nun ggf. Ihre Sicherheitsdatei ein, und klicken Sie auf 'Weiter', um den Schlüssel zu ändern";
                    // The key-length label takes over whatever visibility the combo box currently
                    // has.
                    tbProfilKeyLen.Visibility = cboProfilKeyLen.Visibility;
                }
            }
            else
            {
                if (ProfilwechselChip())
                {
                    if (MibelixOption.MsgBox("Bitte stecken Sie nun Ihre alte Chipkarte in den Kartenleser", "Profilwechseln", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        if (Global.SendProfilwechsel())
                        {
                            mWiz.ShowPage("Fertig");
                        }
                    }
                    else
                    {
                        mWiz.ShowPage("Willkommen");
                    }
                }
                else
                {
                    mWiz.ShowPage("Willkommen");
                }
            }
        }

        /// <summary>
        /// Reads the new chip card with the same type detection as ReadChipcard and refuses types
        /// that map to PINTAN or RDH. It then writes the chip settings without SecModus and calls
        /// Hb.Profilwechsel. Global.Modus is changed even when the card is refused.
        /// </summary>
        private bool ProfilwechselChip()
        {
            long rc;
            string cmd, strKartenNr, USrequest;

            MibelixProgress prg = new MibelixProgress();
            prg.Show("Chipkarte: Profilwechsel", "Neue Chipkarte auslesen...", true);
            MibelixHbci Hb = Global.Send.InitHb();
            // Hides the progress window and returns false, with no message of its own.
            if (!Hb.Card.Installed())
            {
                prg.Hide();
                prg = null;
                return false;
            }

            prg.Progress = 10;
            cmd = "InsertCard";
            if (MibelixOption.MsgBox("Stecken Sie Ihre neue Chipkarte in den Kartenleser.", "HBCI-Chipkarte", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                prg.Hide();
                prg = null;
                return false;
            }
            prg.Text = "Bitte warten Sie. Die Chipkarte wird gelesen ...";
            Hb.Card.CloseCT();
            prg.Progress = 20;
            cmd = "GetType";
            // Negative means an error and 0 means an unknown card. The transport-PIN question and
            // the mode mapping below repeat ReadChipcard's rules.
            rc = Hb.Card.GetType();
            prg.Progress = 30;
            if (rc < 0)
            {
                Hb.Fehler.Show();
                prg.Hide();
                prg = null;
                Hb.Card.CloseCT();
                return false;
            }
            else if (rc == 0)
            {
                MibelixOption.MsgBox("Dies ist keine bekannte HBCI-Chipkarte!");
                prg.Hide();
                prg = null;
                Hb.Card.CloseCT();
                return false;
            }

            prg.Text = "HBCI-Chipkarte gefunden";

            if (rc == 5 | rc == 6)
            {
                if (MibelixOption.MsgBox("Haben Sie die Transport-PIN Ihrer Chipkarte bereits geändert?" + Environment.NewLine + Environment.NewLine +
                                  "Ihre Chipkarte wird mit einer 5-stelligen Transport-PIN ausgeliefert, die Sie zuerst in eine 6- bis 8-stellige PIN ändern müssen.", "Transpot-PIN", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    Hb.Card.CloseCT();
                    prg.Hide();
                    prg = null;
                    frmChipcardVerwaltung dlg = new frmChipcardVerwaltung(ePrgModus.changePIN);
                    return false;
                }
            }

            switch (rc)
            {
                case 1:
                case 2:
                    Global.Modus = HbSecModus.HB_MODUS_PINTAN;
                    break;
                case 3:
                case 4:
                    Global.Modus = HbSecModus.HB_MODUS_RDH;
                    break;
                case 5:
                    Global.Modus = HbSecModus.HB_MODUS_RBA;
                    break;
                case 6:
                    Global.Modus = HbSecModus.HB_MODUS_RDH_10;
                    break;
                case 7:
                    Global.Modus = HbSecModus.HB_MODUS_RAH_6;
                    break;
                case 8:
                    Global.Modus = HbSecModus.HB_MODUS_RAH_7;
                    break;
                case 9:
                    Global.Modus = HbSecModus.HB_MODUS_RAH;
                    break;
                case 10:
                    Global.Modus = HbSecModus.HB_MODUS_RAH_10;
                    break;
            }

            // Types 1 to 4 lead to these two modes and are refused. A type above 10 leaves the
            // earlier Global.Modus, which this check then tests.
            if (Global.Modus == HbSecModus.HB_MODUS_PINTAN | Global.Modus == HbSecModus.HB_MODUS_RDH)
            {
                MibelixOption.MsgBox("Ein Wechsel auf diese Chipkarte ist nicht möglich. Bitte überprüfen Sie, ob Sie die neue Chipkarte eingesteckt haben.");
                prg.Hide();
                prg = null;
                Hb.Card.CloseCT();
                return false;
            }

            cmd = "SetDaten";
            Hb.User.PIN = "";
            Hb.User.Medium = EvviDex.HbMedium.HB_CHIP;
            Hb.User.Flags = 1;
            Hb.User.SetDaten();

            prg.Hide();
            prg = null;

            USrequest = "";
            // Profilwechsel gets the mode as its numeric value; USrequest is filled by reference with the
            // new card's number, ended by NUL, which the send of the switch takes as ProfilCardNr.
            if (Hb.Profilwechsel((int)Global.Modus, 0, ref USrequest))
            {
                strKartenNr = USrequest;
                // Keeps the text up to the first NUL: "1234\0\0" gives "1234". A NUL at position
                // 0, which is an empty number, or no NUL at all is rejected as invalid.
                if (strKartenNr.IndexOf('\0') > 0) { Global.ProfilCardNr = strKartenNr.Substring(0, strKartenNr.IndexOf('\0')); }
                else
                {
                    MibelixOption.MsgBox("Keine gültige Kartennummer der neuen Karte!" + Environment.NewLine + strKartenNr);
                    return false;
                }
                return true;
            }
            else
            {
                // The method returns false without a message when Hb.Profilwechsel itself fails.
                return false;
            }
        }
    }
}
