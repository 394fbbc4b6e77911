/*
 * Shows a window that reports a penalty change next to three elements built by the caller. The
 * elements are stacked in a one-column grid with a draggable splitter between each pair. All
 * layout happens in the constructor and the window keeps no fields. Both close controls end it
 * with WindowResult.OK, so the caller cannot tell which one was used.
 */
using System;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;
namespace App.Solver.Dialogs
{
	internal class SolutionDifferencesWindow : RosterViewerLib.SimpleFramework.SimpleWindow
	{
		/// <summary>
		/// The three elements are only placed, never read or changed. Each goes into its own grid
		/// row, so none should already have a parent.
		/// </summary>
		public SolutionDifferencesWindow(RosterViewerLib.SimpleFramework.MainSimpleWindow owner, double penaltyChange, RosterViewerLib.SimpleFramework.SimpleFrameworkElement assignmentChanges, RosterViewerLib.SimpleFramework.SimpleFrameworkElement violationsAdded, RosterViewerLib.SimpleFramework.SimpleFrameworkElement violationsRemoved)
		: base(owner)
		{
			// One column and ten rows. Top to bottom they are: penalty caption, penalty value,
			// assignment caption, assignments, splitter, added caption, added list, splitter,
			// removed caption and removed list.
			RosterViewerLib.SimpleFramework.Controls.SimpleGrid grid = new RosterViewerLib.SimpleFramework.Controls.SimpleGrid(1, 10)
			{
				ShowGridLines = true
			};
			double rowHeight = 18.0;
			double spacing = 8.0;
			// The caption rows and rows 1 and 2 pass the same number in all three places. Only the
			// content rows 3, 6 and 9 pass a smaller first value and no third, and those are the
			// rows the splitters next to them can resize.
			grid.SetRowHeight(0, 16.0, new RosterViewerLib.SimpleFramework.Controls.SimpleGridLength(16.0), 16.0);
			grid.SetRowHeight(1, rowHeight, new RosterViewerLib.SimpleFramework.Controls.SimpleGridLength(rowHeight), rowHeight);
			grid.SetRowHeight(2, rowHeight, new RosterViewerLib.SimpleFramework.Controls.SimpleGridLength(rowHeight), rowHeight);
			grid.SetRowHeight(3, 20.0, new RosterViewerLib.SimpleFramework.Controls.SimpleGridLength(100.0));
			// Each splitter row is exactly one theme splitter thickness, the same thickness passed
			// to the splitter made for it.
			grid.SetRowHeight(4, 0.0, new RosterViewerLib.SimpleFramework.Controls.SimpleGridLength(RosterViewerLib.SimpleFramework.Theme.Current.GridSplitterThickness), RosterViewerLib.SimpleFramework.Theme.Current.GridSplitterThickness);
			// This caption row is 26 units (18 + 8). The cell's top padding of spacing (8) leaves
			// the same 18 for the text as the other caption rows.
			grid.SetRowHeight(5, rowHeight + spacing, new RosterViewerLib.SimpleFramework.Controls.SimpleGridLength(rowHeight + spacing), rowHeight + spacing);
			grid.SetRowHeight(6, 20.0, new RosterViewerLib.SimpleFramework.Controls.SimpleGridLength(200.0));
			grid.SetRowHeight(7, 0.0, new RosterViewerLib.SimpleFramework.Controls.SimpleGridLength(RosterViewerLib.SimpleFramework.Theme.Current.GridSplitterThickness), RosterViewerLib.SimpleFramework.Theme.Current.GridSplitterThickness);
			grid.SetRowHeight(8, rowHeight + spacing, new RosterViewerLib.SimpleFramework.Controls.SimpleGridLength(rowHeight + spacing), rowHeight + spacing);
			// The last list gets the star share of whatever height is left, with 40 as its first
			// value, so it absorbs window resizing.
			grid.SetRowHeight(9, 40.0, new RosterViewerLib.SimpleFramework.Controls.SimpleGridLength(1.0, RosterViewerLib.SimpleFramework.Controls.SimpleGridUnitType.Star));
			RosterViewerLib.SimpleFramework.Controls.SimpleLabel titleLabel = new RosterViewerLib.SimpleFramework.Controls.SimpleLabel()
			{
				Text = "Solution differences",
				Margin = new RosterViewerLib.SimpleFramework.SimpleThickness(4.0, 4.0, 0.0, 0.0)
			};
			// The title goes straight onto the window rather than the grid. The panel's 24-unit
			// top margin leaves room for it above the grid.
			AddChild(titleLabel);
			RosterViewerLib.SimpleFramework.Controls.SimpleLabel penaltyLabel = new RosterViewerLib.SimpleFramework.Controls.SimpleLabel()
			{
				Text = "Penalty change",
				Margin = new RosterViewerLib.SimpleFramework.SimpleThickness(0.0, 0.0, 0.0, 0.0)
			};
			RosterViewerLib.SimpleFramework.Controls.SimpleLabel penaltyValueLabel = new RosterViewerLib.SimpleFramework.Controls.SimpleLabel()
			{
				Text = (penaltyChange > 0.0 ? "+ " + penaltyChange.ToString("G") : penaltyChange.ToString("G")),
				Margin = new RosterViewerLib.SimpleFramework.SimpleThickness(0.0, 0.0, 0.0, 0.0),
				FontSize = 12.0,
				Foreground = (penaltyChange > 0.0 ? RosterViewerLib.SimpleFramework.Media.SBrushes.Red : RosterViewerLib.SimpleFramework.Media.SBrushes.Green)
			};
			RosterViewerLib.SimpleFramework.Controls.SimpleLabel assignmentLabel = new RosterViewerLib.SimpleFramework.Controls.SimpleLabel()
			{
				Text = "Assignment changes",
				Margin = new RosterViewerLib.SimpleFramework.SimpleThickness(0.0, 0.0, 0.0, 0.0)
			};
			RosterViewerLib.SimpleFramework.Controls.SimpleLabel addedLabel = new RosterViewerLib.SimpleFramework.Controls.SimpleLabel()
			{
				Text = "Violations added",
				Margin = new RosterViewerLib.SimpleFramework.SimpleThickness(0.0, 0.0, 0.0, 0.0),
				Foreground = RosterViewerLib.SimpleFramework.Media.SBrushes.Red
			};
			RosterViewerLib.SimpleFramework.Controls.SimpleLabel removedLabel = new RosterViewerLib.SimpleFramework.Controls.SimpleLabel()
			{
				Text = "Violations removed",
				Margin = new RosterViewerLib.SimpleFramework.SimpleThickness(0.0, 0.0, 0.0, 0.0),
				Foreground = RosterViewerLib.SimpleFramework.Media.SBrushes.Green
			};
			RosterViewerLib.SimpleFramework.Controls.HorizontalGridSplitter upperSplitter = new RosterViewerLib.SimpleFramework.Controls.HorizontalGridSplitter(RosterViewerLib.SimpleFramework.Theme.Current.GridSplitterBrush, RosterViewerLib.SimpleFramework.Theme.Current.GridSplitterThickness);
			RosterViewerLib.SimpleFramework.Controls.HorizontalGridSplitter lowerSplitter = new RosterViewerLib.SimpleFramework.Controls.HorizontalGridSplitter(RosterViewerLib.SimpleFramework.Theme.Current.GridSplitterBrush, RosterViewerLib.SimpleFramework.Theme.Current.GridSplitterThickness);
			// Passing null as the cell properties means no padding. Those cells use the grid's
			// plain placement.
			grid.SetCellContent(0, 0, penaltyLabel, null);
			grid.SetCellContent(0, 1, penaltyValueLabel, new RosterViewerLib.SimpleFramework.Controls.CellProperties
			{
				leftpadding = 10.0
			});
			grid.SetCellContent(0, 2, assignmentLabel, null);
			grid.SetCellContent(0, 3, assignmentChanges, new RosterViewerLib.SimpleFramework.Controls.CellProperties
			{
				bottompadding = 4.0
			});
			// Splitters sit in rows 4 and 7, between the content rows they resize: 3 and 6, then 6
			// and 9.
			grid.SetCellContent(0, 4, upperSplitter, null);
			grid.SetCellContent(0, 5, addedLabel, new RosterViewerLib.SimpleFramework.Controls.CellProperties
			{
				toppadding = spacing
			});
			grid.SetCellContent(0, 6, violationsAdded, new RosterViewerLib.SimpleFramework.Controls.CellProperties
			{
				bottompadding = 4.0
			});
			grid.SetCellContent(0, 7, lowerSplitter, null);
			grid.SetCellContent(0, 8, removedLabel, new RosterViewerLib.SimpleFramework.Controls.CellProperties
			{
				toppadding = spacing
			});
			grid.SetCellContent(0, 9, violationsRemoved, null);
			// The bottom margin of 44 keeps the grid clear of the Close button, which takes 24
			// height plus 12 bottom margin.
			RosterViewerLib.SimpleFramework.Controls.SimplePanel panel = new RosterViewerLib.SimpleFramework.Controls.SimplePanel()
			{
				Background = RosterViewerLib.SimpleFramework.Theme.Current.BackgroundBrush,
				Margin = new RosterViewerLib.SimpleFramework.SimpleThickness(10.0, 24.0, 10.0, 44.0)
			};
			panel.AddChild(grid);
			AddChild(panel);
			RosterViewerLib.SimpleFramework.Controls.SimpleButton closeButton = new RosterViewerLib.SimpleFramework.Controls.SimpleButton()
			{
				Width = 80.0,
				Height = 24.0,
				Label = "Close",
				HorizontalAlignment = RosterViewerLib.SimpleFramework.SimpleHorizontalAlignment.Right,
				Margin = new RosterViewerLib.SimpleFramework.SimpleThickness(0.0, 0.0, 20.0, 12.0),
				VerticalAlignment = RosterViewerLib.SimpleFramework.SimpleVerticalAlignment.Bottom
			};
			closeButton.Click += new System.EventHandler<RosterViewerLib.SimpleFramework.Input.SimpleRoutedEventArgs>(this.OnCloseButtonClick);
			AddChild(closeButton);
			// Every brush is null, so only the close image is drawn. The 4-unit top and right
			// margins place it in the top-right corner, above the panel's 24-unit top margin.
			RosterViewerLib.SimpleFramework.Controls.SimpleButton closeIconButton = new RosterViewerLib.SimpleFramework.Controls.SimpleButton()
			{
				Width = 16.0,
				Height = 16.0,
				Image = RosterViewerLib.RosterViewerWindow.imageProvider.CloseIcon(),
				HorizontalAlignment = RosterViewerLib.SimpleFramework.SimpleHorizontalAlignment.Right,
				VerticalAlignment = RosterViewerLib.SimpleFramework.SimpleVerticalAlignment.Top,
				Margin = new RosterViewerLib.SimpleFramework.SimpleThickness(0.0, 4.0, 4.0, 0.0),
				BackgroundBrush = null,
				BorderPen = null,
				ForegroundBrush = null,
				HoverBackgroundBrush = null,
				HoverForegroundBrush = null
			};
			closeIconButton.Click += new System.EventHandler<RosterViewerLib.SimpleFramework.Input.SimpleRoutedEventArgs>(this.OnCloseIconClick);
			AddChild(closeIconButton);
		}
		/// <summary>
		/// Returns the same result as the icon handler, so a caller awaiting the window sees OK
		/// either way.
		/// </summary>
		private void OnCloseButtonClick(object sender, RosterViewerLib.SimpleFramework.Input.SimpleRoutedEventArgs e)
		{
			Close(RosterViewerLib.SimpleFramework.WindowResult.OK);
		}
		private void OnCloseIconClick(object sender, RosterViewerLib.SimpleFramework.Input.SimpleRoutedEventArgs e)
		{
			Close(RosterViewerLib.SimpleFramework.WindowResult.OK);
		}
	}
}
