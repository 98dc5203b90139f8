/*
 * Holds clusters keyed 0 to n−1, seeds their centroids from observation columns and assigns each
 * observation to a centroid. Observations are matrix columns. A single-row matrix is treated as
 * scalar values and split by midpoints between sorted centroids instead of by Distance. Call
 * Initialize before Nearest, since Nearest reads centroids that start null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Clustering
{
    public class ClusterCollection : Dictionary<int, Cluster>
    {
        /// <summary>
        /// Rebuilt as a new dictionary on every access, including once per observation in Nearest.
        /// </summary>
        public Dictionary<int, Vector<double>> Centroids => this.ToDictionary(x => x.Key, x => x.Value.Centroid);

        public DelegateDistance Distance { get; set; }

        public enSeeding Seeding { get; set; }

        public Dictionary<int, Matrix<double>> Covariances => this.ToDictionary(x => x.Key, x => x.Value.CovarianceMatrix);

        /// <summary>
        /// Keys are exactly 0 to clusters−1, which the k-means++ seeding relies on.
        /// </summary>
        public ClusterCollection(int clusters)
        {
            // standard distance is Euclidean
            Distance = MathNet.Numerics.Distance.Euclidean;

            for (var i = 0; i < clusters; i++)
            {
                var cluster = new Cluster(i);
                Add(i, cluster);
            }
        }

        /// <summary>
        /// Keys absent from the argument keep their centroid; a key absent from the collection
        /// throws KeyNotFoundException.
        /// </summary>
        public void SetCentroids(Dictionary<int, Vector<double>> centroids)
        {
            foreach (var key in centroids.Keys)
            {
                this[key].Centroid = centroids[key];
            }
        }

        public List<int> Nearest(Matrix<double> observations)
        {
            if (observations.RowCount == 1)
                return Nearest1D(observations.Row(0));

            var indices = new List<int>();
            foreach (var observation in observations.EnumerateColumns())
            {
                // Holds the smallest distance so far; ties keep the first centroid, and index
                // stays −1 when there are no centroids.
                var maxDist = double.MaxValue;
                var index = -1;
                foreach (var centroid in Centroids)
                {
                    var dist = Distance(centroid.Value, observation);
                    if (dist < maxDist)
                    {
                        maxDist = dist;
                        index = centroid.Key;
                    }
                }
                indices.Add(index);
            }
            return indices;
        }

        private List<int> Nearest1D(Vector<double> observations)
        {
            if (Centroids.Count < 2)
                return Enumerable.Repeat(0, observations.Count).ToList();

            // determine boundaries
            var indices = new List<int>();
            var centroidKeys = Centroids.OrderBy(x => x.Value[0]).Select(x => x.Key).ToList();
            var centers = Centroids.Values.Select(x => x[0]).ToList();
            centers.Sort();

            // Centers 1, 5, 9 give boundaries 3, 7, MaxValue; value 4 gets the second key, as does
            // exactly 3, because the test is strictly greater. Keys sorted by first coordinate
            // line up with these boundaries.
            var boundaries = new List<double>();
            for (var b = 0; b < centers.Count - 1; b++)
                boundaries.Add((centers[b] + centers[b + 1]) / 2);
            boundaries.Add(double.MaxValue);
            var keys = centroidKeys;
            foreach (var val in observations)
            {
                for (var b = 0; b < boundaries.Count; b++)
                {
                    // A value that no boundary exceeds, such as NaN, adds no entry, which shortens
                    // the result.
                    if (!(boundaries[b] > val)) continue;
                    indices.Add(keys[b]); break;
                }
            }

            return indices;
        }

        public void Initialize(Matrix<double> observations)
        {
            switch (Seeding)
            {
                case enSeeding.Random:
                    RandomSeed(observations);
                    break;
                case enSeeding.KMeansPlusPlus:
                    KmeansPlusPlusSeed(observations, false);
                    break;
                case enSeeding.KMeansPlusPlusFixed:
                    KmeansPlusPlusSeed(observations, true);
                    break;



                default:
                    throw new ArgumentOutOfRangeException();

            }
        }

        private void RandomSeed(Matrix<double> observations)
        {
            // take random seeds
            var perm = new Permutation(Combinatorics.GeneratePermutation(observations.ColumnCount));

            var j = 0;
            var newCentroids = new Dictionary<int, Vector<double>>();
            // Each key takes a different column from a random ordering of column indices, so no
            // two clusters start from the same column.
            foreach (var key in this.Keys)
            {
                newCentroids[key] = observations.Column(perm[j]);
                j++;
            }
            SetCentroids(newCentroids);
        }

        public delegate double DelegateDistance(Vector<double> x, Vector<double> y);

        public enum enSeeding { Random, KMeansPlusPlus, KMeansPlusPlusFixed }

        private void KmeansPlusPlusSeed(Matrix<double> observations, bool useFixedSeed)
        {
            var newCentroids = new Dictionary<int, Vector<double>>();

            // Seed 42 makes the fixed variant repeat its choices for the same data.
            var rng = useFixedSeed ? new Random(42) : new Random();
            var index = rng.Next(observations.ColumnCount);
            newCentroids[0] = observations.Column(index);

            // dist2[j] is column j's squared distance to its nearest chosen centroid; each pass
            // folds in only the newest one.
            var dist2 = Enumerable.Repeat(double.MaxValue, observations.ColumnCount).ToList();

            for (var i = 1; i < Count; i++)
            {
                var currentDist = from observation in observations.EnumerateColumns()
                                  select Distance(newCentroids[i - 1], observation);

                var currentDist2 = from d in currentDist
                                   select d * d;
                dist2 = dist2.Zip(currentDist2, Math.Min).ToList();

                var sum = dist2.Sum();
                var r = rng.NextDouble() * sum;

                // Walks the running sum until it reaches r, so a column is picked with probability
                // proportional to dist2. Example: dist2 1, 4, 0, 5 and r 6.5 give running sums 1,
                // 5, 5, 10, which picks column 3.
                var tmpIndex = 0;
                var tmpVal = dist2[0];
                while (tmpVal < r)
                {
                    tmpIndex++;
                    tmpVal += dist2[tmpIndex];
                }

                newCentroids[i] = observations.Column(tmpIndex);
            }

            SetCentroids(newCentroids);
        }
    }
}
