/*
 * Draws a framed box with an optional header set into its top edge, then hands the inner area to
 * its children. Each draw first finds the box's place and size in its container from margin,
 * alignment, Width and Height, keeps that as the bounding box, draws the frame and header, and
 * then redraws every child inside the box less the padding.
 */
using System;
using Optimization;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A framed box with a header on its top edge. It is placed in its container by its margin and
	/// alignment, like a panel, and lays its children out inside the frame less the padding.
	/// </summary>
	public class SimpleGroupBox : SimpleFrameworkElement
	{
		public string Header { get; set; }
		public double Height { get; set; } = 100;
		public double Width { get; set; } = 100;
		public SimpleThickness Margin { get; set; } = new SimpleThickness(0);
		public SimpleThickness Padding { get; set; } = new SimpleThickness(8);
		public SimpleHorizontalAlignment HorizontalAlignment { get; set; } = SimpleHorizontalAlignment.Stretch;
		public SimpleVerticalAlignment VerticalAlignment { get; set; } = SimpleVerticalAlignment.Stretch;

		private SRect boundingBox;

		public override SRect BoundingBox => boundingBox;

		protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
		{
			// Drops the visuals of the last draw so repeated redraws don't stack frames.
			ClearDrawingVisuals();
			DefaultTheme theme = Theme.Current;
			(SVector offset, SSize size) = LayoutFunctions.CalculateOffsetAndSize(Margin, HorizontalAlignment, Width, Container.Width, VerticalAlignment, Height, Container.Height);
			// The bounding box is relative to the container, while children below get absolute
			// points by adding Container.Location.
			boundingBox = new SRect(offset.X, offset.Y, size.Width, size.Height);

			SDrawingVisualWrapper visual = new SDrawingVisualWrapper();
			IDrawingContext drawingContext = visual.RenderOpen();
			SimpleFormattedText header = Header == null ? null : new SimpleFormattedText(Header, theme.Culture, theme.DefaultGlyphTypeface, 11);
			// The frame's top line runs through the middle of the header text.
			double frameTop = header == null ? 0 : header.Height / 2;
			// The frame height is kept from going negative when the box is shorter than half the
			// header.
			SRect frame = new SRect(offset.X, offset.Y + frameTop, size.Width, Math.Max(0, size.Height - frameTop));
			DrawingHelper.DrawRectangle(drawingContext, null, theme.ThinDarkPen, frame, theme.RectangleCornerRadiusX, theme.RectangleCornerRadiusY);
			if (header != null)
			{
				SPoint headerOrigin = new SPoint(offset.X + Padding.Left, offset.Y);
				// A background strip 2 pixels wider on each side hides the frame line behind the
				// text; with Padding.Left 8 and a 40-wide header it covers offset.X + 6 to
				// offset.X + 50.
				DrawingHelper.DrawRectangle(drawingContext, theme.BackgroundBrush, null, new SRect(headerOrigin.X - 2, headerOrigin.Y, header.Width + 4, header.Height));
				DrawingHelper.DrawText(drawingContext, header, theme.ForegroundBrush, headerOrigin);
			}
			drawingContext.Close();
			AddDrawingVisual(visual, 0);

			SPoint childOrigin = new SPoint(Container.Location.X + offset.X + Padding.Left, Container.Location.Y + offset.Y + Padding.Top);
			// Padding wider than the box gives children a zero size rather than a negative one.
			SSize childSize = new SSize(Math.Max(0, size.Width - Padding.Left - Padding.Right), Math.Max(0, size.Height - Padding.Top - Padding.Bottom));
			for (int i = 0; i < children.Count; i++)
			{
				children[i].Redraw(childOrigin, childSize);
			}
		}
	}
}
