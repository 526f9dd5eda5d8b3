using System.Collections.Generic;
using System.Linq;

namespace Mibelix.Banco.Print
{
    /// <summary>Waagerechte Ausrichtung; die Werte entsprechen der Spaltenausrichtung der Grids (0 links, 1 rechts, 2 mittig).</summary>
    public enum eHorizontalAlignment
    {
        Left = 0, Right = 1, Center = 2,
        left = Left, right = Right, center = Center,
        Links = Left, Rechts = Right
    }

    public enum eVerticalAlignment
    {
        Top = 0, Center = 1, Bottom = 2,
        top = Top, Middle = Center
    }
}

namespace Mibelix.Banco.Print.Objects
{
    /// <summary>Schrift eines Tabellenteils.</summary>
    public enum eFont
    {
        TableCell = 0,
        TableHeaderCell = 1,
        FooterAndHeader = 2,
        Bold = 3
    }

    /// <summary>Spalte einer Drucktabelle; Width in 1/10 mm (wird auf die Seitenbreite verteilt).</summary>
    public class TableColumn
    {
        public string Name { get; set; }
        public string Header { get; set; }
        public int Width { get; set; }
        public eHorizontalAlignment HorizontalAlignment { get; set; }
        public eVerticalAlignment VerticalAlignment { get; set; }
    }

    public class TableColumnCollection : List<TableColumn>
    {
        public TableColumn Add(string name, string header, int width, eHorizontalAlignment hAlign, eVerticalAlignment vAlign = eVerticalAlignment.Top)
        {
            var c = new TableColumn { Name = name, Header = header, Width = width, HorizontalAlignment = hAlign, VerticalAlignment = vAlign };
            Add(c);
            return c;
        }
    }

    public class TableCell
    {
        public string Text { get; set; }
        /// <summary>null: die Schrift der Tabelle.</summary>
        public eFont? Font { get; set; }
        public System.Drawing.Color FontColor { get; set; }

        public TableCell()
        {
            Text = "";
            FontColor = System.Drawing.Color.Black;
        }
    }

    /// <summary>Zellen einer Zeile, auch über den Spaltennamen erreichbar.</summary>
    public class TableCellCollection : List<TableCell>
    {
        internal TableColumnCollection Columns;
        public TableCell this[string name] { get { return this[Columns.FindIndex(c => c.Name == name)]; } }
    }

    /// <summary>Zeile einer Drucktabelle mit einer Zelle je Spalte; Height (1/10 mm) 0 = nach Inhalt.</summary>
    public class TableRow
    {
        public TableCellCollection Cells { get; private set; }
        public int Height { get; set; }

        public TableRow(TableColumnCollection columns)
        {
            Cells = new TableCellCollection { Columns = columns };
            Cells.AddRange(columns.Select(c => new TableCell()));
        }

        public TableCell this[int index] { get { return Cells[index]; } }
    }

    public class TableRowCollection : List<TableRow>
    {
        private readonly Drawing.Table mTable;
        public TableRowCollection(Drawing.Table table) { mTable = table; }

        public TableRow Add()
        {
            var r = new TableRow(mTable.Columns);
            Add(r);
            return r;
        }
    }

    /// <summary>Art eines Eintrags in einem Block.</summary>
    public enum BlockItemTyp { Header, Text, Table, Spacer, PageBreak, RegionStart, RegionEnd }

    public class BlockItem
    {
        public BlockItemTyp Typ;
        public int Level;
        public string Text;
        public string Text2;
        public Drawing.Table Table;
    }

    /// <summary>Ein Abschnitt des Ausdrucks: Überschriften, Texte, Tabellen, Abstände, Seitenumbrüche, Bereiche.</summary>
    public class Block
    {
        public string Name { get; private set; }
        public List<BlockItem> Items { get; private set; }

        public Block(string name)
        {
            Name = name;
            Items = new List<BlockItem>();
        }

        public void AddHeader(int level, string titel, string untertitel) { Items.Add(new BlockItem { Typ = BlockItemTyp.Header, Level = level, Text = titel, Text2 = untertitel }); }
        public void AddText(int level, string text) { Items.Add(new BlockItem { Typ = BlockItemTyp.Text, Level = level, Text = text }); }
        public void AddTable(Drawing.Table table) { Items.Add(new BlockItem { Typ = BlockItemTyp.Table, Table = table }); }
        public void AddSpacer(int lines) { Items.Add(new BlockItem { Typ = BlockItemTyp.Spacer, Level = lines }); }
        public void AddPageBreak() { Items.Add(new BlockItem { Typ = BlockItemTyp.PageBreak }); }
        /// <summary>Was bis EndRegion folgt, wird möglichst nicht über einen Seitenumbruch getrennt.</summary>
        public void StartRegion() { Items.Add(new BlockItem { Typ = BlockItemTyp.RegionStart }); }
        public void EndRegion() { Items.Add(new BlockItem { Typ = BlockItemTyp.RegionEnd }); }
    }
}

namespace Mibelix.Banco.Print.Drawing
{
    using Mibelix.Banco.Print.Objects;

    public class Table
    {
        public TableColumnCollection Columns { get; private set; }
        public TableRowCollection Rows { get; private set; }
        public bool AutoRowHeight { get; set; }
        public eFont Font { get; set; }
        /// <summary>Kopfzeile mit den Spaltenüberschriften drucken.</summary>
        public bool Header { get; set; }

        public Table()
        {
            Columns = new TableColumnCollection();
            Rows = new TableRowCollection(this);
            Font = eFont.TableCell;
            Header = true;
        }

        /// <summary>Anteile der Spalten an der Breite (Summe 1); ohne Breitenangaben gleich verteilt.</summary>
        public double[] Anteile()
        {
            double sum = Columns.Sum(c => (double)System.Math.Max(c.Width, 0));
            return Columns.Select(c => sum > 0 ? System.Math.Max(c.Width, 0) / sum : 1.0 / Columns.Count).ToArray();
        }
    }

    /// <summary>Kopfzeile jeder Seite: zwei Zeilen mit je links, Mitte, rechts (Texte 0-2 und 3-5).</summary>
    public class Header
    {
        public string[] Texte = new string[6];
        public void DrawHeader(ref string[] texte, object bild) { Texte = (string[])texte.Clone(); }
    }

    /// <summary>Fußzeile jeder Seite (Texte 0-2 erste Zeile, 3-4 zweite Zeile), dazu die Seitenzahl.</summary>
    public class Footer
    {
        public string[] Texte = new string[6];
        public void DrawFooter(ref string[] texte, object bild) { Texte = (string[])texte.Clone(); }
    }
}
