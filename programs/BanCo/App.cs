using System;
using System.Windows;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// The start of the main program: shows MainWindow, which runs the start sequence itself.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            new App().Run(new MainWindow());
        }
    }
}
