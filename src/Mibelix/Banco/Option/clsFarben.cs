using System.Collections.Generic;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Option
{
    /// <summary>Eine Farbe der Tabelle Farben (z. B. Umsatz-Markierung, Typ 1)</summary>
    public class clsFarbe
    {
        public int ID { get; set; }
        public int Ref { get; set; }
        public int Typ { get; set; }
        public int Color { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Farben.Typ der Farbarten</summary>
    public static class MibelixFarbTyp
    {
        public const int umsGen = 1;        // Umsatz-Markierung
    }

    /// <summary>Alle Farben eines Typs, nach Ref geordnet</summary>
    public class clsFarbTyp
    {
        readonly List<clsFarbe> mFarben = new List<clsFarbe>();

        public int Count { get { return mFarben.Count; } }
        /// <summary>
        /// This throws ArgumentOutOfRangeException unless i is from 0 to Count - 1.
        /// </summary>
        public clsFarbe Farbe(int i) { return mFarben[i]; }
        internal void Add(clsFarbe f) { mFarben.Add(f); }

        public clsFarbe FarbeByRef(int Ref)
        {
            // This returns the first match, or null when no colour has this Ref.
            foreach (clsFarbe f in mFarben)
                if (f.Ref == Ref) return f;
            return null;
        }
    }

    /// <summary>Die Farben der Datenbank des Benutzers (Tabelle Farben), gelesen mit LeseFarben</summary>
    public class clsFarben
    {
        readonly Dictionary<int, clsFarbTyp> mTypen = new Dictionary<int, clsFarbTyp>();

        public void LeseFarben(Connection db)
        {
            // Each call replaces all colours loaded before.
            mTypen.Clear();
            // Ordering by Typ and Ref keeps each clsFarbTyp list sorted by Ref, so index order
            // follows Ref.
            RecordSet rs = new RecordSet("SELECT * FROM Farben ORDER BY Typ, Ref", db);
            while (!rs.EOF)
            {
                clsFarbe f = new clsFarbe { ID = rs.GetLong("ID"), Ref = rs.GetLong("Ref"), Typ = rs.GetLong("Typ"), Color = rs.GetLong("Farbe"), Name = rs.GetValue("Name") };
                Typ(f.Typ).Add(f);
                rs.MoveNext();
            }
            rs.Close();
        }

        public clsFarbTyp Typ(int iTyp)
        {
            clsFarbTyp t;
            // This never returns null. An unknown type gets an empty entry that stays in the
            // dictionary.
            if (!mTypen.TryGetValue(iTyp, out t))
            {
                t = new clsFarbTyp();
                mTypen[iTyp] = t;
            }
            return t;
        }
    }
}
