/*
 * Configures and drives a WPF hierarchical data grid for several modes (account statement,
 * turnover start view, invoices, budget, evaluation tables and category trees), then turns mouse,
 * keyboard, checkbox and context-menu input into events for the host. The Init overloads set the
 * shared state (mModus, mKey, mTable, lColumns and the mbAuswertung, mbKategorien and mbBudget
 * flags) and build the DataGrid columns through SetColumns. FillGrid, FillGridDetails and
 * FillGridKats then write rows through SetText, SetOutlineLevel and SetRowData, and publish them
 * with SetItemSource. Once the item containers exist, ItemContainerChange formats rows, expands
 * the tree, raises GridLoaded, reapplies a stored sort and then unhooks itself. aGrid_Sorting
 * replaces the default DataGrid sort by reordering mGridDef.Source and rebinding the DataContext.
 */
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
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
  public partial class MibelixHierarchieGrid
  {
    #region Members

    private const double AUTO_SCROLL_PREVENTION_MILLISECONDS = 200;

    // Events.
    public delegate void GridClickEventHandler(int Row, int ID);
    /// <summary>
    /// Subscribers receive a menu key and a callback. GridPopupClick and the right-click handler
    /// pass MibelixGrid_PopupClick as that callback, so menu clicks made by the subscriber come
    /// back in through PopupClick.
    /// </summary>
    public delegate void PopupDel(String key, MibelixContextMenu.PopupClickEvent clickEvent);
    public delegate void GridDoubleClickEventHandler(int Row, int ID);
    public delegate void GridCheckBoxEventHandler(int row, int col, int ID, Boolean isChecked);
    public delegate void PopupClickEvent(String key);
    public delegate void GridLoadedEventHandler();
    public delegate void GridHotKeyEventHandler(String Key);

    /// <summary>
    /// The second argument is usually the row ID. For evaluation grids (mbAuswertung),
    /// aGrid_PreviewMouseLeftButtonUp passes the clicked column's DisplayIndex in its place.
    /// </summary>
    public event GridClickEventHandler GridClicked;
    public event GridDoubleClickEventHandler GridDblClicked;
    public event GridLoadedEventHandler GridLoaded;
    public event GridCheckBoxEventHandler GridChecked;
    public event PopupDel          Popup;
    /// <summary>
    /// This event is raised by MibelixGrid_PopupClick and also subscribed to by GridPopupClick in
    /// each Init overload. A key sent back through the popup callback therefore asks the Popup
    /// subscribers again and reopens the context menu.
    /// </summary>
    public event PopupClickEvent   PopupClick ;
    public event GridHotKeyEventHandler GridHotKey;

    // Member
    private DataTable mDT = null;
    /// <summary>
    /// Background brush for headings and sum rows. The private Init sets it from
    /// grdCustom.Tabellenkopf, and SetColumns and the row-colouring calls read it.
    /// </summary>
    private SolidColorBrush scb ;

    /// <summary>
    /// SetColumns resets this to false for each text column and copies it into the column's
    /// IsReadOnly.
    /// </summary>
    Boolean bReadOnly = false;
    Boolean mbDetails = false;
    /// <summary>
    /// Next free row index in mTable while FillGridKats and AddChildren write the category tree.
    /// </summary>
    int mKatRow = 0;
    Boolean mbKategorien = false;
    /// <summary>
    /// Counts the rows with an outline level above 0, that is the child rows, written by FillGrid
    /// or FillGridDetails.
    /// </summary>
    private int _children = 0;

    private AuswData mAuswData = null;

    /// <summary>
    /// Re-entry guard for the sort-restore step in ItemContainerChange. It is cleared while the
    /// previous row is reselected and set back afterwards.
    /// </summary>
    private Boolean _initContainerSort = true;
    /// <summary>
    /// The RowDef last selected, either by selection change or by right-click. A non-null value
    /// lets ItemContainerChange reselect row mRow after it reapplies the sort.
    /// </summary>
    private RowDef rdSortSel = null;
    /// <summary>
    /// One-shot flag so aGrid_LoadingRow colours the last budget row only once per Init.
    /// </summary>
    private bool IsBudgetRowColorChanged = false;

    // Property
    public AuswData AuswertungData
    {
      // Reading this property sets mbFormatGrid as a side effect, so the next ItemContainerChange
      // runs FormatGrid again.
      get { mbFormatGrid = true; return mAuswData; }
      set { mAuswData = value; }
    }

    /// <summary>
    /// Budget grids turn off user column sorting whenever this property is set to true.
    /// </summary>
    public bool Budget
    {
      get { return mbBudget; }
      set
      {
        mbBudget = value;
        CanUserSortColumns = !mbBudget;
      }
    }

    /// <summary>
    /// When true, the next ItemContainerChange expands the tree through the header StackPanel of
    /// column 0 and then clears the flag.
    /// </summary>
    public Boolean Expanded
    {
      get { return mbExpandGrid; }
      set { mbExpandGrid = value; }
    }

    private String[] Columnname = new String[] { "Datum", "Kategorie", "Name", "Verwendungszweck", "Betrag", "Saldo" }; 
    /// <summary>
    /// Parallel to lstColumnIndex: SortRowDef finds a header name here and uses the entry at the
    /// same position as the cell index. For example "Betrag" is at position 4 and maps to cell 6,
    /// "Jahr" maps to cell 1 and "Auszug" to cell 2.
    /// </summary>
    private List<String> lstColumnName = new List<string>(new string[] { "Datum", "Kategorie", "Name", "Verwendungszweck", "Betrag", "Saldo", "Jahr", "Auszug", "Erstellart", "Quittung", "Verfügbar", "Datei", "Betreff" });
    private List<int> lstColumnIndex = new List<int>(new int[] { 2, 3, 4, 5, 6, 7, 1, 2, 3, 4, 5, 6, 1 });

    /// <summary>
    /// Invoice-mode counterpart of lstColumnName and lstColumnIndex. "Betrag" maps to cell 7 and
    /// "Skontodatum" to cell 11. SortRowDef sorts cells 7 and 10 ("Betrag" and "Skonto %")
    /// numerically.
    /// </summary>
    private List<String> lstColumnNameRech = new List<string>(new string[] { "Fällig am", "Empfänger", "BIC", "IBAN", "Verwendungszweck", "Notiz", "Betrag", "Währung", "Auftragsdatum", "Skonto %", "Skontodatum" });
    private List<int> lstColumnIndexRech = new List<int>(new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11});

    public System.Windows.Media.SolidColorBrush BackgroundColor
    {
      get { return scb; }
      set { scb = value; }
    }

    /// <summary>
    /// Write-only property that passes the mode straight to the inner DataGrid.
    /// </summary>
    public DataGridSelectionMode SelectionMode 
    {
      set
      {
        aGrid.SelectionMode = value;
      }
    }
    #endregion

    #region Constructor
    /// <summary>
    /// InitializeComponent must run first, because the private Init reads aGrid and its
    /// ItemContainerGenerator.
    /// </summary>
    public MibelixHierarchieGrid()
    {
      InitializeComponent();
      Init();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Adds or removes ItemContainerChange on the generator. Removing works with a new delegate
    /// instance because delegate equality compares target and method.
    /// </summary>
    public void SetItemContainerEvent(Boolean bSet)
    {
      if (bSet)
        aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
      else
        aGrid.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerChange);
    }

    /// <summary>
    /// Sets the budget flag before Init(mod) runs, so that SetColumns and the cell styles see
    /// budget state. Column sorting is disabled for budget grids.
    /// </summary>
    public void Init(MibelixGridBase.eModus mod, Boolean bBudget)
    {
      mbBudget = bBudget;
      CanUserSortColumns = false;
      Init(mod);
    }

    /// <summary>
    /// Main setup for the list modes. It resets per-grid state, loads the column layout only when
    /// the mode key changes, builds the typed mTable columns plus RowData, and applies the
    /// mode-specific visuals.
    /// </summary>
    public void Init(MibelixGridBase.eModus mod)
    {
      _initContainerSort = true;
      IsBudgetRowColorChanged = false;
      lstOutlineLevel = new List<int>();
      lstMergedRows = new List<int>();
      lstMergedText = new List<string>();

      PopupClick += new PopupClickEvent(GridPopupClick);

      // TryFindResource returns null instead of throwing when the key is missing, and the result
      // is set as the style of the whole DataGrid.
      if (mod == MibelixGridBase.eModus.Rechnungen)
        {
        // Styles aus den Ressourcen holen 
        Style rowStyle = TryFindResource("MibelixRechnungenGridStyle") as Style;
        this.aGrid.Style = rowStyle;
      };

      // mSameModus is true only when Start_Umsatz is initialised again right after Start_Umsatz.
      // It must be read before the global gModus is overwritten a few lines below.
      if(mod==MibelixGridBase.eModus.Start_Umsatz) 
        mSameModus = Mibelix.Banco.Grids.Global.gModus == mod; 
      else
        mSameModus = false;

      mbInit = true;
      mModus = mod;
      Mibelix.Banco.Grids.Global.gModus = mod;
      mTable = new DataTable();
      lstBoldRows  = new List<int>();
      lstOutlineLevel = new List<int>();

      // Only these three modes hook the container-status handler here; it runs the sort restore
      // and the expansion once the rows exist.
      if (mod == MibelixGridBase.eModus.Budgetplanung || mod == MibelixGridBase.eModus.Kontoauszug || mod == MibelixGridBase.eModus.Start_Umsatz)
        aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);

      if (mod == MibelixGridBase.eModus.Kontoauszug)
        aGrid.SelectionMode = DataGridSelectionMode.Extended;
      // Row virtualization is off for Start_Umsatz and on for every other mode.
      aGrid.EnableRowVirtualization = mod == MibelixGridBase.eModus.Start_Umsatz ? false :true;
      
      mbItemContainerhandler = true;
      mGrid = aGrid;
      mGridTyp = MibelixGridBase.eGridTyp.HierarchieGrid;
      SetGridLookAndFeel();
      aGrid.DataContext = SetColors();

      // Columns are rebuilt only when the stored key differs from the mode name. This avoids
      // reloading the layout when the same mode is shown again.
      Boolean bNewItemSource= mKey != mod.ToString();
      
      // Account statements store the key "Kontoauszug2". Because IndexOf("Kontoauszug") on that
      // key is 0, a repeated statement Init keeps the columns. Coming from any other key, IndexOf
      // returns -1 or a non-zero position, so the columns are reloaded.
      if (mod == MibelixGridBase.eModus.Kontoauszug)
      {
        aGrid.ItemsSource = null;
        bNewItemSource = mKey.IndexOf(mod.ToString()) ==0 ?false:true;
        mKey = MibelixGridBase.eModus.Kontoauszug.ToString() + "2";
      }
      else
        mKey = mod.ToString();
      
      mTop = 0;
      mLeft = 0;

      // Closes any record source left open by an earlier fill before the grid is rebuilt.
      if (mRS != null)
        mRS.Close();
      
      // If no column layout can be loaded, Init stops here. mTable then has no columns and the
      // remaining visual setup is skipped.
      if (bNewItemSource)
      {
        GridTable gt = LoadColumns();
        if (gt != null)
        {
          SetColumns(gt);
        }
        else
          return;
      }
      AddRowDataColumn(false);
      // Number-like columns get a decimal type and all other columns become strings. The names are
      // compared exactly, so "haben" matches only in lower case.
      foreach (GridColumn gc in lColumns)
      {
        switch (gc.Name)
        {
          case "Auszug":
          case "Jahr":
          case "Betrag":
          case "Saldo":
          case "Soll":
          case "haben":
          case "Skonto %":
            mTable.Columns.Add(gc.Name, typeof(decimal));
            break;
          default:
            mTable.Columns.Add(gc.Name, typeof(String));
            break;
        };
      }

      // DataTable throws DuplicateNameException for repeated column names, so RowData is added
      // only if the layout does not already contain it.
      Boolean bAddRowData = true;
      foreach (GridColumn gt in lColumns)
      {
        if (gt.Name == "RowData")
        {
          bAddRowData = false;
          break;
        }
      }

      if (bAddRowData)
      {
        mTable.Columns.Add("RowData", typeof(String));
        GridColumn c = new GridColumn();
        c.Name = "RowData";
        lColumns.Add(c);
      }
      // Details grids are shown without a column header.
      ShowHeader = mod != MibelixGridBase.eModus.Details;
      aGrid.SelectionUnit = DataGridSelectionUnit.FullRow;

      if (mod == MibelixGridBase.eModus.Start_Umsatz)
      {
        imgImageCol.Visibility = Visibility.Hidden;
        mbExpandGrid = true;
        Mibelix.Banco.Grids.Global.gCellImages = new List<string>();
      }
      // Account statements collapse column 0, the fixed hierarchy column, to zero width.
      if (mod == MibelixGridBase.eModus.Kontoauszug)
      {
        imgImageCol.Visibility = Visibility.Hidden;
        aGrid.Columns[0].MinWidth = 0;
        aGrid.Columns[0].Width = 0;
        aGrid.Columns[0].Visibility = Visibility.Collapsed;
      }
      // Overriding both system highlight keys in this control's resources gives selected rows the
      // configured colour, whether or not the grid has keyboard focus.
      this.Resources[System.Windows.SystemColors.HighlightBrushKey] = Mibelix.Banco.Grids.Global.grdCustom.ZeileMarkiert;
      this.Resources[System.Windows.SystemColors.InactiveSelectionHighlightBrushKey] = Mibelix.Banco.Grids.Global.grdCustom.ZeileMarkiert;
    }

    /// <summary>
    /// Sets up an evaluation grid from a DataTable. Column definitions come straight from dt's
    /// columns, and the rows come from mAuswData. AuswertungData must therefore be set beforehand;
    /// otherwise the fill throws inside its catch-all and the grid stays empty.
    /// </summary>
    public void Init(DataTable dt, Boolean bDetails = false)
    {
      PopupClick += new PopupClickEvent(GridPopupClick);
      mbFormatGrid = true;
      mbInit = true;
      mTable = new DataTable();
      mDT = dt;
      mbDetails = bDetails;
      mbAuswertung = true;
      IsBudgetRowColorChanged = false;
      mGridTyp = MibelixGridBase.eGridTyp.HierarchieGrid;
      Mibelix.Banco.Grids.Global.NullAnzeigen= true;
      SetGridLookAndFeel();
      RowVirtualization = true;
      CanUserSortColumns = false;
      
      lColumns = new List<GridColumn>();
      GridColumn gc;
      GridTable table;
      GridColumn gridCol;

      // Details layout. "Buchung" becomes a date, "Betrag" and "Summe" become amounts and
      // everything else is text. Example for columns Buchung, Text, Betrag: Buchung is
      // right-aligned with width 100, Text is left-aligned with width 80, and the last column
      // Betrag is centred with width 100.
      if(bDetails)
      {
        for (int i = 0; i < dt.Columns.Count; i++)
        {
          gc = new GridColumn();
          switch(dt.Columns[i].ColumnName)
          {
            case "Buchung":
              gc.Type = (int)MibelixGridBase.eTypes.Datum;
              break;

            case "Betrag":
            case "Summe":
              gc.Type = (int)MibelixGridBase.eTypes.Betrag;
              break;

            default:
              gc.Type = (int)MibelixGridBase.eTypes.String;
              break;
          }
          gc.Flag = (int)MibelixGridBase.eFlag.Visible;
          // The last column is always centred with width 100. Other columns are right-aligned if
          // they are dates and left-aligned otherwise.
          if (i == dt.Columns.Count - 1)
          {
            gc.Align = (int)MibelixGridBase.eAlign.Centered;
            gc.Width = 100;
          }
          else
          {
            gc.Align = (gc.Type == (int)MibelixGridBase.eTypes.Datum) ? (int)MibelixGridBase.eAlign.Right : (int)MibelixGridBase.eAlign.Left;
            gc.Width = i > 0 ? 80 : 100;
          }
          gc.Index = i;
          gc.Name = dt.Columns[i].ColumnName;
          gc.Binding = gc.Name;

          lColumns.Add(gc);
        }

      }
      else
      {
        // Summary layout: column 0 is left-aligned text, and every later column is a centred
        // amount. Widths are 100 for the first and last column and 80 in between.
        for (int i = 0; i < dt.Columns.Count; i++)
        { 
          gc = new GridColumn();
          gc.Flag = (int)MibelixGridBase.eFlag.Visible;
          if (i > 0)
          {
            gc.Type = (int)MibelixGridBase.eTypes.Betrag;
            gc.Align = (int)MibelixGridBase.eAlign.Centered;
          }
          else
            gc.Align = (int)MibelixGridBase.eAlign.Left;

          gc.Index = i;
          gc.Name = dt.Columns[i].ColumnName;
          if (i == dt.Columns.Count - 1)
          {
              gc.Width = 100;
          }
          else
            gc.Width = i > 0 ? 80 : 100;

          gc.Binding = gc.Name;

          lColumns.Add(gc);
        }
      }

      table = new GridTable();
      table.SortCol = SORT_NONE;
      table.Columns = lColumns;
      SetColumns(table);
      AddRowDataColumn(false);

      // In details mode only "Betrag" becomes decimal in mTable; FillGridDetails later uses
      // exactly these decimal columns to decide which cells to format as amounts.
      if (bDetails)
      {
        foreach (GridColumn column in lColumns)
        {
          switch (column.Name)
          {
            case "Betrag":
              mTable.Columns.Add(column.Name, typeof(System.Decimal));
              break;

            default:
              mTable.Columns.Add(column.Name, typeof(System.String));
              break;
          }
        }
      }
      else
      {
        // Both branches add String, so every summary column is text. FillGrid writes the amounts
        // already formatted through FormatBetragOut.
        foreach (GridColumn column in lColumns)
        {
          switch (column.Index)
          {
            case 0:
              mTable.Columns.Add(column.Name, typeof(System.String));
              break;

            default:
              mTable.Columns.Add(column.Name, typeof(System.String));
              break;
          }
        }
      }
      // Here RowData is appended unconditionally, both to mTable and to lColumns, after SetColumns
      // has run.
      mTable.Columns.Add("RowData", typeof(System.String));

      gridCol = new GridColumn();
      gridCol.Name = "RowData";
      lColumns.Add(gridCol);

      // Budget and details grids select whole rows, while other evaluation grids select single
      // cells.
      if(mbBudget)
        aGrid.SelectionUnit=DataGridSelectionUnit.FullRow;
      else
        aGrid.SelectionUnit = bDetails ? DataGridSelectionUnit.FullRow : DataGridSelectionUnit.Cell;
      aGrid.GridLinesVisibility = DataGridGridLinesVisibility.None;

      this.Resources[System.Windows.SystemColors.HighlightBrushKey] = Mibelix.Banco.Grids.Global.grdCustom.ZeileMarkiert;
      this.Resources[System.Windows.SystemColors.InactiveSelectionHighlightBrushKey] = Mibelix.Banco.Grids.Global.grdCustom.ZeileMarkiert;

      if (bDetails)
        FillGridDetails();
      else
        FillGrid();
    }

    /// <summary>
    /// Sets up the category tree. The private Init runs first to reset the look and hook the
    /// container handler. The column layout must load, or the method returns before any rows are
    /// written.
    /// </summary>
    public void Init(MibelixKategorien kats, MibelixGridBase.eKategorieModus mod, Boolean Expand = false)
    {
      Init();

      PopupClick += new PopupClickEvent(GridPopupClick);

      mbInit = true;
      mTable = new DataTable();

      Boolean bNewItemSource = mKey != MibelixGridBase.eModus.Kategorien.ToString();
      mKey = MibelixGridBase.eModus.Kategorien.ToString(); ;
      Mibelix.Banco.Grids.Global.gKatModus = mod;
      mbKategorien  = true;
      CanUserSortColumns = false;

      GridTable gt = LoadColumns();
      if (gt == null)
        return;

      // The DataGrid columns are rebuilt only when the previous key was not Kategorien, but mTable
      // is always rebuilt from the loaded layout.
      if (bNewItemSource)
      {
        if (gt != null)
        {
          SetColumns(gt);
        }
      }

      foreach (GridColumn column in gt.Columns)
      {
        mTable.Columns.Add(column.Name, typeof(String));
      }
      mTable.Columns.Add("RowData", typeof(String));

      GridColumn c = new GridColumn();
      c.Name = "RowData";
      lColumns.Add(c);
      mbExpandGrid = Expand;

      // FindResource throws ResourceReferenceKeyNotFoundException if KatRowStyle is missing.
      aGrid.RowStyle = (Style)FindResource("KatRowStyle");
      
      // Selection mode (Auswahl) shows the tree without any headers.
      if (mod == MibelixGridBase.eKategorieModus.Auswahl)
        aGrid.HeadersVisibility = DataGridHeadersVisibility.None; 

      FillGridKats(kats);
      aGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
      RowVirtualization = true;
    }

    /// <summary>
    /// Shared defaults used by the constructor and the category Init. The expansion flag is cleared
    /// locally and set globally.
    /// </summary>
    private void Init()
    {
      _initContainerSort = true;
      // The cast requires grdCustom.Tabellenkopf to be a SolidColorBrush; any other brush type
      // throws InvalidCastException.
      scb = (SolidColorBrush)Mibelix.Banco.Grids.Global.grdCustom.Tabellenkopf;
      lstOutlineLevel = new List<int>();
      mGridTyp = MibelixGridBase.eGridTyp.HierarchieGrid;
      mGrid = aGrid;
      SetGridLookAndFeel();
      aGrid.EnableRowVirtualization = true;
      aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
      mbItemContainerhandler = true;
      mbExpandGrid = false;
      Mibelix.Banco.Grids.Global.gbExpandGrid = true;
      IsBudgetRowColorChanged = false;

      this.Resources[System.Windows.SystemColors.HighlightBrushKey] = Mibelix.Banco.Grids.Global.grdCustom.ZeileMarkiert;
      this.Resources[System.Windows.SystemColors.InactiveSelectionHighlightBrushKey] = Mibelix.Banco.Grids.Global.grdCustom.ZeileMarkiert;
    }

    /// <summary>
    /// Runs only when a host subscribes to Popup. The host fills the menu for Key, and the
    /// control's ContextMenu is then opened if one is assigned.
    /// </summary>
    private void GridPopupClick(string Key)
    {
      if (Popup != null)
      {
        Popup(Key, MibelixGrid_PopupClick);
        ContextMenu c = this.ContextMenu;
        if (c != null)
        {
          c.IsOpen = true;
        }
      }
    }

    private void MibelixGrid_PopupClick(string key)
    {
      if (PopupClick != null)
        PopupClick(key);
    }

    /// <summary>
    /// Marking RequestBringIntoView as handled stops the enclosing ScrollViewer from scrolling the
    /// element into view.
    /// </summary>
    static void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
    {
      e.Handled = true;
    }

    /// <summary>
    /// Called on every generator status change, but it acts only after all containers are
    /// generated, because row colouring and header expansion need real row containers.
    /// </summary>
    private void ItemContainerChange(object sender, EventArgs e)
    {
      try
      { 
        if (aGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
          return;

        if (mbFormatGrid)
          FormatGrid();

        if (mbKategorien)
          if (aGrid.SelectedItem != null)
            aGrid.ScrollIntoView(aGrid.SelectedItem);

        // The header of column 0 is a StackPanel that Expand operates on. If it is null,
        // mbExpandGrid stays true and the expansion is retried on the next status change.
        if (mbExpandGrid)
        {
          StackPanel sp = (StackPanel)aGrid.Columns[0].Header;
          mColExpanded = false;
          if (sp != null)
          {
            Expand(sp);
            mbExpandGrid = false;
          }

          if (mKey == MibelixGridBase.eModus.Start_Umsatz.ToString())
          {
            Mibelix.Banco.Grids.Global.gbExpandGrid = false;
          }
        }

        // GridLoaded is raised on each pass through this point, so hosts can run their setup once
        // the rows exist.
        if (mbItemContainerhandler)
        {
          GridLoadedEventHandler GridLoadedEvent = GridLoaded;
          if (GridLoadedEvent != null)
          {
            GridLoadedEvent();
          }
        }

        // Applies to modes other than Start_Umsatz, account statements, new turnovers and planned
        // turnovers: one final formatting pass, then the handler unhooks itself.
        if (mKey != MibelixGridBase.eModus.Start_Umsatz.ToString() && mKey.IndexOf(MibelixGridBase.eModus.Kontoauszug.ToString()) < 0 && mModus != MibelixGridBase.eModus.NeueUmsätze && mModus != MibelixGridBase.eModus.Planung_Umsatz)
        {
          if (mbAuswertung)
          {
            // HardCoded 4.11.15
            SetRowBackgroundColor(aGrid.Items.Count - 1, scb, true, false);
            SetRowBackgroundColor(aGrid.Items.Count - 2, scb, true, false);
            SetRowBackgroundColor(aGrid.Items.Count - 3, scb, true, false);
          }
          aGrid.ItemContainerGenerator.StatusChanged -= ItemContainerChange;
        }
        else
        {
          if (mCol != null)
          {
            if (!_initContainerSort)
              return;

            // This condition reduces to mModus being Start_Umsatz, NeueUmsätze or Planung_Umsatz.
            if (!(mModus != MibelixGridBase.eModus.Start_Umsatz && mModus != MibelixGridBase.eModus.NeueUmsätze) || mModus == MibelixGridBase.eModus.Planung_Umsatz)
            {
              // The temporary column only keeps a copy of mCol's current direction.
              DataGridTextColumn dataGridTextColumn = new DataGridTextColumn();
              dataGridTextColumn.SortDirection = mCol.SortDirection;

              DataGridSortingEventArgs dgs = new DataGridSortingEventArgs(mCol);
              dgs.Column.SortDirection = dataGridTextColumn.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;

              aGrid_Sorting(null, dgs);
            }

            // The handler is removed before reselecting, so that the selection change cannot
            // trigger this block again. Scrolling to item 0 throws on an empty grid, and the empty
            // catch ignores that.
            if (mRow > -1)
            {
              _initContainerSort = false;
              aGrid.ItemContainerGenerator.StatusChanged -= ItemContainerChange;
              try
              {
                mGrid.ScrollIntoView(mGrid.Items[0]);
              }
              catch
              {
              }
              if (aGrid.Items.Count > 0)
              {
                // Reassigning Row selects the same row index that was selected before the sort.
                if (rdSortSel != null)
                {
                  Row = mRow;
                }
              }

              _initContainerSort = true;
            }
          }


          // The handler unhooks itself after one run on this path as well. Init or
          // SetItemContainerEvent(true) must add it again before the next load.
          aGrid.ItemContainerGenerator.StatusChanged -= ItemContainerChange;

        }

      }
      catch (Exception)
      {
      }
    }
    
    /// <summary>
    /// Needs a header checkbox with Uid "HeaderCheck" inside the grid; FindUid returning null would
    /// throw here. Merged rows keep their selection state.
    /// </summary>
    public void ToggleCheckbox(Boolean bChecked)
    {
      CheckBox cb = Mibelix.Banco.Grids.Global.FindUid(aGrid, "HeaderCheck") as CheckBox;
      cb.IsChecked = bChecked;
      foreach (RowDef rd in mGridDef.Display)
      {
        if (!rd.IsMerged)
            rd.IsSelected = bChecked;
      }
    }

    /// <summary>
    /// Colours evaluation rows by row type. cData row i is shown as grid row i-1, because cData row
    /// 0 is never displayed; FillGrid uses the same offset. Example: a Zwischensumme at cData row 5
    /// colours grid row 4. Headings and sums pass different flag pairs, and blank rows are left
    /// unchanged.
    /// </summary>
    private void FormatGrid()
    {
      if (mAuswData == null)
        return;

      if (!mbFormatGrid)
        return;

      // fix 14.10.2016          
      aGrid.EnableRowVirtualization = false;

      // Turning row virtualization off makes the DataGrid generate containers for every row, not
      // only for the visible ones.
      AuswDataTable adt = mAuswData.cData;
      Int32 cnt = adt.Rows.Count;
      AuswDataRow adr;

      for (int i = 1; i < cnt; i++)
      {
        adr = adt.Rows[i];
        if (adr.RowKey == (int)AuswData.eRowTypes.Ueberschrift)
        {
          SetRowBackgroundColor(i-1, scb, false, false);
        }
        else if (adr.RowKey == (int)AuswData.eRowTypes.Zwischensumme)
        {
          SetRowBackgroundColor(i-1, scb, true, true);
        }
        else if (adr.RowKey == (int)AuswData.eRowTypes.Gesamtsumme)
        {
          SetRowBackgroundColor(i-1, scb, true, true);
        }
        else if (adr.RowKey == (int)AuswData.eRowTypes.Leerzeile)
        {
        }
      }

      // Formatting runs once; it runs again only after the AuswertungData getter sets the flag
      // anew.
      mbFormatGrid = false;
    }

    private void aGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // rdSortSel remembers the selection for the sort-restore step in ItemContainerChange.
      if (aGrid.SelectedItem != null)
        rdSortSel = aGrid.SelectedItem as RowDef;

      if (mCBCol > -1)
      {
        DoCheckBoxEvent();
        e.Handled = false;
      }

      // In invoice mode, GridClicked is raised only if the selected row's ID matches a displayed
      // row with a non-zero ID. The ID argument is always 0, and the row index comes from mRow.
      if(mModus == MibelixGridBase.eModus.Rechnungen)
      {
        RowDef rd = aGrid.SelectedItem as RowDef;
        if (rd != null)
        {
          foreach (RowDef rowDef in mGridDef.Display)
          {
            if (rd.ID == rowDef.ID && rowDef.ID != 0)
            {
              GridClickEventHandler GridClickEvent = GridClicked;
              if (GridClickEvent != null)
              {
                GridClickEvent(mRow, 0);
              }
              break;
            }
          }
        }
      }
      else if (mbKategorien && Mibelix.Banco.Grids.Global.gKatModus == MibelixGridBase.eKategorieModus.Verwaltung)
      {
        RowDef r = aGrid.SelectedItem as RowDef;
        if (r == null)
          return;
        GridClickEventHandler GridClickEvent = GridClicked;
        if (GridClickEvent != null)
        {
          GridClickEvent(r.RowNumber, r.ID);
        }
      }
    }

    private void chkImage_Click_1(object sender, RoutedEventArgs e)
    {
    }

    private void aGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      DataGridColumn c = aGrid.CurrentCell.Column;
    }

    /// <summary>
    /// Ignores clicks outside hierarchy rows. A checkbox-column click toggles the row unless the
    /// row is merged, and GridClicked is then sent with arguments that depend on the grid type. Any
    /// exception is swallowed.
    /// </summary>
    private void aGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if (!IsRowHierarchie (sender, e.OriginalSource as DependencyObject))
          return;

        if (IsCheckBoxColumn() && !bMergedRow)
        {
          DoCheckBoxEvent();
          e.Handled = false;
        }

        DataGridColumn c = aGrid.CurrentCell.Column;
        GridClickEventHandler GridClickEvent = GridClicked;
        if (GridClickEvent != null)
        {
          // Evaluation grids send the column DisplayIndex in place of an ID, so the host knows
          // which cell was clicked.
          if (mbAuswertung)
          {
            if (c != null)
              GridClickEvent(mRow, c.DisplayIndex);
          }
          else if (mbKategorien && c.DisplayIndex!=0)
          {
            {
              if (GridClickEvent != null)
              {
                GridClickEvent(mRow, mID);
                e.Handled = true;
              }
            }
          }
          else if (mKey == MibelixGridBase.eModus.Rechnungen.ToString())
          {
            if (!bMergedRow)
              GridClickEvent(mRow, mID);
          }
          else if (!mbKategorien)
          {
            GridClickEvent(mRow, mID);
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Finds the row under the pointer. If fewer than two items are selected, that row becomes the
    /// selection, so the menu acts on it; an existing multi-selection is kept. The Popup host is
    /// then asked for the menu with an empty key.
    /// </summary>
    private void aGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      DataGridRow dgRow = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
      if (dgRow == null)
        return;

      if (aGrid.SelectedItems.Count < 2)
      {
        if (aGrid.SelectionUnit == DataGridSelectionUnit.FullRow)
        {
          aGrid.SelectedItem = dgRow.Item;
          aGrid.ScrollIntoView(aGrid.SelectedItem);
        }
      }

      rdSortSel = aGrid.SelectedItem as RowDef;

      PopupDel p = Popup;
      if (p != null)
      {
        p("", MibelixGrid_PopupClick);
      }
    }


    /// <summary>
    /// Replaces the built-in DataGrid sort. The rows are reordered in mGridDef.Source and e.Handled
    /// is set, so WPF does not sort again. Leaving Handled false hands the column over to the
    /// default DataGrid sort.
    /// </summary>
    private void aGrid_Sorting(object sender, DataGridSortingEventArgs e)
    {

      // With RowHeight below 5, sorting is skipped and the event is left unhandled.
      if (aGrid.RowHeight < 5)
        return;

      if (String.IsNullOrEmpty(e.Column.Header.ToString()))
      {
        e.Handled = true;
      }
      else
      {
        msColSort = e.Column.Header.ToString();
        // Starts from the column's current direction; each branch below then toggles it.
        mbColSortAsc = e.Column.SortDirection.HasValue ? e.Column.SortDirection.Value == ListSortDirection.Ascending : true;
        mCol = e.Column;
        // Media additions keep the standard DataGrid sort.
        if (mKey == MibelixGridBase.eModus.Zugänge_Medien.ToString())
        {
          e.Handled = false;
          return;
        }
        GridDef gridDef = mGridDef;
        if (gridDef.isMerged || lstMergedRows.Count > 0)
        {
          mbColSortAsc = e.Column.SortDirection.HasValue ? !mbColSortAsc : true;
          mCol = e.Column;
          ObservableCollection<RowDef> rdCol = new ObservableCollection<RowDef>();
          List<RowDef> rdList = null;

          rdList = gridDef.Source.OrderBy(si => si.MergeIndex).ToList();
          rdList = SortRowDef(rdList);

          if (rdList != null)
          {
            foreach (RowDef rowDef in rdList)
            {
              rdCol.Add(rowDef);
            }
            mGridDef.Source = rdCol;

            // DataContext neu anbinden
            mGrid.DataContext = null;
            mGrid.DataContext = mGridDef;

            if (mModus == MibelixGridBase.eModus.Kontoauszug)
              RefreshHGrid();

            e.Column.SortDirection = mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending;
            e.Handled = true;
          }
          else
            e.Handled = false;
        }
        else
        {
          ObservableCollection<RowDef> rdCol = new ObservableCollection<RowDef>();
          List<RowDef> rdList = null;

          // An unsorted column starts ascending; a sorted column flips its direction.
          if (e.Column.SortDirection.HasValue)
            mbColSortAsc = !mbColSortAsc;
          else
            mbColSortAsc = true;

          rdList = mGridDef.Source.ToList();

          // Start_Umsatz uses fixed cell positions: Datum at 2 through Saldo at 7. Amounts are
          // compared as decimals parsed with the current culture. An unknown header returns with
          // Handled still false.
          if (mModus == MibelixGridBase.eModus.Start_Umsatz)
          {
            switch (msColSort)
            {
              case "Datum":
                if (mbColSortAsc)
                  rdList = rdList.OrderBy(si => si.Cells[2].cell).ToList();
                else
                  rdList = rdList.OrderByDescending(si => si.Cells[2].cell).ToList();
                break;
              case "Kategorie":
                if (mbColSortAsc)
                  rdList = rdList.OrderBy(si => si.Cells[3].cell).ToList();
                else
                  rdList = rdList.OrderByDescending(si => si.Cells[3].cell).ToList();
                break;
              case "Name":
                if (mbColSortAsc)
                  rdList = rdList.OrderBy(si => si.Cells[4].cell).ToList();
                else
                  rdList = rdList.OrderByDescending(si => si.Cells[4].cell).ToList();
                break;
              case "Verwendungszweck":
                if (mbColSortAsc)
                  rdList = rdList.OrderBy(si => si.Cells[5].cell).ToList();
                else
                  rdList = rdList.OrderByDescending(si => si.Cells[5].cell).ToList();
                break;
              case "Betrag":
                if (mbColSortAsc)
                  rdList = rdList.OrderBy(si => decimal.Parse(si.Cells[6].cell)).ToList();
                else
                  rdList = rdList.OrderByDescending(si => decimal.Parse(si.Cells[6].cell)).ToList();
                break;
              case "Saldo":
                if (mbColSortAsc)
                  rdList = rdList.OrderBy(si => decimal.Parse(si.Cells[7].cell)).ToList();
                else
                  rdList = rdList.OrderByDescending(si => decimal.Parse(si.Cells[7].cell)).ToList();
                break;
              default:
                return;
            }
          }
          else
          {
            rdList = SortRowDef(rdList, false);
          }

          if (rdList != null)
          {
            foreach (RowDef rowDef in rdList)
            {
              rdCol.Add(rowDef);
            }

            mGridDef.Source = rdCol;

            // DataContext neu anbinden
            mGrid.DataContext = null;
            mGrid.DataContext = mGridDef;

            if (mModus == MibelixGridBase.eModus.Kontoauszug)
              RefreshHGrid();

            e.Column.SortDirection = mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending;
            // After sorting, the first row is selected if nothing was selected. Otherwise the
            // selection is set to the first selected item, which reduces a multi-selection to a
            // single row.
            if (aGrid.SelectedItem == null)
            {
              if (aGrid.Items.Count > 0)
                aGrid.SelectedItem = aGrid.Items[0];
            }
            else
            {
              aGrid.SelectedItem =  aGrid.SelectedItems[0];
            }
            e.Handled = true;
          }
          else
            e.Handled = false;
        }
        // The sort is stored in mGridTable only for date columns, so only "Buchung" or "Datum" is
        // saved with the layout.
        if (msColSort == "Buchung" || msColSort == "Datum")
        {
          mGridTable.SortDirection = mbColSortAsc ? SORT_ASC : SORT_DSC;
          mGridTable.SortCol = msColSort;
        }
      }
    }

    /// <summary>
    /// Maps msColSort to a cell index through the parallel name and index lists; an unmapped header
    /// returns the list unchanged. With bChildren false, the rows themselves are reordered. With
    /// bChildren true, only each row's Children are reordered and the same list object is returned.
    /// </summary>
    private List<RowDef> SortRowDef(List<RowDef> rdList, Boolean bChildren=true)
    {
      List<RowDef> rdListTmp = rdList;
      List<RowDef> rdListSort = new List<RowDef>();
      int index=0;
      Boolean bNumeric = true;

      if (mModus == MibelixGridBase.eModus.Rechnungen)
      {
        index = lstColumnNameRech.IndexOf(msColSort);
        index = index < 0 ? -1 : lstColumnIndexRech[index];
        bNumeric = (index == 7 || index == 10);

        if (index < 0 || index > 11)
          return rdList;
      }
      else
      {
        index = lstColumnName.IndexOf(msColSort);
        index = index < 0 ? -1 : lstColumnIndex[index];
        bNumeric = msColSort == "Betrag" || msColSort == "Saldo";

        if (index < 0 || index > 7)
          return rdList;
      }

      if (!bChildren)
      {
        // Year sorting uses Auszug as the tie-break (cell 1, then cell 2), and Auszug sorting uses
        // Jahr (cell 2, then cell 1). Both parse every cell as a decimal.
        if (msColSort == "Jahr")
        {
          if (mbColSortAsc)
            rdListSort = rdListTmp.OrderBy(si => decimal.Parse(si.Cells[index].cell)).ThenBy(si => decimal.Parse(si.Cells[index + 1].cell)).ToList();
          else
            rdListSort = rdListTmp.OrderByDescending(si => decimal.Parse(si.Cells[index].cell)).ThenByDescending(si => decimal.Parse(si.Cells[index + 1].cell)).ToList();
        }
        else if (msColSort == "Auszug")
        {
          if (mbColSortAsc)
            rdListSort = rdListTmp.OrderBy(si => decimal.Parse(si.Cells[index].cell)).ThenBy(si => decimal.Parse(si.Cells[index - 1].cell)).ToList();
          else
            rdListSort = rdListTmp.OrderByDescending(si => decimal.Parse(si.Cells[index].cell)).ThenByDescending(si => decimal.Parse(si.Cells[index-1].cell)).ToList();
        }
        else if (bNumeric)
        {
          // OrderBy is deferred, so double.Parse runs inside ToList within this try. One
          // unparsable cell, such as an empty one, makes the whole list fall back to string order,
          // where "10" sorts before "9".
          try
          {
            if (mbColSortAsc)
              rdListSort = rdListTmp.OrderBy(d => double.Parse(d.Cells[index].cell)).ToList();
            else
              rdListSort = rdListTmp.OrderByDescending(d => double.Parse(d.Cells[index].cell)).ToList();
          }
          catch
          {
            if (mbColSortAsc)
              rdListSort = rdListTmp.OrderBy(si => si.Cells[index].cell).ToList();
            else
              rdListSort = rdListTmp.OrderByDescending(si => si.Cells[index].cell).ToList();
          }
        }
        else
        {
          if (mbColSortAsc)
            rdListSort = rdListTmp.OrderBy(si => si.Cells[index].cell).ToList();
          else
            rdListSort = rdListTmp.OrderByDescending(si => si.Cells[index].cell).ToList();
        }
        return rdListSort;
      }
      else
      {
        // Parents without children are skipped. Each parent that has children gets a newly sorted
        // Children list, and the parents keep their order.
        foreach (RowDef rowDef in rdListTmp)
        {
          if (rowDef.Children.Count == 0)
            continue;
          rdListSort = rowDef.Children.ToList();
          if (rdListSort.Count == 0)
          {
            rdListSort = rowDef.Children;
          }
          else
          {
            if (bNumeric)
            {
              try
              {
                if (mbColSortAsc)
                  rdListSort = rdListSort.OrderBy(d => double.Parse(d.Cells[index].cell)).ToList();
                else
                  rdListSort = rdListSort.OrderByDescending(d => double.Parse(d.Cells[index].cell)).ToList();
              }
              catch
              {
                if (mbColSortAsc)
                  rdListSort = rdListSort.OrderBy(si => si.Cells[index].cell).ToList();
                else
                  rdListSort = rdListSort.OrderByDescending(si => si.Cells[index].cell).ToList();
              }
            }
            else
            {
              if (mbColSortAsc)
                rdListSort = rdListSort.OrderBy(si => si.Cells[index].cell).ToList();
              else
                rdListSort = rdListSort.OrderByDescending(si => si.Cells[index].cell).ToList();
            }
          }
          rowDef.Children = rdListSort;
        }
        return rdListTmp;
      }

    }

    /// <summary>
    /// Clicking a category's text block raises GridClicked with the current row and ID.
    /// </summary>
    private void MibelixTextBlock_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (mbKategorien)
      {
        GridClickEventHandler GridClickEvent = GridClicked;
        if (GridClickEvent != null)
        {
          GridClickEvent(mRow, mID);
        }
      }
    }

    /// <summary>
    /// Double-clicks outside hierarchy rows are ignored, so clicks on headers or empty space never
    /// reach GridDblClicked.
    /// </summary>
    private void aGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (!IsRowHierarchie(sender, e.OriginalSource as DependencyObject))
        return;

      GridDoubleClickEventHandler dc = GridDblClicked;
      if (dc != null)
      {
        dc(mRow, mID);
      }
    }

    /// <summary>
    /// A header click expands or collapses the tree through the header StackPanel, except on the
    /// start turnover view. A header whose content is not a StackPanel throws, and the exception is
    /// ignored.
    /// </summary>
    private void ColumnHeader_Click(object sender, RoutedEventArgs e)
    {
      if (mKey == MibelixGridBase.eModus.Start_Umsatz.ToString())
        return;

      try
      {
        DataGridColumnHeader dgch = sender as DataGridColumnHeader;
        if (dgch != null)
        {
          StackPanel sp = (StackPanel)dgch.Content;
          if (sp != null)
            Expand(sp);
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Rebuilds the DataGrid columns from a layout. The fixed column 0 stays in place and takes its
    /// caption from the first layout column. Every further text column binds to Cells[c].cell with
    /// a converter and style chosen by its type and the grid mode.
    /// </summary>
    private void SetColumns(GridTable gt)
    {
      try
      {        
        DataGridTextColumn gtc;
        Binding b;
        PropertyPath pp;
        int c = 0;
        ColumnFlags cf = new ColumnFlags();
        ColumnTypes ct = new ColumnTypes();

        // Spalten löschen
        try
        {
          // Removes index 1 on each pass, so column 0 survives. Example: with 5 columns, four
          // removals succeed and the fifth call throws ArgumentOutOfRangeException, which the
          // catch absorbs and which ends the loop.
          for (c = aGrid.Columns.Count - 1; c > -1; c--)
            aGrid.Columns.RemoveAt(1);
        }
        catch
        {
        }

        mbExtendLastCol = gt.ExtendLastCol;

        // New turnovers and media additions never start sorted, and users cannot sort them.
        if (mModus == MibelixGridBase.eModus.NeueUmsätze || mModus == MibelixGridBase.eModus.Zugänge_Medien)
        {
          gt.SortCol = "";
          gt.SortDirection = SORT_NONE;

          aGrid.CanUserSortColumns = false;
        }

        if(gt.SortDirection!=SORT_NONE)
        {
          msColSort = gt.SortCol;
          mbColSortAsc = gt.SortDirection==SORT_ASC;
        }

        c = 0;

        lColumns = gt.Columns;

        // Non-evaluation grids get the expandable option element added to grd.
        if (mbAuswertung)
          Exop = null;
        else
        {
          AddExpandableOption();
          this.grd.Children.Add(Exop);
        }

        // lColumnsUnsorted keeps the layout order, and lColumns is reordered by Index for building
        // the columns.
        lColumnsUnsorted = lColumns;
        var test = (from si in lColumns orderby si.Index ascending select si).ToList<GridColumn>();
        lColumns = test;

        mCol = null;

        aGrid.ColumnHeaderStyle = MibelixStyles.GridHeaderStyle(aGrid);

        foreach (GridColumn gc in lColumns)
        {
          // Building stops at RowData, so any column ordered after it is never created.
          if (gc.Name == "RowData")
          {
            break;
          }

          // The first layout column creates no new column; it only sets the caption in the second
          // child of column 0's header StackPanel.
          if (c == 0)
          {
            StackPanel sp = (StackPanel)aGrid.Columns[0].Header;
            if (sp != null)
            {
              TextBox tb = (TextBox)sp.Children[1];
              tb.Text = gc.Name;
              if (mbAuswertung || mbBudget)
              {
                aGrid.Columns[0].CellStyle = MibelixStyles.DataGridAuswBackgroundStyle(aGrid, gc.Index, gc.Name, gc.Align, scb);
              }
              else if (mModus == MibelixGridBase.eModus.Rechnungen)
              {
                aGrid.Columns[0].CanUserReorder = false;
                aGrid.Columns[0].CanUserResize = false;
                aGrid.Columns[0].CanUserSort = false;
              }
              else if (mbKategorien)
                aGrid.Columns[0].Width = new DataGridLength(gc.Width, gc.WidthUnit);
              else if (lColumns.Count == 1)
                aGrid.Columns[0].Width = new DataGridLength(1, DataGridLengthUnitType.Star);

              Style style = MibelixStyles.DataGridHeaderStyle(aGrid, 0, false);
              Style col0 = aGrid.Columns[0].HeaderStyle;
              // Copies the first setter of column 0's existing header style into the new style.
              // That style must therefore exist and contain at least one setter.
              style.Setters.Add(col0.Setters[0]);
              aGrid.Columns[0].HeaderStyle = style;
            }
            // c counts column 0 plus every text column and doubles as the cell index. The first
            // text column binds Cells[1].cell, the next Cells[2].cell and so on. Checkbox and
            // combo-box columns do not advance c.
            c++;
          }
          else
          {
            // Category selection omits the "Ursprung" column.
            if (mbKategorien && Mibelix.Banco.Grids.Global.gKatModus == MibelixGridBase.eKategorieModus.Auswahl)
            {
              if (gc.Name == "Ursprung")
              {
                continue;
              }
            }
            bReadOnly = false;

            // ct is reassigned two lines below, so this test reads the types of the column
            // processed before (default values for the first one).
            if(!ct.Markierung)
              gc.Binding = mbInit ? gc.Name : gc.Binding;
            cf = new ColumnFlags(gc.Flag);
            ct = new ColumnTypes(gc.Type);
            if (ct.CHK)
            {
              // Invoice checkboxes bind to the row's IsSelected property rather than to a named
              // cell.
              if(mModus == MibelixGridBase.eModus.Rechnungen)
                gc.Binding = "IsSelected";
              AddCheckBoxColumn(gc, cf, false);
            }
            else if (ct.ComboBox)
            {
              AddComboBoxColumn(gc, cf.Visible, false);
            }
            else
            {
              gtc = new DataGridTextColumn();
              gtc.Header = gc.Name;
              gtc.HeaderStyle = MibelixStyles.DataGridHeaderStyle(aGrid, gc.Align, true);
              if (mbKategorien && Mibelix.Banco.Grids.Global.gKatModus == MibelixGridBase.eKategorieModus.Auswahl)
              {
                if (gc.Name == "Einnahme")
                  gtc.Width = new DataGridLength(80, DataGridLengthUnitType.Pixel);
                else
                  gtc.Width = new DataGridLength(gc.Width, gc.WidthUnit);
              }
              else
                gtc.Width = new DataGridLength(gc.Width, gc.WidthUnit);
              
              if(ct.Markierung)
              {
                gtc.MinWidth = 5;
                gtc.MaxWidth = 20;
              }
              gtc.DisplayIndex = gc.Index;

              b = new Binding(gc.Binding);
              if (ct.Betrag)
              {
                // Plain evaluation grids format amounts with AuswertungBetragFormatConverter,
                // while budget and all other grids use BetragFormatConverter.
                if(mbAuswertung && !mbBudget)
                {
                  b.Converter = new AuswertungBetragFormatConverter();
                  gtc.Binding = b;
                  gtc.ElementStyle = MibelixStyles.GetDataGridAuswCellStyle(b, gc.Binding, gc.Align, c == lColumns.Count - 1);
                }
                else if (mModus == MibelixGridBase.eModus.Rechnungen)
                {
                  b.Converter = new BetragFormatConverter();
                  gtc.Binding = b;
                  gtc.ElementStyle = MibelixStyles.GetDataGridCellStyle(b, gc.Binding, gc.Align, c == lColumns.Count - 1);
                }
                else
                {
                  b.Converter = new BetragFormatConverter();
                  gtc.Binding = b;
                  gtc.ElementStyle = MibelixStyles.GetDataGridCellStyle(b, gc.Binding, gc.Align, c == lColumns.Count - 1);
                }
              }
              else if (ct.Date)
              {
                b = new Binding(gc.Binding);
                // Budget, evaluation and new-turnover grids use DateTimeFormatConverter; all other
                // dates use UmsatzDateTimeFormatConverter.
                if(mbBudget)
                  b.Converter = new DateTimeFormatConverter();
                else
                  if (mbAuswertung || mModus == MibelixGridBase.eModus.NeueUmsätze)
                    b.Converter = new DateTimeFormatConverter();
                else
                  b.Converter = new UmsatzDateTimeFormatConverter();
                gtc.Binding = b;
                gtc.ElementStyle = MibelixStyles.GetDataGridCellStyle(b, gc.Binding, gc.Align, false);
              }
              else if(ct.Markierung)
              {
                b = new Binding(gc.Binding);
                gtc.Binding = b;
                gtc.ElementStyle = MibelixStyles.GetHGDataGridCellColorStyle(aGrid, gc.Binding, "");                
              }
              else if (gc.Name.IndexOf("IBAN") >-1)
              {
                b = new Binding(gc.Binding);
                b.Converter = new IBANFormatConverter();
                gtc.Binding = b;
                gtc.ElementStyle = MibelixStyles.StandardDataGridCellStyle(aGrid, gc.Align);
              }
              else
              {
                gtc.ElementStyle = MibelixStyles.StandardDataGridCellStyle(aGrid, gc.Align);
              }
              // The binding path is replaced here, so the data always comes from Cells[c].cell;
              // gc.Binding is used only to build the element styles.
              pp = new PropertyPath("Cells[" + c.ToString() + "].cell");
              b.Path = pp;
              gtc.Binding = b;
              // Plain grids get the background style here, while evaluation grids get theirs after
              // the column is added.
              if(!mbBudget && !mbAuswertung)
                gtc.CellStyle = MibelixStyles.DataGridBackgroundStyle(aGrid, gc.Index, gc.Name, gc.Align, scb);
              gtc.IsReadOnly = bReadOnly;

              gtc.Visibility = cf.Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
              gtc.CanUserReorder = !cf.CannotReorder;
              gtc.CanUserResize = !cf.CannotResize;
              // Amount columns use the header text as sort path, and all other columns use the
              // cell path.
              if (ct.Betrag)
                gtc.SortMemberPath = gtc.Header.ToString();
              else
                gtc.SortMemberPath = "Cells[" + c.ToString() + "].cell";

              aGrid.Columns.Add(gtc);

              // Remembers the column matching the stored sort, so ItemContainerChange can reapply
              // the sort once rows exist.
              if (gtc.Header.ToString() == gt.SortCol && gt.SortCol !="")
              {
                mCol = gtc;
                mbColSortAsc = gt.SortDirection == SORT_ASC;
              }

              if (mbAuswertung)
              {
                aGrid.Columns[aGrid.Columns.Count-1].CellStyle = MibelixStyles.DataGridAuswBackgroundStyle(aGrid, gc.Index, gc.Name, gc.Align, scb);
              }

              c++;
            }
          }
        }

        // The last column added gets a bold header in budget grids. c-1 points to it when only
        // text columns follow column 0.
        if (mbBudget)
        {
          Style col = aGrid.Columns[c-1].HeaderStyle;
          col.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
          aGrid.Columns[c-1].HeaderStyle = col;
        }

        // The last visible statement column switches to star width and fills the remaining space.
        if (mModus == MibelixGridBase.eModus.Kontoauszug)
        {
          for (int i = aGrid.Columns.Count - 1; i > -1; i--)
          {
            if (aGrid.Columns[i].Visibility == Visibility.Visible)
            {
              aGrid.Columns[i].Width = new DataGridLength(aGrid.Columns[i].Width.Value, DataGridLengthUnitType.Star);
              break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure while building the columns is shown in a message box and leaves the columns
        // built so far.
        System.Windows.MessageBox.Show(FEHLER + ex.Message, "MibelixHierarchieGrid:SetColumns");
      }
    }

    /// <summary>
    /// Copies evaluation data into the table. cData row r is written to grid row r-1, so with 4
    /// cData rows Rows is 3 and grid rows 0 to 2 are filled. Columns 0 and 1 are trimmed text.
    /// Later columns are formatted as amounts, and empty values become "". The column count comes
    /// from the previous cData row.
    /// </summary>
    private void FillGrid()
    {
      try
      {
        _children = 0;
        int cols = mAuswData.cData.Columns;
        Rows = mAuswData.cData.Rows.Count - 1;
        for (int r = 1; r < Rows + 1; r++)
        {
          cols = mAuswData.cData.Rows[r - 1].Count;
          for (int c = 0; c < cols; c++)
          {
            if (c > 1)
            {
              if (String.IsNullOrEmpty(mAuswData.cData.Rows[r].Cells[c].Data))
                SetText(r - 1, c, "");
              else
                SetText(r - 1, c, MibelixProcs.FormatBetragOut(mAuswData.cData.Rows[r].Cells[c].Data));
            }
            else
              SetText(r - 1, c, mAuswData.cData.Rows[r].Cells[c].Data.Trim());
          }

          // Outline level and row data are stored per row; rows with a level above 0 count as
          // children.
          SetOutlineLevel(r - 1, mAuswData.cData.Rows[r].Outlinelevel);
          SetRowData(r - 1, mAuswData.cData.Rows[r].RowData);
          if (mAuswData.cData.Rows[r].Outlinelevel > 0)
            _children++;
        }
        SetItemSource(false);
      }
      catch
      {        
      }
    }

    /// <summary>
    /// Same row mapping as FillGrid, but a cell is formatted as an amount only when its mTable
    /// column is decimal. Here that is only "Betrag", set in Init(DataTable, true).
    /// </summary>
    private void FillGridDetails()
    {
      try
      {
        _children = 0;
        int cols = mAuswData.cData.Columns;
        
        Rows = mAuswData.cData.Rows.Count - 1;
        List<int> lstColCurrency = new List<int>();
        for (int i = 0; i < cols; i++)
        {
          if (mTable.Columns[i].DataType == typeof(System.Decimal))
            lstColCurrency.Add(i);
        }
        
        for (int r = 1; r < Rows + 1; r++)
        {
          cols = mAuswData.cData.Rows[r - 1].Count;
          for (int c = 0; c < cols; c++)
          {
            if (lstColCurrency.IndexOf(c) > -1)
              SetText(r - 1, c, MibelixProcs.FormatBetragOut(mAuswData.cData.Rows[r].Cells[c].Data));
            else 
              SetText(r - 1, c, mAuswData.cData.Rows[r].Cells[c].Data);
          }
          SetOutlineLevel(r - 1, mAuswData.cData.Rows[r].Outlinelevel);
          SetRowData(r - 1, mAuswData.cData.Rows[r].RowData);
          if (mAuswData.cData.Rows[r].Outlinelevel > 0)
            _children++;
        }
        SetItemSource(false);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Writes the category tree depth first into mTable. Management mode skips entries with an ID
    /// below 1. The "(Keine)", "(Umbuchung)" and "(alle)" entries get no income or expense type.
    /// Stand above 0 shows "MIBELIX", otherwise "eigene".
    /// </summary>
    private void FillGridKats(MibelixKategorien kats)
    {
      int level = 0;
      mKatRow = 0;
      foreach (KategorieDaten kd in kats.Items)
      {
        if (Mibelix.Banco.Grids.Global.gKatModus == MibelixGridBase.eKategorieModus.Verwaltung)
        {
          if (kd.ID < 1)
          {
            continue;
          }
        }

        mTable.Rows.Add(mTable.NewRow());
        // One entry is added per row so lstOutlineLevel stays as long as mTable; SetOutlineLevel
        // then sets the real value.
        lstOutlineLevel.Add(0);
        mTable.Rows[mKatRow][0] = kd.Name;
        if (kd.Name == "(Keine)" || kd.Name == "(Umbuchung)" || kd.Name=="(alle)")
          mTable.Rows[mKatRow][1] = "";
        else
          mTable.Rows[mKatRow][1] = kd.Einnahme ? "Einnahme" : "Ausgabe";
        mTable.Rows[mKatRow][2] = kd.Stand > 0 ? "MIBELIX" : "eigene";
        SetRowData(mKatRow, kd.ID);
        SetOutlineLevel(mKatRow, 0);
        
        // A leaf advances mKatRow itself, and AddChildren leaves it on the next free row. Example:
        // a parent at row 0 with two leaf children puts the children at rows 1 and 2, and the next
        // top-level entry goes to row 3.
        if (kd.Childs.Count > 0)
          AddChildren(kd.Childs, mKatRow, level);
        else
          mKatRow++;
      }

      SetItemSource(false);

      // Management mode opens every top-level category that has children, together with its child
      // rows.
      if(Mibelix.Banco.Grids.Global.gKatModus == MibelixGridBase.eKategorieModus.Verwaltung)
      { 
      GridDef gridDef = (GridDef)aGrid.DataContext;
      foreach (RowDef rd in gridDef.Display)
      {
        if (rd.Children.Count > 0)
        {
          rd.IsExpanded = true;
          ExpandChildren (rd);
        }
      }
      }
    }

    /// <summary>
    /// Moves past the parent row first, then writes each child one level deeper. level is a
    /// parameter, so all siblings share the same depth.
    /// </summary>
    private int AddChildren(List<KategorieDaten> cKats, int row, int level)
    {
      mKatRow++;
      level++;
      foreach (KategorieDaten kd in cKats)
      {
        mTable.Rows.Add(mTable.NewRow());
        lstOutlineLevel.Add(0);
        mTable.Rows[mKatRow][0] = kd.Name;
        mTable.Rows[mKatRow][1] = kd.Einnahme ? "Einnahme" : "Ausgabe";
        mTable.Rows[mKatRow][2] = kd.Stand > 0 ? "MIBELIX" : "eigene";
        
        SetRowData(mKatRow, kd.ID);
        SetOutlineLevel(mKatRow, level);

        if (kd.Childs.Count > 0)
          AddChildren(kd.Childs, mKatRow, level);
        else
          mKatRow++;
      }
      return mKatRow;
    }

    /// <summary>
    /// The column layout is saved each time the control is unloaded.
    /// </summary>
    private void MibelixGridBase_Unloaded(object sender, RoutedEventArgs e)
    {
      SaveColumns();
    }

    private void MibelixGridBase_KeyDown(object sender, KeyEventArgs e)
    {

    }

    /// <summary>
    /// Acts only when the grid has more than one item. It finds the selected row by reference,
    /// flips its IsSelected and reports the new state to GridChecked.
    /// </summary>
    private void DoCheckBoxEvent()
    {
      if (aGrid.Items.Count > 1)
      {
        RowDef rd = aGrid.SelectedItem as RowDef;
        if (rd != null)
        {
          foreach (RowDef r in mGridDef.Display)
          {
            if (r == rd)
            {
              r.IsSelected = !r.IsSelected;
              break;
            }
          }
          GridCheckBoxEventHandler GridClickEvent = GridChecked;
          if (GridClickEvent != null)
          {
            GridClickEvent(mRow, mCHKCol, mID, rd.IsSelected);
          }
        }
      }
    }

    private void aGrid_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // The shared key handling runs first; if it consumes the key, no hotkey is processed.
      if(DoPreviewKeyDown(sender,e))
      {
        e.Handled=true;
        return;
      }

      if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
      {
        switch (e.Key)
        {
          // Ctrl+G on the start turnover view notifies the host first and then toggles the read
          // state.
          case Key.G:
            if (mModus == MibelixGridBase.eModus.Start_Umsatz)
            {
              if (GridHotKey != null) GridHotKey("G");
              ToggleRead();
            }
            break;
          default:
            break;
        }
      }
    }

    /// <summary>
    /// Sets IsBold to 0 on selected rows whose value is above 0. Account statements are then
    /// refreshed, and focus goes back to the grid so keyboard use continues.
    /// </summary>
    public void ToggleRead()
    {

      if (aGrid.SelectedItems.Count == 0)
      {
        foreach (RowDef rd in aGrid.Items)
          rd.IsBold = rd.IsBold;
      }
      else
      {
        foreach (RowDef rd in aGrid.SelectedItems)
        {
          if (rd.IsBold > 0)
            rd.IsBold = 0;
        }
      }
      if (mModus == MibelixGridBase.eModus.Kontoauszug)
        RefreshHGrid();

      aGrid.Focus();
    }

    /// <summary>
    /// Budget grids give the last row the header brush once, at the moment its container loads. The
    /// flag blocks repeats until the next Init.
    /// </summary>
    private void aGrid_LoadingRow(object sender, DataGridRowEventArgs e)
    {
      if (mbBudget)
      {
        if (IsBudgetRowColorChanged)
          return;

        if (e.Row.GetIndex() == aGrid.Items.Count - 1)
        {
          RowDef rd = e.Row.Item as RowDef;
          if (rd != null)
          {
            DataGridRow dg = aGrid.ItemContainerGenerator.ContainerFromIndex(aGrid.Items.Count - 1) as DataGridRow;
            if (dg != null)
            {
              dg.Background = Mibelix.Banco.Grids.Global.grdCustom.Tabellenkopf;
              IsBudgetRowColorChanged = true;
            }
          }
        }
      }
    }


    #endregion

  }
}
