using System.Windows;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Basisklasse aller Fenster des Programms (Fenster-Einstellungen kommen aus dem XAML).
    /// </summary>
    public class MibelixFormBase : Window
    {
    }
}
