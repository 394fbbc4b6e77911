/*
 * Scores minimum and maximum workload limits over day ranges for one employee schedule. Groups in
 * the schedule's GroupTable each cover a day range and hold per-day buckets, a running workload,
 * and a stored penalty total and hard-violation count, and every rule in a group is tested against
 * that group's workload. EvaluateRange refreshes the buckets for the days in range, adjusts each
 * touched group's workload incrementally and rescores its rules, while groups outside the range
 * contribute their stored totals. GetViolation runs Evaluate first and then lists failing rules,
 * and GetHtmlReport shows the stored workloads as they stand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Scheduling;
using App.Rules;
using NORRELIX.ScheduleSolver.Core;

namespace Constraints
{
	internal class WorkloadConstraint : ConstraintBase
	{
		/// <summary>
		/// Supplies dates for the report and the weight range that AddRule widens.
		/// </summary>
		private readonly SchedulingPeriod period;

		internal override string Title()
		{
			return "Workload";
		}

		internal override string Name()
		{
			return "Workload";
		}

		// List of costs functions
		internal WorkloadRule[] rules = new WorkloadRule[0];

		internal WorkloadConstraint(SchedulingPeriod timeLine)
		{
			period = timeLine;
		}

		/// <summary>
		/// Add a new Workload constraint object.
		/// </summary>
		/// <param name="workload">Constraint object</param>
		internal void AddRule(WorkloadRule workload)
		{
			TaskCategory unit = workload.Function;

			// Only the Warning, Highlight and Neutral functions widen the period's weight range,
			// but every rule is stored regardless of its function.
			if (unit == TaskCategory.Warning || unit == TaskCategory.Highlight || unit == TaskCategory.Neutral)
			{
				period.UpdateWeightRange(workload.Weight);
			}

			// Overall storage
			System.Array.Resize(ref rules, rules.Length + 1);
			rules[rules.Length - 1] = workload;
		}

		/// <summary>
		///  HTML constraint reports.
		/// </summary>
		/// <param name="scheduleSolution">Schedule object.</param>
		/// <returns>HTML text.</returns>
		internal override string GetHtmlReport(Employee scheduleSolution)
		{
			if (rules.Length == 0)
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();
			sb.Append("<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" class=\"cnstTbl\">");

			// Header row
			sb.Append("<tr class=\"cnstHdr\">");
			sb.Append("<td class=\"cnstHdrCell\">Satisfied</td>");
			sb.Append("<td class=\"cnstHdrCell\">Workload</td>");
			sb.Append("<td class=\"cnstHdrCell\">Units</td>");
			sb.Append("</tr>");

			// Each constraint on a single row
			for (int i = 0; i < scheduleSolution.WorkloadTable.Groups.Length; i++)
			{
				// cst is the group's stored workload, not a penalty, and every rule in the group
				// is compared against this same value.
				WorkloadGroup rs = scheduleSolution.WorkloadTable.Groups[i];
				double cst = scheduleSolution.WorkloadTable.Weights[i];

				foreach (WorkloadRule cond in rs.Rules)
				{
					sb.Append("<tr>");

					// Constraint failed?
					bool failed = false;
					// Assigned marks a maximum and Unassigned a minimum. Any other kind is never
					// marked failed here.
					if (cond.Kind == TaskLabel.Assigned)
					{
						if (FloatComparer.IsGreaterThan(cst, cond.Limit))
						{
							failed = true;
						}
					}
					else if (cond.Kind == TaskLabel.Unassigned)
					{
						if (FloatComparer.IsLessThan(cst, cond.Limit))
						{
							failed = true;
						}
					}

					if (failed)
					{
						sb.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\"><span class=\"cnstCross\"></span></td>");
					}
					else
					{
						sb.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\"><span class=\"cnstTick\"></span></td>");
					}

					// Constraint description
					sb.Append("<td class=\"ptrnTblCell\">");
					if (!string.IsNullOrEmpty(cond.Label))
					{
						sb.Append("<i>" + cond.Label + "</i><br/>");
					}
					if (cond.Kind == TaskLabel.Assigned)
					{
						sb.Append("Max ");
					}
					else
					{
						sb.Append("Min ");
					}

					// The limit is shown both as a plain number and as a duration.
					sb.Append(Format.Number(cond.Limit) + " [" + Format.Duration(cond.Limit) + "] workload");

					// A negative ResourceIndex means the rule measures general worked time, so no
					// resource name is printed.
					if (cond.ResourceIndex >= 0)
					{
						sb.Append(" (ResourceID='" + scheduleSolution.Solution.Problem.GetResourceName(cond.ResourceIndex) + "')");
					}

					sb.Append("<br/>between " + period.GetDate(cond.FirstDay).ToString("yyyy-MM-dd") + " to " + period.GetDate(cond.LastDay).ToString("yyyy-MM-dd"));

					if (cond.IsHard)
					{
						sb.Append("<br/>Hard Constraint");
					}
					else
					{
						sb.Append("<br/>Soft constraint, weight=" + Format.Number(cond.Weight) + ", func.=" + Format.Text(cond.Function));
					}
					if (cond.ByShiftEnd)
					{
						sb.Append(" [By shift end time].");
					}
					sb.Append("</td>");

					// Cost
					sb.Append("<td style=\"text-align : right;\" class=\"ptrnTblCell\">" + Format.Number(cst) + " [" + Format.Duration(cst) + "]</td>");
					sb.Append("</tr>");
				}
			}

			sb.Append("</table>");

			return sb.ToString();
		}

		/// <summary>
		/// Create a list of detailed constraint costs for a schedule.
		/// </summary>
		/// <param name="schedule">Schedule object.</param>
		/// <returns>Detailed constraint costs.</returns>
		internal override Constraint GetViolation(Employee schedule, bool includeAll)
		{
			// Evaluate applies its changes, so the group workloads and buckets read below are
			// current.
			ComputeResult cost = Evaluate(schedule);
			// Important!!
			if (!includeAll && FloatComparer.AreEqual(cost.GetPenalty(), 0.0) && cost.GetHardCount() == 0)
			{
				return null;
			}

			List<SessionRecord> items = new List<SessionRecord>();
			SchedulingPeriod timeline = schedule.Solution.Problem;
			GroupTable subTot = schedule.WorkloadTable;

			for (int i = 0; i < schedule.WorkloadTable.Groups.Length; i++)
			{
				WorkloadGroup ws = subTot.Groups[i];
				double units = subTot.Weights[i];

				foreach (WorkloadRule cond in ws.Rules)
				{
					List<int> indices = new List<int>();

					double cst = 0.0;
					bool failed = false;
					if (cond.Kind == TaskLabel.Assigned)
					{
						// For example, with Limit=40 and units=45, the rule is charged
						// ComputePenalty(5). Only days with a positive bucket are listed, meaning
						// the days that added workload.
						if (FloatComparer.IsGreaterThan(units, cond.Limit))
						{
							cst = cond.ComputePenalty(units - cond.Limit);
							failed = true;
							for (int index = cond.FirstDay; index <= cond.LastDay; index++)
							{
								// Buckets are offset from the group's first day, so the rule's
								// days must lie inside its group's range.
								if (FloatComparer.IsGreaterThan(subTot.Buckets[i][index - ws.FirstDay], 0.0))
								{
									indices.Add(index);
								}
							}
						}
					}
					else
					{
						if (FloatComparer.IsLessThan(units, cond.Limit))
						{
							// For example, with Limit=30 and units=24, the rule is charged
							// ComputePenalty(6). Every day of the rule's range, clipped to the
							// period, is listed.
							cst = cond.ComputePenalty(cond.Limit - units);
							failed = true;
							for (int index = cond.FirstDay, e = Math.Min(cond.LastDay, timeline.DayCount - 1); index <= e; index++)
							{
								indices.Add(index);
							}
						}
					}

					if (failed)
					{
						// Generate a cost item
						SessionRecord item = new SessionRecord();
						item.SetIndex(cond.FirstDay);
						item.SetSequence(cond.LastDay);
						item.SetDays(indices.ToArray());
						item.SetWeight(cond.Weight);
						// Hard rules carry the code "Constraint" in place of a function name.
						item.SetCode(cond.IsHard ? "Constraint" : Format.Text(cond.Function));
						item.SetLabel(cond.Label == null ? "" : cond.Label);
						item.SetKind(Format.Text(cond.Kind));
						item.SetBuilding(Format.Number(cond.Limit));
						item.SetOrigin(Format.Number(units));
						item.SetKey(WorkloadRule.MeasureName(cond.Measure));
						item.SetLimit(cst);
						item.SetNotes(cond.Note);
						items.Add(item);
					}
				}
			}

			// When no rule failed, the result is null even if includeAll is set.
			if (items.Count == 0)
			{
				return null;
			}
			return new Constraint(Name(), cost.GetPenalty(), items.ToArray());
		}

		internal override ComputeResult Evaluate(Employee schedule)
		{
			return EvaluateRange(schedule, 0, schedule.Solution.Problem.DayCount - 1, true);
		}

		internal override ComputeResult EvaluateRange(Employee schedule, int startIndex, int endIndex, bool forceApplyCostChanges)
		{
			return EvaluateRange(schedule, startIndex, endIndex, forceApplyCostChanges, false, 0.0, 0);
		}

		internal override ComputeResult EvaluateRange(Employee schedule, int startIndex, int endIndex, bool forceApplyCostChanges, bool earlyExit, double penaltyToExceed, int noOfPenaltiesToExceed)
		{
			// The cost is rebuilt from zero on each call, using the stored totals for untouched
			// groups and fresh scores for the rest.
			double cost = 0.0;
			int noOfUnitsExceeded = 0;
			GroupTable subTot = schedule.WorkloadTable;

			for (int geIndex = 0; geIndex < subTot.Groups.Length; geIndex++)
			{
				WorkloadGroup ws = subTot.Groups[geIndex];

				int endInd = endIndex;
				// For groups flagged ExtendsToNextDay, the scan reaches one day further, provided
				// that day is still inside the period.
				if (ws.ExtendsToNextDay && (endInd + 1) < schedule.Solution.Problem.DayCount)
				{
					endInd++;
				}
				// The group is skipped when the range lies wholly outside it, either starting
				// after its last day or ending, after any extension, before its first day. Its
				// stored total and count are then used as they are.
				if (startIndex > ws.LastDay || (startIndex < ws.FirstDay) && (endInd < ws.FirstDay))
				{
					cost += subTot.Totals[geIndex];
					noOfUnitsExceeded += subTot.Counts[geIndex];
					// Exits early once hard violations exceed the threshold, or equal it while the
					// cost is at least penaltyToExceed. For example, with thresholds of 1 and
					// 10.0, a running count of 1 and a cost of 12 returns with the flag set.
					if (earlyExit && (noOfUnitsExceeded > noOfPenaltiesToExceed || (noOfUnitsExceeded == noOfPenaltiesToExceed && FloatComparer.IsGreaterOrEqual(cost, penaltyToExceed))))
					{
						return new ComputeResult(cost, noOfUnitsExceeded, true);
					}
					continue;
				}

				// The workload is updated incrementally from the stored group value: each scanned
				// day swaps its old bucket for its new contribution.
				double workload = subTot.Weights[geIndex];
				int index = startIndex;
				while (index <= endInd)
				{
					// Days before the group are not scanned; the index jumps straight to the
					// group's first day.
					if (index < ws.FirstDay)
					{
						index = ws.FirstDay;
						continue;
					}

					if (index > ws.LastDay)
					{
						break;
					}

					// Remove the existing values
					workload -= Math.Max(subTot.Buckets[geIndex][index - ws.FirstDay], 0.0);

					// Get the workload contribution for each day
					double nat;
					// A negative ResourceIndex selects general worked time; otherwise the workload
					// for that resource is used.
					if (ws.ResourceIndex < 0)
					{
						nat = schedule.GetWorkedTime(index);
					}
					else
					{
						nat = schedule.GetWorkload(index, ws.ResourceIndex);
					}
					// Non-positive workload is not added but is still stored in the bucket, and it
					// is not subtracted again on a later pass.
					if (nat > 0.0)
					{
						workload += nat;
					}

					// Store the items which contribute to this total
					if (forceApplyCostChanges)
					{
						// Buckets change only when applying, so after a trial the next evaluation
						// still subtracts the values that were actually counted.
						subTot.Buckets[geIndex][index - ws.FirstDay] = nat;
					}
					index++;
				}
				if (forceApplyCostChanges)
				{
					// The stored total and count are cleared here and rebuilt by the failing rules
					// below. Without forceApplyCostChanges, the group's stored values stay
					// untouched.
					subTot.Totals[geIndex] = 0;
					subTot.Counts[geIndex] = 0;

					// Update values
					subTot.Weights[geIndex] = workload;
				}

				// Process each constraint ...
				for (int conInd = 0; conInd < ws.Rules.Length; conInd++)
				{
					double newCost = 0.0;
					int exceededUnits = 0;

					WorkloadRule cond = ws.Rules[conInd];

					bool failed = false;
					// Assigned rules penalise an excess and all others a shortfall. Only hard
					// rules add to the violation count; soft rules add cost alone.
					if (cond.Kind == TaskLabel.Assigned)
					{
						if (FloatComparer.IsGreaterThan(workload, cond.Limit))
						{
							// Constraint failed, compute increment ...
							newCost = cond.ComputePenalty(workload - cond.Limit);
							failed = true;
							if (cond.IsHard)
							{
								exceededUnits = 1;
							}
						}
					}
					else
					{
						if (FloatComparer.IsLessThan(workload, cond.Limit))
						{
							// Constraint failed, compute increment ...
							newCost = cond.ComputePenalty(cond.Limit - workload);
							failed = true;
							if (cond.IsHard)
							{
								exceededUnits = 1;
							}
						}
					}

					if (failed)
					{
						// Apply cost change
						if (forceApplyCostChanges)
						{
							subTot.Totals[geIndex] += newCost;
							subTot.Counts[geIndex] += exceededUnits;
						}
						cost += newCost;
						noOfUnitsExceeded += exceededUnits;

						if (earlyExit)
						{
							// When the thresholds are reached, the returned cost covers only the
							// groups and rules processed so far.
							if (noOfUnitsExceeded > noOfPenaltiesToExceed || (noOfUnitsExceeded == noOfPenaltiesToExceed && FloatComparer.IsGreaterOrEqual(cost, penaltyToExceed)))
							{
								return new ComputeResult(cost, noOfUnitsExceeded, true);
							}
						}
					}
				}
			}

			// The flag is false when every group was scored without an early exit.
			return new ComputeResult(cost, noOfUnitsExceeded, false);
		}

		/// <summary>
		/// A day range whose rules all share one workload total. Its measure, resource and next-day
		/// extension are fixed when it is constructed.
		/// </summary>
		internal class WorkloadGroup
		{
			internal readonly int FirstDay;
			internal readonly int LastDay;
			internal WorkloadRule[] Rules;
			internal readonly WorkloadRule.WorkloadMeasure Measure;
			internal readonly bool ExtendsToNextDay;
			internal readonly int ResourceIndex;

			/// <summary>
			/// Contructor a subtotal collection
			/// </summary>
			/// <param name="startDay">Subtotal start day.</param>
			/// <param name="endDay">Subtotal end day.</param>
			/// <param name="measure">Workload measure.</param>
			internal WorkloadGroup(int startDay, int endDay, WorkloadRule.WorkloadMeasure measure, int length, bool lengthIncludesEnd, int resourceIndex)
			{
				FirstDay = startDay;
				LastDay = endDay;
				Measure = measure;
				// Set from lengthIncludesEnd, this makes EvaluateRange rescan one day past the
				// requested end for this group.
				ExtendsToNextDay = lengthIncludesEnd;
				Rules =  new WorkloadRule[0];
				ResourceIndex = resourceIndex;
			}

			/// <summary>
			/// Add a constraint to the subtotal collection.
			/// </summary>
			/// <param name="schCondObj">Schedule condition object</param>
			internal void AddRule(WorkloadRule schCondObj)
			{
				// Each added rule is scored in EvaluateRange against the group's shared workload.
				ArrayHelper.Append<WorkloadRule>(ref Rules, schCondObj);
			}
		}
	}
}
