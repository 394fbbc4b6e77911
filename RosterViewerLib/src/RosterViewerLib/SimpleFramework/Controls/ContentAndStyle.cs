namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A cell's content with the style it is drawn in; a null style keeps the table's default.
	/// </summary>
	internal class ContentAndStyle
	{
		internal readonly CellContent Content;
		internal readonly CellStyle Style;

		internal ContentAndStyle(string text)
			: this(text, null)
		{
		}

		internal ContentAndStyle(string text, CellStyle style)
			: this(new CellContent(CellContent.ContentType.Text, text), style)
		{
		}

		internal ContentAndStyle(CellContent content, CellStyle style)
		{
			this.Content = content;
			this.Style = style;
		}

		/// <summary>
		/// The content's text, which a sort compares.
		/// </summary>
		public override string ToString()
		{
			return this.Content.ToString();
		}
	}
}
