/*
 * Implements a drop-down panel where the user picks which grid columns are shown. A left click on
 * the control toggles the panel. Expand rebuilds one check box per GridColumn from its Flag bits,
 * moves bdDrop out of grdMain into a PopupAdorner and animates its height open. Collapse animates
 * it shut. Only the OK button writes the tick states back into the GridColumn objects the caller
 * passed in; it then sets OK and raises BtnOkClicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using System.Collections.Generic;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Interaction logic for ExpandableOptions.xaml
    /// </summary>
    public partial class ExpandableOptions : UserControl
    {
        /// <summary>
        /// Holds the caller's own list, so flag changes made by btnOK_Click show up in the caller's
        /// GridColumn objects as well as through Spalten.
        /// </summary>
        private List<GridColumn> mSpalte;
        /// <summary>
        /// Becomes true when OK is pressed and is cleared by the next left click on the control;
        /// Close leaves it as it is.
        /// </summary>
        private bool mOK = false;

        /// <summary>
        /// Raised last in btnOK_Click, after the flags are written and the collapse animation has
        /// started, with EventArgs.Empty.
        /// </summary>
        public event EventHandler BtnOkClicked;

        /// <summary>
        /// Adapts btnOK's routed Click to btnOK_Click, which takes only event arguments.
        /// </summary>
        void OnbtnOKClicked(object sender, RoutedEventArgs e)
        {
            this.btnOK_Click(EventArgs.Empty);
        }

        public ExpandableOptions()
        {
            InitializeComponent();
        }

        public ExpandableOptions(List<GridColumn> lColumns)
        {
            InitializeComponent();
            this.btnOK.Click += new RoutedEventHandler(OnbtnOKClicked);
            this.mSpalte = lColumns;
        }

        /// <summary>
        /// Works like the list constructor, but first paints the panel, the tab control, both tabs
        /// and both buttons with colors.Hintergrund as background and colors.TextFarbe as text
        /// colour.
        /// </summary>
        public ExpandableOptions(List<GridColumn> lColumns, clsCustomGrid colors)
        {
            InitializeComponent();
            this.bdDrop.Background = colors.Hintergrund;
            ControlSettings.Foreground = colors.TextFarbe;
            ControlSettings.Background = colors.Hintergrund;
            this.tcOptions.Background = colors.Hintergrund;
            this.tiColumns.Background = colors.Hintergrund;
            this.tiOptions.Background = colors.Hintergrund;
            this.btnOK.Foreground = colors.TextFarbe;
            this.btnOK.Background = colors.Hintergrund;
            this.btnClose.Foreground = colors.TextFarbe;
            this.btnClose.Background = colors.Hintergrund;
            this.btnOK.Click += new RoutedEventHandler(OnbtnOKClicked);
            this.mSpalte = lColumns;
        }

        /// <summary>
        /// Opens the panel from code; unlike the mouse handler it does not reset OK.
        /// </summary>
        public void ExpandOptions()
        {
            Expand();
        }

        private bool bSaldoDatum = false;
        private bool bGruppe = false;

        public bool OK
        {
            get { return this.mOK; }
        }

        public List<GridColumn> Spalten
        {
            get { return this.mSpalte; }
        }

        public bool Gruppieren
        {
            get { return this.bGruppe; }
        }

        public bool SaldoDatum
        {
            get { return this.bSaldoDatum; }
        }

        /// <summary>
        /// Rebuilds the boxes on every opening, so they show the current flags and not ticks left
        /// over from an opening closed without OK.
        /// </summary>
        private void Expand()
        {
            this.spColumns.Children.Clear();

            foreach (GridColumn spalte in this.mSpalte)
            {
                // Columns with an empty name or the name SortKey get no box, so btnOK_Click never
                // changes their flags.
                if (spalte.Name == "")
                    continue;

                if (spalte.Name == "SortKey")
                    continue;

                try
                {
                    MibelixCheckBox chk = new MibelixCheckBox();
                    chk.Content = spalte.Name;
                    chk.Name = SetChkName(spalte.Name);
                    // Flag bit value 1 sets the tick and bit value 2 disables the box; for
                    // example, Flag 3 gives a ticked, disabled box and Flag 2 an unticked,
                    // disabled one.
                    chk.IsChecked = (spalte.Flag & 1) == 1 ? true : false;
                    chk.IsEnabled = ((spalte.Flag & 2) == 2) ? false : true;
                    this.spColumns.Children.Add(chk);
                }
                catch
                {
                }
            }

            this.RenderTransformOrigin = new Point(0.5, 0.5);

            // Measuring with unlimited space gives the panel's natural height, which becomes the
            // target of the opening animation.
            bdDrop.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // With FillBehavior.Stop the animation releases Height after 0.25 seconds, so the
            // panel falls back to its normal layout height instead of one held by the animation.
            DoubleAnimation anim = new DoubleAnimation(0, bdDrop.DesiredSize.Height, (Duration)TimeSpan.FromSeconds(0.25), FillBehavior.Stop);

            // A WPF element can have only one parent, so bdDrop leaves grdMain before it is handed
            // to the adorner with the offset (25, 28).
            grdMain.Children.Remove(bdDrop);
            PopupAdorner popAdorner = new PopupAdorner(this, bdDrop, new Vector(25.0, 28.0));
            bdDrop.Visibility = Visibility.Visible;
            popAdorner.Show();
            bdDrop.BeginAnimation(HeightProperty, (AnimationTimeline)anim);

            // Spaces the buttons by panel width: for ActualWidth 400, dist is 50, OK sits 50 in
            // and Close 200 in (50+50+100); Close's top margin of -45 lifts it back onto OK's row.
            double dist = (bdDrop.ActualWidth - 200) / 4;
            this.btnOK.Margin = new Thickness(dist, 5, 0, 9);
            this.btnClose.Margin = new Thickness(dist + dist + 100, -45, 0, 9);
        }

        /// <summary>
        /// Undoes SetChkName so a box name can be compared with column names; for example,
        /// KontoXXXNr becomes "Konto Nr".
        /// </summary>
        private string GetChkName(string sName)
        {
            sName = sName.Replace("XXX", " ");
            sName = sName.Replace("YYY", ".");
            sName = sName.Replace("ZZZ", "-");
            sName = sName.Replace("VVV", "%");
            return sName;
        }

        /// <summary>
        /// Replaces space, dot, hyphen and percent with letter triples because WPF limits Name to
        /// identifier characters; for example, "Betrag %" becomes BetragXXXVVV.
        /// </summary>
        private string SetChkName(string sName)
        {
            sName = sName.Replace(" ", "XXX");
            sName = sName.Replace(".", "YYY");
            sName = sName.Replace("-", "ZZZ");
            sName = sName.Replace("%", "VVV");
            return sName;
        }

        private void Collapse()
        {
            // Starts from the height now on screen. Completed hides the border, because with
            // FillBehavior.Stop the Height would otherwise snap back to full size.
            DoubleAnimation anim = new DoubleAnimation(bdDrop.ActualHeight, 0, (Duration)TimeSpan.FromSeconds(0.25), FillBehavior.Stop);
            anim.Completed += (object s, EventArgs ev) => { this.bdDrop.Visibility = System.Windows.Visibility.Hidden; };
            bdDrop.BeginAnimation(HeightProperty, (AnimationTimeline)anim);
        }

        /// <summary>
        /// Matches each box to the first column with its decoded name and sets or clears only bit
        /// value 1, keeping other bits. For example, Flag 3 left unticked becomes 2, and Flag 2
        /// ticked becomes 3.
        /// </summary>
        void btnOK_Click(EventArgs e)
        {
            foreach (MibelixCheckBox chk in this.spColumns.Children)
            {
                foreach (GridColumn spalte in this.mSpalte)
                {
                    if (spalte.Name == this.GetChkName(chk.Name))
                    {
                        if (chk.IsChecked.Value)
                        {
                            if ((spalte.Flag & 1) != 1)
                                spalte.Flag = spalte.Flag | 1;
                        }
                        else
                        {
                            if ((spalte.Flag & 1) == 1)
                                spalte.Flag = spalte.Flag ^ 1;
                        }
                        break;
                    }
                }
            }

            this.mOK = true;
            Collapse();

            // The delegate is copied to a local first, so a handler removed between the null test
            // and the call cannot lead to a call on null.
            EventHandler handler = this.BtnOkClicked;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Collapse();
        }

        private void UserControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clearing OK on every click means OK only reports an OK press made after the latest
            // click.
            this.mOK = false;

            if (bdDrop.Visibility == Visibility.Visible)
                Collapse();
            else
                Expand();
        }

        private void bdDrop_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }
    }
}
