/*
 * Holds every part of a rostering problem and assigns each one its index. The parser adds parts
 * through the Add, Find and Get methods. Duplicates are logged and dropped, and each index is the
 * insertion position. Complete must run after all shift types, time periods, employees, variables
 * and rules exist, because it sizes its tables from the counts at that moment. It then derives the
 * cover rows, the block cover, the pattern index and the rule index that scoring reads.
 * RelaxHardConstraints and RestoreHardConstraints switch every hard requirement to a weighted soft
 * one and back, and share the hardRelaxed flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Rostering2;

namespace Rostering {
	/// <summary>
	/// The problem read from a scheduling period file: the days, shift types, employees, groups,
	/// blocks, skills and every requirement on them. RosterParser fills it through the Add and
	/// Set methods, and Complete builds the lookup tables a Roster scores with.
	/// </summary>
	public class Calendar {
		/// <summary>
		/// One shared generator for the whole process, not seeded per calendar.
		/// </summary>
		internal static Random Rng = new Random();
		internal string FilePath;
		/// <summary>
		/// Number of days from the first to the last day, both included.
		/// </summary>
		internal readonly int DayCount;
		private readonly DateTime startDate;
		private readonly DateTime endDate;
		/// <summary>
		/// Position in this array equals each shift type's Index, which per-day arrays use as an
		/// offset.
		/// </summary>
		private ShiftType[] shiftTypes = new ShiftType[0];
		private List<Employee> employees = new List<Employee>();
		private List<ShiftGroup> shiftGroups = new List<ShiftGroup>();
		private Dictionary<string, ShiftBlock> shiftBlocks = new Dictionary<string, ShiftBlock>();
		private Dictionary<string, Skill> skills = new Dictionary<string, Skill>();
		private Dictionary<string, SkillGroup> skillGroups = new Dictionary<string, SkillGroup>();
		private List<SlotEntry> slots = new List<SlotEntry>();
		private Dictionary<string, int> coverResources = new Dictionary<string, int>();
		private List<RosterConstraint> constraints = new List<RosterConstraint>();
		/// <summary>
		/// Smallest and largest soft weight registered; the minimum stays negative until a weight is
		/// registered.
		/// </summary>
		internal double MinimumWeight = -1;
		/// <summary>
		/// Starts at 0, so the largest registered weight is never reported below 0.
		/// </summary>
		internal double MaximumWeight;
		internal Dictionary<string, int> Resources = new Dictionary<string, int>();
		internal ObjectiveBuilder Cover;
		internal List<Constraint> Pairings = new List<Constraint>();
		internal Formula[] Rules = new Formula[0];
		/// <summary>
		/// [employee][day]: the rules whose variables read that employee on that day; null where
		/// none do.
		/// </summary>
		internal Formula[][][] RulesByEmployeeDay;
		internal Dictionary<string, Employee>[] RuleNeighbours;
		internal List<SchedulePattern> Variables = new List<SchedulePattern>();
		/// <summary>
		/// [employee][day][shift]: the variables that read that cell; null where none do.
		/// </summary>
		internal SchedulePattern[][][][] PatternIndex;
		/// <summary>
		/// One mask per shift group, in group order, true at the Index of each member shift type.
		/// </summary>
		internal List<bool[]> ShiftGroupMasks = new List<bool[]>();
		internal CoverRequirement[] BlockRequirements = new CoverRequirement[0];
		internal CoverRequirement[][] BlockRequirementsByDay;
		internal bool[][] BlockEligibility;
		/// <summary>
		/// [employee][objective]: whether the employee has the skill the cover objective asks for.
		/// </summary>
		internal bool[][] CoverEligibility;
		/// <summary>
		/// Set only when a relax call actually turned something, so Restore runs for the same call
		/// that relaxed.
		/// </summary>
		private bool hardRelaxed;
		internal bool HasFixedAssignments;
		internal bool HasNextDayCover;

		internal Calendar(DateTime firstDay, DateTime lastDay) {
			startDate = firstDay;
			endDate = lastDay;
			// The subtraction counts the days between the two ends and the + 1 adds the last day:
			// a Monday-to-Sunday period gives 6 + 1 = 7. The cast drops any fraction left by
			// differing times of day.
			DayCount = (int)(lastDay - firstDay).TotalDays + 1;
			Cover = new ObjectiveBuilder(this);
		}

		internal static string Format(double value) {
			// Invariant culture keeps a point as the decimal separator whatever the machine locale
			// is.
			return value.ToString(CultureInfo.InvariantCulture);
		}

		internal bool HasPairings {
			get {
				return Pairings.Count > 0;
			}
		}

		internal bool HasBlockCover {
			get {
				return BlockRequirements.Length > 0;
			}
		}

		internal DateTime GetStartDate() {
			return startDate;
		}

		internal DateTime GetDate(int day) {
			return startDate.AddDays(day);
		}

		internal bool IsDateInRange(DateTime date) {
			// Both ends are inclusive, and only the date part of the argument is compared.
			return date.Date >= startDate && date.Date <= endDate;
		}

		/// <summary>
		/// Days before the start give negative indexes; the time of day is ignored.
		/// </summary>
		internal int GetDayIndex(DateTime date) {
			// Floor, rather than the cast alone, keeps times before the start negative: half a day
			// before gives -0.5, floored to -1, where a cast would give 0.
			return (int)Math.Floor((date - startDate).TotalDays);
		}

		internal bool IsValidDay(int day) {
			return day >= 0 && day < DayCount;
		}

		/// <summary>
		/// The first day index falling on the weekday, 0 to 6.
		/// </summary>
		internal int FirstDayIndex(DayOfWeek day) {
			// Adding 7 keeps the left side non-negative before the modulo. With a Wednesday start
			// (3) and Monday asked (1), (1 - 3 + 7) % 7 = 5, and day 5 is the following Monday.
			return ((int)day - (int)startDate.DayOfWeek + 7) % 7;
		}

		internal bool AddShiftType(ShiftType shift) {
			// A null code, or a code already present, is refused and false returned, leaving the
			// array unchanged.
			if (shift.Code == null || FindShiftType(shift.Code) != null) {
				Logger.Log("Warning: Unable to add ShiftType '" + shift.Code + "' because a ShiftType with the same ID already exists.");
				return false;
			}
			// The new shift type takes the next position; SortShiftTypes may renumber it later.
			shift.Index = shiftTypes.Length;
			ArrayHelper<ShiftType>.AppendItem(ref shiftTypes, shift);
			return true;
		}

		/// <summary>
		/// Orders the shift types by first start time, then by code, and renumbers them.
		/// </summary>
		internal void SortShiftTypes() {
			// Uses the ShiftType ordering; afterwards every Index must be rewritten so it again
			// equals the array position.
			Array.Sort(shiftTypes);
			for (int i = 0; i < shiftTypes.Length; i++) {
				shiftTypes[i].Index = i;
			}
		}

		internal int ShiftTypeCount() {
			return shiftTypes.Length;
		}

		internal ShiftType GetShiftType(int index) {
			return shiftTypes[index];
		}

		internal ShiftType FindShiftType(string id) {
			for (int i = 0; i < shiftTypes.Length; i++) {
				// Linear scan by exact, case-sensitive code.
				if (shiftTypes[i].Code == id) return shiftTypes[i];
			}
			return null;
		}

		internal bool AddEmployee(Employee employee) {
			if (FindEmployee(employee.Id) != null) {
				Logger.Log("Warning: Unable to add Employee '" + employee.Id + "' because an Employee with the same ID already exists.");
				return false;
			}
			// EmployeeIndex is the list position and indexes every per-employee table built in
			// Complete.
			employee.EmployeeIndex = employees.Count;
			employees.Add(employee);
			return true;
		}

		internal int EmployeeCount() {
			return employees.Count;
		}

		internal Employee GetEmployee(int index) {
			return employees[index];
		}

		internal Employee FindEmployee(string id) {
			// Linear scan; Complete and the requests depend on IDs being unique, which AddEmployee
			// enforces.
			foreach (Employee employee in employees) {
				if (employee.Id == id) return employee;
			}
			return null;
		}

		internal bool AddShiftGroup(ShiftGroup group) {
			if (FindShiftGroup(group.Id) != null) {
				Logger.Log("Warning: Unable to add ShiftGroup '" + group.Id + "' because a ShiftGroup with the same ID already exists.");
				return false;
			}
			group.Index = shiftGroups.Count;
			shiftGroups.Add(group);
			// The mask has one entry per shift type present at this call and uses the current
			// Index values. It stays correct only if no shift type is added or renumbered
			// afterwards.
			bool[] mask = new bool[shiftTypes.Length];
			foreach (ShiftType shift in group.ShiftTypes) {
				mask[shift.Index] = true;
			}
			ShiftGroupMasks.Add(mask);
			return true;
		}

		internal ShiftGroup FindShiftGroup(string id) {
			foreach (ShiftGroup group in shiftGroups) {
				if (group.Id == id) return group;
			}
			return null;
		}

		internal ShiftGroup GetShiftGroup(int index) {
			return shiftGroups[index];
		}

		internal int ShiftGroupCount() {
			return shiftGroups.Count;
		}

		/// <summary>
		/// The group of the listed shift type IDs, created under the joined IDs when new; null
		/// when an ID is not a shift type.
		/// </summary>
		internal ShiftGroup GetShiftGroup(List<string> ids) {
			// All IDs are resolved before any group is built, so an unknown ID leaves no partial
			// group behind.
			List<ShiftType> shifts = new List<ShiftType>(ids.Count);
			foreach (string id in ids) {
				ShiftType shift = FindShiftType(id);
				if (shift == null) return null;
				shifts.Add(shift);
			}
			return GetShiftGroup(shifts);
		}

		internal ShiftGroup GetShiftGroup(List<ShiftType> shifts) {
			// An empty list has no name to join and yields null.
			if (shifts.Count == 0) return null;
			// The name keeps the list order, so "E,L" and "L,E" become two different groups.
			string id = shifts[0].Code;
			for (int i = 1; i < shifts.Count; i++) {
				id += "," + shifts[i].Code;
			}
			ShiftGroup group = FindShiftGroup(id);
			// An existing group of the same joined name is reused, so repeated requests share one
			// Index.
			if (group != null) return group;
			group = new ShiftGroup(id);
			foreach (ShiftType shift in shifts) {
				group.AddShiftType(shift);
			}
			// Cannot be refused here, because FindShiftGroup has just returned null for this ID.
			AddShiftGroup(group);
			return group;
		}

		internal bool IsInGroup(int group, int shift) {
			// Tests membership by shift Index, so it follows a renumbering by SortShiftTypes.
			return shiftGroups[group].ContainsShiftIndex(shift);
		}

		internal void AddShiftBlock(ShiftBlock block) {
			if (shiftBlocks.ContainsKey(block.Id)) {
				Logger.Log("Warning: Unable to add ShiftBlock '" + block.Id + "' because a ShiftBlock with the same ID already exists.");
				return;
			}
			shiftBlocks.Add(block.Id, block);
		}

		internal ShiftBlock FindShiftBlock(string id) {
			ShiftBlock block;
			// A null ID returns null; Dictionary lookup would otherwise throw.
			if (id != null && shiftBlocks.TryGetValue(id, out block)) return block;
			return null;
		}

		internal void AddSkill(Skill skill) {
			if (skills.ContainsKey(skill.Code)) {
				Logger.Log("Warning: Unable to add Skill '" + skill.Code + "' because a Skill with the same ID already exists.");
				return;
			}
			skills.Add(skill.Code, skill);
		}

		internal Skill FindSkill(string id) {
			Skill skill;
			if (id != null && skills.TryGetValue(id, out skill)) return skill;
			return null;
		}

		internal void AddSkillGroup(SkillGroup group) {
			if (skillGroups.ContainsKey(group.GroupName)) {
				Logger.Log("Warning: Unable to add SkillGroup '" + group.GroupName + "' because a SkillGroup with the same ID already exists.");
				return;
			}
			skillGroups.Add(group.GroupName, group);
		}

		internal SkillGroup FindSkillGroup(string id) {
			SkillGroup group;
			if (id != null && skillGroups.TryGetValue(id, out group)) return group;
			return null;
		}

		/// <summary>
		/// The group of the listed skill IDs, created under the joined IDs when new; null when an
		/// ID is not a skill.
		/// </summary>
		internal SkillGroup GetSkillGroup(List<string> ids) {
			// Unlike the shift version, the group object is made before its skills are checked. An
			// unknown skill returns null without registering it.
			string name = string.Join(",", ids);
			SkillGroup group = FindSkillGroup(name);
			if (group != null) return group;
			group = new SkillGroup(name);
			foreach (string id in ids) {
				Skill skill = FindSkill(id);
				if (skill == null) return null;
				group.AddSkill(skill);
			}
			AddSkillGroup(group);
			return group;
		}

		internal void AddResource(string id) {
			// Indexes are handed out in first-seen order (0, 1, 2, ...), and a repeated ID keeps
			// its first index.
			if (!Resources.ContainsKey(id)) Resources.Add(id, Resources.Count);
		}

		internal int GetResourceIndex(string id) {
			int index;
			if (Resources.TryGetValue(id, out index)) return index;
			// -1 tells AddVariable to try the cover resources next.
			return -1;
		}

		internal void AddCoverResource(string id) {
			if (!coverResources.ContainsKey(id)) coverResources.Add(id, coverResources.Count);
		}

		internal int GetCoverResourceIndex(string id) {
			int index;
			if (coverResources.TryGetValue(id, out index)) return index;
			return -1;
		}

		/// <summary>
		/// The time period with the same start and end, added when new.
		/// </summary>
		internal SlotEntry FindSlot(TimeWindow window) {
			// Linear scan by value equality, so equal periods share one entry and one Index.
			foreach (SlotEntry slot in slots) {
				if (slot.Slot.Equals(window)) return slot;
			}
			// Each index is the list position. Complete sizes shift availability from the count,
			// so periods added after it are not covered.
			SlotEntry entry = new SlotEntry(slots.Count, window);
			slots.Add(entry);
			return entry;
		}

		internal SlotEntry GetTimePeriod(int index) {
			return slots[index];
		}

		internal void RegisterWeight(double weight) {
			// The first weight replaces the negative start value. Weights 5, 2, 8 leave the
			// minimum at 2 and the maximum at 8.
			if (MinimumWeight < 0 || weight < MinimumWeight) MinimumWeight = weight;
			if (weight > MaximumWeight) MaximumWeight = weight;
		}

		internal void RegisterConstraint(RosterConstraint constraint) {
			constraints.Add(constraint);
		}

		internal List<RosterConstraint> RosterConstraints {
			get {
				return constraints;
			}
		}

		/// <summary>
		/// Turns every hard constraint (cover, block cover, pairing, rule) into a soft one of the
		/// given weight and returns how many were turned; RestoreHardConstraints undoes it. While
		/// an earlier call's constraints are still relaxed it turns none, so that a nested caller
		/// (a search inside B&amp;P) neither relaxes twice nor restores early.
		/// </summary>
		internal int RelaxHardConstraints(double weight) {
			// Returning 0 lets the nested caller know it must not call RestoreHardConstraints.
			if (hardRelaxed) return 0;
			int count = Cover.CountActive(weight);
			foreach (CoverRequirement requirement in BlockRequirements) {
				count += requirement.Relax(weight);
			}
			foreach (Constraint pairing in Pairings) {
				if (pairing.Soften(weight)) count++;
			}
			foreach (RosterConstraint constraint in constraints) {
				if (constraint.Relax(weight)) count++;
			}
			// When nothing was hard, the flag stays false and a later call may relax again.
			hardRelaxed = count > 0;
			return count;
		}

		internal void RestoreHardConstraints() {
			// Each part is asked to restore; a CoverRequirement that was not relaxed leaves itself
			// as it is.
			hardRelaxed = false;
			Cover.DeactivateAll();
			foreach (CoverRequirement requirement in BlockRequirements) {
				requirement.Restore();
			}
			foreach (Constraint pairing in Pairings) {
				pairing.RestoreHard();
			}
			foreach (RosterConstraint constraint in constraints) {
				constraint.Restore();
			}
		}

		internal void AddRule(Formula rule) {
			// The rule's rowCount becomes its position in Rules before it is appended.
			rule.rowCount = Rules.Length;
			ArrayHelper<Formula>.AppendItem(ref Rules, rule);
		}

		internal void AddPairing(string label, Rule[] clauses, double weight, bool isNotPair, bool isHard, bool allDays, int[] dayIndices, bool[] days) {
			Pairings.Add(new Constraint(label, clauses, weight, isNotPair, isHard, allDays, dayIndices, days));
			// Only soft pairings feed the weight range, so the hard weight never becomes the
			// minimum or maximum.
			if (!isHard) RegisterWeight(weight);
		}

		/// <summary>
		/// A variable over the employees, days and shift types, reading the shift resource or, when
		/// there is none of that name, the cover resource; an equal variable is shared.
		/// </summary>
		internal SchedulePattern AddVariable(List<Employee> employeeList, List<int> days, List<ShiftType> shifts, string resource) {
			int primary = -1;
			int secondary = -1;
			if (resource != null) {
				primary = GetResourceIndex(resource);
				// The cover resource is looked up only when no shift resource has that name; when
				// resource is null, both indexes stay -1.
				if (primary < 0) secondary = GetCoverResourceIndex(resource);
			}
			SchedulePattern pattern = new SchedulePattern(employeeList.ToArray(), days.ToArray(), shifts.ToArray(), primary, secondary, resource, Variables.Count);
			// When an equal variable already exists, it is returned with its own index, and the
			// new object is discarded.
			int existing = Variables.IndexOf(pattern);
			if (existing >= 0) return Variables[existing];
			Variables.Add(pattern);
			return pattern;
		}

		private Employee RequestEmployee(string employeeId, string request) {
			Employee employee = FindEmployee(employeeId);
			if (employee == null) {
				Logger.Log("Warning: Employee '" + employeeId + "' in " + request + " request is not defined.");
			}
			return employee;
		}

		private ShiftType RequestShift(string shiftId, string request) {
			ShiftType shift = FindShiftType(shiftId);
			if (shift == null) {
				Logger.Log("Warning: ShiftType '" + shiftId + "' in " + request + " request is not defined.");
			}
			return shift;
		}

		internal void AddDayOffRequest(string employeeId, int day, double weight) {
			Employee employee = RequestEmployee(employeeId, "DayOff");
			if (employee == null) return;
			// Allocated on the first request. Weights add up, so two requests on the same day sum
			// their weights. The day must be a valid index, or the array access throws.
			if (employee.TargetTotals == null) employee.TargetTotals = new double[DayCount];
			employee.TargetTotals[day] += weight;
			RegisterWeight(weight);
		}

		internal void AddDayOnRequest(string employeeId, int day, double weight) {
			Employee employee = RequestEmployee(employeeId, "DayOn");
			if (employee == null) return;
			if (employee.MinTotals == null) employee.MinTotals = new double[DayCount];
			employee.MinTotals[day] += weight;
			RegisterWeight(weight);
		}

		internal void AddShiftOffRequest(string employeeId, string shiftId, int day, double weight) {
			Employee employee = RequestEmployee(employeeId, "ShiftOff");
			ShiftType shift = RequestShift(shiftId, "ShiftOff");
			if (employee == null || shift == null) return;
			// Flattened [day][shift] table: with 3 shift types, day 2 and shift Index 1 land at 2
			// * 3 + 1 = 7. Shift types must all be added and sorted before requests arrive.
			if (employee.TargetDays == null) employee.TargetDays = new double[DayCount * shiftTypes.Length];
			employee.TargetDays[day * shiftTypes.Length + shift.Index] += weight;
			RegisterWeight(weight);
		}

		internal void AddShiftOnRequest(string employeeId, string shiftId, int day, double weight) {
			Employee employee = RequestEmployee(employeeId, "ShiftOn");
			ShiftType shift = RequestShift(shiftId, "ShiftOn");
			if (employee == null || shift == null) return;
			if (employee.MinDays == null) employee.MinDays = new double[DayCount * shiftTypes.Length];
			employee.MinDays[day * shiftTypes.Length + shift.Index] += weight;
			RegisterWeight(weight);
		}

		internal void AddShiftGroupRequest(string employeeId, string groupId, int day, double weight) {
			Employee employee = RequestEmployee(employeeId, "ShiftOn");
			ShiftGroup group = FindShiftGroup(groupId);
			if (group == null) {
				Logger.Log("Warning: ShiftGroup '" + groupId + "' in ShiftOn request is not defined.");
			}
			if (employee == null || group == null) return;
			// Group requests are stored on the employee as ShiftWeight entries instead of the
			// flattened tables.
			employee.AddShift(new ShiftWeight(group, day, weight));
		}

		internal void AddShiftGroupRequest(string employeeId, List<ShiftType> shifts, int day, double weight) {
			Employee employee = RequestEmployee(employeeId, "ShiftOn");
			// Builds or reuses the group named by the joined codes; an empty list gives null and
			// the request is dropped.
			ShiftGroup group = GetShiftGroup(shifts);
			if (employee == null || group == null) return;
			employee.AddShift(new ShiftWeight(group, day, weight));
		}

		/// <summary>
		/// Called once the whole file is read: builds the cover objectives, the block cover from
		/// blockCover, each employee's cover rows and rules, and the variable and rule indexes.
		/// </summary>
		internal void Complete(List<DayRule> blockCover) {
			int shiftCount = shiftTypes.Length;
			foreach (ShiftType shift in shiftTypes) {
				// Each shift type's matrix is built before the objectives are.
				shift.BuildMatrix();
			}
			Cover.BuildObjectives();
			foreach (ShiftType shift in shiftTypes) {
				// Sized to the periods present now, indexed by period Index.
				shift.Availability = new bool[slots.Count];
				foreach (SlotEntry slot in slots) {
					for (int i = 0; i < shift.GetIntervalCount(); i++) {
						TimeWindow interval = shift.GetInterval(i);
						// A period counts for the same day when it lies wholly inside one of the
						// shift's intervals: 08:00–12:00 inside 07:00–15:00.
						if (interval.Start <= slot.Start && slot.End <= interval.End) {
							shift.Availability[slot.Index] = true;
							shift.AddIncludedShiftId(slot.Index);
						}
						// A shift that runs past midnight also covers the next day's periods it reaches.
						if (interval.Start <= slot.Start + TimeSpan.FromDays(1) && slot.End + TimeSpan.FromDays(1) <= interval.End) {
							shift.AddExcludedShiftId(slot.Index);
							HasNextDayCover = true;
						}
					}
				}
			}
			Objective[] objectives = Cover.Objectives;
			CoverEligibility = new bool[employees.Count][];
			foreach (Employee employee in employees) {
				CoverEligibility[employee.EmployeeIndex] = new bool[objectives.Length];
				foreach (Objective objective in objectives) {
					CoverEligibility[employee.EmployeeIndex][objective.Index] = HasObjectiveSkill(objective, employee);
				}
				// Row arrays are per shift Index and stay null when no objective counts, so
				// readers must allow null.
				employee.RequiredRows = new Objective[shiftCount][];
				employee.OptionalRows = new Objective[shiftCount][];
				for (int shift = 0; shift < shiftCount; shift++) {
					List<Objective> rows = new List<Objective>();
					List<Objective> nextDayRows = new List<Objective>();
					foreach (Objective objective in objectives) {
						if (Counts(objective, employee, shift, false)) rows.Add(objective);
						if (Counts(objective, employee, shift, true)) nextDayRows.Add(objective);
					}
					if (rows.Count > 0) employee.RequiredRows[shift] = rows.ToArray();
					if (nextDayRows.Count > 0) employee.OptionalRows[shift] = nextDayRows.ToArray();
				}
				// Only objectives with annotations get a matrix; the other entries stay null.
				employee.CoverWeights = new CoverWeightMatrix[objectives.Length];
				foreach (Objective objective in objectives) {
					if (objective.HasAnnotations) {
						employee.CoverWeights[objective.Index] = new CoverWeightMatrix(this, objective, employee);
					}
				}
				// Indexed by cover resource index. The entry stays null when the employee lacks
				// that resource, and unlisted shifts keep 0 in values.
				employee.CoverValues = new double[coverResources.Count][];
				foreach (KeyValuePair<string, int> item in coverResources) {
					CoverResource resource = employee.FindCoverResource(item.Key);
					if (resource == null) continue;
					double[] values = new double[shiftCount];
					foreach (KeyValuePair<ShiftType, double> weight in resource.Weights) {
						values[weight.Key.Index] = weight.Value;
					}
					employee.CoverValues[item.Value] = values;
				}
				employee.BuildRules();
			}
			// These three read the finished per-employee tables, Variables and Rules, so they come
			// last.
			BuildBlockCover(blockCover);
			BuildPatternIndex();
			BuildRuleIndex();
		}

		/// <summary>
		/// Whether an employee working shift counts toward the objective (on the next day when
		/// nextDay): the skill or skill group must match, and the shift must be the objective's
		/// shift type, lie in its group, or cover its time period.
		/// </summary>
		private bool Counts(Objective objective, Employee employee, int shift, bool nextDay) {
			if (!HasObjectiveSkill(objective, employee)) return false;
			// Global objectives hold a shift Index in ContractIndex, and Personal ones hold a
			// shift group Index; neither counts on the next day.
			if (objective.ScopeLevel == Objective.Scope.Global) return !nextDay && objective.ContractIndex == shift;
			if (objective.ScopeLevel == Objective.Scope.Personal) return !nextDay && IsInGroup(objective.ContractIndex, shift);
			// Otherwise ContractIndex is a time period. The same day needs the shift's
			// availability for it, and the next day needs it on the excluded list filled in
			// Complete.
			if (nextDay ? Array.IndexOf(shiftTypes[shift].GetExcludedShiftIds(), objective.ContractIndex) < 0 : !shiftTypes[shift].Availability[objective.ContractIndex]) return false;
			if (objective.Source == Objective.ArgumentSource.Variable) return objective.SourceIndex == shift;
			if (objective.Source == Objective.ArgumentSource.VariableList) return IsInGroup(objective.SourceIndex, shift);
			return true;
		}

		private bool HasObjectiveSkill(Objective objective, Employee employee) {
			// Shared asks for the single skill called Name, Exclusive for any skill of the group
			// called Name, and any other mode accepts every employee.
			if (objective.Mode == Objective.Coupling.Shared) return employee.HasSkill(objective.Name);
			if (objective.Mode == Objective.Coupling.Exclusive) return HasGroupSkill(employee, objective.Name);
			return true;
		}

		private void BuildBlockCover(List<DayRule> blockCover) {
			List<CoverRequirement> requirements = new List<CoverRequirement>();
			foreach (DayRule rule in blockCover) {
				foreach (RequirementLine line in rule.Entries) {
					ShiftBlock block = FindShiftBlock(line.TargetName);
					if (block == null) continue;
					// Only start days where the whole block fits inside the period: with 7 days
					// and a 3-day block, start days 0 to 4.
					for (int day = 0; day + block.ShiftsByDay.Length <= DayCount; day++) {
						// An index rule makes at most one requirement. A weekday rule makes one
						// for each matching start day, so roughly one per week.
						if (rule.Selector == DayRule.Kind.ByIndex ? day != rule.Index : GetDate(day).DayOfWeek != rule.Weekday) continue;
						CoverRequirement requirement = new CoverRequirement();
						requirement.Index = requirements.Count;
						requirement.Block = block;
						requirement.Day = day;
						requirement.HasMinimum = line.Classification == Objective.Sense.Minimum;
						requirement.Minimum = line.Threshold;
						requirement.Function = line.Strategy;
						requirement.Weight = line.Amount;
						requirement.Label = line.Heading;
						requirement.Mode = line.ValueType;
						requirement.SkillName = line.LabelText;
						// Hard (Constraint) lines keep their amount out of the weight range.
						if (line.Strategy != Objective.FunctionKind.Constraint) RegisterWeight(line.Amount);
						requirements.Add(requirement);
					}
				}
			}
			BlockRequirements = requirements.ToArray();
			BlockRequirementsByDay = new CoverRequirement[DayCount][];
			for (int day = 0; day < DayCount; day++) {
				List<CoverRequirement> touching = new List<CoverRequirement>();
				foreach (CoverRequirement requirement in BlockRequirements) {
					// A requirement touches each day of its span: starting on day 2 with a 3-day
					// block, it touches days 2, 3 and 4.
					if (requirement.Day <= day && day < requirement.Day + requirement.Block.ShiftsByDay.Length) touching.Add(requirement);
				}
				BlockRequirementsByDay[day] = touching.ToArray();
			}
			BlockEligibility = new bool[employees.Count][];
			foreach (Employee employee in employees) {
				bool[] eligible = new bool[BlockRequirements.Length];
				foreach (CoverRequirement requirement in BlockRequirements) {
					// Independent accepts everyone, Shared needs the named skill, and the
					// remaining mode needs any skill of the named group.
					eligible[requirement.Index] = requirement.Mode == Objective.Coupling.Independent || (requirement.Mode == Objective.Coupling.Shared ? employee.HasSkill(requirement.SkillName) : HasGroupSkill(employee, requirement.SkillName));
				}
				BlockEligibility[employee.EmployeeIndex] = eligible;
			}
		}

		private bool HasGroupSkill(Employee employee, string groupName) {
			SkillGroup group = FindSkillGroup(groupName);
			// An unknown group name makes no employee eligible.
			if (group == null) return false;
			foreach (Skill skill in group.Skills) {
				if (employee.HasSkill(skill.Code)) return true;
			}
			return false;
		}

		private void BuildPatternIndex() {
			PatternIndex = new SchedulePattern[employees.Count][][][];
			for (int e = 0; e < employees.Count; e++) {
				PatternIndex[e] = new SchedulePattern[DayCount][][];
				for (int day = 0; day < DayCount; day++) {
					PatternIndex[e][day] = new SchedulePattern[shiftTypes.Length][];
				}
			}
			foreach (SchedulePattern pattern in Variables) {
				// The employees are taken from Shifts and the shift types from Employees, as those
				// members hold them.
				foreach (Employee employee in pattern.Shifts) {
					foreach (int day in pattern.DayIndexes) {
						foreach (ShiftType shift in pattern.Employees) {
							SchedulePattern[] cell = PatternIndex[employee.EmployeeIndex][day][shift.Index];
							// Each cell grows by one entry per variable that reads it; cells no
							// variable reads stay null.
							if (cell == null) cell = new SchedulePattern[0];
							ArrayHelper<SchedulePattern>.AppendItem(ref cell, pattern);
							PatternIndex[employee.EmployeeIndex][day][shift.Index] = cell;
						}
					}
				}
			}
		}

		/// <summary>
		/// Lists each rule under every employee and day its variables read, gives it the days it
		/// charges, and links the employees that share a rule.
		/// </summary>
		private void BuildRuleIndex() {
			RulesByEmployeeDay = new Formula[employees.Count][][];
			RuleNeighbours = new Dictionary<string, Employee>[employees.Count];
			for (int e = 0; e < employees.Count; e++) {
				RulesByEmployeeDay[e] = new Formula[DayCount][];
			}
			foreach (Formula rule in Rules) {
				// Both the boolean and the numeric variables of the rule decide where it is
				// listed.
				List<SchedulePattern> patterns = new List<SchedulePattern>(rule.variables);
				patterns.AddRange(rule.numericVariables);
				// A SortedSet leaves indices ascending and without repeats.
				SortedSet<int> days = new SortedSet<int>();
				List<Employee> involved = new List<Employee>();
				foreach (SchedulePattern pattern in patterns) {
					foreach (Employee employee in pattern.Shifts) {
						if (!involved.Contains(employee)) involved.Add(employee);
						foreach (int day in pattern.DayIndexes) {
							days.Add(day);
							Formula[] cell = RulesByEmployeeDay[employee.EmployeeIndex][day];
							if (cell == null) cell = new Formula[0];
							// Two variables of one rule may read the same employee and day, so the
							// rule is listed only once there.
							if (Array.IndexOf(cell, rule) < 0) ArrayHelper<Formula>.AppendItem(ref cell, rule);
							RulesByEmployeeDay[employee.EmployeeIndex][day] = cell;
						}
					}
				}
				rule.indices = new int[days.Count];
				days.CopyTo(rule.indices);
				// Links run both ways: a rule reading A and B puts B in A's map and A in B's,
				// keyed by Id. Employees sharing no rule keep a null entry.
				foreach (Employee employee in involved) {
					foreach (Employee other in involved) {
						if (other == employee) continue;
						if (RuleNeighbours[employee.EmployeeIndex] == null) RuleNeighbours[employee.EmployeeIndex] = new Dictionary<string, Employee>();
						RuleNeighbours[employee.EmployeeIndex][other.Id] = other;
					}
				}
			}
		}
	}
}
