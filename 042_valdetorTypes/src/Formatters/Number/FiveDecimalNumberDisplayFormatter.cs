/*
 * Formats every supported numeric type with the standard "N5" pattern in the current culture:
 * group separators and exactly five decimals, e.g. 1234 → "1,234.00000" and 0.123456 → "0.12346"
 * under en-US.
 */
namespace valdetor.Types.Formatters.Number
{
    public class FiveDecimalNumberDisplayFormatter : NumberDisplayFormatter
    {
        /// <summary>
        /// Integer inputs still show five zero decimals, because "N5" pads any integral value.
        /// </summary>
        public override string Format(int value)
        {
            return value.ToString("N5");
        }

        public override string Format(short value)
        {
            return value.ToString("N5");
        }

        public override string Format(long value)
        {
            return value.ToString("N5");
        }

        public override string Format(float value)
        {
            return value.ToString("N5");
        }

        public override string Format(double value)
        {
            return value.ToString("N5");
        }

        public override string Format(decimal value)
        {
            return value.ToString("N5");
        }
    }
}
