/*
 * Implements the framework's graphics interface on top of WPF. Factory methods build WPF-backed
 * wrappers for container and drawing visuals, transforms, geometries, drop shadows and glyph
 * typefaces, so framework code never handles WPF types directly. The constructor reads the
 * window's DPI and forwards the canvas's size changes as framework events. AddMainWindowToCanvas
 * then mounts the main element's container visual on the canvas, and mouse capture is delegated to
 * that same canvas.
 */
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;
using RosterViewerLib.SimpleFramework.Media.Effects;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using WpfColor = System.Windows.Media.Color;
using WpfRect = System.Windows.Rect;
using WpfPoint = System.Windows.Point;
using SizeChangedEventArgs = RosterViewerLib.SimpleFramework.Controls.SizeChangedEventArgs;

namespace SimpleFrameworkWpfInterface
{
    public class WpfGraphicsInterface : IGraphicsInterface
    {
        public event EventHandler<SizeChangedEventArgs>? SizeChanged;

        public readonly WpfCanvas SimpleCanvas;

        /// <summary>
        /// Static, so every instance shares one value and the most recently constructed interface
        /// sets it.
        /// </summary>
        internal static float PixelsPerDip { get; set; }

        private double dpiX;
        public double DpiX => dpiX;
        private double dpiY;
        public double DpiY => dpiY;

        public WpfGraphicsInterface(System.Windows.Window window, WpfCanvas simpleCanvas)
        {
            // DPI is sampled once, at construction, from the window passed in.
            var dpiScale = VisualTreeHelper.GetDpi(window);
            PixelsPerDip = (float)dpiScale.PixelsPerDip;
            dpiX = dpiScale.PixelsPerInchX;
            dpiY = dpiScale.PixelsPerInchY;

            SimpleCanvas = simpleCanvas;
            // The lambda re-raises WPF's event with this interface as sender and the sizes copied
            // into the framework's own event args.
            simpleCanvas.SizeChanged += (o, e) =>
            {
                SizeChanged?.Invoke(this, CreateSimpleSizeChangedEventArgs(e));
            };
        }

        private SizeChangedEventArgs CreateSimpleSizeChangedEventArgs(System.Windows.SizeChangedEventArgs e)
        {
            return new SizeChangedEventArgs()
            {
                PreviousWidth = e.PreviousSize.Width,
                PreviousHeight = e.PreviousSize.Height,
                NewWidth = e.NewSize.Width,
                NewHeight = e.NewSize.Height
            };
        }

        /// <summary>
        /// zIndexCount is passed straight to the container wrapper.
        /// </summary>
        public SVisual CreateContainerVisual(int zIndexCount)
        {
            return new WpfVisualWrapper(zIndexCount);
        }

        public SDrawingVisual CreateDrawingVisual()
        {
            return new WpfDrawingVisualWrapper();
        }

        public RosterViewerLib.SimpleFramework.Media.STranslateTransform CreateTranslateTransform()
        {
            return CreateTranslateTransform(0, 0);
        }

        public RosterViewerLib.SimpleFramework.Media.STranslateTransform CreateTranslateTransform(double offsetX, double offsetY)
        {
            return new WpfTranslateTransformWrapper(offsetX, offsetY);
        }

        public RosterViewerLib.SimpleFramework.Media.SRotateTransform CreateRotateTransform(double angle, double centerX, double centerY)
        {
            return new WpfRotateTransformWrapper(angle, centerX, centerY);
        }

        public RosterViewerLib.SimpleFramework.Media.SScaleTransform CreateScaleTransform()
        {
            return CreateScaleTransform(1, 1);
        }

        public RosterViewerLib.SimpleFramework.Media.SScaleTransform CreateScaleTransform(double scaleX, double scaleY)
        {
            return new WpfScaleTransformWrapper(scaleX, scaleY);
        }

        public RosterViewerLib.SimpleFramework.Media.STransformGroup CreateTransformGroup()
        {
            return new WpfTransformGroupWrapper();
        }

        /// <summary>
        /// Returns null when WPF cannot resolve a glyph typeface for the given name, so callers
        /// must handle a missing font.
        /// </summary>
        public SGlyphTypeface? GetGlyphTypeface(string typefaceName)
        {
            var typeface = new Typeface(typefaceName);
            if (!typeface.TryGetGlyphTypeface(out var wpfGlyphTypeface))
            {
                return null;
            }
            else
                return new WpfGlyphTypefaceWrapper(wpfGlyphTypeface);
        }

        public SEffect CreateDropShadowEffect(SColor color, double shadowDepth, double opacity, double blurRadius)
        {
            var dropShadow = new System.Windows.Media.Effects.DropShadowEffect()
            {
                Color = WpfConverter.Convert(color),
                ShadowDepth = shadowDepth,
                Opacity = opacity,
                BlurRadius = blurRadius
            };
            return new WpfEffectWrapper(dropShadow);
        }

        public SGeometry GeometryParse(string geometry)
        {
            Geometry realGeometry = Geometry.Parse(geometry);
            // Parsed geometry is frozen at once, making it read-only and shareable between
            // wrappers.
            realGeometry.Freeze();
            return new WpfGeometryWrapper(realGeometry);
        }

        /// <summary>
        /// Exclude, Intersect and Union map directly; any other mode becomes Xor. Both inputs must
        /// implement IWpfGeometry, as every geometry this class creates does, or the casts throw
        /// InvalidCastException. The null argument means no transform is applied to the result.
        /// </summary>
        public SGeometry GeometryCombine(SGeometry geometry1, SGeometry geometry2, SGeometryCombineMode combineMode)
        {
            GeometryCombineMode wpfCombineMode;
            if (combineMode == SGeometryCombineMode.Exclude) wpfCombineMode = GeometryCombineMode.Exclude;
            else if (combineMode == SGeometryCombineMode.Intersect) wpfCombineMode = GeometryCombineMode.Intersect;
            else if (combineMode == SGeometryCombineMode.Union) wpfCombineMode = GeometryCombineMode.Union;
            else wpfCombineMode = GeometryCombineMode.Xor;
            var result = Geometry.Combine(((IWpfGeometry)geometry1).WpfGeometry, ((IWpfGeometry)geometry2).WpfGeometry, wpfCombineMode, null);
            result.Freeze();
            return new WpfGeometryWrapper(result);
        }

        public SGeometry CreateRectGeometry(SRect rect)
        {
            var rectGeometry = new RectangleGeometry(WpfConverter.Convert(rect));
            rectGeometry.Freeze();
            return new WpfGeometryWrapper(rectGeometry);
        }

        /// <summary>
        /// Left unfrozen so it can be opened and filled; the wrapper's Close freezes it once
        /// drawing is done.
        /// </summary>
        public SStreamGeometry CreateStreamGeometry()
        {
            return new WpfStreamGeometryWrapper(new StreamGeometry());
        }

        public void AddMainWindowToCanvas(SimpleFrameworkElement mainWindow)
        {
            // The cast requires the element's ContainerVisual to be a WpfVisualWrapper, as
            // CreateContainerVisual returns; setting Child replaces any visual mounted before.
            SimpleCanvas.Child = ((WpfVisualWrapper)mainWindow.ContainerVisual).WpfVisual;
        }

        public void CaptureMouse()
        {
            // Captures to the canvas, so mouse events route there until ReleaseMouseCapture.
            SimpleCanvas.CaptureMouse();
        }

        public void ReleaseMouseCapture()
        {
            SimpleCanvas.ReleaseMouseCapture();
        }

        public void Invalidate(SimpleFrameworkElement frameworkElement)
        {
            // Nothing to do, because WPF already calls this itself
        }
    }
}
