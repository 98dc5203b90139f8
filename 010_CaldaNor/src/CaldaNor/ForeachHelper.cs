/*
 * Wraps each element of a sequence in an Item that carries its zero-based index and whether it is
 * the last element. To know IsLast without counting, the enumerator stays one element ahead, and
 * an element is yielded only after MoveNext has shown whether another follows.
 */
using System.Collections.Generic;

namespace CaldaNor
{
    /// <summary>
    /// Enumerates a sequence together with the position of each element.
    /// </summary>
    public static class ForeachHelper
    {
        public class Item<T>
        {
            public T Value { get; private set; }
            public int Index { get; private set; }
            public bool IsLast { get; private set; }

            public Item(T value, int index, bool isLast)
            {
                Value = value;
                Index = index;
                IsLast = isLast;
            }
        }

        public static IEnumerable<Item<T>> WithIndex<T>(this IEnumerable<T> items)
        {
            // The using statement disposes the enumerator even if the caller stops early.
            using (IEnumerator<T> enumerator = items.GetEnumerator())
            {
                // An empty sequence yields nothing.
                if (!enumerator.MoveNext())
                    yield break;

                int index = 0;
                T current = enumerator.Current;
                while (enumerator.MoveNext())
                {
                    yield return new Item<T>(current, index++, false);
                    current = enumerator.Current;
                }
                // For {a,b,c} this yields (a,0,false), (b,1,false), (c,2,true); a single element
                // gives (x,0,true).
                yield return new Item<T>(current, index, true);
            }
        }
    }
}
