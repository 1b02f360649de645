using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.Model.Super
{
    /// <summary>
    /// Represents a supe case row.
    /// Implements the <see cref="valdetor.Engine.Model.Super.SuperRow" />
    /// Implements the <see cref="System.IEquatable{valdetor.Engine.Model.Super.SuperCaseRow}" />
    /// </summary>
    /// <seealso cref="valdetor.Engine.Model.Super.SuperRow" />
    /// <seealso cref="System.IEquatable{valdetor.Engine.Model.Super.SuperCaseRow}" />
    public sealed partial class SuperCaseRow : SuperRow, IEquatable<SuperCaseRow>
    {
        /// <summary>
        /// Gets the event value as case value.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="activityNames">The activity names.</param>
        /// <param name="selectionType">Type of the selection.</param>
        /// <returns>System.Object.</returns>
        [SuppressMessage("Style", "IDE0045:Convert to conditional expression", Justification = "Increased readability")]
        public object GetEventValueAsCaseValue(string columnName, string[] activityNames, EventSelectionType selectionType)
        {
            // A null activity list yields null for every selection type, before any event is read.
            if (activityNames == null)
                return null;

            if (selectionType == EventSelectionType.First)
            {
                // Events whose value in the column is null are skipped, so this returns the first
                // event of a listed activity that actually carries a value. It is not the first
                // event of that activity. First and Last both rely on the order of Events.
                var eventAttribute = Events.Where(p => activityNames.Contains(p.Activity) && p.GetValue(columnName) != null).FirstOrDefault();

                if (eventAttribute != null)
                    return eventAttribute.GetValue(columnName);

                return null;
            }

            if (selectionType == EventSelectionType.Last)
            {
                // Skips null values the same way, so an activity whose last event is empty reports
                // an earlier value instead.
                var eventAttribute = Events.Where(p => activityNames.Contains(p.Activity) && p.GetValue(columnName) != null).LastOrDefault();
                if (eventAttribute != null)
                    return eventAttribute.GetValue(columnName);

                return null;
            }

            if (selectionType == EventSelectionType.Sum)
            {
                // Each non-null value is unboxed with a (double) cast. This only succeeds when the
                // stored object is a boxed double. A boxed int or decimal throws
                // InvalidCastException. If no listed event has a value, the result is null rather
                // than 0.
                var values = Events.Where(row => activityNames.Contains(row.Activity)).Select(row => new { row, value = row.GetValue(columnName) }).Where(a => a.value != null).Select(a => (double)a.value).ToArray();
                if (values.Any())
                    return SuperStatistics.Sum(values);

                return null;
            }

            if (selectionType == EventSelectionType.Average)
            {
                // Returns null, not NaN, when no listed event has a value, because Mean is never
                // called on an empty array.
                var values = Events.Where(row => activityNames.Contains(row.Activity)).Select(row => new { row, value = row.GetValue(columnName) }).Where(a => a.value != null).Select(a => (double)a.value).ToArray();
                if (values.Any())
                    return SuperStatistics.Mean(values);

                return null;
            }

            if (selectionType == EventSelectionType.Min)
            {
                // Same filtering and cast rules as Sum. For example, values 3, null and 7 give 3.
                var values = Events.Where(row => activityNames.Contains(row.Activity)).Select(row => new { row, value = row.GetValue(columnName) }).Where(a => a.value != null).Select(a => (double)a.value).ToArray();
                if (values.Any())
                    return SuperStatistics.Min(values);

                return null;
            }

            if (selectionType == EventSelectionType.Max)
            {
                // For example, values 3, null and 7 give 7.
                var values = Events.Where(row => activityNames.Contains(row.Activity)).Select(row => new { row, value = row.GetValue(columnName) }).Where(a => a.value != null).Select(a => (double)a.value).ToArray();
                if (values.Any())
                    return SuperStatistics.Max(values);

                return null;
            }

            // Any selection type other than the six above returns null.
            return null;
        }

        /// <summary>
        /// Aggregates the event values.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="selectionType">Type of the selection.</param>
        /// <returns>System.Object.</returns>
        [SuppressMessage("Style", "IDE0045:Convert to conditional expression", Justification = "Increased readability")]
        public object AggregateEventValues(string columnName, EventSelectionType selectionType)
        {
            if (selectionType == EventSelectionType.First)
            {
                // Considers every activity. Unlike GetEventValueAsCaseValue, there is no activity
                // filter here.
                var eventAttribute = Events.Where(p => p.GetValue(columnName) != null).FirstOrDefault();

                if (eventAttribute != null)
                    return eventAttribute.GetValue(columnName);

                return null;
            }

            if (selectionType == EventSelectionType.Last)
            {
                var eventAttribute = Events.Where(p => p.GetValue(columnName) != null).LastOrDefault();
                if (eventAttribute != null)
                    return eventAttribute.GetValue(columnName);

                return null;
            }

            if (selectionType == EventSelectionType.Sum)
            {
                // This query is evaluated twice, once by Count() and once by Sum(), so GetValue
                // runs twice per event. The (double) cast applies here too.
                var values = Events.Where(p => p.GetValue(columnName) != null);
                if (values != null && values.Count() > 0)
                    return values.Sum(p => (double)p.GetValue(columnName));

                return null;
            }

            if (selectionType == EventSelectionType.Average)
            {
                // The guard prevents Average from throwing InvalidOperationException on an empty
                // sequence.
                var values = Events.Where(p => p.GetValue(columnName) != null);
                if (values != null && values.Count() > 0)
                    return values.Average(p => (double)p.GetValue(columnName));

                return null;
            }

            if (selectionType == EventSelectionType.Min)
            {
                // The guard prevents Min from throwing on an empty sequence.
                var values = Events.Where(p => p.GetValue(columnName) != null);
                if (values != null && values.Count() > 0)
                    return values.Min(p => (double)p.GetValue(columnName));

                return null;
            }

            if (selectionType == EventSelectionType.Max)
            {
                // The guard prevents Max from throwing on an empty sequence.
                var values = Events.Where(p => p.GetValue(columnName) != null);
                if (values != null && values.Count() > 0)
                    return values.Max(p => (double)p.GetValue(columnName));

                return null;
            }

            // Any selection type other than the six above returns null.
            return null;
        }

        /// <summary>
        /// Gets the latest or earlies activity time.
        /// </summary>
        /// <param name="activityName">Name of the activity.</param>
        /// <param name="selectionType">Type of the selection.</param>
        /// <returns>DateTime.</returns>
        public DateTime? GetFirstOrLastActivityTime(string activityName, EventSelectionType selectionType)
        {
            // Every type other than First, including Sum or Average, falls through to the latest
            // time.
            if (selectionType == EventSelectionType.First)
                return GetFirstActivityTime(activityName);
            else
                return GetLatestActivityTime(activityName);
        }

        /// <summary>
        /// Gets the earlies activity time.
        /// </summary>
        /// <param name="activityName">Name of the activity.</param>
        /// <returns>DateTime.</returns>
        public DateTime? GetFirstActivityTime(string activityName)
        {
            // Matches the activity by exact, case-sensitive string equality. Returns null when the
            // case has no such event.
            var ef = Events.
                Where(p => p.Activity == activityName).
                FirstOrDefault();

            if (ef != null)
                return ef.Time;

            return null;
        }

        /// <summary>
        /// Gets the latest activity time.
        /// </summary>
        /// <param name="activityName">Name of the activity.</param>
        /// <returns>DateTime.</returns>
        public DateTime? GetLatestActivityTime(string activityName)
        {
            // Takes the last matching event in the order of Events. This is not necessarily the
            // greatest time.
            var ef = Events.
                Where(p => p.Activity == activityName).
                LastOrDefault();

            if (ef != null)
                return ef.Time;

            return null;
        }

        /// <summary>
        /// Gets the first or last activity.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="eventValue">The event value.</param>
        /// <param name="selectionType">Type of the selection.</param>
        /// <returns>SuperEventRow.</returns>
        public SuperEventRow GetFirstOrLastActivity(string columnName, string eventValue, EventSelectionType selectionType)
        {
            SuperEventRow result = null;

            if (selectionType == EventSelectionType.First)
            {
                // GetValue returns object, so this == compares an object with a string. Events
                // whose column value is null match a null eventValue.
                result = Events
                    .Select(e => new { e, getEventValue = e.GetValue(columnName) })
                    .Where(a => a.getEventValue == eventValue)
                    .Select(a => a.e)
                    .FirstOrDefault();
            }
            else if (selectionType == EventSelectionType.Last)
            {
                result = Events
                    .Select(e => new { e, getEventValue = e.GetValue(columnName) })
                    .Where(a => a.getEventValue == eventValue)
                    .Select(a => a.e)
                    .LastOrDefault();
            }

            // Selection types other than First and Last return null.
            return result;
        }


        /// <summary>
        /// Gets the first or last event attribute value.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="activityName">Name of the activity.</param>
        /// <param name="selectionType">Type of the selection.</param>
        /// <returns>System.Object.</returns>
        public object GetFirstOrLastEventAttributeValue(string columnName, string activityName, EventSelectionType selectionType)
        {
            SuperEventRow result = null;

            // Events whose column value is null are excluded. An activity whose only events lack
            // the value therefore gives null.
            var query = Events.
                Select(e => new { e, eventValue = e.GetValue(columnName) }).
                Where(a => a.e.Activity == activityName && a.eventValue != null).
                Select(a => a.e);

            // Selection types other than First and Last leave the result null.
            if (selectionType == EventSelectionType.First)
                result = query.FirstOrDefault();
            else if (selectionType == EventSelectionType.Last)
                result = query.LastOrDefault();

            // Reads the value again from the selected event. The filter above guarantees it was
            // non-null when queried.
            if (result != null)
                return result.GetValue(columnName);

            return null;
        }

        /// <summary>
        /// Gets the first or last event.
        /// </summary>
        /// <param name="activityName">Name of the activity.</param>
        /// <param name="selectionType">Type of the selection.</param>
        /// <returns>SuperEventRow.</returns>
        public SuperEventRow GetFirstOrLastEvent(string activityName, EventSelectionType selectionType)
        {
            SuperEventRow result = null;

            // Unlike GetFirstOrLastEventAttributeValue, this does not require any column value.
            var query = Events.Where(e => e.Activity == activityName);

            // Selection types other than First and Last return null.
            if (selectionType == EventSelectionType.First)
                result = query.FirstOrDefault();
            else if (selectionType == EventSelectionType.Last)
                result = query.LastOrDefault();

            return result;
        }

        /// <summary>
        /// Gets the first or last activity where the value is not null.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="selectionType">Type of the selection.</param>
        /// <returns>SuperEventRow.</returns>
        public SuperEventRow GetFirstOrLastActivityNotNull(string columnName, EventSelectionType selectionType, string preferedActivityName = null)
        {
            SuperEventRow result = null;
            // Stays null when no preferred activity is given, which forces the fallback query
            // below.
            IEnumerable<SuperEventRow> query = null;

            //try to return a preferedActivity first
            if (!string.IsNullOrEmpty(preferedActivityName))
            {
                query = Events
                .Select(e => new { e, getEventValue = e.GetValue(columnName) })
                .Where(a => a.getEventValue != null && (preferedActivityName == a.e.Activity))
                .Select(a => a.e);
            }

            //if no prefered activity found return query
            if (query == null || !query.Any())
            {
                // Reached when no preferred name is given, or when the preferred activity has no
                // event with a non-null value in the column. The fallback then takes any activity
                // with a non-null value.
                query = Events
                .Select(e => new { e, getEventValue = e.GetValue(columnName) })
                .Where(a => a.getEventValue != null)
                .Select(a => a.e);
            }

            // Selection types other than First and Last return null even when matching events
            // exist.
            if (selectionType == EventSelectionType.First)
                result = query.FirstOrDefault();
            else if (selectionType == EventSelectionType.Last)
                result = query.LastOrDefault();

            return result;
        }

        /// <summary>
        /// Compares TimeRaw rather than Time. Neither row may be null.
        /// </summary>
        private static bool SameTime(SuperEventRow superEventRow1, SuperEventRow superEventRow2, bool useDateIfOneNoTime)
        {
            // If one of the date time has not been set (is only a date )
            if (useDateIfOneNoTime)
            {
                // A time of day of exactly midnight is taken to mean that only a date was
                // recorded. In that case only the calendar days are compared. For example,
                // midnight and 14:30 on the same day count as the same time. This also applies to
                // an event that genuinely happened at midnight.
                if (superEventRow1.TimeRaw.TimeOfDay == TimeSpan.Zero || superEventRow2.TimeRaw.TimeOfDay == TimeSpan.Zero)
                    return superEventRow1.TimeRaw.Date == superEventRow2.TimeRaw.Date;
            }

            // Without the date-only rule, an exact match down to the tick is required.
            return superEventRow1.TimeRaw == superEventRow2.TimeRaw;
        }

        /// <summary>
        /// Determines if two actiities Directly follow one an other.
        /// Two activities follow one an other if
        /// 1) both activities are present in the case row and the first happens before the second
        /// 2) both activities are present in the case row and they occured at the same time in the case
        /// 3) either
        ///      a) the last activity specified occurs at the same time, or later than the fist activity in the case row and
        ///      b) there is no activity in the case row between the fist and second activity where the activity time is between the times of the fist and second activity
        /// Having two events at the exact same time is counted as two events occurring in the case on "item at a time".
        /// </summary>
        /// <param name="activityName1">String identifying the ID of the first activity</param>
        /// <param name="activityName2">String identifying the ID of the second activity</param>
        /// <returns>True if the activites follow, false if they do not.</returns>
        public Boolean DirectlyFollows(string activityName1, string activityName2)
        {
            // The activity column name comes from the log this row belongs to. Without a log, the
            // overload below cannot be called.
            SuperLog log = GetLog();
            if (log == null)
                throw new ArgumentNullException("log == null");
            // Fails early with ArgumentNullException when the event table has no activity column.
            if (log.EventTable.ActivityColumnName == null)
                throw new ArgumentNullException("log.EventTable.ActivityColumnName == null");

            // Passes null and false as the last two arguments of the full overload.
            return DirectlyFollows(log.EventTable.ActivityColumnName, activityName1, activityName2, null, false);
        }
    }
}
