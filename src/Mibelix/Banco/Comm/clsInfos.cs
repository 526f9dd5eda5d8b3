/*
 * Manages info messages kept in the "messages" table of a separate local database file at
 * clsFileInfo.DbPath. clsInfos loads every row into Infos and tracks how many are unread, while
 * clsFileInfo writes or flags a single row. ReadFromDb and SaveToDb call CheckAndCopyDb first;
 * when the file is missing, it creates it by copying a template from the konRef settings folder.
 * Each operation opens its own connection through clsSecure.OpenConnection and closes it before
 * returning.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Comm
{
    public class clsInfos
    {
        public List<clsFileInfo> Infos = new List<clsFileInfo>();
        public int CountUnread = 0;
        public bool Loaded = false;

        /// <summary>
        /// intern: fügt ein Info hinzu
        /// </summary>
        /// <param name="info"></param>
        internal void Add(clsFileInfo info)
        {
            // Only updates the in-memory list and counter; nothing is written to the database.
            if (!info.IsRead) CountUnread++;
            Infos.Add(info);
        }

        /// <summary>
        /// intern: löscht ein Info aus der Datenbank
        /// </summary>
        /// <param name="DateiNr"></param>
        internal void Delete(int DateiNr)
        {
            Connection db = clsSecure.OpenConnection(clsFileInfo.DbPath);
            db.Execute("DELETE FROM messages WHERE nr = " + DateiNr.ToString());
            // The list and counter are reset because ReadFromOpenDb only appends and increments.
            // After the DELETE, the whole table is reloaded on the same connection.
            Infos.Clear();
            CountUnread = 0;
            ReadFromOpenDb(db);
            db.Close();
        }

        /// <summary>
        /// intern: liest alle Infos aus der Datenbank
        /// </summary>
        internal bool ReadFromDb()
        {
            // Clearing happens before the file check, so when CheckAndCopyDb fails the list is
            // left empty and false is returned, while Loaded keeps its previous value.
            CountUnread = 0;
            Infos.Clear();

            if (clsFileInfo.CheckAndCopyDb()==true)
            {
                Connection db = clsSecure.OpenConnection(clsFileInfo.DbPath);
                bool erg = ReadFromOpenDb(db);
                db.Close();
                return erg;
            }
            return false;
        }

        /// <summary>
        /// intern: liest alle Infos aus der geöffneten Datenbank
        /// </summary>
        /// <param name="db"></param>
        internal bool ReadFromOpenDb(Connection db)
        {
            // Neither clears Infos nor closes db; callers own both. Only a read value of exactly 1
            // counts as read, and any other value adds to CountUnread. Returns true whenever the
            // loop finishes.
            RecordSet rs = new RecordSet("SELECT * FROM messages", db);
            while (rs.EOF == false)
            {
                clsFileInfo fi = new clsFileInfo();
                fi.DateiNummer = rs.GetLong("nr");
                fi.DateiName = rs.GetValue("filename");
                fi.VonDatum = rs.GetValue("validfrom");
                fi.BisDatum = rs.GetValue("validto");
                fi.Titel = rs.GetValue("headline");
                fi.Wichtigkeit = rs.GetLong("priority");
                fi.AnzeigeDauer = rs.GetLong("displaytime");
                fi.IsRead = rs.GetLong("read") == 1;
                if (!fi.IsRead) CountUnread++;
                Infos.Add(fi);
                rs.MoveNext();
            }
            rs.Close();
            Loaded = true;
            return true;
        }
    }


    public class clsFileInfo
    {
        public int DateiNummer;              // id in der Datenbank
        public int AnzeigeDauer;             // von bis in Tagen
        public int Wichtigkeit;              // Wichtigkeit
        public string DateiName;                  // Dateiname ohne Pfad
        public string Typ;                        // ungenutzt
        public string VonDatum;                   // Gueltig von  
        public string BisDatum;                   // Gueltig bis
        public string Titel;                      // Text
        public bool IsRead;                        // ob gelesen

        /// <summary>/// markiert das Info in der Datenbank als gelesen /// </summary>
        public void MarkAsRead()
        {
            // The flag is set in memory even when no row has this number. A clsInfos holding this
            // entry keeps its CountUnread unchanged.
            IsRead = true;
            Connection db = clsSecure.OpenConnection(DbPath);
            RecordSet rs = new RecordSet("SELECT * FROM messages WHERE nr = " + DateiNummer.ToString(), db);
            if (!rs.EOF) 
            {
                rs.SetLong("read", 1);
                rs.Update();
            }
            rs.Close();
            db.Close();
        }

        /// <summary>
        /// speichert das Info in der Datenbank
        /// Nutzt zur Prüfung wenig Ressourcen wenn die Datenbank bereits geschrieben ist
        /// </summary>
        public bool SaveToDb()
        {
            if (CheckAndCopyDb()==true)
            {
                Connection db = clsSecure.OpenConnection(DbPath);
                RecordSet rs = new RecordSet("SELECT * FROM messages WHERE nr = " + DateiNummer.ToString(), db);
                // Works as an upsert keyed on nr: a missing row is added and an existing one is
                // overwritten. read is always written as 0, so saving an entry again marks it
                // unread. Typ, IsRead and the url and file columns are not taken from the object.
                if (rs.EOF == true) 
                {
                    rs.AddNew(); 
                }
                rs.SetLong(  "nr",          DateiNummer);
                rs.SetLong(  "type",        0);
                rs.SetValue( "filename",    DateiName);
                rs.SetValue( "validfrom",   VonDatum);
                rs.SetValue( "validto",     BisDatum);
                rs.SetValue( "url",         "");
                rs.SetLong(  "priority",    Wichtigkeit);
                rs.SetLong(  "displaytime", AnzeigeDauer);
                rs.SetValue( "headline",    Titel);
                rs.SetValue( "file",        "");
                rs.SetLong(  "read",        0);
                rs.Update();
                rs.Close();
                db.Close();
                return true;
            }
            return false;
            
        }

        static public bool CheckAndCopyDb()
        {
            if (File.Exists(DbPath))
            {
                return true;
            }
            else
            {
                // konRef and the file name are joined directly, so the setting has to end with a
                // path separator. The copy goes to DbPath, which is built the same way from
                // datRef.
                string source = MibelixOption.GetSetting(MibelixOption.mibelixSettings.konRef) + "MibelixCom.ai8";
                if (File.Exists(source))
                {
                    File.Copy(source, DbPath);
                    return true;
                }
                else
                {
                    MessageBox.Show("Datei " + source + " nicht gefunden. Bitte installieren Sie MIBELIX-BanCo neu.",
                    "Fehler GardaRia", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
        }

        static string mDbPath = "";
        static public string DbPath
        {
            get
            {
                // The path is built on first use. Because the result always ends in the file name,
                // it is never empty again, so later changes to datRef are not picked up.
                if (mDbPath=="")
                {
                    mDbPath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.datRef) + "MibelixCom.ai8";
                }
                return mDbPath;
            }
        }
    }
}
