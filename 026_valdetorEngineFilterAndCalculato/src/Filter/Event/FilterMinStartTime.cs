using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Filter;

namespace valdetor.Engine.FilterAndCalculator.Filter.Event
{
    /// <summary>
    /// This filter allows to only select cases that have their first activity at the start time or after the start time.
    /// </summary>
    public class FilterMinStartTime : IFilter
    {
        /// <summary>
        /// The start time the case needs to match.
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Creates a new instance of the FilterMinStartTime object
        /// </summary>
        /// <param name="startTime">The required start time of the case.</param>
        public FilterMinStartTime(DateTime startTime)
        {
            this.StartTime = startTime;
        }

        /// <summary>
        /// Creates a new instance of the FilterMinStartTime object
        /// </summary>
        public FilterMinStartTime()
        {
        }

        #region IFilter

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
        /// <param name="sourceView">The source case view to be filtered</param>
        /// <returns>A filtered case view</returns>
        public SuperCaseView Filter(SuperCaseView sourceView)
        {
            // The result shares the source case table, and the kept rows are the same objects as
            // in the source view.
            SuperCaseView resultView = new SuperCaseView(sourceView.CaseTable);
            // Keeps a case when its first event time is at or after StartTime, so equality counts
            // as a match. A case with no events is dropped.
            var query = sourceView.Rows.Where(c => c.EventCount > 0 && c.Events.First().Time >= StartTime);

            resultView.Rows.AddRange(query.ToArray());
            return resultView;
        }


        #endregion

        #region Settings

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
            // Only StartTime is copied, so this instance keeps its own ProgressEvent subscribers.
            var deserializedObject = Newtonsoft.Json.JsonConvert.DeserializeObject<FilterMinStartTime>(text);
            if (deserializedObject == null)
            {
                throw new valdetor.Types.ValdetorEngineException("Failed to deserialize FilterMinStartTime settings");
            }
            StartTime = deserializedObject.StartTime;
        }


        #endregion

        #region Events

        /// <summary>
        /// The event that allows the filter to communicate the progress
        /// </summary>
        public event FilterProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Fires a progress event, ensuring the percent is at maximum 100, and catches any exceptions thrown
        /// </summary>
        /// <param name="percent">The percentage complete for the filter</param>
        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                // Only the upper bound is clamped, so negative values are passed on unchanged.
                if (percent > 100)
                {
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
        #endregion



    }
}
