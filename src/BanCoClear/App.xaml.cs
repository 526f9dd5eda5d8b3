/*
 * Empty application class; startup is left to the framework and markup.
 */
using System.Windows;
using System.Windows.Threading;

namespace BanCoClear
{
    public partial class App : Application
    {
        public App()
        {
        }
    }
}
