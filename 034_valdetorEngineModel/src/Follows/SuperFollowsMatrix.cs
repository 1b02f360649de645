using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.Dfg;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using valdetor.Types;

namespace valdetor.Engine.Model.Follows
{
	/// <summary>
	/// Matrix of all the more logical FollowPairs. Normal activities are in for, start and end are at index -2 and -1. Repeat
	/// activites is the same in the -1 or -2 as the index
	/// </summary>
	public class SuperFollowsMatrix
	{
		/// <summary>
		/// The choice is read once per process from the environment. Any value other than "false",
		/// including unset, selects sparse, and every public member then forwards to it.
		/// </summary>
		public SuperFollowsMatrix()
		{
			// Check environment variable to determine which implementation to use
			// Sparse is now the default for better performance (set VALDETOR_USE_SPARSE_MATRIX=false to use dense)
			if (UseSparseImplementation)
			{
				_sparseMatrix = new SuperFollowsMatrixSparse();
				Log.Debug("Using SPARSE matrix implementation for better performance");
				return;
			}

			// These maps also have field initializers, so in sparse mode the dense fields stay as
			// empty maps rather than null.
			_activityCacheIndexToMatrixIndex = new Dictionary<int, int>();
			_matrixIndexToActivity = new Dictionary<int, string>();
			Log.Debug("Using DENSE matrix implementation (original)");
		}

		public Dictionary<int, int> GetActivityCacheIndexToMatrixIndex()
		{
			if (_sparseMatrix != null)
				return _sparseMatrix.GetActivityCacheIndexToMatrixIndex();
			return _activityCacheIndexToMatrixIndex;
		}

		public Dictionary<int, string> GetMatrixIndexToActivity()
		{
			if (_sparseMatrix != null)
				return _sparseMatrix.GetMatrixIndexToActivity();
			return _matrixIndexToActivity;
		}

		public SuperFollowPair[,] GetFollowMatrix()
		{
			if (_sparseMatrix != null)
				return _sparseMatrix.GetFollowMatrix();
			return _followMatrix;
		}

		/// <summary>
		/// Attribute that is present in the events with a timestamp on the event. We use it to see the timespan in long
		/// running dataset from one activity to another. The time between them is recorded.
		/// </summary>
		public string TimespanEventAttribute
		{
			get
			{
				// If sparse matrix is active, delegate to it
				return _sparseMatrix != null ? _sparseMatrix.TimespanEventAttribute : _timespanEventAttribute;
			}
			set
			{
				// If sparse matrix is active, delegate to it
				if (_sparseMatrix != null)
					_sparseMatrix.TimespanEventAttribute = value;
				else
					_timespanEventAttribute = value;
			}
		}

		private string _timespanEventAttribute;

		/// <summary>
		/// Keys used in the cache-index map for the virtual start and end nodes; they are negative
		/// so they cannot collide with string cache indexes.
		/// </summary>
		public const int StartIndex = -2;
		public const int EndIndex = -1;
		public const string StartText = "~start~";
		public const string EndText = "~end~";

		/// <summary>
		/// Are the start and end matrix elements included in the matrix, valid indexes -1, -2
		/// </summary>
		public bool WithStartAndEnd
		{
			get
			{
				// If sparse matrix is active, delegate to it
				if (_sparseMatrix != null)
					return _sparseMatrix.WithStartAndEnd;

				return _withStartAndEnd;
			}
			private set
			{
				_withStartAndEnd = value;
			}
		}

		/// <summary>
		/// Names of all the activites in the follow pair, start and end nodes are not included
		/// </summary>
		public string[] ActivityNames
		{
			get
			{
				// If sparse matrix is active, delegate to it
				return _sparseMatrix?.ActivityNames ?? _activityNames;
			}
			private set
			{
				_activityNames = value;
			}
		}

		/// <summary>
		/// CaseView has all the cases. Each row is a case and the event list has the set of events in the view. It is the base of the
		/// whole result set, so we can recreate everything if needed.
		/// </summary>
		public SuperCaseView CaseView
		{
			get
			{
				// If sparse matrix is active, delegate to it
				return _sparseMatrix?.CaseView ?? _caseView;
			}
			set
			{
				// If sparse matrix is active, delegate to it
				if (_sparseMatrix != null)
					_sparseMatrix.CaseView = value;
				else
					_caseView = value;
			}
		}

		private SuperFollowsMatrixSparse _sparseMatrix;
		private SuperFollowPair[,] _followMatrix;
		private bool _withStartAndEnd;
		private SuperCaseView _caseView;

		private Dictionary<int, int> _activityCacheIndexToMatrixIndex = new Dictionary<int, int>();
		private Dictionary<int, string> _matrixIndexToActivity = new Dictionary<int, string>();

		private string[] _activityNames = Array.Empty<string>();

		private readonly HashSet<string> _startNodes = new HashSet<string>();
		private readonly HashSet<string> _endNodes = new HashSet<string>();

		/// <summary>
		/// Calculate the matrix
		/// </summary>
		/// <param name="caseView"></param>
		/// <param name="withStartAndEnd"></param>

		public void CalculateMatrix(SuperCaseView caseView, bool withStartAndEnd = false)
		{
			// If sparse matrix is active, delegate calculation to it
			if (_sparseMatrix != null)
			{
				_sparseMatrix.CalculateMatrix(caseView, withStartAndEnd);
				return;
			}

			SpeedLogger speedLogger = new SpeedLogger("SuperFollowsMatrix.CalculateMatrix");
			Log.Debug(speedLogger.GetLogText("Start"));

			this._caseView = caseView;

			var allActivities = caseView.GetAllActivities();
			// Sorted names fix the matrix order. With start and end, the start node is at matrix
			// index 0 and the end node at the last index.
			_activityNames = allActivities.OrderBy(p => p).ToArray();
			SuperLog log = caseView.Log;
			int itemCount = 0;

			if (withStartAndEnd)
			{
				// Add throws on a duplicate key, so calling CalculateMatrix a second time on the
				// same object fails here.
				_activityCacheIndexToMatrixIndex.Add(StartIndex, itemCount);
				_matrixIndexToActivity.Add(itemCount, StartText);
				itemCount++;
			}

			foreach (string activity in ActivityNames)
			{
				if (activity == null)
				{
					throw new ArgumentNullException("activity.Name == null");
				}

				// Maps the string cache index used by events to the matrix index. For example,
				// activities A,B with start and end give start→0, A→1, B→2, end→3.
				_activityCacheIndexToMatrixIndex.Add(log.StringCache.FindIndex(activity), itemCount);
				_matrixIndexToActivity.Add(itemCount, activity);

				itemCount++;
			}

			if (withStartAndEnd)
			{
				_activityCacheIndexToMatrixIndex.Add(EndIndex, itemCount);
				_matrixIndexToActivity.Add(itemCount, EndText);
				itemCount++;
			}

			if (withStartAndEnd)
			{
				_followMatrix = new SuperFollowPair[itemCount, itemCount];

				for (int row = 0; row < itemCount; row++)
				{
					for (int column = 0; column < itemCount; column++)
					{
						// The matrix is indexed [from, to]: cell [column,row] holds column's
						// activity followed by row's activity.
						_followMatrix[column, row] = new SuperFollowPair(MatrixIndexToActivity(column), MatrixIndexToActivity(row));
					}
				}
			}
			else
			{
				// Without start and end, the matrix size equals the number of activities.
				_followMatrix = new SuperFollowPair[ActivityNames.Length, ActivityNames.Length];

				for (int row = 0; row < ActivityNames.Length; row++)
				{
					for (int column = 0; column < ActivityNames.Length; column++)
					{
						_followMatrix[column, row] = new SuperFollowPair(MatrixIndexToActivity(column), MatrixIndexToActivity(row));
					}
				}
			}

			Log.Debug(speedLogger.GetLogText("Create SuperFollowPair's"));

			int lastProgressSet = 0;
			int currentCase = 0;
			int followPairCount = 0;

			foreach (SuperCaseRow row in caseView.Rows)
			{
				SuperEventRow[] eventRow = row.Events;

				// Assumes every case has at least one event; an empty case throws here.
				SuperEventRow previousEvent = eventRow[0];

				int previousIndex = previousEvent.ActivityCacheIndex;

				// Start and end nodes are recorded even when withStartAndEnd is false.
				if ( !_startNodes.Contains( previousEvent.Activity ) )
					_startNodes.Add( previousEvent.Activity );

				var lastRow = eventRow[ eventRow.Length - 1 ];

				if ( !_endNodes.Contains( lastRow.Activity ) )					
					_endNodes.Add( lastRow.Activity );

				if ( withStartAndEnd )
				{
					// Start and end edges always carry zero duration and have a null event on the
					// virtual side.
					AddTimeSpanToFollowPair( StartIndex, previousIndex, TimeSpan.Zero, null, previousEvent );
				}

				for ( int eventCount = 1; eventCount < eventRow.Length; eventCount++ )
				{
					SuperEventRow eventCell = eventRow[eventCount];

					int activityIndex = eventCell.ActivityCacheIndex;

					// With no attribute set, the event timestamps are used, and durations are
					// measured on the log's working calendar.
					if ( TimespanEventAttribute == null )
					{
						TimeSpan diff = WorkingCalendarCalculator.CalculateDuration( previousEvent.TimeRaw, eventCell.TimeRaw, log );
						AddTimeSpanToFollowPair( previousIndex, activityIndex, diff, previousEvent, eventCell );
					}
					else
					{
						DateTime? time1 = previousEvent.GetValue( TimespanEventAttribute ) as DateTime?;
						DateTime? time2 = eventCell.GetValue( TimespanEventAttribute ) as DateTime?;

						// If either event lacks a DateTime in the attribute, the transition is
						// skipped, but it is still counted in followPairCount.
						if ( ( time1 != null ) && ( time2 != null ) )
						{
							TimeSpan diff = WorkingCalendarCalculator.CalculateDuration( time1.Value, time2.Value, log );

							AddTimeSpanToFollowPair( previousIndex, activityIndex, diff, previousEvent, eventCell );
						}
					}

					followPairCount++;

					// The chain moves on even when a pair was skipped, so the next transition is
					// measured from this event.
					previousEvent = eventCell;
					previousIndex = activityIndex;
				}

				if ( withStartAndEnd )
				{
					AddTimeSpanToFollowPair( previousIndex, EndIndex, TimeSpan.Zero, previousEvent, null );
				}

				currentCase++;
				
				// Percentage rounded to the nearest whole number; for example, 1 of 3 cases gives
				// (int)(0.5 + 33.33) = 33. The event is only raised when the value changes.
				int currentProgress = (int)(0.5 + 100 * ((double)currentCase / caseView.Rows.Count));

				if (currentProgress != lastProgressSet)
				{ 
					_progressEvent?.Invoke(currentProgress);
				}

				lastProgressSet = currentProgress;
			}

			Log.Debug(speedLogger.GetLogText($"Done - Cases: {this._caseView?.Rows.Count}, Events: {followPairCount}"));
			// Set last, so the flag reads false while the calculation is still running.
			WithStartAndEnd = withStartAndEnd;
		}

		private void AddTimeSpanToFollowPair( int index1, int index2, TimeSpan diff, SuperEventRow eventRow1, SuperEventRow eventRow2 )
		{
			if (_followMatrix == null)
			{
				throw new ArgumentNullException("_followMatrix == null");
			}

			// Throws KeyNotFoundException for an activity index that is not in the matrix.
			int activityRow1 = this._activityCacheIndexToMatrixIndex[index1];
			int activityRow2 = this._activityCacheIndexToMatrixIndex[index2];

			SuperFollowPair followPair = _followMatrix[activityRow1, activityRow2];

			if ( followPair != null )
			{
				followPair.AddEventPair( diff, eventRow1, eventRow2 );
			}
		}

		/// <summary>
		/// Convert an activity index (SuperLog string cache index) to a matrix index 
		/// </summary>
		/// <param name="activityIndex"></param>
		public int ActivityIndexToMatrixIndex(int activityIndex)
        {
			return GetActivityCacheIndexToMatrixIndex()[activityIndex];
		}

		/// <summary>
		/// Convert a matrix index to an activity name
		/// </summary>
		/// <param name="matrixIndex"></param>
		public string MatrixIndexToActivity( int matrixIndex )
		{
			return GetMatrixIndexToActivity()[matrixIndex];
		}

		/// <summary>
		/// Get a specific follow Pair
		/// </summary>
		/// <param name="matrixIndex1"></param>
		/// <param name="matrixIndex2"></param>
		/// <returns></returns>
		public SuperFollowPair GetFollowPair( int matrixIndex1, int matrixIndex2 )
		{
			// Sparse matrix: delegate to sparse implementation
			if (_sparseMatrix != null)
				return _sparseMatrix.GetFollowPair(matrixIndex1, matrixIndex2);

			// Dense matrix: return from pre-calculated array
			if (_followMatrix == null)
			{
				throw new ArgumentNullException("_followMatrix == null");
			}

			return _followMatrix[matrixIndex1, matrixIndex2];
		}

		/// <summary>
		/// Get a specific follow Pair
		/// </summary>
		/// <param name="activityIndex1"></param>
		/// <param name="activityIndex2"></param>
		/// <returns></returns>
		public SuperFollowPair GetFollowPairFromCacheIndexes(int activityIndex1, int activityIndex2)
		{
			// Sparse matrix: delegate to sparse implementation
			if (_sparseMatrix != null)
				return _sparseMatrix.GetFollowPairFromCacheIndexes(activityIndex1, activityIndex2);

			// Dense matrix: return from pre-calculated array
			if (_followMatrix == null)
			{
				throw new ArgumentNullException("_followMatrix == null");
			}

			if (CaseView == null)
			{
				throw new ArgumentNullException("CaseView == null");
			}

			int matrixIndex1 = this.ActivityIndexToMatrixIndex(activityIndex1);
			int matrixIndex2 = this.ActivityIndexToMatrixIndex(activityIndex2);

			return _followMatrix[matrixIndex1, matrixIndex2];
		}

		/// <summary>
		/// Return a specific follow pair from the start node
		/// </summary>
		/// <param name="activityName2"></param>
		/// <returns></returns>
		public SuperFollowPair GetStartFollowPair( string activityName2)
		{
			// Sparse matrix: delegate to sparse implementation
			if (_sparseMatrix != null)
				return _sparseMatrix.GetStartFollowPair(activityName2);

			// Dense matrix: return from pre-calculated array
			if (_followMatrix == null)
			{
				throw new ArgumentNullException("_followMatrix == null");
			}

			if (activityName2 == null)
				return null;

			if (CaseView == null)
			{
				throw new ArgumentNullException("CaseView == null");
			}

			int activityIndex2 = CaseView.Log.StringCache.FindIndex(activityName2);

			// Throws KeyNotFoundException when the matrix was built without start and end.
			int matrixIndex1 = this.ActivityIndexToMatrixIndex(StartIndex);
			int matrixIndex2 = this.ActivityIndexToMatrixIndex(activityIndex2);

			return _followMatrix[matrixIndex1, matrixIndex2];
		}

		/// <summary>
		/// Return a specific follow pair to the end node
		/// </summary>
		/// <param name="activityName1"></param>
		/// <returns></returns>
		public SuperFollowPair GetEndFollowPair(string activityName1)
		{
			// Sparse matrix: delegate to sparse implementation
			if (_sparseMatrix != null)
				return _sparseMatrix.GetEndFollowPair(activityName1);

			// Dense matrix: return from pre-calculated array
			if (_followMatrix == null)
			{
				throw new ArgumentNullException("_followMatrix == null");
			}

			if (activityName1 == null)
				return null;

			if (CaseView == null)
			{
				throw new ArgumentNullException("CaseView == null");
			}

			int activityIndex1 = CaseView.Log.StringCache.FindIndex( activityName1);

			int matrixIndex1 = this.ActivityIndexToMatrixIndex(activityIndex1);
			int matrixIndex2 = this.ActivityIndexToMatrixIndex(EndIndex);

			return _followMatrix[matrixIndex1, matrixIndex2];
		}

		/// <summary>
		/// Get a specific follow Pair
		/// </summary>
		/// <param name="activityName1"></param>
		/// <param name="activityName2"></param>
		/// <returns></returns>
		public SuperFollowPair GetFollowPair(string activityName1, string activityName2)
		{
			// Sparse matrix: delegate to sparse implementation
			if (_sparseMatrix != null)
				return _sparseMatrix.GetFollowPair(activityName1, activityName2);

			// Dense matrix: return from pre-calculated array
			if (_followMatrix == null)
			{
				throw new ArgumentNullException("_followMatrix == null");
			}

			if (activityName1 == null || activityName2 == null)
				return null;

			if (CaseView == null)
			{
				throw new ArgumentNullException("CaseView == null");
			}

			int activityIndex1 = CaseView.Log.StringCache.FindIndex(activityName1);
			int activityIndex2 = CaseView.Log.StringCache.FindIndex(activityName2);

			int matrixIndex1 = this.ActivityIndexToMatrixIndex(activityIndex1);
			int matrixIndex2 = this.ActivityIndexToMatrixIndex(activityIndex2);

			return _followMatrix[matrixIndex1, matrixIndex2];
		}

		/// <summary>
		/// A list of activities that are start nodes in this follow pairs matrix
		/// </summary>
		public string[] StartNodes
        {
            get
            {
				// Sparse matrix: return from sparse implementation
				if (_sparseMatrix != null)
					return _sparseMatrix.StartNodes;

				// Dense matrix: return from HashSet
				return _startNodes.ToArray();
            }
        }

		private CalculateFollowsProgressChangedEventHandler _progressEvent;
		public event CalculateFollowsProgressChangedEventHandler ProgressEvent
        {
			add
			{
				if (_sparseMatrix != null)
					_sparseMatrix.ProgressEvent += value;
				else
					this._progressEvent += value;
            }
			remove
			{
				if (_sparseMatrix != null)
					_sparseMatrix.ProgressEvent -= value;
				else
					this._progressEvent -= value;
			}
        }

		/// <summary>
		/// A list of activities that are end nodes in this follow pair matrix
		/// </summary>
        public string[] EndNodes
        {
			get
			{
				// Sparse matrix: return from sparse implementation
				if (_sparseMatrix != null)
					return _sparseMatrix.EndNodes;

				// Dense matrix: return from HashSet
				return this._endNodes.ToArray();
			}
        }
		
		/// <summary>
		/// Return all the follow pairs in the matrix
		/// </summary>
		/// <returns></returns>

		public SuperFollowPair[] GetFollowPairs( bool allowSelfLoops = true, int minCount = 1 )
		{
			// Sparse matrix: get all follow pairs from the matrix
			if (_sparseMatrix != null)
				return _sparseMatrix.GetFollowPairs(allowSelfLoops, minCount);

			// Dense matrix: return from pre-calculated array
			if (_followMatrix == null)
			{
				throw new ArgumentNullException("_followMatrix == null");
			}

			List<SuperFollowPair> followPairs = new List<SuperFollowPair>();

			for ( int row = 0; row < _followMatrix.GetLength( 0 ); row++ )
			{
				for ( int column = 0; column < _followMatrix.GetLength( 1 ); column++ )
				{
					// The condition amounts to column != row || allowSelfLoops. Cells are read as
					// [column,row]; minCount filters out empty edges, which is 1 by default.
					if ( (( column == row ) && allowSelfLoops ) || ( column != row ) )
					{
						SuperFollowPair followPair = _followMatrix[column, row];

						if ( followPair != null )
						{
							if ( followPair.EdgeCount >= minCount )
								followPairs.Add( followPair );
						}
					}
				}
			}
			if ( followPairs == null )
				return null;

			return followPairs.ToArray();
		}

		/// <summary>
		/// Copy a different matrix object here
		/// </summary>
		/// <param name="matrix"></param>
		public void CopyFrom( SuperFollowsMatrix matrix )
        {
			// If both are sparse, delegate to sparse matrix copy
			if (_sparseMatrix != null && matrix._sparseMatrix != null)
			{
				_sparseMatrix.CopyFrom(matrix._sparseMatrix);
				return;
			}

			// Either one is dense - copy dense matrix data
			CaseView = matrix.CaseView;
			WithStartAndEnd = matrix.WithStartAndEnd;
			// Copies the name array; the map dictionaries below are copied too, but the follow
			// pairs themselves are shared with the source.
			ActivityNames = matrix.ActivityNames.Select(p => p).ToArray();
			TimespanEventAttribute = matrix.TimespanEventAttribute;
			_activityCacheIndexToMatrixIndex = new Dictionary<int, int>(matrix.GetActivityCacheIndexToMatrixIndex());
			_matrixIndexToActivity = new Dictionary<int, string>(matrix.GetMatrixIndexToActivity());

			var sourceMatrix = matrix.GetFollowMatrix();
			if (sourceMatrix != null)
			{
				this._followMatrix = new SuperFollowPair[sourceMatrix.GetLength(0), sourceMatrix.GetLength(1)];
				// Copies only the references, so both matrices share the same SuperFollowPair
				// objects. Start and end node sets are not copied here.
				Array.Copy(sourceMatrix, _followMatrix, sourceMatrix.Length);
			}
		}

 		/// <summary>
		/// Copy and create a new matrix from an exising matrix, The new matrix will not have a start or end node indexes
		/// </summary>
		/// <param name="matrix"></param>

		public void CopyAndRemoveStartAndEnd( SuperFollowsMatrix matrix )
        {
			// If both are sparse, delegate to sparse matrix copy and remove
			if (_sparseMatrix != null && matrix._sparseMatrix != null)
			{
				_sparseMatrix.CopyAndRemoveStartAndEnd(matrix._sparseMatrix);
				// Copy results back to this object
				CaseView = _sparseMatrix.CaseView;
				WithStartAndEnd = _sparseMatrix.WithStartAndEnd;
				ActivityNames = _sparseMatrix.ActivityNames;
				return;
			}

			// Either one is dense - perform dense matrix copy
			CaseView = matrix.CaseView;

			if ( CaseView == null )
			{
				throw new ArgumentNullException("CaseView == null");
			}

			_activityCacheIndexToMatrixIndex = new Dictionary<int, int>();
			_matrixIndexToActivity = new Dictionary<int, string>();

			SuperLog log = CaseView.Log;

			// The result never has start or end rows, whatever the source had.
			WithStartAndEnd = false;

			ActivityNames = matrix.ActivityNames.Select(p => p).ToArray();

			TimespanEventAttribute = matrix.TimespanEventAttribute;

			// Adds to the existing sets, so calling this more than once merges nodes rather than
			// replacing them.
			foreach ( string activityStart in matrix.StartNodes )
			{
				_startNodes.Add( activityStart );
			}

			foreach ( string activityEnd in matrix.EndNodes )
			{
				_endNodes.Add( activityEnd );
			}

			int itemCount = 0;

			foreach ( string activity in ActivityNames )
			{
				if ( activity == null )
					throw new ArgumentNullException( "activity.Name is null" );

				try
				{
					int cacheIndex = log.StringCache.FindIndex( activity );
					this._activityCacheIndexToMatrixIndex.Add( cacheIndex, itemCount );
				}
				catch ( Exception e )
				{
					throw new ValdetorEngineException( $"_activityCacheIndexToMatrixIndex - Error adding activityName: {activity} with itemCount: {itemCount}.{e}" );
				}

				try
				{
					this._matrixIndexToActivity.Add( itemCount, activity );
				}
				catch ( Exception e )
				{
					throw new ValdetorEngineException( $"_matrixIndexToActivity - Error adding activityName: {activity} with itemCount: {itemCount}.{e}" );
				}
				itemCount++;
			}

			// Rebuilt at activity size only; the start and end cells of the source are dropped.
			this._followMatrix = new SuperFollowPair[ActivityNames.Length, ActivityNames.Length];

			if ( this._followMatrix == null )
			{
				throw new ValdetorEngineException( $"Couldn't create: SuperFollowPair[{ActivityNames.Length}, {ActivityNames.Length}]" );
			}

			for ( int columnIndex = 0; columnIndex < ActivityNames.Length; columnIndex++ )
			{
				for ( int rowIndex = 0; rowIndex < ActivityNames.Length; rowIndex++ )
				{
					string activity1 = ActivityNames[rowIndex];
					string activity2 = ActivityNames[columnIndex];
					// Looked up by name, so the source's own start/end offset does not matter. The
					// pair objects are shared with the source.
					SuperFollowPair followPair = matrix.GetFollowPair( activity1, activity2 );

					if ( followPair != null )
						this._followMatrix[rowIndex, columnIndex] = followPair;
				}
			}
		}

		/// <summary>
		/// Convert this complex object to a string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Delegate to sparse matrix if it's set
			if (_sparseMatrix != null)
				return _sparseMatrix.ToString();

			if ( _followMatrix == null)
			{
				throw new ArgumentNullException( "_followMatrix" );
			}

			StringBuilder text = new StringBuilder();
			// Blank corner cell so the column headers line up with the row labels.
			text.Append("".PadRight(20));

			// Uses the name maps, so start and end appear under their text names when present.
			for (int column = 0; column < _followMatrix.GetLength(0); column++)
			{
				string columnText = MatrixIndexToActivity(column);
				text.Append($",{columnText.PadRight(20)}");
			}
			text.AppendLine();

			for ( int row = 0; row  < _followMatrix.GetLength( 0 ); row++ )
			{
				string rowText = MatrixIndexToActivity(row);
				text.Append(rowText.PadRight(20));

				for ( int column = 0; column < _followMatrix.GetLength( 1 ); column++ )
				{
					SuperFollowPair followPair = _followMatrix[row, column];
					if ( followPair != null )
					{
						text.Append($", [{followPair.EdgeCount}]{followPair.GetDurationValue( StatisticsCalculationType.Mean )}".PadRight( 20 ) );
					}
				}
				text.AppendLine();
			}
			return text.ToString();
		}		

		/// <summary>
		/// Convert this object to a DFG ( Directly Follows Graph) worx with the DFG conversion task
		/// </summary>
		/// <returns></returns>

		public SuperDfg GetDfg( bool allowSelfLoops )
		{
			// Delegate to sparse matrix if it's set
			if (_sparseMatrix != null)
				return _sparseMatrix.GetDfg(allowSelfLoops);

			// Original dense matrix implementation
			if ( CaseView == null )
				throw new ArgumentNullException( "CaseView" );

			// minCount stays at its default of 1, so only edges seen at least once become DFG
			// edges.
			SuperFollowPair[] edgeList = GetFollowPairs( allowSelfLoops );

			if ( edgeList == null )
				throw new ArgumentNullException( "followPairs" );

			if ( CaseView.Log.EventTable.ActivityColumnName == null )
				throw new ArgumentNullException( "CaseView.Log.EventTable.ActivityColumnName" );

			// Node counts are activity frequencies in the case view; the virtual start and end
			// nodes get no node entry.
			SuperAttributeCountList activityFrequencies = CaseView.GetFrequencies( CaseView.Log.EventTable.ActivityColumnName );

			List<SuperNode> nodeList = new List<SuperNode>();

			foreach ( SuperAttributeCount value in activityFrequencies.List )
			{
				SuperNode node = new SuperNode
				{
					Name = value.Value as string,
					Count = value.Count
				};
				nodeList.Add( node );
			}

			List<SuperEdge> dfgEdgeList = new List<SuperEdge>();

			foreach ( SuperFollowPair edge in edgeList )
			{
				SuperEdge dfgEdge = new SuperEdge( edge.Activity1, edge.Activity2, edge.EdgeCount, edge.EventPairList.ToArray() );
				dfgEdgeList.Add( dfgEdge );
			}

			SuperDfg dfg = new SuperDfg( nodeList.ToArray(), dfgEdgeList.ToArray() );

			return dfg;
		}

		/// <summary>
		/// Environment variable check for which matrix implementation to use
		/// Set VALDETOR_USE_SPARSE_MATRIX=false to use the original dense matrix implementation
		/// </summary>
		private static readonly bool UseSparseImplementation = Environment.GetEnvironmentVariable("VALDETOR_USE_SPARSE_MATRIX") != "false";
	}
}
