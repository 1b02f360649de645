/*
 * Carries the outcome of a validation with an optional error message, a list of change notes and
 * suggested operator settings. Adding a change note turns a plain Success into SuccessWithChanges,
 * and both count as success.
 */
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator
{
    public class ValidationAndSuggestionReturn
    {
	    public ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum result)
	    {
		    ValidationAndSuggestionResult = result;
	    }

	    public ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum result, string errorMessage)
	    {
			ValidationAndSuggestionResult = result;
		    ErrorMessage = errorMessage;
	    }

		public ValidationAndSuggestionResultEnum ValidationAndSuggestionResult { get; private set; }
	    public string ErrorMessage { get; set; }

	    public List<string> ChangedList { get; set; } = new ();

	    /// <summary>
	    /// Null rather than empty when there are no change notes, and otherwise the notes joined by
	    /// newlines.
	    /// </summary>
	    public string AllChangedText => ChangedList.Any() ? string.Join(System.Environment.NewLine, ChangedList) : null;
	    public string SuggestedOperatorSettings { get; set; }

	    public bool Success => ValidationAndSuggestionResult == ValidationAndSuggestionResultEnum.Success|| ValidationAndSuggestionResult == ValidationAndSuggestionResultEnum.SuccessWithChanges;
	    public bool HasError => !Success;

	    public void AddChangedText(string text)
	    {
		    // The result is upgraded even for a null text, whereas the list overload returns early
		    // on null. Results other than Success stay as they are.
		    if (ValidationAndSuggestionResult == ValidationAndSuggestionResultEnum.Success) {
			    ValidationAndSuggestionResult = ValidationAndSuggestionResultEnum.SuccessWithChanges;
		    }

		    if (text == null) {
			    return;
		    }

			ChangedList.Add(text);
	    }
		public void AddChangedText(IEnumerable<string> text)
		{
			if (text == null)
			{
				return;
			}

			if (ValidationAndSuggestionResult == ValidationAndSuggestionResultEnum.Success)
			{
				ValidationAndSuggestionResult = ValidationAndSuggestionResultEnum.SuccessWithChanges;
			}

			foreach (var t in text)
			{
				ChangedList.Add(t);
			}
		}

		public void ChangeResult(ValidationAndSuggestionResultEnum result, string errorMessage = null)
	    {
		    ValidationAndSuggestionResult = result;

		    // Keeps an error message that is already set, so only the first one sticks while the
		    // result is replaced.
		    ErrorMessage ??= errorMessage;
	    }
    }
}
