/*
 * Enumerates type codes for dynamic JSON values: Unknown is zero, arrays take 1 to 3, plain
 * scalars 10 to 19, and nullable scalars 21 to 29.
 */
using System;

namespace valdetor.Engine.Helpers
{
    public enum DynamicJsonTypeEnum
    {
        Unknown = 0,
        IntArray = 1,
        StringArray = 2,
        LongArray = 3,
        String = 10,
        Int32 = 11,
        DateTime = 12,
        Boolean = 13,
        Single = 14,
        Int64 = 15,
        Double = 16,
        Guid = 18,
        TimeSpan = 19,
        /// <summary>
        /// Each nullable code is its plain code plus ten, as Int32 11 gives 21; String has no
        /// nullable entry.
        /// </summary>
        NullableInt32 = 21,
        NullableDateTime = 22,
        NullableBoolean = 23,
        NullableSingle = 24,
        NullableInt64 = 25,
        NullableDouble = 26,
        NullableGuid = 28,
        NullableTimeSpan = 29
    }
}
