/*
 * Turns a rule expression string into a LINQ expression tree over an array parameter.
 * BuildExpression hands the text to ExpressionParser, then Build walks the node tree recursively.
 * Arithmetic and logic nodes become Expression factory calls, functions and comparisons become
 * calls to the static methods in MethodMap, and each sum node becomes a read of one parameter
 * element. For a sum, CreateGroup resolves the lists of employee, day, shift and optional resource
 * names against the SchedulingPeriod into index sets, gets a block from the period and adds it to
 * the group set passed to BuildExpression. Skill and label lookups are cached per builder
 * instance, so later expressions reuse earlier results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Candidates;
using Scheduling;
using NORRELIX.ScheduleSolver.Core;

namespace App.Rules
{
   internal class ExpressionBuilder
   {
      /// <summary>
      /// Maps a lower-case function name to four things: the static method name, its declaring
      /// type, the type the call result is converted to, and the exact parameter types used to pick
      /// the overload. Sign and all comparisons go to FloatComparer rather than to the built-in
      /// comparison operators, and Build also sends its relational nodes through these entries.
      /// </summary>
      private static readonly Dictionary<string, Tuple<string, Type, Type, Type[]>> MethodMap = new Dictionary<string, Tuple<string, Type, Type, Type[]>>
      {
         { "max", new Tuple<string, Type, Type, Type[]>( "Max", typeof( Math ), typeof( double ), new[] { typeof( double ), typeof( double ) } ) },
         { "min", new Tuple<string, Type, Type, Type[]>( "Min", typeof( Math ), typeof( double ), new[] { typeof( double ), typeof( double ) } ) },
         { "floor", new Tuple<string, Type, Type, Type[]>( "Floor", typeof( Math ), typeof( double ), new[] { typeof( double ) } ) },
         { "ceiling", new Tuple<string, Type, Type, Type[]>( "Ceiling", typeof( Math ), typeof( double ), new[] { typeof( double ) } ) },
         { "round", new Tuple<string, Type, Type, Type[]>( "Round", typeof( Math ), typeof( double ), new[] { typeof( double ) } ) },
         { "pow", new Tuple<string, Type, Type, Type[]>( "Pow", typeof( Math ), typeof( double ), new[] { typeof( double ), typeof( double ) } ) },
         { "abs", new Tuple<string, Type, Type, Type[]>( "Abs", typeof( Math ), typeof( double ), new[] { typeof( double ) } ) },
         { "sign", new Tuple<string, Type, Type, Type[]>( "ApproxSign", typeof( FloatComparer ), typeof( double ), new[] { typeof( double ) } ) },
         { "gt", new Tuple<string, Type, Type, Type[]>( "IsGreaterThan", typeof( FloatComparer ), typeof( bool ), new[] { typeof( double ), typeof( double ) } ) },
         { "lt", new Tuple<string, Type, Type, Type[]>( "IsLessThan", typeof( FloatComparer ), typeof( bool ), new[] { typeof( double ), typeof( double ) } ) },
         { "ge", new Tuple<string, Type, Type, Type[]>( "IsGreaterOrEqual", typeof( FloatComparer ), typeof( bool ), new[] { typeof( double ), typeof( double ) } ) },
         { "le", new Tuple<string, Type, Type, Type[]>( "IsLessOrEqual", typeof( FloatComparer ), typeof( bool ), new[] { typeof( double ), typeof( double ) } ) },
         { "eq", new Tuple<string, Type, Type, Type[]>( "AreEqual", typeof( FloatComparer ), typeof( bool ), new[] { typeof( double ), typeof( double ) } ) },
         { "ne", new Tuple<string, Type, Type, Type[]>( "AreNotEqual", typeof( FloatComparer ), typeof( bool ), new[] { typeof( double ), typeof( double ) } ) }
      };

      /// <summary>
      /// Period that every employee, day, shift and resource name is resolved against; set once in
      /// the constructor.
      /// </summary>
      private SchedulingPeriod _period;
      /// <summary>
      /// Array parameter that every sum node indexes into, so the built tree reads its sum values
      /// only through it.
      /// </summary>
      private ParameterExpression _parameter;
      /// <summary>
      /// Group set of the current BuildExpression call; sum nodes add to it while the tree is
      /// built.
      /// </summary>
      private HashSet<IndexGroup> _groups;
      internal bool Flagged;
      /// <summary>
      /// Results of skill-name lookups, created on first use; empty results are cached too.
      /// </summary>
      private Dictionary<string, List<ModelContext>> _skillCache;
      /// <summary>
      /// Results of label-name lookups in FindByNameFilter, cached the same way as skills.
      /// </summary>
      private Dictionary<string, List<ModelContext>> _nameCache;

      public ExpressionBuilder(SchedulingPeriod period, ParameterExpression parameter)
      {
         _period = period;
         _parameter = parameter;
      }

      /// <summary>
      /// Parses and builds one expression. Any exception from the parser, the builder or a name
      /// lookup is logged with the source text and gives a null result, so callers must check for
      /// null. Groups added to the set before the failure stay in it.
      /// </summary>
      internal Expression BuildExpression(string source, HashSet<IndexGroup> groups)
      {
         Reset();
         try
         {
            // Stored before parsing so that BuildSum can add to it during the recursive build.
            _groups = groups;
            var parser = new ExpressionParser();
            ExprNode root = parser.Parse( source );
            return Build( root );
         }
         catch( Exception ex )
         {
            Log.Write( "Warning: Unable to parse expression: '" + source + "' : " + ex.Message );
            return null;
         }
      }

      internal void Reset()
      {
      }

      /// <summary>
      /// Children are copied into a list so each case can index them directly. Every case builds
      /// its operands first, so the Expression factories check types bottom-up, and a mismatch such
      /// as adding a bool to a double throws and ends in BuildExpression's catch.
      /// </summary>
      private Expression Build(ExprNode node)
      {
         var children = new List<ExprNode>();
         foreach( ExprNode child in node.GetChildren() )
         {
            children.Add( child );
         }

         switch( node.Kind )
         {
            // Passes through to its single child and adds no node of its own.
            case ShiftKind.Shift01:
               return Build( children[0] );
            case ShiftKind.Shift02:
               return Expression.Add( Build( children[0] ), Build( children[1] ) );
            case ShiftKind.Shift03:
               return Expression.Subtract( Build( children[0] ), Build( children[1] ) );
            case ShiftKind.Shift04:
               return Expression.Multiply( Build( children[0] ), Build( children[1] ) );
            case ShiftKind.Shift05:
               return Expression.Divide( Build( children[0] ), Build( children[1] ) );
            case ShiftKind.Shift06:
               // Negation is built with the double type, so an operand of any other type throws.
               return Expression.MakeUnary( ExpressionType.Negate, Build( children[0] ), typeof( double ) );
            case ShiftKind.Shift07:
               return Expression.UnaryPlus( Build( children[0] ) );
            case ShiftKind.Shift08:
               // Number literals are parsed with the invariant culture, so "2.5" reads the same
               // under any machine locale. Every numeric constant is a double, so the arithmetic
               // cases never see integers.
               return Expression.Constant( double.Parse( node.ToString(), CultureInfo.InvariantCulture ), typeof( double ) );
            // The first child's text is looked up as the function name, and the remaining children
            // are the arguments. For example, pow(x, 2) has children [pow, x, 2] and becomes a
            // call to Math.Pow with x and 2.0.
            case ShiftKind.Shift10:
            {
               var arguments = new List<Expression>();
               for( int ix = 1; ix < children.Count; ++ix )
               {
                  arguments.Add( Build( children[ix] ) );
               }
               return CallMethod( children[0].ToString(), arguments );
            }
            case ShiftKind.Shift11:
               return Expression.Constant( true, typeof( bool ) );
            case ShiftKind.Shift12:
               return Expression.Constant( false, typeof( bool ) );
            case ShiftKind.Shift13:
               // Not, AndAlso and OrElse need bool operands, such as comparison results or the
               // true/false constants. AndAlso and OrElse evaluate the right side only when it is
               // needed.
               return Expression.Not( Build( children[0] ) );
            case ShiftKind.Shift14:
               return Expression.AndAlso( Build( children[0] ), Build( children[1] ) );
            case ShiftKind.Shift15:
               return Expression.OrElse( Build( children[0] ), Build( children[1] ) );
            // Two doubles are compared through the "eq" entry rather than Expression.Equal. Any
            // other pair, such as two bools, uses plain equality, which throws if the two types
            // differ.
            case ShiftKind.Shift16:
            {
               Expression left = Build( children[0] );
               Expression right = Build( children[1] );
               if( left.Type == typeof( double ) && right.Type == typeof( double ) )
               {
                  return CallMethod( "eq", new[] { left, right } );
               }
               return Expression.Equal( left, right );
            }
            case ShiftKind.Shift17:
            {
               Expression left = Build( children[0] );
               Expression right = Build( children[1] );
               if( left.Type == typeof( double ) && right.Type == typeof( double ) )
               {
                  return CallMethod( "ne", new[] { left, right } );
               }
               return Expression.NotEqual( left, right );
            }
            // Ordered comparisons always go through MethodMap, so both operands must be doubles to
            // match the mapped overloads.
            case ShiftKind.Shift18:
               return CallMethod( "gt", new[] { Build( children[0] ), Build( children[1] ) } );
            case ShiftKind.Shift19:
               return CallMethod( "lt", new[] { Build( children[0] ), Build( children[1] ) } );
            case ShiftKind.Shift20:
               return CallMethod( "ge", new[] { Build( children[0] ), Build( children[1] ) } );
            case ShiftKind.Shift21:
               return CallMethod( "le", new[] { Build( children[0] ), Build( children[1] ) } );
            // A sum becomes an array element read; its names are resolved now, while the tree is
            // built, not when the expression runs.
            case ShiftKind.Shift25:
               return BuildSum( node );
         }

         // Any node kind without a case stops the build with a message giving its kind and
         // position.
         throw new InvalidOperationException( SyntaxError( node ) );
      }

      /// <summary>
      /// Requires three or four list children, in this order: employees, days, shift types and
      /// optional resources; ParseList rejects any child that is not a list. The result reads the
      /// parameter element at the group's Capacity, so at run time the sum's value is whatever that
      /// array position holds.
      /// </summary>
      private Expression BuildSum(ExprNode node)
      {
         var lists = new List<List<object>>( 4 );
         foreach( ExprNode child in node.GetChildren() )
         {
            lists.Add( ParseList( child ) );
         }

         // The count is checked only after all lists are parsed, so a malformed list throws before
         // a wrong list count does.
         if( lists.Count < 3 || lists.Count > 4 )
         {
            throw new InvalidOperationException( SyntaxError( node ) );
         }

         IndexGroup group = CreateGroup( lists[0], lists[1], lists[2], lists.Count == 4 ? lists[3] : null, node );
         _groups.Add( group );
         return Expression.ArrayIndex( _parameter, Expression.Constant( group.Capacity ) );
      }

      /// <summary>
      /// Turns the name lists into index sets, and the HashSets keep each index once even when
      /// several names resolve to it. Empty strings are skipped in every list. Unknown employee and
      /// shift names are only logged, while unknown resources and unrecognised day values throw.
      /// After resolution, an empty employee, day or shift set throws, but an empty resource set is
      /// allowed.
      /// </summary>
      private IndexGroup CreateGroup(List<object> employeeNames, List<object> dayValues, List<object> shiftNames, List<object> resourceNames, ExprNode node)
      {
         var employees = new HashSet<int>();
         var days = new HashSet<int>();
         var shiftTypes = new HashSet<int>();
         var resources = new HashSet<int>();

         for( int ix = 0; ix < employeeNames.Count; ++ix )
         {
            string name = employeeNames[ix].ToString();
            if( !string.IsNullOrEmpty( name ) )
            {
               bool found = false;
               // An exact employee name wins. Only when no employee matches is the name tried as a
               // skill and then as a label, so a name that is both an employee and a skill selects
               // just that employee.
               ModelContext employee = _period.FindEmployee( name );
               if( employee != null )
               {
                  employees.Add( employee.Index );
                  found = true;
               }
               else
               {
                  List<ModelContext> matches = FindEmployees( _period, name );
                  if( matches != null && matches.Count != 0 )
                  {
                     foreach( ModelContext match in matches )
                     {
                        employees.Add( match.Index );
                     }
                     found = true;
                  }
                  else
                  {
                     matches = FindByNameFilter( _period, name );
                     if( matches != null && matches.Count != 0 )
                     {
                        foreach( ModelContext match in matches )
                        {
                           employees.Add( match.Index );
                        }
                        found = true;
                     }
                  }
               }

               // An unmatched name is only logged; the sum fails later only if no employee name
               // matched at all.
               if( !found )
               {
                  Log.Write( "Warning: Unknown employee, skill or contract '" + name + "' in Expression." );
               }
            }
         }

         for( int ix = 0; ix < dayValues.Count; ++ix )
         {
            object value = dayValues[ix];
            var range = value as DayRange;
            // The range includes FirstDay but not LastDay and is clipped to the period. For
            // example, 2..5 with DayCount 4 gives first 2 and last 4, so it adds days 2 and 3,
            // while 5..3 adds none.
            if( range != null )
            {
               int first = Math.Max( 0, range.FirstDay );
               int last = Math.Min( range.LastDay, _period.DayCount );
               for( int day = first; day < last; ++day )
               {
                  days.Add( day );
               }
            }
            else if( value is int )
            {
               int dayIndex = (int) value;
               // A single day outside 0..DayCount-1 is logged and dropped instead of throwing.
               if( dayIndex >= 0 && dayIndex < _period.DayCount )
               {
                  days.Add( dayIndex );
               }
               else
               {
                  Log.Write( "Warning: Day '" + dayIndex.ToString() + "' is outside the scheduling period in Expression." );
               }
            }
            else
            {
               // ParseList only gives ints, strings and ranges, so this branch sees strings, and
               // any non-empty one is rejected.
               string text = value.ToString();
               if( !string.IsNullOrEmpty( text ) )
               {
                  throw new InvalidOperationException( "Unknown day value '" + text + "' (" + node.DescribePosition() + ")" );
               }
            }
         }

         for( int ix = 0; ix < shiftNames.Count; ++ix )
         {
            string name = shiftNames[ix].ToString();
            if( !string.IsNullOrEmpty( name ) )
            {
               bool found = false;
               // A shift type name wins over a shift group with the same name; a group adds all of
               // its shifts.
               Shift shiftType = _period.FindShiftType( name );
               if( shiftType != null )
               {
                  shiftTypes.Add( shiftType.Index );
                  found = true;
               }
               else
               {
                  ShiftSet shiftGroup = _period.FindShiftGroup( name );
                  if( shiftGroup != null )
                  {
                     foreach( Shift shift in shiftGroup.Shifts )
                     {
                        shiftTypes.Add( shift.Index );
                     }
                     found = true;
                  }
               }

               if( !found )
               {
                  Log.Write( "Warning: Unknown shift type, or shift group '" + name + "' in Expression." );
               }
            }
         }

         // Null when the sum had only three lists, and then no resource filter is collected.
         if( resourceNames != null )
         {
            for( int ix = 0; ix < resourceNames.Count; ++ix )
            {
               string name = resourceNames[ix].ToString();
               if( !string.IsNullOrEmpty( name ) )
               {
                  int resource = _period.FindResourceId( name );
                  // A negative id means the name is unknown; unlike employee and shift names, this
                  // throws.
                  if( resource >= 0 )
                  {
                     resources.Add( resource );
                  }
                  else
                  {
                     throw new InvalidOperationException( "Unknown resource '" + name + "' (" + node.DescribePosition() + ")" );
                  }
               }
            }
         }

         // These checks run after every list is resolved, so each unknown employee or shift name
         // is logged before the error is thrown.
         if( employees.Count == 0 )
         {
            throw new InvalidOperationException( "Variable in expression does not contain any known employees (" + node.DescribePosition() + ")" );
         }
         if( days.Count == 0 )
         {
            throw new InvalidOperationException( "Variable in expression does not contain any valid days (" + node.DescribePosition() + ")" );
         }
         if( shiftTypes.Count == 0 )
         {
            throw new InvalidOperationException( "Variable in expression does not contain any known shift types (" + node.DescribePosition() + ")" );
         }

         return _period.GetOrAddUniqueBlock( employees.ToArray(), days.ToArray(), shiftTypes.ToArray(), resources.ToArray() );
      }

      /// <summary>
      /// Accepts only list nodes. Number items become ints, so a fractional number throws a
      /// FormatException. Strings stay strings, and range items become a DayRange from their two
      /// integer bounds. For example, [1, 3..5, "x"] gives 1, DayRange(3, 5) and "x".
      /// </summary>
      private static List<object> ParseList(ExprNode node)
      {
         if( node.Kind != ShiftKind.Shift22 )
         {
            throw new InvalidOperationException( SyntaxError( node ) );
         }

         var items = new List<object>();
         foreach( ExprNode item in node.GetChildren() )
         {
            if( item.Kind == ShiftKind.Shift08 )
            {
               items.Add( int.Parse( item.ToString(), CultureInfo.InvariantCulture ) );
            }
            else if( item.Kind == ShiftKind.Shift09 )
            {
               items.Add( item.ToString() );
            }
            else if( item.Kind == ShiftKind.Shift23 )
            {
               List<ExprNode> bounds = item.GetChildren().ToList();
               int first = int.Parse( bounds[0].ToString(), CultureInfo.InvariantCulture );
               int last = int.Parse( bounds[1].ToString(), CultureInfo.InvariantCulture );
               items.Add( new DayRange( first, last ) );
            }
            else
            {
               throw new InvalidOperationException( SyntaxError( item ) );
            }
         }
         return items;
      }

      /// <summary>
      /// Lower-cases the name, so "MAX" and "max" pick the same entry, then finds the static
      /// method, public or not, by its exact parameter types. Expression.Call throws if the
      /// arguments don't fit, for example max with only one argument. When the method's return type
      /// differs from the mapped result type, the call is wrapped in a Convert.
      /// </summary>
      private static Expression CallMethod(string name, IEnumerable<Expression> arguments)
      {
         Tuple<string, Type, Type, Type[]> entry;
         if( MethodMap.TryGetValue( name.ToLower( CultureInfo.InvariantCulture ), out entry ) )
         {
            MethodInfo method = entry.Item2.GetMethod( entry.Item1, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, entry.Item4, null );
            if( method == null )
            {
               throw new InvalidOperationException( entry.Item2?.ToString() + "." + entry.Item1 + " method not found." );
            }

            Expression call = Expression.Call( method, arguments );
            if( method.ReturnType != entry.Item3 )
            {
               return Expression.Convert( call, entry.Item3 );
            }
            return call;
         }
         throw new InvalidOperationException( "Unknown method '" + name + "'" );
      }

      private static string SyntaxError(ExprNode node)
      {
         return "Unexpected syntax " + node.Kind.ToString() + " (" + node.DescribePosition() + ")";
      }

      /// <summary>
      /// Finds the employees holding the skill with this name; an unknown skill name gives an empty
      /// list. The result, empty or not, is cached under the name, and later calls return the same
      /// list object, so callers must not change it.
      /// </summary>
      internal List<ModelContext> FindEmployees(SchedulingPeriod period, string skill)
      {
         List<ModelContext> cached;
         if( _skillCache != null && _skillCache.TryGetValue( skill, out cached ) )
         {
            return cached;
         }

         var result = new List<ModelContext>();
         int skillId;
         if( period.SkillIds.TryGetValue( skill, out skillId ) )
         {
            for( int ix = 0; ix < period.EmployeeCount; ++ix )
            {
               ModelContext employee = period.EmployeeAt( ix );
               if( employee.GetSkills().ContainsKey( skillId ) )
               {
                  result.Add( employee );
               }
            }
         }

         if( _skillCache == null )
         {
            _skillCache = new Dictionary<string, List<ModelContext>>();
         }
         _skillCache[skill] = result;
         return result;
      }

      /// <summary>
      /// Finds employees with a label equal to the name, compared ordinally so case matters.
      /// Results are cached and shared in the same way as in FindEmployees.
      /// </summary>
      internal List<ModelContext> FindByNameFilter(SchedulingPeriod period, string name)
      {
         List<ModelContext> cached;
         if( _nameCache != null && _nameCache.TryGetValue( name, out cached ) )
         {
            return cached;
         }

         var result = new List<ModelContext>();
         for( int ix = 0; ix < period.EmployeeCount; ++ix )
         {
            ModelContext employee = period.EmployeeAt( ix );
            if( employee.Context.Labels.Any( n => n.Equals( name, StringComparison.Ordinal ) ) )
            {
               result.Add( employee );
            }
         }

         if( _nameCache == null )
         {
            _nameCache = new Dictionary<string, List<ModelContext>>();
         }
         _nameCache[name] = result;
         return result;
      }

      /// <summary>
      /// Day range item from a sum list; CreateGroup treats LastDay as exclusive and clips both
      /// ends to the period.
      /// </summary>
      private class DayRange
      {
         internal int FirstDay;
         internal int LastDay;

         public DayRange(int firstDay, int lastDay)
         {
            FirstDay = firstDay;
            LastDay = lastDay;
         }

         public override string ToString()
         {
            return FirstDay.ToString() + ".." + LastDay.ToString();
         }
      }
   }
}
