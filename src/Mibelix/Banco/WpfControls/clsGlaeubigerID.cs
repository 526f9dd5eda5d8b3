using System.Collections.Generic;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>Eine Gläubiger-ID mit Bezeichnung, für ein Konto (KontoID 0 = für alle Konten).</summary>
    public class clsGlaeubigerDaten
    {
        public string GlaeubigerID { get; set; } = "";
        public string Name { get; set; } = "";
        public int KontoID { get; set; }
    }

    /// <summary>
    /// Die Gläubiger-IDs des Benutzers, gespeichert in Daten mit Typ 14 (Daten = ID, Titel = Bezeichnung, Flag = KontoID).
    /// </summary>
    public class clsGlaeubigerID
    {
        private const int DATEN_TYP = 14;

        public List<clsGlaeubigerDaten> Items = new List<clsGlaeubigerDaten>();

        public int Count { get { return Items.Count; } }

        public clsGlaeubigerDaten Item(int Index)
        {
            return Items[Index];
        }

        public void Load(Connection db)
        {
            Items.Clear();
            using (RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = @p0 ORDER BY ID", db, DATEN_TYP))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    if (rs.GetValue("Daten") != "")
                        Items.Add(new clsGlaeubigerDaten { GlaeubigerID = rs.GetValue("Daten"), Name = rs.GetValue("Titel"), KontoID = rs.GetLong("Flag") });
                    rs.MoveNext();
                }
            }
        }

        /// <summary>Die ID des Kontos, sonst die erste für alle Konten, sonst die erste überhaupt.</summary>
        public string GetIDByKonto(int KontoID)
        {
            clsGlaeubigerDaten alle = null;
            foreach (clsGlaeubigerDaten g in Items)
            {
                if (g.KontoID == KontoID && KontoID != 0) return g.GlaeubigerID;
                if (g.KontoID == 0 && alle == null) alle = g;
            }
            if (alle != null) return alle.GlaeubigerID;
            return Items.Count > 0 ? Items[0].GlaeubigerID : "";
        }

        /// <summary>Merkt eine neu benutzte ID für das Konto und speichert, wenn sie noch nicht bekannt ist.</summary>
        public void Add(string GlaeubigerID, int KontoID, Connection db)
        {
            if (string.IsNullOrWhiteSpace(GlaeubigerID)) return;
            foreach (clsGlaeubigerDaten g in Items)
                if (g.GlaeubigerID == GlaeubigerID) return;
            Items.Add(new clsGlaeubigerDaten { GlaeubigerID = GlaeubigerID, KontoID = KontoID });
            Save(db);
        }

        public void Save(Connection db)
        {
            db.Execute("DELETE FROM Daten WHERE Typ = @p0", DATEN_TYP);
            using (RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = @p0", db, DATEN_TYP))
            {
                int id = rs.GetMax("ID", "Daten", db);
                foreach (clsGlaeubigerDaten g in Items)
                {
                    rs.AddNew();
                    rs.SetLong("ID", ++id);
                    rs.SetLong("Typ", DATEN_TYP);
                    rs.SetValue("Daten", g.GlaeubigerID);
                    rs.SetValue("Titel", g.Name);
                    rs.SetLong("Flag", g.KontoID);
                }
                rs.Update();
            }
        }
    }
}
