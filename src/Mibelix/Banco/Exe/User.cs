/*
 * Keeps the signed-in user's session in static fields and runs its lifecycle. Init, Change, Add,
 * StartDemoDaten and InitArchiv all end in pInitUser. pInitUser opens the database for DbPath or
 * ArchivPfad, converts it or warns about its version, loads accounts, categories and cost centres,
 * picks the active account and runs start-up checks. Logout undoes this: it saves balances, closes
 * and clears Db, may prompt for or make a rotating file backup, and writes the options unless an
 * archive is shown. The active account lives in AktivKonto, AktivKontoId and AlleKonten, which the
 * SetzeAktivesKonto overloads set and SaldoString and FillKontoListe read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.IO;
using Mibelix.Banco.Db;
using Mibelix.Banco.Login;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Backup;
using Mibelix.Banco.Auswertung;
using Microsoft.Win32;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.WpfControls;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Exe
{
    static class User
    {
        /// <summary>
        /// Database file of the current user; its extension decides IsSqlServer, and MakeBackup
        /// copies the file it names through clsDb.DatenbankName.
        /// </summary>
        public static string DbPath;
        /// <summary>
        /// Open connection shared by every query in this class; Logout closes it and sets it to
        /// null, and pInitUser replaces it.
        /// </summary>
        public static Connection Db;
        public static clsGlaeubigerID GID;
        /// <summary>
        /// When true, pInitUser opens ArchivPfad instead of DbPath and skips conversion and demo
        /// setup; Logout then does not write the options.
        /// </summary>
        public static bool Archiv;
        public static string ArchivPfad;
        /// <summary>
        /// Read by Logout to decide on the automatic backup; pInitUser resets it to false after its
        /// housekeeping steps.
        /// </summary>
        public static bool DataChanged;
        public static string AuszugRootPath;
        public static bool AuszugRelativ;
        public static string LetzterAbrufDatum;
        public static string LetzterAbrufText;
        public static DateTime LastUmsDatum;
        public static int LastUmsId;
        /// <summary>
        /// Reserved user id for the demo database; ids from 1 up to one below it count as real
        /// users in Logout.
        /// </summary>
        private const int USERID_DEMO = 999;
        public static int UserId { get; set; }
        public static string UserName { get; set; }
        public static string OptPath { get; set; }
        /// <summary>
        /// Account list of the current user; FillKonten refills it on every pInitUser, and
        /// FillKontoListe walks it in list order.
        /// </summary>
        public static MibelixKonten Konten = new MibelixKonten();
        /// <summary>
        /// Set by UserSaveFlagsLoad: both are true under Is4AugenPrinzip, otherwise they depend on
        /// markers stored in the Daten table.
        /// </summary>
        public static bool SaveBuch = false;
        public static bool SaveSend = false;
        /// <summary>
        /// Cache for Is4AugenPrinzip; once set to true it is not cleared anywhere in this class.
        /// </summary>
        private static bool Is4Augen = false;
        public static MibelixKategorien Kategorien = null;
        public static MibelixKostenstellen Kostenstellen = null;
        /// <summary>
        /// Id of the active account, kept in step with AktivKonto by SetzeAktivesKonto(KontoDaten)
        /// and FillKonten.
        /// </summary>
        public static int AktivKontoId = 0;
        public static KontoDaten AktivKonto = null;
        /// <summary>
        /// True when "all accounts" is selected instead of one account; a KontoID of 0 or less
        /// passed to SetzeAktivesKonto sets it.
        /// </summary>
        public static bool AlleKonten { get; set; }

        public static bool Init(MibelixRibbon ribbon)
        {
            // Short form used when only the ribbon is at hand; it passes empty dock arguments and
            // a zero width to the full overload.
            return Init(ribbon, null, null, 0);
        }

        /// <summary>
        /// Benutzer anmelden und Datenbank laden
        /// </summary>
        public static bool Init(MibelixRibbon ribbon, MibelixDock mainDock, StackPanel spDock, int colLeftWidth)
        {
            try
            {
                // The login dialog fills these locals by ref; the static UserId and UserName are
                // only overwritten after the update check passes. DbPath is passed directly and
                // changes at once.
                MibelixLogin login = new MibelixLogin();
                int UserId = 0;
                string UserName = "";
                Log.Add("User.Init.Login");
                if (login.Login(ref UserId, ref UserName, ref DbPath))
                {
                    Log.Add("Login erfolgreich: " + UserName);
                    // When UpdateCheck returns true, start-up is abandoned and false is returned
                    // before any user identity or database is set up.
                    if (clsUpdate.UpdateCheck())
                    {
                        Log.Add("User.Init: UpdateCheck - Return false");
                        return false;
                    }
                    // The properties must be assigned before the IsDemoDaten check below, because
                    // that check compares the static UserId with USERID_DEMO.
                    User.UserId = UserId;
                    User.UserName = UserName;

                    Log.Add("Init Dock");
                    // The dock is initialised and the layout refreshed before any user data loads.
                    // The demo banner row and the archive-close row start hidden; pInitUser shows
                    // the banner again for demo data.
                    Global.MainWin.mainDock.Init(Global.MainWin.spDock);
                    Global.MainWin.RefreshLayout(false);
                    Log.Add("Set Grid Height");
                    Global.SetRowAutoHeight();
                    Global.MainWin.rowDemoDaten.Height = new GridLength(0);
                    Global.MainWin.rowArchivClose.Height = new GridLength(0);
                    // The demo user gets a fresh copy of the empty template through
                    // StartDemoDaten. Other users go through pInitUser with automatic retrieval
                    // enabled.
                    if (IsDemoDaten)
                    {
                        return StartDemoDaten(ribbon, false);
                    }
                    else
                    {
                        return pInitUser(ribbon, false, true);
                    }
                }
                Log.Add("Login = false");
                return false;
            }
            catch (Exception ex)
            {
                // Any exception during login or start-up is shown to the user and turns into a
                // false result instead of propagating.
                MessageBox.Show(ex.Message, "User.Init");
                return false;
            }
        }

        /// <summary>
        /// Reopens the session for an archive. The caller must already have set Archiv and
        /// ArchivPfad, because pInitUser reads them. Automatic retrieval is disabled here.
        /// </summary>
        public static bool InitArchiv(MibelixRibbon ribbon)
        {
            try
            {
                Global.MainWin.rowDemoDaten.Height = new GridLength(0);
                return pInitUser(ribbon, false, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "User.InitArchiv");
                return false;
            }
        }

        public static bool Change(MibelixRibbon ribbon)
        {
            MibelixLogin login = new MibelixLogin();
            int UserId = 0;
            string UserName = "", DbPath = "", SettingsFile = "";
            // The current demo state is passed to the dialog. The new identity is only applied
            // when the dialog returns true, and the old session is logged out first, saving
            // balances.
            if (login.ChangeUser(ref UserId, ref UserName, ref DbPath, ref SettingsFile, IsDemoDaten))
            {
                Logout(true);
                User.UserId = UserId;
                User.UserName = UserName;
                User.DbPath = DbPath;
                MibelixOption.SettingsFile = SettingsFile;
                // DoNotSave is held true while the user is re-initialised and the dock heights are
                // reloaded, and cleared afterwards. The result of pInitUser is not checked, so
                // Change still returns true if initialisation fails.
                Global.MainWin.mainDock.DoNotSave = true;
                pInitUser(ribbon, false, true);
                Global.MainWin.mainDock.ReLoadHeight();
                Global.MainWin.mainDock.DoNotSave = false;
                return true;
            }
            return false;
        }

        public static void CloseDb()
        {
            // Closes the connection but leaves the Db reference assigned; Logout both closes it
            // and sets it to null.
            Db.Close();
        }

        /// <summary>
        /// Aktuellen Benutzer löschen (wird gelöscht)
        /// </summary>
        public static bool Delete()
        {
            MibelixLogin login = new MibelixLogin();
            int UserId = 0;
            string UserName = "";
            // Only forwards the dialog's result; the current session, Db and identity are left
            // unchanged here.
            if (login.DeleteUser())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Benutzer bearbeiten
        /// </summary>
        public static bool Edit()
        {
            // Restricted users only get the rights dialog for their own name. Admins get the full
            // login edit dialog, which can change the id, the name and DbPath.
            if (IsEingeschr)
            {
                frmRechte frm=new frmRechte();
                if (frm.EditUser(UserName))
                {
                    // The window title includes UserName and the 4-Augen state, so it is rebuilt
                    // after a successful edit.
                    SetMainWinTitle();
                    return true;
                }
                else return false;
            }
            else
            {
                MibelixLogin login = new MibelixLogin();
                int UserId = 0;
                string UserName = "";
                if (login.EditUser(ref UserId, ref UserName, ref DbPath))
                {
                    User.UserId = UserId;
                    User.UserName = UserName;
                    SetMainWinTitle();
                    return true;
                }
                else return false;
            }
        }

        /// <summary>
        /// Benutzer neu angelegt
        /// </summary>
        public static bool Add(MibelixRibbon ribbon)
        {
            MibelixLogin login = new MibelixLogin();
            int UserId = 0;
            string UserName = "", DbPath = "";
            Log.Add("Benutzer neu");
            // A newly created user immediately becomes the current one: the old session is logged
            // out with balances saved, then the new database is initialised with automatic
            // retrieval.
            if (login.AddUser(ref UserId, ref UserName, ref DbPath))
            {
                Log.Add("Benutzer angelegt -> Benutzer wechseln");
                Log.Add(UserName + " / " + DbPath);
                Logout(true);
                User.UserId = UserId;
                User.UserName = UserName;
                User.DbPath = DbPath;
                pInitUser(ribbon, false, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gibt true zurück, wenn für den aktuellen Benutzer ein Programm-Passwort vergeben wurde
        /// </summary>
        public static bool HasPassword
        {
            get
            {
                // Reads the first row of Optionen on every access. A null or empty Passwort column
                // means no password; Db must be open.
                RecordSet rs = new RecordSet("SELECT * FROM Optionen", Db);
                bool ret = !String.IsNullOrEmpty(rs.GetValue("Passwort"));
                rs.Close(); rs = null;
                return ret;
            }
        }

        public static bool IsEingeschr
        {
            // The inverse of the admin right: every non-admin counts as restricted, and this
            // switches Edit to the rights dialog.
            get { return !(MibelixOption.Rechte.IsAdmin); }
        }


        /// <summary>
        /// Gibt true zurück, wenn derzeit Daten des Musterkunden angezeigt werden
        /// </summary>
        public static bool IsDemoDaten
        {
            // Depends only on UserId, so it turns true as soon as StartDemoDaten or Init assigns
            // USERID_DEMO, before any database is opened.
            get { return UserId == USERID_DEMO; }
        }

        public static bool IsSqlServer
        {
            get
            {
                // Decided purely by the file extension of DbPath, so DbPath must be set before
                // this is read. MakeBackup uses it to choose between a file copy and
                // MibelixBackup.
                if (DbPath.EndsWith(".alfsql8")) return true;
                else return false;
            }
        }


        public static void Logout(bool SaveSalden = true)
        {
            // Balances are saved first, while Db is still open.
            if (SaveSalden)
            {
                Log.Add("Logout: SaveSalden");
                clsDepotSaldo.SaveSalden();
            }

            Log.Add("User.Logout");
            // Db is closed and set to null before any backup, so MakeBackup copies the database
            // file after the connection has been released.
            if (Db != null)
            {
                Log.Add("CloseDB");
                Db.Close();
                Db = null;
                Log.Add("Logout: DB Closed");
            }
            // Only real users with ids from 1 to USERID_DEMO - 1 get the one-time backup question;
            // the demo user and id 0 skip it.
            if (UserId > 0 & UserId < USERID_DEMO)
            {
                // The question appears only while BackupAsk is off and AutoBackup is on.
                // AutoBackup is cleared afterwards whatever the answer, so the question is asked
                // only once.
                if (!MibelixOption.GetFlag(MibelixOption.mibelixFlags.BackupAsk) && MibelixOption.GetFlag(MibelixOption.mibelixFlags.AutoBackup))
                {
                    Log.Add("Logout: Backup: MsgBox");
                    if (MessageBox.Show("Wir empfehlen Ihnen, von Ihrer Datenbank regelmäßig automatische Datensicherungen erstellen zu lassen, wenn sich Daten geändert haben.\nMöchten Sie diese automatische Datensicherung aktivieren?\nSie können diese Option jederzeit über Extras>Optionen in der Menüleiste ändern.", "Automatische Datensicherung", MessageBoxButton.YesNo, MessageBoxImage.Question)
                            == MessageBoxResult.Yes)
                    {
                        Log.Add("User.Logout ShowOptions Datensicherung");
                        MibelixOption.ShowOptions("Datensicherung");
                    }
                    else
                    {
                        MibelixOption.SetFlag(MibelixOption.mibelixFlags.BackupAsk, false);
                    }
                    MibelixOption.SetFlag(MibelixOption.mibelixFlags.AutoBackup, false);
                }
            }
            // The file backup runs only when data changed during the session, the data is not demo
            // data and the BackupAsk flag is set.
            if (DataChanged & !IsDemoDaten)
            {
                if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.BackupAsk))
                {
                    Log.Add("MakeBackup");
                    MakeBackup();
                }
            }
            // While an archive is shown, the current user's options are not written back.
            if (!Archiv)
            {
                Log.Add("Logout: OptionenSave");
                SaveOptionen();
            }
            Log.Add("Logout: Finished");
        }

        private static void MakeBackup()
        {
            string DbFile = "";
            string BackupFile = "";
            MibelixProgress msg = new MibelixProgress();
            try
            {
                if (IsSqlServer)
                {
                    MakeSQLBackup();
                    return;
                }
                string PathBackup = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathBackup);
                // Backup slots rotate: BackupLauf is the slot used now, and the next slot is
                // stored before copying. With BackupAnz = 3 and BackupLauf = 2, the condition 2 >=
                // 2 resets the counter to 0 and this run writes the file with suffix .BK2, so the
                // files cycle through .BK0 to .BK2.
                int BackupNr = MibelixProcs.StringToInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.BackupLauf));
                int BackupMaxAnz = MibelixProcs.StringToInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.BackupAnz));
                Log.Add("MakeBackup: Pfad = " + PathBackup);
                if (BackupNr >= BackupMaxAnz - 1)
                    MibelixOption.SetSetting(MibelixOption.mibelixSettings.BackupLauf, "0");
                else
                    MibelixOption.SetSetting(MibelixOption.mibelixSettings.BackupLauf, (BackupNr + 1).ToString());
                // An empty backup path skips the copy silently, although the slot counter has
                // already advanced.
                if (PathBackup != "")
                {
                    // A missing directory is created only when the user agrees. If creating it
                    // fails or the user declines, the method returns without a backup.
                    if (!Directory.Exists(PathBackup))
                    {
                        Log.Add("MakeBackup: Pfad existiert nicht");
                        if (MibelixOption.MsgBox("Der Backup-Pfad " + PathBackup + " existiert nicht! Soll dieses Verzeichnis angelegt werden?",
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            try
                            {
                                Log.Add("MakeBackup: CreateDirectory");
                                Directory.CreateDirectory(PathBackup);
                            }
                            catch (Exception ex2)
                            {
                                Log.Add("MakeBackup: Error = " + ex2.Message);
                                MibelixOption.MsgBox("Fehler beim Erstellen des Verzeichnisses\n" + PathBackup + Environment.NewLine + Environment.NewLine + ex2.Message + Environment.NewLine +
                                    "\nErstellen Sie dieses Verzeichnis bitte manuell.");
                                return;
                            }
                        }
                        else return;
                    }
                    if (Directory.Exists(PathBackup))
                    {
                        Log.Add("MakeBackup: Backup erstellen");
                        msg.Show("Backup", "Backup wird erstellt...", false);
                        DbFile = clsDb.DatenbankName(User.UserId);
                        string f = Path.GetFileName(DbFile);
                        // The backup name is the database file name plus ".BK" and the slot
                        // number, stored in PathBackup. An existing file in that slot is deleted
                        // first, because File.Copy without overwrite would throw.
                        BackupFile = Path.Combine(PathBackup, f + ".BK" + BackupNr.ToString());
                        if (File.Exists(BackupFile))
                        {
                            Log.Add("MakeBackup: Backup-Datei existiert - löschen");
                            File.Delete(BackupFile);
                        }
                        Log.Add("MakeBackup: Backup-Datei: " + BackupFile);
                        File.Copy(DbFile, BackupFile);
                        msg.Close();
                    }
                }
                msg = null;
            }
            catch (Exception ex)
            {
                // Any failure closes the progress window and offers to open the backup options so
                // the path can be checked.
                if (msg != null) { msg.Close(); msg = null; }
                if (MessageBox.Show("Beim Versuch, eine Datensicherung zu erstellen, trat folgender Fehler auf:" + Environment.NewLine + ex.Message 
                    + Environment.NewLine + Environment.NewLine + "Möchten Sie den Pfad für die Datensicherung prüfen?",
                    "Datensicherung erstellen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    MibelixOption.ShowOptions("Datensicherung");
                }
            }
        }

        private static void MakeSQLBackup()
        {
            Log.Add("Make SQL Backup");
            string BackupPath = MibelixOption.Setting.PathBackup;
            long BackupMaxAnz = MibelixProcs.StringToInt(MibelixOption.Setting.BackupAnz);
            // The SQL backup only runs when a backup path is set and the maximum count is
            // positive. Creating MibelixBackup in Auto mode performs it, and the form is closed
            // right after.
            if (BackupPath != "" & BackupMaxAnz > 0)
            {
                var frm = new MibelixBackup(eModus.Auto);
                frm.Close();
            }
        }

        public static void OpenDb()
        {
            // Replaces Db with a new connection for DbPath; unlike pInitUser, the connection state
            // is not checked here.
            Db = clsSecure.OpenConnection(DbPath);
        }

        /// <summary>
        /// Musterdaten laden
        /// </summary>
        public static bool StartDemoDaten(MibelixRibbon ribbon, bool byMenu)
        {
            // From the menu, an active demo session is left alone and false is returned. Otherwise
            // the current user is logged out and the demo identity is set. When called from Init,
            // the identity is already set.
            if (byMenu)
            {
                if (IsDemoDaten)
                {
                    return false;
                }
                Logout(true);
                Db = null;
                User.UserId = USERID_DEMO;
                User.UserName = "(Demo-Daten)";
            }
            // Each start discards the previous demo database and copies a fresh one from the empty
            // template, so demo changes never carry over.
            if (File.Exists(Global.PathAppData + "HbDatDemo.alfdb8"))
            {
                Log.Add("Demo-Datenbank löschen");
                File.Delete(Global.PathAppData + "HbDatDemo.alfdb8");
            }
            Log.Add("Demo-Datenbank kopieren");
            File.Copy(Global.PathFixData + "HbLeer.new", Global.PathAppData + "HbDatDemo.alfdb8");
            DbPath = Global.PathAppData + "HbDatDemo.alfdb8";
            string optPath = Global.PathAppData + "DemoDaten.aop8";
            // The demo settings file is deleted as well, so the demo starts with default options
            // and layouts loaded through LoginUser.
            if (File.Exists(optPath))
            {
                Log.Add("DemoDaten Einstellungen löschen");
                File.Delete(optPath);
            }
            MibelixOption.SettingsFile = optPath;
            MibelixOption.Serializer.LoginUser(optPath, MibelixOption.Paths.Layouts);
            // Automatic retrieval is off for demo data. pInitUser fills the demo database because
            // IsDemoDaten is true. Its result is ignored, so this method returns true once the
            // copy is done.
            pInitUser(ribbon, false, false);
            return true;
        }

        private static void SaveOptionen()
        {
            if (Global.CurrentPage != null)
            {
                // Remembers the title of the open page as LastPage before all settings are
                // written.
                MibelixOption.SetSetting(MibelixOption.mibelixSettings.LastPage, Global.CurrentPage.Title);
            }
            MibelixOption.Serializer.Write();
        }

        private static bool pInitUser(MibelixRibbon ribbon, bool bRestart, bool bAutoAbruf)
        {
            try
            {
                Log.Add("pInitUser: Start");
                // The horizontal device scale of the main window is stored as the grid DPI factor;
                // at 120 DPI, M11 is 120/96 = 1.25. The window must already be connected to a
                // presentation source.
                Mibelix.Banco.Grids.Global.dpi = PresentationSource.FromVisual(Global.MainWin).CompositionTarget.TransformToDevice.M11;
                ControlSettings.SetGridFontSize(MibelixOption.Serializer.CurUser.Option.Setting.GridFontSize);
                Log.Add("Ribbon LoadSettings");
                ribbon.LoadSettings();
                SetMainWinTitle();
                Log.Add("InitUser: OpenDb");
                Log.Add("InitUser: Benutzer=" + User.UserName);
                // Archive mode only opens ArchivPfad. The version check, the 4-Augen conversion
                // check and demo data setup in the other branch are skipped.
                if (Archiv)
                {
                    Log.Add("InitUser: Archiv=" + ArchivPfad);
                    Db = null;

                    Db = clsSecure.OpenConnection(ArchivPfad);
                    // A null or not-open connection ends initialisation with false before anything
                    // else is loaded.
                    if (Db == null || Db.State() != eStates.OPEN)
                    {
                        return false;
                    }
                }
                else
                {
                    //Tabs zurücksetzen, da es sonst Probleme mit der Anzeige geben kann!
                    clsPages.Refresh(MibelixOption.mibelixPages.Archiv);
                    clsPages.pgUebersicht = null;
                    Global.MainWin.rowArchivClose.Height = new GridLength(0);

                    Log.Add("InitUser: DB=" + DbPath);
                    Db = null;
                    Db = clsSecure.OpenConnection(DbPath);
                    if (Db == null || Db.State() != eStates.OPEN)
                    {
                        Log.Add("InitUser: Db == null or not open");
                        return false;
                    }
                    // Writes the current user name into Optionen when it differs and returns the
                    // stored schema version.
                    int DbVersion = WriteUserNameToDb();
                    Log.Add("InitUser: DBVersion=" + DbVersion.ToString());

                    // Versions below 800 are converted, and a cancelled conversion aborts the
                    // login. Versions above 800 only produce a warning. The version number is
                    // shown digit by digit, so 812 becomes "8.1.2".
                    if (DbVersion < 800)
                    {
                        if (!clsDbConvert.Convert(DbVersion))
                        {
                            Log.Add("InitUser: Convert cancel");
                            return false;
                        }
                    }
                    else if (DbVersion > 800)
                    {
                        string ver = DbVersion.ToString();
                        if (ver.Length > 2)
                        {
                            ver = ver.Substring(0, 1) + "." + ver.Substring(1, 1) + "." + ver.Substring(2, 1);
                        }
                        ver = "Bitte aktualisieren Sie " + Global.ProgrammName + " auf Version " + ver + " oder höher!";

                        MibelixOption.MsgBox("Die Datenbank-Version ist aktueller als Ihre Programm-Version. Dies kann zu Problemen führen."
                            + Environment.NewLine + ver, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    clsDbConvert.CheckConvert4Augen();

                    // For demo data, the categories are loaded before the standard rules are
                    // imported and the demo data is generated, then loaded again below. The demo
                    // banner row is shown at 30 units high.
                    if (IsDemoDaten)
                    {
                        Log.Add("InitUser: Demo-Daten erzeugen");
                        Kategorien = new MibelixKategorien(Db);
                        clsRegeln.ImportRegelnStd(true);
                        DemoDaten.DemoDaten.ErzeugeDemoDaten();
                        Global.MainWin.rowDemoDaten.Height = new GridLength(30);
                    }
                    else
                    {
                        Global.MainWin.rowDemoDaten.Height = new GridLength(0);
                    }

                }

                // Runs for archives too, since it sits outside both branches.
                CheckManualBackup();

                if (Global.pageAusw != null)
                {
                    Global.pageAusw.Clear();
                }

                Log.Add("InitUser: Lade Konten");
                // FillKonten also restores AktivKonto from AktivKontoId, falling back to the first
                // account.
                FillKonten();
                Log.Add("InitUser: Anzahl Konten: " + Konten.Count);
                Log.Add("InitUser: Lade Kategorien");
                Kategorien = new MibelixKategorien(Db);
                // Two or fewer category items count as having no categories. Standard categories
                // and rules are imported only when there are also no accounts, which means a new,
                // empty database.
                if (Kategorien.Items.Count <= 2)
                {
                    Log.Add("InitUser: Keine Kategorien vorhanden");
                    if (Konten.Count == 0)
                    {
                        Log.Add("InitUser: Standard-Kategorien und Regeln einlesen");
                        clsRegeln.ImportRegelnStd(true);
                    }
                }
                Log.Add("InitUser: LadeKostenstellen");
                frmKostenstellen.LadeKostenstellen();

                // Evaluation results from the previous user are dropped.
                clsAuswertung.gListAusw = new List<AuswData>();
                if (Konten.Count > 0)
                {
                    // The account saved in the AktKonto setting becomes active. A value of 0 or
                    // less selects all accounts and leaves AktivKonto as FillKonten set it. When
                    // the lookup finds nothing, the first account is used.
                    SetzeAktivesKonto(MibelixProcs.StringToInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.AktKonto)));
                    if (AktivKonto == null)
                    {
                        AktivKonto = User.Konten.Items[0];
                        User.AktivKontoId = AktivKonto.KontoID;
                    }
                }
                Log.Add("InitUser: Lade GID");
                GID = new clsGlaeubigerID();
                GID.Load(Db);

                Log.Add("InitUser: FarbenLesen");
                frmFarben.LeseFarben();
                Log.Add("InitUser: CommSaveMail");
                clsComm.SaveMail();
                Log.Add("InitUser: NeueAuftraegeOK");
                clsGVs.NeueAuftraegeOK(true);
                Log.Add("InitUser: DeleteOldAuftr");
                clsDb.DeleteOldAuftraege();
                clsDb.DeleteOldSEPATermin();
                Log.Add("InitUser: DeleteLeerSammelauftraege");
                clsSammel.DeleteLeerSammelauftraege();
                // Cleared after the housekeeping deletions above, so whatever they did does not
                // count as a user change for the logout backup.
                DataChanged = false;
                Log.Add("InitUser: DatenLetzterAbrufLoad");
                clsDb.DatenLetzterAbrufLoad();
                Log.Add("InitUser: UserSaveFlagsLoad");
                UserSaveFlagsLoad();
                Log.Add("InitUser: Zahlform.ClearOffene");
                clsOffeneZahlung.Clear();
                Log.Add("InitUser: UmsBelegRootLesen");
                clsUms.UmsBelegRootLesen();
                Log.Add("InitUser: AuszugRootLesen");
                clsAuszug.AuszugRootLesen();
                Log.Add("InitUser: RefreshMenu");
                Global.MainWin.mainMenu.RefreshMenu();
                Global.MainWin.FirstPage();
                Log.Add("InitUser: CheckKeinKonto");
                // When CheckKeinKonto reports that automatic setup started, the due-payment check
                // and automatic retrieval are skipped for this start.
                if (clsHbSubs.CheckKeinKonto())
                {
                    Log.Add("InitUser: Automatische Einrichtung wurde gestartet");
                }
                else
                {
                    Log.Add("InitUser: CheckPlanFällig");
                    CheckPlanEingangFaellig();

                    if (bAutoAbruf)
                    {
                        Log.Add("InitUser: AutoAbruf");
                        clsSend.AutoAbruf();
                    }
                }

                Log.Add("InitUser: Check IsSQLServer");
                // SQL Server databases are counted and then need the DbScript permission. Without
                // it, the user gets a hint and false is returned, even though everything above has
                // already loaded.
                if (IsSqlServer)
                {
                    clsCounter.AddFuncCount("SQS");
                    if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DbScript, true))
                    {
                        MessageBox.Show("Sie können Ihre Datenbank über 'Verwalten > Benutzer > Ändern' bei Bedarf wieder auf eine Standard-Datenbank umstellen.");
                        return false;
                    }
                }

                Log.Add("InitUser: AktualisiereAnzeige");
                clsAnzeige.AktualisiereAnzeige();
                Log.Add("InitUser: Finished");
                return true;

            }
            catch (Exception ex)
            {
                // Any exception during initialisation is shown with its message and reported as a
                // failed start.
                MessageBox.Show(ex.Message, "User.InitUser");
                return false;
            }

        }

        private static int WriteUserNameToDb()
        {
            // Reads the first row of Optionen. Benutzer is only written when it differs from
            // UserName, so an unchanged name causes no update.
            RecordSet rs = new RecordSet("SELECT * FROM Optionen", Db);
            int DbVersion = rs.GetLong("Version");
            if (rs.GetValue("Benutzer") != UserName)
            {
                rs.SetValue("Benutzer", UserName);
                rs.Update();
            }
            rs.Close();
            return DbVersion;
        }

        /// <summary>
        /// Zeigt fällige geplante Zahlungseingänge an
        /// </summary>
        private static void CheckPlanEingangFaellig()
        {
            bool ShowMsg = false;
            bool Repeat = false;
            // Skipped for demo data, without the DauerPlanen permission, or when the PlanBuchung
            // flag is off.
            if (IsDemoDaten) return;
            if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DauerPlanen)) return;
            if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.PlanBuchung))
            {
                // Scans planned entries of Typ 32 for an execution date before today, a non-empty
                // date and a Status other than 4. With Repeat false, the scan stops at the first
                // such entry.
                RecordSet rsBest = new RecordSet("SELECT * FROM Bestand WHERE Typ = 32", Db);
                if (rsBest.State() == eStates.OPEN)
                {
                    rsBest.MoveFirst();
                    if (!rsBest.EOF)
                    {
                        string AusfDat;
                        while (!rsBest.EOF)
                        {
                            AusfDat = rsBest.GetValue("AusfDatum");
                            DateTime ausf = MibelixProcs.ConvHbci2Date(AusfDat);
                            if ((ausf < DateTime.Today) && (AusfDat != "") && (rsBest.GetLong("Status") != 4))
                            {
                                if (Repeat)
                                {
                                    if (rsBest.GetLong("Flags") != 2)
                                        ShowMsg = true;
                                }
                                else
                                {
                                    ShowMsg = true;
                                    break;
                                }
                            }
                            rsBest.MoveNext();
                        }
                        if (ShowMsg)
                        {
                            // Income bookings from the last 60 days, sorted by account and booking
                            // id, are passed to the dialog together with rsBest, which is still on
                            // the entry where the scan stopped. Both references are cleared on the
                            // form after it closes.
                            RecordSet rsUms = new RecordSet("SELECT * FROM Umsätze WHERE Buchungsdatum > '" + MibelixProcs.ConvDate2Hbci(DateTime.Today.AddDays(-60))
                                        + "' AND Einnahme = 1 ORDER BY KontoID, BuchungsID", Db);
                            if (rsUms.State() == eStates.OPEN)
                            {
                                rsUms.MoveFirst();
                                var frm = new frmPlanEingang();
                                frm.Owner = Global.MainWin;
                                frm.rsUms = rsUms;
                                frm.rsPlan = rsBest;
                                frm.Faellig = true;
                                frm.ShowDialog();
                                frm.rsUms = null;
                                frm.rsPlan = null;
                            }
                            rsUms.Close();
                            rsUms = null;
                        }
                    }
                    rsBest.Close();
                    rsBest = null;
                }
            }
        }

        private static void CheckManualBackup()
        {
            Log.Add("CheckManualBackup: Start");
            string BackupWarn = MibelixOption.GetSetting(MibelixOption.mibelixSettings.BackupWarn);
            Log.Add("CheckManualBackup: BackupWarn = " + BackupWarn);
            // BackupWarn is a number of days; 0 or a non-numeric value turns the manual-backup
            // reminder off.
            int x = MibelixProcs.StringToInt(BackupWarn);
            Log.Add("CheckManualBackup: x = " + x);
            if (x > 0)
            {
                BackupWarn = MibelixOption.GetSetting(MibelixOption.mibelixSettings.BackupManLast);
                Log.Add("CheckManualBackup: BackupManLast = " + BackupWarn);
                // BackupManLast must be an 8-character date. When it is not, today's date is
                // stored instead, so the count of days starts at this login.
                if (BackupWarn.Length == 8)
                {
                    DateTime last = MibelixProcs.ConvHbci2Date(BackupWarn);
                    if (!MibelixOption.Flag.BackupWarn)
                    {
                        MibelixOption.Flag.BackupWarn = true;
                    }
                    // The warning appears only when strictly more days than x have passed: with x
                    // = 30, a backup 31 days ago warns and one 30 days ago does not.
                    if ((DateTime.Today - last).Days > x)
                    {
                        Log.Add("CheckManualBackup: ShowMsg Tage " + x);
                        if (MibelixOption.MsgBox("Sie haben für diese Datenbank seit über " + x.ToString() + " Tagen keine manuelle Datensicherung angelegt." + Environment.NewLine + "Möchten Sie die manuelle Datensicherung jetzt starten?",
                                "Datensicherung", MessageBoxButton.YesNo, MessageBoxImage.Question, MibelixOption.mibelixFlags.Backup)
                                == MessageBoxResult.Yes)
                        {
                            Log.Add("CheckManualBackup: DoBackup");
                            Global.MainWin.DoBackup(eModus.Manual);
                        }

                        // The Backup flag belongs to the message box. If it is off after the
                        // dialog, the reminder is disabled by setting BackupWarn to "0", and the
                        // user is told where to turn it on again.
                        if (!MibelixOption.GetFlag(MibelixOption.mibelixFlags.Backup))
                        {
                            Log.Add("CheckManualBackup: ClearFlag");
                            MibelixOption.SetSetting(MibelixOption.mibelixSettings.BackupWarn, "0");
                            MibelixOption.MsgBox("Sie können diese Warnung über\n'Extras' > 'Optionen' > 'Datensicherung'\nwieder aktivieren."
                                + Environment.NewLine + "Dort können Sie auch die Anzahl der Tage einstellen, nach denen jeweils eine Warnung erfolgt.", "Datensicherung");
                        }

                    }
                }
                else
                {
                    BackupWarn = MibelixProcs.TodayHbci();
                    Log.Add("CheckManualBackup: SetDate " + BackupWarn);
                    MibelixOption.SetSetting(MibelixOption.mibelixSettings.BackupManLast, BackupWarn);
                }
            }
        }

        public static void SetzeAktivesKonto(int KontoID)
        {
            // Ids of 0 or less mean "all accounts". In that case AlleKonten is set and AktivKonto
            // and AktivKontoId stay as they are.
            if (KontoID <= 0)
            {
                AlleKonten = true;
                return;
            }
            KontoDaten KtoData = User.Konten.ItemByID(KontoID);
            SetzeAktivesKonto(KtoData);
        }

        public static void SetzeAktivesKonto(KontoDaten kto)
        {
            // AlleKonten is cleared even when kto is null. A null account leaves the previous
            // AktivKonto and id unchanged.
            AlleKonten = false;
            if (kto != null)
            {
                AktivKonto = kto;
                AktivKontoId = kto.KontoID;
                Konten.AktivKontoID = kto.KontoID;
                // The choice is mirrored into the account list and the AktivKontoID setting, so
                // the same account can be restored at the next start.
                MibelixOption.Setting.AktivKontoID = AktivKontoId.ToString(); 
            }
        }

        public static void SetzeAktivesKonto(MibelixComboBox cbo)
        {
            // Goes through the id overload, so a combo item whose KontoID is 0 or less selects all
            // accounts. Items that are not KontoDaten are ignored.
            KontoDaten k = cbo.SelectedItem as KontoDaten;
            if (k != null)
            {
                SetzeAktivesKonto(k.KontoID);
            }
        }

        public static string SaldoString
        {
            get
            {
                // Three outcomes: "kein Saldo" when there is no active account or no balance, an
                // empty string without the Saldo right for that account, and otherwise the
                // formatted balance with its currency, prefixed by the balance date when
                // SaldoStand is set.
                if (AktivKonto == null || string.IsNullOrWhiteSpace(AktivKonto.Saldo))
                {
                    return "kein Saldo";
                }
                else if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.Saldo, AktivKontoId))
                {
                    if (string.IsNullOrWhiteSpace(AktivKonto.SaldoStand))
                    {
                        return "Saldo " + AktivKonto.KontoWährung + " " + MibelixProcs.FormatBetragOut(AktivKonto.Saldo);
                    }
                    else
                    {
                        return "Saldo vom " + MibelixProcs.ConvHbci2DateString(AktivKonto.SaldoStand) + " " + AktivKonto.KontoWährung + " " + MibelixProcs.FormatBetragOut(AktivKonto.Saldo);
                    }
                }
                return "";
            }
        }

        public static void FillKonten()
        {
            // With FillByUser allowed, only the accounts for UserName are loaded. If the previous
            // active id is not among them, the first account becomes active; an empty list leaves
            // AktivKonto null.
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.FillByUser))
                Konten.Fill(Db, mibelixKontoTyp.Alle, UserName);
            else Konten.Fill(Db);
            AktivKonto = User.Konten.ItemByID(User.AktivKontoId);
            if (AktivKonto == null)
            {
                if (User.Konten.Count > 0)
                {
                    AktivKonto = User.Konten.Items[0];
                    User.AktivKontoId = AktivKonto.KontoID;
                }
            }
            clsPages.Refresh(MibelixOption.mibelixPages.Archiv);

        }

        public static void FillKontoListe(MibelixKontoListe ktoListe, MibelixOption.mibelixPages page, bool SelectAlleKonten)
        {
            bool IsCountEnabled = false;
            // Every account type bit is allowed until a page narrows the filter below.
            mibelixKontoTyp IsFilter = (mibelixKontoTyp)(MibelixConst.All24Bit);
            int x = 0;
            RecordSet rs = null;
            bool SingleChoice = false;
            bool Radiobtn = false;
            bool ShowIcon = MibelixOption.Flag.AnzKontenIcon;
            bool ShowSaldo = MibelixOption.Flag.AnzKontenSaldo;
            ktoListe.Clear();
            // Each page sets the allowed account types, single choice or radio buttons, and
            // optionally a recordset of pending items per account, whose count is shown next to
            // the account name.
            switch (page)
            {
                case MibelixOption.mibelixPages.Aenderung:
                case MibelixOption.mibelixPages.NeuUeberrw:
                case MibelixOption.mibelixPages.NeuLast:
                    SingleChoice = true;
                    rs = new RecordSet("SELECT Typ, KontoID FROM Aufträge where Typ = " + 0, Db);
                    if (rs.RecordCount > 0) IsCountEnabled = true;
                    break;
                case MibelixOption.mibelixPages.Eingang:
                    rs = new RecordSet("SELECT Lesestatus, KontoID FROM Umsätze where LeseStatus <> " + 0, Db);
                    if (rs.RecordCount > 0) IsCountEnabled = true;
                    break;
                case MibelixOption.mibelixPages.AusgUeberw:
                case MibelixOption.mibelixPages.AusgLast:
                case MibelixOption.mibelixPages.AusgDauer:
                    IsFilter = mibelixKontoTyp.Zahl | mibelixKontoTyp.DC | mibelixKontoTyp.Zahlkarte;
                    rs = new RecordSet("SELECT Lesestatus, KontoID FROM Umsätze where LeseStatus <> " + 0, Db);
                    if (rs.RecordCount > 0) IsCountEnabled = true;
                    break;
                case MibelixOption.mibelixPages.NeuAbruf:
                    IsFilter = mibelixKontoTyp.Zahl;
                    break;
                case MibelixOption.mibelixPages.Auszug:
                    IsFilter = mibelixKontoTyp.Zahl;
                    rs = new RecordSet("SELECT Flags, KontoID FROM Auszüge where Flags = " + 128, Db);
                    break;
                case MibelixOption.mibelixPages.Fremd:
                case MibelixOption.mibelixPages.Auswertung:
                case MibelixOption.mibelixPages.Vergleich:
                    IsFilter = mibelixKontoTyp.Fremd;
                    break;
                case MibelixOption.mibelixPages.GeldKarte:
                    IsFilter = mibelixKontoTyp.Girokonto;
                    break;
                case MibelixOption.mibelixPages.Termine:
                    IsFilter = mibelixKontoTyp.Girokonto;
                    break;
                case MibelixOption.mibelixPages.NeuBudget:
                case MibelixOption.mibelixPages.AenderBudget:
                case MibelixOption.mibelixPages.AuftrBudget:
                    Radiobtn = true;
                    IsFilter = mibelixKontoTyp.Zahl | mibelixKontoTyp.Zahlkarte | mibelixKontoTyp.DravilinCard;
                    break;
                case MibelixOption.mibelixPages.Depot:
                    SingleChoice = true;
                    IsFilter = mibelixKontoTyp.Depot;
                    break;
                case MibelixOption.mibelixPages.AenderSammel:
                    SingleChoice = true;
                    IsFilter = mibelixKontoTyp.Zahl;
                    rs = new RecordSet("SELECT Kennung, Turnus, KontoID FROM Sammelaufträge where (" +
                        "Kennung = 'HKSUB' OR Kennung = 'HKCCM' or Kennung = 'HKCME' or Kennung = 'HKSLA' OR Kennung = 'HKDME' or Kennung = 'HKBME'" +
                        "  OR Kennung = 'HKDMC') AND Status = " + 0
                        + " AND Turnus = 0", Db);
                    break;
            }
            // The count display is enabled whenever a recordset has rows. This also covers the
            // Auszug and AenderSammel queries, which do not set it in their own case.
            if (rs != null)
            {
                if (rs.RecordCount > 0) IsCountEnabled = true;
            }
            foreach (KontoDaten k in User.Konten.Items)
            {
                ImageSource kico = null;
                // Icons are loaded for the first 500 accounts only; x counts every account, icon
                // or not.
                if (ShowIcon && x < 500)
                {
                    kico = Global.Images.KontoIconByName(k.Icon).Image;
                }
                x++;
                string ksaldo = "";
                if (ShowSaldo)
                {
                    // A balance is shown only when balances are enabled, the user has the Saldo
                    // right for the account and a balance exists.
                    if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.Saldo, k.KontoID))
                    {
                        if (!string.IsNullOrWhiteSpace(k.Saldo))
                        {
                            ksaldo = MibelixProcs.FormatBetragOut(k.Saldo) + " " + k.KontoWährung;
                        }
                    }
                }
                bool IsNewVisible = false;
                string Title = k.ToString();
                if (IsCountEnabled)
                {
                    // The recordset is filtered to one account at a time. With 3 matching rows,
                    // the title becomes "Name (3)" and the new-items marker is shown.
                    rs.Filter("KontoID = " + k.KontoID.ToString());
                    int x1 = rs.RecordCount;
                    if (x1 > 0)
                    {
                        Title += " (" + x1 + ")";
                        IsNewVisible = true;
                    }
                }
                // An account is selectable when its type shares at least one bit with the page
                // filter. Some pages then also require a specific right: NeuAbruf needs a payment
                // account with NeuZahlung, AenderSammel a Sammel account with NeuZahlung, and the
                // outgoing pages NeuSammel.
                bool IsEnabled = ((k.KontoTyp & IsFilter) > 0);
                if (IsEnabled)
                {
                    if (page == MibelixOption.mibelixPages.NeuAbruf)
                    {
                        IsEnabled = (k.KontoTyp == mibelixKontoTyp.Zahl || k.IsZahlKonto) && MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.NeuZahlung, k.KontoID);
                    }
                    else if (page == MibelixOption.mibelixPages.AenderSammel)
                    {
                        IsEnabled = k.IsSammelKonto && MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.NeuZahlung, k.KontoID);
                    }
                    else if (page == MibelixOption.mibelixPages.AusgUeberw || page == MibelixOption.mibelixPages.AusgLast || page == MibelixOption.mibelixPages.AusgDauer)
                    {
                        IsEnabled = MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.NeuSammel, k.KontoID);
                    }
                }
                ktoListe.Add(Title, ksaldo, k.KontoID, kico, "", k.IBAN, IsNewVisible, IsEnabled);
            }
            // SingleChoice and Radiobtn are combined into one flag for the list's display mode.
            ktoListe.Show(MibelixOption.Flag.AnzKontenNeuLink, SingleChoice | Radiobtn, Global.Images.IconByName("alle_banken").Image);
            // Single-choice pages can start on "all accounts" (id 0) when the caller asks for it.
            // Otherwise the list preselects the active account.
            if (SingleChoice && SelectAlleKonten)
            {
                ktoListe.KontoID = 0;
                AlleKonten = true;
            }
            else
            {
                ktoListe.KontoID = AktivKontoId;
            }
        }

        private static void UserSaveFlagsLoad()
        {
            // Under Is4AugenPrinzip both save flags are forced on. Otherwise they are read from
            // the first Daten row of Typ 16 by looking for the UserBuch and UserSend markers in
            // its text, and default to false when there is no row.
            if (Is4AugenPrinzip)
            {
                SaveBuch = true;
                SaveSend = true;
            }
            else
            {
                RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = 16", Db);
                SaveSend = false;
                SaveBuch = false;
                if (!(rs.EOF))
                {
                    string flags = rs.GetValue("Daten");
                    if (flags.IndexOf("UserBuch") >= 0) SaveBuch = true;
                    if (flags.IndexOf("UserSend") >= 0) SaveSend = true;
                }
                rs.Close();
            }
        }

        public static void SetMainWinTitle()
        {
            // The title is built from the configured form title and company. In archive mode it
            // gets an archive suffix; otherwise it shows the user name, a 4-Augen note when
            // active, and today's date, so it has to be rebuilt after the user changes.
            string sTitle = MibelixOption.GetSetting(MibelixOption.mibelixSettings.win_FormTitle) + " " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.UserFirma);
            if (Archiv)
            {
                Global.MainWin.Title = sTitle + " - ARCHIV ANZEIGEN";
            }
            else
            {
                if (Is4AugenPrinzip)
                {
                    Global.MainWin.Title = sTitle + " - " + UserName + " mit 4 Augen-Prinzip -  " + DateTime.Today.ToShortDateString();
                }
                else
                {
                    Global.MainWin.Title = sTitle + " - " + UserName + "  -  " + DateTime.Today.ToShortDateString();
                }
            }

        }

        public static bool Is4AugenPrinzip
        {
            get
            {
                // The first true result is cached in Is4Augen. After that, the e-mail of
                // Global.Comm.User is no longer checked, and the log entry is written only once.
                if (Is4Augen) return true;
                else if (Global.Comm.User.EMail.StartsWith("support@example"))
                {
                    Log.Add("4-Augen-Prinzip aktiviert");
                    Is4Augen = true;
                    return true;
                }
                return false;
            }
        }

        public static bool UserCanEdit(string SignaturAusDB, bool ShowMsg=false)
        {
            if (Is4AugenPrinzip)
            {
                string usr, cust;
                // The creator's name is taken from the stored signature. Orders without a recorded
                // creator can always be edited; otherwise only the creator may edit them.
                clsUserSave.AuftrGetSavedUser(SignaturAusDB, out usr, out cust);
                if (!string.IsNullOrEmpty(usr))
                {
                    if (usr != User.UserName)
                    {
                        if (ShowMsg)
                        {
                            MessageBox.Show("Dieser Auftrag wurde von " + usr + " angelegt und darf nur von diesem bearbeitet werden.", "4 Augen Prinzip aktiviert");
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        public static bool UserCanSend(string SignaturAusDB, bool ShowMsg=false)
        {
            if (Is4AugenPrinzip)
            {
                string usr, cust;
                // The opposite rule of UserCanEdit: when a creator is recorded, that same user may
                // not send the order, so someone else has to.
                clsUserSave.AuftrGetSavedUser(SignaturAusDB, out usr, out cust);
                if (!string.IsNullOrEmpty(usr))
                {
                    if (usr == User.UserName)
                    {
                        if (ShowMsg)
                        {
                            MessageBox.Show("Dieser Auftrag wurde von " + usr + " angelegt und darf von diesem nicht gesendet werden.", "4 Augen Prinzip aktiviert");
                        }
                        return false;
                    }
                }
            }
            return true;
        }

    }
}
