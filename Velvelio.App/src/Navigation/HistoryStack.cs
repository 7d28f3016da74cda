/*
 * Keeps a bounded navigation history in a linked list whose last node is the newest entry. Push
 * appends, and once Count reaches Capacity it drops the oldest entry first. CurrentItem, Peek and
 * Pop read from the newest end and return null rather than throwing when there is nothing to read.
 * The ICollection members forward straight to the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Navigation
{
    public class HistoryStack : ICollection<HistoryItem>
    {
        public int Capacity { get; }
        public int Count => ((ICollection<HistoryItem>)items).Count;

        public bool IsReadOnly => ((ICollection<HistoryItem>)items).IsReadOnly;

        /// <summary>
        /// First is the oldest entry and Last the newest, so enumeration runs oldest to newest,
        /// which is the reverse of Peek's indexing.
        /// </summary>
        private readonly LinkedList<HistoryItem> items = new LinkedList<HistoryItem>();

        public HistoryStack(int capacity)
        {
            Capacity = capacity;
        }

        public void Push(HistoryItem item)
        { 
            // Example: with Capacity 3 holding A, B, C, pushing D removes A and leaves B, C, D.
            if (items.Count == Capacity)
            {
                items.RemoveFirst();
                items.AddLast(item);
                return;
            }

            items.AddLast(new LinkedListNode<HistoryItem>(item));
        }

        public HistoryItem CurrentItem => items.Count < 1 ? null : items.Last.Value;

        /// <summary>
        /// Index 0 is the newest entry and higher indexes go back in time: with A, B, C stored,
        /// Peek(1) returns B and Peek(3) returns null. The walk takes index steps.
        /// </summary>
        public HistoryItem Peek(int index)
        {
            if(index < 0 || index >= items.Count)
            {
                return null;
            }

            LinkedListNode<HistoryItem> lastNode = items.Last;
            for (int i = 0; i < index; i++)
            {
                lastNode = lastNode.Previous;
            }

            return lastNode.Value;
        }

        public HistoryItem Pop()
        {
            if(items.Count < 1)
            {
                return null;
            }

            // The node is captured before removal because afterwards items.Last would point at the
            // previous entry.
            var lastNode = items.Last;
            items.RemoveLast();
            return lastNode?.Value;
        }

        void ICollection<HistoryItem>.Add(HistoryItem item)
        {
            ((ICollection<HistoryItem>)items).Add(item);
        }

        public void Clear()
        {
            ((ICollection<HistoryItem>)items).Clear();
        }

        public bool Contains(HistoryItem item)
        {
            return ((ICollection<HistoryItem>)items).Contains(item);
        }

        public void CopyTo(HistoryItem[] array, int arrayIndex)
        {
            ((ICollection<HistoryItem>)items).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Compares with default equality, which for HistoryItem is reference equality, and removes
        /// the oldest matching entry.
        /// </summary>
        public bool Remove(HistoryItem item)
        {
            return ((ICollection<HistoryItem>)items).Remove(item);
        }

        public IEnumerator<HistoryItem> GetEnumerator()
        {
            return ((IEnumerable<HistoryItem>)items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)items).GetEnumerator();
        }
    }

}
