/*
 * Draws a splitter as a bar of the given thickness across the full width (row splitter) or full
 * height (column splitter) of its container. A left-button press records the mouse position, sets
 * dragging and captures the mouse. Each move rounds the distance since the recorded point to whole
 * pixels and, if it is not zero, passes it to the parent SimpleGrid. Releasing the button ends the
 * drag and the capture.
 */
using Optimization;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A splitter fills its cell with its brush, shows a resize cursor and, while the left button
	/// is held, hands each whole-pixel move to the grid it is in.
	/// </summary>
	public abstract class GridSplitterBase : SimpleFrameworkElement
	{
		private readonly SBrush brush;
		private readonly double thickness;
		/// <summary>
		/// True for a bar that moves rows (north-south cursor, thickness as height); false for one
		/// that moves columns (east-west cursor, thickness as width).
		/// </summary>
		private readonly bool movesRows;
		/// <summary>
		/// The mouse position already handed to the grid; it advances only by the deltas passed on.
		/// </summary>
		private SPoint lastDragPoint;
		private bool dragging;

		protected GridSplitterBase(SBrush brush, double thickness, bool movesRows)
		{
			this.brush = brush;
			this.thickness = thickness;
			this.movesRows = movesRows;
			Cursor = movesRows ? SCursorType.SizeNS : SCursorType.SizeWE;
		}

		protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
		{
			ClearDrawingVisuals();
			SDrawingVisualWrapper visual = new SDrawingVisualWrapper();
			IDrawingContext drawingContext = visual.RenderOpen();
			SRect bar = movesRows ? new SRect(0, 0, newContainerSize.Width, thickness) : new SRect(0, 0, thickness, newContainerSize.Height);
			DrawingHelper.DrawRectangle(drawingContext, brush, null, bar);
			drawingContext.Close();
			AddDrawingVisual(visual, 0);
		}

		protected override void OnMouseDown(object sender, SimpleMouseButtonEventArgs e)
		{
			if (e.ChangedButton != SMouseButton.Left)
			{
				return;
			}
			lastDragPoint = InputInterface.Current.GetMousePosition();
			dragging = true;
			// Capturing keeps move and up events coming while the pointer leaves the thin bar.
			CaptureMouse();
			e.Handled = true;
		}

		protected override void OnMouseMove(object sender, SimpleMouseEventArgs e)
		{
			// Moves are ignored unless a drag is under way and the parent is a SimpleGrid.
			if (!dragging || !(Parent is SimpleGrid grid))
			{
				return;
			}
			SPoint position = InputInterface.Current.GetMousePosition();
			double delta = movesRows ? SimpleGraphicsInterface.RoundToExactPixelsY(position.Y - lastDragPoint.Y) : SimpleGraphicsInterface.RoundToExactPixelsX(position.X - lastDragPoint.X);
			if (delta != 0)
			{
				grid.MoveSplitter(this, delta, movesRows);
				// Advancing by delta rather than to position keeps the unrounded rest: if
				// lastDragPoint.Y is 100, the mouse is at 102.6 and delta comes out as 2, the
				// point becomes 102 and the 0.6 counts toward the next move.
				lastDragPoint = movesRows ? new SPoint(lastDragPoint.X, lastDragPoint.Y + delta) : new SPoint(lastDragPoint.X + delta, lastDragPoint.Y);
			}
			e.Handled = true;
		}

		protected override void OnMouseUp(object sender, SimpleMouseButtonEventArgs e)
		{
			if (dragging)
			{
				dragging = false;
				ReleaseMouseCapture();
				e.Handled = true;
			}
		}
	}
}
