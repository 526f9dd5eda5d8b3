using System.Windows;

namespace Mibelix.Banco.DockControls
{
    public static partial class Global
    {
        /// <summary>true, wenn das Element eine der Tabellen (Grids) ist.</summary>
        public static bool IsMibelixGrid(FrameworkElement e)
        {
            return e is Mibelix.Banco.Grids.MibelixGridBase;
        }
    }
}
