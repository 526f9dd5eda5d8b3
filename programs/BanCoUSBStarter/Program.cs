/*
 * Runs frmMain as the main window of a Windows Forms message loop, with visual styles on.
 */
using System;
using System.Windows.Forms;

namespace BanCo_USBStarter
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new frmMain());
        }
    }
}
