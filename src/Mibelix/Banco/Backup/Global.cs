using System;
using System.IO;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Gemeinsame Werte des Datensicherungs-Assistenten
    /// </summary>
    public static class Global
    {
        public static eModus gModus = eModus.None;
        // Fenster (WPF) in einer eigenen Klasse: so lädt Global auch ohne WPF (Tests unter Mono)
        private static class Fenster { public static object frm, prg; }
        public static MibelixBackup gfrmBackup { get { return (MibelixBackup)Fenster.frm; } set { Fenster.frm = value; } }
        public static MibelixProgress gProgress { get { return (MibelixProgress)Fenster.prg; } set { Fenster.prg = value; } }

        public static Connection gDB;            // Datenbank des Benutzers
        public static Connection gUserDB;        // Userdat8.udb
        public static Connection gDBSQLServer;
        public static string gDBName = "";       // Pfad der Datenbank
        public static string gDateiname = "";    // Sicherungsdatei bzw. -verzeichnis
        public static string gUserName = "";
        public static int gUserID = 0;
        public static string gPassword = "";
        public static bool gbIsSQLite = true;
        public static bool gMultiBenutzer = false;
        public static bool bOpenDB = false;      // DB wurde für die Sicherung geschlossen

        public static bool gSaveAllData = false;
        public static bool gSaveAllUsers = false;
        public static bool gRestoreOne = false;
        public static bool gbNeueUserDatDB = false;
        public static bool gOption1 = false;     // komprimieren / Datensicherungen mitsichern
        public static bool gOption2 = false;     // unkomprimierte entfernen / Archive mitsichern

        public static int gResult = 0;           // 0 = abgebrochen, 1 = OK, 2 = Programm neu starten
        public static string gsInfo = "";
        public static string gDefaultExtension = "";
        public static string gFilter = "";

        public static string gsBackupPfad = "";
        public static string gsPathAppData = "";
        public static string gsPathCommonData = "";
        public static string gsRootPath = "";
        public static string gsPathAppData_Restore = "";
        public static string gsPathCommonData_Restore = "";
        public static string gsPathDB_Restore = "";

        /// <summary>
        /// Relativer Pfad (z. B. "..\Daten\x.alfdb8") wird vom Programmverzeichnis aus aufgelöst
        /// </summary>
        public static string GetFullPath(string sPath)
        {
            if (string.IsNullOrEmpty(sPath) || Path.IsPathRooted(sPath)) return sPath;
            return Path.GetFullPath(Path.Combine(gsRootPath, sPath));
        }

        public static void OpenUserDB(string sFile)
        {
            gUserDB = File.Exists(sFile) ? clsSecure.OpenUserDb(sFile) : null;
        }

        /// <summary>
        /// Zeitpunkt aus einem Sicherungsnamen "..._yyyyMMdd_HHmmss[.bak]"
        /// </summary>
        public static DateTime GetDateTimeFromName(string sName)
        {
            string[] s = Path.GetFileNameWithoutExtension(sName).Split('_');
            DateTime dt;
            if (s.Length > 1 && DateTime.TryParseExact(s[s.Length - 2] + s[s.Length - 1], "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out dt))
                return dt;
            return DateTime.MinValue;
        }

        /// <summary>
        /// Sicherungsnamen auf dem SQL-Server: Leerzeichen zu '_', Punkte entfernt
        /// </summary>
        public static string CheckSQLServerBackupName(string sName)
        {
            return sName.Replace(" ", "_").Replace(".", "");
        }

        public static bool IsNameOK(string sName)
        {
            foreach (char c in sName)
                if (!char.IsLetterOrDigit(c) && c != '_' && c != '-') return false;
            return true;
        }

        /// <summary>
        /// Passwort der Datenbank (Optionen.Passwort)
        /// </summary>
        public static void GetPassword()
        {
            gPassword = "";
            if (gDB == null || gDB.State() != 1) return;
            RecordSet rs = new RecordSet("SELECT Passwort FROM Optionen", gDB);
            if (!rs.EOF) gPassword = rs.GetValue("Passwort");
            rs.Close();
        }

        // Die Fenster werden nur in diesen Funktionen berührt, so läuft die Sicherung auch dort, wo WPF fehlt (Tests unter Mono)
        public static void ShowProgress(string sText)
        {
            if (Fenster.frm != null) gfrmBackup.f.ShowProgress(sText);
        }

        public static bool IsProgress() { return Fenster.prg != null; }

        public static void SetProgress(int iPcnt, string sText)
        {
            if (gProgress == null) return;
            gProgress.Progress = iPcnt;
            gProgress.Text = sText + iPcnt + " %";
        }
    }

    /// <summary>
    /// Ein Benutzer aus Userdat8.udb (Liste der Seite Benutzer)
    /// </summary>
    public class clsBenutzer
    {
        public int ID { get; set; }
        public string Benutzer { get; set; }
        public string INIFile { get; set; }
        public string Path { get; set; }
        public bool Auswahl { get; set; }
    }

    /// <summary>
    /// Eine gefundene Datensicherung (Liste der Seite Datei)
    /// </summary>
    public class AutoRestore
    {
        public string File { get; set; }
        public DateTime FileDateTime { get; set; }
        public string Path { get; set; }
        public string Art { get; set; }
    }

    public static class BanCoKonstanten
    {
        public const string ARCHIV_EXTENSION = ".aba8";
        public const string ARCHIV_BACKUP_EXTENSION = ".aba8.ab8";
    }
}
