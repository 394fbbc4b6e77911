/*
 * Scores resource limit rules over day windows for one employee schedule. The constructor groups
 * the model's bound ResourceLimit rules into windows keyed by day range, resource, filter mode and
 * shift group, so rules that share a key also share one running total. PenaltyUpTo updates those
 * totals incrementally for a changed day range and caches per-day values, totals and pending
 * penalties in the schedule's CoverageState. CollectViolations recounts everything from scratch,
 * counts hard violations, can write XML violation records, and then calls Penalty to refill the
 * cache.
 */
using System;
using System.Text;
using System.Linq.Expressions;
using ELTERO.NRP.Core;
using Constraints;
using Rostering;

namespace Rostering2
{
	class CoverageConstraint : ConstraintBase
	{
		/// <summary>
		/// One row per window and one column per calendar day. A cell is true where the day lies in
		/// the window's inclusive range.
		/// </summary>
		internal bool[,] InWindow;
		/// <summary>
		/// Distinct windows in creation order. Each window's ColumnIndex equals its position here,
		/// and the CoverageState arrays use the same indexing.
		/// </summary>
		internal CoverageWindow[] Windows;
		/// <summary>
		/// Set when any bound rule is ConditionalVar. When it is false, PenaltyUpTo skips
		/// refreshing variable flags for windows outside the changed range.
		/// </summary>
		bool hasVariables;
		ScheduleModel model;

		internal override string DisplayName()
		{
			return "Workload";
		}

		internal override string Name()
		{
			return "Workload";
		}

		internal override string Category()
		{
			return "Workload";
		}

		internal CoverageConstraint(
			ScheduleModel target)
		{
			model = target;
			int numOfDays = target.Calendar.DayCount;

			Windows = new CoverageWindow[0];
			hasVariables = false;

            // Walks the bound variables in index order, and that index becomes each term's
            // Position.
            for (int i = 0; i < target.BoundVariableCount; ++i)
            {
                ResourceLimit con = target.GetBoundVariable(i);

                // Only ConditionalVar rules get a real row index, from FindVariableIndex; all
                // other rules keep 0.
                int varSqIndex = 0;
				if (con.Kind == RosterConstraint.ConstraintKind.ConditionalVar)
				{
					varSqIndex = target.FindVariableIndex(con.VariableId);
					hasVariables = true;
				}

                // Rules with the same key reuse one window. A new window gets the current
                // Windows.Length as its ColumnIndex, which is exactly its slot after AddWindow.
                CoverageWindow cinf = this.FindWindow(con.FromDay,
					con.ToDay, con.IsRelaxed(), con.ResourceId, con.FilterMode);

                if (cinf == null)
                {
                    cinf = new CoverageWindow(
                        con.FromDay,
                        con.ToDay, con.IsRelaxed(), con.ResourceId, con.FilterMode, Windows.Length);
                    this.AddWindow(cinf);
                }

                cinf.AddTerm(con, i, varSqIndex, cinf.ColumnIndex);
            }

			// Example: a window for days 2-4 in a 7-day calendar gives the row false, false, true,
			// true, true, false, false.
			int n = Windows.Length;
			InWindow = new bool[n, numOfDays];
			for (int r = 0; r < n; ++r)
			{
				CoverageWindow ctInfo = Windows[r];
				for (int c = 0; c < numOfDays; ++c)
				{
					if (c >= ctInfo.StartDay && c <= ctInfo.EndDay)
					{
						InWindow[r, c] = true;
					}
					else
					{
						InWindow[r, c] = false;
					}
				}
			}
        }

		/// <summary>
		/// Copies the whole array on each append. In the code shown, it is called only from the
		/// constructor.
		/// </summary>
		void AddWindow(CoverageWindow window)
		{
			Array.Resize<CoverageWindow>(ref Windows, Windows.Length + 1);
			Windows[Windows.Length - 1] = window;
		}

		/// <summary>
		/// Linear search for a window with the same days, resource and mode. AllShifts windows
		/// match regardless of group, while ShiftFiltered windows also need a non-null group with
		/// the same Index; a null group in filtered mode therefore matches nothing.
		/// </summary>
		CoverageWindow FindWindow(int startDay, int endDay, ShiftGroup group, int resourceId, ResourceLimit.ShiftFilterMode mode)
		{
			for (int i = 0; i < Windows.Length; ++i)
			{
				CoverageWindow ctInfo = Windows[i];
				if (ctInfo.StartDay == startDay
					&& ctInfo.EndDay == endDay
					&& ctInfo.ResourceId == resourceId
					&& ctInfo.Mode == mode)
				{
					if (mode == ResourceLimit.ShiftFilterMode.AllShifts)
					{
						return ctInfo;
					}
					else if (mode == ResourceLimit.ShiftFilterMode.ShiftFiltered
						&& group != null
						&& group.Index == ctInfo.ShiftGroup.Index)
					{
						return ctInfo;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the hard-violation count stored by the most recent CollectViolations call on
		/// this schedule's state.
		/// </summary>
		internal override int ViolationCount(EmployeeSchedule parameter)
		{
			return parameter.PatternCosts.ViolationCount;
		}

		/// <summary>
		/// Builds an HTML table with one row per rule term. It reads the cached WindowTotals
		/// instead of recounting, so it shows the totals from the last scoring run that wrote the
		/// cache.
		/// </summary>
		internal override string RenderHtml(EmployeeSchedule parameter)
		{
			if (model.BoundVariableCount == 0)
			{
				return "";
			}

			CoverageState permObj = parameter.PatternCosts;
			StringBuilder sb = new StringBuilder();
			sb.Append("<table cellpadding=\"2\" cellspacing=\"0\" class=\"cnstTbl\" border=\"0\"" + ">");
			sb.Append("<tr class=\"cnstHdr\">");
			sb.Append("<td style=\"border-width: 1px; border-style: solid; border-color: #E0E0E0; text-align:center\">Satisfied</td>");
			sb.Append("<td style=\"border-width: 1px; border-style: solid; border-color: #E0E0E0; text-align:center\">Workload</td>");
			sb.Append("<td style=\"border-width: 1px; border-style: solid; border-color: #E0E0E0; text-align:center\">Units</td>");
			sb.Append("</tr>");

			for (int i = 0; i < this.Windows.Length; ++i)
			{
				CoverageWindow ctInfo = this.Windows[i];

				for (int j = 0; j < ctInfo.Terms.Length; ++j)
				{
					WindowTerm tmInfo = ctInfo.Terms[j];
					ResourceLimit cn = tmInfo.Rule;
					// Every term of a window reads the same total. For example, a Max 5 rule and a
					// Min 2 rule on one window both compare against this value.
					double val = permObj.WindowTotals[ctInfo.ColumnIndex];
					sb.Append("<tr>");
					// A cross marks a value above a Maximize threshold or below a Minimize one.
					// Any other comparison shows a tick.
					bool cross = false;
					if (cn.Comparison == RosterConstraint.OptimizationSense.Maximize)
					{
						if (Dbl.GT(val, cn.Threshold))
						{
							cross = true;
						}
					}
					else if (cn.Comparison == RosterConstraint.OptimizationSense.Minimize)
					{
						if (Dbl.LT(val, cn.Threshold))
						{
							cross = true;
						}
					}

					sb.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\">");
					if (cross)
					{
						sb.Append("<span class=\"cnstCross\"></span>");
					}
					else
					{
						sb.Append("<span class=\"cnstTick\"></span>");
					}
					sb.Append("</td>");

					sb.Append("<td class=\"ptrnTblCell\">");

					if (cn.Label != null && cn.Label != "")
					{
						sb.Append("<i>" + cn.Label + "</i><br/>");
					}

					// Any comparison other than Maximize is labelled Min.
					if (cn.Comparison == RosterConstraint.OptimizationSense.Maximize)
					{
						sb.Append("Max ");
					}
					else
					{
						sb.Append("Min ");
					}

					sb.Append(Calendar.Format(cn.Threshold) + " of resource <i>" + cn.ResourceName + "</i> between days ");
					sb.Append(cn.FromDay.ToString() + "-" + cn.ToDay.ToString());

					// IsRelaxed returns the rule's shift filter group; a non-null group means only
					// shifts in that group were counted.
					if (cn.IsRelaxed() != null)
					{
						sb.Append(" only counting resource from shifts [" + cn.IsRelaxed().Describe() + "]");
					}

					if (cn.Kind == RosterConstraint.ConstraintKind.Constraint)
					{
						sb.Append("<br/>[Hard constraint].");
					}
					else if (cn.Kind == RosterConstraint.ConstraintKind.ConditionalVar)
					{
						sb.Append("<br/>[Variable, ID=<span class=\"var\">" + cn.VariableId + "</span>].");
					}
					else
					{
						sb.Append("<br/>[Soft constraint, weight=" + Calendar.Format(cn.Weight)
							+ ", function=" + RosterConstraint.DescribeKind(cn.Kind) + "].");
					}

					sb.Append("</td>");

					sb.Append("<td style=\"text-align : right;\" class=\"ptrnTblCell\">" + Calendar.Format(val) + "</td>");
					sb.Append("</tr>");
				}
			}
			sb.Append("</table>");
			return sb.ToString();
		}

		/// <summary>
		/// Scores the whole calendar, days 0 to DayCount-1, with perm set, so the cache is
		/// rewritten for every window that overlaps the calendar.
		/// </summary>
		internal override double Penalty(EmployeeSchedule parameter)
		{
			return this.PenaltyForRange(parameter, 0, parameter.Person.Calendar.DayCount - 1, true);
		}

		internal override double PenaltyForRange(EmployeeSchedule parameter, int start, int end, bool perm)
		{
			// Unbounded: when bounded is false, maxValue is never consulted.
			return this.PenaltyUpTo(parameter, start, end, perm, false, 0);
		}

		/// <summary>
		/// Incremental scorer for days start..end. Windows that do not touch the range add their
		/// cached PendingPenalty. Touched windows adjust their total by removing each in-range
		/// day's old cached value and adding the freshly computed one. With perm, the new cells,
		/// totals and penalties are written back; without it the cache stays as it was, so a trial
		/// change can be scored and dropped. With bounded, it returns as soon as the running sum
		/// reaches maxValue, leaving later windows unscored and, under perm, unwritten.
		/// </summary>
		internal override double PenaltyUpTo(EmployeeSchedule parameter, int start, int end, bool perm, bool bounded, double maxValue)
		{
			double retVal = 0.0;

			// Holds the unassigned-shift marker from the context; days carrying that value
			// contribute nothing.
			int shiftLength = parameter.Context.unassignedShift;
			Calendar target = model.Calendar;
			CoverageState permObj = parameter.PatternCosts;

			for (int i = 0; i < Windows.Length; ++i)
			{
				CoverageWindow ctInfo = Windows[i];

				// A window is untouched when it ends before start, or when both start and end fall
				// before it begins. Example: range 3-4 against window 5-9 is skipped, while range
				// 3-6 is processed.
				if (start > ctInfo.EndDay || (start < ctInfo.StartDay && end < ctInfo.StartDay))
				{
					retVal += permObj.PendingPenalty[i];
					if (bounded)
					{
						if (Dbl.GE(retVal, maxValue))
						{
							return retVal;
						}
					}

					// An untouched window keeps its total, but its ConditionalVar flags are still
					// refreshed from that total, so RuleFlags also covers windows outside the
					// changed range.
					if (hasVariables)
					{
						if (ctInfo.VariableTerms != null)
						{
							double ctVal = permObj.WindowTotals[i];
							for (int j = 0; j < ctInfo.VariableTerms.Length; ++j)
							{
								WindowTerm tmInfo = ctInfo.VariableTerms[j];
								ResourceLimit cn = tmInfo.Rule;

								bool ctFailed = false;

								if (cn.Comparison == RosterConstraint.OptimizationSense.Maximize)
								{
									if (Dbl.GT(ctVal, cn.Threshold))
									{
										ctFailed = true;
									}
								}
								else
								{
									if (Dbl.LT(ctVal, cn.Threshold))
									{
										ctFailed = true;
									}
								}

								parameter.RuleFlags[tmInfo.RowIndex] = !ctFailed;
							}
						}
					}

					continue;
				}

				int resourceId = ctInfo.ResourceId;
				double newVal = permObj.WindowTotals[i];

				// Moves j forward to the window start and stops past the window end, so only
				// overlapping days are visited. Example: range 2-9 on window 5-7 visits days 5, 6
				// and 7, then breaks at 8.
				for (int j = start; j <= end; ++j)
				{
					if (j < ctInfo.StartDay)
					{
						j = ctInfo.StartDay;
					}
					else if (j > ctInfo.EndDay)
					{
						break;
					}

					// CellValues is indexed from the window start, so day j lives at j - StartDay.
					// Removing the old value first turns the update into a delta on the cached
					// total.
					newVal -= permObj.CellValues[i][j - ctInfo.StartDay];
					double cellValue = 0.0;

					if (ctInfo.Mode == ResourceLimit.ShiftFilterMode.AllShifts)
					{
						// Without combination rules, a day holds one shift index in Assignments.
						// ColumnMap gives that shift type's column for the resource, and a
						// negative column means the shift supplies none.
						if (!parameter.Person.HasCombinationRules)
						{
							int shift = parameter.Assignments[j];
							if (shift != shiftLength)
							{
								ShiftType tsk = target.GetShiftType(shift);
								int ind = tsk.ColumnMap[resourceId];
								if (ind >= 0)
								{
									cellValue = tsk.SkillDayValues[ind][j];
								}
							}
						}
						else
						{
							// With combination rules, several shifts may be set on one day and
							// their values are summed. AssignedFlags is laid out day by day, so
							// day 3, shift 2 with 4 shift types sits at index 14.
							if (parameter.Assignments[j] != shiftLength)
							{
								int sch = target.ShiftTypeCount();
								for (int k = 0; k < sch; ++k)
								{
									if (parameter.AssignedFlags[j * sch + k])
									{
										ShiftType tsk = target.GetShiftType(k);
										int ind = tsk.ColumnMap[resourceId];
										if (ind >= 0)
										{
											cellValue += tsk.SkillDayValues[ind][j];
										}
									}
								}
							}
						}
					}
					else if (ctInfo.Mode == ResourceLimit.ShiftFilterMode.ShiftFiltered)
					{
						// The mask for the window's shift group decides which shift types count
						// toward the total.
						bool[] logArray = target.ShiftGroupMasks[ctInfo.ShiftGroup.Index];

						if (!parameter.Person.HasCombinationRules)
						{
							int shift = parameter.Assignments[j];
							if (shift != shiftLength
								&& logArray[shift])
							{
								ShiftType tsk = target.GetShiftType(shift);
								int ind = tsk.ColumnMap[resourceId];
								if (ind >= 0)
								{
									cellValue = tsk.SkillDayValues[ind][j];
								}
							}
						}
						else
						{
							if (parameter.Assignments[j] != shiftLength)
							{
								int sch = target.ShiftTypeCount();
								for (int k = 0; k < sch; ++k)
								{
									if (logArray[k]
										&& parameter.AssignedFlags[j * sch + k])
									{
										ShiftType tsk = target.GetShiftType(k);
										int ind = tsk.ColumnMap[resourceId];
										if (ind >= 0)
										{
											cellValue += tsk.SkillDayValues[ind][j];
										}
									}
								}
							}
						}
					}

					newVal += cellValue;

					// Cell values are cached only on permanent calls; a trial call leaves the old
					// cells for the next delta.
					if (perm)
					{
						permObj.CellValues[i][j - ctInfo.StartDay] = cellValue;
					}
				}

				// PendingPenalty is zeroed before the term loop adds this window's penalties back,
				// so the cache holds only the latest sum.
				if (perm)
				{
					permObj.PendingPenalty[i] = 0.0;
					permObj.WindowTotals[i] = newVal;
				}

				for (int j = 0; j < ctInfo.Terms.Length; ++j)
				{
					double val = 0.0;
					WindowTerm tmInfo = ctInfo.Terms[j];
					ResourceLimit cn = tmInfo.Rule;

					bool penalted = false;

					// Penalty shapes, with x the amount beyond Threshold: Linear gives x*Weight,
					// Quadratic gives x*x*Weight and Constant gives Weight. Example: Max 5, total
					// 7, Weight 10 gives 20 linear or 40 quadratic. Hard Constraint and
					// ConditionalVar kinds leave val at 0 and add nothing here.
					if (cn.Comparison == RosterConstraint.OptimizationSense.Maximize)
					{
						if (Dbl.GT(newVal, cn.Threshold))
						{
							if (cn.Kind == RosterConstraint.ConstraintKind.Linear)
							{
								val = (newVal - cn.Threshold) * cn.Weight;
							}
							else if (cn.Kind == RosterConstraint.ConstraintKind.Quadratic)
							{
								double x = (newVal - cn.Threshold);
								val = x * x * cn.Weight;
							}
							else if (cn.Kind == RosterConstraint.ConstraintKind.Constant)
							{
								val = cn.Weight;
							}
							penalted = true;
						}
					}
					else if (cn.Comparison == RosterConstraint.OptimizationSense.Minimize)
					{
						if (Dbl.LT(newVal, cn.Threshold))
						{
							if (cn.Kind == RosterConstraint.ConstraintKind.Linear)
							{
								val = (cn.Threshold - newVal) * cn.Weight;
							}
							else if (cn.Kind == RosterConstraint.ConstraintKind.Quadratic)
							{
								double x = (cn.Threshold - newVal);
								val = x * x * cn.Weight;
							}
							else if (cn.Kind == RosterConstraint.ConstraintKind.Constant)
							{
								val = cn.Weight;
							}
							penalted = true;
						}
					}

					if (penalted)
					{
						// Only a positive val is added, so a zero-weight rule neither raises the
						// sum nor triggers the bound.
						if (Dbl.GT(val, 0.0))
						{
							if (perm)
							{
								permObj.PendingPenalty[i] += val;
							}

							retVal += val;

							if (bounded)
							{
								if (Dbl.GE(retVal, maxValue))
								{
									return retVal;
								}
							}
						}
					}

					// The flag is true when the rule holds for the new total.
					if (cn.Kind == RosterConstraint.ConstraintKind.ConditionalVar)
					{
						parameter.RuleFlags[tmInfo.RowIndex] = !penalted;
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Full recount of every window straight from the schedule's assignments, independent of
		/// the cache.
		/// </summary>
		internal override string CollectViolations(EmployeeSchedule parameter, bool report)
		{
			int shiftLength = parameter.Context.unassignedShift;

			CoverageState permObj = parameter.PatternCosts;
			// Reset because hard violations are counted afresh below.
			permObj.ViolationCount = 0;

			Calendar target = model.Calendar;

			StringBuilder sb = null;
			if (report)
			{
				sb = new StringBuilder();
			}

			for (int i = 0; i < this.Windows.Length; ++i)
			{
				CoverageWindow ctInfo = this.Windows[i];
				double ctVal = 0.0;

				int resourceId = ctInfo.ResourceId;

				if (ctInfo.Mode == ResourceLimit.ShiftFilterMode.AllShifts)
				{
					if (!parameter.Person.HasCombinationRules)
					{
						for (int j = ctInfo.StartDay; j <= ctInfo.EndDay; ++j)
						{
							int shift = parameter.Assignments[j];
							if (shift != shiftLength)
							{
								ShiftType tsk = target.GetShiftType(shift);
								int ind = tsk.ColumnMap[resourceId];
								if (ind >= 0)
								{
									ctVal += tsk.SkillDayValues[ind][j];
								}
							}
						}
					}
					else
					{
						// There are stn shift types per day, so the flag for day j, shift k sits
						// at j*stn + k.
						int stn = target.ShiftTypeCount();
						for (int j = ctInfo.StartDay; j <= ctInfo.EndDay; ++j)
						{
							if (parameter.Assignments[j] != shiftLength)
							{
								int sch = j * stn;
								for (int k = 0; k < stn; ++k)
								{
									if (parameter.AssignedFlags[sch + k])
									{
										ShiftType tsk = target.GetShiftType(k);
										int ind = tsk.ColumnMap[resourceId];
										if (ind >= 0)
										{
											ctVal += tsk.SkillDayValues[ind][j];
										}
									}
								}
							}
						}
					}
				}
				else if (ctInfo.Mode == ResourceLimit.ShiftFilterMode.ShiftFiltered)
				{
					bool[] logArray = target.ShiftGroupMasks[ctInfo.ShiftGroup.Index];
					if (!parameter.Person.HasCombinationRules)
					{
						for (int j = ctInfo.StartDay; j <= ctInfo.EndDay; ++j)
						{
							int shift = parameter.Assignments[j];
							if (shift != shiftLength && logArray[shift])
							{
								ShiftType tsk = target.GetShiftType(shift);
								int ind = tsk.ColumnMap[resourceId];
								if (ind >= 0)
								{
									ctVal += tsk.SkillDayValues[ind][j];
								}
							}
						}
					}
					else
					{
						int stn = target.ShiftTypeCount();
						for (int j = ctInfo.StartDay; j <= ctInfo.EndDay; ++j)
						{
							if (parameter.Assignments[j] != shiftLength)
							{
								int sch = j * stn;
								for (int k = 0; k < stn; ++k)
								{
									if (logArray[k] && parameter.AssignedFlags[sch + k])
									{
										ShiftType tsk = target.GetShiftType(k);
										int ind = tsk.ColumnMap[resourceId];
										if (ind >= 0)
										{
											ctVal += tsk.SkillDayValues[ind][j];
										}
									}
								}
							}
						}
					}
				}

				// Clears the cached total and cells, so that the full rescoring at the end refills
				// CellValues, WindowTotals and PendingPenalty for later incremental calls.
				permObj.WindowTotals[i] = 0.0;
				Array.Clear(permObj.CellValues[i], 0, permObj.CellValues[i].Length);

				for (int j = 0; j < ctInfo.Terms.Length; ++j)
				{
					double val = 0.0;
					WindowTerm tmInfo = ctInfo.Terms[j];
					ResourceLimit cn = tmInfo.Rule;
					// ConditionalVar rules are skipped here, because they set flags rather than
					// record violations.
					if (cn.Kind != RosterConstraint.ConstraintKind.ConditionalVar)
					{
						if (cn.Comparison == RosterConstraint.OptimizationSense.Maximize)
						{
							if (Dbl.GT(ctVal, cn.Threshold))
							{
								// Marks each day of the window where a counted, assigned shift
								// gives this resource a positive value; these days become the
								// report's Cell entries. The array is sized to the whole calendar
								// and indexed by day.
								bool[] logArray = new bool[target.DayCount];

								if (ctInfo.Mode == ResourceLimit.ShiftFilterMode.AllShifts)
								{
									if (!parameter.Person.HasCombinationRules)
									{
										for (int j2 = ctInfo.StartDay; j2 <= ctInfo.EndDay; ++j2)
										{
											int shift = parameter.Assignments[j2];
											if (shift != shiftLength)
											{
												ShiftType tsk = target.GetShiftType(shift);
												int ind = tsk.ColumnMap[resourceId];
												if (ind >= 0)
												{
													if (Dbl.GT(tsk.SkillDayValues[ind][j2], 0.0))
													{
														logArray[j2] = true;
													}
												}
											}
										}
									}
									else
									{
										int stn = target.ShiftTypeCount();
										for (int j2 = ctInfo.StartDay; j2 <= ctInfo.EndDay; ++j2)
										{
											if (parameter.Assignments[j2] != shiftLength)
											{
												int sch = j2 * stn;
												for (int k = 0; k < stn; ++k)
												{
													if (parameter.AssignedFlags[sch + k])
													{
														ShiftType tsk = target.GetShiftType(k);
														int ind = tsk.ColumnMap[resourceId];
														if (ind >= 0)
														{
															if (Dbl.GT(tsk.SkillDayValues[ind][j2], 0.0))
															{
																logArray[j2] = true;
															}
														}
													}
												}
											}
										}
									}
								}
								else if (ctInfo.Mode == ResourceLimit.ShiftFilterMode.ShiftFiltered)
								{
									bool[] ols = target.ShiftGroupMasks[ctInfo.ShiftGroup.Index];
									if (!parameter.Person.HasCombinationRules)
									{
										for (int j2 = ctInfo.StartDay; j2 <= ctInfo.EndDay; ++j2)
										{
											int shift = parameter.Assignments[j2];
											if (shift != shiftLength
												&& ols[shift])
											{
												ShiftType tsk = target.GetShiftType(shift);
												int ind = tsk.ColumnMap[resourceId];
												if (ind >= 0)
												{
													if (Dbl.GT(tsk.SkillDayValues[ind][j2], 0.0))
													{
														logArray[j2] = true;
													}
												}
											}
										}
									}
									else
									{
										int stn = target.ShiftTypeCount();
										for (int j2 = ctInfo.StartDay; j2 <= ctInfo.EndDay; ++j2)
										{
											if (parameter.Assignments[j2] != shiftLength)
											{
												int sch = j2 * stn;
												for (int k = 0; k < stn; ++k)
												{
													if (ols[k]
														&& parameter.AssignedFlags[sch + k])
													{
														ShiftType tsk = target.GetShiftType(k);
														int ind = tsk.ColumnMap[resourceId];
														if (ind >= 0)
														{
															if (Dbl.GT(tsk.SkillDayValues[ind][j2], 0.0))
															{
																logArray[j2] = true;
															}
														}
													}
												}
											}
										}
									}
								}

								// Hard rules only increase ViolationCount and leave val at 0. Any
								// kind other than Constraint, Linear or Quadratic falls through to
								// the constant Weight.
								if (cn.Kind == RosterConstraint.ConstraintKind.Constraint)
								{
									permObj.ViolationCount += 1;
								}
								else if (cn.Kind == RosterConstraint.ConstraintKind.Linear)
								{
									val = (ctVal - cn.Threshold) * cn.Weight;
								}
								else if (cn.Kind == RosterConstraint.ConstraintKind.Quadratic)
								{
									double x = (ctVal - cn.Threshold);
									val = x * x * cn.Weight;
								}
								else
								{
									val = cn.Weight;
								}

								// The label is XML-escaped, and the count and penalty are
								// formatted through Calendar.Format.
								if (report)
								{
									sb.Append("<Violation><Label>" + XmlText.EscapeXml(cn.Label) + "</Label><Count>" + Calendar.Format(ctVal) + "</Count><WeightFunction>" + RosterConstraint.DescribeKind(cn.Kind) + "</WeightFunction><Penalty>" + Calendar.Format(val) + "</Penalty><Cells>");
									for (int j2 = 0; j2 < logArray.Length; ++j2)
									{
										if (logArray[j2])
										{
											sb.Append("<Cell>" + j2.ToString() + "</Cell>");
										}
									}
									sb.AppendLine("</Cells></Violation>");
								}
							}
						}
						else if (cn.Comparison == RosterConstraint.OptimizationSense.Minimize)
						{
							// For a Minimize shortfall, every day of the window is reported as a
							// cell, not only the days that contribute.
							if (Dbl.LT(ctVal, cn.Threshold))
							{
								if (cn.Kind == RosterConstraint.ConstraintKind.Constraint)
								{
									permObj.ViolationCount += 1;
								}
								else if (cn.Kind == RosterConstraint.ConstraintKind.Linear)
								{
									val = (cn.Threshold - ctVal) * cn.Weight;
								}
								else if (cn.Kind == RosterConstraint.ConstraintKind.Quadratic)
								{
									double x = (cn.Threshold - ctVal);
									val = x * x * cn.Weight;
								}
								else
								{
									val = cn.Weight;
								}

								if (report)
								{
									sb.Append("<Violation><Label>" + XmlText.EscapeXml(cn.Label) + "</Label><Count>" + Calendar.Format(ctVal) + "</Count><WeightFunction>" + RosterConstraint.DescribeKind(cn.Kind) + "</WeightFunction><Penalty>" + Calendar.Format(val) + "</Penalty><Cells>");
									for (int j2 = ctInfo.StartDay; j2 <= ctInfo.EndDay; ++j2)
									{
										sb.Append("<Cell>" + j2.ToString() + "</Cell>");
									}
									sb.AppendLine("</Cells></Violation>");
								}
							}
						}
					}
				}
			}
			// Runs a full permanent scoring pass so the cache cleared above is rebuilt; its return
			// value is discarded.
			this.Penalty(parameter);
			// Returns null when no report was requested.
			return report ? sb.ToString() : null;
		}

		/// <summary>
		/// One distinct combination of day range, resource, filter mode and shift group, with the
		/// rule terms judged against its shared total. VariableTerms holds the ConditionalVar
		/// subset and stays null when there are none.
		/// </summary>
		internal class CoverageWindow
		{
			internal readonly int ColumnIndex;
			internal readonly int StartDay;
			internal readonly int EndDay;
			internal WindowTerm[] Terms;
			internal WindowTerm[] VariableTerms;
			internal readonly ShiftGroup ShiftGroup;
			internal readonly int ResourceId;
			internal readonly ResourceLimit.ShiftFilterMode Mode;

			internal CoverageWindow(int startDay, int endDay, ShiftGroup shiftGroup, int resourceId, ResourceLimit.ShiftFilterMode mode, int columnIndex)
			{
				StartDay = startDay;
				EndDay = endDay;
				ShiftGroup = shiftGroup;
				ResourceId = resourceId;
				Terms = new WindowTerm[0];
				Mode = mode;
				ColumnIndex = columnIndex;
			}

			internal void AddTerm(ResourceLimit rule, int position, int rowIndex, int groupIndex)
			{
				// Every term goes into Terms. ConditionalVar terms are also added to
				// VariableTerms, which is created on the first one.
				WindowTerm term = new WindowTerm(rowIndex, position, rule, groupIndex);
				ArrayHelper<WindowTerm>.AppendItem(ref Terms, term);
				if (rule.Kind == RosterConstraint.ConstraintKind.ConditionalVar)
				{
					if (VariableTerms == null)
					{
						VariableTerms = new WindowTerm[] { term };
						return;
					}
					ArrayHelper<WindowTerm>.AppendItem(ref VariableTerms, term);
				}
			}
		}

		/// <summary>
		/// Links a rule to its window: RowIndex is the RuleFlags slot for variable rules, Position
		/// is the rule's bound-variable index, and GroupIndex is the owning window's ColumnIndex.
		/// </summary>
		internal class WindowTerm
		{
			internal readonly int RowIndex;
			internal readonly int Position;
			internal readonly int GroupIndex;
			internal readonly ResourceLimit Rule;

			internal WindowTerm(int rowIndex, int position, ResourceLimit rule, int groupIndex)
			{
				RowIndex = rowIndex;
				Position = position;
				Rule = rule;
				GroupIndex = groupIndex;
			}
		}
	}
}
