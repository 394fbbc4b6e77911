namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// Outlines a shape. The dash style starts solid, so a pen always has one.
    /// </summary>
    public class Pen
    {
        public SBrush Brush { get; set; }
        public double Thickness { get; set; } = 1;
        public SDashStyle DashStyle { get; set; } = SDashStyles.Solid;

        public Pen()
        {
        }

        public Pen(SBrush brush, double thickness)
        {
            Brush = brush;
            Thickness = thickness;
        }
    }
}
