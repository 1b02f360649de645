/*
 * Computes summary statistics (minimum, maximum, average, median, standard deviation, sum and
 * skewness) for one attribute column of a case view and returns them as a two-column DataTable.
 * Calculate first runs IsCaseViewValid and then reads the column's non-null values. It takes them
 * from the case rows or from all events, depending on where the column comes from. TimeSpan values
 * are turned into numbers in the unit set by TimespanDurationType. CreateTable turns that array
 * into rows. The two settings properties can be saved to JSON and loaded back, and GetValidColumns
 * lists the columns with the types Calculate knows how to read.
 */
using System;
using System.Data;
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;
using valdetor.Types;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Statistics
{
    public class CalculatorAttributeStatistics : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Passed as the name of every output that Calculate returns, including its early error and
        /// empty results.
        /// </summary>
        private const string calculatorName = "CalculatorAttributeStatistics";

        /// <summary>
        /// The empty default fails validation, so the calculator produces no statistics until a
        /// column is assigned.
        /// </summary>
        public string AttributeColumnName { get; set; } = string.Empty;

        /// <summary>
        /// Used only for TimeSpan columns. Unknown is rejected for them, and numeric columns ignore
        /// this setting.
        /// </summary>
        public valdetor.Engine.SuperMath.TimeSpanDurationTypeEnum TimespanDurationType { get; set; } = SuperMath.TimeSpanDurationTypeEnum.Days;

        /// <summary>
        /// Calculate raises this only once, with 100, after the table is built; it reports no
        /// intermediate progress.
        /// </summary>
        public event CalculateProgressChangedEventHandler? ProgressEvent;

        public CalculatorResult IsCaseViewValid (SuperCaseView caseView)
        {
            var result = new CalculatorResult(BlockResultTypeEnum.Success);

            // A missing name is an error and stops the checks here, before any column lookup.
            if (string.IsNullOrEmpty(AttributeColumnName))
            {
                result.AddErrorMessage("CalculatorAttributeStatistics - AttributeColumnName is empty");
                return result;
            }

            if (caseView.Log.HasColumn (AttributeColumnName))
            {
                var column = caseView.Log.GetColumn(AttributeColumnName);
                if (column != null)
                {
                    switch (column.DataType)
                    {
                        case TypeEnum.TimeSpan:
                            // A TimeSpan column needs a unit to convert its values into, so
                            // Unknown fails; other data types pass without further checks.
                            if (TimespanDurationType == SuperMath.TimeSpanDurationTypeEnum.Unknown)
                            {
                                result.AddErrorMessage("CalculatorAttributeStatistics - TimespanDurationType must be selected");
                                return result;
                            }
                            break;
                    }
                }
            }
            else
            {
                // An absent column is reported as a warning rather than an error.
                result.AddWarningMessage("CalculatorAttributeStatistics - AttributeColumnName = " + AttributeColumnName + " doesn't exist");
                return result;
            }

            return result;
        }

        public string? ToEnglish(SuperCaseView caseView) => null;

        public ValidationAndSuggestionReturn ValidateAndSuggest (SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            var result = IsCaseViewValid(caseView);

            // Returns the validation result with no table, so callers must read Result to see why.
            if (!result.IsOk)
            {
                return new CalculatorOutputBase(calculatorName, null, null)
                {
                    Result = result
                };
            }

            var valueArray = Array.Empty<double>();
            var column = caseView.Log.GetColumn(AttributeColumnName);
            if (column == null)
            {
                // A column that passes validation but can't be fetched still yields the
                // header-only table.
                return new CalculatorOutputBase(calculatorName, null, CreateTable(valueArray));
            }
            switch (column.DataType)
            {
                case TypeEnum.Int32:
                case TypeEnum.Double:
                    // Case-sourced columns are read once per case row; others are read once per
                    // event across all cases, so the two counts differ.
                    if (column.Source == SourceEnum.Case)
                    {
                        // Values that can't be forced to a double come back null and are dropped
                        // rather than counted as zero.
                        valueArray = caseView.Rows.Select(c => new { caseRow = c, value = c.ForceToDouble(column, SuperMath.TimeSpanDurationTypeEnum.Days) })
                                                  .Where(a => a.value != null)
                                                  .Select(a => a.value.Value)
                                                  .ToArray();
                    }
                    else
                    {
                        valueArray = caseView.GetAllEvents().Select(e => new { eventItem = e, value = e.ForceToDouble(column, SuperMath.TimeSpanDurationTypeEnum.Days) })
                                                            .Where(a => a.value != null)
                                                            .Select(a => a.value.Value)
                                                            .ToArray();
                    }
                    break;

                case TypeEnum.TimeSpan:
                    if (column.Source == SourceEnum.Case)
                    {
                        // The 'as TimeSpan?' cast turns missing or non-TimeSpan values into null,
                        // and those are filtered out.
                        valueArray = caseView.Rows.Select(c => new { caseRow = c, dateTimeValue = c.GetValue(column.ColumnName) as TimeSpan? })
                                                  .Where(a => a.dateTimeValue != null)
                                                  .Select(a => GetSpecificValue(a.dateTimeValue.Value))
                                                  .ToArray();
                    }
                    else
                    {
                        valueArray = caseView.GetAllEvents().Select(e => new { eventItem = e, dateTimeValue = e.GetValue(column.ColumnName) as TimeSpan? })
                                                      .Where(a => a.dateTimeValue != null)
                                                      .Select(a => GetSpecificValue(a.dateTimeValue.Value))
                                                      .ToArray();
                    }
                    break;
            }

            // Data types not handled above leave valueArray empty, so the table then holds only
            // its two columns.
            var table = CreateTable(valueArray);

            try
            {
                // The event is raised without a sender, and any exception from a subscriber is
                // logged instead of propagated, so the result is still returned.
                if (this.ProgressEvent != null)
                {
                    ProgressEvent(100);
                }
            }
            catch (Exception error)
            {
                Log.Error(error, error.Message ?? "");
            }

            return new CalculatorOutputBase(calculatorName, null, table);
        }

        private static DataTable CreateTable(double[] valueArray)
        {
            var table = new DataTable("Statistics");

            var column = new DataColumn
            {
                ColumnName = "Statistics",
                DataType = typeof(string),
                Caption = "Statistics"
            };
            table.Columns.Add(column);

            column = new DataColumn
            {
                ColumnName = "Value",
                DataType = typeof(object),
                Caption = "Value"
            };
            table.Columns.Add(column);

            // With no values there are no statistic rows at all, rather than rows with empty
            // values.
            if (valueArray != null && valueArray.Length > 0)
            {
                AddRow(table, "Minimum", SuperStatistics.Min(valueArray));
                AddRow(table, "Maximum", SuperStatistics.Max(valueArray));
                AddRow(table, "Average", SuperStatistics.Mean(valueArray));
                AddRow(table, "Median", SuperStatistics.Median(valueArray));
                AddRow(table, "Standard Deviation", SuperStatistics.StandardDeviation(valueArray));
                AddRow(table, "Sum", SuperStatistics.Sum(valueArray));
                AddRow(table, "Skewness", SuperStatistics.Skewness(valueArray));
            }

            return table;
        }

        /// <summary>
        /// The Value column is typed object, so results of different numeric types can share it.
        /// </summary>
        private static void AddRow(DataTable table, string name, object? value)
        {
            var row = table.NewRow();
            row["Statistics"] = name;
            // When value is null the cell is left unassigned, so it keeps the DataTable default of
            // DBNull.
            if (value != null)
                row["Value"] = value;
            table.Rows.Add(row);
        }


        /// <summary>
        /// Converts a duration into the configured unit. For example, 14 days gives 2 Weeks, 730
        /// days gives 24 Months (730 / (365/12)), and 366 days gives about 1.0027 Years, because
        /// the fixed divisors ignore leap days and calendar month lengths.
        /// </summary>
        private double GetSpecificValue(TimeSpan dateTimeValue)
        {
            switch (TimespanDurationType)
            {
                case SuperMath.TimeSpanDurationTypeEnum.Seconds:
                    return dateTimeValue.TotalSeconds;

                case SuperMath.TimeSpanDurationTypeEnum.Minutes:
                    return dateTimeValue.TotalMinutes;

                case SuperMath.TimeSpanDurationTypeEnum.Hours:
                    return dateTimeValue.TotalHours;

                case SuperMath.TimeSpanDurationTypeEnum.Weeks:
                    return dateTimeValue.TotalDays / 7;

                case SuperMath.TimeSpanDurationTypeEnum.Months:
                    // This divisor is 365 / 12, the average month length in a 365-day year.
                    return dateTimeValue.TotalDays / 30.416666666666666666666666666;

                case SuperMath.TimeSpanDurationTypeEnum.Years:
                    return dateTimeValue.TotalDays / 365;

                // Days, Unknown and any other value all fall through to whole days.
                default:
                    return dateTimeValue.TotalDays;
            }
        }

        /// <summary>
        /// Save the current settings to a JSON string so that we can save them as a text column in the database
        /// </summary>
        /// <returns>A serialized JSON string containing all required settings</returns>
        public string SaveSettingsToString()
        {
            // The whole instance is serialized, so the result is built from the public properties
            // rather than only the two settings.
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Load the settings of this Calculator from a JSON String.  The loading will fail if
        /// the object type that is serialized doesn't match this objects type
        /// </summary>
        /// <param name="text">The JSON string containing all the calculator settings</param>
        public void LoadSettingsFromText(string text)
        {
            // This deserializes with the default JsonConvert settings, while SaveSettingsToString
            // uses ValdetorJson. Only the two settings properties are copied onto this instance, so
            // the existing event subscribers are kept.
            var calculator = JsonConvert.DeserializeObject<CalculatorAttributeStatistics>(text);

            // A null result (for example from the JSON text "null") is turned into an exception,
            // so the current settings are never overwritten with nothing.
            if (calculator == null)
                throw new ValdetorEngineException("Failed to deserialize CalculatorAttributeStatistics settings");

            AttributeColumnName = calculator.AttributeColumnName;
            TimespanDurationType = calculator.TimespanDurationType;
        }

        /// <summary>
        /// Returns the list of column names in the case table that we can chart.
        /// </summary>
        /// <param name="caseView">The data set view with the Case row that contains the column information</param>
        /// <returns>An array of strings with the selectable column names in the case table</returns>
        public static string[] GetValidColumns(SuperCaseView caseView)
        {
            // Only Int32, Double and TimeSpan columns qualify, which are the types Calculate
            // reads, and hidden columns are excluded.
            return caseView.Log.GetAllColumns().Where(column => ((column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.TimeSpan) && !column.Hidden)).Select (column => column.ColumnName).ToArray();
        }
    }
}
