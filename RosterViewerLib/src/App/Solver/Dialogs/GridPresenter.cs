/*
 * Draws the header strip of a shift timeline grid and copies selected header columns to the
 * clipboard. The presenter takes its geometry from a ShiftTimelineLayout and its days from that
 * layout's source. CreateTile paints the background, the horizontal band lines and the outer
 * borders, then adds cell visuals for each column that overlaps the tile. CreateCellVisuals
 * renders one day per column: a centred date caption, then a period number and a rotated start
 * time for each slot. RebuildHighlight redraws a one-slot-wide highlight marker that the base
 * class moves through the shared translateTransform.
 */
using ConstraintsBrowser;
using CoverGrid;
using ShiftSolver;
using Optimization;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;
using System;
using System.Collections.Generic;
using System.Text;

namespace App.Solver.Dialogs
{
	internal class GridPresenter : InteractionHandler
	{
		private ShiftTimelineLayout layout;
		/// <summary>
		/// Table width, fixed at construction from the layout's GetRowTop for the days' total
		/// column count.
		/// </summary>
		private double horzIntervalD;

		override internal double TableHeight
		{
			get { return layout.GetTotalHeight(); }
		}

		override public double ContentHeight
		{
			get { return layout.GetTotalHeight(); }
		}

		override internal double TableWidth
		{
			get { return horzIntervalD; }
		}

		/// <summary>
		/// The header is a single row, so every tile and cell visual uses row 0.
		/// </summary>
		override protected int RowCount
		{
			get { return 1; }
		}

		internal GridPresenter(ShiftTimelineLayout parent)
		{
			layout = parent;
			RosterDays sln = layout.GetSource().GetDays();
			double hi = layout.GetRowTop(sln.ColumnCount);
			horzIntervalD = hi;
		}
		protected override Tile CreateTile(double tileLeft, double row)
		{
			TileVisual left = new TileVisual(0);
			IDrawingContext renderOpen = left.RenderOpen();
			DrawTileBackground(renderOpen, tileLeft, row, Theme.Current.BackgroundBrush);
			double width = TableWidth;
			// Right edge of the unclipped tile, also used below to end the column loop and to test
			// for the right border.
			double right = tileLeft + tileWidth;
			double actualWidth;
			// Clips the last tile to the table. For example, tileLeft 0, tileWidth 500 and
			// TableWidth 300 give actualWidth 300.
			if ((tileLeft + tileWidth) > TableWidth)
			{
				actualWidth = TableWidth - tileLeft;
			}
			else
			{
				actualWidth = tileWidth;
			}
			if (actualWidth > 0)
			{
				// Three horizontal rules separate the header, the day-label band and the
				// time-label band, each offset by the previous band's height.
				SPoint left1 = new SPoint(0, layout.HeaderHeight);
				SPoint right1 = new SPoint(tileLeft + actualWidth, layout.HeaderHeight);
				DrawingHelper.DrawLine(renderOpen, Theme.Current.ThinDarkPen, left1, right1);

				left1.Y += layout.DayLabelHeight;
				right1.Y += layout.DayLabelHeight;
				DrawingHelper.DrawLine(renderOpen, Theme.Current.ThinDarkPen, left1, right1);

				left1.Y += layout.TimeLabelHeight;
				right1.Y += layout.TimeLabelHeight;
				DrawingHelper.DrawLine(renderOpen, Theme.Current.ThinDarkPen, left1, right1);
			}

			// Only the first tile draws the left border, at LeftOffset, over the header and
			// day-label bands.
			if (DoubleTolerance.AreEqual(tileLeft, 0))
			{
				double height = (layout.HeaderHeight + layout.DayLabelHeight);
				DrawColumnLeftBorder(renderOpen, Theme.Current.DayColumnPen, new SPoint(layout.LeftOffset, 0), new SPoint(layout.LeftOffset, height));
			}

			double t = width;
			double s = tileLeft;
			double end = right;
			// Draws the right border only in the tile whose span contains the table's right edge.
			// In the example above, 300 lies within 0..500.
			if (t >= s && t <= end)
			{
				double height = (layout.HeaderHeight + layout.DayLabelHeight);
				DrawColumnRightBorder(renderOpen, Theme.Current.DayColumnPen, new SPoint(t, 0), new SPoint(t, height));
			}

			renderOpen.Close();
			AddVisual(left);

			Tile tile = new Tile(row, 0, 0);
			tile.Add(left);

			// Stops at the first column starting at or beyond the tile's right edge, which relies
			// on column spans increasing. Columns ending at or before tileLeft are skipped, so
			// only overlapping columns get visuals.
			for (int c = 0; c < layout.GetRowCount(); c++)
			{
				var (headerStart, headerEnd) = GetColumnBounds(c);
				if (headerStart >= right)
				{
					break;
				}
				if (headerEnd > tileLeft)
				{
					AddCellVisuals(tile, 0, c);
				}
			}

			return tile;
		}

		public override void Copy()
		{
			// Copies only when a visible table selection box exists; any other box type is
			// ignored.
			if (!SelectionBoxManager.Current.IsVisible || SelectionBoxManager.Current.Box == null ||
					!(SelectionBoxManager.Current.Box is TableSelectionBox))
			{
				return;
			}
			TableSelectionBox box = (TableSelectionBox)SelectionBoxManager.Current.Box;

			RosterDays sln = layout.GetSource().GetDays();

			StringBuilder sb = new StringBuilder();
			StringBuilder sb2 = new StringBuilder();
			// Builds two tab-separated lines: period numbers on the first and HH:mm start times on
			// the second. Only the first line gets a line break.
			for (int i = box.FirstColumn; i <= box.LastColumn; i++)
			{
				if (i > box.FirstColumn)
				{
					sb.Append("\t");
					sb2.Append("\t");
				}

				string period;
				// Numbers above 999 are shortened to their first digit plus "...", so 1234 becomes
				// "1...".
				if (i <= 999)
				{
					period = (i).ToString();
				}
				else
				{
					char ch = ((i).ToString())[0];
					period = ch + "...";
				}

				DateTime cellStartTime = sln.GetColumnTime(i);
				string time = cellStartTime.ToString("HH:mm");

				sb.Append(period);
				sb2.Append(time);
			}

			sb.AppendLine();
			WindowInterface.Current.ClipboardSetDataObject(sb.ToString() + sb2.ToString(), true);
		}

		protected override string GetCellValue(int r, int cc)
		{
			return "";
		}

		protected override (double, double) GetColumnBounds(int cc)
		{
			return layout.GetSlotSpan(cc);
		}

		protected override (double, double) GetCellHorizontalContentBounds(int row, int col)
		{
			return GetColumnBounds(col);
		}

		protected override List<CellVisual> CreateCellVisuals(int row, int col)
		{
			CellVisual tileMemberVisual = new CellVisual(row, col, 2);
			IDrawingContext renderOpen = tileMemberVisual.RenderOpen();

			RosterDays sln = layout.GetSource().GetDays();
			int timeStepSize = sln.SlotMinutes;

			// Column col is treated as a day index into sln.Days, and w starts at the right edge
			// of that day's first slot.
			double cellLeft = GetColumnBounds(col).Item1;
			double top = layout.HeaderHeight + layout.DayLabelHeight + layout.TimeLabelHeight;
			// Places the small period numbers vertically inside the day-label band, 8 units being
			// taken off its height before halving.
			double lineHeight = (layout.DayLabelHeight - 8) / 2.0 - 1;
			SPoint topTextPoint = new SPoint(cellLeft, layout.HeaderHeight + lineHeight);
			SPoint bottomTextPoint = new SPoint(cellLeft, top + layout.LeftAdjust);
			var y1 = layout.HeaderHeight;
			var y2 = layout.HeaderHeight + layout.DayLabelHeight;
			double w = (double)(cellLeft + layout.RowHeight);
			RosterDay day = sln.Days[col];
			int period = day.FirstColumn;
			DateTime time = day.GetStart();
			// Width of the whole day. For example, 4 slots with RowHeight 24 give 96.
			double actualWidth = (long)day.GetColumnCount() * layout.RowHeight;

			SimpleFormattedText dayText = new SimpleFormattedText(
				time.DayOfWeek.ToString().Substring(0, 3) + " " +
				time.ToShortDateString() + " (" + col + ")",
				Theme.Current.Culture,
				Theme.Current.DefaultGlyphTypeface, 11);
			double dayTextWidth = dayText.Width;
			// Centres the full caption (short weekday, date, column index) when it fits. Otherwise
			// it tries the caption without the weekday, and draws no caption if that does not fit
			// either. Text 60 wide in 96 gets an offset of 18 from cellLeft.
			if (dayTextWidth < actualWidth)
			{
				double wOffset = ((actualWidth - dayTextWidth) / 2.0);
				double textLeft = (w - layout.RowHeight) + wOffset;
				DrawingHelper.DrawText(renderOpen, dayText, Theme.Current.ForegroundBrush, new SPoint(textLeft, layout.SeparatorGap));
			}
			else
			{
				SimpleFormattedText dayText2 = new SimpleFormattedText(
					time.ToShortDateString() + " (" + col + ")",
					Theme.Current.Culture,
					Theme.Current.DefaultGlyphTypeface, 11);
				double dayText2Width = dayText2.Width;
				if (dayText2Width < actualWidth)
				{
					double wOffset = ((actualWidth - dayText2Width) / 2.0);
					double textLeft = (w - layout.RowHeight) + wOffset;
					DrawingHelper.DrawText(renderOpen, dayText2, Theme.Current.ForegroundBrush, new SPoint(textLeft, layout.SeparatorGap));
				}
			}

			for (int i = 0; i < day.GetColumnCount(); i++)
			{
				// Inner slot boundaries get a thin line across the day-label band only. The day's
				// last boundary gets a full-height day line, unless this is the final day.
				if (i < day.GetColumnCount() - 1)
				{
					DrawingHelper.DrawLine(renderOpen, Theme.Current.ColumnPen, new SPoint(w, y1), new SPoint(w, y2));
				}
				else
				{
					if (col < sln.DayCount - 1)
					{
						DrawingHelper.DrawLine(renderOpen, Theme.Current.DayColumnPen, new SPoint(w, 0), new SPoint(w, y2));
					}
				}

				string strTextRow1;
				if (period <= 999)
				{
					strTextRow1 = period.ToString();
				}
				else
				{
					char ch = period.ToString()[0];
					strTextRow1 = ch + "...";
				}

				SimpleFormattedText text1 = new SimpleFormattedText(strTextRow1, Theme.Current.Culture,
					Theme.Current.DefaultGlyphTypeface, 8);
				// Centres the size-8 period number within its slot.
				double stepWidthOffset = (layout.RowHeight - text1.Width) / 2.0;
				topTextPoint.X = w - layout.RowHeight + stepWidthOffset;
				DrawingHelper.DrawText(renderOpen, text1, Theme.Current.ForegroundBrush, topTextPoint);

				string strTextRow2 = time.ToString("HH:mm");
				bottomTextPoint.X = w - layout.RowHeight + 0;
				IDrawingContext pDtx = renderOpen;
				// The time label is drawn rotated -90 degrees about its anchor at the slot's left
				// edge. Each PushTransform must be matched by the Pop below.
				SRotateTransform rt = GraphicsInterface.Current.CreateRotateTransform(-90, bottomTextPoint.X, bottomTextPoint.Y);
				pDtx.PushTransform(rt);
				SimpleFormattedText text2 = new SimpleFormattedText(strTextRow2, Theme.Current.Culture,
					Theme.Current.DefaultGlyphTypeface, 11);
				DrawingHelper.DrawText(renderOpen, text2, Theme.Current.ForegroundBrush, bottomTextPoint);
				renderOpen.Pop();

				// Advances to the next slot: the time moves by SlotMinutes, the period by one and
				// w by one slot width.
				time = time.AddMinutes(timeStepSize);
				period++;
				w += layout.RowHeight;

				// After the last slot, the day's end time is also drawn at its right edge, when a
				// separator follows or this is the last day. A day starting 08:00 with four
				// 30-minute slots shows 08:00, 08:30, 09:00 and 09:30, plus 10:00 at the end.
				if ((i == day.GetColumnCount() - 1) && (layout.SeparatorAfter[col] || (col == sln.DayCount - 1)))
				{
					string strTextRow2a = time.ToString("HH:mm");
					bottomTextPoint.X = w - layout.RowHeight + 0;
					renderOpen.PushTransform(GraphicsInterface.Current.CreateRotateTransform(-90, bottomTextPoint.X, bottomTextPoint.Y));
					SimpleFormattedText text2a = new SimpleFormattedText(strTextRow2a, Theme.Current.Culture,
						Theme.Current.DefaultGlyphTypeface, 11);
					DrawingHelper.DrawText(renderOpen, text2a, Theme.Current.ForegroundBrush, bottomTextPoint);
					renderOpen.Pop();
				}
			}

			if (layout.SeparatorAfter[col])
			{
				// draw border
				double left2 = w - layout.RowHeight + layout.SeparatorWidth;
				DrawingHelper.DrawLine(renderOpen, Theme.Current.DayColumnPen, new SPoint(left2, 0), new SPoint(left2, y2));

				SRect r = new SRect(left2 - layout.SeparatorWidth, 0, (double)layout.SeparatorWidth, y2);
				DrawingHelper.DrawRectangle(renderOpen, Theme.Current.BetweenDaysBrush, null, r);
			}

			renderOpen.Close();

			return new List<CellVisual>(1) { tileMemberVisual };
		}

		override protected void RebuildHighlight()
		{
			// Keeps the previous highlight's opacity so that replacing the visual does not reset
			// its visible state. A first build starts at 0.
			double num = 0;
			if (highlightVisual != null)
			{
				num = highlightVisual.Opacity;
				highlightVisual.Transform = null;
				RemoveVisual(highlightVisual);
			}

			highlightVisual = new TileVisual(3);
			IDrawingContext renderOpen = highlightVisual.RenderOpen();

			double top = layout.HeaderHeight;
			double bottom = layout.HeaderHeight + layout.DayLabelHeight;
			double timeLabelBottom = layout.HeaderHeight + layout.DayLabelHeight + layout.TimeLabelHeight;

			double height = layout.DayLabelHeight + layout.TimeLabelHeight;

			// Draws a slot-wide fill over the day and time label bands, with short edge ticks at
			// the top and bottom. All shapes are at x = 0, and the shared translateTransform
			// positions them.
			DrawingHelper.DrawRectangle(renderOpen, Theme.Current.HighlightBrush, null,
					new SRect(0, top, layout.RowHeight, height - 1));
			DrawingHelper.DrawLine(renderOpen, Theme.Current.HighlightBorderPen, new SPoint(0, top), new SPoint(0, bottom + 3));
			DrawingHelper.DrawLine(renderOpen, Theme.Current.HighlightBorderPen, new SPoint(layout.RowHeight, top), new SPoint(layout.RowHeight, bottom + 3));
			DrawingHelper.DrawLine(renderOpen, Theme.Current.HighlightBorderPen, new SPoint(0, timeLabelBottom - 5), new SPoint(0, timeLabelBottom - 1));
			DrawingHelper.DrawLine(renderOpen, Theme.Current.HighlightBorderPen, new SPoint(layout.RowHeight, timeLabelBottom - 5), new SPoint(layout.RowHeight, timeLabelBottom - 1));

			highlightVisual.Opacity = num;
			renderOpen.Close();
			highlightVisual.Transform = translateTransform;
			AddVisual(highlightVisual);
		}


	}
}
