// Stand-in for SciChart's extension methods (SciChart.Core.Extensions), written from this project's callers;
// it is not the vendor's code.

using System;
using System.Collections.Generic;

namespace SciChart.Core.Extensions
{
    /// <summary>
    /// Extension methods on lists.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Removes every item of the list that matches the predicate.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <param name="list">The list to remove from.</param>
        /// <param name="predicate">Selects the items to remove.</param>
        public static void RemoveWhere<T>(this IList<T> list, Predicate<T> predicate)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (predicate(list[i]))
                {
                    list.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Extension methods on strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns true if the string is null or has no characters.
        /// </summary>
        /// <param name="value">The string to check.</param>
        /// <returns>True if the string is null or empty.</returns>
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
