using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Types;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Filter.Case
{
    /// <summary>
    /// A filter to remove Cases that do not match activity attribute conditions.
    /// </summary>
    public class FilterCasesNotMatchingEventAttributes : IFilter
    {
        [JsonPropertyName("eventColumnName")]
        [JsonProperty(PropertyName = "eventColumnName")]
        public string EventColumnName { get; set; } = string.Empty;


        [JsonPropertyName("activity1")]
        [JsonProperty(PropertyName = "activity1")]
        public string Activity1 { get; set; } = string.Empty;


        [JsonPropertyName("activity2")]
        [JsonProperty(PropertyName = "activity2")]
        public string Activity2 { get; set; } = string.Empty;


        /// <summary>
        /// Create a filter to remove the invalid cases.
        /// </summary>
        /// <returns></returns>
        public FilterCasesNotMatchingEventAttributes(string eventColumnName, string activity1, string activity2)
        {
            EventColumnName = eventColumnName;
            Activity1 = activity1;
            Activity2 = activity2;
        }

        /// <summary>
        /// Default constructor required for JSON deserialization
        /// </summary>
        public FilterCasesNotMatchingEventAttributes()
        {
            // Default constructor for serialization
        }

        public string ToEnglish(SuperCaseView caseView)
        {        
                return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {        
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public event FilterProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Examine the case based on its activities.  The event attribute value must differ between the two activities.
        /// If either activity does not exist, then the case will be removed.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public SuperCaseView Filter(SuperCaseView caseView)
        {
            if ((caseView == null))
            {
                throw new ArgumentNullException(nameof(caseView));
            }

            // An empty view is returned as the same instance, not a new one.
            if (caseView.Rows.Count == 0)
                return caseView;

            // A case passes only if both activities occur and the attribute on the first event of
            // Activity1 differs from that on the first event of Activity2. Later events of the
            // same activity are ignored. The values are compared with != on their static type, so
            // boxed values compare by reference unless GetValue returns a type with an overloaded
            // operator. When Activity1 equals Activity2 both sides read the same event, so no case
            // passes.
            var cases = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == this.Activity1).Any() && c.Events.Where(p => p.Activity == this.Activity2).Any() && (c.Events.Where(p => p.Activity == this.Activity1).First().GetValue(EventColumnName) != c.Events.Where(p => p.Activity == this.Activity2).First().GetValue(EventColumnName)));
            var result = new SuperCaseView(caseView.CaseTable);            
            result.Rows.AddRange(cases.ToArray());
            return result;
        }


        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this); 
        }

        public void LoadSettingsFromText(string text)
        {
            // Null text is not checked here and goes straight to the deserializer.
            var settings = JsonConvert.DeserializeObject<FilterCasesNotMatchingEventAttributes>(text);
            if (settings == null)
            {
                throw new ValdetorEngineException("Failed to deserialize FilterCasesNotMatchingEventAttributes settings");
            }

            // Properties are copied one by one so this instance, and any event subscribers on it,
            // stay in place.
            EventColumnName = settings.EventColumnName;
            Activity1 = settings.Activity1;
            Activity2 = settings.Activity2;
        }

        /// <summary>
        /// A helper function to safely fire the progress event. Used by the filter class methods to fire the progress event.
        /// </summary>
        /// <param name="percent"></param>
        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                if (percent > 100)
                {
                    percent = 100;
                }
                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception error)
            {
                Log.Error(error, error.Message ?? "");
            }
        }
    }
}
