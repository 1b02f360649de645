/*
 * Mutable record describing one edge for layout debugging, linking two ProcessMapDebugNode records
 * and carrying counts, flags and labels. Because both types are records, equality compares every
 * property, including Source and Target by value.
 */
namespace valdetor.Super.ProcessMap
{
    public record ProcessMapDebugEdge
    {
        public ProcessMapDebugNode Source { get; set; }
        public ProcessMapDebugNode Target { get; set; }
        public int EdgeId { get; set; } = 0;
        public int SegmentIndex { get; set; } = 0;
        public bool Hidden { get; set; } = false;
        public double EdgeWidth { get; set; }
        /// <summary>
        /// Sequence stays null until assigned, unlike the node's Sequence, which defaults to zero.
        /// </summary>
        public int? Sequence { get; set; } = null;
        public string SuperFollowPairActivity1 { get; set; }
        public string SuperFollowPairActivity2 { get; set; }
        public string SuperFollowPairKey { get; set; }
        public string SegmentId { get; set; }

        public int EdgeCount { get; set; } = 0;
        public int CaseCount { get; set; } = 0;

        public string EdgeAsText { get; set; }

        public bool IsFowardEdge { get; set; }

        public bool IsBackbone { get; set; } = false;
        public bool IsHorizontalEdge { get; set; }
    }
}
