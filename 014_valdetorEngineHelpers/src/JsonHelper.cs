/*
 * Classifies a runtime value into a DynamicJsonTypeEnum member and converts a loosely typed value
 * into the CLR type a given member names. GetJsonType only inspects the value's actual type and
 * never returns a nullable member. ConvertToProperType passes through values that already have the
 * target type. Otherwise it either parses the value's ToString text or calls a ToObject method
 * bound at run time on the value itself.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.CSharp.RuntimeBinder;
using valdetor.Engine.Model;
using valdetor.Engine.Types;

namespace valdetor.Engine.Helpers
{
    public class JsonHelper
    {
		/// <summary>
		/// Each branch is an exact runtime type test, so the order of checks does not change the
		/// outcome. A boxed int? that has a value boxes as int and yields Int32, never
		/// NullableInt32.
		/// </summary>
		public static DynamicJsonTypeEnum GetJsonType(dynamic dynamicVariable)
		{
			if (dynamicVariable != null)
			{
				// The array tests need these exact element types: a plain int[] or long[] is not a
				// Nullable<int>[] or Nullable<long>[] and falls through to Unknown.
				if (dynamicVariable is string[])
				{
					return DynamicJsonTypeEnum.StringArray;
				}

				else if (dynamicVariable is Nullable<int>[])
				{
					return DynamicJsonTypeEnum.IntArray;
				
                }
				else if (dynamicVariable is Nullable<long>[])
				{
					return DynamicJsonTypeEnum.LongArray;
				}

				else
				{
					if (dynamicVariable is string)
					{
						return DynamicJsonTypeEnum.String;
					}
					else if (dynamicVariable is int)
					{
						return DynamicJsonTypeEnum.Int32;
					}
					else if (dynamicVariable is DateTime)
					{
						return DynamicJsonTypeEnum.DateTime;
					}
					else if (dynamicVariable is bool)
					{
						return DynamicJsonTypeEnum.Boolean;
					}
					else if (dynamicVariable is float)
					{
						return DynamicJsonTypeEnum.Single;
					}
					else if (dynamicVariable is long)
					{
						return DynamicJsonTypeEnum.Int64;
					}
					else if (dynamicVariable is double)
					{
						return DynamicJsonTypeEnum.Double;
					}
					else if (dynamicVariable is TimeSpan)
					{
						return DynamicJsonTypeEnum.TimeSpan;
					}
					else if (dynamicVariable is Guid)
					{
						return DynamicJsonTypeEnum.Guid;
					}
				}
			}

			// Reached for null input and for any type not tested above, such as decimal, byte or
			// object[].
			return DynamicJsonTypeEnum.Unknown;
		}

		/// <summary>
		/// The result is typed by dataType, not by what the input looked like. A value that already
		/// matches is returned as is, so feeding it GetJsonType's result for the same value returns
		/// it unchanged.
		/// </summary>
		public static dynamic ConvertToProperType(dynamic unknownVariable, DynamicJsonTypeEnum dataType)
		{

			switch (dataType)
			{
				case DynamicJsonTypeEnum.IntArray:
					if (unknownVariable is Nullable<int>[])
					{
						return unknownVariable;
					}
					else
					{
						// ToObject is bound at run time on the value's own type, so an input
						// without such a method fails with a RuntimeBinderException.
						return unknownVariable.ToObject<Nullable<int>[]>();
					}
				case DynamicJsonTypeEnum.StringArray:
					if (unknownVariable is string[])
					{
						return unknownVariable;
					}
					else
					{
						return unknownVariable.ToObject<string[]>();
					}
				case DynamicJsonTypeEnum.LongArray:
					if (unknownVariable is Nullable<long>[])
					{
						return unknownVariable;
					}
					else
					{
						return unknownVariable.ToObject<Nullable<long>[]>();
					}
				case DynamicJsonTypeEnum.String:
					if (unknownVariable is string)
					{
						return unknownVariable;
					}
					else
					{
                        // Any non-null value becomes its ToString text, so for example the int 7
                        // becomes "7".
                        return unknownVariable.ToString();
					}
				case DynamicJsonTypeEnum.Int32:
					if (unknownVariable is int)
					{
						return unknownVariable;
					}
					else
					{
						// The Parse fallbacks work on ToString text with the current culture. The
						// double 42.0 gives "42" and parses to 42, but 3.5 gives "3.5" and throws
						// a FormatException. A null input in any non-nullable case throws a
						// RuntimeBinderException at the ToString call.
						return Int32.Parse(unknownVariable.ToString());
					}
				case DynamicJsonTypeEnum.DateTime:
					if (unknownVariable is DateTime)
					{
						return unknownVariable;
					}
					else
					{
						return DateTime.Parse(unknownVariable.ToString());
					}
				case DynamicJsonTypeEnum.Boolean:
					if (unknownVariable is bool)
					{
						return unknownVariable;
					}
					else
					{
						// Boolean.Parse accepts only "True" or "False" in any letter case, with
						// optional surrounding white space. A value such as 1 or "yes" throws a
						// FormatException.
						return Boolean.Parse(unknownVariable.ToString());
					}
				case DynamicJsonTypeEnum.Single:
					if (unknownVariable is float)
					{
						return unknownVariable;
					}
					else
					{
						return float.Parse(unknownVariable.ToString());
					}
				case DynamicJsonTypeEnum.Int64:
					if (unknownVariable is long)
					{
						return unknownVariable;
					}
					else
					{
						return Int64.Parse(unknownVariable.ToString());
					}
				case DynamicJsonTypeEnum.Double:
					if (unknownVariable is double)
					{
						return unknownVariable;
					}
					else
					{
						return double.Parse(unknownVariable.ToString());
					}
				case DynamicJsonTypeEnum.Guid:
					if (unknownVariable is Guid)
					{
						return unknownVariable;
					}
					else
					{
						return Guid.Parse(unknownVariable.ToString());
					}
				case DynamicJsonTypeEnum.TimeSpan:
					if (unknownVariable is TimeSpan)
					{
						return unknownVariable;
					}
					else
					{
						return TimeSpan.Parse(unknownVariable.ToString());
					}
				case DynamicJsonTypeEnum.NullableInt32:
					// Null is a valid result in the nullable cases and is returned before any
					// member is called on it. The is Nullable<int> test also matches a boxed plain
					// int.
					if (unknownVariable == null || unknownVariable is Nullable<int>)
					{
						return unknownVariable;
					}
					else
					{
						return unknownVariable.ToObject<Nullable<int>>();
					}
				case DynamicJsonTypeEnum.NullableDateTime:
					if (unknownVariable == null || unknownVariable is Nullable<DateTime>)
					{
						return unknownVariable;
                    }
					else
					{
						return unknownVariable.ToObject<Nullable<DateTime>>();
					}
				case DynamicJsonTypeEnum.NullableBoolean:
					if (unknownVariable == null || unknownVariable is Nullable<bool>)
					{
						return unknownVariable;
					}
					else
					{
						return unknownVariable.ToObject<Nullable<bool>>();
					}
				case DynamicJsonTypeEnum.NullableSingle:
					if (unknownVariable == null || unknownVariable is Nullable<float>)
					{
						return unknownVariable;
					}
					else
					{
						return unknownVariable.ToObject<Nullable<float>>();
					}
				case DynamicJsonTypeEnum.NullableInt64:
					if (unknownVariable == null || unknownVariable is Nullable<long>)
					{
						return unknownVariable;
					}
					else
					{
						return unknownVariable.ToObject<Nullable<long>>();
					}
				case DynamicJsonTypeEnum.NullableDouble:
					if (unknownVariable == null || unknownVariable is Nullable<double>)
					{
						return unknownVariable;
					}
					else
					{
						return unknownVariable.ToObject<Nullable<double>>();
					}
				case DynamicJsonTypeEnum.NullableGuid:
					if (unknownVariable == null || unknownVariable is Nullable<Guid>)
					{
						return unknownVariable;
					}
					else
					{
						return unknownVariable.ToObject<Nullable<Guid>>();
					}
				case DynamicJsonTypeEnum.NullableTimeSpan:
					if (unknownVariable == null || unknownVariable is Nullable<TimeSpan>)
					{
						return unknownVariable;
					}
					else
					{
						return unknownVariable.ToObject<Nullable<TimeSpan>>();
					}

				// Unknown and any member without a case here return the input unchanged, including
				// null.
				default:
					return unknownVariable;
			}
		}
	}
}
