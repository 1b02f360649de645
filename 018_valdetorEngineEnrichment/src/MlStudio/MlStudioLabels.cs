using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Enrichment.MlStudio
{
    /// <summary>
    /// Label discovery and normalization shared by the training and prediction pipelines.
    /// </summary>
    internal static class MlStudioLabels
    {
        /// <summary>
        /// Pick which binary class corresponds to "the target happened" from the candidate labels. Prefers
        /// <c>true</c> / <c>false</c>, then <c>yes</c> / <c>no</c>, then <c>1</c> / <c>0</c>; falls back to the
        /// less frequent of the labels that appear; last resort, assume <c>1</c> is positive.
        /// </summary>
        public static string DetectBinaryPositiveClass(IReadOnlyList<MlStudioRow> trainRows)
        {
            ArgumentNullException.ThrowIfNull(trainRows);

            // Trimmed and lower-cased only to detect the well-known pairs. The fallback below
            // groups the raw labels as written.
            var distinctLabels = trainRows
                .Select(row => row.Label.Trim().ToLowerInvariant())
                .Distinct()
                .ToHashSet();

            // Both members of a pair must be present. A column holding only "true" falls through
            // to the frequency rule.
            if (distinctLabels.Contains("true") && distinctLabels.Contains("false"))
            {
                // Returns the label as written, trimmed, so "True" stays "True".
                return OriginalLabelFor(trainRows, "true");
            }

            if (distinctLabels.Contains("yes") && distinctLabels.Contains("no"))
            {
                return OriginalLabelFor(trainRows, "yes");
            }

            if (distinctLabels.Contains("1") && distinctLabels.Contains("0"))
            {
                return OriginalLabelFor(trainRows, "1");
            }

            // Fall back to whichever label is least frequent; ties break alphabetically so the choice is a
            // property of the column rather than of row order.
            var counts = trainRows
                .GroupBy(row => row.Label)
                .OrderBy(group => group.Count())
                .ThenBy(group => group.Key)
                .ToList();

            // Empty only when there are no rows; a single-label column returns that label.
            if (counts.Count > 0)
            {
                return counts[0].Key;
            }

            // Reached only with no training rows.
            return "1";
        }

        /// <summary>True when <paramref name="label"/> matches the discovered positive class.</summary>
        public static bool IsPositive(string label, string positiveClass)
        {
            // Case-insensitive but not trimmed, so surrounding whitespace on either side prevents
            // a match.
            return label.Equals(positiveClass, StringComparison.OrdinalIgnoreCase);
        }

        private static string OriginalLabelFor(IReadOnlyList<MlStudioRow> trainRows, string canonicalValue)
        {
            foreach (var row in trainRows)
            {
                var trimmed = row.Label.Trim();
                // First matching row in list order supplies the spelling returned.
                if (trimmed.ToLowerInvariant() == canonicalValue)
                {
                    return trimmed;
                }
            }

            // No row matched, so the lower-case canonical form is returned.
            return canonicalValue;
        }
    }
}
