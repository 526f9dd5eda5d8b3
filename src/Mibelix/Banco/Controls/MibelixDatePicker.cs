/*
 * Date picker that uses the shared font and the button height from ControlSettings. It is centred
 * vertically, both in its parent and for its content, and is a Tab stop.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixDatePicker : DatePicker
    {
        public MibelixDatePicker()
        {
            this.FontSize = ControlSettings.FONT_SIZE;
            this.FontFamily = ControlSettings.FONT_FAMILY;
            this.Height = (double)ControlSettings.BUTTON_HEIGHT;
            this.VerticalAlignment = VerticalAlignment.Center;
            this.VerticalContentAlignment = VerticalAlignment.Center;
            this.IsTabStop = true;
        }
    }
}
