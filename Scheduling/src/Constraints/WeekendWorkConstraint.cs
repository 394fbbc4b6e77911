/*
 * Scores soft limits on how many weekends an employee schedule works. The constructor has each
 * rule precompute its weekend slots from the period. EvaluateRange tests every slot through
 * EvaluateWeekend and IsWeekendWorked, then turns the number of worked weekends, either as one
 * total or as separate runs, into a penalty per rule. When asked to apply changes, it writes slot
 * flags, per-rule penalties and the total into the schedule's ConstraintState. GetHtmlReport reads
 * that stored state as it stands, while GetViolation runs Evaluate first so the state is current
 * before it lists items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using App.Rules;
using Scheduling;
using NORRELIX.ScheduleSolver.Core;

namespace Constraints
{
	/// <summary>
	/// Scores each WeekendRule on its own and sums the results into one weekend penalty per
	/// schedule.
	/// </summary>
	internal class WeekendWorkConstraint : ConstraintBase
	{
		/// <summary>
		/// Supplies dates for the report text and the day count that bounds the last-day check in
		/// IsWeekendWorked.
		/// </summary>
		private readonly SchedulingPeriod period;

		/// <value> Array of WeekendWork constraints. </value>
		internal WeekendRule[] WeekendRules;

		internal override string Title()
		{
			return "WeekendWork";
		}

		internal override string Name()
		{
			return "WeekendWork";
		}

		/// <summary>
		/// Each rule's Weekends array must exist before a ConstraintState is built for this
		/// constraint, because that state sizes its per-slot flags from the array lengths.
		/// </summary>
		internal WeekendWorkConstraint(SchedulingPeriod timeLine, List<WeekendRule> shortCuts)
		{
			period = timeLine;
			WeekendRules = shortCuts.ToArray();

			// Precalculate quantities
			for (int i = 0; i < WeekendRules.Length; i++)
			{
				WeekendRules[i].BuildWeekends(timeLine);
			}
		}

		/// <summary>
		/// Report on the costs arising from individual constraint objects.
		/// </summary>
		/// <param name="sol">Schedule object.</param>
		/// <returns> HTML text (inside span and div tags). </returns>
		internal override string GetHtmlReport(Employee sol)
		{
			// With no rules the report is an empty string, not an empty table.
			if (WeekendRules == null || WeekendRules.Length == 0)
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();
			sb.Append("<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" class=\"cnstTbl\">");

			// Header row
			sb.Append("<tr class=\"cnstHdr\">");
			sb.Append("<td class=\"cnstHdrCell\">Satisfied</td>");
			sb.Append("<td class=\"cnstHdrCell\">Constraint</td>");
			sb.Append("<td class=\"cnstHdrCell\">Penalty</td>");
			sb.Append("</tr>");

			// Each constraint on a single row
			for (int i = 0; i < WeekendRules.Length; i++)
			{
				WeekendRule rule = WeekendRules[i];
				// Penalty and slot flags come from the schedule's stored state, so a row reflects
				// the last evaluation that applied its changes.
				double cst = sol.WeekendState.RulePenalties[i];
				bool[] isWeekendWorked = sol.WeekendState.SlotSatisfied[i];

				sb.Append("<tr>");

				// A tolerant comparison is used, so a penalty that is only rounding noise above
				// zero still shows a tick.
				if (FloatComparer.IsGreaterThan(cst, 0.0))
				{
					sb.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\"><span class=\"cnstCross\"></span></td>");
				}
				else
				{
					sb.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\"><span class=\"cnstTick\"></span></td>");
				}

				// Constraint description
				sb.Append("<td class=\"ptrnTblCell\">");
				if (!string.IsNullOrEmpty(rule.Label))
				{
					sb.Append("<i>" + rule.Label + "</i><br/>");
				}
				// The Assigned kind reads as a maximum and any other kind as a minimum, matching
				// WeekendPenalty.
				if (rule.LimitKind == TaskLabel.Assigned)
				{
					sb.Append("Max ");
				}
				else
				{
					sb.Append("Min ");
				}

				sb.Append(Format.Number(rule.Limit));

				// A true Consecutive flag means worked weekends are counted as one total, so the
				// word consecutive is printed only for rules that count runs.
				if (rule.Consecutive)
				{
					sb.Append("");
				}
				else
				{
					sb.Append(" <i>consecutive</i>");
				}

				sb.Append(" weekends worked between ");
				sb.Append(period.GetDate(rule.FromDay).ToString("yyyy-MM-dd") + " to " + period.GetDate(rule.ToDay).ToString("yyyy-MM-dd"));
				sb.Append("<br/>Soft constraint, weight=" + Format.Number(rule.Weight) + ", function=" + Format.Text(rule.Function));
				if (rule.StartsWithinWeekend)
				{
					sb.Append("<br/>[Only count shifts which start within the weekend]. ");
				}

				if (!rule.Consecutive)
				{
					sb.Append("<br/>[Previous consecutive weekends=" + rule.PreviousWeekends + "]. ");
				}

				if (rule.RestShiftTypes != null && rule.RestShiftTypes.Length > 0)
				{
					sb.Append("<br/>[The following shift types are considered as rest: " + DescribeRestShifts(sol.Solution.Problem, rule.RestShiftTypes) + "]. ");
				}

				sb.Append("<br/>[Weekend definition: StartTime=" + rule.StartTime + " StartDay=" + rule.StartDay + ", EndTime=" + rule.EndTime + " EndDay=" + rule.EndDay + "]. ");

				// Weekends worked
				sb.Append("<br/>[");
				// Slots are numbered from 1 in the text, for example "w1=on, w2=off".
				for (int weekend = 0; weekend < isWeekendWorked.Length; weekend++)
				{
					sb.Append((weekend > 0 ? ", " : "") + "w" + (weekend + 1) + "=" + (isWeekendWorked[weekend] ? "on" : "off"));
				}
				sb.Append("].");

				sb.Append("</td>");

				// Penalty
				sb.Append("<td style=\"text-align : right;\" class=\"ptrnTblCell\">" + Format.Number(cst) + "</td>");
				sb.Append("</tr>");
			}

			sb.Append("</table>");

			return sb.ToString();
		}

		private static string DescribeRestShifts(SchedulingPeriod timeline, int[] shiftTypes)
		{
			return ShiftSet.DescribeShifts(timeline, shiftTypes);
		}

		internal override Constraint GetViolation(Employee sol, bool includeAll)
		{
			// Evaluate applies its changes, so the slot flags read below match the penalty it
			// returns.
			ComputeResult cost = Evaluate(sol);
			// Important!!
			if (!includeAll && FloatComparer.AreEqual(cost.GetPenalty(), 0.0) && cost.GetHardCount() == 0)
			{
				return null;
			}

			List<SessionRecord> items = new List<SessionRecord>();
			ConstraintState state = sol.WeekendState;
			SchedulingPeriod timeline = sol.Solution.Problem;

			for (int i = 0; i < WeekendRules.Length; i++)
			{
				WeekendRule rule = WeekendRules[i];
				HashSet<int> indices = new HashSet<int>();
				// A total-count rule yields at most one item, listing the days of every worked
				// weekend.
				if (rule.Consecutive)
				{
					int weekendsWorked = 0;
					for (int weekend = 0; weekend < rule.Weekends.Length; weekend++)
					{
						WeekendSlot slot = rule.Weekends[weekend];
						if (state.SlotSatisfied[i][weekend])
						{
							weekendsWorked++;
							// The slot's last day is clipped to the period so the listed days
							// never pass its final index.
							int lastDay = Math.Min(slot.LastDay, timeline.DayCount - 1);
							for (int k = slot.FirstDay; k <= lastDay; k++)
							{
								indices.Add(k);
							}
						}
					}

					double penalty = WeekendPenalty(weekendsWorked, rule);
					if (penalty > 0.0)
					{
						AddItem(items, rule, penalty, weekendsWorked, indices);
					}
				}
				else
				{
					// A run starts from PreviousWeekends, so work carried in from before the
					// period counts. For example, with PreviousWeekends=2, Limit=3 and the first
					// two weekends worked, the run reaches 4 and is charged ComputePenalty(1).
					int weekendsWorked = rule.PreviousWeekends;
					if (rule.LimitKind == TaskLabel.Assigned)
					{
						for (int weekend = 0; weekend < rule.Weekends.Length; weekend++)
						{
							WeekendSlot slot = rule.Weekends[weekend];
							if (state.SlotSatisfied[i][weekend])
							{
								weekendsWorked++;
								int lastDay = Math.Min(slot.LastDay, timeline.DayCount - 1);
								for (int k = slot.FirstDay; k <= lastDay; k++)
								{
									indices.Add(k);
								}
							}
							else
							{
								// An unworked weekend closes the run. An over-limit run becomes
								// one item, and then the count and the day set are reset so the
								// next item lists only its own days.
								if (weekendsWorked > rule.Limit)
								{
									double penalty = rule.ComputePenalty(weekendsWorked - rule.Limit);
									AddItem(items, rule, penalty, weekendsWorked, indices);
								}
								weekendsWorked = 0;
								indices.Clear();
							}
						}
						// A run still open after the last slot is checked here, so a streak
						// reaching the end of the period is charged too.
						if (weekendsWorked > rule.Limit)
						{
							double penalty = rule.ComputePenalty(weekendsWorked - rule.Limit);
							AddItem(items, rule, penalty, weekendsWorked, indices);
						}
					}
					else
					{
						for (int weekend = 0; weekend < rule.Weekends.Length; weekend++)
						{
							WeekendSlot slot = rule.Weekends[weekend];
							if (state.SlotSatisfied[i][weekend])
							{
								weekendsWorked++;
								int lastDay = Math.Min(slot.LastDay, timeline.DayCount - 1);
								for (int k = slot.FirstDay; k <= lastDay; k++)
								{
									indices.Add(k);
								}
							}
							else if (weekendsWorked > 0)
							{
								// An unworked weekend closes a run only when one is open, so
								// isolated days off never score. For example, with Limit=2 and
								// slots on, off, the run of 1 is charged ComputePenalty(1).
								if (weekendsWorked < rule.Limit)
								{
									double penalty = rule.ComputePenalty(rule.Limit - weekendsWorked);
									AddItem(items, rule, penalty, weekendsWorked, indices);
								}
								weekendsWorked = 0;
								indices.Clear();
							}
						}
					}
				}
			}

			// When no rule produced an item, the result is null even if includeAll is set.
			if (items.Count == 0)
			{
				return null;
			}
			// The reported penalty is the total from Evaluate, not a sum of the items' own
			// increments.
			return new Constraint(Name(), cost.GetPenalty(),
				items.ToArray());
		}

		/// <summary>
		/// Each item records the rule's day range, the sorted worked days, the limit, the weekends
		/// counted and the penalty charged for this rule or run alone.
		/// </summary>
		private void AddItem(List<SessionRecord> list, WeekendRule rule, double costIncrement, int weekendsWorked, HashSet<int> rippledIndices)
		{
			int[] indices = rippledIndices.ToArray();
			Array.Sort(indices);
			SessionRecord item = new SessionRecord();
			item.SetIndex(rule.FromDay);
			item.SetSequence(rule.ToDay);
			item.SetDays(indices);
			item.SetWeight(rule.Weight);
			item.SetCode(Format.Text(rule.Function));
			item.SetLabel(rule.Label == null ? "" : rule.Label);
			item.SetKind(Format.Text(rule.LimitKind));
			item.SetBuilding(Format.Number(rule.Limit));
			item.SetOrigin(Format.Number(weekendsWorked));
			item.SetLimit(costIncrement);
			list.Add(item);
		}

		internal override ComputeResult Evaluate(Employee sol)
		{
			// Evaluates the whole period and applies the result to the schedule's state.
			return EvaluateRange(sol, 0, sol.Solution.Problem.DayCount - 1, true);
		}

		internal override ComputeResult EvaluateRange(Employee sol, int startIndex, int endIndex, bool forceApplyCostChanges)
		{
			return EvaluateRange(sol, startIndex, endIndex, forceApplyCostChanges, false, 0.0, 0);
		}

		/// <summary>
		/// Each rule is rescored over all of its weekends, whatever day range is passed. The
		/// running cost starts from the stored total and swaps in each rule's new penalty for its
		/// stored one, and no hard violations are ever reported.
		/// </summary>
		internal override ComputeResult EvaluateRange(Employee sol, int startIndex, int endIndex, bool forceApplyCostChanges, bool earlyExit, double penaltyToExceed, int noOfPenaltiesToExceed)
		{
			ConstraintState costs = sol.WeekendState;

			double cost = costs.TotalPenalty;

			// Compute new costs
			for (int i = 0; i < WeekendRules.Length; i++)
			{
				WeekendRule weekendWorkConstraint = WeekendRules[i];
				double prevCost = costs.RulePenalties[i];
				double newCost = 0;

				if (weekendWorkConstraint.Consecutive)
				{
					int weekendsWorked = 0;
					for (int weekend = 0; weekend < weekendWorkConstraint.Weekends.Length; weekend++)
					{
						if (EvaluateWeekend(sol, weekendWorkConstraint, weekend, startIndex, endIndex, forceApplyCostChanges, costs, i))
						{
							weekendsWorked++;
						}
					}
					newCost = WeekendPenalty(weekendsWorked, weekendWorkConstraint);
				}
				else
				{
					int weekendsWorked = weekendWorkConstraint.PreviousWeekends;
					if (weekendWorkConstraint.LimitKind == TaskLabel.Assigned)
					{
						// Max
						for (int weekend = 0; weekend < weekendWorkConstraint.Weekends.Length; weekend++)
						{
							if (EvaluateWeekend(sol, weekendWorkConstraint, weekend, startIndex, endIndex, forceApplyCostChanges, costs, i))
							{
								weekendsWorked++;
							}
							else
							{
								if (weekendsWorked > weekendWorkConstraint.Limit)
								{
									newCost += weekendWorkConstraint.ComputePenalty(weekendsWorked - weekendWorkConstraint.Limit);
								}
								weekendsWorked = 0;
							}
						}
						if (weekendsWorked > weekendWorkConstraint.Limit)
						{
							newCost += weekendWorkConstraint.ComputePenalty(weekendsWorked - weekendWorkConstraint.Limit);
						}
					}
					else
					{
						// Min
						for (int weekend = 0; weekend < weekendWorkConstraint.Weekends.Length; weekend++)
						{
							if (EvaluateWeekend(sol, weekendWorkConstraint, weekend, startIndex, endIndex, forceApplyCostChanges, costs, i))
							{
								weekendsWorked++;
							}
							else if (weekendsWorked > 0)
							{
								// Weekend finished
								if (weekendsWorked < weekendWorkConstraint.Limit)
								{
									newCost += weekendWorkConstraint.ComputePenalty(weekendWorkConstraint.Limit - weekendsWorked);
								}
								weekendsWorked = 0;
							}
						}
					}
				}

				// Apply cost change
				if (FloatComparer.AreNotEqual(prevCost, newCost))
				{
					// For example, a stored total of 5 with this rule moving from 2 to 3 gives 6.
					// Without forceApplyCostChanges the stored penalties stay as they were, so a
					// trial evaluation leaves the state intact.
					cost = cost - prevCost + newCost;
					if (forceApplyCostChanges)
					{
						costs.RulePenalties[i] = newCost;
					}
				}
			}

			// Apply total change
			if (forceApplyCostChanges)
			{
				costs.TotalPenalty = cost;
			}

			return new ComputeResult(cost, 0, false);
		}

		/// <summary>
		/// Slot flags are written only when changes are applied, keeping trial evaluations free of
		/// side effects on the state.
		/// </summary>
		private bool EvaluateWeekend(Employee sol, WeekendRule shortCut, int weekendIndex, int startIndex, int endIndex, bool forceApplyCostChanges, ConstraintState costs, int ruleIndex)
		{
			WeekendSlot weekend = shortCut.Weekends[weekendIndex];
			bool worked = IsWeekendWorked(sol, shortCut, weekend);
			if (forceApplyCostChanges)
			{
				costs.SlotSatisfied[ruleIndex][weekendIndex] = worked;
			}
			return worked;
		}

		/// <summary>
		/// Determine whether a weekend defined by a shortcut is worked.
		/// </summary>
		/// <param name="sol">Schedule object.</param>
		/// <param name="shortCut">Shortcut object constraint.</param>
		/// <param name="weekend">Weekend object.</param>
		/// <returns>true if the weekend is worked</returns>
		private bool IsWeekendWorked(Employee sol, WeekendRule shortCut, WeekendSlot weekend)
		{
			// Only shifts which start within the weekend?
			if (!shortCut.StartsWithinWeekend)
			{
				// When shifts are not restricted to starting within the weekend, any work that
				// GetLastWorkEnd reports for the first day as ending after the weekend start time
				// marks the weekend as worked.
				if (sol.GetLastWorkEnd(weekend.FirstDay, shortCut.RestShiftTypes) > weekend.StartTicks)
				{
					return true;
				}
			}

			int index;
			// Check the shift days within the weekend for an unsuitable shift
			List<TaskChain> chains = sol.DayChains[weekend.FirstDay];
			for (int i = 0; i < chains.Count; i++)
			{
				TaskChain chain = chains[i];
				if (!shortCut.IsRest(sol, chain))
				{
					// Only shifts which start within the weekend?
					if (shortCut.StartsWithinWeekend)
					{
						if (chain.FirstStart >= weekend.StartTicks)
						{
							return true;
						}
					}
					else
					{
						if (chain.LastEnd > weekend.StartTicks)
						{
							return true;
						}
					}
				}
			}
			// Every day strictly between the first and the last day counts fully, so any non-rest
			// chain there means the weekend was worked.
			for (index = weekend.FirstDay + 1; index < weekend.LastDay; index++)
			{
				chains = sol.DayChains[index];
				for (int i = 0; i < chains.Count; i++)
				{
					if (!shortCut.IsRest(sol, chains[i]))
					{
						return true;
					}
				}
			}

			// Check the last day within the weekend for an unsuitable shift
			if (weekend.LastDay < period.DayCount && sol.DayChains[weekend.LastDay].Count > 0)
			{
				chains = sol.DayChains[weekend.LastDay];
				for (int i = 0; i < chains.Count; i++)
				{
					TaskChain chain = chains[i];
					if (!shortCut.IsRest(sol, chain) && chain.FirstStart < weekend.EndTicks)
					{
						return true;
					}
				}
			}

			// No qualifying chain was found on any day of the weekend.
			return false;
		}
		/// <summary>
		/// Compute the penalty for the WeekendWork objects.
		/// </summary>
		/// <param name="nWeekends">Number of weekends worked.</param>
		/// <param name="shortCut">ShortCut object.</param>
		/// <returns>Cost.</returns>
		private double WeekendPenalty(int nWeekends, WeekendRule shortCut)
		{
			// For example, a maximum of 2 with 4 worked gives ComputePenalty(2), and a minimum of
			// 3 with 1 worked also gives ComputePenalty(2). Totals within the limit cost 0.
			if (shortCut.LimitKind == TaskLabel.Assigned)
			{
				if (nWeekends > shortCut.Limit)
				{
					return shortCut.ComputePenalty(nWeekends - shortCut.Limit);
				}
			}
			else
			{
				if (nWeekends < shortCut.Limit)
				{
					return shortCut.ComputePenalty(shortCut.Limit - nWeekends);
				}
			}
			return 0;
		}
	}
}
