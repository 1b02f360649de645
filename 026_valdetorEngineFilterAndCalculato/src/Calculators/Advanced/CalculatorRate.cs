using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Helpers;
using valdetor.Engine.Helpers.LLM;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Advanced
{
    public class CalculatorRateOutput : CalculatorOutputBase
    {
        /// <summary>
        /// The column used to calculate sum, mean. Blank if not used and for Count
        /// </summary>
        public string ValueColumnName { get; set; }

        public string ValueColumnDisplayName { get; set; }

        /// <summary>
        /// Returns the Function output used
        /// </summary>
        public EnumAggregateFunction Function { get; set; } = EnumAggregateFunction.Count;

        /// <summary>
        /// Generates LLM-optimized text with formatted rates and percentages
        /// </summary>
        public override string GenerateChatText()
        {
            // Expects the three-row table built by CalculatorRate; any other shape gives "No data"
            // instead of an index error.
            if (Tables == null || Tables.Length == 0)
            {
                return "No data";
            }

            var table = Tables[0];
            if (table.Rows.Count < 3)
            {
                return "No data";
            }

            // Rows: 0=All Data, 1=Filtered Data, 2=Percent
            var percent = LlmFormatHelper.FormatPercentageFromZeroToOne((double)table.Rows[2][1]);

            switch (this.Function)
            {
                case EnumAggregateFunction.Count:
                    // Count is stored as a double in the table, so the 0 format keeps it free of
                    // decimals.
                    var casesCount = (double)table.Rows[1][1];
                    return $"    Case Count: {casesCount:0}\r\n    Percent: {percent}";
                case EnumAggregateFunction.Sum:
                    var sumValue = (double)table.Rows[1][1];
                    return $"    Total Value: {LlmFormatHelper.FormatDouble(sumValue)}\r\n    Percent: {percent}";
                // Only Count and Sum are offered by GetValidEnumSummaryFunctions, so other
                // functions give no text.
                default:
                    return "No data";
            }
        }
    }

    public class CalculatorRate : CalculatorBase, ICalculator<CalculatorRateOutput>
    {
        #region Properties

        /// <summary>
        /// The name of the column used to calculate the average, mean, sum, or median. Blank or null if it is not used.
        /// </summary>
        public string ValueColumnName { get; set; }

        /// <summary>
        /// Returns the Function output used
        /// </summary>
        public EnumAggregateFunction Function { get; set; } = EnumAggregateFunction.Count;

        /// <summary>
        /// A collection of filters that are used to filter the data before the calculation is performed.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        /// <summary>
        /// The serialized value of the Filter List will be stored in this property when it is saved.  
        /// When a calculator is loaded only the FilterListSettings is loaded.  You will always need to 
        /// call FilterList.LoadSettingsFromText(FilterListSettings) to load the settings from this property.
        /// </summary>
        public string FilterListSettings { get; set; }

        #endregion

        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Provides a written description of the calculator and how it would calculate
        /// </summary>
        /// <param name="caseView">The case data for the calculator</param>
        /// <returns>Returns a description in English</returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }


        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }


        public CalculatorRateOutput Calculate(SuperCaseView caseView)
        {
            // Validate the case view
            var calculatorResult = this.IsCaseViewValid(caseView);
            if (!calculatorResult.IsOk)
            {
                // The empty result carries the validation result, while a normal run leaves Result
                // null.
                return EmptyResult(calculatorResult);
            }

            DataTable table;
            CalculatorRateOutput result;

            try
            {
                // Only two calculations... 1 is for filtered another is for unfiltered.
                var filteredView = FilterList.Execute(caseView);
                // The same aggregate is run on the filtered rows and on all rows so the two can be
                // divided into a share.
                table = CalculateRate(caseView, filteredView.Rows, caseView.Rows);

            }
            catch (Exception e)
            {
                // Any failure in filtering or aggregation gives an empty table with no rows, which
                // GenerateChatText reports as "No data".
                table = CreateEmptyTable();
                Log.Error(e, "CalculatorRate Error: " + e.Message);
            }

            // We are at 100%
            try
            {
                // Progress is reported only once, at 100%, after the work is done or has failed.
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }

            result = new CalculatorRateOutput()
            {
                OperatorName = nameof(CalculatorRate),
                Result = null,
                Tables = new DataTable[] { table },
                Function = Function,
                ValueColumnName = ValueColumnName
            };

            // The display name is looked up only when the column still exists in the log;
            // otherwise it stays null.
            if (!String.IsNullOrEmpty(ValueColumnName))
            {
                var column = caseView.Log.GetColumn(ValueColumnName);
                if (column != null)
                {
                    result.ValueColumnDisplayName = column.DisplayName;
                }
            }

            return result;
        }

        private CalculatorRateOutput EmptyResult(CalculatorResult result)
        {
            var table = CreateEmptyTable();

            return new CalculatorRateOutput()
            {
                Function = this.Function,
                ValueColumnName = this.ValueColumnName,
                OperatorName = nameof(CalculatorRate),
                Result = result,
                Tables = new DataTable[] { table },
            };
        }


        private DataTable CalculateRate(SuperCaseView caseView, IEnumerable<SuperCaseRow> filteredRows, IEnumerable<SuperCaseRow> allRows)
        {
            var output = CreateEmptyTable();

            SuperColumn valueColumn = null;
            // Count needs no value column; an unknown column name leaves valueColumn null, which
            // makes SafeAggregate return 0 for Sum.
            if ((Function != EnumAggregateFunction.Count) && (ValueColumnName != null))
            {
                if (caseView.Log.CaseTable.HasColumn(this.ValueColumnName))
                {
                    valueColumn = caseView.Log.GetColumn(this.ValueColumnName);
                }
            }

            // Get all data aggregate
            var allDataAggregateValue = SafeAggregate(allRows, valueColumn);
            // Row order is fixed (All Data, Filtered Data, Percent) because GenerateChatText reads
            // rows by index.
            AddRow(output, "All Data", allDataAggregateValue);

            // Get filtered data aggregate
            var filteredAggregateValue = SafeAggregate(filteredRows, valueColumn);
            AddRow(output, "Filtered Data", filteredAggregateValue);

            // Calculate percentage
            double percentValue = 0;
            // The share is left at 0 when the total is 0 or the signs differ, e.g. a filtered sum
            // of -5 against a total of 20 gives 0, not -0.25.
            if ((allDataAggregateValue != 0) && (Math.Sign(filteredAggregateValue) == Math.Sign(allDataAggregateValue)))
            {
                percentValue = filteredAggregateValue / allDataAggregateValue;
            }
            AddRow(output, "Percent", percentValue);

            return output;
        }

        /// <summary>
        /// Returns the aggregate for the configured function; any failure, a missing column, no
        /// values or an unsupported function gives 0.
        /// </summary>
        private double SafeAggregate(IEnumerable<SuperCaseRow> superCases, SuperColumn valueColumn)
        {
            try
            {
                if (this.Function == EnumAggregateFunction.Count)
                {
                    return superCases.Count();
                }
                else if (this.Function == EnumAggregateFunction.Sum && valueColumn != null)
                {
                    IEnumerable<double> values;

                    // Durations are summed in hours, e.g. 90 minutes counts as 1.5.
                    if (valueColumn.DataType == TypeEnum.TimeSpan)
                    {
                        // Handle TimeSpan duration fields - convert to hours
                        values = superCases
                            .Select(c => new { value = c.GetValue(valueColumn.ColumnName) as TimeSpan? })
                            .Where(x => x.value != null)
                            .Select(x => (double)x.value.Value.TotalHours);
                    }
                    else
                    {
                        // Handle regular numeric fields
                        values = superCases
                            .Where(c => (c.GetValue(valueColumn.ColumnName) != null))
                            .Select(c => (double)c.GetValue(valueColumn.ColumnName));
                    }

                    // The values query is deferred, so Any and the aggregate each read the rows
                    // again.
                    if (values.Any())
                    {
                        switch (Function)
                        {
                            case EnumAggregateFunction.Count:
                                return values.Count();

                            case EnumAggregateFunction.Sum:
                                return values.Sum();

                            case EnumAggregateFunction.Average:
                                return SuperStatistics.Mean(values.ToArray());

                            case EnumAggregateFunction.Max:
                                return SuperStatistics.Max(values.ToArray());

                            case EnumAggregateFunction.Min:
                                return SuperStatistics.Min(values.ToArray());

                            case EnumAggregateFunction.Median:
                                return SuperStatistics.Median(values.ToArray());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "SafeAggregate Error: " + e.Message);
            }
            // Return 0 instead of NaN so we always get a valid rate calculation
            return 0;
        }

        static void AddRow(DataTable table, string text, double value)
        {
            var newRow = table.NewRow();
            newRow[0] = text;
            newRow[1] = value;
            table.Rows.Add(newRow);
        }

        private static DataTable CreateEmptyTable()
        {
            // Column 0 holds the row label and column 1 its double value; AddRow writes by these
            // positions.
            return new DataTable("Rate") { Columns = { { "Name", typeof(string) }, { "Value", typeof(double) } } };
        }

        private void AddOverTimeRow(DataTable table, string text, DateTime date, double totalCount, double FilteredCount)
        {
            var newRow = table.NewRow();
            newRow[0] = text;
            newRow[1] = date;
            if (this.Function == EnumAggregateFunction.Count)
            {
                newRow[2] = (int)totalCount;
                newRow[3] = (int)FilteredCount;
            }
            else
            {
                newRow[2] = totalCount;
                newRow[3] = FilteredCount;
            }

            double percent = 0;
            // The share is 0 when the total is 0 or negative.
            if (totalCount > 0)
            {
                percent = (double)FilteredCount / (double)totalCount;
            }
            newRow[4] = percent;
            table.Rows.Add(newRow);
        }

        /// <summary>
        /// Gets all of the enum values supported by this calculator for the function to be used.
        /// </summary>
        /// <returns>Returns an array of EnumAggregateFunction</returns>
        public static EnumAggregateFunction[] GetValidEnumSummaryFunctions()
        {
            return new EnumAggregateFunction[]
            {
                EnumAggregateFunction.Count,
                EnumAggregateFunction.Sum,
            };
        }

        /// <summary>
        /// Returns all of the columns that should be allowed to be used when using the Rate calculator.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public static SuperColumn[] GetValidValueColumns(SuperCaseView caseView)
        {
            // Only numeric and duration columns that are not hidden are offered as value columns.
            return caseView.CaseTable.ColumnList.Where(column =>
                (column.DataType == TypeEnum.Int32 ||
                 column.DataType == TypeEnum.Int64 ||
                 column.DataType == TypeEnum.Double ||
                 column.DataType == TypeEnum.Double ||
                 column.DataType == TypeEnum.TimeSpan) &&
                !(column.Hidden)
            ).ToArray();
        }

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(true);
        }

        /// <summary>
        /// Called to save the settings that were used to construct the calculator.
        /// </summary>
        /// <returns>Returns a string that can be used to instantiate an identical calculator</returns>
        public string SaveSettingsToString()
        {
            // FilterList is ignored by JSON, so its settings must be copied into
            // FilterListSettings before serializing.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Called to save the settings that were used to construct the calculator.
        /// </summary>
        /// <returns>Returns a string that can be used to instantiate an identical calculator</returns>
        public string OldSaveSettingsToString(FilterAttribute attributeFilter)
        {
            // Older format: a JSON array of two strings, the calculator settings and one attribute
            // filter.
            return ValdetorJson.SerializeObject(new string[]
            {
                ValdetorJson.SerializeObject(this),
                attributeFilter.SaveSettingsToString()
            }
            );
        }

        public void LoadSettingsFromText(string text)
        {
            try
            {
                // New format: plain JSON with FilterListSettings
                var newCalculator = JsonConvert.DeserializeObject<CalculatorRate>(text);
                if (newCalculator != null)
                {
                    this.Function = newCalculator.Function;
                    this.ValueColumnName = newCalculator.ValueColumnName;

                    // Load filter list
                    if (newCalculator.FilterListSettings != null)
                    {
                        // The filter list is loaded only when settings are present; otherwise the
                        // current filters stay.
                        FilterList.LoadSettingsFromText(newCalculator.FilterListSettings);
                    }
                }
            }
            catch
            {
                // Fallback to old format: array with calculator settings and filter settings
                var values = JsonConvert.DeserializeObject<string[]>(text);
                if (values != null && values.Length == 2)
                {
                    // Deserialize calculator settings
                    var oldCalculator = JsonConvert.DeserializeObject<CalculatorRate>(values[0]);
                    if (oldCalculator != null)
                    {
                        this.Function = oldCalculator.Function;
                        this.ValueColumnName = oldCalculator.ValueColumnName;

                        // Load filter
                        var filter = new FilterAttribute();
                        filter.LoadSettingsFromText(values[1]);
                        // The filter from the older format is added to the existing list, so
                        // loading twice adds it twice.
                        FilterList.Add(filter);
                    }
                }
            }
        }
    }
}
