using System;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// One table cell: what kind of content it holds, the content object, its spans and whether a
	/// span from a cell to the left or above covers it.
	/// </summary>
	internal class CellContent
	{
		internal enum ContentType
		{
			Text,
			ClickableText,
			Image,
			DynamicImage,
			Header,
		}

		[Flags]
		internal enum SpannedState
		{
			NotSpanned = 0,
			FromLeft = 1,
			FromAbove = 2,
		}

		internal static readonly CellContent EmptyNotSpanned = new CellContent(ContentType.Text, null);

		internal static readonly CellContent LeftSpannedEmpty = new CellContent(ContentType.Text, null) { Spanned = SpannedState.FromLeft };

		internal readonly ContentType CellContentType;
		internal readonly object Object;
		internal int colspan = 1;
		internal int rowspan = 1;
		internal SpannedState Spanned = SpannedState.NotSpanned;
		internal ColumnHorizontalAlignment HorizontalAlignment = ColumnHorizontalAlignment.Left;

		internal CellContent(ContentType contentType, object content)
		{
			this.CellContentType = contentType;
			this.Object = content;
		}

		public override string ToString()
		{
			return Object == null ? string.Empty : Object.ToString();
		}
	}
}
