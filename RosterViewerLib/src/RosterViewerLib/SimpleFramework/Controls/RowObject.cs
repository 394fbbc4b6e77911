namespace RosterViewerLib.SimpleFramework.Controls;

/// <summary>
/// Base for row objects; Index ties each one back to its row in the main table.
/// </summary>
internal abstract class RowObject
{
	internal int Index { get; set; }  // Index in the main table.

	protected RowObject() { }
}
