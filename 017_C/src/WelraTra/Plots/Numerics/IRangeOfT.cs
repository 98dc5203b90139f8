using System;
using System.ComponentModel;
using WelraTra.Plots.Utilities;

namespace WelraTra.Plots.Numerics
{
    /// <summary>
    /// Represents a range of numeric values that are scaled relative to a lower bound and an upper bound.
    /// </summary>
    public interface IRange<T> : INotifyPropertyChanged, IRange, ICloneable where T:IComparable
    {
        /// <summary>
        /// The new keyword hides the IComparable bounds; casting to IRange gives the untyped view.
        /// </summary>
        new T LowerBound { get; set; }        
        new T UpperBound { get; set; }
        new T Difference { get; }

        /// <summary>
        /// Engarges the lowe bound or upper bound in multilpicativ form.
        /// </summary>
        /// <param name="lowerBoundFraction">lower bound multiplying factor</param>
        /// <param name="upperBoundFraction">upper bound multiplying factor</param>
        new IRange<T> ExtendBy(double lowerBoundFraction,double upperBoundFraction);
        /// <summary>
        /// Bounds are still passed as doubles here, even though the result is typed
        /// IRange&lt;T&gt;.
        /// </summary>
        new IRange<T> SetMinMax(double lowerBound, double upperBound);
    }
}
