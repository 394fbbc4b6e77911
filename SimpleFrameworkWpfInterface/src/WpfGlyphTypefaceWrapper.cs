/*
 * Exposes a WPF glyph typeface to the framework. It forwards height, baseline and cap height, and
 * looks up advance widths per character.
 */
using System.Windows.Media;
using RosterViewerLib.SimpleFramework.Media;

namespace SimpleFrameworkWpfInterface
{
    internal class WpfGlyphTypefaceWrapper : SGlyphTypeface
    {
        public GlyphTypeface glyphTypeface;

        public WpfGlyphTypefaceWrapper(GlyphTypeface glyphTypeface)
        {
            this.glyphTypeface = glyphTypeface;
        }

        public override double Height => glyphTypeface.Height;
        public override double Baseline => glyphTypeface.Baseline;
        public override double CapsHeight => glyphTypeface.CapsHeight;

        public override AdvanceWidth GetAdvanceWidth(char glyph)
        {
            // A character missing from the font's map is measured as the glyph for '?', and the
            // result carries that glyph index together with its width.
            if (!glyphTypeface.CharacterToGlyphMap.TryGetValue(glyph, out var wpfGlyph))
                wpfGlyph = glyphTypeface.CharacterToGlyphMap['?'];
            return new AdvanceWidth(glyphTypeface.AdvanceWidths[wpfGlyph], wpfGlyph);
        }
    }
}
