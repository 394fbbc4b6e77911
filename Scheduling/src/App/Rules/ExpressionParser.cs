/*
 * Recursive-descent parser that turns an expression string into an ExprNode tree. Parse lexes the
 * text with ExpressionLexer, then ParseTokens walks the token list with a cursor, using one method
 * per precedence level. The levels run from or, the lowest, through and, equality, comparison,
 * term, factor, unary and call down to primary, each calling the next. Binary levels loop, so
 * operators of one level group to the left. Errors become InvalidOperationException carrying the
 * offending token's text, line and position.
 */
using System;
using System.Collections.Generic;
using Candidates;

namespace App.Rules
{
   internal class ExpressionParser
   {
      /// <summary>
      /// Token list and cursor of the current parse; ParseTokens resets both, so one instance
      /// handles one parse at a time.
      /// </summary>
      private List<Token> _tokens;
      private int _current;

      internal ExpressionParser()
      {
      }

      internal ExprNode Parse(string source)
      {
         var lexer = new ExpressionLexer();
         List<Token> tokens = lexer.Tokenize( source );
         return ParseTokens( tokens );
      }

      private ExprNode ParseTokens(List<Token> tokens)
      {
         _tokens = tokens;
         _current = 0;
         ExprNode root = ParseExpression();
         // After the top expression the cursor must be on the end token, so leftover tokens, such
         // as a second expression after a complete one, are an error.
         if( !IsAtEnd() )
         {
            throw Error( Peek(), "Unexpected token." );
         }
         return root;
      }

      private ExprNode ParseExpression()
      {
         return ParseOr();
      }

      private ExprNode ParseOr()
      {
         ExprNode left = ParseAnd();
         // This loop, like those below it, groups to the left: a op b op c builds ((a op b) op c).
         // Each node gets the position of the last token its right operand consumed.
         while( Match( SlotKind.Slot18 ) )
         {
            Token op = Previous();
            ExprNode right = ParseAnd();
            left = new ExprNode.BinaryNode( left, op, right, Previous().Position );
         }
         return left;
      }

      private ExprNode ParseAnd()
      {
         ExprNode left = ParseEquality();
         while( Match( SlotKind.Slot17 ) )
         {
            Token op = Previous();
            ExprNode right = ParseEquality();
            left = new ExprNode.BinaryNode( left, op, right, Previous().Position );
         }
         return left;
      }

      private ExprNode ParseEquality()
      {
         ExprNode left = ParseComparison();
         // Both equality kinds share one level, so mixed chains of them group left to right.
         while( Match( SlotKind.Slot10, SlotKind.Slot12 ) )
         {
            Token op = Previous();
            ExprNode right = ParseComparison();
            left = new ExprNode.BinaryNode( left, op, right, Previous().Position );
         }
         return left;
      }

      private ExprNode ParseComparison()
      {
         ExprNode left = ParseTerm();
         while( Match( SlotKind.Slot13, SlotKind.Slot14, SlotKind.Slot15, SlotKind.Slot16 ) )
         {
            Token op = Previous();
            ExprNode right = ParseTerm();
            left = new ExprNode.BinaryNode( left, op, right, Previous().Position );
         }
         return left;
      }

      private ExprNode ParseTerm()
      {
         ExprNode left = ParseFactor();
         while( Match( SlotKind.Slot05, SlotKind.Slot06 ) )
         {
            Token op = Previous();
            ExprNode right = ParseFactor();
            left = new ExprNode.BinaryNode( left, op, right, Previous().Position );
         }
         return left;
      }

      private ExprNode ParseFactor()
      {
         ExprNode left = ParseUnary();
         while( Match( SlotKind.Slot07, SlotKind.Slot08 ) )
         {
            Token op = Previous();
            ExprNode right = ParseUnary();
            left = new ExprNode.BinaryNode( left, op, right, Previous().Position );
         }
         return left;
      }

      private ExprNode ParseUnary()
      {
         // A prefix operator recurses into ParseUnary, so prefixes can be stacked. Slot05 and
         // Slot06 are the same kinds ParseTerm reads as binary operators, so their role depends on
         // whether an operand comes before them.
         if( Match( SlotKind.Slot09, SlotKind.Slot05, SlotKind.Slot06 ) )
         {
            Token op = Previous();
            ExprNode operand = ParseUnary();
            return new ExprNode.UnaryNode( op, operand, Previous().Position );
         }
         return ParseCall();
      }

      private ExprNode ParseCall()
      {
         ExprNode expr = ParsePrimary();
         // The default SlotKind opens an argument list here and a parenthesised group in
         // ParsePrimary. The loop lets calls chain, as in f(1)(2).
         while( Match( default( SlotKind ) ) )
         {
            expr = FinishCall( expr );
         }
         return expr;
      }

      /// <summary>
      /// Checks for the closing token first, so an empty argument list is allowed. Each argument is
      /// a full expression, so operators and nested calls may appear inside it.
      /// </summary>
      private ExprNode FinishCall(ExprNode callee)
      {
         var arguments = new List<ExprNode>();
         if( !Check( SlotKind.Slot01 ) )
         {
            do
            {
               if( arguments.Count >= 255 )
               {
                  Error( Peek(), "Funtion calls have a maximum of 255 arguments." );
               }
               arguments.Add( ParseExpression() );
            }
            while( Match( SlotKind.Slot04 ) );
         }
         Token paren = Consume( SlotKind.Slot01, "')' expected after list of arguments." );
         return new ExprNode.ListNode( callee, paren, arguments, Previous().Position );
      }

      private ExprNode ParsePrimary()
      {
         if( Match( SlotKind.Slot23 ) )
         {
            return new ExprNode.ConstantNode( false, ShiftKind.Shift12, Previous().Position );
         }
         if( Match( SlotKind.Slot24 ) )
         {
            return new ExprNode.ConstantNode( true, ShiftKind.Shift11, Previous().Position );
         }
         if( Match( SlotKind.Slot22 ) )
         {
            return new ExprNode.ConstantNode( Previous().Value, ShiftKind.Shift08, Previous().Position );
         }
         if( Match( SlotKind.Slot21 ) )
         {
            return new ExprNode.ConstantNode( Previous().Value, ShiftKind.Shift09, Previous().Position );
         }
         // An identifier directly followed by Slot02 starts a sum; otherwise it becomes a plain
         // identifier node.
         if( Match( SlotKind.Slot20 ) )
         {
            if( Check( SlotKind.Slot02 ) )
            {
               return ParseSum( Previous() );
            }
            return new ExprNode.IdentifierNode( Previous(), Previous().Position );
         }
         if( Match( default( SlotKind ) ) )
         {
            ExprNode inner = ParseExpression();
            Consume( SlotKind.Slot01, "')' expected after expression." );
            return new ExprNode.ParenNode( inner, Previous().Position );
         }
         throw Error( Peek(), "Expression expected." );
      }

      /// <summary>
      /// Parses the lists that follow the identifier. Each list holds strings, integers or integer
      /// ranges written as two integers around Slot19, separated by Slot04 and closed by Slot03.
      /// Zero lists are accepted here; ExpressionBuilder checks the count when it builds the tree.
      /// </summary>
      private ExprNode ParseSum(Token name)
      {
         // The comparison ignores case, so Sum and SUM are accepted as well.
         if( !name.Text.ToUpper().Equals( "SUM", StringComparison.OrdinalIgnoreCase ) )
         {
            throw Error( name, "Expected identifier 'sum'." );
         }

         var lists = new List<ExprNode>();
         // A list can't be empty, because its first item must be a string or an integer.
         while( Match( SlotKind.Slot02 ) )
         {
            var items = new List<ExprNode>();
            while( true )
            {
               if( Match( SlotKind.Slot21 ) )
               {
                  items.Add( new ExprNode.ConstantNode( Previous().Value, ShiftKind.Shift09, Previous().Position ) );
               }
               else if( Match( SlotKind.Slot22 ) )
               {
                  var lower = new ExprNode.ConstantNode( Previous().Value, ShiftKind.Shift08, Previous().Position );
                  if( Match( SlotKind.Slot19 ) )
                  {
                     Token op = Previous();
                     Consume( SlotKind.Slot22, "Integer expected after '..' operator." );
                     var upper = new ExprNode.ConstantNode( Previous().Value, ShiftKind.Shift08, Previous().Position );
                     items.Add( new ExprNode.BinaryNode( lower, op, upper, Previous().Position ) );
                  }
                  else
                  {
                     items.Add( lower );
                  }
               }
               else
               {
                  throw Error( Peek(), "Expected number or string." );
               }

               if( Match( SlotKind.Slot03 ) )
               {
                  break;
               }
               if( !Match( SlotKind.Slot04 ) )
               {
                  throw Error( Peek(), "Expected ',' or ']'." );
               }
            }
            lists.Add( new ExprNode.ArrayNode( items, Previous().Position ) );
         }
         return new ExprNode.CallNode( name, lists, Previous().Position );
      }

      /// <summary>
      /// Consumes the first of the given kinds that matches the current token, trying them in
      /// order. Check is false on the end token, so the end token is never consumed.
      /// </summary>
      private bool Match(params SlotKind[] types)
      {
         foreach( SlotKind type in types )
         {
            if( Check( type ) )
            {
               Advance();
               return true;
            }
         }
         return false;
      }

      private Token Consume(SlotKind type, string message)
      {
         if( Check( type ) )
         {
            return Advance();
         }
         throw Error( Peek(), message );
      }

      private bool Check(SlotKind type)
      {
         if( IsAtEnd() )
         {
            return false;
         }
         return Peek().Kind == type;
      }

      /// <summary>
      /// Never moves past the end token, so Peek stays within the list once the end is reached.
      /// </summary>
      private Token Advance()
      {
         if( !IsAtEnd() )
         {
            _current++;
         }
         return Previous();
      }

      /// <summary>
      /// Relies on the token list ending with a Slot25 token; without it, Peek would index past the
      /// list.
      /// </summary>
      private bool IsAtEnd()
      {
         return Peek().Kind == SlotKind.Slot25;
      }

      private Token Peek()
      {
         return _tokens[_current];
      }

      /// <summary>
      /// Only valid after at least one token has been consumed.
      /// </summary>
      private Token Previous()
      {
         return _tokens[_current - 1];
      }

      private Exception Error(Token token, string message)
      {
         return new InvalidOperationException( ErrorMessage( token, message ) );
      }

      private string ErrorMessage(Token token, string message)
      {
         if( token.Kind == SlotKind.Slot25 )
         {
            return FormatError( token.Position.Line, token.Position.Column, " at end", message );
         }
         return FormatError( token.Position.Line, token.Position.Column, " at '" + token.Text + "'", message );
      }

      private string FormatError(int line, int column, string where, string message)
      {
         return "Error" + where + ": " + message + " [line " + line.ToString() + ", pos " + column.ToString() + "]";
      }
   }

   #region Expression token
   /// <summary>
   /// Line and column of a token in the source, used in parser error messages.
   /// </summary>
   [Flag]
   internal struct TextPosition
   {
      internal readonly int Line;
      internal readonly int Column;

      public TextPosition(int line, int column)
      {
         Line = line;
         Column = column;
      }
   }

   /// <summary>
   /// One lexer token: its kind, raw text, value and position. ParsePrimary and ParseSum put Value
   /// into constant nodes, and Position into the nodes and error messages.
   /// </summary>
   internal class Token
   {
      internal readonly SlotKind Kind;
      internal readonly string Text;
      internal readonly object Value;
      internal readonly TextPosition Position;

      #region Constructor
      internal Token(SlotKind kind, string text, string value, TextPosition position)
      {
         Kind = kind;
         Text = text;
         Value = value;
         Position = position;
      }
      #endregion

      #region Interface
      /// <summary>
      /// Joins kind, text and value with spaces; a null value adds nothing after the last space.
      /// </summary>
      public string Describe()
      {
         return Kind.ToString() + " " + Text + " " + Value?.ToString();
      }
      #endregion
   }
   #endregion
}
