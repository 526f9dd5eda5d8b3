/*
 * Page base that applies the shared font size and family from ControlSettings in its constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    public class MibelixPage : Page
    {
        public MibelixPage()
        {
            FontSize = ControlSettings.FONT_SIZE;
            FontFamily = ControlSettings.FONT_FAMILY;
        }
    }
}
