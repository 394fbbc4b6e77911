namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// Rows of given cells at one row height; derived sources choose the cells' styles.
	/// </summary>
	public abstract class StyledTableSource : RowSet
	{
		internal readonly CellContent[][] cells;
		internal CellStyle headerStyle;

		internal StyledTableSource(CellContent[][] cells, double rowHeight)
			: base(rowHeight)
		{
			this.cells = cells;
			this.TableHeight = rowHeight * cells.Length;
		}

		internal override int RowCount => this.cells.Length;

		internal override CellContent GetCellContent(int row, int column)
		{
			return this.cells[row][column];
		}
	}
}
