using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A bar in a grid column that the mouse drags left and right to move width between the
	/// columns on either side of it.
	/// </summary>
	public class VerticalGridSplitter : GridSplitterBase
	{
		public VerticalGridSplitter(SBrush brush, double thickness)
			: base(brush, thickness, false)
		{
		}
	}
}
