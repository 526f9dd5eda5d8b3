/*
 * Adds a clickable icon on the right of the base class's header. The Icon name both looks up the
 * image among the skin's toolbar images and is the key reported by IconClick. An empty name clears
 * the image and hides it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Kopfzeile mit Titel in der Seitenfarbe (MibelixMainHeader) und einem Symbol rechts, dessen
    /// Klick IconClick mit dem Symbolnamen meldet.
    /// </summary>
    public class MibelixHeader : MibelixMainHeader
    {
        public delegate void IconClickEvent(string key);
        public event IconClickEvent IconClick;

        private readonly Image imgIcon = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Cursor = Cursors.Hand, Visibility = Visibility.Collapsed };
        private string mIcon;

        public MibelixHeader()
        {
            imgIcon.MouseLeftButtonUp += (s, e) => { if (IconClick != null) IconClick(mIcon); };
            grdMain.Children.Add(imgIcon);
        }

        public string Title { get { return Titel; } set { Titel = value; } }

        public string Icon
        {
            get { return mIcon; }
            set
            {
                mIcon = value;
                // If the lookup yields no image, the icon stays hidden, because visibility follows
                // Source.
                imgIcon.Source = string.IsNullOrEmpty(value) ? null : Global.Images.ToolbarByName(value).Image;
                imgIcon.Visibility = imgIcon.Source == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
