/*
 * Event data with a size change's previous and new width and height.
 */
namespace RosterViewerLib.SimpleFramework.Controls;
public class SizeChangedEventArgs : EventArgs
{
	public double PreviousWidth { get; set; }
	public double NewWidth { get; set; }
	public double PreviousHeight { get; set; }
	public double NewHeight { get; set; }
}
