/*
 * Filter that measures, per case, the time from a chosen first or last occurrence of one activity
 * to a chosen first or last occurrence of another, and keeps the cases whose time meets a
 * comparison, or with RemoveFilter set keeps all other cases. Settings are plain properties that
 * round-trip through SaveSettingsToString and LoadSettingsFromText. ValidateAndSuggest uses that
 * round trip to build a corrected copy whose activity names are checked against the view's
 * activities. ToEnglish renders the same settings as a sentence, and the static helpers report
 * duration extremes and activity values of a view.
 */
using System.Data;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using valdetor.Types;
using valdetor.Types.Helpers;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Filter.Duration
{
    public class FilterTimeBetweenActivities : IFilter
    {
        public event FilterProgressChangedEventHandler? ProgressEvent;
        /// <summary>
        /// Equal, GreaterThan, GreaterThanOrEqual, LessThan and LessThanOrEqual compare against
        /// CompareValue; Between uses MinTimeSpan and MaxTimeSpan instead.
        /// </summary>
        public CompareMethodEnum CompareMethod { get; set; }
        public TimeSpan? CompareValue { get; set; }
        public TimeSpan? MinTimeSpan { get; set; }
        public TimeSpan? MaxTimeSpan { get; set; }
        public bool RemoveFilter { get; set; } = false;
        /// <summary>
        /// Passed unchanged to WorkingCalendarCalculator.CalculateDuration along with the view's
        /// Log.
        /// </summary>
        public bool? UseWorkingCalendar { get; set; }

        // Activity Name for the start of the time(Activity Name 1)
        public string ActivityName1 { get; set; } = string.Empty;
        /// <summary>
        /// First picks the first matching event of ActivityName1; any other value picks the last.
        /// </summary>
        public FirstOrLastEnum ActivityNameFirstLast1 { get; set; } = FirstOrLastEnum.First;

        // Activity Name for the end of the time(Activity Name 2)
        public string ActivityName2 { get; set; } = string.Empty;
        public FirstOrLastEnum ActivityNameFirstLast2 { get; set; } = FirstOrLastEnum.Last;

        public string? ToEnglish(SuperCaseView? caseView)
        {
            // The sentence opens with remove or select depending on RemoveFilter.
            var notText = string.Empty;

            if (RemoveFilter)
                notText = "remove";
            else
                notText = "select";

            var firstLast = ActivityNameFirstLast1.GetDisplayName().ToLower();
            var actName1 = ModelToEnglishHelper.ShowActivityName(caseView, ActivityName1);
            var firstLast2 = ActivityNameFirstLast2.GetDisplayName().ToLower();
            var actName2 = ModelToEnglishHelper.ShowActivityName(caseView, ActivityName2);

            var operatorText = CompareMethod.GetDisplayName().ToLower();

            // A null bound leaves its part of the text null, so it vanishes from the interpolated
            // sentence.
            var count1 = MinTimeSpan == null ? null : ModelToEnglishHelper.ShowValue(MinTimeSpan);

            var count2 = MaxTimeSpan == null ? null : ModelToEnglishHelper.ShowValue(MaxTimeSpan);

            // For single-value methods such as GreaterThan the CompareValue is shown in place of
            // the Min/Max values.
            if (CompareMethod != CompareMethodEnum.Between && CompareValue != null)
            {
                count1 = ModelToEnglishHelper.ShowValue(CompareValue);
                count2 = null;
            }
            // Between with both bounds gives the minimum, the word and, then the maximum; with one
            // side null the connecting and is left out and only the present value shows.
            var andString = count1 + (count1 != null && count2 != null ? " and " : null) + count2;

            return $"{notText} cases in which time between the {firstLast} {actName1} and the {firstLast2} {actName2} {operatorText} {andString}";
        }

        /// <summary>
        /// Validates this activities filter to ensure it is setup properly.  Will attempt to auto fix any 
        /// issues it can.  The suggested settings are returned in the ValidationAndSuggestionReturn object.
        /// if this function suggest changes to the settings, the status is set to Success and a list of changes 
        /// is set in the text property of this object.  You should check for this condition and update your settings
        /// if this method is used interactively.
        /// </summary>
        /// <param name="caseView">The SuperCaseView that we will be filtering</param>
        /// <returns>An enum value of ValidationAndSuggestionResult for the result</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // Missing names are reported before any lookup, so no suggestion is made for either
            // name.
            if (string.IsNullOrEmpty(ActivityName1) || string.IsNullOrEmpty(ActivityName2))
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "ActivityName cannot be empty");

            var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
            // The copy starts from a save and load of the current settings, so suggestions change
            // only the copy and this filter stays as it is.
            var suggestedFilter = new FilterTimeBetweenActivities();
            suggestedFilter.LoadSettingsFromText(SaveSettingsToString());

            void SuggestActivityName1()
            {
                // The helper is given the view's activities and the stored name; an error replaces
                // the overall result, while a changed value updates the copy and adds a line of
                // change text.
                var activityNameSugestion = ActivitySuggestionHelper.GetBestActivity(GetValidActivityInfos(caseView), ActivityName1, "activity name 1");
                if (activityNameSugestion.HasError)
                {
                    retVal.ChangeResult(activityNameSugestion.Result, activityNameSugestion.ErrorMessage);
                    return;
                }
                if (activityNameSugestion.ValueWasChanged)
                {
                    suggestedFilter.ActivityName1 = activityNameSugestion.ActivityInfo!.ActivityName;
                    retVal.AddChangedText(activityNameSugestion.SuggestionText!);

                }
            }

            void SuggestActivityName2()
            {
                var activityNameSugestion = ActivitySuggestionHelper.GetBestActivity(GetValidActivityInfos(caseView), ActivityName2, "activity name 2");
                if (activityNameSugestion.HasError)
                {
                    retVal.ChangeResult(activityNameSugestion.Result, activityNameSugestion.ErrorMessage);
                    return;
                }
                if (activityNameSugestion.ValueWasChanged)
                {
                    suggestedFilter.ActivityName2 = activityNameSugestion.ActivityInfo!.ActivityName;
                    retVal.AddChangedText(activityNameSugestion.SuggestionText!);

                }
            }
            // Both names are checked in turn; an error from the first does not stop the second,
            // which may report its own result.
            SuggestActivityName1();
            SuggestActivityName2();
            // The suggested settings are the copy's JSON, holding the current values plus any
            // renamed activities.
            retVal.SuggestedOperatorSettings = suggestedFilter.SaveSettingsToString();
            return retVal;
        }


        /// <summary>
        /// Every activity of the view counts as valid; no filtering is done here.
        /// </summary>
        public static SuperActivityInfo[] GetValidActivityInfos(SuperCaseView caseView)
        {
            var activityValues = caseView.GetAllActivityInfos();

            return activityValues;
        }

        public SuperCaseView Filter(SuperCaseView caseView)
        {
            ArgumentNullException.ThrowIfNull(caseView, nameof(caseView));
            // An empty view is returned as the same instance rather than a new one.
            if (caseView.Rows.Count == 0)
                return caseView;

            var activityEventSelection1 = EventSelectionType.First;
            if (this.ActivityNameFirstLast1 == FirstOrLastEnum.First)
                activityEventSelection1 = EventSelectionType.First;
            else
                activityEventSelection1 = EventSelectionType.Last;

            var activityEventSelection2 = EventSelectionType.First;
            if (this.ActivityNameFirstLast2 == FirstOrLastEnum.First)
                activityEventSelection2 = EventSelectionType.First;
            else
                activityEventSelection2 = EventSelectionType.Last;

            // Required values are checked once before the loop, so a missing CompareValue or bound
            // throws FilterErrorException even when no case would reach the comparison. A method
            // not listed here passes the check and later matches no case.
            switch (CompareMethod)
            {
                case CompareMethodEnum.Equal:
                case CompareMethodEnum.GreaterThan:
                case CompareMethodEnum.GreaterThanOrEqual:
                case CompareMethodEnum.LessThan:
                case CompareMethodEnum.LessThanOrEqual:
                    if (this.CompareValue == null)
                        throw new FilterErrorException("CompareValue must have a value");
                    break;
                case CompareMethodEnum.Between:
                    if (this.MinTimeSpan == null || this.MaxTimeSpan == null)
                        throw new FilterErrorException("MinTimeSpan and MaxTimeSpan must have a value");
                    break;
            }


            var matchingCases = new List<SuperCaseRow>();

            foreach (var row in caseView.Rows)
            {
                var event1 = row.GetFirstOrLastEvent(ActivityName1, activityEventSelection1);
                var event2 = row.GetFirstOrLastEvent(ActivityName2, activityEventSelection2);

                // A case lacking either activity is never a match, so with RemoveFilter set it is
                // kept.
                if (event1 != null && event2 != null)
                {
                    var duration = WorkingCalendarCalculator.CalculateDuration(event1.Time, event2.Time, caseView.Log, UseWorkingCalendar);
                    var result = false;
                    switch (CompareMethod)
                    {
                        case CompareMethodEnum.Equal:
                            result = duration == CompareValue!.Value;
                            break;
                        case CompareMethodEnum.GreaterThan:
                            result = duration > CompareValue!.Value;
                            break;
                        case CompareMethodEnum.GreaterThanOrEqual:
                            result = duration >= CompareValue!.Value;
                            break;
                        case CompareMethodEnum.LessThan:
                            result = duration < CompareValue!.Value;
                            break;
                        case CompareMethodEnum.LessThanOrEqual:
                            result = duration <= CompareValue!.Value;
                            break;
                        case CompareMethodEnum.Between:
                            // Between includes the minimum but excludes the maximum: with 1 hour
                            // and 2 hours, a 1 hour duration matches and a 2 hour one does not.
                            result = duration >= MinTimeSpan!.Value && duration < MaxTimeSpan!.Value;
                            break;
                    }
                    if (result)
                        matchingCases.Add(row);
                }
            }

            if (matchingCases.Count > 0 || caseView.Rows.Count > 0)
            {
                var newCaseView = new SuperCaseView(caseView.CaseTable);
                if (RemoveFilter)
                {
                    // Except uses default row equality and yields each distinct row once, giving
                    // every case not matched above.
                    var exceptIntCol = caseView.Rows.Except(matchingCases);
                    newCaseView.Rows.AddRange(exceptIntCol);
                }
                else
                    newCaseView.Rows.AddRange(matchingCases);
                return newCaseView;
            }
            return caseView;
        }


        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // A null result from deserializing throws ValdetorEngineException; otherwise all ten
            // settings are copied over, while handlers on ProgressEvent stay untouched.
            var settings = JsonConvert.DeserializeObject<FilterTimeBetweenActivities>(text);
            if (settings == null)
                throw new ValdetorEngineException("Failed to deserialize FilterTimeBetweenActivities settings");

            CompareMethod = settings.CompareMethod;
            CompareValue = settings.CompareValue;
            MinTimeSpan = settings.MinTimeSpan;
            MaxTimeSpan = settings.MaxTimeSpan;
            ActivityName1 = settings.ActivityName1;
            ActivityNameFirstLast1 = settings.ActivityNameFirstLast1;
            ActivityName2 = settings.ActivityName2;
            ActivityNameFirstLast2 = settings.ActivityNameFirstLast2;
            RemoveFilter = settings.RemoveFilter;
            UseWorkingCalendar = settings.UseWorkingCalendar;
        }

        public static TimeSpan GetMaxDuration(SuperCaseView caseView)
        {
            if (caseView.Rows.Count > 0)
            {
                // The span runs from the first event in a case's list to the last, without the
                // working calendar; cases with no events are skipped and, if none remain, the
                // result is TimeSpan.Zero. Events at 08:00 and 10:00 give 2 hours.
                var caseRow = caseView.Rows.Where(p => p.Events.Any()).OrderByDescending(p => p.Events.Last().Time - p.Events.First().Time).Take(1).ToArray();

                if (caseRow != null && caseRow.Length > 0)
                {
                    return caseRow[0].Events.Last().Time - caseRow[0].Events.First().Time;
                }
            }

            return TimeSpan.Zero;
        }

        /// <summary>
        /// Get the minimum duration of events across all cases
        /// </summary>
        public static TimeSpan GetMinDuration(SuperCaseView caseView)
        {
            if (caseView.Rows.Count > 0)
            {
                // A case with a single event has the same first and last event, so its span is
                // zero and it becomes the minimum.
                var caseRow = caseView.Rows.Where(p => p.Events.Any()).OrderBy(p => p.Events.Last().Time - p.Events.First().Time).Take(1).ToArray();

                if (caseRow != null && caseRow.Length > 0)
                {
                    return caseRow[0].Events.Last().Time - caseRow[0].Events.First().Time;
                }
            }

            return TimeSpan.Zero;
        }

        public static DataTable GetValidActivityValues(SuperCaseView caseView)
        {
            ArgumentNullException.ThrowIfNull(caseView, nameof(caseView));

            // Runs the activity frequency calculator over the whole view and returns its first
            // table; a null result or one with no tables throws ValdetorEngineException.
            CalculatorActivityFrequency calculator = new CalculatorActivityFrequency();

            var calculatorResults = calculator.Calculate(caseView);

            if (calculatorResults?.Tables == null || calculatorResults.Tables.Length == 0)
                throw new ValdetorEngineException("Calculate method returned no tables");

            return calculatorResults.Tables[0];
        }

        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                // Values above 100 are capped at 100 and lower ones pass unchanged; any exception
                // from a handler is logged and not passed on to the caller.
                if (percent > 100)
                    percent = 100;
                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception error)
            {
                Log.Error(error, error.Message);
            }
        }
    }
}
