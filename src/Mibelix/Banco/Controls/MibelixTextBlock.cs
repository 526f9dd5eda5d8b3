using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// TextBlock in the standard font size.
    /// </summary>
    public class MibelixTextBlock : TextBlock
    {
        public MibelixTextBlock()
        {
            this.FontSize = AldaTraettings.FONT_SIZE;
            this.FontFamily = AldaTraettings.FONT_FAMILY;
        }
    }

    /// <summary>
    /// TextBlock in the smaller grid font size.
    /// </summary>
    public class MibelixGridTextBlock : TextBlock
    {
        public MibelixGridTextBlock()
        {
            this.FontSize = AldaTraettings.FONT_SIZE_GRID;
            this.FontFamily = AldaTraettings.FONT_FAMILY;
        }
    }
}
