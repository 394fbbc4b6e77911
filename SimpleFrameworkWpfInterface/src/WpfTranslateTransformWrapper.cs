/*
 * Wraps a mutable WPF TranslateTransform as the framework's STranslateTransform, passing the X and
 * Y offsets straight through. WpfTransform returns the same object, so offset changes reach WPF at
 * once.
 */
using RosterViewerLib.SimpleFramework.Media;
using System.Windows.Media;
using WpfPoint = System.Windows.Point;
using SPoint = RosterViewerLib.SimpleFramework.SPoint;

namespace SimpleFrameworkWpfInterface
{
    internal class WpfTranslateTransformWrapper : STranslateTransform, IWpfTransform
    {
        TranslateTransform transform;

        internal WpfTranslateTransformWrapper(double offsetX, double offsetY)
        {
            transform = new(offsetX, offsetY);
        }

        public Transform WpfTransform => transform;

        public override double X 
        { 
            get => transform.X; 
            set => transform.X = value; 
        }
        public override double Y
        {
            get => transform.Y;
            set => transform.Y = value;
        }


        public override SPoint Transform(SPoint point)
        {
            // Adds the offsets, e.g. offset (5,-2) moves point (1,1) to (6,-1).
            var result = transform.Transform(new WpfPoint(point.X, point.Y));
            return new SPoint(result.X, result.Y);
        }
    }
}
