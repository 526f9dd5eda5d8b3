/*
 * Logs a user in from the user list, switches, creates, edits and deletes users, and manages the
 * restricted users that share one database. Login, LoginX and AddUser all end in Anmelden.
 * Anmelden resolves a missing database through the DbNotFound dialog, applies rights via
 * SetzeRechte, marks the user active and returns ID, name and path through ref parameters. The
 * logged-in user and the restricted user's Benutzer ID are kept in static fields, so every
 * instance sees the same login until Disconnect clears it. EditUser and ConvertToSQLServer work on
 * that logged-in user.
 */
using System;
using System.IO;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Login
{
    /// <summary>
    /// Anmelden, Wechseln, Anlegen, Bearbeiten und Löschen der Benutzer (Userdat8.udb) und der eingeschränkten
    /// Benutzer einer Datenbank. Nach der Anmeldung sind Einstellungsdatei und Rechte des Benutzers gesetzt.
    /// </summary>
    public class MibelixLogin
    {
        public enum UserMode { Lesen, Ersetzen, Hinzufuegen, TestRechte }
        /// <summary>
        /// InvalidBenutzer means no user has that name; InvalidBenutzer2 means the user's database
        /// file is missing; UserAbort means Anmelden did not complete, e.g. because the rights
        /// could not be set.
        /// </summary>
        public enum LoginXResult { OK, UserAbort, InvalidPassword, InvalidBenutzer, InvalidBenutzer2 }

        /// <summary>
        /// UserID returned when the first-run wizard chose demo data; that path returns before
        /// Anmelden, so no rights are set and mUser is not assigned.
        /// </summary>
        const int USERID_DEMO = 999;
        static UserData mUser;              // angemeldeter Benutzer
        static int mLocalID;                // Benutzer.ID des eingeschränkten Benutzers (Rechte-Test: der geprüfte)

        /// <summary>
        /// Instance property over the static mLocalID, so setting it on one instance changes it for
        /// all instances.
        /// </summary>
        public int UserLocalID
        {
            get { return mLocalID; }
            set { mLocalID = value; }
        }

        //---------------------------------------------------------------------------
        /// <summary>Anmeldung beim Programmstart; ohne Benutzer startet der Assistent für den ersten Benutzer.</summary>
        public bool Login(ref int UserID, ref string UserName, ref string DbPath)
        {
            // Only the switch list is filled here; when it is empty, the first-user wizard runs
            // and the list is filled again afterwards.
            Global.Owner = MibelixOption.Owner;
            UserList.FillWechselList();
            if (UserList.Items.Count == 0)
            {
                Wizard wiz = new Wizard(true);
                wiz.ShowDialog();
                if (!wiz.Result) return false;
                if (wiz.DemoDaten)
                {
                    UserID = USERID_DEMO;
                    UserName = "Musterkunde";
                    return true;
                }
                UserList.FillWechselList();
            }
            UserData usr = null;
            // The dialog is skipped only for a single unrestricted user whose database exists and
            // has no password. In every other case the user picks in UserChange, and a cancelled
            // dialog leaves usr null, so Anmelden returns false.
            if (UserList.Items.Count == 1 && !UserList.Items[0].Eingeschr && File.Exists(UserList.Items[0].DbPath)
                && !Procs.PasswordExists(UserList.Items[0]))
                usr = UserList.Items[0];
            else
            {
                UserChange frm = new UserChange(false);
                frm.ShowDialog();
                usr = frm.User;
            }
            return Anmelden(usr, ref UserID, ref UserName, ref DbPath);
        }

        /// <summary>Anmeldung ohne Dialog mit Name und Passwort</summary>
        public LoginXResult LoginX(ref int UserID, ref string UserName, ref string Password, ref string DbPath)
        {
            // Uses the full list rather than the switch list; names compare case-insensitively,
            // and when several names are equal the last one wins.
            UserList.Fill();
            UserData usr = null;
            foreach (UserData u in UserList.Items)
                if (string.Equals(u.UserName, UserName, StringComparison.OrdinalIgnoreCase)) usr = u;
            if (usr == null) return LoginXResult.InvalidBenutzer;
            if (!File.Exists(usr.DbPath)) return LoginXResult.InvalidBenutzer2;
            // A password is checked only when the database has one; otherwise any Password is
            // accepted.
            if (Procs.PasswordExists(usr) && !Procs.CheckPassword(ref usr, Password)) return LoginXResult.InvalidPassword;
            return Anmelden(usr, ref UserID, ref UserName, ref DbPath) ? LoginXResult.OK : LoginXResult.UserAbort;
        }

        /// <summary>Abmelden des angemeldeten Benutzers</summary>
        public void Disconnect()
        {
            // Clears the shared login state for every instance; rights already set through
            // MibelixOption are left as they are.
            mUser = null;
            mLocalID = 0;
        }

        // Übernimmt den gewählten Benutzer: Einstellungsdatei, Rechte, aktiver Eintrag
        bool Anmelden(UserData usr, ref int UserID, ref string UserName, ref string DbPath)
        {
            // Repeats while the database file is missing. After each DbNotFound dialog the list is
            // reloaded and the user is fetched again by ID, so a changed path is picked up.
            // Cancelling returns false, and a user no longer in the list ends the loop with null.
            while (usr != null && !File.Exists(usr.DbPath))
            {
                DbNotFound dnf = new DbNotFound(false) { User = usr, Owner = Global.Owner };
                dnf.ShowDialog();
                if (!dnf.Result) return false;
                UserList.Fill();
                usr = UserList.ItemByID(usr.UserID);
            }
            // Failing rights stop the login before mUser or the ref parameters change, so they
            // keep their old values.
            if (usr == null || !SetzeRechte(usr)) return false;
            if (!usr.Aktiv) UserList.SetAktiv(usr);
            mUser = usr;
            UserID = usr.UserID;
            UserName = usr.UserName;
            DbPath = usr.DbPath;
            // The settings file is switched only when the user has one; otherwise the current one
            // stays.
            if (!string.IsNullOrEmpty(usr.IniFile)) MibelixOption.SettingsFile = usr.IniFile;
            Log.DoLog("Login: " + usr.UserName + " / " + usr.DbPath);
            return true;
        }

        // Eingeschränkte Benutzer bekommen ihre Rechte aus der Tabelle Benutzer, alle anderen alle Rechte.
        // Ohne lesbare Zeile mit Rechten (fehlt, umbenannt, leer oder kaputt) hat ein eingeschränkter Benutzer keine Rechte: false.
        static bool SetzeRechte(UserData usr)
        {
            // Reset first, so a previous restricted user's ID does not survive a switch to an
            // unrestricted user or a failed lookup.
            mLocalID = 0;
            string rechte = "";
            if (usr.Eingeschr)
            {
                // A database that cannot be opened leaves rechte empty and so gives no rights.
                Connection db = clsSecure.OpenConnection(usr.DbPath);
                if (db != null)
                {
                    // LesePasswort fills usr.Rechte and usr.EingeschrBenutzerId as a side effect;
                    // it returns null when no Benutzer row has this name.
                    if (Procs.LesePasswort(usr, db) != null) { rechte = usr.Rechte; mLocalID = usr.EingeschrBenutzerId; }
                    db.Close();
                }
                if (string.IsNullOrEmpty(rechte)) return MibelixOption.Rechte.KeineRechte();
            }
            // Unrestricted users reach this point with an empty string.
            return MibelixOption.Rechte.ParseRights(rechte);
        }

        //---------------------------------------------------------------------------
        public bool ChangeUser(ref int UserID, ref string UserName, ref string DbPath, ref string SettingsFile, bool FromDemo)
        {
            // Unlike Anmelden, a missing database fails at once without the DbNotFound dialog, the
            // settings file is handed back to the caller instead of being set in MibelixOption,
            // and nothing is logged.
            Global.Owner = MibelixOption.Owner;
            UserChange frm = new UserChange(FromDemo);
            frm.ShowDialog();
            UserData usr = frm.User;
            if (usr == null || !File.Exists(usr.DbPath) || !SetzeRechte(usr)) return false;
            if (!usr.Aktiv) UserList.SetAktiv(usr);
            mUser = usr;
            UserID = usr.UserID;
            UserName = usr.UserName;
            DbPath = usr.DbPath;
            SettingsFile = usr.IniFile;
            return true;
        }

        /// <summary>Neuer Benutzer über den Assistenten; er wird angemeldet. Mehr als ein Benutzer: Freischaltung UserFull.</summary>
        public bool AddUser(ref int UserID, ref string UserName, ref string DbPath)
        {
            // The UserFull check comes first, so without it no wizard is shown.
            if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.UserFull, true)) return false;
            Global.Owner = MibelixOption.Owner;
            UserList.Fill();
            // Highest ID before the wizard; only a higher ID afterwards counts as a new user, and
            // the user with that highest ID is the one logged in.
            int max = UserList.MaxID;
            Wizard wiz = new Wizard(false);
            wiz.ShowDialog();
            if (!wiz.Result) return false;
            UserList.Fill();
            if (UserList.MaxID <= max) return false;
            return Anmelden(UserList.ItemByID(UserList.MaxID), ref UserID, ref UserName, ref DbPath);
        }

        /// <summary>Name und Passwort des angemeldeten Benutzers ändern</summary>
        public bool EditUser(ref int UserID, ref string UserName, ref string DbPath)
        {
            if (mUser == null) return false;
            string name = MibelixOption.InputBox("Benutzer bearbeiten", "Name des Benutzers:", mUser.UserName);
            // A cancelled or blank input ends without changes; the name is trimmed before the
            // duplicate check.
            if (string.IsNullOrWhiteSpace(name)) return false;
            name = name.Trim();
            // The duplicate check runs only when the name actually changes.
            if (name != mUser.UserName && UserList.Exists(name))
            {
                MibelixOption.MsgBox("Ein Benutzer mit diesem Namen existiert bereits.", "Benutzer bearbeiten");
                return false;
            }
            // null keeps the password as it is; an empty entry clears it, because ChangePassword
            // then stores an empty string.
            string pwd = null;
            if (MibelixOption.MsgBox("Möchten Sie das Passwort der Datenbank ändern?", "Benutzer bearbeiten",
                System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
            {
                pwd = MibelixOption.InputBox("Neues Passwort (leer: kein Passwort):", "Passwort", false);
                // Both entries must be equal; otherwise nothing is changed, not even the name.
                if (MibelixOption.InputBox("Neues Passwort wiederholen:", "Passwort", false) != pwd)
                {
                    MibelixOption.MsgBox("Die eingegebenen Passwörter sind nicht identisch!", "Passwort");
                    return false;
                }
            }
            Connection cnn = null;
            // FindUser opens cnn and positions rs on the user's row; both must be closed here.
            RecordSet rs = Procs.FindUser(ref cnn, mUser.UserID);
            if (rs == null) return false;
            rs.SetValue("Name", name);
            rs.Update();
            rs.Close();
            cnn.Close();
            // ChangePassword also writes the new name into the database's Optionen row.
            if (pwd != null) Procs.ChangePassword(mUser.DbPath, pwd, mUser.PwdResetAllowed, name);
            mUser.UserName = name;
            UserID = mUser.UserID;
            UserName = name;
            DbPath = mUser.DbPath;
            return true;
        }

        public bool DeleteUser()
        {
            Global.Owner = MibelixOption.Owner;
            UserChange frm = new UserChange(true) { DeleteUser = true };
            frm.ShowDialog();
            // Success is judged only by whether the dialog returned a user.
            return frm.User != null;
        }

        /// <summary>Neuer Datenbank-Pfad eines Benutzers (z. B. nach dem Umzug auf den SQL-Server)</summary>
        public bool ChangePath(int UserID, string NewDbPath)
        {
            Connection cnn = null;
            RecordSet rs = Procs.FindUser(ref cnn, UserID);
            if (rs == null) return false;
            // The path is stored relative to the program folder.
            rs.SetValue("Pfad", MibelixOption.GetRelativePath(NewDbPath, MibelixOption.GetSetting(MibelixOption.mibelixSettings.ExePath)));
            rs.Update();
            rs.Close();
            cnn.Close();
            return true;
        }

        /// <summary>
        /// Fragt Server und Datenbank ab, legt den Verweis darauf (*.alfsql8 neben der Datenbank des Benutzers, den der
        /// SQL-Konverter und 017 Vorschau lesen) an und gibt die Verbindung dorthin zurück (leer: abgebrochen).
        /// </summary>
        public string ConvertToSQLServer()
        {
            // Leaving either prompt blank, or cancelling it, returns an empty string before any
            // file is written.
            string server = MibelixOption.InputBox("SQL-Server-Umzug", "Name des SQL-Servers (z. B. PC\\SQLEXPRESS):", "");
            if (string.IsNullOrWhiteSpace(server)) return "";
            string db = MibelixOption.InputBox("SQL-Server-Umzug", "Name der Datenbank auf dem Server:", "BanCo8");
            if (string.IsNullOrWhiteSpace(db)) return "";
            server = server.Trim();
            db = db.Trim();
            // The reference file sits beside the logged-in user's database with its extension
            // replaced, e.g. Kasse.alfdb8 gives Kasse.alfsql8; mUser must be set.
            new System.Xml.Linq.XElement("dbserverproperties",
                new System.Xml.Linq.XElement("Server", server),
                new System.Xml.Linq.XElement("Database", db),
                new System.Xml.Linq.XElement("IntegratedSecurity", "true")).Save(Path.ChangeExtension(mUser.DbPath, ".alfsql8"));
            // The returned connection string uses Windows authentication, matching
            // IntegratedSecurity in the file.
            var sb = new System.Data.SqlClient.SqlConnectionStringBuilder { DataSource = server, InitialCatalog = db, IntegratedSecurity = true };
            return sb.ToString();
        }

        //---------------------------------------------------------------------------
        /// <summary>
        /// Eingeschränkte Benutzer dieser Datenbank in der Benutzerliste: Lesen gibt ihre Namen als "\tName1\tName2\t",
        /// Ersetzen entfernt den Eintrag des Namens, Hinzufuegen legt ihn für DbPath an, TestRechte merkt UserLocalID.
        /// </summary>
        public void UserLocal(UserMode Mode, ref string Name, string DbPath)
        {
            UserList.Fill();
            // The logged-in user's database takes precedence over the DbPath argument for reading
            // and removing entries.
            string aktDb = mUser != null ? mUser.DbPath : DbPath;
            switch (Mode)
            {
                case UserMode.Lesen:
                    // The result starts and ends with a tab: users A and B give "\tA\tB\t", and no
                    // users give "\t".
                    string s = "\t";
                    foreach (UserData u in UserList.Items)
                        if (u.Eingeschr && string.Equals(u.DbPath, aktDb, StringComparison.OrdinalIgnoreCase)) s += u.UserName + "\t";
                    Name = s;
                    // A restricted logged-in user without a Benutzer ID gets rights and ID read
                    // again.
                    if (mUser != null && mUser.Eingeschr && mLocalID == 0) SetzeRechte(mUser);
                    break;
                case UserMode.Ersetzen:
                    // Iterates a copy so that UserList.Delete can change Items during the loop;
                    // the name compares case-sensitively, the path case-insensitively.
                    foreach (UserData u in UserList.Items.ToArray())
                        if (u.Eingeschr && u.UserName == Name && string.Equals(u.DbPath, aktDb, StringComparison.OrdinalIgnoreCase))
                            UserList.Delete(u.UserID);
                    break;
                case UserMode.Hinzufuegen:
                    if (!string.IsNullOrEmpty(Name))
                        UserList.Add(UserList.MaxID + 1, Name, DbPath, mUser != null ? mUser.IniFile : UserList.NextIniName, true);
                    break;
                case UserMode.TestRechte:
                    // Only logs the name and the current mLocalID; no rights are changed.
                    Log.DoLog("Rechte-Test: " + Name + " (" + mLocalID + ")");
                    break;
            }
        }
    }
}
