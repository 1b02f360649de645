using Microsoft.CSharp.RuntimeBinder;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;
using System;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
    /// <summary>
    /// The filter method for the case view, this filters the cases based on an attribute value such as Lead Time or we could have created a column and want to filter based on the column.
    /// </summary>
    public sealed partial class FilterAttribute : IFilter
    {
        /// <summary>
        /// Event for the progress changed function
        /// </summary>
        public event FilterProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// The name of the column to filter the case view on.  If this is set to Event Attribute then ActivityNameIfEventAttribute and AttributeNameIfEventAttribute will be the activity name and the attribute name
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// The CompareMethod that is used to see if we need to filter the value out or leave it.
        /// </summary>
        public CompareMethodEnum CompareMethod { get; set; }

        /// <summary>
        /// The value we will compare the value from the set as to determine if this is a value that should be filtered out or left in
        /// </summary>
        public dynamic CompareValue { get; set; }

        /// <summary>
        /// The array of things we will check against if we are checking for contains or not contains.  If some case attribute has one of these values in it we will leave the case in the final list
        /// </summary>
        public dynamic CompareArray { get; set; }

        /// <summary>
        /// The data type of the compare value.  This is used for serialization / deserialization
        /// </summary>
        public DynamicJsonTypeEnum CompareValueType { get; set; }

        /// <summary>
        /// The data type of the compare array.  This is used for serialization / deserialization
        /// </summary>
        public DynamicJsonTypeEnum CompareArrayType { get; set; }

        /// <summary>
        /// The data type of the lower value of a value range.  This is used for serialization / deserialization.
        /// </summary>
        public DynamicJsonTypeEnum LowerValueType { get; set; }

        /// <summary>
        /// The data type of the upper value of a value range.  This is used for serialization / deserialization.
        /// </summary>
        public DynamicJsonTypeEnum UpperValueType { get; set; }

        /// <summary>
        /// The lower range value of the attribute.
        /// </summary>
        public dynamic LowerValue { get; set; }

        /// <summary>
        /// The upper range value of the attribute
        /// </summary>
        public dynamic UpperValue { get; set; }

        /// <summary>
        /// If this is set to true this command will remove the cases found by the filter, not keep the cases found in the filter
        /// </summary>
        public bool RemoveFilter { get; set; }

        /// <summary>
        /// If we are using the Filter on an Event attribute this is the activity name that we are true on
        /// If we instead have an Event Attribute exists filter, then this is the name of the activity we are looking for.
        /// </summary>
        public string ActivityNameIfEventAttribute { get; set; }

        /// <summary>
        /// This function is used to show us the english version of the filter so that on the architecture graph we can show what filter we are attempting to do.
        /// </summary>
        /// <param name="caseView">The case view we are checking on so that we can get the column name</param>
        public String ToEnglish(SuperCaseView caseView)
        {
            try
            {
                // A null or empty column name means the filter has not been set up yet, so there
                // is nothing to describe.
                if (string.IsNullOrEmpty(ColumnName))
                    return null;

                // The filter can be stored before its column exists in this view, for example a
                // column made by an earlier step, so a missing column gives no English text rather
                // than an error.
                if (!caseView.HasColumn(ColumnName))
                    return null;

                // The column is read from the view's log rather than the view, so it is checked
                // for null again even after HasColumn has passed.
                SuperColumn column = caseView.Log.GetColumn(ColumnName);

                if (column == null)
                {
                    return null;
                }

                // With RemoveFilter set, the same condition reads as removing the matching cases
                // instead of keeping them, e.g. "remove cases where ... is greater than 5".
                String start = "select cases where";
                if (RemoveFilter)
                    start = "remove cases where";

                // The activity name shows up only in the Equal text. The other compare methods
                // leave it out even when it is set.
                String eventString = "";
                if (ActivityNameIfEventAttribute != null)
                    eventString = "for activity " + ActivityNameIfEventAttribute + " ";

                switch (CompareMethod)
                {
                    case CompareMethodEnum.Equal:
                        return start + " " + ModelToEnglishHelper.ShowAttributeName(column) + " " + eventString + "is " + ModelToEnglishHelper.ShowValue(CompareValue);

                    case CompareMethodEnum.GreaterThan:
                        return start + " " + ModelToEnglishHelper.ShowAttributeName(column) + " is greater than " + ModelToEnglishHelper.ShowValue(CompareValue);

                    case CompareMethodEnum.GreaterThanOrEqual:
                        return start + " " + ModelToEnglishHelper.ShowAttributeName(column) + " is greater than or equal " + ModelToEnglishHelper.ShowValue(CompareValue);

                    case CompareMethodEnum.LessThan:
                        return start + " " + ModelToEnglishHelper.ShowAttributeName(column) + " is less than " + ModelToEnglishHelper.ShowValue(CompareValue);

                    case CompareMethodEnum.LessThanOrEqual:
                        return start + " " + ModelToEnglishHelper.ShowAttributeName(column) + " is less than or equal " + ModelToEnglishHelper.ShowValue(CompareValue);

                    case CompareMethodEnum.DayEqual:
                        return start + " " + ModelToEnglishHelper.ShowAttributeName(column) + " is the same date as " + ModelToEnglishHelper.ShowValue(CompareValue);

                    case CompareMethodEnum.DayGreaterThan:
                        return start + " " + ModelToEnglishHelper.ShowAttributeName(column) + " has a later date than " + ModelToEnglishHelper.ShowValue(CompareValue);

                    case CompareMethodEnum.DayGreaterThanOrEqual:
                        return start + " " + ModelToEnglishHelper.ShowAttributeName(column) + " has a later or equal date than " + ModelToEnglishHelper.ShowValue(CompareValue);

                    case CompareMethodEnum.DayLessThan:
                        return start + " " + ModelToEnglishHelper.ShowAttributeName(column) + " has a earlier date than " + ModelToEnglishHelper.ShowValue(CompareValue);

                    case CompareMethodEnum.DayLessThanOrEqual:
                        return start + " " + ModelToEnglishHelper.ShowAttributeName(column) + " has a earlier or equal date than " + ModelToEnglishHelper.ShowValue(CompareValue);

                    case CompareMethodEnum.BeginsWith:
                        return start + " " + ModelToEnglishHelper.ShowAttributeName(column) + " begins with " + ModelToEnglishHelper.ShowValue(CompareValue);

                    case CompareMethodEnum.EndsWith:
                        return start + " " + ModelToEnglishHelper.ShowAttributeName(column) + " ends with " + ModelToEnglishHelper.ShowValue(CompareValue);

                    case CompareMethodEnum.Contains:
                        return start + " " + ModelToEnglishHelper.ShowAttributeName(column) + " contains " + ModelToEnglishHelper.ShowValue(CompareValue);

                    // IsOneOf reads its values from CompareArray, and Between reads LowerValue and
                    // UpperValue. Every other method reads CompareValue, so the unused value
                    // properties have no effect on the text.
                    case CompareMethodEnum.IsOneOf:
                        return start + " " + ModelToEnglishHelper.ShowAttributeName(column) + " is one of " + ModelToEnglishHelper.ShowValues(CompareArray);

                    case CompareMethodEnum.Between:
                        return start + " " + ModelToEnglishHelper.ShowAttributeName(column) + " is between " + ModelToEnglishHelper.ShowValue(LowerValue) + " and " + ModelToEnglishHelper.ShowValue(UpperValue);

                }

                // Reached when CompareMethod has no case above, which is different from the null
                // given when there is no column.
                return "Invalid block settings";
            }
            catch (Exception errorException)
            {
                // Any failure while building the text, including one from the dynamic values, is
                // logged and shown as "N/A" so the architecture graph can still be drawn.
                Log.Error(errorException, "Error getting english text");
                return "N/A";
            }
        }

        /// <summary>
        /// This interface is used in the modeler to validate if the selected operator is setup properly and if not to suggest a different when going to the model the next time.
        /// This allows us to handle changes in the definition of operators.
        /// </summary>
        /// <param name="caseView">The case location where this operator is being called from used to help build buttons in json.</param>
        /// <returns>The return data from the validate and suggest event.  Contains action type and any button that is shown if we need to do a suggestion.</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // Starts as Success; the two suggest steps below share this object and may change the
            // result or add buttons to it.
            ValidationAndSuggestionReturn returnValue = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);

            // Suggestions are made on a copy built by saving this filter to text and loading it
            // back, so the filter that is running is never altered here. Only the copy's saved
            // text is handed back as the suggested settings.
            FilterAttribute settings = new FilterAttribute();
            settings.LoadSettingsFromText(SaveSettingsToString());

            // The column is checked before the compare value or array, so the value check runs
            // against whatever column the copy holds once the column suggestion has been applied.
            SuggestColumnName(caseView, settings, returnValue);
            SuggestCompareValueOrArray(caseView, settings, returnValue);

            // The suggested settings are always filled in, even when the result stays Success, so
            // the modeler gets a full settings string whether or not anything changed.
            returnValue.SuggestedOperatorSettings = settings.SaveSettingsToString();

            return returnValue;
        }
    }
}
