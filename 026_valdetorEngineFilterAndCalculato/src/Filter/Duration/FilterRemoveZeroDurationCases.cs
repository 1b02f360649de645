/*
 * Filter that keeps only the cases whose duration is greater than zero, building a new
 * SuperCaseView over the same CaseTable from the rows that pass. It carries no text settings:
 * saving yields an empty string and loading ignores its input. Progress handlers are called
 * through SafelyFireProgressEvent, which logs their errors rather than rethrowing them.
 */
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Filter.Duration
{
    public class FilterRemoveZeroDurationCases : IFilter
    {
        public event FilterProgressChangedEventHandler? ProgressEvent;

        public bool? UseWorkingCalendar { get; set; }

        public string? ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        /// <summary>
        /// Today, always returns ValidationAndSuggestionResultEnum.NotImplemented.
        /// </summary>
        /// <returns>Always ValidationAndSuggestionResultEnum.NotImplemented</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // This method is not implemented
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public SuperCaseView Filter(SuperCaseView? sourceView)
        {
            var newCaseList = new List<SuperCaseRow>();

            // A row whose duration is exactly zero or negative is dropped; UseWorkingCalendar is
            // handed to GetCaseDuration unchanged, null included.
            foreach (var row in sourceView!.Rows)
                if (row.GetCaseDuration(UseWorkingCalendar).TotalMilliseconds > 0)
                    newCaseList.Add(row);

            var newCaseView = new SuperCaseView(sourceView.CaseTable);
            newCaseView.Rows.AddRange(newCaseList);

            return newCaseView;
        }

        public string SaveSettingsToString()
        {
            return string.Empty;
        }

        public void LoadSettingsFromText(string text)
        {
        }

        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                // Only values above 100 are capped; negative values pass through unchanged.
                if (percent > 100)
                    percent = 100;
                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception error)
            {
                Log.Error(error, error.Message);
            }
        }
    }
}
