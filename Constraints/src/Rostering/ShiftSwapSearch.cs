/*
 * Improves a roster by overwriting stretches of one employee's days with concrete shift sequences
 * built from that employee's minimized pattern requirements, and keeps each one only when the
 * total penalty falls. A run sorts each employee's requirements, then repeats passes in which
 * ImproveEmployee walks the requirements and their patterns. BuildShiftPattern turns a pattern
 * into shift indices, and TryPattern scores it at each start day and rolls back a rejection.
 * Per-day and per-employee iteration stamps limit which positions are tried, and the last accepted
 * placement is kept to detect a cycle.
 */
using Rostering2;

using System;
using System.Collections.Generic;

using ELTERO.NRP.Core;

namespace Rostering {

	internal class ShiftSwapSearch {
		internal ShiftSwapSearch( LocalSearch localSearch, SwapFeasibilityChecker feasibilityChecker, IFilter filter ) {
			this.localSearch = localSearch;
			this.feasibilityChecker = feasibilityChecker;
			this.filter = filter;
		}

		/// <summary>
		/// Runs over every schedule in the roster. Requirement lists are indexed by the calendar's
		/// employee index, which each schedule's Person supplies.
		/// </summary>
		internal void RunHeuristic( Roster roster ) {
			if ( this.useTimeLimit ) {
				this.deadline = DateTime.UtcNow.AddSeconds( this.timeLimitSeconds );
			}

			Calendar calendar = roster.problem;
			int totalMoves = 0;
			this.movesTested = 0;
			this.readyToSearch = false;
			this.cycleDetected = false;
			this.iteration = 0;
			this.employeeLastChanged = new int[roster.employees.Length];
			this.dayLastChanged = new int[calendar.DayCount];
			this.lastEmployee = -1;
			this.lastPattern = -1;
			this.lastStartDay = -1;
			this.lastLength = -1;
			int shiftCount = calendar.ShiftTypeCount();
			this.shiftAllowed = new bool[shiftCount + 1];
			this.shiftAllowed[roster.unassignedShift] = true;

			for ( int shift = 0; shift < shiftCount; ++shift ) {
				if ( !calendar.GetShiftType( shift ).IsActive ) {
					this.shiftAllowed[shift] = false;
				} else {
					this.shiftAllowed[shift] = true;
				}
			}

			// Each employee's requirements are sorted by PatternRequirement.Compare once per run,
			// which fixes the order ImproveEmployee tries them in.
			PatternRequirement[][] requirements = new PatternRequirement[calendar.EmployeeCount()][];

			for ( int index = 0; index < calendar.EmployeeCount(); ++index ) {
				Employee employee = calendar.GetEmployee( index );
				PatternRequirement[] sorted = new PatternRequirement[employee.Constraints.VariableCount];

				for ( int i = 0; i < employee.Constraints.VariableCount; ++i ) {
					sorted[i] = employee.Constraints.GetVariable( i );
				}

				Array.Sort( sorted, new Comparison<PatternRequirement>( PatternRequirement.Compare ) );
				requirements[index] = sorted;
			}

			int moves;

			// A pass that accepts nothing ends the run; ImproveEmployee reports at most 1 per
			// schedule unless it exits early.
			do {
				moves = 0;

				if ( this.useTimeLimit && DateTime.UtcNow > this.deadline || this.filter != null && ( this.filter.Active || this.filter.Matches() ) ) {
					break;
				}

				// iteration is 1 in the first pass and stamps start at 0, so every day and
				// employee counts as recent then.
				++this.iteration;

				for ( int e = 0; e < roster.employees.Length; ++e ) {
					int employeeIndex = roster.employees[e].Person.EmployeeIndex;
					moves += this.ImproveEmployee( roster, roster.employees[e], requirements[employeeIndex] );
				}

				totalMoves += moves;

				if ( this.verbose ) {
					ConsoleWriter.WriteLine( "After SwapShiftsDepthOne (" + moves + " moves), roster.Penalty = " + roster.GetTotalPenalty() );
				}
			} while ( !this.cycleDetected && moves != 0 );

			if ( this.verbose ) {
				ConsoleWriter.WriteLine( "HA finished. Total moves tested=" + this.movesTested + ", totalImprovingMoves=" + totalMoves );
			}
		}

		/// <summary>
		/// Same loop for one schedule, with requirements built for that person only.
		/// </summary>
		internal void RunOnAssignment( EmployeeSchedule schedule ) {
			Roster roster = schedule.Context;

			if ( this.useTimeLimit ) {
				this.deadline = DateTime.UtcNow.AddSeconds( this.timeLimitSeconds );
			}

			Calendar calendar = roster.problem;
			int dayCount = calendar.DayCount;
			int totalMoves = 0;
			this.movesTested = 0;
			this.readyToSearch = false;
			this.cycleDetected = false;
			this.iteration = 0;
			this.employeeLastChanged = new int[roster.employees.Length];
			this.dayLastChanged = new int[dayCount];
			this.lastEmployee = -1;
			this.lastPattern = -1;
			this.lastStartDay = -1;
			this.lastLength = -1;
			int shiftCount = calendar.ShiftTypeCount();
			this.shiftAllowed = new bool[shiftCount + 1];
			this.shiftAllowed[roster.unassignedShift] = true;

			for ( int shift = 0; shift < shiftCount; ++shift ) {
				this.shiftAllowed[shift] = calendar.GetShiftType( shift ).IsActive;
			}

			PatternRequirement[] requirements = new PatternRequirement[schedule.Person.Constraints.VariableCount];

			for ( int i = 0; i < schedule.Person.Constraints.VariableCount; ++i ) {
				requirements[i] = schedule.Person.Constraints.GetVariable( i );
			}

			Array.Sort( requirements, new Comparison<PatternRequirement>( PatternRequirement.Compare ) );
			int moves;

			do {
				moves = 0;

				if ( this.useTimeLimit && DateTime.UtcNow > this.deadline || this.filter != null && ( this.filter.Active || this.filter.Matches() ) ) {
					break;
				}

				++this.iteration;
				moves = this.ImproveEmployee( roster, schedule, requirements );
				totalMoves += moves;

				if ( this.verbose ) {
					ConsoleWriter.WriteLine( "After SwapShiftsDepthOne (" + moves + " moves), roster.Penalty = " + roster.GetTotalPenalty() );
				}
			} while ( !this.cycleDetected && moves != 0 );

			if ( this.verbose ) {
				ConsoleWriter.WriteLine( "Swaps finished. Total moves tested=" + this.movesTested + ", totalImprovingMoves=" + totalMoves );
			}
		}

		/// <summary>
		/// Returns 1 when the schedule ends below the starting total, however many placements were
		/// accepted, and 0 otherwise. If an early-exit condition fires, it instead returns the
		/// count of placements accepted so far and leaves them applied.
		/// </summary>
		private int ImproveEmployee( Roster roster, EmployeeSchedule schedule, PatternRequirement[] requirements ) {
			int moves = 0;

			if ( this.skipZeroPenaltyShifts && Dbl.EQ( schedule.Cost, 0 ) ) {
				return 0;
			}

			int dayCount = roster.problem.DayCount;
			int[] savedDays = new int[dayCount];
			bool[] savedFlags = new bool[schedule.AssignedFlags.Length];
			double startPenalty = roster.GetTotalPenalty();
			double bestPenalty = startPenalty;
			int[] bestDays = new int[dayCount];
			bool[] bestFlags = new bool[schedule.AssignedFlags.Length];
			// savedDays and savedFlags hold the starting state, and bestDays and bestFlags the
			// best state seen; HasCombinationRules decides which array of each pair is used.
			this.SaveState( schedule, savedDays, savedFlags );

			for ( int pass = 0; pass < 1; ++pass ) {
				for ( int r = 0; r < requirements.Length; ++r ) {
					PatternRequirement requirement = requirements[r];

					// Only Minimize requirements other than ConditionalVar are used; FirstDay and
					// LastDay bound where a pattern may sit.
					if ( requirement.MatchMode == RosterConstraint.OptimizationSense.Minimize && requirement.Function != RosterConstraint.ConstraintKind.ConditionalVar ) {
						int firstDay = requirement.FirstDay;
						int lastDay = requirement.LastDay;

						for ( int p = 0; p < requirement.Patterns.Count; ++p ) {
							DayPattern dayPattern = requirement.Patterns[p];
							int length = dayPattern.DayCount;
							// Built once per pattern, so the random choices for On and AnyOf days
							// stay the same for every start day of that pattern.
							int[] shifts = this.BuildShiftPattern( dayPattern, roster, schedule );

							// The default start type slides the pattern over every start day from
							// firstDay such that it ends by lastDay.
							if ( dayPattern.StartType == default( DayPattern.StartDayType ) ) {
								for ( int day = firstDay; day + shifts.Length - 1 <= lastDay; ++day ) {
									moves += this.TryPattern( day, shifts, roster, schedule, p );

									if ( this.readyToSearch || this.cycleDetected || this.useTimeLimit && DateTime.UtcNow > this.deadline || this.filter != null && ( this.filter.Active || this.filter.Matches() ) ) {
										return moves;
									}
								}
							} else if ( dayPattern.StartType == DayPattern.StartDayType.DayIndex || dayPattern.StartType == DayPattern.StartDayType.Date ) {
								// A fixed start day is tried once, if the pattern ends by lastDay;
								// firstDay is not checked here.
								int day = dayPattern.StartValue;

								if ( day + shifts.Length - 1 <= lastDay ) {
									moves += this.TryPattern( day, shifts, roster, schedule, p );
								}

								if ( this.readyToSearch || this.cycleDetected || this.useTimeLimit && DateTime.UtcNow > this.deadline || this.filter != null && ( this.filter.Active || this.filter.Matches() ) ) {
									return moves;
								}
							} else if ( dayPattern.StartType == DayPattern.StartDayType.Weekday ) {
								// Weekday starts step by 7 from StartValue and skip those before
								// firstDay. For example, StartValue 2, firstDay 10, lastDay 27 and
								// length 2 try days 16 and 23.
								for ( int day = dayPattern.StartValue; day + length - 1 <= lastDay; day += 7 ) {
									if ( day >= firstDay ) {
										moves += this.TryPattern( day, shifts, roster, schedule, p );

										if ( this.readyToSearch || this.cycleDetected || this.useTimeLimit && DateTime.UtcNow > this.deadline || this.filter != null && ( this.filter.Active || this.filter.Matches() ) ) {
											return moves;
										}
									}
								}
							} else {
								ConsoleWriter.WriteLine( "Warning: Unknown StartDayType: " + dayPattern.StartType );
							}
						}
					}
				}

				// After the single pass, the state is recorded as best if it beats the start, then
				// reset to the start. The best is reapplied below only if it is lower than the
				// start.
				if ( Dbl.LT( roster.GetTotalPenalty(), bestPenalty ) ) {
					bestPenalty = roster.GetTotalPenalty();
					this.SaveState( schedule, bestDays, bestFlags );
				}

				this.RestoreState( schedule, savedDays, savedFlags );
			}

			if ( Dbl.LT( bestPenalty, startPenalty ) ) {
				this.RestoreState( schedule, bestDays, bestFlags );
				return 1;
			}

			return 0;
		}

		/// <summary>
		/// Without combination rules, copies one shift per day. With them, clears the target and
		/// then copies the day-by-shift flag grid, at offset day × shiftCount + shift.
		/// </summary>
		private void SaveState( EmployeeSchedule schedule, int[] days, bool[] flags ) {
			Roster roster = schedule.Context;
			int dayCount = roster.problem.DayCount;

			if ( !schedule.Person.HasCombinationRules ) {
				for ( int day = 0; day < dayCount; ++day ) {
					days[day] = schedule.Assignments[day];
				}

				return;
			}

			for ( int i = 0; i < flags.Length; ++i ) {
				flags[i] = false;
			}

			int shiftCount = roster.problem.ShiftTypeCount();

			for ( int day = 0; day < dayCount; ++day ) {
				int offset = day * shiftCount;

				for ( int shift = 0; shift < shiftCount; ++shift ) {
					if ( schedule.AssignedFlags[offset + shift] ) {
						flags[offset + shift] = true;
					}
				}
			}
		}

		/// <summary>
		/// Replaces the schedule's current state with a saved one: it releases all current
		/// assignments and applies the saved ones, updating rulePenalty through ComputeDelta at
		/// each step, then rescores the whole schedule.
		/// </summary>
		private void RestoreState( EmployeeSchedule schedule, int[] days, bool[] flags ) {
			Roster roster = schedule.Context;
			int dayCount = roster.problem.DayCount;

			if ( !schedule.Person.HasCombinationRules ) {
				int[] current = new int[dayCount];

				for ( int day = 0; day < dayCount; ++day ) {
					current[day] = schedule.Assignments[day];
				}

				roster.ReleaseAssignments( schedule, 0, current );
				roster.rulePenalty += roster.ComputeDelta( current, 0, schedule, true );
				roster.ApplyAssignments( schedule, days, 0 );
				roster.rulePenalty += roster.ComputeDelta( days, 0, schedule, true );
				schedule.RescoreAll();
				return;
			}

			int shiftCount = roster.problem.ShiftTypeCount();
			int[] single = new int[1];

			// With combination rules a day may hold several shifts, so each flagged shift is
			// released, and later applied, one at a time.
			for ( int day = 0; day < dayCount; ++day ) {
				int offset = day * shiftCount;

				for ( int shift = 0; shift < shiftCount; ++shift ) {
					if ( schedule.AssignedFlags[offset + shift] ) {
						single[0] = shift;
						roster.ReleaseAssignments( schedule, day, single );
						roster.rulePenalty += roster.ComputeDelta( single, day, schedule, true );
					}
				}
			}

			for ( int day = 0; day < dayCount; ++day ) {
				int offset = day * shiftCount;

				for ( int shift = 0; shift < shiftCount; ++shift ) {
					if ( flags[offset + shift] ) {
						single[0] = shift;
						roster.ApplyAssignments( schedule, single, day );
						roster.rulePenalty += roster.ComputeDelta( single, day, schedule, true );
					}
				}
			}

			schedule.RescoreAll();
		}

		/// <summary>
		/// Overwrites the days from start with pattern and keeps it only if the roster total falls
		/// strictly. Returns 1 if kept; otherwise returns 0 with the schedule, cost and totals put
		/// back.
		/// </summary>
		private int TryPattern( int start, int[] pattern, Roster roster, EmployeeSchedule schedule, int patternIndex ) {
			int length = pattern.Length;

			if ( this.feasibilityChecker.employeeHasLockedDays[schedule.Person.EmployeeIndex] ) {
				for ( int i = 0; i < length; ++i ) {
					if ( schedule.Person.FixedDays[start + i] ) {
						return 0;
					}
				}
			}

			// Person.CanWorkDays decides whether this person may take the pattern at all.
			if ( !schedule.Person.CanWorkDays( pattern ) ) {
				return 0;
			}

			double startPenalty = roster.GetTotalPenalty();
			double startCost = schedule.Cost;
			double startTotal = roster.totalPenalty;
			bool recent = false;
			int[] current = new int[length];

			for ( int i = 0; i < current.Length; ++i ) {
				current[i] = schedule.Assignments[start + i];

				// Days holding an inactive shift type are never overwritten.
				if ( !this.shiftAllowed[current[i]] ) {
					return 0;
				}

				// The recency window here is one iteration: a day stamped in pass 1 is no longer
				// recent in pass 3, since 3 - 1 = 2.
				if ( this.iteration - this.dayLastChanged[start + i] <= 1 ) {
					recent = true;
				}
			}

			// Skipped unless some day in the range, or the employee itself, changed in this pass
			// or the previous one.
			if ( !recent && this.iteration - this.employeeLastChanged[schedule.Order] > 1 ) {
				return 0;
			}

			roster.ReleaseAssignments( schedule, start, current );

			// When the person has combination rules and CanAssignAll accepts the pattern here, the
			// current shifts go straight back and nothing is scored.
			if ( schedule.Person.HasCombinationRules && schedule.CanAssignAll( start, pattern ) ) {
				roster.ApplyAssignments( schedule, current, start );
				return 0;
			}

			roster.rulePenalty += roster.ComputeDelta( current, start, schedule, true );
			// Snapshot with the current shifts released; a rejection returns to it before
			// reapplying them.
			double releasedCost = schedule.Cost;
			double releasedTotal = roster.totalPenalty;
			roster.ApplyAssignments( schedule, pattern, start );
			double delta = roster.ComputeDelta( pattern, start, schedule, false );
			roster.rulePenalty += delta;
			schedule.ApplyWithBudget( startPenalty, start, start + length - 1, false );
			++this.movesTested;
			++this.localSearch.EvaluationCount;

			if ( Dbl.LT( roster.GetTotalPenalty(), startPenalty ) ) {
				schedule.ApplyScore( start, start + length - 1, true );
				// The accepted placement is scored again with the final flag set, and this
				// ComputeDelta result is not added to rulePenalty. Only days whose shift actually
				// changed get the iteration stamp.
				roster.ComputeDelta( pattern, start, schedule, true );
				this.employeeLastChanged[schedule.Order] = this.iteration;

				for ( int i = 0; i < current.Length; ++i ) {
					if ( current[i] != pattern[i] ) {
						this.dayLastChanged[start + i] = this.iteration;
					}
				}

				this.lastEmployee = schedule.Order;
				this.lastLength = length;
				this.lastStartDay = start;
				this.lastPattern = patternIndex;
				return 1;
			}

			// A rejection unwinds in reverse: release the pattern, restore the released snapshot,
			// then remove delta.
			roster.ReleaseAssignments( schedule, start, pattern );
			schedule.Cost = releasedCost;
			roster.totalPenalty = releasedTotal;
			roster.rulePenalty -= delta;

			// Rejecting the same start, employee, pattern index and length as the last accepted
			// placement marks a cycle; patternIndex is the position within its requirement's
			// pattern list.
			if ( this.lastStartDay == start && this.lastEmployee == schedule.Order && this.lastPattern == patternIndex && this.lastLength == length ) {
				this.cycleDetected = true;
			}

			// The current shifts go back, and cost and total penalty return to their values from
			// before the release.
			roster.ApplyAssignments( schedule, current, start );
			schedule.Cost = startCost;
			roster.totalPenalty = startTotal;
			roster.rulePenalty += roster.ComputeDelta( current, start, schedule, true );
			return 0;
		}

		/// <summary>
		/// Maps each day state to a shift index. Every state other than On, Single and AnyOf,
		/// including unknown ones, becomes the unassigned shift.
		/// </summary>
		private int[] BuildShiftPattern( DayPattern dayPattern, Roster roster, EmployeeSchedule schedule ) {
			int[] shifts = new int[dayPattern.DayCount];
			int onShift = -1;

			for ( int i = 0; i < dayPattern.DayCount; ++i ) {
				int shift;
				DayPattern.DayState state = dayPattern.Days[i];

				if ( state == DayPattern.DayState.Off ) {
					shift = roster.unassignedShift;
				} else if ( state == DayPattern.DayState.On ) {
					// All On days in one pattern share a single shift, drawn once from the active
					// shift types the person can work; if there are none, those days stay
					// unassigned.
					if ( onShift < 0 ) {
						List<int> candidates = new List<int>( roster.problem.ShiftTypeCount() );

						// The bound covers exactly the shift-type indices 0 to shiftCount - 1,
						// leaving out the extra slot.
						for ( int s = 0; s < this.shiftAllowed.Length - 1; ++s ) {
							if ( this.shiftAllowed[s] && schedule.Person.CanWorkDay( s ) ) {
								candidates.Add( s );
							}
						}

						if ( candidates.Count > 0 ) {
							onShift = candidates[this.localSearch.random.Next( candidates.Count )];
						} else {
							onShift = roster.unassignedShift;
						}
					}

					shift = onShift;
				} else if ( state == DayPattern.DayState.Either ) {
					shift = roster.unassignedShift;
				} else if ( state == DayPattern.DayState.Single ) {
					// A named shift is kept only if it is active and the person can work it;
					// otherwise the day is unassigned.
					shift = dayPattern.Singles[i].Index;

					if ( !this.shiftAllowed[shift] || !schedule.Person.CanWorkDay( shift ) ) {
						shift = roster.unassignedShift;
					}
				} else if ( state == DayPattern.DayState.NotSingle ) {
					shift = roster.unassignedShift;
				} else if ( state == DayPattern.DayState.AnyOf ) {
					// AnyOf draws a fresh random member for each day from the group's active shift
					// types that the person can work.
					ShiftGroup group = dayPattern.Groups[i];
					List<int> candidates = new List<int>( group.ShiftTypes.Length );

					for ( int g = 0; g < group.ShiftTypes.Length; ++g ) {
						ShiftType member = group.ShiftTypes[g];

						if ( member.IsActive && schedule.Person.CanWorkDay( member.Index ) ) {
							candidates.Add( member.Index );
						}
					}

					if ( candidates.Count > 0 ) {
						shift = candidates[this.localSearch.random.Next( candidates.Count )];
					} else {
						shift = roster.unassignedShift;
					}
				} else if ( state == DayPattern.DayState.NoneOf ) {
					shift = roster.unassignedShift;
				} else {
					ConsoleWriter.WriteLine( "Unknown DType @ HA.GetShiftPattern" );
					shift = roster.unassignedShift;
				}

				shifts[i] = shift;
			}

			return shifts;
		}

		private IFilter filter;

		private LocalSearch localSearch;

		private SwapFeasibilityChecker feasibilityChecker;

		private long movesTested;

		internal bool skipZeroPenaltyShifts;

		internal bool useTimeLimit;

		private bool cycleDetected;

		private DateTime deadline;

		private int iteration;

		/// <summary>
		/// Iteration of the last accepted placement per employee, indexed by schedule.Order.
		/// </summary>
		private int[] employeeLastChanged;

		/// <summary>
		/// Iteration at which each day last changed, for any employee.
		/// </summary>
		private int[] dayLastChanged;

		private int lastEmployee;

		private int lastPattern;

		private int lastStartDay;

		private int lastLength;

		private bool[] shiftAllowed;

		/// <summary>
		/// Cleared at the start of each run; when true, ImproveEmployee returns after the current
		/// placement.
		/// </summary>
		internal bool readyToSearch = true;

		internal bool verbose = true;

		/// <summary>
		/// Seconds from the start of a run; used only when useTimeLimit is set.
		/// </summary>
		internal double timeLimitSeconds = 10;
	}
}
