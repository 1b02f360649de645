using System;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Filter.Event
{
    /// <summary>
    /// This filter allows to only select cases that have their last activity before the end time.
    /// </summary>
    public class FilterMaxEndTime : IFilter
    {
        /// <summary>
        /// The end time for the filter
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Creates a new instance of the FilterMaxEndTime object
        /// </summary>
        /// <param name="endTime">The time before which the case is required to end.</param>
        public FilterMaxEndTime(DateTime endTime)
        {
            this.EndTime = endTime;
        }

        /// <summary>
        /// Creates a new instance of the FilterMaxEndTime object
        /// </summary>
        public FilterMaxEndTime()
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
            // The result shares the source case table, and only its row list is new, so the kept
            // rows are the same objects as in the source view.
            SuperCaseView resultView = new SuperCaseView(sourceView.CaseTable);
            // Keeps a case only when the time of the last event in its list is strictly before
            // EndTime, so a case ending exactly at EndTime is dropped. A case with no events is
            // dropped too.
            var query = sourceView.Rows.Where(c => c.EventCount > 0 && c.Events.Last().Time < EndTime);

            // ToArray runs the query once before the rows are added to the result.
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
            // Only EndTime is copied from the deserialized copy, so this instance keeps its own
            // ProgressEvent subscribers.
            var deserializedObject = Newtonsoft.Json.JsonConvert.DeserializeObject<FilterMaxEndTime>(text);
            if (deserializedObject == null)
            {
                throw new valdetor.Types.ValdetorEngineException("Failed to deserialize FilterMaxEndTime settings");
            }
            EndTime = deserializedObject.EndTime;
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
