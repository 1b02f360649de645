/*
 * Removes outlying dates by computing an active date range from the event dates of the whole view
 * and delegating to a FilterDate bounded by that range. Method chooses how DateRangeHelper derives
 * the range. FilterEvents chooses whether cases only need to touch the range or must lie fully
 * inside it. Settings round-trip as JSON of this object.
 */
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Date.RemoveDateOutliers
{
    public class FilterRemoveDateOutliers : IFilter
    {
        /// <summary>
        /// If set to True the filter keeps cases with at least one event in the active date range.
        /// If set to False the filter keeps cases entirely contained within the active date range.
        /// </summary>
        public bool FilterEvents { get; set; }

        public ActiveRangeMethodEnum Method { get; set; }

        public event FilterProgressChangedEventHandler ProgressEvent;

        public SuperCaseView Filter(SuperCaseView caseView)
        {
            // Time.Date drops the time of day, so the range is computed on whole days from every
            // event of every case in the view.
            var (rangeStart, rangeEnd) = DateRangeHelper.GetActiveDateRange(
                caseView.GetAllEvents().Select(e => e.Time.Date).ToList(),
                Method);

            // The two branches differ only in FilterType: Events for cases touching the range,
            // Contained for cases inside it.
            if (FilterEvents)
            {
                var filter = new FilterDate()
                {
                    StartDateSelection = new DateSelection(rangeStart),
                    EndDateSelection = new DateSelection(rangeEnd),
                    FilterType = ETimeFilterType.Events
                };
                // Progress is reported as complete before the delegated FilterDate does the actual
                // work.
                ProgressEvent?.Invoke(this, 100);
                return filter.Filter(caseView);
            }
            else
            {
                var filter = new FilterDate()
                {
                    StartDateSelection = new DateSelection(rangeStart),
                    EndDateSelection = new DateSelection(rangeEnd),
                    FilterType = ETimeFilterType.Contained
                };
                ProgressEvent?.Invoke(this, 100);
                return filter.Filter(caseView);
            }
        }

        public void LoadSettingsFromText(string text)
        {
            // Deserializing into a temporary instance and copying only the two settings keeps this
            // object's ProgressEvent subscribers. A null result leaves the current settings
            // unchanged.
            FilterRemoveDateOutliers tempFilter = JsonConvert.DeserializeObject<FilterRemoveDateOutliers>(text);
            if (tempFilter != null)
            {
                this.FilterEvents = tempFilter.FilterEvents;
                this.Method = tempFilter.Method;
            }
        }

        public string SaveSettingsToString()
        {
            // LoadSettingsFromText reads FilterEvents and Method back from this output.
            return ValdetorJson.SerializeObject(this);
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            // The description is fixed and does not depend on caseView or the current settings.
            return "Remove date outliers";
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }
    }
}
