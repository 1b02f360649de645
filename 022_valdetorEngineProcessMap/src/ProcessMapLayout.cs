using Microsoft.Msagl.Core.Geometry;
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Layout.Layered;
using Microsoft.Msagl.Miscellaneous;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.ProcessMap
{
	/// <summary>
	/// The laid-out process map: its nodes placed on a grid of ranks (rows, start at the top) and
	/// orders (slots within a row).
	/// </summary>
	public partial class ProcessMapLayout
	{
		private const double NodeWidth = 160;
		private const double NodeHeight = 40;

		/// <summary>
		/// The nodes of the map, with Rank, Order, X and Y set by <see cref="ArrangeNodes"/>.
		/// </summary>
		public ProcessMapNode[] Nodes { get; set; } = Array.Empty<ProcessMapNode>();

		/// <summary>
		/// Places the nodes with a layered (Sugiyama) layout of the links between them
		/// (AutomaticGraphLayout): each layer becomes a rank, counted from the top, and within a rank the
		/// nodes are numbered from left to right. X is the node's order and Y its rank. Self links are
		/// left out of the layout (they are drawn on the node itself).
		/// </summary>
		public static void ArrangeNodes(IReadOnlyList<ProcessMapNode> nodes, IEnumerable<(ProcessMapNode Source, ProcessMapNode Target)> links)
		{
			ArgumentNullException.ThrowIfNull(nodes);
			if (nodes.Count == 0)
				return;

			var graph = new GeometryGraph();
			var geometryNodes = new Dictionary<ProcessMapNode, Node>();
			foreach (var node in nodes)
			{
				var geometryNode = new Node(CurveFactory.CreateRectangle(NodeWidth, NodeHeight, new Point()), node);
				geometryNodes[node] = geometryNode;
				graph.Nodes.Add(geometryNode);
			}

			var successors = nodes.ToDictionary(node => node, node => new List<ProcessMapNode>());
			foreach (var (source, target) in links ?? Enumerable.Empty<(ProcessMapNode, ProcessMapNode)>())
			{
				if (source == target || source == null || target == null)
					continue;
				if (!geometryNodes.ContainsKey(source) || !geometryNodes.ContainsKey(target))
					throw new ArgumentException($"The link {source.Name} -> {target.Name} joins a node that is not on the map.");
				successors[source].Add(target);
			}

			// Loops are broken the way the cases run: a depth-first walk from the start (then from nodes
			// nothing leads to) turns each link back to a node still on the walk's path upside down, so the
			// start stays on top and a rework link points up instead of pulling its target below it.
			var state = nodes.ToDictionary(node => node, node => 0);
			var roots = nodes.Where(n => n.NodeType == NodeTypeEnum.Start)
				.Concat(nodes.Where(n => !successors.Values.Any(list => list.Contains(n))))
				.Concat(nodes);
			foreach (var root in roots)
			{
				if (state[root] != 0)
					continue;
				var path = new Stack<(ProcessMapNode Node, int Next)>();
				path.Push((root, 0));
				state[root] = 1;
				while (path.Count > 0)
				{
					var (node, next) = path.Pop();
					if (next == successors[node].Count)
					{
						state[node] = 2;
						continue;
					}
					path.Push((node, next + 1));
					var target = successors[node][next];
					if (state[target] == 1)
					{
						graph.Edges.Add(new Edge(geometryNodes[target], geometryNodes[node]));
						continue;
					}
					graph.Edges.Add(new Edge(geometryNodes[node], geometryNodes[target]));
					if (state[target] == 0)
					{
						state[target] = 1;
						path.Push((target, 0));
					}
				}
			}

			LayoutHelpers.CalculateLayout(graph, new SugiyamaLayoutSettings(), null);

			// The layered layout puts the first layer highest (largest Y); one distinct Y is one rank.
			var rows = nodes
				.GroupBy(node => Math.Round(geometryNodes[node].Center.Y, 3))
				.OrderByDescending(row => row.Key)
				.ToList();
			for (int rank = 0; rank < rows.Count; rank++)
			{
				int order = 0;
				foreach (var node in rows[rank].OrderBy(n => geometryNodes[n].Center.X))
				{
					node.Rank = rank;
					node.Order = order++;
					node.X = node.Order;
					node.Y = node.Rank;
				}
			}
		}
	}
}
