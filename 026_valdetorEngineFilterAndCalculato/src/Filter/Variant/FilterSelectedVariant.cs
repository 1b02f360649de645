/*
 * Keeps or drops cases by comparing each row's Variant with the configured Variant. When
 * RemoveFilter is false only matching rows pass, and when it is true only non-matching rows pass.
 * Settings round-trip as JSON of the whole object. Progress reports go through
 * SafelyFireProgressEvent, which caps the percentage and logs handler exceptions instead of
 * rethrowing them.
 */
using System;
using System.Linq;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Filter.Variant
{
    public class FilterSelectedVariant : IFilter
    {
        public string Variant { get; set; }
        public bool RemoveFilter { get; set; }

        public FilterSelectedVariant()
        {
        }

        public event FilterProgressChangedEventHandler? ProgressEvent;

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public SuperCaseView Filter(SuperCaseView caseView)
        {
            if (caseView == null)
            {
                throw new ArgumentNullException(nameof(caseView));
            }

            // An empty view comes back as the same instance, while a non-empty input always yields
            // a new view over the same CaseTable.
            if (caseView.Rows.Count == 0)
                return caseView;

            var returnLog = new SuperCaseView(caseView.CaseTable);

            // For example, with Variant "A" and rows A, B, A, RemoveFilter false keeps both A rows
            // and RemoveFilter true keeps only B.
            var checkedRows = RemoveFilter ? caseView.Rows.Where(c => c.Variant != Variant) : caseView.Rows.Where(c => c.Variant == Variant);

            returnLog.Rows.AddRange(checkedRows.ToArray());

            return returnLog;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<FilterSelectedVariant>(text);
            // A null deserialization result leaves the current settings unchanged instead of
            // throwing.
            if (settings != null)
            {
                this.Variant = settings.Variant;
                RemoveFilter = settings.RemoveFilter;
            }
        }

        /// <summary>
        /// Fires the progress event and protects the method that calls it from that the ProgressEvent throwing an exception. A
        /// very bad thing as the engine code would all of a sudden think it has failed.
        /// </summary>
        /// <param name="percent">The progress percentage number from 0 to 100.</param>
        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                // Only the upper bound is clamped: 130 becomes 100, while negative values pass
                // through unchanged.
                if (percent > 100)
                    percent = 100;
                ProgressEvent?.Invoke(this, percent);
            }
            catch (System.Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }
        }
    }
}
