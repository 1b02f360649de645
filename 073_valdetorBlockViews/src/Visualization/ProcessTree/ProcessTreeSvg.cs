/*
 * Lays out an Inductive Miner process tree top-down and draws it two ways: as positioned HTML
 * inside a Blazor component, and as a standalone SVG string for export. Each parameter update runs
 * CalculateLayout. It builds a mirror tree of TreeLayoutNode objects with subtree widths measured
 * bottom-up, places node centers top-down, flattens the nodes into a list and produces
 * elbow-shaped connector polylines. BuildRenderTree and RenderToSvgString both read only the
 * shared Layout state, plus TreeNode and ActivityColors, so the layout must exist before either
 * renders. When there is no tree, both show a placeholder message. Start and end markers are
 * placed above the root and below the deepest node.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews.Visualization.Export;
using valdetor.Engine.Discovery.InductiveMiner;

namespace valdetor.BlockViews.Visualization.ProcessTree
{
    /// <summary>
    /// Renders an hierarchical tree view of an Inductive Miner process tree.
    /// Uses HTML elements for container-based rendering (matches BPMN Editor variant flow style).
    /// </summary>
    public class ProcessTreeSvg : ComponentBase, ISvgExportable
    {
        /// <summary>
        /// Layout copy of one process tree node. X is the node's horizontal center and Y its top
        /// edge, so renderers compute the left edge as X - Width / 2. SubtreeWidth is the
        /// horizontal span reserved for the node and all its descendants.
        /// </summary>
        private sealed class TreeLayoutNode
        {
            public ProcessTreeBaseNode SourceNode { get; set; }
            public string CssClass { get; set; } = "";
            /// <summary>
            /// Horizontal center, set by PositionNode; not the left edge.
            /// </summary>
            public double X { get; set; }
            /// <summary>
            /// Top edge of the node box.
            /// </summary>
            public double Y { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
            /// <summary>
            /// Filled bottom-up in BuildLayoutNode and read top-down by PositionNode to size each
            /// child's slot.
            /// </summary>
            public double SubtreeWidth { get; set; }
            public bool IsOperator { get; set; }
            public bool IsSilent { get; set; }
            public string Symbol { get; set; } = "";
            public string Label { get; set; } = "";
            public string ColorStyle { get; set; } = "";
            public string BorderClass { get; set; } = "";
            public string Tooltip { get; set; } = "";
            public List<TreeLayoutNode> Children { get; set; } = new List<TreeLayoutNode>();
        }

        /// <summary>
        /// Holds one polyline as an SVG points string ("x,y x,y ..."), formatted with the invariant
        /// culture so it can be written into HTML and SVG unchanged.
        /// </summary>
        private sealed class TreeConnection
        {
            public string Points { get; set; } = "";
        }

        /// <summary>
        /// The complete result of one layout pass. Nodes are in pre-order, with each parent before
        /// its children, and Connections are in the order GenerateConnections emitted them.
        /// </summary>
        private sealed class TreeLayout
        {
            public List<TreeLayoutNode> Nodes { get; set; } = new List<TreeLayoutNode>();
            public List<TreeConnection> Connections { get; set; } = new List<TreeConnection>();
            public double TotalWidth { get; set; }
            public double TotalHeight { get; set; }
            public double StartNodeX { get; set; }
            public double StartNodeY { get; set; }
            public double EndNodeX { get; set; }
            public double EndNodeY { get; set; }
            /// <summary>
            /// Top edge of the root node, where the connector from the start marker ends.
            /// </summary>
            public double RootNodeY { get; set; }
        }

        // Node dimensions (matching BPMN Editor)
        private const double OPERATOR_WIDTH = 28;
        /// <summary>
        /// Operator boxes are square, and their fixed size is also the minimum SubtreeWidth of any
        /// operator.
        /// </summary>
        private const double OPERATOR_HEIGHT = 28;
        private const double ACTIVITY_MIN_WIDTH = 60;
        private const double ACTIVITY_HEIGHT = 24;

        // Spacing (matching BPMN Editor)
        private const double HORIZONTAL_GAP = 12;
        /// <summary>
        /// Space between a parent's bottom and its children's tops. Connectors bend at half of it
        /// (16). It is also added once to TotalWidth and TotalHeight as margin.
        /// </summary>
        private const double VERTICAL_GAP = 32;
        private const double PADDING = 16;

        // Start/end node sizes
        private const double START_END_SIZE = 24;
        /// <summary>
        /// Together with PADDING and START_END_SIZE this puts the root's top at 16 + 24 + 8 = 48.
        /// </summary>
        private const double START_END_GAP = 8;

        #region Parameters

        /// <summary>
        /// The process tree to visualize.
        /// </summary>
        [Parameter]
        public ProcessTreeBaseNode TreeNode { get; set; }

        /// <summary>
        /// Dictionary mapping activity names to colors.
        /// </summary>
        [Parameter]
        public Dictionary<string, Color> ActivityColors { get; set; } = new Dictionary<string, Color>();

        /// <summary>
        /// Maximum characters to display in activity labels.
        /// </summary>
        [Parameter]
        public int MaxDisplayLength { get; set; } = 12;

        #endregion

        #region Layout Calculation (matching BPMN Editor algorithm)

        /// <summary>
        /// Null whenever TreeNode is null. Both renderers check it before reading any coordinates.
        /// </summary>
        private TreeLayout Layout { get; set; }

        /// <summary>
        /// Called when parameters are set - calculates layout.
        /// </summary>
        protected override void OnParametersSet()
        {
            // Recomputed on every parameter set, so a new TreeNode or MaxDisplayLength rebuilds
            // widths and positions. Activity background styles for the HTML view are also captured
            // at this point.
            if (TreeNode != null)
            {
                CalculateLayout();
            }
            else
            {
                Layout = null;
            }
        }

        /// <summary>
        /// Calculates the layout for the process tree using a top-down algorithm.
        /// </summary>
        private void CalculateLayout()
        {
            // With no tree, the layout is cleared so that renderers fall back to the placeholder.
            if (TreeNode == null)
            {
                Layout = null;
                return;
            }

            // A fresh layout replaces the previous one entirely, so old nodes and connections
            // never carry over.
            Layout = new TreeLayout();

            // Build layout nodes from process tree
            var rootLayoutNode = BuildLayoutNode(TreeNode);

            // Position nodes using recursive algorithm
            var centerX = PADDING + rootLayoutNode.SubtreeWidth / 2;
            // The root's center sits at PADDING plus half its subtree width, so the leftmost
            // descendant starts exactly at x = 16. For example, a subtree width of 200 gives
            // centerX 116 and a children span of 16 to 216. The root's top is at 48.
            var y = PADDING + START_END_SIZE + START_END_GAP; // Space for padding, start node and gap

            // Positioning must follow BuildLayoutNode, because it relies on every SubtreeWidth
            // being final. Flattening and connection generation must follow positioning, because
            // they read X and Y.
            PositionNode(rootLayoutNode, centerX, y);

            // Flatten nodes for rendering
            FlattenNodes(rootLayoutNode, Layout.Nodes);

            // Generate connections with bend points (orthogonal/elbow style)
            GenerateConnections(rootLayoutNode, Layout.Connections);

            // Calculate total dimensions
            Layout.TotalWidth = rootLayoutNode.SubtreeWidth + VERTICAL_GAP;
            // TotalWidth is the subtree plus 32, which leaves 16 on each side. For TotalHeight,
            // CalculateTreeHeight returns the deepest bottom minus 48, and 32 + 48 + 16 is added
            // back. A lone activity root (top 48, bottom 72) therefore gives 24 + 96 = 120.
            Layout.TotalHeight = CalculateTreeHeight(rootLayoutNode) + VERTICAL_GAP + START_END_SIZE * 2 + PADDING;

            // Start node position (above root)
            Layout.StartNodeX = centerX;
            // The start marker occupies y 16 to 40. The gap from 40 down to the root at 48 is
            // bridged by the start connector.
            Layout.StartNodeY = PADDING;

            // Root node is positioned below start
            Layout.RootNodeY = y;

            // End node position (below the tree)
            Layout.EndNodeX = centerX;
            // In the 120-high example, the end marker's top lands at 80. That is 8 below the
            // deepest bottom at 72, and it leaves 16 of padding under its 24-pixel circle.
            Layout.EndNodeY = Layout.TotalHeight - PADDING - START_END_SIZE;
        }

        /// <summary>
        /// Builds layout nodes from the process tree structure.
        /// </summary>
        private TreeLayoutNode BuildLayoutNode(ProcessTreeBaseNode node)
        {
            // Recurses into operands before computing the parent's SubtreeWidth, so widths are
            // built bottom-up in a single pass.
            var layoutNode = new TreeLayoutNode
            {
                SourceNode = node
            };

            switch (node)
            {
                case OperatorNode opNode:
                    layoutNode.IsOperator = true;
                    layoutNode.Width = OPERATOR_WIDTH;
                    layoutNode.Height = OPERATOR_HEIGHT;
                    // Symbol, Tailwind border classes and tooltip are all chosen from the operator
                    // kind. Unknown kinds get "?", gray and "Unknown operator".
                    layoutNode.Symbol = GetOperatorSymbol(opNode.Operator);
                    layoutNode.BorderClass = GetOperatorBorderClass(opNode.Operator);
                    layoutNode.Tooltip = GetOperatorTooltip(opNode.Operator);

                    // Build children
                    foreach (var operand in opNode.Operands)
                    {
                        // Children keep operand order, which becomes left-to-right order on
                        // screen.
                        var childNode = BuildLayoutNode(operand);
                        layoutNode.Children.Add(childNode);
                    }

                    // Subtree width is at least the operator width
                    if (layoutNode.Children.Count == 0)
                    {
                        // An operator with no operands is a leaf of width 28.
                        layoutNode.SubtreeWidth = OPERATOR_WIDTH;
                    }
                    else if (layoutNode.Children.Count == 1)
                    {
                        // A single child is centered under the operator, so the wider of the two
                        // decides the span. For example, a 20-wide silent child still reserves 28.
                        layoutNode.SubtreeWidth = Math.Max(OPERATOR_WIDTH, layoutNode.Children[0].SubtreeWidth);
                    }
                    else
                    {
                        // Several children sit side by side with 12-pixel gaps. For example, child
                        // widths 60, 60 and 74 give 194 + 2 × 12 = 218, which exceeds 28 and
                        // becomes the span.
                        var childrenWidth = layoutNode.Children.Sum(c => c.SubtreeWidth);
                        childrenWidth += (layoutNode.Children.Count - 1) * HORIZONTAL_GAP;
                        layoutNode.SubtreeWidth = Math.Max(OPERATOR_WIDTH, childrenWidth);
                    }

                    break;

                case ActivityNode actNode:
                    layoutNode.IsOperator = false;
                    // Label keeps the full activity name. Truncation is applied again each time
                    // the label is drawn.
                    layoutNode.Label = actNode.Activity;
                    layoutNode.Height = ACTIVITY_HEIGHT;

                    // Calculate width based on truncated name
                    var displayName = TruncateActivityName(actNode.Activity);
                    // Width is estimated at about 7 pixels per displayed character plus 16 for
                    // padding, with a floor of 60. With MaxDisplayLength 12, a 22-character name
                    // is cut to 12 characters, giving 100. "Pay" gives 37, which is raised to 60.
                    layoutNode.Width = Math.Max(ACTIVITY_MIN_WIDTH, displayName.Length * 7 + 16);

                    layoutNode.SubtreeWidth = layoutNode.Width;
                    // Only the HTML view uses this stored style. The SVG export looks colors up
                    // again from ActivityColors at export time.
                    layoutNode.ColorStyle = GetActivityStyle(actNode.Activity);
                    layoutNode.Tooltip = actNode.Activity;
                    break;

                // Silent steps are drawn through the activity path with label "t". They get no
                // ColorStyle in HTML, while the SVG export looks "t" up in ActivityColors like an
                // activity name.
                case SilentActivityNode _:
                    layoutNode.IsOperator = false;
                    layoutNode.IsSilent = true;
                    layoutNode.Width = 20;
                    layoutNode.Height = 20;
                    layoutNode.SubtreeWidth = layoutNode.Width;
                    layoutNode.Label = "t";
                    layoutNode.Tooltip = "Silent transition (tau)";
                    break;
            }

            return layoutNode;
        }

        /// <summary>
        /// Positions a node and its children recursively (TOP-DOWN).
        /// </summary>
        private void PositionNode(TreeLayoutNode node, double centerX, double y)
        {
            // Each node receives the center of the slot its parent allotted to it, so no
            // positioning depends on siblings' descendants.
            node.X = centerX;
            node.Y = y;

            // Leaves end the recursion; their SubtreeWidth equals their own width.
            if (node.Children.Count == 0)
                return;

            // Position children below this node
            var childY = y + node.Height + VERTICAL_GAP;

            // Calculate total width needed for children
            var totalChildWidth = node.Children.Sum(c => c.SubtreeWidth) + (node.Children.Count - 1) * HORIZONTAL_GAP;

            // Start positioning from the left edge of children's subtree
            var childX = centerX - totalChildWidth / 2;

            // Slots are laid left to right, each as wide as the child's SubtreeWidth and 12 apart,
            // so neighboring subtrees cannot overlap. For example, with parent center 116 and
            // children of width 60 and 100, the span is 172, slots start at 30, and the children's
            // centers are 60 and 152.
            foreach (var child in node.Children)
            {
                // The child is centered in its slot. When the parent's SubtreeWidth exceeds the
                // children's total, the whole group stays centered under the parent.
                var childCenterX = childX + child.SubtreeWidth / 2;
                PositionNode(child, childCenterX, childY);
                childX += child.SubtreeWidth + HORIZONTAL_GAP;
            }
        }

        /// <summary>
        /// Flattens the tree structure to a list for rendering.
        /// </summary>
        private void FlattenNodes(TreeLayoutNode node, List<TreeLayoutNode> flatList)
        {
            // Pre-order traversal adds each parent before its children, which sets the drawing
            // order of nodes in both renderers.
            flatList.Add(node);

            foreach (var child in node.Children)
            {
                FlattenNodes(child, flatList);
            }
        }

        /// <summary>
        /// Generates connection lines between parent and children.
        /// Uses orthogonal (elbow) connections matching SVG export style.
        /// </summary>
        private void GenerateConnections(TreeLayoutNode node, List<TreeConnection> connections)
        {
            // Leaves have no outgoing connectors.
            if (node.Children.Count == 0)
                return;

            // Connectors leave the middle of the parent's bottom edge and bend at midY, halfway
            // into the 32-pixel gap. For example, a parent at top 48 with height 28 gives bottom
            // 76 and midY 92.
            var parentCenterX = node.X;
            var parentBottomY = node.Y + node.Height;
            var midY = parentBottomY + VERTICAL_GAP / 2;

            // A single child's center always equals the parent's center (see PositionNode), so the
            // horizontal leg of this four-point path has zero length.
            if (node.Children.Count == 1)
            {
                // Single child - simple L-shaped line (3 points)
                var child = node.Children[0];
                var childCenterX = child.X;
                var childTopY = child.Y;

                // The path goes down to midY, across to the child's center, then down to the
                // child's top edge.
                var polylinePoints = FormattableString.Invariant($"{parentCenterX},{parentBottomY} {parentCenterX},{midY} {childCenterX},{midY} {childCenterX},{childTopY}");

                connections.Add(new TreeConnection
                {
                    Points = polylinePoints
                });
            }
            else
            {
                // Multiple children - branching polyline style (like SVG export)
                // Draw from parent down, then horizontal line, then down to each child

                var firstChild = node.Children.First();
                // Children were placed left to right, so the first and last are the extreme ends
                // of the horizontal bar.
                var lastChild = node.Children.Last();

                // Main horizontal line at midpoint
                var polylinePoints = FormattableString.Invariant($"{parentCenterX},{parentBottomY} {parentCenterX},{midY}");

                // The trunk runs from the parent's bottom to the bend height.
                connections.Add(new TreeConnection
                {
                    Points = polylinePoints
                });

                // Horizontal line connecting all children
                var horizontalPoints = FormattableString.Invariant($"{firstChild.X},{midY} {lastChild.X},{midY}");

                // One bar at midY spans from the leftmost child's center to the rightmost child's
                // center. A parent with n children therefore emits n + 2 polylines.
                connections.Add(new TreeConnection
                {
                    Points = horizontalPoints
                });

                // Vertical lines to each child
                foreach (var child in node.Children)
                {
                    // Each child gets its own vertical drop from the bar to its top edge.
                    var childTopY = child.Y;
                    var childPoints = FormattableString.Invariant($"{child.X},{midY} {child.X},{childTopY}");

                    connections.Add(new TreeConnection
                    {
                        Points = childPoints
                    });
                }
            }

            // Recursively generate connections for children
            foreach (var child in node.Children)
            {
                // Recursion follows the same pre-order as FlattenNodes, so a parent's connectors
                // are listed before its descendants' connectors.
                GenerateConnections(child, connections);
            }
        }

        /// <summary>
        /// Calculates the height needed for the tree.
        /// </summary>
        private double CalculateTreeHeight(TreeLayoutNode node)
        {
            // Only leaves decide the height, since an operator's bottom is always above its
            // children. Subtracting 16 + 24 + 8 removes the 48-pixel offset of the root, leaving
            // the distance from the root's top to the deepest bottom.
            if (node.Children.Count == 0)
                return node.Y + node.Height - 16 - START_END_SIZE - START_END_GAP;

            // Takes the deepest leaf over all branches, so uneven subtrees still fit.
            return node.Children.Max(child => CalculateTreeHeight(child));
        }

        #endregion

        #region Operator and Activity Helpers

        /// <summary>
        /// Gets the symbol for an operator type.
        /// </summary>
        private string GetOperatorSymbol(ProcessOperatorEnum op)
        {
            // The symbol is the visible content of the square operator box in both HTML and SVG.
            return op switch
            {
                ProcessOperatorEnum.Sequence => "->",
                ProcessOperatorEnum.ExclusiveChoice => "X",
                ProcessOperatorEnum.Parallel => "+",
                ProcessOperatorEnum.Loop => "*",
                _ => "?"
            };
        }

        /// <summary>
        /// Gets the Tailwind border class for an operator type.
        /// </summary>
        private string GetOperatorBorderClass(ProcessOperatorEnum op)
        {
            // These classes use the tw- prefix like the rest of the markup.
            // GetOperatorExportColors holds the matching hex values for the SVG, so change both
            // together.
            return op switch
            {
                ProcessOperatorEnum.Sequence => "tw-border-indigo-500 tw-text-indigo-600",
                ProcessOperatorEnum.ExclusiveChoice => "tw-border-amber-500 tw-text-amber-600",
                ProcessOperatorEnum.Parallel => "tw-border-emerald-500 tw-text-emerald-600",
                ProcessOperatorEnum.Loop => "tw-border-purple-500 tw-text-purple-600",
                _ => "tw-border-gray-400 tw-text-gray-600"
            };
        }

        /// <summary>
        /// Gets the tooltip text for an operator type.
        /// </summary>
        private string GetOperatorTooltip(ProcessOperatorEnum op)
        {
            // Shown as the title attribute in HTML and as a title element in the SVG.
            return op switch
            {
                ProcessOperatorEnum.Sequence => "Sequence: Activities execute in order",
                ProcessOperatorEnum.ExclusiveChoice => "Exclusive Choice (XOR): One path is chosen",
                ProcessOperatorEnum.Parallel => "Parallel (AND): Activities execute concurrently",
                ProcessOperatorEnum.Loop => "Loop: Activities can repeat",
                _ => "Unknown operator"
            };
        }

        /// <summary>
        /// Gets the CSS style for an activity node based on its color.
        /// Always uses the actual activity color - never grayed out.
        /// </summary>
        private string GetActivityStyle(string activityName)
        {
            // Activities missing from ActivityColors fall back to gray with white text.
            if (ActivityColors.TryGetValue(activityName, out var color))
            {
                // Formats the color as #RRGGBB in uppercase hex and drops alpha. For example,
                // (255, 200, 0) becomes #FFC800.
                var bgColor = $"#{color.R:X2}{color.G:X2}{color.B:X2}";
                // Calculate text color based on luminance
                var textColor = IsDarkBackground(color) ? "#FFFFFF" : "#000000";
                return $"background-color:{bgColor}; color:{textColor};";
            }
            // Fallback gray for activities without color
            return "background-color:#6B7280; color:#FFFFFF;";
        }

        /// <summary>
        /// Determines if a color is dark (for choosing text color).
        /// </summary>
        private static bool IsDarkBackground(Color color)
        {
            // Using relative luminance formula
            var luminance = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B);
            // The weights sum to 1, so luminance ranges from 0 to 255 and 128 splits it roughly in
            // half. For example, (255, 200, 0) gives 76.2 + 117.4 + 0 = 193.6, so the text is
            // black.
            return luminance < 128;
        }

        /// <summary>
        /// Truncates an activity name for display.
        /// </summary>
        private string TruncateActivityName(string name)
        {
            // Null or empty names display as empty strings.
            if (string.IsNullOrEmpty(name))
                return "";

            // A longer name keeps its first MaxDisplayLength - 2 characters plus "..", so the
            // result is exactly MaxDisplayLength long. With 12, that is 10 characters plus "..".
            if (name.Length > MaxDisplayLength)
            {
                return name.Substring(0, MaxDisplayLength - 2) + "..";
            }

            return name;
        }

        #endregion

        #region ISvgExportable Implementation

        /// <summary>
        /// Gets the natural dimensions of the control.
        /// </summary>
        public (double Width, double Height) GetNaturalDimensions()
        {
            // Without a layout, a fixed 400 × 200 size is reported so exporters still get usable
            // dimensions.
            if (Layout == null)
                return (400, 200);

            return (Layout.TotalWidth, Layout.TotalHeight);
        }

        /// <summary>
        /// Renders the control to an SVG string.
        /// </summary>
        public string RenderToSvgString(double width, double height)
        {
            // Returns a placeholder SVG of the requested size instead of an empty document.
            if (TreeNode == null || Layout == null)
                return CreateEmptySvg(width, height, "No process tree available. Build a model from selected variants.");

            // The header sets the requested output size but a viewBox of the layout's size, so the
            // drawing scales to fit. Next, the start connector runs from the bottom of the start
            // circle (StartNodeY + 24) to the root's top.
            var sb = new StringBuilder();

            // SVG header
            sb.AppendLine(FormattableString.Invariant($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{width}\" height=\"{height}\" viewBox=\"0 0 {Layout.TotalWidth} {Layout.TotalHeight}\" style=\"font-family: sans-serif; font-size: 12px;\">"));

            // Draw start node connector line - straight line from start circle bottom to root
            // Start at bottom of start node (below arrow) and draw straight line to root
            sb.AppendLine(FormattableString.Invariant($"  <polyline points=\"{Layout.StartNodeX},{Layout.StartNodeY + 24} {Layout.StartNodeX},{Layout.RootNodeY}\" fill=\"none\" stroke=\"#9CA3AF\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" />"));

            // Draw tree connections
            foreach (var conn in Layout.Connections)
            {
                // The points strings are already invariant-formatted, so plain interpolation is
                // enough here.
                sb.AppendLine($"  <polyline points=\"{conn.Points}\" fill=\"none\" stroke=\"#9CA3AF\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" />");
            }

            // Draw end node connector line
            if (Layout.Nodes.LastOrDefault() != null)
            {
                // lastY is the lowest bottom edge of any node. The end connector bridges from
                // there to the end marker's top, 8 pixels further down.
                var lastY = Layout.Nodes.Max(n => n.Y + n.Height);
                sb.AppendLine(FormattableString.Invariant($"  <polyline points=\"{Layout.EndNodeX},{lastY} {Layout.EndNodeX},{Layout.EndNodeY}\" fill=\"none\" stroke=\"#9CA3AF\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" />"));
            }

            // Draw start node (circle with arrow) - positioned below center for bottom connection
            sb.AppendLine(FormattableString.Invariant($"  <circle cx=\"{Layout.StartNodeX}\" cy=\"{Layout.StartNodeY + 12}\" r=\"12\" fill=\"#374151\" />"));
            // The circle centered at StartNodeY + 12 with radius 12 fills the 24-pixel start box.
            // The white triangle inside it, pointing right, forms the play icon.
            sb.AppendLine(FormattableString.Invariant($"  <polygon points=\"{Layout.StartNodeX - 3},{Layout.StartNodeY + 9} {Layout.StartNodeX + 4},{Layout.StartNodeY + 12} {Layout.StartNodeX - 3},{Layout.StartNodeY + 15}\" fill=\"white\" />"));
            sb.AppendLine("  <title>Start</title>");

            // Draw nodes - vertically centered like in UI
            foreach (var node in Layout.Nodes)
            {
                // SVG element order follows Layout.Nodes, so parents are painted before children
                // and after all connectors.
                if (node.IsOperator)
                {
                    // Get operator colors
                    var op = (node.SourceNode as OperatorNode)?.Operator ?? ProcessOperatorEnum.Sequence;
                    var (borderColor, textColor) = GetOperatorExportColors(op);

                    // Converts the stored center to the rectangle's left edge.
                    var x = node.X - node.Width / 2;
                    var y = node.Y;

                    sb.AppendLine($"  <g>");
                    sb.AppendLine(FormattableString.Invariant($"    <rect x=\"{x}\" y=\"{y}\" width=\"{node.Width}\" height=\"{node.Height}\" rx=\"4\" ry=\"4\" fill=\"white\" stroke=\"{borderColor}\" stroke-width=\"2\" />"));
                    // text-anchor and dominant-baseline center the symbol on the box's middle
                    // point. Symbol and tooltip are XML-escaped before being embedded.
                    sb.AppendLine(FormattableString.Invariant($"    <text x=\"{node.X}\" y=\"{node.Y + node.Height / 2}\" text-anchor=\"middle\" dominant-baseline=\"middle\" fill=\"{textColor}\" font-size=\"12\" font-weight=\"bold\">{SvgExportHelpers.EscapeXml(node.Symbol)}</text>"));
                    sb.AppendLine($"    <title>{SvgExportHelpers.EscapeXml(node.Tooltip)}</title>");
                    sb.AppendLine($"  </g>");
                }
                else
                {
                    // Get activity colors
                    var (bgColor, textColor) = GetActivityExportColors(node.Label);

                    // Uses the same left-edge conversion as the operator branch.
                    var x = node.X - node.Width / 2;
                    var y = node.Y;

                    // Truncate activity name for display
                    var displayName = TruncateActivityName(node.Label);

                    // Corner radius equal to half the height gives pill-shaped ends: 12 for
                    // activities and 10 for silent steps.
                    sb.AppendLine($"  <g>");
                    sb.AppendLine(FormattableString.Invariant($"    <rect x=\"{x}\" y=\"{y}\" width=\"{node.Width}\" height=\"{node.Height}\" rx=\"{node.Height / 2}\" ry=\"{node.Height / 2}\" fill=\"{bgColor}\" stroke=\"{"#9CA3AF"}\" stroke-width=\"1\" />"));
                    sb.AppendLine(FormattableString.Invariant($"    <text x=\"{node.X}\" y=\"{node.Y + node.Height / 2}\" text-anchor=\"middle\" dominant-baseline=\"middle\" fill=\"{textColor}\" font-size=\"11\" font-weight=\"500\">{SvgExportHelpers.EscapeXml(displayName)}</text>"));
                    sb.AppendLine($"    <title>{SvgExportHelpers.EscapeXml(node.Tooltip)}</title>");
                    sb.AppendLine($"  </g>");
                }
            }

            // Draw end node (filled circle with stop icon)
            sb.AppendLine(FormattableString.Invariant($"  <circle cx=\"{Layout.EndNodeX}\" cy=\"{Layout.EndNodeY + 12}\" r=\"12\" fill=\"#374151\" />"));
            // End marker: the circle centered at EndNodeY + 12 matches the start marker. The 8 × 8
            // white square spans x ± 4 and y + 8 to + 16, so it is centered in the circle as a
            // stop icon.
            sb.AppendLine(FormattableString.Invariant($"  <rect x=\"{Layout.EndNodeX - 4}\" y=\"{Layout.EndNodeY + 8}\" width=\"8\" height=\"8\" fill=\"white\" />"));
            sb.AppendLine("  <title>End</title>");

            sb.AppendLine("</svg>");

            // The result is a complete SVG document; callers do not need to wrap it.
            return sb.ToString();
        }

        /// <summary>
        /// The viewBox equals the requested size, so the message is centered at half the width and
        /// height without any scaling.
        /// </summary>
        private static string CreateEmptySvg(double width, double height, string message)
        {
            // The message is XML-escaped before it is embedded.
            var sb = new StringBuilder();
            sb.AppendLine(FormattableString.Invariant($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{width}\" height=\"{height}\" viewBox=\"0 0 {width} {height}\" style=\"font-family: sans-serif;\">"));
            sb.AppendLine(FormattableString.Invariant($"  <text x=\"{width / 2}\" y=\"{height / 2}\" text-anchor=\"middle\" fill=\"{"#6B7280"}\" font-size=\"14\">{SvgExportHelpers.EscapeXml(message)}</text>"));
            sb.AppendLine("</svg>");
            return sb.ToString();
        }

        /// <summary>
        /// Gets SVG colors for operator types (matching the tree view colors).
        /// Returns (borderColor, textColor).
        /// </summary>
        private static (string borderColor, string textColor) GetOperatorExportColors(ProcessOperatorEnum op)
        {
            // Hex pairs mirroring GetOperatorBorderClass: the first value is the border color and
            // the second the text color. Adding an operator kind means updating both switches,
            // plus GetOperatorSymbol and GetOperatorTooltip.
            return op switch
            {
                ProcessOperatorEnum.Sequence => ("#6366F1", "#4F46E5"), // indigo
                ProcessOperatorEnum.ExclusiveChoice => ("#F59E0B", "#D97706"), // amber
                ProcessOperatorEnum.Parallel => ("#10B981", "#059669"), // emerald
                ProcessOperatorEnum.Loop => ("#A855F7", "#9333EA"), // purple
                _ => ("#9CA3AF", "#6B7280") // gray
            };
        }

        /// <summary>
        /// Gets SVG colors for activity nodes based on their actual color.
        /// Returns (backgroundColor, textColor).
        /// </summary>
        private (string bgColor, string textColor) GetActivityExportColors(string activityName)
        {
            // Follows the same rules as GetActivityStyle (gray fallback, luminance-based text
            // color) but returns the parts separately for SVG attributes.
            if (!ActivityColors.TryGetValue(activityName, out var color))
            {
                // Default gray for activities without color
                return ("#6B7280", "#FFFFFF");
            }

            var bgColor = $"#{color.R:X2}{color.G:X2}{color.B:X2}";
            var textColor = IsDarkBackground(color) ? "#FFFFFF" : "#000000";
            return (bgColor, textColor);
        }

        #endregion

        #region Blazor Rendering

        /// <summary>
        /// Renders the process tree with HTML elements.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // This render tree is written by hand. Sequence numbers are fixed literals per source
            // position, and repeat inside loops, as Blazor's diffing expects. New elements need
            // new literal numbers, never computed ones.
            if (TreeNode != null && Layout != null)
            {
                // The outer div scrolls horizontally, so wide trees keep their computed size
                // instead of shrinking.
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "tw-w-full tw-overflow-x-auto tw-py-2");
                // This relatively positioned container has the layout's exact size, so every
                // absolutely positioned child can use layout coordinates directly.
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "process-tree-container");
                // Width and height are formatted with the invariant culture, so the CSS lengths
                // always use a period decimal separator.
                __builder.AddAttribute(4, "style", "position: relative; width: " + Layout.TotalWidth.ToString(CultureInfo.InvariantCulture) + "px; height: " + Layout.TotalHeight.ToString(CultureInfo.InvariantCulture) + "px; min-width: " + Layout.TotalWidth.ToString(CultureInfo.InvariantCulture) + "px;");
                // The SVG layer for connectors covers the whole container and comes first, so node
                // divs paint above it. pointer-events: none keeps hover tooltips on the divs
                // working.
                __builder.OpenElement(5, "svg");
                __builder.AddAttribute(6, "class", "tree-connections");
                __builder.AddAttribute(7, "style", "position: absolute; top: 0; left: 0; width: 100%; height: 100%; pointer-events: none; overflow: visible;");
                __builder.OpenElement(8, "polyline");
                // Mirrors the export's start connector, from the bottom of the 24-pixel start
                // marker to the root's top.
                __builder.AddAttribute(9, "points", FormattableString.Invariant($"{Layout.StartNodeX},{Layout.StartNodeY + START_END_SIZE} {Layout.StartNodeX},{Layout.RootNodeY}"));
                __builder.AddAttribute(10, "fill", "none");
                __builder.AddAttribute(11, "stroke", "#9CA3AF");
                __builder.AddAttribute(12, "stroke-width", "2");
                __builder.AddAttribute(13, "stroke-linecap", "round");
                __builder.AddAttribute(14, "stroke-linejoin", "round");
                __builder.CloseElement();
                foreach (var conn in Layout.Connections)
                {
                    __builder.OpenElement(15, "polyline");
                    __builder.AddAttribute(16, "points", conn.Points);
                    __builder.AddAttribute(17, "fill", "none");
                    __builder.AddAttribute(18, "stroke", "#9CA3AF");
                    __builder.AddAttribute(19, "stroke-width", "2");
                    __builder.AddAttribute(20, "stroke-linecap", "round");
                    __builder.AddAttribute(21, "stroke-linejoin", "round");
                    __builder.CloseElement();
                }
                // Uses the same lowest-bottom rule as the SVG export to draw the connector down to
                // the end marker.
                if (Layout.Nodes.LastOrDefault() != null)
                {
                    var lastY = Layout.Nodes.Max(n => n.Y + n.Height);
                    __builder.OpenElement(22, "polyline");
                    __builder.AddAttribute(23, "points", FormattableString.Invariant($"{Layout.EndNodeX},{lastY} {Layout.EndNodeX},{Layout.EndNodeY}"));
                    __builder.AddAttribute(24, "fill", "none");
                    __builder.AddAttribute(25, "stroke", "#9CA3AF");
                    __builder.AddAttribute(26, "stroke-width", "2");
                    __builder.AddAttribute(27, "stroke-linecap", "round");
                    __builder.AddAttribute(28, "stroke-linejoin", "round");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                // Markup whitespace between the SVG layer and the markers; it has no effect on
                // positions.
                __builder.AddMarkupContent(29, "\r\n\r\n            ");
                __builder.OpenElement(30, "div");
                // Start marker. A left offset of StartNodeX - 12 centers the 24-pixel circle on
                // the same x as the connectors.
                __builder.AddAttribute(31, "class", "tw-w-6 tw-h-6 tw-rounded-full tw-bg-gray-700 tw-flex tw-items-center tw-justify-center tw-text-white tw-shadow-md");
                __builder.AddAttribute(32, "style", "position: absolute; left: " + (Layout.StartNodeX - 12).ToString(CultureInfo.InvariantCulture) + "px; top: " + Layout.StartNodeY.ToString(CultureInfo.InvariantCulture) + "px;");
                __builder.AddAttribute(33, "title", "Start");
                // A Font Awesome play icon inside the start circle.
                __builder.AddMarkupContent(34, "<i class=\"fas fa-play\" style=\"font-size: 8px;\"></i>");
                __builder.CloseElement();
                foreach (var node in Layout.Nodes)
                {
                    if (node.IsOperator)
                    {
                        // Operator boxes get an exact width and height, so the symbol is centered
                        // within the 28 × 28 square.
                        __builder.OpenElement(35, "div");
                        __builder.AddAttribute(36, "class", "tw-rounded tw-flex tw-items-center tw-justify-center tw-text-xs tw-font-bold tw-border-2 tw-bg-white tw-shadow-sm " + node.BorderClass);
                        __builder.AddAttribute(37, "style", "position: absolute; left: " + (node.X - node.Width / 2).ToString(CultureInfo.InvariantCulture) + "px; top: " + node.Y.ToString(CultureInfo.InvariantCulture) + "px; width: " + node.Width.ToString(CultureInfo.InvariantCulture) + "px; height: " + node.Height.ToString(CultureInfo.InvariantCulture) + "px;");
                        __builder.AddAttribute(38, "title", node.Tooltip);
                        __builder.AddContent(39, node.Symbol);
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenElement(40, "div");
                        __builder.AddAttribute(41, "class", "tw-rounded-full tw-px-2 tw-py-0.5 tw-text-xs tw-font-medium tw-whitespace-nowrap tw-shadow-sm tw-border tw-border-gray-200 tw-flex tw-items-center tw-justify-center");
                        // Activities use min-width instead of width. With left fixed, text wider
                        // than the 7-pixel-per-character estimate widens the pill toward the
                        // right. ColorStyle is appended last to supply background and text colors.
                        __builder.AddAttribute(42, "style", "position: absolute; left: " + (node.X - node.Width / 2).ToString(CultureInfo.InvariantCulture) + "px; top: " + node.Y.ToString(CultureInfo.InvariantCulture) + "px; min-width: " + node.Width.ToString(CultureInfo.InvariantCulture) + "px; height: " + node.Height.ToString(CultureInfo.InvariantCulture) + "px; " + node.ColorStyle);
                        __builder.AddAttribute(43, "title", node.Tooltip);
                        // Blazor encodes text content, so labels need no manual escaping here,
                        // unlike in the SVG export.
                        __builder.AddContent(44, TruncateActivityName(node.Label));
                        __builder.CloseElement();
                    }
                }
                // End marker, placed with the same 12-pixel centering as the start marker.
                __builder.OpenElement(45, "div");
                __builder.AddAttribute(46, "class", "tw-w-6 tw-h-6 tw-rounded-full tw-bg-gray-700 tw-flex tw-items-center tw-justify-center tw-text-white tw-shadow-md");
                __builder.AddAttribute(47, "style", "position: absolute; left: " + (Layout.EndNodeX - 12).ToString(CultureInfo.InvariantCulture) + "px; top: " + Layout.EndNodeY.ToString(CultureInfo.InvariantCulture) + "px;");
                __builder.AddAttribute(48, "title", "End");
                __builder.AddMarkupContent(49, "<i class=\"fas fa-stop\" style=\"font-size: 8px;\"></i>");
                __builder.CloseElement();
                // Closes the positioned container, then the scrolling wrapper.
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                // Same message as the SVG placeholder, so both outputs agree when there is no
                // tree.
                __builder.AddMarkupContent(50, "<div class=\"tw-text-gray-500 tw-text-sm tw-italic tw-text-center tw-py-4\">\r\n        No process tree available. Build a model from selected variants.\r\n    </div>");
            }
        }

        #endregion
    }
}
