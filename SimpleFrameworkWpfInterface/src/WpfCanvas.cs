/*
 * Hosts at most one WPF visual as this element's visual child. The Child setter detaches the old
 * visual before attaching the new one, and the count and indexer report that single child to WPF's
 * layout and rendering.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SimpleFrameworkWpfInterface
{
    public class WpfCanvas : FrameworkElement
    {
        private Visual? child;

        public WpfCanvas()
        {
            AllowDrop = true;
            FocusVisualStyle = null;
        }

        public Visual? Child
        {
            get => child;
            set
            {
                if (child == value) return;
                RemoveVisualChild(child);
                child = value;
                AddVisualChild(child);
            }
        }

        protected override int VisualChildrenCount => child == null ? 0 : 1;

        protected override Visual GetVisualChild(int index)
        {
            if (child == null)
                throw new ArgumentOutOfRangeException();
            return child;
        }
    }
}
