/*
 * TabControl with the shared font size and family from ControlSettings, set as a tab stop so
 * keyboard focus can reach it.
 */
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;

namespace Mibelix.Banco.Controls
{
    public class MibelixTabControl : TabControl
    {
        public MibelixTabControl()
        {
            this.FontSize = ControlSettings.FONT_SIZE;
            this.FontFamily = ControlSettings.FONT_FAMILY;   
            this.IsTabStop = true;
        }
    }
}
