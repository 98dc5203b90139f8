using System.Collections.Generic;

namespace Branelor.MathTools.Statistics
{
    /// <summary>
    /// Histogram of timestamps with equally wide buckets between a lower and an upper bound.
    /// Bucket k holds the values in (lower + k * width, lower + (k + 1) * width]: the lower bound itself
    /// is not counted, the upper bound is; values outside (lower, upper] are ignored.
    /// </summary>
    public class Histogram
    {
        private readonly long lowerBound;
        private readonly long upperBound;
        private readonly long[] counts;

        /// <summary>
        /// Creates an empty histogram.
        /// </summary>
        /// <param name="countBuckets">Number of buckets.</param>
        /// <param name="lowerBound">Lower bound (exclusive).</param>
        /// <param name="upperBound">Upper bound (inclusive).</param>
        public Histogram(int countBuckets, long lowerBound, long upperBound)
        {
            this.lowerBound = lowerBound;
            this.upperBound = upperBound;
            this.counts = new long[countBuckets];
        }

        /// <summary>
        /// Counts one value into its bucket.
        /// </summary>
        public void AddData(long value)
        {
            // Rejecting the lower bound and everything above the upper bound keeps the bucket
            // index within 0 .. count - 1.
            if (value <= lowerBound || value > upperBound)
            {
                return;
            }

            // bucket = ceil((value - lower) * n / (upper - lower)) - 1, in integers
            long bucket = ((value - lowerBound) * counts.Length - 1) / (upperBound - lowerBound);
            // With lower 0, upper 10 and 5 buckets: value 2 gives (10 - 1) / 10 = 0, 3 gives 14 /
            // 10 = 1, and 10 gives 49 / 10 = 4, the last bucket.
            counts[bucket]++;
        }

        /// <summary>
        /// Counts each value into its bucket.
        /// </summary>
        public void AddData(IEnumerable<long> values)
        {
            foreach (var value in values)
            {
                AddData(value);
            }
        }

        /// <summary>
        /// Number of values in each bucket.
        /// </summary>
        public long[] GetBucketCounts()
        {
            // This returns a copy, so callers cannot change the stored counts.
            return (long[])counts.Clone();
        }
    }
}
