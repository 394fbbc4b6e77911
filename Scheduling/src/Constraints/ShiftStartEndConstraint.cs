/*
 * Checks that every work chain of a day fits one of that day's start and end windows, and counts
 * one hard violation for each chain that does not. The constructor turns window rules into
 * absolute intervals per day. EvaluateRange keeps the per-day and total counts in the employee's
 * WindowTotals up to date. GetViolation and GetHtmlReport use Fits to list each chain.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NORRELIX.ScheduleSolver.Core;
using App.Rules;
using Scheduling;

namespace Constraints
{
	/// <summary>
	/// Shift start and end windows: on a day with windows every chain must fit one of them, or it
	/// counts one hard violation. State in the employee's WindowTotals.
	/// </summary>
	internal class ShiftStartEndConstraint : ConstraintBase
	{
		/// <summary>
		/// The windows of each day, null for a day without any.
		/// </summary>
		internal readonly ShiftInterval[][] ByDay;

		/// <summary>
		/// Day-specific windows take over their day; a general window fills the other days from
		/// its FirstDay to its LastDay (open ends when -1).
		/// </summary>
		internal ShiftStartEndConstraint(SchedulingPeriod period, List<ManualAssignment> windows)
		{
			// The day-specific pass runs first, so the general pass can skip days that already
			// have windows.
			this.ByDay = new ShiftInterval[period.DayCount][];
			bool[] hasDayWindow = new bool[period.DayCount];
			foreach (ManualAssignment window in windows)
			{
				if (window.DayIndex >= 0)
				{
					ArrayHelper.Append(this.ByDay, window.DayIndex, ToInterval(period, window.DayIndex, window));
					hasDayWindow[window.DayIndex] = true;
				}
			}
			foreach (ManualAssignment window in windows)
			{
				if (window.DayIndex < 0)
				{
					// Example: in a 7-day period, FirstDay -1 and LastDay 3 cover days 0 to 3.
					// Both ends must lie within the period.
					int first = window.FirstDay < 0 ? 0 : window.FirstDay;
					int last = window.LastDay < 0 ? period.DayCount - 1 : window.LastDay;
					for (int day = first; day <= last; day++)
					{
						if (!hasDayWindow[day])
						{
							ArrayHelper.Append(this.ByDay, day, ToInterval(period, day, window));
						}
					}
				}
			}
		}

		private static ShiftInterval ToInterval(SchedulingPeriod period, int day, ManualAssignment window)
		{
			// The window's times are added to the day's date, so a time past 24 hours falls on the
			// next day: MaxEnd 26:00 means 02:00 the next day.
			DateTime date = period.GetDate(day);
			return new ShiftInterval(date.Add(window.MinStart), date.Add(window.MaxStart), date.Add(window.MinEnd), date.Add(window.MaxEnd));
		}

		/// <summary>
		/// The day must have windows, which every caller checks first. A chain fits when any one
		/// window accepts its first start and last end.
		/// </summary>
		private bool Fits(int day, TaskChain chain)
		{
			foreach (ShiftInterval window in this.ByDay[day])
			{
				if (window.Fits(chain.FirstStart, chain.LastEnd))
				{
					return true;
				}
			}
			return false;
		}

		internal override string GetHtmlReport(Employee employee)
		{
			StringBuilder s = new StringBuilder("<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" class=\"cnstTbl\">");
			s.Append("<tr class=\"cnstHdr\"><td class=\"cnstHdrCell\">Satisfied</td><td class=\"cnstHdrCell\">Constraint</td><td class=\"cnstHdrCell\">Shift</td></tr>");
			for (int day = 0; day < this.ByDay.Length; day++)
			{
				if (this.ByDay[day] == null)
				{
					continue;
				}
				foreach (TaskChain chain in employee.DayChains[day])
				{
					// One row per chain, each listing all of the day's windows.
					s.Append("<tr><td style=\"text-align : center;\" class=\"ptrnTblCell\"><span class=\"" + (Fits(day, chain) ? "cnstTick" : "cnstCross") + "\"></span></td><td class=\"ptrnTblCell\">");
					foreach (ShiftInterval window in this.ByDay[day])
					{
						s.Append("Start " + window.EarliestStart.ToString("yyyy-MM-dd HH:mm") + " - " + window.LatestStart.ToString("HH:mm") + ", end " + window.EarliestEnd.ToString("HH:mm") + " - " + window.LatestEnd.ToString("yyyy-MM-dd HH:mm") + "<br/>");
					}
					s.Append("[Hard constraint].</td><td style=\"text-align : right;\" class=\"ptrnTblCell\">" + new DateTime(chain.FirstStart).ToString("HH:mm") + " - " + new DateTime(chain.LastEnd).ToString("HH:mm") + "</td></tr>");
				}
			}
			s.Append("</table>");
			return s.ToString();
		}

		internal override App.Rules.Constraint GetViolation(Employee employee, bool includeAll)
		{
			ComputeResult result = this.Evaluate(employee);
			// These windows carry no weight, so only the hard count decides whether anything is
			// reported.
			if (!includeAll && result.GetHardCount() == 0)
			{
				return null;
			}
			List<SessionRecord> records = new List<SessionRecord>();
			for (int day = 0; day < this.ByDay.Length; day++)
			{
				if (this.ByDay[day] == null)
				{
					continue;
				}
				foreach (TaskChain chain in employee.DayChains[day])
				{
					if (!Fits(day, chain))
					{
						SessionRecord record = new SessionRecord();
						record.SetIndex(day);
						record.SetSequence(day);
						record.SetDays(new[] { day });
						record.SetWeight(0);
						record.SetCode("Constraint");
						record.SetLabel("");
						record.SetKind("");
						record.SetBuilding("");
						record.SetOrigin(new DateTime(chain.FirstStart).ToString("HH:mm:ss") + " - " + new DateTime(chain.LastEnd).ToString("HH:mm:ss"));
						record.SetNotes("");
						record.SetLimit(0);
						records.Add(record);
					}
				}
			}
			// Null when every chain fits, even with includeAll.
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

		internal override ComputeResult EvaluateRange(Employee employee, int firstDay, int lastDay, bool commit, bool stopEarly, double penaltyBound, int violationBound)
		{
			Tally tally = employee.WindowTotals;
			// Starts from the stored total and corrects it day by day, so days outside the range
			// keep their stored counts. Example: a total of 5, a day stored at 2 and now at 0 give
			// 3.
			int totalHard = tally.TotalHardCount;
			for (int day = firstDay; day <= lastDay; day++)
			{
				int dayHard = 0;
				if (this.ByDay[day] != null)
				{
					foreach (TaskChain chain in employee.DayChains[day])
					{
						if (!Fits(day, chain))
						{
							dayHard++;
						}
					}
				}
				totalHard -= tally.DayHardCounts[day] - dayHard;
				if (commit)
				{
					// Without commit the corrected total is returned but nothing is stored, so the
					// counts can be tried for a change and left as they were.
					tally.DayHardCounts[day] = dayHard;
				}
			}
			if (commit)
			{
				tally.TotalHardCount = totalHard;
			}
			// The penalty is zero here, since these windows count only hard violations.
			return new ComputeResult(0.0, totalHard, false);
		}

		internal override string Name()
		{
			return "ShiftStartEndTime";
		}

		internal override string Title()
		{
			return "ShiftStartEndTime";
		}
	}
}
