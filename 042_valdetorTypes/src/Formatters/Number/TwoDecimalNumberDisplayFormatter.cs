/*
 * Formats every supported numeric type with the standard "N2" pattern in the current culture:
 * group separators and exactly two decimals, e.g. 1234 → "1,234.00" and 0.456 → "0.46" under
 * en-US.
 */
namespace valdetor.Types.Formatters.Number
{
    public class TwoDecimalNumberDisplayFormatter : NumberDisplayFormatter
    {
        /// <summary>
        /// Integer inputs still show two zero decimals, because "N2" pads any integral value.
        /// </summary>
        public override string Format(int value)
        {
            return value.ToString("N2");
        }

        public override string Format(short value)
        {
            return value.ToString("N2");
        }

        public override string Format(long value)
        {
            return value.ToString("N2");
        }

        public override string Format(float value)
        {
            return value.ToString("N2");
        }

        public override string Format(double value)
        {
            return value.ToString("N2");
        }

        public override string Format(decimal value)
        {
            return value.ToString("N2");
        }
    }
}
