using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using valdetor.Engine.Model.Dfg;
using valdetor.Engine.Model.Follows;

namespace valdetor.Engine.Model.Dfg
{
    public class SuperDfg
    {
        /// <summary>
        /// Keeps the passed arrays themselves rather than copies, so later changes to those arrays
        /// show through this graph.
        /// </summary>
        public SuperDfg(SuperNode[] nodes, SuperEdge[] edges)
        {
            Nodes = nodes;
            Edges = edges;
        }

        public SuperNode[] Nodes { get; set; }

        public SuperEdge[] Edges { get; set; }

        /// <summary>
        /// Scans every edge and compares From and To with ordinal, case-sensitive string equality.
        /// An empty edge array gives false.
        /// </summary>
        public bool ContainsEdge(string fromName, string toName)
        {
            foreach (var edge in Edges)
            {
                if (edge.From == fromName && edge.To == toName)
                    return true;
            }

            return false;
        }

        public override string ToString()
        {
            var resultString = new StringBuilder();

            resultString.AppendLine("Nodes");
            resultString.AppendLine("--------------------------");
            foreach (var node in Nodes)
            {
                resultString.AppendLine($"{node.Name}, {node.Count}");
            }

            resultString.AppendLine();
            resultString.AppendLine("Edges");
            resultString.AppendLine("--------------------------");
            foreach (var edge in Edges)
            {
                // A null suffix interpolates as nothing, so only edges whose From equals To get
                // the SelfLoop tag.
                var selfLoop = edge.From == edge.To ? "SelfLoop" : null;
                resultString.AppendLine($"From: {edge.From}, To: {edge.To}, Frequency: {edge.Count} {selfLoop}");
            }

            return resultString.ToString();
        }

        /// <summary>
        /// Helper method to create a GraphViz dot file from the DFG
        /// </summary>
        public string ToDot()
        {
            var resultString = new StringBuilder();

            resultString.AppendLine("digraph {");
            // The start and end nodes are written on every call, even when no edge refers to them.
            resultString.AppendLine("start");
            resultString.AppendLine("end");

            List<string> nodesText = new List<string>();
            foreach (var node in Nodes)
            {
                nodesText.Add("\"" + node.Name + "\";");
            }

            // Sorting the node and edge lines makes the text independent of array order, so the
            // same graph always gives the same dot output.
            nodesText.Sort();

            foreach (var node in nodesText)
            {
                resultString.AppendLine(node);
            }

            List<string> edgesText = new List<string>();
            foreach (var edge in Edges)
            {
                edgesText.Add($"\"{edge.From}\" -> \"{edge.To}\" [label=\"{edge.Count}\"];");
            }

            edgesText.Sort();

            foreach (var edge in edgesText)
            {
                resultString.AppendLine(edge);
            }

            resultString.AppendLine("}");
            return resultString.ToString();
        }
    }
}
