/*
 * Checks each day's start time against that day's earliest or latest start limits and scores it.
 * The constructor builds the limits per day: day-specific inputs first, then general inputs fill
 * every day that has none of its own. EvaluateRange rescores a range of days through
 * StartTotals.Rescore with a per-day callback. GetViolation and GetHtmlReport run the same Check
 * again to list the days that break a limit.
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
	/// Earliest and latest start times of the day's first shift; the counterpart of
	/// ShiftEndConstraints, with its state in the employee's StartTotals.
	/// </summary>
	internal class ShiftStartConstraints : ConstraintBase
	{
		/// <summary>
		/// The limits of each day, null for a day without any; a day may hold several.
		/// </summary>
		private readonly TimeConstraint[][] constraintsByDay;

		internal ShiftStartConstraints(SchedulingPeriod period, List<TimeConstraintInput> inputs)
		{
			this.constraintsByDay = new TimeConstraint[period.DayCount][];
			bool[] hasDayConstraint = new bool[period.DayCount];
			foreach (TimeConstraintInput input in inputs)
			{
				// A DayIndex must lie within the period, or indexing the day arrays throws.
				if (input.DayIndex >= 0)
				{
					this.AddForDay(period, input.DayIndex, input);
					hasDayConstraint[input.DayIndex] = true;
				}
			}
			// This runs as a second pass so that day-specific inputs are known before the general
			// ones fill in. General inputs cover all days without an end range, and several of
			// them stack on the same day.
			foreach (TimeConstraintInput input in inputs)
			{
				if (input.DayIndex < 0)
				{
					for (int i = 0; i < period.DayCount; i++)
					{
						if (!hasDayConstraint[i])
						{
							this.AddForDay(period, i, input);
						}
					}
				}
			}
		}

		private void AddForDay(SchedulingPeriod period, int day, TimeConstraintInput input)
		{
			// The limit is an absolute time: the day's date plus the input's offset, so it
			// compares directly with the start ticks.
			TimeConstraint constraint = new TimeConstraint(input.Weight, input.Function, input.Label, input.Kind, period.GetDate(day).Add(input.EndOffset), input.IsHard);
			ArrayHelper.Append(this.constraintsByDay, day, constraint);
			if (!constraint.IsHard)
			{
				// Only soft limits widen the period's weight range.
				period.UpdateWeightRange(constraint.Weight);
			}
		}

		internal override string GetHtmlReport(Employee employee)
		{
			SchedulingPeriod period = employee.Solution.Problem;
			StringBuilder s = new StringBuilder("<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" class=\"cnstTbl\">");
			s.Append("<tr class=\"cnstHdr\"><td class=\"cnstHdrCell\">Satisfied</td><td class=\"cnstHdrCell\">Constraint</td><td class=\"cnstHdrCell\">Start</td></tr>");
			for (int i = 0; i < this.constraintsByDay.Length; i++)
			{
				TimeConstraint[] constraints = this.constraintsByDay[i];
				if (constraints == null)
				{
					continue;
				}
				// A day without chains shows a tick and "-" as its start, since it has no start to
				// check.
				bool isEmpty = employee.DayChains[i].Count == 0;
				foreach (TimeConstraint constraint in constraints)
				{
					bool violated = !isEmpty && this.Check(i, constraint, employee).Violated;
					s.Append("<tr><td style=\"text-align : center;\" class=\"ptrnTblCell\"><span class=\"" + (violated ? "cnstCross" : "cnstTick") + "\"></span></td>");
					s.Append("<td class=\"ptrnTblCell\">");
					if (!string.IsNullOrEmpty(constraint.Label))
					{
						s.Append("<i>" + constraint.Label + " (Date=" + period.GetDate(i).ToString("yyyy-MM-dd") + ")</i><br/>");
					}
					// Assigned is a latest start; any other kind is an earliest start.
					s.Append((constraint.Kind == TaskLabel.Assigned ? "Max start = " : "Min start = ") + constraint.EndTime.ToString("HH:mm"));
					s.Append(constraint.IsHard ? "<br/>[Hard constraint]." : "<br/>[Soft constraint, weight=" + Format.Number(constraint.Weight) + ", function=" + Format.Text(constraint.Function) + "].");
					s.Append("</td><td style=\"text-align : right;\" class=\"ptrnTblCell\">" + (isEmpty ? "-" : new DateTime(employee.GetStartTicks(i)).ToString("HH:mm")) + "</td></tr>");
				}
			}
			s.Append("</table>");
			return s.ToString();
		}

		internal override App.Rules.Constraint GetViolation(Employee employee, bool includeAll)
		{
			ComputeResult result = this.Evaluate(employee);
			// With includeAll false, nothing is reported when the penalty is zero, up to float
			// tolerance, and no hard limit is broken.
			if (!includeAll && FloatComparer.AreEqual(result.GetPenalty(), 0.0) && result.GetHardCount() == 0)
			{
				return null;
			}
			List<SessionRecord> records = new List<SessionRecord>();
			for (int i = 0; i < this.constraintsByDay.Length; i++)
			{
				TimeConstraint[] constraints = this.constraintsByDay[i];
				if (constraints == null || employee.DayChains[i].Count == 0)
				{
					continue;
				}
				foreach (TimeConstraint constraint in constraints)
				{
					TimeCheck check = this.Check(i, constraint, employee);
					if (check.Violated)
					{
						SessionRecord record = new SessionRecord();
						record.SetIndex(i);
						record.SetSequence(i);
						record.SetDays(new int[] { i });
						record.SetWeight(constraint.Weight);
						record.SetCode(constraint.IsHard ? "Constraint" : Format.Text(constraint.Function));
						record.SetLabel(constraint.Label ?? "");
						record.SetKind(Format.Text(constraint.Kind));
						// The record's Building holds the limit and Origin holds the actual start,
						// both as times of day; Limit holds the day's penalty for this limit.
						record.SetBuilding(constraint.EndTime.ToString("HH:mm:ss"));
						record.SetOrigin(new DateTime(employee.GetStartTicks(i)).ToString("HH:mm:ss"));
						record.SetNotes("");
						record.SetLimit(check.Penalty);
						records.Add(record);
					}
				}
			}
			// Null when no day breaks a limit, even with includeAll.
			return records.Count == 0 ? null : new App.Rules.Constraint(this.Title(), result.GetPenalty(), records.ToArray());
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
		/// Like ShiftEndConstraints: each day's stored values are swapped for the new ones.
		/// </summary>
		internal override ComputeResult EvaluateRange(Employee employee, int firstDay, int lastDay, bool commit, bool stopEarly, double penaltyBound, int violationBound)
		{
			// The callback gives a day's penalty and hard count. A day without limits or without
			// chains gives zero for both.
			return employee.StartTotals.Rescore(firstDay, lastDay, commit, i =>
			{
				double dayPenalty = 0.0;
				int dayHard = 0;
				TimeConstraint[] constraints = this.constraintsByDay[i];
				if (constraints != null && employee.DayChains[i].Count > 0)
				{
					foreach (TimeConstraint constraint in constraints)
					{
						TimeCheck check = this.Check(i, constraint, employee);
						if (check.Violated)
						{
							dayPenalty += check.Penalty;
							if (constraint.IsHard)
							{
								dayHard++;
							}
						}
					}
				}
				return (dayPenalty, dayHard);
			});
		}

		/// <summary>
		/// A start after a latest start, or before an earliest one, is late or early by whole
		/// minutes.
		/// </summary>
		private TimeCheck Check(int day, TimeConstraint constraint, Employee employee)
		{
			long startTicks = employee.GetStartTicks(day);
			long limit = constraint.EndTime.Ticks;
			// For a latest start the deviation is how far the start is after the limit; for an
			// earliest start, how far it is before it.
			long deviation = constraint.Kind == TaskLabel.Assigned ? startTicks - limit : limit - startTicks;
			if (deviation <= 0)
			{
				return new TimeCheck(false, 0.0, 0.0);
			}
			// Integer division drops the seconds: a start 90 seconds late counts as 1 minute, and
			// one 59 seconds late as 0. Example: a latest start of 08:00, a start at 08:20 and
			// linear weight 2 give 20 minutes and a penalty of 40.
			double minutes = (double)(deviation / TimeSpan.TicksPerMinute);
			return new TimeCheck(true, constraint.ComputePenalty(minutes), minutes);
		}

		internal override string Name()
		{
			return "ShiftStartTime";
		}

		internal override string Title()
		{
			return "ShiftStartTime";
		}
	}
}
