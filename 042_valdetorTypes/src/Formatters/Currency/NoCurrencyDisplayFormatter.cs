/*
 * Formats decimal, double and float with the standard "N2" pattern in the current culture: group
 * separators, exactly two decimals and no currency symbol, e.g. 1234.5 → "1,234.50" under en-US.
 */
namespace valdetor.Types.Formatters.Currency
{
    public class NoCurrencyDisplayFormatter : CurrencyDisplayFormatter
    {
        public override string Format(decimal value)
        {
            return value.ToString("N2");
        }

        public override string Format(double value)
        {
            return value.ToString("N2");
        }

        public override string Format(float value)
        {
            return value.ToString("N2");
        }
    }
}
