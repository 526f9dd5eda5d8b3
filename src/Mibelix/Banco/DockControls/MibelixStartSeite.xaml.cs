/*
 * Builds a start page that arranges dockable items in a WPF grid: top and bottom items span the
 * full width, left items stack in column 0, and right items stack in a nested grid placed in
 * column 2, with a narrow splitter column between. Init loads the layout and attaches the
 * controls, then CreateGrid clears and rebuilds every row, column and splitter from the items'
 * Align, Pos and State. Each row is tagged with its item's key so ToggleState can find and animate
 * it later. The Resize handler stores the left column's share in the settings, and CreateColumns
 * reads it back on the next build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Mibelix.Banco.Option;

namespace Mibelix.Banco.DockControls
{
	public partial class MibelixStartSeite : MibelixDockBase
	{
		/// <summary>
		/// Height of a collapsed row, minimum height of every row, and height of each row splitter,
		/// so a splitter covers the top 35 pixels of its row.
		/// </summary>
		const int MIN_HEIGHT = 35;
		const int SPLIT_SIZE = 6;
		/// <summary>
		/// Minimum width of the two content columns; CreateColumns also uses it as the star total,
		/// so the two columns share 100 parts.
		/// </summary>
		const int COL_MIN = 100;
		const int MARGIN = 3;

		private Grid mDockRight;
		/// <summary>
		/// Row counters filled by CreateGrid; AddRowRight and AddVerticalSplit read them to place
		/// the right grid and the vertical splitter.
		/// </summary>
		private int mRowsTop = 0;
		private int mRowsBottom = 0;
		private int mRowsLeft = 0;

		#region constructor

		public MibelixStartSeite()
		{
			try
			{
				InitializeComponent();

				mDockRight = new Grid();
				Resize += new ResizeEvent(MibelixStartSeite_Resize);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Konstruktor");
			}
		}

		/// <summary>
		/// Stores the left column's percentage, e.g. widths 300 and 700 give 300/1000 = 0.3, saved
		/// as 30.
		/// </summary>
		private void MibelixStartSeite_Resize(MibelixDockItem item)
		{
			if (item != null)
			{
				if (mDock.ColumnDefinitions.Count > 2)
				{
					if (item.Align == DockAlign.Left)
					{
						double procent = mDock.ColumnDefinitions[0].ActualWidth / (mDock.ColumnDefinitions[0].ActualWidth + mDock.ColumnDefinitions[2].ActualWidth);
						int ip = (int)((double)100 * procent);
						Option.MibelixOption.Setting.StartBreiteLinks = ip;
					}
				}
			}
		}

		~MibelixStartSeite()
		{
		}

		#endregion

		#region public methods

		public void Init(StackPanel sp)
		{
			LoadLayout(true);
			SaveControls(sp);
			AddControlsToItems();
			CreateGrid();
			LoadFinished = true;
		}

		#endregion

		#region private

		/// <summary>
		/// Empties both grids so CreateGrid can rebuild from nothing; without this, repeated builds
		/// would stack duplicate rows and children.
		/// </summary>
		private void Clear()
		{
			mDock.Children.Clear();
			mDock.ColumnDefinitions.Clear();
			mDock.RowDefinitions.Clear();

			mDockRight.Children.Clear();
			mDockRight.ColumnDefinitions.Clear();
			mDockRight.RowDefinitions.Clear();
		}
				
		public override void CreateGrid()
		{
			try
			{
				Clear();

				// Stays at one column only when every item is Top or Bottom.
				int columns = 1;

				foreach (MibelixDockItem el in Items)
				{
					if (el.Align != DockAlign.Top && el.Align != DockAlign.Bottom)
					{
						columns = 3;
						break;
					}
				}

				CreateColumns(columns);

				List<MibelixDockItem> sortedItems =
					Items.OrderBy(el => el.Align).ThenBy(el => el.Pos).ToList();

				// Pos is renumbered 1..n over all items, hidden ones included, so AddElement's
				// IsTop/IsBottom tests count hidden items too.
				int iCount = 0;
				int iCols = 0;
				mRowsLeft = 0;
				mRowsTop = 0;
				mRowsBottom = 0;

				foreach (MibelixDockItem el in sortedItems)
				{
					iCount++;
					el.Pos = iCount;

					if (el.State != DockState.Hidden)
					{
						AddRow(el);
						AddElement(el);

						// A right item gets a splitter only after the first visible right item;
						// any other item gets one unless it is first in the sorted list.
						if (el.Align == DockAlign.Right && iCols > 0)
							AddSplitter(el);
						else if(el.Align != DockAlign.Right && iCount > 1)
							AddSplitter(el);

						if(el.Align == DockAlign.Top)
						{
							mRowsTop++;
						}
						else if (el.Align == DockAlign.Left)
						{
							mRowsLeft++;
						}
						else if (el.Align == DockAlign.Right)
						{
							iCols++;
						}
						else
						{
							mRowsBottom++;
						}
					}
				}

				if (columns == 3)
				{
					AddVerticalSplit();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "CreateGrid");
			}
		}

		private void CreateColumns(int Columns)
		{
			// Falls back to 50 when the stored value is outside 3..94; with 30, column 0 gets 30*
			// and column 2 gets 100 - 30 = 70*.
			int iProcent = 50;

			if(Columns > 1)
			{
				int i = Option.MibelixOption.Setting.StartBreiteLinks;
				if (i > 2 && i < 95)
				{
					iProcent = i;					
				}
			}

			for (int i = 0; i < Columns; i++)
			{
				ColumnDefinition cd = new ColumnDefinition();

				// Column 1 is a fixed 8-pixel gap that holds the vertical splitter.
				if (i == 1)
					cd.Width = new GridLength(8);
				else
				{
					cd.MinWidth = COL_MIN;

					cd.Width = new GridLength(iProcent, GridUnitType.Star);
					iProcent = COL_MIN - iProcent;
				}

				mDock.ColumnDefinitions.Add(cd);
			}
		}

		private void AddRow(MibelixDockItem el)
		{
			if (el.Align == DockAlign.Top)
				AddRowLeft(el);
			else if (el.Align == DockAlign.Left)
				AddRowLeft(el);
			else if (el.Align == DockAlign.Right)
				AddRowRight(el);
			else if (el.Align == DockAlign.Bottom)
				AddRowLeft(el);

		}

		private void AddRowLeft(MibelixDockItem el)
		{
			RowDefinition rd = new RowDefinition();
			if (el.State == DockState.Open)
				rd.Height = new GridLength(el.ElementHeight, GridUnitType.Star);
			else
				rd.Height = new GridLength(MIN_HEIGHT);

			rd.MinHeight = MIN_HEIGHT;

			mDock.RowDefinitions.Add(rd);
		}

		/// <summary>
		/// The first right item creates the nested grid, placed at the current top-row count and
		/// spanning the left rows counted so far; if there are none yet, one main row is added
		/// first so the span is not empty.
		/// </summary>
		private void AddRowRight(MibelixDockItem el)
		{
			if (mDockRight.RowDefinitions.Count == 0)
			{
				if(mRowsLeft == 0)
				{
					AddRowLeft(el);
					mRowsLeft++;
				}

				Grid.SetRow(mDockRight, mRowsTop);
				Grid.SetColumn(mDockRight, 2);
				Grid.SetRowSpan(mDockRight, mRowsLeft);
				mDock.Children.Add(mDockRight);
			}

			RowDefinition rd = new RowDefinition();
			if (el.State == DockState.Open)
				rd.Height = new GridLength(el.ElementHeight, GridUnitType.Star);
			else
				rd.Height = new GridLength(MIN_HEIGHT);

			rd.MinHeight = MIN_HEIGHT;

			mDockRight.RowDefinitions.Add(rd);
		}

		/// <summary>
		/// Uses the last row definition of the target grid, so AddRow must run first; the row's Tag
		/// gets the key that GetRowDefFromKey searches for.
		/// </summary>
		private void AddElement(MibelixDockItem el)
		{
            try
            {
				var target = mDock;

				if (el.Align == DockAlign.Right)
					target = mDockRight;

				Grid.SetRow(el, target.RowDefinitions.Count - 1);

				el.IsOpen = el.State == DockState.Open;

				el.IsTop = el.Pos == 1;
				el.IsBottom = el.Pos == this.Items.Count;

				Grid.SetColumn(el, 0);
				target.Children.Add(el);
				target.RowDefinitions[target.RowDefinitions.Count - 1].Tag = el.Key;

				if(el.Align == DockAlign.Top || el.Align == DockAlign.Bottom)
					Grid.SetColumnSpan(el, 3);
				else
					Grid.SetColumnSpan(el, 1);
			}
			catch (Exception ex)
            {
				MessageBox.Show(ex.Message, "MibelixStartSeite_AddElement");
			}
		}

		private void AddSplitter(MibelixDockItem el)
		{
			var target = mDock;

			if (el.Align == DockAlign.Right)
				target = mDockRight;

			GridSplitter gs = new GridSplitter();

			gs.ResizeDirection = GridResizeDirection.Rows;
			
			// Resizes the row above against this row, so dragging the top edge of an item changes
			// the boundary between the two.
			gs.ResizeBehavior = GridResizeBehavior.PreviousAndCurrent;
			gs.Height = MIN_HEIGHT;
			gs.VerticalAlignment = VerticalAlignment.Top;	
			gs.HorizontalAlignment = HorizontalAlignment.Stretch;
			gs.Margin = new Thickness(20, 0, 50, 0);
			gs.Background = Brushes.Transparent;

			Grid.SetRow(gs, target.RowDefinitions.Count - 1);

			if (el.Align == DockAlign.Right)
				Grid.SetColumn(gs, 3);

			if(el.Align == DockAlign.Top || el.Align == DockAlign.Bottom)
				Grid.SetColumnSpan(gs, 3);

			target.Children.Add(gs);
		}

		private void AddVerticalSplit()
		{
			GridSplitter gs = new GridSplitter();
			gs.ResizeDirection = GridResizeDirection.Columns;
			gs.ResizeBehavior = GridResizeBehavior.PreviousAndNext;
			gs.Width = SPLIT_SIZE;
			gs.VerticalAlignment = VerticalAlignment.Stretch;
			gs.HorizontalAlignment = HorizontalAlignment.Center;
			gs.Background = Brushes.Transparent;
			gs.ShowsPreview = true;

			// Spans only the left rows below the top items, so the splitter does not cut through
			// full-width top or bottom rows.
			Grid.SetRow(gs, mRowsTop);
			Grid.SetColumn(gs, 1);

			if (mRowsLeft > 0)
				Grid.SetRowSpan(gs, mRowsLeft);

			mDock.Children.Add(gs);
		}

		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			mDock.Width = e.NewSize.Width;
			mDock.Height = e.NewSize.Height;
		}

		/// <summary>
		/// Closing animates from the current height down to this control's MinHeight; opening
		/// animates to ElementHeight in pixels, so a toggled row no longer uses star sizing.
		/// </summary>
		public override void ToggleState(MibelixDockItem dock)
		{
			GridLengthAnimation gla = new GridLengthAnimation();

			if (dock.State == DockState.Open)
			{
				dock.State = DockState.Closed;
				gla.From = new GridLength(dock.ActualHeight);
				gla.To = new GridLength(MinHeight);
			}
			else
			{
				dock.State = DockState.Open;
				gla.From = new GridLength(MinHeight);
				gla.To = new GridLength(dock.ElementHeight);
			}

			dock.IsOpen = dock.State == DockState.Open;

			gla.Duration = new Duration(TimeSpan.FromSeconds(0.5));
			rdAnimated = GetRowDefFromKey(dock.Key);
			gla.Completed += new EventHandler(rdAnimation_Completed);

			if (rdAnimated != null)
				rdAnimated.BeginAnimation(RowDefinition.HeightProperty, gla);
		}

		/// <summary>
		/// Copies the final value into Height and then removes the animation; without removing it,
		/// the held animated value would override any later Height change.
		/// </summary>
		private void rdAnimation_Completed(object sender, EventArgs e)
		{
			AnimationClock sdr = sender as AnimationClock;
			GridLengthAnimation eva = sdr.Timeline as GridLengthAnimation;

			rdAnimated.Height = (GridLength)eva.To;
			rdAnimated.BeginAnimation(RowDefinition.HeightProperty, null);
		}

		/// <summary>
		/// Searches the main grid before the right grid and returns the first row whose Tag equals
		/// key, or null.
		/// </summary>
		private RowDefinition GetRowDefFromKey(string key)
		{
			foreach (RowDefinition rd in mDock.RowDefinitions)
			{
				String s = (string)rd.Tag;
				if (s == key)
				{
					return rd;
				}
			}

			foreach (RowDefinition rd in mDockRight.RowDefinitions)
			{
				String s = (string)rd.Tag;
				if (s == key)
				{
					return rd;
				}
			}

			return null;
		}

		/// <summary>
		/// Rebuilds the layout only when the dialog reports a result of true, and returns that
		/// result to the caller.
		/// </summary>
		public bool Anpassen()
		{
			frmStartAnpassen f = new frmStartAnpassen();
			f.ShowDialog();
			if(f.Result)
			{
				ReLoadLayout(true);
				CreateGrid();
			}

			return f.Result;
		}
        #endregion

        public bool ElementSichtbar(string key)
		{
			return frmStartAnpassen.ElementSichtbar(key);
		}
	}
}
