using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.Dfg;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using valdetor.Types;

namespace valdetor.Engine.Model.Follows
{
	/// <summary>
	/// SPARSE matrix implementation for follows analysis.
	/// Only stores actual edges (follow pairs), not potential edges (N²).
	/// Provides significant memory reduction for large event logs with DFG discovery.
	/// </summary>
	public class SuperFollowsMatrixSparse
    {
        /// <summary>
        /// StartIndex and EndIndex are negative so they cannot collide with string-cache indexes,
        /// which serve as keys in the same mapping dictionary.
        /// </summary>
        public const int StartIndex = -2;
        public const int EndIndex = -1;
        public const string StartText = "~start~";
        public const string EndText = "~end~";

        // SPARSE STORAGE - only actual edges, not potential N² grid
        private readonly Dictionary<(int, int), SuperFollowPair> _sparseMatrix = new Dictionary<(int, int), SuperFollowPair>();

        // Dictionary to explicitly map from ActivityCacheIndex to MatrixIndex
        private readonly Dictionary<int, int> _activityCacheIndexToMatrixIndex = new Dictionary<int, int>();
        /// <summary>
        /// Matrix indexes are dense and run from 0 to N-1, so they can address a dense N×N array
        /// directly. With start and end markers, start takes index 0 and end takes the last index.
        /// </summary>
        private readonly Dictionary<int, string> _matrixIndexToActivity = new Dictionary<int, string>();

        // Efficiently track start and end nodes
        private readonly HashSet<string> _startNodes = new HashSet<string>();
        private readonly HashSet<string> _endNodes = new HashSet<string>();

        public event CalculateFollowsProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Calculates the follow matrix for the given SuperCaseView
        /// </summary>
        public void CalculateMatrix(SuperCaseView caseView, bool withStartAndEnd = false)
        {
            // Every structure is cleared first, so calling this again on the same instance fully
            // rebuilds the matrix. Nothing carries over from an earlier case view.
            var speedlog = new SpeedLogger("SuperFollowsMatrixSparse.CalculateMatrix");
            Log.Debug(speedlog.GetLogText("Start"));

            CaseView = caseView;
            WithStartAndEnd = withStartAndEnd;

            // Clear data structures
            _sparseMatrix.Clear();
            _activityCacheIndexToMatrixIndex.Clear();
            _matrixIndexToActivity.Clear();
            _startNodes.Clear();
            _endNodes.Clear();

            var allActivities = caseView.GetAllActivities(false);
            // Activities are sorted by name, so matrix indexes are stable for a given activity
            // set. For example, {C, A, B} gives A=0, B=1, C=2, or A=1, B=2, C=3 when start and end
            // markers are used.
            ActivityNames = allActivities.OrderBy(p => p).ToArray();

            var log = caseView.Log;

            // Create bidirectional mapping between activity IDs and matrix indices
            var matrixIndex = 0;

            // Add start activity to the mapping if requested
            if (withStartAndEnd)
            {
                _activityCacheIndexToMatrixIndex.Add(StartIndex, matrixIndex);
                _matrixIndexToActivity.Add(matrixIndex, StartText);
                matrixIndex++;
            }

            foreach (var activityName in ActivityNames)
            {
                // Every event's ActivityCacheIndex has to appear in this mapping, or
                // AddTimeSpanToFollowPair throws KeyNotFoundException. If two names resolved to
                // the same cache index, Add would throw on the duplicate key.
                var activityCacheIndex = log.StringCache.FindIndex(activityName);

                // Add this mapping
                _activityCacheIndexToMatrixIndex.Add(activityCacheIndex, matrixIndex);
                _matrixIndexToActivity.Add(matrixIndex, activityName);
                matrixIndex++;
            }

            // Add end activity to the mapping if requested
            if (withStartAndEnd)
            {
                _activityCacheIndexToMatrixIndex.Add(EndIndex, matrixIndex);
                _matrixIndexToActivity.Add(matrixIndex, EndText);
                matrixIndex++;
            }

            Log.Debug(speedlog.GetLogText("Dictionary setup done"));

            var total = caseView.Rows.Count;
            var countProcessed = 0;
            var oldLevel = 0;

            foreach (var caseRow in caseView.Rows)
            {
                var events = caseRow.Events;

                // Empty cases add no edges and are skipped before the progress count, so progress
                // never reaches the case's share. The level only reaches 100 when no case is
                // empty.
                if (events.Length == 0)
                    continue;

                var startFollowed = events[0];
                var startFollowedIndex = startFollowed.ActivityCacheIndex;

                // The start and end node sets are filled for every non-empty case, even without
                // start and end markers. A one-event case adds its activity to both sets.
                if (!_startNodes.Contains(startFollowed.Activity))
                    _startNodes.Add(startFollowed.Activity);

                var endEvent = events[events.Length - 1];

                if (!_endNodes.Contains(endEvent.Activity))
                    _endNodes.Add(endEvent.Activity);

                if (withStartAndEnd)
                    AddTimeSpanToFollowPair(StartIndex, startFollowedIndex, TimeSpan.Zero, null, startFollowed);

                for (int i = 1; i < events.Length; i++)
                {
                    var eventInner = events[i];
                    var eventActivityCacheIndex = eventInner.ActivityCacheIndex;

                    // The duration is working-calendar time between consecutive events, not raw
                    // elapsed time. With TimespanEventAttribute set, its DateTime values are used
                    // instead, and a pair where either event lacks one is skipped.
                    var time1 = TimespanEventAttribute == null ? startFollowed.TimeRaw : startFollowed.GetValue(TimespanEventAttribute) as DateTime?;
                    var time2 = TimespanEventAttribute == null ? eventInner.TimeRaw : eventInner.GetValue(TimespanEventAttribute) as DateTime?;

                    if (time1 != null && time2 != null)
                        AddTimeSpanToFollowPair(startFollowedIndex, eventActivityCacheIndex, WorkingCalendarCalculator.CalculateExactDuration(time1.Value, time2.Value, log), startFollowed, eventInner);

                    startFollowed = eventInner;
                    startFollowedIndex = eventActivityCacheIndex;
                }

                if (withStartAndEnd)
                    AddTimeSpanToFollowPair(startFollowedIndex, EndIndex, TimeSpan.Zero, startFollowed, null);

                countProcessed++;

                // With 400 cases, the level moves up one percent every 4 cases, and the event
                // fires only when the integer percentage changes. The total is never zero here
                // because the loop only runs when Rows has at least one row.
                var level = (countProcessed * 100) / total;

                if (level != oldLevel)
                {
                    oldLevel = level;
                    ProgressEvent?.Invoke(level);
                }
            }

            Log.Debug(speedlog.GetLogText($"Matrix calculated - {_sparseMatrix.Count} edges stored (sparse)"));
        }

        /// <summary>
        /// Adds time span and event pair to the sparse matrix cell
        /// Convert external cache indexes to matrix indexes and store in sparse dictionary
        /// NOTE: Null event2 indicates case end - we still need to track durations for end edges
        /// </summary>
        void AddTimeSpanToFollowPair(int index1, int index2, TimeSpan diff, SuperEventRow event1, SuperEventRow event2)
        {
            // Convert external cache indexes to internal matrix indexes
            var matrix_index1 = _activityCacheIndexToMatrixIndex[index1];
            // The start and end keys exist only when the matrix was built with markers. Passing
            // StartIndex or EndIndex otherwise throws.
            var matrix_index2 = _activityCacheIndexToMatrixIndex[index2];

            // Create sparse matrix key
            var key = (matrix_index1, matrix_index2);

            // Get or create SuperFollowPair for this edge
            if (!_sparseMatrix.TryGetValue(key, out var followPair))
            {
                var activity1 = MatrixIndexToActivity(matrix_index1);
                var activity2 = MatrixIndexToActivity(matrix_index2);
                followPair = new SuperFollowPair(activity1, activity2);
                _sparseMatrix[key] = followPair;
            }

            // Add timing and event data to the edge
            followPair.TimespanList.Add(diff);
            // TimespanList and EventPairList are appended in step, so entry i of each describes
            // the same transition.
            followPair.EventPairList.Add(new SuperEventPair(event1, event2));
        }

        /// <summary>
        /// Converts matrix index back to activity name
        /// </summary>
        public String MatrixIndexToActivity(int matrixIndex)
        {
            return _matrixIndexToActivity[matrixIndex];
        }

        /// <summary>
        /// Converts activity cache index to matrix index
        /// </summary>
        public int ActivityIndexToMatrixIndex(int activityIndex)
        {
            return _activityCacheIndexToMatrixIndex[activityIndex];
        }

        /// <summary>
        /// Retrieves the follow pair from the sparse matrix by matrix indexes
        /// Returns null if edge doesn't exist (irregular edge)
        /// </summary>
        public SuperFollowPair GetFollowPair(int matrixIndex1, int matrixIndex2)
        {
            var key = (matrixIndex1, matrixIndex2);
            return _sparseMatrix.TryGetValue(key, out var followPair) ? followPair : null;
        }

        /// <summary>
        /// Gets the names of all activities that have at least one start arc.
        /// </summary>
        public String[] StartNodes => _startNodes.ToArray();

        /// <summary>
        /// Gets the names of all the activities that have at least one end arc.
        /// </summary>
        public String[] EndNodes => _endNodes.ToArray();

        /// <summary>
        /// Retrieve all follow-pairs from the sparse matrix
        /// Return ONLY actual edges (not squared version with nulls)
        /// </summary>
        public SuperFollowPair[] GetFollowPairs(bool allowSelfLoops = true, int minCount = 1)
        {
            var list = new List<SuperFollowPair>();

            foreach (var kvp in _sparseMatrix)
            {
                var (row, col) = kvp.Key;
                var followPair = kvp.Value;

                // Skip based on criteria
                var isSelfLoop = row == col;
                if ((isSelfLoop && !allowSelfLoops) || followPair.EdgeCount < minCount) continue;

                list.Add(followPair);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Retrieve follow-pair for the provided activity name, where it's the start of the pair. Returns null if pair does not exist
        /// </summary>
        public SuperFollowPair GetStartFollowPair(string activityName)
        {
            if (!WithStartAndEnd || activityName == null) return null;

            // This is a linear scan of the mapping by name. If an activity were itself named
            // "~start~" or "~end~", these lookups could pick the wrong index.
            var startIndex = _matrixIndexToActivity.First(kvp => kvp.Value == StartText).Key;
            // Look up the matrix index for this activity name
            var targetEntry = _matrixIndexToActivity.FirstOrDefault(kvp => kvp.Value == activityName);
            // FirstOrDefault on a KeyValuePair returns default(key, null) when nothing matches, so
            // a null Value means the name was not found.
            if (targetEntry.Value == null)
                return null;
            var targetIndex = targetEntry.Key;

            return GetFollowPair(startIndex, targetIndex);
        }

        /// <summary>
        /// Retrieve follow-pair for the provided activity name, where it's the end of the pair. Return null if pair does not exist
        /// </summary>
        public SuperFollowPair GetEndFollowPair(string activityName)
        {
            if (!WithStartAndEnd || activityName == null) return null;

            // Look up the matrix index for this activity name
            var sourceEntry = _matrixIndexToActivity.FirstOrDefault(kvp => kvp.Value == activityName);
            if (sourceEntry.Value == null)
                return null;
            var sourceIndex = sourceEntry.Key;
            var endIndex = _matrixIndexToActivity.First(kvp => kvp.Value == EndText).Key;

            return GetFollowPair(sourceIndex, endIndex);
        }

        /// <summary>
        /// Makes a deep copy of the provided follow matrix into this matrix
        /// WARNING - this will overwrite any data that already exists in this matrix
        /// </summary>
        public void CopyFrom(SuperFollowsMatrixSparse otherMatrix)
        {
            // Copy sparse matrix data
            _sparseMatrix.Clear();
            foreach (var kvp in otherMatrix._sparseMatrix)
            {
                // The follow pairs are shared with the source matrix, not cloned. Changing a
                // pair's lists in one matrix changes them in the other.
                _sparseMatrix[kvp.Key] = kvp.Value; // Direct reference copying
            }

            // Copy lookup dictionaries
            _activityCacheIndexToMatrixIndex.Clear();
            foreach (var kvp in otherMatrix._activityCacheIndexToMatrixIndex)
            {
                _activityCacheIndexToMatrixIndex[kvp.Key] = kvp.Value;
            }

            _matrixIndexToActivity.Clear();
            foreach (var kvp in otherMatrix._matrixIndexToActivity)
            {
                _matrixIndexToActivity[kvp.Key] = kvp.Value;
            }

            // Copy start/end nodes
            _startNodes.Clear();
            foreach (var node in otherMatrix._startNodes)
            {
                _startNodes.Add(node);
            }

            _endNodes.Clear();
            foreach (var node in otherMatrix._endNodes)
            {
                _endNodes.Add(node);
            }

            // Copy metadata
            ActivityNames = otherMatrix.ActivityNames.ToArray();
            WithStartAndEnd = otherMatrix.WithStartAndEnd;
            CaseView = otherMatrix.CaseView;
            // CaseView is copied by reference, so both matrices point at the same view.
            TimespanEventAttribute = otherMatrix.TimespanEventAttribute;
        }

        /// <summary>
        /// Calculates and returns the matrix in a form of a two-dimensional array
        /// Sparse matrix approach - only materialize dense array when needed (slow but memory-safe)
        /// </summary>
        public SuperFollowPair[,] GetFollowMatrix()
        {
            if (_matrixIndexToActivity.Count == 0)
                return null;

            var matrixSize = _matrixIndexToActivity.Count;
            // This allocates N² references. With 5,000 activities that is 25 million slots, so use
            // it only for small activity sets.
            var dense = new SuperFollowPair[matrixSize, matrixSize];

            // Populate dense array from sparse matrix
            foreach (var kvp in _sparseMatrix)
            {
                var (row, col) = kvp.Key;
                dense[row, col] = kvp.Value;
            }

            return dense;
        }

        /// <summary>
        /// Returns a string representation of the sparse matrix for debugging
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            var matrixSize = _matrixIndexToActivity.Count;

            sb.AppendLine($"Sparse Matrix ({_sparseMatrix.Count} edges, {matrixSize}x{matrixSize} potential):");

            foreach (var kvp in _sparseMatrix.OrderBy(k => k.Key.Item1).ThenBy(k => k.Key.Item2))
            {
                var (activity1Z, activity2Z) = kvp.Key;
                var pair = kvp.Value;
                sb.AppendLine($"  [{activity1Z},{activity2Z}] {pair.Activity1} -> {pair.Activity2}: {pair.EdgeCount} transitions");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Calculates approximate memory footprint of this sparse matrix
        /// </summary>
        public long GetMemoryFootprint()
        {
            // Each edge: approx 200 bytes
            return _sparseMatrix.Count * 200;
        }

        /// <summary>
        /// Gets count of actual edges (not potential N²)
        /// </summary>
        public int GetActualEdgeCount()
        {
            return _sparseMatrix.Count;
        }

        /// <summary>
        /// Gets sparsity ratio (actual edges / potential edges)
        /// </summary>
        public double GetSparsityRatio()
        {
            var matrixSize = _matrixIndexToActivity.Count;
            if (matrixSize == 0) return 0;
            // The product is an int and can overflow once the matrix size passes about 46,340.
            var potentialEdges = matrixSize * matrixSize;
            return (double)_sparseMatrix.Count / potentialEdges;
        }

		/// <summary>
		/// Gets follow pair from sparse matrix using cache indexes (internal optimization)
		/// Faster O(1) lookup without string conversion - keeps internal cache-index API
		/// </summary>
		public SuperFollowPair GetFollowPairFromCacheIndexes(int activityIndex1, int activityIndex2)
		{
			if (!_activityCacheIndexToMatrixIndex.TryGetValue(activityIndex1, out var matrixIndex1))
				return null;

			if (!_activityCacheIndexToMatrixIndex.TryGetValue(activityIndex2, out var matrixIndex2))
				return null;

			var key = (matrixIndex1, matrixIndex2);
			return _sparseMatrix.TryGetValue(key, out var followPair) ? followPair : null;
		}

		/// <summary>
		/// Gets follow pair from sparse matrix using activity names (primary public API)
		/// O(n) lookup but works with string names - better UX than cache indexes
		/// </summary>
		public SuperFollowPair GetFollowPair(string activityName1, string activityName2)
		{
			if (activityName1 == null || activityName2 == null)
				return null;

			var matrixIndex1 = _matrixIndexToActivity.FirstOrDefault(kvp => kvp.Value == activityName1);
			var matrixIndex2 = _matrixIndexToActivity.FirstOrDefault(kvp => kvp.Value == activityName2);

			// A null Value means a name is not in the mapping, and in that case null is returned.
			if (matrixIndex1.Value == null || matrixIndex2.Value == null)
				return null;

			var followPair = GetFollowPair(matrixIndex1.Key, matrixIndex2.Key);

			// If no existing pair, create empty follow pair for incremental updates
			if (followPair == null)
			{
				// Create a new empty follow pair that can be populated by incremental updates
				followPair = new SuperFollowPair(activityName1, activityName2);
			}

			return followPair;
		}

		/// <summary>
		/// Copy this follow matrix, and remove (filter out) the start and end activities
		/// </summary>
		/// <param name="matrix"></param>
		public void CopyAndRemoveStartAndEnd(SuperFollowsMatrixSparse matrix)
        {
			this.CaseView = matrix.CaseView;

			if (CaseView == null)
				throw new ArgumentNullException("CaseView == null");

			_sparseMatrix.Clear();
			_activityCacheIndexToMatrixIndex.Clear();
			_matrixIndexToActivity.Clear();
			_startNodes.Clear();
			_endNodes.Clear();

			var log = CaseView.Log;

			this.WithStartAndEnd = false;
			// The source's ActivityNames holds only real activities, never the marker texts.
			// Rebuilding indexes from it alone drops start and end, and real activities move to
			// indexes 0 to N-1.
			this.ActivityNames = matrix.ActivityNames.Select(p => p).ToArray();
			this.TimespanEventAttribute = matrix.TimespanEventAttribute;

			foreach (var activity in matrix.StartNodes)
			{
				_startNodes.Add(activity);
			}

			foreach (var activity in matrix.EndNodes)
			{
				_endNodes.Add(activity);
			}

			var count = 0;

			foreach (var name in ActivityNames)
			{
				if (name == null)
					throw new ArgumentNullException("activity.Name is null");

				var activityCacheIndex = log.StringCache.FindIndex(name);
				_activityCacheIndexToMatrixIndex.Add(activityCacheIndex, count);
				_matrixIndexToActivity.Add(count, name);
				count++;
			}

			// Copy edges from old matrix to new one, skipping START/END edges
			for (var row = 0; row < ActivityNames.Length; row++)
			{
				for (var col = 0; col < ActivityNames.Length; col++)
				{
					// The loop variables are swapped here, but (col, row) is still written with
					// activity1 as col. So the stored key (i, j) always means ActivityNames[i] ->
					// ActivityNames[j], which agrees with the new index mapping.
					var activity1Name = ActivityNames[col];
					var activity2Name = ActivityNames[row];
					var sourceFollowPair = matrix.GetFollowPair(activity1Name, activity2Name);

					// Edges with a zero count are skipped, and so are the empty placeholders that
					// GetFollowPair(string, string) makes up for missing pairs.
					if (sourceFollowPair != null && sourceFollowPair.EdgeCount > 0)
					{
						// Direct copy
						_sparseMatrix[(col, row)] = sourceFollowPair;
					}
				}
			}
		}

        /// <summary>
        /// Creates a DFG from this follows matrix
        /// </summary>
        /// <param name="allowSelfLoops">Include self-loops (A -> A) in the DFG</param>
        /// <returns>SuperDfg containing nodes and edges from the matrix</returns>
        public SuperDfg GetDfg(Boolean allowSelfLoops)
        {
            if (CaseView == null)
                throw new ArgumentNullException("CaseView");

            var nodeList = new List<SuperNode>();
            var edgeList = new List<SuperEdge>();

            // Create nodes from all activities in the CaseView
            var activityColumnName = CaseView.Log.EventTable.ActivityColumnName;
            if (activityColumnName != null)
            {
				// Nodes come from the case view's activity frequencies, not from the matrix. Start
				// and end markers never become nodes, but their edges can still appear when
				// WithStartAndEnd is true.
				var frequencies = CaseView.GetFrequencies(activityColumnName).List;

				foreach (SuperAttributeCount freq in frequencies)
				{
					var node = new SuperNode()
					{
						Name = freq.Value as string,
						Count = freq.Count
					};
					nodeList.Add(node);
				}
			}

			// Create edges from matrix edges, optionally filtering out self-loops
			foreach (var kvp in _sparseMatrix)
            {
                var (row, col) = kvp.Key;
                var followPair = kvp.Value;
                var isSelfLoop = row == col;
                if (!allowSelfLoops && isSelfLoop) continue;

                var edge = new SuperEdge(
                    followPair.Activity1,
                    followPair.Activity2,
                    followPair.EdgeCount,
                    followPair.EventPairList.ToArray()
                );
                edgeList.Add(edge);
            }

            return new SuperDfg(nodeList.ToArray(), edgeList.ToArray());
        }

        /// <summary>
        /// Gets the names of all the activities in this follow matrix
        /// </summary>
        public string[] ActivityNames { get; private set; } = Array.Empty<string>();

		public SuperFollowsMatrixSparse()
		{
		}

        /// <summary>
        /// Retrieves the internal ActivityCacheIndex to MatrixIndex mapping
        /// </summary>
        public Dictionary<int, int> GetActivityCacheIndexToMatrixIndex()
        {
            return _activityCacheIndexToMatrixIndex;
        }

        /// <summary>
        /// Retrieves the internal MatrixIndex to Activity name mapping
        /// </summary>
        public Dictionary<int, string> GetMatrixIndexToActivity()
        {
            return _matrixIndexToActivity;
        }

        /// <summary>
        /// SuperCaseView that is the base for this matrix calculation
        /// </summary>
        public SuperCaseView CaseView { get; set; } 

        /// <summary>
        /// Indicates if the start and end activities are included in this matrix
        /// </summary>
        public Boolean WithStartAndEnd { get; private set; }

        /// <summary>
        /// Event attribute used to calculate the timespan between activities
        /// </summary>
        public String TimespanEventAttribute { get; set; }
    }
}
