/*
 * Right-aligned row of MibelixTbButton items that forwards each button's Click by key. A popup
 * button does not open a menu by itself. It remembers itself as the last popup pressed and raises
 * Popup with a callback. The handler then builds a menu, calls SetContextMenu to open it above
 * that button, and calls the callback with the chosen key, which comes out as PopupClick.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Leiste mit Schaltflächen unten an Fenstern und Seiten. Popup-Schaltflächen fragen über das
    /// Ereignis Popup nach ihrem Menü (SetContextMenu) und melden die Wahl über PopupClick.
    /// </summary>
    public class MibelixToolbar : UserControl
    {
        public delegate void ClickEvent(string key);
        public event ClickEvent Click;
        public delegate void PopupEvent(string key, MibelixContextMenu.PopupClickEvent clickEvent);
        public event PopupEvent Popup;
        public event ClickEvent PopupClick;

        private readonly StackPanel spButtons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        /// <summary>
        /// This list holds the same buttons as spButtons and exists so that Button and EnableButton
        /// can find a button by key.
        /// </summary>
        private readonly List<MibelixTbButton> mButtons = new List<MibelixTbButton>();
        /// <summary>
        /// Holds the last popup button pressed, which SetContextMenu uses as the menu anchor. It
        /// stays null until the first popup press.
        /// </summary>
        private MibelixTbButton mPopupButton;

        public MibelixToolbar()
        {
            Content = spButtons;
            Margin = new Thickness(4);
        }

        public MibelixTbButton Add(string text, string key, string icon = null, string tooltip = null)
        {
            var b = new MibelixTbButton { Text = text, Key = key, Icon = icon };
            if (!string.IsNullOrEmpty(tooltip)) b.ToolTip = tooltip;
            b.Click += k => { if (Click != null) Click(k); };
            mButtons.Add(b);
            spButtons.Children.Add(b);
            return b;
        }

        public MibelixTbButton AddPopup(string text, string key, string tooltip = null)
        {
            // Every popup button gets the "zusatz" icon; no icon can be passed in.
            var b = new MibelixTbButton { Text = text, Key = key, Icon = "zusatz" };
            if (!string.IsNullOrEmpty(tooltip)) b.ToolTip = tooltip;
            b.Click += k =>
            {
                // The anchor must be stored before Popup is raised, because the handler may call
                // SetContextMenu from inside that event.
                mPopupButton = b;
                // The handler gets RaisePopupClick as its callback, so a menu choice reaches
                // PopupClick subscribers and not Click subscribers.
                if (Popup != null) Popup(k, new MibelixContextMenu.PopupClickEvent(RaisePopupClick));
            };
            mButtons.Add(b);
            spButtons.Children.Add(b);
            return b;
        }

        private void RaisePopupClick(string key)
        {
            if (PopupClick != null) PopupClick(key);
        }

        /// <summary>Öffnet das Menü an der zuletzt gedrückten Popup-Schaltfläche.</summary>
        public void SetContextMenu(ContextMenu menu)
        {
            if (menu == null) return;
            // When no popup button has been pressed yet, the menu is anchored to the toolbar
            // itself. It opens upwards (Top), since the toolbar sits at the bottom of its window.
            menu.PlacementTarget = (UIElement)mPopupButton ?? this;
            menu.Placement = PlacementMode.Top;
            menu.IsOpen = true;
        }

        public MibelixTbButton Button(string key)
        {
            // Keys are not checked for duplicates when added; with a repeated key only the first
            // button is found. An unknown key gives null.
            return mButtons.FirstOrDefault(b => b.Key == key);
        }

        public void EnableButton(string key, bool enable)
        {
            var b = Button(key);
            // An unknown key is ignored silently.
            if (b != null) b.IsEnabled = enable;
        }
    }
}
