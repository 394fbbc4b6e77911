using System;
using System.Collections.Generic;
using System.Text;

using Scheduling;
using App.Rules;
using NORRELIX.ScheduleSolver.Core;

namespace Constraints
{
	/// <summary>  
	/// WeightedSkillss describe how to assign points to Skill use and non-use. These are 'soft' constraints. 
	/// </summary>
	internal class WeightedSkillsConstraint : ConstraintBase
	{
		internal override string Title()
		{
			return "WeightedSkills";
		}

		internal override string Name()
		{
			return "WeightedSkills";
		}

		// Lists of Skill conditions and WeightedSkills      
		private ResourceEntry[] usingPenalties = new ResourceEntry[0];
		private ResourceEntry[] notUsingPenalties = new ResourceEntry[0];

		/// <summary>
		/// Report on the costs arising from individual constraint objects.
		/// </summary>
		/// <param name="scheduleSolution">Schedule object.</param>
		/// <returns> HTML text (inside span and div tags). </returns>
		internal override string GetHtmlReport(Employee scheduleSolution)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" class=\"cnstTbl\">");

			// Header row
			sb.Append("<tr class=\"cnstHdr\">");
			sb.Append("<td class=\"cnstHdrCell\">Skill</td>");
			sb.Append("<td class=\"cnstHdrCell\">Penalty for using</td>");
			sb.Append("<td class=\"cnstHdrCell\">Penalty for not using</td>");
			sb.Append("</tr>");

			// Each constraint on a single row
			foreach (KeyValuePair<int, ResourceEntry> entry in scheduleSolution.Definition.GetSkills())
			{
				ResourceEntry skillDef = entry.Value;

				sb.Append("<tr>");

				// Constraint description
				sb.Append("<td style=\"text-align : left;\" class=\"ptrnTblCell\">" + skillDef.ResourceName + "</td>");

				// Penalty
				sb.Append("<td style=\"text-align : right;\" class=\"ptrnTblCell\">" + Format.Number(skillDef.Minimum) + "</td>");
				sb.Append("<td style=\"text-align : right;\" class=\"ptrnTblCell\">" + Format.Number(skillDef.Maximum) + "</td>");
				sb.Append("</tr>");
			}

			sb.Append("</table>");

			return sb.ToString();
		}


		/// <summary>
		/// Compute the costs arising from individual constraint objects.
		/// </summary>
		/// <param name="sol">Schedule object.</param>
		/// <returns> cost array.</returns>
		internal override Constraint GetViolation(Employee sol, bool includeAll)
		{
			ComputeResult cost = Evaluate(sol);
			// Important!!
			if (!includeAll && FloatComparer.AreEqual(cost.GetPenalty(), 0.0) && cost.GetHardCount() == 0)
			{
				return null;
			}

			List<SessionRecord> items = new List<SessionRecord>();

			// Cycle through shifts ...
			int dayCount = sol.Definition.Period.DayCount;
			// Scans every day and ignores the stored day costs, so the records come straight from
			// the current chains.
			for (int day = 0; day < dayCount; day++)
			{
				List<TaskChain> shiftList = sol.DayChains[day];
				for (int shiftIndex = 0; shiftIndex < shiftList.Count; shiftIndex++)
				{
					TaskChain shift = shiftList[shiftIndex];

					// Check for the use of List1 skills, add points to cost
					for (int skillIndex = 0; skillIndex < usingPenalties.Length; skillIndex++)
					{
						ResourceEntry skillDef = usingPenalties[skillIndex];
						int skillId = skillDef.Order;
						if (shift.ContainsSkill(skillId))
						{
							double cst = skillDef.Minimum;
							double cst2 = cst;

							// Generate a cost item
							SessionRecord item = new SessionRecord();
							item.SetIndex(day);
							item.SetSequence(day);
							item.SetDays(new int[] { day });
							item.SetWeight(cst);
							item.SetCode("Constant");
							item.SetLabel("Penalty for using skill " + skillDef.ResourceName);
							item.SetKind(Format.Text(TaskLabel.Unassigned));
							item.SetBuilding("0");
							item.SetOrigin("");
							item.SetKey("");
							item.SetLimit(cst2);
							items.Add(item);
							// Only the first matching skill is charged per shift, matching the
							// break in EvaluateRangeCore; with usingPenalties sorted highest
							// first, that is the largest penalty.
							break;
						}
					}

					// Check for the non-use of List2 skills, add points to cost
					for (int skillIndex = 0; skillIndex < notUsingPenalties.Length; skillIndex++)
					{
						ResourceEntry skillDef = notUsingPenalties[skillIndex];
						int skillId = skillDef.Order;
						// Every required skill the shift lacks is charged separately, so missing
						// two skills adds both penalties.
						if (!shift.ContainsSkill(skillId))
						{
							double cst = skillDef.Maximum;
							double cst2 = cst;

							// Generate a cost item
							SessionRecord item = new SessionRecord();
							item.SetIndex(day);
							item.SetSequence(day);
							item.SetDays(new int[] { day });
							item.SetWeight(cst);
							item.SetCode("Constant");
							item.SetLabel("Penalty for not using skill " + skillDef.ResourceName);
							item.SetKind(Format.Text(TaskLabel.Unassigned));
							item.SetBuilding("0");
							item.SetOrigin("");
							item.SetKey("");
							item.SetLimit(cst2);
							items.Add(item);
						}
					}
				}
			}

			if (items.Count == 0)
			{
				return null;
			}
			return new Constraint(Name(), cost.GetPenalty(), items.ToArray());
		}

		/// <summary>
		/// Initialises and computes the total shift skills penalty cost for the entire
		///  Schedule.
		/// </summary>
		/// <returns>Cost.</returns>
		internal override ComputeResult Evaluate(Employee sol)
		{
			return EvaluateRange(sol, 0, sol.Solution.Problem.DayCount - 1, true);
		}

		internal override ComputeResult EvaluateRange(Employee sol, int startIndex, int endIndex, bool forceApplyCostChanges)
		{
			return EvaluateRange(sol, startIndex, endIndex, forceApplyCostChanges, false, 0.0, 0);
		}

		/// <summary>
		/// Compute the total constraint penalty cost for the current schedule.  
		/// 
		/// The method does not change the cost unless forceApplyCostChanges is
		/// set to true.
		/// </summary>
		/// <param name="sol">Schedule object.</param>
		/// <param name="startIndex">Start day.</param>
		/// <param name="endIndex">End day.</param>
		/// <param name="forceApplyCostChanges">Set to true if the change in cost resulting from computing 
		/// the penalties should be immediately applied.</param>
		/// <param name="earlyExit">
		///         Whether to exit if cost exceeds the specified parameters.
		/// </param>
		/// <param name="penaltyToExceed">penalty to use as a limit.</param>
		/// <param name="noOfPenaltiesToExceed">penalty count to use as a limit.</param>
		/// <returns>
		///         cost object.
		/// </returns>
		internal override ComputeResult EvaluateRange(Employee sol, int startIndex, int endIndex, bool forceApplyCostChanges, bool earlyExit, double penaltyToExceed, int noOfPenaltiesToExceed)
		{
			CostAccumulator costs = sol.SkillCosts;

			double cost = costs.TotalPenalty;

			// Cycle through the shifts grouped by day
			for (int day = startIndex; day <= endIndex; ++day)
			{
				List<TaskChain> shiftList = sol.DayChains[day];
				double newDayCost = 0.0;
				for (int shiftIndex = 0; shiftIndex < shiftList.Count; shiftIndex++)
				{
					TaskChain shift = shiftList[shiftIndex];

					// Check for the use of List1 skills, add points to cost
					for (int skillIndex = 0; skillIndex < usingPenalties.Length; skillIndex++)
					{
						int skillId = usingPenalties[skillIndex].Order;
						if (shift.ContainsSkill(skillId))
						{
							newDayCost += usingPenalties[skillIndex].Minimum;
							break;
						}
					}

					// Check for the non-use of List2 skills, add points to cost
					for (int skillIndex = 0; skillIndex < notUsingPenalties.Length; skillIndex++)
					{
						int skillId = notUsingPenalties[skillIndex].Order;
						if (!shift.ContainsSkill(skillId))
						{
							newDayCost += notUsingPenalties[skillIndex].Maximum;
						}
					}
				}

				// Sum the day costs to find the schedule cost
				cost -= (costs.DayPenalties[day] - newDayCost);
				if (forceApplyCostChanges)
				{
					costs.DayPenalties[day] = newDayCost;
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
		/// Organise the Skill lists.
		/// </summary>
		/// <param name="skillStateDefinitions"></param>
		internal void LoadSkills(ModelContext skillStateDefinitions)
		{
			SchedulingPeriod timeLine = skillStateDefinitions.Period;

			// Go through all skill state definitions putting the timelines into two bins
			foreach (KeyValuePair<int, ResourceEntry> entry in skillStateDefinitions.GetSkills())
			{
				ResourceEntry def = entry.Value;
				if (def.Minimum > 0.0)
				{
					ArrayHelper.Append<ResourceEntry>(ref usingPenalties, def);
					timeLine.UpdateWeightRange(def.Minimum);
				}
				if (def.Maximum > 0.0)
				{
					ArrayHelper.Append<ResourceEntry>(ref notUsingPenalties, def);
					timeLine.UpdateWeightRange(def.Maximum);
				}
			}

			// Sort Skill arrays in terms of priority
			Array.Sort(usingPenalties, delegate (ResourceEntry sd1, ResourceEntry sd2) { return sd2.Minimum.CompareTo(sd1.Minimum); });
		}
	}
}
