using System.Collections.Generic;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Procs
{
    /// <summary>A category (row of Kategorien) with its sub-categories.</summary>
    public class KategorieDaten
    {
        public int ID { get; set; }
        public int ParentID { get; set; }
        public string Name { get; set; } = "";
        public bool Einnahme { get; set; }
        /// <summary>Stand > 0: a category that ships with the program (its rule version).</summary>
        public int Stand { get; set; }
        public int AutoSuche { get { return Stand; } set { Stand = value; } }
        /// <summary>The ID a category had in an imported rule file (column RegelID).</summary>
        public string SuchWorte { get; set; } = "";
        public List<KategorieDaten> Childs { get; set; } = new List<KategorieDaten>();

        /// <summary>Origin shown beside the name: "MIBELIX" for shipped categories, else "eigene"; "" for the pseudo-categories.</summary>
        public string SubText { get { return ID < 1 ? "" : (Stand > 0 ? "MIBELIX" : "eigene"); } }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The categories of the database as a tree: Items holds the top level, each with its Childs.
    /// Unless left out, the list starts with the pseudo-categories "(Keine)" (ID 0) and
    /// "(Umbuchung)" (ID -2, transfer between own accounts).
    /// </summary>
    public partial class MibelixKategorien
    {
        public const int ID_KEINE = 0;
        public const int ID_UMBUCHUNG = -2;

        public List<KategorieDaten> Items = new List<KategorieDaten>();
        bool mKeine = true;
        bool mUmbuchung = true;

        public MibelixKategorien() { }

        public MibelixKategorien(Connection Db, bool MitKeine = true, bool MitUmbuchung = true)
        {
            mKeine = MitKeine;
            mUmbuchung = MitUmbuchung;
            Fill(Db);
        }

        public int Count { get { return Items.Count; } }

        /// <summary>Appends the category to the top level.</summary>
        public void Add(KategorieDaten Kat)
        {
            Items.Add(Kat);
        }

        public void Fill(Connection Db)
        {
            Items.Clear();
            if (mKeine) Items.Add(new KategorieDaten { ID = ID_KEINE, Name = "(Keine)" });
            if (mUmbuchung) Items.Add(new KategorieDaten { ID = ID_UMBUCHUNG, Name = "(Umbuchung)" });
            List<KategorieDaten> alle = new List<KategorieDaten>();
            using (RecordSet rs = new RecordSet("SELECT * FROM Kategorien ORDER BY Kategorie", Db))
            {
                while (!rs.EOF)
                {
                    alle.Add(new KategorieDaten
                    {
                        ID = rs.GetLong("ID"),
                        ParentID = rs.GetLong("Parent"),
                        Name = rs.GetValue("Kategorie"),
                        Einnahme = rs.GetLong("Einnahmen") != 0,
                        Stand = rs.GetLong("Stand"),
                        SuchWorte = rs.GetValue("RegelID")
                    });
                    rs.MoveNext();
                }
            }
            // A category whose parent is missing goes to the top level.
            foreach (KategorieDaten k in alle)
            {
                KategorieDaten p = k.ParentID > 0 ? alle.Find(x => x.ID == k.ParentID && x != k) : null;
                if (p != null) p.Childs.Add(k);
                else Items.Add(k);
            }
        }

        public KategorieDaten ItemById(int ID)
        {
            return Suche(Items, ID);
        }

        static KategorieDaten Suche(List<KategorieDaten> liste, int ID)
        {
            foreach (KategorieDaten k in liste)
            {
                if (k.ID == ID) return k;
                KategorieDaten c = Suche(k.Childs, ID);
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>Name of the category; "" when there is none with that ID.</summary>
        public string NameByID(int ID)
        {
            KategorieDaten k = ItemById(ID);
            return k == null ? "" : k.Name;
        }

        /// <summary>Name with the names of its parents in front, separated by ':' ("Haushalt:Lebensmittel"); "" when there is none.</summary>
        public string FullName(int ID)
        {
            KategorieDaten k = ItemById(ID);
            if (k == null) return "";
            string name = k.Name;
            for (int n = 0; k.ParentID > 0 && n < 20; n++)
            {
                k = ItemById(k.ParentID);
                if (k == null) break;
                name = k.Name + ":" + name;
            }
            return name;
        }

        /// <summary>ID of the category with that name under that parent (0 = top level); 0 when there is none.</summary>
        public int IdByName(string Name, int ParentID)
        {
            KategorieDaten p = ParentID > 0 ? ItemById(ParentID) : null;
            if (ParentID > 0 && p == null) return 0;
            foreach (KategorieDaten k in p == null ? Items : p.Childs)
                if (k.ID > 0 && string.Equals(k.Name, Name, System.StringComparison.CurrentCultureIgnoreCase)) return k.ID;
            return 0;
        }
    }
}
