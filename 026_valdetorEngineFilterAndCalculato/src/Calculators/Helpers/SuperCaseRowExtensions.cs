/*
 * Extension methods that measure time within one case's events. They measure from the first event
 * of one activity to the last event of another, either exactly or by calendar date. They also
 * measure between an activity's event time and a date read from one of its columns. A final method
 * tests whether an activity carries a non-null attribute. Lookups use exact activity-name
 * equality.
 */
using valdetor.Engine.Model.Super;
using System;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Helpers
{
    public static class SuperCaseRowExtensions
    {
        public static TimeSpan DateTimeDuration(this SuperCaseRow caseRow, string _startActivityName, string _endActivityName)
        {
            // With LINQ's First, no matching event raises InvalidOperationException instead of
            // returning null, so the caller sees that exception for a missing activity.
            SuperEventRow start = caseRow.Events.First(e => e.Activity == _startActivityName);

            if (start == null)
            {
                throw new ArgumentException($"Invalid {_startActivityName}");
            }

            // Last picks the latest matching event in sequence order. If it comes before the start
            // event, the returned span is negative.
            SuperEventRow end = caseRow.Events.Last(e => e.Activity == _endActivityName);

            if (end == null)
            {
                throw new ArgumentException($"Invalid {_endActivityName}");
            }

            return end.Time - start.Time;
        }
        public static TimeSpan DateDuration(this SuperCaseRow caseRow, string _startActivityName, string _endActivityName)
        {
            SuperEventRow start = caseRow.Events.First(e => e.Activity == _startActivityName);

            if (start == null)
            {
                throw new ArgumentException($"Invalid {_startActivityName}");
            }

            SuperEventRow end = caseRow.Events.Last(e => e.Activity == _endActivityName);

            if (end == null)
            {
                throw new ArgumentException($"Invalid {_endActivityName}");
            }

            // Taking Date drops the time of day. An event at 23:00 followed by one at 01:00 the
            // next morning gives one day here, but two hours from DateTimeDuration.
            return end.Time.Date - start.Time.Date;
        }
        public static TimeSpan DateDurationBetweenActivityAndColumn(this SuperCaseRow caseRow, string _activityName, string _columnName)
        {
            SuperEventRow evt = caseRow.Events.First(e => e.Activity == _activityName);

            if (evt == null)
            {
                throw new ArgumentException($"Invalid {_activityName}");
            }

            // The column value is read from the first event of the activity, not from any other
            // event in the case.
            var columnDate = evt.GetValue(_columnName);

            if (columnDate == null)
            {
                throw new ArgumentException($"Invalid value for {_columnName}");
            }

            // Positive when the column's date falls before the activity's date; both sides are
            // reduced to whole calendar days.
            return evt.Time.Date - columnDate.Date;
        }
        public static TimeSpan DateDurationBetweenColumnAndActivity(this SuperCaseRow caseRow, string _columnName, string _activityName)
        {
            SuperEventRow evt = caseRow.Events.First(e => e.Activity == _activityName);

            if (evt == null)
            {
                throw new ArgumentException($"Invalid {_activityName}");
            }

            var columnDate = evt.GetValue(_columnName);

            if (columnDate == null)
            {
                throw new ArgumentException($"Invalid value for {_columnName}");
            }

            // The opposite sign of DateDurationBetweenActivityAndColumn: positive when the
            // column's date is after the activity's date.
            return columnDate.Date - evt.Time.Date;
        }

        /// <summary>
        /// Check if an activity has an attribute with a non-null value
        /// </summary>
        public static bool ActivityAtributeHasValue(this SuperCaseRow caseRow, string activityName, string attributeName)
        {
            // Returns false when the activity never occurs, and true if at least one of its events
            // has the attribute set.
            return caseRow.Events.Any(e => e.Activity == activityName && e.GetValue(attributeName) != null);
        }
    }
}
