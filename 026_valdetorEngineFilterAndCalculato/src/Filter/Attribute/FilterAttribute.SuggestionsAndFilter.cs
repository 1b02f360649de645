/*
 * Checks and corrects a filter's column name and compare values against the data in a case view,
 * and applies the filter to a case view to produce a new view. The two suggestion methods work on
 * a FilterAttribute passed in as suggestedOperator: they write corrected values into it and report
 * notes or errors through a shared ValidationAndSuggestionReturn. Filter first validates the
 * settings, throwing on a missing column name, an unknown or unsupported compare method, or a
 * column that is not in the view. It then filters at case level or event level and builds a fresh
 * view, optionally inverted by RemoveFilter.
 */
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
    public sealed partial class FilterAttribute : IFilter
    {
        /// <summary>
        /// Fills suggestedOperator's CompareValue or CompareArray with the closest values found in
        /// the log. It returns at once if an earlier step already recorded an error in retVal, so
        /// errors from earlier steps are kept.
        /// </summary>
        private void SuggestCompareValueOrArray(SuperCaseView caseView, FilterAttribute suggestedOperator, ValidationAndSuggestionReturn retVal)
        {
            if (retVal.HasError)
                return;
            if (CompareValue is null && CompareArray is null)
            {
                retVal.ChangeResult(ValidationAndSuggestionResultEnum.InvalidSettings, "CompareValue or CompareArray must be not empty");
                return;
            }
            // Only string-typed values are fuzzy-matched. For example, a numeric CompareValue
            // returns here and leaves suggestedOperator's compare fields untouched by this method.
            if (CompareValueType != DynamicJsonTypeEnum.String && CompareArrayType != DynamicJsonTypeEnum.StringArray)
                return;//because json already stored value with right type
            // The scalar branch takes precedence. The array branch runs only when the scalar type
            // is Unknown or CompareValue is null.
            if (CompareValueType != DynamicJsonTypeEnum.Unknown && CompareValue != null)
            {
                if (IsExactMatchCompareMethod() == false)//don't suggest compareValue but we should just leave it as it is
                    return;
                // Activity columns are matched against the list of valid activities. Any other
                // column is matched against up to 1000 values that already exist in that column.
                if (caseView.Log.IsActivityColumn(suggestedOperator.ColumnName))
                {
                    var activityInfos = GetValidActivityInfos(caseView);
                    ActivitySuggestionResult activitySuggestResult = ActivitySuggestionHelper.GetBestActivity(activityInfos, CompareValue, nameof(CompareValue));
                    if (activitySuggestResult.HasError == false)
                    { 
                        //we found a good match
                        if (activitySuggestResult.ValueWasChanged)
                        { 
                            //but it isn't an exact match
                            retVal.AddChangedText(activitySuggestResult.SuggestionText);
                            // If the helper reports a change but returns no ActivityInfo, the
                            // null-conditional operator sets CompareValue to null.
                            suggestedOperator.CompareValue = activitySuggestResult.ActivityInfo?.ActivityName;
                        }
                        else
                        {
                            suggestedOperator.CompareValue = CompareValue;
                        }
                    }
                    else
                    {
                        //we didn't found any good match
                        retVal.ChangeResult(activitySuggestResult.Result, activitySuggestResult.ErrorMessage);
                    }
                }
                else
                {
                    // The `as` cast yields null when the existing values are not a string array,
                    // and that null is passed on to the helper.
                    var existingValues = GetExistingValues(caseView, suggestedOperator.ColumnName, 1000) as string[];
                    NameSuggestionResult<string> suggestResult = NameSuggestionHelper.SuggestValue(CompareValue, existingValues);
                    if (suggestResult.HasError == false)
                    {
                        if (suggestResult.ValueWasChanged)
                            retVal.AddChangedText(suggestResult.SuggestionText);
                        suggestedOperator.CompareValue = suggestResult.SuggestedItem;
                    }
                    else
                    {
                        //we didn't found any good match
                        retVal.ChangeResult(suggestResult.Result, suggestResult.ErrorMessage);
                    }
                }
            }
            else if (CompareArrayType != DynamicJsonTypeEnum.Unknown && CompareArray != null)
            {
                // The `as` cast gives null for anything that is not a string[], such as a
                // List<string>. That null, like an empty array, ends in InvalidSettings.
                var inputCompareArray = CompareArray as string[];
                if (inputCompareArray == null || inputCompareArray.Any() == false)
                {
                    retVal.ChangeResult(ValidationAndSuggestionResultEnum.InvalidSettings, $"[{nameof(CompareArray)}]. coudn't convert into a string array");
                }
                else
                {
                    if (caseView.Log.IsActivityColumn(suggestedOperator.ColumnName))
                    {
                        var activityInfos = GetValidActivityInfos(caseView);
                        var activitySuggestedResult = new List<string>();
                        // Each activity name is matched on its own, and a name with no match is
                        // dropped with a note instead of failing the whole array. For example,
                        // ["A","Bx"] where only "A" matches gives ["A"] plus a "Couldn't find good
                        // match for Bx" note.
                        foreach (var name in inputCompareArray)
                        { 
                            var activitySuggestResult = ActivitySuggestionHelper.GetBestActivity(activityInfos, name, nameof(CompareArray));
                            if (activitySuggestResult.HasError == false)
                            { 
                                //we found a good match
                                if (activitySuggestResult.ValueWasChanged)
                                {
                                    activitySuggestedResult.Add(activitySuggestResult.ActivityInfo.ActivityName);
                                    retVal.AddChangedText(activitySuggestResult.SuggestionText);
                                }
                                else
                                {
                                    activitySuggestedResult.Add(name);
                                }
                            }
                            else
                            {
                                //we didn't found any good match
                                retVal.AddChangedText($"[{nameof(CompareArray)}]. Couldn't find good match for " + name);
                            }
                        }
                        // The array fails only when no element matched. CompareArray is still
                        // assigned below, so it becomes an empty list in that case.
                        if (activitySuggestedResult.Any() == false)
                        {
                            retVal.ChangeResult(ValidationAndSuggestionResultEnum.InvalidSettings, $"[{nameof(CompareArray)}]. Couldn't find any match for {string.Join(',', inputCompareArray)}.");
                        }
                        suggestedOperator.CompareArray = activitySuggestedResult;
                    }
                    else
                    {
                        var existingValues = GetExistingValues(caseView, suggestedOperator.ColumnName, 1000) as string[];
                        // Non-activity arrays are matched as a whole by the helper, so one error
                        // result from it fails the entire array.
                        var suggestResult = NameSuggestionHelper.SuggestValues(inputCompareArray, existingValues, "strCompareArray");
                        if (suggestResult.HasError == false)
                        {
                            if (suggestResult.ValueWasChanged)
                            {
                                foreach (var text in suggestResult.SuggestionText)
                                { 
                                    retVal.AddChangedText(text);
                                }
                            }
                            suggestedOperator.CompareArray = suggestResult.SuggestedItem;
                        }
                        else
                        {
                            //we didn't found any good match
                            retVal.ChangeResult(suggestResult.Result, suggestResult.ErrorMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches ColumnName against the columns that are not hidden. On success it writes the
        /// matched column's canonical name into suggestedOperator, noting the change if the name
        /// differed; on failure it copies the helper's result and message into retVal.
        /// </summary>
        private void SuggestColumnName(SuperCaseView caseView, FilterAttribute suggestedOperator, ValidationAndSuggestionReturn retVal)
        {
            var allColumns = caseView.Log.GetAllNotHiddenColumns();
            var columnResult = NameSuggestionHelper.SuggestColumn(ColumnName, allColumns, nameof(ColumnName));
            if (columnResult.HasError == false)
            {
                if (columnResult.ValueWasChanged)
                {
                    retVal.AddChangedText(columnResult.SuggestionText);
                }
                suggestedOperator.ColumnName = columnResult.SuggestedItem.ColumnName;
            }
            else
            {
                retVal.ChangeResult(columnResult.Result, columnResult.ErrorMessage);
            }
        }

        public SuperCaseView Filter(SuperCaseView caseView)
        {
            if (caseView is null)
                throw new ArgumentNullException(nameof(caseView));

            // An empty view is returned as the same instance, before any settings are checked, so
            // invalid settings do not throw on empty input.
            if (caseView.Rows.Count == 0)
                return caseView;

            var log = caseView.CaseTable.Log;

            if (string.IsNullOrEmpty(ColumnName))
                throw new FilterErrorException($"{nameof(ColumnName)} is null");

            if (CompareMethod == CompareMethodEnum.Unknown)
                throw new FilterErrorException($"{GetType()} -  CompareMethod: {CompareMethod} is unknown");

            // When the column is missing, the thrown warning carries the sorted, non-empty visible
            // column names and up to five suggestions. Names that contain, or are contained in,
            // ColumnName (ignoring case) come first. For example, "Stat" suggests "Status". If
            // none match that way, the five names with the smallest Levenshtein distance are used
            // instead.
            if (!caseView.HasColumn(ColumnName))
            {
                var allColumns = (from c in caseView.Log.GetAllNotHiddenColumns()
                                  select c.ColumnName
                                  into name
                                  where !string.IsNullOrEmpty(name)
                                  select name).Cast<string>().OrderBy(name => name).ToList();
                List<string> quickSuggestion = null;
                if (!string.IsNullOrEmpty(ColumnName))
                {
                    quickSuggestion = allColumns
                        .Where(c => c.Contains(ColumnName, StringComparison.OrdinalIgnoreCase) || ColumnName.Contains(c, StringComparison.OrdinalIgnoreCase)).Take(5)
                        .ToList();
                    if (quickSuggestion.Count == 0)
                    {
                        quickSuggestion = allColumns.OrderBy(c => GetLevenshteinDistance(ColumnName, c)).Take(5).ToList();
                    }
                }
                throw new FilterWarningException("FilterAttribute - The column named: " + ColumnName + " doesn't exist.", ColumnName, allColumns, quickSuggestion);
            }

            // The compare method must be one of those allowed for this column in this view, which
            // rejects combinations such as a method the column's type does not support.
            if (GetValidCompareMethods(caseView, ColumnName).Contains(CompareMethod) == false)
                throw new FilterErrorException($"{GetType()} -  CompareMethod: {CompareMethod} is invalid");

            // BeginsWith, EndsWith and Contains need only a non-null CompareValue. IsOneOf has its
            // own check that also receives the log. The listed methods need no extra check here,
            // and only enum values not named in a case reach the default type check.
            switch (CompareMethod)
            {
                case CompareMethodEnum.BeginsWith:
                    IsValidBeginsWith(caseView);
                    break;

                case CompareMethodEnum.EndsWith:
                    IsValidEndsWith(caseView);
                    break;

                case CompareMethodEnum.Contains:
                    IsValidContains(caseView);
                    break;

                case CompareMethodEnum.IsOneOf:
                    IsValidIsOnOf(caseView, log);
                    break;

                case CompareMethodEnum.Unknown:
                case CompareMethodEnum.Equal:
                case CompareMethodEnum.GreaterThan:
                case CompareMethodEnum.GreaterThanOrEqual:
                case CompareMethodEnum.LessThan:
                case CompareMethodEnum.LessThanOrEqual:
                case CompareMethodEnum.DayEqual:
                case CompareMethodEnum.DayGreaterThan:
                case CompareMethodEnum.DayGreaterThanOrEqual:
                case CompareMethodEnum.DayLessThan:
                case CompareMethodEnum.DayLessThanOrEqual:
                case CompareMethodEnum.Between:
                    break;

                default:
                    if (CompareValue != null)
                    {
                        var valueType = TypeHelper.GetTypeEnumSafe(CompareValue.GetType());
                        if (!IsValidType(valueType))
                            throw new ArgumentException($"The {nameof(CompareValue)} isn't a valid value type: {valueType}");
                    }
                    break;
            }
            IEnumerable<SuperCaseRow> rows;
            // A column that is in the case table is filtered per case. Any other column is treated
            // as an event column and filtered through its events.
            if (caseView.CaseTable.HasColumn(ColumnName))
            {
                rows = CaseFilter(caseView);
            }
            else
            {
                //filter events
                rows = EventFilter(caseView);
            }
            // The result is a new view over the same CaseTable, so the input view's rows are not
            // changed.
            var view = new SuperCaseView(caseView.CaseTable);
            // When the filter returns null rows, the new view stays empty even with RemoveFilter
            // set, instead of keeping every row.
            if (rows != null)
            {
                // RemoveFilter inverts the selection: the view keeps the input rows that are not
                // in the matched set. Except also drops duplicate rows.
                if (RemoveFilter)
                {
                    var removeRows = caseView.Rows.Except(rows);
                    if (removeRows != null)
                    {
                        view.Rows.AddRange(removeRows.ToArray());
                    }
                }
                else
                {
                    view.Rows.AddRange(rows.ToArray());
                }
            }
            // Progress is reported as 100 only after the new view is fully built.
            SafelyFireProgressEvent(100);
            return view;
        }


        /// <summary>
        /// These validators only require a non-null CompareValue. They do not inspect the view's
        /// data.
        /// </summary>
        private void IsValidEndsWith(SuperCaseView caseView)
        {
            if (CompareValue == null)
                throw new ArgumentException("CompareValue cannot be null when CompareMethod = EndsWith");
        }

        private void IsValidBeginsWith(SuperCaseView caseView)
        {
            if (CompareValue == null)
                throw new ArgumentException("CompareValue cannot be null when CompareMethod = BeginsWith");
        }

        private void IsValidContains(SuperCaseView caseView)
        {
            if (CompareValue == null)
                throw new ArgumentException("CompareValue cannot be null when CompareMethod = Contains");
        }
    }
}
