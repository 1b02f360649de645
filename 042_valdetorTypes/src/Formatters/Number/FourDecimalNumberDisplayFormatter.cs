/*
 * Formats every supported numeric type with the standard "N4" pattern in the current culture:
 * group separators and exactly four decimals, e.g. 1234 → "1,234.0000" and 0.123456 → "0.1235"
 * under en-US.
 */
namespace valdetor.Types.Formatters.Number
{
    public class FourDecimalNumberDisplayFormatter : NumberDisplayFormatter
    {
        /// <summary>
        /// Integer inputs still show four zero decimals, because "N4" pads any integral value.
        /// </summary>
        public override string Format(int value)
        {
            return value.ToString("N4");
        }

        public override string Format(short value)
        {
            return value.ToString("N4");
        }

        public override string Format(long value)
        {
            return value.ToString("N4");
        }

        public override string Format(float value)
        {
            return value.ToString("N4");
        }

        public override string Format(double value)
        {
            return value.ToString("N4");
        }

        public override string Format(decimal value)
        {
            return value.ToString("N4");
        }
    }
}
