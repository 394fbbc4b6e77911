using Optimization;
using System.Collections.Generic;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A tool bar button whose click opens its items as a menu (through the tool bar's
	/// MenuItem_Click), optionally marked with a drop-down arrow.
	/// </summary>
	internal class ToolBarMenuButton : ToolBarButton
	{
		private const double arrowWidth = 7;
		private const double arrowHeight = 4;

		internal List<SimpleMenuItem> items;
		internal bool ShowMenuDropDownArrow;

		internal ToolBarMenuButton(ToolBarBase toolBar)
			: base(toolBar)
		{
		}

		protected override double ContentWidth => base.ContentWidth + (ShowMenuDropDownArrow ? arrowWidth + 2 : 0);

		protected override void DrawExtras(IDrawingContext drawingContext, SSize size)
		{
			if (ShowMenuDropDownArrow)
			{
				SBrush brush = IsEnabled ? Theme.Current.ForegroundBrush : Theme.Current.DisabledControlForegroundBrush;
				DrawingHelper.DrawEquilateralTriangle(drawingContext, brush, null, new SPoint(size.Width - RightPadding - arrowWidth, (size.Height - arrowHeight) / 2), arrowWidth, arrowHeight);
			}
		}
	}
}
