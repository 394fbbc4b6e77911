using System;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// Shows a scrollable element with a vertical bar at its right and a horizontal bar at its
	/// bottom. Always keeps a bar; AutoHide keeps its room but shows it only while the content is
	/// larger than the viewport; AutoCollapse gives the room to the content then. Scrolling moves
	/// the child's viewport within its content and raises the child's Scroll event so it redraws.
	/// </summary>
	internal class SimpleScrollViewer : SimpleFrameworkElement
	{
		private ScrollableFrameworkElement child;

		internal readonly SimpleScrollBar VerticalScrollBar = new SimpleScrollBar(true);
		internal readonly SimpleScrollBar HorizontalScrollBar = new SimpleScrollBar(false);
		internal ScrollBarVisibility VerticalScrollBarVisibility = ScrollBarVisibility.Always;
		internal ScrollBarVisibility HorizontalScrollBarVisibility = ScrollBarVisibility.Always;

		internal SimpleScrollViewer()
		{
			VerticalScrollBar.Scroll += (sender, e) => ScrollVertical(e.Delta);
			HorizontalScrollBar.Scroll += (sender, e) => ScrollHorizontal(e.Delta);
			AddChild(VerticalScrollBar);
			AddChild(HorizontalScrollBar);
		}

		internal double ScrollBarThickness => VerticalScrollBar.TrackThickness;

		internal ScrollableFrameworkElement Child
		{
			get => child;
			set
			{
				if (child != null)
				{
					RemoveChild(child);
				}
				child = value;
				if (child != null)
				{
					AddChild(child);
				}
			}
		}

		internal void ScrollVertical(double distance)
		{
			double top = Math.Max(0, Math.Min(child.ViewportTop + distance, child.ContentHeight - child.ViewportHeight));
			Scroll(top - child.ViewportTop, ScrollableElementEventType.Vertical);
		}

		internal void ScrollHorizontal(double distance)
		{
			double left = Math.Max(0, Math.Min(child.ViewportLeft + distance, child.ContentWidth - child.ViewportWidth));
			Scroll(left - child.ViewportLeft, ScrollableElementEventType.Horizontal);
		}

		private void Scroll(double delta, ScrollableElementEventType type)
		{
			if (delta == 0)
			{
				return;
			}
			if (type == ScrollableElementEventType.Vertical)
			{
				child.ViewportTop += delta;
			}
			else
			{
				child.ViewportLeft += delta;
			}
			child.RaiseScroll(new ScrollableElementEventArgs { ScrollEventType = type, Delta = delta });
			UpdateScrollBars();
		}

		/// <summary>
		/// Sets the bars from the child's content and viewport and draws them again.
		/// </summary>
		internal void UpdateScrollBars()
		{
			VerticalScrollBar.Maximum = Math.Max(0, child.ContentHeight - child.ViewportHeight);
			VerticalScrollBar.Value = child.ViewportTop;
			VerticalScrollBar.ViewportSize = child.ViewportHeight;
			HorizontalScrollBar.Maximum = Math.Max(0, child.ContentWidth - child.ViewportWidth);
			HorizontalScrollBar.Value = child.ViewportLeft;
			HorizontalScrollBar.ViewportSize = child.ViewportWidth;
			VerticalScrollBar.Refresh();
			HorizontalScrollBar.Refresh();
		}

		protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
		{
			double thickness = ScrollBarThickness;
			// The child is laid out once without collapsed bars, so it knows its content size.
			bool vertical = VerticalScrollBarVisibility != ScrollBarVisibility.AutoCollapse;
			bool horizontal = HorizontalScrollBarVisibility != ScrollBarVisibility.AutoCollapse;
			LayOutChild(newOrigin, newContainerSize, vertical, horizontal);
			if (!vertical && child.ContentHeight > child.ViewportHeight)
			{
				vertical = true;
			}
			if (!horizontal && child.ContentWidth > child.ViewportWidth)
			{
				horizontal = true;
			}
			LayOutChild(newOrigin, newContainerSize, vertical, horizontal);
			double width = Math.Max(0, newContainerSize.Width - (vertical ? thickness : 0));
			double height = Math.Max(0, newContainerSize.Height - (horizontal ? thickness : 0));
			UpdateScrollBars();
			bool showVertical = vertical && (VerticalScrollBarVisibility == ScrollBarVisibility.Always || VerticalScrollBar.Maximum > 0);
			bool showHorizontal = horizontal && (HorizontalScrollBarVisibility == ScrollBarVisibility.Always || HorizontalScrollBar.Maximum > 0);
			VerticalScrollBar.Redraw(new SPoint(newOrigin.X + width, newOrigin.Y), showVertical ? new SSize(thickness, height) : new SSize(0, 0));
			HorizontalScrollBar.Redraw(new SPoint(newOrigin.X, newOrigin.Y + height), showHorizontal ? new SSize(width, thickness) : new SSize(0, 0));
		}

		private void LayOutChild(SPoint origin, SSize size, bool vertical, bool horizontal)
		{
			double width = Math.Max(0, size.Width - (vertical ? ScrollBarThickness : 0));
			double height = Math.Max(0, size.Height - (horizontal ? ScrollBarThickness : 0));
			child.Redraw(origin, new SSize(width, height));
		}
	}
}
