namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// How far a scroll moved the viewport along each axis.
    /// </summary>
    public struct Delta2D
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Delta2D(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
