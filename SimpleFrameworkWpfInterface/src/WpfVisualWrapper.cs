/*
 * Builds a WPF visual tree in which children are grouped into z-index layers. WpfVisualWrapper
 * maps framework visuals onto WpfVisual. Drawing visuals go into the layer given by their z-index,
 * and container visuals all go into one extra final layer. WpfVisual reports its children to WPF
 * by walking the layers in order. Lower layers therefore come first in the child order, and
 * containers come last of all.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using WpfVisualCollection = System.Windows.Media.VisualCollection;
using WpfVector = System.Windows.Vector;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Media;

namespace SimpleFrameworkWpfInterface
{
    /// <summary>
    /// Child visuals must be WpfDrawingVisualWrapper or WpfVisualWrapper instances, since both
    /// branches cast.
    /// </summary>
    internal class WpfVisualWrapper : SVisual
    {
        internal readonly WpfVisual WpfVisual;


        internal WpfVisualWrapper(int zIndexCount)
        {
            WpfVisual = new WpfVisual(zIndexCount);
        }

        public override SVector VisualOffset { get => WpfVisual.WpfVisualOffset; set => WpfVisual.WpfVisualOffset = value;  }
        public override STransform VisualTransform { get => WpfVisual.WpfVisualTransform; set => WpfVisual.WpfVisualTransform = value; }
        public override SGeometry VisualClip { set => WpfVisual.WpfVisualClip = value; }

        /// <summary>
        /// The 0 passed for containers does not matter, because WpfVisual.AddVisual puts any
        /// non-DrawingVisual into the last layer.
        /// </summary>
        public override void AddVisualChild(SVisual visual, int zIndex)
        {
            if (visual is SDrawingVisual)
                WpfVisual.AddVisual(((WpfDrawingVisualWrapper)visual).wpfDrawingVisual, zIndex);
            else
                WpfVisual.AddVisual(((WpfVisualWrapper)visual).WpfVisual, 0);
        }

        public override void RemoveVisualChild(SVisual visual, int zIndex)
        {
            if (visual is SDrawingVisual)
                WpfVisual.RemoveVisual(((WpfDrawingVisualWrapper)visual).wpfDrawingVisual, zIndex);
            else
                WpfVisual.RemoveVisual(((WpfVisualWrapper)visual).WpfVisual, 0);
        }

        public override void RemoveDrawingVisuals()
        {
            WpfVisual.RemoveDrawingVisuals();
        }
    }

    /// <summary>
    /// The collections are built with this visual as their parent, so adding to them attaches the
    /// children to this visual in WPF's tree.
    /// </summary>
    internal class WpfVisual : Visual
    {
        protected WpfVisualCollection[] childrenArray;
        private STransform? visualTransform;
        /// <summary>
        /// Equals zIndexCount. It indexes the container layer and is the exclusive upper bound of
        /// the drawing layers, so a valid drawing z-index runs from 0 to zIndexCount − 1.
        /// </summary>
        private int DrawingVisualsEndIndex;

        internal WpfVisual(int zIndexCount)
        {
            DrawingVisualsEndIndex = zIndexCount;
            childrenArray = new WpfVisualCollection[zIndexCount + 1];

            for(int i = 0; i < childrenArray.Length; i++)
            {
                childrenArray[i] = new(this);
            }
        }

        public SVector WpfVisualOffset
        {
            get => new(base.VisualOffset.X, base.VisualOffset.Y);
            set => base.VisualOffset = new WpfVector(value.X, value.Y);
        }

        internal STransform? WpfVisualTransform {
            get => visualTransform;
            set {
                visualTransform = value;
                base.VisualTransform = value == null ? null : ((IWpfTransform)value).WpfTransform;
            }
        }

        internal SGeometry? WpfVisualClip { set => base.VisualClip = value == null ? null : ((IWpfGeometry)value).WpfGeometry; }

        protected override int VisualChildrenCount
        {
            get
            {
                int count = 0;

                for(int i = 0; i < childrenArray.Length; i++)
                {
                    count += childrenArray[i].Count;
                }
                return count;
            }
        }

        /// <summary>
        /// Walks the layers, subtracting each layer's count until the index falls inside one. For
        /// example, with layer counts 2, 0, 3, index 4 becomes 2 and returns the third child of
        /// layer 2. An index past the total returns null.
        /// </summary>
        protected override Visual? GetVisualChild(int index)
        {
            int realIndex = index;

            for(int i = 0; i < childrenArray.Length; i++)
            {
                var childCollection = childrenArray[i];

                if(realIndex < childCollection.Count)
                    return childCollection[realIndex];
                else
                    realIndex -= childCollection.Count;
            }

            return null;
        }

        public void AddVisual(Visual visual, int zIndex)
        {
            if(visual is DrawingVisual)
                childrenArray[zIndex].Add(visual);
            else
                childrenArray[DrawingVisualsEndIndex].Add(visual);
        }

        public void RemoveVisual(Visual visual, int zIndex)
        {
            if (visual is DrawingVisual)
                childrenArray[zIndex].Remove(visual);
            else
                childrenArray[DrawingVisualsEndIndex].Remove(visual);
        }

        /// <summary>
        /// Clears only the drawing layers; container children in the last layer stay attached.
        /// </summary>
        public void RemoveDrawingVisuals()
        {
            for (int i = 0; i < DrawingVisualsEndIndex; i++)
                childrenArray[i].Clear();
        }
    }
}
