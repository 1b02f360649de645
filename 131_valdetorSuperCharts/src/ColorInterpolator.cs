using System;
using System.Globalization;

namespace valdetor.SuperCharts
{
    /// <summary>
    /// Linear interpolation between two hex colours for heat maps: value at min gives minColor,
    /// value at max gives maxColor, values between are mixed channel by channel.
    /// </summary>
    public static class ColorInterpolator
    {
        /// <summary>
        /// Returns "#rrggbb". Values outside [min, max] are clamped; when min equals max the
        /// result is minColor. Colours are "#rrggbb" or "rrggbb".
        /// </summary>
        public static string GetColor(decimal value, decimal min, decimal max, string minColor, string maxColor)
        {
            var from = Parse(minColor);
            var to = Parse(maxColor);
            decimal t = max == min ? 0m : (value - min) / (max - min);
            t = Math.Clamp(t, 0m, 1m);

            int Mix(int a, int b) => (int)Math.Round(a + (b - a) * t, MidpointRounding.AwayFromZero);
            return $"#{Mix(from.r, to.r):x2}{Mix(from.g, to.g):x2}{Mix(from.b, to.b):x2}";
        }

        private static (int r, int g, int b) Parse(string color)
        {
            var hex = (color ?? throw new ArgumentNullException(nameof(color))).TrimStart('#');
            if (hex.Length != 6)
            {
                throw new FormatException($"'{color}' is not a #rrggbb colour.");
            }
            return (int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber),
                    int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber),
                    int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber));
        }
    }
}
