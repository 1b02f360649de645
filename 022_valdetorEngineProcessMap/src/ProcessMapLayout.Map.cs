using valdetor.Engine.Model.Super;
using System;
using System.Linq;
using System.Text;

namespace valdetor.Engine.ProcessMap
{
	public partial class ProcessMapLayout
	{
		/// <summary>
		/// The edge segments of the map; an edge that spans several ranks is one segment per rank step,
		/// all with the edge's EdgeId and numbered by SegmentIndex.
		/// </summary>
		public ProcessMapEdge[] Edges { get; set; } = Array.Empty<ProcessMapEdge>();

		/// <summary>
		/// The cases the map was drawn from.
		/// </summary>
		public SuperCaseView CaseView { get; set; }

		/// <summary>
		/// The node the whole edge starts from: the source of its first segment.
		/// </summary>
		public ProcessMapNode GetRealSourceNode(ProcessMapEdge edge)
		{
			if (edge == null)
				return null;
			return Edges.Where(e => e.EdgeId == edge.EdgeId).OrderBy(e => e.SegmentIndex).FirstOrDefault()?.Source ?? edge.Source;
		}

		/// <summary>
		/// The node the whole edge ends at: the target of its last segment.
		/// </summary>
		public ProcessMapNode GetRealTagetNode(ProcessMapEdge edge)
		{
			if (edge == null)
				return null;
			return Edges.Where(e => e.EdgeId == edge.EdgeId).OrderBy(e => e.SegmentIndex).LastOrDefault()?.Target ?? edge.Target;
		}

		/// <summary>
		/// The nodes and edge segments as text, one a line, for error reports.
		/// </summary>
		public string CreateDebugTextInfo()
		{
			var sb = new StringBuilder();
			sb.AppendLine($"Nodes: {Nodes.Length}");
			foreach (var node in Nodes.OrderBy(n => n.Rank).ThenBy(n => n.Order))
				sb.AppendLine($"  {node.Name} [{node.NodeType}] rank {node.Rank} order {node.Order} cases {node.CaseCount} events {node.EventCount}{(node.Hidden ? " hidden" : "")}");
			sb.AppendLine($"Edges: {Edges.Length}");
			foreach (var edge in Edges.OrderBy(e => e.EdgeId).ThenBy(e => e.SegmentIndex))
				sb.AppendLine($"  {edge.SegmentId} {edge.EdgeAsText} cases {edge.CaseCount}{(edge.Hidden ? " hidden" : "")}");
			return sb.ToString();
		}
	}
}
