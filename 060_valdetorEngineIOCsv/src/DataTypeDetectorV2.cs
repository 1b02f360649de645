using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using valdetor.Engine.IO.Csv.Detection;
using valdetor.Engine.Model;
using TypeEnum = valdetor.Engine.Model.TypeEnum;

namespace valdetor.Engine.IO.Csv
{
    /// <summary>
    /// Optimized type detection with early exit and priority format ordering.
    ///
    /// Key improvements:
    /// 1. Single-pass value collection (avoid repeated testIndexes lookup)
    /// 2. DateTime sampling (check the first 100 values before verifying on all values)
    /// 3. Priority format ordering (try common formats first)
    /// 4. Early exit once a type is detected
    /// </summary>
    public static class DataTypeDetectorV2
    {
        /// <summary>
        /// Share of non-empty values that may fail a test before a type is rejected; 5.0 means one
        /// bad value in twenty.
        /// </summary>
        private const float MAX_ERROR_PERCENT = 5.0f;
        /// <summary>
        /// Upper bound on how many leading values are used to pick a date format before it is
        /// checked against the whole column.
        /// </summary>
        private const int DATETIME_SAMPLE_SIZE = 100;
        /// <summary>
        /// Number of rows passed to TypeHeuristics.AnalyzeColumn as its sample size.
        /// </summary>
        private const int HEURISTIC_SAMPLE_SIZE = 10;

        /// <summary>
        /// Integer parsing accepts grouping separators, parentheses for negatives and a currency
        /// symbol, so "(1,200)" counts as an integer. These flags include no decimal point.
        /// </summary>
        private static readonly NumberStyles IntStyles =
            NumberStyles.AllowLeadingWhite |
            NumberStyles.AllowTrailingWhite |
            NumberStyles.AllowLeadingSign |
            NumberStyles.AllowParentheses |
            NumberStyles.AllowThousands |
            NumberStyles.AllowCurrencySymbol;

        /// <summary>
        /// Decimal parsing adds a decimal point and exponent, but has no parentheses or currency
        /// symbol. A value like "$5" is therefore an integer and never a decimal.
        /// </summary>
        private static readonly NumberStyles FloatStyles =
            NumberStyles.AllowLeadingWhite |
            NumberStyles.AllowTrailingWhite |
            NumberStyles.AllowLeadingSign |
            NumberStyles.AllowDecimalPoint |
            NumberStyles.AllowThousands |
            NumberStyles.AllowExponent;

        /// <summary>
        /// Detect column type with optimized algorithm
        /// </summary>
        public static ColumnInfo DetectColumnType(DataTable csvTable, DataColumn column, int[] testIndexes, CultureInfo cultureInfo)
        {
            // RowCount is the number of sampled rows, empty ones included, not the number of rows
            // in the table.
            ColumnInfo columnInfo = new ColumnInfo()
            {
                ColumnName = column.ColumnName,
                DetectedColumnType = TypeEnum.Unknown,
                RowCount = testIndexes.Length
            };

            // OPTIMIZATION 1: Single-pass value collection
            // Extract all non-null values once, avoid repeated table lookups
            var (values, nullCount) = ExtractValues(csvTable, column, testIndexes);
            columnInfo.NullCount = nullCount;

            // A column whose sampled cells are all null, empty or whitespace stays TypeUnknown and
            // gets no format.
            if (values.Count == 0)
            {
                return columnInfo;  // Return Unknown for empty column
            }

            // OPTIMIZATION 2: Type hints from heuristics
            // Allows skipping numeric or DateTime detection
            var typeHints = TypeHeuristics.AnalyzeColumn(csvTable, column, testIndexes, sampleSize: HEURISTIC_SAMPLE_SIZE);

            // The tolerance is based on non-empty values only, so empty cells never use up the
            // error budget. For example, 40 values give (int)(0.5 + 2.0) = 2 allowed errors.
            int allowableErrors = GetAllowableErrorCount(values.Count);

            // Level 1: Boolean (most specific, check first)
            if (TryDetectBoolean(values, allowableErrors))
            {
                // Boolean is tested before numeric, so a column of only "yes"/"no"/"true"/"false"
                // never becomes numeric.
                columnInfo.DetectedColumnType = TypeEnum.Boolean;
                return columnInfo;
            }

            // Level 2: Numeric (if not skipped by heuristics)
            if (!typeHints.SkipNumeric)
            {
                // When the heuristics set SkipInteger, whole numbers are classified as Float, so
                // the result can only be Single or Double.
                TypeEnum? numericType = TryDetectNumeric(values, allowableErrors, typeHints.SkipInteger, cultureInfo);
                if (numericType.HasValue)
                {
                    columnInfo.DetectedColumnType = numericType.Value;
                    return columnInfo;
                }
            }

            // Level 3: DateTime (with sampling and priority formats)
            if (!typeHints.SkipDateTime)
            {
                // Dates are tried only after numbers fail. A column of compact digit-only dates
                // that parse as integers is reported as a number.
                string format = TryDetectDateTime(values, allowableErrors, cultureInfo);
                if (format != null)
                {
                    columnInfo.DetectedColumnType = TypeEnum.DateTime;
                    columnInfo.ColumnFormat = format;
                    return columnInfo;
                }
            }

            // Fallback: Keep as Unknown type (opaque storage)
            return columnInfo;
        }

        /// <summary>
        /// OPTIMIZATION 1: Extract all values in a single pass
        /// </summary>
        private static (List<string> values, int nullCount) ExtractValues(
            DataTable table,
            DataColumn column,
            int[] testIndexes)
        {
            // Values are trimmed once here, so the later parsers never see the surrounding
            // whitespace.
            List<string> values = new List<string>(testIndexes.Length);
            int nullCount = 0;

            for (int i = 0; i < testIndexes.Length; i++)
            {
                int rowIndex = testIndexes[i];
                // A cell that does not hold a string, such as DBNull, becomes null through "as"
                // and is counted as null.
                string text = table.Rows[rowIndex][column.Ordinal] as string;

                if (string.IsNullOrEmpty(text))
                {
                    nullCount++;
                    continue;
                }

                text = text.Trim();
                if (text.Length == 0)
                {
                    nullCount++;
                    continue;
                }

                values.Add(text);
            }

            return (values, nullCount);
        }

        /// <summary>
        /// Level 1: Boolean detection
        /// </summary>
        private static bool TryDetectBoolean(List<string> values, int allowableErrors)
        {
            int errorCount = 0;

            foreach (string text in values)
            {
                // Failures are allowed up to and including allowableErrors; only the next one
                // rejects the type.
                if (!IsBoolean(text))
                {
                    errorCount++;
                    if (errorCount > allowableErrors)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Level 2: Numeric detection (Int, Long, Float, Double)
        /// </summary>
        private static TypeEnum? TryDetectNumeric(List<string> values, int allowableErrors, bool skipInteger, CultureInfo cultureInfo)
        {
            int errorCount = 0;
            bool needsLong = false;
            bool needsFloat = false;

            foreach (string text in values)
            {
                // Failures here are tolerated, so the chosen numeric type can come from fewer
                // values than the column holds.
                var classification = ClassifyNumericValue(text, skipInteger, cultureInfo);

                if (classification == NumericClassification.NotNumeric)
                {
                    errorCount++;
                    if (errorCount > allowableErrors)
                    {
                        return null;  // Not numeric
                    }
                    continue;
                }

                // Track widening requirements
                if (classification == NumericClassification.Long)
                {
                    // Widening only ever goes up. One value beyond int range makes the whole
                    // column Int64, and one decimal anywhere makes it floating point.
                    needsLong = true;
                }
                else if (classification == NumericClassification.Float)
                {
                    needsFloat = true;
                }
            }

            // DetermineNumericType checks Float before Long, so a column mixing large integers and
            // decimals becomes Single or Double, never Int64.
            return DetermineNumericType(values, needsFloat, needsLong, cultureInfo);
        }

        /// <summary>
        /// Classify a single numeric value
        /// </summary>
        private static NumericClassification ClassifyNumericValue(string text, bool skipInteger, CultureInfo cultureInfo)
        {
            // Fast-path: try int first
            if (!skipInteger && int.TryParse(text, IntStyles, cultureInfo, out int intValue))
            {
                // The parsed value is not used; only whether the parse succeeds matters.
                return NumericClassification.Int;
            }

            // Try long
            if (!skipInteger && long.TryParse(text, IntStyles, cultureInfo, out long longValue))
            {
                return NumericClassification.Long;
            }

            // Try float
            if (float.TryParse(text, FloatStyles, cultureInfo, out float floatValue))
            {
                // On .NET Core 3.0 and later, an out-of-range float parses as infinity instead of
                // failing, so large values normally end here and not at the double branch.
                return NumericClassification.Float;
            }

            // Try double (for large numbers that exceed float range)
            if (double.TryParse(text, FloatStyles, cultureInfo, out double doubleValue))
            {
                // Double-only values are still reported as Float. NeedsDoublePrecision decides
                // later whether the column is Single or Double.
                return NumericClassification.Float;  // Will widen to double if needed
            }

            return NumericClassification.NotNumeric;
        }

        /// <summary>
        /// Determine final numeric type based on widening requirements
        /// </summary>
        private static TypeEnum? DetermineNumericType(List<string> values, bool needsFloat, bool needsLong, CultureInfo cultureInfo)
        {
            if (needsFloat)
            {
                // Check if we need double precision
                return NeedsDoublePrecision(values, cultureInfo) ? TypeEnum.Double : TypeEnum.Single;
            }

            if (needsLong)
            {
                return TypeEnum.Int64;
            }

            return TypeEnum.Int32;
        }

        /// <summary>
        /// Check if float range exceeded (needs double)
        /// Only called when needsFloat is true
        /// </summary>
        private static bool NeedsDoublePrecision(List<string> values, CultureInfo cultureInfo)
        {
            foreach (string text in values)
            {
                // Try parsing as float - if it overflows to infinity, we need double
                if (float.TryParse(text, FloatStyles, cultureInfo, out float floatValue))
                {
                    // An out-of-range value such as "1e40" parses to float infinity; that alone
                    // marks the column as Double.
                    if (float.IsInfinity(floatValue) || float.IsNaN(floatValue))
                    {
                        return true;  // Float overflow - need double
                    }
                    continue;  // Fits in float
                }

                // If we get here and float parse failed, the value needs double precision
                if (double.TryParse(text, FloatStyles, cultureInfo, out double doubleValue))
                {
                    // The double parse succeeds for values that the float parse rejected. Values
                    // that fail both parsers are the tolerated errors and are skipped.
                    return true;  // Value parses as double but not float - need double
                }
            }

            // Digits lost to float rounding are not checked. Only range overflow leads to Double.
            return false;  // All values fit in single precision float
        }

        /// <summary>
        /// Level 3: DateTime detection with sampling and priority formats
        /// </summary>
        private static string TryDetectDateTime(List<string> values, int allowableErrors, CultureInfo cultureInfo)
        {
            // This guard covers callers other than DetectColumnType, which already returns early
            // when there are no values.
            if (values.Count == 0)
            {
                return null;
            }

            // OPTIMIZATION: Check sample first instead of entire dataset
            // A format matching the sample is then verified on the full set
            int sampleSize = Math.Min(DATETIME_SAMPLE_SIZE, values.Count);
            // The sample is the first values in testIndexes order, not a random draw, so how
            // representative it is depends on the index array.
            List<string> sampleValues = values.Take(sampleSize).ToList();
            // Because the sample has its own tolerance, a sample of 10 gets (int)(0.5 + 0.5) = 1.
            // The sample stage still demands zero errors anyway.
            int sampleAllowableErrors = GetAllowableErrorCount(sampleValues.Count);

            // OPTIMIZATION 2: Try priority formats first
            string[] priorityDateFormats = DateTimeFormatHelper.GetPriorityDateFormats();
            string[] priorityDateTimeFormats = DateTimeFormatHelper.GetPriorityDateTimeFormats();

            // Phase 1: Priority date-only formats
            string result = TryPriorityFormatsWithVerification(
                values, sampleValues,
                sampleSize, allowableErrors, sampleAllowableErrors,
                priorityDateFormats, cultureInfo);
            // Date-only priority formats are tried before date-time ones, so the first one that
            // fits, in helper order, wins.
            if (result != null)
            {
                return result;
            }

            // Phase 2: Priority datetime formats
            result = TryPriorityFormatsWithVerification(
                values, sampleValues,
                sampleSize, allowableErrors, sampleAllowableErrors,
                priorityDateTimeFormats, cultureInfo);
            if (result != null)
            {
                return result;
            }

            // Phase 3: Skip full search if no sample value parses with a priority format
            // and no sample value looks date-like
            if (ShouldSkipFullSearch(sampleValues, priorityDateFormats, priorityDateTimeFormats, cultureInfo))
            {
                // The full search is skipped only when no sample value parses with any priority
                // format and none has date-like separators and digits.
                return null;
            }

            // Phase 4: Full format search against all loaded formats
            return TryAllFormatsWithFallback(values, allowableErrors, cultureInfo);
        }

        /// <summary>
        /// Try priority formats on sample, verify on full set
        /// </summary>
        private static string TryPriorityFormatsWithVerification(
            List<string> fullValues,
            List<string> sampleValues,
            int sampleSize,
            int fullAllowableErrors,
            int sampleAllowableErrors,
            string[] formats,
            CultureInfo cultureInfo)
        {
            // Try on sample first
            string matchingFormat = TryFormatListOnSample(sampleValues, formats, cultureInfo, sampleAllowableErrors);
            // The sample must match with zero errors. The full-column check that follows may then
            // allow up to fullAllowableErrors.
            if (matchingFormat == null)
            {
                return null;
            }

            // If sample was full column (no additional values), return immediately
            if (sampleSize < fullValues.Count)
            {
                // Verify format on full set
                if (!VerifyFormatOnFullSet(fullValues, matchingFormat, cultureInfo, fullAllowableErrors))
                {
                    // If a priority format fails on the full set, no other format in that list is
                    // tried. The search moves on to the next phase.
                    return null;  // Sample didn't represent full set accurately
                }
            }

            return matchingFormat;
        }

        /// <summary>
        /// Check if sample suggests full search is unnecessary
        /// </summary>
        private static bool ShouldSkipFullSearch(
            List<string> sampleValues,
            string[] priorityDateFormats,
            string[] priorityDateTimeFormats,
            CultureInfo cultureInfo)
        {
            // Check if any of the sample would parse as a date at all
            int parsableCount = CountParsableValues(sampleValues, priorityDateFormats, priorityDateTimeFormats, cultureInfo);

            // If any value of the sample parses, continue with full search
            if (parsableCount > 0)
            {
                // A value that parses with a priority format yet failed the zero-error sample test
                // still sends the column to the full search.
                return false;
            }

            // No values in sample parse as dates - likely not a date column
            // Check if any value looks date-like to be safe
            return !sampleValues.Any(LooksLikeDate);
        }

        /// <summary>
        /// Fallback: try all formats (when priority formats fail)
        /// </summary>
        private static string TryAllFormatsWithFallback(
            List<string> values,
            int allowableErrors,
            CultureInfo cultureInfo)
        {
            string[] allDateFormats = DateTimeFormatHelper.GetCachedDateFormats();
            string[] allDateTimeFormats = DateTimeFormatHelper.GetCachedDateTimeFormats();
            // This collects formats whose error counts fell under the limit. It is shared between
            // the date and date-time passes, so the fallback below can choose across both.
            var errorCounts = new Dictionary<string, int>();

            // Try all date-only formats
            string result = TryFormatArray(values, allDateFormats, allowableErrors, cultureInfo, errorCounts);
            if (result != null)
            {
                return result;
            }

            // Try all datetime formats
            result = TryFormatArray(values, allDateTimeFormats, allowableErrors, cultureInfo, errorCounts);
            if (result != null)
            {
                return result;
            }

            // If we found any format with small error count, pick the best one
            if (errorCounts.Count > 0)
            {
                // On equal error counts, OrderBy is stable and keeps the insertion order, so the
                // earlier-tried format wins.
                return errorCounts.OrderBy(p => p.Value).First().Key;
            }

            return null;
        }

        /// <summary>
        /// Try formats from array, track errors for best-fit selection
        /// </summary>
        private static string TryFormatArray(
            List<string> values,
            string[] formats,
            int allowableErrors,
            CultureInfo cultureInfo,
            Dictionary<string, int> errorCounts)
        {
            foreach (string format in formats)
            {
                int errorCount = DateTimeFormatErrorCount(values, format, cultureInfo, allowableErrors);
                // A perfect match returns at once, even if a later format would fit as well.
                if (errorCount == 0)
                {
                    return format;
                }

                // Inclusive "<=" keeps a format with exactly allowableErrors failures. With a
                // tolerance of 0 nothing is recorded, so only perfect matches count.
                if (errorCount <= allowableErrors)
                {
                    errorCounts[format] = errorCount;
                }
            }

            return null;
        }

        /// <summary>
        /// Try format list on sample values
        /// </summary>
        private static string TryFormatListOnSample(
            List<string> values,
            string[] formats,
            CultureInfo cultureInfo,
            int allowableErrors)
        {
            foreach (string format in formats)
            {
                int errorCount = DateTimeFormatErrorCount(values, format, cultureInfo, allowableErrors);
                if (errorCount == 0)
                {
                    return format;
                }
            }

            return null;
        }

        /// <summary>
        /// Verify format works on full dataset
        /// </summary>
        private static bool VerifyFormatOnFullSet(
            List<string> values,
            string format,
            CultureInfo cultureInfo,
            int allowableErrors)
        {
            int errorCount = DateTimeFormatErrorCount(values, format, cultureInfo, allowableErrors);
            // This is inclusive, like the "<=" used for best-fit candidates.
            return errorCount <= allowableErrors;
        }

        private static int CountParsableValues(
            List<string> values,
            string[] dateFormats,
            string[] dateTimeFormats,
            CultureInfo cultureInfo)
        {
            int parsableCount = 0;

            foreach (string text in values)
            {
                bool parsed = false;

                foreach (string format in dateFormats)
                {
                    // A value counts once it matches any single format; the formats need not agree
                    // across values.
                    if (DateTimeDetector.IsCorrectFormat(text, format, cultureInfo))
                    {
                        parsed = true;
                        break;
                    }
                }

                if (!parsed)
                {
                    foreach (string format in dateTimeFormats)
                    {
                        if (DateTimeDetector.IsCorrectFormat(text, format, cultureInfo))
                        {
                            parsed = true;
                            break;
                        }
                    }
                }

                if (parsed)
                {
                    parsableCount++;
                }
            }

            return parsableCount;
        }

        /// <summary>
        /// Test a single format against values, return error count
        /// Early exit if errors exceed threshold
        /// </summary>
        private static int DateTimeFormatErrorCount(
            List<string> values,
            string dateFormat,
            CultureInfo cultureInfo,
            int allowableErrors)
        {
            int errorCount = 0;

            foreach (string text in values)
            {
                if (!DateTimeDetector.IsCorrectFormat(text, dateFormat, cultureInfo))
                {
                    errorCount++;
                    // Counting stops at allowableErrors + 1. Callers can only tell "too many"
                    // apart, not the real count.
                    if (errorCount > allowableErrors)
                    {
                        return errorCount;  // Early exit
                    }
                }
            }

            return errorCount;
        }

        /// <summary>
        /// Check if a value looks like it could be a date (very basic)
        /// Used to avoid skipping full search if values have date-like patterns
        /// </summary>
        private static bool LooksLikeDate(string text)
        {
            // The 6 to 40 length bounds keep short codes and long text out of the date-like check.
            if (string.IsNullOrEmpty(text) || text.Length < 6 || text.Length > 40)
            {
                return false;
            }

            // Must have at least one date-like indicator
            bool hasDateSeparator = false;
            int digitCount = 0;
            foreach (char c in text)
            {
                if (char.IsDigit(c))
                {
                    digitCount++;
                }
                else if (c == '-' || c == '/' || c == '.' || c == ':')
                {
                    hasDateSeparator = true;
                }
            }

            // If has date separators and reasonable digit count, might be a date
            return hasDateSeparator && digitCount >= 4;
        }

        // Legacy helper methods (kept for compatibility)
        private static bool IsBoolean(string text)
        {
            if (string.Equals(text, "no", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(text, "yes", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // bool.TryParse adds "true"/"false" in any case, with whitespace around them allowed.
            return bool.TryParse(text, out _);
        }

        public static int GetAllowableErrorCount(int numberOfRows)
        {
            float errorRate = MAX_ERROR_PERCENT / 100;
            // Adding 0.5 before truncating rounds to the nearest whole number: 10 rows give 1, 9
            // rows give (int)0.95 = 0, and 30 rows give (int)2.0 = 2.
            return (int)(0.5 + errorRate * numberOfRows);
        }

        public static int[] GenerateAllIndexes(int rowCount)
        {
            int[] index = new int[rowCount];
            for (int i = 0; i < rowCount; i++)
            {
                index[i] = i;
            }
            return index;
        }

        public static int[] GenerateRandomIndexes(int rowCount, int maxIndexes)
        {
            // Seeding with maxIndexes makes the sample repeat for the same argument. Next can
            // return the same row more than once, so indexes may repeat.
            Random random = new Random(maxIndexes);
            int count = Math.Min(rowCount, maxIndexes);
            List<int> indexes = new List<int>();
            for (int i = 0; i < count; i++)
            {
                int value = random.Next(rowCount);
                indexes.Add(value);
            }
            return indexes.ToArray();
        }

        public static int? ConvertToInteger(string textValue, CultureInfo cultureInfo)
        {
            if (int.TryParse(textValue, IntStyles, cultureInfo, out int intValue))
            {
                return intValue;
            }
            return null;
        }

        public static long? ConvertToLong(string textValue, CultureInfo cultureInfo)
        {
            if (long.TryParse(textValue, IntStyles, cultureInfo, out long longValue))
            {
                return longValue;
            }
            return null;
        }

        public static float? ConvertToFloat(string text, CultureInfo cultureInfo)
        {
            if (float.TryParse(text, FloatStyles, cultureInfo, out float floatValue))
            {
                return floatValue;
            }
            return null;
        }

        public static double? ConvertToDouble(string text, CultureInfo cultureInfo)
        {
            if (double.TryParse(text, FloatStyles, cultureInfo, out double doubleValue))
            {
                return doubleValue;
            }
            return null;
        }

        /// <summary>
        /// Float also covers values that fit only in double. See ClassifyNumericValue.
        /// </summary>
        private enum NumericClassification
        {
            Int,
            Long,
            Float,
            NotNumeric
        }
    }
}
