// Stand-in for the ShiftSolver engine: its own
// plain XML problem and solution files, their readers and writer, and its log.
//
// Problem (all times of day HH:mm; From/To/Start are slots of the day, lengths in slots):
// <ShiftSolverProblem>
//  <StartDate>2024-01-01</StartDate><Days>7</Days><DayStart>08:00</DayStart><SlotsPerDay>16</SlotsPerDay><SlotMinutes>30</SlotMinutes>
//  <PenaltyLabelPrefix>...</PenaltyLabelPrefix>        (optional: prefix of the penalty labels the solver's summary sums)
//  <Skills><Skill ID="S1" Label="Nurse"/></Skills>
//  <Tasks><Task ID="T1" Label="Desk" Color="LightBlue" Skill="S1" AutoAssign="true"/></Tasks>
//  <TaskGroups><TaskGroup ID="G1" Tasks="T1 T2"/></TaskGroups>
//  <ShiftTypes><ShiftType ID="E" Label="Early" Color="Yellow" MinStart="06:00" MaxStart="09:00" MinEnd="12:00" MaxEnd="17:00" MinLength="04:00" MaxLength="09:00"/></ShiftTypes>
//  <Dependencies><Dependency Task="T1" Lead="Setup" LeadMinutes="15" Trail="Handover" TrailMinutes="10"/></Dependencies>
//  <Contracts><Contract ID="FT" MinShiftLength="2" MaxShiftLength="16" MinRestMinutes="660" MaxDays="5" AllowSplit="false"
//    MinSplitMinutes="60" MaxSplitMinutes="240" BreakAfter="12" BreakLength="1" Weight="10" RequiredTask="T1" MaxTaskChanges="2"
//    BarredTasks="T2" FixedDependent="T1>T2"/></Contracts>
//  <Employees><Employee ID="E1" Contract="FT" Skills="S1" Group="A"/></Employees>
//  <Cover><Requirement Task="T1" (or TaskGroup="G1") Skill="S1" (or Skills="S1 S2") Day="0" From="0" To="7" Min="1" Max="2"
//    Weight="100" Function="Linear" Label="Morning desk"/></Cover>
// </ShiftSolverProblem>
// Solution: <ShiftSolverSolution><ProblemFile>p.xml</ProblemFile>
//  <Employee ID="E1"><Shift Day="0" Start="0" Tasks="T1 T1 - T1" Fixed="false"/></Employee></ShiftSolverSolution>
//  ("-" is an unassigned slot inside a shift; several Shift elements on one day make a split shift).
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace ShiftSolver
{
    /// <summary>Where the engine's readers write their messages.</summary>
    public static class ShiftSolverLog
    {
        public static TextWriter Output { get; set; } = Console.Out;
    }

    /// <summary>Reads a problem file; null (with the reason in the log) when it cannot be read.</summary>
    public class ShiftProblemReader
    {
        public RosterDays Read(StreamReader reader)
        {
            try
            {
                return Parse(XDocument.Load(reader).Root);
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException || ex is InvalidDataException || ex is OverflowException || ex is ArgumentException)
            {
                ShiftSolverLog.Output.WriteLine("Error: " + ex.Message);
                return null;
            }
        }

        private static RosterDays Parse(XElement root)
        {
            if (root == null || root.Name.LocalName != "ShiftSolverProblem")
                throw new InvalidDataException("The root element is not ShiftSolverProblem.");
            RosterDays days = new RosterDays();
            days.StartDate = DateTime.ParseExact(Required(root, "StartDate"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            int dayCount = int.Parse(Required(root, "Days"), CultureInfo.InvariantCulture);
            TimeSpan dayStart = Time((string)root.Element("DayStart") ?? "00:00");
            int slotsPerDay = int.Parse(Required(root, "SlotsPerDay"), CultureInfo.InvariantCulture);
            days.SlotMinutes = int.Parse((string)root.Element("SlotMinutes") ?? "30", CultureInfo.InvariantCulture);
            days.PenaltyLabelPrefix = (string)root.Element("PenaltyLabelPrefix");
            days.Days = new RosterDay[dayCount];
            for (int i = 0; i < dayCount; i++)
                days.Days[i] = new RosterDay { start = days.StartDate.AddDays(i).Add(dayStart), count = slotsPerDay, FirstColumn = i * slotsPerDay, NextFirstSlot = (i + 1) * slotsPerDay };
            days.ColumnCount = dayCount * slotsPerDay;

            foreach (XElement e in Items(root, "Skills", "Skill"))
                days.Skills[Attr(e, "ID")] = new LookupItem { caption = (string)e.Attribute("Label") ?? Attr(e, "ID") };
            foreach (XElement e in Items(root, "Tasks", "Task"))
                days.Activities.Add(new Activity
                {
                    Index = days.Activities.Count, Code = Attr(e, "ID"), Name = (string)e.Attribute("Label") ?? Attr(e, "ID"),
                    ColorText = (string)e.Attribute("Color") ?? "LightGray", Skill = Skill(days, (string)e.Attribute("Skill")),
                    AutoAssign = (bool?)e.Attribute("AutoAssign") ?? true,
                });
            days.Unassigned.Index = days.Activities.Count;
            foreach (XElement e in Items(root, "TaskGroups", "TaskGroup"))
                days.TaskGroups.Add(new ValueList { Id = Attr(e, "ID"), els = Attr(e, "Tasks").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(t => Task(days, t)).ToArray() });
            foreach (XElement e in Items(root, "ShiftTypes", "ShiftType"))
            {
                ShiftInfo shiftType = e.Attribute("MinStart") == null && e.Attribute("MinLength") == null ? new ShiftInfo() : new BoundedShiftType
                {
                    Bounds = new ShiftBounds
                    {
                        MinStart = Ticks(e, "MinStart", 0), MaxStart = Ticks(e, "MaxStart", TimeSpan.TicksPerDay), MinEnd = Ticks(e, "MinEnd", 0),
                        MaxEnd = Ticks(e, "MaxEnd", 2 * TimeSpan.TicksPerDay), MinLength = Ticks(e, "MinLength", 0), MaxLength = Ticks(e, "MaxLength", TimeSpan.TicksPerDay),
                    },
                };
                shiftType.Name = Attr(e, "ID");
                shiftType.Label = (string)e.Attribute("Label") ?? shiftType.Name;
                shiftType.Color = (string)e.Attribute("Color") ?? "LightGray";
                days.ShiftTypes.Add(shiftType);
            }
            foreach (XElement e in Items(root, "Dependencies", "Dependency"))
                days.TaskDependencies.Add(new TaskDependency
                {
                    Activity = Task(days, Attr(e, "Task")), LeadActivity = (string)e.Attribute("Lead") ?? "", LeadMinutes = (double?)e.Attribute("LeadMinutes") ?? 0,
                    TrailActivity = (string)e.Attribute("Trail") ?? "", TrailMinutes = (double?)e.Attribute("TrailMinutes") ?? 0,
                });
            Dictionary<string, ContractRules> contracts = new Dictionary<string, ContractRules>();
            foreach (XElement e in Items(root, "Contracts", "Contract"))
            {
                ContractRules contract = new ContractRules
                {
                    Id = Attr(e, "ID"), MinShiftLength = (int?)e.Attribute("MinShiftLength") ?? 1, MaxShiftLength = (int?)e.Attribute("MaxShiftLength") ?? int.MaxValue,
                    MinRestMinutes = (int?)e.Attribute("MinRestMinutes") ?? 0, MaxDays = (int?)e.Attribute("MaxDays") ?? int.MaxValue,
                    AllowSplit = (bool?)e.Attribute("AllowSplit") ?? false, MinSplitMinutes = (int?)e.Attribute("MinSplitMinutes") ?? 0,
                    MaxSplitMinutes = (int?)e.Attribute("MaxSplitMinutes") ?? int.MaxValue, BreakAfter = (int?)e.Attribute("BreakAfter") ?? 0,
                    BreakLength = (int?)e.Attribute("BreakLength") ?? 0, Weight = (double?)e.Attribute("Weight") ?? 1,
                    MaxTaskChanges = (int?)e.Attribute("MaxTaskChanges") ?? -1,
                };
                if (e.Attribute("RequiredTask") != null)
                    contract.RequiredTask = Task(days, Attr(e, "RequiredTask")).Index;
                foreach (string task in ((string)e.Attribute("BarredTasks") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    contract.BarredTasks.Add(Task(days, task).Index);
                foreach (string pair in ((string)e.Attribute("FixedDependent") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = pair.Split('>');
                    if (parts.Length != 2)
                        throw new InvalidDataException("FixedDependent '" + pair + "' is not of the form Task>NextTask.");
                    contract.FixedDependent.Add((Task(days, parts[0]).Index, Task(days, parts[1]).Index));
                }
                contracts[contract.Id] = contract;
            }
            foreach (XElement e in Items(root, "Employees", "Employee"))
            {
                RowFlagSet employee = new RowFlagSet(days, Attr(e, "ID"));
                if (!contracts.TryGetValue(Attr(e, "Contract"), out employee.Contract))
                    throw new InvalidDataException("Employee " + employee.Id + ": unknown contract '" + Attr(e, "Contract") + "'.");
                employee.Skills = ((string)e.Attribute("Skills") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => Skill(days, s)).ToArray();
                if (e.Attribute("Group") != null)
                    employee.Group = new EmployeeGroup { Name = Attr(e, "Group") };
                days.Employees.Add(employee);
            }
            foreach (XElement e in Items(root, "Cover", "Requirement"))
                AddRequirement(days, e);
            days.Complete();
            foreach (RowFlagSet employee in days.Employees)
                employee.Complete();
            foreach (CellReference requirement in days.Requirements)
                requirement.Complete(days.ColumnCount);
            return days;
        }

        private static void AddRequirement(RosterDays days, XElement e)
        {
            CellReference requirement = new CellReference();
            if (e.Attribute("TaskGroup") != null)
            {
                requirement.LineKind = CellReference.CellKind.Shift;
                requirement.LineIndex = days.TaskGroups.FindIndex(g => g.Id == Attr(e, "TaskGroup"));
                if (requirement.LineIndex < 0)
                    throw new InvalidDataException("Unknown task group '" + Attr(e, "TaskGroup") + "'.");
            }
            else
            {
                requirement.LineKind = CellReference.CellKind.Activity;
                requirement.LineIndex = Task(days, Attr(e, "Task")).Index;
            }
            if (e.Attribute("Skill") != null)
            {
                requirement.Filter = CellReference.FilterKind.Group;
                requirement.SkillIds = Skill(days, Attr(e, "Skill"));
            }
            else if (e.Attribute("Skills") != null)
            {
                requirement.Filter = CellReference.FilterKind.RoleSet;
                requirement.SkillIds = string.Join(" ", Attr(e, "Skills").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => Skill(days, s)));
            }
            requirement.Day = (int)e.Attribute("Day");
            if (requirement.Day < 0 || requirement.Day >= days.DayCount)
                throw new InvalidDataException("Requirement day " + requirement.Day + " is outside the period.");
            RosterDay day = days.Days[requirement.Day];
            int from = (int?)e.Attribute("From") ?? 0, to = (int?)e.Attribute("To") ?? day.GetColumnCount() - 1;
            if (from < 0 || to >= day.GetColumnCount() || from > to)
                throw new InvalidDataException("Requirement slots " + from + "-" + to + " are outside the day.");
            requirement.FromColumn = day.FirstColumn + from;
            requirement.ToColumn = day.FirstColumn + to;
            requirement.Min = (double?)e.Attribute("Min") ?? -1;
            requirement.Max = (double?)e.Attribute("Max") ?? -1;
            requirement.Weight = (double?)e.Attribute("Weight") ?? 1;
            requirement.Function = Enum.Parse<CostFunction>((string)e.Attribute("Function") ?? "Linear");
            requirement.Label = (string)e.Attribute("Label") ?? "";
            days.Requirements.Add(requirement);
            foreach ((TermKind kind, double value) in new[] { (TermKind.Min, requirement.Min), (TermKind.Max, requirement.Max) })
                if (value >= 0)
                    days.CoverTerms.Add(new SlotCoverTerm
                    {
                        FromSlot = from, ToSlot = to, Filter = requirement.Filter, SkillIds = requirement.SkillIds, LineKind = requirement.LineKind, LineIndex = requirement.LineIndex,
                        Kind = kind, Value = value, Label = requirement.Label, Weight = requirement.Weight, Function = requirement.Function,
                    });
        }

        private static IEnumerable<XElement> Items(XElement root, string list, string item) => root.Element(list)?.Elements(item) ?? Enumerable.Empty<XElement>();

        private static string Required(XElement root, string name) => (string)root.Element(name) ?? throw new InvalidDataException("Missing element " + name + ".");

        private static string Attr(XElement e, string name) => (string)e.Attribute(name) ?? throw new InvalidDataException(e.Name.LocalName + " lacks attribute " + name + ".");

        private static TimeSpan Time(string text) => TimeSpan.ParseExact(text, @"hh\:mm", CultureInfo.InvariantCulture);

        private static long Ticks(XElement e, string name, long otherwise)
        {
            string text = (string)e.Attribute(name);
            if (text == null)
                return otherwise;
            // An end past midnight may be written as e.g. 26:00.
            string[] parts = text.Split(':');
            return new TimeSpan(int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture), 0).Ticks;
        }

        internal static Activity Task(RosterDays days, string id) => days.Activities.Find(a => a.Code == id) ?? throw new InvalidDataException("Unknown task '" + id + "'.");

        private static string Skill(RosterDays days, string id)
        {
            if (id != null && !days.Skills.ContainsKey(id))
                throw new InvalidDataException("Unknown skill '" + id + "'.");
            return id;
        }
    }

    /// <summary>A solution file as read: the problem it names and its employees' shifts.</summary>
    public class ShiftSolution
    {
        private readonly XElement root;

        internal ShiftSolution(XElement root) => this.root = root;

        /// <summary>The problem file named by the solution (relative to the solution's folder).</summary>
        public string GetProblemPath() => (string)root.Element("ProblemFile") ?? throw new InvalidDataException("The solution names no ProblemFile.");

        /// <summary>Puts the solution's shifts on a roster of its problem.</summary>
        public void ApplyTo(RosterDataSet roster)
        {
            RosterDays days = roster.GetDays();
            foreach (XElement e in root.Elements("Employee"))
            {
                string id = (string)e.Attribute("ID");
                RuleSet ruleSet = roster.RuleSets.FirstOrDefault(r => r.Flags.Id == id) ?? throw new InvalidDataException("Unknown employee '" + id + "'.");
                foreach (IGrouping<int, XElement> shifts in e.Elements("Shift").GroupBy(s => (int)s.Attribute("Day")))
                {
                    int day = shifts.Key;
                    if (day < 0 || day >= days.DayCount)
                        throw new InvalidDataException("Employee " + id + ": day " + day + " is outside the period.");
                    List<ShiftRequirements> parts = new List<ShiftRequirements>();
                    foreach (XElement s in shifts)
                    {
                        int[] codes = ((string)s.Attribute("Tasks") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries)
                            .Select(t => t == "-" ? days.Unassigned.Index : ShiftProblemReader.Task(days, t).Index).ToArray();
                        int start = days.Days[day].FirstColumn + (int)s.Attribute("Start");
                        if (codes.Length == 0 || start < days.Days[day].FirstColumn || start + codes.Length > days.Days[day].EndColumn)
                            throw new InvalidDataException("Employee " + id + ": a shift on day " + day + " is empty or runs outside the day.");
                        ShiftRequirements part = new ShiftRequirements(start, 0, 0);
                        part.Fill(codes, 0, codes.Length, days.Unassigned.Index);
                        parts.Add(part);
                    }
                    Assignment assignment = Assignment.Create(parts, day, days);
                    ruleSet.Place(assignment);
                    if (shifts.Any(s => (bool?)s.Attribute("Fixed") == true))
                    {
                        assignment.State = AssignmentState.Fixed;
                        ruleSet.Flags.FixedDays[day] = assignment;
                    }
                }
            }
        }

        /// <summary>Writes a roster as a solution file (naming the problem file when one is given).</summary>
        internal static void Write(RosterDataSet roster, TextWriter writer, string problemFile)
        {
            RosterDays days = roster.GetDays();
            XElement root = new XElement("ShiftSolverSolution");
            if (problemFile != null)
                root.Add(new XElement("ProblemFile", problemFile));
            foreach (RuleSet ruleSet in roster.RuleSets)
            {
                XElement employee = new XElement("Employee", new XAttribute("ID", ruleSet.Flags.Id));
                foreach (Assignment assignment in ruleSet.DayAssignments)
                    if (assignment != null)
                        foreach (ShiftRequirements part in assignment.Shifts)
                        {
                            XElement shift = new XElement("Shift", new XAttribute("Day", assignment.DayIndex), new XAttribute("Start", part.StartColumn - days.Days[assignment.DayIndex].FirstColumn),
                                new XAttribute("Tasks", string.Join(" ", part.ToCodes().Select(c => c == days.Unassigned.Index ? "-" : days.GetActivity(c).Code))));
                            if (ruleSet.Flags.FixedDays[assignment.DayIndex] == assignment)
                                shift.Add(new XAttribute("Fixed", true));
                            employee.Add(shift);
                        }
                root.Add(employee);
            }
            new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(writer);
        }
    }

    /// <summary>Reads a solution file; null (with the reason in the log) when it cannot be read.</summary>
    public class ShiftSolutionReader
    {
        public ShiftSolution Read(StreamReader reader)
        {
            try
            {
                XElement root = XDocument.Load(reader).Root;
                if (root.Name.LocalName != "ShiftSolverSolution")
                    throw new InvalidDataException("The root element is not ShiftSolverSolution.");
                return new ShiftSolution(root);
            }
            catch (Exception ex) when (ex is XmlException || ex is InvalidDataException)
            {
                ShiftSolverLog.Output.WriteLine("Error: " + ex.Message);
                return null;
            }
        }
    }

    /// <summary>Exports a roster.</summary>
    public static class SolutionExport
    {
        /// <summary>Writes the roster as a solution file naming the given problem path.</summary>
        public static void Write(SolverInput input, string fileName, string problemPath)
        {
            using StreamWriter writer = new StreamWriter(fileName);
            ShiftSolution.Write(input.GetDataSet(), writer, problemPath);
        }
    }
}
