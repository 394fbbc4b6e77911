namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// The root element, filling the host window's canvas. The last one made is Current.
    /// </summary>
    public class MainSimpleWindow : WindowFrameworkElement
    {
        public static MainSimpleWindow Current { get; private set; }

        public MainSimpleWindow()
        {
            Current = this;
        }

        public override SSize WindowSize
        {
            get => new SSize(WindowInterface.Current.WindowWidth, WindowInterface.Current.WindowHeight);
            set => WindowInterface.Current.SetWindowSize(value.Width, value.Height);
        }

        public string Title
        {
            get => WindowInterface.Current.Title;
            set => WindowInterface.Current.Title = value;
        }
    }
}
