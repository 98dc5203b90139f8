using System;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Statistics
{
    /// <summary>
    /// Density estimation of event times (e.g. spike timestamps) on a regular time grid.
    /// </summary>
    public static class KernelDensityEstimation
    {
        /// <summary>
        /// Counts the values in bins of width tick: bin k holds the values in [min + k * tick, min + (k + 1) * tick).
        /// The bins cover min .. max, max falls into the last bin; values outside are not counted.
        /// </summary>
        /// <param name="data">Values to bin, e.g. timestamps.</param>
        /// <param name="min">Start of the first bin.</param>
        /// <param name="tick">Bin width.</param>
        /// <param name="max">Value that the last bin contains.</param>
        /// <returns>Number of values in each bin.</returns>
        public static Vector<double> Bin(Vector<double> data, double min, long tick, double max)
        {
            // With min 0, max 10 and tick 5 there are 3 bins, and 10 falls into bin 2. With max 9
            // there are 2 bins, and 9 falls into bin 1.
            int binCount = (int)Math.Floor((max - min) / tick) + 1;
            var bins = Vector<double>.Build.Dense(binCount);

            foreach (var value in data)
            {
                if (value < min || value > max)
                {
                    continue;
                }

                // Values are at most max here, so the index never exceeds binCount - 1.
                int bin = (int)Math.Floor((value - min) / tick);
                bins[bin] += 1;
            }

            return bins;
        }
    }
}
