/*
 * Counts events per calendar day across all events of a case view, listing days in ascending order
 * with their event count and share of all events. CreateTable defines the three-column schema used
 * both for real results and for the empty results that EmptyTableReturn returns. Those empty
 * results are returned when there are no cases or no events. No settings are kept.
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
    /// Calculates the frequency distribution of events by calendar day. Returns one row per
    /// distinct date with the event count and the percentage of total events. Empty case
    /// views return a header-only DataTable.
    /// </summary>
    public class CalculatorEventFrequencyByDay : CalculatorBase, ICalculator<CalculatorOutputBase>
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
			// Created before the emptiness checks. The early returns below build a fresh table of
			// their own instead of using this one.
			var workDataTable = CreateTable();

			// An empty case view returns the header-only table at once. ProgressEvent is not
			// raised on this or the other early returns.
			if (caseView.Rows.Count == 0)
			{
				return EmptyTableReturn();
			}

			// Time.Date drops the time of day, so events at 09:00 and 17:30 on one date share a
			// group. ToArray evaluates the query once, so the checks and the loop below reuse the
			// same result.
			var frequency = (from event_ in caseView.GetAllEvents()
							group event_ by event_.Time.Date
							into grp
							select new { Date = grp.Key, Count = grp.Count() }).ToArray();

			if (frequency.Length == 0)
			{
				return EmptyTableReturn();
			}

			var processMap = caseView.CaseTable.Log;

			var totalCount = frequency.Sum(p => p.Count);

			if (totalCount == 0)
			{
				return EmptyTableReturn();
			}

			foreach (var item in frequency.OrderBy(p => p.Date))
			{
				var newRow = workDataTable.NewRow();
				newRow["Date"] = item.Date;
				newRow["Count"] = item.Count;
				// Stored as a fraction of all events: 6 of 24 gives 0.25.
				newRow["Percent"] = (double)item.Count / totalCount;

				workDataTable.Rows.Add(newRow);
			}

            try { ProgressEvent?.Invoke(100); } catch (Exception error) { Log.Error(error, error.Message ?? ""); }

            return new CalculatorOutputBase(this.GetType().Name ?? "", null, workDataTable);
		}

		/// <summary>
		/// The schema is defined in one place so normal and empty results always carry the same
		/// Date, Count and Percent columns.
		/// </summary>
		private static DataTable CreateTable()
		{
			return new DataTable
			{
				Columns =
				{
					{ "Date", typeof(DateTime) },
					{ "Count", typeof(long) },
					{ "Percent", typeof(double) }
				}
			};
		}

		private CalculatorOutputBase EmptyTableReturn()
		{
			return new CalculatorOutputBase(this.GetType().Name ?? "", null, CreateTable());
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
