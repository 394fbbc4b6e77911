using System.IO;
using Rostering;

namespace Rostering2
{
	public partial class RosterWriter
	{
		/// <summary>
		/// Writes the roster file to writer. The four flags choose the XML declaration, the
		/// enclosing &lt;Roster&gt; element, the header (period file, penalty and the optional
		/// run details) and the assignments; the violations follow when includeViolations is set.
		/// Optional header elements are written only when non-empty, with their text escaped.
		/// </summary>
		internal static bool SaveRoster(Roster roster, TextWriter writer, string periodFile, string cpuTime, string algorithm, string foundBy, string dateFound, string systemName, bool includeViolations, string cpu, bool writeDeclaration, bool writeRootElement, bool writeHeader, bool writeAssignments)
		{
			if (writeDeclaration)
			{
				writer.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			}
			if (writeRootElement)
			{
				writer.WriteLine("<Roster xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"Roster.xsd\">");
			}
			if (writeHeader)
			{
				WriteHeaderElement(writer, "SchedulingPeriodFile", periodFile);
				writer.WriteLine(" <Penalty>" + Calendar.Format(roster.GetTotalPenalty()) + "</Penalty>");
				WriteHeaderElement(writer, "DateFound", dateFound);
				WriteHeaderElement(writer, "FoundBy", foundBy);
				WriteHeaderElement(writer, "System", systemName);
				WriteHeaderElement(writer, "CPU", cpu);
				WriteHeaderElement(writer, "Algorithm", algorithm);
				WriteHeaderElement(writer, "CpuTime", cpuTime);
				writer.WriteLine("");
			}
			if (writeAssignments)
			{
				roster.WriteRoster(writer);
				writer.WriteLine("");
			}
			if (includeViolations)
			{
				roster.WriteViolations(writer);
				writer.WriteLine("");
			}
			if (writeRootElement)
			{
				writer.WriteLine("</Roster>");
			}
			return true;
		}

		private static void WriteHeaderElement(TextWriter writer, string name, string value)
		{
			if (value != null && value != "")
			{
				writer.WriteLine(" <" + name + ">" + XmlText.EscapeXml(value) + "</" + name + ">");
			}
		}
	}
}
