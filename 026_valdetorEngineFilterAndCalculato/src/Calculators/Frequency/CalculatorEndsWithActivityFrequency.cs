/*
 * Counts how many cases end with each activity, using the Activity of the last event in each case.
 * Counts are sorted from most to least frequent, with each count's share of all counted cases. The
 * first output column is named after the log's activity column. There are no settings:
 * SaveSettingsToString returns an empty string and LoadSettingsFromText ignores its input.
 */
using System;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.SuperLogging;
using model = valdetor.Engine.Model;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Frequency
{
    public class CalculatorEndsWithActivityFrequency : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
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
			// Cases with a null or empty event array are skipped; Last() would throw on a
			// case without events.
			var frequency = from c in caseView.Rows
							where c.Events != null && c.Events.Any()
							group c by c.Events.Last().Activity
							into grp
							select new ColumnFrequency { Value = grp.Key, Count = grp.Count() };

			var processMap = caseView.CaseTable.Log;

			// Read from the event table of the case table's log, so the output's first column
			// carries the activity column's own name.
			var activityColumnName = processMap.EventTable.ActivityColumnName;

			var workDataTable = new DataTable();
			workDataTable.Columns.Add(activityColumnName, typeof(string));
			workDataTable.Columns.Add("Count", typeof(long));
            workDataTable.Columns.Add("Percent", typeof(double));

			// Sorted into an array once. The Sum below re-runs the deferred query over the rows.
			var sortedFrequency = frequency.OrderByDescending(p => p.Count).ToArray();

			var totalCount = frequency.Sum(p => p.Count);

			foreach (var item in sortedFrequency)
			{
				var row = workDataTable.NewRow();
				row[activityColumnName ?? string.Empty] = item.Value;
				row["Count"] = item.Count;
				// Stored as a fraction of counted cases: 2 of 8 gives 0.25.
				row["Percent"] = (double)item.Count / totalCount;

				workDataTable.Rows.Add(row);
			}

            try { ProgressEvent?.Invoke(100); } catch (Exception error) { Log.Error(error, error.Message ?? ""); }

            return new CalculatorOutputBase(this.GetType().Name ?? "", null, workDataTable);
		}

        public string SaveSettingsToString()
        {
            return string.Empty;
        }
        public void LoadSettingsFromText(string text)
        {
        }
    }
}
