/*
 * Within each case, drops every event of ActivityToRemove that falls on the same calendar date as
 * some event of ActivityToCompareTo in that case, and keeps all other events. Filter walks the
 * cases in order, collects the kept events and reports rounded progress per case. It asks the log
 * to build a new view only when at least one event was removed; otherwise it returns the input
 * view as is. The two activity names are the only settings and can be set directly or through
 * LoadSettingsFromText.
 */
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;
using Log = valdetor.SuperLogging.Log;

namespace valdetor.Engine.FilterAndCalculator.Filter.Time
{
    public class FilterRemoveActivityIfSameDay : IFilter
    {
        public event FilterProgressChangedEventHandler? ProgressEvent;
        public string ActivityToRemove { get; set; }

        public string ActivityToCompareTo { get; set; }

        public string? ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public SuperCaseView Filter(SuperCaseView caseView)
        {
            if (caseView == null)
            {
                throw new ArgumentNullException(nameof(caseView));
            }

            // Returning early on an empty view keeps the progress divisor below from being zero
            // and fires no progress event.
            if (caseView.Rows.Count == 0)
            {
                return caseView;
            }

            List<SuperEventRow> eventRowsToKeep = new List<SuperEventRow>();
            int processedCases = 0;
            int lastProgress = 0;
            int totalAffectedEvents = 0;

            // Looping through each case in the caseView
            foreach (SuperCaseRow caseRow in caseView.Rows)
            {
                // Filtering events that match the ActivityToCompareTo
                var eventsToCompare = caseRow.Events.Where(p => p.Activity == ActivityToCompareTo);

                // Variable to determine if the event row should be kept
                foreach (SuperEventRow eventRow in caseRow.Events)
                {
                    // The eventsToCompare query is deferred, so it runs again over the case's
                    // events for each event checked. Dates come from TimeRaw.Date: an A at 09:00
                    // and a B at 17:00 on one day remove B, while a B at 00:30 the next day stays.
                    // If both names are equal, every such event matches itself and is removed.
                    bool keepEvent = true;

                    // If eventsToCompare is empty, don't filter out any events
                    if (eventsToCompare.Any() && eventRow.Activity == this.ActivityToRemove && eventsToCompare.Where(otherEvent => eventRow.TimeRaw.Date == otherEvent.TimeRaw.Date).Any())
                    {
                        // If activity is found on the same day, we don't keep the event.
                        keepEvent = false;
                        totalAffectedEvents++;
                    }

                    // If the event doesn't match the filter, we keep it.
                    if (keepEvent)
                    {
                        eventRowsToKeep.Add(eventRow);
                    }
                }

                processedCases++;
                // Rounded to the nearest percent: with 3 cases, 33.3 + 0.5 gives 33, then 67, then
                // 100.
                var progressPercentage = (int)(0.5 + 100.0 * processedCases / caseView.Rows.Count);

                // An event fires only when the rounded value changes, and because lastProgress
                // starts at 0, no 0% event is sent.
                if (lastProgress != progressPercentage)
                {
                    SafelyFireProgressEvent(progressPercentage);
                    lastProgress = progressPercentage;
                }
            }

            // A final 100 is sent even when the loop has already sent it.
            SafelyFireProgressEvent(100);

            // Rebuilding only after a removal returns the original view instance when nothing
            // matched.
            if (totalAffectedEvents > 0)
            {
                // Generating and returning a new SuperCaseView from the filtered events.
                return caseView.Log.GenerateCaseViewFromEventRows(eventRowsToKeep, false);
            }

            return caseView;
        }

        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                if (percent > 100)
                {
                    percent = 100;
                }
                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }
        }

        public static string[] GetValidActivities(SuperCaseView caseView)
        {
            // Lists each distinct activity name found across all events of the view.
            return caseView.GetAllEvents().Select(e => e.Activity).Distinct().ToArray();
        }

        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<FilterRemoveActivityIfSameDay>(text);
            // A JSON null throws rather than leaving the current settings in place.
            if (settings == null)
            {
                throw new ValdetorEngineException("Failed to deserialize FilterRemoveActivityIfSameDay settings");
            }

            this.ActivityToRemove = settings.ActivityToRemove;
            this.ActivityToCompareTo = settings.ActivityToCompareTo;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
