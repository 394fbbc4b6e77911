/*
 * Reads a rostering problem from XML text into a Calendar: the planning dates, skills, shift
 * types, shift groups and blocks, contracts, employees, rules, pairings, cover, and per-employee
 * requests and fixed assignments. LoadFromFile and LoadFromString wrap the text in a seekable
 * StreamReader and pass it to ParseRoster. ParseRoster first scans the file once to note which
 * top-level sections exist. It then reads those sections in a fixed order, rewinding the stream
 * whenever a section sits earlier in the file than the one just read. The order matters because
 * later sections look up IDs defined by earlier ones; for example, employees resolve contract IDs
 * and contracts resolve shift type IDs. Contracts, contract models, cover weights and shift-block
 * cover are held in instance fields during a parse, so one parser instance cannot run two parses
 * at the same time. Most input problems are logged and the offending item is dropped, while any
 * exception ends the parse with a null result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Constraints;
using Rostering;
using Calendar = Rostering.Calendar;

namespace Rostering2
{
    /// <summary>
    /// Instance state lives only for one parse: ParseRoster clears the contract, model and cover
    /// collections on entry. The static helpers keep nothing between calls and work only on the
    /// XmlReader and Calendar passed to them.
    /// </summary>
    public class RosterParser
    {
        #region Validate XML

        [Obsolete("This field is no longer used and will be removed in future versions.")]
        public bool LegacyFlag;

        [Obsolete("This field is no longer used and will be removed in future versions. To validate the XML use instead ELTERO.NRP.Core.Tools.XmlValidator.IsXmlValid(string xmlFilePath, string schemaFilePath).")]
        public bool ValidateXmlOnLoad = true;

        /// <summary>
        /// When true, elements and attributes that are still accepted but treated as obsolete are
        /// reported through Logger; parsing itself is unchanged. ParseRoster passes the value down
        /// as obsoleteShiftStart to the static parsers for shift types, employees and pairings.
        /// </summary>
        internal bool WarnObsolete = false;

        /// <summary>
        /// Names of the root element's direct children, filled by CollectSectionNames before any
        /// section is read. MoveToSection returns false at once for a name not found here, which
        /// avoids a rewind and a full search for a section the file lacks. Only the keys matter;
        /// every stored value is true.
        /// </summary>
        private Dictionary<string, bool> presentSections = new Dictionary<string, bool>();

        /// <summary>
        /// Invariant culture for every number and date parse, so decimal points and date text are
        /// read the same way whatever the machine's locale. The TimeSpan.Parse calls in this class
        /// do not pass it, so they use the current culture.
        /// </summary>
        internal static CultureInfo Culture = System.Globalization.CultureInfo.InvariantCulture;

        #endregion Validate XML

        internal const string TimeFormat = "HH:mm:ss";

        /// <summary>
        /// Used when a parsed date is echoed back in a warning, so logged dates have the same
        /// year-month-day shape however the input wrote them.
        /// </summary>
        internal const string DateFormat = "yyyy-MM-dd";

        /// <summary>
        /// Serves both as the XML element name &lt;TimeUnits&gt; and as the resource name under
        /// which a shift's time units are registered with roster.AddResource. ParseShiftType relies
        /// on that shared name to decide whether a shift already has a time-unit amount, and
        /// ParseTimeUnitsLimits uses it as the default resource.
        /// </summary>
        internal const string TimeUnitsElementName = "TimeUnits";

        /// <summary>
        /// Name of the root element. ParseRoster and MoveToSection read forward to it after every
        /// rewind, before searching for a section.
        /// </summary>
        internal const string SchedulingPeriodElementName = "SchedulingPeriod";

        /// <summary>
        /// Set only when a non-empty &lt;CoverWeights&gt; section is read. While it is null,
        /// ApplyCoverWeights leaves every cover line as parsed.
        /// </summary>
        private CoverWeightSettings coverWeights;

        /// <summary>
        /// Cache of ScheduleModel objects built by GetOrCreateContractGroup, so employees with the
        /// same set of contracts share one model. Models built for employees with no contract are
        /// not stored here.
        /// </summary>
        private List<ScheduleModel> contractGroups = new List<ScheduleModel>();

        /// <summary>
        /// Contracts read from &lt;Contracts&gt;, keyed by their ID. The first contract with a
        /// given ID is kept and later ones are refused by AddContract.
        /// </summary>
        private Dictionary<string, EmployeeData> contracts = new Dictionary<string, EmployeeData>();

        /// <summary>
        /// Cover lines that target a &lt;ShiftBlock&gt;, one DayRule per cover element. They are
        /// kept apart from roster.Cover and handed to roster.Complete at the end of ParseRoster.
        /// </summary>
        private List<DayRule> shiftBlockCover = new List<DayRule>();

        /// <summary>
        /// Refuses a duplicate name and keeps the earlier contract, logging a warning. Callers get
        /// false so they can add their own message with the XML position.
        /// </summary>
        internal bool AddContract(EmployeeData contract)
        {
            string name = contract.Name;
            if (this.contracts.ContainsKey(name))
            {
                Logger.Log("Warning: Unable to add contract '" + name + "' because a contract with the same ID already exists.");
                return false;
            }
            this.contracts.Add(name, contract);
            return true;
        }

        /// <summary>
        /// Returns null for an unknown name, because TryGetValue leaves result at its default on a
        /// miss.
        /// </summary>
        internal EmployeeData FindContract(string name)
        {
            EmployeeData result = null;
            this.contracts.TryGetValue(name, out result);
            return result;
        }

        /// <summary>
        /// Tests membership by reference identity rather than with List.Contains, so a ShiftType
        /// counts only if that exact object is in the list.
        /// </summary>
        private static bool ContainsShift(List<ShiftType> shifts, ShiftType shift)
        {
            foreach (ShiftType current in shifts)
            {
                if (ReferenceEquals(current, shift))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Steps one weekday back, wrapping from Sunday (0) to Saturday (6); NextDay does the
        /// reverse and wraps Saturday to Sunday. ParseSequenceConstraint uses both to walk a weekly
        /// window whose loop begins on the day before startDay.
        /// </summary>
        private static DayOfWeek PreviousDay(DayOfWeek day)
        {
            int number = (int)day;
            if (number == 0)
            {
                return DayOfWeek.Saturday;
            }
            return (DayOfWeek)(number - 1);
        }

        private static DayOfWeek NextDay(DayOfWeek day)
        {
            int number = (int)day;
            if (number == 6)
            {
                return DayOfWeek.Sunday;
            }
            return (DayOfWeek)(number + 1);
        }

        /// <summary>
        /// Builds the ScheduleModel shared by every employee with the same contract IDs, merging
        /// the constraints of all listed contracts into one model. An empty list gets a fresh model
        /// labelled with a new GUID that is never cached, so each employee without a contract has a
        /// model of its own. Reuse compares label count and membership only, so [A, B] and [B, A]
        /// return the same model. IDs that FindContract cannot resolve are skipped.
        /// </summary>
        internal ScheduleModel GetOrCreateContractGroup(List<string> contractIds, Calendar roster)
        {
            if (contractIds.Count == 0)
            {
                return new ScheduleModel(new string[] { Guid.NewGuid().ToString("N") }, roster);
            }
            // reuse an existing group built from the same contracts
            foreach (ScheduleModel existing in this.contractGroups)
            {
                // Equal size and every stored label present in the request means the same set, as
                // long as neither list repeats an ID. ParseEmployee removes repeated contract IDs
                // before calling here.
                if (existing.Labels.Length == contractIds.Count)
                {
                    bool allContained = true;
                    foreach (string label in existing.Labels)
                    {
                        if (!contractIds.Contains(label))
                        {
                            allContained = false;
                            break;
                        }
                    }
                    if (allContained)
                    {
                        return existing;
                    }
                }
            }
            // New model: the loop below gathers rest rules, shift filters and every constraint
            // list of each contract before the model is finalised and cached.
            ScheduleModel group = new ScheduleModel(contractIds.ToArray(), roster);
            List<ResourceAssignment> restRules = new List<ResourceAssignment>();
            List<ResourceAssignment> sameDayRestRules = new List<ResourceAssignment>();
            StringBuilder description = new StringBuilder();
            // validShifts and nonValidShifts are unions over all contracts. The has-flags record
            // whether any contract had the matching element at all, separately from whether the
            // list is empty, because the element sets its flag even without a shift attribute.
            List<ShiftType> validShifts = new List<ShiftType>();
            bool hasValidShifts = false;
            List<ShiftType> nonValidShifts = new List<ShiftType>();
            bool hasNonValidShifts = false;
            for (int i = 0; i < contractIds.Count; i++)
            {
                string contractId = contractIds[i];
                EmployeeData contract = this.FindContract(contractId);
                if (contract != null)
                {
                    if (i > 0)
                    {
                        description.Append(", ");
                    }
                    // DisplayName joins the contract descriptions with ", ". A description
                    // defaults to the contract ID and is replaced by the contract's <Label>.
                    description.Append(contract.Description);
                    // One contract with <MultipleShiftsPerDay> marks the whole model NeedsRebuild.
                    // One contract whose Enabled flag was cleared disables the whole model.
                    if (contract.AllowOverlap)
                    {
                        group.NeedsRebuild = true;
                    }
                    if (!contract.Enabled)
                    {
                        group.IsEnabled = false;
                    }
                    // Groups holds the contract's top-level <MinRestTime> rules and Exclusions
                    // holds the ones nested in <MultipleShiftsPerDay>. Each collection is turned
                    // into a per-shift lookup table below, after every contract has contributed.
                    restRules.AddRange(contract.Groups);
                    sameDayRestRules.AddRange(contract.Exclusions);
                    // HasErrors is set by a <ValidShifts> element and IsComplete by
                    // <NonValidShifts>. Their shift lists are merged here into the two lists
                    // passed to SetFilter.
                    if (contract.HasErrors)
                    {
                        validShifts.AddRange(contract.ShiftTypes);
                        hasValidShifts = true;
                    }
                    if (contract.IsComplete)
                    {
                        nonValidShifts.AddRange(contract.AllowedShiftTypes);
                        hasNonValidShifts = true;
                    }
                    // The remaining lists are copied entry by entry, so one object from a contract
                    // may sit in several models when that contract appears in different
                    // combinations.
                    foreach (PatternRequirement requirement in contract.Assignments)
                    {
                        group.AddVariable(requirement);
                    }
                    foreach (ResourceLimit limit in contract.ShiftRequests)
                    {
                        group.AddBoundVariable(limit);
                    }
                    foreach (ConditionalRule rule in contract.PairingRules)
                    {
                        group.AddConstraint(rule);
                    }
                    foreach (List<int> combination in contract.DayCombinations)
                    {
                        group.AddGroup(combination);
                    }
                    foreach (RestConstraint restConstraint in contract.PatternSets)
                    {
                        group.AddRule(restConstraint);
                    }
                    foreach (DailyRestRule dailyRest in contract.PatternRequirements)
                    {
                        group.AddGoal(dailyRest);
                    }
                }
            }
            group.DisplayName = description.ToString();
            // Each table is built only when at least one rule of that kind exists. BuildRestTable
            // gives one entry per shift type index, chosen by the precedence described there.
            if (restRules.Count > 0)
            {
                ResourceAssignment[] table = this.BuildRestTable(roster, restRules);
                group.GenerateRosterVariables(table);
            }
            if (sameDayRestRules.Count > 0)
            {
                ResourceAssignment[] table = this.BuildRestTable(roster, sameDayRestRules);
                group.ComputeCompatibility(table);
            }
            // SetFilter receives each flag separately from its list, so a present but empty filter
            // element can be told apart from an absent one.
            group.SetFilter(hasValidShifts, validShifts, hasNonValidShifts, nonValidShifts);
            // The model is cached before ValidateConstraints and BuildSections run. Every employee
            // that later receives it increments its Revision in ParseEmployee.
            this.contractGroups.Add(group);
            group.ValidateConstraints();
            group.BuildSections();
            return group;
        }

        /// <summary>
        /// Accepts ASCII letters, digits, underscore and dot only. IsLetter checks the A–Z and a–z
        /// ranges, so letters outside them, such as accented ones, are rejected.
        /// </summary>
        internal static bool IsIdentifierChar(char c)
        {
            return RosterParser.IsLetter(c) || RosterParser.IsDigit(c) || c == '_' || c == '.';
        }

        internal static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        internal static bool IsLetter(char c)
        {
            return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z');
        }

        /// <summary>
        /// Splits on commas, trims each part and drops empty parts, so " E, ,L " gives [E, L] and
        /// "," gives an empty list. Callers branch on the count: 0 is usually invalid, 1 is a
        /// single ID, and more becomes a list or an ad-hoc group. A null text throws from Split.
        /// </summary>
        internal static List<string> SplitList(string text)
        {
            string[] parts = text.Split(new char[]
            {
                ','
            }, StringSplitOptions.RemoveEmptyEntries);
            List<string> list = new List<string>(parts.Length);
            for (int i = 0; i < parts.Length; i++)
            {
                string trimmed = parts[i].Trim();
                if (!string.IsNullOrEmpty(trimmed))
                {
                    list.Add(trimmed);
                }
            }
            return list;
        }

        /// <summary>
        /// A single ID is tried as a shift group first. If it names a shift type instead, roster.GetShiftGroup
        /// is called with the one-element list. Several IDs always go to roster.GetShiftGroup with the whole
        /// list. Empty text or an unknown ID returns null after a warning.
        /// </summary>
        private static ShiftGroup ResolveShiftGroup(string text, Calendar roster, XmlReader reader)
        {
            List<string> ids = RosterParser.SplitList(text);
            if (ids.Count == 0)
            {
                Logger.Log("Warning: '" + text + "' is not a defined Shift or ShiftGroup ID (" + RosterParser.DescribePosition(reader) + ").");
                return null;
            }
            if (ids.Count == 1)
            {
                string id = ids[0];
                ShiftGroup group = roster.FindShiftGroup(id);
                if (group != null)
                {
                    return group;
                }
                // Passing the one-element list to GetShiftGroup lets a lone shift type be used
                // where a ShiftGroup is needed.
                if (roster.FindShiftType(id) != null)
                {
                    return roster.GetShiftGroup(ids);
                }
                Logger.Log("Warning: '" + id + "' is not a defined ShiftGroup or ShiftType ID (" + RosterParser.DescribePosition(reader) + ").");
                return null;
            }
            else
            {
                ShiftGroup group = roster.GetShiftGroup(ids);
                if (group != null)
                {
                    return group;
                }
                Logger.Log("Warning: '" + text + "' is not a valid list of shift type IDs (" + RosterParser.DescribePosition(reader) + ").");
                return null;
            }
        }

        /// <summary>
        /// Turns an ID list into concrete shift types. A single ID may name a group, whose members
        /// are copied, or one shift type. With two or more IDs every entry must be a shift type, so
        /// a group ID inside a list is logged as undefined and skipped. An empty list returns null
        /// without a warning, and so does a list in which every entry fails.
        /// </summary>
        internal static List<ShiftType> ResolveShiftTypes(List<string> ids, Calendar roster, XmlReader reader)
        {
            if (ids.Count == 0)
            {
                return null;
            }
            if (ids.Count == 1)
            {
                string id = ids[0];
                ShiftGroup group = roster.FindShiftGroup(id);
                if (group != null)
                {
                    // A copy, so callers that add to or filter the result leave the group's own
                    // collection untouched.
                    return new List<ShiftType>(group.ShiftTypes);
                }
                ShiftType shift = roster.FindShiftType(id);
                if (shift != null)
                {
                    return new List<ShiftType>
                    {
                        shift
                    };
                }
                Logger.Log("Warning: '" + id + "' is not a defined ShiftType or ShiftGroup ID (" + RosterParser.DescribePosition(reader) + ").");
                return null;
            }
            else
            {
                List<ShiftType> list = new List<ShiftType>(ids.Count);
                foreach (string id in ids)
                {
                    ShiftType shift = roster.FindShiftType(id);
                    // Repeats are detected with List.Contains on ShiftType, so "E,E" keeps one
                    // entry and logs the second.
                    if (shift != null && !list.Contains(shift))
                    {
                        list.Add(shift);
                    }
                    else
                    {
                        Logger.Log("Warning: Undefined or duplicate ShiftType: '" + id + "' (" + RosterParser.DescribePosition(reader) + ").");
                    }
                }
                // Partly valid lists are kept: "E,X,L" with X undefined gives [E, L] after one
                // warning. Only a list with no accepted entry returns null.
                if (list.Count > 0)
                {
                    return list;
                }
                return null;
            }
        }

        /// <summary>
        /// Opens the file read-only while letting other readers share it, parses it, and records
        /// the path on the result. An exception from opening the file or from the steps after
        /// parsing is logged and gives null. The stream is disposed on both paths.
        /// </summary>
        public Calendar LoadFromFile(string path)
        {
            FileStream stream = null;
            try
            {
                stream = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                // The StreamReader's BaseStream is this FileStream, which can seek. ParseRoster
                // needs that because ResetReader rewinds the stream several times during one
                // parse.
                StreamReader streamReader = new StreamReader(stream);
                Calendar roster = this.ParseRoster(streamReader);
                roster.FilePath = path;
                if (stream != null)
                {
                    stream.Dispose();
                }
                return roster;
            }
            catch (Exception ex)
            {
                Logger.Log("Error: " + ex.Message);
                if (stream != null)
                {
                    stream.Dispose();
                }
                return null;
            }
        }

        /// <summary>
        /// Parses XML already held in memory. The text is encoded to UTF-8 bytes in a MemoryStream
        /// so that, like a file, the stream can be rewound by ResetReader. FilePath is cleared
        /// because no file backs the result.
        /// </summary>
        internal Calendar LoadFromString(string xml)
        {
            StreamReader streamReader = null;
            try
            {
                // Nothing is checked about the string before encoding; malformed XML surfaces as
                // an exception inside ParseRoster, which logs it and returns null.
                streamReader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
                Calendar roster = this.ParseRoster(streamReader);
                roster.FilePath = null;
                if (streamReader != null)
                {
                    streamReader.Dispose();
                }
                return roster;
            }
            catch (Exception ex)
            {
                Logger.Log("Error: " + ex.Message);
                if (streamReader != null)
                {
                    streamReader.Dispose();
                }
                return null;
            }
        }

        /// <summary>
        /// Reads one whole SchedulingPeriod. It walks every node once to learn which top-level
        /// sections exist, rewinds, reads StartDate and EndDate, and then visits the optional
        /// sections in a fixed order: skills, skill groups, shift types, shift groups, shift
        /// blocks, contracts, employees, rules, pairings, cover, cover weights, the four request
        /// kinds and fixed assignments. A start day after the end day, or any exception, is logged
        /// and gives null.
        /// </summary>
        internal Calendar ParseRoster(StreamReader streamReader)
        {
            // A parser used again starts without the previous file's contracts, groups and cover.
            this.coverWeights = null;
            this.contracts.Clear();
            this.contractGroups.Clear();
            this.shiftBlockCover.Clear();
            XmlReader reader = null;
            try
            {
                // The first reader serves only CollectSectionNames, which reads to the end of the
                // text. The second reset gives a fresh reader at the start for the real pass.
                this.ResetReader(ref reader, streamReader);
                this.CollectSectionNames(reader);
                this.ResetReader(ref reader, streamReader);  // reset reader
                // Positions the reader on the root start tag so its attribute can be read before
                // the tag is consumed.
                reader.ReadToFollowing(SchedulingPeriodElementName);

                // OrganisationID is not used anymore
                string organisationId = reader.GetAttribute("OrganisationID");
                if (WarnObsolete && organisationId != null)
                {
                    Logger.Log("Warning: Attribute 'OrganisationID' for element <SchedulingPeriod> is obsolete.");
                }

                // Consuming the root start tag leaves the reader on the first child. MoveToSection
                // looks at the current name before it searches the following siblings.
                reader.ReadStartElement(SchedulingPeriodElementName);
                this.MoveToSection(ref reader, streamReader, "StartDate");
                // Dates go through DateTime.Parse with the invariant culture. Any time part is
                // then dropped by the two DateTime constructors below, so only the calendar day
                // counts.
                DateTime startDate = System.DateTime.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                this.MoveToSection(ref reader, streamReader, "EndDate");
                DateTime endDate = System.DateTime.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                DateTime firstDay = new DateTime(startDate.Year, startDate.Month, startDate.Day);
                DateTime lastDay = new DateTime(endDate.Year, endDate.Month, endDate.Day);
                // Equal days pass this check; only a start day strictly after the end day is
                // refused.
                if (firstDay > lastDay)
                {
                    Logger.Log("Error: End date is earlier than start date (" + DescribePosition(reader) + ").");
                    return null;
                }
                Calendar roster = new Calendar(firstDay, lastDay);

                // Each optional section is read only when MoveToSection finds it. Its parser must
                // consume the whole element, leaving the reader past the end tag, so the next
                // MoveToSection can search the following siblings.
                if (this.MoveToSection(ref reader, streamReader, "Skills"))
                {
                    if (WarnObsolete)
                    {
                        Logger.Log("Warning: <Skills> element in <SchedulingPeriod> is obsolete.");
                    }

                    RosterParser.ParseSkills(reader, roster);
                }
                if (this.MoveToSection(ref reader, streamReader, "SkillGroups"))
                {
                    RosterParser.ParseSkillGroups(reader, roster);
                }

                // The WarnObsolete value is passed down explicitly because the static parsers
                // cannot read the instance field.
                bool obsoleteShiftStart = WarnObsolete;
                if (this.MoveToSection(ref reader, streamReader, "ShiftTypes"))
                {
                    RosterParser.ParseShiftTypes(reader, roster, obsoleteShiftStart);
                }
                if (this.MoveToSection(ref reader, streamReader, "ShiftGroups"))
                {
                    RosterParser.ParseShiftGroups(reader, roster);
                }
                // Shift blocks are read before contracts because <ValidShifts> and
                // <NonValidShifts> inside a contract may name a block.
                if (this.MoveToSection(ref reader, streamReader, "ShiftBlocks"))
                {
                    this.ParseShiftBlocks(reader, roster);
                }
                // Contracts must come before employees: ParseEmployee keeps only contract IDs that
                // FindContract resolves, and it builds each employee's model straight away.
                if (this.MoveToSection(ref reader, streamReader, "Contracts"))
                {
                    this.ParseContracts(reader, roster);
                }
                if (this.MoveToSection(ref reader, streamReader, "Employees"))
                {
                    this.ParseEmployees(reader, roster, obsoleteShiftStart);
                }
                if (this.MoveToSection(ref reader, streamReader, "Rules"))
                {
                    RosterParser.ParseRulesSection(reader, roster);
                }
                // Pairings come after employees because each <Assignment> in a pairing looks up
                // its employee with roster.FindEmployee.
                if (this.MoveToSection(ref reader, streamReader, "EmployeePairings"))
                {
                    RosterParser.ParseEmployeePairings(reader, roster, obsoleteShiftStart);
                }
                // Unlike most sections, the <CoverRequirements> start and end tags are handled
                // here, so ParseCoverRequirements sees only the cover elements inside.
                if (this.MoveToSection(ref reader, streamReader, "CoverRequirements"))
                {
                    if (reader.IsEmptyElement)
                    {
                        reader.Read();
                    }
                    else
                    {
                        reader.ReadStartElement("CoverRequirements");
                        this.ParseCoverRequirements(reader, roster);
                        reader.ReadEndElement();
                    }
                }
                // An empty <CoverWeights/> leaves coverWeights null, so nothing is applied. A
                // non-empty one sets only the cases it contains; the others keep the
                // CoverWeightSettings defaults.
                if (this.MoveToSection(ref reader, streamReader, "CoverWeights"))
                {
                    if (WarnObsolete)
                    {
                        Logger.Log("Warning: <CoverWeights> element in <SchedulingPeriod> is obsolete.");
                    }

                    if (reader.IsEmptyElement)
                    {
                        reader.Read();
                    }
                    else
                    {
                        reader.ReadStartElement("CoverWeights");
                        this.coverWeights = this.ParseCoverWeights(reader);
                        reader.ReadEndElement();
                    }
                }
                // The request sections identify employees by ID text and pass it on to the roster.
                // They do not require the employee to be found while parsing.
                if (this.MoveToSection(ref reader, streamReader, "DayOffRequests"))
                {
                    RosterParser.ParseDayOffRequests(reader, roster);
                }
                if (this.MoveToSection(ref reader, streamReader, "DayOnRequests"))
                {
                    RosterParser.ParseDayOnRequests(reader, roster);
                }
                if (this.MoveToSection(ref reader, streamReader, "ShiftOffRequests"))
                {
                    RosterParser.ParseShiftOffRequests(reader, roster);
                }
                if (this.MoveToSection(ref reader, streamReader, "ShiftOnRequests"))
                {
                    RosterParser.ParseShiftOnRequests(reader, roster);
                }
                // Fixed assignments need employees to exist already; assignments for an unknown
                // employee ID are read and dropped.
                if (this.MoveToSection(ref reader, streamReader, "FixedAssignments"))
                {
                    RosterParser.ParseFixedAssignments(reader, roster);
                }

                // Cover weights are applied only after all sections are read. Then roster.Complete
                // receives the shift-block cover that was kept apart from roster.Cover.
                this.ApplyCoverWeights(roster);
                roster.Complete(this.shiftBlockCover);
                return roster;
            }
            catch (Exception ex)
            {
                Logger.Log("Error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Rewinds the underlying stream and creates a new XmlReader over it. The seek skips as
        /// many bytes as the current encoding reports in its preamble. DiscardBufferedData drops
        /// characters the StreamReader had already decoded from the old position, which it would
        /// otherwise return first. The stream must support seeking.
        /// </summary>
        private void ResetReader(ref XmlReader reader, StreamReader streamReader)
        {
            // replace reader (byte position is reset)
            var preamble = streamReader.CurrentEncoding.GetPreamble();
            streamReader.BaseStream.Seek(preamble == null ? 0 : preamble.Length, SeekOrigin.Begin);
            streamReader.DiscardBufferedData();

            // Fragment conformance accepts the text without checking it as a complete document.
            // Ignoring whitespace and comments matters to every loop in this class: they stop when
            // reader.Name matches an end tag, and a whitespace or comment node between elements
            // would reach their unknown-element branches.
            var settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;

            reader = XmlReader.Create(streamReader, settings);
        }

        // Collects the names of the sections that occur in the file, so that
        // MoveToSection() only looks for sections that are present.
        private void CollectSectionNames(XmlReader reader)
        {
            // depth counts open elements. The root start tag raises it to 1, so elements seen at
            // depth 1 are the root's children. Empty elements such as <Skills/> produce no
            // EndElement node, which is why depth is raised only for non-empty ones.
            int depth = 0;
            this.presentSections.Clear();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (depth == 1) // 1 means the element is a sub-element of <SchedulingPeriod>
                    {
                        this.presentSections[reader.Name] = true; // add element name to dictionary
                    }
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
        /// Places the reader on the start tag of the named top-level section and returns true, or
        /// returns false when the file has no such section. It tries the cheap paths first: the
        /// reader may already be on the section, or the section may be a later sibling. Failing
        /// both, the section lies earlier in the file, so the stream is rewound and searched from
        /// the root. Example: with Contracts written before ShiftTypes, the ShiftTypes lookup
        /// succeeds by sibling search and the later Contracts lookup needs the rewind.
        /// </summary>
        private bool MoveToSection(ref XmlReader reader, StreamReader streamReader, string name)
        {
            if (!this.presentSections.ContainsKey(name))
            {
                return false;
            }
            // The name comparison is ordinal. ReadToNextSibling only moves forward and on failure
            // leaves the reader at the parent's end, which is why the rewind follows.
            if (reader.Name.Equals(name, StringComparison.Ordinal) || reader.ReadToNextSibling(name))
            {
                return true;
            }
            this.ResetReader(ref reader, streamReader);
            // After the rewind the reader is on the root start tag, and presentSections has
            // already confirmed that the section exists.
            reader.ReadToFollowing(SchedulingPeriodElementName);
            return reader.ReadToDescendant(name);
        }

        /// <summary>
        /// Reads each &lt;Contract&gt; child through ParseContract until the reader reaches
        /// &lt;/Contracts&gt;. A duplicate ID is reported by AddContract and again here with the
        /// XML position, and the later contract is discarded after being read in full.
        /// </summary>
        private void ParseContracts(XmlReader reader, Calendar roster)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("Contracts");
            while (!reader.Name.Equals("Contracts"))
            {
                EmployeeData contract = this.ParseContract(reader, roster);
                if (!this.AddContract(contract))
                {
                    Logger.Log("Warning: Unable to add contract '" + contract.Name + "' because a contract with same ID already exists (" + RosterParser.DescribePosition(reader) + ").");
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Builds an EmployeeData from one &lt;Contract&gt; element. Children may appear in any
        /// order and may repeat. Each branch consumes its element completely, so the loop's name
        /// test next sees a sibling or &lt;/Contract&gt;. Rest rules, shift filters, patterns and
        /// workload limits go into separate lists on the contract, which GetOrCreateContractGroup
        /// later merges into a model. Unknown children are logged and skipped together with their
        /// content.
        /// </summary>
        private EmployeeData ParseContract(XmlReader reader, Calendar roster)
        {
            string id = reader.GetAttribute("ID");
            EmployeeData contract = new EmployeeData(id, roster);
            // The ID doubles as the description until a <Label> child replaces it.
            contract.Description = id;
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                reader.ReadStartElement("Contract");
                while (!reader.Name.Equals("Contract"))
                {
                    if (reader.Name.Equals("Label"))
                    {
                        contract.Description = reader.ReadElementContentAsString();
                    }
                    else if (reader.Name.Equals("Patterns"))
                    {
                        RosterParser.ParsePatternsSection(reader, roster, contract, this.WarnObsolete);
                    }
                    else if (reader.Name.Equals("Workload"))
                    {
                        RosterParser.ParseWorkload(reader, roster, contract);
                    }
                    else if (reader.Name.Equals("Conditionals"))
                    {
                        // Each child is read by ParseConditional, which consumes the whole
                        // <Conditional> and registers it through contract.AddPairingRule.
                        reader.ReadStartElement("Conditionals");
                        while (!reader.Name.Equals("Conditionals"))
                        {
                            RosterParser.ParseConditional(reader, contract);
                        }
                        reader.ReadEndElement();
                    }
                    else if (reader.Name.Equals("MinRestTime"))
                    {
                        // Attributes are saved before ReadElementContentAsString, because that
                        // call moves the reader past the element and they would no longer be
                        // available.
                        string weightAttribute = reader.GetAttribute("weight");
                        string labelAttribute = reader.GetAttribute("label");
                        string shiftAttribute = reader.GetAttribute("shift");
                        string shiftGroupAttribute = reader.GetAttribute("shiftGroup");
                        ShiftType shift = null;
                        List<ShiftType> shifts = null;
                        bool valid = true;
                        // A shift attribute with one ID sets a single shift, and a comma list
                        // resolves through ResolveShiftTypes. A shiftGroup attribute is read
                        // afterwards and replaces any list from shift, while a single shift from
                        // shift stays set beside it. With neither attribute both stay null, which
                        // BuildRestTable treats as a rule for every shift type.
                        if (shiftAttribute != null)
                        {
                            List<string> ids = RosterParser.SplitList(shiftAttribute);
                            if (ids.Count == 1)
                            {
                                ShiftType found = roster.FindShiftType(ids[0]);
                                if (found == null)
                                {
                                    Logger.Log("Warning: ShiftType '" + shiftAttribute + "' in constraint MinRestTime is not defined (" + RosterParser.DescribePosition(reader) + ").");
                                    valid = false;
                                }
                                else
                                {
                                    shift = found;
                                }
                            }
                            else if (ids.Count > 1)
                            {
                                shifts = RosterParser.ResolveShiftTypes(ids, roster, reader);
                                if (shifts == null)
                                {
                                    Logger.Log("Warning: '" + shiftAttribute + "' is not a valid list of shift type IDs (" + RosterParser.DescribePosition(reader) + ").");
                                    valid = false;
                                }
                            }
                        }
                        if (shiftGroupAttribute != null)
                        {
                            shifts = RosterParser.ResolveShiftTypes(RosterParser.SplitList(shiftGroupAttribute), roster, reader);
                            if (shifts == null)
                            {
                                Logger.Log("Warning: ShiftGroup '" + shiftGroupAttribute + "' in constraint MinRestTime is not valid (" + RosterParser.DescribePosition(reader) + ").");
                                valid = false;
                            }
                        }
                        // The element content, parsed with the invariant culture, becomes the
                        // rule's target value. The element is consumed even when valid is false,
                        // so a rejected rule never stalls the loop.
                        double targetHours = double.Parse(reader.ReadElementContentAsString("MinRestTime", ""), RosterParser.Culture);
                        if (valid)
                        {
                            // Missing weight and label attributes are passed on as null.
                            ResourceAssignment item = new ResourceAssignment(weightAttribute, labelAttribute, shift, shifts, targetHours);
                            contract.Groups.Add(item);
                        }
                    }
                    else if (reader.Name.Equals("DailyRest"))
                    {
                        // A <DailyRest> rule: dayStart defaults to midnight, a missing weight
                        // means autoWeight with 0.0, restShifts names the shifts that count as
                        // rest, and nextDayException lists shift types with "-" as a special
                        // entry. The content is a number of minutes, converted to ticks below.
                        string weightAttribute = reader.GetAttribute("weight");
                        string labelAttribute = reader.GetAttribute("label");
                        string restShiftsAttribute = reader.GetAttribute("restShifts");
                        string dayStartAttribute = reader.GetAttribute("dayStart");
                        string nextDayExceptionAttribute = reader.GetAttribute("nextDayException");
                        List<ShiftType> restShifts = null;
                        bool valid = true;
                        TimeSpan dayStart;
                        if (dayStartAttribute != null)
                        {
                            // TimeSpan.Parse uses the current culture, unlike the numeric parses,
                            // and throws on bad text, which ends the whole parse through
                            // ParseRoster's catch.
                            dayStart = TimeSpan.Parse(dayStartAttribute);
                        }
                        else
                        {
                            dayStart = new TimeSpan(0L);
                        }
                        bool autoWeight;
                        double weight;
                        if (weightAttribute == null)
                        {
                            weight = 0.0;
                            autoWeight = true;
                        }
                        else
                        {
                            weight = double.Parse(weightAttribute, RosterParser.Culture);
                            autoWeight = false;
                        }
                        // One ID is tried as a shift type first and then as a group.
                        // ResolveShiftTypes tries them the other way round for a single ID, so an
                        // ID naming both resolves to the shift type here.
                        if (restShiftsAttribute != null)
                        {
                            List<string> ids = RosterParser.SplitList(restShiftsAttribute);
                            if (ids.Count == 1)
                            {
                                string restShiftId = ids[0];
                                ShiftType restShift = roster.FindShiftType(restShiftId);
                                if (restShift != null)
                                {
                                    restShifts = new List<ShiftType>
                                    {
                                        restShift
                                    };
                                }
                                else
                                {
                                    ShiftGroup restGroup = roster.FindShiftGroup(restShiftId);
                                    if (restGroup != null)
                                    {
                                        restShifts = new List<ShiftType>(restGroup.ShiftTypes);
                                    }
                                    else
                                    {
                                        Logger.Log("Warning: '" + restShiftId + "' is not a defined ShiftType or ShiftGroup ID (" + RosterParser.DescribePosition(reader) + ").");
                                        valid = false;
                                    }
                                }
                            }
                            else if (ids.Count > 1)
                            {
                                restShifts = RosterParser.ResolveShiftTypes(ids, roster, reader);
                                if (restShifts == null)
                                {
                                    Logger.Log("Warning: '" + restShiftsAttribute + "' is not a valid list of shift type IDs (" + RosterParser.DescribePosition(reader) + ").");
                                    valid = false;
                                }
                            }
                        }
                        // Stays empty unless nextDayException is given. The entries are shift type
                        // indices, not objects.
                        int[] nextDayExceptions = new int[0];
                        if (nextDayExceptionAttribute != null)
                        {
                            List<int> exceptionIds = new List<int>();
                            List<string> exceptionNames = RosterParser.SplitList(nextDayExceptionAttribute);
                            // "-" is taken out before ResolveShiftTypes, so it is not logged as an
                            // undefined shift type. It is recorded as the value roster.ShiftTypeCount()
                            // instead.
                            if (exceptionNames.RemoveAll((string s) => s.Equals("-", StringComparison.Ordinal)) > 0)
                            {
                                exceptionIds.Add(roster.ShiftTypeCount());
                            }
                            // An attribute holding only "-" leaves exceptionNames empty, so
                            // ResolveShiftTypes returns null without a warning and the array holds
                            // just the count value. Example with 4 shift types and E at index 2:
                            // "-,E" gives [4, 2], with the "-" entry first.
                            List<ShiftType> exceptionShifts = RosterParser.ResolveShiftTypes(exceptionNames, roster, reader);
                            if (exceptionShifts != null)
                            {
                                foreach (ShiftType exceptionShift in exceptionShifts)
                                {
                                    exceptionIds.Add(exceptionShift.Index);
                                }
                            }
                            nextDayExceptions = exceptionIds.ToArray();
                        }
                        double restMinutes = double.Parse(reader.ReadElementContentAsString("DailyRest", ""), RosterParser.Culture);
                        // 6.0E+08 ticks is one minute, as a tick is 100 ns: 60 s × 10,000,000. So
                        // content 660 gives 396,000,000,000 ticks, eleven hours. The cast drops
                        // any fraction of a tick.
                        long restTicks = (long)(6.0E+08 * restMinutes);
                        if (valid)
                        {
                            // Rest shifts are passed to the rule as their Index values. Without a
                            // restShifts attribute the array is empty.
                            int[] restShiftTypeIds;
                            if (restShifts == null)
                            {
                                restShiftTypeIds = new int[0];
                            }
                            else
                            {
                                restShiftTypeIds = new int[restShifts.Count];
                                for (int i = 0; i < restShifts.Count; i++)
                                {
                                    restShiftTypeIds[i] = restShifts[i].Index;
                                }
                            }
                            DailyRestRule item = new DailyRestRule(dayStart, weight, labelAttribute, restShiftTypeIds, restTicks, autoWeight, nextDayExceptions);
                            contract.PatternRequirements.Add(item);
                        }
                        else
                        {
                            Logger.Log("Warning: DailyRest constraint will not be added because of the above message (" + RosterParser.DescribePosition(reader) + ").");
                        }
                    }
                    else if (reader.Name.Equals("RestBetweenDates"))
                    {
                        // start and end carry a full date and time and are parsed first, so a
                        // missing or malformed one throws and ends the whole parse rather than
                        // only dropping this rule. Weight and restShifts follow the same rules as
                        // in <DailyRest>, and the content is minutes converted to ticks.
                        string weightAttribute = reader.GetAttribute("weight");
                        string labelAttribute = reader.GetAttribute("label");
                        string restShiftsAttribute = reader.GetAttribute("restShifts");
                        string startAttribute = reader.GetAttribute("start");
                        string endAttribute = reader.GetAttribute("end");

                        DateTime start = DateTime.Parse(startAttribute, RosterParser.Culture);
                        DateTime end = DateTime.Parse(endAttribute, RosterParser.Culture);

                        bool autoWeight;
                        double weight;
                        if (weightAttribute == null)
                        {
                            weight = 0.0;
                            autoWeight = true;
                        }
                        else
                        {
                            weight = double.Parse(weightAttribute, RosterParser.Culture);
                            autoWeight = false;
                        }

                        List<ShiftType> restShifts = null;
                        bool valid = true;
                        if (restShiftsAttribute != null)
                        {
                            List<string> ids = RosterParser.SplitList(restShiftsAttribute);
                            if (ids.Count == 1)
                            {
                                string restShiftId = ids[0];
                                ShiftType restShift = roster.FindShiftType(restShiftId);
                                if (restShift != null)
                                {
                                    restShifts = new List<ShiftType>
                                    {
                                        restShift
                                    };
                                }
                                else
                                {
                                    ShiftGroup restGroup = roster.FindShiftGroup(restShiftId);
                                    if (restGroup != null)
                                    {
                                        restShifts = new List<ShiftType>(restGroup.ShiftTypes);
                                    }
                                    else
                                    {
                                        Logger.Log("Warning: '" + restShiftId + "' is not a defined ShiftType or ShiftGroup ID (" + RosterParser.DescribePosition(reader) + ").");
                                        valid = false;
                                    }
                                }
                            }
                            else if (ids.Count > 1)
                            {
                                restShifts = RosterParser.ResolveShiftTypes(ids, roster, reader);
                                if (restShifts == null)
                                {
                                    Logger.Log("Warning: '" + restShiftsAttribute + "' is not a valid list of shift type IDs (" + RosterParser.DescribePosition(reader) + ").");
                                    valid = false;
                                }
                            }
                        }

                        double restMinutes = double.Parse(reader.ReadElementContentAsString("RestBetweenDates", ""), RosterParser.Culture);
                        long restTicks = (long)(6.0E+08 * restMinutes);
                        if (valid)
                        {
                            // Both day indices are taken before the horizon test. The test
                            // compares end with the period's start date, so an end equal to that
                            // start date counts as outside.
                            int startIndex = roster.GetDayIndex(start);
                            int endIndex = roster.GetDayIndex(end);

                            // The rule is dropped only if it lies wholly before roster.GetStartDate() or
                            // starts at or beyond roster.DayCount. Partial overlap is kept, with offsets
                            // measured from roster.GetStartDate().
                            if (end <= roster.GetStartDate() || startIndex >= roster.DayCount)
                            {
                                // The rest period lies completely outside of the planning period
                                Logger.Log("Warning: Not adding RestBetweenDates constraint. Start and end times are outside planning horizon (start=" + start.ToString("G") + " end=" + end.ToString("G") + ") (" + RosterParser.DescribePosition(reader) + ").");
                            }
                            else
                            {
                                // The offsets can be negative when start lies before roster.GetStartDate().
                                TimeSpan startOffset = start - roster.GetStartDate();
                                TimeSpan endOffset = end - roster.GetStartDate();

                                int[] restShiftTypeIds;
                                if (restShifts == null)
                                {
                                    restShiftTypeIds = new int[0];
                                }
                                else
                                {
                                    restShiftTypeIds = new int[restShifts.Count];
                                    for (int i = 0; i < restShifts.Count; i++)
                                    {
                                        restShiftTypeIds[i] = restShifts[i].Index;
                                    }
                                }
                                RestConstraint item = new RestConstraint(startIndex, endIndex, startOffset, endOffset, weight, labelAttribute, restShiftTypeIds, restTicks, autoWeight);
                                contract.PatternSets.Add(item);
                            }
                        }
                        else
                        {
                            Logger.Log("Warning: RestBetweenDates constraint will not be added because of the above message (" + RosterParser.DescribePosition(reader) + ").");
                        }
                    }
                    else if (reader.Name.Equals("MultipleShiftsPerDay"))
                    {
                        // Even an empty <MultipleShiftsPerDay/> sets AllowOverlap, which makes
                        // GetOrCreateContractGroup mark the model NeedsRebuild.
                        contract.AllowOverlap = true;
                        if (reader.IsEmptyElement)
                        {
                            reader.Read();
                        }
                        else
                        {
                            reader.ReadStartElement("MultipleShiftsPerDay");
                            while (!reader.Name.Equals("MultipleShiftsPerDay"))
                            {
                                // Any child element, known or not, clears contract.Enabled.
                                // GetOrCreateContractGroup then sets IsEnabled false on every
                                // model built with this contract.
                                contract.Enabled = false;
                                if (reader.Name.Equals("MinRestTime"))
                                {
                                    // Same attribute rules as the top-level <MinRestTime>, except
                                    // that weight and label are not read. The rule goes to
                                    // Exclusions, which becomes the table passed to
                                    // ComputeCompatibility.
                                    string shiftAttribute = reader.GetAttribute("shift");
                                    string shiftGroupAttribute = reader.GetAttribute("shiftGroup");
                                    ShiftType shift = null;
                                    List<ShiftType> shifts = null;
                                    bool valid = true;
                                    if (shiftAttribute != null)
                                    {
                                        List<string> ids = RosterParser.SplitList(shiftAttribute);
                                        if (ids.Count == 1)
                                        {
                                            ShiftType found = roster.FindShiftType(ids[0]);
                                            if (found == null)
                                            {
                                                Logger.Log("Warning: ShiftType '" + shiftAttribute + "' in constraint MinRestTime (MultipleShiftsPerDay) is not defined (" + RosterParser.DescribePosition(reader) + ").");
                                                valid = false;
                                            }
                                            else
                                            {
                                                shift = found;
                                            }
                                        }
                                        else if (ids.Count > 1)
                                        {
                                            shifts = RosterParser.ResolveShiftTypes(ids, roster, reader);
                                            if (shifts == null)
                                            {
                                                Logger.Log("Warning: '" + shiftAttribute + "' is not a valid list of shift type IDs (" + RosterParser.DescribePosition(reader) + ").");
                                                valid = false;
                                            }
                                        }
                                    }
                                    if (shiftGroupAttribute != null)
                                    {
                                        shifts = RosterParser.ResolveShiftTypes(RosterParser.SplitList(shiftGroupAttribute), roster, reader);
                                        if (shifts == null)
                                        {
                                            Logger.Log("Warning: ShiftGroup '" + shiftGroupAttribute + "' in constraint MinRestTime (MultipleShiftsPerDay) is not valid (" + RosterParser.DescribePosition(reader) + ").");
                                            valid = false;
                                        }
                                    }
                                    double targetHours = double.Parse(reader.ReadElementContentAsString("MinRestTime", ""), RosterParser.Culture);
                                    if (valid)
                                    {
                                        ResourceAssignment item = new ResourceAssignment(null, null, shift, shifts, targetHours);
                                        contract.Exclusions.Add(item);
                                    }
                                }
                                else if (reader.Name.Equals("ValidGroup"))
                                {
                                    // A <ValidGroup> lists <Shift> children by ID. Their indices
                                    // become one DayCombinations entry, which the model receives
                                    // through AddGroup. One undefined shift drops the whole group,
                                    // and a group with fewer than two known shifts is ignored
                                    // without a warning.
                                    reader.ReadStartElement("ValidGroup");
                                    bool valid = true;
                                    List<int> shiftIds = new List<int>(8);
                                    while (!reader.Name.Equals("ValidGroup"))
                                    {
                                        // ReadElementContentAsString with a name throws if the
                                        // child is not a <Shift>, so any other child ends the
                                        // parse.
                                        string name = reader.ReadElementContentAsString("Shift", "");
                                        ShiftType shift = roster.FindShiftType(name);
                                        if (shift == null)
                                        {
                                            Logger.Log("Warning: Undefined ShiftType: '" + name + "' in ValidGroup (" + RosterParser.DescribePosition(reader) + ").");
                                            valid = false;
                                        }
                                        else
                                        {
                                            shiftIds.Add(shift.Index);
                                        }
                                    }
                                    reader.ReadEndElement();
                                    if (valid && shiftIds.Count > 1)
                                    {
                                        contract.DayCombinations.Add(shiftIds);
                                    }
                                }
                                else
                                {
                                    Logger.Log("Warning: Unknown element : <" + reader.Name + ">  (" + RosterParser.DescribePosition(reader) + ").");
                                    RosterParser.SkipElement(reader);
                                }
                            }
                            reader.ReadEndElement();
                        }
                    }
                    else if (reader.Name.Equals("MinTot"))
                    {
                        // MinTot and MaxTot count matching days over the region; MinSeq and MaxSeq
                        // build run patterns. The last argument selects between the two in
                        // ParseTotalConstraint.
                        RosterParser.ParseTotalConstraint(reader, roster, contract, RosterConstraint.OptimizationSense.Minimize, false);
                    }
                    else if (reader.Name.Equals("MaxTot"))
                    {
                        RosterParser.ParseTotalConstraint(reader, roster, contract, RosterConstraint.OptimizationSense.Maximize, false);
                    }
                    else if (reader.Name.Equals("MinSeq"))
                    {
                        RosterParser.ParseTotalConstraint(reader, roster, contract, RosterConstraint.OptimizationSense.Minimize, true);
                    }
                    else if (reader.Name.Equals("MaxSeq"))
                    {
                        RosterParser.ParseTotalConstraint(reader, roster, contract, RosterConstraint.OptimizationSense.Maximize, true);
                    }
                    else if (reader.Name.Equals("MinWeekends"))
                    {
                        // MinWeekends and MaxWeekends build weekly window patterns in
                        // ParseSequenceConstraint.
                        RosterParser.ParseSequenceConstraint(reader, roster, contract, RosterConstraint.OptimizationSense.Minimize);
                    }
                    else if (reader.Name.Equals("MaxWeekends"))
                    {
                        RosterParser.ParseSequenceConstraint(reader, roster, contract, RosterConstraint.OptimizationSense.Maximize);
                    }
                    else if (reader.Name.Equals("ValidShifts"))
                    {
                        // Only the shift attribute matters; the element is consumed and any
                        // content skipped. Each comma entry is tried as a shift type, then a shift
                        // group, then a shift block, whose per-day shifts are all added. Only the
                        // block path checks for repeats, so naming E and a group holding E lists E
                        // twice.
                        string shiftAttribute = reader.GetAttribute("shift");
                        if (reader.IsEmptyElement)
                        {
                            reader.Read();
                        }
                        else
                        {
                            // ReadStartElement followed by ReadEndElement consumes an element that
                            // holds nothing but whitespace or comments; text content would make
                            // ReadEndElement throw.
                            reader.ReadStartElement();
                            reader.ReadEndElement();
                        }
                        // HasErrors is the flag GetOrCreateContractGroup reads to know a
                        // <ValidShifts> filter exists. It is set even when no shift attribute is
                        // present.
                        contract.HasErrors = true;
                        if (shiftAttribute != null)
                        {
                            foreach (string shiftId in RosterParser.SplitList(shiftAttribute))
                            {
                                ShiftType shift = roster.FindShiftType(shiftId);
                                if (shift != null)
                                {
                                    contract.ShiftTypes.Add(shift);
                                }
                                else
                                {
                                    ShiftGroup group = roster.FindShiftGroup(shiftId);
                                    if (group != null)
                                    {
                                        contract.ShiftTypes.AddRange(group.ShiftTypes);
                                    }
                                    else
                                    {
                                        ShiftBlock block = roster.FindShiftBlock(shiftId);
                                        if (block != null)
                                        {
                                            for (int i = 0; i < block.ShiftsByDay.Length; i++)
                                            {
                                                foreach (ShiftType blockShift in block.ShiftsByDay[i])
                                                {
                                                    // Block days with no shift hold a null entry (see
                                                    // ParseShiftBlock), hence the null check.
                                                    if (blockShift != null && !contract.ShiftTypes.Contains(blockShift))
                                                    {
                                                        contract.ShiftTypes.Add(blockShift);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Logger.Log("Warning: '" + shiftId + "' is not a defined Shift, ShiftGroup or ShiftBlock ID (" + RosterParser.DescribePosition(reader) + ").");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (reader.Name.Equals("NonValidShifts"))
                    {
                        // Mirror of <ValidShifts> that fills AllowedShiftTypes and sets
                        // IsComplete; GetOrCreateContractGroup merges these as the non-valid list.
                        string shiftAttribute = reader.GetAttribute("shift");
                        if (reader.IsEmptyElement)
                        {
                            reader.Read();
                        }
                        else
                        {
                            reader.ReadStartElement();
                            reader.ReadEndElement();
                        }
                        contract.IsComplete = true;
                        if (shiftAttribute != null)
                        {
                            foreach (string shiftId in RosterParser.SplitList(shiftAttribute))
                            {
                                ShiftType shift = roster.FindShiftType(shiftId);
                                if (shift != null)
                                {
                                    contract.AllowedShiftTypes.Add(shift);
                                }
                                else
                                {
                                    ShiftGroup group = roster.FindShiftGroup(shiftId);
                                    if (group != null)
                                    {
                                        contract.AllowedShiftTypes.AddRange(group.ShiftTypes);
                                    }
                                    else
                                    {
                                        ShiftBlock block = roster.FindShiftBlock(shiftId);
                                        if (block != null)
                                        {
                                            for (int j = 0; j < block.ShiftsByDay.Length; j++)
                                            {
                                                foreach (ShiftType blockShift in block.ShiftsByDay[j])
                                                {
                                                    if (blockShift != null && !contract.AllowedShiftTypes.Contains(blockShift))
                                                    {
                                                        contract.AllowedShiftTypes.Add(blockShift);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Logger.Log("Warning: '" + shiftId + "' is not a defined Shift, ShiftGroup or ShiftBlock ID (" + RosterParser.DescribePosition(reader) + ").");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Logger.Log("Warning: Unknown element : <" + reader.Name + ">  (" + RosterParser.DescribePosition(reader) + ").");
                        RosterParser.SkipElement(reader);
                    }
                }
                // Consumes </Contract>, leaving the reader on the next <Contract> or on
                // </Contracts>.
                reader.ReadEndElement();
            }
            return contract;
        }

        /// <summary>
        /// Maps every shift type index to the rest rule that applies to it. Precedence comes from
        /// pass order: a rule with neither shift nor list fills every slot, then list rules
        /// overwrite their members, then single-shift rules overwrite their own slot. Within one
        /// pass a later rule wins. Example: rules A (no shift), B (E, L) and C (L) give E→B, L→C
        /// and A everywhere else.
        /// </summary>
        private ResourceAssignment[] BuildRestTable(Calendar roster, List<ResourceAssignment> rules)
        {
            // One slot per index returned by roster.ShiftTypeCount(). Slots no rule reaches stay null.
            ResourceAssignment[] table = new ResourceAssignment[roster.ShiftTypeCount()];
            foreach (ResourceAssignment rule in rules)
            {
                if (rule.Alternatives == null && rule.Primary == null)
                {
                    for (int i = 0; i < table.Length; i++)
                    {
                        table[i] = rule;
                    }
                    // Only the first rule without shifts fills the table; later rules of that kind
                    // are ignored.
                    break;
                }
            }
            foreach (ResourceAssignment rule in rules)
            {
                if (rule.Alternatives != null)
                {
                    foreach (ShiftType shift in rule.Alternatives)
                    {
                        table[shift.Index] = rule;
                    }
                }
            }
            foreach (ResourceAssignment rule in rules)
            {
                if (rule.Primary != null)
                {
                    table[rule.Primary.Index] = rule;
                }
            }
            return table;
        }

        /// <summary>
        /// Reads each cover element inside &lt;CoverRequirements&gt;, whatever its name, and stops
        /// on the &lt;/CoverRequirements&gt; tag left for the caller. The first child fixes the
        /// day: a &lt;Date&gt;, an integer day index, or a weekday name. Each following child is a
        /// &lt;Cover&gt; that ParseCover reads into two DayRule objects, one for shift and
        /// time-period lines and one for shift-block lines. Covers for days outside the period are
        /// still read so the reader stays in step, but both rules are then discarded.
        /// </summary>
        private void ParseCoverRequirements(XmlReader reader, Calendar roster)
        {
            while (!reader.Name.Equals("CoverRequirements"))
            {
                string elementName = reader.Name;
                if (WarnObsolete)
                {
                    if (elementName.Equals("DayOfWeekCover"))
                    {
                        Logger.Log("Warning: <DayOfWeekCover> element in <SchedulingPeriod> is obsolete. Use <CoverReq> instead.");
                    }
                    else if (elementName.Equals("DateSpecificCover"))
                    {
                        Logger.Log("Warning: <DateSpecificCover> element in <SchedulingPeriod> is obsolete. Use <CoverReq> instead.");
                    }
                }
                // Steps into the cover element; the reader is now on its day child.
                reader.ReadStartElement();
                bool byWeekday = false;
                bool byDate = false;
                bool inRange = true;
                int day = 0;
                DayOfWeek weekday = DayOfWeek.Monday;
                // Only a first child named <Date> is read as a date. Any other name is read for
                // its text, which is then tried as a day index and then as a weekday.
                if (reader.Name.Equals("Date"))
                {
                    byDate = true;
                }
                string dayText = reader.ReadElementContentAsString();
                if (byDate)
                {
                    DateTime date = DateTime.Parse(dayText, RosterParser.Culture);
                    if (roster.IsDateInRange(date))
                    {
                        day = roster.GetDayIndex(date);
                    }
                    else
                    {
                        Logger.Log("Warning: Date Specific Cover for date : " + dayText + " is not in scheduling period range (" + RosterParser.DescribePosition(reader) + ").");
                        inRange = false;
                    }
                }
                else if (int.TryParse(dayText, NumberStyles.Integer, RosterParser.Culture, out day))
                {
                    // An integer is a day index and must pass roster.IsValidDay. Text that is not
                    // an integer falls to the weekday branch, so "3" means day 3 and "Friday"
                    // means a weekly cover.
                    if (!roster.IsValidDay(day))
                    {
                        Logger.Log("Warning: Cover for day : " + day.ToString() + " not in scheduling period range (" + RosterParser.DescribePosition(reader) + ").");
                        inRange = false;
                    }
                }
                else
                {
                    byWeekday = true;
                    // Weekday names match without regard to case. Anything else is logged and the
                    // cover is read but dropped.
                    if (dayText.Equals("Monday", StringComparison.OrdinalIgnoreCase))
                    {
                        weekday = DayOfWeek.Monday;
                    }
                    else if (dayText.Equals("Tuesday", StringComparison.OrdinalIgnoreCase))
                    {
                        weekday = DayOfWeek.Tuesday;
                    }
                    else if (dayText.Equals("Wednesday", StringComparison.OrdinalIgnoreCase))
                    {
                        weekday = DayOfWeek.Wednesday;
                    }
                    else if (dayText.Equals("Thursday", StringComparison.OrdinalIgnoreCase))
                    {
                        weekday = DayOfWeek.Thursday;
                    }
                    else if (dayText.Equals("Friday", StringComparison.OrdinalIgnoreCase))
                    {
                        weekday = DayOfWeek.Friday;
                    }
                    else if (dayText.Equals("Saturday", StringComparison.OrdinalIgnoreCase))
                    {
                        weekday = DayOfWeek.Saturday;
                    }
                    else if (dayText.Equals("Sunday", StringComparison.OrdinalIgnoreCase))
                    {
                        weekday = DayOfWeek.Sunday;
                    }
                    else
                    {
                        Logger.Log("Warning: Unknown DayOfWeek: " + dayText + " in cover specification (" + RosterParser.DescribePosition(reader) + ").");
                        weekday = DayOfWeek.Monday;
                        inRange = false;
                    }
                }
                // The date and index forms build each DayRule from the day index, the weekday form
                // from the DayOfWeek. Otherwise the two branches read and store cover the same
                // way.
                if (!byWeekday)
                {
                    DayRule cover = new DayRule(day);
                    DayRule blockCover = new DayRule(day);
                    // ParseCover consumes one <Cover> per call until the end tag of the enclosing
                    // element, whose name was saved in elementName because the reader has since
                    // moved on.
                    while (!reader.Name.Equals(elementName))
                    {
                        this.ParseCover(reader, cover.Entries, blockCover.Entries, roster);
                    }
                    if (inRange)
                    {
                        // Both rules are stored even when empty: roster.Cover gets the shift
                        // cover, and shiftBlockCover gets the block cover for roster.Complete.
                        roster.Cover.AddRequest(cover);
                        this.shiftBlockCover.Add(blockCover);
                    }
                }
                else
                {
                    DayRule cover = new DayRule(weekday);
                    DayRule blockCover = new DayRule(weekday);
                    while (!reader.Name.Equals(elementName))
                    {
                        this.ParseCover(reader, cover.Entries, blockCover.Entries, roster);
                    }
                    if (inRange)
                    {
                        roster.Cover.AddRequest(cover);
                        this.shiftBlockCover.Add(blockCover);
                    }
                }
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Reads one &lt;Cover&gt; and appends RequirementLine objects to shiftCover or, for a
        /// &lt;ShiftBlock&gt; target, to blockCover. Child elements set the target and its kind,
        /// the skill and its coupling, and any number of Min, Max or Preferred limits. After the
        /// element is consumed, the target and skill IDs are checked and normalised, and one line
        /// is made per limit. A failed check logs a warning and adds nothing. An empty
        /// &lt;Cover/&gt; is skipped.
        /// </summary>
        private void ParseCover(XmlReader reader, List<RequirementLine> shiftCover, List<RequirementLine> blockCover, Calendar roster)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            string shiftId = "";
            TimeWindow period = null;
            string skillId = null;
            Objective.Scope scope = Objective.Scope.Global;
            Objective.Coupling coupling = Objective.Coupling.Independent;
            Objective.ArgumentSource source = Objective.ArgumentSource.None;
            string label = null;
            string coverResource = null;
            List<CoverSpec> specs = new List<CoverSpec>();
            bool hasTarget = false;
            bool isShiftBlock = false;
            reader.ReadStartElement("Cover");
            while (!reader.Name.Equals("Cover"))
            {
                // The target element sets scope: <Shift> Global, <ShiftGroup> Personal,
                // <TimePeriod> Daily. When several targets appear, the last one read decides
                // shiftId, and scope keeps the value set last.
                if (reader.Name.Equals("Shift"))
                {
                    scope = Objective.Scope.Global;
                    shiftId = reader.ReadElementContentAsString();
                    hasTarget = true;
                }
                else if (reader.Name.Equals("ShiftGroup"))
                {
                    scope = Objective.Scope.Personal;
                    shiftId = reader.ReadElementContentAsString();
                    hasTarget = true;
                }
                else if (reader.Name.Equals("ShiftBlock"))
                {
                    // A <ShiftBlock> target leaves scope unchanged; isShiftBlock alone routes the
                    // lines to blockCover and selects the block lookup below.
                    isShiftBlock = true;
                    shiftId = reader.ReadElementContentAsString();
                    hasTarget = true;
                }
                else if (reader.Name.Equals("TimePeriod"))
                {
                    // TimePeriod attributes are saved before ParseTimePeriod consumes the element.
                    // allowSplit sets the period's IsEnabled. A shift attribute makes the argument
                    // a single shift and shiftGroup a group; with neither, the period stands alone
                    // with source None.
                    string allowSplitAttribute = reader.GetAttribute("allowSplit");
                    string shiftAttribute = reader.GetAttribute("shift");
                    string shiftGroupAttribute = reader.GetAttribute("shiftGroup");
                    scope = Objective.Scope.Daily;
                    period = RosterParser.ParseTimePeriod(reader, roster);
                    if (allowSplitAttribute != null)
                    {
                        period.IsEnabled = XmlConvert.ToBoolean(allowSplitAttribute);
                    }
                    if (shiftAttribute != null)
                    {
                        shiftId = shiftAttribute;
                        source = Objective.ArgumentSource.Variable;
                    }
                    else if (shiftGroupAttribute != null)
                    {
                        shiftId = shiftGroupAttribute;
                        source = Objective.ArgumentSource.VariableList;
                    }
                    hasTarget = true;
                }
                else if (reader.Name.Equals("Min"))
                {
                    // Min and Max each give one limit. Several may appear, and each becomes its
                    // own line.
                    CoverSpec minimum = this.ParseCoverSpec(reader);
                    minimum.Direction = Objective.Sense.Minimum;
                    specs.Add(minimum);
                }
                else if (reader.Name.Equals("Max"))
                {
                    CoverSpec maximum = this.ParseCoverSpec(reader);
                    maximum.Direction = Objective.Sense.Maximum;
                    specs.Add(maximum);
                }
                else if (reader.Name.Equals("Preferred"))
                {
                    if (WarnObsolete)
                    {
                        Logger.Log("Warning: <Preferred> element in <Cover> is obsolete (use <Min> and <Max> instead).");
                    }
                    // <Preferred> yields two limits with the same value and weighting, a Maximum
                    // and a Minimum, both marked IsPreferred. ApplyCoverWeights uses that mark to
                    // choose the preferred weights instead of the min and max ones.
                    CoverSpec preferredMaximum = this.ParseCoverSpec(reader);
                    preferredMaximum.IsPreferred = true;
                    preferredMaximum.Direction = Objective.Sense.Maximum;
                    specs.Add(preferredMaximum);
                    CoverSpec preferredMinimum = preferredMaximum.Copy();
                    preferredMinimum.IsPreferred = true;
                    preferredMinimum.Direction = Objective.Sense.Minimum;
                    specs.Add(preferredMinimum);
                }
                else if (reader.Name.Equals("Skill"))
                {
                    // <Skill> couples the skill as Shared and <SkillGroup> as Exclusive. Both
                    // store the raw text, which is split and checked further down.
                    coupling = Objective.Coupling.Shared;
                    skillId = reader.ReadElementContentAsString();
                }
                else if (reader.Name.Equals("SkillGroup"))
                {
                    coupling = Objective.Coupling.Exclusive;
                    skillId = reader.ReadElementContentAsString();
                }
                else if (reader.Name.Equals("Label"))
                {
                    label = reader.ReadElementContentAsString();
                }
                else if (reader.Name.Equals("CoverResource"))
                {
                    coverResource = reader.ReadElementContentAsString();
                }
                else
                {
                    Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                    break;
                }
            }
            reader.ReadEndElement();
            // A cover without a target adds nothing, and its limits are discarded.
            if (!hasTarget)
            {
                Logger.Log("Warning: Cover constraint has no Shift, ShiftGroup, TimePeriod or ShiftBlock (" + RosterParser.DescribePosition(reader) + ").");
                return;
            }
            if (isShiftBlock)
            {
                if (roster.FindShiftBlock(shiftId) == null)
                {
                    Logger.Log("Warning: Unknown ShiftBlock: " + shiftId + ". Unable to add cover constraint for this ShiftBlock (" + RosterParser.DescribePosition(reader) + ").");
                    return;
                }
            }
            else if (scope == Objective.Scope.Global || source == Objective.ArgumentSource.Variable || scope == Objective.Scope.Personal || source == Objective.ArgumentSource.VariableList)
            {
                // For shift and group targets, whether from elements or TimePeriod attributes, the
                // text is split: one ID must resolve, while a comma list becomes an ad-hoc group
                // from roster.GetShiftGroup. A TimePeriod without shift attributes and a
                // ShiftBlock target skip this block.
                List<string> ids = RosterParser.SplitList(shiftId);
                if (ids.Count == 0)
                {
                    Logger.Log("Warning: Unknown ShiftType or ShiftGroup: " + shiftId + ". Unable to add cover constraint for this ShiftType or ShiftGroup (" + RosterParser.DescribePosition(reader) + ").");
                    return;
                }
                if (ids.Count == 1)
                {
                    string id = ids[0];
                    // A single ID under <Shift> or in a TimePeriod shift attribute must be a
                    // defined shift type; a group ID is not accepted here.
                    if (scope == Objective.Scope.Global || source == Objective.ArgumentSource.Variable)
                    {
                        if (roster.FindShiftType(id) == null)
                        {
                            Logger.Log("Warning: Unknown ShiftType: " + id + ". Unable to add cover constraint for this ShiftType (" + RosterParser.DescribePosition(reader) + ").");
                            return;
                        }
                    }
                    else if (scope == Objective.Scope.Personal || source == Objective.ArgumentSource.VariableList)
                    {
                        // A single ID under <ShiftGroup> or in a shiftGroup attribute may also
                        // name a shift type. The target is then demoted to a single shift:
                        // Personal becomes Global and VariableList becomes Variable.
                        if (roster.FindShiftGroup(id) == null)
                        {
                            if (roster.FindShiftType(id) != null)
                            {
                                shiftId = id;
                                if (scope == Objective.Scope.Personal)
                                {
                                    scope = Objective.Scope.Global;
                                }
                                if (source == Objective.ArgumentSource.VariableList)
                                {
                                    source = Objective.ArgumentSource.Variable;
                                }
                            }
                            else
                            {
                                Logger.Log("Warning: Unknown ShiftType or ShiftGroup: " + id + ". Unable to add cover constraint for this ShiftType or ShiftGroup (" + RosterParser.DescribePosition(reader) + ").");
                                return;
                            }
                        }
                        else
                        {
                            shiftId = id;
                        }
                    }
                }
                else
                {
                    // Example: <Shift>E,L</Shift> becomes the group GetShiftGroup returns for [E,
                    // L], and the target is promoted from Global to Personal (or Variable to
                    // VariableList) so it is handled as a group.
                    ShiftGroup group = roster.GetShiftGroup(ids);
                    if (group != null)
                    {
                        shiftId = group.Id;
                        if (scope == Objective.Scope.Global)
                        {
                            scope = Objective.Scope.Personal;
                        }
                        if (source == Objective.ArgumentSource.Variable)
                        {
                            source = Objective.ArgumentSource.VariableList;
                        }
                    }
                    else
                    {
                        Logger.Log("Warning: Unknown shift group: '" + shiftId + "'. Unable to add cover constraint for this shift group (" + RosterParser.DescribePosition(reader) + ").");
                        return;
                    }
                }
            }
            // A <Skill> with a comma list becomes a skill group. A <SkillGroup> whose single ID is
            // not known to roster.FindSkillGroup is treated as a single skill.
            if (coupling == Objective.Coupling.Shared)
            {
                // Without <Skill> or <SkillGroup>, coupling stays Independent, skillId stays null
                // and neither branch runs. Under Shared, a single ID is only trimmed and not
                // looked up, so an unknown skill passes through to the line.
                List<string> skillIds = RosterParser.SplitList(skillId);
                if (skillIds.Count == 1)
                {
                    skillId = skillIds[0];
                }
                else if (skillIds.Count > 1)
                {
                    SkillGroup skillGroup = roster.GetSkillGroup(skillIds);
                    if (skillGroup != null)
                    {
                        skillId = skillGroup.GroupName;
                        coupling = Objective.Coupling.Exclusive;
                    }
                    else
                    {
                        Logger.Log("Warning: Unknown skill group: " + skillId + ". Unable to add cover constraint for this skill group (" + RosterParser.DescribePosition(reader) + ").");
                        return;
                    }
                }
            }
            else if (coupling == Objective.Coupling.Exclusive)
            {
                // A comma list under <SkillGroup> is handled exactly as under <Skill>, ending as
                // Exclusive on the group from roster.GetSkillGroup.
                List<string> skillIds = RosterParser.SplitList(skillId);
                if (skillIds.Count == 1)
                {
                    skillId = skillIds[0];
                    if (roster.FindSkillGroup(skillId) == null)
                    {
                        coupling = Objective.Coupling.Shared;
                    }
                }
                else if (skillIds.Count > 1)
                {
                    SkillGroup skillGroup = roster.GetSkillGroup(skillIds);
                    if (skillGroup != null)
                    {
                        skillId = skillGroup.GroupName;
                        coupling = Objective.Coupling.Exclusive;
                    }
                    else
                    {
                        Logger.Log("Warning: Unknown skill group: " + skillId + ". Unable to add cover constraint for this skill group (" + RosterParser.DescribePosition(reader) + ").");
                        return;
                    }
                }
            }
            // Each limit gives its own line. All lines share target, scope, skill, coupling,
            // period, label and cover resource, and differ in direction, threshold, preference,
            // activity, function and weight.
            foreach (CoverSpec spec in specs)
            {
                if (ELTERO.NRP.Core.Dbl.GE(spec.Limit, 0.0))
                {
                    // RangeBound receives the argument source, which stays None unless a
                    // TimePeriod shift or shiftGroup attribute set it.
                    RequirementLine line = new RequirementLine(shiftId, scope, skillId, coupling, period, spec.Direction);
                    line.Heading = label;
                    line.Note = coverResource;
                    line.Threshold = spec.Limit;
                    line.Inverted = spec.IsPreferred;
                    // Active is true only for limits given without a weight or function attribute,
                    // which marks them as the lines ApplyCoverWeights may change.
                    line.Active = spec.IsActive;
                    line.Strategy = spec.Function;
                    line.Amount = spec.Weight;
                    line.RangeBound = source;
                    if (isShiftBlock)
                    {
                        blockCover.Add(line);
                    }
                    else
                    {
                        shiftCover.Add(line);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a &lt;Min&gt;, &lt;Max&gt; or &lt;Preferred&gt; element: optional weight and
        /// function attributes, and numeric content that becomes the limit. Either attribute clears
        /// IsActive, so a limit with explicit weighting keeps it even when &lt;CoverWeights&gt; is
        /// present. A weight alone selects Linear. An unknown function value is only logged and
        /// leaves the earlier settings. With neither attribute the function stays Constraint with
        /// weight 0.
        /// </summary>
        private CoverSpec ParseCoverSpec(XmlReader reader)
        {
            CoverSpec spec = new CoverSpec();
            string weightAttribute = reader.GetAttribute("weight");
            if (weightAttribute != null)
            {
                spec.Weight = double.Parse(weightAttribute, RosterParser.Culture);
                spec.Function = Objective.FunctionKind.Linear;
                spec.IsActive = false;
            }
            string functionAttribute = reader.GetAttribute("function");
            if (functionAttribute != null)
            {
                if (functionAttribute.Equals("Constraint", StringComparison.OrdinalIgnoreCase))
                {
                    spec.Function = Objective.FunctionKind.Constraint;
                    spec.IsActive = false;
                }
                else if (functionAttribute.Equals("Linear", StringComparison.OrdinalIgnoreCase))
                {
                    spec.Function = Objective.FunctionKind.Linear;
                    spec.IsActive = false;
                }
                else if (functionAttribute.Equals("Quadratic", StringComparison.OrdinalIgnoreCase))
                {
                    spec.Function = Objective.FunctionKind.Quadratic;
                    spec.IsActive = false;
                }
                else
                {
                    Logger.Log("Warning: Unknown function attribute '" + functionAttribute + "' (" + RosterParser.DescribePosition(reader) + ").");
                }
            }
            // Reading the content also consumes the element, which is why the attributes were read
            // first.
            spec.Limit = double.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
            return spec;
        }

        /// <summary>
        /// Reads the four weighting children in any order, each with an optional function attribute
        /// and a numeric weight; unknown children are skipped. A case not present keeps the
        /// Constraint function and 0 weight of CoverWeightSettings. The caller consumes the start
        /// and end tags.
        /// </summary>
        private CoverWeightSettings ParseCoverWeights(XmlReader reader)
        {
            CoverWeightSettings settings = new CoverWeightSettings();
            while (!reader.Name.Equals("CoverWeights"))
            {
                if (reader.Name.Equals("PrefOverStaffing"))
                {
                    // The function attribute is read before the content, since reading the content
                    // moves the reader past the element.
                    settings.PrefOverFunction = this.ParseFunctionKind(reader.GetAttribute("function"), reader);
                    settings.PrefOverWeight = double.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                }
                else if (reader.Name.Equals("PrefUnderStaffing"))
                {
                    settings.PrefUnderFunction = this.ParseFunctionKind(reader.GetAttribute("function"), reader);
                    settings.PrefUnderWeight = double.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                }
                else if (reader.Name.Equals("MaxOverStaffing"))
                {
                    settings.MaxOverFunction = this.ParseFunctionKind(reader.GetAttribute("function"), reader);
                    settings.MaxOverWeight = double.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                }
                else if (reader.Name.Equals("MinUnderStaffing"))
                {
                    settings.MinUnderFunction = this.ParseFunctionKind(reader.GetAttribute("function"), reader);
                    settings.MinUnderWeight = double.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                }
                else
                {
                    Logger.Log("Warning: Unknown element <" + reader.Name + "> in <CoverWeights> (" + RosterParser.DescribePosition(reader) + ").");
                    RosterParser.SkipElement(reader);
                }
            }
            return settings;
        }

        /// <summary>
        /// Matches Linear, Quadratic or Constraint without regard to case. A missing attribute and
        /// an unknown value both give Linear, the latter after a warning. Unlike
        /// ParseConstraintKind, it has no Constant option.
        /// </summary>
        private Objective.FunctionKind ParseFunctionKind(string function, XmlReader reader)
        {
            if (function != null)
            {
                if (function.Equals("Linear", StringComparison.OrdinalIgnoreCase))
                {
                    return Objective.FunctionKind.Linear;
                }
                if (function.Equals("Quadratic", StringComparison.OrdinalIgnoreCase))
                {
                    return Objective.FunctionKind.Quadratic;
                }
                if (function.Equals("Constraint", StringComparison.OrdinalIgnoreCase))
                {
                    return Objective.FunctionKind.Constraint;
                }
                Logger.Log("Warning: Unknown function attribute '" + function + "' (" + RosterParser.DescribePosition(reader) + ").");
            }
            return Objective.FunctionKind.Linear;
        }

        /// <summary>
        /// Gives every active cover line in roster.Cover the function and weight from the
        /// &lt;CoverWeights&gt; section. Preferred lines take the PrefUnder or PrefOver pair
        /// depending on whether they are Minimum lines; the others take MinUnder or MaxOver in the
        /// same way. Lines with their own weight or function were parsed as inactive and are left
        /// alone. It walks roster.Cover.Requests only, before roster.Complete receives the
        /// shift-block cover.
        /// </summary>
        private void ApplyCoverWeights(Calendar roster)
        {
            if (this.coverWeights == null)
            {
                return;
            }
            foreach (DayRule day in roster.Cover.Requests)
            {
                foreach (RequirementLine line in day.Entries)
                {
                    if (line.Active)
                    {
                        if (line.Inverted)
                        {
                            if (line.Classification == Objective.Sense.Minimum)
                            {
                                line.Strategy = this.coverWeights.PrefUnderFunction;
                                line.Amount = this.coverWeights.PrefUnderWeight;
                            }
                            else
                            {
                                line.Strategy = this.coverWeights.PrefOverFunction;
                                line.Amount = this.coverWeights.PrefOverWeight;
                            }
                        }
                        else if (line.Classification == Objective.Sense.Minimum)
                        {
                            line.Strategy = this.coverWeights.MinUnderFunction;
                            line.Amount = this.coverWeights.MinUnderWeight;
                        }
                        else
                        {
                            line.Strategy = this.coverWeights.MaxOverFunction;
                            line.Amount = this.coverWeights.MaxOverWeight;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads one &lt;Conditional&gt; with optional Label, If, Then and Weight children. Without
        /// &lt;Weight&gt; the rule is hard; a weight makes it soft. If and Then are passed as raw
        /// text, null when absent, and the rule is added in every case.
        /// </summary>
        private static void ParseConditional(XmlReader reader, EmployeeData contract)
        {
            double weight = 0.0;
            bool isHard = true;
            string label = "";
            string condition = null;
            string consequence = null;
            reader.ReadStartElement("Conditional");
            while (!reader.Name.Equals("Conditional"))
            {
                if (reader.Name.Equals("Label"))
                {
                    label = reader.ReadElementContentAsString();
                }
                else if (reader.Name.Equals("If"))
                {
                    condition = reader.ReadElementContentAsString();
                }
                else if (reader.Name.Equals("Then"))
                {
                    consequence = reader.ReadElementContentAsString();
                }
                else if (reader.Name.Equals("Weight"))
                {
                    weight = double.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                    isHard = false;
                }
                else
                {
                    Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                    break;
                }
            }
            reader.ReadEndElement();
            contract.AddPairingRule(condition, consequence, isHard, weight, label);
        }

        /// <summary>
        /// Reads one &lt;TimeUnits&gt; element into a Min and a Max ResourceLimit, returned at
        /// indices 0 and 1, either possibly null. Both share the region, resource name and index,
        /// and optional shift group filter, which are applied only after the whole element is read,
        /// so child order does not matter. An out-of-range region, a reversed region, or a resource
        /// unknown to roster.GetResourceIndex drops both by returning null. An empty element gives
        /// an array of two nulls.
        /// </summary>
        private static ResourceLimit[] ParseTimeUnitsLimits(XmlReader reader, Calendar roster)
        {
            int regionStart = 0;
            int regionEnd = roster.DayCount - 1;
            ResourceLimit minimum = null;
            ResourceLimit maximum = null;
            ResourceLimit[] result = new ResourceLimit[2];
            ShiftGroup group = null;
            bool outOfRange = false;
            // The resource defaults to the time units that ParseShiftType gives every shift. A
            // <Resource> child names another resource registered through a shift's <Resources>.
            string resource = TimeUnitsElementName;
            ResourceLimit.ShiftFilterMode filterMode = ResourceLimit.ShiftFilterMode.AllShifts;
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return result;
            }
            // ReadStartElement with a name requires each child of <Workload> to be a <TimeUnits>
            // element; anything else throws.
            reader.ReadStartElement(TimeUnitsElementName);
            while (!reader.Name.Equals(TimeUnitsElementName))
            {
                if (reader.Name.Equals("Min"))
                {
                    minimum = RosterParser.ParseResourceLimit(reader, roster);
                    minimum.Comparison = RosterConstraint.OptimizationSense.Minimize;
                }
                else if (reader.Name.Equals("Max"))
                {
                    maximum = RosterParser.ParseResourceLimit(reader, roster);
                    maximum.Comparison = RosterConstraint.OptimizationSense.Maximize;
                }
                else if (reader.Name.Equals("RegionStart"))
                {
                    // An index must lie in 0..DayCount−1, while the date forms rely on
                    // roster.IsDateInRange. A bad value is logged and marks the whole element as
                    // out of range, but reading continues so the reader stays in step.
                    int day = int.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                    if (day >= 0 && day < roster.DayCount)
                    {
                        regionStart = day;
                    }
                    else
                    {
                        Logger.Log("Warning: TimeUnits->RegionStart '" + day.ToString() + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                        outOfRange = true;
                    }
                }
                else if (reader.Name.Equals("RegionStartDate"))
                {
                    DateTime date = DateTime.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                    if (roster.IsDateInRange(date))
                    {
                        regionStart = roster.GetDayIndex(date);
                    }
                    else
                    {
                        Logger.Log("Warning: TimeUnits->RegionStartDate '" + date.ToString(RosterParser.DateFormat, RosterParser.Culture) + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                        outOfRange = true;
                    }
                }
                else if (reader.Name.Equals("RegionEnd"))
                {
                    int day = int.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                    if (day >= 0 && day < roster.DayCount)
                    {
                        regionEnd = day;
                    }
                    else
                    {
                        Logger.Log("Warning: TimeUnits->RegionEnd '" + day.ToString() + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                        outOfRange = true;
                    }
                }
                else if (reader.Name.Equals("RegionEndDate"))
                {
                    DateTime date = DateTime.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                    if (roster.IsDateInRange(date))
                    {
                        regionEnd = roster.GetDayIndex(date);
                    }
                    else
                    {
                        Logger.Log("Warning: TimeUnits->RegionEndDate '" + date.ToString(RosterParser.DateFormat, RosterParser.Culture) + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                        outOfRange = true;
                    }
                }
                else if (reader.Name.Equals("ShiftGroup"))
                {
                    // The group comes from ResolveShiftGroup, so a single shift type or a comma
                    // list also works. An unresolved value leaves filterMode at AllShifts, so the
                    // limit then applies to every shift rather than being dropped.
                    group = RosterParser.ResolveShiftGroup(reader.ReadElementContentAsString(), roster, reader);
                    if (group != null)
                    {
                        filterMode = ResourceLimit.ShiftFilterMode.ShiftFiltered;
                    }
                }
                else if (reader.Name.Equals("Resource"))
                {
                    resource = reader.ReadElementContentAsString();
                }
                else
                {
                    Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                    break;
                }
            }
            reader.ReadEndElement();
            if (outOfRange)
            {
                return null;
            }
            // Example: RegionStart 10 and RegionEnd 3 give a warning and no limits. Equal values
            // give a one-day region.
            if (regionEnd < regionStart)
            {
                Logger.Log("Warning: Workload end region '" + regionEnd.ToString() + "' is before start region '" + regionStart.ToString() + "' (" + RosterParser.DescribePosition(reader) + ").");
                return null;
            }
            int resourceId = roster.GetResourceIndex(resource);
            if (resourceId < 0)
            {
                Logger.Log("Warning: Workload resource '" + resource + "' is not defined in any shift types (" + RosterParser.DescribePosition(reader) + ").");
                return null;
            }
            if (minimum != null)
            {
                minimum.FilterMode = filterMode;
                minimum.FromDay = regionStart;
                minimum.ToDay = regionEnd;
                minimum.ResourceName = resource;
                minimum.ResourceId = resourceId;
                if (group != null)
                {
                    minimum.SetShiftFilter(group);
                }
                result[0] = minimum;
            }
            if (maximum != null)
            {
                maximum.FilterMode = filterMode;
                maximum.FromDay = regionStart;
                maximum.ToDay = regionEnd;
                maximum.ResourceName = resource;
                maximum.ResourceId = resourceId;
                if (group != null)
                {
                    maximum.SetShiftFilter(group);
                }
                result[1] = maximum;
            }
            return result;
        }

        /// <summary>
        /// Defaults are weight 10000, kind Constraint, threshold 0 and the whole period. A &lt;Weight&gt;
        /// without a function switches to kind Linear, and a &lt;Var&gt; switches to kind ConditionalVar.
        /// </summary>
        private static ResourceLimit ParseResourceLimit(XmlReader reader, Calendar roster)
        {
            var limit = new ResourceLimit(0, roster.DayCount - 1);
            // The start tag is consumed without a name check, so the element may be <Min> or
            // <Max>. The loop runs until the reader reaches either end tag.
            reader.ReadStartElement();
            limit.Weight = 10000.0;
            limit.Kind = RosterConstraint.ConstraintKind.Constraint;
            limit.Threshold = 0.0;
            limit.VariableId = null;
            while (!reader.Name.Equals("Max") && !reader.Name.Equals("Min"))
            {
                if (reader.Name.Equals("Count"))
                {
                    limit.Threshold = double.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                }
                else if (reader.Name.Equals("Weight"))
                {
                    // An unknown function value is logged and leaves the kind as it was before
                    // this <Weight>.
                    string functionAttribute = reader.GetAttribute("function");
                    if (functionAttribute != null)
                    {
                        if (functionAttribute.Equals("Linear", StringComparison.OrdinalIgnoreCase))
                        {
                            limit.Kind = RosterConstraint.ConstraintKind.Linear;
                        }
                        else if (functionAttribute.Equals("Quadratic", StringComparison.OrdinalIgnoreCase))
                        {
                            limit.Kind = RosterConstraint.ConstraintKind.Quadratic;
                        }
                        else if (functionAttribute.Equals("Constant", StringComparison.OrdinalIgnoreCase))
                        {
                            limit.Kind = RosterConstraint.ConstraintKind.Constant;
                        }
                        else if (functionAttribute.Equals("Constraint", StringComparison.OrdinalIgnoreCase))
                        {
                            limit.Kind = RosterConstraint.ConstraintKind.Constraint;
                        }
                        else
                        {
                            Logger.Log("Warning: Unknown function attribute '" + functionAttribute + "' (" + RosterParser.DescribePosition(reader) + ").");
                        }
                    }
                    else
                    {
                        limit.Kind = RosterConstraint.ConstraintKind.Linear;
                    }
                    limit.Weight = double.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                }
                else if (reader.Name.Equals("Label"))
                {
                    limit.Label = reader.ReadElementContentAsString();
                }
                else if (reader.Name.Equals("Var"))
                {
                    // <Var> sets ConditionalVar whatever came before, but a later <Weight>
                    // replaces that kind again, so child order decides the final kind.
                    limit.VariableId = reader.ReadElementContentAsString();
                    limit.Kind = RosterConstraint.ConstraintKind.ConditionalVar;
                }
                else
                {
                    Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                    break;
                }
            }
            reader.ReadEndElement();
            return limit;
        }

        /// <summary>
        /// ParseEmployee consumes exactly one &lt;Employee&gt; per call, so the loop ends on
        /// &lt;/Employees&gt;.
        /// </summary>
        private void ParseEmployees(XmlReader reader, Calendar roster, bool warnObsolete)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("Employees");
            while (!reader.Name.Equals("Employees"))
            {
                this.ParseEmployee(reader, roster, warnObsolete);
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Reads one &lt;Employee&gt; and, unless &lt;InRoster&gt; is false, adds an Employee with
        /// the shared model for its contracts, its skills and its cover resources. Name defaults to
        /// the ID. All children are read before anything is built, so their order does not matter.
        /// An employee with InRoster false is still read in full, keeping the reader in step, and
        /// is then dropped.
        /// </summary>
        private void ParseEmployee(XmlReader reader, Calendar roster, bool warnObsolete)
        {
            string id = reader.GetAttribute("ID");
            bool inRoster = true;
            string name = id;
            List<string> skills = new List<string>();
            List<CoverResource> coverResources = new List<CoverResource>();
            List<string> contractIds = new List<string>();
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                reader.ReadStartElement("Employee");
                while (!reader.Name.Equals("Employee"))
                {
                    if (reader.Name.Equals("Name"))
                    {
                        name = reader.ReadElementContentAsString();
                    }
                    else if (reader.Name.Equals("InRoster"))
                    {
                        if (warnObsolete)
                        {
                            Logger.Log("Warning: <InRoster> element in <Employee> is obsolete.");
                        }
                        inRoster = reader.ReadElementContentAsBoolean();
                    }
                    else if (reader.Name.Equals("ContractID"))
                    {
                        // Each contract ID is kept once and only if it is defined, which works
                        // because contracts are parsed earlier. Repeats and unknown IDs are logged
                        // and left out of the list passed to GetOrCreateContractGroup.
                        string contractId = reader.ReadElementContentAsString();
                        if (!contractIds.Contains(contractId))
                        {
                            if (this.FindContract(contractId) == null)
                            {
                                Logger.Log("Warning: ContractID '" + contractId + "' (for employee " + id + ") is not defined (" + RosterParser.DescribePosition(reader) + ").");
                            }
                            else
                            {
                                contractIds.Add(contractId);
                            }
                        }
                        else
                        {
                            Logger.Log("Warning: ContractID '" + contractId + "' is defined more than once for employee " + id + " (" + RosterParser.DescribePosition(reader) + ").");
                        }
                    }
                    else if (reader.Name.Equals("Skills"))
                    {
                        if (reader.IsEmptyElement)
                        {
                            reader.Read();
                        }
                        else
                        {
                            reader.ReadStartElement("Skills");
                            while (!reader.Name.Equals("Skills"))
                            {
                                // Each child must be a <Skill>, as the named read throws on any
                                // other element. Skill IDs are stored as written and checked
                                // against the roster below.
                                skills.Add(reader.ReadElementContentAsString("Skill", ""));
                            }
                            reader.ReadEndElement();
                        }
                    }
                    else if (reader.Name.Equals("CoverResources"))
                    {
                        if (reader.IsEmptyElement)
                        {
                            reader.Read();
                        }
                        else
                        {
                            reader.ReadStartElement("CoverResources");
                            while (!reader.Name.Equals("CoverResources"))
                            {
                                // A <CoverResource> carries its ID as an attribute and holds
                                // <Shift> children, each with an ID attribute and a numeric weight
                                // as content. Empty <Shift/> children are skipped, unknown shift
                                // IDs are logged, and a resource with no weights left is dropped.
                                CoverResource resource = new CoverResource(reader.GetAttribute("ID"));
                                if (reader.IsEmptyElement)
                                {
                                    reader.Read();
                                }
                                else
                                {
                                    reader.ReadStartElement("CoverResource");
                                    while (!reader.Name.Equals("CoverResource"))
                                    {
                                        // The ID is read before the content because reading the
                                        // content moves the reader past the element.
                                        string shiftId = reader.GetAttribute("ID");
                                        if (reader.IsEmptyElement)
                                        {
                                            reader.Read();
                                        }
                                        else
                                        {
                                            // The named read throws if the child is not a <Shift>.
                                            // The value is parsed before the shift is looked up,
                                            // so a bad number ends the parse even for an unknown
                                            // shift.
                                            double value = double.Parse(reader.ReadElementContentAsString("Shift", ""), RosterParser.Culture);
                                            ShiftType shift = roster.FindShiftType(shiftId);
                                            if (shift == null)
                                            {
                                                Logger.Log("Warning: Shift '" + shiftId + "', in CoverResource not defined (" + RosterParser.DescribePosition(reader) + ").");
                                            }
                                            else
                                            {
                                                resource.AddWeight(shift, value);
                                            }
                                        }
                                    }
                                    reader.ReadEndElement();
                                }
                                if (resource.Weights.Count > 0)
                                {
                                    coverResources.Add(resource);
                                }
                            }
                            reader.ReadEndElement();
                        }
                    }
                    else
                    {
                        Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                        RosterParser.SkipElement(reader);
                    }
                }
                reader.ReadEndElement();
            }
            if (!inRoster)
            {
                return;
            }
            Employee employee = new Employee(id, roster);
            employee.Name = name;
            // Employees with the same contract set share one model, and Revision is raised once
            // for each employee that receives it.
            ScheduleModel group = this.GetOrCreateContractGroup(contractIds, roster);
            employee.Constraints = group;
            group.Revision++;
            foreach (string skill in skills)
            {
                // A skill the file never declared is created on the spot with its ID as its name,
                // so an employee's <Skills> needs no matching top-level definition.
                if (roster.FindSkill(skill) == null)
                {
                    roster.AddSkill(new Skill(skill, skill));
                }
                employee.AddSkill(skill);
            }
            foreach (CoverResource resource in coverResources)
            {
                // roster.AddCoverResource learns the resource ID only when the employee accepted
                // the resource.
                if (employee.AddCoverResource(resource))
                {
                    roster.AddCoverResource(resource.ResourceId);
                }
            }
            roster.AddEmployee(employee);
        }

        /// <summary>
        /// Wraps ParseRuleList: an empty &lt;Rules/&gt; is stepped over, and otherwise the start
        /// and end tags are consumed around it.
        /// </summary>
        internal static void ParseRulesSection(XmlReader reader, Calendar roster)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("Rules");
            RosterParser.ParseRuleList(reader, roster);
            reader.ReadEndElement();
        }

        /// <summary>
        /// Each &lt;Rule&gt; holds formula text and a penalty attribute, and both go through
        /// ExpressionParser.ParseFormula against the roster. The formula must yield a BoolNode and
        /// the penalty a NumberNode; failures are logged as errors and the rule is skipped. A label
        /// attribute, when present, replaces the Formula's description.
        /// </summary>
        private static void ParseRuleList(XmlReader reader, Calendar roster)
        {
            while (!reader.Name.Equals("Rules"))
            {
                if (reader.Name.Equals("Rule"))
                {
                    string penalty = reader.GetAttribute("penalty");
                    string label = reader.GetAttribute("label");
                    // Read boolean rule
                    string ruleText = reader.ReadElementContentAsString();
                    // The element is consumed before its text is parsed, so a rejected rule does
                    // not stall the loop.
                    RuleNode rule = ExpressionParser.ParseFormula(roster, ruleText);
                    if (rule == null)
                    {
                        Logger.Log("Error: Problem parsing : " + ruleText);
                    }
                    else if (!(rule is BoolNode))
                    {
                        Logger.Log("Error: Rule does not return a boolean value : " + ruleText);
                    }
                    else
                    {
                        RuleNode expression = ExpressionParser.ParseFormula(roster, penalty);
                        if (expression == null || !(expression is NumberNode))
                        {
                            Logger.Log("Error: Penalty does not return a number value : " + penalty);
                        }
                        else
                        {
                            Formula ruleConstraint = new Formula((BoolNode)rule, (NumberNode)expression);
                            if (label != null)
                            {
                                ruleConstraint.description = label;
                            }
                            roster.AddRule(ruleConstraint);
                        }
                    }
                }
                else
                {
                    Logger.Log("Error: Unexpected element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                    return;
                }
            }
        }

        /// <summary>
        /// Dispatches each &lt;Pair&gt; or &lt;NotPair&gt;: the start and end tags are consumed
        /// here, and ParsePairConstraint reads what lies between, with isNotPair telling it which
        /// kind. Other children are logged and skipped.
        /// </summary>
        private static void ParsePairings(XmlReader reader, Calendar roster, bool warnObsolete)
        {
            while (!reader.Name.Equals("EmployeePairings"))
            {
                if (reader.Name.Equals("Pair"))
                {
                    reader.ReadStartElement("Pair");
                    RosterParser.ParsePairConstraint(reader, false, "Pair", roster, warnObsolete);
                    reader.ReadEndElement();
                }
                else if (reader.Name.Equals("NotPair"))
                {
                    reader.ReadStartElement("NotPair");
                    RosterParser.ParsePairConstraint(reader, true, "NotPair", roster, warnObsolete);
                    reader.ReadEndElement();
                }
                else
                {
                    Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                    RosterParser.SkipElement(reader);
                }
            }
        }

        /// <summary>
        /// Builds one pairing from the children between the start and end tags: a label, a list of
        /// matches, an optional weight, and day selections. A match lists assignments, each an
        /// employee with one or more shift or group terms at day offsets. Days come from single
        /// &lt;Day&gt; or &lt;Cell&gt; entries, &lt;Days&gt; or &lt;Cells&gt; lists, and
        /// &lt;Excludes&gt;; with none of these the pairing applies to every day. It is added only
        /// if a match survives and no single day entry was out of range.
        /// </summary>
        private static void ParsePairConstraint(XmlReader reader, bool isNotPair, string elementName, Calendar roster, bool warnObsolete)
        {
            string label = "";
            double weight = 0.0;
            bool isHard = true;
            bool valid = true;
            List<Rule> matches = new List<Rule>(8);
            bool allDays = true;
            bool[] days = null;
            bool[] excludedDays = null;
            int[] dayIndices = null;
            while (!reader.Name.Equals(elementName))
            {
                if (reader.Name.Equals("Label"))
                {
                    label = reader.ReadElementContentAsString();
                }
                else if (reader.Name.Equals("Matches"))
                {
                    reader.ReadStartElement("Matches");
                    while (!reader.Name.Equals("Matches"))
                    {
                        // Each <Match> must hold <Assignment> children, each beginning with an
                        // <Employee> child, since both are read with named calls that throw on
                        // other elements.
                        reader.ReadStartElement("Match");
                        Rule match = new Rule();
                        while (!reader.Name.Equals("Match"))
                        {
                            reader.ReadStartElement("Assignment");
                            string employeeId = reader.ReadElementContentAsString("Employee", "");
                            Employee employee = roster.FindEmployee(employeeId);
                            if (employee == null)
                            {
                                Logger.Log("Warning: Employee '" + employeeId + "', in constraint EmployeePair not defined (" + RosterParser.DescribePosition(reader) + ").");
                            }
                            // The assignment is built even for an unknown employee so that its
                            // terms are read and the reader stays in step; it is discarded below.
                            AssignmentCondition assignment = new AssignmentCondition(employee);
                            int termCount = 0;
                            while (!reader.Name.Equals("Assignment"))
                            {
                                // offset is read before the term element is consumed. It defaults
                                // to 0 and is stored with the term.
                                string offsetAttribute = reader.GetAttribute("offset");
                                int offset = 0;
                                if (offsetAttribute != null)
                                {
                                    offset = int.Parse(offsetAttribute, RosterParser.Culture);
                                }
                                string termName = reader.Name;
                                string value = reader.ReadElementContentAsString();
                                if (termName.Equals("Shift"))
                                {
                                    // "*" adds a term with a null shift, and under <ShiftGroup> a
                                    // term with a null group. A comma list under <Shift> becomes a
                                    // group term through roster.GetShiftGroup.
                                    if (value.Equals("*"))
                                    {
                                        assignment.AddShiftTerm(null, offset);
                                        termCount++;
                                    }
                                    else
                                    {
                                        List<string> ids = RosterParser.SplitList(value);
                                        if (ids.Count == 1)
                                        {
                                            ShiftType shift = roster.FindShiftType(ids[0]);
                                            if (shift == null)
                                            {
                                                Logger.Log("Warning: Shift '" + value + "', in constraint EmployeePair not defined (" + RosterParser.DescribePosition(reader) + ").");
                                            }
                                            else
                                            {
                                                assignment.AddShiftTerm(shift, offset);
                                                termCount++;
                                            }
                                        }
                                        else if (ids.Count > 1)
                                        {
                                            ShiftGroup group = roster.GetShiftGroup(ids);
                                            if (group == null)
                                            {
                                                Logger.Log("Warning: '" + value + "' is not a valid list of shift type IDs (" + RosterParser.DescribePosition(reader) + ").");
                                            }
                                            else
                                            {
                                                assignment.AddGroupTerm(group, offset);
                                                termCount++;
                                            }
                                        }
                                    }
                                }
                                else if (termName.Equals("ShiftGroup"))
                                {
                                    if (value.Equals("*"))
                                    {
                                        assignment.AddGroupTerm(null, offset);
                                        termCount++;
                                    }
                                    else
                                    {
                                        // Under <ShiftGroup> a single ID is tried as a group first
                                        // and then as a shift type, so a lone shift works as a
                                        // shift term.
                                        List<string> ids = RosterParser.SplitList(value);
                                        if (ids.Count == 1)
                                        {
                                            string id = ids[0];
                                            ShiftGroup group = roster.FindShiftGroup(id);
                                            if (group != null)
                                            {
                                                assignment.AddGroupTerm(group, offset);
                                                termCount++;
                                            }
                                            else
                                            {
                                                ShiftType shift = roster.FindShiftType(id);
                                                if (shift == null)
                                                {
                                                    Logger.Log("Warning: '" + value + "' is not a defined ShiftType or ShiftGroup in constraint EmployeePair (" + RosterParser.DescribePosition(reader) + ").");
                                                }
                                                else
                                                {
                                                    assignment.AddShiftTerm(shift, offset);
                                                    termCount++;
                                                }
                                            }
                                        }
                                        else if (ids.Count > 1)
                                        {
                                            ShiftGroup group = roster.GetShiftGroup(ids);
                                            if (group == null)
                                            {
                                                Logger.Log("Warning: '" + value + "' is not a valid list of ShiftType IDs (" + RosterParser.DescribePosition(reader) + ").");
                                            }
                                            else
                                            {
                                                assignment.AddGroupTerm(group, offset);
                                                termCount++;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Logger.Log("Warning: Unknown element <" + termName + ">, in constraint EmployeePair (" + RosterParser.DescribePosition(reader) + ").");
                                }
                            }
                            reader.ReadEndElement();
                            // Only assignments with a known employee and at least one accepted
                            // term enter the match.
                            if (employee != null && termCount > 0)
                            {
                                match.AddCondition(assignment);
                            }
                        }
                        // A Pair match needs at least two conditions; a NotPair match is kept with
                        // one. Example: a Pair match whose second employee is unknown keeps one
                        // condition and is dropped.
                        if (match.Conditions.Count > 1 || (isNotPair && match.Conditions.Count > 0))
                        {
                            matches.Add(match);
                        }
                        reader.ReadEndElement();
                    }
                    reader.ReadEndElement();
                }
                else if (reader.Name.Equals("Weight"))
                {
                    weight = double.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                    isHard = false;
                }
                else if (reader.Name.Equals("Cell") || reader.Name.Equals("Day"))
                {
                    // A single <Day> or <Cell> out of range invalidates the whole pairing, unlike
                    // entries inside a list, which are only skipped.
                    if (warnObsolete && reader.Name.Equals("Cell"))
                    {
                        Logger.Log("Warning: <Cell> element in <" + elementName + "> is obsolete. Use <Day> instead.");
                    }
                    int day = int.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                    if (!roster.IsValidDay(day))
                    {
                        Logger.Log("Warning: Day '" + day.ToString() + "' in constraint EmployeePair outside of scheduling range (" + RosterParser.DescribePosition(reader) + ").");
                        valid = false;
                    }
                    else
                    {
                        allDays = false;
                        if (days == null)
                        {
                            days = new bool[roster.DayCount];
                        }
                        // Days are indexed from 0 up to roster.DayCount - 1, as checked by roster.IsValidDay
                        // above.
                        days[day] = true;
                    }
                }
                else if (reader.Name.Equals("Cells") || reader.Name.Equals("Days"))
                {
                    if (warnObsolete && reader.Name.Equals("Cells"))
                    {
                        Logger.Log("Warning: <Cells> element in <" + elementName + "> is obsolete. Use 'Days' instead.");
                    }
                    if (reader.IsEmptyElement)
                    {
                        reader.Read();
                    }
                    else
                    {
                        // List entries are collected in a local array and merged into days only
                        // when at least one was accepted, so an all-invalid list leaves allDays
                        // untouched.
                        bool[] listed = new bool[roster.DayCount];
                        bool anyListed = false;
                        string listName = reader.Name;
                        reader.ReadStartElement(listName);
                        while (!reader.Name.Equals(listName))
                        {
                            if (reader.Name.Equals("Cell") || reader.Name.Equals("Day"))
                            {
                                if (warnObsolete && reader.Name.Equals("Cell"))
                                {
                                    Logger.Log("Warning: <Cell> element in <" + listName + "> is obsolete. Use <Day> instead.");
                                }
                                DayReference reference = RosterParser.ParseDayIndexReference(reader, roster);
                                if (reference != null)
                                {
                                    anyListed = true;
                                    listed[reference.DayIndex] = true;
                                }
                            }
                            else if (reader.Name.Equals("Date"))
                            {
                                DayReference reference = RosterParser.ParseDateReference(reader, roster);
                                if (reference != null)
                                {
                                    anyListed = true;
                                    listed[reference.DayIndex] = true;
                                }
                            }
                            else if (reader.Name.Equals("DayOfWeek"))
                            {
                                DayReference reference = RosterParser.ParseWeekdayReference(reader, roster);
                                if (reference != null)
                                {
                                    // A weekday marks its first index in the period and every
                                    // seventh day after it. Example: with 20 days and the first
                                    // Tuesday at index 2, days 2, 9 and 16 are marked.
                                    for (int i = reference.DayIndex; i < listed.Length; i += 7)
                                    {
                                        anyListed = true;
                                        listed[i] = true;
                                    }
                                }
                            }
                            else
                            {
                                Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                                RosterParser.SkipElement(reader);
                            }
                        }
                        reader.ReadEndElement();
                        if (anyListed)
                        {
                            allDays = false;
                            if (days == null)
                            {
                                days = new bool[roster.DayCount];
                            }
                            for (int i = 0; i < listed.Length; i++)
                            {
                                if (listed[i])
                                {
                                    days[i] = true;
                                }
                            }
                        }
                    }
                }
                else if (reader.Name.Equals("Excludes"))
                {
                    // <Excludes> works like <Days> but fills excludedDays, which is subtracted
                    // from days at the end; it also clears allDays.
                    if (reader.IsEmptyElement)
                    {
                        reader.Read();
                    }
                    else
                    {
                        bool[] listed = new bool[roster.DayCount];
                        bool anyListed = false;
                        reader.ReadStartElement("Excludes");
                        while (!reader.Name.Equals("Excludes"))
                        {
                            if (reader.Name.Equals("Cell") || reader.Name.Equals("Day"))
                            {
                                if (warnObsolete && reader.Name.Equals("Cell"))
                                {
                                    Logger.Log("Warning: <Cell> element in <Excludes> is obsolete. Use <Day> instead.");
                                }
                                DayReference reference = RosterParser.ParseDayIndexReference(reader, roster);
                                if (reference != null)
                                {
                                    listed[reference.DayIndex] = true;
                                    anyListed = true;
                                }
                            }
                            else if (reader.Name.Equals("Date"))
                            {
                                DayReference reference = RosterParser.ParseDateReference(reader, roster);
                                if (reference != null)
                                {
                                    listed[reference.DayIndex] = true;
                                    anyListed = true;
                                }
                            }
                            else if (reader.Name.Equals("DayOfWeek"))
                            {
                                DayReference reference = RosterParser.ParseWeekdayReference(reader, roster);
                                if (reference != null)
                                {
                                    for (int i = reference.DayIndex; i < listed.Length; i += 7)
                                    {
                                        listed[i] = true;
                                        anyListed = true;
                                    }
                                }
                            }
                            else
                            {
                                Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                                RosterParser.SkipElement(reader);
                            }
                        }
                        reader.ReadEndElement();
                        if (anyListed)
                        {
                            allDays = false;
                            if (excludedDays == null)
                            {
                                excludedDays = new bool[roster.DayCount];
                            }
                            for (int i = 0; i < listed.Length; i++)
                            {
                                if (listed[i])
                                {
                                    excludedDays[i] = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    Logger.Log("Warning: Unknown element <" + reader.Name + "> in EmployeePair constraint (" + RosterParser.DescribePosition(reader) + ").");
                    break;
                }
            }
            // A pairing with no kept match is dropped with a warning.
            if (matches.Count == 0)
            {
                Logger.Log("Warning: Unable to add EmployeePair constraint because no valid matches found (" + RosterParser.DescribePosition(reader) + ").");
                valid = false;
            }
            if (valid)
            {
                // With no inclusion list every day starts selected, so <Excludes> alone removes
                // days from the full period. Example: 14 days and an excluded weekday whose first
                // index is 5 leave every day except 5 and 12.
                if (days == null)
                {
                    days = new bool[roster.DayCount];
                    for (int i = 0; i < days.Length; i++)
                    {
                        days[i] = true;
                    }
                }
                // allDays is still true only when no day entry was accepted at all; days is then
                // the all-true array just built, and every index is passed.
                if (allDays)
                {
                    dayIndices = new int[roster.DayCount];
                    for (int i = 0; i < dayIndices.Length; i++)
                    {
                        dayIndices[i] = i;
                    }
                }
                else
                {
                    if (excludedDays != null)
                    {
                        for (int i = 0; i < excludedDays.Length; i++)
                        {
                            if (excludedDays[i])
                            {
                                days[i] = false;
                            }
                        }
                    }
                    List<int> selectedDays = new List<int>();
                    for (int i = 0; i < days.Length; i++)
                    {
                        if (days[i])
                        {
                            selectedDays.Add(i);
                        }
                    }
                    dayIndices = selectedDays.ToArray();
                }
                // roster.AddPairing receives both the list of selected day indices and the per-day
                // flags.
                roster.AddPairing(label, matches.ToArray(), weight, isNotPair, isHard, allDays, dayIndices, days);
            }
        }

        /// <summary>
        /// Reads &lt;Start&gt; and &lt;End&gt; times in any order with TimeSpan.Parse; a missing
        /// one stays zero. Other children are logged and skipped. Callers must read any attributes
        /// of &lt;TimePeriod&gt; before calling, since the element is consumed here.
        /// </summary>
        private static TimeWindow ParseTimePeriod(XmlReader reader, Calendar roster)
        {
            TimeSpan start = default(TimeSpan);
            TimeSpan end = default(TimeSpan);
            reader.ReadStartElement("TimePeriod");
            while (!reader.Name.Equals("TimePeriod"))
            {
                string name = reader.Name;
                switch (name)
                {
                    case "Start":
                        start = TimeSpan.Parse(reader.ReadElementContentAsString());
                        break;
                    case "End":
                        end = TimeSpan.Parse(reader.ReadElementContentAsString());
                        break;
                    default:
                        Logger.Log("Warning: Unknown element <" + name + "> in TimePeriod (" + RosterParser.DescribePosition(reader) + ").");
                        RosterParser.SkipElement(reader);
                        break;
                }
            }
            reader.ReadEndElement();
            return new TimeWindow(start, end);
        }

        /// <summary>
        /// Each child must be a &lt;Match&gt;, since ParseMatch opens it by name. A match gives up
        /// to two requirements, a minimum and a maximum. Null entries are skipped, and entries the
        /// contract refuses through TryAddAssignment are logged as always satisfied.
        /// </summary>
        internal static void ParsePatternsSection(XmlReader reader, Calendar roster, EmployeeData contract, bool warnObsolete)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("Patterns");
            while (!reader.Name.Equals("Patterns"))
            {
                PatternRequirement[] requirements = RosterParser.ParseMatch(reader, roster, warnObsolete);
                if (requirements != null)
                {
                    for (int i = 0; i < requirements.Length; i++)
                    {
                        if (requirements[i] != null && !contract.TryAddAssignment(requirements[i]))
                        {
                            Logger.Log("Warning: Not adding constraint because the constraint will always be satisfied (" + RosterParser.DescribePosition(reader) + ").");
                        }
                    }
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Handles &lt;MinTot&gt;, &lt;MaxTot&gt;, &lt;MinSeq&gt; and &lt;MaxSeq&gt;. The element's
        /// content is ignored; everything comes from attributes. The default is a constraint of
        /// kind Constraint with weight 100000 over the whole period. A weight attribute switches to kind
        /// Linear, and a function attribute overrides both.
        /// </summary>
        internal static void ParseTotalConstraint(XmlReader reader, Calendar roster, EmployeeData contract, RosterConstraint.OptimizationSense sense, bool isSequence)
        {
            string weightAttribute = reader.GetAttribute("weight");
            string functionAttribute = reader.GetAttribute("function");
            string shiftAttribute = reader.GetAttribute("shift");
            string labelAttribute = reader.GetAttribute("label");
            string startAttribute = reader.GetAttribute("start");
            string endAttribute = reader.GetAttribute("end");
            string valueAttribute = reader.GetAttribute("value");
            // The element is consumed right after its attributes are saved, so every return below
            // leaves the reader past it.
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                reader.ReadStartElement();
                reader.ReadEndElement();
            }
            int count = 0;
            double weight = 100000.0;
            RosterConstraint.ConstraintKind kind = RosterConstraint.ConstraintKind.Constraint;
            string label = (labelAttribute != null) ? labelAttribute : "";
            int regionStart = 0;
            int regionEnd = roster.DayCount - 1;
            DayPattern.DayState state = DayPattern.DayState.On;
            ShiftType shift = null;
            ShiftGroup group = null;
            bool valid = true;
            if (valueAttribute != null)
            {
                count = int.Parse(valueAttribute, RosterParser.Culture);
            }
            if (weightAttribute != null)
            {
                weight = double.Parse(weightAttribute, RosterParser.Culture);
                kind = RosterConstraint.ConstraintKind.Linear;
            }
            if (functionAttribute != null)
            {
                kind = RosterParser.ParseConstraintKind(functionAttribute, reader);
            }
            // start and end accept a day index or a date through TryParseDay. An invalid value is
            // logged and falls back to the period's first or last day rather than dropping the
            // constraint.
            if (startAttribute != null)
            {
                if (!RosterParser.TryParseDay(reader, startAttribute, roster, out regionStart))
                {
                    regionStart = 0;
                }
            }
            if (endAttribute != null)
            {
                if (!RosterParser.TryParseDay(reader, endAttribute, roster, out regionEnd))
                {
                    regionEnd = roster.DayCount - 1;
                }
            }
            // The shift attribute picks the day state: "-" an off day, "$" or no attribute any
            // working day, a shift ID a single shift, and a group ID or comma list a group. An
            // attribute with no IDs is logged as undefined.
            if (shiftAttribute != null)
            {
                List<string> ids = RosterParser.SplitList(shiftAttribute);
                if (ids.Count == 1)
                {
                    string id = ids[0];
                    if (id.Equals("-", StringComparison.Ordinal))
                    {
                        state = DayPattern.DayState.Off;
                    }
                    else if (id.Equals("$", StringComparison.Ordinal))
                    {
                        state = DayPattern.DayState.On;
                    }
                    else
                    {
                        shift = roster.FindShiftType(id);
                        if (shift != null)
                        {
                            state = DayPattern.DayState.Single;
                        }
                        else
                        {
                            group = roster.FindShiftGroup(id);
                            if (group != null)
                            {
                                state = DayPattern.DayState.AnyOf;
                            }
                            else
                            {
                                Logger.Log("Warning: '" + shiftAttribute + "' is not a defined Shift or ShiftGroup ID (" + RosterParser.DescribePosition(reader) + ").");
                                valid = false;
                            }
                        }
                    }
                }
                else if (ids.Count > 1)
                {
                    group = roster.GetShiftGroup(ids);
                    if (group != null)
                    {
                        state = DayPattern.DayState.AnyOf;
                    }
                    else
                    {
                        Logger.Log("Warning: '" + shiftAttribute + "' is not a valid list of shift type IDs (" + RosterParser.DescribePosition(reader) + ").");
                        valid = false;
                    }
                }
                else
                {
                    Logger.Log("Warning: '" + shiftAttribute + "' is not a defined Shift or ShiftGroup ID (" + RosterParser.DescribePosition(reader) + ").");
                    valid = false;
                }
            }
            if (regionEnd < regionStart)
            {
                Logger.Log("Warning: Constraint end region '" + regionEnd.ToString() + "' is before constraint start region '" + regionStart.ToString() + "' (" + RosterParser.DescribePosition(reader) + ").");
                valid = false;
            }
            if (!valid)
            {
                return;
            }
            PatternRequirement requirement = new PatternRequirement(regionStart, regionEnd);
            requirement.Weight = weight;
            requirement.Function = kind;
            requirement.Description = label;
            // Totals use a single one-day pattern counted against count in the given sense.
            // Example: <MaxTot value="5" shift="N"/> becomes a Maximize requirement with
            // MatchCount 5 on one N-day pattern.
            if (!isSequence)
            {
                requirement.MatchMode = sense;
                requirement.MatchCount = count;
                DayPattern pattern = new DayPattern(0, DayPattern.StartDayType.AnyDay, new DayPattern.DayState[]
                {
                    state
                }, DayOfWeek.Sunday, new ShiftType[]
                {
                    shift
                }, new ShiftGroup[]
                {
                    group
                });
                requirement.Patterns = new List<DayPattern>
                {
                    pattern
                };
            }
            else
            {
                // Run forms are expressed as patterns that must never occur: mode Maximize with a limit
                // of 0.
                requirement.MatchMode = RosterConstraint.OptimizationSense.Maximize;
                requirement.MatchCount = 0;
                // Example: MaxSeq with value 3 and shift N gives one pattern of four N days, and
                // any occurrence counts against the limit of 0.
                if (sense == RosterConstraint.OptimizationSense.Maximize)
                {
                    // a run of count + 1 days is one too many
                    DayPattern.DayState[] states = new DayPattern.DayState[count + 1];
                    for (int i = 0; i < states.Length; i++)
                    {
                        states[i] = state;
                    }
                    ShiftType[] shifts = new ShiftType[count + 1];
                    if (shift != null)
                    {
                        for (int i = 0; i < shifts.Length; i++)
                        {
                            shifts[i] = shift;
                        }
                    }
                    ShiftGroup[] groups = new ShiftGroup[count + 1];
                    if (group != null)
                    {
                        for (int i = 0; i < groups.Length; i++)
                        {
                            groups[i] = group;
                        }
                    }
                    DayPattern pattern = new DayPattern(0, DayPattern.StartDayType.AnyDay, states, DayOfWeek.Sunday, shifts, groups);
                    requirement.Patterns = new List<DayPattern>
                    {
                        pattern
                    };
                }
                else
                {
                    // every run shorter than count, bounded on both sides, is penalised
                    List<DayPattern> patterns = new List<DayPattern>(count);
                    // The boundary state is the opposite of the counted state, so a pattern
                    // matches only a run that cannot be extended: Off for On, On for Off,
                    // NotSingle for a single shift, NoneOf for a group.
                    DayPattern.DayState boundary = DayPattern.DayState.Off;
                    if (state == DayPattern.DayState.Off)
                    {
                        boundary = DayPattern.DayState.On;
                    }
                    else if (state == DayPattern.DayState.On)
                    {
                        boundary = DayPattern.DayState.Off;
                    }
                    else if (state == DayPattern.DayState.Single)
                    {
                        boundary = DayPattern.DayState.NotSingle;
                    }
                    else if (state == DayPattern.DayState.AnyOf)
                    {
                        boundary = DayPattern.DayState.NoneOf;
                    }
                    // One pattern per too-short length from 1 to count − 1, each framed by
                    // boundary days. Example: MinSeq with value 3 on "$" gives [Off, On, Off] and
                    // [Off, On, On, Off]. A count of 0 or 1 gives an empty list.
                    for (int length = 1; length < count; length++)
                    {
                        int size = length + 2;
                        DayPattern.DayState[] states = new DayPattern.DayState[size];
                        for (int i = 1; i < states.Length - 1; i++)
                        {
                            states[i] = state;
                        }
                        states[0] = boundary;
                        states[states.Length - 1] = boundary;
                        // Boundary positions carry the same shift and group as the run, so
                        // NotSingle and NoneOf refer to that same shift or group.
                        ShiftType[] shifts = new ShiftType[size];
                        if (shift != null)
                        {
                            for (int i = 0; i < shifts.Length; i++)
                            {
                                shifts[i] = shift;
                            }
                        }
                        ShiftGroup[] groups = new ShiftGroup[size];
                        if (group != null)
                        {
                            for (int i = 0; i < groups.Length; i++)
                            {
                                groups[i] = group;
                            }
                        }
                        DayPattern pattern = new DayPattern(0, DayPattern.StartDayType.AnyDay, states, DayOfWeek.Sunday, shifts, groups);
                        patterns.Add(pattern);
                    }
                    requirement.Patterns = patterns;
                }
            }
            if (!contract.TryAddAssignment(requirement))
            {
                Logger.Log("Warning: Not adding constraint because the constraint will always be satisfied (" + RosterParser.DescribePosition(reader) + ").");
            }
        }

        /// <summary>
        /// Handles &lt;MinWeekends&gt; and &lt;MaxWeekends&gt; from attributes only: a weekly
        /// window from startDay/startTime to endDay/endTime (Saturday 00:00 to Monday 00:00 by
        /// default), shifts to ignore, and a count. Each shift type not ignored is placed on each
        /// day around the window, and those inside it, by overlap or by start time alone with
        /// shiftStartOnly, give the patterns. Without countShifts one match counts a whole window;
        /// with it each shift counts. isSeq on &lt;MaxWeekends&gt; limits consecutive windows
        /// instead of the whole region.
        /// </summary>
        internal static void ParseSequenceConstraint(XmlReader reader, Calendar roster, EmployeeData contract, RosterConstraint.OptimizationSense sense)
        {
            string weightAttribute = reader.GetAttribute("weight");
            string functionAttribute = reader.GetAttribute("function");
            string ignoreShiftAttribute = reader.GetAttribute("ignoreShift");
            string labelAttribute = reader.GetAttribute("label");
            string startDayAttribute = reader.GetAttribute("startDay");
            string startTimeAttribute = reader.GetAttribute("startTime");
            string endDayAttribute = reader.GetAttribute("endDay");
            string endTimeAttribute = reader.GetAttribute("endTime");
            string regionStartAttribute = reader.GetAttribute("regionStart");
            string regionEndAttribute = reader.GetAttribute("regionEnd");
            string valueAttribute = reader.GetAttribute("value");
            string countShiftsAttribute = reader.GetAttribute("countShifts");
            string shiftStartOnlyAttribute = reader.GetAttribute("shiftStartOnly");
            string isSeqAttribute = reader.GetAttribute("isSeq");
            string previousSeqAttribute = reader.GetAttribute("previousSeq");
            // The element is consumed at once, so the early returns below leave the reader past
            // it.
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                reader.ReadStartElement();
                reader.ReadEndElement();
            }
            int count = 0;
            double weight = 100000.0;
            RosterConstraint.ConstraintKind kind = RosterConstraint.ConstraintKind.Constraint;
            string label = (labelAttribute != null) ? labelAttribute : "";
            int regionStart = 0;
            int regionEnd = roster.DayCount - 1;
            bool valid = true;
            DayOfWeek startDay = DayOfWeek.Saturday;
            TimeSpan startTime = new TimeSpan(0, 0, 0);
            DayOfWeek endDay = DayOfWeek.Monday;
            TimeSpan endTime = new TimeSpan(0, 0, 0);
            List<ShiftType> ignoredShifts = new List<ShiftType>();
            bool countShifts = false;
            bool shiftStartOnly = false;
            bool isSequence = false;
            int previousSequences = 0;
            if (isSeqAttribute != null)
            {
                isSequence = XmlConvert.ToBoolean(isSeqAttribute);
            }
            if (previousSeqAttribute != null)
            {
                previousSequences = int.Parse(previousSeqAttribute, RosterParser.Culture);
            }
            if (countShiftsAttribute != null)
            {
                countShifts = XmlConvert.ToBoolean(countShiftsAttribute);
            }
            if (shiftStartOnlyAttribute != null)
            {
                shiftStartOnly = XmlConvert.ToBoolean(shiftStartOnlyAttribute);
            }
            if (valueAttribute != null)
            {
                count = int.Parse(valueAttribute, RosterParser.Culture);
            }
            if (weightAttribute != null)
            {
                weight = double.Parse(weightAttribute, RosterParser.Culture);
                kind = RosterConstraint.ConstraintKind.Linear;
            }
            if (functionAttribute != null)
            {
                kind = RosterParser.ParseConstraintKind(functionAttribute, reader);
            }
            // regionStart and regionEnd accept an index or a date. An invalid one is logged and
            // replaced by the period's edge.
            if (regionStartAttribute != null)
            {
                if (!RosterParser.TryParseDay(reader, regionStartAttribute, roster, out regionStart))
                {
                    regionStart = 0;
                }
            }
            if (regionEndAttribute != null)
            {
                if (!RosterParser.TryParseDay(reader, regionEndAttribute, roster, out regionEnd))
                {
                    regionEnd = roster.DayCount - 1;
                }
            }
            // Times go through TimeSpan.Parse, which uses the current culture, not the invariant
            // one.
            if (startTimeAttribute != null)
            {
                startTime = TimeSpan.Parse(startTimeAttribute);
            }
            if (endTimeAttribute != null)
            {
                endTime = TimeSpan.Parse(endTimeAttribute);
            }
            if (startDayAttribute != null)
            {
                // Only the weekday from ParseDayOfWeek is used; its offset into the period is not
                // needed here.
                DayOfWeekOffset parsedStart = RosterParser.ParseDayOfWeek(startDayAttribute, reader.Name, reader, roster);
                if (parsedStart == null)
                {
                    valid = false;
                }
                else
                {
                    startDay = parsedStart.Day;
                }
            }
            if (endDayAttribute != null)
            {
                DayOfWeekOffset parsedEnd = RosterParser.ParseDayOfWeek(endDayAttribute, reader.Name, reader, roster);
                if (parsedEnd == null)
                {
                    valid = false;
                }
                else
                {
                    endDay = parsedEnd.Day;
                }
            }
            if (ignoreShiftAttribute != null)
            {
                // Ignored shifts are removed from consideration by reference identity in
                // ContainsShift.
                ShiftFilterResult ignored = RosterParser.ParseShiftFilter(ignoreShiftAttribute, roster, reader);
                ignoredShifts = ignored.Shifts;
                if (!ignored.IsValid)
                {
                    valid = false;
                }
            }
            if (regionEnd < regionStart)
            {
                Logger.Log("Warning: Constraint end region '" + regionEnd.ToString() + "' is before constraint start region '" + regionStart.ToString() + "' (" + RosterParser.DescribePosition(reader) + ").");
                valid = false;
            }
            if (!valid)
            {
                return;
            }
            // Every remaining shift type is tested on each day of the window loop below.
            List<ShiftType> consideredShifts = new List<ShiftType>(roster.ShiftTypeCount());
            for (int i = 0; i < roster.ShiftTypeCount(); i++)
            {
                ShiftType shift = roster.GetShiftType(i);
                if (!RosterParser.ContainsShift(ignoredShifts, shift))
                {
                    consideredShifts.Add(shift);
                }
            }
            // The span in days counts both end weekdays and wraps past Saturday. Example: Saturday
            // (6) to Monday (1) gives 8 − 6 + 1 = 3 days; Monday to Friday gives 5 − 1 + 1 = 5.
            int startIndex = (int)startDay;
            int endIndex = (int)endDay;
            int spanDays = (endIndex >= startIndex) ? (endIndex - startIndex + 1) : (8 - startIndex + endIndex);
            // Times are measured from midnight of the day before startDay, which is day 0 of the
            // loops below. The window opens on day 1 at startTime and closes on day spanDays at
            // endTime. With the defaults it runs from 24:00 to 72:00, Saturday midnight to Monday
            // midnight.
            TimeSpan windowStart = startTime + new TimeSpan(24, 0, 0);
            TimeSpan windowEnd = endTime + new TimeSpan(spanDays * 24, 0, 0);
            int longestPattern = 0;
            List<DayPattern> patterns;
            // The day loop runs from 0 to spanDays inclusive, so the day before the window is
            // tried too, which catches shifts that start there and run into it.
            if (!countShifts)
            {
                bool started = false;
                int firstDay = 0;
                DayOfWeek weekday = RosterParser.PreviousDay(startDay);
                DayOfWeek firstWeekday = DayOfWeek.Saturday;
                List<ShiftGroup> dayGroups = new List<ShiftGroup>(spanDays + 1);
                patterns = new List<DayPattern>(spanDays);
                for (int day = 0; day <= spanDays; day++)
                {
                    List<ShiftType> dayShifts = new List<ShiftType>(roster.ShiftTypeCount());
                    foreach (ShiftType shift in consideredShifts)
                    {
                        // Each shift's first start and last end are moved to the loop day. Without
                        // shiftStartOnly a shift counts if it overlaps the window, so a day-0
                        // shift whose last end falls after 24:00 is included. With it only the
                        // start must lie in the window, both ends included.
                        TimeSpan shiftStart = shift.GetFirstStart() + new TimeSpan(day * 24, 0, 0);
                        TimeSpan shiftEnd = shift.GetLastEnd() + new TimeSpan(day * 24, 0, 0);
                        bool inWindow = false;
                        if (shiftStartOnly)
                        {
                            if (shiftStart >= windowStart && shiftStart <= windowEnd)
                            {
                                inWindow = true;
                            }
                        }
                        else if (shiftEnd > windowStart && shiftStart < windowEnd)
                        {
                            inWindow = true;
                        }
                        if (inWindow)
                        {
                            dayShifts.Add(shift);
                        }
                    }
                    // The first day with any shift in the window fixes firstDay and the weekday on
                    // which every pattern of this constraint starts.
                    if (dayShifts.Count != 0)
                    {
                        if (!started)
                        {
                            started = true;
                            firstDay = day;
                            firstWeekday = weekday;
                        }
                        // Each pattern reads "none of the earlier days' groups, then one of this
                        // day's", so it matches on the first worked day of a window, and a window
                        // counts once however many days are worked. Example: shifts in the window
                        // only on Saturday and Sunday give [AnyOf Sat] and [NoneOf Sat, AnyOf
                        // Sun].
                        ShiftGroup group = roster.GetShiftGroup(dayShifts);
                        dayGroups.Add(group);
                        int length = day - firstDay + 1;
                        int last = length - 1;
                        DayPattern.DayState[] states = new DayPattern.DayState[length];
                        ShiftGroup[] groups = new ShiftGroup[length];
                        for (int k = 0; k < last; k++)
                        {
                            states[k] = DayPattern.DayState.NoneOf;
                            groups[k] = dayGroups[k];
                        }
                        groups[last] = group;
                        states[last] = DayPattern.DayState.AnyOf;
                        // Patterns start on a weekday, with roster.FirstDayIndex giving that
                        // weekday's first index in the period.
                        DayPattern pattern = new DayPattern(roster.FirstDayIndex(firstWeekday), DayPattern.StartDayType.Weekday, states, firstWeekday, new ShiftType[length], groups);
                        patterns.Add(pattern);
                        if (length > longestPattern)
                        {
                            longestPattern = length;
                        }
                    }
                    weekday = RosterParser.NextDay(weekday);
                }
            }
            else
            {
                // With countShifts there is one single-shift pattern per shift and day in the
                // window, each starting on that day's weekday, so every shift worked in the window
                // is counted.
                DayOfWeek weekday = RosterParser.PreviousDay(startDay);
                patterns = new List<DayPattern>(spanDays * roster.ShiftTypeCount());
                for (int day = 0; day <= spanDays; day++)
                {
                    foreach (ShiftType shift in consideredShifts)
                    {
                        TimeSpan shiftStart = shift.GetFirstStart() + new TimeSpan(day * 24, 0, 0);
                        TimeSpan shiftEnd = shift.GetLastEnd() + new TimeSpan(day * 24, 0, 0);
                        bool inWindow = false;
                        if (shiftStartOnly)
                        {
                            if (shiftStart >= windowStart && shiftStart <= windowEnd)
                            {
                                inWindow = true;
                            }
                        }
                        else if (shiftEnd > windowStart && shiftStart < windowEnd)
                        {
                            inWindow = true;
                        }
                        if (inWindow)
                        {
                            DayPattern pattern = new DayPattern(roster.FirstDayIndex(weekday), DayPattern.StartDayType.Weekday, new DayPattern.DayState[]
                            {
                                DayPattern.DayState.Single
                            }, weekday, new ShiftType[]
                            {
                                shift
                            }, new ShiftGroup[0]);
                            patterns.Add(pattern);
                        }
                    }
                    weekday = RosterParser.NextDay(weekday);
                }
            }
            // No shift touches the window, so nothing is added.
            if (patterns.Count <= 0)
            {
                return;
            }
            // Without isSeq one requirement counts matches over the whole region in the given
            // sense.
            if (!isSequence)
            {
                PatternRequirement requirement = new PatternRequirement(regionStart, regionEnd);
                requirement.Weight = weight;
                requirement.Function = kind;
                requirement.Description = label;
                requirement.MatchMode = sense;
                requirement.MatchCount = count;
                requirement.Patterns = patterns;
                if (!contract.TryAddAssignment(requirement))
                {
                    Logger.Log("Warning: Not adding constraint because the constraint will always be satisfied (" + RosterParser.DescribePosition(reader) + ").");
                    return;
                }
            }
            else if (sense == RosterConstraint.OptimizationSense.Maximize)
            {
                // isSeq with Maximize: the limit holds within each span of count + 1 consecutive
                // windows. firstMatch is the first region day on the weekday where the first
                // pattern starts.
                int firstMatch = -1;
                for (int day = regionStart; day <= regionEnd; day++)
                {
                    if (roster.GetDate(day).DayOfWeek == patterns[0].StartWeekday)
                    {
                        firstMatch = day;
                        break;
                    }
                }
                int blockStart = firstMatch;
                // Blocks slide by a week. Example: count 2, firstMatch 3, region 0–27: blockEnd is
                // 17 then 24 and blockStart 3 then 10, so each requirement spans three windows
                // with at most two matches. Each range is extended by longestPattern − 1 days and
                // clipped to the period.
                for (int blockEnd = firstMatch + count * 7; blockEnd <= regionEnd; blockEnd += 7)
                {
                    int patternEnd = blockEnd + (longestPattern - 1);
                    List<DayPattern> blockPatterns;
                    // A block whose patterns would run past the region keeps only patterns that
                    // fit in the days left. Example: blockEnd 26, regionEnd 27 and longestPattern
                    // 3 give patternEnd 28, so only patterns of at most 2 days are kept.
                    if (patternEnd > regionEnd)
                    {
                        int remainingDays = regionEnd - blockEnd + 1;
                        blockPatterns = RosterParser.FilterPatternsByLength(patterns, remainingDays);
                    }
                    else
                    {
                        blockPatterns = patterns;
                    }
                    PatternRequirement requirement = new PatternRequirement(blockStart, Math.Min(roster.DayCount - 1, patternEnd));
                    requirement.Weight = weight;
                    requirement.Function = kind;
                    requirement.Description = label;
                    requirement.MatchMode = sense;
                    requirement.MatchCount = count;
                    requirement.Patterns = blockPatterns;
                    contract.TryAddAssignment(requirement);
                    blockStart += 7;
                }
                // For each previous value from previousSeq down to 1 that is below count, one
                // block from firstMatch to firstMatch + (count − previous) × 7 gets MatchCount
                // count − previous. Example: count 3 and previousSeq 2 give a block to firstMatch
                // + 7 with limit 1 and one to firstMatch + 14 with limit 2.
                for (int previous = previousSequences; previous > 0; previous--)
                {
                    if (previous < count)
                    {
                        blockStart = firstMatch;
                        int blockEnd = firstMatch + (count - previous) * 7;
                        if (blockEnd <= regionEnd)
                        {
                            int patternEnd = blockEnd + (longestPattern - 1);
                            List<DayPattern> blockPatterns;
                            if (patternEnd > regionEnd)
                            {
                                int remainingDays = regionEnd - blockEnd + 1;
                                blockPatterns = RosterParser.FilterPatternsByLength(patterns, remainingDays);
                            }
                            else
                            {
                                blockPatterns = patterns;
                            }
                            PatternRequirement requirement = new PatternRequirement(blockStart, Math.Min(roster.DayCount - 1, patternEnd));
                            requirement.Weight = weight;
                            requirement.Function = kind;
                            requirement.Description = label;
                            requirement.MatchMode = sense;
                            requirement.MatchCount = count - previous;
                            requirement.Patterns = blockPatterns;
                            contract.TryAddAssignment(requirement);
                        }
                    }
                }
                return;
            }
            else
            {
                // isSeq on <MinWeekends> is refused with a warning and nothing is added.
                Logger.Log("Warning: attribute isSeq=\"true\" cannot be used with <MinWeekends> in AutoRoster (" + RosterParser.DescribePosition(reader) + ").");
            }
        }

        /// <summary>
        /// Keeps the patterns whose day count fits in maximumLength, in a new list, leaving the
        /// input unchanged.
        /// </summary>
        private static List<DayPattern> FilterPatternsByLength(List<DayPattern> patterns, int maximumLength)
        {
            var list = new List<DayPattern>();
            foreach (DayPattern pattern in patterns)
            {
                if (pattern.Days.Length <= maximumLength)
                {
                    list.Add(pattern);
                }
            }
            return list;
        }

        /// <summary>
        /// Resolves shift or group text into shift types; a single ID tries shift type before
        /// group. A null text is valid with a null list. An unknown ID, or a list with no defined
        /// shift type, gives IsValid false.
        /// </summary>
        private static ShiftFilterResult ParseShiftFilter(string text, Calendar roster, XmlReader reader)
        {
            List<ShiftType> shifts = null;
            bool valid = true;
            if (text != null)
            {
                List<string> ids = RosterParser.SplitList(text);
                if (ids.Count == 1)
                {
                    string id = ids[0];
                    ShiftType shift = roster.FindShiftType(id);
                    if (shift != null)
                    {
                        shifts = new List<ShiftType>
                        {
                            shift
                        };
                    }
                    else
                    {
                        ShiftGroup group = roster.FindShiftGroup(id);
                        if (group != null)
                        {
                            shifts = new List<ShiftType>(group.ShiftTypes);
                        }
                        else
                        {
                            Logger.Log("Warning: '" + id + "' is not a defined ShiftType or ShiftGroup ID (" + RosterParser.DescribePosition(reader) + ").");
                            valid = false;
                        }
                    }
                }
                else if (ids.Count > 1)
                {
                    List<ShiftType> resolved = RosterParser.ResolveShiftTypes(ids, roster, reader);
                    if (resolved != null)
                    {
                        shifts = resolved;
                    }
                    else
                    {
                        Logger.Log("Warning: '" + text + "' is not a valid list of shift type IDs (" + RosterParser.DescribePosition(reader) + ").");
                        valid = false;
                    }
                }
            }
            return new ShiftFilterResult(valid, shifts);
        }

        /// <summary>
        /// Tries an integer day index first and then a date. An index must lie in 0..DayCount−1 and
        /// a date inside the period; either failure logs and returns false, leaving the default to
        /// the caller. Text that is neither throws from DateTime.Parse and ends the whole parse.
        /// </summary>
        private static bool TryParseDay(XmlReader reader, string text, Calendar roster, out int day)
        {
            if (!int.TryParse(text, out day))
            {
                DateTime date = DateTime.Parse(text, RosterParser.Culture);
                if (roster.IsDateInRange(date))
                {
                    day = roster.GetDayIndex(date);
                    return true;
                }
                Logger.Log("Warning: Date '" + date.ToString(RosterParser.DateFormat, RosterParser.Culture) + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                return false;
            }
            else
            {
                if (day >= 0 && day < roster.DayCount)
                {
                    return true;
                }
                Logger.Log("Warning: Index '" + day.ToString() + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                return false;
            }
        }

        /// <summary>
        /// An unknown name gives Linear after a warning, matching the default for a weight without a
        /// function.
        /// </summary>
        private static RosterConstraint.ConstraintKind ParseConstraintKind(string function, XmlReader reader)
        {
            if (function.Equals("Linear", StringComparison.OrdinalIgnoreCase))
            {
                return RosterConstraint.ConstraintKind.Linear;
            }
            if (function.Equals("Quadratic", StringComparison.OrdinalIgnoreCase))
            {
                return RosterConstraint.ConstraintKind.Quadratic;
            }
            if (function.Equals("Constant", StringComparison.OrdinalIgnoreCase))
            {
                return RosterConstraint.ConstraintKind.Constant;
            }
            if (function.Equals("Constraint", StringComparison.OrdinalIgnoreCase))
            {
                return RosterConstraint.ConstraintKind.Constraint;
            }
            Logger.Log("Warning: Unknown function attribute '" + function + "' (" + RosterParser.DescribePosition(reader) + ").");
            return RosterConstraint.ConstraintKind.Linear;
        }

        /// <summary>
        /// Each child is a &lt;TimeUnits&gt; element read by ParseTimeUnitsLimits. The non-null
        /// limits it returns are added to the contract through AddRequest.
        /// </summary>
        private static void ParseWorkload(XmlReader reader, Calendar roster, EmployeeData contract)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("Workload");
            while (!reader.Name.Equals("Workload"))
            {
                ResourceLimit[] limits = RosterParser.ParseTimeUnitsLimits(reader, roster);
                if (limits != null)
                {
                    for (int i = 0; i < limits.Length; i++)
                    {
                        if (limits[i] != null)
                        {
                            contract.AddRequest(limits[i]);
                        }
                    }
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Matches an English weekday name without regard to case and pairs it with
        /// roster.FirstDayIndex for that weekday. Anything else is logged under elementName and
        /// gives null.
        /// </summary>
        private static DayOfWeekOffset ParseDayOfWeek(string text, string elementName, XmlReader reader, Calendar roster)
        {
            DayOfWeek day;
            int offset = 0;
            if (text.Equals("Monday", StringComparison.OrdinalIgnoreCase))
            {
                day = DayOfWeek.Monday;
                offset = roster.FirstDayIndex(DayOfWeek.Monday);
            }
            else if (text.Equals("Tuesday", StringComparison.OrdinalIgnoreCase))
            {
                day = DayOfWeek.Tuesday;
                offset = roster.FirstDayIndex(DayOfWeek.Tuesday);
            }
            else if (text.Equals("Wednesday", StringComparison.OrdinalIgnoreCase))
            {
                day = DayOfWeek.Wednesday;
                offset = roster.FirstDayIndex(DayOfWeek.Wednesday);
            }
            else if (text.Equals("Thursday", StringComparison.OrdinalIgnoreCase))
            {
                day = DayOfWeek.Thursday;
                offset = roster.FirstDayIndex(DayOfWeek.Thursday);
            }
            else if (text.Equals("Friday", StringComparison.OrdinalIgnoreCase))
            {
                day = DayOfWeek.Friday;
                offset = roster.FirstDayIndex(DayOfWeek.Friday);
            }
            else if (text.Equals("Saturday", StringComparison.OrdinalIgnoreCase))
            {
                day = DayOfWeek.Saturday;
                offset = roster.FirstDayIndex(DayOfWeek.Saturday);
            }
            else if (text.Equals("Sunday", StringComparison.OrdinalIgnoreCase))
            {
                day = DayOfWeek.Sunday;
                offset = roster.FirstDayIndex(DayOfWeek.Sunday);
            }
            else
            {
                Logger.Log("Warning: Unknown value in <" + elementName + "> : '" + text + "' (" + RosterParser.DescribePosition(reader) + ").");
                return null;
            }
            return new DayOfWeekOffset(day, offset);
        }

        /// <summary>
        /// Builds a group from its &lt;Shift&gt; children in order; undefined shifts are logged and
        /// left out. ParseShiftGroups then drops a group left with no shift types.
        /// </summary>
        private static ShiftGroup ParseShiftGroup(XmlReader reader, Calendar roster)
        {
            string id = reader.GetAttribute("ID");
            reader.ReadStartElement("ShiftGroup");
            ShiftGroup group = new ShiftGroup(id);
            while (!reader.Name.Equals("ShiftGroup"))
            {
                // The named read throws on any child that is not a <Shift>.
                string shiftId = reader.ReadElementContentAsString("Shift", "");
                ShiftType shift = roster.FindShiftType(shiftId);
                if (shift == null)
                {
                    Logger.Log("Warning: Unable to add ShiftType: '" + shiftId + "' to ShiftGroup '" + id + "' because the ShiftType is not defined (" + RosterParser.DescribePosition(reader) + ").");
                }
                else
                {
                    group.AddShiftType(shift);
                }
            }
            reader.ReadEndElement();
            return group;
        }

        /// <summary>
        /// Each &lt;Shift&gt; child is one day of the block and may list several shifts separated
        /// by commas, with "-" meaning off. A day with only "-" or nothing becomes a single null
        /// entry. A day listing an undefined shift keeps its known shifts, and the block is dropped
        /// only when such a day has none left. Examples: "E,X" with X undefined gives [E] and a
        /// warning, "X" alone drops the block, "-" gives [null].
        /// </summary>
        private static ShiftBlock ParseShiftBlock(XmlReader reader, Calendar roster)
        {
            string id = reader.GetAttribute("ID");
            reader.ReadStartElement("ShiftBlock");
            ShiftBlock block = new ShiftBlock(id);
            List<List<ShiftType>> days = new List<List<ShiftType>>(8);
            bool valid = true;
            while (!reader.Name.Equals("ShiftBlock"))
            {
                List<string> shiftIds = RosterParser.SplitList(reader.ReadElementContentAsString("Shift", ""));
                List<ShiftType> dayShifts = new List<ShiftType>(4);
                bool dayValid = true;
                foreach (string shiftId in shiftIds)
                {
                    if (!shiftId.Equals("-"))
                    {
                        ShiftType shift = roster.FindShiftType(shiftId);
                        if (shift == null)
                        {
                            Logger.Log("Warning: ShiftType: '" + shiftId + "' in ShiftBlock '" + id + "' is not defined (" + RosterParser.DescribePosition(reader) + ").");
                            dayValid = false;
                        }
                        else
                        {
                            dayShifts.Add(shift);
                        }
                    }
                }
                if (dayValid)
                {
                    if (dayShifts.Count == 0)
                    {
                        dayShifts.Add(null);
                    }
                }
                else if (dayShifts.Count == 0)
                {
                    valid = false;
                }
                days.Add(dayShifts);
            }
            reader.ReadEndElement();
            if (valid)
            {
                block.SetDays(days);
                return block;
            }
            Logger.Log("Warning: ShiftBlock '" + id + "' was not created because of an undefined shift (" + RosterParser.DescribePosition(reader) + ").");
            return null;
        }

        /// <summary>
        /// Reads a skill with its ID from the attribute and its name from &lt;Label&gt;, which
        /// stays empty without one.
        /// </summary>
        private static Skill ParseSkill(XmlReader reader, Calendar roster)
        {
            string id = reader.GetAttribute("ID");
            reader.ReadStartElement("Skill");
            Skill skill = new Skill(id, "");
            while (!reader.Name.Equals("Skill"))
            {
                if (reader.Name.Equals("Label"))
                {
                    skill.Name = reader.ReadElementContentAsString();
                }
                else
                {
                    Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                    break;
                }
            }
            reader.ReadEndElement();
            return skill;
        }

        /// <summary>
        /// Each &lt;Skill&gt; child names a skill; an unknown one is created with its ID as name,
        /// so the group can still refer to it.
        /// </summary>
        private static SkillGroup ParseSkillGroup(XmlReader reader, Calendar roster)
        {
            string id = reader.GetAttribute("ID");
            reader.ReadStartElement("SkillGroup");
            SkillGroup group = new SkillGroup(id);
            while (!reader.Name.Equals("SkillGroup"))
            {
                string skillId = reader.ReadElementContentAsString("Skill", "");
                Skill skill = roster.FindSkill(skillId);
                if (skill == null)
                {
                    skill = new Skill(skillId, skillId);
                    roster.AddSkill(skill);
                }
                group.AddSkill(skill);
            }
            reader.ReadEndElement();
            return group;
        }

        /// <summary>
        /// Reads a &lt;Match&gt; into a minimum and a maximum requirement at indices 0 and 1.
        /// Children may come in any order: region bounds, &lt;Min&gt;/&lt;Max&gt; limits and
        /// &lt;Pattern&gt; entries whose patterns are pooled. Region and patterns are applied after
        /// the loop. An out-of-range or reversed region, or a match with no pattern, gives null; an
        /// empty element gives an array of two nulls.
        /// </summary>
        private static PatternRequirement[] ParseMatch(XmlReader reader, Calendar roster, bool warnObsolete)
        {
            int regionStart = 0;
            int regionEnd = roster.DayCount - 1;
            PatternRequirement minimum = null;
            PatternRequirement maximum = null;
            List<DayPattern> patterns = new List<DayPattern>();
            PatternRequirement[] result = new PatternRequirement[2];
            bool outOfRange = false;
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return result;
            }
            reader.ReadStartElement("Match");
            while (!reader.Name.Equals("Match"))
            {
                if (reader.Name.Equals("Min"))
                {
                    minimum = RosterParser.ParseMatchLimit(reader, roster);
                    minimum.MatchMode = RosterConstraint.OptimizationSense.Minimize;
                }
                else if (reader.Name.Equals("Max"))
                {
                    maximum = RosterParser.ParseMatchLimit(reader, roster);
                    maximum.MatchMode = RosterConstraint.OptimizationSense.Maximize;
                }
                else if (reader.Name.Equals("RegionStart"))
                {
                    int day = int.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                    if (day >= 0 && day < roster.DayCount)
                    {
                        regionStart = day;
                    }
                    else
                    {
                        Logger.Log("Warning: Match->RegionStart '" + day.ToString() + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                        outOfRange = true;
                    }
                }
                else if (reader.Name.Equals("RegionStartDate"))
                {
                    DateTime date = DateTime.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                    if (roster.IsDateInRange(date))
                    {
                        regionStart = roster.GetDayIndex(date);
                    }
                    else
                    {
                        Logger.Log("Warning: Match->RegionStartDate '" + date.ToString(RosterParser.DateFormat, RosterParser.Culture) + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                        outOfRange = true;
                    }
                }
                else if (reader.Name.Equals("RegionEnd"))
                {
                    int day = int.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                    if (day >= 0 && day < roster.DayCount)
                    {
                        regionEnd = day;
                    }
                    else
                    {
                        Logger.Log("Warning: Match->RegionEnd '" + day.ToString() + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                        outOfRange = true;
                    }
                }
                else if (reader.Name.Equals("RegionEndDate"))
                {
                    DateTime date = DateTime.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                    if (roster.IsDateInRange(date))
                    {
                        regionEnd = roster.GetDayIndex(date);
                    }
                    else
                    {
                        Logger.Log("Warning: Match->RegionEndDate '" + date.ToString(RosterParser.DateFormat, RosterParser.Culture) + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                        outOfRange = true;
                    }
                }
                else if (reader.Name.Equals("Pattern"))
                {
                    // One <Pattern> may give several DayPattern objects, one per start position.
                    DayPattern[] parsed = RosterParser.ParsePattern(reader, roster, warnObsolete);
                    if (parsed != null && parsed.Length != 0)
                    {
                        patterns.AddRange(parsed);
                    }
                }
                else
                {
                    Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                    break;
                }
            }
            reader.ReadEndElement();
            if (outOfRange)
            {
                return null;
            }
            if (regionEnd < regionStart)
            {
                Logger.Log("Warning: Match end region '" + regionEnd.ToString() + "' is before match start region '" + regionStart.ToString() + "' (" + RosterParser.DescribePosition(reader) + ").");
                return null;
            }
            if (patterns.Count == 0)
            {
                return null;
            }
            if (minimum != null)
            {
                minimum.FirstDay = regionStart;
                minimum.LastDay = regionEnd;
                minimum.Patterns = patterns;
                result[0] = minimum;
            }
            if (maximum != null)
            {
                maximum.FirstDay = regionStart;
                maximum.LastDay = regionEnd;
                // When both limits exist the maximum gets clones, so the two requirements never
                // share DayPattern objects.
                if (minimum == null)
                {
                    maximum.Patterns = patterns;
                }
                else
                {
                    maximum.Patterns = new List<DayPattern>(patterns.Count);
                    for (int i = 0; i < patterns.Count; i++)
                    {
                        maximum.Patterns.Add(patterns[i].Clone());
                    }
                }
                result[1] = maximum;
            }
            return result;
        }

        // Used for <Pattern> elements only
        private static DayPattern[] ParsePattern(XmlReader reader, Calendar roster, bool warnObsolete)
        {
            // Reads the day states of one <Pattern> and its start positions, and returns one
            // DayPattern per start. Start elements fill a per-day flag array and a list of
            // references; every other child is a day term read in order. Terms are resolved to
            // shifts and groups after the loop, so start elements and terms may be mixed.
            bool valid = true;
            List<string> values = new List<string>();
            List<DayPattern.DayState> states = new List<DayPattern.DayState>();
            List<DayReference> starts = new List<DayReference>();
            bool[] excludedStarts = null;
            bool[] startDays = null;
            reader.ReadStartElement("Pattern");
            while (!reader.Name.Equals("Pattern"))
            {
                string name = reader.Name;
                // <Start> is a day index, <StartDate> a date and <StartDay> a weekday. A weekday
                // marks every seventh day in startDays but adds only one Weekday reference to
                // starts.
                if (name.Equals("Start"))
                {
                    if (startDays == null)
                    {
                        startDays = new bool[roster.DayCount];
                    }
                    DayReference start = RosterParser.ParseDayIndexReference(reader, roster);
                    if (start != null)
                    {
                        startDays[start.DayIndex] = true;
                        starts.Add(start);
                    }
                }
                else if (name.Equals("StartDate"))
                {
                    if (startDays == null)
                    {
                        startDays = new bool[roster.DayCount];
                    }
                    DayReference start = RosterParser.ParseDateReference(reader, roster);
                    if (start != null)
                    {
                        startDays[start.DayIndex] = true;
                        starts.Add(start);
                    }
                }
                else if (name.Equals("StartDay"))
                {
                    if (startDays == null)
                    {
                        startDays = new bool[roster.DayCount];
                    }
                    DayReference start = RosterParser.ParseWeekdayReference(reader, roster);
                    if (start != null)
                    {
                        for (int i = start.DayIndex; i < startDays.Length; i += 7)
                        {
                            startDays[i] = true;
                        }
                        starts.Add(start);
                    }
                }
                else if (name.Equals("Starts"))
                {
                    // <Starts> groups the same forms, with <Cell> accepted as another name for
                    // <Day>.
                    if (reader.IsEmptyElement)
                    {
                        reader.Read();
                    }
                    else
                    {
                        if (startDays == null)
                        {
                            startDays = new bool[roster.DayCount];
                        }
                        reader.ReadStartElement("Starts");
                        while (!reader.Name.Equals("Starts"))
                        {
                            if (reader.Name.Equals("Cell"))
                            {
                                if (warnObsolete)
                                {
                                    Logger.Log("Warning: <Cell> element in <Starts> is obsolete. Use <Day> instead.");
                                }
                                DayReference start = RosterParser.ParseDayIndexReference(reader, roster);
                                if (start != null)
                                {
                                    startDays[start.DayIndex] = true;
                                    starts.Add(start);
                                }
                            }
                            else if (reader.Name.Equals("Day"))
                            {
                                DayReference start = RosterParser.ParseDayIndexReference(reader, roster);
                                if (start != null)
                                {
                                    startDays[start.DayIndex] = true;
                                    starts.Add(start);
                                }
                            }
                            else if (reader.Name.Equals("Date"))
                            {
                                DayReference start = RosterParser.ParseDateReference(reader, roster);
                                if (start != null)
                                {
                                    startDays[start.DayIndex] = true;
                                    starts.Add(start);
                                }
                            }
                            else if (reader.Name.Equals("DayOfWeek"))
                            {
                                DayReference start = RosterParser.ParseWeekdayReference(reader, roster);
                                if (start != null)
                                {
                                    for (int j = start.DayIndex; j < startDays.Length; j += 7)
                                    {
                                        startDays[j] = true;
                                    }
                                    starts.Add(start);
                                }
                            }
                            else
                            {
                                Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                                RosterParser.SkipElement(reader);
                            }
                        }
                        reader.ReadEndElement();
                    }
                }
                else if (name.Equals("StartExcludes"))
                {
                    // <StartExcludes> removes days. When present, starts is rebuilt from the flag
                    // array as day indices after the loop.
                    if (reader.IsEmptyElement)
                    {
                        reader.Read();
                    }
                    else
                    {
                        if (excludedStarts == null)
                        {
                            excludedStarts = new bool[roster.DayCount];
                        }
                        reader.ReadStartElement("StartExcludes");
                        while (!reader.Name.Equals("StartExcludes"))
                        {
                            if (reader.Name.Equals("Cell"))
                            {
                                if (warnObsolete)
                                {
                                    Logger.Log("Warning: <Cell> element in <StartExcludes> is obsolete. Use <Day> instead.");
                                }
                                DayReference excluded = RosterParser.ParseDayIndexReference(reader, roster);
                                if (excluded != null)
                                {
                                    excludedStarts[excluded.DayIndex] = true;
                                }
                            }
                            else if (reader.Name.Equals("Day"))
                            {
                                DayReference excluded = RosterParser.ParseDayIndexReference(reader, roster);
                                if (excluded != null)
                                {
                                    excludedStarts[excluded.DayIndex] = true;
                                }
                            }
                            else if (reader.Name.Equals("Date"))
                            {
                                DayReference excluded = RosterParser.ParseDateReference(reader, roster);
                                if (excluded != null)
                                {
                                    excludedStarts[excluded.DayIndex] = true;
                                }
                            }
                            else if (reader.Name.Equals("DayOfWeek"))
                            {
                                DayReference excluded = RosterParser.ParseWeekdayReference(reader, roster);
                                if (excluded != null)
                                {
                                    for (int k = excluded.DayIndex; k < excludedStarts.Length; k += 7)
                                    {
                                        excludedStarts[k] = true;
                                    }
                                }
                            }
                            else
                            {
                                Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                                RosterParser.SkipElement(reader);
                            }
                        }
                        reader.ReadEndElement();
                    }
                }
                else
                {
                    // Any other child is a day term. The special values "-", "*" and "$" win over
                    // the element name; otherwise the name picks the state.
                    string value = reader.ReadElementContentAsString();
                    values.Add(value);
                    if (value.Equals("-"))
                    {
                        states.Add(DayPattern.DayState.Off);
                    }
                    else if (value.Equals("*"))
                    {
                        states.Add(DayPattern.DayState.Either);
                    }
                    else if (value.Equals("$"))
                    {
                        states.Add(DayPattern.DayState.On);
                    }
                    else if (name.Equals("Shift"))
                    {
                        states.Add(DayPattern.DayState.Single);
                    }
                    else if (name.Equals("NotShift"))
                    {
                        states.Add(DayPattern.DayState.NotSingle);
                    }
                    else if (name.Equals("ShiftGroup"))
                    {
                        states.Add(DayPattern.DayState.AnyOf);
                    }
                    else if (name.Equals("NotGroup"))
                    {
                        states.Add(DayPattern.DayState.NoneOf);
                    }
                }
            }
            reader.ReadEndElement();
            DayPattern.DayState[] dayStates = states.ToArray();
            ShiftType[] shifts = new ShiftType[dayStates.Length];
            ShiftGroup[] groups = new ShiftGroup[dayStates.Length];
            // Second pass: values for Single, NotSingle, AnyOf and NoneOf are resolved. A comma
            // list becomes a group and turns a shift state into its group form. A single ID is
            // tried in the form the element named and then in the other, switching the state to
            // match. Example: <Shift>E,L</Shift> becomes AnyOf on the group for [E, L], and
            // <ShiftGroup>E</ShiftGroup> becomes Single on E.
            for (int l = 0; l < values.Count; l++)
            {
                DayPattern.DayState state = dayStates[l];
                if (state == DayPattern.DayState.Single || state == DayPattern.DayState.NotSingle || state == DayPattern.DayState.AnyOf || state == DayPattern.DayState.NoneOf)
                {
                    string value = values[l];
                    List<string> ids = RosterParser.SplitList(value);
                    if (ids.Count == 0)
                    {
                        Logger.Log("Warning: '" + value + "' is not a defined Shift or ShiftGroup ID (" + RosterParser.DescribePosition(reader) + ").");
                        valid = false;
                    }
                    else if (ids.Count > 1)
                    {
                        ShiftGroup group = roster.GetShiftGroup(ids);
                        if (group != null)
                        {
                            groups[l] = group;
                            if (state == DayPattern.DayState.Single)
                            {
                                dayStates[l] = DayPattern.DayState.AnyOf;
                            }
                            else if (state == DayPattern.DayState.NotSingle)
                            {
                                dayStates[l] = DayPattern.DayState.NoneOf;
                            }
                        }
                        else
                        {
                            Logger.Log("Warning: '" + value + "' is not a valid list of shift type IDs (" + RosterParser.DescribePosition(reader) + ").");
                            valid = false;
                        }
                    }
                    else
                    {
                        string id = ids[0];
                        if (state == DayPattern.DayState.Single || state == DayPattern.DayState.NotSingle)
                        {
                            ShiftType shift = roster.FindShiftType(id);
                            if (shift != null)
                            {
                                shifts[l] = shift;
                            }
                            else
                            {
                                ShiftGroup group = roster.FindShiftGroup(id);
                                if (group != null)
                                {
                                    groups[l] = group;
                                    if (state == DayPattern.DayState.Single)
                                    {
                                        dayStates[l] = DayPattern.DayState.AnyOf;
                                    }
                                    else if (state == DayPattern.DayState.NotSingle)
                                    {
                                        dayStates[l] = DayPattern.DayState.NoneOf;
                                    }
                                }
                                else
                                {
                                    Logger.Log("Warning: '" + value + "' in constraint Patterns is not a defined Shift or ShiftGroup ID (" + RosterParser.DescribePosition(reader) + ").");
                                    valid = false;
                                }
                            }
                        }
                        else if (state == DayPattern.DayState.AnyOf || state == DayPattern.DayState.NoneOf)
                        {
                            ShiftGroup group = roster.FindShiftGroup(id);
                            if (group != null)
                            {
                                groups[l] = group;
                            }
                            else
                            {
                                ShiftType shift = roster.FindShiftType(id);
                                if (shift != null)
                                {
                                    shifts[l] = shift;
                                    if (state == DayPattern.DayState.AnyOf)
                                    {
                                        dayStates[l] = DayPattern.DayState.Single;
                                    }
                                    else if (state == DayPattern.DayState.NoneOf)
                                    {
                                        dayStates[l] = DayPattern.DayState.NotSingle;
                                    }
                                }
                                else
                                {
                                    Logger.Log("Warning: ShiftGroup '" + id + "', in constraint Patterns not defined (" + RosterParser.DescribePosition(reader) + ").");
                                    valid = false;
                                }
                            }
                        }
                    }
                }
            }
            // With exclusions, starts becomes every flagged day that is not excluded, as DayIndex
            // references, with all days flagged when no start was given. Example: <StartDay>
            // Monday with first index 2 in a 14-day period, and <Day>9 excluded, leaves one start
            // at day 2.
            if (excludedStarts != null)
            {
                starts.Clear();
                if (startDays == null)
                {
                    startDays = new bool[roster.DayCount];
                    for (int m = 0; m < startDays.Length; m++)
                    {
                        startDays[m] = true;
                    }
                }
                for (int day = 0; day < startDays.Length; day++)
                {
                    if (startDays[day] && !excludedStarts[day])
                    {
                        DayReference start = new DayReference();
                        start.DayIndex = day;
                        start.ReferenceKind = DayPattern.StartDayType.DayIndex;
                        starts.Add(start);
                    }
                }
            }
            else if (startDays == null)
            {
                // No start element at all gives one AnyDay start, so the pattern may begin on any
                // day.
                DayReference anyStart = new DayReference();
                anyStart.ReferenceKind = DayPattern.StartDayType.AnyDay;
                starts.Add(anyStart);
            }
            // If start elements were given but none was in range, starts is empty and the pattern
            // is dropped.
            if (valid && starts.Count > 0)
            {
                DayPattern[] result = new DayPattern[starts.Count];
                DayReference first = starts[0];
                DayPattern pattern = new DayPattern(first.DayIndex, first.ReferenceKind, dayStates, first.DayOfWeekValue, shifts, groups);
                result[0] = pattern;
                // Each further start gets a Clone of the first pattern with only its three start
                // fields replaced.
                for (int i = 1; i < starts.Count; i++)
                {
                    DayReference start = starts[i];
                    DayPattern copy = pattern.Clone();
                    copy.StartValue = start.DayIndex;
                    copy.StartType = start.ReferenceKind;
                    copy.StartWeekday = start.DayOfWeekValue;
                    result[i] = copy;
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// The element's content is ignored; everything comes from attributes. The default is a
        /// single pattern of "On", kind Constant with weight 100000, that may match zero times over the
        /// whole period. shift takes precedence over shiftGroup when both are given. If a date
        /// attribute is given as well as an index attribute, the date wins, because it is read
        /// second.
        /// </summary>
        internal static PatternRequirement ParseUseIfNeeded(XmlReader reader, Calendar roster, EmployeeData contract)
        {
            int regionStart = 0;
            int regionEnd = roster.DayCount - 1;
            bool outOfRange = false;
            // The default region is used to construct the requirement; FirstDay and LastDay are
            // set again after the attributes are read.
            PatternRequirement requirement = new PatternRequirement(regionStart, regionEnd);
            requirement.MatchMode = RosterConstraint.OptimizationSense.Maximize;
            requirement.Weight = 100000.0;
            requirement.Function = RosterConstraint.ConstraintKind.Constant;
            requirement.MatchCount = 0;
            requirement.Notes = null;
            string weightAttribute = reader.GetAttribute("weight");
            string labelAttribute = reader.GetAttribute("label");
            string functionAttribute = reader.GetAttribute("function");
            string startAttribute = reader.GetAttribute("start");
            string startDateAttribute = reader.GetAttribute("startDate");
            string endAttribute = reader.GetAttribute("end");
            string endDateAttribute = reader.GetAttribute("endDate");
            string shiftAttribute = reader.GetAttribute("shift");
            string shiftGroupAttribute = reader.GetAttribute("shiftGroup");
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                reader.ReadStartElement("UseIfNeeded");
                reader.ReadEndElement();
            }
            if (weightAttribute != null)
            {
                requirement.Weight = double.Parse(weightAttribute, RosterParser.Culture);
            }
            if (labelAttribute != null)
            {
                requirement.Description = labelAttribute;
            }
            if (functionAttribute != null)
            {
                if (functionAttribute.Equals("Linear", StringComparison.OrdinalIgnoreCase))
                {
                    requirement.Function = RosterConstraint.ConstraintKind.Linear;
                }
                else if (functionAttribute.Equals("Quadratic", StringComparison.OrdinalIgnoreCase))
                {
                    requirement.Function = RosterConstraint.ConstraintKind.Quadratic;
                }
                else if (functionAttribute.Equals("Constant", StringComparison.OrdinalIgnoreCase))
                {
                    requirement.Function = RosterConstraint.ConstraintKind.Constant;
                }
                else if (functionAttribute.Equals("Constraint", StringComparison.OrdinalIgnoreCase))
                {
                    requirement.Function = RosterConstraint.ConstraintKind.Constraint;
                }
                else
                {
                    Logger.Log("Warning: Unknown function attribute '" + functionAttribute + "' (" + RosterParser.DescribePosition(reader) + ").");
                }
            }
            // Index and date attributes are checked against the period. An out-of-range one is
            // logged and only sets outOfRange, which makes the method return null once all
            // attributes are read.
            if (startAttribute != null)
            {
                int day = int.Parse(startAttribute, RosterParser.Culture);
                if (day >= 0 && day < roster.DayCount)
                {
                    regionStart = day;
                }
                else
                {
                    Logger.Log("Warning: UseIfNeeded->RegionStart '" + day.ToString() + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                    outOfRange = true;
                }
            }
            if (startDateAttribute != null)
            {
                DateTime date = DateTime.Parse(startDateAttribute, RosterParser.Culture);
                if (roster.IsDateInRange(date))
                {
                    regionStart = roster.GetDayIndex(date);
                }
                else
                {
                    Logger.Log("Warning: UseIfNeeded->RegionStartDate '" + date.ToString(RosterParser.DateFormat, RosterParser.Culture) + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                    outOfRange = true;
                }
            }
            if (endAttribute != null)
            {
                int day = int.Parse(endAttribute, RosterParser.Culture);
                if (day >= 0 && day < roster.DayCount)
                {
                    regionEnd = day;
                }
                else
                {
                    Logger.Log("Warning: UseIfNeeded->RegionEnd '" + day.ToString() + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                    outOfRange = true;
                }
            }
            if (endDateAttribute != null)
            {
                DateTime date = DateTime.Parse(endDateAttribute, RosterParser.Culture);
                if (roster.IsDateInRange(date))
                {
                    regionEnd = roster.GetDayIndex(date);
                }
                else
                {
                    Logger.Log("Warning: UseIfNeeded->RegionEndDate '" + date.ToString(RosterParser.DateFormat, RosterParser.Culture) + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                    outOfRange = true;
                }
            }
            bool valid = true;
            DayPattern.DayState[] states = new DayPattern.DayState[1];
            ShiftType[] shifts = new ShiftType[1];
            ShiftGroup[] groups = new ShiftGroup[1];
            // With a shift attribute, one ID must be a shift type and a comma list must give a
            // group from GetShiftGroup. An attribute with no IDs gives null without a warning.
            if (shiftAttribute != null)
            {
                List<string> ids = RosterParser.SplitList(shiftAttribute);
                if (ids.Count == 1)
                {
                    ShiftType shift = roster.FindShiftType(ids[0]);
                    if (shift == null)
                    {
                        Logger.Log("Warning: ShiftType '" + shiftAttribute + "', in constraint UseIfNeeded is not defined (" + RosterParser.DescribePosition(reader) + ").");
                        valid = false;
                    }
                    else
                    {
                        states[0] = DayPattern.DayState.Single;
                        shifts[0] = shift;
                    }
                }
                else if (ids.Count > 1)
                {
                    ShiftGroup group = roster.GetShiftGroup(ids);
                    if (group == null)
                    {
                        Logger.Log("Warning: ShiftGroup '" + shiftAttribute + "', in constraint UseIfNeeded is not valid (" + RosterParser.DescribePosition(reader) + ").");
                        valid = false;
                    }
                    else
                    {
                        states[0] = DayPattern.DayState.AnyOf;
                        groups[0] = group;
                    }
                }
                else
                {
                    valid = false;
                }
            }
            else if (shiftGroupAttribute != null)
            {
                // A single shiftGroup ID is tried as a group first and then as a shift type.
                List<string> ids = RosterParser.SplitList(shiftGroupAttribute);
                if (ids.Count == 1)
                {
                    string id = ids[0];
                    ShiftGroup group = roster.FindShiftGroup(id);
                    if (group != null)
                    {
                        states[0] = DayPattern.DayState.AnyOf;
                        groups[0] = group;
                    }
                    else
                    {
                        ShiftType shift = roster.FindShiftType(id);
                        if (shift == null)
                        {
                            Logger.Log("Warning: ShiftType or ShiftGroup '" + shiftGroupAttribute + "', in constraint UseIfNeeded is not defined (" + RosterParser.DescribePosition(reader) + ").");
                            valid = false;
                        }
                        else
                        {
                            states[0] = DayPattern.DayState.Single;
                            shifts[0] = shift;
                        }
                    }
                }
                else if (ids.Count > 1)
                {
                    ShiftGroup group = roster.GetShiftGroup(ids);
                    if (group == null)
                    {
                        Logger.Log("Warning: ShiftGroup '" + shiftGroupAttribute + "', in constraint UseIfNeeded not defined (" + RosterParser.DescribePosition(reader) + ").");
                        valid = false;
                    }
                    else
                    {
                        states[0] = DayPattern.DayState.AnyOf;
                        groups[0] = group;
                    }
                }
                else
                {
                    valid = false;
                }
            }
            else
            {
                states[0] = DayPattern.DayState.On;
            }
            if (!valid || outOfRange)
            {
                return null;
            }
            if (regionEnd < regionStart)
            {
                Logger.Log("Warning: UseIfNeeded end region '" + regionEnd.ToString() + "' is before match start region '" + regionStart.ToString() + "' (" + RosterParser.DescribePosition(reader) + ").");
                return null;
            }
            DayPattern pattern = new DayPattern(0, DayPattern.StartDayType.AnyDay, states, DayOfWeek.Sunday, shifts, groups);
            requirement.FirstDay = regionStart;
            requirement.LastDay = regionEnd;
            requirement.Patterns = new List<DayPattern>
            {
                pattern
            };
            if (!contract.TryAddAssignment(requirement))
            {
                Logger.Log("Warning: Not adding constraint because the constraint will always be satisfied (" + RosterParser.DescribePosition(reader) + ").");
            }
            // The requirement is returned even when the contract refused it as always satisfied.
            return requirement;
        }

        /// <summary>
        /// Reads a date element into a Date reference carrying both the day index and the DateTime.
        /// A date outside the period is logged and gives null; the element is consumed either way.
        /// </summary>
        private static DayReference ParseDateReference(XmlReader reader, Calendar roster)
        {
            string name = reader.Name;
            string text = reader.ReadElementContentAsString();
            DateTime date = DateTime.Parse(text, RosterParser.Culture);
            if (roster.IsDateInRange(date))
            {
                DayReference reference = new DayReference();
                reference.DayIndex = roster.GetDayIndex(date);
                reference.ReferenceKind = DayPattern.StartDayType.Date;
                reference.DateValue = date;
                return reference;
            }
            Logger.Log("Warning: In element <" + name + "> '" + text + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
            return null;
        }

        /// <summary>
        /// Reads a weekday name into a Weekday reference whose DayIndex is the first day of that
        /// weekday in the period.
        /// </summary>
        private static DayReference ParseWeekdayReference(XmlReader reader, Calendar roster)
        {
            string name = reader.Name;
            string text = reader.ReadElementContentAsString();
            DayOfWeekOffset weekday = RosterParser.ParseDayOfWeek(text, name, reader, roster);
            if (weekday == null)
            {
                return null;
            }
            DayReference reference = new DayReference();
            reference.DayIndex = weekday.Offset;
            reference.DayOfWeekValue = weekday.Day;
            reference.ReferenceKind = DayPattern.StartDayType.Weekday;
            return reference;
        }

        /// <summary>
        /// Reads an integer day index; an out-of-range value is logged and gives null, and a
        /// non-integer throws from int.Parse.
        /// </summary>
        private static DayReference ParseDayIndexReference(XmlReader reader, Calendar roster)
        {
            string name = reader.Name;
            int day = int.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
            if (day >= 0 && day < roster.DayCount)
            {
                DayReference reference = new DayReference();
                reference.DayIndex = day;
                reference.ReferenceKind = DayPattern.StartDayType.DayIndex;
                return reference;
            }
            Logger.Log("Warning: In element <" + name + "> '" + day.ToString() + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
            return null;
        }

        private static PatternRequirement ParseMatchLimit(XmlReader reader, Calendar roster)
        {
            // Defaults are weight 10000, kind Constraint, count 0 and the whole period. A <Weight> without
            // a function sets kind Linear, and a <Var> sets kind ConditionalVar with the variable name in Notes.
            PatternRequirement requirement = new PatternRequirement(0, roster.DayCount - 1);
            // The start tag is consumed without a name check, and the loop stops at the end tag of
            // either <Min> or <Max>.
            reader.ReadStartElement();
            requirement.Weight = 10000.0;
            requirement.Function = RosterConstraint.ConstraintKind.Constraint;
            requirement.MatchCount = 0;
            requirement.Notes = null;
            while (!reader.Name.Equals("Max") && !reader.Name.Equals("Min"))
            {
                if (reader.Name.Equals("Count"))
                {
                    requirement.MatchCount = int.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                }
                else if (reader.Name.Equals("Weight"))
                {
                    string functionAttribute = reader.GetAttribute("function");
                    if (functionAttribute != null)
                    {
                        requirement.Function = RosterParser.ParseConstraintKind(functionAttribute, reader);
                    }
                    else
                    {
                        requirement.Function = RosterConstraint.ConstraintKind.Linear;
                    }
                    requirement.Weight = double.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                }
                else if (reader.Name.Equals("Label"))
                {
                    requirement.Description = reader.ReadElementContentAsString();
                }
                else if (reader.Name.Equals("Var"))
                {
                    // A <Weight> that follows <Var> replaces the ConditionalVar kind again, so
                    // child order decides the kind.
                    requirement.Notes = reader.ReadElementContentAsString();
                    requirement.Function = RosterConstraint.ConstraintKind.ConditionalVar;
                }
                else
                {
                    Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                    break;
                }
            }
            reader.ReadEndElement();
            return requirement;
        }

        /// <summary>
        /// Reads one &lt;DayOff&gt;: a weight attribute, an employee ID, and a day given as an
        /// index or a date. The weight attribute is required, since double.Parse throws on a
        /// missing one and the whole parse ends. The last day element wins, but any out-of-range
        /// one blocks the request. The employee ID is passed on without a lookup here.
        /// </summary>
        private static void ParseDayOff(XmlReader reader, Calendar roster)
        {
            double weight = double.Parse(reader.GetAttribute("weight"), RosterParser.Culture);
            string employeeId = null;
            int day = -1;
            bool inRange = true;
            reader.ReadStartElement("DayOff");
            while (!reader.Name.Equals("DayOff"))
            {
                if (reader.Name.Equals("EmployeeID"))
                {
                    employeeId = reader.ReadElementContentAsString();
                }
                else if (reader.Name.Equals("Day") || reader.Name.Equals("Cell"))
                {
                    day = int.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                    if (!roster.IsValidDay(day))
                    {
                        Logger.Log("Warning: Unable to request day off. Day : " + day.ToString() + " outside of scheduling range (" + RosterParser.DescribePosition(reader) + ").");
                        inRange = false;
                    }
                }
                else if (reader.Name.Equals("Date"))
                {
                    string dateText = reader.ReadElementContentAsString();
                    DateTime date = DateTime.Parse(dateText, RosterParser.Culture);
                    if (roster.IsDateInRange(date))
                    {
                        day = roster.GetDayIndex(date);
                    }
                    else
                    {
                        Logger.Log("Warning: Unable to request day off. Date : " + dateText + " outside of scheduling range (" + RosterParser.DescribePosition(reader) + ").");
                        inRange = false;
                    }
                }
                else
                {
                    Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                    break;
                }
            }
            reader.ReadEndElement();
            if (inRange && day >= 0 && employeeId != null)
            {
                roster.AddDayOffRequest(employeeId, day, weight);
            }
        }

        /// <summary>
        /// Same reading as ParseDayOff, ending in roster.AddDayOnRequest.
        /// </summary>
        private static void ParseDayOn(XmlReader reader, Calendar roster)
        {
            double weight = double.Parse(reader.GetAttribute("weight"), RosterParser.Culture);
            string employeeId = null;
            int day = -1;
            bool inRange = true;
            reader.ReadStartElement("DayOn");
            while (!reader.Name.Equals("DayOn"))
            {
                if (reader.Name.Equals("EmployeeID"))
                {
                    employeeId = reader.ReadElementContentAsString();
                }
                else if (reader.Name.Equals("Day") || reader.Name.Equals("Cell"))
                {
                    day = int.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                    if (!roster.IsValidDay(day))
                    {
                        Logger.Log("Warning: Unable to request day on. Day : " + day.ToString() + " outside of scheduling range (" + RosterParser.DescribePosition(reader) + ").");
                        inRange = false;
                    }
                }
                else if (reader.Name.Equals("Date"))
                {
                    string dateText = reader.ReadElementContentAsString();
                    DateTime date = DateTime.Parse(dateText, RosterParser.Culture);
                    if (roster.IsDateInRange(date))
                    {
                        day = roster.GetDayIndex(date);
                    }
                    else
                    {
                        Logger.Log("Warning: Unable to request day on. Date : " + dateText + " outside of scheduling range (" + RosterParser.DescribePosition(reader) + ").");
                        inRange = false;
                    }
                }
                else
                {
                    Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                    break;
                }
            }
            reader.ReadEndElement();
            if (inRange && day >= 0 && employeeId != null)
            {
                roster.AddDayOnRequest(employeeId, day, weight);
            }
        }

        /// <summary>
        /// Same shape as ParseDayOff plus a shift given as &lt;ShiftTypeID&gt; or &lt;Shift&gt;,
        /// passed to the roster as text. All four parts must be present for a request.
        /// </summary>
        private static void ParseShiftOff(XmlReader reader, Calendar roster)
        {
            double weight = double.Parse(reader.GetAttribute("weight"), RosterParser.Culture);
            string employeeId = null;
            string shiftId = null;
            int day = -1;
            bool inRange = true;
            reader.ReadStartElement("ShiftOff");
            while (!reader.Name.Equals("ShiftOff"))
            {
                if (reader.Name.Equals("EmployeeID"))
                {
                    employeeId = reader.ReadElementContentAsString();
                }
                else if (reader.Name.Equals("ShiftTypeID") || reader.Name.Equals("Shift"))
                {
                    shiftId = reader.ReadElementContentAsString();
                }
                else if (reader.Name.Equals("Day") || reader.Name.Equals("Cell"))
                {
                    day = int.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                    if (!roster.IsValidDay(day))
                    {
                        Logger.Log("Warning: Unable to request shift off. Day : " + day.ToString() + " outside of scheduling range (" + RosterParser.DescribePosition(reader) + ").");
                        inRange = false;
                    }
                }
                else if (reader.Name.Equals("Date"))
                {
                    string dateText = reader.ReadElementContentAsString();
                    DateTime date = DateTime.Parse(dateText, RosterParser.Culture);
                    if (roster.IsDateInRange(date))
                    {
                        day = roster.GetDayIndex(date);
                    }
                    else
                    {
                        Logger.Log("Warning: Unable to request shift off. Date : " + dateText + " outside of scheduling range (" + RosterParser.DescribePosition(reader) + ").");
                        inRange = false;
                    }
                }
                else
                {
                    Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                    break;
                }
            }
            reader.ReadEndElement();
            if (inRange && day >= 0 && employeeId != null && shiftId != null)
            {
                roster.AddShiftOffRequest(employeeId, shiftId, day, weight);
            }
        }

        /// <summary>
        /// Like ParseShiftOff, but the shift part may be a shift ID, a group ID, or an inline
        /// &lt;ShiftGroup&gt; list. The last such element read decides the roster call:
        /// AddShiftOnRequest for a shift, AddShiftGroupRequest with the ID or with the listed
        /// shifts for a group.
        /// </summary>
        private static void ParseShiftOn(XmlReader reader, Calendar roster)
        {
            double weight = double.Parse(reader.GetAttribute("weight"), RosterParser.Culture);
            string employeeId = null;
            int day = -1;
            bool inRange = true;
            string requestType = null;
            string shiftId = null;
            List<ShiftType> shifts = new List<ShiftType>();
            reader.ReadStartElement("ShiftOn");
            while (!reader.Name.Equals("ShiftOn"))
            {
                if (reader.Name.Equals("EmployeeID"))
                {
                    employeeId = reader.ReadElementContentAsString();
                }
                else if (reader.Name.Equals("ShiftGroupID") || reader.Name.Equals("ShiftTypeID") || reader.Name.Equals("Shift"))
                {
                    requestType = reader.Name;
                    shiftId = reader.ReadElementContentAsString();
                }
                else if (reader.Name.Equals("ShiftGroup"))
                {
                    requestType = reader.Name;
                    reader.ReadStartElement("ShiftGroup");
                    while (!reader.Name.Equals("ShiftGroup"))
                    {
                        // Listed shifts accumulate across repeated inline <ShiftGroup> elements;
                        // undefined ones are logged and skipped.
                        string name = reader.ReadElementContentAsString("Shift", "");
                        ShiftType shift = roster.FindShiftType(name);
                        if (shift == null)
                        {
                            Logger.Log("Warning: ShiftType: '" + name + " not defined (" + RosterParser.DescribePosition(reader) + ").");
                        }
                        else
                        {
                            shifts.Add(shift);
                        }
                    }
                    reader.ReadEndElement();
                }
                else if (reader.Name.Equals("Day") || reader.Name.Equals("Cell"))
                {
                    day = int.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                    if (!roster.IsValidDay(day))
                    {
                        Logger.Log("Warning: Unable to request shift on. Day : " + day.ToString() + " outside of scheduling range (" + RosterParser.DescribePosition(reader) + ").");
                        inRange = false;
                    }
                }
                else if (reader.Name.Equals("Date"))
                {
                    string dateText = reader.ReadElementContentAsString();
                    DateTime date = DateTime.Parse(dateText, RosterParser.Culture);
                    if (roster.IsDateInRange(date))
                    {
                        day = roster.GetDayIndex(date);
                    }
                    else
                    {
                        Logger.Log("Warning: Unable to request shift on. Date : " + dateText + " outside of scheduling range (" + RosterParser.DescribePosition(reader) + ").");
                        inRange = false;
                    }
                }
                else
                {
                    Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                    break;
                }
            }
            reader.ReadEndElement();
            if (inRange && day >= 0 && employeeId != null && requestType != null)
            {
                if (requestType.Equals("ShiftTypeID", StringComparison.Ordinal) || requestType.Equals("Shift", StringComparison.Ordinal))
                {
                    roster.AddShiftOnRequest(employeeId, shiftId, day, weight);
                    return;
                }
                if (requestType.Equals("ShiftGroupID", StringComparison.Ordinal))
                {
                    roster.AddShiftGroupRequest(employeeId, shiftId, day, weight);
                    return;
                }
                if (requestType.Equals("ShiftGroup", StringComparison.Ordinal))
                {
                    roster.AddShiftGroupRequest(employeeId, shifts, day, weight);
                }
            }
        }

        /// <summary>
        /// Reads one &lt;Employee&gt; under &lt;FixedAssignments&gt;: an &lt;EmployeeID&gt; first,
        /// then &lt;Assign&gt; children, each with a shift and a day. A shift of "-" fixes the day
        /// as unassigned. Assignments for an unknown employee are read and dropped.
        /// </summary>
        private static void ParseFixedAssignment(XmlReader reader, Calendar roster)
        {
            reader.ReadStartElement("Employee");
            string employeeId = reader.ReadElementContentAsString("EmployeeID", "");
            Employee employee = roster.FindEmployee(employeeId);
            if (employee == null)
            {
                Logger.Log("Warning: Employee ID: '" + employeeId + "' in FixedAssignments not defined in employees (" + RosterParser.DescribePosition(reader) + ").");
            }
            while (!reader.Name.Equals("Employee"))
            {
                bool valid = true;
                ShiftType shift = null;
                int day = -1;
                string shiftId = null;
                reader.ReadStartElement("Assign");
                while (!reader.Name.Equals("Assign"))
                {
                    if (reader.Name.Equals("Shift"))
                    {
                        shiftId = reader.ReadElementContentAsString();
                        if (!shiftId.Equals("-"))
                        {
                            shift = roster.FindShiftType(shiftId);
                            if (shift == null)
                            {
                                Logger.Log("Warning: ShiftType ID: '" + shiftId + "' in FixedAssignments not defined (" + RosterParser.DescribePosition(reader) + ").");
                                valid = false;
                            }
                        }
                    }
                    else if (reader.Name.Equals("Day") || reader.Name.Equals("Cell"))
                    {
                        day = int.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                        if (!roster.IsValidDay(day))
                        {
                            Logger.Log("Warning: Unable to make pre-assignment. Day : " + day.ToString() + " outside of scheduling range (" + RosterParser.DescribePosition(reader) + ").");
                            valid = false;
                        }
                    }
                    else if (reader.Name.Equals("Date"))
                    {
                        string dateText = reader.ReadElementContentAsString();
                        DateTime date = DateTime.Parse(dateText, RosterParser.Culture);
                        if (roster.IsDateInRange(date))
                        {
                            day = roster.GetDayIndex(date);
                        }
                        else
                        {
                            Logger.Log("Warning: Unable to make pre-assignment. Date : " + dateText + " outside of scheduling range (" + RosterParser.DescribePosition(reader) + ").");
                            valid = false;
                        }
                    }
                    else
                    {
                        Logger.Log("Warning: Unknown element <" + reader.Name + "> (" + RosterParser.DescribePosition(reader) + ").");
                        break;
                    }
                }
                reader.ReadEndElement();
                if (day >= 0 && employee != null && shiftId != null && valid)
                {
                    if (shift != null)
                    {
                        // FixedShifts is flat, with one slot per day and shift type. Example: 4
                        // shift types, day 3 and shift index 1 give slot 13.
                        employee.FixedShifts[day * roster.ShiftTypeCount() + shift.Index] = true;
                    }
                    else
                    {
                        employee.FixedUnassigned[day] = true;
                    }
                    // FixedDays marks the day as fixed whichever kind of assignment it got.
                    employee.FixedDays[day] = true;
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Each parsed group is added only if it kept at least one shift type.
        /// </summary>
        internal static void ParseShiftGroups(XmlReader reader, Calendar roster)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("ShiftGroups");
            while (!reader.Name.Equals("ShiftGroups"))
            {
                ShiftGroup group = RosterParser.ParseShiftGroup(reader, roster);
                if (group.ShiftTypes.Length != 0)
                {
                    roster.AddShiftGroup(group);
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Adds each block ParseShiftBlock accepted; rejected blocks have already been logged.
        /// </summary>
        private void ParseShiftBlocks(XmlReader reader, Calendar roster)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("ShiftBlocks");
            while (!reader.Name.Equals("ShiftBlocks"))
            {
                ShiftBlock block = RosterParser.ParseShiftBlock(reader, roster);
                if (block != null)
                {
                    roster.AddShiftBlock(block);
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Each child is read by ParseSkill and added to the roster.
        /// </summary>
        private static void ParseSkills(XmlReader reader, Calendar roster)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("Skills");
            while (!reader.Name.Equals("Skills"))
            {
                Skill skill = RosterParser.ParseSkill(reader, roster);
                roster.AddSkill(skill);
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Each child is read by ParseSkillGroup, which may also add the skills it names, and the
        /// group is then added.
        /// </summary>
        private static void ParseSkillGroups(XmlReader reader, Calendar roster)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("SkillGroups");
            while (!reader.Name.Equals("SkillGroups"))
            {
                SkillGroup group = RosterParser.ParseSkillGroup(reader, roster);
                roster.AddSkillGroup(group);
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// roster.SortShiftTypes() is called once, and only if at least one shift type was accepted, after the
        /// whole list is read.
        /// </summary>
        internal static void ParseShiftTypes(XmlReader reader, Calendar roster, bool warnObsolete)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            bool added = false;
            reader.ReadStartElement("ShiftTypes");
            while (!reader.Name.Equals("ShiftTypes"))
            {
                // Shift types rejected by ParseShiftType or by roster.AddShiftType are skipped
                // without stopping the loop.
                ShiftType shift = RosterParser.ParseShiftType(reader, roster, warnObsolete);
                if (shift != null && roster.AddShiftType(shift))
                {
                    added = true;
                }
            }
            if (added)
            {
                roster.SortShiftTypes();
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Builds one shift type. Timing comes from &lt;TimePeriods&gt; if present, otherwise from
        /// StartTime together with Duration in minutes or EndTime. Every accepted shift type ends
        /// with a TimeUnits amount: the explicit one, or the total length of its intervals in
        /// minutes. A start plus duration beyond 2880 minutes is refused.
        /// </summary>
        private static ShiftType ParseShiftType(XmlReader reader, Calendar roster, bool warnObsolete)
        {
            string id = reader.GetAttribute("ID");
            ShiftType shift = new ShiftType(id, roster);
            TimeSpan startTime = new TimeSpan(0, 0, 0, 0);
            TimeSpan endTime = new TimeSpan(0, 0, 0, 0);
            List<TimeWindow> periods = new List<TimeWindow>(2);
            int duration = 0;
            bool hasDuration = false;
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                reader.ReadStartElement("Shift");
                while (!reader.Name.Equals("Shift"))
                {
                    string name = reader.Name;
                    switch (name)
                    {
                        case "Label":
                            shift.DisplayName = reader.ReadElementContentAsString();
                            break;
                        case "Name":
                            shift.Title = reader.ReadElementContentAsString();
                            break;
                        case "Color":
                            shift.Color = reader.ReadElementContentAsString();
                            break;
                        case TimeUnitsElementName:
                            double timeUnits = double.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                            // <TimeUnits> is stored as an AllDays assignment under the TimeUnits
                            // resource, which also prevents the default below.
                            var timeUnitsAssignment = new Assignment(TimeUnitsElementName, timeUnits, Assignment.AssignmentKind.AllDays, DayOfWeek.Sunday, 0, 0);
                            shift.AddAssignment(timeUnitsAssignment);
                            roster.AddResource(TimeUnitsElementName);
                            break;
                        case "StartTime":
                            startTime = TimeSpan.Parse(reader.ReadElementContentAsString());
                            break;
                        case "EndTime":
                            endTime = TimeSpan.Parse(reader.ReadElementContentAsString());
                            break;
                        case "Duration":
                            // Duration is a whole number of minutes and, when present, replaces
                            // EndTime.
                            duration = int.Parse(reader.ReadElementContentAsString(), RosterParser.Culture);
                            hasDuration = true;
                            break;
                        case "AutoAllocate":
                            // AutoAllocate follows XML boolean rules: true, false, 1 or 0.
                            shift.IsActive = XmlConvert.ToBoolean(reader.ReadElementContentAsString());
                            break;
                        case "TimePeriods":
                            if (reader.IsEmptyElement)
                            {
                                reader.Read();
                            }
                            else
                            {
                                reader.ReadStartElement("TimePeriods");
                                while (!reader.Name.Equals("TimePeriods"))
                                {
                                    TimeWindow period = RosterParser.ParseTimePeriod(reader, roster);
                                    periods.Add(period);
                                }
                                reader.ReadEndElement();
                            }
                            break;
                        case "Resources":
                            if (reader.IsEmptyElement)
                            {
                                reader.Read();
                            }
                            else
                            {
                                reader.ReadStartElement("Resources");
                                RosterParser.ParseResources(reader, roster, shift, warnObsolete);
                                reader.ReadEndElement();
                            }
                            break;
                        default:
                            Logger.Log("Warning: Unknown element <" + name + "> in <ShiftType> (" + RosterParser.DescribePosition(reader) + ").");
                            RosterParser.SkipElement(reader);
                            break;
                    }
                }
                reader.ReadEndElement();
            }
            // StartTime, EndTime and Duration are used only when no <TimePeriods> interval was
            // read.
            if (periods.Count == 0)
            {
                if (hasDuration)
                {
                    TimeSpan end = startTime.Add(new TimeSpan(0, duration, 0));
                    // 2880 minutes is two days from the midnight before the start. Example: start
                    // 22:00 with duration 1560 ends at exactly 48:00 and is kept; one more minute
                    // is refused.
                    if (end.TotalMinutes > 2880.0)
                    {
                        Logger.Log("Warning: ShiftType '" + id + "' spans two midnights. ShiftTypes which finish two days or more after they start are not currently supported (" + RosterParser.DescribePosition(reader) + ").");
                        return null;
                    }
                    periods.Add(new TimeWindow(startTime, end));
                }
                else
                {
                    periods.Add(new TimeWindow(startTime, endTime));
                }
            }
            shift.SetIntervals(periods.ToArray());
            // A <Resource> with no ID counts as TimeUnits too, since ParseResources gives it that
            // name.
            bool needsTimeUnits = true;
            foreach (Assignment assignment in shift.Assignments)
            {
                if (assignment.SkillName.Equals(TimeUnitsElementName, StringComparison.Ordinal))
                {
                    needsTimeUnits = false;
                    break;
                }
            }
            if (needsTimeUnits)
            {
                // default time units: the total length of the shift in minutes
                double totalMinutes = 0.0;
                // Example: one interval from 07:00 to 15:00 gives 480 units, and two intervals of
                // 4 hours each also give 480.
                for (int i = 0; i < shift.GetIntervalCount(); i++)
                {
                    TimeWindow period = shift.GetInterval(i);
                    TimeSpan length = period.End.Subtract(period.Start);
                    totalMinutes += length.TotalMinutes;
                }
                var defaultAssignment = new Assignment(TimeUnitsElementName, totalMinutes, Assignment.AssignmentKind.AllDays, DayOfWeek.Sunday, 0, 0);
                shift.AddAssignment(defaultAssignment);
                roster.AddResource(TimeUnitsElementName);
            }
            return shift;
        }

        /// <summary>
        /// Reads &lt;Resource&gt; children until &lt;/Resources&gt;, each with an amount as content
        /// and optional restrictions. DayOfWeek, Cell, Day and Date attributes each add their own
        /// assignment, so one element can give several; with none the amount applies on all days.
        /// An out-of-range restriction is logged and adds nothing, yet still counts as a
        /// restriction, so no all-days assignment is made. Every resource ID is registered with the
        /// roster.
        /// </summary>
        internal static void ParseResources(XmlReader reader, Calendar roster, ShiftType shift, bool warnObsolete)
        {
            while (!reader.Name.Equals("Resources"))
            {
                string resourceId = reader.GetAttribute("ID");
                string dayOfWeekAttribute = reader.GetAttribute("DayOfWeek");
                string cellAttribute = reader.GetAttribute("Cell");
                string dayAttribute = reader.GetAttribute("Day");
                string dateAttribute = reader.GetAttribute("Date");
                if (resourceId == null)
                {
                    resourceId = TimeUnitsElementName;
                }
                bool restricted = false;
                // Attributes are saved before the content is read, and the named read throws on a
                // child other than <Resource>.
                double amount = double.Parse(reader.ReadElementContentAsString("Resource", ""), RosterParser.Culture);
                if (dayOfWeekAttribute != null)
                {
                    restricted = true;
                    DayOfWeekOffset weekday = RosterParser.ParseDayOfWeek(dayOfWeekAttribute, "DayOfWeek", reader, roster);
                    if (weekday != null)
                    {
                        var assignment = new Assignment(resourceId, amount, Assignment.AssignmentKind.ByWeekday, weekday.Day, weekday.Offset, 0);
                        shift.AddAssignment(assignment);
                    }
                }
                if (cellAttribute != null)
                {
                    if (warnObsolete)
                    {
                        Logger.Log("Warning: 'Cell' attribute in element <Resources> is obsolete. Use 'Day' instead.");
                    }
                    restricted = true;
                    int cell = int.Parse(cellAttribute, RosterParser.Culture);
                    if (cell < 0 || cell >= roster.DayCount)
                    {
                        Logger.Log("Warning: Cell '" + cell.ToString() + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                    }
                    else
                    {
                        var assignment = new Assignment(resourceId, amount, Assignment.AssignmentKind.ByDate, DayOfWeek.Sunday, 0, cell);
                        shift.AddAssignment(assignment);
                    }
                }
                if (dayAttribute != null)
                {
                    restricted = true;
                    int day = int.Parse(dayAttribute, RosterParser.Culture);
                    if (day < 0 || day >= roster.DayCount)
                    {
                        Logger.Log("Warning: Day '" + day.ToString() + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                    }
                    else
                    {
                        var assignment = new Assignment(resourceId, amount, Assignment.AssignmentKind.ByDate, DayOfWeek.Sunday, 0, day);
                        shift.AddAssignment(assignment);
                    }
                }
                if (dateAttribute != null)
                {
                    restricted = true;
                    DateTime date = DateTime.Parse(dateAttribute, RosterParser.Culture);
                    if (!roster.IsDateInRange(date))
                    {
                        Logger.Log("Warning: Date '" + dateAttribute + "' is outside of the planning period (" + RosterParser.DescribePosition(reader) + ").");
                    }
                    else
                    {
                        int day = roster.GetDayIndex(date);
                        var assignment = new Assignment(resourceId, amount, Assignment.AssignmentKind.ByDate, DayOfWeek.Sunday, 0, day);
                        shift.AddAssignment(assignment);
                    }
                }
                if (!restricted)
                {
                    var assignment = new Assignment(resourceId, amount, Assignment.AssignmentKind.AllDays, DayOfWeek.Sunday, 0, 0);
                    shift.AddAssignment(assignment);
                }
                roster.AddResource(resourceId);
            }
        }

        /// <summary>
        /// Wraps ParsePairings with the section tags; an empty element is stepped over.
        /// </summary>
        private static void ParseEmployeePairings(XmlReader reader, Calendar roster, bool warnObsolete)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("EmployeePairings");
            RosterParser.ParsePairings(reader, roster, warnObsolete);
            reader.ReadEndElement();
        }

        /// <summary>
        /// The four request-section parsers step over an empty section, or read each child with the
        /// matching single-request parser until the section's end tag.
        /// </summary>
        internal static void ParseDayOffRequests(XmlReader reader, Calendar roster)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("DayOffRequests");
            while (!reader.Name.Equals("DayOffRequests"))
            {
                RosterParser.ParseDayOff(reader, roster);
            }
            reader.ReadEndElement();
        }

        internal static void ParseDayOnRequests(XmlReader reader, Calendar roster)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("DayOnRequests");
            while (!reader.Name.Equals("DayOnRequests"))
            {
                RosterParser.ParseDayOn(reader, roster);
            }
            reader.ReadEndElement();
        }

        internal static void ParseShiftOffRequests(XmlReader reader, Calendar roster)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("ShiftOffRequests");
            while (!reader.Name.Equals("ShiftOffRequests"))
            {
                RosterParser.ParseShiftOff(reader, roster);
            }
            reader.ReadEndElement();
        }

        internal static void ParseShiftOnRequests(XmlReader reader, Calendar roster)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("ShiftOnRequests");
            while (!reader.Name.Equals("ShiftOnRequests"))
            {
                RosterParser.ParseShiftOn(reader, roster);
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// HasFixedAssignments is set once per &lt;Employee&gt; child, even if none of its
        /// assignments was accepted.
        /// </summary>
        internal static void ParseFixedAssignments(XmlReader reader, Calendar roster)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement("FixedAssignments");
            while (!reader.Name.Equals("FixedAssignments"))
            {
                RosterParser.ParseFixedAssignment(reader, roster);
                roster.HasFixedAssignments = true;
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Formats the reader's line and column for warnings. XmlReader.Create returns readers that
        /// implement IXmlLineInfo. Positions count from the start of the text, because each reader
        /// made after a rewind starts there.
        /// </summary>
        private static string DescribePosition(XmlReader reader)
        {
            IXmlLineInfo lineInfo = reader as IXmlLineInfo;
            return "line " + lineInfo.LineNumber.ToString() + ", pos " + lineInfo.LinePosition.ToString();
        }

        /// <summary>
        /// reader.Skip moves past the current element with all its children, landing on the node
        /// after its end tag.
        /// </summary>
        private static void SkipElement(XmlReader reader)
        {
            reader.Skip();
        }

        /// <summary>
        /// Function and weight for each of the four cover cases. A case missing from the file keeps
        /// Constraint with weight 0.
        /// </summary>
        private class CoverWeightSettings
        {
            internal Objective.FunctionKind PrefUnderFunction = Objective.FunctionKind.Constraint;

            internal double PrefUnderWeight;

            internal Objective.FunctionKind PrefOverFunction = Objective.FunctionKind.Constraint;

            internal double PrefOverWeight;

            internal Objective.FunctionKind MinUnderFunction = Objective.FunctionKind.Constraint;

            internal double MinUnderWeight;

            internal Objective.FunctionKind MaxOverFunction = Objective.FunctionKind.Constraint;

            internal double MaxOverWeight;
        }

        /// <summary>
        /// One start or day position as parsed. DayIndex is the index in the period: the first
        /// matching day for a weekday, and 0 for the AnyDay start. ReferenceKind tells whether
        /// DateValue or DayOfWeekValue also applies.
        /// </summary>
        private class DayReference
        {
            internal DateTime DateValue;

            internal DayOfWeek DayOfWeekValue;

            internal int DayIndex;

            internal DayPattern.StartDayType ReferenceKind;
        }

        /// <summary>
        /// Pairs a weekday with its first day index in the period, as returned by
        /// roster.FirstDayIndex.
        /// </summary>
        private class DayOfWeekOffset
        {
            internal DayOfWeek Day;

            internal int Offset;

            internal DayOfWeekOffset(DayOfWeek day, int offset)
            {
                this.Day = day;
                this.Offset = offset;
            }
        }

        /// <summary>
        /// One cover limit while a &lt;Cover&gt; is read. Defaults are limit −1.0, function
        /// Constraint, active, and direction Maximum. ParseCoverSpec overwrites the limit, and
        /// ParseCover sets the direction.
        /// </summary>
        private class CoverSpec
        {
            internal double Weight;

            internal double Limit = -1.0;

            internal Objective.FunctionKind Function = Objective.FunctionKind.Constraint;

            internal bool IsActive = true;

            internal Objective.Sense Direction = Objective.Sense.Maximum;

            internal bool IsPreferred;

            /// <summary>
            /// Copies every field; used to make the Minimum half of a &lt;Preferred&gt; pair.
            /// </summary>
            internal CoverSpec Copy()
            {
                CoverSpec copy = new CoverSpec();
                copy.Limit = this.Limit;
                copy.Function = this.Function;
                copy.Weight = this.Weight;
                copy.IsActive = this.IsActive;
                copy.Direction = this.Direction;
                copy.IsPreferred = this.IsPreferred;
                return copy;
            }
        }

        /// <summary>
        /// Result of ParseShiftFilter: the resolved shifts, null when none were given, and whether
        /// the text was valid.
        /// </summary>
        private class ShiftFilterResult
        {
            internal List<ShiftType> Shifts;

            internal bool IsValid;

            internal ShiftFilterResult(bool isValid, List<ShiftType> shifts)
            {
                this.IsValid = isValid;
                this.Shifts = shifts;
            }
        }
    }
}
