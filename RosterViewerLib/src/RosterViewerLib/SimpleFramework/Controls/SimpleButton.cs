/*
 * Draws a clickable button with an optional label and an optional image side by side, centred
 * horizontally in a rounded rectangle. It raises Click on mouse-up or on a Return key-up, but only
 * while enabled. Mouse enter and leave toggle a hover flag and refresh the button. Each draw
 * chooses background, foreground and border from one of three states: disabled, hovered or normal.
 * Colours come from the current theme and can be replaced through the virtual properties.
 */
using Optimization;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;
using System;

namespace RosterViewerLib.SimpleFramework.Controls;

internal class SimpleButton : SimpleFrameworkElement
{
	internal string? Label;
	internal TableImage? Image { get; set; }

	internal SimpleThickness Margin { get; set; } = new SimpleThickness(0);
	internal double Height = 22;
	internal double Width = 40;
	internal double FontSize = 12;
	internal bool IsVisible = true;
	internal bool IsEnabled = true;

	protected Pen borderPen = Theme.Current.HyperlinkPen;
	protected Pen hoverBorderPen = Theme.Current.HyperlinkPen;
	protected SBrush backgroundBrush = Theme.Current.ToolbarBackground;
	protected SBrush foregroundBrush = Theme.Current.ForegroundBrush;
	protected SBrush hoverBackgroundBrush = Theme.Current.TabHoverBrush;
	protected SBrush hoverForegroundBrush = Theme.Current.TabHoverForegroundBrush;
	protected SBrush disabledForegroundBrush = Theme.Current.DisabledControlForegroundBrush;

	internal virtual SBrush BackgroundBrush { get => backgroundBrush; set => backgroundBrush = value; }
	internal virtual Pen BorderPen { get => borderPen; set => borderPen = value; }
	internal virtual Pen HoverBorderPen { get => hoverBorderPen; set => hoverBorderPen = value; }
	internal virtual SBrush ForegroundBrush { get => foregroundBrush; set => foregroundBrush = value; }
	internal virtual SBrush HoverBackgroundBrush { get => hoverBackgroundBrush; set => hoverBackgroundBrush = value; }
	internal virtual SBrush HoverForegroundBrush { get => hoverForegroundBrush; set => hoverForegroundBrush = value; }
	internal virtual SBrush DisabledForegroundBrush { get => disabledForegroundBrush; set => disabledForegroundBrush = value; }
	/// <summary>
	/// These report zero when Image is null.
	/// </summary>
	internal double ImageWidth => Image == null ? 0 : Image.size.Width;
	internal double ImageHeight => Image == null ? 0 : Image.size.Height;
	public override SRect BoundingBox { get => boundingBox; }
	private SRect boundingBox;//< The rectangle in which the Button is drawn
	internal SimpleHorizontalAlignment HorizontalAlignment { get; set; }
	internal SimpleVerticalAlignment VerticalAlignment { get; set; }
	public double ActualWidth { get; protected set; }
	public double ActualHeight { get; protected set; }
	internal event EventHandler<SimpleRoutedEventArgs> Click;

	private bool isMouseOver = false;

	/// <summary>
	/// Refresh is called on every hover change, so the next draw uses the hover or normal colours.
	/// </summary>
	protected override void OnMouseLeave(object sender, SimpleMouseEventArgs e)
	{
		isMouseOver = false;
		Refresh();
	}

	protected override void OnMouseEnter(object sender, SimpleMouseEventArgs e)
	{
		isMouseOver = true;
		Refresh();
	}

	/// <summary>
	/// A click fires on a mouse-up over the button, but only when it is enabled. The Return key
	/// behaves the same way.
	/// </summary>
	protected override void OnMouseUp(object sender, SimpleMouseButtonEventArgs e)
	{
		if (IsEnabled)
			OnClick(new SimpleRoutedEventArgs());
	}

	protected override void OnKeyUp(object sender, SimpleKeyEventArgs e)
	{
		if (e.Key == SKey.Return && IsEnabled)
		{
			OnClick(new SimpleRoutedEventArgs());
		}
	}

	/// <summary>
	/// Raises Click with no enabled check of its own; the mouse and key handlers make that check
	/// before calling it.
	/// </summary>
	public void OnClick(SimpleRoutedEventArgs args)
	{
		Click?.Invoke(this, args);
	}

	protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
	{
		// Visuals from the last draw are cleared first, so a hidden button leaves nothing behind.
		ClearDrawingVisuals();
		if (!IsVisible)
		{
			// A hidden button reports an empty bounding box.
			boundingBox = new SRect(0, 0, 0, 0);
			return;
		}

		var drawingVisual = new SDrawingVisualWrapper();
		IDrawingContext drawingContext = drawingVisual.RenderOpen();

		SBrush foregroundColor;
		SBrush backgroundColor;
		Pen borderPen;
		// Disabled takes priority over hover: a disabled button keeps its normal background, uses
		// the disabled foreground and draws no border.
		if (!IsEnabled)
		{
			backgroundColor = BackgroundBrush;
			foregroundColor = DisabledForegroundBrush;
			borderPen = null;
		}
		else if (isMouseOver)
		{
			backgroundColor = HoverBackgroundBrush;
			foregroundColor = HoverForegroundBrush;
			borderPen = HoverBorderPen;
		}
		else
		{
			backgroundColor = BackgroundBrush;
			foregroundColor = ForegroundBrush;
			borderPen = BorderPen;
		}

		double space = 4.0;                             // Space between text and image.
		
		// Get offset and size values
		(SVector offset, SSize size) = LayoutFunctions.CalculateOffsetAndSize(Margin, HorizontalAlignment, Width, Container.Width, VerticalAlignment, Height, Container.Height);

		var offsetX = offset.X;
		var offsetY = offset.Y;
		var largerWidth = size.Width;
		ActualWidth = size.Width;
		ActualHeight = size.Height;
		boundingBox = new SRect(offsetX, offsetY, size.Width, size.Height);

		// Measure
		double textSize = 0;
		// The content width is the label width, plus the image width when an image exists. The
		// 4-unit gap only counts when both a label and an image are present.
		SimpleFormattedText formattedText = null;
		double labelWidth = 0;
		double labelHeight = 0;
		if (Label != null)
		{
			formattedText = new SimpleFormattedText(Label, Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, FontSize);
			labelWidth = formattedText.Width;
			labelHeight = formattedText.Height;
			textSize += labelWidth;
		}
		if (Image != null)
		{
			if (Label != null)
			{
				textSize += space;
			}
			textSize += ImageWidth;
		}


		// Render the background rounded rectangle
		double cornerRadiusX = 3;
		double cornerRadiusY = 3;
		// The background covers the whole computed bounding box with corner radii of 3, so margin,
		// alignment and size decide the button's extent, not its content.
		DrawingHelper.DrawRectangle(drawingContext, backgroundColor, 
			borderPen, boundingBox, cornerRadiusX, cornerRadiusY);

		// Shifts the start point so the content block is centred. For example, a 40-wide button
		// with a 20-wide label and a 16-wide image has content 20 + 4 + 16 = 40 and no shift. A
		// 20-wide label alone gives (40 - 20) / 2 = 10.
		offsetX += (largerWidth - textSize) / 2;

		// Draw the text, if available
		if (Label != null)
		{
			// The label is centred vertically in the bounding box, independent of the image.
			double offsetTextY = (boundingBox.Height - labelHeight) / 2;
			SPoint textOrigin = new SPoint(offsetX, offsetY + offsetTextY);
			DrawingHelper.DrawText(drawingContext, formattedText, foregroundColor, textOrigin);
			// Advancing by the label width plus the gap places the image right after the text.
			offsetX += labelWidth + space;
		}

		// Draw the image, if available
		if (Image != null)
		{
			// Now draw the image aligned with the text
			double imageOffsetY = (boundingBox.Height - ImageHeight) / 2;
			SPoint imageOrigin = new SPoint(offsetX, offsetY + imageOffsetY);
			Image.Draw(drawingContext, imageOrigin, IsEnabled);
		}
		drawingContext.Close();
		AddDrawingVisual(drawingVisual);
	}
}
