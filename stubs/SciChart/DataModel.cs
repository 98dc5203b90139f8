// Stand-in for SciChart's ranges (SciChart.Data.Model), written from this project's callers; it is not the
// vendor's code. A range is a plain pair of bounds that the axes of the stand-in only hold.

using System;

namespace SciChart.Data.Model
{
    /// <summary>
    /// A range of data values, e.g. the visible range of an axis.
    /// </summary>
    public interface IRange
    {
        /// <summary>
        /// Gets the lower bound of the range.
        /// </summary>
        IComparable Min { get; }

        /// <summary>
        /// Gets the upper bound of the range.
        /// </summary>
        IComparable Max { get; }

        /// <summary>
        /// Gets the width of the range (Max - Min).
        /// </summary>
        IComparable Diff { get; }
    }

    /// <summary>
    /// A range of double values.
    /// </summary>
    public class DoubleRange : IRange
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleRange"/> class.
        /// </summary>
        /// <param name="min">The lower bound.</param>
        /// <param name="max">The upper bound.</param>
        public DoubleRange(double min, double max)
        {
            this.Min = min;
            this.Max = max;
        }

        /// <summary>
        /// Gets or sets the lower bound of the range.
        /// </summary>
        public double Min { get; set; }

        /// <summary>
        /// Gets or sets the upper bound of the range.
        /// </summary>
        public double Max { get; set; }

        /// <summary>
        /// Gets the width of the range (Max - Min).
        /// </summary>
        public double Diff
        {
            get { return this.Max - this.Min; }
        }

        /// <summary>
        /// Sets both bounds.
        /// </summary>
        /// <param name="min">The lower bound.</param>
        /// <param name="max">The upper bound.</param>
        /// <returns>This range.</returns>
        public IRange SetMinMax(double min, double max)
        {
            this.Min = min;
            this.Max = max;
            return this;
        }

        IComparable IRange.Min
        {
            get { return this.Min; }
        }

        IComparable IRange.Max
        {
            get { return this.Max; }
        }

        IComparable IRange.Diff
        {
            get { return this.Diff; }
        }
    }
}
