/*
 * Builds a table that describes the case and event columns of the log behind a case view, with one
 * row per column holding its names, data type, display format, source and derived and calculated
 * flags. Calculate reads column metadata only from caseView.Log, lists case columns before event
 * columns, and skips hidden columns and columns with a null name. When the view has no cases, no
 * rows are added and the table holds only its column layout.
 */
using System;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Info
{
    /// <summary>
    /// Shows the columns found in the log file. Helpfull in identifing what columns are in the dataset
    /// </summary>
    public class CalculatorColumnInfo : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Raised only once, with 100, just before Calculate returns, so listeners see no
        /// intermediate progress.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        public string ToEnglish(SuperCaseView caseView)
        {
            return "show attribute information";
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            SuperLog log = caseView.Log;

            // The same name is passed to the output when Calculate returns.
            DataTable resultTable = new DataTable("CalculatorColumnInfo");

            // Each column name is kept in a local so that the same string both defines the table
            // column and fills it in every row.
            var columnName = "ColumnName";
            resultTable.Columns.Add(columnName, typeof(string));

            var displayName = "DisplayName";
            resultTable.Columns.Add(displayName, typeof(string));

            var dataType = "DataType";
            resultTable.Columns.Add(dataType, typeof(string));

            var displayFormat = "DisplayFormat";
            resultTable.Columns.Add(displayFormat, typeof(string));

            var source = "Source";
            resultTable.Columns.Add(source, typeof(string));

            var derived = "Derived";
            resultTable.Columns.Add(derived, typeof(bool));

            var calculated = "Calculated";
            resultTable.Columns.Add(calculated, typeof(bool));

            var groups = "Groups";
            resultTable.Columns.Add(groups, typeof(int));

            var nullCount = "NullCount";
            resultTable.Columns.Add(nullCount, typeof(int));

            var nullPercent = "NullPercent";
            resultTable.Columns.Add(nullPercent, typeof(double));

            // The column lists come from the log, not from the view, so this check is all that
            // leaves an empty view with an empty table.
            if (caseView .Rows.Count > 0 )
            {
                // Only columns whose Hidden flag is false are listed, in ColumnList order.
                var caseAttributes = log.CaseTable.ColumnList.Where(p => p.Hidden == false);

                foreach (var column in caseAttributes)
                {
                    // A column with no name gets no row at all.
                    if (column.ColumnName != null)
                    {
                        var newRow = resultTable.NewRow();
                        // If an assignment throws, the error is logged and the row is still added
                        // with the fields that were set before the failure, so one bad column does
                        // not stop the listing.
                        try
                        {
                            newRow[columnName] = column.ColumnName;
                            newRow[displayName] = column.DisplayName;
                            // String interpolation turns enum or object values into text and turns
                            // a null into an empty string.
                            newRow[dataType] = $"{column.DataType}";
                            newRow[displayFormat] = $"{column.DisplayFormat}";
                            newRow[source] = $"{column.Source}";
                            newRow[derived] = column.IsDerived;
                            newRow[calculated] = column.IsCalculated;
                        }
                        catch (Exception ex)
                        {
                            valdetor.SuperLogging.Log.Error(ex, "Case column error: " + column.ColumnName);
                        }

                        resultTable.Rows.Add(newRow);
                    }
                }

                // Event columns pass the same Hidden and null-name filters, and their rows are
                // added after all case rows.
                var eventAttributes = log.EventTable.ColumnList.Where(p => p.Hidden == false);

                var testEvent = caseView.GetEventCount();

                foreach (var column in eventAttributes)
                {
                    if (column.ColumnName != null)
                    {

                        var newRow = resultTable.NewRow();
                        try
                        {
                            newRow[columnName] = column.ColumnName;
                            newRow[displayName] = column.DisplayName;
                            newRow[dataType] = $"{column.DataType}";
                            newRow[displayFormat] = $"{column.DisplayFormat}";
                            newRow[source] = $"{column.Source}";
                            newRow[derived] = column.IsDerived;
                            newRow[calculated] = column.IsCalculated;

                        }
                        catch (Exception ex)
                        {
                            valdetor.SuperLogging.Log.Error(ex, "Case column error: " + column.ColumnName);
                        }
                        resultTable.Rows.Add(newRow);
                    }
                }
            }



            ProgressEvent?.Invoke(100);
            // The table goes in the third argument and the second is null; the value-style
            // calculators in this folder do the reverse.
            return new CalculatorOutputBase("CalculatorColumnInfo", null, resultTable);
        }

        /// <summary>
        /// Always valid, because the listing reads only metadata and works on any view.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(true);
        }

        /// <summary>
        /// There are no settings, so the text is ignored, and saving returns an empty string.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
        }

        public string SaveSettingsToString()
        {
            return "";
        }
    }
}
