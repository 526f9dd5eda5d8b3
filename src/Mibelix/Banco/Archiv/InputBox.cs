/*
 * Asks for one line of input, either in a plain text box or in a masked password box. Both boxes
 * exist from the start. The Password property swaps which one the shared content slot shows, and
 * Result reads from whichever box is shown. OK sets DialogResult to true, which closes a modally
 * shown window; Abbrechen is the cancel button.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Archiv
{
    /// <summary>
    /// Eingabe eines Textes bzw. (Password) eines Passworts; DialogResult hat nur nach "OK" einen Wert
    /// </summary>
    public class InputBox : Window
    {
        private readonly TextBox mText = new TextBox { Margin = new Thickness(10) };
        private readonly PasswordBox mPwd = new PasswordBox { Margin = new Thickness(10) };
        private readonly ContentControl mFeld = new ContentControl();

        public InputBox()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var ok = new Button { Content = "OK", IsDefault = true, Width = 90, Margin = new Thickness(10) };
            var abbruch = new Button { Content = "Abbrechen", IsCancel = true, Width = 90, Margin = new Thickness(10) };
            ok.Click += (o, e) => DialogResult = true;
            var knoepfe = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            knoepfe.Children.Add(ok);
            knoepfe.Children.Add(abbruch);
            var sp = new StackPanel();
            sp.Children.Add(mFeld);
            sp.Children.Add(knoepfe);
            Content = sp;
            // The plain text box is shown until Password is set to true.
            mFeld.Content = mText;
        }

        public bool Password
        {
            get { return mFeld.Content == mPwd; }
            set { mFeld.Content = value ? (Control)mPwd : mText; }
        }

        public string Result { get { return Password ? mPwd.Password : mText.Text; } }
    }
}
