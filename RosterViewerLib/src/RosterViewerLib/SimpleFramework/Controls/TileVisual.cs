using System.Collections.Generic;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A drawing visual of a virtual canvas on one of its z layers. One visual can belong to
	/// several tiles; RefCount counts them, and the canvas shows the visual while it is above zero.
	/// </summary>
	public class TileVisual : SDrawingVisualWrapper
	{
		internal readonly int Layer;
		internal int RefCount;
		internal readonly List<Tile> tiles = new List<Tile>();

		internal TileVisual(int layer)
		{
			this.Layer = layer;
		}
	}
}
