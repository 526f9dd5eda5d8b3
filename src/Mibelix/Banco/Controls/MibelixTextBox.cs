/*
 * Two TextBox variants with the shared font family that differ only in which font size constant
 * they use. Both centre themselves and their text vertically and are tab stops.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixTextBox : TextBox
    {
        public MibelixTextBox()
        {
            FontSize = ControlSettings.FONT_SIZE;
            FontFamily = ControlSettings.FONT_FAMILY;
            // Centres the box within its layout slot and the text within the box.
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
            FontSize = ControlSettings.FONT_SIZE_GRID;
            FontFamily = ControlSettings.FONT_FAMILY;
            VerticalAlignment = VerticalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
            IsTabStop = true;
        }
    }
}
