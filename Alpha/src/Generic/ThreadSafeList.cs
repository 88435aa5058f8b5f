/*
 * Wraps a List<T> so that the members that change or copy it run under one private lock. Searches,
 * index reads, Count and enumeration go to the inner list without that lock. Enumeration hands out
 * the inner list's own enumerator, so a change made during a foreach ends that loop with List<T>'s
 * InvalidOperationException.
 */
using System.Collections.Generic;

namespace Alpha.Generic
{
    public class ThreadSafeList<T> : IList<T>
    {
        readonly object sync = new object();
        List<T> imp = null;
        public ThreadSafeList()
        {
            imp = new List<T>();
        }

        /// <summary>
        /// n only presizes the inner list; Count still starts at 0.
        /// </summary>
        public ThreadSafeList(int n)
        {
            imp = new List<T>(n);
        }

        #region IList<T> 成员

        public int IndexOf(T item)
        {
            return imp.IndexOf(item);
        }

        /// <summary>
        /// Index ranges follow List&lt;T&gt;: Insert takes 0 to Count, and RemoveAt and the setter
        /// take 0 to Count-1; any other index throws ArgumentOutOfRangeException.
        /// </summary>
        public void Insert(int index, T item)
        {
            lock (sync)
                imp.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            lock (sync)
                imp.RemoveAt(index);
        }

        public T this[int index]
        {
            get
            {
                return imp[index];
            }
            set
            {
                lock (sync)
                    imp[index] = value;
            }
        }

        #endregion

        #region ICollection<T> 成员

        public void Add(T item)
        {
            lock (sync)
                imp.Add(item);
        }

        public void Clear()
        {
            lock (sync)
                imp.Clear();
        }

        public bool Contains(T item)
        {
            return imp.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (sync)
                imp.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return imp.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Removes only the first item equal to the argument and returns false when none matches.
        /// </summary>
        public bool Remove(T item)
        {
            lock (sync)
                return imp.Remove(item);
        }

        #endregion

        #region IEnumerable<T> 成员

        public IEnumerator<T> GetEnumerator()
        {
            return imp.GetEnumerator();
        }
        #endregion

        #region IEnumerable 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return imp.GetEnumerator();
        }

        #endregion
    }
}
