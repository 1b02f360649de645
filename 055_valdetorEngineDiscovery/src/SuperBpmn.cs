/*
 * Models a process graph as sets of nodes (start and end events, activities, gates) and directed
 * edges, and exports it as BPMN 2.0 definitions. ToBpmn20 mirrors the nodes and edges into an
 * MSAGL geometry graph and runs a layered Sugiyama layout. It then shifts every coordinate into
 * positive space and emits process flow elements alongside matching diagram shapes and edges.
 * Dictionaries tie each model node and edge to its geometry object and its BPMN element. Lookup
 * helpers find the start and end events by type and walk the graph breadth first, and
 * SaveToXmlFile writes the serialized export to disk.
 */
using valdetor.Engine.Discovery.Bpmn;
using Bpmn = valdetor.Engine.Discovery.Bpmn;
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Layout.Layered;
using System.Text;
using System.Xml.Serialization;

public class SuperBpmn
{
    /// <summary>
    /// These sizes set the MSAGL bounding boxes, which are later copied straight into the BPMN
    /// Bounds. Changing them alters both layout spacing and the exported shape sizes.
    /// </summary>
    private const int CircleSize = 20;
    private const int DiamondSize = 25;
    private const int RetangleWitdh = 100;
    private const int RetangleHeight = 40;

    /// <summary>
    /// Node and Edge do not override equality, so set membership is by reference. Two distinct Edge
    /// objects with the same ends can therefore both be present.
    /// </summary>
    public HashSet<Node> Nodes { get; set; } = new HashSet<Node>();
    public HashSet<Edge> Edges { get; set; } = new HashSet<Edge>();

    public SuperBpmn()
    {
    }

    /// <summary>
    /// Scans every edge on each call and compares endpoints by reference. The result is copied to
    /// an array, so later changes to Edges do not alter it.
    /// </summary>
    public IEnumerable<Edge> GetOutgoingEdges(Node node)
    {
        return Edges.Where(e => e.From == node).ToArray();
    }

    public IEnumerable<Edge> GetIncomingEdges(Node node)
    {
        return Edges.Where(e => e.To == node).ToArray();
    }

    /// <summary>
    /// First throws InvalidOperationException when no StartEvent is present. If several are
    /// present, whichever the hash set enumerates first is returned.
    /// </summary>
    public Node GetStartEvent()
    {
        return Nodes.Where(n => n is StartEvent).First();
    }

    /// <summary>
    /// Runs lazily from the start event. A node may be enqueued several times, but the visited set
    /// yields it once, so cycles end. Nodes unreachable from the start event are never yielded.
    /// </summary>
    public IEnumerable<Node> BreadthFirstIterator()
    {
        var visited = new HashSet<Node>();
        var queue = new Queue<Node>();

        queue.Enqueue(GetStartEvent());

        while (queue.Count > 0)
        {
            var node = queue.Dequeue();

            if (!visited.Contains(node))
            {
                visited.Add(node);

                foreach (var outgoingEdge in GetOutgoingEdges(node))
                {
                    queue.Enqueue(outgoingEdge.To);
                }
                yield return node;
            }
        }
    }

    /// <summary>
    /// Edges are grouped by source node in breadth-first order, so edges leaving unreachable nodes
    /// are not printed.
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.AppendLine("Edges:");

        foreach (var node in BreadthFirstIterator())
        {
            foreach (var edge in GetOutgoingEdges(node))
            {
                sb.AppendLine($"From: ({edge.From}), To: ({edge.To})");
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// A null or empty borderLabel falls back to a default pool name. Orientation affects only the
    /// layout rotation and the pool's isHorizontal flag.
    /// </summary>
    public tDefinitions ToBpmn20(string borderLabel, 
        BPMNDiagramOrientation diagramOrientation = BPMNDiagramOrientation.Horizontal)
    {
        // visuals

        // mapping: SuperBpmn -> GeometryGraph
        var nodeMapping = new Dictionary<Node, Microsoft.Msagl.Core.Layout.Node>();
        // Both mappings are read after layout: nodeMapping supplies each shape's bounding box and
        // edgeMapping supplies each edge's routed curve ends.
        var edgeMapping = new Dictionary<Edge, Microsoft.Msagl.Core.Layout.Edge>();

        // creating GeometryGraph

        var graph = new Microsoft.Msagl.Core.Layout.GeometryGraph();

        // Built once before the loop, so every StartEvent in Nodes maps to this same geometry node
        // (and every EndEvent to endEvent).
        var startEvent = new Microsoft.Msagl.Core.Layout.Node()
        {
            BoundaryCurve = CurveFactory.CreateCircle(CircleSize, new Microsoft.Msagl.Core.Geometry.Point())
        };

        var endEvent = new Microsoft.Msagl.Core.Layout.Node()
        {
            BoundaryCurve = CurveFactory.CreateCircle(CircleSize, new Microsoft.Msagl.Core.Geometry.Point())
        };

        foreach (var superNode in Nodes)
        {
            // Events become circles, activities rounded rectangles and gates diamonds. Any other
            // Node type, including the bare Node base, throws.
            var geometryNode = superNode switch
            {
                StartEvent => startEvent,
                EndEvent => endEvent,
                Activity => new Microsoft.Msagl.Core.Layout.Node()
                {
                    BoundaryCurve = CurveFactory.CreateRectangleWithRoundedCorners(RetangleWitdh, RetangleHeight, 14, 14, new Microsoft.Msagl.Core.Geometry.Point())
                },
                Gate => new Microsoft.Msagl.Core.Layout.Node()
                {
                    BoundaryCurve = CurveFactory.CreateDiamond(DiamondSize, DiamondSize, new Microsoft.Msagl.Core.Geometry.Point())
                },
                _ => throw new Exception($"Unknown node type: {superNode.GetType()}")
            };
            graph.Nodes.Add(geometryNode);
            nodeMapping[superNode] = geometryNode;
        }

        foreach (var superEdge in Edges)
        {
            // The indexer throws KeyNotFoundException if either end of an edge is not in Nodes, so
            // every edge end must already be a member.
            var geometryEdge = new Microsoft.Msagl.Core.Layout.Edge(nodeMapping[superEdge.From], nodeMapping[superEdge.To]);
            graph.Edges.Add(geometryEdge);
            edgeMapping[superEdge] = geometryEdge;
        }

        // generating layout of the diagram
        var settings = new SugiyamaLayoutSettings();
        // A rotation of π/2 gives a quarter turn for horizontal output; the vertical branch
        // rotates by π instead.
        if (diagramOrientation == BPMNDiagramOrientation.Horizontal)
        {
            settings.Transformation = Microsoft.Msagl.Core.Geometry.Curves.PlaneTransformation.Rotation(Math.PI / 2);
        }
        else // Vertical
        {
            settings.Transformation = Microsoft.Msagl.Core.Geometry.Curves.PlaneTransformation.Rotation(Math.PI); //mirroring horizontally
        }

        var layout = new LayeredLayout(graph, settings);
        // Run places node boundary curves and routes edge curves. The extent pass below reads
        // those results, so it must follow Run.
        layout.Run();

        // moving diagram to a new location after layout
        // diagram elements are referenced to the positive X-axis and the positive Y-Axis
        // page's top left corner is (0,0)
        double left = double.MaxValue;
        double bottom = double.MaxValue;
        double right = double.MinValue;
        double top = double.MinValue;
        foreach (var node in nodeMapping.Values)
        {
            left = Math.Min(left, node.BoundaryCurve.BoundingBox.Left);
            bottom = Math.Min(bottom, node.BoundaryCurve.BoundingBox.Bottom);
            right = Math.Max(right, node.BoundaryCurve.BoundingBox.Right);
            top = Math.Max(top, node.BoundaryCurve.BoundingBox.Top);
        }
        foreach (var edge in edgeMapping.Values)
        {
            left = Math.Min(left, edge.Curve.Start.X);
            left = Math.Min(left, edge.Curve.End.X);
            bottom = Math.Min(bottom, edge.Curve.Start.Y);
            bottom = Math.Min(bottom, edge.Curve.End.Y);

            right = Math.Max(right, edge.Curve.Start.X);
            right = Math.Max(right, edge.Curve.End.X);
            top = Math.Max(top, edge.Curve.Start.Y);
            top = Math.Max(top, edge.Curve.End.Y);
        }
        var margin = 50;
        // For example, left = -30 gives xTranslation 130, so the leftmost point lands at 100 and
        // the border at 50. With left = 20, xTranslation is 120, the leftmost point lands at 140
        // and the border at 90.
        var xTranslation = Math.Abs(left) + 2 * margin;
        var yTranslation = Math.Abs(bottom) + 2 * margin;

        var diagramLeft = left + xTranslation - margin;
        var diagramBottom = bottom + yTranslation - margin;
        // The pool spans the content extent plus one margin on each side. Placed at
        // diagramLeft/diagramBottom, it encloses every shape with 50 units to spare.
        var diagramWidth = right - left + 2 * margin;
        var diagramHeight = top - bottom + 2 * margin;

        // visuals to BPMN 2.0 XML

        // Creating root BPMN element
        var processId = $"Process_{Guid.NewGuid()}";
        var collaborationId = $"Collaboration_{Guid.NewGuid()}";

        var process = new tProcess()
        {
            id = processId
        };
        var flowElements = new List<tFlowElement>();

        // Creating a collaboration element with one participant
        var collaboration = new tCollaboration()
        {
            id = collaborationId
        };
        var participants = new List<tParticipant>();

        // Adding a participant to the collaboration
        var participant = new tParticipant()
        {
            id = $"Participant_{Guid.NewGuid()}",
            name = !String.IsNullOrEmpty(borderLabel) ? borderLabel : "valdetor BPMN",
            processRef = new System.Xml.XmlQualifiedName(processId)
        };

        participants.Add(participant);

        collaboration.participant = participants.ToArray();

        // Creating visual elements for the collaboration
        var bpmnDiagram = new BPMNDiagram();
        // The plane references the collaboration rather than the process, so the diagram is drawn
        // as the pool containing the process.
        var bpmnPlane = new BPMNPlane()
        {
            bpmnElement = new System.Xml.XmlQualifiedName(collaborationId)
        };
        bpmnDiagram.BPMNPlane = bpmnPlane;
        var diagramElements = new List<DiagramElement>();

        // Creating a shape for the participant border
        var border = new BPMNShape()
        {
            bpmnElement = new System.Xml.XmlQualifiedName(participant.id),
            Bounds = new Bounds()
            {
                x = diagramLeft,
                y = diagramBottom,
                width = diagramWidth,
                height = diagramHeight
            },
            BPMNLabel = new BPMNLabel()
        };

        // isHorizontalSpecified is required because the XML serializer otherwise omits
        // isHorizontal. For horizontal orientation both are left unset.
        if (diagramOrientation == BPMNDiagramOrientation.Vertical) //convention: HORIZONTAL lane is actually vertical
        {
            border.isHorizontal = true;
            border.isHorizontalSpecified = true;
        }

        diagramElements.Add(border);

        // superToBpmnNode is keyed by BPMN element and bpmnToSuperNode by model node. The
        // sequence-flow loop reads ids through bpmnToSuperNode.
        var superToBpmnNode = new Dictionary<tBaseElement, Node>();
        var bpmnToSuperNode = new Dictionary<Node, tBaseElement>();

        // Start and end events get the fixed ids startEvent and endEvent; every other element gets
        // a GUID-based id. AND, OR and XOR gates map to parallel, inclusive and exclusive
        // gateways.
        foreach (var superNode in Nodes)
        {
            // creating process flow elements

            tFlowElement element = superNode switch
            {
                StartEvent => new Bpmn.tStartEvent() { id = "startEvent" },
                EndEvent => new Bpmn.tEndEvent() { id = "endEvent" },
                Activity => new Bpmn.tTask()
                {
                    name = (superNode as Activity).Name,
                    id = $"activity_{Guid.NewGuid()}"
                },
                Gate => (superNode as Gate).GateType switch
                {
                    Gate.GateTypeEnum.AND => new Bpmn.tParallelGateway()
                    {
                        id = $"andGate_{Guid.NewGuid()}"
                    },
                    Gate.GateTypeEnum.OR => new Bpmn.tInclusiveGateway()
                    {
                        id = $"orGate_{Guid.NewGuid()}"
                    },
                    Gate.GateTypeEnum.XOR => new Bpmn.tExclusiveGateway()
                    {
                        id = $"xorGate_{Guid.NewGuid()}"
                    },
                    _ => throw new Exception($"Unknown gate type: {(superNode as Gate).GateType}")
                },
                _ => throw new Exception($"Unknown node type: {superNode.GetType()}")
            };

            // creating visual element
            var shape = new BPMNShape()
            {
                bpmnElement = new System.Xml.XmlQualifiedName(element.id),
                Bounds = new Bounds()
                {
                    x = nodeMapping[superNode].BoundaryCurve.BoundingBox.Left + xTranslation,
                    y = nodeMapping[superNode].BoundaryCurve.BoundingBox.Bottom + yTranslation,
                    width = nodeMapping[superNode].BoundaryCurve.BoundingBox.Width,
                    height = nodeMapping[superNode].BoundaryCurve.BoundingBox.Height
                },
                BPMNLabel = new BPMNLabel()
            };

            // The flow element goes into the process and its shape into the plane. They are linked
            // only by element.id, held in the shape's bpmnElement.
            flowElements.Add(element);
            diagramElements.Add(shape);

            superToBpmnNode[element] = superNode;
            bpmnToSuperNode[superNode] = element;
        }

        // Edges are handled after all nodes, so both endpoint ids already exist in
        // bpmnToSuperNode.
        foreach (var superEdge in Edges)
        {
            // creating process flow elements
            var sequenceFlow = new tSequenceFlow()
            {
                id = $"sequenceFlow_{Guid.NewGuid()}",
                sourceRef = bpmnToSuperNode[superEdge.From].id,
                targetRef = bpmnToSuperNode[superEdge.To].id
            };

            // creating visual edge
            var edge = new BPMNEdge()
            {
                bpmnElement = new System.Xml.XmlQualifiedName(sequenceFlow.id),
                waypoint = new Bpmn.Point[] {
                    new Bpmn.Point()
                    {
                        // Each edge is exported as two waypoints, the routed curve's start and
                        // end, shifted by the same translation as the shapes. Intermediate route
                        // points are not written.
                        x = edgeMapping[superEdge].Curve.Start.X + xTranslation,
                        y = edgeMapping[superEdge].Curve.Start.Y + yTranslation
                    },
                    new Bpmn.Point()
                    {
                        x = edgeMapping[superEdge].Curve.End.X + xTranslation,
                        y = edgeMapping[superEdge].Curve.End.Y + yTranslation
                    }
                }
            };

            // updating incoming and outgoing flows for gates
            if (superEdge.From is Gate)
            {
                // This is the gateway created for the gate in the node loop. Its outgoing array
                // starts null, is set to empty, and gains one flow id per edge, so three outgoing
                // edges give three references in Edges enumeration order.
                var gateNode = bpmnToSuperNode[superEdge.From] as tGateway;
                gateNode.outgoing ??= [];
                gateNode.outgoing = gateNode.outgoing.Concat([new System.Xml.XmlQualifiedName(sequenceFlow.id)]).ToArray();
            }
            // Only gateways receive incoming and outgoing lists; tasks and events are linked
            // solely by sourceRef and targetRef.
            if (superEdge.To is Gate)
            {
                var gateNode = bpmnToSuperNode[superEdge.To] as tGateway;
                gateNode.incoming ??= [];
                gateNode.incoming = gateNode.incoming.Concat([new System.Xml.XmlQualifiedName(sequenceFlow.id)]).ToArray();
            }

            flowElements.Add(sequenceFlow);
            diagramElements.Add(edge);
        }


        // Arrays are assigned once both loops have finished, because the serializable types hold
        // arrays rather than lists.
        process.flowElement = flowElements.ToArray();
        bpmnPlane.DiagramElement1 = diagramElements.ToArray();

        // Creating the root definitions element
        var definitions = new tDefinitions
        {
            rootElement = [collaboration, process],
            BPMNDiagram = [bpmnDiagram]
        };
        return definitions;
    }

    ////HELP methods for converting SuperBpmnType2 into functionally equivalent variant without SILENT activities

    public IEnumerable<Node> GetStartNodes()
    {
        //first node can not be SILENT activity
        var startEvent = GetStartEvent();
        // Returns the targets of the start event's edges, skipping edges that point to a start
        // event. A target appears once per edge, and a missing start event throws as in
        // GetStartEvent.
        return GetOutgoingEdges(startEvent).Where(e=>(e.To is not StartEvent)).Select(e=>e.To);
    }

    public Node GetEndEvent()
    {
        // Throws when no EndEvent exists; with several, the first enumerated one is returned.
        return Nodes.Where(n => n is EndEvent).First();
    }

    public IEnumerable<Node> GetEndNodes()
    {
        var endEvent = GetEndEvent();
        // Returns the sources of edges into the end event, skipping edges that come from an end
        // event.
        return GetIncomingEdges(endEvent).Where(e => (e.From is not EndEvent)).Select(e => e.From);
    }

    /// <summary>
    /// True only for exactly two nodes, each a start or end event. Edges are not checked, and both
    /// nodes may be of the same kind.
    /// </summary>
    public bool IsSilentActivity()
    {
        if (Nodes.Count == 2)
        {
            bool result = Nodes.All(n =>
            {
                if (n is StartEvent)
                    return true;
                else if (n is EndEvent)
                    return true;

                return false;
            });

            return result;
        }

        return false;
    }

    /// <summary>
    /// True for a graph with no nodes and no edges. It is also true for exactly one start event,
    /// one end event and a single edge from the start to the end.
    /// </summary>
    public bool IsEmpty_chatGPT()
    {
        // Check if there are no nodes and no edges at all
        if (Nodes.Count == 0 && Edges.Count == 0)
        {
            return true;
        }

        // Check if the graph contains only a startEvent and an endEvent
        // and no activities or other elements
        if (Nodes.Count == 2 && Edges.Count == 1)
        {
            var startEvent = Nodes.OfType<StartEvent>().FirstOrDefault();
            var endEvent = Nodes.OfType<EndEvent>().FirstOrDefault();

            // If both nodes are start events, endEvent is null and the check fails. The only edge
            // must run from start to end.
            if (startEvent != null && 
                endEvent != null && 
                Edges.FirstOrDefault() is Edge edge && 
                edge.From == startEvent && 
                edge.To == endEvent)
            {
                return true;
            }
        }

        return false; // If neither condition is met, return false
    }

    public void SaveToXmlFile(string filename)
    {
        // The empty label selects ToBpmn20's default pool name, with horizontal orientation.
        // WriteAllText replaces any existing file.
        var xml = ToBpmn20("").ToXmlString();
        File.WriteAllText(filename, xml);
    }

    /// <summary>
    /// Empty base type, identified by reference. ToBpmn20 throws for any node that is not one of
    /// the four subclasses below.
    /// </summary>
    public class Node
    {
    }

    public class Edge
    {
        /// <summary>
        /// Both ends must be set in the object initializer, and both must be members of Nodes for
        /// ToBpmn20's lookups to succeed.
        /// </summary>
        public required Node From { get; set; }
        public required Node To { get; set; }
    }

    #region Node types

    public class Activity : Node
    {
        public required string Name { get; set; }

        public override string ToString()
        {
            return "Activity: " + Name;
        }
    }

    public class Gate : Node
    {
        /// <summary>
        /// ToBpmn20 maps these values to parallel, inclusive and exclusive gateways; any other
        /// value cast to this enum throws there.
        /// </summary>
        public enum GateTypeEnum
        {
            AND,
            OR,
            XOR
        }

        public required GateTypeEnum GateType { get; set; }

        public override string ToString()
        {
            return $"Gate: {GateType}";
        }

    }

    /// <summary>
    /// GetStartEvent, and through it BreadthFirstIterator and GetStartNodes, locate the graph's
    /// entry by this type.
    /// </summary>
    public class StartEvent : Node
    {
        public override string ToString()
        {
            return "StartEvent";
        }
    }
    public class EndEvent : Node
    {
        public override string ToString()
        {
            return "EndEvent";
        }
    }

    #endregion
}
