/*
 * Provides an abstract grid control: subclasses supply the row and column geometry, the cell text
 * and the coordinate-to-index conversions. The shared code draws tile backgrounds and grid lines,
 * scrolls the viewport and manages one rectangular cell selection. Mouse down records the click
 * point and picks a drag action. Mouse move starts a captured drag once the pointer passes the
 * system drag distance, and DoDrag then redraws or resizes the selection in a timed auto-scroll
 * loop; mouse up ends the drag or selects a single cell. The selection lives in the shared
 * SelectionBoxManager.Current, so a table checks the box's parent before treating it as its own.
 * Cell visuals are cached per cell and shared by every tile that overlaps the cell, so the add,
 * remove and RemoveVisual paths must keep tiles, canvas and cache in step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Text;
using RosterViewerLib.SimpleFramework.Media;
using RosterViewerLib.SimpleFramework.Input;
using Optimization;
using ConstraintsBrowser;
using CoverGrid;

namespace RosterViewerLib.SimpleFramework.Controls
{
	public abstract class VirtualTable : VirtualCanvas, IEditableElement
	{
		#region Z Indexes

		/// <summary>
		/// Layer order for the drawn pieces, from backgrounds at 0 up to 3. Several pieces share a
		/// value, so they sit on the same layer.
		/// </summary>
		internal const int BasicBackgroundZIndex = 0;
		internal const int FrozenBackgroundZIndex = 1;
		internal const int ShiftDropShadowZIndex = 2;
		internal const int CellItemZIndex = 2;
		internal const int ViolationsZIndex = 2;
		internal const int DraggedShiftZIndex = 3;
		internal const int SelectionBoxZIndex = 3;
		internal const int PopupZIndex = 3;
		internal const int HighlightOverlayZIndex = 3;

		#endregion

		#region Protected Members

		/// <summary>
		/// When true, a right-click outside the current selection first selects the clicked cell,
		/// so the context menu opens for that new selection.
		/// </summary>
		protected bool CreateSelectionBoxOnRightClick = false;

		protected abstract int RowCount { get; }

		protected abstract int ColumnCount { get; }

		internal abstract double TableHeight { get; }

		internal abstract double TableWidth { get; }

		protected abstract (double, double) GetCellVerticalContentBounds(int row, int col);

		protected abstract (double, double) GetCellHorizontalContentBounds(int row, int col);

		protected abstract int ConvertYCoordToRowIndex(double y);

		protected abstract int ConvertXCoordToColumnIndex(double x);

		protected abstract (double, double) GetCellSize(int row, int col);

		protected abstract double GetXCoord(int col);

		internal abstract double GetYCoord(int row);

		protected abstract double GetColumnWidth(int col);

		protected abstract double GetRowHeight(int row);

		internal abstract (int, double) ConvertYCoordToRowIndexAndTopEdge(double y);

		protected abstract string GetCellValue(int row, int col);

		#endregion

		#region Construction
		internal VirtualTable()
		{
			
		}

		#endregion

		#region Drawing

		protected void DrawTileBackground(IDrawingContext drawingContext, double tileLeft, double tileTop, SBrush brush)
		{
			if(Debug)
			{
				SSolidColorBrush brush2 = new SSolidColorBrush(SColor.FromArgb(255, (byte)rand.Next(0, 255), (byte)rand.Next(0, 255), (byte)rand.Next(0, 255)));
				
				DrawingHelper.DrawRectangle(drawingContext, brush2, null, new SRect(tileLeft, tileTop, tileWidth, tileHeight));
			}
			else
			{
				DrawingHelper.DrawRectangle(drawingContext, brush, null, new SRect(tileLeft, tileTop, tileWidth, tileHeight));
			}
		}

		/// <summary>
		/// Draws the horizontal lines for one tile and returns the clamped range of rows it
		/// touches. The walk starts at the top edge of the row under tileTop and adds each row's
		/// height in turn. Every row's bottom edge gets the inner pen, except the table's last row,
		/// which gets the outer pen. The row range is returned even when nothing is drawn.
		/// </summary>
		protected (int firstRow, int lastRow) DrawRowBorderLines(IDrawingContext drawingContext, double tileLeft, double tileTop, Pen outerRowBorderPen, Pen innerRowBorderPen)
		{
			// Despite its name, tileRight holds the line length, clipped to the table. With
			// tileLeft 900, tileWidth 200 and TableWidth 1000 it is 100, so lines stop at the
			// table's right edge.
			double tileRight = (tileLeft + tileWidth > TableWidth) ? TableWidth - tileLeft : tileWidth;
			double tileBottom = tileTop + tileHeight;
			double vertTop = tileTop;
			double vertBottom = tileBottom;
			(int, double) topRowInfo = ConvertYCoordToRowIndexAndTopEdge(vertTop);
			int topRow = topRowInfo.Item1;
			double yPos = topRowInfo.Item2;
			topRow = Math.Max(topRow, 0);
			int bottomRow = ConvertYCoordToRowIndexAndTopEdge(vertBottom).Item1;
			bottomRow = Math.Min(bottomRow, RowCount - 1);
			if(tileRight > 0 && tileTop < TableHeight)
			{
				SPoint hLineLeft = new SPoint(tileLeft, yPos);
				SPoint hLineRight = new SPoint(tileLeft + tileRight, yPos);
				// If the tile reaches the last row, the inner loop stops one row early so that the
				// final bottom edge is drawn only once, with the outer pen.
				int lastInnerRow = (bottomRow == RowCount - 1) ? bottomRow - 1 : bottomRow;
				for(int i = topRow; i <= lastInnerRow; ++i)
				{
					double rowHeight = GetRowHeight(i);
					hLineLeft.Y += rowHeight;
					hLineRight.Y += rowHeight;
					if(innerRowBorderPen != null)
					{
						DrawRowBottomBorder(drawingContext, innerRowBorderPen, hLineLeft, hLineRight);
					}
				}
				if(bottomRow == RowCount - 1 && outerRowBorderPen != null)
				{
					double rowHeight = GetRowHeight(bottomRow);
					hLineLeft.Y += rowHeight;
					hLineRight.Y += rowHeight;
					DrawRowBottomBorder(drawingContext, outerRowBorderPen, hLineLeft, hLineRight);
				}
			}
			return (topRow, bottomRow);
		}

		/// <summary>
		/// Moves the stroke up by half its thickness, so a 2-unit pen centred 1 unit above the edge
		/// lies wholly inside the row above. The other three border helpers shift inward in the
		/// same way.
		/// </summary>
		protected void DrawRowBottomBorder(IDrawingContext drawingContext, Pen sPen, SPoint hLineLeft, SPoint hLineRight)
		{
			double lineOffset = sPen.Thickness / 2;
			DrawingHelper.DrawLine(drawingContext, sPen, new SPoint(hLineLeft.X, hLineLeft.Y - lineOffset), new SPoint(hLineRight.X, hLineRight.Y - lineOffset));
		}

		protected void DrawRowTopBorder(IDrawingContext drawingContext, Pen pen, SPoint hLineLeft, SPoint hLineRight)
		{
			double lineOffset = pen.Thickness / 2;
			DrawingHelper.DrawLine(drawingContext, pen, new SPoint(hLineLeft.X, hLineLeft.Y + lineOffset), new SPoint(hLineRight.X, hLineRight.Y + lineOffset));
		}

		protected void DrawColumnLeftBorder(IDrawingContext drawingContext, Pen pen, SPoint p1, SPoint p2)
		{
			double lineOffset = pen.Thickness / 2;
			DrawingHelper.DrawLine(drawingContext, pen, new SPoint(p1.X + lineOffset, p1.Y), new SPoint(p2.X + lineOffset, p2.Y));
		}

		protected void DrawColumnRightBorder(IDrawingContext drawingContext, Pen pen, SPoint p1, SPoint p2)
		{
			double lineOffset = pen.Thickness / 2;
			DrawingHelper.DrawLine(drawingContext, pen, new SPoint(p1.X - lineOffset, p1.Y), new SPoint(p2.X - lineOffset, p2.Y));
		}

		/// <summary>
		/// Walks the column edges from tableLeft and draws the ones that fall inside the tile's
		/// horizontal span. firstCol stays -1 when no inner edge is inside the tile. lastCol is the
		/// last column whose right edge was visited, or ColumnCount - 1 when the table's right
		/// border is drawn.
		/// </summary>
		protected (int firstCol, int lastCol) DrawColumnBorderLines(IDrawingContext drawingContext, double tableLeft, double tableRight, double tileLeft, double tileTop, Pen outerPen, Pen innerPen)
		{
			double tileRight = tileLeft + tileWidth;
			double tileBottom = Math.Min(tileTop + tileHeight, TableHeight);
			double horzLeft = tileLeft;
			double horzRight = tileRight;
			double vertLeft = tileLeft;
			double vertRight = tileRight;

			int firstCol = -1;
			int lastCol = 0;
			if(tileBottom > tileTop)
			{
				double xPos = tableLeft;
				double outerOffset = outerPen.Thickness / 2;
				double innerOffset = innerPen.Thickness / 2;
				if(tableLeft >= horzLeft && tableLeft <= horzRight)
				{
					// Draw Table Left border
					DrawingHelper.DrawLine(drawingContext, outerPen, new SPoint(tableLeft + outerOffset, tileTop), new SPoint(tableLeft + outerOffset, tileBottom));
				}
				// The loop stops before the last column because that column's right edge is
				// tableRight, which the outer pen draws below.
				for(int i = 0; i < ColumnCount - 1; ++i)
				{
					double columnWidth = GetColumnWidth(i);
					xPos += columnWidth;
					if(xPos >= vertLeft && xPos <= vertRight)
					{
						DrawingHelper.DrawLine(drawingContext, innerPen, new SPoint(xPos - innerOffset, tileTop), new SPoint(xPos - innerOffset, tileBottom));
						if(firstCol < 0)
						{
							firstCol = i;
						}
					}
					lastCol = i;
					// Edges are visited left to right, so once one passes the tile's right side no
					// later edge can be visible.
					if(xPos > vertRight)
					{
						break;
					}
				}
				if(tableRight >= horzLeft && tableRight <= horzRight)
				{
					// Draw Table Right border
					DrawingHelper.DrawLine(drawingContext, outerPen, new SPoint(tableRight - outerOffset, tileTop), new SPoint(tableRight - outerOffset, tileBottom));
					lastCol = ColumnCount - 1;
				}
			}
			return (firstCol, lastCol);
		}

		#endregion

		#region Selection Box

		/// <summary>
		/// Clamps the dragged rectangle to the table, snaps it to whole cells and rows, and
		/// replaces the shared selection box. Both force flags are fixed true here, so the drawn
		/// rectangle always covers complete cells.
		/// </summary>
		protected virtual void DrawSelectionBox(SPoint pt1, SPoint pt2, SPoint mousePoint)
		{
			bool forceWholeCells = true;
			bool forceWholeRows = true;

			double mouseX = mousePoint.X;
			double mouseY = mousePoint.Y;
			(double top, double bottom, double left, double right) = DragFunctions.GetRectSides(pt1, pt2);
			if(top < 0)
			{
				top = 0;
			}
			double tableHeight = TableHeight;
			// Bottom is held one unit inside the table so that ConvertYCoordToRowIndex returns the
			// last row rather than an index past it. The right edge is held the same way below.
			if(bottom >= tableHeight)
			{
				bottom = tableHeight - 1;
			}
			int firstCol;
			double x1 = left;
			double contentLeft = GetXCoord(0);
			// Nothing is drawn when the rectangle starts right of the table or ends left of the
			// first column.
			if(x1 >= TableWidth)
			{
				return;
			}
			if(x1 < contentLeft)
			{
				x1 = contentLeft;
				firstCol = 0;
			}
			else
			{
				firstCol = ConvertXCoordToColumnIndex(x1);
				if(forceWholeCells)
				{
					x1 = GetXCoord(firstCol);
				}
			}
			double x2 = right;
			if(x2 < contentLeft)
			{
				return;
			}
			if(x2 >= TableWidth)
			{
				x2 = TableWidth - 1;
			}
			int lastCol = ConvertXCoordToColumnIndex(x2);
			if(forceWholeCells)
			{
				x2 = GetXCoord(lastCol) + GetColumnWidth(lastCol);
			}

			RemoveSelectionBox();
			int firstRow = ConvertYCoordToRowIndex(top);
			int lastRow = ConvertYCoordToRowIndex(bottom);
			if(forceWholeRows)
			{
				top = GetYCoord(firstRow);
				bottom = GetYCoord(lastRow) + GetRowHeight(lastRow);
			}
			// MouseRect keeps the raw drag rectangle, which resizing later works from; DrawnRect
			// is the snapped rectangle that is painted and hit-tested.
			SRect mouseRect = new SRect(pt1, pt2);
			SRect drawnRect = new SRect(new SPoint(x1, top), new SPoint(x2, bottom));

			TableSelectionBox box = new TableSelectionBox(mouseRect, drawnRect, firstCol, lastCol, SelectionBoxZIndex, this);
			IDrawingContext drawingContext = box.RenderOpen();
			// The selection stores an explicit list of rows, here always the contiguous range
			// firstRow to lastRow. Copy reads the rows from this list.
			List<int> rows = new List<int>();
			for(int i = firstRow; i <= lastRow; ++i)
			{
				rows.Add(i);
			}
			box.Rows = rows;
			DrawingHelper.DrawRectangle(drawingContext, Theme.Current.HighlightBrush, null, drawnRect, 2, 2);
			DrawingHelper.DrawRectangle(drawingContext, null, Theme.Current.HighlightBorderPen, drawnRect, 2, 2);
			drawingContext.Close();

			SelectionBoxManager.Current.ShowSelectionBox(box);
		}

		#endregion

		#region Mouse Events

		protected async override void OnMouseMove(object sender, SimpleMouseEventArgs e)
		{
			await VirtualTableMouseMove(sender, e);
		}

		/// <summary>
		/// While a drag is active, every move event continues it. Otherwise a move with the left
		/// button down starts a drag once it passes the platform's minimum drag distance from the
		/// mouse-down point; with no button down, the move sets a resize cursor that matches the
		/// edge of the selection under the pointer.
		/// </summary>
		protected async Task VirtualTableMouseMove(object sender, SimpleMouseEventArgs e)
		{
			if(dragAutoScrolling)
			{
				return; // If Autoscrolling we don't want to change any of the drag parameters.
			}
			if(dragging)
			{
				await DoDrag();
			}
			else
			{
				SPoint relativePosition = e.GetPosition((SimpleFrameworkElement)sender);
				if(e.LeftButton == SimpleMouseButtonState.Pressed)
				{
					if(virtualTableDragAction != VirtualTableDragAction.None && (Math.Abs(relativePosition.X - lastClickPt.X) > WindowInterface.Current.MinimumHorizontalDragDistance || Math.Abs(relativePosition.Y - lastClickPt.Y) > WindowInterface.Current.MinimumVerticalDragDistance))
					{
						await StartDrag(relativePosition);
					}
				}
				else
				{
					// Determine Cursor
					if(IsOnSelectionBox(relativePosition))
					{
						if(SelectionBoxManager.Current.Box is TableSelectionBox box)
						{
							RectEdge dragEdge = DragFunctions.GetRectangleResizeEdge(box.DrawnRect, relativePosition);
							switch(dragEdge)
							{
								case RectEdge.Left:
								case RectEdge.Right:
									Cursor = SCursorType.SizeWE;
									break;
								case RectEdge.Top:
								case RectEdge.Bottom:
									Cursor = SCursorType.SizeNS;
									break;
								case RectEdge.TopLeft:
								case RectEdge.BottomRight:
									Cursor = SCursorType.SizeNWSE;
									break;
								case RectEdge.TopRight:
								case RectEdge.BottomLeft:
									Cursor = SCursorType.SizeNESW;
									break;
								default:
									Cursor = SCursorType.Default;
									break;
							}
						}
						else
						{
							Cursor = SCursorType.Default;
						}
					}
					else
					{
						Cursor = SCursorType.Default;
					}
				}
			}
		}

		protected override void OnMouseLeave(object sender, SimpleMouseEventArgs e)
		{
			this.Cursor = SCursorType.Default;
		}

		/// <summary>
		/// Capturing the mouse keeps move and up events arriving outside the control. lastDragPt
		/// starts at the drag start, so the first scroll direction is measured from there.
		/// </summary>
		private async Task StartDrag(SPoint pt)
		{
			dragging = true;
			CaptureMouse();
			lastDragPt = pt;
			await DoDrag();
		}

		private void EndDrag()
		{
			dragging = false;
			dragAutoScrolling = false;
			virtualTableDragAction = VirtualTableDragAction.None;
			ReleaseMouseCapture();
		}

		/// <summary>
		/// Repeats while the left button stays down. Each pass draws or resizes the selection at
		/// the current mouse position. When that scrolled the view, the pass renders, flags
		/// auto-scrolling so move events leave the drag alone, waits dragInterval milliseconds and
		/// goes round again. Holding the pointer near an edge therefore keeps scrolling without
		/// further mouse moves. The loop ends on the first pass that does not scroll.
		/// </summary>
		private async Task DoDrag()
		{
			while(true)
			{
				if(InputInterface.Current.MouseLeftButtonState != SimpleMouseButtonState.Pressed)
				{
					return;
				}

				bool scroll = false;
				SPoint mousePosition = GetRelativeMousePosition();
				if(virtualTableDragAction == VirtualTableDragAction.DrawSelectionBox)
				{
					scroll = ScrollAndDrawSelectionBox(lastClickPt, mousePosition, mousePosition);
				}
				else if(virtualTableDragAction == VirtualTableDragAction.ResizeSelectionBox && SelectionBoxManager.Current.Box != null)
				{
					if(SelectionBoxManager.Current.Box is TableSelectionBox box)
					{
						(SRect rect, RectEdge dragEdge) = DragFunctions.RectDragResize(mousePosition, box.MouseRect, selectionBoxDragEdge);
						selectionBoxDragEdge = dragEdge;
						scroll = ScrollAndDrawSelectionBox(rect.TopLeft, rect.BottomRight, mousePosition);
					}
				}
				// Updated after drawing, so the next pass compares the mouse against this position
				// to choose the scroll direction.
				lastDragPt = mousePosition;
				if(scroll)
				{
					SimpleGraphicsManager.Current.Render();
					dragAutoScrolling = true;
					await Task.Delay(dragInterval);
				}
				else
				{
					break;
				}
			}
			dragAutoScrolling = false;
		}

		private const int dragInterval = 5;
		private bool dragging = false;
		private bool dragAutoScrolling = false; // true while DoDrag is doing auto scroll
		private SPoint lastDragPt = default(SPoint);

		protected enum VirtualTableDragAction { DrawSelectionBox = 0, ResizeSelectionBox, None };

		protected VirtualTableDragAction virtualTableDragAction = VirtualTableDragAction.None;

		private SPoint lastClickPt = default(SPoint);

		protected override void OnKeyDown(object sender, SimpleKeyEventArgs e)
		{
			SimpleInputManager.ProcessEditableElementKeyDown(this, e);
		}

		protected override void OnMouseUp(object sender, SimpleMouseButtonEventArgs e)
		{
			VirtualTableMouseUp(sender, e);
		}

		/// <summary>
		/// Mouse up ends an active drag and marks the event handled. Otherwise a left click clears
		/// a visible selection, or selects the clicked cell when there is none and the click lands
		/// inside the grid. Every unhandled release resets the drag action.
		/// </summary>
		protected void VirtualTableMouseUp(object sender, SimpleMouseButtonEventArgs e)
		{
			if(e.Handled)
			{
				return; //We don't want to remove the selection box twice.
			}
			if(dragging)
			{
				EndDrag();
				e.Handled = true;
				return;
			}
			if(e.ChangedButton == SMouseButton.Left)
			{
				if(SelectionBoxManager.Current.IsVisible)
				{
					RemoveSelectionBox();
				}
				else
				{
					SPoint relativePosition = e.GetPosition((SimpleFrameworkElement)sender);
					int row = ConvertYCoordToRowIndex(relativePosition.Y);
					int col = ConvertXCoordToColumnIndex(relativePosition.X);
					if(row >= 0 && row < RowCount && col >= 0 && col < ColumnCount)
					{
						DrawSelectionBoxOnCell(row, col);
					}
				}
			}
			virtualTableDragAction = VirtualTableDragAction.None;
		}

		/// <summary>
		/// Only a visible TableSelectionBox counts, and it is hit-tested against its snapped
		/// DrawnRect, not the raw mouse rectangle.
		/// </summary>
		internal static bool IsOnSelectionBox(SPoint pt)
		{
			if(SelectionBoxManager.Current.IsVisible && SelectionBoxManager.Current.Box != null)
			{
				if(SelectionBoxManager.Current.Box is TableSelectionBox box)
				{
					return DragFunctions.IsOnRectangle(box.DrawnRect, pt);
				}
			}
			return false;
		}

		protected override void OnMouseDown(object sender, SimpleMouseButtonEventArgs e)
		{
			VirtualTableMouseDown(sender, e);
		}

		/// <summary>
		/// Takes keyboard focus and records the click point that drag distance and box drawing are
		/// measured from. The default action is to draw a new box. A right press cancels dragging
		/// and opens the context menu. A left press on a visible box resizes it when over one of
		/// its edges; anywhere else on the box it draws a new box.
		/// </summary>
		protected void VirtualTableMouseDown(object sender, SimpleMouseButtonEventArgs e)
		{
			SetKeyboardFocus();
			SPoint relativePosition = e.GetPosition((SimpleFrameworkElement)sender);
			int row = ConvertYCoordToRowIndex(relativePosition.Y);
			int col = ConvertXCoordToColumnIndex(relativePosition.X);
			lastClickPt = relativePosition;

			virtualTableDragAction = VirtualTableDragAction.DrawSelectionBox;

			if(row >= 0 && col >= 0)
			{
				bool onSelectionBox = IsOnSelectionBox(relativePosition);
				if(e.RightButton == SimpleMouseButtonState.Pressed)
				{
					virtualTableDragAction = VirtualTableDragAction.None;
					if(onSelectionBox)
					{
						ShowMouseDownContextMenu(row, col, true, relativePosition);
						e.Handled = true;
					}
					else
					{
						RemoveSelectionBox();
						if(CreateSelectionBoxOnRightClick)
						{
							DrawSelectionBoxOnCell(row, col);
							ShowMouseDownContextMenu(row, col, true, relativePosition);
							e.Handled = true;
						}
						else
						{
							ShowMouseDownContextMenu(row, col, false, relativePosition);
							e.Handled = true;
						}
					}
				}
				else
				{
					if(onSelectionBox && SelectionBoxManager.Current.Box != null && SelectionBoxManager.Current.Box is TableSelectionBox box)
					{
						selectionBoxDragEdge = DragFunctions.GetRectangleResizeEdge(box.DrawnRect, relativePosition);
						if(selectionBoxDragEdge == RectEdge.None)
						{
							virtualTableDragAction = VirtualTableDragAction.DrawSelectionBox;
						}
						else
						{
							virtualTableDragAction = VirtualTableDragAction.ResizeSelectionBox;
						}
					}
				}
			}
		}

		private RectEdge selectionBoxDragEdge = RectEdge.None;

		/// <summary>
		/// The far corner is pulled in by one unit so it converts to this same cell rather than the
		/// next row or column. No drag is active here, so the call never scrolls.
		/// </summary>
		private void DrawSelectionBoxOnCell(int row, int col)
		{
			double y = GetYCoord(row);
			double x = GetXCoord(col);
			(double width, double height) = GetCellSize(row, col);
			SPoint topLeft = new SPoint(x, y);
			ScrollAndDrawSelectionBox(topLeft, new SPoint(x + width - 1, y + height - 1), topLeft);
		}

		/// <summary>
		/// While dragging, aims the scroll 30 units ahead horizontally and 20 units ahead
		/// vertically in the direction the mouse moved since lastDragPt. For example, a move from X
		/// 490 to X 500 aims at X 530. The box is drawn in every case; the result reports whether
		/// ScrollTowardsPoint moved the view.
		/// </summary>
		private bool ScrollAndDrawSelectionBox(SPoint pt1, SPoint pt2, SPoint mousePoint)
		{
			bool scrolled = false;
			if(dragging)
			{
				SPoint scrollPoint = default(SPoint);
				if(mousePoint.X < lastDragPt.X)
				{
					scrollPoint.X = mousePoint.X - 30;
				}
				else if(mousePoint.X > lastDragPt.X)
				{
					scrollPoint.X = mousePoint.X + 30;
				}
				else
				{
					scrollPoint.X = mousePoint.X;
				}
				if(mousePoint.Y < lastDragPt.Y)
				{
					scrollPoint.Y = mousePoint.Y - 20;
				}
				else if(mousePoint.Y > lastDragPt.Y)
				{
					scrollPoint.Y = mousePoint.Y + 20;
				}
				else
				{
					scrollPoint.Y = mousePoint.Y;
				}
				Delta2D delta = ScrollTowardsPoint(scrollPoint, false);
				scrolled = (delta.X != 0 || delta.Y != 0);
			}
			DrawSelectionBox(pt1, pt2, mousePoint);
			return scrolled;
		}

		#endregion

		#region Scroll Events

		public override double ContentWidth => TableWidth;

		public override double ContentHeight => TableHeight;

		private void VirtualTableScroll(object sender, ScrollableElementEventArgs e)
		{
			if(e.Handled)
			{
				return;
			}
			if(e.ScrollEventType == ScrollableElementEventType.Horizontal)
			{
				ScrollHorizontal(e.Delta);
			}
			else
			{
				ScrollVertical(e.Delta);
			}
		}

		/// <summary>
		/// Clamps ViewportTop to the range from 0 to TableHeight - ViewportHeight. With TableHeight
		/// 1000 and ViewportHeight 400 the maximum is 600, so 550 + 100 gives 600. Math.Max keeps
		/// the maximum at 0 when the table is shorter than the viewport. Tiles are rebuilt only
		/// when the position actually changes.
		/// </summary>
		internal void ScrollVertical(double distance)
		{
			if(DoubleTolerance.AreEqual(distance, 0))
			{
				return;
			}
			double oldViewportTop = ViewportTop;

			double maxVerticalPosition = Math.Max(0, TableHeight - ViewportHeight);
			if(ViewportTop + distance > maxVerticalPosition)
			{
				ViewportTop = maxVerticalPosition;
			}
			else if(ViewportTop + distance < 0)
			{
				ViewportTop = 0;
			}
			else
			{
				ViewportTop = ViewportTop + distance;
			}
			if(oldViewportTop != ViewportTop)
			{
				AddRemoveTiles();
			}
		}

		internal void ScrollHorizontal(double distance)
		{
			if(DoubleTolerance.AreEqual(distance, 0))
			{
				return;
			}
			double oldViewportLeft = ViewportLeft;
			// The 20 extra units let the view scroll that far past the table's right edge. With
			// TableWidth 1000 and ViewportWidth 400, ViewportLeft can reach 620.
			double trueContentWidth = TableWidth + 20;
			double maxHorizontalPosition = Math.Max(0, trueContentWidth - ViewportWidth);
			if(ViewportLeft + distance > maxHorizontalPosition)
			{
				ViewportLeft = maxHorizontalPosition;
			}
			else if(ViewportLeft + distance < 0)
			{
				ViewportLeft = 0;
			}
			else
			{
				ViewportLeft = ViewportLeft + distance;
			}
			if(oldViewportLeft != ViewportLeft)
			{
				AddRemoveTiles();
			}
		}

		protected override void OnScroll(object sender, ScrollableElementEventArgs e)
		{
			VirtualTableScroll(sender, e);
		}

		#endregion

		#region Context Menu
		/// <summary>
		/// The base menu is built only for clicks on a selection. It offers Cut, Copy and Paste
		/// only where SimpleInputManager currently allows each one, and it is not opened when none
		/// are allowed.
		/// </summary>
		protected virtual void ShowMouseDownContextMenu(int row, int col, bool onSelectionBox, SPoint clickPoint)
		{
			if(onSelectionBox)
			{
				SimpleContextMenu selectionContext = new SimpleContextMenu(this);
				if(SimpleInputManager.CanCut)
				{
					SimpleMenuItem menuItem = new SimpleMenuItem() { Header = "Cut" };
					menuItem.Click += (o, e) => { SimpleInputManager.Cut(); };
					menuItem.InputGestureText = "Ctrl+X";
					selectionContext.Items.Add(menuItem);
				}
				if(SimpleInputManager.CanCopy)
				{
					SimpleMenuItem menuItem = new SimpleMenuItem() { Header = "Copy" };
					menuItem.Click += (o, e) => { SimpleInputManager.Copy(); };
					menuItem.InputGestureText = "Ctrl+C";
					selectionContext.Items.Add(menuItem);
				}
				if(SimpleInputManager.CanPaste)
				{
					SimpleMenuItem menuItem = new SimpleMenuItem() { Header = "Paste" };
					menuItem.Click += (o, e) => { SimpleInputManager.Paste(); };
					menuItem.InputGestureText = "Ctrl+V";
					selectionContext.Items.Add(menuItem);
				}

				if(selectionContext.Items.Count > 0)
				{
					selectionContext.Open();
				}
			}
		}
		#endregion

		#region Miscellaneous

		protected virtual void RemoveSelectionBox()
		{
			if(SelectionBoxManager.Current.IsVisible)
			{
				SelectionBoxManager.Current.RemoveSelectionBox();
			}
		}

		/// <summary>
		/// Removes one visual from its cell's cached list, and drops the key once the list is empty
		/// so that a later lookup rebuilds the cell.
		/// </summary>
		private void DeleteCachedVisual(CellVisual visual)
		{
			string key = CreateHashKey(visual.RowIndex, visual.ColumnIndex);
			if(visualCache.TryGetValue(key, out List<CellVisual>? cache))
			{
				if(cache.Remove(visual) && cache.Count == 0)
				{
					visualCache.Remove(key);
				}
			}
		}

		private void RemoveCachedVisuals(int row, int col)
		{
			string key = CreateHashKey(row, col);
			visualCache.Remove(key);
		}

		internal List<CellVisual>? GetCachedVisuals(int row, int col)
		{
			string key = CreateHashKey(row, col);
			visualCache.TryGetValue(key, out List<CellVisual>? visuals);
			return visuals;
		}

		/// <summary>
		/// Replaces any existing list for the key rather than merging with it.
		/// </summary>
		private void AddCachedVisual(int row, int col, List<CellVisual> visuals)
		{
			string key = CreateHashKey(row, col);
			// There should not be an existing value for the key 
			visualCache[key] = visuals;
		}

		/// <summary>
		/// Reuses the cell's cached visuals, or creates them and caches only a non-empty list; an
		/// empty result is recreated on every call. Each visual joins the tile. It is added to the
		/// canvas only when its RefCount is 1 afterwards, so a visual shared by several tiles is
		/// added once.
		/// </summary>
		protected void AddCellVisuals(Tile tile, int row, int col)
		{
			List<CellVisual>? visuals = GetCachedVisuals(row, col);
			if(visuals == null)
			{
				visuals = CreateCellVisuals(row, col);
				if(visuals.Count > 0)
				{
					AddCachedVisual(row, col, visuals);
				}
			}

			foreach(TileVisual visual in visuals)
			{
				tile.Add(visual);
				if(visual.RefCount == 1)
				{
					AddVisual(visual);
				}
			}
		}

		/// <summary>
		/// Visits every row of every tile in every tile column, so a column's content is removed
		/// wherever it is currently shown.
		/// </summary>
		private void RemoveContentInColumn(int col)
		{
			for(TileColumn column = firstColumn; column != null; column = column.Next)
			{
				for(Tile tile = column.First; tile != null; tile = tile.Next)
				{
					for(int row = tile.FirstRow; row <= tile.LastRow; ++row)
					{
						RemoveContentInCell(row, col);
					}
				}
			}
		}

		private void RemoveContentInCell(int row, int col)
		{
			// Referring cached visul in tile level should be avoided in general.
			// This is adjusted to improve the performance.

			List<CellVisual>? visuals = GetCachedVisuals(row, col);
			if(visuals == null)
				return;

			// The cache entry is removed first. The visuals are then detached from every tile
			// holding them, and only after that removed from the canvas. The last step calls
			// base.RemoveVisual directly, skipping this class's override, because the cache entry
			// is already gone.
			RemoveCachedVisuals(row, col);
			foreach(CellVisual visual in visuals)
			{
				foreach(Tile tile in visual.tiles)
				{
					tile.Remove(visual);
				}
				visual.tiles.Clear();
			}
			foreach(CellVisual visual in visuals)
			{
				base.RemoveVisual(visual);
			}
		}

		/// <summary>
		/// Keeps the per-cell cache in step whenever the base canvas removes a visual.
		/// </summary>
		protected override void RemoveVisual(TileVisual visual)
		{
			base.RemoveVisual(visual);
			if(visual is CellVisual cellVisual)
			{
				DeleteCachedVisual(cellVisual);
			}
		}

		/// <summary>
		/// Builds keys such as "r3c12". The letter separators keep pairs like (1, 23) and (12, 3)
		/// apart.
		/// </summary>
		internal static string CreateHashKey(int row, int col)
		{
			return "r" + row.ToString() + "c" + col.ToString();
		}

		/// <summary>
		/// Maps a row and column pair to one long. Each value is first folded to a non-negative
		/// number: 3 becomes 6 and -2 becomes 3. The pair is then combined, with integer division
		/// by 2. Mixed signs move the result below zero; for example (1, 2) gives (2 + 16) / 2 = 9,
		/// and (-1, 0) gives 2 / 2 = 1, returned as -2.
		/// </summary>
		internal static long CreateHashKeyLong(int row, int col)
		{
			ulong parsedRow = (ulong)(row >= 0 ? 2L * row : -2L * row - 1L);
			ulong parsedCol = (ulong)(col >= 0 ? 2L * col : -2L * col - 1L);
			long hashKey = (long)((parsedRow >= parsedCol ? parsedRow * parsedRow + parsedRow + parsedCol : parsedRow + parsedCol * parsedCol) / 2);
			if((row < 0 && col >= 0) || (row >= 0 && col < 0))
			{
				return -hashKey - 1;
			}
			else
			{
				return hashKey;
			}
		}

		/// <summary>
		/// For each tile column, adds the cell to every tile whose rows include it, provided the
		/// cell overlaps the column's horizontal span from Left to Left + tileWidth.
		/// </summary>
		private void AddContentInColumn(int col)
		{
			for(TileColumn column = firstColumn; column != null; column = column.Next)
			{
				double columnRightEdge = column.Left + tileWidth;
				for(Tile tile = column.First; tile != null; tile = tile.Next)
				{
					for(int row = tile.FirstRow; row <= tile.LastRow; ++row)
					{
						(double cellLeftEdge, double cellRightEdge) = GetCellHorizontalContentBounds(row, col);
						bool cellIsVisible = cellRightEdge > column.Left && cellLeftEdge < columnRightEdge;
						if(cellIsVisible)
						{
							AddCellVisuals(tile, row, col);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the cell only to tiles it overlaps in both directions. Tile columns are scanned
		/// left to right, and the scan stops at the first column that reaches the cell's right
		/// edge.
		/// </summary>
		private void AddContentInCell(int row, int col)
		{
			(double cellLeftEdge, double cellRightEdge) = GetCellHorizontalContentBounds(row, col);
			(double cellTopEdge, double cellBottomEdge) = GetCellVerticalContentBounds(row, col);

			for(TileColumn column = firstColumn; column != null; column = column.Next)
			{
				double columnRightEdge = column.Left + tileWidth;
				if(cellRightEdge > column.Left && cellLeftEdge < columnRightEdge)
				{
					for(Tile tile = column.First; tile != null; tile = tile.Next)
					{
						double tileBottomEdge = tile.Top + tileHeight;
						bool cellIsVisible = cellTopEdge < tileBottomEdge && cellBottomEdge > tile.Top;
						if(cellIsVisible)
						{
							AddCellVisuals(tile, row, col);
						}
						// Tiles run top to bottom, so once a tile's bottom is at or below the
						// cell's bottom, no later tile can overlap the cell.
						if(cellBottomEdge <= tileBottomEdge)
						{
							break;
						}
					}
				}
				if(cellRightEdge <= columnRightEdge)
					break; // stop when column right edge is right of or at cell right edge
			}
		}

		/// <summary>
		/// Both refresh hooks do nothing here; a subclass overrides them to redraw a cell or
		/// column.
		/// </summary>
		internal virtual void RefreshCell(int row, int col)
		{
			// do nothing
		}

		internal virtual void RefreshColumn(int col)
		{
			// do nothing
		}

		/// <summary>
		/// Keyed by CreateHashKey. Each list holds one cell's visuals and is shared by all tiles
		/// showing that cell.
		/// </summary>
		private readonly Dictionary<string, List<CellVisual>> visualCache = new Dictionary<string, List<CellVisual>>();

		#endregion

		#region Edit Methods

		public void Undo()
		{
		}

		public void Redo()
		{
		}

		public virtual bool CanCut => false;

		/// <summary>
		/// True only when the shared selection box belongs to this table.
		/// </summary>
		public virtual bool CanCopy => IsSelectionBoxVisible();

		public virtual bool CanPaste => false;

		protected bool IsSelectionBoxVisible()
		{
			if(SelectionBoxManager.Current.IsVisible && SelectionBoxManager.Current.Box != null)
			{
				if(SelectionBoxManager.Current.Box is TableSelectionBox box)
				{
					return box.parent == this;
				}
			}
			return false;
		}

		public virtual void Cut()
		{
		}

		/// <summary>
		/// Writes the selection as text: the cells of a row are joined by tabs and the rows are
		/// separated by newlines. Rows 2 and 3 across columns 0 to 1 give two lines of two
		/// tab-separated values each. The values come from the box's own parent table.
		/// </summary>
		public virtual void Copy()
		{
			if(!SelectionBoxManager.Current.IsVisible || SelectionBoxManager.Current.Box == null || SelectionBoxManager.Current.Box is not TableSelectionBox box)
			{
				return;
			}
			StringBuilder stringBuilder = new StringBuilder();
			for(int i = 0; i < box.Rows.Count; ++i)
			{
				if(i > 0)
				{
					stringBuilder.AppendLine();
				}
				int row = box.Rows[i];
				for(int col = box.FirstColumn; col <= box.LastColumn; ++col)
				{
					if(col > box.FirstColumn)
					{
						stringBuilder.Append("\t");
					}
					stringBuilder.Append(box.parent.GetCellValue(row, col));
				}
			}
			WindowInterface.Current.ClipboardSetDataObject(stringBuilder.ToString(), true);
		}

		public virtual void Paste()
		{
		}

		/// <summary>
		/// These navigation and text-input members do nothing in this table.
		/// </summary>
		public void MoveUpByParagraph(bool select)
		{
		}

		public void MoveUpByLine(bool select)
		{
		}

		public void MoveDownByParagraph(bool select)
		{
		}

		public void MoveDownByLine(bool select)
		{
		}

		public void MoveLeftByWord(bool select)
		{
		}

		public void MoveLeftByCharacter(bool select)
		{
		}

		public void MoveRightByWord(bool select)
		{
		}

		public void MoveRightByCharacter(bool select)
		{
		}

		public void MoveToWindowTop(bool select)
		{
		}

		public void MoveToColumnStart(bool select)
		{
		}

		public void MoveUpByPage(bool select)
		{
		}

		public void MoveToWindowBottom(bool select)
		{
		}

		public void MoveToColumnEnd(bool select)
		{
		}

		public void MoveDownByPage(bool select)
		{
		}

		public void MoveToDocumentEnd(bool select)
		{
		}

		public void MoveToLineEnd(bool select)
		{
		}

		public void MoveToDocumentStart(bool select)
		{
		}

		public void MoveToLineStart(bool select)
		{
		}

		public void SelectAll()
		{
		}

		public void InputShiftBackspace()
		{
		}

		public void InputDeletePreviousWord()
		{
		}

		public void InputBackspace()
		{
		}

		public void InputDeleteNextWord()
		{
		}

		public void InputDelete()
		{
		}

		public void InputEnterLineBreak()
		{
		}

		public void InputEnterParagraphBreak()
		{
		}

		public void InputShiftSpace()
		{
		}

		public void InputSpace()
		{
		}

		public void InputTabBackward()
		{
		}

		public void InputTabForward()
		{
		}

		public void InputToggleInsert()
		{
		}

		#endregion
	}
}
