using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A bar in a grid row that the mouse drags up and down to move height between the rows above
	/// and below it.
	/// </summary>
	public class HorizontalGridSplitter : GridSplitterBase
	{
		public HorizontalGridSplitter(SBrush brush, double thickness)
			: base(brush, thickness, true)
		{
		}
	}
}
