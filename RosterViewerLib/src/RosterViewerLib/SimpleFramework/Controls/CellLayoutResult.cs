using RosterViewerLib.SimpleFramework;

namespace Optimization
{
	/// <summary>
	/// What laying out one cell's content gave: whether it fits, where it was drawn, and the size
	/// of the content alone (TextWidth, TextHeight) and with its padding (Width, Height).
	/// </summary>
	internal class CellLayoutResult
	{
		internal readonly bool Fits;
		internal readonly SPoint OffsetPoint;
		internal readonly double TextWidth;
		internal readonly double Width;
		internal readonly double TextHeight;
		internal readonly double Height;

		internal CellLayoutResult(bool fits, SPoint offsetPoint, double textWidth, double width, double textHeight, double height)
		{
			this.Fits = fits;
			this.OffsetPoint = offsetPoint;
			this.TextWidth = textWidth;
			this.Width = width;
			this.TextHeight = textHeight;
			this.Height = height;
		}
	}
}
