/*
 * Carries the outcome of a case-closure suggestion: success with a suggestion, or failure with an
 * error message. Ok and Fail each set Success to match the field they fill.
 */
namespace valdetor.Studio.Shared.Services.WizardLlm
{
    public class CaseClosureSuggestionResult
    {
        public bool Success { get; set; }

        public CaseClosureSuggestion Suggestion { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// ErrorMessage is left null on this path.
        /// </summary>
        public static CaseClosureSuggestionResult Ok(CaseClosureSuggestion suggestion)
        {
            return new CaseClosureSuggestionResult { Success = true, Suggestion = suggestion };
        }

        /// <summary>
        /// Suggestion is left null here, so read Success before using it.
        /// </summary>
        public static CaseClosureSuggestionResult Fail(string errorMessage)
        {
            return new CaseClosureSuggestionResult { Success = false, ErrorMessage = errorMessage };
        }
    }
}
