using System.Xml.Linq;

namespace valdetor.Studio.CoPilot.Services
{
	/// <summary>
	/// Adds the diagram part (BPMNDiagram with shapes, edges and bounds) to BPMN 2.0 XML that holds
	/// only process semantics. Any diagram already in the XML is replaced. Nodes are laid out left to
	/// right by their distance from the start along the sequence flows; a pool gets a shape around
	/// the nodes of its process.
	/// </summary>
	public static class BpmnDiCompleter
	{
		private static readonly XNamespace Bpmn = "http://www.omg.org/spec/BPMN/20100524/MODEL";
		private static readonly XNamespace BpmnDi = "http://www.omg.org/spec/BPMN/20100524/DI";
		private static readonly XNamespace Dc = "http://www.omg.org/spec/DD/20100524/DC";
		private static readonly XNamespace Di = "http://www.omg.org/spec/DD/20100524/DI";

		private const double ColumnWidth = 180, RowHeight = 120, Margin = 60;

		public static string Complete(string xml)
		{
			var doc = XDocument.Parse(xml);
			var definitions = doc.Root ?? throw new InvalidOperationException("The BPMN XML has no root element.");
			definitions.Elements(BpmnDi + "BPMNDiagram").Remove();

			var collaboration = definitions.Element(Bpmn + "collaboration");
			var plane = new XElement(BpmnDi + "BPMNPlane",
				new XAttribute("id", "BPMNPlane_1"),
				new XAttribute("bpmnElement", (string?)collaboration?.Attribute("id")
					?? (string?)definitions.Element(Bpmn + "process")?.Attribute("id") ?? ""));

			var bounds = new Dictionary<string, (double X, double Y, double W, double H)>();
			var offsetY = Margin;
			foreach (var process in definitions.Elements(Bpmn + "process"))
			{
				var nodes = process.Elements().Where(IsFlowNode).ToList();
				var flows = process.Elements(Bpmn + "sequenceFlow").ToList();
				var columns = Columns(nodes, flows);
				var rowsUsed = new Dictionary<int, int>();
				double maxBottom = offsetY, maxRight = 0;
				foreach (var node in nodes)
				{
					var id = (string)node.Attribute("id")!;
					var column = columns[id];
					var row = rowsUsed.TryGetValue(column, out var r) ? r : 0;
					rowsUsed[column] = row + 1;
					var (w, h) = Size(node.Name.LocalName);
					var x = Margin * 2 + column * ColumnWidth + (100 - w) / 2;
					var y = offsetY + Margin + row * RowHeight + (80 - h) / 2;
					bounds[id] = (x, y, w, h);
					plane.Add(Shape(id, x, y, w, h, node.Name.LocalName == "exclusiveGateway" ? new XAttribute("isMarkerVisible", "true") : null));
					maxBottom = Math.Max(maxBottom, y + h);
					maxRight = Math.Max(maxRight, x + w);
				}

				var participant = collaboration?.Elements(Bpmn + "participant")
					.FirstOrDefault(p => (string?)p.Attribute("processRef") == (string?)process.Attribute("id"));
				if (participant != null)
				{
					plane.AddFirst(Shape((string)participant.Attribute("id")!, Margin, offsetY,
						Math.Max(maxRight + Margin, 600) - Margin, maxBottom - offsetY + Margin, new XAttribute("isHorizontal", "true")));
				}

				foreach (var flow in flows)
					AddEdge(plane, flow, bounds);
				offsetY = maxBottom + Margin * 2;
			}

			foreach (var flow in collaboration?.Elements(Bpmn + "messageFlow") ?? Enumerable.Empty<XElement>())
				AddEdge(plane, flow, bounds);

			definitions.Add(new XElement(BpmnDi + "BPMNDiagram", new XAttribute("id", "BPMNDiagram_1"), plane));
			return doc.Declaration != null ? doc.Declaration + Environment.NewLine + doc.Root : doc.ToString();
		}

		private static bool IsFlowNode(XElement e)
		{
			var name = e.Name.LocalName;
			return e.Attribute("id") != null && (name.EndsWith("Event") || name.EndsWith("Gateway") || name.EndsWith("Task")
				|| name is "task" or "subProcess" or "callActivity" or "transaction");
		}

		/// <summary>Column of each node: its longest distance from a node without incoming flow.</summary>
		private static Dictionary<string, int> Columns(List<XElement> nodes, List<XElement> flows)
		{
			var ids = nodes.Select(n => (string)n.Attribute("id")!).ToList();
			var outgoing = flows.GroupBy(f => (string?)f.Attribute("sourceRef") ?? "")
				.ToDictionary(g => g.Key, g => g.Select(f => (string?)f.Attribute("targetRef") ?? "").ToList());
			var targets = new HashSet<string>(flows.Select(f => (string?)f.Attribute("targetRef") ?? ""));
			var columns = ids.ToDictionary(id => id, _ => 0);
			var queue = new Queue<string>(ids.Where(id => !targets.Contains(id)));
			if (queue.Count == 0 && ids.Count > 0) queue.Enqueue(ids[0]);
			var visits = new Dictionary<string, int>();
			while (queue.Count > 0)
			{
				var id = queue.Dequeue();
				// A node is revisited at most once per node, so loops in the process end.
				if ((visits[id] = visits.GetValueOrDefault(id) + 1) > ids.Count) continue;
				foreach (var target in outgoing.GetValueOrDefault(id) ?? new List<string>())
				{
					if (columns.ContainsKey(target) && columns[target] < columns[id] + 1 && columns[id] + 1 < ids.Count)
					{
						columns[target] = columns[id] + 1;
						queue.Enqueue(target);
					}
				}
			}
			return columns;
		}

		private static (double W, double H) Size(string type) =>
			type.EndsWith("Event") ? (36, 36) : type.EndsWith("Gateway") ? (50, 50) : (100, 80);

		private static XElement Shape(string id, double x, double y, double w, double h, XAttribute? extra) =>
			new(BpmnDi + "BPMNShape", new XAttribute("id", id + "_di"), new XAttribute("bpmnElement", id), extra,
				new XElement(Dc + "Bounds", new XAttribute("x", x), new XAttribute("y", y), new XAttribute("width", w), new XAttribute("height", h)));

		private static void AddEdge(XElement plane, XElement flow, Dictionary<string, (double X, double Y, double W, double H)> bounds)
		{
			var id = (string?)flow.Attribute("id");
			var source = (string?)flow.Attribute("sourceRef");
			var target = (string?)flow.Attribute("targetRef");
			if (id == null || source == null || target == null || !bounds.TryGetValue(source, out var s) || !bounds.TryGetValue(target, out var t))
				return;
			var edge = new XElement(BpmnDi + "BPMNEdge", new XAttribute("id", id + "_di"), new XAttribute("bpmnElement", id));
			var (sx, sy) = (s.X + s.W, s.Y + s.H / 2);
			var (tx, ty) = (t.X, t.Y + t.H / 2);
			edge.Add(Waypoint(sx, sy));
			if (Math.Abs(sy - ty) > 0.5)
			{
				var midX = tx > sx ? (sx + tx) / 2 : sx + 20;
				edge.Add(Waypoint(midX, sy), Waypoint(midX, ty));
			}
			edge.Add(Waypoint(tx, ty));
			plane.Add(edge);
		}

		private static XElement Waypoint(double x, double y) =>
			new(Di + "waypoint", new XAttribute("x", x), new XAttribute("y", y));
	}
}
