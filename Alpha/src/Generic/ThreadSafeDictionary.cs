/*
 * Wraps a Dictionary<K,V> behind one private lock object, so adds, removes, replacements and
 * single-key reads from different threads run one at a time. The two Add methods differ on an
 * existing key: Add(key, value) keeps the old entry and returns quietly, while Add(KeyValuePair)
 * passes the duplicate to Dictionary.Add, which throws ArgumentException.
 */
using System.Collections.Generic;

namespace Alpha.Generic
{
    /// <summary>
    /// Dictionary wrapper where writes and key lookups hold a private lock; Keys, Values, Count
    /// and enumeration go straight to the inner dictionary.
    /// </summary>
    public class ThreadSafeDictionary<K, V> : IDictionary<K, V>
    {
        /// <summary>
        /// Private, so only this class's members take this lock.
        /// </summary>
        readonly object syncObj = new object();
        Dictionary<K, V> imp = null;
        public ThreadSafeDictionary()
        {
            imp = new Dictionary<K, V>();
        }

        /// <summary>
        /// n only sets the initial capacity; the dictionary starts empty.
        /// </summary>
        public ThreadSafeDictionary(int n)
        {
            imp = new Dictionary<K, V>(n);
        }

        #region IDictionary<K,V> 成员

        public void Add(K key, V value)
        {
            lock (syncObj)
            {
                // The check and the insert share one lock, so no other thread can add the key
                // between them; a duplicate key is neither added nor overwritten.
                if (!imp.ContainsKey(key))
                {
                    imp.Add(key, value);
                }
            }
        }

        public bool ContainsKey(K key)
        {
            lock (syncObj)
                return imp.ContainsKey(key);
        }

        public ICollection<K> Keys
        {
            get
            {
                return imp.Keys;
            }
        }

        public bool Remove(K key)
        {
            lock (syncObj)
            {
                if (imp.ContainsKey(key))
                {
                    return imp.Remove(key);
                }
                return false;
            }
        }

        /// <summary>
        /// The lookup and the out value are produced under the lock, so the value matches the key
        /// at that moment.
        /// </summary>
        public bool TryGetValue(K key, out V value)
        {
            lock (syncObj)
                return imp.TryGetValue(key, out value);
        }

        public ICollection<V> Values
        {
            get
            {
                return imp.Values;
            }
        }

        public V this[K key]
        {
            get
            {
                // A missing key throws KeyNotFoundException from the inner Dictionary; TryGetValue
                // reads without throwing.
                lock (syncObj)
                    return imp[key];

            }
            set
            {
                // Adds a missing key or overwrites an existing one, unlike Add(key, value).
                lock (syncObj)
                    imp[key] = value;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<K,V>> 成员

        public void Add(KeyValuePair<K, V> item)
        {
            lock (syncObj)
                imp.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            lock (syncObj)
                imp.Clear();
        }

        public bool Contains(KeyValuePair<K, V> item)
        {
            lock (syncObj)
                return imp.ContainsKey(item.Key);
        }

        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
        {
            throw new System.NotSupportedException();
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

        public bool Remove(KeyValuePair<K, V> item)
        {
            throw new System.NotSupportedException();
        }

        #endregion

        #region IEnumerable<KeyValuePair<K,V>> 成员

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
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
