/*
 * Adds an item only when it is not null; a null list throws.
 */
using System.Diagnostics.CodeAnalysis;

namespace valdetor.Types.Helpers
{
	public static class ListExtensions
	{
		public static void AddIfNotNull<T>([NotNull]this List<T> list, T item)
		{
			ArgumentNullException.ThrowIfNull(list);

			if (item != null)
				list.Add(item);
		}
	}
}
