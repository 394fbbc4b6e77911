using RosterViewerLib.SimpleFramework.Input;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A click on a menu item; rowIndex is the item's row in the menu it was shown in.
	/// </summary>
	internal class MenuItemClickedEventArgs : SimpleRoutedEventArgs
	{
		internal int rowIndex;
	}
}
