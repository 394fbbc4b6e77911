/*
 * Holds one candidate roster for a Calendar and keeps its penalty current as shifts are added and
 * removed. ApplyAssignments, ReleaseAssignments and ClearAssignments adjust shared accumulators
 * (VarValues, each ObjectiveTerm's per-day Values and Baselines, block cover counts) that all
 * scoring reads. ComputeDelta prices a change already applied to those accumulators against cached
 * per-rule, per-pairing and per-objective penalties, and commits them when asked. Recalculate and
 * WriteViolationReport rebuild every cache from scratch. MarkDirty flags decide which schedules
 * RefreshCache rescores, and the report XML it writes is read back by ParseViolations to annotate
 * schedules or build Violation objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using Rostering2;
using XmlText = Rostering2.XmlText;
using Core = ELTERO.NRP.Core;

namespace Rostering
{
	public class Roster
	{
		/// <summary>
		/// Small reusable set of day indices used by ComputePairingDelta so that each anchor day of
		/// one evaluator is scored once per call; the caller empties it by setting visitedCount to
		/// zero, which avoids allocating per call.
		/// </summary>
		private class VisitedSet
		{
			/// <summary>
			/// Backing array sized to the day count; only the first visitedCount entries are
			/// meaningful, and since anchors are distinct days the count can never exceed the
			/// capacity.
			/// </summary>
			internal int[] visitedList;

			internal int visitedCount;

			internal VisitedSet(int capacity)
			{
				visitedList = new int[capacity];
			}

			/// <summary>
			/// Linear scan over the filled prefix, so lookups cost O(visitedCount), which stays
			/// small because anchors come from a single move.
			/// </summary>
			internal bool Contains(int value)
			{
				for (int i = 0; i < visitedCount; i++)
				{
					if (visitedList[i] == value)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Per-variable accumulators indexed by SchedulePattern.Id and sized to the calendar's
		/// variable count; AddShiftContribution and RemoveShiftContribution keep them in step with
		/// the current assignments.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public double[] VarValues;

		/// <summary>
		/// Sentinel shift index equal to the number of shift types, one past the last real index;
		/// with 3 shift types, value 3 means no shift on that day.
		/// </summary>
		internal int unassignedShift;

		/// <summary>
		/// Sum of every employee schedule's Cost as last computed by Recalculate or
		/// EvaluateWithDetails.
		/// </summary>
		internal double totalPenalty;

		/// <summary>
		/// Sum of rule, pairing and cover penalties from the last WriteViolationReport run;
		/// ComputeDelta does not change it.
		/// </summary>
		internal double rulePenalty;

		/// <summary>
		/// False when the last report found a hard pairing, block or cover violation; IsFeasible
		/// also checks the employees.
		/// </summary>
		internal bool isFeasible;

		/// <summary>
		/// Count of hard violations found by the last report, combined with employee counts in
		/// GetTotalViolationCount.
		/// </summary>
		internal int violationCount;

		/// <summary>
		/// Penalty attributed to each day, rebuilt from zero by WriteViolationReport and adjusted
		/// in place by committed deltas.
		/// </summary>
		internal double[] cellPenalties;

		/// <summary>
		/// One evaluator per calendar pairing constraint, only allocated when the calendar has
		/// pairings.
		/// </summary>
		internal ConstraintEvaluator[] pairings;

		/// <summary>
		/// One TermGroup per cover objective, at the same index as problem.Cover.Objectives; Totals
		/// holds each day's last penalty and Size the hard violation count.
		/// </summary>
		internal TermGroup[] ruleStates;

		/// <summary>
		/// Distinct ObjectiveTerm instances built so far; several TermGroups may point at the same
		/// term when FindOrCreateTerm matches them.
		/// </summary>
		private ObjectiveTerm[] terms;

		/// <summary>
		/// Lookup from Employee.Id to schedule; every public method taking an employee id goes
		/// through it.
		/// </summary>
		private Dictionary<string, EmployeeSchedule> employeesById;

		private VisitedSet visited;

		/// <summary>
		/// One Sample per rule, indexed by the rule's rowCount: Count holds the evaluation stamp
		/// that last touched it and Value the last penalty computed.
		/// </summary>
		internal Sample[] shiftCaches;

		/// <summary>
		/// Incremented once per ComputeRuleDelta call so a Sample whose Count equals it has already
		/// been scored in this call.
		/// </summary>
		private int evaluationStamp;

		/// <summary>
		/// Per-employee flag meaning the schedule's own scores must be recomputed; all start true
		/// so the first refresh scores everyone.
		/// </summary>
		private bool[] dirtyEmployees;

		/// <summary>
		/// Per-employee flag meaning the schedule's violation annotations may be stale, set for the
		/// edited employee and for pairing partners and rule neighbours.
		/// </summary>
		private bool[] changedEmployees;

		/// <summary>
		/// Number of eligible employees whose active blocks currently satisfy each block
		/// requirement; allocated only when the calendar has block cover.
		/// </summary>
		internal int[] coverCounts;

		/// <summary>
		/// Last committed shortfall penalty for each block requirement, compared against in
		/// ComputeBlockCoverDelta.
		/// </summary>
		internal double[] coverPenalties;

		public readonly Calendar problem;

		/// <summary>
		/// Schedules in evaluation and output order; the sort methods may reorder this array.
		/// </summary>
		internal EmployeeSchedule[] employees;

		/// <summary>
		/// Schedules in construction order, equal to employee index order; sorting employees leaves
		/// this array untouched.
		/// </summary>
		internal EmployeeSchedule[] employeesCopy;

		/// <summary>
		/// Builds one schedule per employee, shares objective terms, precomputes per-shift term
		/// lists and pairing evaluators, then applies fixed assignments and scores the result. The
		/// steps depend on one another in this order: terms must exist before per-shift lists refer
		/// to them, and every structure must be in place before UpdateDirtyCells adds
		/// contributions.
		/// </summary>
		public Roster(Calendar calendar)
		{
			problem = calendar;
			// Using the shift type count as the sentinel means any real shift index compares
			// lower, which the combination branch of ApplyAssignments relies on.
			unassignedShift = calendar.ShiftTypeCount();
			// At most one anchor per day can be recorded, so the day count is a sufficient
			// capacity.
			visited = new VisitedSet(calendar.DayCount);
			cellPenalties = new double[calendar.DayCount];
			// Block cover arrays stay null when block cover is off; every use is guarded by
			// HasBlockCover.
			if (calendar.HasBlockCover)
			{
				coverCounts = new int[calendar.BlockRequirements.Length];
				coverPenalties = new double[calendar.BlockRequirements.Length];
			}
			dirtyEmployees = new bool[calendar.EmployeeCount()];
			changedEmployees = new bool[calendar.EmployeeCount()];
			for (int i = 0; i < calendar.EmployeeCount(); i++)
			{
				dirtyEmployees[i] = true;
				changedEmployees[i] = true;
			}
			VarValues = new double[calendar.Variables.Count];
			// Each rule gets its own Sample, so cached rule penalties survive between
			// ComputeRuleDelta calls.
			shiftCaches = new Sample[calendar.Rules.Length];
			for (int i = 0; i < shiftCaches.Length; i++)
			{
				shiftCaches[i] = new Sample();
			}
			int employeeCount = calendar.EmployeeCount();
			employees = new EmployeeSchedule[employeeCount];
			employeesCopy = new EmployeeSchedule[employeeCount];
			// Dictionary.Add throws on a duplicate key, so two employees with the same Id stop
			// construction here.
			employeesById = new Dictionary<string, EmployeeSchedule>(employeeCount);
			for (int i = 0; i < calendar.EmployeeCount(); i++)
			{
				Employee employee = calendar.GetEmployee(i);
				EmployeeSchedule schedule = new EmployeeSchedule(this, employee, i);
				employeesById.Add(employee.Id, schedule);
				employees[i] = schedule;
				// Both arrays start with the same schedule objects in employee index order.
				employeesCopy[i] = schedule;
			}
			int objectiveCount = calendar.Cover.Objectives.Length;
			ruleStates = new TermGroup[objectiveCount];
			// Starts empty and grows by one for each term FindOrCreateTerm creates.
			terms = new ObjectiveTerm[0];
			for (int i = 0; i < objectiveCount; i++)
			{
				Objective objective = calendar.Cover.Objectives[i];
				ruleStates[i] = new TermGroup(calendar);
				// Objectives that match an existing term share it, so their per-day Values
				// accumulate once for all of them.
				ObjectiveTerm term = FindOrCreateTerm(objective);
				ruleStates[i].Term = term;
			}
			for (int e = 0; e < problem.EmployeeCount(); e++)
			{
				Employee employee = problem.GetEmployee(e);
				EmployeeSchedule schedule = FindEmployee(employee.Id);
				// Requirements[shift] lists the distinct terms counted on the same day when that
				// shift is worked; it stays null for a shift with no required rows, which the
				// contribution methods test for.
				schedule.Requirements = new ObjectiveTerm[calendar.ShiftTypeCount()][];
				for (int shift = 0; shift < calendar.ShiftTypeCount(); shift++)
				{
					List<ObjectiveTerm> list = new List<ObjectiveTerm>(objectiveCount);
					if (employee.RequiredRows[shift] != null)
					{
						for (int j = 0; j < employee.RequiredRows[shift].Length; j++)
						{
							Objective objective = employee.RequiredRows[shift][j];
							ObjectiveTerm term = ruleStates[objective.Index].Term;
							// An objective can map to an already listed shared term; the check
							// keeps each term once so a single shift adds to it once.
							if (!list.Contains(term))
							{
								list.Add(term);
							}
						}
					}
					if (list.Count > 0)
					{
						schedule.Requirements[shift] = list.ToArray();
					}
				}
				// Limits[shift] lists terms counted on the following day when that shift is
				// worked, built only for shift types whose IsDirty flag is set.
				schedule.Limits = new ObjectiveTerm[calendar.ShiftTypeCount()][];
				for (int shift = 0; shift < calendar.ShiftTypeCount(); shift++)
				{
					List<ObjectiveTerm> list = new List<ObjectiveTerm>(objectiveCount);
					ShiftType shiftType = calendar.GetShiftType(shift);
					// The outer loop runs once per excluded shift id but reads the same optional
					// rows each time, and the Contains check keeps the list distinct, so the
					// result depends only on whether that array is non-empty.
					if (shiftType.IsDirty)
					{
						for (int j = 0; j < shiftType.GetExcludedShiftIds().Length; j++)
						{
							Objective[] optional = employee.OptionalRows[shift];
							if (optional != null)
							{
								for (int k = 0; k < optional.Length; k++)
								{
									Objective objective = optional[k];
									ObjectiveTerm term = ruleStates[objective.Index].Term;
									if (!list.Contains(term))
									{
										list.Add(term);
									}
								}
							}
						}
					}
					if (list.Count > 0)
					{
						schedule.Limits[shift] = list.ToArray();
					}
				}
			}
			// Each evaluator is registered in the ScheduleNotes of every worker it names, which is
			// how pairing deltas and MarkDirty find the constraints touching an employee.
			if (calendar.HasPairings)
			{
				List<ConstraintEvaluator> evaluators = new List<ConstraintEvaluator>(calendar.Pairings.Count);
				for (int i = 0; i < calendar.Pairings.Count; i++)
				{
					Constraint constraint = calendar.Pairings[i];
					ConstraintEvaluator evaluator = new ConstraintEvaluator(this, constraint);
					evaluators.Add(evaluator);
					Employee[] workers = constraint.Workers;
					foreach (Employee worker in workers)
					{
						FindEmployee(worker.Id).ScheduleNotes.Add(evaluator);
					}
				}
				pairings = evaluators.ToArray();
			}
			// Fixed assignments are applied first so the initial Recalculate scores a roster that
			// already contains them.
			UpdateDirtyCells();
			Recalculate();
		}

		/// <summary>
		/// Applies every fixed shift from each employee's FixedShifts flags, laid out as day *
		/// shiftCount + shift. An employee without combination rules gets a fixed shift only on a
		/// day that is still unassigned; one with combination rules gets it unless that exact day
		/// and shift flag is already set. The schedules are not marked dirty here.
		/// </summary>
		internal void UpdateDirtyCells()
		{
			if (!problem.HasFixedAssignments)
			{
				return;
			}
			int shiftCount = problem.ShiftTypeCount();
			EmployeeSchedule[] all = employees;
			foreach (EmployeeSchedule schedule in all)
			{
				for (int day = 0; day < problem.DayCount; day++)
				{
					for (int shift = 0; shift < shiftCount; shift++)
					{
						// Example with 4 shift types: day 2, shift 1 reads flag 2 * 4 + 1 = 9.
						if (!schedule.Person.FixedShifts[day * shiftCount + shift])
						{
							continue;
						}
						if (!schedule.Person.HasCombinationRules)
						{
							if (schedule.Assignments[day] != unassignedShift)
							{
								continue;
							}
						}
						else if (schedule.AssignedFlags[day * shiftCount + shift])
						{
							continue;
						}
						// A single-element array makes ApplyAssignments treat it as a one-day move
						// starting at this day.
						int[] shifts = new int[1] { shift };
						ApplyAssignments(schedule, shifts, day);
					}
				}
			}
		}

		/// <summary>
		/// Returns an existing term when a non-fixed term matches the objective on scope level,
		/// contract index, coupling mode and name, and for Daily scope also on argument source and
		/// source index. Objectives with annotations always get a new term. The first matching term
		/// wins.
		/// </summary>
		private ObjectiveTerm FindOrCreateTerm(Objective objective)
		{
			if (!objective.HasAnnotations)
			{
				ObjectiveTerm[] known = terms;
				foreach (ObjectiveTerm term in known)
				{
					// The negated match is skipped; the second half also rejects a Daily objective
					// whose source or index differs, even when every other field matches.
					if (!(!term.IsFixed && term.Level == objective.ScopeLevel && term.Position == objective.ContractIndex && term.CouplingMode == objective.Mode && term.Label == objective.Name) || (objective.ScopeLevel == Objective.Scope.Daily && (objective.Source != term.ArgSource || objective.SourceIndex != term.ArgIndex)))
					{
						continue;
					}
					return term;
				}
			}
			// Array.Resize copies the array each time, so term creation is linear in the number of
			// terms created so far.
			ObjectiveTerm created = new ObjectiveTerm(problem, objective);
			Array.Resize(ref terms, terms.Length + 1);
			terms[terms.Length - 1] = created;
			return created;
		}

		/// <summary>
		/// The new roster's constructor applies fixed assignments, then CopyStateFrom clears every
		/// schedule and copies the source's shifts, so the copy matches the source rather than the
		/// fixed defaults.
		/// </summary>
		public Roster Clone()
		{
			Roster copy = new Roster(problem);
			copy.CopyStateFrom(this, false);
			copy.Recalculate();
			return copy;
		}

		/// <summary>
		/// Clears every schedule of this roster, optionally marking each dirty, then replays the
		/// source's assignments one shift at a time through ApplyAssignments so all accumulators
		/// are rebuilt. Source employees whose Id is not in this roster are skipped. Cached
		/// penalties are not recomputed; callers such as Clone call Recalculate afterwards.
		/// </summary>
		internal void CopyStateFrom(Roster source, bool markDirty)
		{
			int dayCount = problem.DayCount;
			EmployeeSchedule[] all = employees;
			foreach (EmployeeSchedule current in all)
			{
				// Clearing goes through ClearAssignments so each removed shift's contributions are
				// subtracted before new ones are added.
				ClearAssignments(current, 0, dayCount);
				if (markDirty)
				{
					MarkDirty(current);
				}
			}
			int[] shifts = new int[1];
			for (int i = 0; i < source.employees.Length; i++)
			{
				EmployeeSchedule other = source.employees[i];
				EmployeeSchedule schedule = FindEmployee(other.Person.Id);
				if (schedule == null)
				{
					continue;
				}
				// Employees with combination rules can hold several shifts on one day, so every
				// set flag is copied instead of the single Assignments value.
				if (schedule.Person.HasCombinationRules)
				{
					int shiftCount = source.problem.ShiftTypeCount();
					for (int day = 0; day < source.problem.DayCount; day++)
					{
						// Assignments holds the sentinel only when no flag is set on that day, so
						// the flag scan can be skipped.
						if (other.Assignments[day] == source.unassignedShift)
						{
							continue;
						}
						int offset = day * shiftCount;
						for (int shift = 0; shift < shiftCount; shift++)
						{
							if (other.AssignedFlags[offset + shift])
							{
								shifts[0] = shift;
								ApplyAssignments(schedule, shifts, day);
							}
						}
					}
					continue;
				}
				// Without combination rules each day holds at most one shift, taken from
				// Assignments.
				for (int day = 0; day < source.problem.DayCount; day++)
				{
					int shift = other.Assignments[day];
					if (shift != source.unassignedShift)
					{
						shifts[0] = shift;
						ApplyAssignments(schedule, shifts, day);
					}
				}
			}
		}

		/// <summary>
		/// Rounds the total penalty up to an integer, except when the value is only a tolerance
		/// above an integer. Example: 5.4 gives 6; 5.0000000001 has ceiling 6 and a gap equal to 1
		/// within Core.Dbl's tolerance, so it gives 5.
		/// </summary>
		[Obsolete("Use Roster.Penalty (which is a double) instead.")]
		public int PenaltyRounded
		{
			get
			{
				double penalty = GetTotalPenalty();
				double rounded = Math.Ceiling(penalty);
				if (Core.Dbl.EQ(rounded - penalty, 1.0))
				{
					return (int)penalty;
				}
				return (int)rounded;
			}
		}

		/// <summary>
		/// Adds the rule, pairing and cover part from the last report to the summed employee costs;
		/// both parts come from the last full evaluation, not from uncommitted deltas.
		/// </summary>
		[SpecialName]
		public double GetTotalPenalty()
		{
			return rulePenalty + totalPenalty;
		}

		/// <summary>
		/// Returns null for an unknown id instead of throwing; TryGetValue leaves value null on a
		/// miss.
		/// </summary>
		internal EmployeeSchedule FindEmployee(string id)
		{
			EmployeeSchedule value = null;
			employeesById.TryGetValue(id, out value);
			return value;
		}

		/// <summary>
		/// Iterates the construction-order array, so the result does not depend on any sort applied
		/// to employees.
		/// </summary>
		internal void ResetAssignments()
		{
			int dayCount = problem.DayCount;
			EmployeeSchedule[] all = employeesCopy;
			foreach (EmployeeSchedule schedule in all)
			{
				ClearAssignments(schedule, 0, dayCount);
			}
		}

		/// <summary>
		/// Adds shifts[i] on day startDay + i; entries equal to unassignedShift leave their day
		/// untouched. Example with 3 shift types: shifts {2, 3, 0} from day 5 sets day 5 to shift
		/// 2, skips day 6 and sets day 7 to shift 0. Each added shift feeds AddShiftContribution,
		/// and block cover is recomputed for the whole range afterwards.
		/// </summary>
		internal void ApplyAssignments(EmployeeSchedule schedule, int[] shifts, int startDay)
		{
			// Without combination rules the day's value is overwritten without subtracting the
			// shift it held, so callers clear or release the day first to keep the accumulators
			// matching the assignments.
			if (!schedule.Person.HasCombinationRules)
			{
				for (int i = 0; i < shifts.Length; i++)
				{
					int shift = shifts[i];
					if (shift != unassignedShift)
					{
						int day = startDay + i;
						schedule.Assignments[day] = shift;
						AddShiftContribution(schedule, shift, day);
					}
				}
			}
			else
			{
				int shiftCount = problem.ShiftTypeCount();
				for (int j = 0; j < shifts.Length; j++)
				{
					int shift = shifts[j];
					if (shift != unassignedShift)
					{
						int day = startDay + j;
						// With combination rules Assignments keeps the lowest shift index held
						// that day; since the sentinel is the largest index, the first shift added
						// always replaces it.
						if (shift < schedule.Assignments[day])
						{
							schedule.Assignments[day] = shift;
						}
						// The flag array records every shift held that day; it is the source of
						// truth that ReleaseAssignments and WriteRoster scan.
						schedule.AssignedFlags[day * shiftCount + shift] = true;
						AddShiftContribution(schedule, shift, day);
					}
				}
			}
			// Block cover depends on the pattern of shifts over several days, so it is recomputed
			// after all shifts in the range are placed.
			if (problem.HasBlockCover)
			{
				UpdateBlockCover(schedule, startDay, shifts.Length);
			}
		}

		/// <summary>
		/// Adds one worked shift to every accumulator it affects: variable patterns for this
		/// employee, day and shift; required terms on the same day; and, when next-day cover is on
		/// and the next day exists, limit terms on the following day. RemoveShiftContribution must
		/// perform the exact inverse, or Values and VarValues drift away from the assignments.
		/// </summary>
		private void AddShiftContribution(EmployeeSchedule schedule, int shift, int day)
		{
			if (problem.Variables.Count > 0)
			{
				// PatternIndex is indexed by employee index, then day, then shift, and holds null
				// where no variable depends on that cell.
				SchedulePattern[] patterns = problem.PatternIndex[schedule.Person.EmployeeIndex][day][shift];
				if (patterns != null)
				{
					for (int i = 0; i < patterns.Length; i++)
					{
						SchedulePattern pattern = patterns[i];
						// A pattern with a primary index adds the shift type's skill value for
						// that day through ColumnMap; a negative column means the shift does not
						// provide that skill and nothing is added.
						if (pattern.PrimaryIndex >= 0)
						{
							ShiftType shiftType = problem.GetShiftType(shift);
							int column = shiftType.ColumnMap[pattern.PrimaryIndex];
							if (column >= 0)
							{
								VarValues[pattern.Id] += shiftType.SkillDayValues[column][day];
							}
						}
						else if (pattern.SecondaryIndex >= 0)
						{
							double coverValue = schedule.Person.GetCoverValue(pattern.SecondaryIndex, shift);
							VarValues[pattern.Id] += coverValue;
						}
						else
						{
							// A pattern with neither index counts worked shifts, adding one per
							// shift.
							VarValues[pattern.Id]++;
						}
					}
				}
			}
			ObjectiveTerm[] required = schedule.Requirements[shift];
			if (required != null)
			{
				for (int j = 0; j < required.Length; j++)
				{
					ObjectiveTerm term = required[j];
					// Fixed terms add a weight from the employee's CoverWeights matrix for the
					// term's group, while other terms count one head per shift.
					if (term.IsFixed)
					{
						CoverWeightMatrix matrix = schedule.Person.CoverWeights[term.Group];
						double weight = GetCoverWeight(matrix, day, shift);
						term.Values[day] += weight;
					}
					else
					{
						term.Values[day]++;
					}
				}
			}
			// Limit terms land on day + 1, so the last day of the horizon has nowhere to add them
			// and returns early.
			if (!problem.HasNextDayCover || day + 1 >= problem.DayCount)
			{
				return;
			}
			ObjectiveTerm[] limits = schedule.Limits[shift];
			if (limits == null)
			{
				return;
			}
			for (int k = 0; k < limits.Length; k++)
			{
				ObjectiveTerm term = limits[k];
				if (term.IsFixed)
				{
					CoverWeightMatrix matrix = schedule.Person.CoverWeights[term.Group];
					double weight = GetCoverWeight(matrix, day + 1, shift);
					term.Values[day + 1] += weight;
				}
				else
				{
					term.Values[day + 1]++;
				}
			}
		}

		/// <summary>
		/// Missing matrix, missing values or a missing day row all yield weight 0, so sparse
		/// matrices are allowed.
		/// </summary>
		private double GetCoverWeight(CoverWeightMatrix matrix, int day, int shift)
		{
			if (matrix == null)
			{
				return 0.0;
			}
			double[][] values = matrix.Values;
			if (values == null)
			{
				return 0.0;
			}
			double[] row = values[day];
			if (row == null)
			{
				return 0.0;
			}
			return row[shift];
		}

		/// <summary>
		/// Removes the listed shifts, with shifts[i] on day startDay + i and sentinel entries
		/// skipped, then recomputes block cover over the range. Contributions are subtracted for
		/// the shift named in the array, so each listed shift must be one the employee actually
		/// holds on that day.
		/// </summary>
		internal void ReleaseAssignments(EmployeeSchedule schedule, int startDay, int[] shifts)
		{
			if (!schedule.Person.HasCombinationRules)
			{
				for (int i = 0; i < shifts.Length; i++)
				{
					int shift = shifts[i];
					if (shift != unassignedShift)
					{
						int day = startDay + i;
						// Without combination rules the day simply becomes unassigned, whatever
						// shift it held.
						schedule.Assignments[day] = unassignedShift;
						RemoveShiftContribution(schedule, day, shift);
					}
				}
			}
			else
			{
				int shiftCount = problem.ShiftTypeCount();
				for (int j = 0; j < shifts.Length; j++)
				{
					int day = startDay + j;
					int shift = shifts[j];
					if (shift == unassignedShift)
					{
						continue;
					}
					// After clearing the flag, Assignments is reset to the lowest remaining
					// flagged shift, or the sentinel if none is left. Example with 3 shift types
					// and flags {1, 2} on a day: releasing 1 leaves Assignments at 2.
					int offset = day * shiftCount;
					schedule.AssignedFlags[offset + shift] = false;
					bool found = false;
					for (int k = 0; k < shiftCount; k++)
					{
						if (schedule.AssignedFlags[offset + k])
						{
							schedule.Assignments[day] = k;
							found = true;
							break;
						}
					}
					if (!found)
					{
						schedule.Assignments[day] = unassignedShift;
					}
					RemoveShiftContribution(schedule, day, shift);
				}
			}
			// Block cover is refreshed for the full released range even when every entry was the
			// sentinel.
			if (!problem.HasBlockCover)
			{
				return;
			}
			UpdateBlockCover(schedule, startDay, shifts.Length);
		}

		/// <summary>
		/// Removes whatever is held on each day in [startDay, startDay + length), subtracting each
		/// shift's contributions, then recomputes block cover for that range. Days already
		/// unassigned are skipped.
		/// </summary>
		internal void ClearAssignments(EmployeeSchedule schedule, int startDay, int length)
		{
			if (!schedule.Person.HasCombinationRules)
			{
				for (int i = 0; i < length; i++)
				{
					int day = startDay + i;
					int shift = schedule.Assignments[day];
					if (shift != unassignedShift)
					{
						schedule.Assignments[day] = unassignedShift;
						RemoveShiftContribution(schedule, day, shift);
					}
				}
			}
			else
			{
				int shiftCount = problem.ShiftTypeCount();
				for (int j = 0; j < length; j++)
				{
					int day = startDay + j;
					// For combination employees a sentinel Assignments value means no flags are
					// set, so that day has nothing to clear.
					if (schedule.Assignments[day] == unassignedShift)
					{
						continue;
					}
					schedule.Assignments[day] = unassignedShift;
					int offset = day * shiftCount;
					// Every flagged shift of the day is cleared and subtracted individually
					// because each added its own contributions.
					for (int k = 0; k < shiftCount; k++)
					{
						if (schedule.AssignedFlags[offset + k])
						{
							schedule.AssignedFlags[offset + k] = false;
							RemoveShiftContribution(schedule, day, k);
						}
					}
				}
			}
			if (!problem.HasBlockCover)
			{
				return;
			}
			UpdateBlockCover(schedule, startDay, length);
		}

		/// <summary>
		/// Mirror of AddShiftContribution, subtracting the same amounts; note that the day and
		/// shift parameters come in the opposite order.
		/// </summary>
		private void RemoveShiftContribution(EmployeeSchedule schedule, int day, int shift)
		{
			if (problem.Variables.Count > 0)
			{
				SchedulePattern[] patterns = problem.PatternIndex[schedule.Person.EmployeeIndex][day][shift];
				if (patterns != null)
				{
					for (int i = 0; i < patterns.Length; i++)
					{
						SchedulePattern pattern = patterns[i];
						if (pattern.PrimaryIndex >= 0)
						{
							ShiftType shiftType = problem.GetShiftType(shift);
							int column = shiftType.ColumnMap[pattern.PrimaryIndex];
							if (column >= 0)
							{
								VarValues[pattern.Id] -= shiftType.SkillDayValues[column][day];
							}
						}
						else if (pattern.SecondaryIndex >= 0)
						{
							double coverValue = schedule.Person.GetCoverValue(pattern.SecondaryIndex, shift);
							VarValues[pattern.Id] -= coverValue;
						}
						else
						{
							VarValues[pattern.Id]--;
						}
					}
				}
			}
			ObjectiveTerm[] required = schedule.Requirements[shift];
			if (required != null)
			{
				for (int j = 0; j < required.Length; j++)
				{
					ObjectiveTerm term = required[j];
					if (term.IsFixed)
					{
						CoverWeightMatrix matrix = schedule.Person.CoverWeights[term.Group];
						double weight = GetCoverWeight(matrix, day, shift);
						term.Values[day] -= weight;
					}
					else
					{
						term.Values[day]--;
					}
				}
			}
			if (!problem.HasNextDayCover || day + 1 >= problem.DayCount)
			{
				return;
			}
			ObjectiveTerm[] limits = schedule.Limits[shift];
			if (limits == null)
			{
				return;
			}
			for (int k = 0; k < limits.Length; k++)
			{
				ObjectiveTerm term = limits[k];
				if (term.IsFixed)
				{
					CoverWeightMatrix matrix = schedule.Person.CoverWeights[term.Group];
					double weight = GetCoverWeight(matrix, day + 1, shift);
					term.Values[day + 1] -= weight;
				}
				else
				{
					term.Values[day + 1]--;
				}
			}
		}

		/// <summary>
		/// Adds the named shift type on one day and flags the employee; an unknown employee or
		/// shift id, or an invalid day, leaves the roster unchanged. The day is not cleared first,
		/// so on an already assigned day the old shift's contributions remain counted.
		/// </summary>
		public void PinShift(string employeeId, string shiftTypeId, int day)
		{
			EmployeeSchedule schedule = FindEmployee(employeeId);
			if (schedule == null)
			{
				return;
			}
			ShiftType shiftType = problem.FindShiftType(shiftTypeId);
			if (shiftType != null && problem.IsValidDay(day))
			{
				int[] shifts = new int[1] { shiftType.Index };
				ApplyAssignments(schedule, shifts, day);
				MarkDirty(schedule);
			}
		}

		/// <summary>
		/// Clears all shifts on one day for the employee and flags it; unknown ids and invalid days
		/// are ignored.
		/// </summary>
		internal void ClearDay(string employeeId, int day)
		{
			EmployeeSchedule schedule = FindEmployee(employeeId);
			if (schedule != null && problem.IsValidDay(day))
			{
				ClearAssignments(schedule, day, 1);
				MarkDirty(schedule);
			}
		}

		/// <summary>
		/// Takes a shift index rather than an id and releases that shift on the day through
		/// ReleaseAssignments; the sentinel value and unknown employees or days do nothing.
		/// </summary>
		internal void SetDay(string employeeId, int day, int shift)
		{
			if (shift != unassignedShift)
			{
				EmployeeSchedule schedule = FindEmployee(employeeId);
				if (schedule != null && problem.IsValidDay(day))
				{
					int[] shifts = new int[1] { shift };
					ReleaseAssignments(schedule, day, shifts);
					MarkDirty(schedule);
				}
			}
		}

		/// <summary>
		/// Looks the shift type up by id and releases it on the given day through
		/// ReleaseAssignments, then flags the employee; it removes rather than adds the shift.
		/// </summary>
		public void PinShiftAtDay(string employeeId, string shiftTypeId, int day)
		{
			EmployeeSchedule schedule = FindEmployee(employeeId);
			if (schedule == null)
			{
				return;
			}
			ShiftType shiftType = problem.FindShiftType(shiftTypeId);
			if (shiftType != null && problem.IsValidDay(day))
			{
				int[] shifts = new int[1] { shiftType.Index };
				ReleaseAssignments(schedule, day, shifts);
				MarkDirty(schedule);
			}
		}

		/// <summary>
		/// Recomputes which block requirements this employee covers and updates coverCounts and
		/// term baselines for any that changed. It first records, for eligible requirements listed
		/// on days in the range, whether the schedule matches the block; then it chooses active
		/// blocks greedily in requirement order, skipping any whose day and shift cells overlap an
		/// earlier active block; finally it diffs against the previous active set in PinnedDays.
		/// </summary>
		private void UpdateBlockCover(EmployeeSchedule schedule, int startDay, int length)
		{
			int endDay = startDay + length;
			// A requirement can be listed on several days of the range, so it is matched only
			// once.
			Dictionary<int, bool> seen = new Dictionary<int, bool>();
			for (int day = startDay; day < endDay; day++)
			{
				CoverRequirement[] requirements = problem.BlockRequirementsByDay[day];
				foreach (CoverRequirement requirement in requirements)
				{
					if (problem.BlockEligibility[schedule.Person.EmployeeIndex][requirement.Index] && !seen.ContainsKey(requirement.Index))
					{
						seen.Add(requirement.Index, true);
						// LockedDays keeps the match result for every requirement between calls,
						// so requirements outside this range retain their earlier result in the
						// greedy pass below.
						schedule.LockedDays[requirement.Index] = schedule.MatchesPattern(requirement.Day, requirement.Block);
					}
				}
			}
			// A fresh array is built and later stored in PinnedDays, so the previous active set is
			// still available for the comparison.
			bool[] active = new bool[problem.BlockRequirements.Length];
			bool[] used = null;
			for (int i = 0; i < schedule.LockedDays.Length; i++)
			{
				if (!schedule.LockedDays[i])
				{
					continue;
				}
				int shiftCount = problem.ShiftTypeCount();
				if (used == null)
				{
					used = new bool[problem.DayCount * shiftCount];
				}
				CoverRequirement requirement = problem.BlockRequirements[i];
				bool overlaps = false;
				// Example: block A (lower index) uses day 3 shift 1 and block B uses day 3 shift 1
				// plus day 4 shift 2; with both matched, A becomes active and B is rejected
				// because day 3 shift 1 is already used.
				for (int offset = 0; offset < requirement.Block.ShiftsByDay.Length && !overlaps; offset++)
				{
					int day = requirement.Day + offset;
					ShiftType[] dayShifts = requirement.Block.ShiftsByDay[offset];
					foreach (ShiftType shiftType in dayShifts)
					{
						if (shiftType != null && used[day * shiftCount + shiftType.Index])
						{
							overlaps = true;
							break;
						}
					}
				}
				if (overlaps)
				{
					continue;
				}
				// Marking the block's cells only after it is accepted keeps rejected blocks from
				// blocking later ones.
				active[requirement.Index] = true;
				for (int offset = 0; offset < requirement.Block.ShiftsByDay.Length; offset++)
				{
					int day = requirement.Day + offset;
					ShiftType[] dayShifts = requirement.Block.ShiftsByDay[offset];
					foreach (ShiftType shiftType in dayShifts)
					{
						if (shiftType != null)
						{
							used[day * shiftCount + shiftType.Index] = true;
						}
					}
				}
			}
			// Only requirements whose active state flipped change coverCounts, so repeated calls
			// on an unchanged schedule have no effect.
			for (int i = 0; i < active.Length; i++)
			{
				bool isActive = active[i];
				if (isActive == schedule.PinnedDays[i])
				{
					continue;
				}
				CoverRequirement requirement = problem.BlockRequirements[i];
				if (isActive)
				{
					coverCounts[requirement.Index]++;
					// Baselines move only while the count is within the minimum. Example with
					// minimum 2: a count rising 1 to 2 adds baselines, 2 to 3 does not; a count
					// falling 3 to 2 removes none, 2 to 1 removes them, so increases and decreases
					// stay symmetric.
					if (Core.Dbl.LE(coverCounts[requirement.Index], requirement.Minimum))
					{
						AdjustBaselines(schedule, requirement, 1.0);
					}
				}
				else
				{
					coverCounts[requirement.Index]--;
					if (Core.Dbl.LT(coverCounts[requirement.Index], requirement.Minimum))
					{
						AdjustBaselines(schedule, requirement, -1.0);
					}
				}
			}
			// Stored for the next call's comparison and read by WriteRoster to emit block
			// assignments.
			schedule.PinnedDays = active;
		}

		/// <summary>
		/// Adds amount to the Baselines of every non-fixed Independent term that the block's shifts
		/// feed, on the same day for required terms and on the next day for limit terms, mirroring
		/// where AddShiftContribution puts Values. Fixed and other coupling modes are left alone.
		/// </summary>
		private void AdjustBaselines(EmployeeSchedule schedule, CoverRequirement requirement, double amount)
		{
			for (int offset = 0; offset < requirement.Block.ShiftsByDay.Length; offset++)
			{
				int day = requirement.Day + offset;
				ShiftType[] dayShifts = requirement.Block.ShiftsByDay[offset];
				foreach (ShiftType shiftType in dayShifts)
				{
					if (shiftType == null)
					{
						continue;
					}
					ObjectiveTerm[] required = schedule.Requirements[shiftType.Index];
					if (required != null)
					{
						for (int k = 0; k < required.Length; k++)
						{
							ObjectiveTerm term = required[k];
							// Same filter as the limit terms below, written as a skip rather than
							// a test.
							if (term.IsFixed || term.CouplingMode != Objective.Coupling.Independent)
							{
								continue;
							}
							term.Baselines[day] += amount;
						}
					}
					// Next-day baselines follow the same horizon rule as next-day Values, so
					// nothing is added past the last day.
					if (!problem.HasNextDayCover || day + 1 >= problem.DayCount)
					{
						continue;
					}
					ObjectiveTerm[] limits = schedule.Limits[shiftType.Index];
					if (limits == null)
					{
						continue;
					}
					for (int l = 0; l < limits.Length; l++)
					{
						ObjectiveTerm term = limits[l];
						if (!term.IsFixed && term.CouplingMode == Objective.Coupling.Independent)
						{
							term.Baselines[day + 1] += amount;
						}
					}
				}
			}
		}

		/// <summary>
		/// Rescores every employee through RefreshAndScore and stores the sum, then rebuilds rule,
		/// pairing and cover penalties with a report that writes no XML, and returns the combined
		/// total.
		/// </summary>
		internal double Recalculate()
		{
			double total = 0.0;
			for (int i = 0; i < employees.Length; i++)
			{
				EmployeeSchedule schedule = employees[i];
				schedule.Cost = schedule.RefreshAndScore();
				total += schedule.Cost;
			}
			totalPenalty = total;
			// Also resets cellPenalties and every cached rule, pairing and objective penalty, so
			// later deltas start from a consistent baseline.
			WriteViolationReport(null);
			return GetTotalPenalty();
		}

		/// <summary>
		/// Full evaluation through each schedule's ScoreAll; with details, each employee's
		/// violation XML is parsed back to annotate it, and the roster report is parsed with every
		/// employee selected.
		/// </summary>
		internal double EvaluateWithDetails(bool withDetails)
		{
			double total = 0.0;
			for (int i = 0; i < employees.Length; i++)
			{
				EmployeeSchedule schedule = employees[i];
				schedule.Cost = schedule.ScoreAll();
				total += schedule.Cost;
				if (withDetails)
				{
					StringWriter stringWriter = new StringWriter();
					schedule.WriteXml(stringWriter);
					// The XML is written to a string only so ParseViolations can read it; without
					// details, WriteXml gets a null writer.
					schedule.ParseViolations(stringWriter.ToString(), true, false);
				}
				else
				{
					schedule.WriteXml(null);
				}
			}
			totalPenalty = total;
			if (withDetails)
			{
				// All flags true makes ParseViolations annotate every employee named in the
				// report.
				bool[] selected = new bool[problem.EmployeeCount()];
				for (int j = 0; j < selected.Length; j++)
				{
					selected[j] = true;
				}
				StringWriter report = new StringWriter();
				WriteViolationReport(report);
				ParseViolations(report.ToString(), true, false, selected);
			}
			else
			{
				WriteViolationReport(null);
			}
			return GetTotalPenalty();
		}

		/// <summary>
		/// Returns the penalty change caused by the given shifts from startDay for this employee,
		/// comparing each affected penalty with its cached value; commit also stores the new
		/// penalties and adjusts cellPenalties. Accumulators must already reflect the change,
		/// because the parts read current Values, coverCounts and evaluator state. rulePenalty and
		/// totalPenalty are not updated.
		/// </summary>
		internal double ComputeDelta(int[] shifts, int startDay, EmployeeSchedule schedule, bool commit)
		{
			double delta = 0.0;
			if (problem.Rules.Length != 0)
			{
				delta += ComputeRuleDelta(shifts, startDay, schedule, commit);
			}
			if (problem.HasPairings)
			{
				delta += ComputePairingDelta(shifts, startDay, schedule, commit);
			}
			// Block cover mode scores through NetValue over the whole horizon, whereas the plain
			// path only touches objectives linked to the moved shifts.
			if (problem.HasBlockCover)
			{
				delta += ComputeBlockCoverDelta(shifts, startDay, schedule, commit);
			}
			else
			{
				delta += ComputeCoverDelta(shifts, startDay, schedule, commit);
			}
			return delta;
		}

		/// <summary>
		/// Rescores only cover objectives listed in the employee's required rows for each assigned
		/// shift on its own day, and optional rows on the next day. A Minimum objective is
		/// penalised when its bound exceeds the value; a Maximum objective when a non-negative
		/// bound is below it. Example: bound 3, value 1, weight 10 gives 20 when linear and 2 * 2 *
		/// 10 = 40 otherwise.
		/// </summary>
		private double ComputeCoverDelta(int[] shifts, int startDay, EmployeeSchedule schedule, bool commit)
		{
			double delta = 0.0;
			for (int i = 0; i < shifts.Length; i++)
			{
				int shift = shifts[i];
				if (shift == unassignedShift)
				{
					continue;
				}
				int day = i + startDay;
				Objective[] required = schedule.Person.RequiredRows[shift];
				if (required != null)
				{
					for (int j = 0; j < required.Length; j++)
					{
						Objective objective = required[j];
						TermGroup group = ruleStates[objective.Index];
						ObjectiveTerm term = group.Term;
						double penalty = 0.0;
						double value = term.Values[day];
						double previous = group.Totals[day];
						double change;
						// The penalty is computed from term.Values, not NetValue, so block
						// baselines do not enter this path.
						if (objective.Direction == Objective.Sense.Minimum)
						{
							double bound = objective.Weights[day];
							if (Core.Dbl.GT(bound, value))
							{
								if (objective.Function == Objective.FunctionKind.Linear)
								{
									penalty = (bound - value) * objective.Value;
								}
								else
								{
									double gap = bound - value;
									penalty = gap * gap * objective.Value;
								}
							}
						}
						else
						{
							// A bound below -1E-06 disables the maximum check for that day.
							double bound = objective.Weights[day];
							if (bound > -1E-06 && Core.Dbl.LT(bound, value))
							{
								if (objective.Function == Objective.FunctionKind.Linear)
								{
									penalty = (value - bound) * objective.Value;
								}
								else
								{
									double gap = value - bound;
									penalty = gap * gap * objective.Value;
								}
							}
						}
						// previous is the last committed penalty, so a change that is only
						// estimated leaves the cache ready for a later commit.
						change = penalty - previous;
						delta += change;
						// Skipping near-equal penalties avoids drifting cellPenalties with
						// rounding noise.
						if (commit && Core.Dbl.NE(penalty, previous))
						{
							cellPenalties[day] += change;
							group.Totals[day] = penalty;
						}
					}
				}
				if (!problem.HasNextDayCover || day + 1 >= problem.DayCount)
				{
					continue;
				}
				// The next day's shift is taken from the same move when it exists; nextShiftType
				// stays null at the end of the array or for a sentinel or non-dirty shift type.
				int nextDay = day + 1;
				ShiftType nextShiftType = null;
				int nextShift = 0;
				if (i + 1 < shifts.Length)
				{
					nextShift = shifts[i + 1];
					if (nextShift != unassignedShift)
					{
						nextShiftType = problem.GetShiftType(nextShift);
						if (!nextShiftType.IsDirty)
						{
							nextShiftType = null;
						}
					}
				}
				// Optional rows carry next-day objectives; without them nothing further applies to
				// this day.
				Objective[] optional = schedule.Person.OptionalRows[shift];
				if (optional == null)
				{
					continue;
				}
				for (int j = 0; j < optional.Length; j++)
				{
					Objective objective = optional[j];
					// An objective is skipped when the next entry of this move is a dirty shift
					// type available for the objective's contract index and matches its source:
					// any shift for None, group membership for VariableList, or the exact index
					// otherwise.
					if (nextShiftType != null && nextShiftType.Availability[objective.ContractIndex] && (objective.Source == Objective.ArgumentSource.None || (objective.Source == Objective.ArgumentSource.VariableList && problem.IsInGroup(objective.SourceIndex, nextShift)) || (objective.Source != Objective.ArgumentSource.VariableList && objective.SourceIndex == nextShift)))
					{
						continue;
					}
					TermGroup group = ruleStates[objective.Index];
					ObjectiveTerm term = group.Term;
					double penalty = 0.0;
					double value = term.Values[nextDay];
					double previous = group.Totals[nextDay];
					double change;
					if (objective.Direction == Objective.Sense.Minimum)
					{
						double bound = objective.Weights[nextDay];
						if (Core.Dbl.GT(bound, value))
						{
							if (objective.Function == Objective.FunctionKind.Linear)
							{
								penalty = (bound - value) * objective.Value;
							}
							else
							{
								double gap = bound - value;
								penalty = gap * gap * objective.Value;
							}
						}
					}
					else
					{
						double bound = objective.Weights[nextDay];
						if (bound > -1E-06 && Core.Dbl.LT(bound, value))
						{
							if (objective.Function == Objective.FunctionKind.Linear)
							{
								penalty = (value - bound) * objective.Value;
							}
							else
							{
								double gap = value - bound;
								penalty = gap * gap * objective.Value;
							}
						}
					}
					change = penalty - previous;
					delta += change;
					if (commit && Core.Dbl.NE(penalty, previous))
					{
						cellPenalties[nextDay] += change;
						group.Totals[nextDay] = penalty;
					}
				}
			}
			return delta;
		}

		/// <summary>
		/// Reprices every block requirement the employee is eligible for and then every cover
		/// objective on every day using NetValue, so block baselines count. Block shortfall uses
		/// Linear or Quadratic pricing; other function kinds give 0 here.
		/// </summary>
		private double ComputeBlockCoverDelta(int[] shifts, int startDay, EmployeeSchedule schedule, bool commit)
		{
			double delta = 0.0;
			Dictionary<int, bool> seen = new Dictionary<int, bool>();
			// startDay is overwritten, so the scan always covers the full horizon regardless of
			// the move's range.
			startDay = 0;
			int dayCount = problem.DayCount;
			for (int day = startDay; day < dayCount; day++)
			{
				CoverRequirement[] requirements = problem.BlockRequirementsByDay[day];
				foreach (CoverRequirement requirement in requirements)
				{
					if (!problem.BlockEligibility[schedule.Person.EmployeeIndex][requirement.Index] || seen.ContainsKey(requirement.Index))
					{
						continue;
					}
					seen.Add(requirement.Index, true);
					// Counts are read as doubles so the shortfall arithmetic and the tolerance
					// comparisons use floating point.
					double count = coverCounts[requirement.Index];
					double penalty = 0.0;
					if (requirement.HasMinimum)
					{
						double minimum = requirement.Minimum;
						if (Core.Dbl.GT(minimum, count))
						{
							if (requirement.Function == Objective.FunctionKind.Linear)
							{
								penalty += (minimum - count) * requirement.Weight;
							}
							else if (requirement.Function == Objective.FunctionKind.Quadratic)
							{
								double shortfall = minimum - count;
								penalty += shortfall * shortfall * requirement.Weight;
							}
						}
					}
					double previous = coverPenalties[requirement.Index];
					// Only real changes are added or committed, keeping unchanged requirements out
					// of the delta.
					if (Core.Dbl.NE(penalty, previous))
					{
						double change = penalty - previous;
						if (commit)
						{
							coverPenalties[requirement.Index] = penalty;
							// A block's penalty is charged in full to every day it spans. Example:
							// a three-day block whose penalty rises by 4 adds 4 to each of its
							// three days.
							for (int k = 0; k < requirement.Block.ShiftsByDay.Length; k++)
							{
								cellPenalties[requirement.Day + k] += change;
							}
						}
						delta += change;
					}
				}
			}
			// Objectives are rescored on every day because baseline changes can affect any day a
			// block touches.
			int firstDay = 0;
			int lastDay = problem.DayCount - 1;
			for (int day = firstDay; day <= lastDay; day++)
			{
				for (int i = 0; i < problem.Cover.Objectives.Length; i++)
				{
					Objective objective = problem.Cover.Objectives[i];
					TermGroup group = ruleStates[i];
					ObjectiveTerm term = group.Term;
					double penalty = 0.0;
					// NetValue is used here, unlike ComputeCoverDelta, so values include block
					// baselines.
					double value = term.NetValue(day);
					double previous = group.Totals[day];
					double change;
					if (objective.Direction == Objective.Sense.Minimum)
					{
						double bound = objective.Weights[day];
						if (Core.Dbl.GT(bound, value))
						{
							if (objective.Function == Objective.FunctionKind.Linear)
							{
								penalty = (bound - value) * objective.Value;
							}
							else
							{
								double gap = bound - value;
								penalty = gap * gap * objective.Value;
							}
						}
					}
					else
					{
						double bound = objective.Weights[day];
						if (bound > -1E-06 && Core.Dbl.LT(bound, value))
						{
							if (objective.Function == Objective.FunctionKind.Linear)
							{
								penalty = (value - bound) * objective.Value;
							}
							else
							{
								double gap = value - bound;
								penalty = gap * gap * objective.Value;
							}
						}
					}
					change = penalty - previous;
					delta += change;
					if (commit && Core.Dbl.NE(penalty, previous))
					{
						cellPenalties[day] += change;
						group.Totals[day] = penalty;
					}
				}
			}
			return delta;
		}

		/// <summary>
		/// For each pairing evaluator touching the employee, rescores every anchor day that a moved
		/// day can influence: anchor = day - offset for each offset in the constraint's
		/// ShiftIndices. Anchors outside the horizon, unavailable, or already scored for this
		/// evaluator are skipped. Example: day 10 with offsets {0, 2} rescores anchors 10 and 8.
		/// </summary>
		private double ComputePairingDelta(int[] shifts, int startDay, EmployeeSchedule schedule, bool commit)
		{
			Calendar calendar = problem;
			double delta = 0.0;
			for (int i = 0; i < schedule.ScheduleNotes.Count; i++)
			{
				// The visited set is reset per evaluator, so one anchor can be scored once for
				// each evaluator.
				visited.visitedCount = 0;
				ConstraintEvaluator evaluator = schedule.ScheduleNotes[i];
				for (int j = 0; j < shifts.Length; j++)
				{
					if (shifts[j] == unassignedShift)
					{
						continue;
					}
					int day = j + startDay;
					for (int k = 0; k < evaluator.Constraint.ShiftIndices.Length; k++)
					{
						int offset = evaluator.Constraint.ShiftIndices[k];
						int anchor = day - offset;
						if (anchor >= 0 && anchor < calendar.DayCount && evaluator.Constraint.Availability[anchor] && !visited.Contains(anchor))
						{
							visited.visitedList[visited.visitedCount++] = anchor;
							// A true result from IsSatisfiedAt is scored as a violation, the same
							// reading WriteViolationReport uses; hard constraints contribute 0
							// here.
							bool hit = evaluator.IsSatisfiedAt(anchor);
							double previous = evaluator.Scores[anchor];
							double penalty = 0.0;
							if (hit && !evaluator.Constraint.IsHard)
							{
								penalty = evaluator.Constraint.Weight;
							}
							// Scores holds the committed penalty for each anchor, and
							// cellPenalties is moved by the same difference.
							if (Core.Dbl.NE(penalty, previous))
							{
								if (commit)
								{
									cellPenalties[anchor] -= previous;
									cellPenalties[anchor] += penalty;
									evaluator.Scores[anchor] = penalty;
								}
								delta += penalty - previous;
							}
						}
					}
				}
			}
			return delta;
		}

		/// <summary>
		/// Rescores each rule listed for this employee on the moved days, each rule at most once
		/// per call via the stamp kept in its Sample. A satisfied rule costs 0; otherwise Compute's
		/// result is floored at 0. Changes are measured against the Sample's cached Value and, when
		/// committed, spread in full over each of the rule's indices in cellPenalties.
		/// </summary>
		private double ComputeRuleDelta(int[] shifts, int startDay, EmployeeSchedule schedule, bool commit)
		{
			Calendar calendar = problem;
			double delta = 0.0;
			// On reaching int.MaxValue every Sample's stamp is cleared to 0 and counting restarts
			// at 1, so no stale stamp can equal the new one after overflow.
			if (evaluationStamp >= int.MaxValue)
			{
				for (int i = 0; i < shiftCaches.Length; i++)
				{
					shiftCaches[i].Count = 0;
				}
				evaluationStamp = 1;
			}
			else
			{
				evaluationStamp++;
			}
			// Rules are indexed by employee and then day; a null entry means no rule involves that
			// day.
			Formula[][] rules = calendar.RulesByEmployeeDay[schedule.Person.EmployeeIndex];
			for (int j = 0; j < shifts.Length; j++)
			{
				if (shifts[j] == unassignedShift)
				{
					continue;
				}
				int day = j + startDay;
				Formula[] dayRules = rules[day];
				if (dayRules == null)
				{
					continue;
				}
				for (int k = 0; k < dayRules.Length; k++)
				{
					Formula rule = dayRules[k];
					// A rule reached from several days of the same move is evaluated only on the
					// first.
					Sample cache = shiftCaches[rule.rowCount];
					if (cache.Count == evaluationStamp)
					{
						continue;
					}
					cache.Count = evaluationStamp;
					bool satisfied = rule.Evaluate(this);
					double penalty = 0.0;
					// Negative rule penalties are clamped to 0, matching the full report.
					if (!satisfied)
					{
						penalty = rule.Compute(this);
						if (penalty < 0.0)
						{
							penalty = 0.0;
						}
					}
					double previous = cache.Value;
					if (Core.Dbl.NE(penalty, previous))
					{
						if (commit)
						{
							cache.Value = penalty;
							double change = penalty - previous;
							// Each index names a day in cellPenalties that receives the whole
							// change.
							for (int l = 0; l < rule.indices.Length; l++)
							{
								int cell = rule.indices[l];
								cellPenalties[cell] += change;
							}
						}
						delta += penalty - previous;
					}
				}
			}
			return delta;
		}

		/// <summary>
		/// Rebuilds every roster-level penalty from scratch and, when a writer is given, writes
		/// them as RuleViolations, EmployeePairingsViolations and CoverViolations sections in the
		/// order ParseViolations reads them. With a null writer it only refreshes state:
		/// cellPenalties, rule Samples, evaluator Scores, coverPenalties, TermGroup Totals and
		/// Size, then rulePenalty, isFeasible and violationCount.
		/// </summary>
		internal void WriteViolationReport(TextWriter writer)
		{
			int hardViolations = 0;
			double penaltySum = 0.0;
			bool feasible = true;
			// Employee costs are not charged to cellPenalties here, so they hold only rule,
			// pairing and cover penalties.
			Array.Clear(cellPenalties, 0, cellPenalties.Length);
			if (problem.Rules.Length != 0)
			{
				if (writer != null)
				{
					writer.WriteLine("<RuleViolations>");
				}
				for (int i = 0; i < problem.Rules.Length; i++)
				{
					Formula rule = problem.Rules[i];
					Sample cache = shiftCaches[rule.rowCount];
					// Rule violations add penalty but never affect feasibility or the hard
					// violation count.
					if (!rule.Evaluate(this))
					{
						double penalty = rule.Compute(this);
						if (penalty < 0.0)
						{
							penalty = 0.0;
						}
						penaltySum += penalty;
						cache.Value = penalty;
						for (int j = 0; j < rule.indices.Length; j++)
						{
							int cell = rule.indices[j];
							cellPenalties[cell] += penalty;
						}
						if (writer == null)
						{
							continue;
						}
						writer.Write("<Violation><Label>" + XmlText.EscapeXml(rule.description) + "</Label><Penalty>" + Calendar.Format(penalty) + "</Penalty>");
						// For each employee the rule names, every day of any rule variable with a
						// shift for that employee is listed as a cell.
						for (int k = 0; k < rule.dimensions.Length; k++)
						{
							Employee employee = rule.dimensions[k];
							FindEmployee(employee.Id);
							bool[] cells = new bool[problem.DayCount];
							for (int l = 0; l < rule.variables.Length; l++)
							{
								SchedulePattern pattern = rule.variables[l];
								bool involved = false;
								for (int n = 0; n < pattern.Shifts.Length; n++)
								{
									if (pattern.Shifts[n].EmployeeIndex == employee.EmployeeIndex)
									{
										involved = true;
										break;
									}
								}
								if (involved)
								{
									for (int n = 0; n < pattern.DayIndexes.Length; n++)
									{
										int dayIndex = pattern.DayIndexes[n];
										cells[dayIndex] = true;
									}
								}
							}
							// The Cells element is always closed explicitly, even when empty,
							// which the reader's end-tag loop expects.
							writer.Write("<Cells Employee=\"" + employee.Id + "\">");
							for (int day = 0; day < cells.Length; day++)
							{
								if (cells[day])
								{
									writer.Write("<Cell>" + day + "</Cell>");
								}
							}
							writer.WriteLine("</Cells>");
						}
						writer.WriteLine("</Violation>");
					}
					else
					{
						cache.Value = 0.0;
					}
				}
				if (writer != null)
				{
					writer.WriteLine("</RuleViolations>");
				}
			}
			if (problem.HasPairings)
			{
				if (writer != null)
				{
					writer.WriteLine("<EmployeePairingsViolations>");
				}
				for (int i = 0; i < pairings.Length; i++)
				{
					ConstraintEvaluator evaluator = pairings[i];
					// Scores are rebuilt from zero so days no longer violated drop back to no
					// penalty.
					Array.Clear(evaluator.Scores, 0, evaluator.Scores.Length);
					List<int> cells = null;
					double pairPenalty = 0.0;
					int hits = 0;
					if (writer != null)
					{
						cells = new List<int>();
					}
					for (int j = 0; j < evaluator.Constraint.Days.Length; j++)
					{
						int day = evaluator.Constraint.Days[j];
						// IsSatisfiedAt returning true marks a violation on that day; hard
						// constraints make the roster infeasible instead of adding penalty.
						if (!evaluator.IsSatisfiedAt(day))
						{
							continue;
						}
						if (evaluator.Constraint.IsHard)
						{
							feasible = false;
							hardViolations++;
						}
						else
						{
							double penalty = evaluator.Constraint.Weight;
							evaluator.Scores[day] = penalty;
							cellPenalties[day] += penalty;
							penaltySum += penalty;
							pairPenalty += penalty;
						}
						if (writer != null)
						{
							cells.Add(day);
							hits++;
						}
					}
					// A pairing with no violated day writes nothing, and with a null writer the
					// loop just refreshes state.
					if (writer == null || hits <= 0)
					{
						continue;
					}
					writer.Write("<Violation>");
					for (int k = 0; k < evaluator.Constraint.Workers.Length; k++)
					{
						writer.Write("<Employee>" + evaluator.Constraint.Workers[k].Id + "</Employee>");
					}
					writer.Write("<Label>" + XmlText.EscapeXml(evaluator.Constraint.Label) + "</Label><Count>" + hits + "</Count><Penalty>" + Calendar.Format(pairPenalty) + "</Penalty><Cells>");
					for (int k = 0; k < cells.Count; k++)
					{
						writer.Write("<Cell>" + cells[k] + "</Cell>");
					}
					writer.Write("</Cells></Violation>");
				}
				if (writer != null)
				{
					writer.WriteLine("</EmployeePairingsViolations>");
				}
			}
			// The CoverViolations wrapper is written whenever a writer is given, even with no
			// cover objectives or violations.
			if (writer != null)
			{
				writer.WriteLine("<CoverViolations>");
			}
			if (problem.HasBlockCover)
			{
				int hardBlocks = 0;
				for (int i = 0; i < problem.BlockRequirements.Length; i++)
				{
					CoverRequirement requirement = problem.BlockRequirements[i];
					double count = coverCounts[i];
					coverPenalties[i] = 0.0;
					if (requirement.HasMinimum)
					{
						double penalty = 0.0;
						double minimum = requirement.Minimum;
						if (Core.Dbl.GT(minimum, count))
						{
							// A Constraint-kind requirement below its minimum counts as a hard
							// violation with penalty 0; Linear uses the shortfall times the weight
							// and any other kind uses its square. Example: minimum 3, count 1,
							// weight 5 gives 10 linear or 20 quadratic.
							if (requirement.Function == Objective.FunctionKind.Constraint)
							{
								hardBlocks++;
							}
							else if (requirement.Function == Objective.FunctionKind.Linear)
							{
								penalty = (minimum - count) * requirement.Weight;
								penaltySum += penalty;
								for (int k = 0; k < requirement.Block.ShiftsByDay.Length; k++)
								{
									cellPenalties[requirement.Day + k] += penalty;
								}
							}
							else
							{
								double shortfall = minimum - count;
								penalty = shortfall * shortfall * requirement.Weight;
								penaltySum += penalty;
								for (int k = 0; k < requirement.Block.ShiftsByDay.Length; k++)
								{
									cellPenalties[requirement.Day + k] += penalty;
								}
							}
							if (writer != null)
							{
								WriteBlockViolation(writer, requirement, count, penalty, requirement.Day, requirement.Label);
							}
						}
						// Reset to 0 above and set to the priced value here, so
						// ComputeBlockCoverDelta compares against this report's result.
						coverPenalties[i] += penalty;
					}
				}
				if (hardBlocks > 0)
				{
					feasible = false;
					hardViolations += hardBlocks;
				}
			}
			// Each objective is checked on every day; a Constraint-kind objective counts a hard
			// violation per failing day in group.Size, and others add their linear or squared gap
			// times Value to that day's penalty.
			for (int i = 0; i < problem.Cover.Objectives.Length; i++)
			{
				Objective objective = problem.Cover.Objectives[i];
				TermGroup group = ruleStates[i];
				ObjectiveTerm term = group.Term;
				// Size is recounted from zero on each report.
				group.Size = 0;
				if (objective.Direction == Objective.Sense.Minimum)
				{
					for (int day = 0; day < problem.DayCount; day++)
					{
						double penalty = 0.0;
						double value = term.NetValue(day);
						double bound = objective.Weights[day];
						if (Core.Dbl.GT(bound, value))
						{
							if (objective.Function == Objective.FunctionKind.Constraint)
							{
								group.Size++;
							}
							else if (objective.Function == Objective.FunctionKind.Linear)
							{
								penalty = (bound - value) * objective.Value;
								cellPenalties[day] += penalty;
								penaltySum += penalty;
							}
							else
							{
								double gap = bound - value;
								penalty = gap * gap * objective.Value;
								cellPenalties[day] += penalty;
								penaltySum += penalty;
							}
							if (writer != null)
							{
								string label = objective.GetLabel(day);
								WriteCoverViolation(writer, objective, objective.ContractIndex, value, penalty, day, label);
							}
						}
						// The stored total is 0 for satisfied days and for hard violations, which
						// ComputeCoverDelta later uses as the previous value.
						group.Totals[day] = penalty;
					}
				}
				else
				{
					for (int day = 0; day < problem.DayCount; day++)
					{
						double penalty = 0.0;
						double value = term.NetValue(day);
						double bound = objective.Weights[day];
						// As in the delta methods, a bound below -1E-06 disables the maximum check
						// for that day.
						if (bound > -1E-06 && Core.Dbl.LT(bound, value))
						{
							if (objective.Function == Objective.FunctionKind.Constraint)
							{
								group.Size++;
							}
							else if (objective.Function == Objective.FunctionKind.Linear)
							{
								penalty = (value - bound) * objective.Value;
								cellPenalties[day] += penalty;
								penaltySum += penalty;
							}
							else
							{
								double gap = value - bound;
								penalty = gap * gap * objective.Value;
								cellPenalties[day] += penalty;
								penaltySum += penalty;
							}
							if (writer != null)
							{
								string label = objective.GetLabel(day);
								WriteCoverViolation(writer, objective, objective.ContractIndex, value, penalty, day, label);
							}
						}
						group.Totals[day] = penalty;
					}
				}
				if (group.Size > 0)
				{
					feasible = false;
					hardViolations += group.Size;
				}
			}
			if (writer != null)
			{
				writer.Write("</CoverViolations>");
			}
			// These three fields are written only at the end, so they always reflect one complete
			// pass.
			rulePenalty = penaltySum;
			isFeasible = feasible;
			violationCount = hardViolations;
		}

		/// <summary>
		/// Writes one cover violation; count is the objective's value on the day, index selects a
		/// shift, time period or shift group according to the scope level, and elements appear in
		/// the order ParseViolations reads them.
		/// </summary>
		private void WriteCoverViolation(TextWriter writer, Objective objective, int index, double count, double penalty, int day, string label)
		{
			writer.Write("<Violation>");
			// Coupling modes other than Shared and Exclusive write no skill element.
			if (objective.Mode == Objective.Coupling.Shared)
			{
				writer.Write("<Skill>" + objective.Name + "</Skill>");
			}
			else if (objective.Mode == Objective.Coupling.Exclusive)
			{
				writer.Write("<SkillGroup>" + objective.Name + "</SkillGroup>");
			}
			// Only one of Shift, TimePeriod or ShiftGroup is written, chosen by scope, and scopes
			// other than these three write none.
			if (objective.ScopeLevel == Objective.Scope.Global)
			{
				writer.Write("<Shift>" + problem.GetShiftType(index).Code + "</Shift>");
			}
			else if (objective.ScopeLevel == Objective.Scope.Daily)
			{
				writer.Write("<TimePeriod>" + problem.GetTimePeriod(index).ToXml() + "</TimePeriod>");
			}
			else if (objective.ScopeLevel == Objective.Scope.Personal)
			{
				writer.Write("<ShiftGroup>" + problem.GetShiftGroup(index).Id + "</ShiftGroup>");
			}
			if (string.IsNullOrEmpty(label))
			{
				writer.Write("<Label></Label>");
			}
			else
			{
				writer.Write("<Label>" + XmlText.EscapeXml(label) + "</Label>");
			}
			// Counts and penalties go through Calendar.Format, and the reader parses them back
			// with RosterParser.Culture.
			writer.Write("<Count>" + Calendar.Format(count) + "</Count><Penalty>" + Calendar.Format(penalty) + "</Penalty><Cell>" + day + "</Cell></Violation>");
		}

		/// <summary>
		/// Writes one block violation; the cell is the requirement's first day even when the block
		/// spans several.
		/// </summary>
		private void WriteBlockViolation(TextWriter writer, CoverRequirement requirement, double count, double penalty, int day, string label)
		{
			writer.Write("<Violation>");
			if (requirement.Mode == Objective.Coupling.Shared)
			{
				writer.Write("<Skill>" + requirement.SkillName + "</Skill>");
			}
			else if (requirement.Mode == Objective.Coupling.Exclusive)
			{
				writer.Write("<SkillGroup>" + requirement.SkillName + "</SkillGroup>");
			}
			writer.Write("<ShiftBlock>" + requirement.Block.Id + "</ShiftBlock>");
			if (string.IsNullOrEmpty(label))
			{
				writer.Write("<Label></Label>");
			}
			else
			{
				writer.Write("<Label>" + XmlText.EscapeXml(label) + "</Label>");
			}
			writer.Write("<Count>" + Calendar.Format(count) + "</Count><Penalty>" + Calendar.Format(penalty) + "</Penalty><Cell>" + day + "</Cell></Violation>");
		}

		/// <summary>
		/// Writes every employee's assignments in the current employees order: active blocks from
		/// PinnedDays first, then per-day shifts by code. Combination employees emit every flagged
		/// shift on a day; others emit the single assigned shift, and unassigned days write
		/// nothing.
		/// </summary>
		internal void WriteRoster(TextWriter writer)
		{
			int shiftCount = problem.ShiftTypeCount();
			EmployeeSchedule[] all = employees;
			foreach (EmployeeSchedule schedule in all)
			{
				writer.Write("<Employee ID=\"" + schedule.Person.Id + "\">");
				// PinnedDays may be null, in which case no block assignments are written.
				if (schedule.PinnedDays != null)
				{
					for (int i = 0; i < schedule.PinnedDays.Length; i++)
					{
						if (!schedule.PinnedDays[i])
						{
							continue;
						}
						CoverRequirement requirement = problem.BlockRequirements[i];
						string value = "<Assign><Day>" + requirement.Day + "</Day><Shift type=\"shiftBlock\">" + requirement.Block.Id + "</Shift></Assign>";
						writer.Write(value);
					}
				}
				for (int day = 0; day < problem.DayCount; day++)
				{
					if (schedule.Person.HasCombinationRules)
					{
						int offset = day * shiftCount;
						for (int shift = 0; shift < shiftCount; shift++)
						{
							if (schedule.AssignedFlags[offset + shift])
							{
								string value2 = "<Assign><Day>" + day + "</Day><Shift>" + problem.GetShiftType(shift).Code + "</Shift></Assign>";
								writer.Write(value2);
							}
						}
						continue;
					}
					int assigned = schedule.Assignments[day];
					if (assigned != unassignedShift)
					{
						string value3 = "<Assign><Day>" + day + "</Day><Shift>" + problem.GetShiftType(assigned).Code + "</Shift></Assign>";
						writer.Write(value3);
					}
				}
				writer.Write("</Employee>");
			}
		}

		/// <summary>
		/// Per-employee violations come first, then the roster-level report, all inside one
		/// Violations element.
		/// </summary>
		internal void WriteViolations(TextWriter writer)
		{
			writer.Write("<Violations><EmployeeViolations>");
			EmployeeSchedule[] all = employees;
			foreach (EmployeeSchedule schedule in all)
			{
				schedule.WriteXml(writer);
			}
			writer.Write("</EmployeeViolations>");
			WriteViolationReport(writer);
			writer.Write("</Violations>");
		}

		/// <summary>
		/// Returns the bare Employee elements without an XML declaration or root element.
		/// </summary>
		public string GetRosterXml()
		{
			StringWriter stringWriter = new StringWriter();
			WriteRoster(stringWriter);
			return stringWriter.ToString();
		}

		/// <summary>
		/// Unknown employee ids produce an empty string rather than an error.
		/// </summary>
		public string GetEmployeeXml(string employeeId)
		{
			EmployeeSchedule schedule = FindEmployee(employeeId);
			if (schedule == null)
			{
				return "";
			}
			StringWriter stringWriter = new StringWriter();
			schedule.WriteXml(stringWriter);
			return stringWriter.ToString();
		}

		/// <summary>
		/// Writing the report also recomputes penalties, so this call refreshes state as a side
		/// effect.
		/// </summary>
		public string GetViolationsXml()
		{
			StringWriter stringWriter = new StringWriter();
			WriteViolationReport(stringWriter);
			return stringWriter.ToString();
		}

		public string GetRosterString(bool format)
		{
			return BuildRosterXml(false, format, true);
		}

		public string GetRosterString(bool includeViolations, bool format)
		{
			return BuildRosterXml(includeViolations, format, true);
		}

		/// <summary>
		/// Assembles a complete Roster document with optional assignment and violation sections;
		/// format passes the text through XmlText.FormatXml before returning it.
		/// </summary>
		internal string BuildRosterXml(bool includeViolations, bool format, bool includeRoster)
		{
			StringWriter stringWriter = new StringWriter();
			// Roster.xsd is named as the schema location for consumers of the output.
			stringWriter.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + Environment.NewLine + "<Roster xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"Roster.xsd\">");
			if (includeRoster)
			{
				WriteRoster(stringWriter);
			}
			if (includeViolations)
			{
				WriteViolations(stringWriter);
			}
			stringWriter.Write("</Roster>");
			// Formatting is applied to the finished text, so the XML is built identically either
			// way.
			if (format)
			{
				return XmlText.FormatXml(stringWriter.ToString());
			}
			return stringWriter.ToString();
		}

		/// <summary>
		/// Reorders the evaluation and output array by name and stores each schedule's new position
		/// in Order; employeesCopy keeps construction order.
		/// </summary>
		public void SortEmployeesByName()
		{
			Array.Sort(employees, new Comparison<EmployeeSchedule>(EmployeeSchedule.CompareByName));
			for (int i = 0; i < employees.Length; i++)
			{
				employees[i].Order = i;
			}
		}

		/// <summary>
		/// Uses the schedule type's default ordering, then renumbers Order to match the new
		/// positions.
		/// </summary>
		internal void SortEmployeesNatural()
		{
			Array.Sort(employees);
			for (int i = 0; i < employees.Length; i++)
			{
				employees[i].Order = i;
			}
		}

		/// <summary>
		/// Requires both the roster-level flag from the last report and a zero PenaltyTotal on
		/// every employee, so a stale report can make the result stale.
		/// </summary>
		public bool IsFeasible()
		{
			if (!isFeasible)
			{
				return false;
			}
			for (int i = 0; i < employees.Length; i++)
			{
				if (employees[i].PenaltyTotal > 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Hard violations from the last report plus each employee's PenaltyTotal.
		/// </summary>
		internal int GetTotalViolationCount()
		{
			int count = violationCount;
			for (int i = 0; i < employees.Length; i++)
			{
				count += employees[i].PenaltyTotal;
			}
			return count;
		}

		/// <summary>
		/// Same rounding rule as PenaltyRounded, applied to the shift cover penalty.
		/// </summary>
		[Obsolete("Use GetPenaltyForShiftCover(string ShiftTypeID) (which returns a double) instead.")]
		public int GetPenaltyForShiftCoverRounded(string shiftTypeId)
		{
			double penalty = GetPenaltyForShiftCover(shiftTypeId);
			double rounded = Math.Ceiling(penalty);
			if (Core.Dbl.EQ(rounded - penalty, 1.0))
			{
				return (int)penalty;
			}
			return (int)rounded;
		}

		/// <summary>
		/// Recomputes, from current NetValue rather than cached totals, the penalty of Global-scope
		/// objectives tied to the given shift index, weighting by BaseValue instead of Value.
		/// Constraint-kind objectives contribute nothing. Unknown shift ids give 0.
		/// </summary>
		public double GetPenaltyForShiftCover(string shiftTypeId)
		{
			ShiftType shiftType = problem.FindShiftType(shiftTypeId);
			if (shiftType == null)
			{
				return 0.0;
			}
			int shiftIndex = shiftType.Index;
			double penalty = 0.0;
			for (int i = 0; i < problem.Cover.Objectives.Length; i++)
			{
				Objective objective = problem.Cover.Objectives[i];
				// Only Global objectives whose contract index equals the shift index count, so
				// other scopes and shifts are ignored.
				if (objective.ScopeLevel != Objective.Scope.Global || objective.ContractIndex != shiftIndex)
				{
					continue;
				}
				ObjectiveTerm term = ruleStates[i].Term;
				for (int day = 0; day < problem.DayCount; day++)
				{
					double value = term.NetValue(day);
					if (objective.Direction == Objective.Sense.Minimum)
					{
						double bound = objective.Weights[day];
						if (Core.Dbl.GT(bound, value))
						{
							if (objective.Function == Objective.FunctionKind.Linear)
							{
								// Example: bound 4, value 2, BaseValue 3 adds 6 when linear and 12
								// when quadratic.
								penalty += (bound - value) * objective.BaseValue;
							}
							else if (objective.Function != Objective.FunctionKind.Constraint)
							{
								double gap = bound - value;
								penalty += gap * gap * objective.BaseValue;
							}
						}
					}
					else
					{
						double bound = objective.Weights[day];
						if (bound > -1E-06 && Core.Dbl.LT(bound, value))
						{
							if (objective.Function == Objective.FunctionKind.Linear)
							{
								penalty += (value - bound) * objective.BaseValue;
							}
							else if (objective.Function != Objective.FunctionKind.Constraint)
							{
								double gap = value - bound;
								penalty += gap * gap * objective.BaseValue;
							}
						}
					}
				}
			}
			return penalty;
		}

		/// <summary>
		/// Marks the employee's own scores stale and marks the employee, every worker sharing a
		/// pairing with it, and every rule neighbour as changed, since their violation annotations
		/// can depend on this schedule.
		/// </summary>
		internal void MarkDirty(EmployeeSchedule schedule)
		{
			dirtyEmployees[schedule.Person.EmployeeIndex] = true;
			changedEmployees[schedule.Person.EmployeeIndex] = true;
			// Pairing partners are flagged because pairing violations are reported for every
			// worker of the constraint.
			for (int i = 0; i < schedule.ScheduleNotes.Count; i++)
			{
				ConstraintEvaluator evaluator = schedule.ScheduleNotes[i];
				Employee[] workers = evaluator.Constraint.Workers;
				foreach (Employee worker in workers)
				{
					changedEmployees[worker.EmployeeIndex] = true;
				}
			}
			// Rule neighbours only matter when rules exist and the calendar supplies a neighbour
			// table.
			if (problem.Rules.Length == 0 || problem.RuleNeighbours == null)
			{
				return;
			}
			int employeeIndex = schedule.Person.EmployeeIndex;
			Dictionary<string, Employee> neighbours = problem.RuleNeighbours[employeeIndex];
			if (neighbours == null)
			{
				return;
			}
			foreach (KeyValuePair<string, Employee> item in neighbours)
			{
				Employee neighbour = item.Value;
				changedEmployees[neighbour.EmployeeIndex] = true;
			}
		}

		/// <summary>
		/// Ids come in employee index order and reflect the changed flags, which include partners
		/// and neighbours of edited employees.
		/// </summary>
		public List<string> GetDirtyEmployeeIds()
		{
			List<string> list = new List<string>();
			for (int i = 0; i < changedEmployees.Length; i++)
			{
				if (changedEmployees[i])
				{
					Employee employee = problem.GetEmployee(i);
					list.Add(employee.Id);
				}
			}
			return list;
		}

		/// <summary>
		/// Refreshes scores without parsing violations back into the schedules.
		/// </summary>
		public void ResetCache()
		{
			RefreshCache(false);
		}

		/// <summary>
		/// Without details, only dirty employees are rescored, the report is rebuilt, and every
		/// changed flag is cleared. With details, employees that are dirty or changed are rescored
		/// and re-annotated from their own XML, both flags are cleared for them, and the roster
		/// report is parsed back only for those employees.
		/// </summary>
		internal void RefreshCache(bool withDetails)
		{
			if (!withDetails)
			{
				for (int i = 0; i < employees.Length; i++)
				{
					EmployeeSchedule current = employees[i];
					int index = current.Person.EmployeeIndex;
					if (dirtyEmployees[index])
					{
						current.RescoreAll();
						current.WriteXml(null);
						dirtyEmployees[index] = false;
					}
				}
				WriteViolationReport(null);
				// Changed flags are cleared even for employees that were not rescored, since this
				// path builds no annotations.
				Array.Clear(changedEmployees, 0, changedEmployees.Length);
				return;
			}
			// Only employees refreshed in this call receive roster-level notes, so untouched
			// schedules keep their existing annotations.
			bool[] refreshed = new bool[problem.EmployeeCount()];
			EmployeeSchedule[] all = employees;
			foreach (EmployeeSchedule schedule in all)
			{
				int employeeIndex = schedule.Person.EmployeeIndex;
				if (!dirtyEmployees[employeeIndex] && !changedEmployees[employeeIndex])
				{
					continue;
				}
				schedule.RescoreAll();
				StringWriter stringWriter = new StringWriter();
				schedule.WriteXml(stringWriter);
				schedule.ParseViolations(stringWriter.ToString(), true, false);
				dirtyEmployees[employeeIndex] = false;
				changedEmployees[employeeIndex] = false;
				refreshed[employeeIndex] = true;
			}
			StringWriter report = new StringWriter();
			WriteViolationReport(report);
			// Parsing needs the report as text, so it is written to a StringWriter first.
			ParseViolations(report.ToString(), true, false, refreshed);
		}

		/// <summary>
		/// Reads the report written by WriteViolationReport as an XML fragment, in the fixed
		/// section order rules, pairings, cover, each section optional. annotate appends a note and
		/// a violated mark to each listed day of every selected employee; selected is indexed by
		/// employee index. collect turns entries into Violation objects; the cover section is read
		/// only when collect is set. Empty input returns an empty list.
		/// </summary>
		internal List<Violation> ParseViolations(string xml, bool annotate, bool collect, bool[] selected)
		{
			List<Violation> list = new List<Violation>();
			if (string.IsNullOrEmpty(xml))
			{
				return list;
			}
			XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
			// Fragment conformance is needed because the report has several top-level elements and
			// no root.
			xmlReaderSettings.ConformanceLevel = ConformanceLevel.Fragment;
			xmlReaderSettings.IgnoreWhitespace = true;
			xmlReaderSettings.IgnoreComments = true;
			XmlReader xmlReader = XmlReader.Create(new StringReader(xml), xmlReaderSettings);
			xmlReader.MoveToContent();
			// Each section is entered only if the reader is positioned on it, so a missing section
			// is skipped.
			if (xmlReader.Name.Equals("RuleViolations", StringComparison.Ordinal))
			{
				if (xmlReader.IsEmptyElement)
				{
					xmlReader.Read();
				}
				else
				{
					xmlReader.ReadStartElement("RuleViolations");
					while (!xmlReader.Name.Equals("RuleViolations", StringComparison.Ordinal))
					{
						xmlReader.ReadStartElement("Violation");
						string label = xmlReader.ReadElementContentAsString("Label", "");
						string penaltyText = xmlReader.ReadElementContentAsString("Penalty", "");
						string note = null;
						if (annotate)
						{
							note = "Rule constraint: '" + label + "' (penalty=" + penaltyText + ")." + Environment.NewLine;
						}
						// A rule violation can list any number of Cells elements, one per employee
						// involved.
						while (xmlReader.Name.Equals("Cells", StringComparison.Ordinal))
						{
							string employeeId = xmlReader.GetAttribute("Employee");
							EmployeeSchedule schedule = null;
							if (annotate)
							{
								schedule = FindEmployee(employeeId);
							}
							xmlReader.ReadStartElement("Cells");
							while (!xmlReader.Name.Equals("Cells", StringComparison.Ordinal))
							{
								int day = int.Parse(xmlReader.ReadElementContentAsString("Cell", string.Empty));
								// The employee lookup happens only when annotating, and the &&
								// stops before it is used otherwise.
								if (annotate && selected[schedule.Person.EmployeeIndex])
								{
									schedule.AppendNote(note + Environment.NewLine, day);
									schedule.MarkViolated(day);
								}
							}
							xmlReader.ReadEndElement();
						}
						// Penalties are parsed with RosterParser.Culture, matching the formatting
						// used when writing.
						if (collect)
						{
							double penalty = double.Parse(penaltyText, RosterParser.Culture);
							list.Add(new RuleViolation(label, penalty));
						}
						xmlReader.ReadEndElement();
					}
					xmlReader.ReadEndElement();
				}
			}
			// A pairing violation lists its Employee elements first, then Label, Count, Penalty
			// and Cells, in the order WriteViolationReport writes them.
			if (xmlReader.Name.Equals("EmployeePairingsViolations", StringComparison.Ordinal))
			{
				if (xmlReader.IsEmptyElement)
				{
					xmlReader.Read();
				}
				else
				{
					xmlReader.ReadStartElement("EmployeePairingsViolations");
					while (!xmlReader.Name.Equals("EmployeePairingsViolations", StringComparison.Ordinal))
					{
						xmlReader.ReadStartElement("Violation");
						List<EmployeeSchedule> involved = new List<EmployeeSchedule>();
						// Every named employee is resolved, and each one that is selected receives
						// the notes.
						while (xmlReader.Name.Equals("Employee", StringComparison.Ordinal))
						{
							string employeeId = xmlReader.ReadElementContentAsString("Employee", "");
							EmployeeSchedule item = FindEmployee(employeeId);
							involved.Add(item);
						}
						string label = xmlReader.ReadElementContentAsString("Label", "");
						string countText = xmlReader.ReadElementContentAsString("Count", "");
						string penaltyText = xmlReader.ReadElementContentAsString("Penalty", "");
						string note = null;
						if (annotate)
						{
							note = "Employee pairing constraint: '" + label + "'. Count= " + countText + " (penalty=" + penaltyText + ")." + Environment.NewLine;
						}
						xmlReader.ReadStartElement("Cells");
						while (!xmlReader.Name.Equals("Cells", StringComparison.Ordinal))
						{
							int day = int.Parse(xmlReader.ReadElementContentAsString("Cell", string.Empty));
							// Cell values are still read when not annotating, to advance the
							// reader past them.
							if (!annotate)
							{
								continue;
							}
							foreach (EmployeeSchedule schedule in involved)
							{
								if (selected[schedule.Person.EmployeeIndex])
								{
									schedule.AppendNote(note + Environment.NewLine, day);
									schedule.MarkViolated(day);
								}
							}
						}
						xmlReader.ReadEndElement();
						xmlReader.ReadEndElement();
						if (collect)
						{
							int count = int.Parse(countText);
							double penalty = double.Parse(penaltyText, RosterParser.Culture);
							list.Add(new PairingViolation(label, count, penalty));
						}
					}
					xmlReader.ReadEndElement();
				}
			}
			// Cover entries are never used for annotation, so without collect the section is left
			// unread.
			if (collect && xmlReader.Name.Equals("CoverViolations", StringComparison.Ordinal))
			{
				if (xmlReader.IsEmptyElement)
				{
					xmlReader.Read();
				}
				else
				{
					xmlReader.ReadStartElement("CoverViolations");
					while (!xmlReader.Name.Equals("CoverViolations", StringComparison.Ordinal))
					{
						xmlReader.ReadStartElement("Violation");
						string skill = null;
						string skillGroup = null;
						string shift = null;
						string shiftGroup = null;
						string timePeriod = null;
						string shiftBlock = null;
						// The optional elements are tested in a fixed order, which matches the
						// writers since each violation carries at most one of them from each
						// group.
						if (xmlReader.Name.Equals("Skill", StringComparison.Ordinal))
						{
							skill = xmlReader.ReadElementContentAsString();
						}
						if (xmlReader.Name.Equals("SkillGroup", StringComparison.Ordinal))
						{
							skillGroup = xmlReader.ReadElementContentAsString();
						}
						if (xmlReader.Name.Equals("TimePeriod", StringComparison.Ordinal))
						{
							xmlReader.ReadStartElement("TimePeriod");
							string start = "";
							string end = "";
							// Start and End are read in either order and joined as start-end.
							while (!xmlReader.Name.Equals("TimePeriod", StringComparison.Ordinal))
							{
								switch (xmlReader.Name)
								{
								case "Start":
									start = xmlReader.ReadElementContentAsString();
									break;
								case "End":
									end = xmlReader.ReadElementContentAsString();
									break;
								}
							}
							xmlReader.ReadEndElement();
							timePeriod = start + "-" + end;
						}
						if (xmlReader.Name.Equals("Shift", StringComparison.Ordinal))
						{
							shift = xmlReader.ReadElementContentAsString();
						}
						if (xmlReader.Name.Equals("ShiftGroup", StringComparison.Ordinal))
						{
							shiftGroup = xmlReader.ReadElementContentAsString();
						}
						if (xmlReader.Name.Equals("ShiftBlock", StringComparison.Ordinal))
						{
							shiftBlock = xmlReader.ReadElementContentAsString();
						}
						string label = xmlReader.ReadElementContentAsString("Label", "");
						string countText = xmlReader.ReadElementContentAsString("Count", "");
						// Count and penalty use RosterParser.Culture, while cells use int.Parse's
						// default culture.
						double penalty = double.Parse(xmlReader.ReadElementContentAsString("Penalty", ""), RosterParser.Culture);
						int cell = int.Parse(xmlReader.ReadElementContentAsString("Cell", ""));
						xmlReader.ReadEndElement();
						list.Add(new CoverViolation(skill, skillGroup, shift, shiftGroup, shiftBlock, timePeriod, label, double.Parse(countText, RosterParser.Culture), penalty, cell));
					}
					xmlReader.ReadEndElement();
				}
			}
			return list;
		}

		/// <summary>
		/// Clears every schedule and replays the source's assignments, then rescores and warns when
		/// the new total differs from the source's by more than Core.Dbl's tolerance. Every source
		/// employee's Id must exist here, since the lookup result is used without a null check.
		/// </summary>
		internal void CopyAssignmentsFrom(Roster source)
		{
			ResetAssignments();
			for (int i = 0; i < source.employees.Length; i++)
			{
				EmployeeSchedule other = source.employees[i];
				EmployeeSchedule schedule = FindEmployee(other.Person.Id);
				// A whole Assignments array starting at day 0 is applied at once; sentinel entries
				// leave those days empty.
				if (!schedule.Person.HasCombinationRules)
				{
					ApplyAssignments(schedule, other.Assignments, 0);
					continue;
				}
				int[] shifts = new int[1];
				int shiftCount = problem.ShiftTypeCount();
				for (int day = 0; day < problem.DayCount; day++)
				{
					int offset = day * shiftCount;
					for (int shift = 0; shift < shiftCount; shift++)
					{
						if (other.AssignedFlags[offset + shift])
						{
							shifts[0] = shift;
							ApplyAssignments(schedule, shifts, day);
						}
					}
				}
			}
			// Recalculation rebuilds every cache so the following comparison uses fresh totals on
			// both sides only if the source is itself up to date.
			Recalculate();
			// The mismatch is only reported to the console; the copied roster is kept as is.
			if (Core.Dbl.NE(GetTotalPenalty(), source.GetTotalPenalty()))
			{
				ConsoleWriter.WriteLine("Warning: P != r2.P @ SetR(). " + GetTotalPenalty() + " != " + source.GetTotalPenalty());
			}
		}
	}
}
