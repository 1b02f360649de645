/*
 * Lays out a Heuristics Net with MSAGL's layered (Sugiyama) algorithm and draws it as SVG, both as
 * a live Blazor tree and as a standalone SVG string for export. OnParametersSet runs
 * CalculateLayout, which fills the Nodes, Edges and SelfLoops lists, the start and end event
 * centres and the total size. BuildRenderTree and RenderToSvgString only read that stored state,
 * so both need a layout pass to have run first. Two extra circle nodes act as start and end events
 * and are wired to the net's start and end activities so the layout places them at either end of
 * the flow. Dependency values pick each edge's colour, width and arrow marker from three strength
 * bands.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.Msagl.Core.Geometry;
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Layout.Layered;
using valdetor.Engine.Discovery.HeuristicsMiner;
using valdetor.BlockViews.Visualization.Export;
using valdetor.BlockViews.Visualization.Shared;

namespace valdetor.BlockViews.Visualization.HeuristicsNet
{
    /// <summary>
    /// Pure SVG component for rendering a Heuristics Net process model.
    /// Uses MSAGL (Microsoft Automatic Graph Layout) for automatic hierarchical layout.
    /// Orientation: horizontal (left to right flow).
    /// </summary>
    public class HeuristicsNetSvg : ComponentBase, ISvgExportable
    {
        /// <summary>
        /// The Heuristics Net to render.
        /// </summary>
        [Parameter]
        public valdetor.Engine.Discovery.HeuristicsMiner.HeuristicsNet Net { get; set; }

        /// <summary>
        /// Whether to show pan/zoom controls.
        /// </summary>
        [Parameter]
        public bool ShowPanZoomControls { get; set; } = true;

        /// <summary>
        /// Minimum height for the container.
        /// </summary>
        [Parameter]
        public string MinHeight { get; set; } = "300px";

        /// <summary>
        /// Maximum characters to show for activity labels.
        /// </summary>
        [Parameter]
        public int MaxLabelLength { get; set; } = 12;

        /// <summary>
        /// Whether to show edge dependency labels.
        /// </summary>
        [Parameter]
        public bool ShowEdgeLabels { get; set; }

        /// <summary>
        /// Optional dictionary of activity names to colors.
        /// If provided, activities will be colored using their configured colors.
        /// </summary>
        [Parameter]
        public Dictionary<string, Color> ActivityColors { get; set; }

        // Rendered data
        private List<ActivityNode> Nodes { get; set; } = new List<ActivityNode>();
        /// <summary>
        /// One entry per laid-out MSAGL edge that has a curve, including the edges to and from the
        /// start and end circles; rebuilt on every layout pass.
        /// </summary>
        private List<DependencyEdge> Edges { get; set; } = new List<DependencyEdge>();
        /// <summary>
        /// One entry per activity with an "a|a" key in the net's dependency map; these are never
        /// given to MSAGL.
        /// </summary>
        private List<SelfLoopEdge> SelfLoops { get; set; } = new List<SelfLoopEdge>();
        /// <summary>
        /// Size of the drawing in SVG user units, used as the viewBox, the container size and the
        /// natural export size.
        /// </summary>
        private double TotalWidth { get; set; }
        private double TotalHeight { get; set; }

        // Dummy start/end event positions
        private double StartEventX { get; set; }
        private double StartEventY { get; set; }
        /// <summary>
        /// Start and end event centres, already shifted by the same offset as every other element.
        /// </summary>
        private double EndEventX { get; set; }
        private double EndEventY { get; set; }

        // Layout constants - horizontal orientation (left to right)
        private const double NodeWidth = 100;
        /// <summary>
        /// These sizes are also used for the MSAGL boundary rectangles, so the spacing the layout
        /// reserves matches the drawn rectangles.
        /// </summary>
        private const double NodeHeight = 30;
        private const double HorizontalGap = 80;    // Gap between layers
        private const double VerticalGap = 50;      // Gap between nodes in same layer
        /// <summary>
        /// Margin added on the low-x and low-y side by the coordinate offset; the extra NodeWidth
        /// added to the total size leaves room for a matching margin on the far side.
        /// </summary>
        private const double Padding = 50;

        /// <summary>
        /// Runs on every parameter update, so the full layout is recomputed even when Net itself
        /// has not changed.
        /// </summary>
        protected override void OnParametersSet()
        {
            // An empty activity list is treated like a missing net: the lists are cleared and
            // BuildRenderTree shows the message instead.
            if (Net != null && Net.Activities.Count > 0)
            {
                CalculateLayout();
            }
            else
            {
                Nodes.Clear();
                Edges.Clear();
                SelfLoops.Clear();
            }
        }

        /// <summary>
        /// Builds the pan/zoom container holding the SVG graph, or a message when there is nothing to show.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Uses the same test as OnParametersSet, so the graph branch only runs after
            // CalculateLayout has filled the lists.
            if (Net == null || Net.Activities.Count == 0)
            {
                builder.AddMarkupContent(0, "<div class=\"tw-text-gray-500 tw-text-sm tw-italic tw-text-center tw-py-4\">No Heuristics Net available. Run Heuristics Miner to discover a process model.</div>");
                return;
            }

            // The container gets the natural size from the last layout, and RenderGraph is passed
            // as a fragment, so the SVG is built whenever the container renders its child content.
            builder.OpenComponent<PanZoomSvgContainer>(1);
            builder.AddComponentParameter(2, "Width", (double?)TotalWidth);
            builder.AddComponentParameter(3, "Height", (double?)TotalHeight);
            builder.AddComponentParameter(4, "ShowControls", ShowPanZoomControls);
            builder.AddComponentParameter(5, "MinHeight", MinHeight);
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)RenderGraph);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the SVG graph: markers, edges, self-loops, nodes and start/end events.
        /// </summary>
        private void RenderGraph(RenderTreeBuilder builder)
        {
            // Invariant culture keeps a '.' decimal separator so the numeric attributes parse on
            // any server locale.
            builder.OpenElement(0, "svg");
            builder.AddAttribute(1, "width", TotalWidth.ToString(CultureInfo.InvariantCulture));
            builder.AddAttribute(2, "height", TotalHeight.ToString(CultureInfo.InvariantCulture));
            builder.AddAttribute(3, "style", "font-family: sans-serif; font-size: 11px;");
            builder.AddAttribute(4, "viewBox", "0 0 " + TotalWidth.ToString(CultureInfo.InvariantCulture) + " " + TotalHeight.ToString(CultureInfo.InvariantCulture));

            // Arrow marker definitions
            builder.OpenElement(5, "defs");
            // The three marker ids must match the strings returned by GetMarkerId and the ids
            // written in RenderToSvgString, or the edges reference a marker that does not exist.
            builder.OpenComponent<SvgArrowMarker>(6);
            builder.AddComponentParameter(7, "MarkerId", "heuristics-arrow-weak");
            builder.AddComponentParameter(8, "Color", "#9CA3AF");
            builder.CloseComponent();
            builder.OpenComponent<SvgArrowMarker>(9);
            builder.AddComponentParameter(10, "MarkerId", "heuristics-arrow-medium");
            builder.AddComponentParameter(11, "Color", "#6B7280");
            builder.CloseComponent();
            builder.OpenComponent<SvgArrowMarker>(12);
            builder.AddComponentParameter(13, "MarkerId", "heuristics-arrow-strong");
            builder.AddComponentParameter(14, "Color", "#3B82F6");
            builder.CloseComponent();
            builder.CloseElement();

            // Draw edges first (so nodes appear on top)
            foreach (var edge in Edges)
            {
                // Each edge and its optional label share a group; the fixed sequence numbers are
                // repeated on every loop iteration.
                builder.OpenElement(15, "g");
                builder.OpenElement(16, "path");
                builder.AddAttribute(17, "d", edge.PathData);
                builder.AddAttribute(18, "fill", "none");
                builder.AddAttribute(19, "stroke", edge.Color);
                builder.AddAttribute(20, "stroke-width", edge.StrokeWidth.ToString(CultureInfo.InvariantCulture));
                builder.AddAttribute(21, "marker-end", "url(#" + edge.MarkerId + ")");
                builder.CloseElement();

                // Edge dependency label
                if (ShowEdgeLabels && edge.Dependency > 0.5)
                {
                    // Only dependencies strictly above 0.5 get a label, so a value of exactly 0.5
                    // (medium band) has none, while the start and end edges carry the default 1.0
                    // and show "1.00".
                    builder.AddContent(22, RenderEdgeLabel(edge));
                }

                builder.CloseElement();
            }

            // Draw self-loops
            foreach (var selfLoop in SelfLoops)
            {
                // Drawn after normal edges and before nodes, so the rectangles sit on top of
                // everything except the start and end events.
                builder.OpenElement(23, "path");
                builder.AddAttribute(24, "d", selfLoop.PathData);
                builder.AddAttribute(25, "fill", "none");
                builder.AddAttribute(26, "stroke", selfLoop.Color);
                builder.AddAttribute(27, "stroke-width", selfLoop.StrokeWidth.ToString(CultureInfo.InvariantCulture));
                builder.AddAttribute(28, "marker-end", "url(#" + selfLoop.MarkerId + ")");
                builder.CloseElement();
            }

            // Draw nodes
            foreach (var node in Nodes)
            {
                builder.OpenElement(29, "g");
                // Moves the origin to the node's top-left corner, so the rect, label and dots
                // below use coordinates local to the node.
                builder.AddAttribute(30, "transform", "translate(" + node.X.ToString(CultureInfo.InvariantCulture) + "," + node.Y.ToString(CultureInfo.InvariantCulture) + ")");

                builder.OpenElement(31, "rect");
                builder.AddAttribute(32, "width", NodeWidth);
                builder.AddAttribute(33, "height", NodeHeight);
                builder.AddAttribute(34, "rx", "4");
                builder.AddAttribute(35, "ry", "4");
                builder.AddAttribute(36, "fill", node.BackgroundColor);
                builder.AddAttribute(37, "stroke", node.BorderColor);
                // Start and end activities get a thicker border, even when they are both and
                // therefore coloured gray.
                builder.AddAttribute(38, "stroke-width", node.IsStart || node.IsEnd ? 2 : 1);
                builder.CloseElement();

                builder.AddContent(39, RenderNodeLabel(node));

                // Start indicator (green dot)
                if (node.IsStart)
                {
                    // The start dot sits 8 units in from the top-left corner; the end dot below
                    // uses NodeWidth - 8 = 92 to mirror it on the right.
                    builder.OpenElement(40, "circle");
                    builder.AddAttribute(41, "cx", "8");
                    builder.AddAttribute(42, "cy", "8");
                    builder.AddAttribute(43, "r", "4");
                    builder.AddAttribute(44, "fill", "#10B981");
                    builder.CloseElement();
                }

                // End indicator (red dot)
                if (node.IsEnd)
                {
                    builder.OpenElement(45, "circle");
                    builder.AddAttribute(46, "cx", NodeWidth - 8);
                    builder.AddAttribute(47, "cy", "8");
                    builder.AddAttribute(48, "r", "4");
                    builder.AddAttribute(49, "fill", "#EF4444");
                    builder.CloseElement();
                }

                // The tooltip carries the full label, because the visible text may have been cut
                // by TruncateLabel.
                builder.OpenElement(50, "title");
                builder.AddContent(51, node.Label);
                builder.CloseElement();

                builder.CloseElement();
            }

            // Dummy start event (green)
            builder.OpenComponent<SvgStartEndEvent>(52);
            // Both events are drawn last and use radius 15, the same radius as their MSAGL
            // circles, so they fill the space the layout reserved.
            builder.AddComponentParameter(53, "CenterX", StartEventX);
            builder.AddComponentParameter(54, "CenterY", StartEventY);
            builder.AddComponentParameter(55, "Radius", 15.0);
            builder.AddComponentParameter(56, "IsStart", true);
            builder.CloseComponent();

            // Dummy end event (red)
            builder.OpenComponent<SvgStartEndEvent>(57);
            builder.AddComponentParameter(58, "CenterX", EndEventX);
            builder.AddComponentParameter(59, "CenterY", EndEventY);
            builder.AddComponentParameter(60, "Radius", 15.0);
            builder.AddComponentParameter(61, "IsStart", false);
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Renders the (truncated) label of an activity node.
        /// </summary>
        private RenderFragment RenderNodeLabel(ActivityNode node)
        {
            return builder =>
            {
                // Centred in the 100×30 node at local (50, 15) by the middle anchor and baseline.
                builder.OpenElement(0, "text");
                builder.AddAttribute(1, "x", (NodeWidth / 2).ToString());
                builder.AddAttribute(2, "y", (NodeHeight / 2).ToString());
                builder.AddAttribute(3, "text-anchor", "middle");
                builder.AddAttribute(4, "dominant-baseline", "middle");
                builder.AddAttribute(5, "fill", "#000000");
                builder.AddAttribute(6, "font-size", "11");
                builder.AddContent(7, TruncateLabel(node.Label));
                builder.CloseElement();
            };
        }

        /// <summary>
        /// Renders the dependency value label of an edge.
        /// </summary>
        private RenderFragment RenderEdgeLabel(DependencyEdge edge)
        {
            return builder =>
            {
                builder.OpenElement(0, "text");
                builder.AddAttribute(1, "x", edge.LabelX.ToString(CultureInfo.InvariantCulture));
                builder.AddAttribute(2, "y", edge.LabelY.ToString(CultureInfo.InvariantCulture));
                builder.AddAttribute(3, "fill", "#6B7280");
                builder.AddAttribute(4, "font-size", "9");
                builder.AddAttribute(5, "text-anchor", "middle");
                // Two decimal places, e.g. 0.8765 becomes "0.88".
                builder.AddContent(6, edge.Dependency.ToString("F2"));
                builder.CloseElement();
            };
        }

        /// <summary>
        /// Calculate layout using MSAGL Sugiyama hierarchical layout (horizontal).
        /// </summary>
        private void CalculateLayout()
        {
            if (Net == null) return;

            // Clearing first stops repeated parameter updates from piling up duplicate shapes.
            Nodes.Clear();
            Edges.Clear();
            SelfLoops.Clear();

            // Create MSAGL geometry graph
            var geometryGraph = new GeometryGraph();

            // Create nodes in MSAGL
            var msaglNodes = new Dictionary<string, Node>();
            // Lets the edge loop below turn MSAGL endpoint nodes back into activity names to look
            // up their dependency values.
            var reversedMapping = new Dictionary<Node, string>();
            // A set, so an activity appears once however many "a|a" keys map to it.
            var activitiesWithSelfLoops = new HashSet<string>();

            // Add dummy start node
            var msaglStartNode = new Node
            {
                BoundaryCurve = CurveFactory.CreateCircle(15, new Microsoft.Msagl.Core.Geometry.Point(0, 0))
            };
            // The start and end circles are ordinary graph nodes, so the layered layout places
            // them in its own first and last layers through the edges added below.
            geometryGraph.Nodes.Add(msaglStartNode);

            // Add dummy end node
            var msaglEndNode = new Node
            {
                BoundaryCurve = CurveFactory.CreateCircle(15, new Microsoft.Msagl.Core.Geometry.Point(0, 0))
            };
            geometryGraph.Nodes.Add(msaglEndNode);

            // Create node for each activity
            foreach (var activity in Net.Activities)
            {
                // Every boundary curve is centred at the origin; the layout run moves it to its
                // final place.
                var msaglNode = new Node
                {
                    BoundaryCurve = CurveFactory.CreateRectangleWithRoundedCorners(NodeWidth, NodeHeight, 4, 4, new Microsoft.Msagl.Core.Geometry.Point(0, 0))
                };
                geometryGraph.Nodes.Add(msaglNode);
                // Stored both ways: by name for building edges, and by node for reading results
                // back.
                msaglNodes[activity] = msaglNode;
                reversedMapping[msaglNode] = activity;
            }

            // Connect start activities from the dummy start node
            foreach (var startId in Net.StartActivities)
            {
                // Start activities that are not in Activities get no edge and are ignored.
                if (msaglNodes.TryGetValue(startId, out var targetNode))
                {
                    geometryGraph.Edges.Add(new Edge(msaglStartNode, targetNode));
                }
            }

            // Add edges for dependencies
            foreach (var edge in Net.DependencyEdges)
            {
                // Keys must have the form "from|to"; a name that itself contains '|' splits into
                // more than two parts and its edge is skipped.
                var parts = edge.Key.Split('|');
                if (parts.Length != 2)
                    continue;

                var fromActivity = parts[0];
                var toActivity = parts[1];

                // Self-loops are handled separately
                if (fromActivity == toActivity)
                {
                    // Kept out of MSAGL; these are drawn later as small arcs above the node by
                    // CreateSelfLoopPath.
                    activitiesWithSelfLoops.Add(fromActivity);
                    continue;
                }

                // An edge is added only when both ends are known activities.
                if (msaglNodes.TryGetValue(fromActivity, out var fromNode) &&
                    msaglNodes.TryGetValue(toActivity, out var toNode))
                {
                    geometryGraph.Edges.Add(new Edge(fromNode, toNode));
                }
            }

            // Connect end activities to the dummy end node
            foreach (var endId in Net.EndActivities)
            {
                if (msaglNodes.TryGetValue(endId, out var sourceNode))
                {
                    geometryGraph.Edges.Add(new Edge(sourceNode, msaglEndNode));
                }
            }

            // Configure Sugiyama layout for left-to-right orientation
            var settings = new SugiyamaLayoutSettings
            {
                Transformation = PlaneTransformation.Rotation(Math.PI / 2)
            };

            // Run layout
            var layout = new LayeredLayout(geometryGraph, settings);
            // Run moves node boundary curves and assigns edge curves in place; all positions below
            // are read back from geometryGraph.
            layout.Run();

            // Get layout results and calculate offset to normalize coordinates
            // MSAGL uses coordinates that can be negative, so we shift everything to be positive
            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var maxX = double.MinValue;
            var maxY = double.MinValue;

            // The bounds include the start and end circles, so the offset and total size cover
            // them too.
            foreach (var msaglNode in geometryGraph.Nodes)
            {
                var bounds = msaglNode.BoundaryCurve.BoundingBox;
                minX = Math.Min(minX, bounds.Left);
                minY = Math.Min(minY, bounds.Bottom);
                maxX = Math.Max(maxX, bounds.Right);
                maxY = Math.Max(maxY, bounds.Top);
            }

            // Calculate offset to move everything to positive coordinates with padding
            var offsetX = -minX + Padding;
            var offsetY = -minY + Padding;

            // Position dummy start event node (green)
            var msaglStartBounds = msaglStartNode.BoundaryCurve.BoundingBox;
            // Centres are used directly because SvgStartEndEvent and RenderStartEndEvent take a
            // circle centre, not a corner.
            StartEventX = msaglStartBounds.Center.X + offsetX;
            StartEventY = msaglStartBounds.Center.Y + offsetY;

            // Position dummy end event node (red)
            var msaglEndBounds = msaglEndNode.BoundaryCurve.BoundingBox;
            EndEventX = msaglEndBounds.Center.X + offsetX;
            EndEventY = msaglEndBounds.Center.Y + offsetY;

            // Map positioned nodes back to our ActivityNode format
            var positionedNodes = new Dictionary<string, (double X, double Y)>();

            // MSAGL's y axis points up and SVG's points down, and no flip is applied. Every
            // element is mapped the same way, so the picture is a consistent mirror, and a node's
            // Bottom (its smallest y) becomes the top edge used by translate.
            foreach (var kvp in msaglNodes)
            {
                var activity = kvp.Key;
                var msaglNode = kvp.Value;

                var bounds = msaglNode.BoundaryCurve.BoundingBox;
                var x = bounds.Left + offsetX;
                var y = bounds.Bottom + offsetY;

                positionedNodes[activity] = (x, y);

                // Determine colors
                var isStart = Net.StartActivities.Contains(activity);
                var isEnd = Net.EndActivities.Contains(activity);

                string bgColor, borderColor;
                // Start-only nodes are green and end-only nodes red; a node that is both, or
                // neither, is gray. ActivityColors can override the background but never the
                // border.
                if (isStart && !isEnd)
                {
                    bgColor = GetActivityColor(activity, "#D1FAE5"); // green-100
                    borderColor = "#10B981"; // green-500
                }
                else if (isEnd && !isStart)
                {
                    bgColor = GetActivityColor(activity, "#FEE2E2"); // red-100
                    borderColor = "#EF4444"; // red-500
                }
                else
                {
                    bgColor = GetActivityColor(activity, "#E5E7EB"); // gray-200
                    borderColor = "#9CA3AF"; // gray-400
                }

                // Stores the top-left corner in SVG space; the self-loop code reuses it from
                // positionedNodes.
                Nodes.Add(new ActivityNode
                {
                    Label = activity,
                    X = x,
                    Y = y,
                    IsStart = isStart,
                    IsEnd = isEnd,
                    BackgroundColor = bgColor,
                    BorderColor = borderColor
                });
            }

            // Create edges from MSAGL results
            foreach (var msaglEdge in geometryGraph.Edges)
            {
                // MSAGL edges that were not given a curve are left out of the drawing.
                if (msaglEdge.Curve != null)
                {
                    // Only the curve's endpoints are used, so any bends MSAGL routed are dropped
                    // and CreateEdgePath draws a new line or arc between them.
                    var startPoint = msaglEdge.Curve.Start;
                    var endPoint = msaglEdge.Curve.End;

                    var startX = startPoint.X + offsetX;
                    var startY = startPoint.Y + offsetY;
                    var endX = endPoint.X + offsetX;
                    var endY = endPoint.Y + offsetY;

                    // Calculate edge label position at midpoint
                    var midX = (startX + endX) / 2;
                    // The label sits 5 units above the straight-line midpoint, which is not on the
                    // drawn arc for bowed edges.
                    var midY = (startY + endY) / 2 - 5;

                    // Get dependency value for this edge
                    var dependency = 1.0;
                    // These defaults stay on the edges touching the start or end circle, and on
                    // any edge whose key is not found.
                    var color = "#9CA3AF";
                    var strokeWidth = 2.0;
                    var markerId = "heuristics-arrow-medium";

                    // Edges to or from the start and end circles have no entry in the dependency
                    // map, so the lookup is skipped for them.
                    if (msaglEdge.Source != msaglStartNode && msaglEdge.Target != msaglEndNode)
                    {
                        if (reversedMapping.TryGetValue(msaglEdge.Source, out var fromActivity) &&
                            reversedMapping.TryGetValue(msaglEdge.Target, out var toActivity))
                        {
                            // Rebuilt in the same "from|to" form that was split when the edges
                            // were added, so real dependency edges find their value.
                            var edgeKey = fromActivity + "|" + toActivity;
                            if (Net.DependencyEdges.TryGetValue(edgeKey, out var depValue))
                            {
                                dependency = depValue;
                                color = GetEdgeColor(dependency);
                                strokeWidth = GetEdgeWidth(dependency);
                                markerId = GetMarkerId(dependency);
                            }
                        }
                    }

                    Edges.Add(new DependencyEdge
                    {
                        PathData = CreateEdgePath(startX, startY, endX, endY),
                        Color = color,
                        StrokeWidth = strokeWidth,
                        MarkerId = markerId,
                        Dependency = dependency,
                        LabelX = midX,
                        LabelY = midY
                    });
                }
            }

            // Add self-loops
            foreach (var activity in activitiesWithSelfLoops)
            {
                // Self-loops on names that are not in Activities have no position and are dropped.
                if (positionedNodes.TryGetValue(activity, out var pos))
                {
                    var edgeKey = activity + "|" + activity;
                    // The key came from DependencyEdges, so it is normally found; the 0.5 fallback
                    // would give medium styling.
                    var dependency = Net.DependencyEdges.TryGetValue(edgeKey, out var depValue) ? depValue : 0.5;

                    // The loop is anchored at the top-centre of the node: pos.Y is the top edge,
                    // and NodeWidth / 2 = 50 is the centre.
                    SelfLoops.Add(new SelfLoopEdge
                    {
                        PathData = CreateSelfLoopPath(pos.X + NodeWidth / 2, pos.Y),
                        Color = GetEdgeColor(dependency),
                        StrokeWidth = GetEdgeWidth(dependency),
                        MarkerId = GetMarkerId(dependency)
                    });
                }
            }

            // Calculate total size from actual positions
            TotalWidth = maxX - minX + NodeWidth;
            // The bounds span from minX to maxX; adding 100 covers the 50 Padding on each side.
            // E.g. a 400-wide extent gives TotalWidth 500, with content from 50 to 450.
            TotalHeight = maxY - minY + NodeWidth;
        }

        /// <summary>
        /// Create SVG path for edge between two points.
        /// </summary>
        private string CreateEdgePath(double x1, double y1, double x2, double y2)
        {
            // The midpoint serves only as the control point of the bowed case.
            var midX = (x1 + x2) / 2;
            var midY = (y1 + y2) / 2;

            // Nearly horizontal edge - bow the curve upward
            if (Math.Abs(y1 - y2) < 10)
            {
                // Edges within 10 units of level get a quadratic curve lifted by a quarter of
                // their length, capped at 20: a gap of 80 gives 20, a gap of 40 gives 10.
                var offsetY = Math.Min(20, Math.Abs(x2 - x1) / 4);
                return FormattableString.Invariant($"M {x1},{y1} Q {midX},{midY - offsetY} {x2},{y2}");
            }

            // Other edges are drawn straight
            return FormattableString.Invariant($"M {x1},{y1} L {x2},{y2}");
        }

        /// <summary>
        /// Create SVG path for self-loop at a node position.
        /// </summary>
        private string CreateSelfLoopPath(double centerX, double topY)
        {
            // With centreX 50 and top 0, the cubic starts at (60,0) and rises through controls
            // (70,-25) and (30,-25) to (40,0), so the arrow lands on the node's top edge.
            var loopSize = 25.0;
            var arrowGap = 20.0;

            // Self-loop goes up and back down for horizontal flow
            return FormattableString.Invariant($"M {centerX + arrowGap / 2},{topY} ") +
                   FormattableString.Invariant($"C {centerX + arrowGap},{topY - loopSize} {centerX - arrowGap},{topY - loopSize} {centerX - arrowGap / 2},{topY}");
        }

        /// <summary>
        /// Get edge color based on dependency strength.
        /// </summary>
        private string GetEdgeColor(double dependency)
        {
            // The same three bands are used for colour, width and marker: at least 0.8 is strong,
            // at least 0.5 is medium, anything lower (including negatives) is weak.
            if (dependency >= 0.8)
                return "#3B82F6"; // blue-500 - strong
            if (dependency >= 0.5)
                return "#6B7280"; // gray-500 - medium
            return "#9CA3AF"; // gray-400 - weak
        }

        /// <summary>
        /// Get edge stroke width based on dependency strength.
        /// </summary>
        private double GetEdgeWidth(double dependency)
        {
            // Widths 3, 2 and 1 follow the same thresholds as GetEdgeColor.
            if (dependency >= 0.8)
                return 3;
            if (dependency >= 0.5)
                return 2;
            return 1;
        }

        /// <summary>
        /// Get arrow marker ID based on dependency strength.
        /// </summary>
        private string GetMarkerId(double dependency)
        {
            // Ids must match the marker definitions in RenderGraph and RenderToSvgString.
            if (dependency >= 0.8)
                return "heuristics-arrow-strong";
            if (dependency >= 0.5)
                return "heuristics-arrow-medium";
            return "heuristics-arrow-weak";
        }

        /// <summary>
        /// Truncate label to max length with ellipsis.
        /// </summary>
        private string TruncateLabel(string label)
        {
            // Null and empty labels render as empty text.
            if (string.IsNullOrEmpty(label))
                return "";

            // A label exactly MaxLabelLength long is kept whole.
            if (label.Length <= MaxLabelLength)
                return label;

            // Keeps MaxLabelLength - 2 characters plus "..", so the result is exactly
            // MaxLabelLength long. With 12, "Register Request" becomes "Register R..". This
            // expects MaxLabelLength to be at least 2.
            return label[..(MaxLabelLength - 2)] + "..";
        }

        #region ISvgExportable

        /// <summary>
        /// Gets the color for an activity from the activity colors dictionary, or returns a default.
        /// </summary>
        private string GetActivityColor(string activityName, string defaultColor)
        {
            // Lookup uses the dictionary's own comparer; the colour's alpha is dropped because
            // only R, G and B go into the rgb() string.
            if (ActivityColors != null && ActivityColors.TryGetValue(activityName, out var color))
            {
                return $"rgb({color.R},{color.G},{color.B})";
            }
            return defaultColor;
        }

        /// <summary>
        /// Gets the natural dimensions of the Heuristics Net graph.
        /// This allows the export system to render the graph at its optimal size.
        /// </summary>
        public (double Width, double Height) GetNaturalDimensions()
        {
            // Returns the size from the last CalculateLayout; before any layout both values are
            // zero.
            return (TotalWidth, TotalHeight);
        }

        /// <summary>
        /// Renders the Heuristics Net to an SVG string with specified dimensions.
        /// This method is synchronous and does not require Blazor interactivity.
        /// </summary>
        public string RenderToSvgString(double width, double height)
        {
            // Uses the same empty-net test and message text as BuildRenderTree.
            if (Net == null || Net.Activities.Count == 0)
            {
                return CreateEmptySvg(width, height, "No Heuristics Net available. Run Heuristics Miner to discover a process model.");
            }

            // Builds the same picture as RenderGraph from the stored layout lists, so the export
            // matches the on-screen graph.
            var sb = new StringBuilder();

            // SVG header with viewBox for scaling
            sb.AppendLine(FormattableString.Invariant($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{width}\" height=\"{height}\" viewBox=\"0 0 {TotalWidth} {TotalHeight}\" style=\"font-family: sans-serif; font-size: 11px;\">"));

            // Arrow marker definitions
            sb.AppendLine("  <defs>");
            // The ids and fill colours match the three SvgArrowMarker components in RenderGraph,
            // so both outputs share one styling scheme.
            sb.AppendLine("    <marker id=\"heuristics-arrow-weak\" markerWidth=\"10\" markerHeight=\"7\" refX=\"9\" refY=\"3.5\" orient=\"auto\" markerUnits=\"userSpaceOnUse\">");
            sb.AppendLine($"      <polygon points=\"0,0 10,3.5 0,7\" fill=\"#9CA3AF\" />");
            sb.AppendLine("    </marker>");
            sb.AppendLine("    <marker id=\"heuristics-arrow-medium\" markerWidth=\"10\" markerHeight=\"7\" refX=\"9\" refY=\"3.5\" orient=\"auto\" markerUnits=\"userSpaceOnUse\">");
            sb.AppendLine($"      <polygon points=\"0,0 10,3.5 0,7\" fill=\"#6B7280\" />");
            sb.AppendLine("    </marker>");
            sb.AppendLine("    <marker id=\"heuristics-arrow-strong\" markerWidth=\"10\" markerHeight=\"7\" refX=\"9\" refY=\"3.5\" orient=\"auto\" markerUnits=\"userSpaceOnUse\">");
            sb.AppendLine($"      <polygon points=\"0,0 10,3.5 0,7\" fill=\"#3B82F6\" />");
            sb.AppendLine("    </marker>");
            sb.AppendLine("  </defs>");

            // Draw edges first (so nodes appear on top)
            foreach (var edge in Edges)
            {
                sb.AppendLine("  <g>");
                // Invariant formatting keeps '.' as the decimal separator inside path data and
                // stroke widths.
                sb.AppendLine(FormattableString.Invariant($"    <path d=\"{edge.PathData}\" fill=\"none\" stroke=\"{edge.Color}\" stroke-width=\"{edge.StrokeWidth}\" marker-end=\"url(#{edge.MarkerId})\" />"));

                // Edge dependency label
                if (ShowEdgeLabels && edge.Dependency > 0.5)
                {
                    // The same strictly-above-0.5 rule as the live view decides which labels
                    // appear.
                    sb.AppendLine(FormattableString.Invariant($"    <text x=\"{edge.LabelX}\" y=\"{edge.LabelY}\" fill=\"#6B7280\" font-size=\"9\" text-anchor=\"middle\">{edge.Dependency.ToString("F2")}</text>"));
                }

                sb.AppendLine("  </g>");
            }

            // Draw self-loops
            foreach (var selfLoop in SelfLoops)
            {
                // Self-loops are written after edges and before nodes, the same order as in the
                // live view.
                sb.AppendLine(FormattableString.Invariant($"  <path d=\"{selfLoop.PathData}\" fill=\"none\" stroke=\"{selfLoop.Color}\" stroke-width=\"{selfLoop.StrokeWidth}\" marker-end=\"url(#{selfLoop.MarkerId})\" />"));
            }

            // Draw nodes
            foreach (var node in Nodes)
            {
                // Truncated text is shown in the rect; the full label goes into the title below.
                var displayLabel = TruncateLabel(node.Label);

                // Node rectangle (top-left corner at position)
                sb.AppendLine(FormattableString.Invariant($"  <g transform=\"translate({node.X},{node.Y})\">"));
                sb.AppendLine($"    <rect width=\"{NodeWidth}\" height=\"{NodeHeight}\" rx=\"4\" ry=\"4\" fill=\"{node.BackgroundColor}\" stroke=\"{node.BorderColor}\" stroke-width=\"{(node.IsStart || node.IsEnd ? 2 : 1)}\" />");
                // Labels are XML-escaped here because the text is assembled by hand rather than
                // through the render tree.
                sb.AppendLine($"    <text x=\"{NodeWidth / 2}\" y=\"{NodeHeight / 2}\" text-anchor=\"middle\" dominant-baseline=\"middle\" fill=\"#000000\" font-size=\"11\">{SvgExportHelpers.EscapeXml(displayLabel)}</text>");

                // Start indicator (green dot)
                if (node.IsStart)
                {
                    sb.AppendLine("    <circle cx=\"8\" cy=\"8\" r=\"4\" fill=\"#10B981\" />");
                }

                // End indicator (red dot)
                if (node.IsEnd)
                {
                    // The end dot is mirrored to NodeWidth - 8 = 92, matching the live view.
                    sb.AppendLine($"    <circle cx=\"{NodeWidth - 8}\" cy=\"8\" r=\"4\" fill=\"#EF4444\" />");
                }

                // The full activity name is escaped the same way for the tooltip.
                sb.AppendLine($"    <title>{SvgExportHelpers.EscapeXml(node.Label)}</title>");
                sb.AppendLine("  </g>");
            }

            // Draw dummy start event (green)
            RenderStartEndEvent(sb, StartEventX, StartEventY, 15, true);

            // Draw dummy end event (red)
            RenderStartEndEvent(sb, EndEventX, EndEventY, 15, false);

            // The start and end event circles written just above close out the drawing, so they
            // appear on top.
            sb.AppendLine("</svg>");
            return sb.ToString();
        }

        /// <summary>
        /// Used only when there is no net; the viewBox equals the requested size, so the message is
        /// centred with no scaling.
        /// </summary>
        private static string CreateEmptySvg(double width, double height, string message)
        {
            var sb = new StringBuilder();
            sb.AppendLine(FormattableString.Invariant($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{width}\" height=\"{height}\" viewBox=\"0 0 {width} {height}\" style=\"font-family: sans-serif;\">"));
            sb.AppendLine(FormattableString.Invariant($"  <text x=\"{width / 2}\" y=\"{height / 2}\" text-anchor=\"middle\" fill=\"#6B7280\" font-size=\"14\">{SvgExportHelpers.EscapeXml(message)}</text>"));
            sb.AppendLine("</svg>");
            return sb.ToString();
        }

        /// <summary>
        /// Render start/end event as a circle.
        /// </summary>
        private static void RenderStartEndEvent(StringBuilder sb, double cx, double cy, double radius, bool isStart)
        {
            // Green for start and red for end, matching the start and end dot colours on activity
            // nodes.
            var color = isStart ? "#10B981" : "#EF4444";
            var title = isStart ? "Start" : "End";

            sb.AppendLine("  <g>");
            sb.AppendLine(FormattableString.Invariant($"    <circle cx=\"{cx}\" cy=\"{cy}\" r=\"{radius}\" fill=\"{color}\" stroke=\"{color}\" stroke-width=\"2\" />"));

            // Add inner circle for end event (bullseye design)
            if (!isStart)
            {
                // The end event gets a white inner ring 4 units inside the outer edge, a radius of
                // 11 for the radius of 15 used here.
                sb.AppendLine(FormattableString.Invariant($"    <circle cx=\"{cx}\" cy=\"{cy}\" r=\"{radius - 4}\" fill=\"none\" stroke=\"white\" stroke-width=\"2\" />"));
            }

            // Title text is fixed, so no escaping is needed.
            sb.AppendLine($"    <title>{title}</title>");
            sb.AppendLine("  </g>");
        }

        #endregion

        /// <summary>
        /// Represents a rendered activity node.
        /// </summary>
        private class ActivityNode
        {
            /// <summary>
            /// Position and flags are filled from the layout; Label is the full activity name and
            /// is cut only when drawn.
            /// </summary>
            public string Label { get; set; } = "";
            public double X { get; set; }
            public double Y { get; set; }
            public bool IsStart { get; set; }
            public bool IsEnd { get; set; }
            /// <summary>
            /// Defaults repeat the gray colours that CalculateLayout uses for nodes that are
            /// neither start-only nor end-only.
            /// </summary>
            public string BackgroundColor { get; set; } = "#E5E7EB";
            public string BorderColor { get; set; } = "#9CA3AF";
        }

        /// <summary>
        /// Represents a rendered dependency edge.
        /// </summary>
        private class DependencyEdge
        {
            /// <summary>
            /// PathData is a finished SVG path string from CreateEdgePath, already offset into
            /// drawing coordinates.
            /// </summary>
            public string PathData { get; set; } = "";
            public string Color { get; set; } = "#9CA3AF";
            public double StrokeWidth { get; set; } = 2;
            public string MarkerId { get; set; } = "heuristics-arrow-medium";
            /// <summary>
            /// Defaults to 0, but CalculateLayout always sets it, to 1.0 for the start and end
            /// edges.
            /// </summary>
            public double Dependency { get; set; }
            public double LabelX { get; set; }
            /// <summary>
            /// The label anchor, 5 units above the midpoint of the edge's endpoints.
            /// </summary>
            public double LabelY { get; set; }
        }

        /// <summary>
        /// Represents a self-loop edge.
        /// </summary>
        private class SelfLoopEdge
        {
            /// <summary>
            /// Like DependencyEdge but without a dependency or label position, because self-loops
            /// are never labelled.
            /// </summary>
            public string PathData { get; set; } = "";
            public string Color { get; set; } = "#9CA3AF";
            public double StrokeWidth { get; set; } = 2;
            public string MarkerId { get; set; } = "heuristics-arrow-medium";
        }
    }
}
