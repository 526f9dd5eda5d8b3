/*
 * Holds the shared font, size and colour defaults that the Mibelix controls copy into themselves
 * when they are constructed. Each control reads these values only once, so SetFontSize and
 * SetGridFontSize affect only controls created afterwards.
 */
using System.Windows;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    public static class ControlSettings
    {
        public static FontFamily FONT_FAMILY = new FontFamily("arial");
        public static int FONT_SIZE = 12;
        public static int FONT_SIZE_GRID = 12;
        public const int BUTTON_HEIGHT = 22;
        public const int BUTTON_WIDTH = 150;
        public const int BUTTON_HEIGHT_INFO = 18;

        public static void SetFontSize(int FontSize)
        {
            ControlSettings.FONT_SIZE = FontSize;
        }
        public static void SetGridFontSize(int FontSize)
        {
            ControlSettings.FONT_SIZE_GRID = FontSize;
        }

        public static Brush Foreground { get; set; }

        public static Brush Background { get; set; }
    }
}
