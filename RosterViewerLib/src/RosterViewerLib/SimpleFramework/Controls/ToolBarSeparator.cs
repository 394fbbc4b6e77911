/*
 * Draws a tool bar separator: one line in the theme's thin dark pen, down the middle of a 9-unit
 * slot and inset 4 units from the top and bottom.
 */
using Optimization;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A thin vertical line between groups of tool bar buttons.
	/// </summary>
	internal class ToolBarSeparator : ToolBarItem
	{
		internal ToolBarSeparator(ToolBarBase toolBar)
			: base(toolBar)
		{
		}

		internal override double ItemWidth => 9;

		protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
		{
			// Old visuals are cleared before the width check, so a slot with no width ends up with
			// nothing drawn instead of a stale line.
			ClearDrawingVisuals();
			if (newContainerSize.Width <= 0)
			{
				return;
			}
			SDrawingVisualWrapper visual = new SDrawingVisualWrapper();
			IDrawingContext drawingContext = visual.RenderOpen();
			double x = newContainerSize.Width / 2;
			DrawingHelper.DrawLine(drawingContext, Theme.Current.ThinDarkPen, new SPoint(x, 4), new SPoint(x, newContainerSize.Height - 4));
			drawingContext.Close();
			AddDrawingVisual(visual, 0);
		}
	}
}
