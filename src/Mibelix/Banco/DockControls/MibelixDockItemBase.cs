using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Inhalt eines Docks oder Dock-Elements im XAML: das erste Element (aus dem eigenen XAML des
    /// Controls) wird dessen Content, weitere (im XAML der Seite darin geschachtelt) werden
    /// gesammelt und vom Dock verteilt.
    /// </summary>
    public class DockControlElements : Collection<UIElement>
    {
        private readonly UserControl mOwner;
        public DockControlElements(UserControl owner) { mOwner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            if (mOwner.Content == null) mOwner.Content = item;
            else base.InsertItem(index, item);
        }
    }

    /// <summary>
    /// Basis eines Dock-Elements: Schlüssel, Lage und Zustand, wie sie in Serialize.DockBar
    /// gespeichert werden, und die Ereignisse des Kopfes.
    /// </summary>
    [ContentProperty("Elements")]
    public class MibelixDockItemBase : UserControl
    {
        public delegate void MenuClickEvent(string ItemKey, string MenuKey);
        public event MenuClickEvent MenuClick;
        public delegate void ChangeEvent(string Key, string Changed);
        public event ChangeEvent Change;

        public MibelixDockItemBase()
        {
            Elements = new DockControlElements(this);
            State = DockState.Open;
            ElementHeight = 100;
            CanResize = true;
        }

        public DockControlElements Elements { get; private set; }

        public string Key { get; set; }
        public DockAlign Align { get; set; }
        public DockState State { get; set; }
        public int Pos { get; set; }
        /// <summary>Höhe im geöffneten Zustand.</summary>
        public int ElementHeight { get; set; }
        public MibelixOption.mibelixPages Page { get; set; }
        public bool CanResize { get; set; }

        protected void RaiseMenuClick(string MenuKey)
        {
            if (MenuClick != null) MenuClick(Key, MenuKey);
        }

        protected void RaiseChange(string Changed)
        {
            if (Change != null) Change(Key, Changed);
        }
    }
}
