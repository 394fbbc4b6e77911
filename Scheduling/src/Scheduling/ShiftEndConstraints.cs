/*
 * Scores how late or early an employee's work ends on each day against end-time limits. The
 * constructor builds a list of constraints per day, where day-specific inputs replace the general
 * ones for their day. EvaluateRange rescores days against the employee's Tally, shifting the
 * stored totals by each day's change and writing the new per-day values only on commit. Check is
 * shared by scoring, violation records and the report, so all three judge a day the same way.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NORRELIX.ScheduleSolver.Core;
using App.Rules;

namespace Scheduling
{
	internal class ShiftEndConstraints : ConstraintBase
	{
		#region Constructor
		/// <summary>
		/// Day-specific inputs, with DayIndex 0 or more, are placed first and mark their days.
		/// General inputs, with a negative DayIndex, then go to every unmarked day, so one specific
		/// input on a day shuts out all general ones there.
		/// </summary>
		internal ShiftEndConstraints(SchedulingPeriod period, List<TimeConstraintInput> inputs)
		{
			this.constraintsByDay = new TimeConstraint[period.DayCount][];
			bool[] hasDayConstraint = new bool[period.DayCount];
			foreach (TimeConstraintInput input in inputs)
			{
				int day = input.DayIndex;
				if (day >= 0 && this.AddForDay(period, day, input, this.constraintsByDay))
				{
					hasDayConstraint[day] = true;
				}
			}
			foreach (TimeConstraintInput generalInput in inputs)
			{
				if (generalInput.DayIndex < 0)
				{
					for (int i = 0; i < period.DayCount; i++)
					{
						if (!hasDayConstraint[i])
						{
							this.AddForDay(period, i, generalInput, this.constraintsByDay);
						}
					}
				}
			}
		}
		#endregion

		#region String method
		internal override string GetHtmlReport(Employee assignment)
		{
			SchedulingPeriod period = assignment.Definition.Period;
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" class=\"cnstTbl\">");
			stringBuilder.Append("<tr class=\"cnstHdr\">");
			stringBuilder.Append("<td class=\"cnstHdrCell\">Satisfied</td>");
			stringBuilder.Append("<td class=\"cnstHdrCell\">Constraint</td>");
			stringBuilder.Append("<td class=\"cnstHdrCell\">End</td>");
			stringBuilder.Append("</tr>");
			int dayCount = this.constraintsByDay.Length;
			for (int i = 0; i < dayCount; i++)
			{
				TimeConstraint[] constraints = this.constraintsByDay[i];
				if (constraints != null)
				{
					// Days without work are never checked, so they show a tick and a dash for the
					// end time.
					bool isEmpty = assignment.DayChains[i].Count == 0;
					for (int j = 0; j < constraints.Length; j++)
					{
						TimeConstraint constraint = constraints[j];
						stringBuilder.Append("<tr>");
						if (!isEmpty && this.Check(i, constraint, assignment).Violated)
						{
							stringBuilder.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\"><span class=\"cnstCross\"></span></td>");
						}
						else
						{
							stringBuilder.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\"><span class=\"cnstTick\"></span></td>");
						}
						stringBuilder.Append("<td class=\"ptrnTblCell\">");
						if (!string.IsNullOrEmpty(constraint.Label))
						{
							stringBuilder.Append("<i>" + constraint.Label + " (Date=" + period.GetDate(i).ToString("yyyy-MM-dd") + ")</i><br/>");
						}
						if (constraint.Kind == default(TaskLabel))
						{
							stringBuilder.Append("Max end  = ");
						}
						else
						{
							stringBuilder.Append("Min end  = ");
						}
						stringBuilder.Append(" " + constraint.EndTime.ToString("HH:mm"));
						if (constraint.IsHard)
						{
							stringBuilder.Append("<br/>[Hard constraint].");
						}
						else
						{
							stringBuilder.Append("<br/>[Soft constraint, weight=" + Format.Number(constraint.Weight) + ", function=" + Format.Text(constraint.Function) + "].");
						}
						stringBuilder.Append("</td>");
						if (!isEmpty)
						{
							DateTime dateTime = new DateTime(assignment.GetEndTicks(i));
							stringBuilder.Append("<td style=\"text-align : right;\" class=\"ptrnTblCell\">");
							stringBuilder.Append(" " + dateTime.ToString("HH:mm"));
							stringBuilder.Append("</td>");
						}
						else
						{
							stringBuilder.Append("<td style=\"text-align : right;\" class=\"ptrnTblCell\">-</td>");
						}
						stringBuilder.Append("</tr>");
					}
				}
			}
			stringBuilder.Append("</table>");
			return stringBuilder.ToString();
		}
		#endregion

		#region Methods
		internal override App.Rules.Constraint GetViolation(Employee assignment, bool always)
		{
			// Evaluate commits, so the tally is refreshed first. No result is returned for zero
			// penalty and no hard break unless always is set.
			ComputeResult result = this.Evaluate(assignment);
			if (!always && FloatComparer.AreEqual(result.GetPenalty(), 0.0) && result.GetHardCount() == 0)
			{
				return null;
			}
			List<SessionRecord> records = new List<SessionRecord>();
			int dayCount = assignment.Definition.Period.DayCount;
			for (int i = 0; i < dayCount; i++)
			{
				TimeConstraint[] constraints = this.constraintsByDay[i];
				if (constraints != null && assignment.DayChains[i].Count != 0)
				{
					for (int j = 0; j < constraints.Length; j++)
					{
						TimeConstraint constraint = constraints[j];
						TimeCheck check = this.Check(i, constraint, assignment);
						if (check.Violated)
						{
							SessionRecord record = new SessionRecord();
							record.SetIndex(i);
							record.SetSequence(i);
							record.SetDays(new int[]
							{
								i
							});
							record.SetWeight(constraint.Weight);
							record.SetCode(constraint.IsHard ? "Constraint" : Format.Text(constraint.Function));
							record.SetLabel((constraint.Label == null) ? "" : constraint.Label);
							record.SetKind(Format.Text(constraint.Kind));
							record.SetBuilding(constraint.EndTime.ToString("HH:mm:ss"));
							record.SetOrigin(new DateTime(assignment.GetEndTicks(i)).ToString("HH:mm:ss"));
							record.SetNotes("");
							record.SetLimit(check.Penalty);
							records.Add(record);
						}
					}
				}
			}
			if (records.Count != 0)
			{
				return new App.Rules.Constraint(this.Title(), result.GetPenalty(), records.ToArray());
			}
			return null;
		}

		internal override ComputeResult Evaluate(Employee assignment)
		{
			// Rescores every day and commits the result.
			return this.EvaluateRange(assignment, 0, assignment.Solution.Problem.DayCount - 1, true);
		}

		internal override ComputeResult EvaluateRange(Employee assignment, int fromDay, int toDay, bool commit)
		{
			return this.EvaluateRange(assignment, fromDay, toDay, commit, false, 0.0, 0);
		}

		internal override ComputeResult EvaluateRange(Employee assignment, int fromDay, int toDay, bool commit, bool useInitial, double lowerBound, int lowerBoundHard)
		{
			// Starts from the stored totals and swaps each day's old share for its new one. A
			// total of 50, a stored day penalty of 10 and a new one of 4 give 44.
			Tally tally = assignment.Totals;
			double totalPenalty = tally.TotalPenalty;
			int totalHard = tally.TotalHardCount;
			for (int i = fromDay; i <= toDay; i++)
			{
				double dayPenalty = 0.0;
				int dayHard = 0;
				// A day without work scores zero, which clears anything it held.
				if (assignment.DayChains[i].Count > 0)
				{
					TimeConstraint[] constraints = this.constraintsByDay[i];
					// A worked day with no constraints keeps its stored values and leaves the
					// totals unchanged.
					if (constraints == null)
					{
						continue;
					}
					for (int j = 0; j < constraints.Length; j++)
					{
						TimeConstraint constraint = constraints[j];
						TimeCheck check = this.Check(i, constraint, assignment);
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
				totalPenalty -= (tally.DayPenalties[i] - dayPenalty);
				totalHard -= (tally.DayHardCounts[i] - dayHard);
				if (commit)
				{
					tally.DayPenalties[i] = dayPenalty;
					tally.DayHardCounts[i] = dayHard;
				}
			}
			// Without commit the tally is untouched, so trial moves can be scored and then
			// dropped.
			if (commit)
			{
				tally.TotalPenalty = totalPenalty;
				tally.TotalHardCount = totalHard;
			}
			return new ComputeResult(totalPenalty, totalHard, false);
		}

		private TimeCheck Check(int day, TimeConstraint constraint, Employee assignment)
		{
			bool violated = false;
			double penalty = 0.0;
			double minutes = 0.0;
			long endTicks = assignment.GetEndTicks(day);
			// The default Kind is a latest end and any other kind an earliest end; landing exactly
			// on the limit is no violation. The gap is cut to whole minutes of 600,000,000 ticks,
			// so 90 seconds late gives 1 minute, while 30 seconds late is still a violation scored
			// with ComputePenalty(0).
			if (constraint.Kind == default(TaskLabel))
			{
				if (endTicks > constraint.EndTime.Ticks)
				{
					minutes = (double)((endTicks - constraint.EndTime.Ticks) / 600000000L);
					penalty = constraint.ComputePenalty(minutes);
					violated = true;
				}
			}
			else if (endTicks < constraint.EndTime.Ticks)
			{
				minutes = (double)((constraint.EndTime.Ticks - endTicks) / 600000000L);
				penalty = constraint.ComputePenalty(minutes);
				violated = true;
			}
			return new TimeCheck(violated, penalty, minutes);
		}
		#endregion

		/// <summary>
		/// Indexed by day; null for days without constraints.
		/// </summary>
		private readonly TimeConstraint[][] constraintsByDay;
		private bool AddForDay(SchedulingPeriod period, int dayIndex, TimeConstraintInput input, TimeConstraint[][] array)
		{
			// The limit is that day's date plus EndOffset, so an offset of 17 h 30 min gives 17:30
			// on that day. Only soft weights widen the weight range, and the method always returns
			// true.
			DateTime endTime = period.GetDate(dayIndex).Add(input.EndOffset);
			TimeConstraint constraint = new TimeConstraint(input.Weight, input.Function, input.Label, input.Kind, endTime, input.IsHard);
			ArrayHelper.Append(array, dayIndex, constraint);
			if (!constraint.IsHard)
			{
				period.UpdateWeightRange(constraint.Weight);
			}
			return true;
		}

		internal override string Name()
		{
			return "ShiftEndTime";
		}

		internal override string Title()
		{
			return "ShiftEndTime";
		}
	}
}
