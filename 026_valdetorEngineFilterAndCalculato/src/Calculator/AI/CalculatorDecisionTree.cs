using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using valdetor.Engine.Algorithm.Causality;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Types;
using Newtonsoft.Json;
using LogLevel = valdetor.SuperLogging.Log;

namespace valdetor.Engine.FilterAndCalculator.Calculator.AI
{
    /// <summary>
    /// This runs the SuperTree algorithm on the input cases. This block is linked to the calculator that
    /// displays the output on the SuperTree Selector block, which displays the SuperTree output. <br />
    /// Outputs results to tables built from the SingleStats objects returned by the algorithm. <br />
    /// </summary>
    public class CalculatorDecisionTree : ICalculator<CalculatorDecisionTreeOutput>, IUsePreviousFilters
    {
        /// <summary>
        /// This is the minimum number of cases that match on a single variable to be considered a relevant grouping.
        /// If this number is too low then the output can have too many categories, and one category can be misinterpreted.
        /// If this number is too high then there is a possibility that there are important categories that are not in the output table.
        /// </summary>
        public double MinPercent { get; set; } = 0.001;

        /// <summary>
        /// Same as MinPercent but given in case count instead of fraction.
        /// Default is 3 - a case category must have at least 3 cases to be reported.
        /// </summary>
        public double MinCaseCount { get; set; } = 3.0;

        /// <summary>
        /// This is the amount that the likelihood must increase beyond the target, in order to be included in the output chart.
        /// </summary>
        public double LikelihoodIncreaseThreshold { get; set; } = 1.01;

        /// <summary>
        /// The PercentExplained threshold provides another way to stop the algorithm from continuing.
        /// Once we have found the algorithm that explains this amount of the causes, we stop the algorithm.
        /// </summary>
        public double PercentExplainedThreshold { get; set; } = 0.01;

        /// <summary>
        /// Final cap on the number of root causes to emit into the output.
        /// </summary>
        public int MaximumRootCauses { get; set; } = 20;

        /// <summary>
        /// The minimum number of cases that must be in a category, as a percentage of all cases.
        /// </summary>
        public double CategoryPercentThreshold { get; set; } = 1.0;

        /// <summary>
        /// Maximum number of cases the root-cause algorithm will process per run.
        /// When the input case view exceeds this number, the algorithm runs on a randomly sampled subset and
        /// <see cref="CalculatorDecisionTreeOutput.WasSampled"/> is set on the output.
        /// </summary>
        public int SamplingThreshold { get; set; } = 2000000;
        /// <summary>
        /// The filter that is used on the cases.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        /// <summary>
        /// Used when AutoInput is false. Holds a specific list of column names to use for the analysis.
        /// </summary>
        public string[] InputColumnNames { get; set; }

        /// <summary>
        /// When true, the list of input columns is determined inside <see cref="Calculate"/> from the cases that reached this block
        /// (see <see cref="GetAutoInputColumnNames"/>). When false, the block uses <see cref="InputColumnNames"/>.
        /// </summary>
        public bool AutoInput { get; set; }

        /// <summary>
        /// Is the current outcome.
        /// </summary>
        public string OutcomeName { get; set; }

        /// <summary>
        /// Number of filters that were applied before this block.
        /// </summary>
        public int NumberOfFilters { get; set; }

        /// <summary>
        /// Settings of the filter lists etc - stored as json.
        /// </summary>
        public string FilterListSettings { get; set; }

        /// <summary>
        /// Returns a textual representation of the block.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            // This returns null when no columns are configured and auto input is off, so there is
            // no text to show.
            string text = null;

            if (InputColumnNames == null)
            {
                if (AutoInput)
                {
                    text = "all attributes";
                } else
                {
                    return null;
                }
            }
            else
            {
                var columns = new List<SuperColumn>();

                foreach (var inputColumn in InputColumnNames)
                {
                    // Configured names missing from the log are left out of the text without a
                    // message.
                    if (caseView.Log.HasColumn(inputColumn))
                    {
                        var column = caseView.Log.GetColumn(inputColumn);
                        if (column != null)
                            columns.Add(column);
                    }
                }

                var inputs = new StringBuilder();
                foreach (var column in columns)
                {
                    if (inputs.Length > 0)
                    {
                        inputs.Append(", ");
                    }
                    inputs.Append(ModelToEnglishHelper.ShowAttributeName(column));
                }

                text = inputs.ToString();
            }

            return $"show root cause of {OutcomeName} considering {text}";
        }

        /// <inheritdoc />
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // Validation is not provided for this block; the result always reports NotImplemented.
            return new (ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// The caseViewBeforeFilter is assigned before the Filter is applied to the CaseView.
        /// </summary>
        [JsonIgnore]
        public SuperCaseView BeforeCaseView { get; set; }

        /// <summary>
        /// The caseViewAfterFilter is assigned before the Filter is applied to the CaseView.
        /// When the Filter is empty, this value can be null.
        /// When the Filter is not empty, At this point the caseViewAfterFilter contains the cases that have been filtered out.
        /// </summary>
        [JsonIgnore]
        public SuperCaseView AfterCaseView { get; set; }

        /// <summary>
        /// Raised with the percent complete whenever the underlying algorithm reports progress. <br />
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Check the inputs are all valid. Returns true when valid.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var retVal = new CalculatorResult(BlockResultTypeEnum.Success);

            // This rejects the block only when there are no prior filters and the own list is
            // empty. If FilterList is null the comparison is false and the check does not fire.
            if (NumberOfFilters < 1 && FilterList?.List.Count == 0)
            {
                retVal.AddErrorMessage("Number Of Filters must be 1 or greater.");
                return retVal;
            }

            if (InputColumnNames == null)
            {
                retVal.AddErrorMessage("InputColumnNames is null");
                return retVal;
            }

            if (caseView == null)
            {
                retVal.AddErrorMessage("Input caseView is null");
                return retVal;
            }

            if (NumberOfFilters > 0 && BeforeCaseView == null)
            {
                retVal.AddErrorMessage("Input BeforeCaseView is null");
                return retVal;
            }
            return retVal;
        }

        /// <summary>
        /// Case View is the input case view. This is normally the entire data set as a peer CaseView (equivalent to the filter block output).
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public CalculatorDecisionTreeOutput Calculate(SuperCaseView caseView)
        {
            var speedLogger = new SpeedLogger("CalculatorDecisionTree");
            LogLevel.Debug(speedLogger.GetLogText("Start"));

            // When AutoInput is enabled, pick the column set from the cases that actually reached this block.
            if (this.AutoInput)
            {
                // This must run before IsCaseViewValid, which rejects a null InputColumnNames.
                // Auto input is what fills it in.
                this.InputColumnNames = GetAutoInputColumnNames(caseView);
            }

            var check = IsCaseViewValid(caseView);
            if (!check.IsOk)
            {
                var outputNotOk = new CalculatorDecisionTreeOutput();
                // Failed runs still return one empty DecisionTree table, so Tables is never null
                // for the caller.
                outputNotOk.Tables = new System.Data.DataTable[] { CreateTable() };
                outputNotOk.OperatorName = "CalculatorDecisionTreeOutput";
                // The second assignment replaces the first, so the caller gets the validation
                // messages.
                outputNotOk.Result = new(false);
                outputNotOk.Result = check;
                LogLevel.Debug(speedLogger.GetLogText(check.GetFullMessage() ?? ""));
                return outputNotOk;
            }
            LogLevel.Debug(speedLogger.GetLogText("IsCaseViewValid = true"));
            SuperCaseView filteredCaseView;

            SuperCaseView fullcaseView;

            // With prior filters, the incoming view is already the filtered result and
            // BeforeCaseView is the population. Without them, this block's own FilterList produces
            // the filtered view from the incoming one.
            if (NumberOfFilters > 0)
            {
                filteredCaseView = caseView;
                fullcaseView = BeforeCaseView;
            }
            else
            {
                fullcaseView = caseView;

                filteredCaseView = ExecuteFilterList(caseView);
            }

            if (fullcaseView == null)
            {
                var outputNotOk = new CalculatorDecisionTreeOutput();
                outputNotOk.Tables = new System.Data.DataTable[] { CreateTable() };
                outputNotOk.OperatorName = "CalculatorDecisionTreeOutput";
                outputNotOk.Result = new(false);
                outputNotOk.Result.AddErrorMessage("Caseview before filter is empty.");
                return outputNotOk;
            }
            LogLevel.Debug(speedLogger.GetLogText("fullcaseView != null"));

            // Only use input columns that are in caseView.Log.
            // Supertrees will not work if the columns are not there.
            string[] columnNames = null;

            if (this.InputColumnNames != null)
            {
                // Names not found in the log are dropped quietly. Only an empty result stops the
                // run.
                columnNames = InputColumnNames.Where(p => caseView.Log.HasColumn(p)).ToArray();
            }


            if (columnNames == null || columnNames.Length == 0)
            {
                var outputNotOk = new CalculatorDecisionTreeOutput();
                outputNotOk.Tables = new System.Data.DataTable[] { CreateTable() };
                outputNotOk.OperatorName = "CalculatorDecisionTreeOutput";
                outputNotOk.Result = new(false);
                outputNotOk.Result.AddErrorMessage("No valid input column names");
                return outputNotOk;
            }
            LogLevel.Debug(speedLogger.GetLogText("if (availableColumnNames == null || availableColumnNames.Length == 0)"));


            var relevantCases = filteredCaseView;
            var sampled = false;
            var populationCaseCount = fullcaseView.Rows.Count;

            // A SamplingThreshold of zero or below turns sampling off. Example: 5,000,000 cases
            // with the default 2,000,000 are cut to 2,000,000 rows, while 1,500,000 cases are left
            // as they are.
            if (this.SamplingThreshold > 0 && fullcaseView.Rows.Count > this.SamplingThreshold)
            {
                // Build the sampled case view, then restrict the relevant cases to the rows of that sample.
                var sampleIndices = BuildSampleIndices(fullcaseView.Rows.Count, this.SamplingThreshold, seed: 42);

                var sampledRowsIndexSorted = sampleIndices.Select(i => fullcaseView.Rows[i]);
                fullcaseView = new SuperCaseView(fullcaseView.CaseTable, sampledRowsIndexSorted);

                // The sample is keyed by RowIndex, so the relevant cases can be cut to rows that
                // are also in the sampled population. Without this the outcome cases would not be
                // a subset of the population passed to Run.
                var sampledSet = new HashSet<int>(fullcaseView.Rows.Count);
                foreach (var row in fullcaseView.Rows)
                {
                    sampledSet.Add(row.RowIndex);
                }

                // relevantCases the same sample
                var relevantSampledRows = relevantCases.Rows.Where(r => sampledSet.Contains(r.RowIndex));
                relevantCases = new SuperCaseView(relevantCases.CaseTable, relevantSampledRows);

                sampled = true;
                // From here on the reported case count is the sample size, not the size of the
                // full log.
                populationCaseCount = fullcaseView.Rows.Count;
                LogLevel.Debug(speedLogger.GetLogText($"Sampling applied: {populationCaseCount} of {caseView.Rows.Count} cases"));
            }

            var superTrees = new SuperTrees()
            {
                MinCasePercent = MinPercent,
                MinCaseCount = MinCaseCount,
                LikelihoodIncreaseThreshold = LikelihoodIncreaseThreshold,
                PercentExplainedThreshold = PercentExplainedThreshold,
                InputColumnNames = columnNames,
            };

            // OutcomeName is assigned only when set, so a null leaves the value SuperTrees already
            // holds.
            if (OutcomeName != null)
                superTrees.OutcomeName = OutcomeName;

            // Progress from the algorithm is passed on through this block's ProgressEvent.
            superTrees.ProgressEvent += SuperTrees_ProgressEvent;

            // relevantCases (the filtered portion that matches the Outcome filter) is passed to Run as a parameter.
            var orderedStats = superTrees.Run(fullcaseView, relevantCases);
            LogLevel.Debug(speedLogger.GetLogText("superTrees.Run"));

            // Create and fill the unordered table
            var unorderedTable = SuperTrees.CreateTable();
            SuperTrees.FillTable(unorderedTable, orderedStats);

            var retVal = new CalculatorDecisionTreeOutput()
            {
                LikelihoodIncreaseThreshold = LikelihoodIncreaseThreshold,
                MinCaseCount = MinCaseCount,
                MaximumRootCauses = MaximumRootCauses,
                PercentExplainedThreshold = PercentExplainedThreshold,
                OrderedStats = orderedStats,
                OperatorName = "CalculatorDecisionTreeOutput",
                Result = new CalculatorResult(true),
                CategoryPercentThreshold = CategoryPercentThreshold,
                OutcomeName = OutcomeName,
                WasSampled = sampled,
                EffectiveCaseCount = populationCaseCount
            };

            // With no prior filters, the before and after views are the ones worked out in this
            // method from the incoming view.
            if (NumberOfFilters == 0)
            {
                // we don't know exactly what the prior filter did, so use the two caseviews that we calculated.
                retVal.BeforeCaseView = caseView;
                retVal.AfterCaseView = filteredCaseView;
            }
            else
            {
                // we have precalculated before and after views
                retVal.BeforeCaseView = BeforeCaseView;
                retVal.AfterCaseView = caseView;
            }

            // Create the table for the likelihood data.
            var highestLikelihoodStats = retVal.GetHighestLikelihoodStats().ToArray();
            var likelihoodTable = CreateTableOrderedByCalculatedName(highestLikelihoodStats, "Likelihood", "Outcome Likelihood");

            // Create the table for the case count data.
            var highestCountStats = retVal.GetHighestNumberOfCasesStats().ToArray();
            var caseCountTable = CreateTableOrderedByCalculatedName(highestCountStats, "CaseCountCategoryWithOutcome", "Outcome Value");

            // Add all of the output tables to the output.
            LogLevel.Information($"CalculatorDecisionTreeOutput {nameof(retVal)} = new()");
            // The order of tables is fixed: unordered stats, then likelihood ranking, then case
            // count ranking.
            retVal.Tables = new System.Data.DataTable[] { unorderedTable, likelihoodTable, caseCountTable };
            LogLevel.Information($"CalculatorDecisionTreeOutput done");

            return retVal;
        }

        private SuperCaseView ExecuteFilterList(SuperCaseView caseView)
        {
            try
            {
                return FilterList.Execute(caseView);
            }
            catch (FilterWarningException warning)
            {
                // A warning carries the column name, which is passed on so it need not be parsed
                // from the message.
                throw BuildMissingColumnException(warning, warning.ColumnName);
            }
            catch (FilterErrorException error)
            {
                // An error has no column property, so the name is taken from the message text.
                throw BuildMissingColumnException(error, null);
            }
        }

        private ValdetorEngineException BuildMissingColumnException(Exception filterException, string columnNameFromException)
        {
            var missingColumn = columnNameFromException ?? ExtractColumnName(filterException.Message);
            // A warning that names a column always counts as a missing column. Otherwise the
            // message must say the column doesn't or does not exist.
            var isMissingColumn = !string.IsNullOrWhiteSpace(columnNameFromException)
                || filterException.Message.Contains("doesn't exist", StringComparison.OrdinalIgnoreCase)
                || filterException.Message.Contains("does not exist", StringComparison.OrdinalIgnoreCase);

            // Other filter failures are logged and rethrown with their own message, with the
            // original kept as the inner exception.
            if (!isMissingColumn)
            {
                LogLevel.Error(filterException, $"CalculatorDecisionTree filter failed (Outcome '{OutcomeName}'): {filterException.Message}");
                return new ValdetorEngineException(filterException.Message, filterException);
            }

            // An empty name, from an unparsed message, is shown as a generic phrase.
            var columnDisplay = string.IsNullOrWhiteSpace(missingColumn) ? "referenced by a saved filter" : missingColumn;

            LogLevel.Warning($"CalculatorDecisionTree configured column '{columnDisplay}' does not exist in the case table " +
                $"(Outcome '{OutcomeName}', {FilterList.List.Count} filter(s)). The block must be reconfigured.");

            return new ValdetorEngineException(
                $"The column {columnDisplay} does not exist in the case table. " +
                $"This decision-tree block references it in a saved filter. " +
                $"Open the block configuration and select a column that exists, or remove the filter.",
                filterException);
        }

        private static string ExtractColumnName(string message)
        {
            // For a message such as "Column named: Region doesn't exist" this returns "Region".
            // The match ignores case.
            const string marker = "column named:";
            var markerIndex = message.IndexOf(marker, StringComparison.OrdinalIgnoreCase);

            if (markerIndex < 0)
            {
                // Without the marker the result is empty, and the caller then uses its generic
                // phrase.
                return string.Empty;
            }

            var remainder = message.Substring(markerIndex + marker.Length).Trim();
            var endIndex = remainder.IndexOf(" doesn't", StringComparison.OrdinalIgnoreCase);

            if (endIndex < 0)
            {
                endIndex = remainder.IndexOf(" does not", StringComparison.OrdinalIgnoreCase);
            }

            // With no "doesn't" or "does not" after the name, the rest of the message is taken,
            // minus any trailing dots and spaces.
            return endIndex >= 0
                ? remainder.Substring(0, endIndex).Trim()
                : remainder.TrimEnd('.', ' ');
        }

        /// <summary>
        /// Creates a datatable holding the given stats, in the order they are passed in. <br />
        /// <br />
        /// tableName ( "Outcome Likelihood" ) - the name of the table to create. <br />
        /// </summary>
        /// <param name="relevantStats"></param>
        /// <param name="orderByStatName"></param>
        /// <returns></returns>
        private DataTable CreateTableOrderedByCalculatedName(SingleStats[] relevantStats, string orderByStatName, string tableName)
        {
            // A null table name becomes an empty name.
            var table = new DataTable(tableName ?? "");

            var categoryColumn = new DataColumn();
            categoryColumn.ColumnName = "Category";
            categoryColumn.DataType = typeof(string);
            categoryColumn.Caption = "Category";
            table.Columns.Add(categoryColumn);

            var likelihoodColumn = new DataColumn();
            likelihoodColumn.ColumnName = "Likelihood";
            likelihoodColumn.DataType = typeof(double);
            likelihoodColumn.Caption = "Outcome Likelihood";
            table.Columns.Add(likelihoodColumn);

            var countWithOutcomeColumn = new DataColumn();
            countWithOutcomeColumn.ColumnName = "CaseCountCategoryWithOutcome";
            countWithOutcomeColumn.DataType = typeof(int);
            countWithOutcomeColumn.Caption = "With Outcome";
            table.Columns.Add(countWithOutcomeColumn);

            var totalCountColumn = new DataColumn
            {
                ColumnName = "CaseCountCategory",
                DataType = typeof(int),
                Caption = "Total"
            };
            table.Columns.Add(totalCountColumn);

            var fractionExplainedColumn = new DataColumn();
            fractionExplainedColumn.ColumnName = "FractionExplained";
            fractionExplainedColumn.DataType = typeof(double);
            fractionExplainedColumn.Caption = "Percent Explained";
            table.Columns.Add(fractionExplainedColumn);

            var caseViewColumn = new DataColumn
            {
                ColumnName = "CaseView",
                DataType = typeof(object),
                Caption = "CaseView"
            };
            // The Hidden extended property marks this column as not for display.
            caseViewColumn.ExtendedProperties.Add("Hidden", true);
            table.Columns.Add(caseViewColumn);

            // Rows keep the order of the given stats. No sorting is done here, so the ranking
            // comes from the caller.
            foreach (var item in relevantStats)
            {
                var row = table.NewRow();
                row["Category"] = item.Category;
                row["Likelihood"] = item.Likelihood;
                row["CaseCountCategoryWithOutcome"] = item.CaseCountCategoryWithOutcome;
                row["CaseCountCategory"] = item.CaseCountCategory;
                row["FractionExplained"] = item.FractionExplained;

                table.Rows.Add(row);
            }

            return table;
        }

        /// <summary>
        /// This keeps input columns that exist in the log and are not outcome columns. A derived
        /// column is also dropped when any column in its expanded source list is an outcome column.
        /// </summary>
        private List<string> FilterInputColumns(SuperCaseView caseView, string[] outcomeColumnNames)
        {
            var retVal = new List<string>();
            if (InputColumnNames == null)
                return retVal;

            foreach (var inputColumnName in InputColumnNames)
            {
                var use = false;

                if (caseView.Log.HasColumn(inputColumnName))
                {
                    var column = caseView.Log.GetColumn(inputColumnName);
                    if (column != null)
                    {
                        use = true;

                        if (outcomeColumnNames != null)
                        {
                            if (outcomeColumnNames.Contains(inputColumnName))
                                use = false;
                        }

                        if (column.IsDerived)
                        {
                            if (column.DerivedColumnNames != null)
                            {
                                if (outcomeColumnNames != null)
                                {
                                    var derivedColumns = column.GetDerivedColumnsExpanded(caseView.Log);

                                    if (derivedColumns.Intersect(outcomeColumnNames).Any())
                                        use = false;
                                }
                            }
                        }
                    }
                }

                if (use)
                {
                    retVal.Add(inputColumnName);
                }
            }

            return retVal;
        }

        private void SuperTrees_ProgressEvent(int percent)
        {
            ProgressEvent?.Invoke(percent);
        }

        /// <summary>
        /// Creates a new, empty output table.
        /// Since the data is unordered, no need to pass the ordered numbers. <br />
        /// </summary>
        /// <returns></returns>
        private static System.Data.DataTable CreateTable()
        {
            var table = new System.Data.DataTable("DecisionTree");
            AddColumnWithCaption(table, "ColumnName", "Field Name", typeof(string));
            AddColumnWithCaption(table, "Value", "Value", typeof(string));
            AddColumnWithCaption(table, "FractionWithValue", "Fraction of Cases with Value", typeof(double));
            AddColumnWithCaption(table, "ChanceOfOutcomeWithValue", "Chance of Outcome with Value", typeof(double));
            AddColumnWithCaption(table, "ChanceOutcomeWithoutValue", "Chance of Outcome without Value", typeof(double));
            AddColumnWithCaption(table, "RiskRatio", "Risk Ratio", typeof(double));
            AddColumnWithCaption(table, "FractionExplained", "Fraction Explained", typeof(double));
            return table;
        }

        /// <summary>
        /// See if the text is in V6 or V7 format and restore.
        /// </summary>
        /// <param name="text"></param>
        public void LoadSettingsFromText(string text)
        {
            try
            {
                // The current format is tried first. Any exception while reading it sends the text
                // to the older array format below.
                var data = JsonConvert.DeserializeObject<CalculatorDecisionTree>(text);
                if (data != null)
                {
                    AutoInput = data.AutoInput;
                    InputColumnNames = data.InputColumnNames;
                    MinPercent = data.MinPercent;
                    MinCaseCount = data.MinCaseCount;
                    OutcomeName = data.OutcomeName;
                    NumberOfFilters = data.NumberOfFilters;
                    LikelihoodIncreaseThreshold = data.LikelihoodIncreaseThreshold;
                    PercentExplainedThreshold = data.PercentExplainedThreshold;
                    MaximumRootCauses = data.MaximumRootCauses;
                    CategoryPercentThreshold = data.CategoryPercentThreshold;
                    SamplingThreshold = data.SamplingThreshold;
                    // Filter settings are stored as nested JSON text, because FilterList itself is
                    // not serialised.
                    if (data.FilterListSettings != null)
                    {
                        FilterList.LoadSettingsFromText(data.FilterListSettings);
                    }
                }
            }
            catch
            {
                // this is the old style V6 format, so we need to convert it to the new style
                var parameters = JsonConvert.DeserializeObject<string[]>(text);
                if (parameters != null && parameters.Length > 0)
                {
                    // The older format only holds these three fields. NumberOfFilters is reset to
                    // 0, so the block runs its own FilterList.
                    var data = JsonConvert.DeserializeObject<CalculatorDecisionTree>(parameters[0]);
                    if (data != null)
                    {
                        InputColumnNames = data.InputColumnNames;
                        MinPercent = data.MinPercent;
                        OutcomeName = data.OutcomeName;
                        NumberOfFilters = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the settings to a string.
        /// </summary>
        public string SaveSettingsToString()
        {
            // FilterList is JsonIgnore, so its settings must be copied into FilterListSettings
            // before serialising, or they would be lost.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }

        private static DataColumn AddColumnWithCaption(DataTable table, string columnName, string caption, Type type)
        {
            var retVal = table.Columns.Add(columnName, type);
            retVal.Caption = caption;

            return retVal;
        }

        /// <summary>
        /// Returns all matching columns for inputs
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public static valdetor.Engine.Model.Super.SuperColumn[] GetValidInputColumns(SuperCaseView caseView)
        {
            // Unlike auto input, this also accepts BoundedText columns, and it looks at all
            // columns in the log, not just case columns.
            return caseView.Log.GetAllColumns()
                .Where(column =>
                    column.ColumnName != caseView.Log.CaseTable.CaseIdColumnName &&
                    (column.DataType == TypeEnum.String || column.DataType == TypeEnum.String || column.DataType == TypeEnum.Guid) &&
                    !column.Hidden)
                .ToArray();
        }

        /// <summary>
        /// Returns the columns that should be used as causal inputs when AutoInput is true.
        /// Visible case columns of text or id data type; when there are fewer than three of these, also the visible event columns
        /// of text or id data type (other than activity and resource); plus the Case Start Quarter and First Resource columns when present.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public static valdetor.Engine.Model.Super.SuperColumn[] GetAutoInputColumns(SuperCaseView caseView)
        {
            // Guard against intermediate / reset case views. Surface a clear, actionable message
            // rather than the raw NullReferenceException those cases would produce.
            if (caseView == null)
            {
                // These checks come before any member access, so an incomplete view fails with a
                // message instead of a null reference.
                throw new System.InvalidOperationException(
                    "CalculatorDecisionTree cannot select input columns: case view is null. " +
                    "Verify that the parent block executed successfully and emitted a populated case view.");
            }
            if (caseView.CaseTable == null)
            {
                throw new System.InvalidOperationException(
                    "CalculatorDecisionTree cannot select input columns: case view has no CaseTable. " +
                    "The parent block emitted an incomplete case view - re-run the parent block and verify it produced data.");
            }
            if (caseView.Log == null)
            {
                throw new System.InvalidOperationException(
                    "CalculatorDecisionTree cannot select input columns: case view has no Log reference. " +
                    "The parent block emitted an incomplete case view - re-run the parent block and verify it produced data.");
            }
            if (caseView.Log.EventTable == null)
            {
                throw new System.InvalidOperationException(
                    "CalculatorDecisionTree cannot select input columns: case view's Log has no EventTable. " +
                    "The dataset appears malformed - rebuild the event log and re-run.");
            }

            var columns = new List<SuperColumn>();

            // Add suitable columns in the case table.
            var caseColumns = caseView.CaseTable.ColumnList.Where(column =>
                column.ColumnName != caseView.Log.CaseTable.CaseIdColumnName &&
                (column.DataType == TypeEnum.String || column.DataType == TypeEnum.Guid) &&
                column.ColumnType == SuperColumnType.Data &&
                column.ColumnName != caseView.CaseTable.CaseIdColumnName &&
                !column.Hidden);

            columns.AddRange(caseColumns.ToArray());
            // Event columns are only added when the case table gives fewer than three candidates.
            // Activity and resource columns are excluded.
            if (columns.Count < 3)
            {
                // Add suitable visible columns in the event table.
                var eventColumns = caseView.Log.EventTable.ColumnList.Where(column =>
                    column.ColumnName != caseView.Log.EventTable.ActivityColumnName &&
                    column.ColumnName != caseView.Log.EventTable.ResourceColumnName &&
                    (column.DataType == TypeEnum.String || column.DataType == TypeEnum.Guid) &&
                    column.ColumnType == SuperColumnType.Data &&
                    !column.Hidden);

                columns.AddRange(eventColumns.ToArray());
            }

            // The calculated quarter and first-resource columns are added whenever the log has
            // them, whatever the earlier counts.
            var column1 = caseView.Log.GetColumn("~calc~CaseStartQuarter");
            if (column1 != null)
                columns.Add(column1);

            var column2 = caseView.Log.GetColumn("~calc~FirstResource");
            if (column2 != null)
                columns.Add(column2);

            return columns.ToArray();
        }

        /// <summary>
        /// Returns the column names used when AutoInput is true.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public static string[] GetAutoInputColumnNames(SuperCaseView caseView)
        {
            return GetAutoInputColumns(caseView).Select(column => column.ColumnName).ToArray();
        }

        /// <summary>
        /// Picks a sorted set of distinct case indexes using a seeded random number generator,
        /// so that the same input always yields the same sample.
        /// </summary>
        /// <param name="populationSize"></param>
        /// <param name="sampleSize"></param>
        /// <param name="seed"></param>
        /// <returns></returns>
        private static int[] BuildSampleIndices(int populationSize, int sampleSize, int seed)
        {
            // A sample size larger than the population is capped, so the whole population is
            // picked.
            var target = Math.Min(sampleSize, populationSize);
            var picked = new HashSet<int>(target);

            // With a fixed seed the same population size and sample size always give the same
            // indexes. The only caller passes 42, so repeated runs sample the same cases.
            Random rng = new Random(seed);

            // Each pass adds exactly one new index. Either t is new, or j is, since j is above
            // every earlier range. So after target passes the set holds target distinct indexes
            // without ever redrawing. Example: population 5 and sample 2 gives passes with j = 3
            // and j = 4, each drawing from 0..j.
            for (int j = populationSize - target; j < populationSize; j++)
            {
                int t = rng.Next(0, j + 1);
                if (!picked.Add(t))
                {
                    picked.Add(j);
                }
            }

            var sorted = new int[picked.Count];
            int k = 0;
            foreach (var v in picked)
                sorted[k++] = v;

            // HashSet order is not defined. Sorting keeps the sampled rows in their original row
            // order when the view is rebuilt.
            Array.Sort(sorted);
            return sorted;
        }

        /// <summary>
        /// Used to get only the columns that match that are suitable for analysis and that are causal.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public SuperColumn[] GetCausalColumns(SuperCaseView caseView)
        {
            // Get the column names using the existing method
            var causalColumnNames = GetCausalColumnNames(caseView);

            // Convert column names back to SuperColumn objects
            var columns = new List<SuperColumn>();
            foreach (var columnName in causalColumnNames)
            {
                var column = caseView.Log.GetColumn(columnName);
                if (column != null)
                {
                    columns.Add(column);
                }
            }

            return columns.ToArray();
        }

        /// <summary>
        /// Used to get only the columns that match that are suitable for analysis and that are causal.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public string[] GetCausalColumnNames(SuperCaseView caseView)
        {
            var columns = GetAutoInputColumns(caseView);

            // apply all filters if needed
            SuperCaseView filteredCaseView;

            // As in Calculate: with prior filters the incoming view is the filtered result and
            // BeforeCaseView the population; without them the FilterList filters the incoming view.
            if (NumberOfFilters > 0)
            {
                filteredCaseView = caseView;
                caseView = BeforeCaseView ?? caseView;
            }
            else
            {
                filteredCaseView = ExecuteFilterList(caseView);
            }

            var caseIds = new HashSet<string>();

            foreach (var caseRow in filteredCaseView.Rows)
            {
                caseIds.Add(caseRow.CaseIdString);
            }


            // Every column is stored as text, with Outcome as the first column, so the causality
            // analysis treats all values as categories.
            DataTable data = new DataTable();

            data.Columns.Add("Outcome", typeof(string));

            foreach (var column in columns)
            {
                data.Columns.Add(column.ColumnName, typeof(string));
            }

            foreach (var caseRow in caseView.Rows)
            {
                DataRow row = data.NewRow();

                if (caseIds.Contains(caseRow.CaseIdString))
                {
                    row["Outcome"] = "True";
                }
                else
                {
                    row["Outcome"] = "False";
                }

                // We need to write the value as a string.

                foreach (var column in columns)
                {
                    ArgumentNullException.ThrowIfNull(column.ColumnName);

                    // A null value is left unset, so the cell stays DBNull.
                    if (caseRow.GetValue(column.ColumnName) != null)
                    {
                        row[column.ColumnName] = caseRow.GetValue(column.ColumnName);
                    }
                }

                data.Rows.Add(row);
            }

            var edges = new BayesianNetworkAnalysis().CalculateCausality(data);

            // Only direct children of the Outcome node are returned as causal columns.
            var parents = edges.Where(edge => edge.Parent == "Outcome").Select(edge => edge.Child).ToArray();

            return parents;
        }
    }
}
