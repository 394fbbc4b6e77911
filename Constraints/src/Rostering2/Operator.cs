/*
 * Describes each operator of an expression language as an immutable record of precedence, code,
 * fixity, argument count, operand kind and printed symbol. The static fields at the end form a
 * fixed table with one shared instance per operator. Every table entry pairs Unary fixity with an
 * argument count of 1 and Binary fixity with 2.
 */
namespace Rostering2 {
   		internal class Operator {
			/// <summary>
			/// Tells which kind of values the operator applies to. The comparisons &lt;, &lt;=,
			/// &gt; and &gt;= are marked Numeric, while == and != get their own Equality kind.
			/// </summary>
			internal readonly Operator.OperandKind Operands;
			
			internal readonly int ArgCount;
			
			/// <summary>
			/// In the table this runs from 10 for the unary operators down to 4 for ||. Operators
			/// on the same level, for example * and / at 9, share one value.
			/// </summary>
			internal readonly int Precedence;
			
			internal readonly Operator.Fixity Notation;
			
			internal readonly string Symbol;
			
			internal readonly Operator.OpCode Code;

           	/// <summary>
           	/// Each argument is stored unchanged in its readonly field.
           	/// </summary>
           	internal Operator(int precedence, Operator.OpCode code, Operator.Fixity notation, int argCount, Operator.OperandKind operands, string symbol) {
				this.Precedence = precedence;
				this.Code = code;
				this.Notation = notation;
				this.ArgCount = argCount;
				this.Operands = operands;
				this.Symbol = symbol;
			}
			
			internal enum OperandKind {
				
				Logical,
				
				Numeric,
				
				Equality,
			}
			
			internal enum OpCode {
				
				And,
				
				Or,
				
				Add,
				
				Subtract,
				
				UnaryPlus,
				
				Negate,
				
				Multiply,
				
				Divide,
				
				LessOrEqual,
				
				Less,
				
				GreaterOrEqual,
				
				Greater,
				
				Equal,
				
				NotEqual,
				
				Not,
			}
			
			/// <summary>
			/// Records whether the operator takes one operand or sits between two.
			/// </summary>
			internal enum Fixity {
				
				Binary,
				
				Unary,
			}
			
			internal static Operator Not = new Operator(10, Operator.OpCode.Not, Operator.Fixity.Unary, 1, Operator.OperandKind.Logical, "!");
			
			/// <summary>
			/// Negate uses the same "-" symbol as Subtract, and UnaryPlus the same "+" as Add. The
			/// symbol alone does not identify an operator; Notation tells each pair apart.
			/// </summary>
			internal static Operator Negate = new Operator(10, Operator.OpCode.Negate, Operator.Fixity.Unary, 1, Operator.OperandKind.Numeric, "-");
			
			internal static Operator UnaryPlus = new Operator(10, Operator.OpCode.UnaryPlus, Operator.Fixity.Unary, 1, Operator.OperandKind.Numeric, "+");
			
			internal static Operator Multiply = new Operator(9, Operator.OpCode.Multiply, Operator.Fixity.Binary, 2, Operator.OperandKind.Numeric, "*");
			
			internal static Operator Divide = new Operator(9, Operator.OpCode.Divide, Operator.Fixity.Binary, 2, Operator.OperandKind.Numeric, "/");
			
			internal static Operator Subtract = new Operator(8, Operator.OpCode.Subtract, Operator.Fixity.Binary, 2, Operator.OperandKind.Numeric, "-");
			
			internal static Operator Add = new Operator(8, Operator.OpCode.Add, Operator.Fixity.Binary, 2, Operator.OperandKind.Numeric, "+");
			
			internal static Operator GreaterOrEqual = new Operator(7, Operator.OpCode.GreaterOrEqual, Operator.Fixity.Binary, 2, Operator.OperandKind.Numeric, ">=");
			
			internal static Operator Greater = new Operator(7, Operator.OpCode.Greater, Operator.Fixity.Binary, 2, Operator.OperandKind.Numeric, ">");
			
			internal static Operator LessOrEqual = new Operator(7, Operator.OpCode.LessOrEqual, Operator.Fixity.Binary, 2, Operator.OperandKind.Numeric, "<=");
			
			internal static Operator Less = new Operator(7, Operator.OpCode.Less, Operator.Fixity.Binary, 2, Operator.OperandKind.Numeric, "<");
			
			internal static Operator Equal = new Operator(6, Operator.OpCode.Equal, Operator.Fixity.Binary, 2, Operator.OperandKind.Equality, "==");
			
			internal static Operator NotEqual = new Operator(6, Operator.OpCode.NotEqual, Operator.Fixity.Binary, 2, Operator.OperandKind.Equality, "!=");
			
			/// <summary>
			/// And, at 5, sits one level above Or, at 4.
			/// </summary>
			internal static Operator And = new Operator(5, Operator.OpCode.And, Operator.Fixity.Binary, 2, Operator.OperandKind.Logical, "&&");
			
			internal static Operator Or = new Operator(4, Operator.OpCode.Or, Operator.Fixity.Binary, 2, Operator.OperandKind.Logical, "||");
   		}
}
