using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Model.Super
{
using Follows;


    /// <summary>
    /// Collects event pairs by activity pair. A pair with a nonzero duration goes to the follow
    /// pairs and a zero-duration pair goes to the indeterminate pairs. Each pair type's GenerateKey
    /// gives the key, so each dictionary holds one entry per key.
    /// </summary>
    public class SuperPairFollowList
    {
        private readonly Dictionary<string, SuperFollowPair> _FollowDictionary;
        private readonly Dictionary<string, SuperIndeterminatePair> _IndeterminateDictionary;

        public SuperPairFollowList()
        {
            _FollowDictionary = new Dictionary<string, SuperFollowPair>();
            _IndeterminateDictionary = new Dictionary<string, SuperIndeterminatePair>();
        }

        public SuperFollowPair[] GetFollowPairs()
        {
            return _FollowDictionary.Values.ToArray();
        }

        public SuperIndeterminatePair[] GetIndeterminatePairs()
        {
            return _IndeterminateDictionary.Values.ToArray();
        }

        public void AddEvents(SuperEventRow event1, SuperEventRow event2)
        {
            var duration = CalcDurationUsingDateIfNeeded(event1, event2);
            // Only exactly zero counts as indeterminate, so a negative duration (event2 before
            // event1) is still added as a follow pair.
            if (duration == TimeSpan.Zero)
            {
                // if the duration is zero then either the 2 events occur at the same time, or the times are all 00:00:00
                // in that case the pair is only added to the indeterminate list
                AddToIndeterminateList(event1, event2);
                return;
            }
            AddToFollowsDictionary(event1, event2, duration);
        }

        private void AddToFollowsDictionary(SuperEventRow event1, SuperEventRow event2, TimeSpan duration)
        {
            var key = SuperFollowPair.GenerateKey(event1.Activity, event2.Activity);
            // TryGetValue leaves pair null for a missing key, so the first occurrence creates and
            // registers the pair before its duration is added.
            _FollowDictionary.TryGetValue(key, out SuperFollowPair pair);
            if (pair == null)
            {
                pair = new SuperFollowPair(event1.Activity, event2.Activity);
                _FollowDictionary.Add(key, pair);
            }
            pair.AddEventPair(duration, event1, event2);
        }

        /// <summary>
        /// Add the event pair to the indeterminate pair list dictionary.
        /// Presorted in case sensitive order, that is "A" &lt; "a"
        /// </summary>
        /// <param name="event1"></param>
        /// <param name="event2"></param>
        private void AddToIndeterminateList(SuperEventRow event1, SuperEventRow event2)
        {
            var key = SuperIndeterminatePair.GenerateKey(event1.Activity, event2.Activity);
            _IndeterminateDictionary.TryGetValue(key, out SuperIndeterminatePair pair);
            if (pair == null)
            {
                pair = new SuperIndeterminatePair(event1.Activity, event2.Activity);
                _IndeterminateDictionary.Add(key, pair);
            }
            pair.AddEventPair(event1, event2);
        }

        /// <summary>
        /// Some templates are capable of selecting simultaneous events that occur at different times and use the start of the day to mark the start date of the event
        /// It assumes that is a lack of precision and not that the events actually occurs at the same time.  This routine will identify such cases and 
        /// calculate a duration between the 2 events by converting their times to use the start date
        /// --but it will not change the dates incase it is not a simultaneous pair an forwarded sequence rules need to be checked
        /// </summary>
        /// <returns></returns>
        public TimeSpan CalcDurationUsingDateIfNeeded(SuperEventRow event1, SuperEventRow event2)
        {
            // Event1's table must be a SuperEventTable or the cast throws, and its time column
            // name is used for both events. A missing column or a value that is not a DateTime
            // comes back as null and throws ArgumentNullException.
            var timecolumnName = ((SuperEventTable)(event1.Table)).TimeColumnName;
            ArgumentNullException.ThrowIfNull(timecolumnName, nameof(timecolumnName));
            var timeNullabeValue1 = event1.GetValue(timecolumnName) as DateTime?;
            ArgumentNullException.ThrowIfNull(timeNullabeValue1, nameof(timeNullabeValue1));
            var timeNullabeValue2 = event2.GetValue(timecolumnName) as DateTime?;
            ArgumentNullException.ThrowIfNull(timeNullabeValue2, nameof(timeNullabeValue2));

            var time1 = timeNullabeValue1.Value;
            var time2 = timeNullabeValue2.Value;
            // If either time is exactly midnight, only the dates are compared. For example, day 3
            // at 00:00 and day 4 at 14:30 give 1 day rather than 1 day 14.5 hours, and two events
            // on the same date give zero.
            if (time1.TimeOfDay == TimeSpan.Zero || time2.TimeOfDay == TimeSpan.Zero)
            {
                return time2.Date - time1.Date;
            }

            return time2 - time1;
        }
    }
}
