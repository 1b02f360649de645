/*
 * Infers a column type for a CSV DataTable by scanning only the rows listed in testIndexes and
 * trying candidate types in a fixed order: Boolean, Int32, Single, Int64, Double, then date or
 * date-time formats. Each Boolean and numeric check trims each cell, skips empty cells, counts
 * parse failures and returns an error percentage, but DetectColumnType accepts a type only when
 * that percentage is zero. Date detection gathers the non-empty trimmed values and tests formats
 * from DateTimeFormatHelper with DateTimeDetector.IsCorrectFormat, priority lists first, then all
 * cached lists with a best-fit fallback. GetAllowableErrorCount supplies the shared 5% tolerance,
 * and the Convert helpers parse single values with the same number styles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using valdetor.Engine.Model;
using TypeEnum = valdetor.Engine.Model.TypeEnum;

namespace valdetor.Engine.IO.Csv
{
    /// <summary>
    /// Legacy data type detector
    /// </summary>
    [Obsolete("Use DataTypeDetectorV2 instead. This class is 80x slower and incorrectly detects large integers as Single instead of Int64.")]
    public class DataTypeDetector_Legacy
    {
        /// <summary>
        /// Tolerance as a percentage of the tested rows; GetAllowableErrorCount turns it into a row
        /// count.
        /// </summary>
        private const float MAX_ERROR_PERCENT = 5.0f;

        /// <summary>
        /// Integer parsing accepts surrounding whitespace, a sign, parentheses for negatives, group
        /// separators and the culture's currency symbol, so with an English culture "(1,200)"
        /// parses as -1200. No decimal point is allowed, so "3.0" fails.
        /// </summary>
        private static readonly NumberStyles IntStyles =
            NumberStyles.AllowLeadingWhite |
            NumberStyles.AllowTrailingWhite |
            NumberStyles.AllowLeadingSign |
            NumberStyles.AllowParentheses |
            NumberStyles.AllowThousands |
            NumberStyles.AllowCurrencySymbol;

        /// <summary>
        /// Floating-point parsing allows a decimal point and group separators but no exponent,
        /// parentheses or currency symbol, so "1e5" is rejected by both CouldBeFloat and
        /// CouldBeDouble.
        /// </summary>
        private static readonly NumberStyles FloatStyles =
            NumberStyles.AllowLeadingWhite |
            NumberStyles.AllowTrailingWhite |
            NumberStyles.AllowLeadingSign |
            NumberStyles.AllowDecimalPoint |
            NumberStyles.AllowThousands;

        public static int[] GenerateRandomIndexes(int rowCount, int maxIndexes)
        {
            // Seeding with maxIndexes makes the selection repeat whenever the same argument is
            // passed.
            Random random = new Random(maxIndexes);
            int count = Math.Min(rowCount, maxIndexes);
            List<int> indexes = new List<int>();
            for (int i = 0; i < count; i++)
            {
                // Draws are with replacement, so the array can hold duplicates and miss rows; with
                // rowCount 3 and maxIndexes 10 it holds three values, each from 0 to 2. With
                // rowCount 0, count is 0 and Next is never called.
                int value = random.Next(rowCount);
                indexes.Add(value);
            }
            return indexes.ToArray();
        }

        /// <summary>
        /// Returns 0 to rowCount-1 in order, for scanning every row.
        /// </summary>
        public static int[] GenerateAllIndexes(int rowCount)
        {
            int[] index = new int[rowCount];
            for (int i = 0; i < rowCount; i++)
            {
                index[i] = i;
            }
            return index;
        }

        public static ColumnInfo DetectColumnType(DataTable csvTable, DataColumn column, int[] testIndexes, CultureInfo cultureInfo)
        {
            // The result stays Unknown when no test row has content or every check below fails.
            ColumnInfo columnInfo = new ColumnInfo()
            {
                ColumnName = column.ColumnName,
                DetectedColumnType = TypeEnum.Unknown
            };

            // This check treats whitespace-only cells as empty, so such a column returns Unknown.
            if (IsAllNullOrEmpty(csvTable, column, testIndexes))
            {
                return columnInfo;
            }

            // Each check below accepts its type only at exactly 0 percent, so a single non-empty
            // cell that fails to parse rejects it; the tolerance inside the checks only shortens
            // the scan.
            if (ColumnBooleanErrorPercent(csvTable, column, testIndexes) == 0)
            {
                columnInfo.DetectedColumnType = TypeEnum.Boolean;
                return columnInfo;
            }

            if (ColumnIntegerErrorPercent(csvTable, column, testIndexes, cultureInfo) == 0)
            {
                columnInfo.DetectedColumnType = TypeEnum.Int32;
                return columnInfo;
            }

            // Single is tried before Int64, so a whole number beyond Int32 range that
            // Single.TryParse accepts, such as 3000000000, is reported as Single and the Int64
            // check is never reached for it.
            if (ColumnFloatErrorPercentage(csvTable, column, testIndexes, cultureInfo) == 0)
            {
                columnInfo.DetectedColumnType = TypeEnum.Single;
                return columnInfo;
            }

            if (ColumnLongErrorPercentage(csvTable, column, testIndexes, cultureInfo) == 0)
            {
                columnInfo.DetectedColumnType = TypeEnum.Int64;
                return columnInfo;
            }

            if (ColumnDoubleErrorPercentage(csvTable, column, testIndexes, cultureInfo) == 0)
            {
                columnInfo.DetectedColumnType = TypeEnum.Double;
                return columnInfo;
            }

            // Only the date check uses the tolerance for acceptance: the format it returns may
            // fail on up to allowableErrors values.
            ColumnInfo dateTimeInfo = CheckForDateOrTime(csvTable, column, testIndexes, cultureInfo);
            if (dateTimeInfo != null)
            {
                dateTimeInfo.ColumnName = column.ColumnName;
                return dateTimeInfo;
            }

            return columnInfo;
        }

        /// <summary>
        /// Returns the first cached format that IsCorrectFormat accepts for this single value,
        /// date-only formats before date-time formats, or null when none matches.
        /// </summary>
        public static string GetDateTimeFormat(string dateTimeText, CultureInfo cultureInfo)
        {
            string[] allDateFormats = DateTimeFormatHelper.GetCachedDateFormats();
            string[] allDateTimeFormats = DateTimeFormatHelper.GetCachedDateTimeFormats();

            foreach (string dateFormat in allDateFormats)
            {
                if (DateTimeDetector.IsCorrectFormat(dateTimeText, dateFormat, cultureInfo))
                {
                    return dateFormat;
                }
            }

            foreach (string dateTimeFormat in allDateTimeFormats)
            {
                if (DateTimeDetector.IsCorrectFormat(dateTimeText, dateTimeFormat, cultureInfo))
                {
                    return dateTimeFormat;
                }
            }

            return null;
        }

        public static ColumnInfo CheckForDateOrTime(DataTable csvTable, DataColumn column, int[] testIndexes, CultureInfo cultureInfo)
        {
            // Sample values, test priority formats first, score all formats to select best match

            ColumnInfo columnInfo = new ColumnInfo()
            {
                ColumnName = column.ColumnName,
                DetectedColumnType = TypeEnum.DateTime
            };

            // Collect sample values for testing
            List<string> sampleValues = new List<string>();
            // Unlike a bounded sample, this gathers every non-empty trimmed value from the test
            // rows, and the same list is scored against every format below.
            for (int i = 0; i < testIndexes.Length; i++)
            {
                int index = testIndexes[i];
                string text = csvTable.Rows[index][column.Ordinal] as string;
                if (!string.IsNullOrEmpty(text))
                {
                    text = text.Trim();
                    if (!string.IsNullOrEmpty(text))
                    {
                        sampleValues.Add(text);
                    }
                }
            }

            // Priority formats are tried first
            string[] priorityDateFormats = DateTimeFormatHelper.GetPriorityDateFormats();
            string[] priorityDateTimeFormats = DateTimeFormatHelper.GetPriorityDateTimeFormats();
            string[] allDateFormats = DateTimeFormatHelper.GetCachedDateFormats();
            string[] allDateTimeFormats = DateTimeFormatHelper.GetCachedDateTimeFormats();

            // With no values the tolerance is 0 and every format scores zero errors, so the first
            // priority date format, if that list has one, is returned.
            int allowableErrors = GetAllowableErrorCount(sampleValues.Count);

            // Phase 1 - Try priority date formats with EXACT match requirement (zero errors)
            string matchedFormat = TryFormatList(sampleValues, priorityDateFormats, cultureInfo, allowableErrors);
            if (matchedFormat != null)
            {
                columnInfo.ColumnFormat = matchedFormat;
                return columnInfo;
            }

            // Phase 2 - Try priority datetime formats with EXACT match
            matchedFormat = TryFormatList(sampleValues, priorityDateTimeFormats, cultureInfo, allowableErrors);
            if (matchedFormat != null)
            {
                columnInfo.ColumnFormat = matchedFormat;
                return columnInfo;
            }

            // Phase 3 - Test all formats and score by error count (find BEST match, not first match)
            Dictionary<string, int> bestFormatScores = new Dictionary<string, int>();

            // Date-only formats are scored first, so a perfect date-only match wins over any
            // date-time format.
            foreach (string dateFormat in allDateFormats)
            {
                // Because the count stops one past allowableErrors, a rejected format can report
                // allowableErrors+1 instead of its true failure total; the value is only compared
                // with the tolerance.
                int errorCount = DateTimeFormatErrorCount(sampleValues, dateFormat, cultureInfo, allowableErrors);
                if (errorCount == 0)
                {
                    // Perfect match - return immediately
                    columnInfo.ColumnFormat = dateFormat;
                    return columnInfo;
                }
                // Inclusive "<=": a format with exactly allowableErrors failures is kept as a
                // candidate.
                if (errorCount <= allowableErrors)
                {
                    // Track formats with acceptable error rates
                    bestFormatScores[dateFormat] = errorCount;
                }
            }

            foreach (string dateTimeFormat in allDateTimeFormats)
            {
                int errorCount = DateTimeFormatErrorCount(sampleValues, dateTimeFormat, cultureInfo, allowableErrors);
                if (errorCount == 0)
                {
                    // Perfect match - return immediately
                    columnInfo.ColumnFormat = dateTimeFormat;
                    return columnInfo;
                }
                // A format present in both lists keeps the score from this later loop.
                if (errorCount <= allowableErrors)
                {
                    // Track formats with acceptable error rates
                    bestFormatScores[dateTimeFormat] = errorCount;
                }
            }

            // Select format with lowest error count (best match)
            if (bestFormatScores.Any())
            {
                // OrderBy is stable, so among equal error counts the entry the dictionary
                // enumerates first wins. Example: with tolerance 2, format A failing once and B
                // failing twice gives A.
                var bestFormat = bestFormatScores.OrderBy(p => p.Value).First();
                columnInfo.ColumnFormat = bestFormat.Key;
                return columnInfo;
            }

            // Null makes DetectColumnType keep the column as Unknown.
            return null;
        }

        /// <summary>
        /// Try all formats in a list, return first one with zero errors, or null if none found
        /// </summary>
        private static string TryFormatList(List<string> values, string[] formats, CultureInfo cultureInfo, int allowableErrors)
        {
            foreach (string format in formats)
            {
                // allowableErrors here only bounds the early exit inside the count; acceptance
                // still needs zero failures.
                if (DateTimeFormatErrorCount(values, format, cultureInfo, allowableErrors) == 0)
                {
                    return format;  // Perfect match required for priority formats
                }
            }
            return null;
        }

        public static List<string> GetSupportedDatePlusTimeFormats(List<string> dateFormatList)
        {
            string[] allDateTimeFormats = DateTimeFormatHelper.GetCachedDateTimeFormats();
            return new List<string>(allDateTimeFormats);
        }

        /// <summary>
        /// Builds a string of the character repeated the given number of times; zero or a negative
        /// count gives an empty string.
        /// </summary>
        public static string RepeatCharacters(char character, int numberofCharacters)
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < numberofCharacters; i++)
            {
                stringBuilder.Append(character);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Counts values that IsCorrectFormat rejects for dateFormat. The loop breaks once the
        /// count passes allowableErrors, so with a tolerance of 2 the result is at most 3.
        /// </summary>
        public static int DateTimeFormatErrorCount(List<string> dateTimeTextValues, string dateFormat, CultureInfo cultureInfo, int allowableErrors)
        {
            int errorCount = 0;
            foreach (string dateTimeText in dateTimeTextValues)
            {
                if (!DateTimeDetector.IsCorrectFormat(dateTimeText, dateFormat, cultureInfo))
                {
                    errorCount++;
                }
                if (errorCount > allowableErrors)
                {
                    break;
                }
            }
            return errorCount;
        }

        private static bool Contains(string text, char testChar)
        {
            string testString = text;
            for (int i = 0; i < testString.Length; i++)
            {
                if (testString[i] == testChar)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsAllNullOrEmpty(DataTable csvTable, DataColumn column, int[] testIndexes)
        {
            int index;
            int allowableErrors = GetAllowableErrorCount(testIndexes.Length);
            for (int i = 0; i < testIndexes.Length; i++)
            {
                index = testIndexes[i];
                // A non-string cell value, including DBNull, becomes null through the as cast and
                // is treated as empty, as in every scan in this class.
                string text = csvTable.Rows[index][column.Ordinal] as string;
                if (!String.IsNullOrWhiteSpace(text))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns 0 when every non-empty trimmed cell is Boolean, 100 once failures exceed the
        /// tolerance, and otherwise the failure share of the non-empty cells.
        /// </summary>
        public static float ColumnBooleanErrorPercent(DataTable csvTable, DataColumn column, int[] testIndexes)
        {
            int allowableErrors = GetAllowableErrorCount(testIndexes.Length);
            int errorCount = 0;
            int passCount = 0;
            for (int i = 0; i < testIndexes.Length; i++)
            {
                int index = testIndexes[i];
                string text = csvTable.Rows[index][column.Ordinal] as string;
                if (!String.IsNullOrEmpty(text))
                {
                    text = text.Trim();
                    if (!String.IsNullOrEmpty(text))
                    {
                        if (IsBoolean(text))
                        {
                            passCount++;
                        }
                        else
                        {
                            errorCount++;
                            if (errorCount > allowableErrors)
                            {
                                // The early 100 signals rejection regardless of the true failure
                                // share.
                                return 100;
                            }
                        }
                    }
                }
            }
            if (errorCount > 0)
            {
                // Empty cells are left out of both counts; with 57 passes and 3 failures the
                // result is 100*3/60 = 5.
                return 100.0f * errorCount / (passCount + errorCount);
            }
            return 0;
        }

        public static float ColumnLongErrorPercentage(DataTable csvTable, DataColumn column, int[] testIndexes, CultureInfo cultureInfo)
        {
            int allowableErrors = GetAllowableErrorCount(testIndexes.Length);
            int errorCount = 0;
            int passCount = 0;
            for (int i = 0; i < testIndexes.Length; i++)
            {
                int index = testIndexes[i];
                string text = csvTable.Rows[index][column.Ordinal] as string;
                if (!String.IsNullOrEmpty(text))
                {
                    text = text.Trim();
                    if (!String.IsNullOrEmpty(text))
                    {
                        if (CouldBeLong(text, cultureInfo))
                        {
                            passCount++;
                        }
                        else
                        {
                            errorCount++;
                            if (errorCount > allowableErrors)
                            {
                                return 100;
                            }
                        }
                    }
                }
            }
            if (errorCount > 0)
            {
                return 100.0f * errorCount / (passCount + errorCount);
            }
            return 0;
        }

        public static bool CouldBeLong(string text, CultureInfo cultureInfo)
        {
            long value;
            // The parsed value is discarded; only whether Int64 parsing with IntStyles succeeds
            // matters.
            return Int64.TryParse(text, IntStyles, cultureInfo, out value);
        }

        public static long? ConvertToLong(string textValue, CultureInfo cultureInfo)
        {
            long value;
            if (Int64.TryParse(textValue, IntStyles, cultureInfo, out value))
            {
                return value;
            }
            return null;
        }

        public static float ColumnIntegerErrorPercent(DataTable csvTable, DataColumn column, int[] testIndexes, CultureInfo cultureInfo)
        {
            int allowableErrors = GetAllowableErrorCount(testIndexes.Length);
            int errorCount = 0;
            int passCount = 0;
            for (int i = 0; i < testIndexes.Length; i++)
            {
                int index = testIndexes[i];
                string text = csvTable.Rows[index][column.Ordinal] as string;
                // This check does not trim, but IntStyles allows surrounding whitespace, so "  42
                // " still parses; a whitespace-only cell is not skipped and counts as a failure.
                if (!String.IsNullOrEmpty(text))
                {
                    if (CouldBeInteger(text, cultureInfo))
                    {
                        passCount++;
                    }
                    else
                    {
                        errorCount++;
                        if (errorCount > allowableErrors)
                        {
                            return 100;
                        }
                    }
                }
            }
            if (errorCount > 0)
            {
                return 100.0f * errorCount / (passCount + errorCount);
            }
            return 0;
        }

        public static bool CouldBeInteger(string text, CultureInfo cultureInfo)
        {
            int value;
            return Int32.TryParse(text, IntStyles, cultureInfo, out value);
        }

        public static int? ConvertToInteger(string textValue, CultureInfo cultureInfo)
        {
            int value;
            if (Int32.TryParse(textValue, IntStyles, cultureInfo, out value))
            {
                return value;
            }
            return null;
        }

        public static float ColumnFloatErrorPercentage(DataTable csvTable, DataColumn column, int[] testIndexes, CultureInfo cultureInfo)
        {
            int allowableErrors = GetAllowableErrorCount(testIndexes.Length);
            int errorCount = 0;
            int passCount = 0;
            for (int i = 0; i < testIndexes.Length; i++)
            {
                int index = testIndexes[i];
                string text = csvTable.Rows[index][column.Ordinal] as string;
                if (!String.IsNullOrEmpty(text))
                {
                    text = text.Trim();
                    if (!String.IsNullOrEmpty(text))
                    {
                        if (CouldBeFloat(text, cultureInfo))
                        {
                            passCount++;
                        }
                        else
                        {
                            errorCount++;
                        }
                        // Here the threshold test runs after every value rather than only after a
                        // failure; the outcome is the same because errorCount changes only on
                        // failure.
                        if (errorCount > allowableErrors)
                        {
                            return 100;
                        }
                    }
                }
            }
            if (errorCount > 0)
            {
                return 100.0f * errorCount / (passCount + errorCount);
            }
            return 0;
        }

        public static int GetAllowableErrorCount(int numberOfRows)
        {
            // Five percent of the row count, rounded half up: 30 rows give 1.5+0.5 = 2, while 9
            // rows give 0.45+0.5 = 0.95, truncated to 0, so fewer than 10 rows allow no errors.
            float errorRate = MAX_ERROR_PERCENT / 100;
            return (int)(0.5 + errorRate * numberOfRows);
        }

        public static bool CouldBeFloat(string text, CultureInfo cultureInfo)
        {
            float value;
            return Single.TryParse(text, FloatStyles, cultureInfo, out value);
        }

        public static float? ConvertToFloat(string text, CultureInfo cultureInfo)
        {
            float value;
            if (Single.TryParse(text, FloatStyles, cultureInfo, out value))
            {
                return value;
            }
            return null;
        }

        public static float ColumnDoubleErrorPercentage(DataTable csvTable, DataColumn column, int[] testIndexes, CultureInfo cultureInfo)
        {
            int allowableErrors = GetAllowableErrorCount(testIndexes.Length);
            int errorCount = 0;
            int passCount = 0;
            for (int i = 0; i < testIndexes.Length; i++)
            {
                int index = testIndexes[i];
                string text = csvTable.Rows[index][column.Ordinal] as string;
                if (!String.IsNullOrEmpty(text))
                {
                    text = text.Trim();
                    if (!String.IsNullOrEmpty(text))
                    {
                        if (CouldBeDouble(text, cultureInfo))
                        {
                            passCount++;
                        }
                        else
                        {
                            errorCount++;
                        }
                        if (errorCount > allowableErrors)
                        {
                            return 100;
                        }
                    }
                }
            }
            if (errorCount > 0)
            {
                return 100.0f * errorCount / (passCount + errorCount);
            }
            return 0;
        }

        public static bool CouldBeDouble(string text, CultureInfo cultureInfo)
        {
            double value;
            // Uses the same FloatStyles as CouldBeFloat, so this check differs from the Single one
            // only in range and precision.
            return Double.TryParse(text, FloatStyles, cultureInfo, out value);
        }

        public static double? ConvertToDouble(string text, CultureInfo cultureInfo)
        {
            double value;
            if (Double.TryParse(text, FloatStyles, cultureInfo, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Accepts "yes" and "no" in any letter case, then whatever Boolean.TryParse accepts, which
        /// covers "true" and "false" in any case; "1" and "0" are not Boolean.
        /// </summary>
        public static bool IsBoolean(string text)
        {
            // String.Compare with ignoreCase set compares under the current culture rather than
            // ordinally.
            if (String.Compare(text, "no", true) == 0 || String.Compare(text, "yes", true) == 0)
            {
                return true;
            }
            bool value;
            return Boolean.TryParse(text, out value);
        }
    }

    public class DateTimeConverData
    {
        public string InputText { get; set; }
        public string DateText { get; set; }
        public string TimeText { get; set; }
    }
}
