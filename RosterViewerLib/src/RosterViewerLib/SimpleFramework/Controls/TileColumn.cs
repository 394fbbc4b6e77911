namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A column of tiles of a virtual canvas: its left edge and its first tile. Columns are linked
	/// left to right.
	/// </summary>
	public class TileColumn
	{
		internal readonly double Left;
		internal Tile First;
		internal TileColumn Next;

		internal TileColumn(double left)
		{
			this.Left = left;
		}
	}
}
