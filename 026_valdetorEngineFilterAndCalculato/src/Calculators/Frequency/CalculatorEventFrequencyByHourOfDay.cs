/*
 * Counts events by hour of day across all events of a case view. There is one row for each hour
 * that has at least one event, ordered from 0 to 23, with the count and its share of all events.
 * Hours without events get no row. The class keeps no settings and reports completion once through
 * ProgressEvent.
 */
using System;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.SuperLogging;
using model = valdetor.Engine.Model;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Frequency
{
    /// <summary>
    /// Calculates the frequency distribution of events by hour of day. Returns one row per
    /// distinct hour with the event count and the percentage of total events.
    /// </summary>
    public class CalculatorEventFrequencyByHourOfDay : CalculatorBase, ICalculator<CalculatorOutputBase>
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
			// DateTime.Hour ranges from 0 to 23, so an event at 14:59 counts toward hour 14. The
			// query is deferred and is evaluated again by Sum and by the loop.
			var frequency = from event_ in caseView.GetAllEvents()
							group event_ by event_.Time.Hour
							into grp
							select new { Hour = grp.Key, Count = grp.Count() };

			var processMap = caseView.CaseTable.Log;

			var workDataTable = new DataTable();
			workDataTable.Columns.Add("Hour", typeof(int));
			workDataTable.Columns.Add("Count", typeof(long));
            workDataTable.Columns.Add("Percent", typeof(double));

			// With no events the sum is 0 and the loop adds no rows, leaving a header-only table.
			var totalCount = frequency.Sum(p => p.Count);

			foreach (var item in frequency.OrderBy(p => p.Hour))
			{
				var row = workDataTable.NewRow();
				row["Hour"] = item.Hour;
				row["Count"] = item.Count;
				// Stored as a fraction of all events: 3 of 60 gives 0.05.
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
