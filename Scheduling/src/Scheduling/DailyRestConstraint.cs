/*
 * Scores daily rest for one employee: for each rule and day it finds the longest gap between work
 * chains inside a 24-hour window that opens at the rule's DayStart on that day, and charges the
 * rule's penalty for the minutes by which that gap falls short of the rule's rest length. Rules
 * are registered through AddDailyRest before any scoring. EvaluateRange widens the requested days
 * by one on each side and passes a per-day scorer to RestTotals.Rescore. Evaluate covers every
 * day, and GetViolation and GetHtmlReport recompute the same gaps to list the short days.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NORRELIX.ScheduleSolver.Core;
using App.Rules;

namespace Scheduling
{
	/// <summary>
	/// Daily rest: each day, counted from the rule's DayStart, must hold one rest of at least the
	/// rule's length. Work of the previous and next day counts where it reaches into the day. The
	/// penalty follows the shortfall in minutes. State in the employee's RestTotals.
	/// </summary>
	internal class DailyRestConstraint : ConstraintBase
	{
		private readonly SchedulingPeriod period;
		/// <summary>
		/// Starts empty, so with no rules every day scores zero penalty and no hard violations.
		/// </summary>
		private DayOff[] rules = new DayOff[0];

		internal DailyRestConstraint(SchedulingPeriod period)
		{
			this.period = period;
		}

		internal void AddDailyRest(DayOff rule)
		{
			ArrayHelper.Append(ref this.rules, rule);
			if (!rule.IsHard)
			{
				this.period.UpdateWeightRange(rule.Weight);
			}
		}

		/// <summary>
		/// The longest rest in the rule's day, or -1 when the day is exempt.
		/// </summary>
		private long LongestRest(Employee employee, DayOff rule, int day)
		{
			// The day is exempt when the next day is empty and ExceptionIncludesOff is set, or
			// when the next day holds a chain of an exception shift type; the last day has no next
			// day and is never exempt this way.
			if (day + 1 < employee.DayChains.Length && IsException(employee, rule, day + 1))
			{
				return -1;
			}
			// Example: a DayStart of 06:00 gives a window from 06:00 on this day to 06:00 on the
			// next.
			long windowStart = this.period.GetDate(day).Add(rule.DayStart).Ticks;
			long windowEnd = windowStart + TimeSpan.TicksPerDay;
			List<TaskChain> work = new List<TaskChain>();
			// The previous and next days are scanned too, since a night shift from the day before
			// or an early shift on the next day can reach into the window.
			for (int d = Math.Max(0, day - 1); d <= Math.Min(employee.DayChains.Length - 1, day + 1); d++)
			{
				foreach (TaskChain chain in employee.DayChains[d])
				{
					// Chains need only overlap the window, not lie inside it; chains of rest shift
					// types are skipped, so their time counts as free.
					if (chain.LastEnd > windowStart && chain.FirstStart < windowEnd && !employee.IsRest(chain, rule.RestShiftTypes))
					{
						work.Add(chain);
					}
				}
			}
			// Sorting by start allows a single pass in which free is the latest end seen so far.
			// Example: window 06:00–06:00 with work 08:00–16:00 and 15:00–20:00 gives a 2h gap,
			// then a negative gap that is ignored, then a 10h tail, so the result is 10h.
			ScheduleSolution.SortShiftsByStart(work);
			long longest = 0;
			long free = windowStart;
			foreach (TaskChain chain in work)
			{
				if (chain.FirstStart - free > longest)
				{
					longest = chain.FirstStart - free;
				}
				if (chain.LastEnd > free)
				{
					free = chain.LastEnd;
				}
			}
			// The tail after the last work end counts as a gap; with no work at all the full 24
			// hours is returned.
			if (windowEnd - free > longest)
			{
				longest = windowEnd - free;
			}
			return longest;
		}

		private static bool IsException(Employee employee, DayOff rule, int nextDay)
		{
			List<TaskChain> chains = employee.DayChains[nextDay];
			if (chains.Count == 0)
			{
				// An empty next day exempts only when the rule says so; a null ExceptionShiftTypes
				// means no worked shift exempts.
				return rule.ExceptionIncludesOff;
			}
			if (rule.ExceptionShiftTypes == null)
			{
				return false;
			}
			foreach (TaskChain chain in chains)
			{
				if (Array.IndexOf(rule.ExceptionShiftTypes, employee.Solution.ResolveShift(chain).Index) >= 0)
				{
					return true;
				}
			}
			return false;
		}

		private double Shortfall(DayOff rule, long longest)
		{
			// Callers use this only when longest is below RestTicks, so the result is positive.
			// Example: 11h required and 9h30 found give 90 minutes.
			return (rule.RestTicks - longest) / (double)TimeSpan.TicksPerMinute;
		}

		internal override string GetHtmlReport(Employee employee)
		{
			StringBuilder s = new StringBuilder("<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" class=\"cnstTbl\">");
			s.Append("<tr class=\"cnstHdr\"><td class=\"cnstHdrCell\">Satisfied</td><td class=\"cnstHdrCell\">Constraint</td><td class=\"cnstHdrCell\">Longest Rest</td></tr>");
			foreach (DayOff rule in this.rules)
			{
				double minutes = rule.RestTicks / (double)TimeSpan.TicksPerMinute;
				for (int day = 0; day < employee.DayChains.Length; day++)
				{
					// Days with no chains are left out of the report, although scoring and
					// GetViolation check every day, so a short rest caused only by a neighbouring
					// day's work is not listed here.
					if (employee.DayChains[day].Count == 0)
					{
						continue;
					}
					long longest = LongestRest(employee, rule, day);
					bool violated = longest >= 0 && longest < rule.RestTicks;
					s.Append("<tr><td style=\"text-align : center;\" class=\"ptrnTblCell\"><span class=\"" + (violated ? "cnstCross" : "cnstTick") + "\"></span></td>");
					s.Append("<td class=\"ptrnTblCell\">");
					if (!string.IsNullOrEmpty(rule.Label))
					{
						s.Append("<i>" + rule.Label + "</i><br/>");
					}
					s.Append("Daily rest &gt;= " + Format.Number(minutes) + " minutes (" + Format.Duration(minutes) + ") on " + this.period.GetDate(day).ToString("yyyy-MM-dd"));
					s.Append(rule.IsHard ? "<br/>[Hard constraint]." : "<br/>[Soft constraint, weight=" + Format.Number(rule.Weight) + "].");
					// An exempt day (-1) is shown as satisfied, with a dash for its rest.
					s.Append("</td><td style=\"text-align : right;\" class=\"ptrnTblCell\">" + (longest < 0 ? "-" : Format.Duration(longest / (double)TimeSpan.TicksPerMinute)) + "</td></tr>");
				}
			}
			s.Append("</table>");
			return s.ToString();
		}

		internal override App.Rules.Constraint GetViolation(Employee employee, bool includeAll)
		{
			// Evaluate commits, so this call also stores fresh day values in RestTotals.
			ComputeResult result = this.Evaluate(employee);
			if (!includeAll && FloatComparer.AreEqual(result.GetPenalty(), 0.0) && result.GetHardCount() == 0)
			{
				return null;
			}
			List<SessionRecord> records = new List<SessionRecord>();
			foreach (DayOff rule in this.rules)
			{
				for (int day = 0; day < employee.DayChains.Length; day++)
				{
					long longest = LongestRest(employee, rule, day);
					if (longest >= 0 && longest < rule.RestTicks)
					{
						SessionRecord record = new SessionRecord();
						record.SetIndex(day);
						record.SetSequence(day);
						record.SetDays(new[] { day });
						record.SetWeight(rule.Weight);
						record.SetCode(rule.IsHard ? "Constraint" : Format.Text(rule.Function));
						record.SetLabel(rule.Label ?? "");
						record.SetKind(Format.Text(TaskLabel.Unassigned));
						record.SetBuilding(Format.Number(rule.RestTicks / (double)TimeSpan.TicksPerMinute));
						record.SetOrigin(Format.Number(longest / (double)TimeSpan.TicksPerMinute));
						record.SetNotes("");
						// Limit holds this day's penalty for this rule alone, while the Constraint
						// below carries the summed penalty from Evaluate.
						record.SetLimit(rule.ComputePenalty(Shortfall(rule, longest)));
						records.Add(record);
					}
				}
			}
			// Even with includeAll, no short day means no records, so null is returned.
			return records.Count == 0 ? null : new App.Rules.Constraint(this.Name(), result.GetPenalty(), records.ToArray());
		}

		internal override ComputeResult Evaluate(Employee employee)
		{
			return this.EvaluateRange(employee, 0, employee.DayChains.Length - 1, true);
		}

		internal override ComputeResult EvaluateRange(Employee employee, int firstDay, int lastDay, bool commit)
		{
			return this.EvaluateRange(employee, firstDay, lastDay, commit, false, 0.0, 0);
		}

		/// <summary>
		/// A change on one day can move the rest of the day before and after, so the range is
		/// widened by one day on each side.
		/// </summary>
		internal override ComputeResult EvaluateRange(Employee employee, int firstDay, int lastDay, bool commit, bool stopEarly, double penaltyBound, int violationBound)
		{
			// Example: a change on days 3 to 5 rescores days 2 to 6, clamped to the period.
			int from = Math.Max(0, firstDay - 1);
			int to = Math.Min(employee.DayChains.Length - 1, lastDay + 1);
			return employee.RestTotals.Rescore(from, to, commit, day =>
			{
				double dayPenalty = 0.0;
				int dayHard = 0;
				foreach (DayOff rule in this.rules)
				{
					long longest = LongestRest(employee, rule, day);
					if (longest >= 0 && longest < rule.RestTicks)
					{
						dayPenalty += rule.ComputePenalty(Shortfall(rule, longest));
						// A hard rule adds both its penalty and one hard violation for each short
						// day.
						if (rule.IsHard)
						{
							dayHard++;
						}
					}
				}
				return (dayPenalty, dayHard);
			});
		}

		internal override string Name()
		{
			return "DailyRest";
		}

		internal override string Title()
		{
			return "DailyRest";
		}
	}
}
