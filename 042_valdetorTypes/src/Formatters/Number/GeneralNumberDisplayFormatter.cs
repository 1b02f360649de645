/*
 * Formats numbers in plain form without group separators. Integers use their default ToString.
 * Float, double and decimal go through FormatNumericToString, which sets the allowed decimals from
 * the magnitude; float and double are converted to decimal first unless they cannot be
 * represented.
 */
using System;

namespace valdetor.Types.Formatters.Number
{
    public class GeneralNumberDisplayFormatter : NumberDisplayFormatter
    {
        public override string Format(int value)
        {
            return value.ToString();
        }

        public override string Format(short value)
        {
            return value.ToString();
        }

        public override string Format(long value)
        {
            return value.ToString();
        }

        public override string Format(float value)
        {
            // NaN, the infinities and magnitudes at or above decimal.MaxValue would make
            // Convert.ToDecimal throw, so they use the type's own ToString instead.
            if (float.IsNaN(value) || float.IsInfinity(value) || Math.Abs(value) >= (float)decimal.MaxValue)
            {
                return value.ToString();
            }
            return FormatNumericToString(Convert.ToDecimal(value));
        }

        public override string Format(double value)
        {
            // The same guard applies to double before its conversion to decimal.
            if (double.IsNaN(value) || double.IsInfinity(value) || Math.Abs(value) >= (double)decimal.MaxValue)
            {
                return value.ToString();
            }
            return FormatNumericToString(Convert.ToDecimal(value));
        }

        public override string Format(decimal value)
        {
            return FormatNumericToString(value);
        }

        private static string FormatNumericToString(Decimal value)
        {
            var absoluteValue = Math.Abs(value);

            int precision;
            if (absoluteValue >= 10)            // e.g., 10, 123.45 → 1 decimal
            {
                precision = 1;
            }
            else if (absoluteValue >= 1)        // 1 to <10 → 2 decimals
            {
                precision = 2;
            }
            else if (absoluteValue >= 0.1m)       // 0.1 to <1 → 3 decimals
            {
                precision = 3;
            }
            else if (absoluteValue >= 0.01m)      // 0.01 to <0.1 → 4 decimals
            {
                precision = 4;
            }
            else                                   // < 0.01 → 5 decimals
            {
                precision = 5;
            }

            // Each "#" allows one decimal and drops trailing zeros. For example, 123.456 → "0.#" →
            // "123.5"; 5 → "0.##" → "5"; 0.0123 → "0.####" → "0.0123"; 0.000001 → "0.#####" → "0".
            var formatString = "0." + new string('#', precision);
            return value.ToString(formatString); ;
        }
    }
}
