using System;
using System.Windows;
using System.Windows.Threading;

namespace Mibelix.Banco
{
    public static class RefreshExtension
    {
        /// <summary>Zeichnet das Element sofort neu (vor einem blockierenden Aufruf); für alle Teile sichtbar.</summary>
        public static void Refresh(this UIElement element)
        {
            element.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
        }
    }
}
