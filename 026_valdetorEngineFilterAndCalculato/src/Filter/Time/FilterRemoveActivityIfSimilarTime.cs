/*
 * Within each case, drops every event of ActivityToRemove that happens at the same moment as a
 * comparison event in that case, or at most DurationThreshold after one. Comparison events are
 * those of ActivityToCompareTo or, when that name is null or empty, every event of another
 * activity. Filter gathers the kept events across all cases and reports rounded progress per case.
 * It has the log build a new view only if something was removed; otherwise it returns the input
 * view. The settings are the two names and the threshold, set directly or through
 * LoadSettingsFromText.
 */
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;
using Log = valdetor.SuperLogging.Log;

namespace valdetor.Engine.FilterAndCalculator.Filter.Time
{
    public class FilterRemoveActivityIfSimilarTime : IFilter
    {
        public event FilterProgressChangedEventHandler ProgressEvent;
        public string ActivityToRemove { get; set; } = string.Empty;
        public string ActivityToCompareTo { get; set; } = string.Empty;

        /// <summary>
        /// Zero by default, which removes an event only when a comparison event has exactly the
        /// same TimeRaw.
        /// </summary>
        public TimeSpan DurationThreshold { get; set; } = TimeSpan.Zero;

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
            if (caseView == null)
            {
                throw new ArgumentNullException(nameof(caseView));
            }

            // Returning early on an empty view keeps the progress divisor below from being zero.
            if (caseView.Rows.Count == 0)
            {
                return caseView;
            }

            var eventRowsToKeep = new List<SuperEventRow>();
            int processedCases = 0;
            int lastProgress = 0;
            int totalAffectedEvents = 0;

            // Looping through each case in the caseView
            foreach (var caseRow in caseView.Rows)
            {
                // Built into an array once per case, so the comparison set is not recomputed for
                // each event below.
                SuperEventRow[] eventsToCompare;
                if (string.IsNullOrEmpty(ActivityToCompareTo))
                {
                    eventsToCompare = caseRow.Events.Where(p => p.Activity != this.ActivityToRemove).ToArray();
                }
                else
                {
                    eventsToCompare = caseRow.Events.Where(p => p.Activity == this.ActivityToCompareTo).ToArray();
                }

                // Variable to determine if the event row should be kept
                foreach (var eventRow in caseRow.Events)
                {
                    var keepEvent = true;

                    // Checking if event to remove and it should be dropped according to time comparison.
                    if (eventsToCompare.Any() && eventRow.Activity == this.ActivityToRemove)
                    {
                        // timeDiff is this event's time minus the other's, so only comparison
                        // events at or before it count. With a 5-minute threshold, A at 10:00
                        // removes B at 10:03 (3 min) but not B at 09:58 (-2 min) or at 10:06 (6
                        // min). A negative threshold matches nothing, and if both names are equal,
                        // each event matches itself at zero and is removed.
                        if (eventsToCompare.Select(
                            otherEvent => new { otherEvent, timeDiff = eventRow.TimeRaw - otherEvent.TimeRaw })
                            .Where(a => a.timeDiff >= TimeSpan.Zero && a.timeDiff <= DurationThreshold)
                            .Select(a => a.otherEvent)
                            .Any())
                        {
                            keepEvent = false;
                            totalAffectedEvents++;
                        }
                    }

                    // If the event doesn't match the filter, we keep it.
                    if (keepEvent)
                    {
                        eventRowsToKeep.Add(eventRow);
                    }
                }

                processedCases++;
                // Rounded to the nearest percent, e.g. 1 of 8 cases gives 12.5 + 0.5 = 13.
                var progressPercentage = (int)(0.5 + 100.0 * processedCases / caseView.Rows.Count);

                // Fires only when the rounded value changes; since lastProgress starts at 0, no 0%
                // event is sent.
                if (lastProgress != progressPercentage)
                {
                    SafelyFireProgressEvent(progressPercentage);
                    lastProgress = progressPercentage;
                }
            }

            // A final 100 is sent even when the loop has already reported it.
            SafelyFireProgressEvent(100);

            // When nothing was removed, the original view instance is returned without a rebuild.
            if (totalAffectedEvents > 0)
            {
                // Generating and returning a new SuperCaseView from the filtered events.
                return caseView.Log.GenerateCaseViewFromEventRows(eventRowsToKeep, false);
            }

            return caseView;
        }


        public static string[] GetValidActivities(SuperCaseView caseView)
        {
            // Lists each distinct activity name found across all events of the view.
            return caseView.GetAllEvents().Select(e => e.Activity).Distinct().ToArray();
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

        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<FilterRemoveActivityIfSimilarTime>(text);
            // A JSON null throws rather than leaving the current settings in place.
            if (settings == null)
            {
                throw new ValdetorEngineException("Failed to deserialize FilterRemoveActivityIfSimilarTime settings");
            }

            this.ActivityToRemove = settings.ActivityToRemove;
            this.ActivityToCompareTo = settings.ActivityToCompareTo;
            // The threshold is copied as deserialized, with no range check, so a negative value
            // makes Filter remove nothing.
            this.DurationThreshold = settings.DurationThreshold;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
