namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A band of table rows (the header or the body) with their cells. Rows are DefaultRowHeight
	/// high unless a row set says its heights vary; TableHeight is the band's total height, kept
	/// by the row set and grown by the table when content needs more room.
	/// </summary>
	public abstract class RowSet
	{
		internal readonly double DefaultRowHeight;
		internal double TableHeight;

		internal RowSet(double defaultRowHeight)
		{
			this.DefaultRowHeight = defaultRowHeight;
		}

		internal abstract int RowCount { get; }

		internal virtual bool FixedRowHeight => true;

		internal abstract CellContent GetCellContent(int row, int column);

		/// <summary>
		/// Null keeps the table's default style.
		/// </summary>
		internal virtual CellStyle GetCellStyle(int row, int column)
		{
			return null;
		}

		internal virtual double GetRowHeight(int row)
		{
			return DefaultRowHeight;
		}

		/// <summary>
		/// Row sets of fixed height have nowhere to keep a row's own height.
		/// </summary>
		internal virtual void SetRowHeight(int row, double height)
		{
		}

		internal virtual bool CanHighlightRowOnMouseOver(int row)
		{
			return true;
		}
	}
}
