/*
 * Wraps a mutable WPF RotateTransform as the framework's SRotateTransform. Angle and centre are
 * read and written straight through, and WpfTransform exposes the same object, so changes reach
 * anything already using it.
 */
using RosterViewerLib.SimpleFramework.Media;
using System.Windows.Media;
using WpfPoint = System.Windows.Point;
using SPoint = RosterViewerLib.SimpleFramework.SPoint;

namespace SimpleFrameworkWpfInterface
{
    internal class WpfRotateTransformWrapper : SRotateTransform, IWpfTransform
    {
        RotateTransform transform;

        internal WpfRotateTransformWrapper(double angle, double centerX, double centerY)
        {
            transform = new(angle, centerX, centerY);
        }

        public Transform WpfTransform => transform;

        public override double Angle
        {
            get => transform.Angle;
            set => transform.Angle = value;
        }

        public override double CenterX
        {
            get => transform.CenterX;
            set => transform.CenterX = value;
        }

        public override double CenterY
        {
            get => transform.CenterY;
            set => transform.CenterY = value;
        }

        /// <summary>
        /// Maps the point through WPF's matrix, e.g. angle 90 about (0,0) turns (1,0) into (0,1),
        /// since WPF angles turn clockwise with y pointing down.
        /// </summary>
        public override SPoint Transform(SPoint point)
        {
            var result = transform.Transform(new WpfPoint(point.X, point.Y));
            return new SPoint(result.X, result.Y);
        }
    }
}
