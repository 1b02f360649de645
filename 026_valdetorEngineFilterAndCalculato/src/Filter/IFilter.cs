namespace valdetor.Engine.FilterAndCalculator.Filter
{
	using System;
	using System.Linq;
	using valdetor.Engine.Model.Super;

	/// <summary>
	/// Delegate FilterProgressChangedEventHandler
	/// </summary>
	/// <param name="filter">The filter.</param>
	/// <param name="percent">The percent.</param>
	public delegate void FilterProgressChangedEventHandler (IFilter filter, int percent);

	/// <summary>
	/// Describes an object which can filter a case view.
	/// </summary>
	public interface IFilter
	{
		/// <summary>
		/// Occurs when ProgressEvent.
		/// </summary>
		event FilterProgressChangedEventHandler ProgressEvent;
		/// <summary>
		/// Returns a short english description of what the filter does.
		/// </summary>
		/// <returns></returns>
		string ToEnglish (SuperCaseView caseView);

		/// <summary>
		/// Validates if the filter settings have any potential problems and makes suggestions to fix the settings if they need changes.
		/// </summary>
		/// <param name="caseView">The case view.</param>
		/// <returns>ValidationAndSuggestionReturn.</returns>
		ValidationAndSuggestionReturn ValidateAndSuggest (SuperCaseView caseView);

		/// <summary>
		/// Filters the specified case view in a SuperCaseView.
		/// </summary>
		/// <param name="caseView">The case view.</param>
		/// <returns>SuperCaseView.</returns>
		SuperCaseView Filter (SuperCaseView caseView);

		/// <summary>
		/// Returns a string which can be used to save the filter's settings.
		/// </summary>
		/// <returns></returns>
		string SaveSettingsToString ();

		/// <summary>
		/// Loads the settings from text.
		/// </summary>
		/// <param name="text">The text.</param>
		void LoadSettingsFromText (string text);
	}
}
