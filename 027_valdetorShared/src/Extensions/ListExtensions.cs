using System.Collections.Generic;

namespace valdetor.Shared.Extensions
{
    /// <summary>
    /// Reordering of list items in place, for lists the user sorts with up and down buttons.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Swaps the item at index with the one before it; the first item, or an index outside
        /// the list (such as -1 for an item not found), leaves the list as it is.
        /// </summary>
        public static void MoveUp<T>(this List<T> list, int index)
        {
            if (index > 0 && index < list.Count)
                (list[index - 1], list[index]) = (list[index], list[index - 1]);
        }

        /// <summary>
        /// Swaps the item at index with the one after it; the last item, or an index outside the
        /// list, leaves the list as it is.
        /// </summary>
        public static void MoveDown<T>(this List<T> list, int index)
        {
            if (index >= 0 && index < list.Count - 1)
                (list[index + 1], list[index]) = (list[index], list[index + 1]);
        }
    }
}
