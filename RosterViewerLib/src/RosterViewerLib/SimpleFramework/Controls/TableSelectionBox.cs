using System.Collections.Generic;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A selection of whole cells in a virtual table: the rows and the columns FirstColumn to
	/// LastColumn, the rectangle drawn for it and the unsnapped rectangle the mouse dragged. It is
	/// shown on its own visual on the table's z layer.
	/// </summary>
	internal class TableSelectionBox : SelectionBoxBase
	{
		internal readonly SRect MouseRect;
		internal readonly SRect DrawnRect;
		internal readonly int FirstColumn;
		internal readonly int LastColumn;
		internal List<int> Rows = new List<int>();
		internal readonly VirtualTable parent;
		private readonly int zIndex;
		private readonly SDrawingVisualWrapper visual = new SDrawingVisualWrapper();

		internal TableSelectionBox(SRect mouseRect, SRect drawnRect, int firstColumn, int lastColumn, int zIndex, VirtualTable parent)
		{
			this.MouseRect = mouseRect;
			this.DrawnRect = drawnRect;
			this.FirstColumn = firstColumn;
			this.LastColumn = lastColumn;
			this.zIndex = zIndex;
			this.parent = parent;
		}

		internal override SimpleFrameworkElement Parent => parent;

		internal IDrawingContext RenderOpen()
		{
			return visual.RenderOpen();
		}

		internal override bool AddToParent()
		{
			parent.AddDrawingVisual(visual, zIndex);
			return true;
		}

		internal override bool RemoveFromParent()
		{
			parent.RemoveDrawingVisual(visual, zIndex);
			return true;
		}
	}
}
