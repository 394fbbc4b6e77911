/*
 * Records one roster edit as a command that can be done, undone, replayed on another roster,
 * described as HTML and measured. A record names one or two EmployeeSchedule objects, a start day,
 * an optional second day and two equal-length shift arrays. DoMove releases the newShifts block
 * and places the oldShifts block, and Undo trades those roles back. Composite records hold child
 * records, doing them last-to-first and undoing them first-to-last so each child is reversed in
 * the opposite order it was done. The done flag ties the two together, so Undo acts only after a
 * DoMove. BuildInfo does the move on the live roster, diffs each affected employee, then undoes
 * it, and ComputeInfo caches that result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Rostering;
using Rostering2;
using Optimization;

namespace CoverGrid
{
	internal class ImprovingMoveRecord : ICommand
	{
		/// <summary>
		/// Selects the branch taken by DoMove, Undo, Apply, Describe and GetEmployees; Composite is
		/// the only kind that owns children.
		/// </summary>
		internal enum ImprovingMoveKind
		{
			Single, Shifted, Swapped, Composite
		}

		internal Roster roster;
		internal EmployeeSchedule employee;
		internal EmployeeSchedule secondEmployee;
		/// <summary>
		/// Shifts held from startDay onward, one per day: DoMove releases them and Undo puts them
		/// back. Must be as long as oldShifts, since Describe reads both with the same index i.
		/// </summary>
		internal int[] newShifts;
		/// <summary>
		/// Shifts placed from startDay onward by DoMove; an entry equal to roster.unassignedShift
		/// leaves that day empty, as Describe reads it.
		/// </summary>
		internal int[] oldShifts;
		internal int startDay;
		/// <summary>
		/// Used only by Shifted: the day the newShifts block moves to and the oldShifts block is
		/// taken from.
		/// </summary>
		internal int altDay;
		/// <summary>
		/// Passed in by the caller and returned by GetScore; ShowMoveOptions passes the penalty
		/// change measured for the trial move.
		/// </summary>
		double score;
		int level;
		readonly ImprovingMoveKind kind;
		List<ImprovingMoveRecord> children;
		/// <summary>
		/// Set by DoMove and cleared by Undo, so a second Undo with no DoMove in between changes
		/// nothing.
		/// </summary>
		bool done;

		/// <summary>
		/// Only Composite records get a children list. The employee, day and shift fields are
		/// assigned by the caller after construction and must be set before DoMove, Describe or
		/// BuildInfo runs.
		/// </summary>
		internal ImprovingMoveRecord(Roster roster, ImprovingMoveKind kind, double score, int level)
		{
			this.roster = roster;
			this.kind = kind;
			this.score = score;
			this.level = level;

			if (this.kind == ImprovingMoveKind.Composite)
			{
				children = new List<ImprovingMoveRecord>();
			}
		}

		internal override int GetCategory()
		{
			return 0;
		}

		internal override double GetScore()
		{
			return score;
		}

		internal override int GetLevel()
		{
			return level;
		}

		/// <summary>
		/// Works on the roster held by progress rather than this.roster, so employees are looked up
		/// there by Person.Id. If an employee is missing there, the change is skipped without error.
		/// The done flag is left untouched.
		/// </summary>
		internal override void Apply(IRosterProgress progress)
		{
			// The cast throws InvalidCastException when progress is not a SearchSpaceItem.
			Roster target = ((SearchSpaceItem)progress).roster;

			if (kind == ImprovingMoveKind.Composite)
			{
				if (children != null)
				{
					// Children run last-to-first, the same order DoMove uses.
					for (int index = (children.Count - 1); index >= 0; index--)
					{
						children[index].Apply(progress);
					}
				}
			}
			else if (this.kind == ImprovingMoveKind.Single)
			{
				EmployeeSchedule current = target.FindEmployee(employee.Person.Id);

				if (current != null)
				{
					// Same steps as the Single branch of DoMove, but on the employee object found
					// in target.
					target.ReleaseAssignments(current, startDay, newShifts);
					target.ApplyAssignments(current, oldShifts, startDay);
					target.MarkDirty(current);
				}
			}
			else if (this.kind == ImprovingMoveKind.Shifted)
			{
				var current = target.FindEmployee(employee.Person.Id);

				if (current != null)
				{
					target.ReleaseAssignments(current, startDay, newShifts);
					target.ReleaseAssignments(current, altDay, oldShifts);
					target.ApplyAssignments(current, newShifts, altDay);
					target.ApplyAssignments(current, oldShifts, startDay);
					target.MarkDirty(current);
				}
			}
			else if (this.kind == ImprovingMoveKind.Swapped)
			{
				// Both employees must be found in target; if either is missing nothing changes, so
				// a swap is never half applied.
				EmployeeSchedule first = target.FindEmployee(employee.Person.Id);
				EmployeeSchedule second = target.FindEmployee(this.secondEmployee.Person.Id);

				if (first != null && second != null)
				{
					target.ReleaseAssignments(first, startDay, newShifts);
					target.ReleaseAssignments(second, startDay, oldShifts);
					target.ApplyAssignments(second, newShifts, startDay);
					target.ApplyAssignments(first, oldShifts, startDay);
					target.MarkDirty(first);
					target.MarkDirty(second);
				}
			}
			else
			{
				Logger.Log("Warning: Unknown MType @ M.DoMoveStatic()");
			}
		}

		/// <summary>
		/// Changes this.roster through the record's own employee objects with no lookup, so those
		/// employees must belong to roster.
		/// </summary>
		internal void DoMove()
		{
			done = true;

			if (kind == ImprovingMoveKind.Composite)
			{
				if (children != null)
				{
					// Last child first; Undo walks the children the other way.
					for (int index = (children.Count - 1); index >= 0; index--)
					{
						children[index].DoMove();
					}
				}
			}
			else if (kind == ImprovingMoveKind.Single)
			{
				roster.ReleaseAssignments(employee, startDay, newShifts);
				roster.ApplyAssignments(employee, oldShifts, startDay);
				roster.MarkDirty(employee);
			}
			else if (kind == ImprovingMoveKind.Shifted)
			{
				// Example: startDay 3, altDay 10, newShifts [A], oldShifts [B]. A leaves day 3 and
				// B leaves day 10, then A lands on day 10 and B on day 3, so the two blocks trade
				// days.
				roster.ReleaseAssignments(employee, startDay, newShifts);
				roster.ReleaseAssignments(employee, altDay, oldShifts);
				roster.ApplyAssignments(employee, newShifts, altDay);
				roster.ApplyAssignments(employee, oldShifts, startDay);
				roster.MarkDirty(employee);
			}
			else if (kind == ImprovingMoveKind.Swapped)
			{
				// The first employee gives up newShifts and the second gives up oldShifts, then
				// each takes the other's block on the same days.
				roster.ReleaseAssignments(employee, startDay, newShifts);
				roster.ReleaseAssignments(this.secondEmployee, this.startDay, this.oldShifts);
				roster.ApplyAssignments(this.secondEmployee, this.newShifts, this.startDay);
				roster.ApplyAssignments(employee, oldShifts, startDay);
				roster.MarkDirty(employee);
				roster.MarkDirty(secondEmployee);
			}
			else
			{
				Logger.Log("Warning: Unknown MType @ M.DoMove()");
			}
		}

		/// <summary>
		/// Mirrors DoMove with newShifts and oldShifts trading places in each step, putting back
		/// what DoMove released.
		/// </summary>
		internal void Undo()
		{
			if (!done)
			{
				return;
			}
			done = false;

			if (kind == ImprovingMoveKind.Composite)
			{
				if (children == null)
				{
					return;
				}
				// First child first, which reverses the last-to-first order of DoMove.
				for (int index = 0; index < children.Count; index++)
				{
					children[index].Undo();
				}
			}
			else if (kind == ImprovingMoveKind.Single)
			{
				roster.ReleaseAssignments(employee, startDay, oldShifts);
				roster.ApplyAssignments(employee, newShifts, startDay);
				roster.MarkDirty(employee);
			}
			else if (kind == ImprovingMoveKind.Shifted)
			{
				roster.ReleaseAssignments(employee, startDay, oldShifts);
				roster.ReleaseAssignments(employee, altDay, newShifts);
				roster.ApplyAssignments(employee, oldShifts, altDay);
				roster.ApplyAssignments(employee, newShifts, startDay);
				roster.MarkDirty(employee);
			}
			else if (kind == ImprovingMoveKind.Swapped)
			{
				roster.ReleaseAssignments(secondEmployee, startDay, newShifts);
				roster.ReleaseAssignments(employee, startDay, oldShifts);
				roster.ApplyAssignments(secondEmployee, oldShifts, startDay);
				roster.ApplyAssignments(employee, newShifts, startDay);
				roster.MarkDirty(employee);
				roster.MarkDirty(secondEmployee);
			}
			else
			{
				Logger.Log("Warning: Unknown MType @ M.Execute()");
			}
		}

		/// <summary>
		/// Has no effect unless this record is Composite. Because DoMove walks children backwards,
		/// the child added last is done first.
		/// </summary>
		internal void AddChild(ImprovingMoveRecord child)
		{
			if ((kind != ImprovingMoveKind.Composite) || (children == null))
			{
				return;
			}
			children.Add(child);
		}

		/// <summary>
		/// Entries of newShifts are reported as unassigned and entries of oldShifts as assigned,
		/// each compared against roster.unassignedShift. Indexes where both values are equal print nothing.
		/// </summary>
		internal string Describe()
		{
			// Example for Single: startDay 5, newShifts [unassigned], oldShifts [s] gives the line
			// 'Assign <code of s> on day 5'. newShifts [s], oldShifts [t] gives 'Unassign <code of
			// s> on day 5 and assign <code of t>'.
			if (this.kind == ImprovingMoveKind.Single)
			{
				var ans = new StringBuilder("<li><b>" + employee.Person.Name + "</b> (N)");

				for (int i = 0; i < newShifts.Length; i++)
				{
					int newShift = newShifts[i];
					int oldShift = oldShifts[i];
					int day = startDay + i;

					if (newShift != oldShift)
					{
						if (newShift != roster.unassignedShift)
						{
							ans.Append("<br/>Unassign " + roster.problem.GetShiftType(newShift).Code + " on day " + day);

							if (oldShift != roster.unassignedShift)
							{
								ans.Append(" and assign " + roster.problem.GetShiftType(oldShift).Code);
							}
						}
						else
						{
							ans.Append("<br/>Assign " + roster.problem.GetShiftType(oldShift).Code + " on day " + day);
						}
					}
				}

				ans.Append("</li>");
				return ans.ToString();
			}
			else if (this.kind == ImprovingMoveKind.Shifted)
			{
				var ans = new StringBuilder("<li><b>" + employee.Person.Name + "</b> (H)");

				for (int i = 0; i < this.newShifts.Length; i++)
				{
					int newShift = newShifts[i];
					int oldShift = oldShifts[i];
					int day = this.startDay + i;
					int otherDay = this.altDay + i;

					if (newShift != oldShift)
					{
						if (newShift != this.roster.unassignedShift)
						{
							ans.Append("<br/>Unassign " + this.roster.problem.GetShiftType(newShift).Code + " on day " + day);

							if (oldShift != this.roster.unassignedShift)
							{
								ans.Append(" and assign " + roster.problem.GetShiftType(oldShift).Code);
							}
						}
						else
						{
							ans.Append("<br/>Assign " + this.roster.problem.GetShiftType(oldShift).Code + " on day " + day);
						}

						// The second line covers altDay + i with the roles reversed, since in
						// Shifted the oldShifts entry leaves altDay and the newShifts entry
						// arrives there.
						if (oldShift != this.roster.unassignedShift)
						{
							ans.Append("<br/>Unassign " + this.roster.problem.GetShiftType(oldShift).Code + " on day " + otherDay);

							if (newShift != this.roster.unassignedShift)
							{
								ans.Append(" and assign " + this.roster.problem.GetShiftType(newShift).Code);
							}
						}
						else
						{
							ans.Append("<br/>Assign " + this.roster.problem.GetShiftType(newShift).Code + " on day " + otherDay);
						}
					}
				}

				ans.Append("</li>");
				return ans.ToString();
			}
			else if (this.kind == ImprovingMoveKind.Swapped)
			{
				var ans = new StringBuilder("<li><b>" + this.employee.Person.Name + "</b>  (V)");

				for (int i = 0; i < this.newShifts.Length; i++)
				{
					int newShift = this.newShifts[i];
					int oldShift = this.oldShifts[i];
					int day = this.startDay + i;

					if (newShift != oldShift)
					{
						if (newShift != this.roster.unassignedShift)
						{
							ans.Append("<br/>Unassign " + this.roster.problem.GetShiftType(newShift).Code + " on day " + day);

							if (oldShift != this.roster.unassignedShift)
							{
								ans.Append(" and assign " + this.roster.problem.GetShiftType(oldShift).Code);
							}
						}
						else
						{
							ans.Append("<br/>Assign " + this.roster.problem.GetShiftType(oldShift).Code + " on day " + day);
						}
					}
				}

				ans.Append("<br/><b>" + this.secondEmployee.Person.Name + "</b>");

				// Lines for the second employee reverse the roles: it loses the oldShifts entry
				// and gains the newShifts entry on the same day.
				for (int i = 0; i < this.newShifts.Length; i++)
				{
					int newShift = this.newShifts[i];
					int oldShift = this.oldShifts[i];
					int day = this.startDay + i;

					if (newShift != oldShift)
					{
						if (oldShift != this.roster.unassignedShift)
						{
							ans.Append("<br/>Unassign " + this.roster.problem.GetShiftType(oldShift).Code + " on day " + day);

							if (newShift != this.roster.unassignedShift)
							{
								ans.Append(" and assign " + this.roster.problem.GetShiftType(newShift).Code);
							}
						}
						else
						{
							ans.Append("<br/>Assign " + this.roster.problem.GetShiftType(newShift).Code + " on day " + day);
						}
					}
				}

				ans.Append("</li>");
				return ans.ToString();
			}
			else if (this.kind == ImprovingMoveKind.Composite)
			{
				var ans = new StringBuilder();

				// A Composite with no children yields an empty string, not an empty list item.
				if ((this.children == null) || (this.children.Count == 0))
				{
					return "";
				}

				// Children are described last-to-first, the order in which DoMove does them.
				for (int i = this.children.Count - 1; i >= 0; i--)
				{
					ImprovingMoveRecord child = this.children[i];
					ans.Append(child.Describe());
				}

				return ans.ToString();
			}

			return "<li>Other move " + this.kind.ToString() + "</li>";
		}

		/// <summary>
		/// Builds the ScanOptions on the first call and returns that same object afterwards, so
		/// later roster edits do not change it.
		/// </summary>
		internal override ScanOptions ComputeInfo()
		{
			if (this.info == null)
			{
				this.info = this.BuildInfo();
			}

			return this.info;
		}

		ScanOptions info;

		/// <summary>
		/// Does the move on this.roster, diffs each affected employee against a snapshot, reads
		/// feasibility and total penalty, then undoes the move and refreshes the cache again.
		/// </summary>
		ScanOptions BuildInfo()
		{
			double scoreBefore = this.roster.GetTotalPenalty();
			List<EmployeeSchedule> affected = this.GetEmployees();

			// Sorting by name fixes the order in which employees appear in the resulting text.
			affected.Sort(EmployeeSchedule.CompareByName);

			int[][] savedShifts = new int[affected.Count][];
			bool[][] savedFlags = new bool[affected.Count][];
			int[][] savedCounts = new int[affected.Count][];

			for (int k = 0; k < affected.Count; k++)
			{
				var group = affected[k];
			
				// Employees use one of two layouts. One is Assignments, with one value per index. The other
				// is AssignedFlags, with flags laid out as day * shiftCount + shift, plus a per-day count
				// from CountShiftsOnDay. Only the layout in use is saved.
				if (!group.Person.HasCombinationRules)
				{
					savedShifts[k] = (int[])group.Assignments.Clone();
				}
				else
				{
					savedFlags[k] = (bool[])group.AssignedFlags.Clone();

					int[] counts = new int[this.roster.problem.DayCount];

					for (int n = 0; n < counts.Length; n++)
					{
						counts[n] = group.CountShiftsOnDay(n);
					}

					savedCounts[k] = counts;
				}
			}

			// All snapshots are taken before this call, so the diff below compares the arrays
			// after the move with copies from before it.
			this.DoMove();
			this.roster.RefreshCache(false);

			int changes = 0;
			var text = new StringBuilder();

			for (int n = 0; n < affected.Count; n++)
			{
				var group = affected[n];

				if (!group.Person.HasCombinationRules)
				{
					int[] before = savedShifts[n];
					bool headerWritten = false;

					// Each differing index counts as one change, and the index is also the day
					// passed to FormatDay.
					for (int index = 0; index < before.Length; index++)
					{
						int oldShift = before[index];
						int newShift = group.Assignments[index];

						if (oldShift != newShift)
						{
							changes++;

							if (!headerWritten)
							{
								text.Append("<b>" + group.Person.Name + "</b><br/>");
								headerWritten = true;
							}

							string day = FormatDay(index);

							if (oldShift == this.roster.unassignedShift)
							{
								text.Append("Assign " + this.roster.problem.GetShiftType(newShift).Code + " on " + day + "<br/>");
							}
							else if (newShift == this.roster.unassignedShift)
							{
								text.Append("Unassign " + this.roster.problem.GetShiftType(oldShift).Code + " on " + day + "<br/>");
							}
							else
							{
								text.Append("Unassign " + this.roster.problem.GetShiftType(oldShift).Code + " on " + day + " and assign " + this.roster.problem.GetShiftType(newShift).Code + "<br/>");
							}
						}
					}
				}
				else
				{
					int dayCount = this.roster.problem.DayCount;
					int shiftCount = this.roster.problem.ShiftTypeCount();

					bool[] before = savedFlags[n];
					bool headerWritten = false;

					for (int dayIndex = 0; dayIndex < dayCount; dayIndex++)
					{
						int offset = dayIndex * shiftCount;
						bool dayChanged = false;

						for (int shiftIndex = 0; shiftIndex < shiftCount; shiftIndex++)
						{
							if (group.AssignedFlags[(offset + shiftIndex)] != before[(offset + shiftIndex)])
							{
								dayChanged = true;
								
								if (!headerWritten)
								{
									text.Append("<b>" + group.Person.Name + "</b><br/>");
									headerWritten = true;
								}

								bool wasAssigned = before[(offset + shiftIndex)];
								string day = FormatDay(dayIndex);

								if (wasAssigned)
								{
									text.Append("Unassign " + this.roster.problem.GetShiftType(shiftIndex).Code + " on " + day + "<br/>");
								}
								else
								{
									text.Append("Assign " + this.roster.problem.GetShiftType(shiftIndex).Code + " on " + day + "<br/>");
								}
							}
						}

						// For each changed day the count grows by the change in the number of
						// shifts held that day, with a minimum of 1. Example: 1 shift before and 2
						// after adds 1; shift A replaced by shift B gives difference 0, counted as
						// 1; 2 before and 0 after adds 2.
						if (dayChanged)
						{
							int difference = savedCounts[n][dayIndex] - group.CountShiftsOnDay(dayIndex);

							if (difference < 0)
							{
								difference = -difference;
							}
							else if (difference == 0)
							{
								difference = 1;
							}

							changes += difference;
						}
					}
				}
			}

			bool feasibility = this.roster.IsFeasible();
			double objective = this.roster.GetTotalPenalty();

			// Undo acts here because DoMove above set done; the cache is refreshed again so later
			// reads see the roster after the undo.
			this.Undo();
			this.roster.RefreshCache(false);

			// Drops the trailing '<br/>', five characters long, left by the last line appended.
			if (text.Length >= 5)
			{
				text.Remove(text.Length - 5, 5);
			}

			// The penalty passed on is a change: the total after the move minus the total read
			// before it.
			return new ScanOptions(feasibility, objective - scoreBefore, 0, changes, text.ToString());
		}

		string FormatDay(int day)
		{
			return this.roster.problem.GetDate(day).ToString("d");
		}

		/// <summary>
		/// Composite records merge the lists of their children, keeping the first occurrence of
		/// each employee as found by List.Contains.
		/// </summary>
		internal List<EmployeeSchedule> GetEmployees()
		{
			var ans = new List<EmployeeSchedule>();

			if (kind == ImprovingMoveKind.Composite)
			{
				for (int i = 0; i < this.children.Count; i++)
				{
					ImprovingMoveRecord child = this.children[i];

					foreach (EmployeeSchedule group in child.GetEmployees())
					{
						if (!ans.Contains(group))
						{
							ans.Add(group);
						}
					}
				}
			}
			else if (this.kind == ImprovingMoveKind.Single)
			{
				ans.Add(employee);
			}
			else if (this.kind == ImprovingMoveKind.Shifted)
			{
				ans.Add(employee);
			}
			else if (this.kind == ImprovingMoveKind.Swapped)
			{
				ans.Add(employee);
				ans.Add(secondEmployee);
			}
			else
			{
				Logger.Log("Warning: Unknown MType @ GetEmployees()");
			}

			return ans;
		}
	}
}
