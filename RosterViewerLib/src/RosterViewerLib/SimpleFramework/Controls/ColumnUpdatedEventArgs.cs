namespace RosterViewerLib.SimpleFramework.Controls;

internal class ColumnUpdatedEventArgs : EventArgs
{
	/// <summary>
	/// Set by the table when a column changes size; the comment says null stands for all columns.
	/// </summary>
	internal TableColumn Column { get; set; } // The column affected. null for updated all column.

	public ColumnUpdatedEventArgs() { }
}
