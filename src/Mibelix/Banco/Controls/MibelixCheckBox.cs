/*
 * Check box that uses the shared font, is centred vertically in its parent and around its content,
 * and is a Tab stop.
 */
using System.Windows.Controls;
using System.Windows;

namespace Mibelix.Banco.Controls
{
    public class MibelixCheckBox : CheckBox
    {
        public MibelixCheckBox()
        {
            this.FontSize = ControlSettings.FONT_SIZE;
            this.FontFamily = ControlSettings.FONT_FAMILY;
            this.IsTabStop = true;

            this.VerticalAlignment = VerticalAlignment.Center;
            this.VerticalContentAlignment = VerticalAlignment.Center;
        }
    }
}
