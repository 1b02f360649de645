/*
 * Fills a numeric column for each case that has no value for a dependent attribute, using the
 * dependent values of similar cases. Execute checks the settings, adds the value, confidence and
 * algorithm columns, applies the optional filter, and groups the still-empty cases by a key built
 * from their input attribute values. Inside each group, rows that have the dependent value are the
 * training data for rows that lack it. GetGroupValues extracts the training values once per group,
 * GetPredictedValueNew applies the per-case minimum and keeps the newest values, and
 * CalculatePrediction aggregates them and scores confidence. Settings round-trip as JSON, with the
 * filter list carried as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    public class OperatorRegressionPredictorV1 : IEnrichmentOperator
    {
        /// <summary>
        /// Names with no matching column are dropped in Execute; null or empty puts every case in
        /// one group.
        /// </summary>
        public string[] InputAttributeNames { get; set; }

        /// <summary>
        /// Excluded from JSON; its state is saved and restored through FilterListSettings instead.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        public string DependantAttributeName { get; set; }

        /// <summary>
        /// Optional per-case lower bound: a predicted value is only written when it is strictly
        /// greater than this attribute's value on the target case.
        /// </summary>
        public string MinimumValueAttributeName { get; set; }

        /// <summary>
        /// Execute raises a negative value to zero and keeps it there, so the property itself is
        /// changed by running.
        /// </summary>
        public double MinValueConstant { get; set; }

        /// <summary>
        /// Only used when greater than 1, to build the "Fixed" fallback value from a case's
        /// minimum.
        /// </summary>
        public double MinValueFactor { get; set; } = 1;

        /// <summary>
        /// JSON text of FilterList, refreshed by SaveSettingsToString and read back by
        /// LoadSettingsFromText.
        /// </summary>
        public string FilterListSettings { get; set; }

        /// <summary>
        /// Written to the algorithm column for values that came from aggregation rather than the
        /// fixed fallback.
        /// </summary>
        public string AlgorithmName { get; set; }

        [JsonIgnore]
        public string OperatorName => GetType().Name;

        public string NewAttributeName { get; set; }

        public EnumAggregateFunction AggregateFunction { get; set; } = EnumAggregateFunction.Mean;

        /// <summary>
        /// A prediction needs at least this many qualifying training values, otherwise none is
        /// made.
        /// </summary>
        public int MinimumCases { get; set; } = 2;

        /// <summary>
        /// Upper bound on training values used per prediction; it also sets the confidence scale in
        /// CalculatePrediction.
        /// </summary>
        public int MaximumCases { get; set; } = 10;

        /// <summary>
        /// Returns the same log instance after filling values in place; throws
        /// EnrichmentErrorException for missing names or when cases needed values and none were
        /// written.
        /// </summary>
        public valdetor.Engine.Model.Super.SuperLog Execute(valdetor.Engine.Model.Super.SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (DependantAttributeName == null)
            {
                throw new EnrichmentErrorException("DependantAttributeName == null");
            }
            if (NewAttributeName == null)
            {
                throw new EnrichmentErrorException("NewAttributeName == null");
            }
            // Starts as an empty list so GetCombinedValue always gets a non-null list, which puts
            // every case into a single group when no inputs are usable.
            var usedAttributeNames = new List<string>();
            if (InputAttributeNames != null)
            {
                usedAttributeNames = InputAttributeNames.Where(p => log.CaseTable.HasColumn(p)).ToList();
            }
            // Columns are only added when absent, so running again reuses existing columns and
            // only touches cases whose new value is still null.
            if (!log.CaseTable.HasColumn(NewAttributeName))
            {
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Double, false, SuperColumnType.Calculated, InputAttributeNames, null, NewAttributeName, DisplayFormatEnum.Number);
            }
            var confidenceColumnName = NewAttributeName + " - Confidence";
            if (!log.CaseTable.HasColumn(confidenceColumnName))
            {
                log.CaseTable.AddColumnLater(confidenceColumnName, TypeEnum.Double, false, SuperColumnType.Calculated, InputAttributeNames, null, confidenceColumnName, DisplayFormatEnum.Number);
            }
            // A text column is always added so a prediction that used no model can save the algorithm name.
            var algorithmColumnName = NewAttributeName + " - Algorithm";
            if (!log.CaseTable.HasColumn(algorithmColumnName))
            {
                log.CaseTable.AddColumnLater(algorithmColumnName, TypeEnum.String, false, SuperColumnType.Calculated, InputAttributeNames, null, algorithmColumnName, DisplayFormatEnum.Unknown);
            }
            // When a filter is set, only the cases it keeps are candidates, both as training rows
            // and as targets.
            var caseView = log.CaseView;
            if (FilterList != null)
            {
                caseView = FilterList.Execute(caseView);
            }
            // Clamping here keeps the fallback formulas from lowering a value below what the
            // minimum and factor give.
            if (MinValueConstant < 0)
            {
                MinValueConstant = 0;
            }

            // First, we look for cases that do NOT have the new column set. Those are the cases that we may need to predict a value for to fill.
            var casesWithOutNewAttribute = caseView.Rows.Where(p => p.GetValue(NewAttributeName) == null).ToList();

            // Rows that already hold a value in the new column take no part in the grouping, so
            // they are neither targets nor training data.
            var countCasesNeedingPrediction = 0;
            var countValuesPredicted = 0;

            // We are going to group the cases into different groups that define the different input columns, so groupResults[0] has all the cases with the same input attributes.
            var groupResults = casesWithOutNewAttribute
                    .Select(c => new { c, combinedValue = GetCombinedValue(c, usedAttributeNames) })
                    .GroupBy(a => a.combinedValue, a => a.c)
                    .Select(grp => grp)
                    .ToArray();

            // countCasesNeedingPrediction = how many cases were left over with no regression value.
            // After this run we can compare it against countValuesPredicted to see whether any prediction was produced at all.
            countCasesNeedingPrediction = casesWithOutNewAttribute.Count(p => p.GetValue(DependantAttributeName) == null);

            // Groups with no targets, or with no training rows, are skipped and write nothing.
            foreach (var grp in groupResults)
            {
                // Materialised once because the group is filtered twice below.
                var groupItemsAll = grp.ToArray();
                // We check if we have cases we need the generated regression value for
                // These are the cases where the DependantAttributeName is null. This is because the DependantAttributeName is the value we are predicting.
                var groupItemsNoDependent = groupItemsAll.Where(p => p.GetValue(DependantAttributeName) == null).ToList();

                // We then need to get the training cases that are where the DependantAttributeName is not null. We will use these values for the regression.
                var groupItemsWithDependent = groupItemsAll.Where(p => p.GetValue(DependantAttributeName) != null).ToList();

                Log.Debug($"Group {grp.Key} has {groupItemsAll.Length} cases,  groupItemsWithDependent.Count = {groupItemsWithDependent.Count} and groupItemsNoDependent.Count = {groupItemsNoDependent.Count}");

                // Both halves must be non-empty: without training rows nothing can be aggregated,
                // and without targets there is nothing to fill.
                if (groupItemsNoDependent.Count > 0 && groupItemsWithDependent.Count  > 0)
                {
                    // We can do a prediction.
                    var groupValues = GetGroupValues(groupItemsWithDependent);
                    // Training values are shared by the group, but each target can have its own
                    // minimum, so the prediction is recomputed per target.
                    for (var index = 0; index < groupItemsNoDependent.Count; index++)
                    {
                        var item = groupItemsNoDependent[index];
                        // Stays null when no minimum attribute is configured, so
                        // GetPredictedValueNew uses all training values.
                        double? minimumValue = null;
                        if (MinimumValueAttributeName != null)
                        {
                            minimumValue = GetMinValue(caseView, item);
                        }

                        // Direct call to GetPredictedValueNew using cached 'groupValues', avoiding multiple evaluations of OrderByDescending in GetGroupValues
                        var value = GetPredictedValueNew(groupValues, minimumValue);

                        // Captured per target so model-based rows are tagged with the configured
                        // name and fallback rows with "Fixed".
                        var action = AlgorithmName;
                        // The comparison is strict, so a prediction equal to the case's minimum is
                        // rejected and falls to the fallback branch.
                        if ((value != null) && ((minimumValue == null) || (value.Value.Item1 > minimumValue)))
                        {
                            item.SetValue(NewAttributeName, value.Value.Item1);
                            item.SetValue(confidenceColumnName, value.Value.Item2);
                            item.SetValue(algorithmColumnName, action);
                            countValuesPredicted++;
                        }
                        else if (minimumValue != null && MinValueFactor > 1)
                        {
                            //  This is an exception for hardcoding values.
                            if (minimumValue >= 0)
                            {
                                // Example: minimum 10, constant 2, factor 1.5 gives 2 + 10 * 1.5 =
                                // 17.
                                var fixedData = MinValueConstant + (minimumValue.Value * MinValueFactor);
                                item.SetValue(NewAttributeName, fixedData);
                            }
                            else
                            {
                                // For a negative minimum the factor works on its magnitude.
                                // Example: minimum -10, constant 2, factor 1.5 gives -10 + 2 +
                                // |-10 * 0.5| = -3.
                                var fixedData = minimumValue.Value + MinValueConstant + Math.Abs(minimumValue.Value * (MinValueFactor - 1));
                                if (value != null)
                                {
                                    // A rejected but present prediction still wins when it is
                                    // above the fixed value.
                                    var maxValue = Math.Max(value.Value.Item1, fixedData);
                                    item.SetValue(NewAttributeName, maxValue);
                                }
                                else
                                {
                                    item.SetValue(NewAttributeName, fixedData);
                                }
                            }
                            // Fallback rows get a flat confidence of 0.5 whatever the number of
                            // training rows.
                            item.SetValue(confidenceColumnName, 0.5);
                            item.SetValue(algorithmColumnName, "Fixed");
                            countValuesPredicted++;
                        }
                    }
                }
            }

            // Reports totals for the whole run, over all groups.
            Log.Information($"{OperatorName}: '{NewAttributeName}' - {countCasesNeedingPrediction} case(s) needed a prediction, {countValuesPredicted} value(s) written across {groupResults.Length} input group(s).");
            // Failing only when nothing at all was written means a run that fills some cases but
            // not others still succeeds.
            if (countCasesNeedingPrediction > 0 && countValuesPredicted == 0)
            {
                var failureMessage =
                    $"{OperatorName} produced no values for the predicted column '{NewAttributeName}': {countCasesNeedingPrediction} case(s) needed a prediction but none could be produced. " +
                    $"Each prediction needs an input group (keyed by {DescribeInputAttributes()}) that contains both " +
                    $"cases with a value for '{DependantAttributeName}' (training rows) and cases without one, and the group " +
                    $"must have at least MinimumCases={MinimumCases} usable training row(s). " +
                    $"Check that the dependent attribute is populated for some cases and that it shares the chosen input attribute value(s) with the cases that need a prediction.";
                Log.Error(failureMessage);
                throw new EnrichmentErrorException(failureMessage);
            }
            return log;
        }

        /// <summary>
        /// Uses the configured names as given, including any that Execute dropped for having no
        /// column.
        /// </summary>
        private string DescribeInputAttributes()
        {
            if (InputAttributeNames == null || InputAttributeNames.Length == 0)
            {
                return "no input attributes (all cases share one group)";
            }
            return String.Join(", ", InputAttributeNames);
        }

        /// <summary>
        /// Builds the training values straight from the rows, newest first by case end time. A row
        /// passes if it has a value for the minimum attribute or its dependent value is above
        /// minimumValue; with a null minimumValue the second test is false, so only the first
        /// applies.
        /// </summary>
        private (double, double )? GetPredictedValue( List<valdetor.Engine.Model.Super.SuperCaseRow> groupItemsCompleted, double ? minimumValue)
        {
            var values = groupItemsCompleted
                .Select(c => new { c, dependantValue = c.GetValue(DependantAttributeName) })
                .Select(a => new { a, minValue = MinimumValueAttributeName != null ? a.c.GetValue(MinimumValueAttributeName) : null })
                .Where(a => a.a.dependantValue != null)
                .Select(a => new { a, time = a.a.c.CalcCaseEndTime() })
                .Where(a => a.a.minValue != null || a.a.a.dependantValue > minimumValue)
                .OrderByDescending(a => a.time)
                .Select(a => (double)a.a.a.dependantValue)
                .Take(MaximumCases)
                .ToArray();
            // Checked after Take, so MinimumCases greater than MaximumCases can never be met.
            if (values.Length < MinimumCases)
            {
                return null;
            }
            return CalculatePrediction(values);
        }

        // This method works like GetPredictedValue, however we cache the large portion of the linq work in '{groupValues}'
        // in the calling loop so that the massive Where/Select/ToArray doesn't repeat for EVERY unpopulated item in the group!
        private (double, double)? GetPredictedValueNew(PredictionValues[] predictionValues, double? minimumValue)
        {
            // Deferred query; it is only run once by the ToArray after Take.
            IEnumerable<double> values;

            // Comparing against the target's own minimum is why this filtering cannot be cached
            // with the group values.
            if (minimumValue != null)
            {
                values = predictionValues
                    .Where(p => p.dependantValue > minimumValue)
                    .OrderByDescending(p => p.time)
                    .Select(p => (double)p.dependantValue);
            }
            else
            {
                values = predictionValues
                    .OrderByDescending(p => p.time)
                    .Select(p => (double)p.dependantValue);
            }
            
            // Example: MaximumCases 10 with 25 qualifying rows keeps the 10 with the latest case
            // end time.
            var takenValues = values.Take(MaximumCases).ToArray();
            // Example: MinimumCases 2 with one value above the minimum returns null, sending the
            // caller to the fallback or leaving the case empty.
            if (takenValues.Length < MinimumCases)
            {
                return null;
            }
            return CalculatePrediction(takenValues);
        }

        // This is a rewrite of the above to only type cast the 'p.dependantValue' once per case, preventing the same
        // property from evaluating and casting 7000 times per case in critical test cases!
        private PredictionValues[] GetGroupValues(List<valdetor.Engine.Model.Super.SuperCaseRow> groupItemsCompleted)
        {
            // Rows whose dependent value is null are dropped; each value is cast to double once
            // and paired with its case end time for later sorting.
            return groupItemsCompleted
                .Select(c => new { c, dependantValue = c.GetValue(DependantAttributeName) })
                .Where(a => a.dependantValue != null)
                .Select(a => new PredictionValues
                {
                    dependantValue = (double)a.dependantValue,
                    time = a.c.CalcCaseEndTime()
                })
                .ToArray();
        }

        /// <summary>
        /// Returns the aggregate together with a confidence equal to the value count divided by
        /// MaximumCases + 1. Example: 4 values with MaximumCases 10 give 4 / 11, about 0.364; the
        /// count never exceeds MaximumCases after Take, so the confidence stays below 1.
        /// </summary>
        private (double, double)? CalculatePrediction(double[] dependantValues)
        {
            double predictedValue = 0;
            double? confidence = 0;
            // An aggregate function outside these four cases leaves the result at (0, 0).
            switch (AggregateFunction)
            {
                case EnumAggregateFunction.Mean:
                    predictedValue = SuperStatistics.Mean(dependantValues);
                    confidence = ((double)dependantValues.Length) / (MaximumCases + 1);
                    break;
                case EnumAggregateFunction.Max:
                    predictedValue = SuperStatistics.Max(dependantValues);
                    confidence = ((double)dependantValues.Length) / (MaximumCases + 1);
                    break;
                case EnumAggregateFunction.Min:
                    predictedValue = SuperStatistics.Min(dependantValues);
                    confidence = ((double)dependantValues.Length) / (MaximumCases + 1); ;
                    break;
                case EnumAggregateFunction.Median:
                    predictedValue = SuperStatistics.Median(dependantValues);
                    confidence = ((double)dependantValues.Length) / (MaximumCases + 1); ;
                    break;
               }

            // Always returns a value, never null; a null result only comes from the callers'
            // MinimumCases checks.
            return (predictedValue, (double)confidence);
        }

        // This is a better test for if we can predetict a value for a case. As we test against the current case we can text against the minimum vale in the current case.
        // This results in more accurate predictions.
        private (double, double)? GetBetterPredictedValue(double? minimumValue, List<valdetor.Engine.Model.Super.SuperCaseRow> groupItemsCompleted)
        {
            // Without a minimum this method makes no prediction at all.
            if (minimumValue == null)
            {
                return null;
            }
            // Uses an inclusive test (greater or equal), whereas GetPredictedValueNew keeps only
            // values strictly above the minimum.
            groupItemsCompleted = groupItemsCompleted
                 .Select(c => new { c, dependantValue = c.GetValue(DependantAttributeName) })
                 .Where(a => a.dependantValue != null && a.dependantValue >= minimumValue)
                 .Select(a => a.c)
                 .ToList();
            // The MinimumCases test here counts all qualifying rows before MaximumCases limits
            // them.
            if (groupItemsCompleted.Count < MinimumCases)
            {
                return null;
            }
            // Dependent values are read again from the rows, then ordered newest first and capped
            // at MaximumCases.
            var values = groupItemsCompleted
                .Select(c => new { c, dependantValue = c.GetValue(DependantAttributeName) })
                .Select(a => new { a, time = a.c.CalcCaseEndTime() })
                .OrderByDescending(a => a.time)
                .Select(a => (double) a.a.dependantValue)
                .Take(MaximumCases)
                .ToArray();
                
            return CalculatePrediction(values);
        }

        /// <summary>
        /// Returns null when no attribute is configured, the name is blank, the case is null or the
        /// column is absent; otherwise returns the case's own value, which may also be null.
        /// </summary>
        private double? GetMinValue(SuperCaseView caseView, valdetor.Engine.Model.Super.SuperCaseRow currentCase)
        {
            if (MinimumValueAttributeName == null)
            {
                return null;
            }

            var minimumValue = default(double?);

            if  ((currentCase != null) && (!String.IsNullOrWhiteSpace(MinimumValueAttributeName)) && (caseView.CaseTable.HasColumn(MinimumValueAttributeName)))
            {
                minimumValue = currentCase.GetValue(MinimumValueAttributeName);
            }
            
            return minimumValue;
        }

        /// <summary>
        /// Builds the grouping key by joining the non-null input values with "|". Example: values
        /// "A", null, "B" give "A|B"; null values add no separator, so different columns holding
        /// the same values can share a key.
        /// </summary>
        private string GetCombinedValue(valdetor.Engine.Model.Super.SuperCaseRow c, List<string> usedAttributeNames)
        {
            if (usedAttributeNames == null)
            {
                return null;
            }

            // Every case gets the same empty key, so the whole view forms one group.
            if (usedAttributeNames.Count == 0)
            {
                return "";
            }

            var result = new System.Text.StringBuilder();
            foreach (var item in usedAttributeNames)
            {
                var data = c.GetValue(item);


                // The separator goes before every value but the first one written, so there is no
                // leading "|".
                if (data != null)
                {
                    if (result.Length > 0)
                    {
                        result.Append("|");
                    }

                    result.Append($"{data}");
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Candidate input attributes: visible text columns, since group keys are built from their
        /// values.
        /// </summary>
        public static string[] GetValidInputAttributeNames(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => column.DataType == TypeEnum.String && !column.Hidden).Select(column => column.ColumnName).ToArray();
        }

        /// <summary>
        /// Candidate dependent attributes: visible numeric columns, as values are cast to double.
        /// </summary>
        public static string[] GetValidDependantAttributeName(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => (column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Int64) && !column.Hidden).Select(column => column.ColumnName).ToArray();
        }

        /// <summary>
        /// The case view is not used; the list is the four functions CalculatePrediction handles.
        /// </summary>
        public static EnumAggregateFunction[] GetValidAggregateFunction(SuperCaseView caseView)
        {
            return new List<EnumAggregateFunction>()
            {
                EnumAggregateFunction.Mean,EnumAggregateFunction.Median,
                EnumAggregateFunction.Max,EnumAggregateFunction.Min
            }.ToArray();
        }

        /// <summary>
        /// True as soon as the column exists, even if some cases still have no value in it.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            if (NewAttributeName == null)
            {
                return false;
            }

            return log.CaseTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// Copies each setting from the parsed JSON onto this instance instead of replacing it, so
        /// FilterList keeps its object and is reloaded from its own text.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<OperatorRegressionPredictorV1>(text);
            // When the text parses to null, every current setting stays as it was.
            if (settings != null)
            {
                this.InputAttributeNames = settings.InputAttributeNames;
                this.DependantAttributeName = settings.DependantAttributeName;
                this.NewAttributeName = settings.NewAttributeName;
                this.AggregateFunction = settings.AggregateFunction;
                this.MinimumCases = settings.MinimumCases;
                this.MaximumCases = settings.MaximumCases;
                this.MinimumValueAttributeName = settings.MinimumValueAttributeName;
                this.MinValueConstant = settings.MinValueConstant;
                this.MinValueFactor = settings.MinValueFactor;
                // A missing FilterListSettings leaves the current filter unchanged rather than
                // clearing it.
                if (settings.FilterListSettings != null)
                {
                    FilterList.LoadSettingsFromText(settings.FilterListSettings);
                }
                this.AlgorithmName = settings.AlgorithmName;
            }
        }

        /// <summary>
        /// FilterListSettings must be refreshed before serialising, since FilterList itself is
        /// excluded from JSON and would otherwise be saved from stale text.
        /// </summary>
        public string SaveSettingsToString()
        {
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }

}
