using System;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.English;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
    /// <summary>
    /// defines a FilterAttributeEvents filter.
    /// This FilterAttributeEvents will select or remove events based on the value of an attribute.
    /// </summary>
    public partial class FilterAttributeEvents : IFilter
    {
        /// <summary>
        /// Events used to update progress during execution of this FilterAttributeEvents
        /// </summary>
        public event FilterProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Name of the Attribute to Filter
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// Comparison method for fitering event attributes
        /// </summary>
        public CompareMethodEnum CompareMethod { get; set; }

        /// <summary>
        /// value used to compare the Attribute when filtering.
        /// </summary>
        public object CompareValue { get; set; }

        /// <summary>
        /// Array of Values to be used in the CompareMethod
        /// </summary>
        public object CompareArray { get; set; }

        /// <summary>
        /// Data type of the compare array
        /// </summary>
        public DynamicJsonTypeEnum CompareArrayType { get; set; }

        /// <summary>
        /// Type of the Compare Value
        /// </summary>
        public DynamicJsonTypeEnum CompareValueType { get; set; }

        /// <summary>
        /// Condition to remove Filter
        /// </summary>
        public bool RemoveFilter { get; set; }

        /// <summary>
        /// Returns the English text which fully describes this filter.
        /// This is used to show the user clearly what filter has been applied.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            try
            {
                // Null means there is nothing to describe yet: no column chosen, a column the case
                // view does not have, or one the log cannot return.
                if (string.IsNullOrEmpty(ColumnName))
                {
                    return null;
                }
                // The case view is checked before the log lookup, so a column present in the log
                // but not in this view still gives null.
                if (!caseView.HasColumn(ColumnName))
                {
                    return null;
                }
                var column = caseView.Log.GetColumn(ColumnName);
                if (column == null)
                {
                    return null;
                }

                // determine if we are keeping or removing filter
                string filterText = "select events where";
                // The same condition text serves both modes; only this prefix tells keeping apart
                // from removing.
                if (RemoveFilter)
                {
                    filterText = "remove events where";
                }
                switch (CompareMethod)
                {

                    case CompareMethodEnum.Equal:
                        // The cast to dynamic defers overload choice of ShowValue to run time, so
                        // the runtime type of CompareValue picks the formatting; a failure there
                        // is caught below and yields "N/A".
                        return string.Format("{0} {1} is {2}", filterText, ModelToEnglishHelper.ShowAttributeName(column), ModelToEnglishHelper.ShowValue((dynamic)CompareValue));

                    case CompareMethodEnum.GreaterThan:
                        return string.Format("{0} {1} is greater than {2}", filterText, ModelToEnglishHelper.ShowAttributeName(column), ModelToEnglishHelper.ShowValue((dynamic)CompareValue));

                    case CompareMethodEnum.GreaterThanOrEqual:
                        return string.Format("{0} {1} is greater than or equal {2}", filterText, ModelToEnglishHelper.ShowAttributeName(column), ModelToEnglishHelper.ShowValue((dynamic)CompareValue));

                    case CompareMethodEnum.LessThan:
                        return string.Format("{0} {1} is less than {2}", filterText, ModelToEnglishHelper.ShowAttributeName(column), ModelToEnglishHelper.ShowValue((dynamic)CompareValue));

                    case CompareMethodEnum.LessThanOrEqual:
                        return string.Format("{0} {1} is less than or equal {2}", filterText, ModelToEnglishHelper.ShowAttributeName(column), ModelToEnglishHelper.ShowValue((dynamic)CompareValue));

                    case CompareMethodEnum.DayEqual:
                        return string.Format("{0} {1} is the same date as {2}", filterText, ModelToEnglishHelper.ShowAttributeName(column), ModelToEnglishHelper.ShowValue((dynamic)CompareValue));

                    case CompareMethodEnum.DayGreaterThan:
                        return string.Format("{0} {1} has a later date than {2}", filterText, ModelToEnglishHelper.ShowAttributeName(column), ModelToEnglishHelper.ShowValue((dynamic)CompareValue));

                    case CompareMethodEnum.DayGreaterThanOrEqual:
                        return string.Format("{0} {1} has a later or equal date than {2}", filterText, ModelToEnglishHelper.ShowAttributeName(column), ModelToEnglishHelper.ShowValue((dynamic)CompareValue));

                    case CompareMethodEnum.DayLessThan:
                        return string.Format("{0} {1} has a earlier date than {2}", filterText, ModelToEnglishHelper.ShowAttributeName(column), ModelToEnglishHelper.ShowValue((dynamic)CompareValue));

                    case CompareMethodEnum.DayLessThanOrEqual:
                        return string.Format("{0} {1} has a earlier or equal date than {2}", filterText, ModelToEnglishHelper.ShowAttributeName(column), ModelToEnglishHelper.ShowValue((dynamic)CompareValue));

                    case CompareMethodEnum.BeginsWith:
                        return string.Format("{0} {1} begins with {2}", filterText, ModelToEnglishHelper.ShowAttributeName(column), ModelToEnglishHelper.ShowValue((dynamic)CompareValue));

                    case CompareMethodEnum.EndsWith:
                        return string.Format("{0} {1} ends with {2}", filterText, ModelToEnglishHelper.ShowAttributeName(column), ModelToEnglishHelper.ShowValue((dynamic)CompareValue));

                    case CompareMethodEnum.Contains:
                        return string.Format("{0} {1} contains {2}", filterText, ModelToEnglishHelper.ShowAttributeName(column), ModelToEnglishHelper.ShowValue((dynamic)CompareValue));

                    case CompareMethodEnum.IsOneOf:
                        // IsOneOf is the only method that reads CompareArray and ShowValues; every
                        // other case describes CompareValue, so CompareArray is ignored for them.
                        return string.Format("{0} {1} is one of {2}", filterText, ModelToEnglishHelper.ShowAttributeName(column), ModelToEnglishHelper.ShowValues((dynamic)CompareArray));

                    // Reached for any CompareMethod value without a case here, so a new enum
                    // member needs its own sentence added above.
                    default:
                        return "Invalid block settings";
                }
            }
            catch(Exception e)
            {
                // Any exception while building the text is logged and replaced by "N/A", so
                // callers showing the description never see it throw.
                Log.Error(e, "Error getting english text");
                return "N/A";
            }
        }

        /// <summary>
        /// Perfom a fast operation to get a high level validation of the block configuration.
        /// This is typically the UI level validation normally handled by the edit screen.
        /// It attempts to suggest a default configuration.
        /// No data access should be done at this point and the function should run quickly.
        /// This is used to show up front if there is an issue so we don't need to run
        /// the filters on the datasource.
        /// use the ValidationAndSuggestionReturn to provide the return flags
        /// 
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // The result starts as Success; the suggestion helpers are passed it so they can
            // change the outcome.
            ValidationAndSuggestionReturn returnValue = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);

            FilterAttributeEvents operator1 = new FilterAttributeEvents();
            // The copy is built by a save-then-load round trip so that suggestions are made on it
            // and this instance's own settings are never changed by validation.
            operator1.LoadSettingsFromText(SaveSettingsToString());

            // suggest a column
            SuggestColumnName(caseView, operator1, returnValue);

            // suggest a compare value or array
            SuggestCompareValueOrArray(caseView, operator1, returnValue);

            // Suggestions reach the caller only as serialized settings, so the caller decides
            // whether to apply them to the original filter.
            returnValue.SuggestedOperatorSettings = operator1.SaveSettingsToString();
            return returnValue;
        }
    }
}
