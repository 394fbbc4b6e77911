using System;

namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// The size of one device pixel in device-independent units, from the graphics interface's
    /// DPI (96 DPI gives 1), and rounding of lengths to whole device pixels.
    /// </summary>
    public static class SimpleGraphicsInterface
    {
        public static double PixelWidth => 96.0 / GraphicsInterface.Current.DpiX;
        public static double PixelHeight => 96.0 / GraphicsInterface.Current.DpiY;

        public static double RoundToExactPixelsX(double x) => Math.Round(x / PixelWidth) * PixelWidth;
        public static double RoundToExactPixelsY(double y) => Math.Round(y / PixelHeight) * PixelHeight;
        public static double FloorToExactPixelsX(double x) => Math.Floor(x / PixelWidth) * PixelWidth;
        public static double CeilToExactPixelsX(double x) => Math.Ceiling(x / PixelWidth) * PixelWidth;
        public static double CeilToExactPixelsY(double y) => Math.Ceiling(y / PixelHeight) * PixelHeight;
    }
}
