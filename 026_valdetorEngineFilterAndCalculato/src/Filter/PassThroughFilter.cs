using valdetor.Engine.FilterAndCalculator.Filter.Variant;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Types;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Filter
{
    /// <summary>
    /// Create a pass through filter that accepts an incoming Case list as the input and simply passes that list to the output
    /// List for the next Filter object in the series to be processed.  This filter simply returns a reference to the Case
    /// List that was passed into the filter.
    /// </summary>
    public class PassThroughFilter : IFilter
    {
        public event FilterProgressChangedEventHandler? ProgressEvent;

        public string? ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
        }

        /// <summary>
        /// Function that simply return a reference to the Case List that was passed to this method.
        /// </summary>
        /// <param name="caseView">The Case List which is passed to the next Filter in the series.</param>
        /// <returns>A reference to the Case List that was passed to this method.</returns>
        public SuperCaseView Filter(SuperCaseView caseView)
        {
            if (ProgressEvent != null)
                ProgressEvent(this, 100);
            return caseView;
        }

        /// <summary>
        /// Dummy method to comply with the IFilter Interface.
        /// </summary>
        /// <returns>As no settings the result is an empty string.</returns>
        public string SaveSettingsToString()
        {
            // An empty string is stored as JsonText in FilterSettings, and loading it back does
            // nothing.
            return string.Empty;
        }    
        
        /// <summary>
        /// Dummy method to comply with the IFilter Interface.
        /// </summary>
        /// <param name="text">And empty string as there are no settings for this filter.</param>
        public void LoadSettingsFromText(string text)
        {
        }
    }
}
