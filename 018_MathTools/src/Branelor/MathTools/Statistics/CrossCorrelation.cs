using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Statistics
{
    /// <summary>
    /// Cross-correlation of two equally sampled signals over a range of lags.
    /// </summary>
    public class CrossCorrelation
    {
        /// <summary>
        /// Correlation for the lags -maxLag .. maxLag: entry k belongs to lag k - maxLag.
        /// </summary>
        public Vector<double> Correlation { get; private set; }

        /// <summary>
        /// Computes R(lag) = sum over n of a[n + lag] * b[n] for lag = -maxLag .. maxLag (not normalized).
        /// A peak at a negative lag means b is delayed against a by that many samples.
        /// </summary>
        /// <param name="a">First signal.</param>
        /// <param name="b">Second signal.</param>
        /// <param name="maxLag">Largest lag in samples, in both directions.</param>
        public static CrossCorrelation Compute(Vector<double> a, Vector<double> b, int maxLag)
        {
            // Entry k holds lag k - maxLag: with maxLag 2, entry 0 is lag -2, entry 2 is lag 0 and
            // entry 4 is lag 2.
            var correlation = Vector<double>.Build.Dense(2 * maxLag + 1);

            for (int lag = -maxLag; lag <= maxLag; lag++)
            {
                double sum = 0;
                for (int n = 0; n < b.Count; n++)
                {
                    int m = n + lag;
                    // Only overlapping samples are summed, so the sum has fewer terms as the lag
                    // grows. A lag beyond a's length gives 0.
                    if (m >= 0 && m < a.Count)
                    {
                        sum += a[m] * b[n];
                    }
                }

                correlation[lag + maxLag] = sum;
            }

            return new CrossCorrelation { Correlation = correlation };
        }
    }
}
