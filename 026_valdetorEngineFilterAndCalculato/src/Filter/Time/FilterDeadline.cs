/*
 * Selects or removes cases by comparing the timestamp of a chosen activity's events with a second
 * DateTime attribute on those same events, such as a due date. The settings are the activity, the
 * attribute column, the comparison type and the remove flag, and they round-trip through JSON.
 * ValidateAndSuggest uses that round trip to clone the filter, then corrects the attribute column
 * and then the activity against what the case view offers, stopping at the first error. Filter
 * keeps the cases that have at least one event of the activity whose own two values satisfy the
 * comparison, and with RemoveFilter it returns all the other cases instead.
 */
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using System.Linq;
using valdetor.Engine.Model;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Types.Helpers;

namespace valdetor.Engine.FilterAndCalculator.Filter.Time
{
    public class FilterDeadline : IFilter
    {
        public event FilterProgressChangedEventHandler ProgressEvent;

        public string ActivityName { get; set; }

        public string AttributeTimeName { get; set; }

        public DeadlineSearchType SearchType { get; set; }

        public bool RemoveFilter { get; set; } = false;

        /// <summary>
        /// Builds a one-sentence description from the action, the displayed activity name, the
        /// display name of the search type and the attribute's display name. When no attribute
        /// display name comes back, the raw column name is used.
        /// </summary>
        public string ToEnglish(SuperCaseView caseView)
        {
            var action = RemoveFilter ? "remove" : "select";

            var activityScreenName = ModelToEnglishHelper.ShowActivityName(caseView, ActivityName);

            var attributeScreenName = ModelToEnglishHelper.ShowAttributeName(caseView.Log.GetColumn(AttributeTimeName)) ?? AttributeTimeName;

            var searchType = SearchType.GetDisplayName();

            return $"{action} cases in which {activityScreenName} {searchType} {attributeScreenName}";
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            if (string.IsNullOrEmpty(AttributeTimeName))
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "AttributeTimeName cannot be empty");

            if (string.IsNullOrEmpty(ActivityName))
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "ActivityName cannot be empty");

            var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
            // The suggestions work on a copy made by serializing and reloading these settings, so
            // validation never changes this filter itself.
            var suggestedOperator = new FilterDeadline();
            suggestedOperator.LoadSettingsFromText(SaveSettingsToString());

            // The column is checked first and the activity second. Each step may downgrade retVal,
            // and an error ends validation so the later step is not attempted.
            SuggestForAttributeColumnName(caseView, retVal, suggestedOperator);
            if (retVal.HasError)
            {
                return retVal;
            }

            SuggestActivity(caseView, retVal, suggestedOperator);
            if (retVal.HasError)
            {
                return retVal;
            }

            // Only reached when both steps succeeded; the returned settings carry any corrected
            // names.
            retVal.SuggestedOperatorSettings = suggestedOperator.SaveSettingsToString();
            return retVal;
        }

        /// <summary>
        /// Matches the configured column name against the visible DateTime event columns. On
        /// success the suggested column name is written to the copy even when it is unchanged, but
        /// change text is recorded only if the helper altered the name.
        /// </summary>
        private void SuggestForAttributeColumnName(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, FilterDeadline suggestedOperator)
        {
            var validColumns = GetValidTimeColumns(caseView);
            var suggestAttributeResult = AttributeSuggestionHelper.SuggestAttribute(AttributeTimeName, validColumns, "Attribute Time Name");
            if (suggestAttributeResult.HasError)
            {
                retVal.ChangeResult(suggestAttributeResult.Result, suggestAttributeResult.ErrorMessage);
                return;
            }

            suggestedOperator.AttributeTimeName = suggestAttributeResult.SuggestedColumn.ColumnName;

            if (suggestAttributeResult.ValueWasChanged)
            {
                retVal.AddChangedText(suggestAttributeResult.SuggestionText);
            }
        }

        /// <summary>
        /// Unlike the column step, this replaces the copy's activity name only when the helper
        /// reports a changed value.
        /// </summary>
        private void SuggestActivity(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, FilterDeadline suggestedFilter)
        {
            var activitySuggestionResult = ActivitySuggestionHelper.GetBestActivity(GetValidActivityInfos(caseView), ActivityName, "Activity");

            if (activitySuggestionResult.HasError)
            {
                retVal.ChangeResult(activitySuggestionResult.Result, activitySuggestionResult.ErrorMessage);
                return;
            }

            if (activitySuggestionResult.ValueWasChanged)
            {
                suggestedFilter.ActivityName = activitySuggestionResult.ActivityInfo.ActivityName;
                retVal.AddChangedText(activitySuggestionResult.SuggestionText);
            }
        }

        /// <summary>
        /// Only visible DateTime columns of the event table are offered as candidates.
        /// </summary>
        public static SuperColumn[] GetValidTimeColumns(SuperCaseView caseView)
        {
            // Filter looks the column up among all event columns, hidden or of any type, so this
            // restriction applies to suggestions only.
            return caseView.CaseTable.Log.EventTable.ColumnList.Where(c => c.DataType == TypeEnum.DateTime && !c.Hidden).ToArray();
        }

        public SuperCaseView Filter(SuperCaseView caseView)
        {
            if (caseView == null) throw new ArgumentNullException(nameof(caseView));

            // An empty view is returned as is, before any column lookup.
            if (caseView.Rows.Count == 0)
                return caseView;

            var log = caseView.CaseTable.Log;
            // This is the log's own event time column; each event's value here is compared with
            // that same event's value in AttributeTimeName.
            var activityTime = log.EventTable.TimeColumnName;

            // Lazily narrows to cases with at least one event of the activity. The switch below
            // checks the activity again for each event, because both compared values must come
            // from the same event.
            var validRows = caseView.Rows.Where(c => c.Events.Any(p => p.Activity == ActivityName));
            var timeColumn = log.EventTable.ColumnList.Where(p => p.ColumnName == AttributeTimeName).FirstOrDefault();
            // An unknown attribute column leaves the view unfiltered, whichever way RemoveFilter
            // is set.
            if (timeColumn == null)
            {
                return caseView;
            }

            SuperCaseView matchedCases = null;

            switch (SearchType)
            {
                // Compares full timestamps. An activity at 18:00 against a deadline of 09:00 the
                // same day matches here, but not under ActivityDateGreaterThan, which compares
                // calendar days only.
                case DeadlineSearchType.ActivityTimeGreaterThan:
                    var validRows1 = validRows.Where(c => c.Events.Any(p => p.Activity == ActivityName && (p.GetValue(activityTime) > p.GetValue(AttributeTimeName))));
                    matchedCases = new SuperCaseView(caseView.CaseTable, validRows1);
                    break;
                case DeadlineSearchType.ActivityDateGreaterThan:
                    var validRows2 = validRows.Where(c => c.Events.Any(p =>
                    {
                        if (p.Activity == ActivityName)
                        {
                            var date1 = p.GetValue(activityTime);
                            // Events whose values are not both DateTime fail the test instead of
                            // throwing.
                            if (date1 is DateTime dateTime1)
                            {
                                var date2 = p.GetValue(AttributeTimeName);
                                if (date2 is DateTime dateTime2)
                                {
                                    return dateTime1.Date > dateTime2.Date;
                                }
                            }
                        }
                        return false;
                    }));
                    matchedCases = new SuperCaseView(caseView.CaseTable, validRows2);
                    break;
                case DeadlineSearchType.ActivityTimeLessThan:
                    var validRows3 = validRows.Where(c => c.Events.Any(p => p.Activity == ActivityName && (p.GetValue(activityTime) < p.GetValue(AttributeTimeName))));
                    matchedCases = new SuperCaseView(caseView.CaseTable, validRows3);
                    break;
                case DeadlineSearchType.ActivityDateLessThan:
                    var validRows4 = validRows.Where(c => c.Events.Any(p =>
                    {
                        if (p.Activity == ActivityName)
                        {
                            var date1 = p.GetValue(activityTime);
                            if (date1 is DateTime dateTime1)
                            {
                                var date2 = p.GetValue(AttributeTimeName);
                                if (date2 is DateTime dateTime2)
                                {
                                    return dateTime1.Date < dateTime2.Date;
                                }
                            }
                        }
                        return false;
                    }));
                    matchedCases = new SuperCaseView(caseView.CaseTable, validRows4);
                    break;
                // Matches when both values fall on the same calendar day, whatever their times of
                // day, so the 18:00 versus 09:00 example above matches.
                case DeadlineSearchType.ActivityTimeSameDay:
                    var validRows5 = validRows.Where(c => c.Events.Any(p =>
                    {
                        if (p.Activity == ActivityName)
                        {
                            var date1 = p.GetValue(activityTime);
                            if (date1 is DateTime dateTime1)
                            {
                                var date2 = p.GetValue(AttributeTimeName);
                                if (date2 is DateTime dateTime2)
                                {
                                    return dateTime1.Date == dateTime2.Date;
                                }
                            }
                        }
                        return false;
                    }));
                    matchedCases = new SuperCaseView(caseView.CaseTable, validRows5);
                    break;
                default:
                    // Enum values other than the five handled ones throw instead of filtering.
                    throw new ArgumentException($"Not a valid searchType: {SearchType}");
            }

            // If we have to return removed cases, then return the entire case set, minus the ones we found
            if (RemoveFilter)
            {
                if (matchedCases == null)
                    return caseView;

                // The complement also includes cases that never had the activity, since matching
                // was limited to cases that did.
                var otherCases = caseView.Rows.Except(matchedCases.Rows);

                return new SuperCaseView(caseView.CaseTable, otherCases);
            }
            else
            {
                if (matchedCases == null)
                    return new SuperCaseView(caseView.CaseTable);

                return matchedCases;
            }
        }

        public void LoadSettingsFromText(string text)
        {
            // A null deserialization result leaves the current settings untouched without error.
            var newOperator = JsonConvert.DeserializeObject<FilterDeadline>(text);
            if (newOperator != null)
            {
                ActivityName = newOperator.ActivityName;
                AttributeTimeName = newOperator.AttributeTimeName;
                SearchType = newOperator.SearchType;
                RemoveFilter = newOperator.RemoveFilter;
            }
        }

        public static SuperActivityInfo[] GetValidActivityInfos(SuperCaseView caseView)
        {
            return caseView.GetAllActivityInfos();
        }

        public string SaveSettingsToString()
        {
            return Engine.Helpers.ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Caps the percentage at 100, while lower values, negative ones included, pass through
        /// unchanged. Any exception raised by a subscriber is logged rather than rethrown.
        /// </summary>
        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                if (percent > 100)
                    percent = 100;

                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message ?? "");
            }
        }

    }
}
