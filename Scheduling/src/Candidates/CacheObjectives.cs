/*
 * Defines a rule that checks scheduling solutions, and two key types for hash collections whose
 * equality ignores element order. RuleTemplate pairs a feasibility predicate with a cost function
 * over a solution's term values. When a solution fails the predicate, it turns the clamped cost
 * plus the employees and secondary indices named by its IndexGroups into a SectionRecord.
 * IndexGroup sorts its arrays once when built, while SortedIndexKey uses a hash that ignores order
 * and sorts a copy only when compared. Both cache their hash codes, so their contents must not
 * change after creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scheduling;
using static System.Math;

namespace Candidates
{
	internal class RuleTemplate
	{
		internal int Weight;
		Func<double[], bool> feasibilityCheck; 
		Func<double[], double> costFunction; 
		internal IndexGroup[] Groups;
		internal string Title;
		internal string Id;
		internal string Description;
		internal string Category; 

		public RuleTemplate(Func<double[], bool> isFeasible, Func<double[], double> computeCost, IndexGroup[] groups, string title, string id, string description, string category)
		{
			feasibilityCheck = isFeasible;
			costFunction = computeCost;
			Groups = groups;
			Title = title;
			Id = id;
			Description = description;
			Category = category;
		}

		internal bool IsFeasible(double[] values)
		{
			return feasibilityCheck(values);
		}
		/// <summary>
		/// Infinite costs count as zero and negative costs are raised to zero, so -3 gives 0 while
		/// 2.5 stays 2.5.
		/// </summary>
		internal double ComputeCost(double[] values) 
		{
			double value = costFunction(values);
			if (double.IsInfinity(value))
			{
				return 0; 
			}

			return Max(value, 0); 
		}
		/// <summary>
		/// Returns null when the solution is feasible; only infeasible solutions produce a record,
		/// with the clamped cost as credits.
		/// </summary>
		internal SectionRecord BuildResult(ScheduleSolution solution)
		{
			if (!IsFeasible(solution.TermValues)) 
			{
				double value = ComputeCost(solution.TermValues); 
				HashSet<int> uniqueIntegersUsed = new HashSet<int>();
				HashSet<string> uniqueTasksUsed = new HashSet<string>(); 
				for (int i = 0; i < Groups.Length; i++)
				{
					IndexGroup curBranch = Groups[i];
					for (int j = 0; j < curBranch.PrimaryIds.Length; j++)
					{
						// Primary ids are resolved to employees through the solution's problem,
						// and the set keys on the employee Id string, so an employee named by
						// several groups appears once.
						uniqueTasksUsed.Add(solution.Problem.EmployeeAt(curBranch.PrimaryIds[j]).Id); 
					}
					for (int o = 0; o < curBranch.SecondaryIds.Length; o++)
					{
						uniqueIntegersUsed.Add(curBranch.SecondaryIds[o]); 
					}
				}

				SectionRecord penalty = new SectionRecord();

				penalty.SetDepartment(Id);
				penalty.SetInstructor(Title);
				penalty.SetTitle("Expression");
				penalty.SetCredits(value);
				penalty.SetRoom("false");
				penalty.SetSection(Description);
				penalty.SetSubject(Category);
				// Both arrays come out in HashSet enumeration order, not sorted.
				penalty.SetTags(uniqueTasksUsed.ToArray()); 
				penalty.SetDayIndexes(uniqueIntegersUsed.ToArray());
				return penalty;
			}

			return null;
		}

	}
    /// <summary>
    /// A hash key for a bag of integers: lists holding the same values in any order are equal and
    /// hash alike, so [3,1] matches [1,3].
    /// </summary>
    internal class SortedIndexKey
	{
		private bool isSorted; 
		internal List<int> Indices; 
		private readonly int hashCode;

		public SortedIndexKey(List<int> linear)
		{
			this.Indices = linear;
			this.hashCode = 1;

			for (int b = 0; b < linear.Count; b++)
			{
				// Multiplication is commutative, so order does not matter; every factor is odd, so
				// the wrapping product stays odd and never becomes zero. An empty list hashes to
				// 1.
				this.hashCode *= 1779033703 + 2 * linear[b];
			}
		}
		public override int GetHashCode()
		{
			return this.hashCode;
		}
		public override bool Equals(object other)
		{
			if (other == null || this.GetType() != other.GetType())
			{
				return false;
			}

			SortedIndexKey e = (SortedIndexKey)other;
			if (e.Indices.Count != this.Indices.Count)
				return false;

			// Sorting both sides replaces each Indices with a sorted copy, so the caller's list is
			// never reordered and each key sorts at most once.
			e.Sort();
			this.Sort();

			for (int a = 0; a < this.Indices.Count; a++)
			{
				if (e.Indices[a] != this.Indices[a])
				{
					return false;
				}
			}

			return true;
		}
		private void Sort()
		{
			if (isSorted)
			{
				return;
			}

			Indices = Copy(Indices);
			// Insertion sort, done in place on the fresh copy.
			for (int f = 1; f < Indices.Count; f++)
			{
				int g = Indices[f];
				int h = f - 1; 
				while (h >= 0 && Indices[h] > g)
				{
					Indices[h + 1] = Indices[h];
					h = h - 1;
				}
				Indices[h + 1] = g;
			}
			isSorted = true;
		}
		private List<int> Copy(List<int> list)
		{
			List<int> copy = new List<int>(list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				copy.Add(list[i]);
			}
			
			return copy;
		}
    }

	/// <summary>
	/// A group key whose arrays are sorted at construction, so groups built from the same ids in
	/// any order compare equal element by element.
	/// </summary>
	internal class IndexGroup
	{
		internal int[] PrimaryIds;
		internal int[] SecondaryIds;
		internal int[] TertiaryIds;
		internal int Tag;
        internal readonly int Capacity;
        private int hashCode;

        public IndexGroup(int[] tasks, int[] integerFloat, int[] integerString, int flag, int index)
        {
	        // Sorts the caller's arrays in place and keeps those same arrays, so the caller sees
	        // the reordering.
	        Array.Sort(tasks, (a, b) => { return a - b; });
	        Array.Sort(integerFloat, (a, b) => { return a - b; });
	        Array.Sort(integerString, (a, b) => { return a - b; });
	        PrimaryIds = tasks; 
	        SecondaryIds = integerFloat; 
	        TertiaryIds = integerString; 
	        Tag = flag;
	        // The hash is fixed here, so the arrays must not be edited afterwards; Capacity takes
	        // part in neither the hash nor Equals.
	        hashCode = ComputeHash();
	        Capacity = index;
        }
        public override int GetHashCode()
        {
	        return hashCode;
        }
        public override bool Equals(object other)
        {
	        if (other == null || GetType() != other.GetType())
	        {
		        return false;
	        }

	        IndexGroup obj = other as IndexGroup;
	        if (Tag != obj.Tag)
	        {
		        return false;
	        }
	        if (PrimaryIds.Length != obj.PrimaryIds.Length)
	        {
		        return false;
	        }
	        if (SecondaryIds.Length != obj.SecondaryIds.Length)
	        {
		        return false;
	        }
	        if (TertiaryIds.Length != obj.TertiaryIds.Length)
	        {
		        return false;
	        }
	        for (int i = 0; i < PrimaryIds.Length; i++)
	        {
		        if (PrimaryIds[i] != obj.PrimaryIds[i])
		        {
			        return false;
		        }
	        }
	        for (int j = 0; j < SecondaryIds.Length; j++)
	        {
		        if (SecondaryIds[j] != obj.SecondaryIds[j])
		        {
			        return false;
		        }
	        }
	        for (int k = 0; k < TertiaryIds.Length; k++)
	        {
		        if (TertiaryIds[k] != obj.TertiaryIds[k])
		        {
			        return false;
		        }
	        }

	        return true;
        }
        private int ComputeHash()
        {
	        int hash = 17; 
	        // A negative Tag adds nothing to the hash but still takes part in Equals. With Tag 0
	        // and PrimaryIds [5], the hash is (17*23+2)*23+5 = 9044.
	        if (Tag >= 0)
		        hash = hash * 23 + (Tag + 2);
	        for (int i = 0; i < PrimaryIds.Length; i++)
	        {
		        hash = hash * 23 + PrimaryIds[i];
	        }
	        for (int j = 0; j < SecondaryIds.Length; j++)
	        {
		        hash = hash * 23 + SecondaryIds[j];
	        }
	        for (int k = 0; k < TertiaryIds.Length; k++)
	        {
		        hash = hash * 23 + TertiaryIds[k];
	        }

	        return hash; 
        }
    }
}
