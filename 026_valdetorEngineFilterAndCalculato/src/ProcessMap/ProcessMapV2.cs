/*
 * Builds the nodes and edges of a process map from a case view. CalculateMap computes node
 * statistics by event count, or by TimeSpan durations when CurrentEventAttribute is set. It then
 * takes edges from a follows matrix and drops nodes with no case or no edge. FilteredNodes,
 * NodesWithTimes and FollowMatrix keep the state of the last call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Follows;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.ProcessMap
{
	public class ProcessMapV2
	{
		public string CurrentEventAttribute { get; set; }

		public ActivityNode[] FilteredNodes { get; private set; }

		public bool NodesWithTimes { get; private set; }

		public SuperFollowsMatrix FollowMatrix { get; private set; }

		public ProcessMapData CalculateMap( SuperCaseView caseView )
		{
			ActivityNode[] nodes;

			if ( !string.IsNullOrEmpty( this.CurrentEventAttribute ) )
			{
				// A missing, non-event or non-TimeSpan attribute makes this return null, and
				// CalculateMap then returns null even though NodesWithTimes is already true.
				nodes = ExtractActivitiesWithEventTimes( caseView, this.CurrentEventAttribute );
				this.NodesWithTimes = true;
			}
			else
			{
				nodes = ExtractActivitiesWithEventCount( caseView );
				this.NodesWithTimes = false;
			}

			if ( nodes != null )
			{
				this.FilteredNodes = nodes.Where( p => p.CaseCount > 0 ).ToArray( );

				SuperFollowPair[ ] edges = this.FindEdgesForActivities( caseView );

				// With no edges an empty array is used, so every node is removed while the
				// returned Edges stays null.
				this.FilteredNodes = RemoveActivitiesWithoutAnEdge( nodes.Where( p => p.CaseCount > 0 ).ToArray( ), edges != null ? edges : new SuperFollowPair[] { } );

				return new ProcessMapData { Edges = edges, Nodes = this.FilteredNodes, NodesWithTimes = this.NodesWithTimes };
			}

			return null;
		}

		private SuperFollowPair[] FindEdgesForActivities( SuperCaseView caseView )
		{
			// A new matrix replaces FollowMatrix on each call, so it reflects the latest case
			// view.
			this.FollowMatrix = new SuperFollowsMatrix( );
			this.FollowMatrix.CalculateMatrix( caseView, true );
			SuperFollowPair[] edges = this.FollowMatrix.GetFollowPairs( true, 1 );
			if ( edges == null )
				return null;

			return edges.Where( ( SuperFollowPair p ) => p.EdgeCount > 0 ).ToArray( );
		}

		public static FollowPair[] FindEdgesForActivities( FollowPairList pairList, ActivityNode[] nodes )
		{
			List<FollowPair> pairs = new List<FollowPair>( );

			// Pairs are visited by descending Count, so the result keeps that order. Because &&
			// binds tighter than ||, a pair is kept in three cases: both ends are node cache
			// indexes, a -2 start joins a node, or a node joins a -1 end.
			foreach ( FollowPair pair in pairList.FollowDictionary.Values.OrderByDescending( p => p.Count ).ToList( ) )
			{
				if ( nodes.Where( p => p.CacheIndex == pair.First ).Any( ) &&
						nodes.Where( p => p.CacheIndex == pair.Second ).Any( ) ||
						( pair.First == -2 && nodes.Where( p => p.CacheIndex == pair.Second ).Any( ) ||
						nodes.Where( p => p.CacheIndex == pair.First ).Any( ) && pair.Second == -1 ) )
					pairs.Add( pair );
			}

			return pairs.ToArray( );
		}

		public static ActivityNode[ ] ExtractActivitiesWithEventCount( SuperCaseView caseView )
		{
			SuperLog log = caseView.Log;

			var activityColumnName = log.EventTable.ActivityColumnName;
			if ( activityColumnName == null )
				throw new ArgumentNullException( "log.EventTable.ActivityColumnName == null" );

			// Groups come largest first, and keys that are not strings, null included, produce no
			// node.
			var eventGroups = caseView.GetAllEvents()
				.GroupBy(e => e.GetValue(activityColumnName))
				.OrderByDescending(grp => grp.Count())
				.ToArray();

			var nodes = new System.Collections.Generic.List<ActivityNode>();
			// convert activity name into IDs here
			// Note: it is possible that during sampling, non-happening activities are added to following matrix - we need use only
			// those that are actually used (have at least one event)
			foreach (var eg in eventGroups)
			{
				var activity = eg.Key as string;
				if (activity != null)
				{
					var activityId = log.EventTable.Log.StringCache.FindIndex(activity);
					// Three events of one activity in cases c1, c1 and c2 give EventCount 3 and
					// CaseCount 2, because only distinct case IDs among events with a case are
					// counted.
					nodes.Add(new ActivityNode
					{
						CacheIndex = activityId,
						EventCount = eg.Count(),
						CaseCount = eg.Where(e => e.Case != null).DistinctBy(p => p.Case.CaseIdString).Count(),
						Name = activity
					});
				}
			}

			return nodes.ToArray();
		}

		public static ActivityNode[] ExtractActivitiesWithEventTimes( SuperCaseView caseView, string attributeName )
		{
			SuperLog log = caseView.Log;

			if ( !caseView.Log.HasColumn( attributeName ) )
				return null;

			SuperColumn column = caseView.Log.GetColumn( attributeName );
			if ( column == null || column.Source != SourceEnum.Event )
				return null;

			if ( column.DataType != valdetor.Engine.Model.TypeEnum.TimeSpan )
				return null;

			// Events without a value for the attribute are dropped before grouping, so an activity
			// whose values are all null gets no node.
			var eventGroups = caseView.GetAllEvents()
				.Where(p => p.GetValue(attributeName) != null)
				.GroupBy(e => e.Activity)
				.Select(grp => grp);

			List<ActivityNode> nodes = new List<ActivityNode>( );
			foreach ( var eg in eventGroups )
			{
				// Durations and EventRows come from the same group in the same order, so index i
				// refers to the same event in both; a value that is not a TimeSpan becomes null.
				TimeSpan?[] times = eg.Select( e => new { e, ts = e.GetValue( attributeName ) as TimeSpan? } ).Select( a => a.ts ).ToArray( );

				string activity = eg.Key;
				SuperEventRow[] events = eg.ToArray( );

				// convert activity name into IDs here
				// Note: it is possible that during sampling, non-happening activities are added to following matrix - we need use only
				// those that are actually used (have at least one event)
				int activityId = log.EventTable.Log.StringCache.FindIndex( activity );
				nodes.Add( new ActivityNode
				{
					CacheIndex = activityId,
					EventCount = times.Length,
					CaseCount = eg.Where( e => e.Case != null ).DistinctBy( p => p.Case.CaseIdString ).Count( ),
					Name = activity,
					Durations = times,
					EventRows = events
				} );
			}

			return nodes.ToArray( );
		}

		public static ActivityNode[] RemoveActivitiesWithoutAnEdge( ActivityNode[] nodes, SuperFollowPair[] edges )
		{
			List<ActivityNode> filteredNodes = new List<ActivityNode>( );
			foreach ( ActivityNode node in nodes )
				if ( HasConnectingEdge( node, edges ) )
					filteredNodes.Add( node );

			return filteredNodes.ToArray( );
		}

		private static bool HasConnectingEdge( ActivityNode node, SuperFollowPair[] edges )
		{
			// Edges match nodes by activity name, not by cache index.
			return edges.Where( p => p.Activity1 == node.Name || p.Activity2 == node.Name ).Any( );
		}
	}
}
