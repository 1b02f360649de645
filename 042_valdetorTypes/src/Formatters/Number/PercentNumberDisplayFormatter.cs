using System;

namespace valdetor.Types.Formatters.Number
{
    /// <summary>
    /// Formats data in the presentation style formatting. This will do the necessary multiplication by 100 so the 
    /// percentage is presented correctly.
    /// The numbers of decimal places will be dynamically adjusted since the typical sort of data we deal with is very
    /// small percentages.
    /// Size of data, then sets the number of decimal places.
    /// </summary>
    public class PercentNumberDisplayFormatter : NumberDisplayFormatter
    {
        /// <summary>
        /// Integer inputs are rejected with NotSupportedException, so an int reaching this
        /// formatter throws.
        /// </summary>
        public override string Format(int value)
        {
            throw new NotSupportedException();
        }

        public override string Format(short value)
        {
            throw new NotSupportedException();
        }

        public override string Format(long value)
        {
            throw new NotSupportedException();
        }

        public override string Format(float value)
        {
            var formatString = GenerateFormatString(value);
            return value.ToString(formatString);
        }

        public override string Format(double value)
        {
            var formatString = GenerateFormatString(value);
            return value.ToString(formatString);
        }

        /// <summary>
        /// Picks the percent decimals from the size of the percentage, so smaller values get more
        /// decimals.
        /// </summary>
        private static string GenerateFormatString(double value)
        {
            string formatString = "P";
            // Scaled by 100 to match what "P" displays, so 0.05 becomes 5 and uses P1, which gives
            // 5.0 %.
            var tempValue = 100 * System.Math.Abs(value);

            // Bounds are strict, so exactly 10 % uses P1 rather than P0.
            if (tempValue > 10)
            {
                formatString = "P0";
            }
            else if (tempValue > 1)
            {
                formatString = "P1";
            }
            else if (tempValue > 0.1)
            {
                formatString = "P2";
            }
            else if (tempValue > 0.01)
            {
                formatString = "P3";
            }
            else if (tempValue > 0.001)
            {
                formatString = "P4";
            }
            // At or below 0.001 % the bare "P" is used, which takes the culture's default percent
            // decimals.
            return formatString;
        }

        public override string Format(decimal value)
        {
            // Converted to double only to choose the format string. The decimal value itself is
            // what gets formatted.
            var formatString = GenerateFormatString((double)(decimal)value);
            return value.ToString(formatString);
        }
    }
}
