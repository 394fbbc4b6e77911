using System;
using System.Collections.Generic;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// One row of a menu: header text, shortcut text, an optional icon, and sub-items that open in a
	/// menu of their own. A disabled item is shown greyed and cannot be clicked; a hidden one is not
	/// shown.
	/// </summary>
	internal class SimpleMenuItem
	{
		internal string Header;
		internal string InputGestureText;
		internal bool IsEnabled = true;
		internal bool IsVisible = true;
		internal List<SimpleMenuItem> Items = new List<SimpleMenuItem>();

		internal event EventHandler<MenuItemClickedEventArgs> Click;

		internal virtual IDynamicTableImage IconImageRenderer { get; set; }

		internal void OnClick(int rowIndex)
		{
			Click?.Invoke(this, new MenuItemClickedEventArgs { rowIndex = rowIndex });
		}
	}
}
