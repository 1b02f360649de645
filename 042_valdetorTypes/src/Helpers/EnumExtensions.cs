/*
 * Turns enum values into text from their Display attribute, falling back to the value's own name
 * when there is no attribute, no text, or no single matching member, as with combined flags.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace valdetor.Types.Helpers
{
	public static class EnumExtensions
	{
		public static string GetDescription(this Enum enumValue)
		{
			var description = enumValue.GetType().GetMember(enumValue.ToString())
				.FirstOrDefault()?.GetCustomAttribute<DisplayAttribute>()?.GetDescription();

			if (string.IsNullOrEmpty(description))
				description = enumValue.ToString();

			return description;
		}

		public static string GetEnumName(this Enum enumValue)
		{
			return $"{enumValue}";
		}

		public static string GetDisplayName(this Enum enumValue)
		{
			// Any exception while resolving the name, such as from a resource lookup, falls back
			// to the plain name.
			try
			{
				var description = enumValue.GetType().GetMember(enumValue.ToString())
				.FirstOrDefault()?.GetCustomAttribute<DisplayAttribute>()?.GetName();

				if (string.IsNullOrEmpty(description))
					description = enumValue.ToString();

				return description;
			}
			catch (Exception)
			{
				return $"{enumValue}";
			}
		}
	}
}
