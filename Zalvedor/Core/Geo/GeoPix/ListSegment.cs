/*
 * Presents part of a List without copying it: each read adds offset to the index into the shared
 * list, so later changes to that list show through, and every member that would change the view
 * throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zalvedor.Core.Geo.GeoPix
{
    /// <summary>
    /// A read-only view of list[offset .. offset + count).
    /// </summary>
    internal class ListSegment<T> : IList<T>
    {
        readonly List<T> list;
        readonly int offset;
        readonly int count;

        public ListSegment(List<T> list, int offset, int count)
        {
            this.list = list;
            this.offset = offset;
            this.count = count;
        }

        public T this[int index]
        {
            get
            {
                // Casting to uint turns a negative index into a large value, so one comparison
                // rejects both negatives and values at or above count; with count 3, index -1
                // becomes 4294967295 and throws.
                if ((uint)index >= (uint)count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return list[offset + index];
            }
            set => throw new NotSupportedException();
        }

        public int Count => count;
        public bool IsReadOnly => true;

        public int IndexOf(T item)
        {
            // Only the window is searched, and a hit is turned back into a window index: offset 5
            // and a match at 7 gives 2.
            var i = list.IndexOf(item, offset, count);
            return i < 0 ? -1 : i - offset;
        }

        public bool Contains(T item) => IndexOf(item) >= 0;

        public void CopyTo(T[] array, int arrayIndex) => list.CopyTo(offset, array, arrayIndex, count);

        public IEnumerator<T> GetEnumerator()
        {
            // Reads the list lazily at each step rather than taking a snapshot.
            for (var i = 0; i < count; i++)
                yield return list[offset + i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Add(T item) => throw new NotSupportedException();
        public void Clear() => throw new NotSupportedException();
        public void Insert(int index, T item) => throw new NotSupportedException();
        public bool Remove(T item) => throw new NotSupportedException();
        public void RemoveAt(int index) => throw new NotSupportedException();
    }
}
