/*
 * Builds a split-pane view from parts that derived classes supply: a 3x3 outer grid whose column 1
 * and row 1 hold splitters, with the employee table, the roster grid, the cover table and the
 * cover grid in the four corners. Derived classes call Build once, after all abstract getters
 * return usable objects. Build creates the employee table and two TrackPair objects and places the
 * panes. It routes mouse wheels from the bodies into those track pairs, and column sorts into
 * RedrawAll. SaveLayout later writes the splitter sizes and table layouts back to the settings,
 * and static helpers convert ColumnDef arrays for tables.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using SimpleFramework = RosterViewerLib.SimpleFramework;
using System.Xml.Serialization;
using App.Solver.Dialogs;
using CoverGrid;
using Optimization;



namespace Optimization
{
	abstract class GridBuilder
	{
		/// <summary>
		/// Backing field for EmployeeTable; it stays null until Build runs.
		/// </summary>
		RowItem _tileControl;
		/// <summary>
		/// Backing field for GetRowTracks, set in Build.
		/// </summary>
		TrackPair _rosterTable;
		/// <summary>
		/// Backing field for GetColumnTracks, set in Build.
		/// </summary>
		TrackPair _statusGrid;
		SimpleGrid _allGrid;
		internal bool ShowGridLines = false;//Set to true if you want to see the grid lines
        
		internal abstract void ApplyRow(RosterViewerLib.SimpleFramework.Controls.RowObject children);
		
		
		
		internal abstract ITableLayout TableLayout { get; }
		internal abstract ActionQueue RosterBody { get; }
		
		internal abstract CoverGridBase CoverData { get; }
		internal abstract SortableTableSource EmployeeData { get; }
		internal abstract RosterViewerWindow Window { get; }
		internal abstract IHost Host { get; }
		protected abstract void RefreshLayout();
		internal abstract CellSource CoverTable { get; } 
		internal abstract InteractionHandler DayHeader { get; }
		internal abstract ActionSet CoverBody { get; }
		




		internal RowItem EmployeeTable { get { return _tileControl; } private set { _tileControl = value; } }
		internal TrackPair GetColumnTracks { get { return _statusGrid; } private set { _statusGrid = value; } }
		internal TrackPair GetRowTracks { get { return _rosterTable; } private set { _rosterTable = value; } }
		internal SimpleGrid GetGrid { get { return _allGrid; } }

		/// <summary>
		/// Derived classes must have every abstract getter ready before calling this. The employee
		/// table is created first because the row tracks take its Body. ShowGridLines is read only
		/// here, so setting it later has no effect.
		/// </summary>
		protected void Build()
		{
			EmployeeTable = new RowItem(this, EmployeeData);
			GetRowTracks = new TrackPair(new List<VirtualTable> { RosterBody, CoverBody, DayHeader }, new List<VirtualTable> { RosterBody, EmployeeTable.Body });
			GetColumnTracks = new TrackPair(null, new List<VirtualTable> { CoverBody, CoverTable.Body });

			// SetCellContent takes the column first and the row second, so cell (1, 0) is column
			// 1, row 0. SetColWidth and SetRowHeight take an index, a minimum and a length.
			_allGrid = new SimpleGrid(3, 3) { ShowGridLines = ShowGridLines };
			
			
			// Column 0 starts at the saved left width and column 2 takes the rest, so a window
			// resize only changes the right-hand panes.
			_allGrid.SetColWidth(0, 0, new SimpleGridLength(RosterViewerWindow.Settings.LeftColumnWidth));
			_allGrid.SetColWidth(1, 0, new SimpleGridLength(SimpleFramework.Theme.Current.GridSplitterThickness));
			_allGrid.SetColWidth(2, 0, new SimpleGridLength(1, SimpleGridUnitType.Star));
			// Example: a total height of 60 gives z = 59. Row 0 of rosterGrid gets exactly z, and its row
			// 2 gets the scrollbar thickness.
			double z = TableLayout.GetTotalHeight() - 1;
			// The minimum equals rosterGrid's two fixed rows (z plus the scrollbar thickness), so the
			// splitter cannot shrink this row below the fixed band and the scrollbar.
			_allGrid.SetRowHeight(0, z + GetRowTracks.VerticalScrollbar.TrackThickness, new SimpleGridLength(1, SimpleGridUnitType.Star));
			_allGrid.SetRowHeight(1, 0, new SimpleGridLength(SimpleFramework.Theme.Current.GridSplitterThickness));
			// Row 2 has a minimum of 20 and starts at the saved cover height. Row 0 is star-sized
			// and absorbs any change in window height.
			_allGrid.SetRowHeight(2, 20, new SimpleGridLength(RosterViewerWindow.Settings.CoverGridHeight));

			RosterBody.MouseWheel += OnRowTracksWheel;
			
			// Nested grid with 2 columns and 3 rows: the day header in row 0, the roster body in
			// row 1 beside one scrollbar, and the other scrollbar in row 2.
			SimpleGrid rosterGrid = new SimpleGrid(2, 3) { ShowGridLines = ShowGridLines };
            
			rosterGrid.SetColWidth(0, 0, new SimpleGridLength(1, SimpleGridUnitType.Star));
			rosterGrid.SetColWidth(1, GetRowTracks.HorizontalScrollbar.TrackThickness, new SimpleGridLength(GetRowTracks.HorizontalScrollbar.TrackThickness));
			rosterGrid.SetRowHeight(0, z, new SimpleGridLength(z));
			rosterGrid.SetRowHeight(1, 0, new SimpleGridLength(1, SimpleGridUnitType.Star));
			rosterGrid.SetRowHeight(2, GetRowTracks.VerticalScrollbar.TrackThickness, new SimpleGridLength(GetRowTracks.VerticalScrollbar.TrackThickness));
			SimpleBorder adr1 = new SimpleBorder();
			adr1.Child = rosterGrid;


			rosterGrid.SetCellContent(0, 0, DayHeader, null);
			rosterGrid.SetCellContent(0, 1, RosterBody, null);
			rosterGrid.SetCellContent(1, 1, GetRowTracks.HorizontalScrollbar, null);
			rosterGrid.SetCellContent(0, 2, GetRowTracks.VerticalScrollbar, null);


			CoverTable.Body.MouseWheel += OnColumnTracksWheel;
			SimpleBorder brColCover = new SimpleBorder() { Child = CoverTable };
			// Row 0 holds the "Cover" label across both columns. Row 1 holds the cover body and a
			// scrollbar column sized to the column tracks' thickness.
			SimpleGrid coverGrid = new SimpleGrid(2, 2) { ShowGridLines = ShowGridLines };
			coverGrid.SetColWidth(0, 0, new SimpleGridLength(1, SimpleGridUnitType.Star));
			coverGrid.SetColWidth(1, 0, new SimpleGridLength(GetColumnTracks.HorizontalScrollbar.TrackThickness));
			coverGrid.SetRowHeight(0, TableLayout.RowLabelHeight, new SimpleGridLength(TableLayout.RowLabelHeight));
			coverGrid.SetRowHeight(1, 0, new SimpleGridLength(1, SimpleGridUnitType.Star));
			
			CoverBody.MouseWheel += OnColumnTracksWheel;


			SimpleBorder brRosterSB = new SimpleBorder() { Child = coverGrid };
			SimpleLabel l = new SimpleLabel() { Text = "Cover", FontSize = 11, Margin = new SimpleThickness(4, 4, 4, 4), Foreground = SimpleFramework.Theme.Current.ForegroundBrush };
			coverGrid.SetCellContent(0, 0, l, new CellProperties { ColSpan = 2, RowSpan = 1 });
			coverGrid.SetCellContent(0, 1, CoverBody, null);
			coverGrid.SetCellContent(1, 1, GetColumnTracks.HorizontalScrollbar, null);

			// The employee body and the roster body both scroll the row tracks, so wheeling over
			// either pane moves both by the same step.
			EmployeeTable.Body.MouseWheel += OnRowTracksWheel;

			// The top padding lines the employee table's header up with the end of rosterGrid's fixed row.
			// Example: a total of 60 and a header of 20 give a padding of 39, so the header spans
			// 39 to 59, which is z.
			SimpleBorder brStatus = new SimpleBorder { Child = EmployeeTable, Padding = new SimpleThickness(0, TableLayout.GetTotalHeight() - TableLayout.GetHeaderHeight() - 1, 0, 0) };
			VerticalGridSplitter vgs = new VerticalGridSplitter(SimpleFramework.Theme.Current.GridSplitterBrush, SimpleFramework.Theme.Current.GridSplitterThickness);
			// The vertical splitter spans all three rows of column 1, and the horizontal splitter
			// spans all three columns of row 1.
			_allGrid.SetCellContent(1, 0,vgs, new CellProperties { ColSpan =1, RowSpan = 3 });
			HorizontalGridSplitter hgs = new HorizontalGridSplitter(SimpleFramework.Theme.Current.GridSplitterBrush, SimpleFramework.Theme.Current.GridSplitterThickness);

			_allGrid.SetCellContent(0, 1, hgs, new CellProperties { ColSpan = 3, RowSpan = 1 });
			_allGrid.SetCellContent(0, 0, brStatus, null);
			_allGrid.SetCellContent(2, 0, adr1, null);
			_allGrid.SetCellContent(0, 2, brColCover, null);
			_allGrid.SetCellContent(2, 2, brRosterSB, null);

			// A sort re-maps the rows, so the roster and the cover body are drawn again in the new order.
			EmployeeTable.ColumnSorted += (sender, e) => RedrawAll();
			CoverTable.ColumnSorted += (sender, e) => RedrawAll();

	
			
		}


		internal void ResetColumnTracks()
		{
			GetColumnTracks.AdjustHeaderPad();
		}

		private void OnRowTracksWheel(object sender, SimpleMouseWheelEventArgs e)
		{
			// Math.Sign reduces any delta to -1, 0 or 1, so each wheel event scrolls one step
			// whatever its size. For example, a delta of 120 gives ScrollBy(1) and -240 gives
			// ScrollBy(-1).
			var sign = Math.Sign(e.Delta);
			GetRowTracks.ScrollBy(sign);
			// Marking the event handled keeps it from being processed further after the tracks
			// have scrolled.
			e.Handled = true;
		}

		/// <summary>
		/// Attached to both the cover table body and the cover body, so either one scrolls the
		/// column tracks.
		/// </summary>
		private void OnColumnTracksWheel(object sender, SimpleMouseWheelEventArgs e)
		{
			var sign = Math.Sign(e.Delta);
			GetColumnTracks.ScrollBy(sign);
			e.Handled = true;
		}

		/// <summary>
		/// Unlike ResetColumnTracks, this also adjusts the scrollbars after the header padding.
		/// </summary>
		internal void ResetRowTracks()
		{
			GetRowTracks.AdjustHeaderPad();
			GetRowTracks.AdjustScrollbars();
		}

		/// <summary>
		/// Rebuilds the roster tiles and refreshes or redraws the other three bodies. It runs after
		/// any sort in the employee or cover table.
		/// </summary>
		internal void RedrawAll()
		{
			RosterBody.RebuildTiles();
			CoverBody.Refresh();
			CoverTable.Body.RedrawCanvas();
			EmployeeTable.Body.RedrawCanvas();
		}

		internal void ApplySelection()
		{
			CoverData.ConfigureTable(CoverTable);
		}

		internal void ApplyNavigation()
		{
			EmployeeData.ApplyRow(EmployeeTable);
		}

		/// <summary>
		/// Maps a position to the layout's row at that position and returns it as an object so
		/// overrides can return other kinds of value.
		/// </summary>
		internal virtual object ScaleValue(double p)
		{
			return TableLayout.GetRowAtPosition(p);
		}

		internal virtual int GetOffset() { return 0; }

		internal virtual void OnLoaded() { }

		internal virtual void OnUnloaded() { }

		internal void SaveLayout()
		{
			// _allGrid is null until Build runs, so the splitter sizes are saved only after a
			// build. Each size is clamped to at least 20; for example, a cover row dragged to 12
			// is stored as 20.
			if (_allGrid != null)
			{
				RosterViewerWindow.Settings.CoverGridHeight = Math.Max(20, _allGrid.GetRowHeight(2));
				RosterViewerWindow.Settings.LeftColumnWidth = Math.Max(20, _allGrid.GetColWidth(0));
			}
			EmployeeTable.SaveLayout();
			CoverTable.SaveLayout();
			// RefreshLayout runs after the settings and both table layouts have been saved.
			RefreshLayout();
		}

		internal void ResetPaneOffset()
		{
			RosterBody.ClearDragState();
		}

		internal static void ShowColumnPicker(ReadOnlyTable table, ColumnDef[] columns)
		{
			SimpleCheckBox[] checkBoxes = new SimpleCheckBox[columns.Length];
			for (int i = 0; i < columns.Length; i++)
			{
				ColumnDef column = columns[i];
				// Each check box starts from the column's current visibility. An empty or null
				// header is labelled "(No header)".
				checkBoxes[i] = new SimpleCheckBox() { IsChecked = column.Visible, Label = string.IsNullOrEmpty(column.Header) ? "(No header)" : column.Header };
			}
			ColumnPickerWindow window = new ColumnPickerWindow(MainSimpleWindow.Current, checkBoxes);
			window.Closed += (s, e) =>
			{
				// Visibility changes only when the window closes with OK. Any other result leaves
				// the table and the ColumnDefs untouched.
				if (window.CloseResult == WindowResult.OK)
				{
					TableColumn[] tableColumns = table.ColumnSet.Columns;
					// The loop runs over the table's columns and uses the same index into the
					// ColumnDefs and the check boxes, so table column c must correspond to
					// columns[c].
					for (int c = 0; c < tableColumns.Length; c++)
					{
						// The chosen visibility goes into both the live column and the ColumnDef,
						// so a later BuildColumnSet creates the column with the same visibility.
						tableColumns[c].Visible = columns[c].Visible = checkBoxes[c].IsChecked;
					}
					table.Refresh();
				}
			};
			window.Show();
		}

		internal static ColumnSet BuildColumnSet(ColumnDef[] columns)
		{
			TableColumn[] tableColumns = new TableColumn[columns.Length];
			for (int i = 0; i < columns.Length; i++)
			{
				ColumnDef column = columns[i];
				// The array index i is passed as the column's last argument, so each column
				// records its position in the ColumnDef array.
				tableColumns[i] = new TableColumn(column.Header, column.Width, column.Visible, column.HeaderHorizontalAlignment, column.ContentHorizontalAlignment, i);
			}
			return new ColumnSet(tableColumns);
		}

		internal static void ApplyColumnWidths(ReadOnlyTable table, ColumnDef[] columns)
		{
			// A null table leaves the ColumnDefs unchanged.
			if (table != null)
			{
				for (int i = 0; i < columns.Length; i++)
				{
					// The cast truncates the width toward zero; for example, a width of 87.6 is
					// stored as 87.
					columns[i].Width = (int)table.ColumnSet.Columns[i].Width;
				}
			}
		}
	}
}
