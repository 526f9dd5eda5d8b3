using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>Menüeintrag eines gespeicherten Textbausteins mit Knopf zum Löschen.</summary>
    public class MibelixTextbaustein : MenuItem
    {
        public delegate void ClickDel(string text);
        /// <summary>
        /// Hides MenuItem.Click, so subscribers get the snippet text instead of routed event
        /// arguments.
        /// </summary>
        public new event ClickDel Click;
        public delegate void DeleteDel(int nr, string text);
        public event DeleteDel Delete;

        private readonly TextBlock tbText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        public int Nr;

        public MibelixTextbaustein()
        {
            var btn = new Button { Content = "\u00D7", ToolTip = "Textbaustein löschen", Padding = new Thickness(4, 0, 4, 0), Margin = new Thickness(8, 0, 0, 0), Background = System.Windows.Media.Brushes.Transparent, BorderThickness = new Thickness(0) };
            var dp = new DockPanel();
            DockPanel.SetDock(btn, Dock.Right);
            dp.Children.Add(btn);
            dp.Children.Add(tbText);
            Header = dp;
            // Marking the button click handled keeps it from bubbling further up the menu.
            btn.Click += (s, e) => { e.Handled = true; if (Delete != null) Delete(Nr, Text); };
            // Only clicks raised by this item itself count. Clicks bubbling up from nested items
            // are ignored.
            base.Click += (s, e) => { if (e.OriginalSource == this && Click != null) Click(Text); };
        }

        public string Text { get { return tbText.Text; } set { tbText.Text = value; } }
    }
}
