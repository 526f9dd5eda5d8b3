/*
 * Grid subclass whose constructor sets nothing beyond the base Grid.
 */
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixGrid : Grid
    {
        public MibelixGrid()
        {
        }
    }
}
