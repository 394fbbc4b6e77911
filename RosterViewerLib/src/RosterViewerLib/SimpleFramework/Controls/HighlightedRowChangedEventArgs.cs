/*
 * Event data carrying the previously and newly highlighted row numbers.
 */
namespace RosterViewerLib.SimpleFramework.Controls;

internal class HighlightedRowChangedEventArgs : EventArgs
{
	internal int OldRow { get; set; }
	internal int NewRow { get; set; }
	public HighlightedRowChangedEventArgs() : base() { }
}
