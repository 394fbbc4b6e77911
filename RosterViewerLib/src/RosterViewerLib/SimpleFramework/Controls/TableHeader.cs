using Optimization;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// The header band of a ReadOnlyTable: the column titles, each with its sort mark, and a
	/// highlight over the sortable column under the mouse.
	/// </summary>
	internal class TableHeader : TableBodyBase
	{
		private const double sortMarkWidth = 7;
		private const double sortMarkHeight = 4;

		internal SBrush ColumnHeaderHighlightBackgroundBrush = Theme.Current.ColumnHeaderHighlightBackgroundBrush;
		internal SBrush ColumnHeaderHighlightForegroundBrush = Theme.Current.ColumnHeaderHighlightForegroundBrush;

		private TableColumn highlightedColumn;
		private TileVisual columnHighlightVisual;

		internal TableHeader(ReadOnlyTable table, RowSet rowSet)
			: base(table, rowSet)
		{
		}

		/// <summary>
		/// Draws a header title in the cell, leaving room at the right for the sort mark (up for
		/// ascending, down for descending) when the column is sorted.
		/// </summary>
		internal CellLayoutResult DrawTextAndSortOption(IDrawingContext drawingContext, TableColumn.SortOrder sorted, double x, double y, SBrush foreground, double width, string text, ColumnHorizontalAlignment alignment, bool trim, double height)
		{
			double markRoom = sorted == TableColumn.SortOrder.None ? 0 : sortMarkWidth + CellXPadding;
			CellLayoutResult layout = ReadOnlyTable.CreateCellTextVisual(drawingContext, text, x, y, width - markRoom, alignment, height, CellXPadding, CellXPadding, typeface, culture, fontSize, foreground, trim, false, CellYPadding, CellYPadding);
			if (sorted != TableColumn.SortOrder.None)
			{
				double markLeft = x + width - CellXPadding - sortMarkWidth;
				double markTop = y + (height - sortMarkHeight) / 2;
				if (sorted == TableColumn.SortOrder.Ascending)
				{
					DrawingHelper.DrawUpwardTriangle(drawingContext, foreground, null, new SPoint(markLeft, markTop + sortMarkHeight), sortMarkWidth, sortMarkHeight);
				}
				else
				{
					DrawingHelper.DrawEquilateralTriangle(drawingContext, foreground, null, new SPoint(markLeft, markTop), sortMarkWidth, sortMarkHeight);
				}
			}
			return new CellLayoutResult(layout.Fits, layout.OffsetPoint, layout.TextWidth, layout.Width + markRoom, layout.TextHeight, layout.Height);
		}

		/// <summary>
		/// Covers the column's header cell with the highlight colours; only one column is
		/// highlighted at a time.
		/// </summary>
		internal void HighlightColumn(TableColumn column)
		{
			if (column == highlightedColumn)
			{
				return;
			}
			DeHighlightColumn();
			if (rowSet.RowCount == 0 || !column.Visible)
			{
				return;
			}
			highlightedColumn = column;
			double x = table.GetXCoord(column.Index);
			double height = GetRowHeight(0);
			columnHighlightVisual = new TileVisual(HighlightOverlayZIndex);
			IDrawingContext drawingContext = columnHighlightVisual.RenderOpen();
			DrawingHelper.DrawRectangle(drawingContext, ColumnHeaderHighlightBackgroundBrush, null, new SRect(x, 0, column.Width, height));
			DrawTextAndSortOption(drawingContext, column.Sorted, x, 0, ColumnHeaderHighlightForegroundBrush, column.Width, GetCellContent(0, column.Index).ToString(), column.DefaultHeaderAlignment, !column.ExpandToContentWidth, height);
			drawingContext.Close();
			AddVisual(columnHighlightVisual);
		}

		internal void DeHighlightColumn()
		{
			if (columnHighlightVisual != null)
			{
				RemoveVisual(columnHighlightVisual);
				columnHighlightVisual = null;
			}
			highlightedColumn = null;
		}
	}
}
