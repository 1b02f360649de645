/*
 * Converts between CLR types and TypeEnum values for nine types: bool, DateTime, TimeSpan, float,
 * double, long, int, string and Guid. GetTypeEnum, GetType and GetNullableType throw
 * ArgumentException for anything outside that set, while GetTypeEnumSafe returns TypeEnum.Unknown
 * instead. IsNumber marks the four numeric members.
 */
using System;
using valdetor.Types;

namespace valdetor.Engine.Model
{
    public class TypeHelper
    {
        /// <summary>
        /// Matches on the full name from ToString, so a nullable type such as int?, whose name is
        /// System.Nullable`1[System.Int32], throws rather than mapping to its underlying type.
        /// </summary>
        public static TypeEnum GetTypeEnum(Type type)
        {
            return type.ToString() switch
            {
                "System.Boolean" => TypeEnum.Boolean,
                "System.DateTime" => TypeEnum.DateTime,
                "System.TimeSpan" => TypeEnum.TimeSpan,
                "System.Single" => TypeEnum.Single,
                "System.Double" => TypeEnum.Double,
                "System.Int64" => TypeEnum.Int64,
                "System.Int32" => TypeEnum.Int32,
                "System.String" => TypeEnum.String,
                "System.Guid" => TypeEnum.Guid,
                _ => throw new ArgumentException($"Unknown type {type}"),
            };
        }

        /// <summary>
        /// Uses the same table as GetTypeEnum, but any other type maps to TypeEnum.Unknown, so
        /// callers can test the result instead of catching an exception.
        /// </summary>
        public static TypeEnum GetTypeEnumSafe(Type type)
        {
            return type.ToString() switch
            {
                "System.Boolean" => TypeEnum.Boolean,
                "System.DateTime" => TypeEnum.DateTime,
                "System.TimeSpan" => TypeEnum.TimeSpan,
                "System.Single" => TypeEnum.Single,
                "System.Double" => TypeEnum.Double,
                "System.Int64" => TypeEnum.Int64,
                "System.Int32" => TypeEnum.Int32,
                "System.String" => TypeEnum.String,
                "System.Guid" => TypeEnum.Guid,
                _ => TypeEnum.Unknown,
            };
        }

        /// <summary>
        /// Inverse of GetTypeEnum; TypeEnum.Unknown, or any value outside the nine, throws
        /// ArgumentException.
        /// </summary>
        public static Type GetType(TypeEnum typeEnum)
        {
            return typeEnum switch
            {
                TypeEnum.Boolean => typeof(bool),
                TypeEnum.DateTime => typeof(DateTime),
                TypeEnum.TimeSpan => typeof(TimeSpan),
                TypeEnum.Single => typeof(float),
                TypeEnum.Double => typeof(double),
                TypeEnum.Int64 => typeof(long),
                TypeEnum.Int32 => typeof(int),
                TypeEnum.String => typeof(string),
                TypeEnum.Guid => typeof(Guid),
                _ => throw new ArgumentException($"Unknown type {typeEnum}"),
            };
        }

        /// <summary>
        /// Only Int32, Int64, Single and Double count as numbers; Boolean, DateTime, TimeSpan, Guid
        /// and String do not.
        /// </summary>
        public static bool IsNumber(TypeEnum typeEnum)
        {
            if (typeEnum == TypeEnum.Int32 || typeEnum == TypeEnum.Int64 || typeEnum == TypeEnum.Single || typeEnum == TypeEnum.Double)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// String is already nullable, so it maps to itself; TimeSpan maps to
        /// Nullable&lt;TimeSpan&gt;, the nullable form of the type from GetType.
        /// </summary>
        public static Type GetNullableType(TypeEnum dataType)
        {
            return dataType switch
            {
                TypeEnum.String => typeof(string),
                TypeEnum.Int32 => typeof(Nullable<Int32>),
                TypeEnum.DateTime => typeof(Nullable<DateTime>),
                TypeEnum.Boolean => typeof(Nullable<Boolean>),
                TypeEnum.Single => typeof(Nullable<Single>),
                TypeEnum.Int64 => typeof(Nullable<Int64>),
                TypeEnum.Double => typeof(Nullable<Double>),
                TypeEnum.Guid => typeof(Nullable<Guid>),
                TypeEnum.TimeSpan => typeof(Nullable<TimeSpan>),
                _ => throw new ArgumentException($"Unknown type {dataType}"),
            };
        }
    }
}
