/*
 * Frame whose only change from the base class is being a Tab stop.
 */
using System.Windows.Controls;
using System.Windows;

namespace Mibelix.Banco.Controls
{
    public class MibelixFrame : Frame
    {
        public MibelixFrame()
        {
            this.IsTabStop = true;
        }
    }
}
