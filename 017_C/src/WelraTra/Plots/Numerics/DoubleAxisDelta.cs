/*
 * Holds the minor and major tick spacing as doubles and exposes them boxed as IComparable through
 * the untyped IAxisDelta interface.
 */
using System;

namespace WelraTra.Plots.Numerics
{
    /// <summary>
    /// The spacing of the major and minor ticks of a numeric axis.
    /// </summary>
    public class DoubleAxisDelta : IAxisDelta<double>
    {
        public DoubleAxisDelta()
        {
        }

        /// <summary>
        /// The minor spacing comes first, unlike the property order.
        /// </summary>
        public DoubleAxisDelta(double minorDelta, double majorDelta)
        {
            this.MinorDelta = minorDelta;
            this.MajorDelta = majorDelta;
        }

        public double MajorDelta { get; set; }

        public double MinorDelta { get; set; }

        IComparable IAxisDelta.MajorDelta
        {
            get { return this.MajorDelta; }
        }

        IComparable IAxisDelta.MinorDelta
        {
            get { return this.MinorDelta; }
        }

        public object Clone()
        {
            // Returns a new instance with the same two values, so changing the clone leaves this
            // one untouched.
            return new DoubleAxisDelta(this.MinorDelta, this.MajorDelta);
        }
    }
}
