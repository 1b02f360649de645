/*
 * Filter that finds cases holding at least two events on the same calendar date and, depending on
 * RemoveFilter, either keeps just those cases or keeps every other case. Results go into a new
 * SuperCaseView over the same CaseTable, while an empty input view is handed back as the same
 * instance. RemoveFilter is the only setting, saved as JSON and read back by LoadSettingsFromText.
 */
using valdetor.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Filter.Duration
{
    public class FilterSameDayActivities : IFilter
    {
        public event FilterProgressChangedEventHandler? ProgressEvent;

        public bool RemoveFilter { get; set; } = false;

        public string? ToEnglish(SuperCaseView? caseView)
        {
            return null;
        }

        /// <summary>
        /// Today, always returns ValidationAndSuggestionResultEnum.NotImplemented.
        /// </summary>
        /// <returns>Always ValidationAndSuggestionResultEnum.NotImplemented.</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // This method is not implemented
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public SuperCaseView Filter(SuperCaseView caseView)
        {
            ArgumentNullException.ThrowIfNull(caseView, nameof(caseView));
            if (caseView.Rows.Count == 0)
                return caseView;

            // Grouping by TimeRaw.Date drops the time of day, so events at 09:00 and 17:00 on one
            // day form a group of two and the case matches. The query is lazy and is evaluated
            // when its rows are copied below.
            var caseCollections = caseView.Rows
                .Where(c =>
                    c.Events.GroupBy(p => p.TimeRaw.Date).Where(p => p.Count() > 1).Any()
                );

            var newCaseView = new SuperCaseView(caseView.CaseTable);

            if (RemoveFilter)
            {
                // Except compares rows with their default equality and yields each distinct row
                // only once, giving every case the query above did not pick.
                var exceptIntCol = caseView.Rows.Except(caseCollections);
                newCaseView.Rows.AddRange(exceptIntCol.ToArray());
            }
            else
                newCaseView.Rows.AddRange(caseCollections.ToArray());

            return newCaseView;
        }

        public void LoadSettingsFromText(string text)
        {
            // The text is read as a FilterSameTimeActivities, which has the same RemoveFilter
            // property, and only that property is copied.
            var settings = JsonConvert.DeserializeObject<FilterSameTimeActivities>(text);
            if (settings == null)
                throw new ValdetorEngineException("Failed to deserialize FilterSameTimeActivities settings");

            RemoveFilter = settings.RemoveFilter;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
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
