using System.Windows.Controls;

namespace Mibelix.Banco.DockControls
{
    // The docks' own controls are made here and not from MibelixDock.xaml/MibelixStartSeite.xaml/MibelixDockItem.xaml: a control whose
    // content comes from its own XAML can't hold the named controls that the pages place in it (MC3093).
    public partial class MibelixDock
    {
        internal Grid mDock;

        void InitializeComponent()
        {
            mDock = new Grid();
            mDock.SizeChanged += gridControls_SizeChanged;
            SizeChanged += UserControl_SizeChanged;
            Content = mDock;
        }
    }

    public partial class MibelixStartSeite
    {
        internal Grid mDock;

        void InitializeComponent()
        {
            mDock = new Grid();
            Content = mDock;
        }
    }

    public partial class MibelixDockItem
    {
        internal StackPanel spDockItem;
        internal MibelixDockHeader header;

        void InitializeComponent()
        {
            header = new MibelixDockHeader();
            header.MenuOpen += header_MenuOpen;
            spDockItem = new StackPanel();
            spDockItem.Children.Add(header);
            Loaded += MibelixDockBase_Loaded;
            SizeChanged += UserControl_SizeChanged;
            Content = spDockItem;
        }
    }
}
