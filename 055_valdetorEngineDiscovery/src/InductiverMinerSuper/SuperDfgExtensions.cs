using QuikGraph;
using valdetor.Engine.Model.Dfg;

namespace valdetor.Engine.Discovery.InductiverMinerSuper;

/// <summary>
/// Provides extension methods for SuperDfg to convert it into various graph representations:
/// - AdjacencyGraph
/// - UndirectedGraph
/// </summary>
public static class SuperDfgExtensions
{
    /// <summary>
    /// Converts the dfg into a directed Adjacency Graph (quikGraph)
    /// </summary>
    /// <param name="superDfg"></param>
    /// <returns></returns>
    public static AdjacencyGraph<string, IEdge<string>> ToGraph(this SuperDfg superDfg)
    {
        // The edge target node is not checked, and an edge whose endpoint is not a vertex would be
        // rejected by AddEdge.
        ArgumentNullException.ThrowIfNull(superDfg, nameof(superDfg));
        var graph = new AdjacencyGraph<string, IEdge<string>>();
        foreach (var node in superDfg.Nodes)
        {
            ArgumentNullException.ThrowIfNull(node.Name, "node.Name");
            graph.AddVertex(node.Name);
        }

        foreach (var edge in superDfg.Edges)
        {
            var from = edge.From;
            var to = edge.To;
            var che = new Edge<string>(from, to);
            // Adds the edge if not already in the graph
            if (!graph.ContainsEdge(che))
            {
                graph.AddEdge(che);
            }
        }

        return graph;
    }

    /// <summary>
    /// Converts the dfg into an Undirected Graph (quikGraph)
    /// </summary>
    /// <param name="superDfg"></param>
    /// <returns></returns>
    public static IUndirectedGraph<string, IEdge<string>> ToUndirectedGraph(this SuperDfg superDfg)
    {
        var graph = new UndirectedGraph<string, IEdge<string>>();
        foreach (var node in superDfg.Nodes)
        {
            ArgumentNullException.ThrowIfNull(node.Name, "node.Name");
            graph.AddVertex(node.Name);
        }

        foreach (var edge in superDfg.Edges)
        {
            var from = edge.From;
            var to = edge.To;
            // Putting endpoints in ordinal-sorted order makes A→B and B→A the same undirected
            // edge, so a pair followed in both directions is stored once.
            if (string.Compare(from, to) > 0)
            {
                (from, to) = (to, from);
            }

            var che = new UndirectedEdge<string>(from, to);
            // Adds the edge if not already in the graph
            if (!graph.ContainsEdge(che))
            {
                graph.AddEdge(che);
            }
        }

        return graph;
    }
}
