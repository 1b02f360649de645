using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Enrichment.AutoML
{
    /// <summary>
    /// Intelligent feature selection engine that filters dataset attributes based on
    /// variance, missing rates, cardinality, and user preferences.
    /// </summary>
    public static class FeatureSelector
    {
        /// <summary>
        /// Maximum missing value percentage allowed for a feature to be selected.
        /// </summary>
        private const double MaxMissingPercentage = 10.0;

        /// <summary>
        /// Maximum percentage for a single value (near-constant check).
        /// </summary>
        private const double MaxConstantPercentage = 95.0;

        /// <summary>
        /// Maximum cardinality for categorical feature selection.
        /// </summary>
        private const int MaxCategoricalCardinality = 50;

        /// <summary>
        /// Minimum cardinality for categorical feature selection.
        /// </summary>
        private const int MinCategoricalCardinality = 2;

        /// <summary>
        /// Minimum variance (as a ratio to mean) for numeric features.
        /// </summary>
        private const double MinAttributeVariance = 0.01;

        /// <summary>
        /// Selects optimal features from a dataset based on analysis results and configuration.
        /// </summary>
        /// <param name="log">The case-level log containing the dataset.</param>
        /// <param name="analysis">Optional pre-computed analysis results. If null, will compute.</param>
        /// <param name="config">Optional configuration for feature selection. Uses defaults if null.</param>
        /// <returns>Feature selection results with selected/excluded features and reasons.</returns>
        public static FeatureSelectionResult SelectFeatures(
            SuperLog log,
            DatasetAnalysisResult analysis = null,
            FeatureSelectionConfig config = null)
        {
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            // Compute analysis if not provided
            if (analysis == null)
            {
                // Passing a precomputed analysis avoids a second full statistics pass over the
                // log.
                analysis = DatasetAnalyzer.Analyze(log, null);
            }

            // Use default config if not provided
            config = config ?? new FeatureSelectionConfig();

            var result = new FeatureSelectionResult();

            // Any failure while filtering is logged and swallowed. The caller receives whatever
            // was collected up to that point, with the error text in Summary instead of an
            // exception.
            try
            {
                // Process numeric attributes
                foreach (var attr in analysis.NumericAttributes)
                {
                    ProcessNumericAttribute(attr, config, result);
                }

                // Process categorical attributes
                foreach (var attr in analysis.CategoricalAttributes)
                {
                    ProcessCategoricalAttribute(attr, config, result);
                }

                // Apply force-include from config
                if (config.ForceIncludeFeatures != null)
                {
                    foreach (var feature in config.ForceIncludeFeatures)
                    {
                        // List.Contains and List.Remove use exact, case-sensitive string equality,
                        // so only an entry spelled exactly as in ForceIncludeFeatures is taken out
                        // of the exclusions here. Both the entry and its reason are removed, so
                        // ExclusionReasons keys stay in step with ExcludedFeatures.
                        if (result.ExcludedFeatures.Contains(feature))
                        {
                            result.ExcludedFeatures.Remove(feature);
                            result.ExclusionReasons.Remove(feature);
                        }

                        // Find the attribute and add it
                        var numericAttr = analysis.NumericAttributes.FirstOrDefault(a =>
                            string.Equals(a.AttributeName, feature, StringComparison.OrdinalIgnoreCase));
                        var categoricalAttr = analysis.CategoricalAttributes.FirstOrDefault(a =>
                            string.Equals(a.AttributeName, feature, StringComparison.OrdinalIgnoreCase));

                        // The Contains guard keeps a feature that passed the normal checks from
                        // being listed twice. Its statistics hint is then kept rather than
                        // replaced.
                        if (numericAttr != null && !result.SelectedNumericFeatures.Contains(feature))
                        {
                            result.SelectedNumericFeatures.Add(feature);
                            result.FeatureImportanceHints[feature] = "Force-included by configuration";
                        }
                        else if (categoricalAttr != null && !result.SelectedCategoricalFeatures.Contains(feature))
                        {
                            result.SelectedCategoricalFeatures.Add(feature);
                            result.FeatureImportanceHints[feature] = "Force-included by configuration";
                        }
                    }
                }

                // Apply force-exclude from config
                if (config.ForceExcludeFeatures != null)
                {
                    // Force-exclude runs after force-include, so a name in both lists ends up
                    // excluded.
                    foreach (var feature in config.ForceExcludeFeatures)
                    {
                        // The numeric and categorical checks are independent ifs, so a name in
                        // both selected lists is added to ExcludedFeatures twice.
                        if (result.SelectedNumericFeatures.Contains(feature))
                        {
                            result.SelectedNumericFeatures.Remove(feature);
                            result.ExcludedFeatures.Add(feature);
                            result.ExclusionReasons[feature] = "Force-excluded by configuration";
                        }

                        if (result.SelectedCategoricalFeatures.Contains(feature))
                        {
                            result.SelectedCategoricalFeatures.Remove(feature);
                            result.ExcludedFeatures.Add(feature);
                            result.ExclusionReasons[feature] = "Force-excluded by configuration";
                        }

                        // The hint is removed even when the name was not selected, so no hint is
                        // left behind for a force-excluded name.
                        result.FeatureImportanceHints.Remove(feature);
                    }
                }

                // Generate summary
                result.Summary = GenerateSummary(result);
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, "FeatureSelector: Feature selection failed");
                result.Summary = $"Feature selection error: {ex.Message}";
            }

            return result;
        }

        /// <summary>
        /// Gets a quick feature recommendation without full statistics calculation.
        /// </summary>
        /// <param name="log">The case-level log containing the dataset.</param>
        /// <returns>Tuple of (recommended numeric features, recommended categorical features).</returns>
        public static (List<string> numericFeatures, List<string> categoricalFeatures) GetQuickRecommendation(SuperLog log)
        {
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            var numericFeatures = new List<string>();
            var categoricalFeatures = new List<string>();

            // Get column names from case table
            var columnNames = log.CaseTable.GetColumnNames();

            foreach (var columnName in columnNames)
            {
                // A null name cannot be used for the name checks or the row lookup, so it is
                // skipped.
                if (columnName == null)
                    continue;

                // Skip standard columns
                if (IsStandardColumn(columnName) || IsCalculatedColumn(columnName) || IsIdColumn(columnName))
                    continue;

                // Get sample value to determine type
                object sampleValue = null;
                // The first non-null value decides the column's type. A column whose values are
                // all null is skipped entirely.
                foreach (var caseRow in log.CaseView.Rows)
                {
                    var value = caseRow.GetValue(columnName);
                    if (value != null)
                    {
                        sampleValue = value;
                        break;
                    }
                }

                if (sampleValue == null)
                    continue;

                // Determine data type from sample value
                var type = sampleValue.GetType();

                // Check for numeric types
                bool isNumeric = type == typeof(int) || type == typeof(long) ||
                                 type == typeof(float) || type == typeof(double) ||
                                 type == typeof(decimal);

                // The type test matches exact runtime types only. Values such as short, byte,
                // DateTime or TimeSpan fall through every branch, and the column is not
                // recommended.
                if (isNumeric)
                {
                    numericFeatures.Add(columnName);
                }
                else if (type == typeof(bool))
                {
                    // Boolean columns are treated as categorical
                    categoricalFeatures.Add(columnName);
                }
                else if (type == typeof(string))
                {
                    // Check cardinality for string columns
                    var distinctValues = new HashSet<string>();
                    // Cardinality is estimated from a sample, not from the whole column. Because
                    // the break fires only once the count passes 100, the sample holds at most 101
                    // non-null values. A column with 40 distinct values in that sample but
                    // hundreds further down is still recommended.
                    int sampleCount = 0;
                    foreach (var caseRow in log.CaseView.Rows)
                    {
                        var value = caseRow.GetValue(columnName);
                        if (value != null)
                        {
                            var strValue = value.ToString();
                            if (strValue != null)
                            {
                                distinctValues.Add(strValue);
                                sampleCount++;
                                // Stop once the sample exceeds 100 values
                                if (sampleCount > 100)
                                    break;
                            }
                        }
                    }

                    // Add if reasonable cardinality for categorical
                    if (distinctValues.Count >= MinCategoricalCardinality &&
                        distinctValues.Count <= MaxCategoricalCardinality)
                    {
                        // Unlike the full path, this check looks only at distinct counts. Missing
                        // rate and dominance of a single value are not checked here.
                        categoricalFeatures.Add(columnName);
                    }
                }
            }

            return (numericFeatures, categoricalFeatures);
        }

        /// <summary>
        /// Processes a numeric attribute and determines if it should be selected.
        /// </summary>
        private static void ProcessNumericAttribute(
            AttributeStats attr,
            FeatureSelectionConfig config,
            FeatureSelectionResult result)
        {
            // Check for high missing rate
            if (attr.MissingPercentage > config.MaxMissingPercentage)
            {
                result.ExcludedFeatures.Add(attr.AttributeName);
                result.ExclusionReasons[attr.AttributeName] = $"High missing rate ({attr.MissingPercentage:F1}%)";
                return;
            }

            // Check for ID-like behavior
            if (IsIdColumn(attr.AttributeName))
            {
                result.ExcludedFeatures.Add(attr.AttributeName);
                result.ExclusionReasons[attr.AttributeName] = "Appears to be an ID column";
                return;
            }

            // Check for calculated column names - they may cause data leakage
            if (IsCalculatedColumn(attr.AttributeName))
            {
                result.ExcludedFeatures.Add(attr.AttributeName);
                result.ExclusionReasons[attr.AttributeName] = "Calculated column (may cause data leakage)";
                return;
            }

            // Check for zero variance (all values the same)
            if (attr.StandardDeviation.HasValue && attr.MeanValue.HasValue)
            {
                var mean = Math.Abs(attr.MeanValue.Value);
                // Near a zero mean the ratio would blow up or divide by zero, so the variance test
                // is skipped. A column that is constantly zero, or whose values centre on zero, is
                // therefore always selected here. The test is also skipped when either statistic
                // is missing.
                if (mean > 0.001)
                {
                    var coefficientOfVariation = attr.StandardDeviation.Value / mean;
                    if (coefficientOfVariation < MinAttributeVariance)
                    {
                        result.ExcludedFeatures.Add(attr.AttributeName);
                        result.ExclusionReasons[attr.AttributeName] = "Very low variance (near-constant)";
                        return;
                    }
                }
            }

            // Feature is valid - select it by default
            result.SelectedNumericFeatures.Add(attr.AttributeName);

            // Build importance hint
            string hint = $"Numeric feature with range [{attr.MinValue:F2}, {attr.MaxValue:F2}]";
            if (attr.StandardDeviation.HasValue)
            {
                hint += $", std={attr.StandardDeviation:F2}";
            }
            result.FeatureImportanceHints[attr.AttributeName] = hint;
        }

        /// <summary>
        /// Processes a categorical attribute and determines if it should be selected.
        /// </summary>
        private static void ProcessCategoricalAttribute(
            AttributeStats attr,
            FeatureSelectionConfig config,
            FeatureSelectionResult result)
        {
            // Check for high missing rate
            if (attr.MissingPercentage > config.MaxMissingPercentage)
            {
                result.ExcludedFeatures.Add(attr.AttributeName);
                result.ExclusionReasons[attr.AttributeName] = $"High missing rate ({attr.MissingPercentage:F1}%)";
                return;
            }

            // Check for ID-like behavior
            if (IsIdColumn(attr.AttributeName))
            {
                result.ExcludedFeatures.Add(attr.AttributeName);
                result.ExclusionReasons[attr.AttributeName] = "Appears to be an ID column";
                return;
            }

            // Check for calculated column names - they may cause data leakage
            if (IsCalculatedColumn(attr.AttributeName))
            {
                result.ExcludedFeatures.Add(attr.AttributeName);
                result.ExclusionReasons[attr.AttributeName] = "Calculated column (may cause data leakage)";
                return;
            }

            // Check for high cardinality (likely ID or free text)
            if (attr.DataType == AttributeDataType.HighCardinality)
            {
                result.ExcludedFeatures.Add(attr.AttributeName);
                result.ExclusionReasons[attr.AttributeName] =
                    $"High cardinality ({attr.UniqueValueCount} unique values)";
                return;
            }

            // Check cardinality is within acceptable range
            if (attr.UniqueValueCount > config.MaxCategoricalCardinality)
            {
                result.ExcludedFeatures.Add(attr.AttributeName);
                result.ExclusionReasons[attr.AttributeName] =
                    $"Too many unique values ({attr.UniqueValueCount} > {config.MaxCategoricalCardinality})";
                return;
            }

            if (attr.UniqueValueCount < MinCategoricalCardinality)
            {
                result.ExcludedFeatures.Add(attr.AttributeName);
                result.ExclusionReasons[attr.AttributeName] =
                    $"Too few unique values ({attr.UniqueValueCount})";
                return;
            }

            // Check for near-constant (one value dominates)
            if (attr.MostCommonValuePercentage > MaxConstantPercentage)
            {
                result.ExcludedFeatures.Add(attr.AttributeName);
                result.ExclusionReasons[attr.AttributeName] =
                    $"Near-constant ({attr.MostCommonValuePercentage:F1}% same value)";
                return;
            }

            // Feature is valid - select it by default
            result.SelectedCategoricalFeatures.Add(attr.AttributeName);

            // Build importance hint
            string topValuesStr = attr.TopValues.Count > 0
                ? string.Join(", ", attr.TopValues.Take(3).Select(v => $"'{v.Item1}'"))
                : "N/A";
            result.FeatureImportanceHints[attr.AttributeName] =
                $"Categorical with {attr.UniqueValueCount} values (top: {topValuesStr})";
        }

        /// <summary>
        /// Checks if a column is a standard CaseTable column that should be excluded from ML.
        /// </summary>
        /// <param name="columnName">The column name to check.</param>
        /// <returns>True if this is a standard CaseTable column.</returns>
        private static bool IsStandardColumn(string columnName)
        {
            // Matching is case-insensitive and uses the invariant culture, so names compare the
            // same under any UI culture.
            var lowerName = columnName.ToLowerInvariant();

            // Standard CaseTable columns
            return lowerName == "caseid" ||
                   lowerName == "case_id" ||
                   lowerName == "case id" ||
                   lowerName == "~caseid~" ||
                   lowerName == "~case~";
        }

        /// <summary>
        /// Checks if a column is a calculated column (name contains ~calc~).
        /// Calculated columns are excluded as they may cause data leakage.
        /// </summary>
        /// <param name="columnName">The column name to check.</param>
        /// <returns>True if this is a calculated column.</returns>
        private static bool IsCalculatedColumn(string columnName)
        {
            // Calculated columns contain ~calc~ in their name
            return columnName.Contains("~calc~", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks if a column name suggests it's an ID column.
        /// </summary>
        /// <param name="columnName">The column name to check.</param>
        /// <returns>True if the column appears to be an ID column.</returns>
        private static bool IsIdColumn(string columnName)
        {
            // Name checks are case-insensitive. The rule is purely name-based, so a numeric
            // measure whose name ends in "id" or "key" is excluded too.
            var lowerName = columnName.ToLowerInvariant();

            // Common ID patterns
            if (lowerName.EndsWith("id") || lowerName.EndsWith("_id") || lowerName.EndsWith("key"))
            {
                return true;
            }

            // Prefixes need the trailing underscore, so "identity" does not match here. It does
            // match the "identifier" substring test below only if it contains that word.
            if (lowerName.StartsWith("id_") || lowerName.StartsWith("pk_") || lowerName.StartsWith("fk_"))
            {
                return true;
            }

            if (lowerName == "guid" || lowerName == "uuid" || lowerName == "oid")
            {
                return true;
            }

            // These are substring tests, so a name that merely contains one of these words
            // anywhere is treated as an ID.
            var idPatterns = new[] { "identifier", "primarykey", "primary_key", "rowid", "row_id" };
            foreach (var pattern in idPatterns)
            {
                if (lowerName.Contains(pattern))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Generates a human-readable summary of the feature selection.
        /// </summary>
        private static string GenerateSummary(FeatureSelectionResult result)
        {
            // This is the raw list count. A name added to the exclusions more than once is counted
            // each time.
            var totalExcluded = result.ExcludedFeatures.Count;

            return $"Selected {result.SelectedNumericFeatures.Count} numeric and " +
                   $"{result.SelectedCategoricalFeatures.Count} categorical features. " +
                   $"Excluded {totalExcluded} attributes.";
        }
    }

    /// <summary>
    /// Configuration options for feature selection.
    /// </summary>
    public class FeatureSelectionConfig
    {
        /// <summary>
        /// Gets or sets the maximum allowed missing percentage for features.
        /// Default is 10%.
        /// </summary>
        public double MaxMissingPercentage { get; set; } = 10.0;

        /// <summary>
        /// Gets or sets the maximum cardinality for categorical features.
        /// Default is 50.
        /// </summary>
        public int MaxCategoricalCardinality { get; set; } = 50;

        /// <summary>
        /// Gets or sets features that should always be included.
        /// </summary>
        public List<string> ForceIncludeFeatures { get; set; }

        /// <summary>
        /// Gets or sets features that should always be excluded.
        /// </summary>
        public List<string> ForceExcludeFeatures { get; set; }
    }

    /// <summary>
    /// Result of feature selection analysis.
    /// </summary>
    public class FeatureSelectionResult
    {
        /// <summary>
        /// Gets or sets the selected numeric feature names.
        /// </summary>
        public List<string> SelectedNumericFeatures { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the selected categorical feature names.
        /// </summary>
        public List<string> SelectedCategoricalFeatures { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the excluded feature names.
        /// </summary>
        public List<string> ExcludedFeatures { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the exclusion reasons for each excluded feature.
        /// Key is feature name, value is reason.
        /// </summary>
        public Dictionary<string, string> ExclusionReasons { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Gets or sets the feature importance hints for selected features.
        /// Key is feature name, value is hint about feature's potential importance.
        /// </summary>
        public Dictionary<string, string> FeatureImportanceHints { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Gets or sets a human-readable summary of the selection.
        /// </summary>
        public string Summary { get; set; } = string.Empty;

        /// <summary>
        /// Gets the total number of selected features.
        /// </summary>
        public int TotalSelectedFeatures => SelectedNumericFeatures.Count + SelectedCategoricalFeatures.Count;
    }
}
