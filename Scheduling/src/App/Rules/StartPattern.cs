/*
 * Describes the shift patterns that sequence constraints count. Each pattern is a row of per-day
 * cell states, with an optional shift or shift-set parameter per cell and a rule for the days it
 * may start on. SequenceConstraint holds a list of these patterns over a day window and a limit,
 * and turns a match count into a penalty. It can also refuse itself in TryAdd when it could never
 * be broken. StateBufferSet sizes one evaluation buffer per day boundary from an already built
 * SequenceConstraintSet.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Scheduling;

namespace App.Rules
{
	internal class StartPattern
	{
		/// <summary>
		/// Any lets a pattern start on every day of the window, Weekday on StartOffset and every
		/// seventh day after it, and DayNumber only on StartOffset itself.
		/// </summary>
		internal enum StartDayType
		{
			Any,
			Weekday,
			DayNumber
		}

		/// <summary>
		/// How one pattern day is tested against that day's shifts. Single and NotSingle read a
		/// Shift from the matching Parameters slot, and AnyOf and NoneOf read a ShiftSet; the other
		/// states leave the slot unused.
		/// </summary>
		internal enum CellState
		{
			Either,
			On,
			Off,
			Single,
			NotSingle,
			AnyOf,
			NoneOf
		}

		/// <summary>
		/// Day index of the first allowed start for DayNumber and Weekday patterns; Any patterns
		/// ignore it.
		/// </summary>
		internal int StartOffset;

		/// <summary>
		/// Only feeds the label of a Weekday pattern; the days actually tried come from
		/// StartOffset.
		/// </summary>
		internal DayOfWeek StartDay;

		internal StartPattern.StartDayType StartType;

		internal StartPattern.CellState[] States;

		/// <summary>
		/// Parallel to States, with one entry per cell, and null where the cell takes no parameter.
		/// </summary>
		internal IndexedItem[] Parameters;

		/// <summary>
		/// Fixed from States at construction, so replacing States later does not change it.
		/// </summary>
		internal readonly int Length;

		internal StartPattern(int startOffset, DayOfWeek startDay, StartPattern.StartDayType startType, StartPattern.CellState[] states, IndexedItem[] parameters)
		{
			this.StartOffset = startOffset;
			this.StartType = startType;
			this.States = states;
			this.StartDay = startDay;
			this.Parameters = parameters;
			this.Length = states.Length;
		}

		internal StartPattern Clone()
		{
			// Array.Clone is shallow, so the clone can change its own cells but still shares the
			// Shift and ShiftSet objects.
			return new StartPattern(this.StartOffset, this.StartDay, this.StartType, (StartPattern.CellState[])this.States.Clone(), (IndexedItem[])this.Parameters.Clone());
		}

		/// <summary>
		/// Builds the cells of one HTML table row: a start label, one cell per state, then blank
		/// cells up to columns so that rows of different lengths line up. With columns 5 and Length
		/// 3, two blanks are added; none are added when columns is at most Length.
		/// </summary>
		internal string RenderRow(int columns)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (this.StartType == StartPattern.StartDayType.Weekday)
			{
				// Appends "s" to the weekday name, so Monday renders as Mondays.
				stringBuilder.Append(string.Concat(new string[]
				{
					"<td class=\"ptrnTblCell\" style=\"text-align: center\">",
					this.GetStartLabel(),
					"s</td>"
				}));
			}
			else if (this.StartType == StartPattern.StartDayType.DayNumber)
			{
				stringBuilder.Append(string.Concat(new string[]
				{
					"<td class=\"ptrnTblCell\" style=\"text-align: center\">",
					this.GetStartLabel(),
					"</td>"
				}));
			}
			else
			{
				stringBuilder.Append("<td class=\"ptrnTblCell\" style=\"text-align: center\">All</td>");
			}
			for (int i = 0; i < this.States.Length; i++)
			{
				StartPattern.CellState state = this.States[i];
				stringBuilder.Append("<td class=\"ptrnTblCell\" style=\"text-align: center\">");
				if (state == StartPattern.CellState.Off)
				{
					stringBuilder.Append("-");
				}
				else if (state == StartPattern.CellState.Either)
				{
					stringBuilder.Append("-<br/>or<br/>On");
				}
				else if (state == StartPattern.CellState.On)
				{
					stringBuilder.Append("On");
				}
				else if (state == StartPattern.CellState.Single)
				{
					Shift shift = (Shift)this.Parameters[i];
					stringBuilder.Append(shift.ShortName);
				}
				else if (state == StartPattern.CellState.NotSingle)
				{
					Shift excludedShift = (Shift)this.Parameters[i];
					stringBuilder.Append("<nobr>Not " + excludedShift.ShortName + "</nobr>");
				}
				else if (state == StartPattern.CellState.AnyOf)
				{
					ShiftSet shiftSet = (ShiftSet)this.Parameters[i];
					// Reads Shifts[0] directly, so the set must hold at least one shift.
					stringBuilder.Append(shiftSet.Shifts[0].ShortName);
					for (int j = 1; j < shiftSet.Shifts.Length; j++)
					{
						stringBuilder.Append(" or<br/>" + shiftSet.Shifts[j].ShortName);
					}
				}
				else if (state == StartPattern.CellState.NoneOf)
				{
					ShiftSet excludedSet = (ShiftSet)this.Parameters[i];
					stringBuilder.Append("Not " + excludedSet.Shifts[0].ShortName);
					for (int j = 1; j < excludedSet.Shifts.Length; j++)
					{
						stringBuilder.Append(" or<br/>" + excludedSet.Shifts[j].ShortName);
					}
				}
				stringBuilder.Append("</td>");
			}
			for (int k = 1; k <= columns - this.Length; k++)
			{
				stringBuilder.Append("<td class=\"ptrnTblCell\">&nbsp;</td>");
			}
			return stringBuilder.ToString();
		}

		internal string GetStartLabel()
		{
			if (this.StartType == StartPattern.StartDayType.Any)
			{
				return "";
			}
			if (this.StartType == StartPattern.StartDayType.DayNumber)
			{
				return this.StartOffset.ToString();
			}
			if (this.StartType == StartPattern.StartDayType.Weekday)
			{
				return this.StartDay.ToString();
			}
			return "";
		}

		/// <summary>
		/// Start rules are not compared. Wherever this pattern has a null parameter, any parameter
		/// on the other side is accepted, so swapping the two patterns can change the answer.
		/// </summary>
		internal bool MatchesPattern(StartPattern other)
		{
			if (this.States.Length != other.States.Length)
			{
				return false;
			}
			for (int i = 0; i < this.States.Length; i++)
			{
				if (this.States[i] != other.States[i])
				{
					return false;
				}
				if (this.Parameters[i] != null && this.Parameters[i] != other.Parameters[i])
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// One sequence rule: it counts how often its patterns occur between FirstDay and LastDay and
	/// compares that count with Limit.
	/// </summary>
	internal class SequenceConstraint
	{
		internal SequenceConstraint(int startDay, int endDay)
		{
			this.FirstDay = startDay;
			this.LastDay = endDay;
		}

		/// <summary>
		/// For Kind TaskLabel.Unassigned the deviation is the shortfall, Limit minus count; for any
		/// other kind it is the excess, count minus Limit. Only a positive deviation costs
		/// anything. The default Function is linear, Warning is quadratic and any other function is
		/// a flat Weight. With Weight 1000 and a deviation of 3, that gives 3000, 9000 or 1000.
		/// </summary>
		internal double ComputePenalty(int calcedSeqCount)
		{
			int deviation;
			if (this.Kind == TaskLabel.Unassigned)
			{
				deviation = this.Limit - calcedSeqCount;
			}
			else
			{
				deviation = calcedSeqCount - this.Limit;
			}
			if (deviation > 0)
			{
				double result;
				if (this.Function == default(TaskCategory))
				{
					result = this.Weight * (double)deviation;
				}
				else if (this.Function == TaskCategory.Warning)
				{
					result = this.Weight * (double)deviation * (double)deviation;
				}
				else
				{
					result = this.Weight;
				}
				return result;
			}
			return 0.0;
		}

		/// <summary>
		/// Counts one start per pattern per allowed start day whose whole length fits by LastDay,
		/// which is the highest count a window can reach. An Any pattern of length 3 over days 0 to
		/// 6 can start on days 0 to 4, giving 5.
		/// </summary>
		internal int CountMatches()
		{
			int count = 0;
			for (int i = 0; i < this.Patterns.Count; i++)
			{
				StartPattern pattern = this.Patterns[i];
				int length = pattern.Length;
				if (pattern.StartType == StartPattern.StartDayType.Any)
				{
					for (int day = this.FirstDay; day + (length - 1) <= this.LastDay; day++)
					{
						count++;
					}
				}
				else if (pattern.StartType == StartPattern.StartDayType.Weekday)
				{
					// Steps from StartOffset in whole weeks and skips starts before FirstDay while
					// still advancing, so an earlier offset still reaches the later weeks.
					for (int day = pattern.StartOffset; day + (length - 1) <= this.LastDay; day += 7)
					{
						if (day >= this.FirstDay)
						{
							count++;
						}
					}
				}
				else if (pattern.StartType == StartPattern.StartDayType.DayNumber)
				{
					int day = pattern.StartOffset;
					if (day >= this.FirstDay && day + (length - 1) <= this.LastDay)
					{
						count++;
					}
				}
				else
				{
					Log.Write("Warning: Unknown StartDayType: " + pattern.StartType.ToString());
				}
			}
			return count;
		}

		/// <summary>
		/// Any non-default Kind acts as a minimum and is broken below Limit; the default kind acts
		/// as a maximum and is broken above it.
		/// </summary>
		internal bool IsViolated(int count)
		{
			if (this.Kind != default(TaskLabel))
			{
				return count < this.Limit;
			}
			return count > this.Limit;
		}

		/// <summary>
		/// Returns false and adds nothing if the constraint is null, has a zero Unassigned limit,
		/// has a window left empty after clamping to the period, or is a maximum that can never be
		/// exceeded. The clamped days are used only for this test.
		/// </summary>
		internal static bool TryAdd(SchedulingPeriod period, SequenceConstraint constraint, List<SequenceConstraint> accepted)
		{
			if (constraint == null)
			{
				return false;
			}
			// With Limit 0, the shortfall 0 minus the count can never be positive.
			if (constraint.Kind == TaskLabel.Unassigned && constraint.Limit == 0)
			{
				return false;
			}
			int firstDay = constraint.FirstDay;
			int lastDay = constraint.LastDay;
			if (firstDay < 0)
			{
				firstDay = 0;
			}
			if (lastDay >= period.DayCount)
			{
				lastDay = period.DayCount - 1;
			}
			if (firstDay > lastDay)
			{
				return false;
			}
			// A Limit of 5 with at most 4 possible matches can never produce an excess.
			if (constraint.Kind == default(TaskLabel) && constraint.Limit >= constraint.CountMatches())
			{
				return false;
			}
			accepted.Add(constraint);
			return true;
		}

		internal double Weight = 1000.0;

		internal string Label = "";

		internal int FirstDay;

		internal int LastDay;

		internal int Limit;

		internal TaskLabel Kind;

		internal TaskCategory Function;

		internal List<StartPattern> Patterns;
	}

	internal class StateBufferSet
	{
		internal StateBufferSet(SchedulingPeriod period, SequenceConstraintSet constraintSet)
		{
			this.Buffers = new SequenceConstraintSet.StateBuffer[period.DayCount + 1];
			for (int i = 0; i < this.Buffers.Length; i++)
			{
				// Capacity comes from the set's column offset, with one counter per constraint, so
				// the set must already be fully prepared.
				this.Buffers[i] = new SequenceConstraintSet.StateBuffer(constraintSet.GetColumnOffset(), constraintSet.CountSequences());
			}
		}
		internal SequenceConstraintSet.StateBuffer[] Buffers;
	}
}
