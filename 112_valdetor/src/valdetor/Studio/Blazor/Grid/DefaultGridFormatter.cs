using System;
using System.Diagnostics.CodeAnalysis;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace valdetor.Studio.Blazor.Grid
{
	/// <summary>
	/// This is the default formatter that gets used when no custom formatter is provided for the grid.
	/// </summary>
	public class DefaultGridFormatter : IGridFormatter
	{

		public string Format(object obj, Type type, string columnName = null) 
		{
			// Null gives an empty string; only a declared double type gets two-decimal formatting,
			// so a double boxed with another or null type is formatted as plain text.
			return obj == null ? "" : (type != null && type.Equals(typeof(double)) ? FormatAsDouble(obj) : FormatAsString(obj));
		}

		private string FormatAsString(object obj)
		{
			var value = obj?.ToString();
			return value == null || string.IsNullOrEmpty(value.ToString())? "" : (value ?? "");
		}

		private string FormatAsDouble(object obj)
		{
			// Round-trips through text with current culture, so unparsable input yields an empty
			// string; 1234.5 shows as "1,234.50" in en-US.
			if (double.TryParse(obj.ToString(), out double value)) {
				return value.ToString("n2");
			}
			return "";
		}
	}
}
