/*
 * Carries one CalculateMap result: the kept activity nodes, the edges between them, and whether
 * the nodes hold durations.
 */
using valdetor.Engine.Model.Follows;

namespace valdetor.Engine.FilterAndCalculator.ProcessMap
{
	public class ProcessMapData
	{
		public bool NodesWithTimes { get; internal set; }

		public ActivityNode[] Nodes { get; internal set; }

		public SuperFollowPair[] Edges { get; internal set; }
	}
}
