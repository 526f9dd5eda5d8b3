/*
 * Wraps a WPF TabControl as a plain row of content-less tabs and turns a change of the selected
 * tab into a Click event that carries the key stored with that tab. Keys go in through Add and
 * come back out through the tab's Tag.
 */
using System.Windows.Controls;

namespace Mibelix.Banco.DockControls
{
    /// <summary>Reiter ohne Inhalt zum Umschalten einer Ansicht; Click meldet den Schlüssel.</summary>
    public class MibelixTabs : UserControl
    {
        public delegate void ClickEvent(string key);
        public event ClickEvent Click;

        private readonly TabControl tabs = new TabControl { BorderThickness = new System.Windows.Thickness(0) };

        public MibelixTabs()
        {
            Content = tabs;
            tabs.SelectionChanged += (s, e) =>
            {
                // SelectionChanged is a bubbling routed event, so a selector nested inside the tab
                // control would also raise it here; only changes of this tab control itself are
                // reported.
                if (e.OriginalSource != tabs) return;
                var ti = tabs.SelectedItem as TabItem;
                // The cast to string holds because Add stores the key in Tag. A tab chosen by
                // setting SelectedIndex from code raises Click just as a tab chosen with the mouse
                // does.
                if (ti != null && Click != null) Click((string)ti.Tag);
            };
        }

        public void Add(string text, string key, string tooltip)
        {
            tabs.Items.Add(new TabItem { Header = text, Tag = key, ToolTip = tooltip });
        }

        public int SelectedIndex { get { return tabs.SelectedIndex; } set { tabs.SelectedIndex = value; } }
    }
}
