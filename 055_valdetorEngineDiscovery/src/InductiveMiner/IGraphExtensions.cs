using QuikGraph;

namespace valdetor.Engine.Discovery.InductiveMiner;

/// <summary>
/// Provides extension methods for working with graphs
/// - To undirected graph
/// - To dot 
/// </summary>
public static class IGraphExtensions
{
    /// <summary>
    /// Converts a directed graph to an undirected graph (QuikGraph)
    /// </summary>
    /// <param name="graph"></param>
    /// <returns></returns>
    public static IUndirectedGraph<string, IEdge<string>> ToUndirectedGraph(
        this IVertexAndEdgeListGraph<string, IEdge<string>> graph)
    {
        var unDirected = new UndirectedGraph<string, IEdge<string>>();
        foreach (var node in graph.Vertices)
        {
            unDirected.AddVertex(node);
        }

        foreach (var edge in graph.Edges)
        {
            var from = edge.Source;
            var to = edge.Target;
            // The same ordinal swap as in SuperDfgExtensions, so each unordered pair appears once
            // whatever its direction.
            if (string.Compare(@from, to) > 0)
            {
                (from, to) = (to, from);
            }

            var che = new UndirectedEdge<string>(from, to);
            // Adds the edge if not already in the graph
            if (!unDirected.ContainsEdge(che))
            {
                unDirected.AddEdge(che);
            }
        }

        return unDirected;
    }

    /// <summary>
    /// Converts a existing directed graph into a .dot file
    /// </summary>
    /// <param name="graph"></param>
    /// <returns></returns>
    public static string ToDot(this IVertexAndEdgeListGraph<string, IEdge<string>> graph)
    {
        // Vertex names are quoted but not escaped, so a name containing a double quote yields
        // invalid DOT.
        var ret = "digraph {\n";
        foreach (var node in graph.Vertices)
        {
            // Each vertex is emitted even when it has no edges, so isolated activities still show
            // in the diagram.
            ret += $"\"{node}\";\n";
        }

        foreach (var edge in graph.Edges)
        {
            // Repeated string concatenation makes this quadratic in output size for large graphs.
            ret += $"\"{edge.Source}\" -> \"{edge.Target}\";\n";
        }

        ret += "}";
        return ret;
    }
}
