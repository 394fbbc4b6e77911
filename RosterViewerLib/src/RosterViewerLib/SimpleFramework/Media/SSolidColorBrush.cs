namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// Paints with one colour.
    /// </summary>
    public class SSolidColorBrush : SBrush
    {
        public SColor Color { get; set; }

        public SSolidColorBrush(SColor color)
        {
            Color = color;
        }
    }
}
