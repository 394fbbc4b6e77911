using RosterViewerLib.SimpleFramework.Media.Effects;

namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// A drawing visual made by the current graphics interface, as the controls create and add
    /// them to their elements.
    /// </summary>
    public class SDrawingVisualWrapper
    {
        internal readonly SDrawingVisual Visual;

        public SDrawingVisualWrapper()
        {
            Visual = GraphicsInterface.Current.CreateDrawingVisual();
        }

        public STransform Transform
        {
            get => Visual.VisualTransform;
            set => Visual.VisualTransform = value;
        }

        public SEffect Effect
        {
            get => Visual.VisualEffect;
            set => Visual.VisualEffect = value;
        }

        public double Opacity
        {
            get => Visual.VisualOpacity;
            set => Visual.VisualOpacity = value;
        }

        public IDrawingContext RenderOpen()
        {
            return Visual.RenderOpen();
        }
    }
}
