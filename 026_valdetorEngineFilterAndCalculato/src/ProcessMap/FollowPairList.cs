/*
 * Accumulates directly-follows counts between activities, keyed by each FollowPair's Key, so
 * repeated pairs merge into one stored entry. Pairs arrive either ready-made or as event pairs
 * from a log, where a missing first or last event becomes a -2 or -1 endpoint for a session start
 * or end. After filling, CreateCaseViews asks each stored pair to build its case view.
 */
using System;
using System.Collections.Generic;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.ProcessMap
{
	public class FollowPairList
	{
		public Dictionary<string, FollowPair> FollowDictionary { get; private set; }

		public FollowPairList()
		{
			this.FollowDictionary = new Dictionary<string, FollowPair>( );
		}

		public int AddOrIncrementPairCount( FollowPair pair )
		{
			FollowPair currentPair;

			if ( !this.FollowDictionary.TryGetValue( pair.Key, out currentPair ) )
			{
				// The stored entry is a new FollowPair built from the endpoints, so the caller's
				// object is never placed in the dictionary.
				currentPair = new FollowPair( pair.First, pair.Second );
				this.FollowDictionary.Add( pair.Key, currentPair );
			}

			// A count above 1 is merged as is, while 1, 0 or below adds exactly 1; an incoming
			// Count of 5 adds 5 and a Count of 0 adds 1.
			if ( pair.Count > 1 )
				currentPair.Count += pair.Count;
			else
				currentPair.Count += 1;

			return currentPair.Count;
		}

		public void AddPairNoCount( FollowPair pair )
		{
			// Stores the argument itself without merging, and Dictionary.Add throws if the key is
			// already present.
			this.FollowDictionary.Add( pair.Key, pair );
		}

		public int AddOrIncrementPairCount( SuperLog log, EventPair eventPair )
		{
			if ( eventPair.First == null && eventPair.Last == null )
				throw new ArgumentNullException( "eventPair", "eventPair.First == null && eventPair.Last == null" );

			if ( string.IsNullOrEmpty( log.EventTable.ActivityColumnName ) )
				throw new ArgumentException( "ActivityColumnName cannot be null or empty", "log" );

			FollowPair newFollowPair;

			if ( eventPair.First == null )
			{
				// session start
				newFollowPair = new FollowPair( -2, eventPair.Last.GetRawValue( log.EventTable.ActivityColumnName ) );
			}
			else if ( eventPair.Last == null )
			{
				// session end
				newFollowPair = new FollowPair( eventPair.First.GetRawValue( log.EventTable.ActivityColumnName ), -1 );
			}
			else
			{
				newFollowPair = new FollowPair( eventPair.First.GetRawValue( log.EventTable.ActivityColumnName ),
							eventPair.Last.GetRawValue( log.EventTable.ActivityColumnName ) );
			}

			FollowPair currentPair;

			if ( !this.FollowDictionary.TryGetValue( newFollowPair.Key, out currentPair ) )
			{
				currentPair = new FollowPair( newFollowPair.First, newFollowPair.Second );
				this.FollowDictionary.Add( newFollowPair.Key, currentPair );
			}
			currentPair.AddEventPair( eventPair );

			return currentPair.Count;
		}

		public void CreateCaseViews()
		{
			foreach ( FollowPair pair in this.FollowDictionary.Values )
				pair.CreateCaseView();
		}

		public FollowPair[] FindItemsStartingWith( int index )
		{
			List<FollowPair> answer = new List<FollowPair>( );
			foreach ( FollowPair pair in this.FollowDictionary.Values )
			{
				if ( pair.First == index )
					answer.Add( pair );
			}

			return answer.ToArray( );
		}
	}
}
