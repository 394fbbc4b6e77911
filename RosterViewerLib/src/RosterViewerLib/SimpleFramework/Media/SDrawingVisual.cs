using RosterViewerLib.SimpleFramework.Media.Effects;

namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// A visual holding drawn content, rendered through the context RenderOpen returns.
    /// </summary>
    public abstract class SDrawingVisual : SVisual
    {
        public virtual SEffect VisualEffect { get; set; }
        public virtual double VisualOpacity { get; set; } = 1;

        public abstract IDrawingContext RenderOpen();
    }
}
