namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// A font's metrics in em units (multiply by the font size): line height, baseline, capital
    /// height and each character's advance width and glyph.
    /// </summary>
    public abstract class SGlyphTypeface
    {
        public abstract double Height { get; }
        public abstract double Baseline { get; }
        public abstract double CapsHeight { get; }

        public abstract AdvanceWidth GetAdvanceWidth(char glyph);
    }
}
