using System;
using WelraTra.Helper.Extensions;
using WelraTra.Plots.Numerics;

namespace WelraTra.Plots.Utilities
{
    /// <summary>
    /// Minimum and maximum of comparable values where an edge value of the type (MinValue, MaxValue, NaN)
    /// counts as undefined and gives way to a defined one.
    /// </summary>
    internal static class ComparableUtilities
    {
        public static T Min<T>(T a, T b) where T : IComparable
        {
            if (!a.IsDefined())
            {
                return b;
            }
            if (!b.IsDefined())
            {
                return a;
            }
            return a.CompareTo(b) <= 0 ? a : b;
        }

        public static T Max<T>(T a, T b) where T : IComparable
        {
            if (!a.IsDefined())
            {
                return b;
            }
            if (!b.IsDefined())
            {
                return a;
            }
            return a.CompareTo(b) >= 0 ? a : b;
        }

        /// <summary>
        /// The smallest value of <typeparamref name="T"/>: undefined, the start of a search for a minimum.
        /// </summary>
        public static T GetComparableMin<T>() where T : IComparable
        {
            return GenericMathFactory.For<T>().MinValue;
        }

        /// <summary>
        /// The largest value of <typeparamref name="T"/>: undefined, the start of a search for a maximum.
        /// </summary>
        public static T GetComparableMax<T>() where T : IComparable
        {
            return GenericMathFactory.For<T>().MaxValue;
        }
    }
}
