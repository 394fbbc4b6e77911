using System;

namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// Rectangle rules for dragging a selection box: its sides, whether the mouse is on it, which
    /// edge a drag resizes and the rectangle a resize drag gives.
    /// </summary>
    internal static class DragFunctions
    {
        /// <summary>
        /// How near (in units) to a side the mouse must be to grab it.
        /// </summary>
        internal const double EdgeTolerance = 4;

        /// <summary>
        /// The span of the two points in Y, then in X. Most callers read the items by position; the
        /// names are those of the one caller that reads them by name, ActionQueue, whose transposed
        /// layout calls the Y span left and right.
        /// </summary>
        internal static (double Left, double Right, double Top, double Bottom) GetRectSides(SPoint point1, SPoint point2)
        {
            return (Math.Min(point1.Y, point2.Y), Math.Max(point1.Y, point2.Y), Math.Min(point1.X, point2.X), Math.Max(point1.X, point2.X));
        }

        /// <summary>
        /// True inside the rectangle or within the grab tolerance of its sides.
        /// </summary>
        internal static bool IsOnRectangle(SRect rect, SPoint point)
        {
            return point.X >= rect.Left - EdgeTolerance && point.X <= rect.Right + EdgeTolerance
                && point.Y >= rect.Top - EdgeTolerance && point.Y <= rect.Bottom + EdgeTolerance;
        }

        /// <summary>
        /// The side or corner within the grab tolerance of the point; None inside or far away.
        /// </summary>
        internal static RectEdge GetRectangleResizeEdge(SRect rect, SPoint point)
        {
            if (!IsOnRectangle(rect, point))
                return RectEdge.None;
            bool left = Math.Abs(point.X - rect.Left) <= EdgeTolerance;
            bool right = !left && Math.Abs(point.X - rect.Right) <= EdgeTolerance;
            bool top = Math.Abs(point.Y - rect.Top) <= EdgeTolerance;
            bool bottom = !top && Math.Abs(point.Y - rect.Bottom) <= EdgeTolerance;
            if (top)
                return left ? RectEdge.TopLeft : right ? RectEdge.TopRight : RectEdge.Top;
            if (bottom)
                return left ? RectEdge.BottomLeft : right ? RectEdge.BottomRight : RectEdge.Bottom;
            return left ? RectEdge.Left : right ? RectEdge.Right : RectEdge.None;
        }

        /// <summary>
        /// Moves the dragged sides to the mouse. A side dragged past the opposite side flips the
        /// rectangle, and the returned edge is the one the mouse now holds.
        /// </summary>
        internal static (SRect Rect, RectEdge Edge) RectDragResize(SPoint mouse, SRect rect, RectEdge edge)
        {
            double left = rect.Left, top = rect.Top, right = rect.Right, bottom = rect.Bottom;
            bool dragLeft = edge == RectEdge.Left || edge == RectEdge.TopLeft || edge == RectEdge.BottomLeft;
            bool dragRight = edge == RectEdge.Right || edge == RectEdge.TopRight || edge == RectEdge.BottomRight;
            bool dragTop = edge == RectEdge.Top || edge == RectEdge.TopLeft || edge == RectEdge.TopRight;
            bool dragBottom = edge == RectEdge.Bottom || edge == RectEdge.BottomLeft || edge == RectEdge.BottomRight;

            if (dragLeft)
            {
                left = mouse.X;
                if (left > right)
                {
                    (left, right) = (right, left);
                    (dragLeft, dragRight) = (false, true);
                }
            }
            else if (dragRight)
            {
                right = mouse.X;
                if (right < left)
                {
                    (left, right) = (right, left);
                    (dragLeft, dragRight) = (true, false);
                }
            }
            if (dragTop)
            {
                top = mouse.Y;
                if (top > bottom)
                {
                    (top, bottom) = (bottom, top);
                    (dragTop, dragBottom) = (false, true);
                }
            }
            else if (dragBottom)
            {
                bottom = mouse.Y;
                if (bottom < top)
                {
                    (top, bottom) = (bottom, top);
                    (dragTop, dragBottom) = (true, false);
                }
            }

            RectEdge newEdge = edge;
            if (dragTop)
                newEdge = dragLeft ? RectEdge.TopLeft : dragRight ? RectEdge.TopRight : RectEdge.Top;
            else if (dragBottom)
                newEdge = dragLeft ? RectEdge.BottomLeft : dragRight ? RectEdge.BottomRight : RectEdge.Bottom;
            else if (dragLeft)
                newEdge = RectEdge.Left;
            else if (dragRight)
                newEdge = RectEdge.Right;
            return (new SRect(left, top, right - left, bottom - top), newEdge);
        }
    }
}
