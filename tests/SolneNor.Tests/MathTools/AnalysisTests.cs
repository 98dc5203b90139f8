/*
 * Checks the PCA, incremental PCA, FastICA and SVD feature-space classes against small data sets
 * whose results are worked out by hand. One four-point set serves both PCA tests. The ICA tests
 * mix a square wave and a sawtooth and judge the separated components by their correlation with
 * each source. Eigenvector signs and component order are not fixed, so the asserts compare
 * absolute values or first find which component holds which source.
 */
using System;
using System.Linq;
using System.Threading;
using Branelor.MathTools.Analysis.ICA;
using Branelor.MathTools.Analysis.PCA;
using Branelor.MathTools.FeatureSpace;
using Branelor.MathTools.MathNetHelpers;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace SolneNor.Tests.MathTools
{
    public class AnalysisTests
    {
        // Centered, the points are (3,3), (-3,-3), (1,-1), (-1,1) around the mean (10,20): covariance (n-1)
        // [[20/3, 16/3], [16/3, 20/3]], eigenvalues 12 and 4/3 along (1,1)/sqrt2 and (1,-1)/sqrt2.
        private static Matrix<double> Points()
        {
            return Matrix<double>.Build.DenseOfArray(new double[,] { { 13, 23 }, { 11, 19 }, { 7, 17 }, { 9, 21 } });
        }

        [Fact]
        public void PcaFindsTheAxesAndRevertsTheProjection()
        {
            var data = Points();
            // The PCA is built from the column means and the column covariance matrix of the
            // points, not from the raw rows.
            var pca = PrincipalComponentAnalysis.FromCovarianceMatrix(data.ColumnMeans(), data.CovarianceMatrixAlongColumn());
            pca.Compute();

            Assert.Equal(12, pca.Eigenvalues[0], 9);
            Assert.Equal(4.0 / 3, pca.Eigenvalues[1], 9);
            // The first eigenvalue's share of the total: 12 / (12 + 4/3) = 12 / (40/3) = 0.9.
            Assert.Equal(0.9, pca.ComponentProportions[0], 9);
            Assert.Equal(1 / Math.Sqrt(2), Math.Abs(pca.ComponentMatrix[0, 0]), 9);
            // Equal entries put the first axis along (1,1), whichever its sign.
            Assert.Equal(pca.ComponentMatrix[0, 0], pca.ComponentMatrix[1, 0], 9);

            var scores = pca.Transform(data, enCenteringMethod.PCAMean);
            // The first point, centred to (3,3), projects onto (1,1)/sqrt2 as 6/sqrt2 = 3·sqrt2,
            // and onto (1,-1)/sqrt2 as 0.
            Assert.Equal(3 * Math.Sqrt(2), Math.Abs(scores[0, 0]), 9);
            Assert.Equal(0, scores[0, 1], 9);
            // The second point, centred to (1,-1), gives 2/sqrt2 = sqrt2 on the second axis.
            Assert.Equal(Math.Sqrt(2), Math.Abs(scores[1, 1]), 9);

            var all = pca.Revert(scores);
            // Reverting scores on all axes adds the mean back and rebuilds the data exactly.
            Assert.True(all.Subtract(data).FrobeniusNorm() < 1e-9);

            // keeping only the first axis, (11,19) = mean + (1,-1) falls back onto the mean
            var first = pca.Revert(pca.Transform(data, enCenteringMethod.PCAMean, 1), 1);
            Assert.Equal(10, first[1, 0], 9);
            Assert.Equal(20, first[1, 1], 9);
        }

        [Fact]
        public void IncrementalPcaOverTwoBatchesMatchesTheWholeSet()
        {
            var data = Points();
            var ipca = new IncrementalPCAFromSVD();
            ipca.BeginBatch(2);
            // batch means (12,21) and (8,19) differ, so the mean correction is needed
            ipca.ComputeNextBatch(data.SubMatrix(0, 2, 0, 2));
            ipca.ComputeNextBatch(data.SubMatrix(2, 2, 0, 2));
            ipca.EndBatch();

            // The two batches together give the same eigenvalues as the PCA over the whole set.
            Assert.Equal(12, ipca.Eigenvalues[0], 9);
            Assert.Equal(4.0 / 3, ipca.Eigenvalues[1], 9);

            var scores = ipca.Transform(Points(), enCenteringMethod.PCAMean);
            Assert.Equal(3 * Math.Sqrt(2), Math.Abs(scores[0, 0]), 9);
            Assert.Equal(0, scores[0, 1], 9);
            // The third point (7,17), centred to (-3,-3), lies opposite the first on the first
            // axis.
            Assert.Equal(-scores[0, 0], scores[2, 0], 9);
        }

        [Fact]
        public void FastIcaSeparatesTwoMixedSources()
        {
            int n = 1000;
            var square = Enumerable.Range(0, n).Select(i => Math.Sign(Math.Sin(i * 0.05)) * 1.0).ToArray();
            var saw = Enumerable.Range(0, n).Select(i => (i % 37) / 18.0 - 1).ToArray();
            // Column 0 is square + 0.6·saw and column 1 is 0.4·square + saw.
            var data = Matrix<double>.Build.Dense(n, 2, (i, j) => j == 0 ? square[i] + 0.6 * saw[i] : 0.4 * square[i] + saw[i]);
            var initial = Matrix<double>.Build.DenseOfArray(new double[,] { { 1, 0.3 }, { -0.2, 1 } });

            var ica = new FastICA();
            // With -1 the result has as many components as the data has columns, two here; the
            // given matrix is the starting guess.
            var result = ica.Process(data, CancellationToken.None, -1, initial);

            Assert.True(ica.HasConverged);
            Assert.Equal(2, result.ComponentCount);
            // Absolute values are used because a separated source may come out with either sign.
            double[] r0 = result.SourceSignal.Select(s => Math.Abs(Correlation(s.ToArray(), square))).ToArray();
            double[] r1 = result.SourceSignal.Select(s => Math.Abs(Correlation(s.ToArray(), saw))).ToArray();
            // each source comes out in one component (|r| near 1) and hardly in the other
            int squareIn = r0[0] > r0[1] ? 0 : 1;
            Assert.True(r0[squareIn] > 0.99, $"square {r0[0]} {r0[1]}");
            Assert.True(r1[1 - squareIn] > 0.99, $"saw {r1[0]} {r1[1]}");
            Assert.True(r0[1 - squareIn] < 0.1 && r1[squareIn] < 0.1);
        }

        [Fact]
        public void FastIcaGivesFewerComponentsThanColumns()
        {
            int n = 1000;
            var square = Enumerable.Range(0, n).Select(i => Math.Sign(Math.Sin(i * 0.05)) * 1.0).ToArray();
            var saw = Enumerable.Range(0, n).Select(i => (i % 37) / 18.0 - 1).ToArray();
            var data = Matrix<double>.Build.Dense(n, 2, (i, j) => j == 0 ? square[i] + 0.6 * saw[i] : 0.4 * square[i] + saw[i]);

            // one component of two columns: it is one of the sources
            var result = new FastICA().Process(data, CancellationToken.None, 1, Matrix<double>.Build.DenseOfArray(new double[,] { { 1, 0.3 } }));

            Assert.Equal(1, result.ComponentCount);
            var s = result.SourceSignal[0].ToArray();
            Assert.True(Math.Max(Math.Abs(Correlation(s, square)), Math.Abs(Correlation(s, saw))) > 0.99);
        }

        [Fact]
        public void SvdFeatureSpaceProjectsSamplesOfAllBatches()
        {
            // two batches of row samples; stacked, X^T X = [[7,3],[3,7]]: singular values sqrt10 and 2,
            // right singular vectors (1,1)/sqrt2 and (1,-1)/sqrt2
            var space = new SvdFeatureSpace();
            space.AddDataMatrix(Matrix<double>.Build.DenseOfArray(new double[,] { { 1, 1 }, { 2, 2 } }));
            space.AddDataMatrix(Matrix<double>.Build.DenseOfArray(new double[,] { { 1, -1 }, { -1, 1 } }));
            space.CalcFeatureSpace();

            Assert.Equal(Math.Sqrt(10), space.S[0], 9);
            Assert.Equal(2, space.S[1], 9);

            // The subspace has one row per sample of both batches: projecting (1,1), (2,2),
            // (1,-1), (-1,1) onto (1,1)/sqrt2 gives sqrt2, 2·sqrt2, 0, 0.
            var sub = space.GetMostDiscriminantSubspace(1);
            Assert.Equal(4, sub.RowCount);
            Assert.Equal(1, sub.ColumnCount);
            double[] expected = { Math.Sqrt(2), 2 * Math.Sqrt(2), 0, 0 };
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(expected[i], Math.Abs(sub[i, 0]), 9);
            }

            // A new sample (3,1) projects onto (1,1)/sqrt2 as 4/sqrt2 = 2·sqrt2.
            var projection = space.GetMostDiscriminantSubspaceProjection(Vector<double>.Build.DenseOfArray(new double[] { 3, 1 }), 1);
            Assert.Equal(2 * Math.Sqrt(2), Math.Abs(projection[0]), 9);
        }

        /// <summary>
        /// Pearson correlation of two series; b must have at least as many items as a, and a
        /// constant series makes both sums zero and gives NaN.
        /// </summary>
        private static double Correlation(double[] a, double[] b)
        {
            double ma = a.Average();
            double mb = b.Average();
            double ab = 0, aa = 0, bb = 0;
            for (int i = 0; i < a.Length; i++)
            {
                ab += (a[i] - ma) * (b[i] - mb);
                aa += (a[i] - ma) * (a[i] - ma);
                bb += (b[i] - mb) * (b[i] - mb);
            }

            return ab / Math.Sqrt(aa * bb);
        }
    }
}
