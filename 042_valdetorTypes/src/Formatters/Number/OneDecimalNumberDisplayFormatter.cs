/*
 * Formats every supported numeric type with the standard "N1" pattern in the current culture:
 * group separators and exactly one decimal, e.g. 1234 → "1,234.0" and 0.96 → "1.0" under en-US.
 */
namespace valdetor.Types.Formatters.Number
{
    public class OneDecimalNumberDisplayFormatter : NumberDisplayFormatter
    {
        /// <summary>
        /// Integer inputs still show one zero decimal, because "N1" pads any integral value.
        /// </summary>
        public override string Format(int value)
        {
            return value.ToString("N1");
        }

        public override string Format(short value)
        {
            return value.ToString("N1");
        }

        public override string Format(long value)
        {
            return value.ToString("N1");
        }

        public override string Format(float value)
        {
            return value.ToString("N1");
        }

        public override string Format(double value)
        {
            return value.ToString("N1");
        }

        public override string Format(decimal value)
        {
            return value.ToString("N1");
        }
    }
}
