using System.Collections.Generic;

namespace Rostering2
{
	internal partial class PatternCache
	{
		private MoveList[] moveLists;

		/// <summary>
		/// Builds, once, the move lists the pattern searcher walks: one list per automaton state,
		/// numbered by state Id. Returns the largest number of lists a search state can hold at
		/// once, which is the state count because every state has one parent edge per day.
		/// </summary>
		internal int Build()
		{
			if (this.moveLists != null)
			{
				return this.stateCount;
			}
			this.moveLists = new MoveList[this.stateCount];
			List<State> pending = new List<State>();
			pending.Add(this.rootState);
			this.moveLists[this.rootState.Id] = new MoveList(this.rootState.Id, this.dayCount);
			while (pending.Count > 0)
			{
				State state = pending[pending.Count - 1];
				pending.RemoveAt(pending.Count - 1);
				MoveList list = this.moveLists[state.Id];
				list.IsFinal = state.IsLeaf;
				list.HasTargets = state.HasMatches;
				for (int day = 0; day < this.dayCount; day++)
				{
					Match[] matches = state.Matches[day];
					if (matches != null)
					{
						list.Targets[day] = new MoveTarget[matches.Length];
						for (int m = 0; m < matches.Length; m++)
						{
							list.Targets[day][m] = new MoveTarget(matches[m].RequirementIndex, matches[m].PatternIndex);
						}
					}
					Transition[] transitions = state.Transitions[day];
					if (transitions == null)
					{
						continue;
					}
					list.Entries[day] = new MoveEntry[transitions.Length];
					for (int t = 0; t < transitions.Length; t++)
					{
						Transition transition = transitions[t];
						MoveList next = this.moveLists[transition.Target.Id];
						if (next == null)
						{
							next = new MoveList(transition.Target.Id, this.dayCount);
							this.moveLists[transition.Target.Id] = next;
							pending.Add(transition.Target);
						}
						list.Entries[day][t] = new MoveEntry(transition.DayState, transition.Value, next);
					}
				}
			}
			return this.stateCount;
		}

		internal MoveList Root()
		{
			this.Build();
			return this.moveLists[this.rootState.Id];
		}

		/// <summary>
		/// A state of the automaton as the searcher sees it: edges and matches by day.
		/// </summary>
		internal class MoveList
		{
			internal MoveList(int id, int dayCount)
			{
				this.Id = id;
				this.Entries = new MoveEntry[dayCount][];
				this.Targets = new MoveTarget[dayCount][];
			}

			internal readonly int Id;

			internal readonly MoveEntry[][] Entries;

			internal readonly MoveTarget[][] Targets;

			internal bool HasTargets;

			internal bool IsFinal;
		}

		/// <summary>
		/// An edge: the day state it accepts, the shift or group index it tests, and the list it
		/// leads to.
		/// </summary>
		internal class MoveEntry
		{
			internal MoveEntry(DayPattern.DayState state, int shiftIndex, MoveList next)
			{
				this.State = state;
				this.ShiftIndex = shiftIndex;
				this.Next = next;
			}

			internal readonly DayPattern.DayState State;

			internal readonly int ShiftIndex;

			internal readonly MoveList Next;
		}

		/// <summary>
		/// A pattern of a requirement completed on entering a list.
		/// </summary>
		internal class MoveTarget
		{
			internal MoveTarget(int variableIndex, int patternIndex)
			{
				this.VariableIndex = variableIndex;
				this.PatternIndex = patternIndex;
			}

			internal readonly int VariableIndex;

			internal readonly int PatternIndex;
		}

		/// <summary>
		/// The lists reached on one day; Count is the number in use.
		/// </summary>
		internal class MoveBuffer
		{
			internal MoveBuffer(int capacity, int requirementCount)
			{
				this.Lists = new MoveList[capacity];
			}

			internal MoveList[] Lists;

			internal int Count;
		}

		internal unsafe partial struct InlineCounts
		{
			internal int Get(int index)
			{
				return this.Values[index];
			}

			internal void Set(int index, int value)
			{
				this.Values[index] = value;
			}
		}
	}
}
