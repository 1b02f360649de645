/*
 * Formats double and decimal with the standard "P1" pattern, which multiplies by 100 and shows one
 * decimal in the current culture, e.g. 0.1234 → "12.3%" under en-US. Format(object) dispatches on
 * the runtime type.
 */
namespace valdetor.Types.Formatters.Percentage
{
    public class PercentageDisplayFormatter : BaseDisplayFormatter, IDisplayFormatter<double>, IDisplayFormatter<decimal>
    {
        public string Format(decimal value)
        {
            return value.ToString("P1");
        }

        public string Format(double value)
        {
            return value.ToString("P1");
        }

        public override string Format(object value)
        {
            if (IsValidType(value))
            {
                switch (value)
                {
                    case double d:
                        return Format(d);
                    case decimal dec:
                        return Format(dec);
                }
            }

            // Float and integer values are not matched above, so they go to _defaultFormatter
            // along with anything the base check rejects.
            return _defaultFormatter.Format(value);
        }
    }
}
