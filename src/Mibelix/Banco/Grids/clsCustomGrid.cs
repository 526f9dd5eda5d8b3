/*
 * Holds display settings for a data grid: brushes for text, background, alternating and selected
 * rows, details, header and grid lines, plus sizes, padding and a tooltip switch. It has no logic,
 * so each value keeps its default (null brushes, zero numbers) until a caller sets it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.Windows.Media;


namespace Mibelix.Banco.Grids
{
    public class clsCustomGrid
    {
        /// <summary>
        /// Brush carries its full namespace because System.Drawing and System.Windows.Media are
        /// both imported and both define Brush, so the short name would be ambiguous and not
        /// compile.
        /// </summary>
        public System.Windows.Media.Brush TextFarbe { get; set; }
        public System.Windows.Media.Brush Hintergrund { get; set; }
        public System.Windows.Media.Brush ZeileGerade { get; set; }
        public System.Windows.Media.Brush ZeileUngerade { get; set; }
        public System.Windows.Media.Brush ZeileMarkiert { get; set; }
        public System.Windows.Media.Brush Details { get; set; }
        public System.Windows.Media.Brush Tabellenkopf { get; set; }
        public System.Windows.Media.Brush Tabellenkopflinie { get; set; }
        public System.Windows.Media.Brush TabellenkopfMarkiert { get; set; }
        public System.Windows.Media.Brush TabellenHorizontalLinie { get; set; }
        public System.Windows.Media.Brush TabellenVertikalLinie { get; set; }
        public System.Windows.Controls.DataGridGridLinesVisibility GridLines { get; set; }
        public int FontSize { get; set; }
        public bool ShowToolTip { get; set; }
        public double ZeilenHoehe { get; set; }
        public double VWZWidth { get; set; }
        public Thickness GridPadding { get; set; }

        public clsCustomGrid()
        {
        }
    }
}
