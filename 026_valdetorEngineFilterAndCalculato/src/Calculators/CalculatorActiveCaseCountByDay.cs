using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Calculators.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json.Serialization;
using System;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
    /// <summary>
    /// Reports, for each calendar day that has at least one event, how many cases are open on that
    /// day.
    /// </summary>
    public class CalculatorActiveCaseCountByDay : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        public event CalculateProgressChangedEventHandler? ProgressEvent;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var resultBlock = new CalculatorResult(BlockResultTypeEnum.Success);

            return resultBlock;
        }

        public string? ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }


        /// <summary>
        /// Does the actual calculation on the CaseView
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            // Days come from event times, so a day with no events gets no row even when cases span
            // it.
            var groupings = caseView.GetAllEvents()
                .GroupBy(
                    e => e.Time.Date,
                    e => e,
                    (date, enumerables) => new { Date = date, Count = enumerables.Count() })
                .OrderBy(grp => grp.Date);

            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("Date", typeof(DateTime));
            dataTable.Columns.Add("Count", typeof(long));
            foreach (var grp in groupings)
            {
                var actualDate = grp.Date;
                // A case counts as active from the date of its first event to the date of its
                // last, inclusive; this assumes events are in time order, and cases without
                // events are skipped.
                var casesWithEvent = caseView.Rows.Where(c => c.Events.Any() && c.Events.First().Time.Date <= actualDate && c.Events.Last().Time.Date >= actualDate);
                DataRow row = dataTable.NewRow();
                row["Date"] = grp.Date;
                // Each day rescans all cases, so cost grows with days times cases.
                row["Count"] = casesWithEvent.Count();
                dataTable.Rows.Add(row);
            }

            // A failing progress handler is logged and swallowed so it cannot discard a finished
            // result.
            try
            {
                //if this is long running task then send time to estimate completion to the block progress then
                if (ProgressEvent != null)
                {
                    ProgressEvent(100);
                }
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, ex.Message ?? "");
            }

            return new CalculatorOutputBase(this.GetType().Name ?? "", null, dataTable);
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
