using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace valdetor.Super.Components.Extensions
{
    public static class EnumExtensions
    {
        // Summary:
        //
        // Returns the Description metadata (assuming it exists) for this enum value. If it is
    // not specified, the enum's name will be returned.
        //
        // Parameters:
        //   enumValue:
        //     The enum value for which to get the description.
        public static string GetDescription(this Enum enumValue)
        {
            // For a flags combination or an undefined value, ToString gives no single member name
            // (e.g. "Read, Write" or "5"). Then member is null and the plain ToString text is
            // returned.
            var member = enumValue.GetType().GetMember(enumValue.ToString()).FirstOrDefault();
            var attribute = member?.GetCustomAttribute<DisplayAttribute>();
            // Reads DisplayAttribute.Description. An unset or empty description also falls back to
            // the member name.
            string description = attribute?.GetDescription();

            if (string.IsNullOrEmpty(description))
            {
                description = enumValue.ToString();
            }

            return description;
        }

        /// <summary>
        /// Same text as ToString; any DisplayAttribute is ignored.
        /// </summary>
        public static string GetEnumName(this Enum enumValue)
        {
            return $"{enumValue}";
        }


        //
        // Returns the Name metadata (assuming it exists) for this enum value.
        //
        // Parameters:
        //   enumValue:
        //     The enum value for which to get the name.
        public static string GetDisplayName(this Enum enumValue)
        {
            var member = enumValue.GetType().GetMember(enumValue.ToString()).FirstOrDefault();
            var attribute = member?.GetCustomAttribute<DisplayAttribute>();
            // A DisplayAttribute without Name yields null here, which falls back to the member
            // name.
            var name = attribute?.GetName();

            if (string.IsNullOrEmpty(name))
            {
                name = enumValue.ToString();
            }

            return name;
        }

    }
}
