/*
 * Wraps a ReadOnlyTable built from a data source inside a SimpleScrollViewer. It styles the
 * table's header and body from the current theme and routes the table's scroll, wheel and
 * column-resize events to the viewer. Body scroll events move the viewer vertically or
 * horizontally, while header scroll events only move it horizontally. Each handler skips events
 * that are already handled and marks the ones it processes as handled. Drawing is passed straight
 * to the scroll viewer with the new origin and container size.
 */
using System;
using System.Linq;
using RosterViewerLib.SimpleFramework.Input;

namespace RosterViewerLib.SimpleFramework.Controls;

/// <summary>
/// Virtualized DataGrid rendered with DrawingVisual.
/// </summary>
internal class ScrollableTable : SimpleFrameworkElement
{
	#region Fields

	internal ReadOnlyTable Table;
	internal readonly SimpleScrollViewer ScrollViewer;

	#endregion

	/// <summary>
	/// The header cannot be selected, while the body selects single cells. The table becomes the
	/// viewer's child, and the viewer becomes this element's child.
	/// </summary>
	internal ScrollableTable(TableDataSource tableDataSource)
	{

		Table = new ReadOnlyTable(tableDataSource);

		Table.Header.ForegroundBrush = Theme.Current.ForegroundBrush;
		Table.Header.BackgroundExternalBrush = Theme.Current.BackgroundBrush;
		Table.Header.BackgroundInternalBrush = Theme.Current.TblHeaderBackgroundBrush;
		Table.Header.ColumnHeaderHighlightBackgroundBrush = Theme.Current.ColumnHeaderHighlightBackgroundBrush;
		Table.Header.ColumnHeaderHighlightForegroundBrush = Theme.Current.ColumnHeaderHighlightForegroundBrush;
		Table.Header.ColumnPen = Theme.Current.TblInternalBorderPen;
		Table.Header.RowPen = Theme.Current.TblHeaderBorderPen;
		Table.Header.SelectionMode = TableSelectionMode.NotSelectable;

		Table.Body.BackgroundExternalBrush = Theme.Current.BackgroundBrush;
		Table.Body.BackgroundInternalBrush = Theme.Current.BackgroundBrush;
		Table.Body.ForegroundBrush = Theme.Current.ForegroundBrush;
		Table.Body.ColumnPen = Theme.Current.TblInternalBorderPen;
		Table.Body.RowPen = Theme.Current.TblRowPen;
		Table.Body.HighlightPen = Theme.Current.HighlightBorderPen;
		Table.Body.RowHighlightBrush = Theme.Current.HighlightBrush;
		Table.Body.SelectionMode = TableSelectionMode.ByCell;
		Table.Body.MouseWheel += new EventHandler<SimpleMouseWheelEventArgs>(TableBody_MouseWheel);

		Table.ColumnResized += new EventHandler<ColumnUpdatedEventArgs>(Table_ColumnResized);

		Table.Body.Scroll += new EventHandler<ScrollableElementEventArgs>(Body_Scroll);
		Table.Header.Scroll += new EventHandler<ScrollableElementEventArgs>(Header_Scroll);

		// Add table to scroll viewer
		ScrollViewer = new SimpleScrollViewer { Child = Table };

		AddChild(ScrollViewer);
	}

	/// <summary>
	/// A vertical header scroll is marked handled without moving anything.
	/// </summary>
	private void Header_Scroll(object sender, ScrollableElementEventArgs e)
	{
		if (e.Handled)
			return;

		if (e.ScrollEventType == ScrollableElementEventType.Horizontal)
			ScrollViewer.ScrollHorizontal(e.Delta);

		e.Handled = true;
	}

	private void Body_Scroll(object? sender, ScrollableElementEventArgs e)
	{
		if (e.Handled)
			return;

		if (e.ScrollEventType == ScrollableElementEventType.Vertical)
			ScrollViewer.ScrollVertical(e.Delta);
		else
			ScrollViewer.ScrollHorizontal(e.Delta);

		e.Handled = true;
	}

	/// <summary>
	/// Only checks the header height and writes a console warning when it is nonzero; it changes no
	/// state itself.
	/// </summary>
	internal void HideHeader()
	{
		if (Table.Header.TableHeight != 0)
		{
			Console.WriteLine("Warning: Hidden table header should have zero height.");
		}
	}

	protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
	{
		ScrollViewer.Redraw(newOrigin, newContainerSize);
	}

	private void Table_ColumnResized(object sender, ColumnUpdatedEventArgs e)
	{
		ScrollViewer.UpdateScrollBars();
	}

	/// <summary>
	/// The wheel delta is inverted and reduced to its sign, so every notch scrolls by the same step
	/// whatever its size.
	/// </summary>
	private void TableBody_MouseWheel(object sender, SimpleMouseWheelEventArgs e)
	{
		int sign = -Math.Sign(e.Delta);
		ProcessMouseWheel(sign);
		e.Handled = true;
	}

	internal void ProcessMouseWheel(int sign)
	{
		// The step is the smaller of a tenth of the vertical maximum and a tenth of the viewport
		// height. For example, a maximum of 500 and a viewport of 300 give min(50, 30) = 30 per
		// notch, in the direction of sign.
		double factor = Math.Min(ScrollViewer.VerticalScrollBar.Maximum / 10, Table.Body.ViewportHeight * 0.1);
		ScrollViewer.ScrollVertical(sign * factor);
	}
}
