/*
 * Checks clustering routines on small hand-built data whose answers are known: k-means on three
 * 2-D groups and on repeated 1-D values, a search for the best cluster count, the CH index on
 * hand-worked sums, an exponential-plus-normal mixture that splits noise from spikes, and the
 * components of an adjacency matrix. Two shared helpers support the k-means tests. One builds
 * fifteen points in five-row blocks, one block per centre. The other checks each block against the
 * labels it gets. Deterministic inputs and fixed seeding options let the tests assert exact labels
 * and centroids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.MathTools.Clustering;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace SolneNor.Tests.MathTools
{
    public class ClusteringTests
    {
        // three tight groups of five 2-D points around (0,0), (10,0) and (0,10): each group is
        // centre + (0,0), (+-d,0), (0,+-d), so the group means are the centres
        private static readonly double[][] Centres = { new double[] { 0, 0 }, new double[] { 10, 0 }, new double[] { 0, 10 } };

        /// <summary>
        /// Row order follows Centres and then the offsets, so rows 5g to 5g+4 form group g. For
        /// example, with d = 0.5, row 6 is (10.5, 0).
        /// </summary>
        private static Matrix<double> Samples(double d)
        {
            double[][] offsets = { new double[] { 0, 0 }, new double[] { d, 0 }, new double[] { -d, 0 }, new double[] { 0, d }, new double[] { 0, -d } };
            var rows = Centres.SelectMany(c => offsets.Select(o => new[] { c[0] + o[0], c[1] + o[1] })).ToArray();
            return Matrix<double>.Build.DenseOfRowArrays(rows);
        }

        /// <summary>
        /// Cluster numbers are arbitrary, so each block is compared with its own first label rather
        /// than a fixed number. The three block labels must then all differ.
        /// </summary>
        private static void AssertGroups(IList<int> assignment)
        {
            for (int g = 0; g < 3; g++)
            {
                Assert.All(Enumerable.Range(5 * g, 5), i => Assert.Equal(assignment[5 * g], assignment[i]));
            }

            Assert.Equal(3, new[] { assignment[0], assignment[5], assignment[10] }.Distinct().Count());
        }

        [Fact]
        public void KMeansFindsTheGroupsAndTheirMeans()
        {
            // The exact labels and centroids asserted below depend on the seeding option chosen
            // here.
            var kmeans = new KMeans(3) { Seeding = ClusterCollection.enSeeding.KMeansPlusPlusFixed };

            // observations are columns
            var assignment = kmeans.PerformClustering(Samples(0.5).Transpose());

            AssertGroups(assignment);
            for (int g = 0; g < 3; g++)
            {
                // The cluster is looked up through the label of the group's first point, because
                // cluster numbering need not follow group order.
                var centroid = kmeans.Clusters[assignment[5 * g]].Centroid;
                // The offsets are symmetric, so each group mean equals its centre to nine
                // decimals.
                Assert.Equal(Centres[g][0], centroid[0], 9);
                Assert.Equal(Centres[g][1], centroid[1], 9);
            }

            // covariance of a group (n-1): x and y each hold 0, d, -d, 0, 0 -> 2 d^2 / 4
            Assert.Equal(0.125, kmeans.Clusters[assignment[0]].CovarianceMatrix[0, 0], 9);
        }

        [Fact]
        public void KMeansOfFewerDistinctValuesThanClusters()
        {
            // 1-D values 0 and 5 in three clusters: two centroids are seeded on the same value, one cluster stays empty
            var kmeans = new KMeans(3) { Seeding = ClusterCollection.enSeeding.KMeansPlusPlusFixed };

            // With only two distinct values, the third cluster stays empty. The test checks only
            // that the two value runs are kept apart.
            var assignment = kmeans.PerformClustering(new List<double> { 0, 0, 0, 5, 5, 5 });

            Assert.All(assignment.Take(3), a => Assert.Equal(assignment[0], a));
            Assert.All(assignment.Skip(3), a => Assert.Equal(assignment[3], a));
            Assert.NotEqual(assignment[0], assignment[3]);
            Assert.Equal(5, kmeans.Clusters[assignment[3]].Centroid[0]);
        }

        [Fact]
        public void ClusterCountOptimizationPicksThreeGroups()
        {
            // Here the matrix is passed untransposed, one point per row, matching the
            // single-column layout of the CH test below. A spread of 0.001 makes each group almost
            // a single point.
            var best = ClusterCountOptimization.FindOptimalClustering(6, Samples(0.001));

            Assert.Equal(3, best.Clusters.Count);
            // Rounding to six decimals and sorting lets the comparison ignore cluster order and
            // floating-point noise.
            var centroids = best.Clusters.Values.Select(c => Tuple.Create(Math.Round(c.Centroid[0], 6), Math.Round(c.Centroid[1], 6))).OrderBy(t => t.Item1).ThenBy(t => t.Item2);
            Assert.Equal(new[] { Tuple.Create(0.0, 0.0), Tuple.Create(0.0, 10.0), Tuple.Create(10.0, 0.0) }, centroids);
        }

        [Fact]
        public void ClusterCountOptimizationChIndexFromHandSums()
        {
            // 1-D samples 0, 2, 10, 12 in groups {0,2}, {10,12}: within SS = 4, total SS = 104, between = 100
            // CH = (100 / (2 - 1)) / (4 / (4 - 2)) = 50
            var data = Matrix<double>.Build.DenseOfColumnArrays(new[] { new double[] { 0, 2, 10, 12 } });
            // The data mean is 6, so the total sum of squares is 36 + 16 + 16 + 36 = 104.
            var calculator = new ClusterCountOptimization.CHIndexCalculator(data);
            // Each entry pairs member row indices with that group's centroid, here the means 1 and
            // 11.
            var clustering = new List<Tuple<List<int>, Vector<double>>>
            {
                Tuple.Create(new List<int> { 0, 1 }, Vector<double>.Build.Dense(new double[] { 1 })),
                Tuple.Create(new List<int> { 2, 3 }, Vector<double>.Build.Dense(new double[] { 11 }))
            };

            Assert.Equal(104, calculator.TotalSumOfSquares, 9);
            Assert.Equal(50, calculator.GetIndexFor(clustering), 9);
        }

        [Fact]
        public void ExponentialGmmSeparatesSpikesFromNoise()
        {
            // noise: -20 minus exponential quantiles (mean 3); spikes: normal quantiles around -80 (sd 2)
            var noise = Enumerable.Range(0, 200).Select(k => -20 + 3 * Math.Log(1 - (k + 0.5) / 200)).ToList();
            // The samples are quantiles at (k + 0.5)/n rather than random draws, so the data is
            // identical on every run.
            var spikes = Enumerable.Range(0, 50).Select(k => -80 + 2 * MathNet.Numerics.Distributions.Normal.InvCDF(0, 1, (k + 0.5) / 50)).ToList();

            // A fixed seed and a single repetition make the fit repeatable.
            var gmm = new ExponentialGMMClustering { FixedSeed = true, NumRepetitions = 1 };
            var labels = gmm.PerformClustering(noise.Concat(spikes).ToList());

            Assert.Equal(250, labels.Count);
            // Noise must get label 0, and all spikes must share one other label.
            Assert.All(labels.Take(200), l => Assert.Equal(0, l));
            Assert.All(labels.Skip(200), l => Assert.Equal(labels[200], l));
            Assert.NotEqual(0, labels[200]);
        }

        [Fact]
        public void ExponentialGmmWeighsEachComponentByItsShareOfThePoints()
        {
            // 200 noise points (-20 minus exponential quantiles, mean 3) and 10 spikes around -45 (sd 5): the few spikes
            // spread wide, so their normal density tops the noise's exponential one in the noise tail near -30
            var noise = Enumerable.Range(0, 200).Select(k => -20 + 3 * Math.Log(1 - (k + 0.5) / 200)).ToList();
            // Only 10 spikes with sd 5 give a wide, low component.
            var spikes = Enumerable.Range(0, 10).Select(k => -45 + 5 * MathNet.Numerics.Distributions.Normal.InvCDF(0, 1, (k + 0.5) / 10)).ToList();

            var gmm = new ExponentialGMMClustering { FixedSeed = true, NumRepetitions = 1 };
            var labels = gmm.PerformClustering(noise.Concat(spikes).ToList());

            // Only noise above -31 is checked, because the wide spike component may claim points
            // deeper in the noise tail. Likewise, only spikes below -40 are checked.
            Assert.All(labels.Take(200).Where((l, i) => noise[i] > -31), l => Assert.Equal(0, l));
            Assert.All(labels.Skip(200).Where((l, i) => spikes[i] < -40), l => Assert.NotEqual(0, l));
        }

        [Fact]
        public void NetworkComponentsOfADirectedAdjacency()
        {
            // edges 0->1, 2->1, 4->3; 5 alone (self loop ignored)
            var adjacency = Matrix<double>.Build.Dense(6, 6);
            adjacency[0, 1] = 1;
            // A weight of 0.5 still counts as an edge. Edge direction does not matter here, so 0
            // and 2 join through 1.
            adjacency[2, 1] = 0.5;
            adjacency[4, 3] = 1;
            // A self-loop links node 5 to nothing else, so 5 forms its own component.
            adjacency[5, 5] = 1;

            var network = NetworkComponents.Compute(adjacency);

            Assert.Equal(3, network.ClusterCount);
            // The assertions expect components ordered by their lowest node.
            Assert.Equal(new[] { 0, 1, 2 }, network.Clusters[0].OrderBy(i => i));
            Assert.Equal(new[] { 3, 4 }, network.Clusters[1].OrderBy(i => i));
            Assert.Equal(new[] { 5 }, network.Clusters[2]);
            // Component 0 is the largest, with three nodes.
            Assert.Equal(0, network.LargestClusterIndex);
        }
    }
}
