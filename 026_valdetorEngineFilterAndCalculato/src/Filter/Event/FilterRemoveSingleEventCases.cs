using System;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Filter;

namespace valdetor.Engine.FilterAndCalculator.Filter.Event
{
    /// <summary>
    /// Filter that removes cases that have only a single event.
    /// </summary>
    public class FilterRemoveSingleEventCases : IFilter
    {
        /// <summary>
        /// Creates a new instance of the filter
        /// </summary>
        public FilterRemoveSingleEventCases()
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
            // Keeps cases with two or more events, so cases with zero events are removed as well.
            var query = sourceView.Rows.Where(c => c.EventCount > 1);

            // The result shares the source case table, and the kept rows are the same objects as
            // in the source view.
            var result = new SuperCaseView(sourceView.CaseTable);
            result.Rows.AddRange(query.ToArray());
            return result;
        }




        #endregion

        #region Settings

        /// <summary>
        /// Saves the filter settings to a json string
        /// </summary>
        /// <returns>Returns a string containing the Filter settings as a json string</returns>
        public string SaveSettingsToString()
        {
            // This filter has no settings, so the saved text is empty and loading ignores its
            // input.
            return ("");
        }

        /// <summary>
        /// Loads the filter settings from a string
        /// </summary>
        /// <param name="text"></param>
        /// <returns>Returns a filter object with the filter set according to the Json string</returns>
        public void LoadSettingsFromText(string text)
        {
            return;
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
        #endregion
    }
}
