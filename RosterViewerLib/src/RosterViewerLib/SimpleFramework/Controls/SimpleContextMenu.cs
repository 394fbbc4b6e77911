using System;
using System.Collections.Generic;
using System.Linq;
using Optimization;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A drop-down menu of the visible Items, laid out by a MenuTableDataSource (icon, header,
	/// shortcut and sub-menu arrow columns grown to their content) and drawn in the main window at
	/// the point it is opened at. While open it holds the mouse: a left click on an enabled item
	/// closes every open menu and raises the item's Click (an item with sub-items opens them to its
	/// right instead); a press outside closes the menus. It is cut to the window's height, and the
	/// wheel or ScrollToItem moves the first row shown. Closing gives the keyboard focus back to
	/// the element that had it when the first menu opened, so an item acts on that element.
	/// </summary>
	internal class SimpleContextMenu : SimpleFrameworkElement
	{
		private static readonly List<SimpleContextMenu> openMenus = new List<SimpleContextMenu>();
		private static SimpleFrameworkElement focusBeforeOpen;

		private const double cellPadding = 4;
		private const double fontSize = 11;

		private readonly MenuType menuType;
		private readonly object sender;
		private List<SimpleMenuItem> shownItems;
		private RowSet rows;
		private double[] columnWidths;
		private SRect box;
		private int firstRow;
		private int highlightedRow = -1;

		internal List<SimpleMenuItem> Items = new List<SimpleMenuItem>();

		internal SimpleContextMenu(object sender)
			: this(MenuType.ContextMenu, sender)
		{
		}

		internal SimpleContextMenu(MenuType menuType, object sender)
		{
			this.menuType = menuType;
			this.sender = sender;
		}

		public override SRect BoundingBox => box;

		/// <summary>
		/// Opens at the mouse position.
		/// </summary>
		internal void Open()
		{
			Open(InputInterface.Current.GetMousePosition());
		}

		/// <summary>
		/// Opens with its top-left corner at a canvas position, moved left and up as far as needed
		/// to stay inside the main window.
		/// </summary>
		internal void Open(SPoint position)
		{
			MainSimpleWindow owner = MainSimpleWindow.Current;
			shownItems = Items.Where(item => item.IsVisible).ToList();
			MenuTableDataSource dataSource = new MenuTableDataSource(shownItems, menuType, sender);
			rows = dataSource.RowSets[1];
			TableColumn[] columns = dataSource.ColumnSet.Columns;
			columnWidths = new double[columns.Length];
			for (int c = 0; c < columns.Length; c++)
			{
				columnWidths[c] = columns[c].Visible ? columns[c].Width : 0;
				if (columns[c].Visible && columns[c].ExpandToContentWidth)
				{
					for (int r = 0; r < rows.RowCount; r++)
					{
						CellContent content = rows.GetCellContent(r, c);
						if (content.colspan == 1 && content.Spanned == CellContent.SpannedState.NotSpanned)
						{
							columnWidths[c] = Math.Max(columnWidths[c], SimpleGraphicsInterface.CeilToExactPixelsX(DrawCell(null, content, rows.GetCellStyle(r, c), 0, 0, 0, rows.GetRowHeight(r))));
						}
					}
				}
			}
			SSize windowSize = owner.Container.Size;
			double width = columnWidths.Sum();
			double height = Math.Min(rows.TableHeight, windowSize.Height);
			double left = Math.Max(0, Math.Min(position.X - owner.Container.X, windowSize.Width - width));
			double top = Math.Max(0, Math.Min(position.Y - owner.Container.Y, windowSize.Height - height));
			box = new SRect(left, top, width, height);
			firstRow = 0;
			highlightedRow = -1;
			if (openMenus.Count == 0)
			{
				focusBeforeOpen = SimpleInputManager.Current.KeyboardFocusElement;
			}
			openMenus.Add(this);
			owner.AddChild(this);
			Redraw(owner.Container.Location, owner.Container.Size);
			CaptureMouse();
		}

		/// <summary>
		/// Closes every open menu.
		/// </summary>
		internal static void Close()
		{
			foreach (SimpleContextMenu menu in openMenus.ToList())
			{
				menu.ReleaseMouseCapture();
				menu.Parent?.RemoveChild(menu);
			}
			openMenus.Clear();
			if (focusBeforeOpen != null)
			{
				SimpleInputManager.Current.SetKeyboardFocus(focusBeforeOpen);
				focusBeforeOpen = null;
			}
		}

		/// <summary>
		/// Makes the item at index the first row shown unless it is shown already.
		/// </summary>
		internal void ScrollToItem(int index)
		{
			if (index < firstRow || RowTop(index) + rows.GetRowHeight(index) > box.Height)
			{
				firstRow = Math.Max(0, Math.Min(index, rows.RowCount - 1));
				Refresh();
			}
		}

		/// <summary>
		/// The row under a canvas point, or -1 outside the menu.
		/// </summary>
		internal int GetRowAt(SPoint position)
		{
			double x = position.X - Container.X;
			double y = position.Y - Container.Y;
			if (x < box.Left || x >= box.Right || y < box.Top || y >= box.Bottom)
			{
				return -1;
			}
			for (int r = firstRow; r < rows.RowCount; r++)
			{
				double rowTop = box.Top + RowTop(r);
				if (y < rowTop + rows.GetRowHeight(r))
				{
					return r;
				}
			}
			return -1;
		}

		private double RowTop(int row)
		{
			double top = 0;
			for (int r = firstRow; r < row; r++)
			{
				top += rows.GetRowHeight(r);
			}
			return top;
		}

		protected override void OnMouseMove(object sender, SimpleMouseEventArgs e)
		{
			int row = GetRowAt(InputInterface.Current.GetMousePosition());
			if (row >= 0 && !rows.CanHighlightRowOnMouseOver(row))
			{
				row = -1;
			}
			if (row != highlightedRow)
			{
				highlightedRow = row;
				Refresh();
			}
			e.Handled = true;
		}

		protected override void OnMouseDown(object sender, SimpleMouseButtonEventArgs e)
		{
			if (GetRowAt(InputInterface.Current.GetMousePosition()) < 0)
			{
				Close();
			}
			e.Handled = true;
		}

		protected override void OnMouseUp(object sender, SimpleMouseButtonEventArgs e)
		{
			e.Handled = true;
			int row = GetRowAt(InputInterface.Current.GetMousePosition());
			if (e.ChangedButton != SMouseButton.Left || row < 0 || !rows.CanHighlightRowOnMouseOver(row))
			{
				return;
			}
			SimpleMenuItem item = shownItems[row];
			if (item.Items.Count > 0)
			{
				ReleaseMouseCapture();
				SimpleContextMenu subMenu = new SimpleContextMenu(item) { Items = item.Items };
				subMenu.Open(new SPoint(Container.X + box.Right, Container.Y + box.Top + RowTop(row)));
				return;
			}
			Close();
			item.OnClick(row);
		}

		protected override void OnMouseWheel(object sender, SimpleMouseWheelEventArgs e)
		{
			int step = -Math.Sign(e.Delta);
			int newFirstRow = Math.Max(0, Math.Min(firstRow + step, rows.RowCount - 1));
			if (newFirstRow != firstRow)
			{
				firstRow = newFirstRow;
				Refresh();
			}
			e.Handled = true;
		}

		protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
		{
			ClearDrawingVisuals();
			Clip = box;
			SDrawingVisualWrapper visual = new SDrawingVisualWrapper();
			IDrawingContext drawingContext = visual.RenderOpen();
			DrawingHelper.DrawRectangle(drawingContext, Theme.Current.BackgroundBrush, Theme.Current.WindowBorderPen, box);
			double y = box.Top;
			for (int r = firstRow; r < rows.RowCount && y < box.Bottom; r++)
			{
				double rowHeight = rows.GetRowHeight(r);
				if (r == highlightedRow)
				{
					DrawingHelper.DrawRectangle(drawingContext, Theme.Current.HighlightBrush, null, new SRect(box.Left, y, box.Width, rowHeight));
				}
				double x = box.Left;
				for (int c = 0; c < columnWidths.Length; c++)
				{
					CellContent content = rows.GetCellContent(r, c);
					if (content.Spanned == CellContent.SpannedState.NotSpanned)
					{
						double cellWidth = 0;
						for (int i = c; i < c + content.colspan && i < columnWidths.Length; i++)
						{
							cellWidth += columnWidths[i];
						}
						DrawCell(drawingContext, content, rows.GetCellStyle(r, c), x, y, cellWidth, rowHeight);
					}
					x += columnWidths[c];
				}
				y += rowHeight;
			}
			drawingContext.Close();
			AddDrawingVisual(visual, 0);
		}

		/// <summary>
		/// Draws one cell, or only measures it when drawingContext is null, and returns the width
		/// the content needs with its padding.
		/// </summary>
		private static double DrawCell(IDrawingContext drawingContext, CellContent content, CellStyle style, double x, double y, double cellWidth, double cellHeight)
		{
			double leftPadding = style != null && style.LeftPadding >= 0 ? style.LeftPadding : cellPadding;
			double rightPadding = style != null && style.RightPadding >= 0 ? style.RightPadding : cellPadding;
			if (content.CellContentType == CellContent.ContentType.DynamicImage)
			{
				bool measureOnly = drawingContext == null;
				CellLayoutResult layout = ((IDynamicTableImage)content.Object).DrawContent(drawingContext, x, y, measureOnly ? double.MaxValue : cellWidth, ColumnHorizontalAlignment.Left, cellHeight, leftPadding, rightPadding, measureOnly, 2, 2, style);
				return layout.Width;
			}
			if (content.Object == null)
			{
				return 0;
			}
			SimpleFormattedText text = new SimpleFormattedText(content.ToString(), Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, fontSize);
			if (drawingContext != null)
			{
				SBrush foreground = style != null && style.ForegroundPen != null ? style.ForegroundPen.Brush : Theme.Current.ForegroundBrush;
				DrawingHelper.DrawText(drawingContext, text, foreground, new SPoint(x + leftPadding, y + (cellHeight - text.Height) / 2));
			}
			return text.Width + leftPadding + rightPadding;
		}
	}
}
