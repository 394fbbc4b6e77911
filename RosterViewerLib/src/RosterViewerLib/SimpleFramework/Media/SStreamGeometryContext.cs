/*
 * Declares the calls through which a stream geometry receives its figures: BeginFigure starts a
 * figure at a point with fill and closed flags, and the segment calls add lines, polylines, arcs
 * and Bézier curves, each with its own stroke and smooth-join flags.
 */
using System.Collections.Generic;

namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// Writes the figures of a stream geometry.
    /// </summary>
    public abstract class SStreamGeometryContext
    {
        public abstract void BeginFigure(SPoint startPoint, bool isFilled, bool isClosed);
        public abstract void LineTo(SPoint point, bool isStroked, bool isSmoothJoin);
        public abstract void PolyLineTo(IList<SPoint> points, bool isStroked, bool isSmoothJoin);
        public abstract void ArcTo(SPoint point, SSize size, double rotationAngle, bool isLargeArc, SSweepDirection sweepDirection, bool isStroked, bool isSmoothJoin);
        public abstract void BezierTo(SPoint point1, SPoint point2, SPoint point3, bool isStroked, bool isSmoothJoin);
        public abstract void QuadraticBezierTo(SPoint point1, SPoint point2, bool isStroked, bool isSmoothJoin);
        /// <summary>
        /// Ends writing through this context; SStreamGeometry declares a Close of its own as well.
        /// </summary>
        public abstract void Close();
    }
}
