using System;
using System.Collections.Generic;

namespace valdetor.Engine.Model.Super
{
    /// <summary>
    /// A SuperEventRowComparer object.
    /// </summary>
    public class SuperEventRowComparer : IComparer<SuperEventRow>
    {
        /// <summary>
        /// When false, events are ordered by time only and the expected order is ignored.
        /// </summary>
        private readonly bool _hasExpectedOrder;
        private readonly bool _useStartTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="SuperEventRowComparer"/> class.
        /// </summary>
        /// <param name="hasExpectedOrder">if set to <c>true</c> [has expected order].</param>
        /// <param name="useStartTime">if set to <c>true</c> [use start time].</param>
        public SuperEventRowComparer(bool hasExpectedOrder, bool useStartTime)
        {
            _hasExpectedOrder = hasExpectedOrder;
            _useStartTime = useStartTime;
        }

        /// <summary>
        /// Compares the order between to rows, this function is used by the sort algorithm to sort the event rows. This function
        /// uses the time and the expected order if it's configured to sort events based on the expected order.
        /// </summary>
        /// <param name="x">The first event</param>
        /// <param name="y">The second event</param>
        /// <returns>
        /// Return an int which indicates if the first event is before, after or in the expected order with the second event.
        /// </returns>
        public int Compare(SuperEventRow x, SuperEventRow y)
        {
            ArgumentNullException.ThrowIfNull(x, "x");
            ArgumentNullException.ThrowIfNull(y, "y");

            DateTime xTime;
            DateTime yTime;

            if (_useStartTime)
            {
                // Sorting by start time requires every event to have one; a missing value throws
                // during the sort.
                ArgumentNullException.ThrowIfNull(x.StartTime, "x.StartTime");
                ArgumentNullException.ThrowIfNull(y.StartTime, "y.StartTime");
                xTime = x.StartTime!.Value;
                yTime = y.StartTime!.Value;
            }
            else
            {
                xTime = x.TimeRaw;
                yTime = y.TimeRaw;
            }

            return CompareCanonical(xTime, yTime, x.ExpectedOrder, y.ExpectedOrder, _hasExpectedOrder);
        }

        /// <summary>
        /// Single source of truth for ordering two events, used by <see cref="Compare"/>.
        /// </summary>
        public static int CompareCanonical(DateTime xTime, DateTime yTime, float xExpectedOrder, float yExpectedOrder, bool hasExpectedOrder)
        {
            if (!hasExpectedOrder)
            {
                return xTime.CompareTo(yTime);
            }

            // A timestamp exactly at midnight is taken as a date without a time part.
            bool xIsDate = xTime.TimeOfDay != TimeSpan.Zero;
            bool yIsDate = yTime.TimeOfDay != TimeSpan.Zero;

            // When both are timed or both are date-only, time decides first and expected order
            // only breaks exact ties.
            if (xIsDate == yIsDate)
            {
                int retValue = xTime.CompareTo(yTime);

                if (retValue == 0)
                {
                    retValue = xExpectedOrder.CompareTo(yExpectedOrder);
                }
                return retValue;
            }

            // When one is date-only and the other is timed, only the calendar day is compared, and
            // on the same day expected order decides. For example, a date-only event with order 1
            // sorts before a 09:00 event with order 2 on that day.
            int dateRetValue = xTime.Date.CompareTo(yTime.Date);

            if (dateRetValue == 0)
            {
                return xExpectedOrder.CompareTo(yExpectedOrder);
            }

            return dateRetValue;
        }
    }
}
