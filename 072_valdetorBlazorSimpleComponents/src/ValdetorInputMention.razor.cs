/*
 * Adds enum extension methods that read the DisplayAttribute on an enum member, falling back to
 * the value's ToString text when the attribute gives no text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace valdetor.Blazor.SimpleComponents
{
    internal static class Extensions
    {
        /// <summary>
        /// Looks up the member named by ToString. A combined flags value such as "A, B" names no
        /// member, so the method returns "A, B".
        /// </summary>
        public static string GetDescription(this Enum enumValue)
        {
            var description = enumValue.GetType()
                .GetMember(enumValue.ToString())
                .FirstOrDefault()?.GetCustomAttribute<DisplayAttribute>()?.GetDescription();
            return string.IsNullOrEmpty(description) ? enumValue.ToString() : description;
        }

        public static string GetEnumName(this Enum enumValue)
        {
            return $"{enumValue}";
        }

        /// <summary>
        ///     Gets the display name for an Enum using the <see cref="System.ComponentModel.DataAnnotations.DisplayAttribute" />
        ///     name field
        /// </summary>
        /// <param name="enumValue"></param>
        /// <returns></returns>
        public static string GetDisplayName(this Enum enumValue)
        {
            // Any exception from the reflection or attribute lookup also falls back to the plain
            // value text.
            try
            {
                var name = enumValue.GetType()
                    .GetMember(enumValue.ToString())
                    .FirstOrDefault()?.GetCustomAttribute<DisplayAttribute>()?.GetName();
                return string.IsNullOrEmpty(name) ? enumValue.ToString() : name;
            }
            catch (Exception)
            {
                return $"{enumValue}";
            }
        }
    }
}
