/*
 * Draws a process map layout as SVG in two ways: as a Blazor render tree inside a pan/zoom
 * container, and as a standalone SVG string for export. Each node's integer grid position goes
 * through ScaleX/ScaleY to get pixels, and those same pixel values size the canvas, route edge
 * paths and place edge labels. Both ways filter out hidden nodes and edges and draw edges before
 * nodes, so node shapes cover the ends of the edges. Edges find their endpoints by name in the
 * layout's full node list. Stroke widths are scaled against the busiest edge in the whole layout.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.ProcessMap;
using valdetor.BlockViews.Visualization.Export;
using valdetor.BlockViews.Visualization.Shared;

namespace valdetor.BlockViews.Visualization
{
    /// <summary>
    /// Process map visualization component using SVG rendering.
    /// </summary>
    public class ProcessMapSvg : ComponentBase, ISvgExportable
    {
        /// <summary>
        /// Gets or sets the process map layout data to render.
        /// </summary>
        [Parameter]
        public ProcessMapLayout Layout { get; set; }

        /// <summary>
        /// Gets or sets whether to show node labels.
        /// </summary>
        [Parameter]
        public bool ShowNodeLabels { get; set; } = true;

        /// <summary>
        /// Gets or sets the maximum character length for node labels.
        /// </summary>
        [Parameter]
        public int MaxLabelLength { get; set; } = 15;

        /// <summary>
        /// Gets or sets whether to show pan/zoom controls.
        /// </summary>
        [Parameter]
        public bool ShowPanZoomControls { get; set; } = true;

        /// <summary>
        /// Gets or sets the minimum height for the SVG container.
        /// </summary>
        [Parameter]
        public string MinHeight { get; set; } = "400px";

        /// <summary>
        /// Gets or sets the node width in pixels.
        /// </summary>
        [Parameter]
        public double NodeWidth { get; set; } = 120;

        /// <summary>
        /// Gets or sets the node height in pixels.
        /// </summary>
        [Parameter]
        public double NodeHeight { get; set; } = 40;

        /// <summary>
        /// Gets or sets the horizontal spacing between nodes.
        /// </summary>
        [Parameter]
        public double HorizontalSpacing { get; set; } = 60;

        /// <summary>
        /// Gets or sets the vertical spacing between nodes.
        /// </summary>
        [Parameter]
        public double VerticalSpacing { get; set; } = 40;

        /// <summary>
        /// Gets the padding around the visualization.
        /// </summary>
        private double Padding { get; } = 40;

        /// <summary>
        /// Gets or sets the default edge stroke color.
        /// </summary>
        [Parameter]
        public string DefaultEdgeColor { get; set; } = "#6B7280";

        /// <summary>
        /// Gets or sets the color mapping for activities.
        /// </summary>
        [Parameter]
        public Dictionary<string, Color> ActivityColors { get; set; }

        /// <summary>
        /// Gets or sets whether to show edge labels with case counts.
        /// </summary>
        [Parameter]
        public bool ShowEdgeLabels { get; set; }

        /// <summary>
        /// Gets or sets a custom edge color function.
        /// </summary>
        [Parameter]
        public Func<ProcessMapEdge, string> GetCustomEdgeColor { get; set; }

        /// <summary>
        /// Gets whether there are nodes to display.
        /// </summary>
        private bool HasNodes => VisibleNodes.Any();

        /// <summary>
        /// Gets the visible nodes.
        /// </summary>
        private IEnumerable<ProcessMapNode> VisibleNodes =>
            Layout?.Nodes?.Where(n => !n.Hidden) ?? Enumerable.Empty<ProcessMapNode>();

        /// <summary>
        /// Gets the visible edges.
        /// </summary>
        private IEnumerable<ProcessMapEdge> VisibleEdges =>
            Layout?.Edges?.Where(e => !e.Hidden) ?? Enumerable.Empty<ProcessMapEdge>();

        /// <summary>
        /// Gets the calculated SVG width based on layout.
        /// </summary>
        private double CalculatedWidth
        {
            get
            {
                // An empty or fully hidden node array falls back to a fixed 400-pixel width so the
                // container still has a size; BuildRenderTree shows the empty message before this
                // fallback would be drawn.
                if (!HasNodes)
                {
                    return 400;
                }
                // Only visible nodes count toward the width, so a hidden node at the far right
                // does not leave blank space.
                var maxX = VisibleNodes.Max(n => n.X);
                // Worked example with the defaults: maxX = 3 gives ScaleX = 40 + 3 * (120 + 60) =
                // 580, plus 120 for the node and 80 for the padding term, so the width is 780.
                return ScaleX(maxX) + NodeWidth + Padding * 2;
            }
        }

        /// <summary>
        /// Gets the calculated SVG height based on layout.
        /// </summary>
        private double CalculatedHeight
        {
            get
            {
                if (!HasNodes)
                {
                    // This mirrors the width fallback: with no visible nodes the height is a fixed
                    // 300.
                    return 300;
                }
                // As with the width, only visible nodes count toward the height.
                var maxY = VisibleNodes.Max(n => n.Y);
                // Worked example with the defaults: maxY = 2 gives ScaleY = 40 + 2 * (40 + 40) =
                // 200, plus 40 for the node and 80 for the padding term, so the height is 320.
                return ScaleY(maxY) + NodeHeight + Padding * 2;
            }
        }

        /// <summary>
        /// Converts grid X coordinate to pixel X.
        /// </summary>
        private double ScaleX(int x)
        {
            // One grid column spans a node width plus the horizontal gap, offset by the left
            // padding, so x = 0 maps to 40 and x = 2 maps to 40 + 2 * 180 = 400 with the defaults.
            return Padding + (x * (NodeWidth + HorizontalSpacing));
        }

        /// <summary>
        /// Converts grid Y coordinate to pixel Y.
        /// </summary>
        private double ScaleY(int y)
        {
            // One grid row spans a node height plus the vertical gap, so y = 1 maps to 40 + 80 =
            // 120 with the defaults.
            return Padding + (y * (NodeHeight + VerticalSpacing));
        }

        /// <summary>
        /// Gets a node by name from the layout.
        /// </summary>
        private ProcessMapNode GetNode(string name)
        {
            // A null or empty name, or a layout without a node array, yields null, and both render
            // paths then skip the edge.
            if (string.IsNullOrEmpty(name) || Layout?.Nodes == null)
                return null;
            // Matches on the exact Name over every layout node, hidden ones included, and the
            // first match wins if names repeat.
            return Layout.Nodes.FirstOrDefault(n => n.Name == name);
        }

        /// <summary>
        /// Calculates the edge path from source to target.
        /// </summary>
        private string CalculateEdgePath(ProcessMapNode source, ProcessMapNode target, ProcessMapEdge edge)
        {
            var sourceX = ScaleX(source.X);
            var sourceY = ScaleY(source.Y);
            var targetX = ScaleX(target.X);
            var targetY = ScaleY(target.Y);

            double x1, y1, x2, y2;

            // If the target lies in a column to the right, the edge leaves the middle of the
            // source's right side and enters the middle of the target's left side.
            if (source.X < target.X)
            {
                x1 = sourceX + NodeWidth;
                y1 = sourceY + NodeHeight / 2;
                x2 = targetX;
                y2 = targetY + NodeHeight / 2;
            }
            else if (source.X > target.X)
            {
                // If the target lies in a column to the left, the sides are swapped: the edge
                // leaves the source's left side and enters the target's right side.
                x1 = sourceX;
                y1 = sourceY + NodeHeight / 2;
                x2 = targetX + NodeWidth;
                y2 = targetY + NodeHeight / 2;
            }
            else
            {
                // When both nodes share a column, the edge runs between horizontal centres. It
                // uses the bottom and top sides when it goes down and the top and bottom sides
                // otherwise, and that includes a node linked to itself.
                x1 = sourceX + NodeWidth / 2;
                x2 = targetX + NodeWidth / 2;
                if (source.Y < target.Y)
                {
                    y1 = sourceY + NodeHeight;
                    y2 = targetY;
                }
                else
                {
                    y1 = sourceY;
                    y2 = targetY + NodeHeight;
                }
            }

            // Use straight line if aligned, otherwise bezier
            if (Math.Abs(y1 - y2) < 0.1)
            {
                // This branch covers endpoints at the same height, for example neighbours in one
                // row. Invariant formatting keeps a period as the decimal separator in the path
                // data whatever the current culture is.
                return FormattableString.Invariant($"M {x1},{y1} L {x2},{y2}");
            }

            // Both control points sit at the horizontal midpoint, so the curve leaves and arrives
            // horizontally as an S shape. For example, x1 = 160 and x2 = 220 put both controls at
            // x = 190. For a same-column edge x1 equals x2, so the curve stays vertical.
            var controlOffset = (x1 + x2) / 2;
            return FormattableString.Invariant($"M {x1},{y1} C {controlOffset},{y1} {controlOffset},{y2} {x2},{y2}");
        }

        /// <summary>
        /// Calculate edge label position.
        /// </summary>
        private (double X, double Y) CalculateEdgeLabelPosition(ProcessMapNode source, ProcessMapNode target)
        {
            // The label goes halfway between the two node centres, lifted 5 pixels. With the
            // defaults, nodes at (0,0) and (1,0) have centres (100,60) and (280,60), which gives
            // the label position (190,55).
            var sourceX = ScaleX(source.X) + NodeWidth / 2;
            var sourceY = ScaleY(source.Y) + NodeHeight / 2;
            var targetX = ScaleX(target.X) + NodeWidth / 2;
            var targetY = ScaleY(target.Y) + NodeHeight / 2;
            return ((sourceX + targetX) / 2, (sourceY + targetY) / 2 - 5);
        }

        /// <summary>
        /// Gets the node background color.
        /// </summary>
        private string GetNodeColor(ProcessMapNode node)
        {
            // The lookup uses Name, not DisplayName. The colour's red, green and blue bytes become
            // two-digit hex and alpha is dropped, so (255, 0, 128) becomes #FF0080.
            if (ActivityColors != null && node.Name != null && ActivityColors.TryGetValue(node.Name, out var color))
            {
                return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
            }
            // Nodes with no colour map or no entry for their name get this fixed fill.
            return "#E5E7EB";
        }

        /// <summary>
        /// Gets the edge color.
        /// </summary>
        private string GetEdgeColor(ProcessMapEdge edge)
        {
            // The custom colour function wins unless it returns null or an empty string, in which
            // case DefaultEdgeColor is used.
            if (GetCustomEdgeColor != null)
            {
                var customColor = GetCustomEdgeColor(edge);
                if (!string.IsNullOrEmpty(customColor))
                    return customColor;
            }
            return DefaultEdgeColor;
        }

        /// <summary>
        /// Calculates edge stroke width based on case count.
        /// </summary>
        private double GetEdgeWidth(ProcessMapEdge edge)
        {
            // Widths run from 2 to 8 pixels, relative to the largest CaseCount among all layout
            // edges, hidden ones included. For example, a maximum of 200 and an edge count of 50
            // give 2 + 0.25 * 6 = 3.5.
            if (Layout?.Edges == null || Layout.Edges.Length == 0)
                return 2;
            var maxCount = Layout.Edges.Max(e => e.CaseCount);
            // When every count is zero or less, all edges get the base width of 2 and the division
            // below is never reached.
            if (maxCount <= 0)
                return 2;
            var ratio = (double)edge.CaseCount / maxCount;
            return 2 + (ratio * 6);
        }

        /// <summary>
        /// Builds tooltip for a node.
        /// </summary>
        private string GetNodeTooltip(ProcessMapNode node)
        {
            // Parts are joined with " - ", for example "Approve - Cases: 1,234 - (25%)". If a node
            // has no name and no counts the tooltip is empty.
            var parts = new List<string>();
            if (!string.IsNullOrEmpty(node.DisplayName))
            {
                parts.Add(node.DisplayName);
            }
            else if (!string.IsNullOrEmpty(node.Name))
            {
                parts.Add(node.Name);
            }
            if (node.CaseCount > 0)
            {
                // N0 adds group separators using the current culture.
                parts.Add($"Cases: {node.CaseCount:N0}");
            }
            if (node.CasePercent > 0)
            {
                // P0 treats CasePercent as a fraction, so 0.25 shows as about 25% in the current
                // culture's format.
                parts.Add($"({node.CasePercent:P0})");
            }
            return string.Join(" - ", parts);
        }

        /// <summary>
        /// Builds tooltip for an edge.
        /// </summary>
        private string GetEdgeTooltip(ProcessMapEdge edge)
        {
            var parts = new List<string>();
            if (edge.Source != null && edge.Target != null)
            {
                // The null-coalescing only falls back to Name when DisplayName is null. An empty
                // DisplayName is printed as it is, unlike in the node tooltip.
                parts.Add($"{edge.Source.DisplayName ?? edge.Source.Name} -> {edge.Target.DisplayName ?? edge.Target.Name}");
            }
            if (edge.CaseCount > 0)
            {
                parts.Add($"Cases: {edge.CaseCount:N0}");
            }
            if (edge.DurationAggregate.HasValue)
            {
                parts.Add($"Duration: {FormatDuration(edge.DurationAggregate.Value)}");
            }
            return string.Join(" - ", parts);
        }

        /// <summary>
        /// Formats a duration TimeSpan into a human-readable string.
        /// </summary>
        private static string FormatDuration(TimeSpan duration)
        {
            // Picks the largest unit that has at least one whole step and shows one decimal. For
            // example, 36 hours gives "1.5d", 90 minutes gives "1.5h", and 30 seconds gives
            // "30.0s". Negative durations fall through to seconds.
            if (duration.TotalDays >= 1)
                return $"{duration.TotalDays:F1}d";
            if (duration.TotalHours >= 1)
                return $"{duration.TotalHours:F1}h";
            if (duration.TotalMinutes >= 1)
                return $"{duration.TotalMinutes:F1}m";
            return $"{duration.TotalSeconds:F1}s";
        }

        /// <summary>
        /// Renders the interactive process map inside a pan/zoom container.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A missing layout or one with only hidden nodes shows a text message instead of the
            // container. Sequence number 46 is kept apart from the numbers used by the map frames.
            if (Layout == null || !HasNodes)
            {
                builder.AddMarkupContent(46, "<div class=\"tw-text-gray-500 tw-text-sm tw-italic tw-text-center tw-py-4\">\r\n        No process map data available.\r\n    </div>");
                return;
            }

            // Render tree sequence numbers are fixed per source position so Blazor can match
            // frames between renders, so each call keeps its own constant number.
            builder.OpenComponent<PanZoomSvgContainer>(0);
            builder.AddComponentParameter(1, "Width", (double?)CalculatedWidth);
            builder.AddComponentParameter(2, "Height", (double?)CalculatedHeight);
            builder.AddComponentParameter(3, "ShowControls", ShowPanZoomControls);
            builder.AddComponentParameter(4, "MinHeight", MinHeight);
            // The SVG body is passed as the container's ChildContent fragment, so it renders
            // inside the pan/zoom wrapper with the width and height given above.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildMapContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the SVG content with edges and nodes.
        /// </summary>
        private void BuildMapContent(RenderTreeBuilder builder)
        {
            // The width, height and viewBox all use the calculated size, so one SVG unit equals
            // one pixel at natural size.
            builder.OpenElement(6, "svg");
            builder.AddAttribute(7, "width", FormattableString.Invariant($"{CalculatedWidth}"));
            builder.AddAttribute(8, "height", FormattableString.Invariant($"{CalculatedHeight}"));
            builder.AddAttribute(9, "style", "font-family: sans-serif; font-size: 12px;");
            builder.AddAttribute(10, "viewBox", FormattableString.Invariant($"0 0 {CalculatedWidth} {CalculatedHeight}"));

            builder.OpenElement(11, "defs");
            // The marker id "pm-arrow" must match the ArrowMarkerId passed to each edge below, or
            // the arrowheads won't resolve.
            builder.OpenComponent<SvgArrowMarker>(12);
            builder.AddComponentParameter(13, "MarkerId", "pm-arrow");
            builder.AddComponentParameter(14, "Color", "#9CA3AF");
            builder.CloseComponent();
            builder.CloseElement();

            // Render edges first (behind nodes)
            foreach (var edge in VisibleEdges)
            {
                // Edges without both endpoints cannot be placed, so they are skipped.
                if (edge.Source == null || edge.Target == null)
                    continue;

                // Endpoints are resolved by name through the layout's node list to get their grid
                // coordinates. An edge whose endpoint is not found there is dropped.
                var sourceNode = GetNode(edge.Source.Name);
                var targetNode = GetNode(edge.Target.Name);
                if (sourceNode == null || targetNode == null)
                    continue;

                var pathData = CalculateEdgePath(sourceNode, targetNode, edge);
                builder.OpenComponent<SvgEdge>(15);
                builder.AddComponentParameter(16, "PathData", pathData);
                builder.AddComponentParameter(17, "StrokeWidth", GetEdgeWidth(edge));
                builder.AddComponentParameter(18, "Color", GetEdgeColor(edge));
                builder.AddComponentParameter(19, "ShowArrow", true);
                builder.AddComponentParameter(20, "ArrowMarkerId", "pm-arrow");
                builder.AddComponentParameter(21, "TooltipText", GetEdgeTooltip(edge));
                builder.CloseComponent();

                // The label is added as raw markup, and only the numeric case count and the
                // computed coordinates are interpolated into it.
                if (ShowEdgeLabels && edge.CaseCount > 0)
                {
                    var (labelX, labelY) = CalculateEdgeLabelPosition(sourceNode, targetNode);
                    builder.AddContent(22, new MarkupString(FormattableString.Invariant($@"<text x=""{labelX}"" y=""{labelY}"" text-anchor=""middle"" fill=""#6B7280"" font-size=""9"">{edge.CaseCount}</text>")));
                }
            }

            // Render nodes (skip hidden nodes)
            foreach (var node in VisibleNodes)
            {
                // Nodes are drawn after every edge so their shapes cover the edge ends.
                var x = ScaleX(node.X);
                var y = ScaleY(node.Y);

                // Start and End nodes are drawn as circles of radius 15 centred in their grid
                // cell. Result nodes are never drawn, and every other type becomes an activity
                // box.
                if (node.NodeType == NodeTypeEnum.Start)
                {
                    builder.OpenComponent<SvgStartEndEvent>(23);
                    builder.AddComponentParameter(24, "CenterX", x + NodeWidth / 2);
                    builder.AddComponentParameter(25, "CenterY", y + NodeHeight / 2);
                    builder.AddComponentParameter(26, "Radius", 15d);
                    builder.AddComponentParameter(27, "IsStart", true);
                    builder.AddComponentParameter(28, "ShowLabel", ShowNodeLabels);
                    builder.AddComponentParameter(29, "TooltipText", "Start");
                    builder.CloseComponent();
                }
                else if (node.NodeType == NodeTypeEnum.End)
                {
                    builder.OpenComponent<SvgStartEndEvent>(30);
                    builder.AddComponentParameter(31, "CenterX", x + NodeWidth / 2);
                    builder.AddComponentParameter(32, "CenterY", y + NodeHeight / 2);
                    builder.AddComponentParameter(33, "Radius", 15d);
                    builder.AddComponentParameter(34, "IsStart", false);
                    builder.AddComponentParameter(35, "ShowLabel", ShowNodeLabels);
                    builder.AddComponentParameter(36, "TooltipText", "End");
                    builder.CloseComponent();
                }
                else if (node.NodeType != NodeTypeEnum.Result)
                {
                    builder.OpenComponent<SvgActivityNode>(37);
                    builder.AddComponentParameter(38, "X", x);
                    builder.AddComponentParameter(39, "Y", y);
                    builder.AddComponentParameter(40, "Width", NodeWidth);
                    builder.AddComponentParameter(41, "Height", NodeHeight);
                    // The label falls back from DisplayName to Name to an empty string, so the
                    // child component never receives null.
                    builder.AddComponentParameter(42, "Label", node.DisplayName ?? node.Name ?? "");
                    builder.AddComponentParameter(43, "BackgroundColor", GetNodeColor(node));
                    builder.AddComponentParameter(44, "TooltipText", GetNodeTooltip(node));
                    builder.AddComponentParameter(45, "MaxLabelLength", (int?)MaxLabelLength);
                    builder.CloseComponent();
                }
            }

            builder.CloseElement();
        }

        #region ISvgExportable Implementation

        /// <summary>
        /// Gets the natural aspect ratio and dimensions of this SVG visualization.
        /// </summary>
        public (double Width, double Height) GetNaturalDimensions()
        {
            // Returns the same size used for the interactive view, so an exporter can keep the
            // map's aspect ratio when it picks an output size.
            return (CalculatedWidth, CalculatedHeight);
        }

        /// <summary>
        /// Renders the process map as a static SVG string without interactive elements.
        /// </summary>
        public string RenderToSvgString(double width, double height)
        {
            // The requested width and height set the outer size while the viewBox stays at the
            // natural size, so the content scales. For example, width 390 for a natural width of
            // 780 draws the map at half scale.
            if (Layout == null || !HasNodes)
            {
                return CreateEmptySvg(width, height, "No process map data available.");
            }

            var sb = new StringBuilder();
            sb.AppendLine(FormattableString.Invariant($@"<svg xmlns=""http://www.w3.org/2000/svg"" width=""{width}"" height=""{height}"" viewBox=""0 0 {CalculatedWidth} {CalculatedHeight}"" style=""font-family: sans-serif; font-size: 12px;"">"));

            // Arrow marker definition
            sb.AppendLine(@"  <defs>");
            // This inline marker stands in for SvgArrowMarker in the static output, and its id
            // must match the marker-end reference on each path.
            sb.AppendLine(@"    <marker id=""pm-arrow"" markerWidth=""10"" markerHeight=""7"" refX=""9"" refY=""3.5"" orient=""auto"" markerUnits=""userSpaceOnUse"">");
            sb.AppendLine(@"      <polygon points=""0,0 10,3.5 0,7"" fill=""#9CA3AF"" />");
            sb.AppendLine(@"    </marker>");
            sb.AppendLine(@"  </defs>");

            // Render edges first (behind nodes)
            foreach (var edge in VisibleEdges)
            {
                // These are the same skip rules as the interactive view: both endpoints must be
                // set and both must resolve by name.
                if (edge.Source != null && edge.Target != null)
                {
                    var sourceNode = GetNode(edge.Source.Name);
                    var targetNode = GetNode(edge.Target.Name);
                    if (sourceNode != null && targetNode != null)
                    {
                        var pathData = CalculateEdgePath(sourceNode, targetNode, edge);
                        var strokeWidth = GetEdgeWidth(edge);
                        var strokeColor = GetEdgeColor(edge);

                        sb.AppendLine("  <g>");
                        // Each path references the marker defined above and takes the same width
                        // and colour rules as the interactive edges.
                        sb.AppendLine(FormattableString.Invariant($@"    <path d=""{pathData}"" stroke=""{strokeColor}"" stroke-width=""{strokeWidth}"" fill=""none"" marker-end=""url(#pm-arrow)"" />"));

                        if (ShowEdgeLabels && edge.CaseCount > 0)
                        {
                            var (labelX, labelY) = CalculateEdgeLabelPosition(sourceNode, targetNode);
                            sb.AppendLine(FormattableString.Invariant($@"    <text x=""{labelX}"" y=""{labelY}"" text-anchor=""middle"" fill=""#6B7280"" font-size=""9"">{edge.CaseCount}</text>"));
                        }

                        sb.AppendLine("  </g>");
                    }
                }
            }

            // Render nodes (skip hidden nodes)
            foreach (var node in VisibleNodes)
            {
                var x = ScaleX(node.X);
                var y = ScaleY(node.Y);

                if (node.NodeType == NodeTypeEnum.Start)
                {
                    // The circle label appears only when ShowNodeLabels is set, but the tooltip is
                    // always written.
                    RenderStartEndEvent(sb, x + (NodeWidth / 2), y + (NodeHeight / 2), 15, isStart: true,
                        ShowNodeLabels ? "Start" : null, "Start");
                }
                else if (node.NodeType == NodeTypeEnum.End)
                {
                    RenderStartEndEvent(sb, x + (NodeWidth / 2), y + (NodeHeight / 2), 15, isStart: false,
                        ShowNodeLabels ? "End" : null, "End");
                }
                else if (node.NodeType != NodeTypeEnum.Result)
                {
                    // Labels are truncated and escaped inside RenderActivityNode, so the raw
                    // display name is passed here.
                    RenderActivityNode(sb, x, y, NodeWidth, NodeHeight,
                        node.DisplayName ?? node.Name ?? "", GetNodeColor(node), GetNodeTooltip(node),
                        MaxLabelLength);
                }
            }

            sb.AppendLine("</svg>");
            return sb.ToString();
        }

        private static string CreateEmptySvg(double width, double height, string message)
        {
            var sb = new StringBuilder();
            // Here the viewBox equals the requested size, so the message is drawn at 1:1 and
            // centred.
            sb.AppendLine(FormattableString.Invariant($@"<svg xmlns=""http://www.w3.org/2000/svg"" width=""{width}"" height=""{height}"" viewBox=""0 0 {width} {height}"" style=""font-family: sans-serif;"">"));
            sb.AppendLine(FormattableString.Invariant($@"  <text x=""{width / 2}"" y=""{height / 2}"" text-anchor=""middle"" fill=""#6B7280"" font-size=""14"">{System.Web.HttpUtility.HtmlEncode(message)}</text>"));
            sb.AppendLine("</svg>");
            return sb.ToString();
        }

        private static void RenderActivityNode(StringBuilder sb, double x, double y, double width, double height,
            string label, string bgColor, string tooltip, int maxLabelLength)
        {
            // Long labels are cut to maxLabelLength - 2 characters plus "..", so the result keeps
            // exactly the maximum length. For example, a 20-character label with a maximum of 15
            // becomes 13 characters plus "..". A maximum below 2 with a longer label makes
            // Substring throw ArgumentOutOfRangeException.
            var displayLabel = label.Length > maxLabelLength
                ? label.Substring(0, maxLabelLength - 2) + ".."
                : label;
            // The text colour is chosen from the background so the label stays readable on any
            // fill.
            var textColor = SvgExportHelpers.GetContrastingTextColor(bgColor);

            // Translating the group lets the rectangle and the centred text use local coordinates
            // starting at 0,0.
            sb.AppendLine(FormattableString.Invariant($@"  <g transform=""translate({x},{y})"">"));
            sb.AppendLine(FormattableString.Invariant($@"    <rect width=""{width}"" height=""{height}"" rx=""4"" ry=""4"" fill=""{bgColor}"" stroke=""#9CA3AF"" stroke-width=""1"" />"));
            sb.AppendLine(FormattableString.Invariant($@"    <text x=""{width / 2}"" y=""{height / 2}"" text-anchor=""middle"" dominant-baseline=""middle"" fill=""{textColor}"" font-size=""{11}"">{System.Web.HttpUtility.HtmlEncode(displayLabel)}</text>"));
            if (!string.IsNullOrEmpty(tooltip))
            {
                // A title child gives a hover tooltip in SVG viewers, and HtmlEncode escapes
                // markup characters in it.
                sb.AppendLine($@"    <title>{System.Web.HttpUtility.HtmlEncode(tooltip)}</title>");
            }
            sb.AppendLine("  </g>");
        }

        private static void RenderStartEndEvent(StringBuilder sb, double cx, double cy, double radius,
            bool isStart, string label, string tooltip)
        {
            // Start and end events get a fixed fill colour by kind.
            var eventColor = isStart ? "#10B981" : "#EF4444";

            sb.AppendLine("  <g>");
            sb.AppendLine(FormattableString.Invariant($@"    <circle cx=""{cx}"" cy=""{cy}"" r=""{radius}"" fill=""{eventColor}"" stroke=""{eventColor}"" stroke-width=""2"" />"));

            // End events get an inner ring 4 pixels smaller, so a radius of 15 gives a ring of
            // radius 11.
            if (!isStart)
            {
                // Inner circle for end event (concentric styling)
                sb.AppendLine(FormattableString.Invariant($@"    <circle cx=""{cx}"" cy=""{cy}"" r=""{radius - 4}"" fill=""none"" stroke=""white"" stroke-width=""2"" />"));
            }

            if (!string.IsNullOrEmpty(label))
            {
                // The label baseline sits below the circle at cy + radius + 14, so it lands 29
                // pixels under the centre when the radius is 15.
                sb.AppendLine(FormattableString.Invariant($@"    <text x=""{cx}"" y=""{cy + radius + 5 + 9}"" text-anchor=""middle"" fill=""#6B7280"" font-size=""{10}"">{System.Web.HttpUtility.HtmlEncode(label)}</text>"));
            }

            if (!string.IsNullOrEmpty(tooltip))
            {
                sb.AppendLine($@"    <title>{System.Web.HttpUtility.HtmlEncode(tooltip)}</title>");
            }
            sb.AppendLine("  </g>");
        }

        #endregion
    }
}
