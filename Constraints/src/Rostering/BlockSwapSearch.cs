/*
 * Improves a roster by swapping two equal-length blocks of days inside one employee's schedule,
 * and keeps a swap only when the roster's total penalty falls. A run first sizes its per-run
 * state. It then repeats passes over block sizes 1 to maxBlockSize and calls SwapBlocks for each
 * schedule. SwapBlocks releases, applies and scores assignments through the Roster and
 * EmployeeSchedule, and rolls back each rejected swap. Iteration stamps per day and per employee
 * limit which block pairs are tried, and the last accepted move is kept so a repeat can be
 * detected as a cycle.
 */
using Rostering2;

using System;

using ELTERO.NRP.Core;

namespace Rostering {
	internal class BlockSwapSearch {
		/// <summary>
		/// Field initializers run before this body, so blockEnabled gets maxBlockSize entries (2 by
		/// default), all enabled; a run later resizes it to the clamped maxBlockSize.
		/// </summary>
		internal BlockSwapSearch( LocalSearch localSearch, SwapFeasibilityChecker feasibilityChecker, IFilter filter ) {
			this.localSearch = localSearch;
			this.feasibilityChecker = feasibilityChecker;
			this.filter = filter;
			this.blockEnabled = new bool[this.maxBlockSize];

			for ( int i = 0; i < this.blockEnabled.Length; ++i ) {
				this.blockEnabled[i] = true;
			}
		}

		/// <summary>
		/// Searches every schedule in the roster. Before each block size it calls
		/// LocalSearch.Recalculate, and iteration advances once per block size whether that size is
		/// enabled or not.
		/// </summary>
		internal void RunBlockSearch( Roster roster, string caption, bool print ) {
			if ( this.useTimeLimit ) {
				this.deadline = DateTime.UtcNow.AddSeconds( this.timeLimitSeconds );
			}

			Calendar calendar = roster.problem;

			// The field itself is lowered, so the clamp also holds for later runs.
			if ( this.maxBlockSize > calendar.DayCount ) {
				this.maxBlockSize = calendar.DayCount;
			}

			int totalMoves = 0;
			int idleSizes = 0;
			bool keepGoing = true;
			this.movesTested = 0;
			this.searchAborted = false;
			this.cycleDetected = false;
			this.iteration = 0;
			// Stamps start at 0 and iteration is 1 at the first size, so every day and employee
			// counts as recently changed at first: 1 - 0 = 1 is within maxBlockSize.
			this.employeeLastChanged = new int[roster.employees.Length];
			this.dayLastChanged = new int[calendar.DayCount];
			this.lastEmployee = -1;
			this.lastSecondDay = -1;
			this.lastFirstDay = -1;
			this.lastBlockSize = -1;
			this.blockImprovements = new int[this.maxBlockSize];
			int shiftCount = calendar.ShiftTypeCount();
			// Indexed by shift type, with one extra slot. Only active shift types and the
			// unassigned shift may be moved by a swap.
			this.shiftAllowed = new bool[shiftCount + 1];
			this.shiftAllowed[roster.unassignedShift] = true;

			for ( int shift = 0; shift < shiftCount; ++shift ) {
				this.shiftAllowed[shift] = calendar.GetShiftType( shift ).IsActive;
			}

			// Resizes blockEnabled to maxBlockSize, keeping existing flags and enabling any new
			// sizes; index i stands for block size i + 1.
			if ( this.maxBlockSize > this.blockEnabled.Length ) {
				bool[] enabled = new bool[this.maxBlockSize];

				for ( int i = 0; i < this.blockEnabled.Length; ++i ) {
					enabled[i] = this.blockEnabled[i];
				}

				for ( int i = this.blockEnabled.Length; i < this.maxBlockSize; ++i ) {
					enabled[i] = true;
				}

				this.blockEnabled = enabled;
			} else if ( this.blockEnabled.Length > this.maxBlockSize ) {
				bool[] enabled = new bool[this.maxBlockSize];

				for ( int i = 0; i < enabled.Length; ++i ) {
					enabled[i] = this.blockEnabled[i];
				}

				this.blockEnabled = enabled;
			}

			int enabledCount = 0;

			for ( int i = 0; i < this.blockEnabled.Length; ++i ) {
				if ( this.blockEnabled[i] ) {
					++enabledCount;
				}
			}

			while ( enabledCount > 0 & keepGoing ) {
				// Here moves counts improving swaps since the start of this pass, summed over all
				// block sizes tried so far in it.
				int moves = 0;

				// Checked once per pass; inside a pass, SwapBlocks checks the same conditions
				// after each first block.
				if ( this.useTimeLimit && DateTime.UtcNow > this.deadline || this.filter != null && ( this.filter.Active || this.filter.Matches() ) ) {
					break;
				}

				for ( int blockSize = 1; blockSize <= this.maxBlockSize; ++blockSize ) {
					this.localSearch.Recalculate( caption, roster, print, -1, false );
					++this.iteration;

					if ( this.blockEnabled[blockSize - 1] ) {
						for ( int e = 0; e < roster.employees.Length; ++e ) {
							moves += this.SwapBlocks( roster, roster.employees[e], blockSize );
						}

						totalMoves += moves;

						if ( this.verbose ) {
							ConsoleWriter.WriteLine( "After SwapShiftsDepthOne (blockSize=" + blockSize + ") (" + moves + " moves), roster.Penalty = " + roster.GetTotalPenalty() );
						}

						// idleSizes counts consecutive enabled sizes that found nothing and
						// carries over between passes. With sizes 1 and 2 enabled, two such sizes
						// in a row end the search.
						if ( moves == 0 ) {
							++idleSizes;
						} else {
							idleSizes = 0;
						}

						if ( this.cycleDetected || idleSizes == enabledCount ) {
							keepGoing = false;
							break;
						}
					}
				}

				if ( this.verbose ) {
					ConsoleWriter.WriteLine( "Total moves tested=" + this.movesTested + ", totalImprovingMoves=" + totalMoves );
				}
			}

			if ( this.verbose ) {
				ConsoleWriter.WriteLine( "Hrz1Emp1Swp finished. Total moves tested=" + this.movesTested + ", totalImprovingMoves=" + totalMoves );
			}
		}

		/// <summary>
		/// Same loop as RunBlockSearch but for a single schedule. No Recalculate runs before each
		/// size, and moves is the count for the current size only.
		/// </summary>
		internal void RunBlockSearchOnAssignment( EmployeeSchedule schedule ) {
			Roster roster = schedule.Context;
			int dayCount = roster.problem.DayCount;

			if ( this.useTimeLimit ) {
				this.deadline = DateTime.UtcNow.AddSeconds( this.timeLimitSeconds );
			}

			if ( this.maxBlockSize > dayCount ) {
				this.maxBlockSize = dayCount;
			}

			int totalMoves = 0;
			int idleSizes = 0;
			bool keepGoing = true;
			this.movesTested = 0;
			this.searchAborted = false;
			this.cycleDetected = false;
			this.iteration = 0;
			this.employeeLastChanged = new int[roster.employees.Length];
			this.dayLastChanged = new int[dayCount];
			this.lastEmployee = -1;
			this.lastSecondDay = -1;
			this.lastFirstDay = -1;
			this.lastBlockSize = -1;
			this.blockImprovements = new int[this.maxBlockSize];
			Calendar calendar = roster.problem;
			int shiftCount = calendar.ShiftTypeCount();
			this.shiftAllowed = new bool[shiftCount + 1];
			this.shiftAllowed[roster.unassignedShift] = true;

			for ( int shift = 0; shift < shiftCount; ++shift ) {
				this.shiftAllowed[shift] = calendar.GetShiftType( shift ).IsActive;
			}

			if ( this.maxBlockSize > this.blockEnabled.Length ) {
				bool[] enabled = new bool[this.maxBlockSize];

				for ( int i = 0; i < this.blockEnabled.Length; ++i ) {
					enabled[i] = this.blockEnabled[i];
				}

				for ( int i = this.blockEnabled.Length; i < this.maxBlockSize; ++i ) {
					enabled[i] = true;
				}

				this.blockEnabled = enabled;
			}

			if ( this.blockEnabled.Length > this.maxBlockSize ) {
				bool[] enabled = new bool[this.maxBlockSize];

				for ( int i = 0; i < enabled.Length; ++i ) {
					enabled[i] = this.blockEnabled[i];
				}

				this.blockEnabled = enabled;
			}

			int enabledCount = 0;

			for ( int i = 0; i < this.blockEnabled.Length; ++i ) {
				if ( this.blockEnabled[i] ) {
					++enabledCount;
				}
			}

			while ( enabledCount > 0 & keepGoing ) {
				int moves = 0;

				if ( this.useTimeLimit && DateTime.UtcNow > this.deadline || this.filter != null && ( this.filter.Active || this.filter.Matches() ) ) {
					break;
				}

				for ( int blockSize = 1; blockSize <= this.maxBlockSize; ++blockSize ) {
					++this.iteration;

					if ( this.blockEnabled[blockSize - 1] ) {
						moves = this.SwapBlocks( roster, schedule, blockSize );
						totalMoves += moves;

						if ( this.verbose ) {
							ConsoleWriter.WriteLine( "After SwapShiftsDepthOne (blockSize=" + blockSize + ") (" + moves + " moves), roster.Penalty = " + roster.GetTotalPenalty() );
						}

						if ( moves == 0 ) {
							++idleSizes;
						} else {
							idleSizes = 0;
						}

						if ( this.cycleDetected || idleSizes == enabledCount ) {
							keepGoing = false;
							break;
						}
					}
				}

				if ( this.verbose ) {
					ConsoleWriter.WriteLine( "Total moves tested=" + this.movesTested + ", totalImprovingMoves=" + totalMoves );
				}
			}

			if ( this.verbose ) {
				ConsoleWriter.WriteLine( "Swaps finished. Total moves tested=" + this.movesTested + ", totalImprovingMoves=" + totalMoves );
			}
		}

		/// <summary>
		/// Returns how many first-block positions ended with an accepted swap. At most one swap is
		/// accepted per first position, because the inner loop stops at the first improvement.
		/// </summary>
		private int SwapBlocks( Roster roster, EmployeeSchedule schedule, int blockSize ) {
			int dayCount = roster.problem.DayCount;
			// The second block must start within 42 days of the first. For example, first 0, size
			// 2 and 100 days give second starts 2 to 40.
			int window = 42;
			int improvements = 0;

			if ( this.skipZeroPenaltyShifts && Dbl.EQ( schedule.Cost, 0 ) ) {
				return 0;
			}

			// Leaves room for two non-overlapping blocks. For example, 28 days and size 2 give
			// first 0 to 24, and the earliest second block for 24 covers days 26 and 27.
			for ( int first = 0; first < dayCount - blockSize + 1 - blockSize; ++first ) {
				// Lets LocalSearch run its periodic full recalculation, without forcing one.
				this.localSearch.AdaptStep( roster, false );

				if ( this.verbose ) {
					ConsoleWriter.WriteLine( "H/1E/1S: Swap..D1: BlockSize=" + blockSize + " E1=" + schedule.Person.Name + " Day=" + first + " Evals=" + this.movesTested + " Pen=" + roster.GetTotalPenalty() );
				}

				if ( this.feasibilityChecker.employeeHasLockedDays[schedule.Person.EmployeeIndex] && this.HasFixedDay( schedule, first, blockSize ) ) {
					continue;
				}

				bool improved = false;
				// This is the total before anything is released, and a swap is kept only if the
				// total ends strictly below it; cost and totalPenalty are restored when no swap is
				// kept.
				double penalty = roster.GetTotalPenalty();
				int[] firstBlock = new int[blockSize];
				double cost = schedule.Cost;
				double totalPenalty = roster.totalPenalty;
				bool firstRecent = false;
				bool blocked = false;

				for ( int i = 0; i < firstBlock.Length; ++i ) {
					firstBlock[i] = schedule.Assignments[first + i];

					// A block holding an inactive shift type is never moved.
					if ( !this.shiftAllowed[firstBlock[i]] ) {
						blocked = true;
						break;
					}

					// A day counts as recent if it was stamped within the last maxBlockSize
					// iterations.
					if ( this.iteration - this.dayLastChanged[first + i] <= this.maxBlockSize ) {
						firstRecent = true;
					}
				}

				if ( blocked ) {
					continue;
				}

				// The first block stays released while every second position is tried, so each
				// trial only has to release the second block.
				roster.ReleaseAssignments( schedule, first, firstBlock );
				roster.rulePenalty += roster.ComputeDelta( firstBlock, first, schedule, true );
				int end = first + window;

				if ( end > dayCount ) {
					end = dayCount;
				}

				end = end - blockSize + 1;

				for ( int second = first + blockSize; second < end; ++second ) {
					if ( this.feasibilityChecker.employeeHasLockedDays[schedule.Person.EmployeeIndex] && this.HasFixedDay( schedule, second, blockSize ) ) {
						continue;
					}

					int[] secondBlock = new int[blockSize];
					bool secondRecent = false;
					bool secondBlocked = false;

					for ( int i = 0; i < secondBlock.Length; ++i ) {
						secondBlock[i] = schedule.Assignments[second + i];

						if ( !this.shiftAllowed[secondBlock[i]] ) {
							secondBlocked = true;
							break;
						}

						if ( this.iteration - this.dayLastChanged[second + i] <= this.maxBlockSize ) {
							secondRecent = true;
						}
					}

					if ( secondBlocked ) {
						continue;
					}

					// A pair is tried only near recent change, on either block or for this
					// employee, and only if both the first and the last shifts of the two blocks
					// differ.
					if ( firstRecent || secondRecent || this.iteration - this.employeeLastChanged[schedule.Order] <= this.maxBlockSize ) {
						if ( firstBlock[0] != secondBlock[0] && firstBlock[blockSize - 1] != secondBlock[blockSize - 1] ) {
							// For a person with combination rules, the pair is skipped when
							// CanAssignAll accepts the second block at the first position.
							if ( !schedule.Person.HasCombinationRules || !schedule.CanAssignAll( first, secondBlock ) ) {
								roster.ReleaseAssignments( schedule, second, secondBlock );

								// Likewise when CanAssignAll accepts the first block at the second
								// position: the released second block is put back and nothing is
								// scored.
								if ( schedule.Person.HasCombinationRules && schedule.CanAssignAll( second, firstBlock ) ) {
									roster.ApplyAssignments( schedule, secondBlock, second );
								} else {
									roster.rulePenalty += roster.ComputeDelta( secondBlock, second, schedule, true );
									// Snapshot with both blocks released. A rejected swap returns
									// cost and total penalty to it before the second block is put
									// back.
									double releasedCost = schedule.Cost;
									double releasedTotal = roster.totalPenalty;
									roster.ApplyAssignments( schedule, firstBlock, second );
									roster.ApplyAssignments( schedule, secondBlock, first );
									// Scores the whole span from the start of the first block to
									// the end of the second, so the days in between are covered.
									// For example, first 3, second 7 and size 2 give 6 days, 3 to
									// 8.
									int[] span = new int[second + blockSize - first];

									for ( int i = 0; i < span.Length; ++i ) {
										span[i] = schedule.Assignments[first + i];
									}

									double delta = roster.ComputeDelta( span, first, schedule, false );
									roster.rulePenalty += delta;
									schedule.ApplyWithBudget( penalty, first, second + blockSize - 1, false );
									++this.movesTested;
									++this.localSearch.EvaluationCount;

									if ( Dbl.LT( roster.GetTotalPenalty(), penalty ) ) {
										improved = true;
										++this.blockImprovements[blockSize - 1];
										// On acceptance the span is scored again with the final
										// flag set, and this ComputeDelta result is not added.
										// Only days whose shift actually changed get the iteration
										// stamp.
										schedule.ApplyScore( first, second + blockSize - 1, true );
										roster.ComputeDelta( span, first, schedule, true );

										for ( int i = 0; i < firstBlock.Length; ++i ) {
											if ( firstBlock[i] != secondBlock[i] ) {
												this.dayLastChanged[first + i] = this.iteration;
												this.dayLastChanged[second + i] = this.iteration;
											}
										}

										// The accepted move is remembered, so a later rejection of
										// the same employee, days and size marks a cycle.
										this.employeeLastChanged[schedule.Order] = this.iteration;
										this.lastEmployee = schedule.Order;
										this.lastBlockSize = blockSize;
										this.lastFirstDay = first;
										this.lastSecondDay = second;
										// Leaves the blocks swapped; after the loop, improved is
										// true, so the restore is skipped.
										break;
									}

									improved = false;
									// Undoes the trial in reverse: release both swapped blocks,
									// restore the snapshot, remove delta, then put the second
									// block back on its own days.
									roster.ReleaseAssignments( schedule, first, secondBlock );
									roster.ReleaseAssignments( schedule, second, firstBlock );
									schedule.Cost = releasedCost;
									roster.totalPenalty = releasedTotal;
									roster.rulePenalty -= delta;
									roster.ApplyAssignments( schedule, secondBlock, second );
									roster.rulePenalty += roster.ComputeDelta( secondBlock, second, schedule, true );

									// Rejecting the very move accepted last stops the run.
									if ( this.lastFirstDay == first && this.lastSecondDay == second && this.lastEmployee == schedule.Order && this.lastBlockSize == blockSize ) {
										this.cycleDetected = true;
										break;
									}
								}
							}
						}
					}
				}

				if ( improved ) {
					++improvements;
				} else {
					// No swap was kept, so the first block returns to its days, and cost and total
					// penalty go back to their values from before the release.
					roster.ApplyAssignments( schedule, firstBlock, first );
					schedule.Cost = cost;
					roster.totalPenalty = totalPenalty;
					roster.rulePenalty += roster.ComputeDelta( firstBlock, first, schedule, true );
				}

				// Stops between first positions and returns the improvements made so far, which
				// stay applied.
				if ( this.searchAborted || this.cycleDetected || ( this.useTimeLimit && DateTime.UtcNow > this.deadline || this.filter != null && ( this.filter.Active || this.filter.Matches() ) ) ) {
					return improvements;
				}
			}

			return improvements;
		}

		/// <summary>
		/// True when any of the length days from start is a fixed day for the person; callers ask
		/// only when the employee has locked days.
		/// </summary>
		private bool HasFixedDay( EmployeeSchedule schedule, int start, int length ) {
			for ( int i = 0; i < length; ++i ) {
				if ( schedule.Person.FixedDays[start + i] ) {
					return true;
				}
			}

			return false;
		}

		private IFilter filter;

		private LocalSearch localSearch;

		private SwapFeasibilityChecker feasibilityChecker;

		/// <summary>
		/// Trial swaps scored in the current run; each one is also added to
		/// LocalSearch.EvaluationCount.
		/// </summary>
		private long movesTested;

		internal bool skipZeroPenaltyShifts;

		internal bool useTimeLimit;

		/// <summary>
		/// One flag per block size, where index 0 is size 1. Disabled sizes are skipped and do not
		/// count toward the idle limit.
		/// </summary>
		internal bool[] blockEnabled;

		/// <summary>
		/// Accepted swaps per block size in the latest run, with the same indexing.
		/// </summary>
		internal int[] blockImprovements;

		private bool cycleDetected;

		private DateTime deadline;

		private int iteration;

		/// <summary>
		/// Iteration of the last accepted swap per employee, indexed by schedule.Order.
		/// </summary>
		private int[] employeeLastChanged;

		/// <summary>
		/// Iteration at which each day last changed, for any employee.
		/// </summary>
		private int[] dayLastChanged;

		private int lastEmployee;

		private int lastSecondDay;

		private int lastFirstDay;

		private int lastBlockSize;

		private bool[] shiftAllowed;

		/// <summary>
		/// Cleared at the start of each run; when true, SwapBlocks returns after the current first
		/// position.
		/// </summary>
		internal bool searchAborted = true;

		internal bool verbose = true;

		internal int maxBlockSize = 2;

		/// <summary>
		/// Seconds from the start of a run; used only when useTimeLimit is set.
		/// </summary>
		internal double timeLimitSeconds = 10;
	}
}
