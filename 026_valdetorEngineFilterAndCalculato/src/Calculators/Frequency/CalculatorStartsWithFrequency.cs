using System;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Frequency
{
    /// <summary>
    /// Used to calculate and return the frequency of the first (from the starting event)
    /// value of one of columns of the case or the start event (Event Log Attritbutes).
    /// Used for attribute exploration by the column value fingerprint
    /// </summary>
    public class CalculatorStartsWithFrequency : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// The name of the column used in the calculation
        /// </summary>
        public string ColumnName { get; set; }

        public CalculatorStartsWithFrequency(string columnName) { 
            ColumnName = columnName;
        }

        public CalculatorStartsWithFrequency()
        { }

    	/// <summary>
    	/// Event at occurs when progress has been changed.
    	/// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }
        /// <summary>
        /// Performs the calculation.
        /// </summary>
        /// <param name="caseView" type="valdetor.Engine.Model.Super.SuperCaseView">
        /// <para>
        /// Used to restrict the set of cases selected for the calculation.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// An instance of the valdetor.Engine.FilterAndCalculator.CalculatorOutputBase class
        /// </para>
        /// </returns>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            // Cases are grouped by the chosen column's value on each case's first event. Cases
            // without events are skipped, as First() would throw on them.
            var QueryResult = caseView.Rows.Where(e => e.Events.Any()).GroupBy(e => e.Events.First().GetValue(ColumnName))
                .Select(grp => new ColumnFrequency
                {
                    Value = grp.Key,
                    Count = grp.Count()
                });

            // Create results table
            var resultsTable = new DataTable("StartsWithFrequency");
            resultsTable.Columns.Add(ColumnName, typeof(string));
            resultsTable.Columns.Add("Count", typeof(long));
            resultsTable.Columns.Add("Percent", typeof(double));

            // The query is deferred, so the grouping runs twice: once for the rows here and once
            // for the total below.
            var perColumnValues = QueryResult.OrderByDescending(p => p.Count).ToArray();
            var totalCount = QueryResult.Sum(p => p.Count);

            foreach (var item in perColumnValues)
            {
                var newRow = resultsTable.NewRow();

                // The column was created under ColumnName, so the "Value" fallback only takes
                // effect when ColumnName is null. A null group key is stored as DBNull.
                newRow[ColumnName??"Value"] = item.Value ?? DBNull.Value;
                newRow["Count"] = item.Count;
                // Unlike the month and week calculators, Percent here is scaled by 100. For
                // example, 5 cases out of 20 gives 25.
                newRow["Percent"] = ((double)item.Count / (double)totalCount) * 100d;

                resultsTable.Rows.Add(newRow);
            }

            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }

            return new CalculatorOutputBase(GetType().Name ?? "", null, resultsTable);
        }

        /// <summary>
        /// Save the settings for the calculator
        /// </summary>
        /// <returns>JSON text serialization</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Load the settings for the calculator
        /// </summary>
        /// <param name="text">Text version saved using the SaveSettingsToString method</param>
        public void LoadSettingsFromText(string text)
        {
            // Only ColumnName is copied from the JSON. Text that deserializes to null leaves the
            // current setting unchanged.
            var options = JsonConvert.DeserializeObject<CalculatorStartsWithFrequency>(text);

            if (options != null)
            {
                ColumnName = options.ColumnName;
            }
        }

        /// <summary>
        /// Get a list of the event columns that can be queried by the starts with ferquency
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public static string[] GetValidEventColumns(SuperCaseView caseView)
        {
            // Only visible event columns of type string, int, double or boolean are offered as
            // choices.
            return caseView.CaseTable.Log.EventTable.ColumnList.Where(column => (column.DataType == TypeEnum.String ||
                column.DataType == TypeEnum.Int32 ||
                column.DataType == TypeEnum.Double ||
                column.DataType == TypeEnum.Boolean) && !column.Hidden)
                .Select(column => column.ColumnName).ToArray();
        }
    }
}
