namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Vorgaben für pageDepotKauf: Wertpapier, Startmenge/-preis und ob ein vorhandener Auftrag
    /// (AuftragID in Aufträge bzw. OrderID in DepotOrder) bearbeitet wird.
    /// </summary>
    public class DepotParams
    {
        public string WKN = "";
        public string ISIN = "";
        public string Bez = "";
        public string Waehrung = "";
        public double StartMenge;
        public double StartPreis;
        public double StartSaldo;
        public bool EditModus;
        public bool FromAufstellung;
        public int AuftragID;
        public int OrderID;
    }

    /// <summary>Zeilendaten der Depot-Chart-Tabelle: Depot-Zeile, Wertpapier-ID beim Kursserver, Grid-Zeile.</summary>
    public class clsDepotRowData
    {
        public int DepotID;
        public int CommID;
        public int Row;
        public string wkn = "";
        public string isin = "";
        public string name = "";

        public clsDepotRowData() { }

        public clsDepotRowData(int depotID, int commID, int row)
        {
            DepotID = depotID;
            CommID = commID;
            Row = row;
        }
    }

    /// <summary>Eintrag einer Auswahlliste: angezeigter Text und ID.</summary>
    public class cboiItem
    {
        public string Text;
        public int ID;

        public cboiItem(string text, int id = 0)
        {
            Text = text;
            ID = id;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
