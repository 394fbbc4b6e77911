using SimpleFramework;
using SimpleFramework.Drawing;
using SimpleFramework.Input;
using System.Windows;
using SMedia = SimpleFramework.Media;
using WMedia = System.Windows.Media;

namespace SimpleFrameworkWpfInterface
{
    /// <summary>
    /// Lets drawing types hand their underlying WPF geometry to WPF rendering.
    /// </summary>
    interface IWpfGeometry
    {
        WMedia.Geometry WpfGeometry { get; }
    }

    interface IWpfTransform
    {
        WMedia.Transform WpfTransform { get; }
    }
}
