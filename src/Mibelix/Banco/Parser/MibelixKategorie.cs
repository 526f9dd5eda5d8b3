/*
 * Resolves category path strings to IDs in the Kategorien table, creating missing levels along the
 * way. A path is split on a detected separator and walked from the top. Each part is looked up by
 * name, parent ID and income flag, using the previous part's ID as parent and 0 for the first
 * part. Missing parts are inserted when saving is allowed, and mbNewKat and mNewID record that
 * this happened. WriteToDB applies the same walk to every collected MibelixKategorieDaten,
 * splitting its name on ':'.
 */
using System;
using System.Collections.Generic;

namespace Mibelix.Banco.Parser
{
    public class MibelixKategorie
    {
        public delegate void CallbackDelegate(int Status, double pcnt, string Text);
        private List<MibelixKategorieDaten> mList;
        private bool mbNewKat = false;
        private int mNewID = 0;

        public MibelixKategorie()
        {
            mList = new List<MibelixKategorieDaten>();
        }

        public void Add(MibelixKategorieDaten cls)
        {
            mList.Add(cls);
        }

        public int Count
        {
            get
            {
                return mList.Count;
            }
        }
        public MibelixKategorieDaten GetKategorie(int ind)
        {
            if (ind < Count)
                return mList[ind];
            else
                return null;

        }

        public void Clear()
        {
            mList.Clear();
        }

        /// <summary>
        /// A leading quote makes the character right after the closing quote the separator.
        /// Otherwise the most frequent of tab, ';', ':', '§', '~' and '/' wins, ties go to the
        /// earlier one, and '§' is the default. A winning '~' returns before '/' is counted.
        /// "Auto;Benzin" gives ';'. The text "A:B";C, starting with a quote, also gives ';'. sKat
        /// must not be empty.
        /// </summary>
        private char FindDelimeter(string sKat)
        {
            string c = "§";
            int iQuote = 0;
            if (sKat.Substring(0, 1) == "\"")
            {
                iQuote = sKat.IndexOf("\"", 1);
                // If the quote closes at the last character, the default separator is kept.
                if (iQuote > 0 && iQuote + 1 < sKat.Length)
                    c = sKat.Substring(iQuote + 1, 1);
            }
            else
            {
                int ic = CountChars(sKat, '\t');
                if (ic > 0)
                    c = "\t";
                int id = CountChars(sKat, ';');
                if (id > ic)
                {
                    c = ";";
                    ic = id;
                }
                id = CountChars(sKat, ':');
                if (id > ic)
                {
                    c = ":";
                    ic = id;
                }
                id = CountChars(sKat, '§');
                if (id > ic)
                {
                    c = "§";
                    ic = id;
                }
                id = CountChars(sKat, '~');
                if (id > ic)
                {
                    c = "~";
                    ic = id;
                    return c[0];
                }
                id = CountChars(sKat, '/');
                if (id > ic)
                {
                    c = "/";
                    ic = id;
                }
            }
            return c[0];
        }

        static int CountChars(string sLine, char sChar)
        {
            int j = 0;
            char[] dest = sLine.ToCharArray();
            for (int i = 0; i < dest.Length; i++)
            {
                if (dest[i] == sChar)
                    j++;
            }
            return j;
        }


        /// <summary>
        /// Resets the new-category state and returns 0 for blank text. Otherwise it returns the ID
        /// of the last path part. With bSave false, a missing part yields 0 and nothing is
        /// inserted.
        /// </summary>
        public int GetKatID(string sKat, bool bEin, Db.RecordSet rs, Db.Connection db, bool bSave = true)
        {
            mbNewKat = false;
            mNewID = 0;

            if (sKat.Trim().Length == 0)
                return 0;
            char d = FindDelimeter(sKat);

            string[] Kat = sKat.Split(d);
            int Ein = bEin ? 1 : 0;
            return GetID(Kat, Ein, rs, db, bSave);
        }

        /// <summary>
        /// Stores every listed category path split on ':'. Income is written as 1, as GetKatID
        /// looks for it.
        /// </summary>
        public int WriteToDB(Db.Connection db, CallbackDelegate callback)
        {
            int haveCnt = 0;
            // All categories are read once into db_rs, and each lookup rescans that recordset from
            // its first row.
            Db.RecordSet db_rs = new Db.RecordSet("Select * from Kategorien", db);

            Db.RecordSet rs = new Db.RecordSet();
            // mNewID starts at the table's highest ID plus one, but InsertKat recomputes it for
            // every row it adds.
            mNewID = rs.GetMax("ID", "Kategorien", db) + 1;

            foreach (MibelixKategorieDaten kat in mList)
            {
                string[] Kat = kat.Name.Split(':');
                int ein = kat.Einnahme ? 1 : 0;
                GetID(Kat, ein, db_rs, db, true);
                if(mbNewKat)
                {
                    mNewID++;
                    haveCnt++;
                }



            }
            if (mbNewKat)
                db_rs.Update();

            db_rs.Close();

            return haveCnt;
        }

        /// <summary>
        /// Walks the parts top-down. For ["Auto", "Benzin"], Auto is looked up under parent 0. If
        /// Auto has ID 5, Benzin is looked up under parent 5 and, when missing, inserted with
        /// parent 5. An empty array returns 0.
        /// </summary>
        private int GetID(string[] arrKat, int iEin, Db.RecordSet rs, Db.Connection db, bool bSave)
        {
            int iRet = 0;
            int iKat = 0;

            foreach (string s in arrKat)
            {
                if ((iKat = GetKatID(s, iRet, iEin, rs, db)) == 0)
                {
                    if (!bSave)
                        return 0;
                    mbNewKat = true;
                    iKat = InsertKat(s, iRet, iEin, rs, db);
                    mNewID++;
                }
                iRet = iKat;
            }
            return iKat;
        }

        /// <summary>
        /// Linear scan from the first row. Names must match exactly, with no trimming or case
        /// folding.
        /// </summary>
        private int GetKatID(string sKat, int idKat, int iEin, Db.RecordSet rs, Db.Connection db)
        {
            rs.MoveFirst();
            while (!rs.EOF)
            {
                if (rs.GetValue("Kategorie") == sKat &&
                    rs.GetLong("Parent") == idKat &&
                    rs.GetLong("Einnahmen") == iEin)
                    return rs.GetLong("ID");
                rs.MoveNext();
            }
            return 0;
        }

        /// <summary>
        /// Takes the next ID as the table's highest ID plus one at call time and keeps it in
        /// mNewID. The row is written at once through the caller's recordset.
        /// </summary>
        private int InsertKat(string sKat, int idKat, int iEin, Db.RecordSet rs, Db.Connection db)
        {
            Db.RecordSet d = new Db.RecordSet();
            mNewID = d.GetMax("ID", "Kategorien", db) + 1;

            rs.AddNew();
            rs.SetLong("ID", mNewID );
            rs.SetValue("Kategorie", sKat);
            rs.SetLong("Parent", idKat);
            rs.SetLong("Einnahmen", iEin);
            rs.Update();
            return mNewID;
        }
    }

    public class MibelixKategorieDaten
    {
        public int ID { get; set; }
        public bool Einnahme { get; set; }
        public string Name { get; set; }

        public MibelixKategorieDaten()
        {

        }
    }

}
