/*
 * Starts the desktop app: a WPF window gets a canvas as its content, and the framework's graphics,
 * window and input interfaces are pointed at WPF implementations over that window and canvas. Then
 * the settings load, the theme is chosen and the main roster window is shown. Each resize redraws
 * the main window from the origin over the whole new size and renders.
 */
using System;
using System.Windows;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Media;
using SimpleFrameworkWpfInterface;

namespace RosterViewer
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application app = new Application();
            Window window = new Window();
            WpfCanvas canvas = new WpfCanvas();
            window.Content = canvas;
            FrameworkInterfaces.GraphicsInterface = new WpfGraphicsInterface(window, canvas);
            FrameworkInterfaces.WindowInterface = new WpfWindowInterface(window);
            FrameworkInterfaces.InputInterface = new WpfInputInterface(window, canvas);
            RosterViewerWindow.Settings = RosterViewerWindow.LoadSettings(RosterViewerWindow.AppDataDir());
            // The theme reads the dark-background setting, so the settings must load first.
            Theme.Current = new DefaultTheme(RosterViewerWindow.Settings.DarkBackground);
            RosterViewerWindow main = new RosterViewerWindow();
            GraphicsInterface.Current.AddMainWindowToCanvas(main);
            GraphicsInterface.Current.SizeChanged += (sender, e) =>
            {
                main.Redraw(new SPoint(0, 0), new SSize(e.NewWidth, e.NewHeight));
                SimpleGraphicsManager.Current.Render();
            };
            app.Run(window);
        }
    }
}
