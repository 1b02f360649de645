/*
 * Rules out candidate column types by inspecting sampled CSV cell text. AnalyzeColumn reads up to
 * sampleSize non-blank string cells at the given row indexes and counts letters, separators and
 * dots, turning those counts into TypeHints flags. CouldBeNumeric and CouldBeDateTime are
 * per-string character checks that reject text that cannot be a number or a date/time.
 */
using System;
using System.Data;

namespace valdetor.Engine.IO.Csv.Detection
{
    /// <summary>
    /// Heuristics test suite to determine skippable types
    /// </summary>
    public static class TypeHeuristics
    {
        /// <summary>
        /// Rows are visited in testIndexes order; non-string or blank cells are skipped and do not
        /// count toward sampleSize.
        /// </summary>
        public static TypeHints AnalyzeColumn(DataTable csvTable, DataColumn column, int[] testIndexes, int sampleSize = 10)
        {
            TypeHints result = new TypeHints();

            int count = 0;
            int letterCount = 0;
            int separatorCount = 0;
            int dotCount = 0;
            int maxLength = 0;

            for (int index = 0; index < testIndexes.Length; index++)
            {
                // If sampleSize is 0, nothing is examined and the default hints are returned.
                if (count >= sampleSize)
                {
                    break;
                }
                int rowIndex = testIndexes[index];
                object value = csvTable.Rows[rowIndex][column.Ordinal];
                if (!string.IsNullOrWhiteSpace(value as String))
                {
                    string item = (value as String).Trim();
                    if (item.Length > 0)
                    {
                        count++;
                        maxLength = Math.Max(maxLength, item.Length);
                        bool hasLetter = false;
                        bool hasSeps = false;
                        bool hasDot = false;
                        foreach (char c in item)
                        {
                            // E and e are excluded so exponent notation such as 1.5E3 is not
                            // treated as containing letters.
                            if (char.IsLetter(c) && (c != 'E' && c != 'e'))
                                hasLetter = true;

                            // May contain Dates, Times, GUIDs
                            if (c == '-' || c == '.' || c == '/' || c == ':')
                                hasSeps = true;

                            if (c == '.')
                                hasDot = true;
                        }

                        if (hasLetter)
                        {
                            letterCount++;
                        }

                        if (hasSeps)
                        {
                            separatorCount++;
                        }

                        if (hasDot)
                        {
                            dotCount++;
                        }
                    }
                }
            }

            // With no usable sample, every flag stays false, so no type is skipped.
            if (count == 0)
            {
                return result;
            }

            // Integer division makes this a strict majority. With 5 samples, 5/2 is 2, so 3 cells
            // with letters are needed.
            if (letterCount > count / 2)
            {
                result.SkipNumeric = true;
            }

            // A single sample with a separator is enough to keep DateTime candidates.
            if (separatorCount == 0)
            {
                result.SkipDateTime = true;
            }

            // Too long to be a DateTime
            if (maxLength > 40)
            {
                result.SkipDateTime = true;
            }

            // One dotted sample rules out integers. For example, samples "3" and "3.5" set
            // SkipInteger.
            if (dotCount > 0)
            {
                result.SkipInteger = true;
            }

            return result;
        }

        /// <summary>
        /// Null or empty text passes. Otherwise every character must be a digit, sign, dot, comma,
        /// parenthesis, dollar, space or E/e, so "(1,200.50)" passes and "12a" fails.
        /// </summary>
        public static bool CouldBeNumeric(string text)
        {
            if (string.IsNullOrEmpty(text))
                return true;

            foreach (char c in text)
            {
                if (!(char.IsDigit(c)) && (!((c == '-' ||
                        (c == '+' || (c == '.' || (c == ',' || (c == '(' || (c == ')' ||
                    (c == '$' || (c == ' ' || (c == 'E' || c == 'e'))))))))))))
                    return false;
            }
            return true;
        }

        public static bool CouldBeDateTime(string text)
        {
            if (string.IsNullOrEmpty(text))
                return true;

            if (text.Length > 40)
                return false;

            // At least one separator
            bool result = false;
            // Returns true on the first separator found, so "12:30" passes and "12345" fails.
            foreach (char c in text)
            {
                if (((c == '-' || (c == '/' || (c == ':' || (c == '.' || (c == ' ' || c == 'T')))))))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// The default value has all flags false, which rules out no type.
    /// </summary>
    public struct TypeHints
    {
        /// <summary>
        /// Avoid Double
        /// </summary>
        public bool SkipNumeric { get; set; }

        /// <summary>
        /// Avoid DateTime and TimeSpan
        /// </summary>
        public bool SkipDateTime { get; set; }

        /// <summary>
        /// Avoid Int32 to int64
        /// </summary>
        public bool SkipInteger { get; set; }
    }
}
