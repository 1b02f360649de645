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
	}
}
