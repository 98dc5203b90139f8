/*
 * Implements I1DClustering by ignoring the values passed in and returning the list given to the
 * constructor, the same instance on every call.
 */
using System.Collections.Generic;

namespace Branelor.MathTools.Clustering
{
    // ReSharper disable once InconsistentNaming
    public class DummyClustering : I1DClustering
    {
        private readonly List<int> clusters;

        public DummyClustering(List<int> clusters)
        {
            this.clusters = clusters;
        }
        public List<int> PerformClustering(List<double> values)
        {
            return clusters;
        }
    }
}
