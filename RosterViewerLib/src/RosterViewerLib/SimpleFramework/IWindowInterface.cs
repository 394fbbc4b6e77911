/*
 * Defines window states and the host-window contract the framework relies on. It covers closing
 * and loaded events, cursor, drag thresholds, position, size and state, title, clipboard access,
 * closing, file dialogs, and opening URLs.
 */
using System;

namespace RosterViewerLib.SimpleFramework
{
    public enum SWindowState
    {
        Normal,
        Minimized,
        Maximized
    }

    public interface IWindowInterface
    {
        event System.ComponentModel.CancelEventHandler Closing;
        event EventHandler Loaded;

        /// <summary>
        /// Write-only; the interface offers no way to read the cursor back.
        /// </summary>
        Input.SCursorType Cursor { set; }

        double MinimumHorizontalDragDistance { get; }
        double MinimumVerticalDragDistance { get; }
        double WindowTop { get; set; }
        double WindowLeft { get; set; }
        double WindowWidth { get; }
        double WindowHeight { get; }
        void SetWindowSize(double width, double height);
        SWindowState WindowState { get; set; }

        string Title { get; set; }

        ClipboardDataObject ClipboardGetDataObject();
        void ClipboardSetDataObject(object data, bool copy);

        void Close();
        IFileDialog CreateOpenFileDialog();
        IFileDialog CreateSaveFileDialog();

        void OpenUrl(string url);
    }
}
