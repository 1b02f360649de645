namespace valdetor.Types.Formatters.Number
{
    /// <summary>
    /// This formatter will return the absolute (positive) value of any number, essentially removing the sign (+/-) from the value but keeping the number itself
    /// Data is then formatted taking that into account
    /// </summary>
    public class AbsoluteNumberDisplayFormatter : NumberDisplayFormatter
    {
        /// <summary>
        /// Math.Abs throws OverflowException for int.MinValue. The same applies to short and long
        /// at their minimum values.
        /// </summary>
        public override string Format(int value)
        {
            int positive = System.Math.Abs(value);
            // The general formatter prints integers as they are, without group separators.
            return new GeneralNumberDisplayFormatter().Format(positive);
        }

        public override string Format(short value)
        {
            short positive = System.Math.Abs(value);
            return new GeneralNumberDisplayFormatter().Format(positive);
        }

        public override string Format(long value)
        {
            long positive = System.Math.Abs(value);
            return new GeneralNumberDisplayFormatter().Format(positive);
        }

        public override string Format(float value)
        {
            float positive = System.Math.Abs(value);
            return new GeneralNumberDisplayFormatter().Format(positive);
        }

        public override string Format(double value)
        {
            // For double and decimal, the general formatter's scale-based precision is applied
            // after removing the sign.
            var positive = System.Math.Abs(value);
            return new GeneralNumberDisplayFormatter().Format(positive);
        }

        public override string Format(decimal value)
        {
            var positive = System.Math.Abs(value);
            return new GeneralNumberDisplayFormatter().Format(positive);
        }
    }
}
