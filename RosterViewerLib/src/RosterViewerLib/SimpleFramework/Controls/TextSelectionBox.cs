using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A selected range of a text box's text, from caret index LeftIndex to RightIndex on the given
	/// rows, with the caret at caretIndex. It is shown on its own visual on the text box's z layer.
	/// </summary>
	internal class TextSelectionBox : SelectionBoxBase
	{
		internal readonly SRect DrawnRect;
		internal readonly int LeftIndex;
		internal readonly int RightIndex;
		internal readonly int caretIndex;
		internal int[] Rows;
		internal readonly SDrawingVisualWrapper Visual = new SDrawingVisualWrapper();
		private readonly SimpleTextBox parent;
		private readonly int zIndex;

		internal TextSelectionBox(SRect mouseRect, SRect drawnRect, int leftIndex, int rightIndex, int zIndex, SimpleTextBox parent, int caretIndex)
		{
			this.DrawnRect = drawnRect;
			this.LeftIndex = leftIndex;
			this.RightIndex = rightIndex;
			this.zIndex = zIndex;
			this.parent = parent;
			this.caretIndex = caretIndex;
		}

		internal override SimpleFrameworkElement Parent => parent;

		internal IDrawingContext RenderOpen()
		{
			return Visual.RenderOpen();
		}

		internal override bool AddToParent()
		{
			parent.AddDrawingVisual(Visual, zIndex);
			return true;
		}

		internal override bool RemoveFromParent()
		{
			parent.RemoveDrawingVisual(Visual, zIndex);
			return true;
		}
	}
}
