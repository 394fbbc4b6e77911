/*
 * Draws a track with a thumb whose size and place come from Maximum, Value and ViewportSize, and
 * turns presses and drags into Scroll events with a content distance. Value is only read here, so
 * the thumb moves only once the owner sets Value and redraws. A drag runs from OnMouseDown through
 * OnMouseMove to OnMouseUp, sharing dragging and lastDragPosition and holding mouse capture in
 * between.
 */
using System;
using Optimization;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A scroll bar over a range of 0 to Maximum, with a thumb sized by the share of the content
	/// the viewport shows. Dragging the thumb, or pressing the track beside it to move a page,
	/// raises Scroll with the distance asked for; the owner scrolls and sets Value.
	/// </summary>
	internal class SimpleScrollBar : SimpleFrameworkElement
	{
		private const double minThumbLength = 16;

		internal readonly bool IsVertical;
		internal double Maximum;
		internal double Value;
		internal double ViewportSize;
		internal double TrackThickness = 16;

		private bool dragging;
		private double lastDragPosition;

		internal event EventHandler<ScrollableElementEventArgs> Scroll;

		internal SimpleScrollBar(bool isVertical)
		{
			this.IsVertical = isVertical;
		}

		private double TrackLength => IsVertical ? Container.Height : Container.Width;

		/// <summary>
		/// The thumb takes the viewport's share of viewport plus scrollable range, kept between
		/// minThumbLength and the whole track: track 200, viewport 100, Maximum 300 gives 200 * 100
		/// / 400 = 50.
		/// </summary>
		private double ThumbLength => Maximum <= 0 ? TrackLength : Math.Min(TrackLength, Math.Max(minThumbLength, TrackLength * ViewportSize / (ViewportSize + Maximum)));

		/// <summary>
		/// Value / Maximum is clamped to 0..1 and spread over the room the thumb can move in: with
		/// a 50 thumb on a 200 track and Value 150 of 300, the thumb starts at 150 * 0.5 = 75.
		/// </summary>
		private double ThumbStart => Maximum <= 0 ? 0 : (TrackLength - ThumbLength) * Math.Min(1, Math.Max(0, Value / Maximum));

		protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
		{
			ClearDrawingVisuals();
			SDrawingVisualWrapper visual = new SDrawingVisualWrapper();
			IDrawingContext drawingContext = visual.RenderOpen();
			DrawingHelper.DrawRectangle(drawingContext, SBrushes.WhiteSmoke, null, new SRect(newContainerSize));
			if (Maximum > 0)
			{
				// The thumb is inset 2 pixels from each side of the track across its thickness.
				SRect thumb = IsVertical ? new SRect(2, ThumbStart, newContainerSize.Width - 4, ThumbLength) : new SRect(ThumbStart, 2, ThumbLength, newContainerSize.Height - 4);
				DrawingHelper.DrawRectangle(drawingContext, SBrushes.DarkGray, null, thumb, 2, 2);
			}
			drawingContext.Close();
			AddDrawingVisual(visual, 0);
		}

		protected override void OnMouseDown(object sender, SimpleMouseButtonEventArgs e)
		{
			if (e.ChangedButton != SMouseButton.Left || Maximum <= 0)
			{
				return;
			}
			SPoint position = GetRelativeMousePosition();
			double along = IsVertical ? position.Y : position.X;
			// A press before the thumb pages back by one viewport, a press after it pages forward,
			// and a press on the thumb starts a drag.
			if (along < ThumbStart)
			{
				RaiseScroll(-ViewportSize);
			}
			else if (along > ThumbStart + ThumbLength)
			{
				RaiseScroll(ViewportSize);
			}
			else
			{
				dragging = true;
				lastDragPosition = along;
				CaptureMouse();
			}
			e.Handled = true;
		}

		protected override void OnMouseMove(object sender, SimpleMouseEventArgs e)
		{
			if (!dragging)
			{
				return;
			}
			SPoint position = GetRelativeMousePosition();
			double along = IsVertical ? position.Y : position.X;
			// Pixels are turned into content distance by the scale of movable track to range: with
			// 150 free pixels and Maximum 300, a 10 pixel move asks for 20. Without free room the
			// division is skipped.
			double free = TrackLength - ThumbLength;
			if (free > 0 && along != lastDragPosition)
			{
				RaiseScroll((along - lastDragPosition) * Maximum / free);
				// Each move reports only the distance since the previous one.
				lastDragPosition = along;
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

		private void RaiseScroll(double delta)
		{
			Scroll?.Invoke(this, new ScrollableElementEventArgs { ScrollEventType = IsVertical ? ScrollableElementEventType.Vertical : ScrollableElementEventType.Horizontal, Delta = delta });
		}
	}
}
