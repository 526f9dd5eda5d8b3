/*
 * Builds a vertical stack of dock items inside the grid mDock, one row per visible item, ordered
 * by Align and then Pos. Init loads the stored layout, takes the controls from the given panel or
 * panels, turns them into Items and then calls CreateGrid, which rebuilds every row from scratch.
 * Each row's Tag holds its item's Key, and ToggleState uses that Key to find the row it animates
 * between open and closed height. A splitter is placed in the row of a resizable item whose
 * previous visible item is also resizable. The layout is saved after each toggle and again when
 * the object is finalized.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;


namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixDock.xaml
    /// </summary>
    public partial class MibelixDock: MibelixDockBase
    {
        /// <summary>
        /// Every row may shrink to this height, a closed item's row is exactly this tall, and the
        /// splitter strip is this tall.
        /// </summary>
        const int MIN_HEIGHT = 38;              // Mindesthöhe eines Docks
        const int SPLIT_SIZE = 7;               // Größe der Trennung zwischen Dock-Bereichen
        /// <summary>
        /// Clear resets this to zero, and CreateGrid reduces it by MIN_HEIGHT once the rows are
        /// built.
        /// </summary>
        int MinDockHeight;                      // Mindesthöhe des gesamten DockFensters

        public MibelixDock()
        {
            // Errors from loading the XAML are shown in a message box instead of being thrown, so
            // the control is still created.
            try
            {
                InitializeComponent();
                // Any children defined in the XAML are removed, because rows and children come
                // only from CreateGrid.
                mDock.Children.Clear();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Konstruktor");
            }
        }
        ~MibelixDock()
        {
            SaveLayout();
        }


        /// <summary>
        /// The order matters: the layout is loaded before the controls are collected and turned
        /// into items, and the grid is built from the resulting Items before LoadFinished is set.
        /// Only this overload sets the background colour.
        /// </summary>
        public void Init(StackPanel sp)
        {
            this.Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.clBlancoShadow);
            LoadLayout(false);
            SaveControls(sp);
            AddControlsToItems();
            CreateGrid();
            LoadFinished = true;
        }

        /// <summary>
        /// This runs the same sequence as the single-panel Init, but it also collects header
        /// controls from spHeader before the items are built.
        /// </summary>
        public void Init(StackPanel sp, StackPanel spHeader)
        {
            LoadLayout(false);
            SaveControls(sp);
            SaveControlsHeader(spHeader);
            AddControlsToItems();
            CreateGrid();
            LoadFinished = true;
        }


        /// <summary>
        /// Removing all rows, columns and children lets repeated CreateGrid calls build the grid
        /// without duplicates.
        /// </summary>
        private void Clear()
        {
            MinDockHeight = 0;
            mDock.Children.Clear();
            mDock.ColumnDefinitions.Clear();
            mDock.RowDefinitions.Clear();
        }



        /// <summary>
        /// erzeugt alle Grid-Rows
        /// </summary>
        public override void CreateGrid()
        {
            try
            {
                Clear();
                // erzeugt aus diesen Elementen ein Grid, wobei die Liste aufsteigend nach Align, Pos sortiert wird
                var OrderedElements = Items.Where(el => el.State != DockState.Hidden).OrderBy(itm => itm.Align).ThenBy(itm2 => itm2.Pos);
                // Pos renumbers the visible items 1..n in display order and overwrites their
                // stored Pos. For example, visible items with (Align, Pos) of (0,5), (0,2) and
                // (1,1) become Pos 2, 1 and 3.
                int Rows = 0;
                int Pos = 0;
                int RemainItems = OrderedElements.Count();
                MibelixDockItem PrevElement = null;
                foreach (MibelixDockItem el in OrderedElements)
                {
                    Pos++;  // Position des Dialogs im Grid
                    el.Pos = Pos;
                    // RemainItems reaches 0 only for the last visible item, which AddRow then
                    // gives star height.
                    RemainItems--;
                    // RemainItems counts down from the number of visible items, so LastElement is
                    // true for the last visible row.
                    AddRow(ref Rows, el, (RemainItems == 0));
                    AddElement(mDock, el);
                    // A splitter needs both this item and the previous visible item to be
                    // resizable. With A resizable, B fixed and C resizable, no splitter is added,
                    // because each pair includes the fixed B.
                    if ((Rows > 1) && el.CanResize)
                    {
                        if ((PrevElement  != null) && PrevElement.CanResize)
                        {
                            AddSplitter(mDock, el);
                        }
                    }
                    PrevElement = el;
                }
                MinDockHeight -= MIN_HEIGHT;
                SetMaxHeights();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "CreateGrid");
            }
        }

        /// <summary>
        /// erzeugt ein neues Grid.Row für ein Element
        /// </summary>
        /// <param name="Rows">Anzahl der Grid.Rows</param>
        /// <param name="el">Dock-Element</param>
        /// <param name="LastElement">true letzter Element in Elementliste, sonst false</param>
        private void AddRow(ref int Rows, MibelixDockItem el, bool LastElement)
        {
            RowDefinition rd = new RowDefinition();
            if (el.State == DockState.Open)     // offener Dock
            {
                // Star rows share the free space in proportion to ElementHeight, so rows of 100
                // and 300 split 400 free pixels 100:300. Other open rows get equal Min and Max so
                // they stay fixed.
                if ((el.CanResize) | LastElement) rd.Height = new GridLength(el.ElementHeight, GridUnitType.Star);      // in der Größe veränderbar
                else
                {
                    // feste Größe
                    rd.Height = new GridLength(el.ElementHeight, GridUnitType.Pixel);
                    rd.MaxHeight = el.ElementHeight;
                    rd.MinHeight = el.ElementHeight;
                }
            }
            else rd.Height = new GridLength(MIN_HEIGHT);    // geschlossener Dock
            // This runs after the fixed branch and replaces its MinHeight, so every row can shrink
            // to MIN_HEIGHT and fixed rows keep only their MaxHeight cap.
            rd.MinHeight = MIN_HEIGHT;
            mDock.RowDefinitions.Add(rd);
            Rows = Rows + 1;
        }

        /// <summary>
        /// erzeugt einen  neuen Grid.Element in Grid.Row
        /// </summary>
        /// <param name="dock">Grid für die Dock-Elemente</param>
        /// <param name="item">Dock-Element</param>
        private void AddElement(Grid dock, MibelixDockItem item)
        {
            try
            {
                // The item goes into the row that AddRow has just added, so AddRow must be called
                // first.
                Grid.SetRow(item, dock.RowDefinitions.Count - 1);
                if (item.Pos == 1)
                    item.IsTop = true;
                // IsBottom compares against the count of all Items, hidden ones included.
                if (item.Pos == Items.Count)
                    item.IsBottom = true;
                Grid.SetColumn(item, 0);
                dock.Children.Add(item);
                // GetRowDefFromKey relies on this Tag to find the item's row.
                dock.RowDefinitions[dock.RowDefinitions.Count - 1].Tag = item.Key;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "AddElement");
            }
        }

        /// <summary>
        /// erzeugt einen Trenner zwischen den Elemente
        /// </summary>
        /// <param name="dock">Grid für die Dock-Elemente</param>
        /// <param name="Rows">Anzahl der Grid.Rows</param>
        private void AddSplitter_old(Grid dock, ref int Rows)
        {
            // This variant adds a separate row of 2 + SPLIT_SIZE = 9 pixels, draws a grey line at
            // y = 6 across it, and resizes the rows above and below.
            GridSplitter splitter = new GridSplitter();
            splitter.ResizeDirection = GridResizeDirection.Rows; // Resizing adjusts the Rows.
            splitter.ResizeBehavior = GridResizeBehavior.PreviousAndNext;
            splitter.Height = SPLIT_SIZE;
            splitter.VerticalAlignment = VerticalAlignment.Center;
            splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
            splitter.Background = Brushes.Transparent;

            Line l = new Line();
            l.X1 = 0;
            l.X2 = 10000;
            l.Y1 = SPLIT_SIZE-1;
            l.Y2 = SPLIT_SIZE-1;
            l.Stroke = Brushes.DarkGray;
            l.StrokeThickness = 1;
            l.SnapsToDevicePixels = true;
            l.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);

            RowDefinition rd = new RowDefinition();
            rd.Height = new GridLength(2 + SPLIT_SIZE);
            mDock.RowDefinitions.Add(rd);
            Rows++;

            Grid.SetRow(l, dock.RowDefinitions.Count - 1);
            Grid.SetColumn(l, 0);
            dock.Children.Add(l);

            Grid.SetRow(splitter, dock.RowDefinitions.Count - 1);
            Grid.SetColumn(splitter, 0);
            dock.Children.Add(splitter);

        }

        private void AddSplitter(Grid dock, MibelixDockItem el)
        {
            GridSplitter splitter = new GridSplitter();
            splitter.ResizeDirection = GridResizeDirection.Rows; // Resizing adjusts the Rows.
            // The splitter shares the item's own row, sits along its top edge, and resizes the
            // previous row and this one.
            splitter.ResizeBehavior = GridResizeBehavior.PreviousAndCurrent;
            splitter.Height = MIN_HEIGHT;
            splitter.VerticalAlignment = VerticalAlignment.Top;
            splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
            // für die Headerelemente nehmen wir einen langen Trenner, für die unteren einen kurzen
            if ((el.Page == MibelixOption.mibelixPages.aBDA) && (el.Key == "umsvorschau"))
            {
                splitter.Margin = new Thickness(400, 0, 50, 0);
            }
            else
            {
                splitter.Margin = new Thickness(30, 0, 50, 0);
            }

            splitter.Background = Brushes.Transparent;
            splitter.Visibility = Visibility.Visible;

            // This uses the last row, so it must run right after AddRow and AddElement.
            Grid.SetRow(splitter, dock.RowDefinitions.Count - 1);
            Grid.SetColumn(splitter, 0);
            dock.Children.Add(splitter);
        }


        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The grid is kept the same size as the control before the height limits are
            // recomputed.
            mDock.Width = e.NewSize.Width;
            mDock.Height = e.NewSize.Height;
            SetMaxHeights();
        }

        /// <summary>
        /// Schließt oder Öffnet den Dock
        /// Animiert die Größe der einzelnen Dock
        /// </summary>
        /// <param name="dock">Dock der animiert wird</param>
        public override void ToggleState(MibelixDockItem dock)
        {
            // The state flips first, and the row then animates between ElementHeight and the
            // control's MinHeight over half a second.
            GridLengthAnimation animation = new GridLengthAnimation();
            if (dock.State == DockState.Open)
            {
                dock.State = DockState.Closed;
                animation.From = new GridLength(dock.ElementHeight);
                animation.To = new GridLength(MinHeight);
            }
            else
            {
                dock.State = DockState.Open;
                animation.From = new GridLength(MinHeight);
                animation.To = new GridLength(dock.ElementHeight);
            }
            dock.IsOpen = (dock.State == DockState.Open);

            animation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
            rdAnimated = GetRowDefFromKey(dock.Key);
            animation.Completed += new EventHandler(rdAnimation_Completed);

            // If no row carries the Key, as with a hidden item, the state still changes and the
            // layout is saved, but nothing animates.
            if (rdAnimated != null)
                rdAnimated.BeginAnimation(RowDefinition.HeightProperty, animation);
            SaveLayout();
        }

        void rdAnimation_Completed(object sender, EventArgs e)
        {
            // The final value is written as the row's local Height before the animation is
            // removed. Without removing it, the animation keeps holding the property, and without
            // setting Height first, the row snaps back to its old value.
            AnimationClock clock = sender as AnimationClock;
           GridLengthAnimation animation = (GridLengthAnimation)clock.Timeline;
           rdAnimated.Height = animation.To;
            rdAnimated.BeginAnimation(RowDefinition.HeightProperty, null);
        }

        private RowDefinition GetRowDefFromKey(string key)
        {
            // This is a linear search that returns the first row whose Tag equals the key, or null
            // if none matches.
            foreach (RowDefinition rd in mDock.RowDefinitions)
            {
                if ((string)rd.Tag == key)
                {
                    return rd;
                }
            }
            return null;
        }


        private void gridControls_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetMaxHeights();
        }

    }


}
