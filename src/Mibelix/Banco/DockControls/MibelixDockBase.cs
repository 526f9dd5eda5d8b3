/*
 * Distributes a page's controls onto dock items, whose key, position, alignment, state and height
 * are read from and written back to the user's dock settings under a per-page key. LoadLayout sets
 * that key and builds items from the stored bars. SaveControls and SaveControlsHeader pull
 * controls out of the page's StackPanels, AddControlsToItems hands them to the items, and the
 * subclass's CreateGrid arranges them. SaveLayout writes nothing until LoadLayout has set the key
 * and LoadFinished is true. Every item's events are forwarded through this class's own events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Basis von MibelixDock und MibelixStartSeite: verteilt die Controls einer Seite auf
    /// Dock-Elemente, deren Lage und Zustand je Seite in den Benutzereinstellungen
    /// (Serializer.DockBars) stehen, und reicht deren Ereignisse weiter.
    /// </summary>
    [ContentProperty("Elements")]
    public abstract class MibelixDockBase : UserControl
    {
        /// <summary>
        /// The start page always uses this fixed settings key instead of one derived from the
        /// element tree.
        /// </summary>
        const string KEY_START = "Uebersicht";

        public delegate void MenuClickEvent(string ItemKey, string MenuKey);
        public event MenuClickEvent MenuClick;
        public delegate void MenuOpenEvent(string key, ref ContextMenu conMenu);
        public event MenuOpenEvent MenuOpen;
        public delegate void ChangeEvent(string Key, string Changed);
        public event ChangeEvent Change;
        public delegate void ResizeEvent(MibelixDockItem item);
        public event ResizeEvent Resize;

        /// <summary>
        /// The order of this list matters. AddControlsToItems pairs the i-th collected control with
        /// Items[i], header controls go to Items[0], and SwapKontenFunktionen swaps the first two
        /// entries.
        /// </summary>
        public List<MibelixDockItem> Items = new List<MibelixDockItem>();
        /// <summary>
        /// Gates both SaveLayout and the storing of resized heights, so sizes reported during the
        /// initial layout are not persisted.
        /// </summary>
        public bool LoadFinished;
        public bool DoNotSave;
        protected RowDefinition rdAnimated;
        /// <summary>
        /// Filled by SaveControls and emptied by AddControlsToItems once each control has been
        /// handed to an item.
        /// </summary>
        private readonly List<FrameworkElement> mControls = new List<FrameworkElement>();
        private readonly List<FrameworkElement> mHeaderControls = new List<FrameworkElement>();
        private string mPageKey;

        protected MibelixDockBase()
        {
            Elements = new DockControlElements(this);
        }

        public DockControlElements Elements { get; private set; }
        public MibelixOption.mibelixPages Page { get; set; }

        public abstract void CreateGrid();
        public abstract void ToggleState(MibelixDockItem dock);

        public MibelixDockItem ItemByKey(string key)
        {
            return Items.FirstOrDefault(it => it.Key == key);
        }

        /// <summary>Schlüssel der Einstellungen: die Startseite, sonst die Klasse der Seite/des Fensters.</summary>
        private string PageKey()
        {
            // Climbs logical parents, falling back to visual parents where there is no logical
            // one, until it reaches the root.
            DependencyObject o = this, p;
            while ((p = LogicalTreeHelper.GetParent(o) ?? System.Windows.Media.VisualTreeHelper.GetParent(o)) != null) o = p;
            // Without any parent, the key is just Name. Otherwise the root's class name is used as
            // a prefix, for example root MainWindow and Name "dock1" give "MainWindow.dock1". The
            // control should therefore sit in its final tree when LoadLayout runs, or the key
            // changes.
            return o == this ? Name : o.GetType().Name + "." + Name;
        }

        /// <summary>Legt die Elemente nach den gespeicherten DockBars der Seite an.</summary>
        public void LoadLayout(bool bStart)
        {
            mPageKey = bStart ? KEY_START : PageKey();
            Items.Clear();
            // When no settings exist for the page, no items are created here. Controls passed to
            // AddControlsToItems later get items of their own.
            foreach (DockBar bar in MibelixOption.Serializer.DockBars(mPageKey) ?? new List<DockBar>())   // null: auch FixData.dat hat die Seite nicht
            {
                var item = new MibelixDockItem { Key = bar.Key, Title = bar.Key, IsStartSeite = bStart };
                SetFromBar(item, bar);
                AddItem(item);
            }
        }

        private void SetFromBar(MibelixDockItem item, DockBar bar)
        {
            item.State = (DockState)bar.State;
            item.Pos = bar.Pos;
            item.Align = (DockAlign)bar.Align;
            // A stored height of 0 or less leaves ElementHeight unchanged, which is 100 for a
            // freshly created item.
            if (bar.Height > 0) item.ElementHeight = (int)bar.Height;
        }

        /// <summary>Liest Lage und Zustand neu (nach frmStartAnpassen); wieder gezeigte Elemente melden "show".</summary>
        public void ReLoadLayout(bool bStart = false)
        {
            if (bStart) mPageKey = KEY_START;
            foreach (MibelixDockItem item in Items)
            {
                DockBar bar = MibelixOption.Serializer.DockBar(mPageKey, item.Key);
                // Items without a stored bar keep their current layout.
                if (bar == null) continue;
                // The state is captured before SetFromBar overwrites it, so "show" is raised only
                // when an item moves from Hidden to another state.
                bool wasHidden = item.State == DockState.Hidden;
                SetFromBar(item, bar);
                if (wasHidden && item.State != DockState.Hidden) RaiseChange(item.Key, "show");
            }
        }

        /// <summary>Nach einem Benutzerwechsel: Höhen und Zustände aus dessen Einstellungen.</summary>
        public void ReLoadHeight()
        {
            ReLoadLayout();
            CreateGrid();
        }

        public void SaveLayout()
        {
            try
            {
                // Also skipped while DoNotSave is set. Any exception below is swallowed, so a
                // failed save leaves the settings partly updated without an error.
                if (DoNotSave || !LoadFinished || mPageKey == null) return;
                CurrentUser user = MibelixOption.Serializer.CurUser;
                DockPage dp = user.GetDockPage(mPageKey);
                // The page entry and each missing bar are created on first save, so items that had
                // no stored settings gain them here.
                if (dp == null)
                {
                    dp = new DockPage { Key = mPageKey };
                    user.DockBars.Add(dp);
                }
                foreach (MibelixDockItem item in Items)
                {
                    DockBar bar = dp.GetDockBar(mPageKey, item.Key);
                    if (bar == null)
                    {
                        bar = new DockBar { Key = item.Key };
                        dp.PageDockBars.Add(bar);
                    }
                    bar.State = (int)item.State;
                    bar.Pos = item.Pos;
                    bar.Align = (int)item.Align;
                    bar.Height = item.ElementHeight;
                }
            }
            catch (Exception)
            {
                // auch aus dem Destruktor gerufen: dort ist das Control nicht mehr erreichbar
            }
        }

        /// <summary>Nimmt die Controls (oder fertigen Dock-Elemente) aus dem StackPanel der Seite.</summary>
        public void SaveControls(StackPanel sp)
        {
            // Ready-made MibelixDockItems are registered directly, and any other element is queued
            // for AddControlsToItems.
            foreach (FrameworkElement fe in TakeChildren(sp))
            {
                var item = fe as MibelixDockItem;
                if (item == null) { mControls.Add(fe); continue; }
                var old = ItemByKey(item.Key);
                // An item whose key already came from the stored layout replaces that item but
                // inherits its stored state, position, alignment and height. A new key is placed
                // after the current count, for example Pos 4 when three items exist.
                if (old != null) { item.State = old.State; item.Pos = old.Pos; item.Align = old.Align; item.ElementHeight = old.ElementHeight; Items.Remove(old); }
                else item.Pos = Items.Count + 1;
                AddItem(item);
            }
        }

        public void SaveControlsHeader(StackPanel sp)
        {
            mHeaderControls.AddRange(TakeChildren(sp));
        }

        private static List<FrameworkElement> TakeChildren(Panel sp)
        {
            // Only FrameworkElements survive; other children are dropped by the Clear. The emptied
            // panel is collapsed so it takes no space.
            var list = sp.Children.OfType<FrameworkElement>().ToList();
            sp.Children.Clear();
            sp.Visibility = Visibility.Collapsed;
            return list;
        }

        /// <summary>Das i-te Control kommt in das i-te Element; fehlt es, wird eins angelegt.</summary>
        public void AddControlsToItems()
        {
            // Pairing is by index, not by name. With 2 stored items and 3 controls, controls 0 and
            // 1 go into the stored items. Control 2 gets a new left-aligned item keyed by its
            // Name, or "item2" if it has none, with Pos 3.
            for (int i = 0; i < mControls.Count; i++)
            {
                if (i >= Items.Count)
                {
                    string key = String.IsNullOrEmpty(mControls[i].Name) ? "item" + i : mControls[i].Name;
                    AddItem(new MibelixDockItem { Key = key, Title = "", Pos = i + 1, Align = DockAlign.Left });
                }
                Items[i].AddControl(mControls[i]);
            }
            // Elements written inside an item's XAML were only collected by DockControlElements.
            // Each one is moved from there into the item via AddControl, and ToList makes the
            // removal during the loop possible.
            foreach (MibelixDockItem item in Items)
                foreach (UIElement e in item.Elements.ToList()) { item.Elements.Remove(e); item.AddControl((FrameworkElement)e); }
            // All header controls go to the first item's header. If there are no items they are
            // simply discarded by the Clear below.
            if (Items.Count > 0)
                foreach (FrameworkElement fe in mHeaderControls) Items[0].AddHeaderControl(fe);
            mControls.Clear();
            mHeaderControls.Clear();
        }

        private void AddItem(MibelixDockItem item)
        {
            item.Page = Page;
            item.Toggle += (d, key) => ToggleState(d);
            item.MenuClick += (key, menu) => { if (MenuClick != null) MenuClick(key, menu); };
            item.MenuOpen += (string key, ref ContextMenu cm) => { if (MenuOpen != null) MenuOpen(key, ref cm); };
            item.Change += (key, changed) =>
            {
                // Closing from the header hides the item, rebuilds and saves at once, and the
                // change is still passed on afterwards.
                if (changed == "hide") { item.State = DockState.Hidden; CreateGrid(); SaveLayout(); }
                RaiseChange(key, changed);
            };
            item.Resize += (key, size) =>
            {
                // A height is kept only after loading, while the item is open, and when it exceeds
                // 38, the header height. This stops a collapsed item reporting its bare header
                // from overwriting its open height. Resize is raised in every case.
                if (LoadFinished && item.State == DockState.Open && size > 38) item.ElementHeight = size;
                if (Resize != null) Resize(item);
            };
            Items.Add(item);
        }

        private void RaiseChange(string key, string changed)
        {
            if (Change != null) Change(key, changed);
        }

        /// <summary>Kein geöffnetes Element wird höher als der Dock abzüglich der Köpfe der anderen.</summary>
        public void SetMaxHeights()
        {
            // Every other non-hidden item needs at least a 38-pixel header. For example,
            // ActualHeight 500 with 4 non-hidden items gives 500 − 3 · 38 = 386. A result of 38 or
            // less, such as before layout when ActualHeight is 0, removes the limit instead.
            double max = ActualHeight - 38 * (Items.Count(it => it.State != DockState.Hidden) - 1);
            foreach (MibelixDockItem item in Items)
                item.MaxHeight = max > 38 ? max : double.PositiveInfinity;
        }

        /// <summary>Tauscht im Hauptfenster die Plätze der Kontenliste und des Funktionsmenüs.</summary>
        public void SwapKontenFunktionen()
        {
            // Swaps the Pos of whichever items are first and second in Items, then rebuilds and
            // saves. With fewer than two items nothing changes.
            if (Items.Count < 2) return;
            int pos = Items[0].Pos;
            Items[0].Pos = Items[1].Pos;
            Items[1].Pos = pos;
            CreateGrid();
            SaveLayout();
        }
    }
}
