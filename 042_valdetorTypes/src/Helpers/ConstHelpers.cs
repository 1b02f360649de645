/*
 * Collects the values of a type's public const string fields into a read-only list, skipping
 * non-string constants and null, empty or whitespace values.
 */
using System.Collections.ObjectModel;

namespace valdetor.Types.Helpers
{
	public static class ConstHelpers
	{
		public static ReadOnlyCollection<string> ToReadOnlyCollection<T>()
		{
			var result = new List<string>();

			foreach (var fi in typeof(T).GetFields())
				if (fi.IsLiteral && !fi.IsInitOnly)
					if (fi.GetValue(null) is string constValue && !string.IsNullOrWhiteSpace(constValue))
						result.Add(constValue);

			return result.AsReadOnly();
		}
	}
}
