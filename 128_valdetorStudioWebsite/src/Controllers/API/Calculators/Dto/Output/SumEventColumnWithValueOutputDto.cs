namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto.Output
{
	/// <summary>
	/// Output DTO for SumEventColumnWithValueCalculator – sum of a numeric event column, filtered by activity name.
	/// </summary>
	public sealed class SumEventColumnWithValueOutputDto : CalculatorOutputResponseBase
	{
		/// <summary>The event column name that was summed.</summary>
		public string EventColumnName { get; init; } = string.Empty;

		/// <summary>The activity value used to filter events.</summary>
		public string ActivityValue { get; init; } = string.Empty;

		/// <summary>Gets or sets the computed sum, or null if none was computed.</summary>
		public double? Sum { get; init; }
	}
}
