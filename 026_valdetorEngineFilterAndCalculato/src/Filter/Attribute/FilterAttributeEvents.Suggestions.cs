/*
 * Suggests corrections for a filter's settings by matching its column name and compare values
 * against what the case view's log actually holds. Both methods read this instance's settings and
 * write corrected values onto a separate suggestedOperator, while recording change notes or a
 * failing result on a shared ValidationAndSuggestionReturn. Compare values are looked up under
 * suggestedOperator.ColumnName, so a column corrected by SuggestColumnName beforehand is the one
 * searched. Activity columns are matched against valid activity infos, and other columns against
 * up to 1000 existing values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Helpers;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
    public partial class FilterAttributeEvents : IFilter
    {
        /// <summary>
        /// Corrects CompareValue or CompareArray. A failure replaces the result on retVal, and each
        /// accepted correction adds a change note.
        /// </summary>
        private void SuggestCompareValueOrArray(SuperCaseView caseView, FilterAttributeEvents suggestedOperator, ValidationAndSuggestionReturn retVal)
        {
            // A failure from an earlier step is kept, and no further suggestion is attempted.
            if (!retVal.Success)
                return;

            // At least one of the two compare settings must be present.
            if (CompareValue == null && CompareArray == null)
            {
                retVal.ChangeResult(ValidationAndSuggestionResultEnum.InvalidSettings, $"CompareValue or CompareArray must be not empty");
                return;
            }

            // Only string values and string arrays get suggestions. A numeric CompareValue, for
            // example, returns here and leaves suggestedOperator's compare settings unchanged.
            if (CompareValueType != DynamicJsonTypeEnum.String && CompareArrayType != DynamicJsonTypeEnum.StringArray)
                return;

            // When both a value and an array are set, the single value is handled and the array is
            // ignored.
            if (CompareValueType != DynamicJsonTypeEnum.Unknown && CompareValue != null)
            {
                // For compare methods that are not exact matches, the value is left as it is, with
                // no suggestion.
                if (!IsExactMatchCompareMethod())
                    return;
                if (caseView.Log.IsActivityColumn(suggestedOperator.ColumnName))
                {
                    SuperActivityInfo[] validActivityInfos = GetValidActivityInfos(caseView);
                    // The dynamic cast defers overload selection to runtime, based on the value's
                    // actual type.
                    ActivitySuggestionResult match = ActivitySuggestionHelper.GetBestActivity(validActivityInfos, (dynamic)CompareValue, "CompareValue");
                    if (!match.HasError)
                    {
                        if (match.ValueWasChanged)
                        {
                            retVal.AddChangedText(match.SuggestionText);
                            // The null-conditional operator stores null if the match carries no
                            // activity info.
                            suggestedOperator.CompareValue = match.ActivityInfo?.ActivityName;
                        }
                        else
                        {
                            suggestedOperator.CompareValue = this.CompareValue;
                        }
                    }
                    else
                    {
                        retVal.ChangeResult(match.Result, match.ErrorMessage);
                    }
                }
                else
                {
                    // The as cast gives null when the existing values are not a string array, and
                    // that null is passed on to the helper.
                    var existedValueArray = GetExistingValues(caseView, suggestedOperator.ColumnName, 1000) as string[];
                    // On success the suggested item is copied whether or not it differs from the
                    // input, so suggestedOperator always ends up holding the helper's value.
                    NameSuggestionResult<string> match = NameSuggestionHelper.SuggestValue((dynamic)this.CompareValue, existedValueArray);
                    if (!match.HasError)
                    {
                        if (match.ValueWasChanged)
                        {
                            retVal.AddChangedText(match.SuggestionText);
                        }
                        suggestedOperator.CompareValue = match.SuggestedItem;
                    }
                    else
                    {
                        retVal.ChangeResult(match.Result, match.ErrorMessage);
                    }
                }
            }
            else if (CompareArrayType != DynamicJsonTypeEnum.Unknown && CompareArray != null)
            {
                // A non-string array or an empty array is rejected as invalid settings.
                if (!(this.CompareArray is string[] strCompareArray) || !strCompareArray.Any())
                {
                    retVal.ChangeResult(ValidationAndSuggestionResultEnum.InvalidSettings, $"[{nameof(CompareArray)}]. coudn't convert into a string array");
                }
                else
                {
                    if (caseView.Log.IsActivityColumn(suggestedOperator.ColumnName))
                    {
                        SuperActivityInfo[] activity = GetValidActivityInfos(caseView);
                        List<string> result = new List<string>();

                        foreach (var str in strCompareArray)
                        {
                            var match = ActivitySuggestionHelper.GetBestActivity(activity, str, nameof(CompareArray));
                            if (!match.HasError)
                            {
                                if (match.ValueWasChanged)
                                {
                                    result.Add(match.ActivityInfo.ActivityName);
                                    retVal.AddChangedText(match.SuggestionText);
                                }
                                else
                                {
                                    result.Add(str);
                                }
                            }
                            else
                            {
                                // An element with no good match is dropped with a note instead of
                                // failing the whole filter. For example, with ["A", "Bx"] where
                                // only "A" matches, the result is ["A"] plus a note about "Bx".
                                retVal.AddChangedText($"[{nameof(CompareArray)}]. Couldn't find good match for " + str);
                            }
                        }
                        // The filter fails only when no element matched. Even then, the empty list
                        // is still assigned below.
                        if (!result.Any())
                            retVal.ChangeResult(ValidationAndSuggestionResultEnum.InvalidSettings, $"[{nameof(CompareArray)}]. Couldn't find any match for {string.Join(',', strCompareArray)}.");

                        suggestedOperator.CompareArray = result;
                    }
                    else
                    {
                        string[] existedValueArray = GetExistingValues(caseView, suggestedOperator.ColumnName, 1000) as string[];
                        // All elements are matched in one call against the same existing-value
                        // set. Its suggestion texts come back as a collection, and each one is
                        // added as a separate note.
                        var matchResult = NameSuggestionHelper.SuggestValues(strCompareArray, existedValueArray, nameof(strCompareArray));
                        if (!matchResult.HasError)
                        {
                            if (matchResult.ValueWasChanged)
                            {
                                foreach (var str in matchResult.SuggestionText)
                                    retVal.AddChangedText(str);
                            }
                            suggestedOperator.CompareArray = matchResult.SuggestedItem;
                        }
                        else
                        {
                            retVal.ChangeResult(matchResult.Result, matchResult.ErrorMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches ColumnName against the log's non-hidden columns only, so a hidden column can
        /// never be suggested. On success the matched column's own name is copied onto
        /// suggestedOperator, and on failure the helper's result and message replace retVal's.
        /// </summary>
        private void SuggestColumnName(SuperCaseView caseView, FilterAttributeEvents suggestedOperator, ValidationAndSuggestionReturn retVal)
        {
            var allNotHiddenColumns = caseView.Log.GetAllNotHiddenColumns(); //the columns that not hidden
            var suggestionResult = NameSuggestionHelper.SuggestColumn(ColumnName, allNotHiddenColumns, nameof(ColumnName));
            if (!suggestionResult.HasError)
            {
                if (suggestionResult.ValueWasChanged)
                {
                    retVal.AddChangedText(suggestionResult.SuggestionText);
                }
                suggestedOperator.ColumnName = suggestionResult.SuggestedItem.ColumnName;
            }
            else
            {
                retVal.ChangeResult(suggestionResult.Result, suggestionResult.ErrorMessage);
            }
        }



    }
}
