/*
 * Kinds of popup menu: context menu, file menu, or combo box list.
 */
namespace RosterViewerLib.SimpleFramework.Controls
{
    internal enum MenuType
    {
        ContextMenu,
        FileMenu,
        ComboBox,
    }
}
