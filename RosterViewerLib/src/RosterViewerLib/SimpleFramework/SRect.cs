/*
 * Stores a rectangle as its top-left corner plus width and height; the edge and corner properties
 * are computed from those four values on each read, so changing X or Width moves Right and the
 * corners with it.
 */
using System;

namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// A mutable rectangle given by its top-left corner and its size.
    /// </summary>
    public struct SRect
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public SRect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The rectangle spanned by two opposite corners, given in any order.
        /// </summary>
        public SRect(SPoint point1, SPoint point2)
            : this(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y), Math.Abs(point2.X - point1.X), Math.Abs(point2.Y - point1.Y))
        {
        }

        public SRect(SSize size)
            : this(0, 0, size.Width, size.Height)
        {
        }

        public SRect(SPoint location, SSize size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public double Left => X;
        public double Top => Y;
        /// <summary>
        /// Right and Bottom are derived, so X 10 with Width 30 gives Right 40; to move the right
        /// edge, set Width rather than Right.
        /// </summary>
        public double Right => X + Width;
        public double Bottom => Y + Height;

        public SPoint Location => new SPoint(X, Y);
        public SSize Size => new SSize(Width, Height);

        public SPoint TopLeft => new SPoint(Left, Top);
        public SPoint TopRight => new SPoint(Right, Top);
        public SPoint BottomLeft => new SPoint(Left, Bottom);
        public SPoint BottomRight => new SPoint(Right, Bottom);

        /// <summary>
        /// Edges count as inside.
        /// </summary>
        public bool Contains(SPoint point)
        {
            // Inclusive on all four sides, so for a 10-by-10 rectangle at the origin both (0, 0)
            // and (10, 10) count as inside; HitTest uses this test on an element's bounding box.
            return point.X >= Left && point.X <= Right && point.Y >= Top && point.Y <= Bottom;
        }
    }
}
