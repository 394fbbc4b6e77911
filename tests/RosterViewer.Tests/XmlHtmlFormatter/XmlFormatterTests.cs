/*
 * Pins the exact text that XmlFormatter produces for indenting, fragment formatting, file
 * formatting, HTML highlighting, previews and escaping, plus TimeFormatter's duration format.
 * Expected strings are built with Environment.NewLine, so they match on any platform. Most of the
 * XmlFormatter methods tested here report malformed or missing input as a returned message string.
 * PrettyPrintXml instead throws XmlException.
 */
using System.Globalization;
using System.Xml;
using XmlHtmlFormatter;

namespace RosterViewer.Tests.XmlHtmlFormatter
{
    public class XmlFormatterTests
    {
        /// <summary>
        /// Shared input with an attribute, a text child and an empty element, so each layout case
        /// is covered.
        /// </summary>
        const string Doc = "<a x=\"1\"><b>t</b><c/></a>";
        static readonly string NL = Environment.NewLine;

        [Fact]
        public void FormatWithIndentInDocumentModeStartsEachElementOnANewLine()
        {
            // There is no XML declaration in the output, each nesting level gets one copy of the
            // indent string, and there is no trailing newline.
            Assert.Equal("<a x=\"1\">" + NL + "\t<b>t</b>" + NL + "\t<c/>" + NL + "</a>",
                XmlFormatter.FormatWithIndent(Doc, ConformanceLevel.Document, "\t"));
        }

        [Fact]
        public void FormatWithIndentKeepsTextAndAttributeValuesEscaped()
        {
            const string Note = "<Note k=\"&quot;1&quot; &lt; 2\">a &amp; b &lt; c</Note>";
            // The entities come back unchanged, so escaping survives reading and rewriting.
            Assert.Equal(Note, XmlFormatter.FormatWithIndent(Note, ConformanceLevel.Document, "  "));
        }

        [Fact]
        public void FormatFragmentStartsEachTopLevelElementOnANewLine()
        {
            Assert.Equal("<a/>" + NL + "<b>x</b>", XmlFormatter.FormatFragment("<a/><b>x</b>", "  "));
        }

        [Fact]
        public void FormatXmlFileWritesTheIndentedFile()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string input = Path.Combine(dir, "in.xml"), output = Path.Combine(dir, "out.xml");
            File.WriteAllText(input, Doc);
            // An empty return string means success; on failure the method returns the error
            // message instead.
            Assert.Equal("", XmlFormatter.FormatXmlFile(input, output, "  "));
            Assert.Equal("<a x=\"1\">" + NL + "  <b>t</b>" + NL + "  <c/>" + NL + "</a>", File.ReadAllText(output));
        }

        [Fact]
        public void FormatXmlFileWithMissingInputReturnsTheMessageAndLeavesAnEmptyOutput()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string output = Path.Combine(dir, "out.xml");
            Assert.Contains("nope.xml", XmlFormatter.FormatXmlFile(Path.Combine(dir, "nope.xml"), output, "  "));
            // The output file exists and is empty even though the input could not be read.
            Assert.Equal("", File.ReadAllText(output));
        }

        [Fact]
        public void PrettyPrintXmlIndentsWithFourSpaces()
        {
            // EndsWith skips the XML declaration at the start, and here an empty element is
            // written as "<c />" with a space, unlike FormatWithIndent's "<c/>".
            Assert.EndsWith("?>" + NL + "<a x=\"1\">" + NL + "    <b>t</b>" + NL + "    <c />" + NL + "</a>", XmlFormatter.PrettyPrintXml(Doc));
        }

        [Fact]
        public void HighlightXmlFragmentWrapsEachPartInItsSpan()
        {
            // The attribute value keeps its entity as "&lt;" rather than double-escaping it.
            string html = XmlFormatter.HighlightXmlFragment("<a k=\"&lt;\">x</a><!--c-->");
            Assert.Equal("<span class=\"lt\">&lt;</span><span class=\"elmntNme\">a</span>"
                + " <span class=\"attrNme\">k</span><span class=\"eq\">=</span><span class=\"quot\">&quot;</span><span class=\"attrVal\">&lt;</span><span class=\"quot\">&quot;</span>"
                + "<span class=\"gt\">&gt;</span><span class=\"txt\">x</span>"
                + "<span class=\"lt\">&lt;/</span><span class=\"elmntNme\">a</span><span class=\"gt\">&gt;</span>"
                + "<span class=\"startcom\">&lt;!--</span><span class=\"com\">c</span><span class=\"endcom\">--&gt;</span>", html);
        }

        [Fact]
        public void FormatXmlPreviewCollapsibleLinksTargetTheSpanOpenedAfterTheStartTag()
        {
            string html = XmlFormatter.FormatXmlPreview("<a><b/><c>x</c></a>", true);
            Assert.StartsWith("<html>", html);
            Assert.Contains("<span id=\"i1\">", html);
            Assert.Contains("OnClick=\"hide('i1'); return false;\"", html);
            // Only "a" holds child elements; "b" is empty and "c" holds only text, so no second
            // collapsible id may appear.
            Assert.DoesNotContain("'i2'", html);
            Assert.EndsWith("</pre></body></html>", html);
        }

        [Fact]
        public void FormatXmlPreviewPlainPageHasNoScript()
        {
            string html = XmlFormatter.FormatXmlPreview("<a><b>x</b></a>", false);
            Assert.DoesNotContain("<script", html);
            Assert.Contains("<span class=\"txt\">x</span><span class=\"lt\">&lt;/</span><span class=\"elmntNme\">b</span>", html);
        }

        [Theory]
        [InlineData("plain", "plain")]
        [InlineData("a<b & \"c\">", "a&lt;b &amp; &quot;c&quot;&gt;")]
        public void EscapeXmlReplacesTheFourSpecialCharacters(string input, string expected)
        {
            Assert.Equal(expected, XmlFormatter.EscapeXml(input));
        }

        [Fact]
        public void MalformedOrEmptyXmlGivesTheParserMessage()
        {
            Assert.Contains("'b'", XmlFormatter.FormatWithIndent("<a></b>", ConformanceLevel.Document, " "));
            Assert.Contains("'b'", XmlFormatter.HighlightXmlFragment("<a></b>"));
            Assert.Contains("'b'", XmlFormatter.FormatXmlPreview("<a></b>", false));
            // Empty input fails differently across methods: a parser message here, an empty string
            // from FormatFragment, and an exception from PrettyPrintXml.
            Assert.Contains("Root element is missing", XmlFormatter.FormatWithIndent("", ConformanceLevel.Document, " "));
            Assert.Equal("", XmlFormatter.FormatFragment("", " "));
            Assert.Null(XmlFormatter.EscapeXml(null));
            Assert.Throws<XmlException>(() => XmlFormatter.PrettyPrintXml(""));
        }

        [Theory]
        [InlineData(59.5, "59.5")]
        [InlineData(125, "2m05.0")]
        public void FormatDurationSplitsOffWholeSixties(double value, string expected)
        {
            CultureInfo saved = CultureInfo.CurrentCulture;
            // Invariant culture fixes the decimal separator as '.'; the finally block restores the
            // old culture so other tests are unaffected.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // 59.5 is under a minute and stays as seconds, while 125 becomes 2 whole minutes
                // with 5.0 seconds padded to two digits.
                Assert.Equal(expected, TimeFormatter.FormatDuration(value));
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }
    }
}
