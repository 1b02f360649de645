using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.ProcessMap.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.SuperLogging;
using System.ComponentModel.DataAnnotations;
using System.Data;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Model.English;


namespace valdetor.Engine.FilterAndCalculator.Filter.Activity
{
    /// <summary>
    /// Keeps only the cases in which ActivityValue occurs exactly once. Cases with zero or repeated
    /// occurrences are dropped, and there is no exclude mode.
    /// </summary>
    public class FilterActivityOnce : IFilter
    {
        /// <summary>
        /// Gets or sets the filter activity value
        /// </summary>
        [Required]
        public string ActivityValue { get; set; } = null;

        /// <summary>
        /// This event will be fired the calculation is running and progress occurs
        /// </summary>
        public event FilterProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Initializes a new instance of the FilterActivityOnce class.
        /// </summary>
        /// <remarks>
        /// This constructor is used by the JSON serialization.
        /// </remarks>
        public FilterActivityOnce()
        {
        }

        /// <summary>
        /// Initializes a new instance of the FilterActivityOnce class.
        /// </summary>
        /// <param name="activityValue">Activity used by the filter</param>
        public FilterActivityOnce(object activityValue)
        {
            // A run-time conversion through dynamic, so a non-string argument fails only when this
            // runs.
            ActivityValue = (dynamic)activityValue;
        }


        /// <summary>
        /// Export the filter as a english sentence.
        /// </summary>
        /// <param name="caseView">The cases the filter will be executed on</param>
        /// <returns>returns a string that explains the filter in plain english</returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            // With no activity set there is nothing to describe, so null is returned instead of a
            // sentence. Callers must handle that.
            if (ActivityValue == null)
                return null;

            string operatorText = "select";
            // The display name comes from the case view, unlike the other filters, which print the
            // raw ActivityValue.
            string activityText = ModelToEnglishHelper.ShowActivityName(caseView, ActivityValue);

            return operatorText + " cases where " + activityText + " is performed once";
        }

        /// <summary>
        /// Validate the settings of the activity and suggest a better value
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            ValidationAndSuggestionReturn retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);

            FilterActivityOnce suggestedFilter = new FilterActivityOnce();
            // Settings are copied through a serialize and deserialize round trip so the suggestion
            // can differ from this instance without changing it.
            suggestedFilter.LoadSettingsFromText(SaveSettingsToString());

            ActivitySuggestionResult suggestedActivity = ActivitySuggestionHelper.GetBestActivity(GetValidActivityInfos(caseView), ActivityValue, "activity name");
            if (suggestedActivity.HasError)
                return new ValidationAndSuggestionReturn(suggestedActivity.Result, suggestedActivity.ErrorMessage);

            if (suggestedActivity.ValueWasChanged)
            {
                suggestedFilter.ActivityValue = suggestedActivity.ActivityInfo.ActivityName;
                retVal.AddChangedText(suggestedActivity.SuggestionText);
            }

            retVal.SuggestedOperatorSettings = suggestedFilter.SaveSettingsToString();

            return retVal;
        }

        /// <summary>
        /// The workhorse of the filter. Takes cases that match en emits new cases.
        /// </summary>
        /// <param name="caseView">SuperCaseView to be filtered</param>
        /// <returns>New cases matching the filter. This is a copy of the data in caseView</returns>
        public SuperCaseView Filter(SuperCaseView caseView)
        {
            if (caseView == null)
                throw new ArgumentNullException(nameof(caseView));

            // An empty view is returned as is, not copied into a new view.
            if (caseView.Rows.Count == 0)
                return caseView;
            SuperCaseView returnView = new SuperCaseView(caseView.CaseTable);

            // Count() walks every event even after a second match is found, so long cases are
            // scanned fully. Matching is ordinal.
            var filteredRows = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityValue).Count() == 1);

            // The query is lazy, so Any() and ToArray() each evaluate it.
            if (filteredRows.Any())
            {
                returnView.Rows.AddRange(filteredRows.ToArray());
            }
            return returnView;
        }


        /// <summary>
        /// This function saves the filter configuration into a text string.
        /// </summary>
        /// <returns>Returns a string containing all the parameters for the operator.</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
        /// <summary>
        /// Loads the operator settings from a string. This is the reverse function for SaveSettingsToString.
        /// </summary>
        /// <param name="text">Settings text generated by the SaveSetting string function.</param>
        public void LoadSettingsFromText(string text)
        {
            FilterActivityOnce newFilter = JsonConvert.DeserializeObject<FilterActivityOnce>(text);
            if (newFilter != null)
            {
                ActivityValue = newFilter.ActivityValue;
            }
        }

        /// <summary>
        /// This call the default settings code for the FilterActivityOnce operator.
        /// </summary>
        /// <param name="caseView">SuperCaseView to be filtered to compute the settings</param>
        /// <returns>Returns the list of activity infos that can be used as activity properties.</returns>
        public static SuperActivityInfo[] GetValidActivityInfos(SuperCaseView caseView)
        {
            return caseView.GetAllActivityInfos();
        }

        /// <summary>
        /// Calculate the list of the valid and most common activity values.
        /// </summary>
        /// <param name="caseView">SuperCaseView to be filtered</param>
        /// <returns>Returns the list of unique valid activity values up to a max of 50 unique values.</returns>
        public static DataTable GetValidActivityValues(SuperCaseView caseView)
        {
            CalculatorActivityFrequency calculator = new CalculatorActivityFrequency();
            CalculatorOutputBase result = calculator.Calculate(caseView);

            // Both a missing result and an empty table array give null here, and callers must
            // check for it.
            if (result?.Tables?.Length > 0)
                return result.Tables[0];
            return null;
        }

        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                // Only the upper bound is enforced.
                if (percent > 100)
                    percent = 100;
                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception exc)
            {
                // Handler exceptions are logged and swallowed so progress reporting cannot stop
                // filtering.
                Log.Error(exc, $"{exc.Message}");
            }
        }
    }
}
