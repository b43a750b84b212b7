/*
 * Readers index, search and enumerate whatever array mItems holds at that moment, with no lock;
 * every write copies that array into a List under mLock, applies the change and publishes a new
 * array. Count and the indexer each read the field anew, so a caller that checks Count and then
 * indexes must hold its own lock over both, as the event handler list does.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CALTAVIA.Common
{
    /// <summary>
    /// Copy-on-write list: each write replaces the backing array under a lock, so an enumeration
    /// in progress keeps the array it started with.
    /// </summary>
    public class COWList<T> : IList<T>
    {
        private readonly object mLock = new object();
        /// <summary>
        /// Volatile so a reader on another thread sees the newly published array.
        /// </summary>
        private volatile T[] mItems;

        public COWList(IList<T> items)
        {
            mItems = new T[items.Count];
            items.CopyTo(mItems, 0);
        }

        public int Count { get { return mItems.Length; } }

        public bool IsReadOnly { get { return false; } }

        public T this[int index]
        {
            get
            {
                return mItems[index];
            }
            set
            {
                Write(list => list[index] = value);
            }
        }

        public int IndexOf(T item)
        {
            return Array.IndexOf(mItems, item);
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            mItems.CopyTo(array, arrayIndex);
        }

        public void Add(T item)
        {
            Write(list => list.Add(item));
        }

        public void Insert(int index, T item)
        {
            Write(list => list.Insert(index, item));
        }

        public bool Remove(T item)
        {
            var removed = false;
            Write(list => removed = list.Remove(item));
            return removed;
        }

        public void RemoveAt(int index)
        {
            Write(list => list.RemoveAt(index));
        }

        public void Clear()
        {
            Write(list => list.Clear());
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates the array of this moment; writes made during the loop publish a new array
            // and leave this one unchanged.
            return ((IEnumerable<T>)mItems).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Applies the change to a copy and publishes the copy.
        /// </summary>
        private void Write(Action<List<T>> change)
        {
            lock (mLock)
            {
                var list = new List<T>(mItems);
                change(list);
                // If change throws, as RemoveAt with an index out of range does, this line is
                // skipped and the old array stays.
                mItems = list.ToArray();
            }
        }
    }
}
