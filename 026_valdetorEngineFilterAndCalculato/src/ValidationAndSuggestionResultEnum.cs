namespace valdetor.Engine.FilterAndCalculator
{
	/// <summary>
	/// Enum ValidationAndSuggestionResultEnum
	/// </summary>
	public enum ValidationAndSuggestionResultEnum
	{
		/// <summary>
		/// The not implemented
		/// </summary>
		NotImplemented = 0,
		/// <summary>
		/// The success
		/// </summary>
		Success = 1,
		/// <summary>
		/// The suggestions
		/// </summary>
		Suggestions = 2,
		/// <summary>
		/// The invalid settings
		/// </summary>
		InvalidSettings = 3,
		/// <summary>
		/// The success with changes
		/// </summary>
		SuccessWithChanges = 4,
		/// <summary>
		/// The unknow result
		/// </summary>
		UnknowResult = 5,
		/// <summary>
		/// The no good match
		/// </summary>
		NoGoodMatch = 6
	}
}
