using System;
using System.Collections.Generic;

using App.Rules;

namespace Scheduling
{
	/// <summary>
	/// Schedule condition class for the Work for WeekendWork constraint type
	/// </summary>
	internal class WeekendRule : ConstraintResultBase
	{
		/// <summary>
		/// First day.
		/// </summary>
		internal int FromDay;
		/// <summary>
		/// Last day
		/// </summary>
		internal int ToDay;
		/// <summary>
		/// Worked min/max nominal.
		/// </summary>
		internal int Limit;
		/// <summary>
		/// Count shifts which start within weekend
		/// </summary>
		internal bool StartsWithinWeekend;
		/// <summary>
		/// Start time of the weekend.
		/// </summary>
		internal TimeSpan StartTime;
		/// <summary>
		/// End time of the weekend.
		/// </summary>
		internal TimeSpan EndTime;
		/// <summary>
		/// Day in week to start weekend.
		/// </summary>
		internal DayOfWeek StartDay;
		/// <summary>
		/// Day in week to end weekend.
		/// </summary>
		internal DayOfWeek EndDay;
		/// <summary>
		/// Actual weekend information.
		/// </summary>
		internal WeekendSlot[] Weekends;
		/// <summary>
		/// True when worked weekends are counted in total rather than as consecutive runs.
		/// </summary>
		internal bool Consecutive;
		/// <summary>
		/// Consecutive weekends worked before the period.
		/// </summary>
		internal int PreviousWeekends;

		/// <summary>
		/// Max/min flag.
		/// </summary>
		internal TaskLabel LimitKind;
		
		/// <summary>
		/// Rest/work codes.
		/// </summary>
		internal int[] RestShiftTypes;


		/// <summary>
		/// Create the internal data structures from the external constraint.
		/// </summary>
		/// <param name="tl">TimeLine object.</param>
		internal void BuildWeekends(SchedulingPeriod tl)
		{
			// Build an array from the time lime
			List<WeekendSlot> slots = new List<WeekendSlot>();

			// For each day find the start index of the corresponding weekend
			for (int index = FromDay; index <= ToDay; index++)
			{
				// Weekend start index
				DateTime dat = tl.GetDate(index);
				// A slot starts on each day in range that falls on StartDay; a slot starting near
				// ToDay may run past it.
				if (dat.DayOfWeek == StartDay)
				{
					// Create new weekend
					WeekendSlot wend = new WeekendSlot();
					wend.FirstDay = index;

					// Calculate the end index of the weekend
					if (EndDay >= StartDay)
					{
						wend.LastDay = index + (int) EndDay - (int) StartDay;
					}
					else
					{
						// Wraps across the week: with StartDay Friday (5) and EndDay Monday (1),
						// LastDay = index + 7 - 5 + 1 = index + 3.
						wend.LastDay = 7 - (int) StartDay + (int) EndDay + index;
					}

					// Calculate the start time of the weekend
					wend.StartTicks = dat.Ticks + StartTime.Ticks;

					// Adjust the weekend to fit with the horizon
					if (wend.LastDay >= tl.DayCount)
					{
						// A slot cut by the horizon ends at midnight after its last day, not at
						// EndTime.
						wend.LastDay = tl.DayCount - 1;
						wend.EndTicks = tl.GetDate(wend.LastDay).Ticks + TimeSpan.FromHours(24).Ticks;
					}
					else
					{
						wend.EndTicks = tl.GetDate(wend.LastDay).Ticks + EndTime.Ticks;
					}

					// Add weekend to the total
					slots.Add(wend);
				}
			}
			Weekends = slots.ToArray();
		}

		internal bool IsRest(Employee sol, TaskChain chain)
		{
			// With no rest types every shift counts as work.
			if (RestShiftTypes == null || RestShiftTypes.Length == 0)
			{
				return false;
			}
			return System.Linq.Enumerable.Contains(RestShiftTypes, sol.Solution.ResolveShift(chain).Index);
		}

		internal bool IsRestType(Employee sol, int shiftType)
		{
			if (RestShiftTypes == null || RestShiftTypes.Length == 0)
			{
				return false;
			}
			return System.Linq.Enumerable.Contains(RestShiftTypes, shiftType);
		}
	}
}
