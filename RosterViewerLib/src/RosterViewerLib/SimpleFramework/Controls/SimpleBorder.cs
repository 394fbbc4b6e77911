/*
 * Draws a filled rectangle with a border of configurable thickness and hosts at most one child
 * inside it. On each draw it computes its placed rectangle from margin, alignment, requested size
 * and container. It records that rectangle as the actual size and bounding box, paints the
 * background and four edge strips, and then redraws the child in the area left inside the border
 * and padding. Replacing the child removes the old one before adding the new one.
 */
using Optimization;
using RosterViewerLib.SimpleFramework.Media;
using RosterViewerLib.SimpleFramework.Media.Effects;
using System;

namespace RosterViewerLib.SimpleFramework.Controls;

public class SimpleBorder : SimpleFrameworkElement
{
	#region Fields
	// Styling Fields
	public double Thickness { get; set; } = 1;
	public double Height { get; set; } = 100;
	public double Width { get; set; } = 100;

	internal SBrush Background = Theme.Current.BackgroundBrush;
	public SBrush BorderBrush { get; set; } = SBrushes.Black;
	public SimpleThickness Padding { get; set; } = new SimpleThickness(0);
	public SimpleThickness Margin { get; set; } = new SimpleThickness(0);
	public SimpleHorizontalAlignment HorizontalAlignment { get; set; } = SimpleHorizontalAlignment.Stretch;
	public SimpleVerticalAlignment VerticalAlignment { get; set; } = SimpleVerticalAlignment.Stretch;
	/// <summary>
	/// Assigning the current element again does nothing; assigning null removes the current child
	/// and adds nothing.
	/// </summary>
	public SimpleFrameworkElement Child
	{
		get { return child; }
		set
		{
			if (child != value)
			{
				if (child != null)
				{
					RemoveChild(Child);
				}

				child = value;

				if (child != null)
				{
					AddChild(child);
				}
			}
		}
	}
	public BorderStyle BorderStyle { get; set; }

	internal SEffect BorderEffect;

	public override SRect BoundingBox => boundingBox;

	private SimpleFrameworkElement child;
	private SRect boundingBox; // The rectangle in which the Border is drawn. The actual size with respect to Width and Height.
	public double ActualWidth { get; protected set; } // The actual size. Unrelated to the "Width" property.
	public double ActualHeight { get; protected set; } // The actual size. Unrelated to the "Height" property.

	#endregion

	/// <summary>
	/// Previous visuals are discarded first, so every call rebuilds the whole border from the
	/// current properties.
	/// </summary>
	protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
	{
		ClearDrawingVisuals();

		SBrush topBrush;
		SBrush leftBrush;
		SBrush rightBrush;
		SBrush bottomBrush;
		// Raised3D uses dark top and left edges with light right and bottom edges. Any other style
		// uses BorderBrush on all four sides.
		if (BorderStyle == BorderStyle.Raised3D)
		{
			topBrush = SBrushes.DarkGray;
			leftBrush = SBrushes.DarkGray;
			rightBrush = SBrushes.LightGray;
			bottomBrush = SBrushes.LightGray;
		}
		else
		{
			leftBrush = bottomBrush = topBrush = rightBrush = BorderBrush;
		}

        // Get offset and size values
        (SVector offset, SSize size) = LayoutFunctions.CalculateOffsetAndSize(Margin, HorizontalAlignment, Width, Container.Width, VerticalAlignment, Height, Container.Height);
		var offsetX = offset.X;
		var offsetY = offset.Y;
		var width = size.Width;
		var height = size.Height;
		ActualWidth = size.Width;
		ActualHeight = size.Height;
		boundingBox = new SRect(offsetX, offsetY, size.Width, size.Height);

		// Clip is only set when there is no effect; when an effect is present, this draw leaves
		// Clip unchanged.
		if (BorderEffect == null)
		{
			Clip = boundingBox;	// Clip to BoundingBox.
		}
		
		// Create DrawingVisuals for border
		var drawingVisual = new SDrawingVisualWrapper();
		IDrawingContext drawingContext = drawingVisual.RenderOpen();
		// The background fills the whole rectangle first. The four edge strips, each Thickness
		// wide, are then painted over it and overlap at the corners.
		DrawingHelper.DrawRectangle(drawingContext, Background, null, new SRect(offsetX, offsetY, width, height));
		DrawingHelper.DrawRectangle(drawingContext, topBrush, null, new SRect(offsetX, offsetY, Thickness, height));										// Left
		DrawingHelper.DrawRectangle(drawingContext, leftBrush, null, new SRect(offsetX, offsetY, width, Thickness));													// Top
		DrawingHelper.DrawRectangle(drawingContext, rightBrush, null, new SRect(offsetX + width - Thickness, offsetY, Thickness, height));	// Right
		DrawingHelper.DrawRectangle(drawingContext, bottomBrush, null, new SRect(offsetX, offsetY + height - Thickness, width, Thickness));	// Bottom
		if (BorderEffect != null)
		{
			drawingVisual.Effect = BorderEffect;
		}
		drawingContext.Close();
		AddDrawingVisual(drawingVisual);

		// Draw child
		if (Child != null)
		{
			// The border thickness is subtracted twice, and padding on both sides, clamped at
			// zero. For example, a 100 by 50 border with thickness 1 and padding 4 all round
			// leaves 90 by 40 for the child.
			SSize childContainerSize = new SSize(Math.Max(0, size.Width - 2 * Thickness - (Padding.Left + Padding.Right)), Math.Max(0, size.Height - 2 * Thickness - (Padding.Top + Padding.Bottom)));
			// The child origin is the container location plus this border's offset, thickness and
			// left or top padding. For example, a container at (10,20) with offset (0,0),
			// thickness 1 and padding 4 gives (15,25).
			SPoint childOrigin = new SPoint(Container.Location.X + offsetX + Thickness + Padding.Left, Container.Location.Y + offsetY + Thickness + Padding.Top);
			Child.Redraw(childOrigin, childContainerSize);
		}
	}
}
