namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// An entry of a tool bar, made for the bar it is added to; a hidden one takes no room.
	/// </summary>
	internal abstract class ToolBarItem : SimpleFrameworkElement
	{
		internal bool IsVisible = true;
		internal ColumnHorizontalAlignment HorizontalAlignment = ColumnHorizontalAlignment.Left;

		protected ToolBarItem(ToolBarBase toolBar)
		{
		}

		internal abstract double ItemWidth { get; }
	}
}
