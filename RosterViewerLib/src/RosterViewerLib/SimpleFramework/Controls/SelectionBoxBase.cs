/*
 * Abstract contract for a selection box that attaches to and detaches from a parent element.
 */
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls;
internal abstract class SelectionBoxBase
{
	internal abstract bool AddToParent();
	internal abstract bool RemoveFromParent();
	internal abstract SimpleFrameworkElement Parent { get; }
}
