/*
 * Record of debug nodes, edges and log lines; only ProcessMapLogInfo starts non-null, so Nodes and
 * Edges need assigning.
 */
using System.Collections.Generic;

namespace valdetor.Super.ProcessMap
{
    public record ProcessMapLayoutDebugInformation
    {
        public List<ProcessMapDebugNode> Nodes { get; set; }

        public List<ProcessMapDebugEdge> Edges { get; set; }

        public List<string> ProcessMapLogInfo { get; set; } = new List<string>();
    }
}
