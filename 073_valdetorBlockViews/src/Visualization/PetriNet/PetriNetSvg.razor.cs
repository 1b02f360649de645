/*
 * Lays out an Alpha Miner Petri net with the MSAGL layered layout engine and turns the result into
 * SVG markup. When parameters arrive, OnParametersSet either clears the layout lists or calls
 * CalculateLayout, which builds a geometry graph, runs the layout and copies node positions and
 * edge endpoints into the Places, Transitions and Arcs lists and the size and event coordinates.
 * RenderToSvgString and GetNaturalDimensions only read that stored state, so they reflect whatever
 * the last parameter pass computed. RenderTransitionLabel builds the same truncated label as a
 * Blazor render fragment for use from markup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Components;
using valdetor.Engine.Discovery.AlphaMiner;
using valdetor.BlockViews.Visualization.Export;
using Color = System.Drawing.Color;

namespace valdetor.BlockViews.Visualization.PetriNet
{
    /// <summary>
    /// Razor component that renders a Petri net from Alpha Miner results as an SVG.
    /// Places are rendered as circles, transitions as rectangles.
    /// </summary>
    public partial class PetriNetSvg : ComponentBase, ISvgExportable
    {

        /// <summary>
        /// Sizes are in SVG user units; the same constants shape the layout boundary curves and the
        /// drawn shapes, so changing one keeps layout and drawing in step.
        /// </summary>
        private const double PlaceRadius = 20;
        private const double TransitionWidth = 80;
        private const double TransitionHeight = 25;
        private const double HorizontalGap = 60;
        private const double VerticalGap = 40;
        private const double Padding = 40;

        /// <summary>
        /// The Alpha Miner result containing the Petri net structure.
        /// </summary>
        [Parameter]
        public AlphaResult AlphaResult { get; set; }

        /// <summary>
        /// Whether to show pan/zoom controls. Default is true.
        /// </summary>
        [Parameter]
        public bool ShowPanZoomControls { get; set; } = true;

        /// <summary>
        /// Minimum height of the container. Default is "300px".
        /// </summary>
        [Parameter]
        public string MinHeight { get; set; } = "300px";

        /// <summary>
        /// Maximum length for transition labels before truncation. Default is 12.
        /// </summary>
        [Parameter]
        public int MaxLabelLength { get; set; } = 12;

        /// <summary>
        /// Optional activity colors keyed by activity name.
        /// </summary>
        [Parameter]
        public Dictionary<string, Color> ActivityColors { get; set; }

        /// <summary>
        /// Class representing a place node in the layout.
        /// </summary>
        private class PlaceNode
        {
            /// <summary>
            /// Top-left corner of the circle's bounding square, not its centre; the renderer
            /// translates to this point and draws the circle at (PlaceRadius, PlaceRadius).
            /// </summary>
            public double X { get; set; }
            public double Y { get; set; }
            public string Label { get; set; } = "";
            /// <summary>
            /// True when every input activity of the place is a start activity, including the case
            /// of no inputs at all.
            /// </summary>
            public bool IsStart { get; set; }
        }

        /// <summary>
        /// Class representing a transition node in the layout.
        /// </summary>
        private class TransitionNode
        {
            /// <summary>
            /// Top-left corner of the rectangle after the layout offset, used directly as a
            /// translate target.
            /// </summary>
            public double X { get; set; }
            public double Y { get; set; }
            public string Label { get; set; } = "";
            /// <summary>
            /// Replaced by GetActivityColor during layout; this default matches its fallback
            /// colour.
            /// </summary>
            public string FillColor { get; set; } = "#E5E7EB";
        }

        /// <summary>
        /// Class representing an arc path between nodes.
        /// </summary>
        private class ArcPath
        {
            /// <summary>
            /// Path string produced by CreateArcPath, written into the d attribute as is.
            /// </summary>
            public string PathData { get; set; } = "";
        }

        /// <summary>
        /// Layout state written only by CalculateLayout and OnParametersSet and read by the SVG
        /// renderer and GetNaturalDimensions; it persists between renders until the next parameter
        /// pass.
        /// </summary>
        private List<PlaceNode> Places { get; set; } = new List<PlaceNode>();
        private List<TransitionNode> Transitions { get; set; } = new List<TransitionNode>();
        private List<ArcPath> Arcs { get; set; } = new List<ArcPath>();
        private double TotalWidth { get; set; }
        private double TotalHeight { get; set; }
        private double StartEventX { get; set; }
        private double StartEventY { get; set; }
        private double EndEventX { get; set; }
        private double EndEventY { get; set; }

        /// <inheritdoc />
        protected override void OnParametersSet()
        {
            // The same condition that RenderToSvgString uses to fall back to the empty-message
            // SVG, so no layout is built when there is nothing to draw.
            if (AlphaResult != null && AlphaResult.Places.Count > 0)
            {
                CalculateLayout();
            }
            else
            {
                // Clearing the lists leaves the size and event coordinates from the previous
                // layout in place.
                Places.Clear();
                Transitions.Clear();
                Arcs.Clear();
            }
        }

        /// <summary>
        /// Calculates the layout positions for all Petri net elements.
        /// </summary>
        private void CalculateLayout()
        {
            if (AlphaResult == null)
                return;

            // Cleared first so that repeated parameter passes rebuild the diagram instead of
            // appending to the old one.
            Places.Clear();
            Transitions.Clear();
            Arcs.Clear();

            // Build MSAGL graph for layout
            var graph = new Microsoft.Msagl.Core.Layout.GeometryGraph();
            // Maps activity names to layout nodes so edges can be wired by name; the reverse maps
            // are filled but only the forward ones are read below.
            var nodes = new Dictionary<string, Microsoft.Msagl.Core.Layout.Node>();
            var placeNodes = new Dictionary<AlphaPlace, Microsoft.Msagl.Core.Layout.Node>();
            var nodeToActivity = new Dictionary<Microsoft.Msagl.Core.Layout.Node, string>();
            var placeToPlaceNode = new Dictionary<Microsoft.Msagl.Core.Layout.Node, AlphaPlace>();

            // Create virtual start and end nodes first
            var startNode = new Microsoft.Msagl.Core.Layout.Node()
            {
                BoundaryCurve = Microsoft.Msagl.Core.Geometry.Curves.CurveFactory.CreateCircle(15, new Microsoft.Msagl.Core.Geometry.Point(0, 0))
            };
            // Start and end are extra 15-unit circles that do not appear in AlphaResult; they give
            // the layout a single source and sink to anchor the flow.
            var endNode = new Microsoft.Msagl.Core.Layout.Node()
            {
                BoundaryCurve = Microsoft.Msagl.Core.Geometry.Curves.CurveFactory.CreateCircle(15, new Microsoft.Msagl.Core.Geometry.Point(0, 0))
            };
            graph.Nodes.Add(startNode);
            graph.Nodes.Add(endNode);

            // Create nodes for each activity (transition)
            foreach (var activity in AlphaResult.Activities)
            {
                var methodNode = new Microsoft.Msagl.Core.Layout.Node()
                {
                    BoundaryCurve = Microsoft.Msagl.Core.Geometry.Curves.CurveFactory.CreateRectangleWithRoundedCorners(TransitionWidth, TransitionHeight, 3, 3, new Microsoft.Msagl.Core.Geometry.Point(0, 0))
                };
                graph.Nodes.Add(methodNode);
                // Keyed by activity name, so a repeated name keeps only its last node in the map,
                // while every created node stays in the graph.
                nodes[activity] = methodNode;
                nodeToActivity[methodNode] = activity;
            }

            // Create nodes for each place
            foreach (var place in AlphaResult.Places)
            {
                var placeNode = new Microsoft.Msagl.Core.Layout.Node()
                {
                    BoundaryCurve = Microsoft.Msagl.Core.Geometry.Curves.CurveFactory.CreateCircle(PlaceRadius, new Microsoft.Msagl.Core.Geometry.Point(0, 0))
                };
                graph.Nodes.Add(placeNode);
                placeNodes[place] = placeNode;
                placeToPlaceNode[placeNode] = place;
            }

            // Create edges

            // Start -> Start activities
            foreach (var startActivity in AlphaResult.StartActivities)
            {
                // TryGetValue drops start activities that are not listed in Activities instead of
                // throwing.
                if (nodes.TryGetValue(startActivity, out var actNode))
                {
                    graph.Edges.Add(new Microsoft.Msagl.Core.Layout.Edge(startNode, actNode));
                }
            }

            // Input activities -> Place and Place -> Output activities
            foreach (var place in AlphaResult.Places)
            {
                // Every place was added to placeNodes in the loop above, so this indexer lookup
                // cannot miss.
                var placeNode = placeNodes[place];

                // Activity -> Place arcs
                foreach (var inputActivity in place.InputActivities)
                {
                    // Input activities feed tokens into the place, so the edge runs activity to
                    // place; unknown names are skipped.
                    if (nodes.TryGetValue(inputActivity, out var actNode))
                    {
                        graph.Edges.Add(new Microsoft.Msagl.Core.Layout.Edge(actNode, placeNode));
                    }
                }

                // Place -> Activity arcs
                foreach (var outputActivity in place.OutputActivities)
                {
                    if (nodes.TryGetValue(outputActivity, out var actNode))
                    {
                        // Output activities consume from the place, so the edge runs place to
                        // activity.
                        graph.Edges.Add(new Microsoft.Msagl.Core.Layout.Edge(placeNode, actNode));
                    }
                }
            }

            // End activities -> End
            foreach (var endActivity in AlphaResult.EndActivities)
            {
                if (nodes.TryGetValue(endActivity, out var actNode))
                {
                    graph.Edges.Add(new Microsoft.Msagl.Core.Layout.Edge(actNode, endNode));
                }
            }

            // Apply left-to-right layout using MSAGL
            var layoutSettings = new Microsoft.Msagl.Layout.Layered.SugiyamaLayoutSettings
            {
                Transformation = Microsoft.Msagl.Core.Geometry.Curves.PlaneTransformation.Rotation(Math.PI / 2),
            };

            // The quarter-turn rotation in the settings turns the layered layout's layers
            // sideways, so the flow from start to end runs across the width instead of down the
            // page.
            var layout = new Microsoft.Msagl.Layout.Layered.LayeredLayout(graph, layoutSettings);
            // After Run every node's boundary curve is moved to its final position and edges
            // receive curves, which the code below reads.
            layout.Run();

            // Find bounding box of the graph
            double minX = double.MaxValue, minY = double.MaxValue;
            // Bounding box over all nodes, start and end included, taken from each node's boundary
            // curve.
            double maxX = double.MinValue, maxY = double.MinValue;

            foreach (var node in graph.Nodes)
            {
                var bounds = node.BoundaryCurve.BoundingBox;
                minX = Math.Min(minX, bounds.Left);
                minY = Math.Min(minY, bounds.Bottom);
                maxX = Math.Max(maxX, bounds.Right);
                maxY = Math.Max(maxY, bounds.Top);
            }

            // Calculate offset to shift everything to positive coordinates with padding
            double offsetX = -minX + Padding;
            // Shifts the whole drawing so its smallest coordinate lands at Padding; for example
            // minX of -130 gives offsetX of 170, putting the leftmost node edge at x = 40.
            double offsetY = -minY + Padding;

            // Create start event
            var startBounds = startNode.BoundaryCurve.BoundingBox;
            // Events store their centre because RenderStartEndEvent draws the circle with cx and
            // cy directly, unlike places and transitions which store a corner.
            StartEventX = startBounds.Center.X + offsetX;
            StartEventY = startBounds.Center.Y + offsetY;

            // Create end event
            var endBounds = endNode.BoundaryCurve.BoundingBox;
            EndEventX = endBounds.Center.X + offsetX;
            EndEventY = endBounds.Center.Y + offsetY;

            // Apply layout: create transition nodes (rectangles)
            foreach (var kvp in nodes)
            {
                var activity = kvp.Key;
                var node = kvp.Value;
                var bounds = node.BoundaryCurve.BoundingBox;

                // The fill colour is resolved once here, so a later change to ActivityColors only
                // shows after the next layout pass.
                Transitions.Add(new TransitionNode
                {
                    Label = activity,
                    X = bounds.Left + offsetX,
                    Y = bounds.Bottom + offsetY,
                    FillColor = GetActivityColor(activity)
                });
            }

            // Apply layout: create place nodes (circles)
            foreach (var kvp in placeNodes)
            {
                var place = kvp.Key;
                var node = kvp.Value;
                var bounds = node.BoundaryCurve.BoundingBox;

                // Check if this is a start place (all inputs are from start activities)
                bool isStart = place.InputActivities.All(a => AlphaResult.StartActivities.Contains(a));

                // Place is shown by its bounding box corner; since the box is 2 × PlaceRadius
                // square, drawing at (PlaceRadius, PlaceRadius) inside the group centres the
                // circle on the layout position.
                Places.Add(new PlaceNode
                {
                    Label = place.Name,
                    X = bounds.Left + offsetX,
                    Y = bounds.Bottom + offsetY,
                    IsStart = isStart
                });
            }

            // Apply layout: create arc paths from MSAGL edge curves
            foreach (var edge in graph.Edges)
            {
                // Edges without a routed curve are left out of the drawing entirely.
                if (edge.Curve != null)
                {
                    var start = edge.Curve.Start;
                    var end = edge.Curve.End;

                    // Simple straight line for now
                    double x1 = start.X + offsetX;
                    // Only the curve's two endpoints are kept, so any bends the router produced
                    // are replaced by a single straight segment.
                    double y1 = start.Y + offsetY;
                    double x2 = end.X + offsetX;
                    double y2 = end.Y + offsetY;

                    Arcs.Add(new ArcPath
                    {
                        PathData = CreateArcPath(x1, y1, x2, y2)
                    });
                }
            }

            // Calculate total dimensions after layout
            TotalWidth = maxX - minX + TransitionWidth;
            // Size is the node extent plus a margin of TransitionWidth in each direction; it
            // becomes the viewBox size and the natural dimensions.
            TotalHeight = maxY - minY + TransitionWidth;
        }

        /// <summary>
        /// Creates an SVG path data string for an arc.
        /// </summary>
        private string CreateArcPath(double x1, double y1, double x2, double y2)
        {
            // Straight line between the two end points
            return FormattableString.Invariant($"M {x1},{y1} L {x2},{y2}");
        }


        /// <summary>
        /// Truncates a label if it exceeds the maximum length.
        /// </summary>
        private string TruncateLabel(string label)
        {
            // Null and empty labels both become an empty string, so callers never get null back.
            if (string.IsNullOrEmpty(label))
                return "";
            if (label.Length <= MaxLabelLength)
                return label;
            // Keeps the result exactly MaxLabelLength long by reserving two characters for the
            // dots; with 12, "ProcessPayment" (14 chars) becomes "ProcessPay..". MaxLabelLength
            // must be at least 2 for the Substring length to be valid.
            return label.Substring(0, MaxLabelLength - 2) + "..";
        }

        /// <summary>
        /// Gets the fill color for an activity from the activity colors dictionary.
        /// </summary>
        private string GetActivityColor(string activityName)
        {
            // Name lookup is exact as the dictionary's comparer defines it; a null dictionary or a
            // missing name falls through to the grey default.
            if (ActivityColors != null && ActivityColors.TryGetValue(activityName, out var color))
            {
                // Alpha is dropped; a colour made from (16, 185, 129) becomes "rgb(16,185,129)".
                return $"rgb({color.R},{color.G},{color.B})";
            }

            // Default color if no activity color is found
            return "#E5E7EB";
        }

        /// <summary>
        /// Gets the natural dimensions of the rendered diagram.
        /// </summary>
        public (double Width, double Height) GetNaturalDimensions()
        {
            // Reports the viewBox size from the last layout pass, not the size passed to
            // RenderToSvgString.
            return (TotalWidth, TotalHeight);
        }

        /// <summary>
        /// Renders the Petri net to an SVG string at the specified dimensions.
        /// </summary>
        public string RenderToSvgString(double width, double height)
        {
            // The empty result uses the requested size as its own viewBox so the message sits in
            // the middle of the area the caller asked for.
            if (AlphaResult == null || AlphaResult.Places.Count == 0)
                return CreateEmptySvg(width, height, "No Petri net available. Run Alpha Miner to discover a process model.");

            var sb = new StringBuilder();
            // Width and height set the output size while the viewBox is the layout size, so the
            // viewer scales the whole diagram to fit the requested dimensions.
            sb.AppendLine(FormattableString.Invariant($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{width}\" height=\"{height}\" viewBox=\"0 0 {TotalWidth} {TotalHeight}\" style=\"font-family: sans-serif; font-size: 11px;\">"));

            // Defs
            sb.AppendLine("  <defs>");
            // refX and refY place the arrow tip at the path end; userSpaceOnUse keeps the arrow
            // size independent of the stroke width.
            sb.AppendLine("    <marker id=\"petri-arrow\" markerWidth=\"10\" markerHeight=\"7\" refX=\"9\" refY=\"3.5\" orient=\"auto\" markerUnits=\"userSpaceOnUse\">");
            sb.AppendLine("      <polygon points=\"0,0 10,3.5 0,7\" fill=\"#9CA3AF\" />");
            sb.AppendLine("    </marker>");
            sb.AppendLine("  </defs>");

            // Render arcs
            foreach (var arc in Arcs)
            {
                // Arcs are written before nodes so places and transitions paint over the line
                // ends.
                sb.AppendLine($"  <path d=\"{arc.PathData}\" stroke=\"#9CA3AF\" stroke-width=\"2\" fill=\"none\" marker-end=\"url(#petri-arrow)\" />");
            }

            // Render places (circles)
            foreach (var place in Places)
            {
                sb.AppendLine(FormattableString.Invariant($"  <g transform=\"translate({place.X},{place.Y})\">"));
                sb.AppendLine($"    <circle cx=\"{PlaceRadius}\" cy=\"{PlaceRadius}\" r=\"{PlaceRadius}\" fill=\"white\" stroke=\"#9CA3AF\" stroke-width=\"2\" />");
                if (place.IsStart)
                {
                    // A third-radius dot inside the circle marks a start place.
                    sb.AppendLine(FormattableString.Invariant($"    <circle cx=\"{PlaceRadius}\" cy=\"{PlaceRadius}\" r=\"{PlaceRadius / 3d}\" fill=\"#10B981\" />"));
                }
                // Labels are escaped because place names come from mined data and may contain XML
                // special characters.
                sb.AppendLine($"    <title>{SvgExportHelpers.EscapeXml(place.Label)}</title>");
                sb.AppendLine("  </g>");
            }

            // Render transitions (rectangles)
            foreach (var transition in Transitions)
            {
                // The visible text is truncated, while the title below carries the full escaped
                // name for hover display.
                var label = TruncateLabel(transition.Label);
                sb.AppendLine(FormattableString.Invariant($"  <g transform=\"translate({transition.X},{transition.Y})\">"));
                sb.AppendLine($"    <rect width=\"{TransitionWidth}\" height=\"{TransitionHeight}\" rx=\"3\" ry=\"3\" fill=\"{transition.FillColor}\" stroke=\"#9CA3AF\" stroke-width=\"1\" />");
                sb.AppendLine(FormattableString.Invariant($"    <text x=\"{TransitionWidth / 2d}\" y=\"{TransitionHeight / 2d}\" text-anchor=\"middle\" dominant-baseline=\"middle\" fill=\"#000000\" font-size=\"10\">{SvgExportHelpers.EscapeXml(label)}</text>"));
                sb.AppendLine($"    <title>{SvgExportHelpers.EscapeXml(transition.Label)}</title>");
                sb.AppendLine("  </g>");
            }

            // Render start/end events
            RenderStartEndEvent(sb, StartEventX, StartEventY, 15, isStart: true);
            // Radius 15 matches the circle size given to the start and end nodes during layout, so
            // the events fill the space the layout reserved.
            RenderStartEndEvent(sb, EndEventX, EndEventY, 15, isStart: false);

            sb.AppendLine("</svg>");
            return sb.ToString();
        }

        /// <summary>
        /// Used when there is no net to draw; the message is escaped and centred on the requested
        /// area.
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
        /// Draws the virtual start and end nodes; both are filled circles, and the end event adds a
        /// white inner ring 4 units inside the edge, so with radius 15 the ring has radius 11.
        /// </summary>
        private static void RenderStartEndEvent(StringBuilder sb, double cx, double cy, double radius, bool isStart)
        {
            var fillColor = isStart ? "#10B981" : "#EF4444";
            var label = isStart ? "Start" : "End";

            sb.AppendLine($"  <g>");
            sb.AppendLine(FormattableString.Invariant($"    <circle cx=\"{cx}\" cy=\"{cy}\" r=\"{radius}\" fill=\"{fillColor}\" stroke=\"{fillColor}\" stroke-width=\"2\" />"));
            if (!isStart)
            {
                sb.AppendLine(FormattableString.Invariant($"    <circle cx=\"{cx}\" cy=\"{cy}\" r=\"{radius - 4}\" fill=\"none\" stroke=\"white\" stroke-width=\"2\" />"));
            }
            sb.AppendLine($"    <title>{label}</title>");
            sb.AppendLine($"  </g>");
        }

        /// <summary>
        /// Renders a transition label with truncation.
        /// </summary>
        private RenderFragment RenderTransitionLabel(TransitionNode transition) => builder =>
        {
            // Sequence numbers are fixed constants so the Blazor diff can match attributes across
            // renders; the text is centred in the transition rectangle.
            builder.OpenElement(0, "text");
            builder.AddAttribute(1, "x", FormattableString.Invariant($"{TransitionWidth / 2}"));
            builder.AddAttribute(2, "y", FormattableString.Invariant($"{TransitionHeight / 2}"));
            builder.AddAttribute(3, "text-anchor", "middle");
            builder.AddAttribute(4, "dominant-baseline", "middle");
            builder.AddAttribute(5, "fill", "#000000");
            builder.AddAttribute(6, "font-size", "10");
            builder.AddContent(7, TruncateLabel(transition.Label));
            builder.CloseElement();
        };
    }
}
