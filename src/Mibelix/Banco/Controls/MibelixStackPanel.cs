/*
 * StackPanel subclass whose constructor adds nothing to the base behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixStackPanel:StackPanel
    {
        public MibelixStackPanel()
        {
        }
    }
}
