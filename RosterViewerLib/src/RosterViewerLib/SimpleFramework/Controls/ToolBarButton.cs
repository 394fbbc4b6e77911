/*
 * Sizes a button from its image, its label and its paddings, and draws a highlight, the image and
 * the label centred across the bar's height. It redraws on mouse enter and leave, and raises Click
 * when the left button goes up. Subclasses widen ContentWidth and draw on top through DrawExtras.
 */
using System;
using Optimization;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A tool bar button with an image, a label or both, between its paddings. It is highlighted
	/// under the mouse and while checked; a left click on an enabled button raises Click.
	/// </summary>
	internal class ToolBarButton : ToolBarItem
	{
		private const double gap = 4;

		internal string Label;
		internal TableImage Image;
		internal double LeftPadding;
		internal double RightPadding;
		internal double buttonHeight = 22;
		internal double FontSize = 11;
		internal bool IsEnabled = true;
		internal bool IsChecked;
		private bool isMouseOver;

		internal event EventHandler<SimpleRoutedEventArgs> Click;

		internal ToolBarButton(ToolBarBase toolBar)
			: base(toolBar)
		{
		}

		/// <summary>
		/// A new formatted text is built on each read, so measuring and drawing use the same font
		/// settings.
		/// </summary>
		private SimpleFormattedText LabelText => Label == null ? null : new SimpleFormattedText(Label, Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, FontSize);

		internal override double ItemWidth => LeftPadding + ContentWidth + RightPadding;

		protected virtual double ContentWidth
		{
			get
			{
				double width = Image == null ? 0 : Image.size.Width;
				SimpleFormattedText text = LabelText;
				if (text != null)
				{
					// The gap is counted only when there is both an image and a label: a 16 wide
					// image with a 40 wide label gives 16 + 4 + 40 = 60.
					width += (Image == null ? 0 : gap) + text.Width;
				}
				return width;
			}
		}

		protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
		{
			ClearDrawingVisuals();
			// A hidden item is given zero width by the tool bar, so after clearing the button
			// draws nothing.
			if (newContainerSize.Width <= 0)
			{
				return;
			}
			SDrawingVisualWrapper visual = new SDrawingVisualWrapper();
			IDrawingContext drawingContext = visual.RenderOpen();
			// The highlight is at most buttonHeight tall and centred: in a 30 high bar it is 22
			// high with its top at 4.
			double height = Math.Min(buttonHeight, newContainerSize.Height);
			double top = (newContainerSize.Height - height) / 2;
			if (IsChecked || (isMouseOver && IsEnabled))
			{
				DrawingHelper.DrawRectangle(drawingContext, Theme.Current.HighlightBrush, Theme.Current.HighlightBorderPen, new SRect(0, top, newContainerSize.Width, height), 2, 2);
			}
			double x = LeftPadding;
			if (Image != null)
			{
				Image.Draw(drawingContext, new SPoint(x, (newContainerSize.Height - Image.size.Height) / 2), IsEnabled);
				x += Image.size.Width + gap;
			}
			SimpleFormattedText text = LabelText;
			if (text != null)
			{
				SBrush foreground = IsEnabled ? Theme.Current.ForegroundBrush : Theme.Current.DisabledControlForegroundBrush;
				DrawingHelper.DrawText(drawingContext, text, foreground, new SPoint(x, (newContainerSize.Height - text.Height) / 2));
			}
			// DrawExtras draws after the image and label, in the same visual.
			DrawExtras(drawingContext, newContainerSize);
			drawingContext.Close();
			AddDrawingVisual(visual, 0);
		}

		protected virtual void DrawExtras(IDrawingContext drawingContext, SSize size)
		{
		}

		protected override void OnMouseEnter(object sender, SimpleMouseEventArgs e)
		{
			isMouseOver = true;
			Refresh();
		}

		protected override void OnMouseLeave(object sender, SimpleMouseEventArgs e)
		{
			isMouseOver = false;
			Refresh();
		}

		protected override void OnMouseUp(object sender, SimpleMouseButtonEventArgs e)
		{
			// Click fires on the button's release, only for the left button on an enabled, visible
			// button.
			if (e.ChangedButton == SMouseButton.Left && IsEnabled && IsVisible)
			{
				Click?.Invoke(this, new SimpleRoutedEventArgs());
				e.Handled = true;
			}
		}
	}
}
