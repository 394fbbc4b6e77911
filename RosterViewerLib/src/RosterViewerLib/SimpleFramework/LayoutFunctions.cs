/*
 * Computes where a child sits inside a container and how large it is, from its margin, its
 * alignment and its requested size. The horizontal and vertical axes are worked out separately
 * with the same four-case scheme. The size is clamped so it is never negative.
 */
using System;

namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// 提供布局计算和调整的静态方法。
    /// </summary>
    internal class LayoutFunctions
    {
        /// <summary>
        /// 按控制项的对齐方式和边距调整尺寸和位置。
        /// </summary>
        /// <param name="margin">边距。</param>
        /// <param name="horizontalAlignment">水平对齐方式。</param>
        /// <param name="width">宽度。</param>
        /// <param name="containerWidth">容器宽度。</param>
        /// <param name="verticalAlignment">垂直对齐方式。</param>
        /// <param name="height">高度。</param>
        /// <param name="containerHeight">容器高度。</param>
        /// <returns>返回控制项的实际位置和大小。</returns>
        internal static (SVector Offset, SSize Size) CalculateOffsetAndSize(SimpleThickness margin, SimpleHorizontalAlignment horizontalAlignment, double width, double containerWidth, SimpleVerticalAlignment verticalAlignment, double height, double containerHeight)
        {
            // If the alignment matches none of the four cases, the offset and size both stay 0.
            double ox = 0, sw = 0;
            if (horizontalAlignment == SimpleHorizontalAlignment.Left)
            {
                ox = margin.Left;
                sw = width;
            }
            else if (horizontalAlignment == SimpleHorizontalAlignment.Center)
            {
                // Center ignores margins. For example, a container of 100 and a width of 40 give
                // an offset of 30.
                ox = (containerWidth - width) / 2;
                sw = width;
            }
            else if (horizontalAlignment == SimpleHorizontalAlignment.Right)
            {
                // The right edge sits margin.Right in from the container edge. For example, 100 −
                // (10 + 40) gives an offset of 50; margin.Left is unused.
                ox = containerWidth - (margin.Right + width);
                sw = width;
            }
            else if (horizontalAlignment == SimpleHorizontalAlignment.Stretch)
            {
                ox = margin.Left;
                // Stretch discards the requested width. For example, a container of 100 with
                // margins of 10 and 20 gives width 70 at offset 10.
                sw = containerWidth - (margin.Left + margin.Right);
            }

            // Top, Bottom and Stretch mirror Left, Right and Stretch, using the Top and Bottom
            // margins.
            double oy = 0, sh = 0;
            if (verticalAlignment == SimpleVerticalAlignment.Top)
            {
                oy = margin.Top;
                sh = height;
            }
            else if (verticalAlignment == SimpleVerticalAlignment.Center)
            {
                oy = (containerHeight - height) / 2;
                sh = height;
            }
            else if (verticalAlignment == SimpleVerticalAlignment.Bottom)
            {
                oy = containerHeight - (margin.Bottom + height);
                sh = height;
            }
            else if (verticalAlignment == SimpleVerticalAlignment.Stretch)
            {
                oy = margin.Top;
                sh = containerHeight - (margin.Top + margin.Bottom);
            }

            // Only sizes are clamped, so oversized margins give a zero size. Offsets may still be
            // negative, for example when centering a child wider than its container.
            return (new SVector(ox, oy), new SSize(Math.Max(0, sw), Math.Max(0, sh)));
        }
    }
}
