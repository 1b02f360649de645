/*
 * Splits the activities of a directly-follows graph into groups for four kinds of process cut:
 * exclusive choice, sequence, parallel and loop. Each cut is computed independently from the graph
 * it receives, with no shared state, and returns a collection of activity-name sets. Exclusive
 * choice and loop rely on weakly connected components. Sequence and parallel build a helper graph
 * that links activities which must share a group, then condense its strongly connected components.
 * Only the sequence cut orders its groups, using a depth-first ordering of the original graph.
 */
using QuikGraph;
using QuikGraph.Algorithms;
using System;
using System.Collections.Generic;
using System.Linq;
using QuikGraph.Algorithms.ConnectedComponents;
using QuikGraph.Algorithms.Condensation;

namespace valdetor.Engine.Discovery.InductiveMiner
{
    public static class ProcessCuts
    {
        /// <summary>
        /// Each connected component of the graph, ignoring direction, is one branch. For example,
        /// edges a-&gt;b and c-&gt;d give {a,b} and {c,d}. A single component gives one set, and an
        /// empty graph gives none.
        /// </summary>
        public static IEnumerable<ISet<String>> ExclusiveChoiceCut(
            IVertexAndEdgeListGraph<string, IEdge<string>> graph,
            ISet<string> startNodes,
            ISet<string> endNodes)
        {
            // Converting to an undirected view makes a->b connect a and b in the same way as b->a
            // would.
            ConnectedComponentsAlgorithm<string, IEdge<string>> czalgo =
                new ConnectedComponentsAlgorithm<string, IEdge<string>>(graph.ToUndirectedGraph());
            czalgo.Compute();

            Dictionary<int, HashSet<string>> result = new Dictionary<int, HashSet<string>>();
            // Components maps every vertex to a component index, so grouping by that index yields
            // the vertex sets.
            foreach (System.Collections.Generic.KeyValuePair<string, int> kvp in czalgo.Components)
            {
                if (!result.ContainsKey(kvp.Value))
                {
                    result[kvp.Value] = new HashSet<string>();
                }
                result[kvp.Value].Add(kvp.Key);
            }
            return result.Values;
        }

        /// <summary>
        /// Performs the same component grouping as ExclusiveChoiceCut but takes only the graph.
        /// </summary>
        public static IEnumerable<ISet<string>> ExclusiveChoiceCut_Grant(
            IVertexAndEdgeListGraph<string, IEdge<string>> graph)
        {
            ConnectedComponentsAlgorithm<string, IEdge<string>> czalgo =
                new ConnectedComponentsAlgorithm<string, IEdge<string>>(graph.ToUndirectedGraph());
            czalgo.Compute();

            Dictionary<int, HashSet<String>> result = new Dictionary<int, HashSet<String>>();
            foreach (System.Collections.Generic.KeyValuePair<String, int> kvp in czalgo.Components)
            {
                if (!result.ContainsKey(kvp.Value))
                {
                    result[kvp.Value] = new HashSet<string>();
                }
                result[kvp.Value].Add(kvp.Key);
            }
            return result.Values;
        }

        /// <summary>
        /// Groups are formed so that any two activities in different groups are reachable in one
        /// direction only. Groups are then returned in flow order.
        /// </summary>
        public static IEnumerable<ISet<string>> SequenceCut(
            IVertexAndEdgeListGraph<string, IEdge<string>> graph,
            ISet<string> startNodes,
            ISet<string> endNodes)
        {
            // Each strongly connected component becomes one vertex (a graph of its members), which
            // makes the graph acyclic. The transitive closure then adds an edge X->Y whenever Y is
            // reachable from X, and the lambda creates those closure edges.
            BidirectionalGraph<AdjacencyGraph<string, IEdge<string>>, CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>> transClosure
            = graph.CondensateStronglyConnected<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>()
            .ComputeTransitiveClosure(
                (v1, v2) =>
                {
                    return new CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>(v1, v2);
                });

            AdjacencyGraph<AdjacencyGraph<string, IEdge<string>>, CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>> g2 = new AdjacencyGraph<AdjacencyGraph<string, IEdge<string>>, CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>>();
            // Each unordered pair of components is visited once, because j starts at i + 1.
            for (int i = 0; i < transClosure.VertexCount; ++i)
            {
                AdjacencyGraph<string, IEdge<string>> v1 = transClosure.Vertices.ElementAt(i);
                // Adding every component as a vertex keeps components that have no unordered
                // partner, so they still appear as a group of their own.
                _ = g2.AddVertex(v1);
                for (int j = i + 1; j < transClosure.VertexCount; ++j)
                {
                    AdjacencyGraph<string, IEdge<string>> v2 = transClosure.Vertices.ElementAt(j);
                    _ = g2.AddVertex(v2);

                    // If neither component reaches the other, they cannot be put in sequence, so
                    // two-way edges force them into the same group. For example, with a->b and
                    // a->c, b and c are linked, which gives {a} and {b,c}.
                    if (!transClosure.ContainsEdge(v1, v2) && !transClosure.ContainsEdge(v2, v1))
                    {
                        // Edges between unordered v1 and v2, this connected component does not exist
                        CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>> edge1 = new CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>(v1, v2);
                        CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>> edge2 = new CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>(v2, v1);

                        _ = g2.AddVerticesAndEdge(edge1);
                        _ = g2.AddVerticesAndEdge(edge2);
                    }
                }
            }

            // The links are always added in both directions, so these strongly connected
            // components are the connected groups of mutually unordered components.
            QuikGraph.IMutableBidirectionalGraph<AdjacencyGraph<AdjacencyGraph<string, IEdge<string>>, CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>>, CondensedEdge<AdjacencyGraph<string, IEdge<string>>, CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>, AdjacencyGraph<AdjacencyGraph<string, IEdge<string>>, CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>>>> transitiveClosureOfSets = g2.CondensateStronglyConnected<AdjacencyGraph<string, IEdge<string>>, CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>, AdjacencyGraph<AdjacencyGraph<string, IEdge<string>>, CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>>>();

            System.Collections.Generic.List<System.Collections.Generic.HashSet<string>> result = new System.Collections.Generic.List<HashSet<string>>();
            // Each group is a graph of component graphs, so the member activities of all its
            // components are merged into one flat set.
            foreach (AdjacencyGraph<AdjacencyGraph<string, IEdge<string>>, CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>> partitions in transitiveClosureOfSets.Vertices)
            {
                System.Collections.Generic.HashSet<string> newSet = new System.Collections.Generic.HashSet<string>();
                foreach (AdjacencyGraph<string, IEdge<string>> v in partitions.Vertices)
                {
                    newSet.UnionWith(v.Vertices);
                }
                result.Add(newSet);
            }


            Console.WriteLine("Before sort: " + string.Join(",", result.Select(x => string.Join(",", x))));
            // Sorting puts groups in the order given by a depth-first walk of the original graph.
            SortResult(graph, result);
            Console.WriteLine("After sort: " + string.Join(",", result.Select(x => string.Join(",", x))));
            return result;
        }
        /// <summary>
        /// Runs a depth-first ordering from every unvisited vertex, taken in graph.Vertices order.
        /// It then sorts the groups by the earliest position of any of their members. For example,
        /// with a-&gt;b-&gt;c and groups {c},{a},{b}, the order is [a,b,c] and the groups become
        /// {a},{b},{c}. An empty set ranks last, because its minimum stays int.MaxValue.
        /// </summary>
        private static void SortResult(
            IVertexAndEdgeListGraph<string, IEdge<string>> graph,
            List<HashSet<string>> result)
        {
            // Compute the topological ordering of the vertices in the graph
            List<string> sortedVertices = new List<string>();
            HashSet<string> visited = new HashSet<string>();
            HashSet<string> visiting = new HashSet<string>();
            foreach (string vertex in graph.Vertices)
            {
                if (!visited.Contains(vertex))
                {
                    TopologicalSort(graph, vertex, visited, visiting, sortedVertices);
                }
            }

            // Sort the list of hashsets based on the computed ordering
            result.Sort((setA, setB) =>
            {
                // Get the minimum index of the vertices in setA in sortedVertices
                int minIndexA = int.MaxValue;
                foreach (string vertex in setA)
                {
                    // Every graph vertex is visited before sorting, so IndexOf finds each member
                    // of a group drawn from this graph.
                    int index = sortedVertices.IndexOf(vertex);
                    if (index < minIndexA)
                    {
                        minIndexA = index;
                    }
                }

                // Get the minimum index of the vertices in setB in sortedVertices
                int minIndexB = int.MaxValue;
                foreach (string vertex in setB)
                {
                    int index = sortedVertices.IndexOf(vertex);
                    if (index < minIndexB)
                    {
                        minIndexB = index;
                    }
                }

                // Compare the minimum indices
                return minIndexA.CompareTo(minIndexB);
            });
        }

        /// <summary>
        /// Performs a recursive depth-first search. The visiting set holds the vertices on the
        /// current path, and meeting one of them again means a cycle edge, which is skipped instead
        /// of failing. This gives a true topological order for acyclic graphs; inside cycles, the
        /// order depends on where the walk started.
        /// </summary>
        private static void TopologicalSort(
            IVertexAndEdgeListGraph<string, IEdge<string>> graph,
            string vertex,
            HashSet<string> visited,
            HashSet<string> visiting,
            List<string> sortedVertices)
        {
            if (visiting.Contains(vertex))
            {
                // We have detected a cycle in the graph, so we cannot compute a topological ordering
                return;
            }

            if (visited.Contains(vertex))
            {
                return;
            }

            // Marking the vertex before recursing is what lets a back edge be recognised.
            visiting.Add(vertex);
            foreach (IEdge<string> edge in graph.OutEdges(vertex))
            {
                TopologicalSort(graph, edge.Target, visited, visiting, sortedVertices);
            }
            visiting.Remove(vertex);
            visited.Add(vertex);
            // A vertex is inserted at the front only after all its successors are placed. This
            // puts it ahead of them, which yields reverse postorder.
            sortedVertices.Insert(0, vertex);
        }

        /// <summary>
        /// Two activities must be in the same group unless each directly follows the other. A
        /// symmetric graph links every such pair, and its strongly connected components are the
        /// groups. For example, with a-&gt;b and b-&gt;a only, a and b stay unlinked and form {a}
        /// and {b}.
        /// </summary>
        public static IEnumerable<ISet<string>> ParallelCut(
            IVertexAndEdgeListGraph<string, IEdge<string>> graph)
        {
            AdjacencyGraph<string, IEdge<string>> symmetricLog = new AdjacencyGraph<string, IEdge<string>>();
            for (int i = 0; i < graph.VertexCount; ++i)
            {
                string v1 = graph.Vertices.ElementAt(i);
                _ = symmetricLog.AddVertex(v1);
                for (int j = i + 1; j < graph.VertexCount; ++j)
                {
                    string v2 = graph.Vertices.ElementAt(j);
                    _ = symmetricLog.AddVertex(v2);

                    // The pair is linked when either direction is missing, so only pairs with both
                    // edges can end up in different groups.
                    if (!graph.ContainsEdge(v1, v2) || !graph.ContainsEdge(v2, v1))
                    {
                        symmetricLog.AddEdge(new Edge<string>(v1, v2));
                        symmetricLog.AddEdge(new Edge<string>(v2, v1));
                    }
                }
            }
            // Every link is symmetric, so these strongly connected components coincide with the
            // connected components.
            QuikGraph.IMutableBidirectionalGraph<AdjacencyGraph<string, IEdge<string>>, CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>> g2 = symmetricLog.CondensateStronglyConnected<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>();

            List<HashSet<string>> result = new List<HashSet<string>>();
            foreach (AdjacencyGraph<string, IEdge<string>> partitions in g2.Vertices)
            {
                HashSet<string> newSet = new HashSet<string>();
                foreach (string v in partitions.Vertices)
                {
                    _ = newSet.Add(v);
                }
                result.Add(newSet);
            }
            return result;
        }

        /// <summary>
        /// The do part is the union of the start and end activities. After removing them and their
        /// edges, each weakly connected component of the remaining activities is a redo part. For
        /// example, with start {a}, end {c} and edges a-&gt;b, b-&gt;c, c-&gt;d, d-&gt;a, the
        /// result is [{a,c},{b},{d}].
        /// </summary>
        public static IEnumerable<ISet<String>> LoopCut(
            IVertexAndEdgeListGraph<string, IEdge<string>> graph,
            ISet<string> startNodes,
            ISet<string> endNodes)
        {
            // If both the start and end sets are empty, the first returned set is empty.
            ISet<string> doActivities = startNodes.Union(endNodes).ToHashSet();

            AdjacencyGraph<string, IEdge<string>> reducedGraph = new AdjacencyGraph<string, IEdge<string>>();
            foreach (string vertex in graph.Vertices)
            {
                if (!doActivities.Contains(vertex))
                {
                    _ = reducedGraph.AddVertex(vertex);
                }
            }

            foreach (IEdge<string> edge in graph.Edges)
            {
                // Edges touching a do activity are dropped, so redo parts connect only through
                // non-do activities.
                if (!doActivities.Contains(edge.Source) && !doActivities.Contains(edge.Target))
                {
                    _ = reducedGraph.AddEdge(edge);
                }
            }

            // The components are weakly connected, so edge direction is ignored when grouping the
            // remaining activities.
            IMutableBidirectionalGraph<AdjacencyGraph<string, IEdge<string>>, CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>> condensatedGraph = AlgorithmExtensions.CondensateWeaklyConnected<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>(reducedGraph);

            List<ISet<string>> bodies = new List<ISet<string>>();
            foreach (var xxx in condensatedGraph.Vertices)
            {
                HashSet<string> vs = new HashSet<string>();
                foreach (var yyy in xxx.Vertices)
                {
                    vs.Add(yyy);
                }
                bodies.Add(vs);
            }

            List<ISet<string>> result = new List<ISet<string>>();
            // The do set is always the first element of the result, and the redo parts follow it.
            result.Add(doActivities);
            foreach (ISet<string> k in bodies)
            {
                if (!k.SetEquals(doActivities))
                {
                    result.Add(k);
                }
            }

            return result;
        }
    }
}
