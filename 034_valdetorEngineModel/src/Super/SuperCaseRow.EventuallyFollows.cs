/*
 * Answers ordering questions about one case's events, using the Events sequence in its stored
 * order. EventuallyFollows narrows events to the two activities, optionally splitting them by the
 * value of a second attribute, and passes each occurrence of the first activity to
 * IsThereAFollower, which scans only the later entries of that narrowed array. SameDates and
 * SameTimes bucket the two activities' events by calendar date or by exact Time and report whether
 * any bucket holds both activities.
 */
using System;
using System.Linq;

namespace valdetor.Engine.Model.Super
{
        public sealed partial class SuperCaseRow : SuperRow
        {
                public bool EventuallyFollows(string attributeName, string activityFirst, string activityFollows, string compareAttributeName, bool useDateIfOneNoTime = false)
                {
                        // Without a compare attribute, all events of the case form one sequence;
                        // otherwise the test runs separately within each group and succeeds if any
                        // one group passes.
                        if (compareAttributeName == null)
                        {
                                // Keeps only events whose attribute value matches either activity,
                                // preserving Events order, so positions in this array reflect
                                // relative order.
                                var relevantArray = Events.Select(e => new
                                {
                                        e = e,
                                        value = e.GetValue(attributeName)
                                })
                                .Where(a => a.value == activityFirst || a.value == activityFollows)
                                .Select(a => a.e)
                                .ToArray();

                                // The last entry is skipped because nothing can follow it; for
                                // example, with [A, B], i = 0 finds A and the follower search
                                // starts at index 1.
                                for (int i = 0; i < relevantArray.Length - 1; i++)
                                {
                                        var first = relevantArray[i];

                                        if (first.GetValue(attributeName) == activityFirst && IsThereAFollower(first, i + 1, activityFollows, relevantArray, attributeName, useDateIfOneNoTime))
                                                return true;

                                }
                                return false;
                        }

                        // The keys of the GroupBy are the distinct compare values, including a
                        // null key for events whose value is missing or not a string.
                        var groupValues = Events.Select(e => new
                        {
                                e = e,
                                groupValue = e.GetValue(compareAttributeName) as string
                        })
                        .GroupBy(a => a.groupValue, a => a.e)
                        .Select(grp => grp.Key).ToArray();

                        for (int j = 0; j < groupValues.Length; j++)
                        {
                                var groupValue = groupValues[j];

                                // The same filter as the ungrouped case, restricted to events
                                // carrying this group's compare value.
                                var relevantArray = Events.Where(e => (e.GetValue(compareAttributeName) as string == groupValue)
                                        && (e.GetValue(attributeName) == activityFirst || e.GetValue(attributeName) == activityFollows))

                                        .ToArray();

                                for (int i = 0; i < relevantArray.Length - 1; i++)
                                {
                                        var first = relevantArray[i];

                                        if (first.GetValue(attributeName) == activityFirst && IsThereAFollower(first, i + 1, activityFollows, relevantArray, attributeName, useDateIfOneNoTime))
                                                return true;
                                }
                        }

                        return false;
                }

                public bool SameDates(string activityFirst, string activityFollows)
                {
                        // The count check alone is not enough, because two events of the same
                        // activity on one day also reach two; the distinct-activity test requires
                        // both activities on that date. If both names are equal, this is always
                        // false.
                        return Events.Where(e => e.Activity == activityFirst || e.Activity == activityFollows)
                                .GroupBy(e => e.Time.Date)
                                .Where(grp => grp.Count() >= 2)
                                .Select(grp => new { grp = grp, distinctActivities = grp.ToArray().Select(e => e.Activity).Distinct() })
                                .Where(a => a.distinctActivities.Count() > 1)
                                .Select(a => a.grp)
                                .Any();
                }

                public bool SameTimes(string activityFirst, string activityFollows)
                {
                        // Groups by the full Time value, so events only match when their
                        // timestamps are exactly equal, not merely on the same day.
                        return Events.Where(e => e.Activity == activityFirst || e.Activity == activityFollows)
                                .GroupBy(e => e.Time)
                                .Where(grp => grp.Count() >= 2)
                                .Select(grp => new { grp = grp, distinctActivities = grp.ToArray().Select(e => e.Activity).Distinct() })
                                .Where(a => a.distinctActivities.Count() > 1)
                                .Select(a => a.grp)
                                .Any();
                }

                public static bool IsThereAFollower(SuperEventRow startEvent, int index, string activityFollows, SuperEventRow[] relevantArray, string attributeName, bool useDateIfOneNoTime)
                {
                        for (int i = index; i < relevantArray.Length; i++)
                        {
                                var field = relevantArray[i];
                                // A candidate that SameTime reports as simultaneous with the start
                                // event does not count, and the scan moves on to later entries
                                // instead.
                                if (field.GetValue(attributeName) == activityFollows && !(SameTime(startEvent, field, useDateIfOneNoTime)))
                                        return true;
                        }
                        return false;
                }
        }
}
