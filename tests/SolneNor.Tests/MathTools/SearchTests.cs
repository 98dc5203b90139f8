/*
 * Tests Dijkstra shortest paths on a small weighted directed graph, and root finding by interval
 * on a function with a sign change. They cover both successful results and the inputs that are
 * refused or reported as errors.
 */
using System;
using System.Collections.Generic;
using Branelor.MathTools;
using Branelor.MathTools.Optimization;
using Xunit;

namespace SolneNor.Tests.MathTools
{
    public class SearchTests
    {
        /// <summary>
        /// Adjacency list: each node maps to its (neighbour, edge weight) pairs.
        /// </summary>
        private static Dictionary<int, List<Tuple<int, double>>> Graph()
        {
            // 0->1 (4), 0->2 (1), 2->1 (2), 1->3 (1), 2->3 (5): cheapest 0-2-1-3 costs 4 (0-1-3: 5, 0-2-3: 6)
            return new Dictionary<int, List<Tuple<int, double>>>
            {
                { 0, new List<Tuple<int, double>> { Tuple.Create(1, 4.0), Tuple.Create(2, 1.0) } },
                { 1, new List<Tuple<int, double>> { Tuple.Create(3, 1.0) } },
                { 2, new List<Tuple<int, double>> { Tuple.Create(1, 2.0), Tuple.Create(3, 5.0) } },
                { 3, new List<Tuple<int, double>>() }
            };
        }

        [Fact]
        public void DijkstraFindsTheCheapestPath()
        {
            // The path lists every node from start to target, both ends included.
            Assert.Equal(new[] { 0, 2, 1, 3 }, Dijkstra.FindShortestPath(Graph(), 0, 3));

            // One search gives a path per requested target, keyed by the target node.
            var paths = Dijkstra.FindShortestPaths(Graph(), 0, new List<int> { 1, 2 });
            Assert.Equal(new[] { 0, 2, 1 }, paths[1]);
            Assert.Equal(new[] { 0, 2 }, paths[2]);
        }

        [Fact]
        public void DijkstraReachesATargetWithoutOutgoingEdges()
        {
            // node 3 has no entry of its own
            var graph = Graph();
            graph.Remove(3);

            Assert.Equal(new[] { 0, 2, 1, 3 }, Dijkstra.FindShortestPath(graph, 0, 3));
        }

        [Fact]
        public void DijkstraRejectsBadGraphs()
        {
            var graph = Graph();
            // A start node that is not in the graph throws.
            Assert.Throws<ArgumentException>(() => Dijkstra.FindShortestPath(graph, 9, 3));
            // Node 0 cannot be reached from node 3, which has no outgoing edges; this throws as
            // well.
            Assert.Throws<ArgumentException>(() => Dijkstra.FindShortestPath(graph, 3, 0));

            // A negative edge weight makes the graph invalid.
            graph[2][0] = Tuple.Create(1, -2.0);
            Assert.Throws<ArgumentException>(() => Dijkstra.FindShortestPath(graph, 0, 3));
        }

        [Fact]
        public void FindZeroConvergesToKnownRoots()
        {
            // f(0) = -2 and f(2) = 2 bracket the root sqrt2.
            var sqrt2 = UnivariateNonLinearZeroFinding.FindZero(x => x * x - 2, 0, 2);
            Assert.False(sqrt2.HasError);
            Assert.Equal(Math.Sqrt(2), sqrt2.Result, 14);

            // Dottie number: cos x = x
            var dottie = UnivariateNonLinearZeroFinding.FindZero(x => Math.Cos(x) - x, 0, 1);
            Assert.Equal(0.7390851332151607, dottie.Result, 14);

            // a root at an end of the interval is returned as it is
            Assert.Equal(3, UnivariateNonLinearZeroFinding.FindZero(x => x - 3, 3, 5).Result);
        }

        [Fact]
        public void FindZeroReportsIntervalsWithoutSignChange()
        {
            var same = UnivariateNonLinearZeroFinding.FindZero(x => x * x + 1, -1, 1);
            Assert.True(same.HasError);

            // An interval of zero width is reported as an error.
            Assert.True(UnivariateNonLinearZeroFinding.FindZero(x => x, 1, 1).HasError);
            // f(0) is infinite here, and the search reports an error instead of a root.
            Assert.True(UnivariateNonLinearZeroFinding.FindZero(x => 1 / x - 1, 0, 2).HasError);
        }
    }
}
