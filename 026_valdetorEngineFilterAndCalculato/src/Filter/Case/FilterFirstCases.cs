using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text.Json.Serialization;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Filter.Case
{
    /// <summary>
    /// Creates a view of the cases for the beginning of the cases.  When you select a number you get that many
    /// cases from the start of the total case set.  Cases are defined as having events and being in order for
    /// how they occured in the data.
    /// </summary>
    public class FilterFirstCases : IFilter
    {
        public event FilterProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Constructor for FilterFirstCases class that initializes a view of cases based on the specified number
        /// </summary>
        /// <param name="numberOfCases">The number of cases to include in the filtered view from the beginning of the case set</param>
        public FilterFirstCases(int numberOfCases)
        {
            NumberOfCases = numberOfCases;
        }

        /// <summary>
        /// JSON deserialization constructor
        /// </summary>
        public FilterFirstCases()
        {
            // The backing field is set directly, bypassing the setter check; 100 is the value used
            // when the JSON has no numberOfCases.
            _NumberOfCases = 100;  // Set default value
        }

        private int _NumberOfCases;

        [JsonPropertyName("numberOfCases")]
        [JsonProperty(PropertyName = "numberOfCases")]
        /// <summary>
        /// Defines the number of cases to be used in calculations such as retrieving the first or last cases in a dataset.
        /// </summary>
        public int NumberOfCases
        {
            get => _NumberOfCases;
            set
            {
                // Zero and negative counts are rejected here, so a deserialized or loaded value
                // can never be below 1.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("Number of cases must be greater than 0");
                }
                _NumberOfCases = value;
            }
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }


        /// <summary>
        /// Creates a view of the cases for the beginning of the cases. When you select a number you get that
        /// many cases from the start of the total case set. Cases are defined as having events and are sorted 
        /// in chronological order based on their first event's timestamp.
        /// </summary>
        /// <param name="caseView">The source case view containing all cases to filter</param>
        /// <returns>A view containing the specified number of cases from the beginning of the dataset</returns>
        public SuperCaseView Filter(SuperCaseView caseView)
        {
            if ((caseView == null))
            {
                throw new ArgumentNullException(nameof(caseView));
            }

            if (caseView.Rows.Count == 0)
                return caseView;

            // The setter already forbids values below 1, so this only repeats that rule.
            if (_NumberOfCases <= 0)
            {
                throw new ArgumentOutOfRangeException("Number of cases must be greater than 0");
            }

            var result = new SuperCaseView(caseView.CaseTable);

            // Cases without events are dropped before sorting because First() would throw on them.
            // Cases are ordered by the time of their first stored event, which is the earliest
            // time only if events are kept in time order. OrderBy is stable, so cases with equal
            // first times keep their input order.
            var cases = caseView.Rows.Where(p => p.Events.Any()).OrderBy(p => p.Events.First().Time);

            if (cases.Any())
            {
                // Take returns fewer rows when fewer cases qualify; with 3 eligible cases and
                // NumberOfCases 100 the view holds 3.
                result.Rows.AddRange(cases.Take(NumberOfCases));
            }

            return result;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentException("Settings text cannot be null or empty", nameof(text));
            }

            // Deserializing runs the setter, so an out-of-range numberOfCases in the text throws
            // before this instance is changed.
            var settings = JsonConvert.DeserializeObject<FilterFirstCases>(text);
            if (settings == null)
            {
                throw new InvalidOperationException("Failed to deserialize FilterFirstCases settings");
            }

            // Assigning through the property repeats the range check, although the loaded value
            // has already passed it.
            NumberOfCases = settings.NumberOfCases;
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
