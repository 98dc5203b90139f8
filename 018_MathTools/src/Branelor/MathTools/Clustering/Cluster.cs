/*
 * Holds one cluster's fixed ID, plus a centroid, covariance matrix and member count that callers
 * fill in later.
 */
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Clustering
{
    public class Cluster
    {
        public Vector<double> Centroid { get; set; } = null;

        public int MemberCount { get; set; } = 0;

        public int ID { get; }

        public Matrix<double> CovarianceMatrix { get; set; }

        public Cluster(int id)
        {
            ID = id;
        }
    }
}
