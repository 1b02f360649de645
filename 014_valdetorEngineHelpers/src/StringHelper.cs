using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace valdetor.Engine.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// Replaces all values in the string with their corresponding keys from the provided dictionary.
        /// </summary>
        /// <param name="text">Input string</param>
        /// <param name="dict">Dictionary with key-value pairs (key: replacement, value: original)</param>
        /// <returns>Transformed string</returns>
        public static (bool hasBeenUpdated, string newString) ReplaceValuesWithKeys(string text, Dictionary<string, string> dict,
            RegexOptions regexOptions = RegexOptions.IgnoreCase)
        {
            string transformedText = text;

            // Pairs are applied one after another in dictionary order, so a later value can match
            // text that an earlier key inserted.
            foreach (var kvp in dict)
            {
                string key = kvp.Key;
                string value = kvp.Value;
                if (value is not null)
                {
                    // Word boundary-aware pattern to replace value → key
                    string pattern = @"\b" + Regex.Escape(value) + @"\b";
                    // Without the boundaries, a value would also be replaced inside longer words.
                    transformedText = Regex.Replace(transformedText, pattern, key, regexOptions);
                }
            }

            // This is an ordinal comparison, so replacements that yield identical text report
            // false.
            return (text != transformedText, transformedText);
        }

        /// <summary>
        /// Calculates the Levenshtein distance between two strings.
        /// The Levenshtein distance is the minimum number of single-character edits
        /// (insertions, deletions or substitutions) required to change one string into the other.
        /// </summary>
        /// <param name="str1">First string</param>
        /// <param name="str2">Second string</param>
        /// <returns>The Levenshtein distance as an integer</returns>
        public static int CalculateLevenshteinDistance(string str1, string str2)
        {
            // The table is (n+1)×(m+1); row 0 and column 0 hold the distance to an empty prefix.
            int[,] d = new int[str1.Length + 1, str2.Length + 1];

            // Initialize first row and column
            for (int i = 0; i <= str1.Length; i++)
                d[i, 0] = i;
            for (int j = 0; j <= str2.Length; j++)
                d[0, j] = j;

            // Fill the matrix
            for (int i = 1; i <= str1.Length; i++)
            {
                for (int j = 1; j <= str2.Length; j++)
                {
                    int cost = (str1[i - 1] == str2[j - 1]) ? 0 : 1;

                    d[i, j] = Math.Min(
                        Math.Min(
                            d[i - 1, j] + 1,     // deletion
                            d[i, j - 1] + 1),    // insertion
                        d[i - 1, j - 1] + cost); // substitution
                }
            }

            // Example: "kitten" to "sitting" gives 3 (two substitutions and one insertion).
            return d[str1.Length, str2.Length];
        }

        /// <summary>
        /// Calculates a normalized fuzzy matching score between two strings.
        /// Returns a value between 0.0 (exact match) and 1.0 (no similarity) where lower values indicate better matches.
        /// </summary>
        /// <param name="str1">First string to compare</param>
        /// <param name="str2">Second string to compare</param>
        /// <returns>A normalized match score between 0.0 and 1.0</returns>
        public static double CalculateFuzzyMatchScore(string str1, string str2)
        {
            double distance = CalculateLevenshteinDistance(str1, str2);
            // Example: a distance of 3 over a max length of 7 gives about 0.43. ScoreStrings
            // rejects an empty compareValue, so the divisor is at least 1 there.
            return distance / Math.Max(str1.Length, str2.Length);
        }

        public static StringScore GetBestScore([NotNull] string compareValue, [NotNull] string[] values)
        {
            ArgumentException.ThrowIfNullOrEmpty(compareValue);
            ArgumentNullException.ThrowIfNull(values);

            // An empty list yields the compare value itself with a perfect score.
            if (!values.Any())
                return new StringScore(compareValue, 0.0);
            else
            {
                // Scores are sorted ascending, so the first entry is the closest match. If every
                // entry was null, the list is empty and the exception below is thrown.
                var bestMatch = ScoreStrings(compareValue, values).FirstOrDefault();
                if (bestMatch is null)
                    throw new InvalidOperationException(
                        $"[{MethodBase.GetCurrentMethod()?.Name}] We can't return null. Something is wrong.");
                return bestMatch;
            }
        }

        public static StringScore[] ScoreStrings([NotNull] string compareValue, [NotNull] string[] values)
        {
            ArgumentException.ThrowIfNullOrEmpty(compareValue);
            ArgumentNullException.ThrowIfNull(values);

            List<StringScore> scoreList = new List<StringScore>();
            foreach(var value in values)
            {
                // Null entries are dropped, so the result can be shorter than the input.
                if (value is not null)
                    scoreList.Add(new StringScore(value, CalculateFuzzyMatchScore(compareValue, value)));
            }
            // OrderBy is stable, so equal scores keep their input order.
            return scoreList.OrderBy(p => p.Score).ToArray();
        }

    }
}
