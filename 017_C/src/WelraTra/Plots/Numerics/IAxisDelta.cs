/*
 * Holds major and minor tick spacing; the generic form narrows both to T, makes them settable and
 * adds ICloneable.
 */
using System;

namespace WelraTra.Plots.Numerics
{
    public interface IAxisDelta
    {
        IComparable MajorDelta { get; }
        IComparable MinorDelta { get; }
    }

    public interface IAxisDelta<T> : IAxisDelta,ICloneable where T:IComparable
    {
        new T MajorDelta { get; set; }
        new T MinorDelta { get; set; }
    }
}
