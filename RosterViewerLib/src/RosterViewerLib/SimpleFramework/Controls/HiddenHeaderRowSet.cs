namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A header with no rows and zero height, for tables that show no column headers.
	/// </summary>
	internal class HiddenHeaderRowSet : RowSet
	{
		internal HiddenHeaderRowSet()
			: base(0)
		{
		}

		internal override int RowCount => 0;

		internal override CellContent GetCellContent(int row, int column)
		{
			return CellContent.EmptyNotSpanned;
		}
	}
}
