using System;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Media;

namespace Optimization
{
    /// <summary>
    /// The drawing shapes the controls share: rectangles with round or per-corner radii, lines,
    /// text, arrows and drop shadows.
    /// </summary>
    internal static class DrawingHelper
    {
        internal static void DrawRectangle(IDrawingContext drawingContext, SBrush brush, Pen pen, SRect rect)
        {
            drawingContext.DrawRectangle(brush, pen, rect);
        }

        internal static void DrawRectangle(IDrawingContext drawingContext, SBrush brush, Pen pen, SRect rect, double radiusX, double radiusY)
        {
            drawingContext.DrawRoundedRectangle(brush, pen, rect, radiusX, radiusY);
        }

        internal static void DrawRectangle(IDrawingContext drawingContext, SBrush brush, Pen pen, SRect rect, SCornerRadius cornerRadius)
        {
            DrawRoundedRectangle(drawingContext, brush, pen, rect, cornerRadius);
        }

        internal static void DrawBackground(IDrawingContext drawingContext, SBrush brush, Pen pen, SRect rect)
        {
            drawingContext.DrawRectangle(brush, pen, rect);
        }

        internal static void FillRoundedRectangle(IDrawingContext drawingContext, SBrush brush, Pen pen, SRect rect, double radiusX, double radiusY)
        {
            drawingContext.DrawRoundedRectangle(brush, pen, rect, radiusX, radiusY);
        }

        /// <summary>
        /// Equal corners draw as a plain rounded rectangle; differing corners as a path.
        /// </summary>
        internal static void DrawRoundedRectangle(IDrawingContext drawingContext, SBrush brush, Pen pen, SRect rect, SCornerRadius cornerRadius)
        {
            if (cornerRadius.TopLeft == cornerRadius.TopRight && cornerRadius.TopLeft == cornerRadius.BottomRight && cornerRadius.TopLeft == cornerRadius.BottomLeft)
                drawingContext.DrawRoundedRectangle(brush, pen, rect, cornerRadius.TopLeft, cornerRadius.TopLeft);
            else
                drawingContext.DrawGeometry(brush, pen, CreateRoundedGeometry(rect, cornerRadius, true, true));
        }

        /// <summary>
        /// Unless isClosed is set, the outline leaves out the bottom edge (a tab joined to the area
        /// below it); the fill covers the whole shape.
        /// </summary>
        internal static void DrawRoundedRectangle(this IDrawingContext drawingContext, SBrush brush, Pen pen, SRect rect, SCornerRadius cornerRadius, bool isClosed)
        {
            drawingContext.DrawGeometry(brush, pen, CreateRoundedGeometry(rect, cornerRadius, true, isClosed));
        }

        /// <summary>
        /// A filled rectangle path with an arc at each corner (each radius capped at half the
        /// shorter side), running from the bottom-left corner up, over the top and down to the
        /// bottom-right corner; isClosed adds the bottom edge. isStroked applies to every segment.
        /// </summary>
        internal static SGeometry CreateRoundedGeometry(SRect rect, SCornerRadius cornerRadius, bool isStroked, bool isClosed)
        {
            double max = Math.Min(rect.Width, rect.Height) / 2;
            double topLeft = Math.Min(cornerRadius.TopLeft, max);
            double topRight = Math.Min(cornerRadius.TopRight, max);
            double bottomRight = Math.Min(cornerRadius.BottomRight, max);
            double bottomLeft = Math.Min(cornerRadius.BottomLeft, max);

            SStreamGeometry geometry = GraphicsInterface.Current.CreateStreamGeometry();
            SStreamGeometryContext context = geometry.Open();
            context.BeginFigure(new SPoint(rect.Left + bottomLeft, rect.Bottom), true, isClosed);
            AddCorner(context, new SPoint(rect.Left, rect.Bottom - bottomLeft), bottomLeft, isStroked);
            context.LineTo(new SPoint(rect.Left, rect.Top + topLeft), isStroked, false);
            AddCorner(context, new SPoint(rect.Left + topLeft, rect.Top), topLeft, isStroked);
            context.LineTo(new SPoint(rect.Right - topRight, rect.Top), isStroked, false);
            AddCorner(context, new SPoint(rect.Right, rect.Top + topRight), topRight, isStroked);
            context.LineTo(new SPoint(rect.Right, rect.Bottom - bottomRight), isStroked, false);
            AddCorner(context, new SPoint(rect.Right - bottomRight, rect.Bottom), bottomRight, isStroked);
            context.Close();
            geometry.Close();
            return geometry;
        }

        private static void AddCorner(SStreamGeometryContext context, SPoint end, double radius, bool isStroked)
        {
            if (radius > 0)
                context.ArcTo(end, new SSize(radius, radius), 0, false, SSweepDirection.Clockwise, isStroked, false);
        }

        internal static void DrawLine(IDrawingContext drawingContext, Pen pen, SPoint point1, SPoint point2)
        {
            drawingContext.DrawLine(pen, point1, point2);
        }

        internal static void DrawText(IDrawingContext drawingContext, SimpleFormattedText formattedText, SBrush foreground, SPoint origin)
        {
            drawingContext.DrawText(formattedText, foreground, origin);
        }

        /// <summary>
        /// A downward triangle (a drop-down arrow) whose top-left corner is at location.
        /// </summary>
        internal static void DrawGlyphRun(IDrawingContext drawingContext, SBrush brush, SGlyphTypeface glyphTypeface, int bidiLevel, bool vertical, double renderingEmSize, ushort[] glyphIndices, SPoint baselineOrigin, double[] advanceWidths)
        {
            drawingContext.DrawGlyphRun(brush, glyphTypeface, bidiLevel, vertical, renderingEmSize, glyphIndices, baselineOrigin, advanceWidths);
        }

        internal static void DrawEquilateralTriangle(IDrawingContext drawingContext, SBrush brush, Pen pen, SPoint location, double width, double height)
        {
            DrawTriangle(drawingContext, brush, pen, location, new SPoint(location.X + width, location.Y), new SPoint(location.X + width / 2, location.Y + height));
        }

        /// <summary>
        /// An upward triangle (an ascending sort mark) whose bottom-left corner is at location.
        /// </summary>
        internal static void DrawUpwardTriangle(IDrawingContext drawingContext, SBrush brush, Pen pen, SPoint location, double width, double height)
        {
            DrawTriangle(drawingContext, brush, pen, location, new SPoint(location.X + width, location.Y), new SPoint(location.X + width / 2, location.Y - height));
        }

        /// <summary>
        /// A right-pointing triangle (a submenu arrow) whose bottom-left corner is at location.
        /// </summary>
        internal static void DrawRightArrow(IDrawingContext drawingContext, SBrush brush, Pen pen, SPoint location, double width, double height)
        {
            DrawTriangle(drawingContext, brush, pen, new SPoint(location.X, location.Y - height), new SPoint(location.X + width, location.Y - height / 2), location);
        }

        private static void DrawTriangle(IDrawingContext drawingContext, SBrush brush, Pen pen, SPoint point1, SPoint point2, SPoint point3)
        {
            SStreamGeometry geometry = GraphicsInterface.Current.CreateStreamGeometry();
            SStreamGeometryContext context = geometry.Open();
            context.BeginFigure(point1, true, true);
            context.LineTo(point2, true, false);
            context.LineTo(point3, true, false);
            context.Close();
            geometry.Close();
            drawingContext.DrawGeometry(brush, pen, geometry);
        }

        /// <summary>
        /// Gives the visual a drop shadow of the colour, offset by shadowDepth.
        /// </summary>
        internal static void AddDropShadow(SDrawingVisualWrapper visual, SColor color, double shadowDepth, double opacity)
        {
            visual.Effect = GraphicsInterface.Current.CreateDropShadowEffect(color, shadowDepth, opacity, 5);
        }
    }
}
