namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// What a table shows: its columns and two row sets, the header first and the body second.
	/// </summary>
	internal abstract class TableDataSource
	{
		internal abstract ColumnSet ColumnSet { get; }

		internal abstract RowSet[] RowSets { get; }

		/// <summary>
		/// Puts the body rows in the order of a column; a source that cannot sort keeps its order.
		/// </summary>
		internal virtual void SortColumn(int col, TableColumn.SortOrder sortOrder)
		{
		}
	}
}
