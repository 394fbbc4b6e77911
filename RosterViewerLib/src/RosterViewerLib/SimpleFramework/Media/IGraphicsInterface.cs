/*
 * Graphics backend contract. It supplies factories for drawing and container visuals, geometries,
 * transforms, glyph typefaces and drop-shadow effects, plus geometry combining and parsing, DPI
 * values, mouse capture, size-change notification, hosting the main window and invalidating an
 * element for redraw.
 */
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media.Effects;
using System;

namespace RosterViewerLib.SimpleFramework.Media
{
    public interface IGraphicsInterface
    {
        /// <summary>
        /// A constant declared in an interface requires C# 8 or later and is read through the
        /// interface name, as IGraphicsInterface.UnknownCharacterSubstitute, not through an
        /// instance.
        /// </summary>
        public const char UnknownCharacterSubstitute = '?';

        event EventHandler<SimpleFramework.Controls.SizeChangedEventArgs> SizeChanged;

        double DpiX { get; }
        double DpiY { get; }

        void ReleaseMouseCapture();
        void CaptureMouse();

        SimpleFramework.Media.SDrawingVisual CreateDrawingVisual();
        SEffect CreateDropShadowEffect(SColor color, double shadowDepth, double opacity, double blurRadius);
        SGeometry CreateRectGeometry(SRect rect);
        SRotateTransform CreateRotateTransform(double angle, double centerX, double centerY);
        SScaleTransform CreateScaleTransform();
        SScaleTransform CreateScaleTransform(double scaleX, double scaleY);
        SStreamGeometry CreateStreamGeometry();
        STransformGroup CreateTransformGroup();
        STranslateTransform CreateTranslateTransform();
        STranslateTransform CreateTranslateTransform(double offsetX, double offsetY);
        SVisual CreateContainerVisual(int zIndexCount);
        SGeometry GeometryCombine(SGeometry geometry1, SGeometry geometry2, SGeometryCombineMode combineMode);
        SGeometry GeometryParse(string geometry);
        SGlyphTypeface GetGlyphTypeface(string typefaceName);

        void AddMainWindowToCanvas(SimpleFrameworkElement mainWindow);
        void Invalidate(SimpleFrameworkElement frameworkElement);
    }
}
