using System;
using RosterViewerLib.SimpleFramework.Input;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// Link text in a table cell; a click on it raises Click with the link as sender.
	/// </summary>
	internal class TableHyperlink : IClickable
	{
		private readonly string text;
		internal readonly string Uri;

		internal event EventHandler<SimpleRoutedEventArgs> Click;

		internal TableHyperlink(string text, string uri)
		{
			this.text = text;
			this.Uri = uri;
		}

		public void OnClick(SimpleRoutedEventArgs args)
		{
			Click?.Invoke(this, args);
		}

		public override string ToString()
		{
			return this.text;
		}
	}
}
