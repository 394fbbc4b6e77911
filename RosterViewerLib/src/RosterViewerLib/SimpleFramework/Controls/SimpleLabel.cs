using System.Runtime.CompilerServices;

namespace RosterViewerLib.SimpleFramework.Controls
{
    /// <summary>
    /// Simple Label Control.
    /// Can be used to add labels to <see cref="SimpleFramework"/> UI.
    /// </summary>
    public class SimpleLabel : SimpleTextBlock
    {
        /// <summary>
        /// Initializes new instance.
        /// </summary>
        public SimpleLabel()
        {
            // A label is a single-line, untrimmed-by-width, ellipsis-configured text block with no
            // margin.
            this.Margin = new SimpleThickness(0);
            this.MaxLineCount = 1; 
            // No fitting width is passed, so the label is neither clipped nor width-limited by its
            // container.
            this.TrimTextToFitContainer = false;
            this.FontSize = 12;
            this.Trimming = Media.SimpleTextTrimming.CharacterEllipsis;
        }
    }
}
