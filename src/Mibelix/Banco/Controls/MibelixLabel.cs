/*
 * Label with the general shared font size and family, centred vertically both in its parent and
 * for its content.
 */
using System.Windows.Controls;
using System.Windows;

namespace Mibelix.Banco.Controls
{
    public class MibelixLabel : Label
    {
        public MibelixLabel()
        {
            this.FontSize = ControlSettings.FONT_SIZE;
            this.FontFamily = ControlSettings.FONT_FAMILY;
            this.VerticalAlignment = VerticalAlignment.Center;
            this.VerticalContentAlignment = VerticalAlignment.Center;
        }
    }
}
