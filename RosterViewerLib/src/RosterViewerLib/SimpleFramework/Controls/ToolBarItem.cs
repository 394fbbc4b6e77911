namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// An entry of a tool bar, a child of the bar it is made for; a hidden one takes no room.
	/// </summary>
	internal abstract class ToolBarItem : SimpleFrameworkElement
	{
		internal bool IsVisible = true;
		internal ColumnHorizontalAlignment HorizontalAlignment = ColumnHorizontalAlignment.Left;

		protected ToolBarItem(ToolBarBase toolBar)
		{
			toolBar.AddChild(this);
		}

		internal abstract double ItemWidth { get; }
	}
}
