using valdetor.Engine.Model.Super;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Helpers;

/// <summary>
/// Result of an attribute suggestion validation operation, containing the matched column and any suggestion text.
/// </summary>
public record AttributeSuggestionResult
{
	/// <summary>
	/// Indicates if the result is considered an error (unknown result or invalid settings).
	/// </summary>
	public bool HasError => (Result == ValidationAndSuggestionResultEnum.UnknowResult || Result == ValidationAndSuggestionResultEnum.InvalidSettings);

	/// <summary>
	/// Indicates if the value was changed during the suggestion process.
	/// </summary>
	public bool ValueWasChanged { get; set; }

	/// <summary>
	/// The validation and suggestion result status.
	/// </summary>
	public ValidationAndSuggestionResultEnum Result { get; set; }

	/// <summary>
	/// The column that was matched or suggested.
	/// </summary>
	public SuperColumn? SuggestedColumn { get; set; }

	/// <summary>
	/// Text describing the suggestion made during validation.
	/// </summary>
	public string? SuggestionText { get; set; }

	/// <summary>
	/// Error message if the validation failed.
	/// </summary>
	public string? ErrorMessage { get; set; }

	/// <summary>
	/// Initializes a new instance of the AttributeSuggestionResult class.
	/// </summary>
	public AttributeSuggestionResult()
	{
	}

	/// <summary>
	/// Initializes a new instance of the AttributeSuggestionResult class with the specified result status.
	/// </summary>
	/// <param name="result">The validation and suggestion result status.</param>
	/// <param name="errorMessage">Optional error message for failure results.</param>
	public AttributeSuggestionResult(ValidationAndSuggestionResultEnum result, string? errorMessage = null)
	{
		// HasError is true only for UnknowResult and InvalidSettings; any other status,
		// NotImplemented included, reads as no error. ValueWasChanged is not set here and stays
		// false.
		Result = result;
		// ErrorMessage stays null when omitted, as for Success results.
		ErrorMessage = errorMessage;
	}
}

/// <summary>
/// Generic result of a name suggestion validation operation, containing the suggested item and any suggestion text.
/// </summary>
/// <typeparam name="TReturn">The type of the suggested item.</typeparam>
public record NameSuggestionResult<TReturn>
{
	/// <summary>
	/// Indicates if the result is considered an error (unknown result or invalid settings).
	/// </summary>
	[MemberNotNullWhen(false, nameof(SuggestedItem))]
	public bool HasError => (Result == ValidationAndSuggestionResultEnum.UnknowResult || Result == ValidationAndSuggestionResultEnum.InvalidSettings);

	/// <summary>
	/// Indicates if the value was changed during the suggestion process.
	/// </summary>
	public bool ValueWasChanged => SuggestionText.Any();

	/// <summary>
	/// The validation and suggestion result status.
	/// </summary>
	public ValidationAndSuggestionResultEnum Result { get; set; }

	/// <summary>
	/// The item that was matched or suggested.
	/// </summary>
	public TReturn? SuggestedItem { get; set; }

	/// <summary>
	/// List of suggestion texts describing changes made during validation.
	/// </summary>
	public List<string> SuggestionText { get; set; } = new List<string>();

	/// <summary>
	/// Error message if the validation failed.
	/// </summary>
	public string? ErrorMessage { get; set; }

	/// <summary>
	/// Initializes a new instance of the NameSuggestionResult class.
	/// </summary>
	public NameSuggestionResult()
	{
	}

	/// <summary>
	/// Initializes a new instance of the NameSuggestionResult class with the specified result status.
	/// </summary>
	/// <param name="result">The validation and suggestion result status.</param>
	/// <param name="errorMessage">Optional error message for failure results.</param>
	public NameSuggestionResult(ValidationAndSuggestionResultEnum result, string? errorMessage = null)
	{
		// MemberNotNullWhen on HasError only informs the nullable analysis, and SuggestedItem is
		// not checked at run time. Any status other than UnknowResult or InvalidSettings must
		// therefore come with SuggestedItem set.
		Result = result;
		// SuggestionText starts as an empty list, so ValueWasChanged stays false until a text is
		// added. Setting the list to null would make ValueWasChanged throw.
		ErrorMessage = errorMessage;
	}
}
