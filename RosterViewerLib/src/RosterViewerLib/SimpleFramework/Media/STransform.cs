namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// A transform made by the graphics interface: translate, scale, rotate or a group of them.
    /// </summary>
    public abstract class STransform
    {
        public abstract SPoint Transform(SPoint point);

        /// <summary>
        /// The affine matrix of the transform, read off the images of the origin and the two unit
        /// points.
        /// </summary>
        public Matrix Value
        {
            get
            {
                SPoint origin = Transform(new SPoint(0, 0));
                SPoint unitX = Transform(new SPoint(1, 0));
                SPoint unitY = Transform(new SPoint(0, 1));
                return new Matrix(unitX.X - origin.X, unitX.Y - origin.Y, unitY.X - origin.X, unitY.Y - origin.Y, origin.X, origin.Y);
            }
        }
    }

    public abstract class STranslateTransform : STransform
    {
        public abstract double X { get; set; }
        public abstract double Y { get; set; }
    }

    public abstract class SScaleTransform : STransform
    {
        public abstract double ScaleX { get; set; }
        public abstract double ScaleY { get; set; }
        public abstract double CenterX { get; set; }
        public abstract double CenterY { get; set; }
    }

    /// <summary>
    /// Angle in degrees about (CenterX, CenterY).
    /// </summary>
    public abstract class SRotateTransform : STransform
    {
        public abstract double Angle { get; set; }
        public abstract double CenterX { get; set; }
        public abstract double CenterY { get; set; }
    }

    /// <summary>
    /// Applies its children in the order added.
    /// </summary>
    public abstract class STransformGroup : STransform
    {
        public abstract void AddChild(STransform transform);
        public abstract STransformGroup Clone();
    }
}
