/*
 * Narrows the base formatter to DateTime: Format(object) checks IsValidType, unboxes the value and
 * calls the subclass's typed Format, and sends anything else to _defaultFormatter.
 */
using System;

namespace valdetor.Types.Formatters.Date
{
    public abstract class DateDisplayFormatter : BaseDisplayFormatter, IDisplayFormatter<System.DateTime>
    {
        public abstract string Format(DateTime date);

        public override string Format(object value)
        {
            if (IsValidType(value))
            {
                System.DateTime d = (System.DateTime)value;
                return Format(d);
            }

            return _defaultFormatter.Format(value);
        }

        public override bool IsValidType(object value)
        {
            // Both the base check and the exact type test must pass, so a DateTimeOffset is
            // rejected here.
            return base.IsValidType(value) && value is System.DateTime;
        }
    }
}
