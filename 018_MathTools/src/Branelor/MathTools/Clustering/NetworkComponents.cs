using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Clustering {
    /// <summary>
    /// Class for detecting the components of a given network.
    /// </summary>
    public static class NetworkComponents {
        /// <summary>
        /// Network structure describing the network components.
        /// </summary>
        public class Network {
            /// <summary>Gets the cluster count.</summary>
            /// <value>The cluster count.</value>
            public int ClusterCount { get { return Clusters.Count; } }

            /// <summary>Gets/sets the clusters.</summary>
            /// <value>The clusters.</value>
            public List<List<int>> Clusters { get; set; }

            /// <summary>Gets/sets the index of the largest cluster.</summary>
            /// <value>The index of the largest cluster.</value>
            public int LargestClusterIndex { get; set; }

            /// <summary> Default constructor </summary>
            public Network() {
                Clusters = new List<List<int>>();
            }
        }

        /// <summary>
        /// Computes the components in the given network.
        /// </summary>
        /// <param name="matrix">Adjacency matrix describing the network.</param>
        /// <returns>List of all network components.</returns>
        public static Network Compute(Matrix<double> matrix) {
            var network = new Network();

            // Get number of vertices
            var numVertices = matrix.RowCount;

            // Compute symmetric adjacency matrix
            var symeticAdjacencyMatrix = Matrix<double>.Build.DenseOfMatrix(matrix);
            // Zeroing the diagonal makes self-loops irrelevant.
            symeticAdjacencyMatrix.SetDiagonal(new double[numVertices]);
            // Summing with the transpose treats the graph as undirected. A pair is linked only
            // when a[i,j] + a[j,i] > 0, so 1 and -1 cancel out.
            symeticAdjacencyMatrix += symeticAdjacencyMatrix.Transpose();

            // Flags to keep track of already analyzed vertices
            var isDiscovered = new bool[numVertices];

            // Iterate all vertices
            for (var i = 0; i < numVertices; i++) {
                // check if already discovered
                if (isDiscovered[i])
                    continue;

                // find all members of the current cluster
                var members = GetMembers(i, isDiscovered, symeticAdjacencyMatrix);

                // Build up the networks
                AddClusterToNetwork(network, members);
            }

            // Return list of networks
            return network;
        }

        /// <summary>
        /// Adds the given members (defined by their indices) as cluster to the network.
        /// </summary>
        /// <param name="network">The network, simple container.</param>
        /// <param name="members">The members, defined by their indices.</param>
        private static void AddClusterToNetwork(Network network, List<int> members) {
            network.Clusters.Add(members);

            // check if added cluster is largest
            if (members.Count > network.Clusters[network.LargestClusterIndex].Count)
                network.LargestClusterIndex = network.ClusterCount - 1;
        }

        /// <summary>
        /// Collects all members of the component that contains the given vertex and returns the member labels by index.
        /// </summary>
        /// <param name="index">The reference index.</param>
        /// <param name="isDiscovered">List to keep track of already discovered vertices (to prevent infinite cycling.</param>
        /// <param name="matrix">The adjacency matrix.</param>
        /// <returns>The indices of all members of the component.</returns>
        private static List<int> GetMembers(int index, bool[] isDiscovered, Matrix<double> matrix) {
            var members = new List<int>();
            // Mark start vertex as already discovered
            members.Add(index);
            // Marking a vertex when it is added, rather than when it is visited, means each vertex
            // appears in exactly one cluster, exactly once.
            isDiscovered[index] = true;

            // iterator over all rows
            var count = 0;
            var rows = Enumerable.Range(0, matrix.RowCount).ToList();
            // Breadth-first search: members doubles as the queue and count is its head. The loop
            // ends once every added vertex has had its column scanned, at a cost of one full
            // column scan per member.
            while (count < members.Count) {
                // Find rows with positive value in current column
                foreach (var i in rows.Where(x => matrix[x, members[count]] > 0).Where(x => !isDiscovered[x])) {
                    // mark row-index as already discovered
                    isDiscovered[i] = true;
                    // add rows index to members
                    members.Add(i);
                }
                count++;
            }
            return members;
        }
    }
}
