/*
 * Finds low-cost shift sequences for one employee with a day-by-day dynamic program over partial
 * schedules (SearchState). Each partial schedule carries its shift path, its pattern-automaton
 * positions, its requirement counts, its coverage sums and its rule flags. Initialize builds
 * per-day lookup tables for costs, requirements, coverage terms and rule variables, and sets the
 * stack limit sequence; the constructor runs it before Search can use these tables. Search folds
 * days with a single allowed shift into a root state, then extends each state of the previous day
 * by each allowed shift. It prunes successors that cannot stay under the cost bound and keeps only
 * those that Compare does not find dominated. When a day's stack fills up, a later round with a
 * larger limit resumes from that day, and three rotating StateStack objects keep the previous
 * day's states and the resume point from being overwritten.
 */
using System;
using System.Collections.Generic;

using ELTERO.NRP.Core;
using Constraints;
using Rostering2;
using TriState = Rostering2.ConditionExpression.TriState;
using ConstraintKind = Rostering2.RosterConstraint.ConstraintKind;
using OptimizationSense = Rostering2.RosterConstraint.OptimizationSense;
using DayState = Rostering2.DayPattern.DayState;
using StartDayType = Rostering2.DayPattern.StartDayType;
using MoveList = Rostering2.PatternCache.State;
using MoveBuffer = Rostering2.PatternCache.Frontier;
using CoverageWindow = Rostering2.CoverageConstraint.CoverageWindow;
using WindowTerm = Rostering2.CoverageConstraint.WindowTerm;
using ShiftFilterMode = Constraints.ResourceLimit.ShiftFilterMode;

namespace Rostering
{
	/// <summary>
	/// Searches the cheapest shift sequences of one employee by dynamic programming over the days,
	/// keeping a bounded stack of non-dominated partial schedules per day.
	/// </summary>
	internal class PatternSearcher
	{
		#region Members
		/// <summary>
		/// The employee whose roster is searched
		/// </summary>
		private Employee employee;

		/// <summary>
		/// Number of pattern requirements
		/// </summary>
		private int requirementCount;

		/// <summary>
		/// Number of coverage windows
		/// </summary>
		private int coverageCount;

		/// <summary>
		/// Fixed cost of each shift on each day
		/// </summary>
		private double[][] dayShiftCosts;

		/// <summary>
		/// TRUE if pattern requirements are evaluated
		/// </summary>
		private bool useRequirements;

		/// <summary>
		/// TRUE if coverage windows are evaluated
		/// </summary>
		private bool useCoverage;

		/// <summary>
		/// TRUE if conditional rules are evaluated
		/// </summary>
		private bool useRules;

		private const int BlockSize = 8;

		/// <summary>
		/// TRUE if coverage window [w] counts shift [s]
		/// </summary>
		private bool[][] windowCoversShift;

		/// <summary>
		/// Coverage windows that apply on each day
		/// </summary>
		private CoverageWindow[][] windowsByDay;

		/// <summary>
		/// For each day, the coverage window indices whose StartDay is that day; Search resets each
		/// such window's running value to its fixed-day total when the window starts.
		/// </summary>
		private int[][] windowsStartingOnDay;

		/// <summary>
		/// For each day, the requirements whose FirstDay is that day; their counts are seeded there
		/// with the matches made on fixed days, which is why later per-state counting skips fixed
		/// targets.
		/// </summary>
		private int[][] requirementsStartingOnDay;

		/// <summary>
		/// For each day, every requirement whose FirstDay..LastDay range contains it; only these
		/// get their counts carried forward while extending states, so a successor's counts for
		/// inactive requirements stay at zero.
		/// </summary>
		private int[][] requirementsActiveOnDay;

		/// <summary>
		/// For each day, the non-conditional Minimize requirements whose LastDay it is; a count
		/// still below MatchCount there either rejects the state (hard) or costs Scores[count].
		/// </summary>
		private int[][] minRequirementsEndingOnDay;

		/// <summary>
		/// For each day, the conditional requirements whose LastDay it is; their still undetermined
		/// rule variable is settled from the final count on that day.
		/// </summary>
		private int[][] conditionalRequirementsEndingOnDay;

		/// <summary>
		/// Per day, count limits for which Compare prefers the lower count, but only while one of
		/// the counts could still cross the limit with the placements remaining after that day.
		/// </summary>
		private StackLimit[][] countUpperChecks;

		/// <summary>
		/// Per day, count limits for which Compare prefers the higher count while either count is
		/// still below the limit.
		/// </summary>
		private StackLimit[][] countLowerChecks;

		/// <summary>
		/// Per day, coverage thresholds for which Compare prefers the smaller value, unless both
		/// values plus the largest coverage still reachable stay within the threshold.
		/// </summary>
		private ValueBound[][] coverUpperChecks;

		/// <summary>
		/// Per day, coverage thresholds for which Compare prefers the larger value, unless both
		/// values already meet the threshold.
		/// </summary>
		private ValueBound[][] coverLowerChecks;

		/// <summary>
		/// Upper count limits of conditional requirements, filed under the requirement's LastDay
		/// rather than under the earlier days of its range.
		/// </summary>
		private StackLimit[][] countUpperChecksLastDay;

		/// <summary>
		/// Lower count limits of conditional requirements, filed under the requirement's LastDay.
		/// </summary>
		private StackLimit[][] countLowerChecksLastDay;

		/// <summary>
		/// Upper coverage bounds of conditional terms, filed under the term's ToDay.
		/// </summary>
		private ValueBound[][] coverUpperChecksLastDay;

		/// <summary>
		/// Lower coverage bounds of conditional terms, filed under the term's ToDay.
		/// </summary>
		private ValueBound[][] coverLowerChecksLastDay;

		/// <summary>
		/// Per day, the conditional coverage terms whose ToDay it is; their rule variable is
		/// settled from the window value reached that day.
		/// </summary>
		private WindowTerm[][] conditionalTermsByDay;

		/// <summary>
		/// Per day, every Maximize coverage term whose FromDay..ToDay range contains it; the excess
		/// over the threshold is charged as soon as the running value passes it, not only when the
		/// window ends.
		/// </summary>
		private WindowTerm[][] upperTermsByDay;

		/// <summary>
		/// Per day, the non-conditional Minimize coverage terms whose ToDay it is; the missing
		/// amount is charged only there, because on earlier days the window can still fill up.
		/// </summary>
		private WindowTerm[][] lowerTermsEndingOnDay;

		/// <summary>
		/// Rule variable belonging to each conditional requirement
		/// </summary>
		private int[] requirementRuleVariable;

		/// <summary>
		/// Number of pattern placements of requirement [r] possible from day [d] on
		/// </summary>
		private int[,] potentialMatches;

		/// <summary>
		/// Largest coverage still reachable for each coverage term from day [d] on
		/// </summary>
		private double[][] remainingCoverBound;

		/// <summary>
		/// Polled before each round, after each non-final day and after every 5000 expanded states;
		/// when Matches() or Active is true, the search stops early.
		/// </summary>
		private IFilter filter;

		/// <summary>
		/// Matches that come from fixed days, counted from day [d] on
		/// </summary>
		private int[,] fixedMatches;

		/// <summary>
		/// Coverage that comes from fixed days, counted from day [d] on
		/// </summary>
		private double[,] fixedCoverage;

		/// <summary>
		/// Maximum stack sizes tried one after another
		/// </summary>
		internal int[] stackLimits;

		/// <summary>
		/// When TRUE, the last day keeps up to maxPatterns of the cheapest complete states in a
		/// separate array instead of taking extra results from the final stack in stack order.
		/// </summary>
		private bool collectBest;

		/// <summary>
		/// Writes progress messages [default = TRUE]
		/// </summary>
		internal bool verbose = true;

		#endregion

		#region Constructor
		/// <summary>
		/// main constructor.
		/// </summary>
		/// <param name="employee">the employee to schedule</param>
		/// <param name="filter">the stop filter</param>
		/// <param name="mode">selects the sequence of stack sizes</param>
		internal PatternSearcher(Employee employee, IFilter filter, StatusCode mode)
		{
			this.employee = employee;
			this.filter = filter;

			// Builds all lookup tables and the stack limit sequence once; each Search call only
			// adds the data that depends on its own arguments.
			this.Initialize(mode);
		}

		#endregion

		#region Methods (public)
		/// <summary>
		/// Searches the best schedules below the given bound
		/// </summary>
		/// <param name="upperBound">upper bound of the schedule cost</param>
		/// <param name="shiftPenalties">additional cost of each shift on each day</param>
		/// <param name="slotStates">state of each day and shift</param>
		/// <param name="refine">go on after a schedule below the bound was found</param>
		/// <param name="maxPatterns">maximum number of returned schedules</param>
		/// <returns>the best schedules found</returns>
		internal Individual Search(double upperBound, double[,] shiftPenalties, TriState[] slotStates, bool refine, int maxPatterns)
		{
			var calendar = this.employee.Calendar;
			// The extra shift index shiftCount-1 stands for the day off; slotStates is laid out
			// day by day with this width, so slot (day, s) sits at day*shiftCount+s.
			var shiftCount = calendar.ShiftTypeCount() + 1;
			var dayCount = calendar.DayCount;
			var evaluations = 0;
			var moveCapacity = 0;
			var ruleCount = 0;
			var variableCount = 0;
			var cache = this.employee.Constraints.Variables;
			// GetStateCount returns the largest number of move lists a state can hold at once.
			if (cache != null) moveCapacity = cache.GetStateCount();

			// Each stack starts with 64 preallocated states, each sized for the requirement
			// counts, the coverage values, one path entry per day and the move capacity; Grow
			// enlarges a stack on demand.
			var stackA = new StateStack(64, this.requirementCount, this.coverageCount, dayCount, moveCapacity);
			var stackB = new StateStack(64, this.requirementCount, this.coverageCount, dayCount, moveCapacity);
			var stackC = new StateStack(64, this.requirementCount, this.coverageCount, dayCount, moveCapacity);

			Individual best = null;

			var bound = upperBound;
			var startDay = 0;

			var startStack = stackA;
			// The root is the empty schedule before day 0. GetNext hands out an entry and Advance
			// commits it, so stackA starts with exactly one state.
			var root = startStack.GetNext();
			startStack.Advance();

			if (this.useRequirements)
			{
				// The root sits at the automaton's start position, so patterns can begin on day 0.
				root.moves[0] = cache.GetRootState();
				root.moveCount = 1;
			}

			if (this.useRules)
			{
				variableCount = this.employee.Constraints.VariableIndex.Count;
				ruleCount = this.employee.Constraints.ConstraintCount;

				// All rule outcomes and rule variables start Undetermined; a count or a coverage
				// value settles them only once the result is certain.
				if (root.outcomeFlags == null)
				{
					root.outcomeFlags = new TriState[ruleCount];
				}
				for (var i = 0; i < root.outcomeFlags.Length; i++)
				{
					root.outcomeFlags[i] = TriState.Undetermined;
				}

				if (root.statusFlags == null)
				{
					root.statusFlags = new TriState[variableCount];
				}
				for (var j = 0; j < root.statusFlags.Length; j++)
				{
					root.statusFlags[j] = TriState.Undetermined;
				}
			}

			var fixedFound = false;

			// options[day] lists the shifts still allowed on each day. A day with exactly one
			// option is treated as fixed, and its cost, coverage and matches are folded into the
			// root once instead of into every state.
			var options = new int[dayCount][];
			var fixedCover = new double[this.coverageCount];
			var fixedCounts = new int[this.requirementCount];
			// fixedTargets[day][requirement][pattern] marks pattern matches already counted from
			// fixed days, so the per-state pass does not count them a second time.
			bool[][][] fixedTargets = null;

			if (this.useRequirements)
			{
				fixedTargets = new bool[dayCount][][];
				for (var i = 0; i < fixedTargets.Length; i++)
				{
					fixedTargets[i] = new bool[this.requirementCount][];
					for (var j = 0; j < fixedTargets[i].Length; j++)
					{
						var patternCount = this.employee.Constraints.GetVariable(j).Patterns.Count;
						fixedTargets[i][j] = new bool[patternCount];
					}
				}

				// fixedMatches and fixedCoverage are reused between calls and cleared here,
				// because every fixed day adds into all earlier rows.
				if (this.fixedMatches == null)
				{
					this.fixedMatches = new int[dayCount, this.requirementCount];
				}
				else
				{
					Array.Clear(this.fixedMatches, 0, this.fixedMatches.Length);
				}
			}

			if (this.useCoverage)
			{
				if (this.fixedCoverage == null)
				{
					this.fixedCoverage = new double[dayCount, this.coverageCount];
				}
				else
				{
					Array.Clear(this.fixedCoverage, 0, this.fixedCoverage.Length);
				}
			}

			//*	Collect the possible shifts of each day
			for (var day = 0; day < dayCount; day++)
			{
				var isFixed = false;
				var offset = day * shiftCount;
				for (var s = 0; s < shiftCount; s++)
				{
					// A Satisfied slot forces its shift for the day; otherwise every Undetermined
					// shift stays allowed. A day with neither gets an empty option list, so no
					// state has a successor on that day.
					if (slotStates[offset + s] == TriState.Satisfied)
					{
						options[day] = new[] { s };
						isFixed = true;
						break;
					}
				}

				if (!isFixed)
				{
					var candidates = new List<int>(shiftCount);
					for (var s = 0; s < shiftCount; s++)
					{
						if (slotStates[offset + s] == TriState.Undetermined)
						{
							candidates.Add(s);
						}
					}

					options[day] = candidates.ToArray();
					if (candidates.Count == 1)
					{
						isFixed = true;
					}
				}

				// The fixed shift's cost goes straight into the root's partialCost and totalCost;
				// the main loop then charges zero for this day, so the cost is counted once.
				if (isFixed)
				{
					fixedFound = true;
					var fixedShift = options[day][0];
					var cost = this.dayShiftCosts[day][fixedShift] + shiftPenalties[day, fixedShift];
					root.partialCost += cost;
					root.totalCost += cost;
					if (this.useCoverage)
					{
						var windows = this.windowsByDay[day];
						// The day-off index supplies no coverage.
						if (fixedShift != shiftCount - 1)
						{
							var shiftInfo = calendar.GetShiftType(fixedShift);
							for (var w = 0; w < windows.Length; w++)
							{
								var window = windows[w];
								var column = window.ColumnIndex;
								var amount = 0.0;
								// AllShifts windows count any working shift, while ShiftFiltered
								// windows count only shifts in their group. ColumnMap gives the
								// row of the window's resource in the shift's SkillDayValues, and
								// a negative row means the shift does not supply that resource.
								if (window.Mode == ShiftFilterMode.AllShifts)
								{
									var row = shiftInfo.ColumnMap[window.ResourceId];
									if (row >= 0)
									{
										amount = shiftInfo.SkillDayValues[row][day];
									}
								}
								else if (window.Mode == ShiftFilterMode.ShiftFiltered && this.windowCoversShift[column][fixedShift])
								{
									var row = shiftInfo.ColumnMap[window.ResourceId];
									if (row >= 0)
									{
										amount = shiftInfo.SkillDayValues[row][day];
									}
								}

								// A positive amount is added to the window total fixedCover and to
								// fixedCoverage for this day and every earlier day, so
								// fixedCoverage[d, c] holds the fixed coverage on days d and
								// later. Example: 2.0 on day 3 adds 2.0 to rows 0 through 3.
								if (Dbl.GT(amount, 0))
								{
									fixedCover[column] += amount;
									for (var d = 0; d <= day; d++)
									{
										this.fixedCoverage[d, column] += amount;
									}
								}
							}
						}
					}
				}
			}

			// With fixed days present, the root is checked against every coverage term and
			// requirement using only the fixed contributions, so a hard limit that is already
			// broken ends the call at once.
			if (fixedFound)
			{
				var changed = false;
				if (this.useCoverage)
				{
					var coverPenalty = 0.0;

					// The root's coverage values start as the fixed totals.
					for (var i = 0; i < fixedCover.Length; i++)
					{
						root.costs[i] = fixedCover[i];
					}

					for (var w = 0; w < this.employee.Constraints.Shifts.Windows.Length; w++)
					{
						var window = this.employee.Constraints.Shifts.Windows[w];
						var value = root.costs[window.ColumnIndex];
						for (var t = 0; t < window.Terms.Length; t++)
						{
							var term = window.Terms[t];
							var resourceLimit = term.Rule;
							// For a Maximize term, the fixed coverage alone may already exceed the
							// threshold. Linear charges weight times the excess, Quadratic weight
							// times its square, and Constant the weight once. ConditionalVar marks
							// its rule variable Violated, and Constraint makes the call return
							// null. Example: threshold 5, weight 2, value 7 gives 4 for linear and
							// 8 for quadratic.
							if (resourceLimit.Comparison == OptimizationSense.Maximize)
							{
								if (Dbl.GT(value, resourceLimit.Threshold))
								{
									if (resourceLimit.Kind == ConstraintKind.Linear)
									{
										coverPenalty += (value - resourceLimit.Threshold) * resourceLimit.Weight;
									}
									else if (resourceLimit.Kind == ConstraintKind.Quadratic)
									{
										var excess = value - resourceLimit.Threshold;
										coverPenalty += excess * excess * resourceLimit.Weight;
									}
									else if (resourceLimit.Kind == ConstraintKind.Constant)
									{
										coverPenalty += resourceLimit.Weight;
									}
									else if (resourceLimit.Kind == ConstraintKind.ConditionalVar)
									{
										if (this.useRules && root.statusFlags[term.RowIndex] == TriState.Undetermined)
										{
											root.statusFlags[term.RowIndex] = TriState.Violated;
											changed = true;
										}
									}
									else if (resourceLimit.Kind == ConstraintKind.Constraint)
									{
										return null;
									}
								}
							}
							else if (resourceLimit.Kind == ConstraintKind.ConditionalVar && Dbl.GE(value, resourceLimit.Threshold) && this.useRules && root.statusFlags[term.RowIndex] == TriState.Undetermined)
							{
								// For a non-Maximize conditional term, fixed coverage that already
								// reaches the threshold satisfies its rule variable, since
								// coverage only grows as days are added.
								root.statusFlags[term.RowIndex] = TriState.Satisfied;
								changed = true;
							}
						}
					}
					root.partialCost += coverPenalty;
					root.totalCost += coverPenalty;
				}

				if (this.useRequirements)
				{
					// Two buffers alternate as the previous and current set of automaton positions
					// while all days are walked with only the fixed shifts. Index 0 of each buffer
					// holds the root position, so a pattern may start on any day.
					var bufferA = new MoveBuffer(moveCapacity, this.requirementCount);
					bufferA.States[0] = cache.GetRootState();
					bufferA.Size = 1;
					var bufferB = new MoveBuffer(moveCapacity, this.requirementCount);
					bufferB.States[0] = cache.GetRootState();
					bufferB.Size = 1;
					var toggle = true;
					var previousBuffer = bufferB;
					var currentBuffer = bufferA;
					for (var day = 0; day < dayCount; day++)
					{
						if (toggle)
						{
							currentBuffer = bufferA;
							previousBuffer = bufferB;
						}
						else
						{
							currentBuffer = bufferB;
							previousBuffer = bufferA;
						}
						toggle = !toggle;
						// Resetting Size to 1 keeps the root position and drops the positions left
						// from two days before.
						currentBuffer.Size = 1;

						int shiftIndex;
						var isOff = false;
						var isOpen = false;
						var dayOptions = options[day];
						// shiftIndex is the fixed shift, or shiftCount (beyond every real shift)
						// on an open day, which is flagged isOpen.
						if (dayOptions.Length == 1)
						{
							shiftIndex = dayOptions[0];
							if (shiftIndex == shiftCount - 1)
							{
								isOff = true;
							}
						}
						else
						{
							shiftIndex = shiftCount;
							isOpen = true;
						}

						for (var k = previousBuffer.Size - 1; k >= 0; k--)
						{
							var entries = previousBuffer.States[k].Transitions[day];
							if (entries != null)
							{
								for (var e = 0; e < entries.Length; e++)
								{
									var entry = entries[e];
									var applies = false;
									// On an open day the shift is unknown, so only Either
									// transitions, which accept any shift, can be followed; the
									// matches reached this way are ones every schedule contains.
									if (isOpen)
									{
										if (entry.DayState == DayState.Either)
										{
											applies = true;
										}
									}
									else
									{
										// Off needs the day-off index, On any working shift,
										// Either anything, Single exactly entry.Value, NotSingle
										// anything else, AnyOf a working shift in group
										// entry.Value, and NoneOf a day off or a shift outside
										// that group.
										switch (entry.DayState)
										{
											case DayState.Off:
												if (isOff)
												{
													applies = true;
												}
												break;
											case DayState.On:
												if (!isOff)
												{
													applies = true;
												}
												break;
											case DayState.Either:
												applies = true;
												break;
											case DayState.Single:
												if (entry.Value == shiftIndex)
												{
													applies = true;
												}
												break;
											case DayState.NotSingle:
												if (entry.Value != shiftIndex)
												{
													applies = true;
												}
												break;
											case DayState.AnyOf:
												if (!isOff && calendar.IsInGroup(entry.Value, shiftIndex))
												{
													applies = true;
												}
												break;
											case DayState.NoneOf:
												if (isOff || !calendar.IsInGroup(entry.Value, shiftIndex))
												{
													applies = true;
												}
												break;
										}
									}

									if (applies)
									{
										// Each match target reached today is counted for its
										// requirement, marked in fixedTargets, and added to
										// fixedMatches for this and all earlier days; a non-leaf
										// target position stays open for the next day.
										var list = entry.Target;
										if (list.HasMatches)
										{
											var targets = list.Matches[day];
											if (targets != null)
											{
												for (var t = 0; t < targets.Length; t++)
												{
													var target = targets[t];
													var index = target.RequirementIndex;
													fixedCounts[index]++;
													fixedTargets[day][index][target.PatternIndex] = true;
													for (var d = 0; d <= day; d++)
													{
														this.fixedMatches[d, index]++;
													}
												}
											}
										}

										if (!list.IsLeaf)
										{
											currentBuffer.States[currentBuffer.Size] = list;
											currentBuffer.Size++;
										}
									}
								}
							}
						}
					}

					// For a Maximize requirement, a fixed count above MatchCount rejects the call
					// (hard), violates the rule variable (conditional), or costs Scores[count]. A
					// conditional Minimize requirement that already reaches MatchCount is
					// satisfied. This penalty is kept in root.penalty, apart from partialCost.
					var countPenalty = 0.0;
					for (var r = 0; r < this.requirementCount; r++)
					{
						var count = fixedCounts[r];
						root.counts[r] = count;
						var requirement = this.employee.Constraints.GetVariable(r);
						if (count > 0)
						{
							if (requirement.MatchMode == OptimizationSense.Maximize)
							{
								if (count > requirement.MatchCount)
								{
									if (requirement.Function == ConstraintKind.Constraint)
									{
										return null;
									}
									if (requirement.Function == ConstraintKind.ConditionalVar)
									{
										var ruleVariable = this.requirementRuleVariable[r];
										if (this.useRules && root.statusFlags[ruleVariable] == TriState.Undetermined)
										{
											root.statusFlags[ruleVariable] = TriState.Violated;
											changed = true;
										}
									}
									else
									{
										countPenalty += requirement.Scores[count];
									}
								}
							}
							else if (requirement.Function == ConstraintKind.ConditionalVar)
							{
								var ruleVariable = this.requirementRuleVariable[r];
								if (this.useRules && root.statusFlags[ruleVariable] == TriState.Undetermined && count >= requirement.MatchCount)
								{
									root.statusFlags[ruleVariable] = TriState.Satisfied;
									changed = true;
								}
							}
						}
					}
					root.penalty = countPenalty;
					root.totalCost += countPenalty;
				}

				// When a rule variable was settled, each undetermined rule is evaluated on the
				// status flags; a violated hard rule returns null and a violated soft rule adds
				// its Weight.
				if (changed && this.useRules)
				{
					for (var r = 0; r < this.employee.Constraints.ConstraintCount; r++)
					{
						if (root.outcomeFlags[r] == TriState.Undetermined)
						{
							var rule = this.employee.Constraints.GetConstraint(r);
							var outcome = rule.EvaluateTriState(root.statusFlags);
							if (outcome != TriState.Undetermined)
							{
								root.outcomeFlags[r] = outcome;
								if (outcome == TriState.Violated)
								{
									if (rule.IsHard)
									{
										return null;
									}
									root.partialCost += rule.Weight;
									root.totalCost += rule.Weight;
								}
							}
						}
					}
				}
			}

			//*	Lowest cost still needed for the open days from each day on
			var remainingBound = new double[dayCount + 1];
			var remainingSum = 0.0;
			// remainingBound[day] sums the cheapest allowed shift cost, penalties included, over
			// the open days from that day on. Fixed days add nothing because their cost is already
			// in the root, and remainingBound[dayCount] stays 0. Example: open days 4 and 5 with
			// cheapest costs 1.5 and 2 give 3.5 and 2.
			for (var day = dayCount - 1; day >= 0; day--)
			{
				var dayOptions = options[day];
				if (dayOptions.Length > 1)
				{
					var option = dayOptions[0];
					var cheapest = shiftPenalties[day, option] + this.GetDayCost(day, option);
					for (var j = 1; j < dayOptions.Length; j++)
					{
						option = dayOptions[j];
						var candidate = shiftPenalties[day, option] + this.GetDayCost(day, option);
						if (candidate < cheapest)
						{
							cheapest = candidate;
						}
					}
					remainingSum += cheapest;
				}
				remainingBound[day] = remainingSum;
			}

			//*	Main loop over the stack sizes
			for (var round = 0; round < this.stackLimits.Length; round++)
			{
				// Each round retries with the next larger stack limit. A later round starts from
				// startDay with startStack, the stack saved where an earlier round first ran out
				// of room.
				if (this.filter.Matches())
				{
					break;
				}

				var maxStack = this.stackLimits[round];

				Individual result = null;
				var previous = startStack;
				var current = startStack;
				// firstPass stays true while no day's stack in this round has reached maxStack, so
				// no state has been dropped for lack of room.
				var firstPass = true;
				var dominated = new IndexList(8);
				var dayCosts = new double[shiftCount];
				// lowest starts above the bound, so any complete state that passed the budget
				// checks replaces it.
				var lowest = bound + 1.0;
				SearchState bestState = null;
				var bestIndex = -1;
				SearchState[] kept = null;
				var keptCount = 0;
				var worstIndex = -1;
				var worstCost = 0.0;
				var stopped = false;

				if (this.collectBest)
				{
					kept = new SearchState[maxPatterns];
				}

				for (var day = startDay; day < dayCount; day++)
				{
					var lastDay = day + 1 == dayCount;

					//*	use a free stack for the next day
					previous = current;
					// The new day's stack is whichever of the three is neither the previous day's
					// stack nor startStack, so the resume point for the next round keeps its
					// states.
					if (stackB != previous && stackB != startStack)
					{
						current = stackB;
					}
					else if (stackA != previous && stackA != startStack)
					{
						current = stackA;
					}
					else if (stackC != previous && stackC != startStack)
					{
						current = stackC;
					}
					else
					{
						ConsoleWriter.WriteLine("Error : no free stack!");
					}
					current.Count = 0;

					var baseCosts = this.dayShiftCosts[day];
					for (var s = 0; s < shiftCount; s++)
					{
						dayCosts[s] = baseCosts[s] + shiftPenalties[day, s];
					}
					// budget is how much a state may cost after today while leaving room for the
					// cheapest completion of the remaining open days. Example: bound 20 and
					// remainingBound[day+1] = 6 give 14, and a state must stay strictly below
					// that.
					var budget = bound - remainingBound[day + 1];
					var windowsToday = this.windowsStartingOnDay[day];
					var requirementsToday = this.requirementsStartingOnDay[day];
					var dayOptions = options[day];
					var isFixedDay = dayOptions.Length == 1;

					int[] activeRequirements = null;
					if (this.useRequirements)
					{
						activeRequirements = this.requirementsActiveOnDay[day];
					}

					for (var s = 0; s < previous.Count; s++)
					{
						var state = previous.Get(s);

						// At a window's start, its running coverage is set to the window's
						// fixed-day total; at a requirement's start, its count is set to its fixed
						// matches. Open-day additions then build on top of these values.
						for (var w = 0; w < windowsToday.Length; w++)
						{
							var column = windowsToday[w];
							state.costs[column] = fixedCover[column];
						}
						for (var q = 0; q < requirementsToday.Length; q++)
						{
							var index = requirementsToday[q];
							state.counts[index] = fixedCounts[index];
						}

						// Room for one successor per option is reserved first, because GetNext
						// reads the entry at Count.
						if (current.Count + dayOptions.Length >= current.Capacity)
						{
							current.Grow(current.Capacity + dayOptions.Length + 64, this.requirementCount, this.coverageCount, dayCount, moveCapacity);
						}

						for (var o = 0; o < dayOptions.Length; o++)
						{
							var shift = dayOptions[o];
							var shiftCost = 0.0;
							// A fixed day's cost is already in the root, so a successor on that
							// day adds nothing.
							if (!isFixedDay)
							{
								shiftCost = dayCosts[shift];
							}

							// First, cheap prune: shift cost plus the parent's total must stay
							// below today's budget.
							if (!Dbl.LT(shiftCost + state.totalCost, budget))
							{
								continue;
							}

							// next is the unused entry at Count and serves as scratch. It joins
							// the stack only through Advance or a Swap, so any continue below
							// leaves it to be overwritten by the next option.
							var next = current.GetNext();
							next.partialCost = state.partialCost + shiftCost;
							var changed = false;
							var rejected = false;
							// Rule flags are copied from the parent because the scratch entry may
							// still hold values from an earlier state.
							if (this.useRules)
							{
								if (next.outcomeFlags == null)
								{
									next.outcomeFlags = new TriState[ruleCount];
								}
								for (var r = 0; r < ruleCount; r++)
								{
									next.outcomeFlags[r] = state.outcomeFlags[r];
								}

								if (next.statusFlags == null)
								{
									next.statusFlags = new TriState[variableCount];
								}
								for (var v = 0; v < variableCount; v++)
								{
									next.statusFlags[v] = state.statusFlags[v];
								}
							}

							var shortfall = 0.0;
							var penalty = state.penalty;

							if (this.useRequirements)
							{
								// next.counts first collects only today's matches, and it is
								// cleared because the scratch entry is reused.
								var isOff = shift == shiftCount - 1;
								var nextCounts = next.counts;
								for (var c = 0; c < nextCounts.Length; c++)
								{
									nextCounts[c] = 0;
								}

								// The successor's automaton positions are the root plus every
								// non-leaf target reached today. signature XORs the key of each
								// such position, so states with the same open positions share a
								// signature.
								next.moves[0] = cache.GetRootState();
								next.moveCount = 1;
								next.signature = 0;
								var hash = 0;
								for (var m = 0; m < state.moveCount; m++)
								{
									var entries = state.moves[m].Transitions[day];
									if (entries == null)
									{
										continue;
									}
									for (var e = 0; e < entries.Length; e++)
									{
										var entry = entries[e];
										var applies = false;
										switch (entry.DayState)
										{
											case DayState.Off:
												if (isOff)
												{
													applies = true;
												}
												break;
											case DayState.On:
												if (!isOff)
												{
													applies = true;
												}
												break;
											case DayState.Either:
												applies = true;
												break;
											case DayState.Single:
												if (entry.Value == shift)
												{
													applies = true;
												}
												break;
											case DayState.NotSingle:
												if (entry.Value != shift)
												{
													applies = true;
												}
												break;
											case DayState.AnyOf:
												if (!isOff && calendar.IsInGroup(entry.Value, shift))
												{
													applies = true;
												}
												break;
											case DayState.NoneOf:
												if (isOff || !calendar.IsInGroup(entry.Value, shift))
												{
													applies = true;
												}
												break;
										}

										if (applies)
										{
											var list = entry.Target;
											if (list.HasMatches)
											{
												var targets = list.Matches[day];
												if (targets != null)
												{
													for (var t = 0; t < targets.Length; t++)
													{
														var target = targets[t];
														var index = target.RequirementIndex;
														// Targets already counted from fixed days are
														// skipped, since those matches entered the state's
														// count when the requirement started.
														if (!fixedTargets[day][index][target.PatternIndex])
														{
															next.counts[index]++;
														}
													}
												}
											}

											if (!list.IsLeaf)
											{
												next.moves[next.moveCount++] = list;
												next.signature ^= cache.StateKeys[list.Id];
											}
										}
									}
								}

								for (var a = 0; a < activeRequirements.Length; a++)
								{
									var r = activeRequirements[a];
									var requirement = this.employee.Constraints.GetVariable(r);
									// The new count is the parent's count plus today's matches.
									var count = state.counts[r] + next.counts[r];
									// Counts past the point where cost stops changing are capped
									// so that more states compare equal. Minimize requirements
									// stop at MatchCount, and Maximize requirements other than
									// Linear and Quadratic stop at MatchCount+1. Example:
									// MatchCount 2, Constant, raw count 5 becomes 3.
									if (count > requirement.MatchCount)
									{
										if (requirement.MatchMode == OptimizationSense.Minimize)
										{
											count = requirement.MatchCount;
										}
										else if (requirement.Function != ConstraintKind.Linear && requirement.Function != ConstraintKind.Quadratic)
										{
											count = requirement.MatchCount + 1;
										}
									}

									// Only positive counts are stored and hashed. hash XORs
									// Seeds[count] per requirement, and Compare skips its count
									// checks when two hashes agree.
									if (count > 0)
									{
										if (requirement.MatchMode == OptimizationSense.Maximize)
										{
											if (count > requirement.MatchCount)
											{
												if (requirement.Function == ConstraintKind.Constraint)
												{
													rejected = true;
													break;
												}
												if (requirement.Function == ConstraintKind.ConditionalVar)
												{
													var ruleVariable = this.requirementRuleVariable[r];
													if (this.useRules && state.statusFlags[ruleVariable] == TriState.Undetermined)
													{
														next.statusFlags[ruleVariable] = TriState.Violated;
														changed = true;
													}
												}
												else
												{
													// For a soft Maximize requirement, penalty holds the
													// score of the current count, so the parent's score
													// is removed before the new one is added. Example:
													// going from count 3 to 4 subtracts Scores[3] and
													// adds Scores[4].
													var previousCount = state.counts[r];
													if (previousCount > 0)
													{
														penalty -= requirement.Scores[previousCount];
													}
													penalty += requirement.Scores[count];
												}
											}
										}
										else if (requirement.Function == ConstraintKind.ConditionalVar)
										{
											var ruleVariable = this.requirementRuleVariable[r];
											if (this.useRules && state.statusFlags[ruleVariable] == TriState.Undetermined && count >= requirement.MatchCount)
											{
												next.statusFlags[ruleVariable] = TriState.Satisfied;
												changed = true;
											}
										}
										hash ^= requirement.Seeds[count];
										next.counts[r] = count;
									}

									//*	Lower bound for minimum requirements that are not yet reached
									if (requirement.MatchMode == OptimizationSense.Minimize && day != requirement.LastDay)
									{
										// shortfall charges Minimize requirements judged unable to
										// reach MatchCount. reachable adds to MatchCount the
										// placements still possible from the next day minus those
										// already fixed, so this branch is taken only when that
										// difference is negative. The charge is recomputed each
										// day and enters totalCost but not penalty.
										var needed = requirement.MatchCount;
										if (count < needed)
										{
											var nextDay = day + 1;
											var reachable = needed + (this.potentialMatches[nextDay, r] - this.fixedMatches[nextDay, r]);
											if (reachable < needed)
											{
												if (requirement.Function == ConstraintKind.Constraint)
												{
													rejected = true;
													break;
												}
												if (requirement.Function == ConstraintKind.ConditionalVar)
												{
													var ruleVariable = this.requirementRuleVariable[r];
													if (this.useRules && state.statusFlags[ruleVariable] == TriState.Undetermined)
													{
														next.statusFlags[ruleVariable] = TriState.Violated;
														changed = true;
													}
												}
												else
												{
													shortfall += requirement.Scores[reachable];
												}
											}
										}
									}
								}

								// A hard limit broken by this shift drops the successor.
								if (rejected)
								{
									continue;
								}

								// On a Minimize requirement's last day, a count below MatchCount
								// is final: a hard requirement rejects the successor and a soft
								// one adds Scores[count].
								var endingToday = this.minRequirementsEndingOnDay[day];
								for (var m = 0; m < endingToday.Length; m++)
								{
									var r = endingToday[m];
									var requirement = this.employee.Constraints.GetVariable(r);
									var count = next.counts[r];
									if (count < requirement.MatchCount)
									{
										if (requirement.Function == ConstraintKind.Constraint)
										{
											rejected = true;
											break;
										}
										penalty += requirement.Scores[count];
									}
								}

								if (rejected)
								{
									continue;
								}

								// Second prune, now including the requirement penalty and the
								// shortfall.
								if (!Dbl.LT(penalty + next.partialCost + shortfall, budget))
								{
									continue;
								}

								if (this.useRules)
								{
									// On a conditional requirement's last day, its undetermined
									// rule variable is settled. Maximize is violated above
									// MatchCount, Minimize is violated below it, and anything else
									// is satisfied.
									var conditionalToday = this.conditionalRequirementsEndingOnDay[day];
									for (var q = 0; q < conditionalToday.Length; q++)
									{
										var r = conditionalToday[q];
										var requirement = this.employee.Constraints.GetVariable(r);
										var ruleVariable = this.requirementRuleVariable[r];
										if (next.statusFlags[ruleVariable] == TriState.Undetermined)
										{
											var count = next.counts[r];
											if (requirement.MatchMode == OptimizationSense.Maximize)
											{
												if (count > requirement.MatchCount)
												{
													next.statusFlags[ruleVariable] = TriState.Violated;
												}
												else
												{
													next.statusFlags[ruleVariable] = TriState.Satisfied;
												}
											}
											else if (count < requirement.MatchCount)
											{
												next.statusFlags[ruleVariable] = TriState.Violated;
											}
											else
											{
												next.statusFlags[ruleVariable] = TriState.Satisfied;
											}
											changed = true;
										}
									}
								}
								next.hash = hash;
							}

							if (this.useCoverage)
							{
								var coverPenalty = 0.0;
								// Coverage is copied from the parent only for windows that apply
								// today. Fixed days and days off add nothing, because fixed
								// coverage was already seeded when the window started.
								var windows = this.windowsByDay[day];
								var offShift = shift == shiftCount - 1;
								ShiftType shiftInfo = null;
								if (!offShift)
								{
									shiftInfo = calendar.GetShiftType(shift);
								}

								for (var w = 0; w < windows.Length; w++)
								{
									var window = windows[w];
									var column = window.ColumnIndex;
									next.costs[column] = state.costs[column];
									if (!isFixedDay && !offShift)
									{
										if (window.Mode == ShiftFilterMode.AllShifts)
										{
											var row = shiftInfo.ColumnMap[window.ResourceId];
											if (row >= 0)
											{
												var amount = shiftInfo.SkillDayValues[row][day];
												if (Dbl.GT(amount, 0))
												{
													next.costs[column] += amount;
												}
											}
										}
										else if (window.Mode == ShiftFilterMode.ShiftFiltered && this.windowCoversShift[column][shift])
										{
											var row = shiftInfo.ColumnMap[window.ResourceId];
											if (row >= 0)
											{
												var amount = shiftInfo.SkillDayValues[row][day];
												if (Dbl.GT(amount, 0))
												{
													next.costs[column] += amount;
												}
											}
										}
									}
								}

								// For each Maximize term in range, a value that changed and now
								// exceeds the threshold swaps the parent's excess charge for the
								// new one, so partialCost carries only the current excess.
								// Example: linear, threshold 5, weight 2, value 6 to 7 subtracts 2
								// and adds 4. A hard term rejects, and a conditional term is
								// violated.
								foreach (var term in this.upperTermsByDay[day])
								{
									var resourceLimit = term.Rule;
									var newValue = next.costs[term.GroupIndex];
									var oldValue = state.costs[term.GroupIndex];
									if (!Dbl.EQ(newValue, oldValue) && Dbl.GT(newValue, resourceLimit.Threshold))
									{
										if (Dbl.GT(oldValue, resourceLimit.Threshold))
										{
											if (resourceLimit.Kind == ConstraintKind.Linear)
											{
												coverPenalty -= (oldValue - resourceLimit.Threshold) * resourceLimit.Weight;
											}
											else if (resourceLimit.Kind == ConstraintKind.Quadratic)
											{
												var excess = oldValue - resourceLimit.Threshold;
												coverPenalty -= excess * excess * resourceLimit.Weight;
											}
											else if (resourceLimit.Kind == ConstraintKind.Constant)
											{
												coverPenalty -= resourceLimit.Weight;
											}
										}

										if (resourceLimit.Kind == ConstraintKind.Linear)
										{
											coverPenalty += (newValue - resourceLimit.Threshold) * resourceLimit.Weight;
										}
										else if (resourceLimit.Kind == ConstraintKind.Quadratic)
										{
											var excess = newValue - resourceLimit.Threshold;
											coverPenalty += excess * excess * resourceLimit.Weight;
										}
										else if (resourceLimit.Kind == ConstraintKind.Constant)
										{
											coverPenalty += resourceLimit.Weight;
										}
										else
										{
											if (resourceLimit.Kind != ConstraintKind.ConditionalVar)
											{
												rejected = true;
												break;
											}
											if (this.useRules && state.statusFlags[term.RowIndex] == TriState.Undetermined)
											{
												next.statusFlags[term.RowIndex] = TriState.Violated;
												changed = true;
											}
										}
									}
								}

								if (rejected)
								{
									continue;
								}

								// On a Minimize term's last day, the gap below the threshold is
								// charged: linear as weight times the gap, quadratic as weight
								// times its square, constant as the weight. Any other kind
								// rejects. Example: threshold 4, value 2.5, weight 3 gives 4.5
								// linear or 6.75 quadratic.
								var lowerTerms = this.lowerTermsEndingOnDay[day];
								for (var t = 0; t < lowerTerms.Length; t++)
								{
									var term = lowerTerms[t];
									var resourceLimit = term.Rule;
									var value = next.costs[term.GroupIndex];
									if (Dbl.LT(value, resourceLimit.Threshold))
									{
										if (resourceLimit.Kind == ConstraintKind.Linear)
										{
											coverPenalty += (resourceLimit.Threshold - value) * resourceLimit.Weight;
										}
										else if (resourceLimit.Kind == ConstraintKind.Quadratic)
										{
											var missing = resourceLimit.Threshold - value;
											coverPenalty += missing * missing * resourceLimit.Weight;
										}
										else
										{
											if (resourceLimit.Kind != ConstraintKind.Constant)
											{
												rejected = true;
												break;
											}
											coverPenalty += resourceLimit.Weight;
										}
									}
								}

								if (rejected)
								{
									continue;
								}

								// Third prune, with the coverage penalties included.
								next.partialCost += coverPenalty;
								if (!Dbl.LT(penalty + next.partialCost + shortfall, budget))
								{
									continue;
								}

								if (this.useRules)
								{
									// Conditional terms ending today settle their rule variable
									// from the final window value, in the same way as the
									// conditional requirements above.
									var conditionalTerms = this.conditionalTermsByDay[day];
									for (var t = 0; t < conditionalTerms.Length; t++)
									{
										var term = conditionalTerms[t];
										var resourceLimit = term.Rule;
										var row = term.RowIndex;
										if (next.statusFlags[row] == TriState.Undetermined)
										{
											var value = next.costs[term.GroupIndex];
											if (resourceLimit.Comparison == OptimizationSense.Maximize)
											{
												if (Dbl.GT(value, resourceLimit.Threshold))
												{
													next.statusFlags[row] = TriState.Violated;
												}
												else
												{
													next.statusFlags[row] = TriState.Satisfied;
												}
											}
											else if (Dbl.LT(value, resourceLimit.Threshold))
											{
												next.statusFlags[row] = TriState.Violated;
											}
											else
											{
												next.statusFlags[row] = TriState.Satisfied;
											}
											changed = true;
										}
									}
								}
							}

							// Open rules are re-evaluated only when a rule variable changed. A
							// hard violation rejects the successor, and a soft one adds its Weight
							// and triggers one more budget check.
							if (changed)
							{
								var rulePenaltyAdded = false;
								for (var r = 0; r < this.employee.Constraints.ConstraintCount; r++)
								{
									if (next.outcomeFlags[r] == TriState.Undetermined)
									{
										var rule = this.employee.Constraints.GetConstraint(r);
										var outcome = rule.EvaluateTriState(next.statusFlags);
										if (outcome != TriState.Undetermined)
										{
											next.outcomeFlags[r] = outcome;
											if (outcome == TriState.Violated)
											{
												if (rule.IsHard)
												{
													rejected = true;
													break;
												}
												next.partialCost += rule.Weight;
												rulePenaltyAdded = true;
											}
										}
									}
								}

								if (rejected)
								{
									continue;
								}

								if (rulePenaltyAdded && !Dbl.LT(next.partialCost + penalty + shortfall, budget))
								{
									continue;
								}
							}

							next.penalty = penalty;
							// totalCost is what pruning, Compare and result ranking use: the
							// requirement penalty, the shift, coverage and rule costs, and today's
							// shortfall estimate.
							next.totalCost = penalty + next.partialCost + shortfall;

							// A day's first successor and every last-day successor are stored
							// without a dominance check. The parent's path prefix is copied
							// (Array.Copy above eight days, a loop otherwise, with the same
							// effect) and today's shift is appended.
							if (current.Count == 0 | lastDay)
							{
								if (day > 8)
								{
									Array.Copy(state.path, next.path, day);
								}
								else
								{
									for (var d = 0; d < day; d++)
									{
										next.path[d] = state.path[d];
									}
								}
								next.path[day] = shift;
								current.Advance();

								if (lastDay)
								{
									// With collectBest, kept holds up to maxPatterns final states,
									// and worstIndex points at the most expensive one; a cheaper
									// newcomer replaces it, then the worst is searched again.
									// Otherwise only the cheapest final state and its stack index
									// are recorded.
									if (this.collectBest)
									{
										if (keptCount < maxPatterns)
										{
											kept[keptCount] = next;
											if (keptCount == 0 || next.totalCost > worstCost)
											{
												worstCost = next.totalCost;
												worstIndex = keptCount;
											}

											if (next.totalCost < lowest)
											{
												lowest = next.totalCost;
												bestState = next;
												bestIndex = keptCount;
											}
											keptCount++;
										}
										else if (next.totalCost < worstCost)
										{
											kept[worstIndex] = next;
											worstCost = next.totalCost;
											for (var k = 0; k < kept.Length; k++)
											{
												if (kept[k].totalCost > worstCost)
												{
													worstCost = kept[k].totalCost;
													worstIndex = k;
												}
											}

											if (next.totalCost < lowest)
											{
												lowest = next.totalCost;
												bestState = next;
												bestIndex = worstIndex;
											}
										}
									}
									else if (next.totalCost < lowest)
									{
										lowest = next.totalCost;
										bestState = next;
										bestIndex = current.Count - 1;
									}
								}
							}
							else
							{
								//*	Compare the new state with the states already on the stack
								var insert = false;
								// next is compared with each stored state. A state that dominates
								// next discards it and moves to index 0 so later successors meet
								// it first. States that next dominates are collected. An equal
								// state discards next. An incomparable one lets next in unless a
								// later state dominates it.
								dominated.Reset();
								for (var k = 0; k < current.Count; k++)
								{
									var other = current.Get(k);
									var relation = this.Compare(other, next, day);
									if (relation == Dominance.FirstBetter)
									{
										insert = false;
										if (k == 0)
										{
											break;
										}

										current.Swap(0, k);
										break;
									}

									if (relation == Dominance.SecondBetter)
									{
										dominated.Add(k);
										insert = true;
									}
									else
									{
										if (relation == Dominance.Equal)
										{
											insert = false;
											break;
										}
										if (relation == Dominance.Incomparable)
										{
											insert = true;
										}
									}
								}

								if (insert)
								{
									// The stack is full when the count after inserting next and
									// dropping the dominated states would reach maxStack. With
									// maxStack 0 this holds for every insertion.
									if (current.Count - dominated.Count + 1 >= maxStack)
									{
										//*	Stack is full: replace a worse state
										if (current.Count > 100)
										{
											// On a large stack, the first entry from the top that
											// costs more than next is replaced. Otherwise the most
											// expensive entry is found and replaced only if next
											// is cheaper. Swap(k, Count) moves the scratch entry
											// into the stack and makes the displaced one the new
											// scratch entry.
											for (var k = current.Count - 1; k >= 0; k--)
											{
												if (next.totalCost < current.Get(k).totalCost)
												{
													if (day > 8)
													{
														Array.Copy(state.path, next.path, day);
													}
													else
													{
														for (var d = 0; d < day; d++)
														{
															next.path[d] = state.path[d];
														}
													}

													next.path[day] = shift;

													current.Swap(k, current.Count);
													break;
												}
											}
										}
										else
										{
											var maxPos = current.Count - 1;
											var maxTotal = current.Get(maxPos).totalCost;
											for (var k = maxPos - 1; k >= 0; k--)
											{
												var candidate = current.Get(k);
												if (candidate.totalCost > maxTotal)
												{
													maxTotal = candidate.totalCost;
													maxPos = k;
												}
											}

											if (next.totalCost < maxTotal)
											{
												if (day > 8)
												{
													Array.Copy(state.path, next.path, day);
												}
												else
												{
													for (var d = 0; d < day; d++)
													{
														next.path[d] = state.path[d];
													}
												}

												next.path[day] = shift;
												current.Swap(maxPos, current.Count);
											}
										}

										// After a full stack, the parent's remaining options are
										// skipped. The first time this happens in a round, the day
										// and the previous day's stack are remembered, so the next
										// round, with a larger limit, restarts here instead of at
										// day 0.
										if (!firstPass)
										{
											break;
										}

										firstPass = false;
										startDay = day;
										startStack = previous;
										break;
									}

									if (day > 8)
									{
										Array.Copy(state.path, next.path, day);
									}
									else
									{
										for (var d = 0; d < day; d++)
										{
											next.path[d] = state.path[d];
										}
									}

									next.path[day] = shift;

									// With no dominated state, next is committed at the top, and
									// the stack grows first when the top is the last allocated
									// entry.
									if (dominated.Count == 0)
									{
										if (current.Count >= current.Capacity)
										{
											current.Grow(current.Capacity + 64, this.requirementCount, this.coverageCount, dayCount, moveCapacity);
										}
										current.Advance();
									}
									else if (dominated.Count == 1)
									{
										// With one dominated state, next takes its slot and the
										// dominated state becomes scratch.
										var replaced = dominated.items[0];
										current.Swap(replaced, current.Count);
									}
									else
									{
										//*	Replace the first dominated state and remove the others
										var replaced = dominated.items[0];
										current.Swap(replaced, current.Count);
										// For each further dominated index, a non-dominated entry
										// from above it is swapped down into its slot, and Count
										// shrinks by one.
										for (var n = 1; n < dominated.Count; n++)
										{
											for (int removed = dominated.items[n], last = current.Count - 1; last > removed; last--)
											{
												if (!dominated.Contains(last))
												{
													current.Swap(removed, last);
													break;
												}
											}
											current.Count--;
										}
									}
								}
							}
						}

						// Every 5000 expanded parent states, the stop filter is polled; a stop
						// ends the round with an empty, unsuccessful result.
						if ((evaluations = evaluations + 1) > 5000)
						{
							if (this.filter.Matches() || this.filter.Active)
							{
								result = new Individual(0, false, false);
								stopped = true;
								break;
							}

							evaluations = 0;
						}
					}

					if (stopped)
					{
						break;
					}

					// No state survived the day, so no schedule fits under the current bound;
					// firstPass tells whether this was decided without dropping states for lack of
					// room.
					if (current.Count == 0)
					{
						if (this.verbose)
						{
							ConsoleWriter.WriteLine("No patterns found below bound " + bound + " (day=" + day + ") maxStack=" + maxStack);
						}
						result = new Individual(0, false, firstPass);
						stopped = true;
						break;
					}

					if (!lastDay)
					{
						if (this.filter.Matches() || this.filter.Active)
						{
							result = new Individual(0, false, false);
							stopped = true;
							break;
						}
					}
				}

				if (!stopped)
				{
					if (this.verbose)
					{
						ConsoleWriter.WriteLine("Found " + current.Count + " patterns <= " + bound + ", Lowest=" + lowest + " LowestPat=" + bestState.penalty + "  maxStack=" + maxStack);
					}

					// The result lists the cheapest final state first, then up to maxPatterns-1
					// others, taken from kept or in stack order; each gene carries a path and its
					// totalCost.
					if (bestState != null)
					{
						int size;
						if (current.Count < maxPatterns)
						{
							size = current.Count;
						}
						else
						{
							size = maxPatterns;
						}
						result = new Individual(size, true, firstPass);
						result.Genes[0] = new Gene(bestState.path, bestState.totalCost);
						var geneIndex = 1;
						if (this.collectBest)
						{
							for (var k = 0; k < kept.Length; k++)
							{
								if (kept[k] != null && k != bestIndex)
								{
									var keptState = kept[k];
									result.Genes[geneIndex] = new Gene(keptState.path, keptState.totalCost);
									geneIndex++;
								}
							}
						}
						else
						{
							for (var k = 0; k < current.Count && geneIndex < maxPatterns; k++)
							{
								if (k != bestIndex)
								{
									var stackState = current.Get(k);
									result.Genes[geneIndex] = new Gene(stackState.path, stackState.totalCost);
									geneIndex++;
								}
							}
						}
					}
					else
					{
						result = new Individual(0, false, firstPass);
					}
				}

				// A successful round returns at once when Strict is set, or when refine is off and
				// the cost beats the caller's upperBound. Otherwise the bound tightens to this
				// cost for the next round, and a copy is kept as best. An unsuccessful Strict
				// round returns the best copy so far, which is null if no round succeeded.
				if (result.Repeatable)
				{
					if (result.Strict)
					{
						return result;
					}
					var resultCost = result.Genes[0].Weight;
					if (!refine && Dbl.LT(resultCost, upperBound))
					{
						return result;
					}

					if (Dbl.LT(resultCost, bound))
					{
						if (this.verbose)
						{
							ConsoleWriter.WriteLine("UB improved from " + bound + " to " + resultCost);
						}
						bound = resultCost;
					}
					best = result.Copy();
				}
				else if (result.Strict)
				{
					return best;
				}
			}

			// Reached after the last stack limit or when the filter stopped the rounds; the best
			// copy so far is returned and may be null.
			return best;
		}

		#endregion

		#region Methods (private)
		/// <summary>
		/// Compares two partial schedules of the same day
		/// </summary>
		/// <param name="first">state on the stack</param>
		/// <param name="second">new state</param>
		/// <param name="day">current day</param>
		/// <returns>which of both states dominates</returns>
		private Dominance Compare(SearchState first, SearchState second, int day)
		{
			var firstBetter = false;
			var secondBetter = false;
			var firstTotal = first.totalCost;
			var secondTotal = second.totalCost;
			// The total costs give the first leaning, with a 1e-6 tolerance so that nearly equal
			// totals favour neither state. Each later criterion can add a preference, and once
			// both sides have one the states are Incomparable.
			if (firstTotal < secondTotal - 1e-6)
			{
				firstBetter = true;
			}
			else if (secondTotal < firstTotal - 1e-6)
			{
				secondBetter = true;
			}

			if (this.useRequirements)
			{
				// States at different automaton positions can match different patterns later, so
				// neither dominates the other.
				if (first.signature != second.signature)
				{
					return Dominance.Incomparable;
				}

				// Equal hashes are taken to mean equal counts, and the count checks are skipped.
				if (first.hash != second.hash)
				{
					var nextDay = day + 1;
					// An upper limit matters only if one count plus the placements still possible
					// from tomorrow, less the fixed ones, could exceed it; then the lower count
					// wins. Example: limit 3, counts 1 and 2 with 1 remaining gives at most 3, so
					// the difference is ignored; with 2 remaining the lower count wins.
					foreach (var check in this.countUpperChecks[day])
					{
						var index = check.Index;
						var firstCount = first.counts[index];
						var secondCount = second.counts[index];
						if (firstCount != secondCount)
						{
							var limit = check.Limit;
							var remaining = this.potentialMatches[nextDay, index] - this.fixedMatches[nextDay, index];
							if (firstCount + remaining > limit || secondCount + remaining > limit)
							{
								if (firstCount < secondCount)
								{
									if (secondBetter)
									{
										return Dominance.Incomparable;
									}
									firstBetter = true;
								}
								else
								{
									if (firstBetter)
									{
										return Dominance.Incomparable;
									}
									secondBetter = true;
								}
							}
						}
					}

					// A lower limit matters while either count is below it, and then the higher
					// count wins.
					foreach (var check in this.countLowerChecks[day])
					{
						var index = check.Index;
						var firstCount = first.counts[index];
						var secondCount = second.counts[index];
						if (firstCount != secondCount)
						{
							if (firstCount < check.Limit || secondCount < check.Limit)
							{
								if (firstCount > secondCount)
								{
									if (secondBetter)
									{
										return Dominance.Incomparable;
									}
									firstBetter = true;
								}
								else
								{
									if (firstBetter)
									{
										return Dominance.Incomparable;
									}
									secondBetter = true;
								}
							}
						}
					}
				}
			}

			if (this.useCoverage)
			{
				var nextDay = day + 1;
				foreach (var check in this.coverUpperChecks[day])
				{
					var index = check.Index;
					var firstValue = first.costs[index];
					var secondValue = second.costs[index];
					if (!Dbl.EQ(firstValue, secondValue))
					{
						// remaining is the largest coverage still reachable for this term from
						// tomorrow, minus the fixed coverage from tomorrow on. If both values plus
						// remaining stay within the threshold (strictly below it for an inclusive
						// bound), the difference is ignored; otherwise the smaller value wins.
						var remaining = this.remainingCoverBound[check.Group][nextDay] - this.fixedCoverage[nextDay, index];

						if (!check.Inclusive)
						{
							if (Dbl.LE(firstValue + remaining, check.Threshold)
							    && Dbl.LE(secondValue + remaining, check.Threshold))
							{
								continue;
							}
						}
						else
						{
							if (Dbl.LT(firstValue + remaining, check.Threshold)
							    && Dbl.LT(secondValue + remaining, check.Threshold))
							{
								continue;
							}
						}

						if (firstValue < secondValue)
						{
							if (secondBetter)
							{
								return Dominance.Incomparable;
							}
							firstBetter = true;
						}
						else
						{
							if (firstBetter)
							{
								return Dominance.Incomparable;
							}
							secondBetter = true;
						}
					}
				}

				foreach (var check in this.coverLowerChecks[day])
				{
					var index = check.Index;
					var firstValue = first.costs[index];
					var secondValue = second.costs[index];
					if (!Dbl.EQ(firstValue, secondValue))
					{
						var threshold = check.Threshold;

						// For a lower threshold, the difference is ignored once both values meet
						// it (strictly above it for an inclusive bound); otherwise the larger
						// value wins.
						if (!check.Inclusive)
						{
							if (Dbl.GE(firstValue, threshold)
							    && Dbl.GE(secondValue, threshold))
							{
								continue;
							}
						}
						else
						{
							if (Dbl.GT(firstValue, threshold)
							    && Dbl.GT(secondValue, threshold))
							{
								continue;
							}
						}

						if (firstValue > secondValue)
						{
							if (secondBetter)
							{
								return Dominance.Incomparable;
							}
							firstBetter = true;
						}
						else
						{
							if (firstBetter)
							{
								return Dominance.Incomparable;
							}
							secondBetter = true;
						}
					}
				}
			}

			if (this.useRules)
			{
				// A rule decided in one state but still open in the other favours the decided one.
				// When the rule is open in both, any difference in its matched variables makes the
				// states Incomparable. A rule decided in both adds no preference.
				for (var r = 0; r < first.outcomeFlags.Length; r++)
				{
					if (first.outcomeFlags[r] == TriState.Undetermined || second.outcomeFlags[r] == TriState.Undetermined)
					{
						if (first.outcomeFlags[r] != TriState.Undetermined)
						{
							if (secondBetter)
							{
								return Dominance.Incomparable;
							}

							firstBetter = true;
						}
						else if (second.outcomeFlags[r] != TriState.Undetermined)
						{
							if (firstBetter)
							{
								return Dominance.Incomparable;
							}
							secondBetter = true;
						}
						else
						{
							//*	Both are still open
							var rule = this.employee.Constraints.GetConstraint(r);
							for (var i = 0; i < rule.MatchedIndices.Length; i++)
							{
								var variable = rule.MatchedIndices[i];
								if (first.statusFlags[variable] != second.statusFlags[variable])
								{
									return Dominance.Incomparable;
								}
							}
						}
					}
				}
			}

			if (firstBetter)
			{
				if (secondBetter)
				{
					return Dominance.Incomparable;
				}
				return Dominance.FirstBetter;
			}

			if (secondBetter)
			{
				return Dominance.SecondBetter;
			}
			return Dominance.Equal;
		}

		/// <summary>
		/// Builds the per-day lookup arrays for costs, requirements, coverage and rules
		/// </summary>
		/// <param name="mode">selects the sequence of stack sizes</param>
		private void Initialize(StatusCode mode)
		{
			var dayCount = this.employee.Calendar.DayCount;
			var shiftCount = this.employee.Calendar.ShiftTypeCount();

			this.useRequirements = false;
			this.useCoverage = false;
			// Each day has shiftCount+1 cost columns, the last one for the day off; all costs stay
			// zero when the employee has no GoalTerm.
			this.dayShiftCosts = new double[dayCount][];

			for (var day = 0; day < dayCount; day++)
			{
				this.dayShiftCosts[day] = new double[shiftCount + 1];
			}

			if (this.employee.GoalTerm != null)
			{
				for (var day = 0; day < dayCount; day++)
				{
					for (var s = 0; s < shiftCount + 1; s++)
					{
						this.dayShiftCosts[day][s] = this.employee.GoalTerm.Penalties[day][s];
					}
				}
			}

			var model = this.employee.Constraints;
			// Without a constraint model, only shift costs are used and the requirement and
			// coverage flags stay false.
			if (model == null)
			{
				return;
			}

			this.minRequirementsEndingOnDay = new int[dayCount][];
			this.conditionalRequirementsEndingOnDay = new int[dayCount][];
			this.requirementsActiveOnDay = new int[dayCount][];
			this.windowsStartingOnDay = new int[dayCount][];
			this.requirementsStartingOnDay = new int[dayCount][];
			this.countUpperChecks = new StackLimit[dayCount][];
			this.countUpperChecksLastDay = new StackLimit[dayCount][];
			this.countLowerChecksLastDay = new StackLimit[dayCount][];
			this.countLowerChecks = new StackLimit[dayCount][];
			this.upperTermsByDay = new WindowTerm[dayCount][];
			this.conditionalTermsByDay = new WindowTerm[dayCount][];
			this.coverUpperChecks = new ValueBound[dayCount][];
			this.coverUpperChecksLastDay = new ValueBound[dayCount][];
			this.coverLowerChecksLastDay = new ValueBound[dayCount][];
			this.coverLowerChecks = new ValueBound[dayCount][];
			this.lowerTermsEndingOnDay = new WindowTerm[dayCount][];

			this.windowsByDay = new CoverageWindow[dayCount][];

			// Every per-day list starts empty, so Search can loop over them without null checks;
			// entries are appended below.
			for (var day = 0; day < dayCount; day++)
			{
				this.minRequirementsEndingOnDay[day] = new int[0];
				this.conditionalRequirementsEndingOnDay[day] = new int[0];
				this.requirementsActiveOnDay[day] = new int[0];
				this.requirementsStartingOnDay[day] = new int[0];
				this.windowsStartingOnDay[day] = new int[0];
				this.countLowerChecks[day] = new StackLimit[0];
				this.countUpperChecks[day] = new StackLimit[0];
				this.countUpperChecksLastDay[day] = new StackLimit[0];
				this.countLowerChecksLastDay[day] = new StackLimit[0];
				this.conditionalTermsByDay[day] = new WindowTerm[0];
				this.upperTermsByDay[day] = new WindowTerm[0];
				this.coverUpperChecks[day] = new ValueBound[0];
				this.coverLowerChecks[day] = new ValueBound[0];
				this.coverUpperChecksLastDay[day] = new ValueBound[0];
				this.coverLowerChecksLastDay[day] = new ValueBound[0];
				this.lowerTermsEndingOnDay[day] = new WindowTerm[0];
			}

			if (model.VariableCount > 0
			    && this.employee.Constraints.Variables != null)
			{
				this.useRequirements = true;
				this.requirementCount = model.VariableCount;
				// potentialMatches[day, r] counts the placements of requirement r's patterns that
				// are possible from that day on; Compare and the shortfall check read it at day+1.
				this.potentialMatches = new int[dayCount, this.requirementCount];
				for (var r = 0; r < this.requirementCount; r++)
				{
					var requirement = this.employee.Constraints.GetVariable(r);
					for (var day = 0; day < dayCount; day++)
					{
						this.potentialMatches[day, r] = this.CountPlacements(day, requirement);
					}
				}

				//*	Requirements by their first day
				for (var r = 0; r < this.requirementCount; r++)
				{
					var firstDay = this.employee.Constraints.GetVariable(r).FirstDay;
					var length = this.requirementsStartingOnDay[firstDay].Length;
					Array.Resize(ref this.requirementsStartingOnDay[firstDay], length + 1);
					this.requirementsStartingOnDay[firstDay][length] = r;
				}

				// For each conditional requirement, requirementRuleVariable holds the rule
				// variable named by its Notes, and inCondition and inConsequence record whether
				// any rule uses that variable in its condition or in its consequence.
				var inCondition = new bool[this.requirementCount];
				var inConsequence = new bool[this.requirementCount];
				this.requirementRuleVariable = new int[this.requirementCount];

				for (var r = 0; r < this.requirementCount; r++)
				{
					var requirement = this.employee.Constraints.GetVariable(r);
					if (requirement.Function == ConstraintKind.ConditionalVar)
					{
						var variable = this.employee.Constraints.FindVariableIndex(requirement.Notes);
						this.requirementRuleVariable[r] = variable;
						for (var c = 0; c < this.employee.Constraints.ConstraintCount; c++)
						{
							if (this.employee.Constraints.GetConstraint(c).Condition.UsesVariable(variable))
							{
								inCondition[r] = true;
								break;
							}
						}

						for (var c = 0; c < this.employee.Constraints.ConstraintCount; c++)
						{
							if (this.employee.Constraints.GetConstraint(c).Consequence.UsesVariable(variable))
							{
								inConsequence[r] = true;
								break;
							}
						}
					}
				}

				for (var r = 0; r < this.requirementCount; r++)
				{
					var requirement = this.employee.Constraints.GetVariable(r);
					var index = r;
					// exact uses MatchCount as its limit, while shifted moves it one step outward:
					// MatchCount-1 for Minimize and MatchCount+1 for Maximize. Example: MatchCount
					// 3 gives 2 or 4.
					var exact = new StackLimit(index, requirement.MatchCount, requirement.Function);
					var shifted = new StackLimit(index, requirement.MatchCount, requirement.Function);
					if (requirement.MatchMode == OptimizationSense.Minimize)
					{
						shifted.Limit--;
					}
					else
					{
						shifted.Limit++;
					}

					var usedInCondition = inCondition[r];
					var usedInConsequence = inConsequence[r];
					// Each day in range is marked active. Before the last day, plain Minimize
					// limits go to the lower list and plain Maximize limits to the upper list,
					// unless Linear with MatchCount 0. A conditional requirement adds a shifted
					// opposite-side limit when its variable is used in a condition, and an exact
					// same-side limit when used in a consequence.
					for (var day = requirement.FirstDay; day <= requirement.LastDay && day < dayCount; day++)
					{
						ArrayHelper<int>.AddToJaggedRow(this.requirementsActiveOnDay, day, index);
						if (requirement.LastDay != day)
						{
							if (requirement.Function != ConstraintKind.ConditionalVar)
							{
								if (requirement.MatchMode == OptimizationSense.Minimize)
								{
									ArrayHelper<StackLimit>.AddToJaggedRow(this.countLowerChecks, day, exact);
								}
								else if (requirement.Function != ConstraintKind.Linear || requirement.MatchCount != 0)
								{
									ArrayHelper<StackLimit>.AddToJaggedRow(this.countUpperChecks, day, exact);
								}
							}
							else if (requirement.MatchMode == OptimizationSense.Minimize)
							{
								if (usedInCondition)
								{
									ArrayHelper<StackLimit>.AddToJaggedRow(this.countUpperChecks, day, shifted);
								}

								if (usedInConsequence)
								{
									ArrayHelper<StackLimit>.AddToJaggedRow(this.countLowerChecks, day, exact);
								}
							}
							else
							{
								if (usedInCondition)
								{
									ArrayHelper<StackLimit>.AddToJaggedRow(this.countLowerChecks, day, shifted);
								}

								if (usedInConsequence)
								{
									ArrayHelper<StackLimit>.AddToJaggedRow(this.countUpperChecks, day, exact);
								}
							}
						}
						else
						{
							if (requirement.MatchMode == OptimizationSense.Minimize && requirement.Function != ConstraintKind.ConditionalVar)
							{
								ArrayHelper<int>.AddToJaggedRow(this.minRequirementsEndingOnDay, day, index);
							}

							if (requirement.Function == ConstraintKind.ConditionalVar)
							{
								if (requirement.MatchMode == OptimizationSense.Minimize)
								{
									if (usedInCondition)
									{
										ArrayHelper<StackLimit>.AddToJaggedRow(this.countUpperChecksLastDay, day, shifted);
									}

									if (usedInConsequence)
									{
										ArrayHelper<StackLimit>.AddToJaggedRow(this.countLowerChecksLastDay, day, exact);
									}
								}
								else
								{
									if (usedInCondition)
									{
										ArrayHelper<StackLimit>.AddToJaggedRow(this.countLowerChecksLastDay, day, shifted);
									}

									if (usedInConsequence)
									{
										ArrayHelper<StackLimit>.AddToJaggedRow(this.countUpperChecksLastDay, day, exact);
									}
								}
							}
						}
					}
				}

				for (var r = 0; r < this.requirementCount; r++)
				{
					var index = r;
					var requirement = this.employee.Constraints.GetVariable(r);
					if (requirement.Function == ConstraintKind.ConditionalVar)
					{
						// Conditional requirements are filed under their LastDay so that their
						// rule variable is settled on that day.
						ArrayHelper<int>.AddToJaggedRow(this.conditionalRequirementsEndingOnDay, requirement.LastDay, index);
					}
				}
			}

			if (model.BoundVariableCount > 0
			    && this.employee.Constraints.Shifts != null)
			{
				this.useCoverage = true;
				// coverageCount equals the number of windows, and it sizes each state's coverage
				// array.
				this.coverageCount = this.employee.Constraints.Shifts.Windows.Length;
				this.windowCoversShift = new bool[this.coverageCount][];
				for (var w = 0; w < this.coverageCount; w++)
				{
					var window = this.employee.Constraints.Shifts.Windows[w];
					var windowStart = window.StartDay;
					var length = this.windowsStartingOnDay[windowStart].Length;
					Array.Resize(ref this.windowsStartingOnDay[windowStart], length + 1);
					this.windowsStartingOnDay[windowStart][length] = w;
					// Each row has one entry per shift plus the day off; a window without a
					// ShiftGroup covers every shift, and the day-off column is always set.
					this.windowCoversShift[w] = new bool[shiftCount + 1];
					for (var s = 0; s < shiftCount; s++)
					{
						if (window.ShiftGroup == null
						    || this.employee.Calendar.IsInGroup(window.ShiftGroup.Index, s))
						{
							this.windowCoversShift[w][s] = true;
						}
					}
					this.windowCoversShift[w][shiftCount] = true;
				}

				//*	Coverage windows that apply on each day
				for (var day = 0; day < dayCount; day++)
				{
					var windows = new List<CoverageWindow>(this.coverageCount);
					for (var w = 0; w < this.coverageCount; w++)
					{
						var window = this.employee.Constraints.Shifts.Windows[w];
						if (this.employee.Constraints.Shifts.InWindow[w, day])
						{
							windows.Add(window);
						}
					}
					this.windowsByDay[day] = windows.ToArray();
				}

				var termCount = this.employee.Constraints.BoundVariableCount;
				var inCondition = new bool[termCount];
				var inConsequence = new bool[termCount];
				// termIndex numbers every term of every window in window order; the passes below
				// walk the terms in that same order, so inCondition, inConsequence and
				// remainingCoverBound line up.
				var termIndex = 0;

				for (var w = 0; w < this.employee.Constraints.Shifts.Windows.Length; w++)
				{
					var window = this.employee.Constraints.Shifts.Windows[w];
					for (var t = 0; t < window.Terms.Length; t++)
					{
						var term = window.Terms[t];
						var resourceLimit = term.Rule;
						if (resourceLimit.Kind == ConstraintKind.ConditionalVar)
						{
							ArrayHelper<WindowTerm>.AddToJaggedRow(this.conditionalTermsByDay, resourceLimit.ToDay, term);

							var variable = this.employee.Constraints.FindVariableIndex(resourceLimit.VariableId);

							for (var c = 0; c < this.employee.Constraints.ConstraintCount; c++)
							{
								if (this.employee.Constraints.GetConstraint(c).Condition.UsesVariable(variable))
								{
									inCondition[termIndex] = true;
									break;
								}
							}
							for (var c = 0; c < this.employee.Constraints.ConstraintCount; c++)
							{
								if (this.employee.Constraints.GetConstraint(c).Consequence.UsesVariable(variable))
								{
									inConsequence[termIndex] = true;
									break;
								}
							}
						}
						termIndex++;
					}
				}
				termIndex = 0;

				for (var w = 0; w < this.employee.Constraints.Shifts.Windows.Length; w++)
				{
					var window = this.employee.Constraints.Shifts.Windows[w];
					for (var t = 0; t < window.Terms.Length; t++)
					{
						var term = window.Terms[t];
						var resourceLimit = term.Rule;
						// exact and strict share the threshold; strict sets Inclusive, which makes
						// Compare use strict inequalities. Index is the window column and Group is
						// the term number.
						var exact = new ValueBound(termIndex, window.ColumnIndex, resourceLimit.Threshold, false);
						var strict = new ValueBound(termIndex, window.ColumnIndex, resourceLimit.Threshold, true);
						var usedInCondition = inCondition[termIndex];
						var usedInConsequence = inConsequence[termIndex];
						termIndex++;

						// Maximize terms are listed on every day in range for the excess charge.
						// Before ToDay, plain terms give an exact bound on their own side, and
						// conditional terms add an exact same-side bound for consequence use and a
						// strict opposite-side bound for condition use. On ToDay, plain Minimize
						// terms are listed for the final gap charge.
						for (var day = resourceLimit.FromDay; day <= resourceLimit.ToDay && day < dayCount; day++)
						{
							if (resourceLimit.Comparison == OptimizationSense.Maximize)
							{
								ArrayHelper<WindowTerm>.AddToJaggedRow(this.upperTermsByDay, day, term);
							}

							if (resourceLimit.ToDay != day)
							{
								if (resourceLimit.Kind != ConstraintKind.ConditionalVar)
								{
									if (resourceLimit.Comparison == OptimizationSense.Minimize)
									{
										ArrayHelper<ValueBound>.AddToJaggedRow(this.coverLowerChecks, day, exact);
									}
									else
									{
										ArrayHelper<ValueBound>.AddToJaggedRow(this.coverUpperChecks, day, exact);
									}
								}
								else if (resourceLimit.Comparison == OptimizationSense.Minimize)
								{
									if (usedInConsequence)
									{
										ArrayHelper<ValueBound>.AddToJaggedRow(this.coverLowerChecks, day, exact);
									}
									if (usedInCondition)
									{
										ArrayHelper<ValueBound>.AddToJaggedRow(this.coverUpperChecks, day, strict);
									}
								}
								else
								{
									if (usedInCondition)
									{
										ArrayHelper<ValueBound>.AddToJaggedRow(this.coverLowerChecks, day, strict);
									}
									if (usedInConsequence)
									{
										ArrayHelper<ValueBound>.AddToJaggedRow(this.coverUpperChecks, day, exact);
									}
								}
							}
							else
							{
								if (resourceLimit.Comparison == OptimizationSense.Minimize && resourceLimit.Kind != ConstraintKind.ConditionalVar)
								{
									ArrayHelper<WindowTerm>.AddToJaggedRow(this.lowerTermsEndingOnDay, day, term);
								}

								if (resourceLimit.Kind == ConstraintKind.ConditionalVar)
								{
									if (resourceLimit.Comparison == OptimizationSense.Minimize)
									{
										if (usedInConsequence)
										{
											ArrayHelper<ValueBound>.AddToJaggedRow(this.coverLowerChecksLastDay, day, exact);
										}
										if (usedInCondition)
										{
											ArrayHelper<ValueBound>.AddToJaggedRow(this.coverUpperChecksLastDay, day, strict);
										}
									}
									else
									{
										if (usedInCondition)
										{
											ArrayHelper<ValueBound>.AddToJaggedRow(this.coverLowerChecksLastDay, day, strict);
										}
										if (usedInConsequence)
										{
											ArrayHelper<ValueBound>.AddToJaggedRow(this.coverUpperChecksLastDay, day, exact);
										}
									}
								}
							}
						}
					}
				}

				//*	Largest coverage still reachable from each day on
				this.remainingCoverBound = new double[termCount][];
				// For Maximize terms, remainingCoverBound[term][firstDay] sums the best
				// single-shift coverage of each day from firstDay to ToDay, with dayCount+1
				// entries and zeros elsewhere. Example: best cover 8 on days 5 and 6 with ToDay 6
				// gives 16 at day 5, 8 at day 6, and 0 after.
				termIndex = 0;
				for (var w = 0; w < this.employee.Constraints.Shifts.Windows.Length; w++)
				{
					var window = this.employee.Constraints.Shifts.Windows[w];
					for (var t = 0; t < window.Terms.Length; t++)
					{
						var resourceLimit = window.Terms[t].Rule;
						this.remainingCoverBound[termIndex] = new double[dayCount + 1];
						if (resourceLimit.Comparison == OptimizationSense.Maximize)
						{
							var resource = resourceLimit.ResourceId;
							if (resourceLimit.FilterMode == ShiftFilterMode.AllShifts)
							{
								for (var firstDay = resourceLimit.FromDay; firstDay <= resourceLimit.ToDay; firstDay++)
								{
									var total = 0.0;
									for (var d = firstDay; d <= resourceLimit.ToDay; d++)
									{
										var cover = this.MaxCover(this.employee.Calendar, resource, d, null);
										total += cover;
									}
									this.remainingCoverBound[termIndex][firstDay] = total;
								}
							}
							else if (resourceLimit.FilterMode == ShiftFilterMode.ShiftFiltered)
							{
								for (var firstDay = resourceLimit.FromDay; firstDay <= resourceLimit.ToDay; firstDay++)
								{
									var total = 0.0;
									for (var d = firstDay; d <= resourceLimit.ToDay; d++)
									{
										// ShiftFiltered terms restrict the maximum to the group
										// returned by IsRelaxed.
										var cover = this.MaxCover(this.employee.Calendar, resource, d, resourceLimit.IsRelaxed());
										total += cover;
									}

									this.remainingCoverBound[termIndex][firstDay] = total;
								}
							}
						}
						termIndex++;
					}
				}
			}

			if (this.employee.Constraints.ConstraintCount > 0
			    && this.employee.Constraints.ConstraintSection != null)
			{
				this.useRules = true;
			}

			if (this.employee.Constraints.Variables != null)
			{
				this.employee.Constraints.Variables.GetStateCount();
			}

			// Stack limits grow from round to round. Four ends with int.MaxValue, a round in which
			// the stack never counts as full. Zero gives a single round with limit 0.
			if (mode != StatusCode.Four)
			{
				if (mode == StatusCode.Zero)
				{
					this.stackLimits = new[] { 0 };
				}
				else if (mode == StatusCode.One)
				{
					this.stackLimits = new[] { 32, 128, 512, 1024 };
				}
				else if (mode == StatusCode.Two)
				{
					this.stackLimits = new[] { 32, 128, 512, 2048, 4096 };
				}
				else if (mode == StatusCode.Three)
				{
					this.stackLimits = new[] { 32, 128, 512, 2048, 8192 };
				}
			}
			else
			{
				//*	Standard
				this.stackLimits = new[] { 32, 128, 512, 2048, 8192, int.MaxValue };
			}
		}

		/// <summary>
		/// Fixed cost of a shift on a day
		/// </summary>
		/// <param name="day">the day</param>
		/// <param name="shift">the shift</param>
		/// <returns>the cost</returns>
		private double GetDayCost(int day, int shift)
		{
			// Returns the GoalTerm penalty copied by Initialize, without the per-call shift
			// penalties.
			return this.dayShiftCosts[day][shift];
		}

		/// <summary>
		/// Counts the pattern placements of a requirement that are possible from a day on
		/// </summary>
		/// <param name="day">the first day to count from</param>
		/// <param name="requirement">the requirement</param>
		/// <returns>the number of placements</returns>
		private int CountPlacements(int day, PatternRequirement requirement)
		{
			var from = requirement.FirstDay;
			var to = requirement.LastDay;
			var count = 0;
			// Placements are counted from the later of day and FirstDay, up to LastDay.
			if (day > from)
			{
				from = day;
			}

			for (var p = 0; p < requirement.Patterns.Count; p++)
			{
				var pattern = requirement.Patterns[p];
				var length = pattern.DayCount;
				// AnyDay patterns count each start from `from` whose pattern ends by `to`, then up
				// to length-1 more while walking back from `from` toward FirstDay. Example: length
				// 3, from 5, to 9, FirstDay 0: starts 5, 6 and 7 give 3, the walk back adds 2, for
				// a total of 5.
				if (pattern.StartType == StartDayType.AnyDay)
				{
					for (var start = from; start + length - 1 <= to; start++)
					{
						count++;
					}

					var covered = 0;
					var earliest = 0;
					if (requirement.FirstDay > 0)
					{
						earliest = requirement.FirstDay;
					}

					for (var start = from; start >= earliest; start--)
					{
						covered++;
						if (covered >= length)
						{
							break;
						}
						count++;
					}
				}
				else if (pattern.StartType == StartDayType.Weekday)
				{
					// Weekday patterns start at StartValue and every 7 days after; a start counts
					// when the pattern ends by `to` and not before `from`. Example: StartValue 1,
					// length 2, from 5, to 14: start 1 ends on day 2 and is skipped, start 8 ends
					// on day 9 and counts.
					for (var start = pattern.StartValue; start + length - 1 <= to; start += 7)
					{
						if (start + length - 1 >= from)
						{
							count++;
						}
					}
				}
				else if (pattern.StartType == StartDayType.Date || pattern.StartType == StartDayType.DayIndex)
				{
					// Date and DayIndex patterns have a single start, which counts when the
					// pattern ends within from..to.
					var start = pattern.StartValue;

					if (start + length - 1 <= to && start + length > from)
					{
						count++;
					}
				}
				else
				{
					ConsoleWriter.WriteLine("Warning: Unknown StartDayType: " + pattern.StartType.ToString());
				}
			}
			return count;
		}

		/// <summary>
		/// Largest coverage of a resource that any shift can give on a day
		/// </summary>
		/// <param name="calendar">the calendar with the shifts</param>
		/// <param name="resource">the resource</param>
		/// <param name="day">the day</param>
		/// <param name="group">optional shift group the shifts must belong to</param>
		/// <returns>the largest coverage</returns>
		private double MaxCover(Calendar calendar, int resource, int day, ShiftGroup group)
		{
			var found = false;
			// Takes the largest SkillDayValues entry for the resource on that day among the shifts
			// that supply it and, if a group is given, belong to it; with no such shift the result
			// is 0.
			var maximum = 0.0;
			for (var s = 0; s < calendar.ShiftTypeCount(); s++)
			{
				var shiftInfo = calendar.GetShiftType(s);
				if (group == null
				    || calendar.IsInGroup(group.Index, s))
				{
					var row = shiftInfo.ColumnMap[resource];
					if (row >= 0)
					{
						var value = shiftInfo.SkillDayValues[row][day];
						if (!found || value > maximum)
						{
							found = true;
							maximum = value;
						}
					}
				}
			}

			return maximum;
		}
		#endregion

		#region Internal - Classes
		/// <summary>
		/// A partial schedule
		/// </summary>
		internal class SearchState
		{
			#region Members
			/// <summary>
			/// Open pattern move lists
			/// </summary>
			internal MoveList[] moves;

			/// <summary>
			/// Combined signature of the open move lists
			/// </summary>
			internal int signature;

			/// <summary>
			/// Number of open move lists
			/// </summary>
			internal int moveCount;

			/// <summary>
			/// Combined hash of the requirement counts
			/// </summary>
			internal int hash;

			/// <summary>
			/// Pattern count of each requirement
			/// </summary>
			internal int[] counts;

			/// <summary>
			/// Coverage value of each coverage window
			/// </summary>
			internal double[] costs;

			/// <summary>
			/// Shift chosen on each day
			/// </summary>
			internal int[] path;

			/// <summary>
			/// Shift, coverage and rule cost so far
			/// </summary>
			internal double partialCost;

			/// <summary>
			/// Requirement penalty so far
			/// </summary>
			internal double penalty;

			/// <summary>
			/// Total cost including the lower bound estimate
			/// </summary>
			internal double totalCost;

			/// <summary>
			/// Outcome of each conditional rule
			/// </summary>
			internal TriState[] outcomeFlags;

			/// <summary>
			/// State of each rule variable
			/// </summary>
			internal TriState[] statusFlags;
			#endregion

			#region Constructor
			/// <summary>
			/// Constructor of a state
			/// </summary>
			/// <param name="countSize">'counts' length</param>
			/// <param name="costSize">'costs' length</param>
			/// <param name="pathSize">'path' length</param>
			/// <param name="moveSize">'moves' length</param>
			internal SearchState(int countSize, int costSize, int pathSize, int moveSize)
			{
				// The arrays are allocated once per entry and reused; Search overwrites only the
				// parts it needs for each successor, so other fields can keep older values.
				this.counts = new int[countSize];
				this.costs = new double[costSize];
				this.path = new int[pathSize];
				this.moves = new MoveList[moveSize];
			}

			#endregion
		}

		/// <summary>
		/// Stack of states with preallocated entries
		/// </summary>
		internal class StateStack
		{
			#region Members
			/// <summary>
			/// Number of used entries
			/// </summary>
			internal int Count;

			/// <summary>
			/// Number of allocated entries
			/// </summary>
			internal int Capacity;

			/// <summary>
			/// All entries below Capacity are allocated up front; entries below Count are live, and
			/// the entry at Count serves as scratch.
			/// </summary>
			private SearchState[] items;
			#endregion

			#region Constructor
			internal StateStack(int capacity, int countSize, int costSize, int pathSize, int moveSize)
			{
				this.Capacity = capacity;
				this.items = new SearchState[this.Capacity];
				for (var i = 0; i < this.items.Length; i++)
				{
					this.items[i] = new SearchState(countSize, costSize, pathSize, moveSize);
				}
			}

			#endregion

			#region Methods (public)
			/// <summary>
			/// Takes the next entry into use
			/// </summary>
			internal void Advance()
			{
				// Commits the entry that GetNext returned.
				this.Count++;
			}

			/// <summary>
			/// Returns the entry at an index
			/// </summary>
			internal SearchState Get(int index)
			{
				return this.items[index];
			}

			/// <summary>
			/// Returns the first unused entry
			/// </summary>
			internal SearchState GetNext()
			{
				// Leaves Count unchanged, so the same entry comes back until Advance or a Swap
				// moves it.
				return this.items[this.Count];
			}

			/// <summary>
			/// Replaces the entry at an index
			/// </summary>
			internal void Set(int index, SearchState state)
			{
				this.items[index] = state;
			}

			/// <summary>
			/// Enlarges the stack
			/// </summary>
			internal void Grow(int capacity, int countSize, int costSize, int pathSize, int moveSize)
			{
				// Existing entries keep their place and contents; only the new slots get fresh
				// states.
				Array.Resize(ref this.items, capacity);
				for (var i = this.Capacity; i < capacity; i++)
				{
					this.items[i] = new SearchState(countSize, costSize, pathSize, moveSize);
				}

				this.Capacity = capacity;
			}

			/// <summary>
			/// swap entries
			/// </summary>
			internal void Swap(int first, int second)
			{
				// Exchanges references only, so no state data is copied.
				var temp = this.items[first];
				this.items[first] = this.items[second];
				this.items[second] = temp;
			}
			#endregion
		}

		/// <summary>
		/// Count limit of a requirement
		/// </summary>
		internal class StackLimit
		{
			#region Members
			/// <summary>
			/// Requirement index into SearchState.counts.
			/// </summary>
			internal readonly int Index;

			/// <summary>
			/// Count limit, equal to MatchCount or shifted one step away from it.
			/// </summary>
			internal int Limit;

			/// <summary>
			/// Function of the requirement, stored with the limit.
			/// </summary>
			internal ConstraintKind Kind;
			#endregion

			#region Constructor
			internal StackLimit(int index, int limit, ConstraintKind kind)
			{
				this.Index = index;
				this.Limit = limit;
				this.Kind = kind;
			}
			#endregion
		}

		/// <summary>
		/// Threshold of a coverage term
		/// </summary>
		internal class ValueBound
		{
			#region Members
			/// <summary>
			/// Index of the coverage window
			/// </summary>
			internal readonly int Index;

			/// <summary>
			/// Index of the coverage term
			/// </summary>
			internal readonly int Group;

			/// <summary>
			/// Coverage threshold of the term.
			/// </summary>
			internal double Threshold;

			/// <summary>
			/// When TRUE, Compare tests against Threshold with strict inequalities.
			/// </summary>
			internal bool Inclusive;
			#endregion

			#region Constructor
			internal ValueBound(int group, int index, double threshold, bool inclusive)
			{
				this.Group = group;
				this.Threshold = threshold;
				this.Index = index;
				this.Inclusive = inclusive;
			}
			#endregion
		}

		/// <summary>
		/// List of Integers
		/// </summary>
		internal class IndexList
		{
			#region Members
			/// <summary>
			/// Backing array; only the first Count entries are valid.
			/// </summary>
			internal int[] items;

			internal int Count;
			#endregion

			#region Constructor
			internal IndexList(int capacity)
			{
				this.items = new int[capacity];
				this.Count = 0;
			}
			#endregion

			#region Methods (public)
			internal void Reset()
			{
				// Keeps the array for reuse, so per-comparison resets do not allocate.
				this.Count = 0;
			}

			internal void Add(int value)
			{
				if (this.Count >= this.items.Length)
				{
					// Grows by four slots when the array is full.
					Array.Resize(ref this.items, this.items.Length + 4);
				}

				this.items[this.Count] = value;
				this.Count++;
			}

			internal bool Contains(int value)
			{
				// Linear scan over the valid entries only.
				for (var i = 0; i < this.Count; i++)
				{
					if (this.items[i] == value)
					{
						return true;
					}
				}

				return false;
			}
			#endregion
		}

		/// <summary>
		/// Result of comparing two states
		/// </summary>
		private enum Dominance
		{
			/// <summary>
			/// Neither state may replace the other, so both are kept.
			/// </summary>
			Incomparable,

			/// <summary>
			/// The state already on the stack is at least as good in every criterion checked and
			/// better in at least one.
			/// </summary>
			FirstBetter,

			/// <summary>
			/// The new state is at least as good in every criterion checked and better in at least
			/// one.
			/// </summary>
			SecondBetter,

			/// <summary>
			/// No criterion prefers either state, and the new state is dropped.
			/// </summary>
			Equal,
		}
		#endregion
	}
}
