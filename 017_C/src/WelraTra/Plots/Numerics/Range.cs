using System;
using WelraTra.Helper.Extensions;
using WelraTra.WpfHelper;

namespace WelraTra.Plots.Numerics
{
    /// <summary>
    /// Base of the numeric ranges: holds a lower and an upper bound of <typeparamref name="T"/> and reports
    /// a change of either bound with its old and new value.
    /// </summary>
    /// <typeparam name="T">The type of the bounds.</typeparam>
    public abstract class Range<T> : BindableObject, IRange<T> where T : IComparable
    {
        private T lowerBound;
        private T upperBound;

        protected Range()
        {
        }

        protected Range(T lowerBound, T upperBound)
        {
            this.lowerBound = lowerBound;
            this.upperBound = upperBound;
        }

        /// <summary>
        /// Creates a range of the same type with the given bounds.
        /// </summary>
        protected abstract Range<T> Create(T lowerBound, T upperBound);

        public T LowerBound
        {
            get { return this.lowerBound; }
            set
            {
                var oldValue = this.lowerBound;
                this.lowerBound = value;
                this.OnPropertyChanged("LowerBound", oldValue, value);
            }
        }

        public T UpperBound
        {
            get { return this.upperBound; }
            set
            {
                var oldValue = this.upperBound;
                this.upperBound = value;
                this.OnPropertyChanged("UpperBound", oldValue, value);
            }
        }

        public T Difference
        {
            get { return FromDouble(this.upperBound.ToDouble() - this.lowerBound.ToDouble()); }
        }

        IComparable IRange.LowerBound
        {
            get { return this.LowerBound; }
            set { this.LowerBound = (T)System.Convert.ChangeType(value, typeof(T)); }
        }

        IComparable IRange.UpperBound
        {
            get { return this.UpperBound; }
            set { this.UpperBound = (T)System.Convert.ChangeType(value, typeof(T)); }
        }

        IComparable IRange.Difference
        {
            get { return this.Difference; }
        }

        public bool IsZero
        {
            get { return this.upperBound.ToDouble() - this.lowerBound.ToDouble() == 0.0; }
        }

        /// <summary>
        /// False if a bound is an edge value of its type (MinValue, MaxValue, NaN, infinity).
        /// </summary>
        public bool IsDefined
        {
            get { return this.lowerBound.IsDefined() && this.upperBound.IsDefined(); }
        }

        public DoubleRange AsDoubleRange()
        {
            return new DoubleRange(this.lowerBound.ToDouble(), this.upperBound.ToDouble());
        }

        /// <summary>
        /// Returns a range grown by <paramref name="lowerBoundFraction"/> times the difference below and
        /// <paramref name="upperBoundFraction"/> times the difference above.
        /// </summary>
        public IRange<T> ExtendBy(double lowerBoundFraction, double upperBoundFraction)
        {
            var lower = this.lowerBound.ToDouble();
            var upper = this.upperBound.ToDouble();
            var difference = upper - lower;
            return this.Create(FromDouble(lower - difference * lowerBoundFraction), FromDouble(upper + difference * upperBoundFraction));
        }

        /// <summary>
        /// Returns a range moved by <paramref name="displacement"/>.
        /// </summary>
        public IRange ShiftBy(double displacement)
        {
            return this.Create(FromDouble(this.lowerBound.ToDouble() + displacement), FromDouble(this.upperBound.ToDouble() + displacement));
        }

        /// <summary>
        /// Sets both bounds of this range and returns it.
        /// </summary>
        public IRange<T> SetMinMax(double lowerBound, double upperBound)
        {
            this.LowerBound = FromDouble(lowerBound);
            this.UpperBound = FromDouble(upperBound);
            return this;
        }

        IRange IRange.ExtendBy(double lowerBoundFraction, double upperBoundFraction)
        {
            return this.ExtendBy(lowerBoundFraction, upperBoundFraction);
        }

        IRange IRange.SetMinMax(double lowerBound, double upperBound)
        {
            return this.SetMinMax(lowerBound, upperBound);
        }

        public bool IsValueInsideRange(IComparable value)
        {
            var v = value.ToDouble();
            return this.lowerBound.ToDouble() <= v && v <= this.upperBound.ToDouble();
        }

        public object Clone()
        {
            return this.Create(this.lowerBound, this.upperBound);
        }

        public override string ToString()
        {
            return string.Format("[{0}, {1}]", this.lowerBound, this.upperBound);
        }

        private static T FromDouble(double value)
        {
            return (T)System.Convert.ChangeType(value, typeof(T));
        }
    }
}
