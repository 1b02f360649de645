/*
 * Wraps a list of case rows from one case table and derives, on demand, what rule evaluation and
 * analysis need: the flattened event array, activity names, attribute frequencies, variant groups,
 * case-duration statistics, directly-follows matrices, a DOT graph and deduplicated copies of the
 * view. Most results are computed on first use and kept in private fields. ClearCachedValues drops
 * all of them except the event array, and ClearAllEvents or SetAllEvents reset that array as well.
 * Nothing watches the Rows list, so code that changes it must clear the caches itself. Only the
 * two directly-follows matrices are built under a lock; the other caches have no guard.
 */
using valdetor.Engine.Model.Dfg;
using valdetor.Engine.Model.Follows;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace valdetor.Engine.Model.Super
{
    /// <summary>
    /// A view is a subset of cases over a shared case table. Filtering or diffing produces a new
    /// view rather than changing the table, so several views can exist over the same log at once.
    /// </summary>
    public sealed class SuperCaseView
    {
        /// <summary>
        /// Stored as the base SuperTable type and cast to SuperCaseTable on each read of CaseTable.
        /// </summary>
        private readonly SuperTable caseTable;

        /// <summary>
        /// Cache for GetAllEvents. ClearCachedValues leaves it alone; only ClearAllEvents and
        /// SetAllEvents change it.
        /// </summary>
        private SuperEventRow[] _allCaseViewEvents;
        /// <summary>
        /// Cache for GetAllActivities, filled by either the fast path or the fallback path.
        /// </summary>
        private string[] _activities;
	    public object ProcesssMapLayout { get; set; }
	    /// <summary>
	    /// Holds the matrix built with start and end included. It must exist before
	    /// _directFollowMatrix can be derived from it.
	    /// </summary>
	    private SuperFollowsMatrix _directFollowMatrixWithStartAndEnd;
        private SuperFollowsMatrix _directFollowMatrix;
        private TimeSpan? _caseDurationMean;
        private TimeSpan? _caseDurationStdev;
        /// <summary>
        /// The three duration statistics are nullable so that null can mean "not computed yet",
        /// which stays distinct from a real zero duration.
        /// </summary>
        private TimeSpan? _caseDurationMax;

        // Cached lookups to make SuperCaseView rule evaluations and counting much faster
        private Dictionary<string, SuperCaseRow> _caseRowLookup;
        /// <summary>
        /// Holds one entry per case, in the same order as Rows, so entry i belongs to Rows[i].
        /// </summary>
        private TimeSpan[] _caseDurationCache;

        // CaseRowLookup provides O(1) lookup of cases by case id
        // It is built lazily from the Rows collection and cached for subsequent calls
        public Dictionary<string, SuperCaseRow> CaseRowLookup
        {
            get
            {
                // Built on first access from whatever Rows holds at that moment. Rows added later
                // are missing from the lookup until ClearCachedValues resets it.
                if (_caseRowLookup == null)
                {
                    _caseRowLookup = new Dictionary<string, SuperCaseRow>();
                    foreach (var row in Rows)
                    {
                        // Dictionary.Add throws ArgumentException if two rows share a
                        // CaseIdString, so this lookup requires case ids to be unique within the
                        // view.
                        _caseRowLookup.Add(row.CaseIdString, row);
                    }
                }
                return _caseRowLookup;
            }
        }

        /// <summary>
        /// Guards only the lazy build of the two directly-follows matrices.
        /// </summary>
        private readonly object _lockDirectFollowMatrix = new object();

        public SuperCaseView (SuperTable caseTable)
        {
            this.caseTable = caseTable;
            // Starts with an empty list. GetAddedCases, GetRemovedCases and the deduplication
            // methods fill it afterwards through Rows.AddRange or Rows.Add.
            Rows = new List<SuperCaseRow>();
        }

        public SuperCaseView(SuperTable caseTable, IEnumerable<SuperCaseRow> rows)
        {
            this.caseTable = caseTable;
            // Copies the rows into a new list, so later changes to Rows do not affect the caller's
            // sequence, and the other way round.
            Rows = new List<SuperCaseRow>(rows);
        }

        public SuperCaseView(SuperTable caseTable, SuperCaseRow[] rows)
        {
            this.caseTable = caseTable;
            Rows = new List<SuperCaseRow>(rows);
        }

        public List<SuperCaseRow> Rows { get; private set; }

        public SuperCaseTable CaseTable
        {
            get
            {
                // A direct cast, so it throws InvalidCastException if the table given to the
                // constructor is not a SuperCaseTable.
                return (SuperCaseTable)caseTable;
            }
        }

        public SuperLog Log
        {
            get
            {
                return CaseTable.Log;
            }
        }

        /// <summary>
        /// Get all events in the Log Order
        /// </summary>
        public SuperEventRow[] GetAllEvents()
        {
            // Events are laid out case by case in Rows order, and each case's events keep their
            // own order. For example, cases [c1: e1,e2] and [c2: e3] give e1,e2,e3.
            if (_allCaseViewEvents == null)
            {
                // GetAllEvents returns the cached events in the log order.  If the cached events list is
                //  not created yet it will create the list and cache it.

                List<SuperEventRow> events = new List<SuperEventRow>(Log.EventTable.RowCount);
                // The capacity above is the whole log's event count, which is an upper bound for a
                // view that holds only some of the cases.
                foreach (var caseRow in Rows)
                {
                    var caseEvents = caseRow.GetEventArray();
                    // A case with no event array adds nothing rather than failing.
                    if (caseEvents != null)
                    {
                        events.AddRange(caseEvents);
                    }
                }

                // The same array instance is returned on every later call, so callers must not
                // modify it.
                _allCaseViewEvents = events.ToArray();
            }
            return _allCaseViewEvents;
        }

        /// <summary>
        /// Replace the cached all-events array directly (pre-ordered).
        /// The array is returned by GetAllEvents() without copying.
        /// </summary>
        public void SetAllEvents(SuperEventRow[] allEventsOrdered)
        {
            // The array is taken as given and is not checked against Rows. The caller must keep it
            // consistent with the cases in the view.
            _allCaseViewEvents = allEventsOrdered;
            // Everything derived from events, such as matrices, durations and activities, is
            // cleared so it is rebuilt from the new array.
            ClearCachedValues();
        }

        /// <summary>
        /// Clears the cached all-events array and the other cached values.
        /// </summary>
        public void ClearAllEvents()
        {
            _allCaseViewEvents = null;
            ClearCachedValues();
        }

        /// <summary>
        /// Resets every derived cache except _allCaseViewEvents. Each value is rebuilt lazily the
        /// next time it is requested.
        /// </summary>
        public void ClearCachedValues()
        {
            _directFollowMatrixWithStartAndEnd = null;
            _directFollowMatrix = null;
            ProcesssMapLayout = null;
            _caseDurationMean = null;
            _caseDurationStdev = null;
            _caseDurationMax = null;
            _caseDurationCache = null;
            _caseRowLookup = null;
            _activities = null;
        }

        /// <summary>
        /// Returns a new SuperCaseView that will contain all the cases in afterCaseView that are not contained in beforeCaseView
        /// </summary>
        public static SuperCaseView GetAddedCases(SuperCaseView beforeCaseView, SuperCaseView afterCaseView)
        {
            if (beforeCaseView == null)
            {
                throw new ArgumentNullException("beforeCaseView");
            }

            if (afterCaseView == null)
            {
                throw new ArgumentNullException("afterCaseView");
            }

            // Except yields each row of the after view that is not in the before view, judged by
            // SuperCaseRow equality, with duplicates removed and in the after view's order.
            var newCaseRows = afterCaseView.Rows.Except(beforeCaseView.Rows);
            var newCaseView = new SuperCaseView(afterCaseView.CaseTable);
            newCaseView.Rows.AddRange(newCaseRows);
            return newCaseView;
        }

        /// <summary>
        /// Returns a new SuperCaseView that will contain all the cases in beforeCaseView that are not contained in afterCaseView
        /// </summary>
        public static SuperCaseView GetRemovedCases(SuperCaseView beforeCaseView, SuperCaseView afterCaseView)
        {
            if (beforeCaseView == null)
            {
                throw new ArgumentNullException("beforeCaseView");
            }

            if (afterCaseView == null)
            {
                throw new ArgumentNullException("afterCaseView");
            }

            // The mirror of GetAddedCases. It yields rows found only in the before view, yet the
            // result is attached to the after view's case table.
            var removedCaseRows = beforeCaseView.Rows.Except(afterCaseView.Rows);
            var removedCaseView = new SuperCaseView(afterCaseView.CaseTable);
            removedCaseView.Rows.AddRange(removedCaseRows);
            return removedCaseView;
        }

        public int GetNullCount(string columnName)
        {
            // An unknown column counts as zero nulls rather than raising an error.
            if (!HasColumn(columnName))
            {
                return 0;
            }

            var column = Log.GetColumn(columnName);
            if (column == null)
            {
                return 0;
            }
            // A case-level column counts cases whose value is null. Any other column counts events
            // across the view's events. For example, 2 of 5 cases missing a case attribute gives
            // 2.
            if (column.Source == SourceEnum.Case)
            {
                return Rows.Where(c => c.GetValue(columnName) == null).Count();
            }

            return GetAllEvents().Where(e => e.GetValue(columnName) == null).Count();
        }

        public SuperActivityInfo[] GetAllActivityInfos()
        {
            // Activity names come from the cached list. Each one is paired with the log's stored
            // info when there is one, and with a fresh info otherwise.
            var activities = GetAllActivities(false);
            List<SuperActivityInfo> activityInfos = new List<SuperActivityInfo>();

            foreach (var activity in activities)
            {
                var activityInfo = Log.GetActivityInfo(activity);
                if (activityInfo != null)
                {
                    activityInfos.Add(activityInfo);
                    continue;
                }

                // build a new one
                var aInfo = new SuperActivityInfo(activity)
                {
                    DisplayName = activity,
                };

                // Built fresh here; this new info is not stored back into the log.
                activityInfos.Add(aInfo);
            }

            return activityInfos.ToArray();
        }

        /// <summary>
        /// Retrieves all unique activity names from the events of this view's cases.
        /// The result is cached on the view.
        /// Uses fast column-based extraction when possible to avoid expensive event materialization.
        /// </summary>
        /// <returns>Array of activity name strings</returns>
        public string[] GetAllActivities(bool sortedAlphabetical = false)
        {
            SpeedLogger performanceLog = new SpeedLogger("GetAllActivities");
            // OPTIMIZATION: Check local cache first
            if (_activities != null)
            {
                // The cached array is returned as it is, whatever argument is passed.
                return _activities;
            }

            // FAST PATH: Extract activities directly from activity column
            // This avoids materializing SuperEventRow objects and uses the StringCache for fast extraction
	        string activityColumnName = Log.EventTable.ActivityColumnName;
           // A missing activity column name, or a column the table does not have, leaves
           // activityColumn null and sends the method down the fallback path.
           SuperColumn activityColumn = activityColumnName == null ? null : Log.EventTable.GetColumnOrNull (activityColumnName);
            int[] activityStringIds = activityColumn?.GetStringArray();
            
            // Check if we can use fast path (column is string type and has string ID array)
            if (activityColumn != null && activityStringIds != null && activityColumn.DataType == TypeEnum.String)
            {
                // Extract unique string IDs from the column (only non -1 values are valid)
                var uniqueActivityIds = new HashSet<int>();
                // Clamped to both the table row count and the array length, so a string array
                // longer or shorter than the table is never read past either end. Only the events
                // of this view's cases are read, so a filtered view lists only its own activities.
                int limit = Math.Min(Log.EventTable.RowCount, activityStringIds.Length);
                foreach (var caseRow in Rows)
                {
                    foreach (int i in caseRow.EventRowIndexes)
                    {
                        // Indexes beyond the limit are mapped to -1, so they fall into the same
                        // "no value" branch as empty cells.
                        int stringId = i < limit ? activityStringIds[i] : -1;
                        if (stringId >= 0) // StringCache convention: -1 = empty/no value, >=0 = valid string ID
                        {
                            uniqueActivityIds.Add(stringId);
                        }
                    }
                }

                // Resolve string IDs to actual strings via StringCache
                var stringCache = Log.StringCache;
                // Ids whose text resolves to null are dropped. The result order follows HashSet
                // enumeration, not log order or alphabetical order.
                var results = new System.Collections.Generic.List<string>(uniqueActivityIds.Count);
                foreach (var stringId in uniqueActivityIds)
                {
                    var text = stringCache.GetText(stringId);
                    if (text != null)
                    {
                        results.Add(text);
                    }
                }

                _activities = results.ToArray();
                valdetor.SuperLogging.Log.Debug(performanceLog.GetLogText("Done (fast)"));
                return _activities;
            }

            // FALLBACK: Extract from event objects (for non-string activity columns or missing arrays)
            // Get all events
            SuperEventRow[] allEvents = GetAllEvents();
            valdetor.SuperLogging.Log.Debug(performanceLog.GetLogText("GetAllEvents"));

            // Extract unique activity names from events
            var activityNames = new Dictionary<int, string>();

            // The fallback reads every materialized event of the view, so it is much slower than
            // the column-based path above.
            foreach (var evt in allEvents)
            {
                dynamic evtValue = evt.GetRawValue(Log.EventTable.ActivityColumnName);
                if (evtValue != null)
                {
                    // The dictionary is keyed by the raw activity value. Only the first event seen
                    // for each raw value supplies the name stored for it.
                    if (!activityNames.ContainsKey(evtValue))
                    {
                        activityNames.Add(evtValue, evt.Activity);
                    }
                }
            }

            _activities = activityNames.Values.ToArray();

            valdetor.SuperLogging.Log.Debug(performanceLog.GetLogText("Done"));
            return _activities;
        }

        public string[] GetAllActivityDisplayNames()
        {
            var activities = GetAllActivities(false);
            List<string> displayNames = new List<string>();

            foreach (var activity in activities)
            {
                var displayName = Log.GetActivityDisplayName(activity);
                // Falls back to the activity name itself when the log has no display name, so the
                // result has one entry per activity, in the same order as GetAllActivities.
                if (displayName != null)
                {
                    displayNames.Add(displayName);
                    continue;
                }
                displayNames.Add(activity);
                
            }

            return displayNames.ToArray();
        }

        public string[] GetFrequencySortedActivities()
        {
            // Sorts most frequent first. OrderByDescending is stable, so activities with equal
            // counts keep the order in which they first appear in GetAllEvents.
            return GetAllEvents().GroupBy(e => e.Activity).OrderByDescending(grp => grp.Count()).Select(grp => grp.Key).ToArray();
        }

        public bool DoesActivityExist(string activityName)
        {
            // Stops at the first case holding a matching event. Names are compared with ordinal
            // string equality.
            return Rows.Where(c => c.Events.Where(p => p.Activity == activityName).Any()).Any();
        }

        public bool HasColumn(string columnName)
        {
            return CaseTable.Log.HasColumn(columnName);
        }

        /// <summary>
        /// Counts each value once per occurrence. A case attribute is counted once per case, and an
        /// event attribute once per event.
        /// </summary>
        public SuperAttributeCountList GetFrequencies(string columnName)
        {
            var returnList = new SuperAttributeCountList(columnName);

            // An unknown column returns an empty list with no Column set, rather than throwing.
            if (!Log.HasColumn(columnName))
            {
                return returnList;
            }

            returnList.Column = Log.GetColumn(columnName);
            ArgumentNullException.ThrowIfNull(returnList.Column);
            if (returnList.Column.Source == SourceEnum.Case)
            {
                var counts = Rows.GroupBy(v => v.GetValue(columnName))
                    .Select(grp => new SuperAttributeCount() { Value = grp.Key, Count = grp.Count() });
                returnList.List.AddRange(counts.ToArray());
            }
            else
            {
                var counts = GetAllEvents().GroupBy(v => v.GetValue(columnName))
                    .Select(grp => new SuperAttributeCount() { Value = grp.Key, Count = grp.Count() });
                returnList.List.AddRange(counts.ToArray());
            }

            return returnList;
        }

        public object[] GetDistinctValues(string columnName)
        {
            var frequencies = GetFrequencies(columnName);
            // Values that are not strings become null under the as-cast, and are then removed
            // along with real nulls.
            return frequencies.List.Select(f => f.Value as string).Where(value => value != null).ToArray();
        }

        public object[] GetDistinctValuesAllowingNull(string columnName)
        {
            var frequencies = GetFrequencies(columnName);
            // Keeps nulls, both from null values and from values that are not strings, so the
            // array lines up one-to-one with the frequency list.
            return frequencies.List.Select(f => f.Value as string).ToArray();
        }

        /// <summary>
        /// Unlike GetFrequencies, an event attribute here counts the number of cases in which each
        /// value appears at least once.
        /// </summary>
        public SuperAttributeCountList GetCaseFrequencies(string columnName)
        {
            var returnList = new SuperAttributeCountList(columnName);

            if (!Log.HasColumn(columnName))
            {
                return returnList;
            }

            returnList.Column = Log.GetColumn(columnName);
            ArgumentNullException.ThrowIfNull(returnList.Column);
            if (returnList.Column.Source == SourceEnum.Case)
            {
                var counts = Rows.GroupBy(v => v.GetValue(columnName))
                    .Select(grp => new SuperAttributeCount() { Value = grp.Key, Count = grp.Count() });
                returnList.List.AddRange(counts.ToArray());
            }
            else
            {
                // Distinct is applied per case before grouping. For example, case A with values
                // x,x,y and case B with x give x:2 and y:1, whereas GetFrequencies gives x:3 and
                // y:1.
                var counts = Rows.SelectMany(p => p.Events
                .Select(a => a.GetValue(columnName)).Distinct()).GroupBy(v => v)
                .Select(grp => new SuperAttributeCount() { Value = grp.Key, Count = grp.Count() });
                returnList.List.AddRange(counts.ToArray());
            }
            return returnList;
        }

        /// <summary>
        /// Groups the cases by variant, or by collapsed variant when self loops are not allowed
        /// </summary>
        public SuperVariantGroup[] GetVariantGroups(bool allowSelfLoops)
        {
            IEnumerable<SuperVariantGroup> groups;

            // With self loops allowed, cases are grouped by their full Variant. Otherwise they are
            // grouped by the collapsed string, so traces differing only in repeated steps fall
            // into one group.
            if (allowSelfLoops)
            {
                groups = Rows
                    .GroupBy(c => c.Variant)
                    .Select(grp => new { grp, caseRows = grp.ToArray() })
                    .Select(a => new { a, caseCount = a.caseRows.Length })
                    .Select(a => new { a, sampleCase = a.caseCount > 0 ? a.a.caseRows[0] : null })
                    .Select(a => new SuperVariantGroup
                    {
                        Variant = a.a.a.grp.Key,
                        VariantFullString = a.sampleCase.VariantFullString,
                        CaseCount = a.a.caseCount,
                        VariantCount = a.a.caseCount,
                        SampleCase = a.sampleCase,
                        CaseRows = a.a.a.caseRows
                    });
            }
            else
            {
                groups = Rows
                    .GroupBy(c => c.VariantColapsedFullString)
                    .Select(grp => new { grp, caseRows = grp.ToArray() })
                    .Select(a => new { a, caseCount = a.caseRows.Length })
                    .Select(a => new { a, sampleCase = a.caseCount > 0 ? a.a.caseRows[0] : null })
                    .Select(a => new SuperVariantGroup
                    {
                        Variant = a.a.a.grp.Key,
                        VariantFullString = a.sampleCase.VariantFullString,
                        CaseCount = a.a.caseCount,
                        VariantCount = a.a.caseCount,
                        SampleCase = a.sampleCase,
                        CaseRows = a.a.a.caseRows
                    });
            }

            var returnArray = groups.ToArray();
            foreach (var variant in returnArray)
            {
                // The ratio is the share of the view's cases in this group. For example, 3 of 12
                // cases gives 0.25. An empty view gives 0 instead of dividing by zero.
                variant.CaseRatio = Rows.Count > 0 ? Convert.ToDouble(variant.CaseCount) / Rows.Count : 0;
                // The event count is taken from the sample case alone, so it describes one trace
                // of the group, not the group's total.
                variant.EventCount = variant.SampleCase != null ? variant.SampleCase.EventCount : 0;
            }

            return returnArray;
        }

        public int GetDistinctValueCount(string columnName)
        {
            if (!Log.HasColumn(columnName))
            {
                return 0;
            }
            var column = Log.GetColumn(columnName);
            if (column == null)
            {
                return 0;
            }
            // Counts distinct values with default object equality, with null counting as a value
            // of its own. A case attribute is read per case, and any other attribute per event.
            if (column.Source == SourceEnum.Case)
            {
                var counts = Rows.Select(v => v.GetValue(columnName))
                    .ToArray().Distinct();
                return counts.Count();
            }
            else
            {
                var counts = GetAllEvents().Select(v => v.GetValue(columnName))
                    .ToArray().Distinct();
                return counts.Count();
            }
        }

        /// <summary>
        /// Uses the default equality comparer for T; duplicates in the array collapse into one
        /// entry.
        /// </summary>
        public int CountDistinctValues<T>(T[] array)
        {
            var mySet = new HashSet<T>(array);
            return mySet.Count;
        }

        internal long GetEstimatedMemoryUsage()
        {
            // A flat 20 per case and per event. For example, 100 cases with 1,000 events give
            // 2,000 + 20,000 = 22,000. It also builds the event cache if that has not been built
            // yet.
            return (20 * Rows.Count) + (20 * GetAllEvents().Length);
        }

        public int GetEventCount()
        {
            // Walks each case's Events instead of the cached event array, so the count reflects
            // the current rows even when the cache is out of date.
            return Rows.SelectMany(p => p.Events).Count();
        }

        public SuperFollowsMatrix DirectFollowMatrixWithStartAndEnd
        {
            get
            {
                // Builds both matrices if needed, so reading this property also fills
                // DirectFollowMatrix.
                CalculateDirectlyFollowsMatricesIfNeeded();
                if (_directFollowMatrixWithStartAndEnd == null)
                {
                    throw new ArgumentNullException($"SuperCaseView.DirectFollowMatrix: _directFollowMatrixWithStartAndEnd is null");
                }
                return _directFollowMatrixWithStartAndEnd;
            }
        }

        private void CalculateDirectlyFollowsMatricesIfNeeded()
        {
            // Holding the lock over both steps means two threads cannot each build a matrix and
            // overwrite the other's.
            lock (_lockDirectFollowMatrix)
            {
                // The matrix with start and end must be built first, because the plain matrix
                // below is produced by copying it and removing the start and end entries.
                if (_directFollowMatrixWithStartAndEnd == null)
                {
                    _directFollowMatrixWithStartAndEnd = new SuperFollowsMatrix();
                    _directFollowMatrixWithStartAndEnd.CalculateMatrix(this, true);
                }
                if (_directFollowMatrix == null)
                {
                    _directFollowMatrix = new SuperFollowsMatrix();
                    _directFollowMatrix.CopyAndRemoveStartAndEnd(_directFollowMatrixWithStartAndEnd);
                }
            }
        }

        public SuperFollowsMatrix DirectFollowMatrix
        {
            get
            {
                CalculateDirectlyFollowsMatricesIfNeeded();
                if (_directFollowMatrix == null)
                {
                    throw new ArgumentNullException($"SuperCaseView.DirectFollowMatrix: _directFollowMatrix is null");
                }
                return _directFollowMatrix;
            }
        }

        public void CalculateVariantsIfNeeded(bool force = false)
        {
            if (force)
            {
                foreach (var caseRow in Rows)
                {
                    caseRow.CalculateVariant();
                }
                return;
            }
            foreach (var caseRow in Rows)
            {
                // Reads each case's Variant and throws the value away, so any work the getter does
                // happens now, for all cases up front.
                _ = caseRow.Variant;
            }
        }

        // Build or retrieve a cached array of SuperCaseRow.GetCaseDuration() results so callers don't recompute
        private TimeSpan[] GetOrBuildCaseDurationCache()
        {
            // Built once from Rows and reused by the mean, standard deviation and maximum, so each
            // case's duration is computed only once.
            if (_caseDurationCache == null)
            {
                var durations = new TimeSpan[Rows.Count];
                for (int i = 0; i < Rows.Count; i++)
                {
                    durations[i] = Rows[i].GetCaseDuration();
                }
                _caseDurationCache = durations;
            }
            return _caseDurationCache;
        }

        public TimeSpan GetCaseDurationMean()
        {
            if (_caseDurationMean == null)
            {
                var durations = GetOrBuildCaseDurationCache();
                double[] values = new double[durations.Length];
                // Durations are converted to minutes for the statistics, and the result is
                // converted back into a TimeSpan.
                for (int i = 0; i < durations.Length; i++) values[i] = durations[i].TotalMinutes;
                var mean = SuperStatistics.Mean(values);
                _caseDurationMean = TimeSpan.FromMinutes(mean);
            }
            return _caseDurationMean.Value;
        }

        public TimeSpan GetCaseDurationStdev()
        {
            if (_caseDurationStdev == null)
            {
                var durations = GetOrBuildCaseDurationCache();
                double[] values = new double[durations.Length];
                for (int i = 0; i < durations.Length; i++) values[i] = durations[i].TotalMinutes;
                var stdev = SuperStatistics.StandardDeviation(values);
                _caseDurationStdev = TimeSpan.FromMinutes(stdev);
            }
            return _caseDurationStdev.Value;
        }

        public TimeSpan GetCaseDurationMax()
        {
            if (_caseDurationMax == null)
            {
                var durations = GetOrBuildCaseDurationCache();
                // Starts at zero, so an empty view, or a view whose durations are all negative,
                // reports TimeSpan.Zero.
                double maxMinutes = 0;
                foreach (var cd in durations)
                {
                    var seconds = cd.TotalSeconds;
                    if (seconds > maxMinutes)
                        maxMinutes = seconds;
                }
                _caseDurationMax = TimeSpan.FromSeconds(maxMinutes);
            }
            return _caseDurationMax.Value;
        }

        public SuperDfg GetDfg(bool allowSelfLoops)
        {
            // Uses a fresh matrix built with the flag false, rather than either cached matrix. It
            // is recomputed on every call.
            var directFollowMatrix = new SuperFollowsMatrix();
            directFollowMatrix.CalculateMatrix(this, false);
            return directFollowMatrix.GetDfg(allowSelfLoops);
        }

        public string ToDot()
        {
            // Self loops are always included in the DOT output.
            var dfg = GetDfg(true);

            var builder = new StringBuilder();

            builder.AppendLine("digraph {");
            // The start and end nodes are always declared, whether or not any edge uses them.
            builder.AppendLine("start [shape=circle, fillcolor=orange, style=filled];");
            builder.AppendLine("end [shape=circle, fillcolor=orange, style=filled];");

            var sortedNodes = new List<string>();
            foreach (var node in dfg.Nodes)
            {
                sortedNodes.Add("\"" + node.Name + "\";");
            }

            // Nodes and edges are sorted as whole strings, so the output text stays the same from
            // run to run whatever order the graph enumerates them in.
            sortedNodes.Sort();

            foreach (var node in sortedNodes)
            {
                builder.AppendLine(node);
            }

            var sortedLinkes = new List<string>();
            foreach (var edge in dfg.Edges)
            {
                // Each edge is labelled with its count. For example, an edge from A to B seen 4
                // times gives "A" -> "B" [label="4"];.
                sortedLinkes.Add($"\"{edge.From}\" -> \"{edge.To}\" [label=\"{edge.Count}\"];");
            }

            sortedLinkes.Sort();

            foreach (var edge in sortedLinkes)
            {
                builder.AppendLine(edge);
            }
            builder.AppendLine("}");

            return builder.ToString();
        }

        public Dictionary<string, List<string>> CreateAdjacencyList(SuperFollowsMatrix directFollowMatrix, bool allowSelfLoops = false)
        {
            var returnValue = new Dictionary<string, List<string>>();
            // A null result from GetFollowPairs gives an empty adjacency list instead of an
            // exception.
            var edges = directFollowMatrix.GetFollowPairs(allowSelfLoops, 1);
            if (edges == null)
            {
                return returnValue;
            }
            foreach (var edge in edges)
            {
                if (!returnValue.ContainsKey(edge.Activity1))
                {
                    returnValue.Add(edge.Activity1, new List<string>());
                }
                // Targets also get a key, so an activity with no outgoing edge still appears with
                // an empty list. For example, A->B and B->C give A:[B], B:[C] and C:[].
                if (!returnValue.ContainsKey(edge.Activity2))
                {
                    returnValue.Add(edge.Activity2, new List<string>());
                }
                returnValue[edge.Activity1].Add(edge.Activity2);
            }
            return returnValue;
        }

        /// <summary>
        /// Creates a new SuperCaseView whose cases have consecutive duplicate activities removed.
        /// Two activities are considered duplicates when they are directly-follows of each other AND their
        /// activity names are equal. Only the first event of each consecutive run is kept.
        /// </summary>
        /// <returns>A new SuperCaseView with deduplicated case rows.</returns>
        public SuperCaseView DeduplicatedCaseviewUsingDirectlyFollows()
        {
            var result = new SuperCaseView(CaseTable);
            foreach (var caseRow in Rows)
            {
                var events = caseRow.Events;
                var deduped = new List<SuperEventRow>();
                if (events.Length > 0)
                {
                    // The first event is always kept, and each later event is kept only if its
                    // activity differs from the event just before it. For example, A,A,B,A becomes
                    // A,B,A.
                    var prev = caseRow.Events[0];
                    deduped.Add(prev);
                    for (int i = 1; i < caseRow.Events.Length; i++)
                    {
                        var curr = caseRow.Events[i];
                        if (prev.Activity != curr.Activity)
                        {
                            deduped.Add(curr);
                        }
                        // prev moves forward even when the current event is dropped, so a whole
                        // run of repeats collapses to its first event.
                        prev = curr;
                    }
                }
                // The new row reuses the original row index but holds only the kept events. The
                // source view and its rows are left unchanged.
                var dedupedCaseRow = new SuperCaseRow(CaseTable, caseRow.RowIndex);
                dedupedCaseRow.AddEventRange(deduped.ToArray());
                result.Rows.Add(dedupedCaseRow);
            }
            return result;
        }

        /// <summary>
        /// Creates a new SuperCaseView whose cases have globally duplicate activities removed:
        /// any event whose activity has already appeared earlier in the same case is dropped.
        /// </summary>
        /// <returns>A new SuperCaseView with globally deduplicated case rows.</returns>
        public SuperCaseView DeduplicatedCaseviewUsingGlobalDeduplication()
        {
            var result = new SuperCaseView(CaseTable);
            foreach (var caseRow in Rows)
            {
                var events = caseRow.Events;
                var deduped = new List<SuperEventRow>();
                if (events.Length > 0)
                {
                    // Tracks every activity already kept in this case. For example, A,B,A,C,B
                    // becomes A,B,C.
                    var seen = new HashSet<string>(StringComparer.InvariantCulture);
                    var prev = caseRow.Events[0];
                    deduped.Add(prev);
                    seen.Add(prev.Activity);
                    for (int i = 1; i < caseRow.Events.Length; i++)
                    {
                        var curr = caseRow.Events[i];
                        // Unlike the directly-follows version, a repeat is dropped even when other
                        // activities come between the two occurrences.
                        if (!seen.Contains(curr.Activity))
                        {
                            deduped.Add(curr);
                            seen.Add(curr.Activity);
                        }
                    }
                }
                // Each new row keeps its source row's index, and the rows are added in the same
                // order as the source view's Rows.
                var dedupedCaseRow = new SuperCaseRow(CaseTable, caseRow.RowIndex);
                dedupedCaseRow.AddEventRange(deduped.ToArray());
                result.Rows.Add(dedupedCaseRow);
            }
            return result;
        }
    }
}
