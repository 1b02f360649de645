using valdetor.Engine.Model.Super;
using QuikGraph;
using QuikGraph.Algorithms.ConnectedComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace valdetor.Engine.Discovery.InductiveMiner
{
    /// <summary>
    /// Extension helpers over ILog that read Traces lazily; several methods enumerate Traces more
    /// than once, so a log whose Traces is a one-shot sequence gives wrong counts.
    /// </summary>
    public static class ILogExtensions
    {
        /// <summary>
        /// Calculates a DFG from a log. It returns a directed graph and a set of start and end activities.
        /// </summary>
        /// <typeparam name="TVertex"></typeparam>
        /// <param name="log"></param>
        /// <returns></returns>
        public static (IVertexAndEdgeListGraph<TVertex, IEdge<TVertex>> dfg, ISet<TVertex> startNodes, ISet<TVertex> endNodes) CalculateDfg<TVertex>(this ILog<TVertex> log)
        {
            AdjacencyGraph<TVertex, IEdge<TVertex>> digraph = new AdjacencyGraph<TVertex, IEdge<TVertex>>();
            HashSet<TVertex> startNodes = new HashSet<TVertex>();
            HashSet<TVertex> endNodes = new HashSet<TVertex>();

            // iterate over the log
            foreach (IEnumerable<TVertex> trace in log.Traces)
            {
                // Empty traces are skipped, so they add no start or end activity and no vertex; a
                // log of only empty traces yields an empty graph and empty sets.
                if (trace.Count() == 0)
                {
                    continue;
                }

                startNodes.Add(trace.First());

                endNodes.Add(trace.Last());

                // The first event of each trace has no previous event, so it gets no incoming edge.
                TVertex previousVertex = default;
                bool hasPrevious = false;
                foreach (TVertex vertex in trace)
                {
                    // create a vertex if it's not yet present in the dfg
                    if (!digraph.ContainsVertex(vertex))
                    {
                        digraph.AddVertex(vertex);
                    }

                    if (hasPrevious)
                    {
                        // an edge between the vertex and the previous vertex
                        if (digraph.TryGetEdge(previousVertex, vertex, out IEdge<TVertex> edge))
                        {
                            // Every edge in this graph is created as a TaggedEdge with an int tag,
                            // so the cast holds as long as edges are only added here.
                            TaggedEdge<TVertex, int> taggedEdge = edge as TaggedEdge<TVertex, int>;
                            // The tag is read-only once built, so the count is bumped by replacing
                            // the edge: seeing a then b three times leaves one edge a to b with
                            // tag 3.
                            digraph.RemoveEdge(edge);
                            digraph.AddEdge(new TaggedEdge<TVertex, int>(previousVertex, vertex, taggedEdge.Tag + 1));
                        }

                        // edge does not exist
                        else
                        {
                            digraph.AddEdge(new TaggedEdge<TVertex, int>(previousVertex, vertex, 1));
                        }
                    }

                    previousVertex = vertex;
                    hasPrevious = true;
                }
            }

            // The graph, start set and end set are built together; each edge tag counts how often
            // its source was directly followed by its target across all traces.
            return (digraph, startNodes, endNodes);
        }

        /// <summary>
        /// Whether the traces (i.e., sequences) of two Ilogs (i.e., a collection of event sequences) are equal.
        /// </summary>
        /// <param name="log1"></param>
        /// <param name="log2"></param>
        /// <typeparam name="TVertex"></typeparam>
        /// <returns></returns>
        public static bool IsEqual<TVertex>(this ILog<TVertex> log1, ILog<TVertex> log2)
        {
            // Order matters: traces are compared position by position, so the same traces in
            // another order are not equal.
            if (log1.Traces.Count() != log2.Traces.Count())
            {
                return false;
            }

            // ElementAt re-walks Traces on every step, so this loop is quadratic in the number of
            // traces for non-indexed sequences.
            for (int i = 0; i < log1.Traces.Count(); ++i)
            {
                if (!log1.Traces.ElementAt(i).SequenceEqual(log2.Traces.ElementAt(i)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Retrieves the activities from a log as a HashSet.
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public static IEnumerable<TVertex> GetActivities<TVertex>(this ILog<TVertex> log)
        {
            HashSet<TVertex> result = new HashSet<TVertex>();
            foreach (IEnumerable<TVertex> trace in log.Traces)
            {
                foreach (TVertex vertex in trace)
                {
                    _ = result.Add(vertex);
                }
            }

            return result;
        }

        /// <summary>
        /// Generates a dot representation of the given log, that can be converted to
        /// an image using tools like dot.
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public static string ToDot<TVertex>(this ILog<TVertex> log)
        {
            (IVertexAndEdgeListGraph<TVertex, IEdge<TVertex>> digraph, ISet<TVertex> startNodes, ISet<TVertex> endNodes) = log.CalculateDfg();
            StringBuilder result = new StringBuilder();
            _ = result.AppendLine("digraph {");

            // The start and end names are plain dot identifiers, so an activity named start or end
            // would merge with these nodes only if written unquoted; activities are always quoted
            // below.
            _ = result.AppendLine("start [shape=circle, fillcolor=orange, style=filled];");

            _ = result.AppendLine("end [shape=circle, fillcolor=orange, style=filled];");

            // vertices
            List<string> vertices = new List<string>();
            foreach (TVertex vertex in digraph.Vertices)
            {
                // Vertex text is inserted unescaped, so an activity containing a double quote
                // breaks the dot output.
                vertices.Add($"\"{vertex}\";");
            }
            // Lines are sorted so the output text is stable regardless of hash set and graph
            // enumeration order.
            vertices.Sort();
            foreach (string s in vertices)
            {
                _ = result.AppendLine(s);
            }

            // edges
            List<string> edges = new List<string>();
            foreach (IEdge<TVertex> edge in digraph.Edges)
            {
                // Relies on CalculateDfg only producing int-tagged edges; any other edge type
                // makes taggedEdge null here.
                TaggedEdge<TVertex, int> taggedEdge = edge as TaggedEdge<TVertex, int>;
                edges.Add($"\"{edge.Source}\" -> \"{edge.Target}\" [label=\"{taggedEdge.Tag}\"];");
            }
            edges.Sort();
            foreach (string edge in edges)
            {
                _ = result.AppendLine(edge);
            }

            //start nodes
            List<string> starts = new List<string>();
            foreach (TVertex vertex in startNodes)
            {
                starts.Add($"start -> \"{vertex}\";");
            }
            starts.Sort();
            foreach (string s in starts)
            {
                _ = result.AppendLine(s);
            }

            // end nodes
            List<string> ends = new List<string>();
            foreach (TVertex vertex in endNodes)
            {
                ends.Add($"\"{vertex}\" -> end;");
            }
            ends.Sort();
            foreach (string s in ends)
            {
                _ = result.AppendLine(s);
            }

            _ = result.AppendLine("}");
            return result.ToString();
        }

        /// <summary>
        /// To string, each trace is separated by commas and each list is started by &lt; and ended by &gt;.
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public static string ToString<TVertex>(this ILog<TVertex> log)
        {
            // Null activities print as "null"; an empty log prints as "{}" and an empty trace as "
            // <> ".
            return "{" + string.Join(",", log.Traces.Select(t => " <" + string.Join(",", t.Select(a => a?.ToString() ?? "null")) + "> ")) + "}";
        }

        /// <summary>
        /// Converts the log to a CSV string.
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public static string ToCsvString<TVertex>(this ILog<TVertex> log)
        {
            StringBuilder result = new StringBuilder();
            // Case ids are the zero-based trace positions; activity text is not quoted, so a comma
            // inside an activity shifts the columns.
            _ = result.AppendLine("Case,Activity");
            for (int i = 0; i < log.Traces.Count(); ++i)
            {
                IEnumerable<TVertex> trace = log.Traces.ElementAt(i);
                // Empty traces write no rows, so their case ids are absent from the CSV.
                for (int j = 0; j < trace.Count(); ++j)
                {
                    _ = result.AppendLine($"{i},{trace.ElementAt(j)}");
                }
            }

            return result.ToString();
        }
    }
}
