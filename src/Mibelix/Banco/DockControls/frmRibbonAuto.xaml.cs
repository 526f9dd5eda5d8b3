/*
 * A small confirmation window shows the given icon and text and asks a yes/no question; the chosen
 * button goes into Result before the window closes. A checkbox mirrors the C_LFLAG_PRGSTART_FAV
 * option flag: it is read when the window is built and written back when the window unloads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaktionslogik für frmRibbonAuto.xaml
    /// </summary>
    public partial class frmRibbonAuto : Window
    {
        string AllFavs = "";
        public string Key = "";
        public bool Result = false;

        public frmRibbonAuto(BitmapImage img, string text)
        {
            InitializeComponent();
            imgIcon.Source = img;
            tbFunktion.Text = text;
            chkShow.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.C_LFLAG_PRGSTART_FAV);
        }

        private void btnJa_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            Close();
        }

        private void btnNein_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // The checkbox is written back here, so the flag is saved whether Ja or Nein closed
            // the window.
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.C_LFLAG_PRGSTART_FAV, chkShow.IsChecked.Value);
        }

    }

}
