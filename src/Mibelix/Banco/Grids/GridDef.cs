/*
 * Builds a tree of display rows for a hierarchical WPF data grid and flattens it into the list of
 * rows currently shown. Rows come from a DataTable with a parallel list of outline levels, from an
 * AuswData table, or from a category list. Deeper levels become children of the row above them.
 * Expand, collapse and select changes arrive through RowDef's static events. Each handler updates
 * the visibility, selection or budget-sum flags of the affected rows and raises
 * PropertyChanged("Display"), so the bound grid re-reads the visible rows. In budget mode, a
 * collapsed parent row shows the totals of its subtree instead of its own values.
 */
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace Mibelix.Banco.Grids {

	public class GridDef : INotifyPropertyChanged {
		AuswData _ausw;
		DataTable _dt;
		MibelixKategorien _Kats;
		/// <summary>
		/// Holds only the top-level rows; deeper rows live in each RowDef's Children list.
		/// </summary>
		ObservableCollection<RowDef> _source;
		List<ColumnDef> _columns;
		/// <summary>
		/// One outline level per data row, read with the same row index as the table, so it must
		/// have at least as many entries as the table has rows.
		/// </summary>
		List<int> _outline = new List<int>();
		/// <summary>
		/// Parallel lists: a row number found at position i in _mergedrows takes its merged text
		/// from _mergedtext[i].
		/// </summary>
		List<int> _mergedrows = new List<int>();
		List<string> _mergedtext = new List<string>();
		List<int> _boldrows = new List<int>();
		public Brush TextFarbe { get; set; }
		public Brush ZeileGerade { get; set; }
		public Brush ZeileUngerade { get; set; }
		public Brush Hintergrund { get; set; }
		public Brush SumRowBackground { get; set; }
		public Brush TabellenHorizontalLinie { get; set; }
		public Brush TabellenVertikalLinie { get; set; }
		public DataGridGridLinesVisibility GridLines { get; set; }
		public int FontSize { get; set; }

		int _rowNumber = 0;
		bool _bUmsGrid = false;
		bool _bExpanded = false;
		bool _bShowImage = false;
		bool _bShowMP = true;
		bool _bShowEmpty = false;
		bool _bRechnungen = false;
		bool _bBudget = false;
		/// <summary>
		/// Index of the DataTable column named "+" in invoice mode, or -1 when there is none or
		/// invoice mode is off.
		/// </summary>
		int _mCheckColumn = -1;

		public GridDef(MibelixKategorien mKat) {
			_Kats=mKat;
			Init();
			LoadKategorien();
		}

		public GridDef(DataTable dt, List<int> outline) {
			_dt = dt;
			_outline= outline;
			Init();
			LoadDataFromDataTable();
		}

		/// <summary>
		/// Showing images switches the MP display off, and bKategorie is passed to each row as
		/// ShowEmpty.
		/// </summary>
		public GridDef(DataTable dt, List<int> outline, bool bUmsGrid, bool bShowImage = false, bool bExpanded=false, bool bKategorie = false) {
			_bUmsGrid = bUmsGrid;
			_bExpanded = bExpanded;
			_bShowImage = bShowImage;
			_bShowMP = !bShowImage;
			_bShowEmpty = bKategorie;
			_dt = dt;
			_outline = outline;
			Init();
			LoadDataFromDataTable();
		}

		public GridDef(DataTable dt, List<int> outline, bool bUmsGrid,List<int> MergedRows,List<string> MergedText,List<int> BoldRows,  bool bShowImage = false, bool bExpanded = false, bool bKategorie = false, bool bRechnungen = false) {
			_bUmsGrid = bUmsGrid;
			_bExpanded = bExpanded;
			_bShowImage = bShowImage;
			_bShowMP = !bShowImage;
			_bShowEmpty = bKategorie;
			// Must be set before Init, because Init only looks for the "+" column when this flag
			// is already true.
			_bRechnungen = bRechnungen;
			_dt = dt;
			_outline = outline;
			_mergedrows = MergedRows;
			_mergedtext = MergedText;
			_boldrows = BoldRows;

			Init();
			LoadDataFromDataTable();
		}

		int _MergeIndex = 0;

		/// <summary>
		/// True once at least two top-level rows were marked as merged, since _MergeIndex counts
		/// merged top-level rows.
		/// </summary>
		public bool isMerged { get { return _MergeIndex > 1; } }

		public GridDef(DataTable dt, List<int> outline, List<int> MergedRows, List<string> MergedText, List<int> BoldRows, bool bExpanded = false) {
			_bExpanded = bExpanded;
			_dt = dt;
			_outline = outline;
			_mergedrows = MergedRows;
			_mergedtext = MergedText;
			_boldrows = BoldRows;
			_bBudget = true;
			Init();
			LoadBudgetDataFromDataTable();
		}

		public GridDef(AuswData ausw) {
			_ausw = ausw;
			// Outline levels are taken from the AuswData rows themselves, so _outline[i] belongs
			// to cData.Rows[i].
			_dt = ausw.cData.GetData(1);
			_outline = ausw.cData.Rows.Select(r => r.Outlinelevel).ToList();
			Init();
			LoadData();
		}

		void Init() {
			_columns = new List<ColumnDef>();
			_source = new ObservableCollection<RowDef>();
			_rowNumber = 0;
			// These events are static, so every GridDef created subscribes and receives events
			// raised by any RowDef until RemoveEvents detaches it.
			RowDef.RowExpanding += RowDef_RowExpanding;
			RowDef.RowCollapsing += RowDef_RowCollapsing;
			RowDef.RowSelected += RowDef_RowSelected;
			RowDef.RowChanged += RowDef_RowChanged;
			// In invoice mode the "+" column is turned into each row's selection state instead of
			// a cell.
			if (_bRechnungen) {
				for (int i = 0; i < _dt.Columns.Count; i++) {
					if (_dt.Columns[i].ColumnName == "+") {
						_mCheckColumn = i;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Detaches this grid from the static RowDef events once its grid shows a new GridDef, or
		/// the static events keep it alive and let it handle the rows of every later grid.
		/// </summary>
		public void RemoveEvents() {
			RowDef.RowExpanding -= RowDef_RowExpanding;
			RowDef.RowCollapsing -= RowDef_RowCollapsing;
			RowDef.RowSelected -= RowDef_RowSelected;
			RowDef.RowChanged -= RowDef_RowChanged;
		}

		/// <summary>
		/// Shows the direct children of the expanded row; in budget mode the row also goes back to
		/// showing its own values instead of the subtree totals.
		/// </summary>
		void RowDef_RowExpanding(RowDef row) {
			if (_bBudget) {
				foreach (clsCell cell in row.Cells) {
					cell.isBudgetSum = false;
				}
			}
			foreach (RowDef r in row.Children)
				r.IsVisible = true;
			OnPropertyChanged("Display");
		}

		/// <summary>
		/// Hides the direct children of the collapsed row; in budget mode its cells switch to the
		/// totals written by WriteBudgetSums.
		/// </summary>
		void RowDef_RowCollapsing(RowDef row) {
			if (_bBudget) {
				foreach (clsCell cell in row.Cells) {
					cell.isBudgetSum = true;
				}
			}
			foreach (RowDef r in row.Children) {
				// When the call comes from the IsExpanded setter, the row already reads false, so
				// deeper rows keep their own visibility; Display still omits them because
				// IterateTree stops at the first invisible row.
				if(row.IsExpanded!=null && row.IsExpanded.Value)
					RowDef_RowCollapsing(r);
				r.IsVisible = false;
			}
			OnPropertyChanged("Display");
		}

		/// <summary>
		/// Copies the row's selection to its direct children; each child whose value changes raises
		/// RowSelected again, so the selection cascades down the whole subtree.
		/// </summary>
		void RowDef_RowSelected(RowDef row) {
			foreach (RowDef r in row.Children)
				r.IsSelected = row.IsSelected;
			OnPropertyChanged("Display");
		}

		public void RowDef_RowChanged(RowDef row) {
			OnPropertyChanged("Display");
		}

		#region data loading
		void LoadData() {
			for (Int32 col = 0; col < _dt.Columns.Count; col++) {
				_columns.Add(new ColumnDef { Title = _dt.Columns[col].ColumnName });
			}
			LoadData(_source, null);
			foreach (RowDef row in _source) {
				if (row.Parent == null) row.IsVisible = true;
			}
		}

		int LoadData(IList<RowDef> srce, RowDef parent) {
			Int32 nrows = _ausw.cData.Rows.Count;
			Int32 lvl = 0;
			Int32 childrows = 0;
			AuswDataRow dr;
			// Starts at row 1, so cData.Rows[0] never becomes a grid row; the method returns the
			// full row count, not the number of rows added.
			for (Int32 row = 1; row < _ausw.cData.Rows.Count; row++) {
				dr = _ausw.cData.Rows[row];
				lvl = _outline[row];
				RowDef rd = new RowDef();
				rd.RowNumber = _rowNumber++;
				rd.IsVisible = false;
				for (int col = 0; col < _dt.Columns.Count; col++) {
					rd.Cells.Add(new clsCell(dr.Cells[col].Data));
				}
				childrows = AddChildren(rd.Children, row, lvl);
				if (childrows > 0) {
					// Skips the rows that AddChildren has already consumed as descendants of this
					// row.
					row += childrows;
					rd.IsExpanded = _bExpanded;
				}
				srce.Add(rd);
			}
			return nrows;
		}

		/// <summary>
		/// Consumes the rows after rowStart for as long as their level is deeper than level, and
		/// returns the number of descendants consumed, not only direct children. Example, with
		/// levels [0,1,2,1,0] and rowStart 0: row 1 takes row 2 as its child (1 descendant), row 3
		/// is a second child, and row 4 ends the loop, so the call returns 3.
		/// </summary>
		int AddChildren(IList<RowDef> srce, Int32 rowStart, Int32 level) {
			Int32 lvl = 0;
			Int32 children = 0;
			Int32 childs = 0;
			AuswDataRow dr;
			for (Int32 row = rowStart + 1; row < _ausw.cData.Rows.Count; row++) {
				dr = _ausw.cData.Rows[row];
				lvl = _outline[row];
				if (lvl > level) {
					RowDef rd = new RowDef();
					rd.RowNumber = _rowNumber++;
					rd.IsVisible = false;
					for (int col = 0; col < _dt.Columns.Count; col++) {
						rd.Cells.Add(new clsCell(dr.Cells[col].Data));
					}
					children++;
					childs = AddChildren(rd.Children, row, lvl);
					if (childs > 0) {
						row += childs;
						children += childs;
						rd.IsExpanded = _bExpanded;
					}
					srce.Add(rd);
				} else {
					break;
				}
			}
			return children;
		}

		void LoadDataFromDataTable() {
			for (Int32 col = 0; col < _dt.Columns.Count; col++) {
				_columns.Add(new ColumnDef { Title = _dt.Columns[col].ColumnName });
			}
			LoadDataFromDataTable(_source, null);
			foreach (RowDef row in _source) {
				// Only top-level rows start out visible; child visibility is left to the expand
				// and collapse handlers.
				row.IsVisible = (row.Parent == null);
			}
		}

		/// <summary>
		/// Rows are built depth-first in table order, so each RowNumber equals its DataTable row
		/// index. That is why the merged, bold and image lists can be looked up by RowNumber.
		/// Top-level rows alternate RowColor, and children take their top-level row's color.
		/// </summary>
		int LoadDataFromDataTable(IList<RowDef> srce, RowDef parent) {
			
			Int32 nrows = _dt.Rows.Count;
			Int32 lvl = 0;
			Int32 childrows = 0;
			bool bcolor1 = true;
			int nKat = 0;

			
			for (Int32 row = 0; row < nrows; row++) {
			
				lvl = _outline[row];
				RowDef rd = new RowDef();
				rd.RowColor = bcolor1;
				rd.RowNumber = _rowNumber++;
				if (_mergedrows.IndexOf(rd.RowNumber) > -1) {
					rd.IsMerged = true;
					rd.MergedText = _mergedtext[_mergedrows.IndexOf(rd.RowNumber)];
					// Post-increment: the first merged top-level row gets MergeIndex 0 and the
					// second gets 1. Non-merged top-level rows keep 0.
					rd.MergeIndex = _MergeIndex++;
				}
				if (_boldrows.IndexOf(rd.RowNumber) > -1) rd.IsBold = 1;
				rd.Parent = parent;
				rd.ShowImage = _bShowImage;
				rd.ShowMP = _bShowMP;
				rd.ShowEmpty = _bShowEmpty;
				// Global.gCellImages is indexed by RowNumber; rows beyond its end get no image.
				if (Global.gCellImages.Count > rd.RowNumber) rd.CellImage = Global.gCellImages[rd.RowNumber];

				var cells = new ObservableCollection<clsCell>();
				for (int col = 0; col < _dt.Columns.Count; col++) {
					if (_bRechnungen) {
						if (col != _mCheckColumn)
							cells.Add(new clsCell(_dt.Rows[row][col].ToString()));
						else
							rd.IsSelected = (_dt.Rows[row][col].ToString().ToUpper() == "TRUE");
					} else cells.Add(new clsCell(_dt.Rows[row][col].ToString()));
				}
				// Column 1 classifies the row: "Einnahme" gives 1, "Ausgabe" gives 2, and anything
				// else gives 0. The table therefore needs at least two columns.
				switch (_dt.Rows[row][1].ToString()) {
					case "Einnahme":
						rd.Einnahme = 1; break;
					case "Ausgabe":
						rd.Einnahme = 2; break;
					default:
						rd.Einnahme = 0; break;
				}
				if (_bUmsGrid) {
					// The last column holds an integer ID; text that does not parse yields 0,
					// because TryParse sets its out value to 0 on failure.
					int.TryParse(_dt.Rows[row][_dt.Columns.Count -1].ToString(), out nKat);
					rd.ID = nKat;
				}
				rd.Cells = cells;
				childrows = AddChildrenFromDataTable(rd.Children, row, lvl, rd, bcolor1);
				if (childrows > 0) {
					row += childrows;
					// The children already exist at this point, so the IsExpanded setter can raise
					// RowExpanding or RowCollapsing (when Global.gbExpandGrid allows it). This can
					// show the children during loading.
					rd.IsExpanded = _bExpanded;
				}
				srce.Add(rd);
				bcolor1 = !bcolor1;
			}
			return nrows;
		}

		/// <summary>
		/// Same walk as AddChildren, but child rows get a parent link, their top-level row's color
		/// and that row's MergeIndex. Like AddChildren, it returns the count of all descendants
		/// consumed.
		/// </summary>
		int AddChildrenFromDataTable(IList<RowDef> srce, Int32 rowStart, Int32 level, RowDef parent, bool bColor) {
			Int32 lvl = 0;
			Int32 children = 0;
			Int32 childs = 0;
			int nKat = 0;
			for (Int32 row = rowStart + 1; row < _dt.Rows.Count; row++) {
				lvl = _outline[row];
				if (lvl > level) {
					RowDef rd = new RowDef(parent) {
						IsVisible = false,
						Cells = new ObservableCollection<clsCell>()
					};
					rd.RowColor = bColor;
					rd.RowNumber = _rowNumber++;
					rd.IsVisible = false;
					rd.ShowImage = _bShowImage;
					rd.ShowMP = _bShowMP;
					rd.ShowEmpty = _bShowEmpty;
					if (_mergedrows.IndexOf(rd.RowNumber) > -1) {
						rd.IsMerged = true;
						rd.MergedText = _mergedtext[_mergedrows.IndexOf(rd.RowNumber)];
					}
					// Children always take the parent's MergeIndex, even when they are merged rows
					// themselves.
					rd.MergeIndex = parent.MergeIndex;
					if (_boldrows.IndexOf(rd.RowNumber) > -1) rd.IsBold = 1;
					children++;
					var cells = new ObservableCollection<clsCell>();
					for (int col = 0; col < _dt.Columns.Count; col++) {
						if (_bRechnungen) {
							if (col != _mCheckColumn)
								cells.Add(new clsCell(_dt.Rows[row][col].ToString()));
							else
								rd.IsSelected = (_dt.Rows[row][col].ToString().ToUpper() == "TRUE");
						} else
							cells.Add(new clsCell(_dt.Rows[row][col].ToString()));
					}
					switch (_dt.Rows[row][1].ToString()) {
						case "Einnahme":
							rd.Einnahme = 1; break;
						case "Ausgabe":
							rd.Einnahme = 2; break;
						default:
							rd.Einnahme = 0; break;
					}
					if (_bUmsGrid) {
						int.TryParse(_dt.Rows[row][_dt.Columns.Count-1].ToString(), out nKat);
						rd.ID = nKat;
					}
					rd.Cells = cells;
					childs = AddChildrenFromDataTable(rd.Children, row, lvl, rd, bColor);
					if (childs > 0) {
						row += childs;
						children += childs;
						rd.IsExpanded = _bExpanded;
					}
					srce.Add(rd);
				} else {
					break;
				}
			}
			return children;
		}
		#endregion

		#region data loading Budgets
		void LoadBudgetDataFromDataTable() {
			for (Int32 col = 0; col < _dt.Columns.Count; col++) {
				_columns.Add(new ColumnDef { Title = _dt.Columns[col].ColumnName });
			}
			LoadBudgetDataFromDataTable(_source, null);
			foreach (RowDef row in _source) {
				row.IsVisible = (row.Parent == null);
			}
		}

		/// <summary>
		/// Same row walk as LoadDataFromDataTable, but each cell carries a second value for the
		/// collapsed state. Column 0 shows its own text in both states; the other columns show ""
		/// until WriteBudgetSums fills in the parent's totals.
		/// </summary>
		int LoadBudgetDataFromDataTable(IList<RowDef> srce, RowDef parent) {
			Int32 nrows = _dt.Rows.Count;
			Int32 lvl = 0;
			Int32 childrows = 0;
			bool bcolor1 = true;

			for (Int32 row = 0; row < nrows; row++) {
				lvl = _outline[row];
				RowDef rd = new RowDef();
				rd.RowColor = bcolor1;
				rd.RowNumber = _rowNumber++;
				if (_mergedrows.IndexOf(rd.RowNumber) > -1) {
					rd.IsMerged = true;
					rd.MergedText = _mergedtext[_mergedrows.IndexOf(rd.RowNumber)];
					rd.MergeIndex = _MergeIndex ++;
				}
				if (_boldrows.IndexOf(rd.RowNumber) > -1) rd.IsBold = 1;
				rd.Parent = parent;
				rd.ShowImage = _bShowImage;
				rd.ShowMP = _bShowMP;
				rd.ShowEmpty = _bShowEmpty;
				if (Global.gCellImages.Count > rd.RowNumber) rd.CellImage = Global.gCellImages[rd.RowNumber];

				var cells = new ObservableCollection<clsCell>();
				cells.Add(new clsCell(_dt.Rows[row][0].ToString(), _dt.Rows[row][0].ToString()));
				for (int col = 1; col < _dt.Columns.Count; col++) {
					cells.Add(new clsCell(_dt.Rows[row][col].ToString(),""));
				}

				rd.Cells = cells;

				childrows = AddBudgetChildrenFromDataTable(rd.Children, row, lvl, rd, bcolor1);
				if (childrows > 0) {
					// Must run before row is advanced, because it reads the rows from row up to
					// row + childrows.
					WriteBudgetSums(rd, row, childrows);
					row += childrows;
					// A false value here collapses the row through the static event, which sets
					// isBudgetSum so the row displays its totals.
					rd.IsExpanded = _bExpanded;
				}
				srce.Add(rd);
				bcolor1 = !bcolor1;
			}
			return nrows;
		}

		int AddBudgetChildrenFromDataTable(IList<RowDef> srce, Int32 rowStart, Int32 level, RowDef parent, bool bColor) {
			Int32 lvl = 0;
			Int32 children = 0;
			Int32 childs = 0;
			for (Int32 row = rowStart + 1; row < _dt.Rows.Count; row++) {
				lvl = _outline[row];
				if (lvl > level) {
					RowDef rd = new RowDef(parent) {
						IsVisible = false,
						Cells = new ObservableCollection<clsCell>()
					};
					rd.RowColor = bColor;
					rd.RowNumber = _rowNumber++;
					rd.IsVisible = false;
					rd.ShowImage = _bShowImage;
					rd.ShowMP = _bShowMP;
					rd.ShowEmpty = _bShowEmpty;
					if (_mergedrows.IndexOf(rd.RowNumber) > -1) {
						rd.IsMerged = true;
						rd.MergedText = _mergedtext[_mergedrows.IndexOf(rd.RowNumber)];
					}
					rd.MergeIndex = parent.MergeIndex;
					if (_boldrows.IndexOf(rd.RowNumber) > -1) rd.IsBold = 1;
					children++;
					var cells = new ObservableCollection<clsCell>();
					cells.Add(new clsCell(_dt.Rows[row][0].ToString(), _dt.Rows[row][0].ToString()));
					for (int col = 1; col < _dt.Columns.Count; col++) {
						cells.Add(new clsCell(_dt.Rows[row][col].ToString(), ""));
					}
					switch (_dt.Rows[row][1].ToString()) {
						case "Einnahme":
							rd.Einnahme = 1; break;
						case "Ausgabe":
							rd.Einnahme = 2; break;
						default:
							rd.Einnahme = 0; break;
					}


					rd.Cells = cells;
					childs = AddBudgetChildrenFromDataTable(rd.Children, row, lvl, rd, bColor);
					if (childs > 0) {
						WriteBudgetSums(rd, row, childs);

						row += childs;
						children += childs;
						rd.IsExpanded = _bExpanded;
					}
					srce.Add(rd);
				} else {
					break;
				}
			}
			return children;
		}

		/// <summary>
		/// Sums each column over the parent row and all its descendants, which are the rows
		/// rowStart to rowStart + rows inclusive. For example, a parent holding 0 with children 10
		/// and 20 gives rows = 2, end = rowStart + 3, and a stored total of 30. Values of
		/// intermediate parent rows are added from the table as they are, not from their own
		/// totals.
		/// </summary>
		void WriteBudgetSums(RowDef rd, int rowStart, int rows) {
			double dBetrag = 0;
			int end = rowStart + rows + 1;

			var cells = rd.Cells;
			int start = 1;
			// When column 1 is "Turnus", columns 1 to 8 are left without totals.
			if (_dt.Columns[1].ToString() == "Turnus")
				start = 9;
			for (int col = start; col < _dt.Columns.Count; col++) {
				dBetrag = 0;
				for (int row = rowStart; row < end; row++) {
					dBetrag += MibelixProcs.BetragWert(_dt.Rows[row][col].ToString());
				}
				cells[col].budgetCell = MibelixProcs.Betrag2String(dBetrag);
			}

		}
		#endregion

		#region data loading Kategorien
		/// <summary>
		/// Replaces the column list that Init created, using three fixed titles for name, income or
		/// expense, and subtext.
		/// </summary>
		void LoadKategorien() {
			_columns = new List<ColumnDef>() {
				new ColumnDef() { Title = "Cells[1]" },
				new ColumnDef() { Title = "Cells[2]" },
				new ColumnDef() { Title = "Cells[3]" },
			};

			int n = _Kats.Items.Count;
			LoadKategorien(_source, null);
			foreach (RowDef row in _source) {
				row.IsVisible = (row.Parent == null);
			}
		}

		/// <summary>
		/// Walks the category tree recursively and returns how many rows it built. These rows get
		/// no RowNumber and no IsExpanded value, so the IsExpanded getter keeps returning null for
		/// them.
		/// </summary>
		int LoadKategorien(IList<RowDef> srce, RowDef parent) {
			int nKats = 0;
			foreach (KategorieDaten d in _Kats.Items) {
				RowDef rd = new RowDef();
				rd.Parent = parent;
				var cells = new ObservableCollection<clsCell>();
				cells.Add(new clsCell(d.Name));
				cells.Add(new clsCell(d.Einnahme ? "Einnahmen" : "Ausgaben"));
				cells.Add(new clsCell(d.SubText));
				rd.Einnahme = d.Einnahme ? 1 : 2;
				rd.Cells = cells;

				nKats += 1;
				if (d.Childs.Count > 0) {
					nKats += LoadChildKategorien(rd.Children, d.Childs, rd);
				}
				srce.Add(rd);
			}
			return nKats;
		}

		int LoadChildKategorien(IList<RowDef> srce, List<KategorieDaten> children, RowDef parent) {
			int nKats = 0;
			foreach (KategorieDaten d in children) {
				RowDef rd = new RowDef();
				rd.Parent = parent;
				var cells = new ObservableCollection<clsCell>();
				cells.Add(new clsCell(d.Name));
				cells.Add(new clsCell(d.Einnahme ? "Einnahmen" : "Ausgaben"));
				cells.Add(new clsCell(d.SubText));
				rd.Einnahme = d.Einnahme ? 1 : 2;
				rd.Cells = cells;

				nKats += 1;
				if (d.Childs.Count > 0) {
					nKats += LoadChildKategorien(rd.Children, d.Childs, rd);
				}
				srce.Add(rd);
			}
			return nKats;
		}

		#endregion

		/// <summary>
		/// The sort replaces this collection with a new instance, so code holding an earlier
		/// reference sees rows in the old order.
		/// </summary>
		public ObservableCollection<RowDef> Source {
			get { return _source; }
			set { _source = value; }
		}

		public List<ColumnDef> Columns {
			get { return _columns; }
			private set { _columns = value; }
		}

		/// <summary>
		/// Produces a lazy sequence that walks the tree again each time it is enumerated, so it
		/// always reflects current visibility.
		/// </summary>
		public IEnumerable<RowDef> Display {
			get {
				return IterateTree();
			}
		}

		/// <summary>
		/// Top-level rows are always yielded, whatever their IsVisible value; only deeper rows are
		/// filtered.
		/// </summary>
		IEnumerable<RowDef> IterateTree() {
			foreach (RowDef parent in _source) {
				yield return parent;
				foreach (RowDef child in parent.Children) {
					foreach (RowDef r in IterateTree(child))
						yield return r;
				}
			}
		}

		IEnumerable<RowDef> IterateTree(RowDef parent) {
			// An invisible row hides its whole subtree, whatever the descendants' own flags say.
			if (!parent.IsVisible) yield break;
			yield return parent;
			foreach (RowDef child in parent.Children) {
				foreach (RowDef r in IterateTree(child)) {
					yield return r;
				}
			}
		}

		protected virtual void OnPropertyChanged(string prop) {
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(prop));
		}
		public event PropertyChangedEventHandler PropertyChanged;

		

		/// <summary>
		/// Sorts only the top-level rows, so children move together with their parent. The column
		/// name is mapped to a cell index through the fixed list. Unknown names map to index 0, as
		/// does "" (position 0 of the list).
		/// </summary>
		public void SortUms(string sColName, bool bAsc) {
			string[] cols = {"", "","Buchungsdatum" , "Wertstellungsdatum" , "Kategorie" , "Name" , "Verwendungszweck" ,
				"Notiz","Betrag","Soll","Haben","Saldo" ,"Währung","Buchungstext","IBAN","BIC","Primanota","EndToEndID" };
			int cell = Array.IndexOf(cols, sColName);
			if (cell < 0) cell = 0;

			List<RowDef> rd;

			try {
				switch (cell) {
					// Betrag, Soll, Haben and Saldo (indexes 8 to 11) are sorted as numbers,
					// parsed with the current culture.
					case 8:
					case 9:
					case 10:
					case 11:
						if (bAsc)
							rd = _source.OrderBy(x => double.Parse(x.Cells[cell].cell)).ToList();
						else
							rd = _source.OrderByDescending(x => double.Parse(x.Cells[cell].cell)).ToList();
						break;
					default:
						if (bAsc)
							rd = _source.OrderBy(x => x.Cells[cell].cell).ToList();
						else
							rd = _source.OrderByDescending(x => x.Cells[cell].cell).ToList();
						break;
				}
			} catch {
				if (bAsc)
					rd = _source.OrderBy(x => x.Cells[cell].cell).ToList();
				else
					rd = _source.OrderByDescending(x => x.Cells[cell].cell).ToList();
			}
			_source = new ObservableCollection<RowDef>();
			foreach (RowDef r in rd) {
				_source.Add(r);
			}
			 OnPropertyChanged("Display");

		}

	}

	/// <summary>
	/// Holds the value of one cell. When isBudgetSum is set, the cell returns budgetCell instead of
	/// its own text.
	/// </summary>
	public class clsCell {
		string _cell = "";

		public clsCell(string c, string bc) {
			_cell = c;
			this.budgetCell = bc;
		}

		/// <summary>
		/// budgetCell starts equal to the text, so switching to sum mode does not blank a cell that
		/// never got a total.
		/// </summary>
		public clsCell(string c) {
			_cell = c;
			this.budgetCell = c;
		}
		public override string ToString() {
			if(isBudgetSum)
				return budgetCell;
			else
				return this.cell;
		}

		public string cell {
			get { 
				if (isBudgetSum)
					return budgetCell;
				else
					return _cell; 
			}
			// Writes only the own text; while isBudgetSum is true the getter keeps returning
			// budgetCell.
			set { _cell = value; }
		}

		public string budgetCell { get; set; }
		public bool isBudgetSum { get; set; }
	}

}
