using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Calendar;

namespace valdetor.Engine.FilterAndCalculator.Filter.Duration
{
    /// <summary>
    /// This filters keeps cases that have a duration that follows the values defined in the constructor.
    /// </summary>
    public class FilterCaseDuration : IFilter
    {
        /// <summary>
        /// The event that allows the filter to communicate the progress
        /// </summary>
        public event FilterProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Inverts the existing filter
        /// </summary>
        public bool RemoveFilter { get; set; }

        /// <summary>
        /// Flag that defines if the filter is using the working calendar. Default is null, and the working calendar followed what is configured in the report context.
        /// </summary>
        public Boolean? UseWorkingCalendar { get; set; }

        /// <summary>
        /// The working calendar of the case view the filter is set up for (null when it has none); not saved with the settings.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public WorkingCalendar WorkingCalendar { get; set; }

        /// <summary>
        /// True when a working calendar is available for the duration calculation.
        /// </summary>
        public bool CanUseWorkingCalendar()
        {
            return WorkingCalendar != null;
        }

        /// <summary>
        /// The message to show when UseWorkingCalendar is set but no working calendar is available, else null.
        /// </summary>
        public string GetWorkingCalendarValidationErrorMessage()
        {
            return UseWorkingCalendar == true && !CanUseWorkingCalendar() ? "UseWorkingCalendar cannot be enabled: the case view does not have a working calendar available." : null;
        }

        /// <summary>
        /// Creates a new instance of the Filter
        /// </summary>
        /// <param name="minTimeSpan">The minimum duration required for the case to stay in the filter.</param>
        /// <param name="maxTimeSpan">The maximum duration required for the case to stay in the filter.</param>
        public FilterCaseDuration(TimeSpan minTimeSpan, TimeSpan maxTimeSpan)
        {
            this.MinTimeSpan = minTimeSpan;
            this.MaxTimeSpan = maxTimeSpan;
        }

        /// <summary>
        /// This filter is used to filter on a given time interfal
        /// </summary>
        /// <param name="timeInterval">The interval used to set the min and max time filter.</param>
        /// <param name="minTime">The min time for the filter, using the ETime interval as the intital time span.</param>
        /// <param name="maxTime">The max time for the filter, using the ETime interval  as the intial time span. If this is set to 0, any max times are accepted.</param>
        public FilterCaseDuration(ETimeInterval timeInterval, int minTime, int maxTime)
        {
            // The maximum defaults to unlimited, so a maxTime of zero or below leaves the range
            // open at the top.
            MaxTimeSpan = TimeSpan.MaxValue;
            switch (timeInterval)
            {
                case ETimeInterval.Day:
                    // Example: Day with minTime 2 and maxTime 5 keeps durations from 2 days up to,
                    // but not including, 5 days. An interval that is not listed leaves MinTimeSpan
                    // at zero.
                    MinTimeSpan = new TimeSpan(minTime, 0, 0, 0);
                    if (maxTime > 0)
                    {
                        MaxTimeSpan = new TimeSpan(maxTime, 0, 0, 0);
                    }
                    break;

                case ETimeInterval.Hour:
                    MinTimeSpan = new TimeSpan(minTime, 0, 0);
                    if (maxTime > 0)
                    {
                        MaxTimeSpan = new TimeSpan(maxTime, 0, 0);
                    }
                    break;

                case ETimeInterval.Minute:
                    // Minutes above 59 are allowed, because the TimeSpan constructor carries them
                    // into hours.
                    MinTimeSpan = new TimeSpan(0, minTime, 0);
                    if (maxTime > 0)
                    {
                        MaxTimeSpan = new TimeSpan(0, maxTime, 0);
                    }
                    break;

                case ETimeInterval.Second:
                    MinTimeSpan = new TimeSpan(0, 0, minTime);
                    if (maxTime > 0)
                    {
                        MaxTimeSpan = new TimeSpan(0, 0, maxTime);
                    }
                    break;
            }
        }

        /// <summary>
        /// Creates a new instance of the Filter
        /// </summary>
        public FilterCaseDuration()
        {
        }

        /// <summary>
        /// The minimum positive time period that might be allowed in the filter.
        /// </summary>
        public TimeSpan MinTimeSpan { get; set; }

        /// <summary>
        /// The maximum time period that is allowed in the filter.
        /// </summary>
        public TimeSpan MaxTimeSpan { get; set; }

        /// <summary>
        /// Converts the filter into an english string.
        /// </summary>
        /// <param name="caseView">The case view used to make conversions for translations.</param>
        /// <returns>The string with the english translation of the filter.</returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            return (null);
        }

        /// <summary>
        /// Determines if the filter is valid and suggests a new filter if required.
        /// </summary>
        /// <param name="caseView">The filter used to validate the filtration object details.</param>
        /// <returns>A ValidationReturn object.</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }


        /// <summary>
        /// The main code that does the filtration
        /// </summary>
        /// <param name="caseView">The source case view to be filtered</param>
        /// <returns>A filtered case view</returns>
        public SuperCaseView Filter(SuperCaseView caseView)
        {
            ArgumentNullException.ThrowIfNull(caseView, nameof(caseView));

            // An empty view is returned as the same instance, not as a copy.
            if (caseView.Rows.Count == 0)
            {
                return caseView;
            }


            var rows = new List<SuperCaseRow>();

            foreach (var aCase in caseView.Rows)
            {
                // Cases with no events never match, so in inverted mode they are kept.
                if (aCase.Events.Any())
                {
                    // The duration runs from the first event to the last, and UseWorkingCalendar
                    // decides whether the working calendar is applied. Null leaves that choice to
                    // the log's configuration.
                    var duration = WorkingCalendarCalculator.CalculateDuration(aCase.Events.First().Time, aCase.Events.Last().Time, caseView.Log, UseWorkingCalendar);

                    // The range is half-open: MinTimeSpan is included and MaxTimeSpan is excluded,
                    // so with MaxValue as the maximum every duration below it is accepted.
                    if (duration >= MinTimeSpan && duration < MaxTimeSpan)
                    {
                        rows.Add(aCase);
                    }
                }
            }

            SuperCaseView result = new SuperCaseView(caseView.CaseTable);

            if (RemoveFilter)
            {
                // Except returns each remaining row only once, in source order.
                var query = caseView.Rows.Except(rows);

                result.Rows.AddRange(query);
            }
            else
            {
                result.Rows.AddRange(rows);
            }

            return result;
        }


        /// <summary>
        /// Saves the filter settings to a json string
        /// </summary>
        /// <returns>Returns a string containing the Filter settings as a json string</returns>
        public string SaveSettingsToString()
        {
            return valdetor.Engine.Helpers.ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Loads the filter settings from a string
        /// </summary>
        /// <param name="text"></param>
        /// <returns>Returns a filter object with the filter set according to the Json string</returns>
        public void LoadSettingsFromText(string text)
        {
            var deserializedObject = Newtonsoft.Json.JsonConvert.DeserializeObject<FilterCaseDuration>(text);
            if (deserializedObject == null)
            {
                throw new valdetor.Types.ValdetorEngineException("Failed to deserialize FilterCaseDuration settings");
            }
            // Only the settings are copied, so this instance keeps its own ProgressEvent
            // subscribers.
            MinTimeSpan = deserializedObject.MinTimeSpan;
            MaxTimeSpan = deserializedObject.MaxTimeSpan;
            RemoveFilter = deserializedObject.RemoveFilter;
            UseWorkingCalendar = deserializedObject.UseWorkingCalendar;
        }

        /// <summary>
        /// returns just the maximum duration as a time span for the array of events
        /// </summary>
        public static TimeSpan GetMaxDuration(SuperCaseView caseView)
        {
            // This uses raw elapsed time without the working calendar, so it can differ from what
            // Filter compares. Indexing throws when no case has events.
            var durationView = caseView.Rows.Where(p => p.Events.Any()).OrderByDescending(p => (p.Events.Last().Time - p.Events.First().Time)).Take(1).ToArray();
            return (durationView[0].Events.Last().Time - durationView[0].Events.First().Time);
        }

        /// <summary>
        /// returns just the minimum duration as a time span for the array of events
        /// </summary>
        public static TimeSpan GetMinDuration(SuperCaseView caseView)
        {
            // This uses raw elapsed time without the working calendar. Indexing throws when no
            // case has events.
            var durationView = caseView.Rows.Where(p => p.Events.Any()).OrderBy(p => (p.Events.Last().Time - p.Events.First().Time)).Take(1).ToArray();
            return (durationView[0].Events.Last().Time - durationView[0].Events.First().Time);
        }


        /// <summary>
        /// Fires a progress event, ensuring the percent is at maximum 100, and catches any exceptions thrown
        /// </summary>
        /// <param name="percent">The percentage complete for the filter</param>
        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                if (percent > 100)
                {
                    // Only the upper bound is clamped, so negative values are passed on unchanged.
                    percent = 100;
                }
                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception ex)
            {
                // Exceptions from a handler are logged and swallowed, so a failing subscriber
                // cannot abort the caller.
                valdetor.SuperLogging.Log.Error(ex, ex.Message ?? "");
            }
        }



    }
}
