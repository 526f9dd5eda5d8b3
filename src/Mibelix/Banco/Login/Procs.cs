/*
 * Login helpers for the user list and for the program password stored in each database. FindUser
 * and AddUser work on the user list. LesePasswort reads the stored password, and for restricted
 * users their rights, from an already open connection. PasswordExists and CheckPassword open and
 * close the database around LesePasswort, and ChangePassword writes a new password combined with a
 * key.
 */
using System;
using System.IO;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Login
{
    /// <summary>
    /// Hilfsfunktionen der Anmeldung: Benutzerliste (Userdat8.udb) und Programm-Passwort der Datenbank
    /// (Optionen.Passwort; bei eingeschränkten Benutzern Benutzer.Rechte = Passwort + "\0" + Rechte).
    /// </summary>
    public static partial class Procs
    {
        /// <summary>Eintrag des Benutzers in der Benutzerliste (offen in cnn) oder null</summary>
        public static RecordSet FindUser(ref Connection cnn, int UserID)
        {
            // On success the connection stays open and rs points at the user's row, and the caller
            // must close both; on failure both are closed and null is returned.
            cnn = UserList.Open();
            if (cnn == null) return null;
            RecordSet rs = new RecordSet("SELECT * FROM UserDaten", cnn);
            if (rs.Find("UserId", UserID.ToString())) return rs;
            rs.Close();
            cnn.Close();
            return null;
        }

        public static void AddUser(int UserID, string Name, string DbPath, string IniFile)
        {
            UserList.Add(UserID, Name, DbPath, IniFile, false);
        }

        public static bool IsSqliteDB(string DbPath)
        {
            // The extension compares case-insensitively, e.g. Daten.ALFDB8 gives true; a null path
            // gives false.
            string e = Path.GetExtension(DbPath ?? "").ToLower();
            return e == ".alfdb8" || e == ".alfdb7";
        }

        //---------------------------------------------------------------------------
        // Gespeichertes Passwort dieses Benutzers (eingeschränkt: aus Benutzer.Rechte, sonst Optionen.Passwort)
        internal static string LesePasswort(UserData usr, Connection db)
        {
            if (usr.Eingeschr)
            {
                RecordSet rb = new RecordSet("SELECT * FROM Benutzer", db);
                // No Benutzer row with this name gives null, which PasswordExists reads as no
                // password and CheckPassword as a failed check.
                if (!rb.Find("Name", usr.UserName)) { rb.Close(); return null; }
                string s = rb.GetValue("Rechte");
                // Rechte holds password and rights split at the first NUL: abc\0XYZ gives password
                // abc and rights XYZ; without a NUL the whole value is the password and the rights
                // are empty.
                int i = s.IndexOf('\0');
                usr.EingeschrBenutzerId = rb.GetLong("ID");
                usr.Rechte = i < 0 ? "" : s.Substring(i + 1);
                rb.Close();
                return i < 0 ? s : s.Substring(0, i);
            }
            // Unrestricted users read the first Optionen row; PwdResetAllowed is set when Zusatz
            // contains PwdReset.
            RecordSet rs = new RecordSet("SELECT * FROM Optionen", db);
            string p = rs.GetValue("Passwort");
            usr.PwdResetAllowed = (rs.GetValue("Zusatz") ?? "").Contains("PwdReset");
            rs.Close();
            return p;
        }

        public static bool PasswordExists(UserData usr)
        {
            Connection db = clsSecure.OpenConnection(usr.DbPath);
            // A database that cannot be opened counts as having no password.
            if (db == null) return false;
            string p = LesePasswort(usr, db);
            db.Close();
            return usr.Eingeschr ? !string.IsNullOrEmpty(p) : clsSecure.acPwdExists(p ?? "");
        }

        public static bool CheckPassword(ref UserData usr, string Pwd)
        {
            Connection db = clsSecure.OpenConnection(usr.DbPath);
            if (db == null) return false;
            string p = LesePasswort(usr, db);
            db.Close();
            if (p == null) return false;
            // Restricted users compare plain text; all others go through acCheckPwd against the
            // stored value.
            return usr.Eingeschr ? p == Pwd : clsSecure.acCheckPwd(Pwd, p);
        }

        /// <summary>Fragt das Passwort ab und prüft es.</summary>
        public static bool GetAndCheckPwd(ref UserData usr, ref string Pwd)
        {
            Pwd = MibelixOption.InputBox("Bitte geben Sie das Passwort der Datenbank ein", "Passwort", false);
            // An empty entry fails at once, without opening the database.
            return Pwd != "" && CheckPassword(ref usr, Pwd);
        }

        /// <summary>Setzt das Programm-Passwort (leer: keins) und den Benutzernamen einer Datenbank.</summary>
        public static bool ChangePassword(string DbPath, string Pwd, bool ResetAllowed, string UserName)
        {
            Connection db = clsSecure.OpenConnection(DbPath);
            if (db == null) return false;
            RecordSet rs = new RecordSet("SELECT * FROM Optionen", db);
            // An empty password is stored as an empty string; otherwise the password combined with
            // the key from acGetUniqueKey is stored.
            rs.SetValue("Passwort", string.IsNullOrEmpty(Pwd) ? "" : clsSecure.acCombinePwdAndKey(Pwd, clsSecure.acGetUniqueKey()));
            rs.SetValue("Benutzer", UserName);
            // Any PwdReset marker is removed first and added back once when allowed, so repeated
            // calls never stack it.
            string z = (rs.GetValue("Zusatz") ?? "").Replace("PwdReset", "");
            rs.SetValue("Zusatz", ResetAllowed ? z + "PwdReset" : z);
            rs.Update();
            rs.Close();
            db.Close();
            return true;
        }

        /// <summary>
        /// Prüft, ob die Datenbank eine Version-8-Datenbank ist; eine Version-7-Datenbank (.alfdb7) wird nach
        /// Rückfrage mit ConvertTo8 umgewandelt und DbPath auf die neue Datei gesetzt.
        /// </summary>
        public static bool CheckIsOldDb(ref string DbPath, int UserID)
        {
            // Anything not ending in .alfdb7 passes; for .alfdb7 only the notice is shown and
            // false is returned, with DbPath left unchanged.
            if (!DbPath.EndsWith(".alfdb7", StringComparison.OrdinalIgnoreCase)) return true;
            System.Windows.MessageBox.Show("Diese Datenbank stammt aus einer älteren Version. Bitte übernehmen Sie sie mit dem Programm ConvertTo8.",
                "Datenbank", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            return false;
        }
    }
}
