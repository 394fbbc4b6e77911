using System;
using System.Collections.Generic;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// Two scroll bars that move groups of virtual tables together: the horizontal bar scrolls
	/// the first group sideways and the vertical bar scrolls the second group up and down. The
	/// first table of a group gives the bar its range; the others follow it as far as their own
	/// content allows. A null group has no tables.
	/// </summary>
	internal class TrackPair
	{
		private const double wheelStep = 48;

		private readonly List<VirtualTable> horizontalTables;
		private readonly List<VirtualTable> verticalTables;

		internal readonly SimpleScrollBar HorizontalScrollbar = new SimpleScrollBar(false);
		internal readonly SimpleScrollBar VerticalScrollbar = new SimpleScrollBar(true);

		internal TrackPair(List<VirtualTable> horizontalTables, List<VirtualTable> verticalTables)
		{
			this.horizontalTables = horizontalTables ?? new List<VirtualTable>();
			this.verticalTables = verticalTables ?? new List<VirtualTable>();
			HorizontalScrollbar.Scroll += (sender, e) => ScrollHorizontal(HorizontalScrollbar.Value + e.Delta);
			VerticalScrollbar.Scroll += (sender, e) => ScrollVertical(VerticalScrollbar.Value + e.Delta);
		}

		/// <summary>
		/// One wheel step: a positive sign scrolls up.
		/// </summary>
		internal void ScrollBy(int sign)
		{
			ScrollVertical(VerticalScrollbar.Value - sign * wheelStep);
		}

		/// <summary>
		/// Lines every table of a group up with the group's first table again, so their headers
		/// stay in step after a table was rebuilt, and sets the bars.
		/// </summary>
		internal void AdjustHeaderPad()
		{
			AdjustScrollbars();
			if (horizontalTables.Count > 0)
			{
				ScrollHorizontal(horizontalTables[0].ViewportLeft);
			}
			if (verticalTables.Count > 0)
			{
				ScrollVertical(verticalTables[0].ViewportTop);
			}
		}

		/// <summary>
		/// Sets the bars' ranges from the first tables' content and viewports.
		/// </summary>
		internal void AdjustScrollbars()
		{
			if (horizontalTables.Count > 0)
			{
				VirtualTable table = horizontalTables[0];
				HorizontalScrollbar.Maximum = Math.Max(0, table.ContentWidth - table.ViewportWidth);
				HorizontalScrollbar.Value = table.ViewportLeft;
				HorizontalScrollbar.ViewportSize = table.ViewportWidth;
			}
			if (verticalTables.Count > 0)
			{
				VirtualTable table = verticalTables[0];
				VerticalScrollbar.Maximum = Math.Max(0, table.ContentHeight - table.ViewportHeight);
				VerticalScrollbar.Value = table.ViewportTop;
				VerticalScrollbar.ViewportSize = table.ViewportHeight;
			}
			HorizontalScrollbar.Refresh();
			VerticalScrollbar.Refresh();
		}

		/// <summary>
		/// Scrolls the vertical group by a delta (a table's scroll event).
		/// </summary>
		internal void ScrollVerticalBy(double delta)
		{
			ScrollVertical(VerticalScrollbar.Value + delta);
		}

		/// <summary>
		/// Scrolls the horizontal group by a delta (a table's scroll event).
		/// </summary>
		internal void ScrollHorizontalBy(double delta)
		{
			ScrollHorizontal(HorizontalScrollbar.Value + delta);
		}

		private void ScrollHorizontal(double left)
		{
			left = Math.Max(0, Math.Min(left, HorizontalScrollbar.Maximum));
			foreach (VirtualTable table in horizontalTables)
			{
				table.ViewportLeft = Math.Max(0, Math.Min(left, table.ContentWidth - table.ViewportWidth));
				table.AddRemoveTiles();
			}
			HorizontalScrollbar.Value = left;
			HorizontalScrollbar.Refresh();
		}

		private void ScrollVertical(double top)
		{
			top = Math.Max(0, Math.Min(top, VerticalScrollbar.Maximum));
			foreach (VirtualTable table in verticalTables)
			{
				table.ViewportTop = Math.Max(0, Math.Min(top, table.ContentHeight - table.ViewportHeight));
				table.AddRemoveTiles();
			}
			VerticalScrollbar.Value = top;
			VerticalScrollbar.Refresh();
		}
	}
}
