using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// Brings what the elements drew to the screen.
    /// </summary>
    public class SimpleGraphicsManager
    {
        public static SimpleGraphicsManager Current { get; } = new SimpleGraphicsManager();

        /// <summary>
        /// Asks the graphics interface to show the main window's current visuals.
        /// </summary>
        public void Render()
        {
            if (MainSimpleWindow.Current != null)
                GraphicsInterface.Current.Invalidate(MainSimpleWindow.Current);
        }
    }
}
