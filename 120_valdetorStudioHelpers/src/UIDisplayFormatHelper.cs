/*
 * Picks a display formatter for a value by its runtime type and uses it to turn the value into UI
 * text in a chosen culture. The culture is the caller's locale name if one is given, else the
 * current culture. When a tenant is given, its date-time format code, if set, serves as the
 * culture for DateTime values only. Both ConvertDisplayText overloads and the two-argument
 * GetDefaultFormatter all lead into the three-argument GetDefaultFormatter.
 */
using valdetor.Shared.Helpers;
using valdetor.Types.Formatters;
using System.Globalization;

namespace valdetor.Studio.Helpers
{
	/// <summary>
	/// UI Display Format Helper for Converting the data to the string representation for UI Display
	/// </summary>
	public static class UIDisplayFormatHelper
	{
		/// <summary>
		/// Convert the passed value into the default displayed format for UI display
		/// </summary>
		/// <param name="value">value to be displayed</param>
		/// <param name="local">string representation of Locale value. For example: "en-US" or "fr-CH". If left empty in current culture will be used</param>
		/// <returns>UI display ready string representation of the value</returns>
		public static string ConvertDisplayText(object value, string local)
		{
			// Same as the tenant overload with no tenant, so DateTime values use the locale
			// culture.
			var defaultFormatter = GetDefaultFormatter(value, local);

			return defaultFormatter.Format(value); ;
		}

		/// <summary>
		/// Convert the passed value into the default displayed format for UI display with tenant-specific date time format
		/// </summary>
		/// <param name="value">value to be displayed</param>
		/// <param name="local">string representation of Locale value. For example: "en-US" or "fr-CH". If left empty in current culture will be used</param>
		/// <param name="tenantId">tenant ID to retrieve DateTimeFormat preference from database</param>
		/// <returns>UI display ready string representation of the value</returns>
		public static string ConvertDisplayText(object value, string local, Guid? tenantId)
		{
			// With a tenant id, each call asks GetFormatHelper for the tenant's date-time format
			// before a formatter is chosen.
			var defaultFormatter = GetDefaultFormatter(value, local, tenantId);

			return defaultFormatter.Format(value); ;
		}

		/// <summary>
		/// Get the default formatter to be used on the UI
		/// </summary>
		/// <param name="value">value to be displayed</param>
		/// <param name="local">string representation of Locale value. For example: "en-US" or "fr-CH". If left empty in current culture will be used</param>
		/// <returns>UI display ready string representation of the value</returns>
		public static IDisplayFormatter GetDefaultFormatter(object value, string local)
		{
			return GetDefaultFormatter(value, local, null);
		}

		/// <summary>
		/// Get the default formatter to be used on the UI with tenant-specific date time format
		/// </summary>
		/// <param name="value">value to be displayed</param>
		/// <param name="local">string representation of Locale value. For example: "en-US" or "fr-CH". If left empty in current culture will be used</param>
		/// <param name="tenantId">tenant ID to retrieve DateTimeFormat preference from database</param>
		/// <returns>UI display ready string representation of the value</returns>
		public static IDisplayFormatter GetDefaultFormatter(object value, string local, Guid? tenantId)
		{
			// This pattern will ensure CurrentCulture does not default to "" or "en-US", and fall back to the system locale setting on the server if necessary
			var uiCulture = CultureInfo.CurrentCulture;
			// If we were given a specific language (i.e be passed by the caller) use it instead
			if (!string.IsNullOrWhiteSpace(local))
			{
				// An unknown locale name makes the CultureInfo constructor throw
				// CultureNotFoundException rather than fall back.
				uiCulture = new CultureInfo(local);
			}

			// Use tenant DateTimeFormat for date/time formatters if tenantId is provided
			CultureInfo dateCulture = uiCulture;
			if (tenantId.HasValue)
			{
				// The code is used as a culture name, e.g. "de-DE" would make dates follow that
				// culture while text and numbers keep uiCulture; null or whitespace leaves
				// dateCulture equal to uiCulture.
				string? tenantDateFormat = GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value);
				if (!string.IsNullOrWhiteSpace(tenantDateFormat))
				{
					dateCulture = new CultureInfo(tenantDateFormat);
				}
			}

			// A null value has no type and falls through to the Text formatter.
			Type? valueType = value?.GetType();
			if (valueType != null)
			{
				// Matching is on exact runtime type, so unlisted types such as Byte, UInt32 or
				// DateTimeOffset end at Text; a boxed nullable arrives as its underlying type and
				// matches normally.
				if (valueType == typeof(String))
				{
					return DisplayFormatterFactory.CreateFormatter(DisplayFormat.Text,
						new DisplayFormatterOption() { Culture = uiCulture });
				}
				if (valueType == typeof(Boolean))
				{
					return DisplayFormatterFactory.CreateFormatter(DisplayFormat.TrueFalse,
						new DisplayFormatterOption() { Culture = uiCulture });
				}
				if (valueType == typeof(DateTime))
				{
					return DisplayFormatterFactory.CreateFormatter(DisplayFormat.DateAndTime,
						new DisplayFormatterOption() { Culture = dateCulture });
				}
				if (valueType == typeof(TimeSpan))
				{
					return DisplayFormatterFactory.CreateFormatter(DisplayFormat.Time,
						new DisplayFormatterOption() { Culture = uiCulture });
				}
				// All six numeric types share one Number formatter; e.g. 3.5m with local "fr-CH"
				// gets a Number formatter using the fr-CH culture.
				if (valueType == typeof(Int32) || valueType == typeof(Int16) || valueType == typeof(Int64)
				 || valueType == typeof(Single) || valueType == typeof(Double) || valueType == typeof(Decimal))
				{
					return DisplayFormatterFactory.CreateFormatter(DisplayFormat.Number,
						new DisplayFormatterOption() { Culture = uiCulture });
				}
			}
			// Unsupported type, fall back to no formatting
			return DisplayFormatterFactory.CreateFormatter(DisplayFormat.Text,
				new DisplayFormatterOption() { Culture = uiCulture });
		}
	}
}
