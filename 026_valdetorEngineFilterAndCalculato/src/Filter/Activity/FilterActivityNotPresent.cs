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
    /// Keeps only the cases in which no event has ActivityValue as its activity. There is no
    /// exclude mode, so the selection cannot be inverted.
    /// </summary>
    public class FilterActivityNotPresent : IFilter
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
        /// Initializes a new instance of the FilterActivityNotPresent class.
        /// </summary>
        /// <remarks>
        /// This constructor is used by the JSON serialization.
        /// </remarks>
        public FilterActivityNotPresent()
        {
        }

        /// <summary>
        /// Initializes a new instance of the FilterActivityNotPresent class.
        /// </summary>
        /// <param name="activityValue">Activity used by the filter</param>
        public FilterActivityNotPresent(object activityValue)
        {
            // The dynamic cast converts at run time, so passing something that is not a string
            // fails when assigned.
            ActivityValue = (dynamic)activityValue;
        }


        /// <summary>
        /// Export the filter as a english sentence.
        /// </summary>
        /// <param name="caseView">The cases the filter will be executed on</param>
        /// <returns>returns a string that explains the filter in plain english</returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            // The sentence always says "select", because this filter has no keep or remove
            // setting.
            return "select cases where activity " + this.ActivityValue + " was not performed" ;
        }

        /// <summary>
        /// Validate the settings of the activity and suggest a better value
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // Unlike the more-than filter, there is no null check first. A null ActivityValue goes
            // straight to the helper, which decides the outcome.
            ValidationAndSuggestionReturn retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);

            FilterActivityNotPresent suggestedFilter = new FilterActivityNotPresent();
            // Round-tripping through JSON gives an independent copy, so the suggestion never
            // changes this instance.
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
            // There is no null guard, so a null caseView throws NullReferenceException here
            // instead of ArgumentNullException. An empty view is returned as the same instance.
            if (caseView.Rows.Count == 0)
                return caseView;
            SuperCaseView returnView = new SuperCaseView(caseView.CaseTable);

            // If ActivityValue is null, only events whose activity is null count as present.
            var filteredRows = caseView.Rows.Where(c => !c.Events.Where(p => p.Activity == ActivityValue).Any());

            // Any() followed by ToArray() enumerates the lazy query twice.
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
            FilterActivityNotPresent newFilter = JsonConvert.DeserializeObject<FilterActivityNotPresent>(text);
            // A JSON "null" leaves ActivityValue unchanged.
            if (newFilter != null)
            {
                ActivityValue = newFilter.ActivityValue;
            }
        }

        /// <summary>
        /// This call the default settings code for the FilterActivityNotPresent operator.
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
            // An empty Tables array throws IndexOutOfRangeException, while a null result or null
            // Tables returns null.
            return result?.Tables?[0];
        }


        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                // Clamps only above 100. Lower values are forwarded as given.
                if (percent > 100)
                    percent = 100;
                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception exc)
            {
                // A failing handler is logged and ignored so the caller keeps running.
                Log.Error(exc, $"{exc.Message}");
            }
        }

    }
}
