/*
 * Classifies types for reflection-based flattening and detects Nullable<T>.
 */
namespace valdetor.Types.Helpers
{
	public static class TypeExtensions
	{
		public static bool IsComplexType(this Type type)
		{
			// && binds tighter than ||: true for non-primitive, non-string types outside System
			// namespaces, or for any non-string collection; int, DateTime and decimal give false.
			return !type.IsPrimitive
				&& type != typeof(string)
				&& (type.Namespace == null || !type.Namespace.StartsWith("System"))
				|| (type != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(type))
				|| typeof(System.Collections.Generic.IEnumerable<>).IsAssignableFrom(type);
		}

		public static bool IsNullableType(this Type type)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
		}
	}
}
