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
using System.ComponentModel;
using System.Data;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Helpers;


namespace valdetor.Engine.FilterAndCalculator.Filter.Activity
{
    /// <summary>
    /// Keeps or drops each case by comparing how many events carry ActivityValue against
    /// MoreThanCount. The keep test is a strict "greater than" and the drop test is "less than or
    /// equal", so together they split every case into exactly one side.
    /// </summary>
    public class FilterActivityMoreThan : IFilter
    {
        /// <summary>
        /// This event will be fired the calculation is running and progress occurs
        /// </summary>
        public event FilterProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Gets or sets the Activity value used by the filter.
        /// </summary>
        [Required]
        public string ActivityValue { get; set; } = null;

        /// <summary>
        /// Gets or sets the number of occurrences of the activity that the filter compares against.
        /// </summary>
        [Required]
        public int MoreThanCount { get; set; }

        /// <summary>
        /// If the filter is in include mode we return the case
        /// If the filter is in exclude mode we exclude the case.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(false)]
        [JsonConverter(typeof(KeepSelectedSettingConvertor))]
        public bool KeepSelected { get; set; }

        /// <summary>
        /// Initializes a new instance of the FilterActivityMoreThan class.
        /// </summary>
        /// <remarks>
        /// This constructor is used by the JSON serialization.
        /// </remarks>
        public FilterActivityMoreThan()
        {
        }

        /// <summary>
        /// Initializes a new instance of the FilterActivityMoreThan class.
        /// </summary>
        /// <param name="activityValue">Activity used by the filter.</param>
        /// <param name="moreThanCount">Count used by the filter.</param>
        /// <param name="keepSelected">If the filter is in Keep mode we return the case. If the filter is in exclude mode we exclude the case.</param>
        public FilterActivityMoreThan(object activityValue, int moreThanCount = 1, bool keepSelected = true)
        {
            // The dynamic cast converts at run time, so a non-string argument compiles but fails
            // when assigned. A null argument leaves ActivityValue null.
            ActivityValue = (dynamic)activityValue;
            MoreThanCount = moreThanCount;
            KeepSelected = keepSelected;
        }


        /// <summary>
        /// Export the filter as a english sentence.
        /// </summary>
        /// <param name="caseView">The cases the filter will be executed on</param>
        /// <returns>returns a string that explains the filter in plain english</returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            string operatorText;

            if (KeepSelected)
                operatorText = "select ";
            else
                operatorText = "remove ";

            // With zero or a negative count, any single occurrence passes, so the sentence reads
            // as plain presence of the activity.
            if (MoreThanCount <= 0)
                return operatorText + " cases with activity " + ActivityValue;

            // A count of 1 means at least two occurrences, worded as "more than once" instead of
            // "more than 1 times".
            if (MoreThanCount == 1)
                return operatorText + " cases in which activity " + this.ActivityValue + " happened more than once";

            return operatorText + $" cases in which activity {this.ActivityValue} happened more than {this.MoreThanCount} times";
        }

        /// <summary>
        /// Validate the settings of the activity and suggest a better value
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // Only a missing activity is rejected here. MoreThanCount is not range-checked, so
            // zero and negative values pass validation.
            if (ActivityValue == null)
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "ActivityValue cannot be empty");

            ValidationAndSuggestionReturn retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);

            // The suggestion is built on a copy made by a JSON round trip, so this filter's own
            // settings stay unchanged while a corrected value is proposed.
            FilterActivityMoreThan suggestedFilter = new FilterActivityMoreThan();
            suggestedFilter.LoadSettingsFromText(SaveSettingsToString());

            SuggestActivityValue(caseView, retVal, suggestedFilter);

            retVal.SuggestedOperatorSettings = suggestedFilter.SaveSettingsToString();

            return retVal;
        }

        private void SuggestActivityValue(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, FilterActivityMoreThan suggestedFilter)
        {
            // The caller has already ruled out null, so this check matters only when the method is
            // reached another way.
            if (ActivityValue != null)
            {
                ActivitySuggestionResult suggestedActivity = ActivitySuggestionHelper.GetBestActivity(GetValidActivityInfos(caseView), ActivityValue, "activity name");
                if (suggestedActivity.HasError)
                {
                    // The result is downgraded in place and the method stops. The caller still
                    // attaches the unchanged copy as the suggested settings.
                    retVal.ChangeResult(suggestedActivity.Result, suggestedActivity.ErrorMessage);
                    return;
                }
                if (suggestedActivity.ValueWasChanged)
                {
                    suggestedFilter.ActivityValue = suggestedActivity.ActivityInfo.ActivityName;
                    retVal.AddChangedText(suggestedActivity.SuggestionText);
                }
            }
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

            // An empty input comes back as the same instance, not a fresh view. Callers cannot
            // rely on always getting a new object.
            if (caseView.Rows.Count == 0)
                return caseView;
            SuperCaseView returnView = new SuperCaseView(caseView.CaseTable);

            if (KeepSelected)
            {
                // Events are counted afresh for every case, so the cost grows with the total
                // number of events. The string comparison is ordinal and case-sensitive.
                var filteredRows = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityValue).Count() > MoreThanCount);

                // Any() and ToArray() each run the query, so the predicate is evaluated twice over
                // the rows when something matches.
                if (filteredRows.Any())
                {
                    returnView.Rows.AddRange(filteredRows.ToArray());
                }
            }
            else
            {
                // This is the exact complement of the keep predicate, so in exclude mode cases
                // with the activity at most MoreThanCount times survive, including cases without
                // it.
                var filteredRows = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityValue).Count() <= MoreThanCount);

                if (filteredRows.Any())
                {
                    returnView.Rows.AddRange(filteredRows.ToArray());
                }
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
            // Deserializing "null" yields null, and then the current settings are kept unchanged.
            // Malformed JSON throws from Newtonsoft.
            FilterActivityMoreThan newOperator = JsonConvert.DeserializeObject<FilterActivityMoreThan>(text);
            if (newOperator != null)
            {
                ActivityValue = newOperator.ActivityValue;
                // KeepSelected skips default values on output, so a saved false is omitted and
                // loads back as the default false.
                KeepSelected = newOperator.KeepSelected;
                MoreThanCount = newOperator.MoreThanCount;
            }
        }

        /// <summary>
        /// This call the default settings code for the FilterActivityMoreThan operator.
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

            // A missing result, missing tables or an empty table array all end in the exception
            // below, never in a null return.
            if (result?.Tables?.Length > 0)
                return result.Tables[0];
            throw new FilterErrorException("Calculator did not return expected data table");
        }

        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                // Values above 100 are clamped. Negative values pass through unchanged.
                if (percent > 100)
                    percent = 100;
                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception exc)
            {
                // A handler's exception is logged and swallowed so progress reporting never aborts
                // the filter.
                Log.Error(exc, $"{exc.Message}");
            }
        }

    }
}
