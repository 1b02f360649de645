using System.Text;
namespace valdetor.Super.ProcessMap;

/// <summary>
/// Anchor represents the start/end of an edge. Each process node can have up to 
/// 4 anchors. Process anchors are not rendered directly and are part of the process
/// data passed to the client. 
/// </summary>
public record ProcessAnchor
{
    /// <summary>
    /// Building an anchor changes other objects. It sets edge.OutPort or edge.InPort to itself and,
    /// through CalculatePositioning, may add a port to the attached node.
    /// </summary>
    public ProcessAnchor(EdgeSegment edge, PortType portType)
    {
        Id = Guid.NewGuid();
        // A missing source or target node is also reported under the parameter name edge.
        if (edge == null || edge.SourceNode == null || edge.TargetNode == null)
        {
            throw new ArgumentNullException(nameof(edge));
        }

        Edge = edge;
        AnchorPortType = portType;
        IsBackbone = edge.IsBackbone;
        // In both branches the flags describe where the other endpoint (FromNode) lies relative to
        // AttachedNode. Example: attached (1,1), other (0,1) gives Left and SameY. Larger Y counts
        // as lower, so Above means the other node has the smaller Y.
        if (AnchorPortType == PortType.OutPort)
        {
            // Out port is always FromNode => ToNode. Ex. FromNode.X=4, ToNode.X=2 => SourceNode.X>TargetNode.X (Left=trye; Right = False). OutPort == Target
            AttachedNode = edge.SourceNode; // Backbone=[(1,1) => (0,1), SourceNode= (1,1), TargetNode=(0,1)]
            // For an out port FromNode holds the edge's target, despite its name.
            FromNode = edge.TargetNode; // Backbone=[(1,1), (0,1)], SourceNode=(1,1) TargetNode=(0,1)]
            Left = AttachedNode.X > FromNode.X;  // SourceNode(1,1).X > TargetNode(0,1).X
            Right = AttachedNode.X < FromNode.X; 
            Above = AttachedNode.Y > FromNode.Y;
            Below = AttachedNode.Y < FromNode.Y;
            // Exactly one of Left, Right and SameX holds, and exactly one of Above, Below and
            // SameY.
            SameX = (AttachedNode.X == FromNode.X);
            SameY = (AttachedNode.Y == FromNode.Y);
            edge.OutPort = this; // Out port == SourceNode
        }
        else
        {
            // In port is always ToNode => FromNode Ex. FromkNode.X=2, ToNode.X=4 => SourceNode.X<TargetNode.X (Right=true; Left = False). InPort == Source
            AttachedNode = edge.TargetNode; // attached node is target node as this is an inbound port => FromNode => ThisNode
            FromNode = edge.SourceNode; // Backbone=[(1,1) => (0,1), SourceNode= (1,1), TargetNode=(0,1)]
            Right = AttachedNode.X < FromNode.X; // (2,2).X < (1,1).X
            Left = AttachedNode.X > FromNode.X;
            Above = AttachedNode.Y > FromNode.Y; 
            Below = AttachedNode.Y < FromNode.Y;
            SameX = (FromNode.X == AttachedNode.X);
            SameY = (FromNode.Y == AttachedNode.Y);
            edge.InPort = this; // in port == TargetNode
        }
        // The direction flags and IsBackbone must be set before this call because the placement
        // reads only them.
        CalculatePositioning();
    }


    /// <summary>
    /// Calculates positioning of the port based on node and edge relative location.
    /// </summary>
    public void CalculatePositioning()
    {
        // Both nodes are always set by the constructor, but the method is public and can be called
        // again.
        if (AttachedNode != null && FromNode != null)
        {
            // A backbone anchor gets a port only when the two nodes share X: Top if the other node
            // is above, Bottom if below. Any other backbone anchor is not added to the node.
            if (IsBackbone)
            {
                if (Above && SameX)
                {
                    // Backbone vertical up going
                    AttachedNode.AddPort(this, PortPostion.Top);
                }

                if (Below && SameX)
                {
                    // Backbone vertical down going
                    AttachedNode.AddPort(this, PortPostion.Bottom);
                }
            }
            else
            {
                // The conditions below are separate ifs, but the flag combinations exclude one
                // another, so at most one AddPort runs. None runs when the nodes share both X and
                // Y. A null Edge takes the right-to-left branch.
                if (Edge != null && Edge.ForwardEdge)
                {
                    // Edge is flowing in a direction from left to right
                    if (AnchorPortType == PortType.OutPort)
                    {
                        // ExitNode (attached) is ahead of node X time and therefore the postionning of the anchor port is inverted. 

                        if (Left && Below)
                        {
                            // Forward out port: a lower diagonal neighbour exits from the side
                            // facing it, while any neighbour above uses Top.
                            AttachedNode.AddPort(this, PortPostion.Left); // SourceNode port is left because it exits out the left, which is exiting away from TargetNode
                        }

                        if (Right && Below)
                        {
                            AttachedNode.AddPort(this, PortPostion.Right);
                        }

                        if (Left && Above)
                        {
                            AttachedNode.AddPort(this, PortPostion.Top);
                        }

                        if (Right && Above)
                        {
                            AttachedNode.AddPort(this, PortPostion.Top);
                        }

                        if (SameX && Below)
                        {
                            AttachedNode.AddPort(this, PortPostion.Bottom);
                        }

                        if (SameX && Above)
                        {
                            AttachedNode.AddPort(this, PortPostion.Top);
                        }

                        if (SameY && Left)
                        {
                            AttachedNode.AddPort(this, PortPostion.Left);
                        }

                        if (SameY && Right)
                        {
                            AttachedNode.AddPort(this, PortPostion.Right);
                        }
                    }
                    else
                    {
                        // AttachedNode (Target) is Behind X and therefore the port position is normal
                        if (Left && Below)
                        {
                            // Forward in port: a neighbour below, straight or diagonal, enters at
                            // Bottom, and a diagonal neighbour above enters from the facing side.
                            // Example: attached (2,0), source (1,1) gives Left and Below, so
                            // Bottom.
                            AttachedNode.AddPort(this, PortPostion.Bottom);
                        }

                        if (Right && Below)
                        {
                            AttachedNode.AddPort(this, PortPostion.Bottom);
                        }

                        if (Left && Above)
                        {
                            AttachedNode.AddPort(this, PortPostion.Left);
                        }

                        if (Right && Above)
                        {
                            AttachedNode.AddPort(this, PortPostion.Right);
                        }

                        if (SameX && Below)
                        {
                            AttachedNode.AddPort(this, PortPostion.Bottom);
                        }

                        if (SameX && Above)
                        {
                            AttachedNode.AddPort(this, PortPostion.Top);
                        }

                        if (SameY && Left)
                        {
                            AttachedNode.AddPort(this, PortPostion.Left);
                        }

                        if (SameY && Right)
                        {
                            AttachedNode.AddPort(this, PortPostion.Right);
                        }
                    }
                }
                else
                {
                    // Edge is flowing in a direction from right to left
                    if (AnchorPortType == PortType.OutPort)
                    {
                        // ExitNode (attached) is Behind to X and therefore the postionning of the anchor port is normal. 

                        if (Left && Below)
                        {
                            // Right-to-left out port: a diagonal neighbour always uses the facing
                            // side, whether above or below.
                            AttachedNode.AddPort(this, PortPostion.Left); // ExitNode port is left because it exits out the left
                        }

                        if (Right && Below)
                        {
                            AttachedNode.AddPort(this, PortPostion.Right); // Exit Node
                        }

                        if (Left && Above)
                        {
                            AttachedNode.AddPort(this, PortPostion.Left); // Exit Node because flipped
                        }

                        if (Right && Above)
                        {
                            AttachedNode.AddPort(this, PortPostion.Right);
                        }

                        if (SameX && Below)
                        {
                            AttachedNode.AddPort(this, PortPostion.Bottom);
                        }

                        if (SameX && Above)
                        {
                            AttachedNode.AddPort(this, PortPostion.Top);
                        }

                        if (SameY && Left)
                        {
                            AttachedNode.AddPort(this, PortPostion.Left);
                        }

                        if (SameY && Right)
                        {
                            AttachedNode.AddPort(this, PortPostion.Right);
                        }
                    }
                    else
                    {
                        // AttachedNode (Target) is Ahead of X and therefore the port position is inverted
                        if (Left && Below)
                        {
                            // The right-to-left in-port table is the same as the out-port table
                            // above it.
                            AttachedNode.AddPort(this, PortPostion.Left);
                        }

                        if (Right && Below)
                        {
                            AttachedNode.AddPort(this, PortPostion.Right);
                        }

                        if (Left && Above)
                        {
                            AttachedNode.AddPort(this, PortPostion.Left);
                        }

                        if (Right && Above)
                        {
                            AttachedNode.AddPort(this, PortPostion.Right);
                        }

                        if (SameX && Below)
                        {
                            AttachedNode.AddPort(this, PortPostion.Bottom);
                        }

                        if (SameX && Above)
                        {
                            AttachedNode.AddPort(this, PortPostion.Top);
                        }

                        if (SameY && Left)
                        {
                            AttachedNode.AddPort(this, PortPostion.Left);
                        }

                        if (SameY && Right)
                        {
                            AttachedNode.AddPort(this, PortPostion.Right);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates a unique identifying of the port.
    /// </summary>
    public Guid Id { get; private set; }

    /// <summary>
    /// the port type this anchor represents. Either inport or outport
    /// </summary>
    public PortType AnchorPortType { get; private set; }

    /// <summary>
    /// The node the edge (Port) connects to.
    /// </summary>
    public ProcessNode? AttachedNode { get; private set; }

    /// <summary>
    /// The edge (Port) is connecting FromNode => ThisNode/SourceNode <= TargetNode
    /// </summary>
    public ProcessNode? FromNode { get; private set; }

    /// <summary>
    /// The detailed edge information the anchor represents.
    /// </summary>
    public EdgeSegment? Edge { get; private set; }

    /// <summary>
    /// True when the other endpoint has a smaller Y than the attached node.
    /// </summary>
    public bool Above { get; private set; }

    /// <summary>
    /// True when the other endpoint has a larger Y.
    /// </summary>
    public bool Below { get; private set; }

    /// <summary>
    /// True when the other endpoint has a smaller X.
    /// </summary>
    public bool Left { get; private set; }

    /// <summary>
    /// True when the other endpoint has a larger X.
    /// </summary>
    public bool Right { get; private set; }

    /// <summary>
    /// Indicates if the attached node, if full to node has the same X coordinate.
    /// </summary>
    public bool SameX { get; private set; }

    /// <summary>
    /// Indicates if the attached node, if full to node has the same Y coordinate.
    /// </summary>
    public bool SameY { get; private set; }

    /// <summary>
    /// Is backbone edge.
    /// </summary>
    public bool IsBackbone { get; set; }

    #region Debugging

    /// <summary>
    /// A missing node or edge prints as an empty value.
    /// </summary>
    public string PrintDebug()
    {
        var result = new StringBuilder();
        result.AppendLine($"{nameof(Id)}:{Id}");
        result.AppendLine($"{nameof(AnchorPortType)}:{AnchorPortType}");
        result.AppendLine($"{nameof(AttachedNode)}:{AttachedNode?.Name}");
        result.AppendLine($"{nameof(FromNode)}:{FromNode?.Name}");
        result.AppendLine($"{nameof(Edge)}:{Edge?.SegmentId}");
        result.AppendLine($"{nameof(Above)}:{Above}");
        result.AppendLine($"{nameof(Below)}:{Below}");
        result.AppendLine($"{nameof(Left)}:{Left}");
        result.AppendLine($"{nameof(Right)}:{Right}");
        result.AppendLine($"{nameof(SameX)}:{SameX}");
        result.AppendLine($"{nameof(SameY)}:{SameY}");
        result.AppendLine($"{nameof(IsBackbone)}:{IsBackbone}");
        result.AppendLine(string.Empty);
        return result.ToString();
    }
    #endregion
}
