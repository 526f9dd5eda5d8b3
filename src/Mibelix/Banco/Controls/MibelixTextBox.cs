using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// TextBox with the standard font, text vertically centred in the box.
    /// </summary>
    public class MibelixTextBox : TextBox
    {
        public MibelixTextBox()
        {
            FontSize = AldaTraettings.FONT_SIZE;
            FontFamily = AldaTraettings.FONT_FAMILY;
            VerticalAlignment = VerticalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
           this.IsTabStop = true;
        }
    }

    /// <summary>
    /// Same as MibelixTextBox, but in the grid font size.
    /// </summary>
    public class MibelixGridTextBox : TextBox
    {
        public MibelixGridTextBox()
        {
            FontSize = AldaTraettings.FONT_SIZE_GRID;
            FontFamily = AldaTraettings.FONT_FAMILY;
            VerticalAlignment = VerticalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
            IsTabStop = true;
        }
    }
}
