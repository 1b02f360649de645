namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output
{
	/// <summary>
	/// Output DTO for SumEventColumnCalculator – sum of a numeric event column across all rows.
	/// </summary>
	public sealed class SumEventColumnOutputDto : CalculatorOutputResponseBase
	{
		/// <summary>The event column name that was summed.</summary>
		public string EventColumnName { get; init; } = string.Empty;

		/// <summary>Gets or sets the computed sum, or null if none was computed.</summary>
		public double? Sum { get; init; }
	}
}
