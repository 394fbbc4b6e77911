using System.Collections.Generic;
using NORRELIX.ScheduleSolver.Core;

namespace Scheduling
{
	/// <summary> A task queue must be a sorted list. As tasks cannot (by definition) overlap, we decided
	/// on sorting the list in ascending order by start time.
	/// </summary>

	internal class TaskChain
	{
		internal Node<TimeBlock> FirstNode
		{
			get { return Tasks.FirstItem; }
		}

		internal Node<TimeBlock> LastNode
		{
			get { return Tasks.LastItem; }
		}

		internal int Count
		{
			get { return Tasks.ItemCount; }
		}

		/// <summary>
		/// The tasks in chain order, as a new array.
		/// </summary>
		internal TimeBlock[] Items
		{
			get
			{
				TimeBlock[] items = new TimeBlock[Count];
				int i = 0;
				for (Node<TimeBlock> node = FirstNode; node != null; node = node.Next)
				{
					items[i++] = node.Item;
				}
				return items;
			}
		}

		internal TaskChain(int index, string label) : this(index, label, null)
		{
		}

		internal LinkList<TimeBlock> Tasks;
		internal int Index;

		internal string Label;
		internal TaskChain(int index, string label, TimeBlock task)
		{
			Index = index;
			Label = label;
			Tasks = new LinkList<TimeBlock>(task);
		}

		internal TaskChain Clone()
		{
			TaskChain copy = new TaskChain(Index, Label);
			for (Node<TimeBlock> node = FirstNode; node != null; node = node.Next)
			{
				copy.Tasks.InsertAtEnd(node.Item);
			}
			return copy;
		}

		internal long LastEnd
		{
			// Needs a non-empty chain; an empty chain throws on LastNode.Item.
			get { return LastNode.Item.endTicks; }
		}

		internal long FirstStart
		{
			get { return FirstNode.Item.startTicks; }
		}

		internal bool Overlaps(TaskChain other)
		{
			return OverlapsTicks(other.FirstStart, other.LastEnd);
		}

		internal bool OverlapsPeriod(System.DateTime start, System.DateTime end)
		{
			return OverlapsTicks(start.Ticks, end.Ticks);
		}

		internal bool OverlapsTicks(long start, long end)
		{
			// Intervals touching only at an endpoint do not overlap, e.g. a chain ending at 10 and
			// a period starting at 10.
			return end > FirstStart && LastEnd > start;
		}

		/// <summary> Given a task, sort the task into this queue. The assumption is that this queue is
		/// already sorted (in ascending order of start times).
		///
		/// </summary>
		internal void InsertSorted(TimeBlock task)
		{
			if (FirstNode == null)
			{
				Tasks.FirstItem = Tasks.LastItem = new Node<TimeBlock>(task);
				Tasks.ItemCount++;
				return;
			}
			else
			{
				Node<TimeBlock> previous = null;
				Node<TimeBlock> current = FirstNode;
				do 
				{
					// Strict less-than puts a task with an equal start time after the existing
					// ones.
					if (task.startTicks < current.Item.startTicks)
					{
						if (previous == null)
						{
							Node<TimeBlock> node = new Node<TimeBlock>(task);
							node.Next = FirstNode;
							// Head insertion is done by hand because InsertAfter needs a preceding
							// node.
							FirstNode.Prev = node;
							Tasks.FirstItem = node;
							Tasks.ItemCount++;
							return;
						}
						Tasks.InsertAfter(previous, task);
						return;
					}

					if (current.Next == null)
					{
						Tasks.InsertAfter(current, task);
						return;
					}

					previous = current;
					current = current.Next;
				} while (true);
			}
		}

		/// <summary> Determine whether a task with specified skill is in the queue or not. </summary>

		internal bool ContainsSkill(int skill)
		{
			// Assumes a non-empty chain; an empty one throws here, as in the loops below.
			Node<TimeBlock> node = FirstNode;
			do
			{
				if (node.Item.Indices.Contains(skill))
				{
					return true;
				}
				node = node.Next;
			} while (node != null);
			return false;
		}

		/// <summary> Returns skill-time required in all tasks of this task queue.
		/// </summary>
		
		internal bool TryGetTotalWeight(int skill, out double total)
		{
			total = 0;
			bool found = false;

			Node<TimeBlock> node = FirstNode;
			do
			{
				// found stays false when no task has the skill, so a genuine total of 0 is told
				// apart from no requirement.
				if (node.Item.TryGetValueAt(skill, out double value))
				{
					total += value;
					found = true;
				}
				node = node.Next;
			} while (node != null);
			return found;
		}

		/// <summary> Compares two lists of task queues. </summary>

		internal static bool SameChains(List<TaskChain> first, List<TaskChain> second)
		{
			if (first == null && second == null)
			{
				return true;
			}

			if (first == null || second == null)
			{
				return false;
			}

			if (first.Count != second.Count)
			{
				return false;
			}

			for (int i = 0; i < first.Count; i++)
			{
				// Matching is by set membership, so duplicate chains in one list may match a
				// single chain in the other.
				if (!ContainsChain(second, first[i]))
					return false;
			}

			return true;
		}

		/// <summary> Checks if a specific queue is present in the given list.
		/// </summary>
		private static bool ContainsChain(List<TaskChain> chains, TaskChain chain)
		{
			for (int i = 0; i < chains.Count; i++)
			{
				if (chains[i].HasSameTasks(chain))
					return true;
			}
			return false;
		}

		/// <summary> Compares two task queue objects.  </summary>

		internal static bool ChainsEqual(TaskChain first, TaskChain second)
		{
			if (first == null && second == null) return true;
			if (first == null || second == null) return false;

			return first.HasSameTasks(second);
		}

		/// <summary> Returns whether a given other queue contains the same tasks as this queue. As they are
		/// sorted within their queues identifying queue equality linear in the number of tasks.
		/// </summary>
		private bool HasSameTasks(TaskChain other)
		{
			if (other == null) return false;

			if (Count != other.Count) return false;

			Node<TimeBlock> node = FirstNode;
			do
			{
				// Tasks are compared by Rank, which AddTask sets to the task's position and which
				// is unique per period.
				if (!other.ContainsRank(node.Item.Rank))
					return false;

				node = node.Next;
			} while (node != null);
			return true;
		}

		/// <summary> Checks if a specific task is present in queue. </summary>

		private bool ContainsRank(int rank)
		{
			Node<TimeBlock> node = FirstNode;
			do
			{
				if (node.Item.Rank == rank)
				{
					return true;
				}
				node = node.Next;
			} while (node != null);
			return false;
		}
	}
}
