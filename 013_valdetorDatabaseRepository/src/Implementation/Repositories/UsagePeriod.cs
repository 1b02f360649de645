using System;
using System.Globalization;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// The "yyyy-MM" value a usage period is known by, in its one form.
    /// </summary>
    /// <remarks>
    /// All derivations are UTC.
    /// </remarks>
    public static class UsagePeriod
    {
        private const string Format = "yyyy-MM";

        /// <summary>The period a UTC moment falls in.</summary>
        public static string For(DateTime utc)
        {
            // Unspecified Kind is accepted and treated as UTC; only Local is rejected, as no
            // conversion is made.
            if (utc.Kind == DateTimeKind.Local)
            {
                throw new ArgumentException("A usage period is a UTC month; pass a UTC time.", nameof(utc));
            }

            // Invariant culture keeps Gregorian digits, e.g. 2024-03-15 gives "2024-03" under any
            // thread culture.
            return utc.ToString(Format, CultureInfo.InvariantCulture);
        }

        /// <summary>Whether a string is a period in its accepted form.</summary>
        public static bool IsValid(string period)
        {
            // The length check rejects forms like "2024-3" that the parse would otherwise accept,
            // so only the zero-padded seven-character form passes.
            return period != null
                   && period.Length == 7
                   && DateTime.TryParseExact(period, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
        }

        /// <summary>Rejects a string that is not a period.</summary>
        public static void ThrowIfInvalid(string period)
        {
            if (!IsValid(period))
            {
                throw new ArgumentException($"'{period}' is not a usage period; expected the UTC month as 'yyyy-MM'.", nameof(period));
            }
        }

        /// <summary>
        /// The moments a period runs between — the first day, and the
        /// first day of the next, both as UTC.
        /// </summary>
        public static (DateTime Start, DateTime End) BoundsUtc(string period)
        {
            ThrowIfInvalid(period);

            // Parsing "yyyy-MM" gives the first of the month with Kind Unspecified, so it is
            // rebuilt as UTC.
            var start = DateTime.ParseExact(period, Format, CultureInfo.InvariantCulture, DateTimeStyles.None);
            var startUtc = new DateTime(start.Year, start.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            // End is exclusive: "2024-12" gives 2024-12-01 to 2025-01-01, so range checks should
            // use start <= t < end.
            return (startUtc, startUtc.AddMonths(1));
        }
    }
}
