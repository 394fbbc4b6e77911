/*
 * Declares two internal interfaces that let an object hand out its underlying WPF Geometry or
 * Transform instance.
 */
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Input;
using System.Windows;
using SMedia = RosterViewerLib.SimpleFramework.Media;
using WMedia = System.Windows.Media;

namespace SimpleFrameworkWpfInterface
{
    interface IWpfGeometry
    {
        WMedia.Geometry WpfGeometry { get; }
    }

    interface IWpfTransform
    {
        WMedia.Transform WpfTransform { get; }
    }
}
