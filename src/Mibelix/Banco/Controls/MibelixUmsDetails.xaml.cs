/*
 * Shows booking details along with a grid of split bookings. The constructor builds the column
 * header style from the colours in Grids.Global.grdCustom and makes the selection highlight
 * transparent. Text boxes select all on a simple click and copy the selection with Ctrl+C through
 * MibelixProcs.SetClipboardText. The grid selection is mirrored into each MibelixSplitBuchung's
 * IsSelected flag, and right-button releases are marked handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Interaction logic for MibelixUmsDetails.xaml
    /// </summary>
    public partial class MibelixUmsDetails : UserControl
    {
        /// <summary>
        /// Instance kept alongside; the header colours come from Grids.Global.grdCustom.
        /// </summary>
        clsCustomGrid grdCustom = new clsCustomGrid();

        public MibelixUmsDetails()
        {
            InitializeComponent();

            grdSplit.ColumnHeaderStyle = DataGridHeaderStyle(grdSplit);

            // für ColumnHeaderStyle
            grdSplit.Resources[System.Windows.SystemColors.HighlightBrushKey] = Brushes.Transparent;
            grdSplit.Resources[System.Windows.SystemColors.InactiveSelectionHighlightBrushKey] = Brushes.Transparent;
        }

        private static Style DataGridHeaderStyle(DataGrid grd)
        {
            Style style = new Style();
            style.TargetType = typeof(System.Windows.Controls.Primitives.DataGridColumnHeader);
            // If the resource is not found, BasedOn is null and only the setters below apply.
            style.BasedOn = grd.TryFindResource("GridColumnHeaderStyle") as Style;

            style.Setters.Add(new Setter(DataGrid.BackgroundProperty, Grids.Global.grdCustom.Tabellenkopf));
            style.Setters.Add(new Setter(DataGrid.BorderBrushProperty, Grids.Global.grdCustom.Tabellenkopflinie));
            style.Setters.Add(new Setter(DataGrid.ForegroundProperty, Grids.Global.grdCustom.TextFarbe));

            //Highlight
            Trigger trig = new Trigger { Property = UserControl.IsMouseOverProperty, Value = true };
            // While the mouse is over a header, its background switches to TabellenkopfMarkiert,
            // and it falls back to Tabellenkopf when the mouse leaves.
            trig.Setters.Add(new Setter(DataGrid.BackgroundProperty, Grids.Global.grdCustom.TabellenkopfMarkiert));
            style.Triggers.Add(trig);

            return style;
        }

        private void TextBox_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TextBox txt = sender as TextBox;
            // A plain click leaves at most one character selected and so selects everything; a
            // dragged selection of two or more characters is kept.
            if (txt.SelectionLength < 2)
                txt.SelectAll();
        }

        private void txtBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (txt != null)
            {
                // Either Ctrl key counts, and only the currently selected text is copied.
                if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    if (e.Key == Key.C)
                        MibelixProcs.SetClipboardText(txt.SelectedText);
                }
            }
        }

        private void grdSplit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every flag is cleared first and then set again for the current selection, so rows
            // that were deselected are reset as well.
            foreach (MibelixSplitBuchung item in grdSplit.Items)
            {
                item.IsSelected = false;
            }
            foreach (MibelixSplitBuchung item in grdSplit.SelectedItems)
            {
                item.IsSelected = true;
            }
        }

        private void UserControl_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the tunnelling event handled stops it here, so child elements and the
            // bubbling MouseRightButtonUp do not receive it.
            e.Handled = true;
        }
    }
}
