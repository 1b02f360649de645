/*
 * Base for formatters that accept both DateTime and TimeSpan. Format(object) applies the base
 * validity check, dispatches on the runtime type to the matching abstract overload, and sends
 * anything else to _defaultFormatter.
 */
using System;

namespace valdetor.Types.Formatters.Time
{
    public abstract class TimeDisplayFormatter : BaseDisplayFormatter, IDisplayFormatter<DateTime>, IDisplayFormatter<TimeSpan>
    {
        public abstract string Format(DateTime value);

        public abstract string Format(TimeSpan value);

        public override string Format(object value)
        {
            if (IsValidType(value))
            {
                switch (value)
                {
                    case DateTime dt:
                        return Format(dt);
                    case TimeSpan ts:
                        return Format(ts);
                }
            }

            return _defaultFormatter.Format(value);
        }
    }
}
