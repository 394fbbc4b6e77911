/*
 * Event data holding the previously and newly selected items.
 */
using System;

namespace RosterViewerLib.SimpleFramework.Controls;
internal class SimpleSelectionChangedEventArgs : EventArgs
{
	internal object OldItem;
	internal object NewItem;
}
