using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;

namespace XmlHtmlFormatter
{
	internal class XmlFormatter
	{
		#region Private Static Constants

		// Array of chars that need replacing.
		private static readonly char[] charsToReplace = new char[] {'<', '>', '"', '&' };
		// Array of replacement pairs.  Each char to replace should be followed its replacement.
		private static readonly string[] charsToReplaceWith = new string[] {"<", "&lt;", ">", "&gt;", @"""", "&quot;", "&", "&amp;" };

		#endregion Private Static Constants

        #region Internal Static Methods

        /// <summary>
		/// Replaces all chars defined in charsToReplace with their 
		/// character entities.
		/// </summary>
		/// <param name="outerXmlString">String of xml.</param>
		/// <returns>Xml string with all chars replaced.</returns>
		internal static string EscapeXml(string outerXmlString)
		{
			return EscapeXml(outerXmlString, 
				XmlFormatter.charsToReplace,XmlFormatter.charsToReplaceWith);
		}


		/// <summary>
		/// Replaces all chars defined in charsToReplace with their 
		/// character entities.
		/// </summary>
		/// <param name="outerXmlString">String to convert.</param>
		/// <param name="chars">Chars to search for.</param>
		/// <param name="charEntities">Chars to replace with.</param>
		/// <returns>Xml string with all chars replaced.</returns>
		private static string EscapeXml(string outerXmlString, 
			char[] chars, string[] charEntities)
		{
			if (outerXmlString == null)
				return null;

			// The builder is created only when the first special character is found. Input without
			// any returns the same string instance unchanged.
			StringBuilder strBuilder = null;

			int len = outerXmlString.Length;
			int start=0;

			while(true)
			{
				int j = 
					outerXmlString.IndexOfAny(chars,start);
				// When no further match is found, the tail after the last replaced character is
				// appended, or the input is returned untouched if nothing was replaced.
				if (j == -1) // not found
				{
					if (strBuilder == null) // nothing in sb
						return outerXmlString;
					else
					{
						strBuilder.Append(outerXmlString, start, len-start);
						return strBuilder.ToString();
					}
				}

				if (strBuilder == null)
					strBuilder = new StringBuilder();
				strBuilder.Append(outerXmlString, start, j-start);

				strBuilder.Append(ReplaceCharWithCharEntity(outerXmlString[j],charEntities));

				// Scanning resumes after the replaced character, so each character is examined
				// once.
				start = j+1;
			}
		}

		private static string ReplaceCharWithCharEntity(char c, string [] charEntities)
		{
			int count = charEntities.Length;
			// The array holds pairs: each even index is the character and the odd index after it
			// is its entity. Only the first character of each key is compared.
			for (int i=0; i < count; i+=2)
			{
				if (charEntities[i][0] == c)
					return charEntities[i+1];
			}
			// A character without an entry is returned as itself.
			return c.ToString();
		}

		/// <summary>
		/// Format an Xml fragment using the given indent string.
		/// </summary>
		/// <param name="outerXmlString">The Xml string to format.</param>
		/// <param name="indentString">The string to indent each level with.</param>
		/// <returns>Formatted Xml string.</returns>
		internal static string FormatFragment(string outerXmlString, string indentString) 
		{
			return FormatWithIndent(outerXmlString, 
				ConformanceLevel.Fragment, indentString); 
		}

		/// <summary>
		/// Format raw Xml Text for pretty display.
		/// </summary>
		/// <remarks>
		/// A simple reader takes each node in turn and colorizes and stores
		/// it in the StringBuilder object.
		/// </remarks>
		/// <param name="outerXmlString">A raw Xml string.</param>
		/// <returns>Formatted Xml string.</returns>
		/// 
		internal static string HighlightXmlFragment(string outerXmlString)
		{
			StringBuilder strBuilder = new StringBuilder();
			try
			{
				// Create an XmlReader
				XmlReaderSettings settings = new XmlReaderSettings();
				// Fragment conformance accepts several top-level nodes. Whitespace is kept so the
				// source layout survives in the highlighted output.
				settings.ConformanceLevel = ConformanceLevel.Fragment;
				settings.IgnoreWhitespace = false;
				settings.IgnoreComments = false;
				XmlReader reader = XmlReader.Create(new StringReader(outerXmlString),settings);

				while(reader.Read())
				{
					switch(reader.NodeType)
					{
						case XmlNodeType.Whitespace:		// WhiteSpace
							strBuilder.Append(reader.Value.ToString());
							break;
						case XmlNodeType.Comment:			// Comment
							strBuilder.Append("<span class=\"startcom\">&lt;!--</span><span class=\"com\">" + 
								EscapeXml(reader.Value.ToString()) + 
								"</span><span class=\"endcom\">--&gt;</span>");
							break;
						case XmlNodeType.Text:				// Text
							strBuilder.Append("<span class=\"txt\">" + 
								EscapeXml(reader.Value.ToString()) + 
								"</span>");
							break;
						case XmlNodeType.Element:			// Element Tag
							strBuilder.Append("<span class=\"lt\">&lt;</span><span class=\"elmntNme\">" + 
								reader.Name + "</span>");
							if(reader.HasAttributes) 
							{
								while (reader.MoveToNextAttribute())	// Display attributes
								{
									strBuilder.Append(" <span class=\"attrNme\">" +
										reader.Name + 
										"</span><span class=\"eq\">=</span><span class=\"quot\">&quot;</span><span class=\"attrVal\">" + 
										EscapeXml(reader.Value) + 
										"</span><span class=\"quot\">&quot;</span>");
								}
								// This moves back from the last attribute, so that IsEmptyElement
								// and the following code refer to the element itself.
								reader.MoveToElement();
							}
							if (reader.IsEmptyElement)
							{
								strBuilder.Append("<span class=\"gt\">/&gt;</span>");
							}
							else
							{
								strBuilder.Append("<span class=\"gt\">&gt;</span>");
							}
							break;
						case XmlNodeType.EndElement:		// End Element Tag
							strBuilder.Append("<span class=\"lt\">&lt;/</span><span class=\"elmntNme\">" + 
								reader.Name + "</span><span class=\"gt\">&gt;</span>");
							break;
					}
				}					
			}
			catch (OutOfMemoryException )
			{
				return "XML document too large to format.";
			}
			catch ( Exception ex)
			{
				// Any read error is returned in place of the markup, so success and failure are
				// both plain strings.
				return ex.Message;
			}


			// Display formatted Xml
			return strBuilder.ToString();
		}

		/// <summary>
		/// Format raw Xml Text for pretty display.
		/// </summary>
		/// <remarks>
		/// A simple reader takes each node in turn and colorizes and stores
		/// it in the StringBuilder object.
		/// </remarks>
		/// <param name="outerXmlString">A raw Xml string.</param>
		/// <param name="generateCollapsableWebpage">True if a webpage is to be generated with collapseble nodes.</param>
		/// <returns>Formatted Xml string.</returns>
		/// 
		internal static string FormatXmlPreview(string outerXmlString, bool generateCollapsableWebpage)
		{
			// Sort out webpage header and style.
			StringBuilder strBuilder;
			if (generateCollapsableWebpage)
				strBuilder = new StringBuilder("<html><head><title>Xml preview</title><style type=\"text/css\">" + 
							".xmlExampleXML {" +
							" margin:0px; " + 
							" padding:0px; " +
							" } " +
							" .startcom {" +
							" color: blue;" +
							" } " +
							".com {" +
							" color: green;" +
							" } " +
							".endcom {" +
							" color: blue;" +
							" } " +
							".xmlDec {" +
							" color: blue;" +
							" } " +
							".txt {" +
							" font-weight: bold;" +
							" } " +
							".lt {" +
							" color: blue;" +
							" } " +
							".gt {" +
							" color: blue;" +
							" } " +
							".elmntNme {" +
							" color: #A00000;" +
							" } " +
							".attrNme {" +
							" color: red;" +
							" } " +
							".eq {" +
							" color: blue;" +
							" } " +
							".quot {" +
							" color: blue;" +
							" } " +
							".attrVal {" +
							" font-weight: bold;" +
							" } " +
							"a.showHide:link, a.showHide:visited, a.showHide:active {" +
							"  color: #0000FF; " + 
							"  text-decoration : none; " +
							" font-size: x-small;" +
							" } " +
							"a.showHide:hover {" +
							"   font-size: x-small; " +
							" color: #FF0000; " +
							" text-decoration : none; " +
							" } " +
							"</style>" + Environment.NewLine +
							"<script language=\"JavaScript\"><!--" + Environment.NewLine +
							"function hide(tagid) {" + Environment.NewLine +
							"   hideElement(\"hide_\"+tagid);" + Environment.NewLine +
							"   showElement(\"show_\"+tagid);" + Environment.NewLine +
							"   hideElement(tagid);" + Environment.NewLine +
							"}" + Environment.NewLine +
							"function show(tagid){" + Environment.NewLine +
							"   hideElement(\"show_\"+tagid);" + Environment.NewLine +
							"   showElement(\"hide_\"+tagid);" + Environment.NewLine +
							"   showElement(tagid);" + Environment.NewLine +
							"}" + Environment.NewLine +
							"function hideElement(elementId) {" + Environment.NewLine +
							"   var element;" + Environment.NewLine + 
							"   if (document.all)" + Environment.NewLine +
							"       element = document.all[elementId];" + Environment.NewLine +
							"   else if (document.getElementById)" + Environment.NewLine +
							"      element = document.getElementById(elementId);" + Environment.NewLine +
							"   if (element && element.style)" + Environment.NewLine +
							"       element.style.display = 'none';" + Environment.NewLine +
							"}" + Environment.NewLine +
							"function showElement(elementId) {" + Environment.NewLine +
							"   var element;" + Environment.NewLine +
							"   if (document.all)" + Environment.NewLine +
							"       element = document.all[elementId];" + Environment.NewLine +
							"   else if (document.getElementById)" + Environment.NewLine +
							"       element = document.getElementById(elementId);" + Environment.NewLine +
							"   if (element && element.style)" + Environment.NewLine +
							"       element.style.display = '';" + Environment.NewLine +
							"}" + Environment.NewLine +
							"//-->" + Environment.NewLine +
							"</script>" + Environment.NewLine +
							"</head><body style=\"margin-top: 0px; " +
							"margin-left: 0px; margin-right:0px; font-size: 80%; background-color: " +
							"#FFFFFF; border:1px solid #EEEEEE; border-color:#DDDDDD;  border-width:1px 1px 1px 5px;  padding:10px;  font-weight: normal;\"> " + Environment.NewLine +
							"<pre class=\"xmlExampleXML\">" + Environment.NewLine); 
			else
				strBuilder = new StringBuilder("<html><head><title>Xml preview</title><style type=\"text/css\">" + 
							".xmlExampleXML {" +
							" margin:0px; " + 
							" padding:0px; " +
							" } " +
							" </style>" + Environment.NewLine +
							"</head><body style=\"margin-top: 0px; " +
							"margin-left: 0px; margin-right:0px; font-size: 80%; background-color: " +
							"#FFFFFF; border:1px solid #EEEEEE; border-color:#DDDDDD;  border-width:1px 1px 1px 5px;  padding:10px;  font-weight: normal;\"> " + Environment.NewLine +
							"<pre class=\"xmlExampleXML\">" + Environment.NewLine); 

			int level=0;								// intital level
			int collapseCount = 1;
			// Starting from XmlDeclaration makes sure the first node never triggers the newline or
			// span opening, which only follows an element start.
			XmlNodeType prevNodeType = XmlNodeType.XmlDeclaration;
			bool wasEmpty=false;
			// There is one buffer per depth. A child is built in store[level], then appended whole
			// to store[level-1] when it closes, so after a well-formed document all output ends up
			// in store[0].
			List<StringBuilder> store = new List<StringBuilder>();
			List<int> collapseCountForNode = new List<int>();
			store.Add(new StringBuilder());
			collapseCountForNode.Add(0);
			try
			{
				// Create an XmlReader
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.ConformanceLevel = ConformanceLevel.Document;
				settings.IgnoreWhitespace = true;
				settings.IgnoreComments = false;
				XmlReader reader = XmlReader.Create(new StringReader(outerXmlString),settings);

				while(reader.Read())
				{
					// A start tag followed by anything other than text, unless the element was
					// empty, opens a collapsible span or a new line. Text stays inline so <a>x</a>
					// renders on one line.
					if (prevNodeType == XmlNodeType.Element & reader.NodeType != XmlNodeType.Text & !wasEmpty)
					{
						if (generateCollapsableWebpage)
						{
							store[level].AppendLine("<span id=\"i" + collapseCount.ToString() + "\">");
							collapseCount++;
						}
						else
							store[level].AppendLine();
					}

					switch(reader.NodeType)
					{
						case XmlNodeType.Element:			// Element Tag
							{
								level++;
								if (level >= store.Count)
								{
									store.Add(new StringBuilder());
									collapseCountForNode.Add(0);
								}
								else
								{
									// Buffers are reused for siblings at the same depth. They must
									// be cleared here, otherwise the previous sibling's markup and
									// collapse count would leak into this element.
									store[level].Length = 0;
									collapseCountForNode[level] = 0;
								}
								store[level].Append("<span class=\"lt\">&lt;</span><span class=\"elmntNme\">" + 
									reader.Name + "</span>");

								if(reader.HasAttributes) 
								{
									while (reader.MoveToNextAttribute())	// Display attributes
									{
										store[level].Append(" <span class=\"attrNme\">" +
											reader.Name + 
											"</span><span class=\"eq\">=</span><span class=\"quot\">&quot;</span><span class=\"attrVal\">" + 
											EscapeXml(reader.Value) + 
											"</span><span class=\"quot\">&quot;</span>");
									}
									// This returns from the attribute walk to the element, so
									// IsEmptyElement is read for the element.
									reader.MoveToElement();
								}
								if (reader.IsEmptyElement)
								{
									//	Because this is an empty Element I need to print out the closing element and 
									//	then move back to the parent element
									for(int i=0; i< level-1;i++)
										store[level-1].Append("    ");		
									if (generateCollapsableWebpage)
										store[level-1].Append("  ");		
									store[level].Append("<span class=\"gt\">/&gt;</span>");
									// The child is folded into the parent immediately and level is
									// lowered, because no EndElement will arrive for this element.
									store[level-1].AppendLine(store[level].ToString());
									//Move back to the Parent element
									level--;
								}
								else
								{
									store[level].Append("<span class=\"gt\">&gt;</span>");
								}
								break;
							}
						case XmlNodeType.EndElement:		// End Element Tag
							{
								// The end tag gets its own indented line when the content was not
								// just text, or when the element was empty. After plain text it is
								// appended directly, as in <a>x</a>.
								if(prevNodeType != XmlNodeType.Text | wasEmpty)
								{
									for(int i=0; i< level -1;i++)
									{
										store[level].Append("    ");	
										store[level-1].Append("    ");		
									}
									if (generateCollapsableWebpage)
										store[level].Append("  ");		
									store[level].Append("<span class=\"lt\">&lt;/</span><span class=\"elmntNme\">" + 
										reader.Name + "</span><span class=\"gt\">&gt;</span>");
									if (generateCollapsableWebpage)
									{
										for (int i = 0; i <= level; i++)
										{
											collapseCountForNode[i]++;
										}
										// Span ids are handed out in document order, and every
										// closing tag written on its own line adds one to its own
										// counter and to every level above it. So collapseCount
										// minus this level's count gives the id of the span opened
										// just after this element's start tag. For example, in
										// <a><b/><c>x</c></a>, span i1 opens after <a>. When </a>
										// closes, collapseCount is 2 and level 1's count is 1, so
										// the links target i1.
										int show = collapseCount - collapseCountForNode[level];
										store[level-1].Append("<a id=\"hide_i" + show.ToString() + "\" title=\"Hide\" class=\"showHide\" href=\"javascript:;\" OnClick=\"hide('i" + show.ToString() + "'); return false;\">-</a>");
										store[level-1].Append("<a id=\"show_i" + show.ToString() + "\" title=\"Show\" class=\"showHide\" href=\"javascript:;\" OnClick=\"show('i" + show.ToString() + "'); return false;\" style=\"display:none\">+</a>");
										// The closing </span> ends the span opened when the first
										// child was met. The hide and show links sit in front of
										// the element's markup in the parent buffer.
										store[level-1].AppendLine(" " + store[level].ToString() + "</span>");
									}
									else
										store[level-1].AppendLine(store[level].ToString());
								}
								else
								{
									for(int i=0; i < level-1 ;i++)
										store[level-1].Append("    ");	
									if (generateCollapsableWebpage)
										store[level-1].Append("  ");		
									store[level].Append("<span class=\"lt\">&lt;/</span><span class=\"elmntNme\">" + 
										reader.Name + "</span><span class=\"gt\">&gt;</span>");
									store[level-1].AppendLine(store[level].ToString());
								}
								//Move back to the Parent element
								level--;
								break;
							}
						case XmlNodeType.Text:				// Text
							{
								store[level].Append("<span class=\"txt\">" + 
									EscapeXml(reader.Value.ToString()) + 
									"</span>");
								break;
							}
						case XmlNodeType.Comment:			// Comment
							{
								store[level].Append("<span class=\"startcom\">&lt;!--</span><span class=\"com\">" + 
									EscapeXml(reader.Value.ToString()) + 
									"</span><span class=\"endcom\">--&gt;</span>");
								break;
							}
						case XmlNodeType.XmlDeclaration:	// XmlDeclaration
							{
								if (generateCollapsableWebpage)
								{
									store[level].AppendLine("  <span class=\"xmlDec\">&lt;?xml " + 
										EscapeXml(reader.Value.ToString()) + "?&gt;</span>");
								}
								else
								{
									store[level].AppendLine("<span class=\"xmlDec\">&lt;?xml " + 
										EscapeXml(reader.Value.ToString()) + "?&gt;</span>");
								}
								break;
							}
					}
					prevNodeType = reader.NodeType;
					// Only this flag records that an element was self-closing, because the reader
					// reports no EndElement for <b/>. It must be read before the next Read call.
					wasEmpty = reader.NodeType == XmlNodeType.Element & reader.IsEmptyElement;
   				}					
			}
			catch (OutOfMemoryException )
			{
				// Parse errors are returned as the message text in place of the page, so the
				// caller gets a string either way.
				return "XML document too large to format.";
			}
			catch ( Exception ex)
			{
				return ex.Message;
			}

			// Display formatted Xml
			strBuilder.Append(store[0].ToString());
			strBuilder.Append(Environment.NewLine + "</pre></body></html>");
			return strBuilder.ToString();
		}
		/// <summary>
        /// Formats the given xml well.
		/// </summary>
		/// <param name="outerXmlString">The xml to format.</param>
		/// <returns>The well formatted xml.</returns>
		internal static string PrettyPrintXml(string outerXmlString)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while loading.
			doc.XmlResolver = null;
			doc.LoadXml(outerXmlString);

			XmlWriterSettings settings = new XmlWriterSettings
			{
				Indent = true,
				IndentChars = "    ",
				NewLineChars = Environment.NewLine,
				NewLineHandling = NewLineHandling.Replace,
				Encoding = new UTF8Encoding(false)
			};

			using (MemoryStream ms = new MemoryStream())
			{
				using (XmlWriter writer = XmlWriter.Create(ms, settings))
				{
					doc.Save(writer);
					return Encoding.UTF8.GetString(ms.ToArray());
				}
			}
		}

        /// <summary>
        /// Formats the xml inside the input file and writes it to the output file.
        /// </summary>
        /// <param name="inputFilePath">Xml file to read.</param>
        /// <param name="outputFilePath">Output file path.</param>
        /// <param name="indentString">The string to indent each level with.</param>
        /// <returns>Error message or empty if successful.</returns>
        internal static string FormatXmlFile(string inputFilePath, string outputFilePath, string indentString)
        {
            StreamWriter tw = null;
            FileStream fs = null;

            string returnVal = null;

            try
            {
                // The output file is created or truncated before the input is opened, so a missing
                // input still leaves an empty output file.
                tw = File.CreateText(outputFilePath);

                fs = new FileStream(inputFilePath, FileMode.Open, FileAccess.Read, FileShare.Read); // open the file up for reading.
                returnVal = ReadAndWrite(new StreamReader(fs), ConformanceLevel.Fragment, indentString, tw);
            }
            catch (Exception exc)
            {
                // Errors from opening either file come back as the message. Parse errors come back
                // through ReadAndWrite's result.
                return exc.Message;
            }
            finally
            {
                // The input is disposed before the writer, and both are disposed whether or not
                // formatting failed.
                if (fs != null)
                    fs.Dispose();
                if (tw != null)
                    tw.Dispose();
            }

            return returnVal;
        }

		/// <summary>
		/// Format raw Xml Text for pretty display.
		/// </summary>
		/// <param name="outerXmlString">A raw Xml string.</param>
		/// <param name="conformance">Xml conformance level.</param>
		/// <returns>A formatted string with built in indentation.</returns>
		internal static string FormatWithLevel(string outerXmlString, ConformanceLevel conformance)
		{
			return FormatWithIndent(outerXmlString, conformance, "    ");
		}

		/// <summary>
		/// Format raw Xml Text for pretty display without be loaded
		/// into an xml document.  Good for xml fragments.
		/// </summary>
		/// <param name="outerXmlString">A raw Xml string.</param>
		/// <returns>A formatted string with built in indentation.</returns>
		internal static string FormatWithIndent(string outerXmlString, ConformanceLevel conformance, string indentString)
		{
			StringWriter tw = new StringWriter();
			string returnVal = ReadAndWrite(new StringReader(outerXmlString), conformance, indentString, tw);
			// An empty result from ReadAndWrite means success; any other text is the error
			// message, and the partial output is discarded.
			if (string.IsNullOrEmpty(returnVal))
				return tw.ToString();
			return returnVal;
		}

		/// <summary>
		/// Reads Xml in from the input and writes it out via the output stream.
		/// </summary>
		/// <param name="inputReader">Xml text to read.</param>
		/// <param name="outWriter">Output stream to write to.</param>
		/// <param name="indentString">The indentation to use.</param>
		/// <param name="conformanceLevel">Conformance for reader.</param>
		/// <returns>The error description or an empty string "" if successful.</returns>
		private static string ReadAndWrite(TextReader inputReader, ConformanceLevel conformanceLevel, string indentString, TextWriter outWriter)
		{
			int level= 0;								// intital level
			XmlNodeType prevNodeType = XmlNodeType.XmlDeclaration;

			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.ConformanceLevel = conformanceLevel;
				settings.IgnoreWhitespace = true;
				settings.IgnoreComments = false;
				XmlReader reader = XmlReader.Create(inputReader, settings);

				bool prevElement = false;
				while(reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						// Every start tag after the first node begins on a new line, because every
						// handled node sets prevElement.
						if(prevElement)
						{
							outWriter.WriteLine();
						}

						for(int i=0; i< level;i++)
							outWriter.Write(indentString);
						outWriter.Write("<" + reader.Name);

						if (reader.HasAttributes) 
						{
							while (reader.MoveToNextAttribute())	// Display attributes
							{
								outWriter.Write(" " + reader.Name + 
									"=\"" + 
									EscapeXml(reader.Value) + 
									"\"");
							}
							reader.MoveToElement();
						}

						if (reader.IsEmptyElement)
						{
							outWriter.Write("/>");
						}
						else
						{
							// Depth only grows for elements with content. A self-closing element
							// has no EndElement to lower it again.
							level++;
							outWriter.Write(">");
						}

						prevElement = true;      //ensures that start elements are written on a new line
					} 
					else if (reader.NodeType == XmlNodeType.EndElement) 
					{
						// The level is lowered before indenting, so the end tag lines up with its
						// start tag.
						level--;		//set indentation

						// After text, the end tag stays on the same line as the text. Otherwise it
						// goes on a new line, indented to the element's own depth.
						if(prevNodeType != XmlNodeType.Text)
						{
							// end tag is on a new line
							outWriter.WriteLine();
							
							// add indentation
							for (int i=0; i < level; i++)
								outWriter.Write(indentString);
						}

						outWriter.Write("</" + reader.Name + ">");
						prevElement = true;				//ensures that start elements are written on a new line

					} 
					else if (reader.NodeType == XmlNodeType.Text) 
					{
						outWriter.Write(EscapeXml(reader.Value.ToString()));
						prevElement = true;      //ensures that start elements are written on a new line
					}
					else if (reader.NodeType == XmlNodeType.Comment)
					{
						outWriter.Write("<!--" + reader.Value.ToString() + "-->");
						prevElement = true;
					}
					else if (reader.NodeType == XmlNodeType.XmlDeclaration)
					{
						outWriter.Write("<?xml " + reader.Value.ToString() + "?>");
						prevElement = true;
					}

					prevNodeType = reader.NodeType;
				}
			}
			catch (OutOfMemoryException )
			{
				return "XML document too large to format.";
			}
			catch ( Exception ex)
			{
				return ex.Message;
			}

			return "";
		}

		#endregion

	}
}
