/*
 * Keeps the users of the user database in memory. Fill rebuilds Items from table UserDaten in
 * UserId order, turning the stored paths, which are relative to ExePath, into full ones; Add and
 * Delete write the table and then call Fill, while SetAktiv updates both table and Items. MaxID,
 * NextDbName, NextIniName, Exists and ItemByID only read Items, so they match the table only after
 * a Fill.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Login
{
    /// <summary>
    /// Die Benutzer dieses PCs aus Userdat8.udb (Tabelle UserDaten: UserId, Name, Pfad, INIDatei, Aktiv, Benutzertyp;
    /// Pfade relativ zum Programmverzeichnis gespeichert).
    /// </summary>
    public static class UserList
    {
        const string USERFILE = "Userdat8.udb";

        public static List<UserData> Items = new List<UserData>();
        public static List<UserData> WechselList = new List<UserData>();
        /// <summary>Ziel einer Wiederherstellung beim Anlegen eines Benutzers</summary>
        public static string DbFileBackup { get; set; }

        public static string UserFile { get { return MibelixOption.GetSetting(MibelixOption.mibelixSettings.UserPath) + USERFILE; } }

        /// <summary>Öffnet die Benutzerliste; eine fehlende Datei wird mit leerer Tabelle angelegt.</summary>
        public static Connection Open()
        {
            string f = UserFile;
            bool neu = !File.Exists(f);
            // An empty file is written first so OpenUserDb has something to open, and the table is
            // created only for such a new file.
            if (neu) File.WriteAllBytes(f, new byte[0]);
            Connection cnn = clsSecure.OpenUserDb(f);
            if (cnn != null && neu)
                cnn.Execute("CREATE TABLE UserDaten (UserId INTEGER, Name TEXT, Pfad TEXT, INIDatei TEXT, Aktiv INTEGER, Benutzertyp INTEGER)");
            return cnn;
        }

        /// <summary>Liest alle Benutzer neu ein.</summary>
        public static void Fill()
        {
            // Items is replaced before opening, so if the database can't be opened the list stays
            // empty rather than holding the previous users.
            Items = new List<UserData>();
            Connection cnn = Open();
            if (cnn == null) return;
            RecordSet rs = new RecordSet("SELECT * FROM UserDaten ORDER BY UserId", cnn);
            string root = MibelixOption.GetSetting(MibelixOption.mibelixSettings.ExePath);
            while (!rs.EOF)
            {
                UserData u = new UserData();
                u.UserID = rs.GetLong("UserId");
                u.UserName = rs.GetValue("Name");
                u.DbPath = MibelixOption.GetFullPath(root, rs.GetValue("Pfad"));
                u.IniFile = MibelixOption.GetFullPath(root, rs.GetValue("INIDatei"));
                u.Aktiv = rs.GetBool("Aktiv");
                // Only Benutzertyp 1 marks a restricted user; every other value counts as
                // unrestricted.
                u.Eingeschr = rs.GetLong("Benutzertyp") == 1;
                // ADO is set when the path is neither recognised by IsSqliteDB nor ends in
                // .alfsql8, compared without regard to case.
                u.ADO = !Procs.IsSqliteDB(u.DbPath) && !u.DbPath.EndsWith(".alfsql8", StringComparison.OrdinalIgnoreCase);
                Items.Add(u);
                rs.MoveNext();
            }
            rs.Close();
            cnn.Close();
        }

        /// <summary>Liste für Anmelden und Benutzerwechsel</summary>
        public static void FillWechselList()
        {
            Fill();
            // A copy, so a later Fill that replaces Items leaves WechselList unchanged.
            WechselList = new List<UserData>(Items);
        }

        public static int MaxID
        {
            get
            {
                // Starts at 0, so with no users MaxID is 0 and the first user gets ID 1.
                int m = 0;
                foreach (UserData u in Items) if (u.UserID > m) m = u.UserID;
                return m;
            }
        }

        public static string NextDbName
        {
            // The next ID is padded to three digits: MaxID 4 gives HbDat005.alfdb8, while an ID of
            // 1000 would give four digits.
            get { return MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAppData) + "HbDat" + (MaxID + 1).ToString("000") + ".alfdb8"; }
        }

        public static string NextIniName
        {
            get { return MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAppData) + "BanCo" + (MaxID + 1).ToString("000") + ".aop8"; }
        }

        public static bool Exists(string Name)
        {
            foreach (UserData u in Items)
                if (string.Equals(u.UserName, Name.Trim(), StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        public static UserData ItemByID(int ID)
        {
            foreach (UserData u in Items) if (u.UserID == ID) return u;
            return null;
        }

        /// <summary>Neuer Eintrag; er wird der aktive Benutzer, wenn er kein eingeschränkter ist.</summary>
        public static void Add(int ID, string Name, string DbPath, string IniFile, bool Eingeschr)
        {
            Connection cnn = Open();
            string root = MibelixOption.GetSetting(MibelixOption.mibelixSettings.ExePath);
            RecordSet rs = new RecordSet("SELECT * FROM UserDaten", cnn);
            // An unrestricted new user clears Aktiv on every existing row before its own row is
            // added as active; a restricted one leaves those rows as they are and is stored
            // inactive.
            if (!Eingeschr)
                while (!rs.EOF) { rs.SetBool("Aktiv", false); rs.Update(); rs.MoveNext(); }
            rs.AddNew();
            rs.SetLong("UserId", ID);
            rs.SetValue("Name", Name);
            // Paths are stored relative to ExePath; Fill turns them back into full paths.
            rs.SetValue("Pfad", MibelixOption.GetRelativePath(DbPath, root));
            rs.SetValue("INIDatei", MibelixOption.GetRelativePath(IniFile, root));
            rs.SetBool("Aktiv", !Eingeschr);
            rs.SetLong("Benutzertyp", Eingeschr ? 1 : 0);
            rs.Update();
            rs.Close();
            cnn.Close();
            Fill();
        }

        public static void Delete(int ID)
        {
            Connection cnn = null;
            // FindUser sets cnn through the reference; the connection is closed only when a row
            // was found, and Fill runs in both cases.
            RecordSet rs = Procs.FindUser(ref cnn, ID);
            if (rs != null)
            {
                rs.Delete(true);
                rs.Close();
                cnn.Close();
            }
            Fill();
        }

        /// <summary>Markiert diesen Benutzer als den zuletzt angemeldeten.</summary>
        public static void SetAktiv(UserData User)
        {
            Connection cnn = Open();
            RecordSet rs = new RecordSet("SELECT * FROM UserDaten", cnn);
            while (!rs.EOF)
            {
                // Every row is rewritten, with Aktiv true only where UserId matches.
                rs.SetBool("Aktiv", rs.GetLong("UserId") == User.UserID);
                rs.Update();
                rs.MoveNext();
            }
            rs.Close();
            cnn.Close();
            foreach (UserData u in Items) u.Aktiv = u.UserID == User.UserID;
            // User may be an object other than the matching entry in Items, so its flag is set
            // directly as well.
            User.Aktiv = true;
        }
    }
}
