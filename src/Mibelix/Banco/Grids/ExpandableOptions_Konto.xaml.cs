/*
 * Implements the account variant of the grid options drop-down. It has a stack of column check
 * boxes, a stack of options holding one saldo-date choice, and the tiGroups tab always collapsed.
 * Expand rebuilds both stacks from the columns' Flag bits and the current user's options, moves
 * bdDrop into a PopupAdorner and animates it open. OK writes the ticks back into the caller's
 * GridColumn objects, stores the saldo choice in the user's option flags, sets OK and raises
 * BtnOkClicked; Close only collapses.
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
    /// Interaction logic for ExpandableOptions_Konto.xaml
    /// </summary>
    public partial class ExpandableOptions_Konto : UserControl
    {
        /// <summary>
        /// Holds the caller's own list, so btnOK_Click changes the Flag of these very GridColumn
        /// objects.
        /// </summary>
        private List<GridColumn> mSpalte;
        /// <summary>
        /// Becomes true when OK is pressed and is cleared by the next left click on the control;
        /// Close leaves it as it is.
        /// </summary>
        private bool mOK = false;

        /// <summary>
        /// Raised last in btnOK_Click, after the column flags and the saldo option are saved.
        /// </summary>
        public event EventHandler BtnOkClicked;

        public ExpandableOptions_Konto()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Paints the panel, the tabs and the buttons with colors.Hintergrund and colors.TextFarbe,
        /// then wires OK the same way as the list-only constructor.
        /// </summary>
        public ExpandableOptions_Konto(List<GridColumn> lColumns, clsCustomGrid colors)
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
            // Both wiring constructors hide the groups tab, so only the columns and options tabs
            // remain.
            this.tiGroups.Visibility = Visibility.Collapsed;
        }

        public ExpandableOptions_Konto(List<GridColumn> lColumns)
        {
            InitializeComponent();
            this.btnOK.Click += new RoutedEventHandler(OnbtnOKClicked);
            this.mSpalte = lColumns;
            this.tiGroups.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Adapts btnOK's routed Click to btnOK_Click.
        /// </summary>
        void OnbtnOKClicked(object sender, RoutedEventArgs e)
        {
            this.btnOK_Click(EventArgs.Empty);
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
        /// Clears and refills both stacks on each opening, so their ticks show the stored state and
        /// not an earlier opening closed without OK.
        /// </summary>
        private void Expand()
        {
            Thickness marg = new Thickness(0, 5, 0, 0);
            this.spOptions.Children.Clear();
            this.spColumns.Children.Clear();

            // Every column in mSpalte gets a box, spaced 5 from the one above by marg.
            foreach (GridColumn spalte in this.mSpalte)
            {
                MibelixCheckBox chk = new MibelixCheckBox();
                chk.Content = spalte.Name;
                chk.Name = SetChkName(spalte.Name);
                chk.Margin = marg;
                // Flag bit value 1 sets the tick and bit value 2 disables the box; Flag 3 gives a
                // ticked, disabled box.
                chk.IsChecked = (spalte.Flag & 1) == 1 ? true : false;
                chk.IsEnabled = ((spalte.Flag & 2) == 2) ? false : true;
                this.spColumns.Children.Add(chk);
            }
            // The count of column boxes decides how many spacer boxes the options stack receives
            // below.
            int iCol = this.spColumns.Children.Count;

            this.spOptions.Children.Clear();
            MibelixCheckBox abrufDatum = new MibelixCheckBox();
            abrufDatum.Content = "Saldo-Datum des Abrufs statt Datum des Instituts anzeigen";
            abrufDatum.Name = "Saldo";
            abrufDatum.Margin = marg;
            // Starts from the saved per-user setting, so the box shows the stored choice on every
            // opening.
            abrufDatum.IsChecked = MibelixOption.Serializer.CurUser.Option.Flag.SaldoAbrufDatum;
            this.spOptions.Children.Add(abrufDatum);

            // Adds iCol−2 spacer boxes; for 5 columns the options stack holds the saldo box plus 3
            // spacers. Hidden, unlike Collapsed, still takes up layout space, so the stack's
            // height follows the column count.
            for (int i = 2; i < iCol; i++)
            {
                MibelixCheckBox nix = new MibelixCheckBox();
                nix.Content = "";
                nix.Margin = marg;
                nix.Visibility = Visibility.Hidden;
                this.spOptions.Children.Add(nix); ;
            }

            this.RenderTransformOrigin = new Point(0.5, 0.5);

            // Measuring with unlimited space gives the natural height used as the animation
            // target.
            bdDrop.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // FillBehavior.Stop releases Height after 0.25 seconds, so the panel returns to its
            // layout height.
            DoubleAnimation anim = new DoubleAnimation(0, bdDrop.DesiredSize.Height, (Duration)TimeSpan.FromSeconds(0.25), FillBehavior.Stop);

            // bdDrop must leave grdMain before the adorner takes it, since a WPF element can have
            // only one parent.
            grdMain.Children.Remove(bdDrop);
            PopupAdorner popAdorner = new PopupAdorner(this, bdDrop, new Vector(25.0, 28.0));
            bdDrop.Visibility = Visibility.Visible;
            popAdorner.Show();
            bdDrop.BeginAnimation(HeightProperty, (AnimationTimeline)anim);

            // For ActualWidth 400, dist is 50: OK sits 50 in and Close 200 in, and its -45 top
            // margin lifts it onto OK's row.
            double dist = (bdDrop.ActualWidth - 200) / 4;
            this.btnOK.Margin = new Thickness(dist, 5, 0, 9);
            this.btnClose.Margin = new Thickness(dist + dist + 100, -45, 0, 9);
        }

        /// <summary>
        /// Undoes SetChkName for space, dot and hyphen, so btnOK_Click can compare box names with
        /// column names.
        /// </summary>
        private string GetChkName(string sName)
        {
            sName = sName.Replace("XXX", " ");
            sName = sName.Replace("YYY", ".");
            sName = sName.Replace("ZZZ", "-");
            return sName;
        }

        /// <summary>
        /// Replaces space, dot and hyphen with letter triples because WPF limits Name to identifier
        /// characters; for example, "Konto-Nr." becomes KontoZZZNrYYY.
        /// </summary>
        private string SetChkName(string sName)
        {
            sName = sName.Replace(" ", "XXX");
            sName = sName.Replace(".", "YYY");
            sName = sName.Replace("-", "ZZZ");
            return sName;
        }

        private void Collapse()
        {
            // Completed hides the border; otherwise FillBehavior.Stop would let Height return to
            // full size after the animation.
            DoubleAnimation anim = new DoubleAnimation(bdDrop.ActualHeight, 0, (Duration)TimeSpan.FromSeconds(0.25), FillBehavior.Stop);
            anim.Completed += (object s, EventArgs ev) => { this.bdDrop.Visibility = Visibility.Hidden; };
            bdDrop.BeginAnimation(HeightProperty, (AnimationTimeline)anim);
        }

        /// <summary>
        /// Sets or clears only bit value 1 on the first column whose name matches the decoded box
        /// name; for example, Flag 3 left unticked becomes 2.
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

           
            // Depends on Expand putting the saldo box first in spOptions; the spacers after it are
            // never read.
            MibelixCheckBox chkSaldo = this.spOptions.Children[0] as MibelixCheckBox;
            MibelixOption.Serializer.CurUser.Option.Flag.SaldoAbrufDatum = chkSaldo.IsChecked.Value;


            // OK is set before the event is raised, so handlers already see it as true.
            this.mOK = true;
            Collapse();

            // Copying the delegate to a local keeps a handler removed between the test and the
            // call from causing a call on null.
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
            // Any click clears OK before toggling, so OK only reports an OK press made after the
            // latest click.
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
