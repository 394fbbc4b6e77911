using System;
using System.Collections.Generic;
using CoverGrid;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A scrollable canvas drawn in tiles of tileWidth by tileHeight. Only the tiles that meet the
	/// viewport exist: AddRemoveTiles creates the missing ones (CreateTile) and drops those that
	/// left it, and a visual is taken off the canvas once no tile holds it. The content is drawn in
	/// content coordinates and moved by the viewport position; mouse positions relative to the
	/// canvas are in content coordinates as well.
	/// </summary>
	public abstract class VirtualCanvas : ScrollableFrameworkElement
	{
		protected double tileWidth = 256;
		protected double tileHeight = 256;
		protected bool Debug = false;
		protected readonly Random rand = new Random();
		protected TileColumn firstColumn;

		internal SBrush BackgroundExternalBrush = Theme.Current.BackgroundBrush;

		private readonly STranslateTransform viewportTransform;
		private double viewportLeft;
		private double viewportTop;
		private SSize viewportSize;

		protected VirtualCanvas()
			: base(4)
		{
			viewportTransform = GraphicsInterface.Current.CreateTranslateTransform();
			ContainerVisual.VisualTransform = viewportTransform;
		}

		protected abstract Tile CreateTile(double tileLeft, double tileTop);

		protected abstract List<CellVisual> CreateCellVisuals(int row, int col);

		public override double ViewportLeft
		{
			get => viewportLeft;
			set
			{
				viewportLeft = value;
				UpdateViewport();
			}
		}

		public override double ViewportTop
		{
			get => viewportTop;
			set
			{
				viewportTop = value;
				UpdateViewport();
			}
		}

		public override SSize ViewportSize
		{
			get => viewportSize;
			set
			{
				viewportSize = value;
				UpdateViewport();
			}
		}

		public override double ViewportWidth => viewportSize.Width;

		public override double ViewportHeight => viewportSize.Height;

		public override SRect BoundingBox => new SRect(0, 0, ViewportWidth, ViewportHeight);

		public override SPoint GetRelativeMousePosition()
		{
			SPoint position = base.GetRelativeMousePosition();
			return new SPoint(position.X + viewportLeft, position.Y + viewportTop);
		}

		/// <summary>
		/// Shows the content from the viewport position and cuts it to the viewport.
		/// </summary>
		private void UpdateViewport()
		{
			viewportTransform.X = -viewportLeft;
			viewportTransform.Y = -viewportTop;
			Clip = new SRect(viewportLeft, viewportTop, viewportSize.Width, viewportSize.Height);
		}

		protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
		{
			ViewportSize = newContainerSize;
			AddRemoveTiles();
		}

		internal void AddVisual(TileVisual visual)
		{
			AddDrawingVisual(visual, visual.Layer);
		}

		protected virtual void RemoveVisual(TileVisual visual)
		{
			RemoveDrawingVisual(visual, visual.Layer);
		}

		/// <summary>
		/// Makes the tiles match the viewport: tiles that no longer meet it are dropped, the missing
		/// ones are created, and the columns and their tiles stay linked in order.
		/// </summary>
		internal void AddRemoveTiles()
		{
			int firstCol = (int)Math.Floor(viewportLeft / tileWidth);
			int lastCol = (int)Math.Ceiling((viewportLeft + viewportSize.Width) / tileWidth) - 1;
			int firstRow = (int)Math.Floor(viewportTop / tileHeight);
			int lastRow = (int)Math.Ceiling((viewportTop + viewportSize.Height) / tileHeight) - 1;
			Dictionary<int, TileColumn> columns = new Dictionary<int, TileColumn>();
			for (TileColumn column = firstColumn; column != null; column = column.Next)
			{
				int col = (int)Math.Round(column.Left / tileWidth);
				if (col < firstCol || col > lastCol)
				{
					for (Tile tile = column.First; tile != null; tile = tile.Next)
					{
						RemoveTile(tile);
					}
					continue;
				}
				Tile kept = null;
				Tile keptLast = null;
				for (Tile tile = column.First; tile != null; tile = tile.Next)
				{
					int row = (int)Math.Round(tile.Top / tileHeight);
					if (row < firstRow || row > lastRow)
					{
						RemoveTile(tile);
					}
					else if (kept == null)
					{
						kept = keptLast = tile;
					}
					else
					{
						keptLast = keptLast.Next = tile;
					}
				}
				if (keptLast != null)
				{
					keptLast.Next = null;
				}
				column.First = kept;
				columns[col] = column;
			}
			firstColumn = null;
			TileColumn previousColumn = null;
			for (int col = firstCol; col <= lastCol; col++)
			{
				if (!columns.TryGetValue(col, out TileColumn column))
				{
					column = new TileColumn(col * tileWidth);
				}
				Tile previousTile = null;
				Tile existing = column.First;
				for (int row = firstRow; row <= lastRow; row++)
				{
					Tile tile;
					if (existing != null && (int)Math.Round(existing.Top / tileHeight) == row)
					{
						tile = existing;
						existing = existing.Next;
					}
					else
					{
						tile = CreateTile(column.Left, row * tileHeight);
						tile.Next = existing;
					}
					if (previousTile == null)
					{
						column.First = tile;
					}
					else
					{
						previousTile.Next = tile;
					}
					previousTile = tile;
				}
				if (previousColumn == null)
				{
					firstColumn = column;
				}
				else
				{
					previousColumn.Next = column;
				}
				column.Next = null;
				previousColumn = column;
			}
		}

		/// <summary>
		/// The built tile that holds a point of the content, or null.
		/// </summary>
		internal Tile GetTile(SPoint point)
		{
			for (TileColumn column = firstColumn; column != null; column = column.Next)
			{
				if (point.X < column.Left || point.X >= column.Left + tileWidth)
				{
					continue;
				}
				for (Tile tile = column.First; tile != null; tile = tile.Next)
				{
					if (point.Y >= tile.Top && point.Y < tile.Top + tileHeight)
					{
						return tile;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Whether a point of the content lies inside the viewport.
		/// </summary>
		protected bool IsPointVisible(SPoint point)
		{
			return point.X >= ViewportLeft && point.X <= ViewportLeft + ViewportWidth && point.Y >= ViewportTop && point.Y <= ViewportTop + ViewportHeight;
		}

		/// <summary>
		/// Drops every tile, so the next AddRemoveTiles draws the viewport anew.
		/// </summary>
		internal void RemoveAllTiles()
		{
			for (TileColumn column = firstColumn; column != null; column = column.Next)
			{
				for (Tile tile = column.First; tile != null; tile = tile.Next)
				{
					RemoveTile(tile);
				}
			}
			firstColumn = null;
		}

		private void RemoveTile(Tile tile)
		{
			foreach (TileVisual visual in tile.Visuals.ToArray())
			{
				tile.Remove(visual);
				visual.tiles.Remove(tile);
				if (visual.RefCount == 0)
				{
					RemoveVisual(visual);
				}
			}
		}
	}
}
