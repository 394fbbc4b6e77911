using System.Collections.Generic;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// One tile of a virtual canvas column: its top edge, the rows it covers and the visuals drawn
	/// for it. Tiles of a column are linked top to bottom.
	/// </summary>
	public class Tile
	{
		internal readonly double Top;
		internal readonly int FirstRow;
		internal readonly int LastRow;
		internal readonly List<TileVisual> Visuals = new List<TileVisual>();
		internal Tile Next;

		internal Tile(double top, int firstRow, int lastRow)
		{
			this.Top = top;
			this.FirstRow = firstRow;
			this.LastRow = lastRow;
		}

		/// <summary>
		/// Adds a visual to the tile and counts the tile among the visual's references.
		/// </summary>
		internal void Add(TileVisual visual)
		{
			Visuals.Add(visual);
			visual.tiles.Add(this);
			visual.RefCount++;
		}

		/// <summary>
		/// Takes a visual off the tile and drops one reference; the visual's own list of tiles is
		/// left to the caller.
		/// </summary>
		internal bool Remove(TileVisual visual)
		{
			if (!Visuals.Remove(visual))
			{
				return false;
			}
			visual.RefCount--;
			return true;
		}
	}
}
