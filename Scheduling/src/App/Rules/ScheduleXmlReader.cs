/*
 * Parses a scheduling problem from XML into a SchedulingPeriod. ScheduleXmlReader first scans the
 * whole document to record which direct children of the root exist. It then reads those sections
 * in a fixed order (dates, shift types, tasks, shift groups, contracts, employees, expressions,
 * requests, fixed assignments), rebuilding the XmlReader from the stream start whenever a section
 * lies behind the current position. Later sections resolve IDs that earlier ones registered on the
 * period, and employees resolve contract IDs against contracts held by the reader itself. Bad
 * items are logged as warnings and dropped, while an exception anywhere aborts the whole read and
 * yields null.
 */
using Candidates;
using Constraints;
using Scheduling;
using NORRELIX.ScheduleSolver.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Linq.Expressions;
using System.Linq;

namespace App.Rules
{
	/// <summary>
	/// Holds per-instance state across a read: the index of top-level section names, the contracts
	/// read so far and the cache of merged contract groups. ReadSchedule resets only the section
	/// index (inside IndexTopLevelElements) and the expression counter, so contracts and
	/// contractGroups accumulate over successive reads on the same instance. Most element readers
	/// are static and receive the period and reader explicitly; only the contract-related readers
	/// need instance state.
	/// </summary>
	internal class ScheduleXmlReader
	{
		/// <summary>
		/// One candidate start for a pattern. DayIndex is a period day index, or for weekday
		/// targets the first index in the period that falls on that weekday. Kind tells
		/// StartPattern how to read the entry. Weekday is filled only for weekday targets and Date
		/// only for date targets; other fields keep their defaults.
		/// </summary>
		class DayTarget
		{
			internal DayOfWeek Weekday;

			internal DateTime Date;

			internal int DayIndex;

			internal StartPattern.StartDayType Kind;

			internal DayTarget()
			{
			}
		}

		/// <summary>
		/// Pairs a weekday with the offset, 0 to 6, from the period start to that weekday's first
		/// occurrence, as produced by ParseWeekday from GetWeekdayOffsets.
		/// </summary>
		class WeekdayIndex
		{
			internal DayOfWeek Weekday;

			internal int Index;

			internal WeekdayIndex(DayOfWeek weekday, int index)
			{
				Weekday = weekday;
				Index = index;
			}
		}

		/// <summary>
		/// Days from the period start to the first occurrence of each weekday, each in 0..6, filled
		/// as a whole table by GetWeekdayOffsets for one start weekday.
		/// </summary>
		class WeekdayOffsets
		{
			internal int MondayOffset { get; set; }

			internal int TuesdayOffset { get; set; }

			internal int WednesdayOffset { get; set; }

			internal int ThursdayOffset { get; set; }

			internal int FridayOffset { get; set; }

			internal int SaturdayOffset { get; set; }

			internal int SundayOffset { get; set; }

			internal WeekdayOffsets()
			{
			}
		}

		/// <summary>
		/// Result of ReadWeight: the TaskCategory chosen from the function attribute and the
		/// numeric weight from the element content.
		/// </summary>
		class WeightSpec
		{
			internal TaskCategory Function;

			internal double Weight;

			internal WeightSpec(TaskCategory function, double weight)
			{
				Function = function;
				Weight = weight;
			}
		}

		/// <summary>
		/// Invariant layouts for date and time text; DateFormat is the one used when echoing a
		/// rejected date back into a warning, so the log shows the same layout on every machine.
		/// </summary>
		internal const string DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss";

		internal const string DateFormat = "yyyy-MM-dd";

		internal const string TimeFormat = "HH:mm:ss";

		/// <summary>
		/// Name of the document root; each rewind reads forward to this element before searching
		/// for a section beneath it.
		/// </summary>
		internal const string RootElementName = "ScheduleSolver";

		/// <summary>
		/// Every number and date parsed with an explicit culture here uses the invariant culture,
		/// so a decimal separator is always '.'; the TimeSpan.Parse calls pass no culture at all.
		/// </summary>
		internal static CultureInfo Culture = CultureInfo.InvariantCulture;

		/// <summary>
		/// Names of elements seen at depth 1, i.e. direct children of the root, in the current
		/// document. Rebuilt by IndexTopLevelElements at the start of each read and consulted by
		/// MoveToSection so an absent section costs no rewind. Only the keys matter; every stored
		/// value is true.
		/// </summary>
		private Dictionary<string, bool> topLevelElements = new Dictionary<string, bool>();

		/// <summary>
		/// Contracts keyed by ID, filled by ReadContract through AddContract and looked up by
		/// ReadEmployee and GetContractGroup. Because ReadSchedule never clears it, a second
		/// document read by the same instance sees the first document's contracts and duplicate IDs
		/// are refused.
		/// </summary>
		private Dictionary<string, ScheduleModel> contracts = new Dictionary<string, ScheduleModel>();

		/// <summary>
		/// Cache of merged contract groups, one per distinct set of contract IDs, so employees
		/// holding the same contracts share one ScheduleContext and the constraint objects built
		/// for it.
		/// </summary>
		private List<ScheduleContext> contractGroups = new List<ScheduleContext>();

		/// <summary>
		/// When true, obsolete element and attribute names still parse but each use also logs a
		/// warning; the flag is handed down to most read methods.
		/// </summary>
		internal bool WarnObsolete;

		/// <summary>
		/// Maximum number of Expr entries per ReadSchedule call whose source text is copied onto
		/// the RuleTemplate; with the field's default of 0 no entry keeps its text.
		/// </summary>
		internal int ExpressionLimit;

		/// <summary>
		/// Number of Expr entries that have kept their source text in the current read; reset at
		/// the start of ReadSchedule and compared with ExpressionLimit.
		/// </summary>
		private int expressionCount;

		internal ScheduleXmlReader()
		{
		}

		/// <summary>
		/// Opens the file for shared reading, parses it through ReadSchedule and records the path
		/// as the period's Title. Any exception on the way, including one from opening the file, is
		/// caught, logged with its message and turned into a null result, and the stream is
		/// disposed on both paths.
		/// </summary>
		internal SchedulingPeriod LoadFile(string path)
		{
			FileStream stream = null;
			try
			{
				// FileShare.Read lets other readers open the same file while it is being parsed;
				// writers are refused for that time.
				stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
				// The StreamReader detects the encoding from the file, and CreateReader later uses
				// its CurrentEncoding preamble length to rewind past any byte-order mark.
				StreamReader streamReader = new StreamReader(stream);
				SchedulingPeriod period = ReadSchedule(streamReader);
				period.Title = path;
				// Disposing the FileStream also releases the file for writers; the StreamReader
				// wrapping it is not disposed separately.
				stream?.Dispose();
				return period;
			}
			catch (Exception ex)
			{
				Log.Write("Error: " + ex.Message);
				stream?.Dispose();
				return null;
			}
		}

		/// <summary>
		/// Parses XML held in memory by encoding it as UTF-8 into a MemoryStream, giving
		/// ReadSchedule the seekable stream it needs, since CreateReader seeks the base stream back
		/// to the start several times. Errors are logged and return null just as in LoadFile.
		/// </summary>
		internal SchedulingPeriod LoadFromString(string xml)
		{
			StreamReader streamReader = null;
			try
			{
				streamReader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
				SchedulingPeriod period = ReadSchedule(streamReader);
				// No file path exists for in-memory input, so Title is set to null.
				period.Title = null;
				streamReader?.Dispose();
				return period;
			}
			catch (Exception ex)
			{
				Log.Write("Error: " + ex.Message);
				streamReader?.Dispose();
				return null;
			}
		}

		/// <summary>
		/// Reads a whole document into a new SchedulingPeriod. The XmlReader is rebuilt more than
		/// once: one full pass indexes the section names, a second reader walks the sections, and
		/// MoveToSection may rebuild it again when a section lies earlier in the file, which is why
		/// reader travels by ref. The section order here is a dependency order: tasks may create
		/// shift types, groups need shift types, contracts need shift types and groups, employees
		/// need contracts, and requests and fixed assignments need employees and tasks. Returns
		/// null when the end date precedes the start date or on any exception.
		/// </summary>
		internal SchedulingPeriod ReadSchedule(StreamReader streamReader)
		{
			// Restarting the counter makes ExpressionLimit apply to each document separately.
			expressionCount = 0;
			XmlReader reader = null;
			try
			{
				// The first reader is consumed completely by IndexTopLevelElements, so a fresh
				// reader positioned at the stream start is created before reading sections.
				CreateReader(ref reader, streamReader);
				IndexTopLevelElements(reader);
				CreateReader(ref reader, streamReader);
				reader.ReadToFollowing(RootElementName);
				reader.GetAttribute("ID");
				string infoLabel = reader.GetAttribute("InfoLabel");
				// Stepping past the root start tag leaves the reader on the first child, where
				// MoveToSection's sibling search begins.
				reader.ReadStartElement(RootElementName);
				// The results of MoveToSection are not checked for StartDate and EndDate, so both
				// elements are expected to be present.
				MoveToSection(ref reader, streamReader, "StartDate");
				DateTime startDate = DateTime.Parse(reader.ReadElementContentAsString(), Culture);
				MoveToSection(ref reader, streamReader, "EndDate");
				DateTime endDate = DateTime.Parse(reader.ReadElementContentAsString(), Culture);
				// Time of day is dropped so the period covers whole days; a start given with 08:30
				// becomes midnight of the same day.
				startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day);
				endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day);
				// Equal start and end dates are accepted; only an end strictly before the start is
				// rejected.
				if (startDate > endDate)
				{
					Log.Write("Error: End date is earlier than start date (" + DescribePosition(reader) + ").");
					return null;
				}
				SchedulingPeriod period = new SchedulingPeriod(startDate, endDate);
				period.Name = infoLabel;
				// Shift types are read before tasks because ReadTask looks up its ShiftType by ID
				// and registers a new shift type only when none is found.
				if (MoveToSection(ref reader, streamReader, "ShiftTypes"))
				{
					ReadShiftTypes(reader, period, WarnObsolete);
				}
				// Both the obsolete <Shifts> and the current <Tasks> section may be present; tasks
				// from each are added to the same period.
				if (MoveToSection(ref reader, streamReader, "Shifts"))
				{
					if (WarnObsolete)
					{
						Log.Write("Warning: <Shifts> element is obsolete. It has been renamed <Tasks>  (" + DescribePosition(reader) + ").");
					}
					ReadTasks(reader, period, WarnObsolete, "Shifts");
				}
				if (MoveToSection(ref reader, streamReader, "Tasks"))
				{
					ReadTasks(reader, period, WarnObsolete, "Tasks");
				}
				// When ReadShiftTypes set no shift options, for example because <ShiftTypes> is
				// absent, a generated shift type becomes the only option so later code always has
				// one. Shift types created on the fly by ReadTask are registered but not made
				// options, so they do not prevent this.
				if (period.ShiftOptionCount == 0)
				{
					string shiftId = period.CreateShiftTypeId();
					Shift defaultShift = new Shift(shiftId);
					defaultShift.ShortName = shiftId;
					defaultShift.Color = "SkyBlue";
					period.SetShiftOptions(new Shift[1]
					{
						defaultShift
					});
					period.AddShiftType(defaultShift);
					period.ResortShiftTypes();
				}
				// Shift groups come after shift types because ReadShiftGroup resolves its members
				// by shift type ID, and before contracts, whose attributes may name a group.
				if (MoveToSection(ref reader, streamReader, "ShiftGroups"))
				{
					ReadShiftGroups(reader, period);
				}
				if (MoveToSection(ref reader, streamReader, "Contracts"))
				{
					ReadContracts(reader, period, WarnObsolete);
				}
				// Employees follow contracts whatever their order in the file, because
				// ReadEmployee checks each ContractID against the contracts already read.
				if (MoveToSection(ref reader, streamReader, "Employees"))
				{
					ReadEmployees(reader, period, WarnObsolete);
				}
				if (MoveToSection(ref reader, streamReader, "Expressions"))
				{
					ReadExpressions(reader, period);
				}
				// The obsolete request sections are still processed, before <Requests>, and all of
				// them add to the same per-employee on/off data through ShiftTypeOnOffConstraint.
				if (MoveToSection(ref reader, streamReader, "DayOffRequests"))
				{
					if (WarnObsolete)
					{
						Log.Write("Warning: <DayOffRequests> element is obsolete, use <Requests> instead  (" + DescribePosition(reader) + ").");
					}
					ReadDayOffRequests(reader, period, WarnObsolete);
				}
				if (MoveToSection(ref reader, streamReader, "DayOnRequests"))
				{
					if (WarnObsolete)
					{
						Log.Write("Warning: <DayOnRequests> element is obsolete, use <Requests> instead  (" + DescribePosition(reader) + ").");
					}
					ReadDayOnRequests(reader, period, WarnObsolete);
				}
				if (MoveToSection(ref reader, streamReader, "ShiftOffRequests"))
				{
					if (WarnObsolete)
					{
						Log.Write("Warning: <ShiftOffRequests> element is obsolete, use <Requests> instead  (" + DescribePosition(reader) + ").");
					}
					ReadShiftOffRequests(reader, period, WarnObsolete);
				}
				if (MoveToSection(ref reader, streamReader, "ShiftOnRequests"))
				{
					if (WarnObsolete)
					{
						Log.Write("Warning: <ShiftOnRequests> element is obsolete, use <Requests> instead  (" + DescribePosition(reader) + ").");
					}
					ReadShiftOnRequests(reader, period, WarnObsolete);
				}
				if (MoveToSection(ref reader, streamReader, "Requests"))
				{
					ReadRequests(reader, period, WarnObsolete);
				}
				// These lists stay empty when <FixedAssignments> is absent; BuildSchedule receives
				// them either way.
				List<TaskPlacement> assigned = new List<TaskPlacement>();
				List<TaskPlacement> excluded = new List<TaskPlacement>();
				List<ScheduleWindow> blocked = new List<ScheduleWindow>();
				// An empty <FixedAssignments/> has no end tag, so a single Read moves past it
				// instead of the start/end pair used for the non-empty form.
				if (MoveToSection(ref reader, streamReader, "FixedAssignments"))
				{
					if (reader.IsEmptyElement)
					{
						reader.Read();
					}
					else
					{
						reader.ReadStartElement("FixedAssignments");
						ReadFixedAssignments(reader, period, assigned, excluded, blocked, WarnObsolete);
						reader.ReadEndElement();
					}
				}
				// BuildSchedule runs after every section has been read, so fixed assignments can
				// refer to any task and employee defined anywhere in the file.
				period.BuildSchedule(assigned, excluded, blocked);
				return period;
			}
			catch (Exception ex)
			{
				Log.Write("Error: " + ex.Message);
				Log.Write(ex.StackTrace);
				return null;
			}
		}

		/// <summary>
		/// Rewinds the shared StreamReader and creates a new XmlReader over it. The base stream is
		/// positioned just past as many bytes as the current encoding's preamble, and
		/// DiscardBufferedData drops text the StreamReader had already buffered from the old
		/// position; without it the new reader would start mid-document. Fragment conformance
		/// accepts input with more than one top-level node. Whitespace and comments are ignored so
		/// the loops elsewhere, which compare reader.Name with element and end-tag names, only ever
		/// land on elements and end tags.
		/// </summary>
		private void CreateReader(ref XmlReader reader, StreamReader streamReader)
		{
			byte[] preamble = streamReader.CurrentEncoding.GetPreamble();
			streamReader.BaseStream.Seek(preamble == null ? 0 : preamble.Length, SeekOrigin.Begin);
			streamReader.DiscardBufferedData();
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ConformanceLevel = ConformanceLevel.Fragment;
			settings.IgnoreWhitespace = true;
			settings.IgnoreComments = true;
			reader = XmlReader.Create(streamReader, settings);
		}

		/// <summary>
		/// Reads the whole document once and records each element name found at depth 1. depth
		/// counts open non-empty elements: 0 outside the root, 1 directly inside it. Example: for
		/// &lt;ScheduleSolver&gt;&lt;Tasks/&gt;&lt;Employees&gt;&lt;Employee/&gt;&lt;/Employees&gt;&lt;/ScheduleSolver&gt;
		/// it records Tasks and Employees but not Employee. The reader is left at the end of the
		/// stream.
		/// </summary>
		private void IndexTopLevelElements(XmlReader reader)
		{
			int depth = 0;
			topLevelElements.Clear();
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (depth == 1)
					{
						topLevelElements[reader.Name] = true;
					}
					// Empty elements produce no EndElement node, so incrementing for them would
					// leave depth permanently too high.
					if (!reader.IsEmptyElement)
					{
						depth++;
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					depth--;
				}
			}
		}

		/// <summary>
		/// Puts the reader on the named direct child of the root and returns true, or returns false
		/// when the index shows no such section. It first accepts the current node or a following
		/// sibling with that name; if the section lies behind the current position, it rebuilds the
		/// reader from the stream start and searches downward from the root. This lets ReadSchedule
		/// visit sections in its own order whatever order the file uses, at the cost of a reparse
		/// for each backward jump.
		/// </summary>
		private bool MoveToSection(ref XmlReader reader, StreamReader streamReader, string name)
		{
			if (!topLevelElements.ContainsKey(name))
			{
				return false;
			}
			// After the previous section's closing tag is consumed the reader usually sits on the
			// next sibling already, so the current name is checked before scanning forward.
			if (reader.Name.Equals(name, StringComparison.Ordinal) || reader.ReadToNextSibling(name))
			{
				return true;
			}
			// Reaching this point means the section precedes the current position; the stream is
			// rewound and the reader recreated.
			CreateReader(ref reader, streamReader);
			reader.ReadToFollowing(RootElementName);
			return reader.ReadToDescendant(name);
		}

		/// <summary>
		/// Skips the current element with all its children, so a loop that meets an unknown element
		/// still advances to the next sibling.
		/// </summary>
		private static void SkipElement(XmlReader reader)
		{
			reader.Skip();
		}

		/// <summary>
		/// Runs with the reader just inside &lt;FixedAssignments&gt; and loops over
		/// &lt;Employee&gt; children until the closing tag. Each employee's children fill three
		/// lists: &lt;Task&gt; or &lt;Shift&gt; fixes a task to the employee, &lt;NotTask&gt; or
		/// &lt;NotShift&gt; excludes one, and &lt;NoShift&gt; with Start and End blocks a time
		/// window. Unknown employees or task IDs produce warnings and their entries are dropped
		/// while parsing continues; every element is still consumed.
		/// </summary>
		private void ReadFixedAssignments(XmlReader reader, SchedulingPeriod period, List<TaskPlacement> assigned, List<TaskPlacement> excluded, List<ScheduleWindow> blocked, bool warnObsolete)
		{
			// The end tag </FixedAssignments> carries the same name, so the loop stops there and
			// the caller consumes it.
			while (!reader.Name.Equals("FixedAssignments", StringComparison.Ordinal))
			{
				// The ID attribute must be read while the reader still sits on the start tag,
				// before ReadStartElement moves past it.
				string employeeId = reader.GetAttribute("ID");
				reader.ReadStartElement("Employee");
				// The obsolete <EmployeeID> child, when it is the first child, replaces the value
				// of the ID attribute.
				if (reader.Name.Equals("EmployeeID", StringComparison.Ordinal))
				{
					if (warnObsolete)
					{
						Log.Write("Warning: <EmployeeID> element in <Employee> is obsolete. Use the ID attribute instead  (" + DescribePosition(reader) + ").");
					}
					employeeId = reader.ReadElementContentAsString("EmployeeID", "");
				}
				ModelContext employee = period.FindEmployee(employeeId);
				if (employee == null)
				{
					Log.Write("Warning: Employee ID: '" + employeeId + "' in FixedAssignments not defined in Employees (" + DescribePosition(reader) + ").");
				}
				// The inner loop runs until the reader reaches </Employee>.
				while (!reader.Name.Equals("Employee", StringComparison.Ordinal))
				{
					string elementName = reader.Name;
					if (elementName.Equals("NoShift", StringComparison.Ordinal))
					{
						reader.ReadStartElement("NoShift");
						// Start and End are read in that order as the first two children of
						// <NoShift>.
						DateTime blockStart = DateTime.Parse(reader.ReadElementContentAsString("Start", ""), Culture);
						DateTime blockEnd = DateTime.Parse(reader.ReadElementContentAsString("End", ""), Culture);
						// Windows of zero or negative length are dropped without a warning, as are
						// windows for an unknown employee.
						if (employee != null && blockStart < blockEnd)
						{
							blocked.Add(new ScheduleWindow(employee, blockStart, blockEnd));
						}
						reader.ReadEndElement();
						continue;
					}
					if (elementName.Equals("Task", StringComparison.Ordinal) || elementName.Equals("Shift", StringComparison.Ordinal))
					{
						// The optional shiftID attribute is passed unchanged into the
						// TaskPlacement and may be null.
						string taskId = reader.GetAttribute("ID");
						string shiftId = reader.GetAttribute("shiftID");
						// A task element without an ID is skipped without any warning.
						if (taskId == null)
						{
							SkipElement(reader);
							continue;
						}
						TimeBlock task = period.FindTask(taskId);
						if (task == null)
						{
							Log.Write("Warning: " + elementName + " ID: '" + taskId + "' in FixedAssignments is not defined (" + DescribePosition(reader) + ").");
						}
						// Only the attributes carry data; a non-empty element is consumed as a
						// start tag immediately followed by its end tag.
						if (reader.IsEmptyElement)
						{
							reader.Read();
						}
						else
						{
							reader.ReadStartElement(elementName);
							reader.ReadEndElement();
						}
						// A placement is recorded only when both the employee and the task were
						// found; warnings for either have already been logged.
						if (employee != null && task != null)
						{
							TaskPlacement placement = new TaskPlacement(employee, task, shiftId);
							assigned.Add(placement);
						}
						continue;
					}
					// Any name other than NoShift, Task, Shift, NotTask and NotShift reaches this
					// check.
					if (!elementName.Equals("NotTask", StringComparison.Ordinal) && !elementName.Equals("NotShift", StringComparison.Ordinal))
					{
						Log.Write("Warning: Unknown element <" + reader.Name + ">  (" + DescribePosition(reader) + ").");
						SkipElement(reader);
						continue;
					}
					string excludedId = reader.GetAttribute("ID");
					TimeBlock excludedTask = period.FindTask(excludedId);
					if (excludedTask == null)
					{
						Log.Write("Warning: " + elementName + " ID: '" + excludedId + "' in FixedAssignments is not defined (" + DescribePosition(reader) + ").");
					}
					if (reader.IsEmptyElement)
					{
						reader.Read();
					}
					else
					{
						reader.ReadStartElement(elementName);
						reader.ReadEndElement();
					}
					// Exclusions are stored as placements with a null shift ID, since only the
					// task is excluded.
					if (employee != null && excludedTask != null)
					{
						TaskPlacement exclusion = new TaskPlacement(employee, excludedTask, null);
						excluded.Add(exclusion);
					}
				}
				// Consumes </Employee> before the outer loop looks at the next child.
				reader.ReadEndElement();
			}
		}

		/// <summary>
		/// Reads every &lt;Contract&gt; under &lt;Contracts&gt;; each ReadContract call consumes
		/// one whole element, so the loop advances without further reads here.
		/// </summary>
		private void ReadContracts(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			reader.ReadStartElement("Contracts");
			while (!reader.Name.Equals("Contracts", StringComparison.Ordinal))
			{
				ReadContract(reader, period, warnObsolete);
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Builds one ScheduleModel from a &lt;Contract&gt; element by filling its lists according
		/// to child element names, then stores it under its ID. No solver constraint is built here:
		/// GetContractGroup later merges these lists across all contracts of an employee. Unknown
		/// children are logged and skipped. The contract is stored only after its end tag is
		/// consumed, and a duplicate ID is refused, which logs one warning inside AddContract and
		/// another here.
		/// </summary>
		private void ReadContract(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			string contractId = reader.GetAttribute("ID");
			ScheduleModel contract = new ScheduleModel(contractId);
			// The description defaults to the ID until a <Label> child replaces it.
			contract.Description = contractId;
			if (reader.IsEmptyElement)
			{
				reader.Read();
				if (!AddContract(contract))
				{
					Log.Write("Warning: Unable to add contract '" + contractId + "' because a contract with the same ID already exists (" + DescribePosition(reader) + ").");
				}
				return;
			}
			reader.ReadStartElement("Contract");
			while (!reader.Name.Equals("Contract", StringComparison.Ordinal))
			{
				if (reader.Name.Equals("Label", StringComparison.Ordinal))
				{
					string label = reader.ReadElementContentAsString();
					contract.Description = label;
					continue;
				}
				// Each limit is read by ReadShiftLength, which returns a Qualification for
				// units="ShiftLength" and a LengthConstraint for work-time units; the two kinds go
				// into the Qualifications and Skills lists respectively.
				if (reader.Name.Equals("ShiftLengths", StringComparison.Ordinal))
				{
					if (reader.IsEmptyElement)
					{
						reader.Read();
						continue;
					}
					reader.ReadStartElement("ShiftLengths");
					while (!reader.Name.Equals("ShiftLengths", StringComparison.Ordinal))
					{
						// A null result means the limit was invalid; its element has already been
						// consumed, so the loop just moves on.
						object lengthLimit = ReadShiftLength(reader, period);
						if (lengthLimit == null)
						{
							continue;
						}
						if (lengthLimit is Qualification)
						{
							contract.Qualifications.Add((Qualification)lengthLimit);
						}
						else if (lengthLimit is LengthConstraint)
						{
							contract.Skills.Add((LengthConstraint)lengthLimit);
						}
					}
					reader.ReadEndElement();
					continue;
				}
				// Start-time limits go into HardConstraints with isStart true; end-time limits
				// below go into SoftConstraints. Each limit carries its own hard flag, set by
				// ReadTimeLimit or ReadTimeRange.
				if (reader.Name.Equals("ShiftStartTimes", StringComparison.Ordinal))
				{
					if (reader.IsEmptyElement)
					{
						reader.Read();
						continue;
					}
					// The parent name is only used inside obsolete-element warnings from
					// ReadTimeRangeElement.
					string startParent = reader.Name;
					reader.ReadStartElement("ShiftStartTimes");
					while (!reader.Name.Equals("ShiftStartTimes", StringComparison.Ordinal))
					{
						ReadTimeRangeElement(reader, period, contract.HardConstraints, true, warnObsolete, startParent);
					}
					reader.ReadEndElement();
					continue;
				}
				if (reader.Name.Equals("ShiftEndTimes", StringComparison.Ordinal))
				{
					if (reader.IsEmptyElement)
					{
						reader.Read();
						continue;
					}
					string endParent = reader.Name;
					reader.ReadStartElement("ShiftEndTimes");
					while (!reader.Name.Equals("ShiftEndTimes", StringComparison.Ordinal))
					{
						ReadTimeRangeElement(reader, period, contract.SoftConstraints, false, warnObsolete, endParent);
					}
					reader.ReadEndElement();
					continue;
				}
				// Each <Shift> child becomes a ManualAssignment holding separate start and end
				// windows.
				if (reader.Name.Equals("ShiftStartEndTimes", StringComparison.Ordinal))
				{
					if (reader.IsEmptyElement)
					{
						reader.Read();
						continue;
					}
					reader.ReadStartElement("ShiftStartEndTimes");
					while (!reader.Name.Equals("ShiftStartEndTimes", StringComparison.Ordinal))
					{
						ReadStartEndTimes(reader, period, contract.ManualAssignments);
					}
					reader.ReadEndElement();
					continue;
				}
				// Each <TimeUnits> child yields up to two rules, Min in slot 0 and Max in slot 1;
				// a null array means the block was rejected.
				if (reader.Name.Equals("Workload", StringComparison.Ordinal))
				{
					reader.ReadStartElement("Workload");
					while (!reader.Name.Equals("Workload", StringComparison.Ordinal))
					{
						WorkloadRule[] rules = ReadTimeUnits(reader, period, warnObsolete);
						if (rules == null)
						{
							continue;
						}
						foreach (WorkloadRule rule in rules)
						{
							if (rule != null)
							{
								// A Min rule (Kind Unassigned) whose limit equals 0 within
								// FloatComparer's tolerance is not added; every Max rule and every
								// non-zero Min rule is considered.
								if (rule.Kind != TaskLabel.Unassigned || !FloatComparer.AreEqual(rule.Limit, 0.0))
								{
									// The bounds are clamped only for the emptiness test: with 28
									// days, FirstDay -3 becomes 0 and LastDay 40 becomes 27. The
									// rule itself keeps its own FirstDay and LastDay.
									int firstDay = rule.FirstDay < 0 ? 0 : rule.FirstDay;
									int lastDay = rule.LastDay >= period.DayCount ? period.DayCount - 1 : rule.LastDay;
									if (firstDay <= lastDay)
										contract.Availabilities.Add(rule);
								}
							}
						}
					}
					reader.ReadEndElement();
					continue;
				}
				// The element's presence sets Strict to true, and an on attribute can override
				// that using XML boolean syntax (true, false, 1, 0).
				if (reader.Name.Equals("MultipleShiftsPerDay", StringComparison.Ordinal))
				{
					contract.Strict = true;
					string multipleShiftsOn = reader.GetAttribute("on");
					if (multipleShiftsOn != null)
					{
						contract.Strict = XmlConvert.ToBoolean(multipleShiftsOn);
					}
					if (reader.IsEmptyElement)
					{
						reader.Read();
						continue;
					}
					reader.ReadStartElement("MultipleShiftsPerDay");
					while (!reader.Name.Equals("MultipleShiftsPerDay", StringComparison.Ordinal))
					{
						if (reader.Name.Equals("MinRestTime", StringComparison.Ordinal))
						{
							double.Parse(reader.ReadElementContentAsString("MinRestTime", ""), Culture);
							continue;
						}
						// A <ValidGroup> lists shift type IDs in <Shift> children; their indices
						// form one SortedIndexKey in Comments, which GetContractGroup turns into a
						// MultipleShiftsPerDayConstraint.
						if (reader.Name.Equals("ValidGroup", StringComparison.Ordinal))
						{
							if (reader.IsEmptyElement)
							{
								reader.Read();
								continue;
							}
							reader.ReadStartElement("ValidGroup");
							bool groupValid = true;
							List<int> groupShiftIds = new List<int>();
							while (!reader.Name.Equals("ValidGroup", StringComparison.Ordinal))
							{
								string groupShiftId = reader.ReadElementContentAsString("Shift", "");
								Shift groupShift = period.FindShiftType(groupShiftId);
								// One unknown shift type invalidates the whole group, though the
								// remaining children are still read so the reader stays aligned.
								if (groupShift == null)
								{
									Log.Write("Warning: Unable to add ShiftType: '" + groupShiftId + "' to ValidGroup because the ShiftType is not defined. ValidGroup will not be used. (" + DescribePosition(reader) + ").");
									groupValid = false;
								}
								else
								{
									groupShiftIds.Add(groupShift.Index);
								}
							}
							reader.ReadEndElement();
							// An all-unknown or empty group adds nothing.
							if (groupValid && groupShiftIds.Count > 0)
							{
								contract.Comments.Add(new SortedIndexKey(groupShiftIds));
							}
							continue;
						}
						Log.Write("Warning: Unknown element <" + reader.Name + ">  (" + DescribePosition(reader) + ").");
						SkipElement(reader);
					}
					reader.ReadEndElement();
					continue;
				}
				// Same presence-means-on rule as MultipleShiftsPerDay, stored in Locked; a
				// non-empty element is expected to have no children.
				if (reader.Name.Equals("MultipleTasksPerShift", StringComparison.Ordinal))
				{
					contract.Locked = true;
					string multipleTasksOn = reader.GetAttribute("on");
					if (multipleTasksOn != null)
					{
						contract.Locked = XmlConvert.ToBoolean(multipleTasksOn);
					}
					if (reader.IsEmptyElement)
					{
						reader.Read();
						continue;
					}
					reader.ReadStartElement("MultipleTasksPerShift");
					reader.ReadEndElement();
					continue;
				}
				// The obsolete <Patterns> form is parsed by ReadPatterns and lands in
				// PinnedGroups, the same list <Sequence> uses.
				if (reader.Name.Equals("Patterns", StringComparison.Ordinal))
				{
					if (warnObsolete)
					{
						Log.Write("Warning: <Patterns> element in <Contract> is obsolete. Use <Sequence> instead  (" + DescribePosition(reader) + ").");
					}
					ReadPatterns(reader, period, contract.PinnedGroups);
					continue;
				}
				if (reader.Name.Equals("Sequence", StringComparison.Ordinal))
				{
					ReadSequenceConstraints(reader, period, contract.PinnedGroups);
					continue;
				}
				// A plain <MinRestTime> with neither restPeriods above 1 nor a resolved shift list
				// sets the contract's single Options value, and a later one replaces it. Otherwise
				// it becomes one more MinRestTimeMultiPeriodParams in Notes. Example:
				// restPeriods="2" with content 11 and no shift lists gives
				// MinRestTimeMultiPeriodParams(11, 2, null, null).
				if (reader.Name.Equals("MinRestTime", StringComparison.Ordinal))
				{
					reader.GetAttribute("splitShiftRest");
					string restPeriodsText = reader.GetAttribute("restPeriods");
					string minRestShiftsText = reader.GetAttribute("restShifts");
					string minRestAppliesText = reader.GetAttribute("shifts");
					int[] minRestShiftIds = null;
					int[] minRestAppliesIds = null;
					int restPeriods = 1;
					if (minRestShiftsText != null)
					{
						// An unresolvable list only logs a warning and leaves the array null,
						// which counts as no list when choosing between the two forms below.
						List<Shift> minRestShifts = ResolveShiftTypes(SplitList(minRestShiftsText), period, reader);
						if (minRestShifts == null)
						{
							Log.Write("Warning: '" + minRestShiftsText + "' is not a valid shift set, shift type or list of shift types (" + DescribePosition(reader) + ").");
						}
						else if (minRestShifts.Count > 0)
						{
							minRestShiftIds = new int[minRestShifts.Count];
							for (int index = 0; index < minRestShifts.Count; index++)
							{
								minRestShiftIds[index] = minRestShifts[index].Index;
							}
						}
					}
					if (minRestAppliesText != null)
					{
						List<Shift> minRestApplies = ResolveShiftTypes(SplitList(minRestAppliesText), period, reader);
						if (minRestApplies == null)
						{
							Log.Write("Warning: '" + minRestAppliesText + "' is not a valid shift set, shift type or list of shift types (" + DescribePosition(reader) + ").");
						}
						else if (minRestApplies.Count > 0)
						{
							minRestAppliesIds = new int[minRestApplies.Count];
							for (int index = 0; index < minRestApplies.Count; index++)
							{
								minRestAppliesIds[index] = minRestApplies[index].Index;
							}
						}
					}
					if (restPeriodsText != null)
					{
						restPeriods = int.Parse(restPeriodsText, Culture);
					}
					// The content is read last, after all attributes, because reading it moves the
					// reader off the element.
					double minRestHours = double.Parse(reader.ReadElementContentAsString(), Culture);
					if (restPeriods <= 1 && (minRestShiftIds == null || minRestShiftIds.Length == 0) && (minRestAppliesIds == null || minRestAppliesIds.Length == 0))
					{
						contract.Options = new MinRestTimeConstraint(minRestHours);
					}
					else
					{
						MinRestTimeMultiPeriodParams multiPeriodRest = new MinRestTimeMultiPeriodParams(minRestHours, restPeriods, minRestShiftIds, minRestAppliesIds);
						contract.Notes.Add(multiPeriodRest);
					}
					continue;
				}
				// This branch handles every remaining name except MinRestInPeriod and
				// RestBetweenDates; those two fall through to the rest-period code after it.
				if (!reader.Name.Equals("MinRestInPeriod", StringComparison.Ordinal) && !reader.Name.Equals("RestBetweenDates", StringComparison.Ordinal))
				{
					// DailyRest without a weight attribute is hard with weight 0; with a weight it
					// is soft. restShifts may name one shift type, one shift group, or a comma
					// list of shift types; a name that cannot be resolved drops the whole
					// constraint, while leaving restShifts out keeps the shift list null.
					if (reader.Name.Equals("DailyRest", StringComparison.Ordinal))
					{
						string dailyWeightText = reader.GetAttribute("weight");
						string dailyLabel = reader.GetAttribute("label");
						string dailyRestShiftsText = reader.GetAttribute("restShifts");
						string dayStartText = reader.GetAttribute("dayStart");
						string nextDayExceptionText = reader.GetAttribute("nextDayException");
						string nextDayExceptionsText = reader.GetAttribute("nextDayExceptions");
						List<Shift> dailyRestShifts = null;
						bool dailyValid = true;
						TimeSpan dayStart;
						if (dayStartText != null)
						{
							// dayStart is a TimeSpan string such as 06:00; it defaults to
							// midnight.
							dayStart = TimeSpan.Parse(dayStartText);
						}
						else
						{
							dayStart = new TimeSpan(0L);
						}
						double dailyWeight;
						bool dailyIsHard;
						if (dailyWeightText == null)
						{
							dailyWeight = 0.0;
							dailyIsHard = true;
						}
						else
						{
							dailyWeight = double.Parse(dailyWeightText, Culture);
							dailyIsHard = false;
						}
						string exceptionsText;
						bool exceptionIncludesOff;
						int[] exceptionShiftIds;
						if (dailyRestShiftsText != null)
						{
							List<string> restShiftNames = SplitList(dailyRestShiftsText);
							if (restShiftNames.Count == 1)
							{
								string restShiftName = restShiftNames[0];
								Shift restShift = period.FindShiftType(restShiftName);
								if (restShift != null)
								{
									dailyRestShifts = new List<Shift>
									{
										restShift
									};
								}
								else
								{
									ShiftSet restGroup = period.FindShiftGroup(restShiftName);
									if (restGroup != null)
									{
										dailyRestShifts = new List<Shift>(restGroup.Shifts);
									}
									else
									{
										Log.Write("Warning: '" + restShiftName + "' is not a defined ShiftType or ShiftGroup ID (" + DescribePosition(reader) + "). The DailyRest constraint will not be added.");
										dailyValid = false;
									}
								}
							}
							else if (restShiftNames.Count > 1)
							{
								List<Shift> resolvedRestShifts = ResolveShiftTypes(restShiftNames, period, reader);
								if (resolvedRestShifts != null)
								{
									dailyRestShifts = resolvedRestShifts;
								}
								else
								{
									Log.Write("Warning: '" + dailyRestShiftsText + "' is not a valid list of shift type IDs (" + DescribePosition(reader) + "). The DailyRest constraint will not be added.");
									dailyValid = false;
								}
							}
						}
						// The current nextDayExceptions attribute takes precedence; the obsolete
						// nextDayException is used only when the current one is absent.
						exceptionsText = null;
						if (nextDayExceptionsText != null)
						{
							exceptionsText = nextDayExceptionsText;
						}
						if (nextDayExceptionText != null)
						{
							if (exceptionsText == null)
							{
								exceptionsText = nextDayExceptionText;
							}
							if (warnObsolete)
							{
								Log.Write("Warning: 'nextDayException' attribute in <DailyRest> is obsolete. Use 'nextDayExceptions' instead  (" + DescribePosition(reader) + ").");
							}
						}
						exceptionIncludesOff = false;
						exceptionShiftIds = null;
						if (exceptionsText != null)
						{
							List<string> exceptionNames = SplitList(exceptionsText);
							// A "-" entry means the exceptions include a day off; it is removed
							// before shift lookup, so "-,N" gives exceptionIncludesOff true and
							// the list ["N"].
							if (exceptionNames.RemoveAll(name => name.Equals("-", StringComparison.Ordinal)) > 0)
							{
								exceptionIncludesOff = true;
							}
							// When only "-" was given the remaining list is empty,
							// ResolveShiftTypes returns null, and exceptionShiftIds stays null.
							List<Shift> exceptionShifts = ResolveShiftTypes(exceptionNames, period, reader);
							if (exceptionShifts != null)
							{
								exceptionShiftIds = new int[exceptionShifts.Count];
								int position = 0;
								if (exceptionShifts != null)
								{
									foreach (Shift exceptionShift in exceptionShifts)
									{
										exceptionShiftIds[position++] = exceptionShift.Index;
									}
								}
							}
						}
						double dailyRestHours = double.Parse(reader.ReadElementContentAsString("DailyRest", ""), Culture);
						// Each unit of the content becomes 6e+8 ticks; at 100 ns per tick that is
						// 60 seconds, so a content of 660 gives 660 × 6e+8 ticks, which equals 11
						// hours.
						long dailyRestTicks = (long)(6e+8 * dailyRestHours);
						// The element content has already been consumed, so an invalid constraint
						// is simply not added and the reader is positioned on the next child.
						if (dailyValid)
						{
							int[] dailyRestShiftIds = null;
							if (dailyRestShifts != null && dailyRestShifts.Count > 0)
							{
								dailyRestShiftIds = new int[dailyRestShifts.Count];
								for (int index = 0; index < dailyRestShifts.Count; index++)
								{
									dailyRestShiftIds[index] = dailyRestShifts[index].Index;
								}
							}
							DayOff dailyRest = new DayOff(dayStart, dailyWeight, dailyLabel, dailyRestShiftIds, dailyRestTicks, exceptionShiftIds, dailyIsHard, exceptionIncludesOff);
							contract.DaysOff.Add(dailyRest);
						}
						continue;
					}
					// ReadUseIfNeeded itself offers the constraint to PinnedGroups through
					// SequenceConstraint.TryAdd; the returned object is additionally kept in
					// TaskGroups, which GetContractGroup wraps in a UseIfNeededConstraint.
					if (reader.Name.Equals("UseIfNeeded", StringComparison.Ordinal))
					{
						SequenceConstraint useIfNeeded = ReadUseIfNeeded(reader, period, contract.PinnedGroups);
						if (useIfNeeded != null)
						{
							contract.TaskGroups.Add(useIfNeeded);
						}
						continue;
					}
					// Min variants use TaskLabel.Unassigned and Max variants TaskLabel.Assigned;
					// the last argument selects the run-length (Seq) encoding over the total
					// count.
					if (reader.Name.Equals("MinTot", StringComparison.Ordinal))
					{
						ReadTotalLimit(reader, period, contract.PinnedGroups, TaskLabel.Unassigned, false);
						continue;
					}
					if (reader.Name.Equals("MaxTot", StringComparison.Ordinal))
					{
						ReadTotalLimit(reader, period, contract.PinnedGroups, TaskLabel.Assigned, false);
						continue;
					}
					if (reader.Name.Equals("MinSeq", StringComparison.Ordinal))
					{
						ReadTotalLimit(reader, period, contract.PinnedGroups, TaskLabel.Unassigned, true);
						continue;
					}
					if (reader.Name.Equals("MaxSeq", StringComparison.Ordinal))
					{
						ReadTotalLimit(reader, period, contract.PinnedGroups, TaskLabel.Assigned, true);
						continue;
					}
					// The obsolete MinWeekends and MaxWeekends read as totals, like their Tot
					// replacements, unless an isSeq attribute overrides that inside
					// ReadWeekendLimit.
					if (reader.Name.Equals("MinWeekends", StringComparison.Ordinal))
					{
						if (warnObsolete)
						{
							Log.Write("Warning: '<MinWeekends>' element in <Contract> is obsolete. Use <MinTotWeekends or <MinSeqWeekends> instead  (" + DescribePosition(reader) + ").");
						}
						ReadWeekendLimit(reader, period, contract.Locations, true, TaskLabel.Unassigned, warnObsolete);
						continue;
					}
					if (reader.Name.Equals("MaxWeekends", StringComparison.Ordinal))
					{
						if (warnObsolete)
						{
							Log.Write("Warning: '<MaxWeekends>' element in <Contract> is obsolete. Use <MaxTotWeekends> or <MaxSeqWeekends> instead  (" + DescribePosition(reader) + ").");
						}
						ReadWeekendLimit(reader, period, contract.Locations, true, TaskLabel.Assigned, warnObsolete);
						continue;
					}
					if (reader.Name.Equals("MinTotWeekends", StringComparison.Ordinal))
					{
						ReadWeekendLimit(reader, period, contract.Locations, true, TaskLabel.Unassigned, warnObsolete);
						continue;
					}
					if (reader.Name.Equals("MaxTotWeekends", StringComparison.Ordinal))
					{
						ReadWeekendLimit(reader, period, contract.Locations, true, TaskLabel.Assigned, warnObsolete);
						continue;
					}
					if (reader.Name.Equals("MinSeqWeekends", StringComparison.Ordinal))
					{
						ReadWeekendLimit(reader, period, contract.Locations, false, TaskLabel.Unassigned, warnObsolete);
						continue;
					}
					if (reader.Name.Equals("MaxSeqWeekends", StringComparison.Ordinal))
					{
						ReadWeekendLimit(reader, period, contract.Locations, false, TaskLabel.Assigned, warnObsolete);
						continue;
					}
					Log.Write("Warning: Unknown element <" + reader.Name + ">  (" + DescribePosition(reader) + ").");
					SkipElement(reader);
					continue;
				}
				// Both MinRestInPeriod and the obsolete RestBetweenDates reach this code and build
				// the same RestPeriodConstraint.
				if (warnObsolete && reader.Name.Equals("RestBetweenDates", StringComparison.Ordinal))
				{
					Log.Write("Warning: <RestBetweenDates> element in <Contract> is obsolete. Use <MinRestInPeriod> instead  (" + DescribePosition(reader) + ").");
				}
				string restElementName = reader.Name;
				string restWeightText = reader.GetAttribute("weight");
				string restLabel = reader.GetAttribute("label");
				string restStartText = reader.GetAttribute("start");
				string restEndText = reader.GetAttribute("end");
				string restSplitText = reader.GetAttribute("splitShiftRest");
				string restShiftsText = reader.GetAttribute("restShifts");
				bool restIsHard = true;
				bool restSplitShift = restSplitText != null && XmlConvert.ToBoolean(restSplitText);
				// start and end are required: DateTime.Parse throws on a missing attribute, which
				// aborts the whole load.
				DateTime restStart = DateTime.Parse(restStartText, Culture);
				DateTime restEnd = DateTime.Parse(restEndText, Culture);
				int[] restShiftIds = null;
				if (restShiftsText != null)
				{
					List<Shift> restShifts = ResolveShiftTypes(SplitList(restShiftsText), period, reader);
					if (restShifts == null)
					{
						Log.Write("Warning: '" + restShiftsText + "' is not a valid shift set, shift type or list of shift types (" + DescribePosition(reader) + ").");
					}
					else if (restShifts.Count > 0)
					{
						restShiftIds = new int[restShifts.Count];
						for (int restIndex = 0; restIndex < restShifts.Count; restIndex++)
						{
							restShiftIds[restIndex] = restShifts[restIndex].Index;
						}
					}
				}
				// As with DailyRest, the presence of a weight attribute is what makes the
				// constraint soft.
				double restWeight;
				if (restWeightText == null)
				{
					restWeight = 0.0;
				}
				else
				{
					restWeight = double.Parse(restWeightText, Culture);
					restIsHard = false;
				}
				double restHours = double.Parse(reader.ReadElementContentAsString(restElementName, ""), Culture);
				// Same conversion as DailyRest: each unit of content is 6e+8 ticks, i.e. 60
				// seconds.
				TimeSpan restDuration = new TimeSpan((long)(6e+8 * restHours));
				// The window is rejected only when it ends at or before the period start, or when
				// its first day index is at or past DayCount; a window overlapping either edge of
				// the period is kept.
				int restFirstDay = period.GetDayIndex(restStart);
				int restLastDay = period.GetDayIndex(restEnd);
				if (restEnd <= period.StartDate || restFirstDay >= period.DayCount)
				{
					Log.Write("Warning: Not adding " + restElementName + " constraint. Start and end times are outside planning horizon (start=" + restStart.ToString("G") + " end=" + restEnd.ToString("G") + ") (" + DescribePosition(reader) + ").");
					continue;
				}
				RestPeriodConstraint restConstraint = new RestPeriodConstraint(restFirstDay, restLastDay, restStart, restEnd, restWeight, restLabel, restDuration, restSplitShift, restIsHard, restShiftIds);
				contract.TaskTemplates.Add(restConstraint);
			}
			// Consumes </Contract> before the contract is stored, so the reader has moved on even
			// when AddContract refuses a duplicate.
			reader.ReadEndElement();
			if (!AddContract(contract))
			{
				Log.Write("Warning: Unable to add contract '" + contractId + "' because a contract with the same ID already exists (" + DescribePosition(reader) + ").");
			}
		}

		/// <summary>
		/// Turns a list of IDs into shift types. A single ID is tried first as a shift group,
		/// expanded to its members, then as a shift type. Several IDs must all be shift types, with
		/// unknown and repeated ones warned about and skipped. Returns null for an empty list, an
		/// unresolvable single ID, or a list where nothing resolves. Example: ["D","X","D"] with
		/// only D defined gives [D] and two warnings.
		/// </summary>
		internal static List<Shift> ResolveShiftTypes(List<string> ids, SchedulingPeriod period, XmlReader reader)
		{
			// Callers pass SplitList output, so an attribute such as ", ," arrives here empty.
			if (ids.Count == 0)
			{
				return null;
			}
			if (ids.Count == 1)
			{
				string id = ids[0];
				ShiftSet group = period.FindShiftGroup(id);
				if (group != null)
				{
					// A copy is returned so callers can modify the list without altering the
					// group's own shift array.
					return new List<Shift>(group.Shifts);
				}
				Shift shift = period.FindShiftType(id);
				if (shift != null)
				{
					return new List<Shift>
					{
						shift
					};
				}
				Log.Write("Warning: '" + id + "' is not a defined ShiftType or ShiftGroup ID (" + DescribePosition(reader) + ").");
				return null;
			}
			List<Shift> shifts = new List<Shift>(ids.Count);
			foreach (string shiftId in ids)
			{
				Shift listedShift = period.FindShiftType(shiftId);
				if (listedShift == null)
				{
					Log.Write("Warning: Undefined ShiftType: '" + shiftId + "' (" + DescribePosition(reader) + ").");
				}
				else if (shifts.Contains(listedShift))
				{
					Log.Write("Warning: Duplicate ShiftType: '" + shiftId + "' (" + DescribePosition(reader) + ").");
				}
				else
				{
					shifts.Add(listedShift);
				}
			}
			if (shifts.Count > 0)
			{
				return shifts;
			}
			return null;
		}

		/// <summary>
		/// Parses one &lt;TimeUnits&gt; block into a two-slot array, slot 0 for the Min rule and
		/// slot 1 for the Max rule, either null when absent. The day window defaults to the whole
		/// period and can be narrowed by PeriodStart/PeriodEnd (index or date) or the obsolete
		/// Region forms; the last bound read wins. Any out-of-period bound, or an end before the
		/// start, discards both rules and returns null.
		/// </summary>
		internal static WorkloadRule[] ReadTimeUnits(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			int firstDay = 0;
			int lastDay = period.DayCount - 1;
			WorkloadRule minRule = null;
			WorkloadRule maxRule = null;
			WorkloadRule[] rules = new WorkloadRule[2];
			bool invalid = false;
			reader.ReadStartElement("TimeUnits");
			while (!reader.Name.Equals("TimeUnits", StringComparison.Ordinal))
			{
				if (reader.Name.Equals("Min", StringComparison.Ordinal))
				{
					minRule = ReadWorkloadRule(reader, period);
					// The side is set after ReadWorkloadRule returns, so that method does not need
					// to know whether it is reading a Min or a Max.
					minRule.Kind = TaskLabel.Unassigned;
					continue;
				}
				if (reader.Name.Equals("Max", StringComparison.Ordinal))
				{
					maxRule = ReadWorkloadRule(reader, period);
					maxRule.Kind = TaskLabel.Assigned;
					continue;
				}
				if (reader.Name.Equals("PeriodStart", StringComparison.Ordinal))
				{
					string startText = reader.ReadElementContentAsString();
					int startIndex;
					// TryReadPeriodIndex accepts either a day index or a date and logs its own
					// warning on failure.
					if (TryReadPeriodIndex(reader, startText, period, out startIndex))
						firstDay = startIndex;
					else
						invalid = true;
					continue;
				}
				if (reader.Name.Equals("PeriodEnd", StringComparison.Ordinal))
				{
					string endText = reader.ReadElementContentAsString();
					int endIndex;
					if (TryReadPeriodIndex(reader, endText, period, out endIndex))
						lastDay = endIndex;
					else
						invalid = true;
					continue;
				}
				if (reader.Name.Equals("RegionStart", StringComparison.Ordinal))
				{
					if (warnObsolete)
					{
						Log.Write("Warning: <RegionStart> element in <TimeUnits> is obsolete. Use <PeriodStart> instead  (" + DescribePosition(reader) + ").");
					}
					int regionStart = int.Parse(reader.ReadElementContentAsString(), Culture);
					int dayCount = period.DayCount;
					if (0 <= regionStart && regionStart < dayCount)
						firstDay = regionStart;
					else
					{
						Log.Write("Warning: TimeUnits->RegionStart '" + regionStart + "' is outside of the planning period (" + DescribePosition(reader) + ").");
						invalid = true;
					}
					continue;
				}
				if (reader.Name.Equals("RegionStartDate", StringComparison.Ordinal))
				{
					if (warnObsolete)
					{
						Log.Write("Warning: <RegionStartDate> element in <TimeUnits> is obsolete. Use <PeriodStart> instead  (" + DescribePosition(reader) + ").");
					}
					DateTime regionStartDate = DateTime.Parse(reader.ReadElementContentAsString(), Culture);
					if (period.IsInPeriod(regionStartDate))
						firstDay = period.GetDayIndex(regionStartDate);
					else
					{
						Log.Write("Warning: TimeUnits->RegionStartDate '" + regionStartDate.ToString(DateFormat, Culture) + "' is outside of the planning period (" + DescribePosition(reader) + ").");
						invalid = true;
					}
					continue;
				}
				if (reader.Name.Equals("RegionEnd", StringComparison.Ordinal))
				{
					if (warnObsolete)
					{
						Log.Write("Warning: <RegionEnd> element in <TimeUnits> is obsolete. Use <PeriodEnd> instead  (" + DescribePosition(reader) + ").");
					}
					int regionEnd = int.Parse(reader.ReadElementContentAsString(), Culture);
					int dayTotal = period.DayCount;
					if (0 <= regionEnd && regionEnd < dayTotal)
						lastDay = regionEnd;
					else
					{
						Log.Write("Warning: TimeUnits->RegionEnd '" + regionEnd + "' is outside of the planning period (" + DescribePosition(reader) + ").");
						invalid = true;
					}
					continue;
				}
				if (reader.Name.Equals("RegionEndDate", StringComparison.Ordinal))
				{
					if (warnObsolete)
					{
						Log.Write("Warning: <RegionEndDate> element in <TimeUnits> is obsolete. Use <PeriodEnd> instead  (" + DescribePosition(reader) + ").");
					}
					DateTime regionEndDate = DateTime.Parse(reader.ReadElementContentAsString(), Culture);
					if (period.IsInPeriod(regionEndDate))
						lastDay = period.GetDayIndex(regionEndDate);
					else
					{
						Log.Write("Warning: TimeUnits->RegionEndDate '" + regionEndDate.ToString(DateFormat, Culture) + "' is outside of the planning period (" + DescribePosition(reader) + ").");
						invalid = true;
					}
					continue;
				}
				Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
				SkipElement(reader);
			}
			reader.ReadEndElement();
			// Returning null only after ReadEndElement keeps the reader past </TimeUnits> even for
			// a rejected block.
			if (invalid)
			{
				return null;
			}
			// Example: PeriodStart 10 and PeriodEnd 5 give a reversed window, which is logged and
			// returns null.
			if (lastDay < firstDay)
			{
				Log.Write("Warning: Workload period end '" + lastDay + "' is before the period start '" + firstDay + "' (" + DescribePosition(reader) + ").");
				return null;
			}
			// The window is copied onto the rules only now, replacing the whole-period window
			// ReadWorkloadRule gave them.
			if (minRule != null)
			{
				minRule.FirstDay = firstDay;
				minRule.LastDay = lastDay;
				rules[0] = minRule;
			}
			if (maxRule != null)
			{
				maxRule.FirstDay = firstDay;
				maxRule.LastDay = lastDay;
				rules[1] = maxRule;
			}
			return rules;
		}

		/// <summary>
		/// Reads a &lt;Min&gt; or &lt;Max&gt; inside &lt;TimeUnits&gt;. Defaults: hard, weight
		/// 10000, linear function (Neutral), limit 0, work-time measure, counted without
		/// byShiftEndTime. A &lt;Weight&gt; child makes the rule soft, and its function attribute
		/// maps Linear, Quadratic and Constant to TaskCategory Neutral, Warning and Highlight. A
		/// &lt;Resource&gt; child points the rule at a named resource registered on the period.
		/// </summary>
		private static WorkloadRule ReadWorkloadRule(XmlReader reader, SchedulingPeriod period)
		{
			WorkloadRule rule = new WorkloadRule(0, period.DayCount - 1);
			reader.ReadStartElement();
			rule.Weight = 10000.0;
			rule.Function = TaskCategory.Neutral;
			rule.Limit = 0.0;
			rule.ByShiftEnd = false;
			rule.Measure = WorkloadRule.WorkloadMeasure.WorkTime;
			rule.IsHard = true;
			// The loop ends at the closing </Min> or </Max> tag.
			while (!reader.Name.Equals("Max", StringComparison.Ordinal) && !reader.Name.Equals("Min", StringComparison.Ordinal))
			{
				// Note is overwritten with the ID attribute of each child in turn, so it ends as
				// the last child's ID, or null when that child has none.
				rule.Note = reader.GetAttribute("ID");
				if (reader.Name.Equals("Count", StringComparison.Ordinal))
				{
					// Unit names are matched case-insensitively; an unknown unit only warns and
					// keeps the previous measure.
					string units = reader.GetAttribute("units");
					if (units != null)
					{
						if (units.Equals("ShiftLength", StringComparison.OrdinalIgnoreCase))
						{
							rule.Measure = WorkloadRule.WorkloadMeasure.ShiftLength;
						}
						else if (units.Equals("WorkTime", StringComparison.OrdinalIgnoreCase))
						{
							rule.Measure = WorkloadRule.WorkloadMeasure.WorkTime;
						}
						else
						{
							Log.Write("Warning: Unknown unit attribute '" + units + "' (" + DescribePosition(reader) + ").");
						}
					}
					string byShiftEnd = reader.GetAttribute("byShiftEndTime");
					if (byShiftEnd != null)
					{
						rule.ByShiftEnd = XmlConvert.ToBoolean(byShiftEnd);
					}
					// The limit is a double, so fractional counts such as 37.5 are accepted.
					rule.Limit = double.Parse(reader.ReadElementContentAsString(), Culture);
					continue;
				}
				if (reader.Name.Equals("Weight", StringComparison.Ordinal))
				{
					string function = reader.GetAttribute("function");
					if (function != null)
					{
						if (function.Equals("Linear", StringComparison.OrdinalIgnoreCase))
						{
							rule.Function = TaskCategory.Neutral;
						}
						else if (function.Equals("Quadratic", StringComparison.OrdinalIgnoreCase))
						{
							rule.Function = TaskCategory.Warning;
						}
						else if (function.Equals("Constant", StringComparison.OrdinalIgnoreCase))
						{
							rule.Function = TaskCategory.Highlight;
						}
						else
						{
							Log.Write("Warning: Unknown function attribute '" + function + "' (" + DescribePosition(reader) + ").");
						}
					}
					else
					{
						// Without a function attribute the weight is linear, even if an earlier
						// <Weight> child set another function.
						rule.Function = TaskCategory.Neutral;
					}
					rule.Weight = double.Parse(reader.ReadElementContentAsString(), Culture);
					rule.IsHard = false;
					continue;
				}
				if (reader.Name.Equals("Label", StringComparison.Ordinal))
				{
					rule.Label = reader.ReadElementContentAsString();
					continue;
				}
				if (reader.Name.Equals("Resource", StringComparison.Ordinal))
				{
					string resourceName = reader.ReadElementContentAsString();
					// GetOrAddResourceId returns the existing ID for a known name or registers a
					// new one, so resources need no prior declaration.
					rule.ResourceIndex = period.GetOrAddResourceId(resourceName);
					continue;
				}
				Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
				SkipElement(reader);
			}
			reader.ReadEndElement();
			return rule;
		}

		/// <summary>
		/// Handles Min, Max and the obsolete Range. Any other element is logged and skipped.
		/// </summary>
		internal static void ReadTimeRangeElement(XmlReader reader, SchedulingPeriod period, List<TimeConstraintInput> constraints, bool isStart, bool warnObsolete, string parentName)
		{
			if (reader.Name.Equals("Min", StringComparison.Ordinal))
			{
				// Min maps to TaskLabel.Unassigned and Max to TaskLabel.Assigned, the same pairing
				// the workload and sequence readers use.
				ReadTimeLimit(reader, period, constraints, TaskLabel.Unassigned);
				return;
			}
			if (reader.Name.Equals("Max", StringComparison.Ordinal))
			{
				ReadTimeLimit(reader, period, constraints, TaskLabel.Assigned);
				return;
			}
			if (reader.Name.Equals("Range", StringComparison.Ordinal))
			{
				if (warnObsolete)
				{
					Log.Write("Warning: <Range> element in <" + parentName + "> is obsolete, use <Min> and <Max> instead  (" + DescribePosition(reader) + ").");
				}
				// isStart tells ReadTimeRange which side the range belongs to.
				ReadTimeRange(reader, period, constraints, isStart);
				return;
			}
			Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
			SkipElement(reader);
		}

		/// <summary>
		/// Reads the obsolete &lt;Range&gt; with optional date or day attributes and
		/// &lt;Min&gt;/&lt;Max&gt; children holding times. Each bound that is present becomes its
		/// own hard TimeConstraintInput with weight 0; a missing bound adds nothing. dayIndex stays
		/// -1 when neither attribute is given, and day overrides date when both are. An
		/// out-of-period date or day drops the whole range, but its content is still consumed.
		/// </summary>
		private static void ReadTimeRange(XmlReader reader, SchedulingPeriod period, List<TimeConstraintInput> constraints, bool isStart)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			bool valid = true;
			int dayIndex = -1;
			TimeSpan minTime;
			bool hasMin = false;
			TimeSpan maxTime;
			bool hasMax = false;
			if (isStart)
			{
				minTime = new TimeSpan(0, 0, 0, 0);
				maxTime = new TimeSpan(1, 0, 0, 0);
			}
			else
			{
				minTime = new TimeSpan(0, 0, 0, 0);
				maxTime = new TimeSpan(period.DurationCopy.Ticks);
			}
			string dateText = reader.GetAttribute("date");
			string dayText;
			if (dateText != null)
			{
				DateTime date = DateTime.Parse(dateText, Culture);
				if (period.IsInPeriod(date))
					dayIndex = period.GetDayIndex(date);
				else
				{
					Log.Write("Warning: ShiftStartEndRange->Date '" + date.ToString(DateFormat, Culture) + "' is outside of the planning period (" + DescribePosition(reader) + ").");
					valid = false;
				}
			}
			// day is read after date, so a valid day attribute replaces the index derived from
			// date.
			dayText = reader.GetAttribute("day");
			if (dayText != null)
			{
				int day = int.Parse(dayText, Culture);
				if (0 <= day && day < period.DayCount)
					dayIndex = day;
				else
				{
					Log.Write("Warning: ShiftStartEndRange->DayIndex '" + day + "' is outside of the planning period (" + DescribePosition(reader) + ").");
					valid = false;
				}
			}
			reader.ReadStartElement("Range");
			while (!reader.Name.Equals("Range", StringComparison.Ordinal))
			{
				if (reader.Name.Equals("Min", StringComparison.Ordinal))
				{
					minTime = TimeSpan.Parse(reader.ReadElementContentAsString());
					hasMin = true;
					continue;
				}
				if (reader.Name.Equals("Max", StringComparison.Ordinal))
				{
					maxTime = TimeSpan.Parse(reader.ReadElementContentAsString());
					hasMax = true;
					continue;
				}
				Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
				SkipElement(reader);
			}
			// Consumes </Range> before validity is checked, keeping the reader aligned for the
			// caller's loop.
			reader.ReadEndElement();
			if (valid)
			{
				if (hasMin)
				{
					constraints.Add(new TimeConstraintInput(dayIndex, minTime, TaskLabel.Unassigned, 0.0, TaskCategory.Neutral, "", true));
				}
				if (hasMax)
				{
					constraints.Add(new TimeConstraintInput(dayIndex, maxTime, TaskLabel.Assigned, 0.0, TaskCategory.Neutral, "", true));
				}
			}
		}

		/// <summary>
		/// Reads a &lt;Min&gt;/&lt;Max&gt; with children Time, Weight, Label, Date and DayIndex
		/// into one TimeConstraintInput. Defaults: time 00:00, every day (dayIndex -1), hard,
		/// weight 1000 and linear; a &lt;Weight&gt; child makes it soft. Of Date and DayIndex the
		/// one read last wins. An out-of-period value drops the constraint after the element has
		/// been consumed.
		/// </summary>
		private static void ReadTimeLimit(XmlReader reader, SchedulingPeriod period, List<TimeConstraintInput> constraints, TaskLabel limitKind)
		{
			bool valid = true;
			string label = "";
			TimeSpan time = new TimeSpan(0, 0, 0);
			int dayIndex = -1;
			double weight = 1000.0;
			TaskCategory function = TaskCategory.Neutral;
			bool isHard = true;
			reader.ReadStartElement();
			while (!reader.Name.Equals("Min", StringComparison.Ordinal) && !reader.Name.Equals("Max", StringComparison.Ordinal))
			{
				if (reader.Name.Equals("Time", StringComparison.Ordinal))
				{
					time = TimeSpan.Parse(reader.ReadElementContentAsString());
					continue;
				}
				if (reader.Name.Equals("Weight", StringComparison.Ordinal))
				{
					// ReadWeight consumes the element and returns the function and weight
					// together.
					WeightSpec weightSpec = ReadWeight(reader);
					function = weightSpec.Function;
					weight = weightSpec.Weight;
					isHard = false;
					continue;
				}
				if (reader.Name.Equals("Label", StringComparison.Ordinal))
				{
					label = reader.ReadElementContentAsString();
					continue;
				}
				if (reader.Name.Equals("Date", StringComparison.Ordinal))
				{
					DateTime date = DateTime.Parse(reader.ReadElementContentAsString(), Culture);
					if (period.IsInPeriod(date))
						dayIndex = period.GetDayIndex(date);
					else
					{
						Log.Write("Warning: ShiftStartEndTime->Date '" + date.ToString(DateFormat, Culture) + "' is outside of the planning period (" + DescribePosition(reader) + ").");
						valid = false;
					}
					continue;
				}
				if (reader.Name.Equals("DayIndex", StringComparison.Ordinal))
				{
					int day = int.Parse(reader.ReadElementContentAsString(), Culture);
					if (0 <= day && day < period.DayCount)
						dayIndex = day;
					else
					{
						Log.Write("Warning: ShiftStartEndTime->DayIndex '" + day + "' is outside of the planning period (" + DescribePosition(reader) + ").");
						valid = false;
					}
					continue;
				}
				Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
				SkipElement(reader);
			}
			reader.ReadEndElement();
			if (valid)
			{
				constraints.Add(new TimeConstraintInput(dayIndex, time, limitKind, weight, function, label, isHard));
			}
		}

		/// <summary>
		/// Reads one &lt;Employee&gt;, collecting its name, contract IDs and skills, then creates a
		/// ModelContext bound to the ScheduleContext for that contract set and adds it to the
		/// period. Unknown ContractIDs and repeats are warned about and left out. InRoster false
		/// reads the element fully but adds no employee. An employee with no valid contract gets a
		/// fresh group of its own.
		/// </summary>
		private void ReadEmployee(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			string employeeId = reader.GetAttribute("ID");
			bool inRoster = true;
			// The name defaults to the ID when no <Name> child is present.
			string employeeName = employeeId;
			List<ResourceEntry> skills = new List<ResourceEntry>();
			List<string> contractIds = new List<string>();
			if (reader.IsEmptyElement)
			{
				reader.Read();
			}
			else
			{
				reader.ReadStartElement("Employee");
				while (!reader.Name.Equals("Employee", StringComparison.Ordinal))
				{
					if (reader.Name.Equals("Name", StringComparison.Ordinal))
					{
						employeeName = reader.ReadElementContentAsString();
						continue;
					}
					if (reader.Name.Equals("InRoster", StringComparison.Ordinal))
					{
						if (warnObsolete)
						{
							Log.Write("Warning: <InRoster> element in <Employee> is obsolete  (" + DescribePosition(reader) + ").");
						}
						inRoster = reader.ReadElementContentAsBoolean();
						continue;
					}
					if (reader.Name.Equals("ContractID", StringComparison.Ordinal))
					{
						string contractId = reader.ReadElementContentAsString();
						// Contracts must already be in the dictionary; ReadSchedule ensures this
						// by reading <Contracts> before <Employees>.
						if (!contractIds.Contains(contractId))
						{
							if (FindContract(contractId) == null)
							{
								Log.Write("Warning: ContractID '" + contractId + "' (for employee " + employeeId + ") not defined (" + DescribePosition(reader) + ").");
							}
							else
							{
								contractIds.Add(contractId);
							}
						}
						else
						{
							Log.Write("Warning: ContractID '" + contractId + "' is defined more than once for employee " + employeeId + " (" + DescribePosition(reader) + ").");
						}
						continue;
					}
					if (reader.Name.Equals("Skills", StringComparison.Ordinal))
					{
						if (reader.IsEmptyElement)
						{
							reader.Read();
							continue;
						}
						reader.ReadStartElement("Skills");
						while (!reader.Name.Equals("Skills", StringComparison.Ordinal))
						{
							// Both penalty attributes are optional and default to 0.
							string usingPenaltyText = reader.GetAttribute("penaltyForUsing");
							string notUsingPenaltyText = reader.GetAttribute("penaltyForNotUsing");
							double usingPenalty = 0.0;
							if (usingPenaltyText != null)
							{
								usingPenalty = double.Parse(usingPenaltyText, Culture);
							}
							double notUsingPenalty = 0.0;
							if (notUsingPenaltyText != null)
							{
								notUsingPenalty = double.Parse(notUsingPenaltyText, Culture);
							}
							// Each child must be a <Skill> whose content is the skill name; it is
							// resolved to an ID only after the employee is created.
							string skillName = reader.ReadElementContentAsString("Skill", "");
							skills.Add(new ResourceEntry(skillName, usingPenalty, notUsingPenalty));
						}
						reader.ReadEndElement();
						continue;
					}
					Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
					SkipElement(reader);
				}
				reader.ReadEndElement();
			}
			// The element is fully consumed before this check, so skipping the employee leaves the
			// reader in place for the next one.
			if (!inRoster)
			{
				return;
			}
			// GetContractGroup returns a cached group when another employee holds the same
			// contract set in any order.
			ScheduleContext contractGroup = GetContractGroup(contractIds, period);
			ModelContext employee = new ModelContext(employeeId, period, contractGroup);
			employee.Name = employeeName;
			bool hasWeightedSkills = false;
			foreach (ResourceEntry skill in skills)
			{
				// GetOrAddSkillId registers unseen names, and the skill's Order is set to the
				// period-wide skill ID.
				int skillId = period.GetOrAddSkillId(skill.ResourceName);
				skill.Order = skillId;
				// A skill listed twice keeps the penalties of its first entry.
				if (!employee.GetSkills().ContainsKey(skillId))
				{
					employee.GetSkills().Add(skillId, skill);
				}
				// A WeightedSkillsConstraint is attached once per employee when any skill entry
				// has a positive Minimum or Maximum.
				if (skill.Minimum > 0.0 || skill.Maximum > 0.0)
				{
					hasWeightedSkills = true;
				}
			}
			if (hasWeightedSkills)
			{
				employee.AddConstraint(new WeightedSkillsConstraint());
			}
			period.AddEmployee(employee);
		}

		/// <summary>
		/// Reads a &lt;Min&gt;/&lt;Max&gt; under &lt;ShiftLengths&gt;. The element name decides the
		/// side: Min gives Unassigned and anything else Assigned. The Length units attribute
		/// chooses the result type: ShiftLength gives a Qualification and WorkTime (the default) a
		/// LengthConstraint, which ReadContract sorts into separate lists. Defaults are weight
		/// 1000, hard, linear, every day; an out-of-period Date or DayIndex returns null.
		/// </summary>
		internal static object ReadShiftLength(XmlReader reader, SchedulingPeriod period)
		{
			TaskLabel limitKind;
			if (reader.Name.Equals("Min", StringComparison.Ordinal))
			{
				limitKind = TaskLabel.Unassigned;
			}
			else
			{
				limitKind = TaskLabel.Assigned;
			}
			bool valid = true;
			string label = "";
			double length = 0.0;
			int dayIndex = -1;
			double weight = 1000.0;
			bool isHard = true;
			TaskCategory function = TaskCategory.Neutral;
			WorkloadRule.WorkloadMeasure measure = WorkloadRule.WorkloadMeasure.WorkTime;
			reader.ReadStartElement();
			while (!reader.Name.Equals("Min", StringComparison.Ordinal) && !reader.Name.Equals("Max", StringComparison.Ordinal))
			{
				if (reader.Name.Equals("Length", StringComparison.Ordinal))
				{
					string units = reader.GetAttribute("units");
					if (units != null)
					{
						if (units.Equals("ShiftLength", StringComparison.OrdinalIgnoreCase))
						{
							measure = WorkloadRule.WorkloadMeasure.ShiftLength;
						}
						else if (units.Equals("WorkTime", StringComparison.OrdinalIgnoreCase))
						{
							measure = WorkloadRule.WorkloadMeasure.WorkTime;
						}
						else
						{
							Log.Write("Warning: Unknown unit attribute '" + units + "' (" + DescribePosition(reader) + ").");
						}
					}
					// The length is a plain number whose meaning depends on the constraint types
					// it is passed to.
					length = double.Parse(reader.ReadElementContentAsString(), Culture);
					continue;
				}
				if (reader.Name.Equals("Weight", StringComparison.Ordinal))
				{
					WeightSpec weightSpec = ReadWeight(reader);
					function = weightSpec.Function;
					weight = weightSpec.Weight;
					isHard = false;
					continue;
				}
				if (reader.Name.Equals("Label", StringComparison.Ordinal))
				{
					label = reader.ReadElementContentAsString();
					continue;
				}
				if (reader.Name.Equals("Date", StringComparison.Ordinal))
				{
					DateTime date = DateTime.Parse(reader.ReadElementContentAsString(), Culture);
					if (period.IsInPeriod(date))
						dayIndex = period.GetDayIndex(date);
					else
					{
						Log.Write("Warning: ShiftLength->Date '" + date.ToString(DateFormat, Culture) + "' is outside of the planning period (" + DescribePosition(reader) + ").");
						valid = false;
					}
					continue;
				}
				if (reader.Name.Equals("DayIndex", StringComparison.Ordinal))
				{
					int day = int.Parse(reader.ReadElementContentAsString(), Culture);
					if (0 <= day && day < period.DayCount)
						dayIndex = day;
					else
					{
						Log.Write("Warning: ShiftLength->DayIndex '" + day + "' is outside of the planning period (" + DescribePosition(reader) + ").");
						valid = false;
					}
					continue;
				}
				Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
				SkipElement(reader);
			}
			reader.ReadEndElement();
			if (valid)
			{
				if (measure == WorkloadRule.WorkloadMeasure.ShiftLength)
				{
					return new Qualification(dayIndex, length, limitKind, weight, function, label, isHard);
				}
				if (measure == WorkloadRule.WorkloadMeasure.WorkTime)
				{
					return new LengthConstraint(dayIndex, length, limitKind, weight, function, label, isHard);
				}
				return null;
			}
			return null;
		}

		/// <summary>
		/// Shared mapping for &lt;Weight&gt; elements: Linear or no function attribute gives
		/// Neutral, Quadratic gives Warning, Constant gives Highlight. An unknown function only
		/// warns and stays Neutral; the element content is parsed as the weight and consumed.
		/// </summary>
		private static WeightSpec ReadWeight(XmlReader reader)
		{
			TaskCategory function = TaskCategory.Neutral;
			string functionText = reader.GetAttribute("function");
			if (functionText != null)
			{
				if (functionText.Equals("Linear", StringComparison.OrdinalIgnoreCase))
				{
					function = TaskCategory.Neutral;
				}
				else if (functionText.Equals("Quadratic", StringComparison.OrdinalIgnoreCase))
				{
					function = TaskCategory.Warning;
				}
				else if (functionText.Equals("Constant", StringComparison.OrdinalIgnoreCase))
				{
					function = TaskCategory.Highlight;
				}
				else
				{
					Log.Write("Warning: Unknown function attribute '" + functionText + "' (" + DescribePosition(reader) + ").");
				}
			}
			else
			{
				function = TaskCategory.Neutral;
			}
			double weight = double.Parse(reader.ReadElementContentAsString(), Culture);
			return new WeightSpec(function, weight);
		}

		/// <summary>
		/// Reads every &lt;Employee&gt; under &lt;Employees&gt;; ReadEmployee consumes one element
		/// per call.
		/// </summary>
		private void ReadEmployees(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			reader.ReadStartElement("Employees");
			while (!reader.Name.Equals("Employees", StringComparison.Ordinal))
			{
				ReadEmployee(reader, period, warnObsolete);
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Reads &lt;Tasks&gt; or the obsolete &lt;Shifts&gt;; parentName names the closing tag
		/// that ends the loop. Each child is read by ReadTask under its own element name, so
		/// &lt;Task&gt; and &lt;Shift&gt; both work. A &lt;LinkedTask&gt; groups tasks: each member
		/// is marked IsLocked and added to the period, and the members actually added are bundled
		/// into one TaskLink under the LinkedTask ID. The obsolete-child warning is given at most
		/// once per section.
		/// </summary>
		private static void ReadTasks(XmlReader reader, SchedulingPeriod period, bool warnObsolete, string parentName)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			bool warned = false;
			reader.ReadStartElement(parentName);
			while (!reader.Name.Equals(parentName, StringComparison.Ordinal))
			{
				if (warnObsolete && !warned && reader.Name.Equals("Shift"))
				{
					Log.Write("Warning: <Shift> element (in parent <" + parentName + ">) is obsolete. It has been renamed <Task> (in parent <Tasks>)  (" + DescribePosition(reader) + ").");
					warned = true;
				}
				if (reader.Name.Equals("LinkedTask", StringComparison.Ordinal))
				{
					if (reader.IsEmptyElement)
					{
						reader.Read();
						continue;
					}
					string linkedId = reader.GetAttribute("ID");
					List<TimeBlock> linkedTasks = new List<TimeBlock>();
					reader.ReadStartElement();
					while (!reader.Name.Equals("LinkedTask", StringComparison.Ordinal))
					{
						TimeBlock linkedTask = ReadTask(reader, period, warnObsolete, reader.Name);
						if (linkedTask == null)
						{
							continue;
						}
						linkedTask.IsLocked = true;
						// A member the period refuses is warned about and left out of the link; a
						// link is created only when at least one member was added.
						if (period.AddTask(linkedTask))
						{
							linkedTasks.Add(linkedTask);
						}
						else
						{
							Log.Write("Warning: Unable to add Task: '" + linkedTask.Name + "' which is part of a linked task  (" + DescribePosition(reader) + ").");
						}
					}
					reader.ReadEndElement();
					if (linkedTasks.Count > 0)
					{
						TaskLink link = new TaskLink(linkedTasks, linkedId);
						period.AddTaskLink(link);
					}
				}
				else
				{
					// For plain tasks the result of AddTask is not checked.
					TimeBlock task = ReadTask(reader, period, warnObsolete, reader.Name);
					if (task != null)
					{
						period.AddTask(task);
					}
				}
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Builds a TimeBlock from one task element. Start defaults to the period start; End
		/// defaults to start plus Length (in minutes, default 0) unless an explicit &lt;End&gt; is
		/// present, which wins whatever the child order. A ShiftType name not yet defined creates
		/// and registers a new shift type. The block's Index is the day index of its start.
		/// </summary>
		private static TimeBlock ReadTask(XmlReader reader, SchedulingPeriod period, bool warnObsolete, string elementName)
		{
			string taskId = reader.GetAttribute("ID");
			DateTime start = period.StartDate;
			TimeSpan length = new TimeSpan(0, 0, 0);
			List<ObjectiveTerm> workTimes = new List<ObjectiveTerm>();
			double unassignedWeight = 0.0;
			double assignedWeight = 0.0;
			string label = "";
			List<int> skillIds = new List<int>();
			string shiftTypeId = null;
			List<ValueTuple<int, double>> resources = new List<ValueTuple<int, double>>();
			DateTime end = period.EndDate;
			bool hasEnd = false;
			if (reader.IsEmptyElement)
			{
				reader.Read();
			}
			else
			{
				reader.ReadStartElement(elementName);
				while (!reader.Name.Equals(elementName, StringComparison.Ordinal))
				{
					string childName = reader.Name;
					switch (childName)
					{
						case "Label":
							label = reader.ReadElementContentAsString();
							continue;
						case "ShiftType":
							shiftTypeId = reader.ReadElementContentAsString();
							continue;
						case "Length":
							if (warnObsolete)
							{
								Log.Write("Warning: <Length> element in " + elementName + " is obsolete. Use <End> instead  (" + DescribePosition(reader) + ").");
							}
							// Length is in minutes: 480 gives eight hours.
							length = TimeSpan.FromMinutes(double.Parse(reader.ReadElementContentAsString(), Culture));
							continue;
						case "Worktime":
							{
								string contractId = reader.GetAttribute("contract");
								double minutes = double.Parse(reader.ReadElementContentAsString(), Culture);
								// A Worktime with a contract attribute records work minutes for
								// that contract only; one without it is the general value.
								workTimes.Add(new ObjectiveTerm(minutes, contractId));
								continue;
							}
						case "Start":
							start = DateTime.Parse(reader.ReadElementContentAsString(), Culture);
							continue;
						case "End":
							end = DateTime.Parse(reader.ReadElementContentAsString(), Culture);
							hasEnd = true;
							continue;
						case "Weight":
							if (warnObsolete)
							{
								Log.Write("Warning: <Weight> element in " + elementName + " is obsolete. Use <UnassignedWeight> instead  (" + DescribePosition(reader) + ").");
							}
							unassignedWeight = double.Parse(reader.ReadElementContentAsString(), Culture);
							continue;
						case "UnassignedWeight":
							unassignedWeight = double.Parse(reader.ReadElementContentAsString(), Culture);
							continue;
						case "AssignedWeight":
							assignedWeight = double.Parse(reader.ReadElementContentAsString(), Culture);
							continue;
						case "Skills":
							{
								if (reader.IsEmptyElement)
								{
									reader.Read();
									continue;
								}
								reader.ReadStartElement("Skills");
								while (!reader.Name.Equals("Skills", StringComparison.Ordinal))
								{
									string skillName = reader.ReadElementContentAsString("Skill", "");
									int skillId = period.GetOrAddSkillId(skillName);
									if (!skillIds.Contains(skillId))
									{
										skillIds.Add(skillId);
									}
								}
								reader.ReadEndElement();
								continue;
							}
						case "Resources":
							{
								if (reader.IsEmptyElement)
								{
									reader.Read();
									continue;
								}
								reader.ReadStartElement("Resources");
								while (!reader.Name.Equals("Resources", StringComparison.Ordinal))
								{
									string resourceName = reader.GetAttribute("ID");
									double amount = double.Parse(reader.ReadElementContentAsString("Resource", ""), Culture);
									int resourceId = period.GetOrAddResourceId(resourceName);
									resources.Add(new ValueTuple<int, double>(resourceId, amount));
								}
								reader.ReadEndElement();
								continue;
							}
					}
					Log.Write("Warning: Unknown element <" + reader.Name + "> in " + elementName + " (" + DescribePosition(reader) + ").");
					SkipElement(reader);
				}
				reader.ReadEndElement();
			}
			// Example: Start 08:00 and Length 480 with no End gives an end of 16:00 the same day.
			if (!hasEnd)
			{
				end = start.Add(length);
			}
			// If no Worktime lacks a contract attribute, a general term equal to the task's
			// duration is added. Example: 08:00–16:00 with only <Worktime
			// contract="A">420</Worktime> gets a second term of 480 minutes with no contract.
			if (workTimes.Count == 0 || !workTimes.Exists(term => term.Text == null))
			{
				workTimes.Add(new ObjectiveTerm((end - start).TotalMinutes, null));
			}
			Shift shift = null;
			if (shiftTypeId != null)
			{
				shift = period.FindShiftType(shiftTypeId);
				if (shift == null)
				{
					// A shift type created here gets the default color SkyBlue and its ID as short
					// name; it is not added to the shift options.
					shift = new Shift(shiftTypeId);
					shift.ShortName = shiftTypeId;
					shift.Color = "SkyBlue";
					period.AddShiftType(shift);
					period.ResortShiftTypes();
				}
			}
			TimeBlock block = new TimeBlock(start, end);
			block.Name = taskId;
			// GetCost receives the unassigned weight and GetWeight the assigned weight.
			block.GetCost = unassignedWeight;
			block.GetWeight = assignedWeight;
			block.Tag = label;
			block.Segments = workTimes;
			block.GetLocation = shift;
			TimeBlock task = block;
			task.Indices.AddRange(skillIds);
			task.Index = period.GetDayIndex(task.Start);
			foreach (ValueTuple<int, double> resource in resources)
			{
				// Each resource entry is applied with SetValueAt in document order, so a resource
				// listed twice ends with the later amount if SetValueAt overwrites.
				task.SetValueAt(resource.Item1, resource.Item2);
			}
			return task;
		}

		/// <summary>
		/// Reads one &lt;Shift&gt; under &lt;ShiftStartEndTimes&gt; into a ManualAssignment holding
		/// start and end windows. Defaults: starts anywhere from 00:00 to 24:00, ends from 0 up to
		/// the period's DurationCopy. date or day picks one day (day wins), while startDate and
		/// endDate give separate day indices; all default to -1. Any out-of-period attribute drops
		/// the entry after its content is consumed.
		/// </summary>
		internal static void ReadStartEndTimes(XmlReader reader, SchedulingPeriod period, List<ManualAssignment> assignments)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			bool valid = true;
			int dayIndex = -1;
			int startDayIndex = -1;
			int endDayIndex = -1;
			TimeSpan minStart = new TimeSpan(0, 0, 0, 0);
			TimeSpan maxStart = new TimeSpan(1, 0, 0, 0);
			TimeSpan minEnd = new TimeSpan(0, 0, 0, 0);
			TimeSpan maxEnd = new TimeSpan(period.DurationCopy.Ticks);
			string dateText = reader.GetAttribute("date");
			string dayText;
			if (dateText != null)
			{
				DateTime date = DateTime.Parse(dateText, Culture);
				if (period.IsInPeriod(date))
					dayIndex = period.GetDayIndex(date);
				else
				{
					Log.Write("Warning: ShiftStartEndTimes->Date '" + date.ToString(DateFormat, Culture) + "' is outside of the planning period (" + DescribePosition(reader) + ").");
					valid = false;
				}
			}
			dayText = reader.GetAttribute("day");
			if (dayText != null)
			{
				int day = int.Parse(dayText, Culture);
				if (0 <= day && day < period.DayCount)
					dayIndex = day;
				else
				{
					Log.Write("Warning: ShiftStartEndTimes->DayIndex '" + day + "' is outside of the planning period (" + DescribePosition(reader) + ").");
					valid = false;
				}
			}
			string startDateText = reader.GetAttribute("startDate");
			if (startDateText != null)
			{
				DateTime startDate = DateTime.Parse(startDateText, Culture);
				if (period.IsInPeriod(startDate))
					startDayIndex = period.GetDayIndex(startDate);
				else
				{
					Log.Write("Warning: ShiftStartEndTimes->StartDate '" + startDate.ToString(DateFormat, Culture) + "' is outside of the planning period (" + DescribePosition(reader) + ").");
					valid = false;
				}
			}
			string endDateText = reader.GetAttribute("endDate");
			if (endDateText != null)
			{
				DateTime endDate = DateTime.Parse(endDateText, Culture);
				if (period.IsInPeriod(endDate))
					endDayIndex = period.GetDayIndex(endDate);
				else
				{
					Log.Write("Warning: ShiftStartEndTimes->EndDate '" + endDate.ToString(DateFormat, Culture) + "' is outside of the planning period (" + DescribePosition(reader) + ").");
					valid = false;
				}
			}
			// Attributes are read before this call because ReadStartElement moves off the start
			// tag.
			reader.ReadStartElement("Shift");
			while (!reader.Name.Equals("Shift", StringComparison.Ordinal))
			{
				if (reader.Name.Equals("MinStart", StringComparison.Ordinal))
				{
					minStart = TimeSpan.Parse(reader.ReadElementContentAsString());
					continue;
				}
				if (reader.Name.Equals("MaxStart", StringComparison.Ordinal))
				{
					maxStart = TimeSpan.Parse(reader.ReadElementContentAsString());
					continue;
				}
				if (reader.Name.Equals("MinEnd", StringComparison.Ordinal))
				{
					minEnd = TimeSpan.Parse(reader.ReadElementContentAsString());
					continue;
				}
				if (reader.Name.Equals("MaxEnd", StringComparison.Ordinal))
				{
					maxEnd = TimeSpan.Parse(reader.ReadElementContentAsString());
					continue;
				}
				Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
				SkipElement(reader);
			}
			reader.ReadEndElement();
			if (valid)
			{
				assignments.Add(new ManualAssignment(dayIndex, minStart, maxStart, minEnd, maxEnd, startDayIndex, endDayIndex));
			}
		}

		/// <summary>
		/// Reads every &lt;Shift&gt; under &lt;ShiftTypes&gt;, registers them all and sets the
		/// option list. Options are the shift types with valid time limits, plus the last defined
		/// shift type appended when it is not already last, so at least one option exists whenever
		/// any shift type was read. Example: A(limits), B, C(limits), D gives options A, C, D; with
		/// no limits anywhere the options are just D.
		/// </summary>
		private static void ReadShiftTypes(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			List<Shift> shifts = new List<Shift>();
			List<Shift> options = new List<Shift>();
			reader.ReadStartElement("ShiftTypes");
			while (!reader.Name.Equals("ShiftTypes", StringComparison.Ordinal))
			{
				Shift shift = ReadShiftType(reader, period, warnObsolete);
				if (shift == null)
				{
					continue;
				}
				shifts.Add(shift);
				if (shift.TimeLimits != null)
				{
					options.Add(shift);
				}
			}
			if (shifts.Count > 0)
			{
				Shift lastShift = shifts[shifts.Count - 1];
				if (options.Count > 0)
				{
					if (options[options.Count - 1] != lastShift)
					{
						options.Add(lastShift);
					}
				}
				else
				{
					options.Add(lastShift);
				}
			}
			period.SetShiftOptions(options.ToArray());
			foreach (Shift definedShift in shifts)
			{
				period.AddShiftType(definedShift);
			}
			// ResortShiftTypes runs once after all shift types have been added rather than per
			// shift type.
			period.ResortShiftTypes();
			reader.ReadEndElement();
		}

		/// <summary>
		/// Reads one &lt;Shift&gt; under &lt;ShiftTypes&gt;: label, color, optional time limits and
		/// per-day resource amounts. Limits are stored only when at least one limit element appears
		/// and all checks pass: MinStart below 24h, MaxStart at most 24h, MinStart not after
		/// MaxStart and MinEnd not after MaxEnd. Lengths are minutes; starts and ends are TimeSpan
		/// strings. Unmentioned limits stay wide: length 0 to 1000 days, start 0 to 24h, end 0 to
		/// 1000 days.
		/// </summary>
		private static Shift ReadShiftType(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			Shift shift = new Shift(reader.GetAttribute("ID"));
			TimeSpan minLength = new TimeSpan(0, 0, 0, 0);
			TimeSpan maxLength = new TimeSpan(1000, 0, 0, 0);
			TimeSpan minStart = new TimeSpan(0, 0, 0, 0);
			TimeSpan maxStart = new TimeSpan(1, 0, 0, 0);
			TimeSpan minEnd = new TimeSpan(0, 0, 0, 0);
			TimeSpan maxEnd = new TimeSpan(1000, 0, 0, 0);
			bool hasLimits = false;
			bool limitsValid = true;
			List<ShiftRecord> records = new List<ShiftRecord>();
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return shift;
			}
			reader.ReadStartElement("Shift");
			while (!reader.Name.Equals("Shift", StringComparison.Ordinal))
			{
				string childName = reader.Name;
				switch (childName)
				{
				case "Label":
					shift.ShortName = reader.ReadElementContentAsString();
					break;
				case "Name":
					reader.ReadElementContentAsString();
					break;
				case "Color":
					shift.Color = reader.ReadElementContentAsString();
					break;
				case "MinLength":
					// Minutes are converted to a TimeSpan: 90 gives one and a half hours.
					minLength = TimeSpan.FromMinutes(double.Parse(reader.ReadElementContentAsString(), Culture));
					hasLimits = true;
					break;
				case "MaxLength":
					maxLength = TimeSpan.FromMinutes(double.Parse(reader.ReadElementContentAsString(), Culture));
					hasLimits = true;
					break;
				case "MinStart":
					minStart = TimeSpan.Parse(reader.ReadElementContentAsString());
					hasLimits = true;
					// With FloatComparer tolerance, MinStart 24:00 is rejected while MaxStart
					// 24:00 is accepted, because MaxStart's check is strictly greater than.
					if (FloatComparer.IsGreaterOrEqual(minStart.TotalHours, 24.0))
					{
						Log.Write("Warning: Shift definition (" + DescribePosition(reader) + ") MinStart >= 24h (MinStart=" + minStart.ToString() + ").");
						limitsValid = false;
					}
					break;
				case "MaxStart":
					maxStart = TimeSpan.Parse(reader.ReadElementContentAsString());
					hasLimits = true;
					if (FloatComparer.IsGreaterThan(maxStart.TotalHours, 24.0))
					{
						Log.Write("Warning: Shift definition (" + DescribePosition(reader) + ") MaxStart > 24h (MaxStart=" + maxStart.ToString() + ").");
						limitsValid = false;
					}
					break;
				case "MinEnd":
					minEnd = TimeSpan.Parse(reader.ReadElementContentAsString());
					hasLimits = true;
					break;
				case "MaxEnd":
					maxEnd = TimeSpan.Parse(reader.ReadElementContentAsString());
					hasLimits = true;
					break;
				case "Resources":
					{
						if (reader.IsEmptyElement)
						{
							reader.Read();
							break;
						}
						// The element name, "Resources", is only used in warnings from
						// ParseWeekday.
						string resourcesName = reader.Name;
						reader.ReadStartElement("Resources");
						while (!reader.Name.Equals("Resources", StringComparison.Ordinal))
						{
							string resourceName = reader.GetAttribute("ID");
							string dateText = reader.GetAttribute("date");
							string weekdayText = reader.GetAttribute("dayOfWeek");
							string legacyDay = reader.GetAttribute("Day");
							string legacyDate = reader.GetAttribute("Date");
							string legacyWeekday = reader.GetAttribute("DayOfWeek");
							// The legacy capitalized attributes are read only when the lowercase
							// ones are absent; each use warns when WarnObsolete is set.
							if (legacyDay != null)
							{
								if (warnObsolete)
								{
									Log.Write("Warning: 'Day' attribute is obsolete, use 'date' instead  (" + DescribePosition(reader) + ").");
								}
								if (dateText == null)
								{
									dateText = legacyDay;
								}
							}
							if (legacyDate != null)
							{
								if (warnObsolete)
								{
									Log.Write("Warning: 'Date' attribute is obsolete, use 'date' instead  (" + DescribePosition(reader) + ").");
								}
								if (dateText == null)
								{
									dateText = legacyDate;
								}
							}
							if (legacyWeekday != null)
							{
								if (warnObsolete)
								{
									Log.Write("Warning: 'DayOfWeek' attribute is obsolete, use 'dayOfWeek' instead  (" + DescribePosition(reader) + ").");
								}
								if (weekdayText == null)
								{
									weekdayText = legacyWeekday;
								}
							}
							double amount = double.Parse(reader.ReadElementContentAsString("Resource", ""), Culture);
							int resourceId = period.GetOrAddResourceId(resourceName);
							// Each entry becomes one of three record kinds: without date or
							// dayOfWeek it applies to every day (First); dayOfWeek gives Second,
							// with Priority holding the weekday's first index; date, as index or
							// date, gives Third for one day. An entry with both dayOfWeek and date
							// yields two records.
							if (dateText == null && weekdayText == null)
							{
								records.Add(new ShiftRecord(resourceId, amount, -1, ShiftRecord.ShiftKind.First, DayOfWeek.Sunday));
							}
							else
							{
								if (weekdayText != null)
								{
									WeekdayIndex weekday = ParseWeekday(weekdayText, resourcesName, reader, period);
									if (weekday != null)
									{
										records.Add(new ShiftRecord(resourceId, amount, weekday.Index, ShiftRecord.ShiftKind.Second, weekday.Weekday));
									}
								}
								if (dateText != null)
								{
									// An integer is a day index and anything else is parsed as a
									// date; both helpers log and return null when outside the
									// period.
									if (IsInteger(dateText))
									{
										DayTarget dayTarget = ParseDayIndexTarget(resourcesName, dateText, reader, period);
										if (dayTarget != null)
										{
											records.Add(new ShiftRecord(resourceId, amount, dayTarget.DayIndex, ShiftRecord.ShiftKind.Third, DayOfWeek.Sunday));
										}
									}
									else
									{
										DayTarget dateTarget = ParseDateTarget(resourcesName, dateText, reader, period);
										if (dateTarget != null)
										{
											records.Add(new ShiftRecord(resourceId, amount, dateTarget.DayIndex, ShiftRecord.ShiftKind.Third, DayOfWeek.Sunday));
										}
									}
								}
							}
						}
						reader.ReadEndElement();
						// records is declared for the whole shift, so several <Resources> elements
						// accumulate into one list and each application repeats the earlier
						// records too.
						if (records.Count <= 0)
						{
							continue;
						}
						// Values are applied from general to specific: all-day values first, then
						// each weekday every 7 days from its first index, then single days. So a
						// specific day overrides a weekday, which overrides the default. Example:
						// a period starting Wednesday with dayOfWeek=Monday gives Priority 5 and
						// sets days 5, 12, 19 and onward.
						shift.DayPatterns = records;
						foreach (ShiftRecord record in records)
						{
							if (record.Kind == ShiftRecord.ShiftKind.First)
							{
								shift.SetAllValues(period, record.Index, record.Hours);
							}
						}
						foreach (ShiftRecord record in records)
						{
							if (record.Kind == ShiftRecord.ShiftKind.Second)
							{
								for (int day = record.Priority; day < period.DayCount; day += 7)
								{
									shift.SetValue(period, record.Index, day, record.Hours);
								}
							}
						}
						foreach (ShiftRecord record in records)
						{
							if (record.Kind == ShiftRecord.ShiftKind.Third)
							{
								shift.SetValue(period, record.Index, record.Priority, record.Hours);
							}
						}
						continue;
					}
				default:
					Log.Write("Warning: Unknown element <" + reader.Name + "> in <Shift> (" + DescribePosition(reader) + ").");
					SkipElement(reader);
					break;
				}
			}
			reader.ReadEndElement();
			// Time limits are validated only when some limit element was given; otherwise
			// TimeLimits stays unset and the shift is not made an option unless it is the last
			// one.
			if (hasLimits)
			{
				if (minStart.Ticks > maxStart.Ticks)
				{
					Log.Write("Warning: Shift definition (" + DescribePosition(reader) + ") MinStart > MaxStart");
					limitsValid = false;
				}
				if (minEnd.Ticks > maxEnd.Ticks)
				{
					Log.Write("Warning: Shift definition (" + DescribePosition(reader) + ") MinEnd > MaxEnd");
					limitsValid = false;
				}
				if (limitsValid)
				{
					shift.TimeLimits = new ShiftTimeLimits(minLength, maxLength, minStart, maxStart, minEnd, maxEnd);
				}
			}
			return shift;
		}

		/// <summary>
		/// Stores the contract under its Title; returns false and logs a warning when that key is
		/// already present, leaving the first contract in place.
		/// </summary>
		internal bool AddContract(ScheduleModel contract)
		{
			string contractId = contract.Title;
			if (contracts.ContainsKey(contractId))
			{
				Log.Write("Warning: Unable to add contract '" + contractId + "' because a contract with the same ID already exists.");
				return false;
			}
			contracts.Add(contractId, contract);
			return true;
		}

		/// <summary>
		/// Returns null for an unknown ID.
		/// </summary>
		internal ScheduleModel FindContract(string contractId)
		{
			contracts.TryGetValue(contractId, out ScheduleModel contract);
			return contract;
		}

		/// <summary>
		/// Returns the ScheduleContext shared by all employees holding exactly this set of contract
		/// IDs, building it on first use. Matching ignores order, so {A,B} and {B,A} reuse one
		/// group. Building merges the contracts: flags become true if any contract sets them, the
		/// minimum-rest option with the smallest MinRestTicks wins, and list-based rules are
		/// concatenated and wrapped in one constraint object per kind. With no contracts, a new
		/// uncached group labelled with a random GUID is returned.
		/// </summary>
		internal ScheduleContext GetContractGroup(List<string> contractIds, SchedulingPeriod period)
		{
			if (contractIds.Count == 0)
			{
				return new ScheduleContext(new string[1]
				{
					Guid.NewGuid().ToString("N")
				});
			}
			foreach (ScheduleContext existing in contractGroups)
			{
				// Equal length plus containment is enough because ReadEmployee never lets a
				// contract ID repeat in one list.
				if (existing.Labels.Length == contractIds.Count && existing.Labels.All(id => contractIds.Contains(id)))
				{
					return existing;
				}
			}
			ScheduleContext group = new ScheduleContext(contractIds.ToArray());
			List<TimeConstraintInput> startTimes = new List<TimeConstraintInput>();
			List<TimeConstraintInput> endTimes = new List<TimeConstraintInput>();
			List<ManualAssignment> startEndTimes = new List<ManualAssignment>();
			List<WeekendRule> weekendRules = new List<WeekendRule>();
			List<Qualification> shiftLengths = new List<Qualification>();
			List<LengthConstraint> workTimes = new List<LengthConstraint>();
			List<DayOff> dailyRests = new List<DayOff>();
			List<SequenceConstraint> useIfNeeded = new List<SequenceConstraint>();
			List<SequenceConstraint> sequences = new List<SequenceConstraint>();
			List<SortedIndexKey> validGroups = new List<SortedIndexKey>();
			StringBuilder description = new StringBuilder();
			for (int index = 0; index < contractIds.Count; index++)
			{
				string contractId = contractIds[index];
				ScheduleModel contract = FindContract(contractId);
				if (contract == null)
				{
					// An ID with no stored contract is skipped; ReadEmployee has already filtered
					// such IDs, so this only matters for other callers.
					continue;
				}
				if (index > 0)
				{
					description.Append(", ");
				}
				description.Append(contract.Description);
				if (contract.Strict)
				{
					// A contract's Strict flag sets the group's IsLocked, and its Locked flag sets
					// the group's IsValid.
					group.IsLocked = true;
				}
				if (contract.Locked)
				{
					group.IsValid = true;
				}
				// The smallest rest requirement among the contracts is kept: contracts with 11h
				// and 8h yield the 8h option.
				if (contract.Options != null && (group.Teachers == null || contract.Options.MinRestTicks < group.Teachers.MinRestTicks))
				{
					group.Teachers = contract.Options;
				}
				// Workload, rest-period, multi-period rest and daily-rest rules are fed into their
				// constraint objects inside the loop; the other kinds are gathered and wrapped
				// once after it.
				if (contract.Availabilities.Count > 0)
				{
					if (group.Groups == null)
					{
						group.Groups = new WorkloadConstraint(period);
					}
					foreach (WorkloadRule rule in contract.Availabilities)
					{
						group.Groups.AddRule(rule);
					}
				}
				if (contract.TaskTemplates.Count > 0)
				{
					if (group.Courses == null)
					{
						group.Courses = new MinRestInPeriodConstraint(period);
					}
					foreach (RestPeriodConstraint restPeriod in contract.TaskTemplates)
					{
						group.Courses.AddRestPeriod(restPeriod);
					}
				}
				if (contract.Notes.Count > 0)
				{
					if (group.Periods == null)
					{
						group.Periods = new MinRestTimeMultiPeriodConstraint();
					}
					foreach (MinRestTimeMultiPeriodParams multiPeriod in contract.Notes)
					{
						group.Periods.AddPeriod(multiPeriod);
					}
				}
				if (contract.DaysOff.Count > 0)
				{
					if (group.Terms == null)
					{
						group.Terms = new DailyRestConstraint(period);
					}
					foreach (DayOff dailyRest in contract.DaysOff)
					{
						group.Terms.AddDailyRest(dailyRest);
					}
				}
				startTimes.AddRange(contract.HardConstraints);
				endTimes.AddRange(contract.SoftConstraints);
				startEndTimes.AddRange(contract.ManualAssignments);
				shiftLengths.AddRange(contract.Qualifications);
				workTimes.AddRange(contract.Skills);
				dailyRests.AddRange(contract.DaysOff);
				useIfNeeded.AddRange(contract.TaskGroups);
				sequences.AddRange(contract.PinnedGroups);
				weekendRules.AddRange(contract.Locations);
				validGroups.AddRange(contract.Comments);
			}
			// The description joins the contracts' descriptions, for example "Full time, Nights".
			group.description = description.ToString();
			if (useIfNeeded.Count > 0)
			{
				group.Slots = new UseIfNeededConstraint(useIfNeeded);
			}
			if (shiftLengths.Count > 0)
			{
				group.Subjects = new ShiftLengthConstraint(period, shiftLengths);
			}
			if (workTimes.Count > 0)
			{
				group.Sections = new WorkTimeConstraint(period, workTimes);
			}
			if (startTimes.Count > 0)
			{
				group.Shifts = new ShiftStartConstraints(period, startTimes);
			}
			if (endTimes.Count > 0)
			{
				group.Rules = new ShiftEndConstraints(period, endTimes);
			}
			if (startEndTimes.Count > 0)
			{
				group.Blocks = new ShiftStartEndConstraint(period, startEndTimes);
			}
			if (weekendRules.Count > 0)
			{
				group.Rooms = new WeekendWorkConstraint(period, weekendRules);
			}
			if (sequences.Count > 0)
			{
				group.Campuses = new SequenceConstraintSet(period, sequences);
			}
			if (validGroups.Count > 0)
			{
				group.Buildings = new Constraints.MultipleShiftsPerDayConstraint(period, validGroups);
			}
			// Only groups built from a non-empty contract list enter the cache.
			contractGroups.Add(group);
			return group;
		}

		/// <summary>
		/// Formats the reader's position for warnings. Readers from XmlReader.Create implement
		/// IXmlLineInfo, so the cast succeeds for every reader this class creates.
		/// </summary>
		internal static string DescribePosition(XmlReader reader)
		{
			IXmlLineInfo lineInfo = reader as IXmlLineInfo;
			return "line " + lineInfo.LineNumber + ", pos " + lineInfo.LinePosition;
		}

		/// <summary>
		/// Splits on commas, trims each part and drops blanks: " D, N ,,E " gives [D, N, E]. It
		/// never returns null but may return an empty list; text must not be null.
		/// </summary>
		internal static List<string> SplitList(string text)
		{
			string[] parts = text.Split(new char[]
			{
				','
			}, StringSplitOptions.RemoveEmptyEntries);
			List<string> items = new List<string>(parts.Length);
			for (int index = 0; index < parts.Length; index++)
			{
				string item = parts[index].Trim();
				if (!string.IsNullOrEmpty(item))
				{
					items.Add(item);
				}
			}
			return items;
		}

		/// <summary>
		/// Groups that end up with no known members are not registered.
		/// </summary>
		internal static void ReadShiftGroups(XmlReader reader, SchedulingPeriod period)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			reader.ReadStartElement("ShiftGroups");
			while (!reader.Name.Equals("ShiftGroups", StringComparison.Ordinal))
			{
				ShiftSet group = ReadShiftGroup(reader, period);
				if (group.Shifts.Length != 0)
				{
					period.AddShiftGroup(group);
				}
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Each &lt;Shift&gt; child holds a shift type ID; unknown IDs are warned about and
		/// skipped. Members must be shift types already defined, not other groups.
		/// </summary>
		private static ShiftSet ReadShiftGroup(XmlReader reader, SchedulingPeriod period)
		{
			string groupId = reader.GetAttribute("ID");
			reader.ReadStartElement("ShiftGroup");
			ShiftSet group = new ShiftSet(groupId);
			while (!reader.Name.Equals("ShiftGroup", StringComparison.Ordinal))
			{
				string shiftId = reader.ReadElementContentAsString("Shift", "");
				Shift shift = period.FindShiftType(shiftId);
				if (shift == null)
				{
					Log.Write("Warning: Unable to add ShiftType: '" + shiftId + "' to ShiftGroup '" + groupId + "' because the ShiftType is not defined (" + DescribePosition(reader) + ").");
				}
				else
				{
					group.AddShift(shift);
				}
			}
			reader.ReadEndElement();
			return group;
		}

		/// <summary>
		/// Dispatches the children of &lt;Requests&gt;: OffDay and OnDay to ReadDayRequest,
		/// OffShift/OffShiftType and OnShift/OnShiftType to ReadShiftRequest, with the boolean
		/// telling the off form from the on form. The obsolete-name warning is given at most once
		/// per section for each shift form.
		/// </summary>
		internal static void ReadRequests(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			bool warnedOffShift = false;
			bool warnedOnShift = false;
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			reader.ReadStartElement("Requests");
			while (!reader.Name.Equals("Requests", StringComparison.Ordinal))
			{
				if (reader.Name.Equals("OffDay", StringComparison.Ordinal))
				{
					ReadDayRequest(reader, period, true);
					continue;
				}
				if (reader.Name.Equals("OnDay", StringComparison.Ordinal))
				{
					ReadDayRequest(reader, period, false);
					continue;
				}
				if (reader.Name.Equals("OffShift", StringComparison.Ordinal) || reader.Name.Equals("OffShiftType", StringComparison.Ordinal))
				{
					if (warnObsolete && !warnedOffShift && reader.Name.Equals("OffShift", StringComparison.Ordinal))
					{
						Log.Write("Warning: <OffShift> element is obsolete, use <OffShiftType> instead  (" + DescribePosition(reader) + ").");
						warnedOffShift = true;
					}
					ReadShiftRequest(reader, period, true);
					continue;
				}
				if (reader.Name.Equals("OnShift", StringComparison.Ordinal) || reader.Name.Equals("OnShiftType", StringComparison.Ordinal))
				{
					if (warnObsolete && !warnedOnShift && reader.Name.Equals("OnShift", StringComparison.Ordinal))
					{
						Log.Write("Warning: <OnShift> element is obsolete, use <OnShiftType> instead  (" + DescribePosition(reader) + ").");
						warnedOnShift = true;
					}
					ReadShiftRequest(reader, period, false);
					continue;
				}
				Log.Write("Warning: Unknown element <" + reader.Name + ">  (" + DescribePosition(reader) + ").");
				SkipElement(reader);
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Reads a day request whose data sits entirely in attributes: date (day index or date),
		/// weight and employee. weight is required, because double.Parse throws on a missing
		/// attribute and aborts the load. A request without date or employee leaves dayIndex at -1
		/// or employeeId null and is ignored without a warning.
		/// </summary>
		private static void ReadDayRequest(XmlReader reader, SchedulingPeriod period, bool isOff)
		{
			string dateText = reader.GetAttribute("date");
			double weight = double.Parse(reader.GetAttribute("weight"), Culture);
			string employeeId = reader.GetAttribute("employee");
			int dayIndex = -1;
			bool valid = true;
			if (reader.IsEmptyElement)
			{
				reader.Read();
			}
			else
			{
				reader.ReadStartElement();
				reader.ReadEndElement();
			}
			// The element is consumed before the date is checked, so failure needs no further
			// reads.
			if (dateText != null && !TryReadPeriodIndex(reader, dateText, period, out dayIndex))
			{
				valid = false;
			}
			if (valid && employeeId != null && dayIndex >= 0)
			{
				ModelContext employee = period.FindEmployee(employeeId);
				if (employee == null)
				{
					Log.Write("Warning: Unable to add day on/off. Unknown employee: " + employeeId);
					return;
				}
				if (isOff)
				{
					ShiftTypeOnOffConstraint.AddDayOn(employee, dayIndex, weight);
					return;
				}
				ShiftTypeOnOffConstraint.AddDayOff(employee, dayIndex, weight);
			}
		}

		/// <summary>
		/// Reads a shift request from attributes: shift, date, weight and employee. shift may be a
		/// shift type, a shift group or a comma list of shift types, resolved through
		/// ResolveShiftTypes. With isOff true each resolved shift is passed separately to
		/// AddShiftOn; otherwise a single shift goes to AddShiftOff, a list matching an existing
		/// group's members to AddGroupWithCheck, and any other list to AddGroupFromShifts.
		/// </summary>
		private static void ReadShiftRequest(XmlReader reader, SchedulingPeriod period, bool isOff)
		{
			string shiftText = reader.GetAttribute("shift");
			string dateText = reader.GetAttribute("date");
			double weight = double.Parse(reader.GetAttribute("weight"), Culture);
			string employeeId = reader.GetAttribute("employee");
			int dayIndex = -1;
			bool valid = true;
			if (reader.IsEmptyElement)
			{
				reader.Read();
			}
			else
			{
				reader.ReadStartElement();
				reader.ReadEndElement();
			}
			if (dateText != null && !TryReadPeriodIndex(reader, dateText, period, out dayIndex))
			{
				valid = false;
			}
			if (valid && employeeId != null && dayIndex >= 0)
			{
				ModelContext employee = period.FindEmployee(employeeId);
				if (employee == null)
				{
					Log.Write("Warning: Unable to add shift on/off. Unknown employee: " + employeeId);
					return;
				}
				// Once date and employee are valid, the shift attribute must be present, since
				// SplitList cannot take null.
				List<Shift> shifts = ResolveShiftTypes(SplitList(shiftText), period, reader);
				if (shifts == null)
				{
					Log.Write("Warning: '" + shiftText + "' is not a valid shift group, shift type or list of shift types (" + DescribePosition(reader) + ").");
					return;
				}
				if (isOff)
				{
					foreach (Shift shift in shifts)
					{
						ShiftTypeOnOffConstraint.AddShiftOn(employee, shift, dayIndex, weight);
					}
					return;
				}
				if (shifts.Count == 1)
				{
					ShiftTypeOnOffConstraint.AddShiftOff(employee, shifts[0], dayIndex, weight);
					return;
				}
				// FindShiftGroupByTypeIds looks for a defined group with exactly these shift
				// types, so a list can reuse a named group.
				ShiftSet group = period.FindShiftGroupByTypeIds(shifts);
				if (group != null)
				{
					ShiftTypeOnOffConstraint.AddGroupWithCheck(employee, group, dayIndex, weight);
					return;
				}
				ShiftTypeOnOffConstraint.AddGroupFromShifts(employee, shifts, dayIndex, weight);
				return;
			}
		}

		/// <summary>
		/// Reads one &lt;Sequence&gt; and offers its Min and Max constraints to the list through
		/// SequenceConstraint.TryAdd, which may refuse a constraint it judges always satisfied; a
		/// refusal is only logged.
		/// </summary>
		internal static void ReadSequenceConstraints(XmlReader reader, SchedulingPeriod period, List<SequenceConstraint> constraints)
		{
			SequenceConstraint[] sequence = ReadSequence(reader, period);
			if (sequence != null)
			{
				for (int index = 0; index < sequence.Length; index++)
				{
					if (sequence[index] != null && !SequenceConstraint.TryAdd(period, sequence[index], constraints))
					{
						Log.Write("Warning: Not adding constraint because the constraint will always be satisfied (" + DescribePosition(reader) + ").");
					}
				}
			}
		}

		/// <summary>
		/// Collects the Min/Max limits, an optional day window and one or more &lt;Pattern&gt;
		/// children, then gives both limits the same window and patterns. When both limits exist
		/// the Max gets clones, so the two constraints never share StartPattern objects. Returns
		/// null for an invalid or reversed window or when no pattern was read; an empty
		/// &lt;Sequence/&gt; returns an array of two nulls.
		/// </summary>
		private static SequenceConstraint[] ReadSequence(XmlReader reader, SchedulingPeriod period)
		{
			int firstDay = 0;
			int lastDay = period.DayCount - 1;
			bool invalid = false;
			SequenceConstraint minConstraint = null;
			SequenceConstraint maxConstraint = null;
			List<StartPattern> patterns = new List<StartPattern>();
			SequenceConstraint[] result = new SequenceConstraint[2];
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return result;
			}
			reader.ReadStartElement("Sequence");
			while (!reader.Name.Equals("Sequence", StringComparison.Ordinal))
			{
				if (reader.Name.Equals("Min", StringComparison.Ordinal))
				{
					minConstraint = ReadSequenceLimit(reader, period);
					// Min is the Unassigned side and Max the Assigned side, matching the other
					// limit readers.
					minConstraint.Kind = TaskLabel.Unassigned;
					continue;
				}
				if (reader.Name.Equals("Max", StringComparison.Ordinal))
				{
					maxConstraint = ReadSequenceLimit(reader, period);
					maxConstraint.Kind = TaskLabel.Assigned;
					continue;
				}
				if (reader.Name.Equals("PeriodStart", StringComparison.Ordinal))
				{
					string startText = reader.ReadElementContentAsString();
					int startIndex;
					if (TryReadPeriodIndex(reader, startText, period, out startIndex))
						firstDay = startIndex;
					else
						invalid = true;
					continue;
				}
				if (reader.Name.Equals("PeriodEnd", StringComparison.Ordinal))
				{
					string endText = reader.ReadElementContentAsString();
					int endIndex;
					if (TryReadPeriodIndex(reader, endText, period, out endIndex))
						lastDay = endIndex;
					else
						invalid = true;
					continue;
				}
				if (reader.Name.Equals("Pattern", StringComparison.Ordinal))
				{
					StartPattern[] readPatterns = ReadSequencePattern(reader, period);
					if (readPatterns != null && readPatterns.Length != 0)
					{
						patterns.AddRange(readPatterns);
					}
					continue;
				}
				Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
				SkipElement(reader);
			}
			reader.ReadEndElement();
			if (invalid)
			{
				return null;
			}
			if (lastDay < firstDay)
			{
				Log.Write("Warning: Sequence end period '" + lastDay.ToString() + "' is before the start period '" + firstDay + "' (" + DescribePosition(reader) + ").");
				return null;
			}
			// A limit without any pattern would match nothing, so the whole sequence is dropped
			// without a warning.
			if (patterns.Count == 0)
			{
				return null;
			}
			if (minConstraint != null)
			{
				minConstraint.FirstDay = firstDay;
				minConstraint.LastDay = lastDay;
				minConstraint.Patterns = patterns;
				result[0] = minConstraint;
			}
			if (maxConstraint != null)
			{
				maxConstraint.FirstDay = firstDay;
				maxConstraint.LastDay = lastDay;
				if (minConstraint == null)
				{
					maxConstraint.Patterns = patterns;
				}
				else
				{
					maxConstraint.Patterns = new List<StartPattern>(patterns.Count);
					for (int index = 0; index < patterns.Count; index++)
					{
						maxConstraint.Patterns.Add(patterns[index].Clone());
					}
				}
				result[1] = maxConstraint;
			}
			return result;
		}

		/// <summary>
		/// Reads a Min or Max inside &lt;Sequence&gt;, which carries only attributes: count
		/// (default 0), weight (default 10000), function and label (default empty). The element is
		/// expected to have no content, since its start tag is followed directly by ReadEndElement.
		/// </summary>
		private static SequenceConstraint ReadSequenceLimit(XmlReader reader, SchedulingPeriod period)
		{
			SequenceConstraint constraint = new SequenceConstraint(0, period.DayCount - 1);
			constraint.Weight = 10000.0;
			constraint.Function = TaskCategory.Neutral;
			constraint.Limit = 0;
			string weightText = reader.GetAttribute("weight");
			string functionText = reader.GetAttribute("function");
			string labelText = reader.GetAttribute("label");
			string countText = reader.GetAttribute("count");
			if (reader.IsEmptyElement)
			{
				reader.Read();
			}
			else
			{
				reader.ReadStartElement();
				reader.ReadEndElement();
			}
			if (countText != null)
			{
				constraint.Limit = int.Parse(countText, Culture);
			}
			if (weightText != null)
			{
				constraint.Weight = double.Parse(weightText, Culture);
				// A weight attribute resets the function to linear; a function attribute, read
				// afterwards, can still change it.
				constraint.Function = TaskCategory.Neutral;
			}
			if (functionText != null)
			{
				constraint.Function = ParseFunction(functionText, reader);
			}
			constraint.Label = labelText != null ? labelText : "";
			return constraint;
		}

		/// <summary>
		/// Reads a &lt;Pattern&gt;: every child other than Start and StartExcludes is a cell, in
		/// document order. Cell text "-" is Off, "*" Either, "$" On; otherwise &lt;Shift&gt; is
		/// Single and &lt;NotShift&gt; NotSingle, resolved afterwards to a shift type, a named
		/// group, or an ad hoc group for a comma list, which switches the state to AnyOf or NoneOf.
		/// Start takes day indices, weekday names or dates, and StartExcludes removes days. Returns
		/// one StartPattern per start target, all sharing the cells, or null if any cell failed to
		/// resolve.
		/// </summary>
		private static StartPattern[] ReadSequencePattern(XmlReader reader, SchedulingPeriod period)
		{
			bool valid = true;
			List<string> cellTexts = new List<string>();
			List<StartPattern.CellState> states = new List<StartPattern.CellState>();
			List<DayTarget> starts = new List<DayTarget>();
			bool[] excludedDays = null;
			bool[] startDays = null;
			reader.ReadStartElement("Pattern");
			while (!reader.Name.Equals("Pattern", StringComparison.Ordinal))
			{
				string elementName = reader.Name;
				if (elementName.Equals("Start", StringComparison.Ordinal))
				{
					if (startDays == null)
					{
						// startDays has one flag per period day; weekday entries mark every
						// seventh day from their first index.
						startDays = new bool[period.DayCount];
					}
					foreach (string startItem in SplitList(reader.ReadElementContentAsString()))
					{
						if (IsInteger(startItem))
						{
							DayTarget dayTarget = ParseDayIndexTarget(elementName, startItem, reader, period);
							if (dayTarget != null)
							{
								startDays[dayTarget.DayIndex] = true;
								starts.Add(dayTarget);
							}
						}
						else if (IsWeekdayName(startItem))
						{
							DayTarget weekdayTarget = ParseWeekdayTarget(elementName, startItem, reader, period);
							if (weekdayTarget != null)
							{
								// Example: a period starting Friday with "Monday" gives first
								// index 3 and marks days 3, 10, 17 and onward.
								for (int day = weekdayTarget.DayIndex; day < startDays.Length; day += 7)
								{
									startDays[day] = true;
								}
								starts.Add(weekdayTarget);
							}
						}
						else
						{
							DayTarget dateTarget = ParseDateTarget(elementName, startItem, reader, period);
							if (dateTarget != null)
							{
								startDays[dateTarget.DayIndex] = true;
								starts.Add(dateTarget);
							}
						}
					}
					continue;
				}
				if (elementName.Equals("StartExcludes", StringComparison.Ordinal))
				{
					if (reader.IsEmptyElement)
					{
						reader.Read();
						continue;
					}
					if (excludedDays == null)
					{
						excludedDays = new bool[period.DayCount];
					}
					foreach (string excludedItem in SplitList(reader.ReadElementContentAsString()))
					{
						if (IsInteger(excludedItem))
						{
							DayTarget excludedDay = ParseDayIndexTarget(elementName, excludedItem, reader, period);
							if (excludedDay != null)
							{
								excludedDays[excludedDay.DayIndex] = true;
							}
						}
						else if (IsWeekdayName(excludedItem))
						{
							DayTarget excludedWeekday = ParseWeekdayTarget(elementName, excludedItem, reader, period);
							if (excludedWeekday != null)
							{
								for (int day = excludedWeekday.DayIndex; day < excludedDays.Length; day += 7)
								{
									excludedDays[day] = true;
								}
							}
						}
						else
						{
							DayTarget excludedDate = ParseDateTarget(elementName, excludedItem, reader, period);
							if (excludedDate != null)
							{
								excludedDays[excludedDate.DayIndex] = true;
							}
						}
					}
					continue;
				}
				string cellText = reader.ReadElementContentAsString();
				cellTexts.Add(cellText);
				if (cellText.Equals("-", StringComparison.Ordinal))
				{
					states.Add(StartPattern.CellState.Off);
				}
				else if (cellText.Equals("*", StringComparison.Ordinal))
				{
					states.Add(StartPattern.CellState.Either);
				}
				else if (cellText.Equals("$", StringComparison.Ordinal))
				{
					states.Add(StartPattern.CellState.On);
				}
				else if (elementName.Equals("Shift", StringComparison.Ordinal))
				{
					states.Add(StartPattern.CellState.Single);
				}
				else if (elementName.Equals("NotShift", StringComparison.Ordinal))
				{
					states.Add(StartPattern.CellState.NotSingle);
				}
			}
			reader.ReadEndElement();
			StartPattern.CellState[] cells = states.ToArray();
			IndexedItem[] items = new IndexedItem[cells.Length];
			for (int index = 0; index < cellTexts.Count; index++)
			{
				StartPattern.CellState state = cells[index];
				if (state == StartPattern.CellState.Single || state == StartPattern.CellState.NotSingle)
				{
					string text = cellTexts[index];
					List<string> ids = SplitList(text);
					if (ids.Count == 0)
					{
						Log.Write("Warning: '" + text + "' is not a defined Shift or ShiftGroup ID (" + DescribePosition(reader) + ").");
						valid = false;
					}
					else if (ids.Count > 1)
					{
						// GetOrCreateShiftGroup returns a group containing exactly the listed
						// shift types, reusing or creating one.
						ShiftSet listGroup = period.GetOrCreateShiftGroup(ids);
						if (listGroup != null)
						{
							items[index] = listGroup;
							if (state == StartPattern.CellState.Single)
							{
								cells[index] = StartPattern.CellState.AnyOf;
							}
							else if (state == StartPattern.CellState.NotSingle)
							{
								cells[index] = StartPattern.CellState.NoneOf;
							}
						}
						else
						{
							Log.Write("Warning: '" + text + "' is not a valid list of shift type IDs (" + DescribePosition(reader) + ").");
							valid = false;
						}
					}
					else
					{
						// A single ID is tried as a shift type first and only then as a group; a
						// group turns the state into AnyOf or NoneOf.
						string id = ids[0];
						Shift shift = period.FindShiftType(id);
						if (shift != null)
						{
							items[index] = shift;
							continue;
						}
						ShiftSet namedGroup = period.FindShiftGroup(id);
						if (namedGroup != null)
						{
							items[index] = namedGroup;
							if (state == StartPattern.CellState.Single)
							{
								cells[index] = StartPattern.CellState.AnyOf;
							}
							else if (state == StartPattern.CellState.NotSingle)
							{
								cells[index] = StartPattern.CellState.NoneOf;
							}
						}
						else
						{
							Log.Write("Warning: '" + text + "' in constraint Sequences is not a defined Shift or ShiftGroup ID (" + DescribePosition(reader) + ").");
							valid = false;
						}
					}
				}
			}
			// With exclusions present, start targets are rebuilt as explicit day numbers: the
			// allowed starts, or every day when none were given, minus the excluded days. Weekday
			// and date targets thereby become plain DayNumber targets. Example: Start "Monday" in
			// a 14-day period starting Monday with StartExcludes "7" leaves only day 0.
			if (excludedDays != null)
			{
				starts.Clear();
				if (startDays == null)
				{
					startDays = new bool[period.DayCount];
					for (int day = 0; day < startDays.Length; day++)
					{
						startDays[day] = true;
					}
				}
				for (int dayIndex = 0; dayIndex < startDays.Length; dayIndex++)
				{
					if (startDays[dayIndex] && !excludedDays[dayIndex])
					{
						DayTarget target = new DayTarget();
						target.DayIndex = dayIndex;
						target.Kind = StartPattern.StartDayType.DayNumber;
						starts.Add(target);
					}
				}
			}
			else if (startDays == null)
			{
				DayTarget anyTarget = new DayTarget();
				anyTarget.Kind = StartPattern.StartDayType.Any;
				starts.Add(anyTarget);
			}
			// If exclusions removed every start, starts is empty and the pattern yields null.
			if (valid && starts.Count > 0)
			{
				StartPattern[] patterns = new StartPattern[starts.Count];
				DayTarget first = starts[0];
				// The first target builds the pattern; each further target is a clone with its
				// start fields replaced, so all copies share the same cells and items.
				StartPattern basePattern = new StartPattern(first.DayIndex, first.Weekday, first.Kind, cells, items);
				patterns[0] = basePattern;
				for (int position = 1; position < starts.Count; position++)
				{
					DayTarget next = starts[position];
					StartPattern copy = basePattern.Clone();
					copy.StartOffset = next.DayIndex;
					copy.StartType = next.Kind;
					copy.StartDay = next.Weekday;
					patterns[position] = copy;
				}
				return patterns;
			}
			return null;
		}

		/// <summary>
		/// Uses int.TryParse with the current culture; "-3" counts as an integer and is then
		/// rejected by the range check in ParseDayIndexTarget.
		/// </summary>
		private static bool IsInteger(string text)
		{
			return int.TryParse(text, out int value);
		}

		/// <summary>
		/// Matches full English weekday names case-insensitively; abbreviations such as "Mon" fall
		/// through to date parsing.
		/// </summary>
		private static bool IsWeekdayName(string text)
		{
			if (!text.Equals("Monday", StringComparison.OrdinalIgnoreCase) && !text.Equals("Tuesday", StringComparison.OrdinalIgnoreCase) && !text.Equals("Wednesday", StringComparison.OrdinalIgnoreCase) && !text.Equals("Thursday", StringComparison.OrdinalIgnoreCase) && !text.Equals("Friday", StringComparison.OrdinalIgnoreCase) && !text.Equals("Saturday", StringComparison.OrdinalIgnoreCase))
			{
				return text.Equals("Sunday", StringComparison.OrdinalIgnoreCase);
			}
			return true;
		}

		/// <summary>
		/// DateTime.Parse throws on text that is not a date, which aborts the whole load; a valid
		/// date outside the period logs a warning and returns null.
		/// </summary>
		private static DayTarget ParseDateTarget(string elementName, string text, XmlReader reader, SchedulingPeriod period)
		{
			DateTime date = DateTime.Parse(text, Culture);
			if (!period.IsInPeriod(date))
			{
				Log.Write("Warning: In element <" + elementName + "> '" + text + "' is outside of the planning period (" + DescribePosition(reader) + ").");
				return null;
			}
			return new DayTarget
			{
				DayIndex = period.GetDayIndex(date),
				Kind = StartPattern.StartDayType.DayNumber,
				Date = date
			};
		}

		/// <summary>
		/// DayIndex holds the first index in the period that falls on this weekday, between 0 and
		/// 6, and Kind marks the target as a weekday.
		/// </summary>
		private static DayTarget ParseWeekdayTarget(string elementName, string text, XmlReader reader, SchedulingPeriod period)
		{
			WeekdayIndex weekday = ParseWeekday(text, elementName, reader, period);
			if (weekday == null)
			{
				return null;
			}
			return new DayTarget
			{
				DayIndex = weekday.Index,
				Weekday = weekday.Weekday,
				Kind = StartPattern.StartDayType.Weekday
			};
		}

		/// <summary>
		/// Maps a weekday name, case-insensitively, to the weekday and its first index in the
		/// period; any other text logs a warning naming the element and returns null.
		/// </summary>
		private static WeekdayIndex ParseWeekday(string text, string elementName, XmlReader reader, SchedulingPeriod period)
		{
			DayOfWeek weekday;
			int offset;
			WeekdayOffsets offsets = GetWeekdayOffsets(period.StartDate);
			if (text.Equals("Monday", StringComparison.OrdinalIgnoreCase))
			{
				weekday = DayOfWeek.Monday;
				offset = offsets.MondayOffset;
			}
			else if (text.Equals("Tuesday", StringComparison.OrdinalIgnoreCase))
			{
				weekday = DayOfWeek.Tuesday;
				offset = offsets.TuesdayOffset;
			}
			else if (text.Equals("Wednesday", StringComparison.OrdinalIgnoreCase))
			{
				weekday = DayOfWeek.Wednesday;
				offset = offsets.WednesdayOffset;
			}
			else if (text.Equals("Thursday", StringComparison.OrdinalIgnoreCase))
			{
				weekday = DayOfWeek.Thursday;
				offset = offsets.ThursdayOffset;
			}
			else if (text.Equals("Friday", StringComparison.OrdinalIgnoreCase))
			{
				weekday = DayOfWeek.Friday;
				offset = offsets.FridayOffset;
			}
			else if (text.Equals("Saturday", StringComparison.OrdinalIgnoreCase))
			{
				weekday = DayOfWeek.Saturday;
				offset = offsets.SaturdayOffset;
			}
			else
			{
				if (!text.Equals("Sunday", StringComparison.OrdinalIgnoreCase))
				{
					Log.Write("Warning: Unknown value in <" + elementName + "> : '" + text + "' (" + DescribePosition(reader) + ").");
					return null;
				}
				weekday = DayOfWeek.Sunday;
				offset = offsets.SundayOffset;
			}
			return new WeekdayIndex(weekday, offset);
		}

		/// <summary>
		/// Builds the offset table from startDate to the first occurrence of each weekday, each 0
		/// to 6. Each entry equals (target - start + 7) % 7 with Sunday as 0: for a Thursday start,
		/// Monday gives (1 - 4 + 7) % 7 = 4.
		/// </summary>
		private static WeekdayOffsets GetWeekdayOffsets(DateTime startDate)
		{
			switch (startDate.DayOfWeek)
			{
			case DayOfWeek.Monday:
			{
				WeekdayOffsets monday = new WeekdayOffsets();
				monday.MondayOffset = 0;
				monday.TuesdayOffset = 1;
				monday.WednesdayOffset = 2;
				monday.ThursdayOffset = 3;
				monday.FridayOffset = 4;
				monday.SaturdayOffset = 5;
				monday.SundayOffset = 6;
				return monday;
			}
			case DayOfWeek.Tuesday:
			{
				WeekdayOffsets tuesday = new WeekdayOffsets();
				tuesday.MondayOffset = 6;
				tuesday.TuesdayOffset = 0;
				tuesday.WednesdayOffset = 1;
				tuesday.ThursdayOffset = 2;
				tuesday.FridayOffset = 3;
				tuesday.SaturdayOffset = 4;
				tuesday.SundayOffset = 5;
				return tuesday;
			}
			case DayOfWeek.Wednesday:
			{
				WeekdayOffsets wednesday = new WeekdayOffsets();
				wednesday.MondayOffset = 5;
				wednesday.TuesdayOffset = 6;
				wednesday.WednesdayOffset = 0;
				wednesday.ThursdayOffset = 1;
				wednesday.FridayOffset = 2;
				wednesday.SaturdayOffset = 3;
				wednesday.SundayOffset = 4;
				return wednesday;
			}
			case DayOfWeek.Thursday:
			{
				WeekdayOffsets thursday = new WeekdayOffsets();
				thursday.MondayOffset = 4;
				thursday.TuesdayOffset = 5;
				thursday.WednesdayOffset = 6;
				thursday.ThursdayOffset = 0;
				thursday.FridayOffset = 1;
				thursday.SaturdayOffset = 2;
				thursday.SundayOffset = 3;
				return thursday;
			}
			case DayOfWeek.Friday:
			{
				WeekdayOffsets friday = new WeekdayOffsets();
				friday.MondayOffset = 3;
				friday.TuesdayOffset = 4;
				friday.WednesdayOffset = 5;
				friday.ThursdayOffset = 6;
				friday.FridayOffset = 0;
				friday.SaturdayOffset = 1;
				friday.SundayOffset = 2;
				return friday;
			}
			case DayOfWeek.Saturday:
			{
				WeekdayOffsets saturday = new WeekdayOffsets();
				saturday.MondayOffset = 2;
				saturday.TuesdayOffset = 3;
				saturday.WednesdayOffset = 4;
				saturday.ThursdayOffset = 5;
				saturday.FridayOffset = 6;
				saturday.SaturdayOffset = 0;
				saturday.SundayOffset = 1;
				return saturday;
			}
			case DayOfWeek.Sunday:
			{
				WeekdayOffsets sunday = new WeekdayOffsets();
				sunday.MondayOffset = 1;
				sunday.TuesdayOffset = 2;
				sunday.WednesdayOffset = 3;
				sunday.ThursdayOffset = 4;
				sunday.FridayOffset = 5;
				sunday.SaturdayOffset = 6;
				sunday.SundayOffset = 0;
				return sunday;
			}
			// DayOfWeek has only seven defined values, so this branch is reached only for an
			// out-of-range enum value; it uses the Monday table.
			default:
			{
				WeekdayOffsets fallback = new WeekdayOffsets();
				fallback.MondayOffset = 0;
				fallback.TuesdayOffset = 1;
				fallback.WednesdayOffset = 2;
				fallback.ThursdayOffset = 3;
				fallback.FridayOffset = 4;
				fallback.SaturdayOffset = 5;
				fallback.SundayOffset = 6;
				return fallback;
			}
			}
		}

		/// <summary>
		/// Parses a day index with the invariant culture and accepts it only within 0 to DayCount -
		/// 1; a non-integer throws, which aborts the load.
		/// </summary>
		private static DayTarget ParseDayIndexTarget(string elementName, string text, XmlReader reader, SchedulingPeriod period)
		{
			int dayIndex = int.Parse(text, Culture);
			if (dayIndex < 0 || dayIndex >= period.DayCount)
			{
				Log.Write("Warning: In element <" + elementName + "> '" + dayIndex.ToString() + "' is outside of the planning period (" + DescribePosition(reader) + ").");
				return null;
			}
			return new DayTarget
			{
				DayIndex = dayIndex,
				Kind = StartPattern.StartDayType.DayNumber
			};
		}

		/// <summary>
		/// Builds a Max-side constraint with limit 0 over a single-cell pattern, with default
		/// weight 100000, Constant function (Highlight) and any start day. shift with one ID gives
		/// a Single cell and a list an ad hoc AnyOf group; shiftGroup with one ID is tried as a
		/// group then as a shift type, and a list as an ad hoc group. With neither attribute the
		/// cell is On. The constraint is offered to constraints through TryAdd and returned even if
		/// TryAdd refused it.
		/// </summary>
		internal static SequenceConstraint ReadUseIfNeeded(XmlReader reader, SchedulingPeriod period, List<SequenceConstraint> constraints)
		{
			int windowStart = 0;
			int windowEnd = period.DayCount - 1;
			bool outOfRange = false;
			SequenceConstraint constraint = new SequenceConstraint(windowStart, windowEnd);
			constraint.Kind = TaskLabel.Assigned;
			constraint.Weight = 100000.0;
			constraint.Function = TaskCategory.Highlight;
			constraint.Limit = 0;
			string weightText = reader.GetAttribute("weight");
			string labelText = reader.GetAttribute("label");
			string functionText = reader.GetAttribute("function");
			string startText = reader.GetAttribute("start");
			string startDateText = reader.GetAttribute("startDate");
			string endText = reader.GetAttribute("end");
			string endDateText = reader.GetAttribute("endDate");
			string shiftText = reader.GetAttribute("shift");
			string shiftGroupText = reader.GetAttribute("shiftGroup");
			// The element is consumed up front; everything it carries is in the attributes already
			// read.
			if (reader.IsEmptyElement)
			{
				reader.Read();
			}
			else
			{
				reader.ReadStartElement("UseIfNeeded");
				reader.ReadEndElement();
			}
			if (weightText != null)
			{
				constraint.Weight = double.Parse(weightText, Culture);
			}
			if (labelText != null)
			{
				constraint.Label = labelText;
			}
			if (functionText != null)
			{
				if (functionText.Equals("Linear", StringComparison.OrdinalIgnoreCase))
				{
					constraint.Function = TaskCategory.Neutral;
				}
				else if (functionText.Equals("Quadratic", StringComparison.OrdinalIgnoreCase))
				{
					constraint.Function = TaskCategory.Warning;
				}
				else if (functionText.Equals("Constant", StringComparison.OrdinalIgnoreCase))
				{
					constraint.Function = TaskCategory.Highlight;
				}
				else
				{
					Log.Write("Warning: Unknown function attribute '" + functionText + "' (" + DescribePosition(reader) + ").");
				}
			}
			// Index bounds are read before date bounds, so startDate and endDate win when both
			// forms are given.
			if (startText != null)
			{
				int start = int.Parse(startText, Culture);
				if (0 <= start && start < period.DayCount)
					windowStart = start;
				else
				{
					Log.Write("Warning: UseIfNeeded->WindowStart '" + start + "' is outside of the planning period (" + DescribePosition(reader) + ").");
					outOfRange = true;
				}
			}
			if (startDateText != null)
			{
				DateTime startDate = DateTime.Parse(startDateText, Culture);
				if (period.IsInPeriod(startDate))
					windowStart = period.GetDayIndex(startDate);
				else
				{
					Log.Write("Warning: UseIfNeeded->WindowStartDate '" + startDate.ToString(DateFormat, Culture) + "' is outside of the planning period (" + DescribePosition(reader) + ").");
					outOfRange = true;
				}
			}
			if (endText != null)
			{
				int end = int.Parse(endText, Culture);
				if (0 <= end && end < period.DayCount)
					windowEnd = end;
				else
				{
					Log.Write("Warning: UseIfNeeded->WindowEnd '" + end + "' is outside of the planning period (" + DescribePosition(reader) + ").");
					outOfRange = true;
				}
			}
			if (endDateText != null)
			{
				DateTime endDate = DateTime.Parse(endDateText, Culture);
				if (period.IsInPeriod(endDate))
					windowEnd = period.GetDayIndex(endDate);
				else
				{
					Log.Write("Warning: UseIfNeeded->WindowEndDate '" + endDate.ToString(DateFormat, Culture) + "' is outside of the planning period (" + DescribePosition(reader) + ").");
					outOfRange = true;
				}
			}
			bool valid = true;
			StartPattern.CellState[] states = new StartPattern.CellState[1];
			IndexedItem[] items = new IndexedItem[1];
			// shift takes precedence; shiftGroup is only read when shift is absent.
			if (shiftText != null)
			{
				List<string> shiftIds = SplitList(shiftText);
				if (shiftIds.Count == 1)
				{
					string shiftId = shiftIds[0];
					Shift shift = period.FindShiftType(shiftId);
					if (shift == null)
					{
						Log.Write("Warning: ShiftType '" + shiftText + "', in constraint UseIfNeeded is not defined (" + DescribePosition(reader) + ").");
						valid = false;
					}
					else
					{
						states[0] = StartPattern.CellState.Single;
						items[0] = shift;
					}
				}
				else if (shiftIds.Count > 1)
				{
					ShiftSet listGroup = period.GetOrCreateShiftGroup(shiftIds);
					if (listGroup == null)
					{
						Log.Write("Warning: ShiftGroup '" + shiftText + "', in constraint UseIfNeeded is not valid (" + DescribePosition(reader) + ").");
						valid = false;
					}
					else
					{
						states[0] = StartPattern.CellState.AnyOf;
						items[0] = listGroup;
					}
				}
				else
				{
					valid = false;
				}
			}
			else if (shiftGroupText != null)
			{
				List<string> groupIds = SplitList(shiftGroupText);
				if (groupIds.Count == 1)
				{
					string groupId = groupIds[0];
					ShiftSet namedGroup = period.FindShiftGroup(groupId);
					if (namedGroup != null)
					{
						states[0] = StartPattern.CellState.AnyOf;
						items[0] = namedGroup;
					}
					else
					{
						Shift groupShift = period.FindShiftType(groupId);
						if (groupShift == null)
						{
							Log.Write("Warning: ShiftType or ShiftGroup '" + shiftGroupText + "', in constraint UseIfNeeded is not defined (" + DescribePosition(reader) + ").");
							valid = false;
						}
						else
						{
							states[0] = StartPattern.CellState.Single;
							items[0] = groupShift;
						}
					}
				}
				else if (groupIds.Count > 1)
				{
					ShiftSet combinedGroup = period.GetOrCreateShiftGroup(groupIds);
					if (combinedGroup == null)
					{
						Log.Write("Warning: ShiftGroup '" + shiftGroupText + "', in constraint UseIfNeeded not defined (" + DescribePosition(reader) + ").");
						valid = false;
					}
					else
					{
						states[0] = StartPattern.CellState.AnyOf;
						items[0] = combinedGroup;
					}
				}
				else
				{
					valid = false;
				}
			}
			else
			{
				states[0] = StartPattern.CellState.On;
			}
			// A failed shift lookup and an out-of-range window both drop the constraint; the
			// warnings were logged where they arose.
			if (!valid | outOfRange)
			{
				return null;
			}
			if (windowEnd < windowStart)
			{
				Log.Write("Warning: UseIfNeeded end window '" + windowEnd.ToString() + "' is before match start window '" + windowStart.ToString() + "' (" + DescribePosition(reader) + ").");
				return null;
			}
			StartPattern pattern = new StartPattern(0, DayOfWeek.Sunday, StartPattern.StartDayType.Any, states, items);
			constraint.FirstDay = windowStart;
			constraint.LastDay = windowEnd;
			constraint.Patterns = new List<StartPattern>
			{
				pattern
			};
			if (!SequenceConstraint.TryAdd(period, constraint, constraints))
			{
				Log.Write("Warning: Not adding constraint because the constraint will always be satisfied (" + DescribePosition(reader) + ").");
			}
			return constraint;
		}

		/// <summary>
		/// Handles MinTot, MaxTot, MinSeq and MaxSeq from attributes: value (the limit), weight
		/// (default 100000), function, label, start and end (index or date), and shift (one ID,
		/// "-", "$", a group or a list). Totals become one constraint whose single-cell pattern is
		/// counted against the limit. Sequences are encoded as forbidden patterns with Kind
		/// Assigned and Limit 0, so any match counts as a violation.
		/// </summary>
		internal static void ReadTotalLimit(XmlReader reader, SchedulingPeriod period, List<SequenceConstraint> constraints, TaskLabel limitKind, bool consecutive)
		{
			string weightText = reader.GetAttribute("weight");
			string functionText = reader.GetAttribute("function");
			string shiftText = reader.GetAttribute("shift");
			string labelText = reader.GetAttribute("label");
			string startText = reader.GetAttribute("start");
			string endText = reader.GetAttribute("end");
			string valueText = reader.GetAttribute("value");
			if (reader.IsEmptyElement)
			{
				reader.Read();
			}
			else
			{
				reader.ReadStartElement();
				reader.ReadEndElement();
			}
			int limit = 0;
			double weight = 100000.0;
			TaskCategory function = TaskCategory.Neutral;
			string label = labelText != null ? labelText : "";
			int firstDay = 0;
			int lastDay = period.DayCount - 1;
			StartPattern.CellState state = StartPattern.CellState.On;
			IndexedItem item = null;
			bool valid = true;
			if (valueText != null)
			{
				limit = int.Parse(valueText, Culture);
			}
			if (weightText != null)
			{
				weight = double.Parse(weightText, Culture);
				function = TaskCategory.Neutral;
			}
			if (functionText != null)
			{
				function = ParseFunction(functionText, reader);
			}
			// TryReadPeriodIndex overwrites the out value even on failure, so the full-period
			// default is restored after a rejected bound instead of dropping the rule.
			if (startText != null && !TryReadPeriodIndex(reader, startText, period, out firstDay))
			{
				firstDay = 0;
			}
			if (endText != null && !TryReadPeriodIndex(reader, endText, period, out lastDay))
			{
				lastDay = period.DayCount - 1;
			}
			if (shiftText != null)
			{
				List<string> ids = SplitList(shiftText);
				if (ids.Count == 1)
				{
					string id = ids[0];
					// Without a shift attribute the state stays On, which counts any worked day.
					if (id.Equals("-", StringComparison.Ordinal))
					{
						state = StartPattern.CellState.Off;
					}
					else if (id.Equals("$", StringComparison.Ordinal))
					{
						state = StartPattern.CellState.On;
					}
					else
					{
						item = period.FindShiftType(id);
						if (item != null)
						{
							state = StartPattern.CellState.Single;
						}
						else
						{
							item = period.FindShiftGroup(id);
							if (item != null)
							{
								state = StartPattern.CellState.AnyOf;
							}
							else
							{
								Log.Write("Warning: '" + shiftText + "' is not a defined Shift or ShiftGroup ID (" + DescribePosition(reader) + ").");
								valid = false;
							}
						}
					}
				}
				else if (ids.Count > 1)
				{
					item = period.GetOrCreateShiftGroup(ids);
					if (item != null)
					{
						state = StartPattern.CellState.AnyOf;
					}
					else
					{
						Log.Write("Warning: '" + shiftText + "' is not a valid list of shift type IDs (" + DescribePosition(reader) + ").");
						valid = false;
					}
				}
				else
				{
					Log.Write("Warning: '" + shiftText + "' is not a defined Shift or ShiftGroup ID (" + DescribePosition(reader) + ").");
					valid = false;
				}
			}
			if (lastDay < firstDay)
			{
				Log.Write("Warning: Constraint end window '" + lastDay.ToString() + "' is before constraint start window '" + firstDay.ToString() + "' (" + DescribePosition(reader) + ").");
				valid = false;
			}
			if (!valid)
			{
				return;
			}
			SequenceConstraint constraint = new SequenceConstraint(firstDay, lastDay);
			constraint.Weight = weight;
			constraint.Function = function;
			constraint.Label = label;
			if (!consecutive)
			{
				constraint.Kind = limitKind;
				constraint.Limit = limit;
				StartPattern pattern = new StartPattern(0, DayOfWeek.Sunday, StartPattern.StartDayType.Any, new StartPattern.CellState[1]
				{
					state
				}, new IndexedItem[1]
				{
					item
				});
				constraint.Patterns = new List<StartPattern>
				{
					pattern
				};
			}
			else
			{
				constraint.Kind = TaskLabel.Assigned;
				constraint.Limit = 0;
				// MaxSeq forbids runs longer than the limit by matching limit + 1 consecutive
				// cells: value=3 on shift N gives the pattern N,N,N,N, allowed 0 times.
				if (limitKind == TaskLabel.Assigned)
				{
					StartPattern.CellState[] runStates = new StartPattern.CellState[limit + 1];
					for (int index = 0; index < runStates.Length; index++)
					{
						runStates[index] = state;
					}
					IndexedItem[] runItems = new IndexedItem[limit + 1];
					if (item != null)
					{
						for (int index = 0; index < runItems.Length; index++)
						{
							runItems[index] = item;
						}
					}
					StartPattern runPattern = new StartPattern(0, DayOfWeek.Sunday, StartPattern.StartDayType.Any, runStates, runItems);
					constraint.Patterns = new List<StartPattern>
					{
						runPattern
					};
				}
				else
				{
					// MinSeq forbids every run shorter than the limit, each framed by boundary
					// cells of the opposite state: value=3 with state On gives Off,On,Off and
					// Off,On,On,Off. A limit of 1 or less yields no patterns.
					List<StartPattern> shortRuns = new List<StartPattern>(limit);
					StartPattern.CellState boundary = StartPattern.CellState.Off;
					if (state == StartPattern.CellState.Off)
					{
						boundary = StartPattern.CellState.On;
					}
					else if (state == StartPattern.CellState.On)
					{
						boundary = StartPattern.CellState.Off;
					}
					else if (state == StartPattern.CellState.Single)
					{
						boundary = StartPattern.CellState.NotSingle;
					}
					else if (state == StartPattern.CellState.AnyOf)
					{
						boundary = StartPattern.CellState.NoneOf;
					}
					for (int runLength = 1; runLength < limit; runLength++)
					{
						int patternLength = runLength + 2;
						StartPattern.CellState[] shortStates = new StartPattern.CellState[patternLength];
						for (int index = 1; index < shortStates.Length - 1; index++)
						{
							shortStates[index] = state;
						}
						shortStates[0] = boundary;
						shortStates[shortStates.Length - 1] = boundary;
						// Boundary cells share the same item, so a NotSingle or NoneOf boundary
						// refers to the same shift type or group as the run.
						IndexedItem[] shortItems = new IndexedItem[patternLength];
						if (item != null)
						{
							for (int index = 0; index < shortItems.Length; index++)
							{
								shortItems[index] = item;
							}
						}
						StartPattern shortPattern = new StartPattern(0, DayOfWeek.Sunday, StartPattern.StartDayType.Any, shortStates, shortItems);
						shortRuns.Add(shortPattern);
					}
					constraint.Patterns = shortRuns;
				}
			}
			if (!SequenceConstraint.TryAdd(period, constraint, constraints))
			{
				Log.Write("Warning: Not adding constraint because the constraint will always be satisfied (" + DescribePosition(reader) + ").");
			}
		}

		/// <summary>
		/// Reads a weekend rule from attributes into a WeekendRule. The weekend defaults to
		/// Saturday 00:00 through Monday 00:00 and can be moved with startDay, startTime, endDay
		/// and endTime. isTotal comes from the element name, but an obsolete isSeq attribute
		/// overrides it. periodStart/periodEnd, or the obsolete regionStart/regionEnd, narrow the
		/// day range, and invalid values fall back to the full range. An unknown weekday name or a
		/// reversed range drops the rule.
		/// </summary>
		internal static void ReadWeekendLimit(XmlReader reader, SchedulingPeriod period, List<WeekendRule> rules, bool isTotal, TaskLabel limitKind, bool warnObsolete)
		{
			string elementName = reader.Name;
			string valueText = reader.GetAttribute("value");
			string startTimeText = reader.GetAttribute("startTime");
			string startDayText = reader.GetAttribute("startDay");
			string endTimeText = reader.GetAttribute("endTime");
			string endDayText = reader.GetAttribute("endDay");
			string weightText = reader.GetAttribute("weight");
			string ignoreShiftText = reader.GetAttribute("ignoreShift");
			string restShiftsText = reader.GetAttribute("restShifts");
			string countShiftsText = reader.GetAttribute("countShifts");
			string shiftStartOnlyText = reader.GetAttribute("shiftStartOnly");
			string regionStartText = reader.GetAttribute("regionStart");
			string regionEndText = reader.GetAttribute("regionEnd");
			string periodStartText = reader.GetAttribute("periodStart");
			string periodEndText = reader.GetAttribute("periodEnd");
			string labelText = reader.GetAttribute("label");
			string functionText = reader.GetAttribute("function");
			string isSeqText = reader.GetAttribute("isSeq");
			string previousSeqText = reader.GetAttribute("previousSeq");
			if (reader.IsEmptyElement)
			{
				reader.Read();
			}
			else
			{
				reader.ReadStartElement();
				reader.ReadEndElement();
			}
			bool valid = true;
			int limit = 0;
			double weight = 100000.0;
			TaskCategory function = TaskCategory.Neutral;
			int firstDay = 0;
			int lastDay = period.DayCount - 1;
			int[] restShiftIds = null;
			bool shiftStartOnly = false;
			TimeSpan startTime = new TimeSpan(0L);
			TimeSpan endTime = new TimeSpan(0L);
			DayOfWeek startDay = DayOfWeek.Saturday;
			DayOfWeek endDay = DayOfWeek.Monday;
			if (labelText == null)
			{
				labelText = "";
			}
			string label = labelText;
			int previousWeekends = 0;
			if (isSeqText != null)
			{
				// isSeq="true" turns the rule into a sequence rule by clearing isTotal.
				isTotal = !XmlConvert.ToBoolean(isSeqText);
				if (warnObsolete)
				{
					string prefix = limitKind == TaskLabel.Assigned ? "Max" : "Min";
					if (isTotal)
					{
						Log.Write("Warning: 'isSeq' attribute in " + elementName + " is obsolete. Use <" + prefix + "TotWeekends> instead  (" + DescribePosition(reader) + ").");
					}
					else
					{
						Log.Write("Warning: 'isSeq' attribute in " + elementName + " is obsolete. Use <" + prefix + "SeqWeekends> instead  (" + DescribePosition(reader) + ").");
					}
				}
			}
			if (previousSeqText != null)
			{
				previousWeekends = int.Parse(previousSeqText, Culture);
			}
			if (startTimeText != null)
			{
				startTime = TimeSpan.Parse(startTimeText);
			}
			if (endTimeText != null)
			{
				endTime = TimeSpan.Parse(endTimeText);
			}
			if (startDayText != null)
			{
				// Only the weekday is used from ParseWeekday here; its index within the period is
				// not needed for a weekend window.
				WeekdayIndex start = ParseWeekday(startDayText, elementName, reader, period);
				if (start == null)
				{
					valid = false;
				}
				else
				{
					startDay = start.Weekday;
				}
			}
			if (endDayText != null)
			{
				WeekdayIndex end = ParseWeekday(endDayText, elementName, reader, period);
				if (end == null)
				{
					valid = false;
				}
				else
				{
					endDay = end.Weekday;
				}
			}
			if (valueText != null)
			{
				limit = int.Parse(valueText, Culture);
			}
			if (weightText != null)
			{
				weight = double.Parse(weightText, Culture);
				function = TaskCategory.Neutral;
			}
			if (functionText != null)
			{
				function = ParseFunction(functionText, reader);
			}
			if (countShiftsText != null && warnObsolete)
			{
				Log.Write("Warning: 'countShifts' attribute in " + elementName + " is obsolete  (" + DescribePosition(reader) + ").");
			}
			if (shiftStartOnlyText != null)
			{
				shiftStartOnly = XmlConvert.ToBoolean(shiftStartOnlyText);
			}
			// periodStart is used when both it and regionStart are present; the obsolete attribute
			// is read only in its absence.
			if (periodStartText != null)
			{
				if (!TryReadPeriodIndex(reader, periodStartText, period, out firstDay))
				{
					firstDay = 0;
				}
			}
			else if (regionStartText != null)
			{
				if (warnObsolete)
				{
					Log.Write("Warning: 'regionStart' attribute in " + elementName + " is obsolete. Use 'periodStart' instead  (" + DescribePosition(reader) + ").");
				}
				if (!TryReadPeriodIndex(reader, regionStartText, period, out firstDay))
				{
					firstDay = 0;
				}
			}
			if (periodEndText != null)
			{
				if (!TryReadPeriodIndex(reader, periodEndText, period, out lastDay))
				{
					lastDay = period.DayCount - 1;
				}
			}
			else if (regionEndText != null)
			{
				if (warnObsolete)
				{
					Log.Write("Warning: 'regionEnd' attribute in " + elementName + " is obsolete. Use 'periodEnd' instead  (" + DescribePosition(reader) + ").");
				}
				if (!TryReadPeriodIndex(reader, regionEndText, period, out lastDay))
				{
					lastDay = period.DayCount - 1;
				}
			}
			// restShifts takes precedence over the obsolete ignoreShift when both are given.
			string restText = null;
			if (restShiftsText != null)
			{
				restText = restShiftsText;
			}
			if (ignoreShiftText != null)
			{
				if (restText == null)
				{
					restText = ignoreShiftText;
				}
				if (warnObsolete)
				{
					Log.Write("Warning: 'ignoreShift' attribute in " + elementName + " is obsolete. Use 'restShifts' instead  (" + DescribePosition(reader) + ").");
				}
			}
			if (restText != null)
			{
				List<Shift> restShifts = ResolveShiftTypes(SplitList(restText), period, reader);
				if (restShifts == null)
				{
					Log.Write("Warning: '" + restText + "' is not a valid shift set, shift type or list of shift types (" + DescribePosition(reader) + ").");
				}
				else
				{
					// A failed resolution leaves restShiftIds null.
					restShiftIds = new int[restShifts.Count];
					for (int index = 0; index < restShifts.Count; index++)
					{
						restShiftIds[index] = restShifts[index].Index;
					}
				}
			}
			if (lastDay < firstDay)
			{
				Log.Write("Warning: Constraint end date '" + lastDay.ToString() + "' is before constraint start date '" + firstDay.ToString() + "' (" + DescribePosition(reader) + ").");
				valid = false;
			}
			if (valid)
			{
				rules.Add(new WeekendRule
				{
					Consecutive = isTotal,
					LimitKind = limitKind,
					Limit = limit,
					Weight = weight,
					Function = function,
					FromDay = firstDay,
					ToDay = lastDay,
					RestShiftTypes = restShiftIds,
					StartsWithinWeekend = shiftStartOnly,
					StartTime = startTime,
					EndTime = endTime,
					StartDay = startDay,
					EndDay = endDay,
					Label = label,
					PreviousWeekends = previousWeekends
				});
			}
		}

		/// <summary>
		/// Accepts either a day index or a date. An integer must lie in 0 to DayCount - 1; other
		/// text is parsed as an invariant-culture date, throwing if it is not one, and must fall in
		/// the period. On failure it logs and returns false, leaving dayIndex at the rejected
		/// integer or at 0 after a date, so callers that need a fallback assign one.
		/// </summary>
		internal static bool TryReadPeriodIndex(XmlReader reader, string text, SchedulingPeriod period, out int dayIndex)
		{
			// int.TryParse uses the current culture here, while the date path uses the invariant
			// culture.
			if (!int.TryParse(text, out dayIndex))
			{
				DateTime date = DateTime.Parse(text, Culture);
				if (period.IsInPeriod(date))
				{
					dayIndex = period.GetDayIndex(date);
					return true;
				}
				Log.Write("Warning: Date '" + date.ToString(DateFormat, Culture) + "' is outside of the planning period (" + DescribePosition(reader) + ").");
				return false;
			}
			if (dayIndex < 0 || dayIndex >= period.DayCount)
			{
				Log.Write("Warning: Index '" + dayIndex + "' is outside of the planning period (" + DescribePosition(reader) + ").");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Maps a function name case-insensitively to a TaskCategory: Linear to Neutral, Quadratic
		/// to Warning, Constant to Highlight; anything else warns and falls back to Neutral.
		/// </summary>
		private static TaskCategory ParseFunction(string text, XmlReader reader)
		{
			if (text.Equals("Linear", StringComparison.OrdinalIgnoreCase))
			{
				return TaskCategory.Neutral;
			}
			if (text.Equals("Quadratic", StringComparison.OrdinalIgnoreCase))
			{
				return TaskCategory.Warning;
			}
			if (text.Equals("Constant", StringComparison.OrdinalIgnoreCase))
			{
				return TaskCategory.Highlight;
			}
			Log.Write("Warning: Unknown function '" + text + "' (" + DescribePosition(reader) + ").");
			return TaskCategory.Neutral;
		}

		/// <summary>
		/// Compiles each &lt;Expr&gt; into two delegates over one double[] parameter:
		/// &lt;Constraint&gt; must build to a bool expression and &lt;Penalty&gt; to a double. Both
		/// share one ExpressionBuilder and one set of IndexGroup references collected while
		/// building, which goes into the RuleTemplate. Entries with a missing part or the wrong
		/// result type are skipped with a warning, and a null from BuildExpression skips the entry
		/// without one here. Up to ExpressionLimit entries per read keep their source text. Any
		/// child other than &lt;Expr&gt; is logged as an error and stops the loop.
		/// </summary>
		internal void ReadExpressions(XmlReader reader, SchedulingPeriod period)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			// The same parameter object must appear in both bodies and both lambdas, so it is
			// created once for the whole section.
			ParameterExpression sumValues = Expression.Parameter(typeof(double[]), "sumValues");
			ExpressionBuilder builder = new ExpressionBuilder(period, sumValues);
			reader.ReadStartElement("Expressions");
			while (!reader.Name.Equals("Expressions", StringComparison.Ordinal))
			{
				if (reader.Name.Equals("Expr", StringComparison.Ordinal))
				{
					if (reader.IsEmptyElement)
					{
						reader.Read();
						continue;
					}
					string penaltyText = null;
					string constraintText = null;
					string label = null;
					string expressionId = reader.GetAttribute("ID");
					reader.ReadStartElement("Expr");
					while (!reader.Name.Equals("Expr", StringComparison.Ordinal))
					{
						if (reader.Name.Equals("Penalty", StringComparison.Ordinal))
						{
							penaltyText = reader.ReadElementContentAsString();
							continue;
						}
						if (reader.Name.Equals("Constraint", StringComparison.Ordinal))
						{
							constraintText = reader.ReadElementContentAsString();
							continue;
						}
						if (reader.Name.Equals("Label", StringComparison.Ordinal))
						{
							label = reader.ReadElementContentAsString();
							continue;
						}
						Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
						SkipElement(reader);
					}
					reader.ReadEndElement();
					if (penaltyText == null)
					{
						Log.Write("Warning: <Penalty> element is missing in <Expr> (" + DescribePosition(reader) + ").");
						continue;
					}
					if (constraintText == null)
					{
						Log.Write("Warning: <Constraint> element is missing in <Expr> (" + DescribePosition(reader) + ").");
						continue;
					}
					HashSet<IndexGroup> groups = new HashSet<IndexGroup>();
					// The constraint is built first and the penalty second, both adding to the
					// same groups set, so the template sees the index groups of both expressions.
					Expression constraintExpression = builder.BuildExpression(constraintText, groups);
					if (constraintExpression == null)
					{
						continue;
					}
					if (constraintExpression.Type != typeof(bool))
					{
						Log.Write("Warning: Constraint expression does not return a boolean value (" + DescribePosition(reader) + ").");
						continue;
					}
					Expression penaltyExpression = builder.BuildExpression(penaltyText, groups);
					if (penaltyExpression == null)
					{
						continue;
					}
					if (penaltyExpression.Type != typeof(double))
					{
						Log.Write("Warning: Penalty expression does not return a number value (" + DescribePosition(reader) + ").");
						continue;
					}
					// Each entry compiles its own delegates; both take the sumValues array as
					// their single argument.
					Func<double[], bool> isFeasible = Expression.Lambda<Func<double[], bool>>(constraintExpression, new ParameterExpression[]
					{
						sumValues
					}).Compile();
					Func<double[], double> computeCost = Expression.Lambda<Func<double[], double>>(penaltyExpression, new ParameterExpression[]
					{
						sumValues
					}).Compile();
					string constraintSource = null;
					string penaltySource = null;
					// Once the limit is reached, templates receive null source texts but are still
					// added.
					if (expressionCount < ExpressionLimit)
					{
						expressionCount++;
						constraintSource = constraintText;
						penaltySource = penaltyText;
					}
					RuleTemplate template = new RuleTemplate(isFeasible, computeCost, groups.ToArray(), label, expressionId, constraintSource, penaltySource);
					period.AddWorkPeriod(template);
				}
				else
				{
					Log.Write("Error: Unexpected element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
					break;
				}
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Reads the obsolete &lt;Patterns&gt;, whose &lt;Match&gt; children are parsed by
		/// ReadMatch and offered to the list through the same TryAdd path as &lt;Sequence&gt;.
		/// </summary>
		internal static void ReadPatterns(XmlReader reader, SchedulingPeriod period, List<SequenceConstraint> constraints)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			reader.ReadStartElement("Patterns");
			while (!reader.Name.Equals("Patterns", StringComparison.Ordinal))
			{
				SequenceConstraint[] match = ReadMatch(reader, period);
				if (match != null)
				{
					for (int index = 0; index < match.Length; index++)
					{
						if (match[index] != null && !SequenceConstraint.TryAdd(period, match[index], constraints))
						{
							Log.Write("Warning: Not adding constraint because the constraint will always be satisfied (" + DescribePosition(reader) + ").");
						}
					}
				}
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Same result shape as ReadSequence, but the window comes only from RegionStart,
		/// RegionStartDate, RegionEnd and RegionEndDate children, and the limits are child-element
		/// forms read by ReadMatchLimit. An out-of-period bound or reversed window returns null; so
		/// does a match without patterns.
		/// </summary>
		private static SequenceConstraint[] ReadMatch(XmlReader reader, SchedulingPeriod period)
		{
			int firstDay = 0;
			int lastDay = period.DayCount - 1;
			bool invalid = false;
			SequenceConstraint minConstraint = null;
			SequenceConstraint maxConstraint = null;
			List<StartPattern> patterns = new List<StartPattern>();
			SequenceConstraint[] result = new SequenceConstraint[2];
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return result;
			}
			reader.ReadStartElement("Match");
			while (!reader.Name.Equals("Match", StringComparison.Ordinal))
			{
				if (reader.Name.Equals("Min", StringComparison.Ordinal))
				{
					minConstraint = ReadMatchLimit(reader, period);
					minConstraint.Kind = TaskLabel.Unassigned;
					continue;
				}
				if (reader.Name.Equals("Max", StringComparison.Ordinal))
				{
					maxConstraint = ReadMatchLimit(reader, period);
					maxConstraint.Kind = TaskLabel.Assigned;
					continue;
				}
				if (reader.Name.Equals("RegionStart", StringComparison.Ordinal))
				{
					int regionStart = int.Parse(reader.ReadElementContentAsString(), Culture);
					if (0 <= regionStart && regionStart < period.DayCount)
						firstDay = regionStart;
					else
					{
						Log.Write("Warning: Match->RegionStart '" + regionStart + "' is outside of the planning period (" + DescribePosition(reader) + ").");
						invalid = true;
					}
					continue;
				}
				if (reader.Name.Equals("RegionStartDate", StringComparison.Ordinal))
				{
					DateTime regionStartDate = DateTime.Parse(reader.ReadElementContentAsString(), Culture);
					if (period.IsInPeriod(regionStartDate))
						firstDay = period.GetDayIndex(regionStartDate);
					else
					{
						Log.Write("Warning: Match->RegionStartDate '" + regionStartDate.ToString(DateFormat, Culture) + "' is outside of the planning period (" + DescribePosition(reader) + ").");
						invalid = true;
					}
					continue;
				}
				if (reader.Name.Equals("RegionEnd", StringComparison.Ordinal))
				{
					int regionEnd = int.Parse(reader.ReadElementContentAsString(), Culture);
					if (0 <= regionEnd && regionEnd < period.DayCount)
						lastDay = regionEnd;
					else
					{
						Log.Write("Warning: Match->RegionEnd '" + regionEnd + "' is outside of the planning period (" + DescribePosition(reader) + ").");
						invalid = true;
					}
					continue;
				}
				if (reader.Name.Equals("RegionEndDate", StringComparison.Ordinal))
				{
					DateTime regionEndDate = DateTime.Parse(reader.ReadElementContentAsString(), Culture);
					if (period.IsInPeriod(regionEndDate))
						lastDay = period.GetDayIndex(regionEndDate);
					else
					{
						Log.Write("Warning: Match->RegionEndDate '" + regionEndDate.ToString(DateFormat, Culture) + "' is outside of the planning period (" + DescribePosition(reader) + ").");
						invalid = true;
					}
					continue;
				}
				if (reader.Name.Equals("Pattern", StringComparison.Ordinal))
				{
					StartPattern[] readPatterns = ReadMatchPattern(reader, period);
					if (readPatterns != null && readPatterns.Length != 0)
					{
						patterns.AddRange(readPatterns);
					}
					continue;
				}
				Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
				SkipElement(reader);
			}
			reader.ReadEndElement();
			if (invalid)
			{
				return null;
			}
			if (lastDay < firstDay)
			{
				Log.Write("Warning: Match end window '" + lastDay.ToString() + "' is before match start window '" + firstDay + "' (" + DescribePosition(reader) + ").");
				return null;
			}
			if (patterns.Count == 0)
			{
				return null;
			}
			if (minConstraint != null)
			{
				minConstraint.FirstDay = firstDay;
				minConstraint.LastDay = lastDay;
				minConstraint.Patterns = patterns;
				result[0] = minConstraint;
			}
			if (maxConstraint != null)
			{
				maxConstraint.FirstDay = firstDay;
				maxConstraint.LastDay = lastDay;
				if (minConstraint == null)
				{
					maxConstraint.Patterns = patterns;
				}
				else
				{
					// When both limits exist the Max receives clones so the two constraints do not
					// share pattern objects.
					maxConstraint.Patterns = new List<StartPattern>(patterns.Count);
					for (int index = 0; index < patterns.Count; index++)
					{
						maxConstraint.Patterns.Add(patterns[index].Clone());
					}
				}
				result[1] = maxConstraint;
			}
			return result;
		}

		/// <summary>
		/// Reads a Min or Max inside &lt;Match&gt; with children Count, Weight (with an optional
		/// function attribute) and Label; defaults are weight 10000, linear and limit 0. Unlike the
		/// TimeUnits form there is no hard flag.
		/// </summary>
		private static SequenceConstraint ReadMatchLimit(XmlReader reader, SchedulingPeriod period)
		{
			SequenceConstraint constraint = new SequenceConstraint(0, period.DayCount - 1);
			reader.ReadStartElement();
			constraint.Weight = 10000.0;
			constraint.Function = TaskCategory.Neutral;
			constraint.Limit = 0;
			while (!reader.Name.Equals("Max", StringComparison.Ordinal) && !reader.Name.Equals("Min", StringComparison.Ordinal))
			{
				if (reader.Name.Equals("Count", StringComparison.Ordinal))
				{
					constraint.Limit = int.Parse(reader.ReadElementContentAsString(), Culture);
					continue;
				}
				if (reader.Name.Equals("Weight", StringComparison.Ordinal))
				{
					string functionText = reader.GetAttribute("function");
					if (functionText != null)
					{
						constraint.Function = ParseFunction(functionText, reader);
					}
					else
					{
						constraint.Function = TaskCategory.Neutral;
					}
					constraint.Weight = double.Parse(reader.ReadElementContentAsString(), Culture);
					continue;
				}
				if (reader.Name.Equals("Label", StringComparison.Ordinal))
				{
					constraint.Label = reader.ReadElementContentAsString();
					continue;
				}
				Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
				SkipElement(reader);
			}
			reader.ReadEndElement();
			return constraint;
		}

		/// <summary>
		/// Same rules as ReadSequencePattern, except starts come as separate elements (Start as an
		/// index, StartDate, StartDay, or a &lt;Starts&gt; container with Day, Date and DayOfWeek
		/// children) and cells may also be &lt;ShiftGroup&gt; (AnyOf) or &lt;NotGroup&gt; (NoneOf).
		/// A single ID in a group cell is tried as a group first and degrades to Single or
		/// NotSingle when it names a shift type.
		/// </summary>
		private static StartPattern[] ReadMatchPattern(XmlReader reader, SchedulingPeriod period)
		{
			bool valid = true;
			List<string> cellTexts = new List<string>();
			List<StartPattern.CellState> states = new List<StartPattern.CellState>();
			List<DayTarget> starts = new List<DayTarget>();
			bool[] excludedDays = null;
			bool[] startDays = null;
			reader.ReadStartElement("Pattern");
			while (!reader.Name.Equals("Pattern", StringComparison.Ordinal))
			{
				string elementName = reader.Name;
				if (elementName.Equals("Start", StringComparison.Ordinal))
				{
					if (startDays == null)
					{
						startDays = new bool[period.DayCount];
					}
					// Arguments are evaluated left to right, so reader.Name is still "Start" when
					// captured, before ReadElementContentAsString moves the reader.
					DayTarget dayTarget = ParseDayIndexTarget(reader.Name, reader.ReadElementContentAsString(), reader, period);
					if (dayTarget != null)
					{
						startDays[dayTarget.DayIndex] = true;
						starts.Add(dayTarget);
					}
					continue;
				}
				if (elementName.Equals("StartDate", StringComparison.Ordinal))
				{
					if (startDays == null)
					{
						startDays = new bool[period.DayCount];
					}
					DayTarget dateTarget = ParseDateTarget(reader.Name, reader.ReadElementContentAsString(), reader, period);
					if (dateTarget != null)
					{
						startDays[dateTarget.DayIndex] = true;
						starts.Add(dateTarget);
					}
					continue;
				}
				if (elementName.Equals("StartDay", StringComparison.Ordinal))
				{
					if (startDays == null)
					{
						startDays = new bool[period.DayCount];
					}
					DayTarget weekdayTarget = ParseWeekdayTarget(reader.Name, reader.ReadElementContentAsString(), reader, period);
					if (weekdayTarget != null)
					{
						for (int day = weekdayTarget.DayIndex; day < startDays.Length; day += 7)
						{
							startDays[day] = true;
						}
						starts.Add(weekdayTarget);
					}
					continue;
				}
				if (elementName.Equals("Starts", StringComparison.Ordinal))
				{
					if (reader.IsEmptyElement)
					{
						reader.Read();
						continue;
					}
					// The flags are allocated only for a non-empty <Starts>, so an empty one
					// leaves start targets unchanged.
					if (startDays == null)
					{
						startDays = new bool[period.DayCount];
					}
					reader.ReadStartElement("Starts");
					while (!reader.Name.Equals("Starts", StringComparison.Ordinal))
					{
						if (reader.Name.Equals("Day", StringComparison.Ordinal))
						{
							DayTarget startDay = ParseDayIndexTarget(reader.Name, reader.ReadElementContentAsString(), reader, period);
							if (startDay != null)
							{
								startDays[startDay.DayIndex] = true;
								starts.Add(startDay);
							}
						}
						else if (reader.Name.Equals("Date", StringComparison.Ordinal))
						{
							DayTarget startDate = ParseDateTarget(reader.Name, reader.ReadElementContentAsString(), reader, period);
							if (startDate != null)
							{
								startDays[startDate.DayIndex] = true;
								starts.Add(startDate);
							}
						}
						else if (reader.Name.Equals("DayOfWeek", StringComparison.Ordinal))
						{
							DayTarget startWeekday = ParseWeekdayTarget(reader.Name, reader.ReadElementContentAsString(), reader, period);
							if (startWeekday != null)
							{
								for (int day = startWeekday.DayIndex; day < startDays.Length; day += 7)
								{
									startDays[day] = true;
								}
								starts.Add(startWeekday);
							}
						}
						else
						{
							Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
							SkipElement(reader);
						}
					}
					reader.ReadEndElement();
					continue;
				}
				if (elementName.Equals("StartExcludes", StringComparison.Ordinal))
				{
					if (reader.IsEmptyElement)
					{
						reader.Read();
						continue;
					}
					if (excludedDays == null)
					{
						excludedDays = new bool[period.DayCount];
					}
					reader.ReadStartElement("StartExcludes");
					while (!reader.Name.Equals("StartExcludes", StringComparison.Ordinal))
					{
						if (reader.Name.Equals("Day", StringComparison.Ordinal))
						{
							DayTarget excludedDay = ParseDayIndexTarget(reader.Name, reader.ReadElementContentAsString(), reader, period);
							if (excludedDay != null)
							{
								excludedDays[excludedDay.DayIndex] = true;
							}
						}
						else if (reader.Name.Equals("Date", StringComparison.Ordinal))
						{
							DayTarget excludedDate = ParseDateTarget(reader.Name, reader.ReadElementContentAsString(), reader, period);
							if (excludedDate != null)
							{
								excludedDays[excludedDate.DayIndex] = true;
							}
						}
						else if (reader.Name.Equals("DayOfWeek", StringComparison.Ordinal))
						{
							DayTarget excludedWeekday = ParseWeekdayTarget(reader.Name, reader.ReadElementContentAsString(), reader, period);
							if (excludedWeekday != null)
							{
								for (int day = excludedWeekday.DayIndex; day < excludedDays.Length; day += 7)
								{
									excludedDays[day] = true;
								}
							}
						}
						else
						{
							Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
							SkipElement(reader);
						}
					}
					reader.ReadEndElement();
					continue;
				}
				string cellText = reader.ReadElementContentAsString();
				cellTexts.Add(cellText);
				if (cellText.Equals("-", StringComparison.Ordinal))
				{
					states.Add(StartPattern.CellState.Off);
				}
				else if (cellText.Equals("*", StringComparison.Ordinal))
				{
					states.Add(StartPattern.CellState.Either);
				}
				else if (cellText.Equals("$", StringComparison.Ordinal))
				{
					states.Add(StartPattern.CellState.On);
				}
				else if (elementName.Equals("Shift", StringComparison.Ordinal))
				{
					states.Add(StartPattern.CellState.Single);
				}
				else if (elementName.Equals("NotShift", StringComparison.Ordinal))
				{
					states.Add(StartPattern.CellState.NotSingle);
				}
				else if (elementName.Equals("ShiftGroup", StringComparison.Ordinal))
				{
					states.Add(StartPattern.CellState.AnyOf);
				}
				else if (elementName.Equals("NotGroup", StringComparison.Ordinal))
				{
					states.Add(StartPattern.CellState.NoneOf);
				}
			}
			reader.ReadEndElement();
			StartPattern.CellState[] cells = states.ToArray();
			IndexedItem[] items = new IndexedItem[cells.Length];
			for (int index = 0; index < cellTexts.Count; index++)
			{
				StartPattern.CellState state = cells[index];
				if (state == StartPattern.CellState.Single || state == StartPattern.CellState.NotSingle || state == StartPattern.CellState.AnyOf || state == StartPattern.CellState.NoneOf)
				{
					string text = cellTexts[index];
					List<string> ids = SplitList(text);
					if (ids.Count == 0)
					{
						Log.Write("Warning: '" + text + "' is not a defined Shift or ShiftGroup ID (" + DescribePosition(reader) + ").");
						valid = false;
					}
					else if (ids.Count > 1)
					{
						ShiftSet listGroup = period.GetOrCreateShiftGroup(ids);
						if (listGroup != null)
						{
							items[index] = listGroup;
							if (state == StartPattern.CellState.Single)
							{
								cells[index] = StartPattern.CellState.AnyOf;
							}
							else if (state == StartPattern.CellState.NotSingle)
							{
								cells[index] = StartPattern.CellState.NoneOf;
							}
						}
						else
						{
							Log.Write("Warning: '" + text + "' is not a valid list of shift type IDs (" + DescribePosition(reader) + ").");
							valid = false;
						}
					}
					else
					{
						string id = ids[0];
						// Shift cells look up a shift type first and then a group; group cells
						// below reverse that order.
						if (state == StartPattern.CellState.Single || state == StartPattern.CellState.NotSingle)
						{
							Shift shift = period.FindShiftType(id);
							if (shift != null)
							{
								items[index] = shift;
								continue;
							}
							ShiftSet namedGroup = period.FindShiftGroup(id);
							if (namedGroup != null)
							{
								items[index] = namedGroup;
								if (state == StartPattern.CellState.Single)
								{
									cells[index] = StartPattern.CellState.AnyOf;
								}
								else if (state == StartPattern.CellState.NotSingle)
								{
									cells[index] = StartPattern.CellState.NoneOf;
								}
							}
							else
							{
								Log.Write("Warning: '" + text + "' in constraint Patterns is not a defined Shift or ShiftGroup ID (" + DescribePosition(reader) + ").");
								valid = false;
							}
						}
						else if (state == StartPattern.CellState.AnyOf || state == StartPattern.CellState.NoneOf)
						{
							ShiftSet group = period.FindShiftGroup(id);
							if (group != null)
							{
								items[index] = group;
								continue;
							}
							Shift groupShift = period.FindShiftType(id);
							if (groupShift != null)
							{
								items[index] = groupShift;
								if (state == StartPattern.CellState.AnyOf)
								{
									cells[index] = StartPattern.CellState.Single;
								}
								else if (state == StartPattern.CellState.NoneOf)
								{
									cells[index] = StartPattern.CellState.NotSingle;
								}
							}
							else
							{
								Log.Write("Warning: ShiftGroup '" + id + "', in constraint Patterns not defined (" + DescribePosition(reader) + ").");
								valid = false;
							}
						}
					}
				}
			}
			if (excludedDays != null)
			{
				starts.Clear();
				if (startDays == null)
				{
					startDays = new bool[period.DayCount];
					for (int day = 0; day < startDays.Length; day++)
					{
						startDays[day] = true;
					}
				}
				for (int dayIndex = 0; dayIndex < startDays.Length; dayIndex++)
				{
					if (startDays[dayIndex] && !excludedDays[dayIndex])
					{
						DayTarget target = new DayTarget();
						target.DayIndex = dayIndex;
						target.Kind = StartPattern.StartDayType.DayNumber;
						starts.Add(target);
					}
				}
			}
			else if (startDays == null)
			{
				DayTarget anyTarget = new DayTarget();
				anyTarget.Kind = StartPattern.StartDayType.Any;
				starts.Add(anyTarget);
			}
			if (valid && starts.Count > 0)
			{
				StartPattern[] patterns = new StartPattern[starts.Count];
				DayTarget first = starts[0];
				StartPattern basePattern = new StartPattern(first.DayIndex, first.Weekday, first.Kind, cells, items);
				patterns[0] = basePattern;
				for (int position = 1; position < starts.Count; position++)
				{
					DayTarget next = starts[position];
					StartPattern copy = basePattern.Clone();
					copy.StartOffset = next.DayIndex;
					copy.StartType = next.Kind;
					copy.StartDay = next.Weekday;
					patterns[position] = copy;
				}
				return patterns;
			}
			return null;
		}

		/// <summary>
		/// Obsolete section; each &lt;DayOff&gt; child is read by ReadDayOff.
		/// </summary>
		internal static void ReadDayOffRequests(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			reader.ReadStartElement("DayOffRequests");
			while (!reader.Name.Equals("DayOffRequests", StringComparison.Ordinal))
			{
				ReadDayOff(reader, period, warnObsolete);
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Obsolete section; each &lt;DayOn&gt; child is read by ReadDayOn.
		/// </summary>
		internal static void ReadDayOnRequests(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			reader.ReadStartElement("DayOnRequests");
			while (!reader.Name.Equals("DayOnRequests", StringComparison.Ordinal))
			{
				ReadDayOn(reader, period, warnObsolete);
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Obsolete section; each &lt;ShiftOff&gt; child is read by ReadShiftOff.
		/// </summary>
		internal static void ReadShiftOffRequests(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			reader.ReadStartElement("ShiftOffRequests");
			while (!reader.Name.Equals("ShiftOffRequests", StringComparison.Ordinal))
			{
				ReadShiftOff(reader, period, warnObsolete);
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Obsolete section; each &lt;ShiftOn&gt; child is read by ReadShiftOn.
		/// </summary>
		internal static void ReadShiftOnRequests(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			reader.ReadStartElement("ShiftOnRequests");
			while (!reader.Name.Equals("ShiftOnRequests", StringComparison.Ordinal))
			{
				ReadShiftOn(reader, period, warnObsolete);
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Reads an obsolete &lt;DayOff&gt; with a required weight attribute and children
		/// EmployeeID or Employee, and Day or Date; a later child of the same kind overwrites an
		/// earlier one. Nothing is added unless a valid day and an employee ID were found, and an
		/// unknown employee is logged and skipped.
		/// </summary>
		private static void ReadDayOff(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			double weight = double.Parse(reader.GetAttribute("weight"), Culture);
			string employeeId = null;
			int dayIndex = -1;
			bool valid = true;
			reader.ReadStartElement();
			while (!reader.Name.Equals("DayOff", StringComparison.Ordinal))
			{
				if (reader.Name.Equals("EmployeeID", StringComparison.Ordinal))
				{
					employeeId = reader.ReadElementContentAsString();
					continue;
				}
				if (reader.Name.Equals("Employee", StringComparison.Ordinal))
				{
					employeeId = reader.ReadElementContentAsString();
					continue;
				}
				if (reader.Name.Equals("Day", StringComparison.Ordinal))
				{
					dayIndex = int.Parse(reader.ReadElementContentAsString(), Culture);
					// Day is an index checked with the period's IsValidDay; an invalid one marks
					// the request invalid but reading continues.
					if (!period.IsValidDay(dayIndex))
					{
						Log.Write("Warning: Unable to add day off. Day : " + dayIndex.ToString() + " outside of scheduling period (" + DescribePosition(reader) + ").");
						valid = false;
					}
					continue;
				}
				if (reader.Name.Equals("Date", StringComparison.Ordinal))
				{
					string dateText = reader.ReadElementContentAsString();
					DateTime date = DateTime.Parse(dateText, Culture);
					if (period.IsInPeriod(date))
						dayIndex = period.GetDayIndex(date);
					else
					{
						Log.Write("Warning: Unable to add day off. Date : " + dateText + " outside of scheduling period (" + DescribePosition(reader) + ").");
						valid = false;
					}
					continue;
				}
				Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
				SkipElement(reader);
			}
			reader.ReadEndElement();
			if (valid && dayIndex >= 0 && employeeId != null)
			{
				ModelContext employee = period.FindEmployee(employeeId);
				if (employee == null)
				{
					Log.Write("Warning: Unable to add day off. Unknown employee: " + employeeId);
					return;
				}
				ShiftTypeOnOffConstraint.AddDayOn(employee, dayIndex, weight);
			}
		}

		/// <summary>
		/// Same layout and checks as ReadDayOff, for &lt;DayOn&gt; elements; a valid request is
		/// passed to AddDayOff.
		/// </summary>
		private static void ReadDayOn(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			double weight = double.Parse(reader.GetAttribute("weight"), Culture);
			string employeeId = null;
			int dayIndex = -1;
			bool valid = true;
			reader.ReadStartElement();
			while (!reader.Name.Equals("DayOn", StringComparison.Ordinal))
			{
				if (reader.Name.Equals("EmployeeID", StringComparison.Ordinal))
				{
					employeeId = reader.ReadElementContentAsString();
					continue;
				}
				if (reader.Name.Equals("Employee", StringComparison.Ordinal))
				{
					employeeId = reader.ReadElementContentAsString();
					continue;
				}
				if (reader.Name.Equals("Day", StringComparison.Ordinal))
				{
					dayIndex = int.Parse(reader.ReadElementContentAsString(), Culture);
					if (!period.IsValidDay(dayIndex))
					{
						Log.Write("Warning: Unable to add day on. Day : " + dayIndex.ToString() + " outside of scheduling period (" + DescribePosition(reader) + ").");
						valid = false;
					}
					continue;
				}
				if (reader.Name.Equals("Date", StringComparison.Ordinal))
				{
					string dateText = reader.ReadElementContentAsString();
					DateTime date = DateTime.Parse(dateText, Culture);
					if (period.IsInPeriod(date))
						dayIndex = period.GetDayIndex(date);
					else
					{
						Log.Write("Warning: Unable to add day on. Date : " + dateText + " outside of scheduling period (" + DescribePosition(reader) + ").");
						valid = false;
					}
					continue;
				}
				Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
				SkipElement(reader);
			}
			reader.ReadEndElement();
			if (valid && dayIndex >= 0 && employeeId != null)
			{
				ModelContext employee = period.FindEmployee(employeeId);
				if (employee == null)
				{
					Log.Write("Warning: Unable to add day on. Unknown employee: " + employeeId);
					return;
				}
				ShiftTypeOnOffConstraint.AddDayOff(employee, dayIndex, weight);
			}
		}

		/// <summary>
		/// Reads an obsolete &lt;ShiftOff&gt; naming a single shift type through ShiftTypeID or
		/// Shift; employee, shift, and a valid day are all required, and an unknown employee or
		/// shift type is logged and skipped.
		/// </summary>
		private static void ReadShiftOff(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			double weight = double.Parse(reader.GetAttribute("weight"), Culture);
			string employeeId = null;
			string shiftId = null;
			int dayIndex = -1;
			bool valid = true;
			reader.ReadStartElement();
			while (!reader.Name.Equals("ShiftOff", StringComparison.Ordinal))
			{
				if (reader.Name.Equals("EmployeeID", StringComparison.Ordinal))
				{
					employeeId = reader.ReadElementContentAsString();
					continue;
				}
				if (reader.Name.Equals("Employee", StringComparison.Ordinal))
				{
					employeeId = reader.ReadElementContentAsString();
					continue;
				}
				if (reader.Name.Equals("ShiftTypeID", StringComparison.Ordinal))
				{
					shiftId = reader.ReadElementContentAsString();
					continue;
				}
				if (reader.Name.Equals("Shift", StringComparison.Ordinal))
				{
					shiftId = reader.ReadElementContentAsString();
					continue;
				}
				if (reader.Name.Equals("Day", StringComparison.Ordinal))
				{
					dayIndex = int.Parse(reader.ReadElementContentAsString(), Culture);
					if (!period.IsValidDay(dayIndex))
					{
						Log.Write("Warning: Unable to add shift off. Day : " + dayIndex.ToString() + " outside of scheduling period (" + DescribePosition(reader) + ").");
						valid = false;
					}
					continue;
				}
				if (reader.Name.Equals("Date", StringComparison.Ordinal))
				{
					string dateText = reader.ReadElementContentAsString();
					DateTime date = DateTime.Parse(dateText, Culture);
					if (period.IsInPeriod(date))
						dayIndex = period.GetDayIndex(date);
					else
					{
						Log.Write("Warning: Unable to add shift off. Date : " + dateText + " outside of scheduling period (" + DescribePosition(reader) + ").");
						valid = false;
					}
					continue;
				}
				Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
				SkipElement(reader);
			}
			reader.ReadEndElement();
			if (valid && dayIndex >= 0 && employeeId != null && shiftId != null)
			{
				ModelContext employee = period.FindEmployee(employeeId);
				if (employee == null)
				{
					Log.Write("Warning: Unable to add shift off. Unknown Employee: " + employeeId);
					return;
				}
				Shift shift = period.FindShiftType(shiftId);
				if (shift == null)
				{
					Log.Write("Warning: Unable to add shift off. Unknown ShiftType: " + shiftId);
					return;
				}
				ShiftTypeOnOffConstraint.AddShiftOn(employee, shift, dayIndex, weight);
			}
		}

		/// <summary>
		/// Reads an obsolete &lt;ShiftOn&gt;. The shift may be a ShiftTypeID or Shift (a single
		/// type), a ShiftGroupID (a named group), or an inline &lt;ShiftGroup&gt; of &lt;Shift&gt;
		/// children; the last of these children read decides which form is used. Undefined shift
		/// types in an inline group are skipped with a warning.
		/// </summary>
		private static void ReadShiftOn(XmlReader reader, SchedulingPeriod period, bool warnObsolete)
		{
			double weight = double.Parse(reader.GetAttribute("weight"), Culture);
			string employeeId = null;
			int dayIndex = -1;
			bool valid = true;
			string shiftElement = null;
			string shiftId = null;
			List<Shift> groupShifts = new List<Shift>();
			reader.ReadStartElement();
			while (!reader.Name.Equals("ShiftOn", StringComparison.Ordinal))
			{
				if (reader.Name.Equals("EmployeeID", StringComparison.Ordinal))
				{
					employeeId = reader.ReadElementContentAsString();
					continue;
				}
				if (reader.Name.Equals("Employee", StringComparison.Ordinal))
				{
					employeeId = reader.ReadElementContentAsString();
					continue;
				}
				if (reader.Name.Equals("ShiftGroupID", StringComparison.Ordinal) || reader.Name.Equals("ShiftTypeID", StringComparison.Ordinal) || reader.Name.Equals("Shift", StringComparison.Ordinal))
				{
					shiftElement = reader.Name;
					shiftId = reader.ReadElementContentAsString();
					continue;
				}
				if (reader.Name.Equals("ShiftGroup", StringComparison.Ordinal))
				{
					shiftElement = reader.Name;
					reader.ReadStartElement("ShiftGroup");
					while (!reader.Name.Equals("ShiftGroup", StringComparison.Ordinal))
					{
						string groupShiftId = reader.ReadElementContentAsString("Shift", "");
						Shift groupShift = period.FindShiftType(groupShiftId);
						if (groupShift == null)
						{
							Log.Write("Warning: ShiftType: '" + groupShiftId + " not defined (" + DescribePosition(reader) + ").");
						}
						else
						{
							groupShifts.Add(groupShift);
						}
					}
					reader.ReadEndElement();
					continue;
				}
				if (reader.Name.Equals("Day", StringComparison.Ordinal))
				{
					dayIndex = int.Parse(reader.ReadElementContentAsString(), Culture);
					if (!period.IsValidDay(dayIndex))
					{
						Log.Write("Warning: Unable to add shift on. Day : " + dayIndex.ToString() + " outside of scheduling period (" + DescribePosition(reader) + ").");
						valid = false;
					}
					continue;
				}
				if (reader.Name.Equals("Date", StringComparison.Ordinal))
				{
					string dateText = reader.ReadElementContentAsString();
					DateTime date = DateTime.Parse(dateText, Culture);
					if (period.IsInPeriod(date))
						dayIndex = period.GetDayIndex(date);
					else
					{
						Log.Write("Warning: Unable to add shift on. Date : " + dateText + " outside of scheduling period (" + DescribePosition(reader) + ").");
						valid = false;
					}
					continue;
				}
				Log.Write("Warning: Unknown element <" + reader.Name + "> (" + DescribePosition(reader) + ").");
				SkipElement(reader);
			}
			reader.ReadEndElement();
			// A request lacking a valid day, an employee or any shift element adds nothing and
			// logs nothing further.
			if (!valid || dayIndex < 0 || employeeId == null || shiftElement == null)
			{
				return;
			}
			if (shiftElement.Equals("ShiftTypeID", StringComparison.Ordinal) || shiftElement.Equals("Shift", StringComparison.Ordinal))
			{
				ModelContext employee = period.FindEmployee(employeeId);
				if (employee == null)
				{
					Log.Write("Warning: Unable to add shift on. Unknown Employee: " + employeeId);
					return;
				}
				Shift shift = period.FindShiftType(shiftId);
				if (shift == null)
				{
					Log.Write("Warning: Unable to add shift on. Unknown ShiftType: " + shiftId);
					return;
				}
				ShiftTypeOnOffConstraint.AddShiftOff(employee, shift, dayIndex, weight);
			}
			else if (shiftElement.Equals("ShiftGroupID", StringComparison.Ordinal))
			{
				ModelContext groupEmployee = period.FindEmployee(employeeId);
				if (groupEmployee == null)
				{
					Log.Write("Warning: Unable to add shift group on. Unknown Employee: " + employeeId);
					return;
				}
				ShiftSet group = period.FindShiftGroup(shiftId);
				if (group == null)
				{
					Log.Write("Warning: Unable to add shift group on. Unknown ShiftGroup: " + shiftId);
					return;
				}
				ShiftTypeOnOffConstraint.AddGroupWithCheck(groupEmployee, group, dayIndex, weight);
			}
			else if (shiftElement.Equals("ShiftGroup", StringComparison.Ordinal))
			{
				ModelContext listEmployee = period.FindEmployee(employeeId);
				if (listEmployee == null)
				{
					Log.Write("Warning: Unable to add shift group on. Unknown Employee: " + employeeId);
					return;
				}
				// An inline group whose members all failed to resolve is still passed on, as an
				// empty list.
				ShiftTypeOnOffConstraint.AddGroupFromShifts(listEmployee, groupShifts, dayIndex, weight);
			}
		}
	}
}
