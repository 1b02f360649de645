/*
 * Case-insensitive ordinal string equality; two nulls compare equal.
 */
namespace valdetor.Types.Helpers
{
	public static class StringHelper
	{
		public static bool EqualsIgnoreCase(this string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}
}
