namespace valdetor.BlockViews.Visualization.Bpmn;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using valdetor.BlockViews.Visualization.Export;
using valdetor.BlockViews.Visualization.Shared;
using valdetor.Engine.Discovery.Bpmn.BlockStructured;
using valdetor.Engine.Discovery.InductiveMiner;
using valdetor.SuperLogging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Msagl.Core.Geometry;
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Layout.Layered;
using Point = Microsoft.Msagl.Core.Geometry.Point;

/// <summary>
/// A native Blazor component for rendering BPMN diagrams from process trees.
/// Uses Microsoft MSAGL for layout calculation and renders to SVG.
/// </summary>
public class ValdetorBpmn : ComponentBase, ISvgExportable
{
    #region Parameters

    /// <summary>
    /// Gets or sets the process tree to render as BPMN.
    /// </summary>
    [Parameter]
    public ProcessTreeBaseNode TreeNode { get; set; }

    /// <summary>
    /// Gets or sets the dictionary of activity colors for styling.
    /// </summary>
    [Parameter]
    public Dictionary<string, Color> ActivityColors { get; set; } = new();

    /// <summary>
    /// Gets or sets the maximum length for activity labels before truncation.
    /// </summary>
    [Parameter]
    public int MaxDisplayLength { get; set; } = 15;

    /// <summary>
    /// Gets or sets whether to show pan/zoom controls. Default is true.
    /// </summary>
    [Parameter]
    public bool ShowPanZoomControls { get; set; } = true;

    /// <summary>
    /// Gets or sets the minimum height of the container. Default is "300px".
    /// </summary>
    [Parameter]
    public string MinHeight { get; set; } = "300px";

    #endregion

    #region Private Fields

    private List<BpmnNodeRender> Nodes { get; set; } = new();
    private List<BpmnEdgeRender> Edges { get; set; } = new();
    private string LayoutError { get; set; }

    // Layout tracking
    private double TotalWidth { get; set; }
    private double TotalHeight { get; set; }
    private double StartEventX { get; set; }
    private double StartEventY { get; set; }
    private double EndEventX { get; set; }
    private double EndEventY { get; set; }

    // Layout constants
    private const double ActivityWidth = 100;
    private const double ActivityHeight = 36;
    private const double GatewaySize = 30;
    private const double Padding = 50;

    #endregion

    #region Lifecycle Methods

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        // The error is reset on every parameter change, so a previous failure does not hide a
        // later successful layout.
        LayoutError = null;

        if (TreeNode != null)
        {
            try
            {
                CalculateLayout();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to calculate BPMN layout with MSAGL");
                // Render lists are cleared on failure so that a stale diagram is not drawn
                // together with the error message.
                Nodes.Clear();
                Edges.Clear();
                LayoutError = $"Layout calculation failed: {ex.Message}";
            }
        }
        else
        {
            Nodes.Clear();
            Edges.Clear();
        }
    }

    #endregion

    #region Rendering

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The diagram is drawn only when layout produced nodes. A tree made up entirely of silent
        // activities yields none, so it falls through to the empty-state message even though
        // TreeNode is set.
        if (TreeNode != null && Nodes.Count > 0)
        {
            builder.OpenComponent<PanZoomSvgContainer>(0);
            builder.AddComponentParameter(1, "Width", (double?)TotalWidth);
            builder.AddComponentParameter(2, "Height", (double?)TotalHeight);
            builder.AddComponentParameter(3, "ShowControls", ShowPanZoomControls);
            builder.AddComponentParameter(4, "MinHeight", MinHeight);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(6, "svg");
                content.AddAttribute(7, "width", FormattableString.Invariant($"{TotalWidth}"));
                content.AddAttribute(8, "height", FormattableString.Invariant($"{TotalHeight}"));
                content.AddAttribute(9, "style", "font-family: sans-serif; font-size: 12px;");
                content.AddAttribute(10, "viewBox", FormattableString.Invariant($"0 0 {TotalWidth} {TotalHeight}"));

                // Arrow marker definition
                content.OpenElement(11, "defs");
                // The marker id "arrow-grey" must match ArrowMarkerId on each edge, or the
                // arrowheads will not appear.
                content.OpenComponent<SvgArrowMarker>(12);
                content.AddComponentParameter(13, "MarkerId", "arrow-grey");
                content.AddComponentParameter(14, "Color", "#9CA3AF");
                content.CloseComponent();
                content.CloseElement();

                // Render edges (flow lines)
                foreach (var edge in Edges)
                {
                    // Edges are emitted before nodes so that node shapes paint over the line ends.
                    content.OpenComponent<SvgEdge>(15);
                    content.AddComponentParameter(16, "PathData", edge.PathData);
                    content.AddComponentParameter(17, "StrokeWidth", edge.StrokeWidth);
                    content.AddComponentParameter(18, "Color", edge.Color);
                    content.AddComponentParameter(19, "ShowArrow", true);
                    content.AddComponentParameter(20, "ArrowMarkerId", "arrow-grey");
                    content.CloseComponent();
                }

                // Render start/end events
                content.OpenComponent<SvgStartEndEvent>(21);
                content.AddComponentParameter(22, "CenterX", StartEventX);
                content.AddComponentParameter(23, "CenterY", StartEventY);
                content.AddComponentParameter(24, "Radius", 15.0);
                content.AddComponentParameter(25, "IsStart", true);
                content.CloseComponent();

                content.OpenComponent<SvgStartEndEvent>(27);
                content.AddComponentParameter(28, "CenterX", EndEventX);
                content.AddComponentParameter(29, "CenterY", EndEventY);
                content.AddComponentParameter(30, "Radius", 15.0);
                content.AddComponentParameter(31, "IsStart", false);
                content.CloseComponent();

                // Render nodes (activities and gateways)
                foreach (var node in Nodes)
                {
                    switch (node.NodeType)
                    {
                        case BpmnNodeType.Activity:
                            content.OpenComponent<SvgActivityNode>(32);
                            content.AddComponentParameter(33, "X", node.X);
                            content.AddComponentParameter(34, "Y", node.Y);
                            content.AddComponentParameter(35, "Width", node.Width);
                            content.AddComponentParameter(36, "Height", node.Height);
                            content.AddComponentParameter(37, "Label", node.Label);
                            content.AddComponentParameter(38, "BackgroundColor", node.Color);
                            content.AddComponentParameter(39, "TooltipText", node.Label);
                            content.AddComponentParameter(40, "MaxLabelLength", (int?)MaxDisplayLength);
                            content.CloseComponent();
                            break;

                        case BpmnNodeType.Gateway:
                            content.OpenComponent<SvgGateway>(41);
                            content.AddComponentParameter(42, "X", node.X);
                            content.AddComponentParameter(43, "Y", node.Y);
                            content.AddComponentParameter(44, "Size", node.Width);
                            // Any gateway symbol other than "X" is drawn as a parallel gateway.
                            content.AddComponentParameter(45, "Type", node.GatewaySymbol == "X" ? GatewayType.Exclusive : GatewayType.Parallel);
                            content.CloseComponent();
                            break;
                    }
                }

                content.CloseElement();
            }));
            builder.CloseComponent();
            return;
        }

        if (!string.IsNullOrEmpty(LayoutError))
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "tw-bg-red-50 tw-text-red-700 tw-text-sm tw-text-center tw-py-4 tw-px-2 tw-rounded");
            builder.AddMarkupContent(48, "<i class=\"fas fa-exclamation-triangle tw-mr-2\"></i>\r\n            ");
            builder.AddContent(49, LayoutError);
            builder.CloseElement();
            return;
        }

        builder.AddMarkupContent(50, "<div class=\"tw-text-gray-500 tw-text-sm tw-italic tw-text-center tw-py-4\">\r\n            No process tree available. Build a model from selected variants.\r\n        </div>");
    }

    #endregion

    #region Layout Calculation (BPMN-specific)

    /// <summary>
    /// Calculates the layout for rendering the BPMN diagram using MSAGL.
    /// </summary>
    private void CalculateLayout()
    {
        if (TreeNode == null)
            return;

        // Clear previous render data
        Nodes.Clear();
        Edges.Clear();

        // Create MSAGL GeometryGraph
        var graph = new GeometryGraph();

        // Track node ID mapping (for edge creation)
        var nodeIdCounter = 0;
        var nodeToMsagl = new Dictionary<int, Node>();
        var msaglToNodeInfo = new Dictionary<Node, NodeInfo>();

        // Create start and end event nodes
        var startEvent = new Node { BoundaryCurve = CurveFactory.CreateCircle(15, new Point(0, 0)) };
        var endEvent = new Node { BoundaryCurve = CurveFactory.CreateCircle(15, new Point(0, 0)) };
        graph.Nodes.Add(startEvent);
        graph.Nodes.Add(endEvent);

        // Build the graph recursively from the process tree
        var (entryNodes, exitNodes) = BuildGraphFromTree(TreeNode, graph, ref nodeIdCounter, nodeToMsagl, msaglToNodeInfo);

        // Connect start event to entry nodes
        foreach (var entry in entryNodes)
        {
            graph.Edges.Add(new Edge(startEvent, entry));
        }

        // Connect exit nodes to end event
        foreach (var exit in exitNodes)
        {
            graph.Edges.Add(new Edge(exit, endEvent));
        }

        // Use MSAGL's Sugiyama layered layout for proper left-to-right flow
        var settings = new SugiyamaLayoutSettings
        {
            // Rotate 90 degrees so layers go left-to-right instead of top-to-bottom
            Transformation = PlaneTransformation.Rotation(Math.PI / 2.0)
        };
        var layout = new LayeredLayout(graph, settings);
        layout.Run();

        // Calculate bounding box of all nodes
        var minX = double.MaxValue;
        var minY = double.MaxValue;
        var maxX = double.MinValue;
        var maxY = double.MinValue;

        // graph.Nodes also holds the start and end events, so the bounding box covers them as
        // well.
        foreach (var msaglNode in graph.Nodes)
        {
            var bbox = msaglNode.BoundaryCurve.BoundingBox;
            minX = Math.Min(minX, bbox.Left);
            minY = Math.Min(minY, bbox.Bottom);
            maxX = Math.Max(maxX, bbox.Right);
            maxY = Math.Max(maxY, bbox.Top);
        }

        // Add padding to ensure all nodes are fully visible
        var xShift = -minX + Padding;
        var yShift = -minY + Padding;

        // Extract start/end event positions from MSAGL nodes
        var startBbox = startEvent.BoundaryCurve.BoundingBox;
        // Events are drawn as circles from a center point, so their bounding-box centers are
        // stored rather than a corner.
        StartEventX = startBbox.Center.X + xShift;
        StartEventY = startBbox.Center.Y + yShift;

        var endBbox = endEvent.BoundaryCurve.BoundingBox;
        EndEventX = endBbox.Center.X + xShift;
        EndEventY = endBbox.Center.Y + yShift;

        // Convert MSAGL nodes to our renderable format, applying shift
        foreach (var kvp in msaglToNodeInfo)
        {
            var msaglNode = kvp.Key;
            var nodeInfo = kvp.Value;
            var bbox = msaglNode.BoundaryCurve.BoundingBox;

            var x = bbox.Left + xShift;
            // Boxes are drawn from their minimum-coordinate corner, taken from Left and Bottom.
            // Width and height come straight from the laid-out bounding box.
            var y = bbox.Bottom + yShift;

            Nodes.Add(new BpmnNodeRender
            {
                NodeType = nodeInfo.NodeType,
                X = x,
                Y = y,
                Width = bbox.Width,
                Height = bbox.Height,
                Label = nodeInfo.Label,
                Color = nodeInfo.Color,
                GatewaySymbol = nodeInfo.GatewaySymbol
            });
        }

        // Convert MSAGL edges to our renderable format, applying shift
        foreach (var edge in graph.Edges)
        {
            // Edges for which the layout produced no curve get no path data and are left out of
            // the drawing.
            if (edge.Curve != null)
            {
                var pathData = ConvertMsaglCurveToSvgPath(edge.Curve, xShift, yShift);
                Edges.Add(new BpmnEdgeRender
                {
                    PathData = pathData,
                    Color = "#9CA3AF",
                    StrokeWidth = 2.0
                });
            }
        }

        // Set total dimensions from graph bounding box (shifted)
        TotalWidth = maxX - minX + ActivityWidth;
        TotalHeight = maxY - minY + ActivityWidth;
    }

    /// <summary>
    /// Recursively builds the MSAGL graph from the process tree.
    /// </summary>
    private (List<Node> entryNodes, List<Node> exitNodes) BuildGraphFromTree(
        ProcessTreeBaseNode node,
        GeometryGraph graph,
        ref int nodeIdCounter,
        Dictionary<int, Node> nodeToMsagl,
        Dictionary<Node, NodeInfo> msaglToNodeInfo)
    {
        switch (node)
        {
            case ActivityNode actNode:
                return CreateActivityNode(actNode, graph, ref nodeIdCounter, nodeToMsagl, msaglToNodeInfo);

            case SilentActivityNode:
                // Silent activities don't appear in BPMN - return empty path
                return (new List<Node>(), new List<Node>());

            case OperatorNode opNode:
                return CreateOperatorStructure(opNode, graph, ref nodeIdCounter, nodeToMsagl, msaglToNodeInfo);

            default:
                // Unknown node types throw here. OnParametersSet catches the exception and shows
                // its message as LayoutError instead of a diagram.
                throw new ArgumentException($"Unknown node type: {node.GetType()}");
        }
    }

    /// <summary>
    /// Creates an activity node in the MSAGL graph.
    /// </summary>
    private (List<Node> entryNodes, List<Node> exitNodes) CreateActivityNode(
        ActivityNode actNode,
        GeometryGraph graph,
        ref int nodeIdCounter,
        Dictionary<int, Node> nodeToMsagl,
        Dictionary<Node, NodeInfo> msaglToNodeInfo)
    {
        // Calculate dimensions based on activity label
        var textWidth = actNode.Activity.Length * 7.0;
        // Width grows with the label but is clamped between 100 and 150. A 10-character label
        // gives 70 + 20 = 90, which is raised to 100. A 20-character label gives 160, which is
        // capped at 150.
        var width = Math.Max(ActivityWidth, Math.Min(150, textWidth + 20));
        var height = ActivityHeight;

        // Create MSAGL node
        var msaglNode = new Node
        {
            BoundaryCurve = CurveFactory.CreateRectangleWithRoundedCorners(width, height, 4, 4, new Point(0, 0))
        };

        graph.Nodes.Add(msaglNode);

        // The counter is passed by ref through the whole recursion, so ids stay unique across all
        // subtrees.
        var nodeId = nodeIdCounter++;
        nodeToMsagl[nodeId] = msaglNode;

        // Get activity color
        var color = GetActivityColor(actNode.Activity);

        msaglToNodeInfo[msaglNode] = new NodeInfo
        {
            NodeType = BpmnNodeType.Activity,
            Label = actNode.Activity,
            Color = color
        };

        return (new List<Node> { msaglNode }, new List<Node> { msaglNode });
    }

    /// <summary>
    /// Creates structure for an operator node (Sequence, Exclusive Choice, Concurrency, Loop).
    /// </summary>
    private (List<Node> entryNodes, List<Node> exitNodes) CreateOperatorStructure(
        OperatorNode opNode,
        GeometryGraph graph,
        ref int nodeIdCounter,
        Dictionary<int, Node> nodeToMsagl,
        Dictionary<Node, NodeInfo> msaglToNodeInfo)
    {
        // First, process all operands
        var operands = opNode.Operands.ToList();
        var operandResults = new List<(ProcessTreeBaseNode node, List<Node> entry, List<Node> exit)>();
        var hasSilentOperands = false;

        foreach (var operand in operands)
        {
            var (entry, exit) = BuildGraphFromTree(operand, graph, ref nodeIdCounter, nodeToMsagl, msaglToNodeInfo);
            // An operand that returns neither entry nor exit nodes is a silent subtree. Outside a
            // loop it is not wired in, but it is remembered so the gateway structure can add a skip
            // path. A loop keeps it so that the do and redo positions stay in place.
            if (entry.Count > 0 || exit.Count > 0 || opNode.Operator == ProcessOperatorEnum.Loop)
            {
                operandResults.Add((operand, entry, exit));
            }
            else
            {
                // Silent path detected - treat as empty path
                hasSilentOperands = true;
            }
        }

        // If every operand was silent, the operator itself is silent and reports no nodes. Its
        // parent then treats it the same way, so silence propagates up the tree.
        if (operandResults.All(r => r.entry.Count == 0 && r.exit.Count == 0))
        {
            return (new List<Node>(), new List<Node>());
        }

        switch (opNode.Operator)
        {
            case ProcessOperatorEnum.Sequence:
                return CreateSequenceStructure(operandResults, graph);

            case ProcessOperatorEnum.Concurrency:
                return CreateParallelStructure(operandResults, graph, ref nodeIdCounter, nodeToMsagl, msaglToNodeInfo, "+", hasSilentOperands);

            case ProcessOperatorEnum.ExclusiveChoice:
                return CreateParallelStructure(operandResults, graph, ref nodeIdCounter, nodeToMsagl, msaglToNodeInfo, "X", hasSilentOperands);

            case ProcessOperatorEnum.Loop:
                return CreateLoopStructure(operandResults, graph, ref nodeIdCounter, nodeToMsagl, msaglToNodeInfo);

            default:
                // Unknown operators throw, and the exception is handled the same way as an unknown
                // node type.
                throw new ArgumentException($"Unknown operator: {opNode.Operator}");
        }
    }

    /// <summary>
    /// Creates a sequence structure (nodes in order, no gateways).
    /// </summary>
    private (List<Node> entryNodes, List<Node> exitNodes) CreateSequenceStructure(
        List<(ProcessTreeBaseNode node, List<Node> entry, List<Node> exit)> operands,
        GeometryGraph graph)
    {
        if (operands.Count == 0)
            return (new List<Node>(), new List<Node>());

        if (operands.Count == 1)
        {
            // One visible operand needs no internal edges, so its own entry and exit lists are
            // returned unchanged.
            return (operands[0].entry, operands[0].exit);
        }

        // Connect operands in sequence
        for (int i = 0; i < operands.Count - 1; i++)
        {
            var currentExits = operands[i].exit;
            var nextEntries = operands[i + 1].entry;

            foreach (var exit in currentExits)
            {
                foreach (var entry in nextEntries)
                {
                    // Every exit of one operand is linked to every entry of the next. For example,
                    // 2 exits followed by 3 entries produce 6 edges.
                    graph.Edges.Add(new Edge(exit, entry));
                }
            }
        }

        // The sequence is entered through the first visible operand and left through the last.
        // Silent operands were already dropped, so they leave no gap in the chain.
        return (operands[0].entry, operands[operands.Count - 1].exit);
    }

    /// <summary>
    /// Creates a parallel structure with split and join gateways.
    /// When a silent path exists, also creates a direct edge from split to join (skip edge).
    /// </summary>
    private (List<Node> entryNodes, List<Node> exitNodes) CreateParallelStructure(
        List<(ProcessTreeBaseNode node, List<Node> entry, List<Node> exit)> operands,
        GeometryGraph graph,
        ref int nodeIdCounter,
        Dictionary<int, Node> nodeToMsagl,
        Dictionary<Node, NodeInfo> msaglToNodeInfo,
        string gatewaySymbol,
        bool hasSilentOperands = false)
    {
        if (operands.Count == 0)
            return (new List<Node>(), new List<Node>());

        // A single visible operand with no silent sibling needs no split or join, so its own entry
        // and exit are passed through. With a silent sibling, gateways are still needed to carry
        // the skip edge.
        if (operands.Count == 1 && !hasSilentOperands)
        {
            return (operands[0].entry, operands[0].exit);
        }

        // Create split gateway
        var splitGateway = CreateGatewayNode(graph, ref nodeIdCounter, nodeToMsagl, msaglToNodeInfo, gatewaySymbol);

        // Create join gateway
        var joinGateway = CreateGatewayNode(graph, ref nodeIdCounter, nodeToMsagl, msaglToNodeInfo, gatewaySymbol);

        // Connect gateways to operands
        foreach (var (_, entry, exit) in operands)
        {
            // Split gateway to entry nodes
            foreach (var entryNode in entry)
            {
                graph.Edges.Add(new Edge(splitGateway, entryNode));
            }

            // Exit nodes to join gateway
            foreach (var exitNode in exit)
            {
                graph.Edges.Add(new Edge(exitNode, joinGateway));
            }
        }

        // Add skip edge for silent path (silent/tau path)
        // This represents the scenario where the silent activity path is taken (skipped activity)
        if (hasSilentOperands)
        {
            // The direct split-to-join edge is what the silent operand becomes on screen, since
            // silent nodes get no shape of their own.
            graph.Edges.Add(new Edge(splitGateway, joinGateway));
        }

        // Callers see the whole block only through its two gateways, whatever the operands
        // contain.
        return (new List<Node> { splitGateway }, new List<Node> { joinGateway });
    }

    /// <summary>
    /// Creates a loop structure.
    /// </summary>
    private (List<Node> entryNodes, List<Node> exitNodes) CreateLoopStructure(
        List<(ProcessTreeBaseNode node, List<Node> entry, List<Node> exit)> operands,
        GeometryGraph graph,
        ref int nodeIdCounter,
        Dictionary<int, Node> nodeToMsagl,
        Dictionary<Node, NodeInfo> msaglToNodeInfo)
    {
        if (operands.Count == 0)
            return (new List<Node>(), new List<Node>());

        // Loop has: do (first child) and redo (second child, optional)
        var doChild = operands[0];
        // Without a second operand, the redo part gets empty lists. The loop-back wiring below is
        // then skipped and only split, do and join remain.
        var redoChild = operands.Count > 1 ? operands[1] : (node: null, entry: new List<Node>(), exit: new List<Node>());

        // Create split and join gateways
        var splitGateway = CreateGatewayNode(graph, ref nodeIdCounter, nodeToMsagl, msaglToNodeInfo, "X");
        var joinGateway = CreateGatewayNode(graph, ref nodeIdCounter, nodeToMsagl, msaglToNodeInfo, "X");

        // Connect: split -> do -> join
        foreach (var entry in doChild.entry)
        {
            graph.Edges.Add(new Edge(splitGateway, entry));
        }

        foreach (var exit in doChild.exit)
        {
            graph.Edges.Add(new Edge(exit, joinGateway));
        }

        if (doChild.entry.Count == 0)
        {
            graph.Edges.Add(new Edge(splitGateway, joinGateway));
        }

        // A silent redo child loops straight back from join to split.
        if (redoChild.node != null && redoChild.entry.Count == 0)
        {
            graph.Edges.Add(new Edge(joinGateway, splitGateway));
        }

        // Loop back: join -> redo -> split
        if (redoChild.entry.Count > 0)
        {
            foreach (var entry in redoChild.entry)
            {
                graph.Edges.Add(new Edge(joinGateway, entry));
            }

            foreach (var exit in redoChild.exit)
            {
                graph.Edges.Add(new Edge(exit, splitGateway));
            }
        }

        // As with the parallel block, outer structure connects only to the loop's split and join
        // gateways.
        return (new List<Node> { splitGateway }, new List<Node> { joinGateway });
    }

    /// <summary>
    /// Creates a gateway node (split or join).
    /// </summary>
    private Node CreateGatewayNode(
        GeometryGraph graph,
        ref int nodeIdCounter,
        Dictionary<int, Node> nodeToMsagl,
        Dictionary<Node, NodeInfo> msaglToNodeInfo,
        string gatewaySymbol)
    {
        // Create MSAGL node
        var msaglNode = new Node
        {
            BoundaryCurve = CurveFactory.CreateRectangleWithRoundedCorners(GatewaySize, GatewaySize, 2, 2, new Point(0, 0))
        };

        graph.Nodes.Add(msaglNode);

        var nodeId = nodeIdCounter++;
        nodeToMsagl[nodeId] = msaglNode;

        msaglToNodeInfo[msaglNode] = new NodeInfo
        {
            NodeType = BpmnNodeType.Gateway,
            GatewaySymbol = gatewaySymbol
        };

        return msaglNode;
    }

    /// <summary>
    /// Converts an MSAGL curve to SVG path data, applying coordinate shift.
    /// </summary>
    private string ConvertMsaglCurveToSvgPath(ICurve curve, double xShift, double yShift)
    {
        var sb = new StringBuilder();

        // MSAGL curves are typically geometric primitives or compound curves
        if (curve is LineSegment lineSeg)
        {
            sb.Append(FormattableString.Invariant($"M {lineSeg.Start.X + xShift},{lineSeg.Start.Y + yShift} "));
            sb.Append(FormattableString.Invariant($"L {lineSeg.End.X + xShift},{lineSeg.End.Y + yShift}"));
        }
        else if (curve is Curve compoundCurve)
        {
            // Compound curve consists of multiple segments
            var first = true;
            // Only the first segment opens the path with M. Each later segment continues from
            // where the previous one ended, so only its end point and any control points are
            // written.
            foreach (var segment in compoundCurve.Segments)
            {
                if (first)
                {
                    sb.Append(FormattableString.Invariant($"M {segment.Start.X + xShift},{segment.Start.Y + yShift} "));
                    first = false;
                }

                if (segment is LineSegment seg)
                {
                    sb.Append(FormattableString.Invariant($"L {seg.End.X + xShift},{seg.End.Y + yShift} "));
                }
                else if (segment is CubicBezierSegment bezierSeg)
                {
                    // Convert cubic bezier to quadratic bezier for SVG
                    var controlX = (bezierSeg.Start.X + bezierSeg.End.X) / 2;
                    var controlY = (bezierSeg.Start.Y + bezierSeg.End.Y) / 2;
                    sb.Append(FormattableString.Invariant($"Q {controlX + xShift},{controlY + yShift} {bezierSeg.End.X + xShift},{bezierSeg.End.Y + yShift} "));
                }
                else
                {
                    // Segment kinds not handled above are drawn as a straight line to their end
                    // point.
                    sb.Append(FormattableString.Invariant($"L {segment.End.X + xShift},{segment.End.Y + yShift} "));
                }
            }
        }
        else
        {
            // Fallback: simple line
            sb.Append(FormattableString.Invariant($"M {curve.Start.X + xShift},{curve.Start.Y + yShift} "));
            sb.Append(FormattableString.Invariant($"L {curve.End.X + xShift},{curve.End.Y + yShift}"));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Gets the activity color from the ActivityColors dictionary.
    /// </summary>
    private string GetActivityColor(string activityName)
    {
        if (ActivityColors.TryGetValue(activityName, out var colorStr))
        {
            // Only RGB is kept and alpha is dropped. For example, (255, 128, 0) becomes #FF8000.
            return $"#{colorStr.R:X2}{colorStr.G:X2}{colorStr.B:X2}";
        }
        // Activities without an entry get a null color. The SVG export falls back to #E5E7EB for
        // these.
        return null;
    }

    #endregion

    #region ISvgExportable Implementation

    /// <summary>
    /// Returns the natural (unscaled) dimensions of the BPMN diagram based on calculated layout.
    /// </summary>
    public (double Width, double Height) GetNaturalDimensions() => (TotalWidth, TotalHeight);

    /// <summary>
    /// Renders the BPMN diagram to an SVG string with the specified dimensions.
    /// </summary>
    public string RenderToSvgString(double width, double height)
    {
        // Export uses the same condition as the on-screen view, so both show the empty state in
        // the same cases.
        if (TreeNode == null || Nodes.Count == 0)
            return CreateEmptySvg(width, height, "No process tree available. Build a model from selected variants.");

        var sb = new StringBuilder();

        // SVG header
        sb.AppendLine(FormattableString.Invariant($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{width}\" height=\"{height}\" viewBox=\"0 0 {TotalWidth} {TotalHeight}\" style=\"font-family: sans-serif; font-size: 12px;\">"));

        // Arrow marker definition
        sb.AppendLine("  <defs>");
        // The marker id matches the marker-end reference on every exported path.
        sb.AppendLine("    <marker id=\"arrow-grey\" markerWidth=\"10\" markerHeight=\"7\" refX=\"9\" refY=\"3.5\" orient=\"auto\" markerUnits=\"userSpaceOnUse\">");
        sb.AppendLine("      <polygon points=\"0,0 10,3.5 0,7\" fill=\"#9CA3AF\" />");
        sb.AppendLine("    </marker>");
        sb.AppendLine("  </defs>");

        // Render edges (flow lines)
        foreach (var edge in Edges)
        {
            sb.AppendLine($"  <path d=\"{edge.PathData}\" stroke=\"{edge.Color}\" stroke-width=\"{edge.StrokeWidth}\" fill=\"none\" marker-end=\"url(#arrow-grey)\" />");
        }

        // Render start/end events
        RenderStartEndEvent(sb, StartEventX, StartEventY, 15, true);
        RenderStartEndEvent(sb, EndEventX, EndEventY, 15, false);

        // Render nodes (activities and gateways)
        foreach (var node in Nodes)
        {
            switch (node.NodeType)
            {
                case BpmnNodeType.Activity:
                    RenderActivityNode(sb, node.X, node.Y, node.Width, node.Height,
                        node.Label ?? "", node.Color ?? "#E5E7EB", node.Label ?? "", MaxDisplayLength);
                    break;

                case BpmnNodeType.Gateway:
                    // The export passes only "X" or "+" on, matching the on-screen mapping of
                    // gateway symbols.
                    RenderGateway(sb, node.X, node.Y, node.Width, node.GatewaySymbol == "X" ? "X" : "+");
                    break;
            }
        }

        sb.AppendLine("</svg>");
        return sb.ToString();
    }

    private static string CreateEmptySvg(double width, double height, string message)
    {
        var sb = new StringBuilder();
        // Here the viewBox equals the output size, so the message is placed at the exact center.
        sb.AppendLine(FormattableString.Invariant($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{width}\" height=\"{height}\" viewBox=\"0 0 {width} {height}\" style=\"font-family: sans-serif;\">"));
        sb.AppendLine(FormattableString.Invariant($"  <text x=\"{width / 2}\" y=\"{height / 2}\" text-anchor=\"middle\" fill=\"#6B7280\" font-size=\"14\">{SvgExportHelpers.EscapeXml(message)}</text>"));
        sb.AppendLine("</svg>");
        return sb.ToString();
    }

    private static void RenderActivityNode(StringBuilder sb, double x, double y, double width, double height, string label, string bgColor, string tooltip, int maxLabelLength)
    {
        var cornerRadius = 4.0;
        var strokeColor = "#9CA3AF";
        var strokeWidth = 1.0;
        var fontSize = 11.0;
        var displayLabel = SvgExportHelpers.TruncateLabel(label, maxLabelLength);
        var textColor = SvgExportHelpers.GetContrastingTextColor(bgColor);

        // Render node group
        sb.AppendLine(FormattableString.Invariant($"  <g transform=\"translate({x},{y})\">"));
        sb.AppendLine(FormattableString.Invariant($"    <rect width=\"{width}\" height=\"{height}\" rx=\"{cornerRadius}\" ry=\"{cornerRadius}\" fill=\"{bgColor}\" stroke=\"{strokeColor}\" stroke-width=\"{strokeWidth}\" />"));
        sb.AppendLine(FormattableString.Invariant($"    <text x=\"{width / 2}\" y=\"{height / 2}\" text-anchor=\"middle\" dominant-baseline=\"middle\" fill=\"{textColor}\" font-size=\"{fontSize}\">{SvgExportHelpers.EscapeXml(displayLabel)}</text>"));

        // Add tooltip as title element
        if (!string.IsNullOrEmpty(tooltip))
        {
            sb.AppendLine($"    <title>{SvgExportHelpers.EscapeXml(tooltip)}</title>");
        }

        sb.AppendLine("  </g>");
    }

    private static void RenderGateway(StringBuilder sb, double x, double y, double size, string symbol)
    {
        var halfSize = size / 2;
        // The four points form a diamond inscribed in the size-by-size box. For a size of 30 they
        // are 15,0 30,15 15,30 0,15.
        var points = $"{halfSize},0 {size},{halfSize} {halfSize},{size} 0,{halfSize}";
        var strokeColor = "#404040";
        var fillColor = "white";
        var tooltip = symbol == "X" ? "XOR Gateway (exclusive choice)" : "AND Gateway (parallel)";

        // Render gateway group
        sb.AppendLine(FormattableString.Invariant($"  <g transform=\"translate({x},{y})\">"));
        sb.AppendLine($"    <polygon points=\"{points}\" fill=\"{fillColor}\" stroke=\"{strokeColor}\" stroke-width=\"2\" />");
        sb.AppendLine($"    <text x=\"{halfSize}\" y=\"{halfSize}\" text-anchor=\"middle\" dominant-baseline=\"middle\" fill=\"{strokeColor}\" font-size=\"14\" font-weight=\"bold\">{symbol}</text>");
        sb.AppendLine($"    <title>{tooltip}</title>");
        sb.AppendLine("  </g>");
    }

    private static void RenderStartEndEvent(StringBuilder sb, double cx, double cy, double radius, bool isStart)
    {
        var fillColor = isStart ? "#10B981" : "#EF4444";
        var label = isStart ? "Start" : "End";
        var strokeColor = fillColor;

        sb.AppendLine($"  <g>");
        sb.AppendLine(FormattableString.Invariant($"    <circle cx=\"{cx}\" cy=\"{cy}\" r=\"{radius}\" fill=\"{fillColor}\" stroke=\"{strokeColor}\" stroke-width=\"2\" />"));
        if (!isStart)
            sb.AppendLine(FormattableString.Invariant($"    <circle cx=\"{cx}\" cy=\"{cy}\" r=\"{radius - 4}\" fill=\"none\" stroke=\"white\" stroke-width=\"2\" />"));
        sb.AppendLine($"    <title>{label}</title>");
        sb.AppendLine("  </g>");
    }

    #endregion

    #region Nested Classes

    /// <summary>
    /// Internal class for tracking node information during layout.
    /// </summary>
    private class NodeInfo
    {
        public BpmnNodeType NodeType { get; set; }
        public string Label { get; set; } = "";
        public string Color { get; set; }
        /// <summary>
        /// Activities keep the empty default, and only gateways set "X" or "+".
        /// </summary>
        public string GatewaySymbol { get; set; } = "";
    }

    /// <summary>
    /// Internal class for edge render data.
    /// </summary>
    private class BpmnEdgeRender
    {
        public string PathData { get; set; } = "";
        public string Color { get; set; } = "#9CA3AF";
        public double StrokeWidth { get; set; } = 2.0;
    }

    #endregion
}
