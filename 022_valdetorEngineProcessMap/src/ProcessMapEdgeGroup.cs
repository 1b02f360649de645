namespace valdetor.Engine.ProcessMap
{
	/// <summary>
	/// Structure that is used for holding the start and end edges for a single edge on the process map.
	/// </summary>
	public class ProcessMapEdgeGroup
	{
		/// <summary>
		/// The ID of the edge on the process map
		/// </summary>
		public int EdgeId { get; internal set; } = 0;

		/// <summary>
		/// All of the edges that are within this group of edges
		/// </summary>
		public ProcessMapEdge[] Edges { get; internal set; } = null;

		/// <summary>
		/// The starting edge of this edge group.  This is the edge segment that is the very first edge in the group
		/// </summary>
		public ProcessMapEdge StartEdge { get; internal set; } = null;

		/// <summary>
		/// THe last edge in the Edge group.  This is the last edge segment of this edge group.
		/// </summary>
		public ProcessMapEdge EndEdge { get; internal set; } = null;

		/// <summary>
		/// The number of cases that are associated with this edge
		/// </summary>
		public int CaseCount
		{
			get
			{
				// With no StartEdge the group reports zero cases instead of throwing. The count
				// comes from the first segment only.
				if (StartEdge == null)
					return 0;

				return StartEdge.CaseCount;
			}
		}

		/// <summary>
		/// The Source node of this edge
		/// </summary>
		public ProcessMapNode Source
		{
			get
			{
				if (StartEdge == null)
					return null;

				return StartEdge.Source;
			}
		}

		/// <summary>
		/// THe target node of this edge
		/// </summary>
		public ProcessMapNode Target
		{
			get
			{
				// Target comes from EndEdge, not StartEdge, so the group reports the far end of
				// its whole chain of segments while Source comes from the first one.
				if (EndEdge == null)
					return null;

				return EndEdge.Target;
			}
		}
	}
}
