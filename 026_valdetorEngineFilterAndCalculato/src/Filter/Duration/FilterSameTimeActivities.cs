/*
 * Filter that finds cases holding at least two events with exactly the same raw timestamp and,
 * depending on RemoveFilter, keeps either just those cases or every other case. Matching rows are
 * copied into a new SuperCaseView over the same CaseTable; an empty input view is returned as the
 * same instance. RemoveFilter is the only setting, serialized as JSON.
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
    public class FilterSameTimeActivities : IFilter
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

            // Grouping on the whole TimeRaw value means two events both at 09:00:00 match, whereas
            // 09:00:00 and 09:00:01 fall into separate groups of one and do not.
            var caseCollections = caseView.Rows
                .Where(c =>
                    c.Events.GroupBy(p => p.TimeRaw).Where(p => p.Count() > 1).Any()
                );

            var newCaseView = new SuperCaseView(caseView.CaseTable);

            if (RemoveFilter)
            {
                // Except uses the rows' default equality and yields each distinct row once, so the
                // result is every case the query above did not pick.
                var exceptIntCol = caseView.Rows.Except(caseCollections);
                newCaseView.Rows.AddRange(exceptIntCol.ToArray());
            }
            else
                newCaseView.Rows.AddRange(caseCollections.ToArray());

            return newCaseView;
        }

        public void LoadSettingsFromText(string text)
        {
            // A null result from the JSON read throws ValdetorEngineException; otherwise only
            // RemoveFilter is taken from it.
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
