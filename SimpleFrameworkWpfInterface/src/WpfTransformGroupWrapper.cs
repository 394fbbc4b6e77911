/*
 * Builds an ordered WPF TransformGroup behind the framework's STransformGroup, adding child
 * transforms and mapping points through the whole group.
 */
using RosterViewerLib.SimpleFramework.Media;
using System.Windows.Media;
using WpfPoint = System.Windows.Point;
using SPoint = RosterViewerLib.SimpleFramework.SPoint;

namespace SimpleFrameworkWpfInterface
{
    internal class WpfTransformGroupWrapper : STransformGroup, IWpfTransform
    {
        TransformGroup transform;

        internal WpfTransformGroupWrapper()
        {
            transform = new();
        }

        internal WpfTransformGroupWrapper(TransformGroup transform)
        {
            this.transform = transform;
        }

        public Transform WpfTransform => transform;

        public override void AddChild(STransform sTransform)
        {
            // Children apply in the order they are added; the cast needs a transform created by
            // this layer, and all of those implement IWpfTransform.
            transform.Children.Add(((IWpfTransform)sTransform).WpfTransform);
        }

        public override SPoint Transform(SPoint point)
        {
            var result = transform.Transform(new WpfPoint(point.X, point.Y));
            return new SPoint(result.X, result.Y);
        }

        public override STransformGroup Clone()
        {
            // Clone copies the WPF group deeply, so later changes to the original's child wrappers
            // do not alter the copy.
            return new WpfTransformGroupWrapper(transform.Clone());
        }
    }
}
