using RosterViewerLib.SimpleFramework.Controls;

namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// Keeps the one selection box shown at a time: showing a new box removes the old one first.
    /// </summary>
    internal class SelectionBoxManager
    {
        internal static SelectionBoxManager Current { get; } = new SelectionBoxManager();

        internal SelectionBoxBase Box { get; private set; }

        internal bool IsVisible => Box != null;

        internal void ShowSelectionBox(SelectionBoxBase box)
        {
            RemoveSelectionBox();
            if (box.AddToParent())
                Box = box;
        }

        internal void RemoveSelectionBox()
        {
            if (Box != null)
            {
                Box.RemoveFromParent();
                Box = null;
            }
        }
    }
}
