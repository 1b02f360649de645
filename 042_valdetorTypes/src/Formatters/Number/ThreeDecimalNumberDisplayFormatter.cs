/*
 * Formats every supported numeric type with the standard "N3" pattern in the current culture:
 * group separators and exactly three decimals, e.g. 1234 → "1,234.000" and 0.12345 → "0.123" under
 * en-US.
 */
namespace valdetor.Types.Formatters.Number
{
    public class ThreeDecimalNumberDisplayFormatter : NumberDisplayFormatter
    {
        /// <summary>
        /// Integer inputs still show three zero decimals, because "N3" pads any integral value.
        /// </summary>
        public override string Format(int value)
        {
            return value.ToString("N3");
        }

        public override string Format(short value)
        {
            return value.ToString("N3");
        }

        public override string Format(long value)
        {
            return value.ToString("N3");
        }

        public override string Format(float value)
        {
            return value.ToString("N3");
        }

        public override string Format(double value)
        {
            return value.ToString("N3");
        }

        public override string Format(decimal value)
        {
            return value.ToString("N3");
        }
    }
}
