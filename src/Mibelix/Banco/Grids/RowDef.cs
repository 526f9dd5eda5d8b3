/*
 * Describes one row of the grid tree: its cells, child rows, parent link, depth and display flags.
 * Changes to selection, expansion and bold state are announced through static events. These events
 * are shared by every RowDef and every subscriber, so one grid's row change reaches each
 * subscribed handler. The IsExpanded setter turns expand and collapse requests into those events,
 * and GridDef reacts by changing the IsVisible of the children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mibelix.Banco.Grids {
	public class RowDef {
		int _rowNumber;
		int _Einnahme;
		bool _RowColor;
		bool _IsSelected;
		int _ID;
		string _CellImage;
		bool _IsMerged;
		string _mergedtext;
		int _MergeIndex;
		bool _ShowImage;
		bool _ShowMP;
		bool _ShowEmpty;
		int _IsBold;
		ObservableCollection<clsCell> _cells;
		bool? _isExpanded;
		List<RowDef> _children;
		RowDef _parent;
		int _level;
		bool _isVisible;

		public RowDef() {
			_cells = new ObservableCollection<clsCell>();
			_children = new List<RowDef>();
		}

		public RowDef(RowDef parent)
			: this() {
			Parent = parent;
		}

		/// <summary>
		/// These events are static, so each handler receives events from rows of every grid.
		/// </summary>
		public static event Action<RowDef> RowExpanding;
		public static event Action<RowDef> RowCollapsing;
		public static event Action<RowDef> RowSelected;
		public static event Action<RowDef> RowChanged;


		/// <summary>
		/// True when no handler is attached to RowExpanding.
		/// </summary>
		public static bool AddEvents() { return RowExpanding == null; }

		public int RowNumber {
			get { return _rowNumber; }
			set { _rowNumber = value; }
		}

		public int MergeIndex {
			get { return _MergeIndex; }
			set { _MergeIndex = value; }
		}

		public bool IsMerged {
			get { return _IsMerged; }
			set { _IsMerged = value; }
		}

		public string MergedText {
			get { return _mergedtext; }
			set { _mergedtext = value; }
		}

		public int IsBold {
			get { return _IsBold; }
			set {
				_IsBold = value;
				// Raises RowChanged on every assignment, even when the value is unchanged.
				if (RowChanged != null) RowChanged(this);
			}
		}

		public int Einnahme {
			get { return _Einnahme; }
			set { _Einnahme = value; }
		}

		public bool RowColor {
			get { return _RowColor; }
			set { _RowColor = value; }
		}

		public bool IsSelected {
			get { return _IsSelected; }
			set {
				if (_IsSelected != value) {
					_IsSelected = value;
					// Raised only when the value actually changes, so setting the same value again
					// does not cascade.
					if (RowSelected != null) RowSelected(this);
				}
			}
		}

		public int ID {
			get { return _ID; }
			set { _ID = value; }
		}

		public string CellImage {
			get { return _CellImage; }
			set { _CellImage = value; }
		}

		public bool ShowImage {
			get { return _ShowImage; }
			set { _ShowImage = value; }
		}

		public bool ShowMP {
			get { return _ShowMP; }
			set { _ShowMP = value; }
		}

		public bool ShowEmpty {
			get { return _ShowEmpty; }
			set { _ShowEmpty = value; }
		}

		/// <summary>
		/// Raises RowSelected without changing IsSelected, which re-applies the current selection
		/// to the children.
		/// </summary>
		public void AfterSelect() {
			if (RowSelected != null) RowSelected(this);
		}

		public ObservableCollection<clsCell> Cells {
			get { return _cells; }
			internal set { _cells = value; }
		}

		public void CellChanged() {
			if (RowChanged != null) RowChanged(this);
		}

		public bool? IsExpanded {
			get { return _isExpanded; }
			set {
				// When Global.gbExpandGrid is false, every assignment is ignored and no event is
				// raised.
				if (!Global.gbExpandGrid) return;
				if (Children.Count == 0) {
					// A row without children always reads null, so such a row never raises an
					// expand or collapse event.
					_isExpanded = null;
				} else {
					if (_isExpanded != value) {
						_isExpanded = value;
						if (_isExpanded == true) {
							if (RowExpanding != null) RowExpanding(this);
						} else if (_isExpanded == false) {
							if (RowCollapsing != null) RowCollapsing(this);
						}
					}
				}
			}
		}

		public List<RowDef> Children {
			get { return _children; }
			set { _children = value; }
		}

		public RowDef Parent {
			get { return _parent; }
			set {
				_parent = value;
				// The level is computed once, when the parent is assigned: a later change to the
				// parent's Level is not copied down, and assigning null leaves the current level
				// as it is.
				if (_parent != null) _level = _parent.Level + 1;
			}
		}

		public int Level {
			get { return _level; }
			set { _level = value; }
		}

		public bool IsVisible {
			get { return _isVisible; }
			set { _isVisible = value; }
		}

	}
}
