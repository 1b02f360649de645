/*
 * Builds a histogram of case durations. Each case with events is bucketed by the span from its
 * first to its last event in days, rounded to a whole number. Buckets are listed in ascending
 * order with their case counts and their share of all counted cases. The class keeps no settings,
 * so LoadSettingsFromText does nothing, and completion is reported once through ProgressEvent.
 */
using System;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.SuperLogging;
using model = valdetor.Engine.Model;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Frequency
{
    /// <summary>
    /// Calculates the frequency distribution of case durations, rounded to whole days.
    /// A histogram of transit times in days.
    /// </summary>
    public class CalculatorDurationFrequency : CalculatorBase, ICalculator<CalculatorOutputBase>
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
			// Math.Round uses banker's rounding by default, so 1.6 days lands in bucket 2, 2.5
			// days also lands in 2, and 0.5 lands in 0. Ordering is done on the numeric key before
			// it becomes a string, so "10" still follows "2".
			var frequency = from c in caseView.Rows
							where c.Events != null && c.EventCount > 0
							group c by Math.Round((c.Events.Last().Time - c.Events.First().Time).TotalDays,0)
							into grp
							orderby grp.Key
							select new ColumnFrequency { Value = $"{grp.Key}", Count = grp.Count() };

			var processMap = caseView.CaseTable.Log;

			var workDataTable = new DataTable("DurationFrequency");
            workDataTable.Columns.Add("Duration", typeof(string));
            workDataTable.Columns.Add("Count", typeof(long));
            workDataTable.Columns.Add("Percent", typeof(double));

			// The deferred query is evaluated here and again in the loop. With no qualifying cases
			// the sum is 0 and no row is written, so no division takes place.
			var totalCount = frequency.Sum(p => p.Count);

			foreach (var item in frequency)
			{
				var row = workDataTable.NewRow();
				row["Duration"] = item.Value;
				row["Count"] = item.Count;
				// Stored as a fraction of counted cases: 5 of 20 gives 0.25.
				row["Percent"] = (double)item.Count / totalCount;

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
        }
    }
}
