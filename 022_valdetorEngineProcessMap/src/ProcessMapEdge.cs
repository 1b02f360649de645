using valdetor.Engine.Model.Follows;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using System;
using System.Drawing;
using System.Linq;

namespace valdetor.Engine.ProcessMap
{
	/// <summary>
	/// Object used to hold a 2D edge on the process map.
	/// An edge on the process map is made up of multiple individual edges that connect the various row in the process map.
	/// This is done because a single edge in a process map would span multiple rows but would not have any nodes attached to
	/// those nodes.  to help with the positioning of the nodes, these edges are drawn in such a way that no two edges overlap at the
	/// same point.  If an edge did overlap another edge at the same point on the edge, the nodes would look cluttered in the process
	/// map.  We also try very hard to not have any edges cross page.  This helps with the positioning of the nodes in the process map
	/// make the overall presentation of the process map much easier to read.
	/// </summary>
	public class ProcessMapEdge
	{
		ProcessMapNode source = null;
		/// <summary>
		/// The node that this edge originates from or the from source node
		/// </summary>
		public ProcessMapNode Source
		{
			get
			{
				return this.source;
			}
			set
			{
				source = value;
			}
		}

		ProcessMapNode edgeTarget = null;
		/// <summary>
		/// The node that this edge terminates or as the destination.
		/// </summary>
		public ProcessMapNode Target
		{
			get
			{
				return this.edgeTarget;
			}
			set
			{
				edgeTarget = value;
			}
		}

		int edgeId;
		/// <summary>
		/// The ID of the edge
		/// </summary>
		public int EdgeId
		{
			get
			{
				return this.edgeId;
			}
			set
			{
				edgeId = value;
			}
		}

		int segmentIndex;
		/// <summary>
		/// The segment index of this particular node
		/// </summary>
		public int SegmentIndex
		{
			get
			{
				return this.segmentIndex;
			}
			set
			{
				segmentIndex = value;
			}
		}

		/// <summary>
		/// The segment Id, built from the edge Id and the segment index
		/// </summary>
		public string SegmentId {  
			get {
				// EdgeId is zero-padded to five digits and not truncated: EdgeId 42, SegmentIndex
				// 3 gives "00042_3", and EdgeId 123456 gives "123456_3".
				return $"{EdgeId:00000}_{SegmentIndex}";
			}
		}

		/// <summary>
		/// Gets the follows object that is the underlying object that defines this edge
		/// </summary>
		public SuperFollowPair FollowPair { get; private set; } = null;

		/// <summary>
		/// The original sequence number from the source case object
		/// </summary>
		public int? Sequence { get; set; } = null;


		/// <summary>
		/// If there is a duration for this edge, such as Duration between or Duration Overall
		/// this object will store that duration information.  Used for on roll overs.
		/// </summary>
		public TimeSpan? DurationAggregate { get; private set; } = null;

		/// <summary>
		/// Gets the case view object that is the underlying object that defines this edge grpup
		/// </summary>
		public SuperCaseView CaseView
		{
			get
			{
				// Null when no FollowPair is set, as with the parameterless constructor.
				return FollowPair?.GetCaseView();
			}
		}

		/// <summary>
		/// if this edge is hidden in the process map
		/// </summary>
		public bool Hidden { get; set; } = false;

		/// <summary>
		/// Little used column to hold the width of the edge.
		/// </summary>
		public double EdgeWidth { get; set; }

		/// <summary>
		/// Get the edge count of the edges that are in this grouping of edges
		/// </summary>
		public int EdgeCount
		{
			get
			{
				// Edges built without a FollowPair report 0 edges and 0 cases.
				return FollowPair?.EdgeCount ?? 0;
			}
		}

		/// <summary>
		/// Gets the number of cases associated witht this edge grouping
		/// </summary>
		public int CaseCount
		{
			get
			{
				return FollowPair?.CaseCount ?? 0;
			}
		}
		/// <summary>
		/// The constructor used for this object
		/// </summary>
		public ProcessMapEdge()
		{
		}

		/// <summary>
		/// Create an edge segment
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		/// <param name="edgeGroupId"></param>
		/// <param name="edgeGroupIndex"></param>
		/// <param name="followPair"></param>
		public ProcessMapEdge(ProcessMapNode source, ProcessMapNode target, int edgeGroupId, int edgeGroupIndex, SuperFollowPair followPair)
		{
			FollowPair = followPair;
			Source = source;
			Target = target;
			EdgeId = edgeGroupId;
			SegmentIndex = edgeGroupIndex;
		}

		/// <summary>
		/// Clone this object so that we can make a duplicate of it
		/// </summary>
		/// <returns></returns>
		public ProcessMapEdge Clone()
		{
			// Source, Target and FollowPair are passed as the same references, so the clone shares
			// those nodes and follow data. DurationAggregate is copied so the clone needs no
			// recalculation.
			return new ProcessMapEdge(this.Source, this.Target, this.EdgeId, this.SegmentIndex, this.FollowPair)
			{
				Hidden = this.Hidden,
				EdgeWidth = this.EdgeWidth,
				Sequence = this.Sequence,
				DurationAggregate = this.DurationAggregate
			};
		}

		/// <summary>
		/// Set the duration aggregate function for this edge
		/// </summary>
		/// <param name="aggregateFunction"></param>
		/// <returns></returns>
		public TimeSpan? SetDurationAggregateFunction(EnumAggregateFunction aggregateFunction)
		{
			if (FollowPair != null)
			{
				// The result is kept in DurationAggregate. With no FollowPair the previous value
				// is left unchanged.
				DurationAggregate = SuperStatistics.Aggregate(FollowPair.TimespanList, aggregateFunction);
				return DurationAggregate;
			}
			return null;
		}

		/// <summary>
		/// Calculates the value for the specified timespan aggregate function.
		/// This method determines at run time and datatype dependant maths should be performed.
		/// </summary>
		/// <param name="aggregateFunction">The aggregate formula that should be calculated.</param>
		/// <returns>The aggregate timespan result if the underlying data is a list of timespans, if not it returns null.</returns>
		public TimeSpan? CalculateAggregateTimeSpan(EnumAggregateFunction aggregateFunction)
		{
			if (FollowPair == null)
				return null;

			// An empty or missing timespan list yields null rather than a zero duration. Unlike
			// SetDurationAggregateFunction, nothing is stored on the edge.
			if (FollowPair.TimespanList == null || FollowPair.TimespanList.Count == 0)
				return null;

			// Only these five functions are computed. Any other value falls through and returns
			// null.
			switch (aggregateFunction)
			{
				case EnumAggregateFunction.Mean:
				case EnumAggregateFunction.Median:
				case EnumAggregateFunction.Minimum:
				case EnumAggregateFunction.Maximum:
				case EnumAggregateFunction.Total:
					return SuperStatistics.Aggregate(FollowPair.TimespanList, aggregateFunction);
			}
			return null;
		}

		/// <summary>
		/// Helper property that outputs an edge as a text representation
		/// </summary>
		public string EdgeAsText
		{
			get
			{
				if (Source == null)
					return "";
				if (Target == null)
					return "";
				return Source.Name + " -> " + Target.Name;
			}
		}

		/// <summary>
		/// returns the opposite of the is backward edge so if the edge is not a backward edge this will
		/// return true
		/// </summary>
		public bool IsFowardEdge
		{
			get
			{
				// Equal ranks (horizontal) and decreasing ranks both count as not forward, as does
				// a missing endpoint.
				if (Source == null || Target == null)
					return false;

				return Source.Rank < Target.Rank;
			}
		}

		/// <summary>
		/// This edge is trying to connect to a node in the same order as this node.  This is used to make adjustments to the edge
		/// so that an edge is not bending around backwards or going to an extremely long way around to find a node that is in the same order slot
		/// as the source node
		/// </summary>
		public bool IsBackbone
		{
			get
			{
				if (Source == null || Target == null)
					return false;

				// A backbone edge must move down in rank and keep both ends in order slot 0. Two
				// order-0 nodes in the same rank do not qualify.
				if (!this.IsFowardEdge)
					return false;

				if (Source.Order == 0 && Target.Order == 0)
					return true;

				return false;
			}
		}

		/// <summary>
		/// Returns true if this is an horizontal edge whose source and target are in the same rank
		/// </summary>
		public bool IsHorizontalEdge
		{
			get
			{
				if (Source == null || Target == null)
					return false;

				// True only for equal ranks. Order is ignored, so the two nodes may be any
				// distance apart in that rank.
				if (Source.Rank == Target.Rank)
					return true;

				return false;
			}
		}

		/// <summary>
		/// Cacluated of two edges cross at this point.  If they do not return false
		/// </summary>
		/// <param name="edge1"></param>
		/// <param name="edge2"></param>
		/// <returns></returns>
		public static bool DoEdgesCross(ProcessMapEdge edge1, ProcessMapEdge edge2)
		{
			// A missing endpoint throws ArgumentNullException, because every endpoint feeds the
			// geometry below.
			ArgumentNullException.ThrowIfNull(edge1.Source, "edge1.Source");
			ArgumentNullException.ThrowIfNull(edge1.Target, "edge1.Target");
			ArgumentNullException.ThrowIfNull(edge2.Source, "edge2.Source");
			ArgumentNullException.ThrowIfNull(edge2.Target, "edge2.Target");

			// Order is used as X and Rank as Y. Edges that share an endpoint are never reported as
			// crossing.
			Point a = new Point(edge1.Source.Order, edge1.Source.Rank);
			Point b = new Point(edge1.Target.Order, edge1.Target.Rank);
			Point c = new Point(edge2.Source.Order, edge2.Source.Rank);
			Point d = new Point(edge2.Target.Order, edge2.Target.Rank);

			// If source or targets are same return.
			if (a == c || a == d || b == c || b == d)
				return false;

			// r is the position along AB and s the position along CD where the two lines meet.
			// Example: a=(0,0), b=(2,2), c=(2,0), d=(0,2) gives a denominator of 8 and r = s = 4/8
			// = 0.5, so they cross at the midpoint.
			float deltaACy = a.Y - c.Y;
			float deltaDCx = d.X - c.X;
			float deltaACx = a.X - c.X;
			float deltaDCy = d.Y - c.Y;
			float deltaBAx = b.X - a.X;
			float deltaBAy = b.Y - a.Y;

			// Calculation to determine if an intersection exists at a given place.	
			float r = (-deltaBAy * deltaACx + deltaBAx * deltaACy) / (-deltaDCx * deltaBAy + deltaBAx * deltaDCy);
			float s = (deltaDCx * deltaACy - deltaDCy * deltaACx) / (-deltaDCx * deltaBAy + deltaBAx * deltaDCy);

			// For parallel segments the denominator is 0. Float division then gives infinity or
			// NaN without throwing, every range test fails, and the method returns false.
			if (r >= 0.0f && r <= 1.0f && s >= 0.0f && s <= 1.0f)
			{
				// We have an intersection 
				return true;
			}

			// No intersection detected.
			return false;
		}
	}
}
