/*
 * Draws one formatted text label as a link-like element. On each draw it clears its old visuals,
 * places the text inside its container using Margin and the two alignments, and records where the
 * text landed as its bounding box. Mouse enter and leave toggle IsMouseOver and switch the cursor
 * between hand and default.
 */
using System;
using Optimization;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls;

public class SimpleTextHyperlink : SimpleFrameworkElement
{
  internal SimpleFormattedText labelText;
  internal string Uri;

  internal SimpleHorizontalAlignment HorizontalAlignment { get; set; }

  internal SimpleVerticalAlignment VerticalAlignment { get; set; }

  public SimpleThickness Margin { get; set; } = new(0.0);

  /// <summary>
  /// Set only at the end of OnDraw, so BoundingBox reports the position from the most recent draw
  /// and holds no drawn position before the first one.
  /// </summary>
  private SRect boundingBox;
  internal SBrush Foreground;
  public SimpleTextHyperlink(SimpleFormattedText labelText, string uri, SBrush foreground)
  {
    this.labelText = labelText;
    Uri = uri;
    Foreground = foreground;
  }

  public bool IsMouseOver { get; protected set; }

  protected override void OnMouseLeave(object sender, SimpleMouseEventArgs e)
  {
    IsMouseOver = false;
    Cursor = SCursorType.Default;
  }

  protected override void OnMouseEnter(object sender, SimpleMouseEventArgs e)
  {
    IsMouseOver = true;
    Cursor = SCursorType.Hand;
  }

  public override SRect BoundingBox => boundingBox;

  protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
  {
    ClearDrawingVisuals();
    double boundingBoxWidth = labelText.Width;
    double boundingBoxHeight = labelText.Height;

    // Only the offset (Item1) of the layout result is used. The rectangle keeps the text's own
    // width and height, so the label is drawn at its natural size wherever the alignment places
    // it.
    SVector mbvector =
      LayoutFunctions.CalculateOffsetAndSize(Margin, HorizontalAlignment,
        boundingBoxWidth, Container.Width, VerticalAlignment, boundingBoxHeight, Container.Height).Item1;

    double x = mbvector.X;
    double y = mbvector.Y;

    SDrawingVisualWrapper visual = new();
    IDrawingContext context = visual.RenderOpen();

    DrawingHelper.DrawText(context, labelText, Foreground, new SPoint(x, y));

    context.Close();
    AddDrawingVisual(visual, 0);
    // Stored after drawing so that hit areas match the rectangle just painted.
    boundingBox = new SRect(x, y, boundingBoxWidth, boundingBoxHeight);
  }
}
