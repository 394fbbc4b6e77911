/*
 * Turns a rostering constraint formula written as text into a tree of Constraints nodes. Tokenize
 * scans the text into tokens and reads each bracketed var group through ParseVarSpec and
 * ParseNumberList. ParseFormula splits off an optional IF/THEN/ELSE form and hands each token
 * range to ParseRange. ParseRange is a shunting-yard style loop that builds nodes with
 * ApplyOperator and ApplyFunction instead of computing values. CreateVariable resolves each var
 * group against the Calendar and calls the model's AddVariable while parsing is still going on.
 * Bad input surfaces as a null result, most often with a message through Logger.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Rostering;
using Calendar = Rostering.Calendar;

namespace Rostering2 {
        /// <summary>
        /// Every method here is static, so one parse shares no state with another beyond the
        /// Calendar passed in and the Token objects built by a single Tokenize call.
        /// </summary>
        internal class ExpressionParser {
                /// <summary>
                /// Returns null for a null formula, for text that Tokenize rejects, or for any
                /// parse error. A formula that starts with IF is read as IF condition THEN
                /// expression with an optional ELSE expression, and each part must come back as a
                /// BoolNode. Any other formula is parsed as a single expression and returned
                /// whatever type it has.
                /// </summary>
                internal static RuleNode ParseFormula(Calendar model, string formula)
                {
                        if (formula == null)
                        {
                                return null;
                        }
                        // Tokenize logs its own error, so a rejected formula returns null here
                        // without a second message. Text made only of whitespace gives zero tokens
                        // and also returns null.
                        Token[] tokens = Tokenize(formula);
                        if (tokens == null || tokens.Length == 0)
                        {
                                return null;
                        }
                        // Only a leading IF selects the conditional form. An IF, THEN or ELSE
                        // anywhere else reaches ParseRange, which rejects it as an unexpected
                        // token, so conditionals cannot be nested.
                        if (tokens[0].Kind == Token.TokenKind.If)
                        {
                                int thenIndex = -1;
                                // The first THEN after the IF ends the condition. For the tokens
                                // IF, a, THEN, b the condition range is index 1 alone and
                                // thenIndex is 2.
                                for (int i = 1; i < tokens.Length; i++)
                                {
                                        if (tokens[i].Kind == Token.TokenKind.Then)
                                        {
                                                thenIndex = i;
                                                break;
                                        }
                                }
                                // The search starts at index 1, so thenIndex is either -1 or at
                                // least 1, and this test only catches a missing THEN.
                                if (thenIndex <= 0)
                                {
                                        Logger.Log(string.Concat("Error: THEN expression not found in : ", formula));
                                        return null;
                                }
                                // An empty condition, as in 'IF THEN x', gives a range with first
                                // greater than last. ParseRange returns null for it, and that is
                                // logged just below.
                                RuleNode condition = ParseRange(model, tokens, 1, thenIndex - 1);
                                if (condition == null)
                                {
                                        Logger.Log(string.Concat("Error: Problem parsing IF expression in : ", formula));
                                        return null;
                                }
                                // The condition must be a boolean node. 'IF 3 THEN ...' parses as
                                // a constant and is refused here.
                                if (!(condition is Constraints.BoolNode))
                                {
                                        Logger.Log(string.Concat("Error: IF expression does not return a boolean value in : ", formula));
                                        return null;
                                }
                                // thenEnd defaults to the last token, so without ELSE the THEN
                                // part runs to the end of the formula. The first ELSE found after
                                // THEN cuts it short and records elseIndex.
                                int thenEnd = tokens.Length - 1;
                                int elseIndex = -1;
                                int j = thenIndex + 1;
                                while (j < tokens.Length)
                                {
                                        if (tokens[j].Kind != Token.TokenKind.Else)
                                        {
                                                j++;
                                        }
                                        else
                                        {
                                                thenEnd = j - 1;
                                                elseIndex = j;
                                                break;
                                        }
                                }
                                // The THEN part covers the tokens between THEN and ELSE, or up to
                                // the end. An empty part, as in 'IF a THEN ELSE b', fails here.
                                RuleNode thenPart = ParseRange(model, tokens, thenIndex + 1, thenEnd);
                                if (thenPart == null)
                                {
                                        Logger.Log(string.Concat("Error: Problem parsing THEN expression in : ", formula));
                                        return null;
                                }
                                if (!(thenPart is Constraints.BoolNode))
                                {
                                        Logger.Log(string.Concat("Error: THEN expression does not return a boolean value in : ", formula));
                                        return null;
                                }
                                // elseIndex stays -1 when there is no ELSE. The result is then an
                                // ImplicationNode built from the condition and the THEN part, with
                                // no third branch.
                                if (elseIndex <= 0)
                                {
                                        return new Constraints.ImplicationNode((Constraints.BoolNode)condition, (Constraints.BoolNode)thenPart);
                                }
                                // The ELSE part runs from just after ELSE to the last token. 'IF c
                                // THEN a ELSE' leaves an empty range, which fails here and is
                                // logged.
                                RuleNode elsePart = ParseRange(model, tokens, elseIndex + 1, tokens.Length - 1);
                                if (elsePart == null)
                                {
                                        Logger.Log(string.Concat("Error: Problem parsing ELSE expression in : ", formula));
                                        return null;
                                }
                                if (!(elsePart is Constraints.BoolNode))
                                {
                                        Logger.Log(string.Concat("Error: ELSE expression does not return a boolean value in : ", formula));
                                        return null;
                                }
                                // Once all three parts are checked as boolean, a ConditionalNode
                                // holds the condition, the THEN branch and the ELSE branch in that
                                // order.
                                return new Constraints.ConditionalNode((Constraints.BoolNode)condition, (Constraints.BoolNode)thenPart, (Constraints.BoolNode)elsePart);
                        }
                        // Without a leading IF the whole token array is one expression. Unlike the
                        // branches above, its node type is not checked, so numeric results are
                        // returned as well.
                        RuleNode expression = ParseRange(model, tokens, 0, tokens.Length - 1);
                        if (expression == null)
                        {
                                Logger.Log(string.Concat("Error: Problem parsing expression : ", formula));
                                return null;
                        }
                        return expression;
                }

                /// <summary>
                /// Builds one node from tokens[first..last], both ends inclusive, using two stacks.
                /// operands holds finished nodes. pending holds operators, open parentheses and
                /// function tokens that are still waiting. Pending operators are applied when a
                /// later operator, a comma, a closing parenthesis or the end of the range forces
                /// them. Example: '(1 + 2) * 3' pushes '(', 1, +, 2; the ')' applies Add(1, 2) and
                /// drops the '('; then * and 3 are pushed, and the final drain gives
                /// Multiply(Add(1, 2), 3).
                /// </summary>
                private static RuleNode ParseRange(Calendar model, Token[] tokens, int first, int last)
                {
                        // A range with first greater than last, such as the empty part of a
                        // conditional, has a count of zero or less and yields null.
                        int count = last - first + 1;
                        if (count <= 0)
                        {
                                return null;
                        }
                        // count is an upper bound on what either stack can hold, because each
                        // token pushes at most one item.
                        Stack<RuleNode> operands = new Stack<RuleNode>(count);
                        Stack<Token> pending = new Stack<Token>(count);
                        for (int i = first; i <= last; i++)
                        {
                                Token token = tokens[i];
                                // Each var token is resolved through CreateVariable, and so
                                // through model.AddVariable, as soon as it is read. A later
                                // failure in the same range does not undo the calls already made
                                // for earlier var tokens.
                                if (token.Kind == Token.TokenKind.Variable)
                                {
                                        VarSpec spec = token.Spec;
                                        if (spec == null)
                                        {
                                                return null;
                                        }
                                        // The model is needed only when a var token is present, so
                                        // formulas made of numbers and booleans parse with a null
                                        // Calendar.
                                        if (model == null)
                                        {
                                                ConsoleWriter.WriteLine("Null SP");
                                                return null;
                                        }
                                        SchedulePattern pattern = CreateVariable(spec, model);
                                        if (pattern == null)
                                        {
                                                return null;
                                        }
                                        operands.Push(new Constraints.VariableNode(pattern));
                                }
                                else if (token.Kind == Token.TokenKind.Number)
                                {
                                        // InvariantCulture fixes '.' as the decimal separator
                                        // whatever the thread's culture is. Text such as '1.2.3',
                                        // which Tokenize accepts as one number token, throws here
                                        // and is logged and rejected.
                                        try
                                        {
                                                operands.Push(new Constraints.ConstantNode(double.Parse(token.Text, CultureInfo.InvariantCulture)));
                                        }
                                        catch (Exception)
                                        {
                                                Logger.Log(string.Concat("Error: Unable to parse number : ", token.Text));
                                                return null;
                                        }
                                }
                                else if (token.Kind == Token.TokenKind.True)
                                {
                                        operands.Push(new Constraints.TrueNode());
                                }
                                else if (token.Kind == Token.TokenKind.False)
                                {
                                        operands.Push(new Constraints.FalseNode());
                                }
                                else if (token.Kind == Token.TokenKind.Function)
                                {
                                        // The function token waits on pending until its closing
                                        // parenthesis. Its argument count is found now by scanning
                                        // forward: each comma at depth 1, inside its own
                                        // parentheses but not nested ones, adds one. For 'max(a,
                                        // min(b, c))' the scan sees one depth-1 comma and stops at
                                        // the ')' that brings depth back to 0, so ArgCount is 2.
                                        // The comma inside min is at depth 2 and is ignored. Empty
                                        // parentheses still count as one argument.
                                        pending.Push(token);
                                        int argCount = 1;
                                        int depth = 0;
                                        for (int k = i + 1; k <= last; k++)
                                        {
                                                Token.TokenKind kind = tokens[k].Kind;
                                                if (kind == Token.TokenKind.OpenParen)
                                                {
                                                        depth++;
                                                }
                                                else if (kind == Token.TokenKind.CloseParen)
                                                {
                                                        depth--;
                                                        if (depth == 0)
                                                        {
                                                                break;
                                                        }
                                                }
                                                else if (kind == Token.TokenKind.Comma && depth == 1)
                                                {
                                                        argCount++;
                                                }
                                        }
                                        // ArgCount is stored on the token itself, and
                                        // ApplyFunction reads it when the closing parenthesis
                                        // arrives. Each Tokenize call creates fresh tokens, so the
                                        // value does not carry over between parses.
                                        token.ArgCount = argCount;
                                }
                                else if (token.Kind == Token.TokenKind.Comma)
                                {
                                        // A comma closes one argument. Pending operators above the
                                        // nearest '(' are applied, and the '(' is only peeked so
                                        // that it stays for the closing parenthesis. A comma with
                                        // no '(' on pending, as in '1, 2', empties the stack and
                                        // fails.
                                        while (true)
                                        {
                                                if (pending.Count == 0)
                                                {
                                                        return null;
                                                }
                                                Token top = pending.Peek();
                                                if (top.Kind == Token.TokenKind.OpenParen)
                                                {
                                                        break;
                                                }
                                                pending.Pop();
                                                if (!ApplyOperator(top, operands))
                                                {
                                                        return null;
                                                }
                                        }
                                }
                                else if (token.Kind == Token.TokenKind.Op)
                                {
                                        // A binary operator first applies pending operators whose
                                        // Precedence is greater than or equal to its own, so equal
                                        // levels group to the left: '8 - 3 - 1' becomes
                                        // Subtract(Subtract(8, 3), 1). A unary operator applies
                                        // only operators with a strictly greater Precedence, so '-
                                        // - 2' stacks both Negates and applies the inner one
                                        // first. Any other Fixity never applies anything here. The
                                        // loop stops at the first item that is not an operator,
                                        // such as '(' or a function token.
                                        Operator.Fixity notation = token.Operator.Notation;
                                        int precedence = token.Operator.Precedence;
                                        while (pending.Count != 0)
                                        {
                                                Token top = pending.Peek();
                                                if (top.Kind != Token.TokenKind.Op)
                                                {
                                                        break;
                                                }
                                                int topPrecedence = top.Operator.Precedence;
                                                if ((notation != Operator.Fixity.Binary || precedence > topPrecedence) && (notation != Operator.Fixity.Unary || precedence >= topPrecedence))
                                                {
                                                        break;
                                                }
                                                // ApplyOperator works only on the operand stack, so
                                                // applying the operator before popping its token
                                                // from pending has the same effect as popping first.
                                                if (!ApplyOperator(top, operands))
                                                {
                                                        return null;
                                                }
                                                pending.Pop();
                                        }
                                        pending.Push(token);
                                }
                                else if (token.Kind == Token.TokenKind.OpenParen)
                                {
                                        // An open parenthesis on pending acts as a barrier: the
                                        // operator loop above, commas and closing parentheses all
                                        // stop when they reach it.
                                        pending.Push(token);
                                }
                                else if (token.Kind == Token.TokenKind.CloseParen)
                                {
                                        // Applies everything back to the matching '(' and removes
                                        // it. Running out of pending first means an unmatched ')',
                                        // as in '1 + 2)', and the range fails.
                                        while (true)
                                        {
                                                if (pending.Count == 0)
                                                {
                                                        return null;
                                                }
                                                Token top = pending.Pop();
                                                if (top.Kind == Token.TokenKind.OpenParen)
                                                {
                                                        break;
                                                }
                                                if (!ApplyOperator(top, operands))
                                                {
                                                        return null;
                                                }
                                        }
                                        // If the '(' just closed belongs to a function, that
                                        // function is applied now to its ArgCount operands. So
                                        // 'abs(-2)' becomes Absolute(Negate(2)) before any
                                        // surrounding operator sees it.
                                        if (pending.Count > 0)
                                        {
                                                Token function = pending.Peek();
                                                if (function.Kind == Token.TokenKind.Function)
                                                {
                                                        pending.Pop();
                                                        if (!ApplyFunction(function, operands))
                                                        {
                                                                return null;
                                                        }
                                                }
                                        }
                                }
                                else
                                {
                                        // Reached for If, Then and Else tokens inside a range,
                                        // because only ParseFormula handles them.
                                        Logger.Log(string.Concat("Error: Unexpected token : ", token.Kind.ToString()));
                                        return null;
                                }
                        }
                        // Drains pending in stack order. A leftover '(' or function token makes
                        // ApplyOperator return false, so an unclosed '(' fails here. A function
                        // name written without parentheses, as in 'abs 3', fails here too.
                        while (pending.Count > 0)
                        {
                                if (!ApplyOperator(pending.Pop(), operands))
                                {
                                        return null;
                                }
                        }
                        // Exactly one node must remain. '1 2' leaves two operands with no operator
                        // between them and is rejected.
                        if (operands.Count != 1)
                        {
                                return null;
                        }
                        return operands.Pop();
                }

                /// <summary>
                /// Pops the operands an operator needs, checks their node types against its
                /// OperandKind, and pushes the combined node. Returns false for a token that is not
                /// an operator, for too few operands, for mismatched types, for an unknown code, or
                /// for an ArgCount other than 1 or 2. The caller drops the whole parse on false.
                /// </summary>
                private static bool ApplyOperator(Token token, Stack<RuleNode> operands)
                {
                        if (token.Kind != Token.TokenKind.Op)
                        {
                                return false;
                        }
                        int argCount = token.Operator.ArgCount;
                        Operator.OperandKind operandKind = token.Operator.Operands;
                        if (argCount == 2)
                        {
                                if (operands.Count < 2)
                                {
                                        return false;
                                }
                                // Right is popped before left because it was pushed last. For '7 -
                                // 2' this gives SubtractNode(7, 2), and the order matters for
                                // Subtract, Divide and every comparison.
                                RuleNode right = operands.Pop();
                                RuleNode left = operands.Pop();
                                // Logical operands must both be BoolNode, and Numeric operands
                                // must both be NumberNode. The casts in the switch below depend on
                                // each operator's OperandKind matching its Code.
                                if (operandKind == Operator.OperandKind.Logical)
                                {
                                        if (!(right is Constraints.BoolNode) || !(left is Constraints.BoolNode))
                                        {
                                                Logger.Log(string.Concat("Error: Use of number operands with '", token.Operator.Symbol, "' operator"));
                                                return false;
                                        }
                                }
                                else if (operandKind == Operator.OperandKind.Numeric)
                                {
                                        if (!(right is Constraints.NumberNode) || !(left is Constraints.NumberNode))
                                        {
                                                Logger.Log(string.Concat("Error: Use of boolean operands with '", token.Operator.Symbol, "' operator"));
                                                return false;
                                        }
                                }
                                else if (operandKind == Operator.OperandKind.Equality && ((right is Constraints.NumberNode && !(left is Constraints.NumberNode)) || (right is Constraints.BoolNode && !(left is Constraints.BoolNode))))
                                {
                                        Logger.Log(string.Concat("Error: Using operands of different type with '", token.Operator.Symbol, "' operator"));
                                        return false;
                                }
                                switch (token.Operator.Code)
                                {
                                        case Operator.OpCode.And:
                                        {
                                                operands.Push(new Constraints.AndNode((Constraints.BoolNode)left, (Constraints.BoolNode)right));
                                                break;
                                        }
                                        case Operator.OpCode.Or:
                                        {
                                                operands.Push(new Constraints.OrNode((Constraints.BoolNode)left, (Constraints.BoolNode)right));
                                                break;
                                        }
                                        case Operator.OpCode.GreaterOrEqual:
                                        {
                                                operands.Push(new Constraints.GreaterOrEqualNode((Constraints.NumberNode)left, (Constraints.NumberNode)right));
                                                break;
                                        }
                                        case Operator.OpCode.Greater:
                                        {
                                                operands.Push(new Constraints.DoubleGreaterThanNode((Constraints.NumberNode)left, (Constraints.NumberNode)right));
                                                break;
                                        }
                                        case Operator.OpCode.LessOrEqual:
                                        {
                                                operands.Push(new Constraints.DoubleLessOrEqualNode((Constraints.NumberNode)left, (Constraints.NumberNode)right));
                                                break;
                                        }
                                        case Operator.OpCode.Less:
                                        {
                                                operands.Push(new Constraints.DoubleLessThanNode((Constraints.NumberNode)left, (Constraints.NumberNode)right));
                                                break;
                                        }
                                        // NotEqual and Equal choose their node class by operand
                                        // type. A NumberNode on the left gives the numeric
                                        // version; otherwise a BoolNode on the right gives the
                                        // boolean version.
                                        case Operator.OpCode.NotEqual:
                                        {
                                                if (left is Constraints.NumberNode)
                                                {
                                                        operands.Push(new Constraints.DoubleNotEqualNode((Constraints.NumberNode)left, (Constraints.NumberNode)right));
                                                }
                                                else if (right is Constraints.BoolNode)
                                                {
                                                        operands.Push(new Constraints.NotEqualNode((Constraints.BoolNode)left, (Constraints.BoolNode)right));
                                                }
                                                break;
                                        }
                                        case Operator.OpCode.Equal:
                                        {
                                                if (left is Constraints.NumberNode)
                                                {
                                                        operands.Push(new Constraints.NumericEqualNode((Constraints.NumberNode)left, (Constraints.NumberNode)right));
                                                }
                                                else if (right is Constraints.BoolNode)
                                                {
                                                        operands.Push(new Constraints.BoolEqualNode((Constraints.BoolNode)left, (Constraints.BoolNode)right));
                                                }
                                                break;
                                        }
                                        case Operator.OpCode.Divide:
                                        {
                                                operands.Push(new Constraints.DivideNode((Constraints.NumberNode)left, (Constraints.NumberNode)right));
                                                break;
                                        }
                                        case Operator.OpCode.Multiply:
                                        {
                                                operands.Push(new Constraints.MultiplyNode((Constraints.NumberNode)left, (Constraints.NumberNode)right));
                                                break;
                                        }
                                        case Operator.OpCode.Subtract:
                                        {
                                                operands.Push(new Constraints.SubtractNode((Constraints.NumberNode)left, (Constraints.NumberNode)right));
                                                break;
                                        }
                                        case Operator.OpCode.Add:
                                        {
                                                operands.Push(new Constraints.AddNode((Constraints.NumberNode)left, (Constraints.NumberNode)right));
                                                break;
                                        }
                                        default:
                                        {
                                                Logger.Log("Warning: Operator not recognised");
                                                return false;
                                        }
                                }
                                return true;
                        }
                        // A unary operator type-checks its single operand the same way as the
                        // binary case. Negate and UnaryPlus then cast it to NumberNode, and Not
                        // casts it to BoolNode.
                        if (argCount == 1)
                        {
                                if (operands.Count < 1)
                                {
                                        return false;
                                }
                                RuleNode operand = operands.Pop();
                                if (operandKind == Operator.OperandKind.Logical)
                                {
                                        if (!(operand is Constraints.BoolNode))
                                        {
                                                Logger.Log(string.Concat("Error: Use of number operand with '", token.Operator.Symbol, "' operator"));
                                                return false;
                                        }
                                }
                                else if (operandKind == Operator.OperandKind.Numeric && !(operand is Constraints.NumberNode))
                                {
                                        Logger.Log(string.Concat("Error: Use of boolean operand with '", token.Operator.Symbol, "' operator"));
                                        return false;
                                }
                                switch (token.Operator.Code)
                                {
                                        case Operator.OpCode.Negate:
                                        {
                                                operands.Push(new Constraints.NegateNode((Constraints.NumberNode)operand));
                                                break;
                                        }
                                        case Operator.OpCode.UnaryPlus:
                                        {
                                                operands.Push(new Constraints.UnaryPlusNode((Constraints.NumberNode)operand));
                                                break;
                                        }
                                        case Operator.OpCode.Not:
                                        {
                                                operands.Push(new Constraints.NotNode((Constraints.BoolNode)operand));
                                                break;
                                        }
                                        default:
                                        {
                                                Logger.Log("Warning: Operator not recognised");
                                                return false;
                                        }
                                }
                                return true;
                        }
                        // Operators whose ArgCount is neither 1 nor 2 cannot be applied and fail.
                        return false;
                }

                /// <summary>
                /// Applies a function token whose ArgCount was set in ParseRange. Each function
                /// accepts one fixed count: one argument for abs, ceil, floor, log, log10, round,
                /// sign and sqrt, and two for max, min and pow. Any other count, or a boolean
                /// argument, returns false without a log message, and ParseRange turns that into a
                /// null result.
                /// </summary>
                private static bool ApplyFunction(Token token, Stack<RuleNode> operands)
                {
                        if (token.Kind != Token.TokenKind.Function)
                        {
                                return false;
                        }
                        int argCount = token.ArgCount;
                        // Guards the pops below. With ArgCount 2 and only one node on the stack,
                        // the function fails before popping anything.
                        if (argCount > operands.Count)
                        {
                                return false;
                        }
                        switch (token.Func)
                        {
                                case FunctionKind.Abs:
                                {
                                        if (argCount == 1)
                                        {
                                                RuleNode arg = operands.Pop();
                                                if (!(arg is Constraints.NumberNode))
                                                {
                                                        return false;
                                                }
                                                operands.Push(new Constraints.AbsoluteNode((Constraints.NumberNode)arg));
                                        }
                                        else
                                        {
                                                return false;
                                        }
                                        break;
                                }
                                case FunctionKind.Ceil:
                                {
                                        if (argCount == 1)
                                        {
                                                RuleNode arg = operands.Pop();
                                                if (!(arg is Constraints.NumberNode))
                                                {
                                                        return false;
                                                }
                                                operands.Push(new Constraints.CeilingNode((Constraints.NumberNode)arg));
                                        }
                                        else
                                        {
                                                return false;
                                        }
                                        break;
                                }
                                case FunctionKind.Floor:
                                {
                                        if (argCount == 1)
                                        {
                                                RuleNode arg = operands.Pop();
                                                if (!(arg is Constraints.NumberNode))
                                                {
                                                        return false;
                                                }
                                                operands.Push(new Constraints.FloorNode((Constraints.NumberNode)arg));
                                        }
                                        else
                                        {
                                                return false;
                                        }
                                        break;
                                }
                                case FunctionKind.Log:
                                {
                                        if (argCount == 1)
                                        {
                                                RuleNode arg = operands.Pop();
                                                if (!(arg is Constraints.NumberNode))
                                                {
                                                        return false;
                                                }
                                                operands.Push(new Constraints.LogNode((Constraints.NumberNode)arg));
                                        }
                                        else
                                        {
                                                return false;
                                        }
                                        break;
                                }
                                case FunctionKind.Log10:
                                {
                                        if (argCount == 1)
                                        {
                                                RuleNode arg = operands.Pop();
                                                if (!(arg is Constraints.NumberNode))
                                                {
                                                        return false;
                                                }
                                                operands.Push(new Constraints.Log10Node((Constraints.NumberNode)arg));
                                        }
                                        else
                                        {
                                                return false;
                                        }
                                        break;
                                }
                                case FunctionKind.Max:
                                {
                                        if (argCount == 2)
                                        {
                                                // For two-argument functions the second argument is
                                                // on top of the stack, so it is popped first. pow(2,
                                                // 3) therefore becomes PowerNode(2, 3), not
                                                // PowerNode(3, 2).
                                                RuleNode second = operands.Pop();
                                                RuleNode first = operands.Pop();
                                                if (!(first is Constraints.NumberNode) || !(second is Constraints.NumberNode))
                                                {
                                                        return false;
                                                }
                                                operands.Push(new Constraints.MaxNode((Constraints.NumberNode)first, (Constraints.NumberNode)second));
                                        }
                                        else
                                        {
                                                return false;
                                        }
                                        break;
                                }
                                case FunctionKind.Min:
                                {
                                        if (argCount == 2)
                                        {
                                                RuleNode second = operands.Pop();
                                                RuleNode first = operands.Pop();
                                                if (!(first is Constraints.NumberNode) || !(second is Constraints.NumberNode))
                                                {
                                                        return false;
                                                }
                                                operands.Push(new Constraints.MinNode((Constraints.NumberNode)first, (Constraints.NumberNode)second));
                                        }
                                        else
                                        {
                                                return false;
                                        }
                                        break;
                                }
                                case FunctionKind.Pow:
                                {
                                        if (argCount == 2)
                                        {
                                                RuleNode second = operands.Pop();
                                                RuleNode first = operands.Pop();
                                                if (!(first is Constraints.NumberNode) || !(second is Constraints.NumberNode))
                                                {
                                                        return false;
                                                }
                                                operands.Push(new Constraints.PowerNode((Constraints.NumberNode)first, (Constraints.NumberNode)second));
                                        }
                                        else
                                        {
                                                return false;
                                        }
                                        break;
                                }
                                case FunctionKind.Round:
                                {
                                        if (argCount == 1)
                                        {
                                                RuleNode arg = operands.Pop();
                                                if (!(arg is Constraints.NumberNode))
                                                {
                                                        return false;
                                                }
                                                operands.Push(new Constraints.RoundNode((Constraints.NumberNode)arg));
                                        }
                                        else
                                        {
                                                return false;
                                        }
                                        break;
                                }
                                case FunctionKind.Sign:
                                {
                                        if (argCount == 1)
                                        {
                                                RuleNode arg = operands.Pop();
                                                if (!(arg is Constraints.NumberNode))
                                                {
                                                        return false;
                                                }
                                                operands.Push(new Constraints.SignNode((Constraints.NumberNode)arg));
                                        }
                                        else
                                        {
                                                return false;
                                        }
                                        break;
                                }
                                case FunctionKind.Sqrt:
                                {
                                        if (argCount == 1)
                                        {
                                                RuleNode arg = operands.Pop();
                                                if (!(arg is Constraints.NumberNode))
                                                {
                                                        return false;
                                                }
                                                operands.Push(new Constraints.SquareRootNode((Constraints.NumberNode)arg));
                                        }
                                        else
                                        {
                                                return false;
                                        }
                                        break;
                                }
                                default:
                                {
                                        Logger.Log("Warning: Function not recognised");
                                        return false;
                                }
                        }
                        return true;
                }

                /// <summary>
                /// Resolves a VarSpec's names and day numbers against the Calendar and asks the
                /// model to create the variable. Unknown names and out-of-range days are logged as
                /// warnings and dropped. Only an empty employee, day or shift list after filtering,
                /// or an undefined resource, makes it return null. Each list keeps first-seen order
                /// and holds no duplicates.
                /// </summary>
                private static SchedulePattern CreateVariable(VarSpec spec, Calendar model)
                {
                        List<Employee> employees = new List<Employee>();
                        List<int> days = new List<int>();
                        List<ShiftType> shiftTypes = new List<ShiftType>();
                        for (int i = 0; i < spec.Employees.Count; i++)
                        {
                                string item = spec.Employees[i];
                                // Each name is tried as an employee first and only then as a
                                // skill, so a name used for both resolves to the employee. A skill
                                // expands to every employee whose HasSkill accepts the skill's
                                // Code, in the model's employee order.
                                Employee employee = model.FindEmployee(item);
                                if (employee == null)
                                {
                                        Skill skill = model.FindSkill(item);
                                        if (skill == null)
                                        {
                                                Logger.Log(string.Concat("Warning: Undefined Employee/Skill '", item, "' in var."));
                                        }
                                        else
                                        {
                                                for (int j = 0; j < model.EmployeeCount(); j++)
                                                {
                                                        Employee candidate = model.GetEmployee(j);
                                                        if (candidate.HasSkill(skill.Code) && !employees.Contains(candidate))
                                                        {
                                                                employees.Add(candidate);
                                                        }
                                                }
                                        }
                                }
                                else if (!employees.Contains(employee))
                                {
                                        employees.Add(employee);
                                }
                        }
                        for (int k = 0; k < spec.Days.Count; k++)
                        {
                                int day = spec.Days[k];
                                // Days are kept only if IsValidDay accepts them. For example, if
                                // day 0 lies outside the period, [0-3] keeps 1, 2 and 3 and logs a
                                // warning for 0.
                                if (model.IsValidDay(day))
                                {
                                        if (days.Contains(day))
                                        {
                                                continue;
                                        }
                                        days.Add(day);
                                }
                                else
                                {
                                        Logger.Log(string.Concat(new string[] { "Warning: Day '", day.ToString(), "' in var not in scheduling period range." }));
                                }
                        }
                        for (int l = 0; l < spec.ShiftTypes.Count; l++)
                        {
                                string item = spec.ShiftTypes[l];
                                // Shift names follow the same pattern as employee names: a shift
                                // type first, else a shift group expanded to all of its
                                // ShiftTypes, skipping any already listed.
                                ShiftType shiftType = model.FindShiftType(item);
                                if (shiftType == null)
                                {
                                        ShiftGroup group = model.FindShiftGroup(item);
                                        if (group == null)
                                        {
                                                Logger.Log(string.Concat("Warning: Undefined ShiftType/ShiftGroup '", item, "' in var."));
                                        }
                                        else
                                        {
                                                for (int m = 0; m < group.ShiftTypes.Length; m++)
                                                {
                                                        shiftType = group.ShiftTypes[m];
                                                        if (shiftTypes.Contains(shiftType))
                                                        {
                                                                continue;
                                                        }
                                                        shiftTypes.Add(shiftType);
                                                }
                                        }
                                }
                                else if (!shiftTypes.Contains(shiftType))
                                {
                                        shiftTypes.Add(shiftType);
                                }
                        }
                        // Each of the three lists must end up non-empty. A spec whose names are
                        // all undefined fails here, even though each name on its own only produced
                        // a warning.
                        if (employees.Count == 0)
                        {
                                Logger.Log("Warning: No valid employees in var.");
                                return null;
                        }
                        if (days.Count == 0)
                        {
                                Logger.Log("Warning: No valid days in var.");
                                return null;
                        }
                        if (shiftTypes.Count == 0)
                        {
                                Logger.Log("Warning: No valid shifts in var.");
                                return null;
                        }
                        // A resource, when given, must be known either as a shift resource or as a
                        // cover resource. A null Resource skips this check.
                        if (spec.Resource != null && model.GetResourceIndex(spec.Resource) < 0 && model.GetCoverResourceIndex(spec.Resource) < 0)
                        {
                                Logger.Log(string.Concat(new string[] { "Warning: Var resource '", spec.Resource, "' is not defined in any Shift Resources or Cover Resources." }));
                                return null;
                        }
                        // The model builds and returns the pattern, and ParseRange wraps it in a
                        // VariableNode.
                        return model.AddVariable(employees, days, shiftTypes, spec.Resource);
                }

                /// <summary>
                /// Scans the text once from left to right, skipping whitespace, and stops at the
                /// first character it cannot turn into a token. On failure it logs the position and
                /// returns null. Tokens longer than one character advance i themselves, and the
                /// loop's i++ then moves past their last character. Blank text gives an empty
                /// array.
                /// </summary>
                private static Token[] Tokenize(string text)
                {
                        List<Token> tokens = new List<Token>(8);
                        bool failed = false;
                        for (int i = 0; i < text.Length; i++)
                        {
                                char ch = text[i];
                                if (char.IsWhiteSpace(ch))
                                {
                                        continue;
                                }
                                switch (ch)
                                {
                                        case '(':
                                        {
                                                tokens.Add(new Token(Token.TokenKind.OpenParen));
                                                break;
                                        }
                                        case ')':
                                        {
                                                tokens.Add(new Token(Token.TokenKind.CloseParen));
                                                break;
                                        }
                                        case ',':
                                        {
                                                tokens.Add(new Token(Token.TokenKind.Comma));
                                                break;
                                        }
                                        // '+' and '-' are binary only when the previous token ends
                                        // an operand, that is a number, a var or ')'. At the
                                        // start, or after an operator, '(' or ',', they become
                                        // UnaryPlus or Negate. So '3 - -2' yields Subtract, then
                                        // Negate, then 2.
                                        case '+':
                                        {
                                                if (EndsWithOperand(tokens))
                                                {
                                                        tokens.Add(new Token(Operator.Add));
                                                }
                                                else
                                                {
                                                        tokens.Add(new Token(Operator.UnaryPlus));
                                                }
                                                break;
                                        }
                                        case '-':
                                        {
                                                if (EndsWithOperand(tokens))
                                                {
                                                        tokens.Add(new Token(Operator.Subtract));
                                                }
                                                else
                                                {
                                                        tokens.Add(new Token(Operator.Negate));
                                                }
                                                break;
                                        }
                                        case '*':
                                        {
                                                tokens.Add(new Token(Operator.Multiply));
                                                break;
                                        }
                                        case '/':
                                        {
                                                tokens.Add(new Token(Operator.Divide));
                                                break;
                                        }
                                        // '<', '>' and '!' look one character ahead for '=' and
                                        // consume it when it is there. '<=' becomes LessOrEqual,
                                        // and a lone '!' is Not.
                                        case '<':
                                        {
                                                if (i + 1 < text.Length && text[i + 1] == '=')
                                                {
                                                        i++;
                                                        tokens.Add(new Token(Operator.LessOrEqual));
                                                }
                                                else
                                                {
                                                        tokens.Add(new Token(Operator.Less));
                                                }
                                                break;
                                        }
                                        case '>':
                                        {
                                                if (i + 1 < text.Length && text[i + 1] == '=')
                                                {
                                                        i++;
                                                        tokens.Add(new Token(Operator.GreaterOrEqual));
                                                }
                                                else
                                                {
                                                        tokens.Add(new Token(Operator.Greater));
                                                }
                                                break;
                                        }
                                        case '!':
                                        {
                                                if (i + 1 < text.Length && text[i + 1] == '=')
                                                {
                                                        i++;
                                                        tokens.Add(new Token(Operator.NotEqual));
                                                }
                                                else
                                                {
                                                        tokens.Add(new Token(Operator.Not));
                                                }
                                                break;
                                        }
                                        // '=', '&' and '|' exist only doubled. i is advanced
                                        // before the check, so a single '=' marks a failure, and
                                        // the logged position points one past it.
                                        case '=':
                                        {
                                                i++;
                                                if (i < text.Length && text[i] == '=')
                                                {
                                                        tokens.Add(new Token(Operator.Equal));
                                                }
                                                else
                                                {
                                                        failed = true;
                                                }
                                                break;
                                        }
                                        case '&':
                                        {
                                                i++;
                                                if (i < text.Length && text[i] == '&')
                                                {
                                                        tokens.Add(new Token(Operator.And));
                                                }
                                                else
                                                {
                                                        failed = true;
                                                }
                                                break;
                                        }
                                        case '|':
                                        {
                                                i++;
                                                if (i < text.Length && text[i] == '|')
                                                {
                                                        tokens.Add(new Token(Operator.Or));
                                                }
                                                else
                                                {
                                                        failed = true;
                                                }
                                                break;
                                        }
                                        // A '[' starts a var spec. ParseVarSpec moves i to the
                                        // spec's final ']' and returns null on any syntax problem.
                                        case '[':
                                        {
                                                Token variable = ParseVarSpec(text, ref i);
                                                if (variable == null)
                                                {
                                                        failed = true;
                                                }
                                                else
                                                {
                                                        tokens.Add(variable);
                                                }
                                                break;
                                        }
                                        default:
                                        {
                                                // A number starts with a digit or '.' and runs over
                                                // the digits and dots that follow, so '1.5' is one
                                                // token and so is '1.2.3'. Its value is checked only
                                                // later, by double.Parse in ParseRange. No sign is
                                                // included: '-4' is Negate followed by 4.
                                                if (RosterParser.IsDigit(ch) || ch == '.')
                                                {
                                                        int numberStart = i;
                                                        while (i + 1 < text.Length && (char.IsDigit(text[i + 1]) || text[i + 1] == '.'))
                                                        {
                                                                i++;
                                                        }
                                                        string number = text.Substring(numberStart, i - numberStart + 1);
                                                        tokens.Add(new Token(Token.TokenKind.Number, number));
                                                }
                                                else if (RosterParser.IsLetter(ch))
                                                {
                                                        // A word first takes letters only and is compared
                                                        // with the keywords ignoring case. So 'and', 'And'
                                                        // and 'AND' all mean And, and 'gt' means Greater.
                                                        int wordStart = i;
                                                        while (i + 1 < text.Length && RosterParser.IsLetter(text[i + 1]))
                                                        {
                                                                i++;
                                                        }
                                                        string word = text.Substring(wordStart, i - wordStart + 1);
                                                        if (word.Equals("AND", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                                tokens.Add(new Token(Operator.And));
                                                        }
                                                        else if (word.Equals("OR", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                                tokens.Add(new Token(Operator.Or));
                                                        }
                                                        else if (word.Equals("NOT", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                                tokens.Add(new Token(Operator.Not));
                                                        }
                                                        else if (word.Equals("GT", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                                tokens.Add(new Token(Operator.Greater));
                                                        }
                                                        else if (word.Equals("GE", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                                tokens.Add(new Token(Operator.GreaterOrEqual));
                                                        }
                                                        else if (word.Equals("LT", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                                tokens.Add(new Token(Operator.Less));
                                                        }
                                                        else if (word.Equals("LE", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                                tokens.Add(new Token(Operator.LessOrEqual));
                                                        }
                                                        else if (word.Equals("NE", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                                tokens.Add(new Token(Operator.NotEqual));
                                                        }
                                                        else if (word.Equals("EQ", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                                tokens.Add(new Token(Operator.Equal));
                                                        }
                                                        else if (word.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                                tokens.Add(new Token(Token.TokenKind.True));
                                                        }
                                                        else if (word.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                                tokens.Add(new Token(Token.TokenKind.False));
                                                        }
                                                        else if (word.Equals("IF", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                                tokens.Add(new Token(Token.TokenKind.If));
                                                        }
                                                        else if (word.Equals("THEN", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                                tokens.Add(new Token(Token.TokenKind.Then));
                                                        }
                                                        else if (word.Equals("ELSE", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                                tokens.Add(new Token(Token.TokenKind.Else));
                                                        }
                                                        else
                                                        {
                                                                // A word that is not a keyword is extended with
                                                                // digits and underscores and must then match a
                                                                // function name exactly, in lower case. 'log10'
                                                                // reaches this branch as 'log' and grows to 'log10',
                                                                // while 'ABS' is an unknown symbol and fails.
                                                                while (i + 1 < text.Length && IsNameChar(text[i + 1]))
                                                                {
                                                                        i++;
                                                                }
                                                                string name = text.Substring(wordStart, i - wordStart + 1);
                                                                if (name.Equals("abs", StringComparison.Ordinal))
                                                                {
                                                                        tokens.Add(new Token(FunctionKind.Abs));
                                                                }
                                                                else if (name.Equals("ceil", StringComparison.Ordinal))
                                                                {
                                                                        tokens.Add(new Token(FunctionKind.Ceil));
                                                                }
                                                                else if (name.Equals("floor", StringComparison.Ordinal))
                                                                {
                                                                        tokens.Add(new Token(FunctionKind.Floor));
                                                                }
                                                                else if (name.Equals("log", StringComparison.Ordinal))
                                                                {
                                                                        tokens.Add(new Token(FunctionKind.Log));
                                                                }
                                                                else if (name.Equals("log10", StringComparison.Ordinal))
                                                                {
                                                                        tokens.Add(new Token(FunctionKind.Log10));
                                                                }
                                                                else if (name.Equals("max", StringComparison.Ordinal))
                                                                {
                                                                        tokens.Add(new Token(FunctionKind.Max));
                                                                }
                                                                else if (name.Equals("min", StringComparison.Ordinal))
                                                                {
                                                                        tokens.Add(new Token(FunctionKind.Min));
                                                                }
                                                                else if (name.Equals("pow", StringComparison.Ordinal))
                                                                {
                                                                        tokens.Add(new Token(FunctionKind.Pow));
                                                                }
                                                                else if (name.Equals("round", StringComparison.Ordinal))
                                                                {
                                                                        tokens.Add(new Token(FunctionKind.Round));
                                                                }
                                                                else if (name.Equals("sign", StringComparison.Ordinal))
                                                                {
                                                                        tokens.Add(new Token(FunctionKind.Sign));
                                                                }
                                                                else if (name.Equals("sqrt", StringComparison.Ordinal))
                                                                {
                                                                        tokens.Add(new Token(FunctionKind.Sqrt));
                                                                }
                                                                else
                                                                {
                                                                        Logger.Log(string.Concat("Error: Unknown symbol '", name, "'"));
                                                                        failed = true;
                                                                }
                                                        }
                                                }
                                                else
                                                {
                                                        failed = true;
                                                }
                                                break;
                                        }
                                }
                                // One failure ends the scan. The reported position is the i where
                                // scanning stopped, which for multi-character cases can be past
                                // the offending character.
                                if (failed)
                                {
                                        Logger.Log(string.Concat("Error: Unable to parse expression. Possible cause near position ", i.ToString(), "."));
                                        break;
                                }
                        }
                        if (!failed)
                        {
                                return tokens.ToArray();
                        }
                        else
                        {
                                return null;
                        }
                }

                /// <summary>
                /// Characters allowed after the first letter of a function name: letters, digits
                /// and underscore.
                /// </summary>
                private static bool IsNameChar(char chr)
                {
                        if (!RosterParser.IsLetter(chr) && !RosterParser.IsDigit(chr))
                        {
                                return chr == '_';
                        }
                        return true;
                }

                /// <summary>
                /// Reads a var spec written as [employees][days][shifts] with an optional fourth
                /// [resource], starting with position on the opening '['. On success position ends
                /// on the last ']' consumed. On failure it returns null, leaving position wherever
                /// reading stopped. Example: '[E1, Nurse][1-3,7][D,N]' gives the names E1 and
                /// Nurse, the days 1, 2, 3 and 7, the shifts D and N, and no resource.
                /// </summary>
                private static Token ParseVarSpec(string text, ref int position)
                {
                        int start;
                        List<string> employees = new List<string>();
                        // Names are runs of identifier characters separated by commas, whitespace
                        // or both. A repeated name is kept once, and any other character ends the
                        // spec with null. The loop stops without consuming ']', so ExpectChar
                        // below has to find it.
                        while (position + 1 < text.Length && text[position + 1] != ']')
                        {
                                position++;
                                char ch = text[position];
                                if (char.IsWhiteSpace(ch))
                                {
                                        continue;
                                }
                                if (RosterParser.IsIdentifierChar(ch))
                                {
                                        start = position;
                                        while (position + 1 < text.Length && RosterParser.IsIdentifierChar(text[position + 1]))
                                        {
                                                position++;
                                        }
                                        string name = text.Substring(start, position - start + 1);
                                        if (!employees.Contains(name))
                                        {
                                                employees.Add(name);
                                        }
                                }
                                else if (ch != ',')
                                {
                                        return null;
                                }
                        }
                        // An empty group such as '[]' or '[ , ]' is rejected.
                        if (employees.Count == 0)
                        {
                                return null;
                        }
                        // ExpectChar skips whitespace, so '] [' between groups is accepted. It
                        // checks the closing ']' of this group and then the '[' of the next one.
                        if (!ExpectChar(']', text, ref position))
                        {
                                return null;
                        }
                        if (!ExpectChar('[', text, ref position))
                        {
                                return null;
                        }
                        // Day text is collected with whitespace removed, so '1 - 3, 7' becomes
                        // '1-3,7' before ParseNumberList reads it.
                        StringBuilder dayText = new StringBuilder(8);
                        while (position + 1 < text.Length && text[position + 1] != ']')
                        {
                                position++;
                                char ch = text[position];
                                if (!char.IsWhiteSpace(ch))
                                {
                                        dayText.Append(ch);
                                }
                        }
                        if (dayText.Length == 0)
                        {
                                return null;
                        }
                        // A day text that is not made of integers and ranges, such as '1-x', gives
                        // null here and is logged, so the whole spec fails.
                        List<int> days = ParseNumberList(dayText.ToString());
                        if (days == null || days.Count == 0)
                        {
                                Logger.Log(string.Concat("Error: Unable to parse number range: '", dayText.ToString(), "'."));
                                return null;
                        }
                        if (!ExpectChar(']', text, ref position))
                        {
                                return null;
                        }
                        if (!ExpectChar('[', text, ref position))
                        {
                                return null;
                        }
                        // The shift group uses the same rules as the employee group: identifier
                        // runs, commas or whitespace between them, and duplicates dropped.
                        List<string> shiftTypes = new List<string>();
                        while (position + 1 < text.Length && text[position + 1] != ']')
                        {
                                position++;
                                char ch = text[position];
                                if (char.IsWhiteSpace(ch))
                                {
                                        continue;
                                }
                                if (RosterParser.IsIdentifierChar(ch))
                                {
                                        start = position;
                                        while (position + 1 < text.Length && RosterParser.IsIdentifierChar(text[position + 1]))
                                        {
                                                position++;
                                        }
                                        string name = text.Substring(start, position - start + 1);
                                        if (!shiftTypes.Contains(name))
                                        {
                                                shiftTypes.Add(name);
                                        }
                                }
                                else if (ch != ',')
                                {
                                        return null;
                                }
                        }
                        if (shiftTypes.Count == 0)
                        {
                                return null;
                        }
                        if (!ExpectChar(']', text, ref position))
                        {
                                return null;
                        }
                        // The resource group is optional. ExpectChar runs on a copy of position,
                        // so when the next non-blank character is not '[' the real position stays
                        // on the shift group's ']'. The text that follows, such as '>= 2', is then
                        // tokenized normally.
                        string resource = null;
                        int next = position;
                        if (ExpectChar('[', text, ref next))
                        {
                                position = next;
                                // The resource is a single run without whitespace or ']'. After
                                // the leading blanks are skipped, position steps onto its first
                                // character, and '[]' or '[ ]' fails because that character is
                                // ']'. Trailing blanks are allowed because ExpectChar skips them,
                                // but '[R 1]' fails when ExpectChar meets '1'.
                                SkipWhitespace(text, ref position);
                                if (position + 1 >= text.Length)
                                {
                                        return null;
                                }
                                position++;
                                start = position;
                                while (position + 1 < text.Length && text[position + 1] != ']' && !char.IsWhiteSpace(text[position + 1]))
                                {
                                        position++;
                                }
                                if (text[start] == ']')
                                {
                                        return null;
                                }
                                resource = text.Substring(start, position - start + 1);
                                if (!ExpectChar(']', text, ref position))
                                {
                                        return null;
                                }
                        }
                        // The spec is kept as text and numbers only; resolving names against the
                        // model waits for CreateVariable in ParseRange.
                        return new Token(new VarSpec(employees, days, shiftTypes, resource));
                }

                /// <summary>
                /// Parses comma-separated integers and inclusive ranges into a sorted list without
                /// duplicates, or null if any part is bad. '7,1-3,2' gives 1, 2, 3, 7, and a
                /// reversed range '5-3' is swapped to give 3, 4, 5. A part with more than one '-',
                /// or a leading '-' as in '-2', fails int.TryParse on a bound, so negative numbers
                /// are never accepted. An empty part, as in '1,,2', also fails.
                /// </summary>
                private static List<int> ParseNumberList(string text)
                {
                        int low;
                        int high;
                        List<int> numbers = new List<int>();
                        if (string.IsNullOrEmpty(text))
                        {
                                return null;
                        }
                        string[] parts = text.Split(new char[] { ',' });
                        for (int i = 0; i < parts.Length; i++)
                        {
                                string part = parts[i];
                                if (part.Contains("-"))
                                {
                                        string[] bounds = part.Split(new char[] { '-' });
                                        if (bounds.Length != 2)
                                        {
                                                return null;
                                        }
                                        if (!int.TryParse(bounds[0], out low))
                                        {
                                                return null;
                                        }
                                        if (!int.TryParse(bounds[1], out high))
                                        {
                                                return null;
                                        }
                                        int from = low;
                                        int to = high;
                                        if (low > high)
                                        {
                                                from = high;
                                                to = low;
                                        }
                                        for (int j = from; j <= to; j++)
                                        {
                                                if (numbers.Contains(j))
                                                {
                                                        continue;
                                                }
                                                numbers.Add(j);
                                        }
                                }
                                else
                                {
                                        if (!int.TryParse(part, out high))
                                        {
                                                return null;
                                        }
                                        if (!numbers.Contains(high))
                                        {
                                                numbers.Add(high);
                                        }
                                }
                        }
                        numbers.Sort();
                        return numbers;
                }

                /// <summary>
                /// Tells Tokenize whether a '+' or '-' follows a finished operand. Only a Number, a
                /// Variable or ')' as the last token counts, so TRUE, FALSE, operators, '(' and ','
                /// all lead to the unary reading.
                /// </summary>
                private static bool EndsWithOperand(List<Token> tokens)
                {
                        if (tokens.Count <= 0)
                        {
                                return false;
                        }
                        switch (tokens[tokens.Count - 1].Kind)
                        {
                                case Token.TokenKind.Number:
                                case Token.TokenKind.Variable:
                                case Token.TokenKind.CloseParen:
                                {
                                        return true;
                                }
                                default:
                                {
                                        return false;
                                }
                        }
                }

                /// <summary>
                /// Moves position forward past whitespace, starting from the character after the
                /// current one, and reports whether the first non-blank character is the expected
                /// one. position is left on that character. If only whitespace remains, position
                /// ends at text.Length and the result is false.
                /// </summary>
                private static bool ExpectChar(char expected, string text, ref int position)
                {
                        while (++position < text.Length)
                        {
                                char ch = text[position];
                                if (!char.IsWhiteSpace(ch))
                                {
                                        return ch == expected;
                                }
                        }
                        return false;
                }

                /// <summary>
                /// Unlike ExpectChar, this stops with position on the last blank, so the next
                /// character is the first non-blank. position is unchanged when the next character
                /// is not whitespace.
                /// </summary>
                private static void SkipWhitespace(string text, ref int position)
                {
                        while (position + 1 < text.Length && char.IsWhiteSpace(text[position + 1]))
                        {
                                position++;
                        }
                }

                public ExpressionParser()
                {
                }

                /// <summary>
                /// One token from Tokenize. Kind says which of the other fields carry data:
                /// Operator for Op, Text for Number, Spec for Variable, and Func and ArgCount for
                /// Function.
                /// </summary>
                private class Token
                {
                        internal Token.TokenKind Kind;

                        internal Operator Operator;

                        internal string Text;

                        internal VarSpec Spec;

                        internal FunctionKind Func;

                        /// <summary>
                        /// Set by ParseRange when the function token is reached and read by
                        /// ApplyFunction. It is zero until then.
                        /// </summary>
                        internal int ArgCount;

                        internal Token(Token.TokenKind kind)
                        {
                                this.Kind = kind;
                                this.Operator = null;
                                this.Text = null;
                                this.Spec = null;
                        }

                        internal Token(Token.TokenKind kind, string text)
                        {
                                this.Kind = kind;
                                this.Operator = null;
                                this.Text = text;
                                this.Spec = null;
                        }

                        internal Token(Operator op)
                        {
                                this.Kind = Token.TokenKind.Op;
                                this.Operator = op;
                                this.Text = null;
                                this.Spec = null;
                        }

                        internal Token(VarSpec spec)
                        {
                                this.Kind = Token.TokenKind.Variable;
                                this.Operator = null;
                                this.Text = null;
                                this.Spec = spec;
                        }

                        internal Token(FunctionKind func)
                        {
                                this.Kind = Token.TokenKind.Function;
                                this.Operator = null;
                                this.Text = null;
                                this.Spec = null;
                                this.Func = func;
                        }

                        /// <summary>
                        /// If, Then and Else are consumed only by ParseFormula. Comma and the two
                        /// parentheses only steer ParseRange and never become nodes themselves.
                        /// </summary>
                        internal enum TokenKind
                        {
                                OpenParen,
                                CloseParen,
                                Comma,
                                Function,
                                Variable,
                                Number,
                                Op,
                                True,
                                False,
                                If,
                                Then,
                                Else
                        }
                }

                /// <summary>
                /// The unresolved text form of a var: names and day numbers as written,
                /// deduplicated by ParseVarSpec, with Resource null when the optional fourth group
                /// is absent. CreateVariable turns it into model objects.
                /// </summary>
                private class VarSpec
                {
                        internal List<string> Employees;

                        internal List<int> Days;

                        internal List<string> ShiftTypes;

                        internal string Resource;

                        internal VarSpec(List<string> employees, List<int> days, List<string> shiftTypes, string resource)
                        {
                                this.Employees = employees;
                                this.Days = days;
                                this.ShiftTypes = shiftTypes;
                                this.Resource = resource;
                        }
                }

                /// <summary>
                /// The functions Tokenize recognises by their exact lower-case names. ApplyFunction
                /// fixes how many arguments each one takes.
                /// </summary>
                internal enum FunctionKind
                {
                        Abs,
                        Ceil,
                        Floor,
                        Log,
                        Log10,
                        Max,
                        Min,
                        Pow,
                        Round,
                        Sign,
                        Sqrt
                }
        }
}
