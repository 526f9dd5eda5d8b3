/*
 * Builds a menu entry that can carry a list of sub-pages and shows them in a slide-out popup
 * beside itself. Sub-pages are kept as MibelixSubItem data. Each time the popup is about to show,
 * InitBorder rebuilds a StackPanel of MibelixSubMenuItem controls from that list, and ShowPopup
 * places it through a PopupAdorner at the entry's right edge and animates its width open. Leaving
 * the entry or the popup starts a 100 ms timer, whose handler hides the popup only if the pointer
 * has re-entered neither. Clicks on the entry and on popup items both leave through the one Click
 * event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixMenuItem.xaml
    /// </summary>
    public partial class MibelixMenuItem : UserControl
    {
        /// <summary>
        /// Entry clicks send Key (or Text) with the entry's own page; popup item clicks send an
        /// empty key with the sub-page.
        /// </summary>
        public delegate void ClickDel(string key, MibelixOption.mibelixPages page);
        public event ClickDel Click;

        private List<MibelixSubItem> mChildren=new List<MibelixSubItem>();
        private MibelixOption.mibelixPages mPage;
        private bool mIsSelected = false;
        private bool mIsSubSelected = false;
        private Brush mBackground = Brushes.DarkGray;
        private Brush mSelBackground = Brushes.Black;

        /// <summary>
        /// mMouseInPopup tracks the pointer over the popup border, and mKeepPopupOpen tracks a
        /// return to the entry while the popup is open. Either one vetoes hiding when the timer
        /// fires.
        /// </summary>
        private bool mMouseInPopup = false;
        private bool mKeepPopupOpen = false;

        /// <summary>
        /// Both are created on first show and then reused; the adorner is only toggled between
        /// Hidden and Visible.
        /// </summary>
        private PopupAdorner _infoPopup=null;
        private Border borderPopup = null;

        private int mFontSize = 12;
        private bool mBold = false;
        System.Timers.Timer mTimer;

        /// <summary>
        /// Popup offset relative to this entry; xOffset follows ActualWidth so the popup sits
        /// against the right edge.
        /// </summary>
        double xOffset = 0;
        double yOffset = 2;

        public MibelixMenuItem()
        {
            InitializeComponent();

            mSelBackground=MibelixOption.GetPageColor(mPage);

            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
            // timer_Elapsed marshals HidePopup to the dispatcher.
            mTimer = new System.Timers.Timer();
            mTimer.Interval = 100;
            mTimer.Elapsed += timer_Elapsed;
        }

        public void AddSubItem(MibelixOption.mibelixPages page)
        {
            MibelixSubItem old = new MibelixSubItem();
            old.Text = MibelixOption.GetPageTitle(page);
            old.Background = MibelixOption.GetPageColor(page);
            old.Page = page;
            mChildren.Add(old);
            // A visible imgOpen marks the entry as having sub-pages; Clear hides it again.
            imgOpen.Visibility = Visibility.Visible;
        }

        public List<MibelixSubItem> Children
        {
            get { return mChildren; }
        }
        public void Clear()
        {
            mChildren.Clear();
            imgOpen.Visibility = Visibility.Hidden;
        }

        public MibelixOption.mibelixPages Page
        {
            get { return mPage; }
            set 
            {
                mPage = value;
                if (value == MibelixOption.mibelixPages.pgNone)
                {
                    tbName.Margin = new Thickness(0);
                }
            }
        }

        public Brush MyBackground
        {
            get { return MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Abbuchung); }
            set { mBackground = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Abbuchung); }
        }

        public Brush SelBackground
        {
            get {
                if(mPage==MibelixOption.mibelixPages.pgNone)
                    return MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Action);
                else
                    return MibelixOption.GetPageColor(mPage);
            }
        }

        public bool Bold
        {
            get { return mBold; }
            set {
                mBold = value;
                if (value)
                    tbName.FontWeight = FontWeights.Bold;
                else
                    tbName.FontWeight = FontWeights.Normal;
            }
        }
        /// <summary>
        /// Marks every sub-item whose page matches, clears the others, and then selects this entry
        /// only if a match was found. Example: with children for pages A and B, passing B selects
        /// B, clears A, and sets IsSubSelected and IsSelected to true. Passing C matches nothing,
        /// so IsSelected = false, which also resets IsSubSelected.
        /// </summary>
        public void CheckSelectSubItem(MibelixOption.mibelixPages page)
        {
            bool fnd = false;
            foreach(MibelixSubItem item in mChildren)
            {
                if(item.Page==page)
                {
                    fnd = true;
                    IsSubSelected = true;
                    item.IsSelected = true;
                }
                else if (item.IsSelected)
                {
                    item.IsSelected = false;
                }
            }
            IsSelected = fnd;
        }


        public int FontSize
        {
            get { return mFontSize; }
            set { mFontSize = value;
                tbName.FontSize = value;
            }
        }
        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                mIsSelected = value;
                if (value)
                {
                    // The selected state reaches the visuals only as the string "1" or "0" in
                    // bord.Tag, so any styling keyed on it must match these exact strings.
                    bord.Tag = "1";
                }
                else
                {
                    bord.Tag = "0";
                    // Deselecting also clears the sub-selection, whereas selecting leaves it
                    // unchanged.
                    IsSubSelected = false;
                }
            }
        }

        public bool IsSubSelected
        {
            get { return mIsSubSelected; }
            set
            {
                mIsSubSelected = value;
                if (value)
                {
                    // The sub-selection is shown only by moving the imgOpen arrow from the right
                    // edge to the left.
                    imgOpen.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                }
                else
                {
                    imgOpen.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                }
            }
        }

        public bool PopupVisible { get; set; }

        public MibelixSubItem SubMenuItem(MibelixOption.mibelixPages page)
        {
            foreach(MibelixSubItem item in mChildren)
            {
                if (item.Page == page)
                {
                    return item;
                }
            }
            // Returns the first child with that page, or null when none matches.
            return null;
        }

        public string Text
        {
            get
            {
                return tbName.Text;
            }
            set
            {
                tbName.Text = value;
            }
        }
        public double Pos
        {
            get;
            set;
        }

        public string Key
        {
            get; set;
        }
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Click != null)
            {
                string s = Key;
                // A null or empty Key falls back to the displayed Text as the click key.
                if (string.IsNullOrEmpty(s)) s = Text;
                Click(s, mPage);
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // If the popup is already open, re-entering only sets the keep flag, so a pending
            // timer leaves the popup open instead of restarting the animation.
            if(borderPopup!=null && borderPopup.Visibility==Visibility.Visible)
                mKeepPopupOpen = true;
            else
                ShowPopup();
        }

        private void ShowPopup()
        {
            if (InitBorder())
            {
                if (_infoPopup == null)
                {
                    yOffset = 2;
                    // When Pos exceeds 0.5, the popup is bottom-aligned with the entry instead of
                    // top-aligned. For a popup measured 200 high on an entry 30 high, yOffset =
                    // -200 + 30 = -170.
                    if (Pos > 0.5)
                    {
                        yOffset = (((-borderPopup.DesiredSize.Height))+ActualHeight);
                    }
                    xOffset = ActualWidth;
                    _infoPopup = new PopupAdorner(this, borderPopup, new Vector(xOffset, yOffset));
                    // The adorner is created hidden and shown at once, so it exists before the
                    // visibility and animation steps below.
                    _infoPopup.Visibility = Visibility.Hidden;
                    _infoPopup.Show();

                }
                if (!PopupVisible || borderPopup.Visibility==Visibility.Hidden)
                {
                    // The entry's width may have changed since the adorner was created, so the
                    // margin is moved to the new right edge.
                    if (ActualWidth != xOffset)
                    {
                        xOffset = ActualWidth;
                        _infoPopup.Margin = new Thickness(xOffset, yOffset, 0, 0);
                    }
                    // Width grows from 0 to the measured width over 0.36 s; FillBehavior.Stop
                    // hands Width back to its base value once the animation ends.
                    DoubleAnimation animation = new DoubleAnimation(0, borderPopup.DesiredSize.Width, new Duration(TimeSpan.FromSeconds(.36)), FillBehavior.Stop);
                    animation.AccelerationRatio = .5;
                    animation.DecelerationRatio = .5;
                    borderPopup.BeginAnimation(Border.WidthProperty, animation);
                    _infoPopup.Visibility = Visibility.Visible;

                    borderPopup.Visibility = Visibility.Visible;
                    PopupVisible = true;
                }
            }
        }

        private void HidePopup()
        {
            if (borderPopup == null) return;
            if (PopupVisible)
            {
                // Shrinks from the current width to 0 in 0.2 s. Hiding and clearing PopupVisible
                // wait for Completed, so PopupVisible stays true while the popup shrinks.
                DoubleAnimation animation = new DoubleAnimation(borderPopup.ActualWidth, 0, new Duration(TimeSpan.FromSeconds(.2)), FillBehavior.Stop);
                animation.AccelerationRatio = 1;
                animation.Completed += (s, ev) =>
                {
                    _infoPopup.Visibility = Visibility.Hidden;
                    borderPopup.Visibility = Visibility.Hidden;
                    PopupVisible = false;
                };
                _infoPopup.BeginAnimation(Border.WidthProperty, animation);
            }
        }
        /// <summary>
        /// Returns false while no popup border has ever been built or no sub items exist.
        /// </summary>
        private bool InitBorder()
        {
            if(mChildren.Count >0)
            {
                StackPanel stack;
                if (borderPopup == null)
                {
                    borderPopup = new Border();
                    borderPopup.Background = Brushes.White;
                    borderPopup.MouseLeave += border_MouseLeave;
                    borderPopup.MouseEnter += border_MouseEnter;
                    borderPopup.BorderThickness = new Thickness(1);
                    borderPopup.BorderBrush = Brushes.LightGray;
                    borderPopup.CornerRadius = new CornerRadius(5);

                    stack = new StackPanel();
                    stack.Width = 220;
                    borderPopup.Child = stack;
                }
                else
                {
                    stack = borderPopup.Child as StackPanel;
                }
                if (stack != null)
                {
                    // Children are rebuilt on every call, so each show reflects the current Text,
                    // IsSelected and Bold of the data items.
                    stack.Children.Clear();
                    foreach (MibelixSubItem old in mChildren)
                    {
                        MibelixSubMenuItem item = new MibelixSubMenuItem();
                        item.Text = old.Text;
                        item.SelBackground = old.Background;
                        item.Page = old.Page;
                        item.IsSelected = old.IsSelected;
                        if(old.Bold == true)
                        {
                            item.FontWeight = FontWeights.Bold;
                        }
                        // Popup rows follow the entry height when it lies strictly between 14 and
                        // 40: for example, 30 gives 30-high rows with margin 2 and a 14-point
                        // label. Any other height, including an ActualHeight of 0 before layout,
                        // gives 32-high rows. The entry's own tbName font size is set in the same
                        // step.
                        if (ActualHeight > 14 && ActualHeight < 40)
                        {
                            item.Height = ActualHeight;
                            if (ActualHeight > 20)
                            {
                                item.Margin = new Thickness(2);
                                stack.Margin = new Thickness(4);
                                tbName.FontSize = 14;
                            }
                            else
                            {
                                item.Margin = new Thickness(1);
                                stack.Margin = new Thickness(2);
                                tbName.FontSize = 12;
                            }
                        }
                        else
                        {
                            item.Height = 32;
                            item.Margin = new Thickness(4);
                            stack.Margin = new Thickness(6);
                            tbName.FontSize = 16;
                        }
                        item.Click += item_Click;

                        stack.Children.Add(item);
                        item = null;
                    }
                }
            }       

            if (borderPopup == null || mChildren.Count == 0) return false;

            // Measuring with unlimited space fills DesiredSize, which ShowPopup uses for the
            // vertical offset and the animation's target width.
            borderPopup.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
           
            return true;
        }

        private void item_Click(MibelixOption.mibelixPages page)
        {
            if (Click != null)
            {
                // The popup is hidden only when a Click subscriber exists.
                Click("", page);
                HidePopup();
            }
        }

        private void border_MouseEnter(object sender, MouseEventArgs e)
        {
            mMouseInPopup = true;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            mKeepPopupOpen = false;
            // Starting the timer defers the hide by 100 ms, giving the pointer time to cross into
            // the popup.
            mTimer.Start();
        }

        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            mTimer.Stop();
            // Hides only if the pointer is neither over the popup nor back on the entry.
            if(!mMouseInPopup && !mKeepPopupOpen)
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(HidePopup));
        }

        private void border_MouseLeave(object sender, MouseEventArgs e)
        {
            mMouseInPopup = false;
            // Leaving the popup schedules the same delayed check.
            mTimer.Start();
        }
    }
    /// <summary>
    /// Plain data for one popup entry, copied into an MibelixSubMenuItem each time the popup is
    /// built.
    /// </summary>
    public class MibelixSubItem
    {
        public string Text { get; set; }
        public Brush Background { get; set; }
        public MibelixOption.mibelixPages Page { get; set; }
        public bool Bold { get; set; }
        public bool IsSelected { get; set; }
    }
}
