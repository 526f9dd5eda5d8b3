/*
 * Image subclass whose constructor sets nothing beyond the base Image.
 */
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixImage : Image
    {
        public MibelixImage()
        {
        }
    }
}
