namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// The columns of a table and its width, which starts as the sum of the visible columns'
	/// widths; hidden columns take no room.
	/// </summary>
	internal class ColumnSet
	{
		internal readonly TableColumn[] Columns;
		internal double TableWidth;

		internal ColumnSet(TableColumn[] columns)
		{
			this.Columns = columns;
			foreach (TableColumn column in columns)
			{
				if (column.Visible)
				{
					this.TableWidth += column.Width;
				}
			}
		}
	}
}
