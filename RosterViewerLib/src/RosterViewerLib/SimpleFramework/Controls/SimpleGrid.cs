using System;
using System.Collections.Generic;
using Optimization;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// Lays its cell contents out in columns and rows. Pixel tracks get their length and star
	/// tracks share what is left in proportion to their stars; every track is kept within its
	/// minimum and maximum. A content spans the tracks its CellProperties give, less the padding.
	/// Cells are addressed column first, then row. Splitters placed in a cell move the tracks on
	/// either side of them.
	/// </summary>
	public class SimpleGrid : SimpleFrameworkElement
	{
		private readonly Track[] columns;
		private readonly Track[] rows;
		private readonly Dictionary<SimpleFrameworkElement, Cell> cells = new Dictionary<SimpleFrameworkElement, Cell>();

		public bool ShowGridLines { get; set; }

		public SimpleGrid(int columnCount, int rowCount)
		{
			columns = CreateTracks(columnCount);
			rows = CreateTracks(rowCount);
		}

		public void SetColWidth(int col, double minWidth, SimpleGridLength width)
		{
			columns[col].Set(minWidth, width, double.PositiveInfinity);
		}

		public void SetRowHeight(int row, double minHeight, SimpleGridLength height)
		{
			SetRowHeight(row, minHeight, height, double.PositiveInfinity);
		}

		public void SetRowHeight(int row, double minHeight, SimpleGridLength height, double maxHeight)
		{
			rows[row].Set(minHeight, height, maxHeight);
		}

		/// <summary>
		/// The width the column got in the last layout.
		/// </summary>
		public double GetColWidth(int col)
		{
			return columns[col].ActualSize;
		}

		/// <summary>
		/// The height the row got in the last layout.
		/// </summary>
		public double GetRowHeight(int row)
		{
			return rows[row].ActualSize;
		}

		/// <summary>
		/// Puts a content in a cell, in place of the one there before.
		/// </summary>
		public void SetCellContent(int col, int row, SimpleFrameworkElement content, CellProperties properties = null)
		{
			RemoveCellContent(col, row);
			cells[content] = new Cell(col, row, properties ?? new CellProperties());
			AddChild(content);
		}

		public void RemoveCellContent(int col, int row)
		{
			foreach (KeyValuePair<SimpleFrameworkElement, Cell> cell in new List<KeyValuePair<SimpleFrameworkElement, Cell>>(cells))
			{
				if (cell.Value.Col == col && cell.Value.Row == row)
				{
					cells.Remove(cell.Key);
					RemoveChild(cell.Key);
				}
			}
		}

		public void RemoveAllContent()
		{
			cells.Clear();
			ClearChildren();
		}

		protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
		{
			ClearDrawingVisuals();
			Arrange(columns, newContainerSize.Width);
			Arrange(rows, newContainerSize.Height);
			if (ShowGridLines)
			{
				DrawGridLines(newContainerSize);
			}
			foreach (KeyValuePair<SimpleFrameworkElement, Cell> cell in cells)
			{
				CellProperties properties = cell.Value.Properties;
				int lastCol = Math.Min(cell.Value.Col + properties.ColSpan, columns.Length) - 1;
				int lastRow = Math.Min(cell.Value.Row + properties.RowSpan, rows.Length) - 1;
				double left = columns[cell.Value.Col].Offset + properties.leftpadding;
				double top = rows[cell.Value.Row].Offset + properties.toppadding;
				double width = columns[lastCol].Offset + columns[lastCol].ActualSize - properties.rightpadding - left;
				double height = rows[lastRow].Offset + rows[lastRow].ActualSize - properties.bottompadding - top;
				cell.Key.Redraw(new SPoint(newOrigin.X + left, newOrigin.Y + top), new SSize(Math.Max(0, width), Math.Max(0, height)));
			}
		}

		/// <summary>
		/// Moves the boundary of the tracks on either side of a splitter by delta pixels, as far as
		/// their minimums and maximums allow. A pixel track keeps its new size; a star track takes
		/// what the window leaves, and two star tracks share in their new proportion.
		/// </summary>
		internal void MoveSplitter(SimpleFrameworkElement splitter, double delta, bool moveRows)
		{
			if (!cells.TryGetValue(splitter, out Cell cell))
			{
				return;
			}
			Track[] tracks = moveRows ? rows : columns;
			int index = moveRows ? cell.Row : cell.Col;
			if (index < 1 || index + 1 >= tracks.Length)
			{
				return;
			}
			Track before = tracks[index - 1];
			Track after = tracks[index + 1];
			delta = Math.Max(delta, Math.Max(before.MinSize - before.ActualSize, after.ActualSize - after.MaxSize));
			delta = Math.Min(delta, Math.Min(before.MaxSize - before.ActualSize, after.ActualSize - after.MinSize));
			if (delta == 0)
			{
				return;
			}
			double beforeSize = before.ActualSize + delta;
			double afterSize = after.ActualSize - delta;
			bool bothStars = before.Length.GridUnitType == SimpleGridUnitType.Star && after.Length.GridUnitType == SimpleGridUnitType.Star;
			before.Resize(beforeSize, bothStars);
			after.Resize(afterSize, bothStars);
			Refresh();
		}

		private void DrawGridLines(SSize size)
		{
			SDrawingVisualWrapper visual = new SDrawingVisualWrapper();
			IDrawingContext drawingContext = visual.RenderOpen();
			Pen pen = new Pen(SBrushes.Red, SimpleGraphicsInterface.PixelWidth) { DashStyle = SDashStyles.Dot };
			foreach (Track column in columns)
			{
				DrawingHelper.DrawLine(drawingContext, pen, new SPoint(column.Offset, 0), new SPoint(column.Offset, size.Height));
			}
			foreach (Track row in rows)
			{
				DrawingHelper.DrawLine(drawingContext, pen, new SPoint(0, row.Offset), new SPoint(size.Width, row.Offset));
			}
			drawingContext.Close();
			AddDrawingVisual(visual, 0);
		}

		private static Track[] CreateTracks(int count)
		{
			Track[] tracks = new Track[count];
			for (int i = 0; i < count; i++)
			{
				tracks[i] = new Track();
			}
			return tracks;
		}

		/// <summary>
		/// Sizes the tracks of one direction to a total: pixel tracks first, then the stars share
		/// the rest. A star whose share breaks its minimum or maximum is fixed at that bound and
		/// the others share again.
		/// </summary>
		private static void Arrange(Track[] tracks, double total)
		{
			double remaining = total;
			List<Track> stars = new List<Track>();
			foreach (Track track in tracks)
			{
				if (track.Length.GridUnitType == SimpleGridUnitType.Star)
				{
					stars.Add(track);
				}
				else
				{
					track.ActualSize = Clamp(track.Length.Value, track);
					remaining -= track.ActualSize;
				}
			}
			bool fixedOne = true;
			while (fixedOne && stars.Count > 0)
			{
				fixedOne = false;
				double weights = 0;
				foreach (Track star in stars)
				{
					weights += star.Length.Value;
				}
				double available = Math.Max(0, remaining);
				foreach (Track star in stars)
				{
					double share = weights > 0 ? available * star.Length.Value / weights : 0;
					double size = Clamp(share, star);
					if (size != share)
					{
						star.ActualSize = size;
						remaining -= size;
						stars.Remove(star);
						fixedOne = true;
						break;
					}
					star.ActualSize = share;
				}
			}
			double offset = 0;
			foreach (Track track in tracks)
			{
				track.Offset = offset;
				offset += track.ActualSize;
			}
		}

		private static double Clamp(double size, Track track)
		{
			return Math.Max(track.MinSize, Math.Min(size, track.MaxSize));
		}

		private class Track
		{
			internal SimpleGridLength Length = new SimpleGridLength(1, SimpleGridUnitType.Star);
			internal double MinSize;
			internal double MaxSize = double.PositiveInfinity;
			internal double ActualSize;
			internal double Offset;

			internal void Set(double minSize, SimpleGridLength length, double maxSize)
			{
				this.MinSize = minSize;
				this.Length = length;
				this.MaxSize = maxSize;
			}

			internal void Resize(double size, bool keepStar)
			{
				if (Length.GridUnitType == SimpleGridUnitType.Pixel)
				{
					Length = new SimpleGridLength(size);
				}
				else if (keepStar)
				{
					Length = new SimpleGridLength(size, SimpleGridUnitType.Star);
				}
				ActualSize = size;
			}
		}

		private class Cell
		{
			internal readonly int Col;
			internal readonly int Row;
			internal readonly CellProperties Properties;

			internal Cell(int col, int row, CellProperties properties)
			{
				this.Col = col;
				this.Row = row;
				this.Properties = properties;
			}
		}
	}
}
