using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Stile der Tabellenspalten, aus den Stilen des Wörterbuchs MibelixBanCoStyles abgeleitet.
    /// Align wie GridColumn.Align: 0 links, 1 rechts, 2 mittig.
    /// </summary>
    public static class MibelixStyles
    {
        /// <summary>
        /// Any align value other than 1 or 2, including negative ones, gives left alignment.
        /// </summary>
        private static TextAlignment Text(int align)
        {
            return align == 1 ? TextAlignment.Right : align == 2 ? TextAlignment.Center : TextAlignment.Left;
        }

        /// <summary>
        /// Uses the same mapping as Text, but for content alignment of headers and cells.
        /// </summary>
        private static HorizontalAlignment Horizontal(int align)
        {
            return align == 1 ? HorizontalAlignment.Right : align == 2 ? HorizontalAlignment.Center : HorizontalAlignment.Left;
        }

        /// <summary>Negative Beträge rot.</summary>
        private static void Negativ(Style s, string binding)
        {
            // The trigger fires only when NegativConverter returns true for the bound value.
            // Trigger setters take precedence over plain setters, so the red colour wins over any
            // foreground the style sets directly.
            var t = new DataTrigger { Binding = new Binding(binding) { Converter = new NegativConverter() }, Value = true };
            // The foreground property is chosen by the style's target type, so the same helper
            // serves both DataGridCell styles and TextBlock element styles.
            t.Setters.Add(new Setter(s.TargetType == typeof(DataGridCell) ? Control.ForegroundProperty : TextBlock.ForegroundProperty, Brushes.Red));
            s.Triggers.Add(t);
        }

        public static Style GridHeaderStyle(DataGrid grid)
        {
            // If the resource is not found, BasedOn is null and the header falls back to default
            // header styling.
            return new Style(typeof(DataGridColumnHeader)) { BasedOn = grid.TryFindResource("GridColumnHeaderStyle") as Style };
        }

        public static Style DataGridHeaderStyle(DataGrid grid, int align, bool bAlign)
        {
            Style s = GridHeaderStyle(grid);
            // With bAlign false, the header keeps whatever alignment its base style gives.
            if (bAlign) s.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, Horizontal(align)));
            return s;
        }

        public static Style StandardElementStyle()
        {
            var s = new Style(typeof(TextBlock));
            // Two units on each side keep the text off the cell borders. Vertical centring keeps
            // text in the middle when rows are taller than one line.
            s.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(2, 0, 2, 0)));
            s.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
            return s;
        }

        public static Style StandardDataGridCellStyle(DataGrid grid, int align)
        {
            Style s = StandardElementStyle();
            s.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, Text(align)));
            return s;
        }

        /// <summary>Textstil einer Betrags-/Datumsspalte; die letzte Spalte hält Abstand zum Rand.</summary>
        public static Style GetDataGridCellStyle(Binding b, string binding, int align, bool last)
        {
            Style s = StandardElementStyle();
            s.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, Text(align)));
            // Only the last column gets 8 units of right padding.
            if (last) s.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(0, 0, 8, 0)));
            Negativ(s, binding);
            return s;
        }

        public static Style GetDataGridAuswCellStyle(Binding b, string binding, int align, bool last)
        {
            // Produces the same style as GetDataGridCellStyle.
            return GetDataGridCellStyle(b, binding, align, last);
        }

        /// <summary>Zellstil einer Betragsspalte: ausgerichtet, negative Beträge rot.</summary>
        public static Style GetDataGridCellStyle(DataGrid grid, Binding b, string binding, int align)
        {
            var s = new Style(typeof(DataGridCell)) { BasedOn = grid.TryFindResource("DataGridCellStyle") as Style };
            // The cell content and the text inside it take their alignment from the same align
            // value.
            s.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, Horizontal(align)));
            s.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, Text(align)));
            Negativ(s, binding);
            return s;
        }

        /// <summary>Depot-Differenzen: Verlust rot, Gewinn grün.</summary>
        public static Style GetDepotGridCellStyle(DataGrid grid, Binding b, string binding, int align)
        {
            Style s = GetDataGridCellStyle(grid, b, binding, align);
            // Green is the plain setter. The red trigger added by Negativ overrides it for values
            // the converter reports as negative, and all other values stay green.
            s.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.DarkGreen));
            return s;
        }

        /// <summary>Markierungsspalte: der Zellwert ist die Farbe.</summary>
        public static Style GetHGDataGridCellColorStyle(DataGrid grid, string binding, string key)
        {
            var s = new Style(typeof(TextBlock));
            // The background comes from the bound value passed through MarkierungConverter.
            s.Setters.Add(new Setter(TextBlock.BackgroundProperty, new Binding(binding) { Converter = new MarkierungConverter() }));
            // Transparent text hides the cell value, so only the colour is visible.
            s.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Transparent));
            return s;
        }

        /// <summary>Unterstrichene Link-Spalte; der erste Setter ist TextDecorations (siehe IsHyperlinkColumn).</summary>
        public static Style DataGridUnderlineStyle(int align)
        {
            var s = new Style(typeof(TextBlock));
            s.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, TextDecorations.Underline));
            s.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Blue));
            s.Setters.Add(new Setter(FrameworkElement.CursorProperty, System.Windows.Input.Cursors.Hand));
            s.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, Text(align)));
            return s;
        }

        /// <summary>Die erste Spalte (Gliederung) in der Farbe des Tabellenkopfs.</summary>
        public static Style DataGridBackgroundStyle(DataGrid grid, int index, string name, int align, SolidColorBrush scb)
        {
            var s = new Style(typeof(DataGridCell)) { BasedOn = grid.TryFindResource("DataGridCellStyle") as Style };
            s.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, Horizontal(align)));
            // Only column 0 gets the background, and only when a brush is given.
            if (index == 0 && scb != null) s.Setters.Add(new Setter(Control.BackgroundProperty, scb));
            return s;
        }

        public static Style DataGridAuswBackgroundStyle(DataGrid grid, int index, string name, int align, SolidColorBrush scb)
        {
            Style s = DataGridBackgroundStyle(grid, index, name, align, scb);
            // In the evaluation variant, column 0 is also bold.
            if (index == 0) s.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
            return s;
        }
    }
}
