/*
 * Holds the rostering data types: shift types with their skill assignments and time windows,
 * skills and skill groups, schedule patterns, and a small weight record. ShiftType collects
 * Assignment objects through AddAssignment, which also numbers each new skill name. BuildMatrix
 * then turns these into a skill-by-day table and a map from calendar resources to table rows, so
 * it must run after the last assignment is added. SetIntervals sorts a copy of the time windows
 * and caches the earliest start and latest end, which CompareTo and the getters read.
 * SchedulePattern fixes its hash at construction from its indexes, to agree with its Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rostering2;

namespace Rostering {
	internal class ShiftWeight {
		internal readonly ShiftGroup Shift;
		internal readonly int Slot;
		internal readonly double Weight;

		internal ShiftWeight(ShiftGroup shift,
		           int slot,
		           double weight) {
			Shift = shift;
			Slot = slot;
			Weight = weight;
		}
	}

	public class ShiftType : IComparable<ShiftType> {
		private int[] includedShiftIds = new int[0];
		private int[] excludedShiftIds = new int[0];
		/// <summary>
		/// Maps each skill name to its row in SkillDayValues. Rows are numbered 0, 1, 2 in the
		/// order AddAssignment first sees each name.
		/// </summary>
		internal Dictionary<string, int> SkillIndex = new Dictionary<string, int>();
		internal List<Assignment> Assignments = new List<Assignment>();
		/// <summary>
		/// Filled by BuildMatrix with one row per SkillIndex entry and one column per calendar day;
		/// null before the first build.
		/// </summary>
		internal double[][] SkillDayValues;
		/// <summary>
		/// Filled by BuildMatrix: for each resource value in calendar.Resources, holds the
		/// SkillDayValues row of the skill with that key, or -1.
		/// </summary>
		internal int[] ColumnMap;
		private Calendar calendar;
		public readonly string Code = "";
		public string Color = "#FFFFFF";
		internal bool[] Availability = new bool[0];
		public string DisplayName = "";
		private TimeWindow[] intervals = new TimeWindow[0];
		public string Title = "";
		/// <summary>
		/// Set by AddIncludedShiftId and AddExcludedShiftId only when an id is actually added;
		/// nothing in this class clears it.
		/// </summary>
		internal bool IsDirty = false;
		private TimeSpan firstStart = new TimeSpan(0), lastEnd = new TimeSpan(0);
		/// <summary>
		/// Stays -1 until set from outside this class; SchedulePattern mixes it into its hash.
		/// </summary>
		internal int Index = -1;
		internal bool IsActive = true;

		internal ShiftType(string code,
		        Calendar calendar
		        ) {
			Code = code;
			DisplayName = code;
			this.calendar = calendar;
		}

		/// <summary>
		/// A type with no windows has a zero first start, so it sorts ahead of any type with a
		/// positive first start. Ties fall back to String.Compare on Code.
		/// </summary>
		public int CompareTo(ShiftType other) {
			TimeSpan start = GetFirstStart();
			TimeSpan otherStart = other.GetFirstStart();
			if (start != otherStart) return TimeSpan.Compare(start, otherStart);
			return String.Compare(Code, other.Code);
		}

		/// <summary>
		/// Builds the label from Title and DisplayName. With both set, Title "Early" and
		/// DisplayName "E" give "Early (E)". With one set, that one is returned; with neither, Code
		/// is returned, or an empty string when Code is null.
		/// </summary>
		public override string ToString() {
			if (Title == "") {
				if (DisplayName == "") return Code ?? "";
				return DisplayName;
			}
			if (DisplayName == "") return Title;
			return Title + " (" + DisplayName + ")";
		}
		/// <summary>
		/// Lists at most eight assignments as Skill=Amount (days), joined by ", ". With ten
		/// assignments, the first eight are shown and " ..." follows. The day text depends on Kind:
		/// "All days", the weekday name, or the short date of DayIndex taken from the calendar.
		/// </summary>
		public string DescribeAssignments() {
			if (Assignments.Count == 0) return "-";
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < Assignments.Count && i < 8; ++i) {
				Assignment assignment = Assignments[i];
				string dayString = "";
				if (assignment.Kind == Assignment.AssignmentKind.AllDays) {
					dayString = "All days";
				}
				else if (assignment.Kind == Assignment.AssignmentKind.ByWeekday) {
					dayString = assignment.Day.ToString();
				}
				else if (assignment.Kind == Assignment.AssignmentKind.ByDate) {
					dayString = calendar.GetDate(assignment.DayIndex).ToString("d");
				}
				sb.Append(assignment.SkillName + "=" + Calendar.Format(assignment.Amount) +
					" (" + dayString + ")");
				// No separator is written after the last assignment or after the eighth.
				if ((i + 1) < Assignments.Count

					&& (i + 1) < 8) sb.Append(", ");
			}
			if (Assignments.Count > 8)
				sb.Append(" ...");
			return sb.ToString();
		}
		public string DescribeIntervals() {
			string result = "";
			for (int i = 0; i < GetIntervalCount(); ++i) {
				TimeWindow interval = GetInterval(i);
				if (i > 0) result += ", ";
				result += interval.Display;
			}
			return result;
		}

		internal int[] GetIncludedShiftIds() {
			return includedShiftIds;
		}
		internal int[] GetExcludedShiftIds() {
			return excludedShiftIds;
		}

		/// <summary>
		/// An id already present is ignored, so IsDirty turns on only for a real addition. The
		/// array grows by one per new id and keeps insertion order.
		/// </summary>
		internal void AddIncludedShiftId(int id) {
			for (int i = 0; i < includedShiftIds.Length; ++i)
				if (includedShiftIds[i] == id) return;
			Array.Resize(ref includedShiftIds, includedShiftIds.Length + 1);
			includedShiftIds[includedShiftIds.Length - 1] = id;
			IsDirty = true;
		}
		/// <summary>
		/// Same rule as AddIncludedShiftId, applied to the excluded list.
		/// </summary>
		internal void AddExcludedShiftId(int id) {
			for (int i = 0; i < excludedShiftIds.Length; ++i)
				if (excludedShiftIds[i] == id) return;
			Array.Resize(ref excludedShiftIds, excludedShiftIds.Length + 1);
			excludedShiftIds[excludedShiftIds.Length - 1] = id;
			IsDirty = true;
		}

		/// <summary>
		/// Every assignment is kept, even repeats for the same skill; only the skill name's row
		/// number is assigned once.
		/// </summary>
		internal void AddAssignment(Assignment assignment) {
			Assignments.Add(assignment);
			if (!SkillIndex.ContainsKey(assignment.SkillName)) {
				int id = SkillIndex.Count;
				SkillIndex.Add(assignment.SkillName, id);
			}
		}
		/// <summary>
		/// Works in three passes by Kind so that precedence does not depend on list order: ByDate
		/// overwrites ByWeekday, which overwrites AllDays. Within one kind, the later assignment
		/// wins. Days that no assignment touches stay 0.
		/// </summary>
		internal void BuildMatrix() {

			int rows = SkillIndex.Count;
			SkillDayValues = new double[rows][];
			for (int i = 0; i < rows; i++) {
				SkillDayValues[i] = new double[calendar.DayCount];
			}
			for (int i = 0; i < Assignments.Count; ++i) {
				Assignment cc = Assignments[i];
				if (cc.Kind == Assignment.AssignmentKind.AllDays) {
					int skID = SkillIndex[cc.SkillName];
					for (int j = 0; j < calendar.DayCount; ++j) {
						SkillDayValues[skID][j] = cc.Amount;
					}
				}
			}
			for (int i = 0; i < Assignments.Count; ++i) {
				Assignment cc = Assignments[i];
				if (cc.Kind == Assignment.AssignmentKind.ByWeekday) {
					int skID = SkillIndex[cc.SkillName];
					// Steps one week at a time from FirstDayIndex; with FirstDayIndex 2 and 14
					// days, it sets days 2 and 9.
					for (int j = cc.FirstDayIndex; j < calendar.DayCount; j += 7) {
						SkillDayValues[skID][j] = cc.Amount;
					}
				}
			}
			for (int i = 0; i < Assignments.Count; ++i) {
				Assignment cc = Assignments[i];
				if (cc.Kind == Assignment.AssignmentKind.ByDate) {
					int skID = SkillIndex[cc.SkillName];
					// DayIndex must be within 0 up to calendar.DayCount - 1, or this throws.
					SkillDayValues[skID][cc.DayIndex] = cc.Amount;
				}
			}
			// Every resource value must lie in 0 to Resources.Count - 1, or the indexing below
			// throws. Resources with no matching skill get -1.
			ColumnMap = new int[calendar.Resources.Count];
			foreach (KeyValuePair<string, int> set in calendar.Resources)
			{
				string s = set.Key;
				int d = set.Value;
				int id;
				if (!SkillIndex.TryGetValue(s, out id)) id = -1;
				ColumnMap[d] = id;
			}
		}
		/// <summary>
		/// Copies into a new array so that sorting leaves the caller's array unchanged.
		/// </summary>
		internal void SetIntervals(TimeWindow[] source) {
			intervals = new TimeWindow[source.Length];
			for (int i = 0; i < source.Length; ++i) {
				intervals[i] = source[i];
			}
			if (intervals.Length != 0) {
				// Sorted by TimeWindow's own ordering; firstStart is taken from the first element
				// after sorting.
				Array.Sort(intervals);
				firstStart = intervals[0].Start;
				TimeSpan tsp = intervals[intervals.Length - 1].End;
				// lastEnd is the latest End across all windows, not just the last window's End. If
				// windows 08:00-17:00 and 09:00-12:00 end up in that order, lastEnd is 17:00.
				for (int i = intervals.Length - 2; i >= 0; --i) {
					if (intervals[i].End > tsp)
						tsp = intervals[i].End;
				}
				lastEnd = tsp;
			} else {
				// With no windows, both cached bounds reset to zero.
				firstStart = new TimeSpan(0);
				lastEnd = new TimeSpan(0);
			}
		}
		internal TimeSpan GetFirstStart() {
			return firstStart;
		}
		internal TimeSpan GetLastEnd() {
			return lastEnd;
		}
		internal int GetIntervalCount() {
			return intervals.Length;
		}
		/// <summary>
		/// The index refers to the sorted order and must be below GetIntervalCount, or the array
		/// access throws.
		/// </summary>
		internal TimeWindow GetInterval(int index) {
			return intervals[index];
		}
	}


		/// <summary>
		/// Kind decides which day field BuildMatrix reads: none for AllDays, FirstDayIndex for
		/// ByWeekday, DayIndex for ByDate. Day is used only for the text in DescribeAssignments.
		/// </summary>
		internal class Assignment {
			internal string SkillName;
			internal double Amount;
			internal enum AssignmentKind {
				AllDays,
				ByWeekday,
				ByDate
			}
			internal AssignmentKind Kind;
			internal DayOfWeek Day;
			internal int FirstDayIndex;
			internal int DayIndex;

			internal Assignment(string skillName,
			        double amount,
			        AssignmentKind kind,
			        DayOfWeek day,
			        int firstDayIndex,
			        int dayIndex) {
				SkillName = skillName;
				Amount = amount;
				Kind = kind;
				Day = day;
				FirstDayIndex = firstDayIndex;
				DayIndex = dayIndex;
			}

			/// <summary>
			/// Builds a new Assignment with the same six field values.
			/// </summary>
			internal Assignment Clone() {
				return new Assignment(SkillName, Amount, Kind, Day, FirstDayIndex, DayIndex);
			}
		}

		/// <summary>
		/// Equality and hash use Code, while ordering uses Name. Two skills with the same name but
		/// different codes therefore sort as ties yet are not equal.
		/// </summary>
		internal class Skill
			: IComparable<Skill> {
			internal readonly string Code = "";
			internal string Name = "";

			internal Skill(string code,
			         string name) {
				Code = code;
				Name = name;
			}

			public override string ToString() {
				return Name;
			}

			public int CompareTo(Skill other) {
				// A null other sorts after this skill.
				if (other == null) return -1;
				return Name.CompareTo(other.Name);
			}

			public override bool Equals(object obj) {
				if (obj == null || GetType() != obj.GetType()) return false;
				Skill other = (Skill)obj;
				return other.Code == Code;
			}

			public override int GetHashCode() {
				return Code.GetHashCode();
			}
		}
		/// <summary>
		/// AddSkill keeps Skills free of duplicate codes, and skillNames caches a comma-separated
		/// list of names that every change rebuilds.
		/// </summary>
		internal class SkillGroup {
			internal readonly string GroupName = "";
			internal int Priority = -1;
			private string skillNames = "";
			internal Skill[] Skills = new Skill[0];

			internal SkillGroup(string groupName) {
				GroupName = groupName;
			}

			internal void AddSkill(Skill skill) {
				if (skill == null) return;
				if (ContainsSkill(skill)) {
					Logger.Log(@"Warning: SkillGroup: '" + skill.Code +
					     @"' already contains skill " + skill + ".");
					return;
				}
				Array.Resize(ref Skills, Skills.Length + 1);
				Skills[Skills.Length - 1] = skill;
				UpdateSkillNames();
			}

			/// <summary>
			/// With skills named A and B the cache becomes "A, B"; with no skills it is an empty
			/// string.
			/// </summary>
			void UpdateSkillNames() {
				if (Skills.Length == 0) {
					skillNames = "";
					return;
				}
				skillNames = Skills[0].Name;
				for (int i = 1; i < Skills.Length; ++i) {
					skillNames += ", " + Skills[i].Name;
				}
			}

			internal bool RemoveSkill(Skill skill) {
				if (!ContainsSkill(skill)) return false;
				// The new array is one slot shorter, which relies on the code appearing only once
				// in Skills, as AddSkill ensures.
				Skill[] remaining = new Skill[Skills.Length - 1];
				int count = 0;
				for (int i = 0; i < Skills.Length; ++i) {
					if (Skills[i].Code != skill.Code) {
						remaining[count] = Skills[i];
						count = count + 1;
					}
				}
				Skills = remaining;
				UpdateSkillNames();
				return true;
			}

			internal string SkillNames() {
				return skillNames;
			}

			/// <summary>
			/// Matches by Code, not by reference or by Name.
			/// </summary>
			internal bool ContainsSkill(Skill skill) {
				if (skill == null) return false;
				for (int i = 0; i < Skills.Length; ++i)
					if (Skills[i].Code == skill.Code)
						return true;
				return false;
			}
		}
		/// <summary>
		/// Label and Id take no part in the hash or in Equals.
		/// </summary>
		internal class SchedulePattern {
			internal Employee[] Shifts;
			internal int[] DayIndexes;
			internal ShiftType[] Employees;
			internal readonly int Id;
			internal readonly int PrimaryIndex;
			internal readonly int SecondaryIndex;
			internal string Label;
			private int hash;

			internal SchedulePattern(Employee[] shifts,
			        int[] dayIndexes,
			        ShiftType[] employees,
			        int primaryIndex,
			        int secondaryIndex,
			        string label,
			        int id) {
				Id = id;
				Shifts = shifts;
				DayIndexes = dayIndexes;
				Employees = employees;
				PrimaryIndex = primaryIndex;
				SecondaryIndex = secondaryIndex;
				Label = label;
				// The hash starts from PrimaryIndex, else SecondaryIndex + 1000, else -1. It then
				// XORs in every day index, each ShiftType's Index and each EmployeeIndex, offset
				// by 2000, 3000 and 4000. XOR makes element order irrelevant: PrimaryIndex 3 with
				// days {0, 1} and no other entries gives 3 ^ 2000 ^ 2001 = 2. Because the hash is
				// fixed here, the arrays must not change while the pattern is used as a key.
				if (primaryIndex >= 0)
					hash = primaryIndex;
				else if (secondaryIndex >= 0)
					hash = secondaryIndex + 1000;
				else
					hash = -1;
				for (int i = 0; i < dayIndexes.Length; ++i)
					hash ^= dayIndexes[i] + 2000;
				for (int i = 0; i < employees.Length; ++i)
					hash ^= employees[i].Index + 3000;
				for (int i = 0; i < shifts.Length; ++i)
					hash ^= shifts[i].EmployeeIndex + 4000;
			}

			/// <summary>
			/// Renders [Shift ids][days][Employee codes], followed by [Label] when Label is not
			/// null. Runs of consecutive days are collapsed, so days {0, 1, 2, 5, 7, 8} print as
			/// 0-2,5,7-8.
			/// </summary>
			public override string ToString() {
				StringBuilder sb = new StringBuilder("[");
				for (int i = 0; i < Shifts.Length; ++i) {
					if ((i + 1) < Shifts.Length) {
						sb.Append(Shifts[i].Id + ",");
					} else {
						sb.Append(Shifts[i].Id);
					}
				}
				sb.Append("][");
				bool inRun = false;
				int runStart = 0;
				for (int i = 0; i < DayIndexes.Length; ++i) {
					int dy = DayIndexes[i];
					// A run opens when the next day is one more than this day and closes at the
					// first gap, where the whole run is written at once.
					if ((i + 1) < DayIndexes.Length) {
						if (DayIndexes[i + 1] == dy + 1) {
							if (!inRun) {
								inRun = true;
								runStart = dy;
							}
						} else {
							if (inRun) {
								sb.Append(runStart.ToString() + "-" + dy.ToString() + ",");
							} else {
								sb.Append(dy.ToString() + ",");
							}
							inRun = false;
						}
					} else if (inRun) {
						sb.Append(runStart.ToString() + "-" + dy.ToString());
					} else {
						sb.Append(dy);
					}
				}
				sb.Append("][");
				for (int i = 0; i < Employees.Length; ++i) {
					if ((i + 1) < Employees.Length) {
						sb.Append(Employees[i].Code + ",");
					} else {
						sb.Append(Employees[i].Code);
					}
				}
				sb.Append("]");
				if (Label!=null)
					sb.Append("[" + Label+ "]");
				return sb.ToString();
			}

			public override int GetHashCode() {
				return hash;
			}

			/// <summary>
			/// Cheap length and index checks run before the element comparisons through
			/// ArrayHelper.
			/// </summary>
			public override bool Equals(object obj) {
				if (obj == null || GetType() != obj.GetType())
					return false;
				SchedulePattern other = (SchedulePattern)obj;
				if (other.Shifts.Length != Shifts.Length)
					return false;
				if (other.DayIndexes.Length != DayIndexes.Length)
					return false;
				if (other.Employees.Length != Employees.Length)
					return false;
				if (PrimaryIndex != other.PrimaryIndex)
					return false;
				if (SecondaryIndex != other.SecondaryIndex)
					return false;
				if (!ArrayHelper<int>.ContainsSameItems(other.DayIndexes, DayIndexes))
					return false;
				if (!ArrayHelper<Employee>.ContainsSameItems(other.Shifts, Shifts))
					return false;
				if (!ArrayHelper<ShiftType>.ContainsSameItems(other.Employees, Employees))
					return false;
				return true;
			}
		}
		internal class VersionInfo {
			internal const string Version = "3.11";
		}
	}
