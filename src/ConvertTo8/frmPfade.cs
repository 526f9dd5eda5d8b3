/*
 * Builds a dialog in code with two path text boxes, each next to a "..." button that opens a
 * folder browser starting at the box's current text. The CurUser and AllUser getters pass the box
 * text through Pfad, so callers read a trimmed path ending in a backslash, or an empty string.
 * Result becomes true only through the OK button. Abbrechen, Escape or the close box leave it
 * false, so callers show the window and check Result before they read the paths.
 */
using System.Windows;
using System.Windows.Controls;

namespace ConvertTo8
{
    /// <summary>
    /// Auswahl der Verzeichnisse von Version 8: Daten des Benutzers (CurUser) und aller Benutzer (AllUser),
    /// jeweils mit abschließendem '\'; Result nur nach "OK"
    /// </summary>
    public class frmPfade : Window
    {
        private readonly TextBox txtCur = new TextBox { Width = 380, Margin = new Thickness(5) };
        private readonly TextBox txtAll = new TextBox { Width = 380, Margin = new Thickness(5) };

        public bool Result { get; private set; }
        public string CurUser { get { return Pfad(txtCur.Text); } set { txtCur.Text = value; } }
        public string AllUser { get { return Pfad(txtAll.Text); } set { txtAll.Text = value; } }

        public frmPfade()
        {
            Title = "Pfade";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var sp = new StackPanel { Margin = new Thickness(10) };
            sp.Children.Add(Zeile("Daten des Benutzers:", txtCur));
            sp.Children.Add(Zeile("Daten aller Benutzer:", txtAll));
            var ok = new Button { Content = "OK", IsDefault = true, Width = 90, Margin = new Thickness(5) };
            // Result is set before Close, because the caller reads it only after the window has
            // closed.
            ok.Click += (o, e) => { Result = true; Close(); };
            var knoepfe = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            knoepfe.Children.Add(ok);
            knoepfe.Children.Add(new Button { Content = "Abbrechen", IsCancel = true, Width = 90, Margin = new Thickness(5) });
            sp.Children.Add(knoepfe);
            Content = sp;
        }

        private static StackPanel Zeile(string sText, TextBox txt)
        {
            var zeile = new StackPanel { Orientation = Orientation.Horizontal };
            zeile.Children.Add(new Label { Content = sText, Width = 140 });
            zeile.Children.Add(txt);
            var btn = new Button { Content = "...", Width = 30, Margin = new Thickness(5) };
            btn.Click += (o, e) =>
            {
                // The browser opens at whatever is typed. On cancel the box keeps its text
                // unchanged.
                var dlg = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = txt.Text };
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) txt.Text = dlg.SelectedPath;
            };
            zeile.Children.Add(btn);
            return zeile;
        }

        private static string Pfad(string s)
        {
            s = (s ?? "").Trim();
            // Example: " C:\Daten " becomes "C:\Daten\", and "C:\Daten\" stays as it is. A blank
            // entry stays "" instead of becoming a lone backslash.
            return s == "" || s.EndsWith("\\") ? s : s + "\\";
        }
    }
}
