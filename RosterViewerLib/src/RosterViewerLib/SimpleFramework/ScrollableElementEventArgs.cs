using RosterViewerLib.SimpleFramework.Input;

namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// A request to scroll an element's viewport by Delta along one axis. Handlers set Handled
    /// once they have done the scrolling.
    /// </summary>
    public class ScrollableElementEventArgs : SimpleRoutedEventArgs
    {
        public ScrollableElementEventType ScrollEventType { get; set; }
        public double Delta { get; set; }
    }
}
