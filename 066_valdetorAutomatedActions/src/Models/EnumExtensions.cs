using System;

namespace valdetor.AutomatedActions.Models
{
    /// <summary>
    /// Reads back an enum value that is stored by its name (as ActionTriggerType is).
    /// </summary>
    public static class EnumExtensions
    {
        public static T GetEnumValue<T>(this string value) where T : struct, Enum
        {
            return Enum.Parse<T>(value);
        }
    }
}
