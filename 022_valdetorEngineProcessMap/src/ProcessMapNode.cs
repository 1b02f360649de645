using valdetor.Engine.Model.Follows;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.ProcessMap
{
	/// <summary>
	/// A node of the process map: an activity (or the start, the end, or a virtual node that carries a
	/// long edge) with its counts and its place in the layout: Rank is its row, Order its slot in the
	/// row, and X, Y its grid position.
	/// </summary>
	public class ProcessMapNode
	{
		public ProcessMapNode(string name, NodeTypeEnum nodeType)
		{
			Name = name;
			DisplayName = name;
			NodeType = nodeType;
		}

		public string Name { get; set; }

		public string DisplayName { get; set; }

		public NodeTypeEnum NodeType { get; set; }

		public int CaseCount { get; set; }

		/// <summary>
		/// Share of all cases that pass this node, from 0 to 100.
		/// </summary>
		public double CasePercent { get; set; }

		public int EventCount { get; set; }

		/// <summary>
		/// Cases in which the activity directly follows itself.
		/// </summary>
		public int SelfLoopFollowCaseCount { get; set; }

		public bool Hidden { get; set; }

		public int Rank { get; set; }

		public int Order { get; set; }

		/// <summary>
		/// Position of the activity in the order the cases usually run through them.
		/// </summary>
		public int? Sequence { get; set; }

		public int X { get; set; }

		public int Y { get; set; }

		public bool IsStartNode => NodeType == NodeTypeEnum.Start;

		public bool IsEndNode => NodeType == NodeTypeEnum.End;

		public bool IsStartOrEndNode => IsStartNode || IsEndNode;

		public override string ToString() => $"{Name} ({NodeType}) rank {Rank}, order {Order}";

		/// <summary>
		/// The activity's events on the map, added by the layout worker.
		/// </summary>
		public List<SuperEventRow> Events { get; } = new();

		/// <summary>
		/// The follow pair of the activity directly to itself, when a case repeats it.
		/// </summary>
		public SuperFollowPair SelfLoopPair { get; set; }

		/// <summary>
		/// The cases that pass this node, each once; null for a node without events.
		/// </summary>
		public SuperCaseView CaseView => Events.Count == 0 ? null
			: new SuperCaseView(Events[0].Case.Table, Events.Select(e => e.Case).DistinctBy(c => c.InternalCaseId).ToArray());

		public SuperCaseView SelfLoopCaseView => SelfLoopPair?.GetCaseView();

		public bool HasDuration => Events.Any(e => e.Duration.HasValue);

		/// <summary>
		/// The node's event durations under the layout's node aggregate function (duration mode only).
		/// </summary>
		public TimeSpan? DurationAggregate { get; private set; }

		/// <summary>
		/// The self-loop's follow durations under the layout's edge aggregate function (duration mode only).
		/// </summary>
		public TimeSpan? SelfFollowDurationAggregate { get; private set; }

		/// <summary>
		/// Aggregates the durations of the node's events; null when none has a duration.
		/// </summary>
		public TimeSpan? CalculateAggregateTimeSpan(EnumAggregateFunction aggregateFunction)
			=> SuperStatistics.Aggregate(Events.Where(e => e.Duration.HasValue).Select(e => e.Duration.Value), aggregateFunction);

		/// <summary>
		/// Aggregates the times between the activity and its direct repeat; null without a self-loop.
		/// </summary>
		public TimeSpan? CalculateSelfLoopAggregateTimeSpan(EnumAggregateFunction aggregateFunction)
			=> SuperStatistics.Aggregate(SelfLoopPair?.TimespanList, aggregateFunction);

		public void SetDurationAggregateFunctions(EnumAggregateFunction nodeFunction, EnumAggregateFunction edgeFunction)
		{
			DurationAggregate = CalculateAggregateTimeSpan(nodeFunction);
			SelfFollowDurationAggregate = CalculateSelfLoopAggregateTimeSpan(edgeFunction);
		}
	}
}
