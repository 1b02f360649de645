using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Discovery.InductiveMiner;

namespace valdetor.Engine.Discovery.InductiveMinerV2
{
    /// <summary>
    /// The fall-through of Inductive Miner V2 when no cut is found: the flower model, a loop whose do
    /// part is a choice of every activity and whose redo part is silent, so the activities can run any
    /// number of times in any order.
    /// </summary>
    public static class FallThroughV2
    {
        public static ProcessTreeBaseNode CreateFlowerModel(HashSet<string> activities)
        {
            var leaves = activities
                .OrderBy(a => a, System.StringComparer.Ordinal)
                .Select(a => a == DiscoveryConstants.tau ? (ProcessTreeBaseNode)new SilentActivityNode() : new ActivityNode { Activity = a })
                .ToList();

            ProcessTreeBaseNode body = leaves.Count == 1
                ? leaves[0]
                : new OperatorNode { Operator = ProcessOperatorEnum.XOr, Operands = leaves };

            return new OperatorNode
            {
                Operator = ProcessOperatorEnum.Loop,
                Operands = new List<ProcessTreeBaseNode> { body, new SilentActivityNode() }
            };
        }
    }
}
