/*
 * A menu item labelled "Unassign all" that, when clicked, calls ClearDragState on the ActionQueue
 * it was built with.
 */
using App.Solver.Dialogs;
using RosterViewerLib.SimpleFramework.Controls;
using System;

namespace RosterViewerLib.SimpleFramework.Controls
{
	internal class ClearRosterMenuItem : SimpleMenuItem
	{
		private ActionQueue rosterTable;

		internal ClearRosterMenuItem(ActionQueue rosterPanel)
		{
			rosterTable = rosterPanel;
			Header = "Unassign all";
			Click += new EventHandler<MenuItemClickedEventArgs>(MenuItem_Click);
			// Ctrl+DEL is only set as display text here; this class binds no key to it.
			InputGestureText = "Ctrl+DEL";
		}

		private void MenuItem_Click(object sender, MenuItemClickedEventArgs e)
		{
			rosterTable.ClearDragState();
		}
	}
}
