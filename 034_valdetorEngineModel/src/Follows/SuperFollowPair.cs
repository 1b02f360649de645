using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.Model.Follows
{
	/// <summary>
	/// A comparison between two activities and the time it takes to go between them.
	/// </summary>
	public class SuperFollowPair
	{
		/// <summary>
		/// Create a comparison of two activities and the time when one activity follows the other
		/// </summary>
		/// <param name="activity1"></param>
		/// <param name="activity2"></param>

		public SuperFollowPair( string activity1, string activity2 )
		{
			// Key is built once here from both names, so a name containing "->" can give the same
			// key as another pair.
			Activity1 = activity1;
			Activity2 = activity2;
			Key = GenerateKey( activity1, activity2 );
			TimespanList = new List<TimeSpan>();
			EventPairList = new List<SuperEventPair>();
		}

		/// <summary>
		/// Name of the 1st activity
		/// </summary>
		public string Activity1
		{
			get;
		}

		/// <summary>
		/// Name of the 2nd activity
		/// </summary>
		public string Activity2
		{
			get;
		}

		/// <summary>
		/// Same value as GenerateKey(Activity1, Activity2), for example "A-&gt;B" for activities
		/// "A" and "B".
		/// </summary>
		public string Key
		{
			get;
			private set;
		}

		/// <summary>
		/// A list of all the times between the 2 activites
		/// </summary>
		public List<TimeSpan> TimespanList
		{
			get;
		}

		/// <summary>
		/// List of all the event pairs that link the 2 activities together
		/// </summary>
		public List<SuperEventPair> EventPairList
		{
			get;
		}

		/// <summary>
		/// How many times this edge is repeated in the dataset
		/// </summary>
		public int EdgeCount
		{
			get
			{
				return EventPairList.Count;
			}
		}

		/// <summary>
		/// How many occurrences or instances of the connection
		/// between these 2 activites occur in the cases in the data set.
		/// </summary>
		public int CaseCount
		{
			get
			{
				// Builds the case view on demand; it stays null when no event pair has a non-null
				// FirstNotNull, so the count is then 0.
				GetCaseView();

				if ( _caseView == null )
					return 0;

				return _caseView.Rows.Count;
			}
		}

		/// <summary>
		/// Cached results. The case view is reset on every AddEventPair, but the duration
		/// statistics are not, so values read before later pairs are added go stale.
		/// </summary>
		private SuperCaseView _caseView = null;
		private TimeSpan? _meanDuration = null;
		private TimeSpan? _medianDuration = null;
		private TimeSpan? _stdevDuration = null;
		private TimeSpan? _minDuration = null;
		private TimeSpan? _maxDuration = null;
		private TimeSpan? _sumDuration = null;
		private TimeSpan? _madDuration = null;

		/// <summary>
		/// Generate the Key for a follow Pair
		/// </summary>
		/// <param name="activity1"></param>
		/// <param name="activity2"></param>

		public static string GenerateKey( string activity1, string activity2 )
		{
			return activity1 + "->" + activity2;
		}

		/// <summary>
		/// Return the Super Case View for this Follows Pair, it is a list of all of the cases with these activities
		/// </summary>
		/// <returns></returns>
		public SuperCaseView GetCaseView()
		{
			if ( _caseView == null )
			{
				// One row per case, deduplicated on InternalCaseId, so a case that has the
				// transition three times is counted once. Pairs whose FirstNotNull is null add no
				// case.
				SuperCaseRow[] caseList = EventPairList.Select( p => new { p, p.FirstNotNull } )
					.Where( a => a.FirstNotNull != null )
					.Select( a => a.FirstNotNull.Case )
					.DistinctBy( p => p.InternalCaseId ).ToArray();

				// The view takes its table from the first case, so every case is assumed to come
				// from the same table.
				var foo = caseList.FirstOrDefault();

				if ( foo != null )
					_caseView = new SuperCaseView( foo.Table, caseList );
			}
			return _caseView;
		}

		/// <summary>
		/// Calculate a statistics value for this event pair
		/// </summary>
		/// <param name="statisticsType"></param>
		/// <returns></returns>
		public TimeSpan? GetDurationValue( StatisticsCalculationType statisticsType )
		{
			// An edge with no event pairs has no statistics and gives null, not zero.
			if ( EdgeCount == 0 )
				return null;

			// Each statistic is computed once on first request and then cached per type.
			try
			{
				switch ( statisticsType )
				{
					case StatisticsCalculationType.Mean:
						{
							if ( _meanDuration == null )
							{
								_meanDuration = SuperStatistics.Mean( TimespanList );
							}
							return _meanDuration.Value;
						}
					case StatisticsCalculationType.Median:
						{
							if ( _medianDuration == null )
							{
								_medianDuration = SuperStatistics.Median( TimespanList );
							}
							return _medianDuration.Value;
						}
					case StatisticsCalculationType.Min:
						{
							if ( _minDuration == null )
							{
								_minDuration = SuperStatistics.Min( TimespanList );
							}
							return _minDuration.Value;
						}
					case StatisticsCalculationType.Max:
						{
							if ( _maxDuration == null )
							{
								_maxDuration = SuperStatistics.Max( TimespanList );
							}
							return _maxDuration.Value;
						}
					case StatisticsCalculationType.StdDev:
						{
							if ( _stdevDuration == null )
							{
								_stdevDuration = SuperStatistics.StandardDeviation( TimespanList );
							}
							return _stdevDuration.Value;
						}
					case StatisticsCalculationType.Sum:
						{
							if ( _sumDuration == null )
							{
								_sumDuration = SuperStatistics.Sum( TimespanList );
							}
							return _sumDuration.Value;
						}
					case StatisticsCalculationType.MAD:
						{
							if ( _madDuration == null )
							{
								_madDuration = SuperStatistics.MAD( TimespanList );
							}
							return _madDuration.Value;
						}
				}
			}
			catch ( OverflowException )
			{
				return TimeSpan.MaxValue;
			}
			// Reached only for a statistics type that has no case above.
			return TimeSpan.Zero;
		}

		/// <summary>
		/// Add a single pair to this follow pair.
		/// </summary>
		/// <param name="timeSpan"></param>
		/// <param name="first"></param>
		/// <param name="second"></param>
		public void AddEventPair( TimeSpan timeSpan, SuperEventRow first, SuperEventRow second )
		{
			// TimespanList and EventPairList are appended together, so index i in both describes
			// the same transition.
			this.TimespanList.Add( timeSpan );
			this.EventPairList.Add( new SuperEventPair( first, second ) );
			// Resets only the case view so CaseCount sees the new case; the cached durations are
			// kept.
			_caseView = null;
		}
	}
}
