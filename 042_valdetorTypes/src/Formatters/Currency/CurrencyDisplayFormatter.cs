/*
 * Sends a boxed value to whichever typed currency Format overload matches its runtime type
 * (double, decimal or float). Subclasses supply the actual currency text for each of the three
 * types.
 */
namespace valdetor.Types.Formatters.Currency
{
    public abstract class CurrencyDisplayFormatter : BaseDisplayFormatter, IDisplayFormatter<decimal>, IDisplayFormatter<double>
    {
        public abstract string Format(decimal value);

        public abstract string Format(double value);

        public abstract string Format(float value);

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
                    case float f:
                        return Format(f);
                }
            }

            // Values reach this line when the base validity check fails or when they are none of
            // the three numeric types, for example a boxed int.
            return _defaultFormatter.Format(value);
        }
    }
}
