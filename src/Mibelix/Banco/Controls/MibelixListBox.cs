/*
 * List box that uses the shared font family and size and takes part in Tab navigation.
 */
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixListBox : ListBox
    {
        public MibelixListBox()
        {
            this.FontSize = ControlSettings.FONT_SIZE;
            this.FontFamily = ControlSettings.FONT_FAMILY;
            this.IsTabStop = true;
        }
    }
}
