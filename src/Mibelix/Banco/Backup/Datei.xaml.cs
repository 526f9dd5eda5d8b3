/*
 * Wizard page where the user picks the target of a backup or the backup to restore, and which
 * checks that choice before the wizard moves on. OnLoad lays out the controls for the current
 * Global.gModus, using a file-system layout or, when Global.gDB is a SQL Server connection, a
 * backup-name layout. In the restore modes, changing txtDatei refills grdSich from files on disk
 * or from server backup names. Plausi then validates the input and writes the result into shared
 * static fields such as Global.gDateiname, gSaveAllData, gSaveAllUsers and the option flags, and
 * asks gfrmBackup.v to show its preview. Because nearly all state is shared through Global, the
 * order is OnLoad, then text changes, then Plausi.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System.IO;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Interaktionslogik für Datei.xaml
    /// </summary>
    public partial class Datei : MibelixWizardPage
    {
        /// <summary>
        /// Set only by the SQL Server restore layout. It is true when the server reports no backup
        /// path, so the list comes from a folder the user browses to and Plausi_SQLServer must
        /// combine that folder text with the chosen file name.
        /// </summary>
        private bool mbBoBackupPath = false;

        public Datei()
        {
            // Creates the XAML controls (grd, txtDatei, grdSich, chk1, chk2, labels and panels)
            // that every other method here reads or changes, so it must run before OnLoad.
            InitializeComponent();
        }

        /// <summary>
        /// Exposes the page's root grid to callers outside the page.
        /// </summary>
        public Grid GetGrid()
        {
            return grd;
        }
        
        /// <summary>
        /// The SQL Server layout is used only when a connection exists and its type is SQLServer.
        /// Without a connection the file layout is used. This method always returns true.
        /// </summary>
        public override bool OnLoad()
        {
            if (Global.gDB != null)
            {
                if (Global.gDB.DBType == Db.eDBType.SQLServer)
                    SetFilename_SQLServer();
                else
                    SetFilename();
            }
            else
                SetFilename();

            return true;
        }

        /// <summary>
        /// A false return keeps the wizard on this page. Some checks fail without any message, so
        /// the user sees nothing happen.
        /// </summary>
        public override bool Plausi()
        {
           if (Global.gDB != null)
            {
                if (Global.gDB.DBType == Db.eDBType.SQLServer)
                {
                    // On SQL Server, three cases are handled entirely by Plausi_SQLServer: a
                    // single-user data backup, a restore, and a manual backup. A full-data backup,
                    // Restore_Start and the move modes fall through to the file checks below, even
                    // on SQL Server.
                    if ((Global.gModus==eModus.Backup && !Global.gSaveAllData) || Global.gModus==eModus.Restore || Global.gModus==eModus.Manuell)
                        return Plausi_SQLServer();
                }
            }

            // An empty restore list fails silently. txtInfo already tells the user that no backups
            // were found in the folder.
            if (Global.gModus == eModus.Restore && grdSich.Items.Count == 0)
                return false;

            // In the restore modes the selected grid row sets the scope flags and gDateiname.
            // Every other mode needs a non-blank name in the text box.
            if (Global.gModus == eModus.Restore || Global.gModus == eModus.Restore_Start)
            {
                GetBackupType();
            }
            else
            {
                if (txtDatei.Text.Trim() == "")
                {
                    MessageBox.Show("Bitte geben Sie einen Dateiname ein.", "Dateiname eingeben");
                    return false;
                }
            }

            // && binds before ||, so this reads as (Backup && !gSaveAllUsers) || Manuell. For
            // single-file targets, the overwrite question comes first and the folder check second,
            // so a user may confirm overwriting before hearing that the folder is missing.
            if (Global.gModus==eModus.Backup && !Global.gSaveAllUsers|| Global.gModus==eModus.Manuell)
            {
                if (!FileExists())
                    return false;
                if (!DirectoryExists())
                    return false;
            }
            else if (Global.gModus == eModus.Backup && Global.gSaveAllUsers)
            {
                // A backup of all users names a folder, not a file, so only the folder is checked.
                if (!DirectoryExists())
                    return false;
            }
            else if (Global.gModus == eModus.Umzug_Restore)
            {
                // Restoring a move archive needs an existing file. CheckUserDB then asks whether
                // the users already present should be kept.
                if (!System.IO.File.Exists(txtDatei.Text))
                {
                    MessageBox.Show("Die Sicherungsdatei existiert nicht", "Daten wiederherstellen");
                    return false;
                }
                CheckUserDB();
            }

            // The checkbox states are copied into Global and also persisted as option flags. The
            // next single-file backup layout reads those flags back into the boxes.
            Global.gOption1 = chk1.IsChecked.Value;
            Global.gOption2 = chk2.IsChecked.Value;
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.afFlag_bUseCompact, Global.gOption1);
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.afFlag_bNoImport, Global.gOption2);
            // In restore, the preview's result decides whether the page may be left. In every
            // other mode gDateiname takes the raw text, the preview's result is ignored, and the
            // page always passes.
            if (Global.gModus == eModus.Restore || Global.gModus == eModus.Restore_Start)
            {
                return Global.gfrmBackup.v.ShowPreview();
            }
            else
            {
                Global.gDateiname = txtDatei.Text;
                Global.gfrmBackup.v.ShowPreview();
                return true;
            }
        }

        /// <summary>
        /// The backup name is the prefix shown in lblSQLServer plus the trimmed text. For example,
        /// prefix "BANCO_BACKUP_MANUELL_Benutzername_" and text "abc" give
        /// "BANCO_BACKUP_MANUELL_Benutzername_abc".
        /// </summary>
        private bool Plausi_SQLServer()
        {
            string sSicherung;
            sSicherung = lblSQLServer.Content?.ToString() + txtDatei.Text.Trim();
            if (Global.gModus == eModus.Backup || Global.gModus == eModus.Manuell)
            {
                // Points gDBSQLServer at the current connection before any clsSQLServer call in
                // this branch runs.
                Global.gDBSQLServer = Global.gDB;
                // This is only empty when both the label and the text are empty, because the
                // prefix counts toward the length.
                if (sSicherung == "")
                {
                    MessageBox.Show("Bitte geben Sie einen Namen für die Sicherung ein.", "Dateiname eingeben");
                    return false;
                }
                if (clsSQLServer.BackupAlreadyExists(sSicherung))
                {
                    MessageBox.Show("Es besteht bereits eine Sicherung mit diesem Namen. Bitte wählen Sie einen anderen Namen.", "Dateiname eingeben");
                    return false;
                }
                // Both sides are lower-cased, so the auto-backup prefix is refused in any mix of
                // upper and lower case.
                if (sSicherung.ToLower().StartsWith("BANCO_BACKUP_AUTO_".ToLower()))
                {
                    MessageBox.Show("Der Name der Sicherung beginnt mit dem geschützen Prefix des Autobackups BANCO_BACKUP_AUTO_" +
                        ". Bitte wählen Sie einen anderen Namen.", "Dateiname eingeben");
                    return false;
                }
                else if (!Global.IsNameOK(sSicherung))
                {
                    MessageBox.Show("Der Name der Sicherung enthält ungültige Zeichen. Bitte wählen Sie einen anderen Namen.\r\n" + sSicherung, "Dateiname eingeben");
                    return false;
                }
                else
                {
                    // Success stores the full name for the backup step. The preview's return value
                    // is not used here.
                    Global.gDateiname = sSicherung;
                    Global.gfrmBackup.v.ShowPreview();
                }
            }
            else if (Global.gModus == eModus.Restore)
            {
                // An empty list fails silently. A list with no selected row shows a message
                // instead.
                if (grdSich.Items.Count == 0)
                    return false;
                if (grdSich.SelectedIndex < 0)
                {
                    MessageBox.Show("Bitte wählen Sie einen Datensicherung aus.", "Daten wiederherstellen");
                    return false;
                }
                else
                {
                    AutoRestore pAutoRestore;
                    pAutoRestore = (AutoRestore)grdSich.SelectedItem;
                    // With a browsed folder, the file name is joined to the label-plus-text
                    // string. With a server path, the row's File value is used as it stands.
                    if (mbBoBackupPath)
                        Global.gDateiname = System.IO.Path.Combine(sSicherung, pAutoRestore.File);
                    else
                        Global.gDateiname = pAutoRestore.File;
                }
            }
            // Restore_Start and the move modes never reach here from Plausi, so true is their
            // default.
            return true;
        }

        /// <summary>
        /// File-system layout. For each mode it sets the prompt, the default path or file, the
        /// option texts and which panels show. Modes not listed in the switch keep whatever the
        /// XAML or an earlier call set.
        /// </summary>
        private void SetFilename()
        {
            // Sets the file layout's margin and shows the browse button. The SQL Server name
            // layout uses a left margin of 275 instead.
            txtDatei.Margin = new Thickness(0,-25,121,0);
 
            btnFind.Visibility = Visibility.Visible;
            switch (Global.gModus)
            {
                case eModus.Backup:
                    // A full-data backup targets a folder. The two options change meaning to
                    // include earlier backups and archive files, but their checked state is not
                    // set here.
                    if (Global.gSaveAllData)
                    {
                        lbl.Content = "Bitte wählen Sie das Verzeichnis, in das die Datensicherung erfolgt";
                        txtDatei.Text = Global.gsBackupPfad;
                        chk1.Content = "Datensicherungen mitsichern";
                        chk2.Content = "Archivdateien mitsichern";
                    }
                    else
                    {
                        lbl.Content = "Bitte wählen Sie den Namen der neuen Datei, in die die Datensicherung erfolgt";
                        // gsBackupPfad is joined without a separator, so it must already end with
                        // a backslash. LeseAutoRestoreDateien and ChooseDirectory store it that
                        // way.
                        txtDatei.Text = Global.gsBackupPfad + "BanCo_Backup_" + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci() + ".ab8";
                        // The save and open dialogs in btnFind_Click and OpenDialog read these two
                        // values. On this page they are set only here, so other modes use whatever
                        // values Global already holds.
                        Global.gDefaultExtension = ".ab8";
                        Global.gFilter = "BanCo Sicherungen (*.ab8)|*.ab8|Alle Dateien (*.*)|*.*";

                        chk1.Content = "Backup komprimieren";
                        chk2.Content = "unkomprimiertes Backup entfernen";
                        chk1.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.afFlag_bUseCompact);
                        chk2.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.afFlag_bNoImport);
                        // GetPassword refreshes gPassword. The info panel shows only when the
                        // result is empty or exactly "HASH".
                        Global.GetPassword();
                        if (Global.gPassword == "" || Global.gPassword == "HASH")
                            spInfo.Visibility = Visibility.Visible;
                        else
                            spInfo.Visibility = Visibility.Collapsed;
                    }
                    spGrid.Visibility = Visibility.Collapsed;
                    break;
                case eModus.Manuell:
                    spGrid.Visibility = Visibility.Collapsed;
                    txtDatei.Text = Global.gsBackupPfad + "BanCo_Backup_" + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci() + ".ab8";
                    // A manual backup starts with both options checked and keeps the checkbox
                    // captions from the XAML.
                    chk1.IsChecked = true;
                    chk2.IsChecked = true;
                    Global.GetPassword();
                    if (Global.gPassword == "" || Global.gPassword == "HASH")
                        spInfo.Visibility = Visibility.Visible;
                    else
                        spInfo.Visibility = Visibility.Collapsed;
                    break;
                // Assigning the folder text triggers txtDatei_TextChanged whenever the value
                // differs from the current text. That handler fills grdSich, so the list depends
                // on this assignment.
                case eModus.Restore:
                    spInfo.Visibility = Visibility.Collapsed;
                    chk1.Visibility = Visibility.Collapsed;
                    chk2.Visibility = Visibility.Collapsed;
                    lbl.Content = "Bitte wählen Sie das Verzeichnis, in dem die Sicherungen liegen";
                    txtDatei.Text = Global.gsBackupPfad;
                    break;
            // Same layout as Restore. Plausi treats both modes alike apart from the empty-list
            // check.
            case eModus.Restore_Start:
                spInfo.Visibility = Visibility.Collapsed;
                chk1.Visibility = Visibility.Collapsed;
                chk2.Visibility = Visibility.Collapsed;
                lbl.Content = "Bitte wählen Sie das Verzeichnis, in dem die Sicherungen liegen";
                txtDatei.Text = Global.gsBackupPfad;
                break;

                // The options use Hidden rather than Collapsed here, so they still take up their
                // layout space.
                case eModus.Umzug_Backup:
                    lbl.Content = "Bitte wählen Sie das Verzeichnis, in das die Datensicherung erfolgt";
                    txtDatei.Text = Global.gsBackupPfad;
                    txtInfo1.Text ="Empfehlung";
                    txtInfo2.Text = "Sehr viel leichter ist der Rechnerumzug, wenn die Daten z. B. direkt auf einen USB-Stick gesichert werden." +
                       "Dieser kann dann direkt am neuen Rechner eingesteckt werden. Sie sparen sich damit das Umkopieren der Sicherungsdatei von Hand.";
                    chk1.Visibility = Visibility.Hidden;
                    chk2.Visibility = Visibility.Hidden;
                    spGrid.Visibility = Visibility.Collapsed;
                    break;

                // The default archive name is placed in the backup folder. Plausi refuses to
                // continue unless that file exists.
                case eModus.Umzug_Restore:
                    lbl.Content = "Bitte wählen Sie die Sicherungsdatei";
                    txtDatei.Text = Global.gsBackupPfad + "BanCoUmzug.zip";
                    spInfo.Visibility = Visibility.Collapsed;
                    chk1.Visibility = Visibility.Collapsed;
                    chk2.Visibility = Visibility.Collapsed;
                    spGrid.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// SQL Server layout. A full-data backup and both move modes fall back to the file layout.
        /// Single backups enter a name suffix after a fixed prefix, and a restore lists server
        /// backups.
        /// </summary>
        private void SetFilename_SQLServer()
        {
            switch (Global.gModus)
            {
                case eModus.Backup:
                    if (Global.gSaveAllData)
                    {
                        SetFilename();
                    }
                    else
                    {
                        lbl.Content = "Bitte geben Sie den Namen an, unter welchem die Datensicherung auf dem SQL-Server abgelegt \n" +
                        "werden soll. ";
                        lbl.Content = lbl.Content?.ToString() + "Die Datensicherungen finden Sie im 'Server Manager > Verwaltung > Sicherung'\n" +
                            "bzw. 'Server Management Studio > Serverobjekte > Sicherungsmedien'";
                        // When saving for all users, the prefix shows the literal placeholder
                        // "Benutzername_". Otherwise it is the user's prefix passed through
                        // CheckSQLServerBackupName, followed by "_".
                        if (Global.gSaveAllUsers)
                            lblSQLServer.Content = "BANCO_BACKUP_MANUELL_" + "Benutzername_";
                        else
                            lblSQLServer.Content = Global.CheckSQLServerBackupName("BANCO_BACKUP_MANUELL_" + Global.gUserName) + "_";
                        // The default suffix is the current date and time in the Hbci format
                        // joined by "_". Plausi_SQLServer appends it to the prefix.
                        txtDatei.Text = MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci();

                        // A left margin of 275 leaves room for lblSQLServer, so the prefix and the
                        // suffix box read as one name.
                        txtDatei.Margin = new Thickness(275, -25 , 121, 0);

                        chk1.Visibility = Visibility.Collapsed;
                        chk2.Visibility = Visibility.Collapsed;
                        btnFind.Visibility = Visibility.Collapsed;
                        Global.GetPassword();
                        if (Global.gPassword == "" || Global.gPassword == "HASH")
                            spInfo.Visibility = Visibility.Visible;
                        else
                            spInfo.Visibility = Visibility.Collapsed;
                    }
                    // Whatever the password check above decided, every SQL Server backup in this
                    // case ends with the info panel collapsed.
                    spInfo.Visibility = Visibility.Collapsed;
                    spGrid.Visibility = Visibility.Collapsed;
                    break;
                case eModus.Manuell:
                    lbl.Content = "Bitte geben Sie den Namen an, unter welchem die Datensicherung auf dem SQL-Server abgelegt \n" +
                    "werden soll. ";
                    lbl.Content = lbl.Content?.ToString() + "Die Datensicherungen finden Sie im 'Server Manager > Verwaltung > Sicherung'\n" +
                        "bzw. 'Server Management Studio > Serverobjekte > Sicherungsmedien'";
                    if (Global.gSaveAllUsers)
                        lblSQLServer.Content = "BANCO_BACKUP_MANUELL_" + "Benutzername_";
                    else
                        lblSQLServer.Content = Global.CheckSQLServerBackupName("BANCO_BACKUP_MANUELL_" + Global.gUserName) + "_";
                    txtDatei.Text = MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci();

                    txtDatei.Margin = new Thickness(275, -25 , 121, 0);

                    spGrid.Visibility = Visibility.Collapsed;
                    chk1.Visibility = Visibility.Collapsed;
                    chk2.Visibility = Visibility.Collapsed;
                    btnFind.Visibility = Visibility.Collapsed;
                    Global.GetPassword();
                    if (Global.gPassword == "" || Global.gPassword == "HASH")
                        spInfo.Visibility = Visibility.Visible;
                    else
                        spInfo.Visibility = Visibility.Collapsed;
                    // As in the Backup case, this overrides the password-based visibility set just
                    // above.
                    spInfo.Visibility = Visibility.Collapsed;
                    break;
                case eModus.Restore:
                    // gDBSQLServer ends up referring to gDB. clsSQLServer.GetBackupPath is called
                    // next.
                    Global.gDBSQLServer = new Db.Connection();
                    Global.gDBSQLServer = Global.gDB;
                    string sPath = clsSQLServer.GetBackupPath();
                    // Assigning the path triggers txtDatei_TextChanged, which calls LeseSQLDateien
                    // because gDB is SQL Server. The flag below is set only after that handler has
                    // run.
                    txtDatei.Text = sPath;
                    spInfo.Visibility = Visibility.Collapsed;
                    chk1.Visibility = Visibility.Collapsed;
                    chk2.Visibility = Visibility.Collapsed;

                    // With no server path, the user must browse to a folder holding .bak files.
                    // With a path, the box is locked and widened because the server decides where
                    // the backups are.
                    if (String.IsNullOrEmpty(sPath))
                    {
                        btnFind.Visibility = Visibility.Visible;
                        mbBoBackupPath = true;
                    }
                    else
                    {
                        mbBoBackupPath = false;
                        btnFind.Visibility = Visibility.Collapsed;
                        txtDatei.Margin = new Thickness(0, -25, 5, 0);
                        txtDatei.IsEnabled = false;
                    }
                    lbl.Content = "";
                    break;
                // Restore_Start uses the same folder layout as in the file layout, even on SQL
                // Server.
                case eModus.Restore_Start:
                    spInfo.Visibility = Visibility.Collapsed;
                    chk1.Visibility = Visibility.Collapsed;
                    chk2.Visibility = Visibility.Collapsed;
                    lbl.Content = "Bitte wählen Sie das Verzeichnis, in dem die Sicherungen liegen";
                    txtDatei.Text = Global.gsBackupPfad;
                    break;
                case eModus.Umzug_Backup:
                    SetFilename();
                    break;
                case eModus.Umzug_Restore:
                    SetFilename();
                    break;
            }
        }

        /// <summary>
        /// Returns true when the target is free or the user answers Yes. No and Cancel both return
        /// false, so Plausi stops.
        /// </summary>
        private Boolean FileExists()
        {
            if (System.IO.File.Exists(txtDatei.Text))
            {
                if (MessageBox.Show("Die Datei " + txtDatei.Text + " existiert bereits!" + Environment.NewLine +
                    "Soll Sie überschrieben werden?", "Daten sichern",
                    MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the parent of the text. For example, "C:\B\x.ab8" and "C:\B\" both give "C:\B".
        /// For a bare root such as "C:\", GetDirectoryName returns null, Directory.Exists(null) is
        /// false, and the message is shown.
        /// </summary>
        private Boolean DirectoryExists()
        {
            string sDir;

            sDir = System.IO.Path.GetDirectoryName(txtDatei.Text);
            if (!System.IO.Directory.Exists(sDir))
            {
                MessageBox.Show("Das Verzeichnis >" + sDir + "< existiert nicht!" + Environment.NewLine +
                    "Bitte wählen Sie ein gültiges Verzeichnis.", "Daten sichern");
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Folder modes get a folder picker, a move restore gets an open dialog, and the remaining
        /// single-file modes (Backup without all data, and Manuell) get a save dialog.
        /// </summary>
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            if ((Global.gModus == eModus.Backup && Global.gSaveAllData) || Global.gModus == eModus.Restore || Global.gModus == eModus.Restore_Start || Global.gModus == eModus.Umzug_Backup)
                ChooseDirectory();
            else if (Global.gModus == eModus.Umzug_Restore)
            {
                OpenDialog();
            }
            else
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.DefaultExt = Global.gDefaultExtension;
                dlg.Filter = Global.gFilter;
                // No overwrite prompt appears in the dialog, because FileExists asks that question
                // in Plausi.
                dlg.OverwritePrompt = false;
                if (txtDatei.Text != "")
                {
                    string sDrive;

                    // Reduces the text to its drive, for example "D:\Sicherung\a.ab8" to "D:\" to
                    // "D:". If that drive is not available, the dialog starts in the app data
                    // folder with a date-based default name.
                    sDrive = System.IO.Directory.GetDirectoryRoot(txtDatei.Text).Trim('\\');
                    if (!System.IO.Directory.Exists(sDrive))
                    {
                        dlg.InitialDirectory = Global.gsPathAppData;
                        // The default name is "\BanCo_Backup_" plus today's short date converted
                        // by ConvDateString2Hbci plus ".ab8". It starts with a backslash.
                        dlg.FileName = "\\BanCo_Backup_" + MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()) + ".ab8";
                    }
                    else
                    {
                        dlg.InitialDirectory = System.IO.Path.GetDirectoryName(txtDatei.Text);
                        dlg.FileName = System.IO.Path.GetFileName(txtDatei.Text);
                    }
                }
                else
                {
                    dlg.InitialDirectory = Global.gsBackupPfad.TrimEnd('\\');
                    dlg.FileName = "\\BanCo_Backup_" + MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()) + ".ab8";
                }
                // If the prepared dialog throws, a fresh dialog with only the backup folder is
                // tried. If that throws too, result is false and the text stays as it was.
                bool? result = true;
                try
                {
                    result = dlg.ShowDialog();
                }
                catch
                {
                    dlg = new SaveFileDialog();
                    dlg.DefaultExt = Global.gDefaultExtension;
                    dlg.Filter = Global.gFilter;
                    dlg.OverwritePrompt = false;
                    dlg.InitialDirectory = Global.gsBackupPfad.TrimEnd('\\');
                    try
                    {
                        result = dlg.ShowDialog();
                    }
                    catch
                    {
                        MessageBox.Show("Konnte Datei bzw. Pfad nicht finden", "Datei suchen");
                        result = false;
                    }
                }

                // Only an explicit OK (true) copies the choice. A cancelled dialog, or a null
                // result, leaves the text unchanged.
                if (result == true)
                {
                    txtDatei.Text = dlg.FileName;
                }
            }
        }

        /// <summary>
        /// Open-dialog twin of the save path in btnFind_Click, used for a move restore. It has the
        /// same start-folder logic and the same single retry when ShowDialog throws.
        /// </summary>
        private void OpenDialog()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = Global.gDefaultExtension;
            dlg.Filter = Global.gFilter;
            if (txtDatei.Text != "")
            {
                string sDrive;

                sDrive = System.IO.Directory.GetDirectoryRoot(txtDatei.Text).Trim('\\');
                if (!System.IO.Directory.Exists(sDrive))
                {
                    dlg.InitialDirectory = Global.gsPathAppData;
                    dlg.FileName = "\\BanCo_Backup_" + MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()) + ".ab8";
                }
                else
                {
                    dlg.InitialDirectory = System.IO.Path.GetDirectoryName(txtDatei.Text);
                    dlg.FileName = System.IO.Path.GetFileName(txtDatei.Text);
                }
            }
            else
            {
                dlg.InitialDirectory = Global.gsBackupPfad.TrimEnd('\\');
                dlg.FileName = "\\BanCo_Backup_" + MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()) + ".ab8";
            }
            bool? result = true;
            try
            {
                result = dlg.ShowDialog();
            }
            catch
            {
                dlg = new OpenFileDialog();
                dlg.DefaultExt = Global.gDefaultExtension;
                dlg.Filter = Global.gFilter;
                dlg.InitialDirectory = Global.gsBackupPfad.TrimEnd('\\');
                try
                {
                    result = dlg.ShowDialog();
                }
                catch
                {
                    MessageBox.Show("Konnte Datei bzw. Pfad nicht finden", "Datei suchen");
                    result = false;
                }
            }

            if (result == true)
            {
                txtDatei.Text = dlg.FileName;
            }
        }
        
        /// <summary>
        /// WinForms folder picker. It starts in the text's folder, or in gsBackupPfad when the text
        /// is empty or its drive is missing. If the derived folder is empty, the drive itself is
        /// used.
        /// </summary>
        private void ChooseDirectory()
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();

            System.Windows.Forms.DialogResult result;
            if (txtDatei.Text != "")
            {
                string sDrive;

                sDrive = System.IO.Directory.GetDirectoryRoot(txtDatei.Text).Trim('\\');
                if (!System.IO.Directory.Exists(sDrive))
                    dlg.SelectedPath = Global.gsBackupPfad;
                else
                    dlg.SelectedPath = System.IO.Path.GetDirectoryName(txtDatei.Text);
                if (dlg.SelectedPath == "")
                    dlg.SelectedPath = sDrive;
            }
            else
                dlg.SelectedPath = Global.gsBackupPfad;

            result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // The trailing backslash marks the text as a folder. LeseAutoRestoreDateien and
                // DirectoryExists then resolve it to the folder itself. In the restore modes the
                // assignment also refreshes the list.
                txtDatei.Text = dlg.SelectedPath + "\\";
            }
        }

        /// <summary>
        /// Runs on every text change, so each keystroke in restore mode rereads the backups. Other
        /// modes ignore edits here, and blank text leaves the list and the info text as they were.
        /// </summary>
        private void txtDatei_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((Global.gModus == eModus.Restore || Global.gModus == eModus.Restore_Start) && txtDatei.Text.Trim() != "")
            {
                if (Global.gDB != null)
                {
                    if (Global.gDB.DBType == Db.eDBType.SQLServer)
                        LeseSQLDateien();
                    else
                        LeseAutoRestoreDateien();
                }
                else
                    LeseAutoRestoreDateien();
                // The message reflects whatever the reader just added, including rows added before
                // a swallowed error.
                if (grdSich.Items.Count > 0)
                    txtInfo.Text = "Es wurde folgende Datensicherungen gefunden. Bitte wählen Sie die gewünschten Sicherung aus und klicken Sie auf 'Weiter'.";
                else
                    txtInfo.Text = "In den gewählten Verzeichnis konnte keine Datensicherungen gefunden werden.";
            }
        }

        /// <summary>
        /// Derives the restore scope from the selected row's name. Single-file types clear
        /// gSaveAllData and gSaveAllUsers, and the two zip archives set both. The first matching
        /// test wins, a name matching none keeps the previous flags, and with no selection nothing
        /// changes, including gDateiname.
        /// </summary>
        private void GetBackupType()
        {
            AutoRestore pAutoRestore;
            pAutoRestore = (AutoRestore)grdSich.SelectedItem;
            if (pAutoRestore != null)
            {
                if (pAutoRestore.File.IndexOf(".ab8") > -1 || 
                    pAutoRestore.File.IndexOf(BanCoKonstanten.ARCHIV_BACKUP_EXTENSION) > -1 ||
                    pAutoRestore.File.IndexOf(BanCoKonstanten.ARCHIV_EXTENSION) > -1 )
                {
                    Global.gSaveAllData = false;
                    Global.gSaveAllUsers = false;
                }
                else if (pAutoRestore.File.IndexOf(".alfdb8") > -1)
                {
                    Global.gSaveAllData = false;
                    Global.gSaveAllUsers = false;
                }
                else if (pAutoRestore.File.IndexOf(".dat") > -1)
                {
                    Global.gSaveAllData = false;
                    Global.gSaveAllUsers = false;
                }
                else if (pAutoRestore.File.IndexOf("BanCoUmzug.zip") > -1)
                {
                    Global.gSaveAllData = true;
                    Global.gSaveAllUsers = true;
                }
                else if (pAutoRestore.File.IndexOf("BanCoSicherung.zip") > -1)
                {
                    Global.gSaveAllData = true;
                    Global.gSaveAllUsers = true;
                }
                // AddFiles rows hold the folder in Path, which is joined with the name; server
                // rows already hold the full name in Path.
                if (System.IO.Path.GetFileName(pAutoRestore.Path) == pAutoRestore.File)
                    Global.gDateiname = pAutoRestore.Path;
                else
                    Global.gDateiname = pAutoRestore.Path + "\\" + pAutoRestore.File;
            }
        }

        /// <summary>
        /// The text is taken as a folder when it ends with a backslash, and otherwise as a file
        /// whose folder is used. For example, "C:\B\x.ab8" gives "C:\B". The result overwrites the
        /// shared gsBackupPfad. Reading the last character needs non-empty text, which the
        /// TextChanged guard provides.
        /// </summary>
        private void LeseAutoRestoreDateien()
        {
            try
            {
                if(txtDatei.Text[txtDatei.Text.Length-1] == '\\')
                    Global.gsBackupPfad = txtDatei.Text;
                else
                    Global.gsBackupPfad = System.IO.Path.GetDirectoryName(txtDatei.Text);
                grdSich.Items.Clear();
                string sDB;
                // When gDBName is empty, sDB is empty and the first pattern becomes "*.*", which
                // lists every file in the folder.
                sDB = System.IO.Path.GetFileNameWithoutExtension(Global.gDBName);
                AddFiles(Global.gsBackupPfad, sDB + "*.*");
                // .old and .rep copies and "*..ab8*" files are also looked for next to the
                // database file itself. AddFiles does not skip files already listed, so a file
                // matching several patterns shows once per match.
                if (Global.gDBName != "")
                {
                    AddFiles(System.IO.Path.GetDirectoryName(Global.gDBName), System.IO.Path.GetFileName(Global.gDBName) + ".old");
                    AddFiles(System.IO.Path.GetDirectoryName(Global.gDBName), System.IO.Path.GetFileName(Global.gDBName) + ".rep");
                    AddFiles(System.IO.Path.GetDirectoryName(Global.gDBName), "*..ab8*");
                }
                AddFiles(Global.gsBackupPfad, "*..ab8*");

                AddFiles(Global.gsBackupPfad, "BanCo_Backup_*.*");

                // Unless only one user is being restored, the full and move archives are added and
                // the first row is preselected. When gRestoreOne is true, nothing is preselected.
                if (!Global.gRestoreOne)
                {
                    AddFiles(Global.gsBackupPfad, "BanCoUmzug.zip", "Umzug");
                    AddFiles(Global.gsBackupPfad, "BanCoSicherung.zip", "Komplett");
                    if (grdSich.Items.Count > 0)
                        grdSich.SelectedIndex = 0;
                }


                // DataGrid has no public sort call, so its non-public PerformSort is invoked
                // through reflection on the second column. Each call advances that column's sort
                // direction, so the two calls together settle it one step past the first. Any
                // failure here, such as the method not being found, ends in the empty catch.
                System.Reflection.MethodInfo getMethod = typeof(DataGrid).GetMethod("PerformSort", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                getMethod.Invoke(grdSich, new[] { grdSich.Columns[1] });

                getMethod.Invoke(grdSich, new[] { grdSich.Columns[1] });

            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills grdSich with SQL Server backups. With a server backup path, names are listed by
        /// prefix and Path holds the full name, so GetBackupType passes it through as gDateiname
        /// unchanged. Without a path, the text box's folder is scanned for this user's .bak files.
        /// </summary>
        private void LeseSQLDateien()
        {
            try
            {
                grdSich.Items.Clear();
                // Restore layouts may run this before gDBSQLServer is set, so it is pointed at gDB
                // here.
                if (Global.gDBSQLServer == null)
                {
                    Global.gDBSQLServer = new Db.Connection();
                    Global.gDBSQLServer = Global.gDB;
                }
                string sPath = clsSQLServer.GetBackupPath();
                Global.gfrmBackup.f.ShowProgress("LeseSQLDateien: Backuppfad: " + sPath);
                if (!String.IsNullOrEmpty(sPath))
                {
                    sPath = sPath.Substring(0, sPath.Length - 1);

                    List<string> vFiles;
                    vFiles = clsSQLServer.GetSQLServerBackups("BANCO_BACKUP_MANUELL_");
                    foreach(string sFile in vFiles)
                    {
                        AutoRestore sAutoRestore = new AutoRestore();
                        sAutoRestore.File = System.IO.Path.GetFileName(sFile);
                        // The date shown comes from the backup's name through GetDateTimeFromName,
                        // not from file times.
                        sAutoRestore.FileDateTime = Global.GetDateTimeFromName(sFile);
                        sAutoRestore.Path = sFile;
                        sAutoRestore.Art = "Man. Sicherung";

                        grdSich.Items.Add(sAutoRestore);
                    }
                    vFiles = clsSQLServer.GetSQLServerBackups("BANCO_BACKUP_AUTO_");
                    foreach (string sFile in vFiles)
                    {
                        AutoRestore sAutoRestore = new AutoRestore();
                        sAutoRestore.File = System.IO.Path.GetFileName(sFile);
                        sAutoRestore.FileDateTime = Global.GetDateTimeFromName(sFile);
                        sAutoRestore.Path = sFile;
                        sAutoRestore.Art = "Auto Sicherung";

                        grdSich.Items.Add(sAutoRestore);
                    }
                    // Decrypt backups are listed under the same "Auto Sicherung" type text as
                    // automatic ones.
                    vFiles = clsSQLServer.GetSQLServerBackups("BANCO_BACKUP_DECRYPT_");
                    foreach (string sFile in vFiles)
                    {
                        AutoRestore sAutoRestore = new AutoRestore();
                        sAutoRestore.File = System.IO.Path.GetFileName(sFile);
                        sAutoRestore.FileDateTime = Global.GetDateTimeFromName(sFile);
                        sAutoRestore.Path = sFile;
                        sAutoRestore.Art = "Auto Sicherung";

                        grdSich.Items.Add(sAutoRestore);
                    }
                }
                else
                {
                    Global.gfrmBackup.f.ShowProgress("LeseSQLDateien: Backuppfad: Leer");
                    // Patterns include the user name, for example "BANCO_BACKUP_MANUELL_u1_*.bak"
                    // for user u1. Other users' backups in the same folder are not listed.
                    sPath = txtDatei.Text;
                    AddFiles(sPath, "BANCO_BACKUP_MANUELL_" + Global.gUserName + "_*.bak", "Man. Sicherung" );
                    AddFiles(sPath, "BANCO_BACKUP_AUTO_" + Global.gUserName + "_*.bak", "Auto Sicherung");
                    AddFiles(sPath, "BANCO_BACKUP_DECRYPT_" + Global.gUserName + "_*.bak", "Auto Sicherung");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds one grid row for each file in sPath that matches sPattern, with sArt as the type
        /// text. A missing folder or an invalid pattern makes GetFiles throw, and the catch then
        /// adds nothing.
        /// </summary>
        private void AddFiles(string sPath, string sPattern, string sArt = "Datenbank")
        {
            try
            {
                foreach (string sFile in System.IO.Directory.GetFiles(sPath, sPattern))
                {
                    // Files whose full path contains "-shm" or "-wal" are skipped, so only the
                    // main files of a match appear.
                    if (sFile.IndexOf("-shm") > 0)
                    {
                        continue;
                    }
                    if (sFile.IndexOf("-wal") > 0)
                    {
                        continue;
                    }
                    AutoRestore sAutoRestore = new AutoRestore();
                    sAutoRestore.File = System.IO.Path.GetFileName(sFile);
                    sAutoRestore.FileDateTime = System.IO.File.GetLastWriteTime(sFile);
                    // Path holds the folder, not the full file name. GetBackupType joins the two
                    // with a backslash.
                    sAutoRestore.Path = sPath;
                    sAutoRestore.Art = sArt;

                    grdSich.Items.Add(sAutoRestore);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Before a move restore, asks whether users already in the local user database should be
        /// kept. gbNeueUserDatDB becomes true when they are to be replaced, and it is left
        /// untouched when there are no users.
        /// </summary>
        private void CheckUserDB()
        {
            try
            {
                Global.OpenUserDB(Global.gsPathAppData + @"Userdat8.udb");
                if (Global.gUserDB != null)
                {
                    Db.RecordSet rstUsr = new Db.RecordSet("SELECT * FROM UserDaten ORDER BY UserId", Global.gUserDB);

                    if (rstUsr.RecordCount > 0)
                    {
                        if (MessageBox.Show("Sie haben Benutzer in MIBELIX-BanCo bereits angelegt. Möchten Sie diese Benutzer behalten?", "Sicherung wiederherstellen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            Global.gbNeueUserDatDB = false;
                        }
                        else
                            Global.gbNeueUserDatDB = true;
                    }
                    // Both handles are closed before the restore target paths are recorded from
                    // the current app data, common data and database folders.
                    rstUsr.Close();
                    Global.gUserDB.Close();
                    Global.gsPathAppData_Restore = Global.gsPathAppData;
                    Global.gsPathCommonData_Restore = Global.gsPathCommonData;
                    // The database folder plus a trailing backslash, for example
                    // "C:\Daten\banco.db" gives "C:\Daten\".
                    Global.gsPathDB_Restore = System.IO.Path.GetDirectoryName(Global.gDBName) + "\\";
                }
            }
            catch 
            {
                Global.gUserDB.Close();
            }
        }
    }
    /// <summary>
    /// A single line of text as a list item. ToString returns Text, so controls that show items
    /// through ToString display that text.
    /// </summary>
    public class ListRow
    {
        public string Text { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
