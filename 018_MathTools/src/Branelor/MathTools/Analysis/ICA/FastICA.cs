namespace Branelor.MathTools.Analysis.ICA
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using MathNet.Numerics.LinearAlgebra;
    using MathNet.Numerics.LinearAlgebra.Double;

    using MathTools.MathNetHelpers;

    using Double = System.Double;

    /// <summary>
    /// FastICA with symmetric decorrelation on row-major samples, using g(u) = u³ and g'(u) = 3u².
    /// HasConverged and NumIterations belong to the instance, so concurrent runs on one instance
    /// overwrite each other's.
    /// </summary>
    public class FastICA : IIcaAlgorithm 
    {
        #region Properties and fields
        protected bool hasConverged;
        protected int numIterations;

        public bool HasConverged => this.hasConverged;

        public int NumIterations => this.numIterations;

        private int maxIterations = 1000;

        public int MaxIterations
        {
            set => this.maxIterations = value;
            get => this.maxIterations;
        }

        private double tolerance = 1e-4;

        public double Tolerance
        {
            set => this.tolerance = value;
            get => this.tolerance;
        }
        #endregion
        
        /// <summary>
        /// Components -1 means one per data column. Initial must be components × data columns.
        /// Cancellation throws TaskCanceledException and returns no partial result.
        /// </summary>
        public ICAResult Process(
            Matrix<double> data, 
            CancellationToken token,
            int components = -1,
            Matrix<double> initial = null)
        {
            if (token.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            ICAResult result = new ICAResult();

            Matrix<double> whiteningMatrix;

            // Iteration runs on the whitened data. The whitening matrix maps the result back to
            // the original columns afterwards.
            var whitened = data.WhiteningAlongColumn(out whiteningMatrix, true);

            if (components == -1)
            {
                components = data.ColumnCount;
            }

            if (initial == null)
            {
                // A random start makes results differ between runs unless initial is given.
                initial = Matrix<double>.Build.Random(components, data.ColumnCount);
            }

            var ica = this.ComputeSymmetric(whitened, token, components, initial);
            // -> project whiteningMatrix into the separating matrix
            ica = whiteningMatrix.TransposeAndMultiply(ica);

            result.DemixingMatrix = ica;
            // The pseudoinverse also covers a non-square demixing matrix, when components are
            // fewer than columns.
            var az = result.DemixingMatrix.PseudoInverse();

            result.MixingMatrix = az;
            
            if (token.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            result.SourceSignal = new List<Vector<double>>();
            for (int i = 0; i < result.DemixingMatrix.ColumnCount; i++)
            {
                // Each source is the raw data times a demixing column, giving one value per sample
                // row.
                result.SourceSignal.Add(data.Multiply(result.DemixingMatrix.Column(i)));
            }
            
            return result;
        }

        private Matrix<double> ComputeSymmetric(Matrix<double> data, CancellationToken token,
            int components, Matrix<double> initial)
        {
            if (token.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            // this is the number of samples of our data,
            // therefore the number of independent components
            int nSamples = data.RowCount;
            int nFeatures = data.ColumnCount;

            Matrix<double> Wnew = initial;
            Matrix<double> W = initial;
            Matrix<double> K = Matrix<double>.Build.Dense(components, components);

            var isFinished = false;
            this.hasConverged = false;
            this.numIterations = 0;

            // wx_i and gwx_i, respectively, of the original algorithm, stated in one line each
            var WX = Matrix<double>.Build.Dense(nSamples, components);
            var GWX = Matrix<double>.Build.Dense(nSamples, components);
            // Holds X^T g(WX): nFeatures × components.
            var mGWX = DenseMatrix.Create(nFeatures, components, 0);

            var EDGWX = DenseVector.Create(components, 0);

            do
            {
                // break if asked to cancel
                if (token.IsCancellationRequested)
                {
                    throw new TaskCanceledException();
                }

                // After projecting the data and obtaining Wnew, proceed as follows
                MakeOrthogonalProjectionBasis(components, Wnew, ref K);
                // K = V diag(1/S) V^T, applied to Wnew. With S and V the singular values and left
                // singular vectors of Wnew, this makes its rows orthonormal. Zero singular values
                // are skipped to avoid division by zero.
                Wnew = K * Wnew;

                // With unit-length rows, each diagonal entry is the cosine between an old and a
                // new row, and the absolute value treats a sign flip as unchanged. With tolerance
                // 1e-4 and smallest cosine 0.99995, 1 - 0.99995 = 5e-5 ends the loop.
                var minDiff = GetAbsoluteMin(W, Wnew);

                // if iteration count is high enough
                if (this.numIterations > 0)
                {
                    if ((1 - minDiff) < this.tolerance || this.numIterations >= this.maxIterations)
                    {
                        // Reaching maxIterations ends the loop with the latest Wnew but reports no
                        // convergence, even if the tolerance was met on that same pass.
                        this.hasConverged = this.numIterations < this.maxIterations;
                        isFinished = true;
                        // In a do-while, continue jumps to the loop condition, which now ends the
                        // loop. The orthogonalized Wnew is returned.
                        continue;
                    }
                }

                W = Wnew;
                this.numIterations++;

                // start the iteration step of the fastICA algorithm
                // w_i <-     E{x g(w_i^T x)} - E{ g'(w_i^t x) } w_i
                // where E{x} is the expected value of the whitened input data x

                // let wx = W * X   =>  X is sample-major in Branelor.MathTools
                data.TransposeAndMultiply(W, WX);

                // evaluate the kurtosis contrast function C
                EvaluateKurtosisContrast(WX, GWX, EDGWX);

                // X^T · g(WX) sums x·g(w_i^T x) over all samples. WX was computed as data × W^T,
                // nSamples × components.
                data.TransposeThisAndMultiply(GWX, mGWX);
                
                // for which now
                // g   := 4x^3, using the choice for C as mentioned above
                // g'  := 12x^2 but here E{x} is taken "instead" of the power itself

                Wnew = DenseMatrix.Create(components, nFeatures, 0);

                // Dividing by the sample count turns the sums into E{x g(w_i^T x)}.
                mGWX.Divide(nSamples, mGWX);

                for (int i = 0; i < components; i++)
                {
                    // Requires W to have nFeatures columns, so initial must match the data's
                    // column count.
                    Wnew.SetRow(i, mGWX.Column(i) - W.Row(i).Multiply(EDGWX[i]));
                }

            } while (!isFinished);
            
            return Wnew;
        }

        private static void MakeOrthogonalProjectionBasis(int components, Matrix<double> W, ref Matrix<double> K)
        {
            Vector<double> S;
            Matrix<double> V;
            SvdHelper.Compute(W, out V, out S);

            // compute the orthogonal projection basis, ignoring all zero-valued
            // singular values
            for (var i = 0; i < components; ++i)
            {
                for (var j = 0; j < components; ++j)
                {
                    double cell = 0.0;
                    for (var k = 0; k < S.Count; ++k)
                        if (S[k] != 0)
                            cell += V[i, k] * V[j, k] / S[k];
                    K[i, j] = cell;
                }
            }
        }

        /// <summary>
        /// The order matters: the means of WX² are taken before GWX is overwritten with WX³.
        /// </summary>
        private static void EvaluateKurtosisContrast(Matrix<double> WX, Matrix<double> GWX, Vector<double> EDGWX)
        {
            // g := x^4 , or more precisely g = (x^2)^2 because it is faster to compute
            WX.PointwiseMultiply(WX, GWX);

            // E{ g'(x) }
            GWX.ColumnMeans().Multiply(3.0, EDGWX);

            // g(x) := x^4 again
            GWX.PointwiseMultiply(WX, GWX);
        }

        /// <summary>
        /// Convenience function that returns the closest value to 1
        /// that is computed from the inner product of W0 and W.
        /// If W0 and W are closest to identity, this value is most
        /// likely close to, but smaller than, 1.
        /// </summary>
        /// <param name="W0">The demixing matrix from the previous iteration step</param>
        /// <param name="W">The new candidate for the demixing matrix</param>
        private static double GetAbsoluteMin(Matrix<double> W0, Matrix<double> W)
        {
            // Both matrices must have the same shape. The result is the smallest absolute diagonal
            // entry of W·W0^T.
            return (W * W0.Transpose()).Diagonal().AbsoluteMinimum();
        }
    }

    /// <summary>
    /// The same iteration over a TallMatrix, a vertical stack of row blocks.
    /// </summary>
    public class FastICATallMatrix : FastICA
    {
        public ICAResult Process(
            TallMatrix data,
            CancellationToken token,
            int components = -1,
            Matrix<double> initial = null,
            bool batched = false)
        {
            if (token.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            ICAResult result = new ICAResult();

            Matrix<double> whiteningMatrix;

            TallMatrix whitened = data.WhiteningAlongColumn(out whiteningMatrix, true);

            if (components == -1)
            {
                components = data.ColumnCount;
            }

            if (initial == null)
            {
                initial = Matrix<double>.Build.Random(components, data.ColumnCount);
            }

            // Batched mode handles one block at a time with block-sized buffers. The other mode
            // allocates WX and GWX over all rows.
            var ica = batched ? this.ComputeSymmetricBatched(whitened, token, components, initial) : this.ComputeSymmetric(whitened, token, components, initial);
            // -> project whiteningMatrix into the separating matrix
            ica = whiteningMatrix.TransposeAndMultiply(ica);

            result.DemixingMatrix = ica;
            var az = result.DemixingMatrix.PseudoInverse();

            result.MixingMatrix = az;

            if (token.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            result.SourceSignal = new List<Vector<double>>();
            for (int i = 0; i < result.DemixingMatrix.ColumnCount; i++)
            {
                result.SourceSignal.Add(data.Multiply(result.DemixingMatrix.Column(i)));
            }

            return result;
        }

        /// <summary>
        /// Zero-filled blocks with the same row counts as data, so block-wise operations line up.
        /// </summary>
        private TallMatrix BuildSameAs(TallMatrix data, int columnCount)
        {
            TallMatrix similar = new TallMatrix();

            foreach (var m in data.GetMatrices())
            {
                similar.Append(DenseMatrix.Create(m.RowCount, columnCount, 0));
            }

            return similar;
        }

        private Matrix<double> ComputeSymmetric(TallMatrix data, CancellationToken token,
            int components, Matrix<double> initial)
        {
            if (token.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            // this is the number of samples of our data,
            // therefore the number of independent components
            int nSamples = data.RowCount;
            int nFeatures = data.ColumnCount;
            
            Matrix<double> Wnew = initial;
            Matrix<double> W = initial;
            Matrix<double> K = Matrix<double>.Build.Dense(components, components);

            var isFinished = false;
            this.hasConverged = false;
            this.numIterations = 0;

            // wx_i and gwx_i, respectively, of the original algorithm, stated in one line each
            var WX = this.BuildSameAs(data, components);
            var GWX = this.BuildSameAs(data, components);
            var mGWX = DenseMatrix.Create(nFeatures, components, 0);

            var EDGWX = DenseVector.Create(components, 0);

            do
            {
                // break if asked to cancel
                if (token.IsCancellationRequested)
                {
                    throw new TaskCanceledException();
                }

                // After projecting the data and obtaining Wnew, proceed as follows
                MakeOrthogonalProjectionBasis(components, Wnew, ref K);
                Wnew = K * Wnew;
                
                var minDiff = GetAbsoluteMin(W, Wnew);

                // if iteration count is high enough
                if (this.numIterations > 0)
                {
                    if ((1 - minDiff) < this.Tolerance || this.numIterations >= this.MaxIterations)
                    {
                        this.hasConverged = this.numIterations < this.MaxIterations;
                        isFinished = true;
                        continue;
                    }
                }

                W = Wnew;
                this.numIterations++;

                // start the iteration step of the fastICA algorithm
                // w_i <-     E{x g(w_i^T x)} - E{ g'(w_i^t x) } w_i
                // where E{x} is the expected value of the whitened input data x

                // let wx = W * X   =>  X is sample-major in Branelor.MathTools
                data.TransposeAndMultiply(W, WX);

                // evaluate the kurtosis contrast function C
                EvaluateKurtosisContrast(WX, GWX, EDGWX);

                data.TransposeThisAndMultiply(GWX, mGWX);
                
                Wnew = DenseMatrix.Create(components, nFeatures, 0); 

                mGWX.Divide(nSamples, mGWX);

                for (int i = 0; i < components; i++)
                {
                    Wnew.SetRow(i, mGWX.Column(i) - W.Row(i).Multiply(EDGWX[i]));
                }

            } while (!isFinished);

            return Wnew;
        }

        private Matrix<double> ComputeSymmetricBatched(TallMatrix data, CancellationToken token,
          int components, Matrix<double> initial)
        {
            if (token.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            // this is the number of samples of our data,
            // therefore the number of independent components
            int nSamples = data.RowCount;
            int nFeatures = data.ColumnCount;

            Matrix<double> Wnew = initial;
            Matrix<double> W = initial;
            Matrix<double> K = Matrix<double>.Build.Dense(components, components);

            var isFinished = false;
            this.hasConverged = false;
            this.numIterations = 0;

            var mGWX = DenseMatrix.Create(nFeatures, components, 0);

            var EDGWX = DenseVector.Create(components, 0);

            // wx_i and gwx_i, respectively, of the original algorithm, per batch
            Matrix<double> wx = null;
            Matrix<double> gwx = null;

            do
            {
                // break if asked to cancel
                if (token.IsCancellationRequested)
                {
                    throw new TaskCanceledException();
                }

                // After projecting the data and obtaining Wnew, proceed as follows
                MakeOrthogonalProjectionBasis(components, Wnew, ref K);
                Wnew = K * Wnew;

                var minDiff = GetAbsoluteMin(W, Wnew);

                // if iteration count is high enough
                if (this.numIterations > 0)
                {
                    if ((1 - minDiff) < this.Tolerance || this.numIterations >= this.MaxIterations)
                    {
                        this.hasConverged = this.numIterations < this.MaxIterations;
                        isFinished = true;
                        continue;
                    }
                }

                W = Wnew;
                this.numIterations++;

                // start the iteration step of the fastICA algorithm
                // w_i <-     E{x g(w_i^T x)} - E{ g'(w_i^t x) } w_i
                // where E{x} is the expected value of the whitened input data x

                // let wx = W * X   =>  X is sample-major in Branelor.MathTools
                mGWX.Clear();
                // Both accumulators are summed over the blocks and must start from zero each
                // iteration.
                EDGWX.Clear();
                foreach (Matrix<double> matrix in data.GetMatrices())
                {
                    // Reallocates only when a block's row count differs, so blocks of equal size
                    // share one buffer.
                    CheckMatrixSize(matrix, components, ref wx);

                    matrix.TransposeAndMultiply(W, wx);

                    // evaluate the kurtosis contrast function C
                    CheckMatrixSize(matrix, components, ref gwx);
                    // Sums, not means, are added here: blocks of 100 and 50 rows are summed and
                    // later divided by 150, which gives the mean over all rows.
                    EDGWX.Add(EvaluateKurtosisContrastBatched(wx, gwx), EDGWX);

                    // Summing X_b^T · g(W X_b) over the blocks equals X^T · g(WX) for the whole
                    // stack.
                    mGWX.Add(matrix.TransposeThisAndMultiply(gwx), mGWX);
                }

                // for which now
                // g   := 4x^3, using the choice for C as mentioned above
                // g'  := 12x^2 but here E{x} is taken "instead" of the power itself

                Wnew = DenseMatrix.Create(components, nFeatures, 0);

                // data.RowCount equals nSamples, so both divisions give means over all rows.
                EDGWX.Divide(data.RowCount, EDGWX);
                mGWX.Divide(nSamples, mGWX);

                for (int i = 0; i < components; i++)
                {
                    Wnew.SetRow(i, mGWX.Column(i) - W.Row(i).Multiply(EDGWX[i]));
                }

            } while (!isFinished);

            return Wnew;
        }

        private static void CheckMatrixSize(Matrix<double> input, int columnCount, ref Matrix<double> output)
        {
            if (output == null
                || columnCount != output.ColumnCount
                || input.RowCount != output.RowCount)
            {
                // Keeps the input block's storage kind.
                output = Matrix<double>.Build.SameAs(input, input.RowCount, columnCount);
            }
        }

        private static void MakeOrthogonalProjectionBasis(int components, Matrix<double> W, ref Matrix<double> K)
        {
            Vector<double> S;
            Matrix<double> V;
            SvdHelper.Compute(W, out V, out S);

            // compute the orthogonal projection basis, ignoring all zero-valued
            // singular values
            for (var i = 0; i < components; ++i)
            {
                for (var j = 0; j < components; ++j)
                {
                    double cell = 0.0;
                    for (var k = 0; k < S.Count; ++k)
                        if (S[k] != 0)
                            cell += V[i, k] * V[j, k] / S[k];
                    K[i, j] = cell;
                }
            }
        }

        private static void EvaluateKurtosisContrast(TallMatrix WX, TallMatrix GWX, Vector<double> EDGWX)
        {
            // g := x^4 , or more precisely g = (x^2)^2 because it is faster to compute
            WX.PointwiseMultiply(WX, GWX);

            // E{ g'(x) }
            GWX.ColumnMeans().Multiply(3.0, EDGWX);

            // g(x) := x^4 again
            GWX.PointwiseMultiply(WX, GWX);
        }

        /// <summary>
        /// Returns 3 × the column sums of WX² and leaves WX³ in GWX for the caller.
        /// </summary>
        private static Vector<double> EvaluateKurtosisContrastBatched(Matrix<double> WX, Matrix<double> GWX)
        {
            // g := x^4 , or more precisely g = (x^2)^2 because it is faster to compute
            WX.PointwiseMultiply(WX, GWX);

            // E{ g'(x) }
            var edgwx = GWX.ColumnSums().Multiply(3.0);

            // g(x) := x^4 again
            GWX.PointwiseMultiply(WX, GWX);

            return edgwx;
        }

        /// <summary>
        /// Convenience function that returns the closest value to 1
        /// that is computed from the inner product of W0 and W.
        /// If W0 and W are closest to identity, this value is most
        /// likely close to, but smaller than, 1.
        /// </summary>
        /// <param name="W0">The demixing matrix from the previous iteration step</param>
        /// <param name="W">The new candidate for the demixing matrix</param>
        private static double GetAbsoluteMin(Matrix<double> W0, Matrix<double> W)
        {
            return (W * W0.Transpose()).Diagonal().AbsoluteMinimum();
        }
    }
}
