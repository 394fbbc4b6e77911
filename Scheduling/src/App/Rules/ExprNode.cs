/*
 * Defines the node types of an expression tree. Each node records its source position and a kind,
 * and reports its direct children through GetChildren, so a walker can visit any subtree without
 * knowing its subtype. Operator nodes derive their kind from their token's kind in the
 * constructor; the other nodes set a fixed kind or take it from the caller. The base constructor
 * is private, so only the nested classes can derive from ExprNode.
 */
using System;
using System.Collections.Generic;

namespace App.Rules
{
    internal abstract class ExprNode
    {
        /// <summary>
        /// Every subclass passes its position through here, because only the nested types can reach
        /// a private constructor.
        /// </summary>
        private ExprNode(TextPosition position)
        {
            Location = position;
        }
        internal string DescribePosition() { return "line " + Location.Line.ToString() + ", pos " + Location.Column.ToString(); }
        /// <summary>
        /// Returns direct children only, in source order, and leaves yield nothing. The bodies are
        /// iterators, so stored lists are read when the result is enumerated, not when this is
        /// called.
        /// </summary>
        internal abstract IEnumerable<ExprNode> GetChildren();

        /// <summary>
        /// Each subclass constructor sets this. It keeps the enum's default value when a unary or
        /// binary token kind has no mapping.
        /// </summary>
        internal ShiftKind Kind;
        internal TextPosition Location;

        internal class BinaryNode : ExprNode
        {
            internal readonly ExprNode Left;
            internal readonly ExprNode Right;
            internal readonly Token Token;

            /// <summary>
            /// Left comes before Right, so a walk visits operands in their written order.
            /// </summary>
            internal override IEnumerable<ExprNode> GetChildren()
            {
                yield return Left;
                yield return Right;
            }

            internal BinaryNode(ExprNode left, Token token, ExprNode right, TextPosition position): base(position)
            {
                Left = left;
                Token = token;
                Right = right;
                // The same token kind can map differently here than in UnaryNode: a binary Slot05
                // gives Shift03, while a unary Slot05 gives Shift06.
                switch (token.Kind)
                {
                    case SlotKind.Slot05: Kind = ShiftKind.Shift03; break;
                    case SlotKind.Slot06: Kind = ShiftKind.Shift02; break;
                    case SlotKind.Slot07: Kind = ShiftKind.Shift05; break;
                    case SlotKind.Slot08: Kind = ShiftKind.Shift04; break;
                    case SlotKind.Slot10: Kind = ShiftKind.Shift17; break;
                    case SlotKind.Slot12: Kind = ShiftKind.Shift16; break;
                    case SlotKind.Slot13: Kind = ShiftKind.Shift18; break;
                    case SlotKind.Slot14: Kind = ShiftKind.Shift20; break;
                    case SlotKind.Slot15: Kind = ShiftKind.Shift19; break;
                    case SlotKind.Slot16: Kind = ShiftKind.Shift21; break;
                    case SlotKind.Slot17: Kind = ShiftKind.Shift14; break;
                    case SlotKind.Slot18: Kind = ShiftKind.Shift15; break;
                    case SlotKind.Slot19: Kind = ShiftKind.Shift23; break;
                    default:
                        // An unmapped token only prints a warning. The node is still built, and
                        // Kind keeps its default value.
                        Console.WriteLine("Warning: Non-implemented binary token :  " + token.Kind.ToString());
                        break;
                }
            }
        }

        internal class ListNode : ExprNode
        {
            internal readonly ExprNode Head;

            /// <summary>
            /// Head comes first, then each entry of Items in list order, so a head with two items
            /// gives three children.
            /// </summary>
            internal override IEnumerable<ExprNode> GetChildren()
            {
                yield return Head;

                foreach (ExprNode item in Items)
                {
                    yield return item;
                }
            }

            internal readonly Token Token;
            internal readonly List<ExprNode> Items;

            internal ListNode(ExprNode head, Token token, List<ExprNode> items, TextPosition position): base(position)
            {
                Head = head;
                Token = token;
                // The list is stored by reference, so later changes the caller makes to it show up
                // in GetChildren.
                Items = items;
                Kind = ShiftKind.Shift10;
            }
        }

        internal class ParenNode : ExprNode
        {
            internal readonly ExprNode Inner;

            internal override IEnumerable<ExprNode> GetChildren() { yield return Inner; }

            internal ParenNode(ExprNode inner, TextPosition position): base(position)
            {
                Inner = inner;
                Kind = ShiftKind.Shift01;
            }
        }

        internal class ConstantNode : ExprNode
        {
            internal readonly Object Value;

            internal override IEnumerable<ExprNode> GetChildren() { yield break; }

            /// <summary>
            /// Delegates to Value, so Value must be non-null whenever the node is printed.
            /// </summary>
            public override string ToString() => Value.ToString();

            /// <summary>
            /// This is the only node whose kind comes from the caller rather than from a token or a
            /// fixed value.
            /// </summary>
            internal ConstantNode(Object value, ShiftKind kind, TextPosition position): base(position)
            {
                Value = value;
                Kind = kind;
            }
        }

        internal class UnaryNode : ExprNode
        {
            internal readonly Token Token;
            internal readonly ExprNode Operand;

            internal override IEnumerable<ExprNode> GetChildren() { yield return Operand; }

            internal UnaryNode(Token token, ExprNode operand, TextPosition position): base(position)
            {
                Token = token;
                Operand = operand;
                switch (token.Kind)
                {
                    case SlotKind.Slot05: Kind = ShiftKind.Shift06; break;
                    case SlotKind.Slot06: Kind = ShiftKind.Shift07; break;
                    case SlotKind.Slot09: Kind = ShiftKind.Shift13; break;
                    default:
                        Console.WriteLine("Warning: Non-implemented unary token :  " + token.Kind.ToString());
                        break;
                }
            }
        }

        internal class IdentifierNode: ExprNode
        {
            internal readonly Token Token;

            internal override IEnumerable<ExprNode> GetChildren() { yield break; }

            /// <summary>
            /// Prints the identifier's source text.
            /// </summary>
            public override string ToString() => Token.Text;

            internal IdentifierNode(Token token, TextPosition position): base(position)
            {
                Token = token;
                Kind = ShiftKind.Shift24;
            }
        }

        internal class CallNode : ExprNode
        {
            private List<ExprNode> Arguments;
            /// <summary>
            /// The children are the arguments in order, so a call with no arguments is a leaf.
            /// </summary>
            internal override IEnumerable<ExprNode> GetChildren()
            {
                foreach (ExprNode argument in Arguments)
                {
                    yield return argument;
                }
            }

            internal CallNode(Token token, List<ExprNode> arguments, TextPosition position): base(position)
            {
                Arguments = arguments;
                Kind = ShiftKind.Shift25;
            }
        }

        internal class ArrayNode: ExprNode
        {
            private List<ExprNode> Elements;
            internal override IEnumerable<ExprNode> GetChildren()
            {
                foreach (ExprNode element in Elements)
                {
                    yield return element;
                }
            }

            internal ArrayNode(List<ExprNode> elements, TextPosition position): base(position)
            {
                Elements = elements;
                Kind = ShiftKind.Shift22;
            }
        }
    }
}
