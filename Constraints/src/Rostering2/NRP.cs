/*
 * Loads rostering problems and solutions from XML, rebuilds a Roster from them, writes rosters
 * back out as XML, checks XML against a schema and locally improves one employee's schedule.
 * ScheduleLoader parses a problem into a Calendar and reads a ScheduleSolution, whose Apply builds
 * a fresh Roster and places each recorded ShiftAssignment on it. RosterWriter serialises a Roster
 * with optional metadata, escaping text through XmlText. ShiftOptimizer works on a live Roster: it
 * applies a trial assignment, adds its penalty delta, records the best result, then releases the
 * trial and subtracts the delta before trying the next. Failures on these paths are logged through
 * Logger or ConsoleWriter and come back as null or false rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Rostering;
using Rostering2;
using Constraints;
namespace Rostering2
{
	/// <summary>
	/// A penalised rule breach tied to one employee, holding the rule kind, label, weight function,
	/// breach count and resulting penalty.
	/// </summary>
	internal class EmployeeViolation : Violation
	{
		internal string Kind;
		internal string Employee;
		internal string Label;
		internal double Penalty;
		internal string WeightFunction;
		internal double Count;

		internal EmployeeViolation(string kind, string employee, string label, double count, string weightFunction, double penalty) : base()
		{
			Kind = kind;
			Employee = employee;
			Label = label;
			Count = count;
			WeightFunction = weightFunction;
			Penalty = penalty;
		}

		/// <summary>
		/// Two violations are equivalent when both are EmployeeViolation and Kind, Count, Penalty,
		/// Label and WeightFunction match; doubles go through Dbl.NE and strings through ordinal
		/// comparison. Employee is not part of the comparison, so breaches of the same rule by two
		/// different employees with equal counts and penalties count as equivalent.
		/// </summary>
		internal override bool IsEquivalentTo(Violation other)
		{
			if (other == null)
			{
				return false;
			}
			EmployeeViolation violation = other as EmployeeViolation;
			if (violation == null)
			{
				return false;
			}
			if (string.CompareOrdinal(Kind, violation.Kind) != 0)
			{
				return false;
			}
			if (ELTERO.NRP.Core.Dbl.NE(Count, violation.Count))
			{
				return false;
			}
			if (ELTERO.NRP.Core.Dbl.NE(Penalty, violation.Penalty))
			{
				return false;
			}
			if (string.CompareOrdinal(Label, violation.Label) != 0)
			{
				return false;
			}
			if (string.CompareOrdinal(WeightFunction, violation.WeightFunction) != 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds HTML spans styled to look like an XML element named Kind followed by "Violation",
		/// with Employee, Label, WeightFunction, Count and Penalty shown as attributes; the CSS
		/// classes elmntNme, attrNme, eq, quot and attrVal drive the highlighting.
		/// </summary>
		internal override string ToMarkup()
		{
			return "<span class=\"elmntNme\">" + Kind + "Violation</span> <span class=\"attrNme\">Employee</span><span class=\"eq\">=</span>"
				+ "<span class=\"quot\">&quot;</span><span class=\"attrVal\">" + Employee + "</span><span class=\"quot\">&quot;</span>"
				+ " <span class=\"attrNme\">Label</span><span class=\"eq\">=</span><span class=\"quot\">&quot;</span><span class=\"attrVal\">" + Label + "</span><span class=\"quot\">&quot;</span>"
				+ " <span class=\"attrNme\">WeightFunction</span><span class=\"eq\">=</span><span class=\"quot\">&quot;</span><span class=\"attrVal\">" + WeightFunction + "</span><span class=\"quot\">&quot;</span>"
				+ " <span class=\"attrNme\">Count</span><span class=\"eq\">=</span><span class=\"quot\">&quot;</span><span class=\"attrVal\">" + Count.ToString() + "</span><span class=\"quot\">&quot;</span>"
				+ " <span class=\"attrNme\">Penalty</span><span class=\"eq\">=</span><span class=\"quot\">&quot;</span><span class=\"attrVal\">" + Penalty.ToString() + "</span><span class=\"quot\">&quot;</span>";
		}
	}

	/// <summary>
	/// A penalised breach of a pairing rule, identified only by its label, with an integer breach
	/// count and the penalty it adds.
	/// </summary>
	internal class PairingViolation : Violation
	{
		internal string Label;
		internal int Count;
		internal double Penalty;

		internal PairingViolation(string label, int count, double penalty) : base()
		{
			Label = label;
			Count = count;
			Penalty = penalty;
		}

		/// <summary>
		/// Equivalent only to another PairingViolation with the same integer Count, a Penalty equal
		/// under Dbl.NE, and an ordinally equal Label.
		/// </summary>
		internal override bool IsEquivalentTo(Violation other)
		{
			if (other == null)
			{
				return false;
			}
			PairingViolation violation = other as PairingViolation;
			if (violation == null)
			{
				return false;
			}
			if (Count != violation.Count)
			{
				return false;
			}
			if (ELTERO.NRP.Core.Dbl.NE(Penalty, violation.Penalty))
			{
				return false;
			}
			if (string.CompareOrdinal(Label, violation.Label) != 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same span layout as the employee variant, with the element name fixed to
		/// PairingViolation and only Label, Count and Penalty as attributes.
		/// </summary>
		internal override string ToMarkup()
		{
			return "<span class=\"elmntNme\">PairingViolation</span> <span class=\"attrNme\">Label</span>"
				+ "<span class=\"eq\">=</span><span class=\"quot\">&quot;</span><span class=\"attrVal\">" + Label + "</span><span class=\"quot\">&quot;</span>"
				+ " <span class=\"attrNme\">Count</span><span class=\"eq\">=</span><span class=\"quot\">&quot;</span><span class=\"attrVal\">" + Count.ToString() + "</span><span class=\"quot\">&quot;</span>"
				+ " <span class=\"attrNme\">Penalty</span><span class=\"eq\">=</span><span class=\"quot\">&quot;</span><span class=\"attrVal\">" + Penalty.ToString() + "</span><span class=\"quot\">&quot;</span>";
		}
	}

	/// <summary>
	/// Thin static wrappers over Console, used by RosterWriter to report save failures.
	/// </summary>
	internal class ConsoleWriter
	{
		internal static void WriteLine(string text)
		{
			Console.WriteLine(text);
		}

		internal static void Write(string text)
		{
			Console.Write(text);
		}

		internal static void WriteBlankLine()
		{
			Console.WriteLine();
		}

		public ConsoleWriter()
		{
		}
	}

	/// <summary>
	/// Process-wide log sink shared by every class here; assign another TextWriter to Output to
	/// redirect all messages, or null to silence them.
	/// </summary>
	public class Logger
	{
		public static TextWriter Output = Console.Out;

		/// <summary>
		/// Writes one line and flushes at once, so messages appear even if the process stops right
		/// after; does nothing while Output is null.
		/// </summary>
		internal static void Log(string message)
		{
			if (Output != null)
			{
				Output.WriteLine(message);
				Output.Flush();
			}
		}

		/// <summary>
		/// As Log, without ending the line.
		/// </summary>
		internal static void Write(string message)
		{
			if (Output != null)
			{
				Output.Write(message);
				Output.Flush();
			}
		}
	}

	internal class TextHelper
	{
		/// <summary>
		/// Appends text only while the builder would stay strictly shorter than maxLength;
		/// otherwise it marks the cut with a single "...". Example: length 8, text of 3, maxLength
		/// 10 gives 11, which is not below 10, so "..." is appended, and a second overflowing call
		/// sees the builder already ending in "..." and adds nothing. When the builder holds fewer
		/// than 3 characters and the text overflows, nothing is appended at all.
		/// </summary>
		internal static void AppendTruncated(StringBuilder builder, string text, int maxLength)
		{
			int length = builder.Length;
			string appended = text;
			if (length + appended.Length < maxLength)
			{
				builder.Append(appended);
			}
			else if (length >= 3 && !builder.ToString(length - 3, 3).Equals("...", StringComparison.Ordinal))
			{
				builder.Append("...");
			}
		}

		/// <summary>
		/// A null builder counts as empty, so callers need no separate null check.
		/// </summary>
		internal static bool IsEmpty(StringBuilder builder)
		{
			if (builder != null)
			{
				return builder.Length == 0;
			}
			return true;
		}
	}

	internal class ArrayHelper<T0>
	{
		/// <summary>
		/// Grows one row of a jagged array by a single slot, creating a one-item row when the row
		/// is still null; each call reallocates the row, so cost grows with row length.
		/// </summary>
		internal static void AddToJaggedRow(T0[][] rows, int row, T0 item)
		{
			if (rows[row] == null)
			{
				rows[row] = new T0[] { item };
			}
			else
			{
				int length = rows[row].Length;
				Array.Resize<T0>(ref rows[row], length + 1);
				rows[row][length] = item;
			}
		}

		/// <summary>
		/// Replaces the caller's array with a copy one slot longer holding item at the end; items
		/// must not be null.
		/// </summary>
		internal static void AppendItem(ref T0[] items, T0 item)
		{
			Array.Resize<T0>(ref items, items.Length + 1);
			items[items.Length - 1] = item;
		}

		/// <summary>
		/// True when both arrays have the same length and every item of first equals some item of
		/// second. Multiplicity is not checked: [a, a, b] against [a, b, b] returns true because
		/// each element of the first is found somewhere in the second.
		/// </summary>
		internal static bool ContainsSameItems(T0[] first, T0[] second)
		{
			if (first.Length != second.Length)
			{
				return false;
			}
			for (int i = 0; i < first.Length; i++)
			{
				T0 item = first[i];
				bool found = false;
				for (int j = 0; j < second.Length; j++)
				{
					if (second[j].Equals(item))
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Entry points that turn a problem file or string, plus an optional solution, into a Roster;
	/// every method logs and returns null instead of throwing.
	/// </summary>
	public class ScheduleLoader
	{
		[Obsolete("This field is no longer used and will be removed in future versions.")]
		public bool SkipValidation;
		[Obsolete("This field is no longer used and will be removed in future versions. To validate the XML use instead ELTERO.NRP.Core.Tools.XmlValidator.IsXmlValid(string xmlFilePath, string schemaFilePath).")]
		public bool ValidateXmlSchema = false;

		/// <summary>
		/// Parses the problem file, wraps it in a new Roster with no assignments, and returns null
		/// when the parser yields null or throws.
		/// </summary>
		public Roster ParseProblem(string path)
		{
			Calendar problem = null;
			try
			{
				RosterParser parser = new RosterParser();
				problem = parser.LoadFromFile(path);
				if (problem == null)
				{
					Logger.Log("Error : Problem parsing : " + path);
					return null;
				}
			}
			catch (Exception exception)
			{
				Logger.Log("Error: " + exception.Message);
				return null;
			}
			return new Roster(problem);
		}

		/// <summary>
		/// String counterpart of ParseProblem; the roster local stays null unless both parsing and
		/// Roster construction succeed, so any exception yields null.
		/// </summary>
		public Roster TryParseProblem(string xml)
		{
			Roster roster = null;
			try
			{
				RosterParser parser = new RosterParser();
				Calendar problem = parser.LoadFromString(xml);
				if (problem == null)
				{
					Logger.Log("Error : Problem parsing.");
					return null;
				}
				roster = new Roster(problem);
			}
			catch (Exception exception)
			{
				Logger.Log("Error : " + exception.Message);
			}
			return roster;
		}

		/// <summary>
		/// The problem must parse before the solution is read, since Apply needs the Calendar to
		/// build the Roster. If an exception is thrown after the solution object was read, the
		/// error is logged and that solution object is still returned.
		/// </summary>
		public ScheduleSolution ParseSolution(string problemPath, string solutionPath)
		{
			ScheduleSolution solution = null;
			try
			{
				RosterParser parser = new RosterParser();
				Calendar problem = parser.LoadFromFile(problemPath);
				if (problem == null)
				{
					Logger.Log("Error: Problem parsing : " + problemPath);
					return null;
				}
				else
				{
					ScheduleReader reader = new ScheduleReader();
					solution = reader.LoadFile(solutionPath);
					if (solution == null)
					{
						Logger.Log("Error: Problem parsing : " + solutionPath);
						return null;
					}
					else
					{
						solution.Apply(problem);
					}
				}
			}
			catch (Exception exception)
			{
				Logger.Log("Error: " + exception.Message);
			}
			return solution;
		}

		/// <summary>
		/// Like ParseSolution but from strings. The solution reader accepts a fragment rather than
		/// a full document and skips whitespace and comments.
		/// </summary>
		public ScheduleSolution TryParseSolution(string problemXml, string solutionXml)
		{
			ScheduleSolution solution = null;
			try
			{
				RosterParser parser = new RosterParser();
				Calendar problem = parser.LoadFromString(problemXml);
				if (problem == null)
				{
					Logger.Log("Error : Problem parsing the problem XML string.");
					return null;
				}
				else
				{
					XmlReaderSettings xmlReaderSetting = new XmlReaderSettings()
					{
						ConformanceLevel = ConformanceLevel.Fragment,
						IgnoreWhitespace = true,
						IgnoreComments = true
					};
					XmlReader reader = XmlReader.Create(new StringReader(solutionXml), xmlReaderSetting);
					ScheduleReader scheduleReader = new ScheduleReader();
					solution = scheduleReader.Load(reader);
					if (solution == null)
					{
						Logger.Log("Error: Problem parsing the solution XML string.");
						return null;
					}
					else
					{
						solution.Apply(problem);
					}
				}
			}
			catch (Exception exception)
			{
				Logger.Log("Error: " + exception.Message);
			}
			return solution;
		}

		/// <summary>
		/// Convenience wrapper returning only the Roster that ParseSolution built, or null when
		/// parsing failed.
		/// </summary>
		public Roster ParseSchedule(string problemPath, string solutionPath)
		{
			ScheduleSolution solution = this.ParseSolution(problemPath, solutionPath);
			if (solution == null)
			{
				return null;
			}
			return solution.Roster();
		}

		/// <summary>
		/// String counterpart of ParseSchedule, built on TryParseSolution.
		/// </summary>
		public Roster TryParseSchedule(string problemXml, string solutionXml)
		{
			ScheduleSolution solution = this.TryParseSolution(problemXml, solutionXml);
			if (solution == null)
			{
				return null;
			}
			return solution.Roster();
		}
	}

	public partial class RosterWriter
	{
		/// <summary>
		/// Shortest overload: no period file or metadata, forwarded through the boolean overload.
		/// </summary>
		public static bool SaveRoster(Roster roster, string path)
		{
			return RosterWriter.SaveRoster(roster, path, false, null, null, null, null, null, null);
		}

		/// <summary>
		/// Forwards to the internal file overload with includeViolations set to true.
		/// </summary>
		public static bool SaveRoster(Roster roster, string path, bool flag, string periodFile, string cpuTime, string algorithm, string foundBy, string dateFound, string systemName)
		{
			return RosterWriter.SaveRoster(roster, path, periodFile, cpuTime, algorithm, foundBy, dateFound, systemName, true);
		}

		/// <summary>
		/// Opens the target file and hands the writer to the stream-based overload with the four
		/// trailing flags set to true. The file is disposed in finally whether writing succeeds or
		/// not; exceptions are printed to the console and become false.
		/// </summary>
		internal static bool SaveRoster(Roster roster, string path, string periodFile, string cpuTime, string algorithm, string foundBy, string dateFound, string systemName, bool includeViolations)
		{
			StreamWriter streamWriter = null;
			try
			{
				streamWriter = File.CreateText(path);
				return RosterWriter.SaveRoster(roster, streamWriter, periodFile, cpuTime, algorithm, foundBy, dateFound, systemName, includeViolations, null, true, true, true, true);
			}
			catch (Exception exception)
			{
				ConsoleWriter.WriteLine(exception.Message);
				return false;
			}
			finally
			{
				if (streamWriter != null)
				{
					streamWriter.Dispose();
				}
			}
		}

		/// <summary>
		/// Writes the roster with only a period file reference and no violations section.
		/// </summary>
		public static bool SaveRoster(Roster roster, string path, string periodFile)
		{
			return RosterWriter.SaveRoster(roster, path, periodFile, null, null, null, null, null, null, false);
		}

		internal static bool SaveRoster(Roster roster, string path, string periodFile, bool includeViolations)
		{
			return RosterWriter.SaveRoster(roster, path, periodFile, null, null, null, null, null, null, includeViolations);
		}

		/// <summary>
		/// Same metadata as the fuller overload, with the violations section left out.
		/// </summary>
		public static bool SaveRoster(Roster roster, string path, string periodFile, string cpuTime, string algorithm, string foundBy, string dateFound, string systemName, string cpu)
		{
			return RosterWriter.SaveRoster(roster, path, periodFile, cpuTime, algorithm, foundBy, dateFound, systemName, cpu, false);
		}

		/// <summary>
		/// Writes the Roster document in a fixed order: declaration, root element, optional
		/// SchedulingPeriodFile, the total Penalty, optional DateFound, FoundBy, System, CPU,
		/// Algorithm and CpuTime, the assignments, optional violations, then the closing tag. Each
		/// optional element is written only when its value is neither null nor empty, and every
		/// value passes through XmlText.EscapeXml. The writer is disposed in finally; any exception
		/// is printed and returns false, possibly leaving a partly written file.
		/// </summary>
		public static bool SaveRoster(Roster roster, string path, string periodFile, string cpuTime, string algorithm, string foundBy, string dateFound, string systemName, string cpu, bool includeViolations)
		{
			StreamWriter streamWriter = null;
			try
			{
				streamWriter = File.CreateText(path);
				streamWriter.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
				streamWriter.WriteLine("<Roster xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"Roster.xsd\">");
				if (periodFile != null && periodFile != "")
				{
					streamWriter.WriteLine(" <SchedulingPeriodFile>" + XmlText.EscapeXml(periodFile) + "</SchedulingPeriodFile>");
				}
				// Penalty is always written, taken from the roster's current total, so the roster
				// must already be scored when it is saved.
				streamWriter.WriteLine(" <Penalty>" + Calendar.Format(roster.GetTotalPenalty()) + "</Penalty>");
				if (dateFound != null && dateFound != "")
				{
					streamWriter.WriteLine(" <DateFound>" + XmlText.EscapeXml(dateFound) + "</DateFound>");
				}
				if (foundBy != null && foundBy != "")
				{
					streamWriter.WriteLine(" <FoundBy>" + XmlText.EscapeXml(foundBy) + "</FoundBy>");
				}
				if (systemName != null && systemName != "")
				{
					streamWriter.WriteLine(" <System>" + XmlText.EscapeXml(systemName) + "</System>");
				}
				if (cpu != null && cpu != "")
				{
					streamWriter.WriteLine(" <CPU>" + XmlText.EscapeXml(cpu) + "</CPU>");
				}
				if (algorithm != null && algorithm != "")
				{
					streamWriter.WriteLine(" <Algorithm>" + XmlText.EscapeXml(algorithm) + "</Algorithm>");
				}
				if (cpuTime != null && cpuTime != "")
				{
					streamWriter.WriteLine(" <CpuTime>" + XmlText.EscapeXml(cpuTime) + "</CpuTime>");
				}
				streamWriter.WriteLine("");
				roster.WriteRoster(streamWriter);
				streamWriter.WriteLine("");
				if (includeViolations)
				{
					roster.WriteViolations(streamWriter);
					streamWriter.WriteLine("");
				}
				streamWriter.WriteLine("</Roster>");
			}
			catch (Exception exception)
			{
				ConsoleWriter.WriteLine(exception.Message);
				return false;
			}
			finally
			{
				if (streamWriter != null)
				{
					streamWriter.Dispose();
				}
			}
			return true;
		}

		/// <summary>
		/// Builds a human-readable note for every shift request the employee made on the given day,
		/// one line each, such as "Requests shift from group (E,L) [weight=2]. ". Returns null when
		/// the employee has no shift requests, and an empty string when none fall on this day.
		/// </summary>
		internal static string GroupRequestNotes(EmployeeSchedule schedule, int day)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (schedule.Person.Shifts == null)
			{
				return null;
			}
			for (int i = 0; i < schedule.Person.Shifts.Length; i++)
			{
				ShiftGroup group = schedule.Person.Shifts[i].Shift;
				if (schedule.Person.Shifts[i].Slot == day)
				{
					stringBuilder.Append("Requests shift from group (");
					// First name is written bare and the rest with a leading comma, so an empty
					// group prints as "()".
					if (group.ShiftTypes.Length != 0)
					{
						stringBuilder.Append(group.ShiftTypes[0].DisplayName);
					}
					for (int j = 1; j < group.ShiftTypes.Length; j++)
					{
						stringBuilder.Append("," + group.ShiftTypes[j].DisplayName);
					}
					stringBuilder.AppendLine(") [weight=" + Calendar.Format(schedule.Person.Shifts[i].Weight) + "]. ");
				}
			}
			return stringBuilder.ToString();
		}
	}

	/// <summary>
	/// Escapes the five XML special characters for text and attribute values written by
	/// RosterWriter, and pretty-prints XML strings.
	/// </summary>
	internal class XmlText
	{
		private static readonly char[] SpecialChars = new char[] { '<', '>', '"', '\'', '&' };

		/// <summary>
		/// Flat pairs: even positions hold the character to match as a one-character string, and
		/// the following odd position holds its entity.
		/// </summary>
		private static readonly string[] Replacements = new string[] { "<", "&lt;", ">", "&gt;", "\"", "&quot;", "'", "&apos;", "&", "&amp;" };

		internal static string EscapeXml(string text)
		{
			return XmlText.Escape(text, XmlText.SpecialChars, XmlText.Replacements);
		}

		/// <summary>
		/// Scans for the next special character and copies the plain run before it plus its
		/// replacement. The builder is created only at the first match, so text with nothing to
		/// escape comes back as the same string with no allocation; null stays null. Example:
		/// "a&lt;b" copies "a", appends "&amp;lt;", and the tail "b" is added after the loop.
		/// </summary>
		private static string Escape(string text, char[] specialChars, string[] replacements)
		{
			if (text == null)
			{
				return null;
			}
			StringBuilder stringBuilder = null;
			int length = text.Length;
			int start = 0;
			while (true)
			{
				int index = text.IndexOfAny(specialChars, start);
				if (index == -1)
				{
					break;
				}
				if (stringBuilder == null)
				{
					stringBuilder = new StringBuilder();
				}
				stringBuilder.Append(text, start, index - start);
				stringBuilder.Append(XmlText.ReplacementFor(text[index], replacements));
				start = index + 1;
			}
			if (stringBuilder == null)
			{
				return text;
			}
			stringBuilder.Append(text, start, length - start);
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Steps through the pairs two at a time and compares the first character of each key; an
		/// unmatched character falls back to itself.
		/// </summary>
		private static string ReplacementFor(char chr, string[] replacements)
		{
			int length = replacements.Length;
			for (int i = 0; i < length; i += 2)
			{
				if (replacements[i][0] == chr)
				{
					return replacements[i + 1];
				}
			}
			return chr.ToString();
		}

		/// <summary>
		/// Re-indents an XML string with four spaces per level and platform line breaks, encoding
		/// as UTF-8 without a byte-order mark so the returned string starts with the declaration
		/// rather than a BOM character. XmlResolver is null, so the load does not fetch any
		/// external resource the document refers to.
		/// </summary>
		internal static string FormatXml(string xml)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(xml);
			XmlWriterSettings xmlWriterSetting = new XmlWriterSettings()
			{
				Indent = true,
				IndentChars = "    ",
				NewLineChars = Environment.NewLine,
				NewLineHandling = NewLineHandling.Replace,
				Encoding = new UTF8Encoding(false)
			};
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream, xmlWriterSetting))
				{
					xmlDocument.Save(xmlWriter);
					return Encoding.UTF8.GetString(memoryStream.ToArray());
				}
			}
		}
	}

	/// <summary>
	/// Checks an XML file or string against an XSD file, logging each error and warning with its
	/// line and position.
	/// </summary>
	public class SchemaValidator
	{
		/// <summary>
		/// Shared by every call: Validate resets it to true, and the event handler clears it on the
		/// first error.
		/// </summary>
		private static bool isValid = true;

		/// <summary>
		/// Errors mark the document invalid; warnings are logged but leave the result unchanged.
		/// </summary>
		private static void OnValidationEvent(object sender, ValidationEventArgs validationEventArg)
		{
			string location = SchemaValidator.DescribeLocation(validationEventArg);
			if (validationEventArg.Severity == XmlSeverityType.Error)
			{
				Logger.Log(string.Concat("Error: ", validationEventArg.Message, " (", location, ")"));
				SchemaValidator.isValid = false;
				return;
			}
			if (validationEventArg.Severity == XmlSeverityType.Warning)
			{
				Logger.Log(string.Concat("Warning: ", validationEventArg.Message, " (", location, ")"));
				return;
			}
		}

		private static string DescribeLocation(ValidationEventArgs validationEventArg)
		{
			string str = "line ";
			string lineNumber = validationEventArg.Exception.LineNumber.ToString();
			string[] strArrays = new string[] { str, lineNumber, ", pos ", null, null };
			string linePosition = validationEventArg.Exception.LinePosition.ToString();
			strArrays[3] = linePosition;
			strArrays[4] = "";
			return string.Concat(strArrays);
		}

		/// <summary>
		/// Opens the file read-only and validates its contents; a missing or unreadable file is
		/// logged and reported as invalid.
		/// </summary>
		public static bool ValidateFile(string path, string schemaPath)
		{
			FileStream fileStream = null;
			try
			{
				fileStream = File.Open(path, FileMode.Open, FileAccess.Read);
				StreamReader streamReader = new StreamReader(fileStream);
				return SchemaValidator.Validate(streamReader, schemaPath);
			}
			catch (Exception exception)
			{
				Logger.Log("Error: " + exception.Message);
				return false;
			}
			finally
			{
				if (fileStream != null)
				{
					fileStream.Dispose();
				}
			}
		}

		/// <summary>
		/// The string is encoded as UTF-8 bytes and read back through a reader, so it goes through
		/// the same path as a file.
		/// </summary>
		public static bool ValidateText(string xml, string schemaPath)
		{
			StreamReader streamReader = null;
			try
			{
				MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
				streamReader = new StreamReader(memoryStream);
				return SchemaValidator.Validate(streamReader, schemaPath);
			}
			catch (Exception exception)
			{
				Logger.Log("Error: " + exception.Message);
				return false;
			}
			finally
			{
				if (streamReader != null)
				{
					streamReader.Dispose();
				}
			}
		}

		/// <summary>
		/// Loads the schema, then reads the whole document node by node; validation happens as a
		/// side effect of reading and problems arrive through OnValidationEvent. A malformed
		/// document or an unloadable schema throws, is logged with its stack trace, and returns
		/// false.
		/// </summary>
		private static bool Validate(StreamReader streamReader, string schemaPath)
		{
			XmlReader xmlReader = null;
			SchemaValidator.isValid = true;
			try
			{
				XmlSchemaSet xmlSchemaSet = new XmlSchemaSet();
				xmlSchemaSet.Add(null, schemaPath);
				XmlReaderSettings xmlReaderSetting = new XmlReaderSettings()
				{
					ValidationType = ValidationType.Schema,
					Schemas = xmlSchemaSet
				};
				xmlReaderSetting.ValidationEventHandler += new ValidationEventHandler(SchemaValidator.OnValidationEvent);
				xmlReader = XmlReader.Create(streamReader, xmlReaderSetting);
				while (xmlReader.Read())
				{
				}
				return SchemaValidator.isValid;
			}
			catch (Exception exception)
			{
				Logger.Log("Error: " + exception.Message);
				Logger.Log("Error: " + exception.StackTrace);
			}
			return false;
		}
	}

	/// <summary>
	/// Greedy improvement of one employee's schedule against the roster's penalty, using
	/// LocalSearch as an evaluation counter, SwapFeasibilityChecker for editable shift indices and
	/// locked days, and IFilter as a stop signal.
	/// </summary>
	internal class ShiftOptimizer
	{
		private IFilter filter;

		private LocalSearch search;

		private SwapFeasibilityChecker checker;

		internal ShiftOptimizer(LocalSearch search, SwapFeasibilityChecker checker, IFilter filter)
		{
			this.search = search;
			this.checker = checker;
			this.filter = filter;
		}

		/// <summary>
		/// Runs three passes over the employee's wishes. The first assigns outright every active
		/// shift type with a nonzero entry in MinDays, indexed as day times shift-type count plus
		/// shift. The second picks, for each shift request, the best shift of the requested group.
		/// The third fills each unassigned day with a nonzero MinTotals entry using the best
		/// editable shift. Days marked FixedUnassigned are skipped in all three, and each trial
		/// adds one to the search's EvaluationCount.
		/// </summary>
		internal void ImproveSolution(EmployeeSchedule schedule)
		{
			int unassigned = schedule.Context.unassignedShift;
			int[] shifts = new int[1];
			int dayCount = schedule.Context.problem.DayCount;
			if (schedule.Person.MinDays != null)
			{
				Roster roster = schedule.Context;
				int shiftTypeCount = roster.problem.ShiftTypeCount();
				for (int i = 0; i < dayCount; i++)
				{
					if (!schedule.Person.FixedUnassigned[i])
					{
						for (int j = 0; j < shiftTypeCount; j++)
						{
							// A shift is tried only when it is active, the person may work it, and
							// CanAssign returns false for that day and shift.
							if (ELTERO.NRP.Core.Dbl.NE(schedule.Person.MinDays[i * shiftTypeCount + j], 0.0) && roster.problem.GetShiftType(j).IsActive && schedule.Person.CanWorkDay(j) && !schedule.CanAssign(i, j))
							{
								shifts[0] = j;
								roster.ApplyAssignments(schedule, shifts, i);
								// The first pass keeps every qualifying assignment at once and
								// adds its delta with the final flag set, without comparing
								// penalties.
								roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(shifts, i, schedule, true);
								LocalSearch counter = this.search;
								long count = counter.EvaluationCount;
								counter.EvaluationCount = count + 1;
							}
						}
					}
				}
			}
			if (schedule.Person.Shifts != null)
			{
				Roster roster = schedule.Context;
				for (int k = 0; k < schedule.Person.Shifts.Length; k++)
				{
					int day = schedule.Person.Shifts[k].Slot;
					if (!schedule.Person.FixedUnassigned[day])
					{
						ShiftGroup group = schedule.Person.Shifts[k].Shift;
						// Starting from the unassigned marker means the first feasible shift
						// always becomes the best even if it raises rulePenalty; later ones
						// replace it only when strictly lower under Dbl.LT. So the requested day
						// ends up assigned whenever any shift in the group qualifies.
						int bestShift = unassigned;
						double bestPenalty = 0;
						int bestDay = 0;
						for (int l = 0; l < group.ShiftTypes.Length; l++)
						{
							int shift = group.ShiftTypes[l].Index;
							if (roster.problem.GetShiftType(shift).IsActive && schedule.Person.CanWorkDay(shift) && !schedule.CanAssign(day, shift))
							{
								shifts[0] = shift;
								roster.ApplyAssignments(schedule, shifts, day);
								double delta = roster.ComputeDelta(shifts, day, schedule, false);
								roster.rulePenalty = roster.rulePenalty + delta;
								LocalSearch counter = this.search;
								long count = counter.EvaluationCount;
								counter.EvaluationCount = count + 1;
								if (bestShift == unassigned || ELTERO.NRP.Core.Dbl.LT(roster.rulePenalty, bestPenalty))
								{
									bestShift = shift;
									bestDay = day;
									bestPenalty = roster.rulePenalty;
								}
								// Releasing the trial and subtracting the same delta puts the
								// schedule and rulePenalty back exactly as they were before the
								// next candidate.
								roster.ReleaseAssignments(schedule, day, shifts);
								roster.rulePenalty = roster.rulePenalty - delta;
							}
						}
						if (bestShift != unassigned)
						{
							shifts[0] = bestShift;
							roster.ApplyAssignments(schedule, shifts, bestDay);
							// The winner is applied again and its delta recomputed with the final
							// flag set, since the trial delta was computed with it cleared.
							roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(shifts, bestDay, schedule, true);
						}
					}
				}
			}
			if (schedule.Person.MinTotals != null)
			{
				Roster roster = schedule.Context;
				roster.problem.ShiftTypeCount();
				for (int day = 0; day < dayCount; day++)
				{
					if (!schedule.Person.FixedUnassigned[day] && ELTERO.NRP.Core.Dbl.NE(schedule.Person.MinTotals[day], 0.0))
					{
						// Only days still free are filled; a day that already holds a shift is
						// left as it is.
						if (schedule.Assignments[day] == unassigned)
						{
							int bestShift = unassigned;
							int bestDay = 0;
							double bestPenalty = 0;
							for (int n = 0; n < checker.editableDayIndices.Length; n++)
							{
								int shift = checker.editableDayIndices[n];
								if (schedule.Person.CanWorkDay(shift) && !schedule.CanAssign(day, shift))
								{
									shifts[0] = shift;
									roster.ApplyAssignments(schedule, shifts, day);
									double delta = roster.ComputeDelta(shifts, day, schedule, false);
									roster.rulePenalty = roster.rulePenalty + delta;
									LocalSearch counter = this.search;
									long count = counter.EvaluationCount;
									counter.EvaluationCount = count + 1;
									if (bestShift == unassigned || ELTERO.NRP.Core.Dbl.LT(roster.rulePenalty, bestPenalty))
									{
										bestShift = shift;
										bestDay = day;
										bestPenalty = roster.rulePenalty;
									}
									roster.ReleaseAssignments(schedule, day, shifts);
									roster.rulePenalty = roster.rulePenalty - delta;
								}
							}
							if (bestShift != unassigned)
							{
								shifts[0] = bestShift;
								roster.ApplyAssignments(schedule, shifts, bestDay);
								roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(shifts, bestDay, schedule, true);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Block search over the employee's schedule. The horizon is split into windows of 14 days
		/// when it exceeds 42 days, otherwise one window covering it all; for 56 days the windows
		/// start at days 0, 14, 28 and 42. In each window every editable shift the person may work
		/// is tried on every day, the single lowest total penalty is committed, and whole rounds
		/// repeat while any window committed a change. A round is skipped and the search ends as
		/// soon as the filter reports Active or Matches at its start.
		/// </summary>
		internal void OptimizeBlocks(EmployeeSchedule schedule)
		{
			Roster roster = schedule.Context;
			int dayCount = roster.problem.DayCount;
			int windowLength = (dayCount > 42 ? 14 : dayCount);
			// With no editable shift indices there is nothing to try, so the method returns before
			// the first round.
			if (checker.editableDayIndices.Length == 0)
			{
				return;
			}
			bool improved = true;
			while (improved)
			{
				improved = false;
				if (this.filter.Active || this.filter.Matches())
				{
					break;
				}
				for (int i = 0; i <= dayCount - 1; i = i + windowLength)
				{
					// The bar starts at the current total, so only a trial that strictly lowers
					// the penalty can be committed.
					double bestPenalty = schedule.Context.GetTotalPenalty();
					int[] bestShifts = null;
					int bestDay = 0;
					for (int j = 0; j < this.checker.editableDayIndices.Length; j++)
					{
						int shift = this.checker.editableDayIndices[j];
						if (schedule.Person.CanWorkDay(shift))
						{
							// k is the block length; the loop runs only for k equal to 1, so every
							// candidate is a single day.
							for (int k = 1; k <= 1; k++)
							{
								int end = i + windowLength;
								if (end > dayCount)
								{
									end = dayCount;
								}
								// Keeps the last start day inside the window and the horizon.
								// Example: window start 42, length 14, 56 days gives end 56, then
								// 56 minus 1 plus 1, so days 42 to 55 are tried.
								end = end - k + 1;
								for (int l = i; l < end; l++)
								{
									if (this.checker.employeeHasLockedDays[schedule.Person.EmployeeIndex])
									{
										bool locked = false;
										for (int n = 0; n < k; n++)
										{
											// A day is skipped when it is fixed and either the
											// person has no combination rules or the day is a
											// fixed day off; a fixed day for a person with
											// combination rules can still take an extra shift.
											if (schedule.Person.FixedDays[l + n] && (!schedule.Person.HasCombinationRules || schedule.Person.FixedUnassigned[l + n]))
											{
												locked = true;
												break;
											}
										}
										if (locked)
										{
											continue;
										}
									}
									int[] candidate = new int[k];
									for (int o = 0; o < k; o++)
									{
										candidate[o] = shift;
									}
									bool blocked = false;
									for (int p = 0; p < candidate.Length; p++)
									{
										// Here a true result from CanAssign rules out the start
										// day.
										if (schedule.CanAssign(l + p, shift))
										{
											blocked = true;
											break;
										}
									}
									if (blocked)
									{
										continue;
									}
									// The employee cost and roster total are saved because
									// ApplyWithBudget rescores them; restoring both after release
									// keeps the trial from leaking into the next comparison.
									double savedCost = schedule.Cost;
									double savedTotal = roster.totalPenalty;
									roster.ApplyAssignments(schedule, candidate, l);
									double delta = roster.ComputeDelta(candidate, l, schedule, false);
									roster.rulePenalty = roster.rulePenalty + delta;
									// Rescores the days of the block against the current best,
									// which the following GetTotalPenalty comparison then reads.
									schedule.ApplyWithBudget(bestPenalty, l, l + k - 1, false);
									LocalSearch counter = this.search;
									long count = counter.EvaluationCount;
									counter.EvaluationCount = count + 1;
									if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), bestPenalty))
									{
										// bestShifts is reused when its length already matches and
										// copied element by element, since candidate is a fresh
										// array on each trial.
										if (bestShifts == null || bestShifts.Length != candidate.Length)
										{
											bestShifts = new int[candidate.Length];
										}
										for (int q = 0; q < candidate.Length; q++)
										{
											bestShifts[q] = candidate[q];
										}
										bestPenalty = roster.GetTotalPenalty();
										bestDay = l;
									}
									roster.ReleaseAssignments(schedule, l, candidate);
									schedule.Cost = savedCost;
									roster.totalPenalty = savedTotal;
									roster.rulePenalty = roster.rulePenalty - delta;
								}
							}
						}
					}
					if (bestShifts != null)
					{
						roster.ApplyAssignments(schedule, bestShifts, bestDay);
						roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(bestShifts, bestDay, schedule, true);
						// After committing the winner the whole schedule is rescored, so the next
						// window compares against an up-to-date total.
						schedule.RescoreAll();
						improved = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// One requirement row: what it targets, its label, value coupling, time range and sense, plus
	/// amount, threshold, strategy and display text. Threshold defaults to -1, Strategy to
	/// Constraint and Active to true.
	/// </summary>
	internal class RequirementLine
	{
		internal double Threshold = -1;

		internal Objective.FunctionKind Strategy = Objective.FunctionKind.Constraint;

		internal bool Active = true;

		internal string TargetName;

		internal string LabelText;

		internal TimeWindow Range;

		internal Objective.ArgumentSource RangeBound;

		internal Objective.Scope TargetSort;

		internal Objective.Coupling ValueType;

		internal Objective.Sense Classification;

		internal double Amount;

		internal string Heading;

		internal string Note;

		internal bool Inverted;

		internal RequirementLine(string targetName, Objective.Scope targetSort, string labelText, Objective.Coupling valueType, TimeWindow range, Objective.Sense classification)
		{
			TargetName = targetName;
			TargetSort = targetSort;
			LabelText = labelText;
			ValueType = valueType;
			Range = range;
			Classification = classification;
		}

		/// <summary>
		/// Copies every field into a new RequirementLine; the constructor takes the identifying
		/// fields and the initializer the rest.
		/// </summary>
		internal RequirementLine Clone()
		{
			return new RequirementLine(this.TargetName, this.TargetSort, this.LabelText, this.ValueType, this.Range, this.Classification)
			{
				Threshold = this.Threshold,
				Inverted = this.Inverted,
				Active = this.Active,
				Amount = this.Amount,
				Strategy = this.Strategy,
				Heading = this.Heading,
				Note = this.Note,
				RangeBound = this.RangeBound
			};
		}

		/// <summary>
		/// Turns the coupling key into display text: Independent gives an empty string, Shared
		/// gives the skill's name, Exclusive gives the group's skill names. An unknown skill key is
		/// shown as the key itself and an unknown group as "SkillGroup: " plus the key; a null key
		/// or any other coupling gives an empty string.
		/// </summary>
		internal static string DescribeValue(Objective.Coupling coupling, string key, Calendar problem)
		{
			if (coupling == Objective.Coupling.Independent)
			{
				return "";
			}
			if (coupling == Objective.Coupling.Shared)
			{
				if (key == null)
				{
					return "";
				}
				Skill skill = problem.FindSkill(key);
				if (skill == null)
				{
					return key;
				}
				else
				{
					return skill.Name;
				}
			}
			else
			{
				if (coupling == Objective.Coupling.Exclusive)
				{
					if (key == null)
					{
						return "";
					}
					SkillGroup skillGroup = problem.FindSkillGroup(key);
					if (skillGroup == null)
					{
						return "SkillGroup: " + key;
					}
					else
					{
						return skillGroup.SkillNames();
					}
				}
				return "";
			}
		}

		/// <summary>
		/// Global targets are described by shift type and Personal targets by shift group. Daily
		/// targets give the range start and end joined by " - ", followed by " from " and the shift
		/// type or group when RangeBound is Variable or VariableList. Any other scope, or a Daily
		/// line with no range, gives an empty string.
		/// </summary>
		internal string Describe(Calendar problem)
		{
			if (this.TargetSort == Objective.Scope.Global)
			{
				return RequirementLine.DescribeShiftType(problem, this.TargetName);
			}
			if (this.TargetSort == Objective.Scope.Personal)
			{
				return RequirementLine.DescribeShiftGroup(problem, this.TargetName);
			}
			if (this.TargetSort != Objective.Scope.Daily)
			{
				return "";
			}
			if (this.Range == null)
			{
				return "";
			}
			string text = string.Concat(this.Range.Start.ToString(), " - ", this.Range.End.ToString());
			if (this.RangeBound == Objective.ArgumentSource.Variable)
			{
				text = string.Concat(text, " from ", RequirementLine.DescribeShiftType(problem, this.TargetName));
			}
			else if (this.RangeBound == Objective.ArgumentSource.VariableList)
			{
				text = string.Concat(text, " from ", RequirementLine.DescribeShiftGroup(problem, this.TargetName));
			}
			return text;
		}

		/// <summary>
		/// Falls back to the raw key when no shift group matches, so the description is never lost.
		/// </summary>
		private static string DescribeShiftGroup(Calendar problem, string key)
		{
			if (key == null)
			{
				return "";
			}
			ShiftGroup group = problem.FindShiftGroup(key);
			if (group == null)
			{
				return key;
			}
			else
			{
				return group.Describe();
			}
		}

		/// <summary>
		/// Same fallback as DescribeShiftGroup, using the shift type's DisplayName when one is
		/// found.
		/// </summary>
		private static string DescribeShiftType(Calendar problem, string key)
		{
			if (key == null)
			{
				return "";
			}
			ShiftType shiftType = problem.FindShiftType(key);
			if (shiftType == null)
			{
				return key;
			}
			else
			{
				return shiftType.DisplayName;
			}
		}
	}

	/// <summary>
	/// A set of requirement lines that applies either to one weekday or to one day index; Selector
	/// records which constructor was used and so which of Weekday or Index holds the value.
	/// </summary>
	internal class DayRule
	{
		internal DayRule.Kind Selector;

		internal DayOfWeek Weekday;

		internal int Index;

		internal List<RequirementLine> Entries = new List<RequirementLine>();

		internal DayRule(DayOfWeek weekday)
		{
			this.Selector = DayRule.Kind.ByWeekday;
			this.Weekday = weekday;
		}

		internal DayRule(int index)
		{
			this.Selector = DayRule.Kind.ByIndex;
			this.Index = index;
		}

		internal enum Kind
		{
			ByWeekday = 0,
			ByIndex = 1
		}
	}

	/// <summary>
	/// Collects one employee's requests, pattern and pairing rules, groups, exclusions and allowed
	/// shift types against a Calendar, dropping entries that cannot apply.
	/// </summary>
	public class EmployeeData
	{
		internal Calendar Source;

		internal bool AllowOverlap = false;

		internal bool HasErrors;

		internal bool IsComplete = false;

		internal List<ResourceLimit> ShiftRequests = new List<ResourceLimit>();

		internal List<PatternRequirement> Assignments = new List<PatternRequirement>();

		internal List<ConditionalRule> PairingRules = new List<ConditionalRule>();

		internal List<ResourceAssignment> Groups = new List<ResourceAssignment>();

		internal List<ResourceAssignment> Exclusions = new List<ResourceAssignment>();

		internal List<List<int>> DayCombinations = new List<List<int>>();

		internal bool Enabled = true;

		internal readonly string Name = "";

		internal string Description = "";

		internal List<ShiftType> ShiftTypes = new List<ShiftType>();

		internal List<ShiftType> AllowedShiftTypes = new List<ShiftType>();

		internal List<DailyRestRule> PatternRequirements = new List<DailyRestRule>();

		internal List<RestConstraint> PatternSets = new List<RestConstraint>();

		internal EmployeeData(string name, Calendar source)
		{
			this.Name = name;
			this.Source = source;
		}

		/// <summary>
		/// Rejects null, a Minimize requirement with MatchCount 0, and one whose day range is empty
		/// once clamped to the horizon. Example with 28 days: days -3 to 40 clamp to 0 to 27 and
		/// pass, while 30 to 35 clamp to 30 to 27 and are rejected. The clamping only decides that
		/// check; the requirement is then narrowed by NarrowDays and rejected if Maximize with
		/// MatchCount at least CountDays. ConditionalVar requirements skip both count checks.
		/// </summary>
		internal bool TryAddAssignment(PatternRequirement requirement)
		{
			if (requirement == null)
			{
				return false;
			}
			if (requirement.Function != RosterConstraint.ConstraintKind.ConditionalVar && requirement.MatchMode == RosterConstraint.OptimizationSense.Minimize && requirement.MatchCount == 0)
			{
				return false;
			}
			int firstDay = requirement.FirstDay;
			int lastDay = requirement.LastDay;
			if (firstDay < 0)
			{
				firstDay = 0;
			}
			if (lastDay >= this.Source.DayCount)
			{
				lastDay = this.Source.DayCount - 1;
			}
			if (firstDay > lastDay)
			{
				return false;
			}
			requirement.NarrowDays(this.Source);
			if (requirement.Function != RosterConstraint.ConstraintKind.ConditionalVar && requirement.MatchMode == RosterConstraint.OptimizationSense.Maximize && requirement.MatchCount >= requirement.CountDays())
			{
				return false;
			}
			requirement.IsRelaxed();
			this.Assignments.Add(requirement);
			return true;
		}

		/// <summary>
		/// Same filtering as TryAddAssignment for a resource limit, with a zero Threshold under
		/// Minimize standing for a zero count; rejected limits are dropped without a result.
		/// </summary>
		internal void AddRequest(ResourceLimit limit)
		{
			if (limit == null)
			{
				return;
			}
			if (limit.Kind != RosterConstraint.ConstraintKind.ConditionalVar && limit.Comparison == RosterConstraint.OptimizationSense.Minimize && ELTERO.NRP.Core.Dbl.EQ(limit.Threshold, 0.0))
			{
				return;
			}
			int fromDay = limit.FromDay;
			int toDay = limit.ToDay;
			if (fromDay < 0)
			{
				fromDay = 0;
			}
			if (toDay >= this.Source.DayCount)
			{
				toDay = this.Source.DayCount - 1;
			}
			if (fromDay > toDay)
			{
				return;
			}
			this.ShiftRequests.Add(limit);
		}

		/// <summary>
		/// Parses condition and consequence; if either does not parse, nothing is added and false
		/// is returned.
		/// </summary>
		internal bool AddPairingRule(string condition, string consequence, bool flag, double weight, string label)
		{
			ConditionExpression conditionExpression = ConditionExpression.Parse(condition);
			if (conditionExpression == null)
			{
				return false;
			}
			ConditionExpression consequenceExpression = ConditionExpression.Parse(consequence);
			if (consequenceExpression == null)
			{
				return false;
			}
			this.PairingRules.Add(new ConditionalRule(conditionExpression, consequenceExpression, flag, weight, label));
			return true;
		}
	}

	/// <summary>
	/// A parsed solution: metadata strings, the list of shift assignments read from it, and the
	/// Roster built from them once Apply has run.
	/// </summary>
	public class ScheduleSolution
	{
		internal string PeriodFile;

		internal string DateFound;

		internal string FoundBy;

		internal string SystemName;

		internal string CpuName;

		internal string Algorithm;

		internal string CpuTime;

		internal string Comment;

		private Roster roster;

		private string identifier;

		private List<ShiftAssignment> shifts;

		internal ScheduleSolution(string identifier)
		{
			this.identifier = identifier;
			this.shifts = new List<ShiftAssignment>();
		}

		public string Identifier()
		{
			return this.identifier;
		}

		/// <summary>
		/// Null until Apply has been called with the problem.
		/// </summary>
		public Roster Roster()
		{
			return this.roster;
		}

		internal void AddShift(ShiftAssignment assignment)
		{
			this.shifts.Add(assignment);
		}

		internal List<ShiftAssignment> ShiftList()
		{
			return this.shifts;
		}

		/// <summary>
		/// Builds a fresh Roster for the problem, places every recorded assignment in order, lets
		/// each employee drop combinations it cannot hold, and recalculates penalties last so they
		/// reflect the final assignments. Failed placements are logged and skipped.
		/// </summary>
		internal void Apply(Calendar problem)
		{
			this.roster = new Roster(problem);
			foreach (ShiftAssignment assignment in this.ShiftList())
			{
				ScheduleSolution.AssignShift(this.roster, assignment);
			}
			foreach (EmployeeSchedule employee in this.roster.employees)
			{
				employee.UnassignInvalidCombos();
			}
			this.roster.Recalculate();
		}

		/// <summary>
		/// Looks up the employee, then places either a single shift type or a whole shift block. A
		/// block covers consecutive days from assignment.Day, one array of shift types per offset;
		/// a block of three days starting at day 5 fills days 5, 6 and 7. Null entries are skipped,
		/// and a failed day does not stop the rest, but the result is then false.
		/// </summary>
		internal static bool AssignShift(Roster roster, ShiftAssignment assignment)
		{
			ShiftBlock block;
			bool allAssigned;
			int i;
			EmployeeSchedule schedule = roster.FindEmployee(assignment.EmployeeId);
			if (schedule == null)
			{
				Logger.Log(string.Concat("Warning: Unable to assign shift. Unknown EmployeeID: ", assignment.EmployeeId));
				return false;
			}
			if (assignment.IsBlock)
			{
				block = roster.problem.FindShiftBlock(assignment.ShiftId);
				if (block == null)
				{
					Logger.Log(string.Concat("Warning: Unable to assign ShiftBlock. Unknown ShiftBlockID: ", assignment.ShiftId));
					return false;
				}
				allAssigned = true;
				for (i = 0; i < block.ShiftsByDay.Length; i++)
				{
					int day = assignment.Day + i;
					ShiftType[] shiftTypes = block.ShiftsByDay[i];
					for (int j = 0; j < shiftTypes.Length; j++)
					{
						ShiftType shiftType = shiftTypes[j];
						if (shiftType != null && !ScheduleSolution.AssignShiftOnDay(schedule, shiftType, day))
						{
							allAssigned = false;
						}
					}
				}
				return allAssigned;
			}
			else
			{
				ShiftType shiftType = roster.problem.FindShiftType(assignment.ShiftId);
				if (shiftType == null)
				{
					Logger.Log(string.Concat("Warning: Unable to assign shift. Unknown ShiftTypeID: ", assignment.ShiftId));
					return false;
				}
				else
				{
					return ScheduleSolution.AssignShiftOnDay(schedule, shiftType, assignment.Day);
				}
			}
		}

		/// <summary>
		/// Refuses, with a logged warning, a day outside the horizon, a fixed day off, or a shift
		/// type the person may not work unless the day is fixed. A person without combination rules
		/// holds one shift per day: an existing different shift logs a warning, and the same shift
		/// returns false quietly. With combination rules a shift already flagged on that day
		/// returns false without a warning.
		/// </summary>
		private static bool AssignShiftOnDay(EmployeeSchedule schedule, ShiftType shiftType, int day)
		{
			Roster roster = schedule.Context;
			if (!roster.problem.IsValidDay(day))
			{
				Logger.Log(string.Concat("Warning: Unable to assign shift. Day : '", day.ToString(), "' outside of scheduling range."));
				return false;
			}
			if (schedule.Person.FixedUnassigned[day])
			{
				Logger.Log(string.Concat("Warning: Unable to assign shift on day ", day.ToString(), " to employee ", schedule.Person.Id, " because the day is a fixed day off."));
				return false;
			}
			if (!schedule.Person.FixedDays[day] && !schedule.Person.CanWorkDay(shiftType.Index))
			{
				Logger.Log(string.Concat("Warning: Unable to assign shift on day ", day.ToString(), " to employee ", schedule.Person.Id, " because the employee is not allowed to work ShiftType: ", shiftType.Code, "."));
				return false;
			}
			if (!schedule.Person.HasCombinationRules)
			{
				if (schedule.Assignments[day] != roster.unassignedShift)
				{
					if (schedule.Assignments[day] != shiftType.Index)
					{
						Logger.Log(string.Concat("Warning: Unable to assign shift. Employee ", schedule.Person.Id, " cannot work multiple shifts per day."));
					}
					return false;
				}
			}
			else if (schedule.AssignedFlags[day * roster.problem.ShiftTypeCount() + shiftType.Index])
			{
				return false;
			}
			roster.ApplyAssignments(schedule, new int[] { shiftType.Index }, day);
			return true;
		}
	}

	/// <summary>
	/// One assignment read from a solution: the day, the employee identifier, and the identifier of
	/// a shift type or, when IsBlock is set, of a shift block.
	/// </summary>
	internal class ShiftAssignment
	{
		internal int Day;

		internal bool IsBlock;

		internal string EmployeeId = "";

		internal string ShiftId = "";

		internal ShiftAssignment(int day, string employeeId, string shiftId, bool isBlock)
		{
			this.Day = day;
			this.EmployeeId = employeeId;
			this.ShiftId = shiftId;
			this.IsBlock = isBlock;
		}
	}
}
