/*
 * Declares the fields shared by Assignment, Grouping and Allocation in one abstract base. All four
 * types only hold data and have no behaviour.
 */
using System.Collections.Generic;
using Candidates;
using Scheduling;

namespace Candidates
{
   internal abstract class EntityBase
   {
      internal Employee Calendar;
      internal double Weight;

      internal int Priority;
      internal bool IsActive;
      internal long Offset;
   };
}

namespace Scheduling
{
   internal class Assignment : EntityBase
   {
      internal TimeBlock Shift;
      internal TaskChain Worker;
   }

   internal class Grouping : EntityBase
   {
      internal List<TaskChain> Employees;
   }

   internal class Allocation : EntityBase
   {
      internal TaskChain Owner;
      internal int Slot;
   }
}
