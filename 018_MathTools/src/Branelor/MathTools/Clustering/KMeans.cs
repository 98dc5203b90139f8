using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Branelor.MathTools.Clustering;
using Branelor.MathTools.MathNetHelpers;

namespace Branelor.MathTools.Clustering {
    /// <summary>
    /// Implements the KMeans clustering algorithm.
    /// </summary>
    public class KMeans : I1DClustering, IMultiDimClustering {
        /// <summary>
        /// Gets the clusters in this KMeans instance.
        /// </summary>
        /// <value>The clusters.</value>
        public ClusterCollection Clusters { get; }

        /// <summary>
        /// Gets/sets the algorithm used for seeding the clusters.
        /// </summary>
        /// <value>The type of the seeding.</value>
        public ClusterCollection.enSeeding Seeding { get { return Clusters.Seeding; } set { Clusters.Seeding = value; } }

        /// <summary>
        /// Gets/sets the distance function to be used in the cluster assignment.
        /// </summary>
        /// <value>The distance.</value>
        public ClusterCollection.DelegateDistance Distance { get { return Clusters.Distance; } set { Clusters.Distance = value; } }

        /// <summary>
        /// Gets/sets the maximum number of iterations before aborting.
        /// </summary>
        /// <value>The maximum iterations.</value>
        public int MaxIterations { get; set; }

        /// <summary>
        /// Gets/sets the tolerance value used to reason convergence.
        /// </summary>
        /// <value>The tolerance.</value>
        public double Tolerance { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="KMeans"/> class.
        /// </summary>
        /// <param name="clusters">The number of clusters to find in the data.</param>
        public KMeans(int clusters) {
            Clusters = new ClusterCollection(clusters);
            Distance = MathNet.Numerics.Distance.Euclidean;
            Seeding = ClusterCollection.enSeeding.KMeansPlusPlus;
            MaxIterations = 1000;
            Tolerance = 1e-5;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="KMeans" /> class.
        /// </summary>
        /// <param name="clusters">The number of cluster.</param>
        /// <param name="distance">The distance function to be used.</param>
        public KMeans(int clusters, ClusterCollection.DelegateDistance distance) {
            Clusters = new ClusterCollection(clusters);
            Distance = distance;
            Seeding = ClusterCollection.enSeeding.KMeansPlusPlus;
            MaxIterations = 1000;
            Tolerance = 1e-5;
        }

        /// <summary>
        /// Computes the KMeans clustering of the given 1D data.
        /// </summary>
        /// <param name="values">The values that will be grouped.</param>
        /// <returns>List&lt;System.Int32&gt;.</returns>
        public List<int> PerformClustering(List<double> values) {
            // One row with one column per value, so Nearest takes the 1D path.
            var matrix = DenseMatrix.OfRowVectors(DenseVector.OfEnumerable(values));
            return PerformClustering(matrix);
        }

        /// <summary>
        /// Computes the KMeans clustering of the given observations.
        /// </summary>
        /// <param name="observations">The observations that will be grouped.</param>
        /// <returns>A list of indices that correspond to the cluster of each observation</returns>
        public List<int> PerformClustering(Matrix<double> observations) {
            // number of observations has to be >= number of clusters
            if (observations.ColumnCount < Clusters.Count)
                throw new ArgumentException("There need to be at least as many observations as clusters!");

            // Seed the clusters if none was seeded yet
            if (Clusters.Count == 0 || Clusters.Any(x => x.Value.Centroid == null))
                Clusters.Initialize(observations);

            int iteration = 0;
            var assignments = Clusters.Nearest(observations);

            // compute cluster means and reassign cluster labels
            bool converged = false;
            do {
                // Compute new centroids
                var newCentroids = Clusters.ToDictionary(x => x.Key, x => Vector<double>.Build.Dense(observations.RowCount, 0d));
                foreach (var column in observations.EnumerateColumnsIndexed()) {
                    newCentroids[assignments[column.Item1]].Add(column.Item2, newCentroids[assignments[column.Item1]]);
                }
                foreach (var newCentroid in newCentroids) {
                    // An empty cluster keeps its previous centroid instead of collapsing to the
                    // zero vector.
                    int memberCount = assignments.Count(x => x == newCentroid.Key);
                    if (memberCount > 0)
                        newCentroid.Value.Divide(memberCount, newCentroid.Value);
                    else
                        Clusters[newCentroid.Key].Centroid.CopyTo(newCentroid.Value);
                }

                // check convergence
                iteration++;
                // Must run before SetCentroids, since Clusters.Centroids still holds the old
                // centroids here.
                converged = HasConverged(iteration, Clusters.Centroids, newCentroids);

                // set new centroids to new cluster instances
                Clusters.SetCentroids(newCentroids);

                // Recompute cluster assignments
                assignments = Clusters.Nearest(observations);
            } while (!converged);

            // Compute covariance matrices
            this.ComputeCovariances(observations, assignments);


            return assignments;
        }

        /// <summary>
        /// Computes the covariance matrix of the given cluster assignment.
        /// </summary>
        /// <param name="observations"></param>
        /// <param name="assignments"></param>
        private void ComputeCovariances(Matrix<double> observations, List<int> assignments) {
            foreach (var cluster in Clusters) {
                var clusterMembers = observations.EnumerateColumnsIndexed().Where(x => assignments[x.Item1] == cluster.Key).Select(x => x.Item2).ToList();
                // A cluster with no members keeps whatever covariance it had before.
                if (clusterMembers.Count == 0)
                    continue;
                var denseMatrix = DenseMatrix.OfColumnVectors(clusterMembers);
                cluster.Value.CovarianceMatrix = denseMatrix.CovarianceMatrixAlongRow();
            }
        }

        /// <summary>
        /// Examines whether the algorithm has sufficiently converged.
        /// </summary>
        /// <param name="iteration">Iteration.</param>
        /// <param name="oldCentroids">Old centroids.</param>
        /// <param name="newCentroids">New centroids.</param>
        /// <returns>bool</returns>
        private bool HasConverged(int iteration, Dictionary<int, Vector<double>> oldCentroids, Dictionary<int, Vector<double>> newCentroids) {
            // Did we hit the iteration limit?
            if (iteration >= MaxIterations)
                return true;

            foreach (var oldCentroid in oldCentroids) {
                // compute the distance between the new and old centroid
                var absoluteDifference = Distance(oldCentroid.Value, newCentroids[oldCentroid.Key]);
                // Compute reference distance to zero
                var reference = Distance(oldCentroid.Value, Vector<double>.Build.Dense(oldCentroid.Value.Count));
                var reference2 = Distance(newCentroids[oldCentroid.Key], Vector<double>.Build.Dense(oldCentroid.Value.Count));
                var absoluteReference = Math.Max(Math.Abs(reference), Math.Abs(reference2));
                if (absoluteReference > 0 && Math.Abs(absoluteDifference / absoluteReference) >= Tolerance)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Computes the KMeans clustering of the given observations and
        /// returns the cluster assignment error.
        /// </summary>
        /// <param name="observations">The observations that will be clustered.</param>
        /// <param name="error">The assignment error.</param>
        /// <returns>List&lt;System.Int32&gt;.</returns>
        public List<int> PerformClustering(Matrix<double> observations, out double error) {
            // Error is the mean Distance (not squared) from each column to its assigned centroid.
            var assignments = PerformClustering(observations);
            error = 0;
            for (int i = 0; i < assignments.Count; i++) {
                error += Distance(observations.Column(i), Clusters[assignments[i]].Centroid);
            }
            error /= observations.ColumnCount;
            return assignments;
        }

        /// <summary>
        /// Apply kmeans++ seeding to get an initial cluster estimate.
        /// </summary>
        /// <param name="observations">The observations.</param>
        public void Randomize(Matrix<double> observations) {
            // Reseeds with the current Seeding value, which need not be KMeans++. The next
            // PerformClustering starts from these centroids.
            Clusters.Initialize(observations);
        }
    }
}
