/*
 * Builds follow-pair lists that record which activity follows which within cases, with counts and
 * the event pairs behind them. It also builds the activity nodes and edges used for a process map.
 * Case start and case end are represented by the indices -2 and -1, which the edge filter also
 * recognises. The instance builders raise CreateListProgressChanged as they process each case.
 * Nodes from the extract methods are passed to FindEdgesForActivities to pick the edges among
 * them, and RemoveActivitiesWithoutAnEdge then drops nodes that those edges never touch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Unvarified;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.ProcessMap
{
    public class SuperFuzzyMiner
    {
        /// <summary>
        /// Pairs are computed once per variant, from its sample case, and then multiplied by the
        /// variant's case count. For example, a variant shared by 5 cases adds 5 to each of its
        /// pairs.
        /// </summary>
        public static FollowPairList CreateFullFollowList(SuperCaseView caseView)
        {
            var calculator = new Calculator_CaseFrequencyByVariant();
            var variants = calculator.Calculate(caseView);

            var fullList = new FollowPairList();
            foreach (var variant in variants)
            {
                // A variant without a sample case contributes nothing, so its cases are left out
                // of the totals.
                if (variant.SampleCase != null)
                {
                    var pair = FollowPairCalculator.Calculate(caseView.CaseTable.Log, variant.SampleCase.Events.ToArray());
                    FollowPairCalculator.MultiplyList(pair, variant.Count);                     
                    FollowPairCalculator.MergeLists(fullList, pair);
                }
            }
            return fullList;
        }

        /// <summary>
        /// Each case row is computed and merged on its own. CreateCaseViews runs only after every
        /// case has been merged into the list.
        /// </summary>
        public FollowPairList CreateDetailedFollowList(SuperCaseView caseView)
        {
            var fullList = new FollowPairList();

            var lastReportedProgress = 0;
            var row = 0;
            foreach (var eventRow in caseView.Rows)
            {
                var pair = FollowPairCalculator.CalculateDetails(caseView.CaseTable.Log, eventRow);
                FollowPairCalculator.MergeListsDetails(caseView.Log, fullList, pair);

                row += 1;
                // The progress value is rounded to the nearest percent. With 3 rows, row 1 gives
                // 0.5 + 33.33, which truncates to 33. The event fires only when the percentage
                // changes. An empty Rows collection skips the loop, so no division by zero occurs.
                var progress = (int)(0.5 + 100.0 * row / caseView.Rows.Count);
                if (progress != lastReportedProgress)
                {
                    CreateListProgressChanged?.Invoke(new ProgressChangedEventArgs(progress, null));
                }
                lastReportedProgress = progress;
            }
            fullList.CreateCaseViews();

            return fullList;
        }

        /// <summary>
        /// Counts directly-follows pairs in a dense matrix indexed by activity position, then
        /// copies the non-empty cells into a list.
        /// </summary>
        public FollowPairList CreateDirectlyFollows(SuperCaseView caseView)
        {
            var log = caseView.Log;
            if (log.EventTable.ActivityColumnName == null)
            {
                throw new ArgumentNullException("log.EventTable.ActivityColumnName == null");
            }

            // Build the variant dictionary                         
            var nonZeroActivities = caseView.GetAllActivities(false)
                .Select(activity => new { activity, index = activity != null ? log.StringCache.FindIndex(activity) : -1 })
                .Where(a => a.index >= 0)
                .Select(a => a.index)
                .ToArray();

            // Null activities and names missing from the string cache were filtered out, so the
            // sentinels -2 (start) and -1 (end) cannot collide with real cache indices.
            var activityList = new List<int>();
            activityList.Add(-2);
            activityList.AddRange(nonZeroActivities);
            activityList.Add(-1);

            // Maps each cache index to its matrix position. For example, cache indices 7 and 3
            // give -2→0, 7→1, 3→2 and -1→3. Dictionary.Add throws on a duplicate key, so each
            // activity must appear only once.
            var activityIndex = new Dictionary<int, int>();
            var variationIndex = 0;

            foreach (var activity in activityList)
            {
                activityIndex.Add(activity, variationIndex);                
                variationIndex += 1;
            }

            // Every cell is pre-filled, so AddEventPair never meets null. With n activities the
            // matrix holds (n+2)² pairs.
            var pairMatrix = new FollowPair[activityList.Count, activityList.Count];
            for (var i = 0; i < activityList.Count; i++)
            {
                for (var j = 0; j < activityList.Count; j++)
                {
                    pairMatrix[i, j] = new FollowPair(activityList[i], activityList[j]);
                }
            }

            var lastReportedProgress = 0;
            var row = 0;
            // now process all the events
            foreach (var caseRow in caseView.Rows)
            {
                // previousActivity starts at -2 and previousEvent at null, so the first event of a
                // case is paired with the case start.
                var eventArray = caseRow.GetEventArray();
                var previousActivity = -2;
                SuperEventRow previousEvent = null;
                int activityCacheIndex = -2;
                
                SuperEventRow sampleEvent = null;

                foreach (var eventRow in eventArray)
                {
                    sampleEvent = eventRow;
                    // The raw column value is used directly as a key into activityIndex. A value
                    // not present in activityList throws KeyNotFoundException.
                    activityCacheIndex = (int) sampleEvent.GetRawValue(log.EventTable.ActivityColumnName);

                    var eventPair = new EventPair(previousEvent, sampleEvent);
                    pairMatrix[activityIndex[previousActivity], activityIndex[activityCacheIndex]].AddEventPair(caseRow, eventPair);
                    previousEvent = sampleEvent;
                    previousActivity = activityCacheIndex;
                }

                // After the last event, one more pair is added to the end sentinel -1 with a null
                // second event. A case with no events therefore yields a single -2→-1 pair.
                sampleEvent = null;
                activityCacheIndex = -1;
                var eventPair2 = new EventPair(previousEvent, sampleEvent);
                pairMatrix[activityIndex[previousActivity], activityIndex[activityCacheIndex]].AddEventPair(caseRow, eventPair2);

                row += 1;
                var progress = (int)(0.5 + 100.0 * row / caseView.Rows.Count);
                if (progress != lastReportedProgress)
                {
                    CreateListProgressChanged?.Invoke(new ProgressChangedEventArgs(progress, null));
                }
                lastReportedProgress = progress;
            }

            var fullList = new FollowPairList();

            for (var i = 0; i < activityList.Count; i++)
            {
                for (var j = 0; j < activityList.Count; j++)
                {
                    var followPair = pairMatrix[i, j];
                    // Only cells that received at least one event pair are copied into the list.
                    if (followPair != null && followPair.Count > 0)
                    {
                        fullList.AddPairNoCount(followPair);
                    }
                }
            }

            // Case views are built only once all pairs are in the list.
            fullList.CreateCaseViews();

            return fullList;
        }

        /// <summary>
        /// Follows the same per-case loop and progress reporting as the detailed builder, but uses
        /// eventually-follows details.
        /// </summary>
        public FollowPairList CreateEventuallyFollowsList(SuperCaseView caseView)
        {
            var fullList = new FollowPairList();

            var lastReportedProgress = 0;
            var row = 0;
            foreach (var eventRow in caseView.Rows)
            {
                var pair = FollowPairCalculator.CalculateEventuallyFollowsDetails(caseView.CaseTable.Log, eventRow);
                FollowPairCalculator.MergeListsDetails(caseView.Log, fullList, pair);

                row += 1;
                var progress = (int)(0.5 + 100.0 * row / caseView.Rows.Count);
                if (progress != lastReportedProgress)
                {
                    CreateListProgressChanged?.Invoke(new ProgressChangedEventArgs(progress, null));
                }
                lastReportedProgress = progress;
            }
            fullList.CreateCaseViews();

            return fullList;
        }

        /// <summary>
        ///     Extract a set of activity information for the data currently loaded in the log
        /// </summary>
        public static ActivityNode[] ExtractActivitiesWithEventCount(SuperLog log, SuperCaseView caseView)
        {
            if (log.EventTable.ActivityColumnName == null)
            {
                throw new ArgumentNullException("log.EventTable.ActivityColumnName == null");
            }

            var column = log.EventTable.GetColumn(log.EventTable.ActivityColumnName);
            if (column == null || column.ColumnName == null)
            {
                throw new ArgumentNullException("Activity column or column name is null");
            }

            // Event frequencies per activity value. The first column of the output table holds the
            // activity and "Count" holds its event count.
            var calc = new CalculatorEventFrequencyByEventColumn(column.ColumnName, 100);
            var outputBase = calc.Calculate(caseView);
            if (outputBase?.Tables == null || outputBase.Tables.Length == 0 || outputBase.Tables[0] == null)
            {                
                throw new InvalidOperationException("Calculate returned null or no tables");
            }

            // Sorting by Count descending returns the nodes most frequent first.
            var data = outputBase.Tables[0]
                                .AsEnumerable()
                                .OrderByDescending(p => p.Field<long>("Count"));

            var result = new List<ActivityNode>();
            foreach (var row in data)
            {
                // The cache index ties each node to the First and Second values of FollowPair.
                // CaseCount receives the event count, narrowed from long to int.
                var cacheIndex = log.EventTable.Log.StringCache.FindIndex($"{row[0]}");
                var count = (long)row["Count"];
                result.Add(new ActivityNode
                {
                    CacheIndex = cacheIndex,
                    CaseCount = (int) count,
                    Name = $"{row[0]}"
                });
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns null instead of throwing when the attribute is missing, is not an event column,
        /// or is not a TimeSpan.
        /// </summary>
        public static ActivityNode[] ExtractActivitiesWithEventTimes(SuperLog log, SuperCaseView caseView, string attributeName)
        {
            if (!caseView.Log.HasColumn(attributeName))
            {
                return null;
            }

            var column = caseView.Log.GetColumn(attributeName);
            if (column == null)
            {
                return null;
            }
            if (column.Source != SourceEnum.Event)
            {
                return null;
            }
            if (column.DataType != TypeEnum.TimeSpan)
            {
                return null;
            }

            // get all event rows where the speficed attribute has a value assigned
            var data = caseView.GetAllEvents()
                .Where(p => p.GetValue(attributeName) != null)
                .GroupBy(e => e.Activity)
                .Select(grp => grp);
           

            var result = new List<ActivityNode>();
            foreach (var row in data)
            {
                // Durations holds one TimeSpan per event that has the attribute set. CaseCount is
                // the number of such events in the activity group, not a count of distinct cases.
                var timeSpans = row.Select(e => new { evt = e, ts = e.GetValue(attributeName) as TimeSpan? }).Select(a => a.ts);
                var activityName = row.Key;
                var events = row.ToArray();

                var cacheIndex = log.EventTable.Log.StringCache.FindIndex(activityName);
                result.Add(new ActivityNode
                {
                    CacheIndex = cacheIndex,
                    CaseCount = timeSpans.Count(),
                    Name = activityName,
                    Durations = timeSpans.ToArray(),
                    EventRows = events
                });
            }
            return result.ToArray();
        }

        /// <summary>
        ///     Find the list of pairs that connect two activities based on the activities to include in the list
        /// </summary>
        public static FollowPair[] FindEdgesForActivities(FollowPairList pairList, ActivityNode[] nodes)
        {
            var edges = new List<FollowPair>();
            // Pairs are taken in descending count order, so the returned edges come out most
            // frequent first.
            foreach(var pair in pairList.FollowDictionary.Values.OrderByDescending(p => p.Count))
            {
                // An edge is kept when both its ends are kept nodes, when it runs from case start
                // into a kept node, or when it runs from a kept node to case end.
                if ((nodes.Where(p => p.CacheIndex == pair.First).Any() 
                        && nodes.Where(p => p.CacheIndex == pair.Second).Any())
                    || (pair.First == -2 && nodes.Where(p => p.CacheIndex == pair.Second).Any())
                    || (pair.Second == -1 && nodes.Where(p => p.CacheIndex == pair.First).Any()))
                {
                    edges.Add(pair);
                }
            }

            return edges.ToArray();
        }


        /// <summary>
        ///     Remove all nodes that are not connected by any of the edges.
        /// </summary>
        public static ActivityNode[] RemoveActivitiesWithoutAnEdge(ActivityNode[] nodes, FollowPair[] edges)
        {
            // Surviving nodes keep their input order.
            List<ActivityNode> processlist = new List<ActivityNode>();

            foreach (var node in nodes)
            {
                if (HasConnectingEdge(node, edges))
                {
                    processlist.Add(node);
                }
            }
            return processlist.ToArray();
        }

        /// <summary>
        ///     Check if a node has a connection to any edge in the list.
        /// </summary>
        static private bool HasConnectingEdge(ActivityNode node, FollowPair[] edges)
        {
            // A node counts as connected if it is either end of any edge, including start and end
            // edges.
            return edges.Where(p => p.First == node.CacheIndex || p.Second == node.CacheIndex).Any();
        }

        /// <summary>
        /// Raised by the three instance list builders with a rounded percentage, only when that
        /// percentage changes.
        /// </summary>
        public event MinerProgressChangedEventHandler CreateListProgressChanged;
    }
}
