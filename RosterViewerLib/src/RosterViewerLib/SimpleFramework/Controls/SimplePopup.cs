/*
 * Draws a tooltip-style box at Left and Top showing an optional bold-sized title and an optional
 * smaller body. Text is drawn into one visual while its size is measured, then a rounded
 * background with a drop shadow is sized to fit the measured text. Callers set Left, Top, Title
 * and Body before a redraw, and the box size is known only after OnDraw has run.
 */
using Optimization;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	internal class SimplePopup : SimpleFrameworkElement
	{
		public string Body { get; internal set; }

		public string Title { get; internal set; }

		private SRect boundingBox;

		public override SRect BoundingBox
		{
			get
			{
				return boundingBox;
			}
		}

		public double ActualWidth { get; protected set; }

		public double ActualHeight { get; protected set; }

		/// <summary>
		/// Absolute position of the box's top-left corner; the caller must set it before drawing.
		/// </summary>
		public double Left;

		public double Top;

		protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
		{
			ClearDrawingVisuals();
			DefaultTheme theme = Theme.Current;
			SDrawingVisualWrapper visual = new SDrawingVisualWrapper();
			IDrawingContext drawingContext = visual.RenderOpen();

			// The text is inset 3 from the top-left corner of the box.
			double textX = Left + 3;
			double textY = Top + 3;
			double maxWidth = 0;
			double textHeight = 0;

			if (Title != null)
			{
				SimpleFormattedText formattedTitle = new SimpleFormattedText(Title, theme.Culture, theme.DefaultGlyphTypeface, 13.0);

				textHeight += formattedTitle.Height;
				maxWidth = formattedTitle.Width;

				DrawingHelper.DrawText(drawingContext, formattedTitle, theme.PopUpForeground, new SPoint(textX, textY));

				textY += formattedTitle.Height;
			}

			if (Body != null)
			{
				// The 2-unit gap is added only when both a title and a body are present.
				double gap = 2;

				if (Title != null)
				{
					textY += gap;
					textHeight += gap;
				}

				SimpleFormattedText formattedBody = new SimpleFormattedText(Body, theme.Culture, theme.DefaultGlyphTypeface, 11.0);

				textHeight += formattedBody.Height;

				if (formattedBody.Width > maxWidth)
				{
					maxWidth = formattedBody.Width;
				}

				DrawingHelper.DrawText(drawingContext, formattedBody, theme.PopUpForeground, new SPoint(textX, textY));
			}

			drawingContext.Close();

			SDrawingVisualWrapper background = new SDrawingVisualWrapper();
			IDrawingContext backGroundDrawingContext = background.RenderOpen();

			// Padding is 3 above and 5 below, and 3 on each side. A 16-high title and 14-high body
			// give textHeight 32 and height 40.
			double height = textHeight + 3.0 + 5.0;
			double width = maxWidth + 3.0 + 3.0;

			SRect popUpBox = new SRect(Left, Top, width, height);

			boundingBox = popUpBox;

			ActualHeight = height;
			ActualWidth = width;

			// The shadow is applied to the background visual only, so the text itself casts none.
			DrawingHelper.AddDropShadow(background, SColors.Black, 3, 0.5);

			DrawingHelper.FillRoundedRectangle(backGroundDrawingContext, theme.PopupBackgroundBrush, null, popUpBox, 5, 5);

			backGroundDrawingContext.Close();

			// Both visuals are added at index 0, the background first and the text second.
			AddDrawingVisual(background, 0);

			AddDrawingVisual(visual, 0);
		}
	}
}
