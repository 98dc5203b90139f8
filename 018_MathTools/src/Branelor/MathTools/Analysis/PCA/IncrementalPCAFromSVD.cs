/*
 * Computes PCA over data delivered in batches by keeping a running mean and an SVD (U, S) of the
 * centered samples seen so far. Callers run BeginBatch to zero the mean, then ComputeNextBatch
 * once per batch, then EndBatch to turn singular values into eigenvalues and publish U as
 * ComponentMatrix, which Transform needs. Each later batch is merged by a full QR of the old
 * factors, the new rows and a mean-shift column, followed by an SVD of R.
 */
namespace Branelor.MathTools.Analysis.PCA
{

    using MathNet.Numerics.LinearAlgebra;
    using MathNet.Numerics.LinearAlgebra.Double;
    using MathNet.Numerics.LinearAlgebra.Factorization;
    using MathNet.Numerics.LinearAlgebra.Solvers;
    using MathNet.Numerics.Providers.LinearAlgebra;

    using MathTools.MathNetHelpers;

    using Double = System.Double;
    using Exception = System.Exception;
    using Math = System.Math;

    public class IncrementalPCAFromSVD : IIncrementalPCA, IPrincipalComponentAnalysis
    {
        #region Properties

        public Vector<double> Eigenvalues { get; set; }

        /// <summary>
        /// Gets or sets the component matrix.
        /// If the analysis was correctly computed, a valid square
        /// matrix with the same size as the covariance matrix will
        /// be returned. Each column constitutes one eigenvector.
        /// </summary>
        public Matrix<double> ComponentMatrix { get; set; }

        #endregion

        #region Public members

        public void BeginBatch(int dataColumns)
        {
            this.mean = DenseVector.Create(dataColumns, 0);
        }

        public void EndBatch()
        {
            // Singular values of centered data map to covariance eigenvalues as s²/(n−1), so s = 3
            // over 10 samples gives 1.
            Eigenvalues = this.S.Diagonal().PointwiseMultiply(this.S.Diagonal()).Divide(this.nTotalSamples - 1);

            ComponentMatrix = this.U;
        }

        public void ComputeNextBatch(Matrix<double> data)
        {
            int nFeatures = data.ColumnCount;
            int nSamples = data.RowCount;
            // The total is raised before the branch, so the mean-shift weight and the mean update
            // below both count this batch.
            this.nTotalSamples += nSamples;

            Vector<double> colBatchMean = data.ColumnMeans();
            data.CenterByColumnInPlace();

            // The first batch has no earlier factors, so the SVD is taken directly on the samples
            // laid out as columns, plus one zero column.
            if (this.nSamplesSeen == 0)
            {
                // handle necessary transposing to center by row mean    
                DenseMatrix combined = DenseMatrix.Create(nFeatures, nSamples + 1, 0);
                // new matrix of correct size                                   
                combined.SetSubMatrix(0, 0, data.Transpose());
                // use as if we had transposed the data

                SvdHelper.Compute(combined, out this.U, out Vector<double> sDiagonal);
                this.S = DenseMatrix.OfDiagonalVector(sDiagonal);
            }
            else
            {
                // Centering each batch on its own mean loses the gap between old and new means.
                // This column restores it with weight sqrt(seen·batch/total): 100 seen and 50 new
                // give sqrt(5000/150) ≈ 5.77.
                Vector<double> adjustment = Math.Sqrt((double)this.nSamplesSeen * nSamples / this.nTotalSamples) * (colBatchMean.Subtract(this.mean));
                // The columns hold, in order, U·S for the earlier data, the centered batch
                // transposed, and the mean-shift column.
                DenseMatrix combined = DenseMatrix.Create(nFeatures, nFeatures + nSamples + 1, 0);
                combined.SetSubMatrix(0, 0, this.U.Multiply(this.S));
                combined.SetSubMatrix(0, nFeatures, data.Transpose());
                combined.SetColumn(nFeatures + nSamples, adjustment);

                this.DoQR(combined,
                    QRMethod.Full,
                    out Matrix<double> qMatrix,
                    out Matrix<double> rMatrix);

                SvdHelper.Compute(rMatrix, out Matrix<double> sdU, out Vector<double> sDiagonal);
                this.S = DenseMatrix.OfDiagonalVector(sDiagonal);

                // Since R = sdU·S·Vᵀ, combined = Q·R = (Q·sdU)·S·Vᵀ, so Q·sdU is the updated left
                // basis.
                this.U = qMatrix.Multiply(sdU);
            }

            // Weighted running mean: a mean of 2 over 100 samples and a batch mean of 5 over 50
            // give (200 + 250) / 150 = 3.
            this.mean = (this.mean.Multiply(this.nSamplesSeen) + colBatchMean.Multiply(nSamples)).Divide(this.nTotalSamples);
            this.nSamplesSeen = this.nTotalSamples;
        }

        private void DoQR(Matrix<double> matrix, QRMethod method, out Matrix<double> q, out Matrix<double> r)
        {
            // tau receives one Householder scalar per reflection, min(rows, columns) of them.
            int rank = Math.Min(matrix.RowCount, matrix.ColumnCount);
            double[] tau = new double[rank];

            // QR
            if (method == QRMethod.Full)
            {
                // R
                r = matrix.Clone();

                // Q
                q = new DenseMatrix(matrix.RowCount);

                // Compute
                var provider = LinearAlgebraControl.Provider;
                // The provider overwrites r's storage with R and fills q with the square Q.
                provider.QRFactor(((DenseMatrix)r).Values, matrix.RowCount, matrix.ColumnCount, ((DenseMatrix)q).Values, tau);
            }

            // Economy sized QR
            else
            {
                // Q
                q = matrix.Clone();

                // Full version of R
                r = new DenseMatrix(matrix.ColumnCount);

                // Compute
                var provider = LinearAlgebraControl.Provider;
                provider.ThinQRFactor(((DenseMatrix)q).Values, matrix.RowCount, matrix.ColumnCount, ((DenseMatrix)r).Values, tau);
            }
        }

        public Matrix<double> Transform(Matrix<double> matrix, enCenteringMethod centering, int components = -1)
        {
            // Centering uses the running mean, so PCAMean subtracts the mean over every batch
            // seen.
            Matrix<double> centered = PrincipalComponentAnalysis.PerformCentering(matrix, centering, this.mean);

            // -1 means keep all
            if (components == -1)
            {
                return centered.Multiply(this.ComponentMatrix);
            }

            return centered.Multiply(this.ComponentMatrix.SubMatrix(0, this.ComponentMatrix.RowCount, 0, components));
        }

        public void Transform(
            Matrix<double> matrix,
            enCenteringMethod centering,
            ref Matrix<double> output,
            int components = -1)
        {
            Matrix<double> centered = PrincipalComponentAnalysis.PerformCentering(matrix, centering, this.mean);

            // -1 means keep all
            if (components == -1)
            {
                // output must not be null, because its size is read first. It is reused when its
                // shape fits and replaced otherwise, so callers must take back the ref value.
                if (output.RowCount != centered.RowCount || output.ColumnCount != this.ComponentMatrix.ColumnCount)
                {
                    output = centered.Multiply(this.ComponentMatrix);
                }
                else
                {
                    centered.Multiply(this.ComponentMatrix, output);
                }
            }
            else if (output.RowCount != centered.RowCount
                || output.ColumnCount != components)
            {
                output = centered.Multiply(this.ComponentMatrix.SubMatrix(0, this.ComponentMatrix.RowCount, 0, components));
            }
            else
            {
                centered.Multiply(this.ComponentMatrix.SubMatrix(0, this.ComponentMatrix.RowCount, 0, components), output);
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Zero until the first batch is merged; after each batch it equals nTotalSamples.
        /// </summary>
        private int nSamplesSeen;
        private int nTotalSamples;
        /// <summary>
        /// Diagonal matrix of the current singular values; U holds the matching left singular
        /// vectors, one per column.
        /// </summary>
        private Matrix<double> S;
        private Matrix<double> U;
        /// <summary>
        /// Mean over samples, for each column
        /// </summary>
        private Vector<double> mean;

        #endregion
    }
}
