namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// How far a character moves the pen, in em units, and the glyph that draws it.
    /// </summary>
    public struct AdvanceWidth
    {
        public double Width { get; }
        public ushort GlyphIndex { get; }

        public AdvanceWidth(double width, ushort glyphIndex)
        {
            Width = width;
            GlyphIndex = glyphIndex;
        }
    }
}
