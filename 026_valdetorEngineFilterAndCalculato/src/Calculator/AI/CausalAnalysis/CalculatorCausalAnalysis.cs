using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Algorithm.Causality;
using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.BitmapIndex;
using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Binning;
using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection;
using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.SubgroupDiscovery;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculator.AI.CausalAnalysis
{
    /// <summary>
    /// Causal Analysis calculator. Compares a baseline population with an
    /// outcome subset, discovers subgroups that explain the outcome,
    /// adjudicates them, ranks them by avoidable cases and generates
    /// plain-English narratives.
    ///
    /// Algorithm details:
    /// - Outcome subset: when NumberOfFilters is greater than 0, the input
    ///   caseView is the outcome subset and BeforeCaseView is the baseline;
    ///   otherwise FilterList is executed on the input caseView to derive
    ///   the outcome subset.
    /// - Column auto-detection: when InputColumnNames is empty and AutoInput
    ///   is true, the calculator picks all eligible columns that are not the
    ///   CaseId column and not hidden.
    /// - Sampling: when the population exceeds SamplingThreshold, a
    ///   deterministic random sample of cases is analyzed.
    /// - Bitmap index over the selected columns.
    /// - MDL binning for numeric columns.
    /// - Beam search subgroup discovery.
    /// - Cooperative cancellation via the CT overload.
    /// - Progress reporting at each phase.
    /// </summary>
    public class CalculatorCausalAnalysis : ICalculator<CalculatorCausalAnalysisOutput>, IUsePreviousFilters
    {
        #region Input properties

        /// <summary>
        /// Column names to use as causal candidates. Null or empty means
        /// auto-detect (when AutoInput is true).
        /// </summary>
        public string[] InputColumnNames { get; set; }

        /// <summary>
        /// When true and InputColumnNames is null/empty, auto-detect all
        /// eligible columns.
        /// </summary>
        public bool AutoInput { get; set; }

        /// <summary>
        /// Human-readable name for the outcome (e.g. "Late delivery",
        /// "Unusual duration"). Used in generated narratives.
        /// </summary>
        public string OutcomeName { get; set; } = null;

        /// <summary>
        /// Beam width for SD-IDS search. Higher = more thorough but slower.
        /// Default 50.
        /// </summary>
        public int BeamWidth { get; set; } = 50;

        /// <summary>
        /// Maximum rule conjunction depth. Default 3.
        /// </summary>
        public int MaxDepth { get; set; } = 3;

        /// <summary>
        /// Minimum number of cases supporting a rule. Default 30.
        /// </summary>
        public int MinCoverageCases { get; set; } = 30;

        /// <summary>
        /// Minimum fraction of population a rule must cover. Default 0.01 =
        /// 1% of cases.
        /// </summary>
        public double MinCoverageFraction { get; set; } = 0.01;

        /// <summary>
        /// Minimum rule lift (rule rate / baseline rate). Default 1.2.
        /// </summary>
        public double MinLift { get; set; } = 1.2;

        /// <summary>
        /// False discovery rate alpha. Default 0.05.
        /// </summary>
        public double FdrAlpha { get; set; } = 0.05;

        /// <summary>
        /// Maximum number of rules returned. Default 20.
        /// </summary>
        public int MaxReturned { get; set; } = 20;

        /// <summary>
        /// Jaccard overlap threshold for redundancy. Default 0.9.
        /// </summary>
        public double RedundancyJaccard { get; set; } = 0.9;

        /// <summary>
        /// Sampling threshold for large populations. Default 2,000,000.
        /// 0 disables sampling.
        /// </summary>
        public int SamplingThreshold { get; set; } = 2_000_000;

        /// <summary>
        /// Filter list for building the outcome subset when NumberOfFilters
        /// is 0.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        #endregion

        #region Interface properties

        public int NumberOfFilters { get; set; }
        public string FilterListSettings { get; set; }

        [JsonIgnore]
        public SuperCaseView BeforeCaseView { get; set; }

        [JsonIgnore]
        public SuperCaseView AfterCaseView { get; set; }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        #endregion

        #region Validation

        /// <summary>
        /// Validate the calculator input before running. Returns an error
        /// result if the input is invalid.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(BlockResultTypeEnum.Success);

            // When FilterList is null, the null-conditional yields null rather than 0, so this
            // check passes.
            if (NumberOfFilters < 1 && FilterList?.List.Count == 0)
            {
                result.AddErrorMessage("Number of filters must be 1 or greater, or FilterList must have entries.");
                return result;
            }

            if (caseView == null)
            {
                result.AddErrorMessage("Input caseView is null.");
                return result;
            }

            // Only explicit filter mode requires a separate baseline view.
            if (NumberOfFilters > 0)
            {
                // Explicit filter mode -- caseView is the outcome subset,
                // BeforeCaseView is the baseline.
                if (BeforeCaseView == null)
                {
                    result.AddErrorMessage("BeforeCaseView is null.");
                    return result;
                }
            }

            if (!AutoInput)
            {
                if (InputColumnNames == null || InputColumnNames.Length == 0)
                {
                    result.AddErrorMessage("InputColumnNames must be provided when AutoInput is false.");
                    return result;
                }
            }

            return result;
        }

        #endregion

        #region Core algorithm

        public CalculatorCausalAnalysisOutput Calculate(SuperCaseView caseView)
        {
            return Calculate(caseView, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Cooperative-cancellation overload. Passes the CT to the subgroup
        /// search.
        /// </summary>
        public CalculatorCausalAnalysisOutput Calculate(SuperCaseView caseView, System.Threading.CancellationToken cancellationToken)
        {
            var validation = IsCaseViewValid(caseView);
            if (!validation.IsOk)
                return Empty(validation);

            // Determine before and after views
            SuperCaseView beforeCaseView;
            SuperCaseView afterCaseView;
            if (NumberOfFilters > 0)
            {
                // Explicit filter mode -- caseView is the outcome subset,
                // BeforeCaseView is the baseline.
                afterCaseView = caseView;
                // When BeforeCaseView is unset the input view serves as its own baseline, so every
                // case is flagged as outcome and the baseline rate becomes 1.
                beforeCaseView = BeforeCaseView ?? caseView;
            }
            else
            {
                // Baseline filter sugar mode -- use the whole filter list to build outcome subset
                beforeCaseView = caseView;
                // The filter list runs on the baseline itself, so the outcome subset is always a
                // subset of the baseline rows.
                afterCaseView = FilterList.Execute(caseView);
            }

            // Auto-input detection
            var inputColumns = ResolveInputColumns(beforeCaseView);
            if (inputColumns.Length == 0)
            {
                // The result is constructed as Success, but the error message added next is what
                // IsOk reflects to callers.
                var errResult = new CalculatorResult(BlockResultTypeEnum.Success);
                errResult.AddErrorMessage("No valid input columns.");
                return Empty(errResult);
            }

            // Sampling for large populations
            int[] sampleIndices = null;
            bool wasSampled = false;
            int sampleSize = beforeCaseView.Rows.Count;
            if (SamplingThreshold > 0 && beforeCaseView.Rows.Count > SamplingThreshold)
            {
                // The fixed seed makes repeated runs on the same view pick the same rows, so
                // results stay reproducible across runs.
                sampleIndices = BuildSampleIndices(beforeCaseView.Rows.Count, SamplingThreshold, seed: 42);
                sampleSize = sampleIndices.Length;
                wasSampled = true;
            }

            // Build outcome flags
            var outcomeFlags = BuildOutcomeFlags(beforeCaseView, afterCaseView, sampleIndices);

            // Pre-filter candidate columns
            var columnSelector = new InputColumnSelector();
            var columnSelectionResult = columnSelector.Select(beforeCaseView, inputColumns, outcomeFlags,
                outcomeColumnNames: ExtractOutcomeColumnNames(NumberOfFilters > 0 ? null : FilterList),
                sampleIndices: sampleIndices);
            var includedColumns = columnSelectionResult.IncludedColumns.ToArray();

            if (includedColumns.Length == 0)
            {
                var excludedResult = new CalculatorResult(BlockResultTypeEnum.Success);
                excludedResult.AddErrorMessage("All candidate input columns were excluded by auto-pruning. See diagnostics for details.");
                var excluded = Empty(excludedResult);
                excluded.ExcludedColumns = columnSelectionResult.ExcludedColumns;
                // Counts are filled in even on this early return, so the UI can show how much data
                // was pruned.
                excluded.OriginalCaseCount = beforeCaseView.Rows.Count;
                excluded.OriginalOutcomeCaseCount = afterCaseView.Rows.Count;
                return excluded;
            }

            // Build bitmap index only for selected columns
            var bitmapIndex = new BitmapCaseIndex(outcomeFlags);
            // Keep string-form values per column for the structural signal.
            var rawValuesByColumn = new System.Collections.Generic.Dictionary<string, string[]>(System.StringComparer.Ordinal);

            foreach (var colName in includedColumns)
            {
                var col = beforeCaseView.Log.GetColumn(colName);
                if (col == null)
                    continue;

                // Categorical: String, Bool and integer columns
                if (col.DataType == TypeEnum.String
                    || col.DataType == TypeEnum.Boolean
                    || IsDiscreteInt(col))
                {
                    var categoricalValues = ExtractStringValues(beforeCaseView, colName, sampleIndices);
                    // MinCoverageCases is passed so the index can drop values whose support falls
                    // below the rule threshold.
                    bitmapIndex.AddCategoricalColumn(colName, categoricalValues, MinCoverageCases);
                    rawValuesByColumn[colName] = categoricalValues;
                }
                // Numeric: Double, Int, Long, Date -> MDL binning
                else if (col.DataType == TypeEnum.Double
                    || col.DataType == TypeEnum.Int32
                    || col.DataType == TypeEnum.Int64
                    || col.DataType == TypeEnum.DateTime)
                {
                    var numericValues = ExtractNumericValues(beforeCaseView, colName, sampleIndices);
                    // Bind bins INSIDE the sample -- when we've sub-sampled,
                    // binning the full population and then sampling bitmaps
                    // would mismatch because MDL split thresholds were
                    // chosen against a different view. Aligning them keeps
                    // the bitmap index self-consistent.
                    var bins = MdlOptimalBinner.Bin(colName, numericValues, outcomeFlags);
                    bitmapIndex.AddNumericColumn(colName, numericValues, bins, MinCoverageCases);
                    // Numeric columns keep their bin labels as raw values, so the structural
                    // signal sees the same categories as the bitmap index.
                    rawValuesByColumn[colName] = MapNumericToBinLabels(numericValues, bins);
                }
            }

            // Freeze after all columns added
            bitmapIndex.Freeze();

            var settings = new SubgroupDiscoverySettings
            {
                BeamWidth = BeamWidth,
                MaxDepth = MaxDepth,
                MinCoverageCases = MinCoverageCases,
                MinCoverageFraction = MinCoverageFraction,
                MinLift = MinLift,
                FdrAlpha = FdrAlpha,
                MaxReturned = MaxReturned,
                RedundancyJaccard = RedundancyJaccard
            };

            // 1. Subgroup discovery
            var searcher = new BeamSearchSD(bitmapIndex, settings);
            var rules = searcher.Run(cancellationToken);

            // 1b. Suppress definitional rules -- literals on an outcome
            //     filter column would otherwise trivially saturate the
            //     outcome and drown out real causal drivers.
            var definitionalFilter = new valdetor.Engine.FilterAndCalculator.Algorithm.Causality.SubgroupDiscovery.DefinitionalRuleFilter();
            // Suppression runs before adjudication, so definitional rules never reach the badge,
            // table or narratives.
            rules = definitionalFilter.Filter(rules,
                bitmapIndex.CaseCount,
                bitmapIndex.OutcomeCount,
                out int suppressedDefinitionalCount);

            RaiseProgress(60);

            // 2. Structural signal + confounder adjustment
            List<AdjudicatedRule> adjudicated;
            // Adjudication is skipped when there are no rules, which leaves an empty list and an
            // empty drivers table.
            if (rules.Count == 0)
            {
                adjudicated = new List<AdjudicatedRule>();
            }
            else
            {
                var structuralSignal = new BayesianStructuralSignal(outcomeFlags, rawValuesByColumn);
                var adjudicator = new CausalAdjudicator(bitmapIndex, structuralSignal);
                adjudicated = adjudicator.Adjudicate(rules);
            }

            // 3. Rank -- sort by AvoidableCases (total outcome reduction) descending
            adjudicated.Sort(static (a, b) => b.Rule.AvoidableCases.CompareTo(a.Rule.AvoidableCases));

            RaiseProgress(90);

            // 4. Narratives
            var narratives = new List<string>(adjudicated.Count);
            foreach (var ar in adjudicated)
            {
                // Narratives get "Outcome" as the fallback name, while the output still echoes the
                // raw OutcomeName, which may be null.
                narratives.Add(NarrativeGenerator.Generate(ar, OutcomeName ?? "Outcome"));
            }

            // 5. Assemble output
            var output = new CalculatorCausalAnalysisOutput
            {
                OperatorName = nameof(CalculatorCausalAnalysisOutput),
                Result = new CalculatorResult(true),
                AdjudicatedRules = adjudicated,
                Narratives = narratives,
                OutcomeName = OutcomeName,
                TotalCaseCount = bitmapIndex.CaseCount,
                OutcomeCaseCount = bitmapIndex.OutcomeCount,
                OriginalCaseCount = beforeCaseView.Rows.Count,
                OriginalOutcomeCaseCount = afterCaseView.Rows.Count,
                BaselineRate = bitmapIndex.BaselineRate,
                IsEmptyAfterFdr = (adjudicated.Count == 0 && bitmapIndex.Literals.Count > 0),
                BeforeCaseView = beforeCaseView,
                AfterCaseView = afterCaseView,
                OutputCaseView = afterCaseView,
                WasSampled = wasSampled,
                SampleSize = sampleSize,
                IncludedColumns = includedColumns,
                ExcludedColumns = columnSelectionResult.ExcludedColumns,
                SuppressedDefinitionalRuleCount = suppressedDefinitionalCount,
                Tables = new[] { BuildDriversTable(adjudicated) }
            };

            RaiseProgress(100);

            return output;
        }

        #endregion

        #region Settings serialization

        public string SaveSettingsToString()
        {
            // FilterList is JsonIgnore, so its state travels only through FilterListSettings,
            // which must be refreshed before serializing.
            FilterListSettings = FilterList.SaveSettingsToString();
            return JsonConvert.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return;

            // Deserializing builds a throwaway instance, and fields are copied one by one so this
            // instance keeps its event handlers and views.
            var loaded = JsonConvert.DeserializeObject<CalculatorCausalAnalysis>(text);
            if (loaded == null)
                return;

            InputColumnNames = loaded.InputColumnNames;
            AutoInput = loaded.AutoInput;
            BeamWidth = loaded.BeamWidth;
            MaxDepth = loaded.MaxDepth;
            MinCoverageCases = loaded.MinCoverageCases;
            MinCoverageFraction = loaded.MinCoverageFraction;
            MinLift = loaded.MinLift;
            FdrAlpha = loaded.FdrAlpha;
            MaxReturned = loaded.MaxReturned;
            RedundancyJaccard = loaded.RedundancyJaccard;
            SamplingThreshold = loaded.SamplingThreshold;
            OutcomeName = loaded.OutcomeName;
            NumberOfFilters = loaded.NumberOfFilters;
            FilterListSettings = loaded.FilterListSettings;

            // An empty setting leaves the current FilterList untouched rather than clearing it.
            if (!string.IsNullOrWhiteSpace(FilterListSettings))
                FilterList.LoadSettingsFromText(FilterListSettings);
        }

        #endregion

        #region English description + validation stubs

        /// <summary>
        /// Returns a short English description of what this calculator
        /// computes.
        /// </summary>
        public string ToEnglish(SuperCaseView caseView)
        {
            return $"Show causal drivers of {OutcomeName ?? "the outcome"}.";
        }

        /// <summary>
        /// Validates the calculator and suggests input/filter completions.
        /// Not implemented for this calculator.
        /// </summary>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Resolve which columns to analyze.
        /// </summary>
        private string[] ResolveInputColumns(SuperCaseView caseView)
        {
            if (InputColumnNames != null && InputColumnNames.Length > 0)
            {
                // Names missing from the log are dropped silently. If all of them are missing, the
                // caller reports "No valid input columns".
                return InputColumnNames
                    .Where(n => caseView.Log.HasColumn(n))
                    .ToArray();
            }

            if (AutoInput)
            {
                return GetAutoInputColumnNames(caseView);
            }

            return System.Array.Empty<string>();
        }

        /// <summary>
        /// Extract outcome filter column names for the modality check.
        /// </summary>
        private static System.Collections.Generic.IReadOnlyCollection<string> ExtractOutcomeColumnNames(SuperFilterList filterList)
        {
            if (filterList == null)
                return System.Array.Empty<string>();

            var set = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);
            foreach (var f in filterList.List)
            {
                if (f is FilterAttribute attrFilter && !string.IsNullOrEmpty(attrFilter.ColumnName))
                    set.Add(attrFilter.ColumnName);
            }
            return set;
        }

        /// <summary>
        /// Auto-detect eligible columns: String, Boolean, Int, Double, Long, Date
        /// columns that are not the CaseId column and not hidden.
        /// </summary>
        public static string[] GetAutoInputColumnNames(SuperCaseView caseView)
        {
            System.ArgumentNullException.ThrowIfNull(caseView);

            var log = caseView.Log;
            var eligible = new System.Collections.Generic.List<string>();

            foreach (var col in log.GetAllColumns())
            {
                // The CaseId column is excluded because each of its values is unique per case and
                // cannot form a group.
                if (string.Equals(col.ColumnName, log.CaseTable.CaseIdColumnName,
                    System.StringComparison.Ordinal))
                    continue;

                if (col.Hidden)
                    continue;

                var dt = col.DataType;
                if (dt == TypeEnum.String
                    || dt == TypeEnum.Boolean
                    || dt == TypeEnum.Int32
                    || dt == TypeEnum.Double
                    || dt == TypeEnum.Int64
                    || dt == TypeEnum.DateTime)
                {
                    if (col.ColumnName is not null)
                        eligible.Add(col.ColumnName);
                }
            }

            return eligible.ToArray();
        }

        /// <summary>
        /// Check if a column holds integer values, which are treated as
        /// categories.
        /// </summary>
        private static bool IsDiscreteInt(SuperColumn column)
        {
            return column.DataType == TypeEnum.Int32
                || column.DataType == TypeEnum.Int64;
        }

        /// <summary>
        /// Extract string values from a SuperCaseView for a given column.
        /// </summary>
        private static string[] ExtractStringValues(SuperCaseView caseView, string columnName, int[] sampleIndices)
        {
            int count = sampleIndices != null ? sampleIndices.Length : caseView.Rows.Count;
            var values = new string[count];

            for (int i = 0; i < count; i++)
            {
                int rowIndex = sampleIndices != null ? sampleIndices[i] : i;
                var row = (SuperRow)caseView.Rows[rowIndex];
                var raw = row.GetValue(columnName);
                values[i] = raw?.ToString();
            }

            return values;
        }

        /// <summary>
        /// Extract numeric values from a SuperCaseView for a given column.
        /// </summary>
        private static double[] ExtractNumericValues(SuperCaseView caseView, string columnName, int[] sampleIndices)
        {
            int count = sampleIndices != null ? sampleIndices.Length : caseView.Rows.Count;
            var values = new double[count];

            for (int i = 0; i < count; i++)
            {
                int rowIndex = sampleIndices != null ? sampleIndices[i] : i;
                var row = (SuperRow)caseView.Rows[rowIndex];
                var raw = row.GetValue(columnName);

                // A null value and a non-convertible value both become NaN, and they are labelled
                // "(null)" when the values are mapped to bin labels.
                if (raw == null)
                {
                    values[i] = double.NaN;
                }
                else
                {
                    try
                    {
                        values[i] = System.Convert.ToDouble(raw);
                    }
                    catch (System.InvalidCastException)
                    {
                        values[i] = double.NaN;
                    }
                    catch (System.FormatException)
                    {
                        values[i] = double.NaN;
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Build sorted sample indices by random sampling without replacement.
        /// </summary>
        private static int[] BuildSampleIndices(int populationSize, int sampleSize, int seed)
        {
            int actualSampleSize = System.Math.Min(sampleSize, populationSize);
            var indices = new System.Collections.Generic.HashSet<int>(actualSampleSize);
            var random = new System.Random(seed);

            // Floyd's sampling: one draw per slot yields exactly actualSampleSize distinct indices
            // without shuffling the whole population. For a population of 10 and a sample of 3, j
            // takes the values 7, 8 and 9.
            for (int j = populationSize - actualSampleSize; j < populationSize; j++)
            {
                int candidate = random.Next(0, j + 1);
                if (!indices.Add(candidate))
                {
                    // On a collision j itself is added, and j cannot be taken yet because earlier
                    // draws were all below j.
                    indices.Add(j);
                }
            }

            var result = new int[indices.Count];
            int k = 0;
            foreach (int idx in indices)
                result[k++] = idx;
            // Sorting keeps sampled rows in view order, so every per-row array built from these
            // indices lines up with the others by position.
            System.Array.Sort(result);

            return result;
        }

        /// <summary>
        /// Map numeric values to their bin label strings for narrative/report use.
        /// </summary>
        private static string[] MapNumericToBinLabels(double[] values, BinnedColumn bins)
        {
            var labels = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                if (double.IsNaN(values[i]))
                {
                    labels[i] = "(null)";
                    continue;
                }
                // Every non-NaN value is assumed to fall inside one of the bins' intervals.
                int intervalIdx = bins.FindIntervalIndex(values[i]);
                var interval = bins.Intervals[intervalIdx];
                labels[i] = interval.FormatRange();
            }
            return labels;
        }

        /// <summary>
        /// Build outcome flags: for each row in the sampled population,
        /// check if its CaseId appears in the outcome view.
        /// </summary>
        private static bool[] BuildOutcomeFlags(SuperCaseView fullCaseView, SuperCaseView outcomeCaseView, int[] sampleIndices)
        {
            // Outcome membership is matched by CaseId string rather than row position, so it works
            // even when the two views order rows differently.
            var outcomeCaseIds = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);
            for (int i = 0; i < outcomeCaseView.Rows.Count; i++)
            {
                outcomeCaseIds.Add(outcomeCaseView.Rows[i].CaseIdString);
            }

            int count = sampleIndices != null ? sampleIndices.Length : fullCaseView.Rows.Count;
            var flags = new bool[count];

            for (int i = 0; i < count; i++)
            {
                int rowIndex = sampleIndices != null ? sampleIndices[i] : i;
                var caseId = fullCaseView.Rows[rowIndex].CaseIdString;
                flags[i] = outcomeCaseIds.Contains(caseId);
            }

            return flags;
        }

        /// <summary>
        /// Build a DataTable from the adjudicated rules for the output table slot.
        /// </summary>
        private static DataTable BuildDriversTable(IReadOnlyList<AdjudicatedRule> rules)
        {
            var table = new DataTable("Drivers");
            table.Columns.Add("Rule", typeof(string));
            table.Columns.Add("Depth", typeof(int));
            table.Columns.Add("CaseCount", typeof(int));
            table.Columns.Add("OutcomeCount", typeof(int));
            table.Columns.Add("RateInRule", typeof(double));
            table.Columns.Add("Lift", typeof(double));
            table.Columns.Add("AvoidableCases", typeof(double));
            table.Columns.Add("WRAcc", typeof(double));
            table.Columns.Add("CoverageOfOutcome", typeof(double));
            table.Columns.Add("CI_Lower", typeof(double));
            table.Columns.Add("CI_Upper", typeof(double));
            table.Columns.Add("PValueAdjusted", typeof(double));
            table.Columns.Add("CausalBadge", typeof(string));
            table.Columns.Add("StructuralSignal", typeof(bool));
            table.Columns.Add("AdjustedEffect", typeof(double));

            foreach (var ar in rules)
            {
                var rule = ar.Rule;
                var row = table.NewRow();
                row["Rule"] = rule.Description;
                row["Depth"] = rule.Depth;
                row["CaseCount"] = rule.CaseCount;
                row["OutcomeCount"] = rule.OutcomeCount;
                row["RateInRule"] = rule.RateInRule;
                row["Lift"] = rule.Lift;
                row["AvoidableCases"] = rule.AvoidableCases;
                row["WRAcc"] = rule.WRAcc;
                row["CoverageOfOutcome"] = rule.CoverageOfOutcome;
                row["CI_Lower"] = rule.CI_Lower;
                row["CI_Upper"] = rule.CI_Upper;
                row["PValueAdjusted"] = rule.PValueAdjusted;
                row["CausalBadge"] = ar.Badge.ToString();
                row["StructuralSignal"] = ar.StructuralSignal;
                row["AdjustedEffect"] = ar.AdjustmentResult.AdjustedEffect;
                table.Rows.Add(row);
            }

            return table;
        }

        /// <summary>
        /// Build an empty output for error cases.
        /// </summary>
        private static CalculatorCausalAnalysisOutput Empty(CalculatorResult result)
        {
            return new CalculatorCausalAnalysisOutput
            {
                OperatorName = nameof(CalculatorCausalAnalysisOutput),
                Result = result,
                Tables = new[] { new DataTable("Drivers") }
            };
        }

        private void RaiseProgress(int percent)
        {
            try
            {
                // The handler receives a percentage from 0 to 100, raised at 60, 90 and 100.
                ProgressEvent?.Invoke(percent);
            }
            catch
            {
                // Progress reporting failure must not terminate the search.
            }
        }

        #endregion
    }
}
