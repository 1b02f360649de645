using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Types;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Filter.Case
{
    /// <summary>
    /// Filter cases based on whether a case text attribute contains specific text
    /// </summary>
    public class FilterCaseAttributeContain : IFilter
    {
        [JsonPropertyName("caseColumnName")]
        [JsonProperty(PropertyName = "caseColumnName")]
        public string CaseColumnName { get; set; } = string.Empty;


        [JsonPropertyName("keepSelected")]
        [JsonProperty(PropertyName = "keepSelected")]
        public bool KeepSelected { get; set; } = true;

        [JsonPropertyName("searchForText")]
        [JsonProperty(PropertyName = "searchForText")]
        public string SearchForText { get; set; } = string.Empty;


        /// <summary>
        /// Constructor for filtering cases based on whether a specific column contains specific text
        /// </summary>
        /// <param name="caseColumnName">The name of the case column containing text</param>
        /// <param name="searchForText">The text to search for within the caseColumnName column</param>
        /// <param name="keepSelected">A boolean indicating whether to keep rows where the text is found (true) or exclude rows containing searchForText (false).</param>
        public FilterCaseAttributeContain(string caseColumnName,  string searchForText, bool keepSelected = true)
        {
            CaseColumnName = caseColumnName;
            SearchForText = searchForText;
            KeepSelected = keepSelected;
        }

        /// <summary>
        /// Default constructor for JSON deserialization
        /// </summary>
        public FilterCaseAttributeContain()
        {
            // Used for json parsing
        }

        /// <summary>
        /// Returns an array of column names that represent valid case columns where the text can be searched.
        /// </summary>
        /// <param name="caseView">The case view to extract valid columns from</param>
        /// <returns>Array of valid case column names</returns>
        public static string[] GetValidCaseColumns(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList
                .Where(column => column.DataType == TypeEnum.String && !column.Hidden)
                .Select(column => column.ColumnName)
                .ToArray();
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


        public SuperCaseView Filter(SuperCaseView caseView)
        {
            if (caseView == null)
            {
                throw new ArgumentNullException(nameof(caseView));
            }

            // An empty view is handed back as the same instance rather than copied, so callers may
            // get their input object back.
            if (caseView.Rows.Count == 0)
                return caseView;

            // Null or empty search text means every value counts as a match: keeping returns the
            // input view unchanged and dropping returns an empty view over the same case table.
            if (string.IsNullOrEmpty(SearchForText))
            {
                if (KeepSelected)
                {
                    return caseView;
                }
                else
                {
                    return new SuperCaseView(caseView.CaseTable);
                }
            }

            var selectCases = new SuperCaseView(caseView.CaseTable);
            // This lookup result is not used below; rows are read by column name through GetValue.
            var column = caseView.CaseTable.GetColumn(CaseColumnName);

            if (KeepSelected)
            {
                // Matching ignores case, so "Ab" finds "xaBy". A row whose value is missing or not
                // a string never matches.
                var cases = caseView.Rows                        
                    .Select(c => new { c, value = c.GetValue(CaseColumnName) as string })
                    .Where(a => a.value != null && a.value.Contains(SearchForText, StringComparison.OrdinalIgnoreCase))
                    .Select(a => a.c);

                // The query is materialised before adding, so the result rows keep the input order
                // and are evaluated once.
                selectCases.Rows.AddRange(cases.ToArray());

            }
            else
            {
                // This branch is the exact complement of the keep branch, so rows with a missing
                // or non-string value are kept here.
                var cases = caseView.Rows                    
                    .Select(c => new { c, value = c.GetValue(CaseColumnName) as string })
                    .Where(a => a.value == null || !a.value.Contains(SearchForText, StringComparison.OrdinalIgnoreCase))
                    .Select(a => a.c);

                selectCases.Rows.AddRange(cases.ToArray());
            }
            return selectCases;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ValdetorEngineException("Cannot deserialize from empty text");
            }

            // Newtonsoft reads the "caseColumnName", "keepSelected" and "searchForText" names set
            // by the attributes; fields absent from the text keep the defaults of the
            // parameterless constructor.
            var settings = JsonConvert.DeserializeObject<FilterCaseAttributeContain>(text);

            if (settings == null)
            {
                throw new ValdetorEngineException("Failed to deserialize FilterCaseAttributeContain settings");
            }

            CaseColumnName = settings.CaseColumnName;
            SearchForText = settings.SearchForText;
            KeepSelected = settings.KeepSelected;
        }

        /// <summary>
        /// A helper function to safely fire the progress event. Used by the filter class methods to fire the progress event.
        /// </summary>
        /// <param name="percent"></param>
        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                // Values above 100 are clamped; negative values are passed through as given.
                if (percent > 100)
                {
                    percent = 100;
                }
                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception error)
            {
                // A handler exception is logged and swallowed so progress reporting can never
                // abort a filter run.
                Log.Error(error, error.Message ?? "");
            }
        }
    }
}
