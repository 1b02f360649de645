/*
 * Case-insensitive ordinal membership test for a string sequence.
 */
namespace valdetor.Types.Helpers
{
	public static class StringEnumerableHelpers
	{
		public static bool ContainsIgnoreCase(this IEnumerable<string> source, string value)
		{
			return source.Contains(value, StringComparer.OrdinalIgnoreCase);
		}
	}
}
