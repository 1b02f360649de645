using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Builds every date, time and date-time format string once in the static constructor and hands out
/// the shared arrays, so callers must not modify the arrays returned by the GetCached and
/// GetPriority methods.
/// </summary>
public class DateTimeFormatHelper
{
    /// <summary>
    /// Base date formats - each hyphen will be replaced with each separator
    /// This generates all permutations of date/month/year
    /// </summary>
    private static readonly List<string> BaseDateFormats = new List<string>
    {
        // Numeric only formats - with hyphens that will be replaced by separators
        "yyyy-M-d", "yy-M-d",         // ISO format year first
        "d-M-yyyy", "d-M-yy",         // European format day first
        "M-d-yyyy", "M-d-yy",         // Middle-endian format month first

        // Month-first formats (June 19, 2001)
        "MMMM d, yyyy", "MMM d, yyyy",

        // Day-first month formats (19 June 2001)
        "d-MMMM-yyyy", "d-MMM-yyyy",
        "MMMM-d-yyyy", "MMM-d-yyyy",   // Will be split by separators
        "yyyy-MMMM-d", "yyyy-MMM-d",   // Will be split by separators

        "d-MMMM-yy", "d-MMM-yy",
        "MMMM-d-yy", "MMM-d-yy",   // Will be split by separators
        "yy-MMMM-d", "yy-MMM-d"   // Will be split by separators
    };

    /// <summary>
    /// Date/month separators to use
    /// </summary>
    private static readonly List<string> Separators = new List<string> { "-", "/", " ", ".", "," };

    /// <summary>
    /// Alternate separators for time components
    /// </summary>
    private static readonly string[] AlternateTimeSeparators = new[] { "." };

    /// <summary>
    /// Cached date formats - generated once at class initialization
    /// </summary>
    private static readonly string[] CachedDateFormats;

    /// <summary>
    /// Cached time formats - generated once at class initialization
    /// </summary>
    private static readonly string[] CachedTimeFormats;

    /// <summary>
    /// Cached date-time combinations - generated once at class initialization
    /// </summary>
    private static readonly string[] CachedDateTimeFormats;

    /// <summary>
    /// High-priority date formats - combined with the priority time formats at class initialization
    /// </summary>
    private static readonly string[] PriorityDateFormats = new string[]
    {
        "yyyy-MM-dd", "yyyy-M-d",           // Common numeric ISO formats
        "yyyy/MM/dd", "yyyy/M/d",           // Common numeric ISO formats with slashes
        "dd-MM-yyyy", "d-M-yyyy",           // Common numeric European format
        "dd/MM/yyyy", "d/M/yyyy",           // Common numeric European format with slashes
        "dd.MM.yyyy", "d.M.yyyy",           // Common numeric European format with dots
        "MM-dd-yyyy", "M-d-yyyy",           // Common numeric US format
        "MM/dd/yyyy", "M/d/yyyy",           // Common numeric US format with slashes
        "yyyy-MM-d", "yyyy-M-dd",           // Mixed formats
        "dd-MM-yy", "d-M-yy",               // Mixed format - 2 digit year
        "MM-dd-yy", "M-d-yy"                // Mixed format - 2 digit year
    };

    /// <summary>
    /// High-priority time formats - these will be used with the PriorityDateFormats
    /// </summary>
    private static readonly string[] PriorityTimeFormats = new string[]
    {
        "HH:mm:sszzz",                // Common with timezone offset
        "HH:mm:ss.fffzzz",            // Milliseconds with offset
        "HH:mm:ss.ffffffzzz",         // Microseconds with offset
        "HH:mm:ss.fffffffzzz",        // 7 digits of precision with offset

        "HH:mm:ss",                   // 24-hour format with seconds
        "HH:mm:ss.fff",               // 24-hour with milliseconds
        "HH:mm:ss.ffffff",            // 24-hour with microseconds
        "HH:mm:ss.fffffff",           // 24-hour with 7 digits of precision

        "HH:mm",                      // 24-hour compact format
        "H:m:s",                      // 24-hour single digit format
        "H:m",                        // 24-hour minimal format

        "HH.mm.ss",                   // 24-hour with dots separator
        "HH.mm"                       // 24-hour with dots, no seconds
    };

    /// <summary>
    /// Cached combined high-priority date-time formats
    /// </summary>
    private static readonly string[] CachedPriorityDateTimeFormats;

    /// <summary>
    /// Culture info for formatting and parsing
    /// </summary>
    public CultureInfo _cultureInfo { get; set; }

    // Static constructor to generate formats once at application startup
    static DateTimeFormatHelper()
    {
        // Generate formats once at class initialization
        CachedDateFormats = GenerateDateFormatsInternal();

        // Generate time formats and their variants
        CachedTimeFormats = ExpandTimeSeparatorVariants(GetTimeFormatsInternal());

        // Generate date-time combinations
        CachedDateTimeFormats = GenerateDateTimeCombinationsInternal(
            CachedDateFormats, CachedTimeFormats);

        // Generate high-priority date-time formats from the priority formats
        CachedPriorityDateTimeFormats = GenerateDateTimeCombinationsInternal(
            PriorityDateFormats, PriorityTimeFormats);
    }

    /// <summary>
    /// The culture is used only by ShowPossibleDateFormat; the static format lists do not depend on
    /// it.
    /// </summary>
    public DateTimeFormatHelper(CultureInfo cultureInfo)
    {
        _cultureInfo = cultureInfo;
    }

    /// <summary>
    /// Internal method to generate date formats
    /// </summary>
    private static string[] GenerateDateFormatsInternal()
    {
        // Each hyphenated base format yields five entries, one per separator, so "d-M-yyyy"
        // becomes "d-M-yyyy", "d/M/yyyy", "d M yyyy", "d.M.yyyy" and "d,M,yyyy". The list order
        // follows BaseDateFormats, then Separators.
        var formats = new List<string>();

        foreach (var baseFormat in BaseDateFormats)
        {
            // If the format contains a hyphen, replace each separator
            if (baseFormat.Contains('-'))
            {
                // Replace swaps every hyphen, so both separators in a format always match; mixed
                // forms such as "d/M-yyyy" are never produced.
                foreach (var separator in Separators)
                {
                    var format = baseFormat.Replace("-", separator);
                    formats.Add(format);
                }
            }
            else
            {
                // Add formats without hyphens as they are
                formats.Add(baseFormat);
            }
        }

        return formats.ToArray();
    }

    /// <summary>
    /// Expands time formats with their separator variants
    /// </summary>
    private static string[] ExpandTimeSeparatorVariants(string[] timeFormats)
    {
        // Each original format is kept ahead of its variants, so "HH:mm:ss" is followed by
        // "HH.mm.ss". Only the variant is checked for duplicates; the original is always added.
        var expandedFormats = new List<string>();

        foreach (var format in timeFormats)
        {
            expandedFormats.Add(format);

            // Create variants with different separators if needed
            if (format.Contains(':'))
            {
                foreach (var separator in AlternateTimeSeparators)
                {
                    // This replaces every colon, including any inside a literal, so
                    // "H:m:s.fffffff" becomes "H.m.s.fffffff".
                    var variant = format.Replace(":", separator);
                    if (!expandedFormats.Contains(variant))
                    {
                        expandedFormats.Add(variant);
                    }
                }
            }
        }

        return expandedFormats.ToArray();
    }

    /// <summary>
    /// Gets the list of time formats - internal implementation
    /// </summary>
    private static string[] GetTimeFormatsInternal()
    {
        // The dotted variants of these come from ExpandTimeSeparatorVariants, so adding a colon
        // format here also adds its dotted form.
        return new string[]
        {
            "H:m", "H:m:s",
            "h:m tt", "h:m:s tt",
            "h:m:s.fffffff tt",
            "H:m:s.fffffff",  // Hour in 24-h format with minutes, seconds, and fractions
            "H:m:s.fffffff zzz",  // Hour in 24-h format with minutes, seconds, and fractions
            "H:m:s.fffffff Z",  // Hour in 24-h format with minutes, seconds, and fractions

            // Base formats
            "HH:mm", "HH:mm:ss", "HH:mm:ss.fff", "HH:mm:ss.ffffff", "HH:mm:ss.fffffff",

            // 12-hour clock formats
            "hh:mm tt", "hh:mm:ss tt",
            "hh:mm:ss.fff tt",

            // Timezone offset formats
            "HH:mm:ss.fff zzz", "HH:mm:ss.fff Z",

            // 12-hour clock with timezone offset
            "hh:mm:ss.fff zzz",
            "hh:mm:ss.fff Z"
        };
    }

    /// <summary>
    /// Generates combinations of date and time formats - internal implementation
    /// </summary>
    private static string[] GenerateDateTimeCombinationsInternal(string[] dateFormats, string[] timeFormats)
    {
        // "o" is always the first entry. Each date and time pair then adds four entries, so the
        // result holds 1 + 4 × dates × times formats; for the 20 priority dates and 13 priority
        // times that is 1 + 4 × 260 = 1041.
        var combinations = new List<string>();

        // ISO 8601 format is useful for universal date/time interchange
        combinations.Add("o"); // ISO 8601 format

        // Date + Time combinations with different separators
        foreach (var dateFormat in dateFormats)
        {
            // When the time format already ends in "Z" or "zzz", the added "Z" suffix gives forms
            // like "...Z Z" or "...zzzZ"; these are still added.
            foreach (var timeFormat in timeFormats)
            {
                // Date + Space + Time formats
                combinations.Add(dateFormat + " " + timeFormat);

                // Date + T + Time formats (ISO-like)
                combinations.Add(dateFormat + "T" + timeFormat);

                // Date + Space + Time + 'Z' suffix for UTC
                combinations.Add(dateFormat + " " + timeFormat + "Z");

                // Date + T + Time + Z for ISO-like UTC
                combinations.Add(dateFormat + "T" + timeFormat + "Z");
            }
        }

        return combinations.ToArray();
    }

    /// <summary>
    /// Gets all cached time formats with their variants
    /// </summary>
    public static string[] GetCachedTimeFormats()
    {
        return CachedTimeFormats;
    }

    /// <summary>
    /// Returns all cached date formats without time components
    /// For time handling, use the separate time format methods
    /// </summary>
    public static string[] GetCachedDateFormats()
    {
        return CachedDateFormats;
    }

    /// <summary>
    /// Returns combined date-time formats for parsing
    /// </summary>
    public static string[] GetCachedDateTimeFormats()
    {
        return CachedDateTimeFormats;
    }

    /// <summary>
    /// Returns the high-priority date formats used for initial parsing attempts
    /// </summary>
    public static string[] GetPriorityDateFormats()
    {
        return PriorityDateFormats;
    }

    /// <summary>
    /// Returns the high-priority combined date-time formats
    /// </summary>
    public static string[] GetPriorityDateTimeFormats()
    {
        return CachedPriorityDateTimeFormats;
    }

    /// <summary>
    /// Gets a list of time formats including variants - now uses cached values
    /// </summary>
    public static List<string> GetSupportedTimeFormats()
    {
        // Return cached time formats as a list
        return new List<string>(CachedTimeFormats);
    }

    /// <summary>
    /// Generates a list of common date/time formats - now uses cached values
    /// </summary>
    public static List<string> GenerateDateTimeFormats()
    {
        // Return cached date formats as a list
        return new List<string>(CachedDateFormats);
    }

    /// <summary>
    /// Formats a DateTime with the specified format
    /// </summary>
    public static string GetDateTime(string format)
    {
        // This uses the local clock and the current thread culture, so the output changes with the
        // host settings.
        var now = DateTime.Now;
        var text = now.ToString(format);
        return text;
    }

    /// <summary>
    /// Outputs examples of all possible date formats
    /// </summary>
    public string ShowPossibleDateFormat()
    {
        var result = new StringBuilder();

        // Use a sample date: January 5, 2020
        var sampleDate = new DateTime(2020, 1, 5);

        // The heading goes to the console, not into the returned text.
        Console.WriteLine("These are the possible date formats using the " + _cultureInfo.NativeName + " culture");

        foreach (var format in GenerateDateTimeFormats())
        {
            // The sample date has a one-digit day and month, so a d-versus-dd difference shows up.
            // "d-M-yyyy" in the invariant culture gives "5-1-2020", and the extra examples give
            // "05-1-2020" and "5-01-2020".
            result.Append($"{format} - Example(s): {sampleDate.ToString(format, _cultureInfo)}");

            if (ContainsSingleCharacter(format, 'd'))
            {
                // Replace doubles every 'd', so a format that holds both "d" and "dd" would become
                // "dd" and "dddd".
                result.Append($", {sampleDate.ToString(format.Replace("d", "dd"), _cultureInfo)}");
            }

            if (ContainsSingleCharacter(format, 'M'))
            {
                result.Append($", {sampleDate.ToString(format.Replace("M", "MM"), _cultureInfo)}");
            }

            result.AppendLine();
        }

        return result.ToString();
    }

    /// <summary>
    /// Checks if a string contains a specific character only once, surrounded by other characters
    /// </summary>
    public static bool ContainsSingleCharacter(string format, char lookFor)
    {
        // Returns true when at least one occurrence is not next to another of the same character.
        // "d MMM" is true for 'd' and false for 'M'; an empty string gives false.
        for (var i = 0; i < format.Length; i++)
        {
            if (format[i] == lookFor)
            {
                var charBefore = i == 0 || format[i - 1] != lookFor;
                var charAfter = i == format.Length - 1 || format[i + 1] != lookFor;

                if (charBefore && charAfter)
                {
                    return true;
                }
            }
        }

        return false;
    }


    /// <summary>
    /// US English Culture (en-US)
    /// </summary>
    public static CultureInfo GetUsCulture()
    {
        // Each call creates a new CultureInfo instance; an unknown name would throw
        // CultureNotFoundException.
        return new CultureInfo("en-US");
    }

    /// <summary>
    /// Portuguese (Portugal) Culture (pt-PT)
    /// </summary>
    public static CultureInfo GetPortugalCulture()
    {
        return new CultureInfo("pt-PT");
    }

    /// <summary>
    /// Brazilian Portuguese Culture (pt-BR)
    /// </summary>
    public static CultureInfo GetBrazilianPortuguese()
    {
        return new CultureInfo("pt-BR");
    }

    /// <summary>
    /// Spanish (Spain) Culture (es-ES)
    /// </summary>
    public static CultureInfo GetSpainCulture()
    {
        return new CultureInfo("es-ES");
    }

    /// <summary>
    /// Danish (Denmark) Culture (da-DK)
    /// </summary>
    public static CultureInfo GetDenmarkCulture()
    {
        return new CultureInfo("da-DK");
    }

    /// <summary>
    /// Dutch (Netherlands) Culture (nl-NL)
    /// </summary>
    public static CultureInfo GetNetherlandsCulture()
    {
        return new CultureInfo("nl-NL");
    }

    /// <summary>
    /// German (Germany) Culture (de-DE)
    /// </summary>
    public static CultureInfo GetGermanyCulture()
    {
        return new CultureInfo("de-DE");
    }

    /// <summary>
    /// Turkish (Turkey) Culture (tr-TR)
    /// </summary>
    public static CultureInfo GetTurkishCulture()
    {
        return new CultureInfo("tr-TR");
    }

    /// <summary>
    /// Colombian Spanish Culture (es-CO)
    /// </summary>
    public static CultureInfo GetColombianCulture()
    {
        return new CultureInfo("es-CO");
    }
}
