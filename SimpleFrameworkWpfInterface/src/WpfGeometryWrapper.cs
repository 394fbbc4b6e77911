/*
 * Carries a WPF Geometry as the framework's SGeometry; the IWpfGeometry view lets code such as
 * GeometryCombine read it back.
 */
using System.Windows.Media;
using WpfRect = System.Windows.Rect;

namespace SimpleFrameworkWpfInterface
{
    internal class WpfGeometryWrapper : RosterViewerLib.SimpleFramework.Media.SGeometry, IWpfGeometry
    {
        internal Geometry geometry;

        public WpfGeometryWrapper(Geometry geometry)
        {
            this.geometry = geometry;
        }

        public Geometry WpfGeometry => geometry;
    }
}
