/*
 * Builds SVG path strings for one group of connection segments that share an edge, then derives a
 * label midpoint and two short arrow strokes from the joined path. The constructor stores the
 * group's segments plus a wider list of connection data that is used to look up port positions.
 * Calculate must run before FullPathString, MidPoint or the arrow strings hold values. It turns
 * each segment into a cubic Bezier via GeneratePath, joins the pieces and measures the result with
 * SvgPath. Errors from the helpers are caught there, wrapped, and handed to the supplied callback.
 */
using System.Text;
using SvgPathProperties;

namespace valdetor.Super.ProcessMap;

public record MergedEdge
{
    /// <summary>
    /// Null sequences become empty lists, so Calculate can enumerate EdgeSegments without a null
    /// check, and the lookups in GeneratePath find nothing instead of failing.
    /// </summary>
    public MergedEdge(IEnumerable<JSProcessConnection> edges, IEnumerable<JSProcessConnection> connectionData, Func<Exception, Task> triggerException)
    {
        if (connectionData == null)
        {
            ConnectionData = [];
        } else
        {
            ConnectionData = connectionData.ToList();
        }

        if (edges == null)
        {
            EdgeSegments = [];
        } else
        {
            EdgeSegments = edges.ToList();
        }
        TriggerException = triggerException;
    }

    public int EdgeId
    {
        get
        {
            // Only the first segment is consulted. When there is none, the callback is invoked
            // without being awaited and -1 is returned, which then appears in error messages.
            var edge = EdgeSegments?.FirstOrDefault()?.Edge;
            if (edge != null)
            {
                return edge.EdgeId;
            }
            TriggerException(new ArgumentNullException("A valid edge is required edge."));
            return -1;
        }
    }

    public List<JSProcessConnection> EdgeSegments { get; private set; }
    public List<JSProcessConnection> ConnectionData { get; private set; }
    public EdgeSegment Edge { get; private set; }
    public bool ForwardEdge { get; private set; }

    public ProcessPoint StartPoint { get; private set; }
    public ProcessPoint EndPoint { get; private set; }
    public string PathString { get; private set; }
    public ProcessPoint MidPoint { get; private set; }
    public string FullPathString { get; private set; }
    public string Arrow1PathString { get; private set; }
    public string Arrow2PathString { get; private set; }

    public Func<Exception, Task> TriggerException { get; }

    public async Task Calculate()
    {
        try
        {
            // Edge and direction come from the first segment only. ForwardEdge is false when there
            // is no segment or no edge.
            Edge = EdgeSegments?.FirstOrDefault()?.Edge;
            ForwardEdge = Edge != null && Edge.ForwardEdge;
            var sb = new StringBuilder();
            // An empty segment list leaves FullPathString empty, and the midpoint and arrow steps
            // then do nothing.
            foreach (var connectionData in EdgeSegments)
            {
                var edgePath = GeneratePath(connectionData);
                if (!string.IsNullOrEmpty(edgePath))
                {
                    sb.Append(edgePath);
                    sb.Append(' ');
                }
            }

            // Trim drops the trailing separator. FullPathString must be set here, because the two
            // calls below read it.
            FullPathString = sb.ToString().Trim();
            CalculateMidPointForLabel();
            CalculateArrowPoints();
        } catch (Exception e)
        {
            var message = $"Cannot calculate start and end points for connection group {EdgeId}. {e.Message}";
            await TriggerException(new ArgumentException(message, e));
        }
    }

    private void CalculateMidPointForLabel()
    {
        try
        {
            if (!string.IsNullOrEmpty(FullPathString))
            {
                var path = new SvgPath(FullPathString);
                // The midpoint is taken at half the arc length: a path 200 units long puts the
                // label at the point 100 units along. MidPoint keeps its previous value when the
                // path is empty.
                var point = path.GetPointAtLength(path.Length / 2);

                MidPoint = new ProcessPoint(point.X, point.Y);
            }
        } catch (Exception ex)
        {
            throw new ArgumentException($"Cannot CalculateMidPointForLabel for connection group {EdgeId}. {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Generate Bezier curve SVG path. 
    /// </summary>
    private string GeneratePath(JSProcessConnection connectionData)
    {
        try
        {
            if (connectionData == null)
                throw new ArgumentNullException(nameof(connectionData));
            var edge = connectionData?.Edge;
            ProcessPoint point1 = new ProcessPoint(0, 0);
            ProcessPoint point4 = new ProcessPoint(0, 0);

            if (connectionData?.OutPortPosition == null)
                throw new ArgumentNullException(nameof(connectionData.OutPortPosition));
            if (connectionData?.InPortPosition == null)
                throw new ArgumentNullException(nameof(connectionData.InPortPosition));

            // Each path starts at point2, this segment's out-port position, and ends at point3,
            // its in-port position. Only the two control points vary between the branches below.
            var point2 = new ProcessPoint(connectionData?.OutPortPosition?.Left, connectionData?.OutPortPosition?.Top);
            var point3 = new ProcessPoint(connectionData?.InPortPosition?.Left, connectionData?.InPortPosition?.Top);
            if (edge != null && edge.OutPort != null && edge.InPort != null)
            {
                var outPort = edge.OutPort;
                var inPort = edge.InPort;
                // Ports are looked up in the full ConnectionData list, not just this group's
                // segments, and the first match wins. A missing match throws and aborts the whole
                // group.
                var inPortConnection = ConnectionData?.FirstOrDefault(x => x.InPortId == inPort.Id);
                var outPortConnection = ConnectionData?.FirstOrDefault(x => x.OutPortId == outPort.Id);
                if (inPortConnection == null)
                    throw new ArgumentNullException(nameof(inPortConnection));
                if (outPortConnection == null)
                    throw new ArgumentNullException(nameof(outPortConnection));
                // This reduces to: the out port is not SameX and is not both Below and Above. When
                // it is false, the straight fallback at the end is used.
                if (!outPort.SameX && !outPort.Below || !outPort.SameX && !outPort.Above)
                {
                    if (inPort.AttachedNode == null)
                        throw new ArgumentNullException("AttachedNode");
                    if (outPort.AttachedNode == null)
                        throw new ArgumentNullException("AttachedNode");
                    // With no virtual node the control points form opposite corners. If the
                    // lookups match this segment's own positions, out (0,0) and in (100,50) give
                    // "M 0 0 C100 0, 0 50, 100 50".
                    if (!inPort.AttachedNode.Virtual && !outPort.AttachedNode.Virtual)
                    {
                        point1 = new ProcessPoint(inPortConnection?.InPortPosition?.Left, outPortConnection?.OutPortPosition?.Top);
                        point4 = new ProcessPoint(outPortConnection?.OutPortPosition?.Left, inPortConnection?.InPortPosition?.Top);
                        return $"M {point2?.X} {point2?.Y} C{point1?.X} {point1?.Y}, {point4?.X} {point4?.Y}, {point3?.X} {point3?.Y}";
                    }
                    // Only the in node is virtual, so both control points sit at (in X, out Y),
                    // which gives a single bend.
                    if (!outPort.AttachedNode.Virtual && inPort.AttachedNode.Virtual)
                    {
                        point1 = new ProcessPoint(inPortConnection?.InPortPosition?.Left, outPortConnection?.OutPortPosition?.Top);
                        point4 = point1;
                        return $"M {point2?.X} {point2?.Y} C{point1?.X} {point1?.Y}, {point4?.X} {point4?.Y}, {point3?.X} {point3?.Y}";
                    }
                    // Only the out node is virtual, so both control points sit at (out X, in Y),
                    // the opposite corner to the previous branch. This branch also stores its
                    // result in PathString.
                    if (outPort.AttachedNode.Virtual && !inPort.AttachedNode.Virtual)
                    {
                        point1 = new ProcessPoint(outPortConnection?.OutPortPosition?.Left, inPortConnection?.InPortPosition?.Top);
                        point4 = point1;
                        return PathString = $"M {point2?.X} {point2?.Y} C{point1?.X} {point1?.Y}, {point4?.X} {point4?.Y}, {point3?.X} {point3?.Y}";
                    }
                    // When both nodes are virtual, the corners are the reverse of the non-virtual
                    // case.
                    if (outPort.AttachedNode.Virtual && inPort.AttachedNode.Virtual)
                    {
                        point1 = new ProcessPoint(outPortConnection?.OutPortPosition?.Left, inPortConnection?.InPortPosition?.Top);
                        point4 = new ProcessPoint(inPortConnection?.InPortPosition?.Left, outPortConnection?.OutPortPosition?.Top);
                        return $"M {point2?.X} {point2?.Y} C{point1?.X} {point1?.Y}, {point4?.X} {point4?.Y}, {point3?.X} {point3?.Y}";
                    }
                }
            }

            // The control points coincide with the endpoints, so the cubic draws a straight line.
            // This path is used when the edge or either port is null, or when the port test above
            // fails.
            return $"M {point2?.X} {point2?.Y} C{point2?.X} {point2?.Y}, {point3?.X} {point3?.Y}, {point3?.X} {point3?.Y}";
        } catch (Exception ex)
        {
            // The wrapper message names the segment when its edge is known, and otherwise falls
            // back to the group's edge.
            var edge = connectionData?.Edge;
            var text = "";
            if (edge != null)
                text = $"Unable to GeneratePath for connection edge {edge.EdgeId} segment {edge.SegmentId}. {ex.Message}";
            else
                text = $"Unable to GeneratePath for connection edge {Edge?.EdgeId}. {ex.Message}";
            throw new Exception(text, ex);
        }
    }

    /// <summary>
    /// The percentage is clamped to [0,1], so 1.5 returns the end point. An empty path or any
    /// SvgPath failure yields (0,0).
    /// </summary>
    public (double X, double Y) GetPointAtPercentage(double percentage)
    {
        if (string.IsNullOrEmpty(FullPathString))
        {
            return (0, 0);
        }

        try
        {
            var path = new SvgPath(FullPathString);
            var length = path.Length * Math.Max(0, Math.Min(1, percentage));
            var point = path.GetPointAtLength(length);
            return (point.X, point.Y);
        } catch
        {
            return (0, 0);
        }
    }

    private void CalculateArrowPoints()
    {
        try
        {
            if (!string.IsNullOrEmpty(FullPathString))
            {
                var path = new SvgPath(FullPathString);
                // Offsets are fractions of the total length L. Forward: Arrow1 runs from 0.75L to
                // 0.76L, and Arrow2 from 0.19L to 0.25L.
                if (ForwardEdge)
                {
                    var point5 = path.GetPointAtLength((path.Length / 2) + (path.Length / 2) * 0.5);
                    var point6 = path.GetPointAtLength((path.Length / 2) + (path.Length / 2) * 0.52);
                    var point7 = path.GetPointAtLength((path.Length / 2) - (path.Length / 2) * 0.62);
                    var point8 = path.GetPointAtLength((path.Length / 2) - (path.Length / 2) * 0.50);

                    ProcessPoint p5 = new ProcessPoint(point5.X, point5.Y);
                    ProcessPoint p6 = new ProcessPoint(point6.X, point6.Y);
                    ProcessPoint p7 = new ProcessPoint(point7.X, point7.Y);
                    ProcessPoint p8 = new ProcessPoint(point8.X, point8.Y);

                    // Each arrow string is a cubic whose control points equal its ends, so it
                    // draws a straight stroke along the path between the two sampled points.
                    Arrow1PathString = $"M {p5.X} {p5.Y} C{p5.X} {p5.Y}, {p6.X} {p6.Y}, {p6.X} {p6.Y}";
                    Arrow2PathString = $"M {p7.X} {p7.Y} C{p7.X} {p7.Y}, {p8.X} {p8.Y}, {p8.X} {p8.Y}";
                } else
                {
                    // The same four positions are computed here, but the assignments are swapped:
                    // Arrow1 runs from 0.19L to 0.25L, and Arrow2 from 0.75L to 0.76L.
                    var point3 = path.GetPointAtLength((path.Length / 2) - (path.Length / 2) * 0.62);
                    var point4 = path.GetPointAtLength((path.Length / 2) - (path.Length / 2) * 0.50);
                    var point1 = path.GetPointAtLength((path.Length / 2) + (path.Length / 2) * 0.50);
                    var point2 = path.GetPointAtLength((path.Length / 2) + (path.Length / 2) * 0.52);

                    ProcessPoint p1 = new ProcessPoint(point1.X, point1.Y);
                    ProcessPoint p2 = new ProcessPoint(point2.X, point2.Y);
                    ProcessPoint p3 = new ProcessPoint(point3.X, point3.Y);
                    ProcessPoint p4 = new ProcessPoint(point4.X, point4.Y);

                    Arrow1PathString = $"M {p3.X} {p3.Y} C{p3.X} {p3.Y}, {p4.X} {p4.Y}, {p4.X} {p4.Y}";
                    Arrow2PathString = $"M {p1.X} {p1.Y} C{p1.X} {p1.Y}, {p2.X} {p2.Y}, {p2.X} {p2.Y}";
                }
            }
        } catch (Exception ex)
        {
            throw new Exception($"Unable to CalculateArrowPoints for connection group {Edge}. {ex.Message}", ex);
        }
    }
}
