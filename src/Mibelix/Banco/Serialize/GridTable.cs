using System.Collections.Generic;
using System.Windows.Controls;

namespace Mibelix.Banco.Serialize
{
    /// <summary>
    /// Gespeicherte Spalte einer Tabelle: Name, gebundenes Feld, Reihenfolge, Breite, Ausrichtung,
    /// Flags (ColumnFlags) und Typ (ColumnTypes).
    /// </summary>
    public class GridColumn
    {
        public string Name { get; set; }
        public string Binding { get; set; }
        public int Index { get; set; }
        public double Width { get; set; }
        public DataGridLengthUnitType WidthUnit { get; set; }
        public int Align { get; set; }
        public int Flag { get; set; }
        public int Type { get; set; }
    }

    /// <summary>
    /// Gespeichertes Layout einer Tabelle: Spalten, Sortierspalte und -richtung ("None",
    /// "Ascending", "Descending") und ob die letzte Spalte den Rest der Breite füllt.
    /// </summary>
    public class GridTable
    {
        public string Name { get; set; }
        public List<GridColumn> Columns { get; set; }
        public string SortCol { get; set; }
        public string SortDirection { get; set; }
        public bool ExtendLastCol { get; set; }

        public GridTable()
        {
            Columns = new List<GridColumn>();
        }
    }
}
