/*
 * Runs backup-device work on the SQL Server reached through Global.gDBSQLServer. It checks for
 * other sessions, reads the default backup folder and builds the BACKUP command for a device. It
 * also lists, tests and drops devices in sys.backup_devices. Each query opens a RecordSet, reads
 * it and closes it before returning, so no reader stays open between calls.
 */
using System.Collections.Generic;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Datensicherung auf dem SQL-Server (Sicherungsmedien = backup devices) über Global.gDBSQLServer
    /// </summary>
    public static class clsSQLServer
    {
        /// <summary>
        /// Weitere Verbindungen (außer der eigenen) zur Datenbank offen?
        /// </summary>
        public static bool CheckOpenConnections()
        {
            // Counts the sessions on the current database apart from this connection's own spid;
            // an empty result counts as none.
            RecordSet rs = new RecordSet("SELECT COUNT(*) AS Anzahl FROM sys.sysprocesses WHERE dbid = DB_ID() AND spid <> @@SPID", Global.gDBSQLServer);
            bool bRet = !rs.EOF && rs.GetLong("Anzahl") > 0;
            rs.Close();
            return bRet;
        }

        /// <summary>
        /// Standard-Sicherungsverzeichnis des Servers, mit abschließendem '\'; "" wenn unbekannt
        /// </summary>
        public static string GetBackupPath()
        {
            RecordSet rs = new RecordSet("SELECT CAST(SERVERPROPERTY('InstanceDefaultBackupPath') AS nvarchar(4000)) AS Pfad", Global.gDBSQLServer);
            string s = rs.EOF ? "" : rs.GetValue("Pfad");
            rs.Close();
            // The trailing backslash lets callers append a file name directly; an unknown path
            // stays "".
            if (s != "" && !s.EndsWith("\\")) s += "\\";
            return s;
        }

        public static string GetBackupCommand(string sDataBase, string sDevice)
        {
            // A missing database or device name yields an empty command rather than an exception.
            if (string.IsNullOrEmpty(sDataBase) || string.IsNullOrEmpty(sDevice)) return "";
            // Doubling "]" keeps bracket quoting intact, e.g. device "a]b" becomes [a]]b]; WITH
            // INIT overwrites any earlier backup sets on the device.
            return "BACKUP DATABASE [" + sDataBase.Replace("]", "]]") + "] TO [" + sDevice.Replace("]", "]]") + "] WITH INIT";
        }

        /// <summary>
        /// Sicherungsmedien, deren Name mit sPrefix beginnt, die neuesten zuerst
        /// </summary>
        public static List<string> GetSQLServerBackups(string sPrefix)
        {
            List<string> l = new List<string>();
            // LIKE wildcards in the prefix are bracket-escaped so they match literally, e.g.
            // "Bk_1" becomes "Bk[_]1%"; descending name order gives newest first only when names
            // sort by date.
            RecordSet rs = new RecordSet("SELECT name FROM sys.backup_devices WHERE name LIKE @p0 ORDER BY name DESC", Global.gDBSQLServer, sPrefix.Replace("[", "[[]").Replace("_", "[_]").Replace("%", "[%]") + "%");
            while (!rs.EOF)
            {
                l.Add(rs.GetValue("name"));
                rs.MoveNext();
            }
            rs.Close();
            return l;
        }

        public static void DeleteSQLServerBackup(string sName)
        {
            // The 'delfile' option also deletes the device's physical file, not just its
            // registration.
            Global.gDBSQLServer.Execute("EXEC sp_dropdevice @p0, 'delfile'", sName);
        }

        public static bool BackupAlreadyExists(string sName)
        {
            RecordSet rs = new RecordSet("SELECT name FROM sys.backup_devices WHERE name = @p0", Global.gDBSQLServer, sName);
            bool bRet = !rs.EOF;
            rs.Close();
            return bRet;
        }
    }
}
