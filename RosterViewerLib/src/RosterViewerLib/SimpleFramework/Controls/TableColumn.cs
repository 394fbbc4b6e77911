namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A table column: its header, width, position in the column set, alignment, visibility and
	/// sort state.
	/// </summary>
	internal class TableColumn
	{
		/// <summary>
		/// The sort shown on a column header.
		/// </summary>
		internal enum SortOrder
		{
			None,
			Ascending,
			Decscending,
		}

		internal readonly string HeaderTitle;
		internal int Index;
		internal double Width;
		internal double MinWidth = 10;
		internal bool Visible = true;
		internal bool Sortable = true;
		internal SortOrder Sorted = SortOrder.None;
		internal bool ExpandToContentWidth;
		internal ColumnHorizontalAlignment DefaultAlignment = ColumnHorizontalAlignment.Left;
		internal ColumnHorizontalAlignment DefaultHeaderAlignment = ColumnHorizontalAlignment.Left;

		internal TableColumn(string headerTitle, int width, int index)
		{
			this.HeaderTitle = headerTitle;
			this.Width = width;
			this.Index = index;
		}

		internal TableColumn(string headerTitle, int width, bool visible, ColumnHorizontalAlignment headerAlignment, ColumnHorizontalAlignment alignment, int index)
			: this(headerTitle, width, index)
		{
			this.Visible = visible;
			this.DefaultHeaderAlignment = headerAlignment;
			this.DefaultAlignment = alignment;
		}
	}
}
