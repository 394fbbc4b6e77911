/*
 * Checks how long each of an employee's shift chains lasts, from its first start to its last end,
 * against per-day minimum or maximum limits. The constructor gives each day its limits. Check
 * scores one chain against one limit, and the report, the violation list and the scoring each run
 * it over the same days and chains. Scoring goes through the employee's LengthTotals tally, which
 * keeps per-day penalties so a day range can be rescored against stored totals. Evaluate commits,
 * and GetViolation calls it, so both update that shared state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NORRELIX.ScheduleSolver.Core;
using App.Rules;

namespace Scheduling
{
	/// <summary>
	/// Minimum and maximum shift lengths: every chain of a day, from its first start to its last
	/// end, is held to the limits of that day. State in the employee's LengthTotals.
	/// </summary>
	internal class ShiftLengthConstraint : ConstraintBase
	{
		/// <summary>
		/// Indexed by day; null for a day with no limit, which every loop skips.
		/// </summary>
		private readonly Qualification[][] limitsByDay;

		/// <summary>
		/// As in WorkTimeConstraint, a day-specific limit takes over its day and a limit with a
		/// negative day index fills the days without one.
		/// </summary>
		internal ShiftLengthConstraint(SchedulingPeriod period, List<Qualification> limits)
		{
			this.limitsByDay = new Qualification[period.DayCount][];
			bool[] hasDayLimit = new bool[period.DayCount];
			foreach (Qualification limit in limits)
			{
				// Day-specific limits go in first, so the next pass knows which days they cover.
				if (limit.DayIndex >= 0)
				{
					ArrayHelper.Append(this.limitsByDay, limit.DayIndex, limit);
					hasDayLimit[limit.DayIndex] = true;
					if (!limit.IsHard)
					{
						period.UpdateWeightRange(limit.Weight);
					}
				}
			}
			// A limit with a negative day index reaches only the days that have no day-specific
			// limit. Its weight still feeds the period's weight range even when no day is left for
			// it.
			foreach (Qualification limit in limits)
			{
				if (limit.DayIndex < 0)
				{
					for (int day = 0; day < period.DayCount; day++)
					{
						if (!hasDayLimit[day])
						{
							ArrayHelper.Append(this.limitsByDay, day, limit);
						}
					}
					if (!limit.IsHard)
					{
						period.UpdateWeightRange(limit.Weight);
					}
				}
			}
		}

		/// <summary>
		/// Ticks become minutes, so a chain from 08:00 to 17:30 gives 570.
		/// </summary>
		private static double LengthMinutes(TaskChain chain)
		{
			return (chain.LastEnd - chain.FirstStart) / (double)TimeSpan.TicksPerMinute;
		}

		/// <summary>
		/// The penalty of one chain against one limit, or -1 when the limit holds.
		/// </summary>
		private static double Check(Qualification limit, double length)
		{
			// Assigned marks a maximum. Against a 480-minute maximum, 570 minutes gives
			// ComputePenalty(90).
			if (limit.LimitKind == TaskLabel.Assigned)
			{
				return FloatComparer.IsGreaterThan(length, limit.Limit) ? limit.ComputePenalty(length - limit.Limit) : -1;
			}
			// Any other kind is a minimum. Against 480, a 450-minute chain gives
			// ComputePenalty(30).
			return FloatComparer.IsLessThan(length, limit.Limit) ? limit.ComputePenalty(limit.Limit - length) : -1;
		}

		internal override string GetHtmlReport(Employee employee)
		{
			StringBuilder s = new StringBuilder("<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" class=\"cnstTbl\">");
			s.Append("<tr class=\"cnstHdr\"><td class=\"cnstHdrCell\">Satisfied</td><td class=\"cnstHdrCell\">Constraint</td><td class=\"cnstHdrCell\">Length</td></tr>");
			for (int day = 0; day < this.limitsByDay.Length; day++)
			{
				Qualification[] limits = this.limitsByDay[day];
				if (limits == null)
				{
					continue;
				}
				foreach (TaskChain chain in employee.DayChains[day])
				{
					double length = LengthMinutes(chain);
					foreach (Qualification limit in limits)
					{
						// Check returns -1 when the limit holds, so any value of zero or more
						// marks a violation.
						bool violated = Check(limit, length) >= 0;
						s.Append("<tr><td style=\"text-align : center;\" class=\"ptrnTblCell\"><span class=\"" + (violated ? "cnstCross" : "cnstTick") + "\"></span></td>");
						s.Append("<td class=\"ptrnTblCell\">" + Format.Text(limit.LimitKind) + " length=" + Format.Number(limit.Limit) + " (units=ShiftLength, Date=" + employee.Solution.Problem.GetDate(day).ToString("yyyy-MM-dd") + ")");
						s.Append(limit.IsHard ? "<br/>[Hard constraint]." : "<br/>[Soft constraint, weight=" + Format.Number(limit.Weight) + ", function=" + Format.Text(limit.Function) + "].");
						s.Append("</td><td style=\"text-align : right;\" class=\"ptrnTblCell\">" + Format.Number(length) + " [" + Format.Duration(length) + "]</td></tr>");
					}
				}
			}
			s.Append("</table>");
			return s.ToString();
		}

		internal override App.Rules.Constraint GetViolation(Employee employee, bool includeAll)
		{
			ComputeResult result = this.Evaluate(employee);
			// Unless includeAll is set, a day set with no penalty and no hard violation reports
			// nothing.
			if (!includeAll && FloatComparer.AreEqual(result.GetPenalty(), 0.0) && result.GetHardCount() == 0)
			{
				return null;
			}
			List<SessionRecord> records = new List<SessionRecord>();
			for (int day = 0; day < this.limitsByDay.Length; day++)
			{
				Qualification[] limits = this.limitsByDay[day];
				if (limits == null)
				{
					continue;
				}
				foreach (TaskChain chain in employee.DayChains[day])
				{
					double length = LengthMinutes(chain);
					foreach (Qualification limit in limits)
					{
						double penalty = Check(limit, length);
						// There is one record for each violated limit of each chain. Index,
						// sequence and days all carry the chain's day.
						if (penalty >= 0)
						{
							SessionRecord record = new SessionRecord();
							record.SetIndex(day);
							record.SetSequence(day);
							record.SetDays(new[] { day });
							record.SetWeight(limit.Weight);
							record.SetCode(limit.IsHard ? "Constraint" : Format.Text(limit.Function));
							record.SetKind(limit.Label ?? "");
							record.SetLabel(Format.Text(limit.LimitKind));
							record.SetBuilding(Format.Number(limit.Limit));
							record.SetOrigin(Format.Number(length));
							record.SetNotes("");
							record.SetLimit(penalty);
							records.Add(record);
						}
					}
				}
			}
			// Even with includeAll, this is null when no limit was violated.
			return records.Count == 0 ? null : new App.Rules.Constraint(this.Name(), result.GetPenalty(), records.ToArray());
		}

		internal override ComputeResult Evaluate(Employee employee)
		{
			// Covers every day and commits, so the tally's stored totals are replaced.
			return this.EvaluateRange(employee, 0, employee.DayChains.Length - 1, true);
		}

		internal override ComputeResult EvaluateRange(Employee employee, int firstDay, int lastDay, bool commit)
		{
			return this.EvaluateRange(employee, firstDay, lastDay, commit, false, 0.0, 0);
		}

		internal override ComputeResult EvaluateRange(Employee employee, int firstDay, int lastDay, bool commit, bool stopEarly, double penaltyBound, int violationBound)
		{
			// Rescore asks this lambda for each day in firstDay..lastDay. It then shifts the
			// stored totals by the difference from the old day values and stores the new ones only
			// when commit is set.
			return employee.LengthTotals.Rescore(firstDay, lastDay, commit, day =>
			{
				double dayPenalty = 0.0;
				int dayHard = 0;
				Qualification[] limits = this.limitsByDay[day];
				if (limits != null)
				{
					foreach (TaskChain chain in employee.DayChains[day])
					{
						double length = LengthMinutes(chain);
						foreach (Qualification limit in limits)
						{
							double penalty = Check(limit, length);
							if (penalty >= 0)
							{
								dayPenalty += penalty;
								if (limit.IsHard)
								{
									dayHard++;
								}
							}
						}
					}
				}
				// The day's penalty sums every violated limit over all its chains. Only hard
				// limits count toward the hard tally.
				return (dayPenalty, dayHard);
			});
		}

		internal override string Name()
		{
			return "ShiftLength";
		}

		internal override string Title()
		{
			return "ShiftLength";
		}
	}
}
