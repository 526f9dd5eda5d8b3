/*
 * Drop-down panel for a transaction grid with two tabs: one check box per grid column to show or
 * hide it, and six per-user display options. Clicking the control toggles the panel. Expand
 * rebuilds both tab lists from the column list and the current user's option flags, then moves
 * bdDrop out of grdMain into a PopupAdorner and animates its height. The OK button writes the
 * check boxes back into the columns' Flag bits and the option flags, sets OK, collapses the panel
 * and then raises BtnOkClicked, so handlers see the updated Spalten. Closing or clicking the
 * control again collapses the panel without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Mibelix.Banco.Controls;
using System.Windows.Controls.Primitives;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Interaktionslogik für ExpandableOptions_Ums.xaml
    /// </summary>
    public partial class ExpandableOptions_Ums : UserControl
    {
        /// <summary>
        /// Raised at the end of the OK handling, after the columns and option flags have been
        /// updated and the panel has started collapsing.
        /// </summary>
        public event EventHandler BtnOkClicked;
        /// <summary>
        /// Column list passed in by the caller; Expand reads it and the OK handler edits the Flag
        /// of its entries in place, so the caller's GridColumn objects carry the result.
        /// </summary>
        private List<GridColumn> mSpalte = null;
        /// <summary>
        /// Set true only by the OK button and reset to false by each click on the control, so it
        /// tells whether the last opening ended with OK.
        /// </summary>
        private bool mOK = false;
        private bool bSaldoDatum = false;
        private bool bGruppe = false;
        private bool mOptions = false;    // gibt an, ob Optionsseite beim Öffnen angezeigt weden soll 
        private bool mPayPal = false; // von Paypal-Banking angestoßen => Anzeigen der Spalte Gebühr

        public ExpandableOptions_Ums()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Colours every visible part of the drop-down from the grid's colour scheme, hooks the OK
        /// button and caps the tab control at maxHeight minus 35, e.g. 400 gives 365.
        /// </summary>
        public ExpandableOptions_Ums(List<GridColumn> lColumns, clsCustomGrid colors, double maxHeight)
        {
            InitializeComponent();
            
            bdDrop.Background = colors.Hintergrund;
            ControlSettings.Foreground = colors.TextFarbe;
            ControlSettings.Background = colors.Hintergrund;            
            tcOptions.Background = colors.Hintergrund;
            tiColumns.Background = colors.Hintergrund;
            tiOptions.Background = colors.Hintergrund;
            btnOK.Foreground = colors.TextFarbe;
            btnOK.Background = colors.Hintergrund;
            btnClose.Foreground = colors.TextFarbe;
            btnClose.Background = colors.Hintergrund;
            btnOK.Click +=new RoutedEventHandler(OnbtnOKClicked);

            mSpalte = lColumns;
            tcOptions.MaxHeight = maxHeight - 35;
        }

        /// <summary>
        /// Variant without colours or height limit; like the other list constructor it hooks the OK
        /// button and keeps the column list.
        /// </summary>
        public ExpandableOptions_Ums(List<GridColumn> lColumns)
        {
            InitializeComponent();
            btnOK.Click += new RoutedEventHandler(OnbtnOKClicked);
            mSpalte = lColumns;
        }

        public void ExpandOptions()
        {
            Expand();
        }

        /// <summary>
        /// Adapter from the routed Click event to the OK logic, which only needs the EventArgs it
        /// forwards to BtnOkClicked.
        /// </summary>
        void OnbtnOKClicked(object sender, RoutedEventArgs e)
        {
            btnOK_Click(EventArgs.Empty);
        }

        public bool OK
        {
            get { return mOK; }
        }

        /// <summary>
        /// Write-only; when true, Expand opens with the second tab, the options, selected instead
        /// of the column tab.
        /// </summary>
        public bool Options
        {
            set { mOptions = value; }
        }

        /// <summary>
        /// When false, the column named "Gebühr" gets no check box in Expand.
        /// </summary>
        public bool PayPal
        {
            get { return mPayPal; }
            set { mPayPal = value; }
        }
        public List<GridColumn> Spalten
        {
            get { return mSpalte; }
        }

        public bool Gruppieren
        {
            get { return bGruppe; }
        }

        public bool SaldoDatum
        {
            get { return bSaldoDatum; }
        }

        public void SetMaxHeight(double maxHeight)
        {
            tcOptions.MaxHeight = maxHeight - 35;
        }

        #region Private Methods

        /// <summary>
        /// Rebuilds both lists from scratch on every call, so the check boxes reflect the current
        /// column flags and user options, not earlier unconfirmed clicks.
        /// </summary>
        private void Expand()
        {
            Thickness thick = new Thickness(0, 5, 0, 0);
           
            spOptions.Children.Clear();
            spColumns.Children.Clear();

            MibelixCheckBox chk;
            // Bit 1 of Flag means the column is shown and bit 2 locks its check box; e.g. Flag 3
            // gives a checked, disabled box and Flag 0 an unchecked, enabled one. Columns with an
            // empty name get no box.
            foreach (GridColumn gc in mSpalte)
            {
                if (gc.Name == "Gebühr" && !mPayPal)
                    continue;
                if (gc.Name != "")
                {
                    chk = new MibelixCheckBox();
                    chk.Content = gc.Name;
                    // The column name is encoded because WPF Name values cannot contain spaces,
                    // dots or hyphens; the OK handler decodes it with GetChkName to find the
                    // column again.
                    chk.Name = SetChkName(gc.Name);
                    chk.Margin = thick;
                    chk.IsChecked = (gc.Flag & 1) == 1;
                    chk.IsEnabled = (gc.Flag & 2) != 2;
                    spColumns.Children.Add(chk);
                }
            }

            // Counted before the options are added, so it holds the number of column check boxes
            // actually created.
            int iSpalten = spColumns.Children.Count;
            // Optionenseite
            spOptions.Children.Clear();
            // Mehrzeilige Anzeige
            AddOption(MibelixOption.Serializer.CurUser.Option.Flag.UmsMehrzeilig, "Mehrzeilige Anzeige als Standard beim Öffnen der Umsätze", "mehrzeilig");
            // The third argument of each AddOption call becomes the check box Name that the switch
            // in the OK handler matches, so a new option needs a matching case there.
            AddOption(MibelixOption.Serializer.CurUser.Option.Flag.UmsRegelAssAuto, "Regel-Assistent automatisch anzeigen, wenn Kategorie zugewiesen wurde", "regel");
            AddOption(MibelixOption.Serializer.CurUser.Option.Flag.UmsTooltip, "Tooltips in Tabellen anzeigen", "tooltip");
            AddOption(MibelixOption.Serializer.CurUser.Option.Flag.UmsVwzKurz, "Verwendungszweck in Kurzform anzeigen", "vwzkurz");
            AddOption(MibelixOption.Serializer.CurUser.Option.Flag.UmsNameKurz, "Empfänger / Zahlungspflichtiger Name in Kurzform anzeigen", "namekurz");
            AddOption(MibelixOption.Serializer.CurUser.Option.Flag.UmsDruckAbsteigend, "Bei Druck der Umsatz-Liste die Umsätze umgekehrt chronologisch drucken", "umsabsteigend");


            // Pads the options tab with invisible boxes up to the number of column boxes, with the
            // six options counting as the first six; e.g. 10 column boxes add 4 placeholders, and
            // six or fewer add none. Hidden, unlike Collapsed, keeps their layout space, so both
            // tabs get the same height.
            for (int i = 6; i < iSpalten; i++)
            {
                chk = new MibelixCheckBox();
                chk.Content = "";
                chk.Margin = thick;
                chk.Visibility = Visibility.Hidden;
                spOptions.Children.Add(chk);
            }

            this.RenderTransformOrigin = new Point(0.5, 0.5);
            // Measuring with unlimited size gives the panel's natural height, which is used as the
            // animation target.
            bdDrop.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // FillBehavior.Stop drops the animated value when the animation ends, so Height falls
            // back to its own value instead of staying pinned at the end value.
            DoubleAnimation anim = new DoubleAnimation(0, bdDrop.DesiredSize.Height, TimeSpan.FromSeconds(0.25), FillBehavior.Stop);

            // An element can have only one visual parent, so bdDrop is taken out of grdMain before
            // the adorner hosts it.
            grdMain.Children.Remove(bdDrop);
            PopupAdorner popup = new PopupAdorner(this, bdDrop, new Vector(0, 28));
            bdDrop.Visibility = Visibility.Visible;
            popup.Show();
            bdDrop.BeginAnimation(UserControl.HeightProperty, anim);
            // Spreads the two buttons across the panel width: e.g. a width of 400 gives space 50,
            // OK at left 50 and Close at left 200 with a top margin of -45.
            double space = (bdDrop.ActualWidth - 200) / 4;
            btnOK.Margin = new Thickness(space, 5, 0, 9);
            btnClose.Margin = new Thickness(space + space + 100, -45, 0, 9);

            if (mOptions)
            {
                tcOptions.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Adds one option box whose name is the key the OK handler switches on.
        /// </summary>
        private void AddOption(bool bChecked, string Text, string name)
        {
            MibelixCheckBox chk;
            Thickness thick = new Thickness(0, 5, 0, 0);
            chk = new MibelixCheckBox();
            chk.Content = Text;
            chk.Name = name;
            chk.Margin = thick;
            chk.IsChecked = bChecked;
            spOptions.Children.Add(chk);

        }
        /// <summary>
        /// Inverse of SetChkName: turns the placeholders back into space, dot and hyphen, e.g.
        /// "ValutaXXXDatYYY" becomes "Valuta Dat.".
        /// </summary>
        private string GetChkName(string sName)
        {
            sName = sName.Replace("XXX", " ");
            sName = sName.Replace("YYY", ".");
            sName = sName.Replace("ZZZ", "-");
            return sName;
        }

        private string SetChkName(string sName)
        {
            sName = sName.Replace(" ", "XXX");
            sName = sName.Replace(".", "YYY");
            sName = sName.Replace("-", "ZZZ");
            return sName;
        }

        /// <summary>
        /// Animates from the current height to 0 in 0.25 s; because of FillBehavior.Stop the height
        /// would jump back afterwards, so the Completed handler hides the panel at that moment.
        /// </summary>
        private void Collapse()
        {
            DoubleAnimation anim = new DoubleAnimation(bdDrop.ActualHeight, 0, TimeSpan.FromSeconds(0.25), FillBehavior.Stop);

            anim.Completed += new EventHandler((s, ev) =>
            {
                bdDrop.Visibility = Visibility.Hidden;
            });
            bdDrop.BeginAnimation(UserControl.HeightProperty, anim);
        }

        // Optionen
        private void btnOK_Click(EventArgs e)
        {


            // Matches each column box to its column by decoded name and stops at the first match;
            // a checked box sets bit 1 and an unchecked one clears it with XOR, e.g. Flag 3
            // unchecked becomes 2 and Flag 2 checked becomes 3, leaving other bits alone.
            foreach (MibelixCheckBox chk in spColumns.Children)
            {
                foreach (GridColumn gc in mSpalte)
                {
                    if (gc.Name == GetChkName(chk.Name))
                    {
                        if ((bool)chk.IsChecked)
                        {
                            if ((gc.Flag & 1) != 1)
                                gc.Flag = gc.Flag | 1;
                        }
                        else
                        {
                            if ((gc.Flag & 1) == 1)
                                gc.Flag = gc.Flag ^ 1;
                        }
                        break;
                    }
                }
            }

            // Each option box writes its value to the user flag chosen by its Name; the hidden
            // placeholder boxes have no name and match no case.
            foreach (MibelixCheckBox chk in spOptions.Children)
            {
                switch (chk.Name)
                {
                    case "mehrzeilig":
                        MibelixOption.Serializer.CurUser.Option.Flag.UmsMehrzeilig = (bool)chk.IsChecked;
                        break;
                    case "regel":
                        MibelixOption.Serializer.CurUser.Option.Flag.UmsRegelAssAuto = (bool)chk.IsChecked;
                        break;
                    case "tooltip":
                        MibelixOption.Serializer.CurUser.Option.Flag.UmsTooltip = (bool)chk.IsChecked;
                        break;
                    case "vwzkurz":
                        MibelixOption.Serializer.CurUser.Option.Flag.UmsVwzKurz = (bool)chk.IsChecked;
                        break;
                    case "namekurz":
                        MibelixOption.Serializer.CurUser.Option.Flag.UmsNameKurz = (bool)chk.IsChecked;
                        break;
                    case "umsabsteigend":
                        MibelixOption.Serializer.CurUser.Option.Flag.UmsDruckAbsteigend = (bool)chk.IsChecked;
                        break;
                }
            }

            
            // OK is set and the panel collapses before subscribers are notified, so they can read
            // OK, Spalten and the new flags.
            mOK = true;
            Collapse();
            if (BtnOkClicked != null)
                BtnOkClicked(this, e);
        }

        /// <summary>
        /// Closes without copying any check box state; the next Expand rebuilds the boxes from the
        /// unchanged data.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Collapse();
        }
#endregion Private Methods

        /// <summary>
        /// Toggles the panel and clears OK, so OK is true only if the OK button was used after the
        /// last click on the control.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mOK = false;
            if (bdDrop.Visibility == Visibility.Visible)
                Collapse();
            else
                Expand();
        }

        private void bdDrop_MouseLeave(object sender, MouseEventArgs e)
        {
        }
    }
}
