using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Discovery
{
    /// <summary>
    /// Represent a single event node that is created in the execution graph
    /// </summary>
    /// <param name="ActivityIndex"></param>
    /// <param name="ActivityTime"></param>
    /// <param name="EventRow"></param>
    public record SpeedEvent(int ActivityIndex, DateTime ActivityTime, SuperEventRow EventRow);

    /// <summary>
    /// A pair of event rows where the second directly follows the first
    /// </summary>
    public class SpeedEventPair
    {
        /// <summary>
        /// The earlier of the two rows; Second directly follows it.
        /// </summary>
        public SuperEventRow First { get; }

        public SuperEventRow Second { get; }

        /// <summary>
        /// The duration (if time based), or other numeric measurement of the items
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Duration is stored as given; it is not computed from the two rows.
        /// </summary>
        public SpeedEventPair(SuperEventRow first, SuperEventRow second, TimeSpan duration)
        {
            First = first;
            Second = second;
            Duration = duration;
        }
    }

    /// <summary>
    /// All occurrences of one directly-follows relation, from activity ActivityIndex1 to
    /// ActivityIndex2. Direction matters: (1, 2) and (2, 1) are separate pairs.
    /// </summary>
    public class SpeedFollowPair
    {
        /// <summary>
        /// A concurrent bag lets several threads add at once. It keeps no insertion order, so
        /// readers must not rely on the order of EventPairList.
        /// </summary>
        private readonly ConcurrentBag<SpeedEventPair> eventPairList;

        public int ActivityIndex1 { get; }

        public int ActivityIndex2 { get; }

        public SpeedFollowPair(int activityIndex1, int activityIndex2)
        {
            ActivityIndex1 = activityIndex1;
            ActivityIndex2 = activityIndex2;
            eventPairList = new ConcurrentBag<SpeedEventPair>();
        }

        /// <summary>
        /// Get a copy of the source event list
        /// </summary>
        public IEnumerable<SpeedEventPair> EventPairList => eventPairList.ToArray();

        /// <summary>
        /// Get the number of edges in the list of nodes so the graph can be created
        /// </summary>
        public int EdgeCount => eventPairList.ToArray().Length;

        /// <summary>
        /// Add a new Speed Event Pair into the bag
        /// </summary>
        /// <param name="speedEventPair"></param>
        public void Add(SpeedEventPair speedEventPair)
        {
            eventPairList.Add(speedEventPair);
        }

        /// <summary>
        /// Add two event rows to the list of event rows connected via this pair
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="duration"></param>
        public void Add(SuperEventRow first, SuperEventRow second, TimeSpan duration)
        {
            eventPairList.Add(new SpeedEventPair(first, second, duration));
        }
    }

    /// <summary>
    /// Contains a list of items generated in each event processing function, so the overall connected graph can be generated
    /// </summary>
    public class SpeedFollowPairList
    {
        /// <summary>
        /// Keyed by both activity indices packed into one long; see CreateKeyFromIntegers.
        /// </summary>
        private readonly ConcurrentDictionary<long, SpeedFollowPair> _followPairs;

        /// <summary>
        /// Construct a new list of events that need to be combined to create the overall activity follow graph
        /// </summary>
        public SpeedFollowPairList()
        {
            _followPairs = new ConcurrentDictionary<long, SpeedFollowPair>();
        }

        /// <summary>
        /// Get an array of the follow pairs
        /// </summary>
        public SpeedFollowPair[] FollowPairs => _followPairs.Values.ToArray();

        /// <summary>
        /// Create the key for the follow pair lookup
        /// </summary>
        /// <param name="integerA">The first part of the key</param>
        /// <param name="integerB">The second part of the key</param>
        /// <returns></returns>
        public static long CreateKeyFromIntegers(int integerA, int integerB)
        {
            // integerA goes to the high 32 bits, and the uint cast stops a negative integerB from
            // sign-extending over them. Example: (1, 2) gives 0x0000_0001_0000_0002, and (0, -1)
            // gives 0x0000_0000_FFFF_FFFF.
            return (((long)integerA) << 32) | (uint)integerB;
        }

        /// <summary>
        /// Get the integers out of the key value, which will be returned as integerA and integerB in the value tuple result
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static (int integerA, int integerB) GetIntegersFromKey(long key)
        {
            // The arithmetic shift brings integerA back with its sign.
            int integerA = (int)(key >> 32);
            // In an unchecked context the cast reinterprets the low 32 bits, so 0xFFFFFFFF comes
            // back as -1.
            int integerB = (int)(key & 0xFFFFFFFF);
            return (integerA, integerB);
        }

        /// <summary>
        /// Find the follow pair at the specific location, or add the follow pair if it is not present already
        /// </summary>
        /// <param name="activityIndex1">integerA</param>
        /// <param name="activityIndex2">integerB</param>
        /// <returns></returns>
        public SpeedFollowPair FindFollowPairOrAdd(int activityIndex1, int activityIndex2)
        {
            var key = CreateKeyFromIntegers(activityIndex1, activityIndex2);
            if (_followPairs.TryGetValue(key, out SpeedFollowPair result))
                return result;

            var followPair = new SpeedFollowPair(activityIndex1, activityIndex2);
            return AddFollowPair(activityIndex1, activityIndex2, followPair);
        }

        /// <summary>
        /// Add a new follow pair into the list of items at the specific location
        /// </summary>
        /// <param name="activityIndex1"></param>
        /// <param name="activityIndex2"></param>
        /// <param name="followPairItem"></param>
        /// <returns></returns>
        public SpeedFollowPair AddFollowPair(int activityIndex1, int activityIndex2, SpeedFollowPair followPairItem)
        {
            var key = CreateKeyFromIntegers(activityIndex1, activityIndex2);
            // If the key is already present, the stored pair is kept and returned instead of the
            // argument, so the result is always the stored instance.
            return _followPairs.GetOrAdd(key, followPairItem);
        }
    }
}
