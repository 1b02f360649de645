/*
 * Mutable record holding one node's position, counts and flags for debug output; edges refer to
 * these instances as Source and Target.
 */
namespace valdetor.Super.ProcessMap
{
    public record ProcessMapDebugNode
    {
        public string Name { get; set; }
        public int X { get; set; } = 0;
        public int Y { get; set; } = 0;
        public string DisplayName { get; set; }

        public string NodeType { get; set; }

        public double CaseCount { get; set; } = 0;

        public double CasePercent { get; set; } = 0;

        public int EventCount { get; set; } = 0;

        public bool Hidden { get; set; } = false;

        public int Rank { get; set; } = 0;
        public int Order { get; set; } = 0;

        public int Sequence { get; set; } = 0;
        public int SelfLoopFollowCaseCount { get; set; } = 0;

        public bool IsStartNode { get; set; } = false;
        public bool IsEndNode { get; set; } = false;

        /// <summary>
        /// This flag is stored apart from IsStartNode and IsEndNode, and nothing here keeps it in
        /// step with them.
        /// </summary>
        public bool IsStartOrEndNode { get; set; } = false;
    }
}
