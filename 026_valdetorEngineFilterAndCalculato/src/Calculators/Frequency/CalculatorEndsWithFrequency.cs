/*
 * Counts cases by the value that the configured ColumnName holds in each case's last event, sorted
 * from most to least frequent. Each value's share is a percentage from 0 to 100, rather than the
 * fraction the other frequency calculators here store. ColumnName is saved as JSON by
 * SaveSettingsToString and restored by LoadSettingsFromText. GetValidEventColumns offers the
 * non-hidden columns of type Double, String, DateTime or Boolean.
 */
using System;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using model = valdetor.Engine.Model;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Frequency
{
    public class CalculatorEndsWithFrequency : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Serves both as the event column read from each last event and as the name of the first
        /// output column.
        /// </summary>
        public string ColumnName { get; set; }

		public CalculatorEndsWithFrequency(string columnName)
		{
			ColumnName = columnName;
		}

		public CalculatorEndsWithFrequency()
        {
		}

        public event CalculateProgressChangedEventHandler ProgressEvent;

		public CalculatorResult IsCaseViewValid(model.Super.SuperCaseView caseView)
		{
			return new CalculatorResult(BlockResultTypeEnum.Success);
		}

        public string ToEnglish(model.Super.SuperCaseView caseView)
		{
			return null;
		}

        public ValidationAndSuggestionReturn ValidateAndSuggest(model.Super.SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputBase Calculate(model.Super.SuperCaseView caseView)
        {
			// Every case with at least one event is grouped; cases without events are skipped.
			var frequency = from event_ in caseView.Rows
							where event_.Events.Any()
							group event_ by event_.Events.Last().GetValue(ColumnName)
							into grp
							select new ColumnFrequency { Value = grp.Key, Count = grp.Count() };

			var workDataTable = new DataTable("EndsWithFrequency");
			// The first output column takes the configured name and is typed string, so grouped
			// values are stored in a string column.
			workDataTable.Columns.Add(ColumnName, typeof(string));
			workDataTable.Columns.Add("Count", typeof(long));
            workDataTable.Columns.Add("Percent", typeof(double));

			var sortedFrequency = frequency.OrderByDescending(p => p.Count).ToArray();

			var totalCount = frequency.Sum(p => p.Count);

			foreach (var item in sortedFrequency)
			{
				var row = workDataTable.NewRow();
				// A null value is written as DBNull, so cases lacking the value get their own row
				// with an empty cell.
				row[ColumnName ?? string.Empty] = item.Value != null ? item.Value : DBNull.Value;
				row["Count"] = item.Count;
				// Multiplied by 100: 3 of 12 counted cases gives 25.0, not 0.25.
				row["Percent"] = (double)item.Count / totalCount * 100;

				workDataTable.Rows.Add(row);
			}

            try { ProgressEvent?.Invoke(100); } catch (Exception error) { Log.Error(error, error.Message ?? ""); }

            return new CalculatorOutputBase(this.GetType().Name ?? "", null, workDataTable);
		}

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
        
        public void LoadSettingsFromText(string text)
        {
			// Only ColumnName is copied over. A null deserialization result keeps the current
			// value.
			var result = JsonConvert.DeserializeObject<CalculatorEndsWithFrequency>(text);
			if (result != null)
			{
				ColumnName = result.ColumnName;
			}
        }

		public static string[] GetValidEventColumns(model.Super.SuperCaseView caseView)
		{
			// Keeps non-hidden columns of type Double, String, DateTime or Boolean, in ColumnList
			// order.
			return caseView.CaseTable.Log.EventTable.ColumnList.Where(column => (column.DataType == model.TypeEnum.Double || column.DataType == model.TypeEnum.String || column.DataType == model.TypeEnum.DateTime || column.DataType == model.TypeEnum.Boolean) && !column.Hidden).Select(column => column.ColumnName).ToArray();
		}
    }
}
