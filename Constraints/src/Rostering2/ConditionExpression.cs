/*
 * Parses AND/OR text over named variables into a binary expression tree and evaluates that tree
 * over boolean or three-valued inputs. Parse tokenizes the text and builds the tree with two
 * stacks, leaving each leaf with only a name. Bind must then map each name to an index before
 * Evaluate or EvaluateTriState read the values arrays. Clone, ToString and UsesVariable walk the
 * same tree recursively.
 */
using System;
using System.Collections.Generic;

namespace Rostering2
{
  /// <summary>
  /// A node is either a Variable leaf with no children or a Compound node whose two children are
  /// joined by Operator.
  /// </summary>
  internal class ConditionExpression
  {
    private NodeKind kind;
    private ConditionExpression left;
    private ConditionExpression right;

    internal string VariableName;
    /// <summary>
    /// Position of the leaf's value in the arrays passed to the evaluators; it stays 0 until Bind
    /// finds the name.
    /// </summary>
    internal int VariableIndex;
    internal LogicalOperator Operator = LogicalOperator.None;

    internal ConditionExpression(NodeKind kind, ConditionExpression left, ConditionExpression right)
    {
      this.kind = kind;
      this.left = left;
      this.right = right;
    }

    /// <summary>
    /// Deep copy: children are cloned recursively, so binding the copy leaves the original's
    /// indices unchanged.
    /// </summary>
    internal ConditionExpression Clone()
    {
      ConditionExpression leftCopy = null;
      if (left != null) {
        leftCopy = left.Clone();
      }
      ConditionExpression rightCopy = null;
      if (right != null) {
        rightCopy = right.Clone();
      }
      return new ConditionExpression(kind, leftCopy, rightCopy) {
        Operator = Operator,
        VariableName = VariableName,
        VariableIndex = VariableIndex
      };
    }

    internal bool Evaluate(bool[] values)
    {
      if (kind == NodeKind.Variable) {
        return values[VariableIndex];
      }
      // Any compound node whose operator is not And is evaluated as Or. The && and || operators
      // skip the right subtree when the left side decides the result.
      if (Operator == LogicalOperator.And) {
        return left.Evaluate(values) && right.Evaluate(values);
      }
      return left.Evaluate(values) || right.Evaluate(values);
    }

    internal TriState EvaluateTriState(TriState[] values)
    {
      if (kind == NodeKind.Variable) {
        return values[VariableIndex];
      }

      // Three-valued AND: one Violated side decides the result even if the other side is
      // Undetermined. So (Undetermined AND Violated) gives Violated, while (Satisfied AND
      // Undetermined) gives Undetermined.
      if (Operator == LogicalOperator.And) {
        TriState leftState = left.EvaluateTriState(values);
        if (leftState == TriState.Violated) {
          return TriState.Violated;
        }
        TriState rightState = right.EvaluateTriState(values);
        if (rightState == TriState.Violated) {
          return TriState.Violated;
        }
        if (leftState == TriState.Satisfied && rightState == TriState.Satisfied) {
          return TriState.Satisfied;
        }
        return TriState.Undetermined;
      }

      // OR mirrors AND: one Satisfied side is enough, and only two Violated sides give Violated.
      TriState first = left.EvaluateTriState(values);
      if (first == TriState.Satisfied) {
        return TriState.Satisfied;
      }
      TriState second = right.EvaluateTriState(values);
      if (second == TriState.Satisfied) {
        return TriState.Satisfied;
      }
      if (first == TriState.Violated && second == TriState.Violated) {
        return TriState.Violated;
      }
      return TriState.Undetermined;
    }

    public override string ToString()
    {
      // Compound nodes are always wrapped in parentheses, e.g. (A OR (B AND C)).
      if (kind == NodeKind.Variable) {
        return VariableName;
      }
      if (Operator == LogicalOperator.And) {
        return "(" + left.ToString() + " AND " + right.ToString() + ")";
      }
      return "(" + left.ToString() + " OR " + right.ToString() + ")";
    }

    internal bool Bind(Dictionary<string, int> variables)
    {
      // Leaves are bound left to right, and the walk stops at the first unknown name. Leaves
      // before it keep their new index, and leaves after it keep the old one.
      if (kind == NodeKind.Variable) {
        int index;
        if (variables.TryGetValue(VariableName, out index)) {
          VariableIndex = index;
          return true;
        }
        Logger.Log("Warning: Unknown variable '" + VariableName + "'.");
        return false;
      }
      if (!left.Bind(variables)) {
        return false;
      }
      return right.Bind(variables);
    }

    internal bool UsesVariable(int index)
    {
      if (kind == NodeKind.Variable) {
        return VariableIndex == index;
      }
      if (left.UsesVariable(index)) {
        return true;
      }
      return right.UsesVariable(index);
    }

    /// <summary>
    /// Returns null for null text, text with no tokens, or a malformed expression; only the
    /// malformed case logs a warning.
    /// </summary>
    internal static ConditionExpression Parse(string text)
    {
      if (text == null) {
        return null;
      }
      Token[] tokens = Tokenize(text);
      if (tokens == null || tokens.Length == 0) {
        return null;
      }
      ConditionExpression root = BuildTree(tokens, 0, tokens.Length - 1);
      if (root == null) {
        Logger.Log("Warning: Problem parsing conditional expression : " + text);
      }
      return root;
    }

    /// <summary>
    /// Shunting-yard over tokens[first..last] that builds tree nodes directly. Identifiers go onto
    /// the operand stack, and each operator popped from the operator stack takes the top two
    /// operands as its children.
    /// </summary>
    private static ConditionExpression BuildTree(Token[] tokens, int first, int last)
    {
      int count = last - first + 1;
      if (count <= 0) {
        return null;
      }

      Stack<ConditionExpression> operands = new Stack<ConditionExpression>(count);
      Stack<Token> operators = new Stack<Token>(count);

      for (int i = first; i <= last; i++) {
        Token token = tokens[i];
        if (token.Kind == Token.TokenKind.Identifier) {
          ConditionExpression leaf = new ConditionExpression(NodeKind.Variable, null, null);
          leaf.VariableName = token.Text;
          operands.Push(leaf);
        }
        else if (IsOperator(token.Kind)) {
          Associativity assoc = GetAssociativity(token.Kind);
          int precedence = Precedence(token.Kind);
          while (operators.Count > 0) {
            Token top = operators.Peek();
            // An open parenthesis on the stack shields the operators below it from being reduced.
            if (!IsOperator(top.Kind)) {
              break;
            }
            int topPrecedence = Precedence(top.Kind);
            // All operators are left-associative, so the stack top is reduced while its precedence
            // is at least the incoming one. For A AND B OR C, OR pops AND first, giving ((A AND B)
            // OR C). For A OR B AND C, AND does not pop OR, giving (A OR (B AND C)).
            bool popTop = (assoc == Associativity.Left && precedence <= topPrecedence) ||
                          (assoc == Associativity.Right && precedence < topPrecedence);
            if (!popTop) {
              break;
            }
            // Too few operands means the text is malformed; in A AND OR B, reaching OR finds only
            // one operand under AND.
            if (operands.Count < 2) {
              return null;
            }
            // The right operand was pushed last, so it is popped first.
            ConditionExpression rhs = operands.Pop();
            ConditionExpression lhs = operands.Pop();
            ConditionExpression node = new ConditionExpression(NodeKind.Compound, lhs, rhs);
            node.Operator = ToOperator(top.Kind);
            operators.Pop();
            operands.Push(node);
          }
          operators.Push(token);
        }
        else if (token.Kind == Token.TokenKind.OpenParen) {
          operators.Push(token);
        }
        else if (token.Kind == Token.TokenKind.CloseParen) {
          // Reduces until the matching open parenthesis is removed; an unmatched close parenthesis
          // empties the stack and fails.
          while (true) {
            if (operators.Count == 0) {
              return null;
            }
            Token top = operators.Pop();
            if (top.Kind == Token.TokenKind.OpenParen) {
              break;
            }
            if (!IsOperator(top.Kind) || operands.Count < 2) {
              return null;
            }
            ConditionExpression rhs = operands.Pop();
            ConditionExpression lhs = operands.Pop();
            ConditionExpression node = new ConditionExpression(NodeKind.Compound, lhs, rhs);
            node.Operator = ToOperator(top.Kind);
            operands.Push(node);
          }
        }
      }

      while (operators.Count > 0) {
        Token top = operators.Pop();
        // An open parenthesis still on the stack here was never closed, so it fails the IsOperator
        // check.
        if (!IsOperator(top.Kind) || operands.Count < 2) {
          return null;
        }
        ConditionExpression rhs = operands.Pop();
        ConditionExpression lhs = operands.Pop();
        ConditionExpression node = new ConditionExpression(NodeKind.Compound, lhs, rhs);
        node.Operator = ToOperator(top.Kind);
        operands.Push(node);
      }

      // Adjacent identifiers with no operator, as in A B, leave two operands and are rejected.
      if (operands.Count != 1) {
        return null;
      }
      return operands.Pop();
    }

    private static LogicalOperator ToOperator(Token.TokenKind kind)
    {
      if (kind == Token.TokenKind.And) {
        return LogicalOperator.And;
      }
      if (kind == Token.TokenKind.Or) {
        return LogicalOperator.Or;
      }
      return LogicalOperator.None;
    }

    private static bool IsOperator(Token.TokenKind kind)
    {
      return kind == Token.TokenKind.And || kind == Token.TokenKind.Or;
    }

    private static int Precedence(Token.TokenKind kind)
    {
      switch (kind) {
        case Token.TokenKind.And:
          return 10;
        case Token.TokenKind.Or:
          return 9;
        default:
          return 8;
      }
    }

    private static Associativity GetAssociativity(Token.TokenKind kind)
    {
      return Associativity.Left;
    }

    /// <summary>
    /// Whitespace separates tokens and each parenthesis is its own token. Any other character
    /// starts a word that extends while the following characters pass
    /// RosterParser.IsIdentifierChar.
    /// </summary>
    private static Token[] Tokenize(string text)
    {
      List<Token> tokens = new List<Token>(8);
      for (int i = 0; i < text.Length; i++) {
        char ch = text[i];
        if (char.IsWhiteSpace(ch)) {
          continue;
        }
        if (ch == '(') {
          tokens.Add(new Token(Token.TokenKind.OpenParen));
          continue;
        }
        if (ch == ')') {
          tokens.Add(new Token(Token.TokenKind.CloseParen));
          continue;
        }

        int start = i;
        // The first character is taken without that check, so a lone non-identifier character
        // becomes a one-character word.
        while (i + 1 < text.Length && RosterParser.IsIdentifierChar(text[i + 1])) {
          i++;
        }
        string word = text.Substring(start, i - start + 1);
        // AND and OR are matched case-insensitively, so "and" or "Or" also count; any other word
        // becomes a variable name.
        if (word.Equals("AND", StringComparison.OrdinalIgnoreCase)) {
          tokens.Add(new Token(Token.TokenKind.And));
        }
        else if (word.Equals("OR", StringComparison.OrdinalIgnoreCase)) {
          tokens.Add(new Token(Token.TokenKind.Or));
        }
        else {
          tokens.Add(new Token(Token.TokenKind.Identifier, word));
        }
      }
      return tokens.ToArray();
    }

    private class Token
    {
      internal TokenKind Kind;
      internal string Text;

      internal Token(TokenKind kind)
      {
        Kind = kind;
      }

      internal Token(TokenKind kind, string text)
      {
        Kind = kind;
        Text = text;
      }

      internal enum TokenKind
      {
        And = 0,
        Or = 1,
        OpenParen = 2,
        CloseParen = 3,
        Identifier = 4,
      }
    }

    internal enum TriState
    {
      Satisfied = 0,
      Violated = 1,
      Undetermined = 2,
    }

    internal enum LogicalOperator
    {
      And = 0,
      Or = 1,
      None = 2,
    }

    internal enum Associativity
    {
      Left = 0,
      Right = 1,
    }

    internal enum NodeKind
    {
      Variable = 0,
      Compound = 1,
    }
  }
}
