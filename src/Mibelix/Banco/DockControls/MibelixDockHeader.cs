/*
 * Builds a 38-pixel header from a DockPanel: the three buttons and the right title are docked
 * right, while the icon, title and extra controls follow from the left. Button clicks and
 * double-clicks become the Toggle, Change("hide") and MenuClick events. The options menu is
 * rebuilt on every click, and MenuOpen subscribers may fill or replace it. The buttons' visibility
 * is itself the stored CanClose, CanMinimize and ShowOption state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Kopf eines Dock-Elements: Symbol, Titel, zusätzliche Controls, rechter Titel und die Knöpfe
    /// Menü, Auf-/Zuklappen und Schließen.
    /// </summary>
    public class MibelixDockHeader : UserControl
    {
        public delegate void ToggleEvent();
        public event ToggleEvent Toggle;
        public delegate void MenuClickEvent(string MenuKey);
        public event MenuClickEvent MenuClick;
        public delegate void ChangeEvent(string Changed);
        public event ChangeEvent Change;
        public delegate void MenuOpenEvent(ref ContextMenu conMenu);
        public event MenuOpenEvent MenuOpen;

        public Image imgIcon = new Image { Width = 16, Height = 16, Margin = new Thickness(4, 0, 4, 0), Visibility = Visibility.Collapsed };
        private readonly TextBlock lblTitle = new TextBlock { FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 8, 0) };
        private readonly TextBlock lblRight = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 4, 0) };
        private readonly StackPanel spControls = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        private readonly Button btnMenu = HeaderButton("\u25BE", "Optionen");
        private readonly Button btnToggle = HeaderButton("\u25B4", "Auf-/Zuklappen");
        private readonly Button btnClose = HeaderButton("\u00D7", "Ausblenden");
        private bool mIsOpen = true;

        public MibelixDockHeader()
        {
            Height = 38;
            var dp = new DockPanel { LastChildFill = false };
            // Right-docked children are placed from the right edge in the order they are added.
            // Close therefore ends up rightmost, followed by Toggle, Menu and then the right
            // title.
            foreach (var b in new[] { btnClose, btnToggle, btnMenu }) { DockPanel.SetDock(b, Dock.Right); dp.Children.Add(b); }
            DockPanel.SetDock(lblRight, Dock.Right);
            dp.Children.Add(lblRight);
            // The remaining children line up from the left in this order. LastChildFill is false,
            // so the extra controls are not stretched.
            dp.Children.Add(imgIcon);
            dp.Children.Add(lblTitle);
            dp.Children.Add(spControls);
            Content = dp;
            btnToggle.Click += (s, e) => { if (Toggle != null) Toggle(); };
            btnClose.Click += (s, e) => { if (Change != null) Change("hide"); };
            btnMenu.Click += (s, e) => ShowMenu();
            // Double-click toggles only while the toggle button is visible, so CanMinimize = false
            // disables both ways of toggling.
            MouseDoubleClick += (s, e) => { if (CanMinimize && Toggle != null) Toggle(); };
            // Defaults: the close button is hidden, while the toggle and menu buttons are shown.
            CanClose = false;
            CanMinimize = true;
            ShowOption = true;
        }

        private static Button HeaderButton(string text, string tip)
        {
            return new Button { Content = text, ToolTip = tip, Width = 22, Height = 22, Margin = new Thickness(2, 0, 2, 0), Background = Brushes.Transparent, BorderThickness = new Thickness(0), VerticalAlignment = VerticalAlignment.Center };
        }

        private void ShowMenu()
        {
            // A fresh menu is built on every click. The table entry comes first when
            // ShowContextTable is set, and subscribers can then add entries or replace the menu
            // through ref.
            var cm = new ContextMenu();
            if (ShowContextTable) cm.Items.Add(new MenuItem { Header = "Tabelle anpassen", Tag = "table" });
            if (MenuOpen != null) MenuOpen(ref cm);
            // Nothing opens when a subscriber leaves the menu null or empty.
            if (cm == null || cm.Items.Count == 0) return;
            // Only MenuItems are hooked, so separators and other entries are skipped.
            foreach (object o in cm.Items) Hook(o as MenuItem);
            cm.PlacementTarget = btnMenu;
            cm.IsOpen = true;
        }

        private void Hook(MenuItem mi)
        {
            if (mi == null) return;
            // Entries with submenus get no handler themselves; only leaves at any depth report
            // clicks.
            if (mi.Items.Count > 0) { foreach (object o in mi.Items) Hook(o as MenuItem); return; }
            // The reported key is Tag when set, otherwise Header, so the table entry reports
            // "table".
            mi.Click += (s, e) => { if (MenuClick != null) MenuClick((mi.Tag ?? mi.Header).ToString()); };
        }

        public void AddControl(FrameworkElement ctrl)
        {
            spControls.Children.Add(ctrl);
        }

        public string Title { get { return lblTitle.Text; } set { lblTitle.Text = value; } }
        public string TitleRight { get { return lblRight.Text; } set { lblRight.Text = value; } }
        public MibelixOption.mibelixPages Page { get; set; }
        public bool CanClose { get { return btnClose.Visibility == Visibility.Visible; } set { btnClose.Visibility = value ? Visibility.Visible : Visibility.Collapsed; } }
        public bool CanMinimize { get { return btnToggle.Visibility == Visibility.Visible; } set { btnToggle.Visibility = value ? Visibility.Visible : Visibility.Collapsed; } }
        public bool ShowOption { get { return btnMenu.Visibility == Visibility.Visible; } set { btnMenu.Visibility = value ? Visibility.Visible : Visibility.Collapsed; } }
        public bool ShowContextTable { get; set; }
        public bool CanMove { get; set; }
        public bool IsTop { get; set; }
        public bool IsBottom { get; set; }
        public bool IsStartSeite { get; set; }
        public bool IsOpen
        {
            get { return mIsOpen; }
            // The arrow shows the current state, pointing up while open and down while closed.
            // Setting IsOpen does not raise Toggle.
            set { mIsOpen = value; btnToggle.Content = value ? "\u25B4" : "\u25BE"; }
        }
    }
}
