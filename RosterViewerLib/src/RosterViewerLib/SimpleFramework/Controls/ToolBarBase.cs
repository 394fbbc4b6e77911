using System.Collections.Generic;
using Optimization;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A bar of buttons and separators in one row: the visible items are placed left to right
	/// after LeftPadding, those aligned right from the right end before RightPadding.
	/// </summary>
	internal abstract class ToolBarBase : SimpleFrameworkElement
	{
		internal readonly List<ToolBarItem> Items = new List<ToolBarItem>();
		internal double LeftPadding = 2;
		internal double RightPadding = 2;

		protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
		{
			ClearDrawingVisuals();
			SDrawingVisualWrapper visual = new SDrawingVisualWrapper();
			IDrawingContext drawingContext = visual.RenderOpen();
			DrawingHelper.DrawRectangle(drawingContext, Theme.Current.ToolbarBackground, null, new SRect(newContainerSize));
			drawingContext.Close();
			AddDrawingVisual(visual, 0);

			double left = LeftPadding;
			double right = newContainerSize.Width - RightPadding;
			foreach (ToolBarItem item in Items)
			{
				if (!item.IsVisible)
				{
					item.Redraw(newOrigin, new SSize(0, 0));
					continue;
				}
				double width = item.ItemWidth;
				double x;
				if (item.HorizontalAlignment == ColumnHorizontalAlignment.Right)
				{
					right -= width;
					x = right;
				}
				else
				{
					x = left;
					left += width;
				}
				item.Redraw(new SPoint(newOrigin.X + x, newOrigin.Y), new SSize(width, newContainerSize.Height));
			}
		}

		/// <summary>
		/// Opens the items of the menu button clicked in a menu just below it.
		/// </summary>
		protected void MenuItem_Click(object sender, SimpleRoutedEventArgs e)
		{
			if (sender is ToolBarMenuButton button && button.items != null)
			{
				SimpleContextMenu menu = new SimpleContextMenu(MenuType.FileMenu, button) { Items = button.items };
				menu.Open(button.ConvertOffsetToCanvasPosition(new SPoint(0, button.Container.Height)));
			}
		}
	}
}
