using System.Windows.Controls;
using System.Windows;
using System;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Square clickable info icon loaded from the AldaTra assembly resources, shown with a hand
    /// cursor.
    /// </summary>
    public class MibelixInfoButton : Image
    {
        public MibelixInfoButton()
        {
            this.Height = (double)ControlSettings.BUTTON_HEIGHT_INFO;
            this.Width = (double)ControlSettings.BUTTON_HEIGHT_INFO;
            Uri myPNGIcon = new Uri("/Mibelix.Banco;component/src/Mibelix/Banco/Controls/Resources/Info.png", UriKind.Relative);
            BitmapImage myPNGImage = new BitmapImage(myPNGIcon);
            this.Source = myPNGImage;
            this.Cursor = Cursors.Hand;
        }
    }
}
