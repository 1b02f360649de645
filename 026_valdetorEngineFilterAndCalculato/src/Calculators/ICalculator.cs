namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	using System;
	using valdetor.Engine.Model.Super;

	/// <summary>
	/// Delegate CalculateProgressChangedEventHandler
	/// </summary>
	/// <param name="percent">The percent.</param>
	public delegate void CalculateProgressChangedEventHandler (int percentComplete);

	/// <summary>
	/// Describes an object which can perform a calculation on a case view.
	/// </summary>
	public interface ICalculator<T>
	{
		/// <summary>
		/// Returns a human readable string description of the current settings of the calculator.
		/// </summary>
		/// <param name="caseView">The case view.</param>
		/// <returns>System.String.</returns>
		string ToEnglish (SuperCaseView caseView);
		/// <summary>
		/// Validates if the calculator information has any problems and suggests changes to ensure a valid calculation.
		/// </summary>
		/// <param name="caseView">The case view.</param>
		/// <returns>ValidationAndSuggestionReturn.</returns>
		ValidationAndSuggestionReturn ValidateAndSuggest (SuperCaseView caseView);

		/// <summary>
		/// Performs the calculation on the given case view. Will throw an exception if the calculation is not an appropriate call for the data.
		/// </summary>
		/// <param name="caseView">The case view.</param>
		/// <returns>T.</returns>
		T Calculate (SuperCaseView caseView);

		/// <summary>
		/// Checks whether the given case view is appropriate for calculating on
		/// </summary>
		/// <returns></returns>
		CalculatorResult IsCaseViewValid (SuperCaseView caseView);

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

		/// <summary>
		/// Occurs when ProgressEvent.
		/// </summary>
		event CalculateProgressChangedEventHandler ProgressEvent;
	}
}
