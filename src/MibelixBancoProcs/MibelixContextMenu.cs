using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Mibelix.Banco.Procs
{
    /// <summary>
    /// Builds a context menu whose entries report their key to the click event given at creation.
    /// Colours are given as BGR numbers (0x3030FF is red), as the colour table stores them.
    /// </summary>
    public class MibelixContextMenu
    {
        public delegate void PopupClickEvent(string key);

        readonly ContextMenu mMenu = new ContextMenu();
        readonly PopupClickEvent mClick;

        public MibelixContextMenu(PopupClickEvent clickEvent)
        {
            mClick = clickEvent;
        }

        public ContextMenu GetContextMenu { get { return mMenu; } }

        public MenuItem AddMenu(string Text, string Key, bool Enabled = true, string Shortcut = "")
        {
            return Neu(mMenu.Items, Text, Key, Enabled, Shortcut);
        }

        public MenuItem AddMenu(string Text, string Key, string Shortcut)
        {
            return Neu(mMenu.Items, Text, Key, true, Shortcut);
        }

        /// <summary>Entry in the sub-menu of Parent.</summary>
        public MenuItem AddMenu(MenuItem Parent, string Text, string Key, string Shortcut = "")
        {
            return Neu(Parent.Items, Text, Key, true, Shortcut);
        }

        /// <summary>Entry in the sub-menu of Parent with a square of the colour (BGR) in front.</summary>
        public MenuItem AddMenu(MenuItem Parent, string Text, string Key, int Farbe, string Shortcut = "")
        {
            MenuItem mi = Neu(Parent.Items, Text, Key, true, Shortcut);
            mi.Icon = new Rectangle { Width = 12, Height = 12, Stroke = Brushes.Gray, Fill = MibelixProcs.ColorToBrush(Farbe) };
            return mi;
        }

        /// <summary>Entry with a check mark; a click switches the mark and reports the key.</summary>
        public MenuItem AddCheckBox(string Text, string Key, bool Checked)
        {
            MenuItem mi = Neu(mMenu.Items, Text, Key, true, "");
            mi.IsCheckable = true;
            mi.IsChecked = Checked;
            return mi;
        }

        /// <summary>A bold caption that cannot be clicked.</summary>
        public void AddHeader(string Text)
        {
            mMenu.Items.Add(new MenuItem { Header = Text, FontWeight = FontWeights.Bold, IsHitTestVisible = false, Focusable = false });
        }

        public void AddSeparator()
        {
            mMenu.Items.Add(new Separator());
        }

        public void AddSeparator(MenuItem Parent)
        {
            Parent.Items.Add(new Separator());
        }

        MenuItem Neu(ItemCollection Items, string Text, string Key, bool Enabled, string Shortcut)
        {
            MenuItem mi = new MenuItem { Header = Text, Tag = Key, IsEnabled = Enabled, InputGestureText = Shortcut ?? "" };
            mi.Click += Menu_Click;
            Items.Add(mi);
            return mi;
        }

        void Menu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            // A click on a sub-menu entry bubbles through its parent entry: report only the entry itself.
            if (e.OriginalSource != mi || mi.Items.Count > 0) return;
            mClick?.Invoke(mi.Tag as string);
        }
    }
}
