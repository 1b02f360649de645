using System;
using System.Collections.Generic;

namespace valdetor.Types.Formatters.Time
{
    /// <summary>
    /// Writes a time span in the parts given, largest first: "M" months (31 days, as the chart
    /// axes count them), "w" weeks, "d" days, then "h", "m", "s" as a clock; "S" alone gives
    /// milliseconds. The largest part takes the whole rest, so "hm" writes 50 hours as "50:00" and
    /// "dhm" writes 1 day 2.5 hours as "1d 02:30". Anything below the smallest part is dropped.
    /// </summary>
    public class DurationPartsDisplayFormatter : TimeDisplayFormatter
    {
        private static readonly (char Part, long Seconds)[] Units = { ('M', 2678400), ('w', 604800), ('d', 86400), ('h', 3600), ('m', 60), ('s', 1) };

        private readonly string _parts;

        public DurationPartsDisplayFormatter(string parts)
        {
            _parts = parts;
        }

        public override string Format(DateTime value)
        {
            // Uses only the time of day, as the other time formatters do.
            return Format(value.TimeOfDay);
        }

        public override string Format(TimeSpan value)
        {
            if (_parts == "S")
            {
                return $"{value.TotalMilliseconds:0} ms";
            }

            long rest = (long)value.Duration().TotalSeconds;
            var days = new List<string>();
            var clock = new List<string>();
            foreach (var (part, seconds) in Units)
            {
                if (_parts.IndexOf(part) < 0)
                {
                    continue;
                }

                long count = rest / seconds;
                rest %= seconds;
                if (seconds >= 86400)
                {
                    days.Add($"{count}{part}");
                }
                else
                {
                    clock.Add($"{count:00}");
                }
            }

            if (clock.Count > 0)
            {
                days.Add(string.Join(":", clock));
            }

            return (value < TimeSpan.Zero ? "-" : "") + string.Join(" ", days);
        }
    }
}
