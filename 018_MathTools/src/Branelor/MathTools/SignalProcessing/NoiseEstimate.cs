using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;

namespace Branelor.MathTools.SignalProcessing
{
    /// <summary>
    /// Robust estimates of the noise level of a signal.
    /// </summary>
    public static class NoiseEstimate
    {
        /// <summary>
        /// Median absolute deviation: median(|x - median(x)|).
        /// </summary>
        /// <param name="data">Signal.</param>
        public static double MedianAbsoluteDeviation(Vector<double> data)
        {
            double median = data.Median();
            // The result is not scaled to a standard deviation: for 1, 2, 3, 4, 100 the median is
            // 3 and the result is 1.
            return data.Select(x => Math.Abs(x - median)).Median();
        }
    }
}
