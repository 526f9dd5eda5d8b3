using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Banco.Grids
{
    /// <summary>Die DataGrid der Tabellen; meldet nach dem Sortieren die sortierte Spalte.</summary>
    public class MibelixDataGridBase : DataGrid
    {
        public event EventHandler<ValueEventArgs<DataGridColumn>> Sorted;

        protected override void OnSorting(DataGridSortingEventArgs eventArgs)
        {
            base.OnSorting(eventArgs);
            if (Sorted != null) Sorted(this, new ValueEventArgs<DataGridColumn>(eventArgs.Column));
        }
    }

    public static class DataGridExtensions
    {
        /// <summary>Die Zelle der aktuellen Zelle (CurrentCell) oder null, wenn sie nicht erzeugt ist.</summary>
        public static DataGridCell GetCurrentDataGridCell(this DataGrid grid)
        {
            DataGridCellInfo info = grid.CurrentCell;
            if (info.Column == null || info.Item == null) return null;
            System.Windows.FrameworkElement content = info.Column.GetCellContent(info.Item);
            return content == null ? null : content.Parent as DataGridCell;
        }
    }
}
