using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;

namespace Branelor.MathTools.Clustering
{
    /// <summary>
    /// This class implements a method to find the optimal number of clusters used in the KMeans
    /// cluster algorithm. It is based on the CH-Index: Larger values mean more dense clusters
    /// and larger distance to other cluster cores, therefore the maximum CH-Index is used to
    /// find an optimal number of cluster cores.
    /// </summary>
    public class ClusterCountOptimization
    {
        /// <summary>
        /// Calculates the within group dispersion matrix. A cluster instance is represented
        /// as tuple of the assigned rows as matrix and its centroid.
        /// </summary>
        /// <param name="clusterTuples">Used to calculate matrix. Item1: Assigned rows as matrix, Item2: Centroid.</param>
        /// <returns>Within group dispersion matrix.</returns>
        public static Matrix<double> WithinGroupDispersionMatrix(List<Tuple<Matrix<double>, Vector<double>>> clusterTuples)
        {
            // First() throws on an empty list. Every cluster matrix must have this column count,
            // and every centroid this length.
            int dimSpace = clusterTuples.First().Item1.ColumnCount;
            Matrix<double> S = Matrix<double>.Build.Dense(dimSpace, dimSpace);

            foreach(var t in clusterTuples)
            {
                for(int r = 0; r < t.Item1.RowCount; r++)
                {
                    var v = t.Item1.Row(r).Subtract(t.Item2);
                    // This sums the outer products (x - c)(x - c)^T. Its trace equals the summed
                    // squared distances to the centroids, which is what CalcCHIndex uses.
                    S = S.Add(v.ToColumnMatrix().Multiply(v.ToRowMatrix()));
                }
            }

            return S;
        }

        /// <summary>
        /// Calculates the between group dispersion matrix. A cluster instance is represented
        /// as tuple of the number of assigned samples and its centroid.
        /// </summary>
        /// <param name="clusterTuples">Used to calculate matrix. Item1: Number of assigned rows, Item2: Centroid.</param>
        /// <param name="overallMean">The population mean within the whole data set.</param>
        /// <returns>Between group dispersion matrix.</returns>
        public static Matrix<double> BetweenGroupDispersionMatrix(List<Tuple<int, Vector<double>>> clusterTuples, Vector<double> overallMean)
        {
            int dimSpace = overallMean.Count;
            Matrix<double> B = Matrix<double>.Build.Dense(dimSpace, dimSpace);

            foreach(var t in clusterTuples)
            {
                var v = t.Item2.Subtract(overallMean);
                // Each centroid's outer product is weighted by its sample count, so a cluster of 5
                // rows counts five times. An empty list yields the zero matrix.
                B = B.Add(v.ToColumnMatrix().Multiply(v.ToRowMatrix()).Multiply(t.Item1));
            }

            return B;
        }

        /// <summary>
        /// Calculates the CH-Index from a within-group dispersion matrix and a between-group dispersion matrix.
        /// </summary>
        /// <param name="WithinGroupDispersion">Within-Group, calculated via WithinGroupDispersionMatrix().</param>
        /// <param name="BetweenGroupDispersion">Between-Group, calculated via BetweenGroupDispersionMatrix().</param>
        /// <param name="clusterCount">Number of clusters used in the cluster algorithm, at least 2.</param>
        /// <param name="sampleCount">Number of all samples used in the cluster algorithm.</param>
        /// <returns>Cluster quality indicator.</returns>
        public static double CalcCHIndex(Matrix<double> WithinGroupDispersion, Matrix<double> BetweenGroupDispersion, int clusterCount, int sampleCount)
        {
            // Example: trace(B) = 40 with 3 clusters gives 20, and trace(W) = 30 with 33 samples
            // gives 1, so the index is 20. clusterCount 1, or sampleCount equal to clusterCount,
            // divides by zero and gives infinity or NaN instead of an exception.
            return (BetweenGroupDispersion.Trace() / (clusterCount - 1)) / (WithinGroupDispersion.Trace() / (sampleCount - clusterCount));
        }

        /// <summary>
        /// Performs the clustering for different numbers of clusters and calculates the CH-Index for each.
        /// Provide a data matrix[row samples, columns feature] for which the clustering should be optimized.
        /// The best KMeans instance is returned.
        /// </summary>
        /// <param name="upperLimitClusterCount">Tests with 2 .. upperLimitClusterCount - 1 clusters.</param>
        /// <param name="data">[row samples, columns feature] of the data to optimize the cluster number for.</param>
        /// <returns>KMeans instance which had the highest CH-Index.</returns>
        public static KMeans FindOptimalClustering(int upperLimitClusterCount, Matrix<double> data)
        {
            CHIndexCalculator chIndexCalculator = new CHIndexCalculator(data);

            // Any finite index beats this start value, and with <= a tie goes to the larger
            // cluster count. If upperLimitClusterCount is 2 or less the loop never runs and null
            // is returned. A NaN index never wins.
            Double minCH = Double.MinValue;
            KMeans optimalClustering = null;
            for(int clusters = 2; clusters < upperLimitClusterCount; ++clusters)
            {
                KMeans km = new KMeans(clusters);
                // KMeans receives features as rows and samples as columns, and assignment[r] is
                // read as the cluster of data row r.
                var assignment = km.PerformClustering(data.Transpose());

                // Only clusters that received at least one row get a key, so the list passed on
                // can hold fewer entries than the requested count.
                var clusterSampleCountUniqueIDs = new Dictionary<int, List<int>>();
                for (int r = 0; r < assignment.Count; ++r)
                {
                    if (!clusterSampleCountUniqueIDs.ContainsKey(assignment[r]))
                    {
                        clusterSampleCountUniqueIDs[assignment[r]] = new List<int>();
                    }

                    clusterSampleCountUniqueIDs[assignment[r]].Add(r);
                }

                List<Tuple<List<int>, Vector<double>>> cluster = new List<Tuple<List<int>, Vector<double>>>();
                foreach(var key in clusterSampleCountUniqueIDs.Keys)
                {
                    var v = new Tuple<List<int>, Vector<double>>(clusterSampleCountUniqueIDs[key], km.Clusters[key].Centroid);
                    cluster.Add(v);
                }

                double CH = chIndexCalculator.GetIndexFor(cluster);
                if (minCH <= CH)
                {
                    minCH = CH;
                    optimalClustering = km;
                }
            }

            return optimalClustering;
        }

        /// <summary>
        /// Scalar counterpart of CalcCHIndex that works on sums of squares instead of dispersion
        /// matrices. It keeps a reference to data, so later changes to that matrix do not update
        /// the stored variance.
        /// </summary>
        public class CHIndexCalculator
        {
            public Vector<double> GlobalMean { get; private set; }

            private Matrix<double> data;
            private double globalPopulationVariance;

            public double TotalSumOfSquares
            {
                get
                {
                    // Population variance times row count gives back the sum of squared
                    // deviations. Example: a column 1, 3 has mean 2 and variance 1, and times 2
                    // rows that is 2.
                    return this.globalPopulationVariance * data.RowCount;
                }
            }

            public CHIndexCalculator(Matrix<double> data)
            {
                this.data = data;
                calcTotalSumOfSquares();
            }

            private void calcTotalSumOfSquares()
            {
                List<RunningStatistics> columns = new List<RunningStatistics>(data.ColumnCount);
                for(int j = 0; j < data.ColumnCount; ++j)
                {
                    columns.Add(new RunningStatistics());
                }

                for(int i = 0; i < data.RowCount; ++i)
                {
                    for(int j = 0; j < columns.Count; ++j)
                    {
                        columns[j].Push(data[i, j]);
                    }
                }

                this.GlobalMean = Vector<double>.Build.Dense(columns.Count, j => columns[j].Mean);
                // Summed over columns, this is the total variance across all features.
                this.globalPopulationVariance = columns.Select(col => col.PopulationVariance).Sum();
            }

            public double CalcBetweenSumOfSquaresFromWithinSumOfSquares(double withinSumOfSquares)
            {
                // Total = Within + Between holds only when each centroid is the mean of its
                // assigned rows.
                return TotalSumOfSquares - withinSumOfSquares;
            }

            public double CalcWithinSumOfSquaresFromBetweenSumOfSquares(double betweenSumOfSquares)
            {
                return TotalSumOfSquares - betweenSumOfSquares;
            }

            public double CalcWithinSumOfSquares(List<Tuple<List<int>, Vector<double>>> clustering)
            {
                double withinSumOfSquares = 0; // SSW
                foreach (var cluster in clustering)
                {
                    // compute the squared euclidean distance for all samples to the cluster centroid
                    foreach(int index in cluster.Item1)
                    {
                        // The centroid length drives this loop, so it must not exceed
                        // data.ColumnCount. Item1 holds row indices into data.
                        for(int i = 0; i < cluster.Item2.Count; ++i)
                        {
                            // subtract the feature mean
                            var svi = data[index, i] - cluster.Item2[i];
                            withinSumOfSquares += svi * svi;
                        }
                    }
                }

                return withinSumOfSquares;
            }

            public double GetIndexFor(List<Tuple<List<int>, Vector<double>>> clustering)
            {
                double withinSumOfSquares = CalcWithinSumOfSquares(clustering);
                double betweenSumOfSquares = CalcBetweenSumOfSquaresFromWithinSumOfSquares(withinSumOfSquares);

                // This uses the number of non-empty clusters passed in. A single cluster divides
                // by zero here.
                double top = betweenSumOfSquares / (clustering.Count - 1);
                double bottom = withinSumOfSquares / (data.RowCount - clustering.Count);

                return top / bottom;
            }
        }
    }
}
