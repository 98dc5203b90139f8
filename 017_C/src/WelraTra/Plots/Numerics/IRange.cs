using System;
using System.ComponentModel;
using WelraTra.Plots.Utilities;

namespace WelraTra.Plots.Numerics
{
    /// <summary>
    /// Represents a range of numeric values that are scaled relative to a lower bound and an upper bound.
    /// </summary>
    public interface IRange : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Bounds are exposed as IComparable here; IRange&lt;T&gt; hides them with typed members.
        /// </summary>
        IComparable LowerBound { get; set; }
        IComparable UpperBound { get; set; }
        IComparable Difference { get; }
        bool IsZero { get; }
        bool IsDefined { get; }

        DoubleRange AsDoubleRange();

        /// <summary>
        /// Engarges the lowe bound or upper bound in multilpicativ form.
        /// </summary>
        /// <param name="lowerBoundFraction">lower bound multiplying factor</param>
        /// <param name="upperBoundFraction">upper bound multiplying factor</param>
        IRange ExtendBy(double lowerBoundFraction, double upperBoundFraction);

        /// <summary>
        /// ShiftBy and ExtendBy return an IRange, so callers should use the returned value.
        /// </summary>
        IRange ShiftBy(double displacement);

        /// <summary>
        /// SetMinMax takes doubles whatever the bound type, so non-double ranges must convert them.
        /// </summary>
        IRange SetMinMax(double lowerBound, double upperBound);
        bool IsValueInsideRange(IComparable value);
    }
}
