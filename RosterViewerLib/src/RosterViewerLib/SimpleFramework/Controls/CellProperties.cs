namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// How a grid cell's content is placed: the columns and rows it spans and the padding kept
	/// free on each side.
	/// </summary>
	public class CellProperties
	{
		public int ColSpan = 1;
		public int RowSpan = 1;
		public double leftpadding;
		public double toppadding;
		public double rightpadding;
		public double bottompadding;
	}
}
