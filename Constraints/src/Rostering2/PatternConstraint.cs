/*
 * Defines day-by-day shift patterns and a requirement that counts how often those patterns occur
 * inside a window of roster days, with a score for how far that count strays from a target.
 * DayPattern holds one state per day, plus the Singles and Groups arrays that are read at the same
 * day position. It renders itself as HTML table cells or as plain text. PatternRequirement owns a
 * list of patterns and the FirstDay..LastDay window. CountDays gives the number of possible
 * placements, which sizes the Scores table that PreCalculateScores fills. Relax, TryTighten,
 * Revert and Restore change the constraint kind and rebuild Scores whenever they change it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ELTERO.NRP.Core;
using Rostering;

namespace Rostering2
{
    /// <summary>
    /// Days drives the pattern. Singles is read only at positions whose state is Single or
    /// NotSingle, and Groups only at AnyOf or NoneOf positions, so both arrays must reach those
    /// positions.
    /// </summary>
    internal class DayPattern
    {
        internal enum StartDayType
        {
            AnyDay, Weekday, Date, DayIndex
        }
        internal enum DayState
        {
            Either, Off, Single, NotSingle, AnyOf, NoneOf, On
        }
        /// <summary>
        /// Used as the start day for Date and DayIndex. For Weekday it is also the first day index
        /// from which CountDays and NarrowDays step forward by 7.
        /// </summary>
        internal int StartValue;
        internal DayState[] Days;
        internal ShiftType[] Singles;
        internal ShiftGroup[] Groups;
        internal StartDayType StartType;
        /// <summary>
        /// Taken from the length of the Days array at construction and not kept in step if Days is
        /// replaced later.
        /// </summary>
        internal int DayCount;
        internal System.DayOfWeek StartWeekday;

        internal DayPattern(int day, StartDayType startType, DayState[] type, System.DayOfWeek dayOfWeek, ShiftType[] singles, ShiftGroup[] groups)
        {
            this.StartValue = day;
            this.StartType = startType;
            this.Days = type;
            this.StartWeekday = dayOfWeek;
            this.Singles = singles;
            this.Groups = groups;
            this.DayCount = type.Length;
        }
        /// <summary>
        /// Copies all three arrays, so the clone's per-day entries can be changed without touching
        /// this pattern. This requires Singles and Groups to be non-null even when no position uses
        /// them.
        /// </summary>
        internal DayPattern Clone()
        {
            DayState[] type = new DayState[this.Days.Length];
            System.Array.Copy(this.Days, type, type.Length);
            ShiftType[] singles = new ShiftType[this.Singles.Length];
            System.Array.Copy(this.Singles, singles, singles.Length);
            ShiftGroup[] groups = new ShiftGroup[this.Groups.Length];
            System.Array.Copy(this.Groups, groups, groups.Length);
            return new DayPattern(this.StartValue, this.StartType, type, this.StartWeekday, singles, groups);
        }
        /// <summary>
        /// Emits one table cell per day. AnyOf and NoneOf list the group's shift types joined by "
        /// or&lt;br/&gt;", so a NoneOf group of A and B renders "Not A or&lt;br/&gt;B". Those
        /// groups need at least one shift type.
        /// </summary>
        internal string RenderDays()
        {
            StringBuilder numRowsHTML = new StringBuilder();

            for (int Day = 0; Day < this.Days.Length; Day++)
            {
                DayState type = this.Days[Day];
                numRowsHTML.Append("<td class=\"ptrnTblCell\" valign=\"top\" style=\"text-align: center\">");
                if (type == DayState.Off)
                {
                    numRowsHTML.Append("Off");
                }
                else if (type == DayState.Either)
                {
                    numRowsHTML.Append("Off<br/>or<br/>On");
                }
                else if (type == DayState.On)
                {
                    numRowsHTML.Append("On");
                }
                else if (type == DayState.Single)
                {
                    ShiftType r = this.Singles[Day];
                    numRowsHTML.Append(r.DisplayName);
                }
                else if (type == DayState.NotSingle)
                {
                    ShiftType r = this.Singles[Day];
                    numRowsHTML.Append("<nobr>Not " + r.DisplayName + "</nobr>");
                }
                else if (type == DayState.AnyOf)
                {
                    ShiftGroup sh = this.Groups[Day];
                    numRowsHTML.Append(sh.ShiftTypes[0].DisplayName);
                    for (int x = 1; x < sh.ShiftTypes.Length; x++) numRowsHTML.Append(" or<br/>" + sh.ShiftTypes[x].DisplayName);
                }
                else if (type == DayState.NoneOf)
                {
                    ShiftGroup sh = this.Groups[Day];
                    numRowsHTML.Append("Not " + sh.ShiftTypes[0].DisplayName);
                    for (int x = 1; x < sh.ShiftTypes.Length; x++) numRowsHTML.Append(" or<br/>" + sh.ShiftTypes[x].DisplayName);
                }
                numRowsHTML.Append("</td>");
            }

            return numRowsHTML.ToString();
        }
        /// <summary>
        /// Date and DayIndex both give the raw StartValue, while Weekday gives the weekday name
        /// such as "Monday". AnyDay gives an empty label.
        /// </summary>
        internal string StartLabel()
        {
            if (this.StartType == StartDayType.AnyDay) return ("");
            if (this.StartType == StartDayType.DayIndex) return (this.StartValue.ToString());
            if (this.StartType == StartDayType.Date) return (this.StartValue.ToString());
            if (this.StartType == StartDayType.Weekday) return (this.StartWeekday.ToString());
            return ("");
        }
        /// <summary>
        /// Builds a table row of a start cell, the pattern's day cells, and blank cells that pad
        /// the row to colnum day columns. For example, colnum 7 and DayCount 4 add 3 blanks; when
        /// DayCount is colnum or more, no blanks are added.
        /// </summary>
        internal string RenderRow(int colnum)
        {
            StringBuilder defnHTML = new StringBuilder();
            //START DAY----------------------
            if (this.StartType == StartDayType.Weekday)
            {
                // The appended "s" turns a weekday label into a plural, such as "Mondays".
                defnHTML.Append("<td class=\"ptrnTblCell\" valign=\"top\">" + StartLabel() + "s</td>");
            }
            else if (this.StartType == StartDayType.Date || this.StartType == StartDayType.DayIndex)
            {
                defnHTML.Append("<td class=\"ptrnTblCell\" valign=\"top\">" + StartLabel() + "</td>");
            }
            else
            {
                defnHTML.Append("<td class=\"ptrnTblCell\" valign=\"top\">All</td>");
            }
            //MAIN DAYS----------------------
            defnHTML.Append(this.RenderDays());
            //REMAINING DAYS-----------------
            for (int x = 1; x <= colnum - DayCount; x++)
            {
                defnHTML.Append("<td class=\"ptrnTblCell\">&nbsp;</td>");
            }

            return defnHTML.ToString();
        }

        /// <summary>
        /// Produces text such as "Starting on any day : Off, On, Not X, [group]". Group
        /// descriptions come from ShiftGroup.Describe.
        /// </summary>
        public override string ToString()
        {
            StringBuilder defn = new StringBuilder("Starting on ");
            if (this.StartType == StartDayType.AnyDay)
            {
                defn.Append("any day");
            }
            else if (this.StartType == StartDayType.DayIndex)
            {
                defn.Append("day " + this.StartValue.ToString());
            }
            else
            {
                defn.Append(this.StartLabel());
            }
            defn.Append(" : ");
            for (int x = 0; x < this.Days.Length; x++)
            {
                DayState type = this.Days[x];
                if (type == DayState.Off)
                {
                    defn.Append("Off");
                }
                else if (type == DayState.Either)
                {
                    defn.Append("Off or On");
                }
                else if (type == DayState.On)
                {
                    defn.Append("On");
                }
                else if (type == DayState.Single)
                {
                    ShiftType rea = this.Singles[x];
                    defn.Append(rea.DisplayName);

                }
                else if (type == DayState.NotSingle)
                {
                    ShiftType rea = this.Singles[x];
                    defn.Append("Not " + rea.DisplayName);
                }
                else if (type == DayState.AnyOf)
                {
                    ShiftGroup sh = this.Groups[x];
                    defn.Append("[" + sh.Describe() + "]");
                }
                else if (type == DayState.NoneOf)
                {
                    ShiftGroup sh = this.Groups[x];
                    defn.Append("Not [" + sh.Describe() + "]");
                }

                if (x != this.Days.Length - 1)
                {
                    defn.Append(", ");
                }
            }
            return defn.ToString();
        }
    }
    /// <summary>
    /// Counts placements of any of its patterns within FirstDay..LastDay against MatchCount.
    /// MatchMode decides whether falling short of or going over that count is penalised.
    /// </summary>
    internal class PatternRequirement : RosterConstraint
    {
      internal List<DayPattern> Patterns;
      internal int FirstDay;
      internal int LastDay;
      internal int MatchCount;
      internal RosterConstraint.OptimizationSense MatchMode;
      /// <summary>
      /// Indexed by the number of matches; holds the penalty for that count.
      /// </summary>
      internal double[] Scores;
      /// <summary>
      /// One random seed per possible match count, filled by IsRelaxed.
      /// </summary>
      internal int[] Seeds;
      internal double Weight = 1000;
      internal String Description = "";
      internal String Notes = String.Empty;
      internal RosterConstraint.ConstraintKind Function = RosterConstraint.ConstraintKind.Constraint;
      private bool relaxed;
      private RosterConstraint.ConstraintKind previousFunction;
      internal PatternRequirement(int minDay, int maxDay)
      {
        this.FirstDay = minDay;
        this.LastDay = maxDay;
      }
      /// <summary>
      /// Sizes Scores and Seeds to CountDays()+1, so every match count from 0 up to the total
      /// number of placements has an entry. Patterns, the window, MatchCount and MatchMode must be
      /// set first. Seeds come from the shared Calendar.Rng in the range 0 to int.MaxValue-1.
      /// </summary>
      internal void IsRelaxed()
      {
        int n = this.CountDays();
        this.Scores = new double[n + 1];
        this.PreCalculateScores();
        this.Seeds = new int[n + 1];
        for (int i = 0; i < this.Seeds.Length; i++)
        {
          this.Seeds[i] = Rostering.Calendar.Rng.Next(0, 2147483647);
        }
      }
      /// <summary>
      /// Fills the penalty for each possible count i from its distance to MatchCount. For example,
      /// with MatchCount 3, Minimize and Weight 1000, i=1 is 2 short, giving 2000 when Linear, 4000
      /// when Quadratic, and 1000 when Constant.
      /// </summary>
      private void PreCalculateScores()
      {
        for (int i = 0; i < this.Scores.Length; i++)
        {
          int num = 0;
          if (this.MatchMode == RosterConstraint.OptimizationSense.Minimize)
          {
            // Minimize penalises only counts below MatchCount; Maximize penalises only counts
            // above it. Any other mode leaves num at 0.
            if (i < this.MatchCount)
            {
              num = this.MatchCount - i;
            }
          }
          else if (this.MatchMode == RosterConstraint.OptimizationSense.Maximize && i > this.MatchCount)
          {
            num = i - this.MatchCount;
          }
          double num2 = 0.0;
          // Entries whose distance is zero are not written, so they keep whatever value they
          // already held.
          if (num != 0)
          {
            // Hard and Disabled both score 0.0 here. Any kind not listed only logs a warning and stores 0.0.
            if (Function == RosterConstraint.ConstraintKind.Linear)
              num2 = Weight * num;
            else if (Function == RosterConstraint.ConstraintKind.Quadratic)
              num2 = this.Weight * num * num;
            else if (Function == RosterConstraint.ConstraintKind.Constant)
              num2 = Weight;
            else if (Function == RosterConstraint.ConstraintKind.Constraint)
              num2 = 0.0;
            else if (Function == RosterConstraint.ConstraintKind.ConditionalVar)
              num2 = 0.0;
            else
              ConsoleWriter.WriteLine("Warning: Unknown Function '" + Function.ToString() + "' @ PreCalculateScores()");
            Scores[i] = num2;
          }
        }
      }
      /// <summary>
      /// Sums the number of start days at which each pattern fits entirely inside the window. For
      /// example, an AnyDay pattern of 3 days in window 0..6 can start on days 0 to 4, giving 5.
      /// </summary>
      internal int CountDays()
      {
        int num = 0;
        for (int i = 0; i < this.Patterns.Count; i++)
        {
          DayPattern pattern = this.Patterns[i];
          int defnLength = pattern.DayCount;
          if (pattern.StartType == DayPattern.StartDayType.AnyDay)
          {
            //Can start on any day
            for (int dayNum = this.FirstDay; dayNum + defnLength - 1 <= this.LastDay; dayNum++) num++;
          }
          else if (pattern.StartType == DayPattern.StartDayType.Weekday)
          {
            //Has to start on a day in some week
            for (int dayNum = pattern.StartValue; dayNum + defnLength - 1 <= this.LastDay; dayNum += 7) if (dayNum >= this.FirstDay) num++;
          }
          else if (pattern.StartType == DayPattern.StartDayType.Date || pattern.StartType == DayPattern.StartDayType.DayIndex)
          {
            //Has to start on a specific day
            int dayNum = pattern.StartValue;
            // A fixed-start pattern adds one placement only if it both starts within the window
            // and ends by LastDay.
            if (dayNum >= this.FirstDay && dayNum + defnLength - 1 <= this.LastDay) num++;
          }
          else ConsoleWriter.WriteLine("Warning: Unknown StartDayType: " + pattern.StartType.ToString());
        }
        return num;
      }
      internal override bool Relax(double d)
      {
        // Only a Hard requirement can be relaxed. It becomes Linear with weight d, and
        // relaxed records that Restore should return it to Hard.
        if (this.Function == RosterConstraint.ConstraintKind.Constraint)
        {
          this.Function = RosterConstraint.ConstraintKind.Linear;
          this.Weight = d;
          this.relaxed = true;
          this.PreCalculateScores();
          return true;
        }
        this.relaxed = false;
        return false;
      }
      
      /// <summary>
      /// previousFunction is saved before the weight test, so a later Revert restores the kind even
      /// when this call changed nothing.
      /// </summary>
      internal override bool TryTighten(double d)//Try to improve
      {
          this.previousFunction = this.Function;
          // Tightens to Hard only when the current weight exceeds d and the kind is a soft one.
          // Hard and Disabled are never tightened here.
          if (Dbl.GT(this.Weight, d))
          {
              if (this.Function == RosterConstraint.ConstraintKind.Linear || Function == RosterConstraint.ConstraintKind.Quadratic || this.Function == RosterConstraint.ConstraintKind.Constant)
              {
                  this.Function = RosterConstraint.ConstraintKind.Constraint;
                  this.PreCalculateScores();
                  return true;
              }
          }
          return false;
      }
      /// <summary>
      /// Undoes the most recent TryTighten. Scores are rebuilt only if the kind actually differs.
      /// </summary>
      internal override void Revert()
      {
          if (this.Function != this.previousFunction)
          {
              this.Function = this.previousFunction;
              this.PreCalculateScores();
          }
      }
      /// <summary>
      /// Returns a relaxed requirement to Hard. Weight keeps the value given to Relax.
      /// </summary>
      internal override void Restore()
      {
          if (this.relaxed)
          {
              this.Function = RosterConstraint.ConstraintKind.Constraint;
              this.PreCalculateScores();
          }
      }
      /// <summary>
      /// Uses the same direction as PreCalculateScores: under Maximize, counts above MatchCount
      /// violate; under any other mode, counts below it do.
      /// </summary>
      internal bool IsCountViolated(int n)
      {
        if (this.MatchMode == RosterConstraint.OptimizationSense.Maximize)
        {
          return n > this.MatchCount;
        }
        return n < this.MatchCount;
      }
      /// <summary>
      /// Higher ranks sort earlier in Compare.
      /// </summary>
      private static int KindRank(RosterConstraint.ConstraintKind ld)
      {
        // Gives each kind a rank for ordering. Any unlisted kind ranks 0.
        switch (ld)
        {
          case RosterConstraint.ConstraintKind.Quadratic:
            return 8;
          case RosterConstraint.ConstraintKind.Linear:
            return 6;
          case RosterConstraint.ConstraintKind.Constant:
            return 4;
          case RosterConstraint.ConstraintKind.Constraint:
            return 2;
          case RosterConstraint.ConstraintKind.ConditionalVar:
            return 1;
          default:
            return 0;
        }
      }
      /// <summary>
      /// Orders requirements by kind rank, from highest to lowest, then by weight from largest to
      /// smallest, then by longest pattern from longest to shortest. For example, a Quadratic left
      /// and a Linear right give 6-8 = -2, so the Quadratic requirement comes first.
      /// </summary>
      internal static int Compare(PatternRequirement cat1Left, PatternRequirement cat1Right)
      {
        if (cat1Left.Function != cat1Right.Function)
        {
          int num = KindRank(cat1Left.Function);
          int num2 = KindRank(cat1Right.Function);
          int result = num2 - num;
          return result;
        }
        if (Dbl.NE(cat1Left.Weight, cat1Right.Weight))
        {
          // A smaller left weight returns 1, placing the heavier requirement first.
          if (Dbl.LT(cat1Left.Weight, cat1Right.Weight))
          {
            return 1;
          }
          return -1;
        }
        else
        {
          // Requirements with no pattern list are treated as equal once kind and weight match.
          if (cat1Left.Patterns == null || cat1Right.Patterns == null)
          {
            return 0;
          }
          int num3 = 0;
          int num4 = 0;
          foreach (var current in cat1Left.Patterns)
            if (current.DayCount > num3) num3 = current.DayCount;
          foreach (var current2 in cat1Right.Patterns)
            if (current2.DayCount > num4) num4 = current2.DayCount;
          return num4 - num3;
        }
      }
      /// <summary>
      /// Shrinks the window to span from the earliest fixed start to the latest end that any
      /// pattern can reach, and returns whether either bound moved. For example, a single Date
      /// pattern starting on day 10 with 3 days, in window 0..30, narrows it to 10..12.
      /// </summary>
      internal bool NarrowDays(Calendar u)
      {
        int num = -1;
        int num2 = -1;
        for (int i = 0; i < this.Patterns.Count; i++)
        {
          DayPattern pattern = this.Patterns[i];
          int defnLength = pattern.DayCount;
          if (pattern.StartType == DayPattern.StartDayType.AnyDay)
          {
            // Any AnyDay pattern can be placed anywhere, so the window is left untouched.
            return false;
          }
          if (pattern.StartType == DayPattern.StartDayType.Weekday)
          {
            if (num < 0 || pattern.StartValue < num)
            {
              num = pattern.StartValue;
            }
            // Follows weekly starts while the pattern still ends by LastDay and records the
            // furthest end. If even the first start overruns LastDay, nothing is recorded.
            for (int dayNum = pattern.StartValue; dayNum + defnLength - 1 <= this.LastDay; dayNum += 7)
            {
              if (num2 < 0 || dayNum + defnLength - 1 > num2)
              {
                num2 = dayNum + defnLength - 1;
              }
            }
          }
          else if (pattern.StartType == DayPattern.StartDayType.Date || pattern.StartType == DayPattern.StartDayType.DayIndex)
          {
            if (num < 0 || pattern.StartValue < num)
            {
              num = pattern.StartValue;
            }
            int dayNum = pattern.StartValue;
            if (num2 < 0 || dayNum + defnLength - 1 > num2)
            {
              num2 = dayNum + defnLength - 1;
            }
          }
          else ConsoleWriter.WriteLine("Warning: Unknown StartDayType: " + pattern.StartType.ToString());
        }
        // An earliest start at or beyond the calendar's day count leaves the window unchanged.
        if (num >= u.DayCount)
        {
          return false;
        }
        bool result = false;
        // Bounds only ever tighten: FirstDay moves later and LastDay moves earlier, never outward.
        if (num >= 0 && num > this.FirstDay)
        {
          this.FirstDay = num;
          result = true;
        }
        if (num2 >= 0 && num2 < this.LastDay)
        {
          this.LastDay = num2;
          result = true;
        }
        return result;
      }
      /// <summary>
      /// Gives the description followed by text such as "Requires min 2 matches between days 0-27
      /// of pattern :" and then one line per pattern.
      /// </summary>
      public override string ToString()
      {
        StringBuilder stringBuilder = new StringBuilder(this.Description + System.Environment.NewLine + "Requires ");
        if (this.MatchMode == RosterConstraint.OptimizationSense.Maximize)
        {
          stringBuilder.Append("max ");
        }
        else if (this.MatchMode == RosterConstraint.OptimizationSense.Minimize)
        {
          stringBuilder.Append("min ");
        }
        stringBuilder.Append(this.MatchCount + " match");
        if (this.MatchCount != 1)
        {
          stringBuilder.Append("es");
        }
        stringBuilder.Append(" between days " + this.FirstDay + "-" + this.LastDay);
        if (this.Patterns.Count > 1)
        {
          stringBuilder.Append(" of patterns : ");
        }
        else
        {
          stringBuilder.Append(" of pattern : ");
        }
        for (int i = 0; i < this.Patterns.Count; i++)
        {
          stringBuilder.Append(System.Environment.NewLine + this.Patterns[i].ToString());
        }
        return stringBuilder.ToString();
      }
    }
}
