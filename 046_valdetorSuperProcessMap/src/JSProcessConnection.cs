using System;

namespace valdetor.Super.ProcessMap
{
    /// <summary>
    /// Special class to map from JavaScript to C# for a segment of a Edge
    /// </summary>
    public record JSProcessConnection
    {
        /// <summary>
        /// Creates a new connection as given by the JavaScript
        /// </summary>
        /// <param name="segmentId">Id of the Segment</param>
        /// <param name="inPortId">Id of the input Port</param>
        /// <param name="outPortId">Id of the output Port</param>
        /// <param name="edgeId">Id of the Edge in the backend (graph)</param>
        public JSProcessConnection(string segmentId, Guid inPortId, Guid outPortId, int edgeId)
        {
            // These four values are fixed once built because their setters are private. The port
            // positions and Edge are filled in later and stay null until then. Record equality
            // includes them, so two connections with equal ids stop comparing equal once only one
            // has an Edge attached.
            SegmentId = segmentId;
            InPortId = inPortId;
            OutPortId = outPortId;
            EdgeId = edgeId;
        }

        /// <summary>
        /// Unique Id of the segment
        /// </summary>
        public string SegmentId { get; private set; }
        /// <summary>
        /// Id of the Input Port given by the JavaScript
        /// </summary>
        public Guid InPortId { get; private set; }
        /// <summary>
        /// Id of the Output Port given by the JavaScript
        /// </summary>
        public Guid OutPortId { get; private set; }
        /// <summary>
        /// Id of the Edge in the backend (graph) given by the JavaScript
        /// </summary>
        public int EdgeId { get; private set; }

        /// <summary>
        /// Position of the Input Port given by the JavaScript
        /// </summary>
        public ClientRect? InPortPosition { get; set; }

        /// <summary>
        /// Position of the Output Port given by the JavaScript
        /// </summary>
        public ClientRect? OutPortPosition { get; set; }

        /// <summary>
        /// Resolved Edge object after the Points are generated (can be null)
        /// </summary>
        public EdgeSegment? Edge { get; set; } = null;
    }
}
