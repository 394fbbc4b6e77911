/*
 * Lets framework code build path geometry through WPF's StreamGeometry. Open returns a context
 * wrapper whose figure and segment calls convert framework points, sizes and sweep directions and
 * forward them to WPF's context. The expected order is Open, BeginFigure, segment calls, the
 * context's Close, and then the geometry wrapper's Close, which freezes the result.
 */
using System.Collections.Generic;
using System.Windows.Media;
using WpfPoint = System.Windows.Point;
using WpfSize = System.Windows.Size;
using SPoint = RosterViewerLib.SimpleFramework.SPoint;
using SSize = RosterViewerLib.SimpleFramework.SSize;

namespace SimpleFrameworkWpfInterface
{
    internal class WpfStreamGeometryWrapper : RosterViewerLib.SimpleFramework.Media.SStreamGeometry, IWpfGeometry
    {
        internal StreamGeometry geometry;

        internal WpfStreamGeometryWrapper(StreamGeometry geometry)
        {
            this.geometry = geometry;
        }

        public Geometry WpfGeometry => geometry;

        /// <summary>
        /// Freezing makes the geometry read-only, so call it only after the context is closed and
        /// no further figures are wanted.
        /// </summary>
        public override void Close()
        {
            geometry.Freeze();
        }

        public override RosterViewerLib.SimpleFramework.Media.SStreamGeometryContext Open()
        {
            return new WpfStreamGeometryContextWrapper(geometry.Open());
        }
    }

    /// <summary>
    /// The primary-constructor parameter is captured, so every call writes to the one WPF context
    /// handed out by Open.
    /// </summary>
    internal class WpfStreamGeometryContextWrapper(StreamGeometryContext streamGeometryContext) : RosterViewerLib.SimpleFramework.Media.SStreamGeometryContext
    {
        public override void ArcTo(SPoint point, SSize size, double rotationAngle, bool isLargeArc, RosterViewerLib.SimpleFramework.Media.SSweepDirection sweepDirection, bool isStroked, bool isSmoothJoin)
        {
            streamGeometryContext.ArcTo(WpfConverter.Convert(point), WpfConverter.Convert(size), rotationAngle, isLargeArc, WpfConverter.Convert(sweepDirection), isStroked, isSmoothJoin);
        }

        public override void BeginFigure(SPoint startPoint, bool isFilled, bool isClosed)
        {
            streamGeometryContext.BeginFigure(WpfConverter.Convert(startPoint), isFilled, isClosed);
        }

        /// <summary>
        /// Closing the context commits the figures written so far into the geometry.
        /// </summary>
        public override void Close()
        {
            streamGeometryContext.Close();
        }

        public override void LineTo(SPoint point, bool isStroked, bool isSmoothJoin)
        {
            streamGeometryContext.LineTo(WpfConverter.Convert(point), isStroked, isSmoothJoin);
        }

        public override void PolyLineTo(IList<SPoint> points, bool isStroked, bool isSmoothJoin)
        {
            // The point list is copied into a new array before it is passed on.
            streamGeometryContext.PolyLineTo(WpfConverter.Convert(points), isStroked, isSmoothJoin);
        }

        public override void BezierTo(SPoint point1, SPoint point2, SPoint point3, bool isStroked, bool isSmoothJoin)
        {
            streamGeometryContext.BezierTo(WpfConverter.Convert(point1), WpfConverter.Convert(point2), WpfConverter.Convert(point3), isStroked, isSmoothJoin);
        }

        public override void QuadraticBezierTo(SPoint point1, SPoint point2, bool isStroked, bool isSmoothJoin)
        {
            streamGeometryContext.QuadraticBezierTo(WpfConverter.Convert(point1), WpfConverter.Convert(point2), isStroked, isSmoothJoin);
        }
    }
}
