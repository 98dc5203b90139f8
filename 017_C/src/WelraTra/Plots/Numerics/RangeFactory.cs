using System;

namespace WelraTra.Plots.Numerics
{
    /// <summary>
    /// Creates ranges of the type that fits the bounds.
    /// </summary>
    internal static class RangeFactory
    {
        /// <summary>
        /// Creates a range of the type of <paramref name="lowerBound"/>: double, long or int.
        /// </summary>
        public static IRange NewRange(IComparable lowerBound, IComparable upperBound)
        {
            if (lowerBound is double)
            {
                return new DoubleRange((double)lowerBound, System.Convert.ToDouble(upperBound));
            }
            if (lowerBound is long)
            {
                return new Int64Range((long)lowerBound, System.Convert.ToInt64(upperBound));
            }
            if (lowerBound is int)
            {
                return new IntegerRange((int)lowerBound, System.Convert.ToInt32(upperBound));
            }
            throw new NotSupportedException(string.Format("No range of type {0}", lowerBound == null ? "null" : lowerBound.GetType().Name));
        }

        /// <summary>
        /// Creates a range of the same type as <paramref name="range"/> with the given bounds.
        /// </summary>
        public static IRange NewWithMinMax(IRange range, IComparable lowerBound, IComparable upperBound)
        {
            var result = (IRange)range.Clone();
            result.LowerBound = lowerBound;
            result.UpperBound = upperBound;
            return result;
        }

        /// <summary>
        /// The smallest range holding both ranges; a null or undefined range gives way to the other.
        /// </summary>
        public static IRange Union(IRange a, IRange b)
        {
            if (a == null || !a.IsDefined)
            {
                return b;
            }
            if (b == null || !b.IsDefined)
            {
                return a;
            }
            var lowerBound = a.LowerBound.CompareTo(b.LowerBound) <= 0 ? a.LowerBound : b.LowerBound;
            var upperBound = a.UpperBound.CompareTo(b.UpperBound) >= 0 ? a.UpperBound : b.UpperBound;
            return NewWithMinMax(a, lowerBound, upperBound);
        }
    }
}
