namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	using valdetor.Engine.Model.Super;

	/// <summary>
	/// Interface IUsePreviousFilters
	/// </summary>
	public interface IUsePreviousFilters
	{
		/// <summary>
		/// Gets or sets the number of filters.
		/// </summary>
		/// <value>The number of filters.</value>
		int NumberOfFilters { get; set; }

		/// <summary>
		/// Gets or sets the before case view.
		/// </summary>
		/// <value>The before case view.</value>
		SuperCaseView BeforeCaseView { get; set; }

		/// <summary>
		/// Gets or sets the after case view.
		/// </summary>
		/// <value>The after case view.</value>
		SuperCaseView AfterCaseView { get; set; }
	}
}
