/*
 * Turns the events of a case into follows relations. It can build a count-only list from activity
 * indexes, a detailed list that keeps the event pairs, or an eventually-follows list that pairs
 * every event with each later one. The detail methods read events through GetEventArray and add
 * EventPair objects whose null sides mark the case start and end. Lists can be scaled and merged
 * afterwards.
 */
using valdetor.Engine.Model.Super;
using System;


namespace valdetor.Engine.FilterAndCalculator.ProcessMap
{
    public class FollowPairCalculator
    {
        public static FollowPairList Calculate(SuperLog log, SuperEventRow[] events)
        {
            var followList = new FollowPairList();

            // Reads each event's activity column as an integer index and records start to the
            // first activity, each neighbouring pair, and the last activity to end. Activities A,
            // B, A therefore give (START,A), (A,B), (B,A) and (A,END). At least one event is
            // required.
            var previous = FollowPair.StartIndex;
            int current = (int)(events[0].GetRawValue(log.EventTable.ActivityColumnName ?? throw new ArgumentNullException("ActivityColumnName")) ?? 0);
            followList.AddOrIncrementPairCount(new FollowPair(previous, current));

            for (var i = 1; i < events.Length; i++)
            {
                previous = (int)events[i - 1].GetRawValue(log.EventTable.ActivityColumnName);
                current = (int)events[i].GetRawValue(log.EventTable.ActivityColumnName);
                followList.AddOrIncrementPairCount(new FollowPair(previous, current));
            }

            previous = (int)events[events.Length - 1].GetRawValue(log.EventTable.ActivityColumnName);
            current = FollowPair.EndIndex;
            followList.AddOrIncrementPairCount(new FollowPair(previous, current));

            return followList;
        }

        public static FollowPairList CalculateDetails(SuperLog log, SuperCaseRow caseRow)
        {
            var followList = new FollowPairList();
            
            SuperEventRow first = null;
            SuperEventRow second;

            var rowArray = caseRow.GetEventArray();

            // A null first event stands for the case start here, and a null second event below
            // stands for the case end.
            second = rowArray[0];
            followList.AddOrIncrementPairCount(log, new EventPair(first, second));

            for (var i = 1; i < caseRow.Events.Length; i++)
            {
                first = rowArray[i - 1];
                second = rowArray[i];
                followList.AddOrIncrementPairCount(log, new EventPair(first, second));
            }

            first = rowArray[rowArray.Length - 1];
            second = null;
            followList.AddOrIncrementPairCount(log, new EventPair(first, second));
            return followList;
        }

        public static FollowPairList CalculateEventuallyFollowsDetails(SuperLog log, SuperCaseRow caseRow)
        {
            var followList = new FollowPairList();
            SuperEventRow first;
            SuperEventRow second;

            var rowArray = caseRow.GetEventArray();

            // Every event is paired with each later one, so four events yield six pairs, and the
            // count grows quadratically with case length.
            for (var i = 0; i < caseRow.Events.Length - 1; i++)
            {
                for (var j = i + 1; j < caseRow.Events.Length; j++)
                {
                    first = rowArray[i];
                    second = rowArray[j];
                    followList.AddOrIncrementPairCount(log, new EventPair(first, second));
                }
            }
            return followList;
        }

        public static void MultiplyList(FollowPairList list, int mult)
        {
            // Scales every pair's Count by mult through its setter.
            foreach (var followPair in list.FollowDictionary.Values)
            {
                followPair.Count = followPair.Count * mult;
            }
        }

        public static void MergeLists(FollowPairList listToKeep, FollowPairList addFromList)
        {
            // Adds each pair of addFromList to listToKeep, which is changed in place while
            // addFromList is only read.
            foreach (var newFollowPair in addFromList.FollowDictionary.Values)
            {
                listToKeep.AddOrIncrementPairCount(newFollowPair);
            }
        }

        public static void MergeListsDetails(SuperLog log, FollowPairList listToKeep, FollowPairList addFromList)
        {
            foreach (var newFollowPair in addFromList.FollowDictionary.Values)
            {
                // Re-adds each individual event pair rather than the FollowPair objects, so every
                // occurrence reaches listToKeep together with the log.
                foreach (var pair in newFollowPair.EventPairList)
                {
                    listToKeep.AddOrIncrementPairCount(log, pair);
                }
            }
        }
    }
}
