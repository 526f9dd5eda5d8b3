/*
 * Label for grid cells that uses the separate grid font size instead of the general one, and is
 * centred vertically.
 */
using System.Windows.Controls;
using System.Windows;

namespace Mibelix.Banco.Controls
{
    public class MibelixGridLabel : Label
    {
        public MibelixGridLabel()
        {
            this.FontSize = ControlSettings.FONT_SIZE_GRID;
            this.FontFamily = ControlSettings.FONT_FAMILY;
            this.VerticalAlignment = VerticalAlignment.Center;
            this.VerticalContentAlignment = VerticalAlignment.Center;
        }
    }
}
