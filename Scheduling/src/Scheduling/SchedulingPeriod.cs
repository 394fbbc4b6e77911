/*
 * Holds one scheduling problem instance: the period's dates and day count, plus registries of
 * shift types, shift groups, employees, tasks, skills, resources, unique blocks and work periods.
 * Most registries keep an array in insertion order beside a dictionary keyed by ID, and each added
 * object gets its array position as its Index or Rank. Callers register everything through the Add
 * and GetOrAdd methods, then call BuildSchedule once. BuildSchedule picks shift options for tasks,
 * applies fixed and excluded placements and blocking windows, and builds the lookup tables that
 * IsAssigned, GetContracts and the work-period getters read. Task weights feed a running minimum
 * and maximum, and SaveAndApplyWeights and RestoreWeights override task weights temporarily.
 */
using System;
using System.Collections.Generic;
using App.Rules;
using Candidates;
using NORRELIX.ScheduleSolver.Core;

namespace Scheduling
{
	/// <summary> Problem Instance.</summary>
	internal class SchedulingPeriod
	{
		internal int EmployeeCount
		{
			get { return employees.Length; }
		}

		internal int ShiftTypeCount
		{
			get { return shiftTypes.Length; }
		}

		private int ShiftGroupCount
		{
			get { return shiftGroups.Length; }
		}

		internal double CurrentWeight
		{
			get { return currentWeight; }
			private set { currentWeight = value; }
		}

		internal double TargetWeight
		{
			get { return targetWeight; }
		}

		internal void SetTargetWeight(double weight)
		{
			// Zero and negative weights are ignored, so TargetWeight only ever holds a positive
			// value or its initial -1.
			if (FloatComparer.IsLessOrEqual(weight, 0.0)) return;
			targetWeight = weight;
		}
		private readonly Dictionary<string, TimeBlock> tasksById = new Dictionary<string, TimeBlock>();
		/// <summary>
		/// Each task's Rank equals its position here, set by AddTask.
		/// </summary>
		internal TimeBlock[] Tasks = new TimeBlock[0];
		internal TaskLink[] TaskLinks = new TaskLink[0];
		private ModelContext[] employees = new ModelContext[0];
		private readonly Dictionary<string, ModelContext> employeesById = new Dictionary<string, ModelContext>();
		private Shift[] shiftOptions = new Shift[0];
		private Shift[] shiftTypes = new Shift[0];
		private readonly Dictionary<string, Shift> shiftTypesById = new Dictionary<string, Shift>();
		private ShiftSet[] shiftGroups = new ShiftSet[0];
		private readonly Dictionary<string, ShiftSet> shiftGroupsById = new Dictionary<string, ShiftSet>();
		internal Dictionary<string, int> SkillIds = new Dictionary<string, int>();
		private string[] skillNames = new string[0];
		private Dictionary<string, int> resourceIds = new Dictionary<string, int>();
		private string[] resourceNames = new string[0];
		/// <summary>
		/// Maps a block to its canonical stored instance, so equal blocks built separately collapse
		/// to one object (see GetOrAddUniqueBlock).
		/// </summary>
		internal Dictionary<IndexGroup, IndexGroup> UniqueBlocks = new Dictionary<IndexGroup, IndexGroup>();
		internal string Name;
		/// <summary>
		/// -1 marks "no target yet"; UpdateWeightRange treats any negative value as unset and takes
		/// the first positive weight.
		/// </summary>
		private double targetWeight = -1;
		internal string Title;
		internal readonly DateTime StartDate;
		internal readonly DateTime EndDate;
		internal readonly int DayCount;
		internal TimeSpan Duration;
		internal TimeSpan DurationCopy;
		/// <summary>
		/// Indexed [shift group index][shift type index]; true when the group contains that shift
		/// type. Built in BuildSchedule.
		/// </summary>
		internal bool[][] ShiftAllowed;
		private double currentWeight;
		/// <summary>
		/// Indexed [employee index][day][shift type index]; a cell stays null when no unique block
		/// covers it. The whole table stays null when UniqueBlocks is empty.
		/// </summary>
		private IndexGroup[][][][] blocksByEmployeeDayShift;
		internal RuleTemplate[] WorkPeriods;
		/// <summary>
		/// Indexed [employee index][day]; null where no work period covers that employee on that
		/// day.
		/// </summary>
		private RuleTemplate[][][] dayWorkPeriods;
		/// <summary>
		/// Indexed by employee index; an entry stays null when no work period names that employee.
		/// </summary>
		private RuleTemplate[][] employeeWorkPeriods;
		/// <summary>
		/// Parallel to Tasks as it was when SaveAndApplyWeights ran; null until that method is
		/// first called.
		/// </summary>
		private ShiftWeightSnapshot[] savedWeights;

		internal SchedulingPeriod(DateTime startDate, DateTime endDate)
		{
			StartDate = startDate;
			EndDate = endDate;
			// The whole end day is counted, so a period starting at midnight and ending at
			// midnight six days later spans 7 days.
			Duration = EndDate.AddHours(24) - StartDate;
			// Ceiling rounds a partial final day up, e.g. a start at 06:00 gives a duration of
			// whole days minus six hours, which still counts as a full extra day.
			DayCount = (int) Math.Ceiling(Duration.TotalDays);
			DurationCopy = new TimeSpan(Duration.Ticks);
		}

		internal bool IsInPeriod(DateTime date)
		{
			// The start is inclusive and the whole of EndDate counts as inside, matching the
			// constructor and day index.
			return date.Ticks >= StartDate.Ticks && date.Ticks < EndDate.AddHours(24).Ticks;
		}

		internal bool IsValidDay(int day)
		{
			return day >= 0 && day < DayCount;
		}

		internal int GetDayIndex(DateTime date)
		{
			// Floor keeps times before StartDate negative instead of rounding them to day 0; e.g.
			// 30 hours after the start gives day 1, and 2 hours before gives -1.
			return (int) Math.Floor(date.Subtract(StartDate).TotalDays);
		}

		internal DateTime GetDate(int day)
		{
			return StartDate.AddDays(day);
		}

		/// <summary> Adds the specified shift type.</summary>
		internal bool AddShiftType(Shift shift)
		{
			string id = shift.Name;
			if (shiftTypesById.ContainsKey(id))
			{
				Log.Write("Warning: Unable to add ShiftType : " + id + " because shift with same ID already exists.");
				return false;
			}
			// The index is the array position before appending, keeping shiftTypes[shift.Index] ==
			// shift.
			shift.Index = shiftTypes.Length;
			shiftTypesById.Add(id, shift);
			Array.Resize(ref shiftTypes, shiftTypes.Length + 1);
			shiftTypes[shiftTypes.Length - 1] = shift;
			return true;
		}

		internal string CreateShiftTypeId()
		{
			// Tries "D0", "D1", "D2" … until one is unused. After a million attempts it gives up
			// and returns the last candidate tried.
			int counter = 0;
			string id = "D0";
			while (shiftTypesById.ContainsKey(id))
			{
				counter++;

				if (counter > 1_000_000)
				{
					Log.Write("Warning: Unable to add create new ShiftType ID.");
					break;
				}

				id = "D" + counter;
			}
			return id;
		}

		internal void ResortShiftTypes()
		{
			// Renumbers every shift type's Index. This must happen before BuildSchedule, because
			// ShiftAllowed and the unique-block table are indexed by those values.
			SortShiftTypes();
		}

		/// <summary> Adds the specified shift group.</summary>
		internal bool AddShiftGroup(ShiftSet group)
		{
			string id = group.Name;
			if (shiftGroupsById.ContainsKey(id))
			{
				Log.Write("Warning: Unable to add ShiftGroup : " + id + " because a ShiftGroup with the same ID already exists.");
				return false;
			}
			// Same invariant as for shift types: shiftGroups[group.Index] == group, and
			// ShiftAllowed's first dimension relies on it.
			group.Index = ShiftGroupCount;
			shiftGroupsById.Add(group.Name, group);
			Array.Resize(ref shiftGroups, shiftGroups.Length + 1);
			shiftGroups[shiftGroups.Length - 1] = group;
			return true;
		}

		/// <summary> Sorts by ShiftType's ID and updates the array indexes on the ShiftType objects. This makes
		/// quick searching possible on the sorted array (binary search). </summary>

		private void SortShiftTypes()
		{
			// Sorted by ordinal-insensitive string comparison of Name. Afterwards indexes follow
			// name order rather than insertion order.
			Array.Sort(shiftTypes, delegate(Shift first, Shift second)
			{
				return first.Name.CompareTo(second.Name);
			}
			);
			for (int i = 0; i < shiftTypes.Length; i++)
			{
				shiftTypes[i].Index = i;
			}
		}

		internal Shift FindShiftType(string id)
		{
			shiftTypesById.TryGetValue(id, out Shift shift);
			return shift;
		}

		internal Shift ShiftTypeAt(int index)
		{
			return shiftTypes[index];
		}

		internal ShiftSet FindShiftGroup(string id)
		{
			shiftGroupsById.TryGetValue(id, out ShiftSet group);
			return group;
		}

		/// <summary> If exists, returns equal ShiftGroup, if not returns null.
		/// </summary>
		/// <param name="shiftTypeIds"></param>
		/// <returns></returns>
		internal ShiftSet FindShiftGroupByTypeIds(List<string> shiftTypeIds)
		{
			for (int g = 0; g < shiftGroups.Length; g++)
			{
				ShiftSet group = shiftGroups[g];
				// A group matches when its size equals the list's size and every shift name in the
				// group appears in the list, compared ordinally, so order is ignored. E.g. IDs [B,
				// A] match a group holding A and B.
				if (group.Shifts.Length == shiftTypeIds.Count)
				{
					bool allFound = true;
					for (int s = 0; s < group.Shifts.Length; s++)
					{
						string shiftName = group.Shifts[s].Name;
						bool found = false;
						foreach (string id in shiftTypeIds)
						{
							if (id.Equals(shiftName, StringComparison.Ordinal))
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							allFound = false;
							break;
						}
					}
					if (allFound) return group;
				}
			}
			return null;
		}

		/// <summary> If exists, returns equal ShiftGroup, if not returns null.
		/// </summary>
		/// <param name="shifts"></param>
		/// <returns></returns>
		internal ShiftSet FindShiftGroupByTypeIds(List<Shift> shifts)
		{
			for (int g = 0; g < shiftGroups.Length; g++)
			{
				ShiftSet group = shiftGroups[g];
				// Same matching rule as the string overload, but each given shift is checked with
				// the group's Contains instead of by name.
				if (group.Shifts.Length == shifts.Count)
				{
					bool allFound = true;
					for (int s = 0; s < shifts.Count; s++)
					{
						if (!group.Contains(shifts[s]))
						{
							allFound = false;
							break;
						}
					}
					if (allFound) return group;
				}
			}
			return null;
		}

		/// <summary> Retrieve the shift group for the specified list of shift IDs. If there is no existing
		/// shift group with the specified array of shift types, a new one is created and returned.
		/// Any shift IDs that are not recognized are ignored.
		/// </summary>
		/// <returns> The shift group to be used.</returns>
		internal ShiftSet GetOrCreateShiftGroup(List<string> shiftTypeIds)
		{
			// Unknown IDs are dropped with a warning, so the group is matched and built only from
			// defined shift types.
			List<string> knownIds = new List<string>(shiftTypeIds.Count);
			foreach (string id in shiftTypeIds)
			{
				if (FindShiftType(id) != null)
				{
					knownIds.Add(id);
				}
				else
				{
					Log.Write("Warning: ShiftType: '" + id + "' is not defined.");
				}
			}

			// No shift types
			if (knownIds.Count == 0)
			{
				return null;
			}

			ShiftSet group = FindShiftGroupByTypeIds(knownIds);
			if (group != null) return group;
			// The new ID comes from the current group count. If a group with that generated name
			// already exists, AddShiftGroup rejects it and null is returned.
			group = new ShiftSet(CreateShiftGroupId());
			foreach (string id in knownIds)
			{
				Shift shift = FindShiftType(id);
				group.AddShift(shift);
			}
			if (AddShiftGroup(group)) return group;
			return null;
		}

		private string CreateShiftGroupId()
		{
			// E.g. with three groups registered, the next generated ID is "$3".
			return "$" + shiftGroups.Length;
		}
		
		/// <summary> Returns whether a ShiftType with index S2 can follow a ShiftType with index S1.
		/// </summary>
		internal bool IsAssigned(int first, int second)
		{
			// The first argument indexes a shift group, the second a shift type, as ShiftAllowed
			// is built in BuildSchedule. Valid only after BuildSchedule has run.
			return ShiftAllowed[first][second];
		}

		/// <summary> Checks whether the given weight lies within this object's weight range and updates this range
		/// if necessary.
		/// </summary>

		internal void UpdateWeightRange(double weight)
		{
			// TargetWeight tracks the smallest weight seen and CurrentWeight the largest. E.g.
			// weights 3, 5, 2 leave TargetWeight 2 and CurrentWeight 5.
			if (weight < TargetWeight || TargetWeight < 0)
			{
				SetTargetWeight(weight);
			}
			if (weight > CurrentWeight)
			{
				CurrentWeight = weight;
			}
		}
		
		/// <summary> Retrieve the task for the specified ID.</summary>
		internal TimeBlock FindTask(string id)
		{
			tasksById.TryGetValue(id, out TimeBlock task);
			return task;
		}

		internal int ShiftOptionCount
		{
			get { return shiftOptions.Length; }
		}

		internal void SetShiftOptions(Shift[] options)
		{
			// The array is stored as given. Its order matters to SelectShiftOption, where the last
			// entry is the fallback.
			shiftOptions = options;
		}

		/// <summary> Adds the specified employee description.
		/// </summary>
		/// <returns> True if the specified employee ID was not already used. If it was, false will
		/// be returned and the new item will not be added.
		/// </returns>
		internal bool AddEmployee(ModelContext employee)
		{
			string id = employee.Id;
			if (employeesById.ContainsKey(id))
			{
				Log.Write("Warning: Unable to add Employee : " + id + " because employeeDescription with same ID already exists.");
				return false;
			}

			// The index is the position before appending, so employees[employee.Index] ==
			// employee. BuildSchedule's tables are indexed by it.
			employee.Index = EmployeeCount;
			employeesById.Add(employee.Id, employee);
			Array.Resize(ref employees, employees.Length + 1);
			employees[employees.Length - 1] = employee;
			return true;
		}

		/// <summary> Retrieve the employee at the specified index. Note that the indexes of employees may change if
		/// employees are added and removed from the project.
		/// </summary>
		internal ModelContext EmployeeAt(int index)
		{
			return employees[index];
		}

		internal ModelContext FindEmployee(string id)
		{
			employeesById.TryGetValue(id, out ModelContext employee);
			return employee;
		}

		/// <summary> Adds the specified task to the scheduling problem.</summary>
		/// <returns> True if the task was added.
		///
		/// </returns>
		internal bool AddTask(TimeBlock task)
		{
			if (tasksById.ContainsKey(task.Name))
			{
				Log.Write("Warning: Unable to add Task: '" + task.Name + "' because a Task with same ID already exists.");
				return false;
			}

			// The task's Index is treated as its day index and must fall within 0 to DayCount - 1.
			if (!IsValidDay(task.Index))
			{
				Log.Write("Warning: Unable to add Task: '" + task.Name + "' because the Task is not within the scheduling period.");
				return false;
			}

			tasksById.Add(task.Name, task);
			// Rank is the task's position in Tasks. TaskChain compares chains by Rank.
			task.Rank = Tasks.Length;
			Array.Resize(ref Tasks, Tasks.Length + 1);
			Tasks[Tasks.Length - 1] = task;
			// Only positive cost and weight values widen the weight range.
			if (task.GetCost > 0) UpdateWeightRange(task.GetCost);
			if (task.GetWeight > 0) UpdateWeightRange(task.GetWeight);
			return true;
		}

		/// <summary> Returns the minimal legal shift type.
		/// </summary>
		internal Shift SelectShiftOption(long startTicks, long endTicks, int day)
		{
			// Expects at least one option. A single option is returned without checking time
			// limits.
			if (shiftOptions.Length == 1)
			{
				return shiftOptions[0];
			}
			// Times are converted to offsets from the start of the given day. E.g. a task from
			// 08:00 to 16:00 gives offsets of 8 and 16 hours and a length of 8 hours.
			long length = endTicks - startTicks;
			long dayStart = GetDate(day).Ticks;
			long startOffset = startTicks - dayStart;
			long endOffset = endTicks - dayStart;
			// The last option is never tested. It is returned when none of the earlier ones fit.
			for (int i = 0; i < shiftOptions.Length - 1; i++)
			{
				Shift option = shiftOptions[i];
				if (option.TimeLimits.Fits(startOffset, endOffset, length))
				{
					return option;
				}
			}
			return shiftOptions[shiftOptions.Length - 1];
		}

		/// <summary> Complete setup and initialize arrays and temporary objects that might be needed later. </summary>
		internal void BuildSchedule(List<TaskPlacement> fixedPlacements, List<TaskPlacement> excludedPlacements, List<ScheduleWindow> windows)
		{
			// Tasks that already have a location keep it; the rest get the first fitting shift
			// option for their day.
			for (int i = 0; i < Tasks.Length; i++)
			{
				TimeBlock task = Tasks[i];
				if (task.GetLocation == null)
				{
					task.GetLocation = SelectShiftOption(task.startTicks, task.endTicks, task.Index);
				}
			}

			// Initialize required skills for employees
			for (int i = 0; i < EmployeeCount; i++)
			{
				EmployeeAt(i).InitializeSkills();
				// The request tables are built once all requests are read.
				if (EmployeeAt(i).GetOnOffConstraint() != null) EmployeeAt(i).GetOnOffConstraint().Accumulate(this);
			}


			// for fixed assignments
			foreach (TaskPlacement placement in fixedPlacements)
			{
				// All fixed placements are assigned before any crew blocks are, so crew handling
				// sees every fixed assignment in place.
				placement.Scope.Assign(placement.Task, placement.Reference);
			}

			foreach (TaskPlacement placement in fixedPlacements)
			{
				if (placement.Task.IsLocked)
				{
					// For a locked task, every block in its crew is assigned in the same scope
					// with a null reference.
					TaskLink crew = placement.Task.GetCrew;
					for (int i = 0; i < crew.Blocks.Count; i++)
					{
						placement.Scope.Assign(crew.Blocks[i], null);
					}
				}
			}

			foreach (TaskPlacement placement in excludedPlacements)
			{
				placement.Scope.Exclude(placement.Task);
			}

			foreach (ScheduleWindow window in windows)
			{
				// Each window blocks, for its roster only, every task overlapping the window's
				// start and end.
				ModelContext roster = window.Roster;
				for (int t = 0; t < Tasks.Length; t++)
				{
					if (Tasks[t].OverlapsPeriod(window.Start, window.End))
					{
						roster.AddBlockedTask(Tasks[t]);
					}
				}
			}

			// link concurrent skill requirements with the corresponding employees
			for (int t = 0; t < Tasks.Length; t++)
			{
				TimeBlock task = Tasks[t];
				// Tasks without skill indices are skipped. Otherwise each employee lacking the
				// required skills has the task blocked.
				if (task.Indices.Count != 0)
				{
					for (int e = 0; e < employees.Length; e++)
					{
						ModelContext employee = employees[e];
						if (!employee.HasSkillsFor(task))
						{
							employee.AddBlockedTask(task);
						}
					}
				}
			}

			//  initialize ShiftType -> ShiftType adjacency matrix
			ShiftAllowed = new bool[ShiftGroupCount][];
			for (int g = 0; g < ShiftAllowed.GetLength(0); g++)
			{
				ShiftAllowed[g] = new bool[ShiftTypeCount];
			}

			for (int g = 0; g < ShiftGroupCount; g++)
			{
				ShiftSet group = shiftGroups[g];
				for (int s = 0; s < group.Shifts.Length; s++)
				{
					Shift shift = group.Shifts[s];
					ShiftAllowed[g][shift.Index] = true;
				}
			}

			// for work times
			Dictionary<string, List<ScheduleContext>> contextsByLabel = new Dictionary<string, List<ScheduleContext>>();

			for (int t = 0; t < Tasks.Length; t++)
			{
				TimeBlock task = Tasks[t];
				for (int s = 0; s < task.Segments.Count; s++)
				{
					ObjectiveTerm term = task.Segments[s];
					// A term without text sets the task's default score. A term with text sets a
					// score for each matching employee context.
					if (term.Text == null)
					{
						task.GetScore = term.Value;
						continue;
					}
					List<ScheduleContext> contexts = FindContexts(term.Text, contextsByLabel);
					if (contexts.Count == 0)
					{
						Log.Write("Warning: Unable to find a matching contract with the ID '" + term.Text + "' (defined in Shift Worktime definition [Shift ID '" + task.Name + "']).");
						continue;
					}

					// The per-context dictionary is created only when a task has at least one
					// labelled term with a matching context.
					if (task.GetScoreByKey == null)
					{
						task.GetScoreByKey = new Dictionary<ScheduleContext, double>(task.Segments.Count);
					}
					foreach (ScheduleContext context in contexts)
					{
						// When a context already has a score for this task, the first value is
						// kept and the later one only logs a warning.
						if (task.GetScoreByKey.ContainsKey(context))
						{
							Log.Write("Warning: More than one Worktime definition for a shift assigned to an employee (shift ID '"
								+ task.Name + "'). Employee may be assigned multiple Contracts in the XML?");
						}
						else
						{
							task.GetScoreByKey.Add(context, term.Value);
						}
					}
				}
				// Segments is discarded once converted, so BuildSchedule must run only once.
				task.Segments = null;
			}


			// Each stored block is filed under every combination of its employee, day and
			// shift-type IDs. Blocks sharing a cell are appended in dictionary enumeration order.
			if (UniqueBlocks != null && UniqueBlocks.Count > 0)
			{
				blocksByEmployeeDayShift = new IndexGroup[EmployeeCount][][][];
				for (int e = 0; e < EmployeeCount; e++)
				{
					IndexGroup[][][] days = new IndexGroup[DayCount][][];
					blocksByEmployeeDayShift[e] = days;
					for (int d = 0; d < DayCount; d++)
					{
						days[d] = new IndexGroup[ShiftTypeCount][];
					}
				}

				foreach (KeyValuePair<IndexGroup, IndexGroup> entry in UniqueBlocks)
				{
					IndexGroup block = entry.Value;
					for (int p = 0; p < block.PrimaryIds.Length; p++)
					{
						int employee = block.PrimaryIds[p];
						for (int s = 0; s < block.SecondaryIds.Length; s++)
						{
							int day = block.SecondaryIds[s];
							for (int t = 0; t < block.TertiaryIds.Length; t++)
							{
								int shiftType = block.TertiaryIds[t];
								if (blocksByEmployeeDayShift[employee][day][shiftType] == null)
								{
									blocksByEmployeeDayShift[employee][day][shiftType] = new[] { block };
								}
								else
								{
									int length = blocksByEmployeeDayShift[employee][day][shiftType].Length;
									Array.Resize(ref blocksByEmployeeDayShift[employee][day][shiftType], length + 1);
									blocksByEmployeeDayShift[employee][day][shiftType][length] = block;
								}
							}
						}
					}
				}
			}

			// Index the work periods per employee and per employee and day.

			if (WorkPeriods != null && WorkPeriods.Length != 0) // 'WorkPeriods == null' should never happen
			{
				// Period IDs are gathered in sets first, so a period reaching the same employee or
				// day through several groups is listed once.
				HashSet<int>[] periodIdsByEmployee = new HashSet<int>[EmployeeCount];
				HashSet<int>[][] periodIdsByEmployeeDay = new HashSet<int>[EmployeeCount][];
				for (int e = 0; e < EmployeeCount; e++)
				{
					periodIdsByEmployee[e] = new HashSet<int>();
					periodIdsByEmployeeDay[e] = new HashSet<int>[DayCount];
				}
				for (int w = 0; w < WorkPeriods.Length; w++)
				{
					RuleTemplate period = WorkPeriods[w];
					for (int g = 0; g < period.Groups.Length; g++)
					{
						IndexGroup group = period.Groups[g];
						for (int p = 0; p < group.PrimaryIds.Length; p++)
						{
							int employee = group.PrimaryIds[p];
							// period.Weight holds the period's position in WorkPeriods, as set by
							// AddWorkPeriod, and is used below as an index.
							periodIdsByEmployee[employee].Add(period.Weight);
							for (int s = 0; s < group.SecondaryIds.Length; s++)
							{
								int day = group.SecondaryIds[s];
								if (periodIdsByEmployeeDay[employee][day] == null)
								{
									periodIdsByEmployeeDay[employee][day] = new HashSet<int>();
								}
								periodIdsByEmployeeDay[employee][day].Add(period.Weight);
							}
						}
					}
				}

				// The sets are turned into arrays. Their order follows HashSet enumeration, not
				// WorkPeriods order.
				employeeWorkPeriods = new RuleTemplate[EmployeeCount][];
				dayWorkPeriods = new RuleTemplate[EmployeeCount][][];
				for (int e = 0; e < EmployeeCount; e++)
				{
					if (periodIdsByEmployee[e].Count > 0)
					{
						HashSet<int> ids = periodIdsByEmployee[e];
						RuleTemplate[] periods = new RuleTemplate[ids.Count];
						int n = 0;
						foreach (int id in ids)
						{
							periods[n++] = WorkPeriods[id];
						}
						employeeWorkPeriods[e] = periods;
					}
					dayWorkPeriods[e] = new RuleTemplate[DayCount][];
					for (int d = 0; d < DayCount; d++)
					{
						if (periodIdsByEmployeeDay[e][d] != null)
						{
							HashSet<int> dayIds = periodIdsByEmployeeDay[e][d];
							RuleTemplate[] dayPeriods = new RuleTemplate[dayIds.Count];
							int m = 0;
							foreach (int id in dayIds)
							{
								dayPeriods[m++] = WorkPeriods[id];
							}
							dayWorkPeriods[e][d] = dayPeriods;
						}
					}
				}
			}
		}


		private List<ScheduleContext> FindContexts(string label, Dictionary<string, List<ScheduleContext>> cache)
		{
			List<ScheduleContext> result;
			// Results, including empty ones, are cached per label for the duration of one
			// BuildSchedule call.
			if (cache.TryGetValue(label, out result))
				return result;

			result = new List<ScheduleContext>();
			for (int i = 0; i < employees.Length; i++)
			{
				ScheduleContext context = employees[i].Context;

				// Employees sharing a context add it only once. A context is included when any of
				// its labels equals the label ordinally.
				if (!result.Contains(context))
				{
					for (int l = 0; l < context.Labels.Length; l++)
					{
						if (context.Labels[l].Equals(label, StringComparison.Ordinal))
						{
							result.Add(context);
							break;
						}
					}
				}
			}

			cache.Add(label, result);

			return result;
		}

		internal void SaveAndApplyWeights(double weight)
		{
			// The original cost and weight of every task are saved before any are changed.
			savedWeights = new ShiftWeightSnapshot[Tasks.Length];
			for (int i = 0; i < Tasks.Length; i++)
			{
				savedWeights[i] = new ShiftWeightSnapshot
				{
					FirstWeight = Tasks[i].GetCost,
					SecondWeight = Tasks[i].GetWeight
				};
				// Only positive values are replaced, so a task with zero cost keeps zero while
				// every positive cost and weight becomes the given value.
				if (Tasks[i].GetCost > 0)
					Tasks[i].GetCost = weight;
				if (Tasks[i].GetWeight > 0)
					Tasks[i].GetWeight = weight;
			}
		}

		internal void RestoreWeights()
		{
			// Without a prior SaveAndApplyWeights nothing is restored, and only a warning is
			// printed.
			if (savedWeights == null)
			{
				Console.WriteLine("Warning: Attepting to re-set shift weights before saving them.");
				return;
			}
			// Relies on Tasks being unchanged in length since the save, because the snapshot is
			// indexed by task position.
			for (int i = 0; i < Tasks.Length; i++)
			{
				Tasks[i].GetCost = savedWeights[i].FirstWeight;
				Tasks[i].GetWeight = savedWeights[i].SecondWeight;
			}
		}

		internal int GetOrAddSkillId(string name)
		{
			if (SkillIds.TryGetValue(name, out int id))
			{
				return id;
			}
			// IDs are handed out densely from 0 in first-seen order, and skillNames[id] holds the
			// name for each ID.
			int newId = SkillIds.Count;
			SkillIds.Add(name, newId);
			Array.Resize(ref skillNames, skillNames.Length + 1);
			skillNames[newId] = name;
			return newId;
		}

		internal string GetSkillName(int id)
		{
			if (id < 0 || id >= skillNames.Length)
			{
				Console.WriteLine("Warning: Unknown skill ID @ GetSkillName");
				// Out-of-range IDs produce a warning and an empty name instead of an exception.
				return "";
			}
			return skillNames[id];
		}

		internal int GetOrAddResourceId(string name)
		{
			if (resourceIds.TryGetValue(name, out int id))
			{
				return id;
			}
			// Same dense numbering as skills, kept in a separate ID space.
			int newId = resourceIds.Count;
			resourceIds.Add(name, newId);
			Array.Resize(ref resourceNames, resourceNames.Length + 1);
			resourceNames[newId] = name;
			return newId;
		}

		internal int FindResourceId(string name)
		{
			if (resourceIds.TryGetValue(name, out int id))
			{
				return id;
			}
			// -1 means the name was never registered. Unlike GetOrAddResourceId, this never adds
			// one.
			return -1;
		}

		internal string GetResourceName(int id)
		{
			if (id < 0 || id >= resourceNames.Length)
			{
				Console.WriteLine("Warning: Unknown resource ID @ GetResourceName");
				return "";
			}
			return resourceNames[id];
		}

		internal IndexGroup GetOrAddUniqueBlock(int[] primaryIds, int[] secondaryIds, int[] tertiaryIds, int[] extraIds)
		{
			// Only the first extra ID is kept, or -1 when none are given.
			int firstExtra = (extraIds.Length != 0) ? extraIds[0] : -1;
			// The candidate is given the next free index. If an equal block is already stored, the
			// existing one is returned and the candidate is discarded, so indexes stay dense.
			IndexGroup block = new IndexGroup(primaryIds, secondaryIds, tertiaryIds, firstExtra, UniqueBlocks.Count);
			if (UniqueBlocks.TryGetValue(block, out IndexGroup existing))
			{
				return existing;
			}
			UniqueBlocks.Add(block, block);
			return block;
		}

		internal IndexGroup[] GetContracts(Employee employee, int day, int shiftType)
		{
			// Valid only after BuildSchedule has filled the table. Returns null for a cell no
			// unique block covers.
			return blocksByEmployeeDayShift[employee.Index][day][shiftType];
		}

		internal void AddWorkPeriod(RuleTemplate period)
		{
			if (WorkPeriods == null) WorkPeriods = new RuleTemplate[0];
			// The period's Weight is set to its position in WorkPeriods, which BuildSchedule later
			// uses to look it up.
			period.Weight = WorkPeriods.Length;
			ArrayHelper.Append(ref WorkPeriods, period);
		}

		internal RuleTemplate[] GetEmployeeDayWorkPeriods(ModelContext employee, int day)
		{
			// Null when no work period covers that employee on that day. Requires BuildSchedule to
			// have indexed work periods.
			return dayWorkPeriods[employee.Index][day];
		}

		internal RuleTemplate[] GetEmployeeWorkPeriods(ModelContext employee)
		{
			// Null when no work period names the employee.
			return employeeWorkPeriods[employee.Index];
		}

		internal void AddTaskLink(TaskLink link)
		{
			ArrayHelper.Append(ref TaskLinks, link);
		}
	}

	/// <summary>
	/// Holds one task's cost and weight from before SaveAndApplyWeights replaced them, for
	/// RestoreWeights to put back.
	/// </summary>
	internal class ShiftWeightSnapshot
	{
		internal double FirstWeight;
		internal double SecondWeight;
	}
}
