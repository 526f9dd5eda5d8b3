/*
 * Wraps a WPF DataGrid named aGrid: it builds the grid's columns from a Serialize.GridTable
 * layout, backs them with a DataTable whose column types depend on the mode or record set, and
 * turns user actions into the control's own events. Init(eModus), Init(DataTable) and Fill prepare
 * mTable and call SetColumns, which turns each GridColumn into a WPF column with a converter and
 * style chosen from its type flags. ItemContainerChange finishes the setup once row containers
 * exist: bold rows, disabled rows, width listeners, cb placement and GridLoaded. Sorting is split
 * in two: aGrid_Sorting records the column and direction and may set bAfterSorted, and OnSorted
 * then replaces the grid's own sort with multi-key sorts. Editing, checkbox clicks, row drag and
 * drop, the spKat category picker and the floating cb all share fields such as mRow, mID, mbEdit,
 * CBCol and mKategorie.
 */
using Mibelix.Banco.Controls;
using static Mibelix.Banco.Grids.Global;
using Mibelix.Banco.Procs;
using Mibelix.Banco.WpfControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Mibelix.Banco.Grids
{
   /// <summary>
   /// Interaktionslogik für MibelixDataGrid.xaml
   /// </summary>
   public partial class MibelixDataGrid : MibelixGridBase
   {
      #region Events

      /// <summary>
      /// Matches the signature of e.GetPosition on mouse and drag event args, so GetCurrentRowIndex
      /// can measure the pointer against each row in turn.
      /// </summary>
      public delegate System.Windows.Point GetDDPosition(IInputElement element);
      /// <summary>
      /// Popup handlers receive a key (empty for a right click) and a callback that sends menu
      /// clicks back through MibelixGrid_PopupClick.
      /// </summary>
      public delegate void PopupDel(string key, MibelixContextMenu.PopupClickEvent clickEvent);
      /// <summary>
      /// Receives the new display index of the moved column and lColumns as it stands after
      /// ReorderTableColumns.
      /// </summary>
      public delegate void ColumnReorderedEventHandler(int col, List<Serialize.GridColumn> lC);
      public delegate void ColumnWidthChangedEventHandler(int col);
      /// <summary>
      /// ID is the ID of the CBItem chosen in cb; row and col are mRow and CBCol.
      /// </summary>
      public delegate void ComboBoxSelectionChangedEventHandler(int row, int col, int ID);
      /// <summary>
      /// Row indices come from GetCurrentRowIndex, and the IDs come from GetRowData for the drag
      /// source and the drop target.
      /// </summary>
      public delegate void DataGridDragDropHandler(int RowDrag, int RowDrop, int IDDrag, int IDDrop);
      public delegate void GridAfterEditEventHandler(int row, int col, string NewText);
      public delegate void GridBeforeEditEventHandler(int row, int col, string OldText);
      /// <summary>
      /// isChecked is the new state, which is the inverse of the state DoCheckBoxEvent read before
      /// the click.
      /// </summary>
      public delegate void GridCheckBoxEventHandler(int row, int col, int ID, bool isChecked);
      public delegate void GridClickEventHandler(int Row, int ID);
      public delegate void GridDoubleClickEventHandler(int Row, int ID);
      public delegate void GridHorizontalScrollEventHandler(double scroll);
      /// <summary>
      /// action carries the header text of the clicked column.
      /// </summary>
      public delegate void GridLinkClickEventHandler(int row, int col, int ID, string action);
      public delegate void GridLoadedEventHandler();
      public delegate void GridSizeChangedEventHandler();
      public delegate void GridSortedEventHandler();
      public delegate void GridSortingEventHandler(int col, string colName, bool Ascending);
      public delegate void KategorieChangedEventHandler(int Row, int KatID);
      public delegate void PopupClickEvent(string key);
      /// <summary>
      /// A handler that sets Cancel to true stops the GridClicked event that would follow.
      /// </summary>
      public delegate void PreviewGridClickEventHandler(int Row, int ID, ref bool Cancel);

      public event GridDoubleClickEventHandler GridDblClicked;
      public event GridClickEventHandler GridClicked;
      /// <summary>
      /// Raised from aGrid_SelectionChanged and from aGrid_PreviewMouseLeftButtonDown, each time
      /// before GridClicked.
      /// </summary>
      public event PreviewGridClickEventHandler PreviewGridClicked;
      public event GridCheckBoxEventHandler GridChecked;
      public event GridLinkClickEventHandler LinkClicked;
      /// <summary>
      /// Raised from aGrid_CellEditEnding, and again from MibelixGridBase_LostFocus while mbEdit is
      /// still set.
      /// </summary>
      public event GridAfterEditEventHandler GridAfterEdit;
      public event GridBeforeEditEventHandler GridBeforeEdit;
      public event GridSortingEventHandler GridSorting;
      public event GridSortedEventHandler GridSorted;
      /// <summary>
      /// Raised at the end of ItemContainerChange, once for each time that handler is subscribed
      /// and the containers finish generating.
      /// </summary>
      public event GridLoadedEventHandler GridLoaded;
      public event KategorieChangedEventHandler KategorieChanged;
      public event ComboBoxSelectionChangedEventHandler CBSelectionChanged;
      /// <summary>
      /// Raised only when mKey is the Depot mode name and no cb column is active.
      /// </summary>
      public event ColumnWidthChangedEventHandler ColumnWidthChanged;
      public event GridSizeChangedEventHandler GridSizeChanged;
      public event ColumnReorderedEventHandler ColumnReordered;
      public event GridHorizontalScrollEventHandler GridHorizontalScroll;
      /// <summary>
      /// The grid does not move any rows itself; handlers of this event must reorder the data.
      /// </summary>
      public event DataGridDragDropHandler AfterDragDrop;
      public event PopupDel Popup;
      /// <summary>
      /// GridPopupClick is also subscribed to this event by every Init call, so internal routing
      /// runs alongside external handlers.
      /// </summary>
      public event PopupClickEvent PopupClick;

      #endregion

      #region Variablen

      /// <summary>
      /// Set to true by SetColumns when a "Kategorie" column gets the KategorieConverter; Fill then
      /// loads the categories and finds mKatCol.
      /// </summary>
      private bool mKat = false;
      /// <summary>
      /// True when the layout has a ComboBox-type column in Kontenverwaltung or MultiPay mode; it
      /// turns off row virtualization and drives every ShowComboBox call.
      /// </summary>
      private bool mbCBCol = false;
      /// <summary>
      /// Display index of the column that cb is placed over, or -1 when there is none; it is also
      /// passed to ReorderTableColumns.
      /// </summary>
      private int CBCol = -1;
      /// <summary>
      /// Stays false until the first ItemContainerChange pass, so aGrid_ScrollChanged ignores
      /// scroll events raised while the grid is still being built.
      /// </summary>
      private bool mbLoaded = false;
      /// <summary>
      /// Handshake flag: aGrid_Sorting sets it for certain modes, OnSorted consumes it, and
      /// ItemContainerChange checks it before it repositions cb.
      /// </summary>
      private bool bAfterSorted = false;
      /// <summary>
      /// Chart flag from Init(DataTable, Chart); in chart mode the first column gets Type 1.
      /// </summary>
      private bool _mChart = false;
      /// <summary>
      /// Layout loaded by the last Init(eModus) that reloaded. It is reused when the key is
      /// unchanged and it receives the sort choice from aGrid_Sorting.
      /// </summary>
      private Serialize.GridTable _gt;
      /// <summary>
      /// Row index where the current drag started, or -1 when none; aGrid_Drop ignores drops while
      /// this is negative.
      /// </summary>
      private int mDDRow = -1;
      /// <summary>
      /// Set to false after a drag from aGrid_PreviewMouseLeftButtonDown and to true in aGrid_Drop;
      /// while it is false, a selection change in cb mode starts another DoDragDrop.
      /// </summary>
      private bool bDropped = true;
      /// <summary>
      /// RowData ID of the row being dragged, passed as IDDrag to AfterDragDrop.
      /// </summary>
      private int mDDID = -1;

      #endregion

      #region Konstruktoren

      /// <summary>
      /// Only runs Init(); one of the Init overloads or Fill must follow before the grid has
      /// columns and data.
      /// </summary>
      public MibelixDataGrid()
      {
         Init();
      }

      /// <summary>
      /// sKey selects the saved layout. mTop and mLeft are screen offsets that GetPosition computes
      /// again before each use, so they start at zero.
      /// </summary>
      public MibelixDataGrid(string sKey)
      {
         Init();

         mTop = 0;
         mLeft = 0;

         mKey = sKey;
         aGrid.AutoGenerateColumns = true;
         // When LoadColumns returns null, no columns are built and mKat keeps its value.
         Serialize.GridTable gt = LoadColumns();
         if (gt != null)
         {
            mKat = false;
            SetColumns(gt);
         }
         // With virtualization off, every row has a container, so cell lookups by index for cb
         // placement do not return null for rows that are off screen.
         if (mbCBCol)
            aGrid.EnableRowVirtualization = false;
         ScrollViewer sv = FindVisualChild<ScrollViewer>(aGrid);
      }

      public MibelixDataGrid(string sKey, Db.RecordSet rs)
      {
         Init();

         // Fill loads the layout for sKey and binds rs in one step.
         Fill(sKey, rs);
      }

      public MibelixDataGrid(string sKey, Db.RecordSet rs, ContextMenu ctxm)
      {
         Init();

         // The menu is set on the inner grid before Fill, so it is in place when the rows appear.
         aGrid.ContextMenu = ctxm;

         Fill(sKey, rs);
      }

      #endregion

      #region Public Methoden

      /// <summary>
      /// Builds a layout from the columns of dt instead of a saved one and prepares an empty mTable
      /// with matching types. Column 0 is text and all others are decimal, plus the RowNumber and
      /// RowData helper columns. Sorting by the user is switched off.
      /// </summary>
      public void Init(DataTable dt, bool Chart = false)
      {
         PopupClick += new PopupClickEvent(GridPopupClick);

         // mbInit makes SetColumns bind each column to its Name and set SortMemberPath to the
         // header.
         mbFormatGrid = true;
         mbInit = true;

         mTable = new DataTable();
         SetGridLookAndFeel();
         aGrid.EnableRowVirtualization = true;
         aGrid.IsReadOnly = true;
         aGrid.CanUserSortColumns = false;
         aGrid.DataContext = SetColors();
         _mChart = Chart;

         lColumns = new List<Serialize.GridColumn>();
         Serialize.GridColumn gc;

         // Every column gets flag 41 and a width of 100 px. Column 0 is centered (Align 2), and in
         // chart mode it gets Type 1. Later columns get Type 2 and are right-aligned (Align 1).
         // For dt columns "Monat","A","B" this gives one centered column followed by two
         // right-aligned Type 2 columns.
         for (int i = 0; i < dt.Columns.Count; i++)
         {
            gc = new Serialize.GridColumn();
            gc.Flag = 41;
            if (i > 0)
            {
               gc.Type = 2;
               gc.Align = 1;
            }
            else
            {
               if (_mChart)
                  gc.Type = 1;
               gc.Align = 2;
            }
            gc.Index = i;
            gc.Name = dt.Columns[i].ColumnName;
            gc.Width = 100;
            gc.WidthUnit = DataGridLengthUnitType.Pixel;
            gc.Binding = gc.Name;
            lColumns.Add(gc);
         }
         Serialize.GridTable gt = new Serialize.GridTable();
         // In chart mode mGridTable is replaced by a fresh table and mTableInd is set to -1, so
         // aGrid_Sorting never writes this table back into Serialiser.CurUser.Grid.Tables. The
         // local layout sorts by "Datum" ascending.
         if (Chart)
         {
            mGridTable = new Serialize.GridTable();
            mGridTable.Columns = lColumns;
            mGridTable.SortCol = "";
            mGridTable.SortDirection = "Ascending";
            mTableInd = -1;

            gt.SortCol = "Datum";
            gt.SortDirection = SORT_ASC;
            gt.Columns = lColumns;

         }
         else
         {
            // Outside chart mode, the sort column and direction from the previous SetColumns
            // (mCol) are carried over; without one, the sort is set to SORT_NONE.
            if (mCol == null)
            {
               gt.SortCol = SORT_NONE;
               gt.Columns = lColumns;
            }
            else
            {
               gt.SortCol = mCol.Header.ToString();
               gt.SortDirection = mbColSortAsc ? SORT_ASC : SORT_DSC;
               gt.Columns = lColumns;
            }
         }
         // SetColumns runs before mTable gets its columns, so the WPF columns already exist when
         // the typed DataTable columns are added below.
         SetColumns(gt);
         AddRowDataColumn(true);
         foreach (Serialize.GridColumn _gc in lColumns)
         {
            // Types follow the layout built above: index 0 is the text label and every other index
            // holds numbers for the numeric converters.
            switch (_gc.Index)
            {
               case 0:
                  mTable.Columns.Add(_gc.Name, typeof(string));
                  break;
               default:
                  mTable.Columns.Add(_gc.Name, typeof(decimal));
                  break;
            }
         }
         // Both helper columns are appended to mTable and to lColumns, so lColumns positions keep
         // matching the mTable column positions. SetColumns has already run, so neither gets a WPF
         // column.
         mTable.Columns.Add("RowNumber", typeof(string));
         Serialize.GridColumn gtc = new Serialize.GridColumn();
         gtc.Name = "RowNumber";
         lColumns.Add(gtc);
         mTable.Columns.Add("RowData", typeof(string));
         gtc = new Serialize.GridColumn();
         gtc.Name = "RowData";
         lColumns.Add(gtc);
         aGrid.GridLinesVisibility = DataGridGridLinesVisibility.None;
         aGrid.DataContext = SetColors();
         // Overriding both selection brushes keeps selected rows in ZeileMarkiert even after the
         // grid loses keyboard focus.
         Resources[SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
         Resources[SystemColors.InactiveSelectionHighlightBrushKey] =
                     Global.grdCustom.ZeileMarkiert;
      }

      public Mibelix.Banco.Print.eHorizontalAlignment Alignment(string sHeader)
      {
         // MibelixDruck.Columns is assigned before the lookup, so GetAlignment resolves sHeader
         // against this grid's columns.
         MibelixDruck.Columns = lColumns;

         return MibelixDruck.GetAlignment(sHeader);
      }

      public void ShowCB(bool bVis)
      {
         cb.Visibility = bVis ? Visibility.Visible : Visibility.Collapsed;
      }

      public void ScrollBarVisibility(bool bVis)
      {
      }

      /// <summary>
      /// ItemContainerChange unsubscribes itself after its first run, so callers subscribe again
      /// before a reload to get bold rows, disabled rows, width tracking and GridLoaded once more.
      /// </summary>
      public void SetItemContainerEvent(bool bSet)
      {
         if (bSet)
            aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
         else
            aGrid.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerChange);
      }

      public List<Serialize.GridColumn> ColumnList { get { return lColumns; } }

      /// <summary>
      /// SumColumn is the DataRow position that aGrid_SelectionChanged sums over multi-row
      /// selections; -1 turns summing off.
      /// </summary>
      public int SummeSpalte
      {
         set
         {
            // The value is mapped through GetColIndex before it is stored, and the getter returns
            // the mapped value.
            SumColumn = GetColIndex(value);
            AddExpandableSum();
            grd.Children.Add(Exop_Sum);
         }
         get { return SumColumn; }
      }

      public string SummeSpalteName
      {
         set
         {
            // Same as SummeSpalte, but the column is located by its name with GetColIndexByName.
            SumColumn = GetColIndexByName(value);
            AddExpandableSum();
            grd.Children.Add(Exop_Sum);
         }
      }

      public void CollapseOptions()
      {
         Exop_Sum.CollapseOptions();
      }

      public Option.MibelixOption.mibelixPages Page
      {
         set
         {
            // The value is forwarded only when the sum panel exists.
            if (Exop_Sum != null)
               Exop_Sum.Page = value;
         }
      }

      /// <summary>
      /// Main setup for a display mode. It resets the cb items and the cb state, sets the global
      /// mode flags and creates a new empty mTable. It loads the saved layout when the mode key
      /// changed, adds typed DataTable columns named after the layout, appends the helper columns,
      /// and applies the saved sort.
      /// </summary>
      public void Init(eModus mod)
      {
         // Details and DepotDetails keep the current Global.CBItems; every other mode starts with
         // an empty collection.
         if (mod != eModus.Details && mod != eModus.DepotDetails)
            Global.CBItems = new ObservableCollection<CBColumnItems>();
         cb.Visibility = Visibility.Collapsed;
         if (Exop_Sum != null)
            Exop_Sum.CollapseOptions();
         PopupClick += new PopupClickEvent(GridPopupClick);
         Global.gModus = mod;

         mModus = mod;
         // mCBSort refers to cb only in Kontenverwaltung mode.
         if (mModus == eModus.Kontenverwaltung)
            mCBSort = cb;
         
         // True for every mode whose name contains "Planung_", for example
         // Planung_Geplante_Zahlung.
         Global.gPlanung = mod.ToString().Contains("Planung_");
         mbInit = true;

         mTable = new DataTable();

         aGrid.EnableColumnVirtualization = true;

         SetGridLookAndFeel();

         // The old content is cleared while it is still bound, then the binding is removed so that
         // no stale rows stay visible during the rebuild.
         if (aGrid.ItemsSource != null)
         {
            Clear();
            aGrid.ItemsSource = null;
         }
         
         mGrid = aGrid;
         aGrid.DataContext = SetColors();

         #region Saved Columns

         // DepotDetails shares the layout key of Details. mModus still holds DepotDetails, so the
         // mode-specific branches further down still see the real mode.
         if (mod == eModus.DepotDetails)
            mod = eModus.Details;

         // The comparison uses the plain mode name before the "2" suffixes below are applied. For
         // Sendeprotokolle the stored key is "Sendeprotokolle2", which never equals
         // "Sendeprotokolle", so these three modes reload their layout on every call.
         bool bLoad = mKey != mod.ToString();

         mKey = mod.ToString();
         // The "2" suffix makes these three modes read and write a layout key that differs from
         // the mode name.
         if (mod == eModus.Sendeprotokolle)
            mKey = eModus.Sendeprotokolle.ToString() + "2";
         else if (mod == eModus.Zahl_Lastschriften)
            mKey = eModus.Zahl_Lastschriften.ToString() + "2";
         else if (mod == eModus.Ausw_Gespeichert)
            mKey = eModus.Ausw_Gespeichert.ToString() + "2";

         mTop = 0;
         mLeft = 0;

         // The previous record set is closed before its table is replaced.
         if (mRS != null)
            mRS.Close();

         // A fresh layout clears the existing columns first. If no layout is saved, the method
         // returns at once, leaving the grid without columns, typed table columns or highlight
         // brushes.
         if (bLoad)
         {
            aGrid.Columns.Clear();
            Serialize.GridTable gt = LoadColumns();
            if (gt != null)
            {
               // In SammelSplitten mode, the Turnus column's saved type is replaced with 128
               // before SetColumns reads it, so the saved type of that column has no effect in
               // this mode.
               if(mod==eModus.SammelSplitten)
               {
                  foreach(var col in gt.Columns)
                  {
                     if(col.Name=="Turnus")
                     {
                        col.Type = 128;
                        break;
                     }
                  }
               }
               mKat = false;
               SetColumns(gt);
               _gt = gt;
            }
            else
               return;

            AddRowDataColumn(mModus == eModus.DepotChart);
         }
         else
         {
            // The key is unchanged, so the cached layout is applied again, including any sort
            // choice that aGrid_Sorting wrote into it.
            if (_gt != null)
               SetColumns(_gt);
         }

         // The subscription ensures that bold rows, disabled rows, width listeners and GridLoaded
         // are handled again after the new items are generated.
         aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
         if (mbCBCol)
            aGrid.EnableRowVirtualization = false;
         // Planung_Geplante_Zahlung also needs a container for every row, so virtualization is
         // turned off for it as well.
         if (mod == eModus.Planung_Geplante_Zahlung)
            aGrid.EnableRowVirtualization = false;

         // The DataTable column type is chosen by column name. The listed numeric names get
         // Decimal, so they sort by value and reach the amount converters as numbers. "+" holds
         // checkbox booleans, and "Saldo" is text only in Kontenverwaltung. Any other name gets
         // string.
         foreach (Serialize.GridColumn gc in lColumns)
         {
            switch (gc.Name)
            {
               case "Auszug":
               case "Nr":
               case "Betrag":
               case "Soll":
               case "SortKey":
               case "LfdNr":
               case "haben":
               case "Kurspreis":
               case "Anzahl":
               case "Aufträge":
               case "Differenz absolut":
               case "Differenz in %":
               case "Performanz (%)":
                  mTable.Columns.Add(gc.Name, typeof(Decimal));
                  break;

               case "Saldo":
                  if (mod == eModus.Kontenverwaltung)
                     mTable.Columns.Add(gc.Name, typeof(string));
                  else
                     mTable.Columns.Add(gc.Name, typeof(Decimal));
                  break;

               case "+":
                  mTable.Columns.Add(gc.Name, typeof(bool));
                  break;

               default:
                  mTable.Columns.Add(gc.Name, typeof(string));
                  break;
            }
         }

         // The helper columns are added only when the layout does not already contain them; each
         // is also appended to lColumns so its positions stay aligned with mTable.
         if (mTable.Columns.IndexOf("RowNumber") < 0)
         {
            mTable.Columns.Add("RowNumber", typeof(string));
            Serialize.GridColumn gtc = new Serialize.GridColumn();
            gtc.Name = "RowNumber";
            lColumns.Add(gtc);
         }

         if (mTable.Columns.IndexOf("RowData") < 0)
         {
            mTable.Columns.Add("RowData", typeof(string));
            Serialize.GridColumn gtc = new Serialize.GridColumn();
            gtc.Name = "RowData";
            lColumns.Add(gtc);
         }

         // The three preview modes keep rows in their loaded order; all other modes apply the
         // saved sort through SetSortColumn.
         switch (mModus)
         {
            case eModus.Auf_Offen_Alle:
            case eModus.Start_UmsVorschau:
            case eModus.UmsVorschau:
               break;

            default:
               SetSortColumn();
               break;
         }

         // Because mod was changed from DepotDetails to Details above, DepotDetails also hides its
         // header here.
         ShowHeader = mod != eModus.Details;

         #endregion

         aGrid.DataContext = SetColors();
         Resources[SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
         Resources[SystemColors.InactiveSelectionHighlightBrushKey] =
                     Global.grdCustom.ZeileMarkiert;
      }

      #endregion

      #region geerbte Methoden

      /// <summary>
      /// Setup shared by all constructors: it creates the XAML parts, an empty row-data list, event
      /// subscriptions, the look and feel, and the sum panel. Each Init overload runs later and
      /// adds its own mode-specific setup.
      /// </summary>
      private void Init()
      {
         InitializeComponent();

         lstRowData = new List<clsRowData>();

         mGridTyp = eGridTyp.DataGrid;
         mGrid = aGrid;

         PopupClick += new PopupClickEvent(GridPopupClick);
         aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
         SetGridLookAndFeel();
         // cb is given the row height returned by SetRowHeight, so it matches a single row when
         // ShowComboBox places it over a cell.
         cb.Height = SetRowHeight();
         // OnSorted runs after each sort the grid applies and adjusts the SortDescriptions.
         aGrid.Sorted += new EventHandler<ValueEventArgs<DataGridColumn>>(OnSorted);

         aGrid.DataContext = SetColors();
         Resources[SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
         Resources[SystemColors.InactiveSelectionHighlightBrushKey] =
                     Global.grdCustom.ZeileMarkiert;

         AddExpandableSum();
         grd.Children.Add(Exop_Sum);

      }

      /// <summary>
      /// Runs after the grid has applied a sort and may replace that sort with one that has a
      /// secondary key. Auf_Sent keys sorted by Datum, and all Ausw_Gespeichert keys, are always
      /// rebuilt and return early. Other keys are rebuilt only when aGrid_Sorting set bAfterSorted.
      /// mCol must be set, which aGrid_Sorting does before the sort.
      /// </summary>
      private void OnSorted(Object sender, ValueEventArgs<DataGridColumn> valueEventArgs)
      {
         // Subscribing again means that ItemContainerChange runs once more when the sorted rows
         // are generated, so cb follows its row after the sort.
         if (mModus == eModus.Kontenverwaltung || mModus == eModus.MultiPay)
         {
            aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
         }

         // The length check protects the Substring(0, 8) call below from keys shorter than eight
         // characters.
         if (mKey.Length > 7)
         {
            // Auf_Sent keys sorted by Datum add RowData in the same direction as a second key, so
            // rows with the same date stay ordered by RowData. Every column indicator is cleared
            // and then set again only on mCol.
            if (mKey.Substring(0, 8) == "Auf_Sent" && msColSort == "Datum")
            {
               mGrid.Items.SortDescriptions.Clear();
               ListSortDirection sd = mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending;
               SortDescription sc = new SortDescription(mCol.SortMemberPath, sd);
               mGrid.Items.SortDescriptions.Add(sc);
               SortDescription scRD = new SortDescription("RowData", sd);
               mGrid.Items.SortDescriptions.Add(scRD);
               foreach (DataGridColumn gc in mGrid.Columns)
               {
                  gc.SortDirection = null;
               }
               mCol.SortDirection = sd;
               bAfterSorted = false;
               return;
            }
            else if (mKey.IndexOf(eModus.Ausw_Gespeichert.ToString()) == 0)
            {
               mGrid.Items.SortDescriptions.Clear();
               ListSortDirection sd = mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending;
               SortDescription sc = new SortDescription(mCol.SortMemberPath, sd);
               SortDescription scRD = new SortDescription("SortKey", ListSortDirection.Ascending);
               mGrid.Items.SortDescriptions.Add(scRD);
               mGrid.Items.SortDescriptions.Add(sc);
               foreach (DataGridColumn gc in mGrid.Columns)
               {
                  gc.SortDirection = null;
               }
               mCol.SortDirection = sd;
               bAfterSorted = false;
               return;
            }
         }

         // bAfterSorted is set in aGrid_Sorting. The sort WPF just applied is replaced by a
         // sort on the clicked column in the chosen direction plus "Auszug" descending as a
         // tie-breaker, and the flag is reset so this happens once per click.
         if (bAfterSorted)
         {
            mGrid.Items.SortDescriptions.Clear();
            ListSortDirection sd = mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending;
            SortDescription sc = new SortDescription(mCol.SortMemberPath, sd);
            mGrid.Items.SortDescriptions.Add(sc);
            SortDescription sc2 = new SortDescription("Auszug", ListSortDirection.Descending);
            mGrid.Items.SortDescriptions.Add(sc2);
            foreach (DataGridColumn gc in mGrid.Columns)
            {
               gc.SortDirection = null;
            }
            mCol.SortDirection = sd;
            bAfterSorted = false;
         }

         // Of all modes, only SammelEinzel raises GridSorted, and only when the early returns
         // above were not taken.
         if (mModus == eModus.SammelEinzel)
         {
            GridSortedEventHandler gs = GridSorted;
            if (gs != null)
            {
               gs();
            }
         }

      }

      /// <summary>
      /// Called for every ActualWidth change of any column, through the listeners added in
      /// ItemContainerChange. Each call saves the layout first; only cb mode or the Depot key go
      /// further.
      /// </summary>
      private void ColumnWidthPropertyChanged(object sender, EventArgs e)
      {
         Save();

         if (!mbCBCol && mKey != eModus.Depot.ToString())
            return;

         DataGridColumn gc = sender as DataGridColumn;

         // In cb mode, cb keeps the width of the column it is placed over; changes to other
         // columns are ignored.
         if (mbCBCol)
         {
            if (gc.DisplayIndex == CBCol)
            {
               cb.Width = gc.ActualWidth;
            }
         }
         else
         {
            ColumnWidthChangedEventHandler d1 = ColumnWidthChanged;
            if (d1 != null)
            {
               d1(gc.DisplayIndex);
            }
         }
      }

      /// <summary>
      /// Sets the shared Global.gKat in all cases. With initGrid false, grdKat keeps its current
      /// content.
      /// </summary>
      public void InitKategorieGrid(MibelixKategorien kats, bool initGrid = true)
      {
         Global.gKat = kats;
         if (initGrid)
            grdKat.Init(kats, MibelixGridBase.eKategorieModus.Auswahl, true);
      }

      /// <summary>
      /// Subscribed to this control's own PopupClick. When an external Popup handler exists, it is
      /// asked to build the menu for the key, and then the ContextMenu of this control (not of
      /// aGrid) is opened.
      /// </summary>
      private void GridPopupClick(string Key)
      {
         if (Popup != null)
         {
            Popup(Key, new MibelixContextMenu.PopupClickEvent(MibelixGrid_PopupClick));
            ContextMenu ctx = this.ContextMenu;
            if (ctx != null)
               ctx.IsOpen = true;
         }
      }

      /// <summary>
      /// Menu clicks come back here and are raised as PopupClick, which also runs GridPopupClick
      /// and so calls Popup again with the clicked key.
      /// </summary>
      private void MibelixGrid_PopupClick(string key)
      {
         if (PopupClick != null)
            PopupClick(key);
      }

      #region Grid

      /// <summary>
      /// Reacts only to the ContainersGenerated status and then unsubscribes itself, so each
      /// subscription produces exactly one pass over the finished rows.
      /// </summary>
      private void ItemContainerChange(object sender, EventArgs e)
      {
         if(aGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) 
            return;

         aGrid.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerChange);

         if (mbBold)
         {
            foreach (int Row in lstBoldRows)
            {
               SetBold(Row, true);
            }
         }

         // Rows listed in lstUnsortedRows are disabled; rows whose container is not generated give
         // null from GetRowItem and are skipped.
         if (lstUnsortedRows.Count > 0)
         {
            foreach (int Row in lstUnsortedRows)
            {
               DataGridRow row = GetRowItem(Row);
               if (row != null)
                  row.IsEnabled = false;
            }
         }

         // A single descriptor for DataGridColumn.ActualWidth attaches ColumnWidthPropertyChanged
         // to each current column, so both resizing and layout passes reach it.
         var dpd = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));            
         foreach (var column in aGrid.Columns)
         {
            dpd.AddValueChanged(column, ColumnWidthPropertyChanged);
         }

         mbLoaded = true;

         // && binds tighter than ||, so cb is shown when bAfterSorted is false in
         // Kontenverwaltung, or when cb is visible in MultiPay. The else belongs to the inner if,
         // so bAfterSorted is cleared only in cb mode when the condition fails.
         if (mbCBCol)
            if (!bAfterSorted && mModus == eModus.Kontenverwaltung || mModus == eModus.MultiPay && cb.Visibility==Visibility.Visible)
               ShowComboBox();
            else
               bAfterSorted = false;

         GridLoadedEventHandler gl = GridLoaded;
         if (gl != null)
         {
            gl();
         }
      }

      /// <summary>
      /// Binds a record set under a layout key. mbInit is set to false, so SetColumns keeps each
      /// column's stored Binding path and does not set SortMemberPath. The layout is loaded again
      /// only when sKey differs from the current key. On a new key with no saved layout, the method
      /// returns before binding rs.
      /// </summary>
      public void Fill(string sKey, Db.RecordSet rs)
      {
         try
         {
            mbInit = false;
            mTop = 0;
            mLeft = 0;

            bool bLoad = mKey != sKey;
            mKey = sKey;
            if (bLoad)
            {
               Serialize.GridTable gt = LoadColumns();
               if (gt != null)
               {
                  mKat = false;
                  SetColumns(gt);
               }
               else
                  return;
            }

            if (mbCBCol)
               aGrid.EnableRowVirtualization = false;

            // A failure while closing the previous record set is ignored, so the new one is still
            // bound.
            try
            {
               if (mRS != null)
                  mRS.Close();
            }
            catch { }

            mRS = rs;

            // The running number counter restarts at 0 and the old binding is removed before the
            // new table is bound.
            Global.gLfdNummer = 0;
            aGrid.ItemsSource = null;

            mTable = new DataTable();
            foreach (DataColumn dc in mRS.DataSource().Columns)
            {
               switch (dc.Caption)
               {
                  case "Auszug":
                  case "Betrag":
                  case "Saldo":
                  case "SaldoNach":
                  case "SaldoVor":
                  case "Kurspreis":
                  case "Anzahl":
                     mTable.Columns.Add(dc.Caption, typeof(Decimal));
                     break;

                  default:
                     mTable.Columns.Add(dc.Caption, typeof(string));
                     break;
               }
            }

            // The record set's own DataTable becomes mTable, so its column types are the ones the
            // grid displays.
            mTable = mRS.DataSource();

            SetItemSource(false);

            // The saved sort is applied only after a fresh layout; with an unchanged key the
            // current sort state stays.
            if (bLoad)
               SetSortColumn();

            // For a fresh layout that contains a Kategorie column, the categories are loaded from
            // the record set's connection and shared through Global.gKat. mKatCol becomes the
            // first mTable column captioned "Kategorie", or 0 if there is none.
            if (mKat)
            {
               if (bLoad)
               {
                  Global.gKat = new MibelixKategorien(mRS.Conn, true, true);
                  grdKat.Init(Global.gKat, MibelixGridBase.eKategorieModus.Auswahl, true);
                  grdKat.Width = 400;

                  mKatCol = 0;
                  for (int i = 0; i < mTable.Columns.Count; i++)
                  {
                     if (mTable.Columns[i].Caption == "Kategorie")
                     {
                        mKatCol = i;
                        break;
                     }
                  }
               }
            }
         }
         catch (Exception Ex)
         {
            // Any error in Fill is reported in a message box prefixed with FEHLER, and the method
            // returns normally.
            MessageBox.Show(FEHLER + Ex.Message, "MibelixDataGrid:Fill");
         }
      }

      private String LfdNummer()
      {
         // Gives the current value of Rows as text.
         return Rows.ToString();
      }

      /// <summary>
      /// Rebuilds aGrid.Columns from gt. It takes over gt's sort state and reorders lColumns by
      /// Index, renumbering it from 0. It then creates one WPF column per GridColumn, choosing
      /// binding, converter and style from the ColumnTypes and ColumnFlags, tracks the sort column
      /// in mCol, and finally stretches the last visible column when required.
      /// </summary>
      private void SetColumns(Serialize.GridTable gt)
      {
         try
         {
            mbCBCol = false;
            int Cols = 0;
            ColumnTypes ct = new ColumnTypes();
            ColumnFlags cf = new ColumnFlags();
            bool bCBatGrid = true;
            bool bSortField = true;

            // A failed first Clear is tried once more; a second failure goes to the outer catch
            // and stops the rebuild.
            try
            {
               aGrid.Columns.Clear();
            }
            catch
            {
               aGrid.Columns.Clear();
            }

            // Start_UmsVorschau never stretches its last column, whatever the layout says.
            if (mModus == MibelixGridBase.eModus.Start_UmsVorschau)
               mbExtendLastCol = false;
            else
               mbExtendLastCol = gt.ExtendLastCol;

            // A sort is taken over only when SortDirection is neither empty nor SORT_NONE. For
            // example, SortCol "Datum" with SORT_ASC gives msColSort "Datum" and mbColSortAsc
            // true. Otherwise every column gets CanUserSort false.
            if (gt.SortDirection != SORT_NONE && !string.IsNullOrEmpty(gt.SortDirection))
            {
               msColSort = gt.SortCol;
               mbColSortAsc = gt.SortDirection == SORT_ASC;
            }
            else bSortField = false;

            lColumns = gt.Columns;
            // lColumnsUnsorted keeps the list in saved order, but OrderBy copies only references,
            // so the renumbering below also changes the Index values seen through it.
            lColumnsUnsorted = lColumns;
            AddExpandableOption();
            grd.Children.Add(Exop);

            // Indexes 3, 0, 7 are put in order and renumbered 0, 1, 2, so the display index of
            // each WPF column has no gaps.
            List<Serialize.GridColumn> s = lColumns.OrderBy(si => si.Index).ToList();
            lColumns = s;
            int icnt = 0;
            foreach (Serialize.GridColumn gc in lColumns)
            {
               gc.Index = icnt++;
            }
            // mCol is cleared here and set again only when a text column's header equals
            // msColSort.
            mCol = null;

            if(mKey == eModus.SendListe.ToString())
            {
               // The SendListe layout gets twice the current header height.
               mGrid.ColumnHeaderHeight = 2 * mGrid.ColumnHeaderHeight;
            }

            aGrid.ColumnHeaderStyle = MibelixStyles.GridHeaderStyle(aGrid);
            foreach (Serialize.GridColumn gc in lColumns)
            {
               bCBatGrid = true;
               // Init paths bind to the column name; Fill keeps the Binding stored in the layout.
               gc.Binding = mbInit ? gc.Name : gc.Binding;
               ct = new ColumnTypes(gc.Type);
               cf = new ColumnFlags(gc.Flag);

               // Checkbox and image columns are built by helpers and skip the rest of the loop
               // body, so they are never counted in Cols and never become mCol.
               if (ct.CHK)
               {
                  AddCheckBoxColumn(gc, cf, bSortField);
                  continue;
               }
               else if (ct.Img)
               {
                  AddImageColumn(gc, cf, bSortField);
                  continue;
               }
               else if (ct.ComboBox)
               {
                  if (mModus == eModus.Kontenverwaltung || mModus == eModus.MultiPay)
                  {
                     mbCBCol = true;
                     CBCol = gc.Index;
                     gc.Align = 0;
                     cb.Width = gc.WidthUnit == DataGridLengthUnitType.Pixel ? gc.Width : 100;
                  }
                  else
                  {
                     AddComboBoxColumn(gc, cf.Visible, bSortField);
                     continue;
                  }
               }

               DataGridTextColumn dgtc = new DataGridTextColumn();
               dgtc.Header = gc.Name;
               dgtc.HeaderStyle = MibelixStyles.DataGridHeaderStyle(aGrid, gc.Align, true);
               // A NaN width falls back to 100 px for pixel columns, or to a value of 1 in the
               // saved unit, for example 1* for star columns.
               if (!Double.IsNaN(gc.Width))
                  dgtc.Width = new DataGridLength(gc.Width, gc.WidthUnit);
               else
               {
                  if (gc.WidthUnit == DataGridLengthUnitType.Pixel)
                     dgtc.Width = new DataGridLength(100, gc.WidthUnit);
                  else
                     dgtc.Width = new DataGridLength(1, gc.WidthUnit);
               }

               dgtc.DisplayIndex = gc.Index;
               if (ct.Date)
               {
                  Binding b2 = new Binding(gc.Binding) { Converter = new DateTimeFormatConverter() };
                  dgtc.Binding = b2;
               }
               else if (ct.Betrag)
               {
                  Binding b1 = new Binding(gc.Binding);
                  if (gc.Name == "Soll")
                  {
                     b1.Converter = new SollFormatConverter();
                     dgtc.Binding = b1;
                     dgtc.CellStyle = MibelixStyles.GetDataGridCellStyle(aGrid, b1, gc.Binding, gc.Align);
                  }
                  else if (gc.Name == "Haben")
                  {
                     b1.Converter = new HabenFormatConverter();
                     dgtc.Binding = b1;
                     dgtc.CellStyle = MibelixStyles.GetDataGridCellStyle(aGrid, b1, gc.Binding, gc.Align);
                  }
                  else
                  {
                     if (mModus == eModus.DepotChart)
                     {
                        if (gc.Name.IndexOf("Performanz") < 0)
                           b1.Converter = new BetragFormatConverter();
                        else
                           b1.Converter = new PerformanceFormatConverter();

                     }
                     else if (mModus == eModus.Depot || mModus == eModus.DepotDetails || mModus == eModus.DepotSums)
                        b1.Converter = new DepotBetragFormatConverter();
                     else if (mModus == eModus.DepotOrderbuch)
                        b1.Converter = new DepotOrderBetragFormatConverter();
                     else
                        b1.Converter = new BetragFormatConverter();

                     dgtc.Binding = b1;
                     dgtc.CellStyle = MibelixStyles.GetDataGridCellStyle(aGrid, b1, gc.Binding, gc.Align);
                     dgtc.ElementStyle = MibelixStyles.StandardElementStyle();
                  }
                  bCBatGrid = false;
               }
               else if (gc.Name.IndexOf("IBAN") > -1)
               {
                  Binding b2 = new Binding(gc.Binding) { Converter = new IBANFormatConverter() };
                  dgtc.Binding = b2;
               }
               else if (gc.Name.IndexOf("Kategorie") > -1 && mKey != eModus.Auswertung_Details.ToString())
               {
                  Binding b1 = new Binding(gc.Binding) { Converter = new KategorieConverter() };
                  dgtc.Binding = b1;
                  mKatCol = gc.Index;
                  mKat = true;
               }
               else if (ct.Kto)
               {
                  Binding b1 = new Binding(gc.Binding) { Converter = new KontoIDToNameConverter() };
                  dgtc.Binding = b1;
               }
               else if (ct.SammelTyp)
               {
                  Binding b1 = new Binding(gc.Binding) { Converter = new SammelKennungToTypConverter() };
                  dgtc.Binding = b1;
               }
               else if (ct.Turnus)
               {
                  Binding b1 = new Binding(gc.Binding) { Converter = new TurnusConverter() };
                  dgtc.Binding = b1;
               }
               else if(ct.Sequenz)
               {
                  Binding b1 = new Binding(gc.Binding) { Converter = new SequenzConverter() };
                  dgtc.Binding = b1;
               }
               else if (ct.Markierung)
               {
                  Binding b1 = new Binding(gc.Binding);
                  b1 = new Binding(gc.Binding);
                  dgtc.Binding = b1;
                  dgtc.ElementStyle = MibelixStyles.GetHGDataGridCellColorStyle(aGrid, gc.Binding, mKey);
                  bCBatGrid = false;
               }
               else if(gc.Name.IndexOf("Differenz")>-1)
               {
                  Binding b1 = new Binding(gc.Binding);
                  dgtc.Binding = b1;
                  dgtc.CellStyle = MibelixStyles.GetDepotGridCellStyle(aGrid, b1, gc.Binding, gc.Align);
                  dgtc.ElementStyle = MibelixStyles.StandardElementStyle();
                  bCBatGrid = false;
               }
               else
                  dgtc.Binding = new Binding(gc.Binding);

               // IsHyperlinkColumn recognises a link column by the first setter of its
               // ElementStyle targeting TextDecorations, so the underline style is what makes
               // clicks raise LinkClicked.
               if (ct.Underline)
                  dgtc.ElementStyle = MibelixStyles.DataGridUnderlineStyle(gc.Align);
               else if (bCBatGrid)
               {
                  Style rStyle = new Style(typeof(DataGridCell));
                  rStyle.BasedOn = TryFindResource("DataGridCellStyle") as Style;
                  switch (gc.Align)
                  {
                     case 0: rStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left)); break;
                     case 1: rStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right)); break;
                     case 2: rStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center)); break;
                  }
                  rStyle.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(5, 5, 5, 5)));
                  dgtc.CellStyle = rStyle;
                  Style eStyle = new Style(typeof(TextBlock));
                  eStyle.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
                  eStyle.Setters.Add(new Setter(TextBlock.MarginProperty, new Thickness(3, 0, 0, 0)));
                  dgtc.ElementStyle = eStyle;
               }
               else if (mbInit)
               {
                  if (ct.Betrag)
                     dgtc.HeaderStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
               }

               dgtc.Visibility = cf.Visible ? Visibility.Visible : Visibility.Hidden;
               // Init paths sort by the header name, which equals the DataTable column name there.
               if (mbInit)
                  dgtc.SortMemberPath = dgtc.Header.ToString();
               dgtc.CanUserSort = bSortField;
               dgtc.IsReadOnly = !cf.Edit;
               // A single editable column makes the whole grid editable, and nothing here sets it
               // back to read-only.
               if (!dgtc.IsReadOnly)
                  aGrid.IsReadOnly = false;
               dgtc.CanUserReorder = !cf.CannotReorder;
               dgtc.CanUserResize = !cf.CannotResize;

               aGrid.Columns.Add(dgtc);
               Cols++;

               if (dgtc.Header.ToString() == msColSort)
                  mCol = dgtc;
            }

            // Scanning from the right, the last visible column keeps its number but switches to
            // star units, so 120 px becomes 120*. UmsVorschau never gets this stretch.
            if (!(mModus == eModus.UmsVorschau))
            {
               if (mbExtendLastCol)
               {
                  for (int i = aGrid.Columns.Count - 1; i > -1; i--)
                  {
                     if (aGrid.Columns[i].Visibility == Visibility.Visible)
                     {
                        aGrid.Columns[i].Width = new DataGridLength(aGrid.Columns[i].Width.Value,
                                        DataGridLengthUnitType.Star);
                        break;
                     }
                  }
               }
            }
         }
         catch (Exception Ex)
         {
            MessageBox.Show(FEHLER + Ex.Message, "MibelixDataGrid:SetColumns");
         }
      }

      /// <summary>
      /// The column index is mapped through GetColIndex before use. DataGrid_Edit then reads the
      /// old text and the edit row from mRow, not from the row argument, and does nothing on a
      /// read-only column.
      /// </summary>
      public void BeginEdit(int row, int col)
      {
         col = GetColIndex(col);
         aGrid.CurrentCell = new DataGridCellInfo(aGrid.Items[row], aGrid.Columns[col]);
         aGrid.CurrentColumn = aGrid.Columns[col];
         DataGrid_Edit(null, null);
      }

      public void BeginEdit(int row, string colName)
      {
         int col = GetColIndexByName(colName);

         BeginEdit(row, col);
      }

      /// <summary>
      /// Stores the edit position, reads the old text for the current mode and raises
      /// GridBeforeEdit. In Details and DepotDetails, the old text always comes from column 1,
      /// whatever column is edited. In other modes, mEditTextOld keeps its previous value.
      /// </summary>
      private void aGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
      {
         mbEdit = true;

         mEditRow = mRow;
         mEditCol = aGrid.CurrentColumn.DisplayIndex;

         // For saved evaluations and depot rows, rows whose RowData ID is below 1 raise no
         // before-edit event; rows without an ID (0) are not edited, while start evaluations
         // (negative IDs) can be renamed. The separate Depot branch below is never reached,
         // because this condition already covers it.
         if (Modus == eModus.Ausw_Gespeichert || Modus == eModus.Depot)
         {
            if (GetRowData(mRow) < 1)
            {
               e.Cancel = GetRowData(mRow) == 0;
               return;
            }
            mEditTextOld = GetText(mRow, aGrid.CurrentColumn.DisplayIndex);
         }
         else if (Modus == eModus.Depot)
         {
            if (GetRowData(mRow) < 1)
               return;

            mEditTextOld = GetText(mRow, aGrid.CurrentColumn.DisplayIndex);
         }
         else if (mModus == eModus.Details || mModus == eModus.DepotDetails)
         {
            mEditTextOld = GetText(mRow, 1);
         }

         GridBeforeEditEventHandler d = GridBeforeEdit;
         if (d != null)
         {
            d(mEditRow, mEditCol, mEditTextOld);
         }
      }

      /// <summary>
      /// Programmatic counterpart of aGrid_BeginningEdit; it runs only when a current column exists
      /// and is writable. In Ausw_Gespeichert and Depot, rows with a RowData ID below 1 return
      /// silently without starting an edit.
      /// </summary>
      private void DataGrid_Edit(object sender, RoutedEventArgs e)
      {
         if (aGrid.CurrentColumn != null)
         {
            if (!aGrid.CurrentColumn.IsReadOnly)
            {
               if (Modus == eModus.Ausw_Gespeichert || Modus == eModus.Depot)
               {
                  if (GetRowData(mRow) < 1)
                     return;

                  mEditTextOld = GetText(mRow, aGrid.CurrentColumn.DisplayIndex);
               }
               else if (mModus == eModus.Details)
               {
                  mEditTextOld = GetText(mRow, 1);
               }

               aGrid.BeginEdit();

               mEditRow = mRow;
               mEditCol = aGrid.CurrentColumn.DisplayIndex;
               mbEdit = true;

               GridBeforeEditEventHandler d = GridBeforeEdit;
               if (d != null)
               {
                  d(mEditRow, mEditCol, mEditTextOld);
               }
            }
         }
      }

      /// <summary>
      /// Commits a text edit. It ignores edits not started through this control and checkbox
      /// columns, and does nothing when the text is unchanged. The editing element is treated as a
      /// TextBox.
      /// </summary>
      private void aGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
      {
         if (!mbEdit)
            return;

         if (e.Column.GetType() == typeof(DataGridCheckBoxColumn))
            return;

         TextBox tb = e.EditingElement as TextBox;
         mEditText = tb.Text;

         if (mEditTextOld == mEditText)
            return;

         // For Anzahl and Kurspreis in Depot, both texts are compared as BetragWert values, so
         // texts that differ only in formatting end without an event.
         if (Modus == eModus.Depot)
         {
            switch (e.Column.Header.ToString())
            {
               case "Anzahl":
               case "Kurspreis":
                  if (mEditTextOld.BetragWert() == mEditText.BetragWert())
                     return;
                  break;
            }
         }

         // Ausw_Gespeichert needs unique names in the edited column. On a duplicate, a message is
         // shown, the old text is written back to column 0 and the edit is cancelled before
         // GridAfterEdit. In Depot the table is not written here; every other mode stores the new
         // text.
         if (Modus == eModus.Ausw_Gespeichert)
         {
            for (int i = 0; i < mTable.Rows.Count; i++)
            {
               if (mRow == i)
                  continue;
               else if (GetText(i, mEditCol) == mEditText)
               {
                  if (Modus == eModus.Ausw_Gespeichert)
                     MessageBox.Show("Eine Auswertung mit dem Namen '" + mEditText + "' existiert bereits.", "Auswertung umbenennen", MessageBoxButton.OK);
                  SetText(mRow, 0, mEditTextOld);
                  e.Cancel = true;
                  return;
               }
            }
         }
         else if (Modus == eModus.Depot)
         {
         }
         else
            SetText(mEditRow, mEditCol, mEditText);

         // The column is kept read-only while GridAfterEdit handlers run, so they cannot start a
         // new edit on it. Afterwards it is writable, whatever its layout flag was.
         mbEdit = false;
         mGrid.Columns[mEditCol].IsReadOnly = true;
         GridAfterEditEventHandler d = GridAfterEdit;
         if (d != null)
         {
            d(mEditRow, mEditCol, mEditText);
         }
         mGrid.Columns[mEditCol].IsReadOnly = false;
      }

      /// <summary>
      /// When focus leaves during an edit, GridAfterEdit is raised with the last committed text;
      /// mbEdit stays set.
      /// </summary>
      private void MibelixGridBase_LostFocus(object sender, RoutedEventArgs e)
      {
         if (!mbEdit)
            return;

         GridAfterEditEventHandler d = GridAfterEdit;
         if (d != null)
         {
            d(mEditRow, mEditCol, mEditText);
         }

         e.Handled = true;
      }

      /// <summary>
      /// Records the clicked column and the new direction before the grid sorts. Setting e.Handled
      /// to true when MinRowHeight is below 1 cancels the sort entirely.
      /// </summary>
      private void aGrid_Sorting(object sender, DataGridSortingEventArgs e)
      {
         if (aGrid.MinRowHeight < 1)
         {
            e.Handled = true;
         }
         else
         {
            object sRow = aGrid.SelectedItem;
            cb.Visibility = Visibility.Collapsed;
            msColSort = e.Column.Header.ToString();
            // The new direction is the opposite of the column's current one: unsorted or
            // descending becomes ascending, and ascending becomes descending.
            if (e.Column.SortDirection.HasValue)
               mbColSortAsc = e.Column.SortDirection.Value != ListSortDirection.Ascending;
            else
               mbColSortAsc = true;

            // Headers containing "Sort" sort by the hidden SortKey column instead of their
            // displayed text.
            if (msColSort.IndexOf("Sort") > -1)
            {
               e.Column.SortMemberPath = "SortKey";
            }

            e.Handled = false;
            mCol = e.Column;

            // Storing the choice in _gt means that a later Init with the same key applies the same
            // sort again.
            if (_gt != null)
            {
               _gt.SortCol = msColSort;
               _gt.SortDirection = mbColSortAsc ? "Ascending" : "Descending";
            }

            // In these two modes the choice is also written into the user's saved grid tables, but
            // only when mTableInd points to an entry.
            if (mModus == eModus.Kontenverwaltung || mModus == eModus.MultiPay)
            {
               mGridTable.SortCol = msColSort;
               mGridTable.SortDirection = mbColSortAsc ? SORT_ASC : SORT_DSC;
               if (mTableInd > -1)
                  Serialiser.CurUser.Grid.Tables[mTableInd] = mGridTable;
            }

            // bAfterSorted makes OnSorted add a descending "Auszug" key. This applies to a
            // descending sort on "Jahr" in Kontoauszug, whenever the shared Global.gModus is
            // Kontenverwaltung or MultiPay, and in Ausw_Gespeichert.
            if (mKey == eModus.Kontoauszug.ToString() && e.Column.Header.ToString() == "Jahr" && !mbColSortAsc)
            {
               bAfterSorted = true;
            }
            else if (Global.gModus == eModus.Kontenverwaltung || Global.gModus == eModus.MultiPay)
            {
               bAfterSorted = true;
            }
            else if (mModus == eModus.Ausw_Gespeichert)
            {
               bAfterSorted = true;
            }

            if (sRow != null)
               aGrid.ScrollIntoView(sRow);                                                  //Zurück zur vorher ausgewählten Zeile

            GridSortingEventHandler d = GridSorting;
            if (d != null)
            {
               d(e.Column.DisplayIndex, msColSort, mbColSortAsc);
            }
         }
      }

      private void aGrid_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         GridSizeChangedEventHandler d = GridSizeChanged;
         if (d != null)
         {
            d();
         }

         // Leaving the event unhandled lets it continue to bubble to parent elements.
         e.Handled = false;
      }

      #endregion

      #region DataGrid

      private void aGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
      }

      /// <summary>
      /// Handles a click in a checkbox column. It reads the row's state before the click, toggles
      /// it where needed, and raises GridChecked with the new state. With fewer than two items, no
      /// event is raised.
      /// </summary>
      private void DoCheckBoxEvent()
      {
         if (aGrid.Items.Count > 1)
         {
            bool bSelected = true;
            // In Kontenmedien the boxes act as a single choice: the clicked row becomes true and
            // every other row false.
            if (mKey == eModus.Kontenmedien.ToString())
            {
               bSelected = GetText(mRow, 0) == true.ToString();
               for (int i = 0; i < aGrid.Items.Count; i++)
               {
                  if (i == mRow)
                     SetText(i, 0, true.ToString());
                  else
                     SetText(i, 0, false.ToString());
               }
            }
            else if (mKey == eModus.DepotChart.ToString())
            {
               DataGridRow row = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(mRow);
               DataRowView dataRow = null;
               if (row != null)
               {
                  dataRow = row.Item as DataRowView;
                  bSelected = (bool)dataRow.Row.ItemArray[0];
                  SetBool(mRow, mCHKCol, !bSelected);
               }
            }
            else if (mKey == eModus.SammelSplittenEinzel.ToString())
            {
               DataGridRow row = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(mRow);
               DataRowView dataRow = null;
               if (row != null)
               {
                  dataRow = row.Item as DataRowView;
                  bSelected = (bool)dataRow.Row.ItemArray[0];
                  SetBool(mRow, mCHKCol, !bSelected);
               }
            }
            else if (mKey == eModus.SendListe.ToString())
            {
               bSelected = GetText(mRow, 0) == true.ToString();
               SetBool(mRow, mCHKCol, !bSelected);
            }
            else
            {
               bSelected = GetText(mRow, 0) == true.ToString();
            }

            GridCheckBoxEventHandler d = GridChecked;
            if (d != null)
            {
               // If a row was "True" before the click, handlers receive false.
               d(mRow, mCHKCol, mID, !bSelected);
            }
         }
      }

      /// <summary>
      /// After the first load, scrolling moves cb with its row and forwards the horizontal scroll
      /// change to GridHorizontalScroll.
      /// </summary>
      private void aGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
      {
         if (!mbLoaded)
            return;

         if (mbCBCol)
            ShowComboBox();
         
         GridHorizontalScrollEventHandler d = GridHorizontalScroll;
         if (d != null)
         {
            d(e.HorizontalChange);
         }
      }

      private void aGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
      {
         DataGridRow row = System.Windows.Controls
                 .ItemsControl.ContainerFromElement((DataGrid)sender,
                 e.OriginalSource as DependencyObject) as DataGridRow;

         // A right click selects the row under the pointer when one or no row is selected. A
         // multi-row selection is left as it is, so the menu applies to all of those rows.
         if (row != null && aGrid.SelectedItems.Count==1)
         {
            if (row.Item != aGrid.SelectedItem)
            {
               aGrid.SelectedItem = row.Item;
            }
         }
         else if (row != null && aGrid.SelectedItems.Count == 0)
         {
            aGrid.SelectedItem = row.Item;
         }

         // External Popup handlers build the menu; without any, the built-in copy menu from
         // ShowPopup is shown.
         PopupDel d = Popup;
         if (d != null)
         {
            d("", new MibelixContextMenu.PopupClickEvent(MibelixGrid_PopupClick));
         }
         else
         {
            ShowPopup();
         }
      }

      private void aGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         // Double clicks during an edit, or outside a row, raise nothing.
         if (mbEdit)
            return;

         if (!IsRow(sender, e.OriginalSource as DependencyObject))
            return;

         GridDoubleClickEventHandler d = GridDblClicked;
         if (d != null)
         {
            d(mRow, mID);
         }
      }

      private void aGrid_MouseDown(object sender, MouseButtonEventArgs e)
      {
         if (e.LeftButton == MouseButtonState.Pressed)
         {
            if (!IsRow(sender, e.OriginalSource as DependencyObject))
               return;

            // A left click on a row outside the category column closes the picker and ends the
            // edit flag.
            if (!IsKatColumn())
            {
               spKat.Visibility = Visibility.Hidden;
               mbEdit = false;
            }
         }
      }

      private void aGrid_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         DoPreviewKeyDown(sender, e);
      }

      private void aGrid_PreviewKeyUp(object sender, KeyEventArgs e)
      {

      }

      /// <summary>
      /// Selection changes that IsRowSelChanged does not accept are left unhandled and ignored. For
      /// real row changes, cb moves with the row and the category column opens the picker.
      /// Otherwise the picker closes, selection sums are updated, and PreviewGridClicked and
      /// GridClicked are raised.
      /// </summary>
      private void aGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         if (!IsRowSelChanged(sender, e.OriginalSource as DependencyObject))
         {
            e.Handled = false;
            return;
         }
         if (mbCBCol)
         {
            // While a drag is still marked as not dropped, the selection change starts a new drag
            // of the selected item; after a completed move, the row at mRow is selected again.
            if (!bDropped)
            {
               DragDropEffects ddE = DragDropEffects.Move;
               if (DragDrop.DoDragDrop(this.mGrid, this.mGrid.SelectedItem, ddE) != DragDropEffects.None)
               {
                  this.mGrid.SelectedItem = this.mGrid.Items[mRow];
               }
            }
            ShowComboBox();
         }

         if (IsKatColumn())
         {
            ShowKategorie(false);
         }
         else
         {
            spKat.Visibility = Visibility.Hidden;
            mbEdit = false;

            // Positive and negative amounts are added separately. For example, 100, -30 and -20
            // give pSum 100, nSum 50 and sum 50, labelled "3 markierte Zeilen". SumColumn indexes
            // the DataRow, not the display order.
            if (mGrid.SelectedItems.Count > 1)
            {
               if (SumColumn > -1)
               {
                  int Rows = 0;
                  double sum = 0;
                  double pSum = 0, nSum = 0;
                  double temp = 0;
                  foreach (DataRowView rw in mGrid.SelectedItems)
                  {
                     temp = rw.Row.ItemArray[SumColumn].ToString().BetragWert();
                     if (temp < 0)
                        nSum += temp;
                     else
                        pSum += temp;
                     Rows++;
                  }
                  string Rws = Rows.ToString() + " markierte Zeilen";
                  nSum = Math.Abs(nSum);
                  sum = pSum - nSum;
                  ShowExpandableSums(Rws, pSum, nSum, sum);
               }
            }
            else if (SumColumn > -1)
            {
               bExop_SumsMargin = true;
               Exop_Sum.CollapseOptions();
            }

            // A handler that cancels marks the event handled and skips both GridClicked and the
            // update of SelectedRowIDs.
            bool cancel = false;
            PreviewGridClickEventHandler dc = PreviewGridClicked;
            if (dc != null)
            {
               dc(mRow, mID, ref cancel);
               if (cancel)
               {
                  e.Handled = cancel;
                  return;
               }

            }

            SelectedRowIDs = new List<int>();
            SelectedRowIDs = SelectedRows;

            GridClickEventHandler d = GridClicked;
            if (d != null)
            {
               d(mRow, mID);
            }

         }
      }

      /// <summary>
      /// Finishes a row drag when drops are allowed. It finds the row under the pointer, ignores
      /// drops on the source row or when no drag source is recorded, and reports both rows and IDs
      /// through AfterDragDrop.
      /// </summary>
      private void aGrid_Drop(object sender, DragEventArgs e)
      {
         if (mAllowDrop)
         {
            bDropped=true;
            if (!IsRow(sender, e.OriginalSource as DependencyObject))
               return;
            int Row = GetCurrentRowIndex(new GetDDPosition(e.GetPosition));
            if (Row == mDDRow)
               return;
            if (mDDRow < 0)
               return;
            int IDDrop = GetRowData(Row);

            DataGridDragDropHandler d = AfterDragDrop;
            if (d != null)
            {
               d(mDDRow, Row, mDDID, IDDrop);
            }
         }
      }

      private void aGrid_DragEnter(object sender, DragEventArgs e)
      {
      }

      /// <summary>
      /// Acts only when the clicked element's parent is a cell, row, header or ContentPresenter.
      /// Only the first matching case runs: checkbox column, category column (if the picker is
      /// closed), link column, then cb mode. In Depot mode a click also starts editing when the
      /// grid is writable.
      /// </summary>
      private void aGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
         DependencyObject obj = (DependencyObject)VisualTreeHelper.GetParent((DependencyObject)e.OriginalSource);
         if (obj is DataGridCell || obj is DataGridRow || obj is DataGridColumnHeader || obj is ContentPresenter)
         {
            if (Modus == eModus.Depot)
            {
               if (!aGrid.IsReadOnly)
                  aGrid.BeginEdit();
            }

            if (IsCheckBoxColumn())
            {
               if (!IsRow(sender, e.OriginalSource as DependencyObject))
                  return;
               DoCheckBoxEvent();
               e.Handled = false;
            }
            else if (IsKatColumn() && spKat.Visibility != Visibility.Visible)
            {
               ShowKategorie(false);
            }
            else if (IsHyperlinkColumn(sender, e.OriginalSource as DependencyObject))
            {
               GridLinkClickEventHandler d = LinkClicked;
               if (d != null)
               {
                  DataGridTextColumn gc = (DataGridTextColumn)aGrid.CurrentCell.Column;
                  DataGridColumn gt = aGrid.CurrentCell.Column;
                  if (gt == null)
                     return;
                  // The header text of the clicked column is passed as the action of the link.
                  d(mRow, gt.DisplayIndex, mID, gt.Header.ToString());
                  e.Handled = true;
               }
            }
            else if (mbCBCol)
            {
               DataGridColumn ct = aGrid.CurrentCell.Column;
               if (ct != null)
               {
                  // In cb mode, cb is shown for columns whose header contains "Sort", and always
                  // under the MultiPay key.
                  if (ct.Header.ToString().IndexOf("Sort") > -1 || mKey == eModus.MultiPay.ToString())
                     ShowComboBox();
               }
               else if (mKey == MibelixGridBase.eModus.MultiPay.ToString())
                  ShowComboBox();
            }
         }
      }


      /// <summary>
      /// Closes the category picker, then raises PreviewGridClicked and GridClicked; GridClicked is
      /// raised here only when a PreviewGridClicked handler exists. When drops are allowed, it may
      /// also start a row drag.
      /// </summary>
      private void aGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         spKat.Visibility = Visibility.Hidden;
         bool cancel = false;
         PreviewGridClickEventHandler d = PreviewGridClicked;
         if (d != null)
         {
            d(mRow, mID, ref cancel);
            if (!cancel)
            {
               GridClickEventHandler t = GridClicked;
               if (t != null)
               {
                  t(mRow, mID);
               }
            }
         }

         // Rows can be dragged only while the grid is sorted ascending by its first displayed
         // column, so a drop position corresponds to an order in the data.
         if (mAllowDrop)
         {
            if (mCol == null)
               return;
            if (mCol.DisplayIndex > 0)
               return;
            if (!mbColSortAsc)
               return;
            mDDRow = GetCurrentRowIndex(new GetDDPosition(e.GetPosition));
            if (mDDRow < 0)
               return;
            DragDropEffects ddE = DragDropEffects.Move;
            // With nothing selected, the row under the pointer is selected first. The dragged ID
            // is then taken from mRow, the selected row.
            if (mGrid.SelectedItem == null)
            {
               mRow = mDDRow;
               mGrid.SelectedItem = mGrid.Items[mRow];
            }
            if (mGrid.SelectedItem != null)
            {
               mDDID = GetRowData(mRow);
               if (DragDrop.DoDragDrop(this.mGrid, this.mGrid.SelectedItem, ddE) != DragDropEffects.None)
               {
                  this.mGrid.SelectedItem = this.mGrid.Items[mRow];
               }
            }
            // DoDragDrop returns only after the drag ends, so this runs after any aGrid_Drop call
            // of the same drag.
            bDropped = false;
         }
      }

      private void aGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
      {
         // The table columns are reordered to the new display order, with CBCol passed along,
         // before handlers see lColumns.
         ReorderTableColumns(e, CBCol);

         ColumnReorderedEventHandler d = ColumnReordered;
         if (d != null)
         {
            d(e.Column.DisplayIndex, lColumns);
         }
      }

      /// <summary>
      /// Walks the rows from the top and returns the first whose bounds contain the pointer, or -1.
      /// For 20 px rows and a pointer 45 px below row 0, row 0 sees y 45 and row 1 sees y 25, so
      /// both fail; row 2 sees y 5 and gives 2. The walk stops at a row without a container, or as
      /// soon as the pointer lies above a row.
      /// </summary>
      private int GetCurrentRowIndex(GetDDPosition pos)
      {
         int curIndex = -1;
         bool? bMaus;
         bMaus = null;
         for (int i = 0; i < mTable.Rows.Count; i++)
         {
            DataGridRow itm = GetRowItem(i);
            bMaus = GetMouseTargetRow(itm, pos);
            if (bMaus == null)
               break;
            if (bMaus.Value == true)
            {
               curIndex = i;
               break;
            }
         }
         return curIndex;
      }

      /// <summary>
      /// Returns null until all containers are generated, and for rows that have no container.
      /// </summary>
      private DataGridRow GetRowItem(int index)
      {
         if (mGrid.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            return null;
         return mGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
      }

      /// <summary>
      /// Gives true when the pointer is inside the row's bounds, and null when the pointer is
      /// outside them but above the row's bottom edge; the caller stops walking on null. It gives
      /// false when the pointer is below the row, and null also when there is no row.
      /// </summary>
      private bool? GetMouseTargetRow(Visual theTarget, GetDDPosition position)
      {
         if (theTarget == null)
            return null;
         Rect rect = VisualTreeHelper.GetDescendantBounds(theTarget);
         Point point = position((IInputElement)theTarget);
         if (rect.Contains(point))
            return true;
         else if (rect.BottomRight.Y > point.Y)
            return null;
         else
            return false;
      }

      /// <summary>
      /// Only the Budgetlauf_Umsatz and UmsVorschau keys have a category column. When the current
      /// cell is under a "Kategorie" header, its ID is parsed into mKategorie: "17" gives 17, while
      /// text that cannot be parsed gives 0.
      /// </summary>
      private bool IsKatColumn()
      {
         if (mKey == eModus.Budgetlauf_Umsatz.ToString())
         {
            DataGridColumn gc = aGrid.CurrentCell.Column;
            if (gc != null)
            {
               if (gc.Header.ToString() == "Kategorie")
               {
                  // Budgetlauf_Umsatz reads the text through the Row property, while UmsVorschau
                  // uses mRow.
                  Int32.TryParse(GetText(Row, gc.DisplayIndex), out mKategorie);
                  return true;
               }
            }
         }
         else if (mKey == eModus.UmsVorschau.ToString())
         {
            DataGridColumn gc = aGrid.CurrentCell.Column;
            if (gc != null)
            {
               if (gc.Header.ToString() == "Kategorie")
               {
                  Int32.TryParse(GetText(mRow, gc.DisplayIndex), out mKategorie);
                  return true;
               }
            }
         }

         return false;
      }

      private bool IsComboBoxColumn()
      {
         DataGridColumn gc = aGrid.CurrentCell.Column;
         if (gc != null)
         {
            return CBCol == gc.DisplayIndex;
         }
         else
            return false;
      }

      /// <summary>
      /// Any failure means no link: a non-text column fails the cast, and a column without an
      /// ElementStyle or setters throws, which is caught.
      /// </summary>
      private bool IsHyperlinkColumn(object sender, DependencyObject eSource)
      {
         try
         {
            DataGridTextColumn gc = (DataGridTextColumn)aGrid.CurrentCell.Column;
            if (gc != null)
            {
               Setter s = (Setter)gc.ElementStyle.Setters[0];
               return s.Property == TextBlock.TextDecorationsProperty;
            }
         }
         catch { }

         return false;
      }

      /// <summary>
      /// Places cb over the CBCol cell of mRow and loads that row's items. It does nothing with no
      /// items, visible row details, or more than one selected row. Positions are screen points
      /// divided by Global.dpi, minus the control top mTop from GetPosition.
      /// </summary>
      public void ShowComboBox()
      {
         if (aGrid.Items.Count < 1)
            return;
         if (aGrid.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Visible)
            return;
         if (aGrid.SelectedItems.Count > 1)
            return;

         DataGridCell cell = GetCell(mGrid, mRow, CBCol);
         Point p = this.PointToScreen(new Point(0, 0));
         if (cell != null)
         {
            GetPosition();

            // In Kontenverwaltung and MultiPay the cell's own screen position is used. With
            // Global.dpi 1 and the control at screen y 200, mTop is 174; a cell at y 260 gives 260
            // - 174 - 26 = 60.
            if (mModus == eModus.Kontenverwaltung || mModus == eModus.MultiPay)
            {
               p = cell.PointToScreen(new Point(0, 0));
               double pMarg = p.Y / Global.dpi - mTop - 26;
               cb.Margin = new Thickness(1, pMarg, 0, 0);
            }
            else
            {
               // Other modes reuse the control's top-left point, so the result is 26 + mRow *
               // MinRowHeight + 1; with row 3 and 20 px rows this is 87.
               double pMarg = p.Y / Global.dpi - mTop + mRow * aGrid.MinRowHeight + 1;
               cb.Margin = new Thickness(1, pMarg, 0, 0);
            }
         }
         else
         {
            // When the cell has no container, the current cell is moved to CBCol of the selected
            // item to get it. If that also fails, the margin is taken from the control's top
            // alone.
            if (mRow < 0)
               return;
            aGrid.CurrentCell = new DataGridCellInfo(aGrid.SelectedItem, aGrid.Columns[CBCol]);
            cell = DataGridExtensions.GetCurrentDataGridCell(aGrid);
            if (cell != null)
            {
               GetPosition();
               p = cell.PointToScreen(new Point(0, 0));

               cb.Margin = new Thickness(1, p.Y / Global.dpi - mTop - aGrid.MinRowHeight + 1, 0, 0);
            }
            else
               cb.Margin = new Thickness(1, p.Y / Global.dpi - aGrid.MinRowHeight + 1, 0, 0);
         }
         // mDoCBSelectChanged stays false while the items and selection are set, so
         // cb_SelectionChanged does not write back. The text "0" in column 0 selects the "inaktiv"
         // entry; any other text selects the item with the same text.
         foreach (CBColumnItems colItems in Global.CBItems)
         {
            if (colItems.Row == mRow)
            {
               mDoCBSelectChanged = false;
               cb.ItemsSource = colItems.Items;
               string Text = GetText(mRow, 0).Trim();
               if (Text == "0")
               {
                  foreach (CBItem cbItem in colItems.Items)
                  {
                     if (cbItem.Text == "inaktiv")
                     {
                        cb.SelectedItem = cbItem;
                        break;
                     }
                  }
               }
               else
               {
                  foreach (CBItem cbItem in colItems.Items)
                  {
                     if (cbItem.Text == Text)
                     {
                        cb.SelectedItem = cbItem;
                        break;
                     }
                  }
               }
               break;
            }
         }

         mDoCBSelectChanged = true;

         // cb is hidden when its computed top is less than one row height, for example when the
         // row has scrolled into the header area.
         cb.Visibility = cb.Margin.Top < aGrid.MinRowHeight ? Visibility.Collapsed : Visibility.Visible;
      }

      /// <summary>
      /// Opens spKat next to the category cell: the mKatCol cell of mRow when bPopup is set,
      /// otherwise the current cell. It selects mKategorie in grdKat, or sets mbHideKat when the ID
      /// is unknown.
      /// </summary>
      private void ShowKategorie(bool bPopup = false)
      {
         if (bPopup)
         {
            mDGC = GetCell(mGrid, mRow, mKatCol);
         }
         else
            mDGC = DataGridExtensions.GetCurrentDataGridCell(aGrid);
         GetPosition();

         Point p = mDGC.PointToScreen(new Point(0, 0));
         // The picker opens below the cell when the space left to the bottom of the control is
         // more than half the grid height; otherwise it opens above.
         if (mBottom - p.Y > aGrid.ActualHeight / 2)
         {
            spKat.Margin = new Thickness(p.X - mLeft, p.Y - mTop, 0, 20);
            popUp.Placement = PlacementMode.Bottom;
         }
         else
         {
            spKat.Margin = new Thickness(p.X - mLeft, 30, 0, mBottom - p.Y);
            popUp.Placement = PlacementMode.Top;
         }

         spKat.Visibility = Visibility.Visible;

         KategorieDaten kd = Global.gKat.ItemById(mKategorie);
         if (kd != null)
         {
            grdKat.SelectKategorie(kd.ID);
         }
         else
            mbHideKat = true;
      }

      /// <summary>
      /// Marks editing as active and makes the grid writable before the picker opens, so the chosen
      /// category can be written into the row.
      /// </summary>
      private void KatZuweisen(bool bPopup = false)
      {
         mbEdit = true;
         mbHideKat = false;

         aGrid.IsReadOnly = false;
         ShowKategorie(bPopup);
      }

      /// <summary>
      /// Depth-first search of the category tree. It marks the matching node as selected and stores
      /// its ID in mKategorie. A match among the children stops the loop over this node's children.
      /// </summary>
      private bool IsKatSelected(clsTreeView cls, int IDSelect)
      {
         if (cls.dKat.ID == IDSelect)
         {
            cls.IsSelected = true;
            mKategorie = IDSelect;
            return true;
         }
         else
         {
            foreach (clsTreeView c in cls.Children)
            {
               if (IsKatSelected(c, IDSelect))
               {
                  break;
               }
            }
            return false;
         }
      }

      /// <summary>
      /// Takes the control's screen top and left in Global.dpi units, minus 26 for the top. With
      /// screen y 300, dpi 1.5 and a height of 400, mTop is 174 and mBottom is 600.
      /// </summary>
      private void GetPosition()
      {
         Point p = this.PointToScreen(new Point(0, 0));
         mTop = p.Y / Global.dpi - 26;
         mLeft = p.X / Global.dpi;
         mBottom = this.ActualHeight + mTop + 26;
      }

      /// <summary>
      /// A pick in the category tree raises KategorieChanged first and then writes the ID into the
      /// mKatCol cell of mRow, so handlers run while the cell still holds the old value.
      /// </summary>
      private void grdKat_GridClicked(int Row, int ID)
      {
         mKategorie = ID;

         KategorieChangedEventHandler d = KategorieChanged;
         if (d != null)
         {
            d(mRow, ID);
         }

         SetText(mRow,mKatCol, ID.ToString());
         spKat.Visibility = Visibility.Hidden;
         mbHideKat = true;
      }

      private void lstPopup_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
         ShowNewKat();
      }

      /// <summary>
      /// Applies the highlighted auto-complete entry, then hides both the list and the picker.
      /// </summary>
      private void ShowNewKat()
      {
         bool bHand = false;
         SelectEntry(ref bHand);

         lstPopup.Visibility = Visibility.Hidden;

         spKat.Visibility = Visibility.Hidden;
      }

      /// <summary>
      /// Reports the chosen entry's category for the Row property, closes the popup and ends the
      /// edit; with no entry selected, nothing changes.
      /// </summary>
      private void SelectEntry(ref bool FocusHandled)
      {
         var lb = lstPopup.SelectedItem as Entry;
         if (lb != null)
         {
            mKategorie = lb.KatId;
            KategorieChangedEventHandler d = KategorieChanged;
            if (d != null)
            {
               d(Row, mKategorie);
            }

            popUp.IsOpen = false;
            mbEdit = false;
            aGrid.IsReadOnly = false;
         }
      }

      /// <summary>
      /// Completes a category name while typing. The prefix is the whole text when nothing is
      /// selected; otherwise it is the text before the selection, which holds the previous
      /// completion. Up to 19 categories starting with the prefix are listed. The rest of the first
      /// match's name is appended and selected, so the next key typed replaces it.
      /// </summary>
      private void DoAutoComplete(TextBox txtBox)
      {
         try
         {
            if (txtBox == null)
               return;
            int begin = txtBox.SelectionStart;
            int len = txtBox.SelectionLength;
            string sBegin = "";
            if (len == 0)
               sBegin = txtBox.Text;
            else
            {
               sBegin = txtBox.Text.Substring(0, begin);
            }
            if (sBegin.Length > 0)
            {
               txtSearch.Text = sBegin;

               // Single quotes in the prefix are doubled, and the trailing % matches any name that
               // starts with it.
               Db.RecordSet rst = new Db.RecordSet("SELECT * FROM Kategorien WHERE Kategorie Like '" + sBegin.Replace("'", "''") + "%'", mRS.Conn);

               if (rst.RecordCount > 0)
               {
                  List<Entry> AutoCompleteList = new List<Entry>();

                  MibelixKategorien kats = new MibelixKategorien(rst.Conn);

                  // One entry is built from each record; the loop ends after 19 entries or at the
                  // end of the record set.
                  for (int i = 0; i < 19; i++)
                  {
                     Entry dsd = new Entry(eAutoCompleteModus.Kategorie, rst, Global.gKat);
                     AutoCompleteList.Add(dsd);
                     rst.MoveNext();
                     if (rst.EOF)
                     {
                        break;
                     }
                  }

                  lstPopup.ItemsSource = AutoCompleteList;
                  lstPopup.SelectedIndex = 0;
                  lstPopup.Visibility = Visibility.Visible;
                  // With "Le" typed and "Lebensmittel" first, the box shows "Lebensmittel", and
                  // the selection starts after "Le".
                  if ((AutoCompleteList[0]).MainText.Length > sBegin.Length)
                  {
                     txtBox.Text = sBegin + (AutoCompleteList[0]).MainText.Substring(sBegin.Length);
                     txtBox.SelectionStart = sBegin.Length;
                     txtBox.SelectionLength = 99;
                  }
                  popUp.IsOpen = true;
               }
               else
               {
                  popUp.IsOpen = false;
                  lstPopup.ItemsSource = null;
               }
            }
         }
         catch (Exception Ex)
         {
            System.Windows.MessageBox.Show(Ex.ToString(), "DoAutoComplete");
         }
      }

      /// <summary>
      /// The column layout is saved on unload only while both row and column headers are shown.
      /// </summary>
      private void MibelixGridBase_Unloaded(object sender, RoutedEventArgs e)
      {
         if(aGrid.HeadersVisibility == DataGridHeadersVisibility.All)
            SaveColumns();
      }

      /// <summary>
      /// Runs for user choices only; while ShowComboBox fills cb, mDoCBSelectChanged is false. The
      /// chosen text is written to the CBCol cell of mRow, and the item's ID goes to
      /// CBSelectionChanged.
      /// </summary>
      private void cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         if(mDoCBSelectChanged)
         {
            CBItem item = cb.SelectedItem as CBItem;
            SetText(mRow, CBCol, item.Text);
            ComboBoxSelectionChangedEventHandler cs = CBSelectionChanged;
            if (cs != null)
            {
               cs(mRow, CBCol, item.ID);
            }
         }
      }

      private bool SortManuell(DataGridSortingEventArgs e)
      {
         bool bH = false;

         return bH;
      }

      private void aGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
      {
         int col = e.Column.DisplayIndex;
      }

      /// <summary>
      /// Delete outside an edit goes to OnHotKeyDelete, and Escape during an edit clears mbEdit. In
      /// the end, e.Handled takes the value returned by DoPreviewKeyDown, whatever these branches
      /// set.
      /// </summary>
      private void MibelixGridBase_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         if (e.Key == Key.Delete)
         {
            if (!mbEdit)
            {
               OnHotKeyDelete();
               e.Handled = true;
            }
         }
         else if (mbEdit && e.Key == Key.Escape)
         {
            mbEdit = false;
            e.Handled = true;
         }

         e.Handled = DoPreviewKeyDown(sender, e);
      }

      #endregion

      /// <summary>
      /// Built-in context menu for when no Popup handler exists. It needs at least one selected row
      /// and replaces aGrid.ContextMenu each time, with a single entry keyed "strgc".
      /// </summary>
      private void ShowPopup()
      {
         if (aGrid.SelectedItems.Count < 1)
            return;

         MibelixContextMenu ctxM = new MibelixContextMenu(new MibelixContextMenu.PopupClickEvent(Popup_Clicked));
         ctxM.AddMenu("Inhalt des aktuellen Felds kopieren", "strgc", "Strg+C");
         aGrid.ContextMenu = ctxM.GetContextMenu;

         aGrid.ContextMenu.IsOpen = true;
      }

      private void Popup_Clicked(string key)
      {
         // An empty key means no menu entry was chosen.
         if (key == "")
            return;
         switch (key)
         {
            case "strgc":
               STRGC();
               break;
         }
      }

      #endregion

      /// <summary>Hängt eine Zeile "Titel | Wert" an (Übersichten mit zwei Spalten).</summary>
      public void AddGridRow(string sTitel, string sWert)
      {
         // The row count is raised first, then both cells of the new last row are written: with 3
         // rows, row index 3 gets sTitel in column 0 and sWert in column 1.
         int row = Rows;
         Rows = row + 1;
         SetText(row, 0, sTitel);
         SetText(row, 1, sWert);
      }
   }
}
