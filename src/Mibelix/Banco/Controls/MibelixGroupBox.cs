/*
 * Group box that only applies the shared font family and size from ControlSettings.
 */
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixGroupBox : GroupBox
    {
        public MibelixGroupBox()
        {
            this.FontSize = ControlSettings.FONT_SIZE;
            this.FontFamily = ControlSettings.FONT_FAMILY;
        }
    }
}
