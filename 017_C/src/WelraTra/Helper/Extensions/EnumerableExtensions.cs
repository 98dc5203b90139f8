using System;
using System.Collections.Generic;

namespace WelraTra.Helper.Extensions
{
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Calls <paramref name="action"/> on each item.
        /// </summary>
        internal static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// Calls <paramref name="action"/> on each item.
        /// </summary>
        internal static void EnumerableForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            items.ForEach(action);
        }
    }
}
