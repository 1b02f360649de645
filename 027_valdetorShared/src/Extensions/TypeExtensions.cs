using System;

namespace valdetor.Shared.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// True for the integral and floating-point types and decimal, also when nullable; false
        /// for any other type and for null (a missing value has no type).
        /// </summary>
        public static bool IsNumericType(this Type? type)
        {
            if (type == null)
                return false;

            switch (Type.GetTypeCode(Nullable.GetUnderlyingType(type) ?? type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }
    }
}
