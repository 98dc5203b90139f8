using System.Collections;
using System.Collections.Generic;

namespace CaldaNor
{
    /// <summary>
    /// Dictionary with one-to-one relation: values can be looked up by key and keys by value.
    /// </summary>
    /// <typeparam name="TKey">Key type</typeparam>
    /// <typeparam name="TValue">Value type</typeparam>
    public class BiDirectionalDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// Both maps always hold the same pairs, mirrored. Add is the only writer, so each key maps
        /// to one value and each value back to its one key.
        /// </summary>
        private readonly Dictionary<TKey, TValue> forward = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TValue, TKey> reverse = new Dictionary<TValue, TKey>();

        /// <summary>
        /// Forward lookup only. An unknown key throws KeyNotFoundException, as the Dictionary
        /// indexer does.
        /// </summary>
        public TValue this[TKey key]
        {
            get { return forward[key]; }
        }

        /// <summary>
        /// Adds the pair; throws ArgumentException if key or value is already present.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            // The reverse map is filled first, so a duplicate value throws before anything
            // changes. If the forward add then fails on a duplicate key, the reverse entry is
            // removed again so the maps stay in step.
            reverse.Add(value, key);
            try
            {
                forward.Add(key, value);
            }
            catch
            {
                reverse.Remove(value);
                throw;
            }
        }

        public bool ContainsKey(TKey key)
        {
            return forward.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return forward.TryGetValue(key, out value);
        }

        public bool TryGetKey(TValue value, out TKey key)
        {
            return reverse.TryGetValue(value, out key);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return forward.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
