/*
 * Wraps a mutable WPF ScaleTransform as the framework's SScaleTransform. Both factors and the
 * centre are read and written straight through, and WpfTransform exposes the same object, so edits
 * take effect wherever WPF already uses it.
 */
using RosterViewerLib.SimpleFramework.Media;
using System.Windows.Media;
using WpfPoint = System.Windows.Point;
using SPoint = RosterViewerLib.SimpleFramework.SPoint;

namespace SimpleFrameworkWpfInterface
{
    internal class WpfScaleTransformWrapper : SScaleTransform, IWpfTransform
    {
        ScaleTransform transform;

        internal WpfScaleTransformWrapper(double scaleX, double scaleY)
        {
            transform = new(scaleX, scaleY);
        }

        public Transform WpfTransform => transform;

        public override double ScaleX
        {
            get => transform.ScaleX;
            set => transform.ScaleX = value;
        }
        public override double ScaleY
        {
            get => transform.ScaleY;
            set => transform.ScaleY = value;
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
        /// Scaling is about the centre: with ScaleX 2, ScaleY 3 and centre (10,10), point (12,11)
        /// becomes (10+2×2, 10+1×3) = (14,13).
        /// </summary>
        public override SPoint Transform(SPoint point)
        {
            var result = transform.Transform(new WpfPoint(point.X, point.Y));
            return new SPoint(result.X, result.Y);
        }
    }
}
