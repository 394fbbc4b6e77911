using System.Collections.Generic;

namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// A node of the visual tree: an offset, a transform and a clip, and child visuals on z
    /// layers. The graphics interface's visuals override these to drive the real surface; this
    /// base keeps the values and children itself.
    /// </summary>
    public abstract class SVisual
    {
        private readonly List<(SVisual Visual, int ZIndex)> children = new List<(SVisual, int)>();
        private SGeometry visualClip;

        public virtual SVector VisualOffset { get; set; }
        public virtual STransform VisualTransform { get; set; }
        public virtual SGeometry VisualClip { set => visualClip = value; }

        /// <summary>
        /// Asks the surface to place the visual's origin on whole device pixels.
        /// </summary>
        public virtual bool SnapOriginToPixels { get; set; }

        public virtual void AddVisualChild(SVisual visual, int zIndex)
        {
            children.Add((visual, zIndex));
        }

        public virtual void RemoveVisualChild(SVisual visual, int zIndex)
        {
            children.Remove((visual, zIndex));
        }

        /// <summary>
        /// Removes the drawing visuals and keeps nested container visuals.
        /// </summary>
        public virtual void RemoveDrawingVisuals()
        {
            children.RemoveAll(child => child.Visual is SDrawingVisual);
        }
    }
}
