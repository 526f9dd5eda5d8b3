/*
 * Puts backups back in place. RestoreSingleDB replaces one database file and hands SQL Server
 * connections to RestoreSQLServer. RestoreAllUsers unpacks a full archive into the shared data,
 * user data and database directories, with Kopieren doing the recursive copies. Both public
 * methods close the open database first and set bOpenDB so the window's DB property can reopen it.
 * All three catch exceptions into Global.gsInfo and return false, and on success they set gResult
 * to 1, or to 2 after a full restore.
 */
using System;
using System.IO;
using Mibelix.Banco.Db;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Wiederherstellen der Sicherungen von Backup (Datenbank bzw. BanCoSicherung.zip / BanCoUmzug.zip)
    /// </summary>
    public static class Restore
    {
        /// <summary>
        /// Ersetzt die Datenbank gDBName durch die Sicherung gDateiname (.ab8, .ab8.zip, .bk*, .old …).
        /// Die bisherige Datenbank bleibt als "&lt;db&gt;.old" erhalten und kommt zurück, wenn sich die Sicherung nicht öffnen lässt.
        /// </summary>
        public static bool RestoreSingleDB()
        {
            if (!Global.gbIsSQLite) return RestoreSQLServer();
            string sQuelle = Global.gDateiname;
            string sTemp = null;
            try
            {
                if (Global.gDB != null) { Global.gDB.Close(); Global.bOpenDB = true; }
                if (sQuelle.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    // A zip backup is unpacked into a fresh temp folder and must hold exactly one
                    // file, which becomes the source; anything else raises an error that ends up
                    // in gsInfo.
                    sTemp = Path.Combine(Path.GetTempPath(), "BanCoRestore_" + Guid.NewGuid().ToString("N"));
                    Zippen.UnZip(sQuelle, sTemp);
                    string[] f = Directory.GetFiles(sTemp, "*", SearchOption.AllDirectories);
                    if (f.Length != 1) throw new InvalidDataException("Die Sicherung enthält nicht genau eine Datenbank: " + sQuelle);
                    sQuelle = f[0];
                }
                string sAlt = Global.gDBName + ".old";
                // The current database is kept as "<db>.old" unless the source is that very file,
                // since copying over it would destroy the backup before it is read. For example,
                // restoring "x.alfdb8.old" into "x.alfdb8" makes no copy, and a failed open then
                // has no rollback.
                bool bAlt = File.Exists(Global.gDBName) && Path.GetFullPath(sQuelle) != Path.GetFullPath(sAlt);
                if (bAlt) File.Copy(Global.gDBName, sAlt, true);
                File.Copy(sQuelle, Global.gDBName, true);

                Global.gDB = clsSecure.OpenConnection(Global.gDBName);
                // State 1 means the connection is open. Otherwise the message names the chosen
                // backup, not the unpacked temp file, and the old file is copied back and
                // reopened.
                if (Global.gDB.State() != 1)
                {
                    Global.gsInfo = "Die Sicherung " + Global.gDateiname + " kann nicht geöffnet werden. " + Global.gDB.LastError;
                    if (bAlt)
                    {
                        File.Copy(sAlt, Global.gDBName, true);
                        Global.gDB = clsSecure.OpenConnection(Global.gDBName);
                    }
                    return false;
                }
                Global.gResult = 1;
                return true;
            }
            catch (Exception ex)
            {
                Global.gsInfo = ex.Message;
                return false;
            }
            finally
            {
                if (sTemp != null && Directory.Exists(sTemp)) Directory.Delete(sTemp, true);
            }
        }

        /// <summary>
        /// SQL-Server: Sicherungsmedium (bzw. .bak-Datei) gDateiname in die Datenbank der Verbindung zurückspielen
        /// (über master, die Datenbank dafür kurz im Einzelbenutzermodus)
        /// </summary>
        private static bool RestoreSQLServer()
        {
            try
            {
                // The name goes inside square brackets, so a closing bracket in it is doubled. A
                // ".bak" name is read as a disk file and any other as a backup device; the name
                // itself is passed to Execute as the value for @p0.
                string sDB = Global.gDB.SQLDBName().Replace("]", "]]");
                string sVon = Global.gDateiname.EndsWith(".bak", StringComparison.OrdinalIgnoreCase) ? "DISK = @p0" : "@p0";
                // USE ohne Parameter (eigener Stapel), damit die Verbindung danach wirklich auf master steht
                Global.gDB.Execute("USE master");
                // Single-user mode with immediate rollback of other sessions lets RESTORE replace
                // the database; the same batch then sets multi-user mode again.
                Global.gDB.Execute("ALTER DATABASE [" + sDB + "] SET SINGLE_USER WITH ROLLBACK IMMEDIATE; RESTORE DATABASE [" + sDB + "] FROM " + sVon + " WITH REPLACE; ALTER DATABASE [" + sDB + "] SET MULTI_USER;", Global.gDateiname);
                Global.gDB.Close();
                // The old connection stood on master, so a new one is opened on the database path.
                Global.gDB = new Connection(Global.gDBName, "");
                if (Global.gDB.State() != 1) { Global.gsInfo = Global.gDB.LastError; return false; }
                Global.gResult = 1;
                return true;
            }
            catch (Exception ex)
            {
                Global.gsInfo = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Spielt eine Komplettsicherung zurück: Allgemein → gemeinsame Daten, Aktuell → Daten des Windows-Benutzers,
        /// je Benutzer Option → Daten des Windows-Benutzers, DB → Datenbankverzeichnis, Auszug/DatenSich/Archiv daneben.
        /// Ergebnis 2: das Programm muss neu gestartet werden.
        /// </summary>
        public static bool RestoreAllUsers()
        {
            string sTemp = Path.Combine(Path.GetTempPath(), "BanCoRestore_" + Guid.NewGuid().ToString("N"));
            // A non-empty _Restore path overrides the current one; without a database target, the
            // databases go to the AppData directory.
            string sAppData = Global.gsPathAppData_Restore != "" ? Global.gsPathAppData_Restore : Global.gsPathAppData;
            string sCommon = Global.gsPathCommonData_Restore != "" ? Global.gsPathCommonData_Restore : Global.gsPathCommonData;
            string sDBPfad = Global.gsPathDB_Restore != "" ? Global.gsPathDB_Restore : sAppData;
            try
            {
                if (Global.gDB != null) { Global.gDB.Close(); Global.bOpenDB = true; }
                Zippen.UnZip(Global.gDateiname, sTemp);
                Kopieren(Path.Combine(sTemp, "Allgemein"), sCommon);

                // Die Benutzerliste der Sicherung ersetzt die vorhandene nur, wenn das so gewählt ist oder es keine gibt.
                string sUserDat = Path.Combine(sAppData, "Userdat8.udb");
                // Unless gbNeueUserDatDB is set or no user list exists yet, the archive's
                // Userdat8.udb is deleted from the temp folder before the copy, so the existing
                // user list survives.
                bool bNeueUser = Global.gbNeueUserDatDB || !File.Exists(sUserDat);
                string sUserDatSich = Path.Combine(sTemp, "Aktuell", "Userdat8.udb");
                if (!bNeueUser && File.Exists(sUserDatSich)) File.Delete(sUserDatSich);
                Kopieren(Path.Combine(sTemp, "Aktuell"), sAppData);

                Connection dbUser = clsSecure.OpenUserDb(sUserDat);
                RecordSet rs = new RecordSet("SELECT * FROM UserDaten", dbUser);
                // Every folder other than Allgemein and Aktuell is one user; "~" in its name
                // stands for a space in the user name.
                foreach (string sDir in Directory.GetDirectories(sTemp))
                {
                    string sName = Path.GetFileName(sDir);
                    if (sName == "Allgemein" || sName == "Aktuell") continue;
                    string sBenutzer = sName.Replace("~", " ");
                    Kopieren(Path.Combine(sDir, "Option"), sAppData);
                    // Each database file is copied into the database directory, and a user found
                    // by Name gets its Pfad set to the copy. With several files, the last one
                    // copied is kept.
                    foreach (string sDb in Directory.Exists(Path.Combine(sDir, "DB")) ? Directory.GetFiles(Path.Combine(sDir, "DB")) : new string[0])
                    {
                        string sZiel = Path.Combine(sDBPfad, Path.GetFileName(sDb));
                        File.Copy(sDb, sZiel, true);
                        // Pfad in der Benutzerliste auf den neuen Ort setzen
                        if (rs.Find("Name", sBenutzer)) { rs.SetValue("Pfad", sZiel); rs.Update(); }
                    }
                    foreach (string sSub in new[] { "Auszug", "DatenSich", "Archiv" })
                        Kopieren(Path.Combine(sDir, sSub), Path.Combine(sDBPfad, sSub));
                }
                rs.Close();
                dbUser.Close();
                Global.gResult = 2;
                return true;
            }
            catch (Exception ex)
            {
                Global.gsInfo = ex.Message;
                return false;
            }
            finally
            {
                if (Directory.Exists(sTemp)) Directory.Delete(sTemp, true);
            }
        }

        private static void Kopieren(string sVon, string sNach)
        {
            // Missing source folders are skipped; files are overwritten and subfolders are copied
            // recursively under the same names.
            if (!Directory.Exists(sVon)) return;
            Directory.CreateDirectory(sNach);
            foreach (string f in Directory.GetFiles(sVon)) File.Copy(f, Path.Combine(sNach, Path.GetFileName(f)), true);
            foreach (string d in Directory.GetDirectories(sVon)) Kopieren(d, Path.Combine(sNach, Path.GetFileName(d)));
        }
    }
}
