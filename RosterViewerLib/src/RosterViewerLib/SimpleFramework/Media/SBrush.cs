namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// Paints an area. Opacity multiplies with the alpha of the brush's colours.
    /// </summary>
    public abstract class SBrush
    {
        public double Opacity { get; set; } = 1;
    }
}
