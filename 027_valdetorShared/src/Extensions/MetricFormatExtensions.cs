using System.Globalization;

namespace valdetor.Shared.Extensions;

public static class MetricFormatExtensions
{
    private static readonly string[] Prefixes = { "", "k", "M", "G", "T", "P", "E" };

    /// <summary>
    /// The value shortened with a metric prefix and the given decimals: 1234 gives "1k" (0
    /// decimals) or "1.2k" (1 decimal), -2500000 gives "-2.5M". A currency symbol goes in front of
    /// the number.
    /// </summary>
    public static string ToStringMetric(this double value, int decimals, string currencySymbol = null)
    {
        var sign = value < 0 ? "-" : "";
        var magnitude = Math.Abs(value);
        var prefix = 0;
        while (prefix < Prefixes.Length - 1 && Math.Round(magnitude, decimals) >= 1000)
        {
            magnitude /= 1000;
            prefix++;
        }

        var number = magnitude.ToString("F" + decimals, CultureInfo.CurrentCulture);
        return $"{sign}{currencySymbol}{number}{Prefixes[prefix]}";
    }
}
