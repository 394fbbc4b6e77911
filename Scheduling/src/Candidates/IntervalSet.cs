/*
 * Wraps time blocks in intervals with precomputed start, length and end ticks, and keeps them in a
 * cloneable set with a total and a span. An interval starts from one block and can collect more
 * blocks through AddShift.
 */
using System;
using System.Collections.Generic;
using App.Rules;
using Scheduling;

#pragma warning disable 649

namespace Candidates
{
   internal class Interval
   {
      internal readonly long StartTicks;
      internal readonly long LengthTicks;
      internal readonly long EndTicks;
      internal readonly int Index;
      internal TimeBlock[] Shifts;

      internal Interval(TimeBlock block)
      {
         Shifts = new[] { block };
         StartTicks = block.startTicks;
         LengthTicks = block.durationTicks;
         EndTicks = StartTicks + LengthTicks;
         Index = block.Index;
      }

      /// <summary>
      /// Orders intervals by end tick and returns only -1, 0 or 1, with no cast of the long
      /// difference to int. For example, ends of 100 and 40 give 1.
      /// </summary>
      internal static int Compare(Interval first, Interval second)
      {
         long diff = first.EndTicks - second.EndTicks;
         if( diff < 0L )
         {
            return -1;
         }
         if( diff > 0L )
         {
            return 1;
         }
         return 0;
      }

      internal void AddShift(TimeBlock block)
      {
         ArrayHelper.Append( ref Shifts, block );
      }
   }

   internal class IntervalSet
   {
      internal List<Interval> Intervals;
      internal int Total;
      internal long Span;

      internal IntervalSet()
      {
         Intervals = new List<Interval>();
      }

      /// <summary>
      /// Copies the list, so adding or removing intervals in the copy leaves the original as it
      /// was, but both lists refer to the same Interval objects.
      /// </summary>
      internal IntervalSet Clone()
      {
         var copy = new IntervalSet();
         copy.Intervals.AddRange( Intervals );
         copy.Span = Span;
         copy.Total = Total;
         return copy;
      }
   }
}
