/*
 * Chooses a unit for a duration by its size and delegates to one of five unit formatters, which
 * the constructor builds once and keeps in readonly fields. A DateTime is first turned into a
 * TimeSpan of its full tick count.
 */
using System;

namespace valdetor.Types.Formatters.Time
{
    public class TimeAutoDisplayFormatter : TimeDisplayFormatter
    {
        private readonly TimeDisplayFormatter _timeInYearsFormatter;
        private readonly TimeDisplayFormatter _timeInDaysFormatter;
        private readonly TimeDisplayFormatter _timeInHoursFormatter;
        private readonly TimeDisplayFormatter _timeInMinutesFormatter;
        private readonly TimeDisplayFormatter _timeInSecondsFormatter;

        public TimeAutoDisplayFormatter()
        {
            _timeInYearsFormatter = new TimeInYearsDisplayFormatter();
            _timeInDaysFormatter = new TimeInDaysDisplayFormatter();
            _timeInHoursFormatter = new TimeInHoursDisplayFormatter();
            _timeInMinutesFormatter = new TimeInMinutesDisplayFormatter();
            _timeInSecondsFormatter = new TimeInSecondsDisplayFormatter();
        }

        public override string Format(DateTime value)
        {

            // Ticks count from the start of the calendar, so any ordinary date becomes a span of
            // many centuries and is formatted in years.
            TimeSpan timespan = new TimeSpan(value.Ticks);
            return this.Format(timespan);
        }

        public override string Format(TimeSpan value)
        {
            // Zero returns the literal "zero". A negative span fails every comparison below and
            // ends in the seconds formatter.
            if (value.Ticks == 0)
            {
                return "zero";
            }

            // The thresholds are strict, so exactly one day is shown in hours as "24 Hours". For
            // example, 90 minutes has TotalHours 1.5 and rounds to "2 Hours", and 400 days goes to
            // the years formatter, which rounds up to "2 Years".
            if (value.TotalDays > 365)
            {
                return _timeInYearsFormatter.Format(value);
            }

            if (value.TotalDays > 1)
            {
                return _timeInDaysFormatter.Format(value);
            }

            if (value.TotalHours > 1)
            {
                return _timeInHoursFormatter.Format(value);
            }

            if (value.TotalMinutes > 1)
            {
                return _timeInMinutesFormatter.Format(value);
            }
            
            return _timeInSecondsFormatter.Format(value);
        }
    }
}
