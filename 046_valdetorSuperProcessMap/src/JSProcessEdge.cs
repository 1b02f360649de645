using System;

namespace valdetor.Super.ProcessMap
{
    /// <summary>
    /// Special Edge object to map from and to the JavaScript code
    /// </summary>
    public record JSProcessEdge()
    {
        /// <summary>
        /// Id of the target Node (this is initial as inbound from the C# Code base. More details will be filled in)
        /// </summary>
        public string? TargetNodeId { get; set; } = null;
        /// <summary>
        /// Id of the source Node (this is initial as inbound from the C# Code base. More details will be filled in)
        /// </summary>
        public string? SourceNodeId { get; set; } = null;
        /// <summary>
        /// True if the target Node is a virtual node (set by C#). If this is true this node will not be highlighted on Hover and not be matched when the input and output is attached. This is used for Nodes that are located in the Ranking Chamber that are not actual nodes (only included for visual teaching)
        /// </summary>
        public bool? TargetVirtual { get; set; }
        /// <summary>
        /// True if the source Node is a virtual node (set by C#). If this is true this node will not be highlighted on Hover and not be matched when the input and output is attached. This is used for Nodes that are located in the Ranking Chamber that are not actual nodes (only included for visual teaching)
        /// </summary>
        public bool? SourceVirtual { get; set; }

        /// <summary>
        /// True if the direction of the Edge in the Graph is parallel with the direction of the process transitions within an Open Activity Block
        /// </summary>
        public bool ForwardEdge { get; set; } = false;

        /// <summary>
        /// The text shown on the label of the Edge
        /// </summary>
        public string? LabelText { get; set; } = null;

        /// <summary>
        /// Record equality covers every field here, including InternalId, which is new for each
        /// constructed instance. Two separately built edges therefore never compare equal, while a
        /// copy made with "with" keeps the same id.
        /// </summary>
        private string? color = "#5A5A89";
        /// <summary>
        /// Color of the Edge in normal (not hover) cases. If the color is not set inside the C#, JavaScript will default the color of the Edge.
        /// </summary>
        public string? Color {
            // Color starts as a hex value, so it reaches JavaScript unset only when null is
            // assigned explicitly. Any string is accepted without checks.
            get => color;
            set => color = value;
        }
        /// <summary>
        /// Id used to track the element inside the JavaScript.
        /// </summary>
        public Guid InternalId { get; private set; } = Guid.NewGuid();

        /// <summary>
        /// True if the node is one rank away from its neighbor based on its Rank (Y position). This is used to not highlight Nodes that are solely there for visual graphing or layout.
        /// </summary>
        public bool IsOneRankAway { get; set; } = false;
    }
}
