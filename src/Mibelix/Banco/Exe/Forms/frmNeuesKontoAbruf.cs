/*
 * Shows a confirmation dialog with an Ok and a Cancel button. After it closes, the caller reads
 * Result, which becomes true only through Ok, and Abruf, the state of optAbruf.
 */
using Mibelix.Banco.DockControls;
using System.Windows;

namespace Mibelix.Banco.Exe.Forms
{

    /// <summary>
    /// Interaktionslogik für frmNeuesKontoAbruf.xaml
    /// </summary>
    public partial class frmNeuesKontoAbruf : Window
    {

        public bool Result = false;
        public bool Abruf = false;

        public frmNeuesKontoAbruf()
        {
            InitializeComponent();
            tbUnten.Add("Ok", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        /// <summary>
        /// Closing with the title bar skips this handler, so Result keeps its default false.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    Result = true;
                    Abruf = optAbruf.IsChecked.Value;
                    break;
                case "cancel":
                    Result = false;
                    break;
            }
            Close();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Abruf is copied again from optAbruf on unload, so it holds the checkbox state
            // whichever button closed the dialog.
            Abruf = optAbruf.IsChecked.Value;
        }


    }
}
