using System;

namespace valdetor.Super.ProcessMap
{
    /// <summary>
    /// Represents an Edge in the Process Map. Edges can cross the Extremity which means that one Edge maps to several segments
    /// </summary>
    public record EdgeSegment
    {
        /// <summary>
        /// Creates a new segment of an Edge
        /// </summary>
        /// <param name="segmentId">Id of the Segment</param>
        /// <param name="edgeId">id of the Edge in the backend (graph)</param>
        /// <param name="edgeRef">Reference to the Edge object in the backend (graph)</param>
        public EdgeSegment(string segmentId, int edgeId, object edgeRef)
        {
            // SegmentId can only be set here, while EdgeId and EdgeObject stay settable. When an
            // edge crosses the Extremity, several segments share one EdgeId, so SegmentId is what
            // tells them apart.
            SegmentId = segmentId;
            EdgeId = edgeId;
            EdgeObject = edgeRef;
        }

        /// <summary>
        /// Unique Id of the Segment
        /// </summary>
        public string SegmentId { get; private set; }
        /// <summary>
        /// The constructor leaves both nodes null, and they stay null until assigned.
        /// </summary>
        public ProcessNode? SourceNode { get; set; }
        public ProcessNode? TargetNode { get; set; }

        /// <summary>
        /// True if the direction of the Edge in the Graph is parallel with the direction of the process transitions within an Open Activity Block
        /// </summary>
        public bool ForwardEdge { get; set; } = false;

        /// <summary>
        /// The text shown on the label of the Edge
        /// </summary>
        public string? LabelText { get; set; } = null;

        /// <summary>
        /// Color of the Edge in normal (not hover) cases
        /// </summary>
        public string? Color { get; set; } = null;
        /// <summary>
        /// Color of the Edge when it is hovered over
        /// </summary>
        public string? HoverColor { get; set; } = null;

        /// <summary>
        /// Input connection port of the Edge (can be null)
        /// </summary>
        public ProcessAnchor? InPort { get; set; } = null;
        /// <summary>
        /// Output connection port of the Edge (can be null)
        /// </summary>
        public ProcessAnchor? OutPort { get; set; } = null;

        /// <summary>
        /// True if the Edge is part of the back bone. on any Process maps there is a path from the Start and End node making up a main path through the process.
        /// </summary>
        public bool IsBackbone { get; set; } = false;

        /// <summary>
        /// True if the Edge is a longer jump Edge. This means that it is located in the Middle group (within the Top/Bottom Crossover block)
        /// </summary>
        public bool IsMiddleGroupEdge { get; set; } = false;

        /// <summary>
        /// Id of the Edge as given by the backend (graph)
        /// </summary>
        public int EdgeId { get; set; }

        /// <summary>
        /// Reference to the Edge Object in the backend (graph)
        /// </summary>
        public object EdgeObject { get; set; }

        /// <summary>
        /// Measured execution Duration of the process. This is shown as label on the Edge
        /// </summary>
        public TimeSpan? Duration { get; set; } = null;
        /// <summary>
        /// Number of cases that traversed this Edge (used for highlighting Edge within the Map that most transitions travel through)
        /// </summary>
        public int CaseCount { get; set; } = 0;

        /// <summary>
        /// Reset the edge input and output anchors to null.
        /// </summary>
        public void ResetEdge()
        {
            // Only the two anchors are cleared. Nodes, flags, colours, label, duration and case
            // count are kept. Record equality and the hash code include these ports, so a reset
            // changes both, which matters when an instance is used as a hash key.
            InPort = null;
            OutPort = null;
        }
    }
}
