/*
 * Collects blocks of print items and turns them into a WPF FlowDocument of A4 size. Callers create
 * tables and blocks here and fill them. CreateDocument then walks every block's items in order:
 * headers, texts and spacers become paragraphs, tables become WPF tables, regions become sections,
 * and a page break marks the next element. Sizes are in device-independent units, and MM converts
 * millimetres. Header and footer texts are kept in DefaultHeader and DefaultFooter for the
 * paginator, and log lines are collected only while EnabelLog is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Mibelix.Banco.Print.Drawing;
using Mibelix.Banco.Print.Objects;
using Block = Mibelix.Banco.Print.Objects.Block;
using TableColumn = Mibelix.Banco.Print.Objects.TableColumn;
using WTable = System.Windows.Documents.Table;
using WRow = System.Windows.Documents.TableRow;
using WCell = System.Windows.Documents.TableCell;

namespace Mibelix.Banco.Print
{
    /// <summary>
    /// Sammelt einen Ausdruck (Kopf-/Fußzeile, Blöcke mit Überschriften, Texten und Tabellen) und
    /// setzt ihn als FlowDocument im Seitenformat A4 hoch oder quer.
    /// </summary>
    public class PrintDirector
    {
        /// <summary>
        /// 96 units per inch divided by 25.4 mm per inch gives about 3.78 units per millimetre, so
        /// 210 mm becomes about 793.7 units.
        /// </summary>
        internal const double MM = 96 / 25.4;
        /// <summary>
        /// Blocks are set in the order in which NewBlock created them.
        /// </summary>
        private readonly List<Block> mBlocks = new List<Block>();
        private readonly StringBuilder mLog = new StringBuilder();

        public bool Landscape { get; set; }
        public bool EnabelLog { get; set; }
        public string DocumentName { get; set; }
        /// <summary>Layoutdatei der früheren Druckkomponente; gesetzt, aber für das Seitenbild nicht gelesen.</summary>
        public string DesignFilename { get; set; }
        public bool IsPdfWithoutEncryption { get; set; }
        public bool ShowTreeview { get; set; }
        public Header DefaultHeader { get; private set; }
        public Footer DefaultFooter { get; private set; }
        public string LogEntries { get { return mLog.ToString(); } }

        public PrintDirector()
        {
            DocumentName = "Druck";
            DefaultHeader = new Header();
            DefaultFooter = new Footer();
        }

        public Drawing.Table CreateTable(int id)
        {
            Log("CreateTable " + id);
            // The id is only logged. The new table belongs to no block until it is passed to
            // Block.AddTable.
            return new Drawing.Table();
        }

        public Block NewBlock(string name, string id)
        {
            Log("NewBlock " + name + " " + id);
            var b = new Block(name);
            mBlocks.Add(b);
            return b;
        }

        internal void Log(string text)
        {
            // Nothing is collected while logging is off, so LogEntries stays empty.
            if (EnabelLog) mLog.AppendLine(DateTime.Now.ToString("HH:mm:ss ") + text);
        }

        /// <summary>
        /// Portrait is 210 × 297 mm and landscape swaps the two sides. The size is computed from
        /// Landscape on each access.
        /// </summary>
        public Size PageSize { get { return Landscape ? new Size(297 * MM, 210 * MM) : new Size(210 * MM, 297 * MM); } }

        /// <summary>Setzt alle Blöcke; der Rand lässt oben und unten Platz für Kopf- und Fußzeile.</summary>
        public FlowDocument CreateDocument()
        {
            Size ps = PageSize;
            // A column width equal to the page width keeps the text in one column. The top padding
            // of 25 mm leaves room for the header lines at 10 and 15 mm and the rule at 20 mm. The
            // bottom padding of 22 mm clears the footer rule 18 mm above the page edge. The 15 mm
            // sides match the paginator's text margins.
            var doc = new FlowDocument
            {
                PageWidth = ps.Width, PageHeight = ps.Height, ColumnWidth = ps.Width,
                PagePadding = new Thickness(15 * MM, 25 * MM, 15 * MM, 22 * MM),
                FontFamily = new FontFamily("Arial"), FontSize = FontSize(eFont.TableCell)
            };
            // The content width is the page width minus 15 mm of padding on each side; about 680.3
            // units in portrait. Tables divide this width among their columns.
            double breite = ps.Width - 30 * MM;
            // umbruch keeps a pending page break until the next item that produces an element,
            // even one in a later block. While region is set, items go into that section instead
            // of the document.
            bool umbruch = false;
            Section region = null;
            foreach (Block b in mBlocks)
                foreach (BlockItem it in b.Items)
                {
                    System.Windows.Documents.Block wb = null;
                    switch (it.Typ)
                    {
                        case BlockItemTyp.Header:
                            // The heading size is 16 minus 2 per level, with the level capped at
                            // 3: level 0 gives 16, level 1 gives 14, and level 3 or higher gives
                            // 10.
                            var p = new Paragraph(new Bold(new Run(it.Text))) { FontSize = 16 - 2 * Math.Min(it.Level, 3), Margin = new Thickness(0, 6, 0, 2) };
                            if (!string.IsNullOrEmpty(it.Text2)) { p.Inlines.Add(new LineBreak()); p.Inlines.Add(new Run(it.Text2) { FontWeight = FontWeights.Normal, FontSize = FontSize(eFont.TableCell) }); }
                            wb = p;
                            break;
                        case BlockItemTyp.Text:
                            wb = new Paragraph(new Run(it.Text)) { Margin = new Thickness(0) };
                            break;
                        case BlockItemTyp.Spacer:
                            // The height is the line count × 12 × 1.2, where 12 is the table font
                            // size. For example, 2 lines give 28.8 units, and a count below 1
                            // counts as one line.
                            wb = new Paragraph { Margin = new Thickness(0), LineHeight = Math.Max(it.Level, 1) * FontSize(eFont.TableCell) * 1.2 };
                            ((Paragraph)wb).Inlines.Add(new Run(" "));
                            break;
                        case BlockItemTyp.Table:
                            wb = CreateTable(it.Table, breite);
                            break;
                        case BlockItemTyp.PageBreak:
                            umbruch = true;
                            // No element is added for a page break. The flag set here marks the
                            // next element, and a page break at the very end is dropped.
                            continue;
                        case BlockItemTyp.RegionStart:
                            region = new Section();
                            // The section itself goes into the document, because of the wb !=
                            // region test below. The items that follow go into it until RegionEnd.
                            // A second RegionStart begins a new section at document level.
                            wb = region;
                            break;
                        case BlockItemTyp.RegionEnd:
                            region = null;
                            continue;
                    }
                    if (umbruch) { wb.BreakPageBefore = true; umbruch = false; }
                    if (region != null && wb != region) region.Blocks.Add(wb);
                    else doc.Blocks.Add(wb);
                }
            Log("Dokument mit " + doc.Blocks.Count + " Teilen gesetzt");
            return doc;
        }

        /// <summary>
        /// Header and footer text is 8 pt (about 10.67 units). Every other font is 9 pt (12 units);
        /// bold and column headers differ only in weight.
        /// </summary>
        internal static double FontSize(eFont f)
        {
            return f == eFont.FooterAndHeader ? 8 * 96 / 72.0 : 9 * 96 / 72.0;
        }

        private static WCell Cell(string text, eFont font, System.Drawing.Color color, TableColumn col, int height)
        {
            var p = new Paragraph { Margin = new Thickness(0), FontSize = FontSize(font) };
            // Lines are split on \r\n or \n. Null text becomes one empty line.
            string[] lines = (text ?? "").Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0) p.Inlines.Add(new LineBreak());
                p.Inlines.Add(new Run(lines[i]));
            }
            if (font == eFont.TableHeaderCell || font == eFont.Bold) p.FontWeight = FontWeights.Bold;
            p.Foreground = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            p.TextAlignment = col.HorizontalAlignment == eHorizontalAlignment.Right ? TextAlignment.Right : col.HorizontalAlignment == eHorizontalAlignment.Center ? TextAlignment.Center : TextAlignment.Left;
            // A fixed row height in tenths of a millimetre is shared among the lines. For example,
            // 100 (10 mm) with 2 lines gives about 18.9 units per line, and the value is never
            // below 1.
            if (height > 0) p.LineHeight = Math.Max(height / 10.0 * MM / lines.Length, 1);
            return new WCell(p) { Padding = new Thickness(2, 1, 2, 1) };
        }

        private static WTable CreateTable(Drawing.Table tb, double breite)
        {
            var t = new WTable { CellSpacing = 0, Margin = new Thickness(0, 2, 0, 4) };
            double[] anteile = tb.Anteile();
            // Each column gets its share of the content width. For example, widths 300 and 100 at
            // 680.3 units give 510.2 and 170.1. The minimum of 0.1 keeps zero-width columns
            // positive.
            foreach (double a in anteile) t.Columns.Add(new System.Windows.Documents.TableColumn { Width = new GridLength(Math.Max(a * breite, 0.1)) });
            // A header row is added only when Header is set and at least one column has a caption.
            // Its cells get a gray bottom border.
            if (tb.Header && tb.Columns.Any(c => !string.IsNullOrEmpty(c.Header)))
            {
                var g = new TableRowGroup();
                var r = new WRow();
                foreach (TableColumn c in tb.Columns) r.Cells.Add(Cell(c.Header, eFont.TableHeaderCell, System.Drawing.Color.Black, c, 0));
                foreach (WCell c in r.Cells) { c.BorderBrush = Brushes.Gray; c.BorderThickness = new Thickness(0, 0, 0, 1); }
                g.Rows.Add(r);
                t.RowGroups.Add(g);
            }
            var body = new TableRowGroup();
            foreach (Objects.TableRow row in tb.Rows)
            {
                var r = new WRow();
                for (int i = 0; i < tb.Columns.Count; i++)
                {
                    // A row with fewer cells than columns is padded with empty default cells.
                    // Cells beyond the column count are ignored.
                    Objects.TableCell c = i < row.Cells.Count ? row.Cells[i] : new Objects.TableCell();
                    // A cell's own font overrides the table font. With AutoRowHeight set, the
                    // row's Height is ignored.
                    r.Cells.Add(Cell(c.Text, c.Font ?? tb.Font, c.FontColor, tb.Columns[i], tb.AutoRowHeight ? 0 : row.Height));
                }
                body.Rows.Add(r);
            }
            t.RowGroups.Add(body);
            return t;
        }
    }
}
