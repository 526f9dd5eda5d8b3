/*
 * Two TextBlock variants with the shared font family that differ only in size: the general
 * FONT_SIZE or FONT_SIZE_GRID, which is meant for grid cells.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    public class MibelixTextBlock : TextBlock
    {
        public MibelixTextBlock()
        {
            this.FontSize = ControlSettings.FONT_SIZE;
            this.FontFamily = ControlSettings.FONT_FAMILY;
        }
    }

    public class MibelixGridTextBlock : TextBlock
    {
        public MibelixGridTextBlock()
        {
            this.FontSize = ControlSettings.FONT_SIZE_GRID;
            this.FontFamily = ControlSettings.FONT_FAMILY;
        }
    }
}
