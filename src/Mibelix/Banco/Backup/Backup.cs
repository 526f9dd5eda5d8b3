/*
 * Makes backups of the banking data in several ways: a file copy of the current database,
 * optionally zipped (BackupSingleDB), a SQL Server BACKUP through a registered dump device
 * (BackupSQLServer), a copy of every registered user's database (BackupAllDBs), or a full folder
 * of settings, statements, databases and older backups for one or all users that is zipped at the
 * end (BackupAllUsers). Private helpers copy folders recursively and pull statement folders out of
 * a database. All methods share static state: the StreamWriter sw for the Sich_Info.txt log, the
 * progress counters mAKt and mGanz, the file counter mAnz and the bIgnoreSubDirs switch, so these
 * calls must not overlap. Success is reported through Global.gResult being set to 1, and progress
 * text goes out through WriteProgress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mibelix.Banco.Db;
using System.Windows;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Static holder; every member works on the shared static fields below and on Global rather
    /// than on per-call state.
    /// </summary>
    public static class Backup
    {
        /// <summary>
        /// Log writer for Sich_Info.txt; only BackupAllUsers opens it, and WriteProgress and the
        /// helpers write to it only while it is not null.
        /// </summary>
        static StreamWriter sw = null;
        /// <summary>
        /// Current progress step; WriteProgress uses its value before incrementing it as the
        /// numerator of the percentage.
        /// </summary>
        static int mAKt = 0;
        /// <summary>
        /// Total number of progress steps and the divisor in WriteProgress; each routine that
        /// counts steps sets it before its first counting call.
        /// </summary>
        static int mGanz = 0;
        /// <summary>
        /// Running file count shared by the copy helpers and their recursion; callers reset it to 0
        /// before a copy whose count they report.
        /// </summary>
        private static int mAnz = 0;
        /// <summary>
        /// When true, CopyDirectoryFiles copies only the top folder and does not descend;
        /// BackupAllUsers sets it for archives and clears it for each user.
        /// </summary>
        static bool bIgnoreSubDirs = false;

        /// <summary>
        /// Copies the file at Global.gDBName to Global.gDateiname, overwriting it, and with
        /// gOption1 zips the copy, deleting the unzipped file when gOption2 is set and zipping
        /// worked. Success is marked by Global.gResult = 1 and the updated last-backup settings;
        /// the final return is true even after a caught error.
        /// </summary>
        public static bool BackupSingleDB()
        {
            bool bRet = false;

            // A server database in Backup or Manuell mode, when not all data is to be saved, is
            // backed up by SQL Server itself instead of by a file copy; gDateiname becomes the
            // device name and that method's result is returned.
            if (!Global.gbIsSQLite && (Global.gModus == eModus.Backup || Global.gModus == eModus.Manuell) && !Global.gSaveAllData) return BackupSQLServer(Global.gDBName, Global.gDateiname);

            try
            {
                WriteProgress("Datenbank wird kopiert", false);
                WriteProgress("Kopieren " + Global.gDBName, false);
                WriteProgress("nach " + Global.gDateiname, false);

                // The open connection is closed so the copy is taken of a closed file;
                // Global.bOpenDB is raised together with the close.
                if (Global.gDB != null)
                {
                    Global.gDB.Close();
                    Global.bOpenDB = true;
                }

                File.Copy(Global.gDBName, Global.gDateiname, true);

                // bRet stays false when Zip3 throws, so a failed compression keeps the
                // uncompressed copy and only logs the error.
                if (Global.gOption1)
                {
                    WriteProgress("Datenbank wird komprimiert", false);
                    try
                    {
                        bRet = Zippen.Zip3(Global.gDateiname + ".zip", Global.gDateiname);
                    }
                    catch (Exception ex)
                    {
                        WriteProgress("Ein Fehler ist aufgetreten" + Environment.NewLine + ex.ToString(), false);
                    }

                    if (bRet)
                    {
                        // The uncompressed file is deleted only after a successful zip, so one
                        // copy of the backup remains either way.
                        if (Global.gOption2)
                        {
                            WriteProgress("Unkomprimiertes Backup entfernen", false);
                            File.Delete(Global.gDateiname);
                        }
                    }

                    else WriteProgress(Global.gsInfo, false);
                }

                WriteProgress("Fertig", false);
                // The last manual backup day and the file it went to are stored in the global
                // options.
                MibelixOption.Setting.BackupManLast = MibelixProcs.TodayHbci();
                MibelixOption.Setting.PathBackupMan = Global.gDateiname;
                MibelixOption.GetSetting(MibelixOption.mibelixSettings.BackupManLast);
                // Reached only when the copy and any zip step ran without an uncaught exception;
                // an exception jumps to the catch and leaves gResult unchanged.
                Global.gResult = 1;
            }
            catch (Exception ex)
            {
                WriteProgress(ex.InnerException?.ToString() + Environment.NewLine + ex.ToString(), false);
            }
            return true;
        }

        /// <summary>
        /// Backs up a SQL Server database by opening a connection for sDBName, refusing when other
        /// connections exist, registering a disk dump device named sDBSichern and running the
        /// BACKUP command built by clsSQLServer. Returns false only when other connections are open
        /// or no command could be built; after a caught exception it still returns true, and
        /// success is marked by Global.gResult = 1. Most progress messages are suppressed in
        /// Backup_Auto and Backup_Decrypt modes, where errors appear as message boxes instead.
        /// </summary>
        public static bool BackupSQLServer(string sDBName, string sDBSichern)
        {
            try
            {
                // Any earlier server connection is closed before Global.gDBSQLServer is replaced
                // by one for sDBName.
                if (Global.gDBSQLServer != null) Global.gDBSQLServer.Close();
                Global.gDBSQLServer = new Connection();

                Global.gDBSQLServer = new Connection(sDBName, "");
                // The wait cursor set here is cleared on every exit path below, including both
                // early returns and the catch.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Backup_Decrypt)WriteProgress("Prüfe offene Verbindungen zu Datenbank", false);

                // Backing up while other sessions are connected is refused; the user is told to
                // close other instances and the connection is closed before returning false.
                if (clsSQLServer.CheckOpenConnections())
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    MessageBox.Show("Die Datensicherung kann nicht durgeführt werden, da andere offene Verbindungen zu der Datenbank bestehen.\n" +
                        "Bitte schließen Sie alle MIBELIX-BanCo Instanzen und versuchen Sie die Datensicherung erneut.", "BackupSQLServer");
                    Global.gDBSQLServer.Close();
                    return false;
                }

                if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Backup_Decrypt)WriteProgress("Ermitteln SQL-Server Datensicherungs-Verzeichnis", false);

                string sSQLServerBackupPath = clsSQLServer.GetBackupPath();
                WriteProgress("Backup Verzeichnis: " + sSQLServerBackupPath,false);

                if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Backup_Decrypt)WriteProgress("Device erstellen", false);

                // sp_addumpdevice registers a disk backup device whose logical name is sDBSichern
                // and whose physical file is the server backup folder plus sDBSichern plus .bak;
                // single quotes are doubled so the T-SQL literals stay intact. Example: name X'1
                // with folder C:\Bak\ gives 'C:\Bak\X''1.bak'. The folder is joined directly, so
                // the file lands inside it only if the returned path ends in a separator.
                string sSQLRet = "EXEC sp_addumpdevice 'disk', '" + sDBSichern?.Replace("'", "''") + "', '" + sSQLServerBackupPath?.Replace("'", "''") + sDBSichern?.Replace("'", "''") + ".bak'";
                WriteProgress("Backup SQL: " + sSQLRet,false);
                Global.gDBSQLServer.Execute(sSQLRet);

                if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Backup_Decrypt)WriteProgress("BACKUP Befehl ermitteln", false);
                // The database name for the BACKUP command is read back from the open connection.
                string sDataBase = Global.gDBSQLServer.SQLDBName();

                sSQLRet = clsSQLServer.GetBackupCommand(sDataBase, sDBSichern);
                WriteProgress("Backup Befehl: "+ sSQLRet,false);
                if (Global.gModus != eModus.Backup_Auto)WriteProgress(sSQLRet, false);

                // An empty command from GetBackupCommand means no backup can be built; the run
                // stops with false after telling the user.
                if (sSQLRet == "")
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    MessageBox.Show("Konnte 'BACKUP DATABASE' Befehl nicht erstellen.\r\nDB: " + sDataBase, "SQLServer Datenbank sichern");
                    Global.gDBSQLServer.Close();
                    return false;
                }

                if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Backup_Decrypt)WriteProgress("Datenbank sichern, bitte warten Sie.", false);
                // Runs the actual backup; a server error raises an exception handled by the catch
                // below.
                Global.gDBSQLServer.Execute(sSQLRet);
                if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Backup_Decrypt)WriteProgress("Datenbank sichern erfolgreich", false);

                Global.gDBSQLServer.Close();
                System.Windows.Input.Mouse.OverrideCursor = null;

                Global.gResult = 1;

                // Unlike BackupSingleDB, only the last backup day is stored here; PathBackupMan is
                // not touched.
                MibelixOption.Setting.BackupManLast = MibelixProcs.TodayHbci();
            }
            catch (Exception ex)
            {
                // Cleanup mirrors the success path: connection closed and cursor reset before the
                // error is reported.
                Global.gDBSQLServer.Close();
                System.Windows.Input.Mouse.OverrideCursor = null;

                // Outside the automatic and decrypt modes the error goes to the progress display;
                // in those two modes a message box is shown instead.
                if (Global.gModus != eModus.Backup_Auto && Global.gModus != eModus.Backup_Decrypt)
                {
                    WriteProgress("Ein Fehler ist aufgetreten", false);
                    WriteProgress(ex.InnerException?.ToString() + Environment.NewLine + ex.ToString(), false);
                }
                else
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten:\n" + ex.InnerException?.ToString() + Environment.NewLine + ex.ToString(), "SQLServer Datenbank sichern");
                }
            }
            return true;
        }


        /// <summary>
        /// Copies the database file of every user listed in the UserDaten table of Userdat8.udb
        /// next to Global.gDateiname, one file per user, optionally zipping each copy; users whose
        /// database name contains .alfsql8 also get a SQL Server backup. Each user's option file
        /// records the backup day, and the global settings are updated only when no user failed.
        /// The method returns true in every case.
        /// </summary>
        public static bool BackupAllDBs()
        {
            string sDBFrom = "";
            string sDBTo = "";
            string sUserName = "";
            string sFilename = "";
            string sExt = "";
            bool bRet = false;
            bool bOpenError = false;

            try
            {
                // When Global.gUserDB is null after this call, the loop is skipped and only Fertig
                // is reported.
                Global.OpenUserDB(Global.gsPathAppData + "Userdat8.udb");
                if (Global.gUserDB != null)
                {
                    sDBFrom = "";
                    sUserName = "";
                    // Target name pattern: folder and base name of gDateiname, an underscore, the
                    // user name without spaces, then the original extension. Example: gDateiname
                    // D:\Sich\Banco.ab8 and user Team A give D:\Sich\Banco_TeamA.ab8.
                    sFilename = Path.GetDirectoryName(Global.gDateiname) + "\\" + Path.GetFileNameWithoutExtension(Global.gDateiname) + "_";
                    sExt = Path.GetExtension(Global.gDateiname);
                    sDBTo = "";
                    MibelixSerializer cls = new MibelixSerializer();
                    Global.gProgress = new Banco.Option.MibelixProgress("Datensicherung", "Fortschritt");
                    Global.gProgress.MinWidth = Global.gfrmBackup.Width - 200;
                    Global.gProgress.Show();
                    // Users are read in UserId order, so progress steps and target files follow
                    // that order.
                    RecordSet rs = new RecordSet("SELECT * FROM UserDaten ORDER BY UserId", Global.gUserDB);

                    rs.MoveFirst();
                    mAKt = 1;
                    // mGanz is the row count and only the Benutzer line advances progress, so with
                    // 4 users the bar shows 25, 50, 75 and 100 percent; a user whose file is
                    // missing does not advance it.
                    mGanz = rs.RecordCount;
                    while (!rs.EOF)
                    {
                        sDBFrom = rs.GetValue("Pfad");
                        sUserName = rs.GetValue("Name");
                        if (File.Exists(sDBFrom))
                        {
                            try
                            {
                                // The serializer is loaded from the user's own option file so the
                                // backup day can be written into it at the end of this iteration.
                                cls = new MibelixSerializer(rs.GetValue("INIDatei"));
                                sDBTo = sFilename + sUserName.Replace(" ", "") + sExt;
                                WriteProgress("Benutzer: " + sUserName);
                                WriteProgress("Datenbank wird kopiert", false, false);
                                WriteProgress("Kopieren " + sDBFrom, false, false);
                                WriteProgress("nach " + sDBTo, false, false);

                                // overwrite is false, so an existing target file throws; the inner
                                // catch then shows the error, marks bOpenError and the user's backup
                                // date is not updated.
                                File.Copy(sDBFrom, sDBTo, false);

                                // A database name containing .alfsql8 after its first character is
                                // treated as a server database: after the file copy a SQL Server
                                // backup is made with a device name built from the sanitized user
                                // name plus the current day and time, and the zip step is skipped.
                                if (sDBFrom.IndexOf(".alfsql8") > 0)
                                {
                                    sUserName = sUserName.Replace(" ", "_");
                                    sUserName = sUserName.Replace(".", "");
                                    BackupSQLServer(sDBFrom, "BANCO_BACKUP_MANUELL_" + sUserName.Replace(" ", "_").Replace(".", "") + "_" + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci());
                                }
                                else
                                {
                                    if (Global.gOption1)
                                    {
                                        WriteProgress("Datenbank wird komprimiert", false, false);
                                        try
                                        {
                                            // AddFileToZip is tried first; when it returns false
                                            // or throws, Zip2 is used as a fallback on the same
                                            // target.
                                            bRet = Zippen.AddFileToZip(sDBTo + ".zip", sDBTo);
                                            if (!bRet)
                                            {
                                                WriteProgress("Datenbank wird komprimiert 2", false, false);
                                                bRet = Zippen.Zip2(sDBTo + ".zip", sDBTo);

                                            }
                                        }
                                        catch
                                        {
                                            bRet = Zippen.Zip2(sDBTo + ".zip", sDBTo);

                                        }

                                        // As in BackupSingleDB, the uncompressed copy is deleted
                                        // only after a successful zip and with gOption2 set.
                                        if (bRet)
                                        {
                                            if (Global.gOption2)
                                            {
                                                WriteProgress("Unkomprimiertes Backup entfernen", false, false);
                                                File.Delete(sDBTo);
                                            }
                                        }

                                        else WriteProgress(Global.gsInfo, false);
                                    }

                                }
                                WriteProgress("", false);
                                // Reached only when the copy and the steps above did not throw;
                                // the user's option file is rewritten with the new backup day.
                                cls.CurUser.Option.Setting.BackupManLast = MibelixProcs.TodayHbci();
                                cls.Write();
                            }
                            catch (Exception ex)
                            {
                                // A failure for one user is logged and the loop continues with the
                                // next user; the flag only blocks the global settings update after
                                // the loop.
                                bOpenError = true;
                                WriteProgress("Ein Fehler ist aufgetreten" + Environment.NewLine + ex.Message, false);
                            }
                        }
                        else
                        {
                            WriteProgress("Benutzer: " + sUserName, false);
                            WriteProgress("Konnte Datenbankdatei '" + sDBFrom + "' nicht finden", false);
                            WriteProgress("", false);
                        }
                        rs.MoveNext();
                    }
                    Global.gUserDB.Close();
                }

                WriteProgress("Fertig", false);

                // The global last-backup date and path are only set, and the backup only counts
                // as done, when every user was copied without an error.
                if (!bOpenError)
                {
                    MibelixOption.Setting.BackupManLast = MibelixProcs.TodayHbci();
                    MibelixOption.Setting.PathBackupMan = Global.gDateiname;
                    Global.gResult = 1;
                }

            }
            catch (Exception ex)
            {
                WriteProgress(ex.InnerException?.ToString() + Environment.NewLine + ex.ToString(), true);
            }

            // The progress window is closed after success and after a caught exception alike.
            if (Global.gProgress != null)
            {
                Global.gProgress.Close();
                Global.gProgress = null;
            }

            return true;
        }

        /// <summary>
        /// Builds a backup folder named BanCoSicherung, or BanCoUmzug in Umzug_Backup mode, fills
        /// it with the common and current Windows user settings, a fresh user table and, for each
        /// selected user, the option file, statements, database, earlier backups and archives, then
        /// zips it and deletes the folder when zipping succeeded. Sich_Info.txt in the folder logs
        /// every step. Returns false when the folder check is cancelled or fails or zipping throws;
        /// otherwise true, with success marked by Global.gResult = 1.
        /// </summary>
        public static bool BackupAllUsers()
        {
            string sBackupDir = "";
            string sBackupID = "";
            string sDir = "";
            string sDirFile = "";
            int nCount = 0;
            // Reset because the flag is static and may still be true from the archive step of an
            // earlier run.
            bIgnoreSubDirs = false;

            try
            {
                string sFrom = "";

                MibelixSerializer cls = new MibelixSerializer();
                // The folder name is appended directly to the full path: D:\Sich\ gives
                // D:\Sich\BanCoSicherung\, while D:\Sich gives D:\SichBanCoSicherung\.
                string sMyPath = Path.GetFullPath(Global.gDateiname);
                if (Global.gModus == eModus.Umzug_Backup)
                {
                    sBackupDir = sMyPath + "BanCoUmzug\\";
                    sBackupID = sMyPath + "BanCoUmzug.zip";
                }
                else
                {
                    sBackupDir = sMyPath + "BanCoSicherung\\";
                    sBackupID = sMyPath + "BanCoSicherung.zip";
                }
                
                // CheckBackupPath may switch sBackupDir to a time-stamped folder, which is why it
                // is passed by reference; the zip name sBackupID keeps the original name.
                if (!CheckBackupPath(ref sBackupDir)) return false;

                mAKt = 1;
                mGanz = 12;

                Global.gProgress = new Banco.Option.MibelixProgress("Datensicherung", "Fortschritt");
                Global.gProgress.MinWidth = Global.gfrmBackup.Width - 200;
                Global.gProgress.Show();

                // Progress total: 12 steps when only the current user's data is saved, otherwise
                // ten per grid user plus two for the common folders. Example: 3 users give 32
                // steps, and the first general step shows 1*100/32 = 3 percent. When gOption1 or
                // gOption2 is off, the loop adds the three or one skipped steps to mAKt so the bar
                // still reaches its total.
                if (!Global.gSaveAllUsers && Global.gSaveAllData)
                    mGanz = 12;
                else
                    mGanz = (Global.gfrmBackup.b.grdBenutzer.Items.Count * 10) + 2;

                // The log is created inside the backup folder, so it ends up in the zip; it is
                // closed before zipping below.
                sw = new StreamWriter(sBackupDir + "Sich_Info.txt");
                sw.WriteLine("Verzeichnis: " + sBackupDir);
                sw.WriteLine("Sicherung Stand: " + string.Format("{0:dd.MM.yyyy hh:mm:ss}", DateTime.Now));
               
                WriteProgress("Allgemeine Einstellungen");
                // Copies the common data folder recursively, skipping files whose extension is in
                // the list; statements, databases and backups are taken per user further down.
                CopyDirectoryFiles(Global.gsPathCommonData, sBackupDir + "Allgemein\\", "*.*", "exe|alfdb7|alfdb8|zip|sta|pdf|aba8|bk|png|jpg");

                WriteProgress("Einstellungen des aktuellen Windows Benutzers");
                CopyDirectoryFiles(Global.gsPathAppData, sBackupDir + "Aktuell\\", "*.*", "exe|alfdb7|alfdb8|zip|sta|pdf|aba8|bk|bpd|png|jpg");

                // The user table copied from the application data folder is replaced by a fresh
                // template from FixData, and that copy becomes Global.gUserDB, so
                // InsertUserToUserDB fills it with exactly the users saved in this run.
                File.Delete(sBackupDir + "Aktuell\\Userdat8.udb");
                File.Copy(Global.gsRootPath + "FixData\\Userdat8.new", sBackupDir + "Aktuell\\Userdat8.udb");

                Global.OpenUserDB(sBackupDir + "Aktuell\\Userdat8.udb");

                MibelixPaths pAc = new MibelixPaths();

                foreach (clsBenutzer c in Global.gfrmBackup.b.grdBenutzer.Items)
                {
                    // With gSaveAllData set but gSaveAllUsers not, only the user with
                    // Global.gUserID is saved, matching the 12-step total set above.
                    if (!Global.gSaveAllUsers && Global.gSaveAllData && c.ID != Global.gUserID) continue;

                    // Cleared for each user because the archive step of the previous user sets it.
                    bIgnoreSubDirs = false;

                    //Daten zu  Userdaten einfügen
                    InsertUserToUserDB(sBackupDir, c);

                    c.INIFile = Global.GetFullPath(c.INIFile);

                    cls = new MibelixSerializer(c.INIFile);
                    WriteProgress(Environment.NewLine + "Daten des Benutzers '" + c.Benutzer + "'");
                    
                    //Optionenverzeichnis einrichten
                    sDir = sBackupDir + c.Benutzer.Replace(" ", "~") + "\\";
                    Directory.CreateDirectory(sDir);
                    sDirFile = sDir + "Option\\";
                    if (!Directory.Exists(sDirFile)) Directory.CreateDirectory(sDirFile);

                    //Optionendatei sichern
                    if (File.Exists(c.INIFile))
                    {
                        File.Copy(c.INIFile, sDirFile + Path.GetFileName(c.INIFile));
                        WriteProgress(" - Die Optionendatei " + c.INIFile);
                    }
                    else
                        sw.WriteLine("Die Datei >" + c.INIFile + "< existiert nicht");

                    //Kontoauszüge
                    sFrom = Global.GetFullPath(cls.CurUser.Option.Setting.PdfPath);
                    // The statement folder comes from the user's PdfPath option; it is copied with
                    // its subfolders, counting only .sta files here.
                    if (!string.IsNullOrEmpty(sFrom))
                    {
                        sDirFile = sDir + "Auszug\\";
                        if (!Directory.Exists(sDirFile)) Directory.CreateDirectory(sDirFile);

                        mAnz = 0;
                        nCount = CopyDirectoryFiles(sFrom, sDirFile, "*.sta","");
                        WriteProgress(" - " + nCount.ToString() + " Kontoauszüge in MT940 Format");
                    }
                    else
                    {
                        sw.WriteLine("Keine Auszugpfad gefunden");
                    }


                    // PDF statements are counted separately after resetting mAnz; with no
                    // statement path sFrom is empty, no such folder exists and 0 is returned.
                    mAnz = 0;
                    nCount = CopyDirectoryFiles(sFrom, sDirFile, "*.pdf","");
                    WriteProgress(" - " + nCount.ToString() + " Kontoauszüge in PDF Format");


                    //Alle Kontoauszüge
                    if (Path.GetExtension(c.Path) == ".alfdb8")
                    {
                        if (Global.gDB != null)
                        {
                            Global.gDB.Close();
                            Global.bOpenDB = true;
                        }

                        Global.gDB = clsSecure.OpenConnection(c.Path);

                        // sDirFile is still the target from the statement step: the Auszug folder,
                        // or the Option folder when the user had no statement path.
                        nCount = CopyAuszugFromDB(c.Path, sDirFile);

                        Global.gDB.Close();

                        Global.gDB = null;
                        WriteProgress(" - " + nCount.ToString() + " weiterer Kontoauszüge in MT940 Format");
                    }
                    else WriteProgress("Datenbank nicht in MIBELIX-BanCo 8 Format");

                    //Datenbank sichern
                    sDirFile = sDir + "DB\\";
                    if (!Directory.Exists(sDirFile)) Directory.CreateDirectory(sDirFile);

                    if (File.Exists(c.Path))
                    {
                        File.Copy(c.Path, sDirFile + Path.GetFileName(c.Path));
                        WriteProgress(" - Die Datenbank: " + sDirFile + Path.GetFileName(c.Path));
                    }
                    else
                    {
                        WriteProgress(" - ACHTUNG: Die Datenbank " + c.Path + " kann nicht gefunden werden!");
                    }

                    //Automatische Sicherungen sichern
                    if (Global.gOption1)
                    {
                        // Automatic backups are matched by the database file name followed by .bk.
                        // Example: database Konto.alfdb8 gives the pattern *Konto.alfdb8.bk*.
                        string sBakFile = "*" + Path.GetFileName(c.Path) + ".bk*";
                        sFrom = Global.GetFullPath(cls.CurUser.Option.Setting.PathBackup);
                        if (!string.IsNullOrEmpty(sFrom))
                        {
                            sDirFile = sDir + "DatenSich\\";
                            if (!Directory.Exists(sDirFile)) Directory.CreateDirectory(sDirFile);
                            mAnz = 0;
                            nCount = CopyDirectoryFiles(sFrom, sDirFile, sBakFile, "");
                            WriteProgress(" - " + nCount.ToString() + " automatische Datensicherung(en)");
                        }
                        else
                        {
                            sw.WriteLine("Keine Datensicherungspfad gefunden");
                        }



                        //Manuelle Sicherungen sichern
                        sFrom = Global.GetFullPath(cls.CurUser.Option.Setting.PathBackupMan);
                        if (!string.IsNullOrEmpty(sFrom))
                        {
                            // Manual backups share the DatenSich folder with the automatic ones;
                            // it is not created here because CopyDirectoryFiles creates a missing
                            // target.
                            sDirFile = sDir + "DatenSich\\";
                            mAnz = 0;
                            nCount = CopyDirectoryFiles(sFrom, sDirFile, "*.ab8","");
                            WriteProgress(" - " + nCount.ToString() + " manuelle Datensicherung(en)");

                            mAnz = 0;
                            // Second pass for zipped manual backups; mAnz is reset so this count
                            // excludes the plain .ab8 files.
                            nCount = CopyDirectoryFiles(sFrom, sDirFile, "**.ab8.zip","");
                            WriteProgress(" - " + nCount.ToString() + " komprimierte manuelle Datensicherung(en)");
                        }
                        else
                        {
                            sw.WriteLine("Keine manuelle Datensicherungspfad gefunden");
                        }
                    }
                    else mAKt += 3;

                    // Archiv sichern
                    if (Global.gOption2)
                    {
                        // Archives are copied from the top folder only; the flag stays set for the
                        // rest of this user and is cleared at the start of the next.
                        bIgnoreSubDirs = true;

                        sFrom = Global.GetFullPath(cls.CurUser.Option.Setting.ExPathArchiv);
                        if (!string.IsNullOrEmpty(sFrom))
                        {
                            sDirFile = sDir + "Archiv\\";
                            if (!Directory.Exists(sDirFile)) Directory.CreateDirectory(sDirFile);
                            mAnz = 0;
                            // mAnz is reset once before the three patterns, so the final nCount is
                            // the total of .aba, .aba7 and .aba8 files. Example: 2, 1 and 4
                            // matching files return 2, 3 and 7.
                            nCount = CopyDirectoryFiles(sFrom, sDirFile, "*.aba","");
                            nCount = CopyDirectoryFiles(sFrom, sDirFile, "*.aba7","");
                            nCount = CopyDirectoryFiles(sFrom, sDirFile, "*.aba8","");
                            WriteProgress(" - " + nCount.ToString() + " Archiv(e)");
                        }
                        else
                        {
                            sw.WriteLine("Keine Archivpfad gefunden");
                        }
                    }
                    else
                        mAKt += 1;


                    //Einstellungen nach Backup schreiben
                    cls.CurUser.Option.Setting.BackupManLast = MibelixProcs.TodayHbci();
                    cls.Write();
                }

                // Only the global backup day is updated here; PathBackupManCentral is set after
                // zipping.
                MibelixOption.Setting.BackupManLast = MibelixProcs.TodayHbci();

                try
                {
                    // The user table is closed and released before the folder is zipped; a close
                    // error is only logged.
                    if (Global.gUserDB != null)
                        Global.gUserDB.Close();

                    Global.gUserDB = null;
                    sw.WriteLine("UserDB Closed");
                }
                catch
                {
                    sw.WriteLine("Fehler beim Close UserDB");
                }

                WriteProgress(Environment.NewLine + "Datensicherung wird komprimiert.", false, false);

                // The progress window is closed before zipping; later WriteProgress calls pass
                // bPrg false and only show text.
                Global.gProgress.Close();
                Global.gProgress = null;

                try
                {
                    // Closing the log writes its buffered text to Sich_Info.txt before the folder
                    // is zipped; sw set to null stops later WriteProgress calls from writing to
                    // it.
                    sw.Close();
                    sw = null;
                }
                catch { }
                try
                {
                    // The backup folder is deleted only when Zip returns true; otherwise it is
                    // left in place.
                    if (Zippen.Zip(sBackupID, sBackupDir, true))
                    {
                        Directory.Delete(sBackupDir, true);
                    }

                    WriteProgress(Environment.NewLine + "Datensicherung komprimiert.", false, false);
                }
                catch (Exception ex)
                {
                    // A zip exception returns false before PathBackupManCentral and gResult are
                    // set.
                    MessageBox.Show("Ein Fehler ist aufgetreten (Zippen):" + Environment.NewLine + ex.ToString(), "BackupAllUsers");
                    return false;
                }



                // The central backup location stored is the full path of gDateiname, not the
                // time-stamped folder CheckBackupPath may have chosen.
                MibelixOption.SetSetting(MibelixOption.mibelixSettings.PathBackupManCentral, sMyPath);

                Global.gResult = 1;

            }
            catch (Exception ex)
            {
                // The outer catch logs the error if the log is open, then closes the progress
                // window and the user table.
                if (sw != null)
                {
                    sw.WriteLine("Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.ToString());
                    sw.Close();
                }

                MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.ToString(), "BackupAllUsers");

                if (Global.gProgress != null)
                {
                    Global.gProgress.Close();
                    Global.gProgress = null;
                }

                if (Global.gUserDB != null) Global.gUserDB.Close();
            }

            return true;
        }


        /// <summary>
        /// Removes SQL Server backups beyond the BackupMax option, keeping the first BackupMax
        /// minus one entries of the list GetSQLServerBackups returns for gDateiname. Returns true
        /// whether or not an error was caught.
        /// </summary>
        public static bool DeleteOldSQLServerAutoBackups(string sDBName)
        {
            try
            {
                Global.gDBSQLServer = new Connection();

                Global.gDBSQLServer = new Connection(sDBName, "");
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;


                List<string> lFiles = clsSQLServer.GetSQLServerBackups(Global.gDateiname);

                string sCount = MibelixOption.GetSetting(MibelixOption.mibelixSettings.BackupMax);

                // checkSize is the index of the first entry to delete. Example: BackupMax 5 gives
                // 4, so of 7 entries those at 4, 5 and 6 are deleted and 4 kept. A non-numeric
                // value, one beyond Int16, null, or 0 (giving -1) falls back to 9.
                int checkSize = 9;

                try
                {
                    checkSize = Convert.ToInt16(sCount) - 1;
                }
                catch
                {
                    checkSize = 9;
                }

                if(checkSize < 0) checkSize = 9;
                if (lFiles.Count > checkSize)
                {
                    for (int x = checkSize; x < lFiles.Count; x++)
                    {
                        clsSQLServer.DeleteSQLServerBackup(lFiles[x]);
                    }
                }


                Global.gDBSQLServer.Close();
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Global.gDBSQLServer.Close();
                System.Windows.Input.Mouse.OverrideCursor = null;

                // Here only Backup_Auto uses a message box; Backup_Decrypt reports through
                // WriteProgress, unlike in BackupSQLServer.
                if (Global.gModus != eModus.Backup_Auto)
                {
                    WriteProgress("Ein Fehler ist aufgetreten", false);
                    WriteProgress(ex.ToString(), false);
                }
                else
                {
                    MessageBox.Show("Ein Fehler ist aufgetreten:\n" + ex.ToString(), "SQLServer Datenbank sichern");
                }
            }

            return true;
        }


        /// <summary>
        /// Makes sure an empty backup folder exists. A missing folder is created silently; for an
        /// existing one the user chooses: Yes deletes and recreates it, No switches to a
        /// time-stamped sibling folder, Cancel returns false. Errors are shown and return false.
        /// </summary>
        private static bool CheckBackupPath(ref string sBackupDir)
        {
            MessageBoxResult msbr;
            try
            {
                if (!Directory.Exists(sBackupDir)) Directory.CreateDirectory(sBackupDir);
                else
                {
                    msbr = MessageBox.Show("Der Sicherungs-Pfad " + sBackupDir + " existiert bereits!" + Environment.NewLine + " Soll dieses Verzeichnis bereinigt werden?", "Daten sichern", MessageBoxButton.YesNoCancel);
                    if (msbr == MessageBoxResult.Yes)
                    {
                        Directory.Delete(sBackupDir, true);
                        Directory.CreateDirectory(sBackupDir);
                    }
                    else if (msbr == MessageBoxResult.No)
                    {
                        // The trailing separator is removed, a stamp in yyyyMMdd_hhmmss format
                        // (12-hour clock) appended and the separator restored, so
                        // ...\BanCoSicherung\ becomes ...\BanCoSicherung followed by the stamp and
                        // a backslash.
                        sBackupDir = sBackupDir.Substring(0,sBackupDir.Length - 1);
                        sBackupDir = sBackupDir + string.Format("{0:yyyyMMdd_hhmmss}", DateTime.Now) + "\\";
                        Directory.CreateDirectory(sBackupDir);
                    }
                    else return false;
                }
            }
            catch (Exception ex)
            {
                WriteProgress("CheckBackupPath: Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.ToString(), false);
                MessageBox.Show("Ein Fehler ist aufgetreten" + Environment.NewLine + ex.ToString(), "CheckBackupPath");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies files matching sPatten from sFrom to sTo, overwriting, and recurses into
        /// subfolders unless bIgnoreSubDirs is set, mirroring the folder structure. sPatternIgnore
        /// is a |-separated list of extensions without dot that are skipped. Returns the shared
        /// counter mAnz, which includes earlier calls since the caller's last reset; a missing
        /// source returns 0 without touching it.
        /// </summary>
        private static int CopyDirectoryFiles(string sFrom, string sTo, string sPatten = "*.*",string sPatternIgnore = "")
        {
            string sFile = "";
            if ( !Directory.Exists(sFrom)) return 0;

            if( !Directory.Exists(sTo)) Directory.CreateDirectory(sTo);

            // The extension match is exact and case-sensitive: report.PDF gives PDF and is not
            // skipped by pdf in the list.
            List<string> _slIgnorePattern = (sPatternIgnore == "" ? new List<string>() : sPatternIgnore.Split('|').ToList());

            foreach (string s in Directory.GetFiles(sFrom, sPatten))
            {
                try
                {
                    sFile = Path.GetExtension(s).Replace(".","");
                    if (_slIgnorePattern.IndexOf(sFile) > -1)
                    {
                        continue;
                    }
                    
                    sFile = "\\" + Path.GetFileName(s);
                    File.Copy(sFrom + sFile, sTo + sFile, true);
                    WriteProgress(" - " + sFrom + sFile, false);
                    // mAnz counts only copied files, not skipped or failed ones; a failed copy is
                    // reported and the loop moves on.
                    mAnz++;
                }
                catch
                {
                    WriteProgress(" - Konnte >" + s + "< nicht sichern");
                }
            }

            // Subfolders whose path contains BanCoSicherung or BanCoUmzug are skipped, so a backup
            // folder inside the source tree is not copied into itself; the recursive return value
            // is ignored because mAnz already holds the count.
            if (!bIgnoreSubDirs)
            {
                foreach (string s in Directory.GetDirectories(sFrom))
                {
                    sFile = sTo + Path.GetFileName(s) + "\\";
                    if (s.IndexOf("BanCoSicherung") < 0 &&
                        s.IndexOf("BanCoUmzug") < 0) CopyDirectoryFiles(s, sFile, sPatten, sPatternIgnore);
                }
            }
            return mAnz;
        }
        private static void GetAllDirs(string sFrom)
        {
            List<string> lDirs = new List<string>();
            GetSubDirs(sFrom, ref lDirs);
        }

        /// <summary>
        /// Depth-first walk: each folder is added before its own subfolders. Example: A containing
        /// B, which contains C, yields A\B then A\B\C; sFrom itself is not added.
        /// </summary>
        private static void GetSubDirs(string sFrom, ref List<string> lDirs)
        {
            foreach (string s in Directory.GetDirectories(sFrom))
            {
                lDirs.Add(s);
                GetSubDirs(s, ref lDirs);
            }

        }
        /// <summary>
        /// Copies matching files from each folder in lDirs flat into sTo, without subfolders; sFrom
        /// is only checked for existence. Without overwrite, a name already in sTo makes File.Copy
        /// throw to the caller. Returns the shared mAnz.
        /// </summary>
        private static int CopyDirectoryFilesFromDir(string sFrom, string sTo, List<string> lDirs, string sPatten = "*.*")
        {
            if (!Directory.Exists(sFrom)) return 0;

            if (!Directory.Exists(sTo)) Directory.CreateDirectory(sTo);
            string sFileFrom = "";

            foreach (string sDir in lDirs)
            {

                foreach (string s in Directory.GetFiles(sDir, sPatten))
                {
                    sFileFrom = sDir + "\\" + Path.GetFileName(s);
                    File.Copy(sFileFrom, sTo + Path.GetFileName(s));
                    WriteProgress(" - " + sFileFrom,false);
                    mAnz++;
                }

            }

            return mAnz;
        }

        /// <summary>
        /// Appends a row for cls to whichever user table Global.gUserDB holds; in BackupAllUsers
        /// that is the fresh copy inside the backup folder. Errors go to the log and do not stop
        /// the backup.
        /// </summary>
        private static void InsertUserToUserDB(string sBackupDir, clsBenutzer cls)
        {
            try
            {
                if (Global.gUserDB != null)
                {
                    RecordSet rs = new RecordSet("Select * from Userdaten", Global.gUserDB);
                    rs.AddNew();
                    rs.SetLong("UserID", cls.ID);
                    rs.SetValue("Name", cls.Benutzer);
                    rs.SetValue("Pfad", cls.Path);
                    rs.SetValue("INIDatei", cls.INIFile);
                    rs.Update();
                }
            }
            catch (Exception ex)
            {
                if (sw != null) sw.WriteLine("InsertUserToUserDB: " + ex.ToString());
            }
        }

        /// <summary>
        /// Copies .sta and .pdf files from every folder named by the Auszug paths of the statement
        /// table in Global.gDB, which must already be open. Rows are ordered by Auszug so paths in
        /// one folder are adjacent, and a folder is copied only when it differs from the previous
        /// one: a\1.sta, a\2.sta, b\1.sta copy a then b. Returns the running count from the last
        /// copy call, since mAnz is reset only once; on error it logs and returns 0.
        /// </summary>
        private static int CopyAuszugFromDB(string sPath, string sTo)
        {
            try
            {
                int nCount = 0;

                //Kontoauszüge
                string sTemp = "";
                string sAuszugOld = "";
                RecordSet rs = new RecordSet("select Auszug from Auszüge order by Auszug", Global.gDB);
                mAnz = 0;
                for (int x = 0; x < rs.RecordCount; x++)
                {
                    sTemp = Path.GetDirectoryName(rs.GetValue("Auszug"));
                    // Folders equal to sPath are skipped; since bIgnoreSubDirs is still false at
                    // this point, each copy also takes files in subfolders.
                    if (sTemp != sPath && sTemp != sAuszugOld)
                    {
                        nCount = CopyDirectoryFiles(sTemp, sTo, "*.sta","");
                        nCount = CopyDirectoryFiles(sTemp, sTo, "*.pdf","");
                        sAuszugOld = sTemp;
                    }
                    rs.MoveNext();
                }

                return nCount;
            }
            catch (Exception ex)
            {
                if (sw != null) sw.WriteLine("CopyAuszugFromDB: " + ex.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Sends stext to the progress display, to the log when bStream is set and sw is open, and
        /// with bPrg advances the step and sets the bar to mAKt*100/mGanz using the value before
        /// the increment. Example: mAKt 3 and mGanz 12 give 25 percent and leave mAKt at 4. Any
        /// exception, including division by zero while mGanz is 0, is swallowed so reporting never
        /// stops a backup.
        /// </summary>
        private static void WriteProgress(string stext, bool bPrg = true, bool bStream = true)
        {
            try
            {
                if (bStream && sw != null) sw.WriteLine(stext);
                Global.ShowProgress(stext);
                if (bPrg && Global.IsProgress()) Global.SetProgress((mAKt++ * 100) / mGanz, "Fortschritt: ");
            }
            catch { }
        }
    }

}
