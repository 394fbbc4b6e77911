/*
 * Draws a small square check box with an optional label to its right. While enabled, it toggles
 * its checked state from mouse and keyboard input. Each real change of IsChecked raises
 * CheckChanged through OnCheckChanged, so setting the same value again raises nothing. A single
 * check-mark image is shared by all instances and drawn scaled over the box when checked. Hover
 * only changes the border and background colours.
 */
using Optimization;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;
using System;

namespace RosterViewerLib.SimpleFramework.Controls;

internal class SimpleCheckBox : SimpleFrameworkElement
{
	internal string? Label;

	internal SimpleThickness Margin { get; set; } = new SimpleThickness(0);
	internal double Height = 14;
	internal double Width = 14;
	internal double FontSize = 12;
	private bool IsVisible = true;
	private bool IsEnabled = true;

	private bool isChecked;
	internal bool IsChecked
	{
		get => isChecked;
		// The event fires after the field is updated, so handlers read the new value.
		set
		{
			if (value != isChecked)
			{
				isChecked = value;
				OnCheckChanged(new SimpleRoutedEventArgs());
			}
		}
	}
	public override SRect BoundingBox { get => boundingBox; }
	internal SimpleHorizontalAlignment HorizontalAlignment { get; set; }
	internal SimpleVerticalAlignment VerticalAlignment { get; set; }

	internal event EventHandler<SimpleRoutedEventArgs> CheckChanged;

	private bool IsMouseOver = false; // Mouse over the check-box.
	private SRect boundingBox;        // The bounding box of the CheckBox and its text.

	#region Static Fields

	private static TableImage CheckImage;

	#endregion

	/// <summary>
	/// The check mark is a 16 by 16 image made of two path elements, built once when the type is
	/// first used.
	/// </summary>
	static SimpleCheckBox()
	{
		CheckImage = new TableImage(new SSize(16, 16));
		CheckImage.AddElement("#00FFFFFF", @"F1M16,16L0,16 0,0 16,0z");
		CheckImage.AddElement("#FF0000FF", @"F1M7,11.0068L4.546,8.5538 5.253,7.8468 7,9.5928 11.547,5.0468 12.254,5.7538z");
	}

	protected override void OnMouseLeave(object sender, SimpleMouseEventArgs e)
	{
		IsMouseOver = false;
		Refresh();
	}

	protected override void OnMouseEnter(object sender, SimpleMouseEventArgs e)
	{
		IsMouseOver = true;
		Refresh();
	}

	/// <summary>
	/// Keyboard focus is taken even when the box is disabled, because it happens before the enabled
	/// check.
	/// </summary>
	protected override void OnMouseUp(object sender, SimpleMouseButtonEventArgs e)
	{
		SetKeyboardFocus();

		if (!IsEnabled)
			return;

		IsChecked = !IsChecked;
		Refresh();
	}

	/// <summary>
	/// Plus keys only check the box and minus keys only uncheck it, each refreshing only when the
	/// state actually changes; Space always toggles.
	/// </summary>
	protected override void OnKeyUp(object sender, SimpleKeyEventArgs e)
	{
		if (!IsEnabled)
			return;

		switch (e.Key)
		{
			case SKey.Add:
			case SKey.OemPlus:
			{
				if (!IsChecked)
				{
					IsChecked = true;
					Refresh();
				}
				break;
			}
			case SKey.Subtract:
			case SKey.OemMinus:
			{
				if (IsChecked)
				{
					IsChecked = false;
					Refresh();
				}
				break;
			}
			case SKey.Space:
			{
				IsChecked = !IsChecked;
				Refresh();
				break;
			}
		}
	}

	public void OnCheckChanged(SimpleRoutedEventArgs args)
	{
		CheckChanged?.Invoke(this, args);
	}

	protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
	{
		if (!IsVisible)
			return;

		ClearDrawingVisuals();

		var drawingVisual = new SDrawingVisualWrapper();
		IDrawingContext drawingContext = drawingVisual.RenderOpen();

		DefaultTheme theme = Theme.Current;

		SBrush foregroundColor;
		SBrush backgroundColor;
		Pen borderPen;
		if (!IsEnabled)
		{
			backgroundColor = theme.ToolbarBackground;
			borderPen = theme.TblInternalBorderPen;
			foregroundColor = theme.DisabledControlForegroundBrush;
		}
		else
		{
			borderPen = IsMouseOver ? theme.HighlightBorderPen : theme.TblInternalBorderPen;
			backgroundColor = IsMouseOver ? theme.ToolbarBackground : theme.BackgroundBrush;
			foregroundColor = theme.ForegroundBrush;
		}

		// Draw a box with the border.

		(SVector offset, SSize _) = LayoutFunctions.CalculateOffsetAndSize(Margin, HorizontalAlignment, Width, Container.Width, VerticalAlignment, Height, Container.Height);
		var offsetX = offset.X;
		var offsetY = offset.Y;
		DrawingHelper.DrawRectangle(drawingContext, backgroundColor, borderPen, new SRect(offset.X, offset.Y, Width, Height), 2, 2);

		if (IsChecked)
		{
			// The check image is offset 2 up and 2 left and drawn 4 larger in each dimension. With
			// the default 14 by 14 box, it becomes 18 by 18 and overhangs the box by 2 on every
			// side.
			SPoint checkOrigin = new SPoint(offsetX - 2, offsetY - 2);
            CheckImage.DrawScaled(drawingContext, checkOrigin, IsEnabled, Width + 4, Height + 4);
		}

		// Draw the text, if available

		double spaceBetweenCheckboxAndText = 6;
		double labelWidth = 0;
		if (Label != null)
		{
			SimpleFormattedText formattedText = new SimpleFormattedText(Label, Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, FontSize);
			labelWidth = formattedText.Width;
			double labelHeight = formattedText.Height;
			// The label starts 6 units after the box and is centred vertically against the box
			// height.
			offsetX += Width + spaceBetweenCheckboxAndText;

			// Center the text.
			double offsetTextY = (Height - labelHeight) / 2;
			SPoint textOrigin = new SPoint(offsetX, offsetY + offsetTextY);
			DrawingHelper.DrawText(drawingContext, formattedText, foregroundColor, textOrigin);
		}

		// The bounding box includes the 6-unit gap even without a label. For example, a 14-wide
		// box with a 50-wide label gives 14 + 6 + 50 = 70.
		boundingBox = new SRect(offset.X, offset.Y, Width + spaceBetweenCheckboxAndText + labelWidth, Height);

		drawingContext.Close();
		AddDrawingVisual(drawingVisual);
	}
}
