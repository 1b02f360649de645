/*
 * Finds repeated strings in an array and can also report whether it holds a null. Nulls are never
 * counted as duplicates by FindDuplicates; FindDuplicatesOrNull appends a single null when any is
 * present.
 */
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Helpers
{
    public class ArrayHelper
    {
        public static bool ContainNull(string[] stringValues)
        {
            return stringValues.Where(p => (p == null)).Any();
        }

        /// <summary>
        /// Example: {"a","b","a",null} gives {"a", null}. A single null is enough to add null,
        /// while non-null strings need two occurrences.
        /// </summary>
        public static string[] FindDuplicatesOrNull(string[] stringValues)
        {
            string[] result = FindDuplicates(stringValues);
            if (ContainNull(stringValues))
            {
                List<string> fullResult = new List<string>();
                fullResult.AddRange(result);
                fullResult.Add(null);
                return fullResult.ToArray();
            }

            return result;
        }

        public static string[] FindDuplicates(string[] stringValues)
        {
            // Each repeated value appears once in the result, in order of its first occurrence.
            return stringValues.Where(x => x != null).GroupBy(x => x)
                          .Where(grp => grp.Count() > 1)
                          .Select(grp => grp.Key).ToArray();
        }
    }
}
