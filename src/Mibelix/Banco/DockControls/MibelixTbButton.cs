/*
 * Builds a toolbar button from a 16×16 icon and an access-key text inside a horizontal panel. A
 * press of the inner WPF button is passed on as Click with the button's Key. Setting Icon loads
 * the image by name and hides the image slot when there is none.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.DockControls
{
    /// <summary>Schaltfläche der Toolbar: Symbol (Name aus MibelixImages.ToolbarByName) und Text.</summary>
    public class MibelixTbButton : UserControl
    {
        public delegate void ClickEvent(string key);
        public event ClickEvent Click;

        private readonly Button btn = new Button { Padding = new Thickness(6, 2, 6, 2), Margin = new Thickness(3), MinWidth = 80 };
        /// <summary>
        /// The image starts collapsed, so a button without an icon shows only its text, with no
        /// 4-pixel gap before it.
        /// </summary>
        private readonly Image img = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0), Visibility = Visibility.Collapsed };
        /// <summary>
        /// AccessText turns an underscore in Text into an access key. For example, "Jetzt _senden"
        /// can be pressed with Alt+S.
        /// </summary>
        private readonly AccessText txt = new AccessText { VerticalAlignment = VerticalAlignment.Center };
        private string mIcon;

        public MibelixTbButton()
        {
            var sp = new StackPanel { Orientation = Orientation.Horizontal };
            sp.Children.Add(img);
            sp.Children.Add(txt);
            btn.Content = sp;
            btn.Click += (s, e) => RaiseClick();
            Content = btn;
        }

        /// <summary>
        /// The method is internal so that other code in the assembly can fire the same Click as a
        /// real press. Nothing happens when no handler is attached.
        /// </summary>
        internal void RaiseClick()
        {
            if (Click != null) Click(Key);
        }

        internal Button InnerButton { get { return btn; } }

        public string Key { get; set; }

        public string Text { get { return txt.Text; } set { txt.Text = value; } }

        public string Icon
        {
            get { return mIcon; }
            set
            {
                mIcon = value;
                // A null or empty icon name clears the image without asking the image list. Any
                // other name is looked up through Global.Images.ToolbarByName.
                ImageSource src = string.IsNullOrEmpty(value) ? null : Global.Images.ToolbarByName(value).Image;
                img.Source = src;
                // The image is shown only when the lookup produced a source.
                img.Visibility = src == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
