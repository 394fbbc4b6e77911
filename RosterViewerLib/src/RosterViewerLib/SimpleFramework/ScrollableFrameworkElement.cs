using System;

namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// An element whose content is larger than what it shows: the viewport is the window onto the
    /// content, in content coordinates. A Scroll event asks for the viewport to move; OnScroll
    /// handles it first, then the other handlers (such as a scroll viewer) that see Handled.
    /// </summary>
    public abstract class ScrollableFrameworkElement : SimpleFrameworkElement
    {
        public event EventHandler<ScrollableElementEventArgs> Scroll;

        protected ScrollableFrameworkElement()
            : this(1)
        {
        }

        protected ScrollableFrameworkElement(int zIndexCount)
            : base(zIndexCount)
        {
            Scroll += OnScroll;
        }

        public abstract double ContentWidth { get; }
        public abstract double ContentHeight { get; }
        public abstract SSize ViewportSize { get; set; }
        public abstract double ViewportWidth { get; }
        public abstract double ViewportHeight { get; }
        public abstract double ViewportLeft { get; set; }
        public abstract double ViewportTop { get; set; }
        public virtual SPoint ViewportPosition => new SPoint(ViewportLeft, ViewportTop);

        protected virtual void OnScroll(object sender, ScrollableElementEventArgs e) { }

        internal void RaiseScroll(ScrollableElementEventArgs e) => Scroll?.Invoke(this, e);

        /// <summary>
        /// Asks for the scrolls that bring a content point into the viewport and returns how far
        /// the viewport moved. Unless ensureIsVisible is set, the viewport stays within the content.
        /// </summary>
        protected Delta2D ScrollTowardsPoint(SPoint point, bool ensureIsVisible)
        {
            double left = ViewportLeft;
            double top = ViewportTop;
            double dx = DistanceOutside(point.X, left, ViewportWidth, ContentWidth, ensureIsVisible);
            double dy = DistanceOutside(point.Y, top, ViewportHeight, ContentHeight, ensureIsVisible);
            if (dx != 0)
                RaiseScroll(new ScrollableElementEventArgs { ScrollEventType = ScrollableElementEventType.Horizontal, Delta = dx });
            if (dy != 0)
                RaiseScroll(new ScrollableElementEventArgs { ScrollEventType = ScrollableElementEventType.Vertical, Delta = dy });
            return new Delta2D(ViewportLeft - left, ViewportTop - top);
        }

        private static double DistanceOutside(double value, double start, double length, double contentLength, bool ensureIsVisible)
        {
            double delta = 0;
            if (value < start)
                delta = value - start;
            else if (value > start + length)
                delta = value - (start + length);
            if (!ensureIsVisible)
                delta = Math.Max(-start, Math.Min(delta, Math.Max(0, contentLength - length - start)));
            return delta;
        }
    }
}
