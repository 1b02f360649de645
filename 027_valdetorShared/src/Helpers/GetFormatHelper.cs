using System.Collections.Concurrent;
using System.Globalization;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Shared.Enums;
using valdetor.Shared.Extensions;
using valdetor.Shared.Utils;
using valdetor.Types.Formatters.Number;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;


namespace valdetor.Shared.Helpers;

/// <summary>
/// Formats values by enum member name. The three tenant caches are static, so they live for the
/// process and are shared across requests; an entry changes only through the matching Clear method.
/// </summary>
public static class GetFormatHelper
{
    private static readonly ConcurrentDictionary<Guid, string> _tenantCurrencyCache = new();
    private static readonly ConcurrentDictionary<Guid, string> _tenantCultureCache = new();
    private static readonly ConcurrentDictionary<Guid, string> _tenantDateTimeFormatCache = new();

    /// <summary>
    /// Gets the currency code for a specific tenant from the database.
    /// Uses caching to avoid repeated database queries.
    /// </summary>
    public static string GetTenantCurrencyCode(Guid tenantId)
    {
        if (_tenantCurrencyCache.TryGetValue(tenantId, out var cachedCurrency))
        {
            return cachedCurrency;
        }

        // Only non-empty settings are cached. A missing setting or a failed query returns "USD"
        // uncached, so the next call queries the database again.
        try
        {
            var db = new ValdetorDatabase();
            var currency = db.TenantSettings.GetSettingWithInheritance(tenantId, "BaseCurrency");
            if (!string.IsNullOrEmpty(currency))
            {
                // TryAdd keeps whichever concurrent caller stored first.
                _tenantCurrencyCache.TryAdd(tenantId, currency);
                return currency;
            }
        }
        catch
        {
            // If tenant settings not found, return default
        }

        return "USD";
    }

    /// <summary>
    /// Gets the currency symbol for a currency code
    /// </summary>
    public static string GetCurrencySymbol(string currencyCode)
    {
        // Null, empty, an unmatched code or any exception all yield "$".
        if (string.IsNullOrEmpty(currencyCode)) return "$";

        try
        {
            var cultureInfo = valdetor.Helpers.CultureInfoHelper.GetFromCurrencyCode(currencyCode);
            if (cultureInfo != null)
            {
                var regionInfo = new System.Globalization.RegionInfo(cultureInfo.Name);
                return regionInfo.CurrencySymbol;
            }
        }
        catch
        {
            // Return default if not found
        }

        return "$";
    }

    /// <summary>
    /// Clears the cached currency for a tenant (call when TenantSettings change)
    /// </summary>
    public static void ClearTenantCurrencyCache(Guid tenantId)
    {
        _tenantCurrencyCache.TryRemove(tenantId, out _);
    }

    /// <summary>
    /// Gets the culture code (NumberFormat) for a specific tenant from the database.
    /// Uses caching to avoid repeated database queries.
    /// </summary>
    public static string GetTenantCultureCode(Guid tenantId)
    {
        if (_tenantCultureCache.TryGetValue(tenantId, out var cachedCulture))
        {
            return cachedCulture;
        }

        // Same caching rule as the currency lookup; the "en-US" fallback is not cached.
        try
        {
            var db = new ValdetorDatabase();
            var culture = db.TenantSettings.GetSettingWithInheritance(tenantId, "NumberFormat");
            if (!string.IsNullOrEmpty(culture))
            {
                _tenantCultureCache.TryAdd(tenantId, culture);
                return culture;
            }
        }
        catch
        {
            // If tenant settings not found, return default
        }

        return "en-US";
    }

    /// <summary>
    /// Clears the cached culture for a tenant (call when TenantSettings change)
    /// </summary>
    public static void ClearTenantCultureCache(Guid tenantId)
    {
        _tenantCultureCache.TryRemove(tenantId, out _);
    }

    /// <summary>
    /// Gets the date/time format/culture code for a specific tenant from the database.
    /// Uses caching to avoid repeated database queries.
    /// </summary>
    public static string GetTenantDateTimeFormatCode(Guid tenantId)
    {
        if (_tenantDateTimeFormatCache.TryGetValue(tenantId, out var cachedDateTimeFormat))
        {
            return cachedDateTimeFormat;
        }

        // The value is used as a culture name by the date overloads; the "en-US" fallback is not
        // cached.
        try
        {
            var db = new ValdetorDatabase();
            var dateTimeFormat = db.TenantSettings.GetSettingWithInheritance(tenantId, "DateTimeFormat");
            if (!string.IsNullOrEmpty(dateTimeFormat))
            {
                _tenantDateTimeFormatCache.TryAdd(tenantId, dateTimeFormat);
                return dateTimeFormat;
            }
        }
        catch
        {
            // If tenant settings not found, return default
        }

        return "en-US";
    }

    /// <summary>
    /// Clears the cached date/time format for a tenant (call when TenantSettings change)
    /// </summary>
    public static void ClearTenantDateTimeFormatCache(Guid tenantId)
    {
        _tenantDateTimeFormatCache.TryRemove(tenantId, out _);
    }

    /// <summary>
    /// Returns member name to display name pairs; the keys are what GetFormattedValue parses back.
    /// A null type and bool, string, TimeSpan, byte or any other type get null, meaning no choices.
    /// </summary>
    public static Dictionary<string, string>? GetValidFormats(Type type)
    {
        if (type != null)
        {
            if (type == typeof(bool))
            {
                return null;
            }

            if (type == typeof(string))
            {
                return null;
            }

            if ((type == typeof(decimal)) || (type == typeof(double)) || (type == typeof(float)))
            {
                return GetFloatingFormats();
            }

            if (type == typeof(TimeSpan))
            {
                return null;
            }

            if ((type == typeof(DateTime)) || (type == typeof(DateTimeOffset)))
            {
                return GetDateTimeFormats();
            }

            if (type == typeof(byte))
            {
                return null;
            }

            if ((type == typeof(short)) || (type == typeof(int)) || (type == typeof(long)))
            {
                return GetIntegralFormats();
            }
        }

        return null;
    }

    /// <summary>
    /// Keys follow Enum.GetNames order, which is by underlying value.
    /// </summary>
    private static Dictionary<string, string>? GetFloatingFormats()
    {
        var ret = new Dictionary<string, string>();
        var formats = Enum.GetNames(typeof(EFormatTextFloating));
        foreach (var format in formats)
        {
            var value = (EFormatTextFloating)Enum.Parse(typeof(EFormatTextFloating), format);
            ret.Add(format, value.GetDisplayName());
        }

        return ret;
    }

    private static Dictionary<string, string>? GetIntegralFormats()
    {
        var ret = new Dictionary<string, string>();
        var formats = Enum.GetNames(typeof(EFormatTextIntegral));
        foreach (var format in formats)
        {
            var value = (EFormatTextIntegral)Enum.Parse(typeof(EFormatTextIntegral), format);
            ret.Add(format, value.GetDisplayName());
        }

        return ret;
    }

    private static Dictionary<string, string>? GetDateTimeFormats()
    {
        var ret = new Dictionary<string, string>();
        var formats = Enum.GetNames(typeof(EFormatTextDateTime));
        foreach (var format in formats)
        {
            var value = (EFormatTextDateTime)Enum.Parse(typeof(EFormatTextDateTime), format);
            ret.Add(format, value.GetDisplayName());
        }

        return ret;
    }

    /// <summary>
    /// A value whose type is known only at run time (a dashboard component's data) goes to the
    /// overload for that type; the tenant's culture applies where that overload takes one. A
    /// floating-point number asked for with no format is fixed-point ("F"), as a one-argument call gives.
    /// </summary>
    public static string GetFormattedValue(object value, string? format = null, Guid? tenantId = null) => value switch
    {
        double d => GetFormattedValue(d, format ?? "F", tenantId),
        float f => GetFormattedValue(f, format ?? "F", tenantId),
        decimal m => GetFormattedValue(m, format ?? "F", tenantId),
        DateTime dt => GetFormattedValue(dt, format, tenantId),
        DateTimeOffset dto => GetFormattedValue(dto, format, tenantId),
        long l => GetFormattedValue(l, format),
        int i => GetFormattedValue(i, format),
        short sh => GetFormattedValue(sh, format),
        TimeSpan ts => GetFormattedValue(ts, format),
        bool b => GetFormattedValue(b),
        string str => GetFormattedValue(str, format),
        null => string.Empty,
        _ => value.ToString() ?? string.Empty
    };

    public static string GetFormattedValue(long value, string? format = null)
    {
        // Parsing ignores case and also accepts numeric strings and comma-separated names; a null
        // or unknown format skips to "N0" in the current culture.
        if (Enum.TryParse<EFormatTextIntegral>(format, true, out var formatValue))
        {
            // IsDefined rejects numbers with no member; a combined value whose name contains a
            // comma is not defined but passes anyway and lands in the default branch.
            if ((Enum.IsDefined(typeof(EFormatTextIntegral), formatValue)) || formatValue.ToString().Contains(','))
            {
                switch (formatValue)
                {
                    case EFormatTextIntegral.N0:
                        return new GeneralNumberDisplayFormatter().Format(value);

                    case EFormatTextIntegral.A:
                        return MetricFormatExtensions.ToStringMetric(value, 0);

                    case EFormatTextIntegral.A1:
                        return MetricFormatExtensions.ToStringMetric(value, 1);

                    default:
                        return value.ToString(EnumExtensions.GetEnumName(EFormatTextIntegral.N0));
                }
            }
        }

        return value.ToString("N0");
    }

    public static string GetFormattedValue(short value, string? format = null)
    {
        return GetFormattedValue((long)value, format);
    }

    /// <summary>
    /// Only reached when a format argument is given; one-argument calls bind to the overload
    /// without it.
    /// </summary>
    public static string GetFormattedValue(string value, string? format = null)
    {
        return value;
    }

    public static string GetFormattedValue(int value, string? format = null)
    {
        return GetFormattedValue((long)value, format);
    }

    /// <summary>
    /// One-argument calls get "F"; an explicit null format falls through to the currency fallback
    /// below.
    /// </summary>
    public static string GetFormattedValue(double value, string? format = "F")
    {
        return GetFormattedValue(value, format, null);
    }

    public static string GetFormattedValue(double value, string format, Guid? tenantId)
    {
        // Tenant currency and culture are resolved on every call, before the format is checked,
        // even for branches that use neither.
        var currencyCode = tenantId.HasValue
            ? GetTenantCurrencyCode(tenantId.Value)
            : "USD";

        var culture = tenantId.HasValue
            ? CultureInfo.GetCultureInfo(GetTenantCultureCode(tenantId.Value))
            : CultureInfo.GetCultureInfo("en-US");

        // Same parsing and IsDefined rule as the long overload.
        if (Enum.TryParse<EFormatTextFloating>(format, true, out var formatValue))
        {
            if ((Enum.IsDefined(typeof(EFormatTextFloating), formatValue)) || formatValue.ToString().Contains(','))
            {
                switch (formatValue)
                {
                    case EFormatTextFloating.G:
                        return new GeneralNumberDisplayFormatter().Format(value);

                    case EFormatTextFloating.C0:
                    case EFormatTextFloating.C2:
                        // Both C0 and C2 go through GetFormattedCurrency, whose "C" uses the
                        // matched currency culture's default digit count.
                        return GetFormattedCurrency(currencyCode, value, culture);

                    case EFormatTextFloating.F:
                        // No group separators, culture's default decimals: 1234.5 in en-US gives
                        // "1234.50".
                        return value.ToString(EnumExtensions.GetEnumName(EFormatTextFloating.F), culture);

                    case EFormatTextFloating.P0:
                        return new PercentNumberDisplayFormatter().Format(value);

                    case EFormatTextFloating.A:
                        return MetricFormatExtensions.ToStringMetric(value, 0);

                    case EFormatTextFloating.A1:
                        return MetricFormatExtensions.ToStringMetric(value, 1);

                    case EFormatTextFloating.AC:
                        return MetricFormatExtensions.ToStringMetric(value, 0, GetCurrencySymbol(currencyCode));

                    case EFormatTextFloating.A1C:
                        return MetricFormatExtensions.ToStringMetric(value, 1, GetCurrencySymbol(currencyCode));

                    default:
                        return value.ToString(EnumExtensions.GetEnumName(EFormatTextFloating.G), culture);
                }
            }
        }

        // Unrecognised or null formats give whole-number currency with the number culture's own
        // symbol, not currencyCode.
        return value.ToString("C0", culture);
    }

    public static string GetFormattedValue(decimal value, string? format = null)
    {
        return GetFormattedValue((double)value, format, null);
    }

    public static string GetFormattedValue(decimal value, string format, Guid? tenantId)
    {
        return GetFormattedValue((double)value, format, tenantId);
    }

    public static string GetFormattedValue(float value, string? format = null)
    {
        return GetFormattedValue(value, format, null);
    }

    public static string GetFormattedValue(float value, string format, Guid? tenantId)
    {
        return GetFormattedValue((double)value, format, tenantId);
    }

    /// <summary>
    /// Reads text written in the invariant culture as a value of the given type.
    /// </summary>
    public static object Parse(Type type, string value)
    {
        if (type == typeof(TimeSpan))
            return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Formats a boxed value with the overload of its type; null gives an empty string.
    /// </summary>
    public static string GetFormattedValue(Type type, object value)
    {
        if (value == null)
            return string.Empty;
        return value.GetType() == type ? GetFormattedValue((dynamic)value) : GetFormattedValue((dynamic)Parse(type, value.ToString()));
    }

    public static string GetFormattedValue(TimeSpan value)
    {
        // Use the new formatting helper for consistency
        return FormattingHelper.FormatTimeSpan(value);
    }

    /// <summary>
    /// Only reached when a format argument is given; one-argument calls bind to the overload above.
    /// Both give the same text.
    /// </summary>
    public static string GetFormattedValue(TimeSpan value, string? format = null)
    {
        // Use the new formatting helper for consistency
        return FormattingHelper.FormatTimeSpan(value);
    }

    public static string GetFormattedValue(bool value)
    {
        return value.ToString();
    }

    /// <summary>
    /// Only reached when a format argument is given; one-argument calls bind to the overload
    /// without it.
    /// </summary>
    public static string GetFormattedValue(DateTime value, string? format = null)
    {
        return GetFormattedValue(value, format, null);
    }

    public static string GetFormattedValue(DateTime value, string format, Guid? tenantId)
    {
        var culture = tenantId.HasValue
            ? CultureInfo.GetCultureInfo(GetTenantDateTimeFormatCode(tenantId.Value))
            : CultureInfo.GetCultureInfo("en-US");

        // Parsing ignores case, so the caller's text reaches ToString unchanged, and casing
        // matters for .NET format strings.
        if (Enum.TryParse<EFormatTextDateTime>(format, true, out var formatValue))
        {
            if ((Enum.IsDefined(typeof(EFormatTextDateTime), formatValue)) || formatValue.ToString().Contains(','))
            {
                // The ISO patterns pass no provider, so separators come from the current thread
                // culture; members without a fixed pattern use the format text itself as a .NET
                // format string.
                var text = formatValue switch
                {
                    EFormatTextDateTime.ISODateTime => value.ToString("yyyy-MM-dd HH:mm:ss"),
                    EFormatTextDateTime.ISODate => value.ToString("yyyy-MM-dd"),
                    EFormatTextDateTime.MMMDYYYY => value.ToString("MMM d, yyyy", culture),
                    _ => value.ToString(format, culture)
                };
                return text;
            }
        }

        // Null or unknown formats give the short date pattern of the tenant or en-US culture.
        return value.ToString("d", culture);
    }

    public static string GetFormattedValue(DateTimeOffset value, string? format = null)
    {
        return GetFormattedValue(value, format, null);
    }

    public static string GetFormattedValue(DateTimeOffset value, string? format, Guid? tenantId)
    {
        var culture = tenantId.HasValue
            ? CultureInfo.GetCultureInfo(GetTenantDateTimeFormatCode(tenantId.Value))
            : CultureInfo.GetCultureInfo("en-US");

        if (Enum.TryParse<EFormatTextDateTime>(format, true, out var formatValue))
        {
            if ((Enum.IsDefined(typeof(EFormatTextDateTime), formatValue)) || formatValue.ToString().Contains(','))
            {
                // ISODateTime, ISODate and MMMDYYYY have fixed patterns here; every other defined
                // member passes the format text straight to ToString.
                var text = formatValue switch
                {
                    EFormatTextDateTime.ISODateTime => value.ToString("yyyy-MM-dd HH:mm:ss"),
                    EFormatTextDateTime.ISODate => value.ToString("yyyy-MM-dd"),
                    EFormatTextDateTime.MMMDYYYY => value.ToString("MMM d, yyyy", culture),
                    _ => value.ToString(format, culture)
                };
                return text;
            }
        }

        return value.ToString("d", culture);
    }

    /// <summary>
    /// Uses the current thread culture, unlike the en-US default of the overloads taking a format.
    /// </summary>
    public static string GetFormattedValue(DateTime value)
    {
        return value.ToString("d");
    }

    public static string GetFormattedValue(DateTimeOffset value)
    {
        return value.ToString("d");
    }

    public static string GetFormattedValue(string value)
    {
        return value;
    }

    /// <summary>
    /// Separators always come from en-US.
    /// </summary>
    public static string GetFormattedCurrency(string code, double value)
    {
        return GetFormattedCurrency(code, value, CultureInfo.GetCultureInfo("en-US"));
    }

    /// <summary>
    /// A null culture means en-US. Symbol and digit count come from the first specific culture
    /// whose region uses the given code; separators come from numberFormatCulture.
    /// </summary>
    public static string GetFormattedCurrency(string code, double value, CultureInfo? numberFormatCulture)
    {
        if (numberFormatCulture == null)
        {
            numberFormatCulture = CultureInfo.GetCultureInfo("en-US");
        }

        // The culture list is scanned on every call with no caching; the first match in
        // GetCultures order wins.
        var culturesList = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

        // Loop through all the cultures found
        foreach (var culture in culturesList)
        {
            try
            {
                // Cultures whose RegionInfo cannot be built throw and are skipped by the empty
                // catch.
                var region = new RegionInfo(culture.Name);
                if (code == region.ISOCurrencySymbol)
                {
                    // new CultureInfo gives a writable instance; GetCultureInfo results are
                    // read-only and would throw on these assignments. Pattern 0 puts the symbol
                    // before the number with no space, pattern 2 puts the minus after the symbol:
                    // -1234.5 in EUR with en-US separators gives "€-1,234.50".
                    var info = new CultureInfo(culture.Name)
                    {
                        NumberFormat =
                        {
                            CurrencyPositivePattern = 0,
                            CurrencyNegativePattern = 2,
                            // THE ABOVE 2 PROPERTIES ARE TO DEAL WITH THE STRING CURRENCY REPRESENTATION
                            CurrencyDecimalSeparator = numberFormatCulture.NumberFormat.NumberDecimalSeparator,
                            CurrencyGroupSeparator = numberFormatCulture.NumberFormat.NumberGroupSeparator,
                        }
                    };

                    return string.Format(info, "{0:C}", value);
                }
            }
            catch
            {
            }
        }

        // No culture uses the code, including null or empty: plain number rounded half away from
        // zero, no symbol; 1234.5 in en-US gives "1,234.50".
        return string.Format(numberFormatCulture, "{0:n}", Math.Round(value, 2, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// Uses the passed value to retrieve a string representation of the number rounded to the specified number of significant digits
    /// </summary>
    /// <param name="value">double - value to be processed</param>
    /// <param name="precise">bool - Indicates whether the precision should automatically be increased if the automatic rounding produces "0" values</param>
    /// <param name="significantDigits">int - The number of decimal places overall.  So if precise is set to false, then 25% would be returned if the value was 0.25.  If precise is set to true, the value returned would be 25.00%.  25% has 2 significant digits</param>
    /// <param name="isDecimal">bool - Set to true if the number is arleady a percentage value that should simply be formated as a number, not to be used with the %</param>
    /// <returns>string - formatted percentag value</returns>
    public static string GetFormattedPercentage(double value, bool precise = true, int significantDigits = 2, bool isDecimal = false)
    {
        // precise adds one digit per zero right after the decimal point of the raw value: 0.0025
        // has two, so P4 is used and shows 0.2500 percent; 0.25 keeps P2.
        var digitCount = significantDigits;

        // Invariant text always uses "." as separator; values printed in exponent form, such as
        // 1E-05, contain no "." and get no extra digits.
        var valueArray = value.ToString(CultureInfo.InvariantCulture).Split(".");
        if (precise && (valueArray.Length > 1))
        {
            var precision = valueArray[1].TakeWhile((zero) =>
            {
                return (zero == '0');
            });
            digitCount = digitCount + precision.Count();
        }

        // isDecimal formats a plain number with the same digit count, without multiplying by 100.
        return isDecimal ? value.ToString($"N{digitCount}", CultureInfo.InvariantCulture) : value.ToString($"P{digitCount}", CultureInfo.InvariantCulture);
    }
}
