/*
 * Translates values between the framework's own types and their WPF counterparts through one
 * overloaded Convert method, picked by argument type. Drawing values (rects, colors, pens, dash
 * styles, brushes, gradient stops, points, sizes, sweep directions, cursors) go from framework to
 * WPF. Rects, points, mouse input and window state also come back the other way. The WPF
 * Freezables it builds (pens, dash styles, dash arrays, brushes, gradient stop collections) are
 * frozen before return, so results are read-only and can be shared.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;
using SPen = RosterViewerLib.SimpleFramework.Media.Pen;
using Pen = System.Windows.Media.Pen;
using RosterViewerLib.SimpleFramework.Media.Effects;
using WpfPoint = System.Windows.Point;
using WpfRect = System.Windows.Rect;
using SPoint = RosterViewerLib.SimpleFramework.SPoint;
using SRect = RosterViewerLib.SimpleFramework.SRect;

namespace SimpleFrameworkWpfInterface
{
    internal static class WpfConverter
    {
        internal static WpfRect Convert(SRect rect)
        {
            return new WpfRect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Channels are copied unscaled, in alpha, red, green, blue order to match FromArgb's
        /// parameter order.
        /// </summary>
        internal static Color Convert(SColor color)
        {
            return Color.FromArgb(color.a, color.r, color.g, color.b);
        }

        /// <summary>
        /// A null pen gives null, and a null brush inside the pen passes through as a null WPF
        /// brush; thickness and dash style are copied before the pen is frozen.
        /// </summary>
        internal static Pen? Convert(SPen pen)
        {
            if (pen == null) return null;
            var wpfPen = new Pen()
            {
                Thickness = pen.Thickness,
                Brush = Convert(pen.Brush),
                DashStyle = Convert(pen.DashStyle)
            };
            // Freezing after every property is set makes the pen read-only, so a later attempt to
            // change it throws; each call builds a new pen.
            wpfPen.Freeze();
            return wpfPen;
        }

        private static DashStyle Convert(SDashStyle dashStyle)
        {
            // Offset and the dash array are set first because the style cannot change after
            // Freeze.
            var wpfDashStyle = new DashStyle();
            wpfDashStyle.Offset = dashStyle.Offset;
            wpfDashStyle.Dashes = Convert(dashStyle.Dashes);
            wpfDashStyle.Freeze();
            return wpfDashStyle;
        }

        /// <summary>
        /// Copies dash lengths one by one into a pre-sized collection; an empty list yields an
        /// empty collection, which WPF draws as a solid line.
        /// </summary>
        private static DoubleCollection Convert(FrugalStructList<double> dashes)
        {
            var wpfDashes = new DoubleCollection(dashes.Count);
            for (int i = 0; i < dashes.Count; i++)
                wpfDashes.Add(dashes[i]);
            wpfDashes.Freeze();
            return wpfDashes;
        }

        /// <summary>
        /// Supports only solid-colour and linear-gradient brushes: null returns null, and any other
        /// subtype throws InvalidOperationException. Opacity is copied for both kinds.
        /// </summary>
        internal static Brush? Convert(SBrush brush)
        {
            if (brush == null) return null;
            if (brush is SSolidColorBrush solidColorBrush)
            {
                var wpfSolidColorBrush = new SolidColorBrush(Convert(solidColorBrush.Color));
                wpfSolidColorBrush.Opacity = brush.Opacity;
                wpfSolidColorBrush.Freeze();
                return wpfSolidColorBrush;
            }
            else if (brush is SLinearGradientBrush linearGradientBrush)
            {
                var wpfLinearGradientBrush = new LinearGradientBrush();
                wpfLinearGradientBrush.Opacity = brush.Opacity;
                wpfLinearGradientBrush.StartPoint = Convert(linearGradientBrush.StartPoint);
                wpfLinearGradientBrush.EndPoint = Convert(linearGradientBrush.EndPoint);
                // The mapping-mode and spread-method converters below throw
                // InvalidOperationException for values they do not recognise.
                wpfLinearGradientBrush.GradientStops = Convert(linearGradientBrush.GradientStops);
                wpfLinearGradientBrush.MappingMode = Convert(linearGradientBrush.MappingMode);
                wpfLinearGradientBrush.SpreadMethod = Convert(linearGradientBrush.SpreadMethod);
                wpfLinearGradientBrush.Freeze();
                return wpfLinearGradientBrush;
            }
            else
            {
                throw new InvalidOperationException("Unknown brush type");
            }
        }

        private static GradientSpreadMethod Convert(SGradientSpreadMethod spreadMethod)
        {
            if (spreadMethod == SGradientSpreadMethod.Pad) return GradientSpreadMethod.Pad;
            else if (spreadMethod == SGradientSpreadMethod.Reflect) return GradientSpreadMethod.Reflect;
            else if (spreadMethod == SGradientSpreadMethod.Repeat) return GradientSpreadMethod.Repeat;
            else throw new InvalidOperationException("Unknown GradientSpreadMethod");
        }

        private static BrushMappingMode Convert(SBrushMappingMode mappingMode)
        {
            if (mappingMode == SBrushMappingMode.RelativeToBoundingBox) return BrushMappingMode.RelativeToBoundingBox;
            else if (mappingMode == SBrushMappingMode.Absolute) return BrushMappingMode.Absolute;
            else throw new InvalidOperationException("Unknown BrushMappingMode");
        }

        /// <summary>
        /// Stops keep their list order, and the collection is frozen as a whole once it is filled.
        /// </summary>
        private static GradientStopCollection Convert(FrugalStructList<SGradientStop> gradientStops)
        {
            var wpfGradientStops = new GradientStopCollection(gradientStops.Count);
            for (int i = 0; i < gradientStops.Count; i++)
                wpfGradientStops.Add(Convert(gradientStops[i]));
            wpfGradientStops.Freeze();
            return wpfGradientStops;
        }

        private static GradientStop Convert(SGradientStop sGradientStop)
        {
            return new GradientStop(Convert(sGradientStop.Color), sGradientStop.Offset);
        }

        internal static WpfPoint Convert(SPoint point)
        {
            return new WpfPoint(point.X, point.Y);
        }

        internal static System.Windows.Size Convert(RosterViewerLib.SimpleFramework.SSize size)
        {
            return new System.Windows.Size(size.Width, size.Height);
        }

        /// <summary>
        /// Returns a new array of the same length, e.g. three points give a three-element array
        /// with each X and Y copied; the array is fixed-size, so callers cannot add to the returned
        /// list.
        /// </summary>
        internal static IList<WpfPoint> Convert(IList<SPoint> points)
        {
            WpfPoint[] wpfPoints = new WpfPoint[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                var point = points[i];
                wpfPoints[i] = new WpfPoint(point.X, point.Y);
            }
            return wpfPoints;
        }

        /// <summary>
        /// Any value other than Clockwise, not just Counterclockwise, maps to Counterclockwise.
        /// </summary>
        internal static SweepDirection Convert(SSweepDirection sweepDirection)
        {
            if (sweepDirection == SSweepDirection.Clockwise)
                return SweepDirection.Clockwise;
            else
                return SweepDirection.Counterclockwise;
        }

        internal static SRect Convert(WpfRect rect)
        {
            return new SRect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Each of the five WPF buttons has a match; any other value throws ArgumentException.
        /// </summary>
        internal static SMouseButton Convert(MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Left: return SMouseButton.Left;
                case MouseButton.Middle: return SMouseButton.Middle;
                case MouseButton.Right: return SMouseButton.Right;
                case MouseButton.XButton1: return SMouseButton.XButton1;
                case MouseButton.XButton2: return SMouseButton.XButton2;
                default: throw new ArgumentException("Unknown MouseButton");
            }
        }

        /// <summary>
        /// Only Pressed maps to Pressed; every other state reads as Released.
        /// </summary>
        internal static SimpleMouseButtonState Convert(MouseButtonState button)
        {
            if (button == MouseButtonState.Pressed) return SimpleMouseButtonState.Pressed;
            else return SimpleMouseButtonState.Released;
        }

        /// <summary>
        /// Default and any unknown cursor map to null, which lets WPF fall back to the inherited
        /// cursor.
        /// </summary>
        public static Cursor? Convert(SCursorType cursor)
        {
            switch (cursor)
            {
                case SCursorType.Default: return null;
                case SCursorType.Hand: return Cursors.Hand;
                case SCursorType.IBeam: return Cursors.IBeam;
                case SCursorType.SizeNS: return Cursors.SizeNS;
                case SCursorType.SizeWE: return Cursors.SizeWE;
                case SCursorType.SizeNESW: return Cursors.SizeNESW;
                case SCursorType.SizeNWSE: return Cursors.SizeNWSE;
                default: return null;
            }
        }

        /// <summary>
        /// Normal and Maximized map directly; any remaining state becomes Minimized.
        /// </summary>
        internal static SWindowState Convert(WindowState windowState)
        {
            if (windowState == WindowState.Normal) return SWindowState.Normal;
            else if (windowState == WindowState.Maximized) return SWindowState.Maximized;
            else return SWindowState.Minimized;
        }

        /// <summary>
        /// Same fallback in reverse: anything not Normal or Maximized becomes Minimized.
        /// </summary>
        internal static WindowState Convert(SWindowState windowState)
        {
            if (windowState == SWindowState.Normal) return WindowState.Normal;
            else if (windowState == SWindowState.Maximized) return WindowState.Maximized;
            else return WindowState.Minimized;
        }

        internal static SPoint Convert(WpfPoint pt)
        {
            return new SPoint(pt.X, pt.Y);
        }
    }
}
