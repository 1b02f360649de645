/*
 * Turns enum values into readable text by reading the DisplayAttribute on the value's enum field,
 * falling back to the plain ToString() name when there is no field, no attribute or an empty text.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel.DataAnnotations;

namespace valdetor.Shared.Extensions
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum enumValue)
        {
            // GetMember finds no field for a combined flags value or an undefined number such as
            // 3, so fieldInfo is null and "3" is returned.
            var fieldInfo = enumValue.GetType().GetMember(enumValue.ToString()).FirstOrDefault();
            var description = fieldInfo?.GetCustomAttribute<DisplayAttribute>()?.GetDescription();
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
            try
            {
                var fieldInfo = enumValue.GetType().GetMember(enumValue.ToString()).FirstOrDefault();

                var description = fieldInfo?.GetCustomAttribute<DisplayAttribute>()?.GetName();
                if (string.IsNullOrEmpty(description))
                    description = enumValue.ToString();
                return description;
            }
            catch (Exception)
            {
                // Only GetDisplayName catches exceptions, for example from GetName, and falls back
                // to the value's name.
                return $"{enumValue}";
            }
        }
    }
}
