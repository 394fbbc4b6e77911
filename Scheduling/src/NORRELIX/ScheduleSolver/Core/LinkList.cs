/*
 * Provides a doubly linked list whose nodes are exposed directly, so callers hold Node references
 * and insert or remove relative to them. Inserts and removes adjust FirstItem, LastItem and
 * ItemCount as they relink nodes, and GetPreviousNode pairs with RemoveAfter, where a null
 * predecessor stands for the head. Item lookups compare references rather than values. Enumeration
 * walks Next links starting from a sentinel node that the enumerator creates.
 */
namespace NORRELIX.ScheduleSolver.Core {
    using System;
    using System.Reflection;
    using System.Collections;
    [Obfuscation(Exclude = true, ApplyToMembers = true, StripAfterObfuscation = true)]
    internal class LinkList<T> : IEnumerable where T : class {
        internal Node<T> FirstItem;
        internal Node<T> LastItem;
        internal int ItemCount;

        /// <summary>
        /// A null item leaves the list empty with ItemCount 0.
        /// </summary>
        internal LinkList(T item) {
            if (item != null) {
                FirstItem = LastItem = new Node<T>(item);
                ItemCount = 1;
            }
        }

        internal void InsertAtEnd(T item) {
            Node<T> newNode = new Node<T>(item);
            if (FirstItem == null) {
                FirstItem = LastItem = newNode;
            }
            else {
                newNode.Prev = LastItem;
                LastItem.Next = newNode;
                LastItem = newNode;
            }
            ItemCount++;
        }

        /// <summary>
        /// Takes an existing node rather than an item, so the caller builds the Node.
        /// </summary>
        internal void InsertAtStart(Node<T> newNode) {
            if (FirstItem == null) {
                FirstItem = LastItem = newNode;
            }
            else {
                newNode.Next = FirstItem;
                FirstItem.Prev = newNode;
                FirstItem = newNode;
            }
            ItemCount++;
        }

        /// <remarks>
        /// This method does not check if <paramref name="node"/> is actually in the list.
        /// </remarks>
        internal void InsertBefore(Node<T> node, T item) {
            Node<T> newNode = new Node<T>(item);
            newNode.Next = node;
            // A node with no Prev is the head, so the new node becomes FirstItem.
            if (node.Prev == null) {
                FirstItem = newNode;
            }
            else {
                newNode.Prev = node.Prev;
                node.Prev.Next = newNode;
            }
            // Linked last, after node.Prev has been read, because overwriting it earlier would
            // lose the old predecessor.
            node.Prev = newNode;
            ItemCount++;
        }

        /// <remarks>
        /// This method does not check if <paramref name="node"/> is actually in the list.
        /// </remarks>
        internal void InsertAfter(Node<T> node, T item) {
            InsertAfter(node, new Node<T>(item));
        }

        /// <remarks>
        /// This method does not check if <paramref name="node"/> is actually in the list.
        /// </remarks>
        internal void InsertAfter(Node<T> node, Node<T> newNode) {
            newNode.Prev = node;
            // A node with no Next is the tail, so newNode becomes LastItem.
            if (node.Next == null) {
                LastItem = newNode;
            }
            else {
                newNode.Next = node.Next;
                node.Next.Prev = newNode;
            }
            node.Next = newNode;
            ItemCount++;
        }

        /// <summary>
        /// Removes the node following prev, or the head when prev is null. Example: for A, B, C,
        /// RemoveAfter(node A) links A straight to C, and RemoveAfter(node B) drops C and makes B
        /// the LastItem.
        /// </summary>
        internal void RemoveAfter(Node<T> prev) {
            if (prev == null) {
                Node<T> current = FirstItem;
                if (current.Next != null) {
                    current.Next.Prev = prev;
                }
                FirstItem = current.Next;
                // Removing the only node empties the list, so the tail is cleared as well.
                if (LastItem == current) {
                    LastItem = null;
                }
            }
            else {
                Node<T> current = prev.Next;
                if (current.Next != null) {
                    current.Next.Prev = prev;
                }
                if (LastItem == current) {
                    LastItem = prev;
                }
                prev.Next = current.Next;
            }
            ItemCount--;
        }

        /// <summary>
        /// Returns the node before the first node holding item. Null means either that item is at
        /// the head, which RemoveAfter accepts, or that item was not found, which also prints a
        /// warning.
        /// </summary>
        internal Node<T> GetPreviousNode(T item) {
            Node<T> prev = null;
            for (Node<T> current = FirstItem; current != null; current = current.Next) {
                // Reference equality: with T constrained to class, == here ignores any operator
                // overload on T.
                if (current.Item == item) {
                    return prev;
                }
                prev = current;
            }
            Console.WriteLine("Warning: Cannot find item @ GetPreviousNode");
            return null;
        }

        internal Node<T> GetNode(T item) {
            for (Node<T> current = FirstItem; current != null; current = current.Next) {
                if (current.Item == item) {
                    return current;
                }
            }
            Console.WriteLine("Warning: Cannot find item @ GetNode");
            return null;
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public LinkListEnumerator<T> GetEnumerator() {
            return new LinkListEnumerator<T>(this);
        }
    }

    [Obfuscation(Exclude = true, ApplyToMembers = true, StripAfterObfuscation = true)]
    internal class LinkListEnumerator<T> : IEnumerator where T : class {
        private Node<T> start;
        private Node<T> current;

        internal LinkListEnumerator(LinkList<T> linkList) {
            // The sentinel holds no item and points at the head as it is now, so the first
            // MoveNext lands on FirstItem and an empty list ends at once.
            start = new Node<T>(default(T));
            start.Next = linkList.FirstItem;
            current = start;
        }

        public bool MoveNext() {
            current = current.Next;
            return current != null;
        }

        public void Reset() {
            current = start;
        }

        object IEnumerator.Current => Current;

        public T Current => current.Item;
    }

    [Obfuscation(Exclude = true, ApplyToMembers = true, StripAfterObfuscation = true)]
    internal class Node<T> where T : class {
        internal Node<T> Next;
        internal Node<T> Prev;
        internal T Item;
        internal Node(T item) {
            Item = item;
        }
    }
}
