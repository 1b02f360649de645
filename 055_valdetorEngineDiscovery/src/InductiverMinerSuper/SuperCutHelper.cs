using System.Diagnostics.CodeAnalysis;
using QuikGraph;
using QuikGraph.Algorithms.ConnectedComponents;
using QuikGraph.Algorithms;
using QuikGraph.Algorithms.Condensation;
using valdetor.Engine.Model.Dfg;

namespace valdetor.Engine.Discovery.InductiverMinerSuper;

/// <summary>
/// Provides methods for machine supported cuts.
/// </summary>
public class SuperCutHelper
{
    /// <summary>
    /// Performs a machine supported exclusive choice cut.
    /// Used for discovering points of the process where an eXclusive or-gateway is needed since process should have a decision
    /// when transforming into a Petri Net
    /// </summary>
    /// <param name="superDfg"></param>
    /// <returns></returns>
    public static NodeList[] ExclusiveChoiceCut(SuperDfg superDfg)
    {
        // Create undirected version of the graph g
        var undirectedG = superDfg.ToUndirectedGraph();

        // Calculate the connected components in the undirected graph (tuple of the number of components and dictionary)
        var alg = new ConnectedComponentsAlgorithm<string, IEdge<string>>(undirectedG);
        // Two nodes share a component exactly when some path joins them, ignoring direction; each
        // component becomes one branch of the choice.
        alg.Compute();

        Dictionary<int, HashSet<string>> components = new();
        // Stores all the components and their nodes. key is an int ID, which is allocated to each component, value is the
        // nodes in the component
        // For each pair in the algorithm compLookUp of type KeyValuePair<string, int>, where each node is paired with
        // an integer identifying a component
        foreach (var pair in alg.Components)
        {
            // If the dictionary doesn't already contain our component
            if (!components.ContainsKey(pair.Value))
            {
                components[pair.Value] = new HashSet<string>();
            }

            // Add our node further down in the component
            components[pair.Value].Add(pair.Key);
        }

        // Contains return values, each value is a component(and its nodes)
        List<NodeList> result = [];
        // One NodeList per component; a graph with no edges yields one component per node, and an
        // empty graph yields an empty array.
        foreach (var nodes in components.Values)
        {
            var component = new NodeList(nodes.ToArray());
            result.Add(component);
        }

        // result is just a list of components, later used in ExclusiveChoiceSplit to split the log.
        return result.ToArray();
    }

    /// <summary>
    /// Performs a machine supported sequence cut.
    /// Used for discovering points of the process where a seQuential series of activities are needed since process should have a
    /// decision when transforming into a Petri Net
    /// </summary>
    /// <param name="superDfg"></param>
    /// <returns></returns>
    public static NodeList[] SequenceCut(SuperDfg superDfg)
    {
        // Node names are the vertices, so two nodes with the same name collapse into one vertex.
        var graph = superDfg.ToGraph();
        // Each strongly connected group becomes one vertex, and the closure adds an edge wherever
        // one group can reach another. Nodes that reach each other both ways can never be split
        // into sequence steps.
        var condensed = graph
            .CondensateStronglyConnected<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>()
            .ComputeTransitiveClosure((v1, v2) => new CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>(v1, v2));
        AdjacencyGraph<AdjacencyGraph<string, IEdge<string>>, CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>> componentsClosureGraph = new();

        // Vertices is enumerated again by ElementAt on each pass, so this double loop is quadratic
        // in lookups as well as in pairs.
        for (var i = 0; i < condensed.VertexCount; i++)
        {
            var src = condensed.Vertices.ElementAt(i);
            componentsClosureGraph.AddVertex(src);
            for (var j = i + 1; j < condensed.VertexCount; j++)
            {
                var dest = condensed.Vertices.ElementAt(j);
                componentsClosureGraph.AddVertex(dest);
                // Groups that cannot reach each other in either direction have no order, so they
                // are linked both ways here to force them into the same sequence step.
                if (!condensed.ContainsEdge(src, dest) && !condensed.ContainsEdge(dest, src))
                {
                    var e12 = new CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>(src, dest);
                    var e21 = new CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>(dest, src);
                    componentsClosureGraph.AddVerticesAndEdge(e12);
                    componentsClosureGraph.AddVerticesAndEdge(e21);
                }
            }
        }

        // The two-way links make unordered groups one strongly connected component; each resulting
        // component is one step of the sequence.
        var sccOfCondensedG = componentsClosureGraph.CondensateStronglyConnected<
            AdjacencyGraph<string, IEdge<string>>,
            CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>,
            AdjacencyGraph<AdjacencyGraph<string, IEdge<string>>, CondensedEdge<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>>>();

        // The component contain activity tuples that are in strongly connected components 
        List<NodeList> components = new();
        foreach (var component in sccOfCondensedG.Vertices)
        {
            NodeList consistedComponent = new();
            foreach (var componentParts in component.Vertices)
            {
                // Flatten the nested graphs back to the activity names of the step.
                consistedComponent.UnionWith(componentParts.Vertices);
            }

            components.Add(consistedComponent);
        }

        // Map each activity to its strongly connected group in the closure graph.
        var owner = new Dictionary<string, AdjacencyGraph<string, IEdge<string>>>();
        foreach (var part in condensed.Vertices)
        {
            foreach (var v in part.Vertices)
            {
                owner[v] = part;
            }
        }

        // Impose an order on the components. (Sort "A" before "B" )
        components.Sort((a, b) =>
        {
            foreach (var v1 in a)
            {
                foreach (var v2 in b)
                {
                    if (condensed.ContainsEdge(owner[v1], owner[v2]))
                    {
                        return -1; // If so, A is considered "less" than B.
                    }

                    if (condensed.ContainsEdge(owner[v2], owner[v1]))
                    {
                        return 1; // If so, A is considered "more" than B.
                    }
                }
            }

            return 0; // If no edge connects the components, they are considered equal.
        });
        // Return the list of components.
        return components.ToArray();
    }

    /// <summary>
    /// Performs a machine supported parallel cut.
    /// Used for discovering points of the process where a paraLlel series of activities are needed since process should have a
    /// decision when transforming into a Petri Net
    /// </summary>
    /// <param name="superDfg"></param>
    /// <returns></returns>
    public static NodeList[] ParallelCut(SuperDfg superDfg)
    {
        // Create an AdjacencyGraph to represent the relationships
        var graph = new AdjacencyGraph<string, IEdge<string>>();

        // Iterate through all pairs of nodes in the dfg to see if the node is free of 'edges'
        for (int i = 0; i < superDfg.Nodes.Length; i++)
        {
            string node1Name = superDfg.Nodes[i].Name;
            ArgumentNullException.ThrowIfNull(node1Name, nameof(node1Name));
            graph.AddVertex(node1Name);

            for (int j = i + 1; j < superDfg.Nodes.Length; j++)
            {
                string node2Name = superDfg.Nodes[j].Name;
                ArgumentNullException.ThrowIfNull(node2Name, nameof(node2Name));
                graph.AddVertex(node2Name);
                // True unless the pair has edges both ways. Pairs that follow each other in both
                // directions stay unlinked here, so they can fall into separate groups that run
                // side by side.
                if (!superDfg.ContainsEdge(node1Name, node2Name) || !superDfg.ContainsEdge(node2Name, node1Name))
                {
                    // Both directions are added, so the pair forms a cycle and lands in one group.
                    graph.AddEdge(new Edge<string>(node1Name, node2Name));
                    graph.AddEdge(new Edge<string>(node2Name, node1Name));
                }
            }
        }

        // Perform strongly connected components analysis
        var sccComponents = graph.CondensateStronglyConnected<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>();
        List<NodeList> components = new();
        foreach (var component in sccComponents.Vertices)
        {
            NodeList nodeList = new();
            foreach (var node in component.Vertices)
            {
                nodeList.Add(node);
            }
            components.Add(nodeList);
        }

        return components.ToArray();
    }

    /// <summary>
    /// Performs a machine supported loop cut.
    /// Used for discovering points of the process where a looping strcuture is needed since process should have a
    /// decision when transforming into a Petri Net
    /// </summary>
    /// <param name="superDfg">The superDfg being analyzed</param>
    /// <param name="startNodes">The start nodes of the process</param>
    /// <param name="endNodes">The end nodes of the process</param>
    /// <returns></returns>
    public static NodeList[] LoopCut(SuperDfg superDfg, NodeList startNodes, NodeList endNodes)
    {
        // Start and end nodes together form the do-part; everything else is split into redo
        // candidates.
        var g = superDfg.ToGraph();

        // Split the graph into two parts: startNodes/endNodes and everything else
        HashSet<string> startAndEndVertices = startNodes.Union(endNodes).ToHashSet();
        ArgumentNullException.ThrowIfNull(startAndEndVertices, nameof(startAndEndVertices));

        var otherVertices = new AdjacencyGraph<string, IEdge<string>>();

        // Copy vertices from the main graph to otherVertices, excluding those in startAndEndVertices
        foreach (var vertex in g.Vertices)
        {
            if (!startAndEndVertices.Contains(vertex))
            {
                otherVertices.AddVertex(vertex);
            }
        }

        // Copy edges from the main graph to otherVertices, excluding those involving startAndEndVertices
        foreach (var edge in g.Edges)
        {
            // Edges touching the do-part are dropped so that it does not join separate redo parts
            // through itself.
            if (!startAndEndVertices.Contains(edge.Source) && !startAndEndVertices.Contains(edge.Target))
            {
                otherVertices.AddEdge(edge);
            }
        }
        // Condense the graph to get weakly connected components
        var condensed = otherVertices.CondensateWeaklyConnected<string, IEdge<string>, AdjacencyGraph<string, IEdge<string>>>();

        // Initialize a list to collect components
        var components = new List<ISet<string>>();
        foreach (var vertex in condensed.Vertices)
        {
            var set = new HashSet<string>();
            foreach (var v in vertex.Vertices)
            {
                set.Add(v);
            }
            components.Add(set);
        }
        // Initialize list to store the return values, add our startAndEndVertices to the big node
        List<NodeList> result = new()
        {
            new NodeList(startAndEndVertices.ToList())
        };
        // Add components other than startAndEndVertices to result
        foreach (var component in components)
        {
            // Every component holds only non-start, non-end nodes, so this check can only match
            // when both sets are empty.
            if (!component.SetEquals(startAndEndVertices))
            {
                result.Add(new NodeList(component));
            }
        }

        return result.ToArray();
    }
}
