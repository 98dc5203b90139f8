using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.MathTools
{
    /// <summary>
    /// Dijkstra search over a directed graph given as adjacency lists; path cost is the sum of edge
    /// weights. Example: edges {0:[(1,2),(2,5)], 1:[(2,1)]} from 0 to 2 give cost 3 and path [0, 1,
    /// 2].
    /// </summary>
    public static class Dijkstra
    {
        /// <summary>
        /// Find the path through the edge graph from the origin to the defined target.
        /// </summary>
        /// <param name="edges">
        /// Dictionary of the edges between the nodes. Keys refer to node indices,
        /// list entries refer to the subsequent node and give the weight of the edge.
        /// </param>
        /// <param name="startNode">Index of the origin node. This is the 0 cost node.</param>
        /// <param name="targetNode">Target node index that path is sought to.</param>
        /// <returns>List of indices that are part of the optimal path to the defined target.</returns>
        public static List<int> FindShortestPath(Dictionary<int, List<Tuple<int, double>>> edges, int startNode, int targetNode, bool performChecks = true)
        {
            var result = FindShortestPaths(edges, startNode, new List<int>() { targetNode }, performChecks);
            // The result holds exactly the requested target, so this lookup cannot miss.
            return result[targetNode];
        }

        /// <summary>
        /// Find the shortest paths through the edge graph from the origin to the defined targets.
        /// </summary>
        /// <param name="edges">
        /// Dictionary of the edges between the nodes. Keys refer to node indices,
        /// list entries refer to the subsequent node and give the weight of the edge.
        /// </param>
        /// <param name="startNode">Index of the origin node. This is the 0 cost node.</param>
        /// <param name="targetNodes">List of target node indices that path is sought to.</param>
        /// <returns>Dictionary of nodes along the optimal path to each target.</returns>
        public static Dictionary<int, List<int>> FindShortestPaths(Dictionary<int, List<Tuple<int, double>>> edges, int startNode, List<int> targetNodes, bool performChecks = true)
        {
            if (performChecks) {
                #region checks
                //check that start exists in edges
                if (!edges.ContainsKey(startNode)) { throw new ArgumentException("Start node not contained in edges!"); }

                //check that targets is > 0
                if (targetNodes.Count == 0) {
                    throw new ArgumentException("Target nodes cannot be empty!");
                }

                //check that all targets are reachable
                foreach (var target in targetNodes) {
                    // A target passes when any edge points to it; whether a path from the start
                    // exists is not tested here. A start used as its own target must therefore
                    // also have an incoming edge.
                    if (edges.Values.SelectMany(x => x).All(x => x.Item1 != target)) {
                        throw new ArgumentException("Target node is not reachable!");
                    }
                }

                // int.MinValue marks "no predecessor" and "no node found" during the search, so it
                // cannot be a real index.
                if (edges.Keys.Any(x => x == int.MinValue) || edges.Values.SelectMany(x => x).Any(x => x.Item1 == int.MinValue)) {
                    throw new ArgumentException("Node index cannot equal int.MinValue!");
                }

                // Settled nodes are never relabelled, which only yields shortest paths when no
                // weight is negative.
                if (edges.Values.Any(x => x.Any(y => y.Item2 < 0))) { throw new ArgumentException("Weights cannot be negative!"); }
                #endregion
            }


            //run dijkstra
            var nodeState = RunDijkstra(edges, startNode, targetNodes);

            //extract paths from nodeState
            return ExtractPathsToTargets(startNode, targetNodes, nodeState);
        }

        /// <summary>
        /// Nodestate for the Dijkstra calculation.
        /// </summary>
        private class NodeState
        {
            public bool IsSettled { get; set; }
            public double Cost { get; set; }
            public int Predecessor { get; set; }

            /// <summary>
            /// Initialize the default node class.
            /// </summary>
            public NodeState()
            {
                this.IsSettled = false;
                // NaN cost marks a node with no label yet or one already expanded; the minimum
                // search skips both.
                this.Cost = double.NaN;
                this.Predecessor = int.MinValue;
            }
        }

        /// <summary>
        /// Run Dijkstra's shortest path algorithm.
        /// </summary>
        /// <param name="edges">Boundaries of the edges from node to node.</param>
        /// <param name="startNode">Starting node index.</param>
        /// <param name="targetNodes">List of target node indices.</param>
        /// <returns>NodeState object with predecessors to backtrack the path to each target node.</returns>
        private static Dictionary<int, NodeState> RunDijkstra(Dictionary<int, List<Tuple<int, double>>> edges, int startNode, List<int> targetNodes)
        {
            //initialize node state for each node
            var nodeState = edges.Keys.Concat(edges.Values.SelectMany(x => x).Select(x => x.Item1)).Distinct().ToDictionary(x => x, x => new NodeState());

            var activeNode = startNode;

            //set start node initial costs
            nodeState[activeNode].Cost = 0;
            nodeState[activeNode].IsSettled = true;
            // The start is its own predecessor so backtracking stops there.
            nodeState[activeNode].Predecessor = activeNode;

            // Runs until every target is settled, not the whole graph; it also stops early when no
            // labelled node remains.
            while (!targetNodes.All(x => nodeState[x].IsSettled)) {
                //keep copy of current costs for comparison
                var copyCosts = nodeState.ToDictionary(x => x.Key, x => x.Value.Cost);

                //remove node cost
                nodeState[activeNode].Cost = double.NaN;

                //update all other (not settled) labels to min of current value or current node + edge cost
                foreach (var next in edges.ContainsKey(activeNode) ? edges[activeNode] : new List<Tuple<int, double>>()) {
                    var nextNode = next.Item1;
                    // Settled nodes already hold their final cost.
                    if (nodeState[nextNode].IsSettled) { continue; }

                    var newCost = next.Item2;

                    // The snapshot is read because the active node's own cost was cleared to NaN
                    // just before this loop; clearing removes it from the minimum search, so each
                    // node is expanded once. A NaN entry here means no path seen yet, so the first
                    // offer is always taken.
                    if (double.IsNaN(copyCosts[nextNode]) || copyCosts[nextNode] > copyCosts[activeNode] + newCost) {
                        // if new cost is the best so far
                        nodeState[nextNode].Cost = copyCosts[activeNode] + newCost;
                        nodeState[nextNode].Predecessor = activeNode;
                    }
                    else {
                        //if new cost wasn't best so far
                        nodeState[nextNode].Cost = copyCosts[nextNode];
                    }
                }

                //find the smallest
                var smallestCost = double.PositiveInfinity;
                // Stays int.MinValue only when no labelled node remains; the break below then ends
                // the search and unreached targets stay unsettled.
                var nextActiveNode = int.MinValue;

                // Linear scan over all nodes per step, so the search is quadratic in node count.
                // On equal costs the first node enumerated wins because the test is strict.
                foreach (var node in nodeState.Where(x => !double.IsNaN(x.Value.Cost))) {
                    if (node.Value.Cost < smallestCost) {
                        smallestCost = node.Value.Cost;
                        nextActiveNode = node.Key;
                    }
                }

                //check if we are done because not connected to any nodes
                if (double.IsPositiveInfinity(smallestCost)) { break; }

                //settle the cheapest node and continue from it
                activeNode = nextActiveNode;
                nodeState[activeNode].IsSettled = true;
            }

            return nodeState;
        }

        /// <summary>
        /// Extract the shortest path that ends at each target node using back tracking from each result.
        /// </summary>
        /// <param name="startNode">Index of the node to start backtracking.</param>
        /// <param name="targetNodes">List of the targets to backtrack to.</param>
        /// <param name="nodeState">Node state, provides the step predecessor.</param>
        /// <returns>List of the shortest paths for each target node.</returns>
        private static Dictionary<int, List<int>> ExtractPathsToTargets(int startNode, List<int> targetNodes, Dictionary<int, NodeState> nodeState)
        {
            var result = new Dictionary<int, List<int>>();

            //traverse nodes in reverse
            foreach (var target in targetNodes) {
                // Add throws when a target is listed twice.
                result.Add(target, new List<int>());

                // Follows predecessors back to the start. A target never reached still has
                // int.MinValue as predecessor, which is not a key, so the lookup throws.
                for (int index = target; index != startNode; index = nodeState[index].Predecessor) {
                    result[target].Add(index);
                }

                result[target].Add(startNode);

                // Built target-first, so reversed to run from start to target. When the start is
                // the target the path is just [start].
                result[target].Reverse();
            }

            return result;
        }
    }
}
