/*
 * Turns sequence constraints into penalties by running an employee's shifts, day by day, through a
 * prefix tree of patterns. Construction plants every allowed start of every pattern as a path
 * under the root for its start day, and each final node lists the constraint indices it counts
 * toward. ComputeRange moves a set of open tree nodes forward one day at a time through
 * StateBuffers and adds a match to each listed constraint when a final node is reached. Committed
 * runs write the employee's per-day buffers, while trial runs alternate between two private
 * scratch buffers. GetViolation and GetHtmlReport read the committed last buffer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NORRELIX.ScheduleSolver.Core;
using System.Linq;
using App.Rules;

namespace Scheduling
{
	/// <summary>
	/// A sequence constraint.
	/// </summary>
	internal unsafe class SequenceConstraintSet : ConstraintBase
	{
		/// <summary>
		/// Scratch buffers for trial runs; ComputeRange alternates them so the previous day's
		/// buffer is never the one being overwritten.
		/// </summary>
		private StateBuffer firstBuffer;
		private StateBuffer secondBuffer;
		/// <summary>
		/// One root per day, null where no pattern starts on that day.
		/// </summary>
		private PatternNode[] roots;
		/// <summary>
		/// Sum of length minus one over all patterns, used as the node capacity of every buffer. A
		/// pattern of length L can leave at most L-1 partial matches open after a day, one per
		/// recent start day.
		/// </summary>
		private int columnOffset;
		private bool useFirstBuffer = true;
		internal int CountSequences()
		{
			return sequenceConstraints.Length;
		}

		internal int GetColumnOffset()
		{
			return columnOffset;
		}

		private void SetColumnOffset(int value)
		{
			columnOffset = value;
		}

		internal override string Title()
		{
			return "Sequences";
		}

		internal override string Name()
		{
			return "Sequences";
		}
		
		#region Complex add-on
		private SequenceConstraint[] sequenceConstraints = new SequenceConstraint[0];
		
		/// <summary>
		/// Maximum constraints with their positions, kept apart for the early bound check in
		/// ComputeRange.
		/// </summary>
		private (SequenceConstraint Constraint, int ConstraintIndex)[] maxConstraints = new (SequenceConstraint, int)[0];
		internal SequenceConstraintSet(SchedulingPeriod period, List<SequenceConstraint> constraints)
		{
			foreach (SequenceConstraint constraint in constraints)
			{
				// Each accepted weight widens the period's weight range before the tree is built
				// from the full list.
				if (this.AddConstraint(constraint))
				{
					period.UpdateWeightRange(constraint.Weight);
				}
			}
			this.Prepare(period);
		}

		/// <summary>
		/// Prepares evaluation-structures.
		/// </summary>
		private void Prepare(SchedulingPeriod period)
		{
			// The offset is reset before AddPatterns grows it, and the scratch buffers are made
			// afterwards because their capacity depends on the final offset.
			this.roots = new PatternNode[period.DayCount];
			this.SetColumnOffset(0);
			for (int i = 0; i < this.CountSequences(); i++)
			{
				this.AddPatterns(i);
			}
			this.firstBuffer = new StateBuffer(this.GetColumnOffset(), this.CountSequences());
			this.secondBuffer = new StateBuffer(this.GetColumnOffset(), this.CountSequences());
		}

		/// <summary>
		/// Adds a sub constraint to this constraint.
		/// </summary>
		internal bool AddConstraint(SequenceConstraint constraint)
		{
			ArrayHelper.Append(ref this.sequenceConstraints, constraint);
			if (constraint.Kind == default(TaskLabel))
			{
				// The stored index is the constraint's position, taken right after it is appended.
				ArrayHelper.Append(ref this.maxConstraints, (constraint, this.sequenceConstraints.Length - 1));
			}
			return true;
		}

		/// <summary>
		/// Plants each pattern at the same start days that CountMatches counts. Each pattern grows
		/// the column offset by its length minus one, even when no start day fits.
		/// </summary>
		private void AddPatterns(int constraintIndex)
		{
			SequenceConstraint constraint = this.sequenceConstraints[constraintIndex];
			int firstDay = constraint.FirstDay;
			int lastDay = constraint.LastDay;
			for (int i = 0; i < constraint.Patterns.Count; i++)
			{
				StartPattern pattern = constraint.Patterns[i];
				int length = pattern.Length;
				this.SetColumnOffset(this.GetColumnOffset() + (length - 1));
				if (pattern.StartType == StartPattern.StartDayType.Any)
				{
					for (int day = firstDay; day + (length - 1) <= lastDay; day++)
					{
						this.AddPath(constraintIndex, i, day);
					}
				}
				else if (pattern.StartType == StartPattern.StartDayType.Weekday)
				{
					for (int day = pattern.StartOffset; day + (length - 1) <= lastDay; day += 7)
					{
						if (day >= firstDay)
						{
							this.AddPath(constraintIndex, i, day);
						}
					}
				}
				else if (pattern.StartType == StartPattern.StartDayType.DayNumber)
				{
					int day = pattern.StartOffset;
					if (day >= firstDay && day + (length - 1) <= lastDay)
					{
						this.AddPath(constraintIndex, i, day);
					}
				}
				else
				{
					Log.Write("Warning: Unknown StartDayType: " + pattern.StartType.ToString());
				}
			}
		}

		/// <summary>
		/// Walks or extends one node per cell below the start day's root, which is a placeholder
		/// that is never tested itself. Paths of different constraints can end on the same node,
		/// and one match there then counts for every index it lists.
		/// </summary>
		private void AddPath(int constraintIndex, int patternIndex, int day)
		{
			StartPattern pattern = this.sequenceConstraints[constraintIndex].Patterns[patternIndex];
			PatternNode root = this.roots[day];
			if (root == null)
			{
				root = new PatternNode(0, StartPattern.CellState.AnyOf, -1);
				this.roots[day] = root;
			}
			PatternNode node = root;
			for (int i = 0; i < pattern.States.Length; i++)
			{
				node = this.GetOrAddChild(node, pattern, i);
			}
			if (node.MatchedDays == null)
			{
				node.MatchedDays = new int[]
				{
					constraintIndex
				};
				return;
			}
			ArrayHelper.Append(ref node.MatchedDays, constraintIndex);
		}

		/// <summary>
		/// Reuses a child with the same state and parameter index, so patterns sharing a prefix
		/// share nodes. Otherwise it appends a new child one level deeper, so Depth equals the
		/// number of cells matched.
		/// </summary>
		private PatternNode GetOrAddChild(PatternNode parent, StartPattern pattern, int offset)
		{
			(StartPattern.CellState Item1, int Item2) tuple = this.GetCellKey(pattern, offset);
			StartPattern.CellState state = tuple.Item1;
			int value = tuple.Item2;
			if (parent.Children != null)
			{
				for (int j = 0; j < parent.Children.Length; j++)
				{
					PatternNode child = parent.Children[j];
					if (child.State == state && child.Value == value)
					{
						return child;
					}
				}
			}
			PatternNode created = new PatternNode(parent.Depth + 1, state, value);
			if (parent.Children == null)
			{
				parent.Children = new PatternNode[]
				{
					created
				};
			}
			else
			{
				ArrayHelper.Append(ref parent.Children, created);
			}
			return created;
		}

		private (StartPattern.CellState shiftAssignmentAtOffset, int restrictedShiftTypeIndex) GetCellKey(StartPattern pattern, int offset)
		{
			StartPattern.CellState state = pattern.States[offset];
			IndexedItem item = pattern.Parameters[offset];
			// Two parameter objects with the same Index therefore share a node.
			int index = (item == null) ? -1 : item.Index;
			return (state, index);
		}
		#endregion

		#region Methods
		internal override ComputeResult Evaluate(Employee assignment)
		{
			// A full committed pass that refreshes every stored buffer.
			return this.EvaluateRange(assignment, 0, assignment.Definition.Period.DayCount - 1, true);
		}

		internal override ComputeResult EvaluateRange(Employee assignment, int fromDay, int toDay, bool commit)
		{
			return this.ComputeRange(assignment, fromDay, toDay, commit, false, 0.0, 0, null);
		}

		internal override ComputeResult EvaluateRange(Employee assignment, int fromDay, int toDay, bool commit, bool useInitial, double lowerBound, int lowerBoundHard)
		{
			return this.ComputeRange(assignment, fromDay, toDay, commit, useInitial, lowerBound, lowerBoundHard, null);
		}

		/// <param name="seqSetsFoundPositions">(Out)</param>
		internal ComputeResult ComputeRange(Employee assignment, int fromDay, int toDay, bool commit, bool useInitial, double lowerBound, int lowerBoundHard,
			List<(int Item1, int Item2)>[] seqSetsFoundPositions)
		{
			// Runs from fromDay to the end of the period, since a change on one day can complete
			// or break matches later. buffers[fromDay] must already hold committed state for the
			// earlier days.
			SchedulingPeriod period = assignment.Solution.Problem;
			StateBuffer[] buffers = assignment.StateBuffers.Buffers;
			StateBuffer current = buffers[fromDay];
			for (int day = fromDay; day < buffers.Length - 1; day++)
			{
				StateBuffer previous = current;
				if (commit)
				{
					// A committed run overwrites the employee's buffer for the next boundary.
					current = buffers[day + 1];
				}
				else
				{
					if (this.useFirstBuffer)
					{
						current = this.firstBuffer;
					}
					else
					{
						current = this.secondBuffer;
					}
					this.useFirstBuffer = !this.useFirstBuffer;
				}
				// Open nodes are rebuilt each day; only the counts carry over.
				current.NodeCount = 0;
				PatternNode root = this.roots[day];
				if (current.CountArray == null)
				{
					// PackedCounts is a struct, so this assignment copies the whole block of
					// counts.
					current.CountStore = previous.CountStore;
				}
				else
				{
					for (int j = 0; j < current.CountArray.Length; j++)
					{
						current.CountArray[j] = previous.CountArray[j];
					}
				}
				List<int> shifts = assignment.ShiftTypesByDay[day];
				int count = shifts.Count;
				bool isEmpty = count == 0;
				// With exactly one shift, the tests compare against it directly instead of
				// searching the list.
				int firstShift = isEmpty ? 0 : shifts[0];
				{
					int previousCount = previous.NodeCount;
					// k = -1 stands for today's root, which starts new matches; k >= 0 continues
					// the matches left open on earlier days.
					for (int k = -1; k < previousCount; k++)
					{
						PatternNode node;
						if (k < 0)
						{
							if (root == null)
							{
								continue;
							}
							node = root;
						}
						else
						{
							node = previous.Nodes[k];
						}
						foreach (PatternNode child in node.Children)
						{
							// Single needs the shift present. Off needs no shift. AnyOf and NoneOf
							// ask the period whether any of the day's shifts belongs to set Value.
							// NotSingle needs the shift absent, and Either always matches. The
							// remaining state, On, needs at least one shift.
							StartPattern.CellState state = child.State;
							bool matched;
							if (state == StartPattern.CellState.Single)
							{
								if (isEmpty)
								{
									matched = false;
								}
								else if (count == 1)
								{
									matched = firstShift == child.Value;
								}
								else
								{
									matched = shifts.Contains(child.Value);
								}
							}
							else if (state == StartPattern.CellState.Off)
							{
								matched = isEmpty;
							}
							else if (state == StartPattern.CellState.AnyOf || state == StartPattern.CellState.NoneOf)
							{
								bool assigned = false;
								if (!isEmpty)
								{
									for (int j = 0; j < shifts.Count; j++)
									{
										if (period.IsAssigned(child.Value, shifts[j]))
										{
											assigned = true;
											break;
										}
									}
								}
								matched = (state == StartPattern.CellState.AnyOf) ? assigned : !assigned;
							}
							else if (state == StartPattern.CellState.NotSingle)
							{
								if (isEmpty)
								{
									matched = true;
								}
								else if (count == 1)
								{
									matched = firstShift != child.Value;
								}
								else
								{
									matched = !shifts.Contains(child.Value);
								}
							}
							else if (state == StartPattern.CellState.Either)
							{
								matched = true;
							}
							else
							{
								matched = !isEmpty;
							}
							if (!matched)
							{
								continue;
							}
							// A final node adds one to every constraint it lists.
							int[] matchedIndices = child.MatchedDays;
							if (matchedIndices != null)
							{
								if (current.CountArray == null)
								{
									for (int j = 0; j < matchedIndices.Length; j++)
									{
										ref PackedCounts store = ref current.CountStore;
										int index = matchedIndices[j];
										int value = store.Block[index];
										store.Block[index] = value + 1;
									}
								}
								else
								{
									for (int j = 0; j < matchedIndices.Length; j++)
									{
										current.CountArray[matchedIndices[j]]++;
									}
								}
								if (useInitial)
								{
									if (0 > lowerBoundHard)
									{
										return new ComputeResult(0.0, 0, true);
									}
									// Counts only grow as days pass, so each maximum's current
									// excess already bounds its final penalty from below, and the
									// run can stop once the sum reaches lowerBound. For example,
									// Limit 2 with a linear Weight of 1000 and a count of 4
									// already adds 2000.
									if (lowerBoundHard == 0)
									{
										double penalty = 0.0;
										for (int j = 0; j < this.maxConstraints.Length; j++)
										{
											(SequenceConstraint constraint, int constraintIndex) = this.maxConstraints[j];
											int excess = current.GetCount(constraintIndex) - constraint.Limit;
											if (excess > 0)
											{
												if (constraint.Function == default(TaskCategory))
												{
													penalty += constraint.Weight * (double)excess;
												}
												else if (constraint.Function == TaskCategory.Warning)
												{
													penalty += constraint.Weight * (double)excess * (double)excess;
												}
												else
												{
													penalty += constraint.Weight;
												}
											}
										}
										if (FloatComparer.IsGreaterOrEqual(penalty, lowerBound))
										{
											return new ComputeResult(penalty, 0, true);
										}
									}
								}
								// Positions found must be put in all possible SequenceSets
								if (seqSetsFoundPositions != null)
								{
									// The starting position must also be added
									int startPos = day - child.Depth + 1;

									// Depth is the number of cells matched, so a depth-3 node
									// reached on day 10 records the span 8 to 10.
									for (int j = 0; j < matchedIndices.Length; j++)
									{
										int index = matchedIndices[j];
										seqSetsFoundPositions[index].Add((startPos, day));
									}
								}
							}
							// Only nodes with children stay open; a completed path has nothing
							// left to match.
							if (child.Children != null)
							{
								current.Nodes[current.NodeCount] = child;
								current.NodeCount++;
							}
						}
					}
				}
				if (!commit)
				{
					if (day >= toDay)
					{
						// On the last day the loop ends anyway, and the final sum below applies.
						if (day != buffers.Length - 2)
						{
							// If the open nodes equal the stored ones, the remaining days would
							// replay the committed run, so each total is the stored final count
							// plus today's difference. With 4 stored at that boundary, 5 now and 7
							// stored at the end, the total is 8.
							if (this.SameNodes(current, buffers[day + 1]))
							{
								double penalty = 0.0;
								StateBuffer stored = buffers[day + 1];
								StateBuffer last = buffers[buffers.Length - 1];
								int constraintCount = this.CountSequences();
								for (int j = 0; j < constraintCount; j++)
								{
									int difference = current.GetCount(j) - stored.GetCount(j);
									int total = last.GetCount(j) + difference;
									penalty += this.sequenceConstraints[j].ComputePenalty(total);
								}
								return new ComputeResult(penalty, 0, false);
							}
						}
					}
				}
			}
			// After the last day, current holds the counts for the whole period.
			double result = 0.0;
			StateBuffer lastBuffer = current;
			int sequenceCount = this.CountSequences();
			for (int j = 0; j < sequenceCount; j++)
			{
				int matches = lastBuffer.GetCount(j);
				result += this.sequenceConstraints[j].ComputePenalty(matches);
			}
			return new ComputeResult(result, 0, false);
		}

		private bool SameNodes(StateBuffer first, StateBuffer second)
		{
			if (first.NodeCount != second.NodeCount)
			{
				return false;
			}
			for (int i = 0; i < first.NodeCount; i++)
			{
				// Nodes are compared by identity and in the same order; the same nodes in another
				// order count as different.
				if (first.Nodes[i] != second.Nodes[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <param name="always">True if some results should always be returned (when detailed printout is desired).</param>
		internal override App.Rules.Constraint GetViolation(Employee assignment, bool always)
		{
			StateBuffer[] buffers = assignment.StateBuffers.Buffers;
			StateBuffer last = buffers[buffers.Length - 1];
			// Each list is sized by the count already stored, then a committed full pass both
			// refreshes the buffers and fills the lists.
			List<(int Item1, int Item2)>[] seqSetsFoundPositions = new List<(int, int)>[this.CountSequences()];
			for (int i = 0; i < this.CountSequences(); i++)
			{
				int matches = last.GetCount(i);
				seqSetsFoundPositions[i] = new List<(int, int)>(matches);
			}
			double penalty = this.ComputeRange(assignment, 0, assignment.Definition.Period.DayCount - 1, true, false, 0.0, 0, seqSetsFoundPositions).GetPenalty();
			if (!always && FloatComparer.AreEqual(penalty, 0.0))
			{
				return null;
			}
			List<SessionRecord> records = new List<SessionRecord>();
			for (int j = 0; j < this.CountSequences(); j++)
			{
				SequenceConstraint constraint = this.sequenceConstraints[j];
				int matches = last.GetCount(j);
				if (constraint.IsViolated(matches))
				{
					double constraintPenalty = constraint.ComputePenalty(matches);
					List<(int Item1, int Item2)> positions = seqSetsFoundPositions[j];
					// Reports the union of days covered by the constraint's matches. A minimum
					// with no matches is broken with an empty day list.
					HashSet<int> days = new HashSet<int>();
					foreach ((int, int) position in positions)
					{
						int start = position.Item1;
						int end = position.Item2;
						for (int k = start; k <= end; k++)
						{
							days.Add(k);
						}
					}
					SessionRecord record = new SessionRecord();
					record.SetIndex(constraint.FirstDay);
					record.SetSequence(constraint.LastDay);
					record.SetDays(days.ToArray<int>());
					record.SetWeight(constraint.Weight);
					record.SetCode(Format.Text(constraint.Function));
					record.SetLabel((constraint.Label == null) ? "" : constraint.Label);
					record.SetKind(Format.Text(constraint.Kind));
					record.SetBuilding(constraint.Limit.ToString());
					record.SetOrigin(matches.ToString());
					record.SetNotes("");
					record.SetLimit(constraintPenalty);
					records.Add(record);
				}
			}
			if (records.Count == 0)
			{
				return null;
			}
			return new App.Rules.Constraint(this.Title(), penalty, records.ToArray());
		}
		#endregion

		#region String method
		internal override string GetHtmlReport(Employee assignment)
		{
			if (this.CountSequences() == 0)
			{
				return "";
			}
			StringBuilder stringBuilder = new StringBuilder();
			// Every pattern row is padded to the longest pattern, so the Sequences column lines
			// up.
			int maxLength = 0;
			for (int i = 0; i < this.CountSequences(); i++)
			{
				SequenceConstraint constraint = this.sequenceConstraints[i];
				for (int j = 0; j < constraint.Patterns.Count; j++)
				{
					if (constraint.Patterns[j].Length > maxLength)
					{
						maxLength = constraint.Patterns[j].Length;
					}
				}
			}
			stringBuilder.Append("<table cellpadding=\"2\" cellspacing=\"0\" class=\"cnstTbl\" border=\"0\"><tr class=\"cnstHdr\"> <td class=\"cnstHdrCell\">Satisfied</td> <td class=\"cnstHdrCell\">Sequence constraints</td> <td style=\"border-width: 1px 0px 0px 1px;\" class=\"cnstHdrCell\">First day</td> <td style=\"border-width: 0px 0px 1px 1px;\" class=\"cnstHdrCell\" colspan=\"" + maxLength.ToString() + "\">Sequences</td> <td class=\"cnstHdrCell\">Matches</td></tr>");
			StateBuffer[] buffers = assignment.StateBuffers.Buffers;
			StateBuffer last = buffers[buffers.Length - 1];
			for (int k = 0; k < this.CountSequences(); k++)
			{
				SequenceConstraint constraint = this.sequenceConstraints[k];
				int patternCount = constraint.Patterns.Count;
				int matches = last.GetCount(k);
				bool violated = constraint.IsViolated(matches);
				// The status, description and match cells span all of a constraint's pattern rows.
				// The first pattern shares their row, and each further pattern gets a row of its
				// own.
				string rowSpan = " rowspan=\"" + patternCount.ToString() + "\" ";
				stringBuilder.Append("<tr>");
				string kindText = (constraint.Kind == default(TaskLabel)) ? "Max" : "Min";
				StringBuilder description = new StringBuilder("");
				if (constraint.Label != null && constraint.Label != "")
				{
					description.Append("<i>" + constraint.Label + "</i><br/>");
				}
				description.Append(kindText + " <span>" + constraint.Limit.ToString() + "</span>  between days <span>");
				description.Append(constraint.FirstDay.ToString() + "</span>-<span>" + constraint.LastDay.ToString() + "</span> <br/>");
				description.Append("Soft constraint, weight=" + Format.Number(constraint.Weight) + ", func.=" + Format.Text(constraint.Function));
				stringBuilder.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\" " + rowSpan + ">");
				if (violated)
				{
					stringBuilder.Append("<span class=\"cnstCross\"></span>");
				}
				else
				{
					stringBuilder.Append("<span class=\"cnstTick\"></span>");
				}
				stringBuilder.Append("</td><td class=\"ptrnTblCell\" " + rowSpan + ">" + description.ToString() + "</td>");
				// Reads Patterns[0], so every constraint needs at least one pattern.
				stringBuilder.Append(constraint.Patterns[0].RenderRow(maxLength));
				string matchText = matches.ToString();
				stringBuilder.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\" " + rowSpan + ">" + matchText + "</td>");
				stringBuilder.Append("</tr>");
				for (int l = 1; l < constraint.Patterns.Count; l++)
				{
					stringBuilder.Append("<tr>" + constraint.Patterns[l].RenderRow(maxLength) + "</tr>");
				}
			}
			stringBuilder.Append("</table>");
			return stringBuilder.ToString();
		}
		#endregion

		#region Structs and classes
		/// <summary>
		/// Inline room for 256 counters, so up to that many constraints need no separate array and
		/// copy by plain assignment.
		/// </summary>
		internal unsafe struct PackedCounts
		{
			internal fixed int Block[256];
		}

		internal class PatternNode
		{
			/// <summary>
			/// Cells matched from the start day; roots are at 0.
			/// </summary>
			internal int Depth;
			internal StartPattern.CellState State;
			internal int Value;
			/// <summary>
			/// Constraint indices counted when a match ends here; null on nodes that end no path.
			/// </summary>
			internal int[] MatchedDays;
			internal PatternNode[] Children;
			public PatternNode(int depth, StartPattern.CellState state, int value)
			{
				this.Depth = depth;
				this.State = state;
				this.Value = value;
			}
		}

		/// <summary>
		/// Evaluator state at one day boundary: the nodes still open and one match counter per
		/// constraint.
		/// </summary>
		internal class StateBuffer
		{
			internal PatternNode[] Nodes;

			internal int NodeCount;

			internal int[] CountArray;

			internal PackedCounts CountStore;

			internal const int ArrayThreshold = 256;

			internal StateBuffer(int nodeCapacity, int counterCount)
			{
				this.Nodes = new PatternNode[nodeCapacity];
				// Over 256 constraints the counters live in CountArray; otherwise the fixed block
				// is used, and GetCount follows the same choice.
				if (counterCount > ArrayThreshold)
				{
					this.CountArray = new int[counterCount];
				}
			}

			internal int GetCount(int index)
			{
				if (this.CountArray != null)
				{
					return this.CountArray[index];
				}
				return this.CountStore.Block[index];
			}
		}
		#endregion
	}
}
