/*
 * Window of the backup, restore and move wizard. Each constructor runs Init, which resets the
 * shared Global state, reads the user list and settles the database connection. Outside
 * Backup_Auto mode, Init also adds the start page and the pages after it; in Backup_Auto mode the
 * single-argument constructor runs AutoBackup at once, without the wizard. The five pages are
 * fields, so SetBackup can rebuild the page list from the same instances, and pages, Backup and
 * Restore share their data through Global.
 */
using System;
using System.IO;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Assistent Datensicherung / Wiederherstellung / Rechner-Umzug
    /// </summary>
    public partial class MibelixBackup : Window
    {
        public Start s = new Start();
        public Benutzer b = new Benutzer();
        public Datei d = new Datei();
        public Vorschau v = new Vorschau();
        public Fortschritt f = new Fortschritt();

        /// <summary>
        /// Automatische Sicherung (Auto, SQLConvert) läuft ohne Dialog; sonst Assistent für die Datenbank des aktuellen Benutzers
        /// </summary>
        public MibelixBackup(eModus modus)
        {
            InitializeComponent();
            Connection db = null;
            Init(modus, ref db, "");
            if (modus == eModus.Backup_Auto) AutoBackup();
        }

        /// <summary>
        /// The caller's connection becomes Global.gDB; if it is null and the current user's
        /// database is known, Init opens one and hands it back through the ref argument.
        /// </summary>
        public MibelixBackup(eModus modus, ref Connection db)
        {
            InitializeComponent();
            Init(modus, ref db, "");
        }

        /// <summary>
        /// Wiederherstellen in die (neue) Datenbank sDBFile (Login-Assistent)
        /// </summary>
        public MibelixBackup(eModus modus, string sDBFile)
        {
            // A non-empty sDBFile sets gRestoreOne and replaces the database path, and because no
            // connection is opened the run is treated as SQLite.
            InitializeComponent();
            Connection db = null;
            Init(modus, ref db, sDBFile);
        }

        /// <summary>0 = abgebrochen, 1 = ausgeführt, 2 = Programm muss neu starten</summary>
        public int Result { get { return Global.gResult; } }

        /// <summary>Die (nach Sicherung/Wiederherstellung wieder geöffnete) Datenbank</summary>
        public Connection DB
        {
            get
            {
                // Reopens only after the database was closed for the run (bOpenDB), when a path is
                // known and the connection is missing or not in State 1. The flag is then cleared,
                // so a later read returns gDB as it is.
                if (Global.bOpenDB && Global.gDBName != "" && (Global.gDB == null || Global.gDB.State() != 1))
                    Global.gDB = clsSecure.OpenConnection(Global.gDBName);
                Global.bOpenDB = false;
                return Global.gDB;
            }
        }

        private void Init(eModus modus, ref Connection db, string sDBFile)
        {
            Global.gfrmBackup = this;
            Global.gModus = modus;
            Global.gResult = 0;
            Global.gsInfo = "";
            Global.bOpenDB = false;
            Global.gSaveAllData = modus == eModus.Umzug_Backup || modus == eModus.Umzug_Restore;
            Global.gSaveAllUsers = false;
            Global.gRestoreOne = sDBFile != "";
            Global.gsRootPath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathRoot);
            Global.gsPathAppData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAppData);
            Global.gsPathCommonData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathCommonData);
            Global.gsPathAppData_Restore = Global.gsPathCommonData_Restore = Global.gsPathDB_Restore = "";
            // Automatic backups use PathBackup and manual ones PathBackupMan. A relative path is
            // resolved from the program root, and an empty one falls back to the AppData path. An
            // existing directory gets a trailing backslash because AutoBackup appends the file
            // name directly.
            Global.gsBackupPfad = Global.GetFullPath(modus == eModus.Backup_Auto ? MibelixOption.Setting.PathBackup : MibelixOption.Setting.PathBackupMan);
            if (string.IsNullOrEmpty(Global.gsBackupPfad)) Global.gsBackupPfad = Global.gsPathAppData;
            else if (Directory.Exists(Global.gsBackupPfad) && !Global.gsBackupPfad.EndsWith("\\")) Global.gsBackupPfad += "\\";

            // LeseBenutzer clears gDBName and sets it to the current user's database, so it must
            // run before the lines that open or override that path.
            LeseBenutzer();
            if (sDBFile != "") { Global.gDBName = sDBFile; db = null; }
            else if (db == null && Global.gDBName != "") db = clsSecure.OpenConnection(Global.gDBName);
            Global.gDB = db;
            if (db != null) Global.gDBName = db.DBPath();
            Global.gbIsSQLite = db == null || db.DBType == eDBType.SQLite;

            if (modus == eModus.Backup_Auto) return;
            wiz.BtnCloseClicked += (o, e) => Close();
            wiz.BtnFinishClicked += (o, e) => Close();
            wiz.AddPage("Start", s);
            s.SetTexts();
            SetBackup();
        }

        /// <summary>
        /// Benutzerliste (Userdat8.udb): aktueller Benutzer = der mit der geladenen Optionendatei
        /// </summary>
        private void LeseBenutzer()
        {
            b.grdBenutzer.Items.Clear();
            Global.gDBName = "";
            Global.OpenUserDB(Global.gsPathAppData + "Userdat8.udb");
            if (Global.gUserDB == null) return;
            string sIni = Path.GetFileName(MibelixOption.SettingsFile ?? "");
            RecordSet rs = new RecordSet("SELECT * FROM UserDaten ORDER BY UserId", Global.gUserDB);
            while (!rs.EOF)
            {
                clsBenutzer c = new clsBenutzer { ID = rs.GetLong("UserID"), Benutzer = rs.GetValue("Name"), Path = Global.GetFullPath(rs.GetValue("Pfad")), INIFile = rs.GetValue("INIDatei") };
                b.grdBenutzer.Items.Add(c);
                // The current user is the row whose INI file name matches the loaded settings
                // file, compared case-insensitively; if several rows match, the last one wins.
                if (sIni != "" && string.Equals(Path.GetFileName(c.INIFile), sIni, StringComparison.OrdinalIgnoreCase))
                {
                    Global.gUserID = c.ID;
                    Global.gUserName = c.Benutzer;
                    Global.gDBName = c.Path;
                }
                rs.MoveNext();
            }
            // More than one row marks a multi-user installation. The user database is closed
            // again, so gUserDB is null after reading.
            Global.gMultiBenutzer = rs.RecordCount > 1;
            rs.Close();
            Global.gUserDB.Close();
            Global.gUserDB = null;
        }

        /// <summary>
        /// Seiten nach der Startseite passend zu Modus und Auswahl
        /// </summary>
        public void SetBackup()
        {
            wiz.RemoveAllButFirstPage();
            // The Benutzer page appears only when all users and all data are saved together; the
            // Vorschau button reads "Wiederherstellen" in the three restore modes.
            if (Global.gSaveAllUsers && Global.gSaveAllData) wiz.AddPage("Benutzer", b);
            wiz.AddPage("Datei", d);
            wiz.AddPage("Vorschau", v, Global.gModus == eModus.Restore || Global.gModus == eModus.Restore_Start || Global.gModus == eModus.Umzug_Restore ? "_Wiederherstellen" : "_Sichern");
            wiz.AddPage("Fortschritt", f);
        }

        /// <summary>
        /// Automatische Sicherung beim Beenden: SQL-Server-Sicherung (die ältesten über BackupMax werden gelöscht) bzw. Kopie der Datenbank
        /// </summary>
        private void AutoBackup()
        {
            if (Global.gDB == null) return;
            if (!Global.gbIsSQLite)
            {
                // On SQL Server the backup name is built from the user name with spaces and dots
                // adjusted, plus today's date and time. The older automatic backups are deleted
                // before the new one is written.
                Global.gDateiname = "BANCO_BACKUP_AUTO_" + Global.CheckSQLServerBackupName(Global.gUserName) + "_";
                Backup.DeleteOldSQLServerAutoBackups(Global.gDBName);
                Backup.BackupSQLServer(Global.gDBName, Global.gDateiname + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci());
            }
            else
            {
                // The SQLite copy name carries only the day, so runs on the same day produce the
                // same name.
                Global.gDateiname = Global.gsBackupPfad + Path.GetFileName(Global.gDBName) + ".bk" + MibelixProcs.TodayHbci();
                Backup.BackupSingleDB();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            s.Close(); b.Close(); d.Close(); v.Close(); f.Close();
            // With gfrmBackup null, Global.ShowProgress no longer writes to this window.
            Global.gfrmBackup = null;
        }
    }
}
