/*
 * Hosts a dock panel made of a header control and one content control, which sit in the spDockItem
 * panel declared in XAML. Most properties pass straight through to the header, so the header holds
 * the item's state and this class keeps only the current content control. The constructor relays
 * the header's toggle, menu-click and change events, and the toggle and resize events it raises
 * carry the base class's Key so listeners can tell items apart. On every size change the panel,
 * header and content are resized, with 38 pixels kept for the header, and then Resize is raised.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.DockControls
{
    public partial class MibelixDockItem : MibelixDockItemBase
    {
        /// <summary>
        /// The menu is passed by ref so a handler can replace the ContextMenu instance, not only
        /// edit it; header_MenuOpen forwards it together with this item's Key.
        /// </summary>
        public delegate void MenuOpenEvent(string key, ref ContextMenu conMenu);
        public event MenuOpenEvent MenuOpen;

        private bool mIsVisible;
        /// <summary>
        /// The content control from the last AddControl call; UserControl_SizeChanged sizes it, and
        /// Clear sets it back to null, which stops that sizing.
        /// </summary>
        private System.Windows.FrameworkElement mControl;
        
        public MibelixDockItem()
        {
            this.InitializeComponent();

            // The header's toggle goes through RaiseToggle, so listeners receive this dock item
            // and its Key rather than the header.
            this.header.Toggle += new MibelixDockHeader.ToggleEvent(RaiseToggle);
            this.header.MenuClick += new MibelixDockHeader.MenuClickEvent(RaiseMenuClick);
            this.header.Change += new MibelixDockHeader.ChangeEvent(RaiseChange);
            mIsVisible = true;

        }

        /// <summary>
        /// Hosts one content control below the header. The context-table option in the header is
        /// shown only when the control is an MibelixGrid by Global.IsMibelixGrid, or is an
        /// MibelixGrid, MibelixStackPanel or ScrollViewer-wrapped MibelixGrid that has such a grid
        /// as a direct child.
        /// </summary>
        public void AddControl(System.Windows.FrameworkElement ctrl)
        {
            mControl = ctrl;
            // Clear removes the child at index 1, so the content is expected to land at that
            // index; a second AddControl without a Clear in between adds a further child that
            // Clear does not remove.
            spDockItem.Children.Add(ctrl);
            ctrl.Margin = new System.Windows.Thickness(0, 0, 0, 0);
            // Reset before the checks so a result from an earlier control does not carry over when
            // AddControl is called again.
            this.header.ShowContextTable = false;
            if (Global.IsMibelixGrid(mControl))
            {
                this.header.ShowContextTable = true;
            }
            else if (mControl is Mibelix.Banco.Controls.MibelixGrid)
            {
                // This branch is reached only for an MibelixGrid that Global.IsMibelixGrid did not
                // accept; its first matching child ends the search.
                Mibelix.Banco.Controls.MibelixGrid p = (mControl as Mibelix.Banco.Controls.MibelixGrid);
                foreach (System.Windows.FrameworkElement e in p.Children)
                {
                    if (Global.IsMibelixGrid(e))
                    {
                        this.header.ShowContextTable = true;
                        break;
                    }
                }
            }
            else if (mControl is Mibelix.Banco.Controls.MibelixStackPanel)
            {
                Mibelix.Banco.Controls.MibelixStackPanel p = (mControl as Mibelix.Banco.Controls.MibelixStackPanel);
                foreach (System.Windows.FrameworkElement e in p.Children)
                {
                    if (Global.IsMibelixGrid(e))
                    {
                        this.header.ShowContextTable = true;
                        break;
                    }
                }
            }
            else if (mControl is System.Windows.Controls.ScrollViewer)
            {
                System.Windows.Controls.ScrollViewer sp = (mControl as System.Windows.Controls.ScrollViewer);
                // Only a ScrollViewer whose content is an MibelixGrid is searched; any other
                // content leaves the option hidden.
                Mibelix.Banco.Controls.MibelixGrid p = sp.Content as Mibelix.Banco.Controls.MibelixGrid;
                if (p != null)
                {
                    foreach (System.Windows.FrameworkElement e in p.Children)
                    {
                        if (Global.IsMibelixGrid(e))
                        {
                            this.header.ShowContextTable = true;
                            break;
                        }
                    }
                }
            }
        }

        public void AddHeaderControl(System.Windows.FrameworkElement ctrl)
        {
            // The header gets the current Page before it receives the control.
            this.header.Page = this.Page;
            header.AddControl(ctrl);
        }

        /// <summary>
        /// Reads and writes the header's brush, not this control's own background;
        /// MibelixDockBase_Loaded overwrites it with the page colour when the item loads.
        /// </summary>
        public System.Windows.Media.Brush Background
        {
            set
            {
                header.Background = value;
            }
            get
            {
                return header.Background;
            }
        }

        public bool CanClose
        {
            set
            {
                header.CanClose = value;
            }
            get
            {
                return header.CanClose;
            }
        }

        public bool CanMinimize
        {
            set
            {
                header.CanMinimize = value;
            }
            get
            {
                return header.CanMinimize;
            }
        }

        public bool CanMove
        {
            set
            {
                header.CanMove = value;
            }
            get
            {
                return header.CanMove;
            }
        }

        public bool IsBottom
        {
            set
            {
                header.IsBottom = value;
            }
            get
            {
                return header.IsBottom;
            }
        }

        public bool IsOpen
        {
            set
            {
                header.IsOpen = value;
            }
            get
            {
                return header.IsOpen;
            }
        }

        public bool IsStartSeite
        {
            set
            {
                header.IsStartSeite = value;
            }
            get
            {
                return header.IsStartSeite;
            }
        }

        public bool IsTop
        {
            set
            {
                header.IsTop = value;
            }
            get
            {
                return header.IsTop;
            }
        }

        /// <summary>
        /// Sizing stops once mControl is null; RemoveAt(1) throws ArgumentOutOfRangeException when
        /// spDockItem has fewer than two children, so call this only after AddControl.
        /// </summary>
        public void Clear()
        {
            mControl = null;
            spDockItem.Children.RemoveAt(1);
        }

        public bool ShowOption
        {
            set
            {
                header.ShowOption = value;
            }
            get
            {
                return header.ShowOption;
            }
        }

        /// <summary>
        /// A null icon collapses the image so it takes no header space; any other value makes it
        /// visible again.
        /// </summary>
        public System.Windows.Media.ImageSource Icon
        {
            set
            {
                if (value == null)
                {
                    header.imgIcon.Source = null;
                    header.imgIcon.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    header.imgIcon.Visibility = System.Windows.Visibility.Visible;
                    header.imgIcon.Source = value;
                }
            }
            get
            {
                return header.imgIcon.Source;
            }
        }
        public string Title
        {
            set
            {
                header.Title = value;
            }

            get
            {
                return header.Title;
            }
        }

        public string TitleRight
        {
            set
            {
                header.TitleRight = value;
            }
            get
            {
                return header.TitleRight;
            }
        }

        /// <summary>
        /// Raised by the header's toggle and by both mouse-up handlers below, always with this item
        /// and its Key and never with a direction.
        /// </summary>
        public delegate void ToggleEvent(MibelixDockItem dock, string key);
        public event ToggleEvent Toggle;

        /// <summary>
        /// 38 pixels are kept for the header: a new height of 300 gives the content 262. At a
        /// height of 38 or less the content keeps its previous size, but Resize is still raised,
        /// with the height truncated, so 300.7 is sent as 300.
        /// </summary>
        private void UserControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            spDockItem.Width = e.NewSize.Width;
            spDockItem.Height = e.NewSize.Height;
            header.Width = e.NewSize.Width;
            if (e.NewSize.Height > 38 && mControl != null)
            {
                mControl.Width = e.NewSize.Width;
                mControl.Height = e.NewSize.Height - 38;
            }

            RaiseResize((int)e.NewSize.Height);
        }

        public delegate void ResizeEvent(string Key, int NewSize);
        public event ResizeEvent Resize;

        /// <summary>
        /// Close and open both raise the same Toggle event and pass no state, so the listener
        /// cannot tell which of the two was clicked.
        /// </summary>
        private void Close_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RaiseToggle();
        }

        private void Open_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RaiseToggle();
        }

        private void RaiseResize(int newSize)
        {
            if (Resize != null) Resize(this.Key, newSize);
        }

        private void RaiseToggle()
        {
            if (Toggle != null) Toggle(this, this.Key);
        }

        /// <summary>
        /// The page colour from MibelixOption replaces any Background set on the item before it
        /// loaded.
        /// </summary>
        private void MibelixDockBase_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            header.Background = Mibelix.Banco.Option.MibelixOption.GetPageColor(this.Page);
            header.Page = this.Page;
        }

        /// <summary>
        /// With no subscriber the menu passed in is left unchanged.
        /// </summary>
        private void header_MenuOpen(ref ContextMenu conMenu)
        {
            if (MenuOpen != null)
            {
                MenuOpen(this.Key, ref conMenu);
            }
        }
        
    }

}
