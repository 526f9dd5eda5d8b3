using System.Collections.Generic;
using System.IO;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Wertpapiere, deren Kurse vom Server abgerufen werden (Abruf = Index des nächsten), mit der
    /// Kurs-Datenbank Kurse.ai8 (Aktien(ID, WKN, ISIN, Name), Kurse(ID, AktienID, Kurs, Datum)).
    /// </summary>
    public class colAktien
    {
        /// <summary>
        /// Entries in the order they were added: by ID when read from the database, otherwise in
        /// call order.
        /// </summary>
        private List<clsAktie> mCol = new List<clsAktie>();
        /// <summary>
        /// Clear resets this together with the list, so it never points into an emptied list.
        /// </summary>
        public int Abruf = 0;
        public bool WriteDB = false;

        public int Count { get { return mCol.Count; } }

        public clsAktie Item(int index)
        {
            return mCol[index];
        }

        public clsAktie Add(string wkn, string isin, string name)
        {
            // ID 0 marks an entry that is not yet known in the database. GetLastDatum and
            // WriteToDB then look it up by WKN or ISIN.
            return AddWithID(0, wkn, isin, name);
        }

        public clsAktie AddWithID(int id, string wkn, string isin, string name)
        {
            clsAktie a = new clsAktie();
            a.ID = id;
            a.WKN = wkn;
            a.ISIN = isin;
            a.Name = name;
            // Empty dates mean no range yet. GetLastDatum fills VonDatum later.
            a.VonDatum = "";
            a.BisDatum = "";
            mCol.Add(a);
            return a;
        }

        public void Clear()
        {
            mCol.Clear();
            Abruf = 0;
        }

        private static string DbPath
        {
            // The setting is joined directly to the file name, so it has to end with a path
            // separator.
            get { return MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAllUsers) + "Kurse.ai8"; }
        }

        /// <summary>öffnet Kurse.ai8 (fehlt sie, wird die leere Vorlage aus konRef kopiert)</summary>
        private static Connection OpenDb()
        {
            // If neither the database nor the template exists, null comes back and every caller
            // returns without touching any file.
            if (!File.Exists(DbPath))
            {
                string source = MibelixOption.GetSetting(MibelixOption.mibelixSettings.konRef) + "Kurse.ai8";
                if (!File.Exists(source)) return null;
                File.Copy(source, DbPath);
            }
            return clsSecure.OpenConnection(DbPath);
        }

        /// <summary>liest alle Wertpapiere mit ihren Kursen</summary>
        public bool ReadDB()
        {
            // The list is cleared before the database is opened, so a missing database leaves an
            // empty list and returns false.
            Clear();
            Connection db = OpenDb();
            if (db == null) return false;
            RecordSet rs = new RecordSet("SELECT * FROM Aktien ORDER BY ID", db);
            // Prices are matched to their security through this map. A price whose AktienID has no
            // Aktien row is skipped.
            Dictionary<int, clsAktie> nachId = new Dictionary<int, clsAktie>();
            while (!rs.EOF)
            {
                clsAktie a = AddWithID(rs.GetLong("ID"), rs.GetValue("WKN"), rs.GetValue("ISIN"), rs.GetValue("Name"));
                nachId[a.ID] = a;
                rs.MoveNext();
            }
            rs.Close();
            // Prices are read in Datum order, so KursAdd receives each security's prices in that
            // order.
            rs = new RecordSet("SELECT * FROM Kurse ORDER BY Datum", db);
            while (!rs.EOF)
            {
                clsAktie a;
                if (nachId.TryGetValue(rs.GetLong("AktienID"), out a)) a.KursAdd(rs.GetValue("Datum"), rs.GetValue("Kurs"));
                rs.MoveNext();
            }
            rs.Close();
            db.Close();
            return true;
        }

        /// <summary>Abruf ab dem Tag nach dem letzten gespeicherten Kurs jedes Wertpapiers</summary>
        public void GetLastDatum(ConnWin win)
        {
            Connection db = OpenDb();
            if (db == null) return;
            RecordSet rsA = new RecordSet("SELECT * FROM Aktien", db);
            RecordSet rsK = new RecordSet("SELECT * FROM Kurse", db);
            foreach (clsAktie a in mCol)
            {
                // If neither WKN nor ISIN matches a stored row, id is 0.
                int id = a.ID > 0 ? a.ID : FindeId(rsA, a);
                string last = "";
                for (rsK.MoveFirst(); !rsK.EOF; rsK.MoveNext())
                    if (rsK.GetLong("AktienID") == id && string.Compare(rsK.GetValue("Datum"), last) > 0) last = rsK.GetValue("Datum");
                // VonDatum stays empty when no price is stored, and then no message is written.
                a.VonDatum = last;
                if (win != null && last != "") win.AppendText(a.Name + ": Kurse ab " + last);
            }
            rsA.Close();
            rsK.Close();
            db.Close();
        }

        private static int FindeId(RecordSet rsA, clsAktie a)
        {
            // The first row matching WKN or ISIN wins. Empty values never match, so an entry with
            // both empty is never found.
            for (rsA.MoveFirst(); !rsA.EOF; rsA.MoveNext())
                if ((a.WKN != "" && rsA.GetValue("WKN") == a.WKN) || (a.ISIN != "" && rsA.GetValue("ISIN") == a.ISIN)) return rsA.GetLong("ID");
            return 0;
        }

        /// <summary>schreibt die abgerufenen Wertpapiere und ihre noch nicht gespeicherten Kurse</summary>
        public bool WriteToDB(ConnWin win)
        {
            Connection db = OpenDb();
            if (db == null) return false;
            RecordSet rsA = new RecordSet("SELECT * FROM Aktien", db);
            RecordSet rsK = new RecordSet("SELECT * FROM Kurse", db);
            foreach (clsAktie a in mCol)
            {
                int id = a.ID > 0 ? a.ID : FindeId(rsA, a);
                if (id == 0)
                {
                    // The new ID is the current maximum plus one. It is read before AddNew.
                    id = rsA.GetMax("ID", "Aktien", db) + 1;
                    rsA.AddNew();
                    rsA.SetLong("ID", id);
                    rsA.SetValue("WKN", a.WKN);
                    rsA.SetValue("ISIN", a.ISIN);
                    rsA.SetValue("Name", a.Name);
                    rsA.Update();
                }
                // The ID is kept on the entry, so later calls skip the WKN/ISIN lookup.
                a.ID = id;
                // Holds the dates already stored for this security. The Add below also rejects a
                // second price with the same date in the list, so each date is written once.
                HashSet<string> vorhanden = new HashSet<string>();
                for (rsK.MoveFirst(); !rsK.EOF; rsK.MoveNext())
                    if (rsK.GetLong("AktienID") == id) vorhanden.Add(rsK.GetValue("Datum"));
                int neu = 0;
                for (int i = 0; i < a.KursCount; i++)
                {
                    if (!vorhanden.Add(a.Kurs(i).Datum)) continue;
                    rsK.AddNew();
                    // The maximum is queried again for every new row instead of being counted up
                    // locally.
                    rsK.SetLong("ID", rsK.GetMax("ID", "Kurse", db) + 1);
                    rsK.SetLong("AktienID", id);
                    rsK.SetValue("Kurs", a.Kurs(i).Kurs);
                    rsK.SetValue("Datum", a.Kurs(i).Datum);
                    rsK.Update();
                    neu++;
                }
                if (win != null) win.AppendText(a.Name + ": " + neu + " neue Kurse gespeichert");
            }
            rsA.Close();
            rsK.Close();
            db.Close();
            return true;
        }

        /// <summary>löscht ein Wertpapier mit seinen Kursen</summary>
        public void DeleteFromDB(int id)
        {
            Connection db = OpenDb();
            if (db == null) return;
            RecordSet rs = new RecordSet("SELECT * FROM Kurse", db);
            // All prices of the security are removed first, then its Aktien row. An unknown id
            // deletes nothing.
            while (!rs.EOF)
            {
                if (rs.GetLong("AktienID") == id) rs.Delete();
                rs.MoveNext();
            }
            rs.Close();
            rs = new RecordSet("SELECT * FROM Aktien", db);
            if (rs.Find("ID", id.ToString())) rs.Delete();
            rs.Close();
            db.Close();
        }
    }
}
