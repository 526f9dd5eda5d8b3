/*
 * Each property builds a new 16 by 16 bitmap on every read, so two reads never return the same
 * object and each caller owns the bitmap it gets.
 */
using System.Drawing;

namespace Mibelix.Banco.OpticTan.Properties
{
    /// <summary>Die Symbole der Werkzeugleiste (die Bilder fehlen: leere Platzhalter)</summary>
    internal static class Resources
    {
        internal static Bitmap layout_horizontal => new Bitmap(16, 16);
        internal static Bitmap layout_vertical => new Bitmap(16, 16);
        internal static Bitmap navigate_minus => new Bitmap(16, 16);
        internal static Bitmap navigate_plus => new Bitmap(16, 16);
        internal static Bitmap zoom_in => new Bitmap(16, 16);
        internal static Bitmap zoom_out => new Bitmap(16, 16);
    }
}
