using System.Collections.Generic;
using System;

namespace CaldaNor.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Gets the deep clone.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="original">The original.</param>
        public static Dictionary<TKey, TValue> GetDeepClone<TKey, TValue>(this Dictionary<TKey, TValue> original) 
            where TValue : ICloneable 
        {
            // Reuses the original comparer so key matching stays the same; only values are cloned,
            // keys are shared, and a null value throws.
            Dictionary<TKey, TValue> ret = new Dictionary<TKey, TValue>(original.Count, original.Comparer);

            foreach (KeyValuePair<TKey, TValue> entry in original)
            {
                ret.Add(entry.Key, (TValue)entry.Value.Clone());
            }
            return ret;
        }
    }
}
