using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Engine.Discovery;
using valdetor.Engine.Model.Super;

/// <summary>
/// Cases with events ordered by end time, used to measure durations between activity pairs.
/// </summary>
public class SpeedCaseList {
    //Public Properties
    public List<SpeedCase> Cases { get; }

    //Constructor
    public SpeedCaseList() {
        this.Cases = new List<SpeedCase>();
    }

    /// <summary>
    /// Process all activities and record every timespan for every pair of events.
    /// Results are stored in the followPairList
    /// </summary>
    /// <param name="followPairList">follow pairs that receive the results</param>
    /// <param name="maxDegreeOfParallelism">
    /// set to one or less to execute sequentially
    /// else number parallel tasks
    /// </param>
    /// <returns>Loop count - for unit testing</returns>
    public int CalculateEventuallyFollows(SpeedFollowPairList followPairList, int maxDegreeOfParallelism) {
        int loopCount = 0;

        // With values of 1 or less the work runs sequentially. Otherwise the cases are processed
        // concurrently into the same followPairList, which must then tolerate concurrent
        // FindFollowPairOrAdd and Add calls.
        if (maxDegreeOfParallelism <= 1) {
            // Synchronous Execution
            foreach (var speedCase in Cases) {
                loopCount += OneCaseEventuallyFollows(speedCase, followPairList);
            }
        } else {
            //Asynchronous Execution

            // Use a ParallelOptions instance to control the degree of parallelism
            var parallelOptions = new ParallelOptions {
                MaxDegreeOfParallelism = maxDegreeOfParallelism
            };

            // Parallel.ForEach with options
            Parallel.ForEach(Cases, parallelOptions, (speedCase) => {
                // Interlocked is needed because the body runs on several threads at once. A plain
                // += would lose updates.
                Interlocked.Add(ref loopCount, OneCaseEventuallyFollows(speedCase, followPairList));
            });
        }
        return loopCount;
    }

    /// <summary>
    /// Process all activities and record every timespan for sequential events.
    /// </summary>
    /// <param name="followPairList">follow pairs that receive the results</param>
    /// <returns>Loop count - for unit testing</returns>
    public int CalculateDirectlyFollows(SpeedFollowPairList followPairList) {
        int loopCount = 0;
        foreach (var speedCase in Cases) {
            loopCount += OneCaseDirectlyFollows(speedCase, followPairList);
        }
        return loopCount;
    }

    /// <summary>
    /// Records every ordered pair i&lt;j within a case, so n events give n(n-1)/2 entries. For
    /// example, 5 events give 10.
    /// </summary>
    public static int OneCaseEventuallyFollows(SpeedCase speedCase, SpeedFollowPairList followPairList) {
        int loopCount = 0;
        // Cases with 0 or 1 events produce no pairs.
        for (int index1 = 0; index1 < speedCase.Events.Length - 1; index1++) {
            //get the first event in the sequence
            for (int index2 = index1 + 1; index2 < speedCase.Events.Length; index2++) {
                //get the second event in the sequence
                var event1 = speedCase.Events[index1];
                var event2 = speedCase.Events[index2];

                //error check the inputs
                ArgumentNullException.ThrowIfNull(event1, "event1");
                ArgumentNullException.ThrowIfNull(event2, "event2");

                // Calculate the time span between the startEvent and the endEvent, and dispose of the datetime kind
                TimeSpan duration = GetDuration(event1, event2);

                followPairList.FindFollowPairOrAdd(event1.ActivityIndex, event2.ActivityIndex)
                    .Add(event1.EventRow, event2.EventRow, duration);

                loopCount++;
            }
        }
        return loopCount;
    }

    public static int OneCaseDirectlyFollows(SpeedCase speedCase, SpeedFollowPairList followPairList) {
        int loopCount = 0;
        // Only neighbouring events are paired, so n events give n-1 entries, or none for fewer
        // than two events.
        for (int index1 = 0; index1 < speedCase.Events.Length - 1; index1++) {
            //get the second event in the sequence
            int index2 = index1 + 1;

            //get the first event in the sequence
            SpeedEvent event1 = speedCase.Events[index1];
            SpeedEvent event2 = speedCase.Events[index2];

            //error check the inputs
            ArgumentNullException.ThrowIfNull(event1, "event1");
            ArgumentNullException.ThrowIfNull(event2, "event2");

            // Calculate the time span between the startEvent and the endEvent, and dispose of the datetime kind
            TimeSpan duration = GetDuration(event1, event2);

            followPairList.FindFollowPairOrAdd(event1.ActivityIndex, event2.ActivityIndex)
                .Add(event1.EventRow, event2.EventRow, duration);

            loopCount++;
        }
        return loopCount;
    }

    private static TimeSpan GetDuration(SpeedEvent event1, SpeedEvent event2) {
        var activityStartTime = event1.ActivityTime;
        var activityEndTime = event2.ActivityTime;
        // A time of exactly midnight is treated as a date-only value. In that case the duration is
        // the whole-day difference. For example, 1 Jan 00:00 to 3 Jan 15:30 gives 2 days instead
        // of 2.65. A real event at midnight is also rounded this way.
        if (activityStartTime.TimeOfDay == TimeSpan.Zero || activityEndTime.TimeOfDay == TimeSpan.Zero) {
            //just calculate the number of days for the duration
            return activityEndTime.Date - activityStartTime.Date;
        }
        //return the exact calculated timespan of the duration
        return activityEndTime - activityStartTime;
    }

    /// <summary>
    /// One SpeedCase per case row, with events in end-time order. That order makes the later pair
    /// members follow the earlier ones.
    /// </summary>
    public static SpeedCaseList ConvertToSpeedList(SuperCaseView caseView) {
        var speedCaseList = new SpeedCaseList();
        foreach (var superCase in caseView.Rows) {
            //get all events sorted by end times
            SuperEventRow[] superEventList = superCase.EndTimeOrderedEvents;

            //allocate the array
            SpeedEvent[] speedEvents = new SpeedEvent[superEventList.Length];
            for (int i = 0; i < superEventList.Length; i++) {
                //convert to the smaller ACTIVITY ONLY info
                var superEvent = superEventList[i];
                // Keeps only the activity index, the time and a back reference to the source row.
                speedEvents[i] = new SpeedEvent(superEvent.ActivityCacheIndex, superEvent.TimeRaw, superEvent);
            }
            //build speedcase with all the speed events
            var speedCase = new SpeedCase(speedEvents, superCase);
            speedCaseList.Cases.Add(speedCase);
        }
        return speedCaseList;
    }

}
