/*
 * A menu item labelled "Unfreeze" that, when clicked, calls RedrawVisuals on the ActionQueue it
 * was given at construction.
 */
using App.Solver.Dialogs;
using RosterViewerLib.SimpleFramework.Controls;
using System;

namespace RosterViewerLib.SimpleFramework.Controls
{
	internal class UnfreezeMenuItem : SimpleMenuItem
	{
		private ActionQueue rosterTable;

		internal UnfreezeMenuItem(ActionQueue rosterPanel)
		{
			rosterTable = rosterPanel;
			Header = "Unfreeze";
			Click += new EventHandler<MenuItemClickedEventArgs>(MenuItem_Click);
		}

		private void MenuItem_Click(object sender, MenuItemClickedEventArgs e)
		{
			rosterTable.RedrawVisuals();
		}
	}
}
