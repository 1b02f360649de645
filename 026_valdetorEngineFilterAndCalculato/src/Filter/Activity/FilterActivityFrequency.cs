/*
 * Keeps only the events whose activity appears in a share of cases between MinimumPercent and
 * MaximumPercent, then rebuilds a case view from those events. Filter counts, for each non-null
 * activity, the cases containing it and divides by the total case count. It then gathers every
 * event of the passing activities and has the view's log generate the result. The settings
 * round-trip as JSON, but loading copies only the two bounds.
 */
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Activity
{
    /// <summary>
    /// Pairs an activity with the number of cases containing it; Percent stays zero until Filter
    /// sets it.
    /// </summary>
    public class EventColumnFrequency
    {
        public EventColumnFrequency(string activityName, int count)
        {
            ActivityName = activityName;
            Count = count;
        }

        public string ActivityName { get; set; }
        public int Count { get; set; }
        public double Percent { get; set; }
    }

    public class FilterActivityFrequency : IFilter
    {
        public double MinimumPercent { get; set; }
        public double MaximumPercent { get; set; }
        public event FilterProgressChangedEventHandler ProgressEvent;

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public SuperCaseView Filter(SuperCaseView caseView)
        {
            // An empty view is returned unchanged, which also keeps the later division from
            // dividing by zero.
            if (caseView.Rows.Count == 0)
            {
                return caseView;
            }

            var frequencyList = new List<EventColumnFrequency>();
            foreach (var activity in caseView.GetAllActivities(false))
            {
                if (activity == null)
                {
                    continue;
                }

                // Counts cases, not events: a case holding three events of the activity adds one.
                var caseCount = caseView.Rows.Where(delegate(SuperCaseRow c)
                    {
                        return c.Events.Any((SuperEventRow p) => p.Activity == activity);
                    })
                    .Count();
                frequencyList.Add(new EventColumnFrequency(activity, caseCount));
            }

            var includedColumnList = new List<string>();
            foreach (var eventColumnFrequency in frequencyList)
            {
                if (eventColumnFrequency.ActivityName != null)
                {
                    // This is a fraction, not 0–100: 25 of 200 cases gives 0.125, and both bounds
                    // are inclusive against it.
                    eventColumnFrequency.Percent = eventColumnFrequency.Count / (double)caseView.Rows.Count;
                    if (eventColumnFrequency.Percent >= MinimumPercent && eventColumnFrequency.Percent <= MaximumPercent)
                    {
                        includedColumnList.Add(eventColumnFrequency.ActivityName);
                    }
                }
            }

            var eventRows = caseView.GetAllEvents().Where(e => includedColumnList.Contains(e.Activity)).ToArray();

            var superLog = caseView.CaseTable.Log;
            // Completion is reported before the new view is built.
            ProgressEvent?.Invoke(this, 100);
            return superLog.GenerateCaseViewFromEventRows(eventRows, false);
        }

        public void LoadSettingsFromText(string text)
        {
            // A null result leaves the current bounds as they were.
            var filterActivityFrequency = JsonConvert.DeserializeObject<FilterActivityFrequency>(text);
            if (filterActivityFrequency != null)
            {
                MinimumPercent = filterActivityFrequency.MinimumPercent;
                MaximumPercent = filterActivityFrequency.MaximumPercent;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
