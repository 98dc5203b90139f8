/*
 * Computes principal components from data that arrives in several batches by keeping a running
 * column mean and sample covariance instead of the data itself. BeginBatch sizes and zeroes the
 * state, each ComputeNextBatch merges one batch of rows into the mean and covariance, and EndBatch
 * runs an eigen-decomposition of the merged covariance to fill Eigenvalues and ComponentMatrix.
 * Both Transform overloads then center new rows with the stored mean and project them onto the
 * components.
 */
using MathNet.Numerics.LinearAlgebra;
using Branelor.MathTools.MathNetHelpers;
using System;

namespace Branelor.MathTools.Analysis.PCA {
    public class IncrementalPCAFromCovarianceEVD : IIncrementalPCA, IPrincipalComponentAnalysis {
        /// <summary>
        /// Rows merged before the current batch; nTotalSamples also counts the current batch.
        /// </summary>
        private int nSamplesSeen;
        private int nTotalSamples;
        private Vector<double> mean;
        private Matrix<double> covariance;
        /// <summary>
        /// Reused buffer holding the centered batch's X^T X, overwritten on every batch.
        /// </summary>
        private Matrix<double> xtx;
        public Vector<double> Eigenvalues { get; set; }

        public Matrix<double> ComponentMatrix { get; set; }
        
        
        public void BeginBatch(int dataColumns) {
            this.xtx = Matrix<double>.Build.Dense(dataColumns, dataColumns);
            this.covariance = Matrix<double>.Build.Dense(dataColumns, dataColumns);
            this.mean = Vector<double>.Build.Dense(dataColumns);
            nTotalSamples = 0;
            nSamplesSeen = 0;
        }


        /// <summary>
        /// The covariance and scratch buffers are released here, so BeginBatch must be called again
        /// before any further ComputeNextBatch; the mean is kept for Transform.
        /// </summary>
        public void EndBatch() {
            // compute pca
            PrincipalComponentAnalysis pca = PrincipalComponentAnalysis.FromCovarianceMatrix(this.mean, this.covariance);
            this.covariance = null;
            this.xtx = null;
            pca.Compute();
            this.Eigenvalues = pca.Eigenvalues;
            this.ComponentMatrix = pca.ComponentMatrix;
        }

        public void ComputeNextBatch(Matrix<double> data) {

            if (data.ColumnCount != mean.Count)
                throw new ArgumentException("Number of columns in data must match dataColumns parameter in BeginBatch!");

            var numObservations = data.RowCount;

            nTotalSamples += numObservations;

            Vector<double> colMean = data.ColumnMeans();
            // Centering happens in place, so the caller's matrix is changed.
            data.CenterByColumnInPlace();

            data.TransposeThisAndMultiply(data, xtx); // cp = (data.T - colMean).dot(data - colMean)
            if (nSamplesSeen == 0)
                xtx.Divide(numObservations - 1, covariance);
            else {
                // The scaled difference's outer product adds nSeen*nNew/nTotal times the
                // mean-shift term; with 2 old and 2 new rows the factor is sqrt(2*2/4) = 1.
                Vector<double> meanCorrection = Math.Sqrt((double)nSamplesSeen * numObservations / nTotalSamples) * (colMean.Subtract(mean));
                // Undoing the old (n-1) division turns the covariance back into a scatter sum
                // before the new batch is added.
                covariance.Multiply(nSamplesSeen - 1, covariance);
                covariance.Add(xtx, covariance);
                covariance.Add(meanCorrection.OuterProduct(meanCorrection), covariance);
                covariance.Divide(nTotalSamples - 1, covariance); // s = s_c+ s_n + (n/(n + n_new)*mean_diff *mean_diff * n_new
            }
            // Count-weighted mean, e.g. old mean 0 over 2 rows and batch mean 2 over 2 rows gives
            // (0*2 + 2*2)/4 = 1.
            mean = (mean.Multiply(nSamplesSeen) + colMean.Multiply(numObservations)).Divide(nTotalSamples);
            nSamplesSeen = nTotalSamples;
        }

        /// <summary>
        /// A components value of -1 projects onto every column of ComponentMatrix.
        /// </summary>
        public void Transform(Matrix<double> matrix, enCenteringMethod centering, ref Matrix<double> output, int components = -1) {
            var centered = PrincipalComponentAnalysis.PerformCentering(matrix, centering, this.mean);

            // Check if output matrix has to be resized or can just be written in place
            if (components == -1) {
                // The existing output is written in place only when its shape matches; otherwise a
                // new matrix replaces it.
                if (output.RowCount != centered.RowCount || output.ColumnCount != ComponentMatrix.ColumnCount)
                    output = centered * ComponentMatrix;
                else
                    centered.Multiply(ComponentMatrix, output);
            } else {
                if (output.RowCount != centered.RowCount || output.ColumnCount != components)
                    output = centered * ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components);
                else
                    centered.Multiply(ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components), output);
            }
        }

        /// <summary>
        /// Unlike the ref overload, this one always allocates a new result matrix.
        /// </summary>
        public Matrix<double> Transform(Matrix<double> matrix, enCenteringMethod centering, int components = -1) {
            var centered = PrincipalComponentAnalysis.PerformCentering(matrix, centering, this.mean);

            if (components == -1) {
                return centered * ComponentMatrix;
            } else {
                return centered * ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components);
            }
        }
    }
}
