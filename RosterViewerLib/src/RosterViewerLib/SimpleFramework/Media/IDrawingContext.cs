/*
 * Drawing surface contract through which geometry, lines, plain and rounded rectangles, formatted
 * text and glyph runs are drawn. Clip and transform entries are pushed onto it and removed with
 * Pop, so each push needs a matching Pop.
 */
namespace RosterViewerLib.SimpleFramework.Media
{
    public interface IDrawingContext
    {
        void Close();
        void DrawGeometry(SBrush brush, Pen pen, SGeometry geometry);
        void DrawGeometry(SBrush brush, Pen pen, SGeometry geometry, double[] xGuidelines, double[] yGuidelines);
        void DrawGlyphRun(SBrush brush, SGlyphTypeface glyphTypeface, int bidiLevel, bool isSideways, double renderingEmSize, ushort[] glyphIndices, SPoint baselineOrigin, double[] advanceWidths);
        void DrawLine(Pen pen, SPoint point1, SPoint point2);
        void DrawRectangle(SBrush brush, Pen pen, SRect rect);
        void DrawRoundedRectangle(SBrush brush, Pen pen, SRect rect, double radiusX, double radiusY);
        void DrawText(SimpleFormattedText formattedText, SBrush foreground, SPoint origin);
        void Pop();
        void PushClip(SGeometry clipGeometry);
        void PushTransform(STransform transform);
    }
}
