using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Branelor.MathTools.SignalProcessing
{
    /// <summary>
    /// Represent a digital filter of length 2*halfwidth+1 as performed in Mathlab::sgolayfilt using the default settings 
    /// </summary>
    public class SavitzkyGolayFilter
    {
        /// <summary>
        /// Order of the polynomial fit
        /// </summary>
        public int Order { get; }

        /// <summary>
        /// Complete length of the Savitzky-Golay filter. Needs to be odd.
        /// </summary>
        public int FrameLength { get; }

        /// <summary>        
        /// Matrix of coefficients to be used for filtering.
        /// </summary>
        private Matrix<double> coefficients;

        /// <summary>
        /// Create a Savitzky-Golay filter of a given order and frameLength. In the special case, when order = frameLength -1, return x. 
        /// </summary>
        /// <param name="order">Order of polynomial to be fitted to the data</param>
        /// <param name="frameLength">Complete filter length, needs to be odd.</param>
        public SavitzkyGolayFilter(int order, int frameLength)
        {
            if (frameLength%2 == 0)
            {
                throw new ArgumentException("frameLength must be odd!");
            }
            if (frameLength < 0)
            {
                throw new ArgumentException("frameLength must be positive!");
            }
            if (order < 0)
            {
                throw new ArgumentException("order must be non-negative!");
            }
            if (order >= frameLength)
            {
                throw new ArgumentException("order must be smaller than frameLength!");
            }
            Order = order;
            FrameLength = frameLength;
            CreateCoefficients();
        }

        /// <summary>
        /// Matrix of coefficients to perform linear filtering on a time series. The matrix places half the full coefficients to the top left and bottom right. 
        /// </summary>
       private void CreateCoefficients()
        {
            // A is the Vandermonde matrix of the window positions: column n holds x^n, so there
            // are Order+1 columns.
            var A = DenseMatrix.Create(FrameLength, Order + 1, 0);
            // Positions are centred on zero. For example, FrameLength 5 gives x = -2, -1, 0, 1, 2.
            var x = DenseVector.Create(FrameLength, (i) => - (FrameLength - 1) / 2.0 + i);
            for (var n = 0; n <= Order; n++)
            {
                A.SetColumn(n ,x.PointwisePower(n));
            }
            var qr = A.QR();
            coefficients = qr.Q.TransposeAndMultiply(qr.Q);
        }

        /// <summary>
        /// Returns the full matrix of coefficients.
        /// </summary>
        internal Matrix<double> GetCoefficients()
        {
            return coefficients;
        }

        /// <summary>
        /// Apply Savitzky-Golay filter to a time-series.
        /// </summary>
        /// <param name="input">Input vector</param>
        public Vector<double> Filter(Vector<double> input)
        {
            // Both edge blocks below take a full FrameLength slice from each end, so shorter input
            // cannot be handled.
            if (input.Count < FrameLength)
            {
                throw new ArgumentException("input must be at least as long as the FrameLength");
            }
                        
            //first FrameLength-1/2 values at the start. In contrast to Mathlabs implementation, the filter is folded repeatedly. 
            Matrix<double> firstCoefficients = coefficients.SubMatrix((FrameLength - 1) / 2 + 1, coefficients.RowCount - ((FrameLength - 1) / 2 + 1), 0, coefficients.ColumnCount);
            // The frame is reversed before the multiply and the product is reversed after it, so
            // the edge outputs come out in input order.
            DenseVector first = DenseVector.OfEnumerable(input.SubVector(0, FrameLength).Reverse());
            var resultFirst = firstCoefficients.Multiply(first).Reverse();

            // now main part where fir filter can be applied. 
            var sgolayFilter = new FirFilter(coefficients.Row((FrameLength - 1) / 2 ));
            // Row (FrameLength-1)/2 is the centre row. It is applied across the whole input, and
            // only its steady part is kept below.
            var resultSg = sgolayFilter.Process(input);

            // last part at the end.
            Matrix<double> lastCoefficients = coefficients.SubMatrix(0, (FrameLength - 1) / 2, 0, coefficients.ColumnCount);
            DenseVector last = DenseVector.OfEnumerable(input.SubVector(input.Count - FrameLength, FrameLength).Reverse());
            var resultLast = lastCoefficients.Multiply(last).Reverse();

            var result = DenseVector.Create(input.Count, 0);
            // Lengths add up to input.Count. For example, input 10 and FrameLength 5 give 2 + (10
            // - 4) + 2 = 10.
            result.SetValues(resultFirst.Concat(resultSg.Skip(FrameLength-1)).Concat(resultLast).ToArray());
            return result;
        }
    }
}
