/*
 * List view that uses the shared font family and size and takes part in Tab navigation.
 */
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixListView : ListView
    {
        public MibelixListView()
        {
            this.FontSize = ControlSettings.FONT_SIZE;
            this.FontFamily = ControlSettings.FONT_FAMILY;
            this.IsTabStop = true;
        }
    }
}
