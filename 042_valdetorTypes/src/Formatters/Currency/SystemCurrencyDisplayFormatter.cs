/*
 * Formats decimal, double and float with the standard "C" pattern, which takes the currency
 * symbol, its placement and the decimal digits from the current culture.
 */
using System.Globalization;

namespace valdetor.Types.Formatters.Currency
{
    public class SystemCurrencyDisplayFormatter : CurrencyDisplayFormatter
    {
        public override string Format(decimal value)
        {
            // The output follows the thread's current culture at call time, so 5m shows as "$5.00"
            // under en-US but differently under other cultures.
            return value.ToString("C", CultureInfo.CurrentCulture);
        }

        public override string Format(double value)
        {
            return value.ToString("C", CultureInfo.CurrentCulture);
        }

        public override string Format(float value)
        {
            return value.ToString("C", CultureInfo.CurrentCulture);
        }
    }
}
