using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.SignalProcessing
{
    /// <summary>
    /// Finite impulse response filter: y[n] = sum over k of h[k] * x[n - k].
    /// </summary>
    public class FirFilter
    {
        private readonly Vector<double> coefficients;

        /// <summary>
        /// Creates the filter from its impulse response h.
        /// </summary>
        public FirFilter(Vector<double> coefficients)
        {
            this.coefficients = coefficients;
        }

        /// <summary>
        /// Filters the input, starting from zero state: the output has the input's length, and its first
        /// (coefficient count - 1) samples see the zeros before the input.
        /// </summary>
        public Vector<double> Process(Vector<double> input)
        {
            // The output has exactly the input's length, so the filter's tail past the last input
            // sample is not produced.
            var output = Vector<double>.Build.Dense(input.Count);

            for (int n = 0; n < input.Count; n++)
            {
                double sum = 0;
                // Stopping at k <= n keeps n - k non-negative, which gives the zero state: for n =
                // 1, only h[0] * x[1] + h[1] * x[0] contribute.
                for (int k = 0; k < coefficients.Count && k <= n; k++)
                {
                    sum += coefficients[k] * input[n - k];
                }

                output[n] = sum;
            }

            return output;
        }
    }
}
