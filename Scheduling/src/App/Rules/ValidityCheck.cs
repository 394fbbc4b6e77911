/*
 * Carries the details of a change (name, start and end solutions, duration, ticks and solver), and
 * checks whether any employee in a schedule solution is violated. ChangeEventArgs only holds the
 * values given to its constructor, and ValidityCheck computes its flag once when it is
 * constructed.
 */
using System;
using Candidates;
using Scheduling;

namespace App.Rules
{
   /// <summary>
   /// Immutable: all fields are readonly and exposed only through getters.
   /// </summary>
   public class ChangeEventArgs : EventArgs
   {
      private readonly string _name;
      private readonly Solution _start;
      private readonly Solution _end;
      private readonly TimeSpan _duration;
      private readonly long _ticks;
      private readonly RosterSolver _context;

      public string Name
      {
         get { return _name; }
      }
      public Solution Start
      {
         get { return _start; }
      }
      public Solution End
      {
         get { return _end; }
      }
      public TimeSpan Duration
      {
         get { return _duration; }
      }
      public long Ticks
      {
         get { return _ticks; }
      }
      public RosterSolver Context
      {
         get { return _context; }
      }

      internal ChangeEventArgs(RosterSolver context, string name, Solution start, Solution end, TimeSpan duration, long ticks)
      {
         _context = context;
         _name = name;
         _start = start;
         _end = end;
         _duration = duration;
         _ticks = ticks;
      }
   }

   internal class ValidityCheck
   {
      internal readonly bool HasViolation;

      /// <summary>
      /// Stops at the first employee whose IsViolated returns true. With no violated employee, or
      /// no employees at all, HasViolation keeps its default false.
      /// </summary>
      internal ValidityCheck(ScheduleSolution solution)
      {
         for( int ix = 0; ix < solution.Employees.Length; ++ix )
         {
            if( solution.Employees[ix].IsViolated() )
            {
               HasViolation = true;
               return;
            }
         }
      }
   }
}
