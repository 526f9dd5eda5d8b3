namespace Mibelix.Banco.Exe
{
    /// <summary>Anzahl fälliger und überfälliger Rechnungen und Skonto-Termine (für frmRechnungFaellig).</summary>
    public class clsFaelligeRechung
    {
        public int Rechnung_F;
        public int Rechnung_UF;
        public int SKonto_F;
        public int SKonto_UF;
    }

    /// <summary>Zeilendaten der Rechnungsliste.</summary>
    public class clsRechnungGridDO
    {
        public int ID;
        public int KontoID;
        public int ZahlID;
        public string Faellig = "";
    }

    /// <summary>Eine Gruppe (Tabelle Gruppen) mit ihrer Ebene im Baum.</summary>
    public class clsGruppe
    {
        public int ID { get; set; }
        public int Parent { get; set; }
        public string Text { get; set; }
        public int Level { get; set; }

        public clsGruppe(int id, int parent, string text)
        {
            ID = id;
            Parent = parent;
            Text = text;
        }
    }
}
